/*
 * Detects edges in 8-bit grayscale images in four steps: optional 5x5 Gaussian smoothing, Sobel
 * gradients, non-maximum suppression along a quantized gradient direction, and a single hysteresis
 * pass against a low and a high threshold. Four Process overloads run these steps on a managed
 * byte array, on a rectangle inside one, on a locked Bitmap and on raw pointers, and each indexes
 * pixels as y * stride + x with one byte per pixel. Thresholds are stored on the instance and
 * should be set before Process is called. Each call replaces the gradient-angle array. The
 * byte-array and Bitmap overloads also rebuild the histogram, and the two byte-array overloads
 * rebuild the edge point and angle lists, which stay readable through the properties until the
 * next call.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using ImageLib.EnumType;

namespace ImageLib.Algorithm
{
    /// <summary>
    /// An instance keeps only the results of its most recent Process call, because each call
    /// reallocates or clears the shared result fields.
    /// </summary>
    public class EdgeCanny
    {
        /// <summary>
        /// Low hysteresis threshold, compared against suppressed magnitudes that are already
        /// clamped to 0-255.
        /// </summary>
        private int _minThreshold;
        /// <summary>
        /// High hysteresis threshold; 0 means unset, and each Process overload then uses its own
        /// built-in pair of thresholds instead.
        /// </summary>
        private int _maxThreshold;
        private int _width;
        private int _height;
        private int _stride;

        private int[] _histo; // 直方图
        private double[] _gradients; // 梯度方向
        private double _sigma; // 高斯模板方差

        /// <summary>
        /// The two byte-array overloads fill this with the (x, y) of each pixel kept by hysteresis,
        /// in row-major scan order; the Bitmap and pointer overloads leave it as it was.
        /// </summary>
        private List<Point> _listptEdge = new List<Point>(); // 边缘列表
        /// <summary>
        /// Parallel to _listptEdge: entry i holds the atan2 angle in radians of point i, and the
        /// two lists are cleared and appended together, so their lengths match.
        /// </summary>
        private List<double> _listGradient = new List<double>();

        #region Property
        public int MinThreshold {
            get { return _minThreshold; }
            set { _minThreshold = value; }
        }
        public int MaxThreshold {
            get { return _maxThreshold; }
            set { _maxThreshold = value; }
        }
        /// <summary>
        /// Returns the array itself, indexed by y * stride + x; a caller holding it keeps the old
        /// data, because every Process call assigns a new array here.
        /// </summary>
        public double[] Gradient {
            get {
                return _gradients;
            }
        }
        /// <summary>
        /// The live angle list; read it index for index with Edge.
        /// </summary>
        public List<double> EdgeGradient {
            get {
                return _listGradient;
            }
        }
        /// <summary>
        /// Per grey level 0-255, counts the output pixels kept by hysteresis; null until a
        /// byte-array or Bitmap Process call has run.
        /// </summary>
        public int[] Histogram {
            get { return _histo; }
        }
        public double Sigma {
            get { return _sigma; }
            set { _sigma = value; }
        }
        public int Width {
            get {
                return _width;
            }
            set {
                _width = value;
            }
        }
        public int Height {
            get {
                return _height;
            }
            set {
                _height = value;
            }
        }
        public int Stride {
            get {
                return _stride;
            }
            set {
                _stride = value;
            }
        }
        /// <summary>
        /// Returns the live list instance, which the next byte-array Process call clears and
        /// refills.
        /// </summary>
        public System.Collections.Generic.List<Point> Edge {
            get { return _listptEdge; }
        }
        #endregion

        /// <summary>
        /// Leaves both thresholds at 0, so Process falls back to its built-in pair until
        /// MaxThreshold is set.
        /// </summary>
        public EdgeCanny()
        {
            _listptEdge.Clear();
            _listGradient.Clear();
        }

        /// <summary>
        /// A maxThreshold of 0 still selects the built-in pair inside Process, whatever
        /// minThreshold is.
        /// </summary>
        public EdgeCanny(int minThreshold, int maxThreshold)
        {
            _listptEdge.Clear();
            _listGradient.Clear();
            _minThreshold = minThreshold;
            _maxThreshold = maxThreshold;
        }

        /// <summary>
        /// Sigma is only stored and exposed through the Sigma property; the smoothing kernel in
        /// Process has fixed weights.
        /// </summary>
        public EdgeCanny(int minThreshold, int maxThreshold, double sigma)
        {
            _listptEdge.Clear();
            _listGradient.Clear();
            _minThreshold = minThreshold;
            _maxThreshold = maxThreshold;
            _sigma = sigma;
        }

        /// <summary>
        /// Runs every step over the whole buffer and returns a new array of the same length holding
        /// edge strengths 0-255. srcImage is expected to be stride * height bytes. Pixels within
        /// three of any border, and row padding past width, are never written and stay 0.
        /// </summary>
        public byte[] Process(byte[] srcImage, int width, int height, int stride, bool bIsBlur)
        {
            // Reset on each call so that the histogram and both lists describe only this image.
            _histo = new int[256];
            _listptEdge.Clear();
            _listGradient.Clear();

            int xStep;
            int yStep;
            int x, y;
            byte[] pDes = new byte[srcImage.Length];

            double angleDegree;
            double radianMax2Degree = 180 / Math.PI;

            double gradientPeak = double.NegativeInfinity;
            // The working buffers share the source layout, so every step can use the same index, y
            // * stride + x.
            byte[] gaussianImage = new byte[stride * height];
            byte[] orientationValue = new byte[stride * height]; // 记录方向取值
            double[] pGradient = new double[stride * height];
            _gradients = new double[stride * height];
            int gradientMin = int.MaxValue;
            int gradientMax = int.MinValue;

            //高斯滤窗处理
            if (bIsBlur)
            {
                // The 5x5 window needs two pixels of margin, so the outer two rows and columns of
                // gaussianImage stay 0. The gradient loop starts at 3 so that its 3x3 window never
                // reaches them.
                for (y = 2; y < height - 2; y++) {
                    for (x = 2; x < width - 2; x++) {
                        int index = y * stride + x;
                        // The kernel weights sum to 159 (row sums 17, 38, 49, 38, 17), so dividing
                        // by 159 keeps the result within 0-255. Integer division truncates: a flat
                        // patch of 100 gives 15900 / 159 = 100.
                        var color = (2 * srcImage[index - stride - stride - 2] + 4 * srcImage[index - stride - stride - 1] + 5 * srcImage[index - stride - stride] + 4 * srcImage[index - stride - stride + 1] + 2 * srcImage[index - stride - stride + 2]
                            + 4 * srcImage[index - stride - 2] + 9 * srcImage[index - stride - 1] + 12 * srcImage[index - stride] + 9 * srcImage[index - stride + 1] + 4 * srcImage[index - stride + 2]
                            + 5 * srcImage[index - 2] + 12 * srcImage[index - 1] + 15 * srcImage[index] + 12 * srcImage[index + 1] + 5 * srcImage[index + 2]
                            + 4 * srcImage[index + stride - 2] + 9 * srcImage[index + stride - 1] + 12 * srcImage[index + stride] + 9 * srcImage[index + stride + 1] + 4 * srcImage[index + stride + 2]
                            + 2 * srcImage[index + stride + stride - 2] + 4 * srcImage[index + stride + stride - 1] + 5 * srcImage[index + stride + stride] + 4 * srcImage[index + stride + stride + 1] + 2 * srcImage[index + stride + stride + 2]) / 159;

                        gaussianImage[index] = (byte)color;
                    }
                }
            }
            else
            {
                // Without smoothing, the Sobel step reads the source pixels unchanged.
                Buffer.BlockCopy(srcImage, 0, gaussianImage, 0, srcImage.Length);
            }


            //求出每一个点点梯度及梯度方向
            for (y = 3; y < height - 3; y++) {
                // Sobel: xStep is the right column minus the left column and yStep is the top row
                // minus the bottom row, each weighted 1, 2, 1, so both lie in -1020..1020. A step
                // from 0 on the left to 100 on the right gives xStep = 400 and yStep = 0.
                for (x = 3; x < width - 3; x++) {
                    int index = y * stride + x;

                    //使用Sobel梯度计算
                    xStep = gaussianImage[index - stride + 1] + gaussianImage[index + stride + 1] - gaussianImage[index - stride - 1] - gaussianImage[index + stride - 1] + 2 * (gaussianImage[index + 1] - gaussianImage[index - 1]);
                    yStep = gaussianImage[index - stride - 1] + gaussianImage[index - stride + 1] - gaussianImage[index + stride - 1] - gaussianImage[index + stride + 1] + 2 * (gaussianImage[index - stride] - gaussianImage[index + stride]);

                    // Euclidean magnitude, up to about 1442; it is clamped to 255 only when
                    // written to the output.
                    pGradient[index] = Math.Sqrt(xStep * xStep + yStep * yStep);

                    if (pGradient[index] > gradientPeak)
                    {
                        gradientPeak = pGradient[index];
                    }


                    // Signed angle in radians, in -pi..pi, stored for EdgeGradient. Because yStep
                    // counts upward, the angle points toward the brighter side, with y measured
                    // up.
                    _gradients[index] = Math.Atan2((double)yStep, (double)xStep);
                    //求该点坐标的梯度分量的角度
                    if (xStep == 0) {
                        // No horizontal change: a vertical gradient gets 90, and a zero gradient
                        // gets 0, so flat pixels still land in a valid bin.
                        angleDegree = ((yStep == 0) ? 0 : 90);
                    } else {
                        double y_x = (double)yStep / xStep;
                        // Folds the direction into 0-180 degrees, because opposite gradients
                        // compare the same pair of neighbours. For example, xStep 10 and yStep -10
                        // give y_x = -1, so the angle is 180 - 45 = 135.
                        if (y_x < 0f) {
                            angleDegree = 180 - Math.Atan(-y_x) * radianMax2Degree;
                        } else {
                            angleDegree = Math.Atan(y_x) * radianMax2Degree;
                        }

                        //"24边形"方向六
                        if (angleDegree < 11.25) {
                            angleDegree = 0;
                        } else {
                            // Eight bins of 22.5 degrees, centred on 0, 22, 45, 67, 90, 112, 135
                            // and 157. These whole-number labels must match the switch cases below
                            // exactly. Angles of 168.75 and above wrap to the 0 bin.
                            if (angleDegree < 33.75) {
                                angleDegree = 22;
                            } else if (angleDegree < 56.25) {
                                angleDegree = 45;
                            } else if (angleDegree < 78.75) {
                                angleDegree = 67;
                            } else if (angleDegree < 101.25) {
                                angleDegree = 90;
                            } else if (angleDegree < 123.75) {
                                angleDegree = 112;
                            } else if (angleDegree < 146.25) {
                                angleDegree = 135;
                            } else if (angleDegree < 168.75) {
                                angleDegree = 157;
                            } else {
                                angleDegree = 0;
                            }
                        }

                    }

                    // The byte cast is exact, because every branch leaves one of the whole-number
                    // labels.
                    orientationValue[index] = (byte)angleDegree;
                }
            }


            //求出梯度图像
            for (y = 3; y < height - 3; y++) {
                // Non-maximum suppression: each pixel is compared with its two neighbours across
                // the edge, along its quantized gradient direction.
                for (x = 3; x < width - 3; x++) {
                    int index = y * stride + x;
                    // The 255 defaults never apply to pixels in this range, because the loop above
                    // gave each of them one of the eight labels.
                    double g1 = 255;
                    double g2 = 255;
                    switch (orientationValue[index]) {
                        case 0:
                            g1 = pGradient[index - 1];
                            g2 = pGradient[index + 1];
                            break;
                        // No pixel lies exactly on an intermediate direction, so each side
                        // averages its two nearest neighbours. For the 22 bin, one side is the
                        // left and lower-left pair and the other is the right and upper-right
                        // pair.
                        case 22:
                            g1 = (pGradient[index - 1] + pGradient[index + stride - 1]) / 2;
                            g2 = (pGradient[index + 1] + pGradient[index - stride + 1]) / 2;
                            break;
                        case 45:
                            g1 = pGradient[index + stride - 1];
                            g2 = pGradient[index - stride + 1];
                            break;
                        case 67:
                            g1 = (pGradient[index + stride - 1] + pGradient[index + stride]) / 2;
                            g2 = (pGradient[index - stride + 1] + pGradient[index - stride]) / 2;
                            break;
                        case 90:
                            g1 = pGradient[index + stride];
                            g2 = pGradient[index - stride];
                            break;
                        case 112:
                            g1 = (pGradient[index - stride] + pGradient[index - stride - 1]) / 2;
                            g2 = (pGradient[index + stride] + pGradient[index + stride + 1]) / 2;
                            break;
                        case 135:
                            g1 = pGradient[index - stride - 1];
                            g2 = pGradient[index + stride + 1];
                            break;
                        case 157:
                            g1 = (pGradient[index - stride - 1] + pGradient[index - 1]) / 2;
                            g2 = (pGradient[index + stride + 1] + pGradient[index + 1]) / 2;
                            break;
                    }

                    // Ties survive: a pixel equal to a neighbour is kept, so a ridge two pixels
                    // wide with equal values keeps both pixels.
                    if (pGradient[index] < g1 || pGradient[index] < g2) { // 在梯度方向上不取极大值
                        pDes[index] = 0;
                    } else {
                        if (pGradient[index] > 255) {
                            pDes[index] = 255;
                        } else {
                            // The cast truncates, so 100.7 becomes 100.
                            pDes[index] = (byte)pGradient[index];
                        }

                        if (pDes[index] > gradientMax) {
                            gradientMax = pDes[index];
                        }
                        if (pDes[index] < gradientMin) {
                            gradientMin = pDes[index];
                        }
                    }
                }
            }

            // the caller's thresholds; a caller that set none (upper 0) gets 10 and 20
            int minThreshold = (_maxThreshold == 0) ? 10 : _minThreshold;
            // If only the upper threshold is set, the lower one keeps its stored value, which is 0
            // unless set. No pixel falls below 0, so every pixel under the upper threshold goes on
            // to the neighbour test.
            int maxThreshold = (_maxThreshold == 0) ? 20 : _maxThreshold;

            // Single-pass hysteresis. Pixels at or above the upper threshold are strong and kept.
            // Pixels below the lower threshold are dropped. Pixels in between are kept only when
            // one of their eight neighbours is strong. Working in place gives the same result in
            // any scan order, because only pixels already below the upper threshold are zeroed,
            // and zeroing them never changes whether a neighbour counts as strong.
            for (y = 3; y < height - 3; y++) {
                for (x = 3; x < width - 3; x++) {
                    int index = y * stride + x;
                    if (pDes[index] < maxThreshold) {
                        if (pDes[index] < minThreshold) {
                            pDes[index] = 0;
                        } else if (pDes[index - stride - 1] < maxThreshold && pDes[index - stride] < maxThreshold && pDes[index - stride + 1] < maxThreshold
                             && pDes[index - 1] < maxThreshold && pDes[index + 1] < maxThreshold
                             && pDes[index + stride - 1] < maxThreshold && pDes[index + stride] < maxThreshold && pDes[index + stride + 1] < maxThreshold) {
                            // No strong neighbour, so the weak pixel is dropped; weak pixels do
                            // not link up through other weak pixels.
                            pDes[index] = 0;
                        } else {
                            // A kept weak pixel is counted in the histogram and added to both
                            // lists at the same position. With a lower threshold of 0, a
                            // suppressed pixel of value 0 next to a strong one also lands here and
                            // is counted in bin 0.
                            _histo[pDes[index]]++;
                            _listptEdge.Add(new Point(x, y));
                            _listGradient.Add(_gradients[index]);
                        }
                    } else {
                        // Strong pixels are recorded the same way, whatever their neighbours.
                        _histo[pDes[index]]++;
                        _listptEdge.Add(new Point(x, y));
                        _listGradient.Add(_gradients[index]);
                    }

                }
            }

            gaussianImage = null;
            orientationValue = null;

            // Every non-zero pixel of the result also appears in Edge, so the image and the lists
            // agree.
            return pDes;
        }

        /// <summary>
        /// Runs the same steps inside the rectangle from left to right and from top to bottom, with
        /// right and bottom exclusive. This overload uses an L1 magnitude, four direction bins and
        /// a built-in pair of 20 and 70. The rectangle needs two pixels of margin inside the buffer
        /// for the smoothing window. Only pixels from left + 2 to right - 3 and from top + 2 to
        /// bottom - 3 can be non-zero in the result.
        /// </summary>
        public byte[] Process(byte[] srcImage, int width, int height, int stride, int left, int top, int right, int bottom, bool bIsBlur) {
            _histo = new int[256];
            _listptEdge.Clear();
            _listGradient.Clear();

            int xStep;
            int yStep;
            int x, y;
            byte[] pDes = new byte[srcImage.Length];

            double angleDegree;
            double radianMax2Degree = 180 / Math.PI;

            byte[] gaussianImage = new byte[stride * height];
            byte[] orientationValue = new byte[stride * height]; // 记录方向取值
            // Integer magnitudes are enough here, because |xStep| + |yStep| is a whole number of
            // at most 2040.
            int[] pGradient = new int[stride * height];
            _gradients = new double[stride * height];

            //高斯平滑
            if (bIsBlur)
            {
                // Copying first means that the ring just inside the band, which the smoothing loop
                // skips, holds source values when the Sobel window reads it.
                Buffer.BlockCopy(srcImage, 0, gaussianImage, 0, srcImage.Length);
                for (y = top + 2; y < bottom - 2; y++) {
                    for (x = left + 2; x < right - 2; x++) {
                        int index = y * stride + x;
                        var color = (2 * srcImage[index - stride - stride - 2] + 4 * srcImage[index - stride - stride - 1] + 5 * srcImage[index - stride - stride] + 4 * srcImage[index - stride - stride + 1] + 2 * srcImage[index - stride - stride + 2]
                            + 4 * srcImage[index - stride - 2] + 9 * srcImage[index - stride - 1] + 12 * srcImage[index - stride] + 9 * srcImage[index - stride + 1] + 4 * srcImage[index - stride + 2]
                            + 5 * srcImage[index - 2] + 12 * srcImage[index - 1] + 15 * srcImage[index] + 12 * srcImage[index + 1] + 5 * srcImage[index + 2]
                            + 4 * srcImage[index + stride - 2] + 9 * srcImage[index + stride - 1] + 12 * srcImage[index + stride] + 9 * srcImage[index + stride + 1] + 4 * srcImage[index + stride + 2]
                            + 2 * srcImage[index + stride + stride - 2] + 4 * srcImage[index + stride + stride - 1] + 5 * srcImage[index + stride + stride] + 4 * srcImage[index + stride + stride + 1] + 2 * srcImage[index + stride + stride + 2]) / 159;

                        gaussianImage[index] = (byte)color;
                    }
                }
            }
            else
            {
                Buffer.BlockCopy(srcImage, 0, gaussianImage, 0, srcImage.Length);
            }

            //求出每一个点点梯度及梯度方向
            for (y = top + 2; y < bottom - 2; y++) {
                // Sobel covers the same band as smoothing, so at each side its window reaches one
                // row or column of unsmoothed, copied pixels.
                for (x = left + 2; x < right - 2; x++) {
                    int index = y * stride + x;

                    //使用Sobel梯度计算
                    xStep = gaussianImage[index - stride + 1] + gaussianImage[index + stride + 1] - gaussianImage[index - stride - 1] - gaussianImage[index + stride - 1] + 2 * (gaussianImage[index + 1] - gaussianImage[index - 1]);
                    yStep = gaussianImage[index - stride - 1] + gaussianImage[index - stride + 1] - gaussianImage[index + stride - 1] - gaussianImage[index + stride + 1] + 2 * (gaussianImage[index - stride] - gaussianImage[index + stride]);

                    // L1 magnitude instead of the Euclidean one. The vertical step of 0 to 100
                    // gives 400 either way, but a diagonal with xStep = yStep = 100 gives 200
                    // rather than about 141.
                    pGradient[index] = Math.Abs(xStep) + Math.Abs(yStep);
                    _gradients[index] = Math.Atan2((double)yStep, (double)xStep);
                    //求该点坐标的梯度分量的角度
                    if (xStep == 0) {
                        angleDegree = ((yStep == 0) ? 0 : 90);
                    } else {
                        double y_x = (double)yStep / xStep;
                        if (y_x < 0f) {
                            angleDegree = 180 - Math.Atan(-y_x) * radianMax2Degree;
                        } else {
                            angleDegree = Math.Atan(y_x) * radianMax2Degree;
                        }

                        // Four bins of 45 degrees; angles of 157.5 and above wrap to 0.
                        if (angleDegree < 22.5f)
                            angleDegree = 0;
                        else if (angleDegree < 67.5f)
                            angleDegree = 45;
                        else if (angleDegree < 112.5f)
                            angleDegree = 90;
                        else if (angleDegree < 157.5f)
                            angleDegree = 135;
                        else
                            angleDegree = 0;

                    }

                    orientationValue[index] = (byte)angleDegree;
                }
            }

            //求出梯度图像
            for (y = top + 2; y < bottom - 2; y++) {
                for (x = left + 2; x < right - 2; x++) {
                    int index = y * stride + x;
                    // Neighbours just outside the band were never computed and read as 0 from the
                    // new array, so on that side a pixel at the band's edge is compared against 0.
                    int g1 = 255;
                    int g2 = 255;
                    // Only the axis and diagonal neighbours are compared, without averaging.
                    switch (orientationValue[index]) {
                        case 0:
                            g1 = pGradient[index - 1];
                            g2 = pGradient[index + 1];
                            break;
                        case 45:
                            g1 = pGradient[index + stride - 1];
                            g2 = pGradient[index - stride + 1];
                            break;
                        case 90:
                            g1 = pGradient[index + stride];
                            g2 = pGradient[index - stride];
                            break;
                        case 135:
                            g1 = pGradient[index - stride - 1];
                            g2 = pGradient[index + stride + 1];
                            break;
                    }

                    if (pGradient[index] < g1 || pGradient[index] < g2) { // 在梯度方向上取极大值
                        pDes[index] = 0;
                    } else if (pGradient[index] > 255) {
                        pDes[index] = 255;
                    } else {
                        pDes[index] = (byte)pGradient[index];
                    }
                }
            }

            // the caller's thresholds; a caller that set none (upper 0) gets 20 and 70
            int minThreshold = (_maxThreshold == 0) ? 20 : _minThreshold;
            // The hysteresis pass below reads neighbours one pixel outside the band. Those are 0
            // in pDes, so they never count as strong.
            int maxThreshold = (_maxThreshold == 0) ? 70 : _maxThreshold;

            // The same single-pass rule as the whole-image overload, limited to the band.
            for (y = top + 2; y < bottom - 2; y++) {
                for (x = left + 2; x < right - 2; x++) {
                    int index = y * stride + x;
                    if (pDes[index] < maxThreshold) {
                        if (pDes[index] < minThreshold) {
                            pDes[index] = 0;
                        } else if (pDes[index - stride - 1] < maxThreshold && pDes[index - stride] < maxThreshold && pDes[index - stride + 1] < maxThreshold
                             && pDes[index - 1] < maxThreshold && pDes[index + 1] < maxThreshold
                             && pDes[index + stride - 1] < maxThreshold && pDes[index + stride] < maxThreshold && pDes[index + stride + 1] < maxThreshold) {
                            pDes[index] = 0;
                        } else {
                            _histo[pDes[index]]++;
                            _listptEdge.Add(new Point(x, y));
                            _listGradient.Add(_gradients[index]);
                        }
                    } else {
                        _histo[pDes[index]]++;
                        _listptEdge.Add(new Point(x, y));
                        _listGradient.Add(_gradients[index]);
                    }

                }
            }

            gaussianImage = null;
            orientationValue = null;

            return pDes;
        }

        /// <summary>
        /// Bitmap version: it always smooths, uses the Euclidean magnitude and eight direction
        /// bins, and writes into a new bitmap of the same size and pixel format with a grey
        /// palette. It rebuilds the histogram and the gradient angles, but leaves Edge and
        /// EdgeGradient as an earlier call left them.
        /// </summary>
        public unsafe Bitmap Process(Bitmap srcImage, EDGE_DIRECTION eEdgeDirection, EDGE_CONTRAST eEdgeContrast) {
            _histo = new int[256];
            int xStep, yStep, srcStrideStep;
            int x, y;
            int color;

            // Palette entries 0-255 are set to matching grey levels, so each output byte shows as
            // that brightness; this needs a pixel format with a 256-entry palette.
            Bitmap DestinationImage = new Bitmap(srcImage.Width, srcImage.Height, srcImage.PixelFormat);
            ColorPalette ipal = DestinationImage.Palette;
            for (int i = 0; i < 256; i++)
                ipal.Entries[i] = System.Drawing.Color.FromArgb(i, i, i);
            // The Palette getter returns a copy, so the edited palette has to be assigned back
            // before it takes effect.
            DestinationImage.Palette = ipal;

            // Both bitmaps stay locked until the UnlockBits calls at the end, and the raw pointers
            // are valid only while they are locked.
            BitmapData SrcBitmapData = srcImage.LockBits(new Rectangle(0, 0, srcImage.Width, srcImage.Height), ImageLockMode.ReadWrite, srcImage.PixelFormat);
            BitmapData DestBitmapData = DestinationImage.LockBits(new Rectangle(0, 0, DestinationImage.Width, DestinationImage.Height), ImageLockMode.ReadWrite, DestinationImage.PixelFormat);
            byte* pSrc = (byte*)SrcBitmapData.Scan0.ToPointer();
            byte* pDes3 = (byte*)DestBitmapData.Scan0.ToPointer();

            // The source stride also indexes the destination, which depends on both bitmaps having
            // the same width and pixel format.
            srcStrideStep = SrcBitmapData.Stride;
            int width = SrcBitmapData.Width;
            int height = SrcBitmapData.Height;

            double angleDegree;
            double radianMax2Degree = 180 / Math.PI;

            double gradientPeak = double.NegativeInfinity;
            // The buffers are sized from the locked stride, so padding bytes at the end of each
            // row are allocated but never processed.
            byte[] gaussianImage = new byte[srcStrideStep * height];
            byte[] orientationValue = new byte[srcStrideStep * height]; // 记录方向取值
            double[] pGradient = new double[srcStrideStep * height];
            _gradients = new double[srcStrideStep * height];
            int gradientMin = int.MaxValue;
            int gradientMax = int.MinValue;

            //高斯平滑
            for (y = 2; y < height - 2; y++) {
                // Smoothing reads the locked source directly through the pointer; this overload
                // has no unsmoothed option.
                for (x = 2; x < width - 2; x++) {
                    int index = y * srcStrideStep + x;
                    color = (2 * pSrc[index - srcStrideStep - srcStrideStep - 2] + 4 * pSrc[index - srcStrideStep - srcStrideStep - 1] + 5 * pSrc[index - srcStrideStep - srcStrideStep] + 4 * pSrc[index - srcStrideStep - srcStrideStep + 1] + 2 * pSrc[index - srcStrideStep - srcStrideStep + 2]
                        + 4 * pSrc[index - srcStrideStep - 2] + 9 * pSrc[index - srcStrideStep - 1] + 12 * pSrc[index - srcStrideStep] + 9 * pSrc[index - srcStrideStep + 1] + 4 * pSrc[index - srcStrideStep + 2]
                        + 5 * pSrc[index - 2] + 12 * pSrc[index - 1] + 15 * pSrc[index] + 12 * pSrc[index + 1] + 5 * pSrc[index + 2]
                        + 4 * pSrc[index + srcStrideStep - 2] + 9 * pSrc[index + srcStrideStep - 1] + 12 * pSrc[index + srcStrideStep] + 9 * pSrc[index + srcStrideStep + 1] + 4 * pSrc[index + srcStrideStep + 2]
                        + 2 * pSrc[index + srcStrideStep + srcStrideStep - 2] + 4 * pSrc[index + srcStrideStep + srcStrideStep - 1] + 5 * pSrc[index + srcStrideStep + srcStrideStep] + 4 * pSrc[index + srcStrideStep + srcStrideStep + 1] + 2 * pSrc[index + srcStrideStep + srcStrideStep + 2]) / 159;

                    gaussianImage[index] = (byte)color;
                }
            }

            //求出每一个点点梯度及梯度方向
            for (y = 3; y < height - 3; y++) {
                // From here on, the steps match the whole-image byte-array overload, with pDes3 as
                // the output.
                for (x = 3; x < width - 3; x++) {
                    int index = y * srcStrideStep + x;

                    //使用Sobel梯度计算
                    xStep = gaussianImage[index - srcStrideStep + 1] + gaussianImage[index + srcStrideStep + 1] - gaussianImage[index - srcStrideStep - 1] - gaussianImage[index + srcStrideStep - 1] + 2 * (gaussianImage[index + 1] - gaussianImage[index - 1]);
                    yStep = gaussianImage[index - srcStrideStep - 1] + gaussianImage[index - srcStrideStep + 1] - gaussianImage[index + srcStrideStep - 1] - gaussianImage[index + srcStrideStep + 1] + 2 * (gaussianImage[index - srcStrideStep] - gaussianImage[index + srcStrideStep]);

                    pGradient[index] = Math.Sqrt(xStep * xStep + yStep * yStep);

                    if (pGradient[index] > gradientPeak)
                    {
                        gradientPeak = pGradient[index];
                    }


                    _gradients[index] = Math.Atan2((double)yStep, (double)xStep);
                    //求该点坐标的梯度分量的角度
                    if (xStep == 0) {
                        angleDegree = ((yStep == 0) ? 0 : 90);
                    } else {
                        double y_x = (double)yStep / xStep;
                        if (y_x < 0f) {
                            angleDegree = 180 - Math.Atan(-y_x) * radianMax2Degree;
                        } else {
                            angleDegree = Math.Atan(y_x) * radianMax2Degree;
                        }

                        //"24边形"方向六
                        if (angleDegree < 11.25) {
                            angleDegree = 0;
                        } else {
                            if (angleDegree < 33.75) {
                                angleDegree = 22;
                            } else if (angleDegree < 56.25) {
                                angleDegree = 45;
                            } else if (angleDegree < 78.75) {
                                angleDegree = 67;
                            } else if (angleDegree < 101.25) {
                                angleDegree = 90;
                            } else if (angleDegree < 123.75) {
                                angleDegree = 112;
                            } else if (angleDegree < 146.25) {
                                angleDegree = 135;
                            } else if (angleDegree < 168.75) {
                                angleDegree = 157;
                            } else {
                                angleDegree = 0;
                            }
                        }

                    }

                    orientationValue[index] = (byte)angleDegree;
                }
            }


            //求出梯度图像
            for (y = 3; y < height - 3; y++) {
                for (x = 3; x < width - 3; x++) {
                    int index = y * srcStrideStep + x;
                    double g1 = 255;
                    double g2 = 255;
                    switch (orientationValue[index]) {
                        case 0:
                            g1 = pGradient[index - 1];
                            g2 = pGradient[index + 1];
                            break;
                        case 22:
                            g1 = (pGradient[index - 1] + pGradient[index + srcStrideStep - 1]) / 2;
                            g2 = (pGradient[index + 1] + pGradient[index - srcStrideStep + 1]) / 2;
                            break;
                        case 45:
                            g1 = pGradient[index + srcStrideStep - 1];
                            g2 = pGradient[index - srcStrideStep + 1];
                            break;
                        case 67:
                            g1 = (pGradient[index + srcStrideStep - 1] + pGradient[index + srcStrideStep]) / 2;
                            g2 = (pGradient[index - srcStrideStep + 1] + pGradient[index - srcStrideStep]) / 2;
                            break;
                        case 90:
                            g1 = pGradient[index + srcStrideStep];
                            g2 = pGradient[index - srcStrideStep];
                            break;
                        case 112:
                            g1 = (pGradient[index - srcStrideStep] + pGradient[index - srcStrideStep - 1]) / 2;
                            g2 = (pGradient[index + srcStrideStep] + pGradient[index + srcStrideStep + 1]) / 2;
                            break;
                        case 135:
                            g1 = pGradient[index - srcStrideStep - 1];
                            g2 = pGradient[index + srcStrideStep + 1];
                            break;
                        case 157:
                            g1 = (pGradient[index - srcStrideStep - 1] + pGradient[index - 1]) / 2;
                            g2 = (pGradient[index + srcStrideStep + 1] + pGradient[index + 1]) / 2;
                            break;
                    }

                    if (pGradient[index] < g1 || pGradient[index] < g2) { // 在梯度方向上不取极大值
                        pDes3[index] = 0;
                    } else {
                        if (pGradient[index] > 255) {
                            pDes3[index] = 255;
                        } else {
                            pDes3[index] = (byte)pGradient[index];
                        }

                        if (pDes3[index] > gradientMax) {
                            gradientMax = pDes3[index];
                        }
                        if (pDes3[index] < gradientMin) {
                            gradientMin = pDes3[index];
                        }
                    }
                }
            }

            // the caller's thresholds; a caller that set none (upper 0) gets 10 and 20
            int minThreshold = (_maxThreshold == 0) ? 10 : _minThreshold;
            int maxThreshold = (_maxThreshold == 0) ? 20 : _maxThreshold;

            // In this overload, hysteresis only updates the histogram; it records no points or
            // angles.
            for (y = 3; y < height - 3; y++) {
                for (x = 3; x < width - 3; x++) {
                    int index = y * srcStrideStep + x;
                    if (pDes3[index] < maxThreshold) {
                        if (pDes3[index] < minThreshold) {
                            pDes3[index] = 0;
                        } else if (pDes3[index - srcStrideStep - 1] < maxThreshold && pDes3[index - srcStrideStep] < maxThreshold && pDes3[index - srcStrideStep + 1] < maxThreshold
                             && pDes3[index - 1] < maxThreshold && pDes3[index + 1] < maxThreshold
                             && pDes3[index + srcStrideStep - 1] < maxThreshold && pDes3[index + srcStrideStep] < maxThreshold && pDes3[index + srcStrideStep + 1] < maxThreshold) {
                            pDes3[index] = 0;
                        } else {
                            _histo[pDes3[index]]++;
                        }
                    } else {
                        _histo[pDes3[index]]++;
                    }

                }
            }
            gaussianImage = null;
            orientationValue = null;

            // Unlocking commits the written pixels to DestinationImage; the caller owns the
            // returned bitmap and is responsible for disposing it.
            srcImage.UnlockBits(SrcBitmapData);
            DestinationImage.UnlockBits(DestBitmapData);

            return DestinationImage;
        }

        /// <summary>
        /// Pointer version: no smoothing, no histogram and no edge lists, only the Euclidean Sobel
        /// magnitude, four direction bins and a built-in pair of 20 and 70. It writes results into
        /// the caller-owned pDes and fills _gradients; pSrc and pDes are expected to span stride *
        /// height bytes each.
        /// </summary>
        public unsafe void Process(byte* pSrc, byte* pDes, int width, int height, int stride) {
            int xStep, yStep;
            int x, y;

            double angleDegree;
            double radianMax2Degree = 180 / Math.PI;

            double gradientMax = double.NegativeInfinity;
            byte[] orientationValue = new byte[stride * height]; // 记录方向取值
            double[] pGradient = new double[stride * height];
            _gradients = new double[stride * height];

            // Gradients cover every pixel except the one-pixel border, since the 3x3 window needs
            // one pixel of margin.
            for (y = 1; y < height - 1; y++) {
                for (x = 1; x < width - 1; x++) {
                    int index = y * stride + x;

                    //使用Sobel梯度计算
                    xStep = pSrc[index - stride + 1] + pSrc[index + stride + 1] - pSrc[index - stride - 1] - pSrc[index + stride - 1] + 2 * (pSrc[index + 1] - pSrc[index - 1]);
                    yStep = pSrc[index - stride - 1] + pSrc[index - stride + 1] - pSrc[index + stride - 1] - pSrc[index + stride + 1] + 2 * (pSrc[index - stride] - pSrc[index + stride]);

                    pGradient[index] = Math.Sqrt(xStep * xStep + yStep * yStep);

                    if (pGradient[index] > gradientMax) {
                        gradientMax = pGradient[index];
                    }

                    _gradients[index] = Math.Atan2((double)yStep, (double)xStep);
                    //求该点坐标的梯度分量的角度
                    if (xStep == 0) {
                        angleDegree = ((yStep == 0) ? 0 : 90);
                    } else {
                        double y_x = (double)yStep / xStep;
                        if (y_x < 0f) {
                            angleDegree = 180 - Math.Atan(-y_x) * radianMax2Degree;
                        } else {
                            angleDegree = Math.Atan(y_x) * radianMax2Degree;
                        }

                        if (angleDegree < 22.5f)
                            angleDegree = 0;
                        else if (angleDegree < 67.5f)
                            angleDegree = 45;
                        else if (angleDegree < 112.5f)
                            angleDegree = 90;
                        else if (angleDegree < 157.5f)
                            angleDegree = 135;
                        else
                            angleDegree = 0;
                    }

                    orientationValue[index] = (byte)angleDegree;
                }
            }

            // Suppression runs one pixel further in than the gradient loop, so every neighbour it
            // compares has a computed magnitude.
            double g1, g2;
            //求出梯度图像
            for (y = 2; y < height - 2; y++)
            {
                for (x = 2; x < width - 2; x++)
                {
                    int index = y * stride + x;
                    // Reset for each pixel; every label set above matches a case, so these zeros
                    // are always overwritten.
                    g1 = 0;
                    g2 = 0;
                    switch (orientationValue[index])
                    {
                        case 0:
                            g1 = pGradient[index - 1];
                            g2 = pGradient[index + 1];
                            break;
                        case 45:
                            g1 = pGradient[index + stride - 1];
                            g2 = pGradient[index - stride + 1];
                            break;
                        case 90:
                            g1 = pGradient[index + stride];
                            g2 = pGradient[index - stride];
                            break;
                        // The 135 pair is listed in the opposite order from the other overloads;
                        // the pixel must be at least both values, so the order has no effect.
                        case 135:
                            g1 = pGradient[index + stride + 1];
                            g2 = pGradient[index - stride - 1];
                            break;
                    }

                    if (pGradient[index] < g1 || pGradient[index] < g2)
                    { // 在梯度方向上取极大值
                        pDes[index] = 0;
                    } else if (pGradient[index] > 255) {
                        pDes[index] = 255;
                    } else {
                        pDes[index] = (byte)pGradient[index];
                    }
                }
            }

            // the caller's thresholds; a caller that set none (upper 0) gets 20 and 70
            int minThreshold = (_maxThreshold == 0) ? 20 : _minThreshold;
            int maxThreshold = (_maxThreshold == 0) ? 70 : _maxThreshold;

            // Hysteresis spans from 1 to size - 2, which is wider than the suppression band. The
            // outermost of these pixels, and the ring around them, still hold whatever the caller
            // left in pDes and take part in the comparisons; a zeroed pDes makes them count as 0.
            for (y = 1; y < height - 1; y++) {
                for (x = 1; x < width - 1; x++) {
                    int index = y * stride + x;
                    // Only pixels below the upper threshold can change; strong pixels keep their
                    // value, and nothing is recorded.
                    if (pDes[index] < maxThreshold) {
                        if (pDes[index] < minThreshold) {
                            pDes[index] = 0;
                        } else if (pDes[index - stride - 1] < maxThreshold && pDes[index - stride] < maxThreshold && pDes[index - stride + 1] < maxThreshold
                             && pDes[index - 1] < maxThreshold && pDes[index + 1] < maxThreshold
                             && pDes[index + stride - 1] < maxThreshold && pDes[index + stride] < maxThreshold && pDes[index + stride + 1] < maxThreshold) {
                            pDes[index] = 0;
                        }
                    }

                }
            }

            orientationValue = null;
        }

    }
}
