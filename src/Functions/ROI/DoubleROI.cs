/*
 * Combines two SingleROI parts, A and B, into one ROI that callers handle as a single region.
 * Shared settings such as mode, scale, alignment, visibility, brightness and boldness are read
 * from A and written to both parts, while geometry is exposed per part. Mouse input goes to one
 * part depending on which part is hovered, created or being modified. Hover moves update both
 * parts and then HoverTest, which picks the pair's HoverInfo and so drives UpdateAutoBright and
 * redraws. Events from either part are re-raised as the pair's own through handlers attached when
 * a part is cloned or assigned. ROI_A and ROI_B must be set before most other members are used,
 * since those members dereference them.
 */
using System;
using System.Windows.Forms;
using System.Drawing;


namespace ImageLib.Functions.ROI
{
    public abstract class DoubleROI : ROI
    {
        protected DoubleROI() { }
        /// <summary>
        /// Deep-copies both parts with Clone and attaches the forwarding handlers to the clones, so
        /// the copy's parts report to the copy and not to the source. The fields are written
        /// directly rather than through the property setters, so the clones keep whatever ID,
        /// caption and AutoBright values were cloned.
        /// </summary>
        protected DoubleROI(DoubleROI doubleROI)
            :base(doubleROI)
        {
            _roi_A = (SingleROI)doubleROI._roi_A.Clone();
            _roi_A.OriginalDataChanged += ROI_OriginalDataChanged;
            _roi_A.NeedRedrawing += ROI_NeedRedrawing;
            _roi_A.ModificationCompleted += ROI_ModificationComplete;

            _roi_B = (SingleROI)doubleROI._roi_B.Clone();
            _roi_B.OriginalDataChanged += ROI_OriginalDataChanged;
            _roi_B.NeedRedrawing += ROI_NeedRedrawing;
            _roi_B.ModificationCompleted += ROI_ModificationComplete;

            _hoverInfo = doubleROI._hoverInfo;
        }
        #region Protected Member ROI_A,ROI_B
        private SingleROI _roi_A;
        private SingleROI _roi_B;
        /// <summary>
        /// The setter tags the part with ID 0 and caption "A". MouseDown, HoverTest,
        /// UpdateAutoBright, Draw and GetCursor compare HoverInfo.ObjectID against this 0. The
        /// part's own AutoBright is turned off because the pair sets its brightness. Assigning null
        /// stores null and attaches nothing.
        /// </summary>
        protected SingleROI ROI_A
        {
            get { return _roi_A; }
            set
            {
                _roi_A = value;
                if (_roi_A != null)
                {
                    _roi_A.ID = 0;
                    _roi_A.CaptionText = "A";
                    _roi_A.CaptionVisible = _roi_A.Mode == ROI_Mode.Edit;
                    _roi_A.AutoBright = false;

                    _roi_A.OriginalDataChanged += ROI_OriginalDataChanged;
                    _roi_A.NeedRedrawing += ROI_NeedRedrawing;
                    _roi_A.ModificationCompleted += ROI_ModificationComplete;
                }
            }
        }
        /// <summary>
        /// Mirrors ROI_A with ID 1 and caption "B". ID 1 is what UpdateAutoBright checks to
        /// brighten this part.
        /// </summary>
        protected SingleROI ROI_B
        {
            get { return _roi_B; }
            set
            {
                _roi_B = value;
                if (_roi_B != null)
                {
                    _roi_B.ID = 1;
                    _roi_B.CaptionText = "B";
                    _roi_B.CaptionVisible = _roi_B.Mode == ROI_Mode.Edit;
                    _roi_B.AutoBright = false;

                    _roi_B.OriginalDataChanged += ROI_OriginalDataChanged;
                    _roi_B.NeedRedrawing += ROI_NeedRedrawing;
                    _roi_B.ModificationCompleted += ROI_ModificationComplete;
                }
            }
        }
        #endregion
        #region Public Property
        public virtual ROI_TYPE TypeOfROI_A { get { return ROI_A.Type; } }
        public virtual ROI_TYPE TypeOfROI_B { get { return ROI_B.Type; } }
        public virtual float AngleD_A { get { return ROI_A.AngleD; } }
        public virtual float AngleD_B { get { return ROI_B.AngleD; } }
        /// <summary>
        /// The pair's image rectangle is taken from part A only.
        /// </summary>
        public override System.Drawing.Rectangle ImageRectangle { get { return ROI_A.ImageRectangle; } }
        private HoverInfo _hoverInfo = new HoverInfo(ROI_Hover.None, false, default(Point), default(SizeF));
        public override HoverInfo HoverInfo
        {
            get { return _hoverInfo; }
            protected set
            {
                var old = _hoverInfo;
                _hoverInfo = value;
                // Redraw and the brightness update happen only when Type, PartIndex or ObjectID
                // change. A new hover point over the same handle of the same part is stored
                // without a redraw.
                if (old.Type != _hoverInfo.Type || old.PartIndex != _hoverInfo.PartIndex || old.ObjectID != _hoverInfo.ObjectID)
                {
                    UpdateAutoBright();
                    OnNeedRedrawing(new EventArgs());
                }
            }
        }
        public override AlignInfo AlignInfo
        {
            get { return ROI_A.AlignInfo; }
            set
            {
                // Only A's value is compared, which relies on these setters keeping A and B equal.
                if (ROI_A.AlignInfo != value)
                {
                    ROI_A.PauseRedrawEvent();
                    ROI_A.AlignInfo = value;
                    ROI_B.AlignInfo = value;
                    ROI_A.ResumeRedrawEvent();
                }
            }
        }
        public override ROI_Mode Mode
        {
            get { return ROI_A.Mode; }
            set
            {
                if (ROI_A.Mode != value)
                {
                    ROI_A.PauseRedrawEvent();
                    ROI_A.Mode = value;
                    ROI_B.Mode = value;
                    // Captions "A" and "B" are shown only in Edit mode.
                    ROI_A.CaptionVisible = value == ROI_Mode.Edit;
                    ROI_B.CaptionVisible = value == ROI_Mode.Edit;
                    ROI_A.ResumeRedrawEvent();
                }
            }
        }
        public override float Scale
        {
            get { return ROI_A.Scale; }
            set
            {
                if (ROI_A.Scale != value)
                {
                    ROI_A.PauseRedrawEvent();
                    ROI_A.Scale = value;
                    ROI_B.Scale = value;
                    ROI_A.ResumeRedrawEvent();
                }
            }
        }
        public override float SizeHandleWidth { get { return ROI_A.SizeHandleWidth; } }
        /// <summary>
        /// Assignments to the pair's color are ignored; the color always comes from A.
        /// </summary>
        public override System.Drawing.Color CurrentColor { get { return ROI_A.CurrentColor; } protected set { } }
        public override bool Bright
        {
            get { return ROI_A.Bright; }
            set
            {
                if (ROI_A.Bright != value)
                {
                    ROI_A.PauseRedrawEvent();
                    ROI_A.Bright = value;
                    ROI_B.Bright = value;
                    ROI_A.ResumeRedrawEvent();
                }
            }
        }
        public override bool Bold
        {
            get { return ROI_A.Bold; }
            set
            {
                if (ROI_A.Bold != value)
                {
                    ROI_A.PauseRedrawEvent();
                    ROI_A.Bold = value;
                    ROI_B.Bold = value;
                    ROI_A.ResumeRedrawEvent();
                }
            }
        }
        public override bool Visible
        {
            get { return ROI_A.Visible; }
            set
            {
                if (ROI_A.Visible != value)
                {
                    ROI_A.PauseRedrawEvent();
                    ROI_A.Visible = value;
                    ROI_B.Visible = value;
                    ROI_A.ResumeRedrawEvent();
                }
            }
        }
        /// <summary>
        /// True only once both parts exist. For example, after A is drawn and while B is still
        /// being drawn, this is false, which Draw and GetCursor use to detect creation.
        /// </summary>
        public override bool Created { get { return ROI_A.Created && ROI_B.Created; } protected set { } }
        public override bool IsOutOfRange { get { return ROI_A.IsOutOfRange || ROI_B.IsOutOfRange; } }
        public virtual PointF[] OriginalData_A { get { return ROI_A.OriginalData; } }
        public virtual Point[] AlignedPixelPoints_A { get { return ROI_A.AlignedPixelPoints; } }
        public virtual Rectangle AlignedPixelPointsBound_A { get { return ROI_A.AlignedPixelPointsBound; } }
        public virtual int AlignedPixelPointsBoundArea_A { get { return ROI_A.AlignedPixelPointsBoundArea; } }
        public virtual PointF[] OriginalData_B { get { return ROI_B.OriginalData; } }
        public virtual Point[] AlignedPixelPoints_B { get { return ROI_B.AlignedPixelPoints; } }
        public virtual Rectangle AlignedPixelPointsBound_B { get { return ROI_B.AlignedPixelPointsBound; } }
        public virtual int AlignedPixelPointsBoundArea_B { get { return ROI_B.AlignedPixelPointsBoundArea; } }
        public override bool Modifying { get { return ROI_A.Modifying || ROI_B.Modifying; } }
        #endregion

