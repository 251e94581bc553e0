/*
 * Declares a public MeasurementLength class with no members.
 */
using ImageLib.Algorithm;

namespace ImageLib.Algorithm
{
    public class MeasurementLength
    {
    }
}
