/*
 * Fits one circle to a list of edge points by random sampling, and keeps the fit supported by the
 * most points. The result is exposed through Circle. Process draws 10-point samples and solves a
 * least-squares circle in floating point through the Matrix type. It counts points within a
 * distance band and refits on the inliers of each new best model. Process_Circle_Detect instead
 * takes 3 index-spaced points and solves the exact circle through them in 16.16 fixed point with
 * the adi_ integer helpers. It ranks candidates in a small table, and both methods write
 * _bestCircle, so the last call's result wins.
 */
using System.Collections.Generic;
using ImageLib.Params;
using System.Linq;
using System;
using System.Drawing;

namespace ImageLib.Algorithm
{
    using ImageLib.Matrix;
    using Matrix = Matrix.Matrix;

    /// <summary>
    /// 用 ransc 进行圆拟合，过滤误匹配的情况。
    /// </summary>
    public class RansacCircleFit
    {
        /// <summary>
        /// Scratch model written by CalculateModelParam and read by ModelVerification. Process
        /// swaps in a fresh object once a fit becomes the best, so later fits cannot change the
        /// stored best.
        /// </summary>
        CircleParam _circle = new CircleParam();
        /// <summary>
        /// Result of the last Process or Process_Circle_Detect call. It keeps whatever it held
        /// before if no candidate qualifies.
        /// </summary>
        CircleParam _bestCircle = new CircleParam();
        /// <summary>
        /// Inliers of the current model. ModelVerification only appends, so Process clears it
        /// before each count.
        /// </summary>
        List<Point> _listInlier = new List<Point>();
        /// <summary>
        /// One generator per instance, so each sampling call continues the same pseudo-random
        /// sequence.
        /// </summary>
        Random _random = new Random();
        public CircleParam Circle { get { return _bestCircle; } }
        public RansacCircleFit()
        {
        }

        /// <summary>
        /// Draws nNumberofSample points at random, rejecting a pick whose coordinates equal one
        /// already taken. The loop ends only when enough distinct coordinates are collected, so
        /// edgePoint must hold at least nNumberofSample different points. Repeated entries in the
        /// list are allowed but count once.
        /// </summary>
        private List<Point> GenerateSample(List<Point> edgePoint, int nNumberofSample)
        {
            List<Point> listSample = new List<Point>();

            Random ro = _random;
            while (listSample.Count < nNumberofSample)
            {
                int value = ro.Next(edgePoint.Count);
                // True here means no equal point has been found yet, so the pick may be added.
                bool isSamePoint = true;
                Point pickedPoint = edgePoint[value];
                for (int j = 0; j < listSample.Count; j++)
                {
                    if (pickedPoint.X == listSample[j].X)
                    {
                        if (pickedPoint.Y == listSample[j].Y)
                        {
                            isSamePoint = false;
                        }
                    }
                }

                if (isSamePoint)
                {
                    listSample.Add(pickedPoint);
                }
            }

            return listSample;
        }

        /// <summary>
        /// Least-squares fit of x² + y² + D·x + E·y + F = 0. Each row of ptPosition is (x, y, 1)
        /// and the right side is -(x² + y²), solved through the normal equations (AᵀA)⁻¹Aᵀb.
        /// Returns false and leaves _circle unchanged when a centre coordinate is not positive or F
        /// ≤ 0. Otherwise it stores the truncated integer centre and radius.
        /// </summary>
        private bool CalculateModelParam(Point[] ptSample, int nNumberofSamples)
        {
            Matrix ptPosition = new Matrix(nNumberofSamples, 3);// 坐标点位置

            Matrix equalPosition = new Matrix(nNumberofSamples, 1);// 等号右边的方程

            int i;
            double x, y;
            for (i = 0; i < nNumberofSamples; ++i)
            {
                x = ptSample[i].X;
                y = ptSample[i].Y;
                // Matrix indices start at 1.
                ptPosition[i + 1, 1] = new Complex(x);
                ptPosition[i + 1, 2] = new Complex(y);
                ptPosition[i + 1, 3] = new Complex(1);

                equalPosition[i + 1, 1] = new Complex(-(x * x + y * y));
            }

            // AᵀA is singular when the points are collinear or fewer than three of them are
            // distinct.
            Matrix tempMat = (ptPosition.Transpose() * ptPosition).Inverse() * ptPosition.Transpose();

            Matrix result = tempMat * equalPosition;

            // Example: for centre (10, 20) and radius 5 the solution is D = -20, E = -40, F = 475.
            // That gives -D/2 = 10, -E/2 = 20 and radius √(100 + 400 - 475) = 5.
            double tempValue1 = -result[1, 1].Re / 2;
            double tempValue2 = -result[2, 1].Re / 2;
            double tempValue3 = result[3, 1].Re;

            // F equals cx² + cy² - r², so F > 0 accepts only circles that leave the image origin
            // outside.
            if (tempValue1 <= 0 || tempValue2 <= 0 || tempValue3 <= 0)
            {
                return false;
            }

            _circle.CenterX = (int)tempValue1;
            _circle.CenterY = (int)tempValue2;
            _circle.Radius = (int)Math.Sqrt(tempValue1 * tempValue1 + tempValue2 * tempValue2 - tempValue3);

            return true;
        }

