using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using ImageLib.Algorithm;
using ImageLib.EnumType;
using ImageLib.Functions.ROI;
using ImageLib.Params;
using Xunit;

namespace ImageLib.Tests
{
    public class MatchingAlgorithmTests
    {
        [Fact]
        public void ObjectMatchingFindsTheBlobOfTheTemplatesArea()
        {
            // J26: the template holds a 20x20 square in its middle; the frame holds a 50x50 square,
            // a 20x20 square at (300, 200) and a 5x5 speck below the area filter.
            var template = Images.Grey(20, 60, 60);
            Images.Fill(template, new Rectangle(20, 20, 20, 20), 200);
            var frame = Images.Grey(20);
            Images.Fill(frame, new Rectangle(100, 100, 50, 50), 200);
            Images.Fill(frame, new Rectangle(300, 200, 20, 20), 200);
            Images.Fill(frame, new Rectangle(500, 300, 5, 5), 200);
            var work = new Work(WORK_TYPE.WORK_PRESENCE_BRIGHTNESS) { BrightThreshold = 100, AreaFilterThreshold = 30 };

            var matching = new ObjectMatching();
            Assert.Equal(ERROR_MESSAGE.ERROR_NONE, matching.Process(frame, template, work));
            Assert.InRange(work.MatchX, 279, 281);
            Assert.InRange(work.MatchY, 179, 181);
            Assert.Equal(100, work.Similarity);

            // A frame without any blob, on the same instance: no match.
            matching.Process(Images.Grey(20), template, work);
            Assert.Equal(new[] { 0, 0, 0 }, new[] { work.MatchX, work.MatchY, work.Similarity });
        }

        [Fact]
        public void PresencePatternBrightnessRatesTheChangedShareOfTheROI()
        {
            // J27: a 100x100 ROI; the test frame lost the lower half (40x20) of the master's square.
            var master = Images.Grey(50);
            Images.Fill(master, new Rectangle(100, 100, 40, 40), 200);
            var test = Images.Grey(50);
            Images.Fill(test, new Rectangle(100, 100, 40, 20), 200);
            var roi = new RectangleROI(Images.Width, Images.Height, 0, false,
                new[] { new PointF(80, 80), new PointF(179, 80), new PointF(179, 179), new PointF(80, 179) });
            var work = new Work(WORK_TYPE.WORK_PRESENCE_BRIGHTNESS, roi) { BrightThreshold = 30 };
            Rectangle bound = work.SingleROI.AlignedPixelPointsBound;

            var same = new PresencePatternBrightness();
            same.Process(master.Clone(bound, master.PixelFormat), master.Clone(bound, master.PixelFormat), work);
            Assert.Equal(0, same.DifferenceRate);

            // 3x3 means differ by more than 30 on the 40x20 block grown by one pixel, less its
            // four outer corners: 42 * 22 - 4 = 920 of 10000 pixels.
            var changed = new PresencePatternBrightness();
            Assert.Equal(ERROR_MESSAGE.ERROR_NONE, changed.Process(master.Clone(bound, master.PixelFormat), test.Clone(bound, test.PixelFormat), work));
            Assert.Equal(9.2, changed.DifferenceRate, 6);
            Assert.Equal(920, changed.ResultPoint.Count);

            // Turned by 45 degrees about the ROI's middle: a flat master that is a window of a buffer
            // with rows of 255 above and below it, against a flat test. Only the master's own pixels count.
            work.MatchX = work.MatchY = 130;
            work.MatchAngle = Math.PI / 4;
            var turned = new PresencePatternBrightness();
            unsafe
            {
                fixed (byte* pBuffer = Images.Buffer(100, 102, (x, y) => (byte)(y == 0 || y == 101 ? 255 : 50)))
                    turned.Process(new Bitmap(100, 100, 100, System.Drawing.Imaging.PixelFormat.Format8bppIndexed, (IntPtr)(pBuffer + 100)), Images.Grey(50, 100, 100), work);
            }
            Assert.Equal(0, turned.DifferenceRate);
        }

        [Fact]
        public void HoughTransformAndRansacLineFitRecoverALine()
        {
            // J29: points on x cos30 + y sin30 = 200, and on y = 0.5x + 100 with two outliers.
            List<PointF> Line(double degrees, double rho)
            {
                double t = degrees * Math.PI / 180;
                var points = new List<PointF>();
                for (int s = -150; s <= 150; s += 2)
                {
                    var p = new PointF((float)(rho * Math.Cos(t) - s * Math.Sin(t)), (float)(rho * Math.Sin(t) + s * Math.Cos(t)));
                    if (p.X >= 0 && p.Y >= 0)
                        points.Add(p);
                }
                return points;
            }
            var pixels = Line(30, 200).Select(p => Point.Round(p)).ToList();

            // One object for every call: each reports its own image's lines only.
            var hough = new HoughTransform();
            Assert.Equal(ERROR_MESSAGE.ERROR_NONE, hough.Process(752, 480, 752, 0f, 0, Line(30, 200)));
            AssertBest(hough, 30, 200);
            // Rho 150.5 splits the votes over the cells 150 and 151: the lesser is no second line.
            hough.Process(752, 480, 752, 0f, 0, Line(10, 150.5));
            Assert.Equal(151, hough.HouhgParams.Single().Rho);
            hough.Process(752, 480, 752, pixels);
            AssertBest(hough, 30, 200);
            Assert.Single(hough.HouhgParams);
            var image = new byte[200 * 150];
            foreach (var p in pixels.Where(p => p.X < 200 && p.Y < 150))
                image[p.Y * 200 + p.X] = 255;
            unsafe
            {
                fixed (byte* pImage = image)
                    hough.Process(pImage, 200, 150, 200);
            }
            AssertBest(hough, 30, 200);
            Assert.Equal(5, hough.HouhgParams.Count);

            var line = Enumerable.Range(0, 100).Select(x => new Point(2 * x, x + 100)).ToList();
            line.Add(new Point(10, 300));
            line.Add(new Point(150, 20));
            var fit = new RansacLineFit();
            fit.Process(line);
            Assert.Equal(new[] { 0.5, -1, 100 }, new[] { fit.A, fit.B, fit.C }.Select(v => Math.Round(v, 6)));
            fit = new RansacLineFit();
            fit.Process(line.Select(p => new PointF(p.X, p.Y)).ToList());
            Assert.Equal(new[] { 0.5, -1, 100 }, new[] { fit.A, fit.B, fit.C }.Select(v => Math.Round(v, 3)));
            // A hundred more outliers: the last sample misses the line, the slope is refined on the best one's inliers.
            fit = new RansacLineFit();
            fit.Process(line.Select(p => new PointF(p.X, p.Y)).Concat(Enumerable.Range(0, 100).Select(k => new PointF(k * 37 % 200, k * 53 % 300))).ToList());
            Assert.Equal(0.5, fit.A, 6);
            // An upright line: x - 300 = 0.
            fit = new RansacLineFit();
            fit.Process(Enumerable.Range(0, 100).Select(y => new Point(300, y)).ToList());
            Assert.Equal(new[] { 1.0, 0, -300 }, new[] { fit.A, fit.B, fit.C });
        }

        private static void AssertBest(HoughTransform hough, int theta, int rho)
        {
            HoughParam best = hough.HouhgParams.OrderByDescending(p => p.Votes).First();
            Assert.Equal(theta, best.Theta);
            Assert.InRange(best.Rho, rho - 1, rho + 1);
        }
    }
}
