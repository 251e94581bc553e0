/*
 * Keeps one editable inspection region (rectangle, circle, polygon, or a line band for measuring)
 * as a GraphicsPath in image pixels, and draws, hit-tests and drags it. The outline lives in
 * _gpRect. After each change, RefreshMaxROI rebuilds its axis-aligned box and RefreshSubROI
 * rebuilds the small handle squares in _frtHitPosition, which Draw paints and HitTest probes. A
 * caller first asks HitTest which part the pointer is on, then passes that result to Drag for
 * every move; Drag routes it to moving, edge or corner scaling, turning, or line-end editing.
 * _fAngle, _fOldAngle and _ptHit carry state between these calls. calcAlignedRoI places a shifted
 * and turned copy of an outline, and calcRotateRange derives turning limits from where each
 * vertex's circle meets the 752 by 480 frame.
 */
using System;

using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;

using ImageLib.Functions.ROI;
using ImageLib.Params;

namespace ImageLib.Functions
{
    using Matrix = System.Drawing.Drawing2D.Matrix;

    public class InspectionROI_2
    {
        #region Data Field
        /// <summary>
        /// Work mode that picks the band half-height in the line builders and makes HitTest report
        /// the rotation knob as Inside in the two alignment modes.
        /// </summary>
        private ImageLib.EnumType.WORK_TYPE _work = ImageLib.EnumType.WORK_TYPE.WORK_NONE;
        /// <summary>
        /// The region's outline; for rectangles, circles and line bands its first four points are
        /// the corners in the order AddRectangle and the line builders produce (top-left,
        /// top-right, bottom-right, bottom-left before any turn), and the index arithmetic below
        /// relies on that order.
        /// </summary>
        private GraphicsPath _gpRect = new GraphicsPath();
        /// <summary>
        /// Second outline that the scale methods and Rotation(int, int) turn together with _gpRect.
        /// </summary>
        private GraphicsPath _gpRectOut = new GraphicsPath();
        /// <summary>
        /// Last pointer position or handle centre; Drag stores each new pointer here so the next
        /// Movement shifts by the difference only.
        /// </summary>
        private PointF _ptHit = new Point();
        /// <summary>
        /// Axis-aligned bounding box of _gpRect, rebuilt by RefreshMaxROI and exposed as ROI.
        /// </summary>
        private RectangleF _frtROI = new RectangleF();
        private RectangleF _frtROIOut = new RectangleF();
        /// <summary>
        /// Handle squares by index: 0, 2, 4 and 6 are the north, east, south and west edge
        /// midpoints; 7, 1, 3 and 5 are corners 0, 1, 2 and 3; 8 is the rotation knob; 13 is the
        /// centre; 11 and 12 repeat 6 and 2 as the start and end of a line band.
        /// </summary>
        private RectangleF[] _frtHitPosition = new RectangleF[15];
        /// <summary>
        /// Each handle's top-left sits this far left of and above its anchor point.
        /// </summary>
        private int _offset = 3;
        /// <summary>
        /// Side of a handle square; with _offset 3 a handle spans anchor-3 to anchor+4, so its
        /// centre is half a pixel right of and below the anchor.
        /// </summary>
        private int _length = 7;
        /// <summary>
        /// Outline as placed by calcAlignedRoI, or a copy of the region whenever GPROI is assigned.
        /// </summary>
        private GraphicsPath _alignGPROI = new GraphicsPath();
        /// <summary>
        /// Same outline as _alignGPROI, shifted so that the top-left of _alignROI becomes the
        /// origin.
        /// </summary>
        private GraphicsPath _originAlignGPROI = new GraphicsPath();
        /// <summary>
        /// Bounding box of _alignGPROI; calcAlignedRoI counts its width and height inclusively.
        /// </summary>
        private RectangleF _alignROI = new RectangleF();
        #endregion

        #region Constructor
        /// <summary>
        /// Starts as a 1 by 1 rectangle at the origin; the handle squares stay empty until GPROI is
        /// assigned, a builder runs or Drag refreshes them.
        /// </summary>
        public InspectionROI_2()
        {
            _gpRect = new GraphicsPath();
            _gpRectOut = new GraphicsPath();
            _gpRect.AddRectangle(new RectangleF(0, 0, 1, 1));
            _gpRectOut.AddRectangle(new RectangleF(0, 0, 1, 1));
            _roiType = EnumType.ROItype.ROI_RECTANGLE;
            
            // CAMERA_RESOLUTION_X and CAMERA_RESOLUTION_Y are instance field initialisers, so they
            // already hold 752 and 480 when this body runs.
            PolygonPoints = new PolygonPointManager(CAMERA_RESOLUTION_X, CAMERA_RESOLUTION_Y, SystemParam.MAX_POLYGON_POINTS_COUNT);
        }

        /// <summary>
        /// Keeps the caller's path object itself, so later edits the caller makes to it show up in
        /// this region; no box or handles are computed here, and _gpRectOut keeps its empty
        /// starting path.
        /// </summary>
        public InspectionROI_2(GraphicsPath gpTemp, EnumType.ROItype type)
        {
            _gpRect = gpTemp;
            _roiType = type;

            PolygonPoints = new PolygonPointManager(CAMERA_RESOLUTION_X, CAMERA_RESOLUTION_Y, SystemParam.MAX_POLYGON_POINTS_COUNT);
        }
        #endregion

        #region Member Method
        /// <summary>
        /// Builds a separate region with its own copies of every path and of the point manager, so
        /// editing the clone leaves this one alone; the manager the parameterless constructor
        /// creates is replaced by a clone of this one's.
        /// </summary>
        public object Clone()
        {
            InspectionROI_2 roi = new InspectionROI_2();
            roi._fAngle = _fAngle;
            roi._fOldAngle = _fOldAngle;
            roi._length = _length;
            roi._offset = _offset;
            roi._ptHit = new PointF(_ptHit.X, _ptHit.Y);
            roi._roiType = _roiType;
            roi._work = _work;

            // All 15 handle squares are copied, so HitTest and Draw work on the clone without a
            // refresh.
            for (int i = 0; i < _frtHitPosition.GetLength(0); i++)
            {
                roi._frtHitPosition[i] = new RectangleF(_frtHitPosition[i].Left, _frtHitPosition[i].Top, _frtHitPosition[i].Width, _frtHitPosition[i].Height);
            }

            roi._frtROI = new RectangleF(_frtROI.Left, _frtROI.Top, _frtROI.Width, _frtROI.Height);
            roi._frtROIOut = new RectangleF(_frtROIOut.Left, _frtROIOut.Top, _frtROIOut.Width, _frtROIOut.Height);
            roi._gpRect = (GraphicsPath)_gpRect.Clone();
            roi._gpRectOut = (GraphicsPath)_gpRectOut.Clone();
            roi._alignGPROI = (GraphicsPath)_alignGPROI.Clone();
            roi._originAlignGPROI = (GraphicsPath)_originAlignGPROI.Clone();
            roi._alignROI = new RectangleF(_alignROI.Left, _alignROI.Top, _alignROI.Width, _alignROI.Height);
            roi.maxRotateCW = maxRotateCW;
            roi.maxRotateCCW = maxRotateCCW;
            roi._polygonPoints = (PolygonPointManager)_polygonPoints.Clone();

            return roi;
        }

        /// <summary>
        /// Paints the region through the scaler; which parts appear depends on the shape and on
        /// workType.
        /// </summary>
        public void Draw(GraphicsScaler g, Pen pen, EnumType.WORK_TYPE workType)
        {
            try
            {
                switch (_roiType)
                {
                    case ImageLib.EnumType.ROItype.ROI_RECTANGLE:
                        // In the two measure modes and in edge presence the region is shown only
                        // as the line from the west-midpoint handle to the east-midpoint handle,
                        // the start and end of a band built by the line builders.
                        if ((workType == ImageLib.EnumType.WORK_TYPE.WORK_MEASURE_LENGTH) ||
                            (workType == ImageLib.EnumType.WORK_TYPE.WORK_MEASURE_ANGLE))
                        {
                            PointF start = GravityCenter(_frtHitPosition[6]);
                            PointF end = GravityCenter(_frtHitPosition[2]);
                            g.DrawLine(pen, start, end);
                        }
                        else if (workType == ImageLib.EnumType.WORK_TYPE.WORK_PRESENCE_EDGE)
                        {
                            PointF start = GravityCenter(_frtHitPosition[6]);
                            PointF end = GravityCenter(_frtHitPosition[2]);
                            g.DrawLine(pen, start, end);
                        }
                        else
                        {
                            // Draws the four-corner outline, then the eight edge and corner
                            // handles after the scaler maps each square.
                            g.DrawPolygon(pen, _gpRect.PathPoints);
                            for(int i = 0; i < 8; i ++)
                            {
                                RectangleF temp = g.scaleRectangleCenterPosition(_frtHitPosition[i]);
                                // Color equality also compares the known-colour state, so a red
                                // built from ARGB values is not equal to Color.Red; the second
                                // test catches such a colour through the hex Name it reports.
                                if(pen.Color == Color.Red || pen.Color.Name == "ffff0000")
                                    g.Graphics.FillRectangle(Brushes.Red, temp);
                                else
                                    g.Graphics.FillRectangle(Brushes.Lime, temp);
                            }

                            // The centre and knob circles are left out in the two alignment modes,
                            // where HitTest also treats the knob as part of the interior.
                            if ((workType != ImageLib.EnumType.WORK_TYPE.WORK_ALIGNMENT_SAD) && (workType != ImageLib.EnumType.WORK_TYPE.WORK_ALIGNMENT_GHT))
                            {
                                RectangleF center = g.scaleRectangleCenterPosition(_frtHitPosition[13]);
                                RectangleF rotation = g.scaleRectangleCenterPosition(_frtHitPosition[8]);

                                // An arc from 0 over 359 degrees draws a nearly closed circle
                                // inside each scaled square.
                                g.Graphics.DrawArc(pen, center, 0, 359);
                                g.Graphics.DrawArc(pen, rotation, 0, 359);

                                // The connecting line joins the scaled squares' top-left corners
                                // shifted by _offset, the same shift used to place the squares
                                // around their anchors.
                                PointF startPoint = new PointF(center.X + _offset, center.Y + _offset);
                                PointF endPoint = new PointF(rotation.X + _offset, rotation.Y + _offset);
                                g.Graphics.DrawLine(pen, startPoint, endPoint);
                            }
                        }
                        break;
                    case ImageLib.EnumType.ROItype.ROI_CIRCLE:
                        // A circle is stored as its bounding square, so the ellipse box takes
                        // point 0 as corner, the point 0 to 1 distance as width and the point 0 to
                        // 3 distance as height; for (50,50),(150,50),(150,150),(50,150) that is
                        // Rectangle(50,50,100,100), with fractions cut by the int casts.
                        Rectangle rect = new Rectangle((int)_gpRect.PathPoints[0].X, (int)_gpRect.PathPoints[0].Y,
                                                        (int)Math.Abs(_gpRect.PathPoints[0].X - _gpRect.PathPoints[1].X),
                                                        (int)Math.Abs(_gpRect.PathPoints[0].Y - _gpRect.PathPoints[3].Y));
                        g.DrawEllipse(pen, rect);

                        // A circle shows only its east handle, moved one pixel left and up;
                        // dragging that handle changes the radius.
                        RectangleF east = g.scaleRectangleCenterPosition(new RectangleF(_frtHitPosition[2].Left - 1, _frtHitPosition[2].Top - 1, _frtHitPosition[2].Width, _frtHitPosition[2].Height));
                        if (pen.Color == Color.Red || pen.Color.Name == "ffff0000")
                            g.Graphics.FillRectangle(Brushes.Red, east);
                        else
                            g.Graphics.FillRectangle(Brushes.Lime, east);
                        break;
                    case ImageLib.EnumType.ROItype.ROI_POLYGON:
                        Color brushcol;
                        if (pen.Color == Color.Red || pen.Color.Name == "ffff0000")
                            brushcol = Color.Red;
                        else
                            brushcol = Color.Lime;

                        Brush rectBrush = new SolidBrush(brushcol);

                        // The fill uses alpha 20 so the image stays visible under the polygon;
                        // DrawLines leaves the figure open, so the extra DrawLine closes it from
                        // the last point back to the first.
                        g.FillPath(new SolidBrush(Color.FromArgb(20, pen.Color)), GPROI);
                        g.DrawLines(pen, GPROI.PathPoints);
                        g.DrawLine(pen, GPROI.PathPoints[GPROI.PathPoints.Length - 1], GPROI.PathPoints[0]);

                        // Integer division gives 3 for _length 7, so each vertex square runs from
                        // vertex-3 to vertex+4.
                        int length = _length / 2;
                        for (int i = 0; i < GPROI.PathPoints.Length; i++)
                        {
                            RectangleF rectPoint = g.scaleRectangleCenterPosition(new RectangleF(GPROI.PathPoints[i].X - length, GPROI.PathPoints[i].Y - length, _length, _length));
                            g.Graphics.FillRectangle(rectBrush, rectPoint);
                        }

                        // Polygons always show the centre and knob circles, whatever workType is.
                        RectangleF center2 = g.scaleRectangleCenterPosition(_frtHitPosition[13]);
                        RectangleF rotation2 = g.scaleRectangleCenterPosition(_frtHitPosition[8]);

                        g.Graphics.DrawArc(pen, center2, 0, 359);
                        g.Graphics.DrawArc(pen, rotation2, 0, 359);

                        PointF startPoint2 = new PointF(center2.X + _offset, center2.Y + _offset);
                        PointF endPoint2 = new PointF(rotation2.X + _offset, rotation2.Y + _offset);
                        g.Graphics.DrawLine(pen, startPoint2, endPoint2);

                        break;
                }
            }
            catch (Exception e)
            {
                // Any exception while drawing is caught and dropped here, so a short path or a bad
                // index ends the drawing part way without reaching the caller.
                e.ToString();
            }
        }

