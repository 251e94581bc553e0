using System;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace ImageLib.Functions
{
    using Matrix = System.Drawing.Drawing2D.Matrix;

    /// <summary>
    /// 그래픽 Scaler 클래스
    /// </summary>
    public class GraphicsScaler
    {
        #region Properties
        /// <summary>
        /// 그래픽 객체
        /// </summary>
        public Graphics Graphics { get; private set; }

        /// <summary>
        /// Scale 값
        /// </summary>
        public float ScaleFactor { get; private set; }

        /// <summary>
        /// 보간 모드
        /// </summary>
        public InterpolationMode InterpolationMode { get { return this.Graphics.InterpolationMode; } set { this.Graphics.InterpolationMode = value; } }

        /// <summary>
        /// 스무딩 모드
        /// </summary>
        public SmoothingMode SmoothingMode { get { return this.Graphics.SmoothingMode; } set { this.Graphics.SmoothingMode = value; } }

        /// <summary>
        /// 픽셀 오프셋 모드
        /// </summary>
        public PixelOffsetMode PixelOffsetMode { get { return this.Graphics.PixelOffsetMode; } set { this.Graphics.PixelOffsetMode = value; } }
        #endregion

        #region Constructor
        /// <summary>
        /// 생성자
        /// </summary>
        /// <param name="graphics">그래픽</param>
        /// <param name="scaleFactor">Scale 값</param>
        public GraphicsScaler(Graphics graphics, float scaleFactor)
        {
            this.Graphics = graphics;
            this.ScaleFactor = scaleFactor;
        }
        #endregion

        #region Graphics Members
        /// <summary>
        /// 호를 그림.
        /// </summary>
        /// <param name="pen">펜</param>
        /// <param name="rect">사각형</param>
        /// <param name="startAngle">시작각</param>
        /// <param name="sweepAngle">각도</param>
        public void DrawArc(Pen pen, RectangleF rect, float startAngle, float sweepAngle)
        {
            this.Graphics.DrawArc(pen, this.scaleRectangle(rect), startAngle, sweepAngle);
        }

        /// <summary>
        /// 원을 그림.
        /// </summary>
        /// <param name="pen">펜</param>
        /// <param name="rect">사각형</param>
        public void DrawEllipse(Pen pen, Rectangle rect)
        {
            this.Graphics.DrawEllipse(pen, this.scaleRectangle(rect));
        }

        /// <summary>
        /// 원을 그림.
        /// </summary>
        /// <param name="pen">펜</param>
        /// <param name="rect">사각형</param>
        public void DrawEllipse(Pen pen, RectangleF rect)
        {
            this.Graphics.DrawEllipse(pen, this.scaleRectangle(rect));
        }

        /// <summary>
        /// 이미지를 그림
        /// </summary>
        /// <param name="image">이미지</param>
        /// <param name="destRect">Device 사각형</param>
        /// <param name="srcRect">Image 사각형</param>
        /// <param name="srcUnit">Image의 그래픽적인 단위</param>
        public void DrawImage(Image image, Rectangle destRect, Rectangle srcRect, GraphicsUnit srcUnit)
        {
            this.Graphics.DrawImage(image, this.scaleRectangle(destRect), srcRect, srcUnit);
        }

        /// <summary>
        /// 이미지를 그림
        /// </summary>
        /// <param name="image">이미지</param>
        /// <param name="destRect">Device 사각형</param>
        /// <param name="srcRect">Image 사각형</param>
        /// <param name="srcUnit">Image의 그래픽적인 단위</param>
        public void DrawImage(Image image, RectangleF destRect, RectangleF srcRect, GraphicsUnit srcUnit)
        {
            this.Graphics.DrawImage(image, this.scaleRectangle(destRect), srcRect, srcUnit);
        }

        /// <summary>
        /// 선을 그림
        /// </summary>
        /// <param name="pen">펜</param>
        /// <param name="pt1">시작점</param>
        /// <param name="pt2">끝점</param>
        public void DrawLine(Pen pen, PointF pt1, PointF pt2)
        {
            try
            {
                this.Graphics.DrawLine(pen, this.scalePoint(pt1), this.scalePoint(pt2));
            }
            catch
            {
            }
        }

        /// <summary>
        /// 연속된 선을 그림
        /// </summary>
        /// <param name="pen">펜</param>
        /// <param name="points">점들</param>
        public void DrawLines(Pen pen, PointF[] points)
        {
            this.Graphics.DrawLines(pen, this.scalePointArray(points));
        }

        /// <summary>
        /// 경로를 그림
        /// </summary>
        /// <param name="pen">펜</param>
        /// <param name="path">경로</param>
        public void DrawPath(Pen pen, GraphicsPath path)
        {
            this.Graphics.DrawPath(pen, this.scaleGraphicsPath(path));
        }

        /// <summary>
        /// 다각형을 그림
        /// </summary>
        /// <param name="pen">펜</param>
        /// <param name="points">점들</param>
        public void DrawPolygon(Pen pen, PointF[] points)
        {
            this.Graphics.DrawPolygon(pen, this.scalePointArray(points));
        }

        /// <summary>
        /// 사각형을 그림
        /// </summary>
        /// <param name="pen">펜</param>
        /// <param name="rect">사각형</param>
        public void DrawRectangle(Pen pen, Rectangle rect)
        {
            this.Graphics.DrawRectangle(pen, this.scaleRectangle(rect));
        }

        /// <summary>
        /// 사각형을 그림
        /// </summary>
        /// <param name="pen">펜</param>
        /// <param name="x">X축</param>
        /// <param name="y">Y축</param>
        /// <param name="width">너비</param>
        /// <param name="height">높이</param>
        public void DrawRectangle(Pen pen, float x, float y, float width, float height)
        {
            this.Graphics.DrawRectangle(pen, x * this.ScaleFactor, y * this.ScaleFactor, width * this.ScaleFactor, height * this.ScaleFactor);
        }

        /// <summary>
        /// 문구를 그림
        /// </summary>
        /// <param name="s">문자열</param>
        /// <param name="font">폰트</param>
        /// <param name="brush">브러시</param>
        /// <param name="x">X축</param>
        /// <param name="y">Y축</param>
        public void DrawString(string s, Font font, Brush brush, float x, float y)
        {
            this.Graphics.DrawString(s, font, brush, x * this.ScaleFactor, y * this.ScaleFactor);
        }

        /// <summary>
        /// 문구를 그림
        /// </summary>
        /// <param name="s">문자열</param>
        /// <param name="font">폰트</param>
        /// <param name="brush">브러시</param>
        /// <param name="layoutRectangle">문자열의 배치</param>
        public void DrawString(string s, Font font, Brush brush, RectangleF layoutRectangle)
        {
            this.Graphics.DrawString(s, font, brush, this.scaleRectangle(layoutRectangle));
        }

        /// <summary>
        /// 문구를 그림
        /// </summary>
        /// <param name="s">문자열</param>
        /// <param name="font">폰트</param>
        /// <param name="brush">브러시</param>
        /// <param name="x">X축</param>
        /// <param name="y">Y축</param>
        /// <param name="format">테두리 포멧</param>
        public void DrawString(string s, Font font, Brush brush, float x, float y, StringFormat format)
        {
            this.Graphics.DrawString(s, font, brush, x * this.ScaleFactor, y * this.ScaleFactor, format);
        }

        /// <summary>
        /// 원을 그림
        /// </summary>
        /// <param name="brush">브러시</param>
        /// <param name="rect">사각형</param>
        public void FillEllipse(Brush brush, RectangleF rect)
        {
            this.Graphics.FillEllipse(brush, this.scaleRectangle(rect));
        }

        /// <summary>
        /// 경로를 그림
        /// </summary>
        /// <param name="brush">브러시</param>
        /// <param name="path">경로</param>
        public void FillPath(Brush brush, GraphicsPath path)
        {
            this.Graphics.FillPath(brush, this.scaleGraphicsPath(path));
        }

        /// <summary>
        /// 다각형을 그림
        /// </summary>
        /// <param name="brush">브러시</param>
        /// <param name="points">점들</param>
        public void FillPolygon(Brush brush, Point[] points)
        {
            this.Graphics.FillPolygon(brush, this.scalePointArray(points));
        }

        /// <summary>
        /// 사각형을 그림
        /// </summary>
        /// <param name="brush">브러시</param>
        /// <param name="rect">사각형</param>
        public void FillRectangle(Brush brush, RectangleF rect)
        {
            this.Graphics.FillRectangle(brush, this.scaleRectangle(rect));
        }
        #endregion

        #region Scale Members
        /// <summary>
        /// Rectangle Scale
        /// </summary>
        /// <param name="rect">사각형</param>
        /// <returns>Scale의 사각형</returns>
        public Rectangle scaleRectangle(Rectangle rect)
        {
            return new Rectangle((int)(rect.X * this.ScaleFactor), (int)(rect.Y * this.ScaleFactor), (int)(rect.Width * this.ScaleFactor), (int)(rect.Height * this.ScaleFactor));
        }

        /// <summary>
        /// RectangleF Scale
        /// </summary>
        /// <param name="rect">사각형</param>
        /// <returns>Scale의 사각형</returns>
        public RectangleF scaleRectangle(RectangleF rect)
        {
            return new RectangleF(rect.X * this.ScaleFactor, rect.Y * this.ScaleFactor, rect.Width * this.ScaleFactor, rect.Height * this.ScaleFactor);
        }

        /// <summary>
        /// Center Position을 포함한 RECTANGLE Scale
        /// (사각형 기준 그리기 함수)
        /// </summary>
        /// <param name="rect">사각형</param>
        /// <returns>조정된 사각형</returns>
        public Rectangle scaleRectangleCenterPosition(Rectangle rect)
        {
            int offsetX = rect.Width / 2;
            int offsetY = rect.Height / 2;
            int centerX = rect.X + offsetX;
            int centerY = rect.Y + offsetY;
            int x = (int)Math.Round(centerX * this.ScaleFactor, MidpointRounding.AwayFromZero);
            int y = (int)Math.Round(centerY * this.ScaleFactor, MidpointRounding.AwayFromZero);

            return new Rectangle(x - offsetX, y - offsetY, rect.Width, rect.Height);
        }

        /// <summary>
        /// Center Position을 포함한 RECTANGLE Scale
        /// (사각형 기준 그리기 함수)
        /// </summary>
        /// <param name="rect">사각형</param>
        /// <returns>조정된 사각형</returns>
        public RectangleF scaleRectangleCenterPosition(RectangleF rect)
        {
            int offsetX = (int)Math.Round(rect.Width, MidpointRounding.AwayFromZero) / 2;
            int offsetY = (int)Math.Round(rect.Height, MidpointRounding.AwayFromZero) / 2;
            int centerX = (int)Math.Round(rect.X, MidpointRounding.AwayFromZero) + offsetX;
            int centerY = (int)Math.Round(rect.Y, MidpointRounding.AwayFromZero) + offsetY;

            return new RectangleF(centerX * this.ScaleFactor - offsetX, centerY * this.ScaleFactor - offsetY, rect.Width, rect.Height);
        }

        /// <summary>
        /// Point Scale
        /// </summary>
        /// <param name="pt">점</param>
        /// <returns>Scale의 점</returns>
        public Point scalePoint(Point pt)
        {
            return new Point((int)(pt.X * this.ScaleFactor), (int)(pt.Y * this.ScaleFactor));
        }

        /// <summary>
        /// PointF Scale
        /// </summary>
        /// <param name="pt">점</param>
        /// <returns>Scale의 점</returns>
        public PointF scalePoint(PointF pt)
        {
            return new PointF(pt.X * this.ScaleFactor, pt.Y * this.ScaleFactor);
        }

        /// <summary>
        /// Point[] Scale
        /// </summary>
        /// <param name="points">점들</param>
        /// <returns>Scale의 점들</returns>
        public Point[] scalePointArray(Point[] points)
        {
            Point[] array = new Point[points.Length];

            for (int i = 0; i < points.Length; i++)
            {
                array[i] = this.scalePoint(points[i]);
            }

            return array;
        }

        /// <summary>
        /// PointF[] Scale
        /// </summary>
        /// <param name="points">점들</param>
        /// <returns>Scale의 점들</returns>
        public PointF[] scalePointArray(PointF[] points)
        {
            PointF[] array = new PointF[points.Length];

            for (int i = 0; i < points.Length; i++)
            {
                array[i] = this.scalePoint(points[i]);
            }

            return array;
        }

        /// <summary>
        /// 경로에 대한 Scale
        /// </summary>
        /// <param name="path">경로</param>
        /// <returns>조정된 경로</returns>
        public GraphicsPath scaleGraphicsPath(GraphicsPath path)
        {
            // 전송 매트릭스를 생성
            Matrix tx = new Matrix();
            tx.Scale(this.ScaleFactor, this.ScaleFactor);

            // 경로의 사본을 생성하고 변환
            GraphicsPath newPath = (GraphicsPath)path.Clone();
            newPath.Transform(tx);

            return newPath;
        }

        /// <summary>
        /// x축과 y축을 이미지 픽셀을 당 1픽셀 단위로 이동
        /// </summary>
        /// <param name="dx">X축 방향으로 이동할 값</param>
        /// <param name="dy">Y축 방향으로 이동할 값</param>
        public void TranslateTransform(float dx, float dy)
        {
            this.Graphics.TranslateTransform(dx, dy);
        }
        #endregion
    }
}
