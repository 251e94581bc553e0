/*
 * Holds one inspection step: its type, its region of interest, its pass limits, its latest results
 * and its pass and fail counts, and draws those results over the camera image. The constructor
 * takes a WORK_TYPE, which picks a default ROI shape and starting thresholds. A caller then runs
 * Teach on a master image to derive limits, and Process on each new image. Both go through
 * ProcessCore, which crops to the ROI bounds, runs the algorithm for the type, sets IsResult and
 * bumps a counter. Result setters mirror values into binding fields and the tag gauge, and ROI
 * edits clear stale results through an event handler.
 */
#region Using

using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;

using ImageLib.Algorithm;
using ImageLib.Functions;
using ImageLib.Functions.ROI;
using ImageLib.Functions.COLOR_SPACE;
using ImageLib.EnumType;
using System.ComponentModel;

#endregion Using

namespace ImageLib.Params
{
    using Matrix = System.Drawing.Drawing2D.Matrix;

    /// <summary>
    /// A step is duplicated through the private copy constructor behind Clone. ROIs, the GHT and
    /// the tag are cloned, result arrays and the point list are copied, and the counters and bound
    /// display values carry over. Each public constructor ends with a non-null ROI, so Draw and
    /// ProcessCore may dereference ROI without a null check.
    /// </summary>
    public class Work : ICloneable
    {
        #region Static Member Fields

        /// <summary>
        /// Count of WORK_TYPE members, taken once to size the icon, name and abbreviation tables.
        /// Those tables are indexed by (int)type, which assumes the enum values run from 0 to this
        /// count minus one. A member whose value is at or above the count would make every lookup
        /// for it throw IndexOutOfRangeException.
        /// </summary>
        public static readonly int NumberOfWorkTypes;
        /// <summary>
        /// Per-type icons indexed by (int)WORK_TYPE and shared by all steps. The instance
        /// constructor copies the entry for its type into the tag. A type the static constructor
        /// leaves unassigned would give its tag a null image.
        /// </summary>
        private static readonly Bitmap[] _workIcons;
        /// <summary>
        /// Display names indexed the same way as the icons. Both alignment types map to
        /// "Alignment", so the name alone does not tell them apart; compare Type instead.
        /// </summary>
        private static readonly string[] _workTypeNames;
        /// <summary>
        /// Three-letter codes returned by TypeAbbriviation. As with the names, both alignment types
        /// share one code.
        /// </summary>
        private static readonly string[] _workTypeAbbriviation;

        #endregion Static Member Fields

        #region Member Fields

        /// <summary>
        /// Set once by the public constructor. The Type setter is private, so a step keeps its type
        /// for life, and the ROI class chosen at construction stays the one that every switch on
        /// the type expects.
        /// </summary>
        private WORK_TYPE _workType = WORK_TYPE.WORK_NONE;
        private string _name = "Work";
        private int _index = 0;
        private COLOR_MODE _eAreaColorMode = COLOR_MODE.DARK_ON_BRIGHT;
        private MATCH_ALGORITHM _eMatchAlgorithm = MATCH_ALGORITHM.MATCH_SAD;
        private EDGE_CONTRAST _alignmentEdgeContrast = EDGE_CONTRAST.EDGE_CONTRAST_LOW;
        private EDGE_DIRECTION _alignmentEdgeDirection = EDGE_DIRECTION.EDGE_DIRECTION_CURVE;
        /// <summary>
        /// Edge-strength window read by the edge algorithms, which receive this object. The
        /// constructor overrides both bounds from SystemParam for the edge, length, angle, diameter
        /// and GHT types, so these literals only hold for the other types.
        /// </summary>
        private int _minEdgeThreshold = 5;
        private int _maxEdgeThreshold = 50;
        /// <summary>
        /// Carries a different meaning per type. It is a binarisation level for object counting,
        /// set by Otsu in SetParametersDefaultForROI. Teaching edge, length, angle and diameter
        /// sets it to the maximum edge magnitude. For GHT alignment it is the minimum similarity
        /// percentage needed both to pass and to publish an alignment offset.
        /// </summary>
        private int _brightThreshold = 128;
        /// <summary>
        /// Pass window that most types test ResultValue against, inclusive at both ends, and
        /// rewritten by teaching. For the edge type the window may wrap, with min above max. For
        /// diameter both bounds are tied to the ring radii as 2*radius+1, through the setters and
        /// through ROI_OriginalDataChanged.
        /// </summary>
        private int _minThreshold = 0;
        private int _maxThreshold = 0;
        /// <summary>
        /// Rotation search range given to a GHT when it is built. The constructor and each teach
        /// copy these values into a new table, so a change takes effect only at the next teach.
        /// </summary>
        private int _minAngle = 0;
        private int _maxAngle = 360;
        /// <summary>
        /// Several roles depending on type. It is the pixel count an object must exceed to be
        /// counted, and the colour distance a colour identification must stay below. For the edge
        /// type, teaching stores the taught angle here, and the run-time pass test reads it to
        /// choose the wrap-around rule.
        /// </summary>
        private int _areaFilterThreshold = 10;
        /// <summary>
        /// Half-width in degrees of the pass window that edge teaching builds around the taught
        /// angle; the diameter constructor branch sets it to 1.
        /// </summary>
        private int _toleranceAngle = 10;
        private CIRCLE_DIRECTION _circleDirection = CIRCLE_DIRECTION.INSIDE_TO_OUTSIDE;
        /// <summary>
        /// Reference match position stored by a successful GHT teach. A run subtracts it from the
        /// new match to get the X/Y offset written to ROI.AlignInfo. It holds -1 before teaching or
        /// after an out-of-range teach, and -3 when teaching could not build or run the table.
        /// </summary>
        private int _alignmentX = -1;
        private int _alignmentY = -1;
        private double _alignmentAngle = 0;
        /// <summary>
        /// Per-axis switches for applying alignment. The copy constructor carries them over, but no
        /// method in this class reads them.
        /// </summary>
        private bool _bApplyAlignX = true;
        private bool _bApplyAlignY = true;
        private bool _bApplyAlignR = true;
        /// <summary>
        /// Both counters grow by one at the end of every ProcessCore call, teach included. Their
        /// setters keep the binding copies equal, so the statistic text follows.
        /// </summary>
        private int _passCount = 0;
        private int _failCount = 0;
        /// <summary>
        /// Stored in milliseconds or whatever unit the caller uses; only its formatted text reaches
        /// the binding field, through the ProcessTime setter.
        /// </summary>
        private float _processTime = 0;

        // enumeration of work result values
        private ERROR_MESSAGE _errorMessage = ERROR_MESSAGE.ERROR_NONE;     // error message
        private bool _isResult = false;                                     // Processing result pass/fail
        private int _resultValue = 0;                                       // Processing result value

        /// <summary>
        /// Last match position and angle in radians, written by GHT processing. -1 means no match
        /// or an out-of-range one, and -3 follows a failed teach. Draw converts the angle to
        /// degrees for the alignment arrows.
        /// </summary>
        private int _matchX = -1;
        private int _matchY = -1;
        private double _matchAngle = 0.0;
        /// <summary>
        /// Percentage from 0 to 100 of GHT votes relative to the vote count stored at teaching. The
        /// tag shows it for alignment and matching types, and GHT steps copy it into ResultValue.
        /// </summary>
        private int _similarity = 0;
        /// <summary>
        /// -3 marks "no edge found". Draw only draws edge markers when these are non-negative, so
        /// every reset path uses -3. Valid values are full-image pixels, made by adding the ROI
        /// bound's top-left to the crop-relative point from EstimateLine.
        /// </summary>
        private float _edgeAX = -3;
        private float _edgeAY = -3;
        private float _edgeBX = -3;
        private float _edgeBY = -3;
        /// <summary>
        /// For the edge type these are the two ends of a 30-pixel segment along the fitted line.
        /// For the angle type both pairs hold the crossing point of the two fitted lines, and Draw
        /// joins each edge point to it.
        /// </summary>
        private float _intersectionAX = -3;
        private float _intersectionAY = -3;
        private float _intersectionBX = -3;
        private float _intersectionBY = -3;
        private int _circleCenterX = 0;         // center coordinate X of circle
        private int _circleCenterY = 0;         // center coordinate Y of circle
        private int _circleRadius = 0;          // radius of circle
        private int _roundness = 0;             // roundness of circle
        /// <summary>
        /// Points are relative to the ROI bound's top-left for the areal, edge and diameter
        /// overlays, and absolute for GHT edge points. Writers replace the list object rather than
        /// clearing it.
        /// </summary>
        private List<Point> _resultPoints = new List<Point>(); // any result pixel points
        /// <summary>
        /// Index 0 holds the segment along region A's fitted line and index 1 along region B's, in
        /// image coordinates. Only the length and angle types fill them, and Draw reads both
        /// entries whenever both edge points are non-negative.
        /// </summary>
        private PointF[] _lineEdgeStart = new PointF[2];
        private PointF[] _lineEdgeEnd = new PointF[2];
        /// <summary>
        /// Null until a counting run finds labels. The array gets one slot per label except the
        /// background, and only objects larger than the area filter fill slots in order.
        /// </summary>
        private PointF[] _areaCenter; // center points of found objects

        /// <summary>
        /// Teaching colour identification copies the measured colour into the target. Every run
        /// then reports the distance between the target and the newly measured colour.
        /// </summary>
        private ColorInfo _colorTargetValue = new ColorInfo();
        private ColorInfo _colorResultValue = new ColorInfo();

        /// <summary>
        /// Colour space setting for the colour algorithms, which receive this object; nothing in
        /// this class reads it.
        /// </summary>
        private COLOR_SPACE _colorSpace = COLOR_SPACE.RGB;

        /// <summary>
        /// Created for the pattern rotation, SAD alignment, SAD matching and circular matching
        /// types, and rebuilt fresh in the copy constructor; no method here reads it.
        /// </summary>
        private LookUpTables _lookupTable;      // lookup table for processing algorithm
        /// <summary>
        /// The constructor creates an empty table for GHT alignment, and every teach replaces it.
        /// Run-time processing calls _ght.Process directly, so for a GHT step this must already
        /// hold a table.
        /// </summary>
        private GHT _ght;                       // generalized hough table

        /// <summary>
        /// _roi refers to the same object as whichever typed field was last set through the ROI
        /// property. The typed fields let Draw and ProcessCore reach single- or double-region
        /// members without casting.
        /// </summary>
        private ROI _roi;                       // SingleROI or DoubleROI
        private SingleROI _singleROI;
        private DoubleROI _doubleROI;

        /// <summary>
        /// Changed through Selected, which also emboldens the ROI and the tag and raises
        /// SelectedChanged.
        /// </summary>
        private bool _selected = false;     // is selected?

        // gauge
        private Tag _tag = new Tag();
        /// <summary>
        /// Draw combines this with the ROI's range state: the gauge is hidden for an out-of-range
        /// ROI, except for GHT alignment.
        /// </summary>
        private bool _gaugeVisible = true;
        private bool _tagVisible = true;

        // Display for binding
        private int _bindingPassCount = 0;
        /// <summary>
        /// Copies of results for data-bound display. Result setters write both the real field and
        /// its copy. The Binding* properties write only the copy, so the display can be changed
        /// without touching real results or counters.
        /// </summary>
        private int _bindingFailCount = 0;
        /// <summary>
        /// Shows "-" while no time is known. A non-zero ProcessTime stores a formatted value here,
        /// and both Process and Teach reset it to "-" after running.
        /// </summary>
        private string _bindingProcessTimeText = "-";
        private bool _bindingIsResult = false;                                     // Processing result pass/fail
        private int _bindingResultValue = 0;                                       // Processing result value
        /// <summary>
        /// Extra text for BindingName. Process fills it with roundness for diameter and with the
        /// match pose for GHT alignment.
        /// </summary>
        private string _bindingAdditionalInfo = string.Empty;

        #endregion Member Fields

        #region Static Constructors

        /// <summary>
        /// Runs once before any Work is created or any static member is read, and fills the three
        /// per-type tables that the instance constructor and TypeAbbriviation index.
        /// </summary>
        static Work()
        {
            NumberOfWorkTypes = Enum.GetValues(typeof(WORK_TYPE)).Length;

            _workIcons = new Bitmap[NumberOfWorkTypes];
            // Types given Properties.Resources.None have no dedicated icon. WORK_NONE, the pattern
            // types, SAD alignment and the SAD and circular matching types all share that
            // placeholder.
            _workIcons[(int)WORK_TYPE.WORK_PRESENCE_BRIGHTNESS] = Properties.Resources.brightness_16x16;
            _workIcons[(int)WORK_TYPE.WORK_PRESENCE_CONTRAST] = Properties.Resources.contrast_16x16;
            _workIcons[(int)WORK_TYPE.WORK_PRESENCE_AREA] = Properties.Resources.area_16x16;
            _workIcons[(int)WORK_TYPE.WORK_PRESENCE_EDGE] = Properties.Resources.edge_16x16;
            _workIcons[(int)WORK_TYPE.WORK_PRESENCE_PATTERN_BRIGHTNESS] = Properties.Resources.None;
            _workIcons[(int)WORK_TYPE.WORK_PRESENCE_PATTERN_ROTATION] = Properties.Resources.None;
            _workIcons[(int)WORK_TYPE.WORK_MEASURE_LENGTH] = Properties.Resources.length_16x16;
            _workIcons[(int)WORK_TYPE.WORK_MEASURE_ANGLE] = Properties.Resources.angle_16x16;
            _workIcons[(int)WORK_TYPE.WORK_MEASURE_DIAMETER] = Properties.Resources.diameter_16x16;
            _workIcons[(int)WORK_TYPE.WORK_MEASURE_OBJECT_COUNT] = Properties.Resources.object_16x16;
            _workIcons[(int)WORK_TYPE.WORK_ALIGNMENT_SAD] = Properties.Resources.None;
            _workIcons[(int)WORK_TYPE.WORK_ALIGNMENT_GHT] = Properties.Resources.alignment_16x16;
            _workIcons[(int)WORK_TYPE.WORK_NONE] = Properties.Resources.None;
            _workIcons[(int)WORK_TYPE.WORK_MATCH_SAD] = Properties.Resources.None;
            _workIcons[(int)WORK_TYPE.WORK_MATCH_CIRCULAR] = Properties.Resources.None;
            _workIcons[(int)WORK_TYPE.WORK_MATCH_OBJECT] = Properties.Resources.object_16x16;
            _workIcons[(int)WORK_TYPE.WORK_COLOR_IDENTIFICATION] = Properties.Resources.colorIdentify_16x16;
            _workIcons[(int)WORK_TYPE.WORK_COLOR_AREA] = Properties.Resources.colorArea_16x16;
            _workIcons[(int)WORK_TYPE.WORK_COLOR_OBJECT_COUNT] = Properties.Resources.colorObject_16x16;

            _workTypeNames = new string[NumberOfWorkTypes];
            _workTypeNames[(int)WORK_TYPE.WORK_PRESENCE_BRIGHTNESS] = "Brightness";
            _workTypeNames[(int)WORK_TYPE.WORK_PRESENCE_CONTRAST] = "Contrast";
            _workTypeNames[(int)WORK_TYPE.WORK_PRESENCE_AREA] = "Area";
            _workTypeNames[(int)WORK_TYPE.WORK_PRESENCE_EDGE] = "Edge";
            _workTypeNames[(int)WORK_TYPE.WORK_PRESENCE_PATTERN_BRIGHTNESS] = "Pattern Brightness";
            _workTypeNames[(int)WORK_TYPE.WORK_PRESENCE_PATTERN_ROTATION] = "Pattern Rotation";
            _workTypeNames[(int)WORK_TYPE.WORK_MEASURE_LENGTH] = "Length";
            _workTypeNames[(int)WORK_TYPE.WORK_MEASURE_ANGLE] = "Angle";
            _workTypeNames[(int)WORK_TYPE.WORK_MEASURE_DIAMETER] = "Diameter";
            _workTypeNames[(int)WORK_TYPE.WORK_MEASURE_OBJECT_COUNT] = "Object Counting";
            _workTypeNames[(int)WORK_TYPE.WORK_ALIGNMENT_SAD] = "Alignment";
            _workTypeNames[(int)WORK_TYPE.WORK_ALIGNMENT_GHT] = "Alignment";
            _workTypeNames[(int)WORK_TYPE.WORK_NONE] = "None";
            _workTypeNames[(int)WORK_TYPE.WORK_MATCH_SAD] = "Matching";
            _workTypeNames[(int)WORK_TYPE.WORK_MATCH_CIRCULAR] = "Rotation Matching";
            _workTypeNames[(int)WORK_TYPE.WORK_MATCH_OBJECT] = "Object Matching";
            _workTypeNames[(int)WORK_TYPE.WORK_COLOR_IDENTIFICATION] = "Color Identification";
            _workTypeNames[(int)WORK_TYPE.WORK_COLOR_AREA] = "Color Area";
            _workTypeNames[(int)WORK_TYPE.WORK_COLOR_OBJECT_COUNT] = "Color Object Count";

            _workTypeAbbriviation = new string[NumberOfWorkTypes];
            _workTypeAbbriviation[(int)WORK_TYPE.WORK_PRESENCE_BRIGHTNESS] = "Bri";
            _workTypeAbbriviation[(int)WORK_TYPE.WORK_PRESENCE_CONTRAST] = "Con";
            _workTypeAbbriviation[(int)WORK_TYPE.WORK_PRESENCE_AREA] = "Are";
            _workTypeAbbriviation[(int)WORK_TYPE.WORK_PRESENCE_EDGE] = "Edg";
            _workTypeAbbriviation[(int)WORK_TYPE.WORK_PRESENCE_PATTERN_BRIGHTNESS] = "PBr";
            _workTypeAbbriviation[(int)WORK_TYPE.WORK_PRESENCE_PATTERN_ROTATION] = "PRt";
            _workTypeAbbriviation[(int)WORK_TYPE.WORK_MEASURE_LENGTH] = "Len";
            _workTypeAbbriviation[(int)WORK_TYPE.WORK_MEASURE_ANGLE] = "Ang";
            _workTypeAbbriviation[(int)WORK_TYPE.WORK_MEASURE_DIAMETER] = "Dia";
            _workTypeAbbriviation[(int)WORK_TYPE.WORK_MEASURE_OBJECT_COUNT] = "Obj";
            _workTypeAbbriviation[(int)WORK_TYPE.WORK_ALIGNMENT_SAD] = "Ali";
            _workTypeAbbriviation[(int)WORK_TYPE.WORK_ALIGNMENT_GHT] = "Ali";
            _workTypeAbbriviation[(int)WORK_TYPE.WORK_NONE] = "Non";
            _workTypeAbbriviation[(int)WORK_TYPE.WORK_MATCH_SAD] = "Mch";
            _workTypeAbbriviation[(int)WORK_TYPE.WORK_MATCH_CIRCULAR] = "RMc";
            _workTypeAbbriviation[(int)WORK_TYPE.WORK_MATCH_OBJECT] = "OMc";
            _workTypeAbbriviation[(int)WORK_TYPE.WORK_COLOR_IDENTIFICATION] = "CID";
            _workTypeAbbriviation[(int)WORK_TYPE.WORK_COLOR_AREA] = "CAr";
            _workTypeAbbriviation[(int)WORK_TYPE.WORK_COLOR_OBJECT_COUNT] = "COb";
        }

        #endregion Static Constructors

        #region Constructors

