/*
 * Holds one match result: a pixel position MatchX and MatchY, an integer Similarity and a double
 * Angle. Each is a plain property with no checks, and the constructor sets each to 0.
 */
namespace ImageLib.Params
{
    public class MatchParam
    {
        private int _matchX;
        public int MatchX
        {
            get { return _matchX; }
            set { _matchX = value; }
        }

        private int _matchY;
        public int MatchY
        {
            get { return _matchY; }
            set { _matchY = value; }
        }

        private int _similarity;
        public int Similarity
        {
            get { return _similarity; }
            set { _similarity = value; }
        }

        private double _angle;
        public double Angle
        {
            get { return _angle; }
            set { _angle = value; }
        }

        public MatchParam()
        {
            _matchX = 0;
            _matchY = 0;
            _similarity = 0;
            _angle = 0;
        }
    }
}
