/*
 * Binarizes 8-bit grayscale images against a threshold fixed at construction. Passing pixels are
 * marked white and their (column, row) coordinates are collected in ResultPoint. Overloads work on
 * raw pointers, byte arrays (whole image or a rectangle), Bitmaps, and a Bitmap restricted to the
 * rectangle, polygon or circle ROI of a Work parameter. COLOR_MODE chooses whether pixels above or
 * below the threshold pass. Every overload appends to one point list and none clears it, so an
 * instance reused for several images returns the points of all of them.
 */
using System;
using System.Collections.Generic;
namespace ImageLib.Algorithm
{
    using ImageLib.EnumType;
    using ImageLib.Params;
    using System.Drawing;
    using System.Drawing.Imaging;
    using Params = Params;
    using ROI = ImageLib.Functions.ROI;
    using ImageLib.Functions.ROI;

    public class Threshold
    {
        int _threshold = 0;

        /// <summary>
        /// 二值化
        /// </summary>
        /// <param name="pSrc">源图像的首地址</param>
        /// <param name="pDes">目标图像的首地址</param>
        /// <param name="nWidth">源图像及目标图像的宽度</param>
        /// <param name="nHeight">源图像及目标图像的高度</param>
        /// <param name="nStride">源图像及目标图像的跨距</param>
        public unsafe void Process(byte * pSrc, byte * pDes, int nWidth, int nHeight, int nStride)
        {
            // Pixels strictly above _threshold become MAX_PIXEL_VALUE and all others 0 across the
            // width × height area. Row padding beyond width is not touched, and both buffers share
            // nStride.
            int i, j;
            int MaxPixel = Params.SystemParam.MAX_PIXEL_VALUE;

            for (i = 0; i < nHeight; ++i)
            {
                for (j = 0; j < nWidth; ++j)
                {
                    if (pSrc[i * nStride + j] > _threshold) // 满足条件，白色点
                    {
                        pDes[i * nStride + j] = (byte)MaxPixel;
                        _listResultPoint.Add(new Point(j, i));
                    }
                    else
                    {
                        pDes[i * nStride + j] = 0;
                    }
                }
            }
        }


        /// <summary>
        /// Grows with every Process call on this instance.
        /// </summary>
        List<Point> _listResultPoint = new List<Point>();
        /// <summary>
        /// 提供满足阈值要求的点，用于快速找ROI
        /// </summary>
        public List<Point> ResultPoint
        {
            get { return _listResultPoint; }
        }
        public Threshold(int threshold)
        {
            _threshold = threshold;
            _listResultPoint.Clear();
        }

        /// <summary>
        /// 统计信息， 标记ROI中所有符合要求的点
        /// </summary>
        public byte[] Process(byte[] srcImage,int width,int height,int stride, COLOR_MODE colorMode)
        {
            // Failing pixels stay 0, as do all pixels for any colour mode other than the two
            // handled, because a new byte array starts zeroed.
            byte[] desImage;
            desImage = new byte[srcImage.Length];

            int m = 0, n = 0;
            switch (colorMode)
            {
                case COLOR_MODE.BRIGHT_ON_DARK:
                    for ( m = 0; m < height; ++m)
                    {
                        for ( n = 0; n < width; ++n)
                        {
                            // Example: with threshold 100, a value of 101 becomes 255 and 100
                            // stays 0.
                            if (srcImage[m * stride + n] > _threshold) // 大于阈值的点统计画到新图中
                            {
                                desImage[m * stride + n] = 255;
                                _listResultPoint.Add(new Point(n, m));
                            }
                        }
                    }
                    break;
                case COLOR_MODE.DARK_ON_BRIGHT:
                    for (m = 0; m < height; ++m)
                    {
                        for (n = 0; n < width; ++n)
                        {
                            // A value equal to the threshold does not pass here either.
                            if (srcImage[m * stride + n] < _threshold) // 小于阈值的点
                            {
                                desImage[m * stride + n] = 255;
                                _listResultPoint.Add(new Point(n, m));
                            }
                        }
                    }
                    break;
            }
            
            // The caller receives a copy of the result array.
            var retImage = (byte[])desImage.Clone();
            return retImage;
        }

