/*
 * Measures sharpness as the mean Sobel gradient magnitude over the interior pixels of an 8-bit
 * image, each magnitude truncated to int before summing and the mean rounded down.
 */
using System;

namespace ImageLib.Algorithm
{
    public class FocusValue
    {
        public int Process(byte[] srcImage, int width, int height, int stride)
        {
            int value = 0;
            int nPixelCount = 0;

            int Gx, Gy, i, j, yOffset, pos;

            for (j = 1; j < height - 1; j++)
            {
                yOffset = j * stride;

                for (i = 1; i < width - 1; i++)
                {
                    pos = yOffset + i;

                    // Example: a column of 0 on the left and 255 on the right gives Gx = 255 + 255
                    // + 2 * 255 = 1020 and Gy = 0.
                    Gx = srcImage[pos - stride + 1] + srcImage[pos + stride + 1] - srcImage[pos - stride - 1] - srcImage[pos + stride - 1] + (srcImage[pos + 1] - srcImage[pos - 1]) + (srcImage[pos + 1] - srcImage[pos - 1]);
                    Gy = srcImage[pos - stride - 1] + srcImage[pos - stride + 1] - srcImage[pos + stride - 1] - srcImage[pos + stride + 1] + (srcImage[pos - stride] - srcImage[pos + stride]) + (srcImage[pos - stride] - srcImage[pos + stride]);
                    value += (int)Math.Sqrt(Gx * Gx + Gy * Gy);
                    nPixelCount++;
                }

            }

            return value / nPixelCount;
        }
    }
}
