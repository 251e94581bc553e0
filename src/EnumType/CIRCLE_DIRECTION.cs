/*
 * Two values naming a circle scan direction, outside-to-inside or inside-to-outside.
 */
namespace ImageLib.EnumType
{
	public enum CIRCLE_DIRECTION
	{
		OUTSIDE_TO_INSIDE,
		INSIDE_TO_OUTSIDE,
	}
}
