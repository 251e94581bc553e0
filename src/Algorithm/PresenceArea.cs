/*
 * Counts the pixels inside a work's single ROI that lie on the chosen side of a brightness
 * threshold, and records their coordinates. Process checks the bitmap, locks it, and resets both
 * the work's result list and this class's own list. It then passes the raw pixel pointer to
 * CalcArea, which takes the comparison from AreaColor and the way it walks the pixels from the ROI
 * type. Dark-on-bright counts values at or below the threshold, and bright-on-dark counts values
 * above it. The count becomes ResultValue and the gathered points become ResultPoints.
 */
using ImageLib.EnumType;
using ImageLib.Functions.ROI;
using ImageLib.Params;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;

namespace ImageLib.Algorithm
{
    public class PresenceArea 
    {
        /// <summary>
        /// Filled by CalcArea as it counts; Process replaces it with a new list before each run, so
        /// the points of one run never mix with those of another.
        /// </summary>
        private List<Point> _ptResultPoint = new List<Point>();

        /// <summary>
        /// Returns the number of matching pixels and appends each one's (x, y) to _ptResultPoint.
        /// An AreaColor or ROI type not handled below returns 0 and adds no points. Each pixel is
        /// read as one byte at row × nStride + column.
        /// </summary>
        public unsafe int CalcArea(byte* ptrSrc, Work workParam, int nWidth, int nHeight, int nStride, int nThreshold)
        {
            int nx, ny;
            int nBrightArea = 0;

            switch (workParam.AreaColor)
            {
                case COLOR_MODE.DARK_ON_BRIGHT:
                    switch (workParam.SingleROI.Type)
                    {
                        case ROI_TYPE.RECTANGLE:
                        case ROI_TYPE.POLYGON:
                            // ListPointInPolygon gives one list of edge points per image row,
                            // indexed by y, so the array must hold at least nHeight rows. Each
                            // row's points are read in pairs as a left and a right x, and every
                            // span is walked inclusively. Example: a row with x = 10, 14, 30, 31
                            // tests columns 10–14 and 30–31.
                            List<Point>[] ptPoly = PointInPolygon.ListPointInPolygon(workParam.SingleROI.AlignedPixelPoints,
                                workParam.SingleROI.AlignedPixelPointsBound);

                            for (ny = 0; ny < nHeight; ny++)
                            {
                                List<Point> ptLine = ptPoly[ny];

                                for (int i = 0; i < ptLine.Count; i += 2)
                                {
                                    int xMax = ptLine[i + 1].X;
                                    int xMin = ptLine[i].X;

                                    for (nx = xMin; nx <= xMax; nx++)
                                    {
                                        // Dark-on-bright: a pixel at or below the threshold
                                        // counts, so with threshold 100 a value of 100 is
                                        // included.
                                        if (ptrSrc[ny * nStride + nx] <= nThreshold)
                                        {
                                            nBrightArea++;
                                            _ptResultPoint.Add(new Point(nx, ny));
                                        }
                                    }
                                }
                            }
                            break;
                        case ROI_TYPE.CIRCLE:
                            // The circle is centred on the image centre, not on the ROI's own
                            // position, and its radius is half the ROI bound width. Example: a 100
                            // × 100 image and a bound 40 wide give centre (50, 50) and radius 20.
                            int halfCenterWidth = nWidth / 2;
                            int halfCenterHeight = nHeight / 2;
                            int radius = workParam.SingleROI.AlignedPixelPointsBound.Width / 2;
                            double distance;
                            for (ny = 0; ny < nHeight; ny++)
                            {
                                for (nx = 0; nx < nWidth; nx++)
                                {
                                    distance = Math.Sqrt((halfCenterWidth - nx) * (halfCenterWidth - nx) + (halfCenterHeight - ny) * (halfCenterHeight - ny));

                                    // Here a pixel lying exactly on the radius is inside, for
                                    // instance (70, 50) in the example above.
                                    if (distance <= radius && ptrSrc[ny * nStride + nx] <= nThreshold)
                                    {
                                        nBrightArea++;
                                        _ptResultPoint.Add(new Point(nx, ny));
                                    }
                                }
                            }
                            break;
                    }
                    break;
                case COLOR_MODE.BRIGHT_ON_DARK:
                    switch (workParam.SingleROI.Type)
                    {
                        case ROI_TYPE.RECTANGLE:
                        case ROI_TYPE.POLYGON:
                            List<Point>[] ptPoly = PointInPolygon.ListPointInPolygon(workParam.SingleROI.AlignedPixelPoints,
                                workParam.SingleROI.AlignedPixelPointsBound);

                            for (ny = 0; ny < nHeight; ny++)
                            {
                                List<Point> ptLine = ptPoly[ny];

                                for (int i = 0; i < ptLine.Count; i += 2)
                                {
                                    int xMax = ptLine[i + 1].X;
                                    int xMin = ptLine[i].X;

                                    for (nx = xMin; nx <= xMax; nx++)
                                    {
                                        // Bright-on-dark: only values strictly above the threshold
                                        // count, so with threshold 100 a value of 100 is left out.
                                        if (ptrSrc[ny * nStride + nx] > nThreshold)
                                        {
                                            nBrightArea++;
                                            _ptResultPoint.Add(new Point(nx, ny));
                                        }
                                    }
                                }
                            }
                            break;
                        case ROI_TYPE.CIRCLE:
                            // As in the dark branch, the centre is the image centre and the radius
                            // is half the bound width.
                            int halfWidth = nWidth / 2;
                            int halfHeight = nHeight / 2;
                            int radius = workParam.SingleROI.AlignedPixelPointsBound.Width / 2;
                            double distance;

                            for (ny = 0; ny < nHeight; ny++)
                            {
                                for (nx = 0; nx < nWidth; nx++)
                                {
                                    distance = Math.Sqrt((halfWidth - nx) * (halfWidth - nx) + (halfHeight - ny) * (halfHeight - ny));

                                    // Unlike the dark-on-bright branch, a pixel lying exactly on
                                    // the radius counts as outside here.
                                    if (distance < radius)
                                    {
                                        if (ptrSrc[ny * nStride + nx] > nThreshold)
                                        {
                                            nBrightArea++;
                                            _ptResultPoint.Add(new Point(nx, ny));
                                        }
                                    }
                                }
                            }

                            break;
                    }
                    break;
            }

            return nBrightArea;
        }

