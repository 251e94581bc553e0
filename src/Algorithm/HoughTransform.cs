using System;
using System.Collections.Generic;
using System.Drawing;

using ImageLib.EnumType;
using ImageLib.Params;

namespace ImageLib.Algorithm
{
    public class HoughTransform
    {
        private const int houghHeight = 180;
        int[] votes;

        private double[] _sin;
        private double[] _cos;

        private int _maxVote = 0;

        List<HoughParam> _listHoughParam = new List<HoughParam>();
        public List<HoughParam> HouhgParams
        {
            get { return _listHoughParam; }
        }

        public int MaxVote
        {
            get { return _maxVote; }
        }

        public HoughTransform()
        {
            // 이론 상 임의의 점 하나를 지나는 직선은
            // 무한개가 존재한다.
            /* 
             * 그 임의의 점을 직각이등변 삼각형의 가운데라 했을 때
             * 단순히 각도만 조정하여 직선을 조금씩 돌리면서 지나갈 수 있다.
             * Hough Transform은 직선의 방정식 : dist = x * Cos(θ) + y * Sin(θ);
             * 들을 이용하기 때문에 미리 Cos과 Sin을 구해놓으면 보다 계산적인 측면에서
             * 이득이 있을 것이다. 
             * 그래서 이렇게 미리 등비 수열의 값들을 배열에 담아두는 것이다.
             */
            _sin = new double[houghHeight];
            _cos = new double[houghHeight];

            for (int i = 0; i < houghHeight; i++)
            {
                double radian = i * Math.PI / 180;
                _sin[i] = Math.Sin(radian);
                _cos[i] = Math.Cos(radian);
            }
        }

        public ERROR_MESSAGE Process(int nWidth, int nHeight, int nStride, float fangle, int tolerance, List<PointF> listEdgePoint)
        {
            _listHoughParam.Clear();
            int i, j, k;

            int width = nWidth;
            int height = nHeight;

            int cx = width / 2;
            int cy = height / 2;

            // distMax는 이미지의 대각선을 지나는 의미 있는 직선들 중 가장 Rho값
            int distMax = ((int)Math.Sqrt(cx * cx + cy * cy)) * 2;
            int houghWidth = distMax * 2;

            int[,] houghArr = new int[houghHeight, houghWidth];

            // 회전된 정도
            double dAngle = Math.Round(Math.Abs(fangle));
            tolerance = 25;

            // 에지 검출 된 것의 직선의 방정식
            for (i = 0; i < listEdgePoint.Count; i++)
            {
                // 한 픽셀당 180도를 회전하면서 방정식을 풀어 나간다.
                // 지나가는 직선(Rho, Theta)에 Vote ++
                for (j = 0; j < houghHeight; j++)
                {
                    // k -> rho를 구하고 음수만 나오지 않게 거리만큼 더한다.
                    k = (int)Math.Round(_cos[j] * listEdgePoint[i].X + _sin[j] * listEdgePoint[i].Y) + distMax;

                    if(k >= 0 && k < houghWidth)
                        ++houghArr[j, k];
                }
            }
            _maxVote = 0;
            for (i = 0; i < houghHeight; i++)
            {
                for (j = 0; j < houghWidth; j++)
                {
                    if (_maxVote < houghArr[i, j])
                        _maxVote = houghArr[i, j];
                }
            }

            // Max임계형태로 쓸만한 라인을 찾으려다 보니 Vote가 낮으면 아예 배경이 걸리는 경우가 많이 있다.
            // 그럴 때를 대비해 임계점을 만들어 주었다.
            int nOffsetVote = (int)Math.Round(_maxVote * 0.8);
            if(nOffsetVote < 3)
                return ERROR_MESSAGE.ERROR_HOUGH_MAX_VOTES;

            #region 유저 기능에 맞춰 각도 조절기능 반영

            int mx = houghArr.GetLength(0);
            int my = houghArr.GetLength(1);

            int nCurr = 0;

            for (i = 0; i < mx; i++)
            {
                for (j = 0; j < my; j++)
                {
                    nCurr = houghArr[i, j];

                    if (nCurr >= nOffsetVote)
                    {
                        bool bFind = false;
                        for (int l = i - 1; l <= i + 1; l++)
                        {
                            if (bFind == true) break;
                            int x = l;
                            int y = j;
                            if (x < 0) // 음수에서 양수로 변환 시 각도를 축 Θ 만큼 반대 하는 과정
                            {
                                x = mx + x;
                                y = my - y;
                            }
                            if (x >= mx) // 양수에서 음수로 바꾸는 것
                            {
                                x = x - mx; 
                                y = my - y;
                            }

                            for (k = y - 1; k <= y + 1; k++)
                            {
                                if (k < 0)
                                    continue;
                                if (k >= my)
                                    break;

                                if (houghArr[x, k] > nCurr || houghArr[x, k] == nCurr && (l < i || l == i && k < j))
                                {
                                    bFind = true;
                                    break;
                                }
                            }
                        }
                        if (bFind == false)
                        {
                            HoughParam param = new HoughParam();
                            param.Rho = j - distMax;
                            param.Theta = i;
                            param.Votes = nCurr;

                            _listHoughParam.Add(param);
                        }
                    }
                }
            }
            #endregion

            return ERROR_MESSAGE.ERROR_NONE;
        }

