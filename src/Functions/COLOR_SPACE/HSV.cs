/*
 * Converts between RGB colours and an integer HSV triple. The byte constructor computes V, S and H
 * with fixed-point arithmetic and a lookup table indexed by V and by the channel spread. ToColor
 * and FromRGB double H before calling ToRGB, which works in degrees 0 to 360, so H is held at half
 * that scale.
 */
using System;
using System.Drawing;

namespace ImageLib.Functions.COLOR_SPACE
{
    public class HSV
    {
        /// <summary>
        /// Looked up at _v and at delta, each at most 255, so the 256 entries cover every index.
        /// </summary>
        public static readonly short[] DivisionTableRGBnHSV = {
			0,     32767, 16384, 10922, 8192,  6553,  5461,  4681,  4096,  3641,  3277,  2979,  2731,  2521,  2341,  2184,
			2048,  1927,  1820,  1725,  1638,  1560,  1489,  1425,  1365,  1311,  1260,  1214,  1170,  1130,  1092,  1057,
			1024,  993,   964,   936,   910,   886,   862,   840,   819,   799,   780,   762,   745,   728,   712,   697,
			683,   669,   655,   642,   630,   618,   607,   596,   585,   575,   565,   555,   546,   537,   529,   520,
			512,   504,   496,   489,   482,   475,   468,   462,   455,   449,   443,   437,   431,   426,   420,   415,
			410,   405,   400,   395,   390,   385,   381,   377,   372,   368,   364,   360,   356,   352,   349,   345,
			341,   338,   334,   331,   328,   324,   321,   318,   315,   312,   309,   306,   303,   301,   298,   295,
			293,   290,   287,   285,   282,   280,   278,   275,   273,   271,   269,   266,   264,   262,   260,   258,
			256,   254,   252,   250,   248,   246,   245,   243,   241,   239,   237,   236,   234,   232,   231,   229,
			228,   226,   224,   223,   221,   220,   218,   217,   216,   214,   213,   211,   210,   209,   207,   206,
			205,   204,   202,   201,   200,   199,   197,   196,   195,   194,   193,   192,   191,   189,   188,   187,
			186,   185,   184,   183,   182,   181,   180,   179,   178,   177,   176,   175,   174,   173,   172,   172,
			171,   170,   169,   168,   167,   166,   165,   165,   164,   163,   162,   161,   161,   160,   159,   158,
			158,   157,   156,   155,   155,   154,   153,   152,   152,   151,   150,   150,   149,   148,   148,   147,
			146,   146,   145,   144,   144,   143,   142,   142,   141,   141,   140,   139,   139,   138,   138,   137,
			137,   136,   135,   135,   134,   134,   133,   133,   132,   132,   131,   131,   130,   130,   129,   128 };

        #region HSV Color space attribute and methods ////////////////////////////////////////////
        private int _h;
        public int H
        {
            get { return _h; }
            set { _h = value; }
        }

        private int _s;
        public int S
        {
            get { return _s; }
            set { _s = value; }
        }

        private int _v;
        public int V
        {
            get { return _v; }
            set { _v = value; }
        }

        #endregion /////////////////////////////////////////////////////////////////////////////// 


        public HSV(int h, int s, int v)
        {
            _h = h;
            _s = s;
            _v = v;
        }

        /// <summary>
        /// Color's R, G and B are bytes, so this binds to the byte overload and converts; the int
        /// overload stores its arguments unchanged.
        /// </summary>
        public HSV(Color rgb)
            : this(rgb.R, rgb.G, rgb.B)
        {
        }

        public HSV(byte r, byte g, byte b)
        {
            _v = (r > g) ? r : g;
            _v = (_v > b) ? _v : b;

            int cmax = _v;
            int cmin = (r < g) ? ((r < b) ? r : b) : ((g < b) ? g : b);

            int delta = cmax - cmin;

            // rmax and gmax are all-ones masks (-1) or 0 that pick a hue formula without branches;
            // when r ties for the maximum, its branch wins.
            var rmax = (_v == r) ? -1 : 0;
            var gmax = (_v == g) ? -1 : 0;

            _s = delta * DivisionTableRGBnHSV[_v] * 255 >> 15;
            // Selects g - b if r is the maximum, else b - r + 2 * delta if g is, else r - g + 4 *
            // delta; for (200, 100, 50) delta is 150 and the result is 100 - 50 = 50.
            _h = ((rmax) & (g - b)) | ((~rmax) & ((gmax) & (b - r + (delta << 1)) | ((~gmax) & (r - g + (delta << 2)))));
            // Multiplying by the table entry and by 30, then adding 16384 before the shift by 15,
            // rounds to nearest; a negative result from the r branch is lifted by 180, one full
            // turn at half-degree scale.
            _h = ((((_h * DivisionTableRGBnHSV[delta] * 15) << 1) + 16384) >> 15) + ((_h < 0) ? 180 : 0);
        }

        public Color ToColor()
        {
            return ToRGB(_h * 2, _s, _v);
        }

        public static Color FromRGB(HSV hsv)
        {
            return ToRGB(hsv.H * 2, hsv.S, hsv.V);
        }

        public static Color ToRGB(int h, int s, int v)
        {
            // Without this, h 360 would give hi 0 with f 6 instead of a value below 1.
            if (h == 360) h = 0;
            // hi is the 60-degree sector and f the position within it; a negative h gives a
            // negative hi that matches no case, so the default Color is returned.
            int hi = (int)(Math.Floor((double)h / 60) % 6);
            float f = (float)h / 60 - hi;
            int p = (int)(v * (1 - (s / 255.0f)));
            int q = (int)(v * (1 - f * (s / 255.0f)));
            int t = (int)(v * (1 - (1 - f) * (s / 255.0f)));
            Color rgb = new Color();
            switch (hi)
            {
                case 0:
                    // Example: h 0, s 255, v 255 gives p 0 and t 0, so red (255, 0, 0).
                    rgb = Color.FromArgb(v, t, p);
                    break;
                case 1:
                    rgb = Color.FromArgb(q, v, p);
                    break;
                case 2:
                    rgb = Color.FromArgb(p, v, t);
                    break;
                case 3:
                    rgb = Color.FromArgb(p, q, v);
                    break;
                case 4:
                    rgb = Color.FromArgb(t, p, v);
                    break;
                case 5:
                    rgb = Color.FromArgb(v, p, q);
                    break;
            }
            return rgb;
        }

        public override string ToString()
        {
            return string.Format("HSV [H={0}, S={1}, V={2}]", _h, _s, _v);
        }
    }
}
