/*
 * Implements an arrow-shaped region of interest on an image. The arrow is stored as a rectangle
 * whose short edges sit at its start and end, with a fixed thickness of SizeMinLimit.Height, and
 * start and end are the midpoints of those edges. The original (pixel) path, start/end points,
 * length and angle are kept in image coordinates, and a scaled copy is used for drawing and hit
 * testing. The mouse handlers run a state machine in Edit mode. When not yet Created, a left drag
 * builds the rectangle from the press point, and releasing creates it if it is long enough. Once
 * Created, dragging moves the whole arrow or one cap, and clamping loops keep every corner inside
 * the pixel bounds.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace ImageLib.Functions.ROI
{
    using Matrix = System.Drawing.Drawing2D.Matrix;

    public class ArrowROI : SingleROI
    {
        /// <summary>
        /// Width bounds the arrow length and Height is the fixed thickness of the stored rectangle;
        /// the constructor sets the minimum to SizeMinLimit (20 by 30).
        /// </summary>
        private Size _minimumSize;
        private Size _maximumSize;

        /// <summary>
        /// Dotted pen for the two edges across the arrow's ends, shown while editing or when out of
        /// range.
        /// </summary>
        private Pen _dashPen;
        private Pen _arrowPen;
        private Pen _outlinePen;
        /// <summary>
        /// Pen width in pixels chosen from Scale by UpdateArrowPen; Draw multiplies it by 1.4 when
        /// Bold.
        /// </summary>
        private int _penWidth;

        private float _arrowLength;
        /// <summary>
        /// Degrees from Atan2 of (end − start), in the range −180 to +180, used as the rotation of
        /// the stored rectangle.
        /// </summary>
        private float _arrowAngleD;

        // OriginalPointFs
        private PointF _startPoint;
        /// <summary>
        /// Start and end in unscaled image coordinates, the midpoints of rectangle corners 0/3 and
        /// 1/2.
        /// </summary>
        private PointF _endPoint;

        // DrawingPoints
        private PointF _drawingStartPoint;
        /// <summary>
        /// The same midpoints taken from the scaled drawing path; Draw and the hover tests use
        /// these.
        /// </summary>
        private PointF _drawingEndPoint;

        public static readonly Size SizeMinLimit = new Size(20, 30);

        public override ROI_TYPE Type
        {
            get { return ROI_TYPE.ARROW; }
        }

        public override ROI_Mode Mode
        {
            get { return base.Mode; }
            set
            {
                // Setting the current mode again does nothing, so the TerminateModification step
                // below runs only on a real change into View.
                if (Mode == value)
                    return;

                if (value == ROI_Mode.View)
                {
                    // Leaving Edit while a drag is in progress ends it, and an arrow that is still
                    // uncreated is discarded.
                    TerminateModification();
                }
                base.Mode = value;
            }
        }

        public override float Scale
        {
            get { return base.Scale; }
            set
            {
                if (Scale == value)
                    return;

                base.Scale = value;
                // Pen width is chosen by scale range, so the pens and their caps are rebuilt on
                // each scale change.
                UpdateArrowPen();
            }
        }

        public float Length
        {
            get { return _arrowLength; }
        }

        public override float AngleD
        {
            get { return _arrowAngleD; }
        }

        protected override GraphicsPathWrp OriginalGP
        {
            get { return base.OriginalGP; }
            set
            {
                // A null or empty path resets the arrow fields; any other path has its points
                // clamped into the pixel limits before it is stored.
                if (value == null || value.PointCount == 0)
                {
                    InitializeROIDataFields();
                }
                else
                {
                    value.LimitOutsidePoints(PixelMinX, PixelMaxX, PixelMinY, PixelMaxY);
                }

                base.OriginalGP = value;
            }
        }

        // Constructors
        public ArrowROI(int imageWidth, int imageHeight) : this(new Rectangle(0, 0, imageWidth, imageHeight), null) { }
        public ArrowROI(int imageWidth, int imageHeight, PointF[] originalData) : this(new Rectangle(0, 0, imageWidth, imageHeight), originalData) { }
        public ArrowROI(Rectangle imageRectangle) : this(imageRectangle, null) { }
        public ArrowROI(Rectangle imageRectangle, PointF[] originalData) : base(imageRectangle)
        {
            // For an image smaller than 5 pixels in either direction the constructor returns here,
            // before the pens, size limits or path are set.
            if (imageRectangle.Width < 5 || imageRectangle.Height < 5)
                return;

            _minimumSize = SizeMinLimit;
            _maximumSize = new Size(892, 892);

            _dashPen = new Pen(Color.LimeGreen, 1.5f);
            _dashPen.DashStyle = DashStyle.Dot;
            _dashPen.Alignment = PenAlignment.Center;

            InitializeROIDataFields();

            UpdateArrowPen();

            // Only a four-point rectangle is accepted; any other input, or one that fails the
            // checks below, gives an empty, uncreated arrow.
            if (originalData != null && originalData.Length == 4)
            {
                Point[] pixelPoints = CalcPixelPoints(originalData);
                Rectangle pointsBoundingRect = CalcPixelPointsBound(pixelPoints);
                // Right and Bottom are one past the last pixel, so 1 is subtracted before
                // comparing with the max limits.
                if (pointsBoundingRect.Left >= PixelMinX && pointsBoundingRect.Top >= PixelMinY &&
                    pointsBoundingRect.Right - 1 <= PixelMaxX && pointsBoundingRect.Bottom - 1 <= PixelMaxY)
                {
                    // Edge 0→1 runs along the arrow, so its length must lie between the minimum
                    // and maximum widths, with a 0.1 tolerance for float rounding.
                    float length = originalData[0].X - originalData[1].X;
                    float height = originalData[0].Y - originalData[1].Y;
                    float dist = (float)Math.Sqrt(length * length + height * height);
                    if (dist >= _minimumSize.Width - 0.1f && dist <= _maximumSize.Width + 0.1f)
                    {
                        // Edge 0→3 crosses the arrow, so its length is checked against the height
                        // limits, the arrow's thickness.
                        length = originalData[0].X - originalData[3].X;
                        height = originalData[0].Y - originalData[3].Y;
                        dist = (float)Math.Sqrt(length * length + height * height);
                        if (dist >= _minimumSize.Height - 0.1f && dist <= _maximumSize.Height + 0.1f)
                        {
                            // Start is the midpoint of the 0/3 edge and end is the midpoint of the
                            // 1/2 edge, the same layout that AddRectangle plus rotation produce
                            // elsewhere.
                            _startPoint = new PointF((originalData[0].X + originalData[3].X) / 2, (originalData[0].Y + originalData[3].Y) / 2);
                            _endPoint = new PointF((originalData[1].X + originalData[2].X) / 2, (originalData[1].Y + originalData[2].Y) / 2);
                            length = _endPoint.X - _startPoint.X;
                            height = _endPoint.Y - _startPoint.Y;
                            _arrowLength = (float)Math.Sqrt(length * length + height * height);
                            _arrowAngleD = (float)(Math.Atan2(height, length) / Math.PI * 180);   // -180 ~ + 180

                            GraphicsPath originalGP = new GraphicsPath(FillMode.Winding);
                            originalGP.AddPolygon(originalData);

                            // Created is set before OriginalGP, which goes through the overridden
                            // setter that clamps points into the pixel limits.
                            Created = true;
                            OriginalGP = new GraphicsPathWrp(originalGP);
                            return;
                        }
                    }
                }
            }

            Created = false;
            OriginalGP = new GraphicsPathWrp(FillMode.Winding);
        }

        /// <summary>
        /// Copy used by Clone; the pens are reference types, so the clone shares the same Pen
        /// objects until its UpdateArrowPen runs.
        /// </summary>
        private ArrowROI(ArrowROI arrowROI) : base(arrowROI)
        {
            _minimumSize = arrowROI._minimumSize;
            _maximumSize = arrowROI._maximumSize;
            _dashPen = arrowROI._dashPen;
            _arrowPen = arrowROI._arrowPen;
            _outlinePen = arrowROI._outlinePen;
            _penWidth = arrowROI._penWidth;
            _arrowLength = arrowROI._arrowLength;
            _arrowAngleD = arrowROI._arrowAngleD;
            _startPoint = arrowROI._startPoint;
            _endPoint = arrowROI._endPoint;
            _drawingStartPoint = arrowROI._drawingStartPoint;
            _drawingEndPoint = arrowROI._drawingEndPoint;
        }

        /// <summary>
        /// Zeroes every geometric field; used for an empty path and when an uncreated arrow is
        /// abandoned.
        /// </summary>
        private void InitializeROIDataFields()
        {
            _arrowLength = 0;
            _arrowAngleD = 0;
            _startPoint = new PointF();
            _endPoint = new PointF();
            _drawingStartPoint = new PointF();
            _drawingEndPoint = new PointF();
        }

        // Clone
        public override Object Clone()
        {
            return new ArrowROI(this);
        }

        // Draw
        public override void Draw(Graphics graphics, bool passFail)
        {
            // Nothing is drawn when hidden, or when there is neither a stored path nor a drawing
            // path in progress.
            if (!Visible || (IsEmpty && (DrawingGP == null || DrawingGP.PointCount == 0)))
                return;

            CurrentColor = CalcColor(Bright, passFail, Created);
            _arrowPen.Color = _dashPen.Color = CurrentColor;

            _arrowPen.Width = Bold ? _penWidth * 1.4f : _penWidth;
            // The black outline pen is slightly wider and is drawn first, so it shows as a dark
            // border around the colored line.
            _outlinePen.Width = _arrowPen.Width + 1.4f;

            // The dotted end edges appear while an arrow is being created, while a cap or the line
            // is hovered in Edit mode, or whenever the ROI is out of range.
            if (Mode == ROI_Mode.Edit && ((!Created && DrawingGP.PointCount != 0) || HoverInfo.Type == ROI_Hover.Arrow_Start || HoverInfo.Type == ROI_Hover.Arrow_End || HoverInfo.Type == ROI_Hover.Arrow_Line) || IsOutOfRange)
            {
                PointF[] points = DrawingGP.PathPoints;
                // Corners 0/3 form the edge across the start and 1/2 the edge across the end.
                graphics.DrawLine(_dashPen, points[0], points[3]);
                graphics.DrawLine(_dashPen, points[1], points[2]);
            }

            graphics.DrawLine(_outlinePen, _drawingStartPoint, _drawingEndPoint);
            graphics.DrawLine(_arrowPen, _drawingStartPoint, _drawingEndPoint);

            if (Created)
            {
                Caption.Color = CurrentColor;
                Caption.Draw(graphics);
            }
        }

        // Mouse processing for Interactional In Modify Mode
        public override void MouseDown(MouseButtons mouseButton, Point mouseLocation)
        {
            // The location is recorded before the mode checks so that it stays current even when
            // the press is ignored.
            MouseLocation = mouseLocation;

            if (Mode != ROI_Mode.Edit || !Visible || !MouseEnter || mouseButton == MouseButtons.None)
                return;

            if (mouseButton == MouseButtons.Left)
            {
                ModificationStart();

                if (!Created)
                {
                    // HoverInfo.Point holds the unscaled mouse position from the last HoverTest,
                    // so creation starts at the pixel under the cursor.
                    _startPoint = (PointF)HoverInfo.Point;
                }
            }
        }

        public override void MouseUp(MouseButtons mouseButton, Point mouseLocation)
        {
            MouseLocation = mouseLocation;

            if (Mode != ROI_Mode.Edit || !Visible || !MouseEnter)
                return;

            if (mouseButton == MouseButtons.Left)
            {
                if (!Created)
                {
                    // A release before the arrow reaches the minimum width abandons creation and
                    // clears the drawing path.
                    if (_arrowLength >= _minimumSize.Width)
                    {
                        Matrix matrix = new Matrix();
                        // The rectangle is built along +X from the start point, centered
                        // vertically on it, then rotated about the start by the arrow angle.
                        // Corners 0/3 end up at the start and 1/2 at the end.
                        matrix.RotateAt(_arrowAngleD, _startPoint);

                        GraphicsPath originalGP = new GraphicsPath(FillMode.Winding);
                        originalGP.AddRectangle(new RectangleF(_startPoint.X, _startPoint.Y - _minimumSize.Height / 2f,
                                                               _arrowLength, _minimumSize.Height));
                        originalGP.Transform(matrix);

                        // Marks the end cap as hovered so that the next drag of the new arrow
                        // resizes from the end.
                        HoverInfo = new HoverInfo(ROI_Hover.Arrow_End, true, CalcUnscaledPoint(MouseLocation), new SizeF());

                        Created = true;
                        OriginalGP = new GraphicsPathWrp(originalGP);
                    }
                    else
                    {
                        InitializeROIDataFields();
                        DrawingGP = new GraphicsPathWrp(FillMode.Winding);
                    }
                }

                ModificationEnd();
            }
        }

        public override void MouseMove(MouseButtons mouseButton, Point mouseLocation)
        {
            MouseLocation = mouseLocation;
            MouseEnter = true;

            if (!Visible)
                return;

            if (Mode != ROI_Mode.Edit)
            {
                HoverTest(MouseLocation);
            }
            else
            {
                if (mouseButton == MouseButtons.None)
                {
                    HoverTest(MouseLocation);
                    return;
                }

                if (mouseButton == MouseButtons.Left)
                {
                    // Left drags are ignored unless MouseDown started a modification.
                    if (!Modifying)
                        return;

                    Point destPoint = CalcUnscaledPoint(MouseLocation);

                    if (Created)
                    {
                        Drag(destPoint);
                        return;
                    }

                    _endPoint = destPoint;

                    // Length stays 0 if the loop returns early because start and end coincide, so
                    // a release at that point does not create the arrow.
                    _arrowLength = 0;

                    bool checkStart, checkEnd;
                    GraphicsPath originalGP = new GraphicsPath(FillMode.Winding);
                    Matrix matrix;
                    PointF[] points;

                    // Repeats until all four corners lie inside the pixel limits. On each pass,
                    // the first out-of-range coordinate on the start side moves the start point,
                    // and the first on the end side moves the end point, by the overshoot plus
                    // FloatMargin. For example, corner 0 at X = −3 with PixelMinX 0 pushes start X
                    // right by 3 + FloatMargin. Because the angle changes, the rectangle is
                    // rebuilt and checked again.
                    do
                    {
                        // A zero-length arrow has no direction to rotate by, so the move is
                        // skipped.
                        if (_startPoint == _endPoint)
                            return;

                        float lengthX = _endPoint.X - _startPoint.X;
                        float lengthY = _endPoint.Y - _startPoint.Y;
                        _arrowLength = (float)Math.Sqrt(lengthX * lengthX + lengthY * lengthY);
                        _arrowAngleD = (float)(Math.Atan2(lengthY, lengthX) / Math.PI * 180);   // -180 ~ + 180

                        matrix = new Matrix();
                        matrix.RotateAt(_arrowAngleD, _startPoint);

                        originalGP = new GraphicsPath(FillMode.Winding);
                        originalGP.AddRectangle(new RectangleF(_startPoint.X, _startPoint.Y - _minimumSize.Height / 2f,
                                                               _arrowLength, _minimumSize.Height));
                        originalGP.Transform(matrix);
                        points = originalGP.PathPoints;

                        checkStart = checkEnd = false;
                        if (points[0].X < PixelMinX)
                        {
                            _startPoint.X -= points[0].X - PixelMinX - FloatMargin;
                        }
                        else if (points[0].X > PixelMaxX)
                        {
                            _startPoint.X -= points[0].X - PixelMaxX + FloatMargin;
                        }
                        else if (points[0].Y < PixelMinY)
                        {
                            _startPoint.Y -= points[0].Y - PixelMinY - FloatMargin;
                        }
                        else if (points[0].Y > PixelMaxY)
                        {
                            _startPoint.Y -= points[0].Y - PixelMaxY + FloatMargin;
                        }
                        else if (points[3].X < PixelMinX)
                        {
                            _startPoint.X -= points[3].X - PixelMinX - FloatMargin;
                        }
                        else if (points[3].X > PixelMaxX)
                        {
                            _startPoint.X -= points[3].X - PixelMaxX + FloatMargin;
                        }
                        else if (points[3].Y < PixelMinY)
                        {
                            _startPoint.Y -= points[3].Y - PixelMinY - FloatMargin;
                        }
                        else if (points[3].Y > PixelMaxY)
                        {
                            _startPoint.Y -= points[3].Y - PixelMaxY + FloatMargin;
                        }
                        else
                        {
                            checkStart = true;
                        }

                        if (points[1].X < PixelMinX)
                        {
                            _endPoint.X -= points[1].X - PixelMinX - FloatMargin;
                        }
                        else if (points[1].X > PixelMaxX)
                        {
                            _endPoint.X -= points[1].X - PixelMaxX + FloatMargin;
                        }
                        else if (points[1].Y < PixelMinY)
                        {
                            _endPoint.Y -= points[1].Y - PixelMinY - FloatMargin;
                        }
                        else if (points[1].Y > PixelMaxY)
                        {
                            _endPoint.Y -= points[1].Y - PixelMaxY + FloatMargin;
                        }
                        else if (points[2].X < PixelMinX)
                        {
                            _endPoint.X -= points[2].X - PixelMinX - FloatMargin;
                        }
                        else if (points[2].X > PixelMaxX)
                        {
                            _endPoint.X -= points[2].X - PixelMaxX + FloatMargin;
                        }
                        else if (points[2].Y < PixelMinY)
                        {
                            _endPoint.Y -= points[2].Y - PixelMinY - FloatMargin;
                        }
                        else if (points[2].Y > PixelMaxY)
                        {
                            _endPoint.Y -= points[2].Y - PixelMaxY + FloatMargin;
                        }
                        else
                        {
                            checkEnd = true;
                        }
                    }
                    while (!checkStart || !checkEnd);

                    // Converts the clamped pixel rectangle to screen coordinates by scaling and
                    // then shifting by ScaleHalf, giving the drawing path and cap positions for
                    // this frame.
                    matrix = new Matrix();
                    matrix.Scale(Scale, Scale);
                    matrix.Translate(ScaleHalf, ScaleHalf, MatrixOrder.Append);
                    originalGP.Transform(matrix);
                    points = originalGP.PathPoints;

                    // Drawing Data
                    _drawingStartPoint = new PointF((points[0].X + points[3].X) / 2, (points[0].Y + points[3].Y) / 2);
                    _drawingEndPoint = new PointF((points[1].X + points[2].X) / 2, (points[1].Y + points[2].Y) / 2);

                    DrawingGP = new GraphicsPathWrp(originalGP);
                }
            }
        }

        public override void MouseClick(MouseButtons mouseButton, Point mouseLocation)
        {
            MouseLocation = mouseLocation;
        }

        public override void MouseDoubleClick(MouseButtons mouseButton, Point mouseLocation)
        {
            MouseLocation = mouseLocation;
        }

        public override void MouseLeave(Point mouseLocation)
        {
            // Runs only once per leave: it clears the hover state and ends any drag in progress.
            if (MouseEnter)
            {
                MouseEnter = false;
                HoverInfo = new HoverInfo(ROI_Hover.None, false, CalcUnscaledPoint(mouseLocation), new SizeF());

                TerminateModification();
            }
        }

        // Hover
        protected override void HoverTest(Point mouseLocation)
        {
            Point mouseUnscaledLocation = CalcUnscaledPoint(mouseLocation);

            // Outside the image, when empty or hidden, or before MouseEnter, nothing is hovered.
            if (IsEmpty || !Visible || !ImageRectangle.Contains(mouseUnscaledLocation) || !MouseEnter)
            {
                HoverInfo = new HoverInfo(ROI_Hover.None, false, mouseUnscaledLocation, new SizeF());
                return;
            }

            // Priority order: start cap, end cap, line, then inside the rectangle. The caps are
            // only tested in Edit mode.
            if (Mode == ROI_Mode.Edit)
            {
                // Check if the cursor is on size handle
                if (IsInsideSizeHandle(_drawingStartPoint, mouseLocation, HoverInfo.Type == ROI_Hover.Arrow_Start))
                {
                    // The offset from the grab point to the start point is kept so that DragCap
                    // moves the cap relative to where it was grabbed, without jumping.
                    HoverInfo = new HoverInfo(ROI_Hover.Arrow_Start, true, mouseUnscaledLocation, new SizeF(mouseUnscaledLocation.X - _startPoint.X, mouseUnscaledLocation.Y - _startPoint.Y));
                    return;
                }

                if (IsInsideSizeHandle(_drawingEndPoint, mouseLocation, HoverInfo.Type == ROI_Hover.Arrow_End))
                {
                    HoverInfo = new HoverInfo(ROI_Hover.Arrow_End, true, mouseUnscaledLocation, new SizeF(mouseUnscaledLocation.X - _endPoint.X, mouseUnscaledLocation.Y - _endPoint.Y));
                    return;
                }
            }

            GraphicsPath lineGP = new GraphicsPath();
            lineGP.AddLine(_drawingStartPoint, _drawingEndPoint);

            // LineTestPen widens the thin line into a hit band for the outline test.
            if (lineGP.IsOutlineVisible(mouseLocation, LineTestPen))
            {
                HoverInfo = new HoverInfo(ROI_Hover.Arrow_Line, true, mouseUnscaledLocation, new SizeF());
                return;
            }

            // Inside reports Hover false, unlike the cap and line cases.
            if (DrawingGP.IsVisible(mouseLocation))
            {
                HoverInfo = new HoverInfo(ROI_Hover.Inside, false, mouseUnscaledLocation, new SizeF());
                return;
            }

            HoverInfo = new HoverInfo(ROI_Hover.None, false, mouseUnscaledLocation, new SizeF());
        }

        protected override void UpdateDrawings()
        {
            // Uncreated arrows keep the drawing path that MouseMove builds, so the base
            // recalculation only runs once the arrow exists.
            if (IsEmpty || !Created)
                return;

            base.UpdateDrawings();

            // Rebuilds the screen-space cap positions from the corners of the scaled path after
            // the base class updates DrawingGP.
            PointF[] points = DrawingGP.PathPoints;
            _drawingStartPoint = new PointF((points[0].X + points[3].X) / 2, (points[0].Y + points[3].Y) / 2);
            _drawingEndPoint = new PointF((points[1].X + points[2].X) / 2, (points[1].Y + points[2].Y) / 2);
        }

        protected override void DragMove(Point destPoint)
        {
            base.DragMove(destPoint);

            // The base moves the whole path, and start and end are then re-derived from its corner
            // midpoints.
            PointF[] points = OriginalGP.PathPoints;
            _startPoint = new PointF((points[0].X + points[3].X) / 2, (points[0].Y + points[3].Y) / 2);
            _endPoint = new PointF((points[1].X + points[2].X) / 2, (points[1].Y + points[2].Y) / 2);
        }

        private void Drag(Point destPoint)
        {
            // Dragging over Inside or None does nothing here; only the line moves the arrow and
            // only the caps resize it.
            switch (HoverInfo.Type)
            {
                case ROI_Hover.Arrow_Line:
                    DragMove(destPoint);
                    break;

                case ROI_Hover.Arrow_Start:
                case ROI_Hover.Arrow_End:
                    DragCap(destPoint);
                    break;
            }
        }

        private void DragCap(Point destPoint)
        {
            // Subtracting the grab offset puts the cap where the cursor holds it; the result is
            // then clamped to the pixel limits.
            Point pixelPoint = CalcPixelPoint(PointF.Subtract(destPoint, HoverInfo.Offset));

            // Limit to PixelOutsideLimit
            if (pixelPoint.X < PixelMinX)
                pixelPoint.X = PixelMinX;
            else if (pixelPoint.X > PixelMaxX)
                pixelPoint.X = PixelMaxX;

            if (pixelPoint.Y < PixelMinY)
                pixelPoint.Y = PixelMinY;
            else if (pixelPoint.Y > PixelMaxY)
                pixelPoint.Y = PixelMaxY;

            PointF newStartPoint = _startPoint;
            PointF newEndPoint = _endPoint;
            if (HoverInfo.Type == ROI_Hover.Arrow_Start)
                newStartPoint = pixelPoint;
            else if (HoverInfo.Type == ROI_Hover.Arrow_End)
                newEndPoint = pixelPoint;

            float arrowAngleD = 0, arrowLength = 0;

            bool checkStart = false, checkEnd = false;
            GraphicsPath originalGP = null;
            PointF[] points = null;
            float distanceX, distanceY;
            Matrix matrix;
            // Unlike the creation loop, checkStart/checkEnd here mean that a correction was
            // applied, and the loop repeats while either side moved.
            do
            {
                distanceX = newEndPoint.X - newStartPoint.X;
                distanceY = newEndPoint.Y - newStartPoint.Y;
                arrowLength = (float)Math.Sqrt(distanceX * distanceX + distanceY * distanceY);
                arrowAngleD = (float)(Math.Atan2(distanceY, distanceX) / Math.PI * 180);  // -180 ~ + 180

                matrix = new Matrix();
                originalGP = new GraphicsPath(FillMode.Winding);

                // On the first pass a too-short arrow is stretched to the minimum width. If a
                // later correction shrinks it below that, the whole drag step is dropped and the
                // arrow keeps its previous state.
                if (arrowLength < _minimumSize.Width)
                {
                    if (checkStart || checkEnd)
                        return;
                    arrowLength = _minimumSize.Width;
                }

                if (HoverInfo.Type == ROI_Hover.Arrow_Start)
                {
                    // The rectangle runs from end − length to the end point and is rotated about
                    // the fixed end by the angle of (end − start). The moved start point therefore
                    // lands length units back along the arrow; for example, at angle 0 with end
                    // (100,50) and length 20, start becomes (80,50).
                    matrix.RotateAt(arrowAngleD, newEndPoint);

                    originalGP.AddRectangle(new RectangleF(newEndPoint.X - arrowLength, newEndPoint.Y - _minimumSize.Height / 2f,
                                                           arrowLength, _minimumSize.Height));

                    originalGP.Transform(matrix);
                    points = originalGP.PathPoints;
                    newStartPoint = new PointF((points[0].X + points[3].X) / 2, (points[0].Y + points[3].Y) / 2);
                }
                else if (HoverInfo.Type == ROI_Hover.Arrow_End)
                {
                    // Mirror case: the start stays fixed and the rectangle extends length units
                    // from it, so a minimum-width stretch pushes the end forward along the arrow.
                    matrix.RotateAt(arrowAngleD, newStartPoint);

                    originalGP.AddRectangle(new RectangleF(newStartPoint.X, newStartPoint.Y - _minimumSize.Height / 2f,
                                                           arrowLength, _minimumSize.Height));

                    originalGP.Transform(matrix);
                    points = originalGP.PathPoints;
                    newEndPoint = new PointF((points[1].X + points[2].X) / 2, (points[1].Y + points[2].Y) / 2);
                }

                checkStart = checkEnd = true;
                if (points[0].X < PixelMinX)
                {
                    newStartPoint.X -= points[0].X - PixelMinX - FloatMargin;
                }
                else if (points[0].X > PixelMaxX)
                {
                    newStartPoint.X -= points[0].X - PixelMaxX + FloatMargin;
                }
                else if (points[0].Y < PixelMinY)
                {
                    newStartPoint.Y -= points[0].Y - PixelMinY - FloatMargin;
                }
                else if (points[0].Y > PixelMaxY)
                {
                    newStartPoint.Y -= points[0].Y - PixelMaxY + FloatMargin;
                }
                else if (points[3].X < PixelMinX)
                {
                    newStartPoint.X -= points[3].X - PixelMinX - FloatMargin;
                }
                else if (points[3].X > PixelMaxX)
                {
                    newStartPoint.X -= points[3].X - PixelMaxX + FloatMargin;
                }
                else if (points[3].Y < PixelMinY)
                {
                    newStartPoint.Y -= points[3].Y - PixelMinY - FloatMargin;
                }
                else if (points[3].Y > PixelMaxY)
                {
                    newStartPoint.Y -= points[3].Y - PixelMaxY + FloatMargin;
                }
                else
                {
                    checkStart = false;
                }

                if (points[1].X < PixelMinX)
                {
                    newEndPoint.X -= points[1].X - PixelMinX - FloatMargin;
                }
                else if (points[1].X > PixelMaxX)
                {
                    newEndPoint.X -= points[1].X - PixelMaxX + FloatMargin;
                }
                else if (points[1].Y < PixelMinY)
                {
                    newEndPoint.Y -= points[1].Y - PixelMinY - FloatMargin;
                }
                else if (points[1].Y > PixelMaxY)
                {
                    newEndPoint.Y -= points[1].Y - PixelMaxY + FloatMargin;
                }
                else if (points[2].X < PixelMinX)
                {
                    newEndPoint.X -= points[2].X - PixelMinX - FloatMargin;
                }
                else if (points[2].X > PixelMaxX)
                {
                    newEndPoint.X -= points[2].X - PixelMaxX + FloatMargin;
                }
                else if (points[2].Y < PixelMinY)
                {
                    newEndPoint.Y -= points[2].Y - PixelMinY - FloatMargin;
                }
                else if (points[2].Y > PixelMaxY)
                {
                    newEndPoint.Y -= points[2].Y - PixelMaxY + FloatMargin;
                }
                else
                {
                    checkEnd = false;
                }
            }
            while (checkStart || checkEnd);

            // Fields are committed only after the loop succeeds, so an aborted drag step leaves
            // the old arrow untouched.
            _startPoint = newStartPoint;
            _endPoint = newEndPoint;

            _arrowAngleD = arrowAngleD;
            _arrowLength = arrowLength;

            // Keeps the hovered cap and grab offset and updates only the point to the current
            // cursor position.
            HoverInfo = new HoverInfo(HoverInfo.Type, HoverInfo.Hover, destPoint, HoverInfo.Offset, HoverInfo.PartIndex);
            OriginalGP = new GraphicsPathWrp(originalGP);
        }

        private void UpdateArrowPen()
        {
            GraphicsPath arrowStart = new GraphicsPath();
            GraphicsPath arrowEnd = new GraphicsPath();
            GraphicsPath outlineEnd = new GraphicsPath();

            // For example, Scale 0.5 gives width 3, 0.8 gives 4, 1.0 gives 5 and 9.0 or more gives
            // 7.
            if (Scale < 0.7f)
                _penWidth = 3;
            else if (Scale < 1.0f)
                _penWidth = 4;
            else if (Scale < 9.0f)
                _penWidth = 5;
            else
                _penWidth = 7;

            // Cap shapes are in units of pen width, as GDI+ custom caps scale with the pen, so the
            // round start cap and triangle head grow with _penWidth.
            arrowStart.AddEllipse(-0.8f, -0.8f, 1.6f, 1.6f);

            arrowEnd.AddPolygon(new[]
                        {
                          new PointF(-1.4f, -2.3f),
                          new PointF( 1.4f, -2.3f),
                          new PointF( 0.0f,  1.3f)
                        });

            // The outline head uses a smaller triangle than the colored head.
            outlineEnd.AddPolygon(new[]
                        {
                          new PointF(-1.3f, -1.95f),
                          new PointF( 1.3f, -1.95f),
                          new PointF( 0.0f,  1.3f)
                        });

            // New pen objects are created on each call, replacing the previous ones for this
            // instance; both start out LimeGreen and Black, and Draw overwrites the arrow pen's
            // color.
            _arrowPen = new Pen(Color.LimeGreen, _penWidth);
            _arrowPen.CustomStartCap = new CustomLineCap(arrowStart, null);
            _arrowPen.CustomEndCap = new CustomLineCap(arrowEnd, null);

            _outlinePen = new Pen(Color.Black, _penWidth + 0.1f);
            _outlinePen.CustomStartCap = new CustomLineCap(arrowStart, null);
            _outlinePen.CustomEndCap = new CustomLineCap(outlineEnd, null);
        }

        private void TerminateModification()
        {
            if (Modifying)
            {
                // An arrow that was still being created when the drag ended is discarded entirely.
                if (!Created)
                {
                    InitializeROIDataFields();
                    DrawingGP = new GraphicsPathWrp(FillMode.Winding);
                }

                ModificationEnd();
            }
        }

        public override Cursor GetCursor()
        {
            // Shows a crosshair until the arrow exists, because any press in Edit mode starts a
            // new arrow then.
            if (!Created)
                return Cursors.Cross;

            switch (HoverInfo.Type)
            {
                case ROI_Hover.Arrow_Start:
                case ROI_Hover.Arrow_End:
                    return Cursors.Hand;

                case ROI_Hover.Inside:
                case ROI_Hover.Arrow_Line:
                    return Cursors.SizeAll;

                default:
                    return Cursors.Default;
            }
        }
    }
}
