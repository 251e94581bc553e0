using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;

namespace ImageLib.Algorithm
{
    public class OtsuThreshold
    {
        private List<PointF> _listptResult = new List<PointF>();
        private int _threshold = 255;

        public int Threshold
        {
            get { return _threshold; }
        }

        public unsafe void Process(Bitmap srcImage)
        {
            int width = srcImage.Width;
            int height = srcImage.Height;
            int stride = 0;

            int i;
            int j;

            int[] histData = new int[256]; // 히스토그램 데이터. 0 - 255 계조
            int total = width * height; // 영상 전체 픽셀 수

            BitmapData srcData = srcImage.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.ReadWrite, srcImage.PixelFormat);

            byte* ptrSrc = (byte*)srcData.Scan0.ToPointer();
            stride = srcData.Stride;

            _listptResult.Clear();

            // 1. 입력 영상과 같은 크기의 히스토그램 hdt[256] 배열 선언 & 초기화
            // 2. 다음 수식에 근거하여 히스토그램 배열 값 계산
            // hst[p] = np(f(x,y) = p;
            for (i = 0; i < height; i++)
            {
                for (j = 0; j < width; j++)
                {
                    int nPos = i * stride + j;

                    // 영상의 밝기, 영상의 x,y 위치에서의 pixel값
                    byte brPixel = ptrSrc[nPos];

                    histData[brPixel]++;
                }
            }

            // 각각 영상의 밝기 * 히스토 그램 값
            // 즉 사상전체의 누적 분포도
            float sumWeight = 0;
            for (j = 1; j < 256; j++)
                sumWeight += j * histData[j];

            float sumDifWeight = 0;
            int sumHst = 0;     // for 문의 한 loop 당의 영상의 분포도
            int sumHstDif = 0;  // for 문의 한 loop   당의 영상의 분포도의 반비례치
            float maxVariance = 0;

            // 영상 전체의 분포도,   분포도의 반비례치
            // 따라서 0 ~ 255 전체 분포도에서의 분포도가 현재 분포도값 이때의 값을 threshold
            _threshold = 255;

            // 0 ~ 255 까지의 밝기를 중심으로 loop 돌리고 분포에 따라서 임계값을 찾음
            for (int nThreshold = 0; nThreshold < 256; nThreshold++)
            {
                // 히스토 그램 데이터 값에 따른 분포도
                sumHst += histData[nThreshold];

                if (sumHst == 0)
                    continue;

                // 반비례치
                sumHstDif = total - sumHst;

                if (sumHstDif == 0)
                    break;

                sumDifWeight += nThreshold * histData[nThreshold];
                float wmv = sumDifWeight / sumHst;
                float wbv = (sumWeight - sumDifWeight) / sumHstDif;

                float variance = (float)sumHst * sumHstDif * (wmv - wbv) * (wmv - wbv);

                if (variance > maxVariance)
                {
                    maxVariance = variance;
                    _threshold = nThreshold;
                }
            }

            srcImage.UnlockBits(srcData);
        }

        public unsafe void Process(byte* pSrc, byte* pDes, int width, int height, int stride)
        {
            int i;
            int j;

            int[] histData = new int[256]; // 히스토그램 데이터. 0 - 255 계조
            int total = width * height; // 영상 전체 픽셀 수

            _listptResult.Clear();

            // 1. 입력 영상과 같은 크기의 히스토그램 hdt[256] 배열 선언 & 초기화
            // 2. 다음 수식에 근거하여 히스토그램 배열 값 계산
            // hst[p] = np(f(x,y) = p;
            for (i = 0; i < height; i++)
            {
                for (j = 0; j < width; j++)
                {
                    int nPos = i * stride + j;

                    // 영상의 밝기, 영상의 x,y 위치에서의 pixel값
                    byte brPixel = pSrc[nPos];

                    histData[brPixel]++;
                }
            }

            // 각각 영상의 밝기 * 히스토 그램 값
            // 즉 사상전체의 누적 분포도
            float sumWeight = 0;
            for (j = 1; j < 256; j++)
                sumWeight += j * histData[j];

            float sumDifWeight = 0;
            int sumHst = 0;     // for 문의 한 loop 당의 영상의 분포도
            int sumHstDif = 0;  // for 문의 한 loop   당의 영상의 분포도의 반비례치
            float maxVariance = 0;

            // 영상 전체의 분포도,   분포도의 반비례치
            // 따라서 0 ~ 255 전체 분포도에서의 분포도가 현재 분포도값 이때의 값을 threshold
            _threshold = 255;

            // 0 ~ 255 까지의 밝기를 중심으로 loop 돌리고 분포에 따라서 임계값을 찾음
            for (int nThreshold = 0; nThreshold < 256; nThreshold++)
            {
                // 히스토 그램 데이터 값에 따른 분포도
                sumHst += histData[nThreshold];

                if (sumHst == 0)
                    continue;

                // 반비례치
                sumHstDif = total - sumHst;

                if (sumHstDif == 0)
                    break;

                sumDifWeight += nThreshold * histData[nThreshold];
                float wmv = sumDifWeight / sumHst;
                float wbv = (sumWeight - sumDifWeight) / sumHstDif;

                float variance = (float)sumHst * sumHstDif * (wmv - wbv) * (wmv - wbv);

                if (variance > maxVariance)
                {
                    maxVariance = variance;
                    _threshold = nThreshold;
                }
            }

            for (i = 0; i < height; i++)
            {
                for (j = 0; j < width; j++)
                {
                    int nPos = i * stride + j;

                    if (pSrc[nPos] > _threshold)
                    {
                        pDes[nPos] = 255; 
                        _listptResult.Add(new PointF(j, i));
                    }
                    else
                    {
                        pDes[nPos] = 0;
                    }
                }
            }
        }
    }
}
