/*
 * Holds three mean values of a colour measurement as a mutable value type, equal only when all
 * three doubles match exactly under ==.
 */
namespace ImageLib.Functions.COLOR_SPACE {
    public struct ColorInfo {
        private double _meanA;
        private double _meanB;
        private double _meanC;

        public static bool operator ==(ColorInfo left, ColorInfo right) {
            // No tolerance is applied, so means computed as 0.1 + 0.2 and written as 0.3 compare
            // unequal, and a NaN mean is never equal to anything.
            return left._meanA == right._meanA && left._meanB == right._meanB && left._meanC == right._meanC;
        }

        public static bool operator !=(ColorInfo left, ColorInfo right) {
            return !(left == right);
        }

        public double MeanA {
            get { return _meanA; }
            set { _meanA = value; }
        }

        public double MeanB {
            get { return _meanB; }
            set { _meanB = value; }
        }

        public double MeanC {
            get { return _meanC; }
            set { _meanC = value; }
        }

        public ColorInfo(double meanA, double meanB, double meanC) {
            _meanA = meanA;
            _meanB = meanB;
            _meanC = meanC;
        }

        public override bool Equals(object obj) {
            // Null or any other type yields false; only a boxed ColorInfo reaches the operator.
            if (obj is ColorInfo) {
                ColorInfo info = (ColorInfo)obj;
                return this == info;
            }
            return false;
        }

        public override int GetHashCode() {
            return base.GetHashCode();
        }
    }
}
