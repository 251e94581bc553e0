/*
 * Static helpers for GDI+ bitmaps and byte buffers. They cover byte-pattern search, conversion
 * between 8bpp bitmaps and byte arrays, grayscale palettes, scaling, square padding, pixel
 * comparison, ROI bounds checks, and conversions among 24bpp RGB, a 2x2 mosaic, grayscale and HSV.
 * Most methods lock with LockBits, walk rows using Stride as the row pitch, and unlock before
 * returning; the 8bpp helpers read one byte per pixel. BitmapToBytesStride and the stride overload
 * of BytesToBitmap share the padded row layout, while BitmapToBytes and the other BytesToBitmap
 * use width-packed rows.
 */
using ImageLib.Params;
using System;
using System.Drawing;
using System.Drawing.Imaging;

namespace ImageLib.Functions
{
    public static class Functions
    {
        /// <summary>
        /// Returns startIndex such that the match begins at buffer[startIndex + keyOffset], so the
        /// result is the match position minus keyOffset; with keyOffset 0 it is the match position
        /// itself. Only buffer[bufferOffset .. bufferOffset + bufferCount) is searched.
        /// </summary>
        public static int KeyIndexOf(byte[] buffer,
                                     int bufferOffset, int bufferCount,
                                     byte[] key,
                                     int keyOffset, int keyCount)
        {
            if (bufferCount < keyCount || keyCount <= 0)
            {
                return -1;
            }

            int keyLastIndex = keyOffset + keyCount;
            // Largest startIndex whose window still ends inside the range. Example: bufferOffset
            // 2, bufferCount 6, keyOffset 0 and keyCount 3 give bufferEnd 5, so windows start at
            // 2..5 and the last one covers bytes 5..7.
            int bufferEnd = bufferOffset + bufferCount - keyLastIndex;
            int startIndex = bufferOffset - keyOffset;
            int keyIndex = keyOffset;

            while (startIndex <= bufferEnd)
            {
                // Advances keyIndex while bytes match. A mismatch falls out of the loop to shift
                // the window by one; a full match of keyCount bytes returns before any read past
                // the key.
                while (key[keyIndex] == buffer[startIndex + keyIndex])
                {
                    if (++keyIndex < keyLastIndex)
                    {
                        continue;
                    }

                    if (keyIndex == keyLastIndex)
                    {
                        return startIndex;
                    }
                }

                startIndex++;
                keyIndex = keyOffset;
            }

            return -1;
        }
        /// <summary>
        /// Unlike the overload above, bufferLength is the exclusive end index of the searched range
        /// rather than a count from bufferOffset, and the result is an absolute buffer index. An
        /// empty key matches at bufferOffset.
        /// </summary>
        public static int KeyIndexOf(byte[] buffer, int bufferOffset, int bufferLength, byte[] key)
        {
            // Make sure keyword is smaller than buffer and from the
            // offset there is enough data to accomodate keyword.
            if ((bufferLength - bufferOffset) < key.Length)
            {
                return -1;
            }

            // Start iteration from offset and continue untill
            // length - keyword size
            for (int i = (bufferLength - key.Length), j = bufferOffset; j <= i; j++)
            {
                int k;
                // Check for keyword
                for (k = 0; k < key.Length; k++)
                {
                    if (key[k] != buffer[j + k])
                    {
                        break;
                    }
                }

                // if data matches with key
                if (k == key.Length)
                {
                    return j;
                }
            }
            // No match found
            return -1;
        }

        /// <summary>
        /// Checks windows starting from startIndex through buffer.Length - key.Length and returns
        /// the absolute index of the first full match, or -1. An empty key returns startIndex when
        /// startIndex is at most buffer.Length.
        /// </summary>
        public static int KeyIndexOf(byte[] buffer, byte[] key, int startIndex)
        {
            int len_buffer = buffer.Length;
            int len_key = key.Length;
            int i;

            // 버퍼글자수를 구한다. 
            // 버퍼글자수에서 패턴글자수 만큼 뺀 수를 구한다.
            // 뺀수를 마지막 count로 사용한다.  
            int lastCount = len_buffer - len_key;
            int count = len_buffer - startIndex;
            // 버퍼의 글자수가 패턴의 글자수보다 작은 경우에는 아예 비교할 필요가 없다.
            if (count < len_key)
                return -1;

            for (int j = startIndex; j <= lastCount; j++)
            {
                for (i = 0; i < len_key; i++)
                {
                    if (key[i] != buffer[j + i])
                        break;
                }
                if (i == len_key)
                {
                    return j;
                }
            }
            return -1;
        }

