/*
 * Fits a straight line to 2-D points by repeated random sampling. Each round fits a line to a few
 * randomly picked points and counts the points lying near it. Whenever a round beats the best
 * count so far, the line is refitted on that round's near points and stored in A, B and C as A·x +
 * B·y + C = 0. The integer overload uses ordinary least squares on y with a 1-pixel band. The
 * floating-point overload uses a principal-axis fit with a 0.5 band, then adjusts the final slope
 * to lower the best inliers' summed distance. Coefficients from an earlier call stay only if no
 * round finds an inlier.
 */
using System.Collections.Generic;
using System.Drawing;

namespace ImageLib.Algorithm
{
    /// <summary>
    /// <para>The class represents a set of functions for process Line-Fit.</para>
    /// </summary>
    public class RansacLineFit
    {
        #region Properties

        /// <summary>
        /// <para>Gets Slope A.</para>
        /// </summary>
        public double A
        {
            get
            {
                return this._a;
            }
        }
        /// <summary>
        /// Slope of the stored line. The value 1 together with B = 0 marks an upright line x = -C.
        /// </summary>
        private double _a;

        /// <summary>
        /// <para>Gets line coefficient B.</para>
        /// </summary>
        public double B
        {
            get
            {
                return this._b;
            }
        }
        /// <summary>
        /// Either -1, for a line y = A·x + C, or 0 for an upright line.
        /// </summary>
        private double _b;

        /// <summary>
        /// <para>Gets line coefficient C.</para>
        /// </summary>
        public double C
        {
            get
            {
                return this._c;
            }
        }
        /// <summary>
        /// With B = -1 this is the y-intercept; with B = 0 it is minus the line's x position.
        /// </summary>
        private double _c;

        /// <summary>
        /// <para>Inline points list.</para>
        /// </summary>
        private List<Point> _listInlier = new List<Point>();

        /// <summary>
        /// <para>Least sample number to process LineFit, default is 3.</para>
        /// </summary>
        private int _sampleNumber = 3;
        #endregion

        #region Construct
        /// <summary>
        /// <para>Create a default ransac line fit.</para>
        /// </summary>
        public RansacLineFit()
        {
        }
        /// <summary>
        /// <para>Create a ransac line fit with sampleNumber.</para>
        /// </summary>
        /// <param name="sampleNumber">Sample number</param>
        public RansacLineFit(int sampleNumber)
        {
            // Sets both how many points each round samples and the round count, because the round
            // formula raises 0.4 to this power.
            this._sampleNumber = sampleNumber;
        }
        #endregion

