/*
 * Abstract base for interactive regions of interest drawn over a zoomable image. It holds the
 * pass/fail colors, id and flags shared by every shape, raises data-changed, redraw and
 * modification-completed events, and offers static geometry helpers for point arrays. Subclasses
 * call ModificationStart before a user edit, OnOriginalDataChanged whenever shape data changes,
 * and ModificationEnd afterwards; ModificationCompleted fires only if data changed in between.
 * Redraw requests are suppressed while the ROI is invisible or paused. The nested GraphicsPathWrp
 * guards most operations on its GraphicsPath with a per-instance lock, so drawing, hit tests,
 * transforms and clamping do not interleave.
 */
using System;
using System.Linq;
using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Drawing2D;

namespace ImageLib.Functions.ROI
{
    using Matrix = System.Drawing.Drawing2D.Matrix;

	/// <summary>
	/// Present a ROI including common things for all kinds of ROI.
	/// </summary>
	public abstract class ROI : ICloneable
	{
		protected const int MinImageWidth = 5;
		protected const int MinImageHeight = 5;

		/// <summary>
		/// Defaults for PassColor and FailColor, opaque green and red; the copy constructor carries
		/// them over.
		/// </summary>
		Color _passColor = Color.FromArgb(255, 0, 200, 0);
		Color _failColor = Color.FromArgb(255, 200, 0, 0);

		/// <summary>
		/// _modifying is true only between ModificationStart and ModificationEnd; _modified records
		/// whether OnOriginalDataChanged ran in that window, and ModificationEnd clears both.
		/// </summary>
		bool _modifying;
		bool _modified;
		/// <summary>
		/// A plain flag, not a counter: one ResumeRedrawEvent undoes any number of PauseRedrawEvent
		/// calls.
		/// </summary>
		bool _pauseRedrawEvent;
		int _id;
		bool _autoBright;

		#region Abstract properties
		public abstract ROI_TYPE Type { get; }

		public abstract Rectangle ImageRectangle { get; }

		public abstract HoverInfo HoverInfo { get; protected set; }

		public abstract AlignInfo AlignInfo { get; set; }

		public abstract ROI_Mode Mode { get; set; }

		/// <summary>
		/// For zoom in or zoom out the image
		/// </summary>
		public abstract float Scale { get; set; } 

		public abstract float SizeHandleWidth { get; }

		public abstract Color CurrentColor { get; protected set; }

		public abstract bool Bright { get; set; }

		/// <summary>
		/// ROI对于各种情况的加粗改变
		/// </summary>
		public abstract bool Bold { get; set; }
		public abstract bool Visible { get; set; }

		public abstract bool Created { get; protected set; }

		/// <summary>
		/// Is the roi out of screen
		/// </summary>
		public abstract bool IsOutOfRange { get; }
		#endregion

		#region Event & EventHandler
		public event EventHandler OriginalDataChanged;
		public event EventHandler NeedRedrawing;

		public event EventHandler MouseHit;

		/// <summary>
		/// When the ROI is modified, this event will be raised at the end of modification, but the modifiction is triggered by interaction from user.
		/// </summary>
		public event EventHandler ModificationCompleted;
		#endregion

		#region Properties
		public Color PassColor
		{
			get { return _passColor; }
			set { _passColor = value; }
		}
		public Color FailColor
		{
			get { return _failColor; }
			set { _failColor = value; }
		}

		public int ID
		{
			get { return _id; }
			set { _id = value; }
		}

		/// <summary>
		/// Read-only from outside; only ModificationStart and ModificationEnd change the underlying
		/// flag.
		/// </summary>
		public virtual bool Modifying
		{
			get { return _modifying; }
		}

		protected bool Modified
		{
			get { return _modified; }
		}

		public virtual bool AutoBright
		{
			get { return _autoBright;}
			set { _autoBright = value; }		
		}
		#endregion

		protected ROI()
		{

		}

