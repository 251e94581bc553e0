using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using ImageLib.Algorithm;
using ImageLib.EnumType;
using ImageLib.Functions.ROI;
using ImageLib.Params;
using Xunit;

namespace ImageLib.Tests
{
    public class ColorAreaTests
    {
        // Region A over (20,20)-(59,59), region B over (200,100)-(399,299), drawn with the mouse.
        private static Work Step(WORK_TYPE type, COLOR_SPACE colorSpace)
        {
            var work = new Work(type);
            work.ColorSpace = colorSpace;
            Drag(work.ROI, new Point(20, 20), new Point(59, 59));
            Drag(work.ROI, new Point(200, 100), new Point(399, 299));
            return work;
        }

        private static void Drag(ROI roi, Point from, Point to)
        {
            roi.MouseMove(MouseButtons.None, from);
            roi.MouseDown(MouseButtons.Left, from);
            roi.MouseMove(MouseButtons.Left, to);
            roi.MouseUp(MouseButtons.Left, to);
            roi.MouseMove(MouseButtons.None, to);
        }

        // White frame, red under all of A; in B a red 50 x 40 patch inside B's circle and a red
        // 20 x 20 patch in B's corner, outside the circle.
        private static Bitmap Frame()
        {
            Bitmap frame = Images.Rgb(Color.White);
            using (Graphics g = Graphics.FromImage(frame))
            {
                g.FillRectangle(Brushes.Red, 10, 10, 60, 60);
                g.FillRectangle(Brushes.Red, 250, 150, 50, 40);
                g.FillRectangle(Brushes.Red, 202, 102, 20, 20);
            }
            return frame;
        }

        [Theory]
        [InlineData(COLOR_SPACE.RGB)]
        [InlineData(COLOR_SPACE.CIELab)]
        [InlineData(COLOR_SPACE.HSV)]
        public void J11_TeachColourInAMeasuresItsAreaInBAndBAsCircle(COLOR_SPACE colorSpace)
        {
            Work work = Step(WORK_TYPE.WORK_COLOR_AREA, colorSpace);
            Bitmap frame = Frame();
            work.Teach(frame);

            Assert.Equal(2000 + 400, work.ResultValue);
            Assert.True(work.IsResult);
            Assert.Equal(new[] { 2040, 2760 }, new[] { work.MinThreshold, work.MaxThreshold });

            work.ROI.Mode = ROI_Mode.View;
            using (Bitmap canvas = Images.Canvas())
            {
                using (Graphics g = Graphics.FromImage(canvas))
                    work.Draw(g);
                Assert.NotEqual(0, canvas.GetPixel(270, 170).ToArgb() & 0xFFFFFF);
                Assert.Equal(0, canvas.GetPixel(350, 250).ToArgb() & 0xFFFFFF);
            }

            // B as a circle leaves the corner patch out: 2000 is under the taught 2040. A stays the
            // rectangle teaching reads its colour from.
            work.ROITypeConvertTo(ROI_TYPE.CIRCLE);
            Assert.Equal(ROI_TYPE.RECTANGLE, work.DoubleROI.TypeOfROI_A);
            Assert.Equal(ROI_TYPE.CIRCLE, work.DoubleROI.TypeOfROI_B);
            work.Process(frame);
            Assert.Equal(2000, work.ResultValue);
            Assert.False(work.IsResult);
            work.Teach(frame);
            Assert.Equal(2000, work.ResultValue);

            // A 32bpp ARGB frame is read as the same colours.
            work.Teach(new Bitmap(frame));
            Assert.Equal(2000, work.ResultValue);

            // One ColorArea run for two steps: each keeps only its own points.
            Work other = Step(WORK_TYPE.WORK_COLOR_AREA, colorSpace);
            other.ColorTargetValue = work.ColorTargetValue;
            var colorArea = new ColorArea();
            colorArea.Process(frame.Clone(work.DoubleROI.AlignedPixelPointsBound_B, frame.PixelFormat), work);
            colorArea.Process(frame.Clone(other.DoubleROI.AlignedPixelPointsBound_B, frame.PixelFormat), other);
            Assert.Equal(new[] { 2000, 2400 }, new[] { work.ResultPoints.Count, other.ResultPoints.Count });
        }

        [Fact]
        public void J12_CountsRedBlobsInBNotABlueOne()
        {
            Work work = Step(WORK_TYPE.WORK_COLOR_OBJECT_COUNT, COLOR_SPACE.RGB);
            Bitmap frame = Frame();
            using (Graphics g = Graphics.FromImage(frame))
            {
                g.FillRectangle(Brushes.Red, 320, 220, 30, 30);
                g.FillRectangle(Brushes.Blue, 330, 120, 30, 30);
            }
            work.Teach(frame);

            Assert.Equal(3, work.ResultValue);
            Assert.True(work.IsResult);
            Assert.Equal(new[] { new PointF(211.5f, 111.5f), new PointF(274.5f, 169.5f), new PointF(334.5f, 234.5f) },
                work.AreaCenter.OrderBy(p => p.X));

            work.ROI.Mode = ROI_Mode.View;
            using (Bitmap canvas = Images.Canvas())
            {
                using (Graphics g = Graphics.FromImage(canvas))
                    work.Draw(g);
                Assert.Equal(Color.DarkOrange.ToArgb(), canvas.GetPixel(334 + 4, 234).ToArgb());
            }

            // B as a circle leaves the corner blob out.
            work.ROITypeConvertTo(ROI_TYPE.CIRCLE);
            work.Process(frame);
            Assert.Equal(2, work.ResultValue);
            Assert.False(work.IsResult);

            // A 32bpp ARGB frame is read as the same colours.
            work.Teach(new Bitmap(frame));
            Assert.Equal(2, work.ResultValue);
        }
    }
}
