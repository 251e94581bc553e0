using System;
using System.Collections.Generic;
using System.Drawing;

using ImageLib.EnumType;
using ImageLib.Params;

namespace ImageLib.Algorithm
{
    /// <summary>
    /// Hough circle detection over the edge points of a crop. Centres and radii in
    /// [minRadius, maxRadius] are voted one radius at a time, so only one centre accumulator of the
    /// crop size is held. The circle comes back in crop coordinates.
    /// </summary>
    public class HoughCircle
    {
        // An edge point within this distance of the found circle counts as lying on it, as in
        // MeasurementDiameter.Process_Ransac_Fitting.
        private const int INLIER_DISTANCE = 3;

        // Three points at least fix a circle.
        private const int MIN_VOTES = 3;

        CircleParam _circle = new CircleParam();
        public CircleParam Circle { get { return _circle; } }

        public HoughCircle()
        {
        }

        /// <summary>
        /// Finds the circle that the most edge points vote for.
        /// </summary>
        /// <param name="width">Crop width</param>
        /// <param name="height">Crop height</param>
        /// <param name="stride">Row length of the centre accumulator, as of the crop's buffer</param>
        /// <param name="minRadius">Smallest radius searched</param>
        /// <param name="maxRadius">Largest radius searched</param>
        /// <param name="threshold">Least percentage of edge points that must lie on the circle</param>
        /// <param name="check">Whether the percentage is checked</param>
        /// <param name="edgePoints">Edge points in crop coordinates</param>
        public ERROR_MESSAGE Process(int width, int height, int stride, int minRadius, int maxRadius, int threshold, bool check, List<Point> edgePoints)
        {
            _circle = new CircleParam();
            if (edgePoints == null || edgePoints.Count == 0)
            {
                return ERROR_MESSAGE.ERROR_CIRCLE_EDGE_POINT_IS_ZERO;
            }

            int[] votes = new int[stride * height];
            int maxVote = 0;
            int bestX = 0, bestY = 0, bestRadius = 0;

            for (int r = minRadius; r <= maxRadius; r++)
            {
                Array.Clear(votes, 0, votes.Length);
                List<Point> offsets = CircleOffsets(r);

                // Every edge point votes once for each centre at distance r from it.
                foreach (Point pt in edgePoints)
                {
                    foreach (Point o in offsets)
                    {
                        int x = pt.X + o.X;
                        int y = pt.Y + o.Y;
                        if ((uint)x >= (uint)width || (uint)y >= (uint)height)
                        {
                            continue;
                        }

                        int index = y * stride + x;
                        votes[index]++;
                        if (maxVote < votes[index])
                        {
                            maxVote = votes[index];
                            bestX = x;
                            bestY = y;
                            bestRadius = r;
                        }
                    }
                }
            }

            if (maxVote < MIN_VOTES)
            {
                return ERROR_MESSAGE.ERROR_CIRCLE_NOT_FOUND;
            }

            int inlierCount = 0;
            foreach (Point pt in edgePoints)
            {
                double dist = Math.Sqrt((double)(pt.X - bestX) * (pt.X - bestX) + (double)(pt.Y - bestY) * (pt.Y - bestY));
                if (Math.Abs(dist - bestRadius) < INLIER_DISTANCE)
                {
                    inlierCount++;
                }
            }

            _circle.CenterX = bestX;
            _circle.CenterY = bestY;
            _circle.Radius = bestRadius;
            _circle.Inliers = inlierCount;

            int goodPointsPercent = (int)(((double)inlierCount / edgePoints.Count) * 100.0);
            if (check && goodPointsPercent < threshold)
            {
                return ERROR_MESSAGE.ERROR_CIRCLE_NOT_FOUND;
            }

            return ERROR_MESSAGE.ERROR_NONE;
        }

        /// <summary>
        /// Pixel offsets of a digital circle of the given radius around the origin, each once.
        /// </summary>
        private List<Point> CircleOffsets(int radius)
        {
            List<Point> offsets = new List<Point>();
            int steps = (int)Math.Ceiling(2 * Math.PI * radius * 2);
            for (int i = 0; i < steps; i++)
            {
                double radian = 2 * Math.PI * i / steps;
                Point o = new Point((int)Math.Round(radius * Math.Cos(radian)), (int)Math.Round(radius * Math.Sin(radian)));
                if (offsets.Count > 0 && (offsets[offsets.Count - 1] == o || offsets[0] == o))
                {
                    continue;
                }
                offsets.Add(o);
            }
            return offsets;
        }
    }
}