		/// <summary>
		/// Copy constructor
		/// </summary>
		/// <param name="roi"></param>
		protected ROI(ROI roi)
		{
			// Copies every base field, including an edit in progress and a paused redraw state;
			// event subscriptions are not copied here, so the new instance starts with no
			// handlers.
			_passColor = roi._passColor;
			_failColor = roi._failColor;

			this._modifying = roi._modifying;
			this._modified = roi._modified;
			this._pauseRedrawEvent = roi._pauseRedrawEvent;
			this._id = roi._id;
		    this._autoBright = roi._autoBright;
		}

		/// <summary>
		/// Data changes made outside a ModificationStart/ModificationEnd pair still raise
		/// OriginalDataChanged but never lead to ModificationCompleted, because _modified is only
		/// set while _modifying is true.
		/// </summary>
		protected virtual void OnOriginalDataChanged (EventArgs e)
		{
			if (_modifying == true)
			{
				_modified = true;
			}

			if (OriginalDataChanged != null)
			{
				OriginalDataChanged(this, e);
			}
		}

		protected virtual void OnNeedRedrawing (EventArgs e)
		{
			// A hidden or paused ROI drops the request rather than queuing it.
			if (NeedRedrawing != null && Visible == true && _pauseRedrawEvent == false)
			{
				NeedRedrawing(this, e);
			}
		}

		protected void ModificationStart()
		{
			_modifying = true;
		}

		/// <summary>
		/// Examples: Start, two data changes, End raises ModificationCompleted once; Start then End
		/// with no change raises nothing; End without Start just resets both flags.
		/// </summary>
		protected void ModificationEnd()
		{
			if (_modifying == true && _modified == true)
			{
				//方法：Pass OnModificationCompleted(EventArgs e)，触发事件：ModificationCompleted
				OnModificationCompleted(new EventArgs());
			}

			_modifying = false;
			_modified = false;
		}

		protected virtual void OnModificationCompleted(EventArgs e)
		{
			if (ModificationCompleted != null)
			{
				ModificationCompleted(this, e);
			}
		}

		/// <summary>
		/// Affects only NeedRedrawing; the other events still fire, and resuming does not replay a
		/// redraw that was dropped while paused.
		/// </summary>
		public void PauseRedrawEvent()
		{
			_pauseRedrawEvent = true;
		}

		public void ResumeRedrawEvent()
		{
			_pauseRedrawEvent = false;
		}

		#region Draw & Mouse Event
		public abstract void Draw(Graphics graphics, bool passFail);
	
		public abstract void MouseDown(MouseButtons mouseButton, Point mouseLocation);
		public abstract void MouseUp(MouseButtons mouseButton, Point mouseLocation);
		public abstract void MouseMove(MouseButtons mouseButton, Point mouseLocation);
		public abstract void MouseClick(MouseButtons mouseButton, Point mouseLocation);
		public abstract void MouseDoubleClick(MouseButtons mouseButton, Point mouseLocation);
		public abstract void MouseLeave(Point mouseLocation);
		public abstract Point CalcTagLocation(Size tagSize);
		#endregion

		#region Abstract & Virtual method
		public abstract object Clone();

		protected abstract void UpdateAutoBright();
		#endregion

		public abstract Cursor GetCursor();
		#region Static method
		/// <summary>
		/// Arithmetic mean of the vertices, not the area centroid: (0,0), (4,0), (4,2) give about
		/// (2.67, 0.67). An empty array divides 0 by 0 in float and yields NaN coordinates.
		/// </summary>
		public static PointF CalcCenter(PointF[] points)
		{
			float tX = 0;
			float tY = 0;

			for (int index = 0; index < points.Length; index++)
			{
				tX += points[index].X;
				tY += points[index].Y;
			}

			return new PointF(tX / points.Length, tY / points.Length);
		}