        /// <summary>
        /// Delegates with no ROI, so the constructor builds the default ROI for the type, sized to
        /// SystemParam.CAMERA_RESOLUTION_X by CAMERA_RESOLUTION_Y.
        /// </summary>
        public Work(WORK_TYPE type)
            : this(type, null)
        {
        }

        /// <summary>
        /// Chooses the ROI and starting thresholds for the type. A supplied ROI is kept only when
        /// its class suits the type: areal convertible, arrow, double arrow, concentric circle,
        /// template search or double areal. Otherwise a new ROI of the right class is built at
        /// camera resolution. Every ROI assignment goes through the ROI property, which wires the
        /// change handler.
        /// </summary>
        public Work(WORK_TYPE type, ROI roi)
        {
            _workType = type;
            // Reads the static icon table through the Type property, which was just set. The tag
            // already exists from its field initialiser, so it can take the image before any ROI
            // is chosen.
            _tag.Image = _workIcons[(int)Type];

            switch (_workType)
            {
                case WORK_TYPE.WORK_PRESENCE_BRIGHTNESS:
                case WORK_TYPE.WORK_PRESENCE_CONTRAST:
                case WORK_TYPE.WORK_PRESENCE_AREA:
                    // Brightness, contrast and area accept any areal ROI that can change shape, so
                    // ROITypeConvertTo can later switch it between shapes.
                    if (roi != null && roi is ITypeConvertableArealROI)
                    {
                        ROI = roi;
                    }
                    else
                    {
                        ROI = new RectangleROI(SystemParam.CAMERA_RESOLUTION_X, SystemParam.CAMERA_RESOLUTION_Y);
                    }
                    break;
                case WORK_TYPE.WORK_MEASURE_OBJECT_COUNT:
                    if (roi != null && roi is ITypeConvertableArealROI)
                    {
                        ROI = roi;
                    }
                    else
                    {
                        ROI = new RectangleROI(SystemParam.CAMERA_RESOLUTION_X, SystemParam.CAMERA_RESOLUTION_Y);
                    }
                    // By default only objects above 100 pixels are counted.
                    // SetParametersDefaultForROI lowers this to the ROI bound's area when that
                    // area is smaller.
                    _areaFilterThreshold = 100;
                    break;
                case WORK_TYPE.WORK_PRESENCE_EDGE:
                    if (roi != null && roi is ArrowROI)
                    {
                        ROI = roi;
                    }
                    else
                    {
                        ROI = new ArrowROI(SystemParam.CAMERA_RESOLUTION_X, SystemParam.CAMERA_RESOLUTION_Y);
                    }

                    // Edge detection uses the system-wide edge thresholds rather than the field
                    // defaults of 5 and 50.
                    _minEdgeThreshold = SystemParam.EDGE_MIN_THRESHOLD;
                    _maxEdgeThreshold = SystemParam.EDGE_MAX_THRESHOLD;
                    // Puts the gauge reference in the middle and prints a plus sign on positive
                    // values, to suit the signed -90 to 90 span that UpdateTagRange gives edge
                    // gauges.
                    _tag.GaugeReference = 0.5f;
                    _tag.ValuePlusSignVisible = true;
                    break;
                case WORK_TYPE.WORK_MEASURE_LENGTH:
                case WORK_TYPE.WORK_MEASURE_ANGLE:
                    if (roi != null && roi is DoubleArrowROI)
                    {
                        ROI = roi;
                    }
                    else
                    {
                        ROI = new DoubleArrowROI(SystemParam.CAMERA_RESOLUTION_X, SystemParam.CAMERA_RESOLUTION_Y);
                    }
                    _minEdgeThreshold = SystemParam.EDGE_MAX_THRESHOLD;
                    _maxEdgeThreshold = SystemParam.EDGE_MAX_THRESHOLD;
                    break;
                case WORK_TYPE.WORK_MEASURE_DIAMETER:
                    if (roi != null && roi is ConcentricCircleROI)
                    {
                        ROI = roi;
                    }
                    else
                    {
                        ROI = new ConcentricCircleROI(SystemParam.CAMERA_RESOLUTION_X, SystemParam.CAMERA_RESOLUTION_Y);
                    }
                    // A ring handed in already placed raises no change, so its radii set the window here.
                    ROI_OriginalDataChanged(ROI, EventArgs.Empty);
                    _minEdgeThreshold = SystemParam.EDGE_MIN_THRESHOLD;
                    _maxEdgeThreshold = SystemParam.EDGE_MAX_THRESHOLD;
                    _areaFilterThreshold = 70;
                    _toleranceAngle = 1;
                    break;
                case WORK_TYPE.WORK_ALIGNMENT_GHT:
                    if (roi != null && roi is TemplateSearchROI)
                    {
                        ROI = roi;
                    }
                    else
                    {
                        ROI = new TemplateSearchROI(SystemParam.CAMERA_RESOLUTION_X, SystemParam.CAMERA_RESOLUTION_Y);
                    }
                    (ROI as TemplateSearchROI).WholeSearchROI = true;
                    // For GHT alignment the bright threshold is the minimum similarity, 40
                    // percent, needed to pass and to publish an alignment. The min and max angle
                    // of 180 are copied into the new table as its rotation range.
                    _brightThreshold = 40;
                    _minEdgeThreshold = SystemParam.EDGE_MIN_THRESHOLD;
                    _maxEdgeThreshold = SystemParam.EDGE_MAX_THRESHOLD;
                    _minAngle = 180;
                    _maxAngle = 180;
                    // Gives run-time processing a table object before the first teach. Teaching
                    // replaces it with one built from the template and the current EdgeDirection.
                    _ght = new GHT(EDGE_DIRECTION.EDGE_DIRECTION_CURVE);
                    _ght.MinAngle = _minAngle;
                    _ght.MaxAngle = _maxAngle;
                    _ght.MinThreshold = _minEdgeThreshold;
                    _ght.MaxThreshold = _maxEdgeThreshold;
                    // The alignment gauge shows only its lower mark, because UpdateTagRange fixes
                    // its upper limit at 100.
                    _tag.UpperTickVisible = false;
                    break;
                case WORK_TYPE.WORK_PRESENCE_PATTERN_BRIGHTNESS:
                    _brightThreshold = 20;
                    break;
                case WORK_TYPE.WORK_PRESENCE_PATTERN_ROTATION:
                case WORK_TYPE.WORK_ALIGNMENT_SAD:
                    // Pattern rotation and SAD alignment start with a 50 percent minimum, which
                    // UpdateTagRange draws as the lower mark for SAD alignment.
                    _lookupTable = new LookUpTables();
                    _minThreshold = 50;
                    break;
                case WORK_TYPE.WORK_MATCH_SAD:
                    _lookupTable = new LookUpTables();
                    // SAD matching starts with a 90 percent minimum, drawn by UpdateTagRange as
                    // the lower mark of a 0 to 100 gauge.
                    _minThreshold = 90;
                    break;
                case WORK_TYPE.WORK_MATCH_CIRCULAR:
                    _lookupTable = new LookUpTables();
                    break;
                case WORK_TYPE.WORK_COLOR_IDENTIFICATION:
                    if (roi != null && roi is ITypeConvertableArealROI)
                    {
                        ROI = roi;
                    }
                    else
                    {
                        ROI = new RectangleROI(SystemParam.CAMERA_RESOLUTION_X, SystemParam.CAMERA_RESOLUTION_Y);
                    }
                    // Colour identification passes only when the colour distance is strictly below
                    // 20; UpdateTagRange draws 0 to this value as the pass band.
                    _areaFilterThreshold = 20;
                    break;
                case WORK_TYPE.WORK_COLOR_AREA:
                    // Colour area needs a two-region ROI: teaching reads the target colour from
                    // region A, and each run measures region B.
                    if (roi != null && roi is DoubleArealROI)
                    {
                        ROI = roi;
                    }
                    else
                    {
                        ROI = new DoubleArealROI(SystemParam.CAMERA_RESOLUTION_X, SystemParam.CAMERA_RESOLUTION_Y);
                    }
                    _areaFilterThreshold = 20;
                    break;
                case WORK_TYPE.WORK_COLOR_OBJECT_COUNT:
                    if (roi != null && roi is DoubleArealROI)
                    {
                        ROI = roi;
                    }
                    else
                    {
                        ROI = new DoubleArealROI(SystemParam.CAMERA_RESOLUTION_X, SystemParam.CAMERA_RESOLUTION_Y);
                    }
                    // 0 disables the minimum object size. UpdateTagRange checks for 0 before
                    // dividing region B's area by this value.
                    _areaFilterThreshold = 0;
                    _brightThreshold = 20;
                    break;
                default:
                    break;
            }

            // Types without an ROI branch, such as the pattern, SAD and circular matching types,
            // and any type whose branch skipped assignment, end with a camera-sized rectangle.
            // Draw and the tag code can then rely on ROI being set.
            if (ROI == null)
            {
                ROI = new RectangleROI(SystemParam.CAMERA_RESOLUTION_X, SystemParam.CAMERA_RESOLUTION_Y);
            }
        }

        // clone constructor
        private Work(Work work)
        {
            // Copies every field from the source. Members whose later edits could reach the
            // source, such as ROIs, arrays, the point list, the table and the tag, are duplicated.
            _workType = work._workType;
            _name = work._name != null ? String.Copy(work._name) : null;
            _index = work._index;
            _eAreaColorMode = work._eAreaColorMode;
            _eMatchAlgorithm = work._eMatchAlgorithm;
            _alignmentEdgeContrast = work._alignmentEdgeContrast;
            _alignmentEdgeDirection = work._alignmentEdgeDirection;

            _errorMessage = work._errorMessage;   // 에러 코드
            _isResult = work._isResult;                      // pass or fail
            _resultValue = work._resultValue;                    // 검사 결과 값

            _matchX = work._matchX;
            _matchY = work._matchY;
            _matchAngle = work._matchAngle;
            _similarity = work._similarity;

            _edgeAX = work._edgeAX;
            _edgeAY = work._edgeAY;
            _edgeBX = work._edgeBX;
            _edgeBY = work._edgeBY;
            _intersectionAX = work._intersectionAX;
            _intersectionAY = work._intersectionAY;
            _intersectionBX = work._intersectionBX;
            _intersectionBY = work._intersectionBY;

            // center coordinate X of circle
            _circleCenterX = work._circleCenterX;
            // center coordinate Y of circle
            _circleCenterY = work._circleCenterY;
            // radius of circle
            _circleRadius = work._circleRadius;
            // roundness of circle
            _roundness = work._roundness;

            // Result points are copied one by one into this instance's own list, so later edits to
            // either list stay separate. An empty source leaves the list from the field
            // initialiser empty.
            if (work._resultPoints.Count > 0)
            {
                Point[] resultPoints = new Point[work._resultPoints.Count];
                work._resultPoints.CopyTo(resultPoints);
                for (int i = 0; i < work._resultPoints.Count; ++i)
                {
                    _resultPoints.Add(resultPoints[i]);
                }
            }

            // Each array is cloned, and PointF is a value type, so the copies share no elements
            // with the source. A null source array stays null.
            _lineEdgeStart = (work._lineEdgeStart != null) ? (PointF[])work._lineEdgeStart.Clone() : null;
            _lineEdgeEnd = (work._lineEdgeEnd != null) ? (PointF[])work._lineEdgeEnd.Clone() : null;
            _areaCenter = (work._areaCenter != null) ? (PointF[])work._areaCenter.Clone() : null;

            _alignmentX = work._alignmentX;
            _alignmentY = work._alignmentY;
            _minEdgeThreshold = work._minEdgeThreshold;
            _maxEdgeThreshold = work._maxEdgeThreshold;
            _brightThreshold = work._brightThreshold;
            _minThreshold = work._minThreshold;
            _maxThreshold = work._maxThreshold;
            _minAngle = work._minAngle;
            _maxAngle = work._maxAngle;
            _areaFilterThreshold = work._areaFilterThreshold;
            _toleranceAngle = work._toleranceAngle;
            _circleDirection = work._circleDirection;
            _alignmentAngle = work._alignmentAngle;
            _passCount = work._passCount;
            _failCount = work._failCount;
            _processTime = work._processTime;
            // Assigning through the private setters subscribes this new instance to its cloned
            // ROI's change event. Edits to the clone's ROI therefore reset the clone's results,
            // not the source's.
            SingleROI = work._singleROI != null ? (SingleROI)work._singleROI.Clone() : null;
            DoubleROI = work._doubleROI != null ? (DoubleROI)work._doubleROI.Clone() : null;
            // _roi must point at this instance's cloned ROI, not the source's object. The class of
            // the source's _roi decides which of the two clones is used.
            _roi = (work._roi is SingleROI) ? _singleROI : (ROI)_doubleROI;
            _selected = work._selected;
            // A new, empty lookup table is made whenever the source had one; its contents are not
            // copied.
            _lookupTable = (work._lookupTable != null) ? new LookUpTables() : null;
            _ght = (work._ght != null) ? (GHT)work._ght.Clone() : null;
            // The tag keeps its icon, ranges and flags through Tag.Clone, so the clone's gauge
            // shows the same limits until the next range update.
            _tag = work._tag != null ? (Tag)work._tag.Clone() : null;
            _gaugeVisible = work._gaugeVisible;
            _tagVisible = work._tagVisible;
            _bApplyAlignX = work._bApplyAlignX;
            _bApplyAlignY = work._bApplyAlignY;
            _bApplyAlignR = work._bApplyAlignR;

            _bindingPassCount = work._bindingPassCount;
            _bindingFailCount = work._bindingFailCount;
            _bindingProcessTimeText = work._bindingProcessTimeText != null ? String.Copy(work._bindingProcessTimeText) : null;
            _bindingIsResult = work._bindingIsResult;
            _bindingResultValue = work._bindingResultValue;
            _bindingAdditionalInfo = work._bindingAdditionalInfo;

            _colorResultValue = work._colorResultValue;
            _colorTargetValue = work._colorTargetValue;
            _colorSpace = work._colorSpace;

        }

        /// <summary>
        /// Returns an object typed as object, so callers cast it back to Work.
        /// </summary>
        public object Clone()
        {
            return new Work(this);
        }

        #endregion Constructors

        #region Properties

        #region Process Result

        /*
         * Match
         * Matching Point X 
         * Matching Point Y
         * Matching Angle
         */
        /// <summary>
        /// result of processing method
        /// if error occured during processing, error message will be assigned 
        /// default is ERROR_MESSAGE.ERROR_NONE
        /// </summary>
        [DisplayName("Result"), Description("Checking Error"), ReadOnly(true)]
        public ERROR_MESSAGE ErrorMessage
        {
            get { return _errorMessage; }
            // UpdateTagValue reads this, so set it before ResultValue when the gauge should show
            // the value; any error makes the gauge read 0.
            set { _errorMessage = value; }
        }

        /// <summary>
        /// pass or fail result of processing method
        /// default is false
        /// </summary>
        public bool IsResult
        {
            get { return _isResult; }
            set
            {
                // Also updates the bound copy, so the pass or fail column follows every run and
                // reset.
                _isResult = value;
                _bindingIsResult = value;
            }
        }

        /// <summary>
        /// result value of processing method
        /// default is 0
        /// </summary>
        [DisplayName("Result Value"), Description("Processing Result Value"), ReadOnly(true)]
        public int ResultValue
        {
            get { return _resultValue; }
            set
            {
                // Each assignment refreshes the tag through UpdateTagValue. Algorithms that write
                // ResultValue therefore move the gauge as they report, as long as ErrorMessage is
                // ERROR_NONE at that moment.
                _resultValue = value; _bindingResultValue = value;
                UpdateTagValue();
            }
        }

        [DisplayName("Match X"), Description("Matching Point X"), ReadOnly(true)]
        public int MatchX
        {
            get { return _matchX; }
            set { _matchX = value; }
        }

        [DisplayName("Match Y"), Description("Matching Point Y"), ReadOnly(true)]
        public int MatchY
        {
            get { return _matchY; }
            set { _matchY = value; }
        }

        [DisplayName("Match Angle"), Description("Matching Angle"), ReadOnly(true)]
        public double MatchAngle
        {
            get { return _matchAngle; }
            set { _matchAngle = value; }
        }

        [DisplayName("Similarity"), Description("Similarity"), ReadOnly(true)]
        public int Similarity
        {
            get { return _similarity; }
            set { _similarity = value; }
        }

        /*
         * Edge / Length / Angle
         * - EdgeAX / EdgeAY;
         */
        [DisplayName("Edge AX"), Description("Edge A's X coordinate"), ReadOnly(true)]
        public float EdgeAX
        {
            get { return _edgeAX; }
            set { _edgeAX = value; }
        }

        [DisplayName("Edge AY"), Description("Edge A's Y coordinate"), ReadOnly(true)]
        public float EdgeAY
        {
            get { return _edgeAY; }
            set { _edgeAY = value; }
        }

        /*
         * Length / Angle
         * - EdgeBX / EdgeBY;
         * Angle
         * - IntersectionAX / IntersectionAY
         * - IntersectionBX / IntersectionBY
         */
        [DisplayName("Edge BX"), Description("Edge B's X coordinate"), ReadOnly(true)]
        public float EdgeBX
        {
            get { return _edgeBX; }
            set { _edgeBX = value; }
        }

        [DisplayName("Edge BY"), Description("Edge B's Y coordinate"), ReadOnly(true)]
        public float EdgeBY
        {
            get { return _edgeBY; }
            set { _edgeBY = value; }
        }

        [DisplayName("Intersection AX"), Description("Intersection A's X coordinate"), ReadOnly(true)]
        public float IntersectionAX
        {
            get { return _intersectionAX; }
            set { _intersectionAX = value; }
        }

        [DisplayName("Intersection AY"), Description("Intersection A's Y coordinate"), ReadOnly(true)]
        public float IntersectionAY
        {
            get { return _intersectionAY; }
            set { _intersectionAY = value; }
        }

        [DisplayName("Intersection BX"), Description("Intersection B's X coordinate"), ReadOnly(true)]
        public float IntersectionBX
        {
            get { return _intersectionBX; }
            set { _intersectionBX = value; }
        }

        [DisplayName("Intersection BY"), Description("Intersection B's Y coordinate"), ReadOnly(true)]
        public float IntersectionBY
        {
            get { return _intersectionBY; }
            set { _intersectionBY = value; }
        }

        /*
         * Diameter
         */
        [DisplayName("Circle Center X"), Description("Circle Center's X coordinate"), ReadOnly(true)]
        public int CircleCenterX
        {
            get { return _circleCenterX; }
            set { _circleCenterX = value; }
        }

        [DisplayName("Circle Center Y"), Description("Circle Center's Y coordinate"), ReadOnly(true)]
        public int CircleCenterY
        {
            get { return _circleCenterY; }
            set { _circleCenterY = value; }
        }

        [DisplayName("Circle Radius"), Description("Circle Radius"), ReadOnly(true)]
        public int CircleRadius
        {
            get { return _circleRadius; }
            set { _circleRadius = value; }
        }

        [DisplayName("Circle Roundness"), Description("Circle Roundness"), ReadOnly(true)]
        public int Roundness
        {
            get { return _roundness; }
            set { _roundness = value; }
        }

        // Edge
        public PointF[] LineEdgeStart
        {
            // Returns the internal array itself. ProcessCore writes its elements in place, so
            // callers holding it see later results.
            get { return _lineEdgeStart; }
            set { _lineEdgeStart = value; }
        }

        // Edge
        public PointF[] LineEdgeEnd
        {
            get { return _lineEdgeEnd; }
            set { _lineEdgeEnd = value; }
        }

