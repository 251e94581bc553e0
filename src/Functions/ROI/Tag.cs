/*
 * Models and paints a marker made of a 16-pixel icon square at Location, an optional index number
 * to its right, and an optional 6×80 vertical gauge below. The gauge shows threshold ticks, a
 * reference line, a bar and the value text. SetRanges and the Value, GaugeReference, Index,
 * ValueVisible, ValuePlusSignVisible and GaugeVisible setters precompute vertical offsets and
 * Size, and Draw reads those cached offsets. The offsets are relative to Location.Y, and the gauge
 * spans from 22 (16 + Gap) down to 102 (TagHeight).
 */
namespace ImageLib.Functions.ROI
{
	using System;
	using System.Drawing;
	using System.Drawing.Drawing2D;

	public class Tag : ICloneable
	{
		/// <summary>
		/// Full height with the gauge shown: 16 for the icon + 6 for the gap + 80 for the gauge =
		/// 102, which is also the offset of the gauge bottom.
		/// </summary>
		private const int TagHeight = 102;
		private const int ImageWidth = 16;
		private const int Gap = 6;

		private Size _size = new Size(ImageWidth, TagHeight);
		private Point _location = new Point();

		private float _thresholdMin;
		private float _thresholdMax;

		private float _rangeMin;
		private float _rangeMax;

		private float _value;
        private string _valueString = "0";
        /// <summary>
        /// Fraction of the gauge height, from 0 at the bottom to 1 at the top.
        /// </summary>
        private float _gaugeReference;

        /// <summary>
        /// Offsets from Location.Y; they start at 102, the gauge bottom, until SetRanges, Value or
        /// GaugeReference recompute them.
        /// </summary>
        private float _lowerTickY = 102f;
        private float _upperTickY = 102f;
        private float _valueY = 102f;
        private float _gaugeRefY = 102f;


        private bool _lowerTickVisible = true;
        private bool _upperTickVisible = true;
        private bool _gaugeVisible = true;
        private bool _valueVisible = true;
        private bool _valuePlusSignVisible = false;

        private Color _color = Color.Lime;
		private Image _image;
		private int _index = -1;
        private bool _bold = false;

        /// <summary>
        /// The offset formulas below depend on these sizes: a 16×16 icon and a gauge bar 6 wide and
        /// 80 tall.
        /// </summary>
        private Size _iconSize = new Size(ImageWidth, ImageWidth);
        private Size _gaugeSize = new Size(6, 80);


        /// <summary>
        /// CalcWidth sets the width and GaugeVisible sets the height; Draw does not read this
        /// property.
        /// </summary>
        public Size Size
		{
			get { return _size; }
			private set { _size = value; }
		}
		public Point Location
		{
			get { return _location; }
			set { _location = value; }
		}

		public float ThresholdMin
		{
			get { return _thresholdMin; }
			private set { _thresholdMin = value; }
		}
		public float ThresholdMax
		{
			get { return _thresholdMax; }
			private set { _thresholdMax = value; }
		}

		public float RangeMin
		{
			get { return _rangeMin; }
			private set { _rangeMin = value; }
		}
		public float RangeMax
		{
			get { return _rangeMax; }
			private set { _rangeMax = value; }
		}

		public float Value
		{
			get { return _value; }
			set
			{
				// Equal values return early, so the text, offset and width are recomputed only on
				// a real change; _valueString is rebuilt only here.
				if (_value != value)
				{
					_value = value;

                    // With the plus sign enabled, the format yields text such as "+5", "-5" or
                    // "0"; otherwise the default float text is used.
                    _valueString = _valuePlusSignVisible ? _value.ToString("+#;-#;0") : _value.ToString();
                    
                    CalcValueY();
					CalcWidth();
				}
			}
		}
		public float GaugeReference
		{
			get { return _gaugeReference; }
			set
			{
				// The value is clamped to the range 0 to 1 before it is compared.
				if (value > 1)
				{
					value = 1;
				}
                else if (value < 0)
				{
                    value = 0;
				}

                if (_gaugeReference != value)
				{
                    _gaugeReference = value;
                    // 0.5 maps to 16 + 6 + 80 × 0.5 = 62, and 0 maps to the bottom at 102,
                    // matching the field's default.
                    _gaugeRefY = _iconSize.Height + Gap + _gaugeSize.Height * (1 - GaugeReference);

                    CalcValueY();
				}
			}
		}


