/*
 * Describes how a region of interest is drawn: a colour style plus a zoom scale. The scale's
 * inverse and half are recomputed whenever the scale is set, by the setter or the constructor, so
 * readers never recompute them. Equality compares only style and scale, since the other two values
 * follow from the scale.
 */
namespace ImageLib.Functions.ROI
{
    public enum DrawingMode
    {
        BlueBlackWhite=3,
        WhiteRed=4,
        WhiteRedThin=5
    }

    public struct DrawInfo
    {
        private DrawingMode _drawMode;
        public DrawingMode Mode
        {
            get { return _drawMode; }
            set { _drawMode = value; }
        }

        private float _scale;
        private float _scaleInverse;
        private float _scaleHalf;
        public float Scale
        {
            get { return _scale; }
            // Setting 4 stores an inverse of 0.25 and a half of 2. A scale of 0 gives an infinite
            // inverse, because float division does not throw.
            set
            {
                _scale = value;
                _scaleInverse = 1/_scale;
                _scaleHalf = _scale*0.5f;
            }
        }
        public float ScaleInverse
        {
            get { return _scaleInverse; }
        }
        public float ScaleHalf
        {
            get { return _scaleHalf; }
        }

        public static bool operator ==(DrawInfo left, DrawInfo right)
        {
            return left._drawMode == right._drawMode && left._scale == right._scale;
        }

        public static bool operator !=(DrawInfo left, DrawInfo right)
        {
            return !(left == right);
        }

        public DrawInfo(DrawingMode mode, float scale)
        {
            _drawMode = mode;
            _scale = scale;
            _scaleInverse = 1/_scale;
            _scaleHalf = _scale*0.5f;
        }

        public override bool Equals(object obj)
        {
            if (obj is DrawInfo)
            {
                var other = (DrawInfo) obj;
                return this == other;
            }
            return false;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
