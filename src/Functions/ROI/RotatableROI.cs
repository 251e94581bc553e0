/*
 * Adds rotation to a single region of interest. It keeps an unrotated snapshot of the outline
 * path, that snapshot's center and the angle the snapshot already had. Rotate and DragRotate both
 * turn that snapshot by the new angle minus the snapshot angle, then write the result back through
 * OriginalGP with _nowRotate set, so the setter keeps the snapshot. Any other assignment to
 * OriginalGP re-takes the snapshot. It also recomputes, through UpdateRotateRange and
 * CalcPointRotateRange, how far the shape may turn before a point leaves the image. Targets
 * outside that range are clamped to the nearer bound.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Collections.Generic;

namespace ImageLib.Functions.ROI {
    using Matrix = System.Drawing.Drawing2D.Matrix;

    /// <summary>
    /// データクラス: 回転可能なROIクラスの抽象基底クラス
    /// </summary>
    public abstract class RotatableROI : SingleROI {
        /// <summary>
        /// 円周率
        /// </summary>
        public const double PI = 3.141592653589793;

        /// <summary>
        /// 2x円周率
        /// </summary>
        public const double DoublePI = PI * 2.0;

        /// <summary>
        /// 90度
        /// </summary>
        public const float Degree90 = 90.0F;

        /// <summary>
        /// 180度
        /// </summary>
        public const float Degree180 = 180.0F;

        /// <summary>
        /// 270度
        /// </summary>
        public const float Degree270 = 270.0F;

        /// <summary>
        /// 360度
        /// </summary>
        public const float Degree360 = 360.0F;

        /// <summary>
        /// 回転ハンドル描画用ペン
        /// </summary>
        private Pen _arcPen;
        /// <summary>
        /// Black pen, 1.7 wider than _arcPen at creation, drawn first as the outline behind the
        /// arc; DrawRotateHandle resets both widths on each call.
        /// </summary>
        private Pen _arcOutlinePen;

        /// <summary>
        /// 中心マーク描画用ペン
        /// </summary>
        private Pen _centerPen;
        /// <summary>
        /// Black outline pen drawn beneath _centerPen; DrawRotateCenter keeps its width one larger
        /// than _centerPen's.
        /// </summary>
        private Pen _centerOutlinePen;

        /// <summary>
        /// 回転を禁止するかどうかを表す値。
        /// true なら回転を禁止。
        /// </summary>
        private bool _rotateLock;

        /// <summary>
        /// ROIの回転角度(度)
        /// </summary>
        private float _rotateAngle;

        /// <summary>
        /// ROIが回転された状態
        /// </summary>
        private ROI_RotatePosition _rotatePosition;

        /// <summary>
        /// ROIの回転された方向
        /// </summary>
        private ROI_RotateDirection _direction;

        /// <summary>
        /// ROIの回転可能な範囲(度)
        /// </summary>
        private float _maxRotateRangeCW;
        /// <summary>
        /// Absolute bounds of the allowed angle range: CW is the upper bound reached by increasing
        /// the angle, CCW the lower bound reached by decreasing it, both within 0 to 360. The pair
        /// 360 and 0 means rotation is unrestricted.
        /// </summary>
        private float _maxRotateRangeCCW;

        /// <summary>
        /// 回転可能な範囲を制限しているかどうかを表す値。
        /// true なら制限している。
        /// </summary>
        private bool _limitRotate;

        /// <summary>
        /// 回転可能な範囲を制限する角度(度)
        /// </summary>
        private float _limitMaxCW;
        /// <summary>
        /// Bounds of a 20-degree band just inside the bound that last clamped a rotation; while
        /// _limitRotate is set, DragRotate ignores drag angles outside this band.
        /// </summary>
        private float _limitMaxCCW;

        /// <summary>
        /// ROIの回転前のグラフィックパス
        /// </summary>
        private GraphicsPathWrp _unrotatedGP;

        /// <summary>
        /// ROIの回転中心
        /// </summary>
        private PointF _unrotateGPCenter;

        /// <summary>
        /// ROIが回転されている角度
        /// </summary>
        private float _unrotatedAngle;

        /// <summary>
        /// ROIが回転中かどうかを表す値。
        /// true なら回転中。
        /// </summary>
        private bool _nowRotate;

        /// <summary>
        /// ROIの中心座標
        /// </summary>
        private PointF _drawingGPCenter;

        /// <summary>
        /// ROIの元となるグラフィックパス
        /// </summary>
        protected override GraphicsPathWrp OriginalGP {
            get {
                return base.OriginalGP;
            }
            set {
                // A null or empty path resets all rotation state, including the angle, to zero.
                if (value == null || value.PointCount == 0)
                    InitializeROIDataFields();
                else if (!_nowRotate) {
                    // Outside a rotation the new path becomes the snapshot and is taken as already
                    // turned by the current AngleD, so a moved or resized ROI keeps its angle and
                    // later rotations start from it.
                    _unrotatedGP = (GraphicsPathWrp)value.Clone();
                    _unrotateGPCenter = CalcCenter(_unrotatedGP.PathPoints);
                    _unrotatedAngle = AngleD;
                    // Must follow the snapshot and center assignments, since the range is computed
                    // from them; clearing the limit drops any clamp band left from the previous
                    // shape.
                    UpdateRotateRange();
                    _limitRotate = false;
                }
                // Runs in every case; during a rotation only the snapshot update above is skipped.
                base.OriginalGP = value;
            }
        }

        /// <summary>
        /// ROIの回転角度を取得
        /// </summary>
        public override float AngleD {
            get {
                return _rotateAngle;
            }
        }

        /// <summary>
        /// ROIが回転された状態を取得
        /// </summary>
        public ROI_RotatePosition RotatePosition {
            get { return _rotatePosition; }
        }

        /// <summary>
        /// ROIの回転中心を取得
        /// </summary>
        protected PointF RotateCenter {
            // The snapshot's center, not the drawn center; it stays fixed across rotations because
            // rotations do not re-take the snapshot.
            get { return _unrotateGPCenter; }
        }

        /// <summary>
        /// ROIの回転を禁止するかどうかを表す値
        /// </summary>
        public bool RotateLock {
            get { return _rotateLock; }
            set { _rotateLock = value; }
        }

        /// <summary>
        /// 画像の四角形を指定して、回転可能なROIクラスの新しいインスタンスを初期化
        /// </summary>
        /// <param name="imageRectangle">画像の四角形</param>
        /// <param name="rotateAngleD">ROIの回転角度(度)</param>
        /// <param name="rotateLock">ROIの回転を禁止するかどうかを表す値</param>
        /// <param name="originalData">ROIの元となるグラフィックパスを構成する点の配列</param>
        protected RotatableROI(Rectangle imageRectangle, float rotateAngleD, bool rotateLock, PointF[] originalData)
            : base(imageRectangle) {
            // The arc pens have arrow heads at both ends, so the rotate handle reads as a two-way
            // arrow; the center pens have one at the end only.
            _arcPen = new System.Drawing.Pen(AssistanceColor, 4);
            _arcPen.EndCap = LineCap.ArrowAnchor;
            _arcPen.StartCap = LineCap.ArrowAnchor;
            _arcOutlinePen = new System.Drawing.Pen(Color.Black, 4 + 1.7f);
            _arcOutlinePen.EndCap = LineCap.ArrowAnchor;
            _arcOutlinePen.StartCap = LineCap.ArrowAnchor;
            _centerPen = new System.Drawing.Pen(AssistanceColor, SizeHandleWidthHalf);
            _centerPen.EndCap = LineCap.ArrowAnchor;
            _centerOutlinePen = new System.Drawing.Pen(Color.Black, SizeHandleWidthHalf + 1);
            _centerOutlinePen.EndCap = LineCap.ArrowAnchor;

            // Sets a zero angle and the unrestricted range before the optional data below
            // overrides some of them.
            InitializeROIDataFields();

            _rotateLock = rotateLock;

            // Without data the ROI stays empty with angle zero, and rotateAngleD is not used.
            if (originalData != null && originalData.Length > 0) {
                // The given points are taken as already turned by rotateAngleD, which becomes the
                // snapshot angle. The allowed range keeps the unrestricted defaults here until
                // OriginalGP is next assigned outside a rotation.
                _rotateAngle = rotateAngleD;
                UpdateRotatePosition();
                GraphicsPath path = new GraphicsPath(FillMode.Winding);
                path.AddPolygon(originalData);
                _unrotatedGP = new GraphicsPathWrp(path);
                _unrotateGPCenter = CalcCenter(originalData);
                _unrotatedAngle = AngleD;
            }
        }

        /// <summary>
        /// 指定した回転可能なROIクラスから、そのインスタンスを初期化
        /// </summary>
        /// <param name="rotatableROI">初期化に使う回転可能なROIクラス</param>
        protected RotatableROI(RotatableROI rotatableROI)
            : base(rotatableROI) {
            // Pens are cloned so the copy can change their widths without affecting the source's
            // pens.
            _arcPen = rotatableROI._arcPen != null ? (Pen)rotatableROI._arcPen.Clone() : null;
            _arcOutlinePen = rotatableROI._arcOutlinePen != null ? (Pen)rotatableROI._arcOutlinePen.Clone() : null;
            _centerPen = rotatableROI._centerPen != null ? (Pen)rotatableROI._centerPen.Clone() : null;
            _centerOutlinePen = rotatableROI._centerOutlinePen != null ? (Pen)rotatableROI._centerOutlinePen.Clone() : null;

            _rotateLock = rotatableROI._rotateLock;
            _rotateAngle = rotatableROI._rotateAngle;
            _rotatePosition = rotatableROI._rotatePosition;
            _direction = rotatableROI._direction;

            _maxRotateRangeCW = rotatableROI._maxRotateRangeCW;
            _maxRotateRangeCCW = rotatableROI._maxRotateRangeCCW;
            _limitRotate = rotatableROI._limitRotate;
            _limitMaxCW = rotatableROI._limitMaxCW;
            _limitMaxCCW = rotatableROI._limitMaxCCW;

            // The snapshot path is copied through its Clone method; the other fields, including
            // any active clamp band and the _nowRotate flag, are taken as they are.
            _unrotatedGP = rotatableROI._unrotatedGP != null ? (GraphicsPathWrp)rotatableROI._unrotatedGP.Clone() : null;
            _unrotateGPCenter = rotatableROI._unrotateGPCenter;
            _unrotatedAngle = rotatableROI._unrotatedAngle;
            _nowRotate = rotatableROI._nowRotate;

            _drawingGPCenter = rotatableROI._drawingGPCenter;
        }

        /// <summary>
        /// ROIクラスのデータフィールドを初期化 
        /// </summary>
        private void InitializeROIDataFields() {
            // Angle zero with no direction, an unrestricted range (upper bound 360, lower 0) and
            // an empty winding-mode snapshot.
            _rotateAngle = 0.0F;
            _rotatePosition = ROI_RotatePosition.X_Axis_Plus;
            _direction = ROI_RotateDirection.None;

            _maxRotateRangeCW = Degree360;
            _maxRotateRangeCCW = 0.0F;
            _limitRotate = false;
            _limitMaxCW = 0.0F;
            _limitMaxCCW = 0.0F;

            _unrotatedGP = new GraphicsPathWrp(FillMode.Winding);
            _unrotateGPCenter = new PointF();
            _unrotatedAngle = 0.0F;
            _nowRotate = false;

            _drawingGPCenter = new PointF();
        }

        /// <summary>
        /// 描画用のグラフィックパスと周辺情報を更新<para/>
        /// override元: <see cref="ROI.UpdateDrawings()"/>
        /// </summary>
        protected override void UpdateDrawings() {
            // Nothing is recomputed for an empty or not yet created ROI.
            if (IsEmpty || !Created)
                return;

            base.UpdateDrawings();

            // The drawn center is refreshed only in edit mode; in other modes the last value
            // stays.
            if (Mode == ROI_Mode.Edit)
                _drawingGPCenter = CalcCenter(DrawingGP.PathPoints);
        }

        /// <summary>
        /// 回転中心を描画
        /// </summary>
        /// <param name="graphics">描画領域を表すGraphicsクラスのインスタンス</param>
        protected void DrawRotateCenter(Graphics graphics) {
            // A locked ROI gets no center mark.
            if (_rotateLock)
                return;

            // Widths follow SizeHandleWidthHalf on every call, so a change of handle size takes
            // effect at the next draw.
            _centerPen.Width = SizeHandleWidthHalf;
            _centerOutlinePen.Width = SizeHandleWidthHalf + 1;

            // 回転適用
            PointF[] points;
            // Two points on the positive X axis from the center, at SizeHandleWidth and two pixels
            // further, turned by AngleD about the center, give an arrow along the ROI's angle; the
            // outline line reaches the farther point so its black edge shows around the arrow
            // head.
            points = new PointF[2];
            points[0] = new PointF(_drawingGPCenter.X + SizeHandleWidth, _drawingGPCenter.Y);
            points[1] = new PointF(_drawingGPCenter.X + SizeHandleWidth + 2, _drawingGPCenter.Y);

            Matrix rotateMatrix = new Matrix();
            rotateMatrix.RotateAt(AngleD, _drawingGPCenter);
            rotateMatrix.TransformPoints(points);

            // Outline line and black disk, one pixel larger on each side, come first so the
            // colored line and disk are painted over them.
            graphics.DrawLine(_centerOutlinePen, _drawingGPCenter, points[1]);
            graphics.FillEllipse(Brushes.Black, new RectangleF(_drawingGPCenter.X - SizeHandleWidthHalf - 1, _drawingGPCenter.Y - SizeHandleWidthHalf - 1, SizeHandleWidth + 2, SizeHandleWidth + 2));
            graphics.DrawLine(_centerPen, _drawingGPCenter, points[0]);
            graphics.FillEllipse(AssistanceBrush, new RectangleF(_drawingGPCenter.X - SizeHandleWidthHalf, _drawingGPCenter.Y - SizeHandleWidthHalf, SizeHandleWidth, SizeHandleWidth));
        }

        /// <summary>
        /// 回転ハンドルを描画
        /// </summary>
        /// <param name="graphics">描画領域を表すGraphicsクラスのインスタンス</param>
        /// <param name="handleCenter">回転ハンドルの中心座標</param>
        protected void DrawRotateHandle(Graphics graphics, PointF handleCenter) {
            // Example: with SizeHandleWidthHalf 5 the arc pen is 4 wide and the outline pen 6.2.
            _arcPen.Width = SizeHandleWidthHalf * 0.8f;
            _arcOutlinePen.Width = _arcPen.Width + 2.2f;

            float arcSize = SizeHandleWidth * 4.5f;
            float arcSizeHalf = SizeHandleWidthHalf * 4.5f;

            // 円弧描画
            RectangleF rect = new RectangleF(handleCenter.X - arcSizeHalf, handleCenter.Y - arcSizeHalf, arcSize, arcSize);
            // The arc is centered on the direction from the drawn ROI center to the handle,
            // starting 50 degrees before it and sweeping 100. GDI+ measures arc angles clockwise
            // from the X axis, which matches Atan2 on these Y-down coordinates.
            float startAngle = CalcRadianToDegree(Math.Atan2(handleCenter.Y - _drawingGPCenter.Y, handleCenter.X - _drawingGPCenter.X)) - 50;
            // The outline arc reaches margin degrees further at each end so its black border also
            // covers the arrow heads; e.g. SizeHandleWidthHalf 5 gives 6 degrees, an outline sweep
            // of 112. A smaller handle gives a larger margin.
            float margin = 30 / SizeHandleWidthHalf;

            graphics.DrawArc(_arcOutlinePen, rect, startAngle - margin, 100 + (margin * 2));
            graphics.DrawArc(_arcPen, rect, startAngle, 100);
        }

        /// <summary>
        /// ドラッグによる回転処理を行う
        /// </summary>
        /// <param name="destPoint">ドラッグ先の座標</param>
        protected virtual void DragRotate(Point destPoint) {
            // Acts only while the rotate handle is the hovered part and the ROI is unlocked and
            // not empty.
            if (_rotateLock || (HoverInfo.Type != ROI_Hover.Rotate) || IsEmpty)
                return;

            // Subtracting the stored offset gives the point on the handle where it sits now, which
            // after an earlier clamp is not where the cursor is.
            PointF hoverPoint = PointF.Subtract(HoverInfo.Point, HoverInfo.Offset);

            // The turn is the difference between the directions from the rotate center to that
            // handle point and to the cursor. E.g. AngleD 350 plus a 20-degree turn gives 370,
            // wrapped below to 10. The sum lies in 0 to 720, so one subtraction brings it into 0
            // to 360.
            double radian1 = Math.Atan2(hoverPoint.Y - _unrotateGPCenter.Y, hoverPoint.X - _unrotateGPCenter.X);
            double radian2 = Math.Atan2(destPoint.Y - _unrotateGPCenter.Y, destPoint.X - _unrotateGPCenter.X);
            float angle = AngleD + CalcRadianToDegree(radian2 - radian1);

            if (angle > Degree360)
                angle -= Degree360;

            // While clamped, the drag is ignored unless the angle is back inside the 20-degree
            // band. E.g. after a clamp at an upper bound of 100, the band bounds are 80 and 100,
            // and only angles strictly between them get through. The ROI therefore does not jump
            // when the cursor sweeps round the far side.
            if (_limitRotate &&
                IsInsideAngleRange(_limitMaxCW, _limitMaxCCW, angle))
                return;

            // Inside the allowed range the turn is free and any clamp is released.
            if (IsInsideAngleRange(_maxRotateRangeCW, _maxRotateRangeCCW, angle)) {
                _limitRotate = false;
                _direction = CalcDirection(AngleD, angle);
            }
            else {
                // Still outside the range and already clamped: the ROI stays at its bound.
                if (_limitRotate)
                    return;

                // First crossing of the range: clamp to the bound in the direction of travel and
                // set up the band that must be re-entered to release it.
                _limitRotate = true;
                _direction = CalcDirection(AngleD, angle);

                if (_direction == ROI_RotateDirection.ClockWise) {
                    angle = _maxRotateRangeCW;
                    _limitMaxCCW = _maxRotateRangeCW;
                    _limitMaxCW = _maxRotateRangeCW - 20;
                    if (_limitMaxCW < 0)
                        _limitMaxCW += Degree360;
                }
                else if (_direction == ROI_RotateDirection.CounterClockWise) {
                    angle = _maxRotateRangeCCW;
                    _limitMaxCW = _maxRotateRangeCCW;
                    _limitMaxCCW = _maxRotateRangeCCW + 20;
                    if (_limitMaxCCW > Degree360)
                        _limitMaxCCW -= Degree360;
                }
            }

            // A bound of exactly 360 is stored as 0, keeping angles below 360.
            if (angle == Degree360)
                angle = 0;

            // The outline is always rebuilt from the snapshot, turned by the new angle minus the
            // snapshot angle about the snapshot center, so repeated drags do not accumulate
            // rounding.
            Matrix rotateMatrix = new Matrix();
            rotateMatrix.RotateAt(angle - _unrotatedAngle, _unrotateGPCenter);
            PointF[] grpoints = _unrotatedGP.PathPoints;
            rotateMatrix.TransformPoints(grpoints);

            // The handle point is turned by the change actually applied, which after a clamp is
            // smaller than the cursor's turn. The new offset from the cursor to that point lets
            // the next call start from the handle's true position.
            PointF[] hoverPoints = new PointF[] { hoverPoint };
            rotateMatrix.Reset();
            rotateMatrix.RotateAt(angle - AngleD, _unrotateGPCenter);
            rotateMatrix.TransformPoints(hoverPoints);
            HoverInfo = new HoverInfo(HoverInfo.Type, HoverInfo.Hover, destPoint, new SizeF(destPoint.X - hoverPoints[0].X, destPoint.Y - hoverPoints[0].Y), HoverInfo.PartIndex);

            // The angle is stored before OriginalGP is assigned, so anything reading AngleD during
            // that assignment sees the new value.
            _rotateAngle = angle;
            UpdateRotatePosition();

            GraphicsPath drawingPath = new GraphicsPath(FillMode.Winding);
            drawingPath.AddPolygon(grpoints);
            // _nowRotate stops the setter from re-taking the snapshot, recomputing the range
            // relative to the new angle and clearing the clamp.
            _nowRotate = true;
            OriginalGP = new GraphicsPathWrp(drawingPath);
            _nowRotate = false;
        }

        /// <summary>
        /// 指定座標が回転ハンドルの内部座標化を判断する
        /// </summary>
        /// <param name="handleCenter">回転ハンドルの中心座標</param>
        /// <param name="testPoint">カーソル座標</param>
        /// <returns>指定座標が回転ハンドルの内部座標ならtrue</returns>
        protected bool IsInsideRotateHandle(PointF handleCenter, PointF testPoint) {
            // hitArea is both the half-size of a quick bounding test around the handle and the
            // side of the actual hit square.
            float hitArea = SizeHandleWidthHalf * 5;

            // 計算を簡単にする為、円弧の外側へ判定位置を移動し、回転させて判定する
            if (((handleCenter.X - hitArea <= testPoint.X) &&
                (handleCenter.Y - hitArea <= testPoint.Y) &&
                (handleCenter.X + hitArea >= testPoint.X) &&
                (handleCenter.Y + hitArea >= testPoint.Y))) {
                // The square starts to the lower right of handleCenter, offset 0.8 *
                // SizeHandleWidthHalf on both axes, so its diagonal points at 45 degrees. Turning
                // it by the handle's direction minus 45 puts it on the side of the handle facing
                // away from the ROI center, over the arc.
                GraphicsPath path = new GraphicsPath();
                path.AddRectangle(new RectangleF(
                    handleCenter.X + SizeHandleWidthHalf * (float)0.8,
                    handleCenter.Y + SizeHandleWidthHalf * (float)0.8,
                    hitArea,
                    hitArea));

                Matrix rotateMatrix = new Matrix();
                rotateMatrix.RotateAt(CalcRadianToDegree(Math.Atan2(handleCenter.Y - _drawingGPCenter.Y, handleCenter.X - _drawingGPCenter.X)) - 45, handleCenter);
                path.Transform(rotateMatrix);

                return path.IsVisible(testPoint);
            }

            return false;
        }

        /// <summary>
        /// ROIの回転可能な範囲を設定
        /// </summary>
        private void UpdateRotateRange() {
            // Starts from the unrestricted pair and narrows it point by point. The smallest upper
            // allowance and the largest lower bound over all snapshot points win, since the first
            // point to reach an edge stops the turn.
            _maxRotateRangeCW = Degree360;
            _maxRotateRangeCCW = 0;

            PointF[] grPoints = _unrotatedGP.PathPoints;
            float calcMaxCW = 0.0f;
            float calcMaxCCW = 0.0f;

            for (int i = 0; i < grPoints.Length; i++) {
                CalcPointRotateRange(grPoints[i], out calcMaxCW, out calcMaxCCW);

                if (calcMaxCW < _maxRotateRangeCW)
                    _maxRotateRangeCW = calcMaxCW;

                if (calcMaxCCW > _maxRotateRangeCCW)
                    _maxRotateRangeCCW = calcMaxCCW;
            }

            // Per-point values are relative to the snapshot, and adding AngleD makes them
            // absolute; from the OriginalGP setter AngleD equals the snapshot angle. E.g. relative
            // 210 and 330 at AngleD 40 become 250 and 10. Values still at 360 or 0 mean no point
            // limits that direction and are left unchanged.
            if (_maxRotateRangeCW != Degree360) {
                _maxRotateRangeCW += AngleD;
                if (_maxRotateRangeCW >= Degree360)
                    _maxRotateRangeCW -= Degree360;
            }

            if (_maxRotateRangeCCW != 0.0f) {
                _maxRotateRangeCCW += AngleD;
                if (_maxRotateRangeCCW > Degree360)
                    _maxRotateRangeCCW -= Degree360;
            }
        }

        /// <summary>
        /// 指定ピクセルの回転可能な範囲を計算
        /// </summary>
        /// <param name="point">指定ピクセル</param>
        /// <param name="maxCW">ROIの回転可能な時計回りの最大角度(度)</param>
        /// <param name="maxCCW">ROIの回転可能な反時計回りの最大角度(度)</param>
        private void CalcPointRotateRange(PointF point, out float maxCW, out float maxCCW) {
            // Returns the unrestricted 360 and 0 when the circle the point traces about the rotate
            // center stays inside the image.
            maxCW = Degree360;
            maxCCW = 0.0f;

            // The image edges lie at 0 and at PixelMaxX and PixelMaxY, so these are the center's
            // distances to the left, top, right and bottom edges.
            double x = point.X - _unrotateGPCenter.X;
            double y = point.Y - _unrotateGPCenter.Y;
            double dist = Math.Sqrt((x * x) + (y * y));
            double disttoLeft = _unrotateGPCenter.X;
            double disttoTop = _unrotateGPCenter.Y;
            double disttoRight = PixelMaxX - _unrotateGPCenter.X;
            double disttoBottom = PixelMaxY - _unrotateGPCenter.Y;

            // Edge indices 0 to 3 are top, right, bottom, left. An edge is listed when it is
            // nearer the center than the point, because then the point's circle crosses it.
            List<int> lineList = new List<int>();

            if (disttoTop < dist)
                lineList.Add(0);

            if (disttoRight < dist)
                lineList.Add(1);

            if (disttoBottom < dist)
                lineList.Add(2);

            if (disttoLeft < dist)
                lineList.Add(3);

            if (lineList.Count > 0) {
                double calcW = dist * dist;
                float calcAngle = 0.0f;
                float calcAngle2 = 0.0f;
                // Angles here run from the positive X axis with Y pointing down, in 0 to 360, the
                // same sense as the rotation angle.
                float pointAngle = CalcAngleDegree(y, x);

                // For each crossed edge, calcAngle is the crossing met first when the angle
                // increases and calcAngle2 the one met first when it decreases. The arc between
                // them lies outside the image.
                for (int i = 0; i < lineList.Count; i++) {
                    switch (lineList[i]) {
                        case 0:
                            // Example: center (50, 20), point (90, 20), radius 40, top edge 20
                            // away. The circle meets that edge at (±34.64, -20), giving 210 and
                            // 540 - 210 = 330. With pointAngle 0 the point may turn up by 210 or
                            // back down to 330.
                            calcAngle = CalcAngleDegree(-disttoTop, -Math.Sqrt(calcW - disttoTop * disttoTop));
                            calcAngle2 = 540 - calcAngle;
                            break;
                        case 1:
                            calcAngle = CalcAngleDegree(-Math.Sqrt(calcW - disttoRight * disttoRight), disttoRight);
                            calcAngle2 = Degree360 - calcAngle;
                            break;
                        case 2:
                            calcAngle = CalcAngleDegree(disttoBottom, Math.Sqrt(calcW - disttoBottom * disttoBottom));
                            calcAngle2 = Degree180 - calcAngle;
                            break;
                        case 3:
                            calcAngle = CalcAngleDegree(Math.Sqrt(calcW - disttoLeft * disttoLeft), -disttoLeft);
                            calcAngle2 = Degree360 - calcAngle;
                            break;
                    }

                    // Made relative to the point's own angle, then narrowed by FloatMargin on both
                    // sides so each bound stops short of the edge.
                    calcAngle -= pointAngle;
                    calcAngle2 -= pointAngle;

                    calcAngle -= FloatMargin;
                    calcAngle2 += FloatMargin;

                    // Near-zero values are snapped: a zero upward allowance stays 0, while a
                    // near-zero lower bound becomes 360, allowing no turn back. Negative values
                    // wrap into 0 to 360.
                    if (Math.Abs(calcAngle) < FaultTolerance)
                        calcAngle = 0;
                    else if (calcAngle < 0)
                        calcAngle += Degree360;

                    if (Math.Abs(calcAngle2) < FaultTolerance)
                        calcAngle2 = Degree360;
                    else if (calcAngle2 < 0)
                        calcAngle2 += Degree360;

                    // Across several crossed edges the tightest values are kept, as in
                    // UpdateRotateRange.
                    if (calcAngle < maxCW)
                        maxCW = calcAngle;

                    if (calcAngle2 > maxCCW)
                        maxCCW = calcAngle2;
                }
            }
        }

        /// <summary>
        /// ROIを回転
        /// </summary>
        public virtual void Rotate(float angleD) {
            // Acts only in edit mode on an unlocked, non-empty ROI.
            if (_rotateLock || IsEmpty || Mode != ROI_Mode.Edit)
                return;

            // Normalizes into 0 up to but not including 360; e.g. -30 becomes 330 and 725 becomes
            // 5.
            angleD %= Degree360;

            if (angleD < 0)
                angleD += RotatableROI.Degree360;

            // Unlike DragRotate, a direct call ignores any clamp band and always checks against
            // the full range.
            _direction = CalcDirection(AngleD, angleD);
            _limitRotate = false;

            // An out-of-range target is clamped to the bound on the side it is approached from,
            // with the same 20-degree band as in DragRotate.
            if (!IsInsideAngleRange(_maxRotateRangeCW, _maxRotateRangeCCW, angleD)) {
                _limitRotate = true;
                if (_direction == ROI_RotateDirection.ClockWise) {
                    angleD = _maxRotateRangeCW;
                    _limitMaxCCW = _maxRotateRangeCW;
                    _limitMaxCW = _maxRotateRangeCW - 20;
                    if (_limitMaxCW < 0)
                        _limitMaxCW += Degree360;
                }
                else if (_direction == ROI_RotateDirection.CounterClockWise) {
                    angleD = _maxRotateRangeCCW;
                    _limitMaxCW = _maxRotateRangeCCW;
                    _limitMaxCCW = _maxRotateRangeCCW + 20;
                    if (_limitMaxCCW > Degree360)
                        _limitMaxCCW -= Degree360;
                }
            }

            if (angleD == Degree360)
                angleD = 0;

            // Same steps as in DragRotate: turn the snapshot, store the angle, then assign under
            // _nowRotate.
            Matrix rotateMatrix = new Matrix();
            rotateMatrix.RotateAt(angleD - _unrotatedAngle, _unrotateGPCenter);
            PointF[] grpoints = _unrotatedGP.PathPoints;
            rotateMatrix.TransformPoints(grpoints);

            _rotateAngle = angleD;
            UpdateRotatePosition();

            GraphicsPath path = new GraphicsPath(FillMode.Winding);
            path.AddPolygon(grpoints);
            _nowRotate = true;
            OriginalGP = new GraphicsPathWrp(path);
            _nowRotate = false;
            // The outline moved under a still cursor, so hover is re-tested at the last mouse
            // location.
            HoverTest(MouseLocation);
        }

        /// <summary>
        /// 高さと幅を指定して、角度(度)を求める
        /// </summary>
        /// <param name="height">位置の高さ</param>
        /// <param name="width">位置の幅</param>
        /// <returns>角度(度)</returns>
        public static float CalcAngleDegree(double height, double width) {
            // Example: height 1 and width 0 give 90; height -1 and width 0 give 270.
            double radian = Math.Atan2(height, width);

            if (radian < 0)
                radian += DoublePI;

            return (float)((radian / PI) * 180);
        }

        /// <summary>
        /// ラジアンを度(0～360)に変換
        /// </summary>
        /// <param name="radian">ラジアン</param>
        /// <returns>角度(度)</returns>
        public static float CalcRadianToDegree(double radian) {
            // The modulo first folds any radian value, such as a difference of two Atan2 results
            // in DragRotate; e.g. -π/2 becomes 3π/2, which is 270 degrees.
            radian %= DoublePI;
            if (radian < 0)
                radian += DoublePI;

            return (float)((radian / PI) * 180);
        }
        
        /// <summary>
        /// 回転方向を求める
        /// </summary>
        /// <param name="referenceAngle">現在の角度(度)</param>
        /// <param name="targetAngle">向かっている角度(度)</param>
        /// <returns>回転方向</returns>
        private static ROI_RotateDirection CalcDirection(float referenceAngle, float targetAngle) {
            if (referenceAngle == targetAngle)
                return ROI_RotateDirection.None;

            // The half circle from the reference down by 180 degrees counts as counterclockwise
            // and the other half as clockwise. E.g. with reference 30, 60 is clockwise while 10
            // and 350 are counterclockwise; with reference 200, 100 is counterclockwise and 250
            // clockwise.
            if (IsInsideAngleRange(referenceAngle, referenceAngle + ((referenceAngle < Degree180) ? Degree180 : -180), targetAngle))
                return ROI_RotateDirection.CounterClockWise;
            else
                return ROI_RotateDirection.ClockWise;
        }

        /// <summary>
        /// 指定した角度が左回り・右回りの角度の範囲の内側かどうかを判断する
        /// </summary>
        /// <param name="rangeCW">左回りの角度の範囲(度)</param>
        /// <param name="rangeCCW">右回りの角度の範囲(度)</param>
        /// <param name="targetAngle">判断したい角度(度)</param>
        /// <returns>指定した角度が左回り・右回りの角度の範囲の内側ならtrue</returns>
        private static bool IsInsideAngleRange(float rangeCW, float rangeCCW, float targetAngle) {
            // rangeCW is the upper bound and rangeCCW the lower one. Bounds equal within
            // FaultTolerance describe no range and contain nothing.
            if (Math.Abs(rangeCW - rangeCCW) < FaultTolerance)
                return false;

            // Upper >= lower means the range does not wrap, and the default pair 360 and 0 then
            // contains every angle. Otherwise it wraps through 0; e.g. 210 and 330 contain angles
            // up to 210 and from 330 on, both ends included.
            if (rangeCW >= rangeCCW)
                return rangeCW >= targetAngle && rangeCCW <= targetAngle;
            else
                return rangeCW >= targetAngle || rangeCCW <= targetAngle;
        }

        /// <summary>
        /// ROIの明るさの自動設定を行う<para/>
        /// override元: <see cref="ROI.UpdateAutoBright"/>
        /// </summary>
        protected override void UpdateAutoBright() {
            // The ROI is highlighted while hovered, except when the hovered part is the rotate
            // handle; with AutoBright off, Bright is left alone.
            if (AutoBright) {
                PauseRedrawEvent();
                Bright = HoverInfo.Hover && !(HoverInfo.Type == ROI_Hover.Rotate);
                ResumeRedrawEvent();
            }
        }

        /// <summary>
        /// ROIの回転された状態を更新
        /// </summary>
        private void UpdateRotatePosition() {
            // Exact multiples of 90 map to the axes and the open intervals between them to
            // quadrants 1 to 4. An angle of 360 or more falls through to the positive X axis.
            if (_rotateAngle == 0.0f) {
                _rotatePosition = ROI_RotatePosition.X_Axis_Plus;
            }
            else if (_rotateAngle < RotatableROI.Degree90) {
                _rotatePosition = ROI_RotatePosition.Quadrant1;
            }
            else if (_rotateAngle == RotatableROI.Degree90) {
                _rotatePosition = ROI_RotatePosition.Y_Axis_Plus;
            }
            else if (_rotateAngle < RotatableROI.Degree180) {
                _rotatePosition = ROI_RotatePosition.Quadrant2;
            }
            else if (_rotateAngle == RotatableROI.Degree180) {
                _rotatePosition = ROI_RotatePosition.X_Axis_Minus;
            }
            else if (_rotateAngle < RotatableROI.Degree270) {
                _rotatePosition = ROI_RotatePosition.Quadrant3;
            }
            else if (_rotateAngle == RotatableROI.Degree270) {
                _rotatePosition = ROI_RotatePosition.Y_Axis_Minus;
            }
            else if (_rotateAngle < RotatableROI.Degree360) {
                _rotatePosition = ROI_RotatePosition.Quadrant4;
            }
            else {
                _rotatePosition = ROI_RotatePosition.X_Axis_Plus;
            }
        }
    }
}