        /// <summary>
        /// Draws the whole image into a 15 by 15 box whose lower-right corner is the top-left of
        /// the north-west handle (index 7); the box position is cut to whole pixels.
        /// </summary>
        public void DrawImage(GraphicsScaler g, Image image)
        {
            Rectangle rectTemp = new Rectangle(0, 0, image.Width, image.Height);
            Rectangle rect = new Rectangle((int)_frtHitPosition[7].Left - 15, (int)_frtHitPosition[7].Top - 15, 15, 15);
            g.DrawImage(image, rect, rectTemp, GraphicsUnit.Pixel);
        }

        /// <summary>
        /// Same drawing as the first overload, but every part is shifted by fptOffset, so the
        /// stored region is shown at a displaced position without being moved.
        /// </summary>
        public void Draw(GraphicsScaler g, Pen pen, EnumType.WORK_TYPE workType, PointF fptOffset)
        {
            try
            {
                switch (_roiType)
                {
                    case ImageLib.EnumType.ROItype.ROI_RECTANGLE:
                        if ((workType == ImageLib.EnumType.WORK_TYPE.WORK_MEASURE_LENGTH) ||
                            (workType == ImageLib.EnumType.WORK_TYPE.WORK_MEASURE_ANGLE))
                        {
                            // The line ends are the handle centres moved by the offset; the
                            // handles themselves stay where they are.
                            PointF start = GravityCenter(_frtHitPosition[6]);
                            PointF end = GravityCenter(_frtHitPosition[2]);

                            start.X += fptOffset.X;
                            start.Y += fptOffset.Y;

                            end.X += fptOffset.X;
                            end.Y += fptOffset.Y;
                            
                            g.DrawLine(pen, start, end);
                        }
                        else if(workType == ImageLib.EnumType.WORK_TYPE.WORK_PRESENCE_EDGE)
                        {
                            PointF start = GravityCenter(_frtHitPosition[6]);
                            PointF end = GravityCenter(_frtHitPosition[2]);

                            start.X += fptOffset.X;
                            start.Y += fptOffset.Y;

                            end.X += fptOffset.X;
                            end.Y += fptOffset.Y;

                            g.DrawLine(pen, start, end);
                        }
                        else
                        {
                            GraphicsPath gpROI = new GraphicsPath();

                            // The shifted corners are drawn through a new path, and _gpRect is not
                            // reassigned, so the stored outline keeps its place.
                            PointF[] p = _gpRect.PathPoints;
                            for (int i = 0; i < _gpRect.PointCount; i++)
                            {
                                p[i].X = p[i].X + fptOffset.X;
                                p[i].Y = p[i].Y + fptOffset.Y;
                            }

                            gpROI.AddPolygon(p);
                            g.DrawPolygon(pen, gpROI.PathPoints);
                            for (int i = 0; i < 8; i++)
                            {
                                // Handles move by the same offset as the outline so they stay on
                                // its corners and midpoints.
                                RectangleF temp = g.scaleRectangleCenterPosition(new RectangleF(_frtHitPosition[i].Left + fptOffset.X,
                                                                                                _frtHitPosition[i].Top + fptOffset.Y,
                                                                                                _frtHitPosition[i].Width,
                                                                                                _frtHitPosition[i].Height));
                                if (pen.Color == Color.Red || pen.Color.Name == "ffff0000")
                                    g.Graphics.FillRectangle(Brushes.Red, temp);
                                else
                                    g.Graphics.FillRectangle(Brushes.Lime, temp);
                            }

                            if((workType != ImageLib.EnumType.WORK_TYPE.WORK_ALIGNMENT_SAD) && (workType != ImageLib.EnumType.WORK_TYPE.WORK_ALIGNMENT_GHT))
                            {
                                // The centre and knob squares get the same shift before scaling,
                                // so the connecting line follows the shifted outline.
                                RectangleF center = g.scaleRectangleCenterPosition(new RectangleF(_frtHitPosition[13].Left + fptOffset.X,
                                                                           _frtHitPosition[13].Top + fptOffset.Y,
                                                                           _frtHitPosition[13].Width,
                                                                           _frtHitPosition[13].Height));
                                RectangleF rotation = g.scaleRectangleCenterPosition(new RectangleF(_frtHitPosition[8].Left + fptOffset.X,
                                                                                         _frtHitPosition[8].Top + fptOffset.Y,
                                                                                         _frtHitPosition[8].Width,
                                                                                         _frtHitPosition[8].Height));
                                g.Graphics.DrawArc(pen, center, 0, 359);
                                g.Graphics.DrawArc(pen, rotation, 0, 359);

                                PointF startPoint = new PointF(center.X + _offset, center.Y + _offset);
                                PointF endPoint = new PointF(rotation.X + _offset, rotation.Y + _offset);
                                g.Graphics.DrawLine(pen, startPoint, endPoint);
                            }
                        }
                        break;
                    case ImageLib.EnumType.ROItype.ROI_CIRCLE:
                        Rectangle rect = new Rectangle((int)_gpRect.PathPoints[0].X, (int)_gpRect.PathPoints[0].Y,
                                                        (int)Math.Abs(_gpRect.PathPoints[0].X - _gpRect.PathPoints[1].X),
                                                        (int)Math.Abs(_gpRect.PathPoints[0].Y - _gpRect.PathPoints[3].Y));
                        g.DrawEllipse(pen, rect);

                        RectangleF east = g.scaleRectangleCenterPosition(new RectangleF(_frtHitPosition[2].Left - 1, _frtHitPosition[2].Top - 1, _frtHitPosition[2].Width, _frtHitPosition[2].Height));
                        if (pen.Color == Color.Red || pen.Color.Name == "ffff0000")
                            g.Graphics.FillRectangle(Brushes.Red, east);
                        else
                            g.Graphics.FillRectangle(Brushes.Lime, east);
                        break;
                    case ImageLib.EnumType.ROItype.ROI_POLYGON:
                        Color brushcol;
                        if (pen.Color == Color.Red || pen.Color.Name == "ffff0000")
                            brushcol = Color.Red;
                        else
                            brushcol = Color.Lime;

                        Brush rectBrush = new SolidBrush(brushcol);
                        
                        // GPROI already returns a clone, so the translation changes that copy
                        // only.
                        GraphicsPath gpROITemp = (GraphicsPath) GPROI.Clone();
                        Matrix mat = new Matrix();
                        mat.Translate(fptOffset.X, fptOffset.Y);
                        gpROITemp.Transform(mat);

                        // Alpha 30 here, where the unshifted overload uses 20.
                        g.FillPath(new SolidBrush(Color.FromArgb(30, pen.Color)), gpROITemp);
                        g.DrawLines(pen, gpROITemp.PathPoints);
                        g.DrawLine(pen, gpROITemp.PathPoints[gpROITemp.PathPoints.Length - 1], gpROITemp.PathPoints[0]);

                        int length = _length / 2;
                        for (int i = 0; i < gpROITemp.PathPoints.Length; i++)
                        {
                            RectangleF rectPoint = g.scaleRectangleCenterPosition(new RectangleF(gpROITemp.PathPoints[i].X - length, gpROITemp.PathPoints[i].Y - length, _length, _length));
                            g.Graphics.FillRectangle(rectBrush, rectPoint);
                        }
                        
                        RectangleF center2 = g.scaleRectangleCenterPosition(new RectangleF(_frtHitPosition[13].Left + fptOffset.X,
                                                                           _frtHitPosition[13].Top + fptOffset.Y,
                                                                           _frtHitPosition[13].Width,
                                                                           _frtHitPosition[13].Height));
                        RectangleF rotation2 = g.scaleRectangleCenterPosition(new RectangleF(_frtHitPosition[8].Left + fptOffset.X,
                                                                                         _frtHitPosition[8].Top + fptOffset.Y,
                                                                                         _frtHitPosition[8].Width,
                                                                                         _frtHitPosition[8].Height));
                        g.Graphics.DrawArc(pen, center2, 0, 359);
                        g.Graphics.DrawArc(pen, rotation2, 0, 359);

                        PointF startPoint2 = new PointF(center2.X + _offset, center2.Y + _offset);
                        PointF endPoint2 = new PointF(rotation2.X + _offset, rotation2.Y + _offset);
                        g.Graphics.DrawLine(pen, startPoint2, endPoint2);

                        break;
                }
            }
            catch (Exception e)
            {
                e.ToString();
            }
        }

