/*
 * Measures colour on 24-bit images, always in the colour space set by workParam.ColorSpace (RGB,
 * CIELab or HSV). ColorIdentificationProcess locks the image and lets checkMeanColor average the
 * pixels of the single ROI into workParam.ColorResultValue. getTargetColor averages every pixel of
 * an image into workParam.ColorTargetValue. ColorFiltering then builds an 8-bit black-and-white
 * mask marking which pixels in the second ROI of the double ROI lie closer to that target than
 * BrightThreshold. Each public method that reads pixels locks the bitmap first and unlocks it
 * after its loops.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Imaging;
using ImageLib.Params;
using ImageLib.EnumType;
using ImageLib.Functions.ROI;
using ImageLib.Functions.COLOR_SPACE;

namespace ImageLib.Algorithm
{
    public class ColorIdentification
    {

        /// <summary>
        /// Averages the three colour components over the single ROI and stores the mean in
        /// workParam.ColorResultValue. An empty ROI, an unhandled ROI type or an unhandled colour
        /// space each give (0, 0, 0). ptrSrc must point at locked 24-bit pixel data of nWidth by
        /// nHeight, with rows nStride bytes apart, and the data must stay locked for the whole
        /// call.
        /// </summary>
        private unsafe void checkMeanColor(byte* ptrSrc, Work workParam,
            int nWidth, int nHeight, int nStride, COLOR_SPACE COLOR_SPACE)
        {
            int x, y;
            double A = 0, B = 0, C = 0;
            int nCount = 0;

            // Rectangles and polygons use the per-row runs from ListPointInPolygon, circles use a
            // distance test instead, and any other ROI type averages nothing.
            switch (workParam.SingleROI.Type)
            {
                case ROI_TYPE.RECTANGLE:
                case ROI_TYPE.POLYGON:
                    // Each row's list is read in start and end pairs, inclusive at both ends.
                    // Bytes are read directly at y * nStride + x * 3, so the array needs at least
                    // nHeight rows and every x must lie between 0 and nWidth - 1.
                    List<Point>[] ltPoints = ImageLib.Functions.ROI.PointInPolygon.ListPointInPolygon
                        (workParam.SingleROI.AlignedPixelPoints, workParam.SingleROI.AlignedPixelPointsBound);
                    switch (COLOR_SPACE)
                    {
                        case COLOR_SPACE.RGB:
                            for (y = 0; y < nHeight; y++)
                            {
                                List<Point> ptArray = ltPoints[y];
                                for (int i = 0; i < ptArray.Count; i += 2)
                                {
                                    for (x = (int)ptArray[i].X; x <= (int)ptArray[i + 1].X; x++)
                                    {
                                        // Memory order in Format24bppRgb is blue, green, red, so
                                        // +2 is red and the bare offset is blue; A, B and C
                                        // therefore end up as the mean R, G and B.
                                        A += ptrSrc[y * nStride + x * 3 + 2]; //R
                                        B += ptrSrc[y * nStride + x * 3 + 1]; //G
                                        C += ptrSrc[y * nStride + x * 3];     //B
                                        nCount++;
                                    } //(x < nWidth)
                                } //(ptArray);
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
                                        // The pixel is converted before it is added to the sum, so
                                        // the result is the mean of the HSV values, not the HSV
                                        // conversion of the mean RGB colour.
                                        HSV hsv = new HSV(
                                            ptrSrc[y * nStride + x * 3 + 2], //R
                                            ptrSrc[y * nStride + x * 3 + 1], //G
                                            ptrSrc[y * nStride + x * 3]     //B
                                            );

                                        A += hsv.H;
                                        B += hsv.S;
                                        C += hsv.V;
                                        nCount++;
                                    } //(x < nWidth)
                                } //(ptArray);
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
                                        CIELAB lab = new CIELAB(
                                            ptrSrc[y * nStride + x * 3 + 2], //R
                                            ptrSrc[y * nStride + x * 3 + 1], //G
                                            ptrSrc[y * nStride + x * 3]     //B
                                            );

                                        A += lab.L;
                                        B += lab.a;
                                        C += lab.b;
                                        nCount++;
                                    } //(x < nWidth)
                                } //(ptArray);
                            } //(y < nHeight)
                            break;
                    }
                    break;

                // The circle's centre is the middle of the image, not the ROI's own position, and
                // its radius is half the width of the aligned bound.
                case ROI_TYPE.CIRCLE:
                    // Integer halves: a 10 by 9 image has its centre at (5, 4).
                    int nHalfWidth = nWidth / 2;
                    int nHalfHeight = nHeight / 2;
                    int nRadius = workParam.SingleROI.AlignedPixelPointsBound.Width / 2;
                    double dist;
                    switch (COLOR_SPACE)
                    {
                        case ImageLib.EnumType.COLOR_SPACE.RGB:
                            for (y = 0; y < nHeight; y++)
                            {
                                for (x = 0; x < nWidth; x++)
                                {
                                    // Only pixels strictly inside the radius count: with nRadius 5
                                    // and centre (5, 5), pixel (5, 1) at distance 4 is included
                                    // and pixel (5, 0) at exactly 5 is not.
                                    dist = Math.Sqrt((nHalfWidth - x) * (nHalfWidth - x) + (nHalfHeight - y) * (nHalfHeight - y));
                                    if (dist < nRadius)
                                    {
                                        A += ptrSrc[y * nStride + x * 3 + 2]; //R
                                        B += ptrSrc[y * nStride + x * 3 + 1]; //G
                                        C += ptrSrc[y * nStride + x * 3];     //B
                                        nCount++;
                                    }
                                } //(x < nWidth)
                            } //(y < nHeight)
                            break;
                        case ImageLib.EnumType.COLOR_SPACE.HSV:
                            for (y = 0; y < nHeight; y++)
                            {
                                for (x = 0; x < nWidth; x++)
                                {
                                    dist = Math.Sqrt((nHalfWidth - x) * (nHalfWidth - x) + (nHalfHeight - y) * (nHalfHeight - y));
                                    if (dist < nRadius)
                                    {
                                        HSV hsv = new HSV(
                                            ptrSrc[y * nStride + x * 3 + 2], //R
                                            ptrSrc[y * nStride + x * 3 + 1], //G
                                            ptrSrc[y * nStride + x * 3]     //B
                                            );

                                        A += hsv.H;
                                        B += hsv.S;
                                        C += hsv.V;
                                        nCount++;
                                    }
                                } //(x < nWidth)
                            } //(y < nHeight)

                            break;
                        case ImageLib.EnumType.COLOR_SPACE.CIELab:
                            for (y = 0; y < nHeight; y++)
                            {
                                for (x = 0; x < nWidth; x++)
                                {
                                    dist = Math.Sqrt((nHalfWidth - x) * (nHalfWidth - x) + (nHalfHeight - y) * (nHalfHeight - y));
                                    if (dist < nRadius)
                                    {
                                        CIELAB lab = new CIELAB(
                                            ptrSrc[y * nStride + x * 3 + 2], //R
                                            ptrSrc[y * nStride + x * 3 + 1], //G
                                            ptrSrc[y * nStride + x * 3]     //B
                                            );

                                        A += lab.L;
                                        B += lab.a;
                                        C += lab.b;
                                        nCount++;
                                    }
                                } //(x < nWidth)
                            } //(y < nHeight)
                            break;
                    }

                    break;
            }

            // A zero count, from an ROI with no pixels or an unhandled case, stores (0, 0, 0)
            // rather than dividing by zero, which for doubles would give NaN.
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

            // ColorResultValue is kept apart from ColorTargetValue, so measuring the ROI colour
            // does not change the target that ColorFiltering and ColorArea compare against.
            workParam.ColorResultValue = new ColorInfo(A, B, C);
        }

        /* Get euclidean distance */
        public double euclideanDistance(ColorInfo model, ColorInfo input)
        {
            double result = 0d;
            double a, b, c;
            a = input.MeanA - model.MeanA;
            b = input.MeanB - model.MeanB;
            c = input.MeanC - model.MeanC;
            // Equal weight on all three components: from (0, 0, 0) to (3, 4, 12) the distance is
            // sqrt(9 + 16 + 144) = 13.
            result = Math.Sqrt(a * a + b * b + c * c);
            return result;
        }

        /// <summary>
        /// Returns ERROR_IMAGE_NULL or ERROR_IMAGE_SIZE before locking; otherwise it returns
        /// ERROR_NONE, with the measured mean left in workParam.ColorResultValue.
        /// </summary>
        public unsafe ERROR_MESSAGE ColorIdentificationProcess
            (System.Drawing.Bitmap originImage, Work workParam)
        {
            if (originImage == null)
            {
                return ERROR_MESSAGE.ERROR_IMAGE_NULL;
            }

            int nWidth = originImage.Width;
            int nHeight = originImage.Height;

            if (nWidth <= 0 || nHeight <= 0)
            {
                return ERROR_MESSAGE.ERROR_IMAGE_SIZE;
            }

            int nStride;

            // Locking as Format24bppRgb is what lets checkMeanColor count on three bytes per pixel
            // whatever the bitmap's own format is.
            System.Drawing.Imaging.BitmapData originData =
                 originImage.LockBits(new Rectangle(0
                                        , 0
                                        , originImage.Width
                                        , originImage.Height),
                                        ImageLockMode.ReadOnly,
                                        PixelFormat.Format24bppRgb);

            nStride = originData.Stride;
            byte* ptrSrc = (byte*)originData.Scan0.ToPointer();

            checkMeanColor(ptrSrc, workParam, nWidth, nHeight, nStride,
                workParam.ColorSpace);

            // Unlocking only after checkMeanColor returns keeps ptrSrc valid for the whole scan.
            originImage.UnlockBits(originData);

            return ERROR_MESSAGE.ERROR_NONE;
        }

        /// <summary>
        /// Returns a new 8-bit grey mask the size of srcImage. Inside the second ROI, a pixel is
        /// 255 where its colour is within BrightThreshold of workParam.ColorTargetValue and 0
        /// elsewhere. The loops do not write pixels outside the ROI runs. srcImage is only read,
        /// and it is unlocked before the method returns.
        /// </summary>
        public unsafe Bitmap ColorFiltering
            (Bitmap srcImage, Work workParam)
        {


            System.Drawing.Imaging.BitmapData srcData;
            System.Drawing.Imaging.BitmapData dstData;

            int x, y;
            int nSrcStride, nDstStride;
            int nWidth = srcImage.Width;
            int nHeight = srcImage.Height;

            int nSrcOffset = 0;

            // Each pixel is one byte holding a palette index; the loops write the indices 0 and
            // 255 directly.
            Bitmap result = new Bitmap(nWidth, nHeight, PixelFormat.Format8bppIndexed);

            srcData = srcImage.LockBits(new Rectangle(0, 0, nWidth, nHeight),
                ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);

            // Locked in its own 8bpp format, so destination rows have their own stride, padded
            // separately from the source: a width of 10 gives a destination stride of 12, against
            // 32 for the source.
            dstData = result.LockBits(new Rectangle(0, 0, nWidth, nHeight),
              ImageLockMode.ReadWrite, result.PixelFormat);

            // Image.Palette returns a copy, so the entries are filled in here and assigned back
            // afterwards. Without that assignment the mask would keep its default indexed palette
            // instead of a grey ramp in which index i is grey level i.
            System.Drawing.Imaging.ColorPalette pal = result.Palette;
            for (int i = 0; i < 256; i++)
            {
                pal.Entries[i] = Color.FromArgb(i, i, i);
            }

            result.Palette = pal;

            nSrcStride = srcData.Stride;
            nDstStride = dstData.Stride;

            byte* pSrc = (byte*)(void*)srcData.Scan0.ToPointer();
            byte* pDstEdge = (byte*)(void*)dstData.Scan0.ToPointer();

            double A      = 0, B = 0, C = 0;

            ColorInfo templateValue = new ColorInfo();

            // ListPointInPolygon is called for every ROI type here. For circles its rows are then
            // replaced by the loop below; for other types its runs are used as they are.
            List<Point>[] ltPoints = ImageLib.Functions.ROI.PointInPolygon.ListPointInPolygon
                (workParam.DoubleROI.AlignedPixelPoints_B, workParam.DoubleROI.AlignedPixelPointsBound_B);
            // A circle's points are its bounding square: each row keeps the pixels nearer the crop
            // centre than the radius, as ColorArea does.
            int nRadius = workParam.DoubleROI.AlignedPixelPointsBound_B.Width / 2;
            // nHalf is the largest offset whose square is below radius squared minus row offset
            // squared. Radius 5 therefore gives half widths 4, 4, 4, 3, 2 and -1 at row offsets 0
            // to 5, and rows at or past the radius end up empty.
            for (y = 0; workParam.DoubleROI.TypeOfROI_B == ROI_TYPE.CIRCLE && y < nHeight; y++)
            {
                int nHalf = (int)Math.Ceiling(Math.Sqrt(Math.Max(0, nRadius * nRadius - (nHeight / 2 - y) * (nHeight / 2 - y)))) - 1;
                ltPoints[y].Clear();
                if (nHalf >= 0)
                {
                    ltPoints[y].Add(new Point(nWidth / 2 - nHalf, y));
                    ltPoints[y].Add(new Point(nWidth / 2 + nHalf, y));
                }
            }

            // A ColorSpace outside the three cases writes nothing into the mask.
            switch(workParam.ColorSpace)
            {
                case COLOR_SPACE.RGB:
                    for (y = 0; y < nHeight; ++y)
                    {
                        List<Point> ptArray = ltPoints[y];
                        for (int i = 0; i < ptArray.Count; i += 2)
                        {
                            for (x = (int)ptArray[i].X; x <= (int)ptArray[i+1].X; x++)
                            {
                                // Source offsets step three bytes per pixel, while the mask at y *
                                // nDstStride + x steps one byte per pixel.
                                nSrcOffset = y * nSrcStride + x * 3;
                                A = pSrc[nSrcOffset + 2]; //R
                                B = pSrc[nSrcOffset + 1]; //G
                                C = pSrc[nSrcOffset];     //B
                                templateValue = new ColorInfo(A, B, C);

                                // This filter uses BrightThreshold as its distance limit, where
                                // ColorArea uses AreaFilterThreshold. The test is strict, so a
                                // distance equal to the threshold gives 0.
                                if (euclideanDistance(templateValue, workParam.ColorTargetValue) < workParam.BrightThreshold)
                                {
                                    pDstEdge[y * nDstStride + x] = 255;
                                }
                                else
                                {
                                    pDstEdge[y * nDstStride + x] = 0;
                                }
                            }
                        }
                    }
                    break;
                case COLOR_SPACE.CIELab:
                    for (y = 0; y < nHeight; ++y)
                    {
                        List<Point> ptArray = ltPoints[y];
                        for (int i = 0; i < ptArray.Count; i += 2)
                        {
                            for (x = (int)ptArray[i].X; x <= (int)ptArray[i + 1].X; x++)
                            {
                                nSrcOffset = y * nSrcStride + x * 3;

                                // Conversion happens per pixel, so the target must also have been
                                // averaged in CIELab, as getTargetColor does when ColorSpace is
                                // unchanged.
                                CIELAB lab = new CIELAB(
                                    pSrc[nSrcOffset + 2], //R
                                    pSrc[nSrcOffset + 1], //G
                                    pSrc[nSrcOffset]      //B
                                    );

                                A = lab.L;
                                B = lab.a;
                                C = lab.b;
                                templateValue = new ColorInfo(A, B, C);

                                if (euclideanDistance(templateValue, workParam.ColorTargetValue) < workParam.BrightThreshold)
                                {
                                    pDstEdge[y * nDstStride + x] = 255;
                                }
                                else
                                {
                                    pDstEdge[y * nDstStride + x] = 0;
                                }
                            }
                        }
                    }
                    break;
                case COLOR_SPACE.HSV:
                    for (y = 0; y < nHeight; ++y)
                    {
                        List<Point> ptArray = ltPoints[y];
                        for (int i = 0; i < ptArray.Count; i += 2)
                        {
                            for (x = (int)ptArray[i].X; x <= (int)ptArray[i + 1].X; x++)
                            {
                                nSrcOffset = y * nSrcStride + x * 3;

                                HSV hsv = new HSV(
                                    pSrc[nSrcOffset + 2], //R
                                    pSrc[nSrcOffset + 1], //G
                                    pSrc[nSrcOffset]     //B
                                    );

                                A = hsv.H;
                                B = hsv.S;
                                C = hsv.V;
                                templateValue = new ColorInfo(A, B, C);

                                if (euclideanDistance(templateValue, workParam.ColorTargetValue) < workParam.BrightThreshold)
                                {
                                    pDstEdge[y * nDstStride + x] = 255;
                                }
                                else
                                {
                                    pDstEdge[y * nDstStride + x] = 0;
                                }
                            }
                        }
                    }
                    break;
            }



            // Both bitmaps are unlocked only after the loops. Unlocking result is what commits the
            // written mask bytes back into that bitmap.
            srcImage.UnlockBits(srcData);
            result.UnlockBits(dstData);

            return result;
        }


        /// <summary>
        /// Works like ColorArea.getTargetColor: it averages every pixel of srcImage, with no ROI,
        /// in workParam.ColorSpace and stores the mean as workParam.ColorTargetValue for
        /// ColorFiltering to compare against. It also empties workParam.ResultPoints.
        /// </summary>
        public unsafe ERROR_MESSAGE getTargetColor
            (System.Drawing.Bitmap srcImage, Work workParam)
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

            System.Drawing.Imaging.BitmapData srcData =
                 srcImage.LockBits(new Rectangle(0
                                        , 0
                                        , srcImage.Width
                                        , srcImage.Height),
                                        ImageLockMode.ReadOnly,
                                        PixelFormat.Format24bppRgb);

            nStride = srcData.Stride;
            int nBrightness = workParam.BrightThreshold;
            workParam.ResultPoints.Clear();

            byte* ptrSrc = (byte*)srcData.Scan0.ToPointer();
            int x, y;
            int nOffset = 0;
            int nCount = 0;
            double A = 0, B = 0, C = 0;
            // The sums are kept in doubles. An unhandled colour space leaves nCount at 0, which
            // the branch below turns into a (0, 0, 0) target.
            switch (workParam.ColorSpace)
            {
                case COLOR_SPACE.RGB:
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

            srcImage.UnlockBits(srcData);

            // After the size check, nCount equals nWidth * nHeight for the three handled spaces.
            // For example, a 2 by 2 image with blue values 0, 0, 100 and 100 gives C = 50 in RGB.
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
