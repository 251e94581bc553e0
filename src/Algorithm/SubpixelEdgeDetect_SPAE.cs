/*
 * Finds edge points in a one-byte-per-pixel image and refines each to a subpixel position by
 * solving across a small slanted window of gradient samples. The byte-array Process smooths with a
 * 3×3 mean and takes central-difference gradients. It then runs two passes: pixels whose vertical
 * gradient dominates get their row refined, and then pixels whose horizontal gradient dominates
 * get their column refined. Where a second edge is close, it copies an intensity patch, flattens
 * the far side to a constant and re-smooths it before summing. The Bitmap overload repeats both
 * passes on raw bytes without smoothing or patching, and each call clears and refills Edge.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;

using ImageLib.Functions;

namespace ImageLib.Algorithm
{
    /// <summary>
    /// 副像素边缘检测算法
    /// 基于近似
    /// </summary>
    public class SubpixelEdgeDetect_SPAE
    {
        /// <summary>
        /// 像素级的边缘点
        /// </summary>
        private List<Point> _ptEdge = new List<Point>();

        /// <summary>
        /// 亚像素级的边缘点
        /// </summary>
        private List<PointF> _fptSubpixelEdge = new List<PointF>();

        /// <summary>
        /// 亚像素级边缘
        /// </summary>
        public List<PointF> Edge { get { return _fptSubpixelEdge; } }

        /// <summary>
        /// 构造方法
        /// </summary>
        public SubpixelEdgeDetect_SPAE()
        {
            _ptEdge.Clear();
            _fptSubpixelEdge.Clear();
        }

        /// <summary>
        /// 处理方法
        /// </summary>
        /// <param name="src">输入图像字节流</param>
        /// <param name="width">图像宽</param>
        /// <param name="height">图像高</param>
        /// <param name="stride">步长</param>
        /// <param name="threshold">梯度阈值</param>
        /// <param name="order">近似方法参数，2表示取，1表示不取</param>
        public void Process(byte[] src, int width, int height, int stride, int threshold, int order)
        {
            // Both lists are cleared so Edge holds only this call's points. Pixels are read as one
            // byte each at y * stride + x, so stride is the row length in bytes, and every
            // per-pixel buffer below shares that index.
            _ptEdge.Clear();
            _fptSubpixelEdge.Clear();
            int x, y, j, s, t, u, v, w, p, row, col, wEnd, xEnd,
                i, a, b, k;

            int length = stride * height;

            float[] cgx = new float[length];
            float[] cgy = new float[length];
            float[] mgx = new float[length];
            float[] mgy = new float[length];
            float[] mag = new float[length];
            float[] me = new float[length];

            List<float> new_x = new List<float>();
            List<float> new_y = new List<float>();
            List<float> gg = new List<float>();
            List<float> right_means = new List<float>();
            List<float> left_means = new List<float>();

            // 3×3 box mean over interior pixels; the one-pixel border of me stays 0. For example,
            // eight 10s around a centre of 100 give (8 * 10 + 100) / 9 = 20.
            for (y = 1; y < height - 1; y++)
            {
                for (u = y * stride, x = 1; x < width - 1; x++)
                {
                    j = u + x;
                    me[j] = (float)((double)(src[j - stride - 1] + src[j - stride] + src[j - stride + 1] + 
                        src[j - 1] + src[j] + src[j + 1] + src[j + stride - 1] + src[j + stride] + src[j + stride + 1]) / 9.0);
                }
            }
            // Central differences of the smoothed image start at 2 so the ±1 neighbours come from
            // cells the mean filled. mag is |cgx| + |cgy|, so cgx = 3 and cgy = -4 give 7; mgx and
            // mgy keep the separate magnitudes for the direction tests.
            for (y = 2; y < height - 2; y++)
            {
                for (u = y * stride, x = 2; x < width - 2; x++)
                {
                    j = u + x;
                    cgx[j] = (me[j + 1] - me[j - 1]) * 0.5f;
                    cgy[j] = (me[j + stride] - me[j - stride]) * 0.5f;
                    mgx[j] = Math.Abs(cgx[j]);
                    mgy[j] = Math.Abs(cgy[j]);
                    mag[j] = Math.Abs(cgx[j]) + Math.Abs(cgy[j]);
                }
            }

            // First pass: candidates whose vertical gradient dominates. Rows stop 5 short of each
            // border because the walks, flag checks and patch below read up to five rows from the
            // point, and columns stop 2 short for the ±2 column reads.
            for (x = 2; x < width - 2; x++)
            {
                for (y = 5, p = y * stride + x; y < height - 5; y++, p += stride)
                {
                    // A point must exceed threshold and have mgy >= mgx; ties land here because
                    // the second pass needs mgx > mgy. It must also peak along its column, being
                    // >= the pixel above but > the pixel below, so for equal peak values on rows r
                    // and r+1 only row r+1 passes.
                    if (mag[p] > threshold && mgy[p] >= mgx[p] && mgy[p] >= mgy[p - stride] && mgy[p] > mgy[p + stride])
                        _ptEdge.Add(new Point(x, y));
                }

            }

            for (p = 0; p < _ptEdge.Count; ++p)
            {
                i = _ptEdge[p].Y * stride + _ptEdge[p].X;
                t = -1;
                u = 1;

                // s is the sign of cgx * cgy and sets which way the three-column window slants.
                // From here on, x and y no longer hold coordinates: v and w are the up and down
                // offsets in the column left of the point, t and u those in its own column, and x
                // and y those in the column to its right. For s = 1 the left column may reach -3
                // to 4 and the right -4 to 3, s = -1 swaps those limits, and the centre always
                // spans -4 to 4.
                if (cgx[i] * cgy[i] >= 0)
                {
                    s = 1;      // 匹配 时的各个变量
                    v = -1;
                    y = 1;
                    row = -3;
                    col = 3;
                    w = 1;
                    x = -1;
                    wEnd = 4;
                    xEnd = -4;
                }
                else
                {
                    s = -1;      // 匹配 时的各个变量
                    v = -1;
                    y = 1;
                    row = -4;
                    col = 4;
                    w = 1;
                    x = -1;
                    wEnd = 3;
                    xEnd = -3;
                }
                
                // Each end walks outward while mgy does not rise, stopping at its limit or where
                // the gradient climbs again, so each span covers the falling sides of this edge's
                // peak. For example, with centre mgy values 4, 2, 5, 9 at offsets -4 to -1, t
                // moves from -1 to -3 and stops there because the value rises from 2 to 4.
                while (v > row && (mgy[i + v * stride - 1] >= mgy[i + (v - 1) * stride - 1]))
                    v--;

                while (w < wEnd && (mgy[i + w * stride - 1] >= mgy[i + (w + 1) * stride - 1]))
                    w++;

                while (t > -4 && (mgy[i + t * stride] >= mgy[i + (t - 1) * stride]))
                    t--;

                while (u < 4 && (mgy[i + u * stride] >= mgy[i + (u + 1) * stride]))
                    u++;

                while (x > xEnd && (mgy[i + x * stride + 1] >= mgy[i + (x - 1) * stride + 1]))
                    x--;

                while (y < col && (mgy[i + y * stride + 1] >= mgy[i + (y + 1) * stride + 1]))
                    y++;

                // grad_l and grad_r average the smoothed intensity at the upper and lower ends of
                // the slanted window, standing for the levels on either side of the edge. For s >
                // 0 they pair the left column's top with the centre top, and the centre bottom
                // with the right column's bottom; for s < 0 the pairing is mirrored.
                float grad_r, grad_l;
                if (s > 0)
                {
                    grad_r = (me[i + u * stride] + me[i + y * stride + 1]) / 2f;
                    grad_l = (me[i + v * stride - 1] + me[i + t * stride]) / 2f;
                }
                else
                {
                    grad_r = (me[i + w * stride - 1] + me[i + u * stride]) / 2f;
                    grad_l = (me[i + t * stride] + me[i + x * stride + 1]) / 2f;
                }

                bool left_flag = false;
                bool right_flag = false;
                // A centre walk that stopped before -4 (or before 4 below) met a rising gradient.
                // That side counts as crowded only if the smoothed value two rows past the walk
                // end exceeds both a quarter of me[i] and threshold / 2, which is integer
                // division, so a threshold of 25 gives 12.
                if (t > (-4))    //判断取左側阈值
                {
                    float temp = Math.Abs(me[i + (t - 2) * stride]);
                    if (temp > Math.Abs(me[i] / 4f) && temp > threshold / 2)
                        left_flag = true;

                }
                if (u < 4) //判断取右侧阈值
                {
                    float temp = Math.Abs(me[i + (u + 2) * stride]);
                    if (temp > Math.Abs(me[i] / 4f) && temp > threshold / 2)
                        right_flag = true;

                }

                float grad1 = 0.0f;
                float grad2 = 0.0f;
                float grad3 = 0.0f;

                int xx = _ptEdge[p].X;
                int xx2 = _ptEdge[p].Y;
                // The patch is 5 columns by 11 rows. Patch row j is row offset j - 5 and patch
                // column k is column offset k - 2, so the point itself sits at row 5, column 2.
                int doublex2 = 5;
                int h = 11;  //处理矩阵的大小
                int yy = doublex2 * h;
                float[] newsrc = new float[yy];
                float[] dst = new float[yy];
                int lx = 0;
                int rx = 0;
                int rowend = 0;

                // Near another edge, the sums come from a raw-intensity copy of the neighbourhood
                // whose far side is overwritten with a constant and then re-smoothed, instead of
                // from me.
                if (left_flag || right_flag) //判断是否取阈值
                {
                    for (b = xx2 - 5, j = 0; b < xx2 + 6; b++, j++)
                        for (a = xx - 2, k = 0; a < xx + 3; a++, k++)
                            newsrc[j * doublex2 + k] = src[b * stride + a];

                    if (left_flag) //取左侧阈值
                    {
                        // The side level is recomputed from raw bytes in integer arithmetic, so 3
                        // and 4 average to 3. lx shifts the ends of the outer columns by one
                        // according to the slant.
                        if (s > 0)
                        {
                            grad_l = (src[i + t * stride] + src[i + v * stride - 1]) / 2;
                            lx = 1;
                        }
                        else
                        {
                            grad_l = (src[i + t * stride] + src[i + x * stride + 1]) / 2;
                            lx = 0;
                        }
                        // rowend and rx lengthen or shorten the flattened run in the outermost
                        // columns 0 and 4. The choice depends on whether cgy two columns out plus
                        // cgy at the point is positive.
                        if (cgy[i + (v + lx) * stride - 2] + cgy[i] > 0)
                            rowend = v + lx - 1;
                        else
                            rowend = v + 1;
                        if (cgy[i + (x + 1 - lx) * stride + 2] + cgy[i] > 0)
                            rx = x - lx;
                        else
                            rx = x + 1 - lx;
                        // Each column takes grad_l in every patch row a < end + 6, which covers
                        // row offsets up to and including that column's walk end; for example, v =
                        // -3 fills rows 0 to 2, which are offsets -5 to -3.
                        for (a = 0; a < rowend + 6; ++a)
                            newsrc[a * doublex2] = grad_l;
                        for (a = 0; a < v + 6; ++a)
                            newsrc[a * doublex2 + 1] = grad_l;
                        for (a = 0; a < t + 6; ++a)
                            newsrc[a * doublex2 + 2] = grad_l;
                        for (a = 0; a < x + 6; ++a)
                            newsrc[a * doublex2 + 3] = grad_l;
                        for (a = 0; a < rx + 6; ++a)
                            newsrc[a * doublex2 + 4] = grad_l;
                        // The upper ends are then fixed at the flattened region, keeping the
                        // slant: v, t and x become -2, -3 and -4 for s = 1, and -4, -3 and -2 for
                        // s = -1.
                        v = s - 3;
                        t = -3;
                        x = -s - 3;
                    }
                    if (right_flag) //取右侧阈值
                    {
                        if (s > 0)
                        {
                            grad_r = (src[i + u * stride] + src[i + y * stride + 1]) / 2;
                            lx = 1;
                        }
                        else
                        {
                            grad_r = (src[i + u * stride] + src[i + w * stride - 1]) / 2;
                            lx = 0;
                        }
                        if (cgy[i + (w + lx) * stride - 2] + cgy[i] > 0)
                            rowend = w + lx;
                        else
                            rowend = w + lx - 1;
                        if (cgy[i + (y - lx) * stride + 2] + cgy[i] > 0)
                            rx = y + 1 - lx;
                        else
                            rx = y - lx;
                        // Mirrors the left fill: rows from end + 5 to 10, which are offsets from
                        // the walk end downward, take grad_r; for example, u = 2 fills rows 7 to
                        // 10.
                        for (a = rowend + 5; a < h; ++a)
                            newsrc[a * doublex2] = grad_r;
                        for (a = w + 5; a < h; ++a)
                            newsrc[a * doublex2 + 1] = grad_r;
                        for (a = u + 5; a < h; ++a)
                            newsrc[a * doublex2 + 2] = grad_r;
                        for (a = y + 5; a < h; ++a)
                            newsrc[a * doublex2 + 3] = grad_r;
                        for (a = rx + 5; a < h; ++a)
                            newsrc[a * doublex2 + 4] = grad_r;
                        // The lower ends become 4, 3 and 2 for s = 1, and 2, 3 and 4 for s = -1.
                        w = s + 3;
                        u = 3;
                        y = 3 - s;
                    }

                    // 3×3 mean of the patch into dst for rows 1 to 9 and columns 1 to 3. The sums
                    // below read only those cells, since every end offset stays within -4 to 4.
                    for (b = 1; b < h - 1; b++)
                    {
                        i = b * doublex2;
                        for (a = 1; a < doublex2 - 1; a++)
                        {
                            j = i + a;
                            dst[j] = (newsrc[j - doublex2 - 1] + newsrc[j - doublex2] + newsrc[j - doublex2 + 1] +
                                      newsrc[j - 1] + newsrc[j] + newsrc[j + 1] +
                                      newsrc[j + doublex2 - 1] + newsrc[j + doublex2] + newsrc[j + doublex2 + 1]
                                      ) / 9f;
                        }
                    }

                    // Column sums over each span in dst, using patch row k + 5 for offset k: grad1
                    // on the left column, grad2 on the centre, grad3 on the right.
                    for (k = v + 5; k < w + 6; k++)
                        grad1 += dst[k * doublex2 + 1];
                    for (k = t + 5; k < u + 6; k++)
                        grad2 += dst[k * doublex2 + 2];
                    for (k = x + 5; k < y + 6; k++)
                        grad3 += dst[k * doublex2 + 3];
                }
                else		//不取阈值计算边缘
                {
                    // Without a crowded side, the same three inclusive column sums are taken
                    // straight from me.
                    for (k = v; k < w + 1; k++)
                        grad1 += me[i + k * stride - 1];
                    for (k = t; k < u + 1; k++)
                        grad2 += me[i + k * stride];
                    for (k = x; k < y + 1; k++)
                        grad3 += me[i + k * stride + 1];
                }

                // If both side levels are equal, the denominator is 0, and float division then
                // yields infinity or NaN instead of throwing.
                float denom = 2.0f * (grad_r - grad_l);
                // With order 2, gg is a curvature term built from the three sums, each corrected
                // by the side levels over its span; any other order leaves it at 0.
                if (order == 2)
                    gg.Add((grad1 + grad3 - 2.0f * grad2 + grad_r * (2 * u - w - y) - grad_l * (2 * t - v - x)) / denom);
                else
                    gg.Add(0f);
                // new_y is the slant term, taken from the difference between the right and left
                // column sums.
                new_y.Add((grad3 - grad1 + grad_r * (w - y) - grad_l * (v - x)) / denom);
                // new_x is the edge's offset from the pixel centre along the column. Take order 1,
                // t = -2, u = 2, grad_l = 0, grad_r = 100 and centre values 0, 0, 0, 100, 100:
                // grad2 = 200, so (400 - 100 * 5 - 0) / 200 = -0.5, which places the edge half a
                // row below the pixel. Centre values 0, 0, 50, 100, 100 give 0.
                new_x.Add((2.0f * grad2 - grad_r * (1 + 2 * u) - grad_l * (1 - 2 * t)) / denom - gg[p] / 12.0f);
                right_means.Add(grad_r);
                left_means.Add(grad_l);

                // The first pass refines only the row coordinate, adding one point per candidate
                // in candidate order.
                _fptSubpixelEdge.Add(new PointF(_ptEdge[p].X, _ptEdge[p].Y - new_x[p]));
            }
            // gg and new_x are indexed by p, so they must start empty for the second pass to line
            // up with its own candidates.
            _ptEdge.Clear();
            new_x.Clear();
            new_y.Clear();
            gg.Clear();
            right_means.Clear();
            left_means.Clear();

            /****************  亚像素级第二遍 *********************/
            for (x = 5; x < width - 5; x++)
            {
                for (y = 2, p = y * stride + x; y < height - 2; y++, p += stride)
                {
                    // Second pass: candidates whose horizontal gradient strictly dominates and
                    // which peak along their row, being >= the pixel to the left but > the pixel
                    // to the right. Columns stop 5 from the border and rows stop 2 from it, the
                    // reverse of the first pass, because the window now lies along rows.
                    if (mag[p] > threshold && mgx[p] > mgy[p] &&
                        mgx[p] >= mgx[p - 1] && mgx[p] > mgx[p + 1])
                        _ptEdge.Add(new Point(x, y));
                }
            }
            for (p = 0; p < _ptEdge.Count; ++p)
            {
                // Same start offsets as the first pass, now counted in columns: v and w run along
                // the row above, t and u along the point's own row, and x and y along the row
                // below.
                i = _ptEdge[p].Y * stride + _ptEdge[p].X;
                t = -1;
                u = 1;

                if (cgx[i] * cgy[i] >= 0)
                {
                    s = 1;      // 匹配 时的各个变量
                    v = -1;
                    y = 1;
                    row = -3;
                    col = 3;
                    w = 1;
                    x = -1;
                    wEnd = 4;
                    xEnd = -4;
                }
                else
                {
                    s = -1;      // 匹配 时的各个变量
                    v = -1;
                    y = 1;
                    row = -4;
                    col = 4;
                    w = 1;
                    x = -1;
                    wEnd = 3;
                    xEnd = -3;
                }

                // Each end walks along its row while mgx does not rise, with the same limits as in
                // the first pass.
                while (v > row && (mgx[i - stride + v] >= mgx[i - stride + v - 1]))
                    v--;
                while (w < wEnd && (mgx[i - stride + w] >= mgx[i - stride + w + 1]))
                    w++;
                while (t > -4 && (mgx[i + t] >= mgx[i + t - 1]))
                    t--;
                while (u < 4 && (mgx[i + u] >= mgx[i + u + 1]))
                    u++;
                while (x > xEnd && (mgx[i + stride + x] >= mgx[i + stride + x - 1]))
                    x--;
                while (y < col && (mgx[i + stride + y] >= mgx[i + stride + y + 1]))
                    y++;

                float grad_r, grad_l;
                if (s > 0)
                {
                    grad_r = (me[i + u] + me[i + stride + y]) / 2f;
                    grad_l = (me[i - stride + v] + me[i + t]) / 2f;
                }
                else
                {
                    grad_r = (me[i - stride + w] + me[i + u]) / 2f;
                    grad_l = (me[i + t] + me[i + stride + x]) / 2f;
                }

                bool up_flag = false;
                bool down_flag = false;

                // Same crowded-side test as the first pass, now two columns past the centre row's
                // walk ends.
                if (t > (-4))   // 判断是否取左侧阈值
                {
                    float temp = Math.Abs(me[i + t - 2]);
                    if (temp > Math.Abs(me[i] / 4f) && temp > threshold / 2)
                        up_flag = true;
                }
                if (u < 4)  // 判断是否取右侧阈值
                {
                    float temp = Math.Abs(me[i + u + 2]);
                    if (temp > Math.Abs(me[i] / 4f) && temp > threshold / 2)
                        down_flag = true;
                }

                float grad1 = 0.0f;
                float grad2 = 0.0f;
                float grad3 = 0.0f;

                int xx = _ptEdge[p].X;
                int xx2 = _ptEdge[p].Y;
                // The patch is now 11 columns by 5 rows; patch column k is column offset k - 5 and
                // row j is row offset j - 2.
                int doublex2 = 11;  //处理矩阵的大小
                int h = 5;
                int yy = doublex2 * h;
                float[] newsrc = new float[yy];
                float[] dst = new float[yy];
                int lx = 0;
                int rx = 0;
                int rowend = 0;

                if (up_flag || down_flag)    //判断是否取阈值
                {
                    for (b = xx2 - 2, j = 0; b < xx2 + 3; b++, j++)
                        for (a = xx - 5, k = 0; a < xx + 6; a++, k++)
                            newsrc[j * doublex2 + k] = src[b * stride + a];

                    // Each patch row's left side is filled with grad_l up to that row's walk end,
                    // as in the first pass but along rows. Here the rowend and rx choice uses cgx
                    // two rows above and below the point.
                    if (up_flag)
                    {
                        if (s > 0)
                        {
                            grad_l = (src[i + t] + src[i - stride + v]) / 2;
                            lx = 1;
                        }
                        else
                        {
                            grad_l = (src[i + t] + src[i + stride + x]) / 2;
                            lx = 0;
                        }
                        if (cgx[i - 2 * stride + (v + lx)] + cgx[i] > 0)
                            rowend = v + lx - 1;
                        else
                            rowend = v + lx;
                        if (cgx[i + 2 * stride + (x + 1 - lx)] + cgx[i] > 0)
                            rx = x - lx;
                        else
                            rx = x + 1 - lx;
                        for (a = 0; a < rowend + 6; ++a)
                            newsrc[a] = grad_l;
                        for (a = 1; a < v + 6; ++a)
                            newsrc[doublex2 + a] = grad_l;
                        for (a = 0; a < t + 6; ++a)
                            newsrc[2 * doublex2 + a] = grad_l;
                        for (a = 0; a < x + 6; ++a)
                            newsrc[3 * doublex2 + a] = grad_l;
                        for (a = 0; a < rx + 6; ++a)
                            newsrc[4 * doublex2 + a] = grad_l;
                        // The left ends are reset to the same slanted values as in the first pass.
                        v = s - 3;
                        t = -3;
                        x = -s - 3;
                    }
                    if (down_flag)
                    {
                        if (s > 0)
                        {
                            grad_r = (src[i + u] + src[i + stride + y]) / 2;
                            lx = 1;
                        }
                        else
                        {
                            grad_r = (src[i + u] + src[i - stride + w]) / 2;
                            lx = 0;
                        }
                        if (cgx[i - 2 * stride + (w + lx - 1)] + cgx[i] > 0)
                            rowend = w + lx;
                        else
                            rowend = w + lx - 1;
                        if (cgx[i + 2 * stride + (y - lx)] + cgx[i] > 0)
                            rx = y + 1 - lx;
                        else
                            rx = y - lx;
                        // In each patch row, the columns from its walk end to column 10 take
                        // grad_r.
                        for (a = rowend + 5; a < doublex2; ++a)
                            newsrc[a] = grad_r;
                        for (a = w + 5; a < doublex2; ++a)
                            newsrc[doublex2 + a] = grad_r;
                        for (a = u + 5; a < doublex2; ++a)
                            newsrc[2 * doublex2 + a] = grad_r;
                        for (a = y + 5; a < doublex2; ++a)
                            newsrc[3 * doublex2 + a] = grad_r;
                        for (a = rx + 5; a < 11; ++a)
                            newsrc[4 * doublex2 + a] = grad_r;
                        w = s + 3;
                        u = 3;
                        y = 3 - s;
                    }
                    // 3×3 mean of the patch for rows 1 to 3 and columns 1 to 9, the only cells the
                    // row sums read.
                    for (b = 1; b < h - 1; b++)
                    {
                        i = b * doublex2;
                        for (a = 1; a < doublex2 - 1; a++)
                        {
                            j = i + a;
                            dst[j] = (newsrc[j - doublex2 - 1] + newsrc[j - doublex2] + newsrc[j - doublex2 + 1] +
                                      newsrc[j - 1] + newsrc[j] + newsrc[j + 1] +
                                      newsrc[j + doublex2 - 1] + newsrc[j + doublex2] + newsrc[j + doublex2 + 1]
                                      ) / 9f;
                        }
                    }
                    for (k = v + 5; k < w + 6; k++)	/*Horz Up*/
                        grad1 += dst[doublex2 + k];
                    for (k = t + 5; k < u + 6; k++)	/*Horz center*/
                        grad2 += dst[2 * doublex2 + k];
                    for (k = x + 5; k < y + 6; k++)	/*Horz Down*/
                        grad3 += dst[3 * doublex2 + k];
                }
                else		//不取阈值计算边缘
                {
                    for (k = v; k < w + 1; k++)	/*Horz Up*/
                        grad1 += me[i - stride + k];
                    for (k = t; k < u + 1; k++)	/*Horz center*/
                        grad2 += me[i + k];
                    for (k = x; k < y + 1; k++)	/*Horz Down*/
                        grad3 += me[i + stride + k];
                }

                // Same solution as the first pass, but the offset now moves the column.
                float denom = 2.0f * (grad_r - grad_l);
                if (order == 2)
                    gg.Add((grad1 + grad3 - 2.0f * grad2 + grad_r * (2 * u - w - y) - grad_l * (2 * t - v - x)) / denom);
                else
                    gg.Add(0f);
                new_y.Add((grad3 - grad1 + grad_r * (w - y) - grad_l * (v - x)) / denom);
                new_x.Add((2.0f * grad2 - grad_r * (1 + 2 * u) - grad_l * (1 - 2 * t)) / denom - gg[p] / 12.0f);
                right_means.Add(grad_r);
                left_means.Add(grad_l);

                // Only the column is refined here. Because the two pass conditions exclude each
                // other, a pixel appears in Edge at most once.
                _fptSubpixelEdge.Add(new PointF(_ptEdge[p].X - new_x[p], _ptEdge[p].Y));
            }
        }

        /// <summary>
        /// Simpler variant for a Bitmap: gradients come from raw bytes with no 3×3 smoothing, and
        /// the magnitude is Euclidean. Side levels and sums also use raw bytes, and there is no
        /// crowded-side patch step.
        /// </summary>
        public void Process(Bitmap source, int width, int height, int threshold, int order)
        {
            _ptEdge.Clear();
            _fptSubpixelEdge.Clear();
            // The byte copy comes from Functions.BitmapToBytesStride, and the stride from a
            // read-only lock that is released straight away. The width × height rectangle must lie
            // inside the bitmap for LockBits to succeed.
            byte[] src = ImageLib.Functions.Functions.BitmapToBytesStride(source);
            BitmapData bitmapData = source.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.ReadOnly, source.PixelFormat);
            int stride = bitmapData.Stride;
            source.UnlockBits(bitmapData);

            int x, y, j, s, t, u, v, w, p, k, row, col, wEnd, xEnd,
                i;

            int length = stride * height;

            double[] gx = new double[length];
            double[] gy = new double[length];
            double[] mgx = new double[length];
            double[] mgy = new double[length];
            double[] mag = new double[length];

            // Central differences start at 1 because there is no smoothing border. For example,
            // neighbours 10 and 16 give 0.5 * 6 = 3, and gx = 3 with gy = 4 gives mag 5.
            for (y = 1; y < height - 1; y++)
            {
                for (u = y * stride, x = 1; x < width - 1; x++)
                {
                    j = u + x;
                    gx[j] = 0.5 * (src[j + 1] - src[j - 1]);
                    gy[j] = 0.5 * (src[j + stride] - src[j - stride]);
                    mgx[j] = Math.Abs(gx[j]);
                    mgy[j] = Math.Abs(gy[j]);
                    mag[j] = Math.Sqrt(gx[j] * gx[j] + gy[j] * gy[j]);
                }
            }
            // Same first-pass candidate rule as the byte-array overload, applied to these raw
            // gradients.
            for (x = 2; x < width - 2; x++)
            {
                for (y = 5, p = y * stride + x; y < height - 5; y++, p += stride)
                {
                    if (mag[p] > threshold && mgy[p] >= mgx[p] && mgy[p] >= mgy[p - stride] && mgy[p] > mgy[p + stride])
                        _ptEdge.Add(new Point(x, y));

                }

            }

            List<float> new_x = new List<float>();
            List<float> new_y = new List<float>();
            List<float> gg = new List<float>();
            List<float> right_means = new List<float>();
            List<float> left_means = new List<float>();

            for (p = 0; p < _ptEdge.Count; ++p)
            {
                i = _ptEdge[p].Y * stride + _ptEdge[p].X;
                t = -1;
                u = 1;

                // The start offsets differ from the other overload. For s = 1 the left column
                // starts spanning 0 to 1 and the right -1 to 0; for s = -1 the left spans -1 to 0
                // and the right 0 to 1.
                if (gx[i] * gy[i] >= 0)
                {
                    s = 1;
                    v = 0;
                    y = 0;
                    row = -3;
                    col = 3;
                    w = 1;
                    x = -1;
                    wEnd = 4;
                    xEnd = -4;
                }
                else
                {
                    s = -1;
                    v = -1;
                    y = 1;
                    row = -4;
                    col = 4;
                    w = 0;
                    x = 0;
                    wEnd = 3;
                    xEnd = -3;
                }

                while (v > row && (mgy[i + v * stride - 1] >= mgy[i + (v - 1) * stride - 1]))
                    v--;
                while (w < wEnd && (mgy[i + w * stride - 1] >= mgy[i + (w + 1) * stride - 1]))
                    w++;
                while (t > -4 && (mgy[i + t * stride] >= mgy[i + (t - 1) * stride]))
                    t--;
                while (u < 4 && (mgy[i + u * stride] >= mgy[i + (u + 1) * stride]))
                    u++;
                while (x > xEnd && (mgy[i + x * stride + 1] >= mgy[i + (x - 1) * stride + 1]))
                    x--;
                while (y < col && (mgy[i + y * stride + 1] >= mgy[i + (y + 1) * stride + 1]))
                    y++;

                // Each side level averages two raw bytes in integer arithmetic before conversion
                // to float, so 3 and 4 give 3.
                float grad_r, grad_l;
                if (s > 0)
                {
                    grad_r = (src[i + u * stride] + src[i + y * stride + 1]) / 2;
                    grad_l = (src[i + v * stride - 1] + src[i + t * stride]) / 2;
                }
                else
                {
                    grad_r = (src[i + w * stride - 1] + src[i + u * stride]) / 2;
                    grad_l = (src[i + t * stride] + src[i + x * stride + 1]) / 2;
                }

                float grad1 = 0.0f;
                float grad2 = 0.0f;
                float grad3 = 0.0f;
                // Inclusive sums of raw bytes over each span.
                for (k = v; k <= w; k++)
                    grad1 += src[i + k * stride - 1];
                for (k = t; k <= u; k++)
                    grad2 += src[i + k * stride];
                for (k = x; k <= y; k++)
                    grad3 += src[i + k * stride + 1];

                // Equal side levels again give a zero denominator and an infinite or NaN offset.
                float denom = 2.0f * (grad_r - grad_l);
                if (order == 2)
                    gg.Add((grad1 + grad3 - 2.0f * grad2 + grad_r * (2 * u - w - y) - grad_l * (2 * t - v - x)) / denom);
                else
                    gg.Add(0f);
                new_y.Add((grad3 - grad1 + grad_r * (w - y) - grad_l * (v - x)) / denom);
                new_x.Add((2.0f * grad2 - grad_r * (1 + 2 * u) - grad_l * (1 - 2 * t)) / denom - gg[p] / 12.0f);
                right_means.Add(grad_r);
                left_means.Add(grad_l);

                _fptSubpixelEdge.Add(new PointF(_ptEdge[p].X, _ptEdge[p].Y - new_x[p]));
            }
            // The lists are emptied so the second pass indexes them from 0 again.
            _ptEdge.Clear();
            new_x.Clear();
            new_y.Clear();
            gg.Clear();
            right_means.Clear();
            left_means.Clear();

            // Second pass with the same rule as the other overload: the horizontal gradient
            // strictly dominates and the pixel peaks along its row.
            for (x = 5; x < width - 5; x++)
            {
                for (y = 2, p = y * stride + x; y < height - 2; y++, p += stride)
                {
                    if (mag[p] > threshold && mgx[p] > mgy[p] && mgx[p] >= mgx[p - 1] && mgx[p] > mgx[p + 1])
                        _ptEdge.Add(new Point(x, y));
                }
            }

            for (p = 0; p < _ptEdge.Count; ++p)
            {
                i = _ptEdge[p].Y * stride + _ptEdge[p].X;
                t = -1;
                u = 1;

                // Same start offsets as this overload's first pass, counted along the rows above,
                // at and below the point.
                if (gx[i] * gy[i] >= 0)
                {
                    s = 1;
                    v = 0;
                    y = 0;
                    row = -3;
                    col = 3;
                    w = 1;
                    x = -1;
                    wEnd = 4;
                    xEnd = -4;
                }
                else
                {
                    s = -1;
                    v = -1;
                    y = 1;
                    row = -4;
                    col = 4;
                    w = 0;
                    x = 0;
                    wEnd = 3;
                    xEnd = -3;
                }

                while (v > row && (mgx[i - stride + v] >= mgx[i - stride + v - 1]))
                    v--;
                while (w < wEnd && (mgx[i - stride + w] >= mgx[i - stride + w + 1]))
                    w++;
                while (t > -4 && (mgx[i + t] >= mgx[i + t - 1]))
                    t--;
                while (u < 4 && (mgx[i + u] >= mgx[i + u + 1]))
                    u++;
                while (x > xEnd && (mgx[i + stride + x] >= mgx[i + stride + x - 1]))
                    x--;
                while (y < col && (mgx[i + stride + y] >= mgx[i + stride + y + 1]))
                    y++;

                float grad_r, grad_l;
                if (s > 0)
                {
                    grad_r = (src[i + u] + src[i + stride + y]) / 2;
                    grad_l = (src[i - stride + v] + src[i + t]) / 2;
                }
                else
                {
                    grad_r = (src[i - stride + w] + src[i + u]) / 2;
                    grad_l = (src[i + t] + src[i + stride + x]) / 2;
                }

                float grad1 = 0.0f;
                float grad2 = 0.0f;
                float grad3 = 0.0f;
                for (k = v; k <= w; k++)
                    grad1 += src[i - stride + k];
                for (k = t; k <= u; k++)
                    grad2 += src[i + k];
                for (k = x; k <= y; k++)
                    grad3 += src[i + stride + k];

                // Same solution as before, but the result shifts only the column coordinate.
                float denom = 2.0f * (grad_r - grad_l);
                if (order == 2)
                    gg.Add((grad1 + grad3 - 2.0f * grad2 + grad_r * (2 * u - w - y) - grad_l * (2 * t - v - x)) / denom);
                else
                    gg.Add(0f);
                new_y.Add((grad3 - grad1 + grad_r * (w - y) - grad_l * (v - x)) / denom);
                new_x.Add((2.0f * grad2 - grad_r * (1 + 2 * u) - grad_l * (1 - 2 * t)) / denom - gg[p] / 12.0f);
                right_means.Add(grad_r);
                left_means.Add(grad_l);

                _fptSubpixelEdge.Add(new PointF(_ptEdge[p].X - new_x[p], _ptEdge[p].Y));
            }
        }
    }
}