        // Area
        public PointF[] AreaCenter
        {
            get { return _areaCenter; }
            set { _areaCenter = value; }
        }
        /// <summary>
        /// Exposes the list object itself. ProcessCore, ResultParameterReset and the ROI handler
        /// assign new lists, so an old reference held by a caller stops updating.
        /// </summary>
        public List<Point> ResultPoints
        {
            get { return _resultPoints; }
            set { _resultPoints = value; }
        }

        #endregion Process Result

        #region Work

        /// <summary>
        /// Raised by Selected only when the value actually changes.
        /// </summary>
        public event EventHandler SelectedChanged;

        /// <summary>
        /// Returns the shared static array, so writing an element changes it for every Work.
        /// </summary>
        public static Bitmap[] WorkIcons { get { return _workIcons; } }

        public static string[] WorkTypeNames { get { return _workTypeNames; } }

        /// <summary>
        /// method type of working
        /// default is NONE
        /// </summary>
        public WORK_TYPE Type { get { return _workType; } private set { _workType = value; } }

        /// <summary>
        /// name of method
        /// </summary>
        public string Name { get { return _name; } set { _name = value; } }

        /// <summary>
        /// work index
        /// </summary>
        public int Index
        {
            get { return _index; }
            set
            {
                // The tag shows a 1-based number, so index 0 appears as 1, matching BindingIndex.
                _index = value;
                _tag.Index = _index + 1;
            }
        }

        /// <summary>
        /// format of image, work requires
        /// </summary>
        [DisplayName("Area Color"), Description("Area Color Mode"), DefaultValue(ImageLib.EnumType.COLOR_MODE.DARK_ON_BRIGHT)]
        public COLOR_MODE AreaColor
        {
            get { return _eAreaColorMode; }
            set { _eAreaColorMode = value; }
        }

        /// <summary>
        /// method of pattern matching algorithm
        /// default is MATCH_ALGORITHM.MATCH_SAD
        /// </summary>
        [DisplayName("Match Algorithm"), Description("Matching Algorithm"), DefaultValue(ImageLib.EnumType.MATCH_ALGORITHM.MATCH_SAD)]
        public MATCH_ALGORITHM MatchAlgorithm
        {
            get { return _eMatchAlgorithm; }
            set { _eMatchAlgorithm = value; }
        }

        /// <summary>
        /// contrast of alignment edge
        /// default is EDGE_CONTRAST.EDGE_CONTRAST_LOW
        /// </summary>
        [DisplayName("Edge Contrast"), Description("Edge Contrast"), DefaultValue(ImageLib.EnumType.EDGE_CONTRAST.EDGE_CONTRAST_LOW)]
        public EDGE_CONTRAST EdgeContrast
        {
            get { return _alignmentEdgeContrast; }
            set { _alignmentEdgeContrast = value; }
        }

        /// <summary>
        /// edge direction of alignment
        /// </summary>
        [DisplayName("Edge Direction"), Description("Edge Detection Direction"), DefaultValue(EDGE_DIRECTION.EDGE_DIRECTION_CURVE)]
        public EDGE_DIRECTION EdgeDirection
        {
            get { return _alignmentEdgeDirection; }
            set { _alignmentEdgeDirection = value; }
        }

        /// <summary>
        /// alignment for X-axis
        /// default is -1
        /// </summary>
        [DisplayName("Align X"), Description("Alignment X"), DefaultValue(-1)]
        public int AlignemntX
        {
            get { return _alignmentX; }
            set { _alignmentX = value; }
        }

        /// <summary>
        /// alignment for Y-axis
        /// default is -1
        /// </summary>
        [DisplayName("Align Y"), Description("Alignment Y"), DefaultValue(-1)]
        public int AlignemntY
        {
            get { return _alignmentY; }
            set { _alignmentY = value; }
        }

        /// <summary>
        /// alignment for rotation
        /// default is 0.0
        /// </summary>
        [DisplayName("Align Angle"), Description("Alignment Angle"), DefaultValue(0.0)]
        public double AlignmentAngle
        {
            get { return _alignmentAngle; }
            set { _alignmentAngle = value; }
        }

        /// <summary>
        /// minimum threshold for edge detecting
        /// default is 5
        /// </summary>
        [DisplayName("Min Edge Thres."), Description("Minimum Edge Threshold"), DefaultValue(5)]
        public int MinEdgeThreshold
        {
            get { return _minEdgeThreshold; }
            set { _minEdgeThreshold = value; }
        }

        /// <summary>
        /// maximum threshold for edge detecting
        /// default is 50
        /// </summary>
        [DisplayName("Max Edge Thres."), Description("Maximum Edge Threshold"), DefaultValue(50)]
        public int MaxEdgeThreshold
        {
            get { return _maxEdgeThreshold; }
            set { _maxEdgeThreshold = value; }
        }

        /// <summary>
        /// brightness threshold which will be used in binary image
        /// </summary>
        [DisplayName("Thres."), Description("Bright Threshold"), DefaultValue(128)]
        public int BrightThreshold
        {
            get { return _brightThreshold; }
            set { _brightThreshold = value; }
        }

        /// <summary>
        /// minimum ok threshold of working result
        /// default is 0
        /// </summary>
        [DisplayName("Min Thres."), Description("Minimum Threshold"), DefaultValue(0)]
        public int MinThreshold
        {
            get { return _minThreshold; }
            set
            {
                // For diameter the limit becomes a ring radius and is read back, so any ROI
                // clamping shows up in the stored value. Example: 100 gives radius 50, and the
                // stored limit is 50*2+1 = 101; 101 also gives 101, so stored diameter limits are
                // odd.
                if (_workType == ImageLib.EnumType.WORK_TYPE.WORK_MEASURE_DIAMETER)
                {
                    int radius = value / 2;
                    ((ConcentricCircleROI)ROI).InnerRadius = radius;
                    value = ((ConcentricCircleROI)ROI).InnerRadius * 2 + 1;
                }
                _minThreshold = value;
                // Redraws the gauge limits after every change, using the rules for the type in
                // UpdateTagRange.
                UpdateTagRange();
            }
        }

        /// <summary>
        /// maximum ok threshold of working result
        /// default is 0
        /// </summary>
        [DisplayName("Max Thres."), Description("Maximum Threshold"), DefaultValue(0)]
        public int MaxThreshold
        {
            get { return _maxThreshold; }
            set
            {
                if (_workType == ImageLib.EnumType.WORK_TYPE.WORK_MEASURE_DIAMETER)
                {
                    // Same round trip through OuterRadius: 120 gives radius 60 and is stored as
                    // 121.
                    int radius = value / 2;
                    ((ConcentricCircleROI)ROI).OuterRadius = radius;
                    value = ((ConcentricCircleROI)ROI).OuterRadius * 2 + 1;
                }
                _maxThreshold = value;
                UpdateTagRange();
            }
        }

        /// <summary>
        /// minimum angle threshold for edge detecting
        /// default is 0
        /// </summary>
        public int MinAngle
        {
            get { return _minAngle; }
            set { _minAngle = value; }
        }

        /// <summary>
        /// maximum angle threshold for edge detecting
        /// default is 360
        /// </summary>
        public int MaxAngle
        {
            get { return _maxAngle; }
            set { _maxAngle = value; }
        }

        /// <summary>
        /// filtering threshold
        /// default is 10
        /// </summary>
        [DisplayName("Filter Thres."), Description("Filter Threshold"), DefaultValue(10)]
        public int AreaFilterThreshold
        {
            get { return _areaFilterThreshold; }
            set { _areaFilterThreshold = value; }
        }

        /// <summary>
        /// detecting direction in/out
        /// </summary>
        [DisplayName("Direction"), Description("Circle Detection Direction"), DefaultValue(ImageLib.EnumType.CIRCLE_DIRECTION.INSIDE_TO_OUTSIDE)]
        public CIRCLE_DIRECTION CircleDirection
        {
            get { return _circleDirection; }
            set { _circleDirection = value; }
        }

        /// <summary>
        /// Check Angle
        /// </summary>
        [DisplayName("Check Angle"), Description("Angle Tolerance Threshold"), DefaultValue(10)]
        public int ToleranceAngle
        {
            get { return _toleranceAngle; }
            set { _toleranceAngle = value; }
        }

        /// <summary>
        /// number of counting of pass result
        /// </summary>
        [DisplayName("Pass Count"), Description("Pass Count"), DefaultValue(0), ReadOnly(true)]
        public int PassCount
        {
            get { return _passCount; }
            set
            {
                // Keeps the bound copy equal, so BindingStatisticText reflects the new count.
                _passCount = value;
                _bindingPassCount = value;
            }
        }

        /// <summary>
        /// Setter mirrors into the bound copy like PassCount; ProcessCore increments it whenever a
        /// run ends without IsResult.
        /// </summary>
        public int FailCount
        {
            get { return _failCount; }
            set
            {
                _failCount = value; _bindingFailCount = value;
            }
        }

        /// <summary>
        /// elapsed time for processing use
        /// </summary>
        public float ProcessTime
        {
            get { return _processTime; }
            set
            {
                // 0 is shown as "-". Other values use two decimals with the current culture, so
                // 12.345 shows as "12.35" or "12,35".
                _processTime = value;
                if (value == 0)
                {
                    _bindingProcessTimeText = "-";
                }
                else
                {
                    _bindingProcessTimeText = String.Format("{0:N2}", value);
                }
            }
        }

        /// <summary>
        /// Get or set roi object of working
        /// if ROI is SingleROI type, SingleROI will be set
        /// if ROI is DoubleROI type, DoubleROI will be set
        /// </summary>
        public ROI ROI
        {
            get { return _roi; }
            set
            {
                // Any non-null value that is not a SingleROI is cast to DoubleROI, so it must
                // derive from one of the two. A null clears both typed fields.
                if (value != null)
                {
                    if (value is SingleROI)
                    {
                        this.SingleROI = (SingleROI)value;
                        // _roi is taken from the typed field just set, keeping both references on
                        // the same object.
                        _roi = this.SingleROI;
                    }
                    else
                    {
                        this.DoubleROI = (DoubleROI)value;
                        _roi = this.DoubleROI;
                    }
                }
                else
                {
                    this.SingleROI = null;
                    this.DoubleROI = null;
                }
            }
        }

        /// <summary>
        /// Single ROI
        /// </summary>
        public SingleROI SingleROI
        {
            get { return _singleROI; }
            // Each assignment subscribes ROI_OriginalDataChanged, so a change to the region's data
            // clears stale results. The subscription is added here and not removed.
            private set
            {
                _singleROI = value;
                if (_singleROI != null)
                {
                    _singleROI.OriginalDataChanged += new EventHandler(ROI_OriginalDataChanged);
                }
            }
        }


        /// <summary>
        /// double ROI
        /// </summary>
        public DoubleROI DoubleROI
        {
            get { return _doubleROI; }
            private set
            {
                _doubleROI = value;
                if (_doubleROI != null)
                {
                    _doubleROI.OriginalDataChanged += new EventHandler(ROI_OriginalDataChanged);
                }
            }
        }

        /// <summary>
        /// Generalized Hough Table
        /// </summary>
        public GHT GHT
        {
            // Public setter lets a caller install a table built elsewhere; run-time GHT processing
            // uses whatever is stored here.
            get { return _ght; }
            set { _ght = value; }
        }

        /// <summary>
        /// is selected?
        /// </summary>
        public bool Selected { get { return _selected; } set { if (_selected != value) { _selected = value; ROI.Bold = _selected; _tag.Bold = _selected; OnSelectedChanged(new EventArgs()); } } }

        /// <summary>
        /// is visible drawing gauge?
        /// </summary>
        public bool GaugeVisible { get { return _gaugeVisible; } set { _gaugeVisible = value; } }

        /// <summary>
        /// is visible drawing tag?
        /// default value is true
        /// </summary>
        [DisplayName("Visible Tag"), Description("Display Tag GUI"), DefaultValue(true)]
        public bool TagVisible
        {
            get { return _tagVisible; }
            set { _tagVisible = value; }
        }

        /// <summary>
        /// is Apply Align X?
        /// default value is true
        /// </summary>
        public bool bApplyAlignX
        {
            get { return _bApplyAlignX; }
            set { _bApplyAlignX = value; }
        }


        /// <summary>
        /// is Apply Align Y?
        /// default value is true
        /// </summary>
        public bool bApplyAlignY
        {
            get { return _bApplyAlignY; }
            set { _bApplyAlignY = value; }
        }

        /// <summary>
        /// is Apply Align R?
        /// default value is true
        /// </summary>
        public bool bApplyAlignR
        {
            get { return _bApplyAlignR; }
            set { _bApplyAlignR = value; }
        }

        #endregion Working

        #region Binding

        public string BindingName
        {
            get
            {
                // Adds a third bracket only when the additional info is non-empty. Example: name
                // "Work", value 42 and info "X:10 Y:20 R:1.5" give "Work [42] [X:10 Y:20 R:1.5]";
                // with empty info the result is "Work [42]".
                if (this.BindingResultValue1 != String.Empty)
                {
                    return String.Format("{0} [{1}] [{2}]", _name, _bindingResultValue, _bindingAdditionalInfo);

                }
                else
                {
                    return String.Format("{0} [{1}]", _name, _bindingResultValue);
                }
            }
        }

        /// <summary>
        /// 1-based display index, the same number the tag shows.
        /// </summary>
        public int BindingIndex { get { return _index + 1; } }

        /// <summary>
        /// Indexes the static table by the step's type value, so it needs the enum layout the
        /// static constructor assumes.
        /// </summary>
        public string TypeAbbriviation { get { return _workTypeAbbriviation[(int)_workType]; } }

        public string BindingStatisticText
        {
            get
            {
                // Uses the bound copies, which can differ from the real counters after a direct
                // Binding* assignment.
                float count = ((float)_bindingPassCount + (float)_bindingFailCount);
                if (count != 0)
                {
                    float passRate = _bindingPassCount / count;
                    // The pass rate is cut, not rounded, to one decimal. Example: 2 passes and 1
                    // fail give 0.6667, then (int)666.7 = 666, then 66.6, shown as "2/1(66.6%)".
                    float percent = float.IsNaN(passRate) ? 0 : (int)(passRate * 1000) / 10f;
                    return String.Format("{0}/{1}({2:N1}%)", _bindingPassCount, _bindingFailCount, percent);
                }
                else
                {
                    // No runs yet, so a fixed text replaces a division by zero.
                    return "0/0(0.0%)";
                }
            }
        }

        public string BindingProcessTimeText { get { return _bindingProcessTimeText; } set { _bindingProcessTimeText = value; } }

        /// <summary>
        /// The Binding* setters change only the displayed copies; real counters and results keep
        /// their values.
        /// </summary>
        public int BindingPassCount { get { return _bindingPassCount; } set { _bindingPassCount = value; } }

        public int BindingFailCount { get { return _bindingFailCount; } set { _bindingFailCount = value; } }

        public int BindingResultValue0 { get { return _bindingResultValue; } set { _bindingResultValue = value; } }

        public string BindingResultValue1 { get { return _bindingAdditionalInfo; } set { _bindingAdditionalInfo = value; } }

        public bool BindingIsResult { get { return _bindingIsResult; } set { _bindingIsResult = value; } }

        #endregion Binding
        
        #region Color

        public ColorInfo ColorResultValue
        {
            // Written by the colour algorithms through this object; teaching colour identification
            // copies it into ColorTargetValue.
            get { return _colorResultValue; }
            set { _colorResultValue = value; }
        }

        public ColorInfo ColorTargetValue
        {
            get { return _colorTargetValue; }
            set { _colorTargetValue = value; }
        }

        /// <summary>
        /// method ColorSpace for processing
        /// default is COLOR_SPACE.RGB
        /// </summary>
        public COLOR_SPACE ColorSpace
        {
            get { return _colorSpace; }
            set { _colorSpace = value; }
        }

        #endregion

        #endregion Properties

        #region Methods

