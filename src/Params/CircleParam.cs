/*
 * Mutable holder for a circle result: an integer center, a radius and an inlier count, all
 * starting at zero and set freely through the properties.
 */
namespace ImageLib.Params
{
    public class CircleParam
    {
        private int _centerX;
        private int _centerY;
        private int _radius;
        /// <summary>
        /// Inliers is a plain count; nothing here ties it to the radius or center.
        /// </summary>
        private int _inliers;

        public int CenterX
        {
            get { return _centerX; }
            set { _centerX = value; }
        }

        public int CenterY
        {
            get { return _centerY; }
            set { _centerY = value; }
        }

        public int Radius
        {
            get { return _radius; }
            set { _radius = value; }
        }

        public int Inliers
        {
            get { return _inliers; }
            set { _inliers = value; }
        }

        public CircleParam()
        {
            _centerX = 0;
            _centerY = 0;
            _radius = 0;
            _inliers = 0;
        }
    }
}
