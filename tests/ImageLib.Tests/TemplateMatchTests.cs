/*
 * Tests template matching and alignment on synthetic 8bpp frames. Textured builds a reproducible
 * smooth random frame from a seed. The tests cut a template from that frame at a known spot and
 * run Matching, through the Match helper, in both shrink modes, checking the found corner and the
 * similarity range. A frame from another seed serves as one that lacks the template. PaintPattern
 * draws an asymmetric pattern turned by a given angle, so Alignment can be checked for both
 * position and angle.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using ImageLib.Algorithm;
using ImageLib.EnumType;
using ImageLib.Params;
using Xunit;

namespace ImageLib.Tests
{
    public class TemplateMatchTests
    {
        // A 752x480 8bpp frame of smooth random texture: random levels every 16 pixels, bilinear between.
        private static Bitmap Textured(int seed)
        {
            var random = new Random(seed);
            // The grid has two more cells than the pixel count divided by 16 in each direction, so
            // the gx + 1 and gy + 1 lookups stay inside the grid at the right and bottom edges.
            var grid = new byte[Images.Height / 16 + 2, Images.Width / 16 + 2];
            for (int gy = 0; gy < grid.GetLength(0); gy++)
                for (int gx = 0; gx < grid.GetLength(1); gx++)
                    grid[gy, gx] = (byte)random.Next(20, 236);
            Bitmap bmp = Images.Grey(0);
            var data = bmp.LockBits(new Rectangle(0, 0, bmp.Width, bmp.Height), ImageLockMode.ReadWrite, bmp.PixelFormat);
            // The buffer is sized by Stride, not Width, because locked rows may be padded; the
            // padding bytes stay zero.
            var bytes = new byte[data.Stride * bmp.Height];
            for (int y = 0; y < bmp.Height; y++)
                for (int x = 0; x < bmp.Width; x++)
                {
                    int gx = x / 16, gy = y / 16;
                    // fx and fy are the position inside a 16-pixel cell, from 0 to 15/16; for x =
                    // 24, gx = 1 and fx = 0.5, so the pixel is the mean of grid columns 1 and 2.
                    double fx = x / 16.0 - gx, fy = y / 16.0 - gy;
                    bytes[y * data.Stride + x] = (byte)((1 - fy) * ((1 - fx) * grid[gy, gx] + fx * grid[gy, gx + 1])
                                                        + fy * ((1 - fx) * grid[gy + 1, gx] + fx * grid[gy + 1, gx + 1]));
                }
            // The whole buffer, padding included, is copied in before UnlockBits, which ends the
            // access through Scan0.
            System.Runtime.InteropServices.Marshal.Copy(bytes, 0, data.Scan0, bytes.Length);
            bmp.UnlockBits(data);
            return bmp;
        }

        private static Work Match(bool shrink, Bitmap frame, Bitmap template)
        {
            var work = new Work(WORK_TYPE.WORK_MATCH_SAD);
            var matching = new Matching(work.MatchAlgorithm);
            // The shrink flag only chooses the overload with the extra true argument; either run
            // must return ERROR_NONE.
            ERROR_MESSAGE error = shrink ? matching.Process(frame, template, work, new LookUpTables(), true)
                                         : matching.Process(frame, template, work, new LookUpTables());
            Assert.Equal(ERROR_MESSAGE.ERROR_NONE, error);
            return work;
        }

        [Fact]
        public void J24_MatchingFindsTemplateCutFromTexturedFrame()
        {
            Bitmap frame = Textured(1);
            Bitmap template = frame.Clone(new Rectangle(280, 160, 60, 40), PixelFormat.Format8bppIndexed);
            foreach (bool shrink in new[] { true, false })
            {
                Work work = Match(shrink, frame, template);
                Assert.Equal(new Point(280, 160), new Point(work.MatchX, work.MatchY));
                Assert.InRange(work.Similarity, 90, 100);
            }
        }

        [Fact]
        public void MatchingOfFrameWithoutTemplateGivesLowSimilarity()
        {
            // The template comes from the seed-1 frame but is searched for in a seed-2 frame.
            Bitmap template = Textured(1).Clone(new Rectangle(280, 160, 60, 40), PixelFormat.Format8bppIndexed);
            foreach (bool shrink in new[] { true, false })
                Assert.InRange(Match(shrink, Textured(2), template).Similarity, 0, 30);
        }

        [Fact]
        public void MatchingReachesTheLastPlacementInTheCorner()
        {
            Bitmap frame = Textured(1);
            // 692 + 60 = 752 and 440 + 40 = 480, so the template ends exactly at the frame's
            // bottom-right corner, the last placement a search can reach.
            Bitmap template = frame.Clone(new Rectangle(692, 440, 60, 40), PixelFormat.Format8bppIndexed);
            Work work = Match(false, frame, template);
            Assert.Equal(new Point(692, 440), new Point(work.MatchX, work.MatchY));
            Assert.Equal(100, work.Similarity);
        }

        // Around (cx, cy), turned counterclockwise on screen by degrees, edges smoothed: a bar of 200 along
        // +x, a disc of 200 up-left and a block of 140 below.
        private static void PaintPattern(Bitmap bmp, int cx, int cy, double degrees)
        {
            double a = degrees * Math.PI / 180, c = Math.Cos(a), s = Math.Sin(a);
            // u and v are a pixel's offset from (cx, cy), expressed along the pattern's turned
            // axes.
            Func<double, double, double> u = (x, y) => (x - cx) * c - (y - cy) * s;
            Func<double, double, double> v = (x, y) => (x - cx) * s + (y - cy) * c;
            var area = new Rectangle(cx - 50, cy - 50, 101, 101);
            Images.PaintSmooth(bmp, (x, y) => u(x, y) >= 0 && u(x, y) <= 40 && Math.Abs(v(x, y)) <= 6, 200, area);
            Images.PaintSmooth(bmp, (x, y) => Math.Pow(u(x, y) + 20, 2) + Math.Pow(v(x, y) + 20, 2) <= 81, 200, area);
            Images.PaintSmooth(bmp, (x, y) => Math.Abs(u(x, y)) <= 6 && v(x, y) >= 18 && v(x, y) <= 32, 140, area);
        }

        [Fact]
        public void J25_AlignmentFindsPatternTurnedBy30Degrees()
        {
            Bitmap template = Images.Grey(60, 105, 105);
            PaintPattern(template, 52, 52, 0);
            Bitmap frame = Images.Grey(60);
            PaintPattern(frame, 300, 220, 30);
            var work = new Work(WORK_TYPE.WORK_MATCH_CIRCULAR);
            var alignment = new Alignment();

            Assert.Equal(ERROR_MESSAGE.ERROR_NONE, alignment.Process(frame, template, work, new LookUpTables()));
            // Expected corner is the frame centre (300, 220) minus the template centre (52, 52).
            Assert.Equal(new Point(248, 168), alignment.Match);
            Assert.Equal(new Point(248, 168), new Point(work.MatchX, work.MatchY));
            // MatchAngle is in radians; converted to degrees, it must lie within 3 degrees of the
            // painted 30.
            Assert.InRange(work.MatchAngle * 180 / Math.PI, 27.0, 33.0);
            Assert.InRange(alignment.Similarity, 80, 100);
        }
    }
}
