/*
 * Applies 3x3 window tests to 8-bit images stored one byte per pixel with rows stride bytes apart.
 * The pointer pass sets a pixel to MAX_PIXEL_VALUE when its window sums to nine times that value,
 * and to 0 otherwise. The array and Bitmap passes clear a pixel whose window sum reaches
 * pixelCount times 255 and copy the rest. The pointer and Bitmap passes append coordinates to one
 * shared list that no method empties, so points from successive calls accumulate. Every pass skips
 * the outermost rows and columns so the 3x3 reads stay inside the image.
 */
using System.Collections.Generic;
using ImageLib.Params;
using System.Drawing;
using System.Drawing.Imaging;

namespace ImageLib.Algorithm
{
    public class Erosion
    {
        /// <summary>
        /// Filled as (x, y) points; ResultPoint hands out this same list, so callers see later
        /// additions.
        /// </summary>
        private List<Point> _listResultPoint = new List<Point>();
        public List<Point> ResultPoint
        {
            get
            {
                return _listResultPoint;
            }
        }

        public Erosion()
        {
            _listResultPoint.Clear();
        }

        unsafe public void Process(byte* pSrc, byte* pDes, int nWidth, int nHeight, int nStride)
        {
            int i, j;
            int threshold = SystemParam.MAX_PIXEL_VALUE * 9;

            for (i = 1; i < nHeight - 1; i++)
            {
                for (j = 1; j < nWidth - 1; j++)
                {
                    int index = i * nStride + j;

                    // For an image holding only 0 and MAX_PIXEL_VALUE, the sum equals nine times
                    // that value only when all nine pixels are set, so an isolated or edge pixel
                    // becomes 0.
                    int sum = pSrc[index - 1 - nStride] + pSrc[index - nStride] + pSrc[index + 1 - nStride] +
                                    pSrc[index - 1] + pSrc[index] + pSrc[index + 1] +
                                    pSrc[index - 1 + nStride] + pSrc[index + nStride] + pSrc[index + 1 + nStride];

                    if (sum == threshold)
                    {
                        pDes[index] = (byte)SystemParam.MAX_PIXEL_VALUE;
                        _listResultPoint.Add(new Point(j, i)); // luu toa do khi ket qua dat yeu cau
                    }
                    else
                    {
                        pDes[index] = 0;
                    }
                }
            }
        }

        public byte[] Process(byte[] src, int nWidth, int nHeight, int nStride, int pixelCount)
        {
            

            int i, j;
            // With pixelCount 5 the threshold is 1275, so a window with five white pixels is
            // cleared, while pixelCount 9 clears only fully white windows.
            int threshold = 255 * pixelCount;

            // A fresh array leaves the unvisited border rows and columns at 0.
            byte[] des = new byte[nHeight * nStride];

            for (i = 1; i < nHeight - 1; i++)
            {
                for (j = 1; j < nWidth - 1; j++)
                {
                    int index = i * nStride + j;

                    int sum = src[index - 1 - nStride] + src[index - nStride] + src[index + 1 - nStride] +
                                    src[index - 1] + src[index] + src[index + 1] +
                                    src[index - 1 + nStride] + src[index + nStride] + src[index + 1 + nStride];

                    if (sum >= threshold)
                    {
                        des[index] = 0;
                    }
                    else
                    {
                        des[index] = src[index];
                    }
                }
            }

            return (byte[])des.Clone();
        }

        /// <summary>
        /// Xoa nhung diem khong noi voi diem khoac
        /// </summary>
        /// <param name="srcImage"></param>
        /// <param name="pixelCount"></param>
        /// <returns></returns>
        unsafe public Bitmap Process(Bitmap srcImage, int pixelCount)
        {
            int nWidth, nHeight, nStride;

            Bitmap destImage = new Bitmap(srcImage.Width, srcImage.Height, srcImage.PixelFormat);

            // Filling 256 grey entries needs a palette of that size, as an 8-bit indexed format
            // has; pixel values then map straight to grey levels.
            ColorPalette palette = destImage.Palette;

            for (int i = 0; i < 256; i++)
            {
                palette.Entries[i] = Color.FromArgb(i, i, i);
            }

            destImage.Palette = palette;

            BitmapData data = srcImage.LockBits(new Rectangle(0, 0, srcImage.Width, srcImage.Height), ImageLockMode.ReadOnly, srcImage.PixelFormat);
            BitmapData desData = destImage.LockBits(new Rectangle(0, 0, destImage.Width, destImage.Height), ImageLockMode.ReadWrite, destImage.PixelFormat);

            byte* pSrc, pDes;
            pSrc = (byte*)data.Scan0.ToPointer();
            pDes = (byte*)desData.Scan0.ToPointer();

            nWidth = data.Width;
            nHeight = data.Height;
            nStride = data.Stride;

            int threshold = pixelCount*255;

            for (int j = 1; j < nHeight - 1; j++)
            {
                for (int i = 1; i < nWidth - 1; i++)
                {
                    int index = j * nStride + i;

                    int sum = pSrc[index - 1 - nStride] + pSrc[index - nStride] + pSrc[index + 1 - nStride] +
                                    pSrc[index - 1] + pSrc[index] + pSrc[index + 1] +
                                    pSrc[index - 1 + nStride] + pSrc[index + nStride] + pSrc[index + 1 + nStride];

                    if (sum >= threshold)
                    {
                        pDes[index] = 0;
                    }
                    else
                    {
                        pDes[index] = pSrc[index];
                        // Each pixel below the threshold is recorded, dark ones included, so the
                        // list holds kept pixels rather than cleared ones.
                        _listResultPoint.Add(new Point(i, j));
                    }
                }

            }

            srcImage.UnlockBits(data);
            destImage.UnlockBits(desData);


            return destImage;
        }
    }
}
