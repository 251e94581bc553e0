/*
 * Estimates how far the template is rotated relative to the search image at a known match
 * position. It builds an angular intensity profile for each image from pixels in a ring around the
 * template center and smooths both profiles. It then finds the circular shift with the highest
 * squared normalized correlation, first over even shifts and then at the best shift and its two
 * neighbors. The result, measured in profile bins, is left in Angle.
 */
using System;
using System.Windows.Forms;
using ImageLib.Params;

namespace ImageLib.Algorithm
{
    public class RotationAngle
    {
        private int _angle;

        public int Angle
        {
            get { return _angle; }
        }

        public RotationAngle()
        {
            _angle = 0;
        }

        /// <summary>
        /// matchX and matchY give the template's top-left corner in the search image. dMinRadius is
        /// a fraction of the template's half-diagonal, and pixels closer to the center than that
        /// are ignored.
        /// </summary>
        public unsafe void Process(byte* pSearch, int searchWidth, int searchHeight, int searchStride, byte* pTemplate, int templateWidth, int templateHeight, int templateStride, int matchX, int matchY,
                                   double dMinRadius, int[] lookupDistanceMap, double[] lookupAtan2)
        {
            int x, y;
            int anglePrecision = 2;
            int cameraRes = SystemParam.CAMERA_RESOLUTION_X;
            int capacity = (SystemParam.MAX_ANGLES * 2);
            double foreground_sum_i_square = 0D;
            double background_sum_i_square = 0D;
            double i_sum = 0D;
            double r = 0D;
            double maxR = 0.0D;
            int tCenterX = templateWidth / 2;
            int tCenterY = templateHeight / 2;
            // startX and startY place the template center at the middle of the camera-sized lookup
            // tables, which are indexed with CAMERA_RESOLUTION_X as the row length.
            int startX = SystemParam.CAMERA_RESOLUTION_X / 2 - tCenterX;
            int startY = SystemParam.CAMERA_RESOLUTION_Y / 2 - tCenterY;
            // maxDist is the half-diagonal; for example, it is 30 for a 48x36 template (half sizes
            // 24 and 18).
            int maxDist = (int)Math.Sqrt(tCenterX * tCenterX + tCenterY * tCenterY);
            int[] foreground = new int[capacity];
            int[] background = new int[capacity];
            int[] backgroundLP = new int[capacity];
            int[] foregroundLP = new int[capacity];
            int[] pointsInAngle = new int[capacity];
            double minRadius = dMinRadius * maxDist;
            double angleValue = 0D;
            int angleIndex = 0;
            _angle = 0;    // where no shift correlates (a black image) no turn, not an earlier call's
            for (y = 1; y < templateHeight - 1; y++)
            {
                for (x = 1; x < templateWidth; x++)
                {
                    int dist = lookupDistanceMap[(y + startY) * cameraRes + (x + startX)];
                    // Only pixels strictly between minRadius and maxDist contribute, which leaves
                    // out the corners and the central area.
                    if (dist < maxDist && dist > minRadius)
                    {
                        byte i1 = pSearch[(matchY + y) * searchStride + (matchX + x)];
                        byte i2 = pTemplate[y * templateStride + x];
                        //atan2 based on actual distance
                        angleValue = lookupAtan2[(y + startY) * cameraRes + (x + startX)];
                        //if atan2 returns negative number it back % 360 degree
                        if (angleValue < 0.0D)
                            angleValue = (Math.PI) + (Math.PI + angleValue);
                        // The bin is the integer part of the looked-up angle, and the search and
                        // template values at the same pixel go into the same bin.
                        angleIndex = (int)angleValue;
                        //Accumulate cummulative values
                        foreground[angleIndex] += i1;
                        background[angleIndex] += i2;
                        pointsInAngle[angleIndex]++;
                    }
                }
            }

            // Each bin becomes the integer mean of its pixels; empty bins stay 0.
            for (y = 0; y < capacity; y++)
            {
                if (pointsInAngle[y] > 0)
                {
                    foreground[y] /= pointsInAngle[y];
                    background[y] /= pointsInAngle[y];
                }
            }

            // The two end bins are averaged once from the unsmoothed profile, while the inner bins
            // are smoothed in every pass.
            backgroundLP[0] = (background[0] + background[1] + background[2]) / 3;
            foregroundLP[0] = (foreground[0] + foreground[1] + foreground[2]) / 3;
            backgroundLP[capacity - 1] = (background[capacity - 3] + background[capacity - 2] + background[capacity - 1]) / 3;
            foregroundLP[capacity - 1] = (foreground[capacity - 3] + foreground[capacity - 2] + foreground[capacity - 1]) / 3;
            // Applies two passes of a three-bin moving average; copying the result back lets the
            // second pass smooth the first pass's output.
            for (y = 0; y < anglePrecision; y++)
            {
                for (x = 1; x < capacity - 1; x++)
                {

                    backgroundLP[x] = (background[x - 1] + background[x] + background[x + 1]) / 3;
                    foregroundLP[x] = (foreground[x - 1] + foreground[x] + foreground[x + 1]) / 3;
                }
                if (anglePrecision > 1)
                {
                    Array.Copy(backgroundLP, background, capacity);
                    Array.Copy(foregroundLP, foreground, capacity);
                }
            }


            for (x = 0; x < capacity; x++)
            {
                foreground_sum_i_square += foregroundLP[x] * foregroundLP[x];
                background_sum_i_square += backgroundLP[x] * backgroundLP[x];
            }

            //pSearch extension for rotation check
            for (y = 0; y < capacity; y += 2)  // y == angle of rotation
            {
                i_sum = 0D;
                int j = 0;
                // Shift y pairs template bin j with search bin (j + y) mod capacity, so template
                // bin capacity-1 meets search bin y-1.
                for (x = y; x < capacity + y; x++, j++)
                {
                    int newx = x % capacity;
                    i_sum += backgroundLP[j] * foregroundLP[newx];
                }
                // r is the squared normalized correlation, between 0 and 1, so a perfect match
                // scores 1 whatever the sign of the correlation.
                r = (i_sum * i_sum) / (foreground_sum_i_square * background_sum_i_square);
                if (maxR < r)
                {
                    maxR = r;
                    _angle = y;
                }
            }
            //fine tuning angle
            int[] rangeAngle = new int[3];
            // The fine search tries the coarse angle and its two neighbors, wrapping at the ends.
            // A coarse 0 tests capacity-1, 0 and 1; otherwise, for example, 6 tests 5, 6 and 7.
            if (_angle == 0)
            {
                rangeAngle[0] = capacity - 1;
                rangeAngle[1] = 0;
                rangeAngle[2] = 1;
            }
            else if (_angle == (capacity - 1))
            {
                rangeAngle[0] = capacity - 2;
                rangeAngle[1] = capacity - 1;
                rangeAngle[2] = 0;
            }
            else
            {
                rangeAngle[0] = Angle - 1;
                rangeAngle[1] = Angle;
                rangeAngle[2] = Angle + 1;
            }
            // maxR is reset so that the best of the three candidates replaces the coarse result.
            maxR = 0D;
            for (x = 0; x < 3; x++)
            {
                i_sum = 0D;
                int j = 0;
                for (y = rangeAngle[x]; y < capacity + rangeAngle[x]; y++, j++)
                {
                    int newx = y % capacity;
                    i_sum += backgroundLP[j] * foregroundLP[newx];
                }
                r = (i_sum * i_sum) / (foreground_sum_i_square * background_sum_i_square);
                if (maxR < r)
                {
                    maxR = r;
                    _angle = rangeAngle[x];
                }
            }
        }
    }
}
