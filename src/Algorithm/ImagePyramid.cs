/*
 * Builds reduced-resolution copies of 8-bit grayscale images by averaging pixel neighborhoods and
 * keeping every second sample. Three overloads each make a single level: a 2x2 average for
 * bitmaps, and a 3x3 average for byte arrays or pointers. The last two return a packed buffer and
 * update width, height and stride through ref so calls can be chained. The two pointer overloads
 * that write into a destination recurse with a 5x5 average. They store each level directly after
 * the previous one and record each level's size and mean intensity on the instance; one stops at a
 * size threshold, the other after a given number of levels.
 */
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;

namespace ImageLib.Algorithm
{
    public class ImagePyramid
    {
        /// <summary>
        /// _level counts the levels made by the last recursive Process call; entries 0 to _level-1
        /// of the width, height and intensity arrays belong to that call.
        /// </summary>
        private int _level;
        private int[] _pyramidWidth;
        private int[] _pyramidHeight;
        private int[] _intensity;
        private bool _nextLevel;    // set while Process makes the next level of the same pyramid

        public int Level
        {
            get { return _level; }
        }
        public int[] Width
        {
            get { return _pyramidWidth; }
        }
        public int[] Height
        {
            get { return _pyramidHeight; }
        }
        public int[] Intensity
        {
            get { return _intensity; }
        }

        public ImagePyramid() 
        {
            _level = 0;
            // These arrays have ten entries each, which bounds how many levels one recursive
            // Process call can record.
            _pyramidWidth = new int[10];
            _pyramidHeight = new int[10];
            _intensity = new int[10];
        }
        //Bitmap
        public Bitmap Process(Bitmap srcImage)
        {
            // Halves each side with integer division and writes each destination pixel as the
            // truncated mean of a 2x2 source block, dropping a trailing odd row or column; for
            // example, 101x51 becomes 50x25.
            int srcWidth = srcImage.Width;
            int srcHeight = srcImage.Height;
            int offset = 0;
            Bitmap pyramid = new Bitmap(srcImage.Width / 2, srcImage.Height / 2, srcImage.PixelFormat);
            // The code writes a gray ramp into 256 palette entries and indexes x as a byte offset,
            // so it expects an 8-bit indexed source, whose pixel format the result also takes.
            ColorPalette palette = pyramid.Palette;
            for (int i = 0; i < 256; i++)
                palette.Entries[i] = Color.FromArgb(i, i, i);
            pyramid.Palette = palette;
            int pyramidWidth = pyramid.Width;
            int pyramidHeight = pyramid.Height;
            int pyramidOffset = 0;
            unsafe
            {
                BitmapData srcDataLock = srcImage.LockBits(new Rectangle(0, 0, srcWidth, srcHeight), ImageLockMode.ReadWrite, srcImage.PixelFormat);
                BitmapData pyramidDataLock = pyramid.LockBits(new Rectangle(0, 0, pyramid.Width, pyramid.Height), ImageLockMode.ReadWrite, pyramid.PixelFormat);
                offset = srcDataLock.Stride;
                pyramidOffset = pyramidDataLock.Stride;
                byte* pSrc = (byte*)srcDataLock.Scan0.ToPointer(),
                      pDes = (byte*)pyramidDataLock.Scan0.ToPointer();
                {
                    for (int y = 0, i = 0; y < srcHeight - 1; y += 2, i++)
                    {
                        for (int x = 0, j = 0; x < srcWidth - 1; x += 2, j++)
                        {
                            int index = y * offset + x;
                            int sumIns = (pSrc[index] + pSrc[index + 1] + pSrc[index + offset] + pSrc[index + offset + 1]) / 4;
                            pDes[i * pyramidOffset + j] = (byte)sumIns;
                        }
                    }
                }
                srcImage.UnlockBits(srcDataLock);
                pyramid.UnlockBits(pyramidDataLock);
            }
            return pyramid;
        }