        #region Method API
        /// <summary>
        /// <para>Process ransac line fit algorithm.</para>
        /// </summary>
        /// <param name="listEdge">Original edge points</param>
        public void Process(List<Point> listEdge)
        {
            if (listEdge.Count <= 0)
            {
                return;
            }
            // Round count from the usual RANSAC bound log(1 - 0.99) / log(1 - 0.4^n), which gives
            // a 99% chance of one all-inlier sample if 40% of points fit. With the default n = 3,
            // 0.4^3 = 0.064, so 1 + 4.605 / 0.0661 ≈ 70.6, truncated to 70 rounds.
            int num = (int)(1 + (System.Math.Log(1 - 0.99) / System.Math.Log(1 - System.Math.Pow(0.4, this._sampleNumber))));//sample's number

            int threshold = 1;//threshold

            double num_1 = 0;//original sample's number

            // Seeding with the point count makes inputs of equal size draw the same index
            // sequence, so repeated runs give the same line.
            System.Random rand = new System.Random(listEdge.Count);//random's seed

            for (int i = 0; i < num; i++)
            {
                List<Point> listRandom = new List<Point>();
                List<Point> listInline = new List<Point>();

                int index;
                // Draws with replacement, so one sample can hold the same point more than once.
                for (int _i = 0; _i < this._sampleNumber; _i++)//random's points number
                {
                    index = rand.Next(listEdge.Count);
                    listRandom.Add(listEdge[index]);
                }

                double E = 0,
                    F = 0,
                    S = 0,
                    num2 = 0, num3 = 0, n1 = 0, n2 = 0;//Least square method processed parameters
                // Accumulates the normal-equation sums for y = a·x + b: E = Σx², F = Σx, S = Σxy,
                // n2 = Σy.
                for (int j = 0; j < this._sampleNumber; j++)
                {
                    E += System.Math.Pow(listRandom[j].X, 2);
                    F += listRandom[j].X;
                    S += listRandom[j].X * listRandom[j].Y;
                    n2 += listRandom[j].Y;
                }
                // This is 1 / (n·Σx² − (Σx)²). The bracket is zero when every sampled X is equal,
                // and the division then yields infinity, which selects the upright-line branch.
                n1 = 1 / (this._sampleNumber * E - System.Math.Pow(F, 2));

                double a, b;
                if (double.IsInfinity(n1))
                {
                    a = 1;
                    b = 0;
                }
                else
                {
                    // Example: samples (0,1), (1,3), (2,5) give E = 5, F = 3, S = 13, n2 = 9 and
                    // n1 = 1/6. So a = (39 − 27)/6 = 2 and b = (−39 + 45)/6 = 1, the line y = 2x +
                    // 1.
                    a = n1 * (this._sampleNumber * S - F * n2);
                    b = n1 * (-F * S + E * n2);
                }
                for (int j = 0; j < listEdge.Count; j++)
                {
                    // A sample of one X is the upright line x = X.
                    double d = double.IsInfinity(n1) ? System.Math.Abs(listEdge[j].X - listRandom[0].X)
                        : System.Math.Abs(a * listEdge[j].X - listEdge[j].Y + b) / System.Math.Sqrt(System.Math.Pow(a, 2) + 1);
                    // A perpendicular distance under 1 pixel counts as an inlier; num2 holds this
                    // round's inlier count.
                    if (d < threshold)
                    {
                        num2++;
                        listInline.Add(listEdge[j]);
                    }
                }

                // Only a strictly larger count replaces the stored line, so on ties the earlier
                // round wins.
                if (num2 > num_1)
                {
                    num_1 = num2;

                    E = 0;
                    F = 0;
                    S = 0;
                    num2 = 0; num3 = 0; n1 = 0; n2 = 0;
                    a = 0; b = 0;

                    // Refits with the same least-squares sums, but over every inlier of this round
                    // rather than the few sampled points.
                    num3 = listInline.Count;
                    for (int j = 0; j < num3; j++)
                    {
                        E += System.Math.Pow(listInline[j].X, 2);
                        F += listInline[j].X;
                        S += listInline[j].X * listInline[j].Y;
                        n2 += listInline[j].Y;
                    }
                    n1 = 1 / (num3 * E - System.Math.Pow(F, 2));
                    if (double.IsInfinity(n1))
                    {
                        this._a = 1;
                        this._b = 0;

                        // Stored as 1·x + 0·y − X = 0, the upright line through the first inlier.
                        this._c = -listInline[0].X;
                    }
                    else
                    {
                        this._a = n1 * (num3 * S - F * n2);
                        this._b = -1;

                        // num2 is reused here for the intercept; the inlier count it held is
                        // already saved in num_1.
                        num2 = n1 * (-F * S + E * n2);
                        this._c = num2;
                    }
                }
            }
        }
        /// <summary>
        /// <para>Process ransac line fit algorithm.</para>
        /// </summary>
        /// <param name="listEdge">Original edge points</param>
        public void Process(List<PointF> listEdge)
        {
            // Samples are drawn without repeats, so there must be at least as many points as the
            // sample size, or the drawing loop could never finish.
            if (listEdge.Count <= 0 || listEdge.Count < this._sampleNumber)
            {
                return;
            }
            int num = (int)(1 + (System.Math.Log(1 - 0.99) / System.Math.Log(1 - System.Math.Pow(0.4, this._sampleNumber))));//sample's number is up to?

            int[] array = new int[this._sampleNumber];

            // Points closer than half a unit to a candidate line count as inliers.
            double lowerBound = 0.5;//threshold
            double upperBound = double.MaxValue;

            int ori = 0;//original sample's number

            System.Random rand = new System.Random(listEdge.Count);//random's seed

            // These lists are cleared each round rather than reallocated.
            List<PointF> arrayRandom = new List<PointF>();
            List<PointF> listInline = new List<PointF>();
            List<PointF> listBestInline = new List<PointF>();

            for (int i = 0; i < num; i++)
            {
                int index = 0;
                arrayRandom.Clear();
                listInline.Clear();
                while (index < this._sampleNumber)
                {
                    bool random = false;

                    int _index = rand.Next(listEdge.Count);
                    // Has no effect, since Next already returns a value below the count.
                    _index %= listEdge.Count;

                    #region Make sure that numbers will not repeat

                    if (index == 0)
                    {
                        array[index] = _index;
                    }
                    else
                    {
                        // Rejects an index already drawn this round, so each sample holds distinct
                        // points; array keeps the indices picked so far.
                        for (int j = 0; j < index; j++)
                        {
                            if (array[j] == _index)
                            {
                                random = true;
                                break;
                            }
                        }
                    }
                    if (!random)
                    {
                        arrayRandom.Add(listEdge[_index]);
                        array[index] = _index;
                        index++;
                    }
                    #endregion
                }

                int inlier = 0;

                double a, b, c;
                double E = 0, F = 0, S = 0, n1 = 0, n2 = 0, n3 = 0;
                E = 0; F = 0; S = 0; n2 = 0; n1 = 0; n3 = 0;

                // Sums for a principal-axis fit: E = Σx, F = Σy, S = Σx², n2 = Σxy, n1 = Σy², n3 =
                // point count.
                for (int t = 0; t < this._sampleNumber; t++)
                {
                    double x = arrayRandom[t].X;
                    double y = arrayRandom[t].Y;

                    E += x;
                    F += y;

                    S += x * x;
                    n2 += x * y;
                    n1 += y * y;

                    n3 += 1;
                }
                // Population variance of x (n4), covariance (n5) and variance of y (n6) about the
                // centroid.
                double n4 = (S - E * E / n3) / n3,
                    n5 = (n2 - E * F / n3) / n3,
                    n6 = (n1 - F * F / n3) / n3;
                // Half of atan2(2·cov, var x − var y) is the direction of greatest spread, which
                // minimises perpendicular rather than vertical distances. Example: (0,0), (1,1),
                // (2,2) give n4 = n5 = n6 = 2/3, so the angle is atan2(4/3, 0)/2 = π/4.
                double n7 = System.Math.Atan2(2 * n5, n4 - n6) / 2d;
                double cos = System.Math.Cos(n7), sin = System.Math.Sin(n7);
                double n8 = E / n3, n9 = F / n3;
                if (cos == 0)
                {
                    a = 1;
                    b = 0;
                    c = -(double)arrayRandom[0].X;
                }
                else
                {
                    // This is the line through the centroid (n8, n9) with slope tan of the angle,
                    // y = a·x + c where c = ȳ − a·x̄. For the example above, a = 1 and c = 1 − 1 =
                    // 0, giving y = x.
                    a = sin / cos;
                    b = -1;
                    c = n9 - sin * n8 / cos;
                }

                for (int j = 0; j < listEdge.Count; j++)
                {
                    double d = System.Math.Abs(a * listEdge[j].X + b * listEdge[j].Y + c) / System.Math.Sqrt(System.Math.Pow(a, 2) + 1);
                    if (d < lowerBound)
                    {
                        inlier++;
                        listInline.Add(listEdge[j]);
                    }
                }

                if (inlier > ori)
                {
                    ori = inlier;
                    // Copied because listInline is cleared at the start of the next round; the
                    // copy feeds the slope refinement after the loop.
                    listBestInline = new List<PointF>(listInline);

                    E = 0; F = 0; S = 0; n2 = 0; n1 = 0; n3 = 0;
                    n4 = 0;
                    n5 = 0;
                    n6 = 0;

                    n7 = 0;
                    cos = 0;
                    sin = 0;

                    n8 = 0;
                    n9 = 0;

                    // Refits over all of this round's inliers with the same principal-axis
                    // formulas. The variable roles shift here: n1 is the inlier count, n3 is Σy²,
                    // n4 is the point count, n5 to n7 are the moments and n8 is the angle.
                    n1 = listInline.Count;
                    for (int t = 0; t < n1; t++)
                    {
                        double x = listInline[t].X;
                        double y = listInline[t].Y;

                        E += x;
                        F += y;

                        S += x * x;
                        n2 += x * y;
                        n3 += y * y;

                        n4 += 1;
                    }
                    n5 = (S - E * E / n4) / n4;
                    n6 = (n2 - E * F / n4) / n4;
                    n7 = (n3 - F * F / n4) / n4;
                    n8 = System.Math.Atan2(2 * n6, n5 - n7) / 2d;
                    cos = System.Math.Cos(n8);
                    sin = System.Math.Sin(n8);
                    n9 = E / n4;
                    double n10 = F / n4;
                    // Angles near ±90° give a cosine below 0.00001. These are stored as the
                    // upright line through the first inlier instead of a huge tan slope.
                    if (cos < 0.00001)
                    {
                        this._a = 1;
                        this._b = 0;
                        this._c = -listInline[0].X;
                    }
                    else
                    {
                        this._a = sin / cos;
                        this._b = -1;
                        this._c = n10 - sin * n9 / cos;
                    }
                }
            }

            //refine solution on the best model's inliers
            listInline = listBestInline;

            // Skips slope refinement when the slope's magnitude exceeds 1000, that is, for steep
            // lines.
            if (this._a > 1000 || this._a < -1000)
            {
                return;
            }

            double inlierDist = 0;

            double A = this._a;//previous param

            // Search step of tan(0.1°) ≈ 0.001745 in slope units; the search spans ten steps, ≈
            // 0.01745, on each side of the current slope.
            double angleThres = System.Math.Tan(0.1 * System.Math.PI / 180);
            double step = angleThres * 10;

            upperBound = double.MaxValue;

            // The baseline is the summed perpendicular distance of the best round's inliers to the
            // stored line.
            for (int i = 0; i < listInline.Count; i++)
            {
                double d = System.Math.Abs(this._a * listInline[i].X + this._b * listInline[i].Y + this._c) / System.Math.Sqrt(System.Math.Pow(this._a, 2) + 1);

                inlierDist += d;
            }
            upperBound = inlierDist;

            double tempa = this._a - step;
            // Tries roughly 21 slopes from a − step to a + step while B and C stay fixed, and
            // keeps the slope with the smallest summed distance. Only a strict improvement counts,
            // so the original slope survives ties, and the intercept is not recomputed.
            for (; tempa <= this._a + step; tempa += angleThres)
            {
                inlierDist = 0;
                for (int i = 0; i < listInline.Count; i++)
                {
                    double d = System.Math.Abs(tempa * listInline[i].X + this._b * listInline[i].Y + this._c) / System.Math.Sqrt(System.Math.Pow(tempa, 2) + 1);

                    inlierDist += d;
                }

                if (upperBound > inlierDist)
                {
                    upperBound = inlierDist;
                    A = tempa;
                }
            }

            // If no trial beat the baseline, A still holds the slope from before the search.
            this._a = A;
        }
        #endregion
    }
}
