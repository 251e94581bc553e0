using System;
using System.Drawing;
using System.Collections.Generic;
using ImageLib.Params;
using ImageLib.EnumType;

namespace ImageLib.Algorithm
{
    /// <summary>
    /// Generalized Hough alignment over an image pyramid. One LevelGHT per pyramid level holds the
    /// R-table of the template (level 0 is full size, each level halves the one below). A run
    /// searches the whole image and the full rotation range at the top level, then refines
    /// position and angle at level 0 around the coarse match.
    /// The bitmaps given are the 8bpp crop of the search region B; the template is region A.
    /// </summary>
    public class GHT : ICloneable
    {
        // Pyramid levels 0 .. LEVEL_BOUNDARY_BASE, the top one being the coarse search
        private static readonly int TOP_LEVEL = (int)MATCH_TYPE.LEVEL_BOUNDARY_BASE;
        private static readonly int ENTRY = 360;
        // pixels of gradient context kept around an area (FastEdgeCanny leaves a 3 pixel border)
        private static readonly int MARGIN = 4;

        private EDGE_DIRECTION _eEdgeDirection;
        private int _minAngle;
        private int _maxAngle;
        private int _minThreshold;
        private int _maxThreshold;
        private int _maxVote;
        private LevelGHT[] _levelGHT;
        private Point _match;
        private double _dAngle;

        public GHT(EDGE_DIRECTION eEdgeDirection)
        {
            _eEdgeDirection = eEdgeDirection;
            _maxVote = 0;
            _levelGHT = null;
            _match = new Point(-1, -1);
            _dAngle = 0;
        }

        private GHT(GHT ght)
        {
            _eEdgeDirection = ght._eEdgeDirection;
            _minAngle = ght._minAngle;
            _maxAngle = ght._maxAngle;
            _minThreshold = ght._minThreshold;
            _maxThreshold = ght._maxThreshold;
            _maxVote = ght._maxVote;
            if (ght._levelGHT != null)
            {
                _levelGHT = new LevelGHT[ght._levelGHT.Length];
                for (int i = 0; i < _levelGHT.Length; i++)
                {
                    _levelGHT[i] = (LevelGHT)ght._levelGHT[i].Clone();
                }
            }
            _match = ght._match;
            _dAngle = ght._dAngle;
        }

        // Half range of the coarse rotation search in degrees (180 : full turn)
        public int MinAngle { get { return _minAngle; } set { _minAngle = value; } }
        public int MaxAngle { get { return _maxAngle; } set { _maxAngle = value; } }
        // Edge Canny Filter thresholds
        public int MinThreshold { get { return _minThreshold; } set { _minThreshold = value; } }
        public int MaxThreshold { get { return _maxThreshold; } set { _maxThreshold = value; } }
        // Level 0 votes of the taught template, the 100 % of similarity
        public int MaxVote { get { return _maxVote; } set { _maxVote = value; } }
        // Index = pyramid level, null until taught
        public LevelGHT[] LevelGHT { get { return _levelGHT; } }
        // Reference point (template centre) found, in image coordinates; -1 when not found
        public Point Match { get { return _match; } }
        // Angle found in radians, (-pi, pi], counter-clockwise on screen
        public double Angle { get { return _dAngle; } }

        /// <summary>
        /// Registers the R-table of every pyramid level from region A of the template image.
        /// </summary>
        public ERROR_MESSAGE MakeRTables(Bitmap templateImage, Work workParam)
        {
            Rectangle searchBound = workParam.DoubleROI.AlignedPixelPointsBound_B;
            Rectangle template = workParam.DoubleROI.AlignedPixelPointsBound_A;
            template.Offset(-searchBound.X, -searchBound.Y);
            template.Intersect(new Rectangle(0, 0, templateImage.Width, templateImage.Height));

            _levelGHT = null;
            int width = templateImage.Width;
            int height = templateImage.Height;
            int stride = width;
            byte[] image = Functions.Functions.BitmapToBytes(templateImage);
            if (image == null)
            {
                return ERROR_MESSAGE.ERROR_IMAGE_SIZE;
            }

            ImagePyramid pyramid = new ImagePyramid();
            LevelGHT[] levelGHT = new LevelGHT[TOP_LEVEL + 1];
            for (int level = 0; level <= TOP_LEVEL; level++)
            {
                if (level > 0)
                {
                    image = pyramid.Process(image, ref width, ref height, ref stride);
                }

                int left = template.Left >> level;
                int top = template.Top >> level;
                int right = Math.Min(template.Right >> level, width);
                int bottom = Math.Min(template.Bottom >> level, height);

                // edges are taken inside the template, gradients over a margin around it
                int areaLeft = Math.Max(left - MARGIN, 0);
                int areaTop = Math.Max(top - MARGIN, 0);
                int areaRight = Math.Min(right + MARGIN, width);
                int areaBottom = Math.Min(bottom + MARGIN, height);

                EdgeMagnitude edgeMagnitude = new EdgeMagnitude();
                edgeMagnitude.Process(image, width, height, stride, areaLeft, areaTop, areaRight, areaBottom, level <= 0);

                levelGHT[level] = new LevelGHT(ENTRY);
                levelGHT[level].MaxMagnitude = edgeMagnitude.MaxMagnitude;
                ERROR_MESSAGE error = levelGHT[level].RegisterRTable(image, width, height, stride, areaLeft, areaTop, areaRight, areaBottom,
                    left, top, right, bottom, level, _minThreshold, _maxThreshold, _eEdgeDirection, workParam.EdgeContrast);
                if (error != ERROR_MESSAGE.ERROR_NONE)
                {
                    return error;
                }
            }

            _levelGHT = levelGHT;
            return ERROR_MESSAGE.ERROR_NONE;
        }

