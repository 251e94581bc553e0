/*
 * Reduces foreground runs to their midpoints. Each horizontal run and each vertical run in the
 * source marks one center pixel in a new zeroed buffer. Every marked pixel is then appended to
 * Edge, row by row. Process only appends, so points from earlier calls stay in Edge.
 */
using System.Collections.Generic;
using System.Drawing;

namespace ImageLib.Algorithm
{
	public class Skeletonization
	{
		private int _bg;
	    private int _fg = 255;
        
        private List<Point> _listptEdge = new List<Point>();
        public List<Point> Edge
        {
            get
            {
                return _listptEdge;
            }         
        }

        public Skeletonization() { }
		public Skeletonization(int fg, int bg)
		{
		    _fg = fg;
		    _bg = bg;
		}

		public byte[] Process(byte[] src, int width, int height, int stride)
		{
		    byte[] dst = new byte[stride * height];

		    for (int y = 0; y < height; y++)
		    {
		        int n = -1;
		        int i = y * stride;
		        for (int x = 0; x < width; x++)
		        {
		            int j = i + x;
		            if (n == -1)
		            {
		                if (src[j] == _fg)
		                {
		                    n = x;
		                }
		            }
		            else if (src[j] != _fg)
		            {
		                // The run covers n to x-1. Since >> binds looser than -, its midpoint is n
		                // + (x-n)/2, so a run from 4 to 9 marks 7.
		                dst[i + n + (x - n >> 1)] = (byte)_fg;
		                n = -1;
		            }
		        }
		        // A run that reaches the right edge ends at width.
		        if (n != -1)
		            dst[i + n + (width - n >> 1)] = (byte)_fg;
		    }
		    for (int x = 0; x < width; x++)
		    {
		        int n = -1;
		        for (int y = 0; y < height; y++)
		        {
		            int i = y * stride + x;
		            if (n == -1)
		            {
		                if (src[i] == _fg)
		                {
		                    n = y;
		                }
		            }
		            else if (src[i] != _fg)
		            {
		                dst[(n + (y - n >> 1)) * stride + x] = (byte)_fg;
		                n = -1;
		            }
		        }

		        // A run that reaches the bottom ends at height.
		        if (n != -1)
		            dst[(n + (height - n >> 1)) * stride + x] = (byte)_fg;
		    }

		    // Points are gathered row by row, so Edge is ordered by y, then by x.
		    for (int y = 0; y < height; y++)
		    {
		        int i = y * stride;
		        for (int x = 0; x < width; x++)
		        {
		            int j = i + x;
		            if (dst[j] == _fg)
		                _listptEdge.Add(new Point(x, y));
		        }
		    }

		    return (byte[])dst.Clone();
		}
	}
}
