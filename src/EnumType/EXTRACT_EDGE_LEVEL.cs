namespace ImageLib.EnumType
{
	/// <summary>
	/// Edge point extraction of LevelGHT.RegisterRTable, by pyramid level. Level 0 (none of these)
	/// keeps every edge point.
	/// </summary>
	public enum EXTRACT_EDGE_LEVEL
	{
		EXTRACT_LEVEL_LOW = 1,
		EXTRACT_LEVEL_MEDIUM = 2,
		/// <summary>
		/// Registers no table
		/// </summary>
		EXTRACT_LEVEL_HIGH = 3,
	}
}
