/*
 * Applies a 3×3 weighted mask to an image stored as one byte per pixel. Each inner pixel becomes
 * the weighted sum of its neighbourhood divided by a divisor, mirrored to positive and capped at
 * SystemParam.MAX_PIXEL_VALUE. The constructor copies the weights and fixes the divisor. The two
 * Process overloads then run the same arithmetic, one over raw pointer buffers and one over a
 * managed array.
 */
namespace ImageLib.Algorithm
{
	using System;
	using ImageLib.Params;

	/// <summary>
	/// 컨볼루션마스크 구현
	/// </summary>
	public class Convolution
	{
		/// <summary>
		/// Nine weights in row-major order, from index 0 at the top-left to 8 at the bottom-right;
		/// Process reads indices 0 to 8, so an array with fewer than nine elements throws.
		/// </summary>
		private double[] _coefficient;                                                  // 컨볼루션마스크 계수값
		private double _dividor;                                                        // 컨볼루션마스크 분모값

		/// <summary>
		/// 컨볼루션마스크 계수값
		/// </summary>
		public double[] Coefficient
		{
			get { return _coefficient; }
			// Unlike the constructor, the setter stores the caller's array itself rather than a
			// copy.
			set { _coefficient = value; }
		}

		/// <summary>
		/// 컨볼루션마스크 분모값
		/// </summary>
		public double Dividor
		{
			get { return _dividor; }
			set { _dividor = value; }
		}


		/// <summary>
		/// 생성자
		/// </summary>
		/// <param name="coefficient">컨볼루션마스크 계수값</param>
		/// <param name="divide">컨볼루션마스크 분모값</param>
		public Convolution(double[] coefficient, double divide)
		{
			// An empty array returns early, leaving _coefficient null and _dividor 0.
			if (coefficient.GetLength(0) <= 0)
				return;

			int size = coefficient.Length;

			_coefficient = new double[size];
			// A zero divisor is replaced by 1 so the division in Process is defined.
			_dividor = divide == 0 ? 1 : divide;

			// Copied so that later changes to the caller's array do not alter the mask.
			Array.Copy(coefficient, _coefficient, size);
		}

        /// <summary>
        /// Writes only the inner pixels of pDes; row 0, the last row, column 0 and the last column
        /// keep whatever pDes already held. Both buffers need at least nStride × nHeight bytes.
        /// </summary>
        public unsafe void Process(byte* pSrc, byte* pDes, int nWidth, int nHeight, int nStride)
        {
            int i, j;
            int tImage = 0;

            int MAX_PIXEL_VALUE = SystemParam.MAX_PIXEL_VALUE;
            int MIN_PIXEL_VALUE = SystemParam.MIN_PIXEL_VALUE;

            for (i = 1; i < nHeight - 1; i++)
            {
                for (j = 1; j < nWidth - 1; j++)
                {
                    // One byte per pixel: neighbours are at ±1 for left and right and at ±nStride
                    // for the rows above and below.
                    int t = i * nStride + j;
                    // Example: all weights 1, divisor 9, eight neighbours of 10 and a centre of 19
                    // gives 99 / 9 = 11; the int cast truncates toward zero.
                    tImage = (int)(((pSrc[t - nStride - 1] * _coefficient[0]) + (pSrc[t - nStride] * _coefficient[1]) + (pSrc[t - nStride + 1] * _coefficient[2])
                        + (pSrc[t - 1] * _coefficient[3]) + (pSrc[t] * _coefficient[4]) + (pSrc[t + 1] * _coefficient[5])
                        + (pSrc[t + nStride - 1] * _coefficient[6]) + (pSrc[t + nStride] * _coefficient[7]) + (pSrc[t + nStride + 1] * _coefficient[8])) / _dividor);
                    // Negative responses are mirrored, so -30 is stored as 30 rather than being
                    // clipped to 0.
                    if (tImage < 0) tImage = -tImage;

                    if (tImage > MAX_PIXEL_VALUE) tImage = MAX_PIXEL_VALUE;

                    pDes[i * nStride + j] = (byte)tImage;
                }
            }
        }
		/// <summary>
		/// Same arithmetic as the pointer overload, but it allocates and returns its own output
		/// buffer.
		/// </summary>
		public byte[] Process(byte[] aSrc, int nWidth, int nHeight, int nStride)
		{
			int i, j;
            int tImage = 0;

            int MAX_PIXEL_VALUE = SystemParam.MAX_PIXEL_VALUE;
            int MIN_PIXEL_VALUE = SystemParam.MIN_PIXEL_VALUE;

            int rowOffset, t;
            // A fresh zero-filled buffer, so the border rows and columns of the result are 0.
            byte[] aDes = new byte[nStride * nHeight];

			for (i = 1; i < nHeight - 1; i++)
			{
                rowOffset = i * nStride;
				for (j = 1; j < nWidth - 1; j++)
				{
                    t = rowOffset + j;
					tImage = (int)(((aSrc[t - nStride - 1] * _coefficient[0]) + (aSrc[t - nStride] * _coefficient[1]) + (aSrc[t - nStride + 1] * _coefficient[2])
                        + (aSrc[t - 1] * _coefficient[3]) + (aSrc[t] * _coefficient[4]) + (aSrc[t + 1] * _coefficient[5])
                        + (aSrc[t + nStride - 1] * _coefficient[6]) + (aSrc[t + nStride] * _coefficient[7]) + (aSrc[t + nStride + 1] * _coefficient[8])) / _dividor);
					if (tImage < 0) tImage = -tImage;

					if (tImage > MAX_PIXEL_VALUE) tImage = MAX_PIXEL_VALUE;

					aDes[t] = (byte)tImage;
				}
			}

			// The caller receives a copy of the result, and aSrc is left unchanged.
			return (byte[])aDes.Clone();
		}
	}
}
