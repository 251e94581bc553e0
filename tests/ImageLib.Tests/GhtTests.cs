/*
 * Tests generalized Hough alignment end to end. A bright L with smoothed edges is taught as a
 * template at (360, 240) and must be found again after a shift and a 15 degree turn, both through
 * a Work step and through each LevelGHT search on pyramid levels 0 to 2. TaughtStep builds the
 * taught step that each test starts from. A second Work step takes the first step's AlignInfo, so
 * its region follows the found shape. Other cases check failure on frames without the L, a clone
 * that runs apart from its source, and the error for an untaught step.
 */
using System;
using System.Drawing;
using System.Linq;
using ImageLib.Algorithm;
using ImageLib.EnumType;
using ImageLib.Functions.ROI;
using ImageLib.Params;
using Xunit;

namespace ImageLib.Tests
{
    public class GhtTests
    {
        private static readonly Rectangle Frame = new Rectangle(0, 0, Images.Width, Images.Height);

        /// <summary>
        /// An L: 120x80 around (cx, cy) less its lower right quarter, turned by degrees
        /// (counter-clockwise on screen), bright on dark.
        /// </summary>
        private static Bitmap LFrame(int cx, int cy, double degrees)
        {
            // The angle is turned into its cosine and sine once, before the per-subpixel test
            // runs.
            double c = Math.Cos(degrees * Math.PI / 180), s = Math.Sin(degrees * Math.PI / 180);
            var bmp = Images.Grey(40);
            Images.PaintSmooth(bmp, (x, y) =>
            {
                // u and v rotate the offset from (cx, cy) into the L's own axes. A point is inside
                // when |u| <= 60 and |v| <= 40, outside the cut-out where u > 10 and v > 0.
                double u = (x - cx) * c - (y - cy) * s, v = (x - cx) * s + (y - cy) * c;
                return Math.Abs(u) <= 60 && Math.Abs(v) <= 40 && !(u > 10 && v > 0);
            }, 200, new Rectangle(cx - 80, cy - 80, 160, 160));
            return bmp;
        }

        /// <summary>A GHT alignment step taught on the L at (360, 240); the whole frame is searched.</summary>
        private static Work TaughtStep()
        {
            // The template rectangle runs from 290 to 430 and from 190 to 290, centred on (360,
            // 240). It leaves 10 px around the 120x80 L.
            var template = new RectangleROI(Frame, true, new Rectangle(290, 190, 140, 100));
            var ght = new Work(WORK_TYPE.WORK_ALIGNMENT_GHT, new TemplateSearchROI(Images.Width, Images.Height, template));
            ght.ROI.Mode = ROI_Mode.View;
            ght.Teach(LFrame(360, 240, 0));
            return ght;
        }

        [Fact]
        public void AlignmentFindsTheShiftedTurnedTemplateAndASecondStepFollows()
        {
            // J9
            Work ght = TaughtStep();
            Assert.Equal(ERROR_MESSAGE.ERROR_NONE, ght.ErrorMessage);
            // On its own teach image the step scores 100 at the taught centre.
            Assert.Equal(100, ght.Similarity);
            Assert.Equal(new Point(360, 240), new Point(ght.MatchX, ght.MatchY));
            Assert.InRange(ght.ResultPoints.Count, 200, 1000);
            // Every result point lies inside the template rectangle less 5 px on each side.
            Assert.All(ght.ResultPoints, p => Assert.True(p.X >= 295 && p.X <= 425 && p.Y >= 195 && p.Y <= 285, p.ToString()));
            var canvas = Images.Canvas();
            using (var g = Graphics.FromImage(canvas))
                ght.Draw(g);
            Point edge = ght.ResultPoints.First(p => p.X < 320);
            // Draw paints result points blue; one point left of x = 320 is sampled on the canvas.
            Assert.Equal(Color.Blue.ToArgb(), canvas.GetPixel(edge.X, edge.Y).ToArgb());

            // A second step on the L's lower left arm.
            var master = LFrame(360, 240, 0);
            // The rectangle 310 to 340 by 250 to 270 lies in the arm where u runs from -50 to -20
            // and v from 10 to 30.
            var arm = new Work(WORK_TYPE.WORK_PRESENCE_BRIGHTNESS, new RectangleROI(Frame, false, new Rectangle(310, 250, 30, 20)));
            arm.ROI.Mode = ROI_Mode.View;
            arm.Teach(master);

            // The L is moved by (+30, -20) and turned 15 degrees.
            var moved = LFrame(390, 220, 15);
            ght.Process(moved);
            Assert.True(ght.IsResult);
            Assert.InRange(ght.MatchX, 388, 392);
            Assert.InRange(ght.MatchY, 218, 222);
            // MatchAngle is in radians; converted to degrees it must fall within 14 to 16.
            Assert.InRange(ght.MatchAngle * 180 / Math.PI, 14, 16);
            // With the alignment passed on, the arm's region must land on the bright arm of the
            // moved L, which reads 200.
            arm.ROI.AlignInfo = ght.ROI.AlignInfo;
            arm.Process(moved);
            Assert.Equal(200, arm.ResultValue);
            Assert.True(arm.IsResult);
        }

