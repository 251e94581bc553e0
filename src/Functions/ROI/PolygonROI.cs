/*
 * A polygon region of interest on an image that the user draws and edits with the mouse. The
 * vertices live in pixel coordinates in a PolygonPointManager. While the shape is being clicked
 * out, GetVirtualGP turns those points into a scaled, closed DrawingGP for display. Once the
 * points form a polygon they are committed to OriginalGP, whose setter clamps them to the pixel
 * range. The mouse handlers move the ROI between drawing, editing and a "fix mode", which is
 * entered when a drag leaves the vertices invalid. Conversions to rectangle and circle ROIs build
 * a fitting shape that is forced to stay inside the pixel range.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using ImageLib.Params;

namespace ImageLib.Functions.ROI
{
    using Matrix = System.Drawing.Drawing2D.Matrix;

    /// <summary>
    /// Polygon ROI with rotation support. It also implements type conversion to the other areal ROI
    /// kinds through TypeConvertTo.
    /// </summary>
    public class PolygonROI : RotatableROI, ITypeConvertableArealROI
    {
        /// <summary>
        /// Upper bound on vertex count. The constructor checks it when accepting originalData, the
        /// click handlers check it before inserting, and HoverTest only offers edges for insertion
        /// while the count is below it.
        /// </summary>
        public readonly int MaxPointCount = SystemParam.MAX_POLYGON_POINTS_COUNT;

        /// <summary>
        /// Vertex list in pixel coordinates, with a current index and point used by every mouse
        /// handler. UpdatePolygonPt replaces it after a move or rotate.
        /// </summary>
        private PolygonPointManager _polygonPt;
        /// <summary>
        /// True while a vertex drag, move or rotate has left the vertices invalid (redundant pixel
        /// or not a polygon). A left release on a free pixel, MouseLeave, or a switch to View mode
        /// ends it.
        /// </summary>
        private bool _fixMode;

        public override ROI_TYPE Type { get { return ROI_TYPE.POLYGON; } }

        /// <summary>
        /// Switching to View finishes any edit in progress. A shape that was never created and is
        /// not in fix mode has its clicked points discarded and an empty drawing path. In fix mode,
        /// a still-invalid current vertex is replaced through AlternatePoint before the shape is
        /// committed.
        /// </summary>
        public override ROI_Mode Mode
        {
            get { return base.Mode; }
            set
            {
                // Only an actual change of mode triggers the clean-up, so repeating the same value
                // is a no-op.
                if (Mode != value)
                {
                    // Switching from "Edit mode" to "View mode"
                    if (value == ROI_Mode.View)
                    {
                        if (!_fixMode)
                        {
                            if (!Created)
                            {
                                // Data fields should be initialized for proper creation when this ROI isn't modifying
                                InitializeROIDataFields();
                                DrawingGP = new GraphicsPathWrp(FillMode.Winding);
                            }
                            if (Modifying)
                            {
                                ModificationEnd();
                            }
                        }
                        else
                        {
                            if (Modifying)
                            {
                                if (_polygonPt.CheckPixelRedundancy(_polygonPt.CurrentIndex) || !_polygonPt.IsPolygon)
                                {
                                    _polygonPt.AlternatePoint(_polygonPt.CurrentIndex);
                                }
                                Created = true;
                                OriginalGP = new GraphicsPathWrp(_polygonPt.GraphicsPath);
                                _fixMode = false;
                                ModificationEnd();
                            }
                        }
                    }
                    // The base mode is assigned last, so the clean-up above still runs while Mode
                    // reads as Edit.
                    base.Mode = value;
                }
            }
        }

        protected override GraphicsPathWrp OriginalGP             // Original data used for calculation and data carrying
        {
            get { return base.OriginalGP; }
            // A null or empty path resets the point data unless fix mode is on. DragVertex and
            // UpdatePolygonPt rely on this: they set _fixMode first, then assign an empty path,
            // and the vertices survive for the user to repair. A non-empty path has its
            // out-of-range points limited to the pixel bounds before it is stored.
            set
            {
                // Make sure this ROI is limited in image scope
                if (value == null || value.PointCount == 0)
                {
                    if (!_fixMode)
                    {
                        InitializeROIDataFields();
                    }
                }
                else
                {
                    value.LimitOutsidePoints(PixelMinX, PixelMaxX, PixelMinY, PixelMaxY);
                }
                base.OriginalGP = value;
            }
        }

        public PolygonROI(int imageWidth, int imageHeight)
            :this(new Rectangle(0, 0, imageWidth, imageHeight), 0, false, null)
        { }

        public PolygonROI(int imageWidth, int imageHeight, float rotateAngleD, bool rotateLock, PointF[] originalData)
            : this(new Rectangle(0, 0, imageWidth, imageHeight), rotateAngleD, rotateLock, originalData)
        { }

        public PolygonROI(Rectangle imageRectangle)
            : this(imageRectangle, 0, false, null)
        { }

        /// <summary>
        /// Images under 5 pixels wide or high return before any point data is set up here.
        /// Otherwise originalData is used only if it has 1 to MaxPointCount points, its pixel bound
        /// lies within the pixel limits and image size, and the points form a polygon. In every
        /// other case the ROI starts empty and not created.
        /// </summary>
        public PolygonROI(Rectangle imageRectangle, float rotateAngleD, bool rotateLock, PointF[] originalData)
            : base(imageRectangle, rotateAngleD, rotateLock, originalData)
        {
            if (imageRectangle.Width < 5 || imageRectangle.Height < 5)
            {
                return;
            }
            InitializeROIDataFields();
            if (originalData != null && originalData.Length > 0 && originalData.Length <= MaxPointCount)
            {
                Point[] ptArr       = CalcPixelPoints(originalData);
                Rectangle ptBound   = CalcPixelPointsBound(ptArr);
                // Rectangle Right and Bottom are exclusive, hence the -1. For example, a bound at
                // X=10 with Width=5 has Right=15, while its last pixel is 14.
                if (ptBound.Left >= PixelMinX && ptBound.Top >= PixelMinY && ptBound.Right - 1 <= PixelMaxX && ptBound.Bottom - 1 <= PixelMaxY
                    && ptBound.Width <= ImageRectangle.Width && ptBound.Height <= ImageRectangle.Height)
                {
                    _polygonPt = new PolygonPointManager(imageRectangle, MaxPointCount, originalData);
                    if (_polygonPt.IsPolygon)
                    {
                        Created     = true;
                        OriginalGP  = new GraphicsPathWrp(_polygonPt.GraphicsPath);
                        // Returning here skips the empty-ROI fallback below.
                        return;
                    }
                }
            }
            // Fallback for rejected or absent data: a fresh point manager, Created false, and an
            // empty winding path.
            _polygonPt  = new PolygonPointManager(ImageRectangle, MaxPointCount);
            Created     = false;
            OriginalGP  = new GraphicsPathWrp(FillMode.Winding);
        }

        /// <summary>
        /// Used by Clone. The base copies its own state, the point manager is duplicated through
        /// its Clone, and the fix-mode flag is carried over.
        /// </summary>
        private PolygonROI(PolygonROI polygonROI)
            : base(polygonROI)
        {
            _polygonPt      = (PolygonPointManager)polygonROI._polygonPt.Clone();
            _fixMode        = polygonROI._fixMode;
        }

        /// <summary>
        /// Resets to an empty point manager and clears fix mode. The constructor, the View-mode
        /// switch and the OriginalGP setter use it.
        /// </summary>
        private void InitializeROIDataFields()
        {
            _polygonPt  = new PolygonPointManager(ImageRectangle, MaxPointCount);
            _fixMode    = false;
        }

        public override object Clone()
        {
            return new PolygonROI(this);
        }

        /// <summary>
        /// Each stroke is drawn twice: first with a wider black shadow pen, then with the ROI
        /// colour on top, for contrast. Handle outlines go down before the shadow and handles after
        /// it, so the layering from back to front is handle outline, shadow, handle, outline.
        /// </summary>
        public override void Draw(Graphics graphics, bool passFail)
        {
            if (!Visible)
            {
                return;
            }
            CurrentColor        = CalcColor(Bright, passFail, Created);
            Brush solidBrush    = new SolidBrush(CurrentColor);
            Pen outlinePen      = new Pen(CurrentColor, Bold ? 5 : 2);
            Pen shadowPen       = new Pen(Color.Black, Bold ? 6.5f : 3.5f);
            PointF[] drawingPoints;
            int i;
            switch (Mode)
            {
                case ROI_Mode.Edit:
                    // GetVirtualGP appends point 0 again at the end of the path, so starting the
                    // loop at 1 still leaves exactly one handle on the first vertex.
                    if (!_polygonPt.IsPolygon)  // Draw in modification mode (by click)
                    {
                        drawingPoints = DrawingGP.PathPoints;
                        for (i = 1; i < drawingPoints.Length; i++)  // Outline of handles (skip the 0th point)
                        {
                            DrawSizeHandleOutline(graphics, drawingPoints[i], false);
                        }
                        DrawingGP.DrawPath(graphics, shadowPen);
                        for (i = 1; i < drawingPoints.Length; i++)  // Handles (skip the 0th point)
                        {
                            DrawSizeHandle(graphics, drawingPoints[i], solidBrush, false);
                        }
                        DrawingGP.DrawPath(graphics, outlinePen);
                        // The caption is shown only for a created shape. In fix mode after a
                        // broken vertex drag, Created is false and no caption appears.
                        if (Created)
                        {
                            Caption.Color = CurrentColor;
                            Caption.Draw(graphics);
                        }
                    }
                    else                        // Draw in edit mode (after modification)
                    {
                        drawingPoints = DrawingGP.PathPoints;
                        for (i = 0; i < drawingPoints.Length; i++)  // Outline of handles
                        {
                            DrawSizeHandleOutline(graphics, drawingPoints[i], false);
                        }
                        DrawingGP.DrawPath(graphics, shadowPen);
                        for (i = 0; i < drawingPoints.Length; i++)  // Handles
                        {
                            DrawSizeHandle(graphics, drawingPoints[i], solidBrush, false);
                        }
                        DrawingGP.DrawPath(graphics, outlinePen);
                        if (Created)
                        {
                            Caption.Color = CurrentColor;
                            Caption.Draw(graphics);
                        }
                        // Draw hover highlight effect
                        if (HoverInfo.Type == ROI_Hover.Poly_Vertex)
                        {
                            // PartIndex is the vertex or rotate index that HoverTest stored, so it
                            // indexes the same drawing points.
                            DrawSizeHandleOutline(graphics, drawingPoints[HoverInfo.PartIndex], true);
                            DrawSizeHandle(graphics, drawingPoints[HoverInfo.PartIndex], AssistanceBrush, true);
                        }
                        else if (HoverInfo.Type == ROI_Hover.Rotate)
                        {
                            DrawRotateCenter(graphics);
                            DrawRotateHandle(graphics, drawingPoints[HoverInfo.PartIndex]);
                        }
                    }
                    break;
                // View mode draws only the outline and caption, with no handles or hover effects.
                case ROI_Mode.View: // View mode
                    DrawingGP.DrawPath(graphics, shadowPen);
                    DrawingGP.DrawPath(graphics, outlinePen);
                    Caption.Color = CurrentColor;
                    Caption.Draw(graphics);
                    break;
            }
        }

        /// <summary>
        /// Nothing happens outside Edit mode, when hidden, before the pointer has entered
        /// (MouseMove sets MouseEnter), or with no button. Only a left press outside fix mode acts.
        /// </summary>
        public override void MouseDown(MouseButtons mouseButton, Point mouseLocation)
        {
            MouseLocation = mouseLocation;
            if (Mode != ROI_Mode.Edit || !Visible || !MouseEnter || mouseButton == MouseButtons.None)
            {
                return;
            }
            if (!_fixMode && mouseButton == MouseButtons.Left)
            {
                Point unscaled = CalcUnscaledPoint(MouseLocation);
                // On a created shape, the press starts a modification, so a following MouseMove
                // with the left button held goes to Drag. On an edge, HoverTest set CurrentIndex
                // to the edge's start vertex i, so inserting at i+1 places the new vertex between
                // i and i+1. The hover becomes that vertex with zero offset so it can be dragged
                // at once.
                if (Created)
                {
                    // Start modification
                    if (HoverInfo.Type == ROI_Hover.Poly_Vertex || HoverInfo.Type == ROI_Hover.Inside || HoverInfo.Type == ROI_Hover.Rotate)
                    {
                        ModificationStart();
                    }
                    else if (HoverInfo.Type == ROI_Hover.Poly_Line && _polygonPt.Count < MaxPointCount)
                    {
                        // Add a new point
                        ModificationStart();
                        _polygonPt.Insert(_polygonPt.CurrentIndex + 1, unscaled);
                        OriginalGP  = new GraphicsPathWrp(_polygonPt.GraphicsPath);
                        HoverInfo   = new HoverInfo(ROI_Hover.Poly_Vertex, true, unscaled, new SizeF(), _polygonPt.CurrentIndex);
                    }
                }
                else    // If it hasn't been created yet, treat the left-click as a "registration and new addition" of points.
                {
                    // A count of one is the state that right-click undo returns to when it ends
                    // the modification, so this click begins a new drawing session.
                    if (_polygonPt.Count == 1)
                    {
                        ModificationStart();
                    }
                    // A click on a pixel already used by another vertex is ignored. Otherwise a
                    // copy of the current point is inserted after it, which fixes the clicked
                    // position and leaves a point for MouseMove to keep moving.
                    if (!_polygonPt.CheckPixelRedundancy(_polygonPt.CurrentIndex))
                    {
                        // When the limit is reached, a click finishes the shape instead, provided
                        // the points already form a polygon.
                        if (_polygonPt.Count < MaxPointCount)
                        {
                            _polygonPt.Insert(_polygonPt.CurrentIndex + 1, _polygonPt.CurrentPoint);
                            DrawingGP = new GraphicsPathWrp(GetVirtualGP());
                        }
                        else if (_polygonPt.IsPolygon)
                        {
                            // Register points and notify the completion of creation
                            _fixMode    = false;
                            // The offset is mouse position minus vertex, so a drag that continues
                            // from here keeps the same grab distance.
                            HoverInfo   = new HoverInfo(ROI_Hover.Poly_Vertex, true, unscaled, new SizeF(unscaled.X - _polygonPt.CurrentPoint.X, unscaled.Y - _polygonPt.CurrentPoint.Y), _polygonPt.CurrentIndex);
                            Created     = true;
                            OriginalGP  = new GraphicsPathWrp(_polygonPt.GraphicsPath);
                            ModificationEnd();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Left release ends a modification on a created shape. Right release deletes a vertex on a
        /// created shape, or undoes the last placed point while drawing. In fix mode, only a left
        /// release on a free pixel is handled.
        /// </summary>
        public override void MouseUp(MouseButtons mouseButton, Point mouseLocation)
        {
            MouseLocation = mouseLocation;
            if (Mode != ROI_Mode.Edit || !Visible || !MouseEnter)
            {
                return;
            }
            if (!_fixMode)
            {
                if (mouseButton == MouseButtons.Left)
                {
                    if (Created)
                    {
                        // Modification done
                        ModificationEnd();
                    }
                }
                else if (mouseButton == MouseButtons.Right)
                {
                    if (Created)
                    {
                        if (!Modifying)
                        {
                            ModificationStart();
                            if (HoverInfo.Type == ROI_Hover.Poly_Vertex)
                            {
                                // Delete the point only if the hovering point has been determined by this right click
                                int number = _polygonPt.CurrentIndex;
                                // HoverTest is rerun at the release point. The delete proceeds
                                // only if the pointer still resolves to the same vertex that was
                                // hovered before.
                                HoverTest(MouseLocation);
                                if (HoverInfo.Type == ROI_Hover.Poly_Vertex && number == _polygonPt.CurrentIndex)
                                {
                                    PointF movedPoint = _polygonPt[_polygonPt.CurrentIndex];
                                    _polygonPt.RemoveAt(_polygonPt.CurrentIndex);
                                    // The removal is kept only if the remaining points still form
                                    // a polygon. Otherwise the removed point is put back at its
                                    // old index.
                                    if (_polygonPt.IsPolygon)
                                    {
                                        HoverInfo hov   = HoverInfo;
                                        hov.Type        = ROI_Hover.Inside;
                                        // HoverInfo is a struct returned by a property, so it is
                                        // copied, changed and assigned back.
                                        HoverInfo       = hov;            // Cannot edit the struct directly and have it assigned
                                        OriginalGP      = new GraphicsPathWrp(_polygonPt.GraphicsPath);
                                        HoverTest(MouseLocation);
                                    }
                                    else
                                    {
                                        _polygonPt.Insert(number, movedPoint);
                                    }
                                }
                            }
                            ModificationEnd();
                        }
                    }
                    else if (_polygonPt.Count > 1)
                    {
                        // While drawing, the current point is removed and the current point is
                        // moved to the cursor, which takes back the last placed vertex. When only
                        // one point is left, the drawing session ends.
                        _polygonPt.RemoveAt(_polygonPt.CurrentIndex);
                        _polygonPt.CurrentPoint = CalcUnscaledPoint(MouseLocation);
                        DrawingGP = new GraphicsPathWrp(GetVirtualGP());
                        if (_polygonPt.Count == 1)
                        {
                            // Modification done
                            ModificationEnd();
                        }
                    }
                }
            }
            else if (mouseButton == MouseButtons.Left && !_polygonPt.CheckPixelRedundancy(_polygonPt.CurrentIndex))
            {
                // Fix modification done
                if (Created)
                {
                    // A created shape here was in fix mode only because of a redundant pixel, so
                    // releasing on a free pixel simply leaves fix mode. A shape that stopped being
                    // a polygon is recreated only if it is one again.
                    _fixMode = false;
                    ModificationEnd();
                }
                else if (_polygonPt.IsPolygon)
                {
                    _fixMode    = false;
                    Point unscaled = CalcUnscaledPoint(MouseLocation);
                    HoverInfo   = new HoverInfo(ROI_Hover.Poly_Vertex, true, unscaled, new SizeF(unscaled.X - _polygonPt.CurrentPoint.X, unscaled.Y - _polygonPt.CurrentPoint.Y), _polygonPt.CurrentIndex);
                    Created     = true;
                    OriginalGP  = new GraphicsPathWrp(_polygonPt.GraphicsPath);
                    ModificationEnd();
                }
            }
        }

        /// <summary>
        /// Every move marks the pointer as inside. Outside Edit mode only hover state is updated.
        /// In Edit mode a created shape is dragged while the left button is held, or hover-tested
        /// otherwise. An uncreated shape has its current point follow the cursor.
        /// </summary>
        public override void MouseMove(MouseButtons mouseButton, Point mouseLocation)
        {
            MouseLocation = mouseLocation;
            MouseEnter = true;
            if (!Visible)
            {
                return;
            }
            if (Mode != ROI_Mode.Edit)
            {
                HoverTest(MouseLocation);
                return;
            }
            Point unscaled = CalcUnscaledPoint(MouseLocation);
            if (!_fixMode)
            {
                if (Created)
                {
                    if (mouseButton.HasFlag(MouseButtons.Left))
                    {
                        // Manage dragging
                        Drag(unscaled);
                    }
                    else
                    {
                        // Manage hovering
                        HoverTest(MouseLocation);
                    }
                }
                else
                {
                    // The stored grab offset is subtracted and the result is clamped per axis. For
                    // example, with pixel X limits 0 and 639, an X of -3 becomes 0 and an X of 700
                    // becomes 639.
                    Point pixel             = CalcPixelPoint(PointF.Subtract(unscaled, HoverInfo.Offset));
                    if (pixel.X < PixelMinX)     pixel.X = PixelMinX;
                    else if (pixel.X > PixelMaxX) pixel.X = PixelMaxX;
                    if (pixel.Y < PixelMinY)     pixel.Y = PixelMinY;
                    else if (pixel.Y > PixelMaxY) pixel.Y = PixelMaxY;
                    _polygonPt.CurrentPoint = pixel;
                    DrawingGP               = new GraphicsPathWrp(GetVirtualGP());
                }
            }
            else
            {
                // In fix mode, a created shape keeps dragging without needing the button flag. An
                // uncreated one has its broken vertex follow the cursor until a valid release.
                if (Created)
                {
                    Drag(unscaled);
                }
                else
                {
                    Point pixel             = CalcPixelPoint(PointF.Subtract(unscaled, HoverInfo.Offset));
                    if (pixel.X < PixelMinX)     pixel.X = PixelMinX;
                    else if (pixel.X > PixelMaxX) pixel.X = PixelMaxX;
                    if (pixel.Y < PixelMinY)     pixel.Y = PixelMinY;
                    else if (pixel.Y > PixelMaxY) pixel.Y = PixelMaxY;
                    _polygonPt.CurrentPoint = pixel;
                    DrawingGP               = new GraphicsPathWrp(GetVirtualGP());
                }
            }
        }

        /// <summary>
        /// Clicks only record the location; the actions happen in the down, up and double-click
        /// handlers.
        /// </summary>
        public override void MouseClick(MouseButtons mouseButton, Point mouseLocation)
        {
            MouseLocation = mouseLocation;
        }

        public override void MouseDoubleClick(MouseButtons mouseButton, Point mouseLocation)
        {
            MouseLocation = mouseLocation;
            if (Mode != ROI_Mode.Edit || !Visible || !MouseEnter)
            {
                return;
            }
            // A double-click finishes an uncreated polygon when it lands on the handle of the
            // vertex before the current one.
            if (!_fixMode && mouseButton == MouseButtons.Left
                && !Created && _polygonPt.IsPolygon && IsInsideSizeHandle(DrawingGP.PathPoints[_polygonPt.CurrentIndex - 1], MouseLocation, true))
            {
                // The first click of the double-click inserted a copy of the current point through
                // MouseDown. If that copy equals the previous vertex, it is removed so the polygon
                // ends without a duplicate vertex.
                if (_polygonPt.CurrentPoint == _polygonPt[_polygonPt.CurrentIndex - 1])
                {
                    _polygonPt.RemoveAt(_polygonPt.CurrentIndex);
                }
                Point unscaled  = CalcUnscaledPoint(MouseLocation);
                HoverInfo       = new HoverInfo(ROI_Hover.Poly_Vertex, true, unscaled, new SizeF(unscaled.X - _polygonPt.CurrentPoint.X, unscaled.Y - _polygonPt.CurrentPoint.Y), _polygonPt.CurrentIndex);
                Created         = true;
                OriginalGP      = new GraphicsPathWrp(_polygonPt.GraphicsPath);
                ModificationEnd();
            }
        }

        /// <summary>
        /// Leaving clears hover. If the pointer leaves in the middle of a fix-mode edit, the shape
        /// is committed the same way as a switch to View mode: an invalid current vertex is
        /// replaced through AlternatePoint first.
        /// </summary>
        public override void MouseLeave(Point mouseLocation)
        {
            if (MouseEnter)
            {
                MouseEnter = false;
                HoverInfo = new HoverInfo(ROI_Hover.None, false, CalcUnscaledPoint(mouseLocation), new SizeF());
                if (Modifying && _fixMode)
                {
                    if (_polygonPt.CheckPixelRedundancy(_polygonPt.CurrentIndex) || !_polygonPt.IsPolygon)
                    {
                        _polygonPt.AlternatePoint(_polygonPt.CurrentIndex);
                    }
                    Created = true;
                    OriginalGP = new GraphicsPathWrp(_polygonPt.GraphicsPath);
                    _fixMode = false;
                    ModificationEnd();
                }
            }
        }

        /// <summary>
        /// When the scaled bound is shorter than the tag, the tag is centred vertically beside the
        /// bound's right edge. Otherwise it sits right of the rightmost drawing point and is raised
        /// so its bottom stays within the bound. For example, Scale 2 and Bottom 100 give
        /// gridBottom 201; a tag at Y 190 with height 20 has bottom 210 and is moved up by 9 to
        /// 181.
        /// </summary>
        public override Point CalcTagLocation(Size tagSize)
        {
            PointF suggestedTLPoint;
            if (AlignedPixelPointsBound.Height * Scale < tagSize.Height)
            {
                suggestedTLPoint = CalcDrawingPoint(new PointF(AlignedPixelPointsBound.Right, AlignedPixelPointsBound.Top + AlignedPixelPointsBound.Height / 2), Scale);
                suggestedTLPoint.X += SizeHandleWidth;
                suggestedTLPoint.Y -= tagSize.Height / 2;
            }
            else
            {
                suggestedTLPoint = CalcRightmostPoint(DrawingGP.PathPoints);
                suggestedTLPoint.X += SizeHandleWidth;
                // Check whether the bottom of the Tag collides with the grid
                float gridBottom        = (AlignedPixelPointsBound.Bottom + 0.5f) * Scale;
                float tagBottom         = suggestedTLPoint.Y + tagSize.Height;
                if (tagBottom > gridBottom)
                {
                    suggestedTLPoint.Y -= tagBottom - gridBottom;
                }
            }
            // 태그가 이미지의 범위 밖을 벗어나지 않도록 조정한다.
            RectangleF limit = new RectangleF(0, 0, ImageRectangle.Width * Scale, ImageRectangle.Height * Scale);
            // Left is checked before right and top before bottom. A tag larger than the scaled
            // image therefore ends up aligned to the right or bottom edge.
            if (suggestedTLPoint.X < limit.Left)                    suggestedTLPoint.X = limit.Left;
            if (suggestedTLPoint.X > limit.Right - tagSize.Width)   suggestedTLPoint.X = limit.Right - tagSize.Width;
            if (suggestedTLPoint.Y < limit.Top)                     suggestedTLPoint.Y = limit.Top;
            if (suggestedTLPoint.Y > limit.Bottom - tagSize.Height) suggestedTLPoint.Y = limit.Bottom - tagSize.Height;
            return Point.Round(suggestedTLPoint);
        }

        protected override void UpdateCaptionLocation()
        {
            base.UpdateCaptionLocation();
        }

        /// <summary>
        /// Edit mode tests in priority order: vertex handles, then edges (only while another vertex
        /// may be added), then the inside, then rotate handles. The first match sets CurrentIndex
        /// and HoverInfo. A vertex hit stores the offset of the mouse from the original point,
        /// which DragVertex subtracts later.
        /// </summary>
        protected override void HoverTest(Point mouseLocation)
        {
            Point unscaled      = CalcUnscaledPoint(mouseLocation);
            // Do not calculate if invisible or original point is empty
            if (IsEmpty || !Visible || !ImageRectangle.Contains(unscaled) || !MouseEnter)
            {
                HoverInfo       = new HoverInfo(ROI_Hover.None, false, unscaled, new SizeF());
                return;
            }
            if (Mode == ROI_Mode.Edit)      // Edit mode (skip drawing inside if in this mode)
            {
                PointF[] originalPt = OriginalGP.PathPoints;
                PointF[] drawingPt  = DrawingGP.PathPoints;
                // Check the handles in priority
                for (int i = 0; i < drawingPt.Length; i++)
                {
                    // The last argument tells the test whether this handle is the one already
                    // hovered.
                    if (IsInsideSizeHandle(drawingPt[i], mouseLocation, HoverInfo.PartIndex == i))
                    {
                        _polygonPt.CurrentIndex = i;
                        HoverInfo               = new HoverInfo(ROI_Hover.Poly_Vertex, true, unscaled, new SizeF(unscaled.X - originalPt[i].X, unscaled.Y - originalPt[i].Y), _polygonPt.CurrentIndex);
                        return;
                    }
                }
                // Check the line
                if (_polygonPt.Count < MaxPointCount && DrawingGP.IsOutlineVisible(mouseLocation, LineTestPen))
                {
                    // Iterate in a backward order
                    PointF p2           = drawingPt[0];
                    // p2 starts at point 0, so the first pass (i = last) tests the closing edge
                    // last→0 and each later pass tests edge i→i+1. With 4 points, the order is
                    // 3→0, 2→3, 1→2, 0→1.
                    for (int i = drawingPt.Length - 1; i >= 0; i--)
                    {
                        PointF p1       = drawingPt[i];
                        // Each edge gets its own one-line path so the pen-width hit test applies
                        // to that single segment.
                        GraphicsPath path = new GraphicsPath();
                        path.AddLine(p1, p2);
                        if (path.IsOutlineVisible(mouseLocation, LineTestPen))
                        {
                            _polygonPt.CurrentIndex = i;
                            HoverInfo               = new HoverInfo(ROI_Hover.Poly_Line, true, unscaled, new SizeF(), _polygonPt.CurrentIndex);
                            return;
                        }
                        p2              = p1;
                    }
                }
                // Check the inside
                if (DrawingGP.IsVisible(mouseLocation))
                {
                    HoverInfo           = new HoverInfo(ROI_Hover.Inside, true, unscaled, new SizeF());
                    return;
                }
                // Check the rotate handles
                if (!RotateLock)
                {
                    for (int i = 0; i < drawingPt.Length; i++)
                    {
                        if (IsInsideRotateHandle(drawingPt[i], mouseLocation))
                        {
                            _polygonPt.CurrentIndex = i;
                            HoverInfo               = new HoverInfo(ROI_Hover.Rotate, true, unscaled, new SizeF(), _polygonPt.CurrentIndex);
                            return;
                        }
                    }
                }
                HoverInfo               = new HoverInfo(ROI_Hover.None, false, unscaled, new SizeF());
            }
            else                            // View mode
            {
                // Check hovering
                if (DrawingGP.IsOutlineVisible(mouseLocation, LineTestPen))
                {
                    HoverInfo           = new HoverInfo(ROI_Hover.Poly_Line, true, unscaled, new SizeF());
                }
                else if (DrawingGP.IsVisible(mouseLocation))
                {
                    HoverInfo           = new HoverInfo(ROI_Hover.Inside, true, unscaled, new SizeF());
                }
                else
                {
                    HoverInfo           = new HoverInfo(ROI_Hover.None, false, unscaled, new SizeF());
                }
            }
        }

        /// <summary>
        /// While the shape is empty or not yet created, including fix mode, the base update is
        /// skipped. DrawingGP then stays as GetVirtualGP built it.
        /// </summary>
        protected override void UpdateDrawings()
        {
            if (IsEmpty || !Created)
            {
                return;
            }
            base.UpdateDrawings();
        }

        /// <summary>
        /// After the base moves the shape, the vertex list is rebuilt from the resulting data.
        /// Clamping at the image border can merge points, which puts the ROI into fix mode.
        /// </summary>
        protected override void DragMove(Point destPoint)
        {
            base.DragMove(destPoint);
            UpdatePolygonPt();
        }

        protected override void DragRotate(Point destPoint)
        {
            base.DragRotate(destPoint);
            UpdatePolygonPt();
        }

        /// <summary>
        /// Programmatic translate and rotate apply only to a created, non-empty shape in Edit mode.
        /// Like the drag versions, they then rebuild the vertex list.
        /// </summary>
        public override void Translate(float offsetX, float offsetY)
        {
            if (IsEmpty || !Created || Mode != ROI_Mode.Edit)
            {
                return;
            }
            base.Translate(offsetX, offsetY);
            UpdatePolygonPt();
        }

        public override void Rotate(float angle)
        {
            if (IsEmpty || !Created || Mode != ROI_Mode.Edit)
            {
                return;
            }
            base.Rotate(angle);
            UpdatePolygonPt();
        }

        /// <summary>
        /// The drag action is chosen from the hover type set at press time. Edge and None hovers do
        /// nothing.
        /// </summary>
        protected void Drag(Point destPoint)
        {
            switch (HoverInfo.Type)
            {
                case ROI_Hover.Inside:
                    DragMove(destPoint);    break;
                case ROI_Hover.Rotate:
                    DragRotate(destPoint);  break;
                case ROI_Hover.Poly_Vertex:
                    DragVertex(destPoint);  break;
            }
        }

        /// <summary>
        /// The vertex follows the pointer minus the grab offset, clamped to the pixel range. If the
        /// points stop forming a polygon, fix mode starts, Created is cleared and the committed
        /// path is emptied. _fixMode is set before OriginalGP so the setter keeps the vertices. A
        /// redundant pixel also starts fix mode but keeps the shape created and updates its path.
        /// </summary>
        private void DragVertex(Point destPoint)
        {
            Point pixel             = CalcPixelPoint(PointF.Subtract(destPoint, HoverInfo.Offset));
            if (pixel.X < PixelMinX)     pixel.X = PixelMinX;
            else if (pixel.X > PixelMaxX) pixel.X = PixelMaxX;
            if (pixel.Y < PixelMinY)     pixel.Y = PixelMinY;
            else if (pixel.Y > PixelMaxY) pixel.Y = PixelMaxY;
            _polygonPt.CurrentPoint = pixel;
            if (!_polygonPt.IsPolygon)
            {
                _fixMode    = true;
                HoverInfo   = new HoverInfo(ROI_Hover.None, false, destPoint, HoverInfo.Offset);
                Created     = false;
                OriginalGP  = new GraphicsPathWrp(FillMode.Winding);
                ModificationStart();
            }
            else
            {
                if (_polygonPt.CheckPixelRedundancy(_polygonPt.CurrentIndex))
                {
                    _fixMode = true;
                    ModificationStart();
                }
                // The hover is rebuilt to carry the new mouse point while keeping the type, offset
                // and vertex index used for the rest of the drag.
                HoverInfo = new HoverInfo(HoverInfo.Type, HoverInfo.Hover, destPoint, HoverInfo.Offset, HoverInfo.PartIndex);
                OriginalGP = new GraphicsPathWrp(_polygonPt.GraphicsPath);
            }
        }

        /// <summary>
        /// Builds the closed preview path: every point, then point 0 again. The path is scaled by
        /// Scale and then shifted by ScaleHalf, since Append applies the translation after the
        /// scale. For example, pixel (10,5) at Scale 4 maps to (40,20) plus ScaleHalf on each axis.
        /// With no points, an empty path is returned.
        /// </summary>
        private GraphicsPath GetVirtualGP()
        {
            if (_polygonPt.Count >= 1)
            {
                PointF[] drawingPoints = new PointF[_polygonPt.Count + 1];
                for (int i = 0; i < _polygonPt.Count; i++)
                {
                    drawingPoints[i] = _polygonPt[i];
                }
                drawingPoints[_polygonPt.Count] = _polygonPt[0];
                GraphicsPath gp = new GraphicsPath(FillMode.Winding);
                gp.AddLines(drawingPoints);
                gp.CloseFigure();
                Matrix toDrawingSpaceMT = new Matrix();
                toDrawingSpaceMT.Scale(Scale, Scale);
                toDrawingSpaceMT.Translate(ScaleHalf, ScaleHalf, MatrixOrder.Append);
                gp.Transform(toDrawingSpaceMT);
                return gp;
            }
            return new GraphicsPath();
        }

        /// <summary>
        /// Rebuilds the vertex list from OriginalData and keeps the hovered vertex current. If the
        /// points no longer form a polygon, the first redundant vertex becomes current and fix mode
        /// starts, with the same set-flag-then-empty-path order as DragVertex.
        /// </summary>
        private void UpdatePolygonPt()
        {
            _polygonPt = new PolygonPointManager(ImageRectangle, MaxPointCount, OriginalData);
            _polygonPt.CurrentIndex = HoverInfo.PartIndex;
            if (!_polygonPt.IsPolygon)
            {
                for (int i = 0; i < _polygonPt.Count; i++)
                {
                    if (_polygonPt.CheckPixelRedundancy(i))
                    {
                        _polygonPt.CurrentIndex = i;
                        break;
                    }
                }
                _fixMode                = true;
                HoverInfo               = new HoverInfo(ROI_Hover.None, false, CalcUnscaledPoint(MouseLocation), new SizeF());
                Created                 = false;
                OriginalGP              = new GraphicsPathWrp(FillMode.Winding);
                ModificationStart();
            }
        }

        /// <summary>
        /// Rectangle and circle targets produce new ROIs. Any other type returns this same
        /// instance.
        /// </summary>
        public ITypeConvertableArealROI TypeConvertTo(ROI_TYPE destType)
        {
            if (destType == ROI_TYPE.RECTANGLE)
            {
                return ConvertToRectangleROI();
            }
            else if (destType == ROI_TYPE.CIRCLE)
            {
                return ConvertToCircleROI();
            }
            else
            {
                return this;
            }
        }

        /// <summary>
        /// The points are unrotated about RotateCenter. If they are exactly four corners of an
        /// axis-aligned rectangle (within 0.1), they are passed on with the same angle. Otherwise
        /// the unrotated bound is rotated back about its own centre and pulled inside the pixel
        /// range. A rejected result falls back to an unrotated bound of at least the minimum size.
        /// </summary>
        private RectangleROI ConvertToRectangleROI()
        {
            RectangleROI result;
            if (Created)
            {
                PointF[] pts        = OriginalGP.PathPoints;
                bool adjust         = false;
                PointF rotateCenter = RotateCenter;
                Matrix inverseMatrix= new Matrix();
                inverseMatrix.RotateAt(-AngleD, rotateCenter);
                inverseMatrix.TransformPoints(pts);
                RectangleF bound    = CalcBound(pts);
                // Point order 0 top-left, 1 top-right, 2 bottom-right, 3 bottom-left must hold for
                // this test and for the Adjust block below.
                if (pts.Length == 4
                    && Math.Abs(pts[0].Y - pts[1].Y) < 0.1f && Math.Abs(pts[1].X - pts[2].X) < 0.1f
                    && Math.Abs(pts[2].Y - pts[3].Y) < 0.1f && Math.Abs(pts[3].X - pts[0].X) < 0.1f)
                {
                    // If the inscribed Rectangle is actually same to the original shape -> Use the original one
                    result          = new RectangleROI(ImageRectangle, AngleD, false, OriginalGP.PathPoints);
                }
                else
                {
                    bound.Location  = CalcPixelPoint(bound.Location);
                    bound.Size      = new SizeF(CalcPixelPoint(new PointF(bound.Width, bound.Height)));
                    PointF[] rectPts = new PointF[4]
                    {
                        new PointF(bound.Left, bound.Top),
                        new PointF(bound.Right, bound.Top),
                        new PointF(bound.Right, bound.Bottom),
                        new PointF(bound.Left, bound.Bottom)
                    };
                    pts             = rectPts;
                    rotateCenter    = new PointF((bound.Left + bound.Right) / 2f, (bound.Top + bound.Bottom) / 2f);
                    // Each pass rotates the corners and clamps any that fall outside the pixel
                    // range. If nothing was clamped, the loop exits. Otherwise the corners are
                    // unrotated and squared up by taking the inner value of each edge (larger top
                    // and left, smaller bottom and right), and the next pass rotates them again.
                    do
                    {
                        Matrix rotateMT = new Matrix();
                        rotateMT.RotateAt(AngleD, rotateCenter);
                        rotateMT.TransformPoints(pts);
                        Point[] ptArr   = CalcPixelPoints(pts);
                        adjust          = false;
                        for (int i = 0; i < pts.Length; i++)
                        {
                            if (ptArr[i].X < PixelMinX)
                            {
                                pts[i].X = PixelMinX;
                                adjust = true;
                            }
                            if (ptArr[i].X > PixelMaxX)
                            {
                                pts[i].X = PixelMaxX;
                                adjust = true;
                            }
                            if (ptArr[i].Y < PixelMinY)
                            {
                                pts[i].Y = PixelMinY;
                                adjust = true;
                            }
                            if (ptArr[i].Y > PixelMaxY)
                            {
                                pts[i].Y = PixelMaxY;
                                adjust = true;
                            }
                        }
                        if (!adjust)
                        {
                            break;
                        }
                        inverseMatrix = new Matrix();
                        inverseMatrix.RotateAt(-AngleD, rotateCenter);
                        inverseMatrix.TransformPoints(pts);
                        #region Adjust
                        if (pts[0].Y < pts[1].Y)
                        {
                            pts[0].Y = pts[1].Y;
                        }
                        else
                        {
                            pts[1].Y = pts[0].Y;
                        }
                        if (pts[0].X < pts[3].X)
                        {
                            pts[0].X = pts[3].X;
                        }
                        else
                        {
                            pts[3].X = pts[0].X;
                        }
                        if (pts[2].Y > pts[3].Y)
                        {
                            pts[2].Y = pts[3].Y;
                        }
                        else
                        {
                            pts[3].Y = pts[2].Y;
                        }
                        if (pts[1].X > pts[2].X)
                        {
                            pts[1].X = pts[2].X;
                        }
                        else
                        {
                            pts[2].X = pts[1].X;
                        }
                        #endregion Adjust
                    } while (true);
                    result = new RectangleROI(ImageRectangle, AngleD, false, pts);
                }
                // The fallback uses the aligned bound, grown to RectangleROI.SizeMinLimit if
                // needed, then translated back inside. For example, Right-1 = 650 with PixelMaxX
                // 639 shifts by -11, and X = -3 makes distance.Width 3.
                if (!result.Created)    // If the inscribed Rectangle is too small, enlarge to cover this shape
                {
                    Rectangle enlargedBound = AlignedPixelPointsBound;
                    if (enlargedBound.Width < RectangleROI.SizeMinLimit.Width)  enlargedBound.Width = RectangleROI.SizeMinLimit.Width;
                    if (enlargedBound.Height < RectangleROI.SizeMinLimit.Height)enlargedBound.Height = RectangleROI.SizeMinLimit.Height;
                    PointF[] enlargedBoundPts = new PointF[4]
                    {
                        enlargedBound.Location,
                        new PointF(enlargedBound.Right - 1, enlargedBound.Top),
                        new PointF(enlargedBound.Right - 1, enlargedBound.Bottom - 1),
                        new PointF(enlargedBound.Left, enlargedBound.Bottom - 1)
                    };
                    Size distance = new Size();
                    if (enlargedBound.Left < PixelMinX)
                    {
                        distance.Width -= enlargedBound.X;
                    }
                    else if (enlargedBound.Right - 1 > PixelMaxX)
                    {
                        distance.Width -= enlargedBound.Right - 1 - PixelMaxX;
                    }
                    if (enlargedBound.Top < PixelMinY)
                    {
                        distance.Height -= enlargedBound.Y;
                    }
                    else if (enlargedBound.Bottom - 1 > PixelMaxY)
                    {
                        distance.Height -= enlargedBound.Bottom - 1 - PixelMaxY;
                    }
                    if (distance.Width != 0 || distance.Height != 0)
                    {
                        inverseMatrix = new Matrix();
                        inverseMatrix.Translate(distance.Width, distance.Height);
                        inverseMatrix.TransformPoints(enlargedBoundPts);
                    }
                    result = new RectangleROI(ImageRectangle, 0, false, enlargedBoundPts);
                }
            }
            else
            {
                result              = new RectangleROI(ImageRectangle);
            }
            // Mode, scale, alignment and auto-bright settings carry over whichever branch built
            // the result.
            result.Mode             = Mode;
            result.Scale            = Scale;
            result.AlignInfo        = AlignInfo;
            result.AutoBright       = AutoBright;
            return result;
        }

        private CircleROI ConvertToCircleROI()
        {
            CircleROI result;
            if (Created)
            {
                // The diameter is the smaller bound side, made odd by decrementing an even value,
                // then halved for the radius. For example, a 20×30 bound gives 20, then 19, then
                // radius 9. The result is at least RadiusMinLimit, and the centre is the centre of
                // the inclusive bound corners.
                Rectangle bound     = CalcPixelPointsBound(CalcPixelPoints(OriginalGP.PathPoints));
                int radius          = 0;
                if (bound.Width < bound.Height)
                {
                    radius          = bound.Width;
                }
                else
                {
                    radius          = bound.Height;
                }
                if (radius % 2 == 0)
                {
                    --radius;       // Make the diameter be odd number
                }
                radius              /= 2;   // Calculate the radius
                if (radius < CircleROI.RadiusMinLimit)
                {
                    radius = CircleROI.RadiusMinLimit;
                }
                Point centerPt;
                PointF[] boundPts   = new PointF[4]
                {
                    bound.Location,
                    new PointF(bound.Right - 1, bound.Top),
                    new PointF(bound.Right - 1, bound.Bottom - 1),
                    new PointF(bound.Left, bound.Bottom - 1)
                };
                centerPt            = CalcPixelPoint(CalcCenter(boundPts));
                result              = new CircleROI(ImageRectangle, centerPt, radius);
                // If the circle is rejected, the radius is shrunk by each overshoot of the pixel
                // range. If it drops below the minimum, the minimum is restored and the centre is
                // shifted inward instead. For example, centre X 3 with radius 5 and PixelMinX 0
                // overshoots by 2, so the radius becomes 3.
                if (!result.Created)
                {
                    if (centerPt.X - radius < PixelMinX)
                    {
                        radius -= PixelMinX - (centerPt.X - radius);
                    }
                    if (centerPt.X + radius > PixelMaxX)
                    {
                        radius += PixelMaxX - (centerPt.X + radius);
                    }
                    if (centerPt.Y - radius < PixelMinY)
                    {
                        radius -= PixelMinY - (centerPt.Y - radius);
                    }
                    if (centerPt.Y + radius > PixelMaxY)
                    {
                        radius += PixelMaxY - (centerPt.Y + radius);
                    }
                    if (radius < CircleROI.RadiusMinLimit)
                    {
                        radius = CircleROI.RadiusMinLimit;
                        if (centerPt.X - radius < PixelMinX)
                        {
                            centerPt.X += PixelMinX - (centerPt.X - radius);
                        }
                        if (centerPt.X + radius > PixelMaxX)
                        {
                            centerPt.X += PixelMaxX - (centerPt.X + radius);
                        }
                        if (centerPt.Y - radius < PixelMinY)
                        {
                            centerPt.Y += PixelMinY - (centerPt.Y - radius);
                        }
                        if (centerPt.Y + radius > PixelMaxY)
                        {
                            centerPt.Y += PixelMaxY - (centerPt.Y + radius);
                        }
                    }
                    result          = new CircleROI(ImageRectangle, centerPt, radius);
                }
            }
            else
            {
                result              = new CircleROI(ImageRectangle);
            }
            result.Mode             = Mode;
            result.Scale            = Scale;
            result.AlignInfo        = AlignInfo;
            result.AutoBright       = AutoBright;
            return result;
        }

        /// <summary>
        /// An uncreated shape always shows a cross for placing points. After creation the cursor
        /// follows the hover type.
        /// </summary>
        public override Cursor GetCursor()
        {
            if (!Created)
            {
                return Cursors.Cross;
            }
            switch (HoverInfo.Type)
            {
                case ROI_Hover.Inside:      return Cursors.SizeAll;
                case ROI_Hover.Poly_Vertex: return Cursors.Hand;
                case ROI_Hover.Poly_Line:   return Cursors.Cross;
                default:                    return Cursors.Default;
            }
        }
    }
}