        #region Public Member
        public override void MouseDown(MouseButtons mouseButton, Point mouseLocation)
        {
            // A gets the press only when B is not mid-modification and either the pointer is over
            // A (ObjectID 0) or A is not created yet. So the first presses build A, and once A
            // exists any press not on A goes to B, which creates or edits B.
            if (!ROI_B.Modifying && ((this.HoverInfo.Hover && this.HoverInfo.ObjectID == 0) || !ROI_A.Created))
                ROI_A.MouseDown(mouseButton, mouseLocation);
            else
                ROI_B.MouseDown(mouseButton, mouseLocation);
        }
        public override void MouseUp(MouseButtons mouseButton, Point mouseLocation)
        {
            if (!ROI_B.Modifying && ((this.HoverInfo.Hover && this.HoverInfo.ObjectID == 0) || !ROI_A.Created))
                ROI_A.MouseUp(mouseButton, mouseLocation);
            else
                ROI_B.MouseUp(mouseButton, mouseLocation);
        }
        public override void MouseMove(MouseButtons mouseButton, Point mouseLocation)
        {
            // A left-button drag uses the same routing as MouseDown, so the drag stays with the
            // part that was pressed.
            if (mouseButton == MouseButtons.Left)
            {
                if (!ROI_B.Modifying && ((this.HoverInfo.Hover && this.HoverInfo.ObjectID == 0) || !ROI_A.Created))
                    ROI_A.MouseMove(mouseButton, mouseLocation);
                else
                    ROI_B.MouseMove(mouseButton, mouseLocation);
            }
            else
            {
                // Without the left button this is hover tracking. Both parts see the move with
                // redraws paused, and A is skipped while B is being modified so A's hover state
                // does not change under an active B edit. HoverTest runs after both moves so it
                // sees both fresh hover states.
                if (ROI_A.Created)
                    ROI_A.PauseRedrawEvent();
                if (ROI_B.Created)
                    ROI_B.PauseRedrawEvent();

                if (!ROI_B.Modifying)
                    ROI_A.MouseMove(mouseButton, mouseLocation);
                ROI_B.MouseMove(mouseButton, mouseLocation);
                HoverTest();

                ROI_A.ResumeRedrawEvent();
                ROI_B.ResumeRedrawEvent();
            }
        }
        /// <summary>
        /// Clicks and double-clicks go to both parts, with no hover-based routing.
        /// </summary>
        public override void MouseClick(MouseButtons mouseButton, Point mouseLocation)
        {
            ROI_A.MouseClick(mouseButton, mouseLocation);
            ROI_B.MouseClick(mouseButton, mouseLocation);
        }
        public override void MouseDoubleClick(MouseButtons mouseButton, Point mouseLocation)
        {
            ROI_A.MouseDoubleClick(mouseButton, mouseLocation);
            ROI_B.MouseDoubleClick(mouseButton, mouseLocation);
        }
        public override void MouseLeave(Point mouseLocation)
        {
            ROI_A.PauseRedrawEvent();
            ROI_B.PauseRedrawEvent();
            // The old hover types are captured so that a single redraw for the pair is raised if
            // either part's hover changed on leave.
            var oldHoverA = ROI_A.HoverInfo.Type;
            var oldHoverB = ROI_B.HoverInfo.Type;
            ROI_A.MouseLeave(mouseLocation);
            ROI_B.MouseLeave(mouseLocation);
            if (oldHoverA != ROI_A.HoverInfo.Type || oldHoverB != ROI_B.HoverInfo.Type)
            {
                OnNeedRedrawing(new EventArgs());
            }
            ROI_A.ResumeRedrawEvent();
            ROI_B.ResumeRedrawEvent();
        }
        public override Point CalcTagLocation(Size tagSize)
        {
            // If exactly one part is out of range, the tag is placed by the other part. Otherwise
            // the location with the larger X wins; for example, A at (10,5) and B at (40,2) gives
            // B's (40,2), and equal X values give B's.
            if (ROI_A.IsOutOfRange != ROI_B.IsOutOfRange)
                return !ROI_A.IsOutOfRange ? ROI_A.CalcTagLocation(tagSize) : ROI_B.CalcTagLocation(tagSize);
            else
            {
                var pA = ROI_A.CalcTagLocation(tagSize);
                var pB = ROI_B.CalcTagLocation(tagSize);
                return pA.X > pB.X ? pA : pB;
            }
        }
        #endregion

