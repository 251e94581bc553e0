/*
 * Holds one alignment result as a mutable value type: integer X and Y offsets, a float rotation
 * offset and the matched point. Two results compare equal only when all four fields agree, and
 * both the operators and Equals use that same field-by-field test.
 */
using System.Drawing;

namespace ImageLib.Functions.ROI {
    public struct AlignInfo {
        private int _offsetX;
        private int _offsetY;
        private float _offsetR;
        private Point _matchedPoint;

        /// <summary>
        /// The float field is compared with plain ==, so a NaN rotation offset makes a result
        /// unequal even to its own copy, while 0 and -0 count as equal.
        /// </summary>
        public static bool operator ==(AlignInfo left, AlignInfo right) {
            return left._offsetX == right._offsetX 
                && left._offsetY == right._offsetY
                && left._offsetR == right._offsetR
                && left._matchedPoint == right._matchedPoint;
        }

        public static bool operator !=(AlignInfo left, AlignInfo right) {
            return !(left == right);
        }

        public int OffsetX {
            get { return _offsetX; }
            set { _offsetX = value; }
        }

        public int OffsetY {
            get { return _offsetY; }
            set { _offsetY = value; }
        }

        public float OffsetR {
            get { return _offsetR; }
            set { _offsetR = value; }
        }

        public Point MatchedPoint {
            get { return _matchedPoint; }
            set { _matchedPoint = value; }
        }

        public AlignInfo(int offsetX, int offsetY, float offsetR, Point matchedPoint) {
            _offsetX = offsetX;
            _offsetY = offsetY;
            _offsetR = offsetR;
            _matchedPoint = matchedPoint;
        }

        public override bool Equals(object obj) {
            // Null or any argument that is not an AlignInfo gives false; a boxed AlignInfo is
            // unboxed and passed to the operator above.
            if (obj is AlignInfo) {
                AlignInfo info = (AlignInfo)obj;
                return this == info;
            }
            return false;
        }

        public override int GetHashCode() {
            return base.GetHashCode();
        }
    }
}