        /// <summary>
        /// Draw method working result
        /// </summary>
        /// <param name="graphics">Graphics object of Draw interface</param>
        public void Draw(Graphics graphics)
        {
            // Any exception while drawing is caught and ignored, so a missing ROI, null array or
            // bad result leaves the overlay partly drawn instead of breaking the paint.
            try
            {
                switch (_workType)
                {
                    case WORK_TYPE.WORK_PRESENCE_BRIGHTNESS:
                    case WORK_TYPE.WORK_PRESENCE_CONTRAST:
                    case WORK_TYPE.WORK_PRESENCE_AREA:
                    case WORK_TYPE.WORK_COLOR_IDENTIFICATION:
                        // The result overlay is painted only in View mode after the ROI is
                        // created. While editing, only the ROI itself is drawn.
                        if (SingleROI.Mode == ROI_Mode.View && SingleROI.Created)
                        {
                            // One ARGB pixel per pixel of the ROI bound. Result points are
                            // relative to the bound's top-left, so point (x,y) starts at byte
                            // y*stride + x*4.
                            using (Bitmap copiedMap = new Bitmap(SingleROI.AlignedPixelPointsBound.Width, SingleROI.AlignedPixelPointsBound.Height, PixelFormat.Format32bppArgb))
                            {
                                BitmapData copiedData = copiedMap.LockBits(new Rectangle(0, 0, copiedMap.Width, copiedMap.Height), ImageLockMode.ReadWrite, copiedMap.PixelFormat);
                                unsafe
                                {
                                    byte* pCopiedData = (byte*)copiedData.Scan0.ToPointer();
                                    int copiedStride = copiedData.Stride;
                                    for (int i = 0; i < ResultPoints.Count; ++i)
                                    {
                                        // GDI+ stores 32bpp ARGB pixels in B, G, R, A byte order.
                                        // Pre-incrementing skips blue and writes green 165, red
                                        // 255 and alpha 100, a semi-transparent orange.
                                        int index = ResultPoints[i].Y * copiedStride + ResultPoints[i].X * 4;
                                        pCopiedData[++index] = 165;
                                        pCopiedData[++index] = 255;
                                        pCopiedData[++index] = 100;
                                    }
                                }
                                // The bits must be unlocked before DrawImage can use the bitmap.
                                copiedMap.UnlockBits(copiedData);

                                InterpolationMode oldMode = graphics.InterpolationMode;
                                // Nearest-neighbour keeps each marked pixel a sharp square when
                                // zoomed. The previous mode is restored afterwards so later
                                // drawing is unaffected.
                                graphics.InterpolationMode = InterpolationMode.NearestNeighbor;
                                // Shifting by half a pixel before scaling aligns the overlay
                                // squares with the pixels of the displayed image. The destination
                                // size is the bound size times the ROI scale, and the source is
                                // the whole overlay bitmap.
                                graphics.DrawImage(copiedMap, new RectangleF(ImageLib.Functions.ROI.ROI.CalcDrawingPoint(new PointF(SingleROI.AlignedPixelPointsBound.X - 0.5f, SingleROI.AlignedPixelPointsBound.Y - 0.5f), SingleROI.Scale),
                                                                      new SizeF(SingleROI.AlignedPixelPointsBound.Width * SingleROI.Scale, SingleROI.AlignedPixelPointsBound.Height * SingleROI.Scale)),
                                                    new RectangleF(0, 0, SingleROI.AlignedPixelPointsBound.Width, SingleROI.AlignedPixelPointsBound.Height),
                                                   GraphicsUnit.Pixel);
                                graphics.InterpolationMode = oldMode;
                            }

                        }
                        // The ROI outline is drawn after the overlay so it stays on top, and
                        // receives IsResult for its pass or fail look.
                        SingleROI.Draw(graphics, IsResult);
                        break;
                    case WORK_TYPE.WORK_MEASURE_OBJECT_COUNT:
                        if (SingleROI.Mode == ROI_Mode.View && SingleROI.Created)
                        {
                            using (Bitmap copiedMap = new Bitmap(SingleROI.AlignedPixelPointsBound.Width, SingleROI.AlignedPixelPointsBound.Height, PixelFormat.Format32bppArgb))
                            {
                                BitmapData copiedData = copiedMap.LockBits(new Rectangle(0, 0, copiedMap.Width, copiedMap.Height), ImageLockMode.ReadWrite, copiedMap.PixelFormat);
                                unsafe
                                {
                                    byte* pCopiedData = (byte*)copiedData.Scan0.ToPointer();
                                    int copiedStride = copiedData.Stride;
                                    for (int i = 0; i < ResultPoints.Count; ++i)
                                    {
                                        int index = ResultPoints[i].Y * copiedStride + ResultPoints[i].X * 4;
                                        pCopiedData[++index] = 165;
                                        pCopiedData[++index] = 255;
                                        pCopiedData[++index] = 100;
                                    }
                                }
                                copiedMap.UnlockBits(copiedData);

                                InterpolationMode oldMode = graphics.InterpolationMode;
                                graphics.InterpolationMode = InterpolationMode.NearestNeighbor;
                                graphics.DrawImage(copiedMap, new RectangleF(ImageLib.Functions.ROI.ROI.CalcDrawingPoint(new PointF(SingleROI.AlignedPixelPointsBound.X - 0.5f, SingleROI.AlignedPixelPointsBound.Y - 0.5f), SingleROI.Scale),
                                                                      new SizeF(SingleROI.AlignedPixelPointsBound.Width * SingleROI.Scale, SingleROI.AlignedPixelPointsBound.Height * SingleROI.Scale)),
                                                    new RectangleF(0, 0, SingleROI.AlignedPixelPointsBound.Width, SingleROI.AlignedPixelPointsBound.Height),
                                                   GraphicsUnit.Pixel);
                                graphics.InterpolationMode = oldMode;

                                // A cross for each counted object: a 16-pixel black cross under a
                                // 14-pixel orange cross, centred on the object centre converted to
                                // drawing coordinates. Out-of-range ROIs get no crosses.
                                if (AreaCenter != null && !SingleROI.IsOutOfRange)
                                {
                                    Pen pen = new Pen(Color.Black, 4.4f);
                                    Pen pen2 = new Pen(Color.DarkOrange, 3f);
                                    for (int i = 0; i < AreaCenter.Length; ++i)
                                    {
                                        PointF draw = ROI.CalcDrawingPoint(AreaCenter[i], SingleROI.Scale);
                                        graphics.DrawLine(pen, new PointF(draw.X - 8, draw.Y), new PointF(draw.X + 8, draw.Y));
                                        graphics.DrawLine(pen, new PointF(draw.X, draw.Y - 8), new PointF(draw.X, draw.Y + 8));
                                        graphics.DrawLine(pen2, new PointF(draw.X - 7, draw.Y), new PointF(draw.X + 7, draw.Y));
                                        graphics.DrawLine(pen2, new PointF(draw.X, draw.Y - 7), new PointF(draw.X, draw.Y + 7));
                                    }
                                }
                            }
                        }
                        SingleROI.Draw(graphics, IsResult);
                        break;
                    case WORK_TYPE.WORK_PRESENCE_EDGE:
                        if (SingleROI.Mode == ROI_Mode.View && SingleROI.Created)
                        {
                            // Each fitted line point becomes a blue dot six scaled pixels wide.
                            // The point is made absolute by adding the ROI bound origin before
                            // scaling.
                            float pointWidth = ROI.Scale * 6;
                            float offset = (float)(ROI.Scale * 0.5);
                            SolidBrush sb = new SolidBrush(
                                Color.FromArgb(255, 0, 0, 255));
                            for (int i = 0; i < ResultPoints.Count; ++i)
                            {
                                graphics.FillEllipse(
                                    sb,
                                    (SingleROI.AlignedPixelPointsBound.X + ResultPoints[i].X) * ROI.Scale - offset,
                                    (SingleROI.AlignedPixelPointsBound.Y + ResultPoints[i].Y) * ROI.Scale - offset,
                                    pointWidth,
                                    pointWidth);
                            }
                        }
                        SingleROI.Draw(graphics, IsResult);

                        // EdgeAX and EdgeAY stay at -3 after a failed run or ROI edit, so this
                        // test hides the marker, line and label when no edge was found.
                        if (SingleROI.Created && EdgeAX >= 0 && EdgeAY >= 0 && !SingleROI.IsOutOfRange)
                        {
                            Pen p = new Pen(ROI.CurrentColor, 2.0f);
                            if (SingleROI.Mode == ROI_Mode.View)
                            {
                                // Draws the 30-pixel segment that ProcessCore placed along the
                                // fitted line, in the ROI's current colour.
                                graphics.DrawLine(p,
                                    ImageLib.Functions.ROI.ROI.CalcDrawingPoint(new PointF(IntersectionAX, IntersectionAY), SingleROI.Scale),
                                    ImageLib.Functions.ROI.ROI.CalcDrawingPoint(new PointF(IntersectionBX, IntersectionBY), SingleROI.Scale));
                            }

                            if (SingleROI.Created)
                            {
                                PointF match = ImageLib.Functions.ROI.ROI.CalcDrawingPoint(new PointF(EdgeAX, EdgeAY), SingleROI.Scale);

                                float width = this.SingleROI.SizeHandleWidth;
                                float offsetMacher = width * 0.5f;

                                // A round marker the size of the ROI's resize handle, centred on
                                // the edge point, with a black outline under an orange fill.
                                RectangleF rectHandle = new RectangleF(match.X - offsetMacher, match.Y - offsetMacher, width, width);
                                graphics.DrawEllipse(new Pen(Color.Black, 1.5f), rectHandle);     // pen for macher
                                graphics.FillEllipse(Brushes.DarkOrange, rectHandle);                               // brush for macher

                                if (SingleROI.Mode == ROI_Mode.View)
                                {
                                    GraphicsPath textPath = new GraphicsPath();
                                    Font result = new Font("Arial", 15f, FontStyle.Bold);
                                    // The label shows the marker's drawing-space X and Y and the
                                    // measured angle, and is placed at the ROI's tag location for
                                    // a 135 by 25 box. It is outlined in black and filled orange.
                                    textPath.AddString(String.Format("X:{0}, Y:{1}, {2}˚", (int)match.X, (int)match.Y, ResultValue),
                                        result.FontFamily, (int)result.Style, result.Size,
                                        ROI.CalcTagLocation(new Size(135, 25)),
                                        null);
                                    graphics.DrawPath(
                                        new Pen(Color.Black, 2f),
                                        textPath);
                                    graphics.FillPath(Brushes.DarkOrange,
                                        textPath);
                                }
                            }
                        }

                        break;
                    case WORK_TYPE.WORK_MEASURE_LENGTH:
                        DoubleROI.Draw(graphics, IsResult);
                        // Requires both edge points. A -3 left by any failed step hides the fitted
                        // lines, the connector and the markers.
                        if (DoubleROI.Created && !DoubleROI.IsOutOfRange && EdgeAX >= 0 && EdgeAY >= 0 && EdgeBX >= 0 && EdgeBY >= 0)
                        {
                            Pen p;
                            // The fitted edge lines take the ROI's pass or fail colour from this
                            // run's result.
                            if (IsResult)
                            {
                                p = new Pen(ROI.PassColor, 2.0f);
                            }
                            else
                            {
                                p = new Pen(ROI.FailColor, 2.0f);
                            }

                            if (DoubleROI.Mode == ROI_Mode.View)
                            {
                                // Draws each fitted edge segment, A's from index 0 and B's from
                                // index 1, both written by ProcessCore during the run.
                                graphics.DrawLine(p,
                                    ImageLib.Functions.ROI.ROI.CalcDrawingPoint(LineEdgeStart[0], DoubleROI.Scale),
                                    ImageLib.Functions.ROI.ROI.CalcDrawingPoint(LineEdgeEnd[0], DoubleROI.Scale));
                                graphics.DrawLine(p,
                                    ImageLib.Functions.ROI.ROI.CalcDrawingPoint(LineEdgeStart[1], DoubleROI.Scale),
                                    ImageLib.Functions.ROI.ROI.CalcDrawingPoint(LineEdgeEnd[1], DoubleROI.Scale));
                            }

                            PointF match = ImageLib.Functions.ROI.ROI.CalcDrawingPoint(new PointF(EdgeAX, EdgeAY), DoubleROI.Scale);
                            PointF match2 = ImageLib.Functions.ROI.ROI.CalcDrawingPoint(new PointF(EdgeBX, EdgeBY), DoubleROI.Scale);

                            float width = this.DoubleROI.SizeHandleWidth;
                            float offsetMacher = width * 0.5f;

                            RectangleF rectHandle = new RectangleF(match.X - offsetMacher, match.Y - offsetMacher, width, width);
                            RectangleF rectHandle2 = new RectangleF(match2.X - offsetMacher, match2.Y - offsetMacher, width, width);

                            // A slightly wider black line goes first and an orange line over it,
                            // so the connector appears outlined. The markers follow the same
                            // two-layer pattern.
                            graphics.DrawLine(new Pen(Color.Black, 2.2f), match, match2);   // pen for line between Macher

                            graphics.DrawEllipse(new Pen(Color.Black, 1.5f), rectHandle);     // pen for macher
                            graphics.DrawEllipse(new Pen(Color.Black, 1.5f), rectHandle2);    // pen for macher

                            graphics.DrawLine(new Pen(Color.DarkOrange, 1.8f), match, match2);   // pen for line between Macher

                            graphics.FillEllipse(Brushes.DarkOrange, rectHandle);                               // brush for macher
                            graphics.FillEllipse(Brushes.DarkOrange, rectHandle2);                              // brush for macher
                        }
                        break;
                    case WORK_TYPE.WORK_MEASURE_ANGLE:
                        DoubleROI.Draw(graphics, IsResult);
                        if (DoubleROI.Created && !DoubleROI.IsOutOfRange && EdgeAX >= 0 && EdgeAY >= 0 && EdgeBX >= 0 && EdgeBY >= 0)
                        {
                            Pen p;
                            if (IsResult)
                            {
                                p = new Pen(ROI.PassColor, 2.0f);
                            }
                            else
                            {
                                p = new Pen(ROI.FailColor, 2.0f);
                            }

                            if (DoubleROI.Mode == ROI_Mode.View)
                            {
                                graphics.DrawLine(p,
                                    ImageLib.Functions.ROI.ROI.CalcDrawingPoint(LineEdgeStart[0], DoubleROI.Scale),
                                    ImageLib.Functions.ROI.ROI.CalcDrawingPoint(LineEdgeEnd[0], DoubleROI.Scale));
                                graphics.DrawLine(p,
                                    ImageLib.Functions.ROI.ROI.CalcDrawingPoint(LineEdgeStart[1], DoubleROI.Scale),
                                    ImageLib.Functions.ROI.ROI.CalcDrawingPoint(LineEdgeEnd[1], DoubleROI.Scale));
                            }

                            PointF match = ImageLib.Functions.ROI.ROI.CalcDrawingPoint(new PointF(EdgeAX, EdgeAY), DoubleROI.Scale);
                            PointF match2 = ImageLib.Functions.ROI.ROI.CalcDrawingPoint(new PointF(EdgeBX, EdgeBY), DoubleROI.Scale);

                            float width = this.DoubleROI.SizeHandleWidth;
                            float offsetMacher = width * 0.5f;

                            RectangleF rectHandle = new RectangleF(match.X - offsetMacher, match.Y - offsetMacher, width, width);
                            RectangleF rectHandle2 = new RectangleF(match2.X - offsetMacher, match2.Y - offsetMacher, width, width);

                            // Each edge point is joined to the crossing point of the two fitted
                            // lines, so the drawing shows the two arms of the measured angle.
                            graphics.DrawLine(new Pen(Color.Black, 2.2f), match, ImageLib.Functions.ROI.ROI.CalcDrawingPoint(new PointF(IntersectionAX, IntersectionAY), DoubleROI.Scale));   // pen for line between Macher
                            graphics.DrawLine(new Pen(Color.Black, 2.2f), match2, ImageLib.Functions.ROI.ROI.CalcDrawingPoint(new PointF(IntersectionBX, IntersectionBY), DoubleROI.Scale));   // pen for line between Macher

                            graphics.DrawEllipse(new Pen(Color.Black, 1.5f), rectHandle);     // pen for macher
                            graphics.DrawEllipse(new Pen(Color.Black, 1.5f), rectHandle2);    // pen for macher

                            graphics.DrawLine(new Pen(Color.DarkOrange, 1.8f), match, ImageLib.Functions.ROI.ROI.CalcDrawingPoint(new PointF(IntersectionAX, IntersectionAY), DoubleROI.Scale));   // pen for line between Macher
                            graphics.DrawLine(new Pen(Color.DarkOrange, 1.8f), match2, ImageLib.Functions.ROI.ROI.CalcDrawingPoint(new PointF(IntersectionBX, IntersectionBY), DoubleROI.Scale));   // pen for line between Macher


                            graphics.FillEllipse(Brushes.DarkOrange, rectHandle);                               // brush for macher
                            graphics.FillEllipse(Brushes.DarkOrange, rectHandle2);                              // brush for macher
                        }
                        break;
                    case WORK_TYPE.WORK_MEASURE_DIAMETER:
                        // Circle edge points are relative to region A's bound, which is added back
                        // before scaling.
                        if (DoubleROI.Mode == ROI_Mode.View && DoubleROI.Created)
                        {
                            float pointWidth = ROI.Scale * 3;
                            float offset = (float)(ROI.Scale * 0.5);
                            SolidBrush sb = new SolidBrush(
                                Color.FromArgb(255, 0, 0, 255));
                            for (int i = 0; i < ResultPoints.Count; ++i)
                            {
                                graphics.FillEllipse(
                                    sb,
                                    (DoubleROI.AlignedPixelPointsBound_A.X + ResultPoints[i].X) * ROI.Scale - offset,
                                    (DoubleROI.AlignedPixelPointsBound_A.Y + ResultPoints[i].Y) * ROI.Scale - offset,
                                    pointWidth,
                                    pointWidth);
                            }
                        }
                        // CircleRadius is 0 after a failure or ROI edit, which hides the fitted
                        // circle. The drawn rectangle starts at centre minus radius with a side of
                        // 2*radius, both scaled.
                        if (CircleRadius > 0)
                        {
                            RectangleF rect = new RectangleF(
                                ImageLib.Functions.ROI.ROI.CalcDrawingPoint(new PointF((CircleCenterX - CircleRadius), (CircleCenterY - CircleRadius)), DoubleROI.Scale),
                                new SizeF(CircleRadius * 2 * DoubleROI.Scale, CircleRadius * 2 * DoubleROI.Scale));

                            Pen pen = new Pen(Color.Black, 4.4f);
                            graphics.DrawEllipse(pen, rect);

                            Pen pen2 = new Pen(Color.DarkOrange, 3f);
                            graphics.DrawEllipse(pen2, rect);
                        }
                        DoubleROI.Draw(graphics, IsResult);
                        break;
                    case WORK_TYPE.WORK_ALIGNMENT_GHT:
                        // The ROI is drawn first here, so the GHT points and arrows stay on top of
                        // it.
                        DoubleROI.Draw(graphics, IsResult);
                        if (DoubleROI.Created)
                        {
                            if (DoubleROI.Mode == ROI_Mode.View)
                            {
                                float pointWidth = ROI.Scale * 3;
                                float offset = (float)(ROI.Scale * 0.5);
                                SolidBrush sb = new SolidBrush(
                                    Color.FromArgb(255, 0, 0, 255));
                                // GHT edge points are already in image coordinates, so only the
                                // scale is applied.
                                for (int i = 0; i < ResultPoints.Count; ++i)
                                {
                                    graphics.FillEllipse(
                                        sb,
                                        ResultPoints[i].X * ROI.Scale - offset,
                                        ResultPoints[i].Y * ROI.Scale - offset,
                                        pointWidth,
                                        pointWidth);
                                }
                            }

                            PointF PointCenter;
                            // A passing run draws the axes at the match, rotated by the match
                            // angle. Otherwise they sit unrotated at the taught alignment
                            // position.
                            if (IsResult)
                            {
                                PointCenter = ImageLib.Functions.ROI.ROI.CalcDrawingPoint(new PointF(MatchX, MatchY), DoubleROI.Scale);
                            }
                            else
                            {
                                PointCenter = ImageLib.Functions.ROI.ROI.CalcDrawingPoint(new PointF(AlignemntX, AlignemntY), DoubleROI.Scale);
                            }

                            // Points 0 and 1 are 45-pixel arrow tips along +X and upward. Points 2
                            // and 3 are 47-pixel tips for the wider black background arrows, so an
                            // outline shows around the orange ones.
                            PointF[] point = new PointF[] { new PointF(PointCenter.X + 45, PointCenter.Y), new PointF(PointCenter.X, PointCenter.Y - 45), new PointF(PointCenter.X + 47, PointCenter.Y), new PointF(PointCenter.X, PointCenter.Y - 47) };
                            Matrix matrix = new Matrix();

                            float angle;
                            if (IsResult)
                            {
                                // MatchAngle is in radians. It is converted to degrees and negated
                                // for Matrix.RotateAt, so 0.1 radians becomes about -5.73 degrees.
                                angle = (float)(-MatchAngle * 180 / Math.PI);
                            }
                            else
                            {
                                angle = 0;
                            }

                            matrix.RotateAt(angle, PointCenter);

                            matrix.TransformPoints(point);

                            // A selected step gets thicker arrows, following the ROI's Bold flag
                            // that Selected sets.
                            Pen backgroundPen = new Pen(Color.Black, ROI.Bold ? 6.4f : 4.4f);
                            backgroundPen.StartCap = LineCap.Round;
                            backgroundPen.EndCap = LineCap.ArrowAnchor;

                            Pen pen = new Pen(Color.DarkOrange, ROI.Bold ? 5 : 3);
                            pen.StartCap = LineCap.Round;
                            pen.EndCap = LineCap.ArrowAnchor;

                            graphics.DrawLine(backgroundPen, PointCenter, point[3]);
                            graphics.DrawLine(backgroundPen, PointCenter, point[2]);

                            graphics.DrawLine(pen, PointCenter, point[0]);
                            graphics.DrawLine(pen, PointCenter, point[1]);
                        }
                        break;
                    case WORK_TYPE.WORK_COLOR_AREA:
                        // Colour area marks matching pixels of region B, so the overlay uses B's
                        // bound rather than A's.
                        if (DoubleROI.Mode == ROI_Mode.View && DoubleROI.Created)
                        {
                            using (Bitmap copiedMap = new Bitmap(DoubleROI.AlignedPixelPointsBound_B.Width, DoubleROI.AlignedPixelPointsBound_B.Height, PixelFormat.Format32bppArgb))
                            {
                                BitmapData copiedData = copiedMap.LockBits(new Rectangle(0, 0, copiedMap.Width, copiedMap.Height), ImageLockMode.ReadWrite, copiedMap.PixelFormat);
                                unsafe
                                {
                                    byte* pCopiedData = (byte*)copiedData.Scan0.ToPointer();
                                    int copiedStride = copiedData.Stride;
                                    for (int i = 0; i < ResultPoints.Count; ++i)
                                    {
                                        int index = ResultPoints[i].Y * copiedStride + ResultPoints[i].X * 4;
                                        pCopiedData[++index] = 165;
                                        pCopiedData[++index] = 255;
                                        pCopiedData[++index] = 100;
                                    }
                                }
                                copiedMap.UnlockBits(copiedData);

                                InterpolationMode oldMode = graphics.InterpolationMode;
                                graphics.InterpolationMode = InterpolationMode.NearestNeighbor;
                                graphics.DrawImage(copiedMap, new RectangleF(ImageLib.Functions.ROI.ROI.CalcDrawingPoint(new PointF(DoubleROI.AlignedPixelPointsBound_B.X - 0.5f, DoubleROI.AlignedPixelPointsBound_B.Y - 0.5f), DoubleROI.Scale),
                                                                              new SizeF(DoubleROI.AlignedPixelPointsBound_B.Width * DoubleROI.Scale, DoubleROI.AlignedPixelPointsBound_B.Height * DoubleROI.Scale)),
                                                         new RectangleF(0, 0, DoubleROI.AlignedPixelPointsBound_B.Width, DoubleROI.AlignedPixelPointsBound_B.Height),
                                                           GraphicsUnit.Pixel);
                                graphics.InterpolationMode = oldMode;
                            }

                        }
                        DoubleROI.Draw(graphics, _isResult);
                        break;
                    case WORK_TYPE.WORK_COLOR_OBJECT_COUNT:
                        if (DoubleROI.Mode == ROI_Mode.View && DoubleROI.Created)
                        {
                            using (Bitmap copiedMap = new Bitmap(DoubleROI.AlignedPixelPointsBound_B.Width, DoubleROI.AlignedPixelPointsBound_B.Height, PixelFormat.Format32bppArgb))
                            {
                                BitmapData copiedData = copiedMap.LockBits(new Rectangle(0, 0, copiedMap.Width, copiedMap.Height), ImageLockMode.ReadWrite, copiedMap.PixelFormat);
                                unsafe
                                {
                                    byte* pCopiedData = (byte*)copiedData.Scan0.ToPointer();
                                    int copiedStride = copiedData.Stride;
                                    for (int i = 0; i < ResultPoints.Count; ++i)
                                    {
                                        int index = ResultPoints[i].Y * copiedStride + ResultPoints[i].X * 4;
                                        pCopiedData[++index] = 165;
                                        pCopiedData[++index] = 255;
                                        pCopiedData[++index] = 100;
                                    }
                                }
                                copiedMap.UnlockBits(copiedData);

                                InterpolationMode oldMode = graphics.InterpolationMode;
                                graphics.InterpolationMode = InterpolationMode.NearestNeighbor;
                                graphics.DrawImage(copiedMap, new RectangleF(ImageLib.Functions.ROI.ROI.CalcDrawingPoint(new PointF(DoubleROI.AlignedPixelPointsBound_B.X - 0.5f, DoubleROI.AlignedPixelPointsBound_B.Y - 0.5f), DoubleROI.Scale),
                                                          new SizeF(DoubleROI.AlignedPixelPointsBound_B.Width * DoubleROI.Scale, DoubleROI.AlignedPixelPointsBound_B.Height * DoubleROI.Scale)),
                                                         new RectangleF(0, 0, DoubleROI.AlignedPixelPointsBound_B.Width, DoubleROI.AlignedPixelPointsBound_B.Height),
                                                       GraphicsUnit.Pixel);
                                graphics.InterpolationMode = oldMode;
                            }

                        }
                        DoubleROI.Draw(graphics, _isResult);

                        // Object centres were made absolute from region B's bound, so they only
                        // need conversion to drawing coordinates.
                        if (DoubleROI.Mode == ROI_Mode.View && AreaCenter != null && !DoubleROI.IsOutOfRange)
                        {
                            Pen pen = new Pen(Color.Black, 4.4f);
                            Pen pen2 = new Pen(Color.DarkOrange, 3f);
                            for (int i = 0; i < AreaCenter.Length; ++i)
                            {
                                PointF draw = ROI.CalcDrawingPoint(AreaCenter[i], DoubleROI.Scale);
                                graphics.DrawLine(pen, new PointF(draw.X - 8, draw.Y), new PointF(draw.X + 8, draw.Y));
                                graphics.DrawLine(pen, new PointF(draw.X, draw.Y - 8), new PointF(draw.X, draw.Y + 8));
                                graphics.DrawLine(pen2, new PointF(draw.X - 7, draw.Y), new PointF(draw.X + 7, draw.Y));
                                graphics.DrawLine(pen2, new PointF(draw.X, draw.Y - 7), new PointF(draw.X, draw.Y + 7));
                            }
                        }
                        break;
                    default:
                        // if not method
                        break;
                }

                // After the overlay for the type, the tag is drawn in the ROI's current colour at
                // a spot the ROI computes from the tag size. Its gauge hides for an out-of-range
                // ROI, except for GHT alignment.
                if (TagVisible && ROI.Mode == ROI_Mode.View && ROI.Created)
                {
                    _tag.Color = ROI.CurrentColor;
                    _tag.GaugeVisible = _gaugeVisible && (Type == WORK_TYPE.WORK_ALIGNMENT_GHT || !ROI.IsOutOfRange);
                    _tag.Location = ROI.CalcTagLocation(_tag.Size);
                    _tag.Draw(graphics);
                }
            }
            catch (Exception)
            {
                
            }
        }