        #region Protected Member
        /// <summary>
        /// Each forwarder re-raises the part's event from the pair with fresh EventArgs, so
        /// subscribers never see the part itself as sender.
        /// </summary>
        protected void ROI_OriginalDataChanged(object sender, EventArgs e)
        {
            OnOriginalDataChanged(new EventArgs());
        }
        protected void ROI_NeedRedrawing(object sender, EventArgs e)
        {
            OnNeedRedrawing(new EventArgs());
        }
        protected void ROI_ModificationComplete(object sender, EventArgs e)
        {
            OnModificationCompleted(new EventArgs());
        }
        /// <summary>
        /// When both parts are hovered, a line or vertex hover outranks any other hover type. If
        /// both hovers have the same rank, the part with the smaller bound area wins, with ties
        /// going to A, so a small region inside a large one stays reachable; for example, A with
        /// area 400 beats B with area 2500. If nothing is hovered, the pair reports None at A's
        /// hover point.
        /// </summary>
        protected virtual void HoverTest()
        {
            if (ROI_A.HoverInfo.Hover && ROI_B.HoverInfo.Hover)
                if ((ROI_A.HoverInfo.Type.IsLine() || ROI_A.HoverInfo.Type.IsVertex()) == (ROI_B.HoverInfo.Type.IsLine() || ROI_B.HoverInfo.Type.IsVertex()))
                {
                    if (ROI_A.AlignedPixelPointsBoundArea <= ROI_B.AlignedPixelPointsBoundArea)
                        HoverInfo = ROI_A.HoverInfo;
                    else
                        HoverInfo = ROI_B.HoverInfo;
                }
                else
                {
                    if (ROI_A.HoverInfo.Type.IsLine() || ROI_A.HoverInfo.Type.IsVertex())
                        HoverInfo = ROI_A.HoverInfo;
                    else
                        HoverInfo = ROI_B.HoverInfo;
                }
            else if (ROI_A.HoverInfo.Hover)
                HoverInfo = ROI_A.HoverInfo;
            else if (ROI_B.HoverInfo.Hover)
                HoverInfo = ROI_B.HoverInfo;
            else
                HoverInfo = new HoverInfo(ROI_Hover.None, false, ROI_A.HoverInfo.Point, default(SizeF));
        }
        /// <param name="graphics"></param>
        /// <param name="passFail"></param>
        public override void Draw(Graphics graphics, bool passFail)
        {
            // When both parts exist, the part whose ObjectID matches the hover is drawn last so it
            // sits on top: ObjectID 0 draws B then A, and any other ID draws A then B. Here
            // !Created is false, so passFail is passed unchanged.
            if (Created)
                if (HoverInfo.ObjectID != 0)
                {
                    ROI_A.Draw(graphics, passFail || !Created);
                    ROI_B.Draw(graphics, passFail || !Created);
                }
                else
                {
                    ROI_B.Draw(graphics, passFail || !Created);
                    ROI_A.Draw(graphics, passFail || !Created);
                }
            else
                if (!ROI_A.Created)
                    ROI_A.Draw(graphics, passFail || !Created);
                else
                {
                    ROI_A.Draw(graphics, passFail || !Created);
                    if (ROI_B.Modifying || !ROI_A.HoverInfo.Hover)
                        ROI_B.Draw(graphics, passFail || !Created);
                }
        }
        /// <summary>
        /// Runs only when the pair's own AutoBright is on. It brightens just the hovered part,
        /// never for a rotate hover; with no hover, both parts are dimmed.
        /// </summary>
        protected override void UpdateAutoBright()
        {
            if (AutoBright)
            {
                ROI_A.PauseRedrawEvent();
                ROI_B.PauseRedrawEvent();

                ROI_A.Bright = _hoverInfo.Hover && _hoverInfo.ObjectID == 0 && _hoverInfo.Type != ROI_Hover.Rotate;
                ROI_B.Bright = _hoverInfo.Hover && _hoverInfo.ObjectID == 1 && _hoverInfo.Type != ROI_Hover.Rotate;

                ROI_A.ResumeRedrawEvent();
                ROI_B.ResumeRedrawEvent();
            }
        }
        #endregion
        /// <summary>
        /// During creation a cross cursor is shown unless the pointer is over an existing A. Once
        /// both parts exist, the cursor comes from A when A is hovered and from B in every other
        /// case.
        /// </summary>
        public override Cursor GetCursor()
        {
            if (!Created)
            {
                if (ROI_A.Created && ROI_A.HoverInfo.Hover)
                    return ROI_A.GetCursor();
                return Cursors.Cross;
            }
            if (HoverInfo.Hover && HoverInfo.ObjectID == 0)
                return ROI_A.GetCursor();
            else
                return ROI_B.GetCursor();
        }
    }
}
