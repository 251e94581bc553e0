/*
 * Runs a few inspection steps end to end on frames it makes: a 752x480 grey master frame with a
 * bright square and four dark dots, and a changed frame where the square is dimmer and one dot is
 * gone. Each step is taught on the master, processed on the changed frame, printed, and drawn in
 * View mode onto the changed frame, which is written to a PNG (first argument, default
 * overlay.png).
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;

using ImageLib.EnumType;
using ImageLib.Functions.ROI;
using ImageLib.Params;

namespace ImageLib.Example
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            string output = args.Length > 0 ? args[0] : "overlay.png";

            Bitmap master = MakeFrame(200, 4);
            Bitmap changed = MakeFrame(150, 3);

            var steps = new[]
            {
                new Work(WORK_TYPE.WORK_PRESENCE_BRIGHTNESS, new RectangleROI(new Rectangle(0, 0, SystemParam.CAMERA_RESOLUTION_X, SystemParam.CAMERA_RESOLUTION_Y), false, new Rectangle(100, 100, 80, 80))),
                new Work(WORK_TYPE.WORK_PRESENCE_CONTRAST, new RectangleROI(new Rectangle(0, 0, SystemParam.CAMERA_RESOLUTION_X, SystemParam.CAMERA_RESOLUTION_Y), false, new Rectangle(80, 80, 120, 120))),
                new Work(WORK_TYPE.WORK_MEASURE_OBJECT_COUNT, new RectangleROI(new Rectangle(0, 0, SystemParam.CAMERA_RESOLUTION_X, SystemParam.CAMERA_RESOLUTION_Y), false, new Rectangle(300, 150, 360, 200))),
            };

            using (var canvas = new Bitmap(changed.Width, changed.Height, PixelFormat.Format24bppRgb))
            using (Graphics graphics = Graphics.FromImage(canvas))
            {
                graphics.DrawImage(changed, 0, 0, changed.Width, changed.Height);

                foreach (Work step in steps)
                {
                    step.SetParametersDefaultForROI(master);
                    step.Teach(master);
                    int taught = step.ResultValue;
                    step.Process(changed);

                    Console.WriteLine("{0,-10} taught {1,4}  now {2,4}  limits [{3}, {4}]  {5}  ({6})",
                        step.TypeAbbriviation, taught, step.ResultValue, step.MinThreshold, step.MaxThreshold,
                        step.IsResult ? "PASS" : "FAIL", step.ErrorMessage);

                    step.ROI.Mode = ROI_Mode.View;
                    step.Draw(graphics);
                }

                canvas.Save(output, ImageFormat.Png);
            }

            Console.WriteLine("overlay written to {0}", output);
            return 0;
        }

        // A dark field with a square of the given level at (100,100)-(179,179) and dots of radius 12
        // across (360..600, 250).
        private static Bitmap MakeFrame(byte squareLevel, int dots)
        {
            int width = SystemParam.CAMERA_RESOLUTION_X, height = SystemParam.CAMERA_RESOLUTION_Y;
            var pixels = new byte[width * height];
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    byte level = 40;
                    if (x >= 100 && x < 180 && y >= 100 && y < 180)
                        level = squareLevel;
                    if (y >= 150 && y < 350 && x >= 300 && x < 660)
                        level = 230;
                    for (int d = 0; d < dots; d++)
                    {
                        int cx = 360 + d * 80;
                        if ((x - cx) * (x - cx) + (y - 250) * (y - 250) <= 144)
                            level = 20;
                    }
                    pixels[y * width + x] = level;
                }
            }
            return Functions.Functions.BytesToBitmap(pixels, width, height);
        }
    }
}
