using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;

namespace ImageLib.Functions.ROI
{
    using Matrix = System.Drawing.Drawing2D.Matrix;

    /// <summary>
    /// 다각형 점 관리자 클래스
    /// </summary>
    public class PolygonPointManager : ICloneable
    {
        #region MemberVariables
        /// <summary>
        /// 예외 처리
        /// </summary>
        private readonly ArgumentOutOfRangeException _exception = new ArgumentOutOfRangeException("Index is out of range.");

        /// <summary>
        /// 이미지 사각형
        /// </summary>
        private readonly Rectangle _imageRectangle = new Rectangle(0, 0, 752, 480);

        /// <summary>
        /// 최소 X 값
        /// </summary>
        private readonly int _minX;

        /// <summary>
        /// 최대 X 값
        /// </summary>
        private readonly int _maxX = 751;

        /// <summary>
        /// 최소 Y 값
        /// </summary>
        private readonly int _minY;

        /// <summary>
        /// 최대 Y 값
        /// </summary>
        private readonly int _maxY = 479;

        /// <summary>
        /// 최대 개수
        /// </summary>
        private readonly int _maxCount;

        /// <summary>
        /// 점들
        /// </summary>
        private List<PointF> _points = new List<PointF>();

        /// <summary>
        /// 가상의 점 개수
        /// </summary>
        private int _virtualPointsCount;

        /// <summary>
        /// 현재 인덱스
        /// </summary>
        private int _currentIndex;

        /// <summary>
        /// 다각형 유무
        /// </summary>
        private bool _isPolygon;

        /// <summary>
        /// 다각형 읽혔는가?
        /// </summary>
        private bool _isPolygonRead;
        #endregion

