/*
 * Base class for one editable region of interest over an image. It keeps the outline as a path in
 * image coordinates and derives an aligned copy by shifting and rotating it. From that copy it
 * computes integer pixel points and their bound, then builds a zoomed drawing path and caption
 * position for display. The Mode, AlignInfo, Scale and OriginalGP setters refresh derived state in
 * a fixed order: SetAlignment, then UpdateDrawings, which ends with UpdateCaptionLocation. The
 * drawing reads the aligned points and the caption reads the drawing path. DragMove and Translate
 * move the original path within pixel limits and reassign OriginalGP so that the same chain runs.
 * Subclasses supply HoverTest.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;

using System.Linq;


namespace ImageLib.Functions.ROI
{
    using Matrix = System.Drawing.Drawing2D.Matrix;

    public abstract class SingleROI : ROI
    {
        /// <summary>
        /// Both shown constructors overwrite this rectangle and the pixel limits below, so these
        /// initial values never outlive construction.
        /// </summary>
        private readonly Rectangle _imageRectangle = new Rectangle(0, 0, 752, 480);
        public override Rectangle ImageRectangle
        {
            get { return _imageRectangle; }
        }

        /// <summary>
        /// The minimums come from the rectangle's Left and Top, and the maximums from Width - 1 and
        /// Height - 1. A 752x480 rectangle therefore gives limits of 0..751 and 0..479.
        /// </summary>
        protected readonly int PixelMinX;
        protected readonly int PixelMinY;
        protected readonly int PixelMaxX = 751;
        protected readonly int PixelMaxY = 479;

        /// <summary>
        /// Read when Mode leaves Edit and after Translate, to re-run HoverTest at the last known
        /// pointer position.
        /// </summary>
        protected Point MouseLocation = new Point();
        protected bool MouseEnter;

        private HoverInfo _hoverInfo = new HoverInfo(ROI_Hover.None, false, new Point(), new SizeF());
        public override HoverInfo HoverInfo
        {
            get
            {
                return _hoverInfo;
            }
            // ObjectID is always stamped with this.ID, whatever the caller passed. Auto-brightness
            // and redraw run only when Type or PartIndex changes, so changes to Point, Offset or
            // Hover alone are stored silently.
            protected set
            {
                HoverInfo old = _hoverInfo;
                _hoverInfo = value;
                _hoverInfo.ObjectID = this.ID;

                if (old.Type != _hoverInfo.Type || old.PartIndex != _hoverInfo.PartIndex)
                {
                    UpdateAutoBright();
                    OnNeedRedrawing(new EventArgs());
                }
            }
        }

        private AlignInfo _alignInfo = new AlignInfo(0, 0, 0.0f, new Point());
        public override AlignInfo AlignInfo
        {
            get
            {
                return _alignInfo;
            }
            // In Edit mode any incoming alignment is replaced with zero shift and rotation, so
            // edited geometry stays unaligned. Derived data is refreshed only when the value
            // actually changes.
            set
            {
                if (this.Mode == ROI_Mode.Edit)
                    value = new AlignInfo(0, 0, 0, new Point());

                if (_alignInfo != value)
                {
                    _alignInfo = value;
                    SetAlignment(_alignInfo);
                    UpdateDrawings();
                    OnNeedRedrawing(new EventArgs());
                }
            }
        }

        private ROI_Mode _mode;
        public override ROI_Mode Mode
        {
            get { return _mode; }
            set
            {
                // Entering Edit zeroes the alignment and clears bold through the fields, which
                // avoids the setters' separate redraws, and then recomputes the aligned points.
                // Leaving Edit re-runs the hover test. Both paths then rebuild the drawing and
                // raise a single redraw.
                if (_mode != value)
                {
                    _mode = value;

                    if (_mode == ROI_Mode.Edit)
                    {
                        _alignInfo = new AlignInfo(0, 0, 0, new Point());
                        _bold = false;
                        SetAlignment(_alignInfo);
                    }
                    else
                    {
                        HoverTest(this.MouseLocation);
                    }

                    UpdateDrawings();
                    OnNeedRedrawing(new EventArgs());
                }
            }
        }

        private float _scale = 1.0f;
        public override float Scale
        {
            get
            {
                return _scale;
            }
            set
            {
                // A zero scale is ignored, which keeps 1 / _scale finite. The handle width steps
                // with the scale: below 0.7 it is 5, below 1 it is 7, below 9 it is 9, and from 9
                // up it equals the scale. For example, scale 2 gives inverse 0.5, half 1, handle 9
                // and handle half 4.5, while scale 12 gives handle 12. The hit-test pen is rebuilt
                // at the new handle width.
                if (value != 0 && _scale != value)
                {
                    _scale = value;
                    _scaleInverse = 1 / _scale;
                    _scaleHalf = _scale * 0.5f;

                    if (_scale < 0.7f)
                    {
                        _sizeHandleWidth = 5;
                    }
                    else if (_scale < 1)
                    {
                        _sizeHandleWidth = 7;
                    }
                    else if (_scale < 9)
                    {
                        _sizeHandleWidth = 9;
                    }
                    else
                    {
                        _sizeHandleWidth = _scale;
                    }

                    _sizeHandleWidthHalf = _sizeHandleWidth * 0.5f;

                    _lineTestPen = new Pen(Color.Black, _sizeHandleWidth);

                    UpdateDrawings();
                    OnNeedRedrawing(new EventArgs());
                }
            }
        }

        /// <summary>
        /// UpdateDrawings shifts by this half step after scaling. An image point x then lands at (x
        /// + 0.5) * scale, the centre of its zoomed pixel.
        /// </summary>
        private float _scaleHalf = 0.5f;
        protected float ScaleHalf
        {
            get { return _scaleHalf; }
        }
        private float _scaleInverse = 1.0f;
        protected float ScaleInverse
        {
            get { return _scaleInverse; }
        }

        /// <summary>
        /// These initial values match scale 1, which falls in the 9-pixel step.
        /// </summary>
        private float _sizeHandleWidth = 9;
        public override float SizeHandleWidth { get { return _sizeHandleWidth; } }
        private float _sizeHandleWidthHalf = 4.5f;
        protected float SizeHandleWidthHalf { get { return _sizeHandleWidthHalf; } }

        private Pen _lineTestPen = new Pen(Color.Black, 9);
        protected Pen LineTestPen { get { return _lineTestPen; } }

        private bool _visible = true;
        private Color _currentColor = Color.Lime;
        public override Color CurrentColor
        {
            get
            {
                return _currentColor;
            }
            protected set
            {
                _currentColor = value;
            }
        }

        private bool _bright;
        public override bool Bright
        {
            get
            {
                return _bright;
            }
            // Redraws on change. UpdateAutoBright writes _bright directly and skips this redraw;
            // its caller in the HoverInfo setter raises one right after.
            set
            {
                if (_bright != value)
                {
                    _bright = value;
                    OnNeedRedrawing(new EventArgs());
                }
            }
        }

        private bool _bold;
        public override bool Bold
        {
            get
            {
                return _bold;
            }
            // Bold is forced false in Edit mode, and a change raises a redraw only in View mode;
            // in any other mode the field changes silently.
            set
            {
                if (this.Mode == ROI_Mode.Edit)
                {
                    value = false;
                }

                if (_bold != value)
                {
                    _bold = value;

                    if (this.Mode == ROI_Mode.View)
                    {
                        OnNeedRedrawing(new EventArgs());
                    }
                }
            }
        }

        public override bool Visible
        {
            get
            {
                return _visible;
            }
            set
            {
                if (_visible != value)
                {
                    _visible = value;
                    OnNeedRedrawing(new EventArgs());
                }
            }
        }

        private bool _created;
        public override bool Created
        {
            get
            {
                return _created;
            }
            protected set
            {
                _created = value;
            }
        }

        private GraphicsPathWrp _originalGP;
        protected virtual GraphicsPathWrp OriginalGP
        {
            get
            {
                return _originalGP;
            }
            // The old points are captured before replacement so that a change can be detected. A
            // null or empty path resets all derived data and clears Created; otherwise the aligned
            // points and the drawing are rebuilt. Events fire only when the point sequence
            // differs, so a path moved by (0,0) raises nothing.
            set
            {
                PointF[] old = this.OriginalData;
                _originalGP = value;
                if (value == null || value.PointCount == 0)
                {
                    InitializeROIDataFields();
                }
                else
                {
                    SetAlignment(_alignInfo);
                    UpdateDrawings();
                }

                if (old.SequenceEqual(this.OriginalData) == false)
                {
                    OnOriginalDataChanged(new EventArgs());
                    OnNeedRedrawing(new EventArgs());
                }
            }
        }

        /// <summary>
        /// When empty this returns a zero-length array, which keeps the SequenceEqual comparison in
        /// the OriginalGP setter free of nulls.
        /// </summary>
        public PointF[] OriginalData
        {
            get
            {
                if (this.IsEmpty)
                    return new PointF[0];
                else
                    return _originalGP.PathPoints;
            }
        }

        /// <summary>
        /// Image-space float points after SetAlignment. CalcPixelPoints turns them into the integer
        /// points below, and the bound and its area are computed from those integer points.
        /// </summary>
        private PointF[] _alignedPathPoints;

        private Point[] _alignedPixelPoints;
        public Point[] AlignedPixelPoints
        {
            get
            {
                // Hands out a copy, so callers cannot alter the stored points.
                return (Point[])_alignedPixelPoints.Clone();
            }
        }

        private Rectangle _alignedPixelPointsBound;
        public Rectangle AlignedPixelPointsBound
        {
            get
            {
                return _alignedPixelPointsBound;
            }
        }

        private int _alignedPixelPointsBoundArea;
        public int AlignedPixelPointsBoundArea
        {
            get
            {
                return _alignedPixelPointsBoundArea;
            }
        }

        private GraphicsPathWrp _drawingGP;
        protected GraphicsPathWrp DrawingGP
        {
            get
            {
                return _drawingGP;
            }
            // UpdateDrawings assigns this only when Created is true, so the redraw here fires only
            // for assignments made while the ROI is not yet created.
            set
            {
                _drawingGP = value;

                if (this.Created == false)
                {
                    OnNeedRedrawing(new EventArgs());
                }
            }
        }

        public string CaptionText
        {
            get
            {
                return _caption.Text;
            }
            set
            {
                _caption.Text = value;
            }
        }

        public bool CaptionVisible
        {
            get
            {
                return _caption.Visible;
            }
            set
            {
                _caption.Visible = value;
            }
        }

        private Caption _caption = new Caption(null, new PointF(), true);
        protected Caption Caption { get { return _caption; } }

        protected bool IsEmpty
        {
            get
            {
                return _originalGP == null || _originalGP.PointCount == 0;
            }
        }

        public override bool IsOutOfRange
        {
            // Rectangle.Right and Bottom are X + Width and Y + Height, so the test is strict. With
            // an image 752 wide, a bound at X 740 and width 12 has Right 752 and is in range;
            // width 13 is out of range.
            get
            {
                return AlignedPixelPointsBound.Left < ImageRectangle.Left
                    || AlignedPixelPointsBound.Top < ImageRectangle.Top
                    || AlignedPixelPointsBound.Right > ImageRectangle.Right
                    || AlignedPixelPointsBound.Bottom > ImageRectangle.Bottom;
            }
        }

        #region [Abstract, Virtual Members]
        protected abstract void HoverTest(Point mouseLocation);
        /// <summary>
        /// The default angle is 0.
        /// </summary>
        public virtual float AngleD { get { return 0.0f; } }
        #endregion

        #region [Initial Method]
        protected const float FaultTolerance = 0.00572f;
        protected const float FloatMargin = 0.00143f;

        protected static readonly Color AssistanceColor = Color.Yellow;
        /// <summary>
        /// One static brush shared by every instance.
        /// </summary>
        protected static readonly SolidBrush AssistanceBrush = new SolidBrush(AssistanceColor);

        /// <summary>
        /// The ROI starts empty and not created. InitializeROIDataFields does not read the image
        /// rectangle, so running it first is harmless.
        /// </summary>
        protected SingleROI(Rectangle imageRectangle)
        {
            this.InitializeROIDataFields();

            _imageRectangle = imageRectangle;
            this.PixelMinX = imageRectangle.Left;
            this.PixelMinY = imageRectangle.Top;
            this.PixelMaxX = imageRectangle.Width - 1;
            this.PixelMaxY = imageRectangle.Height - 1;
        }

        /// <summary>
        /// Copies the derived state instead of recomputing it, so no events are raised. The pen,
        /// both paths, both point arrays and the caption get their own clones. The hover info,
        /// alignment and rectangles are copied by value.
        /// </summary>
        protected SingleROI(SingleROI singleROI)
            : base(singleROI)
        {
            _imageRectangle = singleROI._imageRectangle;
            this.PixelMinX = singleROI.PixelMinX;
            this.PixelMinY = singleROI.PixelMinY;
            this.PixelMaxX = singleROI.PixelMaxX;
            this.PixelMaxY = singleROI.PixelMaxY;

            this.MouseEnter = singleROI.MouseEnter;
            this.MouseLocation = singleROI.MouseLocation;

            _hoverInfo = singleROI._hoverInfo;

            _alignInfo = singleROI._alignInfo;
            _mode = singleROI._mode;

            _scale = singleROI._scale;
            _scaleHalf = singleROI._scaleHalf;
            _scaleInverse = singleROI._scaleInverse;

            _sizeHandleWidth = singleROI._sizeHandleWidth;
            _sizeHandleWidthHalf = singleROI._sizeHandleWidthHalf;

            _lineTestPen = singleROI._lineTestPen != null ? (Pen)singleROI._lineTestPen.Clone() : null;

            _bright = singleROI._bright;
            _bold = singleROI._bold;
            _visible = singleROI._visible;
            _currentColor = singleROI._currentColor;

            _created = singleROI._created;

            _originalGP = singleROI._originalGP != null ? (GraphicsPathWrp)singleROI._originalGP.Clone() : null;

            _alignedPathPoints = singleROI._alignedPathPoints != null ? (PointF[])singleROI._alignedPathPoints.Clone() : null;

            _alignedPixelPoints = singleROI._alignedPixelPoints != null ? (Point[])singleROI._alignedPixelPoints.Clone() : null;
            _alignedPixelPointsBound = singleROI._alignedPixelPointsBound;
            _alignedPixelPointsBoundArea = singleROI._alignedPixelPointsBoundArea;

            _drawingGP = singleROI._drawingGP != null ? (GraphicsPathWrp)singleROI._drawingGP.Clone() : null;

            _caption = singleROI._caption != null ? (Caption)singleROI._caption.Clone() : null;
        }

        /// <summary>
        /// Resets only the geometry and the Created flag; alignment, mode, scale and caption are
        /// left as they are, and no event is raised.
        /// </summary>
        private void InitializeROIDataFields()
        {
            _created = false;

            _originalGP = new GraphicsPathWrp(FillMode.Winding);

            _alignedPathPoints = new PointF[0];

            _alignedPixelPoints = new Point[0];
            _alignedPixelPointsBound = new Rectangle();
            _alignedPixelPointsBoundArea = 0;

            _drawingGP = new GraphicsPathWrp(FillMode.Winding);
        }
        #endregion

        #region [Translate Method]
        protected virtual void DragMove(Point destPoint)
        {
            // Caution : this.DragTest() Method invoke earlier than this Method.
            PointF ptOffset = PointF.Subtract(destPoint, this.HoverInfo.Offset);
            // The target position is the pointer minus the stored offset, and the move is its
            // difference from the last hover point.
            SizeF sizeOffset = new SizeF(ptOffset.X - _hoverInfo.Point.X, ptOffset.Y - _hoverInfo.Point.Y);

            RectangleF bound = ROI.CalcBound(this.OriginalGP.PathPoints);
            RectangleF rectTry = new RectangleF(bound.X + sizeOffset.Width, bound.Y + sizeOffset.Height, bound.Width, bound.Height);
            SizeF adjustSizeOffset = new SizeF();
            // Clamping example: the bound is at X 5 with width 20, the last point is (100,100),
            // the offset is zero, and the pointer moves to (90,100). The move of -10 would put X
            // at -5, so it is cut to -5 and the stored offset becomes (5,0). At the next pointer
            // position of 95, 95 - 5 - 90 gives no move, so the shape stays put until the pointer
            // returns past the point where the clamping began.
            if (rectTry.Left < this.PixelMinX)
            {
                sizeOffset.Width -= rectTry.X;
                adjustSizeOffset.Width -= rectTry.X; // 영역의 침범 정도에 따른 영역의 외쪽 경계의 가감
            }
            else if (rectTry.Right > this.PixelMaxX)
            {
                sizeOffset.Width -= rectTry.Right - this.PixelMaxX;
                adjustSizeOffset.Width -= rectTry.Right - this.PixelMaxX; // 영역의 침범 정도에 따른 영역의 오른쪽 경계의 가감
            }
            if (rectTry.Top < this.PixelMinY)
            {
                sizeOffset.Height -= rectTry.Y;
                adjustSizeOffset.Height -= rectTry.Y; // 영역의 침범 정도에 따른 영역의 위쪽 경계의 가감
            }
            else if (rectTry.Bottom > this.PixelMaxY)
            {
                sizeOffset.Height -= rectTry.Bottom - this.PixelMaxY;
                adjustSizeOffset.Height -= rectTry.Bottom - this.PixelMaxY; // 영역의 침범 정도에 따른 영역의 아래쪽 경계의 가감
            }

            // A moved clone is assigned through OriginalGP so the setter realigns, redraws and
            // raises change events. The hover fields are then written directly, bypassing the
            // HoverInfo setter's redraw.
            Matrix m = new Matrix();
            m.Translate(sizeOffset.Width, sizeOffset.Height);
            GraphicsPathWrp gp = (GraphicsPathWrp)this.OriginalGP.Clone();
            gp.Transform(m);
            this.OriginalGP = gp;
            _hoverInfo.Point = destPoint;
            _hoverInfo.Offset = adjustSizeOffset;
        }

        public virtual void Translate(float offsetX, float offsetY)
        {
            // Ignored unless the ROI is non-empty, created and in Edit mode.
            if (this.IsEmpty || this.Created == false || this.Mode != ROI_Mode.Edit)
                return;

            RectangleF bound = ROI.CalcBound(this.OriginalGP.PathPoints);
            RectangleF rectTry = new RectangleF(bound.X + offsetX, bound.Y + offsetY, bound.Width, bound.Height);
            // Unlike DragMove, no overshoot is remembered. With the bound's right edge at 745 and
            // offsetX 10, the right edge would reach 755, past 751, so offsetX becomes 6.
            if (rectTry.Left < this.PixelMinX)
            {
                offsetX -= rectTry.X;
            }
            else if (rectTry.Right > this.PixelMaxX)
            {
                offsetX -= rectTry.Right - this.PixelMaxX;
            }
            if (rectTry.Top < this.PixelMinY)
            {
                offsetY -= rectTry.Y;
            }
            else if (rectTry.Bottom > this.PixelMaxY)
            {
                offsetY -= rectTry.Bottom - this.PixelMaxY;
            }

            Matrix m = new Matrix();
            m.Translate(offsetX, offsetY);
            GraphicsPathWrp gp = (GraphicsPathWrp)this.OriginalGP.Clone();
            gp.Transform(m);
            this.OriginalGP = gp;

            // The shape moved under a pointer that did not, so the hover state is recomputed.
            HoverTest(this.MouseLocation);
        }
        #endregion

        #region [Graphics Method]
        protected virtual void UpdateDrawings()
        {
            // Does nothing while the ROI is empty or not yet created.
            if (IsEmpty || Created == false)
                return;

            GraphicsPath gp = new GraphicsPath(FillMode.Winding);
            gp.AddPolygon(_alignedPathPoints);
            Matrix m = new Matrix();
            m.Scale(this.Scale, this.Scale);
            // With scale 4, image point (10,20) becomes (40,80) and then (42,82) after the
            // appended half-scale shift.
            m.Translate(this.ScaleHalf, this.ScaleHalf, MatrixOrder.Append);
            gp.Transform(m);
            DrawingGP = new GraphicsPathWrp(gp);

            UpdateCaptionLocation();
        }

        protected virtual void SetAlignment(AlignInfo alignInfo)
        {
            // Shifts are applied before rotation, so the rotation centre MatchedPoint is used as
            // given, not shifted.
            _alignedPathPoints = _originalGP.PathPoints;

            if (alignInfo.OffsetX != 0 || alignInfo.OffsetY != 0)
            {
                for (int i = 0; i < _alignedPathPoints.Length; i++)
                {
                    _alignedPathPoints[i].X += alignInfo.OffsetX;
                    _alignedPathPoints[i].Y += alignInfo.OffsetY;
                }
            }

            if (alignInfo.OffsetR != 0)
            {
                // The rotation is by -OffsetR radians about MatchedPoint. With OffsetR = π/2 and
                // MatchedPoint (0,0), cos is 0 and sin is -1, so (1,0) goes to (0,-1).
                float cos = (float)System.Math.Cos(-alignInfo.OffsetR);
                float sin = (float)System.Math.Sin(-alignInfo.OffsetR);
                for (int i = 0; i < _alignedPathPoints.Length; i++)
                {
                    float dx = _alignedPathPoints[i].X - alignInfo.MatchedPoint.X;
                    float dy = _alignedPathPoints[i].Y - alignInfo.MatchedPoint.Y;
                    _alignedPathPoints[i].X = alignInfo.MatchedPoint.X + (dx * cos - dy * sin);
                    _alignedPathPoints[i].Y = alignInfo.MatchedPoint.Y + (dx * sin + dy * cos);
                }
            }

            _alignedPixelPoints = CalcPixelPoints(_alignedPathPoints);
            _alignedPixelPointsBound = CalcPixelPointsBound(_alignedPixelPoints);
            _alignedPixelPointsBoundArea = _alignedPixelPointsBound.Width * _alignedPixelPointsBound.Height;
        }

        /// <summary>
        /// Draws a filled circle centred on the point. The big variant is 1.5 times wider, so 9
        /// becomes 13.5.
        /// </summary>
        protected void DrawSizeHandle(Graphics graphics, PointF handleCenter, Brush brush, bool big)
        {
            float width = SizeHandleWidth;
            float halfWidth = SizeHandleWidthHalf;
            if (big)
            {
                width *= 1.5f;
                halfWidth *= 1.5f;
            }
            graphics.FillEllipse(brush, new RectangleF(
                handleCenter.X - halfWidth,
                handleCenter.Y - halfWidth,
                width,
                width));
        }

        /// <summary>
        /// The outline is 2 pixels wider than the handle, so a handle painted over it leaves a
        /// 1-pixel black ring.
        /// </summary>
        protected void DrawSizeHandleOutline(Graphics graphics, PointF handleCenter, bool big)
        {
            float width = SizeHandleWidth;
            float halfWidth = SizeHandleWidthHalf;
            if (big)
            {
                width *= 1.5f;
                halfWidth *= 1.5f;
            }
            width += 2.0f;
            halfWidth += 1.0f;
            graphics.FillEllipse(Brushes.Black, new RectangleF(
                handleCenter.X - halfWidth,
                handleCenter.Y - halfWidth,
                width,
                width));
        }

        /// <summary>
        /// The hit area is a square whose edges count as inside. With half width 4.5 and centre
        /// (100,100), the point (104,104) hits even though it lies 5.66 from the centre, outside
        /// the drawn circle.
        /// </summary>
        protected bool IsInsideSizeHandle(PointF handleCenter, PointF testPoint, bool big)
        {
            if (big)
            {
                float margin = SizeHandleWidthHalf * 1.5f;
                return handleCenter.X - margin <= testPoint.X
                    && handleCenter.Y - margin <= testPoint.Y
                    && handleCenter.X + margin >= testPoint.X
                    && handleCenter.Y + margin >= testPoint.Y;
            }
            else
            {
                return handleCenter.X - _sizeHandleWidthHalf <= testPoint.X
                    && handleCenter.Y - _sizeHandleWidthHalf <= testPoint.Y
                    && handleCenter.X + _sizeHandleWidthHalf >= testPoint.X
                    && handleCenter.Y + _sizeHandleWidthHalf >= testPoint.Y;
            }
        }

        protected Point CalcUnscaledPoint(Point mouseLocation)
        {
            // Converts screen to image coordinates with truncation toward zero; at scale 4,
            // (42,83) becomes (10,20).
            return new Point((int)(mouseLocation.X * ScaleInverse), (int)(mouseLocation.Y * ScaleInverse));
        }

        /// <summary>
        /// The pass colour is used when passFail is true or the ROI is not yet created, and the
        /// fail colour otherwise. Bright adds 55 to each channel, clamped at 255, with alpha forced
        /// to 255, so (0,200,0) becomes (55,255,55).
        /// </summary>
        protected Color CalcColor(bool bright, bool passFail, bool created)
        {
            if (passFail || created == false)
            {
                if (bright)
                {
                    int margin = 55;
                    Color color = this.PassColor;
                    int r = color.R + margin;
                    int g = this.PassColor.G + margin;
                    int b = this.PassColor.B + margin;
                    if (r > byte.MaxValue) r = byte.MaxValue;
                    if (g > byte.MaxValue) g = byte.MaxValue;
                    if (b > byte.MaxValue) b = byte.MaxValue;
                    return Color.FromArgb(byte.MaxValue, r, g, b);
                }
                else
                {
                    return this.PassColor;
                }
            }
            else
            {
                if (bright)
                {
                    int margin = 55;
                    int r = FailColor.R + margin;
                    int g = FailColor.G + margin;
                    int b = FailColor.B + margin;
                    if (r > byte.MaxValue) r = byte.MaxValue;
                    if (g > byte.MaxValue) g = byte.MaxValue;
                    if (b > byte.MaxValue) b = byte.MaxValue;
                    return Color.FromArgb(byte.MaxValue, r, g, b);
                }
                else
                {
                    return FailColor;
                }
            }
        }

        public override Point CalcTagLocation(Size tagSize)
        {
            // The tag sits to the right of the bound at its vertical middle, is pushed out by the
            // handle width, and is centred on its own height. It is then clamped inside the zoomed
            // image.
            PointF di = ROI.CalcDrawingPoint(new PointF(this.AlignedPixelPointsBound.Right, this.AlignedPixelPointsBound.Top
                + this.AlignedPixelPointsBound.Height / 2), this.Scale);
            di.X += this.SizeHandleWidth;
            di.Y -= tagSize.Height / 2;
            RectangleF imgRect = new RectangleF(0, 0, this.ImageRectangle.Width * this.Scale, this.ImageRectangle.Height * this.Scale);
            if (di.X < imgRect.Left)
                di.X = imgRect.Left;
            if (di.X > imgRect.Right - tagSize.Width)
                di.X = imgRect.Right - tagSize.Width;
            if (di.Y < imgRect.Top)
                di.Y = imgRect.Top;
            if (di.Y > imgRect.Bottom - tagSize.Height)
                di.Y = imgRect.Bottom - tagSize.Height;
            return Point.Round(di);
        }

        protected virtual void UpdateCaptionLocation()
        {
            //bound 기준으로 비교...
            PointF ptCaption;

            // The caption is placed one handle width below the lowest drawing point, with its
            // right end at that point's X but never left of the bound's zoomed left edge. The
            // image clamps run last, so they override the bound rule.
            int left = (int)ROI.CalcDrawingPoint(this.AlignedPixelPointsBound.Location, this.Scale).X;
            ptCaption = CalcBottommostPoint(this.DrawingGP.PathPoints);
            ptCaption.X -= this.Caption.Size.Width;
            if (ptCaption.X < left)
                ptCaption.X = left;

            ptCaption.Y += this.SizeHandleWidth;
            RectangleF imgRect = new RectangleF(0, 0, this.ImageRectangle.Width * this.Scale, this.ImageRectangle.Height * this.Scale);
            if (ptCaption.X < imgRect.Left)
                ptCaption.X = imgRect.Left;
            if (ptCaption.X > imgRect.Right - this.Caption.Size.Width)
                ptCaption.X = imgRect.Right - this.Caption.Size.Width;
            if (ptCaption.Y < imgRect.Top)
                ptCaption.Y = imgRect.Top;
            if (ptCaption.Y > imgRect.Bottom - this.Caption.Size.Height)
                ptCaption.Y = imgRect.Bottom - this.Caption.Size.Height;

            this.Caption.Location = ptCaption;
        }

        protected virtual void UpdateCaptionLocation2()
        {
            // An alternative placement: above and to the left of the leftmost drawing point,
            // clamped inside the zoomed image.
            PointF ptCaption = CalcLeftmostPoint(this.DrawingGP.PathPoints);
            ptCaption.X -= this.SizeHandleWidth;
            ptCaption.Y -= (this.Caption.Size.Height + this.SizeHandleWidth);
            RectangleF imgRect = new RectangleF(0, 0, this.ImageRectangle.Width * this.Scale, this.ImageRectangle.Height * this.Scale);
            if (ptCaption.X < imgRect.Left)
                ptCaption.X = imgRect.Left;
            if (ptCaption.X > imgRect.Right - this.Caption.Size.Width)
                ptCaption.X = imgRect.Right - this.Caption.Size.Width;
            if (ptCaption.Y < imgRect.Top)
                ptCaption.Y = imgRect.Top;
            if (ptCaption.Y > imgRect.Bottom - this.Caption.Size.Height)
                ptCaption.Y = imgRect.Bottom - this.Caption.Size.Height;

            this.Caption.Location = ptCaption;
        }
        #endregion

        protected override void UpdateAutoBright()
        {
            // Only when AutoBright is on, the ROI is bright while hovered by any hover type other
            // than Rotate.
            if (this.AutoBright)
            {
                _bright = _hoverInfo.Hover && (_hoverInfo.Type != ROI_Hover.Rotate);
            }
        }
    }
}