        /// <summary>
        /// Counts edge points whose distance to the _circle centre differs from its radius by at
        /// most nDistanceThreshold. Each one is appended to _listInlier, and the list's total count
        /// is returned, including anything already in it. Example: centre (10, 20), radius 5,
        /// threshold 1: point (16, 20) lies 6 away, off by 1, and counts.
        /// </summary>
        private int ModelVerification(List<Point> edgePoint, int nDistanceThreshold)
        {
            var circleParam = _circle;
            foreach (var p in edgePoint)
            {
                double length = Math.Sqrt((p.X - circleParam.CenterX) * (p.X - circleParam.CenterX) + (p.Y - circleParam.CenterY) * (p.Y - circleParam.CenterY));

                double d = Math.Abs(length - circleParam.Radius);

                if (d <= nDistanceThreshold)
                {
                    _listInlier.Add(p);
                }
            }
            return _listInlier.Count;
        }

        /// <summary>
        /// 进行圆拟合
        /// </summary>
        /// <param name="edgePoint">圆轮廓点信息</param>
        /// <param name="nDistanceThreshold">点到圆的距离误差</param>
        public void Process(List<Point> edgePoint, int nDistanceThreshold)
        {
            // Fewer than 10 points leave _bestCircle as it was.
            const int n = 10;// 最小采样点数
            if (edgePoint.Count < n)
            {
                return;
            }
            
            const int cnIterations = 200;// 采样次数

            // Starts below any possible count, so the first model with 3 or more inliers becomes
            // the best.
            long maxInlier = long.MinValue;// 最佳模型的Inliers点数
            Point[] ptSample = new Point[n];
            for (int i = 0; i < cnIterations; ++i)
            {
                // Each sample overwrites all ten entries of ptSample.
                GenerateSample(edgePoint, n).CopyTo(ptSample);
                if (CalculateModelParam(ptSample, n))
                {
                    _listInlier.Clear();
                    int inliers = ModelVerification(edgePoint, nDistanceThreshold);
                    // Strictly greater, so a later model with the same inlier count does not
                    // replace the earlier one.
                    if (maxInlier < inliers && inliers >= 3)// 三点以上才能拟合圆
                    {
                        maxInlier = inliers;

                        // The refit over all inliers replaces the sample fit in _circle. If it
                        // returns false, _circle still holds the sample fit, and that is stored
                        // instead.
                        Point[] inlierPoints = new Point[inliers];
                        _listInlier.CopyTo(inlierPoints);
                        CalculateModelParam(inlierPoints, _listInlier.Count);
                        _bestCircle = _circle;
                        // Detaching _circle from _bestCircle keeps later fits from writing into
                        // the stored best.
                        _circle = new CircleParam();
                    }
                }
            }
        }