        #region Properties
        /// <summary>
        /// 인덱서
        /// </summary>
        /// <param name="index">인덱스</param>
        /// <returns>점</returns>
        public PointF this[int index]
        {
            get { return _points[index + _virtualPointsCount]; }
            set
            {
                if (index >= Count || index < 0)
                {
                    throw _exception;
                }

                if (value.X < _minX || value.X > _maxX || value.Y < _minY || value.Y > _maxY)
                {
                    return;
                }

                _isPolygonRead = false;

                // 가상의 점이 있으며, 첫 번째 점을 움직일 경우
                if (_virtualPointsCount > 0 && index == 0)
                {
                    // 가상의 점들을 삭제하고
                    RemoveVirtualPoints();

                    // 진짜 점을 이동하고
                    _points[0] = value;

                    // 폴리곤이 아니면
                    if (!IsPolygon)
                    {
                        // 가상의 점들 생성
                        CreateVirtualPoints();
                    }
                }
                else
                {
                    // 점을 이동하고 폴리곤인지 확인
                    _points[index + _virtualPointsCount] = value;

                    if (IsPolygon)
                    {
                        // 가상의 점들이 있다면
                        if (_virtualPointsCount > 0)
                        {
                            // 가상의 점들 삭제
                            RemoveVirtualPoints();
                        }
                    }
                    else
                    {
                        // 가상의 점들이 없다면
                        if (_virtualPointsCount == 0)
                        {
                            // 가상의 점들 생성
                            CreateVirtualPoints();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 이미지 사각형
        /// </summary>
        public Rectangle ImageRectangle { get { return _imageRectangle; } }

        /// <summary>
        /// 현재 인덱스의 점
        /// </summary>
        public PointF CurrentPoint
        {
            get { return this[_currentIndex]; }
            set { this[_currentIndex] = value; }
        }

        /// <summary>
        /// 현재 인덱스
        /// </summary>
        public int CurrentIndex
        {
            get { return _currentIndex; }
            set
            {
                if (value < Count && value >= 0)
                {
                    _currentIndex = value;
                }
            }
        }

        /// <summary>
        /// 최대 개수
        /// </summary>
        public int MaxCount { get { return _maxCount; } }

        /// <summary>
        /// 점 개수
        /// </summary>
        public int Count { get { return _points.Count - _virtualPointsCount; } }

        /// <summary>
        /// 가상의 점 개수
        /// </summary>
        private int VirtualPointsCount { get { return _virtualPointsCount; } }

        /// <summary>
        /// 폴리곤 유무
        /// </summary>
        public bool IsPolygon
        {
            get
            {
                if (_isPolygonRead)
                {
                    return _isPolygon;
                }

                _isPolygonRead = true;
                _isPolygon = false;

                if ((_points.Count - _virtualPointsCount) >= 3)
                {
                    // 직선의 기울기가 둘 이상 나오는 순간 폴리곤
                    double slope1 = double.NaN, slope2;
                    Point point1, point2;
                    point1 = ROI.CalcPixelPoint(this._points[_virtualPointsCount]);

                    for (int i = _virtualPointsCount + 1; i < this._points.Count; i++)
                    {
                        point2 = ROI.CalcPixelPoint(this._points[i]);

                        slope2 = (double)(point2.Y - point1.Y) / (point2.X - point1.X);

                        // 직선이 X축에 수직인 경우
                        if (slope2 == double.NegativeInfinity)
                        {
                            slope2 = double.PositiveInfinity;
                        }

                        if (double.IsNaN(slope1))
                        {
                            slope1 = slope2;
                        }
                        else if (!double.IsNaN(slope2) && slope1 != slope2)
                        {
                            _isPolygon = true;
                        }
                    }
                }

                return _isPolygon;
            }
        }

        /// <summary>
        /// GraphicsPath
        /// </summary>
        public GraphicsPath GraphicsPath
        {
            get
            {
                GraphicsPath graphicsPath = new GraphicsPath(FillMode.Alternate);
                graphicsPath.AddPolygon(this._points.ToArray());

                return graphicsPath;
            }
        }
        #endregion

        #region Constructor
        /// <summary>
        /// 생성자
        /// </summary>
        /// <param name="imageWidth">이미지 너비</param>
        /// <param name="imageHeight">이미지 높이</param>
        /// <param name="maxCount">최대 개수</param>
        public PolygonPointManager(int imageWidth, int imageHeight, int maxCount) :
            this(new Rectangle(0, 0, imageWidth, imageHeight), maxCount, new PointF[1] { new PointF(0, 0) })
        {
        }

        /// <summary>
        /// 생성자
        /// </summary>
        /// <param name="imageRectangle">이미지 사각형</param>
        /// <param name="maxCount">최대 개수</param>
        public PolygonPointManager(Rectangle imageRectangle, int maxCount) : this(imageRectangle, maxCount, new PointF[1] { new PointF(0, 0) })
        {
        }

        /// <summary>
        /// 생성자
        /// </summary>
        /// <param name="imageWidth">이미지 너비</param>
        /// <param name="imageHeight">이미지 높이</param>
        /// <param name="maxCount">최대 개수</param>
        /// <param name="points">점들</param>
        public PolygonPointManager(int imageWidth, int imageHeight, int maxCount, PointF[] points) :
            this(new Rectangle(0, 0, imageWidth, imageHeight), maxCount, points)
        {
        }

        /// <summary>
        /// 생성자
        /// </summary>
        /// <param name="imageRectangle">이미지 사각형</param>
        /// <param name="maxCount">최대 개수</param>
        /// <param name="points">점들</param>
        public PolygonPointManager(Rectangle imageRectangle, int maxCount, PointF[] points)
        {
            this._imageRectangle = imageRectangle;
            this._minX = imageRectangle.Left;
            this._minY = imageRectangle.Top;
            this._maxX = imageRectangle.Width - 1;
            this._maxY = imageRectangle.Height - 1;
            this._maxCount = maxCount;
            this._isPolygonRead = false;

            if (points.Length > 0 && points.Length <= this._maxCount)
            {
                this._points = points.ToList<PointF>();

                if (!this.IsPolygon)
                {
                    this.CreateVirtualPoints();
                }
            }
            else
            {
                this._points.Add(new PointF(this._minX, this._minY));
                this.CreateVirtualPoints();
            }
        }

        /// <summary>
        /// 복사 생성자
        /// </summary>
        /// <param name="polygonPointManager">폴리곤 점 관리자 객체</param>
        private PolygonPointManager(PolygonPointManager polygonPointManager)
        {
            this._imageRectangle = polygonPointManager._imageRectangle;
            this._minX = polygonPointManager._minX;
            this._minY = polygonPointManager._minY;
            this._maxX = polygonPointManager._maxX;
            this._maxY = polygonPointManager._maxY;
            this._maxCount = polygonPointManager._maxCount;

            for (int i = 0; i < polygonPointManager._points.Count; i++)
            {
                this._points.Add(polygonPointManager._points[i]);
            }

            this._virtualPointsCount = polygonPointManager._virtualPointsCount;
            this._currentIndex = polygonPointManager._currentIndex;
            this._isPolygon = polygonPointManager._isPolygon;
            this._isPolygonRead = polygonPointManager._isPolygonRead;
        }
        #endregion

        #region Methods
        /// <summary>
        /// 추가
        /// </summary>
        /// <param name="point">점</param>
        public void Add(PointF point)
        {
            if (point.X < this._minX || point.X > this._maxX || point.Y < this._minY || point.Y > this._maxY ||
                this.Count == this._maxCount)
            {
                return;
            }

            this._isPolygonRead = false;
            this._points.Add(point);
            this[this.Count - 1] = point;
            this._currentIndex = this.Count - 1;
        }

        /// <summary>
        /// 삽입
        /// </summary>
        /// <param name="index">인덱스</param>
        /// <param name="point">점</param>
        public void Insert(int index, PointF point)
        {
            if (index > this.Count || index < 0)
            {
                throw _exception;
            }

            if (point.X < this._minX || point.X > this._maxX || point.Y < this._minY || point.Y > this._maxY ||
                this.Count == this._maxCount)
            {
                return;
            }

            this._isPolygonRead = false;

            if (index == this.Count)
            {
                this.Add(point);
            }
            else
            {
                this._points.Insert(index + this._virtualPointsCount, this[index]);
                this[index] = point;
            }

            this._currentIndex = index;
        }

        /// <summary>
        /// 삭제
        /// </summary>
        /// <param name="index">인덱스</param>
        public void RemoveAt(int index)
        {
            if (index >= this.Count || index < 0)
            {
                throw this._exception;
            }

            this._isPolygonRead = false;

            // 첫 번째 인덱스라면
            if (index == 0)
            {
                // 개수가 하나라면
                if (this.Count == 1)
                {
                    // 1개는 최소 개수이므로 리턴
                    return;
                }

                // 가상의 점이 있으면
                if (this._virtualPointsCount > 0)
                {
                    // 가상의 점들을 삭제
                    this.RemoveVirtualPoints();

                    // 점들을 먼저 제거하고 가상의 점들을 생성 => 다각형인지 비교를 제대로 하기 위함.
                    this._points.RemoveAt(0);
                    this.CreateVirtualPoints();
                }
                else
                {
                    // 점을 제거하고 다각형이 아니면
                    this._points.RemoveAt(0);

                    if (!this.IsPolygon && this._virtualPointsCount == 0)
                    {
                        // 가상의 점 생성
                        this.CreateVirtualPoints();
                    }
                }
            }
            else
            {
                // 점을 제거하고 다각형이 아니면
                this._points.RemoveAt(index + this._virtualPointsCount);

                if (!this.IsPolygon && this._virtualPointsCount == 0)
                {
                    // 가상의 점 생성
                    this.CreateVirtualPoints();
                }
            }

            // 만약 현재 점이었다면 이전 점으로 이동
            this._currentIndex = index == this.Count ? index - 1 : index;
        }

        /// <summary>
        /// 점 위치
        /// </summary>
        /// <param name="point">점</param>
        /// <returns>위치</returns>
        public int IndexOf(PointF point)
        {
            for (int i = this._virtualPointsCount; i < this._points.Count; i++)
            {
                if (point == this._points[i])
                {
                    return i - this._virtualPointsCount;
                }
            }

            return -1;
        }

        /// <summary>
        /// GraphicsPath 기반으로 폴리곤 변환
        /// </summary>
        /// <param name="offsetX">X 이동값</param>
        /// <param name="offsetY">Y 이동값</param>
        /// <param name="angle">각도</param>
        /// <param name="rotateCenter">중심점</param>
        public void Transform(float offsetX, float offsetY, float angle, PointF rotateCenter)
        {
            GraphicsPath graphicsPath = this.GraphicsPath;
            Matrix matrix = new Matrix();

            matrix.Translate(offsetX, offsetY);

            if (angle != 0)
            {
                matrix.RotateAt(angle, rotateCenter);
            }

            graphicsPath.Transform(matrix);
            this._points = graphicsPath.PathPoints.ToList<PointF>();
            this._isPolygonRead = false;
        }

        /// <summary>
        /// 복제
        /// </summary>
        /// <returns>폴리곤 점 관리자 객체 복제 객체</returns>
        public object Clone()
        {
            return new PolygonPointManager(this);
        }

        /// <summary>
        /// 가상의 점 생성
        /// </summary>
        private void CreateVirtualPoints()
        {
            float dx = this._points[0].X < this._maxX ? 1 : -1;
            float dy = this._points[0].Y < this._maxY ? 1 : -1;

            this._points.Insert(0, new PointF(this._points[0].X, this._points[0].Y + dy));
            this._points.Insert(0, new PointF(this._points[0].X + dx, this._points[0].Y));
            this._points.Insert(0, new PointF(this._points[0].X, this._points[2].Y));
            this._virtualPointsCount = 3;
        }

        /// <summary>
        /// 가상의 점 삭제
        /// </summary>
        private void RemoveVirtualPoints()
        {
            this._points.RemoveRange(0, this._virtualPointsCount);
            this._virtualPointsCount = 0;
        }

        /// <summary>
        /// 픽셀 중복 확인
        /// </summary>
        /// <param name="index">현재 인덱스</param>
        /// <returns>중복 유무</returns>
        public bool CheckPixelRedundancy(int index)
        {
            Point point = ROI.CalcPixelPoint(this[index]);
            int count = 0;

            for (int i = this._virtualPointsCount; i < this._points.Count; i++)
            {
                if (ROI.CalcPixelPoint(this._points[i]) == point)
                {
                    count++;
                }
            }

            return count > 1;
        }

        /// <summary>
        /// 대체 점 탐색
        /// </summary>
        /// <param name="index">현재 인덱스</param>
        /// <returns>대체 대상 여부</returns>
        public bool AlternatePoint(int index)
        {
            Point point = ROI.CalcPixelPoint(this[index]);
            int count = 0,
                width = 1,
                direction = 1;

            while (count < this._maxCount)
            {
                int end = point.X + width;
                do
                {
                    point.X += direction;

                    if (point.X >= this._minX && point.X <= this._maxX && point.Y >= this._minY && point.Y <= this._maxY)
                    {
                        count++;
                        this[index] = point;

                        if (!this.CheckPixelRedundancy(index) && this.IsPolygon)
                        {
                            return true;
                        }
                    }
                }
                while (point.X != end);

                end = point.Y + width;
                do
                {
                    point.Y += direction;

                    if (point.X >= this._minX && point.X <= this._maxX && point.Y >= this._minY && point.Y <= this._maxY)
                    {
                        count++;
                        this[index] = point;

                        if (!this.CheckPixelRedundancy(index) && this.IsPolygon)
                        {
                            return true;
                        }
                    }
                }
                while (point.Y != end);

                direction *= -1;
                width = -width + direction;
            }

            return false;
        }
        #endregion
    }
}
