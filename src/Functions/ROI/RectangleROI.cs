/*
 * Models a rotatable rectangular region of interest over an image that is created, resized, moved
 * and rotated with the mouse, drawn with handles, and convertible to polygon or circle regions.
 * Vertices live in image pixel coordinates in OriginalGP, while DrawingGP and the four
 * side-midpoint handles are in screen coordinates. Creation runs MouseDown (anchor), MouseMove
 * (preview) and MouseUp (commit only within the minimum and maximum size); afterwards HoverTest
 * picks the part under the pointer and a left drag hands it to Drag. Each new vertex set goes
 * through the OriginalGP setter, which pulls points into the image and recomputes the side drag
 * limits that DragScale clamps to.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows.Forms;

namespace ImageLib.Functions.ROI
{
    using Matrix = System.Drawing.Drawing2D.Matrix;

    /// <summary>
    /// [Class] 사각 ROI 정의 클래스
    /// </summary>
    public class RectangleROI : RotatableROI, ITypeConvertableArealROI
    {
        // Role: 사각 ROI의 ROI 타입 정보 제공

        #region ★ ROI 타입 정보 제공:

        // Value: 사각 ROI의 ROI 구분 값 [읽기 전용]
        public override ROI_TYPE Type
        {
            get { return ROI_TYPE.RECTANGLE; }
        }

        #endregion

        // Role: 사각 ROI의 Mode 제어

        #region ★ Mode 제어:

        // Action: Mode 설정(Mode 변경시 문맥에 따른 추가 처리)
        // Param: value - Mode 설정 값
        public override ROI_Mode Mode
        {
            get
            {
                return base.Mode;    // 베이스 반환
            }
            set
            {
                if (this.Mode != value)
                {
                    // Switching to View first ends any drag through TerminateModification, so a
                    // rectangle still being drawn by mouse is discarded rather than left half
                    // made; assigning the current mode again does nothing at all.
                    if (value == ROI_Mode.View)
                    {
                        TerminateModification();    // 수정 종료
                    }

                    base.Mode = value;    // 베이스 처리
                }
            }
        }

        #endregion

        // Role: 사각 ROI의 타겟 Rectangle 크기 정보 관리

        #region ★ 타겟 Rectangle 크기 정보 관리:

        // Value: 타겟 Rectangle 폭
        private float _width;
        /// <summary>
        /// _width is the distance between the outer vertex coordinates, so the + 1 turns it into a
        /// pixel count: a side from column 10 to column 19 is 9 apart and covers 10 pixels. This
        /// matches the Right - 1 and Bottom - 1 vertices built by the Rectangle constructor and the
        /// Width - 1 size used in MouseUp. Returns 0 while _width is zero or negative, which is the
        /// state after InitializeROIDataFields.
        /// </summary>
        public int Width
        {
            get
            {
                if (_width <= 0) return 0;
                return CalcPixelPoint(new PointF(_width, _height)).X + 1;
            }
        }

        // Value: 타겟 Rectangle 높이
        private float _height;
        /// <summary>
        /// Same conversion for the vertical side using _height; the zero guard tests _width, so
        /// Height reads 0 whenever _width is not positive.
        /// </summary>
        public int Height
        {
            get
            {
                if (_width <= 0) return 0;
                return CalcPixelPoint(new PointF(_width, _height)).Y + 1;
            }
        }

        #endregion

        // Role: 사각 ROI의 최소/최대 사이즈 제어

        #region ★ 최소/최대 사이즈 제어:

        // Error: 최소 크기, 최대 크기
        private Size _minimumSize, _maximumSize;

        #endregion

        // Role: 사각 ROI의 드래그 및 핸들 정보 관리

        #region ★ 드래그 및 핸들 정보 관리:

        // Value: 각 변의 드래그 제한 길이
        private float _northLineDragMax;
        /// <summary>
        /// These limits, like the north one above, are filled by UpdateLineDragMax and capped by
        /// _maximumSize; DragScale clamps _width to the east or west value and _height to the north
        /// or south value, depending on which vertex or side is moving.
        /// </summary>
        private float _eastLineDragMax;
        private float _southLineDragMax;
        private float _westLineDragMax;

        // Value: 생성 중 드래그 시작 위치
        private Point _virtualLocation;

        // Value: 변 크기 조정 핸들 중심 좌표
        private PointF[] _lineSizeHandleCenter;

        #endregion

        // Role: 사각 ROI의 그리기 정보 관리

        #region ★ 그리기 정보 관리:

        // Value: 사각 ROI의 원본 GraphicsPathWrp 객체(ROI 생성 후에 유효함)
        protected override GraphicsPathWrp OriginalGP
        {
            get { return base.OriginalGP; }
            // Every vertex change made in this class, from the constructor, MouseUp and DragScale,
            // passes through this setter. A null or empty path clears size, drag limits, anchor
            // and handle midpoints; otherwise the points are first limited to the pixel bounds and
            // the drag limits are then measured from those limited points, before the base stores
            // the path.
            set
            {
                if (value == null)
                {
                    InitializeROIDataFields();
                }
                //  이미지 벗어나는 것 허용하지 않고 이미지 경계 내부로 정점 이동 처리
                else if(value.PointCount == 0)
                {
                    InitializeROIDataFields();
                }
                else
                {
                    // Pulling vertices inside the PixelMin and PixelMax bounds has to come before
                    // UpdateLineDragMax; a vertex left above PixelMinY would otherwise make a
                    // limit such as vertex Y minus PixelMinY negative.
                    value.LimitOutsidePoints(this.PixelMinX, this.PixelMaxX, this.PixelMinY, this.PixelMaxY);

                    UpdateLineDragMax(value.PathPoints);
                }

                base.OriginalGP = value;    // 베이스 처리
            }
        }


        #endregion


        /// <summary>
        /// Creates an uncreated ROI over a whole image of the given size at origin 0,0, with no
        /// rotation, no vertices and the default 5 by 5 minimum; the user then draws it with the
        /// mouse.
        /// </summary>
        public RectangleROI(int imageWidth, int imageHeight)
            : this(new Rectangle(0, 0, imageWidth, imageHeight), 0, false, null, RectangleROI.SizeMinLimit)
        {
        }

        /// <summary>
        /// Same image bounds with a rotation angle, lock flag and four vertices; the vertices are
        /// kept only if they pass the checks in the main constructor.
        /// </summary>
        public RectangleROI(int imageWidth, int imageHeight, float rotateAngleD, bool rotateLock, PointF[] originalData)
            : this(new Rectangle(0, 0, imageWidth, imageHeight), rotateAngleD, rotateLock, originalData, RectangleROI.SizeMinLimit)
        {
        }

        /// <summary>
        /// As above but with a caller minimum size, which the main constructor replaces with
        /// SizeMinLimit if either side is below 5.
        /// </summary>
        public RectangleROI(int imageWidth, int imageHeight, float rotateAngleD, bool rotateLock, PointF[] originalData
                                                                                                             , Size minimumSize)
            : this(new Rectangle(0, 0, imageWidth, imageHeight), rotateAngleD, rotateLock, originalData, minimumSize)
        {
        }

        /// <summary>
        /// Uncreated ROI over an arbitrary image rectangle, which need not start at 0,0.
        /// </summary>
        public RectangleROI(Rectangle imageRectangle)
        	: this(imageRectangle, 0, false, null, RectangleROI.SizeMinLimit)
        {
        }

        /// <summary>
        /// Image rectangle plus angle, lock and vertices, using the default minimum size.
        /// </summary>
        public RectangleROI(Rectangle imageRectangle, float rotateAngleD, bool rotateLock, PointF[] originalData)
            : this(imageRectangle, rotateAngleD, rotateLock, originalData, RectangleROI.SizeMinLimit)
        {
        }

        // Action: 사각 영역으로 ROI 생성(회전 없음)
        public RectangleROI(Rectangle imageRectangle, bool rotateLock, Rectangle rectangle)
            : this(imageRectangle, 0, rotateLock, new PointF[] {
                new PointF(rectangle.Left, rectangle.Top),
                new PointF(rectangle.Right - 1, rectangle.Top),
                new PointF(rectangle.Right - 1, rectangle.Bottom - 1),
                new PointF(rectangle.Left, rectangle.Bottom - 1) })
        {
        }

        // Gets: Mode가 Create일 시 정상적인 사각 추가를 위한 배열 index 값 선언
        private readonly int[] _index = { 0, 1, 2, 3, 0, 1, 2, 3 };

        /// <summary>
        /// [생성자] 생성자
        /// </summary>
        /// <param name="imageRectangle">이미지 경계 포인터</param>
        /// <param name="rotateAngleD">회전 각도(0 ~ 360)</param>
        /// <param name="rotateLock">회전 잠금 상태(true: 회전 불가능, false: 회전 가능)</param>
        /// <param name="originalData">ROI 정점 좌표(4개)</param>
        /// <param name="minimumSize">최소 크기</param>
        public RectangleROI(Rectangle imageRectangle, float rotateAngleD, bool rotateLock, PointF[] originalData
                                                                                                             , Size minimumSize)
            : base(imageRectangle, rotateAngleD, rotateLock, originalData)
        {	// 파일불러오기에 의한 ROI 생성 시 최소 영역보다 작은 ROI 가 발생될 수 있어 최소영역보다
            //	   작은 경우는 ROI를 생성하지 않아야 됨.
            // ROI 정보가 비정상적인 경우 ROI가 생성 되지 않아 검사가 이루어지지 않음.
            if (imageRectangle.Width < 5
                || imageRectangle.Height < 5)
                return;
            // The requested minimum is accepted only when both sides reach SizeMinLimit; otherwise
            // both fall back to it, so a request of 10 by 3 becomes 5 by 5, not 10 by 5.
            int specLowerLimit = minimumSize.Width;
            if (specLowerLimit >= RectangleROI.SizeMinLimit.Width)    // 사각 최솟값 정상
            {
                if (minimumSize.Height >= RectangleROI.SizeMinLimit.Height)    // 사각 최솟값 정상
                {
                    _minimumSize = minimumSize;    // 사각 최솟값 지정
                }
                else
                {
                    _minimumSize = RectangleROI.SizeMinLimit;    // 사각 최솟값 = 사각 최솟값 제한
                }
            }
            else    // 사각 최솟값 부정상
            {
                _minimumSize = RectangleROI.SizeMinLimit;    // 사각 최솟값 = 사각 최솟값 제한
            }
            // The maximum is fixed here whatever the image size; it caps the drag limits and the
            // sizes accepted both here and in MouseUp.
            _maximumSize = new Size(892, 892);    // 사각 최대값 = 사각 최대값 제한

            // 사각 멤버 초기화
            InitializeROIDataFields();

            // Only exactly four vertices are considered; null or any other count falls through to
            // the empty, uncreated state at the end.
            if (originalData != null && originalData.Length == 4)
            {
                PointF[] drawingData;
                if (rotateAngleD != 0)
                {
                    // The vertices are cloned before being turned back by -rotateAngleD about
                    // their centre, so the caller's array keeps its rotated values, which are the
                    // ones later stored in the path.
                    drawingData = (PointF[])originalData.Clone();    // 정점들 복제

                    var invertOriginalMatrix = new Matrix();
                    invertOriginalMatrix.RotateAt(-rotateAngleD, CalcCenter(drawingData));
                    invertOriginalMatrix.TransformPoints(drawingData);
                }
                else
                {
                    // With no rotation the caller's array is read as is; nothing below writes to
                    // drawingData.
                    drawingData = originalData;
                }
                // rectanglePortion is the pixel bounding box of the unrotated vertices. The checks
                // that follow require sides 0-1 and 2-3 to be horizontal and sides 1-2 and 3-0
                // vertical within 0.1, the box to lie within PixelMinX..PixelMaxX and
                // PixelMinY..PixelMaxY, and its size to be between the minimum and the image size.
                var rectanglePortion = CalcPixelPointsBound(CalcPixelPoints(drawingData));

                // 주의: ROI 조건
                //	1) 회전 역정렬 후 축 정렬된 사각이어야 함
                //	2) 이미지 경계 안쪽에 완전히 포함되어 있어야 함
                //	3) 최소 폭/높이 보다 작거나 최대 폭/높이 보다 크면 안됨
                if (Math.Abs(drawingData[0].Y - drawingData[1].Y) < 0.1f
                 && Math.Abs(drawingData[1].X - drawingData[2].X) < 0.1f
                 && Math.Abs(drawingData[2].Y - drawingData[3].Y) < 0.1f
                 && Math.Abs(drawingData[3].X - drawingData[0].X) < 0.1f
                 && rectanglePortion.Left >= PixelMinX && rectanglePortion.Top >= PixelMinY
                 && rectanglePortion.Right - 1 <= PixelMaxX && rectanglePortion.Bottom - 1 <= PixelMaxY)	// 주석: ROI 제약사항 최소영역 이미지 안쪽여야 한다.
                {
                    if (rectanglePortion.Width >= _minimumSize.Width && rectanglePortion.Width <= ImageRectangle.Width
                        && rectanglePortion.Height >= _minimumSize.Height && rectanglePortion.Height <= ImageRectangle.Height)
                    {
                        {	// 주석: 회전 중에는 ROI가 Polygon 이 되기 때문에 ROI 클래스에서 폭, 높이 값을 관리 해야한다.
                            //	   ROI 조건에 맞지 않은 회전 ROI 값으로 폭, 높이 설정 금지 해야 된다.
                            float dragX = drawingData[0].X - drawingData[1].X;
                            float dragY = drawingData[0].Y - drawingData[1].Y;
                            // Side lengths come from the unrotated points: _width is the distance
                            // from vertex 0 to 1, _height from vertex 0 to 3. For vertices
                            // (10,20), (49,20), (49,39), (10,39) that gives 39 and 19, then
                            // checked through Width and Height against the minimum and the fixed
                            // maximum.
                            _width = (float)Math.Sqrt(dragX * dragX + dragY * dragY);
                            if (this.Width >= _minimumSize.Width && this.Width <= _maximumSize.Width)
                            {
                                dragX = drawingData[0].X - drawingData[3].X;
                                dragY = drawingData[0].Y - drawingData[3].Y;
                                _height = (float)Math.Sqrt(dragX * dragX + dragY * dragY);
                                if (this.Height >= _minimumSize.Height && this.Height <= _maximumSize.Height)
                                {
                                    // ROI 원본 GraphicsPathWrp 객체 생성
                                    var originalGP = new GraphicsPath(FillMode.Winding);
                                    // The stored path uses the rotated originalData, not the
                                    // unrotated copy, so OriginalGP keeps the shape as it lies on
                                    // the image.
                                    originalGP.AddPolygon(originalData);

                                    // 사각 ROI 생성 처리
                                    Created = true;    // 생성됨

                                    // 사각 멤버 초기화(ROI 원본 GraphicsPathWrp 객체) - 사각 ROI 생성 처리 다음에!
                                    OriginalGP = new GraphicsPathWrp(originalGP);
                                    // Returning here keeps the accepted state; each failed check
                                    // instead falls through to the reset below.
                                    return;
                                }
                            }
                        }
                    }
                }
            }

            // Any failed check leaves an uncreated ROI with zero size and an empty path, which the
            // OriginalGP setter treats as a reset of the side data.
            _width = 0;
            _height = 0;
            Created = false;
            OriginalGP = new GraphicsPathWrp(FillMode.Winding);
        }

        // Action: 복사 생성자
        // Param: rectangleROI - 복사 대상 RectangleROI 객체
        private RectangleROI(RectangleROI rectangleROI)
            : base(rectangleROI)
        {
            // 사각 값 설정
            _minimumSize = rectangleROI._minimumSize;
            _maximumSize = rectangleROI._maximumSize;
            _northLineDragMax = rectangleROI._northLineDragMax;
            _eastLineDragMax = rectangleROI._eastLineDragMax;
            _southLineDragMax = rectangleROI._southLineDragMax;
            _westLineDragMax = rectangleROI._westLineDragMax;
            _width = rectangleROI._width;
            _height = rectangleROI._height;
            _virtualLocation = rectangleROI._virtualLocation;
            // Scalar fields are copied directly; the midpoint array is cloned so the copy and the
            // source move their handles independently.
            _lineSizeHandleCenter = rectangleROI._lineSizeHandleCenter != null ? (PointF[])rectangleROI._lineSizeHandleCenter.Clone() : null;
        }

        // Action: 사각 멤버 초기화
        private void InitializeROIDataFields()
        {
            // 사각 멤버 초기화
            _northLineDragMax = 0;
            _eastLineDragMax = 0;
            _southLineDragMax = 0;
            _westLineDragMax = 0;
            _width = 0;
            _height = 0;
            _virtualLocation = new Point();
            // A fresh four-slot array is needed because Draw and HoverTest index midpoints 0 to 3
            // without checking the length.
            _lineSizeHandleCenter = new PointF[4];
        }

        #region ★ 가상 메소드 재정의:

        // Action: 복제 메소드
        public override object Clone()
        {
            // Goes through the private copy constructor, which copies the base state via
            // base(rectangleROI) and then this class's own fields.
            return new RectangleROI(this);
        }

        // Action: 그리기 메소드
        public override void Draw(Graphics graphics, bool passFail)
        {
            // A hidden ROI draws nothing, not even the preview of one being created.
            if (Visible == false)  // 가시성 설정 값이 FALSE일시
            {
                return;    // 아무 동작 하지 않음
            }

            // The colour depends on brightness, pass or fail and whether the ROI is created; it is
            // kept in CurrentColor so the caption below can reuse it.
            CurrentColor = CalcColor(Bright, passFail, Created);    // 고유 ROI 색상을 화면에 적용 밝기 기준 색상으로 계산
            var brush = new SolidBrush(CurrentColor);
            var pen = new Pen(CurrentColor, Bold ? 5 : 2);
            // Each shape is drawn twice: first with a black pen 1.5 wider than the coloured one
            // (3.5 against 2, or 6.5 against 5 when Bold), then with the coloured pen on top,
            // leaving a black rim of 0.75 on each side.
            var penOutline = new Pen(Color.Black, Bold ? 6.5f : 3.5f);
            if (Created)    // 생성 상태
            {
                switch (Mode)    // 모드
                {
                    case ROI_Mode.Edit:    // 편집 모드
                        // 사각 핸들 그리기
                        PointF[] drawingPoints = DrawingGP.PathPoints;
                        // All black handle backings and the black path are drawn before any
                        // coloured fill, so no backing covers a neighbouring coloured handle. The
                        // loop relies on the drawing path having four points to match the four
                        // side midpoints.
                        for (int partIndex = 0; partIndex < drawingPoints.Length; partIndex++)
                        {
                            DrawLineSizeHandleOutline(graphics, _lineSizeHandleCenter[partIndex], false);
                            DrawSizeHandleOutline(graphics, drawingPoints[partIndex], false);
                        }

                        // ROI 외곽선 그리기
                        DrawingGP.DrawPath(graphics, penOutline);

                        // 사각 핸들 그리기
                        for (int partIndex = 0; partIndex < drawingPoints.Length; partIndex++)
                        {
                            // Coloured fills now go on top of the black backings, round ones at
                            // side midpoints and vertex handles at the corners.
                            DrawLineSizeHandle(graphics, _lineSizeHandleCenter[partIndex], brush, false);
                            DrawSizeHandle(graphics, drawingPoints[partIndex], brush, false);
                        }

                        // ROI 외곽선 그리기
                        DrawingGP.DrawPath(graphics, pen);

                        // The caption appears only in Edit mode; the View case draws the outline
                        // alone.
                        if (Created == true)  // 개체 생성됨
                        {
                            // 캡션 그리기
                            Caption.Color = CurrentColor;
                            Caption.Draw(graphics);
                        }

                        // 사각 호버
                        if (HoverInfo.Type == ROI_Hover.Rect_Vertex)
                        {
                            // A hovered vertex is drawn again, larger and with AssistanceBrush,
                            // over its normal handle.
                            DrawSizeHandleOutline(graphics, drawingPoints[HoverInfo.PartIndex], true);
                            DrawSizeHandle(graphics, drawingPoints[HoverInfo.PartIndex], AssistanceBrush, true);
                        }
                        else if (HoverInfo.Type == ROI_Hover.Rect_Vertex_Line)
                        {
                            // A hovered side handle is highlighted with the vertex-style size
                            // handle drawn at its midpoint, not the round line handle.
                            DrawSizeHandleOutline(graphics, _lineSizeHandleCenter[HoverInfo.PartIndex], true);
                            DrawSizeHandle(graphics, _lineSizeHandleCenter[HoverInfo.PartIndex], AssistanceBrush, true);
                        }
                        else if (HoverInfo.Type == ROI_Hover.Rotate)
                        {
                            DrawRotateCenter(graphics);
                            // Rotate hover indices 0 to 3 refer to vertices; values of 4 and up
                            // map to side midpoint PartIndex - 4.
                            if (HoverInfo.PartIndex < 4)
                            {
                                DrawRotateHandle(graphics, drawingPoints[HoverInfo.PartIndex]);
                            }
                            else
                            {
                                DrawRotateHandle(graphics, _lineSizeHandleCenter[HoverInfo.PartIndex - 4]);
                            }
                        }
                        break;
                    // View mode draws the double outline only, with no handles, caption or hover
                    // marks.
                    case ROI_Mode.View:    // 보기 모드
                        // ROI 외곽선 그리기
                        DrawingGP.DrawPath(graphics, penOutline);

                        // ROI 외곽선 그리기
                        DrawingGP.DrawPath(graphics, pen);

                        break;
                }
            }
            else    // 생성 완료되지 않은 상황
            {
                // Before creation the preview built by MouseMove is shown with the same handles
                // and double outline; nothing appears until the first drag movement has filled
                // DrawingGP.
                if (DrawingGP != null && DrawingGP.PointCount != 0)
                {
                    // 사각 핸들 그리기
                    var drawingPoints = DrawingGP.PathPoints;
                    for (int partIndex = 0; partIndex < drawingPoints.Length; partIndex++)
                    {
                        DrawLineSizeHandleOutline(graphics, _lineSizeHandleCenter[partIndex], false);
                        DrawSizeHandleOutline(graphics, drawingPoints[partIndex], false);
                    }

                    // ROI 외곽선 그리기
                    DrawingGP.DrawPath(graphics, penOutline);

                    // 사각 핸들 그리기
                    for (int partIndex = 0; partIndex < drawingPoints.Length; partIndex++)
                    {
                        DrawLineSizeHandle(graphics, _lineSizeHandleCenter[partIndex], brush, false);
                        DrawSizeHandle(graphics, drawingPoints[partIndex], brush, false);
                    }

                    // ROI 외곽선 그리기
                    DrawingGP.DrawPath(graphics, pen);
                }
            }
        }

        #region ■ 마우스 조작 연동 메소드:

        // Action: 마우스 버튼 누름 처리 메소드
        // Param: mouseButton - 마우스 버튼 정보
        //		mouseLocation - 마우스 버튼 누름 선택 마우스 위치
        public override void MouseDown(MouseButtons mouseButton, Point mouseLocation)
        {
            // The location is stored even when the press is ignored, so later code sees the latest
            // pointer position.
            MouseLocation = mouseLocation;    // 마우스 포인터 위치 점 좌표 보관

            // Presses count only in Edit mode, while visible, with the pointer over the view
            // (MouseEnter, set by MouseMove and cleared by MouseLeave) and with an actual button.
            if (Mode != ROI_Mode.Edit || Visible == false || MouseEnter == false
                || mouseButton == MouseButtons.None)  // 편집 모드가 아니거나 가시성 설정 값이 FALSE이거나 영역에 포함되지 않았거나 버튼 정보가 없을 시
            {
                return;    // 아무 동작 하지 않음
            }

            if (mouseButton == MouseButtons.Left)  // 마우스 왼쪽 버튼 선택시
            {
                // MouseMove ignores left drags while Modifying is false; ModificationStart opens
                // the modification that MouseUp closes with ModificationEnd.
                ModificationStart();    // 수정 시작
                if (Created == false)    // 생성 상태 아님
                {
                    // For a new ROI the press point, in image coordinates, becomes the fixed
                    // corner of the rectangle the user is about to drag out.
                    _virtualLocation = CalcUnscaledPoint(mouseLocation);
                }
            }
        }

        // Action: 마우스 버튼 떼기 처리 메소드
        // Param: mouseButton - 마우스 버튼 정보
        //		 mouseLocation - 마우스 버튼 떼기 선택 마우스 위치
        public override void MouseUp(MouseButtons mouseButton, Point mouseLocation)
        {
            MouseLocation = mouseLocation;    // 마우스 포인터 위치 점 좌표 보관

            // Unlike MouseDown, a release with no button passes this guard, but only the left
            // button does anything afterwards.
            if (Mode != ROI_Mode.Edit || Visible == false || MouseEnter == false)  // 편집 모드가 아니거나 가시성 설정 값이 FALSE이거나 영역에 포함되지 않았을 시
            {
                return;    // 아무 동작 하지 않음
            }

            if (mouseButton == MouseButtons.Left)  // 마우스 왼쪽 버튼 선택시
            {
                // Only a ROI being created is finalised here; for a created ROI the release simply
                // ends the drag.
                if (Created == false)    // 생성 상태 아님
                {
                    // 크기가 적당한지 검사
                    if (Width >= _minimumSize.Width && Width <= _maximumSize.Width
                        && Height >= _minimumSize.Height && Height <= _maximumSize.Height)
                    {
                        // The size check uses _width and _height from the last MouseMove; a click
                        // with no movement leaves them at 0, so Width is 0 and the ROI is
                        // discarded.
                        Point unscaledLocation = CalcUnscaledPoint(MouseLocation);
                        // The rectangle size is one less than the pixel count because AddRectangle
                        // places corners at x and x + width: Width 20 gives a side from x to x +
                        // 19, covering 20 pixels.
                        Size size = new Size(Width - 1, Height - 1);
                        var originalGP = new GraphicsPath(FillMode.Winding);
                        // HoverInfo.Point was last set while the pointer moved without a button,
                        // before the press, so comparing the release point with it tells which way
                        // from the anchor the user dragged. The rectangle is placed so the anchor
                        // stays at its press corner, and the hover is set to the vertex under the
                        // release point, in AddRectangle order: 0 top-left, 1 top-right, 2
                        // bottom-right, 3 bottom-left.
                        if (unscaledLocation.X < HoverInfo.Point.X)
                        {
                            if (unscaledLocation.Y < HoverInfo.Point.Y)
                            {
                                // 폭 + 높이 증가 상황
                                originalGP.AddRectangle(new Rectangle(new Point(_virtualLocation.X - (Width - 1), _virtualLocation.Y - (Height - 1)), size));
                                HoverInfo = new HoverInfo(ROI_Hover.Rect_Vertex, true, unscaledLocation, new SizeF(), 0);
                            }
                            else
                            {
                                // 폭 증가 + 높이 감소 상황
                                originalGP.AddRectangle(new Rectangle(new Point(_virtualLocation.X - (Width - 1), _virtualLocation.Y), size));
                                HoverInfo = new HoverInfo(ROI_Hover.Rect_Vertex, true, unscaledLocation, new SizeF(), 3);
                            }
                        }
                        else
                        {
                            if (unscaledLocation.Y < HoverInfo.Point.Y)
                            {
                                // 폭 감소 + 높이 증가 상황
                                originalGP.AddRectangle(new Rectangle(new Point(_virtualLocation.X, _virtualLocation.Y - (Height - 1)), size));
                                HoverInfo = new HoverInfo(ROI_Hover.Rect_Vertex, true, unscaledLocation, new SizeF(), 1);
                            }
                            else
                            {
                                // 폭 감소 + 높이 감소 상황
                                originalGP.AddRectangle(new Rectangle(_virtualLocation, size));
                                HoverInfo = new HoverInfo(ROI_Hover.Rect_Vertex, true, unscaledLocation, new SizeF(), 2);
                            }
                        }
                        // The anchor is cleared and Created set before OriginalGP is assigned, the
                        // same order the constructor uses.
                        _virtualLocation = new Point();
                        Created = true;    // 생성됨
                        // Assigning OriginalGP clamps the new vertices into the image and computes
                        // the drag limits used by later resizing.
                        OriginalGP = new GraphicsPathWrp(originalGP);
                    }
                    else
                    {
                        // ROI 멤버 초기화
                        InitializeROIDataFields();

                        // 그리기 정보 HOLD IN한다.
                        DrawingGP = new GraphicsPathWrp(FillMode.Winding);
                    }
                }
                // ModificationEnd runs for every left release that passed the guard, whether the
                // ROI was committed, discarded or already created.
                ModificationEnd();  // 수정 종료
            }
        }

        // Action: 마우스 이동 처리 메소드
        // Param: mouseButton - 마우스 버튼 정보
        //		mouseLocation - 마우스 이동 마우스 위치
        public override void MouseMove(MouseButtons mouseButton, Point mouseLocation)
        {
            MouseLocation = mouseLocation;    // 마우스 포인터 위치 점 좌표 보관
            // Any movement reported here marks the pointer as over the view, which MouseDown,
            // MouseUp and HoverTest require.
            MouseEnter = true;    // 마우스 포인터 위치가 조작 가능

            if (Visible == false)  // 가시성 설정 값이 FALSE일시
            {
                return;    // 아무 동작 하지 않음
            }

            // Outside Edit mode, and during button-free moves in Edit mode, only hover tracking
            // runs; right or middle drags in Edit mode do nothing.
            if (Mode != ROI_Mode.Edit)    // 편집 모드가 아닐 시
            {
                HoverTest(MouseLocation);    // 호버 테스트 처리
            }
            else if (mouseButton == MouseButtons.None)  // 마우스 버튼 떼기 상황
            {
                HoverTest(MouseLocation);    // 호버 테스트 처리
            }
            else if (mouseButton == MouseButtons.Left)  // 마우스 왼쪽 버튼 선택시
            {
                // A left drag that did not start with an accepted MouseDown, such as one entering
                // from outside the view, is ignored.
                if (Modifying == false)    // 수정 상태 아님
                {
                    return;    // 아무 동작 하지 않음
                }

                Point unscaledLocation = CalcUnscaledPoint(MouseLocation);
                if (Created)    // 생성 완료 상태
                {
                    // 조작
                    Drag(unscaledLocation);    // 조작 처리
                }
                else    // 생성 완료 상태 아닌 상황
                {
                    // 이미지 범위 제한
                    if (unscaledLocation.X < PixelMinX)
                    {
                        unscaledLocation.X = PixelMinX;
                    }
                    else if (unscaledLocation.X > PixelMaxX)
                    {
                        unscaledLocation.X = PixelMaxX;
                    }
                    if (unscaledLocation.Y < PixelMinY)
                    {
                        unscaledLocation.Y = PixelMinY;
                    }
                    else if (unscaledLocation.Y > PixelMaxY)
                    {
                        unscaledLocation.Y = PixelMaxY;
                    }

                    // The free corner was clamped into the image above, so the preview never
                    // passes the pixel bounds; width and height are distances from the anchor,
                    // e.g. anchor (100,80) and pointer (60,95) give _width 40 and _height 15.
                    _width = Math.Abs(unscaledLocation.X - _virtualLocation.X);
                    _height = Math.Abs(unscaledLocation.Y - _virtualLocation.Y);
                    GraphicsPath drawingGP = new GraphicsPath(FillMode.Winding);
                    // Preview corners are ordered pointer, anchor column at pointer row, anchor,
                    // pointer column at anchor row; closing the figure joins the outline back to
                    // the pointer corner.
                    drawingGP.AddLines(new PointF[4] {
                        (PointF)unscaledLocation,
                        new PointF(_virtualLocation.X, unscaledLocation.Y),
                        (PointF)_virtualLocation,
                        new PointF(unscaledLocation.X, _virtualLocation.Y) });
                    drawingGP.CloseFigure();

                    // 좌표 변경 연산 처리(화면에는 TransformPoints() 메소드 미제공으로 Matrix.Transform() 메소드를 대신 사용)
                    Matrix matrix = new Matrix();
                    // Scaling and then appending the ScaleHalf translation maps image point p to
                    // screen p * Scale + ScaleHalf, the mapping that HoverTest undoes with (s -
                    // ScaleHalf) * ScaleInverse.
                    matrix.Scale(Scale, Scale);
                    matrix.Translate(ScaleHalf, ScaleHalf, MatrixOrder.Append);
                    drawingGP.Transform(matrix);

                    // 사각 정보 갱신
                    UpdateLineSizeHandleCenter(drawingGP.PathPoints);

                    // 그리기 정보 갱신 후 그리기
                    DrawingGP = new GraphicsPathWrp(drawingGP);
                }
            }
        }

        // Action: 마우스 버튼 클릭 처리 메소드
        // Param: mouseButton - 마우스 버튼 정보
        //		mouseLocation - 마우스 버튼 클릭 선택 마우스 위치
        public override void MouseClick(MouseButtons mouseButton, Point mouseLocation)
        {
            // Clicks only record the pointer; pressing and releasing are handled in MouseDown and
            // MouseUp.
            MouseLocation = mouseLocation;    // 마우스 포인터 위치 점 좌표 보관
        }

        // Action: 마우스 버튼 더블 클릭 처리 메소드
        // Param: mouseButton - 마우스 버튼 정보
        //		mouseLocation - 마우스 버튼 더블 클릭 선택 마우스 위치
        public override void MouseDoubleClick(MouseButtons mouseButton, Point mouseLocation)
        {
            // Double clicks likewise only record the pointer.
            MouseLocation = mouseLocation;    // 마우스 포인터 위치 점 좌표 보관
        }

        // Action: 마우스 영역에서 벗어남 처리 메소드
        // Param: mouseLocation - 마우스 영역에서 벗어남 마우스 위치
        public override void MouseLeave(Point mouseLocation)
        {
            // Acts only on the first leave after the pointer entered: the hover is cleared and any
            // drag ended, which discards a rectangle still being created.
            if (MouseEnter)    // 마우스 포인터 위치가 조작 가능 상황
            {
                MouseEnter = false;    // 마우스 포인터 위치가 조작 불가능

                // 핫 트랙킹 항목 초기화
                HoverInfo = new HoverInfo(ROI_Hover.None, false, CalcUnscaledPoint(mouseLocation), new SizeF());

                TerminateModification();    // 수정 강제 종료
            }
        }

        #endregion

        #region ■ 핫 트래킹 처리 메소드 재정의:

        // Action: 호버 테스트 처리 메소드
        // Param: mouseLocation - 호버 테스트에 사용되는 마우스 위치
        protected override void HoverTest(Point mouseLocation)
        {
            // Hit tests compare the screen point with DrawingGP and the screen-space midpoints,
            // while the image-space point goes into HoverInfo and the offsets. Nothing is hovered
            // for an empty, hidden or not entered ROI, or a pointer outside the image rectangle.
            Point unscaledLocation = CalcUnscaledPoint(mouseLocation);

            // 상태 검사
            if (IsEmpty || Visible == false || ImageRectangle.Contains(unscaledLocation) == false
                || MouseEnter == false)
            {
                // 핫 트랙킹 항목 초기화
                HoverInfo = new HoverInfo(ROI_Hover.None, false, unscaledLocation, new SizeF());

                return;    // 아무 동작 하지 않음
            }

            // 호버 테스트 처리
            if (Mode == ROI_Mode.Edit)
            {
                // The order of tests sets priority: vertex handles, then side handles, then the
                // outline, then the interior, and rotate handles last, so where handles overlap on
                // a small ROI the vertex wins.
                PointF[] originalPoints = OriginalGP.PathPoints;
                // Each IsInsideSizeHandle call is also told whether its handle is the one already
                // hovered. For a vertex the stored offset is the pointer minus that vertex in
                // image coordinates, e.g. pointer (52,31) on vertex (50,30) gives (2,1); DragScale
                // subtracts it so the grabbed point, not the vertex, follows the mouse.
                PointF[] drawingPoints = DrawingGP.PathPoints;

                // Size Handle에 위치 했는지 검사                
                if (IsInsideSizeHandle(drawingPoints[0], (PointF)mouseLocation, HoverInfo.Type == ROI_Hover.Rect_Vertex && HoverInfo.PartIndex == 0))
                {
                    // 사각(좌상단 정점) 핫 트랙킹 항목 설정
                    HoverInfo = new HoverInfo(ROI_Hover.Rect_Vertex, true, unscaledLocation
                                            , new SizeF(unscaledLocation.X - originalPoints[0].X, unscaledLocation.Y - originalPoints[0].Y)
                                            , 0);
                }
                else if (IsInsideSizeHandle(drawingPoints[1], (PointF)mouseLocation, HoverInfo.Type == ROI_Hover.Rect_Vertex && HoverInfo.PartIndex == 1))
                {
                    // 사각(우상단 정점) 핫 트랙킹 항목 설정
                    HoverInfo = new HoverInfo(ROI_Hover.Rect_Vertex, true, unscaledLocation
                                            , new SizeF(unscaledLocation.X - originalPoints[1].X, unscaledLocation.Y - originalPoints[1].Y)
                                            , 1);

                }
                else if(IsInsideSizeHandle(drawingPoints[2], (PointF)mouseLocation, HoverInfo.Type == ROI_Hover.Rect_Vertex && HoverInfo.PartIndex == 2))
                {
                    // 사각(우하단 정점) 핫 트랙킹 항목 설정
                    HoverInfo = new HoverInfo(ROI_Hover.Rect_Vertex, true, unscaledLocation
                                            , new SizeF(unscaledLocation.X - originalPoints[2].X, unscaledLocation.Y - originalPoints[2].Y)
                                            , 2);

                }
                else if(IsInsideSizeHandle(drawingPoints[3], (PointF)mouseLocation, HoverInfo.Type == ROI_Hover.Rect_Vertex && HoverInfo.PartIndex == 3))
                {
                    // 사각(좌하단 정점) 핫 트랙킹 항목 설정
                    HoverInfo = new HoverInfo(ROI_Hover.Rect_Vertex, true, unscaledLocation
                                            , new SizeF(unscaledLocation.X - originalPoints[3].X, unscaledLocation.Y - originalPoints[3].Y)
                                            , 3);

                }
                else if(IsInsideSizeHandle(_lineSizeHandleCenter[0], (PointF)mouseLocation, HoverInfo.Type == ROI_Hover.Rect_Vertex_Line && HoverInfo.PartIndex == 0))
                {
                    // 사각(상단 폭 조정) 핫 트랙킹 항목 설정
                    PointF center = new System.Drawing.PointF((_lineSizeHandleCenter[0].X - ScaleHalf) * ScaleInverse, (_lineSizeHandleCenter[0].Y - ScaleHalf) * ScaleInverse);
                    // Side midpoints are kept in screen coordinates, so each is mapped back to
                    // image space with (s - ScaleHalf) * ScaleInverse before the offset is taken.
                    HoverInfo = new HoverInfo(ROI_Hover.Rect_Vertex_Line, true, unscaledLocation, new SizeF(unscaledLocation.X - center.X, unscaledLocation.Y - center.Y), 0);
                }
                else if(IsInsideSizeHandle(_lineSizeHandleCenter[1], (PointF)mouseLocation, HoverInfo.Type == ROI_Hover.Rect_Vertex_Line && HoverInfo.PartIndex == 1))
                {
                    // 사각(우측 폭 조정) 핫 트랙킹 항목 설정
                    PointF center = new System.Drawing.PointF((_lineSizeHandleCenter[1].X - ScaleHalf) * ScaleInverse, (_lineSizeHandleCenter[1].Y - ScaleHalf) * ScaleInverse);
                    HoverInfo = new HoverInfo(ROI_Hover.Rect_Vertex_Line, true, unscaledLocation, new SizeF(unscaledLocation.X - center.X, unscaledLocation.Y - center.Y), 1);
                }
                else if(IsInsideSizeHandle(_lineSizeHandleCenter[2], (PointF)mouseLocation, HoverInfo.Type == ROI_Hover.Rect_Vertex_Line && HoverInfo.PartIndex == 2))
                {
                    // 사각(하단 폭 조정) 핫 트랙킹 항목 설정
                    PointF center = new System.Drawing.PointF((_lineSizeHandleCenter[2].X - ScaleHalf) * ScaleInverse, (_lineSizeHandleCenter[2].Y - ScaleHalf) * ScaleInverse);
                    HoverInfo = new HoverInfo(ROI_Hover.Rect_Vertex_Line, true, unscaledLocation, new SizeF(unscaledLocation.X - center.X, unscaledLocation.Y - center.Y), 2);
                }
                else if (IsInsideSizeHandle(_lineSizeHandleCenter[3], (PointF)mouseLocation, HoverInfo.Type == ROI_Hover.Rect_Vertex_Line && HoverInfo.PartIndex == 3))
                {
                    // 사각(좌측 폭 조정) 핫 트랙킹 항목 설정
                    PointF center = new System.Drawing.PointF((_lineSizeHandleCenter[3].X - ScaleHalf) * ScaleInverse, (_lineSizeHandleCenter[3].Y - ScaleHalf) * ScaleInverse);
                    HoverInfo = new HoverInfo(ROI_Hover.Rect_Vertex_Line, true, unscaledLocation, new SizeF(unscaledLocation.X - center.X, unscaledLocation.Y - center.Y), 3);
                }
                else if(DrawingGP.IsOutlineVisible(mouseLocation, LineTestPen))
                {
                    // ROI 외곽선 핫 트랙킹 항목 설정
                    HoverInfo = new HoverInfo(ROI_Hover.Rect_Line, true, unscaledLocation, new SizeF());
                }
                else if (DrawingGP.IsVisible(mouseLocation))
                {
                    // ROI 내부 핫 트랙킹 항목 설정
                    HoverInfo = new HoverInfo(ROI_Hover.Inside, true, unscaledLocation, new SizeF());
                }
                else if (RotateLock == false)    // 회전 잠금 아님
                {
                    // Rotate handles are tested only when rotation is not locked and the pointer
                    // is on no handle, not on the outline and not inside; a hit stores the vertex
                    // index 0 to 3.
                    if(IsInsideRotateHandle(drawingPoints[0], (PointF)mouseLocation))
                    {
                        HoverInfo = new HoverInfo(ROI_Hover.Rotate, true, unscaledLocation, new SizeF(), 0);
                    }
                    else if (IsInsideRotateHandle(drawingPoints[1], (PointF)mouseLocation))
                    {
                        HoverInfo = new HoverInfo(ROI_Hover.Rotate, true, unscaledLocation, new SizeF(), 1);
                    }
                    else if (IsInsideRotateHandle(drawingPoints[2], (PointF)mouseLocation))
                    {
                        HoverInfo = new HoverInfo(ROI_Hover.Rotate, true, unscaledLocation, new SizeF(), 2);
                    }
                    else if (IsInsideRotateHandle(drawingPoints[3], (PointF)mouseLocation))
                    {
                        HoverInfo = new HoverInfo(ROI_Hover.Rotate, true, unscaledLocation, new SizeF(), 3);
                    }
                    else
                    {
                        HoverInfo = new HoverInfo(ROI_Hover.None, false, unscaledLocation, new SizeF());
                    }
                }
                else
                {
                    HoverInfo = new HoverInfo(ROI_Hover.None, false, unscaledLocation, new SizeF());
                }
            }
            else    // 편집 모드 아님
            {
                // 회전은 off시 항상 None이므로 테스트가 불필요 하다.
                // 핫 트랙킹 항목 설정
                if(DrawingGP.IsOutlineVisible(mouseLocation, LineTestPen))
                {
                    // ROI 외곽선 핫 트랙킹 항목 설정
                    HoverInfo = new HoverInfo(ROI_Hover.Rect_Line, true, unscaledLocation, new SizeF());
                }
                else if (DrawingGP.IsVisible(mouseLocation))    // ROI 내부
                {
                    // ROI 내부 핫 트랙킹 항목 설정
                    HoverInfo = new HoverInfo(ROI_Hover.Inside, true, unscaledLocation, new SizeF());
                }
                else
                {
                    HoverInfo = new HoverInfo(ROI_Hover.None, false, unscaledLocation, new SizeF());
                }
            }
        }

        #endregion

        // Action: 그리기 정보 갱신 처리 메소드
        protected override void UpdateDrawings()
        {
            // Drawing data is left alone until the ROI has vertices and is created; the preview
            // during creation is built directly by MouseMove.
            if (IsEmpty || Created == false) return;    // ROI 계산되지 않거나 비생성 시 아무 동작 하지 않음

            // 베이스 처리
            base.UpdateDrawings();

            // 사각 정보 갱신
            if (Mode == ROI_Mode.Edit)
            {
                // Midpoints are refreshed from the new screen path only in Edit mode, the only
                // mode that draws or hit tests them.
                UpdateLineSizeHandleCenter(DrawingGP.PathPoints);
            }
        }

        #endregion

        // Action: 조작 메소드
        // Param: destPoint - 조작이 이루어지는 마우스 이동 위치
        private void Drag(Point destPoint)
        {
            // 조작 처리
            switch (HoverInfo.Type)
            {
                // Grabbing the interior or the outline moves the whole ROI.
                case ROI_Hover.Inside:
                case ROI_Hover.Rect_Line:
                    {
                        DragMove(destPoint);
                    }
                    break;
                // Vertex and side handles resize through DragScale, which reads
                // HoverInfo.PartIndex to know which one.
                case ROI_Hover.Rect_Vertex:
                case ROI_Hover.Rect_Vertex_Line:
                    {
                        DragScale(destPoint);
                        break;
                    }
                // Rotate handles turn the ROI; any other hover type, including None, leaves it
                // unchanged.
                case ROI_Hover.Rotate:
                    {
                        DragRotate(destPoint);
                        break;
                    }
            }
        }

        // Action: 스케일 조정 메소드
        private void DragScale(Point destPoint)
        {
            // 이미지 영역에서 벗어나는지 검사
            PointF newMouseLocation = PointF.Subtract(destPoint, HoverInfo.Offset);
            // destPoint minus HoverInfo.Offset is where the grabbed vertex or side point should
            // go; it is clamped into the pixel bounds before any rotation is undone.
            if (newMouseLocation.X < PixelMinX)
            {
                newMouseLocation.X = PixelMinX;
            }
            else if (newMouseLocation.X > PixelMaxX)
            {
                newMouseLocation.X = PixelMaxX;
            }
            if (newMouseLocation.Y < PixelMinY)
            {
                newMouseLocation.Y = PixelMinY;
            }
            else if (newMouseLocation.Y > PixelMaxY)
            {
                newMouseLocation.Y = PixelMaxY;
            }

            PointF[] originalData = null;
            Matrix rotateMatrix = new Matrix();
            PointF reflect;
            // For a rotated ROI the resize is done in an unrotated frame: an axis-aligned
            // rectangle of _width by _height centred on RotateCenter stands in for the shape, and
            // the target point is turned by -AngleD into that frame.
            if (AngleD != 0)
            {
                // 로테이션 역정렬
                rotateMatrix.RotateAt(-AngleD, RotateCenter);
                // rOrigin is the top-left of that rectangle: centre (100,100) with _width 40 and
                // _height 20 gives (80,90).
                var rOrigin = new PointF(RotateCenter.X - _width / 2, RotateCenter.Y - _height / 2);
                originalData = new PointF[4] {
                    rOrigin,
                    new PointF(rOrigin.X + _width, rOrigin.Y),
                    new PointF(rOrigin.X + _width, rOrigin.Y + _height),
                    new PointF(rOrigin.X, rOrigin.Y + _height) };

                // 좌표 변경
                var newMouseLocationA = new PointF[] { newMouseLocation };
                rotateMatrix.TransformPoints(newMouseLocationA);
                newMouseLocation = newMouseLocationA[0];
            }
            else
            {
                // Unrotated ROIs work directly on the stored vertices.
                originalData = OriginalGP.PathPoints;
            }


            // index ends up as the vertex that stays fixed during this resize; after re-rotation
            // it is used to pin that vertex back in place.
            int index = 0;
            switch (HoverInfo.Type)
            {
                case ROI_Hover.Rect_Vertex:
                    {
                        switch (HoverInfo.PartIndex)
                        {
                            // Vertex 0 moves against fixed vertex 2, so growth is up and left and
                            // is bounded by the north and west limits; vertices 1 and 3 take the
                            // shared coordinates so the shape stays a rectangle.
                            case 0:
                                index = 2;
                                reflect = originalData[index];
                                // Fixed vertex 2 at (80,60) and target (30,40) give _width 50 and
                                // _height 20; with _westLineDragMax 45 the width is cut to 45 and
                                // vertex 0 lands at (35,40).
                                _width = reflect.X - newMouseLocation.X;
                                _height = reflect.Y - newMouseLocation.Y;
                                // Lower clamps are minimum - 1 because _width and _height are
                                // distances between outer coordinates: a 5-pixel minimum allows a
                                // distance of 4.
                                if (_height > _northLineDragMax) _height = _northLineDragMax;
                                else if (_height < _minimumSize.Height - 1) _height = _minimumSize.Height - 1;
                                if (_width > _westLineDragMax) _width = _westLineDragMax;
                                else if (_width < _minimumSize.Width - 1) _width = _minimumSize.Width - 1;
                                originalData[0].Y = originalData[1].Y = reflect.Y - _height;
                                originalData[0].X = originalData[3].X = reflect.X - _width;
                                break;
                            // Vertex 1 moves against fixed vertex 3, bounded by the north and east
                            // limits.
                            case 1:
                                index = 3;
                                reflect = originalData[index];
                                _width = newMouseLocation.X - reflect.X;
                                _height = reflect.Y - newMouseLocation.Y;
                                if (_height > _northLineDragMax) _height = _northLineDragMax;
                                else if (_height < _minimumSize.Height - 1) _height = _minimumSize.Height - 1;
                                if (_width > _eastLineDragMax) _width = _eastLineDragMax;
                                else if (_width < _minimumSize.Width - 1) _width = _minimumSize.Width - 1;
                                originalData[1].Y = originalData[0].Y = reflect.Y - _height;
                                originalData[1].X = originalData[2].X = reflect.X + _width;
                                break;
                            // Vertex 2 moves against fixed vertex 0, bounded by the south and east
                            // limits.
                            case 2:
                                index = 0;
                                reflect = originalData[index];
                                _width = newMouseLocation.X - reflect.X;
                                _height = newMouseLocation.Y - reflect.Y;
                                if (_height > _southLineDragMax) _height = _southLineDragMax;
                                else if (_height < _minimumSize.Height - 1) _height = _minimumSize.Height - 1;
                                if (_width > _eastLineDragMax) _width = _eastLineDragMax;
                                else if (_width < _minimumSize.Width - 1) _width = _minimumSize.Width - 1;
                                originalData[2].Y = originalData[3].Y = reflect.Y + _height;
                                originalData[2].X = originalData[1].X = reflect.X + _width;
                                break;
                            // Vertex 3 moves against fixed vertex 1, bounded by the south and west
                            // limits.
                            case 3:
                                index = 1;
                                reflect = originalData[index];
                                _width = reflect.X - newMouseLocation.X;
                                _height = newMouseLocation.Y - reflect.Y;
                                if (_height > _southLineDragMax) _height = _southLineDragMax;
                                else if (_height < _minimumSize.Height - 1) _height = _minimumSize.Height - 1;
                                if (_width > _westLineDragMax) _width = _westLineDragMax;
                                else if (_width < _minimumSize.Width - 1) _width = _minimumSize.Width - 1;
                                originalData[3].Y = originalData[2].Y = reflect.Y + _height;
                                originalData[3].X = originalData[0].X = reflect.X - _width;
                                break;
                            // Any other part index returns before the path is rebuilt, so the ROI
                            // stays as it was.
                            default:
                                return;
                        }
                        break;
                    }
                // Side handles change one dimension only: handle k sits on the side from vertex k
                // to k + 1 and the opposite side stays fixed, e.g. handle 1 moves vertices 1 and 2
                // in X while vertex 3 is the reference.
                case ROI_Hover.Rect_Vertex_Line:
                    {
                        switch (HoverInfo.PartIndex)
                        {
                            case 0:
                                index = 2;
                                reflect = originalData[index];
                                _height = reflect.Y - newMouseLocation.Y;
                                if (_height > _northLineDragMax) _height = _northLineDragMax;
                                else if (_height < _minimumSize.Height - 1) _height = _minimumSize.Height - 1;
                                originalData[0].Y = originalData[1].Y = reflect.Y - _height;
                                break;
                            case 1:
                                index = 3;
                                reflect = originalData[index];
                                _width = newMouseLocation.X - reflect.X;
                                if (_width > _eastLineDragMax) _width = _eastLineDragMax;
                                else if (_width < _minimumSize.Width - 1) _width = _minimumSize.Width - 1;
                                originalData[1].X = originalData[2].X = reflect.X + _width;
                                break;
                            case 2:
                                index = 0;
                                reflect = originalData[index];
                                _height = newMouseLocation.Y - reflect.Y;
                                if (_height > _southLineDragMax) _height = _southLineDragMax;
                                else if (_height < _minimumSize.Height - 1) _height = _minimumSize.Height - 1;
                                originalData[2].Y = originalData[3].Y = reflect.Y + _height;
                                break;
                            case 3:
                                index = 1;
                                reflect = originalData[index];
                                _width = reflect.X - newMouseLocation.X;
                                if (_width > _westLineDragMax) _width = _westLineDragMax;
                                else if (_width < _minimumSize.Width - 1) _width = _minimumSize.Width - 1;
                                originalData[3].X = originalData[0].X = reflect.X - _width;
                                break;
                        }
                        break;
                    }
            }

            // 조정 이후 회전 각도 재정렬
            if (AngleD != 0)
            {
                // The resized points are turned back by AngleD about the old RotateCenter. Since
                // the resized shape's centre differs from that point, the result is then shifted
                // so the fixed vertex index returns exactly to its place in OriginalGP, keeping
                // the opposite corner or side still while resizing.
                rotateMatrix.Reset();
                rotateMatrix.RotateAt(AngleD, RotateCenter);
                rotateMatrix.TransformPoints(originalData);

                // 정렬 확인
                rotateMatrix.Reset();
                PointF[] originalRotatePoints = OriginalGP.PathPoints;
                rotateMatrix.Translate(originalRotatePoints[index].X - originalData[index].X
                                     , originalRotatePoints[index].Y - originalData[index].Y);
                rotateMatrix.TransformPoints(originalData);
            }

            // 사각형 원본 정보 갱신 처리
            GraphicsPath originalGP = new GraphicsPath(FillMode.Winding);            
            originalGP.AddPolygon(originalData);
            // HoverInfo keeps its type, part and offset and only its point moves to destPoint, so
            // the next movement keeps resizing the same handle.
            HoverInfo = new HoverInfo(HoverInfo.Type, HoverInfo.Hover, destPoint, HoverInfo.Offset
                , HoverInfo.PartIndex);

            // 그리기 정보 갱신 후 원본 정보 갱신 처리
            OriginalGP = new GraphicsPathWrp(originalGP);            
        }

        #region ■ UpdateLineDragMax - 드래그 제한 조건 산출:

        // 드래그 제한 조건 산출
        //	 (1) 작은 경사각일 시 최종 x, y 좌표는 가장자리에 위치.
        //	 (2) 그렇치 않다면 변의 교차점에 의해 산출 됨
        // Action: 드래그 제한 조건 산출 메소드
        private void UpdateLineDragMax(PointF[] originalData)
        {
            // maximum holds four limits in slot order north, east, south, west, matching the
            // fields they are copied into at the end.
            float[] maximum = new float[4];
            int init = 0;
            int partIndex = 0;
            // Positions other than the eight listed leave all four limits unchanged.
            switch (RotatePosition)
            {
                case ROI_RotatePosition.Y_Axis_Plus:
                case ROI_RotatePosition.X_Axis_Plus:
                case ROI_RotatePosition.Y_Axis_Minus:
                case ROI_RotatePosition.X_Axis_Minus:   // 사분면 아님
                    // For the axis positions init is 1 for Y_Axis_Minus, 2 for X_Axis_Minus, 3 for
                    // Y_Axis_Plus and stays 0 for X_Axis_Plus; it rotates which slot each image
                    // bound fills.
                    if(RotatePosition == ROI_RotatePosition.Y_Axis_Minus)
                    {
                        init = 1;
                    }
                    else if(RotatePosition == ROI_RotatePosition.X_Axis_Minus)
                    {
                        init = 2;
                    }
                    else if(RotatePosition == ROI_RotatePosition.Y_Axis_Plus)
                    {
                        init = 3;
                    }

                    // 실질처리
                    partIndex = init;                    
                    // _index holds 0,1,2,3 twice so _index[i + k] is (i + k) mod 4, e.g. _index[3
                    // + 2] is 1. With init 0, slot 0 is the room from vertex 2 up to PixelMinY,
                    // slot 1 from vertex 3 right to PixelMaxX, slot 2 from vertex 0 down to
                    // PixelMaxY, slot 3 from vertex 1 left to PixelMinX: how far a side may go
                    // while the opposite side is held. Vertex 2 at y 300 with PixelMinY 0 gives
                    // 300.
                    maximum[partIndex] = originalData[_index[partIndex + 2]].Y - PixelMinY;
                    partIndex = _index[partIndex + 1];
                    maximum[partIndex] = PixelMaxX - originalData[_index[partIndex + 2]].X;
                    partIndex = _index[partIndex + 1];
                    maximum[partIndex] = PixelMaxY - originalData[_index[partIndex + 2]].Y;
                    partIndex = _index[partIndex + 1];
                    maximum[partIndex] = originalData[_index[partIndex + 2]].X - PixelMinX;

                    // 드래그 제한 길이 지정
                    _northLineDragMax = (maximum[0] <= _maximumSize.Height) ? maximum[0] : _maximumSize.Height;
                    // Each limit is then capped by the maximum size, heights for north and south
                    // and widths for east and west, so room larger than _maximumSize.Width is cut
                    // to that width.
                    _eastLineDragMax = (maximum[1] <= _maximumSize.Width) ? maximum[1] : _maximumSize.Width;
                    _southLineDragMax = (maximum[2] <= _maximumSize.Height) ? maximum[2] : _maximumSize.Height;
                    _westLineDragMax = (maximum[3] <= _maximumSize.Width) ? maximum[3] : _maximumSize.Width;
                    break;
                case ROI_RotatePosition.Quadrant1:
                case ROI_RotatePosition.Quadrant2:
                case ROI_RotatePosition.Quadrant3:
                case ROI_RotatePosition.Quadrant4:
                    // For tilted positions init is 1 for Quadrant3, 2 for Quadrant2, 3 for
                    // Quadrant1 and stays 0 for Quadrant4.
                    if(RotatePosition == ROI_RotatePosition.Quadrant3)
                    {
                        init = 1;
                    }
                    else if(RotatePosition == ROI_RotatePosition.Quadrant2)
                    {
                        init = 2;
                    }
                    else if(RotatePosition == ROI_RotatePosition.Quadrant1)
                    {
                        init = 3;
                    }

                    // 실질 처리
                    int index = 1;
                    // Each pass takes the side from vertex p = _index[init + loop] to p + 1, and
                    // two parallel lines: one through p (pStart) and one through p - 1 (pEnd,
                    // reached as _index[p + 1 + 2]). Both are extended until they meet the bound
                    // side or, if that meeting lies beyond the bound top, top itself; the shorter
                    // of the two distances is the limit for slot init + loop + 1.
                    for (int loop = 0; loop < 4;loop++ )
                    {
                        // 두 변 중 기울기 비교 함수의 오차 때문에 빗맞는 경우가 있기 때문에 예방 코드 추가
                        // 상한영역, 우측영역 - 1 / 하한영역, 좌측영역 + 1 처리해 놓음
                        float top;
                        float side; 
                        PointF pStart, pFirst, pEnd;
                        // Passes 0 and 2 use y = a x + b; passes 1 and 3 swap X and Y so the side
                        // is handled as x = a y + b. top and side are the two image bounds that
                        // pass can hit, pulled inward by FloatMargin.
                        if(loop == 0)
                        {
                            top = PixelMinY + FloatMargin;
                            side = PixelMaxX - FloatMargin;
                            // index is the direction sign for the top comparison: with 1 a meeting
                            // with side counts when its coordinate is at least top, with -1 when
                            // it is at most top.
                            index = 1;
                            partIndex = _index[init + loop];
                            //y = ax + b
                            pStart = new PointF(originalData[partIndex].X, originalData[partIndex].Y);
                            partIndex = _index[partIndex + 1];
                            pFirst = new PointF(originalData[partIndex].X, originalData[partIndex].Y);
                            partIndex = _index[partIndex + 2];
                            pEnd = new PointF(originalData[partIndex].X, originalData[partIndex].Y);
                        }
                        else if(loop == 1)
                        {
                            top = PixelMaxX - FloatMargin;
                            side = PixelMaxY - FloatMargin;
                            index = -1;
                            partIndex = _index[init + loop];
                            //x = ay + b;
                            pStart = new PointF(originalData[partIndex].Y, originalData[partIndex].X);
                            partIndex = _index[partIndex + 1];
                            pFirst = new PointF(originalData[partIndex].Y, originalData[partIndex].X);
                            partIndex = _index[partIndex + 2];
                            pEnd = new PointF(originalData[partIndex].Y, originalData[partIndex].X);  
                        }
                        else if(loop == 2)
                        {
                            top = PixelMaxY - FloatMargin;
                            side = PixelMinX + FloatMargin;
                            index = -1;
                            partIndex = _index[init + loop];
                            //y = ax + b;
                            pStart = new PointF(originalData[partIndex].X, originalData[partIndex].Y);
                            partIndex = _index[partIndex + 1];
                            pFirst = new PointF(originalData[partIndex].X, originalData[partIndex].Y);
                            partIndex = _index[partIndex + 2];
                            pEnd = new PointF(originalData[partIndex].X, originalData[partIndex].Y);
                        }
                        else
                        {
                            top = PixelMinX + FloatMargin;
                            side = PixelMinY + FloatMargin;
                            index = 1;
                            partIndex = _index[init + loop];
                            //x = ay + b;
                            pStart = new PointF(originalData[partIndex].Y, originalData[partIndex].X);
                            partIndex = _index[partIndex + 1];
                            pFirst = new PointF(originalData[partIndex].Y, originalData[partIndex].X);
                            partIndex = _index[partIndex + 2];
                            pEnd = new PointF(originalData[partIndex].Y, originalData[partIndex].X); 
                        }

                        // The slope comes from side p to p + 1 and is reused for the parallel line
                        // through pEnd.
                        double slope = (double)(pFirst.Y - pStart.Y) / (double)(pFirst.X - pStart.X);
                        float distance0 = 0;
                        float distanceX, distanceY;
                        var pDistance = new PointF(side, (float)(slope * (side - pStart.X) + pStart.Y));
                        // If the line reaches the side bound within top, that point is used;
                        // otherwise the crossing with top, where x = (top - y0) / slope + x0.
                        if (pDistance.Y*index >= top*index)
                        {
                            distanceX = pStart.X - pDistance.X;
                            distanceY = pStart.Y - pDistance.Y;
                        }
                        else
                        {
                            distanceX = pStart.X - (float)((top - pStart.Y) / slope + pStart.X);
                            distanceY = pStart.Y - top;
                        }
                        // Distances stay squared until the smaller one is chosen, then a single
                        // square root is taken.
                        distance0 = distanceX * distanceX + distanceY * distanceY;

                        float distance2 = 0;
                        pDistance = new PointF(side, (float)(slope * (side - pEnd.X) + pEnd.Y));
                        if (pDistance.Y*index >= top*index)
                        {
                            distanceX = pEnd.X - pDistance.X;
                            distanceY = pEnd.Y - pDistance.Y;
                        }
                        else
                        {
                            distanceX = pEnd.X - (float)((top - pEnd.Y) / slope + pEnd.X);
                            distanceY = pEnd.Y - top;
                        }
                        distance2 = distanceX * distanceX + distanceY * distanceY;
                        
                        // 드래그 제한 길이 산출
                        if (distance0 <= distance2)
                        {
                            // The result goes into slot _index[init + loop + 1]; with init 0, pass
                            // 0 fills slot 1, the east limit.
                            maximum[_index[init + loop + 1]] = (float)Math.Sqrt(distance0);
                        }
                        else
                        {
                            maximum[_index[init + loop + 1]] = (float)Math.Sqrt(distance2);
                        }
                    }
                    // 드래그 제한 길이 지정
                    _northLineDragMax = (maximum[0] <= _maximumSize.Height) ? maximum[0] : _maximumSize.Height;
                    _eastLineDragMax = (maximum[1] <= _maximumSize.Width) ? maximum[1] : _maximumSize.Width;
                    _southLineDragMax = (maximum[2] <= _maximumSize.Height) ? maximum[2] : _maximumSize.Height;
                    _westLineDragMax = (maximum[3] <= _maximumSize.Width) ? maximum[3] : _maximumSize.Width;
                    break;
            }
        }

        #endregion

        #region ■ 사각 멤버 - 추가 메소드:

        /// <summary>
        /// Side handles are round: the fill diameter is SizeHandleWidth * 0.7, or * 1.5 when big,
        /// centred on the midpoint; a width of 10 gives a 7-unit circle.
        /// </summary>
        private void DrawLineSizeHandle(Graphics graphics, PointF handleCenter, Brush brush, bool big)
        {
            float handleWidth = SizeHandleWidth;
            float handleWidthHalf = SizeHandleWidthHalf;
            if(big)
            {
                handleWidth = handleWidth * 1.5f;
                handleWidthHalf = handleWidthHalf * 1.5f;
            }
            else
            {
                handleWidth = handleWidth * 0.7f;
                handleWidthHalf = handleWidthHalf * 0.7f;
            }
            graphics.FillEllipse(brush, new RectangleF(handleCenter.X - handleWidthHalf, handleCenter.Y - handleWidthHalf
                                                                               , handleWidth, handleWidth));

        }

        private void DrawLineSizeHandleOutline(Graphics graphics, PointF handleCenter, bool big)
        {
            float handleOutlineWidth = SizeHandleWidth;
            float handleOutlineWidthHalf = SizeHandleWidthHalf;
            if (big)
            {
                handleOutlineWidth = handleOutlineWidth * 1.5f;
                handleOutlineWidthHalf = handleOutlineWidthHalf * 1.5f;
            }
            else
            {
                handleOutlineWidth = handleOutlineWidth * 0.7f;
                handleOutlineWidthHalf = handleOutlineWidthHalf * 0.7f;
            }
            // The black backing circle is 2 units wider, 1 on each side, so with width 10 it
            // measures 9 behind the 7-unit fill.
            handleOutlineWidth = handleOutlineWidth + 2;
            handleOutlineWidthHalf = handleOutlineWidthHalf + 1;
            graphics.FillEllipse(Brushes.Black, new RectangleF(handleCenter.X - handleOutlineWidthHalf, handleCenter.Y - handleOutlineWidthHalf
                                                                                        , handleOutlineWidth, handleOutlineWidth));
        }

        private void UpdateLineSizeHandleCenter(PointF[] drawingGPPathPoints)
        {
            // Midpoint k lies on the side from vertex k to vertex k + 1, with 3 wrapping to 0;
            // screen points in give screen midpoints out, e.g. vertices (0,0) and (40,0) give
            // (20,0).
            _lineSizeHandleCenter[0] = new PointF((drawingGPPathPoints[0].X + drawingGPPathPoints[1].X) * 0.5f
                                                        , (drawingGPPathPoints[0].Y + drawingGPPathPoints[1].Y) * 0.5f);
            _lineSizeHandleCenter[1] = new PointF((drawingGPPathPoints[1].X + drawingGPPathPoints[2].X) * 0.5f
                                                        , (drawingGPPathPoints[1].Y + drawingGPPathPoints[2].Y) * 0.5f);
            _lineSizeHandleCenter[2] = new PointF((drawingGPPathPoints[2].X + drawingGPPathPoints[3].X) * 0.5f
                                                        , (drawingGPPathPoints[2].Y + drawingGPPathPoints[3].Y) * 0.5f);
            _lineSizeHandleCenter[3] = new PointF((drawingGPPathPoints[3].X + drawingGPPathPoints[0].X) * 0.5f
                                                        , (drawingGPPathPoints[3].Y + drawingGPPathPoints[0].Y) * 0.5f);

        }

        // Action: 수정 강제 종료
        private void TerminateModification()
        {
            // 생성 중에 강제 종료시 불완전한 ROI 정보 초기화
            if (Modifying == true)    // 수정중 상황
            {
                // Only a ROI still being created is wiped; a created ROI keeps its current
                // vertices and only the modification ends.
                if (Created == false)    // 생성 상태 아님
                {
                    // ROI 멤버 초기화
                    InitializeROIDataFields();

                    // 그리기 정보 HOLD IN한다.
                    DrawingGP = new GraphicsPathWrp(FillMode.Winding);
                }
                ModificationEnd();    // 수정 종료
            }
        }

        /// <summary>
        /// Returns a new ROI for POLYGON or CIRCLE; for RECTANGLE or any other type the same
        /// instance comes back.
        /// </summary>
        public ITypeConvertableArealROI TypeConvertTo(ROI_TYPE destType)
        {
            if (destType == ROI_TYPE.POLYGON)
                return ConvertToPolygonROI();
            if (destType == ROI_TYPE.CIRCLE)
                return ConvertToCircleROI();

            return this;
        }

        private PolygonROI ConvertToPolygonROI()
        {
            PolygonROI convertedROI = null;

            if (Created == true)
            {
                // A created rectangle becomes a polygon with the same four stored vertices and
                // angle, with rotation unlocked; an uncreated one becomes an empty polygon over
                // the same image.
                convertedROI = new PolygonROI(ImageRectangle, AngleD, false, OriginalGP.PathPoints);
            }
            else
            {
                convertedROI = new PolygonROI(ImageRectangle);
            }

            // Mode, scale, alignment and brightness settings are copied to the new ROI.
            convertedROI.Mode = Mode;
            convertedROI.Scale = Scale;
            convertedROI.AlignInfo = AlignInfo;
            convertedROI.AutoBright = AutoBright;   // 임시

            return convertedROI;
        }
        private CircleROI ConvertToCircleROI()
        {
            CircleROI convertedROI = null;

            if (Created == true)
            {
                // The circle fits the pixel bounding box of the stored vertices, which for a
                // rotated rectangle is larger than its sides. The diameter is the shorter box side
                // made odd, then halved: a 20 by 31 box gives 20, then 19, then radius 9, raised
                // to RadiusMinLimit if below it.
                Rectangle imgRect = CalcPixelPointsBound(CalcPixelPoints(this.OriginalGP.PathPoints));
                int diameter = 0;
                if (imgRect.Width < imgRect.Height)
                    diameter = imgRect.Width;
                else
                    diameter = imgRect.Height;
                if (diameter % 2 == 0) diameter--;
                int radius = diameter / 2;
                if (radius < CircleROI.RadiusMinLimit)
                    radius = CircleROI.RadiusMinLimit;
                // The centre is the pixel position of the vertices' centre from CalcCenter.
                Point circleCenter = CalcPixelPoint(CalcCenter(this.OriginalGP.PathPoints));
                convertedROI = new CircleROI(ImageRectangle, circleCenter, radius);
            }
            else
            {
                convertedROI = new CircleROI(ImageRectangle);
            }

            convertedROI.Mode = Mode;
            convertedROI.Scale = Scale;
            convertedROI.AlignInfo = AlignInfo;
            convertedROI.AutoBright = AutoBright;   // 임시

            return convertedROI;
        }

        #endregion

        #region ■ 사각 멤버 - 커서 동작 재정의 메소드:

        // Action: 마우스 커서 반환 메소드
        // Return: 현재 조건 값에 따른 마우스 커서
        public override Cursor GetCursor()
        {
            // While the ROI is being created the cross cursor is shown whatever the hover.
            if (Created == false)    // 생성 상태 아님
            {
                return Cursors.Cross;
            }

            // Handles show Hand, the outline and interior SizeAll; rotate hover and None fall to
            // Default.
            switch (HoverInfo.Type)
            {
                case ROI_Hover.Rect_Vertex:
                case ROI_Hover.Rect_Vertex_Line:
                    return Cursors.Hand;
                case ROI_Hover.Rect_Line:
                    return Cursors.SizeAll;
                case ROI_Hover.Inside:
                    return Cursors.SizeAll;
                // ★ 그 외에는 기본 커서 반환
                default:
                    return Cursors.Default;
            }
        }

        #endregion

        // Error: 최소 길이(x, y 모두 5픽셀 이상)
        public static readonly Size SizeMinLimit = new Size(5, 5);
    }

}
