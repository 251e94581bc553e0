/*
 * Labels connected regions of one grey value in an 8-bit image in place. A scan finds a pixel
 * equal to brightness, FloodFill8 overwrites its region with a label byte and records its points,
 * and the scan keeps the region only if it has more than areaThreshold points. Kept regions fill
 * _listObject from index 1 upward, with _labelCount as the next free slot; a rejected region's
 * list is cleared and its slot reused, though its pixels stay relabelled in the image. The
 * whole-image, ROI and raw-pointer passes share this state, which no method resets, so repeated
 * calls add to the same lists.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using ImageLib.Functions.ROI;
using ImageLib.Params;
using System.Drawing;


namespace ImageLib.Algorithm
{
    public class FloodFill
    {
        #region Flood Fill object attribute and methods ///////////////////////////////////////////
        /// <summary>
        /// Size of _listObject; _labelCount is held below it so the index stays inside the array.
        /// </summary>
        private int _maxObjectCount = 500;
        /// <summary>
        /// After processing, LabelCounts minus one is the count of kept regions, until the cap at
        /// _maxObjectCount - 1 is reached.
        /// </summary>
        public int LabelCounts
        {
            get { return _labelCount; }
        }

        /// <summary>
        /// save du lieu cac donh tro
        /// </summary>
        private List<Point>[] _listObject = new List<Point>[500];

        public List<Point>[] Objects
        {
            get { return _listObject; }
        }
        #endregion ///////////////////////////////////////////////////////////////////////////////


        private int _labelCount;


        /// <summary>
        /// dien tich nho nhat cho phep cua doi tuong
        /// </summary>
        private int _minArea = 50;

        public FloodFill()
        {
            // Label 0 is never used, so slot 0 of Objects stays empty.
            _labelCount = 1;
            for (int i = 0; i < _maxObjectCount; i++)
            {
                _listObject[i] = new List<Point>();
            }

        }

        /// <summary>
        /// toan bo vung anh
        /// </summary>
        /// <param name="srcImage"></param>
        /// <param name="brightness"></param>
        /// <param name="areaThreshold"></param>
        unsafe public void Process(Bitmap srcImage, int brightness, int areaThreshold)
        {
            int width = srcImage.Width;
            int height = srcImage.Height;
            // ReadWrite is needed because FloodFill8 writes labels into the pixels; a filled pixel
            // no longer equals brightness, so the scan never seeds the same region twice.
            BitmapData data = srcImage.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.ReadWrite, srcImage.PixelFormat);
            int stride = data.Stride;
            byte* ptrSrc = (byte*)data.Scan0.ToPointer();

            int j, i, index;

            for (j = 1; j < height - 1; j++)
            {
                for (i = 1; i < width - 1; i++)
                {
                    index = j * stride + i;

                    if (ptrSrc[index] == brightness)
                    {
                        FloodFill8(ptrSrc, width, height, stride, j, i, _labelCount, brightness);

                        // Strictly greater: with areaThreshold 50 a 50-point region is dropped and
                        // a 51-point one kept.
                        if (_listObject[_labelCount].Count > areaThreshold)
                        {
                            _labelCount++;

                            // Holding the count at the last slot keeps the _listObject index
                            // inside the array.
                            if (_labelCount >= _maxObjectCount)
                            {
                                _labelCount = _maxObjectCount - 1;
                            }
                        }
                        else
                        {
                            // The rejected region's pixels keep their label value in the image,
                            // and the next region found reuses this label and slot.
                            _listObject[_labelCount].Clear();
                        }
                    }
                }
            }

            srcImage.UnlockBits(data);
        }


        /// <summary>
        /// trong vung anh quan tam
        /// </summary>
        /// <param name="srcImage"></param>
        /// <param name="brightness"></param>
        /// <param name="areaThreshold"></param>
        /// <param name="workParam"></param>
        unsafe public void Process(Bitmap srcImage, int brightness, int areaThreshold, Work workParam)
        {
            int width = srcImage.Width;
            int height = srcImage.Height;
            BitmapData data = srcImage.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.ReadWrite, srcImage.PixelFormat);
            int stride = data.Stride;
            byte* ptrSrc = (byte*)data.Scan0.ToPointer();

            int i, j, index;

            switch (workParam.SingleROI.Type)
            {
                // truong hop vung quan tam hinh chu nhat hoac da giac
                case ROI_TYPE.RECTANGLE:
                case ROI_TYPE.POLYGON:
                    // Each row list holds X values in start and end pairs, both inclusive; row j
                    // of the list is read as image row j, so the list must cover the bound's
                    // Height rows.
                    List<Point>[] listPointInRect = PointInPolygon.ListPointInPolygon(workParam.SingleROI.AlignedPixelPoints, workParam.SingleROI.AlignedPixelPointsBound);

                    for (j = 0; j < workParam.SingleROI.AlignedPixelPointsBound.Height; j++)
                    {
                        List<Point> listPointRow = listPointInRect[j];

                        for (int c = 0; c < listPointRow.Count; c += 2)
                        {
                            int endPoint = listPointRow[c + 1].X;

                            i = listPointRow[c].X;

                            while (i <= endPoint)
                            {
                                index = j * stride + i;

                                if (ptrSrc[index] == brightness)
                                {
                                    // The fill is not limited to the ROI: a region seeded inside
                                    // it is followed across the whole image.
                                    FloodFill8(ptrSrc, width, height, stride, j, i, _labelCount, brightness);

                                    if (_listObject[_labelCount].Count > areaThreshold)
                                    {
                                        _labelCount++;

                                        if (_labelCount >= _maxObjectCount)
                                        {
                                            _labelCount = _maxObjectCount - 1;
                                        }
                                    }
                                    else
                                    {
                                        _listObject[_labelCount].Clear();
                                    }
                                }

                                i++;
                            }
                        }

                    }
                    break;

                case ROI_TYPE.CIRCLE:
                    // The circle is centred on the image, not on the ROI, with radius half the ROI
                    // bound's width; with image width 640 and a bound 200 wide, pixels closer than
                    // 100 to (320, height / 2) are scanned, the edge itself excluded.
                    int centerX = width / 2;
                    int centerY = height / 2;
                    int radius = workParam.SingleROI.AlignedPixelPointsBound.Width / 2;

                    for (j = 1; j < height - 1; j++)
                    {
                        for (i = 1; i < width - 1; i++)
                        {
                            double d = Math.Sqrt((centerX - i) * (centerX - i) + (centerY - j) * (centerY - j));

                            if (d < radius)
                            {
                                index = j * stride + i;

                                if (ptrSrc[index] == brightness)
                                {
                                    FloodFill8(ptrSrc, width, height, stride, j, i, _labelCount, brightness);

                                    if (_listObject[_labelCount].Count > areaThreshold)
                                    {
                                        _labelCount++;

                                        if (_labelCount >= _maxObjectCount)
                                        {
                                            _labelCount = _maxObjectCount - 1;
                                        }
                                    }
                                    else
                                    {
                                        _listObject[_labelCount].Clear();
                                    }
                                }
                            }
                        }
                    }
                    break;
            }

            srcImage.UnlockBits(data);
        }


        /// <summary>
        /// toan bo vung anh
        /// </summary>
        /// <param name="pSrc"></param>
        /// <param name="width"></param>
        /// <param name="height"></param>
        /// <param name="stride"></param>
        /// <param name="brightness"></param>
        /// <param name="areaThreshold"></param>
        unsafe public void Process(byte* pSrc, int width, int height, int stride, int brightness, int areaThreshold)
        {
            // Same scan as the Bitmap pass, on memory the caller supplies and keeps valid for the
            // call; nothing is locked here.
            for (int j = 1; j < height - 1; j++)
            {
                for (int i = 1; i < width - 1; i++)
                {
                    int index = j * stride + i;

                    if (pSrc[index] == brightness)
                    {
                        FloodFill8(pSrc, width, height, stride, j, i, _labelCount, brightness);

                        if (_listObject[_labelCount].Count > areaThreshold)
                        {
                            _labelCount++;

                            if (_labelCount >= _maxObjectCount)
                            {
                                _labelCount = _maxObjectCount - 1;
                            }
                        }
                        else
                        {
                            _listObject[_labelCount].Clear();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Fills the vertical run of brightness pixels through (x, y), writing the label and adding
        /// each point to the list at _labelCount (the field, not the label parameter), then
        /// recurses into brightness pixels directly left or right of any run pixel; each recursion
        /// handles one further column.
        /// </summary>
        unsafe private void FloodFill8(byte* pSrc, int width, int height, int stride, int y, int x, int label, int brightness)
        {
            // The image holds the label as a byte: labels go round 1 to 254 and step over the brightness.
            label = (label - 1) % 254 + 1;
            // Example: label 255 maps to 1 and 256 to 2; with brightness 7 a label of 7 becomes 8,
            // and with brightness 254 a label of 254 becomes 1. Recursive calls pass an already
            // mapped label, which maps to itself.
            if (brightness == label)
            {
                label = label % 254 + 1;
            }

            // Returning here stops recursion at pixels already labelled or of another value.
            if (pSrc[y * stride + x] != brightness)
            {
                return;
            }

            #region Theo 8 hướng
            // The downward pass includes y and the upward pass starts at y - 1, so the seed is
            // written once; both run to the image edge, not the one-pixel margin the scans keep.
            for (int j = y; j < height && pSrc[j * stride + x] == brightness; j++)
            {
                pSrc[j * stride + x] = (byte)label;
                _listObject[_labelCount].Add(new Point(x, j));
            }

            for (int j = y - 1; j >= 0 && pSrc[j * stride + x] == brightness; j--)
            {
                pSrc[j * stride + x] = (byte)label;
                _listObject[_labelCount].Add(new Point(x, j));
            }

            // Check every pixel the the left of current pixel
            for (int j = y; j < height && pSrc[j * stride + x] == label; j++)
            {
                // The loop walks the labelled run; x > 0 keeps the left read inside the row, and
                // only the pixel directly beside each run pixel is tested.
                if (x > 0 && pSrc[j * stride + x - 1] == brightness)
                {
                    FloodFill8(pSrc, width, height, stride, j, x - 1, label, brightness);
                }
            }

            // Check every pixel above the current pixel
            for (int j = y - 1; j >= 0 && pSrc[j * stride + x] == label; j--)
            {
                if (x > 0 && pSrc[j * stride + x - 1] == brightness)
                {
                    FloodFill8(pSrc, width, height, stride, j, x - 1, label, brightness);
                }
            }

            // Check every pixel to the right of current pixel
            for (int j = y; j < height && pSrc[j * stride + x] == label; j++)
            {
                // x < width - 1 keeps the right-hand read inside the row.
                if (x < width - 1 && pSrc[j * stride + x + 1] == brightness)
                {
                    FloodFill8(pSrc, width, height, stride, j, x + 1, label, brightness);
                }
            }

            // Check every pixel above the current pixel
            for (int j = y - 1; j >= 0 && pSrc[j * stride + x] == label; j--)
            {
                if (x < width - 1 && pSrc[j * stride + x + 1] == brightness)
                {
                    FloodFill8(pSrc, width, height, stride, j, x + 1, label, brightness);
                }
            }
            #endregion
        }
    }
}