        /// <summary>
        /// Like the offset overload, except that in the line modes the line comes from alignPoints
        /// instead of the handles; every other branch ignores alignPoints.
        /// </summary>
        public void Draw(GraphicsScaler g, Pen pen, EnumType.WORK_TYPE workType, PointF fptOffset, PointF[] alignPoints)
        {
            try
            {
                switch (_roiType)
                {
                    case ImageLib.EnumType.ROItype.ROI_RECTANGLE:
                        if ((workType == ImageLib.EnumType.WORK_TYPE.WORK_MEASURE_LENGTH) ||
                            (workType == ImageLib.EnumType.WORK_TYPE.WORK_MEASURE_ANGLE))
                        {
                            PointF start = new PointF();
                            // Start is the midpoint of alignPoints 0 and 3 and end the midpoint of
                            // 1 and 2, the west and east sides of a four-corner outline, so the
                            // array needs at least four points; corners
                            // (0,0),(100,0),(100,36),(0,36) give a line from (0,18) to (100,18).
                            start.X = (alignPoints[0].X + alignPoints[3].X) / 2;
                            start.Y = (alignPoints[0].Y + alignPoints[3].Y) / 2;

                            PointF end = new PointF();
                            end.X = (alignPoints[1].X + alignPoints[2].X) / 2;
                            end.Y = (alignPoints[1].Y + alignPoints[2].Y) / 2;

                            g.DrawLine(pen, start, end);
                        }
                        else if (workType == ImageLib.EnumType.WORK_TYPE.WORK_PRESENCE_EDGE)
                        {
                            PointF start = new PointF();
                            start.X = (alignPoints[0].X + alignPoints[3].X) / 2;
                            start.Y = (alignPoints[0].Y + alignPoints[3].Y) / 2;

                            PointF end = new PointF();
                            end.X = (alignPoints[1].X + alignPoints[2].X) / 2;
                            end.Y = (alignPoints[1].Y + alignPoints[2].Y) / 2;

                            g.DrawLine(pen, start, end);
                        }
                        else
                        {
                            GraphicsPath gpROI = new GraphicsPath();

                            // Outside the line modes, outline and handles are shifted by fptOffset
                            // alone, not placed by alignPoints.
                            PointF[] p = _gpRect.PathPoints;
                            for (int i = 0; i < _gpRect.PointCount; i++)
                            {
                                p[i].X = p[i].X + fptOffset.X;
                                p[i].Y = p[i].Y + fptOffset.Y;
                            }

                            gpROI.AddPolygon(p);
                            g.DrawPolygon(pen, gpROI.PathPoints);
                            for (int i = 0; i < 8; i++)
                            {
                                RectangleF temp = g.scaleRectangleCenterPosition(new RectangleF(_frtHitPosition[i].Left + fptOffset.X,
                                                                                                _frtHitPosition[i].Top + fptOffset.Y,
                                                                                                _frtHitPosition[i].Width,
                                                                                                _frtHitPosition[i].Height));
                                if (pen.Color == Color.Red || pen.Color.Name == "ffff0000")
                                    g.Graphics.FillRectangle(Brushes.Red, temp);
                                else
                                    g.Graphics.FillRectangle(Brushes.Lime, temp);
                            }

                            if ((workType != ImageLib.EnumType.WORK_TYPE.WORK_ALIGNMENT_SAD) && (workType != ImageLib.EnumType.WORK_TYPE.WORK_ALIGNMENT_GHT))
                            {
                                RectangleF center = g.scaleRectangleCenterPosition(new RectangleF(_frtHitPosition[13].Left + fptOffset.X,
                                                                           _frtHitPosition[13].Top + fptOffset.Y,
                                                                           _frtHitPosition[13].Width,
                                                                           _frtHitPosition[13].Height));
                                RectangleF rotation = g.scaleRectangleCenterPosition(new RectangleF(_frtHitPosition[8].Left + fptOffset.X,
                                                                                         _frtHitPosition[8].Top + fptOffset.Y,
                                                                                         _frtHitPosition[8].Width,
                                                                                         _frtHitPosition[8].Height));
                                g.Graphics.DrawArc(pen, center, 0, 359);
                                g.Graphics.DrawArc(pen, rotation, 0, 359);

                                PointF startPoint = new PointF(center.X + _offset, center.Y + _offset);
                                PointF endPoint = new PointF(rotation.X + _offset, rotation.Y + _offset);
                                g.Graphics.DrawLine(pen, startPoint, endPoint);
                            }
                        }
                        break;
                    case ImageLib.EnumType.ROItype.ROI_CIRCLE:
                        Rectangle rect = new Rectangle((int)_gpRect.PathPoints[0].X, (int)_gpRect.PathPoints[0].Y,
                                                        (int)Math.Abs(_gpRect.PathPoints[0].X - _gpRect.PathPoints[1].X),
                                                        (int)Math.Abs(_gpRect.PathPoints[0].Y - _gpRect.PathPoints[3].Y));
                        g.DrawEllipse(pen, rect);

                        RectangleF east = g.scaleRectangleCenterPosition(new RectangleF(_frtHitPosition[2].Left - 1, _frtHitPosition[2].Top - 1, _frtHitPosition[2].Width, _frtHitPosition[2].Height));
                        if (pen.Color == Color.Red || pen.Color.Name == "ffff0000")
                            g.Graphics.FillRectangle(Brushes.Red, east);
                        else
                            g.Graphics.FillRectangle(Brushes.Lime, east);
                        break;
                    case ImageLib.EnumType.ROItype.ROI_POLYGON:
                        Color brushcol;
                        if (pen.Color == Color.Red || pen.Color.Name == "ffff0000")
                            brushcol = Color.Red;
                        else
                            brushcol = Color.Lime;

                        Brush rectBrush = new SolidBrush(brushcol);

                        // The polygon is moved on a clone, as in the offset overload.
                        GraphicsPath gpROITemp = (GraphicsPath)GPROI.Clone();
                        Matrix mat = new Matrix();
                        mat.Translate(fptOffset.X, fptOffset.Y);
                        gpROITemp.Transform(mat);

                        g.FillPath(new SolidBrush(Color.FromArgb(30, pen.Color)), gpROITemp);
                        g.DrawLines(pen, gpROITemp.PathPoints);
                        g.DrawLine(pen, gpROITemp.PathPoints[gpROITemp.PathPoints.Length - 1], gpROITemp.PathPoints[0]);

                        int length = _length / 2;
                        for (int i = 0; i < gpROITemp.PathPoints.Length; i++)
                        {
                            RectangleF rectPoint = g.scaleRectangleCenterPosition(new RectangleF(gpROITemp.PathPoints[i].X - length, gpROITemp.PathPoints[i].Y - length, _length, _length));
                            g.Graphics.FillRectangle(rectBrush, rectPoint);
                        }

                        RectangleF center2 = g.scaleRectangleCenterPosition(new RectangleF(_frtHitPosition[13].Left + fptOffset.X,
                                                                           _frtHitPosition[13].Top + fptOffset.Y,
                                                                           _frtHitPosition[13].Width,
                                                                           _frtHitPosition[13].Height));
                        RectangleF rotation2 = g.scaleRectangleCenterPosition(new RectangleF(_frtHitPosition[8].Left + fptOffset.X,
                                                                                         _frtHitPosition[8].Top + fptOffset.Y,
                                                                                         _frtHitPosition[8].Width,
                                                                                         _frtHitPosition[8].Height));
                        g.Graphics.DrawArc(pen, center2, 0, 359);
                        g.Graphics.DrawArc(pen, rotation2, 0, 359);

                        PointF startPoint2 = new PointF(center2.X + _offset, center2.Y + _offset);
                        PointF endPoint2 = new PointF(rotation2.X + _offset, rotation2.Y + _offset);
                        g.Graphics.DrawLine(pen, startPoint2, endPoint2);
                        break;
                }
            }
            catch (Exception e)
            {
                e.ToString();
            }
        }

        /// <summary>
        /// Returns the plain mean of the path's points, not the area centroid; for a four-corner
        /// rectangle that is its centre, so (0,0),(10,0),(10,4),(0,4) give (5,2).
        /// </summary>
        public PointF CenterofGP()
        {
            float centerX = 0;
            float centerY = 0;
            int pointNum = _gpRect.PathPoints.GetLength(0);

            try
            {
                for (int i = 0; i < pointNum; i++)
                {
                    centerX += _gpRect.PathPoints[i].X;
                    centerY += _gpRect.PathPoints[i].Y;
                }
                // The count check avoids 0/0, which for floats would give NaN, and leaves (0,0)
                // for an empty path.
                if (pointNum != 0)
                {
                    centerX /= pointNum;
                    centerY /= pointNum;
                }
            }
            catch
            {
                return new PointF(centerX, centerY);
            }

            return new PointF(centerX, centerY);
        }

        /// <summary>
        /// Same point mean as CenterofGP, taken over the outline from calcAlignedRoI or the GPROI
        /// setter.
        /// </summary>
        public PointF AlignCenterofGP()
        {
            float centerX = 0;
            float centerY = 0;
            int pointNum = _alignGPROI.PathPoints.GetLength(0);

            try
            {
                for (int i = 0; i < pointNum; i++)
                {
                    centerX += _alignGPROI.PathPoints[i].X;
                    centerY += _alignGPROI.PathPoints[i].Y;
                }
                if (pointNum != 0)
                {
                    centerX /= pointNum;
                    centerY /= pointNum;
                }
            }
            catch
            {
                return new PointF(centerX, centerY);
            }

            return new PointF(centerX, centerY);
        }

        /// <summary>
        /// Midpoint of two points.
        /// </summary>
        public PointF GravityCenter(PointF point1, PointF point2)
        {
            float centerX = 0;
            float centerY = 0;

            centerX = (point1.X + point2.X) / 2;
            centerY = (point1.Y + point2.Y) / 2;

            return new PointF(centerX, centerY);
        }

        /// <summary>
        /// Centre of a rectangle; for a handle square built at anchor minus _offset with side
        /// _length it lands at anchor plus 0.5, so (97,47,7,7) gives (100.5,50.5).
        /// </summary>
        public PointF GravityCenter(RectangleF rtRect)
        {
            float centerX = 0;
            float centerY = 0;

            centerX = (rtRect.Left + rtRect.Right) / 2;
            centerY = (rtRect.Top + rtRect.Bottom) / 2;

            return new PointF(centerX, centerY);
        }

        /// <summary>
        /// Shifts every point by the whole-pixel distance from _ptHit to (x, y), then assigns the
        /// result through GPROI so the box, handles, aligned copy and turning limits are rebuilt.
        /// _ptHit is rounded half away from zero, so a stored 100.5 counts as 101 and a pointer at
        /// 110 moves the region by 9.
        /// </summary>
        private bool Movement(int x, int y)
        {
            int offsetX = x - (int)Math.Round(_ptHit.X, MidpointRounding.AwayFromZero);
            int offsetY = y - (int)Math.Round(_ptHit.Y, MidpointRounding.AwayFromZero);

            PointF center = CenterofGP();

            PointF[] p = _gpRect.PathPoints;
            RefreshROI();
            for (int i = 0; i < p.Length; i++)
            {
                p[i].X += offsetX;
                p[i].Y += offsetY;
            }

            // Reusing the old point types keeps the figure's start and closing marks.
            GPROI = new GraphicsPath(p, _gpRect.PathTypes);

            return true;
        }

        /// <summary>
        /// Moves the top edge to the pointer along the region's own vertical axis. When the region
        /// is turned, the path and pointer are first turned back by _fAngle about the centre so the
        /// edge lies level. The edit is made there, and RotatePath turns the result forward again.
        /// </summary>
        private void ScaleNorth(int x, int y)
        {
            PointF centerofGP = CenterofGP();
            PointF[] hitPoint = null;

            hitPoint = new PointF[2];
            hitPoint[0].X = x;
            hitPoint[0].Y = y;

            // _fAngle is read as radians and turned into degrees for Matrix.
            float fAngle = (_fAngle * 180.0f / (float)Math.PI);

            Matrix matrix;

            if (fAngle != 0)
            {
                matrix = new Matrix();
                matrix.RotateAt(-fAngle, centerofGP);
                _gpRect.Transform(matrix);
                _gpRectOut.Transform(matrix);
                matrix.TransformPoints(hitPoint);
            }

            PointF[] p = _gpRect.PathPoints;
            RefreshROI();
            // The pointer must stay more than 5 pixels above the bottom edge (point 2), which
            // keeps a minimum height; otherwise nothing is edited, and a turned path is only
            // turned back to where it was.
            if (hitPoint[0].Y + 5 < _gpRect.PathPoints[2].Y)
            {
                // (width, height) runs from the north midpoint to the centre and (offsetX,
                // offsetY) from the pointer to the centre; the pointer's projection on that axis,
                // less the current half-height, is how far the edge moves.
                float width = centerofGP.X - (p[0].X + p[1].X) / 2;
                float height = centerofGP.Y - (p[0].Y + p[1].Y) / 2;
                float offsetX = centerofGP.X - hitPoint[0].X;
                float offsetY = centerofGP.Y - hitPoint[0].Y;

                double oldLength = Math.Sqrt(Math.Pow(width, 2) + Math.Pow(height, 2));
                double newLength = Math.Sqrt(Math.Pow(offsetX, 2) + Math.Pow(offsetY, 2));

                // Worked case, unturned (0,0)-(100,40): centre (50,20), axis (0,20), pointer
                // (60,-10) gives offset (-10,30), lengths 20 and 31.62, cos 0.949, projection 30,
                // so a = 10 and the top edge goes from y 0 to y -10.
                double cosValue = (width * offsetX + height * offsetY) / (newLength * oldLength);
                double block = newLength * cosValue;
                double a = block - oldLength;

                for (int i = 0; i < 2; i++)
                {
                    // Points 0 and 1 form the top edge.
                    p[i].Y -= (float)a;
                }

                // Setting GPROI refreshes the handles while the path is still turned back; Drag
                // refreshes them again once the path is turned forward.
                GPROI = new GraphicsPath(p, _gpRect.PathTypes);
            }

            // Turning forward about the same old centre puts the unedited bottom edge back exactly
            // where it was.
            if (fAngle != 0)
                RotatePath(fAngle, centerofGP);
        }