        /// <summary>
        /// 对指定的区域进行二值化
        /// </summary>
        public byte[] Process(byte[] srcImage, int width, int height, int stride, int left, int top, int right, int bottom, COLOR_MODE colorMode)
        {
            // Only rows top to bottom - 1 and columns left to right - 1 are tested; everything
            // else stays 0. The bounds must lie inside the image, since they index srcImage
            // directly.
            byte[] desImage;
            desImage = new byte[srcImage.Length];

            int m = 0, n = 0;

            switch (colorMode)
            {
                case COLOR_MODE.BRIGHT_ON_DARK:
                    for (m = top; m < bottom; ++m)
                    {
                        for (n = left; n < right; ++n)
                        {
                            if (srcImage[m * stride + n] > _threshold) // 大于阈值的点统计画到新图中
                            {
                                desImage[m * stride + n] = 255;
                                _listResultPoint.Add(new Point(n, m));
                            }
                        }
                    }
                    break;
                case COLOR_MODE.DARK_ON_BRIGHT:
                    for (m = top; m < bottom; ++m)
                    {
                        for (n = left; n < right; ++n)
                        {
                            if (srcImage[m * stride + n] < _threshold) // 小于阈值的点统计画到新图中
                            {
                                desImage[m * stride + n] = 255;
                                _listResultPoint.Add(new Point(n, m));
                            }
                        }
                    }
                    break;
            }
            

            var retImage = (byte[])desImage.Clone();
            return retImage;
        }
        /// <summary>
        /// 二值化
        /// </summary>
        /// <param name="srcImage">源图像</param>
        /// <param name="colorMode">色彩模式</param>
        /// <returns>二值图像</returns>
        public unsafe Bitmap Process(Bitmap srcImage, COLOR_MODE colorMode)
        {
            // The output is a new Bitmap of the same size and pixel format. Indexing one byte per
            // pixel assumes an 8-bit indexed format, whose palette is set to a 256-level grey
            // ramp.
            int width = srcImage.Width;
            int height = srcImage.Height;
            int stride = 0;
            var desImage = new Bitmap(width, height, srcImage.PixelFormat);
            // desBmpData locks the source and srcBmpData locks the output, so pSrc reads the
            // source and pDes writes the output.
            var desBmpData = srcImage.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.ReadWrite, srcImage.PixelFormat);
            var srcBmpData = desImage.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.ReadWrite, desImage.PixelFormat);

            int i, j;
            var pal = desImage.Palette;
            for (i = 0; i < 256; i++)
                pal.Entries[i] = Color.FromArgb(i, i, i);
            desImage.Palette = pal;

            // The source stride serves both bitmaps, since they share width and pixel format.
            stride = desBmpData.Stride;
            byte* pSrc = (byte*)desBmpData.Scan0.ToPointer();
            byte* pDes = (byte*)srcBmpData.Scan0.ToPointer();
            
            int nMaxPixelValue = (int)Params.SystemParam.MAX_PIXEL_VALUE;

            switch (colorMode)
            {
                case COLOR_MODE.BRIGHT_ON_DARK:
                    for (i = 0; i < height; ++i)
                    {
                        for (j = 0; j < width; ++j)
                        {
                            if (pSrc[i * stride + j] > _threshold) // 满足条件，白色点
                            {
                                pDes[i * stride + j] = (byte)nMaxPixelValue;
                                _listResultPoint.Add(new Point(j, i));
                            }
                            else
                            {
                                pDes[i * stride + j] = 0;
                            }
                        }
                    }
                    break;
                case COLOR_MODE.DARK_ON_BRIGHT:
                    for (i = 0; i < height; ++i)
                    {
                        for (j = 0; j < width; ++j)
                        {
                            // Strict less-than: a pixel equal to the threshold becomes 0.
                            if (pSrc[i * stride + j] < _threshold) // 满足条件，白色点
                            {
                                pDes[i * stride + j] = (byte)nMaxPixelValue;
                                _listResultPoint.Add(new Point(j, i));
                            }
                            else
                            {
                                pDes[i * stride + j] = 0;
                            }
                        }
                    }
                    break;
            }
            

            // Each bitmap is unlocked with the data it was locked with.
            srcImage.UnlockBits(desBmpData);
            desImage.UnlockBits(srcBmpData);