        [Fact]
        public void FramesWithoutTheShapeFailAndACloneRunsOnItsOwnTable()
        {
            Work ght = TaughtStep();
            var copy = (Work)ght.Clone();
            var disc = Images.Grey(40);
            // The disc of radius 50 at (380, 240) is bright but has no L-shaped edge.
            Images.PaintSmooth(disc, (x, y) => (x - 380) * (x - 380) + (y - 240) * (y - 240) <= 50 * 50, 200, Frame);
            copy.Process(disc);
            Assert.False(copy.IsResult);
            Assert.True(copy.Similarity < ght.BrightThreshold);
            // The copy's runs leave the original's match and votes unchanged.
            Assert.Equal(new Point(360, 240), ght.GHT.Match);
            // The level-0 votes equal the overall maximum vote.
            Assert.Equal(100, ght.GHT.LevelGHT[0].MaxVotes * 100 / ght.GHT.MaxVote);

            copy.Process(Images.Grey(40));
            Assert.False(copy.IsResult);
            var template = new RectangleROI(Frame, true, new Rectangle(290, 190, 140, 100));
            var untaught = new Work(WORK_TYPE.WORK_ALIGNMENT_GHT, new TemplateSearchROI(Images.Width, Images.Height, template));
            untaught.Process(disc);
            // A step that was never taught reports a missing template instead of a result.
            Assert.Equal(ERROR_MESSAGE.ERROR_TEMPLATE_NULL, untaught.ErrorMessage);
        }

        [Fact]
        public void EachLevelMethodFindsTheTurnedLOnPaddedRows()
        {
            Work ght = TaughtStep();
            GHT g = ght.GHT;
            // pad adds 3 zero bytes to each row, so every search below runs with stride = width +
            // 3.
            Func<byte[], int, int, byte[]> pad = (packed, w, h) => Images.Buffer(w + 3, h, (x, y) => x < w ? packed[y * w + x] : (byte)0);
            // at level 0 a table of 256 entries, which do not divide 360 degrees, runs as well
            var entries256 = new LevelGHT(256) { MaxMagnitude = g.LevelGHT[0].MaxMagnitude };
            // The second group of four numbers is the template rectangle's corners; the first
            // group encloses it with 4 px more on each side.
            Assert.Equal(ERROR_MESSAGE.ERROR_NONE, entries256.RegisterRTable(Functions.Functions.BitmapToBytes(LFrame(360, 240, 0)), Images.Width, Images.Height, Images.Width,
                286, 186, 434, 294, 290, 190, 430, 290, 0, g.MinThreshold, g.MaxThreshold, EDGE_DIRECTION.EDGE_DIRECTION_CURVE, EDGE_CONTRAST.EDGE_CONTRAST_LOW));

            byte[] image = Functions.Functions.BitmapToBytes(LFrame(390, 220, 15));
            int width = Images.Width, height = Images.Height, stride = width;
            for (int level = 0; level <= 2; level++)
            {
                if (level > 0)
                    image = new ImagePyramid().Process(image, ref width, ref height, ref stride);
                byte[] rows = pad(image, width, height);
                var area = new[] { new Point(0, 0), new Point(width - 1, 0), new Point(width - 1, height - 1), new Point(0, height - 1) };
                foreach (LevelGHT table in level == 0 ? new[] { entries256, g.LevelGHT[0] } : new[] { g.LevelGHT[level] })
                foreach (Action run in new Action[]
                {
                    // level 0 searches an angle range around the reference point
                    () => table.ProcessGHT(rows, width, height, width + 3, 0, 0, width, height, area, 390, 220, level == 2 ? 180 : 10, level == 2 ? 180 : 20, g.MinThreshold, g.MaxThreshold, level),
                    () => table.ProcessGHTSurface(rows, width, height, width + 3, 0, 0, width, height, 0, 0, width, height, 10, 20, g.MinThreshold, g.MaxThreshold, level),
                    () => table.ProcessGHTRange(rows, width, height, width + 3, 0, 0, width, height, 0, 0, width, height, 10, 20, g.MinThreshold, g.MaxThreshold, level),
                })
                {
                    run();
                    // At level 1 the centre must be within 3 px of 390 >> 1 = 195 and 220 >> 1 =
                    // 110.
                    Assert.InRange(table.MatchX, (390 >> level) - 3, (390 >> level) + 3);
                    Assert.InRange(table.MatchY, (220 >> level) - 3, (220 >> level) + 3);
                    // The found turn must read 12 to 17 degrees at every level.
                    Assert.InRange(table.Angle * 180 / Math.PI, 12, 17);
                    Assert.True(table.MaxVotes > 0);
                }
            }

            // ProcessFast on the unturned L, over 280 to 440 by 180 to 300, must find the taught
            // centre exactly.
            g.LevelGHT[0].ProcessFast(pad(Functions.Functions.BitmapToBytes(LFrame(360, 240, 0)), Images.Width, Images.Height), Images.Width, Images.Height, Images.Width + 3,
                280, 180, 440, 300, 50, 0, 360, 240, new LookUpTables());
            Assert.Equal(new Point(360, 240), new Point((int)g.LevelGHT[0].MatchX, (int)g.LevelGHT[0].MatchY));
        }
    }
}
