/*
 * Turns a list of integer edge pixels, each with a direction code, into subpixel edge positions.
 * Process first box-blurs the grey image into a private copy. For each point it then reads 11
 * blurred samples along the line its direction names and smooths them into seven running means. It
 * weights those means with three fixed coefficient rows and grid-searches the extremum of the
 * derived quadratic to get an offset along that line. Results go into one list, one entry per
 * point whose direction is 0 to 3, in input order; SubpixelEdge exposes that list and every
 * Process call clears and refills it.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace ImageLib.Algorithm
{
    public class SubpixelEdgeDetect
    {
        /// <summary>
        /// SubpixelEdge returns this same instance, so a reference a caller keeps is emptied and
        /// refilled by the next Process call.
        /// </summary>
        private List<PointF> _listptSubpixelEdge = new List<PointF>();

        public List<PointF> SubpixelEdge        //保存亚像素边缘图像坐标，用List比用数组好，数组开缓冲爆
        {
            get { return _listptSubpixelEdge; }
        }

        public SubpixelEdgeDetect()
        {
            _listptSubpixelEdge.Clear();
        }

        //任意灰度实现
        public void Process(byte[] src, int width, int height, int stride, 
            List<PointF> listptEdge, List<int> listDirection)
        {
            // src is read one byte per pixel, with rows stride bytes apart, and needs at least
            // stride*height bytes. listDirection is indexed in step with listptEdge, so it needs
            // at least as many entries. In each point, X is the column and Y the row.
            _listptSubpixelEdge.Clear();
            double a = 0, b = 0, c = 0, d = 0, e = 0, g = 0, h = 0;
            // Only indices 0 to 10 are filled and read, and the array is reused from point to
            // point without being reset.
            double[] cosValues = new double[20];
            // The code uses rows 0, 1 and 2 of this table as the cubic, quadratic and linear
            // coefficients of a fitted cubic over the seven smoothed values.
            double[,] sSubMatrix = new double[4, 7];
            double FirstDerivativeValue = 0;
            double SecondDerivativeValue = 0;
            double ThirdDerivativeValue = 0;

            //7*7模板免疫噪声矩阵,查表法
            sSubMatrix[0, 0] = 0.0084;
            sSubMatrix[0, 1] = 0.0036;
            sSubMatrix[0, 2] = -0.0036;
            sSubMatrix[0, 3] = -0.0056;
            sSubMatrix[0, 4] = 0.0052;
            sSubMatrix[0, 5] = -0.0271;
            sSubMatrix[0, 6] = 0.0194;
            sSubMatrix[1, 0] = -0.07;
            sSubMatrix[1, 1] = -0.0339;
            sSubMatrix[1, 2] = 0.0199;
            sSubMatrix[1, 3] = 0.0386;
            sSubMatrix[1, 4] = -0.0304;
            sSubMatrix[1, 5] = 0.1958;
            sSubMatrix[1, 6] = -0.12;
            sSubMatrix[2, 0] = -0.0298;
            sSubMatrix[2, 1] = -0.0093;
            sSubMatrix[2, 2] = -0.0107;
            sSubMatrix[2, 3] = 0.0423;
            sSubMatrix[2, 4] = 0.2259;
            sSubMatrix[2, 5] = -0.3494;
            sSubMatrix[2, 6] = 0.1309;
            sSubMatrix[3, 0] = 0.679;
            sSubMatrix[3, 1] = 0.4458;
            sSubMatrix[3, 2] = 0.1796;
            sSubMatrix[3, 3] = -0.1006;
            sSubMatrix[3, 4] = -0.3758;
            sSubMatrix[3, 5] = 0.1157;
            sSubMatrix[3, 6] = 0.0564;

            int i, j;
            // Blurred copy. The loop fills only interior pixels, so the outer one-pixel frame and
            // any bytes past width in a row stay zero.
            byte[] tmpsrc = new byte[stride * height];

            for (j = 1; j < height - 1; j++)
            {
                int k = j * stride;
                for (i = 1; i < width - 1; i++)
                {
                    int tmppoint = k + i;
                    // The 3x3 mean is truncated by integer division, e.g. nine pixels summing to
                    // 1000 give 111.
                    int value = (src[tmppoint - stride - 1] + src[tmppoint - stride] + src[tmppoint - stride + 1] +
                        src[tmppoint - 1] + src[tmppoint] + src[tmppoint + 1] + src[tmppoint + stride - 1] + 
                        src[tmppoint + stride] + src[tmppoint + stride + 1])/9;

                    if (value > 255)
                    {
                        tmpsrc[tmppoint] = 255;
                    }
                    else
                    {
                        tmpsrc[tmppoint] = (byte) value;
                    }
                }
            }

            for (int n = 0; n < listptEdge.Count; n++)      //检测边缘
            {
                int SrcX, SrcY, TempPoint;
                
                // SrcX takes the row from Y and SrcY the column from X. The int casts drop any
                // fraction in the input point, and the fallback entries are built from these
                // truncated values.
                SrcX = (int) listptEdge[n].Y;
                SrcY = (int)listptEdge[n].X;
                TempPoint = SrcX*stride + SrcY;

                // Picks the 11-sample line through the pixel, from offset -5 to +5: 0 runs along
                // the row, 1 runs down-right on the main diagonal, 2 runs down the column and 3
                // runs down-left on the anti-diagonal. A point whose line would leave the image is
                // stored at its truncated position without a fit. A direction outside 0 to 3
                // matches no case here or in the output switch, so it reuses the previous window
                // and adds no entry.
                switch (listDirection[n])
                {
                    // Five columns are needed on each side, e.g. SrcY = 4 or SrcY = width-5 takes
                    // the fallback.
                    case 0: if(SrcY < 5 || SrcY + 5 >= width)
                        {
                            _listptSubpixelEdge.Add(
                                new PointF((float) SrcY, (float) SrcX));
                            continue;
                        }

                        cosValues[0] = tmpsrc[TempPoint - 5];
                        cosValues[1] = tmpsrc[TempPoint - 4];
                        cosValues[2] = tmpsrc[TempPoint - 3];
                        cosValues[3] = tmpsrc[TempPoint - 2];
                        cosValues[4] = tmpsrc[TempPoint - 1];
                        cosValues[5] = tmpsrc[TempPoint];
                        cosValues[6] = tmpsrc[TempPoint + 1];
                        cosValues[7] = tmpsrc[TempPoint + 2];
                        cosValues[8] = tmpsrc[TempPoint + 3];
                        cosValues[9] = tmpsrc[TempPoint + 4];
                        cosValues[10] = tmpsrc[TempPoint + 5];
                        
                        break;
                    case 1: if(SrcX < 5 || SrcY < 5 || SrcY + 5 >= 
                        width || SrcX + 5 >= height)
                        {
                            _listptSubpixelEdge.Add(new PointF(
                                (float) SrcY, (float) SrcX));
                            continue;
                        }

                        // (stride << 2) + stride is five rows, and each sample steps one row and
                        // one column together.
                        cosValues[0] = tmpsrc[TempPoint - (stride << 2) 
                            - stride - 5];
                        cosValues[1] = tmpsrc[TempPoint - (stride << 2) - 4];
                        cosValues[2] = tmpsrc[TempPoint - (stride << 1) 
                            - stride - 3];
                        cosValues[3] = tmpsrc[TempPoint - (stride << 1) - 2];
                        cosValues[4] = tmpsrc[TempPoint - (stride << 0) - 1];
                        cosValues[5] = tmpsrc[TempPoint];
                        cosValues[6] = tmpsrc[TempPoint + (stride << 0) + 1];
                        cosValues[7] = tmpsrc[TempPoint + (stride << 1) + 2];
                        cosValues[8] = tmpsrc[TempPoint + (stride << 1) 
                            + stride + 3];
                        cosValues[9] = tmpsrc[TempPoint + (stride << 2) + 4];
                        cosValues[10] = tmpsrc[TempPoint + (stride << 2) 
                            + stride + 5];
                        break;
                    case 2: if(SrcX < 5 || SrcX + 5 >= height)
                        {
                            _listptSubpixelEdge.Add(new PointF(
                                (float) SrcY, (float) SrcX));
                            continue;
                        }

                        cosValues[0] = tmpsrc[TempPoint - (stride << 2) 
                            - stride];
                        cosValues[1] = tmpsrc[TempPoint - (stride << 2)];
                        cosValues[2] = tmpsrc[TempPoint - (stride << 1) 
                            - stride];
                        cosValues[3] = tmpsrc[TempPoint - (stride << 1)];
                        cosValues[4] = tmpsrc[TempPoint - (stride << 0)];
                        cosValues[5] = tmpsrc[TempPoint];
                        cosValues[6] = tmpsrc[TempPoint + (stride << 0)];
                        cosValues[7] = tmpsrc[TempPoint + (stride << 1)];
                        cosValues[8] = tmpsrc[TempPoint + (stride << 1) 
                            + stride];
                        cosValues[9] = tmpsrc[TempPoint + (stride << 2)];
                        cosValues[10] = tmpsrc[TempPoint + (stride << 2) 
                            + stride];
                        break;
                    case 3: if (SrcX < 5 || SrcY < 5 || SrcY + 5 >= 
                        width || SrcX + 5 >= height)
                        {
                            _listptSubpixelEdge.Add(new PointF(
                                (float) SrcY, (float) SrcX));
                            continue;
                        }

                        // Rows step as in case 1, but columns run the other way, from +5 down to
                        // -5.
                        cosValues[0] = tmpsrc[TempPoint - (stride << 2) 
                            - stride + 5];
                        cosValues[1] = tmpsrc[TempPoint - (stride << 2) + 4];
                        cosValues[2] = tmpsrc[TempPoint - (stride << 1) 
                            - stride + 3];
                        cosValues[3] = tmpsrc[TempPoint - (stride << 1) + 2];
                        cosValues[4] = tmpsrc[TempPoint - (stride << 0) + 1];
                        cosValues[5] = tmpsrc[TempPoint];
                        cosValues[6] = tmpsrc[TempPoint + (stride << 0) - 1];
                        cosValues[7] = tmpsrc[TempPoint + (stride << 1) - 2];
                        cosValues[8] = tmpsrc[TempPoint + (stride << 1) 
                            + stride - 3];
                        cosValues[9] = tmpsrc[TempPoint + (stride << 2) - 4];
                        cosValues[10] = tmpsrc[TempPoint + (stride << 2) 
                            + stride - 5];
                        break;
                }

                //第一段曲线平均值计算
                a = (cosValues[0] + cosValues[1] + cosValues[2] +
                     cosValues[3] + cosValues[4])/5;
                // a to h are 5-sample running means: a is centred on sample 2, h on sample 8, and
                // d on sample 5, the pixel itself.
                b = (cosValues[1] + cosValues[2] + cosValues[3] +
                     cosValues[4] + cosValues[5])/5;
                c = (cosValues[2] + cosValues[3] + cosValues[4] +
                     cosValues[5] + cosValues[6])/5;
                d = (cosValues[3] + cosValues[4] + cosValues[5] +
                     cosValues[6] + cosValues[7])/5;
                e = (cosValues[4] + cosValues[5] + cosValues[6] +
                     cosValues[7] + cosValues[8])/5;
                g = (cosValues[5] + cosValues[6] + cosValues[7] +
                     cosValues[8] + cosValues[9])/5;
                h = (cosValues[6] + cosValues[7] + cosValues[8] +
                     cosValues[9] + cosValues[10])/5;

                // Each of the three values is the dot product of the seven running means with one
                // coefficient row. F, S and T below stand for First, Second and Third.
                FirstDerivativeValue = a*sSubMatrix[0, 0] + b*sSubMatrix[0, 1] + 
                    c*sSubMatrix[0, 2] + d*sSubMatrix[0, 3] + e*sSubMatrix[0, 4] + 
                    g*sSubMatrix[0, 5] + h*sSubMatrix[0, 6];
                SecondDerivativeValue = a*sSubMatrix[1, 0] + b*sSubMatrix[1, 1] +
                    c*sSubMatrix[1, 2] + d*sSubMatrix[1, 3] + e*sSubMatrix[1, 4] +
                    g*sSubMatrix[1, 5] + h*sSubMatrix[1, 6];
                ThirdDerivativeValue= a * sSubMatrix[2, 0] + b*sSubMatrix[2, 1] +
                    c*sSubMatrix[2, 2] + d*sSubMatrix[2, 3] + e*sSubMatrix[2, 4] +
                    g*sSubMatrix[2, 5] + h*sSubMatrix[2, 6];

                double Temp = double.MinValue;
                double CurveValue = 0;
                double SubPixelValue = 0;
                double IndexValue = 0;

                // CurveValue is 3Fx²+2Sx+T, the derivative of the fitted cubic, sampled at x = 0,
                // 0.1, 0.2 and so on up to about 6.9. Its extremum lies at x = -S/(3F), the
                // cubic's inflection point. A positive F opens the parabola upward, so the minimum
                // is sought; otherwise the maximum is. Strict comparisons keep the first x on
                // ties. With F exactly 0 the curve is a line, so the maximum falls at an end of
                // the range and the offset is rejected below.
                if (FirstDerivativeValue > 0)
                {
                    Temp = double.MaxValue;
                    for (IndexValue = 0; IndexValue < 7; IndexValue += 0.1)
                    {
                        CurveValue = 3 * FirstDerivativeValue * IndexValue
                            * IndexValue + 2 * SecondDerivativeValue * IndexValue
                            + ThirdDerivativeValue;
                        
                        if (CurveValue < Temp)
                        {
                            Temp = CurveValue;
                            // The offset is measured from x = 4, e.g. an extremum found at x = 4.3
                            // gives +0.3.
                            SubPixelValue = IndexValue - 4;
                        }
                    }
                }
                else
                {
                    Temp = double.MinValue;
                    for (IndexValue = 0; IndexValue < 7; IndexValue += 0.1)
                    {
                        CurveValue = 3 * FirstDerivativeValue * IndexValue
                            * IndexValue + 2 * SecondDerivativeValue * IndexValue
                            + ThirdDerivativeValue;

                        if (CurveValue > Temp)
                        {
                            Temp = CurveValue;
                            SubPixelValue = IndexValue - 4;
                        }
                    }
                }

                // Extrema at x of 2 or below, or 6 or above, give offsets of size 2 or more and
                // fall back to the truncated pixel position.
                if (Math.Abs(SubPixelValue) < 2)
                {
                    // The offset is applied along the sampling line: to the column only for 0, to
                    // the row only for 2, to both equally for 1, and as column minus and row plus
                    // for 3, matching the sample order above. Unlike the fallbacks, these entries
                    // keep the input's float X and Y.
                    switch (listDirection[n])
                    {
                        case 0:
                            _listptSubpixelEdge.Add(new PointF(
                                listptEdge[n].X + (float) SubPixelValue,
                                (float) listptEdge[n].Y));
                            break;
                        case 1:
                            _listptSubpixelEdge.Add(new PointF(
                                listptEdge[n].X + (float) SubPixelValue, 
                                listptEdge[n].Y + (float) SubPixelValue));
                            break;
                        case 2:
                            _listptSubpixelEdge.Add(new PointF(
                                listptEdge[n].X,listptEdge[n].Y + 
                                (float) SubPixelValue));
                            break;
                        case 3:
                            _listptSubpixelEdge.Add(new PointF(
                                listptEdge[n].X - (float) SubPixelValue,
                                listptEdge[n].Y + (float) SubPixelValue));
                            break;
                    }
                }
                else
                {
                    _listptSubpixelEdge.Add(new PointF((float) SrcY, 
                        (float) SrcX));
                }
            }
        }
    }
}