        /// <summary>
        /// Produces a sample of nNumberofSample different points.
        /// </summary>
        /// <param name="edgePoint">要进行圆检测的轮廓信息</param>
        /// <param name="nNumberofSample">样本的数量</param>
        /// <param name="nMinDistRandomPt">两个随机选择的点之间的最小距离</param>
        /// <returns>从轮廓信息中随机挑选出来进行圆拟合的元素个数</returns>
        private List<Point> GenerateSample(List<Point> edgePoint, uint nNumberofSample, uint nMinDistRandomPt)
        {
            // Besides rejecting equal coordinates, rejects a pick whose index lies fewer than
            // nMinDistRandomPt positions from an earlier pick's index. The gap is measured in list
            // positions, not pixels. Example: with gap 10, indices 5 and 12 cannot both be drawn,
            // but 5 and 15 can. The loop ends only when such a spaced set is found.
            List<Point> listSample = new List<Point>();

            Random ro = _random;
            int[] iasPickedCoordinate = new int[nNumberofSample];
            while (listSample.Count < nNumberofSample)
            {
                int value = ro.Next(edgePoint.Count);
                bool isSamePoint = true;
                // If the pick is rejected, this slot is overwritten on the next try, since
                // listSample.Count does not grow.
                iasPickedCoordinate[listSample.Count] = value;
                Point pickedPoint = edgePoint[value];
                for (int j = 0; j < listSample.Count; j++)
                {
                    if (pickedPoint.X == listSample[j].X)
                    {
                        if (pickedPoint.Y == listSample[j].Y)
                        {
                            isSamePoint = false;
                            // Skips only the index-gap test for this earlier point; the pick is
                            // already rejected.
                            continue;
                        }
                    }

                    if (Math.Abs(value - iasPickedCoordinate[j]) < nMinDistRandomPt)
                    {
                        isSamePoint = false;
                    }
                }

                if (isSamePoint)
                {
                    listSample.Add(pickedPoint);
                }
            }
            return listSample;
        }

        /// <summary>
        /// 进行除法运算
        /// </summary>
        /// <param name="nNumerator">被除数</param>
        /// <param name="nDenominator">除数</param>
        /// <returns>商</returns>
        private int adi_division32(int nNumerator, int nDenominator)
        {
            // Binary long division returning |nNumerator| / nDenominator rounded half up, negated
            // when nNumerator is negative; adding nDenominator >> 1 to the dividend provides the
            // rounding. Each pass shifts the top dividend bit into remainder and a quotient bit
            // into the bottom of divisor. After 33 passes, divisor holds the quotient. Example: 7
            // and 2 give a rounded dividend of 8, one subtraction succeeds near the end, and the
            // result is 4.
            int i;
            int startbit = 33;
            int remainder = 0;
            int quotient = 0;
            int sign = 0;
            int tempvalue;
            uint divisor;
            if (nNumerator < 0)
            {
                sign = 0x01;
            }

            divisor = (uint)Math.Abs(nNumerator);
            tempvalue = nDenominator >> 1;
            divisor = (uint)(divisor + tempvalue);
            for (i = 0; i < startbit; i++)
            {
                tempvalue = remainder - nDenominator;
                uint value;
                // quotient stays 0, so this tests whether remainder is at least nDenominator.
                if (quotient <= tempvalue)
                {
                    remainder = tempvalue;
                    value = 0x01;
                }
                else
                {
                    value = 0x00;
                }

                uint tempvalue2 = divisor >> 31;
                divisor = divisor << 1;
                divisor = divisor + value;
                remainder = remainder << 1;
                remainder = (int)(remainder + tempvalue2);
            }

            remainder = 0;
            // Negated quotient, used only when nNumerator was negative.
            remainder = (int)(remainder - divisor);
            if (sign == 1)
            {
                divisor = (uint)remainder;
            }
            return (int)divisor;
        }

        /// <summary>
        /// 进行乘法运算, 针对int型数据，但是相乘小于一定数量级
        /// </summary>
        /// <param name="nNum1">乘数1</param>
        /// <param name="nNum2">乘数2</param>
        /// <returns>乘积</returns>
        private int adi_mult131_32bit(int nNum1, int nNum2)
        {
            // Multiplies in 64 bits and drops 15 fraction bits before truncating to int. In
            // adi_circleFitting the second operand is about 2³¹ divided by the denominator, so
            // this shift leaves the quotient scaled by 2¹⁶ (16.16 fixed point).
            int pvQuotient = (int)((long)nNum1 * nNum2 >> 15);
            return pvQuotient;
        }

        /// <summary>
        /// 乘法运算
        /// </summary>
        /// <param name="nNum1">乘数1</param>
        /// <param name="nNum2">乘数2</param>
        /// <returns>乘积</returns>
        private int adi_mult1616_1616_o32(int nNum1, int nNum2)
        {
            // Multiplies two 16.16 values to a 32.32 product and keeps the integer part, rounded
            // by adding bit 31 of the low word. Example: 327681 squared has a top word of 25 with
            // bit 31 clear, so the result is 25.
            long t_result = (long)nNum1 * nNum2;
            int tempValue;
            int lDD = (int)t_result;
            lDD >>= 31;
            lDD &= 0x01;
            t_result >>= 32;
            tempValue = (int)t_result;
            tempValue += lDD;

            return tempValue;
        }

