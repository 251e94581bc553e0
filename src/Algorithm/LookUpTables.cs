/*
 * Precomputes tables that later code can index instead of calling Math functions. They hold each
 * pixel's distance and polar angle around the image centre, cosine and sine for each whole degree,
 * a halving sequence, and a count of grid points per integer radius. All work happens in the
 * constructor, so the arrays are filled as soon as the object exists, and the properties return
 * those same arrays.
 */
using System;
using ImageLib.Params;

namespace ImageLib.Algorithm
{
    /// <summary>
    /// 查找表
    /// </summary>
    public class LookUpTables
    {
        /// <summary>
        /// 查找表： 距离映射表
        /// </summary>
        private double[] _lookupTableDistanceMap;

        /// <summary>
        /// 查找表：反正切
        /// </summary>
        private double[] _lookupTableAtan2;

        /// <summary>
        /// 查找表：余弦
        /// </summary>
        private double[] _lookupTableCos;

        /// <summary>
        /// 查找表：正弦
        /// </summary>
        private double[] _lookupTableSin;

        /// <summary>
        /// 查找表： 靶点实体 最小距离表
        /// </summary>
        private int[] _lookupTableEntry;

        /// <summary>
        /// 查找表： 距离直方图
        /// </summary>
        private int[] _lookupDistanceHisto;

        /// <summary>
        /// 查找表： 距离映射表
        /// </summary>
        public double[] LookupTableDistanceMap { get { return _lookupTableDistanceMap; } }
        
        /// <summary>
        /// 查找表：反正切
        /// </summary>
        public double[] LookupTableAtan2 { get { return _lookupTableAtan2; } }

        /// <summary>
        /// 查找表：余弦
        /// </summary>
        public double[] LookupTableCos { get { return _lookupTableCos; } }

        /// <summary>
        /// 查找表：正弦
        /// </summary>
        public double[] LookupTableSin { get { return _lookupTableSin; } }

        /// <summary>
        /// 查找表： 靶点实体 最小距离表
        /// </summary>
        public int[] LookUpTableEntry { get { return _lookupTableEntry; } }

        /// <summary>
        /// 构造方法
        /// </summary>
        public LookUpTables()
        {
            // Both per-pixel tables are row-major with index iy * CAMERA_RESOLUTION_X + ix,
            // matching the loop below.
            _lookupTableDistanceMap = new double[SystemParam.CAMERA_RESOLUTION_X * SystemParam.CAMERA_RESOLUTION_Y];
            _lookupTableAtan2 = new double[SystemParam.CAMERA_RESOLUTION_X * SystemParam.CAMERA_RESOLUTION_Y];
            _lookupTableCos = new double[SystemParam.MAX_ANGLES * 2];
            _lookupTableSin = new double[SystemParam.MAX_ANGLES * 2];
            _lookupTableEntry = new int[7];
            // The size is sqrt(400² + 400²) + 0.5 = 566.18, truncated to 566, so every truncated
            // distance from the 800×800 loop below is a valid index; the largest, at a corner, is
            // 565.
            _lookupDistanceHisto = new int[(int)(Math.Sqrt(400.0 * 400.0 + 400.0 * 400.0) + 0.5)];

            int x = SystemParam.CAMERA_RESOLUTION_X / 2;
            int y = SystemParam.CAMERA_RESOLUTION_Y / 2;

            // 求各种的查表信息
            // 求图像中各个点到中心的距离和位置角
            for (int iy = 0; iy < SystemParam.CAMERA_RESOLUTION_Y; iy++)
            {
                for (int ix = 0; ix < SystemParam.CAMERA_RESOLUTION_X; ix++)
                {
                    _lookupTableDistanceMap[iy * SystemParam.CAMERA_RESOLUTION_X + ix] = Math.Sqrt((y - iy) * (y - iy) + (x - ix) * (x - ix));

                    double angle = 0, radtodeg = 180.0 / Math.PI;
                    // The row difference is taken as y - iy, so angles run counter-clockwise with
                    // up as 90°. For example, one row above the centre gives Atan2(1, 0) = 90, and
                    // one row below gives -90, shifted to 270, keeping every value in [0, 360).
                    angle = Math.Atan2(y - iy, ix - x) * radtodeg;
                    if (angle < 0.0)
                    {
                        angle = 360.0 + angle;
                    }
                    _lookupTableAtan2[iy * SystemParam.CAMERA_RESOLUTION_X + ix] = angle;
                }
            }

            // 求各度角度的余弦、正弦值
            for (int i = 0; i < SystemParam.MAX_ANGLES * 2; i++)
            {
                double rad;
                // Index i is the angle in whole degrees, from 0 to 2 * MAX_ANGLES - 1.
                rad = i * Math.PI / 180.0;
                _lookupTableCos[i] = Math.Cos(rad);
                _lookupTableSin[i] = Math.Sin(rad);
            }

            // Each entry is the previous one halved by integer division: 36, 18, 9, 4, 2, 1, 0.
            _lookupTableEntry[0] = 36;
            for (int i = 1; i < 7; i++)
                _lookupTableEntry[i] = _lookupTableEntry[i - 1] / 2;

            // x and y are reused as the centre of an 800×800 grid; each point's distance is
            // truncated and counted, so _lookupDistanceHisto[r] holds the number of points with
            // distance in [r, r+1).
            x = 400;
            y = 400;
            int t1 = 0;
            int t2 = 0;
            int t3 = 0;

            for (int iy = 0; iy < 800; iy++)
                for (int ix = 0; ix < 800; ix++)
                {
                    t1 = x - ix;
                    t2 = y - iy;
                    t3 = (int)Math.Sqrt(t1 * t1 + t2 * t2);
                    _lookupDistanceHisto[t3] += 1;
                }

        }
    }
}