        /// <summary>
        /// Returns ERROR_IMAGE_NULL or ERROR_IMAGE_SIZE without touching workParam; otherwise it
        /// fills ResultValue and ResultPoints and returns ERROR_NONE.
        /// </summary>
        public unsafe ERROR_MESSAGE Process(Bitmap originImage, Work workParam)
        {
            if (originImage == null)
                return ERROR_MESSAGE.ERROR_IMAGE_NULL;

            int nWidth = originImage.Width;
            int nHeight = originImage.Height;

            if (originImage.Width <= 0 || originImage.Height <= 0)
                return ERROR_MESSAGE.ERROR_IMAGE_SIZE;

            int nStride;
            int nThreshold;

            // The bitmap stays locked until CalcArea has finished, because CalcArea reads straight
            // through the Scan0 pointer.
            BitmapData srcData = originImage.LockBits(new Rectangle(0, 0, originImage.Width, originImage.Height), ImageLockMode.ReadOnly, originImage.PixelFormat);
            nStride = srcData.Stride;
            // The threshold comes from the work as it is; which side of it counts is decided in
            // CalcArea by AreaColor.
            nThreshold = workParam.BrightThreshold;

            // 과거 결과값으로 판정하는 문제 발생 처리
            workParam.ResultPoints.Clear();
            _ptResultPoint = new List<Point>();

            byte* ptrSrc = (byte*)srcData.Scan0.ToPointer();

            // The count and the points come from the same pass, so ResultValue equals the number
            // of points gathered.
            workParam.ResultValue = CalcArea(ptrSrc, workParam, nWidth, nHeight, nStride, nThreshold);
            workParam.ResultPoints = _ptResultPoint;

            originImage.UnlockBits(srcData);

            return ERROR_MESSAGE.ERROR_NONE;
        }
    }
}
