/*
 * Checks the static helpers of Functions on small frames whose every pixel is known. It covers
 * grey, Bayer and HSV conversion of one colour, and packing a bitmap into byte buffers with and
 * without row padding and back. It also covers pixel equality and copying, stretching, saving from
 * a pointer, centring into a square buffer, byte-pattern search and region bounds checks. A second
 * test repeats the Bayer conversion over many odd frame sizes.
 */
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using Xunit;
using F = ImageLib.Functions.Functions;

namespace ImageLib.Tests
{
    public class FunctionsTests
    {
        [Fact]
        public void ConversionsBuffersAndSearches()
        {
            // J35: colour conversions of one known colour.
            Bitmap grey = F.RGBToGRAY(Images.Rgb(Color.FromArgb(200, 100, 50), 8, 6));
            Assert.Equal(124, grey.GetPixel(3, 3).R); // 0.299*200 + 0.587*100 + 0.114*50
            Assert.Equal(Color.FromArgb(124, 124, 124), F.GrayToRGB(grey).GetPixel(3, 3));
            Bitmap bayer = F.RGBToBayer(Images.Rgb(Color.FromArgb(200, 100, 50), 8, 6));
            Assert.Equal(Color.FromArgb(200, 100, 50), F.BayerToRGB(bayer).GetPixel(3, 3));
            // RGBToHSV writes hue / 2, saturation and value into the B, G and R bytes.
            Assert.Equal(Color.FromArgb(255, 254, 0), F.RGBToHSV(Images.Rgb(Color.Red, 4, 4)).GetPixel(1, 1));
            // Blue's 240 degrees reads 120 in B, and saturation again comes out as 254, not 255.
            Assert.Equal(Color.FromArgb(255, 254, 120), F.RGBToHSV(Images.Rgb(Color.Blue, 4, 4)).GetPixel(1, 1));

            // Byte buffers of a 5x3 frame (stride 8) with 99 at (1, 1).
            var frame = Images.Grey(7, 5, 3);
            Images.Fill(frame, new Rectangle(1, 1, 1, 1), 99);
            byte[] packed = F.BitmapToBytes(frame);
            byte[] strided = F.BitmapToBytesStride(frame);
            Assert.Equal(15, packed.Length);
            Assert.Equal(99, packed[6]);
            Assert.Equal(24, strided.Length);
            Assert.Equal(99, strided[9]);
            // Both buffers, with the stride given for the padded one, must rebuild a frame equal
            // to the source.
            Assert.True(F.Equal(F.BytesToBitmap(packed, 5, 3), frame));
            Assert.True(F.Equal(F.BytesToBitmap(strided, 5, 3, 8), frame));
            Bitmap copy = F.CopyBitmap(frame);
            Assert.True(F.Equal(copy, frame));
            Images.Fill(copy, new Rectangle(4, 2, 1, 1), 1);
            Assert.False(F.Equal(copy, frame));
            // Frames of different sizes compare unequal.
            Assert.False(F.Equal(frame, Images.Grey(7, 8, 4)));
            Bitmap red = Images.Rgb(Color.Red, 4, 2), blueEnd = Images.Rgb(Color.Red, 4, 2);
            blueEnd.SetPixel(3, 1, Color.Blue);
            // The two frames differ only in their last pixel, so Equal must compare up to the very
            // end.
            Assert.False(F.Equal(red, blueEnd));
            Bitmap stretched = F.Stretch8bppImage(Images.Grey(5, 5, 3), 10, 6);
            Assert.Equal(new Size(10, 6), stretched.Size);
            // Doubling 5x3 to 10x6 keeps the level 5 at (5, 3).
            Assert.Equal(5, stretched.GetPixel(5, 3).R);
            // The temporary file is read back and then deleted.
            string path = Path.Combine(Path.GetTempPath(), "FunctionsTests_SaveImage.bmp");
            unsafe
            {
                fixed (byte* pStrided = strided)
                    F.SaveImage(pStrided, 5, 3, 8, path);
            }
            using (var saved = new Bitmap(path))
                Assert.Equal(99, saved.GetPixel(1, 1).R);
            File.Delete(path);

            // A 4x8 frame centred in an 8x8 square buffer.
            byte[] square = F.RealTemplateImage(Images.Grey(5, 4, 8));
            // (8 - 4) / 2 = 2 zero columns lie on each side of the first row.
            Assert.Equal(new byte[] { 0, 0, 5, 5, 5, 5, 0, 0 }, square.Take(8));

            var buffer = new byte[] { 1, 2, 3, 4, 5, 3, 4 };
            var key = new byte[] { 3, 4 };
            // The key 3, 4 occurs at indices 2 and 5; a search from index 3 skips the first.
            Assert.Equal(2, F.KeyIndexOf(buffer, key));
            Assert.Equal(5, F.KeyIndexOf(buffer, key, 3));
            // Every overload that starts at index 3 must find the second match at 5.
            Assert.Equal(5, F.KeyIndexOf(buffer, 3, 7, key));
            Assert.Equal(5, F.KeyIndexOf(buffer, 3, 4, key, 0, 2));
            // With no match the result is -1.
            Assert.Equal(-1, F.KeyIndexOf(new byte[] { 1, 2, 3 }, key));

            // The full 752x480 region at the origin passes, and the same size shifted one pixel
            // right fails.
            Assert.True(F.checkROIPosition(new Rectangle(0, 0, 752, 480)));
            Assert.False(F.checkROIPosition(new RectangleF(1, 0, 752, 480)));
            // A region starting at x = -1 fails against a 10x10 bound.
            Assert.False(F.checkROIPosition(new RectangleF(0, 0, 10, 10), new RectangleF(-1, 0, 5, 5)));
        }

        [Fact]
        public void BayerOfOddSizedFramesStaysInItsBuffer()
        {
            // An odd height once wrote one row past the Bayer bitmap (heap corruption).
            for (int i = 0; i < 300; i++)
            {
                // i % 7 and i % 5 give widths 5 to 17 and heights 3 to 11, all odd, in 35
                // combinations.
                using (var rgb = Images.Rgb(Color.FromArgb(200, 100, 50), 5 + 2 * (i % 7), 3 + 2 * (i % 5)))
                using (var bayer = F.RGBToBayer(rgb))
                    Assert.Equal(100, bayer.GetPixel(0, 0).R);
            }
        }
    }
}
