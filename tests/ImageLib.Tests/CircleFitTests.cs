using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using ImageLib.Algorithm;
using ImageLib.EnumType;
using ImageLib.Functions.ROI;
using ImageLib.Params;
using Xunit;

namespace ImageLib.Tests
{
    public class CircleFitTests
    {
        // A diameter step with its rings (inner 40, outer 80) around (300, 200), thresholds as
        // teaching leaves them, and the crop of the outer ring's bound the measurement runs on.
        private static Work DiameterWork(Bitmap frame, out Bitmap crop)
        {
            var work = new Work(WORK_TYPE.WORK_MEASURE_DIAMETER,
                new ConcentricCircleROI(Images.Width, Images.Height, new Point(300, 200), 80, 40));
            work.MinThreshold = 80;
            work.MaxThreshold = 160;
            // Teaching sets the bright threshold to the frame's largest edge magnitude.
            byte[] bytes = ImageLib.Functions.Functions.BitmapToBytesStride(frame);
            var magnitude = new EdgeMagnitude();
            magnitude.Process(bytes, frame.Width, frame.Height, bytes.Length / frame.Height, 0, 0, frame.Width, frame.Height, true);
            work.BrightThreshold = magnitude.MaxMagnitude;
            crop = frame.Clone(work.DoubleROI.AlignedPixelPointsBound_A, frame.PixelFormat);
            return work;
        }

        private static Bitmap Disc(int cx, int cy, int r)
        {
            var frame = Images.Grey(40);
            Images.Paint(frame, (x, y) => (x - cx) * (x - cx) + (y - cy) * (y - cy) <= r * r, 200);
            return frame;
        }

        [Fact]
        public void HoughCircleMeasuresADrawnCircleInsideTheRings()
        {
            Bitmap crop;
            var work = DiameterWork(Disc(305, 196, 60), out crop);
            Rectangle bound = work.DoubleROI.AlignedPixelPointsBound_A;

            Assert.Equal(ERROR_MESSAGE.ERROR_NONE, new MeasurementDiameter2().Process(crop, work));
            Assert.InRange(work.CircleCenterX + bound.Left, 304, 306);
            Assert.InRange(work.CircleCenterY + bound.Top, 195, 197);
            Assert.InRange(work.CircleRadius, 59, 61);
        }

        [Fact]
        public void HoughCircleRejectsASquareByTheInlierShare()
        {
            var frame = Images.Grey(40);
            Images.Fill(frame, new Rectangle(240, 140, 120, 120), 200);
            Bitmap crop;
            var work = DiameterWork(frame, out crop);

            Assert.Equal(ERROR_MESSAGE.ERROR_CIRCLE_NOT_FOUND, new MeasurementDiameter2().Process(crop, work));
        }

        [Fact]
        public void EstimateCirclePositionOnASpeckAtTheOuterRingReportsNotFound()
        {
            // Its edges fill one angle: a single point lies on the voted circle.
            var frame = Images.Grey(40);
            Images.Fill(frame, new Rectangle(300, 278, 1, 1), 200);
            Bitmap crop;
            var work = DiameterWork(frame, out crop);

            Assert.Equal(ERROR_MESSAGE.ERROR_CIRCLE_NOT_FOUND, new MeasurementDiameter2().ProcessEstimateCirlePosition(crop, work));
        }

        [Fact]
        public async Task RansacCircleFitFindsACircleAmongOutliers()
        {
            var points = new List<Point>();
            for (int a = 0; a < 360; a += 4)
            {
                double t = a * Math.PI / 180;
                points.Add(new Point((int)Math.Round(150 + 70 * Math.Cos(t)), (int)Math.Round(120 + 70 * Math.Sin(t))));
            }
            var random = new Random(7);
            for (int i = 0; i < 30; i++)
            {
                points.Add(new Point(90 + random.Next(120), 60 + random.Next(120)));
            }

            // The samples are random: a refit on fewer inliers than a circle needs threw in about one run in six.
            for (int run = 0; run < 60; run++)
            {
                var fit = new RansacCircleFit();
                fit.Process(points, 2);

                Assert.InRange(fit.Circle.CenterX, 149, 151);
                Assert.InRange(fit.Circle.CenterY, 119, 121);
                Assert.InRange(fit.Circle.Radius, 69, 71);
            }

            // Ten points (every ninth of the circle) and three: each point can be drawn, so the samples complete.
            var ten = new RansacCircleFit();
            Task sampling = Task.Run(() => { ten.Process(points.Where((p, i) => i < 90 && i % 9 == 0).ToList(), 2); new RansacCircleFit().Process_Circle_Detect(points.GetRange(0, 3)); });
            Assert.Same(sampling, await Task.WhenAny(sampling, Task.Delay(10000)));
            Assert.InRange(ten.Circle.Radius, 69, 71);
        }

        [Fact]
        public void RansacFittingMeasuresADrawnRingThroughConcentricCircleROI()
        {
            Bitmap crop;
            var frame = Images.Grey(40);
            Images.Paint(frame, (x, y) =>
            {
                int d2 = (x - 300) * (x - 300) + (y - 200) * (y - 200);
                return d2 <= 60 * 60 && d2 >= 50 * 50;
            }, 200);
            // Specks between the ring and the outer radius: the outermost edge at their angles.
            for (int a = 0; a < 360; a += 30)
            {
                double t = a * Math.PI / 180;
                Images.Fill(frame, new Rectangle(300 + (int)(72 * Math.Cos(t)) - 3, 200 + (int)(72 * Math.Sin(t)) - 3, 7, 7), 200);
            }
            var work = DiameterWork(frame, out crop);
            Rectangle bound = work.DoubleROI.AlignedPixelPointsBound_A;

            // The samples are random: a fit that lets a worse circle replace the best fails some runs.
            for (int run = 0; run < 5; run++)
            {
                Assert.Equal(ERROR_MESSAGE.ERROR_NONE, new MeasurementDiameter().Process_Ransac_Fitting(crop, work));
                Assert.True(work.IsResult);
                Assert.InRange(work.CircleCenterX + bound.Left, 299, 301);
                Assert.InRange(work.CircleCenterY + bound.Top, 199, 201);
                Assert.InRange(work.ResultValue, 118, 122);
            }
        }
    }
}
