using System.Drawing;

namespace ImageLib.Functions.ROI
{
    /// <summary>
    /// Two areal regions: A, a rectangle where the colour steps read the target colour, and B,
    /// which they measure. Both start as rectangles; B can become a rectangle, circle or polygon.
    /// </summary>
    public class DoubleArealROI : DoubleROI
    {
        public override ROI_TYPE Type
        {
            get { return ROI_TYPE.DOUBLE_AREAL; }
        }

        public DoubleArealROI(int imageWidth, int imageHeight)
        {
            Rectangle imageRectangle = new Rectangle(0, 0, imageWidth, imageHeight);

            ROI_A = new RectangleROI(imageRectangle);
            ROI_B = new RectangleROI(imageRectangle);
        }

        private DoubleArealROI(DoubleArealROI doubleArealROI)
            : base(doubleArealROI)
        {
        }

        public override object Clone()
        {
            return new DoubleArealROI(this);
        }

        public void TypeConvertROI_B(ROI_TYPE destType)
        {
            ITypeConvertableArealROI convertedROI = ((ITypeConvertableArealROI)ROI_B).TypeConvertTo(destType);
            // The setter gives a new region its ID, caption and events.
            if (convertedROI != ROI_B)
                ROI_B = (SingleROI)convertedROI;
        }
    }
}