            return desImage;
        }
        /// <summary>
        /// 优化的二值化算法，仅选择roi里的点做为可选点
        /// </summary>
        /// <param name="srcImage">源图像</param>
        /// <param name="workParam">工作参数（ROI及色彩模式）</param>
        /// <returns>二值图像</returns>
        public unsafe Bitmap Process(Bitmap srcImage, Params.Work workParam)
        {
            // Tests only pixels inside the ROI of workParam; output pixels outside it are not
            // written. Rectangle and polygon ROIs are scanned span by span, and circle ROIs by a
            // distance test. Unlike the other Bitmap overload, DARK_ON_BRIGHT here accepts pixels
            // equal to the threshold.
            int i, j, k;
            int nMaxPixelValue = (int)Params.SystemParam.MAX_PIXEL_VALUE; // 白色

            int width = srcImage.Width;
            int height = srcImage.Height;
            int stride = 0;
            var retImage = new Bitmap(width, height, srcImage.PixelFormat);
            var desBmpData = srcImage.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.ReadWrite, srcImage.PixelFormat);
            var srcBmpData = retImage.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.ReadWrite, retImage.PixelFormat);

            var pal = retImage.Palette;
            for (i = 0; i < 256; i++)
                pal.Entries[i] = Color.FromArgb(i, i, i);
            retImage.Palette = pal;

            stride = desBmpData.Stride;
            byte* pSrc = (byte*)desBmpData.Scan0.ToPointer();
            byte* pDes = (byte*)srcBmpData.Scan0.ToPointer();

            var contourPt = workParam.SingleROI.AlignedPixelPoints;

            var shapeBounding = workParam.SingleROI.AlignedPixelPointsBound;
            // Used as the circle radius: a bounding width of 200 gives 100.
            int nRadii = shapeBounding.Width / 2;

            switch (workParam.AreaColor)
            {
                case COLOR_MODE.BRIGHT_ON_DARK:
                    switch (workParam.SingleROI.Type)
                    {
                        case ROI.ROI_TYPE.RECTANGLE:
                        case ROI.ROI_TYPE.POLYGON:
                            // For each bounding-box row, the outline crossings; pairs (k, k + 1)
                            // give the inclusive left and right ends of one inside span, so each
                            // row list must hold an even count. The list index j is used as the
                            // image row and crossing X values as image columns.
                            List<Point>[] listPointInPolygon = PointInPolygon.ListPointInPolygon(contourPt, shapeBounding);
                            {
                                for (j = 0; j < shapeBounding.Height; ++j)
                                {
                                    List<Point> currentPoints = listPointInPolygon[j];
                                    for (k = 0; k < currentPoints.Count; k += 2)
                                    {
                                        int rightEnd = currentPoints[k + 1].X;// 找左右两边交点确定该行位置
                                        int leftEnd = currentPoints[k].X;
                                        for (i = leftEnd; i <= rightEnd; ++i)
                                        {
                                            if (pSrc[j * stride + i] > _threshold) // 满足条件，白色点
                                            {
                                                pDes[j * stride + i] = (byte)nMaxPixelValue;
                                                _listResultPoint.Add(new Point(i, j));
                                            }
                                            else
                                            {
                                                // 不满足条件，黑色点
                                                pDes[j * stride + i] = 0;
                                            }
                                        }
                                    }
                                }
                            }
                            break;
                        case ROI.ROI_TYPE.CIRCLE:
                            // The circle is centred on the image, not on the ROI bounds. Example:
                            // a 640 × 480 image with radius 100 centres at (320, 240), and pixel
                            // (420, 240), exactly 100 away, is tested because the check is ≤.
                            int circlex = width / 2;
                            int circley = height / 2;

                            for (i = 0; i < height; i++)
                            {
                                for (j = 0; j < width; j++)
                                {
                                    double length = Math.Sqrt((circlex - j) * (circlex - j) + (circley - i) * (circley - i));
                                    if (length <= nRadii)
                                    {
                                        if (pSrc[i * stride + j] > _threshold) // 满足条件，白色点
                                        {
                                            pDes[i * stride + j] = (byte)nMaxPixelValue;
                                            _listResultPoint.Add(new Point(j, i));
                                        }
                                        else
                                        {
                                            pDes[i * stride + j] = 0;
                                        }
                                    }
                                }
                            }
                            break;
                    }
                    break;
                case COLOR_MODE.DARK_ON_BRIGHT:
                    switch (workParam.SingleROI.Type)
                    {
                        case ROI.ROI_TYPE.RECTANGLE:
                        case ROI.ROI_TYPE.POLYGON:
                            List<Point>[] listPointInPolygon = PointInPolygon.ListPointInPolygon(contourPt, shapeBounding);
                            {
                                for (j = 0; j < shapeBounding.Height; ++j)
                                {
                                    List<Point> currentPoints = listPointInPolygon[j];
                                    for (k = 0; k < currentPoints.Count; k += 2)
                                    {
                                        int rightEnd = currentPoints[k + 1].X;// 找左右两边交点确定该行位置
                                        int leftEnd = currentPoints[k].X;
                                        for (i = leftEnd; i <= rightEnd; ++i)
                                        {
                                            // ≤ here, so a pixel equal to the threshold counts as
                                            // dark.
                                            if (pSrc[j * stride + i] <= _threshold) // 满足条件，白色点
                                            {
                                                pDes[j * stride + i] = (byte)nMaxPixelValue;
                                                
                                                _listResultPoint.Add(new Point(i, j));
                                            }
                                            else
                                            {
                                                // 不满足条件，黑色点
                                                pDes[j * stride + i] = 0;
                                            }
                                        }
                                    }
                                }
                            }
                            break;
                        case ROI.ROI_TYPE.CIRCLE:
                            int circlex = width / 2;
                            int circley = height / 2;

                            for (i = 0; i < height; i++)
                            {
                                for (j = 0; j < width; j++)
                                {
                                    double length = Math.Sqrt((circlex - j) * (circlex - j) + (circley - i) * (circley - i));
                                    // Strict here, so the pixel exactly 100 away in the example
                                    // above is skipped.
                                    if (length < nRadii)
                                    {
                                        if (pSrc[i * stride + j] <= _threshold) // 满足条件，白色点
                                        {
                                            pDes[i * stride + j] = (byte)nMaxPixelValue;
                                            _listResultPoint.Add(new Point(j, i));
                                        }
                                        else
                                        {
                                            pDes[i * stride + j] = 0;
                                        }
                                    }
                                }
                            }
                            break;
                    }
                    break;
            }
            srcImage.UnlockBits(desBmpData);
            retImage.UnlockBits(srcBmpData);

            return retImage;
        }
    }
}
