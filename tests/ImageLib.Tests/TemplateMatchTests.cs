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
            var grid = new byte[Images.Height / 16 + 2, Images.Width / 16 + 2];
            for (int gy = 0; gy < grid.GetLength(0); gy++)
                for (int gx = 0; gx < grid.GetLength(1); gx++)
                    grid[gy, gx] = (byte)random.Next(20, 236);
            Bitmap bmp = Images.Grey(0);
            var data = bmp.LockBits(new Rectangle(0, 0, bmp.Width, bmp.Height), ImageLockMode.ReadWrite, bmp.PixelFormat);
            var bytes = new byte[data.Stride * bmp.Height];
            for (int y = 0; y < bmp.Height; y++)
                for (int x = 0; x < bmp.Width; x++)
                {
                    int gx = x / 16, gy = y / 16;
                    double fx = x / 16.0 - gx, fy = y / 16.0 - gy;
                    bytes[y * data.Stride + x] = (byte)((1 - fy) * ((1 - fx) * grid[gy, gx] + fx * grid[gy, gx + 1])
                                                        + fy * ((1 - fx) * grid[gy + 1, gx] + fx * grid[gy + 1, gx + 1]));
                }
            System.Runtime.InteropServices.Marshal.Copy(bytes, 0, data.Scan0, bytes.Length);
            bmp.UnlockBits(data);
            return bmp;
        }

        private static Work Match(bool shrink, Bitmap frame, Bitmap template)
        {
            var work = new Work(WORK_TYPE.WORK_MATCH_SAD);
            var matching = new Matching(work.MatchAlgorithm);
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
            Bitmap template = Textured(1).Clone(new Rectangle(280, 160, 60, 40), PixelFormat.Format8bppIndexed);
            foreach (bool shrink in new[] { true, false })
                Assert.InRange(Match(shrink, Textured(2), template).Similarity, 0, 30);
        }

        [Fact]
        public void MatchingReachesTheLastPlacementInTheCorner()
        {
            Bitmap frame = Textured(1);
            Bitmap template = frame.Clone(new Rectangle(692, 440, 60, 40), PixelFormat.Format8bppIndexed);
            Work work = Match(false, frame, template);
            Assert.Equal(new Point(692, 440), new Point(work.MatchX, work.MatchY));
            Assert.Equal(100, work.Similarity);
        }

        // A bright disc with an arm along +x around (cx, cy) on a dark ground, turned counterclockwise
        // on screen by degrees.
        private static void PaintKey(Bitmap bmp, int cx, int cy, double degrees)
        {
            double a = degrees * Math.PI / 180, c = Math.Cos(a), s = Math.Sin(a);
            Images.Paint(bmp, (x, y) =>
            {
                double u = (x - cx) * c - (y - cy) * s, v = (x - cx) * s + (y - cy) * c;
                return u * u + v * v <= 20 * 20 || (u >= 0 && u <= 48 && v >= -7 && v <= 7);
            }, 220);
        }

        [Fact]
        public void J25_AlignmentFindsEdgeTemplateTurnedBy30Degrees()
        {
            Bitmap template = Images.Grey(30, 100, 100);
            PaintKey(template, 50, 50, 0);
            Bitmap frame = Images.Grey(30);
            PaintKey(frame, 303 + 50, 206 + 50, 30);
            var work = new Work(WORK_TYPE.WORK_ALIGNMENT_SAD);
            var alignment = new Alignment();

            Assert.Equal(ERROR_MESSAGE.ERROR_NONE, alignment.Process(frame, template, work, new LookUpTables()));
            Assert.Equal(new Point(303, 206), alignment.Match);
            Assert.Equal(new Point(303, 206), new Point(work.MatchX, work.MatchY));
            Assert.InRange(work.MatchAngle * 180 / Math.PI, 28.0, 32.0);
            Assert.InRange(alignment.Similarity, 90, 100);
        }
    }
}