        public bool LowerTickVisible
        {
            get { return _lowerTickVisible; }
            set
            {
                _lowerTickVisible = value;
            }
        }
        public bool UpperTickVisible
        {
            get { return _upperTickVisible; }
            set
            {
                _upperTickVisible = value;
            }
        }

        public bool GaugeVisible
		{
			get { return _gaugeVisible; }
			set
			{
				if (_gaugeVisible != value)
				{
					_gaugeVisible = value;
                    // Height shrinks to the 16-pixel icon when the gauge is hidden and returns to
                    // 102 when it is shown.
                    if (_gaugeVisible)
                        _size.Height = TagHeight;
                    else
                        _size.Height = ImageWidth;
				}
			}
		}

		public bool ValueVisible
		{
			get { return _valueVisible; }
			set
			{
				_valueVisible = value;
				CalcWidth();
			}
		}

        public bool ValuePlusSignVisible
        {
            get { return _valuePlusSignVisible; }
            set
            {
                _valuePlusSignVisible = value;
                CalcWidth();
            }
        }

        public bool Bold
		{
			get { return _bold; }
			set { _bold = value; }
		}

		public Color Color
		{
			get { return _color; }
			set { _color = value; }
		}

		public Image Image
		{
			get { return _image; }
			set { _image = value; }
		}

		public int Index
		{
			get { return _index; }
			set
			{
				if (_index != value)
				{
					_index = value;
					CalcWidth();
				}
			}
		}

		public Tag()
		{ }

		/// <summary>
		/// Used by Clone: value fields and the Size and Point structs are copied, the string is
		/// duplicated, and Image refers to the same object as the source tag.
		/// </summary>
		private Tag(Tag tag)
		{
			_size = tag._size;
			_location = tag._location;

			_thresholdMin = tag._thresholdMin;
			_thresholdMax = tag._thresholdMax;

			_rangeMin = tag._rangeMin;
			_rangeMax = tag._rangeMax;

			_value = tag._value;
			_gaugeReference = tag._gaugeReference;

			_valueString = tag._valueString != null ? string.Copy(tag._valueString) : null;

			_lowerTickY = tag._lowerTickY;
			_upperTickY = tag._upperTickY;
			_valueY = tag._valueY;
            _gaugeRefY = tag._gaugeRefY;
            
			_lowerTickVisible = tag._lowerTickVisible;
			_upperTickVisible = tag._upperTickVisible;
			_gaugeVisible = tag._gaugeVisible;
            _valueVisible = tag._valueVisible;
            _valuePlusSignVisible = tag._valuePlusSignVisible;


            _color = tag._color;
			_image = tag._image;
			_index = tag._index;
			_bold = tag._bold;

			_iconSize = tag._iconSize;
			_gaugeSize = tag._gaugeSize;
		}

		public object Clone()
		{
			return new Tag(this);
		}

