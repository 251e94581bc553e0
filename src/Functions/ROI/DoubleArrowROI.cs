/*
 * Pairs two arrow ROIs in the base class's ROI_A and ROI_B slots and exposes them through private
 * typed wrappers and public angle properties. Every public constructor forwards to the one that
 * takes a rectangle and two arrows. That constructor either adopts the given pair by reference or
 * creates two fresh arrows. Clone goes through a private copy constructor that leaves all copying
 * to the base class.
 */
using System.Drawing;

namespace ImageLib.Functions.ROI
{
    public class DoubleArrowROI : DoubleROI
    {
        /// <summary>
        /// The as cast yields null when the slot holds something other than an ArrowROI, and
        /// ArrowAngleD_A would then throw on dereference.
        /// </summary>
        private ArrowROI Arrow_A
        {
            get
            {
                return ROI_A as ArrowROI;
            }
            set
            {
                ROI_A = value;
            }
        }

        private ArrowROI Arrow_B
        {
            get
            {
                return ROI_B as ArrowROI;
            }
            set
            {
                ROI_B = value;
            }
        }

        public override ROI_TYPE Type
        {
            get { return ROI_TYPE.DOUBLE_ARROW; }
        }

        public float ArrowAngleD_A
        {
            get
            {
                return Arrow_A.AngleD;
            }
        }

        public float ArrowAngleD_B
        {
            get
            {
                return Arrow_B.AngleD;
            }
        }

        public DoubleArrowROI(int imageWidth, int imageHeight)
            : this(new Rectangle(0, 0, imageWidth, imageHeight), null, null)
        {
        }

        public DoubleArrowROI(int imageWidth, int imageHeight, ArrowROI arrow_A, ArrowROI arrow_B)
            : this(new Rectangle(0, 0, imageWidth, imageHeight), arrow_A, arrow_B)
        {
        }

        public DoubleArrowROI(Rectangle imageRectangle)
            : this(imageRectangle, null, null)
        {
        }

        public DoubleArrowROI(Rectangle imageRectangle, ArrowROI arrow_A, ArrowROI arrow_B)
        {
            // Below 5 pixels in either dimension the constructor returns before either arrow slot
            // is assigned.
            if (imageRectangle.Width < 5 || imageRectangle.Height < 5)
                return;

            //// arrow_A와 arrow_B 둘다 not null이고, 이미지의 크기가 서로 같고, 그룹화된 상태라면 ?ROI의 참조를 생성자의 인자로 넘겨 받는다.
            if (arrow_A != null && arrow_B != null && imageRectangle == arrow_A.ImageRectangle && imageRectangle == arrow_B.ImageRectangle && arrow_A.Created == arrow_B.Created)
            {
                // The given arrows are shared by reference, not copied. Any mismatch discards
                // both: either arrow null, a different image rectangle, or differing Created
                // flags. For example, if A is created and B is not, both are replaced by new
                // arrows.
                this.Arrow_A = arrow_A;
                this.Arrow_B = arrow_B;
            }
            else
            {
                this.Arrow_A = new ArrowROI(imageRectangle);
                this.Arrow_B = new ArrowROI(imageRectangle);
            }
        }

        /// <summary>
        /// This class adds no fields of its own, so the base copy constructor carries the whole
        /// state.
        /// </summary>
        private DoubleArrowROI(DoubleArrowROI doubleArrowROI)
            : base(doubleArrowROI)
        {
        }

        public override object Clone()
        {
            return new DoubleArrowROI(this);
        }
    }
}
