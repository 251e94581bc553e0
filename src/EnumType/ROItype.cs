/*
 * Three ROI shapes, rectangle, circle and polygon, numbered 0 to 2.
 */
namespace ImageLib.EnumType
{
	public enum ROItype
	{
		ROI_RECTANGLE,
		ROI_CIRCLE,
		ROI_POLYGON,
	}
}