		public void Draw(Graphics graphics)
		{
			// Border thickness is 1, or 2 when Bold; each framed part is a coloured rectangle of
			// this thickness inside a 1-pixel black one.
			int width = Bold ? 2 : 1;
			SolidBrush brush = new SolidBrush(Color);
			Pen pen = new Pen(Color.Black, 2);

			graphics.FillRectangle(
				Brushes.Black,
				new Rectangle(
					Location.X - width - 1, Location.Y - width - 1,
					_iconSize.Width + width * 2 + 2, _iconSize.Height + width * 2 + 2));

			graphics.FillRectangle(
				brush,
				new Rectangle(
					Location.X - width,
					Location.Y - width,
					_iconSize.Width + width * 2, _iconSize.Height + width * 2));

			// The image covers the icon interior, leaving the coloured frame visible around it.
			if (Image != null)
			{
				graphics.DrawImage(
					Image,
					new Rectangle(
						Location.X, Location.Y,
						_iconSize.Width, _iconSize.Height));
			}

			// An Index of 0 or below, including the default of -1, draws no number.
			if (Index > 0)
			{
				GraphicsPath path = new GraphicsPath();

				if (Bold)
				{
					Font largeFont = new Font("Arial", 18, FontStyle.Bold);
					path.AddString(
						Index.ToString(),
						largeFont.FontFamily,
						(int)largeFont.Style,
						largeFont.Size,
						new PointF(Location.X + _iconSize.Width + 2, Location.Y - 3),
						null);
				}
				else
				{
					Font smallFont = new Font("Arial", 13, FontStyle.Bold);
					path.AddString(
						Index.ToString(),
						smallFont.FontFamily,
						(int)smallFont.Style,
						smallFont.Size,
						new PointF(Location.X + _iconSize.Width + 2, Location.Y),
						null);
				}

				// Stroking with the 2-pixel black pen before filling gives the text a dark
				// outline.
				graphics.DrawPath(pen, path);
				graphics.FillPath(brush, path);
			}


			if (GaugeVisible)
			{
                // The gauge starts 22 below Location.Y, so its top and bottom line up with the 22
                // and 102 offsets used for the ticks and the value.
                var rect = new Rectangle(Location.X + Gap - 1, Location.Y + _iconSize.Height + Gap, _gaugeSize.Width, _gaugeSize.Height);

				graphics.FillRectangle(
					Brushes.Black,
					rect.X - width - 1, rect.Y - width - 1,
					rect.Width + width * 2 + 2, rect.Height + width * 2 + 2);
				graphics.FillRectangle(
					brush,
					rect.X - width, rect.Y - width,
					rect.Width + width * 2, rect.Height + width * 2);

				// Black interior, with the bar and the reference line drawn over it.
				graphics.FillRectangle(Brushes.Black, rect);

				if (LowerTickVisible)
				{
					// A triangle whose tip is 3 pixels right of the gauge and whose 5-pixel base
					// is at 7, pointing at the threshold level.
					PointF[] points =
					{
						new PointF(rect.Right + 3, Location.Y + _lowerTickY),
						new PointF(rect.Right + 7, Location.Y + _lowerTickY - 2.5f),
						new PointF(rect.Right + 7, Location.Y + _lowerTickY + 2.5f)
					};

					graphics.DrawPolygon(pen, points);
					graphics.FillPolygon(brush, points);
				}

				if (UpperTickVisible)
				{
					PointF[] points =
					{
						new PointF(rect.Right + 3, Location.Y + _upperTickY),
						new PointF(rect.Right + 7, Location.Y + _upperTickY - 2.5f),
						new PointF(rect.Right + 7, Location.Y + _upperTickY + 2.5f)
					};

					graphics.DrawPolygon(pen, points);
					graphics.FillPolygon(brush, points);
				}

				if (_gaugeRefY != 0 && _gaugeRefY != 100)
					graphics.DrawLine(
						new Pen(Color),
						new PointF(rect.Left, Location.Y + _gaugeRefY),
						new PointF(rect.Right, Location.Y + _gaugeRefY));

				// Fills from whichever of the reference and value offsets is higher down to the
				// other. Example: reference 62 and value 82 fills from 62 with height 20. Equal
				// offsets draw no bar.
				if (_gaugeRefY > _valueY)
					graphics.FillRectangle(
						brush,
						new RectangleF(rect.X, Location.Y + _valueY, _gaugeSize.Width, _gaugeRefY - _valueY));
				else if (_gaugeRefY < _valueY)
					graphics.FillRectangle(
						brush,
						new RectangleF(rect.X, Location.Y + _gaugeRefY, _gaugeSize.Width, _valueY - _gaugeRefY));

				if (_valueVisible)
				{
					GraphicsPath path = new GraphicsPath();

					Font largeFont = new Font("Arial", 13, FontStyle.Bold);
					// The value text sits right of the icon, with its top 11 pixels above the
					// gauge bottom.
					path.AddString(
						_valueString,
						largeFont.FontFamily,
						(int)largeFont.Style,
						largeFont.Size,
						new PointF(Location.X + _iconSize.Width + 2, rect.Bottom - 11),
						null);

					graphics.DrawPath(pen, path);
					graphics.FillPath(brush, path);
				}
			}
		}

