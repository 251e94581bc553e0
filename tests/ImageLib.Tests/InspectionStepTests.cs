/*
 * Runs each inspection type of Work through the host's sequence on synthetic frames: construct it
 * with a work type and ROI, Teach on a master frame, then Process a changed frame. Teach sets the
 * result and a pass range around it. The changed frame is built to fall outside that range, so the
 * step fails. The Images helper builds the frames as grey or colour bitmaps with filled or painted
 * regions, so every expected value can be worked out by hand. The Painted helper draws a processed
 * step in View mode onto a fresh canvas and counts the non-black pixels, to show that the step
 * draws something.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using ImageLib.EnumType;
using ImageLib.Functions.ROI;
using ImageLib.Params;
using Xunit;

namespace ImageLib.Tests
{
    /// <summary>
    /// The inspection steps as the host runs them: new Work(type, roi), Teach(master),
    /// Process(changed frame), Draw in View mode.
    /// </summary>
    public class InspectionStepTests
    {
        /// <summary>
        /// Returns the corners of a w by h pixel box in clockwise screen order, with its last row
        /// and column included: Box(100, 100, 60, 60) ends at (159, 159). A negative width makes
        /// the box run leftwards, as the length test uses.
        /// </summary>
        private static PointF[] Box(int x, int y, int w, int h)
        {
            return new[] { new PointF(x, y), new PointF(x + w - 1, y), new PointF(x + w - 1, y + h - 1), new PointF(x, y + h - 1) };
        }

        /// <summary>Draws the step in View mode on a black canvas and counts the pixels painted.</summary>
        private static int Painted(Work work, bool tagVisible = true, Rectangle area = default(Rectangle))
        {
            var canvas = Images.Canvas();
            // The step is put in View mode and its tag visibility set before drawing, so the count
            // reflects the View picture with or without the tag. The step is left in View
            // afterwards.
            work.ROI.Mode = ROI_Mode.View;
            work.TagVisible = tagVisible;
            using (var g = Graphics.FromImage(canvas))
                work.Draw(g);
            // The locked pixels are copied out using the row stride. The loop below indexes three
            // bytes per pixel and counts a pixel as painted when any of those bytes is not zero.
            var data = canvas.LockBits(new Rectangle(0, 0, canvas.Width, canvas.Height), ImageLockMode.ReadOnly, canvas.PixelFormat);
            var bytes = new byte[data.Stride * canvas.Height];
            System.Runtime.InteropServices.Marshal.Copy(data.Scan0, bytes, 0, bytes.Length);
            canvas.UnlockBits(data);
            int painted = 0;
            // An empty area means the whole canvas. A given area limits the count, as the
            // tag-gauge check needs.
            if (area.IsEmpty)
                area = new Rectangle(0, 0, canvas.Width, canvas.Height);
            for (int y = area.Top; y < area.Bottom; y++)
                for (int x = area.Left; x < area.Right; x++)
                    if (bytes[y * data.Stride + 3 * x] != 0 || bytes[y * data.Stride + 3 * x + 1] != 0 || bytes[y * data.Stride + 3 * x + 2] != 0)
                        painted++;
            return painted;
        }

        [Fact]
        public void PresenceContrastOfTwoLevelsAndAFlatterFrameFails()
        {
            // J2: half of the ROI at 150, half at 50: (150 - 50) / (150 + 50) = 50 %.
            var master = Images.Grey(50);
            // Raises x 130..159, the right half of the 60x60 ROI, to 150, so the ROI holds 1800
            // pixels at 50 and 1800 at 150.
            Images.Fill(master, new Rectangle(130, 100, 30, 60), 150);
            var work = new Work(WORK_TYPE.WORK_PRESENCE_CONTRAST, new RectangleROI(Images.Width, Images.Height, 0, false, Box(100, 100, 60, 60)));

            work.Teach(master);
            Assert.Equal(50, work.ResultValue);
            // The taught range brackets the value 50 by 15 on each side, from 35 to 65.
            Assert.Equal(35, work.MinThreshold);
            Assert.Equal(65, work.MaxThreshold);
            Assert.True(work.IsResult);

            var flat = Images.Grey(50);
            // With the right half only at 60, the contrast is (60 - 50) / (60 + 50) = 9.09 %,
            // reported as 9. That is below the minimum of 35, so the step fails.
            Images.Fill(flat, new Rectangle(130, 100, 30, 60), 60);
            work.Process(flat);
            Assert.Equal(9, work.ResultValue);     // 10 / 110
            Assert.False(work.IsResult);
            // A failed step still draws in View mode.
            Assert.True(Painted(work) > 0);
        }

        [Fact]
        public void PresenceAreaCountsTheDarkPartAtTheOtsuPreset()
        {
            // J3: a 20x20 dark square (30) on a bright field (200) inside a 60x60 ROI.
            var master = Images.Grey(200);
            // The dark square covers 20 x 20 = 400 of the 3600 ROI pixels.
            Images.Fill(master, new Rectangle(110, 110, 20, 20), 30);
            var work = new Work(WORK_TYPE.WORK_PRESENCE_AREA, new RectangleROI(Images.Width, Images.Height, 0, false, Box(100, 100, 60, 60)));

            work.SetParametersDefaultForROI(master);
            // Only checks that the threshold chosen from the frame lies between the two grey
            // levels 30 and 200, so that it separates them.
            Assert.InRange(work.BrightThreshold, 30, 199);
            work.Teach(master);
            Assert.Equal(COLOR_MODE.DARK_ON_BRIGHT, work.AreaColor);
            Assert.Equal(400, work.ResultValue);
            // The taught range is 400 plus or minus 60.
            Assert.Equal(340, work.MinThreshold);
            Assert.Equal(460, work.MaxThreshold);
            Assert.True(work.IsResult);

            var half = Images.Grey(200);
            // Only the left half of the square, 10 x 20 = 200 pixels, is dark now, below the
            // minimum of 340.
            Images.Fill(half, new Rectangle(110, 110, 10, 20), 30);
            work.Process(half);
            Assert.Equal(200, work.ResultValue);
            Assert.False(work.IsResult);
            Assert.True(Painted(work) > 0);

            // Counting the bright part instead gives the 3600-pixel ROI less the 400 dark pixels.
            work.AreaColor = COLOR_MODE.BRIGHT_ON_DARK;
            work.Process(master);
            Assert.Equal(3600 - 400, work.ResultValue);

            // One PresenceArea for two steps: each step keeps the points of its own frame.
            var area = new ImageLib.Algorithm.PresenceArea();
            // The second step copies the first one's threshold but not its colour mode. On the
            // half frame it therefore counts the 200 dark pixels, while the first step, now
            // bright-on-dark, counts 3200 on the master.
            var other = new Work(WORK_TYPE.WORK_PRESENCE_AREA, new RectangleROI(Images.Width, Images.Height, 0, false, Box(100, 100, 60, 60))) { BrightThreshold = work.BrightThreshold };
            // Each frame is cropped to the ROI's aligned pixel bound. The result points land on
            // the Work passed in, so the shared PresenceArea does not mix the two steps.
            area.Process(master.Clone(work.SingleROI.AlignedPixelPointsBound, master.PixelFormat), work);
            area.Process(half.Clone(work.SingleROI.AlignedPixelPointsBound, half.PixelFormat), other);
            Assert.Equal(3200, work.ResultPoints.Count);
            Assert.Equal(200, other.ResultPoints.Count);
        }

        [Fact]
        public void PresenceEdgeFindsTheEdgeAndItsAngleAndATurnedEdgeFails()
        {
            // J4: an edge at 30 degrees (y up) through (200, 220), crossed by a horizontal arrow at y = 219.5.
            double t = Math.PI / 6;
            // Gives the signed distance of a pixel from the edge line through (200, 220), with
            // normal (sin 30, cos 30). Pixels at a positive distance are painted bright.
            Func<int, int, double> distance = (x, y) => (x - 200) * Math.Sin(t) + (y - 220) * Math.Cos(t);
            var master = Images.Grey(30);
            Images.Paint(master, (x, y) => distance(x, y) > 0, 200);
            // The 60x40 box spans rows 200 to 239, so the arrow through its middle runs at y =
            // 219.5. Across the 60 columns the edge shifts by 60 tan 30 = 34.6 rows, hence about
            // 34 crossed rows.
            var work = new Work(WORK_TYPE.WORK_PRESENCE_EDGE, new ArrowROI(Images.Width, Images.Height, Box(170, 200, 60, 40)));

            work.Teach(master);
            Assert.Equal(ERROR_MESSAGE.ERROR_NONE, work.ErrorMessage);
            // The found angle may be up to one degree below 30.
            Assert.InRange(work.ResultValue, 29, 30);
            Assert.Equal(219.5f, work.EdgeAY);
            // The edge's x on the arrow, rounded, must lie within one pixel of the line at row
            // 220.
            Assert.InRange(distance((int)Math.Round(work.EdgeAX), 220), -1.0, 1.0);
            Assert.True(work.IsResult);
            // The line points lie on the edge and cover most of the ~34 rows it crosses in the ROI.
            Rectangle bound = work.SingleROI.AlignedPixelPointsBound;
            Assert.True(work.ResultPoints.Count >= 25, "line points: " + work.ResultPoints.Count);
            // Result points are relative to the ROI bound, so the bound's corner is added back
            // before measuring their distance to the edge.
            Assert.All(work.ResultPoints, p => Assert.InRange(distance(bound.X + p.X, bound.Y + p.Y), -1.5, 1.5));

            // The edge turned upright, between x = 199 and 200.
            var upright = Images.Grey(30);
            // An upright edge, bright for x >= 200, gives 90 degrees, far from the taught 30, so
            // the step fails.
            Images.Paint(upright, (x, y) => x >= 200, 200);
            work.Process(upright);
            Assert.Equal(90, work.ResultValue);
            Assert.InRange(work.EdgeAX, 199f, 200.5f);
            Assert.False(work.IsResult);
            Assert.True(Painted(work) > 0);
        }

        [Fact]
        public void MeasureLengthBetweenTwoEdgesAndAShorterPartFails()
        {
            // J5: a bright bar from x = 200 to 299: its edges lie 100 px apart.
            var master = Images.Grey(30);
            // The bar covers columns 200 to 299, so the left edge lies near x = 200 and the right
            // one near 299.5, about 100 pixels apart.
            Images.Fill(master, new Rectangle(200, 150, 100, 200), 200);
            // Arrow A runs from x = 170 to 229 across the left edge. The width of -60 makes arrow
            // B run from 330 to 269 across the right edge, so both arrows come from outside the
            // bar.
            var arrows = new DoubleArrowROI(Images.Width, Images.Height,
                new ArrowROI(Images.Width, Images.Height, Box(170, 230, 60, 40)),
                new ArrowROI(Images.Width, Images.Height, Box(330, 230, -60, 40)));   // B runs leftwards from x = 330
            var work = new Work(WORK_TYPE.WORK_MEASURE_LENGTH, arrows);

            work.Teach(master);
            Assert.Equal(ERROR_MESSAGE.ERROR_NONE, work.ErrorMessage);
            Assert.InRange(work.EdgeAX, 199f, 200.5f);
            Assert.InRange(work.EdgeBX, 298.5f, 300f);
            Assert.InRange(work.ResultValue, 99, 100);
            Assert.True(work.IsResult);

            var shorter = Images.Grey(30);
            // An 80-wide bar ends at column 279, so the length drops to about 80 and leaves the
            // taught range.
            Images.Fill(shorter, new Rectangle(200, 150, 80, 200), 200);
            work.Process(shorter);
            Assert.InRange(work.ResultValue, 79, 80);
            Assert.False(work.IsResult);
            Assert.True(Painted(work) > 0);
        }

        [Fact]
        public void MeasureAngleBetweenTwoFittedLinesAndAnOpenedCornerFails()
        {
            // J6: a bright quadrant with its corner at (300, 200): a vertical and a horizontal edge.
            var master = Images.Grey(30);
            // The bright quadrant x >= 300, y >= 200 gives a vertical edge at x = 300 and a
            // horizontal one at y = 200.
            Images.Paint(master, (x, y) => x >= 300 && y >= 200, 200);
            // Arrow A spans x 270 to 329 on rows 280 to 319, so it crosses only the vertical edge.
            // Arrow B, given point by point, spans rows 170 to 229 at columns 380 to 420 and
            // crosses only the horizontal edge.
            var arrowA = new ArrowROI(Images.Width, Images.Height, Box(270, 280, 60, 40));
            var arrowB = new ArrowROI(Images.Width, Images.Height,
                new[] { new PointF(420, 170), new PointF(420, 229), new PointF(380, 229), new PointF(380, 170) });
            var work = new Work(WORK_TYPE.WORK_MEASURE_ANGLE, new DoubleArrowROI(Images.Width, Images.Height, arrowA, arrowB));

            work.Teach(master);
            Assert.Equal(ERROR_MESSAGE.ERROR_NONE, work.ErrorMessage);
            Assert.Equal(90, work.ResultValue);
            // The two fitted lines meet at the quadrant's corner.
            Assert.InRange(work.IntersectionAX, 299f, 300.5f);
            Assert.InRange(work.IntersectionAY, 199f, 200.5f);
            Assert.True(work.IsResult);

            // The second edge turned by 30 degrees about (400, 200): the corner opens to 120.
            var opened = Images.Grey(30);
            // The lower boundary becomes y = 200 - (x - 400) tan 30, which still passes (400, 200)
            // under arrow B. Extended to x = 300, it meets the vertical edge at y = 257.7, and the
            // corner opens to 120 degrees.
            Images.Paint(opened, (x, y) => x >= 300 && y >= 200 - (x - 400) * Math.Tan(Math.PI / 6), 200);
            work.Process(opened);
            Assert.InRange(work.ResultValue, 119, 120);
            Assert.InRange(work.IntersectionAY, 256.5f, 258.8f);   // 200 + 100 tan 30
            Assert.False(work.IsResult);
            Assert.True(Painted(work) > 0);
        }

        [Fact]
        public void MeasureDiameterFindsTheCircleBetweenTheRingsAndASmallerOneFails()
        {
            // J7: a disc of radius 50 at (300, 240) inside a ring of radii 30 and 70 placed by its constructor.
            var master = Images.Grey(30);
            // The disc is painted smoothly within the 121x121 box that bounds it. Its radius of 50
            // gives a diameter of about 100.
            Images.PaintSmooth(master, (x, y) => (x - 300) * (x - 300) + (y - 240) * (y - 240) <= 50 * 50, 200, new Rectangle(240, 180, 121, 121));
            var ring = new ConcentricCircleROI(Images.Width, Images.Height, new Point(300, 240), 70, 30);
            var work = new Work(WORK_TYPE.WORK_MEASURE_DIAMETER, ring);
            // The range comes from the ring alone, before any Teach. 61 and 141 equal 2 * 30 + 1
            // and 2 * 70 + 1, the pixel diameters of the inner and outer circles.
            Assert.Equal(61, work.MinThreshold);
            Assert.Equal(141, work.MaxThreshold);

            work.Teach(master);
            Assert.Equal(ERROR_MESSAGE.ERROR_NONE, work.ErrorMessage);
            Assert.InRange(work.CircleCenterX, 299, 301);
            Assert.InRange(work.CircleCenterY, 239, 241);
            Assert.InRange(work.ResultValue, 98, 101);
            Assert.True(work.IsResult);

            // The part grown to radius 60 and moved to (305, 235): still within the ring.
            var grown = Images.Grey(30);
            // Moved by (5, -5), about 7 pixels, a radius-60 circle spans from about 53 to 67
            // pixels from the ring's centre, between radii 30 and 70. Its diameter of 120 lies
            // inside 61 to 141, so the step passes.
            Images.PaintSmooth(grown, (x, y) => (x - 305) * (x - 305) + (y - 235) * (y - 235) <= 60 * 60, 200, new Rectangle(235, 165, 141, 141));
            work.Process(grown);
            Assert.InRange(work.CircleCenterX, 304, 306);
            Assert.InRange(work.CircleCenterY, 234, 236);
            Assert.InRange(work.ResultValue, 118, 121);
            // Roundness is bounded only loosely, from 70 to 100.
            Assert.InRange(work.Roundness, 70, 100);
            Assert.True(work.IsResult);
            Assert.True(Painted(work) > 0);

            // A part of radius 20 lies inside the inner ring: no circle between the rings.
            var small = Images.Grey(30);
            // A radius-20 disc stays inside the inner radius of 30, so no edge is found between
            // the rings and the step reports an error.
            Images.PaintSmooth(small, (x, y) => (x - 300) * (x - 300) + (y - 240) * (y - 240) <= 20 * 20, 200, new Rectangle(270, 210, 61, 61));
            work.Process(small);
            Assert.NotEqual(ERROR_MESSAGE.ERROR_NONE, work.ErrorMessage);
            Assert.False(work.IsResult);
        }

        /// <summary>
        /// Each row gives the expected means of the taught patch in one colour space. RGB keeps
        /// (200, 40, 40). For HSV, hue is 0, saturation is (200 - 40) / 200 * 255 = 204 and value
        /// is 200.
        /// </summary>
        [Theory]
        [InlineData(COLOR_SPACE.RGB, 200, 40, 40)]
        [InlineData(COLOR_SPACE.CIELab, 44.17, 60.87, 40.84)]
        [InlineData(COLOR_SPACE.HSV, 0, 204, 200)]     // H in 0..180 (2 degrees a step)
        public void ColorIdentificationDistanceToTheTaughtColour(COLOR_SPACE space, double a, double b, double c)
        {
            // J10: a patch of (200, 40, 40) is taught; a near red passes, green fails.
            var work = new Work(WORK_TYPE.WORK_COLOR_IDENTIFICATION, new RectangleROI(Images.Width, Images.Height, 0, false, Box(100, 100, 60, 60)));
            work.ColorSpace = space;

            work.Teach(Images.Rgb(Color.FromArgb(200, 40, 40)));
            // Means are compared to one decimal place.
            Assert.Equal(a, work.ColorTargetValue.MeanA, 1);
            Assert.Equal(b, work.ColorTargetValue.MeanB, 1);
            Assert.Equal(c, work.ColorTargetValue.MeanC, 1);
            Assert.Equal(0, work.ResultValue);
            Assert.True(work.IsResult);

            Bitmap near = Images.Rgb(Color.FromArgb(205, 45, 40));
            work.Process(near);
            // A slight change of (5, 5, 0) gives a distance between 1 and 19, and the step passes.
            // The green patch below scores 20 or more and fails.
            Assert.InRange(work.ResultValue, 1, 19);
            Assert.True(work.IsResult);
            // Kept so that the result on the copied bitmap can be compared with the one on the
            // original.
            int nearValue = work.ResultValue;
            work.Process(new Bitmap(near));     // 32bpp ARGB reads the same colour
            Assert.Equal(nearValue, work.ResultValue);

            work.Process(Images.Rgb(Color.FromArgb(40, 200, 40)));
            Assert.True(work.ResultValue >= 20);
            Assert.False(work.IsResult);
            Assert.True(Painted(work) > 0);
        }

        [Fact]
        public void HousekeepingCloneConvertResetCountersAndTag()
        {
            // J13: a disc of 200 (radius 32) on black; a 61x61 rectangle around it also holds black corners.
            var frame = Images.Grey(0);
            // A disc of radius 32 about (130, 130), the centre of the 61x61 ROI that spans 100 to
            // 160.
            Func<int, int, bool> disc = (x, y) => (x - 130) * (x - 130) + (y - 130) * (y - 130) <= 32 * 32;
            Images.Paint(frame, disc, 200);
            // Counts the disc's pixels inside the ROI. The expected mean is 200 times that count
            // over 3721 pixels, in integer division.
            int inside = Enumerable.Range(100, 61).Sum(x => Enumerable.Range(100, 61).Count(y => disc(x, y)));
            var work = new Work(WORK_TYPE.WORK_PRESENCE_BRIGHTNESS, new RectangleROI(Images.Width, Images.Height, 0, false, Box(100, 100, 61, 61)));

            work.Teach(frame);
            Assert.Equal(200 * inside / (61 * 61), work.ResultValue);
            // Cloned straight after Teach, which counts as one pass, so the clone starts with that
            // rectangle and one pass.
            var clone = (Work)work.Clone();

            // Rectangle -> circle (radius 30) -> polygon: only the disc is measured now, outside the taught window.
            work.ROITypeConvertTo(ROI_TYPE.CIRCLE);
            Assert.Equal(ROI_TYPE.CIRCLE, work.ROI.Type);
            work.Process(frame);
            Assert.Equal(200, work.ResultValue);
            Assert.False(work.IsResult);
            // The polygon made from the circle also lies inside the disc, giving 200 and a second
            // fail.
            work.ROITypeConvertTo(ROI_TYPE.POLYGON);
            Assert.Equal(ROI_TYPE.POLYGON, work.ROI.Type);
            work.Process(frame);
            Assert.Equal(200, work.ResultValue);
            Assert.Equal(1, work.PassCount);
            Assert.Equal(2, work.FailCount);
            // The text shows passes/fails with the pass share of all runs: 1 of 3 is 33.3 %.
            Assert.Equal("1/2(33.3%)", work.BindingStatisticText);

            // The clone kept its own rectangle and counters.
            Assert.Equal(ROI_TYPE.RECTANGLE, clone.ROI.Type);
            clone.Process(frame);
            Assert.Equal(200 * inside / (61 * 61), clone.ResultValue);
            Assert.True(clone.IsResult);
            Assert.Equal(2, clone.PassCount);
            // The original's pass count did not move when the clone passed.
            Assert.Equal(1, work.PassCount);

            // The tag (icon, index, gauge, value) is painted beside the ROI in View mode.
            work.Index = 0;
            // With the tag hidden, the same drawing paints fewer pixels.
            Assert.True(Painted(work) > Painted(work, tagVisible: false));

            // A fresh step (empty gauge range) keeps its value bar inside the gauge, none below it.
            var fresh = new Work(WORK_TYPE.WORK_PRESENCE_BRIGHTNESS, new RectangleROI(Images.Width, Images.Height, 0, false, Box(100, 100, 61, 61)));
            fresh.Process(frame);
            // Places a 31x102 tag. The checked 6x20 area starts 106 pixels below the tag's top,
            // past its 102-pixel height, and must stay black.
            Point tag = fresh.ROI.CalcTagLocation(new Size(31, 102));
            Assert.Equal(0, Painted(fresh, area: new Rectangle(tag.X + 5, tag.Y + 106, 6, 20)));

            // The reset clears the result value and verdict but not the counters: FailCount stays
            // 2.
            work.ResultParameterReset();
            Assert.Equal(0, work.ResultValue);
            Assert.False(work.IsResult);
            Assert.Equal(2, work.FailCount);

            // Names are indexed by the enum value. The loop checks that an icon and a name exist
            // for every WORK_TYPE value.
            Assert.Equal("Brightness", Work.WorkTypeNames[(int)work.Type]);
            Assert.Equal("Bri", work.TypeAbbriviation);
            foreach (WORK_TYPE type in Enum.GetValues(typeof(WORK_TYPE)))
            {
                Assert.NotNull(Work.WorkIcons[(int)type]);
                Assert.NotNull(Work.WorkTypeNames[(int)type]);
            }
        }
    }
}