        /// <summary>
        /// Same scheme as ScaleNorth for the right edge (points 1 and 2), with the pointer kept
        /// more than 5 pixels right of the left edge.
        /// </summary>
        private void ScaleEast(int x, int y)
        {
            PointF centerofGP = CenterofGP();
            PointF[] hitPoint = null;

            hitPoint = new PointF[2];
            hitPoint[0].X = x;
            hitPoint[0].Y = y;

            float fAngle = (_fAngle * 180.0f / (float)Math.PI);

            Matrix matrix;

            if (fAngle != 0)
            {
                matrix = new Matrix();
                matrix.RotateAt(-fAngle, centerofGP);
                _gpRect.Transform(matrix);
                _gpRectOut.Transform(matrix);
                matrix.TransformPoints(hitPoint);
            }

            PointF[] p = _gpRect.PathPoints;
            RefreshROI();
            if (hitPoint[0].X > _gpRect.PathPoints[0].X + 5)
            {
                // Worked case, unturned (0,0)-(100,40): the axis from the east midpoint (100,20)
                // to the centre is (-50,0); pointer (130,25) gives offset (-80,-5) and projection
                // 80, so a = 30 and points 1 and 2 move to x 130.
                float width = centerofGP.X - (p[1].X + p[2].X) / 2;
                float height = centerofGP.Y - (p[1].Y + p[2].Y) / 2;
                float offsetX = centerofGP.X - hitPoint[0].X;
                float offsetY = centerofGP.Y - hitPoint[0].Y;

                double oldLength = Math.Sqrt(Math.Pow(width, 2) + Math.Pow(height, 2));
                double newLength = Math.Sqrt(Math.Pow(offsetX, 2) + Math.Pow(offsetY, 2));

                double cosValue = (width * offsetX + height * offsetY) / (newLength * oldLength);
                double block = newLength * cosValue;
                double a = block - oldLength;

                for (int i = 1; i < 3; i++)
                {
                    p[i].X += (float)a;
                }

                GPROI = new GraphicsPath(p, _gpRect.PathTypes);
            }

            if (_fAngle != 0)
                RotatePath(fAngle, centerofGP);
        }

        /// <summary>
        /// Rebuilds a circle as the square whose half-side is the distance from the centre to the
        /// pointer, keeping the centre; centre (100,100) and pointer (130,140) give radius 50 and
        /// box (50,50,100,100).
        /// </summary>
        private void ScaleEastCircle(int x, int y)
        {
            PointF centerofGP = CenterofGP();
            double dLength = Math.Sqrt(Math.Pow(centerofGP.X - x, 2) + Math.Pow(centerofGP.Y - y, 2));
            GraphicsPath gp = new GraphicsPath();
            PointF[] originPts = _gpRect.PathData.Points;

            float left = centerofGP.X - (float)dLength;
            float top = centerofGP.Y - (float)dLength;
            float right = centerofGP.X + (float)dLength;
            float bottom = centerofGP.Y + (float)dLength;
            // A box that would reach past the 752 by 480 frame, or touch its right or bottom
            // limit, is refused and the circle stays as it was.
            if (left < 0 || top < 0 || right >= CAMERA_RESOLUTION_X || bottom >= CAMERA_RESOLUTION_Y)
                return;
            gp.AddRectangle(new RectangleF(left, top, Math.Abs(left - right), Math.Abs(top - bottom)));

            // Assigning through GPROI rebuilds the handles, so the east handle moves onto the new
            // rim.
            GPROI = (GraphicsPath)gp.Clone();

            return;
        }

        /// <summary>
        /// Mirror of ScaleNorth for the bottom edge (points 2 and 3); the pointer must be more than
        /// 5 pixels below the top edge.
        /// </summary>
        private void ScaleSouth(int x, int y)
        {
            PointF centerofGP = CenterofGP();
            PointF[] hitPoint = null;

            hitPoint = new PointF[2];
            hitPoint[0].X = x;
            hitPoint[0].Y = y;

            float fAngle = (_fAngle * 180.0f / (float)Math.PI);

            Matrix matrix;

            if (fAngle != 0)
            {
                matrix = new Matrix();
                matrix.RotateAt(-fAngle, centerofGP);
                _gpRect.Transform(matrix);
                _gpRectOut.Transform(matrix);
                matrix.TransformPoints(hitPoint);
            }

            PointF[] p = _gpRect.PathPoints;
            RefreshROI();
            if (hitPoint[0].Y > _gpRect.PathPoints[0].Y + 5)
            {
                // Here the axis runs from the south midpoint to the centre, so a pointer below the
                // current edge gives a positive a and moves points 2 and 3 down.
                float width = centerofGP.X - (p[2].X + p[3].X) / 2;
                float height = centerofGP.Y - (p[2].Y + p[3].Y) / 2;
                float offsetX = centerofGP.X - hitPoint[0].X;
                float offsetY = centerofGP.Y - hitPoint[0].Y;

                double oldLength = Math.Sqrt(Math.Pow(width, 2) + Math.Pow(height, 2));
                double newLength = Math.Sqrt(Math.Pow(offsetX, 2) + Math.Pow(offsetY, 2));

                double cosValue = (width * offsetX + height * offsetY) / (newLength * oldLength);
                double block = newLength * cosValue;
                double a = block - oldLength;

                for (int i = 2; i < 4; i++)
                {
                    p[i].Y += (float)a;
                }

                GPROI = new GraphicsPath(p, _gpRect.PathTypes);
            }

            if (_fAngle != 0)
                RotatePath(fAngle, centerofGP);
        }

        /// <summary>
        /// Mirror of ScaleEast for the left edge (points 0 and 3), with the pointer kept more than
        /// 5 pixels left of the right edge.
        /// </summary>
        private void ScaleWest(int x, int y)
        {
            PointF centerofGP = CenterofGP();
            PointF[] hitPoint = null;

            hitPoint = new PointF[2];
            hitPoint[0].X = x;
            hitPoint[0].Y = y;

            float fAngle = (_fAngle * 180.0f / (float)Math.PI);

            Matrix matrix;

            if (fAngle != 0)
            {
                matrix = new Matrix();
                matrix.RotateAt(-fAngle, centerofGP);
                _gpRect.Transform(matrix);
                _gpRectOut.Transform(matrix);
                matrix.TransformPoints(hitPoint);
            }

            PointF[] p = _gpRect.PathPoints;
            RefreshROI();
            if (hitPoint[0].X + 5 < _gpRect.PathPoints[1].X)
            {
                float width = centerofGP.X - (p[0].X + p[3].X) / 2;
                float height = centerofGP.Y - (p[0].Y + p[3].Y) / 2;
                float offsetX = centerofGP.X - hitPoint[0].X;
                float offsetY = centerofGP.Y - hitPoint[0].Y;

                double oldLength = Math.Sqrt(Math.Pow(width, 2) + Math.Pow(height, 2));
                double newLength = Math.Sqrt(Math.Pow(offsetX, 2) + Math.Pow(offsetY, 2));

                double cosValue = (width * offsetX + height * offsetY) / (newLength * oldLength);
                double block = newLength * cosValue;
                double a = block - oldLength;

                // a grows as the pointer passes left of the edge, so it is taken off x.
                p[0].X -= (float)a;
                p[3].X -= (float)a;

                GPROI = new GraphicsPath(p, _gpRect.PathTypes);
            }

            if (_fAngle != 0)
                RotatePath(fAngle, centerofGP);
        }

        /// <summary>
        /// Moves the top and right edges together so the corner follows the pointer. The pointer
        /// offset is split into its part along the vertical axis (block) and its part across it
        /// (newBlock), and each is compared with the current half-height and half-width.
        /// </summary>
        private void ScaleNorthEast(int x, int y)
        {
            PointF centerofGP = CenterofGP();
            PointF[] hitPoint = null;

            hitPoint = new PointF[2];
            hitPoint[0].X = x;
            hitPoint[0].Y = y;

            float fAngle = (_fAngle * 180.0f / (float)Math.PI);

            Matrix matrix;

            if (fAngle != 0)
            {
                matrix = new Matrix();
                matrix.RotateAt(-fAngle, centerofGP);
                _gpRect.Transform(matrix);
                _gpRectOut.Transform(matrix);
                matrix.TransformPoints(hitPoint);
            }

            PointF[] p = _gpRect.PathPoints;
            RefreshROI();

            // The guards of ScaleNorth and ScaleEast must both hold, or nothing changes.
            if (hitPoint[0].Y + 5 < _gpRect.PathPoints[2].Y && hitPoint[0].X > _gpRect.PathPoints[0].X + 5)
            {
                float width = centerofGP.X - (p[0].X + p[1].X) / 2;
                float height = centerofGP.Y - (p[0].Y + p[1].Y) / 2;
                float offsetX = centerofGP.X - hitPoint[0].X;
                float offsetY = centerofGP.Y - hitPoint[0].Y;
                float sideWidth = centerofGP.X - (p[1].X + p[2].X) / 2;
                float sideHeight = centerofGP.Y - (p[1].Y + p[2].Y) / 2;

                double oldLength = Math.Sqrt(Math.Pow(width, 2) + Math.Pow(height, 2));
                double sideLength = Math.Sqrt(Math.Pow(sideWidth, 2) + Math.Pow(sideHeight, 2));
                double newLength = Math.Sqrt(Math.Pow(offsetX, 2) + Math.Pow(offsetY, 2));

                double cosValue = (width * offsetX + height * offsetY) / (newLength * oldLength);
                // The sine of an acos result is never negative, so newBlock is the unsigned
                // sideways distance from the vertical axis through the centre.
                double sinValue = Math.Sin(Math.Acos(cosValue));
                double block = newLength * cosValue;
                double newBlock = newLength * sinValue;

                // Worked case, unturned (0,0)-(100,40), pointer (120,-10): offset (-70,30),
                // newLength 76.16, cos 0.394, block 30 and newBlock 70 against half-height 20 and
                // half-width 50, so a = 10 and newA = 20; the top moves to y -10 and the right
                // edge to x 120.
                double a = block - oldLength;
                double newA = newBlock - sideLength;

                // Point 1 is the shared corner and gets both moves.
                p[0].Y -= (float)a;
                p[1].Y -= (float)a;
                p[1].X += (float)newA;
                p[2].X += (float)newA;

                GPROI = new GraphicsPath(p, _gpRect.PathTypes);
            }

            if (_fAngle != 0)
                RotatePath(fAngle, centerofGP);
        }

