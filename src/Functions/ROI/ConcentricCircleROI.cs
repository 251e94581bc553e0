/*
 * Builds a ring-shaped region of interest from two circle regions that share one center, with
 * ROI_A as the outer circle and ROI_B as the inner one. Mouse events are routed to whichever
 * circle should react. After each resize the radius limits are relinked: the outer minimum becomes
 * the inner radius and the inner maximum becomes the outer radius. While the ring is being drawn,
 * only the outer circle follows the drag. The inner circle stays hidden until the outer radius
 * reaches twice CircleROI.RadiusMinLimit, then appears at half the outer radius. Several setters
 * and handlers pause both circles' redraw events and raise this object's redraw notice themselves.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace ImageLib.Functions.ROI
{
    /// <summary>
    /// <para>Class representing a concentric circle ROI.</para>
    /// </summary>
    public class ConcentricCircleROI : DoubleROI
    {
        #region Properties

        /// <summary>
        /// <para>Outer circle.</para>
        /// </summary>
        private CircleROI OuterCircle
        {
            get
            {
                // The as-cast returns null if the base slot holds something other than a
                // CircleROI.
                return this.ROI_A as CircleROI;
            }
            set
            {
                this.ROI_A = value;

                //clear default caption text
                this.ROI_A.CaptionText = null;
            }
        }

        /// <summary>
        /// <para>Inner circle.</para>
        /// </summary>
        private CircleROI InnerCircle
        {
            get
            {
                return this.ROI_B as CircleROI;
            }
            set
            {
                this.ROI_B = value;

                //clear default caption text
                this.ROI_B.CaptionText = null;
            }
        }

        /// <summary>
        /// <para>Get type of this Region of interestion.</para>
        /// </summary>
        public override ROI_TYPE Type
        {
            get
            {
                return ROI_TYPE.CONCENTRIC_CIRCLE;
            }
        }

        /// <summary>
        /// <para>Whether the ROI is visible.</para>
        /// </summary>
        public override bool Visible
        {
            get
            {
                return this.OuterCircle.Visible;
            }
            set
            {
                // Acts only on a real change. Before the ring is created, the inner circle keeps
                // its hidden state whatever the value, and the single redraw notice is raised only
                // once the ring exists.
                if (this.OuterCircle.Visible != value)
                {
                    this.OuterCircle.PauseRedrawEvent();
                    this.InnerCircle.PauseRedrawEvent();

                    this.OuterCircle.Visible = value;
                    if (this.Created)
                    {
                        this.InnerCircle.Visible = value;

                        this.OnNeedRedrawing(new EventArgs());
                    }

                    this.OuterCircle.ResumeRedrawEvent();
                    this.InnerCircle.ResumeRedrawEvent();
                }
            }
        }

        /// <summary> 
        /// <para>Gets the aligned pixel points center. Center Of Aligned Pixel Points.</para> 
        /// </summary> 
        public Point AlignedPixelPointsCenter
        {
            get
            {
                return this.OuterCircle.AlignedPixelPointsCenter;
            }
        }

        /// <summary>
        /// <para>Gets or sets the original data center. Return Original Data Center.</para>
        /// </summary>
        public Point OriginalDataCenter
        {
            get
            {
                return this.OuterCircle.Center;
            }
            set
            {
                // Both circles move by the same offset so they stay concentric; for example,
                // moving the center from (10,10) to (15,8) translates each by (5,−2).
                if (this.OuterCircle.Center != value)
                {
                    this.OuterCircle.PauseRedrawEvent();

                    int x = value.X - this.OuterCircle.Center.X;
                    int y = value.Y - this.OuterCircle.Center.Y;

                    this.OuterCircle.Translate(x, y);
                    this.InnerCircle.Translate(x, y);

                    this.OuterCircle.ResumeRedrawEvent();
                }
            }
        }

        /// <summary>
        /// <para>Outer circle radius.</para>
        /// </summary>
        public int OuterRadius
        {
            get
            {
                return this.OuterCircle.Radius;
            }
            set
            {
                this.OuterCircle.Radius = value;
                // Reads the outer radius back after setting it, so the inner circle's maximum
                // follows whatever value the outer circle actually kept.
                this.InnerCircle.MaximumRadius = this.OuterCircle.Radius;
            }
        }

        /// <summary>
        /// <para>Inner circle radius.</para>
        /// </summary>
        public int InnerRadius
        {
            get
            {
                return this.InnerCircle.Radius;
            }
            set
            {
                this.InnerCircle.Radius = value;
                // Likewise, the outer circle may not shrink below the inner circle's resulting
                // radius.
                this.OuterCircle.MinimumRadius = this.InnerCircle.Radius;
            }
        }

        /// <summary>
        /// <para>Original minimum legal circle radius.</para>
        /// </summary>
        public int MinimumRadius
        {
            get
            {
                return this.InnerCircle.MinimumRadius;
            }
            set
            {
                if (this.InnerCircle.MinimumRadius != value)
                {
                    this.OuterCircle.PauseRedrawEvent();
                    this.InnerCircle.PauseRedrawEvent();

                    int radius = this.InnerCircle.Radius;
                    // The inner circle's minimum is the ring's overall minimum. If applying it
                    // changes the inner radius, the outer minimum is moved to the new inner radius
                    // and a redraw is requested; otherwise no redraw notice is sent.
                    this.InnerCircle.MinimumRadius = value;
                    if (radius != this.InnerCircle.Radius)
                    {
                        this.OuterCircle.MinimumRadius = this.InnerCircle.Radius;

                        this.OnNeedRedrawing(new EventArgs());
                    }

                    this.OuterCircle.ResumeRedrawEvent();
                    this.InnerCircle.ResumeRedrawEvent();
                }
            }
        }

        /// <summary>
        /// <para>Original maximum legal circle radius.</para>
        /// </summary>
        public int MaximumRadius
        {
            get
            {
                return this.OuterCircle.MaximumRadius;
            }
            set
            {
                if (this.OuterCircle.MaximumRadius != value)
                {
                    this.OuterCircle.PauseRedrawEvent();
                    this.InnerCircle.PauseRedrawEvent();

                    int radius = this.OuterCircle.Radius;
                    // The outer circle's maximum is the ring's overall maximum. If applying it
                    // changes the outer radius, the inner maximum is moved to the new outer radius
                    // and a redraw is requested.
                    this.OuterCircle.MaximumRadius = value;
                    if (radius != this.OuterCircle.Radius)
                    {
                        this.InnerCircle.MaximumRadius = this.OuterCircle.Radius;

                        this.OnNeedRedrawing(new EventArgs());
                    }
                    
                    this.OuterCircle.ResumeRedrawEvent();
                    this.InnerCircle.ResumeRedrawEvent();
                }
            }
        }

        #endregion Properties

        #region Construct

        /// <summary>
        /// <para>Create a default concentric circle ROI with image size.</para>
        /// </summary>
        /// <param name="imageWidth">Image width</param>
        /// <param name="imageHeight">Image height</param>
        public ConcentricCircleROI(int imageWidth, int imageHeight)
            : this(new Rectangle(0, 0, imageWidth, imageHeight))
        {
        }

        /// <summary>
        /// <para>Create a default concentric circle ROI with image size and two circle.</para>
        /// </summary>
        /// <param name="imageWidth">Image width</param>
        /// <param name="imageHeight">Image height</param>
        /// <param name="outerCircle">Outer circle</param>
        /// <param name="innerCircle">Inner circle</param>
        public ConcentricCircleROI(int imageWidth, int imageHeight, CircleROI outerCircle, CircleROI innerCircle)
            : this(new Rectangle(0, 0, imageWidth, imageHeight), outerCircle, innerCircle)
        {
        }

        /// <summary>
        /// <para>Create a default concentric circle ROI with image size and two circle.</para>
        /// </summary>
        /// <param name="imageWidth">Image width</param>
        /// <param name="imageHeight">Image height</param>
        /// <param name="center">Circle center</param>
        /// <param name="outerCircleRadius">Outer circle radius</param>
        /// <param name="innerCircleRadius">Inner circle radius</param>
        public ConcentricCircleROI(int imageWidth, int imageHeight, Point center, int outerCircleRadius, int innerCircleRadius)
            : this(new Rectangle(0, 0, imageWidth, imageHeight), center, outerCircleRadius, innerCircleRadius)
        {
        }

        /// <summary>
        /// <para>Create a default concentric circle ROI with imageRectangle.</para>
        /// </summary>
        /// <param name="imageRectangle">Image rectangle</param>
        public ConcentricCircleROI(Rectangle imageRectangle)
            : this(imageRectangle, null, null)
        {
        }

        /// <summary>
        /// <para>Create a default concentric circle ROI with imageRectangle.</para>
        /// </summary>
        /// <param name="imageRectangle">Image rectangle</param>
        /// <param name="center">Circle center</param>
        /// <param name="outerCircleRadius">Outer circle radius</param>
        /// <param name="innerCircleRadius">Inner circle radius</param>
        public ConcentricCircleROI(Rectangle imageRectangle, Point center, int outerCircleRadius, int innerCircleRadius)
            : this(imageRectangle, new CircleROI(imageRectangle, center, outerCircleRadius), new CircleROI(imageRectangle, center, innerCircleRadius))
        {
        }

        /// <summary>
        /// <para>Create a default concentric circle ROI with imageRectangle, outerCircle and innerCircle.</para>
        /// </summary>
        /// <param name="imageRectangle">Image rectangle</param>
        /// <param name="outerCircle">Outer circle</param>
        /// <param name="innerCircle">Inner circle</param>
        public ConcentricCircleROI(Rectangle imageRectangle, CircleROI outerCircle, CircleROI innerCircle)
        {
            // If either image side is under 5 pixels, the constructor returns before assigning
            // either circle.
            if (imageRectangle.Width < 5 || imageRectangle.Height < 5)
            {
                return;
            }

            // The supplied circles are used only when both exist, share this image rectangle,
            // creation state and center, and the outer radius is at least the inner one. Any
            // mismatch discards both and builds fresh defaults.
            if (outerCircle != null 
                && innerCircle != null 
                && imageRectangle == outerCircle.ImageRectangle
                && imageRectangle == innerCircle.ImageRectangle
                && outerCircle.Created == innerCircle.Created 
                && outerCircle.Center == innerCircle.Center 
                && outerCircle.Radius >= innerCircle.Radius)
            {
                this.OuterCircle = outerCircle;
                this.InnerCircle = innerCircle;
            }
            else
            {
                this.OuterCircle = new CircleROI(imageRectangle);
                // The outer minimum is twice the smallest radius, so half of it, the inner radius
                // set while drawing, is never below that limit.
                this.OuterCircle.MinimumRadius = CircleROI.RadiusMinLimit * 2;

                // A placeholder inner circle of the smallest radius, hidden until the outer circle
                // is drawn large enough; MouseDown moves its center onto the press point.
                this.InnerCircle = new CircleROI(imageRectangle, new Point(CircleROI.RadiusMinLimit + 1, CircleROI.RadiusMinLimit + 1), CircleROI.RadiusMinLimit);
                this.InnerCircle.Visible = false;
            }
        }

        /// <summary>
        /// <para>Create a concentric circle ROI with another concentricCircleROI.</para>
        /// </summary>
        /// <param name="concentricCircleROI">Another concentricCircleROI</param>
        private ConcentricCircleROI(ConcentricCircleROI concentricCircleROI)
            : base(concentricCircleROI)
        {
        }

        #endregion Construct

        #region Internal Use Method

        /// <summary>
        /// <para>Deep clone method for ICloneable.</para>
        /// </summary>
        /// <returns>Clone</returns>
        public override object Clone()
        {
            // Copying is delegated to the DoubleROI copy constructor; this class declares no
            // fields of its own.
            return new ConcentricCircleROI(this);
        }

        /// <summary>
        /// <para>Draws the region of interestion to the graphics context.</para>
        /// </summary>
        /// <param name="graphics">Graphics</param>
        /// <param name="passFail">passFail</param>
        public override void Draw(Graphics graphics, bool passFail)
        {
            // The inner circle is drawn first so the outer one paints over it. The second argument
            // is also true while the ring is still being drawn.
            this.InnerCircle.Draw(graphics, passFail || !Created);
            this.OuterCircle.Draw(graphics, passFail || !Created);
        }

        /// <summary>
        /// <para>Process MouseDown of MouseEvent. MouseEvent notice ROI to process MouseDown.</para>
        /// </summary>
        /// <param name="mouseButton">Mouse button</param>
        /// <param name="mouseLocation">Mouse location</param>
        public override void MouseDown(MouseButtons mouseButton, Point mouseLocation)
        {
            // Before creation, a press starts drawing the outer circle. The hidden inner circle is
            // then translated so its aligned center lands on the point the outer circle recorded
            // in its hover info.
            if (!this.OuterCircle.Created)
            {
                this.OuterCircle.MouseDown(mouseButton, mouseLocation);

                this.InnerCircle.Translate(this.OuterCircle.HoverInfo.Point.X - this.InnerCircle.AlignedPixelPointsCenter.X, this.OuterCircle.HoverInfo.Point.Y - this.InnerCircle.AlignedPixelPointsCenter.Y);
            }
            else
            {
                // After creation, the inner circle gets the press only when it reports hover,
                // otherwise the outer one does; MouseUp routes by the same rule.
                if (this.InnerCircle.HoverInfo.Hover)
                {
                    this.InnerCircle.MouseDown(mouseButton, mouseLocation);
                }
                else
                {
                    this.OuterCircle.MouseDown(mouseButton, mouseLocation);
                }
            }
        }

        /// <summary>
        /// <para>Process MouseUp of MouseEvent. MouseEvent notice ROI to process MouseDown.</para>
        /// </summary>
        /// <param name="mouseButton">Mouse button</param>
        /// <param name="mouseLocation">Mouse location</param>
        public override void MouseUp(MouseButtons mouseButton, Point mouseLocation)
        {
            if (!this.OuterCircle.Created)
            {
                this.OuterCircle.MouseUp(mouseButton, mouseLocation);
                // If the drag produced a circle, the radius limits are linked both ways; a release
                // that produced none restores the defaults.
                if (this.OuterCircle.Created)
                {
                    this.InnerCircle.MaximumRadius = this.OuterCircle.Radius;
                    this.OuterCircle.MinimumRadius = this.InnerCircle.Radius;
                }
                else
                {
                    this.SetInitialState();
                }
            }
            else
            {
                if (this.InnerCircle.HoverInfo.Hover)
                {
                    this.InnerCircle.MouseUp(mouseButton, mouseLocation);
                }
                else
                {
                    this.OuterCircle.MouseUp(mouseButton, mouseLocation);
                }
            }
        }

        /// <summary>
        /// <para>Process MouseMove of MouseEvent. MouseEvent notice ROI to process MouseDown.</para>
        /// </summary>
        /// <param name="mouseButton">Mouse button</param>
        /// <param name="mouseLocation">Mouse location</param>
        public override void MouseMove(MouseButtons mouseButton, Point mouseLocation)
        {
            if (mouseButton == MouseButtons.Left)
            {
                if (this.OuterCircle.Created)
                {
                    if (this.InnerCircle.HoverInfo.Hover)
                    {
                        // Left-drag on a created ring: a hovered inner circle is resized only when
                        // grabbed on its line, and the outer minimum then follows the new inner
                        // radius. Dragging inside a hovered inner circle does nothing here.
                        if (this.InnerCircle.HoverInfo.Type == ROI_Hover.Circle_Line)
                        {
                            this.InnerCircle.MouseMove(mouseButton, mouseLocation);
                            this.OuterCircle.MinimumRadius = this.InnerCircle.Radius;
                        }
                    }
                    else
                    {
                        // Outer line grabbed: the outer circle is resized and the inner maximum is
                        // capped at its new radius.
                        if (this.OuterCircle.HoverInfo.Type == ROI_Hover.Circle_Line)
                        {
                            this.OuterCircle.MouseMove(mouseButton, mouseLocation);
                            this.InnerCircle.MaximumRadius = this.OuterCircle.Radius;
                        }
                        else if (this.OuterCircle.HoverInfo.Type == ROI_Hover.Inside)
                        {
                            // An interior drag moves the outer circle, then translates the inner
                            // circle by the change in the outer center so both stay concentric.
                            // The outer circle's redraw events stay paused across both moves.
                            this.OuterCircle.PauseRedrawEvent();

                            Point lastCenter = this.OuterCircle.Center;

                            this.OuterCircle.MouseMove(mouseButton, mouseLocation);

                            this.InnerCircle.Translate(this.OuterCircle.Center.X - lastCenter.X, this.OuterCircle.Center.Y - lastCenter.Y);

                            this.OuterCircle.ResumeRedrawEvent();
                        }
                    }
                }
                else
                {
                    // While drawing, the outer circle follows the drag. Once its radius reaches
                    // twice the minimum limit, the inner circle appears at half the outer radius
                    // (outer 40 gives inner 20) and the limits are linked. A smaller circle resets
                    // the inner circle to its hidden default.
                    this.OuterCircle.MouseMove(mouseButton, mouseLocation);

                    if (this.OuterCircle.Radius >= (CircleROI.RadiusMinLimit * 2))
                    {
                        this.InnerCircle.MaximumRadius = this.OuterCircle.Radius;
                        this.InnerCircle.Radius = this.OuterCircle.Radius / 2;

                        this.InnerCircle.Visible = true;
                        this.OuterCircle.MinimumRadius = this.InnerCircle.Radius;
                    }
                    else
                    {
                        this.SetInitialState();
                    }
                }
            }
            else
            {
                // Without the left button only hover state changes; before creation, only the
                // outer circle tracks the pointer.
                if (!this.OuterCircle.Created)
                {
                    this.OuterCircle.MouseMove(mouseButton, mouseLocation);
                }
                else
                {
                    this.OuterCircle.PauseRedrawEvent();
                    this.InnerCircle.PauseRedrawEvent();

                    // When the radii differ by 2 or less, the two lines nearly coincide, so the
                    // pointer's distance from the center decides which circle is tested. The
                    // center is shifted by half a pixel and scaled into screen units. Example:
                    // center (100,100), scale 2 and outer radius 50 give a screen center of
                    // (201,201). A pointer at (300,201) is 99 away, under 100, so the inner circle
                    // is tested first.
                    if (Math.Abs(this.OuterCircle.Radius - this.InnerCircle.Radius) <= 2)
                    {
                        float x = (this.OuterCircle.Center.X + 0.5f) * this.OuterCircle.Scale - mouseLocation.X;
                        float y = (this.OuterCircle.Center.Y + 0.5f) * this.OuterCircle.Scale - mouseLocation.Y;

                        double distance = Math.Sqrt(x * x + y * y);

                        // At or beyond the outer radius, the outer circle takes the pointer and
                        // the inner circle is told the pointer left.
                        if ((this.OuterCircle.Radius * this.OuterCircle.Scale) <= distance)
                        {
                            this.OuterCircle.MouseMove(mouseButton, mouseLocation);
                            this.InnerCircle.MouseLeave(mouseLocation);
                        }
                        else
                        {
                            // Inside that radius the inner circle is tested first. If it reports
                            // its line, it keeps the hover; otherwise the outer circle takes it.
                            this.InnerCircle.MouseMove(mouseButton, mouseLocation);

                            if (this.InnerCircle.HoverInfo.Type == ROI_Hover.Circle_Line)
                            {
                                this.OuterCircle.MouseLeave(mouseLocation);
                            }
                            else
                            {
                                this.OuterCircle.MouseMove(mouseButton, mouseLocation);
                                this.InnerCircle.MouseLeave(mouseLocation);
                            }
                        }
                    }
                    else
                    {
                        // With the radii further apart, the inner line still takes priority and
                        // any other position goes to the outer circle. The circle that loses is
                        // sent MouseLeave.
                        this.InnerCircle.MouseMove(mouseButton, mouseLocation);

                        if (this.InnerCircle.HoverInfo.Type == ROI_Hover.Circle_Line)
                        {
                            this.OuterCircle.MouseLeave(mouseLocation);
                        }
                        else
                        {
                            this.OuterCircle.MouseMove(mouseButton, mouseLocation);
                            this.InnerCircle.MouseLeave(mouseLocation);
                        }
                    }

                    // Merges the two circles' hover states into this ROI's HoverInfo before their
                    // redraw events resume.
                    this.HoverTest();

                    this.OuterCircle.ResumeRedrawEvent();
                    this.InnerCircle.ResumeRedrawEvent();
                }
            }
        }

        /// <summary>
        /// <para>Process MouseLeave of MouseEvent. MouseEvent notice ROI to process MouseDown.</para>
        /// </summary>
        /// <param name="mouseLocation">Mouse location</param>
        public override void MouseLeave(Point mouseLocation)
        {
            this.OuterCircle.PauseRedrawEvent();
            this.InnerCircle.PauseRedrawEvent();

            // Hover types are captured before leaving, so a redraw is requested only if leaving
            // changed either of them.
            ROI_Hover hoverTypeA = this.OuterCircle.HoverInfo.Type;
            ROI_Hover hoverTypeB = this.InnerCircle.HoverInfo.Type;

            this.OuterCircle.MouseLeave(mouseLocation);
            this.InnerCircle.MouseLeave(mouseLocation);

            // Leaving while no outer circle has been created restores the hidden inner circle and
            // the default limits.
            if (!this.OuterCircle.Created)
            {
                this.SetInitialState();
            }
            
            if (hoverTypeA != this.OuterCircle.HoverInfo.Type 
                || hoverTypeB != this.InnerCircle.HoverInfo.Type)
            {
                this.OnNeedRedrawing(new EventArgs());
            }

            this.OuterCircle.ResumeRedrawEvent();
            this.InnerCircle.ResumeRedrawEvent();
        }

        /// <summary>
        /// <para>Gets the tag location.</para>
        /// </summary>
        /// <param name="tagSize">Tag size</param>
        /// <returns>Tag location</returns>
        public override Point CalcTagLocation(Size tagSize)
        {
            // Tag placement follows the outer circle, the ring's outer boundary.
            return this.OuterCircle.CalcTagLocation(tagSize);
        }

        /// <summary>
        /// <para>Restore the state of ROI to initial state.</para>
        /// </summary>
        private void SetInitialState()
        {
            // Makes the inner circle a hidden smallest-radius circle again and undoes the links
            // made while drawing. The inner maximum widens to the outer maximum, and the outer
            // minimum returns to twice the smallest radius.
            this.InnerCircle.Visible = false;

            this.InnerCircle.Radius = CircleROI.RadiusMinLimit;
            this.InnerCircle.MaximumRadius = this.OuterCircle.MaximumRadius;

            this.OuterCircle.MinimumRadius = CircleROI.RadiusMinLimit * 2;
        }

        /// <summary>
        /// <para>Intelligent light on ROI, which makes region more consistent with the desired, improve the efficiency of the operation.</para>
        /// </summary>
        protected override void UpdateAutoBright()
        {
            // With AutoBright on, both circles brighten together whenever the ring as a whole
            // reports hover, rather than each following its own hover.
            if (this.AutoBright)
            {
                this.ROI_A.PauseRedrawEvent();
                this.ROI_B.PauseRedrawEvent();

                this.ROI_A.Bright = this.ROI_B.Bright = this.HoverInfo.Hover;

                this.ROI_A.ResumeRedrawEvent();
                this.ROI_B.ResumeRedrawEvent();
            }
        }

        /// <summary>
        /// Merges the circles' hover states. The inner circle's line has priority, then any hover
        /// on the outer circle; otherwise there is no hover, with the outer circle's last point and
        /// an empty size.
        /// </summary>
        protected override void HoverTest()
        {
            if (this.InnerCircle.HoverInfo.Type == ROI_Hover.Circle_Line)
            {
                this.HoverInfo = this.InnerCircle.HoverInfo;
            }
            else
            {
                if (this.OuterCircle.HoverInfo.Hover)
                {
                    this.HoverInfo = this.OuterCircle.HoverInfo;
                }
                else
                {
                    this.HoverInfo = new HoverInfo(ROI_Hover.None, false, this.ROI_A.HoverInfo.Point, new SizeF());
                }
            }
        }

        /// <summary>
        /// <para>Gets a cursor that represents the region of interestion.</para>
        /// </summary>
        /// <returns>A cursor if has intersection with other ROI, else null</returns>
        public override Cursor GetCursor()
        {
            // Shows a crosshair until the ring is created. Afterwards the merged hover decides:
            // the move cursor inside, a hand on either circle's line, and the default cursor
            // elsewhere.
            if (!this.Created)
            {
                return Cursors.Cross;
            }

            switch (this.HoverInfo.Type)
            {
                case ROI_Hover.Inside:
                    return Cursors.SizeAll;
                case ROI_Hover.Circle_Line:
                    return Cursors.Hand;
            }

            return Cursors.Default;
        }

        #endregion Internal Use Method
    }
}
