/*
 * Three rotation directions, with None first and therefore zero.
 */
namespace ImageLib.Functions.ROI
{
	public enum ROI_RotateDirection
	{
		None,
		ClockWise,
		CounterClockWise
	}
}