        /// <summary>
        /// Corner drag for the bottom and right edges, built like ScaleNorthEast with the south
        /// midpoint as main axis and the east midpoint as the side.
        /// </summary>
        private void ScaleSouthEast(int x, int y)
        {
            PointF centerofGP = CenterofGP();
            PointF[] hitPoint = null;

            hitPoint = new PointF[2];
            hitPoint[0].X = x;
            hitPoint[0].Y = y;

            float fAngle = (_fAngle * 180.0f / (float)Math.PI);
            Matrix matrix;

            if (fAngle != 0)
            {
                matrix = new Matrix();
                matrix.RotateAt(-fAngle, centerofGP);
                _gpRect.Transform(matrix);
                _gpRectOut.Transform(matrix);
                matrix.TransformPoints(hitPoint);
            }

            PointF[] p = _gpRect.PathPoints;
            RefreshROI();

            // The pointer must be more than 5 pixels below the top edge and more than 5 pixels
            // right of the left edge.
            if (hitPoint[0].Y > _gpRect.PathPoints[0].Y + 5 && hitPoint[0].X > _gpRect.PathPoints[0].X + 5)
            {
                float width = centerofGP.X - (p[2].X + p[3].X) / 2;
                float height = centerofGP.Y - (p[2].Y + p[3].Y) / 2;
                float offsetX = centerofGP.X - hitPoint[0].X;
                float offsetY = centerofGP.Y - hitPoint[0].Y;
                float sideWidth = centerofGP.X - (p[1].X + p[2].X) / 2;
                float sideHeight = centerofGP.Y - (p[1].Y + p[2].Y) / 2;

                double oldLength = Math.Sqrt(Math.Pow(width, 2) + Math.Pow(height, 2));
                double sideLength = Math.Sqrt(Math.Pow(sideWidth, 2) + Math.Pow(sideHeight, 2));
                double newLength = Math.Sqrt(Math.Pow(offsetX, 2) + Math.Pow(offsetY, 2));

                double cosValue = (width * offsetX + height * offsetY) / (newLength * oldLength);
                double sinValue = Math.Sin(Math.Acos(cosValue));
                double block = newLength * cosValue;
                double newBlock = newLength * sinValue;

                double a = block - oldLength;
                double newA = newBlock - sideLength;

                // Point 2 is the shared corner and gets both moves.
                p[2].Y += (float)a;
                p[3].Y += (float)a;
                p[1].X += (float)newA;
                p[2].X += (float)newA;

                GPROI = new GraphicsPath(p, _gpRect.PathTypes);
            }

            if (_fAngle != 0)
                RotatePath(fAngle, centerofGP);
        }

        /// <summary>
        /// Corner drag for the bottom and left edges; the side distance is measured to the west
        /// midpoint and taken off the x of points 0 and 3.
        /// </summary>
        private void ScaleSouthWest(int x, int y)
        {
            PointF centerofGP = CenterofGP();
            PointF[] hitPoint = null;

            hitPoint = new PointF[2];
            hitPoint[0].X = x;
            hitPoint[0].Y = y;

            float fAngle = (_fAngle * 180.0f / (float)Math.PI);
            Matrix matrix;

            if (fAngle != 0)
            {
                matrix = new Matrix();
                matrix.RotateAt(-fAngle, centerofGP);
                _gpRect.Transform(matrix);
                _gpRectOut.Transform(matrix);
                matrix.TransformPoints(hitPoint);
            }

            PointF[] p = _gpRect.PathPoints;
            RefreshROI();

            // The pointer must be more than 5 pixels below the top edge and more than 5 pixels
            // left of the right edge.
            if (hitPoint[0].Y > _gpRect.PathPoints[0].Y + 5 && hitPoint[0].X + 5 < _gpRect.PathPoints[1].X)
            {
                float width = centerofGP.X - (p[2].X + p[3].X) / 2;
                float height = centerofGP.Y - (p[2].Y + p[3].Y) / 2;
                float offsetX = centerofGP.X - hitPoint[0].X;
                float offsetY = centerofGP.Y - hitPoint[0].Y;
                float sideWidth = centerofGP.X - (p[0].X + p[3].X) / 2;
                float sideHeight = centerofGP.Y - (p[0].Y + p[3].Y) / 2;

                double oldLength = Math.Sqrt(Math.Pow(width, 2) + Math.Pow(height, 2));
                double sideLength = Math.Sqrt(Math.Pow(sideWidth, 2) + Math.Pow(sideHeight, 2));
                double newLength = Math.Sqrt(Math.Pow(offsetX, 2) + Math.Pow(offsetY, 2));

                double cosValue = (width * offsetX + height * offsetY) / (newLength * oldLength);
                double sinValue = Math.Sin(Math.Acos(cosValue));
                double block = newLength * cosValue;
                double newBlock = newLength * sinValue;

                double a = block - oldLength;
                double newA = newBlock - sideLength;

                // Point 3 is the shared corner and gets both moves.
                p[2].Y += (float)a;
                p[3].Y += (float)a;
                p[0].X -= (float)newA;
                p[3].X -= (float)newA;

                GPROI = new GraphicsPath(p, _gpRect.PathTypes);
            }

            if (_fAngle != 0)
                RotatePath(fAngle, centerofGP);
        }

        /// <summary>
        /// Corner drag for the top and left edges, with the north midpoint as main axis and the
        /// west midpoint as the side.
        /// </summary>
        private void ScaleNorthWest(int x, int y)
        {
            PointF centerofGP = CenterofGP();
            PointF[] hitPoint = null;

            hitPoint = new PointF[2];
            hitPoint[0].X = x;
            hitPoint[0].Y = y;

            float fAngle = (_fAngle * 180.0f / (float)Math.PI);
            Matrix matrix;

            if (fAngle != 0)
            {
                matrix = new Matrix();
                matrix.RotateAt(-fAngle, centerofGP);
                _gpRect.Transform(matrix);
                _gpRectOut.Transform(matrix);
                matrix.TransformPoints(hitPoint);
            }

            PointF[] p = _gpRect.PathPoints;

            // The pointer must be more than 5 pixels above the bottom edge and more than 5 pixels
            // left of the right edge.
            if (hitPoint[0].Y + 5 < _gpRect.PathPoints[2].Y && hitPoint[0].X + 5 < _gpRect.PathPoints[1].X)
            {
                float width = centerofGP.X - (p[0].X + p[1].X) / 2;
                float height = centerofGP.Y - (p[0].Y + p[1].Y) / 2;
                float offsetX = centerofGP.X - hitPoint[0].X;
                float offsetY = centerofGP.Y - hitPoint[0].Y;
                float sideWidth = centerofGP.X - (p[0].X + p[3].X) / 2;
                float sideHeight = centerofGP.Y - (p[0].Y + p[3].Y) / 2;

                double oldLength = Math.Sqrt(Math.Pow(width, 2) + Math.Pow(height, 2));
                double sideLength = Math.Sqrt(Math.Pow(sideWidth, 2) + Math.Pow(sideHeight, 2));
                double newLength = Math.Sqrt(Math.Pow(offsetX, 2) + Math.Pow(offsetY, 2));

                double cosValue = (width * offsetX + height * offsetY) / (newLength * oldLength);
                double sinValue = Math.Sin(Math.Acos(cosValue));
                double block = newLength * cosValue;
                double newBlock = newLength * sinValue;

                double a = block - oldLength;
                double newA = newBlock - sideLength;

                // Point 0 is the shared corner and gets both moves.
                p[0].Y -= (float)a;
                p[1].Y -= (float)a;
                p[0].X -= (float)newA;
                p[3].X -= (float)newA;

                GPROI = new GraphicsPath(p, _gpRect.PathTypes);
            }

            if (_fAngle != 0)
                RotatePath(fAngle, centerofGP);
        }

        private void RefreshROI()
        {
        }

        /// <summary>
        /// Turns the outline by dDegree about fptCenter, positive being clockwise on screen since y
        /// grows downward, and rebuilds box and handles; _fAngle is not changed, so the knob is
        /// still placed by the stored angle.
        /// </summary>
        public void Rotation(PointF fptCenter, double dDegree)
        {
            Matrix matrix = new Matrix();
            matrix.RotateAt((float)dDegree, fptCenter);
            _gpRect.Transform(matrix);
            RefreshMaxROI();
            RefreshSubROI();
        }

        /// <summary>
        /// Turns the outline so the rotation knob points at (x, y). The pivot is the centre
        /// handle's anchor, and the turn is the new pointer angle minus _fOldAngle, so _fOldAngle
        /// must hold the angle the outline already has.
        /// </summary>
        private void Rotation(int x, int y)
        {
            PointF point = new PointF(_frtHitPosition[13].Left + _offset, _frtHitPosition[13].Top + _offset);

            double deltaX = x - point.X;
            double deltaY = y - point.Y;

            // A pointer exactly on the pivot has no direction and is ignored.
            if (deltaX == 0 && deltaY == 0) return;
            // Atan2 gives radians in (-π, π]; with y growing down, a pointer straight below the
            // pivot gives π/2, so from an old angle of 0 the outline turns 90 degrees clockwise.
            _fAngle = (float)Math.Atan2(deltaY, deltaX);
            
            Matrix matrix = new Matrix();

            matrix.RotateAt((float)((_fAngle - _fOldAngle) * 180 / System.Math.PI), point);
            _gpRect.Transform(matrix);
            _gpRectOut.Transform(matrix);
            // Storing the applied angle makes the next call turn only by the change since this
            // one.
            _fOldAngle = _fAngle;

            RefreshMaxROI();
            RefreshSubROI();
        }

        /// <summary>
        /// Turns _gpRect by fAngle degrees and refreshes only the box; the handles are left for the
        /// caller to rebuild.
        /// </summary>
        private void RotatePath(float fAngle, PointF point)
        {
            Matrix matrix = new Matrix();
            matrix.RotateAt(fAngle, point);

            _gpRect.Transform(matrix);
            RefreshMaxROI();
        }

        /// <summary>
        /// Applies one pointer move for the part HitTest reported: Inside moves, edges and corners
        /// scale, Rotation turns, and Start and End move a line end. Other values change nothing in
        /// the switch, but _ptHit and the handles are still updated.
        /// </summary>
        public bool Drag(EnumType.HitPosition hitPos, int x, int y)
        {
            PointF[] p = _gpRect.PathPoints;
            PointF center = CenterofGP();

            switch (hitPos)
            {
                case ImageLib.EnumType.HitPosition.Inside:
                    if (Movement(x, y) == false) return false;
                    break;
                case ImageLib.EnumType.HitPosition.North:
                    ScaleNorth(x, y);
                    break;
                case ImageLib.EnumType.HitPosition.NorthEast:
                    ScaleNorthEast(x, y);
                    break;
                case ImageLib.EnumType.HitPosition.East:
                    // East on a circle changes the radius; a polygon has no east scaling.
                    switch (_roiType)
                    {
                        case ImageLib.EnumType.ROItype.ROI_RECTANGLE:
                            ScaleEast(x, y);
                            break;
                        case ImageLib.EnumType.ROItype.ROI_CIRCLE:
                            ScaleEastCircle(x, y);
                            break;
                    }
                    break;
                case ImageLib.EnumType.HitPosition.SouthEast:
                    ScaleSouthEast(x, y);
                    break;
                case ImageLib.EnumType.HitPosition.South:
                    ScaleSouth(x, y);
                    break;
                case ImageLib.EnumType.HitPosition.SouthWest:
                    ScaleSouthWest(x, y);
                    break;
                case ImageLib.EnumType.HitPosition.West:
                    ScaleWest(x, y);
                    break;
                case ImageLib.EnumType.HitPosition.NorthWest:
                    ScaleNorthWest(x, y);
                    break;
                case ImageLib.EnumType.HitPosition.Rotation:
                    Rotation(x, y);
                    break;
                case ImageLib.EnumType.HitPosition.Start:
                    MovementStart(new PointF(x, y));
                    break;
                case ImageLib.EnumType.HitPosition.End:
                    MovementEnd(new PointF(x, y));
                    break;
            }
            // Recording the pointer here makes the next Inside move relative to this one.
            _ptHit = new Point(x, y);
            // Handles are rebuilt last because the scale methods turn the path forward after GPROI
            // has already refreshed them in the turned-back frame.
            RefreshSubROI();
            RefreshROI();

            return true;
        }

