/*
 * Computes the average byte value of the pixels inside a region of interest and stores it in the
 * work parameters' ResultValue. Process checks the bitmap, locks its bits read-only, hands the raw
 * buffer pointer, size and stride to MeanIntensity, and unlocks the bits afterwards. MeanIntensity
 * reads one byte per pixel at row * stride + column. It picks the pixels by ROI type: a disc for
 * circles, and row spans for rectangles and polygons.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;

using ImageLib.Params;
using ImageLib.EnumType;
using ImageLib.Functions.ROI;

namespace ImageLib.Algorithm
{
    public class PresenceBrightness
    {
        #region [function]
        /// <summary>
        /// Sums the selected bytes and divides by their count with integer division, so the mean is
        /// truncated; bytes 10, 11, 12 and 12 give 45 / 4 = 11. If no pixel was counted, for
        /// example because the ROI type matches neither case, the result is 0.
        /// </summary>
        private unsafe int MeanIntensity(byte* ptrSrc, Work workParam, int nWidth, int nHeight, int nStride)
        {
            int mean = 0;
            int count = 0;
            switch (workParam.SingleROI.Type)
            {
                case ROI_TYPE.CIRCLE:
                    // The disc is centred on the middle of the locked buffer, and its radius is
                    // half the ROI bound width. For a 101x101 image and a bound width of 20, the
                    // centre is (50,50) and the radius is 10, so pixels at a distance of 10 or
                    // less are included.
                    int centerX = nWidth / 2;
                    int centerY = nHeight / 2;
                    int ROI_Radius = workParam.SingleROI.AlignedPixelPointsBound.Width / 2;
                    for (int i = 0; i < nHeight; i++)
                    {
                        for (int j = 0; j < nWidth; j++)
                        {
                            double distance = System.Math.Sqrt((centerX - j) * ( centerX - j) + (centerY - i) * (centerY - i));
                            if (distance <= ROI_Radius)
                            {
                                mean += ptrSrc[i * nStride + j];
                                count++;
                            }
                        }
                    }
                    break;

                case ROI_TYPE.RECTANGLE:
                case ROI_TYPE.POLYGON:
                    // The loop below indexes this array by row i, so it needs at least nHeight
                    // entries. It reads each row list in pairs as left and right X, so every row
                    // list needs an even count.
                    List<Point>[] pointsInPolygon = PointInPolygon.ListPointInPolygon(workParam.SingleROI.AlignedPixelPoints, workParam.SingleROI.AlignedPixelPointsBound);
                    for (int i = 0; i < nHeight; i++)
                    {
                        List<Point> points = pointsInPolygon[i];
                        for (int j = 0; j < points.Count; j += 2)
                        {
                            int rightIndex = points[j + 1].X;
                            // Both span ends are inclusive, so a pair with X values 3 and 5 adds
                            // three pixels.
                            for (int k = points[j].X; k <= rightIndex; k++)
                            {
                                mean += ptrSrc[i * nStride + k];
                                count++;
                            }
                        }
                    }
                    break;
            }

            if (count > 0)
            {
                mean /= count;
            }
            else
            {
                mean = 0;
            }
            return mean;
        }
        #endregion

        #region [Process]
        /// <summary>
        /// On a null bitmap or a non-positive size it returns the matching error without touching
        /// workParam; otherwise it sets ResultValue and returns ERROR_NONE.
        /// </summary>
        public unsafe ERROR_MESSAGE Process(Bitmap originImage , Work workParam)
        {
            if (originImage == null)
            {
                return ERROR_MESSAGE.ERROR_IMAGE_NULL;
            }
            int width = originImage.Width;
            int height = originImage.Height;
            if (originImage.Width <=0 || originImage.Height <= 0) return ERROR_MESSAGE.ERROR_IMAGE_SIZE;
            int stride;

            // The bits are locked in the bitmap's own pixel format, so MeanIntensity reads raw
            // bytes of that format.
            BitmapData data = originImage.LockBits(new Rectangle(0,0,originImage.Width,originImage.Height),ImageLockMode.ReadOnly , originImage.PixelFormat);

            // Rows can be padded, so the stride can exceed the visible row width; every pixel
            // offset uses the stride, not the width.
            stride = data.Stride;
            byte* ptrOrigin = (byte*)data.Scan0.ToPointer();
            workParam.ResultValue = MeanIntensity(ptrOrigin,workParam, width, height, stride);

            originImage.UnlockBits(data);
            return ERROR_MESSAGE.ERROR_NONE;
        }
        #endregion
    }
};
