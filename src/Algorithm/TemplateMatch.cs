/*
 * Locates a template inside an 8bpp search buffer by trying every top-left placement in a clamped
 * range and scoring each one. Process first clamps the placement range to where the whole template
 * fits. The algorithm fixed at construction then picks between a sum-of-absolute-differences scan
 * and a ring-based, rotation-invariant scan. The circular scan reads each template pixel's
 * distance and direction from lookup tables laid out at camera resolution. It chooses the
 * placement whose ring means agree best, then estimates rotation by circularly correlating
 * per-degree means. Both scans write position, similarity and angle into the one MatchParam
 * instance that the property exposes.
 */
using System;
using System.Drawing;
using ImageLib.EnumType;
using ImageLib.Params;

namespace ImageLib.Algorithm
{
    /// <summary>
    /// Finds a template in an 8bpp search buffer. MatchParam gets the template's top-left in the
    /// search buffer, the similarity in percent (0..100) and, for the circular match, the template's
    /// rotation in radians, counterclockwise on screen as Work.MatchAngle.
    /// </summary>
    public class TemplateMatch
    {
        /// <summary>
        /// Fixed at construction: the two circular kinds run MatchCircular, and every other value
        /// runs MatchSad.
        /// </summary>
        private MATCH_ALGORITHM _eAlgorithm;
        /// <summary>
        /// One instance for the object's whole life; each Process overwrites its fields, so a
        /// reference a caller keeps always shows the latest result.
        /// </summary>
        private MatchParam _matchParam;

        public MatchParam MatchParam
        {
            get { return _matchParam; }
        }

        public TemplateMatch(MATCH_ALGORITHM eAlgorithm)
        {
            _eAlgorithm = eAlgorithm;
            _matchParam = new MatchParam();
        }

        /// <summary>
        /// roi holds the template placements (top-left) to try, both ends included. The lookup tables
        /// are LookUpTables' distance and atan2 (degrees) around the camera image centre.
        /// </summary>
        public unsafe void Process(byte* pSearch, int searchWidth, int searchHeight, int searchStride,
                                   byte* pTemplate, int templateWidth, int templateHeight, int templateStride,
                                   Rectangle roi, double[] lookupDistanceMap, double[] lookupAtan2)
        {
            // Clamps placements so the template lies wholly inside the search buffer: with
            // searchWidth 752, templateWidth 80 and roi.Right 800, right becomes 672, and the last
            // placement covers columns 672..751.
            int right = Math.Min(roi.Right, searchWidth - templateWidth);
            int bottom = Math.Min(roi.Bottom, searchHeight - templateHeight);
            // Left and top stay at or above 0 and at most right and bottom, so the inclusive loops
            // below run at least once whenever right and bottom are not negative.
            int left = Math.Min(Math.Max(roi.Left, 0), right);
            int top = Math.Min(Math.Max(roi.Top, 0), bottom);

            switch (_eAlgorithm)
            {
                case MATCH_ALGORITHM.MATCH_CIRCULAR:
                case MATCH_ALGORITHM.MATCH_ALIGNMENT_CIRCULAR:
                    MatchCircular(pSearch, searchStride, pTemplate, templateWidth, templateHeight, templateStride,
                                  left, top, right, bottom, lookupDistanceMap, lookupAtan2);
                    break;
                default:
                    MatchSad(pSearch, searchStride, pTemplate, templateWidth, templateHeight, templateStride, left, top, right, bottom);
                    break;
            }
        }

        // Sum of absolute pixel differences; the least sum wins. Similarity compares it with the sum
        // against a flat patch of the template's mean: 100 for equal pixels, 0 for no better than flat.
        private unsafe void MatchSad(byte* pSearch, int searchStride, byte* pTemplate, int templateWidth, int templateHeight, int templateStride,
                                     int left, int top, int right, int bottom)
        {
            int x, y, tx, ty;
            // Starts at the largest value so the first placement always wins; later ones replace
            // it only when strictly smaller, so ties keep the earliest placement in row order.
            long best = long.MaxValue;
            int bestX = left, bestY = top;

            for (y = top; y <= bottom; y++)
            {
                for (x = left; x <= right; x++)
                {
                    long sad = 0;
                    // Stops adding rows once the partial sum reaches the best so far; such a
                    // placement cannot win, and its partial sum is never used.
                    for (ty = 0; ty < templateHeight && sad < best; ty++)
                    {
                        byte* s = pSearch + (y + ty) * searchStride + x;
                        byte* t = pTemplate + ty * templateStride;
                        for (tx = 0; tx < templateWidth; tx++)
                            sad += Math.Abs(s[tx] - t[tx]);
                    }
                    if (sad < best)
                    {
                        best = sad;
                        bestX = x;
                        bestY = y;
                    }
                }
            }

            // The template mean and the template's absolute deviation from it give the flat-patch
            // reference for the similarity.
            long sum = 0;
            for (ty = 0; ty < templateHeight; ty++)
                for (tx = 0; tx < templateWidth; tx++)
                    sum += pTemplate[ty * templateStride + tx];
            double mean = (double)sum / Math.Max(templateWidth * templateHeight, 1);
            double flat = 0D;
            for (ty = 0; ty < templateHeight; ty++)
                for (tx = 0; tx < templateWidth; tx++)
                    flat += Math.Abs(pTemplate[ty * templateStride + tx] - mean);

            _matchParam.MatchX = bestX;
            _matchParam.MatchY = bestY;
            // For example, flat 5000 and best 1000 give 100 - 20 = 80, and best at or above flat
            // gives 0. A uniform template has flat 0, which is replaced by 1, so any difference at
            // all drives the score to 0.
            _matchParam.Similarity = (int)Math.Round(Math.Max(0D, 100D - 100D * best / Math.Max(flat, 1D)));
            _matchParam.Angle = 0D;
        }

