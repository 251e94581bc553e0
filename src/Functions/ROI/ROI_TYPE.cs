namespace ImageLib.Functions.ROI
{
	/// <summary> ROI Type </summary>
	public enum ROI_TYPE
	{
		///<summary>RECTANGLE</summary>
		RECTANGLE = 0,
		///<summary>CIRCLE</summary>
		CIRCLE = 1,
		///<summary>POLYGON</summary>
		POLYGON = 2,
		///<summary>ARROW</summary>
		ARROW = 3,
		///<summary>CONCENTRIC CIRCLE</summary>
		CONCENTRIC_CIRCLE = 4,
		///<summary>DOUBLE ARROW</summary>
		DOUBLE_ARROW = 5,
		///<summary>TEMPLATE SEARCH</summary>
		TEMPLATE_SEARCH = 6,
		///<summary>DOUBLE AREAL</summary>
		DOUBLE_AREAL = 7
	}
}
