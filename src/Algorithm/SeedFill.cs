/*
 * Collects the 8-connected region of non-zero pixels that can be reached from a seed point in a
 * private copy of a byte image. The constructor copies the buffer, and Process clears the result
 * list and runs the fill. The fill zeroes each pixel it takes, so no pixel is listed twice and the
 * caller's array is never changed. Because the copy stays zeroed, a later Process on the same
 * instance from a pixel of a region already filled returns an empty list.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;

namespace ImageLib.Algorithm
{
    public unsafe class SeedFill
    {
        private byte[] _src;
        private int _width;
        private int _height;
        private int _stride;

        /// <summary>
        /// Filled in the order pixels are taken; Object returns this same list, which the next
        /// Process clears.
        /// </summary>
        private List<Point> _listptObject = new List<Point>();
        public List<Point> Object
        {
            get { return _listptObject; }
        }

        /// <summary>
        /// Pixels are addressed as y × stride + x, one byte each; width and height bound the fill,
        /// and stride is only the row step.
        /// </summary>
        public SeedFill(byte[] src, int width, int height, int stride)
        {
            _width = width;
            _height = height;
            _stride = stride;

            _src = new byte[src.Length];
            Buffer.BlockCopy(src, 0, _src, 0, src.Length);
        }

        public void Process(int seedX, int seedY, int brightness)
        {
            _listptObject.Clear();

            SeedFill8(seedX, seedY, brightness);
        }


        private void SeedFill8(int seedX, int seedY, int brightness)
        {
            // A stack in place of one call per pixel, which overflowed on large objects; the
            // neighbours go on in reverse, to be taken in the order the calls took them.
            Stack<Point> stack = new Stack<Point>();
            stack.Push(new Point(seedX, seedY));

            while (stack.Count > 0)
            {
                Point pt = stack.Pop();
                seedX = pt.X;
                seedY = pt.Y;

                // Out-of-range points are dropped when popped rather than before they are pushed,
                // and a zero byte marks both background and pixels already visited.
                if ((seedX < 0) || (seedY < 0) || (seedX >= _width) || (seedY >= _height) || _src[seedY * _stride + seedX] <= 0)
                    continue;

                _listptObject.Add(new Point(seedX, seedY));
                // Zeroing the pixel before pushing its neighbours stops a pixel reached from
                // several sides from being added again.
                _src[seedY * _stride + seedX] = 0;

                stack.Push(new Point(seedX - 1, seedY + 1));
                stack.Push(new Point(seedX, seedY + 1));
                stack.Push(new Point(seedX + 1, seedY + 1));
                stack.Push(new Point(seedX + 1, seedY));
                stack.Push(new Point(seedX + 1, seedY - 1));
                stack.Push(new Point(seedX, seedY - 1));
                stack.Push(new Point(seedX - 1, seedY - 1));
                stack.Push(new Point(seedX - 1, seedY));
            }
        }
    }
}