        /// <summary>
        /// Moves the start of a line band to fptStart while its end, the midpoint of points 1 and
        /// 2, stays fixed. The new start is turned about the end onto the end's horizontal line,
        /// the band is built there with corners lengthOffset above and below each end, and the
        /// corners are turned back.
        /// </summary>
        private void MovementStart(PointF fptStart)
        {
            // A pointer at exactly (0,0) is ignored.
            if ((fptStart.X == 0) && (fptStart.Y == 0))
                return;

            PointF center = new PointF((_gpRect.PathPoints[1].X + _gpRect.PathPoints[2].X) / 2, (_gpRect.PathPoints[1].Y + _gpRect.PathPoints[2].Y) / 2);

            PointF[] origin = new PointF[2];
            PointF[] p = new PointF[4];

            Matrix matrix = new Matrix();
            Matrix matrixR = new Matrix();

            origin[0] = fptStart;
            origin[1] = center;

            // The angle is taken with y flipped and stored in _fAngle in degrees. Start (0,100)
            // with end (100,0) gives atan2(100,100), 45 degrees; turning by 45 about the end puts
            // the start at (-41.4,0), level with the end and 141.4 away.
            _fAngle = (float)Math.Atan2(fptStart.Y - center.Y, center.X - fptStart.X);
            _fAngle = (float)(_fAngle * 180 / System.Math.PI);

            matrix.RotateAt(_fAngle, center);

            matrix.TransformPoints(origin);

            // The default and each listed work mode all give a half-height of 18, so the band is
            // 36 pixels tall.
            int lengthOffset = LENGTH_OFFSET;
            if (_work == ImageLib.EnumType.WORK_TYPE.WORK_MEASURE_LENGTH)
                lengthOffset = LENGTH_OFFSET;
            else if ((_work == ImageLib.EnumType.WORK_TYPE.WORK_MEASURE_ANGLE) || (_work == EnumType.WORK_TYPE.WORK_PRESENCE_EDGE))
                lengthOffset = 18;

            p[0] = new PointF(origin[0].X, origin[0].Y - lengthOffset);
            p[1] = new PointF(origin[1].X, origin[1].Y - lengthOffset);
            p[2] = new PointF(origin[1].X, origin[1].Y + lengthOffset);
            p[3] = new PointF(origin[0].X, origin[0].Y + lengthOffset);

            // This rectangle only lends its point types to the band; its coordinates are not used.
            RectangleF rtRect = new RectangleF(p[0].X, p[0].Y, Math.Abs(p[0].X - p[1].X), Math.Abs(p[0].Y - p[3].Y));
            GraphicsPath realGP = new GraphicsPath();
            realGP.AddRectangle(rtRect);

            // Turning by the opposite angle carries the level band back onto the real line.
            matrixR.RotateAt(-_fAngle, center);

            matrixR.TransformPoints(p);

            // The band is stored directly, not through GPROI, so the aligned copy and turning
            // limits keep their old values.
            _gpRect = new GraphicsPath(p, realGP.PathTypes);

            RefreshMaxROI();
            RefreshSubROI();
        }

        /// <summary>
        /// Counterpart of MovementStart: the start, the midpoint of points 0 and 3, stays fixed and
        /// the end follows fptEnd.
        /// </summary>
        private void MovementEnd(PointF fptEnd)
        {
            if ((fptEnd.X == 0) && (fptEnd.Y == 0))
                return;

            PointF center = new PointF((_gpRect.PathPoints[0].X + _gpRect.PathPoints[3].X) / 2, (_gpRect.PathPoints[0].Y + _gpRect.PathPoints[3].Y) / 2);

            PointF[] origin = new PointF[2];
            PointF[] p = new PointF[4];

            Matrix matrix = new Matrix();
            Matrix matrixR = new Matrix();

            origin[0] = center;
            origin[1] = fptEnd;

            // Start (0,0) and end (100,100) give atan2(-100,100), -45 degrees; turning by -45
            // about the start puts the end at (141.4,0), to its right on the same level.
            _fAngle = (float)Math.Atan2(center.Y - fptEnd.Y, fptEnd.X - center.X);
            _fAngle = (float)(_fAngle * 180 / System.Math.PI);

            matrix.RotateAt(_fAngle, center);

            matrix.TransformPoints(origin);

            int lengthOffset = LENGTH_OFFSET;
            if (_work == ImageLib.EnumType.WORK_TYPE.WORK_MEASURE_LENGTH)
                lengthOffset = LENGTH_OFFSET;
            else if ((_work == ImageLib.EnumType.WORK_TYPE.WORK_MEASURE_ANGLE) || (_work == EnumType.WORK_TYPE.WORK_PRESENCE_EDGE))
                lengthOffset = 18;

            p[0] = new PointF(origin[0].X, origin[0].Y - lengthOffset);
            p[1] = new PointF(origin[1].X, origin[1].Y - lengthOffset);
            p[2] = new PointF(origin[1].X, origin[1].Y + lengthOffset);
            p[3] = new PointF(origin[0].X, origin[0].Y + lengthOffset);

            RectangleF rtRect = new RectangleF(p[0].X, p[0].Y, Math.Abs(p[0].X - p[1].X), Math.Abs(p[0].Y - p[3].Y));
            GraphicsPath realGP = new GraphicsPath();
            realGP.AddRectangle(rtRect);

            matrixR.RotateAt(-_fAngle, center);

            matrixR.TransformPoints(p);

            _gpRect = new GraphicsPath(p, realGP.PathTypes);

            RefreshMaxROI();
            RefreshSubROI();
        }

        /// <summary>
        /// Sets _frtROI to the axis-aligned box around every path point; an empty path leaves the
        /// old box in place.
        /// </summary>
        private void RefreshMaxROI()
        {
            if (_gpRect.PointCount <= 0) return;

            float leftMax = 10000000;
            float rightMax = 0;
            float topMax = 10000000;
            float bottomMax = 0;

            for (int i = 0; i < _gpRect.PathPoints.Length; i++)
            {
                if (leftMax > _gpRect.PathPoints[i].X)
                {
                    leftMax = _gpRect.PathPoints[i].X;
                }
                if (topMax > _gpRect.PathPoints[i].Y)
                {
                    topMax = _gpRect.PathPoints[i].Y;
                }
                if (rightMax < _gpRect.PathPoints[i].X)
                {
                    rightMax = _gpRect.PathPoints[i].X;
                }
                if (bottomMax < _gpRect.PathPoints[i].Y)
                {
                    bottomMax = _gpRect.PathPoints[i].Y;
                }
            }

            // Corners (10,20),(60,20),(60,50),(10,50) give box (10,20,50,30).
            _frtROI = new RectangleF(leftMax, topMax, Math.Abs(leftMax - rightMax), Math.Abs(topMax - bottomMax));
        }

        /// <summary>
        /// Places every handle square from the current outline and _fAngle. Rectangles, circles and
        /// bands use their first four points directly, so those paths need at least four; a polygon
        /// is first given an oriented bounding rectangle whose corners stand in for them.
        /// </summary>
        private void RefreshSubROI()
        {
            if (_gpRect.PointCount <= 0) return;

            PointF center = CenterofGP();
            float width = _frtROI.Width;

            PointF[] p = null;
            // The polygon is turned back by _fAngle, read as radians, about its point mean, boxed
            // level, and the box is turned forward again, so the handles follow the polygon's
            // turn.
            if (this.Type == EnumType.ROItype.ROI_POLYGON)
            {
                Matrix matrix = new Matrix();
                float angle = (float)(_fAngle * 180.0f / Math.PI);

                matrix.RotateAt(-angle, center);

                GraphicsPath gpTemp = (GraphicsPath)_gpRect.Clone();
                gpTemp.Transform(matrix);

                float leftMax = 10000000;
                float rightMax = 0;
                float topMax = 10000000;
                float bottomMax = 0;

                for (int i = 0; i < gpTemp.PathPoints.Length; i++)
                {
                    if (leftMax > gpTemp.PathPoints[i].X)
                    {
                        leftMax = gpTemp.PathPoints[i].X;
                    }
                    if (topMax > gpTemp.PathPoints[i].Y)
                    {
                        topMax = gpTemp.PathPoints[i].Y;
                    }
                    if (rightMax < gpTemp.PathPoints[i].X)
                    {
                        rightMax = gpTemp.PathPoints[i].X;
                    }
                    if (bottomMax < gpTemp.PathPoints[i].Y)
                    {
                        bottomMax = gpTemp.PathPoints[i].Y;
                    }
                }

                gpTemp = new GraphicsPath();
                gpTemp.AddRectangle(new RectangleF(leftMax,
                                                   topMax,
                                                   Math.Abs(leftMax - rightMax),
                                                   Math.Abs(topMax - bottomMax))
                                                   );
                matrix = new Matrix();
                matrix.RotateAt(angle, center);
                gpTemp.Transform(matrix);

                p = gpTemp.PathPoints;
            }
            else
            {
                p = _gpRect.PathPoints;
            }

            // Corners 0, 1, 2 and 3 go to handles 7, 1, 3 and 5, and the edge midpoints to 0, 2, 4
            // and 6; each square's top-left is its anchor minus _offset.
            _frtHitPosition[7] = new RectangleF(p[0].X - _offset, p[0].Y - _offset, _length, _length);
            _frtHitPosition[1] = new RectangleF(p[1].X - _offset, p[1].Y - _offset, _length, _length);
            _frtHitPosition[3] = new RectangleF(p[2].X - _offset, p[2].Y - _offset, _length, _length);
            _frtHitPosition[5] = new RectangleF(p[3].X - _offset, p[3].Y - _offset, _length, _length);
            _frtHitPosition[0] = new RectangleF((p[0].X + p[1].X) / 2 - _offset, (p[0].Y + p[1].Y) / 2 - _offset, _length, _length);
            _frtHitPosition[2] = new RectangleF((p[1].X + p[2].X) / 2 - _offset, (p[1].Y + p[2].Y) / 2 - _offset, _length, _length);
            _frtHitPosition[4] = new RectangleF((p[2].X + p[3].X) / 2 - _offset, (p[2].Y + p[3].Y) / 2 - _offset, _length, _length);
            _frtHitPosition[6] = new RectangleF((p[3].X + p[0].X) / 2 - _offset, (p[3].Y + p[0].Y) / 2 - _offset, _length, _length);
            // The centre handle sits on the point mean; Rotation(int, int) gets that point back by
            // adding _offset.
            _frtHitPosition[13] = new RectangleF(center.X - _offset, center.Y - _offset, _length, _length);
            // The knob distance is 40 for polygons and a fifth of the top edge otherwise; for
            // corners (0,0),(100,0),(100,40),(0,40) at angle 0 that is 20, so handle 8 is
            // (67,17,7,7).
            float length = 40;
            if (this.Type == ImageLib.EnumType.ROItype.ROI_POLYGON)
                length = 40;
            else
                length = (float)Math.Sqrt(Math.Pow(p[0].X - p[1].X, 2) + Math.Pow(p[0].Y - p[1].Y, 2)) / 5;

            // The knob lies along _fAngle taken as radians, on the ray Rotation(int, int) set from
            // the pointer.
            _frtHitPosition[8] = new RectangleF(center.X + length * (float)Math.Cos(_fAngle) - _offset, center.Y + length * (float)Math.Sin(_fAngle) - _offset, _length, _length);
            // Handles 11 and 12 reuse the west and east midpoints, which the line builders make
            // the start and end of a band.
            _frtHitPosition[11] = _frtHitPosition[6];
            _frtHitPosition[12] = _frtHitPosition[2];
        }

