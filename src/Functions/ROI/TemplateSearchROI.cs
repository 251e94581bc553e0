/*
 * Pairs two rectangle ROIs into one editable template-and-search region, keeping the template in
 * the base's ROI_A and the search area in ROI_B. Alignment, visibility and the tag position follow
 * the template. The search rectangle is drawn only once the template exists, and it is hidden
 * while it spans the whole image. Mouse moves go to the template alone until it is created. After
 * that, a left-button drag goes to whichever ROI the template's hover state selects, and other
 * moves reach both with redraws held.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace ImageLib.Functions.ROI
{
    public class TemplateSearchROI : DoubleROI
    {
        /// <summary>
        /// True while the search rectangle covers the whole image and stays hidden; set by the
        /// template-only constructor, the WholeSearchROI setter and Clone.
        /// </summary>
        private bool _wholeSearchROI;

        private RectangleROI Template
        {
            get { return ROI_A as RectangleROI; }
            // Setting either property also sets the caption text that ROI shows.
            set { ROI_A = value; ROI_A.CaptionText = "Templete"; }
        }

        private RectangleROI Search
        {
            get { return ROI_B as RectangleROI; }
            set { ROI_B = value; ROI_B.CaptionText = "Search"; }
        }

        public override ROI_TYPE Type
        {
            get { return ROI_TYPE.TEMPLATE_SEARCH; }
        }

        /// <summary>
        /// Alignment is stored only on the template; the search ROI is not updated here.
        /// </summary>
        public override AlignInfo AlignInfo
        {
            get
            {
                return Template.AlignInfo;
            }
            set
            {
                if (Template.AlignInfo != value)
                {
                    Template.AlignInfo = value;
                }
            }
        }

        public override bool Visible
        {
            get
            {
                return Template.Visible;
            }
            set
            {
                if (Template.Visible != value)
                {
                    // Redraw is paused so that the template and the search change visibility in a
                    // single redraw; the search stays hidden while it is whole-image.
                    Template.PauseRedrawEvent();
                    Template.Visible = value;

                    if (!_wholeSearchROI)
                        Search.Visible = value;

                    Template.ResumeRedrawEvent();
                }
            }
        }

        /// <summary>
        /// 서치ROI가 이미지 전체로 설정된 ROI의 경우 True
        /// </summary>
        public bool WholeSearchROI
        {
            get { return _wholeSearchROI; }
            set
            {
                if (_wholeSearchROI != value)
                {
                    _wholeSearchROI = value;

                    // Turning the flag on replaces the search ROI with one covering the image,
                    // with corners at Right − 1 and Bottom − 1 so they sit on the last pixel.
                    // Example: a 752 × 480 image gives corners (0, 0) and (751, 479).
                    if (_wholeSearchROI)
                    {
                        Rectangle imageRec = Search.ImageRectangle;
                        Search = new RectangleROI(imageRec, 0, true, new PointF[] {
                            new PointF(imageRec.Left, imageRec.Top)
                            , new PointF(imageRec.Right - 1, imageRec.Top)
                            , new PointF(imageRec.Right - 1, imageRec.Bottom - 1)
                            , new PointF(imageRec.Left, imageRec.Bottom - 1) });
                        // The new ROI takes this composite's scale and mode, and shows its caption
                        // only in edit mode, so it matches the template once it is shown again.
                        Search.Scale = Scale;
                        Search.Mode = Mode;
                        Search.CaptionVisible = Mode == ROI_Mode.Edit;

                        Search.Visible = false;
                    }
                    else
                    {
                        // Turning the flag off only shows the current search ROI, which still
                        // covers the whole image until it is edited.
                        Search.Visible = true;
                    }
                }
            }
        }

        #region 생성자

        public TemplateSearchROI(int imageWidth, int imageHeight)
            : this(new Rectangle(0, 0, imageWidth, imageHeight))
        { }

        public TemplateSearchROI(Rectangle imageRectangle)
            : this(imageRectangle, null, null)
        { }

        public TemplateSearchROI(int imageWidth, int imageHeight, RectangleROI template)
            : this(new Rectangle(0, 0, imageWidth, imageHeight), template)
        { }

        /// <summary>
        /// With only a template given, a search ROI spanning the image is built, and the composite
        /// starts in whole-image mode with the search hidden.
        /// </summary>
        public TemplateSearchROI(Rectangle imageRectangle, RectangleROI template)
            : this(imageRectangle, template, new RectangleROI(imageRectangle, true, imageRectangle))
        {
            _wholeSearchROI = true;
            Search.Visible = false;
        }

        public TemplateSearchROI(int imageWidth, int imageHeight, RectangleROI template, RectangleROI search)
            : this(new Rectangle(0, 0, imageWidth, imageHeight), template, search)
        { }

        public TemplateSearchROI(Rectangle imageRectangle, RectangleROI template, RectangleROI search)
        {
            // Images narrower or shorter than 5 pixels return before either ROI is assigned.
            if (imageRectangle.Width < 5 || imageRectangle.Height < 5)
                return;

            // The given ROIs are kept only when both exist, both belong to this image rectangle
            // and both agree on Created. Otherwise two new rectangles replace them, and any
            // template passed in is dropped.
            if (search != null && template != null
                    && imageRectangle == search.ImageRectangle && imageRectangle == template.ImageRectangle
                    && search.Created == template.Created)
            {
                Search = search;
                Template = template;
            }
            else
            {
                Search = new RectangleROI(imageRectangle, 0, true, null);
                Template = new RectangleROI(imageRectangle, 0, true, null);
            }
        }

        /// <summary>
        /// Used by Clone; the inherited state is passed to the base copy constructor, and only the
        /// whole-image flag is copied here.
        /// </summary>
        private TemplateSearchROI(TemplateSearchROI templateSearchROI)
            : base(templateSearchROI)
        {
            _wholeSearchROI = templateSearchROI._wholeSearchROI;
        }

        public override object Clone()
        {
            return new TemplateSearchROI(this);
        }

        #endregion

        public override void Draw(Graphics graphics, bool passFail)
        {
            // The search is drawn before the template so the template lies on top, and only once
            // the template exists. The pass flag is forced true while this composite is not
            // Created.
            if (Template.Created)
                Search.Draw(graphics, passFail || !Created);

            Template.Draw(graphics, passFail || !Created);
        }

        public override void MouseMove(MouseButtons mouseButton, Point mouseLocation)
        {

            if (mouseButton == MouseButtons.Left)
            {
                // While the template is not yet created or the pointer is over it, a left-button
                // drag edits the template; otherwise it edits the search area.
                if (!Template.Created || Template.HoverInfo.Hover)
                    Template.MouseMove(mouseButton, mouseLocation);
                else
                    Search.MouseMove(mouseButton, mouseLocation);
            }
            else
            {
                if (!Template.Created)
                {
                    Template.MouseMove(mouseButton, mouseLocation);
                }
                else
                {
                    // Both ROIs receive the move with redraws paused, and HoverTest runs only
                    // after both have updated, before redraws resume.
                    Template.PauseRedrawEvent();
                    Search.PauseRedrawEvent();

                    Template.MouseMove(mouseButton, mouseLocation);
                    Search.MouseMove(mouseButton, mouseLocation);

                    HoverTest();

                    Template.ResumeRedrawEvent();
                    Search.ResumeRedrawEvent();
                }
            }
        }

        /// <summary>
        /// The tag is placed by the template alone, whatever the search area's position.
        /// </summary>
        public override Point CalcTagLocation(Size tagSize)
        {
            return Template.CalcTagLocation(tagSize);
        }
    }
}
