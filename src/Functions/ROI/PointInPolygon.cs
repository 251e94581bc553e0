using System;
using System.Collections.Generic;
using System.Drawing;

namespace ImageLib.Functions.ROI
{
    /// <summary>
    /// Scanline and winding-number helpers over polygons whose vertices are pixel centres.
    /// </summary>
    public static class PointInPolygon
    {
        /// <summary>
        /// The pixels inside a polygon, row by row of its bound: one list per row (bound.Height of
        /// them), each holding (start, end) pairs of X relative to the bound, both ends inclusive
        /// and inside 0..bound.Width-1. Pixels on the outline count as inside.
        /// </summary>
        public static List<Point>[] ListPointInPolygon(Point[] polygon, Rectangle bound)
        {
            var rows = new List<Point>[Math.Max(bound.Height, 0)];
            int n = polygon.Length;

            for (int r = 0; r < rows.Length; r++)
            {
                int y = bound.Top + r;
                var crossings = new List<double>();
                var spans = new List<Point>();

                for (int i = 0; i < n; i++)
                {
                    Point p0 = polygon[i];
                    Point p1 = polygon[(i + 1) % n];

                    if (p0.Y == y)
                    {
                        spans.Add(new Point(p0.X, p0.X));
                    }

                    if (p0.Y == p1.Y)
                    {
                        if (p0.Y == y)
                        {
                            spans.Add(new Point(Math.Min(p0.X, p1.X), Math.Max(p0.X, p1.X)));
                        }
                    }
                    else if (y >= Math.Min(p0.Y, p1.Y) && y < Math.Max(p0.Y, p1.Y))
                    {
                        crossings.Add(p0.X + (double)(y - p0.Y) * (p1.X - p0.X) / (p1.Y - p0.Y));
                    }
                }

                crossings.Sort();
                for (int i = 0; i + 1 < crossings.Count; i += 2)
                {
                    int start = (int)Math.Ceiling(crossings[i] - 1e-9);
                    int end = (int)Math.Floor(crossings[i + 1] + 1e-9);
                    if (start <= end)
                    {
                        spans.Add(new Point(start, end));
                    }
                }

                spans.Sort((a, b) => a.X.CompareTo(b.X));
                var row = new List<Point>();
                int current = -1;
                foreach (Point span in spans)
                {
                    int start = Math.Max(span.X - bound.Left, 0);
                    int end = Math.Min(span.Y - bound.Left, bound.Width - 1);
                    if (start > end)
                    {
                        continue;
                    }

                    if (current >= 0 && start <= row[current + 1].X + 1)
                    {
                        row[current + 1] = new Point(Math.Max(end, row[current + 1].X), 0);
                    }
                    else
                    {
                        row.Add(new Point(start, 0));
                        row.Add(new Point(end, 0));
                        current = row.Count - 2;
                    }
                }
                rows[r] = row;
            }

            return rows;
        }

        /// <summary>
        /// True when the winding number of the closed polygon (last point equal to the first)
        /// around (x, y) is not zero.
        /// </summary>
        public static bool wn_PnPoly(int x, int y, Point[] closedPolygon)
        {
            int wn = 0;

            for (int i = 0; i < closedPolygon.Length - 1; i++)
            {
                Point p0 = closedPolygon[i];
                Point p1 = closedPolygon[i + 1];
                long isLeft = (long)(p1.X - p0.X) * (y - p0.Y) - (long)(x - p0.X) * (p1.Y - p0.Y);

                if (p0.Y <= y)
                {
                    if (p1.Y > y && isLeft > 0)
                    {
                        ++wn;
                    }
                }
                else if (p1.Y <= y && isLeft < 0)
                {
                    --wn;
                }
            }

            return wn != 0;
        }

        /// <summary>
        /// Appends the pixels of the digital line from (x0, y0) to (x1, y1), both ends included.
        /// </summary>
        public static void ListPointInLine(int x0, int y0, int x1, int y1, List<Point> pts)
        {
            int dx = Math.Abs(x1 - x0);
            int dy = -Math.Abs(y1 - y0);
            int sx = x0 < x1 ? 1 : -1;
            int sy = y0 < y1 ? 1 : -1;
            int err = dx + dy;

            while (true)
            {
                pts.Add(new Point(x0, y0));
                if (x0 == x1 && y0 == y1)
                {
                    break;
                }

                int e2 = 2 * err;
                if (e2 >= dy)
                {
                    err += dy;
                    x0 += sx;
                }
                if (e2 <= dx)
                {
                    err += dx;
                    y0 += sy;
                }
            }
        }
    }
}