        /// <summary>
        /// 通过随机点计算圆方程的参数值
        /// </summary>
        /// <param name="ptSample">随机选择的点</param>
        /// <param name="nNumberofSamples">随机点的个数</param>
        /// <param name="tmpCircle">生成的圆参数信息</param>
        /// <returns>
        /// 成功：0
        /// 失败：1
        /// </returns>
        private uint adi_circleFitting(Point[] ptSample, uint nNumberofSamples, CircleParam tmpCircle)
        {
            // Computes the circle through exactly three points from the circumcentre formula; any
            // other count returns 1 without touching tmpCircle. The centre is stored in 16.16
            // fixed point, while the radius is a plain integer pixel length. tmpValue1 and
            // tmpValue2 are differences of squared distances from the origin for points 1–2 and
            // 2–3. denominator is zero for collinear points.
            const int cnKLargestReal = int.MaxValue;

            if (nNumberofSamples != 3)
            {
                return 1;
            }

            int tempValue;
            int tempValue2;
            int x1 = ptSample[0].X;
            int y1 = ptSample[0].Y;
            int x2 = ptSample[1].X;
            int y2 = ptSample[1].Y;
            int x3 = ptSample[2].X;
            int y3 = ptSample[2].Y;

            int tmpValue1 = x1 * x1 - x2 * x2 + (y1 * y1 - y2 * y2);
            int tmpValue2 = x2 * x2 - x3 * x3 + (y2 * y2 - y3 * y3);

            int denominator = 2 * ((y2 - y3) * (x1 - x2) - (x2 - x3) * (y1 - y2));

            int mod = Math.Abs(denominator);
            // This is round((2³¹ - 1) / |denominator|). For points (10, 5), (5, 10), (0, 5) the
            // denominator is 100, which gives 21474836.
            int inverseDenominator = adi_division32(cnKLargestReal, mod);

            if (denominator < 0)
            {
                inverseDenominator = -(inverseDenominator);
            }

            tempValue = y2 - y3;
            tempValue2 = y1 - y2;

            // Numerator of the centre x: (y2 - y3)·tmpValue1 - (y1 - y2)·tmpValue2. For the
            // example points this is 0 - (-5)·100 = 500.
            tempValue = (tempValue * tmpValue1) - (tempValue2 * tmpValue2);

            // 500 · 21474836 >> 15 = 327679, just under 5 << 16 = 327680, so the x centre is about
            // 5.
            int nCenterX = adi_mult131_32bit(tempValue, inverseDenominator); // 圆的x坐标

            tempValue = x1 - x2;
            tempValue2 = x2 - x3;

            // Numerator of the centre y: (x1 - x2)·tmpValue2 - (x2 - x3)·tmpValue1. That is 500
            // for the example, giving 327679 again.
            tempValue = (tempValue * tmpValue2) - (tempValue2 * tmpValue1);

            int nCenterY = adi_mult131_32bit(tempValue, inverseDenominator);// 圆的y坐标

            // The first point is moved to 16.16 so it can be subtracted from the fixed-point
            // centre.
            x1 <<= 16;
            y1 <<= 16;

            tempValue = x1 - nCenterX;
            tempValue2 = y1 - nCenterY;
            // The squares come back as integers, so tempValue is the squared radius in pixels. For
            // the example, 655360 - 327679 = 327681 squares to 25 and the y difference 1 squares
            // to 0, giving radius 5.
            tempValue = adi_mult1616_1616_o32(tempValue, tempValue);
            tempValue += adi_mult1616_1616_o32(tempValue2, tempValue2);

            int radius = (int)Math.Sqrt(tempValue);

            tmpCircle.CenterX = nCenterX;
            tmpCircle.CenterY = nCenterY;
            tmpCircle.Radius = radius;

            return 0;
        }

