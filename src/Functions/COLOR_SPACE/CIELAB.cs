/*
 * Stores a color as L*, a*, b* values and converts it to and from CIEXYZ, RGB bytes and
 * System.Drawing.Color. Every RGB route passes through CIEXYZ: Parse goes RGB to XYZ to Lab, and
 * ToColor goes Lab to XYZ to RGB. The three constructors that take other color forms delegate to
 * the matching Parse and copy its fields.
 */
using System;
using System.Drawing;

namespace ImageLib.Functions.COLOR_SPACE
{
    public struct CIELAB
    {
        /// <summary>
        /// Reference white that X, Y and Z are divided by before the cube-root step and multiplied
        /// back in ToCIEXYZ, so a color equal to it maps to L* 100, a* 0, b* 0.
        /// </summary>
        private const double _Xn = 0.950456;
        private const double _Yn = 1.000;
        private const double _Zn = 1.088754;

        private double _L;
        private double _a;
        private double _b;

        #region Property

        public double L
        {
            get { return _L; }
            set { _L = value; }
        }

        public double a
        {
            get { return _a; }
            set { _a = value; }
        }

        public double b
        {
            get { return _b; }
            set { _b = value; }
        }
        #endregion

        #region Constructor
        public CIELAB(double l, double a, double b)
        {
            _L = l;
            _a = a;
            _b = b;
        }

        public CIELAB(byte r, byte g, byte b)
        {
            var convert = CIELAB.Parse(r, g, b);
            _L = convert.L;
            _a = convert.a;
            _b = convert.b;
        }

        public CIELAB(System.Drawing.Color rgb)
        {
            var convert = CIELAB.Parse(rgb);
            _L = convert.L;
            _a = convert.a;
            _b = convert.b;
        }

        public CIELAB(CIEXYZ xyz)
        {
            var convert = CIELAB.Parse(xyz);
            _L = convert.L;
            _a = convert.a;
            _b = convert.b;
        }
        #endregion

        #region Convert

        /// <summary>
        /// CIELAB를 CIEXYZ를 거쳐 RGB 색으로 변환한다.
        /// </summary>
		public System.Drawing.Color ToColor()
        {
            return ToCIEXYZ().ToColor();
        }

		public CIEXYZ ToCIEXYZ()
		{
			// Threshold on the cube-root value where the curve switches to its linear segment; it
			// matches Fxyz's 0.008856 cutoff on the ratio side.
			const double t0 = 6.0d / 29.0d;

			// Inverts L = 116·f(Y) − 16; for example, L 50 gives (50+16)/116 ≈ 0.569, which is
			// above t0, so Y ≈ 0.569³ ≈ 0.184.
			double var_Y = (this._L + 16.0d) / 116.0d;
			double var_X = var_Y + this._a / 500.0d;
			double var_Z = var_Y - this._b / 200.0d;

            // Values at or below t0 use the linear inverse instead of the cube, so very dark or
            // strongly negative a/b inputs can give small or negative X or Z.
            double X = CIELAB._Xn * (var_X > t0 ? Math.Pow(var_X, 3) : (var_X - 16.0d / 116.0d) * 3.0d * Math.Pow(t0, 2.0d));
            double Y = CIELAB._Yn * (var_Y > t0 ? Math.Pow(var_Y, 3) : (var_Y - 16.0d / 116.0d) * 3.0d * Math.Pow(t0, 2.0d));
            double Z = CIELAB._Zn * (var_Z > t0 ? Math.Pow(var_Z, 3) : (var_Z - 16.0d / 116.0d) * 3.0d * Math.Pow(t0, 2.0d));

			return new CIEXYZ(X, Y, Z);
		}

        public static CIELAB Parse(CIEXYZ xyz)
        {
            // With Y equal to the reference white, Fxyz gives 1 and L = 116 − 16 = 100.
            double L = 116d * CIELAB.Fxyz(xyz.Y / _Yn) - 16d;
            double a = 500d * (CIELAB.Fxyz(xyz.X / _Xn) - CIELAB.Fxyz(xyz.Y / _Yn));
            double b = 200d * (CIELAB.Fxyz(xyz.Y / _Yn) - CIELAB.Fxyz(xyz.Z / _Zn));

			return new CIELAB(L, a, b);
        }

        /// <summary>
        /// Cube root of the ratio above the 0.008856 cutoff; below it, the linear segment 7.787·t +
        /// 16/116 avoids the infinite slope of the cube root near zero.
        /// </summary>
        private static double Fxyz(double t)
        {
            double d;
            if (t > 0.008856)
            {
                d = Math.Pow(t, 1.0d / 3.0d);
            }
            else
            {
                d = 7.787 * t + (16.0d / 116.0d);
            }
            return d;
        }

        public static CIELAB Parse(System.Drawing.Color color)
        {
            var cieXYZ = CIEXYZ.Parse(color);
            return CIELAB.Parse(cieXYZ);
        }

        /// <summary>
        /// RGB를 CIE LAB로 변환한다. 
        /// </summary>
        public static CIELAB Parse(byte r, byte g, byte b)
        {
            var cieXYZ = CIEXYZ.Parse(r, g, b);
            return CIELAB.Parse(cieXYZ);
        }
        #endregion

        public override string ToString()
        {
            return string.Format("CIELab [L*={0}, a*={1}, b*={2}]",
                this._L.ToString("F"),
                this._a.ToString("F"),
                this._b.ToString("F"));
        }
    }
}