        public ERROR_MESSAGE Process(int nWidth, int nHeight, int nStride, List<Point> listEdgePoint)
        {
            _listHoughParam.Clear();
            int ang;

            // distMax는 이미지의 모든 영역을 커버하는 라인의 길이
            int distMax = 0;
            if (nWidth > nHeight)
                distMax = 2 * nWidth;
            else
                distMax = 2 * nHeight;
            int nHoughMax = SystemParam.MAX_ANGLES;
            votes = new int[distMax * nHoughMax];
            double radian = 0;
            int rho = 0;

            // 에지 검출 된 것의 직선의 방정식
            foreach (Point pt in listEdgePoint)
            {
                // 한 픽셀당 180도를 회전하면서 방정식을 풀어 나간다.
                // 지나가는 직선(Rho, Theta)에 Vote ++
                for (ang = 0; ang < nHoughMax; ang++)
                {
                    // rho를 구하고 음수만 나오지 않게 거리만큼 더한다.
                    // ang Degree를 radian으로 바꿔주는 과정
                    radian = ang * Math.PI / 180;
                    rho = (int)(pt.X * Math.Cos(radian) + pt.Y * Math.Sin(radian));

                    if (rho < distMax / 2 && rho >= -distMax / 2)
                    {
                        rho += distMax / 2;
                        ++votes[rho * nHoughMax + ang];
                    }
                }
            }

            // 투표된 것 중 기준이 되는 최대 값을 찾아낸다.
            int i, j;
            int nOffsetVote = 0;
            for (i = 0; i < distMax; i++)
            {
                for (j = 0; j < nHoughMax; j++)
                {
                    if (nOffsetVote < votes[i * nHoughMax + j])
                    {
                        nOffsetVote = votes[i * nHoughMax + j];
                    }
                }
            }

            // Max임계형태로 쓸만한 라인을 찾으려다 보니 Vote가 낮으면 아예 배경이 걸리는 경우가 많이 있다.
            // 그럴 때를 대비해 임계점을 만들어 주었다.
            nOffsetVote = (int)(nOffsetVote * 0.8);

            // 최대 값이 된 것들을 저장한다.
            int l, k;
            HoughParam param;
            for (k = 0; k < distMax; k++)
            {
                for (l = 0; l < nHoughMax; l++)
                {
                    if (votes[k * nHoughMax + l] > nOffsetVote)
                    {
                        param = new HoughParam();
                        param.Rho = k - distMax / 2;
                        param.Theta = l;
                        param.Votes = votes[k * nHoughMax + l];

                        _listHoughParam.Add(param);
                    }
                }
            }
            return ERROR_MESSAGE.ERROR_NONE;
        }
        
        public unsafe ERROR_MESSAGE Process(byte* pSrc, int nWidth, int nHeight, int nStride)
        {
            _listHoughParam.Clear();
            int ang;
            int PIXEL_MAX_VALUE = SystemParam.MAX_PIXEL_VALUE;

            // distMax는 이미지의 모든 영역을 커버하는 라인의 길이
            int distMax = 0;
            if (nWidth > nHeight)
                distMax = 2 * nWidth;
            else
                distMax = 2 * nHeight;

            int nHoughMax = SystemParam.MAX_ANGLES;
            votes = new int[distMax * nHoughMax];

            double radian = 0;
            int rho = 0;

            int nVote = 0;

            for (int i = 0; i < nHeight; i++)
            {
                for (int j = 0; j < nWidth; j++)
                {
                    if (pSrc[i * nStride + j] == PIXEL_MAX_VALUE)
                    {
                        for (ang = 0; ang < nHoughMax; ang++)
                        {
                            radian = ang * Math.PI / 180;
                            rho = (int)(j * Math.Cos(radian) + i * Math.Sin(radian));

                            if (rho < distMax / 2 && rho >= -distMax / 2)
                            {
                                rho += distMax / 2;
                                ++votes[rho * nHoughMax + ang];

                                if (votes[rho * nHoughMax + ang] > nVote)
                                    nVote = votes[rho * nHoughMax + ang];
                            }
                        }
                    }
                }
            }
            nVote = (int)(nVote * 0.3);

            for (int i = 0; i < distMax; i++)
            {
                for (int j = 0; j < nHoughMax; j++)
                {
                    if (votes[i * nHoughMax + j] > nVote)
                    {
                        HoughParam param = new HoughParam();
                        param.Rho = i - distMax / 2;
                        param.Theta = j;
                        param.Votes = votes[i * nHoughMax + j];

                        _listHoughParam.Add(param);
                    }
                }
            }
            return ERROR_MESSAGE.ERROR_NONE;
        }
    }
}
