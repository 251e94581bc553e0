using System;
using System.Drawing;
using System.Linq;
using ImageLib.Algorithm;
using Xunit;

namespace ImageLib.Tests
{
    public class ScaleAndMeasureTests
    {
        [Fact]
        public void PyramidsAndBilinearResizeHalveARamp()
        {
            // J32: a 64x32 horizontal ramp of 4 per pixel.
            const int w = 64, h = 32;
            byte[] ramp = Images.Buffer(w, h, (x, y) => (byte)(4 * x));
            var bitmap = Images.Grey(0, w, h);
            for (int x = 0; x < w; x++)
                Images.Fill(bitmap, new Rectangle(x, 0, 1, h), (byte)(4 * x));

            Bitmap half = new ImagePyramid().Process(bitmap);
            Assert.Equal(new Size(32, 16), half.Size);
            Assert.Equal(8 * 5 + 2, half.GetPixel(5, 7).R);

            // 3x3 means around the odd pixels 1 .. 61 across, 1 .. 29 down: 8x + 4.
            int width = w, height = h, stride = w;
            byte[] level = new ImagePyramid().Process(ramp, ref width, ref height, ref stride);
            Assert.Equal(new[] { 31, 15, 31 }, new[] { width, height, stride });
            Assert.Equal(new byte[] { 4, 12, 20, 28 }, level.Skip(5 * 31).Take(4));
            Assert.Equal(8 * 30 + 4, level.Last());
            width = w; height = h; stride = w;
            unsafe
            {
                fixed (byte* pRamp = ramp)
                    Assert.Equal(level, new ImagePyramid().Process(pRamp, ref width, ref height, ref stride));
            }

            // 5x5 means: levels while the smaller side exceeds 8, or a forced count of levels.
            var byThreshold = new ImagePyramid();
            var byCount = new ImagePyramid();
            var levels = new byte[w * h];
            var forced = new byte[w * h];
            var down = new byte[32 * 16];
            var up = new byte[128 * 64];
            unsafe
            {
                fixed (byte* pRamp = ramp, pLevels = levels, pForced = forced, pDown = down, pUp = up)
                {
                    byThreshold.Process(pRamp, pLevels, w, h, w, 8.0);
                    byCount.Process(pRamp, pForced, w, h, w, 2);
                    new ResizeBilinear(32, 16).Process(pRamp, pDown, w, h, w);
                    new ResizeBilinear(128, 64).Process(pRamp, pUp, w, h, w);
                }
            }
            // Centres at 2, 4, .. 60 across and 2, 4, .. 28 down: 30x14, then 13x5.
            Assert.Equal(2, byThreshold.Level);
            Assert.Equal(new[] { 30, 13 }, byThreshold.Width.Take(2));
            Assert.Equal(new[] { 14, 5 }, byThreshold.Height.Take(2));
            Assert.Equal(new byte[] { 8, 16, 24 }, levels.Skip(5 * 30).Take(3));
            Assert.Equal(2, byCount.Level);
            Assert.Equal(levels.Take(30 * 14 + 13 * 5), forced.Take(30 * 14 + 13 * 5));
            Assert.Equal(byThreshold.Intensity.Take(2), byCount.Intensity.Take(2));

            // The same instance again, levels down to a side of 5: 30x14, 13x5, 5x1.
            unsafe
            {
                fixed (byte* pRamp = ramp, pLevels = levels)
                    byThreshold.Process(pRamp, pLevels, w, h, w, 0.0);
            }
            Assert.Equal(new[] { 30, 13, 5 }, byThreshold.Width.Take(byThreshold.Level));
            Assert.Equal(new[] { 14, 5, 1 }, byThreshold.Height.Take(3));
            Assert.Equal(byCount.Intensity.Take(2), byThreshold.Intensity.Take(2));
            Assert.Equal(Enumerable.Range(0, 32).Select(x => (byte)(8 * x)), down.Skip(5 * 32).Take(32));
            Assert.Equal(Enumerable.Range(0, 8).Select(x => (byte)(2 * x)), up.Skip(5 * 128).Take(8));
        }