		public void SetRanges(float rangeMin, float rangeMax, float thresholdMin, float thresholdMax)
		{
			// Inconsistent input is ignored without any change. This covers a minimum above its
			// maximum or a threshold outside the range.
			if (rangeMin > rangeMax ||
				thresholdMin > thresholdMax ||
				thresholdMin < rangeMin || thresholdMin > rangeMax ||
				thresholdMax < rangeMin || thresholdMax > rangeMax)
				return;

			// The range is stored before CalcValueY runs, because CalcValueY reads RangeMin and
			// RangeMax.
			if (RangeMin != rangeMin || RangeMax != rangeMax)
			{
				RangeMin = rangeMin;
				RangeMax = rangeMax;
				CalcValueY();
			}

			ThresholdMin = thresholdMin;
			ThresholdMax = thresholdMax;

            var range = rangeMax - rangeMin;
			// A zero-width range cannot be scaled, so the lower tick goes to the gauge top (22)
			// and the upper tick to the bottom (102).
			if (range == 0)
			{
                _lowerTickY = _iconSize.Height + Gap;
                _upperTickY = TagHeight;
			}
			else
			{
				thresholdMin -= rangeMin;
				thresholdMax -= rangeMin;

                // Example: range 0 to 100 with thresholds 20 and 80 gives a lower tick at 22 + 80
                // − 16 = 86 and an upper tick at 22 + 80 − 64 = 38; larger values sit higher.
                _lowerTickY = (_iconSize.Height + Gap) + (_gaugeSize.Height - thresholdMin / range * _gaugeSize.Height);
                _upperTickY = (_iconSize.Height + Gap) + (_gaugeSize.Height - thresholdMax / range * _gaugeSize.Height);
			}
		}
		
		/// <summary>
		/// With the value hidden, the width depends only on Index: 45 above 9, 31 for 1 to 9, and
		/// 16 otherwise.
		/// </summary>
		private void CalcWidth()
		{
			if (_valueVisible)
			{
				// Starts at 31 for one character and adds 7 per extra character, so "-5" gives 38
				// and "123" gives 45. Another 7 is added when the plus sign is on and Value is
				// nonzero. An index above 9 raises the width to at least 45.
				_size.Width = 31 + (_valueString.Length - 1) * 7;
                if (_valuePlusSignVisible && _value != 0)
                { _size.Width += 7; }
				if (_index > 9 && _size.Width < 45)
					_size.Width = 45;
			}
			else
			{
				if (_index > 9)
					_size.Width = 45;
				else if (_index > 0)
					_size.Width = 31;
				else
					_size.Width = ImageWidth;
			}
		}

		/// <summary>
		/// Clamps the value into the range before mapping, so out-of-range values pin the bar at an
		/// end. Example: range 0 to 100 with 150 maps as 100, giving 22. An empty range places the
		/// value at the bottom, 102.
		/// </summary>
		private void CalcValueY()
		{
			var value = _value;

            if (RangeMax == RangeMin)
                value = RangeMin;
			else if (value < RangeMin)
				value = RangeMin;
			else if (value > RangeMax)
				value = RangeMax;

            if (RangeMax == RangeMin)
                _valueY = TagHeight;
            else
                _valueY = (_iconSize.Height + Gap) + (_gaugeSize.Height - (value - RangeMin) / (RangeMax - RangeMin) * _gaugeSize.Height);
		}
    }
}
