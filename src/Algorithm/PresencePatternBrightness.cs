/*
 * Measures how much an inspected image differs in local brightness from a reference ROI image.
 * Process locks both bitmaps and walks each reference pixel that lies inside the ROI shape. It
 * maps that pixel into the inspected image using the ROI's alignment offset and a rotation about
 * the match point. It then compares the 3x3 mean brightness at the two places. Pixels whose
 * difference exceeds the brightness threshold are collected in ResultPoint, and DifferenceRate
 * gives their share of all visited ROI pixels as a percentage; both are replaced on each call.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;

using ImageLib;
using ImageLib.EnumType;
using ImageLib.Functions.ROI;
using ImageLib.Params;

namespace ImageLib.Algorithm
{
    public class PresencePatternBrightness
    {
        /// <summary>
        /// 양품과 불량품의 밝기 차이
        /// (불량품 산출에 쓰일 수도 있다.)
        /// </summary>
        double _dDifference = 0.0;

        /// <summary>
        /// 양품과 불량품의 밝기 차이
        /// (불량품 산출에 쓰일 수도 있다.)
        /// </summary>
        public double DifferenceRate
        {
            get { return _dDifference; }
        }

        /// <summary>
        /// Holds the positions of pixels judged different, in full-image coordinates. Process
        /// assigns a new list on every call, so a reference taken earlier through ResultPoint keeps
        /// the old results.
        /// </summary>
        List<Point> _ptResult = new List<Point>();
        public List<Point> ResultPoint
        {
            get { return _ptResult; }
        }
        List<Point> _ptResult2 = new List<Point>();
        public List<Point> ResultPoint2
        {
            get { return _ptResult2; }
        }

        public ERROR_MESSAGE Process(Bitmap srcImage, Bitmap inImage, Work workParam)
        {
            int i = 0;
            // MatchAngle is in radians and is converted to whole degrees, so π/2 rounds to 90.
            double dMatchAnglePI = workParam.MatchAngle; // pi
            // Radian -> Degree : 180 / PI를 곱해준다.
            int nMatchAngle = (int)Math.Round(dMatchAnglePI * 180 / Math.PI);
            // Only one 360 is subtracted, so 2π becomes 0, but angles of 720 degrees or more stay
            // at 360 or above.
            if (nMatchAngle >= 360)
            {
                nMatchAngle -= 360;
            }

            int nWidth = srcImage.Width;
            int nHeight = srcImage.Height;

            _ptResult = new List<Point>();

            // Both bitmaps stay locked until the UnlockBits calls at the end. The indexing below
            // reads one byte per pixel and multiplies rows by each image's own stride, so row
            // padding is stepped over.
            BitmapData btSrc = srcImage.LockBits(new Rectangle(0, 0, nWidth, nHeight), ImageLockMode.ReadWrite, srcImage.PixelFormat);
            BitmapData btIn = inImage.LockBits(new Rectangle(0, 0, inImage.Width, inImage.Height), ImageLockMode.ReadWrite, inImage.PixelFormat);

            IntPtr ptSrc = btSrc.Scan0;
            IntPtr ptIn = btIn.Scan0;

            unsafe
            {
                int nSrcStride = btSrc.Stride;
                int nInStride = btIn.Stride;

                int nOffset_X = 0; // ROI만 잘라 왔으므로 항상 원 이미지 기준으로 (0, 0)
                int nOffset_Y = 0;

                int x = 0;
                int y = 0;

                int nIndexSrc = 0;
                int nIndexIn = 0;

                int nAve = 0;

                int val = 0;

                byte* pNormal = (byte*)ptSrc.ToPointer();
                byte* pTest = (byte*)ptIn.ToPointer();

                // 각도에 대한 sin, cos을 구한다.
                double cosV = Math.Cos(-dMatchAnglePI);
                // Points are rotated by the negative match angle about (MatchX, MatchY). For π/2,
                // cosV is 0 and sinV is -1, so with MatchX = MatchY = 50 the point (60, 50) maps
                // to (50, 40) before the aligned bound's left and top are subtracted.
                double sinV = Math.Sin(-dMatchAnglePI);

                // The unaligned ROI's bounding box supplies the origin that turns ROI-local x and
                // y into full-image coordinates.
                RectangleF boundRect = ImageLib.Functions.ROI.ROI.CalcBound(workParam.SingleROI.OriginalData);
                int nROILeft = (int)Math.Round(boundRect.Left);
                int nROITop = (int)Math.Round(boundRect.Top);
                
                // 불량 판단에 참여한 픽셀의 갯수
                double dAveSrc = 0.0, dAveIn = 0.0;
                // Counts every ROI pixel visited, including ones the bounds check later skips, so
                // this denominator can exceed the number of pixels actually compared.
                int nJudgeCount = 0;

                switch (workParam.SingleROI.Type)
                {
                    case ImageLib.Functions.ROI.ROI_TYPE.RECTANGLE:
                    case ImageLib.Functions.ROI.ROI_TYPE.POLYGON:
                    {
                        // Returns, for each row of the aligned bound, x values taken in pairs as
                        // inclusive left/right spans of the shape on that row; rectangles take the
                        // same path as polygons.
                        List<Point>[] listAllROI = PointInPolygon.ListPointInPolygon(workParam.SingleROI.AlignedPixelPoints, workParam.SingleROI.AlignedPixelPointsBound);

                        for (i = 0; i < workParam.SingleROI.AlignedPixelPointsBound.Height; i++)
                        {
                            List<Point> listLine = listAllROI[i];

                            // j steps by 2 so that each iteration reads one span's left and right
                            // ends.
                            for (int j = 0; j < listLine.Count; j += 2)
                            {
                                int x_left = listLine[j].X;
                                int x_right = listLine[j + 1].X;

                                for (x = x_left; x <= x_right; x++)
                                {
                                    nJudgeCount++;
                                    // The reference index uses the ROI-local row i and column x
                                    // because the source image is the cropped ROI.
                                    nIndexSrc = (nOffset_Y + i) * nSrcStride + (nOffset_X + x); // 원 이미지에서 적용할 픽셀의 인덱스

                                    // Adding the ROI origin and the align offset places the pixel
                                    // in full-image coordinates, which the rotation about the
                                    // match point needs.
                                    int IndexX = nROILeft + x + workParam.SingleROI.AlignInfo.OffsetX;
                                    int IndexY = nROITop + i + workParam.SingleROI.AlignInfo.OffsetY;

                                    int nMatchCosX = IndexX - workParam.MatchX;
                                    int nMatchCosY = IndexY - workParam.MatchY;

                                    // 들어온 ROI만큼 이동 : x, y, angle
                                    int nTestX = (int)Math.Round(nMatchCosX * cosV - nMatchCosY * sinV + workParam.MatchX) - workParam.SingleROI.AlignedPixelPointsBound.Left;
                                    int nTestY = (int)Math.Round(nMatchCosX * sinV + nMatchCosY * cosV + workParam.MatchY) - workParam.SingleROI.AlignedPixelPointsBound.Top;

                                    // Both 3x3 neighbourhoods lie inside their images.
                                    if (nTestX > 1 && nTestY > 1 && nTestX < inImage.Width - 1 && nTestY < inImage.Height - 1
                                        && x > 0 && i > 0 && x < nWidth - 1 && i < nHeight - 1)
                                    {
                                        nIndexIn = (nTestY) * nInStride + (nTestX);
                                        // The sum of bytes is an int, so dividing by 9 truncates
                                        // before the value is stored in the double; a sum of 100
                                        // gives 11.
                                        dAveSrc = (pNormal[nIndexSrc - nSrcStride - 1] + pNormal[nIndexSrc - nSrcStride] + pNormal[nIndexSrc - nSrcStride + 1] +
                                                   pNormal[nIndexSrc - 1] + pNormal[nIndexSrc] + pNormal[nIndexSrc + 1] +
                                                   pNormal[nIndexSrc + nSrcStride - 1] + pNormal[nIndexSrc + nSrcStride] + pNormal[nIndexSrc + nSrcStride + 1]) / 9;


                                        dAveIn = (pTest[nIndexIn - nInStride - 1] + pTest[nIndexIn - nInStride] + pTest[nIndexIn - nInStride + 1] +
                                                  pTest[nIndexIn - 1] + pTest[nIndexIn] + pTest[nIndexIn + 1] +
                                                  pTest[nIndexIn + nInStride - 1] + pTest[nIndexIn + nInStride] + pTest[nIndexIn + nInStride + 1]) / 9;

                                        // 양품에서의 픽셀 평균 밝기와
                                        // 검사 영상의 해당 픽셀 평균 밝기와 비교

                                        val = (int)Math.Abs(dAveSrc - dAveIn);

                                        // Only a strictly greater difference counts, so a
                                        // threshold of 0 flags any change of one level or more.
                                        if (val > workParam.BrightThreshold)
                                        {
                                            nAve++;
                                            // Adding the bound's left and top back turns the
                                            // inspected-image position into full-image
                                            // coordinates.
                                            _ptResult.Add(new Point(nTestX + workParam.SingleROI.AlignedPixelPointsBound.Left, nTestY + workParam.SingleROI.AlignedPixelPointsBound.Top));
                                        }
                                    }
                                }
                            }
                        }
                    }
                    break;

                    case ImageLib.Functions.ROI.ROI_TYPE.CIRCLE:
                    {
                        // The circle is centred on the cropped image's centre, with half the
                        // aligned bound's width as its radius. Pixels exactly at the radius are
                        // excluded by the strict comparison.
                        int cx = nWidth / 2;
                        int cy = nHeight / 2;
                        int nRadius = workParam.SingleROI.AlignedPixelPointsBound.Width / 2;

                        // The loops start at 1 and stop one short of each edge, so every reference
                        // 3x3 neighbourhood lies inside the image. That is why only the
                        // inspected-image position is checked below.
                        for (y = 1; y < nHeight - 1; y++)
                        {
                            nOffset_Y = y * nSrcStride;

                            for (x = 1; x < nWidth - 1; x++)
                            {
                                double dDistanceBetweenCenterPoint = Math.Sqrt((cx - x) * (cx - x) + (cy - y) * (cy - y));
                                if (dDistanceBetweenCenterPoint < nRadius)
                                {
                                    nJudgeCount++;
                                    nIndexSrc = nOffset_Y + x;

                                    int IndexX = nROILeft + x + workParam.SingleROI.AlignInfo.OffsetX;
                                    int IndexY = nROITop + y + workParam.SingleROI.AlignInfo.OffsetY;

                                    int nMatchCosX = IndexX - workParam.MatchX;
                                    int nMatchCosY = IndexY - workParam.MatchY;

                                    // 들어온 ROI만큼 이동 : x, y, angle
                                    int nTestX = (int)Math.Round(nMatchCosX * cosV - nMatchCosY * sinV + workParam.MatchX) - workParam.SingleROI.AlignedPixelPointsBound.Left;
                                    int nTestY = (int)Math.Round(nMatchCosX * sinV + nMatchCosY * cosV + workParam.MatchY) - workParam.SingleROI.AlignedPixelPointsBound.Top;

                                    if (nTestX > 1 && nTestY > 1 && nTestX < inImage.Width - 1 && nTestY < inImage.Height - 1)
                                    {
                                        nIndexIn = (nTestY) * nInStride + (nTestX);
                                        dAveSrc = (pNormal[nIndexSrc - nSrcStride - 1] + pNormal[nIndexSrc - nSrcStride] + pNormal[nIndexSrc - nSrcStride + 1] +
                                                   pNormal[nIndexSrc - 1] + pNormal[nIndexSrc] + pNormal[nIndexSrc + 1] +
                                                   pNormal[nIndexSrc + nSrcStride - 1] + pNormal[nIndexSrc + nSrcStride] + pNormal[nIndexSrc + nSrcStride + 1]) / 9;


                                        dAveIn = (pTest[nIndexIn - nInStride - 1] + pTest[nIndexIn - nInStride] + pTest[nIndexIn - nInStride + 1] +
                                                  pTest[nIndexIn - 1] + pTest[nIndexIn] + pTest[nIndexIn + 1] +
                                                  pTest[nIndexIn + nInStride - 1] + pTest[nIndexIn + nInStride] + pTest[nIndexIn + nInStride + 1]) / 9;

                                        // 양품에서의 픽셀 평균 밝기와
                                        // 검사 영상의 해당 픽셀 평균 밝기와 비교

                                        val = (int)Math.Abs(dAveSrc - dAveIn);

                                        if (val > workParam.BrightThreshold)
                                        {
                                            nAve++;
                                            _ptResult.Add(new Point(nTestX + workParam.SingleROI.AlignedPixelPointsBound.Left, nTestY + workParam.SingleROI.AlignedPixelPointsBound.Top));
                                        }
                                    }
                                }
                            }
                        }
                    }
                    break;
                }



                // Gives a percentage; for example, 12 differing pixels out of 400 visited gives
                // 3.0. With no ROI pixels both counts are 0, and the double division yields NaN.
                _dDifference = (double)nAve / (double)nJudgeCount * 100.0;
            }
            // Unlocking happens after all pixel reads, so pNormal and pTest must not be used past
            // this point.
            srcImage.UnlockBits(btSrc);
            inImage.UnlockBits(btIn);

            return ERROR_MESSAGE.ERROR_NONE;
        }
    }
}
