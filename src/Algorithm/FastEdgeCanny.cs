/*
 * Finds edges in 8-bit single-channel images with Canny-style steps: optional smoothing, a 3×3
 * gradient, non-maximum suppression along a quantised gradient direction, and a threshold stage.
 * Each Process overload allocates its own working buffers and returns or writes an edge image.
 * Each one also leaves by-products in instance fields that the public properties expose: a value
 * histogram, an angle histogram, per-pixel gradient angles, and parallel lists of edge points with
 * their angles, direction codes, magnitudes and curvatures. Because those results live in shared
 * fields, each call overwrites what an earlier call left, so one instance should serve one call at
 * a time and its properties should be read before the next call. The five-argument byte-array,
 * Bitmap and pointer overloads store Math.Atan2 radians, while the rectangle and polygon overloads
 * store negated whole-degree angles from the integer ATan2 approximation.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using ImageLib.EnumType;
using ImageLib.Functions.ROI;

namespace ImageLib.Algorithm
{
    public class FastEdgeCanny
    {
        /// <summary>
        /// Edge pixels accepted by the last call, as Point(column, row). Where an overload also
        /// fills the gradient, direction, magnitude or curvature lists, it appends to them in the
        /// same step, so equal indexes across the lists describe the same pixel.
        /// </summary>
        private List<Point> _listptEdge = new List<Point>();

        /// <summary>
        /// Returns the live list rather than a copy, so the next call to an overload that clears it
        /// empties and refills the list the caller is holding.
        /// </summary>
        public List<Point> Edge
        {
            get { return _listptEdge; }
        }

        /// <summary>
        /// Direction codes 0..3 per accepted pixel, filled by the rectangle and polygon overloads;
        /// the five-argument byte-array overload neither clears nor fills it, so after that
        /// overload it still holds the values from an earlier call.
        /// </summary>
        private List<int> _listDirection = new List<int>();
        /// <summary>
        /// Normalised magnitudes 0..255 of accepted pixels, appended only by the curve branches of
        /// the rectangle overloads and by both branches of ProcessGHT.
        /// </summary>
        private List<int> _listMagnitude = new List<int>();
        /// <summary>
        /// Angle of each accepted pixel: radians from Math.Atan2 in the five-argument byte-array
        /// overload, and negated ATan2 degrees in the rectangle and polygon overloads.
        /// </summary>
        private List<double> _listGradient = new List<double>();
        /// <summary>
        /// Absolute level-line curvature per accepted pixel, appended only in the curve branches of
        /// the two rectangle overloads.
        /// </summary>
        private List<double> _listCurvature = new List<double>();
        private List<int> _listGx = new List<int>();
        private List<int> _listGy = new List<int>();
        /// <summary>
        /// Signed horizontal and vertical gradient per pixel index (row × stride + column). Only
        /// the rectangle overload without maxDistance allocates and fills these arrays; every other
        /// overload leaves them as they were, including null before the first such call.
        /// </summary>
        private int[] _gxIn;
        private int[] _gyIn;
        public int[] GX
        {
            get{ return _gxIn;}
        }
        public int[] GY
        {
            get { return _gyIn; }
        }
        /// <summary>
        /// Leaves both thresholds at 0. The Bitmap and pointer overloads then fall back to 10 and
        /// 20. The five-argument byte-array overload then keeps and records every pixel it scans,
        /// because no byte value is below 0.
        /// </summary>
        public FastEdgeCanny()
        {
            _listptEdge.Clear();
            _listGradient.Clear();
        }
        /// <summary>
        /// Thresholds are in output byte units (0..255) and are compared against the suppressed
        /// gradient image by the five-argument byte-array, Bitmap and pointer overloads; the
        /// rectangle and polygon overloads take their own threshold arguments instead.
        /// </summary>
        public FastEdgeCanny(int minThreshold, int maxThreshold)
        {
            _listptEdge.Clear();
            _listGradient.Clear();
            _minThreshold = minThreshold;
            _maxThreshold = maxThreshold;
        }

        public FastEdgeCanny(int minThreshold, int maxThreshold, double sigma)
        {
            _listptEdge.Clear();
            _listGradient.Clear();
            _minThreshold = minThreshold;
            _maxThreshold = maxThreshold;
            _sigma = sigma;
        }
        private int _minThreshold;
        public int MinThreshold
        {
            get { return _minThreshold; }
            set { _minThreshold = value; }
        }

        private int _maxThreshold;
        public int MaxThreshold
        {
            get { return _maxThreshold; }
            set { _maxThreshold = value; }
        }

        private int _width;
        public int Width
        {
            get { return _width; }
            set { _width = value; }
        }

        private int _height;
        public int Height
        {
            get { return _height; }
            set { _height = value; }
        }

        private int _stride;
        public int Stride
        {
            get { return _stride; }
            set { _stride = value; }
        }

        /// <summary>
        /// 256 bins indexed by a kept pixel's final byte value or normalised magnitude. Each
        /// overload except the pointer one allocates a fresh array, so earlier counts are lost.
        /// </summary>
        private int[] _histo;
        public int[] Histogram
        {
            get { return _histo; }
        }

        /// <summary>
        /// 360 bins indexed by the whole-degree gradient angle of each pixel an overload marks 255,
        /// counted before any list filtering; negative angles are shifted by 360 first.
        /// </summary>
        private int[] _gradientHisto;
        public int[] GradientHisto
        {
            get { return _gradientHisto; }
        }

        /// <summary>
        /// Per-pixel gradient angle for the whole buffer, indexed like the image. Entries outside
        /// the rows and columns the gradient pass scanned stay 0.
        /// </summary>
        private double[] _gradients = null;
        public double[] Gradient
        {
            get { return _gradients; }
        }
         public List<double> EdgeGradient
        {
            get { return _listGradient; }
        }
         public List<int> EdgeDirection
         {
             get { return _listDirection; }
         }
         public List<int> EdgeMagnitude
         {
             get { return _listMagnitude; }
         }
         public List<double> EdgeCurvature
         {
             get { return _listCurvature; }
         }
        private double _sigma;

        public double Sigma
        {
            get { return _sigma; }
            set { _sigma = value; }
        }

        /// <summary>
        /// Canny-style detection over the whole image: optional 5×5 Gaussian, 3×3 Sobel gradient
        /// with eight direction bins, non-maximum suppression with interpolation on the in-between
        /// bins, then a single-pass threshold using the MinThreshold and MaxThreshold fields. It
        /// returns a new array holding the clamped magnitudes of kept pixels and 0 elsewhere, and
        /// it records kept pixels in Edge, EdgeGradient and Histogram. srcImage is expected to be
        /// stride × height bytes: a longer array makes the copy throw, and a shorter one makes the
        /// reads run past its end.
        /// </summary>
        public byte[] Process(byte[] srcImage, int width, int height,int stride, bool bIsBlur)
        {
            _histo = new int[256];
            _listptEdge.Clear();
            _listGradient.Clear();
            int gx, gy, i, j;
            // Freshly allocated, so every pixel outside rows and columns 3..size−4 stays 0 in the
            // result.
            byte[] dstImage = new byte[srcImage.Length]; ;
            double angle;
            double RAD_DEG = 180 / Math.PI;
            double maxGradient = double.NegativeInfinity;
            // The working buffers share the image indexing (row × stride + column), so one index
            // addresses the matching pixel in each.
            byte[] direction = new byte[stride * height];
            byte[] tempImage = new byte[stride * height];
            double[] fGradient = new double[stride * height];
            _gradients = new double[stride * height];
            double tempGradient1 = 0, tempGradient2 = 0;
            int minpixel = int.MaxValue;
            int maxpixel = int.MinValue; 
            
            // Gaussian-like 5×5 kernel whose weights add up to 159 (row sums 17, 38, 49, 38, 17),
            // so dividing by 159 leaves a flat area unchanged: a uniform 100 gives 15900 / 159 =
            // 100. Only rows and columns 2..size−3 are written, and the border of tempImage stays
            // 0.
            if (bIsBlur)
            {
                // Insets of 2 keep every read of the 5×5 window inside the image.
                for (i = 2; i < height-2; i++)
                {
                    for (j = 2; j < width-2; j++)
                    {
                        int index = i * stride + j;
                        int nSum = 2 * srcImage[index - stride - stride - 2] + 4*srcImage[index - stride - stride - 1] + 5 * srcImage[index - stride - stride]
                            + 4 * srcImage[index - stride - stride + 1] + 2 * srcImage[index - stride - stride + 2] +
                            4 * srcImage[index - stride - 2] + 9 * srcImage[index - stride - 1] + 12 * srcImage[index - stride] +
                            9 * srcImage[index - stride + 1] + 4 * srcImage[index - stride + 2] + 5 * srcImage[index - 2] +
                            12 * srcImage[index - 1] + 15 * srcImage[index] + 12 * srcImage[index + 1] +
                            5 * srcImage[index + 2] + 4 * srcImage[index + stride - 2] + 9 * srcImage[index + stride - 1] +
                            12 * srcImage[index + stride] + 9 * srcImage[index + stride + 1] + 4 * srcImage[index + stride + 2] +
                            2 * srcImage[index + stride + stride - 2] + 4 * srcImage[index + stride + stride - 1] + 5 * srcImage[index + stride + stride]
                            + 4 * srcImage[index + stride + stride + 1] + 2 * srcImage[index + stride + stride + 2];
                        nSum /= 159;
                        tempImage[index] = (byte)nSum;
                    }
                }
            }
            else
            {
                // Without blur the source is copied whole, and the gradient reads raw pixels.
                Buffer.BlockCopy(srcImage, 0, tempImage, 0, srcImage.Length);
            }

            // Starts three pixels in, so each 3×3 read falls inside the band that the blur wrote.
            for (i = 3; i <height-3; i++)
            {
                for (j = 3; j < width-3; j++)
                {
                    int index = i * stride + j;
                    //sobel算子。
                     gx = tempImage[index - stride + 1] + tempImage[index + stride + 1] - tempImage[index - stride - 1] - tempImage[index + stride - 1] + (tempImage[index + 1] - tempImage[index - 1]) + (tempImage[index + 1] - tempImage[index - 1]);
                     // gy is the upper row minus the lower row, so it is positive where the image
                     // gets brighter upward; gx is positive where it gets brighter to the right. A
                     // step from 0 on the left to 100 on the right gives gx = 100 + 100 + 2·100 =
                     // 400 and gy = 0.
                     gy = tempImage[index - stride - 1] + tempImage[index - stride + 1] - tempImage[index + stride - 1] - tempImage[index + stride + 1] + (tempImage[index - stride] - tempImage[index + stride]) + (tempImage[index - stride] - tempImage[index + stride]);
                    // Euclidean magnitude, not clamped yet. Its largest value is about 1442
                    // (1020·√2), and the step example gives 400.
                    fGradient[index] = Math.Sqrt(gx * gx + gy * gy);
                    if (fGradient[index] > maxGradient)
                    {
                        maxGradient = fGradient[index];
                    }
                    // Full-circle angle in radians (−π..π), kept per pixel and copied into
                    // EdgeGradient for kept pixels. The direction bins below use a separate
                    // half-circle angle.
                    _gradients[index] = Math.Atan2(gy, gx);

                    // A zero horizontal gradient counts as vertical (90), unless gy is also zero;
                    // that case gets 0 and is compared with its left and right neighbours.
                    if (gx == 0)
                    {
                        angle = (gy == 0) ? 0 : 90;
                    }
                    else
                    {
                        double tangent = (double)gy / (double)gx;
                        // Folds the angle into 0..180, because a gradient and its opposite share
                        // one suppression line. gy = −1, gx = 1 gives tangent −1 and 180 − 45 =
                        // 135, the same as gy = 1, gx = −1.
                        if (tangent < 0)
                        {
                            angle = 180.0 - Math.Atan(-tangent) * RAD_DEG;
                        }
                        else
                        {
                            angle = Math.Atan(tangent) * RAD_DEG;
                        }
                        // Rounds to the nearest of eight 22.5-degree steps, stored as 0, 22, 45,
                        // 67, 90, 112, 135 or 157 so each fits a byte. For example, 30 becomes 22,
                        // and 170 wraps to 0 because 180 lies on the same line as 0.
                        if (angle < 11.25)
                            angle = 0;
                        else if (angle < 33.75)
                            angle = 22;
                        else if (angle < 56.25)
                            angle = 45;
                        else if (angle < 78.75)
                            angle = 67;
                        else if (angle < 101.25)
                            angle = 90;
                        else if (angle < 123.75)
                            angle = 112;
                        else if (angle < 146.25)
                            angle = 135;
                        else if (angle < 168.75)
                            angle = 157;
                        else
                            angle = 0;
                    }
                    direction[index] = (byte)angle;
                }
            }

            // Non-maximum suppression: a pixel keeps its magnitude only if it is at least as
            // strong as both neighbours along its quantised gradient line. Neighbours in rows or
            // columns 2 and size−3 were never computed by the gradient pass and read as 0.
            for (i =3; i < height - 3; i++)
            {
                for (j =3; j < width - 3; j++)
                {
                    int index = i * stride + j;
                    // These starting values are always overwritten, because the gradient pass
                    // writes only the eight listed bins for these same pixels.
                    tempGradient1 = 255.0;
                    tempGradient2 = 255.0;
                    switch (direction[index])
                    {
                        case 0:
                            tempGradient1 = fGradient[index - 1];
                            tempGradient2 = fGradient[index + 1];
                            break;  
                        case 22:
                            // The in-between bins lie between two pixel directions, so each side
                            // averages the two neighbours that bracket the line. For 22 that is
                            // the left and lower-left pixels on one side, and the right and
                            // upper-right pixels on the other.
                            tempGradient1 = (fGradient[index - 1] + fGradient[index + stride - 1]) / 2.0;
                            tempGradient2 = (fGradient[index + 1] + fGradient[index - stride + 1]) / 2.0;
                            break;  
                        case 45:
                            tempGradient1 = fGradient[index + stride - 1];
                            tempGradient2 = fGradient[index - stride + 1];
                            break;
                        case 67:
                            tempGradient1 = (fGradient[index + stride - 1] + fGradient[index + stride]) / 2.0;
                            tempGradient2 = (fGradient[index - stride + 1] + fGradient[index - stride]) / 2.0;
                            break;
                        case 90:
                            tempGradient1 = fGradient[index + stride];
                            tempGradient2 = fGradient[index - stride];
                            break;
                        case 112:
                            tempGradient1 = (fGradient[index - stride] + fGradient[index - stride - 1]) / 2.0;
                            tempGradient2 = (fGradient[index + stride] + fGradient[index + stride + 1]) / 2.0;
                            break;
                        case 135:
                            tempGradient1 = fGradient[index - stride - 1];
                            tempGradient2 = fGradient[index + stride + 1];
                            break;
                        case 157:
                            tempGradient1 = (fGradient[index - stride - 1] + fGradient[index - 1])/2.0;
                            tempGradient2 = (fGradient[index + stride + 1] + fGradient[index + 1]) / 2.0;
                            break;
                    }
                    // Ties are kept, so two equal neighbouring maxima both survive. Kept values
                    // are then clamped: a magnitude of 400 is written as 255.
                    if (fGradient[index] < tempGradient1 || fGradient[index] < tempGradient2)
                    {
                        dstImage[index] = 0;
                    }
                    else
                    {
                        if (fGradient[index] > 255)
                        {
                            dstImage[index] = 255;
                        }
                        else
                        {
                            dstImage[index] = (byte)fGradient[index];
                        }
                        if (dstImage[index] > maxpixel)
                        {
                            maxpixel =(int) dstImage[index];
                        }
                        if (dstImage[index] < minpixel)
                        {
                            minpixel =(int)dstImage[index];
                        }
                    }                   
                }
            }
     
            // Threshold stage. Values at or above MaxThreshold are strong and kept. Values from
            // MinThreshold to MaxThreshold − 1 are kept only when one of the eight neighbours is
            // strong, and lower values become 0. With 10 and 20, a 15 next to a 30 is kept, a 15
            // with no neighbour of 20 or more is cleared, and a 5 is cleared.
            for (i = 3; i < height-3; i++)
            {
                for (j = 3; j < width-3; j++)
                {
                    int index = i * stride + j;
                  
                    // The pass rewrites dstImage in place in scan order, so neighbours above and
                    // to the left have already been cleared or kept when they are tested, while
                    // those below and to the right still hold suppressed magnitudes. With
                    // MinThreshold 0, a 0 next to a strong pixel is also kept and recorded.
                    if (dstImage[index] < _maxThreshold)
                    {
                        if (dstImage[index] < _minThreshold)
                        {
                            dstImage[index] = 0;
                        }
                        else if (((dstImage[index - stride - 1] < _maxThreshold) && (dstImage[index - stride] < _maxThreshold)
                               && (dstImage[index - stride + 1] < _maxThreshold) && (dstImage[index - 1] < _maxThreshold)
                               && (dstImage[index + 1] < _maxThreshold)
                               && (dstImage[index + stride - 1] < _maxThreshold) && (dstImage[index + stride] < _maxThreshold)
                               && (dstImage[index + stride + 1] < _maxThreshold)))
                        {
                            dstImage[index] = 0;
                        }
                        else
                        {
                            // Every kept pixel adds one to the histogram at its final value and
                            // appends its position and radian angle; no rectangle limits what is
                            // recorded here.
                            _histo[dstImage[index]] += 1;
                            _listptEdge.Add(new Point(j, i));
                            _listGradient.Add(_gradients[index]);
                        }
                    }
                    else
                    {
                        _histo[dstImage[index]] += 1;
                        _listptEdge.Add(new Point(j, i));
                        _listGradient.Add(_gradients[index]);
                    }
                }
            }
            direction = null;
            tempImage = null;
            return dstImage;
        }
      
        /// <summary>
        /// Approximates atan2 in whole degrees with 15-bit fixed point. With u = t / 32768 it
        /// evaluates 45 − 56u + 11u³ for x ≥ 0, or 135 plus the same terms for x &lt; 0, and the
        /// sign of y sets the sign of the result. Right shifts of negative ints floor, so small
        /// corrections round down: x = 100, y = 1 gives 0.
        /// </summary>
        public int ATan2(int y_fp, int x_fp)
        {
            int a = 45, b = -56, c = 11, d = 135, angle = 0, t, th;
            int ya = y_fp;
            if (ya < 0)
                ya = -ya;
            // y = 0 is handled on its own and gives exactly 0 or 180; x = 0 with y ≠ 0 goes
            // through the x ≥ 0 branch.
            if (y_fp == 0)
            {
                if (x_fp >= 0)
                    angle = 0;
                else
                    angle = 180;
            }
            else if (x_fp >= 0)
            {
                // t is (x − |y|)/(x + |y|) scaled by 32768; th becomes 11t³ in the same scale
                // through two shifts by 15. Traced for x = 0, y = 1: t = −32768, th = −360448,
                // −56t = 1835008, and the sum 1474560 >> 15 = 45, giving an angle of 90.
                t = ((x_fp - ya) << 15) / (x_fp + ya);
                th = t * t;
                th >>= 15;
                th *= t;
                th >>= 15;
                th *= c;
                angle = a + ((b * t + th) >> 15);
            }
            else
            {
                // For x < 0 the ratio (x + |y|)/(|y| − x) is centred on 135, so the same cubic
                // covers roughly 90..180; x = −1, y = 1 gives t = 0 and 135.
                t = ((x_fp + ya) << 15) / (ya - x_fp);
                th = t * t;
                th >>= 15;
                th *= t;
                th >>= 15;
                th *= c;
                angle = d + ((b * t + th) >> 15);
            }
            // The sign of y is applied last, giving roughly −180..180. The numerators are shifted
            // left by 15, so they must stay below 65536 in size to fit in int; the gradients
            // passed by this class are at most 4080 each.
            if (y_fp < 0)
                return -angle;
            else
                return angle;
        }

        /// <summary>
        /// Edge search limited to the rectangle left..right by top..bottom, with right and bottom
        /// exclusive. It applies an optional 3×3 mean blur, a 3-10-3 gradient and four direction
        /// codes. It then runs either suppression with curvature (EDGE_DIRECTION_CURVE) or
        /// suppression that also requires the neighbours along the edge to share the direction
        /// code. A pixel is marked 255 only if it exceeds both thresholds and both neighbours
        /// across the edge, with no weak-edge linking. The ght rectangle only limits which marked
        /// pixels enter the lists and Histogram.
        /// </summary>
        public byte[] Process(byte[] srcImage, int width, int height, int stride, int left, int top, int right, int bottom,
            int ghtleft, int ghttop, int ghtright, int ghtbottom, bool bIsBlur, int minThreshold, int maxThreshold, EDGE_DIRECTION eDirection, int maxMagnitude)
        {
            // GX and GY are rebuilt only here, sized and indexed like the image; pixels outside
            // the gradient band stay 0.
            _gxIn = new int[stride * height];
            _gyIn = new int[stride * height];
            _histo = new int[256];
            _gradientHisto = new int[360];
            _listptEdge.Clear();
            _listGradient.Clear();
            _listDirection.Clear();
            _listMagnitude.Clear();
            _listCurvature.Clear();
            _listGx.Clear();
            _listGy.Clear();
            int gx, gy; int i, j;
            byte[] dstImage = new byte[srcImage.Length];
            byte[] direction = new byte[stride * height];
            byte[] tempImage = new byte[stride * height];
            int[] magnitude = new int[stride * height];
            _gradients = new double[stride * height];

            int shift_width = 10;/* use (10) for Fixed Point : 6.4*/
            int tangent22 = 424;/*use (424) for Fixed Point tangent22 = 424/(2^10) = 0.414*/
            int tangent67 = 2472;/*use (2472) for Fixed Point tangent67 = 2472/(2^10) = 2.414*/
            #region 操作的逻辑
            // Every result field has already been reset above, so a null return leaves empty lists
            // and zeroed arrays rather than the previous call's results. This check also keeps the
            // later divisions by maxMagnitude from dividing by zero.
            if (maxMagnitude <= 0)
                return null;
            if (bIsBlur)
            {
                // Copying first means tempImage holds source values, not 0, outside the band the
                // blur rewrites.
                Buffer.BlockCopy(srcImage, 0, tempImage, 0, srcImage.Length);
                // The blur writes rows top+1..bottom−2 and columns left+1..right−2 and reads one
                // pixel beyond each side. The rectangle must therefore lie inside the image, with
                // top and left at least 0, bottom at most height and right at most stride.
                for (i = top + 1; i < bottom - 1; i++)
                {
                    int index_i = i * stride;
                    for (j = left + 1; j < right - 1; j++)
                    {
                        int sum = 0;
                        int nSrc = index_i + j;
                        sum = srcImage[nSrc - stride - 1] + srcImage[nSrc - stride] + srcImage[nSrc - stride + 1] +
                            srcImage[nSrc - 1] + srcImage[nSrc] + srcImage[nSrc + 1] + srcImage[nSrc + stride - 1]
                            + srcImage[nSrc + stride] + srcImage[nSrc + stride + 1];
                        // Plain 3×3 mean with integer division: eight pixels of 90 and one of 180
                        // give 900 / 9 = 100.
                        sum /= 9;
                        tempImage[nSrc] = sum > 255 ? (byte)255:(byte)sum;
                    }
                }
            }
            else
            {
                Buffer.BlockCopy(srcImage, 0, tempImage, 0, srcImage.Length);
            }

            int hor_mag = 0, ver_mag = 0;
            // Starts one pixel inside the blurred band, so with blur on every 3×3 read uses
            // smoothed values.
            for (i = top + 2; i < bottom - 2; i++)
            {
                int index_i = i * stride;
                for (j = left + 2; j < right - 2; j++)
                {
                    int index = index_i + j;
                    // Weights of 3, 10, 3 (Scharr). gx is the right column minus the left one, and
                    // gy is the lower row minus the upper one, so gy grows downward, unlike the
                    // five-argument overload. A vertical step from 0 to 100 gives gx = 300 + 1000
                    // + 300 = 1600, and each component stays within ±4080.
                    gx = tempImage[index - stride + 1]*3 + tempImage[index + 1]*10 + tempImage[index + stride + 1]*3 - tempImage[index - stride - 1]*3 - tempImage[index - 1]*10 - tempImage[index + stride - 1]*3;
                    gy = tempImage[index + stride - 1]*3+ tempImage[index + stride]*10 + tempImage[index + stride + 1]*3  - tempImage[index - stride - 1]*3 - tempImage[index - stride]*10 - tempImage[index - stride + 1]*3;

                    _gxIn[index] = gx;
                    _gyIn[index] = gy;
                    // Magnitude is |gx| + |gy| with no square root, so it is at most 8160; the
                    // step example gives 1600.
                    magnitude[index] = Math.Abs(gx) + Math.Abs(gy);
                    // Negated because gy grows downward, so a gradient toward the top of the image
                    // (gy < 0) gets a positive angle. The value is stored in whole degrees as a
                    // double.
                    int angle = ATan2(gy, gx);
                    angle = -angle;
                    _gradients[index] = angle;

                    if (gx != 0)
                    {
                        // Slope gy/gx scaled by 1024 and truncated toward zero: gx = 100, gy = 100
                        // gives 1024, which lies between the 424 and 2472 limits, so code 1. The
                        // shift by 10 needs |gy| below 2^21, and ±4080 meets that.
                        int tangent = (gy << shift_width) / gx;
                        // Code 0 is a near-horizontal gradient, 1 a diagonal with gx and gy of the
                        // same sign, 2 near-vertical and 3 a diagonal with opposite signs. gx =
                        // 100, gy = −100 gives −1024, and 1024 > 424 makes it 3. A slope of
                        // exactly 0 takes the else branch and gets 0.
                        if (tangent > 0)
                        {
                            if (tangent < tangent22)
                                hor_mag = 0;
                            else if (tangent < tangent67)
                                hor_mag = 1;
                            else
                                hor_mag = 2;
                        }
                        else
                        {
                            if (-tangent > tangent67)
                                hor_mag = 2;
                            else if (-tangent > tangent22)
                                hor_mag = 3;
                            else
                                hor_mag = 0;
                        }
                    }
                    else
                    {
                        // A zero gx is coded as vertical, even when gy is also 0 and the magnitude
                        // is therefore 0.
                        hor_mag = 2;
                    }
                    direction[index] = (byte)hor_mag;
                }
            }

            int tempGradient1 = 0, tempGradient2 = 0;
            // The curve branch starts three pixels in, so every magnitude and direction neighbour
            // it reads was computed by the gradient pass.
            if (eDirection == EDGE_DIRECTION.EDGE_DIRECTION_CURVE)
            {
                for (i = top + 3; i < bottom - 3; i++)
                {
                    int index_i = i * stride;
                    for (j = left + 3; j < right - 3; j++)
                    {
                        int index = index_i + j;
                        hor_mag = direction[index];
                        // Scales the L1 magnitude to 0..255 against the caller's maxMagnitude with
                        // integer arithmetic: 1600 × 255 / 4080 = 100. Larger results are clipped
                        // to 255 so the value can index the 256-entry Histogram.
                        ver_mag = (int)((magnitude[index]) * 255 / maxMagnitude);
                        if (ver_mag > 255) ver_mag = 255;
                        // minThreshold only decides whether the rest of the work runs. Acceptance
                        // also needs the value to exceed maxThreshold, so the effective cut-off is
                        // the larger of the two.
                        if (ver_mag > minThreshold)
                        {
                            // Each code reads the two neighbours along the gradient: code 0 left
                            // and right, 1 lower-right and upper-left, 2 below and above, 3
                            // lower-left and upper-right. Neighbour values are normalised the same
                            // way but not clipped.
                            switch (hor_mag)
                            {
                                case 0:
                                    tempGradient1 = (int)((magnitude[index - 1]) * 255 / maxMagnitude);
                                    tempGradient2 = (int)((magnitude[index + 1]) * 255 / maxMagnitude);
                                    break;
                                case 1:
                                    tempGradient1 = (int)((magnitude[index + stride + 1]) * 255 / maxMagnitude);
                                    tempGradient2 = (int)((magnitude[index - stride - 1]) * 255 / maxMagnitude);
                                    break;
                                case 2:
                                    tempGradient1 = (int)((magnitude[index + stride]) * 255 / maxMagnitude);
                                    tempGradient2 = (int)((magnitude[index - stride]) * 255 / maxMagnitude);
                                    break;
                                case 3:
                                    tempGradient1 = (int)((magnitude[index + stride - 1]) * 255 / maxMagnitude);
                                    tempGradient2 = (int)((magnitude[index - stride + 1]) * 255 / maxMagnitude);
                                    break;
                            }
                            // The pixel must be strictly greater than both neighbours, so two
                            // equal pixels side by side across the edge are both dropped; the
                            // five-argument overload keeps such ties. Accepted pixels are marked
                            // 255 rather than with their magnitude.
                            if (ver_mag > tempGradient1 && ver_mag > tempGradient2 && (ver_mag > maxThreshold))
                            {
                                dstImage[index] = (byte)255;
                                // The stored angle is already a whole number of degrees, so the
                                // cast loses nothing. A negative angle such as −90 becomes 270
                                // before it indexes the 360-entry histogram.
                                int index_temp = (int)_gradients[index];
                                if (index_temp < 0)
                                {
                                    index_temp = index_temp + 360;
                                }
                                _gradientHisto[index_temp] += 1;

                                // The ght bounds are exclusive on both sides. A pixel outside them
                                // is still marked in the output and counted in GradientHisto, but
                                // it is added to no list and not to Histogram.
                                if ((j > ghtleft) && (j < ghtright) && (i > ghttop) && (i < ghtbottom))
                                {
                                    _histo[ver_mag] += 1;
                                    _listMagnitude.Add(ver_mag);
                                    _listptEdge.Add(new Point(j, i));
                                    _listGradient.Add(_gradients[index]);
                                    _listDirection.Add((int)direction[index]);
                                    // Central differences on the (possibly blurred) image: the
                                    // first derivatives are halved neighbour differences, the
                                    // second derivatives are the neighbour sum minus twice the
                                    // centre, and the mixed term is built from the four diagonals
                                    // divided by 4.
                                    double gx1 = (tempImage[index + 1] - tempImage[index - 1]) / 2.0;
                                    double gy1 = (tempImage[index + stride] - tempImage[index - stride]) / 2.0;
                                    double gxx = tempImage[index + 1] + tempImage[index - 1] - tempImage[index] - tempImage[index];
                                    double gyy = tempImage[index + stride] + tempImage[index - stride] - tempImage[index] - tempImage[index];
                                    double gxy = (tempImage[index - stride - 1] + tempImage[index + stride + 1] - tempImage[index - stride + 1] - tempImage[index + stride - 1]) / 4.0;
                                    // Curvature of the intensity level line, −(fxx·fy² + fyy·fx² −
                                    // 2·fxy·fx·fy) / (fx² + fy²)^1.5, of which only the absolute
                                    // value is kept. When both first differences are 0 the
                                    // denominator is 0, and the double division puts NaN or
                                    // infinity into the list.
                                    double K = -(gxx * gy1 * gy1 + gyy * gx1 * gx1 - 2 * gxy * gx1 * gy1) / Math.Pow(gx1 * gx1 + gy1 * gy1, 1.5);
                                    _listCurvature.Add(Math.Abs(K));
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                // Straight-edge branch. Besides the magnitude test, both neighbours along the edge
                // (perpendicular to the gradient) must carry the same direction code, which keeps
                // straight runs and drops pixels where the direction turns. It records no
                // curvature, magnitude or Histogram entries.
                int tempDirection1 = 0, tempDirection2 = 0;
                // This loop starts at top+2 and left+2, where the gradient pass also starts. In
                // its first row and column, the neighbours above or to the left therefore read the
                // magnitude 0 and direction 0 left from allocation.
                for (i = top + 2; i < bottom - 3; i++)
                {
                    int index_i = i * stride;
                    for (j = left + 2; j < right - 3; j++)
                    {
                        int index = index_i + j;
                        hor_mag = direction[index];
                        ver_mag = (int)((magnitude[index]) * 255 / maxMagnitude);
                        if (ver_mag > minThreshold)
                        {
                            switch (hor_mag)
                            {
                                case 0:
                                    tempGradient1 = (int)((magnitude[index - 1]) * 255 / maxMagnitude);
                                    tempGradient2 = (int)((magnitude[index + 1]) * 255 / maxMagnitude);
                                    // For code 0 (a left–right gradient) the edge runs up and
                                    // down, so the pixels above and below must also be code 0. The
                                    // other codes pair the same way: 2 checks left and right, 1
                                    // checks upper-right and lower-left, and 3 checks lower-right
                                    // and upper-left.
                                    tempDirection1 = direction[index - stride];
                                    tempDirection2 = direction[index + stride];
                                    break;
                                case 1:
                                    tempGradient1 = (int)((magnitude[index + stride + 1]) * 255 / maxMagnitude);
                                    tempGradient2 = (int)((magnitude[index - stride - 1]) * 255 / maxMagnitude);
                                    tempDirection1 = direction[index - stride + 1];
                                    tempDirection2 = direction[index + stride - 1];
                                    break;
                                case 2:
                                    tempGradient1 = (int)((magnitude[index + stride]) * 255 / maxMagnitude);
                                    tempGradient2 = (int)((magnitude[index - stride]) * 255 / maxMagnitude);
                                    tempDirection1 = direction[index + 1];
                                    tempDirection2 = direction[index - 1];
                                    break;
                                case 3:
                                    tempGradient1 = (int)((magnitude[index + stride - 1]) * 255 / maxMagnitude);
                                    tempGradient2 = (int)((magnitude[index - stride + 1]) * 255 / maxMagnitude);
                                    tempDirection1 = direction[index + stride + 1];
                                    tempDirection2 = direction[index - stride - 1];
                                    break;
                            }
                            // All five conditions must hold. As in the curve branch there is no
                            // linking of weaker pixels, so only values above the larger threshold
                            // survive.
                            if (ver_mag > tempGradient1 && ver_mag > tempGradient2 && hor_mag == tempDirection1 && hor_mag == tempDirection2 && (ver_mag > maxThreshold))
                            {
                                dstImage[index] = 255;
                                int index_temp = (int)_gradients[index];
                                if (index_temp < 0)
                                {
                                    index_temp = index_temp + 360;
                                }
                                _gradientHisto[index_temp] += 1;

                                if ((j > ghtleft) && (j < ghtright) && (i > ghttop) && (i < ghtbottom))
                                {
                                    _listptEdge.Add(new Point(j, i));
                                    _listGradient.Add(_gradients[index]);
                                    _listDirection.Add((int)direction[index]);
                                }
                            }
                        }
                    }
                }
            }
            #endregion
            direction = null;
            tempImage = null;
            return dstImage;
        }

        /// <summary>
        /// Same pipeline as the rectangle overload above, except in the curve branch. There,
        /// instead of the ght rectangle, a pixel is accepted when its squared distance from the
        /// rectangle's centre is at most maxDistance squared, and every accepted pixel is recorded.
        /// The straight-edge branch still filters with the rectangle. This overload does not
        /// rebuild GX or GY.
        /// </summary>
        public byte[] Process(byte[] srcImage, int width, int height, int stride, int left, int top, int right, int bottom,
            int ghtleft, int ghttop, int ghtright, int ghtbottom, bool bIsBlur, int minThreshold, int maxThreshold, EDGE_DIRECTION eDirection, int maxMagnitude,int maxDistance)
        {
            _histo = new int[256];
            _gradientHisto = new int[360];
            _listptEdge.Clear();
            _listGradient.Clear();
            _listDirection.Clear();
            _listMagnitude.Clear();
            _listCurvature.Clear();
            int gx, gy; int i, j;
            byte[] dstImage = new byte[srcImage.Length];
            byte[] direction = new byte[stride * height];
            byte[] tempImage = new byte[stride * height];
            int[] magnitude = new int[stride * height];
            _gradients = new double[stride * height];

            int shift_width = 10;/* use (10) for Fixed Point : 6.4*/
            int tangent22 = 424;/*use (424) for Fixed Point tangent22 = 424/(2^10) = 0.414*/
            int tangent67 = 2472;/*use (2472) for Fixed Point tangent67 = 2472/(2^10) = 2.414*/
            #region 操作的逻辑
            // The fields were already reset above, so a null return leaves them empty. This check
            // also guards the divisions by maxMagnitude.
            if (maxMagnitude <= 0)
                return null;
            int k, m, n;
            int centerX, centerY, distance;
            // Integer centre of the ght rectangle, truncated: ghtleft 10 and ghtright 21 give 15.
            // Math.Abs applies to the sum, so it only changes the result when the sum is negative.
            centerX = Math.Abs(ghtleft + ghtright) / 2;
            centerY = Math.Abs(ghttop + ghtbottom) / 2;
            if (bIsBlur)
            {
                Buffer.BlockCopy(srcImage, 0, tempImage, 0, srcImage.Length);
                for (i = top + 1; i < bottom - 1; i++)
                {
                    k = i * stride;
                    for (j = left + 1; j < right - 1; j++)
                    {
                        int sum = 0;
                        n = k + j;
                        sum = srcImage[n - stride - 1] + srcImage[n - stride] + srcImage[n - stride + 1] +
                            srcImage[n - 1] + srcImage[n] + srcImage[n + 1] + srcImage[n + stride - 1]
                            + srcImage[n + stride] + srcImage[n + stride + 1];
                        sum /= 9;
                        tempImage[n] = sum > 255 ? (byte)255 : (byte)sum;
                    }
                }
            }
            else
            {
                Buffer.BlockCopy(srcImage, 0, tempImage, 0, srcImage.Length);
            }

            int hor_mag = 0, ver_mag = 0;
            for (i = top + 2; i < bottom - 2; i++)
            {
                k = i * stride;
                for (j = left + 2; j < right - 2; j++)
                {
                    n = k + j;
                    gx = tempImage[n - stride + 1] * 3 + tempImage[n + 1] * 10 + tempImage[n + stride + 1] * 3 - tempImage[n - stride - 1] * 3 - tempImage[n - 1] * 10 - tempImage[n + stride - 1] * 3;
                    gy = tempImage[n + stride - 1] * 3 + tempImage[n + stride] * 10 + tempImage[n + stride + 1] * 3 - tempImage[n - stride - 1] * 3 - tempImage[n - stride] * 10 - tempImage[n - stride + 1] * 3;
                    magnitude[n] = Math.Abs(gx) + Math.Abs(gy);
                    hor_mag = ATan2(gy, gx);
                    hor_mag = -hor_mag;
                    _gradients[n] = hor_mag;
                    if (gx != 0)
                    {
                        int tangent = (gy << shift_width) / gx;
                        if (tangent > 0)
                        {
                            if (tangent < tangent22)
                                hor_mag = 0;
                            else if (tangent < tangent67)
                                hor_mag = 1;
                            else
                                hor_mag = 2;
                        }
                        else
                        {
                            if (-tangent > tangent67)
                                hor_mag = 2;
                            else if (-tangent > tangent22)
                                hor_mag = 3;
                            else
                                hor_mag = 0;
                        }
                    }
                    else
                    {
                        hor_mag = 2;
                    }
                    direction[n] = (byte)hor_mag;
                }
            }

            int tempGradient1 = 0, tempGradient2 = 0;
            if (eDirection == EDGE_DIRECTION.EDGE_DIRECTION_CURVE)
            {
                for (i = top + 3; i < bottom - 3; i++)
                {
                    k = i * stride;
                    for (j = left + 3; j < right - 3; j++)
                    {
                        n = k + j;
                        hor_mag = direction[n];
                        ver_mag = (int)((magnitude[n]) * 255 / maxMagnitude);
                        if (ver_mag > 255) ver_mag = 255;
                        if (ver_mag > minThreshold)
                        {
                            switch (hor_mag)
                            {
                                case 0:
                                    tempGradient1 = (int)((magnitude[n - 1]) * 255 / maxMagnitude);
                                    tempGradient2 = (int)((magnitude[n + 1]) * 255 / maxMagnitude);
                                    break;
                                case 1:
                                    tempGradient1 = (int)((magnitude[n + stride + 1]) * 255 / maxMagnitude);
                                    tempGradient2 = (int)((magnitude[n - stride - 1]) * 255 / maxMagnitude);
                                    break;
                                case 2:
                                    tempGradient1 = (int)((magnitude[n + stride]) * 255 / maxMagnitude);
                                    tempGradient2 = (int)((magnitude[n - stride]) * 255 / maxMagnitude);
                                    break;
                                case 3:
                                    tempGradient1 = (int)((magnitude[n + stride - 1]) * 255 / maxMagnitude);
                                    tempGradient2 = (int)((magnitude[n - stride + 1]) * 255 / maxMagnitude);
                                    break;
                            }
                            // Squared distance in pixels, compared with maxDistance squared to
                            // avoid a square root. A centre at column 15, row 40 and a pixel at
                            // column 18, row 44 give 9 + 16 = 25, which is accepted when
                            // maxDistance is 5 or more.
                            distance = (centerY - i) * (centerY - i) + (centerX - j) * (centerX - j);

                            if (ver_mag > tempGradient1 && ver_mag > tempGradient2 && (ver_mag > maxThreshold)
                                && (distance <= maxDistance * maxDistance))
                            {
                                dstImage[n] = (byte)255;
                                int index_temp = (int)_gradients[n];
                                if (index_temp < 0)
                                {
                                    index_temp = index_temp + 360;
                                }
                                _gradientHisto[index_temp] += 1;
                                _histo[ver_mag] += 1;
                                _listMagnitude.Add(ver_mag);
                                _listptEdge.Add(new Point(j, i));
                                _listGradient.Add(_gradients[n]);
                                _listDirection.Add((int)direction[n]);
                                double gx1 = (tempImage[n + 1] - tempImage[n - 1]) / 2.0;
                                double gy1 = (tempImage[n + stride] - tempImage[n - stride]) / 2.0;
                                double gxx = tempImage[n + 1] + tempImage[n - 1] - tempImage[n] - tempImage[n];
                                double gyy = tempImage[n + stride] + tempImage[n - stride] - tempImage[n] - tempImage[n];
                                double gxy = (tempImage[n - stride - 1] + tempImage[n + stride + 1] - tempImage[n - stride + 1] - tempImage[n + stride - 1]) / 4.0;
                                double K = -(gxx * gy1 * gy1 + gyy * gx1 * gx1 - 2 * gxy * gx1 * gy1) / Math.Pow(gx1 * gx1 + gy1 * gy1, 1.5);
                                _listCurvature.Add(Math.Abs(K));
                            }
                        }
                    }
                }
            }
            else
            {
                int tempDirection1 = 0, tempDirection2 = 0;
                // maxDistance plays no part in this branch; as in the rectangle overload, the ght
                // rectangle alone decides which marked pixels enter the lists.
                for (i = top + 2; i < bottom - 3; i++)
                {
                    k = i * stride;
                    for (j = left + 2; j < right - 3; j++)
                    {
                        n = k + j;
                        hor_mag = direction[n];
                        ver_mag = (int)((magnitude[n]) * 255 / maxMagnitude);
                        if (ver_mag > minThreshold)
                        {
                            switch (hor_mag)
                            {
                                case 0:
                                    tempGradient1 = (int)((magnitude[n - 1]) * 255 / maxMagnitude);
                                    tempGradient2 = (int)((magnitude[n + 1]) * 255 / maxMagnitude);
                                    tempDirection1 = direction[n - stride];
                                    tempDirection2 = direction[n + stride];
                                    break;
                                case 1:
                                    tempGradient1 = (int)((magnitude[n + stride + 1]) * 255 / maxMagnitude);
                                    tempGradient2 = (int)((magnitude[n - stride - 1]) * 255 / maxMagnitude);
                                    tempDirection1 = direction[n - stride + 1];
                                    tempDirection2 = direction[n + stride - 1];
                                    break;
                                case 2:
                                    tempGradient1 = (int)((magnitude[n + stride]) * 255 / maxMagnitude);
                                    tempGradient2 = (int)((magnitude[n - stride]) * 255 / maxMagnitude);
                                    tempDirection1 = direction[n + 1];
                                    tempDirection2 = direction[n - 1];
                                    break;
                                case 3:
                                    tempGradient1 = (int)((magnitude[n + stride - 1]) * 255 / maxMagnitude);
                                    tempGradient2 = (int)((magnitude[n - stride + 1]) * 255 / maxMagnitude);
                                    tempDirection1 = direction[n + stride + 1];
                                    tempDirection2 = direction[n - stride - 1];
                                    break;
                            }
                            if (ver_mag > tempGradient1 && ver_mag > tempGradient2 && hor_mag == tempDirection1 && hor_mag == tempDirection2 && (ver_mag > maxThreshold))
                            {
                                dstImage[n] = 255;
                                int index_temp = (int)_gradients[n];
                                if (index_temp < 0)
                                {
                                    index_temp = index_temp + 360;
                                }
                                _gradientHisto[index_temp] += 1;

                                if ((j > ghtleft) && (j < ghtright) && (i > ghttop) && (i < ghtbottom))
                                {
                                    _listptEdge.Add(new Point(j, i));
                                    _listGradient.Add(_gradients[n]);
                                    _listDirection.Add((int)direction[n]);
                                }
                            }
                        }
                    }
                }
            }
            #endregion
            direction = null;
            tempImage = null;
            return dstImage;
        }
        /// <summary>
        /// Variant of the rectangle overloads in which four corner points replace the ght bounds: a
        /// pixel is marked and recorded only if PointInPolygon.wn_PnPoly(j, i, pi) also returns
        /// true. Both branches fill Histogram, EdgeMagnitude, Edge, EdgeGradient and EdgeDirection
        /// for every accepted pixel. This overload computes no curvature and does not rebuild GX or
        /// GY, and it returns null when maxMagnitude is not positive.
        /// </summary>
        public byte[] ProcessGHT(byte[] srcImage, int width, int height, int stride, int left, int top, int right, int bottom,
            Point[] rotateROI, bool bIsBlur, int minThreshold, int maxThreshold, EDGE_DIRECTION eDirection, int maxMagnitude)
        {
            _histo = new int[256];
            _gradientHisto = new int[360];
            _listptEdge.Clear();
            _listGradient.Clear();
            _listDirection.Clear();
            _listMagnitude.Clear();
            _listCurvature.Clear();
            int gx, gy; int i, j;
            byte[] dstImage = new byte[srcImage.Length];
            byte[] direction = new byte[stride * height];
            byte[] tempImage = new byte[stride * height];
            int[] magnitude = new int[stride * height];
            _gradients = new double[stride * height];

            int shift_width = 10;/* use (10) for Fixed Point : 6.4*/
            int tangent22 = 424;/*use (424) for Fixed Point tangent22 = 424/(2^10) = 0.414*/
            int tangent67 = 2472;/*use (2472) for Fixed Point tangent67 = 2472/(2^10) = 2.414*/
            #region 操作的逻辑
            if (maxMagnitude <= 0)
                return null;
            int k, m, n;
            // Copies the first four corners of rotateROI and repeats the first one at the end,
            // closing the polygon. rotateROI must hold at least four points, and any points beyond
            // the fourth are ignored.
            Point[] pi = new Point[5];
            for (m = 0; m < 4; m++)
            {
                pi[m] = new Point(rotateROI[m].X, rotateROI[m].Y);
            }
            pi[4] = new Point(rotateROI[0].X, rotateROI[0].Y);
            if (bIsBlur)
            {
                Buffer.BlockCopy(srcImage, 0, tempImage, 0, srcImage.Length);
                for (i = top + 1; i < bottom - 1; i++)
                {
                    k = i * stride;
                    for (j = left + 1; j < right - 1; j++)
                    {
                        int sum = 0;
                        n = k + j;
                        sum = srcImage[n - stride - 1] + srcImage[n - stride] + srcImage[n - stride + 1] +
                            srcImage[n - 1] + srcImage[n] + srcImage[n + 1] + srcImage[n + stride - 1]
                            + srcImage[n + stride] + srcImage[n + stride + 1];
                        sum /= 9;
                        tempImage[n] = sum > 255 ? (byte)255 : (byte)sum;
                    }
                }
            }
            else
            {
                Buffer.BlockCopy(srcImage, 0, tempImage, 0, srcImage.Length);
            }

            // val first holds the negated ATan2 angle and later the normalised magnitude, while m
            // holds the direction code; both are reused scratch variables.
            int val = 0;
            for (i = top + 2; i < bottom - 2; i++)
            {
                k = i * stride;
                for (j = left + 2; j < right - 2; j++)
                {
                    n = k + j;
                    gx = tempImage[n - stride + 1] * 3 + tempImage[n + 1] * 10 + tempImage[n + stride + 1] * 3 - tempImage[n - stride - 1] * 3 - tempImage[n - 1] * 10 - tempImage[n + stride - 1] * 3;
                    gy = tempImage[n + stride - 1] * 3 + tempImage[n + stride] * 10 + tempImage[n + stride + 1] * 3 - tempImage[n - stride - 1] * 3 - tempImage[n - stride] * 10 - tempImage[n - stride + 1] * 3;
                    magnitude[n] = Math.Abs(gx) + Math.Abs(gy);
                    val = ATan2(gy, gx);
                    val = -val;
                    _gradients[n] = val;
                    if (gx != 0)
                    {
                        int tangent = (gy << shift_width) / gx;
                        if (tangent > 0)
                        {
                            if (tangent < tangent22)
                                m = 0;
                            else if (tangent < tangent67)
                                m = 1;
                            else
                                m = 2;
                        }
                        else
                        {
                            if (-tangent > tangent67)
                                m = 2;
                            else if (-tangent > tangent22)
                                m = 3;
                            else
                                m = 0;
                        }
                    }
                    else
                    {
                        m = 2;
                    }
                    direction[n] = (byte)m;
                }
            }

            int tempGradient1 = 0, tempGradient2 = 0;
            if (eDirection == EDGE_DIRECTION.EDGE_DIRECTION_CURVE)
            {
                for (i = top + 3; i < bottom - 3; i++)
                {
                    k = i * stride;
                    for (j = left + 3; j < right - 3; j++)
                    {
                        n = k + j;
                        m = direction[n];
                        val = (int)((magnitude[n]) * 255 / maxMagnitude);
                        if (val > 255) val = 255;
                        if (val > minThreshold)
                        {
                            switch (m)
                            {
                                case 0:
                                    tempGradient1 = (int)((magnitude[n - 1]) * 255 / maxMagnitude);
                                    tempGradient2 = (int)((magnitude[n + 1]) * 255 / maxMagnitude);
                                    break;
                                case 1:
                                    tempGradient1 = (int)((magnitude[n + stride + 1]) * 255 / maxMagnitude);
                                    tempGradient2 = (int)((magnitude[n - stride - 1]) * 255 / maxMagnitude);
                                    break;
                                case 2:
                                    tempGradient1 = (int)((magnitude[n + stride]) * 255 / maxMagnitude);
                                    tempGradient2 = (int)((magnitude[n - stride]) * 255 / maxMagnitude);
                                    break;
                                case 3:
                                    tempGradient1 = (int)((magnitude[n + stride - 1]) * 255 / maxMagnitude);
                                    tempGradient2 = (int)((magnitude[n - stride + 1]) * 255 / maxMagnitude);
                                    break;
                            }
                            // The polygon test comes last, so through && it runs only for pixels
                            // that already pass the magnitude and suppression checks.
                            if (val > tempGradient1 && val > tempGradient2 && (val > maxThreshold) && PointInPolygon.wn_PnPoly(j, i, pi))
                            {
                                dstImage[n] = (byte)255;
                                int index_temp = (int)_gradients[n];
                                if (index_temp < 0)
                                {
                                    index_temp = index_temp + 360;
                                }
                                _gradientHisto[index_temp] += 1;

                                _histo[val] += 1;
                                _listMagnitude.Add(val);
                                _listptEdge.Add(new Point(j, i));
                                _listGradient.Add(_gradients[n]);
                                _listDirection.Add((int)direction[n]);
                            }
                        }
                    }
                }
            }
            else
            {
                int tempDirection1 = 0, tempDirection2 = 0;
                for (i = top + 2; i < bottom - 3; i++)
                {
                    k = i * stride;
                    for (j = left + 2; j < right - 3; j++)
                    {
                        n = k + j;
                        m = direction[n];
                        val = (int)((magnitude[n]) * 255 / maxMagnitude);
                        // Clipped to 255 here because val indexes the 256-entry Histogram below.
                        if (val > 255) val = 255;
                        if (val > minThreshold)
                        {
                            switch (m)
                            {
                                case 0:
                                    tempGradient1 = (int)((magnitude[n - 1]) * 255 / maxMagnitude);
                                    tempGradient2 = (int)((magnitude[n + 1]) * 255 / maxMagnitude);
                                    tempDirection1 = direction[n - stride];
                                    tempDirection2 = direction[n + stride];
                                    break;
                                case 1:
                                    tempGradient1 = (int)((magnitude[n + stride + 1]) * 255 / maxMagnitude);
                                    tempGradient2 = (int)((magnitude[n - stride - 1]) * 255 / maxMagnitude);
                                    tempDirection1 = direction[n - stride + 1];
                                    tempDirection2 = direction[n + stride - 1];
                                    break;
                                case 2:
                                    tempGradient1 = (int)((magnitude[n + stride]) * 255 / maxMagnitude);
                                    tempGradient2 = (int)((magnitude[n - stride]) * 255 / maxMagnitude);
                                    tempDirection1 = direction[n + 1];
                                    tempDirection2 = direction[n - 1];
                                    break;
                                case 3:
                                    tempGradient1 = (int)((magnitude[n + stride - 1]) * 255 / maxMagnitude);
                                    tempGradient2 = (int)((magnitude[n - stride + 1]) * 255 / maxMagnitude);
                                    tempDirection1 = direction[n + stride + 1];
                                    tempDirection2 = direction[n - stride - 1];
                                    break;
                            }
                            if (val > tempGradient1 && val > tempGradient2 && m == tempDirection1 && m == tempDirection2 && (val > maxThreshold) && PointInPolygon.wn_PnPoly(j, i, pi))
                            {
                                dstImage[n] = 255;
                                int index_temp = (int)_gradients[n];
                                if (index_temp < 0)
                                {
                                    index_temp = index_temp + 360;
                                }
                                _gradientHisto[index_temp] += 1;
                                _histo[val] += 1;
                                _listMagnitude.Add(val);
                                _listptEdge.Add(new Point(j, i));
                                _listGradient.Add(_gradients[n]);
                                _listDirection.Add((int)direction[n]);
                            }
                        }
                    }
                }
            }
            #endregion
            direction = null;
            tempImage = null;
            return dstImage;
        }
        /// <summary>
        /// Whole-image detection on a Bitmap. It always applies the 5×5 Gaussian, then the same
        /// Sobel gradient, eight-bin suppression and single-pass threshold as the five-argument
        /// byte-array overload, using MinThreshold and MaxThreshold or the fallback. It reads one
        /// byte per pixel and writes 256 palette entries, so the source should be 8 bits per pixel.
        /// It returns a new Bitmap of the same size and format and fills Histogram, but not the
        /// edge lists.
        /// </summary>
        public unsafe Bitmap Process(Bitmap srcImage, EDGE_DIRECTION eEdgeDirection, EDGE_CONTRAST eEdgeContrast)
        {
            _histo = new int[256];
            int gx, gy; int i, j;
            Bitmap dstImage = new Bitmap(srcImage.Width, srcImage.Height, srcImage.PixelFormat);
            // Fills a grey ramp so pixel value k displays as grey k. Entries must hold at least
            // 256 slots, and the palette is assigned back because Palette returns a copy.
            ColorPalette cp = dstImage.Palette;
            for (int k = 0; k < 256; k++)
                cp.Entries[k] = Color.FromArgb(k, k, k);
            dstImage.Palette = cp;
            // Both bitmaps stay locked until the UnlockBits calls at the end, and the pointers p
            // and pDes are valid only within that span.
            BitmapData srcData = srcImage.LockBits(new Rectangle(0, 0, srcImage.Width, srcImage.Height), ImageLockMode.ReadWrite, srcImage.PixelFormat);
            BitmapData dstData = dstImage.LockBits(new Rectangle(0, 0, dstImage.Width, dstImage.Height), ImageLockMode.ReadWrite, dstImage.PixelFormat);
            byte* p, pDes;
            int stride; int nWid, nHei;
            double tangentValue;
            double RAD_DEG = 180 / Math.PI;
            double maxGradient = double.NegativeInfinity;
            p = (byte*)srcData.Scan0.ToPointer(); pDes = (byte*)dstData.Scan0.ToPointer();
            // The source stride also serves the destination, which was created with the same
            // width, height and pixel format.
            stride = srcData.Stride; nWid = srcData.Width; nHei = srcData.Height;

            byte[] direction = new byte[stride * nHei];
            byte[] tempImage = new byte[stride * nHei];
            double[] fGradient = new double[stride * nHei];
            _gradients = new double[stride * nHei];

            double tempGradient1, tempGradient2;
            int min = int.MaxValue;
            int max = int.MinValue;
            // The blur runs unconditionally and writes nothing unless the image is at least 5
            // pixels in each dimension.
            for (i = 2; i < nHei - 2; i++)
            {
                int indexI = i * stride;
                for (j = 2; j < nWid - 2; j++)
                {
                    int index = indexI + j;
                    int nsum = 2 * p[index - stride - stride - 2] + 4 * p[index - stride - stride - 1] + 5 * p[index - stride - stride]
                            + 4 * p[index - stride - stride + 1] + 2 * p[index - stride - stride + 2] +
                            4 * p[index - stride - 2] + 9 * p[index - stride - 1] + 12 * p[index - stride] +
                            9 * p[index - stride + 1] + 4 * p[index - stride + 2] + 5 * p[index - 2] +
                            12 * p[index - 1] + 15 * p[index] + 12 * p[index + 1] +
                            5 * p[index + 2] + 4 * p[index + stride - 2] + 9 * p[index + stride - 1] +
                            12 * p[index + stride] + 9 * p[index + stride + 1] + 4 * p[index + stride + 2] +
                            2 * p[index + stride + stride - 2] + 4 * p[index + stride + stride - 1] + 5 * p[index + stride + stride]
                            + 4 * p[index + stride + stride + 1] + 2 * p[index + stride + stride + 2];
                    nsum /= 159;
                    tempImage[index] = (byte)nsum;
                }
            }

            for (i = 3; i < nHei - 3; i++)
            {
                int indexI = i * stride;
                for (j = 3; j < nWid - 3; j++)
                {
                    int index = indexI + j;
                    //sobel算子。
                    gx = tempImage[index - stride + 1] + tempImage[index + stride + 1] - tempImage[index - stride - 1] - tempImage[index + stride - 1] + (tempImage[index + 1] - tempImage[index - 1]) + (tempImage[index + 1] - tempImage[index - 1]);
                    gy = tempImage[index - stride - 1] + tempImage[index - stride + 1] - tempImage[index + stride - 1] - tempImage[index + stride + 1] + (tempImage[index - stride] - tempImage[index + stride]) + (tempImage[index - stride] - tempImage[index + stride]);
                    fGradient[index] = Math.Sqrt(gx * gx + gy * gy);
                    if (fGradient[index] > maxGradient)
                    {
                        maxGradient = fGradient[index];
                    }
                    // Radians from Math.Atan2 are stored per pixel in Gradient; this overload
                    // copies them to no list.
                    _gradients[index] = Math.Atan2(gy, gx);

                    if (gx == 0)
                    {
                        tangentValue = (gy == 0) ? 0 : 90;
                    }
                    else
                    {
                        double tangent = (double)gy / (double)gx;
                        if (tangent < 0)
                        {
                            tangentValue = 180.0 - Math.Atan(-tangent) * RAD_DEG;
                        }
                        else
                        {
                            tangentValue = Math.Atan(tangent) * RAD_DEG;
                        }
                        if (tangentValue < 11.25)
                            tangentValue = 0;
                        else if (tangentValue < 33.75)
                            tangentValue = 22;
                        else if (tangentValue < 56.25)
                            tangentValue = 45;
                        else if (tangentValue < 78.75)
                            tangentValue = 67;
                        else if (tangentValue < 101.25)
                            tangentValue = 90;
                        else if (tangentValue < 123.75)
                            tangentValue = 112;
                        else if (tangentValue < 146.25)
                            tangentValue = 135;
                        else if (tangentValue < 168.75)
                            tangentValue = 157;
                        else
                            tangentValue = 0;
                    }
                    direction[index] = (byte)tangentValue;
                }
            }

            for (i = 3; i < nHei - 3; i++)
            {
                int indexI = i * stride;
                for (j = 3; j < nWid - 3; j++)
                {
                    int index = indexI + j;
                    tempGradient1 = 255.0;
                    tempGradient2 = 255.0;
                    switch (direction[index])
                    {
                        case 0:
                            tempGradient1 = fGradient[index - 1];
                            tempGradient2 = fGradient[index + 1];
                            break;
                        case 22:
                            tempGradient1 = (fGradient[index - 1] + fGradient[index + stride - 1]) / 2.0;
                            tempGradient2 = (fGradient[index + 1] + fGradient[index - stride + 1]) / 2.0;
                            break;
                        case 45:
                            tempGradient1 = fGradient[index + stride - 1];
                            tempGradient2 = fGradient[index - stride + 1];
                            break;
                        case 67:
                            tempGradient1 = (fGradient[index + stride - 1] + fGradient[index + stride]) / 2.0;
                            tempGradient2 = (fGradient[index - stride + 1] + fGradient[index - stride]) / 2.0;
                            break;
                        case 90:
                            tempGradient1 = fGradient[index + stride];
                            tempGradient2 = fGradient[index - stride];
                            break;
                        case 112:
                            tempGradient1 = (fGradient[index - stride] + fGradient[index - stride - 1]) / 2.0;
                            tempGradient2 = (fGradient[index + stride] + fGradient[index + stride + 1]) / 2.0;
                            break;
                        case 135:
                            tempGradient1 = fGradient[index - stride - 1];
                            tempGradient2 = fGradient[index + stride + 1];
                            break;
                        case 157:
                            tempGradient1 = (fGradient[index - stride - 1] + fGradient[index - 1]) / 2.0;
                            tempGradient2 = (fGradient[index + stride + 1] + fGradient[index + 1]) / 2.0;
                            break;
                    }
                    // Kept pixels get their magnitude, clamped to 255, written straight into the
                    // destination bitmap, and suppressed pixels get 0. This method does not write
                    // the outer three rows and columns.
                    if (fGradient[index] < tempGradient1 || fGradient[index] < tempGradient2)
                    {
                        pDes[index] = 0;
                    }
                    else
                    {
                        if (fGradient[index] > 255)
                        {
                            pDes[index] = 255;
                        }
                        else
                        {
                            pDes[index] = (byte)fGradient[index];
                        }
                        if (pDes[index] > max)
                        {
                            max = pDes[index];
                        }
                        if (pDes[index] < min)
                        {
                            min = pDes[index];
                        }
                    }
                }
            }

            // the caller's thresholds; a caller that set none (upper 0) gets 10 and 20
            int minThreshold = (_maxThreshold == 0) ? 10 : _minThreshold;
            int maxThreshold = (_maxThreshold == 0) ? 20 : _maxThreshold;
            for (i = 3; i < nHei - 3; i++)
            {
                int indexI = i * stride;
                for (j = 3; j < nWid - 3; j++)
                {
                    int index = indexI + j;
                    // Same in-place threshold rule as the five-argument overload, applied to the
                    // locked destination pixels.
                    if (pDes[index] < maxThreshold)
                    {
                        if (pDes[index] < minThreshold)
                        {
                            pDes[index] = 0;
                        }
                        else if (((pDes[index - stride - 1] < maxThreshold) && (pDes[index - stride] < maxThreshold)
                               && (pDes[index - stride + 1] < maxThreshold) && (pDes[index - 1] < maxThreshold)
                               && (pDes[index + 1] < maxThreshold)
                               && (pDes[index + stride - 1] < maxThreshold) && (pDes[index + stride] < maxThreshold)
                               && (pDes[index + stride + 1] < maxThreshold)))
                        {
                            pDes[index] = 0;
                        }
                        else
                        {
                            // Kept pixels only add to Histogram, indexed by their final value.
                            _histo[pDes[index]] += 1;
                        }
                    }
                    else
                    {
                        _histo[pDes[index]] += 1;
                    }
                }
            }

            // Releases both locks so the bitmaps can be used again; the source is unlocked as well
            // because it was locked above.
            srcImage.UnlockBits(srcData);
            dstImage.UnlockBits(dstData);

            direction = null;
            tempImage = null;
            return dstImage;
        }

        /// <summary>
        /// Pointer version for caller-owned buffers: smoothing through Convolution, Sobel gradient
        /// with four direction bins, suppression, and an in-place threshold on pDes. pSrc and pDes
        /// must each address at least stride × height bytes for the whole call. It sets Gradient
        /// but fills no histogram or list.
        /// </summary>
        public unsafe void Process(byte* pSrc, byte* pDes, int width, int height, int stride)
        {
            int gx, gy;
            double tangentValue;
            double RAD_DEG = 180 / Math.PI;
            double maxGradient = double.NegativeInfinity;
            byte[] direction = new byte[stride * height];

            byte[] tempImage = new byte[stride * height];
            double[] fGradient = new double[stride * height];
            _gradients = new double[stride * height];

            double tempGradient1, tempGradient2;

            // tempImage is pinned only while conv.Process runs; the gradient pass below reads it
            // afterwards as an ordinary managed array.
            Convolution conv = new Convolution(new double[] { 1, 1, 1, 1, 1, 1, 1, 1, 1 }, 9);
            fixed (byte* pTemp = tempImage)
            {
                conv.Process(pSrc, pTemp, width, height, stride);
            }

            // Starts one pixel in to read the 3×3 neighbourhood; gy is again the upper row minus
            // the lower row.
            for (int rows = 1; rows < height - 1; rows++)
            {
                for (int cols = 1; cols < width - 1; cols++)
                {
                    int index = rows * stride + cols;
                    gx = tempImage[index - stride + 1] + tempImage[index + stride + 1] - tempImage[index - stride - 1] - tempImage[index + stride - 1] + 2 * (tempImage[index + 1] - tempImage[index - 1]);
                    gy = tempImage[index - stride - 1] + tempImage[index - stride + 1] - tempImage[index + stride - 1] - tempImage[index + stride + 1] + 2 * (tempImage[index - stride] - tempImage[index + stride]);
                    fGradient[index] = Math.Sqrt((double)(gx * gx + gy * gy));
                    if (fGradient[index] > maxGradient)
                    {
                        maxGradient = fGradient[index];
                    }
                    _gradients[index] = Math.Atan2(gy, gx);

                    if (gx == 0)
                    {
                        tangentValue = (gy == 0) ? 0 : 90;
                    }
                    else
                    {
                        double tangent = (double)gy / (double)gx;
                        if (tangent < 0)
                        {
                            tangentValue = 180.0 - Math.Atan(-tangent) * RAD_DEG;
                        }
                        else
                        {
                            tangentValue = Math.Atan(tangent) * RAD_DEG;
                        }
                        // Four bins 45 degrees wide, centred on 0, 45, 90 and 135; 170 wraps to 0,
                        // as in the eight-bin version.
                        if (tangentValue < 22.5)
                            tangentValue = 0;
                        else if (tangentValue < 67.5)
                            tangentValue = 45;
                        else if (tangentValue < 112.5)
                            tangentValue = 90;
                        else if (tangentValue < 157.5)
                            tangentValue = 135;
                        else
                            tangentValue = 0;
                    }
                    direction[index] = (byte)tangentValue;
                }
            }
            // Suppression skips one more pixel than the gradient pass, so every neighbour it reads
            // was computed.
            for (int rows = 2; rows < height - 2; rows++)
            {
                for (int cols = 2; cols < width - 2; cols++)
                {
                    int index = rows * stride + cols;
                    // These starting values of 0 are always overwritten, because only the four
                    // listed bins occur in this band.
                    tempGradient1 = 0.0;
                    tempGradient2 = 0.0;
                    switch (direction[index])
                    {
                        case 0:
                            tempGradient1 = fGradient[index - 1];
                            tempGradient2 = fGradient[index + 1];
                            break;
                        case 45:
                            tempGradient1 = fGradient[index + stride - 1];
                            tempGradient2 = fGradient[index - stride + 1];
                            break;
                        case 90:
                            tempGradient1 = fGradient[index + stride];
                            tempGradient2 = fGradient[index - stride];
                            break;
                        case 135:
                            tempGradient1 = fGradient[index + stride + 1];
                            tempGradient2 = fGradient[index - stride - 1];
                            break;
                    }
                    // Ties keep the pixel, and values above 255 are clamped before the byte cast.
                    if (fGradient[index] < tempGradient1 || fGradient[index] < tempGradient2)
                    {
                        pDes[index] = 0;
                    }
                    else if (fGradient[index] > 255)
                    {
                        pDes[index] = 255;
                    }
                    else
                    {
                        pDes[index] = (byte)fGradient[index];
                    }
                }
            }

            // the caller's thresholds; a caller that set none (upper 0) gets 10 and 20
            int minThreshold = (_maxThreshold == 0) ? 10 : _minThreshold;
            int maxThreshold = (_maxThreshold == 0) ? 20 : _maxThreshold;
            // This loop covers rows and columns 1..size−2, one ring wider than suppression wrote,
            // so that ring is thresholded from whatever pDes held on entry. The pass works in
            // place in scan order and records nothing.
            for (int rows = 1; rows < height - 1; rows++)
            {
                for (int cols = 1; cols < width - 1; cols++)
                {
                    int index = rows * stride + cols;
                    if (pDes[index] < maxThreshold)
                    {
                        if (pDes[index] < minThreshold)
                        {
                            pDes[index] = 0;
                        }
                        else if (((pDes[index - stride - 1] < maxThreshold) && (pDes[index - stride] < maxThreshold)
                                && (pDes[index - stride + 1] < maxThreshold) && (pDes[index - 1] < maxThreshold)
                                && (pDes[index + 1] < maxThreshold)
                                && (pDes[index + stride - 1] < maxThreshold) && (pDes[index + stride] < maxThreshold)
                                && (pDes[index + stride + 1] < maxThreshold)))
                        {
                            pDes[index] = 0;
                        }
                    }
                }
            }
            direction = null;
            tempImage = null;
        }
    }
}