        /// <summary>
        /// Finds the template in the search image: Match, Angle and LevelGHT[0].MaxVotes.
        /// </summary>
        public ERROR_MESSAGE Process(Bitmap searchImage, Work workParam)
        {
            _match = new Point(-1, -1);
            _dAngle = 0;
            if (_levelGHT == null)
            {
                return ERROR_MESSAGE.ERROR_TEMPLATE_NULL;
            }

            byte[][] images = new byte[TOP_LEVEL + 1][];
            int[] widths = new int[TOP_LEVEL + 1];
            int[] heights = new int[TOP_LEVEL + 1];
            int width = searchImage.Width;
            int height = searchImage.Height;
            int stride = width;
            images[0] = Functions.Functions.BitmapToBytes(searchImage);
            if (images[0] == null)
            {
                return ERROR_MESSAGE.ERROR_IMAGE_SIZE;
            }
            widths[0] = width;
            heights[0] = height;

            ImagePyramid pyramid = new ImagePyramid();
            for (int level = 1; level <= TOP_LEVEL; level++)
            {
                images[level] = pyramid.Process(images[level - 1], ref width, ref height, ref stride);
                widths[level] = width;
                heights[level] = height;
            }

            // coarse : whole area, full rotation range
            width = widths[TOP_LEVEL];
            height = heights[TOP_LEVEL];
            Point[] area = new Point[] { new Point(0, 0), new Point(width - 1, 0), new Point(width - 1, height - 1), new Point(0, height - 1) };
            ERROR_MESSAGE error = _levelGHT[TOP_LEVEL].ProcessGHT(images[TOP_LEVEL], width, height, width, 0, 0, width, height,
                area, 0, 0, _minAngle, _maxAngle, _minThreshold, _maxThreshold, TOP_LEVEL);
            if (error != ERROR_MESSAGE.ERROR_NONE)
            {
                return error;
            }

            // a level-L pixel x covers level-0 pixel 2^L * x + 2^L - 1 (ImagePyramid)
            int refx = ((int)_levelGHT[TOP_LEVEL].MatchX << TOP_LEVEL) + (1 << TOP_LEVEL) - 1;
            int refy = ((int)_levelGHT[TOP_LEVEL].MatchY << TOP_LEVEL) + (1 << TOP_LEVEL) - 1;
            int angle = (int)Math.Round(_levelGHT[TOP_LEVEL].Angle * 180 / Math.PI);

            // fine : level 0 around the coarse match, the template turned freely
            width = widths[0];
            height = heights[0];
            int half = (int)Math.Sqrt(_levelGHT[0].Width * _levelGHT[0].Width + _levelGHT[0].Height * _levelGHT[0].Height) / 2 + 8;
            int left = Math.Max(refx - half, 0);
            int top = Math.Max(refy - half, 0);
            int right = Math.Min(refx + half, width);
            int bottom = Math.Min(refy + half, height);
            Point[] window = new Point[] { new Point(left, top), new Point(right - 1, top), new Point(right - 1, bottom - 1), new Point(left, bottom - 1) };
            error = _levelGHT[0].ProcessGHT(images[0], width, height, width, left, top, right, bottom,
                window, refx, refy, angle, angle, _minThreshold, _maxThreshold, 0);
            if (error != ERROR_MESSAGE.ERROR_NONE)
            {
                return error;
            }

            // the fine angle comes back in radians [0, 2 pi]
            double radian = _levelGHT[0].Angle % (2 * Math.PI);
            if (radian > Math.PI)
            {
                radian -= 2 * Math.PI;
            }
            _dAngle = radian;

            Rectangle searchBound = workParam.DoubleROI.AlignedPixelPointsBound_B;
            _match = new Point((int)Math.Round(_levelGHT[0].MatchX) + searchBound.X, (int)Math.Round(_levelGHT[0].MatchY) + searchBound.Y);
            return ERROR_MESSAGE.ERROR_NONE;
        }

        /// <summary>
        /// Edge points of the level 0 template placed at Match and Angle, in image coordinates.
        /// </summary>
        public List<Point> GetEdgePoints()
        {
            List<Point> points = new List<Point>();
            if (_levelGHT == null)
            {
                return points;
            }

            double cos = Math.Cos(_dAngle);
            double sin = Math.Sin(_dAngle);
            foreach (List<RT> rTable in _levelGHT[0].RTables)
            {
                foreach (RT rt in rTable)
                {
                    // RT holds (reference - point) * 100
                    double dx = rt.DX / 100d;
                    double dy = rt.DY / 100d;
                    points.Add(new Point((int)Math.Round(_match.X - (cos * dx + sin * dy)), (int)Math.Round(_match.Y - (-sin * dx + cos * dy))));
                }
            }
            return points;
        }

        public object Clone()
        {
            return new GHT(this);
        }
    }
}
