using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using ImageLib.Functions.ROI;
using ImageLib.Params;

namespace ImageLib.Algorithm
{
    /// <summary>
    /// Labels the 8-connected objects of a binary crop with an explicit stack instead of
    /// recursion. Labels start at 1 and only objects larger than the area threshold take one, so
    /// Objects[1] .. Objects[LabelCounts - 1] hold the kept objects and Objects[0] stays empty.
    /// Points are relative to the crop, each pixel once.
    /// </summary>
    public class FloodFillStack
    {
        private int _labelCount;
        private List<Point>[] _listObject;

        public int LabelCounts
        {
            get { return _labelCount; }
        }

        public List<Point>[] Objects
        {
            get { return _listObject; }
        }

        public FloodFillStack()
        {
            _labelCount = 1;
            _listObject = new List<Point>[] { new List<Point>() };
        }

        /// <summary>
        /// Labels the crop of the single ROI's bound, seeding from the pixels inside the ROI.
        /// </summary>
        public void Process(Bitmap srcImage, int brightness, int areaThreshold, Work workParam)
        {
            Label(srcImage, brightness, areaThreshold, workParam.SingleROI.AlignedPixelPoints, workParam.SingleROI.AlignedPixelPointsBound);
        }

        /// <summary>
        /// Labels the crop of region B's bound of the double ROI, seeding from the pixels inside B.
        /// </summary>
        public void ColorProcess(Bitmap srcImage, int brightness, int areaThreshold, Work workParam)
        {
            Label(srcImage, brightness, areaThreshold, workParam.DoubleROI.AlignedPixelPoints_B, workParam.DoubleROI.AlignedPixelPointsBound_B);
        }

        private unsafe void Label(Bitmap srcImage, int brightness, int areaThreshold, Point[] roiPoints, Rectangle roiBound)
        {
            int width = srcImage.Width;
            int height = srcImage.Height;
            BitmapData data = srcImage.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.ReadOnly, srcImage.PixelFormat);
            int stride = data.Stride;
            byte* ptrSrc = (byte*)data.Scan0.ToPointer();

            List<List<Point>> listObject = new List<List<Point>>(_listObject);
            bool[] visited = new bool[width * height];
            Stack<Point> stack = new Stack<Point>();

            List<Point>[] listPointInROI = PointInPolygon.ListPointInPolygon(roiPoints, roiBound);
            for (int j = 0; j < listPointInROI.Length && j < height; j++)
            {
                List<Point> listPointRow = listPointInROI[j];
                for (int c = 0; c + 1 < listPointRow.Count; c += 2)
                {
                    for (int i = listPointRow[c].X; i <= listPointRow[c + 1].X && i < width; i++)
                    {
                        if (visited[j * width + i] || ptrSrc[j * stride + i] != brightness)
                        {
                            continue;
                        }

                        // Fill the object from this seed: every pixel is marked when pushed, so
                        // it enters the object once.
                        List<Point> listObjectPoint = new List<Point>();
                        visited[j * width + i] = true;
                        stack.Push(new Point(i, j));
                        while (stack.Count > 0)
                        {
                            Point p = stack.Pop();
                            listObjectPoint.Add(p);
                            for (int y = Math.Max(p.Y - 1, 0); y <= Math.Min(p.Y + 1, height - 1); y++)
                            {
                                for (int x = Math.Max(p.X - 1, 0); x <= Math.Min(p.X + 1, width - 1); x++)
                                {
                                    if (!visited[y * width + x] && ptrSrc[y * stride + x] == brightness)
                                    {
                                        visited[y * width + x] = true;
                                        stack.Push(new Point(x, y));
                                    }
                                }
                            }
                        }

                        if (listObjectPoint.Count > areaThreshold)
                        {
                            listObject.Add(listObjectPoint);
                            _labelCount++;
                        }
                    }
                }
            }

            srcImage.UnlockBits(data);
            _listObject = listObject.ToArray();
        }
    }
}