		/// <summary>
		/// Sums in float and truncates the mean toward zero, so 2.67 becomes 2 and -1.5 becomes -1.
		/// </summary>
		public static Point CalcCenter(Point[] points)
		{
			float tX = 0;
			float tY = 0;

			for (int index = 0; index < points.Length; index++)
			{
				tX += points[index].X;
				tY += points[index].Y;
			}

			return new Point((int)(tX / points.Length), (int)(tY / points.Length));
		}
		#region CalcBound, CalcOverall

        /// <summary>
        /// Width and height are plain coordinate differences, so a single point gives a zero-size
        /// rectangle at that point; an empty array gives an all-zero rectangle.
        /// </summary>
        public static RectangleF CalcBound(PointF[] pathPoints)
		{
			if (pathPoints.Length == 0)
			{
				return new RectangleF();
			}

			float tLeft = float.MaxValue;
			float tTop = float.MaxValue;
			float tRight = float.MinValue;
			float tBottom = float.MinValue;

			for (int index = 0; index < pathPoints.Length; index++)
			{
				var tX = pathPoints[index].X;
				if (tX < tLeft)
					tLeft = tX;
				if (tX > tRight)
					tRight = tX;

				var tY = pathPoints[index].Y;
				if (tY < tTop)
					tTop = tY;
				if (tY > tBottom)
					tBottom = tY;
			}

			return new RectangleF(tLeft, tTop, tRight - tLeft, tBottom - tTop);
		}

        /// <summary>
        /// Pixels are inclusive, hence the +1: points with X from 2 to 5 give width 4, and a single
        /// pixel gives a 1x1 rectangle.
        /// </summary>
        public static Rectangle CalcPixelPointsBound(Point[] pixelPoints)
		{
			if (pixelPoints.Length == 0)
			{
				return new Rectangle();
			}

			int tLeft = int.MaxValue;
			int tTop = int.MaxValue;
			int tRight = int.MinValue;
			int tBottom = int.MinValue;

			for (int index = 0; index < pixelPoints.Length; index++)
			{
				var tX = pixelPoints[index].X;
				if (tX < tLeft)
					tLeft = tX;
				if (tX > tRight)
					tRight = tX;

				var tY = pixelPoints[index].Y;
				if (tY < tTop)
					tTop = tY;
				if (tY > tBottom)
					tBottom = tY;
			}

			return new Rectangle(tLeft, tTop, tRight - tLeft + 1, tBottom - tTop + 1);
		}
		#endregion

		#region Pixel & Drawing Point
		/// <summary>
		/// Rounds each coordinate with Round, so (1.5, -0.5) maps to (2, -1).
		/// </summary>
		public static Point CalcPixelPoint(PointF pathPoint)
		{
			return new Point(Round(pathPoint.X), Round(pathPoint.Y));
		}

		/// <summary>
		/// Rounds half away from zero by adding or subtracting 0.5 and then truncating: 2.5 gives
		/// 3, -2.5 gives -3, -2.4 gives -2.
		/// </summary>
		public static int Round(float value)
		{
			return (int)(value + (value < 0f ? -0.5f : 0.5f));
		}

		/// <summary>
		/// Produces an array of the same length, converting each element independently.
		/// </summary>
		public static Point[] CalcPixelPoints(PointF[] pathPoints)
		{
			var pixelPoints = new Point[pathPoints.Length];

			for (int index = 0; index < pixelPoints.Length; index++)
			{
				pixelPoints[index] = CalcPixelPoint(pathPoints[index]);
			}

			return pixelPoints;
		}

		/// <summary>
		/// Moves the point to the centre of its pixel before zooming: (2,3) at scale 4 gives
		/// (10,14).
		/// </summary>
		public static PointF CalcDrawingPoint(PointF point, float scale)
		{
			return new PointF((point.X + 0.5f) * scale, (point.Y + 0.5f) * scale);
		}
		#endregion
		#endregion

