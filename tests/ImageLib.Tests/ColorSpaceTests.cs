/*
 * Checks the colour-space types against fixed values. CIELAB built from sRGB bytes must match the
 * given L*, a*, b* to two decimals and must convert back to the same Color, both directly and
 * through CIEXYZ. HSV keeps its hue halved in a byte and converts back to RGB, and ColorInfo
 * compares by value.
 */
using System.Drawing;
using ImageLib.Functions.COLOR_SPACE;
using Xunit;

namespace ImageLib.Tests
{
    public class ColorSpaceTests
    {
        [Theory]
        [InlineData(255, 255, 255, 100.00, 0.00, 0.00)]
        [InlineData(255, 0, 0, 53.24, 80.09, 67.20)]
        [InlineData(128, 128, 128, 53.59, 0.00, 0.00)]
        public void CIELabOfSRGBUnderD65AndBack(int r, int g, int b, double l, double a, double bStar)
        {
            // J34: the published L*a*b* of sRGB white, red and grey 128, through CIEXYZ and back.
            var lab = new CIELAB((byte)r, (byte)g, (byte)b);
            Assert.Equal(l, lab.L, 2);
            Assert.Equal(a, lab.a, 2);
            Assert.Equal(bStar, lab.b, 2);
            // Rebuilding from the stored doubles must land on the exact input bytes.
            Assert.Equal(Color.FromArgb(r, g, b), new CIELAB(lab.L, lab.a, lab.b).ToColor());
            Assert.Equal(Color.FromArgb(r, g, b), new CIELAB(CIEXYZ.Parse(Color.FromArgb(r, g, b))).ToColor());
        }

        [Fact]
        public void HSVHueHalvedToAByteAndBackToRGB()
        {
            // J34: hue is stored 0..180 (degrees / 2), as Functions.RGBToHSV writes it into a byte.
            var lime = new HSV(Color.Lime);
            var blue = new HSV(Color.Blue);
            Assert.Equal(new[] { 60, 254, 255 }, new[] { lime.H, lime.S, lime.V });
            Assert.Equal(120, blue.H);
            Assert.Equal(Color.FromArgb(0, 255, 0), lime.ToColor());
            Assert.Equal(Color.FromArgb(0, 0, 255), HSV.FromRGB(blue));
            // ToRGB takes hue in whole degrees (240 for blue), while the H field of the same
            // colour reads 120.
            Assert.Equal(Color.FromArgb(0, 0, 255), HSV.ToRGB(240, 255, 255));

            Assert.True(new ColorInfo(1, 2, 3) == new ColorInfo(1, 2, 3));
            Assert.NotEqual(new ColorInfo(1, 2, 3), new ColorInfo(1, 2, 4));
        }
    }
}