        /// <summary>
        /// Convert ROI Type
        /// If selected ROI is not Convert Typeable, ROI shallbe changed.
        /// </summary>
        /// <param name="type">ROI Type</param>
        public void ROITypeConvertTo(ROI_TYPE type)
        {
            // Only ROIs that implement ITypeConvertableArealROI change shape. The new object goes
            // through ROI, so it is wired to the change handler, and the result points are dropped
            // because they mark pixels of the old shape.
            ITypeConvertableArealROI capableROI = ROI as ITypeConvertableArealROI;
            if (capableROI != null)
            {
                ROI = (ROI)capableROI.TypeConvertTo(type);
                if (ResultPoints.Count != 0)
                {
                    ResultPoints = new List<Point>();
                }
            }

            // A double areal ROI also converts its B region. This reads ROI after the first step,
            // which may already hold a converted object.
            if (ROI.Type == ROI_TYPE.DOUBLE_AREAL)
            {
                (DoubleROI as DoubleArealROI).TypeConvertROI_B(type);
                if (ResultPoints.Count != 0)
                {
                    ResultPoints = new List<Point>();
                }
            }
        }

        /// <summary>
        /// method to reset process results
        /// </summary>
        public void ResultParameterReset()
        {
            // Returns result fields to their starting sentinels: -1 for matches, -3 for edges and
            // 0 for circles. ResultValue comes before IsResult so both the gauge and bound values
            // refresh. ErrorMessage, Roundness, the line edge arrays and the counters keep their
            // values.
            ResultValue = 0;
            IsResult = false;

            MatchX = -1;
            MatchY = -1;
            MatchAngle = 0.0;
            Similarity = 0;

            EdgeAX = -3;
            EdgeAY = -3;
            EdgeBX = -3;
            EdgeBY = -3;
            IntersectionAX = -3;
            IntersectionAY = -3;
            IntersectionBX = -3;
            IntersectionBY = -3;

            CircleCenterX = 0;
            CircleCenterY = 0;
            CircleRadius = 0;

            ResultPoints = new List<Point>();
            AreaCenter = null;
        }

        /// <summary>
        /// Raises SelectedChanged with this step as sender when a handler is attached; called only
        /// from the Selected setter after a real change.
        /// </summary>
        private void OnSelectedChanged(EventArgs e)
        {
            if (SelectedChanged != null)
                SelectedChanged(this, e);
        }

        /// <summary>
        /// this method calls when roi setted was changed
        /// default handler: initialize result parameters
        /// </summary>
        /// <param name="sender">object sended a message</param>
        /// <param name="e">message event arguments</param>
        private void ROI_OriginalDataChanged(object sender, EventArgs e)
        {
            // Clears edge, intersection, circle and point results when the ROI's underlying data
            // changes, so Draw stops showing results for the old region. Match results,
            // ResultValue and IsResult are left as they were.
            EdgeAX = -3;
            EdgeAY = -3;
            EdgeBX = -3;
            EdgeBY = -3;
            IntersectionAX = -3;
            IntersectionAY = -3;
            IntersectionBX = -3;
            IntersectionBY = -3;

            CircleCenterX = 0;
            CircleCenterY = 0;
            CircleRadius = 0;

            ResultPoints = new List<Point>();
            // The diameter pass window follows the ring: an inner radius of 40 and an outer of 60
            // give 81 to 121. The values go straight into the fields, without refreshing the tag.
            if (_workType == ImageLib.EnumType.WORK_TYPE.WORK_MEASURE_DIAMETER)
            {
                _minThreshold = ((ConcentricCircleROI)ROI).InnerRadius * 2 + 1;
                _maxThreshold = ((ConcentricCircleROI)ROI).OuterRadius * 2 + 1;
            }
        }

        /// <summary>
        /// Sets the tag gauge for the type. The first two arguments are the span shown, and the
        /// last two are the pass limits, mostly the current threshold fields.
        /// </summary>
        private void UpdateTagRange()
        {
            switch (_workType)
            {
                default:
                    break;
                case WORK_TYPE.WORK_PRESENCE_BRIGHTNESS:
                    _tag.SetRanges(0f, SystemParam.MAX_PIXEL_VALUE, _minThreshold, _maxThreshold);
                    break;
                case WORK_TYPE.WORK_PRESENCE_CONTRAST:
                    _tag.SetRanges(0f, 100f, _minThreshold, _maxThreshold);
                    break;
                case WORK_TYPE.WORK_PRESENCE_AREA:
                    // The area gauge runs to 15 percent above the ROI bound's area, the same
                    // margin that area teaching adds above the taught value.
                    _tag.SetRanges(0f, (int)(this.SingleROI.AlignedPixelPointsBoundArea * 1.15f), _minThreshold, _maxThreshold);
                    break;
                case WORK_TYPE.WORK_PRESENCE_EDGE:
                    int min = _minThreshold;
                    int max = _maxThreshold;
                    // A wrapped window keeps its width on the gauge. Example: min 170 and max 10
                    // give min 170 - 11 = 159 and max 179, still 20 degrees wide.
                    if (min > max)
                    {
                        min -= max + 1;
                        max = 179;
                    }

                    // The window is shifted so its middle sits at 90, then 90 is taken off both
                    // ends. Example: 40 to 60 has mid 50 and offset 40, giving 80 to 100, drawn as
                    // -10 to 10; the wrapped case above also lands at -10 to 10.
                    int mid = (min + max) / 2;
                    int offset = 90 - mid;
                    min += offset;
                    max += offset;

                    _tag.SetRanges(-90f, 90f, min - 90, max - 90);
                    break;
                case WORK_TYPE.WORK_PRESENCE_PATTERN_BRIGHTNESS:
                    _tag.SetRanges(0f, SystemParam.MAX_PIXEL_VALUE, _minThreshold, _maxThreshold);
                    break;
                case WORK_TYPE.WORK_MEASURE_LENGTH:
                    _tag.SetRanges(0f, 892f, _minThreshold, _maxThreshold);
                    break;
                case WORK_TYPE.WORK_MEASURE_ANGLE:
                    _tag.SetRanges(0f, 180f, _minThreshold, _maxThreshold);
                    break;
                case WORK_TYPE.WORK_MEASURE_DIAMETER:
                    _tag.SetRanges(0f, 479f, _minThreshold, _maxThreshold);
                    break;
                case WORK_TYPE.WORK_MEASURE_OBJECT_COUNT:
                    _tag.SetRanges(0f, 500f, _minThreshold, _maxThreshold);
                    break;
                case WORK_TYPE.WORK_ALIGNMENT_GHT:
                    // GHT alignment shows the similarity threshold, held in BrightThreshold, as
                    // the lower mark of a 0 to 100 gauge.
                    _tag.SetRanges(0f, 100f, BrightThreshold, 100f);
                    break;
                case WORK_TYPE.WORK_ALIGNMENT_SAD:
                case WORK_TYPE.WORK_MATCH_SAD:
                case WORK_TYPE.WORK_MATCH_CIRCULAR:
                case WORK_TYPE.WORK_MATCH_OBJECT:
                    // SAD and matching types read MinThreshold through the property; for diameter
                    // that would call the ROI, but these types never reach that branch.
                    _tag.SetRanges(0f, 100f, MinThreshold, 100f);
                    break;
                case WORK_TYPE.WORK_COLOR_IDENTIFICATION:
                    // Colour identification shows 0 to the distance limit as the pass band on a 0
                    // to 255 gauge.
                    _tag.SetRanges(0f, 255f, 0, AreaFilterThreshold);
                    break;
                case WORK_TYPE.WORK_COLOR_AREA:
                    _tag.SetRanges(0f, DoubleROI.AlignedPixelPointsBoundArea_B, _minThreshold, _maxThreshold);
                    break;
                case WORK_TYPE.WORK_COLOR_OBJECT_COUNT:
                    // The gauge tops out at the most objects of the minimum size that fit region
                    // B. Example: an area of 10000 and a filter of 20 give 500. A filter of 0
                    // would divide by zero, so the raw area is used.
                    if (_areaFilterThreshold != 0)
                    {
                        _tag.SetRanges(0f, DoubleROI.AlignedPixelPointsBoundArea_B / _areaFilterThreshold, _minThreshold, _maxThreshold);
                    }
                    else
                    {
                        _tag.SetRanges(0f, DoubleROI.AlignedPixelPointsBoundArea_B, _minThreshold, _maxThreshold);
                    }
                    break;
            }
        }

        /// <summary>
        /// Moves the gauge needle to the current result, on the scale UpdateTagRange chose for the
        /// type; an error shows 0.
        /// </summary>
        private void UpdateTagValue()
        {
            switch (_workType)
            {
                default:
                    break;
                case WORK_TYPE.WORK_PRESENCE_BRIGHTNESS:
                case WORK_TYPE.WORK_PRESENCE_CONTRAST:
                case WORK_TYPE.WORK_PRESENCE_AREA:
                case WORK_TYPE.WORK_PRESENCE_PATTERN_BRIGHTNESS:
                case WORK_TYPE.WORK_MEASURE_LENGTH:
                case WORK_TYPE.WORK_MEASURE_ANGLE:
                case WORK_TYPE.WORK_MEASURE_DIAMETER:
                case WORK_TYPE.WORK_MEASURE_OBJECT_COUNT:
                case WORK_TYPE.WORK_COLOR_IDENTIFICATION:
                case WORK_TYPE.WORK_COLOR_AREA:
                case WORK_TYPE.WORK_COLOR_OBJECT_COUNT:
                    // With any error set, the gauge shows 0 instead of a stale or partial value.
                    _tag.Value = ErrorMessage == ERROR_MESSAGE.ERROR_NONE ? ResultValue : 0;
                    break;
                case WORK_TYPE.WORK_PRESENCE_EDGE:
                    // Maps the angle onto the centred gauge by the same shift UpdateTagRange used.
                    // Example: min 40 and a tag lower mark of -10 turn a result of 50 into 50 - 10
                    // + 90 - 40 = 90. That wraps into 0 to 180 and shows as 0; a result of 40
                    // shows as -10.
                    float value = ResultValue + _tag.ThresholdMin + 90 - _minThreshold;
                    if (value < 0)
                    {
                        value += 180;
                    }
                    else if (value >= 180)
                    {
                        value -= 180;
                    }
                    _tag.Value = ErrorMessage == ERROR_MESSAGE.ERROR_NONE ? value - 90 : 0;
                    break;
                case WORK_TYPE.WORK_ALIGNMENT_SAD:
                case WORK_TYPE.WORK_ALIGNMENT_GHT:
                case WORK_TYPE.WORK_MATCH_SAD:
                case WORK_TYPE.WORK_MATCH_CIRCULAR:
                case WORK_TYPE.WORK_MATCH_OBJECT:
                case WORK_TYPE.WORK_PRESENCE_PATTERN_ROTATION:
                    // Alignment and matching types show similarity rather than ResultValue,
                    // although GHT copies one into the other.
                    _tag.Value = ErrorMessage == ERROR_MESSAGE.ERROR_NONE ? Similarity : 0;
                    break;
            }
        }

        /// <summary>
        /// Presets thresholds from a master image once the ROI is placed. Only area and object
        /// counting change anything, by running Otsu on the image cropped to the ROI bound and
        /// taking its threshold as BrightThreshold.
        /// </summary>
        public void SetParametersDefaultForROI(Bitmap masterImage)
        {

            switch (_workType)
            {
                case WORK_TYPE.WORK_PRESENCE_AREA:
                    OtsuThreshold otsu1 = new OtsuThreshold();
                    otsu1.Process(masterImage.Clone(SingleROI.AlignedPixelPointsBound, masterImage.PixelFormat));
                    BrightThreshold = otsu1.Threshold;
                    otsu1 = null;
                    break;
                case WORK_TYPE.WORK_MEASURE_OBJECT_COUNT:
                    OtsuThreshold otsu2 = new OtsuThreshold();
                    otsu2.Process(masterImage.Clone(SingleROI.AlignedPixelPointsBound, masterImage.PixelFormat));
                    BrightThreshold = otsu2.Threshold;
                    otsu2 = null;

                    // The default object size is the smaller of 100 and the bound's area, so a
                    // tiny ROI can still count one object that fills it.
                    if (SingleROI.AlignedPixelPointsBoundArea >= 100)
                    {
                        AreaFilterThreshold = 100;
                    }
                    else
                    {
                        AreaFilterThreshold = SingleROI.AlignedPixelPointsBoundArea;
                    }
                    break;
                case WORK_TYPE.WORK_PRESENCE_BRIGHTNESS:
                case WORK_TYPE.WORK_PRESENCE_CONTRAST:
                case WORK_TYPE.WORK_PRESENCE_EDGE:
                case WORK_TYPE.WORK_PRESENCE_PATTERN_BRIGHTNESS:
                case WORK_TYPE.WORK_PRESENCE_PATTERN_ROTATION:
                case WORK_TYPE.WORK_MEASURE_LENGTH:
                case WORK_TYPE.WORK_MEASURE_ANGLE:
                case WORK_TYPE.WORK_MEASURE_DIAMETER:
                case WORK_TYPE.WORK_ALIGNMENT_SAD:
                case WORK_TYPE.WORK_ALIGNMENT_GHT:
                case WORK_TYPE.WORK_NONE:
                case WORK_TYPE.WORK_MATCH_SAD:
                case WORK_TYPE.WORK_MATCH_CIRCULAR:
                case WORK_TYPE.WORK_MATCH_OBJECT:
                case WORK_TYPE.WORK_COLOR_IDENTIFICATION:
                case WORK_TYPE.WORK_COLOR_AREA:
                case WORK_TYPE.WORK_COLOR_OBJECT_COUNT:
                    default:
                    break;
            }
        }

