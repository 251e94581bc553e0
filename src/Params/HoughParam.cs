/*
 * Mutable holder for one Hough line result: an integer distance Rho, an angle Theta and its vote
 * count, all zero at construction.
 */
namespace ImageLib.Params
{
    public class HoughParam
    {
        private int _rho;
        private int _votes;
        private double _theta;

        public int Rho
        {
            get { return _rho; }
            set { _rho = value; }
        }

        public double Theta
        {
            get { return _theta; }
            set { _theta = value; }
        }

        public int Votes
        {
            get { return _votes; }
            set { _votes = value; }
        }

        public HoughParam()
        {
            _rho = 0;
            _theta = 0;
            _votes = 0;
        }

        /// <summary>
        /// Returns a new instance with all three fields copied. The class does not implement
        /// ICloneable, so this is called on the concrete type.
        /// </summary>
        public object Clone()
        {
            HoughParam hough = new HoughParam();
            hough._rho = this._rho;
            hough._theta = this._theta;
            hough._votes = this._votes;

            return hough;
        }
    }
}
