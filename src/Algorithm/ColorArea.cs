/*
 * Counts the pixels inside the second ROI of a double ROI whose colour lies near a target colour,
 * and records their coordinates. getTargetColor averages every pixel of an image in the chosen
 * colour space (RGB, CIELab or HSV) and stores the mean in workParam.ColorTargetValue. Process
 * locks the image as 24-bit data and passes its raw bytes to CalcColorArea. CalcColorArea walks
 * the ROI row by row, converts each pixel to workParam.ColorSpace and counts those closer to the
 * target than AreaFilterThreshold. The count goes to workParam.ResultValue and the points,
 * gathered in _ptResultPoint, go to workParam.ResultPoints.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Imaging;

using ImageLib.Params;
using ImageLib.EnumType;
using ImageLib.Functions.COLOR_SPACE;
using ImageLib.Functions.ROI;

namespace ImageLib.Algorithm
{
    public class ColorArea
    {
        /// <summary>
        /// Coordinates of the pixels CalcColorArea counted. Process gives this field a fresh list
        /// on each run and then publishes that same list as workParam.ResultPoints, so a later run
        /// never appends to a list that an earlier caller still holds.
        /// </summary>
        private List<Point> _ptResultPoint = new List<Point>();

        public ColorArea()
        {

        }

        /// <summary>
        /// Returns ERROR_IMAGE_NULL or ERROR_IMAGE_SIZE before touching the bitmap; otherwise it
        /// runs CalcColorArea on the locked pixels and returns ERROR_NONE. This method only reads
        /// workParam.ColorTargetValue, so the target should already be in the same colour space,
        /// for example from getTargetColor called with the same workParam.ColorSpace.
        /// </summary>
        public unsafe ERROR_MESSAGE Process(System.Drawing.Bitmap originImage, Work workParam)
        {
            if (originImage == null)
            {
                return ERROR_MESSAGE.ERROR_IMAGE_NULL;
            }

            int nWidth = originImage.Width;
            int nHeight = originImage.Height;
            if (originImage.Width <= 0 || originImage.Height <= 0)
            {
                return ERROR_MESSAGE.ERROR_IMAGE_SIZE;
            }

            int nStride;


            // Format24bppRgb makes GDI+ present the pixels as three bytes each, in blue, green,
            // red order, whatever the source format is. Each row is padded to a multiple of four
            // bytes, so a 10-pixel-wide image has 30 bytes of data per row and a Stride of 32.
            System.Drawing.Imaging.BitmapData originData =
                 originImage.LockBits(new Rectangle(0
                                        , 0
                                        , originImage.Width
                                        , originImage.Height),
                                        ImageLockMode.ReadOnly,
                                        PixelFormat.Format24bppRgb);

            nStride = originData.Stride;
            int nBrightness = workParam.BrightThreshold;
            // The list workParam held before the call is emptied here and then replaced two steps
            // below, so a caller still holding it sees it empty.
            workParam.ResultPoints.Clear();
            _ptResultPoint = new List<Point>();

            // Scan0 points at the first byte of the top row. The pointer is valid only until
            // UnlockBits below, so CalcColorArea must finish before the unlock.
            byte* ptrSrc = (byte*)originData.Scan0.ToPointer();


            //save results
          
            workParam.ResultValue =
                CalcColorArea(ptrSrc, workParam, nWidth, nHeight, nStride, nBrightness);
            workParam.ResultPoints = _ptResultPoint;
            originImage.UnlockBits(originData);

            return ERROR_MESSAGE.ERROR_NONE;
        }

        /* Get euclidean distance */
        public double euclideanDistance(ColorInfo model, ColorInfo input)
        {
            double result = 0d;
            double a, b, c;
            a = input.MeanA - model.MeanA;
            b = input.MeanB - model.MeanB;
            c = input.MeanC - model.MeanC;
            // Straight-line distance with every component weighted equally: for means (10, 20, 30)
            // and (13, 24, 30) it is sqrt(9 + 16 + 0) = 5.
            result = Math.Sqrt(a * a + b * b + c * c);
            return result;
        }

        /// <summary>
        /// Returns how many ROI pixels lie within AreaFilterThreshold of workParam.ColorTargetValue
        /// and appends each of them to _ptResultPoint. Bytes are read directly at y * nStride + x *
        /// 3, so every run x must lie between 0 and nWidth - 1, and the run array must have at
        /// least nHeight rows.
        /// </summary>
        public unsafe int CalcColorArea(byte* ptrSrc, Work workParam,
            int nWidth, int nHeight, int nStride, int nThreshold)
        {
            int nCount = 0;
            int x, y;
            int nOffset = 0;
            double A=0, B=0, C=0;
            ColorInfo templateValue = new ColorInfo();

            // Only RECTANGLE, POLYGON and CIRCLE are measured. For any other ROI_TYPE, or for a
            // ColorSpace outside the three cases, nothing is counted and the method returns 0 with
            // _ptResultPoint empty.
            ROI_TYPE type = workParam.DoubleROI.TypeOfROI_B;
            switch (type)
            {
              
                case ROI_TYPE.RECTANGLE:
                case ROI_TYPE.POLYGON:
                case ROI_TYPE.CIRCLE:
                    // As read below, each row of the result is a list of points taken in pairs,
                    // the first and last pixel of a run inside the region; a row with no pair
                    // contributes nothing.
                    List<Point>[] ltPoints = ImageLib.Functions.ROI.PointInPolygon.ListPointInPolygon(
                        workParam.DoubleROI.AlignedPixelPoints_B, workParam.DoubleROI.AlignedPixelPointsBound_B);
                    // A circle's points are its bounding square: each row keeps the pixels nearer
                    // the crop centre than the radius, as the single-ROI steps test a circle.
                    int nRadius = workParam.DoubleROI.AlignedPixelPointsBound_B.Width / 2;
                    // The loop condition turns the rebuild on only for circles; rectangles and
                    // polygons keep the runs from ListPointInPolygon unchanged.
                    for (y = 0; type == ROI_TYPE.CIRCLE && y < nHeight; y++)
                    {
                        // nHalf is the largest whole offset whose square is below radius squared
                        // minus row offset squared, which matches a strict dist < nRadius test.
                        // With nRadius 5 and nHeight 10: y = 5 gives sqrt(25) = 5, so nHalf is 4
                        // (9 pixels); y = 1 gives sqrt(9) = 3, so nHalf is 2 (5 pixels); y = 0
                        // gives 0, so nHalf is -1. Math.Max stops rows beyond the radius from
                        // taking the root of a negative number, which would give NaN.
                        int nHalf = (int)Math.Ceiling(Math.Sqrt(Math.Max(0, nRadius * nRadius - (nHeight / 2 - y) * (nHeight / 2 - y)))) - 1;
                        // Cleared first so that the circle run replaces, rather than adds to,
                        // whatever ListPointInPolygon found for this row.
                        ltPoints[y].Clear();
                        // A negative nHalf leaves the row empty, so rows at or beyond the radius
                        // are skipped.
                        if (nHalf >= 0)
                        {
                            ltPoints[y].Add(new Point(nWidth / 2 - nHalf, y));
                            ltPoints[y].Add(new Point(nWidth / 2 + nHalf, y));
                        }
                    }
                    switch (workParam.ColorSpace)
                    {
                        case COLOR_SPACE.RGB:
                            for (y = 0; y < nHeight; y++)
                            {
                                List<Point> ptArray = ltPoints[y];
                                // i steps by two because the points come as start and end pairs.
                                // The x range is inclusive at both ends, so the pair (3, 7) covers
                                // five pixels.
                                for (int i = 0; i < ptArray.Count; i += 2)
                                {
                                    for (x = (int)ptArray[i].X; x <= (int)ptArray[i + 1].X; x++)
                                    {
                                        // With a Stride of 32, pixel (2, 1) starts at byte 32 + 6
                                        // = 38, which holds blue; green is at 39 and red is at 40.
                                        nOffset = y * nStride + x * 3;
                                        A = ptrSrc[nOffset + 2]; //R
                                        B = ptrSrc[nOffset + 1]; //G
                                        C = ptrSrc[nOffset];     //B
                                        templateValue = new ColorInfo(A, B, C);

                                        // The test is strictly less than, so a pixel whose
                                        // distance equals AreaFilterThreshold is not counted, and
                                        // a threshold of 0 counts nothing.
                                        if (euclideanDistance(templateValue, workParam.ColorTargetValue)
                                            < workParam.AreaFilterThreshold)
                                        {
                                            nCount++;
                                            _ptResultPoint.Add(new Point(x, y));
                                        }
                                    } //(x < nWidth)
                                }
                            } //(y < nHeight)
                            break;
                        case COLOR_SPACE.CIELab:
                            for (y = 0; y < nHeight; y++)
                            {
                                List<Point> ptArray = ltPoints[y];
                                for (int i = 0; i < ptArray.Count; i += 2)
                                {
                                    for (x = (int)ptArray[i].X; x <= (int)ptArray[i + 1].X; x++)
                                    {
                                        nOffset = y * nStride + x * 3;

                                        // Each pixel is converted from its R, G, B bytes before
                                        // the comparison, so the target must also be in L, a, b
                                        // units; the distance is then measured in those units
                                        // rather than in byte steps of 0 to 255.
                                        CIELAB lab = new CIELAB(
                                            ptrSrc[nOffset + 2], //R
                                            ptrSrc[nOffset + 1], //G
                                            ptrSrc[nOffset]      //B
                                            );

                                        A = lab.L;
                                        B = lab.a;
                                        C = lab.b;
                                        templateValue = new ColorInfo(A, B, C);

                                        if (euclideanDistance(templateValue, workParam.ColorTargetValue)
                                            < workParam.AreaFilterThreshold)
                                        {
                                            nCount++;
                                            _ptResultPoint.Add(new Point(x, y));
                                        }
                                    } //(x < nWidth)
                                }
                            } //(y < nHeight)
                            break;
                        case COLOR_SPACE.HSV:
                            for (y = 0; y < nHeight; y++)
                            {
                                List<Point> ptArray = ltPoints[y];
                                for (int i = 0; i < ptArray.Count; i += 2)
                                {
                                    for (x = (int)ptArray[i].X; x <= (int)ptArray[i + 1].X; x++)
                                    {
                                        nOffset = y * nStride + x * 3;

                                        HSV hsv = new HSV(
                                            ptrSrc[nOffset + 2], //R
                                            ptrSrc[nOffset + 1], //G
                                            ptrSrc[nOffset]     //B
                                            );

                                        A = hsv.H;
                                        B = hsv.S;
                                        C = hsv.V;
                                        templateValue = new ColorInfo(A, B, C);

                                        if (euclideanDistance(templateValue, workParam.ColorTargetValue)
                                            < workParam.AreaFilterThreshold)
                                        {
                                            nCount++;
                                            _ptResultPoint.Add(new Point(x, y));
                                        }
                                    } //(x < nWidth)
                                }
                            } //(y < nHeight)
                            break;
                    }
                    


                    break;
            }

            // Equals the number of points added to _ptResultPoint during this call.
            return nCount;
        }

        /// <summary>
        /// Sets workParam.ColorTargetValue to the mean colour of every pixel in srcImage, in
        /// workParam.ColorSpace. No ROI is applied, so the whole bitmap is the sample. Like
        /// Process, it empties workParam.ResultPoints, but it leaves _ptResultPoint alone.
        /// </summary>
        public unsafe ERROR_MESSAGE getTargetColor(System.Drawing.Bitmap srcImage, Work workParam)
        {
            if (srcImage == null)
            {
                return ERROR_MESSAGE.ERROR_IMAGE_NULL;
            }

            int nWidth = srcImage.Width;
            int nHeight = srcImage.Height;
            if (srcImage.Width <= 0 || srcImage.Height <= 0)
            {
                return ERROR_MESSAGE.ERROR_IMAGE_SIZE;
            }

            int nStride;

            System.Drawing.Imaging.BitmapData originData =
                 srcImage.LockBits(new Rectangle(0
                                        , 0
                                        , srcImage.Width
                                        , srcImage.Height),
                                        ImageLockMode.ReadOnly,
                                        PixelFormat.Format24bppRgb);

            nStride = originData.Stride;
            int nBrightness = workParam.BrightThreshold;
            workParam.ResultPoints.Clear();

            byte* ptrSrc = (byte*)originData.Scan0.ToPointer();
            int x, y;
            int nOffset = 0;
            int nCount = 0;
            double A = 0, B = 0, C = 0;
            switch (workParam.ColorSpace)
            {
                case COLOR_SPACE.RGB:
                    // The channel sums are doubles, so they do not overflow: 4000 by 3000 pixels
                    // of value 255 sum to about 3.06e9, which is beyond the int range.
                    for (y = 0; y < nHeight; y++)
                    {
                        for (x = 0; x < nWidth; x++)
                        {
                            nOffset = y * nStride + x * 3;
                            A += ptrSrc[nOffset + 2]; //R
                            B += ptrSrc[nOffset + 1]; //G
                            C += ptrSrc[nOffset];     //B
                            nCount++;
                        } //(x < nWidth)
                    } //(y < nHeight)
                    break;

                case COLOR_SPACE.CIELab:
                    for (y = 0; y < nHeight; y++)
                    {
                        for (x = 0; x < nWidth; x++)
                        {
                            nOffset = y * nStride + x * 3;

                            CIELAB lab = new CIELAB(
                                ptrSrc[nOffset + 2], //R
                                ptrSrc[nOffset + 1], //G
                                ptrSrc[nOffset]      //B
                                );

                            A += lab.L;
                            B += lab.a;
                            C += lab.b;
                            nCount++;
                        } //(x < nWidth)
                    } //(y < nHeight)
                    break;

                case COLOR_SPACE.HSV:
                    for (y = 0; y < nHeight; y++)
                    {
                        for (x = 0; x < nWidth; x++)
                        {
                            nOffset = y * nStride + x * 3;

                            HSV hsv = new HSV(
                                ptrSrc[nOffset + 2], //R
                                ptrSrc[nOffset + 1], //G
                                ptrSrc[nOffset]     //B
                                );

                            A += hsv.H;
                            B += hsv.S;
                            C += hsv.V;
                            nCount++;
                        } //(x < nWidth)
                    } //(y < nHeight)
                    break;
            }

            srcImage.UnlockBits(originData);
            
            // For the three handled colour spaces, nCount here is width times height, which the
            // size check keeps positive. It stays 0 only when ColorSpace matches none of them, and
            // the target then becomes (0, 0, 0). For example, two pixels with red values 10 and 20
            // give a mean A of 15.
            if (nCount > 0)
            {
                A /= nCount;
                B /= nCount;
                C /= nCount;
            }
            else
            {
                A = 0;
                B = 0;
                C = 0;
            }

            workParam.ColorTargetValue =
                new ColorInfo(A, B, C);

            return ERROR_MESSAGE.ERROR_NONE;
        }
    }
}
