/*
 * Holds a pair of integer offsets, DX and DY, as a mutable value type that is copied on
 * assignment.
 */
namespace ImageLib.Algorithm
{
    public struct RT
    {
        private int _dx;
        private int _dy;

        public int DX
        {
            get { return _dx; }
            set { _dx = value; }
        }
        public int DY
        {
            get { return _dy; }
            set { _dy = value; }
        }

        public RT(int dx, int dy)
        {
            _dx = dx;
            _dy = dy;
        }
    }
}