		#region Points
		/// <summary>
		/// Largest X wins; on a tie in X, the point with the smaller Y is kept. An empty array
		/// gives (0,0).
		/// </summary>
		public static PointF CalcRightmostPoint(PointF[] pathPoints)
		{
            if(pathPoints.Length > 0)
            {
                PointF rightmostPoint = pathPoints[0];
                for(int i = 1; i < pathPoints.Length; i++)
                {
                    if(rightmostPoint.X < pathPoints[i].X)
                    {
                        rightmostPoint = pathPoints[i];
                    }
                    else if(rightmostPoint.X == pathPoints[i].X && rightmostPoint.Y > pathPoints[i].Y)
                    {
                        rightmostPoint = pathPoints[i];
                    }
                }

                return rightmostPoint;
            }
            else
            {
                return new PointF();
            }
		}

		/// <summary>
		/// Smallest X wins; on a tie in X, the point with the smaller Y is kept. An empty array
		/// gives (0,0).
		/// </summary>
		public static PointF CalcLeftmostPoint(PointF[] pathPoints)
		{
            if(pathPoints.Length > 0)
            {
                PointF leftmostPoint = pathPoints[0];
                for(int i = 1; i < pathPoints.Length; i++)
                {
                    if(leftmostPoint.X > pathPoints[i].X)
                    {
                        leftmostPoint = pathPoints[i];
                    }
                    else if(leftmostPoint.X == pathPoints[i].X && leftmostPoint.Y > pathPoints[i].Y)
                    {
                        leftmostPoint = pathPoints[i];
                    }
                }

                return leftmostPoint;
            }
            else
            {
                return new PointF();
            }
		}

		/// <summary>
		/// Smallest Y wins; on a tie in Y, the point with the smaller X is kept. An empty array
		/// gives (0,0).
		/// </summary>
		public static PointF CalcTopmostPoint(PointF[] pathPoints)
		{
            if(pathPoints.Length > 0)
            {
                PointF topmostPoint = pathPoints[0];
                for(int i = 1; i < pathPoints.Length; i++)
                {
                    if(topmostPoint.Y > pathPoints[i].Y)
                    {
                        topmostPoint = pathPoints[i];
                    }
                    else if(topmostPoint.Y == pathPoints[i].Y && topmostPoint.X > pathPoints[i].X)
                    {
                        topmostPoint = pathPoints[i];
                    }
                }

                return topmostPoint;
            }
            else
            {
                return new PointF();
            }
		}

		/// <summary>
		/// Largest Y wins; on a tie in Y, the point with the larger X is kept. An empty array gives
		/// (0,0).
		/// </summary>
		public static PointF CalcBottommostPoint(PointF[] pathPoints)
		{
            if(pathPoints.Length > 0)
            {
                PointF bottommostPoint = pathPoints[0];
                for(int i = 1; i < pathPoints.Length; i++)
                {
                    if(bottommostPoint.Y < pathPoints[i].Y)
                    {
                        bottommostPoint = pathPoints[i];
                    }
                    else if(bottommostPoint.Y == pathPoints[i].Y && bottommostPoint.X < pathPoints[i].X)
                    {
                        bottommostPoint = pathPoints[i];
                    }
                }

                return bottommostPoint;
            }
            else
            {
                return new PointF();
            }
		}
		#endregion

		protected class GraphicsPathWrp : ICloneable
		{
            /// <summary>
            /// Each wrapper has its own lock object; a clone gets a fresh one through this
            /// initializer, not the source's.
            /// </summary>
            private Object _gpLock = new Object();

			private GraphicsPath _gp;

			/// <summary>
			/// Leaves _gp null; members that check for null treat this as an empty path.
			/// </summary>
			public GraphicsPathWrp() { }

			public GraphicsPathWrp(FillMode fillMode)
			{
				_gp = new GraphicsPath(fillMode);
			}

			/// <summary>
			/// Wraps the given path without copying it, so later changes made through either
			/// reference affect both.
			/// </summary>
			public GraphicsPathWrp(GraphicsPath gp)
			{
				_gp = gp;
			}

			private GraphicsPathWrp(GraphicsPathWrp gpWrp)
			{
				// Deep copy through GraphicsPath.Clone, so transforming or clamping the copy
				// leaves the source path unchanged.
				_gp = gpWrp._gp == null ? null : (GraphicsPath) gpWrp._gp.Clone();
			}

