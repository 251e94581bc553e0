/*
 * Checks PointInPolygon's scan-line fill, winding-number test and line rasteriser on small shapes.
 * It then checks a brightness step whose polygon ROI covers a filled square exactly. Each row from
 * ListPointInPolygon is a list of start and end points relative to the bound's corner. Each pair
 * gives one inclusive span.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using ImageLib.EnumType;
using ImageLib.Functions.ROI;
using ImageLib.Params;
using Xunit;

namespace ImageLib.Tests
{
    public class PointInPolygonTests
    {
        private static int Count(List<Point>[] rows)
        {
            // Adds up span widths; each pair holds an inclusive start and end column, hence the +
            // 1.
            return rows.Sum(row => Enumerable.Range(0, row.Count / 2).Sum(k => row[2 * k + 1].X - row[2 * k].X + 1));
        }

        [Fact]
        public void RowSpansOfRectangleRotatedSquareClampedBoundAndConcavePolygon()
        {
            var rect = new[] { new Point(10, 20), new Point(19, 20), new Point(19, 29), new Point(10, 29) };
            // The 10x10 rectangle fills its own bound, so each of the 10 rows is one span from
            // column 0 to 9.
            var rows = PointInPolygon.ListPointInPolygon(rect, new Rectangle(10, 20, 10, 10));
            Assert.Equal(10, rows.Length);
            Assert.All(rows, row => Assert.Equal(new[] { new Point(0, 0), new Point(9, 0) }, row));

            // A diamond (the square turned by 45 degrees): 2*r*r + 2*r + 1 pixel centres.
            var diamond = new[] { new Point(50, 40), new Point(60, 50), new Point(50, 60), new Point(40, 50) };
            rows = PointInPolygon.ListPointInPolygon(diamond, new Rectangle(40, 40, 21, 21));
            // With r = 10: 2 * 100 + 20 + 1 = 221. Row 0 holds only the top vertex, at column 10
            // of the bound.
            Assert.Equal(221, Count(rows));
            Assert.Equal(new[] { new Point(10, 0), new Point(10, 0) }, rows[0]);

            // A shape wider than the bound is clamped to it.
            rows = PointInPolygon.ListPointInPolygon(rect, new Rectangle(12, 20, 4, 10));
            // The bound starts at column 12 and is 4 wide, so each span is cut to columns 0 to 3
            // of the bound.
            Assert.Equal(new[] { new Point(0, 0), new Point(3, 0) }, rows[5]);

            // A U shape: the rows through the notch hold two spans.
            var u = new[] { new Point(0, 0), new Point(2, 0), new Point(2, 5), new Point(7, 5), new Point(7, 0), new Point(9, 0), new Point(9, 9), new Point(0, 9) };
            rows = PointInPolygon.ListPointInPolygon(u, new Rectangle(0, 0, 10, 10));
            Assert.Equal(new[] { new Point(0, 0), new Point(2, 0), new Point(7, 0), new Point(9, 0) }, rows[2]);
            // The notch, columns 3 to 6 in rows 0 to 4, removes 4 * 5 pixels from the 10x10
            // square.
            Assert.Equal(100 - 4 * 5, Count(rows));
        }

        [Fact]
        public void WindingNumberAndDigitalLine()
        {
            var closed = new[] { new Point(0, 0), new Point(10, 0), new Point(10, 10), new Point(0, 10), new Point(0, 0) };
            Assert.True(PointInPolygon.wn_PnPoly(5, 5, closed));
            Assert.False(PointInPolygon.wn_PnPoly(15, 5, closed));
            // Reversing the vertex order makes the square wind the other way, and the point still
            // counts as inside.
            Assert.True(PointInPolygon.wn_PnPoly(5, 5, closed.Reverse().ToArray()));

            var line = new List<Point>();
            PointInPolygon.ListPointInLine(3, 1, 0, 7, line);
            Assert.Equal(new Point(3, 1), line.First());
            Assert.Equal(new Point(0, 7), line.Last());
            // From (3, 1) to (0, 7) the longer axis spans 6 steps, so the line holds 7 points,
            // both ends included.
            Assert.Equal(7, line.Count);
        }

        [Fact]
        public void PresenceBrightnessReportsTheMeanInsideAPolygonROI()
        {
            // J1: a bright square in a dark field, a polygon ROI exactly on the square.
            var master = Images.Grey(20);
            Images.Fill(master, new Rectangle(100, 100, 60, 60), 200);
            var polygon = new PolygonROI(Images.Width, Images.Height, 0, false,
                new[] { new PointF(100, 100), new PointF(159, 100), new PointF(159, 159), new PointF(100, 159) });
            var work = new Work(WORK_TYPE.WORK_PRESENCE_BRIGHTNESS, polygon);

            work.Teach(master);
            Assert.Equal(200, work.ResultValue);
            Assert.True(work.IsResult);

            var darker = Images.Grey(20);
            Images.Fill(darker, new Rectangle(100, 100, 60, 60), 150);
            work.Process(darker);
            // The mean drops to 150, outside the range taught at 200.
            Assert.Equal(150, work.ResultValue);
            Assert.False(work.IsResult);
        }
    }
}
