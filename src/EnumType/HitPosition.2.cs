namespace ImageLib.EnumType
{
	public enum HitPosition
	{
		North,
		NorthEast,
		East,
		SouthEast,
		South,
		SouthWest,
		West,
		NorthWest,
		Rotation,
		Inside,
		Outside,
		Start,
		End,
		Center,
		None
	}
}
