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

        private List<Point> _listptObject = new List<Point>();
        public List<Point> Object
        {
            get { return _listptObject; }
        }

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


        private void SeedFill8(int seedX, int seedY, int brightnewss)
        {

            if ((seedX < 0) || (seedY < 0) || (seedX >= _width) || (seedY >= _height) || _src[seedY * _stride + seedX] <= 0)
                return;

            _listptObject.Add(new Point(seedX, seedY));
            _src[seedY * _stride + seedX] = 0;

            SeedFill8(seedX - 1, seedY, brightnewss);
            SeedFill8(seedX - 1, seedY - 1, brightnewss);
            SeedFill8(seedX, seedY - 1, brightnewss);
            SeedFill8(seedX + 1, seedY - 1, brightnewss);
            SeedFill8(seedX + 1, seedY, brightnewss);
            SeedFill8(seedX + 1, seedY + 1, brightnewss);
            SeedFill8(seedX, seedY + 1, brightnewss);
            SeedFill8(seedX - 1, seedY + 1, brightnewss);
        }
    }
}
