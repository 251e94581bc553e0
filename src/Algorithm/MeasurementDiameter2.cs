/*
 * Finds a circle around the image centre and writes its centre, radius and, in two of the three
 * entry points, a diameter and a roundness score into the Work object. Each entry point starts the
 * same way: it reads the stride, copies the pixels, rejects images whose Sobel peak is below 50,
 * runs FastEdgeCanny, and keeps only the edge points whose distance from the image centre lies
 * between half of MinThreshold and half of MaxThreshold. Process passes those points to
 * HoughCircle. ProcessHoughGradient and ProcessEstimateCirlePosition instead keep one edge per
 * angle bin around the centre, locate a centre (by gradient-ray voting or by iterative balancing),
 * pick the radius with the most votes, and test the gradient-direction spread and the roundness.
 * sqrtI2I and ATan2 are integer helpers for distances and angle bins. Failures are returned as
 * ERROR_MESSAGE codes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using ImageLib.Params;
using ImageLib.EnumType;
using ImageLib.Functions;

namespace ImageLib.Algorithm {
    /// <summary>
    /// The class has no fields, so each call depends only on its arguments and writes its results
    /// into workParam.
    /// </summary>
    public class MeasurementDiameter2 {
        /// <summary>
        /// Filters the Canny edges to the ring around the image centre and lets HoughCircle fit the
        /// circle. On success it copies HoughCircle's radius and centre into workParam.
        /// </summary>
        public ERROR_MESSAGE Process(Bitmap originImage, Work workParam) {
            // Cleared first so that an early return never leaves points from a previous call.
            workParam.ResultPoints.Clear();
            if (originImage == null) {
                return ERROR_MESSAGE.ERROR_IMAGE_NULL;
            }

            int width = originImage.Width;
            int height = originImage.Height;
            if (originImage.Width <= 0 || originImage.Height <= 0) {
                return ERROR_MESSAGE.ERROR_IMAGE_SIZE;
            }

            // 비트맵의 stride을 얻는다.
            int stride;
            // The bitmap is locked only long enough to read the row stride, which the edge filters
            // need to index the byte copy. It is unlocked again before BitmapToBytesStride reads
            // the image.
            System.Drawing.Imaging.BitmapData bitmapData = originImage.LockBits(
                new System.Drawing.Rectangle(0, 0, originImage.Width, originImage.Height),
                System.Drawing.Imaging.ImageLockMode.ReadOnly,
                originImage.PixelFormat);
            stride = bitmapData.Stride;
            originImage.UnlockBits(bitmapData);

            byte[] pImage = Functions.Functions.BitmapToBytesStride(originImage);
            List<Point> pOutEdge = new List<Point>();

            //Sobel Mask를 이용해서 Edge 성분을 추출한다.

            EdgeMagnitude edgeMagnitude = new EdgeMagnitude();
            // Sobel magnitude over the whole image. Here it is only a contrast gate.
            edgeMagnitude.Process(pImage, width, height, stride, 0, 0, width, height, true);
            if (edgeMagnitude.MaxMagnitude == 0) {
                return ERROR_MESSAGE.ERROR_NOT_ENOUGH_EDGE;
            }

            // A peak under 50 is treated as too little contrast for a circle edge. This test also
            // covers the zero case above.
            if (edgeMagnitude.MaxMagnitude < 50) {
                return ERROR_MESSAGE.ERROR_NOT_ENOUGH_EDGE;
            }

            // Canny uses the same low and high thresholds in its constructor and in Process, plus
            // BrightThreshold, over the full image.
            FastEdgeCanny cedge = new FastEdgeCanny(workParam.MinEdgeThreshold, workParam.MaxEdgeThreshold);
            cedge.Process(pImage, width, height, stride, 0, 0, width, height,
                                    0, 0, width, height, true,
                                    workParam.MinEdgeThreshold, workParam.MaxEdgeThreshold,
                                    EDGE_DIRECTION.EDGE_DIRECTION_CURVE, workParam.BrightThreshold);
            if (cedge.Edge.Count > 0) {
                HoughCircle hcirc = new HoughCircle();
                ERROR_MESSAGE hcirc_eRet = ERROR_MESSAGE.ERROR_NONE;
                // AreaFilterThreshold becomes the Hough vote threshold. Any positive
                // ToleranceAngle turns on the angle option. Both are passed to HoughCircle
                // unchanged.
                int circThreshold = workParam.AreaFilterThreshold;
                bool circAngle = workParam.ToleranceAngle > 0;
                List<Point> outEdge = new List<Point>();
                // MinThreshold and MaxThreshold are treated as diameters, so halving them gives
                // the ring radii. For example, 100 and 300 give radii 50 and 150.
                int minRadius = workParam.MinThreshold / 2;
                int maxRadius = workParam.MaxThreshold / 2;
                double dist = 0;
                // 허프 원검출 기능을 수행한다.
                foreach (Point point in cedge.Edge) {
                    // Squared distance from the integer image centre, compared with squared radii
                    // so that no square root is needed. With radii 50 and 150, a point 120 px away
                    // (14400) is kept.
                    dist = ((width / 2) - point.X) * ((width / 2) - point.X) + ((height / 2) - point.Y) * ((height / 2) - point.Y);
                    if (dist >= (minRadius * minRadius) && dist <= (maxRadius * maxRadius)) {
                        outEdge.Add(new Point(point.X, point.Y));
                        // The same ring points go into ResultPoints, so they are there even if
                        // HoughCircle fails afterwards.
                        workParam.ResultPoints.Add(new Point(point.X, point.Y));
                    }
                }

                if(outEdge.Count <= 0)
                {
                    return ERROR_MESSAGE.ERROR_NOT_ENOUGH_EDGE;
                }

                // HoughCircle sees only the ring points, not the full edge list.
                hcirc_eRet = hcirc.Process(width, height, stride, minRadius, maxRadius, 
                                                circThreshold, circAngle, outEdge);
                if (hcirc_eRet == ERROR_MESSAGE.ERROR_NONE) {
                    workParam.CircleRadius = hcirc.Circle.Radius;
                    workParam.CircleCenterX = hcirc.Circle.CenterX;
                    workParam.CircleCenterY = hcirc.Circle.CenterY;
                } else {
                    return hcirc_eRet;
                }
            } else {
                // Only this failure path also records the code in workParam.ErrorMessage.
                cedge = null;
                workParam.ErrorMessage = ERROR_MESSAGE.ERROR_EDGE_COUNT_IS_NULL;
                return ERROR_MESSAGE.ERROR_EDGE_COUNT_IS_NULL;
            }
            pOutEdge.Clear();
            return ERROR_MESSAGE.ERROR_NONE;
        }

        /// <summary>
        /// Each chosen boundary edge casts votes along its gradient line. The method then searches
        /// near the vote peak for the centre and radius that the most boundary points agree on. It
        /// rejects the result when the gradient directions are unevenly spread, or when roundness
        /// is below AreaFilterThreshold while ToleranceAngle is 1.
        /// </summary>
        public ERROR_MESSAGE ProcessHoughGradient(Bitmap originImage, Work workParam) {
            workParam.ResultPoints.Clear();
            
            if (originImage == null) {
                return ERROR_MESSAGE.ERROR_IMAGE_NULL;
            }

            int width = originImage.Width;
            int height = originImage.Height;
            if (originImage.Width <= 0 || originImage.Height <= 0) 
            {
                return ERROR_MESSAGE.ERROR_IMAGE_SIZE;
            }

            // 비트맵의 stride을 얻는다.
            int stride;
            System.Drawing.Imaging.BitmapData bitmapData = originImage.LockBits(
                new System.Drawing.Rectangle(0, 0, originImage.Width, originImage.Height),
                System.Drawing.Imaging.ImageLockMode.ReadOnly,
                originImage.PixelFormat);
            stride = bitmapData.Stride;
            originImage.UnlockBits(bitmapData);

            byte[] pImage = Functions.Functions.BitmapToBytesStride(originImage);
            List<Point> pOutEdge = new List<Point>();
            List<Point> pResult = new List<Point>();

            //Sobel Mask를 이용해서 Edge 성분을 추출한다.

            EdgeMagnitude edgeMagnitude = new EdgeMagnitude();
            edgeMagnitude.Process(pImage, width, height, stride, 0, 0, width, height, true);
            if (edgeMagnitude.MaxMagnitude == 0) {
                return ERROR_MESSAGE.ERROR_NOT_ENOUGH_EDGE;
            }

            if (edgeMagnitude.MaxMagnitude < 50) {
                return ERROR_MESSAGE.ERROR_NOT_ENOUGH_EDGE;
            }



            FastEdgeCanny cedge = new FastEdgeCanny(workParam.MinEdgeThreshold, workParam.MaxEdgeThreshold);
            cedge.Process(pImage, width, height, stride, 0, 0, width, height,
                                    0, 0, width, height, true,
                                    workParam.MinEdgeThreshold, workParam.MaxEdgeThreshold,
                                    EDGE_DIRECTION.EDGE_DIRECTION_CURVE, workParam.BrightThreshold);

            
            int j, i, k;
            // Number of angle bins around the centre. pEdgeCenters holds one chosen edge point per
            // bin, and a default (0,0) entry marks an empty bin.
            int Angles = SystemParam.MAX_ANGLES * 2;
            Point[] pEdgeCenters = new Point[Angles];
            // Sized to the full edge count, which bounds how many edges can pass the ring filter.
            Point[] pRadiusBetweenEdges = new Point[cedge.Edge.Count];
            int pRadiusBetweenEdgesCount = 0;
            int highest = 0;
            int index = 0;
            int U = 10;
            // Fixed-point scale for walking rays. Coordinates are multiplied by 2^10 = 1024 so
            // that fractional steps add up in integers, and >> U turns them back into pixels.
            int Weight = 1 << U;
            // Vote image with the same row layout as the edge buffers, indexed y * stride + x.
            int[] accumulator = new int[stride * height];
            int highest_x = -1, highest_y = -1;
            int xc = width >> 1, yc = height >> 1;
            int deltax = 0, deltay = 0, r2 = 0;
            int minThreshold = workParam.MinThreshold;
            int maxThreshold = workParam.MaxThreshold;
            // Unlike in Process, these hold squared radii. MinThreshold 100 gives 50*50 = 2500.
            int minRadius = (minThreshold >> 1) * (minThreshold >> 1);
            int maxRadius = (maxThreshold >> 1) * (maxThreshold >> 1);
            int dist=0;

            // 1. 주어진 영역내에서 원에 해당하는 Edge를 추출한다.
            for (k = 0; k < cedge.Edge.Count; k++) {
                deltax = xc - cedge.Edge[k].X;
                deltay = yc - cedge.Edge[k].Y;
                dist = deltax * deltax + deltay * deltay;
                if (dist >= minRadius && dist <= maxRadius) {
                    pRadiusBetweenEdges[pRadiusBetweenEdgesCount] = new Point(cedge.Edge[k].X, cedge.Edge[k].Y);
                    pRadiusBetweenEdgesCount++;
                }
            }



            


            // An empty ring gives ERROR_EDGE_COUNT_IS_NULL here, whereas Process returns
            // ERROR_NOT_ENOUGH_EDGE for the same case.
            if (pRadiusBetweenEdgesCount == 0) {

                return ERROR_MESSAGE.ERROR_EDGE_COUNT_IS_NULL;
            }

            for (k = 0; k < pRadiusBetweenEdgesCount; k++) {
                j = pRadiusBetweenEdges[k].Y;
                i = pRadiusBetweenEdges[k].X;

                // Angle bin of the edge as seen from the centre. ATan2 gets the x offset as its
                // first argument and the y offset as its second, and the result is negated.
                // Negative values are shifted up by Angles so that the index is not negative.
                int nAngle = -ATan2(i - xc, j - yc);
                if (nAngle < 0) {
                    nAngle += Angles;
                }

                // A bin counts as occupied only when both of its coordinates are nonzero. When two
                // edges fall into one bin, CircleDirection decides which one stays.
                if (pEdgeCenters[nAngle].X != 0 && pEdgeCenters[nAngle].Y != 0) {

                    double length1 = Math.Sqrt((xc - i) * (xc - i) + (yc - j) * (yc - j));
                    double length2 = Math.Sqrt((xc - pEdgeCenters[nAngle].X) * (xc - pEdgeCenters[nAngle].X) + (yc - pEdgeCenters[nAngle].Y) * (yc - pEdgeCenters[nAngle].Y));
                    // INSIDE_TO_OUTSIDE keeps the edge nearest the centre, and any other direction
                    // keeps the farthest. With edges at 60 and 80 px, the first keeps 60 and the
                    // second keeps 80.
                    if (workParam.CircleDirection == CIRCLE_DIRECTION.INSIDE_TO_OUTSIDE) {
                        if (length1 < length2) {
                            pEdgeCenters[nAngle] = new Point(i, j);
                        }
                    } else {
                        if (length1 > length2) {
                            pEdgeCenters[nAngle] = new Point(i, j);
                        }
                    }
                } else {
                    pEdgeCenters[nAngle] = new Point(i, j);
                }
            }
            // Histogram of gradient directions at the chosen edges, one count per degree bin. Its
            // spread is tested after voting.
            int[] rCount = new int[360];
            

            for (k = 0; k < Angles; k++) {
                j = pEdgeCenters[k].Y;
                i = pEdgeCenters[k].X;

                if ((i == 0 && j == 0)) {
                    continue;
                }
                
                // GX and GY use the same stride layout as the image copy.
                index = pEdgeCenters[k].Y * stride + pEdgeCenters[k].X;

                double dx = cedge.GX[index];
                double dy = cedge.GY[index];
                // Gradient direction in degrees, negated and wrapped the same way as the bin angle
                // above.
                int gradientAngle = -ATan2((int)dy, (int)dx);
                if (gradientAngle < 0) {
                    gradientAngle += Angles;
                }
                rCount[gradientAngle]++;

                
                // A zero gradient has no direction, so it adds a histogram count but casts no
                // votes.
                if (!(dx == 0 && dy == 0)) {
                    double length = Math.Sqrt(dx * dx + dy * dy);
                    // Unit gradient direction scaled by 1024. For dx = 3 and dy = 4 the length is
                    // 5, and each step is (614, 819), about one pixel.
                    int vx = (int)((dx * Weight) / length);
                    int vy = (int)((dy * Weight) / length);

                    int x0 = (i * Weight);
                    int y0 = (j * Weight);

                    // Two passes: first along the gradient, then along its opposite, since vx and
                    // vy are negated after each pass. The centre gets votes whichever way the
                    // gradient points.
                    for (int l = 0; l < 2; l++) {
                        int rx = x0, ry = y0;
                        // Each ray takes MaxThreshold/2 + 1 steps of one pixel, reaching out to
                        // the largest accepted radius.
                        for (int r = 0; r <= workParam.MaxThreshold / 2; r++) {
                            // Back to pixels by the fixed-point shift. From (100, 50) with step
                            // (614, 819), after 5 steps rx = 105470 and ry = 55295, which shift to
                            // (102, 53).
                            int xx = rx >> U, yy = ry >> U;
                            // Casting to uint turns a negative coordinate into a huge value, so
                            // one comparison per axis ends the ray at any image border.
                            if ((uint)xx >= (uint)width || (uint)yy >= (uint)height) {
                                break;
                            }

                            accumulator[yy * stride + xx]++;

                            // Tracks the strongest vote cell during voting. Because the test is
                            // strict, the first cell to reach the top count keeps the peak.
                            if (highest < accumulator[yy * stride + xx]) {
                                highest = accumulator[yy * stride + xx];
                                highest_x = xx;
                                highest_y = yy;

                            }
                            rx += vx;
                            ry += vy;
                        }
                        vx = -vx;
                        vy = -vy;
                    }
                }
            }
            double rcountMean = 0;
            double rcountStd = 0;
            
            int rcountVar = 0;
            
            for (k = 0; k < 360; k++) {
                
                rcountVar += rCount[k];
            }
            // Mean over all 360 bins, whether filled or not.
            rcountMean = rcountVar / (double)360;
            double sigmaResult = 0;
            for (k = 0; k < 360; k++) {
                double tmpResult = rcountMean - rCount[k];
                
                sigmaResult += (tmpResult * tmpResult);
            }
            // Sample standard deviation with divisor 359. For 36 edges one per 10 degrees it is
            // about 0.3, and for all 36 in one bin about 1.9. Values above 1.3 are rejected below.
            rcountStd = Math.Sqrt((sigmaResult / (double)359.0));
           

            int sum1 = 0, sum2 = 0;

            int n = 0;

            int maxVote = 0;

            

            int searchRange = 25;
            
            // A candidate centre needs at least a tenth of the peak's votes. A peak of 87 gives a
            // cut of 8.
            int threshold = (int)(highest * 0.1);

            // Search window of ±25 px around the peak, clamped to the image. Inside it, a disc
            // test limits candidates to 25 px.
            int x_l = highest_x - searchRange < 0 ? 0 : highest_x - searchRange;
            int x_h = highest_x + searchRange >= width ? width - 1 : highest_x + searchRange;
            int y_l = highest_y - searchRange < 0 ? 0 : highest_y - searchRange;
            int y_h = highest_y + searchRange >= height ? height - 1 : highest_y + searchRange;
            // Large enough for any truncated distance between two pixels of the image.
            int radiusLimit = (int)Math.Sqrt(width * width + height * height);
            int[] radiusVotes = new int[radiusLimit];

            
            for (j = y_l; j <= y_h; j++) {
                for (i = x_l; i <= x_h; i++) {

                    index = j * stride + i;

                    deltax = (highest_x - i) * (highest_x - i);
                    deltay = (highest_y - j) * (highest_y - j);

                    if ((deltax + deltay) <= searchRange * searchRange && accumulator[index] >= threshold) {

                        // Only the radius range read below is cleared for each candidate.
                        for (k = minThreshold / 2; k < maxThreshold / 2; k++) {
                            radiusVotes[k] = 0;
                        }
                        for (k = 0; k < Angles; k++) {

                            // Here a bin counts as filled when either coordinate is nonzero.
                            if ((pEdgeCenters[k].X != 0 || pEdgeCenters[k].Y != 0)) {
                                r2 = (int)Math.Sqrt((i - pEdgeCenters[k].X) * (i - pEdgeCenters[k].X) + (j - pEdgeCenters[k].Y) * (j - pEdgeCenters[k].Y));
                                radiusVotes[r2]++;
                            }
                        }

                        // maxVote is shared by all candidates, so the winner is the centre and
                        // radius pair with the most boundary points at one radius in
                        // [MinThreshold/2, MaxThreshold/2). A later candidate must beat it
                        // strictly.
                        for (k = minThreshold / 2; k < maxThreshold / 2; k++) {
                            if (maxVote < radiusVotes[k]) {
                                maxVote = radiusVotes[k];
                                n = k;
                                sum1 = i;
                                sum2 = j;
                            }
                        }
                    }
                }
            }

            // n stays 0 when no candidate passed the tests or no radius in range got a vote. A
            // winning radius of 0 ends the same way.
            if (n == 0) {
                return ERROR_MESSAGE.ERROR_CIRCLE_NOT_FOUND;
            }
            
            List<Point> outPoints = new List<Point>();
            double outlength=0;
            double outDistance=0;
            double outfirstj=0, outfirstj1=0, FirstlineLength=0;
            // Boundary points within 2 px of the chosen radius form the fit set. FirstlineLength
            // becomes the largest of their distances and serves as the radius in the roundness
            // formula.
            for (k = 0; k < 360; k++) {
                if (pEdgeCenters[k].X != 0 && pEdgeCenters[k].Y != 0) {
                    outfirstj = sum1 - pEdgeCenters[k].X;
                    outfirstj1 = sum2 - pEdgeCenters[k].Y;
                    outDistance = Math.Sqrt(outfirstj * outfirstj + outfirstj1 * outfirstj1);
                    if (outDistance>= n-2 && outDistance <= n+2) {
                        if(FirstlineLength < outDistance)
                            FirstlineLength = outDistance;
                        outPoints.Add(new Point(pEdgeCenters[k].X,pEdgeCenters[k].Y));
                    }
                }
            }
            

            // Approximate perimeter from chaining every second fit point (0 to 2, 2 to 4, ...).
            // The chain does not close back to the first point.
            for (k = 2; k < outPoints.Count; k = k + 2) {
                outfirstj = outPoints[k].X - outPoints[k - 2].X;
                outfirstj1 = outPoints[k].Y - outPoints[k - 2].Y;
                outDistance = Math.Sqrt(outfirstj * outfirstj + outfirstj1 * outfirstj1);
                outlength += outDistance;
            }

            // Roundness in percent: the squared chain length over (2π·FirstlineLength)². A full
            // ring of radius 50 chains about 314 px and scores about 100. A chain covering half
            // the ring scores about 25.
            double roundness0 = (outlength*outlength * 100) / (39.47841760435743 * FirstlineLength*FirstlineLength);

            if (roundness0 > 100)
                roundness0 = 100;
            workParam.Roundness = (int)roundness0;
            
            // Lists every occupied bin, not only the fit set. It is written before the checks
            // below, so the points remain when ERROR_CIRCLE_NOT_FOUND is returned.
            workParam.ResultPoints.Clear();
            for (k = 0; k < pEdgeCenters.Length; k++) {
                if (pEdgeCenters[k].X != 0 && pEdgeCenters[k].Y != 0) {
                    workParam.ResultPoints.Add(new Point(pEdgeCenters[k].X, pEdgeCenters[k].Y));
                }
            }

            // Rejects boundaries whose gradient directions bunch into a few bins.
            if (rcountStd > 1.3) {
                return ERROR_MESSAGE.ERROR_CIRCLE_NOT_FOUND;
            }

            // The roundness limit applies only when ToleranceAngle is exactly 1.
            if (workParam.AreaFilterThreshold > roundness0 && workParam.ToleranceAngle == 1) {
                return ERROR_MESSAGE.ERROR_CIRCLE_NOT_FOUND;
            }

            // Centre and radius are whole pixels. ResultValue is the diameter, twice the radius.
            workParam.CircleCenterX = sum1;
            workParam.CircleCenterY = sum2;

            workParam.CircleRadius = n;
            workParam.ResultValue = n * 2;


            cedge = null;
            pOutEdge.Clear();
            pResult.Clear();
            return ERROR_MESSAGE.ERROR_NONE;
        }

        /// <summary>
        /// Chooses boundary points the same way as ProcessHoughGradient. The centre comes from
        /// balancing distances to those points instead of from gradient voting, and the radius is
        /// refined below one pixel with a parabola through the vote counts near the best radius.
        /// </summary>
        public ERROR_MESSAGE ProcessEstimateCirlePosition(Bitmap originImage, Work workParam) {
            workParam.ResultPoints.Clear();

            if (originImage == null) {
                return ERROR_MESSAGE.ERROR_IMAGE_NULL;
            }

            int width = originImage.Width;
            int height = originImage.Height;
            if (originImage.Width <= 0 || originImage.Height <= 0) {
                return ERROR_MESSAGE.ERROR_IMAGE_SIZE;
            }

            // 비트맵의 stride을 얻는다.
            int stride;
            System.Drawing.Imaging.BitmapData bitmapData = originImage.LockBits(
                new System.Drawing.Rectangle(0, 0, originImage.Width, originImage.Height),
                System.Drawing.Imaging.ImageLockMode.ReadOnly,
                originImage.PixelFormat);
            stride = bitmapData.Stride;
            originImage.UnlockBits(bitmapData);

            byte[] pImage = Functions.Functions.BitmapToBytesStride(originImage);
            List<Point> pOutEdge = new List<Point>();
            List<Point> pResult = new List<Point>();

            //Sobel Mask를 이용해서 Edge 성분을 추출한다.

            EdgeMagnitude edgeMagnitude = new EdgeMagnitude();
            edgeMagnitude.Process(pImage, width, height, stride, 0, 0, width, height, true);
            if (edgeMagnitude.MaxMagnitude == 0) {
                return ERROR_MESSAGE.ERROR_NOT_ENOUGH_EDGE;
            }

            if (edgeMagnitude.MaxMagnitude < 50) {
                return ERROR_MESSAGE.ERROR_NOT_ENOUGH_EDGE;
            }



            FastEdgeCanny cedge = new FastEdgeCanny(workParam.MinEdgeThreshold, workParam.MaxEdgeThreshold);
            cedge.Process(pImage, width, height, stride, 0, 0, width, height,
                                    0, 0, width, height, true,
                                    workParam.MinEdgeThreshold, workParam.MaxEdgeThreshold,
                                    EDGE_DIRECTION.EDGE_DIRECTION_CURVE, workParam.BrightThreshold);


            int j, i, k;
            int Angles = SystemParam.MAX_ANGLES * 2;
            Point[] pEdgeCenters = new Point[Angles];
            Point[] pRadiusBetweenEdges = new Point[cedge.Edge.Count];
            int pRadiusBetweenEdgesCount = 0;
            int radiusEdgeValue = 0;
            int highest = 0;
            int U = 10;
            int highest_x = -1, highest_y = -1;
            int xc = width >> 1, yc = height >> 1;
            int deltax = 0, deltay = 0;
            int minThreshold = workParam.MinThreshold;
            int maxThreshold = workParam.MaxThreshold;
            int minRadius = (minThreshold >> 1) * (minThreshold >> 1);
            int maxRadius = (maxThreshold >> 1) * (maxThreshold >> 1);
            int dist = 0;

            // 1. 주어진 영역내에서 원에 해당하는 Edge를 추출한다.
            for (k = 0; k < cedge.Edge.Count; k++) {
                deltax = (xc) - cedge.Edge[k].X;
                deltay = (yc) - cedge.Edge[k].Y;
                dist = deltax * deltax + deltay * deltay;
                if (dist >= minRadius && dist <= maxRadius) {
                    pRadiusBetweenEdges[pRadiusBetweenEdgesCount] = new Point(cedge.Edge[k].X, cedge.Edge[k].Y);
                    pRadiusBetweenEdgesCount++;
                }
            }

            if (pRadiusBetweenEdgesCount == 0) {

                return ERROR_MESSAGE.ERROR_EDGE_COUNT_IS_NULL;
            }

            for (k = 0; k < pRadiusBetweenEdgesCount; k++) {
                j = pRadiusBetweenEdges[k].Y;
                i = pRadiusBetweenEdges[k].X;

                int nAngle = -ATan2(i - xc, j - yc);
                if (nAngle < 0) {
                    nAngle += Angles;
                }

                if (pEdgeCenters[nAngle].X != 0 && pEdgeCenters[nAngle].Y != 0) {

                    double length1 = Math.Sqrt((xc - i) * (xc - i) + (yc - j) * (yc - j));
                    double length2 = Math.Sqrt((xc - pEdgeCenters[nAngle].X) * (xc - pEdgeCenters[nAngle].X) + (yc - pEdgeCenters[nAngle].Y) * (yc - pEdgeCenters[nAngle].Y));
                    if (workParam.CircleDirection == CIRCLE_DIRECTION.INSIDE_TO_OUTSIDE) {
                        if (length1 < length2) {
                            pEdgeCenters[nAngle] = new Point(i, j);
                        }
                    } else {
                        if (length1 > length2) {
                            pEdgeCenters[nAngle] = new Point(i, j);
                        }
                    }
                } else {
                    pEdgeCenters[nAngle] = new Point(i, j);
                }
            }
            //Estimate Position Value Test

            radiusEdgeValue = 0;
            // Counts occupied bins. The balancing loops below divide by group sizes that depend on
            // this count.
            for (k = 0; k < Angles; k++) {
                if (pEdgeCenters[k].X != 0 && pEdgeCenters[k].Y != 0) {
                    radiusEdgeValue++;
                }
            }

            if(radiusEdgeValue == 0)
            {
                return ERROR_MESSAGE.ERROR_NOT_ENOUGH_EDGE;
            }

            // The centre estimate starts at the image centre and is refined in x first, then in y.
            int currentPosX = xc;
            int currentPosY = yc;
            int countX1 = 0;
            int countY1 = 0;
            int count2, count3;
            int limitValue = 0;
            int totalCount = 0;

            int recordCount0 = 0;
            int recordCount1 = 0;
            int totalRecordCount0 = 0;
            int totalRecordCount1 = 0;
            int testValue;
            int estimateLevel = 3;

            do
            {
                countX1 = countY1 = 0;
                totalRecordCount1 = totalRecordCount0 = 0;
                // Points left of the current x and points at or right of it are averaged
                // separately by their truncated distance to the current position.
                foreach (Point tmpPoint in pEdgeCenters)
                {
                    if (tmpPoint.X != 0 && tmpPoint.Y != 0)
                    {
                        if (currentPosX > tmpPoint.X)
                        {
                            totalRecordCount0 += (int)Math.Sqrt ((currentPosX - tmpPoint.X) * (currentPosX - tmpPoint.X) + (currentPosY - tmpPoint.Y) * (currentPosY - tmpPoint.Y));
                            countX1++;
                        }
                        else
                        {
                            totalRecordCount1 += (int)Math.Sqrt((currentPosX - tmpPoint.X) * (currentPosX - tmpPoint.X) + (currentPosY - tmpPoint.Y) * (currentPosY - tmpPoint.Y));
                            countY1++;
                        }
                    }
                }
                if (countX1 != 0)
                {
                    totalRecordCount0 = totalRecordCount0 / countX1;
                }

                if (countY1 != 0)
                {
                    totalRecordCount1 = totalRecordCount1 / countY1;
                }

                // Half the difference of the two means. Once it is 3 px or less (estimateLevel), x
                // is taken as balanced.
                limitValue = Math.Abs(totalRecordCount0 - totalRecordCount1) >> 1;
                if (limitValue <= estimateLevel) break;
                // Moves toward the side whose points are farther. Left mean 60 and right mean 40
                // move x 10 px left.
                if (totalRecordCount0 > totalRecordCount1) {
                    currentPosX = currentPosX - limitValue;                    
                }
                else {
                    currentPosX = currentPosX + limitValue;
                }
                totalCount++;
                // At most 11 moves, so a layout that never balances still ends.
                if(totalCount > 10)
                {
                    break;
                }
            } while (true);

            totalCount = 0;
            // Same rule along y, using points above and below, with x fixed at the value found
            // above.
            do {
                count2 = count3 = 0;
                recordCount0 = recordCount1 = 0;
                foreach (Point tmpPoint in pEdgeCenters) {
                    if (tmpPoint.X != 0 && tmpPoint.Y != 0) {
                        if (currentPosY > tmpPoint.Y) {
                            recordCount0 += (int)Math.Sqrt((currentPosX - tmpPoint.X) * (currentPosX - tmpPoint.X) + (currentPosY - tmpPoint.Y) * (currentPosY - tmpPoint.Y));
                            count2++;
                        } else {
                            recordCount1 += (int)Math.Sqrt((currentPosX - tmpPoint.X) * (currentPosX - tmpPoint.X) + (currentPosY - tmpPoint.Y) * (currentPosY - tmpPoint.Y));
                            count3++;
                        }
                    }
                }
                if (count2 != 0) {
                    recordCount0 = recordCount0 / count2;
                }

                if (count3 != 0) {
                    recordCount1 = recordCount1 / count3;
                }

                testValue = Math.Abs(recordCount0 - recordCount1) >> 1;

                if (testValue <= estimateLevel) break;
                if (recordCount0 > recordCount1) {
                    currentPosY = currentPosY - testValue;
                } else {
                    currentPosY = currentPosY + testValue;
                }
                totalCount++;
                if (totalCount > 10) {
                    break;
                }
            } while (true);

            //End estimate value

            highest_x = currentPosX;
            // The balanced position stands in for the vote peak, so the search below centres on
            // it.
            highest_y = currentPosY;

            int[] rCount = new int[360];


            // Builds only the gradient-direction histogram. This method casts no ray votes.
            for (k = 0; k < Angles; k++) {
                j = pEdgeCenters[k].Y;
                i = pEdgeCenters[k].X;

                if ((i == 0 && j == 0)) {
                    continue;
                }

                // highest is reused here as a buffer index, not as a vote count.
                highest = pEdgeCenters[k].Y * stride + pEdgeCenters[k].X;

                double dx = cedge.GX[highest];
                double dy = cedge.GY[highest];
                int gradientAngle = -ATan2((int)dy, (int)dx);
                if (gradientAngle < 0) {
                    gradientAngle += Angles;
                }
                rCount[gradientAngle]++;
            }
            double rcountMean = 0;
            double rcountStd = 0;

            int rcountVar = 0;

            for (k = 0; k < 360; k++) {

                rcountVar += rCount[k];
            }
            rcountMean = rcountVar / (double)360;
            double sigmaResult = 0;
            for (k = 0; k < 360; k++) {
                double tmpResult = rcountMean - rCount[k];

                sigmaResult += (tmpResult * tmpResult);
            }
            // Same spread measure as in ProcessHoughGradient, checked against 1.5 below.
            rcountStd = Math.Sqrt((sigmaResult / (double)359.0));


            int x_center = 0, y_center = 0;

            int n = 0;

            int maxVote = 0;



            // With no accumulator, every pixel within 15 px of the estimate is a candidate centre.
            int searchRange = 15;

            int x_l = highest_x - searchRange < 0 ? 0 : highest_x - searchRange;
            int x_h = highest_x + searchRange >= width ? width - 1 : highest_x + searchRange;
            int y_l = highest_y - searchRange < 0 ? 0 : highest_y - searchRange;
            int y_h = highest_y + searchRange >= height ? height - 1 : highest_y + searchRange;
            int radiusLimit = (int)Math.Sqrt(width * width + height * height);
            int[] radiusVotes = new int[radiusLimit];
            // vp keeps the seven vote counts around the winning radius for the sub-pixel fit.
            float[] vp = new float[7];
            int raCount = 0;
            float radius_result;
            float[] k_value = new float[5];
            float[] gaus00 = { 0.1429f, -0.0714f, -0.1429f, -0.0714f, 0.1429f };
            float[] gaus01 = { -1.0571f, 0.3286f, 0.8571f, 0.5286f, -0.6571f };
            float result0, result1;
            float subpixel;
            for (j = y_l; j <= y_h; j++) {
                for (i = x_l; i <= x_h; i++) {

                    highest = j * stride + i;

                    deltax = (highest_x - i) * (highest_x - i);
                    deltay = (highest_y - j) * (highest_y - j);

                    if ((deltax + deltay) <= searchRange * searchRange) {

                        for (k = minThreshold / 2; k < maxThreshold / 2; k++) {
                            radiusVotes[k] = 0;
                        }
                        for (k = 0; k < Angles; k++) {

                            if ((pEdgeCenters[k].X != 0 || pEdgeCenters[k].Y != 0)) {
                                // Votes go to the truncated distance from the candidate to each
                                // occupied bin.
                                dist = (int)Math.Sqrt((i - pEdgeCenters[k].X) * (i - pEdgeCenters[k].X) + (j - pEdgeCenters[k].Y) * (j - pEdgeCenters[k].Y));
                                sqrtI2I(((i - pEdgeCenters[k].X) * (i - pEdgeCenters[k].X) + (j - pEdgeCenters[k].Y) * (j - pEdgeCenters[k].Y)));
                                radiusVotes[dist]++;
                            }
                        }

                        for (k = minThreshold / 2; k < maxThreshold / 2; k++) {
                            if (maxVote < radiusVotes[k]) {
                                maxVote = radiusVotes[k];
                                n = k;
                                x_center = i;
                                y_center = j;
                                // Neighbours k-3 to k+3 are stored only when k > 3. raCount = 1
                                // marks that a sample set was stored.
                                if(k>3)
                                {
                                    vp[0] = radiusVotes[k - 3];
                                    vp[1] = radiusVotes[k - 2];
                                    vp[2] = radiusVotes[k - 1];
                                    vp[3] = radiusVotes[k];
                                    vp[4] = radiusVotes[k + 1];
                                    vp[5] = radiusVotes[k + 2];
                                    vp[6] = radiusVotes[k + 3];
                                    raCount = 1;
                                }
                            }
                        }
                    }
                }
            }

            if (n == 0) {
                return ERROR_MESSAGE.ERROR_CIRCLE_NOT_FOUND;
            }
            radius_result = n;
            if (raCount == 1) {
                // A three-point moving average turns the seven votes into five smoothed values,
                // with k_value[2] centred on the winning radius.
                k_value[0] = (vp[0] + vp[1] + vp[2]) / 3;
                k_value[1] = (vp[1] + vp[2] + vp[3]) / 3;
                k_value[2] = (vp[2] + vp[3] + vp[4]) / 3;
                k_value[3] = (vp[3] + vp[4] + vp[5]) / 3;
                k_value[4] = (vp[4] + vp[5] + vp[6]) / 3;
                // result0 and result1 act as the x² and x coefficients of a parabola over the five
                // smoothed values, placed at positions 1 to 5.
                result0 = gaus00[0] * k_value[0] + gaus00[1] * k_value[1] + gaus00[2] * k_value[2] + gaus00[3] * k_value[3] + gaus00[4] * k_value[4];
                result1 = gaus01[0] * k_value[0] + gaus01[1] * k_value[1] + gaus01[2] * k_value[2] + gaus01[3] * k_value[3] + gaus01[4] * k_value[4];
                // A zero x² weight means a flat fit, so the whole-pixel radius is kept.
                if (result0 != 0) {
                    // Vertex of the parabola, shifted by 3 to become an offset from the winning
                    // radius. Smoothed votes 1, 2, 3, 2, 1 give result0 ≈ -0.4285 and result1 ≈
                    // 2.5715, so the vertex is ≈ 3.0 and the offset ≈ 0.
                    subpixel = -result1 / (2 * result0);
                    subpixel = subpixel - 3;
                    radius_result = radius_result + subpixel;
                }
            }
            
            List<Point> outPoints = new List<Point>();
            Point[] circlePoints = new Point[360];
            int outlength = 0;
            int outDistance = 0;
            int outfirstj = 0, outfirstj1 = 0, FirstlineLength = 0;
            // Same fit set as in ProcessHoughGradient, but with integer distances from sqrtI2I.
            for (k = 0; k < 360; k++) {
                if (pEdgeCenters[k].X != 0 && pEdgeCenters[k].Y != 0) {
                    outfirstj = x_center - pEdgeCenters[k].X;
                    outfirstj1 = y_center - pEdgeCenters[k].Y;
                    outDistance = sqrtI2I(outfirstj * outfirstj + outfirstj1 * outfirstj1);
                    if (outDistance >= n - 2 && outDistance <= n + 2) {
                        if (FirstlineLength < outDistance)
                            FirstlineLength = outDistance;
                        outPoints.Add(new Point(pEdgeCenters[k].X, pEdgeCenters[k].Y));
                        circlePoints[k] = new Point(pEdgeCenters[k].X, pEdgeCenters[k].Y);
                    }
                }
            }

            // The chain below reads outPoints[1] and needs at least two points.
            if (outPoints.Count < 2) {
                return ERROR_MESSAGE.ERROR_CIRCLE_NOT_FOUND;
            }
            // The chain starts with the gap between the second and the last fit point. It then
            // adds every second gap from point 0 onward, all as truncated integers.
            outfirstj = outPoints[1].X - outPoints[outPoints.Count-1].X;
            outfirstj1 = outPoints[1].Y - outPoints[outPoints.Count-1].Y;
            outDistance = sqrtI2I(outfirstj * outfirstj + outfirstj1 * outfirstj1);
            outlength += outDistance;
            for (k = 2; k < outPoints.Count; k = k + 2) {
                outfirstj = outPoints[k].X - outPoints[k - 2].X;
                outfirstj1 = outPoints[k].Y - outPoints[k - 2].Y;
                outDistance = sqrtI2I(outfirstj * outfirstj + outfirstj1 * outfirstj1);
                outlength += outDistance;
            }

            // Same percent roundness as in ProcessHoughGradient, built from integer lengths.
            double roundness0 = (outlength * outlength * 100) / (39.47841760435743 * FirstlineLength * FirstlineLength);

            if (roundness0 > 100)
                roundness0 = 100;
            workParam.Roundness = (int)roundness0;

            // Written before the final checks, so the points remain on rejection.
            workParam.ResultPoints.Clear();
            for (k = 0; k < pEdgeCenters.Length; k++) {
                if (pEdgeCenters[k].X != 0 && pEdgeCenters[k].Y != 0) {
                    workParam.ResultPoints.Add(new Point(pEdgeCenters[k].X, pEdgeCenters[k].Y));
                }
            }

            // Looser spread limit than ProcessHoughGradient's 1.3.
            if (rcountStd > 1.5) {
                return ERROR_MESSAGE.ERROR_CIRCLE_NOT_FOUND;
            }

            if (workParam.AreaFilterThreshold > roundness0 && workParam.ToleranceAngle == 1) {
                return ERROR_MESSAGE.ERROR_CIRCLE_NOT_FOUND;
            }

            workParam.CircleCenterX = x_center;
            workParam.CircleCenterY = y_center;

            // CircleRadius truncates the sub-pixel radius, while ResultValue doubles before
            // truncating. A radius of 50.7 gives 50 and 101.
            workParam.CircleRadius = (int)radius_result;
            workParam.ResultValue = (int)(radius_result * 2);


            cedge = null;
            pOutEdge.Clear();
            pResult.Clear();
            return ERROR_MESSAGE.ERROR_NONE;
        }
        /// <summary>
        /// Integer square root by the bit-pair method. It tries each power of four from 2^30 down,
        /// subtracts when the value fits, and returns floor(sqrt(v)), so 50 gives 7. A negative v
        /// never passes the comparison and gives 0.
        /// </summary>
        private int sqrtI2I(int v)
        {
            int one, num, oneOverLoop;
            int op = v;

            oneOverLoop = 1 << 30;
            num = 0;

            while (oneOverLoop > 0)
            {
                one = num + oneOverLoop;
                num >>= 1;

                if (op >= one)
                {
                    op -= one;
                    num += oneOverLoop;
                }
                oneOverLoop >>= 2;
            }
            return num;
        }

        /// <summary>
        /// Integer approximation of atan2 in whole degrees from -180 to 180, taking y first and x
        /// second.
        /// </summary>
        public int ATan2(int y_fp, int x_fp) {
            int coeff_1 = 45;
            int coeff_2 = -56;
            int dq0f = 11;
            int coeff_3 = 135;
            int angle = 0;

            int abs_y = y_fp;

            if (abs_y < 0) {
                abs_y = -abs_y;
            }

            // Points on the x axis give exactly 0 or 180 without the polynomial.
            if (y_fp == 0) {
                if (x_fp >= 0) {
                    angle = 0;
                } else {
                    angle = 180;
                }
            } else if (x_fp >= 0) {
                // Right half-plane: r = (x - |y|)/(x + |y|) in Q15, where 32768 stands for 1.0.
                // The angle is 45 - 56r + 11r³, which gives 0, 45 and 90 degrees at r = 1, 0 and
                // -1.
                int r = ((x_fp - abs_y) << 15) / (x_fp + abs_y);

                // r³ is shifted by 15 after each multiply to stay in Q15 and within int range. For
                // r = -32768 it comes out as -32768.
                int r3 = r * r;
                r3 >>= 15;
                r3 *= r;
                r3 >>= 15;
                r3 *= dq0f;
                angle = coeff_1 + (((coeff_2 * r) + r3) >> 15);
            } else {
                // Left half-plane: r = (x + |y|)/(|y| - x). x = -|y| gives r = 0 and 135 degrees,
                // and r = -1 near the negative x axis gives 180.
                int r = ((x_fp + abs_y) << 15) / (abs_y - x_fp);

                int r3 = r * r;
                r3 >>= 15;
                r3 *= r;
                r3 >>= 15;
                r3 *= dq0f;
                angle = coeff_3 + (((coeff_2 * r) + r3) >> 15);
            }
            // The polynomial works on |y|, so the sign of y decides the sign of the angle.
            if (y_fp < 0) {
                return -angle;
            }
            return angle;
        }
    }
}