        /// <summary>
        /// Averages each 3x3 block centered on odd source coordinates into a packed buffer. For
        /// width 11 the centers are x = 1, 3, 5, 7, 9, giving 5 columns, which matches (11 - 1) /
        /// 2.
        /// </summary>
        public byte[] Process(byte[] srcImage, ref int width, ref int height, ref int stride)
        {
            int dstWidth = (width - 1) / 2;    // the columns and rows the 3x3 loop below fills
            int dstHeight = (height - 1) / 2;
            int offset = dstWidth;

            int pyramidWidth = width / 2;
            int pyramidHeight = height / 2;

            byte[] foreground = new byte[offset * dstHeight];
            for (int srcy = 1, y = 0; srcy < height - 1; srcy += 2, y++)
            {
                for (int srcx = 1, x = 0; srcx < width - 1; srcx += 2, x++)
                {
                    // index points at the block center, so the nine reads reach one row and one
                    // column on either side. The centers stop before the last row and column,
                    // which keeps every read inside the image.
                    int index = srcy * stride + srcx;
                    int sumIns = (srcImage[index - stride - 1] + srcImage[index - stride] + srcImage[index - stride + 1]
                                + srcImage[index - 1] + srcImage[index] + srcImage[index + 1]
                                + srcImage[index + stride - 1] + srcImage[index + stride] + srcImage[index + stride + 1]) / 9;

                    foreground[y * offset + x] = (byte)sumIns;
                }
            }
            // The ref arguments are overwritten with the output's size, and stride becomes the
            // width because the output has no row padding. The caller can therefore pass them
            // straight into another call.
            width = dstWidth;
            height = dstHeight;
            stride = offset;

            return (byte[])foreground.Clone();
        }

        /// <summary>
        /// Performs the same 3x3 reduction as the array overload but reads through a pointer. The
        /// caller must keep the source memory fixed and at least stride times height bytes long.
        /// </summary>
        public unsafe byte[] Process(byte* pSrc, ref int width, ref int height, ref int stride)
        {
            int dstWidth = (width - 1) / 2;    // the columns and rows the 3x3 loop below fills
            int dstHeight = (height - 1) / 2;
            int offset = dstWidth; 

            int pyramidWidth = width / 2;
            int pyramidHeight = height / 2;

            byte[] foreground = new byte[offset * dstHeight];
            for (int srcy = 1, y = 0; srcy < height - 1; srcy += 2, y++) 
            {
                for (int srcx = 1, x = 0; srcx < width - 1; srcx += 2, x++)
                {
                    int index = srcy * stride + srcx;
                    int sumIns = (pSrc[index - stride - 1] + pSrc[index - stride] + pSrc[index - stride + 1]
                                + pSrc[index - 1] + pSrc[index] + pSrc[index + 1]
                                + pSrc[index + stride - 1] + pSrc[index + stride] + pSrc[index + stride + 1]) / 9;
                                
                    foreground[y * offset + x] = (byte)sumIns;
                }
            }
            width = dstWidth;
            height = dstHeight; 
            stride = offset;

            return (byte[])foreground.Clone();
        }