        /// <summary>
        /// 寻找符合计算出来的圆的轮廓点的个数
        /// </summary>
        /// <param name="ptEdge">候选轮廓点</param>
        /// <param name="nRadiusThreshold">半径误差</param>
        /// <param name="tmpCircle">估算的圆参数信息</param>
        /// <returns>符合条件轮廓点的个数</returns>
        private uint adi_FindCircleInliers(List<Point> ptEdge, int nRadiusThreshold, CircleParam tmpCircle)
        {
            // Counts edge points whose distance from the centre lies between radius -
            // nRadiusThreshold and radius + nRadiusThreshold, both inclusive. It compares squared
            // values, so no square root is needed. tmpCircle must hold a 16.16 centre and an
            // integer radius, as adi_circleFitting leaves them. Example: radius 5 and threshold 2
            // accept squared distances 9 through 49.
            uint x;
            uint y;
            uint cph;
            uint cpk;
            uint r;
            int tempValue;
            int tempValue2;
            int nInliers = 0;
            cph = (uint)tmpCircle.CenterX;
            cpk = (uint)tmpCircle.CenterY;
            r = (uint)tmpCircle.Radius;

            foreach (var ptPoint in ptEdge)
            {
                x = (uint)ptPoint.X;
                y = (uint)ptPoint.Y;

                // Points are shifted into 16.16 to match the centre. The unsigned subtraction
                // wraps back to the signed difference when cast to int.
                x <<= 16;
                y <<= 16;

                tempValue = (int)(x - cph);
                tempValue2 = (int)(y - cpk);

                tempValue = adi_mult1616_1616_o32(tempValue, tempValue);
                tempValue += adi_mult1616_1616_o32(tempValue2, tempValue2);

                // r is uint and nRadiusThreshold is int, so these are computed in long, and r -
                // nRadiusThreshold may go negative before squaring.
                int UpperRadiusBound = (int)((r + nRadiusThreshold) * (r + nRadiusThreshold));
                int LowerRadiusBound = (int)((r - nRadiusThreshold) * (r - nRadiusThreshold));

                if (LowerRadiusBound <= tempValue && tempValue <= UpperRadiusBound)
                {
                    nInliers++;
                }
            }
            return (uint)nInliers;
        }

