/*
 * Scales an 8-bit single-channel image to NewWidth × NewHeight by bilinear interpolation. The
 * source is read through raw pointers with its stride, and the output is written as packed rows of
 * NewWidth bytes.
 */
namespace ImageLib.Algorithm
{
    using System.Drawing.Imaging;

    /// <summary>
    /// 实现双线性插值的算法(按目标图像大小来改变原图像的大小）
    /// </summary>
    public class ResizeBilinear
    {
        private int _newWidth;
        private int _newHeight;

        public int NewWidth { get { return _newWidth; } }
        public int NewHeight { get { return _newHeight; } }
        public ResizeBilinear(int newWidth, int newHeight)
        {
            _newWidth = newWidth;
            _newHeight = newHeight;
        }

        /// <summary>
        /// Maps output pixel (k, i) to source position (k·width/NewWidth, i·height/NewHeight) and
        /// blends the four surrounding pixels by their fractional distances, truncating to a byte.
        /// pDes needs NewWidth·NewHeight bytes and advances one byte per pixel with no row padding.
        /// The caller's pointer is not moved.
        /// </summary>
        public unsafe void Process(byte* pSrc, byte* pDes, int width,int height, int stride)
        {
            double widthTimes = (double)width / _newWidth;
            double heightTimes = (double)height / _newHeight;

            int lastRow = height - 1; // 考虑内存溢出问题的处理
            int lastColumn = width - 1;

            for (int i = 0; i < _newHeight; i++)
            {
                double h = i * heightTimes; // 找原图像中的位置
                int t = (int)h;
                // i·height/NewHeight is always below height, so only the last row lacks a row
                // below; there the same row is used twice.
                int y = (t != lastRow) ? t + 1 : t;
                int j = y; // y的两个值，1、4分别对应w，w+1是相邻的2个值

                // 权重
                double w, u;
                w = h - t;
                u = 1 - w;

                byte* currentLine = pSrc + t * stride;
                byte* currentNewLine = pSrc + j * stride;

                double x;
                for (int k = 0; k < _newWidth; k++, pDes += 1)
                {
                    // Example: upscaling 50 to 100 columns gives widthTimes 0.5, so k = 3 maps to
                    // x = 1.5 with equal weights on source columns 1 and 2. Downscaling 100 to 50
                    // lands exactly on even columns with n = 0.
                    x = k * widthTimes;
                    t = (int)x;

                    int z = (t != lastColumn) ? t + 1 : t;
                    y = z;
                    // 权重
                    double n, m;
                    n = x - t;
                    m = 1 - n;

                    byte* lp = currentLine + t;
                    byte* lp2 = currentLine + y;

                    byte* nlp = currentNewLine + t;
                    byte* nlp2 = currentNewLine + y;

                    // 计算公式
                    // n为第一列相连两行的权重，m为第二列相连两行的权重
                    // w为两列相连行的权重，u为右列相连的权重
                    // u * (m * lp + n * lp2) 左边2个相连点的权重
                    // w * (m * nlp + n * nlp2)  右边2个相连点的权重

                    *pDes = (byte)(u * (m * (*lp) + n * (*lp2)) + w * (m * (*nlp) + n * (*nlp2)));
                }
            }
        }
    }
}
