/*
 * Finds a registered edge template in a grayscale image by voting. RegisterRTable runs an edge
 * filter over a template region and files each kept edge point's offset to the region centre, in
 * hundredths of a pixel, under the bin of that point's gradient direction. The ProcessGHT,
 * ProcessGHTSurface and ProcessGHTRange methods run an edge filter on a target and, for each
 * candidate angle, rotate the stored offsets and shift their bins by the same number of steps.
 * Every target edge pixel then votes for possible template centres in an accumulator array, and
 * the strongest cell gives MatchX, MatchY, Angle and MaxVotes, often refined by fitting a parabola
 * to neighbouring counts. ProcessFast instead turns the unrotated offsets toward a position the
 * caller already expects. The bin lists, the gradient histogram and MaxMagnitude are shared state:
 * MaxMagnitude must be 50 or more before RegisterRTable builds anything, and the match methods
 * read the lists it filled.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using ImageLib.Matrix;
using ImageLib.Params;
using ImageLib.EnumType;

namespace ImageLib.Algorithm
{
    public class LevelGHT : ICloneable
    {
        //Constructor Functions
        public LevelGHT(int entry)
        {
            // Creates _entry empty bin lists and sets the match results to -1, so MatchX, MatchY,
            // Angle and Similarity read as -1 until a match method writes them. _maxMagnitude and
            // _maxDistance keep their default of 0, which means RegisterRTable refuses to build
            // until MaxMagnitude has been set to 50 or more.
            _entry = entry;
            // _dAngleUnit is the width of one bin in radians: 360 entries give about 0.01745, one
            // degree, and 720 entries half a degree. It is fixed here, and setting Entry later
            // changes neither this unit nor the number of lists.
            _dAngleUnit = 2 * Math.PI / _entry;                                //Angle unit for general GHT
            _listRTable = new List<RT>[_entry];
            for (int i = 0; i < _entry; i++)
            {
                _listRTable[i] = new List<RT>();
            }
            // Holds 360 counts. RegisterRTable copies the edge filter's gradient histogram into
            // it, and the default branch of ProcessGHT reads indices 0 to 359 from it.
            _gradientHisto = new int[360];
            _dReferenceX = 0;
            _dReferenceY = 0;
            _maxVote = 0;
            _referenceVotes = 0;
            _dMatchX = -1;
            _dMatchY = -1;
            _dAngle = -1;
            _dSimilarity = -1;
            _templateWidth = -1;
            _templateHeight = -1;
            _templateStride = -1;
            _templateEdgeCount = -1;
            // These two settings are only stored here. RegisterRTable takes its own contrast and
            // direction arguments, while ProcessGHTSurface and ProcessGHTRange pass
            // _eEdgeDirection to their edge filter.
            _eEdgeContrast = EDGE_CONTRAST.EDGE_CONTRAST_LOW;
            _eEdgeDirection = EDGE_DIRECTION.EDGE_DIRECTION_CURVE;
        }

        //Get Set Property
        public List<RT>[] RTables { get { return _listRTable; } set { _listRTable = value; } }
        /// <summary>
        /// Each angle search except ProcessFast clears this list first and then adds one entry per
        /// candidate angle, so it holds only the latest run. The default branch of ProcessGHT
        /// clears it and adds nothing.
        /// </summary>
        public List<BestMatch> BestMatch { get { return _listBestMatch; } }
        /// <summary>
        /// RegisterRTable sets it to the centre of the ghtleft..ghtright span, so it can fall on a
        /// half pixel.
        /// </summary>
        public double ReferenceX { get { return _dReferenceX; } }        // X Coordinate of Reference point in Template
        public double ReferenceY { get { return _dReferenceY; } }        // Y Coordinate of Reference point in Template
        /// <summary>
        /// Changing this after construction leaves _dAngleUnit and the length of RTables as the
        /// constructor set them. Every bin loop in the class still runs from 0 to _entry - 1.
        /// </summary>
        public int Entry { get { return _entry; } set { _entry = value; } }       // GHT Table Entries
        public int ReferenceVotes { get { return _referenceVotes; } set { _referenceVotes = value; } }       // Candidate Point When at Most voted
        /// <summary>
        /// Its meaning depends on the method that ran last. In most branches it is the peak
        /// accumulator sum. After the default branch of ProcessGHT it is the count of template
        /// points that land next to a target edge in the validation step.
        /// </summary>
        public int MaxVotes { get { return _maxVote; } }       // the votes when max voted
        // X Coordinate of Found Location in Target - Range : [0, iImageWidth)
        public double MatchX { get { return _dMatchX; } }
        // Y Coordinate of Found Location in Target - Range : [0, iImageHeight)
        public double MatchY { get { return _dMatchY; } }
        // Angle of Found Location in Target
        public double Angle { get { return _dAngle; } set { _dAngle = value; } }
        // Matching Rate of Candidate Point
        public double Similarity { get { return _dSimilarity; } set { _dSimilarity = value; } }
        // Width of Template
        public int Width { get { return _templateWidth; } set { _templateWidth = value; } }
        // Height of Template
        public int Height { get { return _templateHeight; } set { _templateHeight = value; } }
        // Stride of Template
        public int Stride { get { return _templateStride; } }
        // Point Number of Template
        public int EdgeCount { get { return _templateEdgeCount; } set { _templateEdgeCount = value; } }
        public EDGE_CONTRAST EdgeContrast { get { return _eEdgeContrast; } set { _eEdgeContrast = value; } }
        public EDGE_DIRECTION EdgeDirection { get { return _eEdgeDirection; } set { _eEdgeDirection = value; } }

        /// <summary>
        /// A replacement array must hold at least 360 counts, because the default branch of
        /// ProcessGHT reads indices 0 to 359. RegisterRTable copies as many counts as this array
        /// holds.
        /// </summary>
        public int[] GradientHisto { get { return _gradientHisto; } set { _gradientHisto = value; } }
        /// <summary>
        /// This value is passed to every FastEdgeCanny call. RegisterRTable returns
        /// ERROR_NOT_ENOUGH_EDGE while it is below 50. It starts at 0, so a caller must set it
        /// before registering.
        /// </summary>
        public int MaxMagnitude { get { return _maxMagnitude; } set { _maxMagnitude = value; } }
        public int MaxDistance { get { return _maxDistance; } set { _maxDistance = value; } }

        /// <summary>
        /// Holds one list per gradient-direction bin, indexed 0 to _entry - 1. Each list stores
        /// offsets from template edge points to the reference point, scaled by 100. The match loops
        /// index every bin up to _entry - 1 and read its Count, so an array assigned through
        /// RTables needs at least _entry non-null lists.
        /// </summary>
        private List<RT>[] _listRTable;
        private List<BestMatch> _listBestMatch = new List<BestMatch>();
        private int[] _gradientHisto;                    //Template Gradient Histogram
        private double _dReferenceX;                        //Variables in GHT
        private double _dReferenceY;
        private int _entry;
        private int _maxVote;
        private int _referenceVotes;
        private int _maxMagnitude;
        private double _dMatchX;
        private double _dMatchY;
        private double _dAngle;
        private double _dSimilarity;
        private double _dAngleUnit;
        private int _skipCount;
        private int _templateWidth;
        private int _templateHeight;
        private int _templateStride;
        private int _templateEdgeCount;
        private int _maxDistance;
        private EDGE_CONTRAST _eEdgeContrast;
        private EDGE_DIRECTION _eEdgeDirection;

        //Copy Constructor
        private LevelGHT(LevelGHT levelGHT)
        {
            // Builds a new array and new lists for the bins, but adds the elements as they are
            // without cloning them. A null bin stays null, and a null table stays null.
            if (levelGHT._listRTable != null)
            {
                _listRTable = new List<RT>[levelGHT._listRTable.Length];
                for (int i = 0; i < levelGHT._listRTable.Length; i++)
                {
                    if (levelGHT._listRTable[i] != null)
                    {
                        _listRTable[i] = new List<RT>();
                        for (int j = 0; j < levelGHT._listRTable[i].Count; j++)
                        {
                            _listRTable[i].Add(levelGHT._listRTable[i][j]);
                        }
                    }
                }
            }
            else
            {
                _listRTable = null;
            }

            // Best matches are copied through their own Clone, and null entries are kept as null.
            // The copy's list is never null, even when the source's list is null.
            this._listBestMatch = new List<BestMatch>();
            if (levelGHT._listBestMatch != null)
            {
                for (int i = 0; i < levelGHT._listBestMatch.Count; i++)
                {
                    this._listBestMatch.Add(levelGHT._listBestMatch[i] != null ? (BestMatch)levelGHT._listBestMatch[i].Clone() : null);
                }
            }

            // int[].Clone gives an independent array of the counts, so changing the copy's
            // histogram leaves the source unchanged.
            this._gradientHisto = levelGHT._gradientHisto != null ? (int[])levelGHT._gradientHisto.Clone() : null;
            this._dReferenceX = levelGHT._dReferenceX;
            this._dReferenceY = levelGHT._dReferenceY;
            this._entry = levelGHT._entry;
            this._maxVote = levelGHT._maxVote;
            this._referenceVotes = levelGHT._referenceVotes;
            this._maxMagnitude = levelGHT._maxMagnitude;
            this._dMatchX = levelGHT._dMatchX;
            this._dMatchY = levelGHT._dMatchY;
            this._dAngle = levelGHT._dAngle;
            this._dSimilarity = levelGHT._dSimilarity;
            this._dAngleUnit = levelGHT._dAngleUnit;
            this._skipCount = levelGHT._skipCount;
            this._templateWidth = levelGHT._templateWidth;
            this._templateHeight = levelGHT._templateHeight;
            this._templateStride = levelGHT._templateStride;
            this._templateEdgeCount = levelGHT._templateEdgeCount;
            this._maxDistance = levelGHT._maxDistance;
            this._eEdgeContrast = levelGHT._eEdgeContrast;
            this._eEdgeDirection = levelGHT._eEdgeDirection;
        }

        // Register Template By Rotatable Shape Template
        // *image : Image Array, Host Pointer
        // width : Image Width
        // height : Image Height
        // stride : Image Strige
        // left : ROI left border
        // top : ROI top border
        // right : ROI right border
        // bottom : ROI bottom border
        // level : Edge Point Extract Level
        // minThreshold : Edge Canny Filter Min Threshold
        // maxThreshold : Edge Canny Filter Max Threshold
        // eEdgeDirection : Edge Point Extract Direction Setting
        // eEdgeContrast : Edge Point Extract Contrast Setting
        public ERROR_MESSAGE RegisterRTable(byte[] image, int width, int height, int stride, int left, int top, int right, int bottom, int ghtleft, int ghttop, int ghtright, int ghtbottom, int level, int minThreshold, int maxThreshold, EDGE_DIRECTION eEdgeDirection, EDGE_CONTRAST eEdgeContrast)
        {
            // Builds the bin lists from the template's edge points. The edge filter uses the ght
            // rectangle as its rotated ROI, weak points are dropped according to contrast, the
            // rest are thinned according to level, and each kept point's offset to the rectangle
            // centre is filed under its gradient bin. bIsBlur is true for level 0 or below, the
            // same rule every method here uses.
            bool bIsBlur = level <= 0;

            // The template size is the absolute span between the borders, so swapped borders still
            // give a positive size. The stride is taken equal to the width.
            this._templateWidth = Math.Abs(right - left);
            this._templateHeight = Math.Abs(bottom - top);
            this._templateStride = this._templateWidth;
            this._templateEdgeCount = 0;
            List<Point> point = new List<Point>();
            List<double> grad = new List<double>();

            // EXTRACT_LEVEL_HIGH returns success at once. By then the size fields have been set,
            // but no list, histogram or reference point has been touched, so the previous tables
            // remain.
            if (level == (int)EXTRACT_EDGE_LEVEL.EXTRACT_LEVEL_HIGH)
            {
                return ERROR_MESSAGE.ERROR_NONE;
            }

            FastEdgeCanny tempFastEdgeCanny = new FastEdgeCanny();
            // The ght rectangle becomes four corners for the edge filter, in the order top-left,
            // top-right, bottom-right, bottom-left.
            Point[] rotateROI = new Point[4];
            rotateROI[0] = new Point(ghtleft, ghttop);
            rotateROI[1] = new Point(ghtright, ghttop);
            rotateROI[2] = new Point(ghtright, ghtbottom);
            rotateROI[3] = new Point(ghtleft, ghtbottom);

            // With the default MaxMagnitude of 0, registration always stops here with
            // ERROR_NOT_ENOUGH_EDGE. MaxMagnitude has to be set to at least 50 before this call.
            if (_maxMagnitude < 50)
            {
                return ERROR_MESSAGE.ERROR_NOT_ENOUGH_EDGE;
            }
            else
            {
                // Reassigning image changes only the local variable. The code below reads the edge
                // points, their magnitudes and gradients, and both histograms back from the filter
                // object.
                image = tempFastEdgeCanny.ProcessGHT(image, width, height, stride, left, top, right, bottom, rotateROI, bIsBlur, minThreshold, maxThreshold, eEdgeDirection, _maxMagnitude);
            }
            // Copies _gradientHisto.Length counts, which is 360 unless the property was replaced,
            // so the filter's histogram must hold at least that many.
            Array.Copy(tempFastEdgeCanny.GradientHisto, _gradientHisto, _gradientHisto.Length);

            // Rejects fewer than 20 edge points. The template gradient histogram has already been
            // overwritten by then.
            if (tempFastEdgeCanny.Edge.Count < 20)
            {
                return ERROR_MESSAGE.ERROR_NOT_ENOUGH_EDGE;
            }

            // This local maxMagnitude is the number of magnitude bins in the filter's histogram.
            // It is separate from the _maxMagnitude field.
            int maxMagnitude = tempFastEdgeCanny.Histogram.GetLength(0);
            int ptPercentByContrast = 0;
            int tempCount = 0;
            int minMagnitude = 0;

            // HIGH keeps about the strongest 70 percent of edge points and MEDIUM about 80
            // percent. LOW leaves the target at 0, so minMagnitude stays 0 and every point passes.
            // For example, 1000 edge points with HIGH give a target of 700.
            switch (eEdgeContrast)
            {
                case EDGE_CONTRAST.EDGE_CONTRAST_HIGH:
                    ptPercentByContrast = tempFastEdgeCanny.Edge.Count * 70 / 100;
                    break;
                case EDGE_CONTRAST.EDGE_CONTRAST_MEDIUM:
                    ptPercentByContrast = tempFastEdgeCanny.Edge.Count * 80 / 100;
                    break;
                case EDGE_CONTRAST.EDGE_CONTRAST_LOW:
                default:
                    break;
            }

            if (eEdgeContrast != EDGE_CONTRAST.EDGE_CONTRAST_LOW)
            {
                // Walks the magnitude histogram down from the strongest bin, summing counts until
                // the target is reached, and that bin becomes minMagnitude. For example, top
                // non-empty bins holding 300, 250 and 200 give running sums of 300, 550 and 750,
                // so against 700 the third bin is the cut and all 750 points at or above it pass.
                // If the target is never reached, minMagnitude stays 0.
                for (int i = maxMagnitude - 1; i >= 0; i--)
                {
                    if (tempFastEdgeCanny.Histogram[i] != 0)
                    {
                        tempCount += tempFastEdgeCanny.Histogram[i];
                        if (tempCount >= ptPercentByContrast)
                        {
                            minMagnitude = i;
                            break;
                        }
                    }
                }
            }

            // Keeps every PT_SKIP_LEVEL-th edge point, counting from index 0, among those at or
            // above minMagnitude. For example, 1000 points give 1000 / 150 + 1 = 7, so indices 0,
            // 7, 14 and onward are tested, about 143 points in all.
            int count = tempFastEdgeCanny.Edge.Count;
            if (level == (int)EXTRACT_EDGE_LEVEL.EXTRACT_LEVEL_MEDIUM)  //Medium, 1/150, approximately 1/2 
            {
                int PT_SKIP_LEVEL = tempFastEdgeCanny.Edge.Count / 150 + 1;
                for (int i = 0; i < count; i++)
                {
                    if (tempFastEdgeCanny.EdgeMagnitude[i] >= minMagnitude && i % PT_SKIP_LEVEL == 0)
                    {
                        point.Add(new Point(tempFastEdgeCanny.Edge[i].X, tempFastEdgeCanny.Edge[i].Y));
                        grad.Add(tempFastEdgeCanny.EdgeGradient[i]);
                    }
                }
            }
            else if (level == (int)EXTRACT_EDGE_LEVEL.EXTRACT_LEVEL_LOW)   //Low, 1/1500, approximately 1/8
            {
                // Thins the same way with a divisor of 1500: 1000 points give a step of 1 and 3000
                // points a step of 3. The loop starts at 1, so index 0 is never taken.
                int PT_SKIP_LEVEL = tempFastEdgeCanny.Edge.Count / 1500 + 1;
                for (int i = 1; i < count; i++)
                {
                    if (i % PT_SKIP_LEVEL == 0 &&
                        tempFastEdgeCanny.EdgeMagnitude[i] >= minMagnitude)
                    {
                        point.Add(new Point(tempFastEdgeCanny.Edge[i].X, tempFastEdgeCanny.Edge[i].Y));
                        grad.Add(tempFastEdgeCanny.EdgeGradient[i]);
                    }
                }
            }
            else    //Very Fine
            {
                // Every other level, including 0 and below, keeps each point that passes the
                // magnitude cut.
                for (int i = 0; i < count; i++)
                {
                    if (tempFastEdgeCanny.EdgeMagnitude[i] >= minMagnitude)  //Original Edge Intensity
                    {
                        point.Add(new Point(tempFastEdgeCanny.Edge[i].X, tempFastEdgeCanny.Edge[i].Y));
                        grad.Add(tempFastEdgeCanny.EdgeGradient[i]);
                    }
                }
            }

            // The reference is the centre of the ght rectangle, not of the left/top/right/bottom
            // ROI. For example, ghtleft 100 and ghtright 201 give 150.5.
            _dReferenceX = (ghtleft + ghtright) / 2d;
            _dReferenceY = (ghttop + ghtbottom) / 2d;
            // Counts each kept point once, although MEDIUM files most of them under three bins.
            _templateEdgeCount = point.Count;

            int idx = 0;
            _maxDistance = 0;

            // New offsets are appended to the existing lists and nothing here clears them.
            // Registering twice on one instance therefore keeps the first template's offsets as
            // well.
            foreach (Point pt in point)
            {
                // Gradients are read as degrees: a negative value gets 360 added, and the bin is
                // the degrees divided by the bin width in degrees. For example, with 360 entries a
                // gradient of -90 becomes 270 and lands in bin 270; with 180 entries it lands in
                // bin 135.
                double radian = grad[idx] < 0 ? 360 + grad[idx] : grad[idx];
                int bin = (int)(radian / (360.0 / _entry));

                // Each offset points from the edge point to the reference. It is scaled by 100 and
                // truncated to int, so a 12.5 pixel offset is stored as 1250. The distance is
                // taken before scaling and only decides whether the neighbour bins get copies.
                double dX = _dReferenceX - pt.X;
                double dY = _dReferenceY - pt.Y;
                double distance = Math.Sqrt(dX * dX + dY * dY);
                dX *= 100;
                dY *= 100;
                // At MEDIUM level each offset is also filed in the two neighbouring bins, wrapping
                // from bin 0 to the last bin and back, so a target gradient one bin off still
                // finds it. A point exactly at the reference, with distance 0, goes into its own
                // bin only.
                if (level == (int)EXTRACT_EDGE_LEVEL.EXTRACT_LEVEL_MEDIUM)
                {
                    if (distance > 0)
                    {
                        if (bin == 0)
                        {
                            _listRTable[_entry - 1].Add(new RT((int)dX, (int)dY));
                            _listRTable[bin].Add(new RT((int)dX, (int)dY));
                            _listRTable[bin + 1].Add(new RT((int)dX, (int)dY));
                        }
                        else if (bin == _entry - 1)
                        {
                            _listRTable[bin - 1].Add(new RT((int)dX, (int)dY));
                            _listRTable[bin].Add(new RT((int)dX, (int)dY));
                            _listRTable[0].Add(new RT((int)dX, (int)dY));
                        }
                        else
                        {
                            _listRTable[bin - 1].Add(new RT((int)dX, (int)dY));
                            _listRTable[bin].Add(new RT((int)dX, (int)dY));
                            _listRTable[bin + 1].Add(new RT((int)dX, (int)dY));
                        }
                    }
                    else
                    {
                        _listRTable[bin].Add(new RT((int)dX, (int)dY));
                    }
                }
                else
                {
                    _listRTable[bin].Add(new RT((int)dX, (int)dY));
                }

                idx++;
            }

            return ERROR_MESSAGE.ERROR_NONE;
        }

        /// <summary>
        /// Approximates sine with parabolas. The first step, B·x + C·x·|x|, equals sin at 0, ±π/2
        /// and ±π, and the second blends in y·|y| with weight P. For example, x = π/6 gives 0.6667
        /// - 0.1111 = 0.5556, then 0.225·(0.3086 - 0.5556) + 0.5556 = 0.5000. At x = π/2 both steps
        /// give exactly 1, and at x = π the first step already gives 0.
        /// </summary>
        public double FixedSine(double x)
        {
            //Calculates the sine of x. Its input is {-pi,pi].
            //The function has about 0.2% error  

            const double B = 4.0 / Math.PI;
            const double C = -4.0 / (Math.PI * Math.PI);
            const double P = 0.225;

            double y = B * x + C * x * Math.Abs(x);
            y = P * (y * Math.Abs(y) - y) + y;   // Q * y + P * y * abs(y)
            return y;
        }

        // Process GHT
        // *image : Image Array, Host Pointer
        // width : Image Width
        // height : Image Height
        // stride : Image Stride
        // left : ROI left border
        // top : ROI top border
        // right : ROI right border
        // bottom : ROI bottom border
        // rotateROI : Fixed4-point ROI. used when not NULL, ignored when NULL
        // refx : Reference X-coordinate, Used when level 0(Very low precision);ignored on level:1,2
        // refy : Reference Y-coordinate, Used when level 0(Very low precision);ignored on level:1,2
        // minAngle : angle search range(Min) - Range : [0 ,359]
        // maxAngle : angle search range(Max) - Range : [0 ,359]
        // level : Matching Level
        // minThreshold : Edge Canny Filter Min Threshold
        // maxThreshold : Edge Canny Filter Max Threshold
        public ERROR_MESSAGE ProcessGHT(byte[] image, int width, int height, int stride, int left, int top, int right, int bottom, Point[] rotateROI, int refx, int refy, int minAngle, int maxAngle, int minThreshold, int maxThreshold, int level)
        {
            // Dispatches on level. LEVEL_BOUNDARY_BASE searches a symmetric angle range over the
            // whole image. APP_ALIGN_BASE searches the given range padded by a few bins and
            // refines angle and position below a pixel. Any other level estimates the angle from
            // gradient histograms and then votes only in a 100 by 100 window around (refx, refy).
            // Each path writes _dMatchX, _dMatchY, _dAngle and _maxVote; rotateROI and the two
            // thresholds go only to the edge filter.
            int i, j;
            double piOverTwo = Math.PI / 2;
            bool bIsBlur = level <= 0;
            FastEdgeCanny fastEdgeCanny = new FastEdgeCanny();

            // Both branches make the same call. Afterwards the target's edge points, gradients and
            // histogram are read from fastEdgeCanny, and the default branch also reads the
            // returned edge image.
            if (level == (int)MATCH_TYPE.LEVEL_BOUNDARY_BASE)
            {
                image = fastEdgeCanny.ProcessGHT(image, width, height, stride, left, top, right, bottom, rotateROI, bIsBlur, minThreshold, maxThreshold, EDGE_DIRECTION.EDGE_DIRECTION_CURVE, _maxMagnitude);
            }
            else
            {
                image = fastEdgeCanny.ProcessGHT(image, width, height, stride, left, top, right, bottom, rotateROI, bIsBlur, minThreshold, maxThreshold, EDGE_DIRECTION.EDGE_DIRECTION_CURVE, _maxMagnitude);
            }

            // Results are reset before any early return, so a call that fails for lack of edges
            // leaves MatchX and MatchY at -1 and MaxVotes at 0. Angle keeps its previous value.
            _maxVote = 0;
            _dMatchX = -1;
            _dMatchY = -1;

            int X_compute = 0;
            int Y_compute = 0;
            int x_temp = 0;
            int y_temp = 0;
            double tempX;
            int bin = 0;

            // The first two rows give a and b of the parabola a·x² + b·x + c through samples y1,
            // y2, y3 at x = 1, 2, 3, the same system ProcessGHTSurface builds in m1. So -b/(2a) -
            // 2 is the peak's offset from the middle sample. For example, counts 80, 100, 90 give
            // a = -15 and b = 65, a vertex at 2.167 and an offset of +0.167.
            double[] LU9 = new double[] { 0.5, -1, 0.5,
                                             -2.5, 4, -1.5,
                                             3, -3, 1 };

            // This branch searches the whole image for the best position at each angle. It does no
            // sub-pixel refinement, and the angle is the integer bin times _dAngleUnit.
            if (level == (int)MATCH_TYPE.LEVEL_BOUNDARY_BASE)
            {
                int[] HTable = new int[height * width];
                // Needs at least 50 target edge points, more than the 20 the default branch asks
                // for.
                if (fastEdgeCanny.Edge.Count < 50)
                {
                    return ERROR_MESSAGE.ERROR_NOT_ENOUGH_EDGE;
                }

                // Here minAngle alone sets a symmetric range of plus or minus minAngle, and the
                // passed maxAngle is ignored. With 360 entries, a request of 180 gives bins -180
                // to 179, one full turn with no rotation counted twice. A request of 10 gives -10
                // to 10, which is 21 angles.
                maxAngle = minAngle;
                if (minAngle == _entry / 2)
                {
                    maxAngle--;
                }

                // Converts degrees to bins by multiplying by _entry / 360 and truncating toward
                // zero, so with 720 entries 10 degrees is 20 bins.
                minAngle = (int)(-minAngle * Math.PI / 180 / _dAngleUnit);
                maxAngle = (int)(maxAngle * Math.PI / 180 / _dAngleUnit);
                _listBestMatch.Clear();
                for (int angle = minAngle; angle <= maxAngle; angle++)
                {
                    // Allocates a fresh accumulator for each angle, one int per image pixel, so
                    // memory and time grow with image size times the number of angles.
                    HTable = new int[height * width];
                    List<RT>[] RTableRot = new List<RT>[_entry];
                    for (i = 0; i < _entry; i++)
                    {
                        RTableRot[i] = new List<RT>();
                    }

                    // Rotates in fixed point. Cos and sin are scaled by 1000 and the offsets are
                    // stored in hundredths, so the product is 100000 times the pixel offset.
                    // Dividing by 10000 leaves tenths, and the ±5 then /10 rounds half away from
                    // zero. For example, DX 1234 at angle 0 gives 123, 128, 12, and DX -1266 gives
                    // -126, -131, -13.
                    X_compute = (int)(Math.Cos(angle * _dAngleUnit) * 1000);
                    Y_compute = (int)(Math.Sin(angle * _dAngleUnit) * 1000);
                    for (i = 0; i < _entry; i++)
                    {
                        // Bin i moves to bin i + angle because a rotation turns every gradient by
                        // the same amount. In C# a negative angle gives a negative remainder,
                        // which is wrapped up by _entry. For example, with 360 entries, angle -5
                        // and i 2 give -3, which becomes 357.
                        bin = (angle + i) % _entry;
                        if (bin < 0)
                            bin += _entry;

                        for (j = 0; j < _listRTable[i].Count; j++) //Step 1.3
                        {
                            // Rotates the offset as x' = cos·dx + sin·dy and y' = -sin·dx +
                            // cos·dy. The other branches reach the same matrix by using -angle
                            // with the opposite signs.
                            x_temp = (X_compute * _listRTable[i][j].DX + Y_compute * _listRTable[i][j].DY) / 10000;
                            y_temp = (-Y_compute * _listRTable[i][j].DX + X_compute * _listRTable[i][j].DY) / 10000;
                            if (x_temp < 0)
                                x_temp -= 5;
                            else
                                x_temp += 5;

                            if (y_temp < 0)
                                y_temp -= 5;
                            else
                                y_temp += 5;

                            x_temp /= 10;
                            y_temp /= 10;
                            RTableRot[bin].Add(new RT(x_temp, y_temp));
                        }
                    }

                    // Each target edge point looks up the rotated list for its own gradient bin
                    // and votes at its position plus each offset. Votes that land on the image's
                    // one-pixel border or outside it are dropped. The % _entry keeps a value that
                    // reaches 360 after the shift inside the bin range.
                    for (i = 0; i < fastEdgeCanny.Edge.Count; i++) //Each Point in Target
                    {

                        tempX = fastEdgeCanny.EdgeGradient[i] < 0 ? 360 + fastEdgeCanny.EdgeGradient[i] : fastEdgeCanny.EdgeGradient[i];
                        bin = (int)(tempX / (360.0 / _entry));
                        bin %= _entry;
                        int count1 = RTableRot[bin].Count;
                        for (j = 0; j < count1; j++) //Step 2
                        {
                            int X_point = fastEdgeCanny.Edge[i].X + RTableRot[bin][j].DX;
                            int Y_point = fastEdgeCanny.Edge[i].Y + RTableRot[bin][j].DY;

                            if (X_point > 0 && X_point < width - 1 && Y_point > 0 && Y_point < height - 1)
                            {
                                HTable[Y_point * width + X_point]++;
                            }
                        }
                    }

                    // Computes a 3 by 3 box sum that stays two cells inside the ROI, so the ROI's
                    // rim keeps 0 in sHTable. The ROI must lie inside the image for every read to
                    // stay inside HTable.
                    int[] sHTable = new int[height * width];
                    int y_times_stride = 0;
                    int index = 0;
                    for (i = top + 2; i < bottom - 2; i++)
                    {
                        y_times_stride = i * width;
                        for (j = left + 2; j < right - 2; j++)
                        {
                            index = y_times_stride + j;
                            sHTable[index] = HTable[index - width - 1]
                                             + HTable[index - width]
                                             + HTable[index - width + 1]
                                             + HTable[index - 1]
                                             + HTable[index]
                                             + HTable[index + 1]
                                             + HTable[index + width - 1]
                                             + HTable[index + width]
                                             + HTable[index + width + 1];
                        }
                    }

                    // The strict < keeps the first cell in row-major order on ties. The peak's
                    // left/right and up/down neighbours are recorded, but this branch does not
                    // refine with them.
                    int maxVote = 0;
                    int x_index = 0;
                    int y_index = 0;
                    int theta = 0;
                    int[] votesX = new int[4];
                    int[] votesY = new int[4];

                    for (i = top + 1; i < bottom - 1; i++)
                    {
                        for (j = left + 1; j < right - 1; j++)
                        {
                            int pos = i * width + j;
                            if (maxVote < sHTable[pos])
                            {
                                maxVote = sHTable[pos];
                                x_index = j;
                                y_index = i;
                                theta = angle;
                                votesX[0] = sHTable[pos - 1];
                                votesX[1] = maxVote;
                                votesX[2] = sHTable[pos + 1];
                                votesY[0] = sHTable[pos - width];
                                votesY[1] = maxVote;
                                votesY[2] = sHTable[pos + width];
                            }
                        }
                    }

                    // Adds one entry per angle. If no cell got a vote, x, y and maxVote are 0, and
                    // theta is 0 as well rather than the angle.
                    _listBestMatch.Add(new BestMatch(x_index, y_index, theta, maxVote, votesX, votesY));
                }

                // Picks the angle with the highest peak, keeping the earlier angle on ties.
                int maxVotes = 0;
                _maxVote = _listBestMatch[0].MaxVotes;
                for (i = 1; i < _listBestMatch.Count; i++)
                {
                    if (_maxVote < _listBestMatch[i].MaxVotes)
                    {
                        _maxVote = _listBestMatch[i].MaxVotes;
                        maxVotes = i;
                    }
                }

                // The result can be negative because angles run from -minAngle. For example, with
                // 360 entries a best angle of -3 gives about -0.0524 radians.
                _dAngle = _listBestMatch[maxVotes].Theta * _dAngleUnit;
                _dMatchX = _listBestMatch[maxVotes].X;
                _dMatchY = _listBestMatch[maxVotes].Y;
            }
            else if (level == (int)MATCH_TYPE.APP_ALIGN_BASE)
            {
                // Searches the given range padded by 5 bins below and 6 above. For example, 10 to
                // 20 degrees with 360 entries gives angles 5 to 25, 21 of them, since the loop
                // stops before maxAngle.
                int[] HTable = new int[height * width];
                minAngle = (int)(minAngle * Math.PI / 180 / _dAngleUnit) - 5;
                maxAngle = (int)(maxAngle * Math.PI / 180 / _dAngleUnit) + 6;
                _listBestMatch.Clear();

                // A negative start is moved up by two full turns, 2·_entry bins. This leaves cos,
                // sin and the bin shift unchanged and keeps (angle + i) % _entry non-negative. The
                // reported angle then carries the two turns: with 360 entries, -3 becomes 717 and
                // _dAngle is about 12.51 radians instead of -0.052.
                if (minAngle < 0)
                {
                    minAngle += _entry << 1;
                    maxAngle += _entry << 1;
                }

                // Makes sure the exclusive loop below runs at least once when the padded ends
                // meet.
                if (minAngle == maxAngle)
                    maxAngle++;

                for (int angle = minAngle; angle < maxAngle; angle++)
                {
                    HTable = new int[height * width];
                    List<RT>[] RTableRot = new List<RT>[_entry];

                    for (i = _entry - 1; i >= 0; i--)
                    {
                        RTableRot[i] = new List<RT>();
                    }

                    // Cos and sin are scaled by 100000 against offsets in hundredths, so the
                    // products are 10^7 times the pixel offset. Dividing by 10^7 truncates toward
                    // zero to whole pixels without rounding, so 12.66 becomes 12 and -12.66
                    // becomes -12. Each product stays within int range only while the stored
                    // component is under about 21474 in magnitude.
                    X_compute = (int)(Math.Cos(-angle * _dAngleUnit) * 100000);
                    Y_compute = (int)(Math.Sin(-angle * _dAngleUnit) * 100000);

                    for (i = 0; i < _entry; i++)
                    {
                        // This bin shift does not wrap negatives. It relies on the start having
                        // been moved to 0 or above.
                        bin = (angle + i) % _entry;
                        for (j = 0; j < _listRTable[i].Count; j++) //Step 1.3
                        {
                            x_temp = (X_compute * _listRTable[i][j].DX - Y_compute * _listRTable[i][j].DY) / 10000000;
                            y_temp = (Y_compute * _listRTable[i][j].DX + X_compute * _listRTable[i][j].DY) / 10000000;
                            RTableRot[bin].Add(new RT(x_temp, y_temp));
                        }
                    }

                    for (i = 0; i < fastEdgeCanny.Edge.Count; i++) //Each Point in Target
                    {
                        tempX = fastEdgeCanny.EdgeGradient[i] < 0 ? 360 + fastEdgeCanny.EdgeGradient[i] : fastEdgeCanny.EdgeGradient[i];
                        bin = (int)(tempX / (360.0 / _entry)); //Bin is the intrinsic orientation, i.e. Gradient Orientation in Object Model
                        bin %= _entry;
                        int count1 = RTableRot[bin].Count;
                        for (j = 0; j < count1; j++) //Step 2
                        {
                            int pt_X_coor = fastEdgeCanny.Edge[i].X + RTableRot[bin][j].DX;
                            int pt_Y_coor = fastEdgeCanny.Edge[i].Y + RTableRot[bin][j].DY;
                            // A vote counts only if it lands at least one cell inside the ROI's
                            // left and top edges and two inside its right and bottom edges. The
                            // vote is then spread over a 3 by 3 block, which never leaves the ROI.
                            if (pt_X_coor > left && pt_X_coor < right - 1 && pt_Y_coor > top && pt_Y_coor < bottom - 1)
                            {
                                HTable[pt_Y_coor * width - width + pt_X_coor - 1]++;
                                HTable[pt_Y_coor * width - width + pt_X_coor]++;
                                HTable[pt_Y_coor * width - width + pt_X_coor + 1]++;
                                HTable[pt_Y_coor * width + pt_X_coor - 1]++;
                                HTable[pt_Y_coor * width + pt_X_coor]++;
                                HTable[pt_Y_coor * width + pt_X_coor + 1]++;
                                HTable[pt_Y_coor * width + width + pt_X_coor - 1]++;
                                HTable[pt_Y_coor * width + width + pt_X_coor]++;
                                HTable[pt_Y_coor * width + width + pt_X_coor + 1]++;
                            }
                        }
                    }

                    // Applies a second 3 by 3 box sum on top of the spread votes, so each raw vote
                    // reaches a 5 by 5 area with weights 1, 2, 3, 2, 1 along each axis.
                    int[] sHTable = new int[height * width];
                    int y_times_stride = 0;
                    int index = 0;
                    for (i = top + 1; i < bottom - 1; i++)
                    {
                        y_times_stride = i * width;
                        for (j = left + 1; j < right - 1; j++)
                        {
                            index = y_times_stride + j;
                            sHTable[index] = HTable[index - width - 1]
                                                + HTable[index - width]
                                                + HTable[index - width + 1]
                                                + HTable[index - 1]
                                                + HTable[index]
                                                + HTable[index + 1]
                                                + HTable[index + width - 1]
                                                + HTable[index + width]
                                                + HTable[index + width + 1];
                        }
                    }

                    int maxVote = 0;
                    int x_index = 0;
                    int y_index = 0;
                    int theta = 0;
                    // Records the peak's left/right and up/down neighbours for the fits below.
                    // Ties keep the first cell in row-major order.
                    int[] votesX = new int[3];
                    int[] votesY = new int[3];

                    for (i = top + 1; i < bottom - 1; i++)
                    {
                        for (j = left + 1; j < right - 1; j++)
                        {
                            int pos = i * width + j;
                            if (maxVote < sHTable[pos])
                            {
                                maxVote = sHTable[pos];
                                x_index = j;
                                y_index = i;
                                theta = angle;
                                votesX[0] = sHTable[pos - 1];
                                votesX[1] = maxVote;
                                votesX[2] = sHTable[pos + 1];
                                votesY[0] = sHTable[pos - width];
                                votesY[1] = maxVote;
                                votesY[2] = sHTable[pos + width];
                            }
                        }
                    }

                    _listBestMatch.Add(new BestMatch(x_index, y_index, theta, maxVote, votesX, votesY));
                }

                // Picks the angle with the highest peak, keeping the earlier angle on ties.
                int maxVotes = 0;
                _maxVote = _listBestMatch[0].MaxVotes;
                int listEntry = _listBestMatch.Count;
                for (i = 1; i < listEntry; i++)
                {
                    if (_maxVote < _listBestMatch[i].MaxVotes)
                    {
                        _maxVote = _listBestMatch[i].MaxVotes;
                        maxVotes = i;
                    }
                }

                // At either end of the list there is no neighbour on one side, so the integer
                // angle is used. Otherwise, when none of the three counts is 0, the parabola moves
                // the angle by a fraction of a bin. For example, with 360 entries, counts 80, 100,
                // 90 at angle 30 give 30.167 bins, about 0.5265 radians.
                if (maxVotes == 0 || maxVotes == listEntry - 1)
                {
                    _dAngle = _listBestMatch[maxVotes].Theta * _dAngleUnit;
                }
                else if (maxVotes > 0 && maxVotes < listEntry - 1)
                {
                    // The picked count is strictly above the earlier neighbour and at least equal
                    // to the later one, so the fitted offset lies between -0.5 and +0.5 bin.
                    if (_listBestMatch[maxVotes - 1].MaxVotes != 0 && _listBestMatch[maxVotes].MaxVotes != 0 && _listBestMatch[maxVotes + 1].MaxVotes != 0)
                    {
                        double y1 = _listBestMatch[maxVotes - 1].MaxVotes;
                        double y2 = _listBestMatch[maxVotes].MaxVotes;
                        double y3 = _listBestMatch[maxVotes + 1].MaxVotes;
                        double d1 = LU9[0] * y1 + LU9[1] * y2 + LU9[2] * y3;
                        double d2 = LU9[3] * y1 + LU9[4] * y2 + LU9[5] * y3;
                        if (d1 != 0)
                        {
                            double fTemp = -d2 / (2 * d1);
                            double fTemp2 = fTemp - 2;
                            _dAngle = (_listBestMatch[maxVotes].Theta + fTemp2) * _dAngleUnit;
                        }
                        else
                        {
                            _dAngle = _listBestMatch[maxVotes].Theta * _dAngleUnit;
                        }
                    }
                    else
                    {
                        _dAngle = _listBestMatch[maxVotes].Theta * _dAngleUnit;
                    }
                }

                // X is refined only when all three samples are non-zero and the centre is strictly
                // above both. For example, 40, 60, 50 give a = -15 and b = 65, so X becomes the
                // peak column + 0.167.
                if (_listBestMatch[maxVotes].VotesX[0] == 0 || _listBestMatch[maxVotes].VotesX[1] == 0 || _listBestMatch[maxVotes].VotesX[2] == 0)
                {
                    _dMatchX = _listBestMatch[maxVotes].X;
                }
                else
                {
                    double y1 = _listBestMatch[maxVotes].VotesX[0];
                    double y2 = _listBestMatch[maxVotes].VotesX[1];
                    double y3 = _listBestMatch[maxVotes].VotesX[2];

                    if (y2 > y1 && y2 > y3)
                    {
                        double d1 = LU9[0] * y1 + LU9[1] * y2 + LU9[2] * y3;
                        double d2 = LU9[3] * y1 + LU9[4] * y2 + LU9[5] * y3;
                        if (d1 != 0)
                        {
                            double fTemp = -d2 / (2 * d1);
                            double fTemp2 = fTemp - 2;
                            _dMatchX = _listBestMatch[maxVotes].X + fTemp2;
                        }
                        else
                        {
                            _dMatchX = _listBestMatch[maxVotes].X;
                        }
                    }
                    else
                    {
                        _dMatchX = _listBestMatch[maxVotes].X;
                    }
                }

                // Y is refined the same way from the cells above and below, independently of X.
                if (_listBestMatch[maxVotes].VotesY[0] == 0 || _listBestMatch[maxVotes].VotesY[1] == 0 || _listBestMatch[maxVotes].VotesY[2] == 0)
                {
                    _dMatchY = _listBestMatch[maxVotes].Y;
                }
                else
                {
                    double y1 = _listBestMatch[maxVotes].VotesY[0];
                    double y2 = _listBestMatch[maxVotes].VotesY[1];
                    double y3 = _listBestMatch[maxVotes].VotesY[2];
                    if (y2 > y1 && y2 > y3)
                    {
                        double d1 = LU9[0] * y1 + LU9[1] * y2 + LU9[2] * y3;
                        double d2 = LU9[3] * y1 + LU9[4] * y2 + LU9[5] * y3;
                        if (d1 != 0)
                        {
                            double fTemp = -d2 / (2 * d1);
                            double fTemp2 = fTemp - 2;
                            _dMatchY = _listBestMatch[maxVotes].Y + fTemp2;
                        }
                        else
                        {
                            _dMatchY = _listBestMatch[maxVotes].Y;
                        }
                    }
                    else
                    {
                        _dMatchY = _listBestMatch[maxVotes].Y;
                    }
                }
            }
            else
            {
                // Estimates the rotation first, in whole degrees plus a fraction, by matching the
                // template's gradient histogram against the target's. It then votes at three bins
                // around that estimate inside a 100 by 100 window centred on (refx, refy), and
                // finally re-scores the match by checking template points against the target edge
                // image.
                _maxVote = 0;

                //STEP 1
                if (fastEdgeCanny.Edge.Count < 20)
                {
                    return ERROR_MESSAGE.ERROR_NOT_ENOUGH_EDGE;
                }

                // Here sHTable is a 100 by 100 accumulator addressed relative to buf_startX and
                // buf_startY, not an image-sized array.
                int skip = 100;
                int skip2 = 100;
                int[] sHTable = new int[skip * skip2];

                // These are five-point weights applied to the smoothed histogram differences
                // around their minimum. -d2/(2·d1) - 3 is used as a fractional offset from the
                // centre sample.
                double[] LU5 = new double[] { 0.1429, -0.0714, -0.1429, -0.0714, 0.1429 };
                double[] LU52 = new double[] { -1.0571, 0.3286, 0.8571, 0.5286, -0.6571 };
                int maxHswap = 0;
                int indexHswap = 0;
                int min = int.MaxValue;
                // The histogram search extends 10 degrees past each end of [minAngle, maxAngle]. A
                // start below 0 moves both ends up by 360, and an end that falls below the start
                // gets 360 added. For example, 350 to 10 is searched as 340 to 380, and 0 to 0 as
                // 350 to 370.
                int range = 10;
                int fromAngle = minAngle - range;
                int toAngle = maxAngle + range;
                if (fromAngle < 0)
                {
                    fromAngle += 360;
                    toAngle += 360;
                }

                if (fromAngle > toAngle)
                    toAngle += 360;

                if (fromAngle == toAngle)
                    toAngle++;

                // rangeLen is the number of shifts tried, at least 21, and the loop below fills
                // toAngle - fromAngle + 1 slots.
                int rangeLen = Math.Max(2 * range + 1, toAngle - fromAngle + 1);
                int[] Hswap = new int[rangeLen];
                int[] HFinal = new int[rangeLen];

                int[] G2Histo = new int[360];
                int[] GhtHisto = new int[360];
                // Smooths both 360-bin gradient histograms over three neighbouring degrees,
                // wrapping 359 to 0, so one-degree jitter between template and target counts less.
                G2Histo[0] = this._gradientHisto[359] + this._gradientHisto[0] + this._gradientHisto[1];
                G2Histo[359] = this._gradientHisto[358] + this._gradientHisto[359] + this._gradientHisto[0];
                GhtHisto[0] = fastEdgeCanny.GradientHisto[359] + fastEdgeCanny.GradientHisto[0] + fastEdgeCanny.GradientHisto[1];
                GhtHisto[359] = fastEdgeCanny.GradientHisto[358] + fastEdgeCanny.GradientHisto[359] + fastEdgeCanny.GradientHisto[0];
                for (i = 1; i < 359; i++)
                {
                    G2Histo[i] = this._gradientHisto[i - 1] + this._gradientHisto[i] + this._gradientHisto[i + 1];
                    GhtHisto[i] = fastEdgeCanny.GradientHisto[i - 1] + fastEdgeCanny.GradientHisto[i] + fastEdgeCanny.GradientHisto[i + 1];
                }

                // For each trial shift i, the target histogram is read i degrees ahead, and the
                // sum of absolute differences scores how badly the two shapes line up. The best
                // rotation has the smallest sum. For example, a target whose histogram is shifted
                // 30 bins up lines up at i = 30.
                for (i = fromAngle; i <= toAngle; i++)
                {
                    int sum2 = 0;
                    for (j = 0; j < 360; j++)
                    {
                        int k = (i + j) % 360;
                        sum2 += Math.Abs(G2Histo[j] - GhtHisto[k]);
                    }
    
                    Hswap[i - fromAngle] = sum2;
                }

                // Smooths the sums again over three shifts. The first slot uses itself and the
                // next two, and the last slot wraps to the first.
                HFinal[0] = Hswap[0] + Hswap[1] + Hswap[2];
                HFinal[rangeLen - 1] = Hswap[rangeLen - 2] + Hswap[rangeLen - 1] + Hswap[0];
                for (i = 1; i < (Hswap.Length - 1); i++) //From 1 to length-2
                {
                    HFinal[i] = Hswap[i - 1] + Hswap[i] + Hswap[i + 1];
                }

                // The smallest smoothed sum wins, the first one on ties. maxHswap is that shift
                // folded into 0..359, and indexHswap is its slot.
                for (i = 0; i < HFinal.Length; i++)
                {
                    if (HFinal[i] < min)
                    {
                        min = HFinal[i];
                        indexHswap = i;
                        maxHswap = (i + fromAngle) % 360;
                    }
                }

                double fTemp = maxHswap;

                // Refines only when the minimum has two slots on each side and is no larger than
                // any of them. The fitted offset is applied only when it lies within one degree,
                // so a flat or noisy curve keeps the whole-degree estimate.
                if (indexHswap > 1 && indexHswap < Hswap.Length - 2 && HFinal[indexHswap] <= HFinal[indexHswap - 1] && HFinal[indexHswap] <= HFinal[indexHswap - 2] && HFinal[indexHswap] <= HFinal[indexHswap + 1] && HFinal[indexHswap] <= HFinal[indexHswap + 2])
                {
                    double d1 = LU5[0] * HFinal[indexHswap - 2] + LU5[1] * HFinal[indexHswap - 1] + LU5[2] * HFinal[indexHswap] + LU5[3] * HFinal[indexHswap + 1] + LU5[4] * HFinal[indexHswap + 2];
                    double d2 = LU52[0] * HFinal[indexHswap - 2] + LU52[1] * HFinal[indexHswap - 1] + LU52[2] * HFinal[indexHswap] + LU52[3] * HFinal[indexHswap + 1] + LU52[4] * HFinal[indexHswap + 2];
                    if (d1 != 0)
                    {
                        double fTemp2 = -d2 / (2 * d1);
                        fTemp2 -= 3;
                        if (fTemp2 <= 1 && fTemp2 >= -1)
                        {
                            fTemp += fTemp2;
                        }
                    }
                }

                // Votes at three angles, one bin either side of the estimate. For example, with
                // 360 entries an estimate of 30.4 degrees gives bins 29 to 31. A negative start
                // moves up by two turns, as in the other branches.
                minAngle = (int)(fTemp * Math.PI / 180 / _dAngleUnit) - 1;
                maxAngle = (int)(fTemp * Math.PI / 180 / _dAngleUnit) + 1;
                // _listBestMatch is emptied here and not refilled on this path, so BestMatch is
                // empty afterwards.
                _listBestMatch.Clear();

                if (minAngle < 0)
                {
                    minAngle += _entry << 1;
                    maxAngle += _entry << 1;
                }

                if (minAngle == maxAngle)
                    maxAngle++;

                //Length 100, center 50
                int buf_startX = 0;
                int buf_startY = 0;

                // The window starts 50 cells up and to the left of (refx, refy). A centre about 49
                // pixels or more from the reference in either axis gets no votes.
                buf_startX = refx - 50;
                buf_startY = refy - 50;
                _maxVote = 0;
                for (int angle = minAngle; angle <= maxAngle; angle++)
                {
                    sHTable = new int[skip * skip2];
                    List<RT>[] RTableRot = new List<RT>[_entry];
                    for (i = _entry - 1; i >= 0; i--)
                    {
                        RTableRot[i] = new List<RT>();
                    }

                    // Uses the same fixed-point rotation and half-away-from-zero rounding as the
                    // boundary branch, written with -angle.
                    X_compute = (int)(Math.Cos(-angle * _dAngleUnit) * 1000);
                    Y_compute = (int)(Math.Sin(-angle * _dAngleUnit) * 1000);

                    for (i = 0; i < _entry; i++)
                    {
                        bin = (angle + i) % _entry; //Add to R Table
                        for (j = 0; j < _listRTable[i].Count; j++) //Step 1.3
                        {
                            x_temp = (X_compute * _listRTable[i][j].DX - Y_compute * _listRTable[i][j].DY) / 10000;
                            y_temp = (Y_compute * _listRTable[i][j].DX + X_compute * _listRTable[i][j].DY) / 10000;
                            if (x_temp < 0)
                                x_temp -= 5;
                            else
                                x_temp += 5;

                            if (y_temp < 0)
                                y_temp -= 5;
                            else
                                y_temp += 5;

                            x_temp /= 10;
                            y_temp /= 10;
                            RTableRot[bin].Add(new RT(x_temp, y_temp));
                        }
                    }

                    for (i = 0; i < fastEdgeCanny.Edge.Count; i++) //Each Point in Target
                    {
                        tempX = fastEdgeCanny.EdgeGradient[i] < 0 ? 360 + fastEdgeCanny.EdgeGradient[i] : fastEdgeCanny.EdgeGradient[i];
                        bin = (int)(tempX / (360.0 / _entry));
                        bin %= _entry;

                        int count1 = RTableRot[bin].Count;
                        for (j = 0; j < count1; j++) //Step 2
                        {
                            // Votes are kept in window coordinates. Each vote that lands in cells
                            // 1 to 98 is spread as a plus shape over its cell and the four direct
                            // neighbours.
                            int X_point = (int)fastEdgeCanny.Edge[i].X + RTableRot[bin][j].DX - buf_startX;
                            int Y_point = (int)fastEdgeCanny.Edge[i].Y + RTableRot[bin][j].DY - buf_startY;

                            if (X_point > 0 && X_point < skip - 1 && Y_point > 0 && Y_point < skip2 - 1)
                            {
                                sHTable[Y_point * skip - skip + X_point]++;
                                sHTable[Y_point * skip + X_point - 1]++;
                                sHTable[Y_point * skip + X_point]++;
                                sHTable[Y_point * skip + X_point + 1]++;
                                sHTable[Y_point * skip + skip + X_point]++;
                            }
                        }
                    }

                    // Sums a 5 by 5 block around each cell at least two cells from the window edge
                    // and keeps the largest sum over all three angles, along with its position in
                    // window coordinates. Ties keep the first cell scanned. Only the position
                    // comes from this vote, not the angle.
                    for (i = 2; i < skip2 - 2; i++)
                    {
                        for (j = 2; j < skip - 2; j++)
                        {
                            int index = i * skip + j;
                            int fData = sHTable[index - skip - skip - 2] + sHTable[index - skip - skip - 1] + sHTable[index - skip - skip] + sHTable[index - skip - skip + 1] + sHTable[index - skip - skip + 2]
                                         + sHTable[index - skip - 2] + sHTable[index - skip - 1] + sHTable[index - skip] + sHTable[index - skip + 1] + sHTable[index - skip + 2]
                                         + sHTable[index - 2] + sHTable[index - 1] + sHTable[index] + sHTable[index + 1] + sHTable[index + 2]
                                         + sHTable[index + skip - 2] + sHTable[index + skip - 1] + sHTable[index + skip] + sHTable[index + skip + 1] + sHTable[index + skip + 2]
                                         + sHTable[index + skip + skip - 2] + sHTable[index + skip + skip - 1] + sHTable[index + skip + skip] + sHTable[index + skip + skip + 1] + sHTable[index + skip + skip + 2];
                            if (_maxVote < fData)
                            {
                                _maxVote = fData;
                                _dMatchX = j;
                                _dMatchY = i;
                            }
                        }
                    }
                }

                // Converts back to image coordinates. If no cell had a vote, _dMatchX and _dMatchY
                // stay at -1 and end at refx - 51 and refy - 51.
                _dMatchX += buf_startX;
                _dMatchY += buf_startY;
                // The reported angle is the histogram estimate converted to radians, not a bin
                // from the vote loop above.
                _dAngle = fTemp * Math.PI / 180;

                //Validate
                _maxVote = 0;
                int validX = 0;
                int validY = 0;
                double radian = fTemp * Math.PI / 180;
                X_compute = (int)(Math.Cos(-radian) * 1000);
                Y_compute = (int)(Math.Sin(-radian) * 1000);

                for (i = 0; i < _entry; i++)
                {
                    for (j = 0; j < _listRTable[i].Count; j++) //Step 1.3
                    {
                        x_temp = (X_compute * _listRTable[i][j].DX - Y_compute * _listRTable[i][j].DY) / 10000;
                        y_temp = (Y_compute * _listRTable[i][j].DX + X_compute * _listRTable[i][j].DY) / 10000;
                        if (x_temp < 0)
                            x_temp -= 5;
                        else
                            x_temp += 5;

                        if (y_temp < 0)
                            y_temp -= 5;
                        else
                            y_temp += 5;

                        x_temp /= 10;
                        y_temp /= 10;
                        validX = (int)_dMatchX - x_temp;
                        validY = (int)_dMatchY - y_temp;

                        // A point whose 3 by 3 block would leave the image is skipped rather than
                        // counted.
                        if (validX > 0 && validY > 0 && validX < width - 1 && validY < height - 1)
                        {
                            int index = validY * stride + validX;
                            if (image[index - stride - 1] > 0
                                || image[index - stride] > 0
                                || image[index - stride + 1] > 0
                                || image[index - 1] > 0
                                || image[index] > 0
                                || image[index + 1] > 0
                                || image[index + stride - 1] > 0
                                || image[index + stride] > 0
                                || image[index + stride + 1] > 0)
                            {
                                _maxVote++;
                            }
                        }
                    }
                }
            }

            return ERROR_MESSAGE.ERROR_NONE;
        }

        /// <summary>
        /// Votes with every non-zero pixel of the edge image inside left..right and top..bottom
        /// rather than with an edge list, reading each pixel's gradient from
        /// fastEdgeCanny.Gradient. Levels above APP_ALIGN_BASE search without padding and refine
        /// position with a quadratic over the 3 by 3 votes. APP_ALIGN_BASE pads the range and clips
        /// positive position offsets. Other levels pad by 3, use raw votes and refine only the
        /// angle.
        /// </summary>
        public void ProcessGHTSurface(byte[] image, int width, int height, int stride, int left, int top, int right, int bottom,
                                      int ghtleft, int ghttop, int ghtright, int ghtbottom, int minAngle, int maxAngle, int minThreshold, int maxThreshold, int level)
        {
            int i, j;
            double piOverTwo = Math.PI / 2;
            bool bIsBlur = level <= 0;
            // gradientImage is indexed by i·stride + j, like the edge image. Array.Copy throws if
            // the filter's Gradient holds more than stride·height values.
            double[] gradientImage = new double[stride * height];

            FastEdgeCanny fastEdgeCanny = new FastEdgeCanny();
            // Replaces image with the filter's output, so the pixel tests below read edges, not
            // grey values.
            image = fastEdgeCanny.Process(image, width, height, stride, left, top, right, bottom, ghtleft, ghttop, ghtright, ghtbottom, bIsBlur, minThreshold, maxThreshold, _eEdgeDirection, _maxMagnitude);
            Array.Copy(fastEdgeCanny.Gradient, gradientImage, fastEdgeCanny.Gradient.Length);

            int[] HTable = new int[height * width];

            _maxVote = 0;
            _dMatchX = -1;
            _dMatchY = -1;

            int X_compute = 0;
            int Y_compute = 0;
            int x_temp = 0;
            int y_temp = 0;
            int bin;
            double tempX;

            double[] LU9 = new double[] { 0.5, -1, 0.5,
                                             -2.5, 4, -1.5,
                                             3, -3, 1 };

            // Holds six rows of nine weights. Each row is dotted with the nine votes around the
            // peak, and the six sums are used as the coefficients of x1², x1·x2, x2², x1, x2 and 1
            // in the grid search near the end of a branch.
            double[] ratio2dLU = new double[] { 0.5, -0.4659, 0.2159, -0.4659, -0.1364, 0.0682, 0.2159, 0.1364, -0.0682,
                                                 0, 0.2727, -0.2727, 0.2727, -0.0909, -0.4545, -0.2727, 0.0909, 0.4545,
                                                 0, 0.125, 0.125, 0.125, -0.5, 0.25, 0.125, -0.5, 0.25,
                                                 -2.5, 1.6023, -0.3523, 1.6023, 0.5909, 0.2045, -0.3523, -0.5909, -0.2045,
                                                 0, -1.3068, 0.0568, -1.3068, 2.2273, 0.3864, 0.0568, 1.7727, -1.8864,
                                                 3, -0.2273, 0.2273, -0.2273, -2.0909, -0.4545, 0.2273, -0.9091, 1.4545 };

            #region Level Medium
            // For levels above APP_ALIGN_BASE there is no padding, and the loop stops before
            // maxAngle. For example, 0 to 10 degrees with 360 entries tries bins 0 to 9, and equal
            // ends run one angle.
            if (level > (int)MATCH_TYPE.APP_ALIGN_BASE)  //Edge only
            {
                minAngle = (int)(minAngle * Math.PI / 180 / _dAngleUnit);
                maxAngle = (int)(maxAngle * Math.PI / 180 / _dAngleUnit);
                _listBestMatch.Clear();

                if (minAngle == maxAngle)
                    maxAngle++;

                for (int angle = minAngle; angle < maxAngle; angle++)
                {
                    HTable = new int[height * width];
                    List<RT>[] RTableRot = new List<RT>[_entry];
                    for (i = 0; i < _entry; i++)
                    {
                        RTableRot[i] = new List<RT>();
                    }

                    // Uses the same 10^7 fixed point as the APP_ALIGN_BASE branch of ProcessGHT,
                    // so offsets are truncated to whole pixels.
                    X_compute = (int)(Math.Cos(-angle * _dAngleUnit) * 100000);
                    Y_compute = (int)(Math.Sin(-angle * _dAngleUnit) * 100000);
                    for (i = 0; i < _entry; i++)
                    {
                        bin = (angle + i) % _entry;
                        for (j = 0; j < _listRTable[i].Count; j++) //Step 1.3
                        {
                            x_temp = (X_compute * _listRTable[i][j].DX - Y_compute * _listRTable[i][j].DY) / 10000000;
                            y_temp = (Y_compute * _listRTable[i][j].DX + X_compute * _listRTable[i][j].DY) / 10000000;
                            RTableRot[bin].Add(new RT(x_temp, y_temp));
                        }
                    }

                    // Only pixels strictly inside the ROI vote, and their votes may land anywhere
                    // in the image except its one-pixel border.
                    for (i = top + 1; i < bottom - 1; i++)
                    {
                        for (j = left + 1; j < right - 1; j++)
                        {
                            if (image[i * stride + j] > 0)
                            {
                                tempX = gradientImage[i * stride + j] < 0 ? 360 + gradientImage[i * stride + j] : gradientImage[i * stride + j];
                                bin = (int)(tempX / (360.0 / _entry)); //Bin is the intrinsic orientation, i.e. Gradient Orientation in Object Model

                                bin %= _entry;
                                int count1 = RTableRot[bin].Count;
                                for (int k = 0; k < count1; k++)
                                {
                                    int pt_X_coor = j + RTableRot[bin][k].DX;
                                    int pt_Y_coor = i + RTableRot[bin][k].DY;
                                    if (pt_X_coor >= 1 && pt_X_coor < width - 1 && pt_Y_coor >= 1 && pt_Y_coor < height - 1)
                                    {
                                        HTable[pt_Y_coor * width + pt_X_coor]++;
                                    }
                                }
                            }
                        }
                    }

                    // Takes a 3 by 3 box sum over the ROI interior. The neighbours kept for the
                    // fit come from this sum, so the fit sees smoothed counts.
                    int[] sHTable = new int[height * width];
                    int y_times_stride = 0;
                    int index = 0;
                    for (i = top + 1; i < bottom - 1; i++)
                    {
                        y_times_stride = i * width;
                        for (j = left + 1; j < right - 1; j++)
                        {
                            index = y_times_stride + j;

                            sHTable[index] = HTable[index - width - 1] + HTable[index - width] + HTable[index - width + 1] +
                                           HTable[index - 1] + HTable[index] + HTable[index + 1] +
                                           HTable[index + width - 1] + HTable[index + width] + HTable[index + width + 1];
                        }
                    }

                    int maxVote = 0;
                    int x_index = 0;
                    int y_index = 0;
                    int theta = 0;
                    // Holds the 3 by 3 block of sums around the peak, row by row from top-left, in
                    // the order ratio2dLU's columns are applied.
                    int[] votesXY = new int[9];

                    for (i = top + 1; i < bottom - 1; i++)
                    {
                        y_times_stride = i * width;
                        for (j = left + 1; j < right - 1; j++)
                        {
                            index = y_times_stride + j;
                            if (maxVote < sHTable[index])
                            {
                                maxVote = sHTable[index];
                                x_index = j;
                                y_index = i;
                                theta = angle;

                                 votesXY[0] = sHTable[index - width - 1];
                                 votesXY[1] = sHTable[index - width];
                                 votesXY[2] = sHTable[index - width + 1];
                                 votesXY[3] = sHTable[index - 1];
                                 votesXY[4] = sHTable[index];
                                 votesXY[5] = sHTable[index + 1];
                                 votesXY[6] = sHTable[index + width - 1];
                                 votesXY[7] = sHTable[index + width];
                                 votesXY[8] = sHTable[index + width + 1];
                            }
                        }
                    }

                    _listBestMatch.Add(new BestMatch(x_index, y_index, theta, maxVote, votesXY));
                }

                // Picks the angle with the highest peak, keeping the earlier angle on ties.
                int maxVotes = 0;
                _maxVote = _listBestMatch[0].MaxVotes;
                int listEntry = _listBestMatch.Count;
                for (i = 1; i < listEntry; i++)
                {
                    if (_maxVote < _listBestMatch[i].MaxVotes)
                    {
                        _maxVote = _listBestMatch[i].MaxVotes;
                        maxVotes = i;
                    }
                }

                // With three or fewer angles the integer bin is kept. Otherwise an interior best
                // angle with non-zero neighbours that is strictly above both gets the parabola
                // offset, which then stays within half a bin.
                if (_listBestMatch.Count > 3)
                {
                    if (maxVotes == 0 || maxVotes == _listBestMatch.Count - 1)
                    {
                        _dAngle = _listBestMatch[maxVotes].Theta * _dAngleUnit;
                    }
                    else if (_listBestMatch[maxVotes - 1].MaxVotes != 0 && _listBestMatch[maxVotes].MaxVotes != 0 && _listBestMatch[maxVotes + 1].MaxVotes != 0)
                    {
                        double y1 = _listBestMatch[maxVotes - 1].MaxVotes;
                        double y2 = _listBestMatch[maxVotes].MaxVotes;
                        double y3 = _listBestMatch[maxVotes + 1].MaxVotes;
                        if (_listBestMatch[maxVotes].MaxVotes > _listBestMatch[maxVotes - 1].MaxVotes && _listBestMatch[maxVotes].MaxVotes > _listBestMatch[maxVotes + 1].MaxVotes)
                        {
                            double d1 = LU9[0] * y1 + LU9[1] * y2 + LU9[2] * y3;
                            double d2 = LU9[3] * y1 + LU9[4] * y2 + LU9[5] * y3;
                            if (d1 != 0)
                            {
                                double fTemp = -d2 / (2 * d1);
                                double fTemp2 = fTemp - 2;
                                _dAngle = (_listBestMatch[maxVotes].Theta + fTemp2) * _dAngleUnit;
                            }
                            else
                            {
                                _dAngle = _listBestMatch[maxVotes].Theta * _dAngleUnit;
                            }
                        }
                        else
                        {
                            _dAngle = _listBestMatch[maxVotes].Theta * _dAngleUnit;
                        }
                    }
                    else
                    {
                        _dAngle = _listBestMatch[maxVotes].Theta * _dAngleUnit;
                    }
                }
                else
                {
                    _dAngle = _listBestMatch[maxVotes].Theta * _dAngleUnit;
                }

                // Sets mat[i] to row i of ratio2dLU dotted with the nine votes around the best
                // peak.
                double[] mat = new double[6];
                for (i = 0; i < 6; i++)
                {
                    for (j = 0; j < 9; j++)
                    {
                        mat[i] += ratio2dLU[i * 9 + j] * _listBestMatch[maxVotes].VotesXY[j];
                    }
                }

                double max_fai = 0;
                double max_fai_x1 = 0;
                double max_fai_x2 = 0;
                double d = 0;

                // Searches a grid with x1 and x2 from 0 to just under 3 in steps of 0.01, about
                // 90,000 evaluations, keeping the largest positive value and the first found on
                // ties. If no value exceeds 0, both coordinates stay 0 and become -2 after the
                // shift below.
                for (double x2 = 0; x2 < 3; x2 += ((double)1 / 100))
                {
                    for (double x1 = 0; x1 < 3; x1 += ((double)1 / 100))
                    {
                        d = mat[0] * x1 * x1 + mat[1] * x1 * x2 + mat[2] * x2 * x2 + mat[3] * x1 + mat[4] * x2 + mat[5];
                        if (d > max_fai)
                        {
                            max_fai = d;
                            max_fai_x1 = x1;
                            max_fai_x2 = x2;
                        }
                    }
                }

                // Subtracting 2 makes the offsets relative to the peak cell, so each axis moves by
                // between -2 and about +1. For example, a maximum at x1 = 2.35 and x2 = 1.80 moves
                // the match by +0.35 in X and -0.20 in Y.
                max_fai_x1 -= 2;
                max_fai_x2 -= 2;

                _dMatchX = _listBestMatch[maxVotes].X + max_fai_x1;
                _dMatchY = _listBestMatch[maxVotes].Y + max_fai_x2;

            }
            #endregion
            else if (level == (int)MATCH_TYPE.APP_ALIGN_BASE)
            {
                // Pads by 5 bins below and 6 above, moves a negative start up by two turns and
                // loops up to but not including maxAngle, as the APP_ALIGN_BASE branch of
                // ProcessGHT does.
                minAngle = (int)(minAngle * Math.PI / 180 / _dAngleUnit) - 5;
                maxAngle = (int)(maxAngle * Math.PI / 180 / _dAngleUnit) + 6;
                _listBestMatch.Clear();

                if (minAngle < 0)
                {
                    minAngle += _entry << 1;
                    maxAngle += _entry << 1;
                }

                if (minAngle == maxAngle)
                    maxAngle++;

                for (int angle = minAngle; angle < maxAngle; angle++)
                {

                    HTable = new int[height * width];
                    List<RT>[] RTableRot = new List<RT>[_entry];
                    for (i = _entry - 1; i >= 0; i--)
                    {
                        RTableRot[i] = new List<RT>();
                    }

                    X_compute = (int)(Math.Cos(-angle * _dAngleUnit) * 100000);
                    Y_compute = (int)(Math.Sin(-angle * _dAngleUnit) * 100000);
                    for (i = 0; i < _entry; i++)
                    {
                        bin = (angle + i) % _entry;
                        for (j = 0; j < _listRTable[i].Count; j++)
                        {
                            x_temp = (X_compute * _listRTable[i][j].DX - Y_compute * _listRTable[i][j].DY) / 10000000;
                            y_temp = (Y_compute * _listRTable[i][j].DX + X_compute * _listRTable[i][j].DY) / 10000000;
                            RTableRot[bin].Add(new RT(x_temp, y_temp));
                        }
                    }

                    for (i = top + 1; i < bottom - 1; i++)
                    {
                        for (j = left + 1; j < right - 1; j++)
                        {
                            if (image[i * stride + j] > 0)
                            {
                                tempX = gradientImage[i * stride + j] < 0 ? 360 + gradientImage[i * stride + j] : gradientImage[i * stride + j];
                                bin = (int)(tempX / (360.0 / _entry)); //Bin is the intrinsic orientation, i.e. Gradient Orientation in Object Model

                                bin %= _entry;
                                int count1 = RTableRot[bin].Count;
                                for (int k = 0; k < count1; k++) //Step 2
                                {
                                    int pt_X_coor = j + RTableRot[bin][k].DX;
                                    int pt_Y_coor = i + RTableRot[bin][k].DY;
                                    // A vote counts only if it lands inside the ROI, at least one
                                    // cell from the left and top edges and two from the right and
                                    // bottom edges.
                                    if (pt_X_coor > left && pt_X_coor < right - 1 && pt_Y_coor > top && pt_Y_coor < bottom - 1)
                                    {
                                        HTable[pt_Y_coor * width + pt_X_coor]++;
                                    }
                                }
                            }
                        }
                    }

                    int[] sHTable = new int[height * width];
                    int y_times_stride = 0;
                    int index = 0;
                    for (i = top + 1; i < bottom - 1; i++)
                    {
                        y_times_stride = i * width;
                        for (j = left + 1; j < right - 1; j++)
                        {
                            index = y_times_stride + j;

                            sHTable[index] = HTable[index - width - 1] + HTable[index - width] + HTable[index - width + 1] +
                                           HTable[index - 1] + HTable[index] + HTable[index + 1] +
                                           HTable[index + width - 1] + HTable[index + width] + HTable[index + width + 1];
                        }
                    }

                    int maxVote = 0;
                    int x_index = 0;
                    int y_index = 0;
                    int theta = 0;
                    int[] votesXY = new int[9];

                    for (i = top + 1; i < bottom - 1; i++)
                    {
                        y_times_stride = i * width;
                        for (j = left + 1; j < right - 1; j++)
                        {
                            index = y_times_stride + j;
                            if (maxVote < sHTable[index])
                            {
                                maxVote = sHTable[index];
                                x_index = j;
                                y_index = i;
                                theta = angle;

                                votesXY[0] = sHTable[index - width - 1];
                                votesXY[1] = sHTable[index - width];
                                votesXY[2] = sHTable[index - width + 1];
                                votesXY[3] = sHTable[index - 1];
                                votesXY[4] = sHTable[index];
                                votesXY[5] = sHTable[index + 1];
                                votesXY[6] = sHTable[index + width - 1];
                                votesXY[7] = sHTable[index + width];
                                votesXY[8] = sHTable[index + width + 1];
                            }
                        }
                    }

                    _listBestMatch.Add(new BestMatch(x_index, y_index, theta, maxVote, votesXY));
                }

                // Picks the angle with the highest peak, keeping the earlier angle on ties.
                int maxVotes = 0;
                _maxVote = _listBestMatch[0].MaxVotes;
                int listEntry = _listBestMatch.Count;
                for (i = 1; i < listEntry; i++)
                {
                    if (_maxVote < _listBestMatch[i].MaxVotes)
                    {
                        _maxVote = _listBestMatch[i].MaxVotes;
                        maxVotes = i;
                    }
                }

                // The parabola offset is applied only when the best angle is strictly above both
                // neighbours, so it stays within half a bin. A zero neighbour is allowed on this
                // path.
                if (maxVotes == 0 || maxVotes == listEntry - 1)
                {
                    _dAngle = _listBestMatch[maxVotes].Theta * _dAngleUnit;
                }
                else if (maxVotes > 0 && maxVotes < listEntry - 1)
                {
                    if (_listBestMatch[maxVotes].MaxVotes > _listBestMatch[maxVotes - 1].MaxVotes && _listBestMatch[maxVotes].MaxVotes > _listBestMatch[maxVotes + 1].MaxVotes)
                    {
                        double y1 = _listBestMatch[maxVotes - 1].MaxVotes;
                        double y2 = _listBestMatch[maxVotes].MaxVotes;
                        double y3 = _listBestMatch[maxVotes + 1].MaxVotes;
                        double d1 = LU9[0] * y1 + LU9[1] * y2 + LU9[2] * y3;
                        double d2 = LU9[3] * y1 + LU9[4] * y2 + LU9[5] * y3;
                        if (d1 != 0)
                        {
                            double fTemp = -d2 / (2 * d1);
                            double fTemp2 = fTemp - 2;
                            _dAngle = (_listBestMatch[maxVotes].Theta + fTemp2) * _dAngleUnit;
                        }
                        else
                        {
                            _dAngle = _listBestMatch[maxVotes].Theta * _dAngleUnit;
                        }
                    }
                    else
                    {
                        _dAngle = _listBestMatch[maxVotes].Theta * _dAngleUnit;
                    }
                }

                double[] mat = new double[6];
                for (i = 0; i < 6; i++)
                {
                    for (j = 0; j < 9; j++)
                    {
                        mat[i] += ratio2dLU[i * 9 + j] * _listBestMatch[maxVotes].VotesXY[j];
                    }
                }

                double max_fai = 0;
                double max_fai_x1 = 0;
                double max_fai_x2 = 0;
                double d = 0;
                for (double x2 = 0; x2 < 3; x2 += ((double)1 / 100))
                {
                    for (double x1 = 0; x1 < 3; x1 += ((double)1 / 100))
                    {
                        d = mat[0] * x1 * x1 + mat[1] * x1 * x2 + mat[2] * x2 * x2 + mat[3] * x1 + mat[4] * x2 + mat[5];
                        if (d > max_fai)
                        {
                            max_fai = d;
                            max_fai_x1 = x1;
                            max_fai_x2 = x2;
                        }
                    }
                }

                // Positive offsets above 0.5 are reset to 0, while negative ones down to -2 are
                // kept. For example, x1 = 2.7 gives 0.7 and is reset to 0, while x1 = 1.6 gives
                // -0.4 and stays.
                max_fai_x1 -= 2;
                max_fai_x2 -= 2;

                if (max_fai_x1 > 0.5)
                {
                    max_fai_x1 = 0;
                }

                if (max_fai_x2 > 0.5)
                {
                    max_fai_x2 = 0;
                }

                _dMatchX = _listBestMatch[maxVotes].X + max_fai_x1;
                _dMatchY = _listBestMatch[maxVotes].Y + max_fai_x2;

            }
            else
            {
                // Other levels pad by 3 bins on each side and loop up to but not including
                // maxAngle. They vote with no smoothing, take the raw accumulator peak as the
                // position and refine only the angle.
                minAngle = (int)(minAngle * Math.PI / 180 / _dAngleUnit) - 3;
                maxAngle = (int)(maxAngle * Math.PI / 180 / _dAngleUnit) + 3;
                _listBestMatch.Clear();

                if (minAngle < 0)
                {
                    minAngle += _entry << 1;
                    maxAngle += _entry << 1;
                }

                for (int angle = minAngle; angle < maxAngle; angle++)
                {
                    HTable = new int[height * width];
                    List<RT>[] RTableRot = new List<RT>[_entry];
                    for (i = _entry - 1; i >= 0; i--)
                    {
                        RTableRot[i] = new List<RT>();
                    }

                    // Cos and sin are scaled by 1024 against offsets in hundredths, so the
                    // products are 102400 times the pixel offset, and the division truncates
                    // toward zero. For example, DX 1266 at angle 0 gives 1024·1266 / 102400 = 12.
                    X_compute = (int)(Math.Cos(-angle * _dAngleUnit) * 1024);
                    Y_compute = (int)(Math.Sin(-angle * _dAngleUnit) * 1024);
                    for (i = 0; i < _entry; i++)
                    {
                        bin = (angle + i) % _entry;
                        for (j = 0; j < _listRTable[i].Count; j++) //Step 1.3
                        {
                            x_temp = ((X_compute * _listRTable[i][j].DX) - (Y_compute * _listRTable[i][j].DY)) / 102400;
                            y_temp = ((Y_compute * _listRTable[i][j].DX) + (X_compute * _listRTable[i][j].DY)) / 102400;
                            RTableRot[bin].Add(new RT(x_temp, y_temp));
                        }
                    }

                    for (i = (top + 1); i < (bottom - 1); i++)
                    {
                        for (j = (left + 1); j < (right - 1); j++)
                        {
                            if (image[i * stride + j] > 0)
                            {
                                tempX = gradientImage[i * stride + j] < 0 ? 360 + gradientImage[i * stride + j] : gradientImage[i * stride + j];
                                // Rounds the gradient bin instead of truncating it, so a gradient
                                // in the upper half of a bin goes to the next one. For example,
                                // 359.6 degrees with 360 entries rounds to 360, and % wraps it to
                                // 0.
                                bin = (int)Math.Round(tempX / (360.0 / _entry)); //Bin is the intrinsic orientation, i.e. Gradient Orientation in Object Model

                                bin %= _entry;
                                int count1 = RTableRot[bin].Count;
                                for (int k = 0; k < count1; k++) //Step 2
                                {
                                    int pt_X_coor = j + RTableRot[bin][k].DX;
                                    int pt_Y_coor = i + RTableRot[bin][k].DY;
                                    // Accepts votes anywhere in the image, including the border.
                                    if (pt_X_coor >= 0 && pt_X_coor < width && pt_Y_coor >= 0 && pt_Y_coor < height)
                                    {
                                        HTable[pt_Y_coor * width + pt_X_coor]++;
                                    }
                                }
                            }
                        }
                    }

                    int maxVote = 0;
                    int x_index = 0;
                    int y_index = 0;
                    int theta = 0;
                    int[] votesX = new int[3];
                    int[] votesY = new int[3];

                    // The peak search reads HTable directly. The raw neighbours are recorded, but
                    // only the angle is refined below.
                    for (i = top + 1; i < bottom - 1; i++)
                    {
                        for (j = left + 1; j < right - 1; j++)
                        {
                            int index = i * width + j;
                            if (maxVote < HTable[index])
                            {
                                maxVote = HTable[index];
                                x_index = j;
                                y_index = i;
                                theta = angle;

                                votesX[0] = HTable[index - 1];
                                votesX[1] = maxVote;
                                votesX[2] = HTable[index + 1];
                                votesY[0] = HTable[index - width];
                                votesY[1] = maxVote;
                                votesY[2] = HTable[index + width];
                            }
                        }
                    }

                    _listBestMatch.Add(new BestMatch(x_index, y_index, theta, maxVote, votesX, votesY));
                }

                int bestIndex = 0;
                int bestVotes = _listBestMatch[0].MaxVotes;
                int count2 = _listBestMatch.Count;

                for (i = 1; i < count2; i++)
                {
                    if (bestVotes < _listBestMatch[i].MaxVotes)
                    {
                        bestVotes = _listBestMatch[i].MaxVotes;
                        bestIndex = i;
                    }
                }

                // m1 holds the rows (i², i, 1) for i = 1, 2, 3, the system for a parabola through
                // three samples, and m2 holds the three counts, so m1's inverse times m2 gives a,
                // b and c. Indices of these matrices run from 1 to 3.
                Matrix.Matrix m1 = new Matrix.Matrix(3, 3);
                Matrix.Matrix m2 = new Matrix.Matrix(3, 1);
                Matrix.Matrix m3;

                Complex det;

                double x2x, x3x;
                double VX, VY, VTheta;
                for (i = 1; i < 4; i++)
                {
                    m1[i, 1] = new Complex(i * i);
                    m1[i, 2] = new Complex(i);
                    m1[i, 3] = new Complex(1);
                }

                // Test if max value is left or right of center
                if (bestIndex == 0)
                {
                    // At either end, the missing neighbour is taken from the other end of the
                    // list, as if the angles were circular.
                    m2[1, 1] = new Complex(_listBestMatch[count2 - 1].MaxVotes);
                    m2[2, 1] = new Complex(_listBestMatch[bestIndex].MaxVotes);
                    m2[3, 1] = new Complex(_listBestMatch[bestIndex + 1].MaxVotes);
                }
                else if (bestIndex == (count2 - 1))
                {
                    m2[1, 1] = new Complex(_listBestMatch[bestIndex - 1].MaxVotes);
                    m2[2, 1] = new Complex(_listBestMatch[bestIndex].MaxVotes);
                    m2[3, 1] = new Complex(_listBestMatch[0].MaxVotes);
                }
                else
                {
                    m2[1, 1] = new Complex(_listBestMatch[bestIndex - 1].MaxVotes);
                    m2[2, 1] = new Complex(_listBestMatch[bestIndex].MaxVotes);
                    m2[3, 1] = new Complex(_listBestMatch[bestIndex + 1].MaxVotes);
                }

                // m1 is built from fixed numbers, so its determinant does not depend on the votes.
                // The zero case falls back to the integer peak and angle.
                det = m1.Determinant();

                if (det == Complex.Zero)
                {
                    _maxVote = _listBestMatch[bestIndex].MaxVotes;
                    _dMatchX = _listBestMatch[bestIndex].X;
                    _dMatchY = _listBestMatch[bestIndex].Y;
                    _dAngle = _listBestMatch[bestIndex].Theta * _dAngleUnit;
                    return;
                }

                // x2x is the vertex -b/(2a), and x3x is its offset from the middle sample, which
                // is added to the best angle. For example, counts 80, 100, 90 give +0.167 bin. The
                // position stays at the integer peak.
                m3 = m1.Inverse() * m2;
                VX = m3[1, 1].Re;
                VY = m3[2, 1].Re;
                VTheta = m3[3, 1].Re;
                x2x = -VY / (2 * VX);
                x3x = x2x - 2;
                VX = _listBestMatch[bestIndex].Theta + x3x;

                _maxVote = _listBestMatch[bestIndex].MaxVotes;
                _dMatchX = _listBestMatch[bestIndex].X;
                _dMatchY = _listBestMatch[bestIndex].Y;
                _dAngle = VX * _dAngleUnit;
            }
        }

        /// <summary>
        /// Uses the same edge-image voting as ProcessGHTSurface but takes the angle range as
        /// doubles. Levels above APP_ALIGN_BASE ignore the range and sweep 40 steps of π/40 on a
        /// half-resolution accumulator. APP_ALIGN_BASE pads by 5 bins, averages votes over 3 by 3
        /// and fits parabolas to the logarithms of the counts. Other levels pad by 3 and refine
        /// only the angle.
        /// </summary>
        public void ProcessGHTRange(byte[] image, int width, int height, int stride, int left, int top, int right, int bottom,
                                    int ghtleft, int ghttop, int ghtright, int ghtbottom, double dMinAngle, double dMaxAngle, int minThreshold, int maxThreshold, int level)
        {

            int i, j;
            double piOverTwo = Math.PI / 2;
            bool bIsBlur = level <= 0;
            double[] gradientImage = new double[stride * height];

            FastEdgeCanny fastEdgeCanny = new FastEdgeCanny();
            image = fastEdgeCanny.Process(image, width, height, stride, left, top, right, bottom, ghtleft, ghttop, ghtright, ghtbottom, bIsBlur, minThreshold, maxThreshold, _eEdgeDirection, _maxMagnitude);
            Array.Copy(fastEdgeCanny.Gradient, gradientImage, fastEdgeCanny.Gradient.Length);

            // The half-size accumulator gets each vote's coordinates halved, so this sweep finds
            // the match on a 2-pixel grid.
            int halfWidth = width >> 1;
            int halfHeight = height >> 1;
            int[] HTable = new int[halfHeight * halfWidth];

            _maxVote = 0;
            _dMatchX = -1;
            _dMatchY = -1;

            int X_compute = 0;
            int Y_compute = 0;
            int x_temp = 0;
            int y_temp = 0;
            int bin;
            double tempX;
            int minAngle = 0;
            int maxAngle = 0;

            double[] LU9 = new double[] { 0.5, -1, 0.5,
                                             -2.5, 4, -1.5,
                                             3, -3, 1 };

            if (level > (int)MATCH_TYPE.APP_ALIGN_BASE)
            {
                minAngle = 0;
                maxAngle = 40;
                // Steps here are π/40, 4.5 degrees, regardless of _entry, and the bin shift is the
                // step angle rounded to whole bins. For example, with 360 entries step 10 is π/4
                // and shifts bins by 45.
                double angleStep = Math.PI / 40;
                _listBestMatch.Clear();

                for (int angle = minAngle; angle < maxAngle; angle++)
                {
                    HTable = new int[halfHeight * halfWidth];
                    List<RT>[] RTableRot = new List<RT>[_entry];
                    for (i = 0; i < _entry; i++)
                    {
                        RTableRot[i] = new List<RT>();
                    }

                    X_compute = (int)(Math.Cos(-angle * angleStep) * 1024);
                    Y_compute = (int)(Math.Sin(-angle * angleStep) * 1024);
                    for (i = 0; i < _entry; i++)
                    {
                        // Rounds the shift to the nearest bin. The angle is never negative here,
                        // so the remainder is never negative either.
                        bin = ((int)Math.Round(angle * angleStep / _dAngleUnit) + i) % _entry;
                        for (j = 0; j < _listRTable[i].Count; j++) //Step 1.3
                        {
                            x_temp = (X_compute * _listRTable[i][j].DX - Y_compute * _listRTable[i][j].DY) / 102400;
                            y_temp = (Y_compute * _listRTable[i][j].DX + X_compute * _listRTable[i][j].DY) / 102400;
                            RTableRot[bin].Add(new RT(x_temp, y_temp));
                        }
                    }

                    for (i = top + 1; i < bottom - 1; i++)
                    {
                        for (j = left + 1; j < right - 1; j++)
                        {
                            if (image[i * stride + j] > 0)
                            {
                                tempX = gradientImage[i * stride + j] < 0 ? 360 + gradientImage[i * stride + j] : gradientImage[i * stride + j];
                                bin = (int)(tempX / (360.0 / _entry)); //Bin is the intrinsic orientation, i.e. Gradient Orientation in Object Model

                                bin %= _entry;
                                int count1 = RTableRot[bin].Count;
                                for (int k = 0; k < count1; k++) //Step 2
                                {
                                    // The >> 1 halves and floors, so a vote at -1 stays -1 and is
                                    // dropped, while 0 and 1 both go to cell 0.
                                    int pt_X_coor = (j + RTableRot[bin][k].DX) >> 1, pt_Y_coor = (i + RTableRot[bin][k].DY) >> 1;
                                    if (pt_X_coor >= 0 && pt_X_coor < halfWidth && pt_Y_coor >= 0 && pt_Y_coor < halfHeight)
                                    {
                                        HTable[pt_Y_coor * halfWidth + pt_X_coor]++;
                                    }
                                }
                            }
                        }
                    }

                    int maxVote = 0;
                    int x_index = 0;
                    int y_index = 0;
                    int theta = 0;
                    int[] votesX = new int[3];
                    int[] votesY = new int[3];
                    // Searches the whole half-size array except its border, regardless of the ROI.
                    for (i = 1; i < halfHeight - 1; i++)
                    {
                        for (j = 1; j < halfWidth - 1; j++)
                        {
                            int index = i * halfWidth + j;
                            if (maxVote < HTable[index])
                            {
                                maxVote = HTable[index];
                                x_index = j;
                                y_index = i;
                                theta = angle;

                                votesX[0] = HTable[index - 1];
                                votesX[1] = maxVote;
                                votesX[2] = HTable[index + 1];
                                votesY[0] = HTable[index - halfWidth];
                                votesY[1] = maxVote;
                                votesY[2] = HTable[index + halfWidth];
                            }
                        }
                    }

                    _listBestMatch.Add(new BestMatch(x_index, y_index, theta, maxVote, votesX, votesY));
                }

                int maxVotes = 0;
                _maxVote = _listBestMatch[0].MaxVotes;
                for (i = 1; i < _listBestMatch.Count; i++)
                {
                    if (_maxVote < _listBestMatch[i].MaxVotes)
                    {
                        _maxVote = _listBestMatch[i].MaxVotes;
                        maxVotes = i;
                    }
                }

                // Doubling returns the peak to full-resolution pixels, so MatchX and MatchY come
                // out even. The angle is the step index times π/40, with no refinement.
                _dMatchX = _listBestMatch[maxVotes].X * 2;
                _dMatchY = _listBestMatch[maxVotes].Y * 2;
                _dAngle = _listBestMatch[maxVotes].Theta * angleStep;

            }
            else if (level == (int)MATCH_TYPE.APP_ALIGN_BASE)
            {
                // Pads by 5 bins on each side and includes maxAngle. For example, 10 to 20 degrees
                // with 360 entries gives bins 5 to 25.
                minAngle = (int)(dMinAngle * Math.PI / 180 / _dAngleUnit) - 5;
                maxAngle = (int)(dMaxAngle * Math.PI / 180 / _dAngleUnit) + 5;
                _listBestMatch.Clear();

                if (minAngle < 0)
                {
                    minAngle += _entry << 1;
                    maxAngle += _entry << 1;
                }

                for (int angle = minAngle; angle <= maxAngle; angle++)
                {
                    HTable = new int[height * width];
                    List<RT>[] RTableRot = new List<RT>[_entry];
                    for (i = _entry - 1; i >= 0; i--)
                    {
                        RTableRot[i] = new List<RT>();
                    }

                    X_compute = (int)(Math.Cos(-angle * _dAngleUnit) * 1024);
                    Y_compute = (int)(Math.Sin(-angle * _dAngleUnit) * 1024);
                    for (i = 0; i < _entry; i++)
                    {
                        bin = (angle + i) % _entry;
                        for (j = 0; j < _listRTable[i].Count; j++) //Step 1.3
                        {
                            x_temp = (X_compute * _listRTable[i][j].DX - Y_compute * _listRTable[i][j].DY) / 102400;
                            y_temp = (Y_compute * _listRTable[i][j].DX + X_compute * _listRTable[i][j].DY) / 102400;
                            RTableRot[bin].Add(new RT(x_temp, y_temp));
                        }
                    }

                    for (i = top + 1; i < bottom - 1; i++)
                    {
                        for (j = left + 1; j < right - 1; j++)
                        {
                            if (image[i * stride + j] > 0)
                            {
                                tempX = gradientImage[i * stride + j] < 0 ? 360 + gradientImage[i * stride + j] : gradientImage[i * stride + j];
                                bin = (int)(tempX / (360.0 / _entry)); //Bin is the intrinsic orientation, i.e. Gradient Orientation in Object Model

                                bin %= _entry;
                                int count1 = RTableRot[bin].Count;
                                for (int k = 0; k < count1; k++) //Step 2
                                {
                                    int pt_X_coor = j + RTableRot[bin][k].DX, pt_Y_coor = i + RTableRot[bin][k].DY;
                                    // Counts votes only inside the ROI, its edges included.
                                    if (pt_X_coor >= left && pt_X_coor < right && pt_Y_coor >= top && pt_Y_coor < bottom)
                                    {
                                        HTable[pt_Y_coor * width + pt_X_coor]++;
                                    }
                                }
                            }
                        }
                    }

                    int[] sHTable = new int[height * width];
                    int y_times_stride = 0;
                    int index = 0;

                    for (i = top + 1; i < bottom - 1; i++)
                    {
                        y_times_stride = i * width;
                        for (j = left + 1; j < right - 1; j++)
                        {
                            index = y_times_stride + j;
                            // Averages each 3 by 3 block with integer division. A block with fewer
                            // than 9 votes gives 0, and 26 votes give 2, so only dense areas
                            // survive.
                            sHTable[index] = (HTable[index - width - 1] + HTable[index - width] + HTable[index - width + 1] +
                                           HTable[index - 1] + HTable[index] + HTable[index + 1] +
                                           HTable[index + width - 1] + HTable[index + width] + HTable[index + width + 1]) / 9;

                        }
                    }

                    int maxVote = 0;
                    int x_index = 0;
                    int y_index = 0;
                    int theta = 0;
                    int[] votesX = new int[3];
                    int[] votesY = new int[3];

                    for (i = top + 1; i < bottom - 1; i++)
                    {
                        y_times_stride = i * width;
                        for (j = left + 1; j < right - 1; j++)
                        {
                            index = y_times_stride + j;
                            if (maxVote < sHTable[index])
                            {
                                maxVote = sHTable[index];
                                x_index = j;
                                y_index = i;
                                theta = angle;

                                votesX[0] = sHTable[index - 1];
                                votesX[1] = maxVote;
                                votesX[2] = sHTable[index + 1];
                                votesY[0] = sHTable[index - width];
                                votesY[1] = maxVote;
                                votesY[2] = sHTable[index + width];
                            }
                        }
                    }

                    _listBestMatch.Add(new BestMatch(x_index, y_index, theta, maxVote, votesX, votesY));
                }

                int maxVotes = 0;
                _maxVote = _listBestMatch[0].MaxVotes;
                int listEntry = _listBestMatch.Count;
                for (i = 1; i < listEntry; i++)
                {
                    if (_maxVote < _listBestMatch[i].MaxVotes)
                    {
                        _maxVote = _listBestMatch[i].MaxVotes;
                        maxVotes = i;
                    }
                }

                // Fits the parabola to the natural logs of the counts, and the non-zero checks
                // keep Log away from 0. For example, counts 20, 40, 30 give logs 2.996, 3.689,
                // 3.401, then a = -0.4905 and an offset of about +0.207 bin.
                if (maxVotes == 0 || maxVotes == listEntry - 1)
                {
                    _dAngle = _listBestMatch[maxVotes].Theta * _dAngleUnit;
                }
                else if (maxVotes > 0 && maxVotes < listEntry - 1)
                {
                    if (_listBestMatch[maxVotes - 1].MaxVotes != 0 && _listBestMatch[maxVotes].MaxVotes != 0 && _listBestMatch[maxVotes + 1].MaxVotes != 0)
                    {
                        double y1 = Math.Log(_listBestMatch[maxVotes - 1].MaxVotes);
                        double y2 = Math.Log(_listBestMatch[maxVotes].MaxVotes);
                        double y3 = Math.Log(_listBestMatch[maxVotes + 1].MaxVotes);
                        double d1 = LU9[0] * y1 + LU9[1] * y2 + LU9[2] * y3;
                        double d2 = LU9[3] * y1 + LU9[4] * y2 + LU9[5] * y3;
                        if (d1 != 0)
                        {
                            double fTemp = -d2 / (2 * d1);
                            double fTemp2 = fTemp - 2;
                            _dAngle = (_listBestMatch[maxVotes].Theta + fTemp2) * _dAngleUnit;
                        }
                        else
                        {
                            _dAngle = _listBestMatch[maxVotes].Theta * _dAngleUnit;
                        }
                    }
                    else
                    {
                        _dAngle = _listBestMatch[maxVotes].Theta * _dAngleUnit;
                    }
                }

                // Refines X and Y the same way from the logs of the averaged neighbour sums
                // whenever all three are non-zero. This path does not check that the centre
                // exceeds both sides.
                if (_listBestMatch[maxVotes].VotesX[0] == 0 || _listBestMatch[maxVotes].VotesX[1] == 0 || _listBestMatch[maxVotes].VotesX[2] == 0)
                {
                    _dMatchX = _listBestMatch[maxVotes].X;
                }
                else
                {
                    double y1 = Math.Log(_listBestMatch[maxVotes].VotesX[0]);
                    double y2 = Math.Log(_listBestMatch[maxVotes].VotesX[1]);
                    double y3 = Math.Log(_listBestMatch[maxVotes].VotesX[2]);
                    double d1 = LU9[0] * y1 + LU9[1] * y2 + LU9[2] * y3;
                    double d2 = LU9[3] * y1 + LU9[4] * y2 + LU9[5] * y3;
                    if (d1 != 0)
                    {
                        double fTemp = -d2 / (2 * d1);
                        double fTemp2 = fTemp - 2;
                        _dMatchX = _listBestMatch[maxVotes].X + fTemp2;
                    }
                    else
                    {
                        _dMatchX = _listBestMatch[maxVotes].X;
                    }
                }

                if (_listBestMatch[maxVotes].VotesY[0] == 0 || _listBestMatch[maxVotes].VotesY[1] == 0 || _listBestMatch[maxVotes].VotesY[2] == 0)
                {
                    _dMatchY = _listBestMatch[maxVotes].Y;
                }
                else
                {
                    double y1 = Math.Log(_listBestMatch[maxVotes].VotesY[0]);
                    double y2 = Math.Log(_listBestMatch[maxVotes].VotesY[1]);
                    double y3 = Math.Log(_listBestMatch[maxVotes].VotesY[2]);
                    double d1 = LU9[0] * y1 + LU9[1] * y2 + LU9[2] * y3;
                    double d2 = LU9[3] * y1 + LU9[4] * y2 + LU9[5] * y3;
                    if (d1 != 0)
                    {
                        double fTemp = -d2 / (2 * d1);
                        double fTemp2 = fTemp - 2;
                        _dMatchY = _listBestMatch[maxVotes].Y + fTemp2;
                    }
                    else
                    {
                        _dMatchY = _listBestMatch[maxVotes].Y;
                    }
                }
            }
            else
            {
                // Pads by 3 bins on each side and includes maxAngle. It votes without smoothing
                // and refines only the angle, with the same steps as the last branch of
                // ProcessGHTSurface.
                minAngle = (int)(dMinAngle * Math.PI / 180 / _dAngleUnit) - 3;
                maxAngle = (int)(dMaxAngle * Math.PI / 180 / _dAngleUnit) + 3;
                _listBestMatch.Clear();

                if (minAngle < 0)
                {
                    minAngle += _entry << 1;
                    maxAngle += _entry << 1;
                }

                for (int angle = minAngle; angle <= maxAngle; angle++)
                {
                    HTable = new int[height * width];
                    List<RT>[] RTableRot = new List<RT>[_entry];
                    for (i = _entry - 1; i >= 0; i--)
                    {
                        RTableRot[i] = new List<RT>();
                    }

                    X_compute = (int)(Math.Cos(-angle * _dAngleUnit) * 1024);
                    Y_compute = (int)(Math.Sin(-angle * _dAngleUnit) * 1024);
                    for (i = 0; i < _entry; i++)
                    {
                        bin = (angle + i) % _entry;
                        for (j = 0; j < _listRTable[i].Count; j++) //Step 1.3
                        {
                            x_temp = ((X_compute * _listRTable[i][j].DX) - (Y_compute * _listRTable[i][j].DY)) / 102400;
                            y_temp = ((Y_compute * _listRTable[i][j].DX) + (X_compute * _listRTable[i][j].DY)) / 102400;
                            RTableRot[bin].Add(new RT(x_temp, y_temp));
                        }
                    }

                    for (i = top + 1; i < bottom - 1; i++)
                    {
                        for (j = left + 1; j < right - 1; j++)
                        {
                            if (image[i * stride + j] > 0)
                            {
                                tempX = gradientImage[i * stride + j] < 0 ? 360 + gradientImage[i * stride + j] : gradientImage[i * stride + j];
                                bin = (int)Math.Round(tempX / (360.0 / _entry)); //Bin is the intrinsic orientation, i.e. Gradient Orientation in Object Model

                                bin %= _entry;
                                int count1 = RTableRot[bin].Count;
                                for (int k = 0; k < count1; k++) //Step 2
                                {
                                    int pt_X_coor = j + RTableRot[bin][k].DX, pt_Y_coor = i + RTableRot[bin][k].DY;
                                    if (pt_X_coor >= 0 && pt_X_coor < width && pt_Y_coor >= 0 && pt_Y_coor < height)
                                    {
                                        HTable[pt_Y_coor * width + pt_X_coor]++;
                                    }
                                }
                            }
                        }
                    }

                    int maxVote = 0;
                    int x_index = 0;
                    int y_index = 0;
                    int theta = 0;
                    int[] votesX = new int[3];
                    int[] votesY = new int[3];

                    for (i = top + 1; i < bottom - 1; i++)
                    {
                        for (j = left + 1; j < right - 1; j++)
                        {
                            int index = i * width + j;
                            if (maxVote < HTable[index])
                            {
                                maxVote = HTable[index];
                                x_index = j;
                                y_index = i;
                                theta = angle;

                                votesX[0] = HTable[index - 1];
                                votesX[1] = maxVote;
                                votesX[2] = HTable[index + 1];
                                votesY[0] = HTable[index - width];
                                votesY[1] = maxVote;
                                votesY[2] = HTable[index + width];
                            }
                        }
                    }

                    _listBestMatch.Add(new BestMatch(x_index, y_index, theta, maxVote, votesX, votesY));
                }

                int bestIndex = 0;
                int bestVotes = _listBestMatch[0].MaxVotes;
                int count2 = _listBestMatch.Count;

                for (i = 1; i < count2; i++)
                {
                    if (bestVotes < _listBestMatch[i].MaxVotes)
                    {
                        bestVotes = _listBestMatch[i].MaxVotes;
                        bestIndex = i;
                    }
                }

                Matrix.Matrix m1 = new Matrix.Matrix(3, 3);
                Matrix.Matrix m2 = new Matrix.Matrix(3, 1);
                Matrix.Matrix m3;

                Complex det;

                double x2x;
                double x3x;

                for (i = 1; i < 4; i++)
                {
                    m1[i, 1] = new Complex(i * i);
                    m1[i, 2] = new Complex(i);
                    m1[i, 3] = new Complex(1);
                }

                if (bestIndex == 0)
                {
                    m2[1, 1] = new Complex(_listBestMatch[count2 - 1].MaxVotes);
                    m2[2, 1] = new Complex(_listBestMatch[bestIndex].MaxVotes);
                    m2[3, 1] = new Complex(_listBestMatch[bestIndex + 1].MaxVotes);
                }
                else if (bestIndex == (count2 - 1))
                {
                    m2[1, 1] = new Complex(_listBestMatch[bestIndex - 1].MaxVotes);
                    m2[2, 1] = new Complex(_listBestMatch[bestIndex].MaxVotes);
                    m2[3, 1] = new Complex(_listBestMatch[0].MaxVotes);
                }
                else
                {
                    m2[1, 1] = new Complex(_listBestMatch[bestIndex - 1].MaxVotes);
                    m2[2, 1] = new Complex(_listBestMatch[bestIndex].MaxVotes);
                    m2[3, 1] = new Complex(_listBestMatch[bestIndex + 1].MaxVotes);
                }

                // m1 is built from fixed numbers, so the zero-determinant fallback to the integer
                // peak does not depend on the votes.
                det = m1.Determinant();

                if (det == Complex.Zero)
                {
                    _maxVote = _listBestMatch[bestIndex].MaxVotes;
                    _dMatchX = _listBestMatch[bestIndex].X;
                    _dMatchY = _listBestMatch[bestIndex].Y;
                    _dAngle = _listBestMatch[bestIndex].Theta * _dAngleUnit;
                    return;
                }

                // Takes the vertex of the fitted parabola as an offset from the middle sample and
                // adds it to the best angle. The position stays at the integer peak.
                m3 = m1.Inverse() * m2;
                double VX = m3[1, 1].Re;
                double VY = m3[2, 1].Re;
                double VTheta = m3[3, 1].Re;
                x2x = -VY / (2 * VX);
                x3x = x2x - 2;
                VX = _listBestMatch[bestIndex].Theta + x3x;

                _maxVote = _listBestMatch[bestIndex].MaxVotes;
                _dMatchX = _listBestMatch[bestIndex].X;
                _dMatchY = _listBestMatch[bestIndex].Y;
                _dAngle = VX * _dAngleUnit;

            }
        }

        // Process Fast GHT
        // *image : Image Array, Host Pointer
        // width : Image Width
        // height : Image Height
        // stride : Image Strige
        // left : ROI left border
        // top : ROI top border
        // right : ROI right border
        // bottom : ROI bottom border
        // edgeThreshold : Edge Magnitude Threshold Value
        // level : Matching Level
        // matchX : Expected X-coordinate of the match
        // matchY : Expected Y-coordinate of the match
        // lookupTables : Fast GHT Lookup Table
        public void ProcessFast(byte[] image, int width, int height, int stride, int left, int top, int right, int bottom, int edgeThreshold, int level,
                                double matchX, double matchY, LookUpTables lookupTables)
        {
            // Votes only near a position the caller already expects. Each edge pixel's offsets are
            // turned by the angle between the stored offset and the direction from that pixel to
            // (matchX, matchY), plus or minus 10 degrees. The best cell within 5 pixels of that
            // position becomes the match. This method uses the unrotated bin lists and its own
            // edge and threshold pass, and leaves _dAngle and BestMatch unchanged.
            int i, j, w, k;
            bool bIsBlur = level <= 0;
            double degreeUnit = 2 * Math.PI / _entry;

            EdgeCanny edgeCanny = new EdgeCanny();
            Threshold threshold = new Threshold(edgeThreshold);

            // The edge output is thresholded at edgeThreshold, and the pixels left non-zero vote.
            // EdgeCanny.Gradient is read in radians here, unlike the degree values the other
            // methods use.
            image = edgeCanny.Process(image, width, height, stride, left, top, right, bottom, bIsBlur);
            image = threshold.Process(image, width, height, stride, left, top, right, bottom, COLOR_MODE.BRIGHT_ON_DARK);

            int[] HTable = new int[height * width];
            _maxVote = 0;
            _dMatchX = -1;
            _dMatchY = -1;

            // The atan2 table is addressed as a grid with the camera's X resolution as row length,
            // centred on its midpoint. Every offset and every (matchX - j, matchY - i) must stay
            // within half the resolution each way to index inside it.
            Point lookupCenter = new Point(SystemParam.CAMERA_RESOLUTION_X / 2, SystemParam.CAMERA_RESOLUTION_Y / 2);
            int lookupStride = SystemParam.CAMERA_RESOLUTION_X;

            for (i = (top + 1); i < (bottom - 1); i++)
            {
                for (j = (left + 1); j < (right - 1); j++)
                {
                    int index = i * stride + j;
                    if (image[index] > 0)
                    {
                        double tempX = edgeCanny.Gradient[index] < 0 ? edgeCanny.Gradient[index] + 2 * Math.PI : edgeCanny.Gradient[index];
                        // Rounds the gradient in radians to a bin. For example, 2π - 0.001 rounds
                        // up to _entry, and % wraps it to 0.
                        int bin = (int)Math.Round(tempX / degreeUnit); //Bin is the intrinsic orientation, i.e. Gradient Orientation in Object Model               
                        bin %= _entry;

                        for (w = 0; w < _listRTable[bin].Count; w++) //Step 2
                        {
                            // Rounds the stored hundredths to whole pixels: 1266 becomes 13, and
                            // 1250 becomes 12 because Math.Round sends .5 to the even neighbour.
                            Point point = new Point((int)Math.Round((double)_listRTable[bin][w].DX / 100), (int)Math.Round((double)_listRTable[bin][w].DY / 100));
                            Point lookupPos = new Point((int)(matchX - j), (int)(matchY - i));

                            double mag_point = Math.Sqrt((double)(point.X * point.X + point.Y * point.Y));
                            double mag_lookup = Math.Sqrt((double)(lookupPos.X * lookupPos.X + lookupPos.Y * lookupPos.Y));

                            // Skips the pair only when both vectors have zero length.
                            if (mag_point != 0 || mag_lookup != 0)
                            {
                                double fRadian_1 = 0, fRadian_2 = 0;
                                int angle = 0;

                                // Table values are treated as degrees. They are rounded and moved
                                // into 0..359 by adding 360 to negatives.
                                fRadian_1 = Math.Round(lookupTables.LookupTableAtan2[(lookupCenter.Y + point.Y) * lookupStride + lookupCenter.X + point.X]);
                                fRadian_2 = Math.Round(lookupTables.LookupTableAtan2[(lookupCenter.Y + lookupPos.Y) * lookupStride + lookupCenter.X + lookupPos.X]);

                                fRadian_1 = fRadian_1 < 0 ? fRadian_1 + 360 : fRadian_1;
                                fRadian_2 = fRadian_2 < 0 ? fRadian_2 + 360 : fRadian_2;

                                // Turns the angle into fRadian_1 - fRadian_2 folded into 0..359.
                                // For example, 30 for the offset and 50 for the pixel-to-match
                                // vector give 20, which becomes 340; the reverse gives -20, which
                                // becomes 20.
                                angle = (int)fRadian_2 - (int)fRadian_1;
                                angle = angle > 0 ? 360 - angle : -angle;
                                int X_point = 0;
                                int Y_point = 0;

                                // Tries 21 angles, from angle - 10 to angle + 10 degrees. Values
                                // of 360 or more wrap with %, and negatives read the tables at -k
                                // with the sine negated, since cos(-k) = cos k and sin(-k) = -sin
                                // k.
                                for (k = angle - 10; k < angle + 11; k++)
                                {
                                    int tempK = k;
                                    double fCos = 0f;
                                    double fSin = 0f;
                                    if (tempK >= 360)
                                        tempK = tempK % 360;

                                    if (tempK < 0)
                                    {
                                        fCos = lookupTables.LookupTableCos[-tempK];
                                        fSin = -lookupTables.LookupTableSin[-tempK];
                                    }
                                    else
                                    {
                                        fCos = lookupTables.LookupTableCos[tempK];
                                        fSin = lookupTables.LookupTableSin[tempK];
                                    }

                                    // Each trial rotates the offset and votes at the rotated
                                    // position from this pixel, inside the image only, so a small
                                    // angle error still reaches the right cell.
                                    X_point = (int)Math.Round((double)point.X * fCos - (double)point.Y * fSin + j);
                                    Y_point = (int)Math.Round((double)point.X * fSin + (double)point.Y * fCos + i);
                                    if (Y_point >= 0 && Y_point < height && X_point >= 0 && X_point < width)
                                    {
                                        HTable[Y_point * width + X_point]++;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // The window is 10 by 10 cells, from 5 before to 4 after the truncated expected
            // position on each axis, and cells outside the image are skipped. If nothing inside
            // got a vote, MatchX and MatchY stay -1 and MaxVotes stays 0.
            left = (int)matchX - 5;
            top = (int)matchY - 5;
            right = (int)matchX + 5;
            bottom = (int)matchY + 5;
            for (i = top; i < bottom; i++)
            {
                for (j = left; j < right; j++)
                {
                    if (i >= 0 && i < height && j >= 0 && j < width && _maxVote < HTable[i * width + j])
                    {
                        _maxVote = HTable[i * width + j];
                        _dMatchX = j;
                        _dMatchY = i;
                    }
                }
            }
        }

        /// <summary>
        /// Returns a copy made by the private constructor, with its own bin lists, cloned best
        /// matches and its own histogram array.
        /// </summary>
        public object Clone()
        {
            return new LevelGHT(this);
        }
    }
}