        /// <summary>
        /// Processing method of working
        /// </summary>
        /// <param name="sourceImage">source image to process</param>
        private void ProcessCore(Bitmap sourceImage, bool teach)
        {
            // Colour types need RGB, so raw 8-bit Bayer frames are demosaiced first. Every other
            // type works on grey, so 24-bit RGB is converted down. The caller's bitmap is never
            // modified; a converted copy replaces the local reference.
            if (_workType == WORK_TYPE.WORK_COLOR_IDENTIFICATION || _workType == WORK_TYPE.WORK_COLOR_AREA || _workType == WORK_TYPE.WORK_COLOR_OBJECT_COUNT)
            {
                if (sourceImage.PixelFormat == PixelFormat.Format8bppIndexed)
                {
                    sourceImage = Functions.Functions.BayerToRGB(sourceImage);
                }
            }
            else if (sourceImage.PixelFormat == PixelFormat.Format24bppRgb)
            {
                sourceImage = Functions.Functions.RGBToGRAY(sourceImage);
            }

            // set to error message for no error
            ErrorMessage = ERROR_MESSAGE.ERROR_NONE;

            // switch by type
            switch (_workType)
            {
                case WORK_TYPE.WORK_PRESENCE_BRIGHTNESS:

                    /*
                     * Processing step
                     * 1. Calculate Averaged Brightness of ROI
                     * 2. Set Processed bool 
                     */
                    PresenceBrightness presenceBrightness = new PresenceBrightness();
                    // The crop is the ROI bound, not the exact shape. ResultValue is read right
                    // after, so the algorithm reports its value through the Work it receives and
                    // returns only the error code.
                    ErrorMessage = presenceBrightness.Process(sourceImage.Clone(SingleROI.AlignedPixelPointsBound, sourceImage.PixelFormat),
                        this);

                    if (teach)
                    {
                        if (ErrorMessage == ERROR_MESSAGE.ERROR_NONE)
                        {
                            // Teaching brightness sets a window 15 levels either side of the
                            // measured value, clamped to the pixel range. Example: 120 gives 105
                            // to 135, and 5 gives -10, which is raised to
                            // SystemParam.MIN_PIXEL_VALUE.
                            _minThreshold = ResultValue - 15;
                            _maxThreshold = ResultValue + 15;

                            _minThreshold = (_minThreshold < SystemParam.MIN_PIXEL_VALUE) ? SystemParam.MIN_PIXEL_VALUE : _minThreshold;
                            _maxThreshold = (_maxThreshold > SystemParam.MAX_PIXEL_VALUE) ? SystemParam.MAX_PIXEL_VALUE : _maxThreshold;
                        }
                        // The gauge is refreshed even when teaching failed, and then shows the
                        // unchanged limits.
                        UpdateTagRange();
                    }

                    // Pass needs no error and a value inside the window, inclusive at both ends.
                    IsResult = ErrorMessage == ERROR_MESSAGE.ERROR_NONE && ResultValue >= _minThreshold && ResultValue <= _maxThreshold;
                    break;
                case WORK_TYPE.WORK_PRESENCE_CONTRAST:

                    /*
                     * Processing step
                     * 1. Calculate Contrast of ROI
                     * 2. Set Processed bool 
                     */

                    PresenceContrast presenceContrast = new PresenceContrast();
                    ErrorMessage = presenceContrast.Process(sourceImage.Clone(SingleROI.AlignedPixelPointsBound, sourceImage.PixelFormat),
                        this);

                    if (teach)
                    {
                        if (ErrorMessage == ERROR_MESSAGE.ERROR_NONE)
                        {
                            // Contrast is clamped to 0 to 100. Example: 92 gives 77 to 107, and
                            // the upper limit is cut to 100.
                            _minThreshold = ResultValue - 15;
                            _maxThreshold = ResultValue + 15;

                            _minThreshold = (_minThreshold < 0) ? 0 : _minThreshold;
                            _maxThreshold = (_maxThreshold > 100) ? 100 : _maxThreshold;
                        }
                        UpdateTagRange();
                    }

                    IsResult = ErrorMessage == ERROR_MESSAGE.ERROR_NONE && ResultValue >= _minThreshold && ResultValue <= _maxThreshold;

                    break;
                case WORK_TYPE.WORK_PRESENCE_AREA:

                    /*
                     * Processing step
                     * 1. Calculate Area of ROI
                     * 2. Set Processed bool 
                     */
                    PresenceArea presenceArea = new PresenceArea();
                    ErrorMessage = presenceArea.Process(sourceImage.Clone(SingleROI.AlignedPixelPointsBound, sourceImage.PixelFormat),
                        this);

                    if (teach)
                    {
                        if (ErrorMessage == ERROR_MESSAGE.ERROR_NONE)
                        {
                            // Area teaching allows 15 percent either side, truncated. Example:
                            // 2000 gives 1700 to 2300, and 333 gives 283 to 382.
                            _minThreshold = (int)(ResultValue * 0.85f);
                            _maxThreshold = (int)(ResultValue * 1.15f);
                        }
                        UpdateTagRange();
                    }

                    IsResult = ErrorMessage == ERROR_MESSAGE.ERROR_NONE && ResultValue >= _minThreshold && ResultValue <= _maxThreshold;

                    break;
                case WORK_TYPE.WORK_PRESENCE_EDGE:

                    if (teach)
                    {
                        EdgeMagnitude estimateMagnitude = new EdgeMagnitude();
                        // LockBits is used only to read width, height and stride, which stay in
                        // the BitmapData after unlocking. The bits are released before
                        // BitmapToBytesStride reads the pixels, and the magnitude search spans the
                        // whole image, not just the ROI.
                        BitmapData sourceData = sourceImage.LockBits(new Rectangle(0, 0, sourceImage.Width, sourceImage.Height), ImageLockMode.ReadOnly, sourceImage.PixelFormat);
                        sourceImage.UnlockBits(sourceData);
                        estimateMagnitude.Process(Functions.Functions.BitmapToBytesStride(sourceImage),
                                          sourceData.Width, sourceData.Height, sourceData.Stride,
                                          0, 0, sourceData.Width, sourceData.Height, true);
                        BrightThreshold = estimateMagnitude.MaxMagnitude;
                    }

                    EstimateLine estimateLine = new EstimateLine();
                    // Fits a line inside the ROI bound. The fitted angle, line points,
                    // intersection and A, B, C coefficients are then read from the estimator.
                    ErrorMessage = estimateLine.Process(sourceImage.Clone(SingleROI.AlignedPixelPointsBound, sourceImage.PixelFormat), this, true);
                    if (ErrorMessage == ERROR_MESSAGE.ERROR_NONE)
                    {
                        double theta = estimateLine.Theta;

                        // Removes the ROI's alignment rotation from the fitted angle. Example:
                        // OffsetR of 0.1745 rad is 10 degrees, which becomes 350 and then 170. A
                        // fitted 30 plus 170 is 200, which wraps to 20, the angle in the unrotated
                        // frame.
                        double offsetTheta = (SingleROI.AlignInfo.OffsetR / Math.PI) * 180;
                        if (offsetTheta > 360)
                        {
                            offsetTheta -= 360;
                        }
                        //reverse angle
                        offsetTheta = 360 - offsetTheta;
                        if (offsetTheta > 180)
                        {
                            offsetTheta -= 180;
                        }
                        theta += offsetTheta;
                        if (theta >= 180)
                        {
                            theta -= 180;
                        }
                        if (theta == 180)
                        {
                            theta = 0;
                        }

                        // Line points are truncated to whole pixels and stay relative to the
                        // bound, which Draw adds back.
                        ResultPoints = new List<Point>();
                        for (int i = 0; i < estimateLine.LinePoint.Count; ++i)
                        {
                            ResultPoints.Add(new Point((int)estimateLine.LinePoint[i].X, (int)estimateLine.LinePoint[i].Y));
                        }

                        // The angle is truncated, so 29.9 degrees is reported as 29.
                        ResultValue = (int)theta;
                        EdgeAX = estimateLine.Intersection.X + SingleROI.AlignedPixelPointsBound.Left;
                        EdgeAY = estimateLine.Intersection.Y + SingleROI.AlignedPixelPointsBound.Top;

                        // The ROI polygon is closed by repeating its first vertex. An intersection
                        // inside the bounding box but outside the real, possibly rotated region
                        // then fails with ERROR_EDGE_COUNT_IS_NULL.
                        Point[] polygon = new Point[SingleROI.AlignedPixelPoints.Length + 1];
                        Point[] regionPoints = SingleROI.AlignedPixelPoints;
                        for (int i = 0; i < SingleROI.AlignedPixelPoints.Length; ++i)
                        {
                            polygon[i] = (regionPoints[i]);
                        }
                        polygon[SingleROI.AlignedPixelPoints.Length] = polygon[0];
                        if (!PointInPolygon.wn_PnPoly((int)EdgeAX, (int)EdgeAY, polygon))
                        {
                            EdgeAX = -3;
                            EdgeAY = -3;
                            IntersectionAX = -3;
                            IntersectionAY = -3;
                            IntersectionBX = -3;
                            IntersectionBY = -3;
                            ErrorMessage = ERROR_MESSAGE.ERROR_EDGE_COUNT_IS_NULL;
                        }
                        else
                        {

                            // Places a 30-pixel segment centred on the intersection along the
                            // fitted line. Here y = k*x + o is used, with C as the intercept.
                            double k = estimateLine.A;
                            double m = estimateLine.B;
                            double o = estimateLine.C;

                            double dx1 = 0;
                            double dx2 = 0;
                            PointF lineTemp1 = new PointF();
                            PointF lineTemp2 = new PointF();

                            double a = k;
                            double b = o;
                            double p = estimateLine.Intersection.X;
                            double q = estimateLine.Intersection.Y;
                            double r = 15;

                            // Substituting y = a*x + b into a circle of radius 15 around (p,q)
                            // gives this quadratic in x. Its two roots are the segment ends.
                            // Example: a=0, b=10 and (p,q)=(20,10) give A=1, B=-40, C=175, so x =
                            // 35 and 5.
                            double A = (a * a) + 1;
                            double B = 2 * ((a * b) - (a * q) - p);
                            double C = ((q * q) - (r * r) + (p * p) - 2 * (b * q) + (b * b));

                            // When B is 0 the line is vertical and has no slope form, so the
                            // segment runs 15 pixels up and down from the edge point instead.
                            if (m != 0)
                            {

                                dx1 = (-B + Math.Sqrt((B * B) - (4 * A * C))) / (2 * A);
                                dx2 = (-B - Math.Sqrt((B * B) - (4 * A * C))) / (2 * A);

                                lineTemp1.X = (float)dx1;
                                lineTemp2.X = (float)dx2;


                                lineTemp1.Y = (float)(k * lineTemp1.X + b);
                                lineTemp2.Y = (float)(k * lineTemp2.X + b);

                                IntersectionAX = (int)(lineTemp1.X + SingleROI.AlignedPixelPointsBound.Left);
                                IntersectionAY = (int)(lineTemp1.Y + SingleROI.AlignedPixelPointsBound.Top);
                                IntersectionBX = (int)(lineTemp2.X + SingleROI.AlignedPixelPointsBound.Left);
                                IntersectionBY = (int)(lineTemp2.Y + SingleROI.AlignedPixelPointsBound.Top);
                            }
                            else
                            {
                                IntersectionAX = EdgeAX;
                                IntersectionAY = EdgeAY - (int)r;
                                IntersectionBX = EdgeAX;
                                IntersectionBY = EdgeAY + (int)r;
                            }
                        }
                    }
                    else
                    {
                        EdgeAX = -3;
                        EdgeAY = -3;
                        IntersectionAX = -3;
                        IntersectionAY = -3;
                        IntersectionBX = -3;
                        IntersectionBY = -3;
                    }

                    if (teach)
                    {
                        if (ErrorMessage == ERROR_MESSAGE.ERROR_NONE)
                        {
                            // For the edge type the taught angle is kept in AreaFilterThreshold.
                            // Later runs read it to choose which wrap rule the pass test applies.
                            AreaFilterThreshold = ResultValue;

                            // Builds a window of ToleranceAngle either side, wrapping around
                            // SystemParam.MAX_ANGLES. Example: with MAX_ANGLES as M, a result of 5
                            // and a tolerance of 10 give min M-5 and max 15. Min then exceeds max,
                            // and the window passes through zero.
                            if (ResultValue <= ToleranceAngle)
                            {
                                _minThreshold = (SystemParam.MAX_ANGLES + (ResultValue - ToleranceAngle));
                                _maxThreshold = ResultValue + ToleranceAngle;
                            }
                            else if (Math.Abs(SystemParam.MAX_ANGLES - ResultValue) < ToleranceAngle)
                            {
                                _minThreshold = ResultValue - ToleranceAngle;
                                _maxThreshold = ((ResultValue + ToleranceAngle) % (SystemParam.MAX_ANGLES));
                            }
                            else
                            {
                                _minThreshold = ResultValue - ToleranceAngle;
                                _maxThreshold = ResultValue + ToleranceAngle;
                            }
                        }
                        UpdateTagRange();
                    }


                    if (ErrorMessage == ERROR_MESSAGE.ERROR_NONE)
                    {
                        // The test follows the teach rule. When the taught angle was near either
                        // end, the value passes if it lies in either arm of the wrapped window.
                        // Otherwise it must sit between min and max.
                        if (AreaFilterThreshold <= ToleranceAngle)
                        {
                            IsResult = ((ResultValue >= 0 && ResultValue <= _maxThreshold)
                            || ((ResultValue >= _minThreshold && ResultValue < SystemParam.MAX_ANGLES)));
                        }
                        else if (Math.Abs(SystemParam.MAX_ANGLES - AreaFilterThreshold) < ToleranceAngle)
                        {
                            IsResult = ((ResultValue >= _minThreshold && ResultValue < SystemParam.MAX_ANGLES) || (ResultValue >= 0 && ResultValue <= _maxThreshold));
                        }
                        else
                        {
                            IsResult = ((ResultValue >= _minThreshold) && (ResultValue <= _maxThreshold));
                        }
                    }
                    else
                    {
                        IsResult = false;
                    }
                    break;
                case WORK_TYPE.WORK_MEASURE_LENGTH:
                    if (teach)
                    {
                        EdgeMagnitude estimateMagnitude = new EdgeMagnitude();
                        // Same whole-image edge magnitude pass as the edge type. BrightThreshold
                        // is set before either region is searched.
                        BitmapData sourceData = sourceImage.LockBits(new Rectangle(0, 0, sourceImage.Width, sourceImage.Height), ImageLockMode.ReadOnly, sourceImage.PixelFormat);
                        sourceImage.UnlockBits(sourceData);
                        estimateMagnitude.Process(Functions.Functions.BitmapToBytesStride(sourceImage),
                                          sourceData.Width, sourceData.Height, sourceData.Stride,
                                          0, 0, sourceData.Width, sourceData.Height, true);
                        BrightThreshold = estimateMagnitude.MaxMagnitude;
                    }

                    // initialize before processing
                    EdgeAX = -3;
                    EdgeAY = -3;
                    EdgeBX = -3;
                    EdgeBY = -3;
                    IntersectionAX = -3;
                    IntersectionAY = -3;
                    IntersectionBX = -3;
                    IntersectionBY = -3;

                    // 첫 번째 엣지 찾기
                    EstimateLine estimateLine2 = new EstimateLine();
                    // Region A is searched with true as the last argument, and region B later with
                    // false. One estimator serves both runs, so A's coefficients are used before
                    // B's run replaces them.
                    ErrorMessage = estimateLine2.Process(
                                            sourceImage.Clone(DoubleROI.AlignedPixelPointsBound_A, sourceImage.PixelFormat),
                                            this,
                                            true);
                    if (ErrorMessage == ERROR_MESSAGE.ERROR_NONE)
                    {
                        EdgeAX = estimateLine2.Intersection.X + DoubleROI.AlignedPixelPointsBound_A.Left;
                        EdgeAY = estimateLine2.Intersection.Y + DoubleROI.AlignedPixelPointsBound_A.Top;


                        Point[] polygon = new Point[DoubleROI.AlignedPixelPoints_A.Length + 1];
                        Point[] regionPoints = DoubleROI.AlignedPixelPoints_A;
                        for (int i = 0; i < DoubleROI.AlignedPixelPoints_A.Length; ++i)
                        {
                            polygon[i] = (regionPoints[i]);
                        }
                        polygon[DoubleROI.AlignedPixelPoints_A.Length] = polygon[0];
                        // An intersection outside region A's exact polygon rejects the measurement
                        // and clears every edge output to -3.
                        if (!PointInPolygon.wn_PnPoly((int)EdgeAX, (int)EdgeAY, polygon))
                        {
                            EdgeAX = -3;
                            EdgeAY = -3;
                            EdgeBX = -3;
                            EdgeBY = -3;
                            IntersectionAX = -3;
                            IntersectionAY = -3;
                            IntersectionBX = -3;
                            IntersectionBY = -3;
                            ResultValue = 0;
                            ErrorMessage = ERROR_MESSAGE.ERROR_EDGE_COUNT_IS_NULL;
                        }
                        else
                        {
                            PointF lineTemp1 = new PointF();
                            PointF lineTemp2 = new PointF();

                            double k = estimateLine2.A;
                            double m = estimateLine2.B;
                            double o = estimateLine2.C;

                            double a = k;
                            double b = o;
                            double p = estimateLine2.Intersection.X;
                            double q = estimateLine2.Intersection.Y;
                            double r = 15;

                            double A = (a * a) + 1;
                            double B = 2 * ((a * b) - (a * q) - p);
                            double C = ((q * q) - (r * r) + (p * p) - 2 * (b * q) + (b * b));

                            if (m != 0)
                            {

                                double dx1 = (-B + Math.Sqrt((B * B) - (4 * A * C))) / (2 * A);
                                double dx2 = (-B - Math.Sqrt((B * B) - (4 * A * C))) / (2 * A);

                                lineTemp1.X = (float)dx1;
                                lineTemp2.X = (float)dx2;


                                lineTemp1.Y = (float)(k * lineTemp1.X + b);
                                lineTemp2.Y = (float)(k * lineTemp2.X + b);

                                // Both stored points are made absolute from region A's bound, so
                                // Draw needs no further offset.
                                LineEdgeStart[0].X = lineTemp1.X + DoubleROI.AlignedPixelPointsBound_A.Left;
                                LineEdgeStart[0].Y = lineTemp1.Y + DoubleROI.AlignedPixelPointsBound_A.Top;
                                LineEdgeEnd[0].X = lineTemp2.X + DoubleROI.AlignedPixelPointsBound_A.Left;
                                LineEdgeEnd[0].Y = lineTemp2.Y + DoubleROI.AlignedPixelPointsBound_A.Top;
                            }
                            else
                            {
                                LineEdgeStart[0].X = EdgeAX;
                                LineEdgeStart[0].Y = EdgeAY - (int)r;
                                LineEdgeEnd[0].X = EdgeAX;
                                LineEdgeEnd[0].Y = EdgeAY + (int)r;
                            }


                            // 두번째 엣지 찾기
                            ErrorMessage = estimateLine2.Process(
                                                    sourceImage.Clone(DoubleROI.AlignedPixelPointsBound_B, sourceImage.PixelFormat),
                                                    this,
                                                    false);
                            // A second-region failure leaves ErrorMessage as returned and clears
                            // every point and the value, so Draw shows nothing.
                            if (ErrorMessage == ERROR_MESSAGE.ERROR_NONE)
                            {
                                EdgeBX = estimateLine2.Intersection.X + DoubleROI.AlignedPixelPointsBound_B.Left;
                                EdgeBY = estimateLine2.Intersection.Y + DoubleROI.AlignedPixelPointsBound_B.Top;

                                polygon = new Point[DoubleROI.AlignedPixelPoints_B.Length + 1];
                                regionPoints = DoubleROI.AlignedPixelPoints_B;
                                for (int i = 0; i < DoubleROI.AlignedPixelPoints_B.Length; ++i)
                                {
                                    polygon[i] = (regionPoints[i]);
                                }
                                polygon[DoubleROI.AlignedPixelPoints_B.Length] = polygon[0];
                                if (!PointInPolygon.wn_PnPoly((int)EdgeBX, (int)EdgeBY, polygon))
                                {
                                    EdgeAX = -3;
                                    EdgeAY = -3;
                                    EdgeBX = -3;
                                    EdgeBY = -3;
                                    IntersectionAX = -3;
                                    IntersectionAY = -3;
                                    IntersectionBX = -3;
                                    IntersectionBY = -3;
                                    ResultValue = 0;
                                    ErrorMessage = ERROR_MESSAGE.ERROR_EDGE_COUNT_IS_NULL;
                                }
                                else
                                {
                                    lineTemp1 = new PointF();
                                    lineTemp2 = new PointF();

                                    k = estimateLine2.A;
                                    m = estimateLine2.B;
                                    o = estimateLine2.C;

                                    a = k;
                                    b = o;
                                    p = estimateLine2.Intersection.X;
                                    q = estimateLine2.Intersection.Y;
                                    r = 15;

                                    A = (a * a) + 1;
                                    B = 2 * ((a * b) - (a * q) - p);
                                    C = ((q * q) - (r * r) + (p * p) - 2 * (b * q) + (b * b));

                                    if (estimateLine2.B != 0)
                                    {
                                        double dx1 = (-B + Math.Sqrt((B * B) - (4 * A * C))) / (2 * A);
                                        double dx2 = (-B - Math.Sqrt((B * B) - (4 * A * C))) / (2 * A);

                                        lineTemp1.X = (float)dx1;
                                        lineTemp2.X = (float)dx2;


                                        lineTemp1.Y = (float)(k * lineTemp1.X + b);
                                        lineTemp2.Y = (float)(k * lineTemp2.X + b);

                                        LineEdgeStart[1].X = lineTemp1.X + DoubleROI.AlignedPixelPointsBound_B.Left;
                                        LineEdgeStart[1].Y = lineTemp1.Y + DoubleROI.AlignedPixelPointsBound_B.Top;
                                        LineEdgeEnd[1].X = lineTemp2.X + DoubleROI.AlignedPixelPointsBound_B.Left;
                                        LineEdgeEnd[1].Y = lineTemp2.Y + DoubleROI.AlignedPixelPointsBound_B.Top;
                                    }
                                    else
                                    {
                                        LineEdgeStart[1].X = EdgeBX;
                                        LineEdgeStart[1].Y = EdgeBY - (int)r;
                                        LineEdgeEnd[1].X = EdgeBX;
                                        LineEdgeEnd[1].Y = EdgeBY + (int)r;
                                    }

                                    // Straight-line distance between the two edge points,
                                    // truncated. Example: A at (100,50) and B at (130,90) give
                                    // sqrt(900 + 1600) = 50.
                                    ResultValue = (int)(Math.Sqrt(Math.Pow(EdgeAX - EdgeBX, 2.0) + Math.Pow(EdgeAY - EdgeBY, 2.0)));
                                }

                            }
                            else
                            {
                                EdgeAX = -3;
                                EdgeAY = -3;
                                EdgeBX = -3;
                                EdgeBY = -3;
                                IntersectionAX = -3;
                                IntersectionAY = -3;
                                IntersectionBX = -3;
                                IntersectionBY = -3;
                                ResultValue = 0;
                            }

                        }
                    }
                    else
                    {
                        EdgeAX = -3;
                        EdgeAY = -3;
                        EdgeBX = -3;
                        EdgeBY = -3;
                        IntersectionAX = -3;
                        IntersectionAY = -3;
                        IntersectionBX = -3;
                        IntersectionBY = -3;
                        ResultValue = 0;
                    }

                    if (teach)
                    {
                        if (ErrorMessage == ERROR_MESSAGE.ERROR_NONE)
                        {
                            // Length teaching allows 10 pixels either side, without clamping.
                            _minThreshold = ResultValue - 10;
                            _maxThreshold = ResultValue + 10;
                        }
                        UpdateTagRange();
                    }

                    IsResult = ErrorMessage == ERROR_MESSAGE.ERROR_NONE && ResultValue >= _minThreshold && ResultValue <= _maxThreshold;

                    break;
                case WORK_TYPE.WORK_MEASURE_ANGLE:
                    if (teach)
                    {
                        EdgeMagnitude estimateMagnitude = new EdgeMagnitude();
                        // Same whole-image magnitude pass as for length; only teaching changes
                        // BrightThreshold.
                        BitmapData sourceData = sourceImage.LockBits(new Rectangle(0, 0, sourceImage.Width, sourceImage.Height), ImageLockMode.ReadOnly, sourceImage.PixelFormat);
                        sourceImage.UnlockBits(sourceData);
                        estimateMagnitude.Process(Functions.Functions.BitmapToBytesStride(sourceImage),
                                          sourceData.Width, sourceData.Height, sourceData.Stride,
                                          0, 0, sourceData.Width, sourceData.Height, true);
                        BrightThreshold = estimateMagnitude.MaxMagnitude;
                    }

                    // initialize before processing
                    EdgeAX = -3;
                    EdgeAY = -3;
                    EdgeBX = -3;
                    EdgeBY = -3;
                    IntersectionAX = -3;
                    IntersectionAY = -3;
                    IntersectionBX = -3;
                    IntersectionBY = -3;

                    // 첫 번째 엣지 찾기
                    estimateLine2 = new EstimateLine();
                    // Same two-region search as length: region A first with true, then region B
                    // with false on the same estimator.
                    ErrorMessage = estimateLine2.Process(
                                            sourceImage.Clone(DoubleROI.AlignedPixelPointsBound_A, sourceImage.PixelFormat),
                                            this,
                                            true);
                    if (ErrorMessage == ERROR_MESSAGE.ERROR_NONE)
                    {
                        EdgeAX = estimateLine2.Intersection.X + DoubleROI.AlignedPixelPointsBound_A.Left;
                        EdgeAY = estimateLine2.Intersection.Y + DoubleROI.AlignedPixelPointsBound_A.Top;

                        Point[] polygon = new Point[DoubleROI.AlignedPixelPoints_A.Length + 1];
                        Point[] regionPoints = DoubleROI.AlignedPixelPoints_A;
                        for (int i = 0; i < DoubleROI.AlignedPixelPoints_A.Length; ++i)
                        {
                            polygon[i] = (regionPoints[i]);
                        }
                        polygon[DoubleROI.AlignedPixelPoints_A.Length] = polygon[0];
                        // Unlike length, a point outside the polygon here reports
                        // ERROR_WRONG_INTERSECTION and also clears IsResult at once.
                        if (!PointInPolygon.wn_PnPoly((int)EdgeAX, (int)EdgeAY, polygon))
                        {
                            IsResult = false;
                            EdgeAX = -3;
                            EdgeAY = -3;
                            EdgeBX = -3;
                            EdgeBY = -3;
                            IntersectionAX = -3;
                            IntersectionAY = -3;
                            IntersectionBX = -3;
                            IntersectionBY = -3;
                            ResultValue = 0;
                            ErrorMessage = ERROR_MESSAGE.ERROR_WRONG_INTERSECTION;
                        }
                        else
                        {
                            double temp_a = estimateLine2.A;
                            double temp_b = estimateLine2.B;
                            // Writes line A as a*x + b*y + c = 0, with c chosen so the line passes
                            // through edge point A. angle1 keeps A's fitted angle for the
                            // parallel-line case below.
                            double straight_line1 = (-temp_a * EdgeAX) - (temp_b * EdgeAY);

                            double angle1 = estimateLine2.Theta;

                            PointF lineTemp1 = new PointF();
                            PointF lineTemp2 = new PointF();

                            double k = estimateLine2.A;
                            double m = estimateLine2.B;
                            double o = estimateLine2.C;

                            double a = k;
                            double b = o;
                            double p = estimateLine2.Intersection.X;
                            double q = estimateLine2.Intersection.Y;
                            double r = 15;

                            double A = (a * a) + 1;
                            double B = 2 * ((a * b) - (a * q) - p);
                            double C = ((q * q) - (r * r) + (p * p) - 2 * (b * q) + (b * b));

                            if (m != 0)
                            {

                                double dx1 = (-B + Math.Sqrt((B * B) - (4 * A * C))) / (2 * A);
                                double dx2 = (-B - Math.Sqrt((B * B) - (4 * A * C))) / (2 * A);

                                lineTemp1.X = (float)dx1;
                                lineTemp2.X = (float)dx2;

                                lineTemp1.Y = (float)(k * lineTemp1.X + b);
                                lineTemp2.Y = (float)(k * lineTemp2.X + b);

                                LineEdgeStart[0].X = lineTemp1.X + DoubleROI.AlignedPixelPointsBound_A.Left;
                                LineEdgeStart[0].Y = lineTemp1.Y + DoubleROI.AlignedPixelPointsBound_A.Top;
                                LineEdgeEnd[0].X = lineTemp2.X + DoubleROI.AlignedPixelPointsBound_A.Left;
                                LineEdgeEnd[0].Y = lineTemp2.Y + DoubleROI.AlignedPixelPointsBound_A.Top;
                            }
                            else
                            {
                                LineEdgeStart[0].X = EdgeAX;
                                LineEdgeStart[0].Y = EdgeAY - (int)r;
                                LineEdgeEnd[0].X = EdgeAX;
                                LineEdgeEnd[0].Y = EdgeAY + (int)r;
                            }

                            // 두번째 엣지 찾기
                            ErrorMessage = estimateLine2.Process(
                                                    sourceImage.Clone(DoubleROI.AlignedPixelPointsBound_B, sourceImage.PixelFormat),
                                                    this,
                                                    false);
                            if (ErrorMessage == ERROR_MESSAGE.ERROR_NONE)
                            {
                                EdgeBX = estimateLine2.Intersection.X + DoubleROI.AlignedPixelPointsBound_B.Left;
                                EdgeBY = estimateLine2.Intersection.Y + DoubleROI.AlignedPixelPointsBound_B.Top;

                                polygon = new Point[DoubleROI.AlignedPixelPoints_B.Length + 1];
                                regionPoints = DoubleROI.AlignedPixelPoints_B;
                                for (int i = 0; i < DoubleROI.AlignedPixelPoints_B.Length; ++i)
                                {
                                    polygon[i] = (regionPoints[i]);
                                }
                                polygon[DoubleROI.AlignedPixelPoints_B.Length] = polygon[0];
                                if (!PointInPolygon.wn_PnPoly((int)EdgeBX, (int)EdgeBY, polygon))
                                {
                                    EdgeAX = -3;
                                    EdgeAY = -3;
                                    EdgeBX = -3;
                                    EdgeBY = -3;
                                    IntersectionAX = -3;
                                    IntersectionAY = -3;
                                    IntersectionBX = -3;
                                    IntersectionBY = -3;
                                    ResultValue = 0;
                                    ErrorMessage = ERROR_MESSAGE.ERROR_WRONG_INTERSECTION;
                                }
                                else
                                {
                                    double temp_a2 = estimateLine2.A;
                                    double temp_b2 = estimateLine2.B;
                                    // Line B in the same form through edge point B. Its
                                    // coefficients come from the second estimator run, while A's
                                    // were saved into separate locals before it.
                                    double straight_line2 = (-temp_a2 * EdgeBX) - (temp_b2 * EdgeBY);

                                    lineTemp1 = new PointF();
                                    lineTemp2 = new PointF();

                                    k = estimateLine2.A;
                                    m = estimateLine2.B;
                                    o = estimateLine2.C;

                                    a = k;
                                    b = o;
                                    p = estimateLine2.Intersection.X;
                                    q = estimateLine2.Intersection.Y;
                                    r = 15;

                                    A = (a * a) + 1;
                                    B = 2 * ((a * b) - (a * q) - p);
                                    C = ((q * q) - (r * r) + (p * p) - 2 * (b * q) + (b * b));

                                    if (m != 0)
                                    {

                                        double dx1 = (-B + Math.Sqrt((B * B) - (4 * A * C))) / (2 * A);
                                        double dx2 = (-B - Math.Sqrt((B * B) - (4 * A * C))) / (2 * A);

                                        lineTemp1.X = (float)dx1;
                                        lineTemp2.X = (float)dx2;


                                        lineTemp1.Y = (float)(k * lineTemp1.X + b);
                                        lineTemp2.Y = (float)(k * lineTemp2.X + b);

                                        LineEdgeStart[1].X = lineTemp1.X + DoubleROI.AlignedPixelPointsBound_B.Left;
                                        LineEdgeStart[1].Y = lineTemp1.Y + DoubleROI.AlignedPixelPointsBound_B.Top;
                                        LineEdgeEnd[1].X = lineTemp2.X + DoubleROI.AlignedPixelPointsBound_B.Left;
                                        LineEdgeEnd[1].Y = lineTemp2.Y + DoubleROI.AlignedPixelPointsBound_B.Top;
                                    }
                                    else
                                    {
                                        LineEdgeStart[1].X = EdgeBX;
                                        LineEdgeStart[1].Y = EdgeBY - (int)r;
                                        LineEdgeEnd[1].X = EdgeBX;
                                        LineEdgeEnd[1].Y = EdgeBY + (int)r;
                                    }

                                    // 두 직선의 교점 구하기
                                    double tempIntersectionScale = (-1 / ((temp_a) * temp_b2 - temp_b * (temp_a2)));

                                    // gradient값이 0인 상황, 이 때는 특수상황이다.
                                    if (double.IsInfinity(tempIntersectionScale))
                                    {
                                        // For parallel lines the angle is 0. The points stored are
                                        // each line's constant over one coefficient, on x = 0 or y
                                        // = 0 depending on whether A is within 45 degrees of
                                        // vertical.
                                        double temp_gradient = Math.Abs(90 - angle1);
                                        // gradient값이 1보다 작은 gradient Mid값 보다 큰 경우
                                        if (temp_gradient >= 0 && temp_gradient < 45)
                                        {
                                            IntersectionAX = 0;
                                            IntersectionAY = (float)((straight_line1) / temp_b);
                                            IntersectionBX = 0;
                                            IntersectionBY = (float)((straight_line2) / temp_b2);
                                        }
                                        // gradient값이 1보다 큰 경우, 수평선이 특수상황
                                        else
                                        {
                                            IntersectionAX = (float)((straight_line1) / temp_a);
                                            IntersectionAY = 0;
                                            IntersectionBX = (float)((straight_line2) / temp_a2);
                                            IntersectionBY = 0;
                                        }

                                        ResultValue = 0;
                                    }
                                    else
                                    {
                                        IntersectionAX = (float)(tempIntersectionScale * (temp_b2 * straight_line1 - temp_b * (straight_line2)));
                                        IntersectionAY = (float)(tempIntersectionScale * (-temp_a2 * straight_line1 + temp_a * (straight_line2)));

                                        IntersectionBX = IntersectionAX;
                                        IntersectionBY = IntersectionAY;

                                        // Vectors from the crossing to each edge point. Their
                                        // angle comes from the dot product over the product of
                                        // lengths. Example: (10,0) and (0,10) give a dot product
                                        // of 0 and acos(0) = 90 degrees.
                                        PointF ATemp = new PointF((EdgeAX - IntersectionAX), (EdgeAY - IntersectionAY));
                                        PointF BTemp = new PointF((EdgeBX - IntersectionAX), (EdgeBY - IntersectionAY));


                                        double aDistance = Math.Sqrt(ATemp.X * ATemp.X + ATemp.Y * ATemp.Y);
                                        double bDistance = Math.Sqrt(BTemp.X * BTemp.X + BTemp.Y * BTemp.Y);
                                        double innerProduct = (ATemp.X * BTemp.X + ATemp.Y * BTemp.Y);

                                        // Acos gives 0 to 180 degrees, which matches the 0 to 180
                                        // gauge. A zero-length vector makes the ratio NaN, and the
                                        // int cast of NaN is undefined by the language.
                                        ResultValue = (int)(Math.Acos(innerProduct / (aDistance * bDistance)) * 180 / Math.PI);
                                    }
                                }
                            }
                            else
                            {
                                EdgeAX = -3;
                                EdgeAY = -3;
                                EdgeBX = -3;
                                EdgeBY = -3;
                                IntersectionAX = -3;
                                IntersectionAY = -3;
                                IntersectionBX = -3;
                                IntersectionBY = -3;
                                ResultValue = 0;
                            }

                        }
                    }
                    else
                    {
                        EdgeAX = -3;
                        EdgeAY = -3;
                        EdgeBX = -3;
                        EdgeBY = -3;
                        IntersectionAX = -3;
                        IntersectionAY = -3;
                        IntersectionBX = -3;
                        IntersectionBY = -3;
                        ResultValue = 0;
                    }

                    if (teach)
                    {
                        if (ErrorMessage == ERROR_MESSAGE.ERROR_NONE)
                        {
                            // Angle teaching allows 10 degrees either side, clamped to 0 and 180
                            // and then to MAX_ANGLES. Example: 175 gives 165 to 180, and 4 gives 0
                            // to 14.
                            _minThreshold = ResultValue - 10 < 0 ? 0 : ResultValue - 10;
                            _maxThreshold = ResultValue + 10 >= 180 ? 180 : ResultValue + 10;

                            _minThreshold = (_minThreshold < 0) ? 0 : _minThreshold;
                            _maxThreshold = (_maxThreshold >= SystemParam.MAX_ANGLES) ? SystemParam.MAX_ANGLES : _maxThreshold;
                        }
                        UpdateTagRange();
                    }

                    IsResult = ErrorMessage == ERROR_MESSAGE.ERROR_NONE && ResultValue >= _minThreshold && ResultValue <= _maxThreshold;
                    break;
                case WORK_TYPE.WORK_MEASURE_DIAMETER:
                    if (teach)
                    {
                        EdgeMagnitude estimateMagnitude = new EdgeMagnitude();
                        BitmapData sourceData = sourceImage.LockBits(new Rectangle(0, 0, sourceImage.Width, sourceImage.Height), ImageLockMode.ReadOnly, sourceImage.PixelFormat);
                        sourceImage.UnlockBits(sourceData);
                        estimateMagnitude.Process(Functions.Functions.BitmapToBytesStride(sourceImage),
                                          sourceData.Width, sourceData.Height, sourceData.Stride,
                                          0, 0, sourceData.Width, sourceData.Height, true);
                        BrightThreshold = estimateMagnitude.MaxMagnitude;
                    }
                    MeasurementDiameter2 measurementDiameter = new MeasurementDiameter2();
                    // Fits a circle inside region A's bound. Centre and radius come back through
                    // this object relative to the crop.
                    ErrorMessage = measurementDiameter.ProcessEstimateCirlePosition(sourceImage.Clone(DoubleROI.AlignedPixelPointsBound_A, sourceImage.PixelFormat), this);

                    if (ErrorMessage == ERROR_MESSAGE.ERROR_NONE)
                    {

                        // The centre is made absolute by adding region A's top-left, which Draw
                        // expects.
                        CircleCenterX = CircleCenterX + DoubleROI.AlignedPixelPointsBound_A.Left;
                        CircleCenterY = CircleCenterY + DoubleROI.AlignedPixelPointsBound_A.Top;
                        // The result is the diameter, twice the fitted radius, so a radius of 45
                        // reports 90.
                        ResultValue = CircleRadius * 2;
                    }
                    else
                    {
                        CircleCenterX = 0;
                        CircleCenterY = 0;
                        CircleRadius = 0;
                        ResultValue = 0;
                    }
                    if (teach)
                    {
                        if (ErrorMessage == ERROR_MESSAGE.ERROR_NONE)
                        {
                            // Teaching takes the window from the ring radii, not the measurement.
                            // Inner 40 and outer 60 give 81 to 121, so any circle drawn inside the
                            // ring passes.
                            _minThreshold = ((ConcentricCircleROI)ROI).InnerRadius * 2 + 1;
                            _maxThreshold = ((ConcentricCircleROI)ROI).OuterRadius * 2 + 1;
                        }
                        UpdateTagRange();
                    }
                    IsResult = ErrorMessage == ERROR_MESSAGE.ERROR_NONE && ResultValue >= _minThreshold && ResultValue <= _maxThreshold;
                    break;
                case WORK_TYPE.WORK_MEASURE_OBJECT_COUNT:

                    Threshold threshold = new Threshold(BrightThreshold);
                    // Binarises the ROI bound at BrightThreshold. The thresholder's marked points
                    // become ResultPoints for the orange overlay.
                    Bitmap binaryImage = threshold.Process(sourceImage.Clone(SingleROI.AlignedPixelPointsBound, sourceImage.PixelFormat), this);

                    int cleanObjectCounter = 0;
                    ResultPoints = threshold.ResultPoint;
                    FloodFillStack floodFillStack = new FloodFillStack();

                    // Labels connected regions of value 255 in the binary crop. Objects[i] holds
                    // each label's pixels, with index 0 not used as an object.
                    floodFillStack.Process(binaryImage, 255, AreaFilterThreshold, this);
                    ErrorMessage = ERROR_MESSAGE.ERROR_NONE;

                    // One slot for each label except label 0. Only objects strictly larger than
                    // AreaFilterThreshold fill slots; smaller ones are cleared.
                    if (floodFillStack.LabelCounts > 0)
                    {
                        AreaCenter = new PointF[floodFillStack.LabelCounts - 1];
                        for (int i = 1; i < floodFillStack.LabelCounts; ++i)
                        {
                            if (floodFillStack.Objects[i].Count > AreaFilterThreshold)
                            {
                                for (int j = 0; j < floodFillStack.Objects[i].Count; ++j)
                                {
                                    // Centre = mean pixel position plus the bound's top-left.
                                    // Example: pixels (2,3) and (4,5) in a bound at (100,200) give
                                    // (3,4), then (103,204).
                                    AreaCenter[cleanObjectCounter].X += floodFillStack.Objects[i][j].X;
                                    AreaCenter[cleanObjectCounter].Y += floodFillStack.Objects[i][j].Y;
                                }
                                AreaCenter[cleanObjectCounter].X /= floodFillStack.Objects[i].Count;
                                AreaCenter[cleanObjectCounter].Y /= floodFillStack.Objects[i].Count;
                                AreaCenter[cleanObjectCounter].X += SingleROI.AlignedPixelPointsBound.Left;
                                AreaCenter[cleanObjectCounter].Y += SingleROI.AlignedPixelPointsBound.Top;
                                ++cleanObjectCounter;
                            }
                            else
                            {
                                floodFillStack.Objects[i].Clear();
                            }
                        }

                        ResultValue = cleanObjectCounter;
                    }
                    else
                    {
                        // With no labels, the count becomes LabelCounts - 1. Teaching raises a
                        // negative count to 0.
                        ResultValue = floodFillStack.LabelCounts - 1;
                        AreaCenter = null;
                    }

                    if (teach)
                    {
                        if (ErrorMessage == ERROR_MESSAGE.ERROR_NONE)
                        {
                            // Teaching object count expects exactly the taught number: min and max
                            // are both the count, so one more or one fewer fails.
                            _minThreshold = ResultValue;
                            _maxThreshold = ResultValue;

                            _minThreshold = (_minThreshold < 0) ? 0 : _minThreshold;
                            _maxThreshold = (_maxThreshold < 0) ? 0 : _maxThreshold;
                        }
                        UpdateTagRange();
                    }

                    IsResult = ErrorMessage == ERROR_MESSAGE.ERROR_NONE && ResultValue >= _minThreshold && ResultValue <= _maxThreshold;
                    break;
                case WORK_TYPE.WORK_ALIGNMENT_GHT:
                    if (teach)
                    {
                        // Teaching rebuilds the table with the current EdgeDirection, angle
                        // range and edge thresholds and clears old edge points.
                        _ght = new GHT(EdgeDirection);
                        _ght.MinAngle = MinAngle;
                        _ght.MaxAngle = MaxAngle;
                        _ght.MinThreshold = _minEdgeThreshold;
                        _ght.MaxThreshold = _maxEdgeThreshold;
                        ResultPoints = new List<Point>();

                        // The size check is on region A, but the template crop and search both use
                        // region B.
                        if (DoubleROI.AlignedPixelPointsBound_A.Width == 0 || DoubleROI.AlignedPixelPointsBound_A.Height == 0)
                        {
                            ErrorMessage = ERROR_MESSAGE.ERROR_TEMPLATE_SIZE;
                        }
                        else
                        {
                            Bitmap templateImage = sourceImage.Clone(DoubleROI.AlignedPixelPointsBound_B, sourceImage.PixelFormat);
                            ErrorMessage = _ght.MakeRTables(templateImage, this);
                            if (ErrorMessage == ERROR_MESSAGE.ERROR_NONE)
                            {
                                ErrorMessage = _ght.Process(templateImage, this);
                                if (ErrorMessage == ERROR_MESSAGE.ERROR_NONE)
                                {
                                    // Teaching stores the current vote count as the maximum, so a
                                    // taught template scores 100. Later runs compare their votes
                                    // with this stored count.
                                    _ght.MaxVote = _ght.LevelGHT[0].MaxVotes;


                                    if (_ght.MaxVote != 0)
                                    {
                                        Similarity = (_ght.LevelGHT[0].MaxVotes * 100) / _ght.MaxVote;
                                    }
                                    else
                                    {
                                        Similarity = 0;
                                    }
                                    Similarity = (Similarity <= 100) ? Similarity : 100;

                                    if (_ght.Match.X >= 0 && _ght.Match.X < sourceImage.Width && _ght.Match.Y >= 0 && _ght.Match.Y < sourceImage.Height)
                                    {
                                        AlignemntX = _ght.Match.X;
                                        AlignemntY = _ght.Match.Y;
                                        AlignmentAngle = 0;
                                        MatchX = _ght.Match.X;
                                        MatchY = _ght.Match.Y;
                                        MatchAngle = _ght.Angle;
                                        // ght process
                                        PointF centerPoint = ROI.CalcCenter(DoubleROI.AlignedPixelPoints_A);
                                        // if not matched template center
                                        if (_ght.Match.X < (centerPoint.X - 20) || _ght.Match.X > (centerPoint.X + 20) ||
                                            _ght.Match.Y < (centerPoint.Y - 20) || _ght.Match.Y > (centerPoint.Y + 20) ||
                                            _ght.Angle > 0.34906 || _ght.Angle < -0.34906)
                                        {
                                            // Teaching fails when the match lies more than 20
                                            // pixels from region A's centre on either axis, or its
                                            // angle is beyond ±0.34906 radians. The match and
                                            // alignment values are still kept.
                                            ErrorMessage = ERROR_MESSAGE.ERROR_TEMPLATE_NULL;   // template null
                                        }
                                    }
                                    else
                                    {
                                        AlignemntX = -1;
                                        AlignemntY = -1;
                                        MatchX = -1;
                                        MatchY = -1;
                                        ErrorMessage = ERROR_MESSAGE.ERROR_OUT_OF_RANGE;
                                    }
                                    // The table's edge points are kept for Draw, in image
                                    // coordinates.
                                    ResultPoints = _ght.GetEdgePoints();
                                }
                                else
                                {
                                    AlignemntX = -3;
                                    AlignemntY = -3;
                                    AlignmentAngle = 0;
                                    MatchX = -3;
                                    MatchY = -3;
                                    MatchAngle = 0;
                                }
                                ResultValue = Similarity;
                            }
                            else
                            {
                                // Too few edges gives a fresh empty table and -3 sentinels. Other
                                // errors keep the table just built and leave match fields as they
                                // were.
                                if (ErrorMessage == ERROR_MESSAGE.ERROR_NOT_ENOUGH_EDGE)
                                {
                                    _ght = new GHT(EdgeDirection);

                                    AlignemntX = -3;
                                    AlignemntY = -3;
                                    AlignmentAngle = 0;
                                    MatchX = -3;
                                    MatchY = -3;
                                    MatchAngle = 0;
                                }

                                IsResult = false;
                            }
                        }
                        // Refreshes the similarity gauge, with BrightThreshold as its lower mark,
                        // whether or not teaching succeeded.
                        UpdateTagRange();
                    }
                    else
                    {
                        if (DoubleROI.AlignedPixelPointsBound_A.Width == 0 || DoubleROI.AlignedPixelPointsBound_A.Height == 0)
                        {
                            ErrorMessage = ERROR_MESSAGE.ERROR_TEMPLATE_SIZE;
                        }
                        else
                        {
                            Bitmap templateImage = sourceImage.Clone(DoubleROI.AlignedPixelPointsBound_B, sourceImage.PixelFormat);
                            ErrorMessage = _ght.Process(templateImage, this);
                            if (ErrorMessage == ERROR_MESSAGE.ERROR_NONE)
                            {
                                if (_ght.MaxVote != 0)
                                {
                                    // Example: 45 votes against a taught 60 give 45*100/60 = 75
                                    // percent. Anything above the taught count is capped at 100.
                                    Similarity = (_ght.LevelGHT[0].MaxVotes * 100) / _ght.MaxVote;
                                }
                                else
                                {
                                    Similarity = 0;
                                }
                                Similarity = (Similarity <= 100) ? Similarity : 100;

                                if (_ght.Match.X >= 0 && _ght.Match.X < sourceImage.Width && _ght.Match.Y >= 0 && _ght.Match.Y < sourceImage.Height)
                                {
                                    MatchX = _ght.Match.X;
                                    MatchY = _ght.Match.Y;
                                    MatchAngle = _ght.Angle;
                                    // The offset from the taught position goes to ROI.AlignInfo
                                    // only when similarity reaches BrightThreshold. A weaker
                                    // match, or one outside the image, writes a zero AlignInfo
                                    // instead.
                                    if (Similarity >= BrightThreshold)
                                    {
                                        // ght process
                                        ROI.AlignInfo = new AlignInfo(MatchX - AlignemntX, MatchY - AlignemntY, (float)(MatchAngle), new Point(MatchX, MatchY));
                                    }
                                    else
                                    {
                                        ROI.AlignInfo = new AlignInfo(0, 0, 0, new Point(0, 0));
                                    }

                                }
                                else
                                {
                                    MatchX = -1;
                                    MatchY = -1;
                                    MatchAngle = 0;
                                    ROI.AlignInfo = new AlignInfo(0, 0, 0, new Point(0, 0));
                                    ErrorMessage = ERROR_MESSAGE.ERROR_OUT_OF_RANGE;
                                }
                            }
                            else
                            {
                                Similarity = 0;
                            }
                            ResultValue = Similarity;
                        }

                    }
                    // GHT passes only with no error and similarity at or above BrightThreshold,
                    // the same gate that publishes alignment.
                    IsResult = ErrorMessage == ERROR_MESSAGE.ERROR_NONE && Similarity >= BrightThreshold;
                    break;
                case WORK_TYPE.WORK_COLOR_IDENTIFICATION:
                    ColorIdentification colorIdentification = new ColorIdentification();
                    Bitmap colorIdentImage = sourceImage.Clone(SingleROI.AlignedPixelPointsBound, sourceImage.PixelFormat);

                    // Measures the ROI bound's colour into ColorResultValue, which the distance
                    // below reads.
                    ErrorMessage = colorIdentification.ColorIdentificationProcess(colorIdentImage, this);

                    if (teach)
                    {
                        if (ErrorMessage == ERROR_MESSAGE.ERROR_NONE)
                        {
                            // Teaching makes the measured colour the target, so the distance on
                            // that same image is 0.
                            ColorTargetValue = ColorResultValue;
                        }
                        UpdateTagRange();
                    }


                    if (ErrorMessage == ERROR_MESSAGE.ERROR_NONE)
                    {
                        // calculate RGB Distance
                        ResultValue = (int)colorIdentification.euclideanDistance(ColorTargetValue, ColorResultValue);
                    }

                    // Passes when the distance is strictly below AreaFilterThreshold. On an error,
                    // ResultValue keeps the previous run's value but IsResult is false.
                    IsResult = (ErrorMessage == ERROR_MESSAGE.ERROR_NONE && ResultValue < AreaFilterThreshold);

                    break;
                case WORK_TYPE.WORK_COLOR_AREA:

                    if (teach)
                    {
                        ColorArea targetColor = new ColorArea();
                        // Teaching reads the target colour from region A, and a failure there
                        // skips measuring region B.
                        ErrorMessage = targetColor.getTargetColor(sourceImage.Clone(DoubleROI.AlignedPixelPointsBound_A, sourceImage.PixelFormat), this);

                    }

                    // On a normal run ErrorMessage is still ERROR_NONE from the reset above, so
                    // region B is always measured.
                    if (ErrorMessage == ERROR_MESSAGE.ERROR_NONE)
                    {
                        ColorArea colorArea = new ColorArea();
                        Bitmap colorAreaImage = sourceImage.Clone(DoubleROI.AlignedPixelPointsBound_B, sourceImage.PixelFormat);

                        ErrorMessage = colorArea.Process(colorAreaImage, this);
                    }

                    if (teach)
                    {
                        if (ErrorMessage == ERROR_MESSAGE.ERROR_NONE)
                        {
                            // Colour area teaching allows 15 percent either side, clamped from
                            // MIN_PIXEL_VALUE up to region B's bound area. Example: 1000 gives 850
                            // to 1150.
                            _maxThreshold = (int)(ResultValue * 1.15f);
                            _minThreshold = (int)(ResultValue * 0.85f);

                            _minThreshold = (_minThreshold < SystemParam.MIN_PIXEL_VALUE) ? SystemParam.MIN_PIXEL_VALUE : _minThreshold;
                            _maxThreshold = (_maxThreshold > DoubleROI.AlignedPixelPointsBoundArea_B) ? DoubleROI.AlignedPixelPointsBoundArea_B : _maxThreshold;
                        }
                        UpdateTagRange();
                    }

                    IsResult = (ErrorMessage == ERROR_MESSAGE.ERROR_NONE && ResultValue >= _minThreshold && ResultValue <= _maxThreshold);

                    break;
                case WORK_TYPE.WORK_COLOR_OBJECT_COUNT:
                    if (teach)
                    {
                        ColorIdentification targetColor = new ColorIdentification();
                        // Teaching reads the target colour from region A before region B is
                        // filtered.
                        ErrorMessage = targetColor.getTargetColor(sourceImage.Clone(DoubleROI.AlignedPixelPointsBound_A, sourceImage.PixelFormat), this);

                    }

                    if (ErrorMessage == ERROR_MESSAGE.ERROR_NONE)
                    {
                        ColorIdentification colorIdentificationBinary = new ColorIdentification();

                        // Keeps the pixels of region B that match the target colour as a binary
                        // image, which the flood fill then labels.
                        Bitmap binaryImage2 = colorIdentificationBinary.ColorFiltering(sourceImage.Clone(DoubleROI.AlignedPixelPointsBound_B, sourceImage.PixelFormat), this);

                        int objectCount = 0;

                        floodFillStack = new FloodFillStack();

                        // Same labelling and size filter as object counting. Centres are made
                        // absolute from region B's bound.
                        floodFillStack.ColorProcess(binaryImage2, 255, AreaFilterThreshold, this);

                        if (floodFillStack.LabelCounts > 0)
                        {
                            AreaCenter = new PointF[floodFillStack.LabelCounts - 1];
                            for (int i = 1; i < floodFillStack.LabelCounts; ++i)
                            {
                                if (floodFillStack.Objects[i].Count > AreaFilterThreshold)
                                {
                                    for (int j = 0; j < floodFillStack.Objects[i].Count; ++j)
                                    {
                                        AreaCenter[objectCount].X += floodFillStack.Objects[i][j].X;
                                        AreaCenter[objectCount].Y += floodFillStack.Objects[i][j].Y;
                                    }
                                    AreaCenter[objectCount].X /= floodFillStack.Objects[i].Count;
                                    AreaCenter[objectCount].Y /= floodFillStack.Objects[i].Count;
                                    AreaCenter[objectCount].X += DoubleROI.AlignedPixelPointsBound_B.Left;
                                    AreaCenter[objectCount].Y += DoubleROI.AlignedPixelPointsBound_B.Top;
                                    ++objectCount;
                                }
                                else
                                {
                                    floodFillStack.Objects[i].Clear();
                                }
                            }
                            ResultValue = objectCount;
                        }
                        else
                        {
                            ResultValue = floodFillStack.LabelCounts - 1;

                            AreaCenter = null;
                        }
                    }
                    if (teach)
                    {

                        if (ErrorMessage == ERROR_MESSAGE.ERROR_NONE)
                        {

                            // Like object counting, teaching expects exactly the taught number of
                            // coloured objects.
                            _minThreshold = ResultValue;
                            _maxThreshold = ResultValue;

                            _minThreshold = (_minThreshold < 0) ? 0 : _minThreshold;
                            _maxThreshold = (_maxThreshold < 0) ? 0 : _maxThreshold;

                        }
                        UpdateTagRange();
                    }

                    IsResult = ErrorMessage == ERROR_MESSAGE.ERROR_NONE && ResultValue >= _minThreshold && ResultValue <= _maxThreshold;
                    break;

                default:
                    // nothing to do, no process
                    break;
            }

            // Every call, teach included, adds one to the pass or fail counter. The setters keep
            // the statistic text current.
            if (IsResult)
            {
                PassCount++;
            }
            else
            {
                FailCount++;
            }
        }