			public void DrawPath(Graphics graphics, Pen pen)
			{
                lock (_gpLock)
                {
                    if (_gp == null || _gp.PointCount == 0)
                        return;

                    graphics.DrawPath(pen, _gp);
                }
			}

			public bool IsVisible(Point point)
			{
                lock (_gpLock)
                {
                    if (_gp == null || _gp.PointCount == 0)
                        return false;

                    return _gp.IsVisible(point);
                }
			}

			public bool IsOutlineVisible(Point point, Pen pen)
			{
                lock (_gpLock)
                {
                    if (_gp == null || _gp.PointCount == 0)
                        return false;

                    return _gp.IsOutlineVisible(point, pen);
                }
			}

			public bool IsEmpty
			{
                get
                {
                    return _gp == null || _gp.PointCount == 0;
                }
			}

			public PointF[] PathPoints
			{
                get
                {
                    lock (_gpLock)
                    {
                        if (IsEmpty == true)
                            return new PointF[] { };

                        // AddPolygon under Mono (libgdiplus) appends a copy of the first point when first and last
                        // differ in both X and Y; GDI+ keeps the points given, so that copy is left out here
                        var points = _gp.PathPoints;
                        int n = points.Length;
                        // Trace: a polygon (0,0), (4,0), (4,4), (1,3) returned as five points
                        // ending in (0,0). Then n is 5, the last point equals the first, and (1,3)
                        // differs from (0,0) in both X and Y, so the array is cut back to four
                        // points.
                        if (n > 3 && points[n - 1] == points[0] && points[n - 2].X != points[0].X && points[n - 2].Y != points[0].Y)
                            Array.Resize(ref points, n - 1);
                        return points;
                    }
                }
            }

			public int PointCount
			{
                get
                {
                    lock (_gpLock)
                    {
                        return _gp.PointCount;
                    }
                }
            }

            public void Transform(Matrix matrix)
			{
                lock (_gpLock)
                {
                    if (_gp == null || _gp.PointCount == 0)
                        return;

                    _gp.Transform(matrix);
                }
			}

			/// <summary>
			/// Clamps each point into the inclusive box [minX,maxX] x [minY,maxY]; with bounds
			/// 0..10, (-3,12) becomes (0,10). The path is rebuilt only if some point moved.
			/// </summary>
			public void LimitOutsidePoints(int minX, int maxX, int minY, int maxY)
			{
                lock (_gpLock)
                {
                    if (_gp == null || _gp.PointCount == 0)
                        return;

                    var pathPoints = _gp.PathPoints;

                    var modified = false;
                    for (int index = 0; index < pathPoints.Length; index++)
                    {
                        if (pathPoints[index].X < minX)
                        {
                            modified = true;
                            pathPoints[index].X = minX;
                        }
                        else if (pathPoints[index].X > maxX)
                        {
                            modified = true;
                            pathPoints[index].X = maxX;
                        }

                        if (pathPoints[index].Y < minY)
                        {
                            modified = true;
                            pathPoints[index].Y = minY;
                        }
                        else if (pathPoints[index].Y > maxY)
                        {
                            modified = true;
                            pathPoints[index].Y = maxY;
                        }
                    }

                    if (modified == true)
                    {
                        // The replacement is one closed polygon with winding fill, whatever fill
                        // mode or figures the previous path had.
                        var gp = new GraphicsPath(FillMode.Winding);
                        gp.AddPolygon(pathPoints);
                        _gp = gp;
                    }
                }
			}

            public RectangleF GetBounds()
            {
                return _gp.GetBounds();
            }

			public object Clone()
			{
                // Holding the lock during the copy keeps a concurrent Transform or
                // LimitOutsidePoints on this wrapper from changing the path halfway through.
                lock (_gpLock)
                {
                    return new GraphicsPathWrp(this);
                }
			}
		}
	}
}
