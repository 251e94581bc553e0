/*
 * Two values saying whether the target is dark-on-bright or bright-on-dark.
 */
namespace ImageLib.EnumType
{
	public enum COLOR_MODE
	{
		DARK_ON_BRIGHT,
		BRIGHT_ON_DARK,
	}
}
