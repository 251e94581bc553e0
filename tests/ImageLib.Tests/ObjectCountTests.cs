/*
 * Checks the object-count step on a frame of dark squares on a bright field. Teach counts the
 * squares that pass the size filter and sets the pass range to exactly that count. The View
 * drawing marks each found blob. A frame with two extra squares fails, and processing the master
 * again passes.
 */
using System.Drawing;
using System.Linq;
using ImageLib.EnumType;
using ImageLib.Functions.ROI;
using ImageLib.Params;
using Xunit;

namespace ImageLib.Tests
{
    public class ObjectCountTests
    {
        // Dark squares on a bright field, each given as (left, top, side); centre = left + (side - 1) / 2.
        private static readonly int[][] Blobs =
        {
            new[] { 100, 100, 12 }, new[] { 200, 120, 20 }, new[] { 330, 200, 31 },
            new[] { 480, 150, 15 }, new[] { 560, 300, 40 },
        };

        /// <summary>
        /// Builds a frame with the five listed blobs, one 7x7 speck, and extraBlobs 14x14 squares
        /// 60 pixels apart along row 380. Each extra square has 196 pixels, so it passes the
        /// filter.
        /// </summary>
        private static Bitmap Frame(int extraBlobs)
        {
            Bitmap frame = Images.Grey(220);
            foreach (int[] b in Blobs)
                Images.Fill(frame, new Rectangle(b[0], b[1], b[2], b[2]), 20);
            // Under the size filter (7 x 7 = 49 <= 100): never counted.
            Images.Fill(frame, new Rectangle(250, 350, 7, 7), 20);
            for (int i = 0; i < extraBlobs; i++)
                Images.Fill(frame, new Rectangle(120 + 60 * i, 380, 14, 14), 20);
            return frame;
        }

        [Fact]
        public void J8_TeachCountsBlobsOverTheSizeFilterAndTwoMoreFail()
        {
            var work = new Work(WORK_TYPE.WORK_MEASURE_OBJECT_COUNT,
                new RectangleROI(new Rectangle(0, 0, Images.Width, Images.Height), false, new Rectangle(50, 50, 650, 400)));
            Bitmap master = Frame(0);
            work.SetParametersDefaultForROI(master);
            work.Teach(master);

            // Only the five listed squares pass the size filter.
            Assert.Equal(5, work.ResultValue);
            Assert.True(work.IsResult);
            // Teaching on five blobs sets both the minimum and the maximum to 5, so any other
            // count fails.
            Assert.Equal(new[] { 5, 5 }, new[] { work.MinThreshold, work.MaxThreshold });
            // For example, the 40-pixel blob at (560, 300) has its centre at (579.5, 319.5). Both
            // lists are sorted by x so that they pair up.
            var expected = Blobs.Select(b => new PointF(b[0] + (b[2] - 1) / 2f, b[1] + (b[2] - 1) / 2f)).OrderBy(p => p.X).ToArray();
            var centres = work.AreaCenter.OrderBy(p => p.X).ToArray();
            Assert.Equal(expected.Length, centres.Length);
            for (int i = 0; i < expected.Length; i++)
            {
                Assert.Equal(expected[i].X, centres[i].X, 2);
                Assert.Equal(expected[i].Y, centres[i].Y, 2);
            }

            work.ROI.Mode = ROI_Mode.View;
            // The 40-pixel blob's centre (579.5, 319.5) puts the checked pixel (583, 319) on its
            // cross, and (565, 305) inside the blob.
            using (Bitmap canvas = Images.Canvas())
            {
                using (Graphics g = Graphics.FromImage(canvas))
                    work.Draw(g);
                // The cross of the 40-pixel blob, 4 pixels right of its centre, is dark orange.
                Assert.Equal(Color.DarkOrange.ToArgb(), canvas.GetPixel(579 + 4, 319).ToArgb());
                // The blob itself is overlaid (the orange result points), the field is not.
                Assert.NotEqual(0, canvas.GetPixel(565, 305).ToArgb() & 0xFFFFFF);
                // (60, 60) lies inside the ROI but on the bright field, so it stays black.
                Assert.Equal(0, canvas.GetPixel(60, 60).ToArgb() & 0xFFFFFF);
            }

            work.Process(Frame(2));
            Assert.Equal(7, work.ResultValue);
            Assert.False(work.IsResult);

            work.Process(master);
            Assert.True(work.IsResult);
        }
    }
}
