namespace ImageLib.EnumType
{
	/// <summary>
	/// Matching branch of LevelGHT.ProcessGHT, by pyramid level. Level 0 (neither value) is the
	/// fine search around a reference point.
	/// </summary>
	public enum MATCH_TYPE
	{
		APP_ALIGN_BASE = 1,
		/// <summary>
		/// Top pyramid level: coarse search over the whole area and the full rotation range
		/// </summary>
		LEVEL_BOUNDARY_BASE = 2,
	}
}
