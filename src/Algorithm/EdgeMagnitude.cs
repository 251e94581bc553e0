using System;

namespace ImageLib.Algorithm
{
    public class EdgeMagnitude
    {
        private int _maxMagnitude;
        private int _minMagnitude;

        public int MaxMagnitude {
            get { return _maxMagnitude; }
        }

        public int MinMagnitude {
            get { return _minMagnitude; }
        }

        public EdgeMagnitude()
        {
            _maxMagnitude = 0;
            _minMagnitude = 0;
        }

        /// <summary>
        /// Process the src image data 
        /// </summary>
        /// <param name="src">8-bit gray image data</param>
        /// <param name="width">Width of src image</param>
        /// <param name="height">Height of src image</param>
        /// <param name="left">Left of ROI, ROI start at [left, top]</param>
        /// <param name="top">ROI start at [left, top], (top, left) is upper left corner</param>
        /// <param name="right">Not within ROI, i.e. [left, right)</param>
        /// <param name="bottom">Not with ROI, i.e. [top, bottom)</param>
        public void Process(byte[] src, int width, int height, int stride, int left, int top, int right, int bottom, bool bIsBlur)
        {
            int pos, rowOffset, gx, gy, mean;
            int magnitude = 0; ;
            _maxMagnitude = 0;
            _minMagnitude = Int32.MaxValue;

            byte[] temp = new byte[stride * height];

            // pre-process using the 3x3 filter
            if( true == bIsBlur)
            {
                System.Buffer.BlockCopy(src, 0, temp, 0, src.Length);
                for (int y = top + 1; y< bottom - 1; y++)
                {
                    rowOffset = y * stride;
                    for (int x = left + 1; x < right - 1; x++)
                    {
                        pos = rowOffset + x;
                        mean = ((src[pos - stride - 1] + src[pos - stride] + src[pos - stride + 1] + src[pos - 1] + src[pos] + src[pos + 1] +
                            src[pos + stride - 1] + src[pos + stride] + src[pos + stride + 1]) / 9);

                        temp[pos] = (byte)(mean > Byte.MaxValue ? Byte.MaxValue : mean);
                    }
                }
            }
            else
            {
                System.Buffer.BlockCopy(src, 0, temp, 0, src.Length);
            }

            int index = 0;
            for (int y = top + 2; y < bottom - 2; y++)
            {
                rowOffset = y * stride;
                for (int x = left + 2; x < right - 2; x++)
                {
                    pos = rowOffset + x;
                    // x 方向的边缘
                    gx = (temp[pos - stride + 1]) * 3 + (temp[pos + 1] * 10) + (temp[pos + stride + 1]) * 3 -
                        (temp[pos - stride - 1]) * 3 - (temp[pos - 1] * 10) - (temp[pos + stride - 1]) * 3;

                    // y 方向的边缘
                    gy = (temp[pos + stride - 1]) * 3 + (temp[pos + stride] * 10) + (temp[pos + stride + 1]) * 3 -
                        (temp[pos - stride - 1]) * 3 - (temp[pos - stride] * 10) - (temp[pos - stride + 1]) * 3;

                    magnitude = Math.Abs(gy) + Math.Abs(gx);

                    if (_maxMagnitude < magnitude)
                    {
                        _maxMagnitude = magnitude;
                    }
                    if (_minMagnitude > magnitude)
                    {
                        _minMagnitude = magnitude;
                    }
                    index++;
                }
            }
        }
    }
}
