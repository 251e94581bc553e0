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
            int val, val1, val2, val3, val4, val5, val6;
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
                    val1 = y * stride;
                    for (int x = left + 1; x < right - 1; x++)
                    {
                        val = val1 + x;
                        val6 = ((src[val - stride - 1] + src[val - stride] + src[val - stride + 1] + src[val - 1] + src[val] + src[val + 1] +
                            src[val + stride - 1] + src[val + stride] + src[val + stride + 1]) / 9);

                        temp[val] = (byte)(val6 > Byte.MaxValue ? Byte.MaxValue : val6);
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
                val1 = y * stride;
                for (int x = left + 2; x < right - 2; x++)
                {
                    val = val1 + x;
                    // x 方向的边缘
                    val3 = (temp[val - stride + 1]) * 3 + (temp[val + 1] * 10) + (temp[val + stride + 1]) * 3 -
                        (temp[val - stride - 1]) * 3 - (temp[val - 1] * 10) - (temp[val + stride - 1]) * 3;

                    // y 方向的边缘
                    val4 = (temp[val + stride - 1]) * 3 + (temp[val + stride] * 10) + (temp[val + stride + 1]) * 3 -
                        (temp[val - stride - 1]) * 3 - (temp[val - stride] * 10) - (temp[val - stride + 1]) * 3;

                    magnitude = Math.Abs(val4) + Math.Abs(val3);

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
