/*
 * Tests whether a point lies inside a region, given either as a per-row table of x spans or as
 * four vertices split into two triangles.
 */
namespace ImageLib.Algorithm
{
    using System.Drawing;
    public class PointInRectangle
    {
        /// <summary>
        /// bound[y, 0] and bound[y, 1] are the inclusive minimum and maximum x for row y; y must be
        /// a valid row index.
        /// </summary>
        public static bool Inside(int x, int y, int[,] bound)
        {
            if (x < bound[y, 0] || x > bound[y, 1]) return false;

            return true;
        }


        /// <summary>
        /// Needs four vertices in order around the shape, which is split along the diagonal from
        /// vertex 0 to vertex 2.
        /// </summary>
        public static bool Inside(Point pt, PointF[] rectangle)
        {
            if (PointInTriangle(pt, rectangle[0], rectangle[1], rectangle[2]))
                return true;
            if (PointInTriangle(pt, rectangle[0], rectangle[2], rectangle[3]))
                return true;
            return false;
        }

        static float sign(PointF pt1, PointF pt2, PointF pt3)
        {
            return (pt1.X - pt3.X) * (pt2.Y - pt3.Y) - (pt2.X - pt3.X) * (pt1.Y - pt3.Y);
        }

        static bool PointInTriangle(Point pt, PointF v1, PointF v2, PointF v3)
        {
            bool b1, b2, b3;

            b1 = sign(pt, v1, v2) < 0.0f;
            b2 = sign(pt, v2, v3) < 0.0f;
            b3 = sign(pt, v3, v1) < 0.0f;

            // The point is inside when it lies on the same side of all three edges, for either
            // winding.
            return ((b1 == b2) && (b2 == b3));
        }
    }
}
