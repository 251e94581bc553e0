/*
 * Runs the edge detectors on 64x48 grey buffers with one known step, so each result can be checked
 * by its column or subpixel position. Ramp builds the vertical step that most cases share.
 * EdgeCanny, FastEdgeCanny, EdgeMagnitude and Convolution each take the same input through their
 * array, Bitmap and pointer overloads, and every form must put the edge on column 30. The subpixel
 * cases set the middle column to 155, so the bright share of that pixel places the edge at 29.75.
 * Later cases reuse one detector object across calls, pass the caller's thresholds, and use a row
 * stride wider than the width.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using ImageLib.Algorithm;
using ImageLib.EnumType;
using Xunit;

namespace ImageLib.Tests
{
    public class EdgeTests
    {
        /// <summary>
        /// Row 20 is the row sampled throughout; it lies well away from the top and bottom borders.
        /// </summary>
        private const int W = 64, H = 48;

        /// <summary>A vertical edge: 20 left of x = 30, 200 right of it, and mid on column 30.</summary>
        private static byte[] Ramp(byte mid, int stride = W)
        {
            // With a stride wider than W, Buffer fills stride columns per row, so the padding
            // columns past 63 fall under the x > 30 branch and read 200.
            return Images.Buffer(stride, H, (x, y) => (byte)(x < 30 ? 20 : x == 30 ? mid : 200));
        }

        [Fact]
        public void EdgeDetectorsFindTheEdgeColumn()
        {
            // J30: every detector puts the edge of the ramp on column 30.
            byte[] ramp = Ramp(110);
            var canny = new EdgeCanny();
            canny.Process(ramp, W, H, W, true);
            Assert.NotEmpty(canny.Edge);
            Assert.All(canny.Edge, p => Assert.Equal(30, p.X));
            // The overload that takes an explicit region covering the whole frame must give the
            // same column as the whole-frame call.
            canny.Process(ramp, W, H, W, 0, 0, W, H, true);
            Assert.All(canny.Edge, p => Assert.Equal(30, p.X));

            var magnitude = new EdgeMagnitude();
            magnitude.Process(ramp, W, H, W, 0, 0, W, H, false);
            // The largest magnitude is 16 times the 200 - 20 = 180 step, that is 2880. The
            // FastEdgeCanny call below takes this as its maximum, and a later test passes 2880
            // directly.
            Assert.Equal(16 * 180, magnitude.MaxMagnitude);

            var fast = new FastEdgeCanny(10, 20);
            fast.Process(ramp, W, H, W, true);
            Assert.All(fast.Edge, p => Assert.Equal(30, p.X));
            fast.Process(ramp, W, H, W, 0, 0, W, H, 0, 0, W, H, false, 10, 20, EDGE_DIRECTION.EDGE_DIRECTION_CURVE, magnitude.MaxMagnitude);
            Assert.NotEmpty(fast.Edge);
            Assert.All(fast.Edge, p => Assert.Equal(30, p.X));

            // The Bitmap overloads get the same ramp painted into an 8bpp frame, and row 20 of
            // each returned image must be lit at x = 30 and nowhere else.
            var bitmap = Images.Grey(20, W, H);
            Images.Fill(bitmap, new Rectangle(31, 0, W - 31, H), 200);
            Images.Fill(bitmap, new Rectangle(30, 0, 1, H), 110);
            foreach (var edges in new[] { fast.Process(bitmap, EDGE_DIRECTION.EDGE_DIRECTION_CURVE, EDGE_CONTRAST.EDGE_CONTRAST_HIGH),
                                          canny.Process(bitmap, EDGE_DIRECTION.EDGE_DIRECTION_CURVE, EDGE_CONTRAST.EDGE_CONTRAST_HIGH) })
                Assert.Equal(new[] { 30 }, Enumerable.Range(0, W).Where(x => edges.GetPixel(x, 20).R > 0));

            // A half difference across the row: 45, 90, 45 on columns 29, 30, 31.
            var convolution = new Convolution(new double[] { 0, 0, 0, -1, 0, 1, 0, 0, 0 }, 2);
            // Column 29 gives (110 - 20) / 2, column 30 gives (200 - 20) / 2 and column 31 gives
            // (200 - 110) / 2. Columns 28 and 32 see equal neighbours and stay 0.
            byte[] convolved = convolution.Process(ramp, W, H, W);
            Assert.Equal(new byte[] { 0, 45, 90, 45, 0 }, convolved.Skip(20 * W + 28).Take(5));
            unsafe
            {
                var fastOut = new byte[W * H];
                var cannyOut = new byte[W * H];
                var convOut = new byte[W * H];
                // fixed pins all four arrays so the pointers stay valid through the calls. Each
                // output is W * H bytes because the stride equals W.
                fixed (byte* pSrc = ramp, pFast = fastOut, pCanny = cannyOut, pConv = convOut)
                {
                    fast.Process(pSrc, pFast, W, H, W);
                    canny.Process(pSrc, pCanny, W, H, W);
                    convolution.Process(pSrc, pConv, W, H, W);
                }
                Assert.Equal(new[] { 30 }, Enumerable.Range(0, W).Where(x => fastOut[20 * W + x] > 0));
                Assert.Equal(new[] { 30 }, Enumerable.Range(0, W).Where(x => cannyOut[20 * W + x] > 0));
                // The pointer form of the convolution must match the array form byte for byte.
                Assert.Equal(convolved, convOut);
            }
        }

        [Fact]
        public void SubpixelDetectorsPlaceTheEdgeBetweenPixels()
        {
            // J30: column 30 is three quarters bright, so the edge lies at x = 29.75.
            byte[] ramp = Ramp(155);
            var subpixel = new SubpixelEdgeDetect();
            // Each call takes a list of seed pixels and a matching list of direction codes; here
            // there is one seed on the step at row 20.
            subpixel.Process(ramp, W, H, W, new List<PointF> { new PointF(30, 20) }, new List<int> { 0 });
            // The edge is expected at 29.75, and the range allows 0.2 either side.
            Assert.InRange(subpixel.SubpixelEdge.Single().X, 29.55f, 29.95f);
            // Across a diagonal edge (direction 1), then its mirror image (direction 3) on the same object.
            byte[] diagonal = Images.Buffer(W, H, (x, y) => (byte)(x + y < 50 ? 20 : x + y == 50 ? 155 : 200));
            subpixel.Process(diagonal, W, H, W, new List<PointF> { new PointF(25, 25) }, new List<int> { 1 });
            PointF onDiagonal = subpixel.SubpixelEdge.Single();
            Assert.InRange(onDiagonal.X, 24.7f, 24.95f);
            // The frame is mirrored left to right, so the seed (38, 25) covers the same pixel as
            // (25, 25) in the unmirrored frame.
            subpixel.Process(Images.Buffer(W, H, (x, y) => diagonal[y * W + W - 1 - x]), W, H, W, new List<PointF> { new PointF(W - 1 - 25, 25) }, new List<int> { 3 });
            // Direction 3 on the mirror image must give the mirrored X and the same Y to three
            // decimals.
            Assert.Equal(W - 1 - onDiagonal.X, subpixel.SubpixelEdge.Single().X, 3);
            Assert.Equal(onDiagonal.Y, subpixel.SubpixelEdge.Single().Y, 3);

            var pae = new SubpixelEdgeDetect_PAE();
            pae.Process(ramp, W, H, W, 20, 2);
            var spae = new SubpixelEdgeDetect_SPAE();
            spae.Process(ramp, W, H, W, 20, 2);
            var bitmap = Images.Grey(20, W, H);
            Images.Fill(bitmap, new Rectangle(31, 0, W - 31, H), 200);
            Images.Fill(bitmap, new Rectangle(30, 0, 1, H), 155);
            var paeBitmap = new SubpixelEdgeDetect_PAE();
            paeBitmap.Process(bitmap, W, H, 20, 2);
            var spaeBitmap = new SubpixelEdgeDetect_SPAE();
            spaeBitmap.Process(bitmap, W, H, 20, 2);
            foreach (var edge in new[] { pae.Edge, spae.Edge, paeBitmap.Edge, spaeBitmap.Edge })
            {
                // H - 4 = 44 points are expected from every form.
                Assert.Equal(H - 4, edge.Count);
                // Column 30 at 155 is (155 - 20) / (200 - 20) = 0.75 bright. Its pixel spans 29.5
                // to 30.5, so the edge sits at 30.5 - 0.75 = 29.75.
                Assert.All(edge, p => Assert.Equal(29.75, p.X, 3));
            }

            // Stripes of 60 on 200, 5 wide and slanting either way, both across and along the image:
            // each edge has another 5 px off, so SPAE fills its window past that one.
            Func<double, double, double> across = (a, b) => a < 32 ? a - 20 - 0.25 * (b - 24) : a - 44 + 0.25 * (b - 24);
            foreach (bool vertical in new[] { true, false })
            {
                // The horizontal case swaps the sizes and the arguments of across, which gives a
                // 48-wide, 64-tall frame with the same stripes transposed.
                int w = vertical ? W : H, h = vertical ? H : W;
                // Pixels with |across| <= 2 are 60 and those with |across| >= 3 are 200, with a
                // linear ramp in between. Half level therefore falls at |across| = 2.5.
                spae.Process(Images.Buffer(w, h, (x, y) => (byte)(200 - 140 * Math.Max(0, Math.Min(1, 3 - Math.Abs(vertical ? across(x, y) : across(y, x)))))), w, h, w, 20, 2);
                // 176 = 4 stripe sides × 44 rows or columns, in either orientation.
                Assert.Equal(176, spae.Edge.Count);
                Assert.All(spae.Edge, p => Assert.Equal(2.5, Math.Abs(vertical ? across(p.X, p.Y) : across(p.Y, p.X)), 2));
            }
        }

        [Fact]
        public void SubpixelPAEAndSPAEProcessASecondImage()
        {
            // A second Process once threw: the y-edge pixels of the first call stayed listed.
            var pae = new SubpixelEdgeDetect_PAE();
            var spae = new SubpixelEdgeDetect_SPAE();
            // The same two objects first run on the vertical step and then on a horizontal one.
            pae.Process(Ramp(155), W, H, W, 20, 2);
            spae.Process(Ramp(155), W, H, W, 20, 2);
            byte[] horizontal = Images.Buffer(W, H, (x, y) => (byte)(y < 20 ? 20 : y == 20 ? 155 : 200));
            pae.Process(horizontal, W, H, W, 20, 2);
            spae.Process(horizontal, W, H, W, 20, 2);
            foreach (var edge in new[] { pae.Edge, spae.Edge })
            {
                // W - 4 = 60 points are expected, at y = 20.5 - 0.75 = 19.75 by the same bright
                // share as before, now taken along y.
                Assert.Equal(W - 4, edge.Count);
                Assert.All(edge, p => Assert.Equal(19.75, p.Y, 3));
            }
        }

        [Fact]
        public void CannyHysteresisTakesTheCallersThresholds()
        {
            // A faint step (100 | 105) lies under the detectors' own thresholds but over a caller's 1 and 2.
            byte[] faint = Images.Buffer(W, H, (x, y) => (byte)(x < 30 ? 100 : 105));
            var bitmap = Images.Grey(100, W, H);
            Images.Fill(bitmap, new Rectangle(30, 0, W - 30, H), 105);
            // The constructor takes the thresholds here, while FastEdgeCanny gets them through its
            // properties.
            var canny = new EdgeCanny(1, 2);
            var fast = new FastEdgeCanny { MinThreshold = 1, MaxThreshold = 2 };
            byte[] cannyOut = new byte[W * H], fastOut = new byte[W * H];
            unsafe
            {
                fixed (byte* pSrc = faint, pCanny = cannyOut, pFast = fastOut)
                {
                    canny.Process(pSrc, pCanny, W, H, W);
                    // A fresh FastEdgeCanny with no thresholds set writes into fastOut; the check
                    // at the end uses it.
                    new FastEdgeCanny().Process(pSrc, pFast, W, H, W);
                }
            }
            foreach (var edges in new[] { cannyOut, canny.Process(faint, W, H, W, true), canny.Process(faint, W, H, W, 0, 0, W, H, true) })
                Assert.Equal(new[] { 29, 30 }, Enumerable.Range(0, W).Where(x => edges[20 * W + x] > 0));
            foreach (var edges in new[] { canny.Process(bitmap, EDGE_DIRECTION.EDGE_DIRECTION_CURVE, EDGE_CONTRAST.EDGE_CONTRAST_HIGH),
                                          fast.Process(bitmap, EDGE_DIRECTION.EDGE_DIRECTION_CURVE, EDGE_CONTRAST.EDGE_CONTRAST_HIGH) })
                Assert.Equal(new[] { 29, 30 }, Enumerable.Range(0, W).Where(x => edges.GetPixel(x, 20).R > 0));
            // With none set, the pointer form drops the faint step's weak line (its upper threshold was 0).
            Assert.DoesNotContain(fastOut, v => v > 0);
        }

        [Fact]
        public void FastEdgeCannyStraightEdgesInAPaddedBuffer()
        {
            // Rows 68 bytes apart for 64 pixels: the straight-edge check once stepped rows by the width.
            byte[] padded = Ramp(110, 68);
            // The polygon passed to ProcessGHT is the whole 64x48 frame.
            var square = new[] { new Point(0, 0), new Point(W, 0), new Point(W, H), new Point(0, H) };
            var fast = new FastEdgeCanny();
            fast.Process(padded, W, H, 68, 0, 0, W, H, 0, 0, W, H, false, 10, 20, EDGE_DIRECTION.EDGE_DIRECTION_STRAIGHT, 2880);
            // 43 of the 48 rows are expected to give a point on column 30.
            Assert.Equal(43, fast.Edge.Count(p => p.X == 30));
            // The same call with a further argument of 1000 must keep the count.
            fast.Process(padded, W, H, 68, 0, 0, W, H, 0, 0, W, H, false, 10, 20, EDGE_DIRECTION.EDGE_DIRECTION_STRAIGHT, 2880, 1000);
            Assert.Equal(43, fast.Edge.Count(p => p.X == 30));
            fast.ProcessGHT(padded, W, H, 68, 0, 0, W, H, square, false, 10, 20, EDGE_DIRECTION.EDGE_DIRECTION_STRAIGHT, 2880);
            Assert.Equal(43, fast.Edge.Count(p => p.X == 30));
            // A maximum under the frame's own 2880 saturates the edge at 255; a second call lists its magnitudes anew.
            fast.ProcessGHT(padded, W, H, 68, 0, 0, W, H, square, false, 10, 20, EDGE_DIRECTION.EDGE_DIRECTION_STRAIGHT, 2000);
            Assert.Equal(43, fast.Edge.Count(p => p.X == 30));
            // Each edge point has one entry in EdgeMagnitude.
            Assert.Equal(fast.Edge.Count, fast.EdgeMagnitude.Count);
        }
    }
}
