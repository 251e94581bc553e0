using System;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace ImageLib.Functions.ROI
{
    /// <summary>
    /// <para>Class representing text.</para>
    /// </summary>
    public class Caption : ICloneable
    {
        #region Properties

        /// <summary>
        /// <para>Default font.</para>
        /// </summary>
        public static readonly Font Font = new Font("Arial", 15, FontStyle.Bold);
        public static readonly Pen Pen = new Pen(Color.Black, 2);

        /// <summary>
        /// <para>Gets or sets the text.</para>
        /// </summary>
        public string Text
        {
            get
            {
                return this._text;
            }
            set
            {
                this._text = value;
                if (this._text != null)
                {
                    GraphicsPath graphicsPath = new GraphicsPath();
                    graphicsPath.AddString(this._text, Caption.Font.FontFamily, (int)Caption.Font.Style, Caption.Font.Size, new Point(), null);

                    RectangleF rectangleF = graphicsPath.GetBounds();

                    this._size = new Size((int)rectangleF.Width, (int)rectangleF.Height);
                }
            }
        }
        private string _text;
        private PointF _location = new Point();
        private Size _size = new Size();

        /// <summary>
        /// <para>Gets or sets the location.</para>
        /// </summary>
        public PointF Location
        {
            get
            {
                return this._location;
            }
            set
            {
                this._location = value;
            }
        }

        /// <summary>
        /// <para>Gets the size.</para>
        /// </summary>
        public Size Size//auto size
        {
            get
            {
                return this._size;
            }
        }

        /// <summary>
        /// <para>Whether the caption is visible.</para>
        /// </summary>
        public bool Visible
        {
            get
            {
                return this._visible;
            }
            set
            {
                this._visible = value;
            }
        }

        private bool _visible = true;

        /// <summary>
        /// <para>Gets or sets the caption color.</para>
        /// </summary>
        public Color Color
        {
            get
            {
                return this._brush.Color;
            }
            set
            {
                this._brush.Color = value;
            }
        }
        private SolidBrush _brush = new SolidBrush(Color.Lime);

        #endregion Properties

        #region Construct

        /// <summary>
        /// <para>Create a caption.</para>
        /// </summary>
        public Caption()
        {
        }

        /// <summary>
        /// <para>Create a caption.</para>
        /// </summary>
        /// <param name="text">Text</param>
        /// <param name="location">Location</param>
        /// <param name="visible">visible</param>
        public Caption(string text, PointF location, bool visible)
        {
            this.Text = text;
            this._location = location;

            this._visible = visible;
        }

        /// <summary>
        /// <para>Create a caption with another caption.</para>
        /// </summary>
        /// <param name="caption">Another caption</param>
        private Caption(Caption caption)
        {
            this._text = caption._text;
            this._location = caption._location;
            this._size = caption._size;

            this._visible = caption._visible;

            this._brush = caption._brush != null ? (SolidBrush)caption._brush.Clone() : null;
        }

        #endregion Construct

        #region Internal Use Method

        /// <summary>
        /// <para>Deep clone method for ICloneable.</para>
        /// </summary>
        /// <returns>Clone</returns>
        public object Clone()
        {
            return new Caption(this);
        }

        /// <summary>
        /// <para>Draws the caption to the graphics context.</para>
        /// </summary>
        /// <param name="graphics">Graphics</param>
        public void Draw(Graphics graphics)
        {
            if (this._text != null && this._text != string.Empty && this._visible)
            {
                GraphicsPath graphicsPath = new GraphicsPath();

                graphicsPath.AddString(this._text, Caption.Font.FontFamily, (int)Caption.Font.Style, Caption.Font.Size, this._location, null);

                graphics.DrawPath(Caption.Pen, graphicsPath);
                graphics.FillPath(this._brush, graphicsPath);
            }
        }

        #endregion Internal Use Method
    }
}