        /// <summary>
        /// 找到一个拟合圆方程的最佳匹配
        /// </summary>
        /// <param name="edgePoint">所有轮廓点</param>
        /// <param name="nMinInliers">圆上点的最小数量</param>
        /// <param name="nCentreNoise">两个圆心的最小距离</param>
        /// <param name="nRadiusNoise">两个圆的最小半径</param>
        /// <param name="nDetectedInliers">圆上点的数量</param>
        /// <param name="nMaxCurvesToDetect">结果中最有可能的圆的数量</param>
        /// <param name="tmpCircle">处理的当前圆方程参数</param>
        /// <param name="detectedCircle">最有可能的圆的参数</param>
        /// <returns>更新后的最小轮廓点个数</returns>
        private uint adi_FindBestFit(List<Point> edgePoint, uint nMinInliers, uint nCentreNoise, uint nRadiusNoise, 
            uint nDetectedInliers, uint nMaxCurvesToDetect, CircleParam tmpCircle, CircleParam[] detectedCircle)
        {
            // Keeps a table of the best nMaxCurvesToDetect circles and returns the inlier count a
            // later candidate must exceed. A candidate above that bar either improves the entry
            // whose centre and radius lie within the tolerances, or otherwise replaces the entry
            // with the fewest inliers. After a replacement, or after improving the entry whose
            // count equals the bar, the bar rises to the table's smallest count if that is higher.
            uint h;
            uint found = 0;
            uint CircleFound = 0;
            uint circleIndex = 0;
            uint smallestInliers;
            uint smallestinliersatIndex = 0;
            int tempx, tempy, tempr;
            // Rounds the 16.16 centre to whole pixels, changing tmpCircle itself. Example: (327679
            // + 32768) >> 16 = 5.
            tmpCircle.CenterX = (tmpCircle.CenterX + 32768) >> 16;
            tmpCircle.CenterY = (tmpCircle.CenterY + 32768) >> 16;
            // 是否检测到圆
            if (nDetectedInliers > nMinInliers)
            {
                // The first entry within tolerance is taken; later matches are not checked.
                for (h = 0; h < nMaxCurvesToDetect; ++h)
                {
                    tempx = Math.Abs(tmpCircle.CenterX - detectedCircle[h].CenterX);
                    tempy = Math.Abs(tmpCircle.CenterY - detectedCircle[h].CenterY);
                    tempr = Math.Abs(tmpCircle.Radius - detectedCircle[h].Radius);

                    if (tempx <= nCentreNoise && tempy <= nCentreNoise && tempr <= nRadiusNoise)
                    {
                        found = 1;
                        circleIndex = h;
                        break;
                    }
                }

                if (found == 1)
                {
                    // An equal or lower count leaves the entry and the bar unchanged.
                    if (nDetectedInliers > detectedCircle[circleIndex].Inliers)
                    {
                        if (nMinInliers == detectedCircle[circleIndex].Inliers)
                        {
                            CircleFound = 1;
                        }

                        detectedCircle[circleIndex].CenterX = tmpCircle.CenterX;
                        detectedCircle[circleIndex].CenterY = tmpCircle.CenterY;
                        detectedCircle[circleIndex].Radius = tmpCircle.Radius;
                        detectedCircle[circleIndex].Inliers = (int)nDetectedInliers;
                    }
                }
                else // not found
                {
                    // Ties keep the lowest index.
                    smallestInliers = (uint)detectedCircle[0].Inliers;
                    for (h = 1; h < nMaxCurvesToDetect; ++h)
                    {
                        if (detectedCircle[h].Inliers < smallestInliers)
                        {
                            smallestInliers = (uint)detectedCircle[h].Inliers;
                            smallestinliersatIndex = h;
                        }
                    }
                    detectedCircle[smallestinliersatIndex].CenterX = tmpCircle.CenterX;
                    detectedCircle[smallestinliersatIndex].CenterY = tmpCircle.CenterY;
                    detectedCircle[smallestinliersatIndex].Radius = tmpCircle.Radius;
                    detectedCircle[smallestinliersatIndex].Inliers = (int)nDetectedInliers;
                    CircleFound = 1;
                }

                if (CircleFound == 1)
                {
                    smallestInliers = (uint)detectedCircle[0].Inliers;
                    for (h = 1; h < nMaxCurvesToDetect; ++h)
                    {
                        if (detectedCircle[h].Inliers < smallestInliers)
                        {
                            smallestInliers = (uint)detectedCircle[h].Inliers;
                        }
                    }


                    // The bar only rises. Example with one entry: replacing it with a circle of 40
                    // inliers raises the bar from 10 to 40, so the next candidate needs at least
                    // 41.
                    if (smallestInliers > nMinInliers)
                    {
                        nMinInliers = smallestInliers;
                    }
                }



            }
            return nMinInliers;
        }
        /// <summary>
        /// 进行圆检测，跟adi systems进行圆检测工具一样的工具
        /// </summary>
        /// <param name="edgePoint">轮廓点</param>
        public void Process_Circle_Detect(List<Point> edgePoint)
        {
            // Runs 300 rounds of three-point sampling, exact fitting, inlier counting and table
            // update. It then copies the first table entry to _bestCircle, with a pixel centre, an
            // integer radius and its inlier count.
            const int cnIterations = 300;// 采样次数
            // Used as the minimum index gap between the sampled points: 80 points give a gap of
            // 10.
            uint nCentreNoise = (uint)edgePoint.Count / 8;
            int nRadiusThreshold = (int)2;
            uint nMinInliers = (uint)10;
            uint nMaxCurvesToDetect = (uint)1;
            uint nRadiusNoise = (uint)15;
            uint nCentreQFactor = (uint)12;
            uint nMinValueRandomPoints = (uint)3;
            CircleParam[] detectedCircle = new CircleParam[nMaxCurvesToDetect];
            for (int i = 0; i < nMaxCurvesToDetect; ++i)
            {
                detectedCircle[i] = new CircleParam();
            }

            // Fewer than three points leave _bestCircle unchanged.
            if (edgePoint.Count < nMinValueRandomPoints)
            {
                return;
            }

            Point[] ptSample = new Point[nMinValueRandomPoints];

            CircleParam tmpCircle = new CircleParam();
            uint retValue = 0;

            for (int i = 0; i < cnIterations; ++i)
            {
                // Each sample fills all three entries of ptSample.
                GenerateSample(edgePoint, nMinValueRandomPoints, nCentreNoise).CopyTo(ptSample);
                adi_circleFitting(ptSample, nMinValueRandomPoints, tmpCircle);
                retValue = adi_FindCircleInliers(edgePoint, nRadiusThreshold, tmpCircle);

                // The call passes nRadiusNoise (15) as the centre tolerance and nCentreQFactor
                // (12) as the radius tolerance. The returned bar carries into the next round.
                nMinInliers = adi_FindBestFit(edgePoint, nMinInliers, nRadiusNoise, nCentreQFactor, retValue, nMaxCurvesToDetect, tmpCircle, detectedCircle);

            }

            _bestCircle.CenterX = detectedCircle[0].CenterX;
            _bestCircle.CenterY = detectedCircle[0].CenterY;
            _bestCircle.Radius = detectedCircle[0].Radius;
            _bestCircle.Inliers = detectedCircle[0].Inliers;
        }
    }
}
