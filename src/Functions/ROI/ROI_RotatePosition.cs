/*
 * Eight positions that interleave the four axis directions with the quadrants, from +X to quadrant
 * 4.
 */
namespace ImageLib.Functions.ROI
{
	public enum ROI_RotatePosition
	{
		X_Axis_Plus,
		Quadrant1,
		Y_Axis_Plus,
		Quadrant2,
		X_Axis_Minus,
		Quadrant3,
		Y_Axis_Minus,
		Quadrant4
	}
}