        // Rotation-invariant match: the mean of each one-pixel ring around the template centre (inside
        // the inscribed circle) does not change when the template turns. The placement whose ring means
        // agree best wins; the rotation is then the shift that best lines up the mean per degree of
        // direction around the centre (cf. RotationAngle).
        private unsafe void MatchCircular(byte* pSearch, int searchStride, byte* pTemplate, int templateWidth, int templateHeight, int templateStride,
                                          int left, int top, int right, int bottom, double[] lookupDistanceMap, double[] lookupAtan2)
        {
            int i, x, y, tx, ty;
            int cameraRes = SystemParam.CAMERA_RESOLUTION_X;
            int centerX = templateWidth / 2;
            int centerY = templateHeight / 2;
            // Shifts template coordinates so the template centre falls on the camera image centre,
            // where the lookup tables are centred; the table values then read as distance and
            // direction from the template centre.
            int startX = SystemParam.CAMERA_RESOLUTION_X / 2 - centerX;
            int startY = SystemParam.CAMERA_RESOLUTION_Y / 2 - centerY;
            // Only pixels closer than this to the centre are used, so rings run 0 .. radius - 1
            // and never reach past the template's edges.
            int radius = Math.Min(templateWidth, templateHeight) / 2;
            // Size of the per-degree histogram; lookup angles are folded into it by the modulo
            // below.
            int capacity = SystemParam.MAX_ANGLES * 2;

            // pixels inside the circle: template offset, search offset, ring and degree
            int count = 0;
            int[] templateOffset = new int[templateWidth * templateHeight];
            int[] searchOffset = new int[templateWidth * templateHeight];
            int[] ring = new int[templateWidth * templateHeight];
            int[] degree = new int[templateWidth * templateHeight];
            int[] ringCount = new int[radius];
            int[] degreeCount = new int[capacity];
            for (ty = 0; ty < templateHeight; ty++)
            {
                for (tx = 0; tx < templateWidth; tx++)
                {
                    // Indexed with the camera row length, because the lookup tables cover the
                    // whole camera image.
                    int index = (ty + startY) * cameraRes + (tx + startX);
                    double dist = lookupDistanceMap[index];
                    if (dist < radius)
                    {
                        templateOffset[count] = ty * templateStride + tx;
                        // The same pixel expressed with the search row length, so
                        // s[searchOffset[i]] reads the pixel under template pixel i at any
                        // placement.
                        searchOffset[count] = ty * searchStride + tx;
                        // Truncation picks the ring: a pixel at distance 2.7 falls in ring 2.
                        ring[count] = (int)dist;
                        degree[count] = (int)lookupAtan2[index] % capacity;
                        ringCount[ring[count]]++;
                        // The centre ring is left out of the direction counts, matching the degree
                        // sums built after the placement search.
                        if (ring[count] > 0)
                            degreeCount[degree[count]]++;
                        count++;
                    }
                }
            }

            double[] templateRing = new double[radius];
            for (i = 0; i < count; i++)
                templateRing[ring[i]] += pTemplate[templateOffset[i]];
            for (i = 0; i < radius; i++)
                templateRing[i] /= ringCount[i];

            double best = double.MinValue;
            int bestX = left, bestY = top;
            double[] searchRing = new double[radius];
            for (y = top; y <= bottom; y++)
            {
                for (x = left; x <= right; x++)
                {
                    byte* s = pSearch + y * searchStride + x;
                    Array.Clear(searchRing, 0, radius);
                    // Ring means at this placement depend only on which pixels lie at which
                    // distance from the centre, not on how the template is turned.
                    for (i = 0; i < count; i++)
                        searchRing[ring[i]] += s[searchOffset[i]];
                    for (i = 0; i < radius; i++)
                        searchRing[i] /= ringCount[i];

                    double r = Concordance(templateRing, searchRing, ringCount);
                    // Strictly greater, so ties keep the earliest placement in row order.
                    if (r > best)
                    {
                        best = r;
                        bestX = x;
                        bestY = y;
                    }
                }
            }

            // mean per degree (the centre pixel has no direction), smoothed over 5 degrees
            double[] templateDegree = new double[capacity];
            double[] searchDegree = new double[capacity];
            // Rotation is estimated only at the winning placement.
            byte* pMatch = pSearch + bestY * searchStride + bestX;
            for (i = 0; i < count; i++)
            {
                if (ring[i] > 0)
                {
                    templateDegree[degree[i]] += pTemplate[templateOffset[i]];
                    searchDegree[degree[i]] += pMatch[searchOffset[i]];
                }
            }
            for (i = 0; i < capacity; i++)
            {
                // Degree bins that received no pixels stay 0 in both profiles.
                if (degreeCount[i] > 0)
                {
                    templateDegree[i] /= degreeCount[i];
                    searchDegree[i] /= degreeCount[i];
                }
            }
            // Both profiles are smoothed the same way, which damps single-bin noise before the
            // shift search.
            templateDegree = Smooth(templateDegree);
            searchDegree = Smooth(searchDegree);

            double[] shiftCorrelation = new double[capacity];
            int bestShift = 0;
            // Tries every circular shift of the search profile against the template profile;
            // bestShift keeps the first maximum.
            for (i = 0; i < capacity; i++)
            {
                shiftCorrelation[i] = Correlation(templateDegree, searchDegree, i);
                if (shiftCorrelation[i] > shiftCorrelation[bestShift])
                    bestShift = i;
            }
            double prev = shiftCorrelation[(bestShift + capacity - 1) % capacity];
            double next = shiftCorrelation[(bestShift + 1) % capacity];
            double peak = shiftCorrelation[bestShift];
            // A parabola through the peak and its two neighbours refines the shift by a fraction
            // of a bin, and is used only when the curve bends down there. For example, prev 0.8,
            // peak 1.0 and next 0.9 give 0.5 * (-0.1) / (-0.3) = 0.17.
            double fraction = (prev - 2 * peak + next) < 0D ? 0.5 * (prev - next) / (prev - 2 * peak + next) : 0D;
            double angle = bestShift + fraction;
            // Maps shifts past half the capacity to negative values, so a shift of capacity - 10
            // becomes -10.
            if (angle > capacity / 2)
                angle -= capacity;

            _matchParam.MatchX = bestX;
            _matchParam.MatchY = bestY;
            // Concordance can be negative, which is clipped to 0; a concordance of 1 maps to 100.
            _matchParam.Similarity = (int)Math.Round(Math.Max(0D, best) * 100D);
            // The conversion treats each bin as one degree.
            _matchParam.Angle = angle * Math.PI / 180D;
        }