        /// <summary>
        /// Gives the same result as the overload above started at 0. Each window is first copied
        /// into temp and all of its bytes are counted, so a mismatch does not end the comparison
        /// early. An empty key returns 0.
        /// </summary>
        public static int KeyIndexOf(byte[] buffer, byte[] key) // 기본적으로 o(bn)^2
        {
            if (buffer.Length < key.Length)
            {
                return -1;
            }

            int answer = -1;
            byte[] temp = new byte[key.Length];

            // 0부터 찾으려는 문자열의 길이 + 1까지 검사
            for (int i = 0; i <= buffer.Length - key.Length; i++)
            {
                int count = 0;
                // 파일에서 찾고자하는 문자열의 길이만큼 버퍼에 저장함
                Buffer.BlockCopy(buffer, i, temp, 0, key.Length);

                // 버퍼와 찾고자 하는 문자열을 한글자씩 검사하며 카운트를 증가
                for (int j = 0; j < key.Length; j++)
                {
                    if (key[j] == temp[j])
                        count++;
                }

                // 찾고자하는 문자열 길이와 같다면 찾기 완료
                if (count == key.Length)
                {
                    return i;
                }
            }
            return answer;
        }

        /// <summary>
        /// Pads a one-byte-per-pixel image into a square buffer whose side is the longer dimension,
        /// centered along the shorter one; uncovered bytes stay zero. Rows are read using Stride,
        /// and Width bytes are copied from each row.
        /// </summary>
        public static unsafe byte[] RealTemplateImage(Bitmap image)
        {
            if (image.Width == 0 || image.Height == 0)
            {
                return null;
            }

            int count = 0;
            int width = 0;
            int height = 0;
            int newWidth, newHeight, xx, yy;
            byte[] imageBuffer = null;

            BitmapData sData = image.LockBits(new Rectangle(0, 0, image.Width, image.Height), ImageLockMode.ReadWrite, image.PixelFormat);

            byte* pSrc = (byte*)sData.Scan0.ToPointer();

            int sOffset = sData.Stride;

            xx = sData.Width / 2;
            yy = sData.Height / 2;

            if (sData.Width > sData.Height)
            {
                height = sData.Width;
                width = sData.Width;

                newWidth = sData.Width / 2;
                newHeight = newWidth;

                imageBuffer = new byte[width * height];

                // Vertical offset that centers the rows. Example: a 100x60 image gives side 100,
                // yy 30, newHeight 50 and ii 20, so the source rows land on rows 20..79.
                int ii = Math.Abs(yy - newHeight);
                for (int y = 0; y < sData.Height; y++)
                {
                    for (int x = 0; x < sData.Width; x++)
                    {
                        imageBuffer[(y + ii) * width + x] = pSrc[y * sOffset + x];
                    }
                }
            }
            else
            {
                height = sData.Height;
                width = sData.Height;

                newWidth = sData.Height / 2;
                newHeight = newWidth;

                imageBuffer = new byte[width * height];

                // Horizontal offset. Example: a 60x100 image gives side 100, xx 30, newWidth 50
                // and ii 20, so each row is shifted right by 20. A square image also takes this
                // branch, with ii 0.
                int ii = Math.Abs(xx - newWidth);
                for (int y = 0; y < sData.Height; y++)
                {
                    for (int x = 0; x < sData.Width; x++)
                    {
                        imageBuffer[y * width + (x + ii)] = pSrc[y * sOffset + x];
                    }
                }
            }

            image.UnlockBits(sData);
            return (byte[])imageBuffer.Clone();
        }

        //1채널->3채널 이미지 변환 함수
        public static unsafe Bitmap GrayToRGB(Bitmap image)
        {
            if (image.Width == 0 || image.Height == 0)
            {
                return null;
            }

            // Each source byte at y * Stride + x is read as a gray level and written through
            // SetPixel as an opaque pixel with equal R, G and B. The input is read as one byte per
            // pixel whatever its format.
            Bitmap bmp2 = new Bitmap(image.Width, image.Height, PixelFormat.Format32bppArgb);
            BitmapData sData = image.LockBits(new Rectangle(0, 0, image.Width, image.Height), ImageLockMode.ReadWrite, image.PixelFormat);

            int width = sData.Width;
            int height = sData.Height;
            int sOffset = sData.Stride;
            byte* pSrc = (byte*)sData.Scan0.ToPointer();

            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    byte cPixel = pSrc[y * sOffset + x];

                    bmp2.SetPixel(x, y, Color.FromArgb(cPixel, cPixel, cPixel));
                }
            }

