namespace ImageLib.EnumType
{
	/// <summary>
	/// Edge의 명암 대비 정도를 지정한다.
	/// </summary>
	public enum EDGE_CONTRAST
	{
		EDGE_CONTRAST_LOW,
		EDGE_CONTRAST_MEDIUM,
		EDGE_CONTRAST_HIGH,
	}
}