        /// <summary>
        /// Builds a line band from fptStart to fptEnd: both ends are turned about their midpoint
        /// onto a level line, corners are set lengthOffset above and below each end, and the
        /// corners are turned back. The path is stored directly, so unlike assigning GPROI it
        /// leaves the aligned copy and turning limits as they were.
        /// </summary>
        public void RegisterLengthROI(PointF fptStart, PointF fptEnd)
        {
            // Equal points give no direction, so nothing is built.
            if (fptStart == fptEnd) return;

            PointF[] origin = new PointF[2];
            PointF[] p = new PointF[4];

            PointF center = new PointF((fptStart.X + fptEnd.X) / 2, (fptStart.Y + fptEnd.Y) / 2);

            Matrix matrix = new Matrix();
            Matrix matrixR = new Matrix();

            origin[0] = fptStart;
            origin[1] = fptEnd;
                        
            // Stored in _fAngle in degrees. Start (10,10) and end (110,10) give 0, and the corners
            // become (10,-8),(110,-8),(110,28),(10,28).
            _fAngle = (float)Math.Atan2(center.Y - fptEnd.Y, fptEnd.X - center.X);
            _fAngle = (float)(_fAngle * 180 / System.Math.PI);

            matrix.RotateAt(_fAngle, center);

            matrix.TransformPoints(origin);

            int lengthOffset = LENGTH_OFFSET;
            if (_work == ImageLib.EnumType.WORK_TYPE.WORK_MEASURE_LENGTH)
                lengthOffset = LENGTH_OFFSET;
            else if ((_work == ImageLib.EnumType.WORK_TYPE.WORK_MEASURE_ANGLE) || (_work == EnumType.WORK_TYPE.WORK_PRESENCE_EDGE))
                lengthOffset = 18;

            p[0] = new PointF(origin[0].X, origin[0].Y - lengthOffset);
            p[1] = new PointF(origin[1].X, origin[1].Y - lengthOffset);
            p[2] = new PointF(origin[1].X, origin[1].Y + lengthOffset);
            p[3] = new PointF(origin[0].X, origin[0].Y + lengthOffset);

            RectangleF rtRect = new RectangleF(p[0].X, p[0].Y, Math.Abs(p[0].X - p[1].X), Math.Abs(p[0].Y - p[3].Y));
            GraphicsPath realGP = new GraphicsPath();
            realGP.AddRectangle(rtRect);

            matrixR.RotateAt(-_fAngle, center);

            matrixR.TransformPoints(p);

            _gpRect = new GraphicsPath(p, realGP.PathTypes);

            RefreshMaxROI();
            RefreshSubROI();
        }

        /// <summary>
        /// Both bounds are inclusive, so a 7-wide square anchored at 100 accepts x from 97 to 104.
        /// </summary>
        private bool IsHit(RectangleF rect, int x, int y)
        {
            return x >= rect.Left && x <= rect.Right && y >= rect.Top && y <= rect.Bottom;
        }

        /// <summary>
        /// Reports which part of the region the pointer is on, testing parts in a fixed order so
        /// the first match wins. It also sets _ptHit: to the pointer, or for most handle hits to
        /// that handle's centre.
        /// </summary>
        public EnumType.HitPosition HitTest(int x, int y, EnumType.WORK_TYPE workType)
        {
            _ptHit = new Point(x, y);

            // The line modes only know the band's two ends, its inside and its outside; the start
            // wins where the two end squares overlap.
            if ((workType == ImageLib.EnumType.WORK_TYPE.WORK_MEASURE_ANGLE) ||
                (workType == ImageLib.EnumType.WORK_TYPE.WORK_MEASURE_LENGTH) ||
                (workType == ImageLib.EnumType.WORK_TYPE.WORK_PRESENCE_EDGE))
            {
                if (IsHit(_frtHitPosition[11], x, y))
                    return ImageLib.EnumType.HitPosition.Start;
                if (IsHit(_frtHitPosition[12], x, y))
                    return ImageLib.EnumType.HitPosition.End;
                if (_gpRect.IsVisible(_ptHit))
                    return ImageLib.EnumType.HitPosition.Inside;

                return ImageLib.EnumType.HitPosition.Outside;
            }

            // Diameter mode treats the region as a circle whose radius is half the distance
            // between points 0 and 1.
            if (workType == ImageLib.EnumType.WORK_TYPE.WORK_MEASURE_DIAMETER)
            {
                PointF centerofGP = CenterofGP();
                double distance = Math.Sqrt(Math.Pow(centerofGP.X - x, 2) + Math.Pow(centerofGP.Y - y, 2));

                if (IsHit(_frtHitPosition[2], x, y))
                    return ImageLib.EnumType.HitPosition.East;
                if (distance < Math.Abs(_gpRect.PathPoints[0].X - _gpRect.PathPoints[1].X) / 2)
                    return ImageLib.EnumType.HitPosition.Inside;

                return ImageLib.EnumType.HitPosition.Outside;
            }

            switch (_roiType)
            {
                case ImageLib.EnumType.ROItype.ROI_RECTANGLE:
                    // Edge midpoints and corners are tested before the knob and the interior, so
                    // where the knob overlaps a handle on a small rectangle, the handle wins.
                    if (IsHit(_frtHitPosition[0], x, y))
                    {
                        _ptHit = GravityCenter(_frtHitPosition[0]);
                        return ImageLib.EnumType.HitPosition.North;
                    }
                    if (IsHit(_frtHitPosition[1], x, y))
                    {
                        _ptHit = GravityCenter(_frtHitPosition[1]);
                        return ImageLib.EnumType.HitPosition.NorthEast;
                    }
                    if (IsHit(_frtHitPosition[2], x, y))
                    {
                        _ptHit = GravityCenter(_frtHitPosition[2]);
                        return ImageLib.EnumType.HitPosition.East;
                    }
                    if (IsHit(_frtHitPosition[3], x, y))
                    {
                        _ptHit = GravityCenter(_frtHitPosition[3]);
                        return ImageLib.EnumType.HitPosition.SouthEast;
                    }
                    if (IsHit(_frtHitPosition[4], x, y))
                    {
                        _ptHit = GravityCenter(_frtHitPosition[4]);
                        return ImageLib.EnumType.HitPosition.South;
                    }
                    if (IsHit(_frtHitPosition[5], x, y))
                    {
                        _ptHit = GravityCenter(_frtHitPosition[5]);
                        return ImageLib.EnumType.HitPosition.SouthWest;
                    }
                    if (IsHit(_frtHitPosition[6], x, y))
                    {
                        _ptHit = GravityCenter(_frtHitPosition[6]);
                        return ImageLib.EnumType.HitPosition.West;
                    }
                    if (IsHit(_frtHitPosition[7], x, y))
                    {
                        _ptHit = GravityCenter(_frtHitPosition[7]);
                        return ImageLib.EnumType.HitPosition.NorthWest;
                    }
                    if (IsHit(_frtHitPosition[8], x, y))
                    {
                        // The alignment test reads Work, not the workType argument, and turns a
                        // knob hit into a move.
                        if ((_work == ImageLib.EnumType.WORK_TYPE.WORK_ALIGNMENT_SAD) || (_work == ImageLib.EnumType.WORK_TYPE.WORK_ALIGNMENT_GHT))
                            return ImageLib.EnumType.HitPosition.Inside;

                        _ptHit = GravityCenter(_frtHitPosition[8]);
                        return ImageLib.EnumType.HitPosition.Rotation;
                    }
                    // IsVisible tests the path's filled area, so any point within the outline
                    // counts as Inside.
                    if (_gpRect.IsVisible(new Point(x, y)))
                        return ImageLib.EnumType.HitPosition.Inside;
                    break;
                case ImageLib.EnumType.ROItype.ROI_CIRCLE:
                    // The radius is the distance from the point mean to the east handle's centre;
                    // the east handle is the only one a circle offers.
                    PointF center = CenterofGP();
                    PointF east = GravityCenter(_frtHitPosition[2]);
                    double distance = Math.Sqrt(Math.Pow(x - center.X, 2) + Math.Pow(y - center.Y, 2));
                    double radius = Math.Sqrt(Math.Pow(center.X - east.X, 2) + Math.Pow(center.Y - east.Y, 2));

                    if (IsHit(_frtHitPosition[2], x, y))
                    {
                        _ptHit = GravityCenter(_frtHitPosition[2]);
                        return ImageLib.EnumType.HitPosition.East;
                    }
                    if (distance < radius)
                        return ImageLib.EnumType.HitPosition.Inside;
                    break;
                case ImageLib.EnumType.ROItype.ROI_POLYGON:
                    // Polygons offer only the knob and the interior; the vertex squares Draw
                    // paints are not tested.
                    if (IsHit(_frtHitPosition[8], x, y))
                    {
                        if ((_work == ImageLib.EnumType.WORK_TYPE.WORK_ALIGNMENT_SAD) || (_work == ImageLib.EnumType.WORK_TYPE.WORK_ALIGNMENT_GHT))
                            return ImageLib.EnumType.HitPosition.Inside;

                        _ptHit = GravityCenter(_frtHitPosition[8]);
                        return ImageLib.EnumType.HitPosition.Rotation;
                    }
                    if (_gpRect.IsVisible(new Point(x, y)))
                        return ImageLib.EnumType.HitPosition.Inside;
                    break;
            }

            // A pointer that passes every test, or a shape type not listed, gives Outside.
            return ImageLib.EnumType.HitPosition.Outside;
        }

        /// <summary>
        /// Places a copy of the given outline where a match was found: shift by (diffx, diffy),
        /// then turn by -diffr degrees about matchedPoint. The result goes to _alignGPROI, its
        /// inclusive box to _alignROI, and the same outline relative to that box's top-left to
        /// _originAlignGPROI. Inside this method GPROI names the parameter, hiding the property.
        /// </summary>
        public void calcAlignedRoI(GraphicsPath GPROI, int diffx, int diffy, float diffr, Point matchedPoint)
        {
            float leftMax = (float)100000.0;
            float rightMax = (float)(-100000.0);
            float topMax = (float)(100000.0);
            float bottomMax = (float)(-100000.0);

            PointF[] p = GPROI.PathPoints;
            for (int i = 0; i < GPROI.PointCount; i++)
            {
                p[i].X += diffx;
                p[i].Y += diffy;
            }
            // Positive diffr turns points counter-clockwise on screen: (10,0) about (0,0) with
            // diffr 90 becomes (0,-10).
            if (diffr != 0)
            {
                float cos, sin;
                cos = (float)Math.Cos(-diffr / 180.0 * Math.PI);
                sin = (float)Math.Sin(-diffr / 180.0 * Math.PI);
                for (int i = 0; i < GPROI.PointCount; i++)
                {
                    float dx = p[i].X - matchedPoint.X;
                    float dy = p[i].Y - matchedPoint.Y;
                    p[i].X = matchedPoint.X + (dx * cos - dy * sin);
                    p[i].Y = matchedPoint.Y + (dx * sin + dy * cos);
                    if (p[i].X < leftMax)
                        leftMax = p[i].X;
                    if (p[i].X > rightMax)
                        rightMax = p[i].X;
                    if (p[i].Y < topMax)
                        topMax = p[i].Y;
                    if (p[i].Y > bottomMax)
                        bottomMax = p[i].Y;
                }
            }
            else
            {
                for (int i = 0; i < GPROI.PointCount; i++)
                {
                    // Without a turn, the shifted points are cut to whole pixels toward zero; the
                    // turning branch keeps the fractions.
                    p[i].X = (int)p[i].X;
                    p[i].Y = (int)p[i].Y;
                    if (p[i].X < leftMax)
                        leftMax = p[i].X;
                    if (p[i].X > rightMax)
                        rightMax = p[i].X;
                    if (p[i].Y < topMax)
                        topMax = p[i].Y;
                    if (p[i].Y > bottomMax)
                        bottomMax = p[i].Y;
                }
            }
            // The +1 counts both end pixels, so x from 15 to 25 is 11 wide.
            int width = (int)(rightMax - leftMax + 1);
            int height = (int)(bottomMax - topMax + 1);
            _alignGPROI = new GraphicsPath(p, GPROI.PathTypes);
            _alignROI = new RectangleF(leftMax, topMax, width, height);

            // Corners (10,10),(20,10),(20,15),(10,15) with shift (5,-2) and no turn become
            // (15,8),(25,8),(25,13),(15,13), with box (15,8,11,6) and origin outline
            // (0,0),(10,0),(10,5),(0,5).
            PointF[] p1 = new PointF[GPROI.PointCount];
            for (int i = 0; i < p.Length; i++)
            {
                p1[i].X = (p[i].X - _alignROI.X);
                p1[i].Y = (p[i].Y - _alignROI.Y);
            }

            _originAlignGPROI = new GraphicsPath(p1, GPROI.PathTypes);
        }

        #endregion

        #region Property
        /// <summary>
        /// Returns the stored path object itself, unlike GPROI, which returns a clone.
        /// </summary>
        public GraphicsPath AlignGPROI
        {
            get { return _alignGPROI; }
            set { _alignGPROI = value; }
        }

        public GraphicsPath OriginAlignGPROI
        {
            get { return _originAlignGPROI; }
            set { _originAlignGPROI = value; }
        }

