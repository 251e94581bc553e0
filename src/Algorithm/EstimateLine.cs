/*
 * Finds a straight edge inside a four-cornered ROI and where it crosses the line joining the
 * midpoints of the ROI's two sides. Process runs Canny edge detection and skeletonization. It
 * keeps skeleton pixels that are also Canny edge pixels and lie inside the ROI polygon. It then
 * walks Bresenham scan lines between paired points on the side from corner 0 to 3 and the side
 * from corner 1 to 2, keeping on each line the marked pixel nearest its start-side point. The kept
 * points are refined by SubpixelEdgeDetect and fitted by RansacLineFit. The coefficients, angle,
 * points and intersection are read through the properties after Process returns.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using ImageLib.EnumType;
using ImageLib.Functions.ROI;
using ImageLib.Params;

namespace ImageLib.Algorithm
{
	/// <summary>
	/// One instance keeps its results between calls; LinePoint gains the refined points of every
	/// call that reaches the fit.
	/// </summary>
	public class EstimateLine
	{
		/// <summary>
		/// Fitted line coefficients copied from RansacLineFit; the intersection formula in Process
		/// treats them as a·x + b·y + c = 0.
		/// </summary>
		private double _a = 0;
		private double _b = 0;
		private double _c = 0;

		/// <summary>
		/// Fitted line angle in degrees, kept in [0, 180) by Process and set to exactly 90 when B
		/// is zero.
		/// </summary>
		private double _theta = 0;

		/// <summary>
		/// Crossing of the fitted line with the reference line through the midpoints of the ROI's
		/// two sides.
		/// </summary>
		private PointF _fptIntersection = new PointF();

		/// <summary>
		/// Refined subpixel edge points that were passed to the fit.
		/// </summary>
		private List<PointF> _linePoint = new List<PointF>();

		public PointF Intersection { get => _fptIntersection; }
		public double A { get => _a; }
		public double B { get => _b; }
		public double C { get => _c; }
		public double Theta { get => _theta; }
		public List<PointF> LinePoint { get => _linePoint; }
		/// <summary>
		/// bIsFirstROI picks the A polygon of a DoubleROI and MaxEdgeThreshold; otherwise the B
		/// polygon and MinEdgeThreshold are used, and a SingleROI is used in both cases.
		/// </summary>
		public ERROR_MESSAGE Process(Bitmap originImage, Work workParam, bool bIsFirstROI)
		{
			int wid = 0, hei = 0, stride = 0, x = 0, y = 0, i = 0;
			// The value 3 is the minimum point count required after deduplication and after
			// subpixel refinement, and it is also passed to RansacLineFit.
			int nmax = 3;

			// Only the intersection is reset here, so A, B, C and Theta keep the previous call's
			// values on every early return.
			_fptIntersection = new PointF();

			if (originImage == null)
			{
				return ERROR_MESSAGE.ERROR_IMAGE_NULL;
			}

			wid = originImage.Width;
			hei = originImage.Height;

			if (originImage.Width <= 0 || originImage.Height <= 0)
			{
				return ERROR_MESSAGE.ERROR_IMAGE_SIZE;
			}

			// The bitmap is locked only to read Stride, the padded byte length of one row, and is
			// unlocked straight away.
			BitmapData data = originImage.LockBits(new Rectangle(0, 0, originImage.Width, originImage.Height), System.Drawing.Imaging.ImageLockMode.ReadOnly, originImage.PixelFormat);

			stride = data.Stride;

			originImage.UnlockBits(data);

			// resultImage is sized stride × height bytes, and every pixel index below is row *
			// stride + column.
			int length = stride * hei;

			byte[] imageArray = Functions.Functions.BitmapToBytesStride(originImage);
			byte[] resultImage = new byte[length];

			EdgeMagnitude edgeMagnitude = new EdgeMagnitude();
			FastEdgeCanny edge = new FastEdgeCanny();

			if (workParam.BrightThreshold == 0)
			{
				return ERROR_MESSAGE.ERROR_NOT_ENOUGH_EDGE;
			}

			// Any BrightThreshold under 50, including 0, is rejected before Canny runs.
			if (workParam.BrightThreshold < 50)
			{
				return ERROR_MESSAGE.ERROR_NOT_ENOUGH_EDGE;
			}

			if (bIsFirstROI)
			{
				resultImage = edge.Process(imageArray, wid, hei, stride,
					1, 1, wid - 1, hei - 1, 0, 0, wid, hei, true, SystemParam.EDGE_MIN_THRESHOLD,
					workParam.MaxEdgeThreshold, EDGE_DIRECTION.EDGE_DIRECTION_CURVE,
					workParam.BrightThreshold);
			}
			else
			{
				resultImage = edge.Process(imageArray, wid, hei, stride,
					1, 1, wid - 1, hei - 1, 0, 0, wid, hei, true, SystemParam.EDGE_MIN_THRESHOLD,
					workParam.MinEdgeThreshold, EDGE_DIRECTION.EDGE_DIRECTION_CURVE,
					workParam.BrightThreshold);
			}

			if (resultImage == null)
			{
				return ERROR_MESSAGE.ERROR_NOT_ENOUGH_EDGE;
			}

			// An empty Canny edge list means nothing can survive the later intersection step.
			if (edge.Edge.Count == 0)
			{
				imageArray = null;
				resultImage = null;
				edge = null;
				return ERROR_MESSAGE.ERROR_NOT_ENOUGH_EDGE;
			}

			// Only the skeleton's Edge list is used from here on.
			Skeletonization ske = new Skeletonization();
			ske.Process(resultImage, wid, hei, stride);

			Point[] areaPts = null;

			int roiPtsBoundLeft = 0, roiPtsBoundTop = 0;
			int areaLength = 0;

			// When the ROI is neither type, areaPts stays null and areaLength stays 0.
			if (workParam.ROI is DoubleROI)
			{
				if (bIsFirstROI)
				{
					areaPts = workParam.DoubleROI.AlignedPixelPoints_A;
					roiPtsBoundLeft = workParam.DoubleROI.AlignedPixelPointsBound_A.Left;
					roiPtsBoundTop = workParam.DoubleROI.AlignedPixelPointsBound_A.Top;
					areaLength = workParam.DoubleROI.AlignedPixelPoints_A.Length;
				}
				else
				{
					areaPts = workParam.DoubleROI.AlignedPixelPoints_B;
					roiPtsBoundLeft = workParam.DoubleROI.AlignedPixelPointsBound_B.Left;
					roiPtsBoundTop = workParam.DoubleROI.AlignedPixelPointsBound_B.Top;
					areaLength = workParam.DoubleROI.AlignedPixelPoints_B.Length;
				}
			}
			else if (workParam.ROI is SingleROI)
			{
				areaPts = workParam.SingleROI.AlignedPixelPoints;
				roiPtsBoundLeft = workParam.SingleROI.AlignedPixelPointsBound.Left;
				roiPtsBoundTop = workParam.SingleROI.AlignedPixelPointsBound.Top;
				areaLength = workParam.SingleROI.AlignedPixelPoints.Length;
			}

			// The ROI corners are shifted by the bound's left and top. The polygon test, the scans
			// and the reference line all use these shifted coordinates.
			for (i = 0; i < areaLength; i++)
			{
				areaPts[i].X -= roiPtsBoundLeft;
				areaPts[i].Y -= roiPtsBoundTop;
			}

			// The first corner is repeated at the end so that the winding-number test sees a
			// closed polygon.
			Point[] pnt = new Point[areaLength + 1];
			for (i = 0; i < areaLength; i++)
			{
				pnt[i] = new Point(areaPts[i].X, areaPts[i].Y);
			}

			pnt[areaLength] = pnt[0];

			List<PointF> skeletonEdgeZero = new List<PointF>();
			List<int> skeletonAngle = new List<int>();

			// This fresh zero buffer is marked 255 only at the accepted points below, so later 255
			// hits always come from skeletonEdgeZero.
			resultImage = new byte[stride * hei];

			// Here x indexes the skeleton list, while i and y hold its column and row.
			for (x = 0; x < ske.Edge.Count; x++)
			{
				y = ske.Edge[x].Y;
				i = ske.Edge[x].X;

				// Each skeleton pixel inside the polygon is searched linearly in the Canny list; a
				// match keeps that pixel's Canny direction beside it.
				if (PointInPolygon.wn_PnPoly(i, y, pnt))
				{
					for (int k = 0; k < edge.Edge.Count; k++)
					{
						if (y == edge.Edge[k].Y)
						{
							if (i == edge.Edge[k].X)
							{
								skeletonEdgeZero.Add(new PointF(i, y));
								skeletonAngle.Add(edge.EdgeDirection[k]);
								resultImage[y * stride + i] = 255;
								break;
							}
						}
					}
				}
			}

			// This is the only failure that also writes to workParam.ErrorMessage.
			if (skeletonEdgeZero.Count == 0)
			{
				edge = null;
				imageArray = null;
				resultImage = null;

				workParam.ErrorMessage = ERROR_MESSAGE.ERROR_EDGE_COUNT_IS_NULL;
				return ERROR_MESSAGE.ERROR_EDGE_COUNT_IS_NULL;
			}

			List<PointF> startEdges = new List<PointF>();
			List<PointF> endEdges = new List<PointF>();

			// This needs at least four corners. For example, corners (0,0), (100,0), (100,40),
			// (0,40) give start (0,20) and end (100,20), so fb = 0 and fc = 20, which is the line
			// y = 20.
			PointF start = new PointF((areaPts[0].X + areaPts[3].X) / 2.0f, (areaPts[0].Y + areaPts[3].Y) / 2.0f);
			PointF end = new PointF((areaPts[1].X + areaPts[2].X) / 2.0f, (areaPts[1].Y + areaPts[2].Y) / 2.0f);
			// For a vertical reference line the slope becomes int.MaxValue, and fc is derived from
			// it.
			double fb = (end.X - start.X != 0) ? (end.Y - start.Y) / (end.X - start.X) : int.MaxValue;
			double fa = -1;
			double fc = start.Y - fb * start.X;

			List<Point> startLineEdge = new List<Point>();
			List<Point> endLineEdge = new List<Point>();

			// These calls fill the pixel lists for side 0→3 and side 1→2, whose k-th entries
			// become the two ends of scan line k.
			PointInPolygon.ListPointInLine(areaPts[0].X, areaPts[0].Y, areaPts[3].X, areaPts[3].Y
				, startLineEdge);
			PointInPolygon.ListPointInLine(areaPts[1].X, areaPts[1].Y, areaPts[2].X, areaPts[2].Y
				, endLineEdge);

			// Both lists are sorted by X and then re-sorted by Y with exchange sorts, so they end
			// in ascending Y order.
			for (i = 0; i < startLineEdge.Count - 1; i++)
			{
				for (int k = i + 1; k < startLineEdge.Count; k++)
				{
					if (startLineEdge[i].X > startLineEdge[k].X)
					{
						Point temp = new Point(startLineEdge[i].X, startLineEdge[i].Y);
						startLineEdge[i] = new Point(startLineEdge[k].X, startLineEdge[k].Y);
						startLineEdge[k] = new Point(temp.X, temp.Y);
					}
				}
			}

			for (i = 0; i < startLineEdge.Count - 1; i++)
			{
				for (int k = i + 1; k < startLineEdge.Count; k++)
				{
					if (startLineEdge[i].Y > startLineEdge[k].Y)
					{
						Point temp = new Point(startLineEdge[i].X, startLineEdge[i].Y);
						startLineEdge[i] = new Point(startLineEdge[k].X, startLineEdge[k].Y);
						startLineEdge[k] = new Point(temp.X, temp.Y);
					}
				}
			}

			for (i = 0; i < endLineEdge.Count - 1; i++)
			{
				for (int k = i + 1; k < endLineEdge.Count; k++)
				{
					if (endLineEdge[i].X > endLineEdge[k].X)
					{
						Point temp = new Point(endLineEdge[i].X, endLineEdge[i].Y);
						endLineEdge[i] = new Point(endLineEdge[k].X, endLineEdge[k].Y);
						endLineEdge[k] = new Point(temp.X, temp.Y);
					}
				}
			}

			for (i = 0; i < endLineEdge.Count - 1; i++)
			{
				for (int k = i + 1; k < endLineEdge.Count; k++)
				{
					if (endLineEdge[i].Y > endLineEdge[k].Y)
					{
						Point temp = new Point(endLineEdge[i].X, endLineEdge[i].Y);
						endLineEdge[i] = new Point(endLineEdge[k].X, endLineEdge[k].Y);
						endLineEdge[k] = new Point(temp.X, temp.Y);
					}
				}
			}

			// Only as many scan lines as the shorter side has points are walked.
			int count = (startLineEdge.Count > endLineEdge.Count) ? endLineEdge.Count : startLineEdge.Count;

			// Each scan is a Bresenham line. For example, (10,20) to (60,25) gives deltaX 50 and
			// deltaY 5, and y climbs one row roughly every ten columns.
			for (int lineIndex = 0; lineIndex < count; lineIndex++)
			{
				int startX = startLineEdge[lineIndex].X, startY = startLineEdge[lineIndex].Y;
				int endY = endLineEdge[lineIndex].Y, endX = endLineEdge[lineIndex].X;
				// For a steep line the axes are swapped so that x always steps along the longer
				// extent.
				bool steep = Math.Abs(endY - startY) > Math.Abs(endX - startX);

				if (steep)
				{
					int temp = startX;
					startX = startY;
					startY = temp;

					temp = endX;
					endX = endY;
					endY = temp;
				}

				// The endpoints are reordered so that x runs upward, and the last column (endX) is
				// not visited.
				if (startX > endX)
				{
					int temp = startX;
					startX = endX;
					endX = temp;

					temp = startY;
					startY = endY;
					endY = temp;
				}

				int deltaX = endX - startX;
				int deltaY = Math.Abs(endY - startY);
				// error starts at deltaX / 2 and drops by deltaY each column. With 50 and 5, it
				// reaches −5 on the sixth step, y moves to 21, and error becomes 45.
				float error = deltaX / 2f;
				int ystep = (startY < endY) ? 1 : -1;
				y = startY;
				int nDeltaX = endX;

				// The smallest squared distance seen so far on this scan line.
				int nMaxDistance = int.MaxValue;

				Point minPt = new Point();

				// In the steep case x walks rows and y walks columns, so nxx is the row and nyy
				// the column of each neighbour in the 3×3 window.
				if (steep)
				{
					for (x = startX; x < nDeltaX; x++)
					{
						int nxx = x - 1;
						int nyy = y - 1;
						i = nxx * stride + nyy;

						// Only the flat index is range-checked.
						if (i >= 0 && i < resultImage.Length)
						{
							if (resultImage[i] == 255)
							{
								// The squared distance is measured to the scan's original
								// start-side point even when the endpoints were swapped; a strict
								// comparison keeps the first of equal distances.
								int nDist = (startLineEdge[lineIndex].Y - nxx) * (startLineEdge[lineIndex].Y - nxx) + (startLineEdge[lineIndex].X - nyy) * (startLineEdge[lineIndex].X - nyy);

								if (nMaxDistance > nDist)
								{
									nMaxDistance = nDist;
									minPt = new Point(nyy, nxx);
								}
							}
						}

						nxx = x - 1;
						nyy = y;
						i = nxx * stride + nyy;

						if (i >= 0 && i < resultImage.Length)
						{
							if (resultImage[i] == 255)
							{
								int nDist = (startLineEdge[lineIndex].Y - nxx) * (startLineEdge[lineIndex].Y - nxx) + (startLineEdge[lineIndex].X - nyy) * (startLineEdge[lineIndex].X - nyy);

								if (nMaxDistance > nDist)
								{
									nMaxDistance = nDist;
									minPt = new Point(nyy, nxx);
								}
							}
						}

						nxx = x - 1;
						nyy = y + 1;

						i = nxx * stride + nyy;

						if (i >= 0 && i < resultImage.Length)
						{
							if (resultImage[i] == 255)
							{
								int nDist = (startLineEdge[lineIndex].Y - nxx) * (startLineEdge[lineIndex].Y - nxx) + (startLineEdge[lineIndex].X - nyy) * (startLineEdge[lineIndex].X - nyy);

								if (nMaxDistance > nDist)
								{
									nMaxDistance = nDist;
									minPt = new Point(nyy, nxx);
								}
							}
						}

						nxx = x;
						nyy = y - 1;

						i = nxx * stride + nyy;

						if (i >= 0 && i < resultImage.Length)
						{
							if (resultImage[i] == 255)
							{
								int nDist = (startLineEdge[lineIndex].Y - nxx) * (startLineEdge[lineIndex].Y - nxx) + (startLineEdge[lineIndex].X - nyy) * (startLineEdge[lineIndex].X - nyy);

								if (nMaxDistance > nDist)
								{
									nMaxDistance = nDist;
									minPt = new Point(nyy, nxx);
								}
							}
						}

						nxx = x;
						nyy = y;

						i = nxx * stride + nyy;

						if (i >= 0 && i < resultImage.Length)
						{
							if (resultImage[i] == 255)
							{
								int nDist = (startLineEdge[lineIndex].Y - nxx) * (startLineEdge[lineIndex].Y - nxx) + (startLineEdge[lineIndex].X - nyy) * (startLineEdge[lineIndex].X - nyy);

								if (nMaxDistance > nDist)
								{
									nMaxDistance = nDist;
									minPt = new Point(nyy, nxx);
								}
							}
						}

						nxx = x;
						nyy = y + 1;

						i = nxx * stride + nyy;

						if (i >= 0 && i < resultImage.Length)
						{
							if (resultImage[i] == 255)
							{
								int nDist = (startLineEdge[lineIndex].Y - nxx) * (startLineEdge[lineIndex].Y - nxx) + (startLineEdge[lineIndex].X - nyy) * (startLineEdge[lineIndex].X - nyy);

								if (nMaxDistance > nDist)
								{
									nMaxDistance = nDist;
									minPt = new Point(nyy, nxx);
								}
							}
						}

						nxx = x + 1;
						nyy = y - 1;

						i = nxx * stride + nyy;

						if (i >= 0 && i < resultImage.Length)
						{
							if (resultImage[i] == 255)
							{
								int nDist = (startLineEdge[lineIndex].Y - nxx) * (startLineEdge[lineIndex].Y - nxx) + (startLineEdge[lineIndex].X - nyy) * (startLineEdge[lineIndex].X - nyy);

								if (nMaxDistance > nDist)
								{
									nMaxDistance = nDist;
									minPt = new Point(nyy, nxx);
								}
							}
						}

						nxx = x + 1;
						nyy = y;

						i = nxx * stride + nyy;

						if (i >= 0 && i < resultImage.Length)
						{
							if (resultImage[i] == 255)
							{
								int nDist = (startLineEdge[lineIndex].Y - nxx) * (startLineEdge[lineIndex].Y - nxx) + (startLineEdge[lineIndex].X - nyy) * (startLineEdge[lineIndex].X - nyy);

								if (nMaxDistance > nDist)
								{
									nMaxDistance = nDist;
									minPt = new Point(nyy, nxx);
								}
							}
						}

						nxx = x + 1;
						nyy = y + 1;

						i = nxx * stride + nyy;

						if (i >= 0 && i < resultImage.Length)
						{
							if (resultImage[i] == 255)
							{
								int nDist = (startLineEdge[lineIndex].Y - nxx) * (startLineEdge[lineIndex].Y - nxx) + (startLineEdge[lineIndex].X - nyy) * (startLineEdge[lineIndex].X - nyy);

								if (nMaxDistance > nDist)
								{
									nMaxDistance = nDist;
									minPt = new Point(nyy, nxx);
								}
							}
						}

						// This is the Bresenham step: when the error goes negative, the minor
						// coordinate moves by one.
						error -= deltaY;
						if (error < 0)
						{
							y += ystep;
							error += deltaX;
						}
					}

					// (0,0) also means nothing was found, so a hit in row 0 or column 0 is dropped
					// as well.
					if (minPt.X != 0 && minPt.Y != 0)
					{
						startEdges.Add(minPt);
					}
				}
				else
				{
					// In the shallow case y is the row and x is the column, so nxx = y and nyy =
					// x.
					for (x = startX; x < nDeltaX; x++)
					{
						int nxx = y - 1;
						int nyy = x - 1;

						i = nxx * stride + nyy;

						if (i >= 0 && i < resultImage.Length)
						{
							if (resultImage[i] == 255)
							{
								int nDist = (startLineEdge[lineIndex].Y - nxx) * (startLineEdge[lineIndex].Y - nxx) + (startLineEdge[lineIndex].X - nyy) * (startLineEdge[lineIndex].X - nyy);

								if (nMaxDistance > nDist)
								{
									nMaxDistance = nDist;
									minPt = new Point(nyy, nxx);
								}
							}
						}

						nxx = y - 1;
						nyy = x;

						i = nxx * stride + nyy;

						if (i >= 0 && i < resultImage.Length)
						{
							if (resultImage[i] == 255)
							{
								int nDist = (startLineEdge[lineIndex].Y - nxx) * (startLineEdge[lineIndex].Y - nxx) + (startLineEdge[lineIndex].X - nyy) * (startLineEdge[lineIndex].X - nyy);

								if (nMaxDistance > nDist)
								{
									nMaxDistance = nDist;
									minPt = new Point(nyy, nxx);
								}
							}
						}

						nxx = y - 1;
						nyy = x + 1;

						i = nxx * stride + nyy;

						if (i >= 0 && i < resultImage.Length)
						{
							if (resultImage[i] == 255)
							{
								int nDist = (startLineEdge[lineIndex].Y - nxx) * (startLineEdge[lineIndex].Y - nxx) + (startLineEdge[lineIndex].X - nyy) * (startLineEdge[lineIndex].X - nyy);

								if (nMaxDistance > nDist)
								{
									nMaxDistance = nDist;
									minPt = new Point(nyy, nxx);
								}
							}
						}

						nxx = y;
						nyy = x - 1;

						i = nxx * stride + nyy;

						if (i >= 0 && i < resultImage.Length)
						{
							if (resultImage[i] == 255)
							{
								int nDist = (startLineEdge[lineIndex].Y - nxx) * (startLineEdge[lineIndex].Y - nxx) + (startLineEdge[lineIndex].X - nyy) * (startLineEdge[lineIndex].X - nyy);

								if (nMaxDistance > nDist)
								{
									nMaxDistance = nDist;
									minPt = new Point(nyy, nxx);
								}
							}
						}

						nxx = y;
						nyy = x;

						i = nxx * stride + nyy;

						if (i >= 0 && i < resultImage.Length)
						{
							if (resultImage[i] == 255)
							{
								int nDist = (startLineEdge[lineIndex].Y - nxx) * (startLineEdge[lineIndex].Y - nxx) + (startLineEdge[lineIndex].X - nyy) * (startLineEdge[lineIndex].X - nyy);

								if (nMaxDistance > nDist)
								{
									nMaxDistance = nDist;
									minPt = new Point(nyy, nxx);
								}
							}
						}

						nxx = y;
						nyy = x + 1;

						i = nxx * stride + nyy;

						if (i >= 0 && i < resultImage.Length)
						{
							if (resultImage[i] == 255)
							{
								int nDist = (startLineEdge[lineIndex].Y - nxx) * (startLineEdge[lineIndex].Y - nxx) + (startLineEdge[lineIndex].X - nyy) * (startLineEdge[lineIndex].X - nyy);

								if (nMaxDistance > nDist)
								{
									nMaxDistance = nDist;
									minPt = new Point(nyy, nxx);
								}
							}
						}

						nxx = y + 1;
						nyy = x - 1;

						i = nxx * stride + nyy;

						if (i >= 0 && i < resultImage.Length)
						{
							if (resultImage[i] == 255)
							{
								int nDist = (startLineEdge[lineIndex].Y - nxx) * (startLineEdge[lineIndex].Y - nxx) + (startLineEdge[lineIndex].X - nyy) * (startLineEdge[lineIndex].X - nyy);

								if (nMaxDistance > nDist)
								{
									nMaxDistance = nDist;
									minPt = new Point(nyy, nxx);
								}
							}
						}

						nxx = y + 1;
						nyy = x;

						i = nxx * stride + nyy;

						if (i >= 0 && i < resultImage.Length)
						{
							if (resultImage[i] == 255)
							{
								int nDist = (startLineEdge[lineIndex].Y - nxx) * (startLineEdge[lineIndex].Y - nxx) + (startLineEdge[lineIndex].X - nyy) * (startLineEdge[lineIndex].X - nyy);

								if (nMaxDistance > nDist)
								{
									nMaxDistance = nDist;
									minPt = new Point(nyy, nxx);
								}
							}
						}

						nxx = y + 1;
						nyy = x + 1;

						i = nxx * stride + nyy;

						if (i >= 0 && i < resultImage.Length)
						{
							if (resultImage[i] == 255)
							{
								int nDist = (startLineEdge[lineIndex].Y - nxx) * (startLineEdge[lineIndex].Y - nxx) + (startLineEdge[lineIndex].X - nyy) * (startLineEdge[lineIndex].X - nyy);

								if (nMaxDistance > nDist)
								{
									nMaxDistance = nDist;
									minPt = new Point(nyy, nxx);
								}
							}
						}

						error -= deltaY;
						if (error < 0)
						{
							y += ystep;
							error += deltaX;
						}
					}

					if (minPt.X != 0 && minPt.Y != 0)
					{
						startEdges.Add(minPt);
					}
				}
			}

			// Later copies of a point are overwritten with (-1,-1), and entries already marked are
			// skipped as sources.
			for (i = 0; i < startEdges.Count; i++)
			{
				if (startEdges[i].X == -1)
				{
					if (startEdges[i].Y == -1)
					{
						continue;
					}
				}

				for (int j = i + 1; j < startEdges.Count; j++)
				{
					if (startEdges[i].X == startEdges[j].X)
					{
						if (startEdges[i].Y == startEdges[j].Y)
						{
							startEdges[j] = new PointF(-1, -1);
						}
					}
				}
			}

			List<PointF> sketch = new List<PointF>();
			List<PointF> noZeroEdge = new List<PointF>();
			List<int> noZeroAngle = new List<int>();

			// Only entries not marked (-1,-1) are kept.
			for (i = 0; i < startEdges.Count; i++)
			{
				if (startEdges[i].X >= 0)
				{
					if (startEdges[i].Y >= 0)
					{
						noZeroEdge.Add(new PointF(startEdges[i].X, startEdges[i].Y));
					}
				}
			}

			// At least three distinct points are required, matching the RANSAC minimum.
			if (noZeroEdge.Count < nmax)
			{
				edge = null;
				imageArray = null;
				resultImage = null;

				return ERROR_MESSAGE.ERROR_NOT_ENOUGH_EDGE;
			}

			// Each point gets the Canny direction recorded for the same pixel, which builds the
			// direction list passed to SubpixelEdgeDetect beside the points.
			for (i = 0; i < noZeroEdge.Count; i++)
			{
				for (y = 0; y < skeletonEdgeZero.Count; y++)
				{
					if (noZeroEdge[i].X == skeletonEdgeZero[y].X)
					{
						if (noZeroEdge[i].Y == skeletonEdgeZero[y].Y)
						{
							noZeroAngle.Add(skeletonAngle[y]);

							break;
						}
					}
				}
			}

			SubpixelEdgeDetect subpixelEdge = new SubpixelEdgeDetect();

			// The subpixel step works on the original image bytes, not on the edge map.
			subpixelEdge.Process(imageArray, wid, hei, stride, noZeroEdge, noZeroAngle);
			if (subpixelEdge.SubpixelEdge.Count > 0)
			{
				foreach (PointF point in subpixelEdge.SubpixelEdge)
				{
					sketch.Add(point);
				}
			}

			// The fit is only attempted when at least three refined points remain.
			if (sketch.Count < nmax)
			{
				return ERROR_MESSAGE.ERROR_NOT_ENOUGH_EDGE;
			}

			{
				RansacLineFit line = new RansacLineFit(nmax);

				line.Process(sketch);
				
				// Every refined point is appended, not only the RANSAC inliers.
				for (i = 0; i < sketch.Count; i++)
				{
					_linePoint.Add(new PointF(sketch[i].X, sketch[i].Y));
				}

				double a = line.A;
				double b = line.B;
				double c = line.C;

				_a = a;
				_b = b;
				_c = c;

				// atan gives values in (−90, 90), and negatives are shifted by 180. For example,
				// a/b = −1 gives −45, which becomes 135.
				if(_b == 0)
				{
					_theta = 90;
				}
				else
				{
					_theta = Math.Atan(_a / _b) * 180 / Math.PI;

					if(_theta < 0)
					{
						_theta = 180 + _theta;
					}
				}

				// This is Cramer's rule for fb·x − y + fc = 0 together with a·x + b·y + c = 0. For
				// example, y = 20 and x − 50 = 0 give a determinant of 1, dbD = −1, and the point
				// (50, 20).
				double dbD = -1 / (fb * b - fa * a);

				if(dbD != 0)
				{
					_fptIntersection.X = (float)(dbD * (b * fc - fa * c));
					_fptIntersection.Y = (float)(dbD * (-a * fc + fb * c));

					// An intersection with a negative coordinate lies outside the shifted frame
					// and is reported as an error.
					if(_fptIntersection.X < 0 || _fptIntersection.Y < 0)
					{
						edge = null;
						imageArray = null;
						resultImage = null;

						return ERROR_MESSAGE.ERROR_WRONG_INTERSECTION;
					}
				}
				else
				{
					_fptIntersection = new PointF(0, 0);

					edge = null;
					imageArray = null;
					resultImage = null;

					return ERROR_MESSAGE.ERROR_DETERMINANT_IS_ZERO;
				}
				return ERROR_MESSAGE.ERROR_NONE;
			}
		}
	}
}