        /// <summary>
        /// Makes successive 5x5-averaged levels until a level's shorter side is no longer above
        /// threshold. The first level goes at pDes and each later one directly after its parent in
        /// the same buffer, so pDes must have room for all of them.
        /// </summary>
        public unsafe void Process(byte* pSrc, byte* pDes, int width, int height, int stride, double threshold)
        {
            // Only the outermost call starts a fresh pyramid; recursive calls run with _nextLevel
            // true and so keep adding to _level and _intensity.
            if (!_nextLevel)
            {
                _level = 0;
                _intensity = new int[10];
            }
            int minValue;
            if (width <= height)
                minValue = width;
            else
                minValue = height;

            if (minValue > threshold && minValue > 4)    // a side of 4 or less leaves the 5x5 loop nothing to fill
            {
                int x, y, pX, pY;
                int sumIns = 0;
                int des_width = (width - 3) / 2;    // the columns and rows the 5x5 loop below fills
                int des_height = (height - 3) / 2;
                // Sizes are recorded before the loop runs; for example, width 100 gives centers x
                // = 2, 4 ... 96, so des_width is 48.
                _pyramidWidth[_level] = des_width;
                _pyramidHeight[_level] = des_height;

                for (y = 2, pY = 0; y < height - 2; y += 2, pY++)
                {
                    for (x = 2, pX = 0; x < width - 2; x += 2, pX++)
                    {
                        // Each center sits two pixels inside the border, so all 25 reads across
                        // rows y-2 to y+2 and columns x-2 to x+2 stay inside the source.
                        int index = y * stride + x;
                        int sumValue = *(pSrc + index - stride - stride - 2) + *(pSrc + index - stride - stride - 1) + *(pSrc + index - stride - stride) + *(pSrc + index - stride - stride + 1) + *(pSrc + index - stride - stride + 2) +
                                       *(pSrc + index - stride - 2) + *(pSrc + index - stride - 1) + *(pSrc + index - stride) + *(pSrc + index - stride + 1) + *(pSrc + index - stride + 2) +
                                       *(pSrc + index - 2) + *(pSrc + index - 1) + *(pSrc + index) + *(pSrc + index + 1) + *(pSrc + index + 2) +
                                       *(pSrc + index + stride - 2) + *(pSrc + index + stride - 1) + *(pSrc + index + stride) + *(pSrc + index + stride + 1) + *(pSrc + index + stride + 2) +
                                       *(pSrc + index + stride + stride - 2) + *(pSrc + index + stride + stride - 1) + *(pSrc + index + stride + stride) + *(pSrc + index + stride + stride + 1) + *(pSrc + index + stride + stride + 2);
                        sumValue /= 25;
                        *(pDes + pY * des_width + pX) = (byte)sumValue;
                        _intensity[_level] += sumValue;
                        sumIns++;
                    }
                }
                // The side check above guarantees at least one sample, so sumIns is never zero
                // here.
                _intensity[_level] /= sumIns;
                ++_level;//최대 10까지만 가능
                _nextLevel = true;
                // The new level becomes the source, and the space right after it becomes the
                // destination; for example, a 48x40 level's child starts 1920 bytes after it.
                Process(pDes, pDes + des_width * des_height, des_width, des_height, des_width, threshold);
                _nextLevel = false;
            }
        }
        //강제피라미드
        public unsafe void Process(byte* pSrc, byte* pDes, int width, int height, int stride, int level)
        {
            if (!_nextLevel)
            {
                _level = 0;
                _intensity = new int[10];
            }
            if (level > 0)
            {
                int x, y, pX, pY;
                int sumIns = 0;
                int des_width = (width - 3) / 2;    // the columns and rows the 5x5 loop below fills
                int des_height = (height - 3) / 2;
                _pyramidWidth[_level] = des_width;
                _pyramidHeight[_level] = des_height;

                for (y = 2, pY = 0; y < height - 2; y += 2, pY++)
                {
                    for (x = 2, pX = 0; x < width - 2; x += 2, pX++)
                    {
                        int index = y * stride + x;
                        int sumValue = *(pSrc + index - stride - stride - 2) + *(pSrc + index - stride - stride - 1) + *(pSrc + index - stride - stride) + *(pSrc + index - stride - stride + 1) + *(pSrc + index - stride - stride + 2) +
                                       *(pSrc + index - stride - 2) + *(pSrc + index - stride - 1) + *(pSrc + index - stride) + *(pSrc + index - stride + 1) + *(pSrc + index - stride + 2) +
                                       *(pSrc + index - 2) + *(pSrc + index - 1) + *(pSrc + index) + *(pSrc + index + 1) + *(pSrc + index + 2) +
                                       *(pSrc + index + stride - 2) + *(pSrc + index + stride - 1) + *(pSrc + index + stride) + *(pSrc + index + stride + 1) + *(pSrc + index + stride + 2) +
                                       *(pSrc + index + stride + stride - 2) + *(pSrc + index + stride + stride - 1) + *(pSrc + index + stride + stride) + *(pSrc + index + stride + stride + 1) + *(pSrc + index + stride + stride + 2);
                        sumValue /= 25;
                        *(pDes + pY * des_width + pX) = (byte)sumValue;
                        _intensity[_level] += sumValue;
                        sumIns++;
                    }
                }
                // This overload does not check the size first, so the division is guarded; an
                // empty level keeps intensity 0.
                if (sumIns > 0)
                    _intensity[_level] /= sumIns;
                ++_level;//최대 10까지만 가능
                // level counts the levels still to make. Recursion ends when it reaches 0, and at
                // that point _level equals the requested count.
                --level;
                _nextLevel = true;
                Process(pDes, pDes + des_width * des_height, des_width, des_height, des_width, level);
                _nextLevel = false;
            }
        }
    }
}
