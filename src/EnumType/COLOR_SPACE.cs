namespace ImageLib.EnumType
{
	/// <summary>
	/// 영상의 색상 표현 모델을 지정한다.
	/// </summary>
	public enum COLOR_SPACE
	{
		/// <summary>
		/// RGB 색상 모델
		/// </summary>
		RGB,
		/// <summary>
		/// CIELab 색상 모델
		/// </summary>
		CIELab,
		/// <summary>
		/// HSV 색상 모델
		/// </summary>
		HSV,
	}
}
