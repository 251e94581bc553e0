/*
 * Holds a HoughParam and a line centre point, both created once and exposed only through read-only
 * properties; nothing here changes the centre after construction.
 */
using ImageLib.Params;
using ImageLib.Functions.ROI;
using System.Drawing;
using ImageLib.EnumType;

namespace ImageLib.Algorithm
{
    public class MeasurementAngle
    {
        private HoughParam _hough = new HoughParam();
        private PointF _fptLineCenter = new PointF();

        public PointF Center
        {
            get { return _fptLineCenter; }
        }

        public HoughParam Hough
        {
            get { return _hough; }
        }
    }
}
