/*
 * Runs one test through binarisation, erosion, thinning and region filling on small synthetic
 * greyscale frames, checking pixel and object counts. The byte buffers are W x H with a row stride
 * equal to W. The pointer overloads run inside fixed blocks, so the arrays stay pinned while the
 * pointers are in use.
 */
using System.Drawing;
using System.Linq;
using ImageLib.Algorithm;
using ImageLib.EnumType;
using Xunit;

namespace ImageLib.Tests
{
    public class BinaryTests
    {
        /// <summary>
        /// This is the frame size for most buffers here: 1200 pixels with a stride of 40.
        /// </summary>
        private const int W = 40, H = 30;

        [Fact]
        public void BinarisingErodingThinningAndFillingASquare()
        {
            // J31: a 10x10 square of 200 at (10, 5) on 30.
            byte[] grey = Images.Buffer(W, H, (x, y) => (byte)(x >= 10 && x < 20 && y >= 5 && y < 15 ? 200 : 30));
            var binary = new byte[W * H];
            var otsuBinary = new byte[W * H];
            var eroded = new byte[W * H];
            var threshold = new Threshold(100);
            var otsu = new OtsuThreshold();
            var erosion = new Erosion();
            unsafe
            {
                fixed (byte* pGrey = grey, pBinary = binary, pOtsu = otsuBinary, pEroded = eroded)
                {
                    threshold.Process(pGrey, pBinary, W, H, W);
                    otsu.Process(pGrey, pOtsu, W, H, W);
                    erosion.Process(pBinary, pEroded, W, H, W);
                }
            }
            // The 100 pixels are the whole 10x10 square, the only part above 100.
            Assert.Equal(100, binary.Count(b => b == 255));
            Assert.Equal(100, threshold.ResultPoint.Count);
            Assert.Equal(30, otsu.Threshold);
            // Only the values 30 and 200 are present, so an Otsu threshold of 30 must still leave
            // the background black for the two results to match.
            Assert.Equal(binary, otsuBinary);
            // Only the 8x8 inside survives the 3x3 erosion, and it stays white.
            Assert.Equal(64, eroded.Count(b => b == 255));
            // Counting non-zero pixels as well as 255 shows that the erosion writes no other
            // level.
            Assert.Equal(64, eroded.Count(b => b != 0));

            var bitmap = Images.Grey(30, W, H);
            Images.Fill(bitmap, new Rectangle(10, 5, 10, 10), 200);
            var otsuBitmap = new OtsuThreshold();
            otsuBitmap.Process(bitmap);
            Assert.Equal(30, otsuBitmap.Threshold);
            Bitmap white = new Threshold(100).Process(bitmap, COLOR_MODE.BRIGHT_ON_DARK);
            // (12, 7) lies inside the square at (10, 5)-(19, 14), while (2, 2) is background.
            Assert.Equal(255, white.GetPixel(12, 7).R);
            Assert.Equal(0, white.GetPixel(2, 2).R);
            // DARK_ON_BRIGHT turns the 1100 background pixels white, which is 1200 − 100.
            Assert.Equal(W * H - 100, new Threshold(100).Process(grey, W, H, W, COLOR_MODE.DARK_ON_BRIGHT).Count(b => b == 255));
            // Removing the pixels whose 3x3 is all white leaves the 36-pixel outline.
            Assert.Equal(36, erosion.Process(binary, W, H, W, 9).Count(b => b != 0));
            Bitmap outline = new Erosion().Process(white, 9);
            // (10, 5) is the square's corner and lies on the outline. (12, 7) is interior, so it
            // is removed.
            Assert.Equal(255, outline.GetPixel(10, 5).R);
            Assert.Equal(0, outline.GetPixel(12, 7).R);

            // A 5-pixel-thick bar thins to its middle row.
            byte[] bar = Images.Buffer(W, H, (x, y) => (byte)(y >= 10 && y < 15 && x >= 5 && x < 35 ? 255 : 0));
            var skeleton = new Skeletonization();
            skeleton.Process(bar, W, H, W);
            // The bar spans rows 10 to 14, so its middle row is 12. It spans columns 5 to 34,
            // which are the 30 values of Range(5, 30).
            Assert.Equal(Enumerable.Range(5, 30), skeleton.Edge.Where(p => p.Y == 12).Select(p => p.X));

            // A 5x5 and a 10x10 square: only the larger passes an area filter of 30.
            System.Func<int, int, byte> squares = (x, y) => (byte)((x >= 5 && x < 10 && y >= 5 && y < 10) || (x >= 20 && x < 30 && y >= 10 && y < 20) ? 255 : 0);
            byte[] two = Images.Buffer(W, H, squares);
            var seed = new SeedFill(two, W, H, W);
            // (25, 15) lies in the larger square, which covers columns 20-29 and rows 10-19.
            seed.Process(25, 15, 255);
            Assert.Equal(100, seed.Object.Count);
            // FromLTRB takes the inclusive maxima 29 and 19, so the width and height come out as
            // 9.
            Assert.Equal(new Rectangle(20, 10, 9, 9), Rectangle.FromLTRB(seed.Object.Min(p => p.X), seed.Object.Min(p => p.Y), seed.Object.Max(p => p.X), seed.Object.Max(p => p.Y)));
            var fill = new FloodFill();
            unsafe
            {
                fixed (byte* pTwo = two)
                    fill.Process(pTwo, W, H, W, 255, 30);
            }
            Assert.Equal(2, fill.LabelCounts);
            Assert.Equal(100, fill.Objects[1].Count);
            var blob = Images.Grey(0, W, H);
            Images.Fill(blob, new Rectangle(20, 10, 10, 10), 255);
            var fillBitmap = new FloodFill();
            fillBitmap.Process(blob, 255, 30);
            Assert.Equal(2, fillBitmap.LabelCounts);
            // The Bitmap overload gives the same label count and area as the buffer overload.
            Assert.Equal(100, fillBitmap.Objects[1].Count);

            // The squares at brightness 1, and 400 specks of 2x2 at 255: labels go round as bytes
            // and step over the brightness.
            var ones = new FloodFill();
            var specks = new FloodFill();
            unsafe
            {
                // The specks buffer is 80x80. A pixel is white where x mod 4 and y mod 4 are both
                // 1 or 2, which makes a 2x2 speck in each 4x4 cell: 20 x 20 = 400 specks.
                fixed (byte* pOnes = Images.Buffer(W, H, (x, y) => (byte)(squares(x, y) / 255)), pSpecks = Images.Buffer(80, 80, (x, y) => (byte)(x % 4 > 0 && x % 4 < 3 && y % 4 > 0 && y % 4 < 3 ? 255 : 0)))
                {
                    ones.Process(pOnes, W, H, W, 1, 30);
                    // An area filter of 3 keeps every 4-pixel speck.
                    specks.Process(pSpecks, 80, 80, 80, 255, 3);
                }
            }
            Assert.Equal(100, ones.Objects[1].Count);
            // There are 401 labels, one more than the number of specks. The specks sit at indices
            // 1 to 400, as the next assertion takes them.
            Assert.Equal(401, specks.LabelCounts);
            Assert.All(specks.Objects.Skip(1).Take(400), o => Assert.Equal(4, o.Count));

            // A whole frame of 255 is one object, filled without a call per pixel.
            var frame = new SeedFill(Images.Buffer(Images.Width, Images.Height, (x, y) => 255), Images.Width, Images.Height, Images.Width);
            frame.Process(0, 0, 255);
            // Every pixel of the frame belongs to the one object.
            Assert.Equal(Images.Width * Images.Height, frame.Object.Count);
        }
    }
}
