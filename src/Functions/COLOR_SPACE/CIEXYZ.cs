/*
 * Converts colours between 8-bit sRGB and CIE XYZ. Parse undoes the sRGB gamma of each channel
 * with Linear and multiplies by the sRGB-to-XYZ matrix. ToColor applies the inverse matrix, then
 * re-encodes and clamps each channel with ToByte. The struct holds only the three doubles, and no
 * step keeps any other state.
 */
using System;
using System.Drawing;

namespace ImageLib.Functions.COLOR_SPACE
{
    /// <summary>
    /// CIE 1931 XYZ colour of an sRGB colour under the D65 white point, scaled so that white has Y = 1
    /// (the white point CIELAB uses).
    /// </summary>
    public struct CIEXYZ
    {
        private double _X;
        private double _Y;
        private double _Z;

        #region Property

        public double X
        {
            get { return _X; }
            set { _X = value; }
        }

        public double Y
        {
            get { return _Y; }
            set { _Y = value; }
        }

        public double Z
        {
            get { return _Z; }
            set { _Z = value; }
        }
        #endregion

        #region Constructor
        public CIEXYZ(double x, double y, double z)
        {
            _X = x;
            _Y = y;
            _Z = z;
        }
        #endregion

        #region Convert

        /// <summary>
        /// CIEXYZ를 sRGB 색으로 변환한다.
        /// </summary>
        public Color ToColor()
        {
            // These rows are the inverse of the matrix in Parse. XYZ values outside the sRGB gamut
            // give channels below 0 or above 1, and ToByte clips them.
            double r = 3.2404542 * _X - 1.5371385 * _Y - 0.4985314 * _Z;
            double g = -0.9692660 * _X + 1.8760108 * _Y + 0.0415560 * _Z;
            double b = 0.0556434 * _X - 0.2040259 * _Y + 1.0572252 * _Z;

            return Color.FromArgb(ToByte(r), ToByte(g), ToByte(b));
        }

        public static CIEXYZ Parse(Color color)
        {
            return CIEXYZ.Parse(color.R, color.G, color.B);
        }

        /// <summary>
        /// sRGB를 CIEXYZ로 변환한다.
        /// </summary>
        public static CIEXYZ Parse(byte r, byte g, byte b)
        {
            double R = Linear(r);
            double G = Linear(g);
            double B = Linear(b);

            // The rows give X, Y and Z. The Y row sums to 1.0000001, so white (255, 255, 255) has
            // Y of about 1, and black gives all zeros.
            return new CIEXYZ(
                0.4124564 * R + 0.3575761 * G + 0.1804375 * B,
                0.2126729 * R + 0.7151522 * G + 0.0721750 * B,
                0.0193339 * R + 0.1191920 * G + 0.9503041 * B);
        }

        private static double Linear(byte value)
        {
            double c = value / 255.0d;
            // Below the 0.04045 knee the curve is linear. For example, 255 gives c = 1, and
            // Math.Pow(1, 2.4) = 1.
            return c <= 0.04045 ? c / 12.92 : Math.Pow((c + 0.055) / 1.055, 2.4);
        }

        private static int ToByte(double linear)
        {
            double c = linear <= 0.0031308 ? 12.92 * linear : 1.055 * Math.Pow(linear, 1.0d / 2.4) - 0.055;
            // Clamping comes after the gamma step. A negative linear value goes through the 12.92
            // branch and ends as 0, and anything encoding above 1 ends as 255.
            return (int)Math.Round(Math.Max(0, Math.Min(1, c)) * 255);
        }
        #endregion

        public override string ToString()
        {
            // The "F" format uses the current culture's default number of decimals.
            return string.Format("CIEXYZ [X={0}, Y={1}, Z={2}]", _X.ToString("F"), _Y.ToString("F"), _Z.ToString("F"));
        }
    }
}
