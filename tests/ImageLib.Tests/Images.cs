using System.Drawing;
using System.Drawing.Imaging;

namespace ImageLib.Tests
{
    /// <summary>
    /// Frames made for the tests: 752x480 like the camera's, 8bpp grey or 24bpp RGB.
    /// </summary>
    internal static class Images
    {
        public const int Width = 752;
        public const int Height = 480;

        /// <summary>An 8bpp grey frame of one level, with a grey palette.</summary>
        public static Bitmap Grey(byte level, int width = Width, int height = Height)
        {
            var bmp = new Bitmap(width, height, PixelFormat.Format8bppIndexed);
            ColorPalette palette = bmp.Palette;
            for (int i = 0; i < 256; i++)
                palette.Entries[i] = Color.FromArgb(i, i, i);
            bmp.Palette = palette;
            Fill(bmp, new Rectangle(0, 0, width, height), level);
            return bmp;
        }

        /// <summary>Sets the grey pixels of an 8bpp frame where inside(x, y) holds.</summary>
        public static void Paint(Bitmap bmp, System.Func<int, int, bool> inside, byte level)
        {
            var data = bmp.LockBits(new Rectangle(0, 0, bmp.Width, bmp.Height), ImageLockMode.ReadWrite, bmp.PixelFormat);
            var bytes = new byte[data.Stride * bmp.Height];
            System.Runtime.InteropServices.Marshal.Copy(data.Scan0, bytes, 0, bytes.Length);
            for (int y = 0; y < bmp.Height; y++)
                for (int x = 0; x < bmp.Width; x++)
                    if (inside(x, y))
                        bytes[y * data.Stride + x] = level;
            System.Runtime.InteropServices.Marshal.Copy(bytes, 0, data.Scan0, bytes.Length);
            bmp.UnlockBits(data);
        }

        /// <summary>
        /// Paints level where inside(x, y) holds, with edges smoothed as a camera sees them: each
        /// pixel of area (clipped to the frame) takes the share of its 4x4 subpixels inside.
        /// </summary>
        public static void PaintSmooth(Bitmap bmp, System.Func<double, double, bool> inside, byte level, Rectangle area)
        {
            area.Intersect(new Rectangle(0, 0, bmp.Width, bmp.Height));
            var data = bmp.LockBits(new Rectangle(0, 0, bmp.Width, bmp.Height), ImageLockMode.ReadWrite, bmp.PixelFormat);
            var bytes = new byte[data.Stride * bmp.Height];
            System.Runtime.InteropServices.Marshal.Copy(data.Scan0, bytes, 0, bytes.Length);
            for (int y = area.Top; y < area.Bottom; y++)
                for (int x = area.Left; x < area.Right; x++)
                {
                    int n = 0;
                    for (int i = 0; i < 16; i++)
                        if (inside(x - 0.375 + (i % 4) * 0.25, y - 0.375 + (i / 4) * 0.25))
                            n++;
                    int at = y * data.Stride + x;
                    bytes[at] = (byte)((bytes[at] * (16 - n) + level * n) / 16);
                }
            System.Runtime.InteropServices.Marshal.Copy(bytes, 0, data.Scan0, bytes.Length);
            bmp.UnlockBits(data);
        }

        public static void Fill(Bitmap bmp, Rectangle r, byte level)
        {
            Paint(bmp, (x, y) => r.Contains(x, y), level);
        }

        /// <summary>A 24bpp frame of one colour.</summary>
        public static Bitmap Rgb(Color color, int width = Width, int height = Height)
        {
            var bmp = new Bitmap(width, height, PixelFormat.Format24bppRgb);
            using (var g = Graphics.FromImage(bmp))
                g.Clear(color);
            return bmp;
        }

        /// <summary>Draws onto a 24bpp canvas, as a host paints the overlay, and returns it.</summary>
        public static Bitmap Canvas()
        {
            return new Bitmap(Width, Height, PixelFormat.Format24bppRgb);
        }
    }
}