        // Lin's concordance of the ring means, each ring weighing its pixel count: 1 only for equal
        // rings, lowered by any difference of shape, level or contrast; 0 when both are flat
        private static double Concordance(double[] a, double[] b, int[] weight)
        {
            int k, n = a.Length;
            double sumW = 0D, meanA = 0D, meanB = 0D;
            for (k = 0; k < n; k++)
            {
                sumW += weight[k];
                meanA += weight[k] * a[k];
                meanB += weight[k] * b[k];
            }
            // Weighted means; dividing by at least 1 keeps all-zero weights from dividing by zero.
            meanA /= Math.Max(sumW, 1D);
            meanB /= Math.Max(sumW, 1D);

            double ab = 0D, aa = 0D, bb = 0D;
            for (k = 0; k < n; k++)
            {
                double da = a[k] - meanA;
                double db = b[k] - meanB;
                ab += weight[k] * da * db;
                aa += weight[k] * da * da;
                bb += weight[k] * db * db;
            }
            // Unlike Pearson, the gap between the means adds to the denominator: if b equals a
            // plus 10 everywhere, ab equals aa and bb, and the result is 2aa / (2aa + 100 sumW),
            // which is below 1.
            double denominator = aa + bb + sumW * (meanA - meanB) * (meanA - meanB);
            return denominator > 0D ? 2D * ab / denominator : 0D;
        }

        // Pearson correlation of a[k] with b[(k + shift) % length]; 0 when either is flat
        private static double Correlation(double[] a, double[] b, int shift)
        {
            int k, n = a.Length;
            double meanA = 0D, meanB = 0D;
            for (k = 0; k < n; k++)
            {
                meanA += a[k];
                meanB += b[k];
            }
            meanA /= Math.Max(n, 1);
            meanB /= Math.Max(n, 1);

            double ab = 0D, aa = 0D, bb = 0D;
            for (k = 0; k < n; k++)
            {
                double da = a[k] - meanA;
                // The modulo wraps the shift around, so the last bins of a are compared with the
                // first bins of b.
                double db = b[(k + shift) % n] - meanB;
                ab += da * db;
                aa += da * da;
                bb += db * db;
            }
            return (aa > 0D && bb > 0D) ? ab / Math.Sqrt(aa * bb) : 0D;
        }

        /// <summary>
        /// Circular five-bin moving average; the index wrap averages the bins at both ends of the
        /// array across the seam.
        /// </summary>
        private static double[] Smooth(double[] values)
        {
            int n = values.Length;
            double[] smooth = new double[n];
            for (int k = 0; k < n; k++)
                for (int j = -2; j <= 2; j++)
                    smooth[k] += values[(k + j + n) % n] / 5D;
            return smooth;
        }
    }
}
