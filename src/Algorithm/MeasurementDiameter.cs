/*
 * Measures a circle's diameter from a bitmap. The bitmap is copied with its row stride, rejected
 * if its strongest gradient is too weak, and passed through a Canny edge pass. Edge points inside
 * a ring centered at (OuterRadius, OuterRadius) are sorted into whole-degree bins, one point per
 * bin. The binned points are then fitted with RANSAC. The fit is accepted only if enough points
 * lie within 3 pixels of the circle and the diameter falls inside the Min/MaxThreshold range.
 * Outcomes are written into workParam and an error code is returned.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using ImageLib.Params;
using ImageLib.EnumType;

namespace ImageLib.Algorithm
{
    /// <summary>
    /// Holds only constants, so each call works only from the bitmap and workParam and reports back
    /// through workParam.
    /// </summary>
    public class MeasurementDiameter
    {
        /// <summary>
        /// Lower bound on EdgeMagnitude.MaxMagnitude; an image whose strongest gradient is below 50
        /// is rejected before the Canny pass runs.
        /// </summary>
        private const int EDGE_THRESHOLD = 50;
        /// <summary>
        /// Number of one-degree angle bins around the ring center; an angle of 360 is folded into
        /// bin 0.
        /// </summary>
        private const int MAX_DEGREE = 360;
        /// <summary>
        /// Sentinel center coordinates written to workParam when no acceptable circle is found; -3
        /// lies outside any image.
        /// </summary>
        private const int INVALID_CIRCLE_CENTERX = -3;
        private const int INVALID_CIRCLE_CENTERY = -3;

        /// <summary>
        /// Returns ERROR_NONE on success, with CircleCenterX/Y, CircleRadius, ResultValue (the
        /// diameter) and IsResult set. Each failure returns its own error code, and only the
        /// circle-fit failures also reset the center fields.
        /// </summary>
        public ERROR_MESSAGE Process_Ransac_Fitting(Bitmap originImage, Work workParam)
        {
            // Cleared first so that points from a previous call are gone even when the method
            // returns early.
            workParam.ResultPoints.Clear();
            if (originImage == null)
            {
                return ERROR_MESSAGE.ERROR_IMAGE_NULL;
            }
            int ImageWidth = originImage.Width;
            int ImageHeight = originImage.Height;

            if (originImage.Width <= 0 || originImage.Height <= 0)
            {
                return ERROR_MESSAGE.ERROR_IMAGE_SIZE;
            }
            int Offset;
            System.Drawing.Imaging.BitmapData data;
            // The lock is used only to read Stride, the bytes per row including padding; the
            // pixels themselves are copied separately below.
            data = originImage.LockBits(new System.Drawing.Rectangle(0, 0, originImage.Width, originImage.Height), System.Drawing.Imaging.ImageLockMode.ReadOnly, originImage.PixelFormat);
            Offset = data.Stride;
            originImage.UnlockBits(data);

            // The buffer keeps the stride layout, so pixel (x, y) sits at y * Offset + x, which
            // matches the Offset passed to both edge passes.
            byte[] originImageBuffer = ImageLib.Functions.Functions.BitmapToBytesStride(originImage);
            List<Point> EdgePoints = new List<Point>();

            EdgeMagnitude edgeMagnitude = new EdgeMagnitude();
            edgeMagnitude.Process(originImageBuffer, ImageWidth, ImageHeight, Offset, 0, 0, ImageWidth, ImageHeight, true);
            // With MaxMagnitude under EDGE_THRESHOLD there is no edge strong enough to trace, so
            // the Canny pass is skipped entirely.
            if (edgeMagnitude.MaxMagnitude == 0 || edgeMagnitude.MaxMagnitude < EDGE_THRESHOLD)
            {
                return ImageLib.EnumType.ERROR_MESSAGE.ERROR_NOT_ENOUGH_EDGE;
            }
            FastEdgeCanny fastEdgeCanny = new FastEdgeCanny(workParam.MinEdgeThreshold, workParam.MaxEdgeThreshold);
            // The points in fastEdgeCanny.Edge from this pass are the only input to the ring
            // filter below.
            fastEdgeCanny.Process(originImageBuffer, ImageWidth, ImageHeight, Offset,
                                    0, 0, ImageWidth, ImageHeight, 0, 0, ImageWidth, ImageHeight,
                                    true, workParam.MinEdgeThreshold, workParam.MaxEdgeThreshold, ImageLib.EnumType.EDGE_DIRECTION.EDGE_DIRECTION_CURVE, workParam.BrightThreshold);

            // The ring center is taken as (OuterRadius, OuterRadius). Half the width of ROI A is
            // both the outer radius and the center coordinate, and half the width of ROI B is the
            // inner radius. Example: widths 200 and 120 give center (100, 100) with radii 100 and
            // 60.
            int ROIWidth = workParam.DoubleROI.AlignedPixelPointsBound_A.Width;
            int ROIHeight = workParam.DoubleROI.AlignedPixelPointsBound_A.Height;
            int OuterRadius = ROIWidth >> 1;

            int ROIWidth2 = workParam.DoubleROI.AlignedPixelPointsBound_B.Width;
            int ROIHeight2 = workParam.DoubleROI.AlignedPixelPointsBound_B.Height;
            int InnerRadius = ROIWidth2 >> 1;

            List<Point> CirclePoints = new List<Point>();
            // One slot per degree; an unset slot is default(Point), which is (0, 0), and IsEmpty
            // detects it.
            Point[] aroundPoints = new Point[MAX_DEGREE];
            // Chooses which edge point a taken bin keeps: true keeps the point farthest from the
            // center, false the nearest.
            bool isQuad = true;
            foreach (Point p in fastEdgeCanny.Edge)
            {
                // Squared distance, compared against squared radii so no square root is needed;
                // points outside the inner-to-outer ring are ignored.
                double distance = (p.X - OuterRadius) * (p.X - OuterRadius) + (p.Y - OuterRadius) * (p.Y - OuterRadius);
                if (distance >= InnerRadius * InnerRadius && distance <= OuterRadius * OuterRadius)
                {
                    double fDeltaX = p.X - OuterRadius;
                    double fDeltaY = p.Y - OuterRadius;
                    double fDeltaXY2 = fDeltaX * fDeltaX + fDeltaY * fDeltaY;
                    double f = System.Math.Atan2(fDeltaY, fDeltaX);
                    // Atan2 gives -180..180 degrees. The cast truncates toward zero, and +180
                    // shifts the result into 0..360. Example: offset (1, -1) gives -45, which
                    // becomes bin 135; offset (-1, 0) gives 180, which becomes 360 and is folded
                    // to 0.
                    int angle = (int)(f * 180.0 / System.Math.PI);
                    angle += 180;
                    if (angle == MAX_DEGREE)
                    {
                        angle = 0;
                    }
                    if (aroundPoints[angle].IsEmpty)
                    {
                        aroundPoints[angle] = new Point(p.X, p.Y);
                    }
                    else
                    {
                        // The bin is already taken, so the squared distances of the stored point
                        // and the new point from the center are compared.
                        double fDeltaX2 = aroundPoints[angle].X - OuterRadius;
                        double fDeltaY2 = aroundPoints[angle].Y - OuterRadius;
                        double fDeltaXY2_2 = fDeltaX2 * fDeltaX2 + fDeltaY2 * fDeltaY2;

                        if (isQuad)
                        {
                            if (fDeltaXY2 > fDeltaXY2_2)
                            {
                                aroundPoints[angle] = new Point(p.X, p.Y);
                            }
                        }
                        else
                        {
                            if (fDeltaXY2 < fDeltaXY2_2)
                            {
                                aroundPoints[angle] = new Point(p.X, p.Y);
                            }
                        }
                    }
                }
            }

            // Bins are collected in angle order, so CirclePoints holds at most 360 points, one per
            // degree.
            for (int i = 0; i < MAX_DEGREE; ++i)
            {
                if (!aroundPoints[i].IsEmpty)
                {
                    CirclePoints.Add(aroundPoints[i]);
                }
            }
            if (CirclePoints.Count > 0)
            {
                RansacCircleFit circleFit = new RansacCircleFit();
                // The fit returns an integer center and radius, which the inlier test and the
                // outputs below use.
                circleFit.Process_Circle_Detect(CirclePoints);

                int v_CenterX = circleFit.Circle.CenterX;
                int v_CenterY = circleFit.Circle.CenterY;
                int v_Radius = circleFit.Circle.Radius;

                // A point counts as an inlier when its distance to the fitted center is within 3
                // pixels of the fitted radius.
                int inlierThreshold = 3;
                int inlierCount = 0;
                foreach (Point p in CirclePoints)
                {
                    int x = p.X;
                    int y = p.Y;
                    double lineDist = System.Math.Sqrt(((double)(x - v_CenterX) * (x - v_CenterX)) + ((double)(y - v_CenterY) * (y - v_CenterY)));
                    double devDist = System.Math.Abs(lineDist - v_Radius);
                    if (devDist < inlierThreshold)
                    {
                        inlierCount++;
                    }
                }
                // Inlier share as a truncated percent. Example: 270 inliers out of 300 points
                // gives 90, which is compared against AreaFilterThreshold.
                int goodPointsPercent = (int)(((double)inlierCount / CirclePoints.Count) * 100.0);

                // A low inlier share rejects the fit only when ToleranceAngle is 1; otherwise the
                // fit is used whatever the percentage.
                if (goodPointsPercent < workParam.AreaFilterThreshold && workParam.ToleranceAngle == 1)
                {
                    if (workParam.ToleranceAngle == 1)
                    {
                        workParam.IsResult = false;
                        workParam.CircleCenterX = circleFit.Circle.CenterX = INVALID_CIRCLE_CENTERX;
                        workParam.CircleCenterY = circleFit.Circle.CenterY = INVALID_CIRCLE_CENTERY;
                        workParam.CircleRadius = circleFit.Circle.Radius = 0;
                        fastEdgeCanny = null;
                        workParam.ErrorMessage = ImageLib.EnumType.ERROR_MESSAGE.ERROR_CIRCLE_NOT_FOUND;
                        return ImageLib.EnumType.ERROR_MESSAGE.ERROR_CIRCLE_NOT_FOUND;
                    }
                }
                    workParam.CircleCenterX = circleFit.Circle.CenterX;
                    workParam.CircleCenterY = circleFit.Circle.CenterY;
                    // ResultValue is the diameter in pixels, twice the integer radius.
                    workParam.ResultValue = circleFit.Circle.Radius * 2;
                    if (circleFit.Circle.Radius >= 0 || circleFit.Circle.Radius < 752)
                    {
                        // The diameter must lie in the inclusive range MinThreshold..MaxThreshold;
                        // outside it, all outputs are reset to the sentinels.
                        if(workParam.ResultValue >= workParam.MinThreshold && workParam.ResultValue <= workParam.MaxThreshold)
                        {
                            workParam.IsResult = true;
                            workParam.CircleRadius = circleFit.Circle.Radius;
                        } 
                        else 
                        {
                            workParam.IsResult = false;
                            workParam.CircleCenterX = INVALID_CIRCLE_CENTERX;
                            workParam.CircleCenterY = INVALID_CIRCLE_CENTERY;
                            workParam.CircleRadius = 0;
                            workParam.ResultValue = 0;
                            fastEdgeCanny = null;
                            workParam.ErrorMessage = ImageLib.EnumType.ERROR_MESSAGE.ERROR_CIRCLE_NOT_FOUND;
                            return ImageLib.EnumType.ERROR_MESSAGE.ERROR_CIRCLE_NOT_FOUND;      
                        }
                    }
            }
            else
            {
                // No edge point fell inside the ring, so no fit is attempted and the center fields
                // keep their previous values.
                workParam.IsResult = false;
                workParam.ResultValue = 0;
                fastEdgeCanny = null;
                workParam.ErrorMessage = ImageLib.EnumType.ERROR_MESSAGE.ERROR_EDGE_COUNT_IS_NULL;
                return ImageLib.EnumType.ERROR_MESSAGE.ERROR_EDGE_COUNT_IS_NULL;
            }

            fastEdgeCanny = null;
            EdgePoints.Clear();
            // On success, workParam.ErrorMessage is not written here; only the return value
            // reports ERROR_NONE.
            return ImageLib.EnumType.ERROR_MESSAGE.ERROR_NONE;
        }
    }    
}
