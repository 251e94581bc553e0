namespace ImageLib.Functions.ROI
{
	public enum ROI_Mode
	{
		/// <summary> Edit mode </summary>
		Edit,
		/// <summary> View mode </summary>
		View
	}
}
