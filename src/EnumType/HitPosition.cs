/*
 * Values a hit test on an editable region reports, from edge and corner handles to rotation knob
 * and line ends.
 */
namespace ImageLib.EnumType
{
    public enum HitPosition
    {
        Outside,
        Inside,
        North,
        NorthEast,
        East,
        SouthEast,
        South,
        SouthWest,
        West,
        NorthWest,
        Rotation,
        Start,
        End,
        Center,
        None
    }
}