        public RectangleF AlignROI
        {
            get { return _alignROI; }
            set { _alignROI = value; }
        }

        /// <summary>
        /// Rotation(int, int) turns by the pointer angle minus this value, so it must match the
        /// outline's present turn in radians.
        /// </summary>
        public float PreviousRotationAngle
        {
            set { _fOldAngle = value; }
        }

        /// <summary>
        /// Vertex store for polygon editing, which the constructors size to the 752 by 480 frame
        /// and to SystemParam.MAX_POLYGON_POINTS_COUNT.
        /// </summary>
        public PolygonPointManager _polygonPoints;
        public PolygonPointManager PolygonPoints
        {
            get { return _polygonPoints; }
            set { _polygonPoints = value; }
        }

        /// <summary>
        /// Read by the line builders for the band half-height and by HitTest for the alignment
        /// modes.
        /// </summary>
        public EnumType.WORK_TYPE Work
        {
            get { return _work; }
            set { _work = value; }
        }

        /// <summary>
        /// Last pointer or handle centre recorded by HitTest or Drag; Movement measures from it.
        /// </summary>
        public PointF HitPos
        {
            get { return _ptHit; }
            set { _ptHit = value; }
        }

        /// <summary>
        /// Holds the unit last written: radians after Rotation(int, int), degrees after a line
        /// builder.
        /// </summary>
        public float RotateAngle
        {
            get { return _fAngle; }
            set { _fAngle = value; }
        }
        #endregion

        #region Computing Gradient of ROI
        /// <summary>
        /// Slope dy/dx of the line through the north and south edge-midpoint handles, with y
        /// growing down. For two points the least-squares formula reduces to the exact slope: (0,0)
        /// and (2,4) give a = 1/(8-4) = 0.25 and 0.25 × (16-8) = 2. A vertical line returns
        /// positive infinity and a level one 0, both checked before the division.
        /// </summary>
        public double Gradient
        {
            get
            {
                PointF p1 = new PointF((_frtHitPosition[0].Left + _frtHitPosition[0].Right) / 2, (_frtHitPosition[0].Top + _frtHitPosition[0].Bottom) / 2);
                PointF p2 = new PointF((_frtHitPosition[4].Left + _frtHitPosition[4].Right) / 2, (_frtHitPosition[4].Top + _frtHitPosition[4].Bottom) / 2);

                PointF[] p = new PointF[2] { p1, p2 };

                if (p1.X == p2.X)
                    return double.PositiveInfinity;
                else if (p1.Y == p2.Y)
                    return 0;

                double sigmaXX = 0;
                double sigmaX = 0;
                double sigmaXY = 0;
                double sigmaY = 0;
                double a = 0;
                for (int i = 0; i < 2; i++)
                {
                    sigmaXX += Math.Pow(p[i].X, 2);
                    sigmaX += p[i].X;
                    sigmaXY += p[i].X * p[i].Y;
                    sigmaY += p[i].Y;
                }

                // With two points the denominator equals (x1-x2)², which is zero only when x1
                // equals x2, a case already returned above.
                a = 1 / (2 * sigmaXX - Math.Pow(sigmaX, 2));

                return a * (2 * sigmaXY - sigmaX * sigmaY);
            }
        }
        #endregion

        /// <summary>
        /// Same point mean as CenterofGP, without its exception guard.
        /// </summary>
        public PointF ROICenter
        {
            get
            {
                float tx = 0, ty = 0;
                int count = _gpRect.PathPoints.GetLength(0);
                for (int i = 0; i < _gpRect.PathPoints.GetLength(0); i++)
                {
                    tx += _gpRect.PathPoints[i].X;
                    ty += _gpRect.PathPoints[i].Y;
                }

                if (count != 0)
                {
                    tx /= count;
                    ty /= count;
                }

                return new PointF(tx, ty);
            }
        }

        /// <summary>
        /// Axis-aligned box from the last RefreshMaxROI.
        /// </summary>
        public RectangleF ROI
        {
            get { return _frtROI; }

        }

        /// <summary>
        /// Get hands out a clone, so edits to it change nothing until the path is assigned back.
        /// Set keeps the given object itself, rebuilds box and handles, resets the aligned copy to
        /// this outline and its box, and recomputes turning limits for a non-empty path.
        /// </summary>
        public GraphicsPath GPROI
        {
            get
            {
                return (GraphicsPath)_gpRect.Clone();
            }
            set
            {
                _gpRect = value;
                RefreshMaxROI();
                RefreshSubROI();
                // Until calcAlignedRoI runs, the aligned region equals the region itself.
                _alignROI = _frtROI;
                _alignGPROI = (GraphicsPath)_gpRect.Clone();

                if (_gpRect.PointCount > 0)
                    calcRotateRange();
            }
        }

        public EnumType.ROItype Type
        {
            get { return _roiType; }
            set { _roiType = value; }
        }

        /// <summary>
        /// True only when no outline object is held; an empty path still counts as present.
        /// </summary>
        public bool IsVoid
        {
            get
            {
                if (_gpRect == null)
                    return true;

                return false;
            }
        }


        #region Member Variable
        private EnumType.ROItype _roiType;
        private float _fAngle;
        private float _fOldAngle;

        /// <summary>
        /// Turning limits from calcRotateRange, converted from radians to degrees.
        /// </summary>
        private double MaxRotateCW { get { return maxRotateCW / Math.PI * 180.0; } }
        private double MaxRotateCCW { get { return maxRotateCCW / Math.PI * 180.0; } }
        #endregion

        #region Rotation-Limit Member
        /// <summary>
        /// Frame size used for the polygon manager, the circle bound check and the turning limits.
        /// </summary>
        private readonly int CAMERA_RESOLUTION_X = 752;
        private readonly int CAMERA_RESOLUTION_Y = 480;
        /// <summary>
        /// Half-height of a line band in pixels.
        /// </summary>
        private readonly int LENGTH_OFFSET = 18;
        private readonly double PI = Math.PI;
        private readonly double PI2 = Math.PI * 2.0;
        /// <summary>
        /// Default limits of a full turn each way, kept when no vertex's circle crosses a frame
        /// edge.
        /// </summary>
        private double maxRotateCW = Math.PI * 2;
        private double maxRotateCCW = -Math.PI * 2;
        #endregion


        #region Software Rotation-limit Calculation
        /// <summary>
        /// Computes turning limits for the outline about its point mean: each point goes through
        /// calcPointRotateRange, and the smallest clockwise limit and the largest counter-clockwise
        /// value are kept. Both start at ±2π, so a region far from every frame edge keeps a full
        /// turn.
        /// </summary>
        public void calcRotateRange()
        {
            maxRotateCW = PI2;
            maxRotateCCW = -PI2;

            PointF center = CenterofGP();

            double maxCW = 0;
            double maxCCW = 0;
            for (int i = 0; i < _gpRect.PathPoints.Length; i++)
            {
                calcPointRotateRange(center.X, center.Y,
                                     _gpRect.PathPoints[i].X, _gpRect.PathPoints[i].Y,
                                     out maxCW, out maxCCW);
                if (maxCW < maxRotateCW)
                    maxRotateCW = maxCW;
                if (maxCCW > maxRotateCCW)
                    maxRotateCCW = maxCCW;
            }
        }

        /// <summary>
        /// For one point circling the centre at its present distance, finds where that circle meets
        /// each frame edge it reaches. Angles are in [0, 2π), measured from the point in the
        /// direction of rising screen angle, which is clockwise since y grows down. maxCW gets the
        /// smallest of the clockwise-side crossings and maxCCW the largest of the other-side ones.
        /// </summary>
        public void calcPointRotateRange(float centerX, float centerY, float pointX, float pointY,
                                         out double maxCW, out double maxCCW)
        {
            maxCW = PI2;
            maxCCW = -PI2;

            double width = pointX - centerX;
            double height = pointY - centerY;

            double dLength = Math.Sqrt(width * width + height * height);

            // Distances from the centre to the right and bottom pixel rows; the left and top
            // distances are centerX and centerY.
            double borderEastDistance = CAMERA_RESOLUTION_X - 1 - centerX; // EasternDist
            double borderSouthDistance = CAMERA_RESOLUTION_Y - 1 - centerY; // SouthernDist

            List<int> checkDirection = new List<int>();
            // An edge is only considered when the circle reaches past it.
            if (centerY < dLength)      // Norhtern
                checkDirection.Add(0);
            if (borderEastDistance < dLength)     //  Eastern
                checkDirection.Add(1);
            if (borderSouthDistance < dLength)    //  Southern
                checkDirection.Add(2);
            if (centerX < dLength)      //  Western
                checkDirection.Add(3);

            if (checkDirection.Count > 0)
            {
                double rRadius = dLength * dLength;
                double borderAngleCW = 0;
                double borderAngleCCW = 0;
                double angle = CalcAngle2PI(height, width);

                for (int i = 0; i < checkDirection.Count; i++)
                {
                    switch (checkDirection[i])
                    {
                        case 0: // Northern
                            // The circle meets the top edge at (±√(r²-cy²), -cy) from the centre;
                            // CW takes the left point, and 3π minus its angle is the angle of the
                            // right point.
                            borderAngleCW = CalcAngle2PI(-centerY, -Math.Sqrt(rRadius - centerY * centerY));
                            borderAngleCCW = PI * 3 - borderAngleCW;
                            break;
                        case 1:
                            // Right-edge crossings lie at (dx, ±√(r²-dx²)); CW takes the upper
                            // one, and 2π minus it is the lower one.
                            borderAngleCW = CalcAngle2PI(-Math.Sqrt(rRadius - borderEastDistance * borderEastDistance),
                                                        borderEastDistance);
                            borderAngleCCW = PI2 - borderAngleCW;
                            break;
                        case 2:
                            // Bottom edge: CW is the right crossing (s, dy), and π minus it is the
                            // left one.
                            borderAngleCW = CalcAngle2PI(borderSouthDistance, Math.Sqrt(rRadius - borderSouthDistance * borderSouthDistance));
                            borderAngleCCW = PI - borderAngleCW;
                            break;
                        case 3:
                            // Left edge: CW is the lower crossing (-cx, s), and 2π minus it is the
                            // upper one.
                            borderAngleCW = CalcAngle2PI(Math.Sqrt(rRadius - centerX * centerX), -centerX);
                            borderAngleCCW = PI2 - borderAngleCW;
                            break;
                    }

                    // Angles are made relative to the point's own angle and wrapped into [0, 2π).
                    // Example: centre (100,30) and point (140,30), radius 40, reach only the top
                    // edge; crossings at 228.6 and 311.4 degrees give maxCW 3.989 rad and maxCCW
                    // 5.436 rad, the latter being 2π less the 0.848 rad the point can turn the
                    // other way.
                    borderAngleCW -= angle;
                    borderAngleCCW -= angle;
                    if (borderAngleCW < 0)
                        borderAngleCW += PI2;
                    if (borderAngleCCW < 0)
                        borderAngleCCW += PI2;

                    if (borderAngleCW < maxCW)
                        maxCW = borderAngleCW;
                    if (borderAngleCCW > maxCCW)
                        maxCCW = borderAngleCCW;
                }
            }
        }


        /// <summary>
        /// Atan2 result moved into [0, 2π): -π/2 becomes 3π/2.
        /// </summary>
        private double CalcAngle2PI(double height, double width)
        {
            double angle = Math.Atan2(height, width);
            if (angle < 0)
                angle += PI2;
            return angle;
        }

        /// <summary>
        /// Returns false when maxCW is not below maxCCW or when targetAngle lies in [maxCW,
        /// maxCCW], and true otherwise; with limits 3.989 and 5.436, a target of 1.0 gives true and
        /// 4.5 gives false.
        /// </summary>
        private bool CheckInsideRange(double maxCW, double maxCCW, double targetAngle)
        {
            if (maxCW >= maxCCW)
                return false;

            if ((maxCW <= targetAngle) && (maxCCW >= targetAngle))
                return false;
            return true;
        }
        #endregion
    }
}
