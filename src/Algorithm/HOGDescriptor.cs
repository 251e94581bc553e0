using System;

namespace ImageLib.Algorithm
{
    /// <summary>
    /// 히스타그램 기법 클래스
    /// </summary>
    public class HOGDescriptor
    {
        #region MemberVariables
        /// <summary>
        /// 그레디언트
        /// </summary>
        private double[] _gradient;

        /// <summary>
        /// 가로 마스크
        /// </summary>
        private int[] _horizontalMask = { -1, 0, 1 };

        /// <summary>
        /// 세로 마스크
        /// </summary>
        private int[] _verticalMask = { -1, 0, 1 };
        #endregion

        #region Properties
        /// <summary>
        /// 그레디언트
        /// </summary>
        public double[] Gradient { get { return _gradient; } }
        #endregion

        #region Constructor
        /// <summary>
        /// 생성자
        /// </summary>
        /// <param name="width">이미지 너비</param>
        /// <param name="height">이미지 높이</param>
        /// <param name="stride">스트라이드</param>
        public HOGDescriptor(int width, int height, int stride)
        {
            // 그레이언트 초기화
            _gradient = new double[stride * height];
        }
        #endregion

        #region Methods
        /// <summary>
        /// 히스타그램 수행
        /// </summary>
        /// <param name="pSrc">원본 포인터</param>
        /// <param name="width">이미지 너비</param>
        /// <param name="height">이미지 높이</param>
        /// <param name="stride">스트라이드</param>
        public unsafe void Process(byte* pSrc, int width, int height, int stride)
        {
            // 1픽셀씩 오프셋을 추가하여 마스크를 실행
            for (int y = 1; y < height - 1; y++)
            {
                for (int x = 1; x < width - 1; x++)
                {
                    int dx = 0, dy = 0, length = 0;
                    int offset = y * stride + x;
                    double angle = 0;
                    _gradient[offset] = -1;

                    // 그레디언트 계산
                    dx = (pSrc[offset - stride] * _horizontalMask[0]) +
                         (pSrc[offset] * _horizontalMask[1]) +
                         (pSrc[offset + stride] * _horizontalMask[2]);

                    dy = (pSrc[offset - 1] * _verticalMask[0]) +
                         (pSrc[offset] * _verticalMask[1]) +
                         (pSrc[offset + 1] * _verticalMask[2]);

                    length = (int)Math.Sqrt(dx * dx + dy * dy);

                    // 그레디언트 벡터 길이가 임계(50) 값을 넘는 경우만 처리
                    if (length > 50)
                    {
                        // 그레디언트 방향 계산
                        angle = Math.Atan2(dx, dy) * 180 / Math.PI;

                        if (angle < 0)
                        {
                            angle = 360 + angle;
                        }

                        _gradient[offset] = angle;
                    }
                }
            }
        }
        #endregion
    }
}
