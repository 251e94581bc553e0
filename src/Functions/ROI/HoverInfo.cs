/*
 * A value type that records one pointer hover over an ROI: the kind of hover, whether it is
 * active, a point, an offset, a part index and the owning object's id. The three constructors
 * differ only in how many trailing fields they set to zero. Because it is a struct, a value read
 * from a property is a copy. SingleROI therefore changes Point and Offset on its own _hoverInfo
 * field rather than through its property.
 */
using System.Drawing;


namespace ImageLib.Functions.ROI
{
    public struct HoverInfo
    {
        private ROI_Hover _type;
        public ROI_Hover Type
        {
            get { return _type; }
            set { _type = value; }
        }

        private bool _hover;
        public bool Hover
        {
            get { return _hover; }
            set { _hover = value; }
        }

        private Point _point;
        public Point Point
        {
            get { return _point; }
            set { _point = value; }
        }

        private SizeF _offset;
        public SizeF Offset
        {
            get { return _offset; }
            set { _offset = value; }
        }

        private int _partIndex;
        public int PartIndex
        {
            get { return _partIndex; }
            set { _partIndex = value; }
        }

        private int _objectID;
        public int ObjectID
        {
            get { return _objectID; }
            set { _objectID = value; }
        }

        public HoverInfo(ROI_Hover type, bool hover, Point point, SizeF offset, int partIndex, int objectID)
        {
            _type = type;
            _hover = hover;
            _point = point;
            _offset = offset;
            _partIndex = partIndex;
            _objectID = objectID;
        }

        /// <summary>
        /// ObjectID defaults to 0; SingleROI's HoverInfo setter overwrites it with the ROI's ID
        /// anyway.
        /// </summary>
        public HoverInfo(ROI_Hover type, bool hover, Point point, SizeF offset, int partIndex)
        {
            _type = type;
            _hover = hover;
            _point = point;
            _offset = offset;
            _partIndex = partIndex;
            _objectID = 0;
        }

        /// <summary>
        /// PartIndex and ObjectID both default to 0. Each struct constructor has to assign all six
        /// fields, which is why every overload lists them all.
        /// </summary>
        public HoverInfo(ROI_Hover type, bool hover, Point point, SizeF offset)
        {
            _type = type;
            _hover = hover;
            _point = point;
            _offset = offset;
            _objectID = 0;
            _partIndex = 0;
        }
    }
}
