/*
 * Finds edge pixels in a grey image from central-difference gradients and moves each to a subpixel
 * position. Both Process overloads run the same two passes. The first pass keeps pixels whose
 * vertical gradient dominates and peaks down the column, and shifts them in Y. The second keeps
 * pixels whose horizontal gradient dominates and peaks along the row, and shifts them in X. For
 * each pixel, three short windows are grown until gradient magnitude stops falling, and the side
 * intensities and window sums give the offset. Edge returns one list holding the first-pass points
 * and then the second-pass points.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;

namespace ImageLib.Algorithm
{
    public class SubpixelEdgeDetect_PAE
    {
        /// <summary>
        /// Holds the integer candidates of one pass at a time, while _fptSubpixelEdge collects the
        /// results of both passes.
        /// </summary>
        private List<Point> _ptEdge = new List<Point>();
        private List<PointF> _fptSubpixelEdge = new List<PointF>();
        public List<PointF> Edge               //得到边缘点
        {
            get { return _fptSubpixelEdge; }
        }

        public SubpixelEdgeDetect_PAE()
        {
            _ptEdge.Clear();
            _fptSubpixelEdge.Clear();
        }

        //Subpiexl Edge Detection Based on Polynomial Space Approximation

        public void Process(Byte[] src, int width, int height, int stride, int threshold, int order)
        {
            // src is read one byte per pixel, with rows stride bytes apart, and needs at least
            // stride*height bytes. threshold is compared with |gx|+|gy|. Only order 2 adds the
            // second-order correction.
            _ptEdge.Clear();
            _fptSubpixelEdge.Clear();
            int i, j, k, l, m, n, p, q, s;
            Int32 size = stride * height;
            // fps and fpt hold the x and y central differences, fpm and fpn their absolute values,
            // fpp their sum, and fmr a float copy of src. Each array is zero outside the region
            // its loop fills.
            float[] fps = new float[size];
            float[] fpt = new float[size];
            float[] fpm = new float[size];
            float[] fpn = new float[size];
            float[] fpp = new float[size];                          //边缘强度图像
            float[] fmr = new float[size];


            for (i = 1; i < height - 1; i++)
            {
                k = i * stride;
                for (j = 1; j < width - 1; j++)
                {
                    l = k + j;
                    fmr[l] = src[l];
                }
            }
            //计算x方向和y方向的梯度
            for (i = 2; i < height - 2; i++)
            {
                k = i * stride;
                for (j = 2; j < width - 2; j++)
                {
                    l = k + j;

                    // Half the difference of the two neighbours, e.g. 40 on the left and 100 on
                    // the right give 30. Gradients exist only for rows and columns 2 to size-3.
                    fps[l] = (float)(fmr[l + 1] - fmr[l - 1]) * 0.5f;//x方向梯度，矩阵transform
                    fpt[l] = (float)(fmr[l + stride] - fmr[l - stride]) * 0.5f;//y方向梯度
                    fpm[l] = Math.Abs(fps[l]);
                    fpn[l] = Math.Abs(fpt[l]);
                    fpp[l] = Math.Abs(fps[l]) + Math.Abs(fpt[l]);//梯度模 |(Gx1,Gy1)|+|(Gx2,Gy2)|
                }
            }

            // 边缘强度图中大于阈值的地方找到一个x的边缘点
            for (j = 2; j < width - 2; j++)
            {
                // Columns are the outer loop, so candidates come out column by column. Rows run
                // from 5 to height-6, so window walks that reach four rows away stay in the image.
                // A candidate needs |gy| >= |gx|, and |gy| at least as large as the pixel above
                // and strictly larger than the pixel below. Of two equal peaks stacked vertically,
                // only the lower one is kept.
                for (i = 5; i < height - 5; i++)
                {
                    l = i * stride + j;
                    if (fpp[l] > threshold && fpn[l] >= fpm[l] && fpn[l] >= fpn[l - stride] && fpn[l] > fpn[l + stride])
                        _ptEdge.Add(new Point(j, i));
                }
            }
            // as1 and bs are the grey levels taken for the two sides of the edge. cs, ds and es
            // are grey sums over the windows in the column to the left, the pixel's own column and
            // the column to the right, and gs is twice the contrast.
            Single as1, bs, cs, ds, es, gs;
            int p1, q1, s1, q1Limit, p1Limit, sLimit, s1Limit;
            List<float> fds = new List<float>();
            List<float> fes = new List<float>();
            List<float> fns = new List<float>();
            List<float> fps1 = new List<float>();
            List<float> fqs = new List<float>();
            for (n = 0; n < _ptEdge.Count; n++)
            {
                l = _ptEdge[n].Y * stride + _ptEdge[n].X;
                p = 1;
                q = -1;
                // The sign of gx*gy sets the offset of the side windows. With m = 1 the left
                // column may span rows -3 to +4 and the right column -4 to +3; with m = -1 it is
                // the reverse. The centre window spans at most -4 to +4. A zero product counts as
                // m = 1.
                if (fps[l] * fpt[l] >= 0)
                {
                    m = 1;
                    q1 = 0;
                    p1 = 1;
                    s = -1;
                    s1 = 0;
                    q1Limit = -3;
                    p1Limit = 4;
                    sLimit = -4;
                    s1Limit = 3;
                }
                else
                {
                    m = -1;
                    q1 = -1;
                    p1 = 0;
                    s = 0;
                    s1 = 1;
                    q1Limit = -4;
                    p1Limit = 3;
                    sLimit = -3;
                    s1Limit = 4;
                }

                // Each window end moves outward one row at a time while |gy| there is at least the
                // value one row further out. It stops at the first rise or at its limit, e.g. |gy|
                // of 50, 0, 0, 0 going upward moves q from -1 to -4.
                while (q1 > q1Limit && fpn[l + stride * q1 - 1] >= fpn[l + stride * (q1 - 1) - 1])
                    q1--;
                while (p1 < p1Limit && fpn[l + stride * p1 - 1] >= fpn[l + stride * (p1 + 1) - 1])
                    p1++;
                while (q > -4 && fpn[l + stride * q] >= fpn[l + stride * (q - 1)])
                    q--;
                while (p < 4 && fpn[l + stride * p] >= fpn[l + stride * (p + 1)])
                    p++;
                while (s > sLimit && fpn[l + stride * s + 1] >= fpn[l + stride * (s - 1) + 1])
                    s--;
                while (s1 < s1Limit && fpn[l + stride * s1 + 1] >= fpn[l + stride * (s1 + 1) + 1])
                    s1++;

                // With m > 0, as1 comes from the lower ends of the centre and right windows, and
                // bs from the upper ends of the left and centre windows. With m < 0, as1 comes
                // from the lower ends of the left and centre windows, and bs from the upper ends
                // of the centre and right windows.
                if (m > 0)
                {
                    as1 = (fmr[l + stride * p] + fmr[l + stride * s1 + 1]) / 2;
                    bs = (fmr[l + stride * q1 - 1] + fmr[l + stride * q]) / 2;
                }
                else
                {
                    as1 = (fmr[l + stride * p1 - 1] + fmr[l + stride * p]) / 2;
                    bs = (fmr[l + stride * q] + fmr[l + stride * s + 1]) / 2;
                }
                cs = 0.0f;
                ds = 0.0f;
                es = 0.0f;
                // Sums include both ends of each window. They read src while as1 and bs read fmr,
                // and the two hold the same values in the interior.
                for (i = q1; i < p1 + 1; i++)
                    cs += src[l + stride * i - 1];
                for (j = q; j < p + 1; j++)
                    ds += src[l + stride * j];
                for (k = s; k < s1 + 1; k++)
                    es += src[l + stride * k + 1];
                // If as1 equals bs, gs is zero, and the float divisions give infinity or NaN
                // without throwing, which then reaches the output coordinate.
                gs = 2 * (as1 - bs);

                // fps1 is a second-order term built from all three windows, and fns subtracts a
                // twelfth of it. With any other order it is zero, so fns depends only on the
                // centre sum and the two sides.
                if (order == 2)
                {
                    fps1.Add((cs + es - 2 * ds + as1 * (2 * p - p1 - s1) - bs * (2 * q - q1 - s)) / gs);
                }
                else
                {
                    fps1.Add(0.0f);
                }

                fds.Add((es - cs + as1 * (p1 - s1) - bs * (q1 - s)) / gs);
                //计算半像素边缘
                fns.Add((2 * ds - as1 * (1 + 2 * p) - bs * (1 - 2 * q)) / gs - fps1[n] / 12);
                fqs.Add(as1);
                fes.Add(bs);

                // Worked case with order not 2: the centre window spans rows -4..4, with rows
                // -4..-1 at 0 and rows 0..4 at 100, so as1 = 100 and bs = 0. Then ds = 500, gs =
                // 200 and fns = (1000 - 100*9 - 0)/200 = 0.5, which places the point at Y-0.5,
                // midway between the dark and bright rows.
                _fptSubpixelEdge.Add(new PointF(_ptEdge[n].X, _ptEdge[n].Y - fns[n]));

            }
            _ptEdge.Clear();   //处理完边缘上的x点要清一下，避免影响y点的处理
            // fps1[n] and fns[n] are read by index in step with _ptEdge, so these lists must also
            // start empty for the second pass.
            fns.Clear();
            fds.Clear();
            fps1.Clear();
            fqs.Clear();
            fes.Clear();


            //处理y边缘点
            for (j = 5; j < width - 5; j++)
            {
                // Mirrors the first pass with rows and columns swapped. Columns 5 to width-6 keep
                // the walks inside the image. A candidate needs |gx| strictly above |gy|, since
                // ties went to the first pass, and |gx| at least the left neighbour and strictly
                // above the right one.
                for (i = 2; i < height - 2; i++)
                {
                    l = i * stride + j;
                    if (fpp[l] > threshold && fpm[l] > fpn[l] && fpm[l] >= fpm[l - 1] && fpm[l] > fpm[l + 1])
                        _ptEdge.Add(new Point(j, i));
                }
            }
            for (n = 0; n < _ptEdge.Count; n++)//边缘方向的判断和行列扫描码的计算
            {
                // Here the windows run along the row above (cs), the pixel's own row (ds) and the
                // row below (es), and offsets count columns.
                l = _ptEdge[n].Y * stride + _ptEdge[n].X;
                p = 1;
                q = -1;
                if (fps[l] * fpt[l] >= 0)
                {
                    m = 1;
                    q1 = 0;
                    p1 = 1;
                    s = -1;
                    s1 = 0;
                    q1Limit = -3;
                    p1Limit = 4;
                    sLimit = -4;
                    s1Limit = 3;
                }
                else
                {
                    m = -1;
                    q1 = -1;
                    p1 = 0;
                    s = 0;
                    s1 = 1;
                    q1Limit = -4;
                    p1Limit = 3;
                    sLimit = -3;
                    s1Limit = 4;
                }

                while (q1 > q1Limit && fpm[l - stride + q1] >= fpm[l - stride + (q1 - 1)])
                    q1--;
                while (p1 < p1Limit && fpm[l - stride + p1] >= fpm[l - stride + (p1 + 1)])
                    p1++;
                while (q > -4 && fpm[l + q] >= fpm[l + (q - 1)])
                    q--;
                while (p < 4 && fpm[l + p] >= fpm[l + (p + 1)])
                    p++;
                while (s > sLimit && fpm[l + stride + s] >= fpm[l + stride + (s - 1)])
                    s--;
                while (s1 < s1Limit && fpm[l + stride + s1] >= fpm[l + stride + (s1 + 1)])
                    s1++;

                if (m > 0)
                {
                    as1 = (fmr[l + p] + fmr[l + stride + s1]) / 2;
                    bs = (fmr[l - stride + q1] + fmr[l + q]) / 2;
                }
                else
                {
                    as1 = (fmr[l - stride + p1] + fmr[l + p]) / 2;
                    bs = (fmr[l + q] + fmr[l + stride + s]) / 2;
                }
                cs = 0.0f;
                ds = 0.0f;
                es = 0.0f;
                for (i = q1; i < p1 + 1; i++)
                    cs += src[l - stride + i];
                for (j = q; j < p + 1; j++)
                    ds += src[j + l];
                for (k = s; k < 1 + s1; k++)
                    es += src[l + stride + k];
                gs = 2 * (as1 - bs);
                if (order == 2)
                {
                    fps1.Add((cs + es - 2 * ds + as1 * (2 * p - p1 - s1) - bs * (2 * q - q1 - s)) / gs);
                }
                else
                {
                    fps1.Add(0.0f);
                }
                fds.Add((es - cs + as1 * (p1 - s1) - bs * (q1 - s)) / gs);
                fns.Add((2 * ds - as1 * (1 + 2 * p) - bs * (1 - 2 * q)) / gs - fps1[n] / 12);
                fqs.Add(as1);
                fes.Add(bs);
                // The offset moves the point in X, e.g. fns = 0.5 places it half a column left of
                // the candidate.
                _fptSubpixelEdge.Add(new PointF(_ptEdge[n].X - fns[n], _ptEdge[n].Y));
            }


        }

        /// <summary>
        /// Bitmap entry point. It gets bytes from BitmapToBytesStride and locks the bits only to
        /// read Stride, then runs the same two passes with double gradients. The indexing treats
        /// each byte as one pixel. Gradients cover rows and columns 1 to size-2, and threshold is
        /// compared with the Euclidean gradient length, e.g. gx = 30 and gy = 40 give 50 rather
        /// than 70.
        /// </summary>
        public void Process(
            System.Drawing.Bitmap source,
            int width,
            int height,
            int threshold,
            int order)
        {
            _ptEdge.Clear();
            _fptSubpixelEdge.Clear();
            byte[] src = ImageLib.Functions.Functions.BitmapToBytesStride(source);
            // The rectangle uses the caller's width and height, and the lock is released at once
            // because only Stride is needed.
            BitmapData srcBMD = source.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.ReadOnly, source.PixelFormat);
            int stride = srcBMD.Stride;
            source.UnlockBits(srcBMD);

            int i, j, k, l, m, n, p, q, s;
            int size = stride * height;
            double[] fps = new double[size];
            double[] fpt = new double[size];
            double[] fpm = new double[size];
            double[] fpn = new double[size];
            double[] fpp = new double[size];

            for (i = 1; i < height - 1; i++)
            {
                k = i * stride;
                for (j = 1; j < width - 1; j++)
                {
                    l = k + j;
                    fps[l] = 0.5 * (src[l + 1] - src[l - 1]);
                    fpt[l] = 0.5 * (src[l + stride] - src[l - stride]);
                    fpm[l] = Math.Abs(fps[l]);
                    fpn[l] = Math.Abs(fpt[l]);
                    fpp[l] = Math.Sqrt(fps[l] * fps[l] + fpt[l] * fpt[l]);
                }
            }

            for (j = 2; j < width - 2; j++)
            {
                for (i = 5; i < height - 5; i++)
                {
                    l = i * stride + j;
                    // Same candidate rule as the byte-array overload, but fpp here is the
                    // Euclidean length, so a threshold tuned for that overload keeps fewer pixels.
                    if (fpp[l] > threshold && fpn[l] >= fpm[l] && fpn[l] >= fpn[l - stride] && fpn[l] > fpn[l + stride])
                        _ptEdge.Add(new Point(j, i));
                }
            }

            float as1, bs, cs, ds, es, gs;
            int p1, q1, s1, q1Limit, p1Limit, sLimit, s1Limit;
            List<float> fds = new List<float>();
            List<float> fes = new List<float>();
            List<float> fns = new List<float>();
            List<float> fps1 = new List<float>();
            List<float> fqs = new List<float>();
            for (n = 0; n < _ptEdge.Count; n++)
            {
                l = _ptEdge[n].Y * stride + _ptEdge[n].X;
                p = 1;
                q = -1;

                if (fps[l] * fpt[l] >= 0)
                {
                    m = 1;
                    q1 = 0;
                    p1 = 1;
                    s = -1;
                    s1 = 0;
                    q1Limit = -3;
                    p1Limit = 4;
                    sLimit = -4;
                    s1Limit = 3;
                }
                else
                {
                    m = -1;
                    q1 = -1;
                    p1 = 0;
                    s = 0;
                    s1 = 1;
                    q1Limit = -4;
                    p1Limit = 3;
                    sLimit = -3;
                    s1Limit = 4;
                }

                while (q1 > q1Limit && fpn[l + stride * q1 - 1] >= fpn[l + stride * (q1 - 1) - 1])
                    q1--;
                while (p1 < p1Limit && fpn[l + stride * p1 - 1] >= fpn[l + stride * (p1 + 1) - 1])
                    p1++;
                while (q > -4 && fpn[l + stride * q] >= fpn[l + stride * (q - 1)])
                    q--;
                while (p < 4 && fpn[l + stride * p] >= fpn[l + stride * (p + 1)])
                    p++;
                while (s > sLimit && fpn[l + stride * s + 1] >= fpn[l + stride * (s - 1) + 1])
                    s--;
                while (s1 < s1Limit && fpn[l + stride * s1 + 1] >= fpn[l + stride * (s1 + 1) + 1])
                    s1++;

                if (m > 0)
                {
                    // The byte sum is divided by the int 2 before the float assignment, so 101 and
                    // 100 give 100, where the byte-array overload's float fmr gives 100.5.
                    as1 = (src[l + stride * p] + src[l + stride * s1 + 1]) / 2;
                    bs = (src[l + stride * q1 - 1] + src[l + stride * q]) / 2;
                }
                else
                {
                    as1 = (src[l + stride * p1 - 1] + src[l + stride * p]) / 2;
                    bs = (src[l + stride * q] + src[l + stride * s + 1]) / 2;
                }
                cs = 0.0f;
                ds = 0.0f;
                es = 0.0f;
                for (i = q1; i < p1 + 1; i++)
                    cs += src[l + stride * i - 1];
                for (j = q; j < p + 1; j++)
                    ds += src[l + stride * j];
                for (k = s; k < s1 + 1; k++)
                    es += src[l + stride * k + 1];
                gs = 2 * (as1 - bs);

                if (order == 2)
                {
                    fps1.Add((cs + es - 2 * ds + as1 * (2 * p - p1 - s1) - bs * (2 * q - q1 - s)) / gs);
                }
                else
                {
                    fps1.Add(0.0f);
                }

                fds.Add((es - cs + as1 * (p1 - s1) - bs * (q1 - s)) / gs);
                //计算半像素边缘
                fns.Add((2 * ds - as1 * (1 + 2 * p) - bs * (1 - 2 * q)) / gs - fps1[n] / 12);
                fqs.Add(as1);
                fes.Add(bs);

                // First-pass points move in Y and are appended before any second-pass point.
                _fptSubpixelEdge.Add(new PointF(_ptEdge[n].X, _ptEdge[n].Y - fns[n]));

            }
            _ptEdge.Clear();   //处理完边缘上的x点要清一下，避免影响y点的处理
            fns.Clear();
            fds.Clear();
            fps1.Clear();
            fqs.Clear();
            fes.Clear();


            for (j = 5; j < width - 5; j++)
            {
                for (i = 2; i < height - 2; i++)
                {
                    l = i * stride + j;
                    // A pixel with |gx| equal to |gy| can only enter the first pass, as the
                    // comparison here is strict.
                    if (fpp[l] > threshold && fpm[l] > fpn[l] && fpm[l] >= fpm[l - 1] && fpm[l] > fpm[l + 1])
                        _ptEdge.Add(new Point(j, i));
                }
            }
            for (n = 0; n < _ptEdge.Count; n++)
            {
                l = _ptEdge[n].Y * stride + _ptEdge[n].X;
                p = 1;
                q = -1;

                if (fps[l] * fpt[l] >= 0)
                {
                    m = 1;
                    q1 = 0;
                    p1 = 1;
                    s = -1;
                    s1 = 0;
                    q1Limit = -3;
                    p1Limit = 4;
                    sLimit = -4;
                    s1Limit = 3;
                }
                else
                {
                    m = -1;
                    q1 = -1;
                    p1 = 0;
                    s = 0;
                    s1 = 1;
                    q1Limit = -4;
                    p1Limit = 3;
                    sLimit = -3;
                    s1Limit = 4;
                }

                while (q1 > q1Limit && fpm[l - stride + q1] >= fpm[l - stride + (q1 - 1)])
                    q1--;
                while (p1 < p1Limit && fpm[l - stride + p1] >= fpm[l - stride + (p1 + 1)])
                    p1++;
                while (q > -4 && fpm[l + q] >= fpm[l + (q - 1)])
                    q--;
                while (p < 4 && fpm[l + p] >= fpm[l + (p + 1)])
                    p++;
                while (s > sLimit && fpm[l + stride + s] >= fpm[l + stride + (s - 1)])
                    s--;
                while (s1 < s1Limit && fpm[l + stride + s1] >= fpm[l + stride + (s1 + 1)])
                    s1++;

                if (m > 0)
                {
                    // The sides are again truncated by integer division, as in the first pass.
                    as1 = (src[l + p] + src[l + stride + s1]) / 2;
                    bs = (src[l - stride + q1] + src[l + q]) / 2;
                }
                else
                {
                    as1 = (src[l - stride + p1] + src[l + p]) / 2;
                    bs = (src[l + q] + src[l + stride + s]) / 2;
                }
                cs = 0.0f;
                ds = 0.0f;
                es = 0.0f;
                for (i = q1; i < p1 + 1; i++)
                    cs += src[l - stride + i];
                for (j = q; j < p + 1; j++)
                    ds += src[j + l];
                for (k = s; k < 1 + s1; k++)
                    es += src[l + stride + k];
                gs = 2 * (as1 - bs);
                if (order == 2)
                {
                    fps1.Add((cs + es - 2 * ds + as1 * (2 * p - p1 - s1) - bs * (2 * q - q1 - s)) / gs);
                }
                else
                {
                    fps1.Add(0.0f);
                }
                fds.Add((es - cs + as1 * (p1 - s1) - bs * (q1 - s)) / gs);
                fns.Add((2 * ds - as1 * (1 + 2 * p) - bs * (1 - 2 * q)) / gs - fps1[n] / 12);
                fqs.Add(as1);
                fes.Add(bs);
                // The offset moves the point in X. The entry lands after all first-pass points in
                // the same Edge list.
                _fptSubpixelEdge.Add(new PointF(_ptEdge[n].X - fns[n], _ptEdge[n].Y));
            }
        }
    }
}