        [Fact]
        public void PyramidOfOddSizedBitmapsStaysInItsBuffer()
        {
            // An odd height once averaged and wrote one row past the bitmaps (heap corruption).
            for (int i = 0; i < 300; i++)
            {
                using (var odd = Images.Grey(50, 5 + 2 * (i % 7), 3 + 2 * (i % 5)))
                using (var half = new ImagePyramid().Process(odd))
                    Assert.Equal(50, half.GetPixel(half.Width - 1, half.Height - 1).R);
            }
        }

        [Fact]
        public void FocusGradientDirectionRotationAndPointInRectangle()
        {
            // J33: a 0|200 step in a 10x10 frame: Sobel 800 on 2 of 8 columns of the 8x8 inside.
            byte[] step = Images.Buffer(10, 10, (x, y) => (byte)(x < 5 ? 0 : 200));
            Assert.Equal(200, new FocusValue().Process(step, 10, 10, 10));

            // Gradient direction in degrees: 0 across the step, 45 across a diagonal edge, -1 where flat.
            byte[] diagonal = Images.Buffer(10, 10, (x, y) => (byte)(x + y < 10 ? 0 : 200));
            var hog = new HOGDescriptor(10, 10, 10);
            var hogDiagonal = new HOGDescriptor(10, 10, 10);
            unsafe
            {
                fixed (byte* pStep = step, pDiagonal = diagonal)
                {
                    hog.Process(pStep, 10, 10, 10);
                    hogDiagonal.Process(pDiagonal, 10, 10, 10);
                }
            }
            Assert.Equal(new double[] { -1, 0, 0, -1 }, hog.Gradient.Skip(5 * 10 + 3).Take(4));
            Assert.Equal(new double[] { -1, 45, 45, -1 }, hogDiagonal.Gradient.Skip(5 * 10 + 3).Take(4));

            // A bright arm from the centre, turned counter-clockwise on screen by 90 and by 37 degrees;
            // then a black search image: no turn.
            var tables = new LookUpTables();
            int[] distance = tables.LookupTableDistanceMap.Select(d => (int)d).ToArray();
            byte[] template = Arm(0);
            var rotation = new RotationAngle();
            foreach (int angle in new[] { 90, 37, 0 })
            {
                byte[] search = angle > 0 ? Arm(angle) : new byte[81 * 81];
                unsafe
                {
                    fixed (byte* pSearch = search, pTemplate = template)
                        rotation.Process(pSearch, 81, 81, 81, pTemplate, 81, 81, 81, 0, 0, 0.1, distance, tables.LookupTableAtan2);
                }
                Assert.Equal(angle, rotation.Angle);
            }

            var square = new[] { new PointF(0, 0), new PointF(10, 0), new PointF(10, 10), new PointF(0, 10) };
            Assert.True(PointInRectangle.Inside(new Point(5, 5), square));
            Assert.False(PointInRectangle.Inside(new Point(15, 5), square));
            var rows = new int[,] { { 1, 4 }, { 2, 3 } };
            Assert.True(PointInRectangle.Inside(3, 1, rows));
            Assert.False(PointInRectangle.Inside(4, 1, rows));
        }

        /// <summary>81x81, 220 within 20 degrees of the given angle (y up) at 5..38 px from the centre, else 30.</summary>
        private static byte[] Arm(double angle)
        {
            return Images.Buffer(81, 81, (x, y) =>
            {
                double dx = x - 40, dy = 40 - y;
                double r = Math.Sqrt(dx * dx + dy * dy);
                double off = Math.Abs(((Math.Atan2(dy, dx) * 180 / Math.PI - angle) % 360 + 540) % 360 - 180);
                return (byte)(r > 5 && r < 38 && off < 20 ? 220 : 30);
            });
        }
    }
}
