/*
 * Keeps a circle as a pixel center and integer radius, stored as a four-corner bounding square
 * whose setter clamps the corners to the image and refreshes the center and the edge cap.
 * MouseDown starts a modification and, before creation, places the center. MouseMove then grows a
 * preview ellipse or, once the circle exists, moves or resizes it by the part hovered at press
 * time. MouseUp commits or discards the preview. UpdateDrawings draws the ellipse at the aligned
 * center, which SetAlignment shifts and rotates around a matched point, and TypeConvertTo turns
 * the square into a rectangle region or a twelve-point polygon.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace ImageLib.Functions.ROI
{
    using Matrix = System.Drawing.Drawing2D.Matrix;

    /// <summary>
    /// 원형 관심영역
    /// </summary>
    public class CircleROI : SingleROI, ITypeConvertableArealROI
    {
        /// <summary>
        /// Smallest value MinimumRadius accepts; the setter raises anything lower to this.
        /// </summary>
        public static readonly int RadiusMinLimit = 2;

        //---------------------------------------------------------------
        // Fields
        //---------------------------------------------------------------
        private int _minimumRadius;
        /// <summary>
        /// Upper radius limit. The constructor sets it to half of the image's shorter side minus
        /// one pixel, e.g. a 640x480 image gives (480-1)/2 = 239.
        /// </summary>
        private int _maximumRadius;
        /// <summary>
        /// Largest radius that keeps the circle inside the pixel bounds from the current center.
        /// UpdateRadiusDragMax recomputes it whenever OriginalGP is set and during creation drags.
        /// </summary>
        private int _radiusDragMax;

        /// <summary>
        /// Circle center in unscaled pixel coordinates, before any alignment.
        /// </summary>
        private Point _center;
        private int _radius;
        /// <summary>
        /// Center after SetAlignment applies offset and rotation; UpdateDrawings draws from this
        /// value, not from _center.
        /// </summary>
        private Point _alignedPixelPointsCenter;


        //---------------------------------------------------------------
        // Properties
        //---------------------------------------------------------------
        #region Base Class의 Property Override
        public override ROI_TYPE Type { get { return ROI_TYPE.CIRCLE; } }

        public override ROI_Mode Mode
        {
            get { return base.Mode; }
            set
            {
                if (Mode != value)
                {
                    // Leaving Edit first ends any unfinished drag, so an uncreated preview is
                    // cleared before the mode changes.
                    if (value == ROI_Mode.View) TerminateModification();
                    base.Mode = value;
                }
            }
        }

        protected override GraphicsPathWrp OriginalGP
        {
            get { return base.OriginalGP; }
            set
            {
                // A null or empty path resets center, radius and drag cap, so the region reads as
                // empty.
                if (value == null || value.PointCount == 0)
                {
                    InitializeROIDataFields();
                }
                else
                {
                    // Corners are clamped to the pixel bounds before the center is read from them.
                    value.LimitOutsidePoints(PixelMinX, PixelMaxX, PixelMinY, PixelMaxY);

                    PointF[] points = value.PathPoints;
                    // Center is the midpoint of corners 0 and 1 in x and of corners 0 and 3 in y,
                    // so the path must be a square ordered top-left, top-right, bottom-right,
                    // bottom-left, as every path built here is. For example, corners
                    // (10,10),(30,10),(30,30),(10,30) give (20,20); coordinates are truncated to
                    // int before averaging.
                    _center = new Point(((int)points[0].X + (int)points[1].X) / 2,
                                        ((int)points[0].Y + (int)points[3].Y) / 2);
                    // The drag cap depends on the new center, so it is refreshed on every path
                    // change.
                    UpdateRadiusDragMax();
                }

                base.OriginalGP = value;
            }
        }
        #endregion


        public Point AlignedPixelPointsCenter { get { return _alignedPixelPointsCenter; } }

        public Point Center
        {
            get { return _center; }
            // Setting the center is a translation by the difference from the current center rather
            // than a direct field write.
            set { Translate((value.X - _center.X), (value.Y - _center.Y)); }
        }

        public int Radius
        {
            get { return _radius; }
            set
            {
                // 관심영역이 비어있거나 생성된 상태가 아니거나 읽기전용 상태이면 리턴
                if (IsEmpty || Created == false || Mode != ROI_Mode.Edit) return;

                // Clamps in order: maximum, edge cap, then minimum, so the minimum wins when a cap
                // is below it. With maximum 239, edge cap 15 and minimum 2, a request of 50
                // becomes 15.
                if (value > _maximumRadius) value = _maximumRadius;
                if (value > _radiusDragMax) value = _radiusDragMax;
                if (value < _minimumRadius) value = _minimumRadius;
                
                if (_radius != value)
                {
                    _radius = value;
                    // The stored path is the bounding square, not an ellipse; the ellipse exists
                    // only in UpdateDrawings and the creation preview.
                    GraphicsPath gp = new GraphicsPath(FillMode.Winding);
                    gp.AddRectangle(new RectangleF((_center.X - _radius), (_center.Y - _radius), _radius * 2, _radius * 2));
                    this.OriginalGP = new GraphicsPathWrp(gp);
                    // Hover is rechecked because the outline under the cursor has moved.
                    HoverTest(MouseLocation);
                }
            }
        }

        public int MinimumRadius
        {
            get { return _minimumRadius; }
            set
            {
                // 읽기 전용 상태이면 리턴
                if (Mode != ROI_Mode.Edit) return;

                // Lower bound is RadiusMinLimit and upper bound is the current maximum, so the
                // minimum never exceeds the maximum.
                if (value < RadiusMinLimit) value = RadiusMinLimit;
                if (value > _maximumRadius) value = _maximumRadius;

                if (value != _minimumRadius)
                {
                    _minimumRadius = value;

                    // 이미 생성이 되어있는 상태면 반지름의 길이를 다시 조절
                    if (Created && _minimumRadius > _radius)
                    {
                        // Grows the existing circle about the same center to the new minimum and
                        // rebuilds its square path.
                        _radius = _minimumRadius;
                        GraphicsPath gp = new GraphicsPath(FillMode.Winding);
                        gp.AddRectangle(new RectangleF((_center.X - _radius), (_center.Y - _radius), _radius * 2, _radius * 2));
                        this.OriginalGP = new GraphicsPathWrp(gp);
                    }
                }
            }
        }

        public int MaximumRadius
        {
            get { return _maximumRadius; }
            set
            {
                // 읽기 전용 상태이면 리턴
                if (Mode != ROI_Mode.Edit) return;

                // The maximum cannot fall below the current minimum.
                if (value < _minimumRadius) value = _minimumRadius;

                if (value != _maximumRadius)
                {
                    _maximumRadius = value;

                    // 이미 생성이 되어있는 상태면 반지름의 길이를 다시 조절
                    if (Created && _maximumRadius < _radius)
                    {
                        // Shrinks the existing circle about its center to the new maximum and
                        // rebuilds its square path.
                        _radius = _maximumRadius;
                        GraphicsPath gp = new GraphicsPath(FillMode.Winding);
                        gp.AddRectangle(new RectangleF((_center.X - _radius), (_center.Y - _radius), _radius * 2, _radius * 2));
                        this.OriginalGP = new GraphicsPathWrp(gp);
                    }
                }
            }
        }

        //---------------------------------------------------------------
        // Constructors
        //---------------------------------------------------------------
        public CircleROI(int imageWidth, int imageHeight)
            : this(new Rectangle(0, 0, imageWidth, imageHeight), null) { }
        public CircleROI(int imageWidth, int imageHeight, PointF[] originalData)
            : this(new Rectangle(0, 0, imageWidth, imageHeight), originalData) { }
        public CircleROI(int imageWidth, int imageHeight, Point center, int radius)
            : this(new Rectangle(0, 0, imageWidth, imageHeight), center, radius) { }
        public CircleROI(Rectangle imageRectangle) : this(imageRectangle, null) { }
        /// <summary>
        /// Center and radius become the four square corners in the order the OriginalGP setter
        /// expects. Center (50,40) with radius 10 gives (40,30),(60,30),(60,50),(40,50).
        /// </summary>
        public CircleROI(Rectangle imageRectangle, Point center, int radius)
            : this(imageRectangle, new PointF[]
			{
				new Point(center.X - radius, center.Y - radius), new Point(center.X + radius, center.Y - radius),
					new Point(center.X + radius, center.Y + radius), new Point(center.X - radius, center.Y + radius)
			})
        { }
        public CircleROI(Rectangle imageRectangle, PointF[] originalData)
            : base(imageRectangle)
        {
            // Images narrower or shorter than five pixels return at once, leaving limits at zero
            // and no path assigned.
            if (imageRectangle.Width < 5 || imageRectangle.Height < 5) return;

            _minimumRadius = RadiusMinLimit;
            // 절대적으로 최대 반지름의 길이는 이미지 범위를 넘을 수 없음
            if (ImageRectangle.Width < ImageRectangle.Height)
                _maximumRadius = (ImageRectangle.Width - 1) / 2;
            else
                _maximumRadius = (ImageRectangle.Height - 1) / 2;

            InitializeROIDataFields();

            // Accepts only four points that, rounded to pixels, form an axis-aligned box inside
            // the pixel bounds. The box must be at least 2*minimum+1 wide and high and no larger
            // than the image.
            if (originalData != null && originalData.Length == 4)
            {
                Point[] pixelPoints = ROI.CalcPixelPoints(originalData);
                Rectangle boundRectangle = CalcPixelPointsBound(pixelPoints);
                // 너무 작거나 너무큰 원일 경우 생성하지 않음
                if (boundRectangle.Left >= PixelMinX && boundRectangle.Top >= PixelMinY &&
                    (boundRectangle.Right - 1) <= PixelMaxX && (boundRectangle.Bottom - 1) <= PixelMaxY &&
                    boundRectangle.Width >= _minimumRadius * 2 + 1 && boundRectangle.Width <= ImageRectangle.Width &&
                    boundRectangle.Height >= _minimumRadius * 2 + 1 && boundRectangle.Height <= ImageRectangle.Height &&
                    pixelPoints[0].X == pixelPoints[3].X && pixelPoints[0].Y == pixelPoints[1].Y &&
                    pixelPoints[2].X == pixelPoints[1].X && pixelPoints[2].Y == pixelPoints[3].Y)
                {
                    // Width comes from corners 0 to 1 and height from corners 0 to 2. Only a
                    // square is accepted, with radius half its width, e.g. x values 40 and 60 give
                    // width 20 and radius 10.
                    Point point1 = ROI.CalcPixelPoint(originalData[0]);
                    Point point2 = ROI.CalcPixelPoint(originalData[1]);
                    Point point3 = ROI.CalcPixelPoint(originalData[2]);
                    int width = point2.X - point1.X;
                    int height = point3.Y - point1.Y;
                    if (width == height)
                    {
                        _radius = width / 2;

                        // The radius must also lie between the limits, otherwise the data is
                        // rejected.
                        if (_radius >= _minimumRadius && _radius <= _maximumRadius)
                        {
                            GraphicsPath gp = new GraphicsPath(FillMode.Winding);
                            gp.AddPolygon(originalData);

                            // Created is set first, then the path, whose setter derives the center
                            // and edge cap from the corners.
                            this.Created = true;
                            this.OriginalGP = new GraphicsPathWrp(gp);
                            return;
                        }
                    }
                }
            }

            // Every rejected input ends here as an empty, uncreated circle.
            _radius = 0;
            this.Created = false;
            this.OriginalGP = new GraphicsPathWrp(FillMode.Winding);
        }

        /// <summary>
        /// Copy constructor behind Clone; copies the circle's own limits, center, radius and
        /// aligned center after the base copy.
        /// </summary>
        private CircleROI(CircleROI circleROI) : base(circleROI)
        {
            _minimumRadius = circleROI._minimumRadius;
            _maximumRadius = circleROI._maximumRadius;
            _radiusDragMax = circleROI._radiusDragMax;
            _center = circleROI._center;
            _radius = circleROI._radius;
            _alignedPixelPointsCenter = circleROI._alignedPixelPointsCenter;
        }


        //---------------------------------------------------------------
        // Methods
        //---------------------------------------------------------------
        private void InitializeROIDataFields()
        {
            // The drag cap goes back to the full maximum, and center, radius and aligned center go
            // to zero.
            _radiusDragMax = _maximumRadius;
            _center = new Point();
            _radius = 0;
            _alignedPixelPointsCenter = new Point();
        }

        public override System.Object Clone()
        {
            return new CircleROI(this);
        }

        #region 마우스 관련
        public override void Draw(Graphics graphics, bool passFail)
        {
            if (!Visible) return;

            // The color depends on brightness, the pass/fail flag and whether the circle exists.
            CurrentColor = CalcColor(Bright, passFail, Created);

            using (Pen pen = new Pen(CurrentColor, (Bold) ? 5 : 2))
            using (Pen edgePen = new Pen(Color.Black, (Bold) ? 6.5f : 3.5f))
            {
                if (Created == false)
                {
                    // Before creation the preview path may be empty, so it is checked. After
                    // creation it is drawn without that check, together with the caption.
                    if (DrawingGP != null && DrawingGP.PointCount > 0)
                    {
                        // The wider black pen goes first, so the colored pen on top gets a dark
                        // border.
                        DrawingGP.DrawPath(graphics, edgePen);
                        DrawingGP.DrawPath(graphics, pen);
                    }
                }
                else
                {
                    DrawingGP.DrawPath(graphics, edgePen);
                    DrawingGP.DrawPath(graphics, pen);
                    Caption.Color = CurrentColor;
                    Caption.Draw(graphics);
                }
            }
        }
        #endregion


        #region 이벤트 핸들러
        public override void MouseDown(MouseButtons mouseButton, Point mouseLocation)
        {
            this.MouseLocation = mouseLocation;
            if (Mode != ROI_Mode.Edit || !Visible || !MouseEnter || mouseButton == MouseButtons.None) return;

            if (mouseButton == MouseButtons.Left)
            {
                // Starts the modification that MouseMove needs before any drag takes effect.
                ModificationStart();
                // 아직 원이 생성되기 전이면 원의 중심을 마우스 좌표로 옮김
                if (Created == false) _center = CalcUnscaledPoint(mouseLocation);
            }
        }

        public override void MouseUp(MouseButtons mouseButton, Point mouseLocation)
        {
            this.MouseLocation = mouseLocation;
            if (Mode != ROI_Mode.Edit || !Visible || !MouseEnter) return;

            if (mouseButton == MouseButtons.Left)
            {
                if (Created == false)
                {
                    // A preview smaller than the minimum radius is discarded. A large enough one
                    // is committed as its bounding square, with hover set to the outline so the
                    // next drag resizes.
                    if (_radius >= _minimumRadius)
                    {
                        // 원의 그림을 생성하고 그림을 그림
                        GraphicsPath gp = new GraphicsPath(FillMode.Winding);
                        gp.AddRectangle(new RectangleF((_center.X - _radius), (_center.Y - _radius), _radius * 2, _radius * 2));

                        HoverInfo = new HoverInfo(ROI_Hover.Circle_Line, true, CalcUnscaledPoint(MouseLocation), SizeF.Empty);
                        Created = true;
                        OriginalGP = new GraphicsPathWrp(gp);
                    }
                    else
                    {
                        InitializeROIDataFields();
                        DrawingGP = new GraphicsPathWrp(FillMode.Winding);
                    }
                }

                // Ends the modification in both cases, so later moves do not drag until the next
                // MouseDown.
                ModificationEnd();
            }
        }

        public override void MouseMove(MouseButtons mouseButton, Point mouseLocation)
        {
            this.MouseLocation = mouseLocation;
            // Any move marks the pointer as inside, which MouseDown and MouseUp require.
            this.MouseEnter = true;
            if (!Visible) return;

            if (Mode != ROI_Mode.Edit || mouseButton == MouseButtons.None)
            {
                // With no button, or outside Edit, moves only update the hover state.
                HoverTest(MouseLocation);
            }
            else if (mouseButton == MouseButtons.Left)
            {
                // Drags count only after MouseDown has started a modification.
                if (!Modifying) return;

                Point destPoint = CalcUnscaledPoint(MouseLocation);

                // 아직 원이 생성되기 전이면 원의 크기를 조절
                if (Created == false)
                {
                    // During creation the pointer is clamped to the pixel bounds before it is
                    // measured.
                    if (destPoint.X < PixelMinX) destPoint.X = PixelMinX;
                    else if (destPoint.X > PixelMaxX) destPoint.X = PixelMaxX;
                    if (destPoint.Y < PixelMinY) destPoint.Y = PixelMinY;
                    else if (destPoint.Y > PixelMaxY) destPoint.Y = PixelMaxY;

                    // The cap is computed from the center placed at MouseDown; a center on an
                    // image edge gives zero and no preview.
                    UpdateRadiusDragMax();

                    if (_radiusDragMax < 1) return;

                    // Radius is the horizontal distance to the center only, then capped by the
                    // maximum and the edge cap. Center (100,80) and pointer (130,200) give 30. It
                    // may stay below the minimum, which MouseUp rejects.
                    _radius = destPoint.X - _center.X;
                    if (_radius < 0) _radius *= -1;
                    if (_radius > _maximumRadius) _radius = _maximumRadius;
                    if (_radius > _radiusDragMax) _radius = _radiusDragMax;

                    GraphicsPath gp = new GraphicsPath(FillMode.Winding);
                    // The preview is a true ellipse, scaled by Scale and shifted by ScaleHalf like
                    // the one in UpdateDrawings.
                    gp.AddEllipse(new RectangleF((_center.X - _radius), (_center.Y - _radius), _radius * 2, _radius * 2));

                    Matrix matrix = new Matrix();
                    matrix.Scale(Scale, Scale);
                    matrix.Translate(ScaleHalf, ScaleHalf, MatrixOrder.Append);
                    gp.Transform(matrix);

                    DrawingGP = new GraphicsPathWrp(gp);
                }
                else 
                {
                    // After creation, the hover part found before the press decides between moving
                    // and resizing.
                    Drag(destPoint);
                }
            }
        }

        public override void MouseClick(MouseButtons mouseButton, Point mouseLocation)
        {
            this.MouseLocation = mouseLocation;
        }

        public override void MouseDoubleClick(MouseButtons mouseButton, Point mouseLocation)
        {
            this.MouseLocation = mouseLocation;
        }

        public override void MouseLeave(Point mouseLocation)
        {
            if (MouseEnter)
            {
                MouseEnter = false;
                HoverInfo = new HoverInfo(ROI_Hover.None, false, CalcUnscaledPoint(mouseLocation), SizeF.Empty);
                // Leaving while dragging ends the modification and drops an uncreated preview.
                TerminateModification();
            }
        }
        #endregion


        protected override void HoverTest(Point mouseLocation)
        {
            Point destPoint = CalcUnscaledPoint(mouseLocation);
            if (IsEmpty || !Visible || !ImageRectangle.Contains(destPoint) || !MouseEnter)
            {
                HoverInfo = new HoverInfo(ROI_Hover.None, false, destPoint, SizeF.Empty);
                return;
            }

            // Hit tests use the display path with the raw mouse location, while the stored point
            // is unscaled. The outline is tested before the inside, so a point on the border
            // resizes instead of moving.
            if (DrawingGP.IsOutlineVisible(mouseLocation, LineTestPen))
            {
                HoverInfo = new HoverInfo(ROI_Hover.Circle_Line, true, destPoint, SizeF.Empty);
            }
            else if (DrawingGP.IsVisible(mouseLocation))
            {
                HoverInfo = new HoverInfo(ROI_Hover.Inside, true, destPoint, SizeF.Empty);
            }
            else
            {
                HoverInfo = new HoverInfo(ROI_Hover.None, false, destPoint, SizeF.Empty);
            }
        }

        // Pixel 기준으로 Translate(offset->Pixel Point)
        public override void Translate(float offsetX, float offsetY)
        {
            // The offset is first turned into a whole-pixel point by CalcPixelPoint, and only that
            // is passed on.
            Point offset = CalcPixelPoint(new PointF(offsetX, offsetY));
            base.Translate(offset.X, offset.Y);
        }

        protected override void UpdateDrawings()
        {
            // 관심영역이 비어있거나 생성되지 않았으면 리턴
            if (IsEmpty || Created == false) return;

            GraphicsPath gp = new GraphicsPath(FillMode.Winding);
            // The ellipse is built around the aligned center, so the display follows alignment
            // while _center and the stored square stay unaligned.
            gp.AddEllipse((_alignedPixelPointsCenter.X - _radius), (_alignedPixelPointsCenter.Y - _radius), _radius * 2, _radius * 2);

            Matrix matrix = new Matrix();
            matrix.Scale(Scale, Scale);
            matrix.Translate(ScaleHalf, ScaleHalf, MatrixOrder.Append);
            gp.Transform(matrix);

            DrawingGP = new GraphicsPathWrp(gp);
            UpdateCaptionLocation();
        }

        protected override void SetAlignment(AlignInfo alignInfo)
        {
            // Starts from the unaligned center each time, so repeated calls do not add up.
            _alignedPixelPointsCenter.X = _center.X;
            _alignedPixelPointsCenter.Y = _center.Y;

            if (alignInfo.OffsetX != 0 || alignInfo.OffsetY != 0)
            {
                _alignedPixelPointsCenter.X += alignInfo.OffsetX;
                _alignedPixelPointsCenter.Y += alignInfo.OffsetY;
            }

            // Rotates the shifted center by minus OffsetR radians about MatchedPoint, truncating
            // to int. Center (110,100), matched point (100,100) and OffsetR = π/2 give offset
            // (10,0) rotated to (0,-10), so (100,90).
            if (alignInfo.OffsetR != 0)
            {
                float cos = (float)Math.Cos((0 - alignInfo.OffsetR));
                float sin = (float)Math.Sin((0 - alignInfo.OffsetR));
                float offsetX1 = (_alignedPixelPointsCenter.X - alignInfo.MatchedPoint.X);
                float offsetY1 = (_alignedPixelPointsCenter.Y - alignInfo.MatchedPoint.Y);

                _alignedPixelPointsCenter.X = (int)(alignInfo.MatchedPoint.X + ((offsetX1 * cos) - (offsetY1 * sin)));
                _alignedPixelPointsCenter.Y = (int)(alignInfo.MatchedPoint.Y + ((offsetX1 * sin) + (offsetY1 * cos)));
            }
            // The base gets only the net shift of the center with zero rotation, because rotating
            // a circle does not change its shape.
            base.SetAlignment(new AlignInfo(_alignedPixelPointsCenter.X - _center.X, _alignedPixelPointsCenter.Y - _center.Y, 0, Point.Empty));
        }


        private void Drag(Point destPoint)
        {
            // Hover types other than inside and outline do nothing.
            switch (HoverInfo.Type)
            {
                case ROI_Hover.Inside: DragMove(destPoint); break;
                case ROI_Hover.Circle_Line: DragCircleLine(destPoint); break;
            }
        }


        private void DragCircleLine(Point destPoint)
        {
            // The pointer minus the hover offset gives the grabbed point. Its distance from the
            // center, rounded half away from zero, is the new radius, e.g. offsets 3 and 4 give 5.
            Point pixelPoint = CalcPixelPoint(PointF.Subtract(destPoint, HoverInfo.Offset));
            int offsetX = Math.Abs(pixelPoint.X - _center.X);
            int offsetY = Math.Abs(pixelPoint.Y - _center.Y);
            int radiusTemp = (int)Math.Round(Math.Sqrt(offsetX * offsetX + offsetY * offsetY), MidpointRounding.AwayFromZero);

            if (_radiusDragMax < 1) return;
            // Clamped like the Radius setter: maximum, edge cap, then minimum.
            if (radiusTemp > _maximumRadius) radiusTemp = _maximumRadius;
            if (radiusTemp > _radiusDragMax) radiusTemp = _radiusDragMax;
            if (radiusTemp < _minimumRadius) radiusTemp = _minimumRadius;

            GraphicsPath gp = new GraphicsPath(FillMode.Winding);
            gp.AddRectangle(new RectangleF((_center.X - radiusTemp), (_center.Y - radiusTemp), radiusTemp * 2, radiusTemp * 2));
            _radius = radiusTemp;

            // Hover is renewed with the current point and the same type, so the drag keeps
            // resizing.
            HoverInfo = new HoverInfo(HoverInfo.Type, HoverInfo.Hover, destPoint, HoverInfo.Offset, HoverInfo.PartIndex);
            OriginalGP = new GraphicsPathWrp(gp);
        }


        private void UpdateRadiusDragMax()
        {
            // The cap is the smallest distance from the center to the top, right, bottom and left
            // pixel bounds. Center (20,50) in bounds 0..639 by 0..479 gives 20. A center on or
            // beyond an edge gives zero or less.
            int[] sizes = new int[]
			{
				(_center.Y - PixelMinY), (PixelMaxX - _center.X),
					(PixelMaxY - _center.Y), (_center.X - PixelMinX)
			};
            _radiusDragMax = int.MaxValue;

            for (int i = 0; i < sizes.Length; i++)
            {
                if (_radiusDragMax > sizes[i]) _radiusDragMax = sizes[i];
            }
        }


        private void TerminateModification()
        {
            if (Modifying)
            {
                // Only an uncreated preview is discarded; a created circle keeps its current
                // shape.
                if (Created == false)
                {
                    InitializeROIDataFields();
                    DrawingGP = new GraphicsPathWrp(FillMode.Winding);
                }
                ModificationEnd();
            }
        }


        //---------------------------------------------------------------
        // ITypeConvertableArealROI 멤버
        //---------------------------------------------------------------
        public ITypeConvertableArealROI TypeConvertTo(ROI_TYPE destType)
        {
            // Any other target type returns this same object unchanged.
            switch (destType)
            {
                case ROI_TYPE.RECTANGLE: return ConvertToRectangleROI();
                case ROI_TYPE.POLYGON: return ConvertToPolygonROI();
            }
            return this;
        }


        private RectangleROI ConvertToRectangleROI()
        {
            RectangleROI circle2RectROI = null;
            if (Created)
            {

                // Uses the stored square's corners rounded to pixels, so the rectangle covers the
                // circle's bounding box.
                Point[] pixelPoints = ROI.CalcPixelPoints(OriginalGP.PathPoints);
                PointF[] points = new PointF[pixelPoints.Length];
                for (int i = 0; i < pixelPoints.Length; i++) points[i] = pixelPoints[i];
                circle2RectROI = new RectangleROI(ImageRectangle, 0, false, points);
            }
            else
            {
                circle2RectROI = new RectangleROI(ImageRectangle);
            }

            // Mode, scale, alignment and the auto-bright setting carry over to the new region.
            circle2RectROI.Mode = Mode;
            circle2RectROI.Scale = Scale;
            circle2RectROI.AlignInfo = AlignInfo;
            circle2RectROI.AutoBright = AutoBright;
            return circle2RectROI;
        }


        private PolygonROI ConvertToPolygonROI()
        {
            PolygonROI circle2PolyROI = null;
            if (Created)
            {
                PointF[] points = null;
                // From radius 2 upward builds twelve points, three near each of the top, right,
                // bottom and left extremes. Each side point is shifted along the edge by a quarter
                // of 2r+1 and inward by 7% of it, e.g. radius 10 gives 21*0.25 = 5 and 21*0.07 =
                // 1.
                if (_radius >= 2)
                {
                    int alongOffset = (int)((_radius * 2 + 1) * 0.25f);
                    int inwardOffset = (int)((_radius * 2 + 1) * 0.07f);
                    points = new PointF[12];
                    // Each struct value is copied into three slots and two of them are then
                    // adjusted. Order runs clockwise on screen starting at the top.
                    points[0] = points[11] = points[1] = new PointF(_center.X, (_center.Y - _radius));
                    points[11].X -= alongOffset; points[11].Y += inwardOffset;
                    points[1].X += alongOffset; points[1].Y += inwardOffset;
                    points[3] = points[2] = points[4] = new PointF((_center.X + _radius), _center.Y);
                    points[2].X -= inwardOffset; points[2].Y -= alongOffset;
                    points[4].X -= inwardOffset; points[4].Y += alongOffset;
                    points[6] = points[5] = points[7] = new PointF(_center.X, (_center.Y + _radius));
                    points[5].X += alongOffset; points[5].Y -= inwardOffset;
                    points[7].X -= alongOffset; points[7].Y -= inwardOffset;
                    points[9] = points[8] = points[10] = new PointF((_center.X - _radius), _center.Y);
                    points[8].X += inwardOffset; points[8].Y += alongOffset;
                    points[10].X += inwardOffset; points[10].Y -= alongOffset;

                    circle2PolyROI = new PolygonROI(ImageRectangle, 0, false, points);
                }
                else
                {
                    // Smaller circles fall back to the four square corners.
                    Point[] pixelPoints = ROI.CalcPixelPoints(OriginalGP.PathPoints);
                    points = new PointF[pixelPoints.Length];
                    for (int i = 0; i < pixelPoints.Length; i++) points[i] = pixelPoints[i];

                    circle2PolyROI = new PolygonROI(ImageRectangle, 0, false, points);
                }
            }
            else
            {
                circle2PolyROI = new PolygonROI(ImageRectangle);
            }

            circle2PolyROI.Mode = Mode;
            circle2PolyROI.Scale = Scale;
            circle2PolyROI.AlignInfo = AlignInfo;
            circle2PolyROI.AutoBright = AutoBright;
            return circle2PolyROI;
        }


        public override Cursor GetCursor()
        {
            // Before creation a press starts a new circle; afterwards inside moves and the outline
            // resizes, matching Drag.
            if (!Created) return Cursors.Cross;

            switch (HoverInfo.Type)
            {
                case ROI_Hover.Inside: return Cursors.SizeAll;
                case ROI_Hover.Circle_Line: return Cursors.Hand;
            }

            return Cursors.Default;
        }
    }
}
