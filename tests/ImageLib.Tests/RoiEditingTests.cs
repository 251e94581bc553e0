/*
 * Drives each editable ROI type through the mouse events of the WinForms host at zoom 2 and checks
 * the resulting geometry in image pixels. It also covers type conversions, alignment shifts, the
 * InspectionROI_2 hit-and-drag model and the GraphicsScaler. Screen maps an image pixel's centre
 * to zoomed screen coordinates. Drag, Click and DoubleClick send events in host order: hover
 * first, then press, moves and release. Drawn and Painted render an ROI onto a canvas and count
 * non-black pixels to confirm that it draws.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Linq;
using System.Windows.Forms;
using ImageLib.EnumType;
using ImageLib.Functions;
using ImageLib.Functions.ROI;
using Xunit;

namespace ImageLib.Tests
{
    /// <summary>
    /// Drives the ROIs as the WinForms host does: screen coordinates at zoom Zoom, a MouseMove before
    /// each MouseDown, then MouseMove and MouseUp; reads the ROI data back in image pixels.
    /// </summary>
    public class RoiEditingTests
    {
        /// <summary>
        /// Every ROI gets this as its Scale, so screen coordinates are about twice the image ones.
        /// </summary>
        private const float Zoom = 2f;

        private static Point Screen(PointF p)
        {
            // Maps the pixel centre, so image (100, 100) goes to screen (201, 201) at zoom 2.
            return new Point((int)Math.Round((p.X + 0.5f) * Zoom), (int)Math.Round((p.Y + 0.5f) * Zoom));
        }

        private static void Drag(ROI roi, PointF from, PointF to)
        {
            // A hover move comes before the press, as the host sends it. The midpoint move gives
            // the ROI one intermediate position before the final one.
            roi.MouseMove(MouseButtons.None, Screen(from));
            roi.MouseDown(MouseButtons.Left, Screen(from));
            roi.MouseMove(MouseButtons.Left, Screen(new PointF((from.X + to.X) / 2, (from.Y + to.Y) / 2)));
            roi.MouseMove(MouseButtons.Left, Screen(to));
            roi.MouseUp(MouseButtons.Left, Screen(to));
        }

        private static void Drag(ROI roi, float x0, float y0, float x1, float y1)
        {
            Drag(roi, new PointF(x0, y0), new PointF(x1, y1));
        }

        private static void Click(ROI roi, int x, int y, MouseButtons button = MouseButtons.Left)
        {
            roi.MouseMove(MouseButtons.None, Screen(new PointF(x, y)));
            roi.MouseDown(button, Screen(new PointF(x, y)));
            roi.MouseUp(button, Screen(new PointF(x, y)));
            // MouseClick follows MouseUp, the WinForms order for a single click.
            roi.MouseClick(button, Screen(new PointF(x, y)));
        }

        /// <summary>WinForms order of a double click after the first click.</summary>
        private static void DoubleClick(ROI roi, int x, int y)
        {
            Click(roi, x, y);
            // The second click of a double click sends MouseDown, MouseDoubleClick and MouseUp,
            // with no MouseClick.
            roi.MouseDown(MouseButtons.Left, Screen(new PointF(x, y)));
            roi.MouseDoubleClick(MouseButtons.Left, Screen(new PointF(x, y)));
            roi.MouseUp(MouseButtons.Left, Screen(new PointF(x, y)));
        }

        private static PointF[] Rect(float left, float top, float right, float bottom)
        {
            return new[] { new PointF(left, top), new PointF(right, top), new PointF(right, bottom), new PointF(left, bottom) };
        }

        private static PointF Rotated(PointF p, PointF center, double degrees)
        {
            double a = degrees * Math.PI / 180, dx = p.X - center.X, dy = p.Y - center.Y;
            // Rotates p about center. With y pointing down, positive degrees turn clockwise on
            // screen.
            return new PointF((float)(center.X + dx * Math.Cos(a) - dy * Math.Sin(a)), (float)(center.Y + dx * Math.Sin(a) + dy * Math.Cos(a)));
        }

        private static void Near(PointF[] expected, PointF[] actual, float tolerance = 0.01f)
        {
            Assert.Equal(expected.Length, actual.Length);
            for (int i = 0; i < expected.Length; i++)
            {
                Assert.True(Math.Abs(expected[i].X - actual[i].X) <= tolerance && Math.Abs(expected[i].Y - actual[i].Y) <= tolerance,
                    $"point {i}: expected {expected[i]}, got {actual[i]}");
            }
        }

        private static int Painted(Bitmap bmp, Rectangle area)
        {
            // Locking as 24bpp RGB makes the three-bytes-per-pixel indexing below hold whatever
            // the bitmap's own format.
            var data = bmp.LockBits(new Rectangle(0, 0, bmp.Width, bmp.Height), ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);
            var bytes = new byte[data.Stride * bmp.Height];
            System.Runtime.InteropServices.Marshal.Copy(data.Scan0, bytes, 0, bytes.Length);
            bmp.UnlockBits(data);
            int count = 0;
            for (int y = area.Top; y < area.Bottom; y++)
                for (int x = area.Left; x < area.Right; x++)
                    if (bytes[y * data.Stride + 3 * x] + bytes[y * data.Stride + 3 * x + 1] + bytes[y * data.Stride + 3 * x + 2] != 0)
                        count++;
            return count;
        }

        private static Bitmap Drawn(ROI roi)
        {
            var bmp = Images.Canvas();
            using (var g = Graphics.FromImage(bmp))
                roi.Draw(g, true);
            return bmp;
        }

        /// <summary>Draw in Edit, then in View, paints something and throws nothing; the ROI is left in View.</summary>
        private static void DrawsInEditAndView(ROI roi)
        {
            foreach (var mode in new[] { ROI_Mode.Edit, ROI_Mode.View })
            {
                // Both modes must paint, and View comes last so that the ROI is left in it.
                roi.Mode = mode;
                using (var bmp = Drawn(roi))
                    Assert.True(Painted(bmp, new Rectangle(0, 0, bmp.Width, bmp.Height)) > 0, mode + " painted nothing");
            }
        }

        [Fact]
        public void RectangleCreatedByDragMovedResizedByEightHandlesRotatedAndDrawn()
        {
            var roi = new RectangleROI(Images.Width, Images.Height) { Scale = Zoom };
            // The drag's two points become opposite corners, so the size counts pixels
            // inclusively: 101 by 61.
            Drag(roi, 100, 100, 200, 160);
            Assert.True(roi.Created);
            Near(Rect(100, 100, 200, 160), roi.OriginalData);
            Assert.Equal(new Size(101, 61), new Size(roi.Width, roi.Height));

            // A press inside moves the whole rectangle by the drag, (10, 10).
            Drag(roi, 150, 130, 160, 140);
            Near(Rect(110, 110, 210, 170), roi.OriginalData);

            // Each corner and then each side handle pulled 5 pixels outwards.
            var outward = new[] { new PointF(-5, -5), new PointF(5, -5), new PointF(5, 5), new PointF(-5, 5) };
            // Each corner drag moves two edges by 5 and each side drag moves one more. Every edge
            // is moved three times, so 110..210 by 110..170 grows to 95..225 by 95..185.
            for (int i = 0; i < 4; i++)
            {
                var p = roi.OriginalData[i];
                Drag(roi, p, new PointF(p.X + outward[i].X, p.Y + outward[i].Y));
            }
            var sides = new[] { new PointF(0, -5), new PointF(5, 0), new PointF(0, 5), new PointF(-5, 0) };
            for (int i = 0; i < 4; i++)
            {
                var a = roi.OriginalData[i];
                var b = roi.OriginalData[(i + 1) % 4];
                var mid = new PointF((a.X + b.X) / 2, (a.Y + b.Y) / 2);
                Drag(roi, mid, new PointF(mid.X + sides[i].X, mid.Y + sides[i].Y));
            }
            Near(Rect(95, 95, 225, 185), roi.OriginalData);

            // The rotate handle lies just outside corner 0 on the diagonal; turn it 30 degrees about the centre.
            var center = new PointF(160, 140);
            // The rectangle is 130 by 90, so its half diagonal runs 65 across and 45 down. The
            // handle lies 4 pixels out along it from corner (95, 95).
            var handle = new PointF(95 - 4, 95 - 4 * 45f / 65);
            Drag(roi, handle, Rotated(handle, center, 30));
            Assert.Equal(ROI_Hover.Rotate, roi.HoverInfo.Type);
            // The angle may miss 30 by half a degree, so the corners are checked against a
            // rotation by the angle actually reached.
            Assert.InRange(roi.AngleD, 29.5f, 30.5f);
            Near(Rect(95, 95, 225, 185).Select(p => Rotated(p, center, roi.AngleD)).ToArray(), roi.OriginalData);

            // Rotate sets the angle absolutely: the corners match the unturned rectangle turned by
            // 60, not by 30 + 60.
            roi.Rotate(60);
            Assert.Equal(60f, roi.AngleD);
            var turned = Rect(95, 95, 225, 185).Select(p => Rotated(p, center, 60)).ToArray();
            Near(turned, roi.OriginalData);
            // The aligned pixel points are the turned corners passed one by one through
            // ROI.CalcPixelPoint.
            Assert.Equal(turned.Select(ROI.CalcPixelPoint).ToArray(), roi.AlignedPixelPoints);

            // A turned rectangle keeps its handles: corner 2 pulled along the rectangle's own axes.
            var corner = roi.OriginalData[2];
            // The pull (10, 6) is turned by 60 degrees to run along the rectangle's own axes.
            // Width 131 becomes 141 and height 91 becomes 97, while the opposite corner 0 stays
            // put.
            Drag(roi, corner, Rotated(new PointF(corner.X + 10, corner.Y + 6), corner, 60));
            Assert.Equal(new Size(141, 97), new Size(roi.Width, roi.Height));
            Near(turned.Take(1).ToArray(), roi.OriginalData.Take(1).ToArray());

            DrawsInEditAndView(roi);
            var saved = roi.OriginalData;
            // Rebuilding from the saved corners and angle gives a created ROI with the same
            // points.
            var reloaded = new RectangleROI(Images.Width, Images.Height, roi.AngleD, false, saved);
            Assert.True(reloaded.Created);
            Near(saved, reloaded.OriginalData);
        }

        [Fact]
        public void CircleCreatedByDragMovedResizedByRimAndSetByCenterAndRadius()
        {
            var roi = new CircleROI(Images.Width, Images.Height) { Scale = Zoom };
            // The drag from the centre (200, 150) to (240, 170) gives radius 40, the horizontal
            // offset, not the straight distance of 44.7. The bound spans the centre plus or minus
            // the radius.
            Drag(roi, 200, 150, 240, 170);
            Assert.True(roi.Created);
            Assert.Equal(new Point(200, 150), roi.Center);
            Assert.Equal(40, roi.Radius);
            Near(Rect(160, 110, 240, 190), roi.OriginalData);

            // A press on the centre moves the circle by (20, 10).
            Drag(roi, 200, 150, 220, 160);
            Assert.Equal(new Point(220, 160), roi.Center);

            // (260, 160) lies on the rim, 40 right of the new centre. Pulling it 10 further out
            // sets radius 50 and keeps the centre.
            Drag(roi, 260, 160, 270, 160);
            Assert.Equal(50, roi.Radius);
            Assert.Equal(new Point(220, 160), roi.Center);

            // Setting Radius and then Center moves the bound to 100 ± 15 by 90 ± 15.
            roi.Radius = 15;
            roi.Center = new Point(100, 90);
            Near(Rect(85, 75, 115, 105), roi.OriginalData);
            DrawsInEditAndView(roi);
        }

        [Fact]
        public void PolygonClickedFinishedEditedMovedAndRotated()
        {
            var roi = new PolygonROI(Images.Width, Images.Height) { Scale = Zoom };
            // Three clicks place vertices; the double click adds the fourth and ends creation.
            Click(roi, 100, 100);
            Click(roi, 200, 100);
            Click(roi, 200, 200);
            DoubleClick(roi, 100, 200);
            Assert.True(roi.Created);
            Near(Rect(100, 100, 200, 200), roi.OriginalData);

            // Pressing on a side inserts a vertex there and drags it; a right click on it removes it again.
            Drag(roi, 150, 100, 150, 80);
            // The new vertex sits at index 1, between the two vertices of the pressed top side.
            Near(new[] { new PointF(100, 100), new PointF(150, 80), new PointF(200, 100), new PointF(200, 200), new PointF(100, 200) }, roi.OriginalData);
            roi.MouseMove(MouseButtons.None, Screen(new PointF(150, 80)));
            // A right press and release on the inserted vertex removes it, restoring the square.
            roi.MouseDown(MouseButtons.Right, Screen(new PointF(150, 80)));
            roi.MouseUp(MouseButtons.Right, Screen(new PointF(150, 80)));
            Near(Rect(100, 100, 200, 200), roi.OriginalData);

            // A press inside, away from sides and vertices, moves every vertex by (10, 20).
            Drag(roi, 150, 150, 160, 170);
            Near(Rect(110, 120, 210, 220), roi.OriginalData);
            // A press on vertex (110, 120) moves only that vertex.
            Drag(roi, 110, 120, 90, 110);
            Near(new[] { new PointF(90, 110), new PointF(210, 120), new PointF(210, 220), new PointF(110, 220) }, roi.OriginalData);

            var before = roi.OriginalData;
            // The rotation centre is taken from the points before turning.
            var center = ROI.CalcCenter(before);
            roi.Rotate(90);
            Assert.Equal(90f, roi.AngleD);
            // The 0.05 tolerance allows for float rounding in the quarter turn.
            Near(before.Select(p => Rotated(p, center, 90)).ToArray(), roi.OriginalData, 0.05f);
            DrawsInEditAndView(roi);

            // Creation also ends at the point limit.
            var full = new PolygonROI(Images.Width, Images.Height) { Scale = Zoom };
            // The clicks lie on a circle of radius 100 about (300, 200), 18 degrees apart. The
            // click that reaches the point limit ends creation without a double click.
            for (int i = 0; i < full.MaxPointCount; i++)
                Click(full, 300 + (int)(100 * Math.Cos(i * Math.PI / 10)), 200 + (int)(100 * Math.Sin(i * Math.PI / 10)));
            Assert.True(full.Created);
            Assert.Equal(full.MaxPointCount, full.OriginalData.Length);
        }

        [Fact]
        public void ArrowsCreatedByDragCapsDraggedAndRebuiltFromSavedPoints()
        {
            var roi = new ArrowROI(Images.Width, Images.Height) { Scale = Zoom };
            // A horizontal drag gives a 100-pixel arrow at 0 degrees, inside a band 15 pixels to
            // each side, from 85 to 115.
            Drag(roi, 100, 100, 200, 100);
            Assert.True(roi.Created);
            Assert.Equal(100f, roi.Length);
            Assert.Equal(0f, roi.AngleD);
            Near(Rect(100, 85, 200, 115), roi.OriginalData);

            // Dragging the end cap to (200, 200) gives length sqrt(100² + 100²) = 141.42 and 45
            // degrees.
            Drag(roi, 200, 100, 200, 200);
            Assert.Equal(141.42f, roi.Length, 2);
            Assert.Equal(45f, roi.AngleD, 2);

            // Moving the start cap keeps the angle measured from start to end.
            Drag(roi, 100, 100, 120, 100);
            // From (120, 100) to (200, 200), dx is 80 and dy is 100. That gives length 128.06 and
            // atan(100 / 80) = 51.34 degrees.
            Assert.Equal(128.06f, roi.Length, 2);
            Assert.Equal(51.34f, roi.AngleD, 2);

            // (160, 150) is the arrow's midpoint, so this press moves the whole arrow and keeps
            // its angle.
            Drag(roi, 160, 150, 170, 150);
            Assert.Equal(51.34f, roi.AngleD, 2);
            DrawsInEditAndView(roi);

            // Rebuilt from its four saved corners, the arrow gets back the same length and angle.
            var reloaded = new ArrowROI(Images.Width, Images.Height, roi.OriginalData);
            Assert.True(reloaded.Created);
            Assert.Equal(roi.Length, reloaded.Length, 3);
            Assert.Equal(roi.AngleD, reloaded.AngleD, 3);

            var pair = new DoubleArrowROI(Images.Width, Images.Height) { Scale = Zoom };
            // The first drag makes arrow A only; the pair counts as created after the second drag.
            Drag(pair, 100, 100, 200, 100);
            Assert.False(pair.Created);
            Drag(pair, 100, 200, 100, 120);
            Assert.True(pair.Created);
            Assert.Equal(0f, pair.ArrowAngleD_A);
            // Arrow B runs from (100, 200) up to (100, 120), which is -90 degrees with y down. Its
            // band is 30 wide about x = 100, listed from its start corner.
            Assert.Equal(-90f, pair.ArrowAngleD_B);
            Near(new[] { new PointF(85, 200), new PointF(85, 120), new PointF(115, 120), new PointF(115, 200) }, pair.OriginalData_B);
            DrawsInEditAndView(pair);
        }

        [Fact]
        public void ConcentricCirclesCreatedResizedByEitherRimAndMovedTogether()
        {
            var roi = new ConcentricCircleROI(Images.Width, Images.Height) { Scale = Zoom };
            // One drag sets the outer radius to 40 and the inner radius to half of it, 20.
            Drag(roi, 200, 150, 240, 150);
            Assert.True(roi.Created);
            Assert.Equal(new Point(200, 150), roi.OriginalDataCenter);
            Assert.Equal(40, roi.OuterRadius);
            Assert.Equal(20, roi.InnerRadius);

            // (240, 150) lies on the outer rim. (220, 150), 20 from the centre, then lies on the
            // inner rim, and moving it 5 outward changes only the inner radius.
            Drag(roi, 240, 150, 250, 150);
            Assert.Equal(50, roi.OuterRadius);
            Drag(roi, 220, 150, 225, 150);
            Assert.Equal(25, roi.InnerRadius);
            Assert.Equal(50, roi.OuterRadius);

            // (200, 185) is 35 from the centre, between the rims of 25 and 50, so the press moves
            // both circles by (10, 10). A then spans 210 ± 50 by 160 ± 50, and B spans 210 ± 25 by
            // 160 ± 25.
            Drag(roi, 200, 185, 210, 195);
            Assert.Equal(new Point(210, 160), roi.OriginalDataCenter);
            Near(Rect(160, 110, 260, 210), roi.OriginalData_A);
            Near(Rect(185, 135, 235, 185), roi.OriginalData_B);
            DrawsInEditAndView(roi);
        }

        [Fact]
        public void TemplateThenSearchRegionAndWholeImageSearch()
        {
            var roi = new TemplateSearchROI(Images.Width, Images.Height) { Scale = Zoom };
            // The first drag sets the template (A) and the second the search region (B). Only then
            // is the ROI created.
            Drag(roi, 100, 100, 140, 130);
            Assert.False(roi.Created);
            Drag(roi, 60, 60, 300, 220);
            Assert.True(roi.Created);
            Near(Rect(100, 100, 140, 130), roi.OriginalData_A);
            Near(Rect(60, 60, 300, 220), roi.OriginalData_B);

            // A press inside the template, which lies within the search region, moves the template
            // alone by (10, 5).
            Drag(roi, 120, 115, 130, 120);
            Near(Rect(110, 105, 150, 135), roi.OriginalData_A);
            Near(Rect(60, 60, 300, 220), roi.OriginalData_B);
            DrawsInEditAndView(roi);

            // The whole-image setting replaces B with the full image bounds and leaves A as it
            // was.
            roi.WholeSearchROI = true;
            Near(Rect(0, 0, Images.Width - 1, Images.Height - 1), roi.OriginalData_B);
            Near(Rect(110, 105, 150, 135), roi.OriginalData_A);

            // The whole-image search region shown in View is drawn at the zoom: its right edge is off the canvas.
            roi.WholeSearchROI = false;
            // Switching back off keeps the full-image B. At zoom 2 its left edge lands on the
            // first screen columns, while its right edge lies near twice the image width, so the
            // checked right columns stay black.
            using (var bmp = Drawn(roi))
            {
                Assert.True(Painted(bmp, new Rectangle(0, 300, 3, 100)) > 0);
                Assert.Equal(0, Painted(bmp, new Rectangle(Images.Width - 4, 300, 4, 100)));
            }
        }

        [Fact]
        public void SearchRegionEditedAfterWholeImageSearchRaisesOneCompletion()
        {
            var roi = new TemplateSearchROI(Images.Width, Images.Height);
            Drag(roi, 100, 100, 140, 130);
            Drag(roi, 60, 60, 300, 220);
            roi.WholeSearchROI = true;
            roi.WholeSearchROI = false;
            // The zoom is set only after the whole-image setting has been switched on and off.
            roi.Scale = Zoom;
            int completed = 0;
            roi.ModificationCompleted += (sender, e) => completed++;
            // The press lands on B's bottom-right corner, the image's last pixel, and the drag
            // moves it to (700, 400). The handler must count exactly one completion for this
            // single drag.
            Drag(roi, Images.Width - 1, Images.Height - 1, 700, 400);
            Near(Rect(0, 0, 700, 400), roi.OriginalData_B);
            Assert.Equal(1, completed);
        }

        [Fact]
        public void ArealTypesConvertBetweenRectangleCircleAndPolygon()
        {
            var rect = new RectangleROI(Images.Width, Images.Height) { Scale = Zoom };
            Drag(rect, 100, 100, 200, 160);
            // Turned by 30 degrees before each conversion.
            rect.Rotate(30);

            // Converting to a polygon keeps the corner points, the angle and the zoom.
            var polygon = (PolygonROI)rect.TypeConvertTo(ROI_TYPE.POLYGON);
            Assert.True(polygon.Created);
            Assert.Equal(30f, polygon.AngleD);
            Assert.Equal(Zoom, polygon.Scale);
            Near(rect.OriginalData, polygon.OriginalData);

            var back = (RectangleROI)polygon.TypeConvertTo(ROI_TYPE.RECTANGLE);
            Assert.True(back.Created);
            Assert.Equal(30f, back.AngleD);
            Near(rect.OriginalData, back.OriginalData);

            var circle = (CircleROI)rect.TypeConvertTo(ROI_TYPE.CIRCLE);
            // The circle takes the rectangle's centre (150, 130) and radius 51, just over half the
            // width of 101. Converted back, the rectangle is that circle's bound, 150 ± 51 by 130
            // ± 51.
            Assert.Equal(new Point(150, 130), circle.Center);
            Assert.Equal(51, circle.Radius);
            Near(Rect(99, 79, 201, 181), ((RectangleROI)circle.TypeConvertTo(ROI_TYPE.RECTANGLE)).OriginalData);

            var twelve = (PolygonROI)circle.TypeConvertTo(ROI_TYPE.POLYGON);
            Assert.True(twelve.Created);
            Assert.Equal(12, twelve.OriginalData.Length);
            // The twelve vertices lie 30 degrees apart from the top. Vertex 0 is straight above
            // the centre and vertex 3 straight right of it, both 51 away.
            Assert.Equal(new PointF(150, 79), twelve.OriginalData[0]);
            Assert.Equal(new PointF(201, 130), twelve.OriginalData[3]);
            DrawsInEditAndView(twelve);

            // A polygon too thin for a circle at the border takes the smallest one, shifted inside.
            var thin = new PolygonROI(Images.Width, Images.Height, 0, false, new[] { new PointF(0, 100), new PointF(2, 100), new PointF(2, 200), new PointF(0, 200) });
            // The polygon spans x 0 to 2 at the image's left border. The resulting circle's centre
            // lands at x = 2 in its middle row, 150.
            var small = (CircleROI)thin.TypeConvertTo(ROI_TYPE.CIRCLE);
            Assert.True(small.Created);
            Assert.Equal(new Point(2, 150), small.Center);
        }

        [Fact]
        public void AlignInfoShiftsAndTurnsAlignedPointsAndTheViewDrawing()
        {
            var rect = new RectangleROI(new Rectangle(0, 0, Images.Width, Images.Height), false, new Rectangle(100, 100, 101, 61)) { Scale = Zoom };
            rect.Mode = ROI_Mode.View;
            // A shift of (10, 20) moves the aligned pixel points while the original data stays.
            rect.AlignInfo = new AlignInfo(10, 20, 0, new Point());
            Assert.Equal(new[] { new Point(110, 120), new Point(210, 120), new Point(210, 180), new Point(110, 180) }, rect.AlignedPixelPoints);
            Near(Rect(100, 100, 200, 160), rect.OriginalData);
            using (var bmp = Drawn(rect))
            {
                // The outline is drawn at the aligned place, not at the original one.
                Assert.True(Painted(bmp, new Rectangle(300, 2 * 120, 40, 2)) > 0);
                // Rows 240 and 200 are the top edge's screen rows at zoom 2 for y = 120 and y =
                // 100.
                Assert.Equal(0, Painted(bmp, new Rectangle(300, 2 * 100, 40, 2)));
            }

            // A quarter turn about (100, 100) maps (200, 100) to (100, 0) and (200, 160) to (160,
            // 0). With y down, this positive angle turns counter-clockwise on screen.
            rect.AlignInfo = new AlignInfo(0, 0, (float)(Math.PI / 2), new Point(100, 100));
            Assert.Equal(new[] { new Point(100, 100), new Point(100, 0), new Point(160, 0), new Point(160, 100) }, rect.AlignedPixelPoints);

            var circle = new CircleROI(Images.Width, Images.Height, new Point(110, 100), 10) { Scale = Zoom };
            circle.Mode = ROI_Mode.View;
            circle.AlignInfo = new AlignInfo(0, 0, (float)(Math.PI / 2), new Point(100, 100));
            // The same turn moves the circle's centre from (110, 100) to (100, 90).
            Assert.Equal(new Point(100, 90), circle.AlignedPixelPointsCenter);

            // Back in Edit mode the align info returns to its default, and the aligned points fall
            // back on the original ones.
            rect.Mode = ROI_Mode.Edit;
            Assert.Equal(new AlignInfo(), rect.AlignInfo);
            Assert.Equal(new Point(100, 100), rect.AlignedPixelPoints[0]);
        }

        [Fact]
        public void InspectionRoiHitDragRotateAlignCloneAndDraw()
        {
            var work = WORK_TYPE.WORK_NONE;
            var roi = new InspectionROI_2();
            var path = new GraphicsPath();
            path.AddRectangle(new RectangleF(100, 100, 100, 60));
            roi.GPROI = path;
            // Hit tests on the 100x60 rectangle at (100, 100): a corner, a side midpoint, the east
            // side, the rotation handle at (170, 130) and a point outside.
            Assert.Equal(HitPosition.NorthWest, roi.HitTest(100, 100, work));
            Assert.Equal(HitPosition.North, roi.HitTest(150, 100, work));
            Assert.Equal(HitPosition.East, roi.HitTest(200, 130, work));
            Assert.Equal(HitPosition.Rotation, roi.HitTest(170, 130, work));
            Assert.Equal(HitPosition.Outside, roi.HitTest(50, 50, work));

            // A press inside at (150, 130) moves the path by (10, 10).
            roi.Drag(roi.HitTest(150, 130, work), 160, 140);
            Near(Rect(110, 110, 210, 170), roi.GPROI.PathPoints);
            // The east-side drag widens the rectangle to 230. The south-east corner drag then sets
            // the far corner at (240, 180).
            roi.Drag(roi.HitTest(210, 140, work), 230, 140);
            roi.Drag(roi.HitTest(230, 170, work), 240, 180);
            Near(Rect(110, 110, 240, 180), roi.GPROI.PathPoints);

            // The rotation handle sits a fifth of the width east of the centre; pulled below it, the ROI turns 90 degrees.
            roi.Drag(roi.HitTest(201, 145, work), 175, 185);
            Assert.Equal(Math.PI / 2, roi.RotateAngle, 4);
            Near(Rect(110, 110, 240, 180).Select(p => Rotated(p, new PointF(175, 145), 90)).ToArray(), roi.GPROI.PathPoints, 0.05f);
            // Rotating by -90 degrees about the path's own centre restores the unturned corners.
            roi.Rotation(roi.CenterofGP(), -90);
            Near(Rect(110, 110, 240, 180), roi.GPROI.PathPoints, 0.05f);

            // The aligned centre lands where Rotated puts it for -30 degrees, so this angle turns
            // the other way from Rotated's.
            roi.calcAlignedRoI(roi.GPROI, 0, 0, 30, new Point(100, 100));
            var expected = Rotated(new PointF(175, 145), new PointF(100, 100), -30);
            Assert.Equal(expected.X, roi.AlignCenterofGP().X, 2);
            Assert.Equal(expected.Y, roi.AlignCenterofGP().Y, 2);

            var clone = (InspectionROI_2)roi.Clone();
            // Dragging the original afterwards leaves the clone's path unchanged.
            roi.Drag(roi.HitTest(175, 145, work), 185, 145);
            Near(Rect(110, 110, 240, 180), clone.GPROI.PathPoints, 0.05f);

            // A polygon of other than four vertices moves whole when dragged from inside.
            var triangle = new InspectionROI_2 { Type = ROItype.ROI_POLYGON };
            var corners = new[] { new PointF(100, 100), new PointF(200, 100), new PointF(150, 200) };
            // Path types 0, 1 and 0x81 mark a start point, a line point and a closing line point,
            // making one closed triangle.
            triangle.GPROI = new GraphicsPath(corners, new byte[] { 0, 1, 0x81 });
            triangle.Drag(triangle.HitTest(150, 130, work), 160, 140);
            Near(corners.Select(p => new PointF(p.X + 10, p.Y + 10)).ToArray(), triangle.GPROI.PathPoints);

            var length = new InspectionROI_2 { Work = WORK_TYPE.WORK_MEASURE_LENGTH };
            // The two registered points become the start and end handles, and the band between
            // them is hit as inside.
            length.RegisterLengthROI(new PointF(100, 100), new PointF(200, 200));
            Assert.Equal(HitPosition.Start, length.HitTest(100, 100, WORK_TYPE.WORK_MEASURE_LENGTH));
            Assert.Equal(HitPosition.End, length.HitTest(200, 200, WORK_TYPE.WORK_MEASURE_LENGTH));
            Assert.Equal(HitPosition.Inside, length.HitTest(150, 150, WORK_TYPE.WORK_MEASURE_LENGTH));

            // A dragged end or start leaves the band square to the new line, as registering that line does.
            var registered = new InspectionROI_2 { Work = WORK_TYPE.WORK_MEASURE_LENGTH };
            // length is registered again on a horizontal line. Moving its end to (300, 360) must
            // give the same path as registering (100, 300) to (300, 360) directly.
            length.RegisterLengthROI(new PointF(100, 300), new PointF(300, 300));
            length.Drag(length.HitTest(300, 300, WORK_TYPE.WORK_MEASURE_LENGTH), 300, 360);
            registered.RegisterLengthROI(new PointF(100, 300), new PointF(300, 360));
            Near(registered.GPROI.PathPoints, length.GPROI.PathPoints, 0.05f);
            length.Drag(length.HitTest(100, 300, WORK_TYPE.WORK_MEASURE_LENGTH), 160, 240);
            registered.RegisterLengthROI(new PointF(160, 240), new PointF(300, 360));
            Near(registered.GPROI.PathPoints, length.GPROI.PathPoints, 0.05f);

            using (var bmp = Images.Canvas())
            {
                using (var g = Graphics.FromImage(bmp))
                    roi.Draw(new GraphicsScaler(g, Zoom), Pens.Lime, work);
                // Drawn through a GraphicsScaler at zoom 2, the moved rectangle's corner (120,
                // 110) shows at screen (240, 220). Nothing falls in the screen area for image
                // points up to (100, 100).
                Assert.True(Painted(bmp, new Rectangle(2 * 120 - 2, 2 * 110 - 2, 4, 4)) > 0);
                Assert.Equal(0, Painted(bmp, new Rectangle(0, 0, 2 * 100, 2 * 100)));
            }
        }

        [Fact]
        public void GraphicsScalerDrawsAtZoomAndOffset()
        {
            using (var bmp = Images.Canvas())
            {
                using (var g = Graphics.FromImage(bmp))
                {
                    var scaler = new GraphicsScaler(g, Zoom);
                    // The translation is added after the zoom, in screen pixels. The rectangle at
                    // (10, 10) of size 20 lands at (25, 27) with size 40, and the path square at
                    // (100, 100) of size 10 lands at (205, 207) with size 20.
                    scaler.TranslateTransform(5, 7);
                    scaler.FillRectangle(Brushes.White, new RectangleF(10, 10, 20, 20));
                    var path = new GraphicsPath();
                    path.AddRectangle(new RectangleF(100, 100, 10, 10));
                    scaler.FillPath(Brushes.White, path);
                }
                Assert.Equal(40 * 40, Painted(bmp, new Rectangle(25, 27, 40, 40)));
                // The column and row checks confirm that nothing besides the 40x40 rectangle is
                // painted left of column 205 or above row 207.
                Assert.Equal(40 * 40, Painted(bmp, new Rectangle(0, 0, 205, bmp.Height)));
                Assert.Equal(20 * 20, Painted(bmp, new Rectangle(205, 207, 20, 20)));
                Assert.Equal(40 * 40, Painted(bmp, new Rectangle(0, 0, bmp.Width, 207)));
            }
        }
    }
}