            image.UnlockBits(sData);
            return (Bitmap)bmp2.Clone();
        }

        // 8bpp 비트맵 이미지를 지정한 크기로 스케일링 해준다.
        public static unsafe Bitmap Stretch8bppImage(Bitmap bmp8bpp, int dstWidth, int dstHeight)
        {
            Rectangle rcNewImg = new Rectangle(0, 0, dstWidth, dstHeight);

            // Scaling is drawn into 24bpp because Graphics.FromImage does not accept indexed pixel
            // formats; the 8bpp result is rebuilt from this bitmap below.
            Bitmap bmp24bpp = new Bitmap(dstWidth, dstHeight, PixelFormat.Format24bppRgb);

            Graphics g = Graphics.FromImage(bmp24bpp);

            g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
            g.DrawImage(bmp8bpp, 0, 0, dstWidth, dstHeight);

            BitmapData bitmapData1 = bmp24bpp.LockBits(rcNewImg, ImageLockMode.ReadWrite, bmp24bpp.PixelFormat);

            byte* srcPixel1 = (byte*)bitmapData1.Scan0.ToPointer();

            Bitmap bmp8bppNew = new Bitmap(dstWidth, dstHeight, PixelFormat.Format8bppIndexed);
            BitmapData bitmapData2 = bmp8bppNew.LockBits(rcNewImg, ImageLockMode.ReadWrite, bmp8bppNew.PixelFormat);

            byte* dLine1 = (byte*)bitmapData2.Scan0.ToPointer();

            int width = bitmapData1.Width;
            int height = bitmapData1.Height;
            int sOffset = bitmapData1.Stride; //24bpp로 변환된 배열
            int dOffset = bitmapData2.Stride; //8bpp 배열

            for (int y = 0; y < height; ++y)
            {
                int dstRow = y * dOffset;
                int srcRow = y * sOffset;

                for (int x = 0; x < width; ++x)
                {
                    // Keeps only the first byte (blue) of each 24bpp pixel as the new index.
                    // Combined with the source palette copied below, this reproduces the picture
                    // when that palette maps index i to a color whose blue is i, as the grayscale
                    // palettes built in this class do.
                    dLine1[dstRow + x] = srcPixel1[srcRow + x * 3];
                }
            }

            bmp8bppNew.UnlockBits(bitmapData2);
            bmp24bpp.UnlockBits(bitmapData1);

            bmp8bppNew.Palette = bmp8bpp.Palette;

            return bmp8bppNew;
        }

        /// <summary>
        /// Joins SystemParam.IMAGE_PATH and fileName with a backslash separator.
        /// </summary>
        public static string SaveImageName(string fileName)
        {
            return string.Format("{0}\\{1}", SystemParam.IMAGE_PATH, fileName);
        }

        /// <summary>
        /// Copies Width bytes from each row into a width-packed array, dropping the stride padding.
        /// Example: width 10 and stride 12 put row y at y * 10 and skip two bytes per source row.
        /// </summary>
        public static unsafe byte[] BitmapToBytes(Bitmap image)
        {
            if (image.Width == 0 || image.Height == 0)
            {
                return null;
            }

            BitmapData sData = image.LockBits(new System.Drawing.Rectangle(0, 0, image.Width, image.Height),
                    System.Drawing.Imaging.ImageLockMode.ReadWrite, image.PixelFormat);

            int width = sData.Width;
            int height = sData.Height;
            int sOffset = sData.Stride;

            byte[] imageBuffer = new byte[width * height];

            //이미지 화소 값 읽기 pSrc - 읽기                
            byte* pSrc = (byte*)sData.Scan0.ToPointer();

            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    imageBuffer[y * width + x] = pSrc[y * sOffset + x];
                }
            }

            image.UnlockBits(sData);
            return (byte[])imageBuffer.Clone();
        }

        /// <summary>
        /// Same copy, but the array keeps the stride layout: stride * height bytes, with pixel (x,
        /// y) at y * Stride + x and the padding bytes left zero.
        /// </summary>
        public static unsafe byte[] BitmapToBytesStride(Bitmap image)
        {
            if (image.Width == 0 || image.Height == 0)
            {
                return null;
            }

            BitmapData sData = image.LockBits(new System.Drawing.Rectangle(0, 0, image.Width, image.Height),
                    System.Drawing.Imaging.ImageLockMode.ReadWrite, image.PixelFormat);

            int width = sData.Width;
            int height = sData.Height;
            int sOffset = sData.Stride;

            byte[] imageBuffer = new byte[sOffset * height];

            //이미지 화소 값 읽기 pSrc - 읽기                
            byte* pSrc = (byte*)sData.Scan0.ToPointer();

            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    imageBuffer[y * sOffset + x] = pSrc[y * sOffset + x];
                }
            }

            image.UnlockBits(sData);
            return (byte[])imageBuffer.Clone();
        }

        /// <summary>
        /// True when both bitmaps have the same size and pixel format and every pixel byte matches;
        /// the padding bytes between rows are skipped.
        /// </summary>
        public static unsafe bool Equal(Bitmap srcImage, Bitmap desImage)
        {
            if (srcImage.Size != desImage.Size || srcImage.PixelFormat != desImage.PixelFormat)
                return false;

            BitmapData sData = srcImage.LockBits(new Rectangle(0, 0, srcImage.Width, srcImage.Height), ImageLockMode.ReadOnly, srcImage.PixelFormat);
            BitmapData dData = desImage.LockBits(new Rectangle(0, 0, desImage.Width, desImage.Height), ImageLockMode.ReadOnly, desImage.PixelFormat);

            byte* pSrc = (byte*)sData.Scan0.ToPointer();
            byte* pDst = (byte*)dData.Scan0.ToPointer();

            // Bytes of pixel data per row. Example: 24bpp at width 10 gives 30; with stride 32,
            // lineStep 2 moves both pointers past the padding to the start of the next row.
            int imageWidth = sData.Width * Image.GetPixelFormatSize(sData.PixelFormat) / 8;
            int imageHeight = sData.Height;
            int lineSize = sData.Stride;

            int lineStep = lineSize - imageWidth;

            for (int y = 0; y < imageHeight; ++y)
            {
                int x = 0;
                while (x < imageWidth)
                {
                    if (*pSrc != *pDst)
                    {
                        // Both bitmaps are unlocked before the early return, in the same order as
                        // at the normal exit.
                        desImage.UnlockBits(dData);
                        srcImage.UnlockBits(sData);
                        return false;
                    }

                    ++x;
                    ++pSrc;
                    ++pDst;
                }

                pSrc += lineStep;
                pDst += lineStep;
            }

            desImage.UnlockBits(dData);
            srcImage.UnlockBits(sData);
            return true;
        }

        /// <summary>
        /// 소스비트맵 복사후 ReadWrite로 반환함.
        /// </summary>
        /// <param name="source"></param>
        /// <returns></returns>
        public static Bitmap CopyBitmap(Bitmap source)
        {
            if (source == null)
                return null;

            // Clone produces the copy; the ReadWrite lock and unlock that follow leave its pixels
            // unchanged before it is returned.
            Bitmap bitmap = (Bitmap)source.Clone();
            BitmapData mapData = bitmap.LockBits(new Rectangle(0, 0, bitmap.Width, bitmap.Height), ImageLockMode.ReadWrite, bitmap.PixelFormat);
            bitmap.UnlockBits(mapData);

            return bitmap;
        }

        /// <summary>
        /// Writes width bytes from each of height rows of pSrc (rows stride apart) into a new 8bpp
        /// grayscale bitmap and saves it as BMP at strFilePath. pSrc must cover at least (height -
        /// 1) * stride + width bytes.
        /// </summary>
        public static unsafe void SaveImage(byte* pSrc, int width, int height, int stride, string strFilePath)
        {
            Bitmap savebitmap = new Bitmap(width, height, PixelFormat.Format8bppIndexed);

            //256 Grayscale 컬러 팔레트 생성
            ColorPalette pal = savebitmap.Palette;
            // The Palette getter returns a copy, so the entries are filled and then assigned back;
            // entry i is gray (i, i, i), so each index equals its brightness.
            for(int i = 0; i < 256; i++)
            {
                pal.Entries[i] = Color.FromArgb(i, i, i);
            }
            //팔레트 적용
            savebitmap.Palette = pal;

            BitmapData sData = savebitmap.LockBits(new System.Drawing.Rectangle(0, 0, savebitmap.Width, savebitmap.Height), System.Drawing.Imaging.ImageLockMode.ReadWrite, savebitmap.PixelFormat);
            byte* pBitData = (byte*)sData.Scan0.ToPointer();

            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    pBitData[y * sData.Stride + x] = pSrc[y * stride + x];
                }
            }

            savebitmap.UnlockBits(sData);
            savebitmap.Save(strFilePath, ImageFormat.Bmp);

            savebitmap.Dispose();
        }

        // Buffer to Bitmap
        public static unsafe Bitmap BytesToBitmap(byte[] imageBuffer, int width, int height)
        {
            // Builds an 8bpp grayscale bitmap from a width-packed buffer in which row y starts at
            // y * width; zero width or height yields null. The buffer must hold at least width *
            // height bytes.
            if (width == 0 || height == 0)
            {
                return null;
            }

            Bitmap bitmapData = new Bitmap(width, height, PixelFormat.Format8bppIndexed);

            BitmapData mData = bitmapData.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.ReadWrite, bitmapData.PixelFormat);
            byte* pSrc = (byte*)mData.Scan0.ToPointer();
            fixed (byte* pbuff = imageBuffer)
            {
                unsafe
                {
                    for (int y = 0; y < height; y++)
                    {
                        for (int x = 0; x < width; x++)
                        {
                            pSrc[y * mData.Stride + x] = pbuff[y * width + x];
                        }
                    }
                }
            }
            bitmapData.UnlockBits(mData);

            //256 Grayscale 컬러 팔레트 생성
            ColorPalette pal = bitmapData.Palette;
            for (int i = 0; i < 256; i++)
            {
                pal.Entries[i] = Color.FromArgb(i, i, i);
            }
            bitmapData.Palette = pal;

            return (Bitmap)bitmapData.Clone();
        }

        // Buffer to Bitmap
        public static unsafe Bitmap BytesToBitmap(byte[] imageBuffer, int width, int height, int stride)
        {
            // Stride overload: source row y starts at y * stride, matching the output of
            // BitmapToBytesStride, while the destination rows use the new bitmap's own Stride.
            if (width == 0 || height == 0)
            {
                return null;
            }

            Bitmap bitmapData = new Bitmap(width, height, PixelFormat.Format8bppIndexed);

            BitmapData mData = bitmapData.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.ReadWrite, bitmapData.PixelFormat);
            byte* pSrc = (byte*)mData.Scan0.ToPointer();
            fixed (byte* pbuff = imageBuffer)
            {
                unsafe
                {
                    for (int y = 0; y < height; y++)
                    {
                        for (int x = 0; x < width; x++)
                        {
                            pSrc[y * mData.Stride + x] = pbuff[y * stride + x];
                        }
                    }
                }
            }
            bitmapData.UnlockBits(mData);

            //256 Grayscale 컬러 팔레트 생성
            ColorPalette pal = bitmapData.Palette;
            for (int i = 0; i < 256; i++)
            {
                pal.Entries[i] = Color.FromArgb(i, i, i);
            }
            bitmapData.Palette = pal;

            return (Bitmap)bitmapData.Clone();
        }

        /// <summary>
        /// True when the rectangle lies within 0..CAMERA_RESOLUTION_X by 0..CAMERA_RESOLUTION_Y,
        /// with an edge exactly on the resolution counting as inside. Example, if
        /// CAMERA_RESOLUTION_X were 1920: Left 1800 and Width 120 give Right 1920, which passes.
        /// </summary>
        public static bool checkROIPosition(RectangleF ROIBound)
        {
            bool retval = true;
            if(ROIBound.Left < 0 || ROIBound.Top < 0 
                || ROIBound.Right > SystemParam.CAMERA_RESOLUTION_X || ROIBound.Bottom > SystemParam.CAMERA_RESOLUTION_Y)
            {
                retval = false;
            }

            return retval;
        }
        /// <summary>
        /// Integer Rectangle form of the same bounds check.
        /// </summary>
        public static bool checkROIPosition(Rectangle ROIBound)
        {
            bool retval = true;
            if (ROIBound.Left < 0 || ROIBound.Top < 0
                || ROIBound.Right > SystemParam.CAMERA_RESOLUTION_X || ROIBound.Bottom > SystemParam.CAMERA_RESOLUTION_Y)
            {
                retval = false;
            }

            return retval;
        }

        /// <summary>
        /// Both rectangles must pass the same bounds check for the result to be true.
        /// </summary>
        public static bool checkROIPosition(RectangleF ROIBound1, RectangleF ROIBound2)
        {
            bool retval = true;
            if (ROIBound1.Left < 0 || ROIBound1.Top < 0
                || ROIBound1.Right > SystemParam.CAMERA_RESOLUTION_X || ROIBound1.Bottom > SystemParam.CAMERA_RESOLUTION_Y
                || ROIBound2.Left < 0 || ROIBound2.Top < 0
                || ROIBound2.Right > SystemParam.CAMERA_RESOLUTION_X || ROIBound2.Bottom > SystemParam.CAMERA_RESOLUTION_Y)
            {
                retval = false;
            }

            return retval;
        }

        /// <summary>
        /// Builds an 8bpp mosaic from a 24bpp image by keeping one channel per pixel in 2x2 tiles;
        /// any other format returns null.
        /// </summary>
        public static unsafe Bitmap RGBToBayer(Bitmap colorImage)
        {
            //1. 들어온 이미지가 24bpp로 표현되었는지 판별합니다.
            if (colorImage.PixelFormat != PixelFormat.Format24bppRgb)
                return null;

            //2. 들어온 이미지의 크기로 출력 이미지를 미리 만들어놓습니다.
            int iWidth = colorImage.Width;
            int iHeight = colorImage.Height;

            BitmapData inputData = colorImage.LockBits(new Rectangle(0, 0, iWidth, iHeight), ImageLockMode.ReadWrite, colorImage.PixelFormat);
            byte* pSrc = (byte*)inputData.Scan0.ToPointer();
            int iInputOffset = inputData.Stride;

            Bitmap bayerImage = new Bitmap(iWidth, iHeight, PixelFormat.Format8bppIndexed);

            BitmapData outputData = bayerImage.LockBits(new Rectangle(0, 0, iWidth, iHeight), ImageLockMode.ReadWrite, PixelFormat.Format8bppIndexed);
            byte* pDst = (byte*)outputData.Scan0.ToPointer();
            int iOutputOffset = outputData.Stride;

            //3. 데이터의 접근은 두 칸 씩 떨어진 픽셀로의 접근합니다.
            int iSrcTmp, iDstTmp1, iDstTmp2;
            int iStepX = 0, iStepY = 0;
            // Steps two rows and two columns at a time; when the width or height is odd, the last
            // column or row is not written.
            for (iStepY = 0; iStepY < iHeight - 1; iStepY += 2)
            {
                iDstTmp1 = iStepY * iOutputOffset;
                iDstTmp2 = iDstTmp1 + iOutputOffset;
                for (iStepX = 0; iStepX < iWidth - 1; iStepX += 2)
                {
                    // Source byte offset of pixel (x, y); 24bpp stores each pixel as the bytes B,
                    // G, R.
                    iSrcTmp = iStepY * iInputOffset + (iStepX * 3);

                    // Given that byte order, the offsets below take G of (x, y), B of (x + 1, y),
                    // R of (x, y + 1) and G of (x + 1, y + 1). Each tile is therefore G B over R
                    // G.
                    int iSrcTmp2 = iSrcTmp + iInputOffset;

                    // 다음과 같은 배열의 픽셀을 픽셀로 읽어옵니다.
                    // B G
                    // G R
                    pDst[iDstTmp1++] = pSrc[iSrcTmp + 1];
                    pDst[iDstTmp1++] = pSrc[iSrcTmp + 3];

                    pDst[iDstTmp2++] = pSrc[iSrcTmp2 + 2];
                    pDst[iDstTmp2++] = pSrc[iSrcTmp2 + 3 + 1];
                }
            }

            colorImage.UnlockBits(inputData);
            bayerImage.UnlockBits(outputData);

            // The new 8bpp bitmap gets a grayscale palette so that each byte displays as its own
            // intensity.
            ColorPalette palette = bayerImage.Palette;
            for (int i = 0; i < 256; ++i)
                palette.Entries[i] = Color.FromArgb(i, i, i);

            bayerImage.Palette = palette;

            return bayerImage;

        }

        /// <summary>
        /// Rebuilds a 24bpp image from an 8bpp mosaic by averaging neighbours; any other format
        /// returns null. Row 0, column 0, and at least the last row and column are never written.
        /// </summary>
        public static unsafe Bitmap BayerToRGB(Bitmap rawImage)
        {
            // 1. 들어온 이미지가 8bpp인 경우를 확인합니다.
            if (rawImage.PixelFormat != PixelFormat.Format8bppIndexed)
                return null;

            int iWidth = rawImage.Width;
            int iHeight = rawImage.Height;

            //2.	데이터의 입력과 출력을 위한 BitmapData 준비를 합니다.
            BitmapData srcBitmapData = rawImage.LockBits(new Rectangle(0, 0, iWidth, iHeight),
                /*(flags)*/ImageLockMode.ReadWrite, /*format=*/PixelFormat.Format8bppIndexed);
            byte* pSrc = (byte*)(void*)srcBitmapData.Scan0;
            int iInputOffset = srcBitmapData.Stride;

            Bitmap rgbImage = new Bitmap(iWidth, iHeight, PixelFormat.Format24bppRgb);
            BitmapData destBitmapData = rgbImage.LockBits(new Rectangle(0, 0, iWidth, iHeight), /*(flags)*/ImageLockMode.ReadWrite, rgbImage.PixelFormat);
            byte* pDst = (byte*)destBitmapData.Scan0.ToPointer();
            int iOutputOffset = destBitmapData.Stride;

            //3.	각 픽셀들에 대해서 주변 1차 Moore Neighborhood를 기준으로 평균을 구해줍니다.
            byte R, G, B;
            // Each outer pass handles two rows: y, then y + 1 after the y++ below, so y advances
            // by two per pass. Example: height 8 processes rows 1..6 as the pairs 1-2, 3-4 and
            // 5-6.
            for (int y = 1; y < iHeight - 2; ++y)
            {
                // The output position starts at pixel 1, 3 bytes into the row; each inner step
                // writes two pixels, x and x + 1.
                int iCenter = y * iOutputOffset + 3;
                // First row of a pair, pixel x: the centre byte is used as G, the vertical
                // neighbours are averaged for R, and the horizontal neighbours for B.
                for (int x = 1; x < iWidth - 2; x += 2)
                {
                    //3.1.	해당 Pixel 위치가 짝수 Line만 있는 Pixel인 경우 아래와 같이 계산합니다.
                    //(1) Pixel이 B인 경우 아래와 같이 계산합니다.
                    R = (byte)((pSrc[(y - 1) * iInputOffset + x]
                    + pSrc[(y + 1) * iInputOffset + x]) / 2);
                    G = pSrc[y * iInputOffset + x];
                    B = (byte)((pSrc[y * iInputOffset + (x - 1)]
                    + pSrc[y * iInputOffset + (x + 1)]) / 2);

                    pDst[iCenter++] = R;
                    pDst[iCenter++] = G;
                    pDst[iCenter++] = B;

                    //(2)	그 옆의 Pixel이 G인 경우 아래와 같이 계산합니다.
                    R = (byte)((pSrc[(y - 1) * iInputOffset + x]
                    + pSrc[(y - 1) * iInputOffset + x + 2]
                    + pSrc[(y + 1) * iInputOffset + x]
                    + pSrc[(y + 1) * iInputOffset + x + 2]) / 4);

                    // For pixel x + 1, R above averages the four diagonal neighbours, this G
                    // averages the four edge neighbours, and B takes the centre byte. A sum of
                    // four bytes is at most 1020, so each /4 result fits in a byte.
                    G = (byte)((pSrc[(y - 1) * iInputOffset + x + 1]
                    + pSrc[y * iInputOffset + x]
                    + pSrc[y * iInputOffset + x + 2]
                    + pSrc[(y + 1) * iInputOffset + x + 1]) / 4);

                    B = pSrc[y * iInputOffset + x + 1];

                    pDst[iCenter++] = R;
                    pDst[iCenter++] = G;
                    pDst[iCenter++] = B;
                }

                y++;
                //3.2.	해당 Pixel 위치가 홀수 Line 만 있는 Pixel인 경우 아래와 같이 계산합니다.
                //(1)	Pixel이 R인 경우 아래와 같이 계산합니다.

                iCenter = y * iOutputOffset + 3;
                // Second row of the pair. At pixel x, the centre is R, the four edge neighbours
                // give G and the four diagonals give B. At x + 1, the horizontal pair gives R, the
                // centre gives G and the vertical pair gives B.
                for (int x = 1; x < iWidth - 2; x += 2)
                {
                    R = pSrc[y * iInputOffset + x];
                    G = (byte)((pSrc[(y - 1) * iInputOffset + x]
                    + pSrc[y * iInputOffset + x - 1]
                    + pSrc[y * iInputOffset + x + 1]
                    + pSrc[(y + 1) * iInputOffset + x]) / 4);
                    B = (byte)((pSrc[(y - 1) * iInputOffset + x - 1]
                    + pSrc[(y - 1) * iInputOffset + x + 1]
                    + pSrc[(y + 1) * iInputOffset + x - 1]
                    + pSrc[(y + 1) * iInputOffset + x + 1]) / 4);

                    pDst[iCenter++] = R;
                    pDst[iCenter++] = G;
                    pDst[iCenter++] = B;

                    // (2)	그 옆의 Pixel이 Blue인 경우 아래와 같이 계산합니다.
                    R = (byte)((pSrc[y * iInputOffset + x]
                    + pSrc[y * iInputOffset + x + 2]) / 2);

                    G = pSrc[y * iInputOffset + x + 1];

                    B = (byte)((pSrc[(y - 1) * iInputOffset + x + 1]
                    + pSrc[(y + 1) * iInputOffset + x + 1]) / 2);

                    pDst[iCenter++] = R;
                    pDst[iCenter++] = G;
                    pDst[iCenter++] = B;
                }
            }
            rawImage.UnlockBits(srcBitmapData);
            rgbImage.UnlockBits(destBitmapData);
            return rgbImage;
        }

        // consider 3ch in case of now.
        public static unsafe Bitmap RGBToGRAY(Bitmap colorImage)
        {
            // Only 24bpp input is converted; anything else returns null.
            if (colorImage.PixelFormat != PixelFormat.Format24bppRgb)
                return null;

            int iWidth = colorImage.Width;
            int iHeight = colorImage.Height;

            BitmapData inputData = colorImage.LockBits(new Rectangle(0, 0, iWidth, iHeight), ImageLockMode.ReadWrite, colorImage.PixelFormat);
            byte* pSrc = (byte*)inputData.Scan0.ToPointer();
            int iInputOffset = inputData.Stride;

            Bitmap grayImage = new Bitmap(iWidth, iHeight, PixelFormat.Format8bppIndexed);

            BitmapData outputData = grayImage.LockBits(new Rectangle(0, 0, iWidth, iHeight), ImageLockMode.ReadWrite, PixelFormat.Format8bppIndexed);
            byte* pDst = (byte*)outputData.Scan0.ToPointer();
            int iOutputOffset = outputData.Stride;
            // The coefficients are the BT.601 luma weights scaled by 2^15: 0.299, 0.587 and 0.114
            // become 9797, 19234 and 3735. Each weight is below 1, so the clamps to 32767 never
            // change them.
            int precision = 16;
            int coefR = (int)(0.299f * (1 << (precision - 1)));
            if (coefR >= (1 << (precision - 1)))
                coefR = (1 << (precision - 1)) - 1;

            int coefG = (int)(0.587f * (1 << (precision - 1)));
            if (coefG >= (1 << (precision - 1)))
                coefG = (1 << (precision - 1)) - 1;

            int coefB = (int)(0.114f * (1 << (precision - 1)));
            if (coefB >= (1 << (precision - 1)))
                coefB = (1 << (precision - 1)) - 1;

            int temp;
            byte r, g, b;
            for(int y = 0; y < iHeight; ++y)
            {
                int iInputTmp = y * iInputOffset;
                for(int x = 0; x < iWidth; ++x)
                {
                    b = pSrc[iInputTmp++];
                    g = pSrc[iInputTmp++];
                    r = pSrc[iInputTmp++];

                    // Each product is doubled to reach the 2^16 scale, and adding 2^15 before the
                    // shift by 16 rounds to the nearest value. Example: r = g = b = 255 gives
                    // (32766 * 255 * 2 + 32768) >> 16 = 255.
                    temp = (coefR * r << 1) + (coefG * g << 1) + (coefB * b << 1) + (1 << (precision - 1));

                    pDst[y * iOutputOffset + x] = (byte)(temp >> precision);
                }
            }

            colorImage.UnlockBits(inputData);
            grayImage.UnlockBits(outputData);

            ColorPalette palette = grayImage.Palette;
            for (int i = 0; i < 256; ++i)
                palette.Entries[i] = Color.FromArgb(i, i, i);

            grayImage.Palette = palette;

            return grayImage;
        }

        /// <summary>
        /// Converts pixel by pixel into a 24bpp bitmap holding H, S and V in bytes 0, 1 and 2 of
        /// each pixel, using COLOR_SPACE.HSV.DivisionTableRGBnHSV in place of division. The source
        /// is read as 3 bytes per pixel in B, G, R order, without a format check.
        /// </summary>
        public static unsafe Bitmap RGBToHSV(Bitmap rgbImage)
        {
            int iWidth = rgbImage.Width;
            int iHeight = rgbImage.Height;

            BitmapData srcBitmapData = rgbImage.LockBits(new Rectangle(0, 0, iWidth, iHeight), ImageLockMode.ReadWrite, rgbImage.PixelFormat);
            byte* pSrc = (byte*)srcBitmapData.Scan0.ToPointer();

            Bitmap hsvImage = new Bitmap(iWidth, iHeight, PixelFormat.Format24bppRgb);
            BitmapData dstBitmapData = hsvImage.LockBits(new Rectangle(0, 0, iWidth, iHeight), ImageLockMode.ReadWrite, hsvImage.PixelFormat);
            byte* pDst = (byte*)dstBitmapData.Scan0.ToPointer();
            
            int iOffset = srcBitmapData.Stride;

            byte r, g, b;

            int temp, h, s, max, min, delta;
            int maxR, maxG, maxB;
            for(int y = 0; y < iHeight; ++y)
            {
                for(int x = 0; x < iWidth; ++x)
                {
                    // The same offset, built from the source stride, indexes both the source and
                    // the destination.
                    int rgbIndex = y * iOffset + x * 3;
                    b = pSrc[rgbIndex + 0];
                    g = pSrc[rgbIndex + 1];
                    r = pSrc[rgbIndex + 2];

                    max = (b > g)? b : g;
                    max = (max > r) ? max : r;

                    min = (b < g) ? b : g;
                    min = (min < r) ? min : r;
                    delta = max - min;

                    // Each mask is all ones (-1) when max equals r or g, so ANDing with it
                    // replaces a branch; if r and g tie for max, the r case wins.
                    maxR = (max == r) ? -1 : 0;
                    maxG = (max == g) ? -1 : 0;

                    s = (delta * COLOR_SPACE.HSV.DivisionTableRGBnHSV[max] * 255) >> 15;
                    // Because & binds looser than + and -, this picks g - b when max is r, b - r +
                    // 2 * delta when max is g, and r - g + 4 * delta otherwise. Example: r 200, g
                    // 100, b 50 give delta 150 and h 50.
                    h = (maxR & (g - b)) + (~maxR & ((maxG & b - r + 2 * delta) + (~maxG & r - g + 4 * delta)));

                    // Only the r case can give a negative h (when g < b), and that result gets 180
                    // added after scaling.
                    h = ((h * COLOR_SPACE.HSV.DivisionTableRGBnHSV[delta] * 15 * 2 + 16384) >> 15) + ((h < 0) ? 180 : 0);

                    pDst[rgbIndex + 0] = (byte)h;
                    pDst[rgbIndex + 1] = (byte)s;
                    // V is the channel maximum, stored unscaled.
                    pDst[rgbIndex + 2] = (byte)max;
                }
            }

            rgbImage.UnlockBits(srcBitmapData);
            hsvImage.UnlockBits(dstBitmapData);
            return hsvImage;
        }
    }
}