        /// <summary>
        /// External method for Processing
        /// </summary>
        /// <param name="sourceImage">source image to process</param>
        public void Process(Bitmap sourceImage)
        {
            // Runs without teaching, so the existing limits and GHT table are used. The time text
            // is then reset to "-".
            ProcessCore(sourceImage, false);

            _bindingProcessTimeText = "-";

            if (Type == WORK_TYPE.WORK_MEASURE_DIAMETER)
            {
                // Diameter shows roundness, written by the diameter algorithm through this object,
                // as the extra bound value.
                BindingResultValue1 = Roundness.ToString();
            }
            else if (Type == WORK_TYPE.WORK_ALIGNMENT_GHT)
            {
                // GHT shows the match pose, with the angle converted to degrees and rounded to one
                // decimal. Example: 0.5236 rad gives "R:30".
                BindingResultValue1 = String.Format("X:{0} Y:{1} R:{2}", MatchX, MatchY, Math.Round((MatchAngle / Math.PI) * 180, 1));
            }
        }

        /// <summary>
        /// External method for teaching
        /// </summary>
        /// <param name="sourceImage">source image to teach</param>
        public void Teach(Bitmap sourceImage)
        {
            // Same path as Process but with teach set, so limits, target colours or the GHT table
            // are rebuilt from this image. The run still counts toward pass and fail.
            ProcessCore(sourceImage, true);

            _bindingProcessTimeText = "-";
        }

        #endregion Methods
    }
}
