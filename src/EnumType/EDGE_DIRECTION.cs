namespace ImageLib.EnumType
{
	/// <summary>
	/// Edge 방향을 지정한다.
	/// </summary>
	public enum EDGE_DIRECTION
	{
		/// <summary>
		/// Edge의 방향이 변하지 않는 직선 형태
		/// </summary>
		EDGE_DIRECTION_STRAIGHT,
		/// <summary>
		/// Edge의 방향이(각도) 변하는 곡선 형태
		/// </summary>
		EDGE_DIRECTION_CURVE
	}
}
