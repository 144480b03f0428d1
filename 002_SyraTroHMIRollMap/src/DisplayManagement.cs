/*
 * Keeps the model behind a roll-map view: it pulls reel format, lanes, defect groups, sporadic
 * module measurements, maculature, inspection status, mask sensitivity and sync markers from a
 * DataQuery into keyed collections, and tracks which of them are selected by key. Assigning
 * Dataserver runs ReadProtocolData, which reads lanes before defects because ccd defects are
 * fetched lane by lane. CalcCanvasSize and then CalcImageScale derive the pixel canvas and the
 * units-per-pixel scale from the zoom window, and the Update methods then refresh each item's
 * rectangle. The selection, hit-test and navigation methods work on those rectangles and on the
 * defect dictionary's order, which every defect read rebuilds sorted by AbsStart.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media.Imaging;
using SyraTro.Data.Query;
using SyraTro.Placement;
using SyraTro.Misc;
using SyraTro.Reel;

namespace SyraTro.HMI.RollMap
{
    public partial class DisplayManagement
    {
        /// <summary>
        /// Enumeration for different elements that can be marked in the roll map.
        /// </summary>
        public enum RollmapElement
        {
            DefectArea,
            Maculature,
            Status,
            Scale,
        };

        #region private members

        /// <summary>
        /// Most reads and queries call this without checking it, so it must be set before they run;
        /// ReadFormatInfo alone falls back to empty values when it is null. The parameterless
        /// constructor leaves it null.
        /// </summary>
        private DataQuery _dataserver;
        /// <summary>
        /// Chooses how the horizontal window is placed: in normal mode it starts at the origin and
        /// covers the reel, in any other mode it is anchored to the sync position; offset mode also
        /// adds the startposition item in ReadDefectsFromDB.
        /// </summary>
        private OperationMode _operationMode;

        private LaneDisplayDirection _laneDirection;
        /// <summary>
        /// Decides lane numbering in ReadLanesFromDB: leftUpper numbers lanes 1..n in database
        /// order, any other value numbers them n..1.
        /// </summary>
        private LateralDirectionType _laneEnumeration;
        /// <summary>
        /// Reel length rounded up to the next whole divider step by ReadFormatInfo; it clamps the
        /// zoom end in Zoom and sets the canvas width in CalcCanvasSize.
        /// </summary>
        private double _reelLength;
        private string _lengthUnit;
        private double _formatWidth;
        private double _formatLength;
        /// <summary>
        /// Reel units per canvas pixel on each axis, set by CalcImageScale, which never leaves
        /// either below 1 once it has run; the translation methods multiply or divide by these.
        /// </summary>
        private double _imageScaleX;
        private double _imageScaleY;
        private int _rollmapWidth;
        private int _rollmapHeight;
        private int _canvasWidth;
        private int _canvasHeight;
        private double _horizontalScrollOffset;
        private double _verticalScrollOffset;
        /// <summary>
        /// Visible window in reel units: X runs along the reel and may go negative outside normal
        /// mode, Y runs across the web from 0 to the format width.
        /// </summary>
        private double _zoomXStartPos;
        private double _zoomXEndPos;
        private double _zoomYStartPos;
        private double _zoomYEndPos;
        /// <summary>
        /// Rewinder positions in reel units; UpdateRewinderLineCoords places a line at each, and
        /// outside normal mode Zoom and ZoomAll anchor the window on the sync position.
        /// </summary>
        private double _currentSyncPos;
        private double _currentShiftedStopPos;
        /// <summary>
        /// Reel position of the startposition item in offset mode; the Offset setter pushes new
        /// values into that item.
        /// </summary>
        private double _offset;
        /// <summary>
        /// These display choices are only stored and exposed here; nothing in this class reads
        /// them.
        /// </summary>
        private MeasDataToShow _tcDataToShow;
        private MeasDataToShow _sporadicSISDataToShow;
        private MeasDataToShow _sporadicICMDataToShow;
        private MeasDataToShow _sporadicBarcodeDataToShow;
        private MeasDataToShow _sporadicIncoCheckDataToShow;
        private MeasDataToShow _sporadicRLMDataToShow;

        /// <summary>
        /// Defects of all kinds share one key space: lane key plus slash plus group key for ccd
        /// groups, the raw measure key for sporadic modules, and "0" for the startposition item.
        /// Each defect read rebuilds it sorted by AbsStart, and the navigation methods take its
        /// enumeration order as reel order.
        /// </summary>
        private Dictionary<string, DefectItem> _defectItemList = new Dictionary<string, DefectItem>();
        /// <summary>
        /// Lanes keyed by LaneId and rebuilt in ascending Start_LeftUpperOrigin order, which the
        /// lane-scroll methods treat as their index order.
        /// </summary>
        private Dictionary<string, LaneItem> _laneItemList = new Dictionary<string, LaneItem>();
        /// <summary>
        /// Maculature areas keyed by MacuId, fully replaced by ReadMaculatureFromDB.
        /// </summary>
        private Dictionary<string, MaculatureItem> _maculatureItemList = new Dictionary<string, MaculatureItem>();
        /// <summary>
        /// Status rows from the ccd source and from the sporadic modules share this list; each
        /// reader removes only its own modules before appending.
        /// </summary>
        private List<StatusItem> _statusItemList = new List<StatusItem>();
        /// <summary>
        /// Kept apart from the status list; ReadReelLengthStatusFromDB sets it to null when the
        /// reel length is not positive, and UpdateStatusDisplayCoords then skips it.
        /// </summary>
        private StatusItem _reelLengthStatusItem = new StatusItem();
        private List<MaskSensitivityItem> _maskSensitivityItemList = new List<MaskSensitivityItem>();
        private List<SyncMarkerItem> _syncMarkerItemList = new List<SyncMarkerItem>();
        /// <summary>
        /// Rebuilt by UpdatePlaceAreaDisplayCoords with keys "1", "2", ... in the order of
        /// NextRewinderDefects.
        /// </summary>
        private Dictionary<string, PlaceAreaItem> _placeAreaItemList = new Dictionary<string, PlaceAreaItem>();
        /// <summary>
        /// Holds the shifted-stop line and the sync line, rebuilt on each UpdateRewinderLineCoords
        /// call.
        /// </summary>
        private List<RewinderLineItem> _rewinderLineList = new List<RewinderLineItem>();

        /// <summary>
        /// Selections hold keys, not items, so an entry can outlive its item after a reload; the
        /// readers check ContainsKey before indexing with a selected key.
        /// </summary>
        private List<string> _selectedDefectList = new List<string>();
        private List<string> _selectedMacuList = new List<string>();
        /// <summary>
        /// Sync marker IDs are the index of the database entry they came from, so one key can match
        /// several markers.
        /// </summary>
        private List<string> _selectedSyncMarkerList = new List<string>();


        // defines how many pixels the bitmap of canvas must have to get a blank space at position 0 and reelLength for
        // editing defects at these positions
        private const int _distLeftFirstScale = 20;
        private const int _distRightLastScale = 20;
        // defines the height of the bitmap height
        private const int _scaleBackgroundHeight = 30;
        /// <summary>
        /// These three band heights and both horizontal margins are subtracted from the canvas
        /// height in RealCanvasHeight, 140 pixels in all.
        /// </summary>
        private const int _maculatureBackgroundHeight = 20;
        private const int _statusBackgroundHeight = 50;
        // defines the width of the lane Checkbox in pixels
        private const int _laneCheckboxWidth = 30;
        // defines the minimal width of a proportional rect in pixels
        private const int _minProportionalRectWidth = 2;
        private const int _minStartposRectWidth = 14;

        //defines the minimum Size of the SyncMarker Rectangle
        private const int _minSyncMarkerRectWidth = 40;
        private const int _minSyncMarkerRectHeight = 40;

        private const double _displayScalePosFactor = 0.1;

        //defines the distance between a selected Area and its selection border
        private const int _selectedBorderDist = 4;

        // nextRewinderdefect shown in the rollmap
        private List<List<DefectGroupInfo>> _nextRewinderDefects;
        /// <summary>
        /// Assigning this through the property flags every defect whose DefectItemId matches a
        /// GroupId as handled.
        /// </summary>
        private List<List<DefectGroupInfo>> _handledDefectGroups;

        #endregion private members

        #region constructors


        /// <summary>
        /// Default constructor.
        /// </summary>
        public DisplayManagement() { }

        /// <summary>
        /// Constructor linking the DataQuery object.
        /// </summary>
        /// <param name="dataserver">DataQuery object.</param>
        public DisplayManagement( DataQuery dataserver)
        {
            // Only stores the reference; unlike the Dataserver setter it does not load any data,
            // so ReadProtocolData must be called separately.
            _dataserver = dataserver;
        }


        #endregion constructors

        #region public properties
        /// <summary>
        /// The collection setters in this region swap the backing field wholesale. The Update
        /// methods skip a field that is null, while the selection methods run into an exception
        /// they catch and return false.
        /// </summary>
        public Dictionary<string, PlaceAreaItem> PlaceAreaItemList
        {
            get { return _placeAreaItemList; }
            set { _placeAreaItemList = value; }
        }
        public Dictionary<string, DefectItem> DefectItemList
        {
            get
            {
                return _defectItemList;
            }
            set
            {
                _defectItemList = value;
            }
        }

        public Dictionary<string, LaneItem> LaneItemList
        {
            get
            {
                return _laneItemList;
            }
            set
            {
                _laneItemList = value;
            }
        }

        public Dictionary<string, MaculatureItem> MaculatureItemList
        {
            get
            {
                return _maculatureItemList;
            }
            set
            {
                _maculatureItemList = value;
            }
        }

        public List<StatusItem> StatusItemList
        {
            get
            {
                return _statusItemList;
            }
            set
            {
                _statusItemList = value;
            }
        }

        public StatusItem ReelLengthStatusItem
        {
            get
            {
                return _reelLengthStatusItem;
            }
            set
            {
                _reelLengthStatusItem = value;
            }
        }

        public List<MaskSensitivityItem> MaskSensitivityItemList
        {
            get
            {
                return _maskSensitivityItemList;
            }
            set
            {
                _maskSensitivityItemList = value;
            }
        }

        public List<SyncMarkerItem> SyncMarkerItemList
        {
            get
            {
                return _syncMarkerItemList;
            }
            set
            {
                _syncMarkerItemList = value;
            }
        }

        public List<RewinderLineItem> RewinderLineItemList
        {
            get
            {
                return _rewinderLineList;
            }
            set
            {
                _rewinderLineList = value;
            }
        }

        /// <summary>
        /// Assigning a non-null source immediately reloads every collection through
        /// ReadProtocolData; assigning null only drops the reference and keeps the items already
        /// loaded.
        /// </summary>
        public DataQuery Dataserver
        {
            get { return _dataserver; }
            set
            {
                _dataserver = value;
                if( _dataserver != null)
                {
                    ReadProtocolData();
                }
            }
        }

        public OperationMode OperationMode
        {
            get { return _operationMode; }
            set { _operationMode = value; }
        }

        /// <summary>
        /// Size of the visible viewport in pixels; CalcCanvasSize turns it and the zoom window into
        /// the canvas size.
        /// </summary>
        public int RollmapWidth
        {
            get { return _rollmapWidth; }
            set { _rollmapWidth = value; }
        }

        public int RollmapHeight
        {
            get { return _rollmapHeight; }
            set { _rollmapHeight = value; }
        }

        /// <summary>
        /// Drawable width between the two 20-pixel margins, for example 1040 - 20 - 20 = 1000;
        /// CalcImageScale divides by it.
        /// </summary>
        public int RealCanvasWidth
        {
            get
            {
                return _canvasWidth - DistLeftFirstScale - DistRightLastScale;
            }
        }

        /// <summary>
        /// Subtracts both 20-pixel margins and the 30, 20 and 50 pixel bands, so a 640-pixel canvas
        /// leaves 500 pixels for the lanes.
        /// </summary>
        public int RealCanvasHeight
        {
            get
            {
                return _canvasHeight - DistLeftFirstScale - DistRightLastScale -
                       ScaleBackgroundHeight - MaculatureBackgroundHeight - StatusBackgroundHeight;
            }
        }

        /// <summary>
        /// Normally written by CalcCanvasSize; a value set here holds until that method next runs
        /// with valid inputs.
        /// </summary>
        public int CanvasWidth
        {
            get { return _canvasWidth; }
            set
            {
                _canvasWidth = value;
            }
        }

        public int CanvasHeight
        {
            get { return _canvasHeight; }
            set
            {
                _canvasHeight = value;
            }
        }

        /// <summary>
        /// Rounded-up length from ReadFormatInfo, not the raw database value that
        /// CheckIfPosIsInsideReel and UpdateStatusDisplayCoords query.
        /// </summary>
        public double ReelLength
        {
            get { return _reelLength; }
        }

        /// <summary>
        /// Setting it moves nothing on screen until UpdateRewinderLineCoords, Zoom or ZoomAll next
        /// runs.
        /// </summary>
        public double CurrentSyncPos
        {
            get { return _currentSyncPos; }
            set { _currentSyncPos = value; }
        }

        public double CurrentShiftedStopPos
        {
            get { return _currentShiftedStopPos; }
            set { _currentShiftedStopPos = value; }
        }

        /// <summary>
        /// Empty when no data source was present when the format was read.
        /// </summary>
        public string LengthUnit
        {
            get { return _lengthUnit; }
        }

        /// <summary>
        /// Used by ZoomAll and ReadFormatInfo as the full Y extent of the window.
        /// </summary>
        public double FormatWidth
        {
            get { return _formatWidth; }
        }

        public double FormatLength
        {
            get { return _formatLength; }
        }

        /// <summary>
        /// Reel units per pixel along the reel, at least 1 once CalcImageScale has run.
        /// </summary>
        public double ImageScaleX
        {
            get { return _imageScaleX; }
        }

        public double ImageScaleY
        {
            get { return _imageScaleY; }
        }

        /// <summary>
        /// Start of the visible window in reel units; the setter stores the value without clamping
        /// it to the reel.
        /// </summary>
        public double ZoomXStartPos
        {
            get { return _zoomXStartPos; }
            set { _zoomXStartPos = value; }
        }

        public double ZoomXEndPos
        {
            get { return _zoomXEndPos; }
            set { _zoomXEndPos = value; }
        }

        public double ZoomYStartPos
        {
            get { return _zoomYStartPos; }
            set { _zoomYStartPos = value; }
        }

        public double ZoomYEndPos
        {
            get { return _zoomYEndPos; }
            set { _zoomYEndPos = value; }
        }

        public double DisplayScalePosFactor
        {
            get
            {
                return _displayScalePosFactor;
            }
        }

        public double HorizontalScrollOffset
        {
            get { return _horizontalScrollOffset; }
            set { _horizontalScrollOffset = value; }
        }

        public double VerticalScrollOffset
        {
            get { return _verticalScrollOffset; }
            set { _verticalScrollOffset = value; }
        }

        /// <summary>
        /// The left margin is subtracted when turning a pixel into a reel position and added back
        /// on the way out.
        /// </summary>
        public int DistLeftFirstScale
        {
            get
            {
                return _distLeftFirstScale;
            }
        }

        public int DistRightLastScale
        {
            get
            {
                return _distRightLastScale;
            }
        }

        public int ScaleBackgroundHeight
        {
            get
            {
                return _scaleBackgroundHeight;
            }
        }

        public int MaculatureBackgroundHeight
        {
            get
            {
                return _maculatureBackgroundHeight;
            }
        }

        public int StatusBackgroundHeight
        {
            get
            {
                return _statusBackgroundHeight;
            }
        }

        public int LaneCheckboxWidth
        {
            get
            {
                return _laneCheckboxWidth;
            }
        }

        public int MinProportionalRectWidth
        {
            get
            {
                return _minProportionalRectWidth;
            }
        }

        public int MinSyncMarkerRectWidth
        {
            get
            {
                return _minSyncMarkerRectWidth;
            }
        }

        public int MinSyncMarkerRectHeight
        {
            get
            {
                return _minSyncMarkerRectHeight;
            }
        }

        public int MinStartposRectWidth
        {
            get
            {
                return _minStartposRectWidth;
            }
        }

        public int SelectedBorderDist
        {
            get
            {
                return _selectedBorderDist;
            }
        }

        public LaneDisplayDirection LaneDirection
        {
            get { return _laneDirection; }
            set { _laneDirection = value; }
        }

        /// <summary>
        /// ReadLanesFromDB overwrites this with the database value unless that value is invalid.
        /// </summary>
        public LateralDirectionType LaneEnumeration
        {
            get { return _laneEnumeration; }
            set { _laneEnumeration = value; }
        }

        public MeasDataToShow TCDataToShow
        {
            get { return _tcDataToShow; }
            set { _tcDataToShow = value; }
        }

        public MeasDataToShow SporadicSISDataToShow
        {
            get { return _sporadicSISDataToShow; }
            set { _sporadicSISDataToShow = value; }
        }

        public MeasDataToShow SporadicICMDataToShow
        {
            get { return _sporadicICMDataToShow; }
            set { _sporadicICMDataToShow = value; }
        }

        public MeasDataToShow SporadicBarcodeDataToShow
        {
            get { return _sporadicBarcodeDataToShow; }
            set { _sporadicBarcodeDataToShow = value; }
        }

        public MeasDataToShow SporadicIncoCheckDataToShow
        {
            get { return _sporadicIncoCheckDataToShow; }
            set { _sporadicIncoCheckDataToShow = value; }
        }

        public MeasDataToShow SporadicRLMDataToShow
        {
            get { return _sporadicRLMDataToShow; }
            set { _sporadicRLMDataToShow = value; }
        }

        /// <summary>
        /// Returns the live list, so a caller that edits it changes the selection directly.
        /// </summary>
        public List<string> SelectedDefectList
        {
            get
            {
                return _selectedDefectList;
            }
            set
            {
                _selectedDefectList = value;
            }
        }

        public List<string> SelectedMacuList
        {
            get
            {
                return _selectedMacuList;
            }
            set
            {
                _selectedMacuList = value;
            }
        }

        public List<string> SelectedSyncMarkerList
        {
            get
            {
                return _selectedSyncMarkerList;
            }
            set
            {
                _selectedSyncMarkerList = value;
            }
        }

        /// <summary>
        /// an offset value ( in meters) at which the startposition line will be placed at when displaying the setup
        /// defects at positions other than the startposition are hidden when the offset is used
        /// </summary>
        public double Offset
        {
            get
            {
                return _offset;
            }
            // Besides storing the value, moves every startposition item to it, so the marker
            // follows the offset without a reload.
            set
            {
                _offset = value;

                // set the value also of the startposition defect
                foreach( DefectItem item in _defectItemList.Values)
                {
                    if( item.ItemDataType == DefectItem.DefectItemDataType.Startposition)
                    {
                        // Start and end are equal, so the startposition item spans zero length at
                        // the offset.
                        item.AbsStart = item.AbsEnd = _offset;
                    }
                }
            }
        }

        /// <summary>
        /// Only read by UpdatePlaceAreaDisplayCoords; assigning it does not rebuild the place areas
        /// by itself.
        /// </summary>
        public List<List<DefectGroupInfo>> NextRewinderDefects
        {
            get
            {
                return _nextRewinderDefects;
            }
            set
            {
                _nextRewinderDefects = value;
            }
        }

        public List<List<DefectGroupInfo>> HandledDefectGroups
        {
            get
            {
                return _handledDefectGroups;
            }
            set
            {
                _handledDefectGroups = value;

                // Marks matching defects as handled; flags set by an earlier assignment are not
                // cleared.
                UpdateDefectGroupsHandled();
            }
        }
        #endregion public properties

        #region public methods

        /// <summary>
        /// Selects all Defects and Macu, that lie inside the selected rectangle called region.
        /// </summary>
        /// <param name="region">rectangle with rollmap coordinates</param>
        /// <returns>true if successful</returns>
        public bool SelectDefectAndMacuByDisplayRect(Rect region)
        {
            // Nothing is cleared first, so hits are appended to the current selection and a key
            // already selected is added a second time.
            try
            {
                //Maculatures are selected first because they are in the background
                foreach( string item in _maculatureItemList.Keys )
                {
                    // Maculature is tested whether or not it is displayed, while defects below
                    // must also be displayed.
                    if( region.IntersectsWith(_maculatureItemList[item].DisplayCoordsRectangle))
                    {
                        // select it, if it is displayed
                        _selectedMacuList.Add(item);
                    }
                }

                // defects are selected second since they are on top of the displayed bitmap
                foreach (string item in _defectItemList.Keys)
                {
                    if (region.IntersectsWith(_defectItemList[item].DisplayCoords))
                    {
                        // select it, if it is displayed
                        if (_defectItemList[item].IsDisplayed)
                        {
                            _selectedDefectList.Add(item);
                        }
                    }
                }


                return true;
            }
            catch
            {
                // Any exception ends the scan with false, leaving whatever was appended so far
                // selected.
                return false;
            }
        }

        /// <summary>
        /// Selects the defect by the defects ID.
        /// </summary>
        /// <param name="id">defect ID of the defect</param>
        /// <returns>true if successful</returns>
        public bool SelectDefectByItemId( string id )
        {
            // Appends without clearing. Only the key equal to id can match; a ccd defect is added
            // only if its lane is loaded, any other module except TEC is added directly, and TEC
            // defects are never selected this way.
            try
            {
                foreach (string item in _defectItemList.Keys)
                {
                    if (item == id)
                    {
                        if (DefectItemList[item].IsDisplayed)
                        {
                            if ( DefectItemList[item].InspectModule == InspectionModules.ccd )
                            {
                                if (LaneItemList.ContainsKey(DefectItemList[item].LaneId))
                                    _selectedDefectList.Add(item);
                            }
                            else if( DefectItemList[item].InspectModule != InspectionModules.TEC )
                            {
                                    _selectedDefectList.Add(item);
                            }
                            
                        }
                    }
                }
                // Returns true even when id matched nothing.
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Selects defects dependent on the given defectLevel.
        /// </summary>
        /// <param name="level">the defect level to select</param>
        /// <returns>true if successful</returns>
        public bool SelectDefectByLevel(int level)
        {
            // Replaces the selection with every displayed ccd defect of exactly this level whose
            // lane is loaded and marked good; defects of other modules are ignored.
            try
            {
                _selectedDefectList.Clear();

                foreach ( string item in _defectItemList.Keys )
                {
                    DefectItem defItem = _defectItemList[item];
                    if ( defItem.InspectModule == InspectionModules.ccd )
                    {
                        if ( defItem.IsDisplayed )
                        {
                            if ( defItem.DefectLevel == level )
                            {
                                if ( LaneItemList.ContainsKey( defItem.LaneId ) )
                                {
                                    // A lane with any status other than good keeps its defects out
                                    // of the selection.
                                    if ( LaneItemList[ defItem.LaneId ].LaneDefData.Status == UseAreaStatusData.LStatus.good )
                                        _selectedDefectList.Add( item );
                                }
                            }
                        }
                    }
                }
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Selects a maculature by its maculature ID.
        /// </summary>
        /// <param name="id">the ID of the maculature</param>
        /// <returns>true if successful</returns>
        public bool SelectMacuByItemId( string id )
        {
            try
            {
                // Clearing first makes this a replacement; an unknown id leaves no maculature
                // selected but still returns true.
                _selectedMacuList.Clear();

                foreach (string item in _maculatureItemList.Keys)
                {
                    if (item == id)
                    {
                        _selectedMacuList.Add(item);
                    }
                }
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Determines whether a maculature is selected.
        /// </summary>
        /// <returns>true if a macu is selected</returns>
        public bool GetMacuSelected()
        {
            try
            {
                return ( _selectedMacuList.Count > 0 );
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Deletes the maculature specified by selectedMacu from the macculature list.
        /// Does not check selected maculature.
        /// </summary>
        public void DeleteSelectedMacu( )
        {
            // Removes each selected key that still exists, then empties the selection; errors are
            // swallowed and nothing reports whether anything was removed.
            try
            {
                foreach ( string item in _selectedMacuList )
                {
                    if( _maculatureItemList.ContainsKey( item ) )
                    {
                        _maculatureItemList.Remove( item );
                    }
                }
                _selectedMacuList.Clear();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Selects the first defect in the roll map.
        /// </summary>
        /// <returns>true if successful</returns>
        public bool SelectFirstDefect()
        {
            try
            {
                // Picks the earliest displayed defect, by AbsStart order, whose status is normal
                // or check; if none qualifies the selection is left empty and true is still
                // returned.
                _selectedDefectList.Clear();

                foreach( string item in _defectItemList.Keys )
                {
                    if( _defectItemList[item].IsDisplayed )
                    {
                        if ( _defectItemList[ item ].DefectStatus == DefectData.DefectStatusType.normal ||
                             _defectItemList[ item ].DefectStatus == DefectData.DefectStatusType.check )
                        {
                            _selectedDefectList.Add( item );
                            break;
                        }
                    }
                }
                
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Selects a maculature or a displayed defect at a certain position in the roll map.
        /// </summary>
        /// <param name="position">position in the rollmap</param>
        /// <returns>true if successful</returns>
        public bool SelectDefectAndMacuByDisplayPos( Point position )
        {
            // Replaces both selections with at most one item in three passes: a maculature under
            // the point wins, then a displayed defect under it, otherwise the displayed defect
            // whose centre is nearest. The result is empty only when the point misses every
            // maculature and no defect is displayed.
            try
            {
                // Starting at int.MaxValue lets the first displayed defect always become the
                // nearest candidate.
                double minDist = int.MaxValue;
                string closestItem = string.Empty;
                
                _selectedDefectList.Clear();
                _selectedMacuList.Clear();

                // if position is inside a maculature, the maculature is selected and no defect is selected
                foreach( string item in _maculatureItemList.Keys )
                {
                    Rect rect;
                    MaculatureItem macu = _maculatureItemList[item];
                    
                    //returns the rectangle regardless if displayed or not
                    rect = macu.DisplayCoordsRectangle;
                    // The point is widened to a 1x1 rectangle so it can be tested with
                    // IntersectsWith.
                    if( rect.IntersectsWith( new Rect( position.X, position.Y, 1, 1)) )
                    {
                        _selectedMacuList.Add(item);
                        // Returns at the first maculature hit, in dictionary order, leaving the
                        // defect selection empty.
                        return true;
                    }
                }

                foreach (string item in _defectItemList.Keys)
                {
                    DefectItem defect = _defectItemList[item] ;

                    if( defect.IsDisplayed )
                    {
                        Rect rect;
                        //returns the rectangle regardless if defect is displayed
                        rect = defect.DisplayCoords;
                        if( rect.IntersectsWith( new Rect( position.X, position.Y, 1, 1)) )
                        {
                            // select it, and finish further search
                            _selectedDefectList.Add(item);
                            return true;
                        }
                    }

                    // otherwise search the closest defect from the position
                    // although not intersecting it may be not to far away
                }

                // Nearest-centre pass. Example: a click at (100, 50) and a 10x10 rectangle at (90,
                // 40) have centre (95, 45), so the distance is sqrt(25 + 25), about 7.07. A
                // strictly smaller distance is needed to replace the current candidate, so ties
                // keep the earlier defect.
                foreach (string item in _defectItemList.Keys)
                {
                    DefectItem defect = _defectItemList[item];
                    if( defect.IsDisplayed )
                    {
                        Rect rect;
                        double xDist;
                        double yDist;
                        double dist;

                        //returns the rectangle regardless if defect is displayed
                        rect = defect.DisplayCoords;

                        xDist = System.Math.Abs(rect.X + rect.Width / 2 - position.X);
                        yDist = System.Math.Abs(rect.Y + rect.Height / 2 - position.Y);

                        dist = System.Math.Sqrt(xDist * xDist + yDist * yDist);

                        if (dist < minDist)
                        {
                            minDist = dist;
                            closestItem = item;
                        }
                    }
                }
                // closestItem stays empty only if no defect is displayed.
                if (closestItem != string.Empty)
                {
                    _selectedDefectList.Add(closestItem);
                }
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Switches from one defect status to another defect or unselects all defects, if the selected defect is the last one.
        /// </summary>
        /// <param name="status">DefectStatus for the selected defect</param>
        /// <returns>true if successful</returns>
        public bool SwitchStatusAndSelectNextDefect( DefectData.DefectStatusType status)
        {
            // Starts true so that a call that writes nothing still reports success.
            bool result = true;
            try
            {
                // The status is only written when exactly one key is selected; with zero or
                // several keys, the method just moves on to the next defect.
                if (GetSelectedDefectCount() == 1)
                {
                    foreach (string item in _selectedDefectList)
                    {
                        if (_defectItemList.ContainsKey(item))
                        {
                            if (_defectItemList[item].IsDisplayed)
                            {
                                // Only real defect items whose module is ccd or whose level is 0
                                // are written; startposition and sporadic measurement items are
                                // skipped.
                                if (_defectItemList[item].ItemDataType == DefectItem.DefectItemDataType.Defect)
                                {
                                    if ( _defectItemList[ item ].InspectModule == InspectionModules.ccd ||
                                         _defectItemList[ item ].DefectLevel == 0 )
                                    {
                                        // The database is written first; the local item changes
                                        // only when that write succeeds.
                                        bool dbStatus = _dataserver.DefectSetStatus(_defectItemList[item].InspectModule, _defectItemList[item].DefectItemId, status, _defectItemList[item].LaneId);
                                        // Evaluate the result only for defects with md-number!!
                                        result &= dbStatus;
                                        // Only check and normal are mirrored into the item; other
                                        // status values reach the database, but the cached
                                        // DefectStatus keeps its old value.
                                        if (dbStatus)
                                        {
                                            // Change the defectstatus in list and THE refresh of the view is done external
                                            if (status == DefectData.DefectStatusType.check)
                                            {
                                                _defectItemList[item].DefectStatus = DefectData.DefectStatusType.check;
                                            }
                                            else if (status == DefectData.DefectStatusType.normal)
                                            {
                                                _defectItemList[item].DefectStatus = DefectData.DefectStatusType.normal;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                // Runs whether or not a write happened or succeeded, so the selection advances
                // whenever a later defect qualifies.
                SelectNextDefect();

                return result;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Selects the next defect after the selected one.
        /// </summary>
        /// <returns>true if successful</returns>
        public bool SelectNextDefect()
        {
            // Moves the selection forward in AbsStart order to the next displayed defect whose
            // status is normal or check; if none lies after it, the selection is left unchanged.
            // With nothing selected it picks the first qualifying defect instead.
            try
            {
                if (_selectedDefectList.Count > 0)
                {
                    if (_defectItemList.Count > 0)
                    {
                        // Stays 0 if no selected key is displayed, so the forward search then
                        // starts at the second defect.
                        int index = 0;

                        foreach (string item in _selectedDefectList)
                        {
                            if (_defectItemList.ContainsKey(item))
                            {
                                if (_defectItemList[item].IsDisplayed)
                                {
                                    // The key is known to exist, so IndexOf cannot return -1 here;
                                    // the index is its position in the sorted order.
                                    index = Array.IndexOf(_defectItemList.Keys.ToArray(), item);
                                    break;
                                }
                            }
                        }
                        // first look to the right 
                        if (index >= 0)
                        {
                            // Example: keys A, B, C, D with B selected, C hidden and D normal give
                            // index 1; the loop skips C at 2 and selects D at 3.
                            for (int i = index + 1; i < _defectItemList.Count; i++)
                            {
                                if (_defectItemList.Values.ElementAt(i).IsDisplayed)
                                {
                                    if (_defectItemList.Values.ElementAt(i).DefectStatus == DefectData.DefectStatusType.normal ||
                                        _defectItemList.Values.ElementAt(i).DefectStatus == DefectData.DefectStatusType.check)
                                    {
                                        _selectedDefectList.Clear();
                                        _selectedDefectList.Add(_defectItemList.Keys.ElementAt(i));
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
                else
                {
                    // Empty selection: same rule as SelectFirstDefect.
                    if (_defectItemList.Count > 0)
                    {
                        _selectedDefectList.Clear();

                        foreach (string item in _defectItemList.Keys)
                        {
                            if( _defectItemList[item].IsDisplayed )
                            {
                                if (_defectItemList[item].DefectStatus == DefectData.DefectStatusType.normal ||
                                    _defectItemList[item].DefectStatus == DefectData.DefectStatusType.check)
                                {
                                    _selectedDefectList.Add( item );
                                    break;
                                }
                            }
                        }
                    }
                }
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Selects the previous defect before the currently selected one.
        /// </summary>
        /// <returns>true if successful</returns>
        public bool SelectPreviousDefect()
        {
            // Mirror of SelectNextDefect walking backwards. When the selected defect is the first
            // one, or no selected key is displayed so the index stays 0, nothing changes.
            try
            {
                if (_selectedDefectList.Count > 0)
                {
                    int index = 0;
                    if (_selectedDefectList.Count > 0)
                    {
                        foreach (string item in _selectedDefectList)
                        {
                            if (_defectItemList.ContainsKey(item))
                            {
                                if (_defectItemList[item].IsDisplayed)
                                {
                                    index = Array.IndexOf(_defectItemList.Keys.ToArray(), item);
                                    break;
                                }
                            }
                        }
                        // Index 0 has no predecessor, so the backward search only starts from
                        // index 1 upward.
                        if (index > 0)
                        {
                            for (int i = index - 1; i >= 0; i--)
                            {
                                if (_defectItemList.Values.ElementAt(i).IsDisplayed)
                                {
                                    if ( _defectItemList.Values.ElementAt(i).DefectStatus == DefectData.DefectStatusType.normal ||
                                         _defectItemList.Values.ElementAt(i).DefectStatus == DefectData.DefectStatusType.check)
                                    {
                                        _selectedDefectList.Clear();
                                        _selectedDefectList.Add(_defectItemList.Keys.ElementAt(i));
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
                else
                {
                    // Empty selection: falls back to the earliest qualifying defect, not the last.
                    if (_defectItemList.Count > 0)
                    {
                        _selectedDefectList.Clear();

                        foreach (string item in _defectItemList.Keys)
                        {
                            if( _defectItemList[item].IsDisplayed )
                            {
                                if (_defectItemList[item].DefectStatus == DefectData.DefectStatusType.normal ||
                                    _defectItemList[item].DefectStatus == DefectData.DefectStatusType.check)
                                {
                                    _selectedDefectList.Add( item );
                                    break;
                                }
                            }
                        }
                    }
                }
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Selects all defect that are inside the visible region.
        /// </summary>
        /// <returns>true if successful</returns>
        public bool SelectAllDefects()
        {
            try
            {
                // Selects every displayed defect whose rectangle touches the area from (0, 0) with
                // the real canvas width and height; the test area ignores the scroll offsets.
                _selectedDefectList.Clear();

                foreach (string item in _defectItemList.Keys)
                {
                    Rect rect;
                    rect = _defectItemList[item].DisplayCoords;
                    if (rect.IntersectsWith(new Rect(0, 0, RealCanvasWidth, RealCanvasHeight)))
                    {
                        if (_defectItemList[item].IsDisplayed)
                        {
                            _selectedDefectList.Add(item);
                        }
                    }
                }
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Deselects all defects and maculatures.
        /// </summary>
        /// <returns>true if successful</returns>
        public bool UnselectAllDefectsAndMacu()
        {
            try
            {
                _selectedDefectList.Clear();
                _selectedMacuList.Clear();
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Deselects all SyncMarkers.
        /// </summary>
        /// <returns>true if successful</returns>
        public bool UnselectAllSyncMarkers()
        {
            try
            {
                _selectedSyncMarkerList.Clear();
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Unselect those defects, that are not displayed because the displayable subset of the defect list has changed.
        /// </summary>
        /// <returns>true if successful</returns>
        public bool UnselectNonDisplayedDefects()
        {
            try
            {
                // Loops over the defect keys rather than the selection, so removing from the
                // selection during the loop is allowed; selected keys with no item at all are left
                // in place.
                foreach (string item in _defectItemList.Keys)
                {
                    if (_selectedDefectList.Contains(item))
                    {
                        if (!_defectItemList[item].IsDisplayed)
                        {
                            _selectedDefectList.Remove(item);
                        }
                    }
                }
                // If every selected defect was hidden, the selection falls back to the first
                // qualifying defect.
                if (_selectedDefectList.Count == 0)
                    SelectFirstDefect();

                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Queries the number of selected defects.
        /// </summary>
        /// <returns>number of selected defects</returns>
        public int GetSelectedDefectCount()
        {
            try
            {
                // Counts keys, including ones whose item is hidden or gone.
                return _selectedDefectList.Count;
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// Queries the number of selelted maculatures.
        /// </summary>
        /// <returns>number of selected maculature</returns>
        public int GetSelectedMacuCount()
        {
            try
            {
                return _selectedMacuList.Count;
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// Queries if all defects in the list are selected.
        /// </summary>
        /// <returns>true if all defects in displayList are selected</returns>
        public bool CheckAllSelected()
        {
            try
            {
                // Compares against every key, hidden items included; with no defects loaded it
                // returns true.
                foreach (string item in _defectItemList.Keys)
                {
                    if( !_selectedDefectList.Contains( item ) )
                        return false;
                }
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Gets the single selected defect.
        /// </summary>
        /// <returns>the first selected and displayed defect, or null if there is none</returns>
        public DefectItem GetSingleSelectedDefect()
        {
            // Returns the first selected key, in selection order, that still exists and is
            // displayed, skipping stale or hidden keys.
            try
            {
                if (GetSelectedDefectCount() > 0)
                {
                    foreach (string item in _selectedDefectList)
                    {
                        if (_defectItemList.ContainsKey(item))
                        {
                            if (_defectItemList[item].IsDisplayed)
                            {
                                return _defectItemList[item];
                            }
                        }
                    }
                }
            } 
            catch
            {
                return null;
            }
            return null;
        }

        /// <summary>
        /// Gets the displayed defect at a certain display position in the rollmap, or the closest displayed one.
        /// </summary>
        /// <param name="position">position in the rollmap</param>
        /// <returns>the defect placed at the position. Or null, if no defect is found</returns>
        public DefectItem GetDefectByDisplayPos(Point position)
        {
            // Same two-pass hit test as SelectDefectAndMacuByDisplayPos, without the maculature
            // pass and without touching the selection; returns null only when no defect is
            // displayed or an exception occurs.
            try
            {
                double minDist = int.MaxValue;
                string closestItem = string.Empty;
                
                foreach (string item in _defectItemList.Keys)
                {
                    DefectItem defect = _defectItemList[item];

                    if (defect.IsDisplayed)
                    {
                        Rect rect;
                        //returns the rectangle regardless if defect is displayed
                        rect = defect.DisplayCoords;
                        if (rect.IntersectsWith(new Rect(position.X, position.Y, 1, 1)))
                        {
                            return defect;
                        }
                    }

                    // otherwise search the closest defect from the position
                    // although not intersecting it may be not to far away
                }

                foreach (string item in _defectItemList.Keys)
                {
                    DefectItem defect = _defectItemList[item];
                    if (defect.IsDisplayed)
                    {
                        Rect rect;
                        double xDist;
                        double yDist;
                        double dist;
                        
                        rect = defect.DisplayCoords;

                        xDist = System.Math.Abs(rect.X + rect.Width / 2 - position.X);
                        yDist = System.Math.Abs(rect.Y + rect.Height / 2 - position.Y);

                        dist = System.Math.Sqrt(xDist * xDist + yDist * yDist);

                        if (dist < minDist)
                        {
                            minDist = dist;
                            closestItem = item;
                        }
                    }
                }
                if (closestItem != string.Empty)
                {
                    if (_defectItemList.ContainsKey(closestItem))
                    {
                        return _defectItemList[closestItem];
                    }
                }
            }
            catch
            {
                return null;
            }
            return null;
        }

        /// <summary>
        /// Gets the single selected maculature.
        /// </summary>
        /// <returns>the first selected maculature, or null if there is none</returns>
        public MaculatureItem GetSingleSelectedMacu()
        {
            try
            {
                // Only the first selected key is looked at; if it no longer exists the result is
                // null even when later keys are valid.
                if( _selectedMacuList.Count > 0)
                {
                    if( _maculatureItemList.ContainsKey( _selectedMacuList[0] ) )
                    {
                        return _maculatureItemList[ _selectedMacuList[ 0 ] ];
                    }
                }
            }
            catch
            {
                return null;
            }
            return null;
        }


        /// <summary>
        /// Return the selected SyncMarkerItem.
        /// </summary>
        public SyncMarkerItem GetSelectedSyncMarker()
        {
            // Walks the selected IDs in order and returns the first marker, in list order, with a
            // matching ID; since markers from one database entry share their ID, only the first of
            // them can be returned.
            try
            {
                if (_selectedSyncMarkerList.Count > 0)
                {
                    foreach (string item in _selectedSyncMarkerList)
                    {
                        foreach (SyncMarkerItem syncMarkerItem in _syncMarkerItemList)
                        {
                            if (syncMarkerItem.ID == item)
                                return syncMarkerItem;
                        }
                    }
                }

                return null;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Returns all visible SyncMarkerItems.
        /// </summary>
        public List<SyncMarkerItem> GetVisibleSyncMarker()
        {

            // Builds a new list on each call, so changing it does not affect the stored markers;
            // null is returned only after an exception.
            List<SyncMarkerItem> visibleSyncMarkerList = new List<SyncMarkerItem>();

            try
            {
                if (_syncMarkerItemList != null) 
                {
                    foreach (SyncMarkerItem syncMarkerItem in _syncMarkerItemList)
                    {
                        if (syncMarkerItem.IsDisplayed)
                            visibleSyncMarkerList.Add(syncMarkerItem);
                    }
                }

                return visibleSyncMarkerList;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Checks if a specified maculature overlaps with any existing one.
        /// </summary>
        /// <param name="startPos">start position of the maculature</param>
        /// <param name="endPos">end position of the maculature</param>
        /// <returns>true if overlap is detected</returns>
        public bool CheckMacuOverlap( double startPos, double endPos )
        {
            try
            {
                foreach( MaculatureItem macu in _maculatureItemList.Values )
                {
                    // Compares the given range with the maculature's display rectangle, so the
                    // start and end must be display coordinates, not reel units. The three cases
                    // cover containment in either direction and overlap at either edge.
                    if( startPos <= macu.DisplayCoordsRectangle.Left )
                    {
                        if( endPos >= macu.DisplayCoordsRectangle.Right )
                        {
                            return true;
                        }
                    }

                    if( startPos <= macu.DisplayCoordsRectangle.Left )
                    {
                        if( endPos >= macu.DisplayCoordsRectangle.Left )
                        {
                            if( endPos <= macu.DisplayCoordsRectangle.Right )
                            {
                                return true;
                            }
                        }
                    }

                    if( startPos >= macu.DisplayCoordsRectangle.Left )
                    {
                        if( startPos <= macu.DisplayCoordsRectangle.Right )
                        {
                            if( endPos >= macu.DisplayCoordsRectangle.Left )
                            {
                                return true;
                            }
                        }
                    }
                }
                // No maculature matched. Example: against a rectangle from 100 to 200, the range
                // 150 to 250 is caught by the third test because 150 lies inside and 250 is past
                // the left edge, while 50 to 90 fails all three; with no maculature loaded the
                // answer is always false.
                return false;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Checks if a specified position is inside the reel or not.
        /// </summary>
        /// <param name="displayPosX">x-position of rollmap</param>
        /// <returns>true if position is inside reel</returns>
        public bool CheckIfPosIsInsideReel(double displayPosX)
        {
            try
            {
                // Removes the left margin and scales to reel units: at x = 120 with ImageScaleX 5,
                // (120 - 20) * 5 = 500.
                double metricPosX = ( displayPosX - DistLeftFirstScale ) * ImageScaleX;

                if(metricPosX >= 0)
                {
                    // Compared with the raw reel length from the database, not the rounded
                    // ReelLength; both ends are inclusive, so the pixel at the margin edge maps to
                    // 0 and counts as inside.
                    if ( metricPosX <= _dataserver.GetReelLength() )
                    {
                        return true;
                    }
                }
                return false;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Queries the reel data from the database and determines all relevant data.
        /// </summary>
        public void ReadProtocolData()
        {
            // Reloads all collections from the data source in one pass. Lanes are read before
            // defects because ccd defects are requested lane by lane; the defect and status
            // readers each remove only their own kinds before adding, so the collections end up
            // holding both.
            ReadFormatInfo();
            ReadLanesFromDB();
            ReadDefectsFromDB();
            ReadSporadicDefectsFromDB();
            ReadMaculatureFromDB();
            ReadReelLengthStatusFromDB();
            ReadStatusFromDB();
            ReadSporadicStatusFromDB();
            ReadMaskSensitivityFromDB();
            ReadSyncMarkersFromDB();
        }

        /// <summary>
        /// Updates the display rectangle for each lane.
        /// </summary>
        public void UpdateLanesDisplayCoords()
        {
            if (_laneItemList != null)
            {
                // Refreshes each lane in place; no lane is added or removed.
                foreach (LaneItem item in _laneItemList.Values)
                {
                    item.UpdateDisplayCoords();
                }
            }
        }

        /// <summary>
        /// Updates the display rectangle for each maculature.
        /// </summary>
        public void UpdateMaculatureDisplayCoords()
        {
            if (_maculatureItemList != null)
            {
                foreach (MaculatureItem item in _maculatureItemList.Values)
                {
                    item.UpdateDisplayCoords();
                }
            }
        }

        /// <summary>
        /// Updates the display rectangle for each defect.
        /// </summary>
        public void UpdateDefectsDisplayCoords()
        {
            if ( _defectItemList != null )
            {
                // Every defect is refreshed, hidden ones included, since IsDisplayed is not
                // checked here.
                foreach ( DefectItem item in _defectItemList.Values )
                {
                    item.UpdateDisplayCoords();
                }
            }
        }

        /// <summary>
        /// Updates the display rectangle for each place area.
        /// </summary>
        public void UpdatePlaceAreaDisplayCoords()
        {
            if( _placeAreaItemList != null )
            {
                // Place areas are rebuilt from scratch only when rewinder groups are set; while
                // NextRewinderDefects is null, the old place areas stay as they are.
                if (_nextRewinderDefects != null)
                {
                    _placeAreaItemList.Clear();
                    for (int i = 0; i < _nextRewinderDefects.Count; i++)
                    {
                        List<DefectGroupInfo> defectList = _nextRewinderDefects[i];
                        PlaceAreaItem placeAreaItem = new PlaceAreaItem(this, defectList);
                        placeAreaItem.UpdateDisplayCoords();
                        // Keys are 1-based positions, so three groups become "1", "2" and "3".
                        _placeAreaItemList.Add((i + 1).ToString(), placeAreaItem); 

                    }
                }
            }
        }

        /// <summary>
        /// Updates the rectangles for the inspection status.
        /// </summary>
        public void UpdateStatusDisplayCoords()
        {
            if ( _reelLengthStatusItem != null )
            {
                // The reel-length item spans 0 to the database reel length cut to an int, so
                // 1234.7 becomes 1234.
                _reelLengthStatusItem.UpdateDisplayCoords( 0, ( int )_dataserver.GetReelLength() );
            }

            // Each status row refreshes itself; the reel-length item above is handled on its own
            // because it is not in this list.
            if( _statusItemList != null)
            {
                foreach (StatusItem item in _statusItemList)
                {
                    item.UpdateDisplayCoords();
                }
            }
        }

        /// <summary>
        /// Updates the display rectangles from the mask sensitivity values.
        /// </summary>
        public void UpdateMaskSensitivityDisplayCoords()
        {
            if (_maskSensitivityItemList != null)
            {
                foreach (MaskSensitivityItem item in _maskSensitivityItemList)
                {
                    item.UpdateDisplayCoords();
                }
            }
        }

        /// <summary>
        /// Updates the displayRect of the SyncMarkerItems.
        /// </summary>
        public void UpdateSyncMarkersDisplayCoords()
        {
            if ( _syncMarkerItemList != null )
            {
                foreach ( SyncMarkerItem item in _syncMarkerItemList )
                {
                    item.UpdateDisplayCoords();
                }
            }
        }

        /// <summary>
        /// Updates the display rect of the rewinderLine items.
        /// </summary>
        public void UpdateRewinderLineCoords()
        {
            if ( _rewinderLineList != null )
            {
                // Rebuilt from the current positions each time, so a new CurrentSyncPos or
                // CurrentShiftedStopPos appears only after this runs; the shifted-stop line is
                // always first.
                _rewinderLineList.Clear();
                _rewinderLineList.Add( new RewinderLineItem( this, CurrentShiftedStopPos, RewinderLineType.ShiftedStop ) );
                _rewinderLineList.Add( new RewinderLineItem( this, CurrentSyncPos, RewinderLineType.Synchronisation ) );
                foreach ( RewinderLineItem item in _rewinderLineList )
                {
                    item.UpdateDisplayCoords();
                }
            }
        }

        /// <summary>
        /// Compares every handled group entry against every defect; matching defects get IsHandled
        /// set, and nothing is ever reset to false.
        /// </summary>
        public void UpdateDefectGroupsHandled()
        {
            if ( _handledDefectGroups != null )
            {
                if( _defectItemList != null )
                {
                    foreach( List<DefectGroupInfo> defectGroup in _handledDefectGroups )
                    {
                        foreach( DefectGroupInfo defectGroupInfo in defectGroup )
                        {
                            foreach (DefectItem item in _defectItemList.Values)
                            {
                                if( item.DefectItemId == defectGroupInfo.GroupId)
                                {
                                    item.IsHandled = true;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Zooms in or out where the zoom factor is determined by the incoming parameter factor.
        /// </summary>
        /// <param name="factor">resulting zoom factor. 1 implies no zoom.
        /// 0.9 means scale to 90%.
        /// 1.1 means scale to 110%</param>
        public void Zoom( double factor )
        {
            // Remembered so the code below can tell whether clamping left an edge where it was.
            // Nothing changes when the divider is 0 or the new width is not larger than one
            // divider step; the old span is truncated to a whole number before it is multiplied by
            // the factor.
            double oldOriginStartXSync = _zoomXStartPos;
            double oldOriginEndXSync = _zoomXEndPos;

            // get Divider
            double unitDivider = UnitDividers.GetFormatBaseUnitDivider();
            // verify that no meter format is used
            if (unitDivider != 0)
            {
                // calculate previous width * factor
                double width = (( long )(_zoomXEndPos - _zoomXStartPos) * factor);

                // get the minViewable width
                double MinViewablePositionDifference = 1.0 * unitDivider;

                // check if we are above the size of 1x1mm
                // 1x1mm is the smallest positive nonempty area that can be displayed
                if (width > MinViewablePositionDifference)
                {
                    // first version is based on the origin, so that the scaling happens based on it
                    // requires a placement of the startposition line at the point 0
                    if (OperationMode == OperationMode.normal)
                    {
                        // get center from the old pos
                        double center = (_zoomXStartPos + _zoomXEndPos) / 2;

                        // scale around the center position
                        _zoomXStartPos = ( int )( center - ( width / 2 ) );
                        // Example in normal mode with divider 1 and window 0 to 1000: factor 0.9
                        // gives width 900 around centre 500, so 50 to 950; factor 1.1 gives width
                        // 1100, so -50 to 1050 before clamping.
                        _zoomXEndPos = ( int )( center + ( width / 2 ) );

                        // at the end both values must be positive
                        if (_zoomXStartPos < 0)
                        {
                            _zoomXStartPos = 0;
                        }
                        // the end must also be smaller than the reel length
                        if (_zoomXEndPos > _reelLength)
                        {
                            // With a reel of 1000 the factor 1.1 example ends at 0 to 1000, both
                            // edges unchanged from before.
                            _zoomXEndPos = _reelLength;
                        }

                        // unchanged values at the end means the borders were reached
                        // however for scrollbar purposes only one connector is allowed to be at the position
                        // if scaling down search for the connector with a nearer position to the point
                        // if scaling up also search for the connector with position at the specified border
                        // into the opposite direction

                        // startpos
                        if (_zoomXStartPos == oldOriginStartXSync)
                        {
                            // zoom in, seek for a connector to the right and place StartPos there
                            if (factor > 1)
                            {
                                // In the factor 1.1 example the start stays at 0 here because 0 -
                                // 1 is negative.
                                if (_zoomXStartPos - 1.0 >= 0)
                                {
                                    _zoomXStartPos -= 1.0 * unitDivider;
                                }
                            }
                            // zoom out, seek for a connector to the left and place StartPos there
                            else
                            {
                                if (_zoomXStartPos + 1.0 >= 0)
                                {
                                    _zoomXStartPos += 1.0 * unitDivider;
                                }
                            }
                        }
                        // endPos
                        if (_zoomXEndPos == oldOriginEndXSync)
                        {
                            // zoom in, seek for a connector to the left and place EndPos there
                            if (factor > 1)
                            {
                                // In the same example the end stays at 1000 because 1001 exceeds
                                // the reel length.
                                if (_zoomXEndPos + 1.0 <= _reelLength)
                                {
                                    _zoomXEndPos += 1.0 * unitDivider;
                                }
                            }
                            // zoom out, seek for a connector to the right and place EndPos there
                            else
                            {
                                if (_zoomXStartPos - 1.0 <= _reelLength)
                                {
                                    _zoomXEndPos -= 1.0 * unitDivider;
                                }
                            }
                        }
                    }
                    // second version is based on the sync. pos. It is used in the operation mode
                    else 
                    {
                        // The sync position sits three quarters into the window: width 4000 around
                        // sync 10000 gives 7000 to 11000; the window is not clamped to the reel
                        // here.
                        _zoomXStartPos = _currentSyncPos - width * 0.75;
                        _zoomXEndPos = _zoomXStartPos + width;
                    }
                }
            }
        }

        /// <summary>
        /// Scrolls the displayed defect to the center.
        /// </summary>
        public void ScrollDefectToCenter()
        {
            // this function is not accurate. It calculates only the center of the defect and not of the whole area

            // first of all check if the defect is selected
            // only one defect can be selected and it is the displayed one 
            if (GetSelectedDefectCount() == 1)
            {
                // Works only with exactly one selected key. The centre comes from the
                // module-specific start and end, so modules other than ccd, SIS and ICM, or
                // missing data, leave both at 0 and the window moves to the reel start.
                DefectItem definition = GetSingleSelectedDefect();
                if (definition != null)
                {
                    // get window size
                    double windowSize = _zoomXEndPos - _zoomXStartPos;

                    // get center of the defect
                    // points to the center of the defect. However as already mentioned, it is just the center of the defect rect
                    // and not of the whole rect area
                    double posStart = 0;
                    double posEnd = 0;

                    switch( definition.InspectModule )
                    {
                        case InspectionModules.ccd:
                            if( definition.DefectGroupData != null )
                            {
                                posStart = definition.DefectGroupData.AbsStart;
                                posEnd = definition.DefectGroupData.AbsEnd;
                            }
                            break;
                        case InspectionModules.SIS:
                            if( definition.SisMeasureData != null )
                            {
                                posStart = definition.SisMeasureData.AbsStartPosition;
                                posEnd = definition.SisMeasureData.AbsEndPosition;
                            }
                            break;
                        case InspectionModules.ICM:
                            if( definition.IcmMeasureData != null )
                            {
                                posStart = definition.IcmMeasureData.AbsStartPosition;
                                posEnd = definition.IcmMeasureData.AbsEndPosition;
                            }
                            break;
                    }
                    double center = ( posStart + posEnd ) / 2;

                    // check if centering the defect will lead the window to be smaller than the reel
                    if ( center - ( windowSize / 2 ) < 0 )
                    {
                        // Centering would start before 0, so the window is pinned to 0. Its width
                        // is the old span, so 0 plus that width exceeds the old end exactly when
                        // the old start was negative; then the end goes to the reel length,
                        // otherwise it becomes the old width. Example: window 300 to 1300 and
                        // centre 200 give 0 to 1000.
                        ZoomXStartPos = 0;
                        if ( _zoomXStartPos + ( int )windowSize > _zoomXEndPos )
                        {
                            // showing the start of the reel, so that the defect is displayed with its closest reel pos
                            _zoomXEndPos = _reelLength;
                        }
                        else
                        {
                            // keep the range as it is
                            _zoomXEndPos = windowSize;
                        }
                    }
                    else
                    {
                        // keep the range as it is
                        _zoomXStartPos = ( int )( center - ( windowSize / 2 ) );
                        // Example: width 1000 and a defect from 2000 to 2100 give centre 2050, so
                        // the window becomes 1550 to 2550; the end is derived from the truncated
                        // start so the width is kept.
                        _zoomXEndPos = _zoomXStartPos + ( int )windowSize;
                    }
                }
            }
        }

        /// <summary>
        /// Scrolls the displayed y-area to the lane below.
        /// </summary>
        public void ScrollToLowerLane()
        {
            // Finds the lanes whose start and end equal the current Y window exactly and shifts
            // both edges one lane towards index 0, that is towards smaller Start_LeftUpperOrigin.
            // Index 0 doubles as not found, so the window only moves when both matched lanes have
            // index 1 or more; a window starting at the first lane, or not on lane borders, stays
            // put.
            if (_laneItemList != null)
            {
                // get old lanes
                int topind = 0;
                int botind = 0;

                for (int i = 0; i < LaneItemList.Count; i++)
                {
                    var lane = _laneItemList.Values.ElementAt(i);

                    // Check If Rect Equals same rect
                    if ((lane.LaneDefData).Start_LeftUpperOrigin == _zoomYStartPos)
                        topind = i;
                    if ((lane.LaneDefData).End_LeftUpperOrigin == _zoomYEndPos)
                        botind = i;
                }

                if (topind != 0 && botind != 0)
                {
                    if ((topind - 1 >= 0) && (botind - 1 >= 0))
                    {
                        _zoomYStartPos = (_laneItemList.Values.ElementAt(topind - 1).LaneDefData).Start_LeftUpperOrigin;
                        _zoomYEndPos = (_laneItemList.Values.ElementAt(botind - 1).LaneDefData).End_LeftUpperOrigin;
                    }
                }
            }
        }

        /// <summary>
        /// Scrolls the displayed y-area to the lane above.
        /// </summary>
        public void ScrollToUpperLane()
        {
            // Same match as ScrollToLowerLane but with -1 as not found, shifting both edges one
            // lane towards larger indices; nothing happens when either edge is already on the last
            // lane.
            if (_laneItemList != null)
            {
                // get old lanes
                int topind = -1;
                int botind = -1;

                for (int i = 0; i < LaneItemList.Count; i++)
                {
                    var lane = _laneItemList.Values.ElementAt(i);

                    // Check If Rect Equals same rect
                    if ((lane.LaneDefData).Start_LeftUpperOrigin == _zoomYStartPos)
                        topind = i;
                    if ((lane.LaneDefData).End_LeftUpperOrigin == _zoomYEndPos)
                        botind = i;
                }

                if (topind >= 0 && botind >= 0)
                {
                    if (((topind + 1) < _laneItemList.Count) && ((botind + 1) < _laneItemList.Count))
                    {
                        _zoomYStartPos = (_laneItemList.Values.ElementAt(topind + 1).LaneDefData).Start_LeftUpperOrigin;
                        _zoomYEndPos = (_laneItemList.Values.ElementAt(botind + 1).LaneDefData).End_LeftUpperOrigin;
                    }
                }
            }
        }

        /// <summary>
        /// Sets the display area to the whole reel.
        /// </summary>
        public void ZoomAll()
        {
            // set the horizontal positions
            if ( OperationMode == OperationMode.normal )
            {
                // Normal mode shows the whole reel from 0, with the end cut to an int. Otherwise
                // the end is the reel length and the start lies four thirds of the end-to-sync
                // distance before the sync position: sync 900 and reel 1200 give 500 to 1200.
                _zoomXStartPos = 0;
                _zoomXEndPos = ( int )_reelLength;
            }
            else
            {
                // precalculate end pos
                _zoomXEndPos = ( int )_reelLength;
                // calc the start pos depend on factor
                _zoomXStartPos = _currentSyncPos - ( _zoomXEndPos - _currentSyncPos ) / 3.0 * 4.0;
            }

            // set the vertical positions
            _zoomYStartPos = 0;
            // Y always spans the full web width from 0.
            _zoomYEndPos = FormatWidth;
        }

        /// <summary>
        /// Calculates the position in metrics corresponding to given point.
        /// This function is based on the coordinate translate rollmap -> metric.
        /// </summary>
        /// <param name="point">point in pixel coordinates</param>
        /// <returns>the coordinates in metric format</returns>
        public Point TranslateRollmapImagePosToMetric(Point point)
        {
            // Example with scales 5 and 2: pixel (120, 40) becomes (500, 80); only X carries the
            // left margin.
            Point result = new Point();

            result.X = (point.X - DistLeftFirstScale) * _imageScaleX;
            result.Y = point.Y * _imageScaleY;

            return result;
        }

        /// <summary>
        /// Calculates the position in pixel corresponding to given point in metrics.
        /// This function is based on the coordinate translate rollmap -> metric.
        /// </summary>
        /// <param name="point">point in metric (format) coordinates.</param>
        /// <returns>the coordinates in pixel format</returns>
        public Point TranslateRollmapMetricToImagePos(Point point)
        {
            // CalcImageScale must have run first, since before that both scales are 0 and the
            // divisions give infinity or NaN. Example with scales 5 and 2: (500, 80) becomes (120,
            // 40).
            Point result = new Point();

            // This adds the left margin, which TranslateRollmapImagePosToMetric removes. The two
            // translations are therefore inverses of each other.
            result.X = point.X / _imageScaleX + DistLeftFirstScale;
            result.Y = point.Y / _imageScaleY;

            return result;
        }

        /// <summary>
        /// Load the bitmap dependent on the reference ID and lefthand orientation.
        /// </summary>
        /// <param name="refImgId">the reference image ID</param>
        /// <param name="turnSide">false or true</param>
        /// <returns>bitmap</returns>
        public BitmapSource GetReferenceBitmap( string refImgId, bool turnSide )
        {
            // Passes straight through to the data source, which must be set.
            BitmapSource result = _dataserver.GetReferenceBitmap( refImgId, turnSide );

            return result;
        }

        /// <summary>
        /// Sets the visibility of the syncMarkers to a specific state (isVisible).
        /// </summary>
        public void SetSyncMarkerVisibility(bool isVisible)
        {
            // Applies the same state to every marker, which also resets what
            // ShowSyncMarkerByPrevious and ShowSyncMarkerByNext treat as the current one.
            if (_syncMarkerItemList != null)
            {
                foreach (SyncMarkerItem item in _syncMarkerItemList)
                {
                    item.IsDisplayed = isVisible;
                }
            }
        }

        /// <summary>
        /// Sets the visibility to one syncMarker which has the specified ID.
        /// Every other syncMarker is set to not visible.
        /// </summary>
        public void ShowSyncMarkerById(string id)
        {
            if (_syncMarkerItemList != null)
            {
                foreach (SyncMarkerItem item in _syncMarkerItemList)
                {
                    // Markers from one database entry share an ID, so more than one marker can end
                    // up visible.
                    item.IsDisplayed = (item.ID == id);
                }
            }
        }

        /// <summary>
        /// Gets the previous SyncMarker starting at the current SyncMarker and sets it visible.
        /// </summary>
        public void ShowSyncMarkerByPrevious()
        {
            // The current marker is the first displayed one in list order; if none is displayed
            // the index stays 0 and nothing moves. Otherwise only the marker just before it stays
            // visible.
            if (_syncMarkerItemList != null)
            {
                int currentItemIndex = 0;

                for (int i = 0; i < _syncMarkerItemList.Count; i++)
                {
                    if (_syncMarkerItemList[i].IsDisplayed)
                    {
                        currentItemIndex = i;
                        break;
                    }
                }

                if (currentItemIndex - 1 >= 0)
                {
                    // deactivate all other syncMarkers
                    for (int i = 0; i < _syncMarkerItemList.Count; i++)
                    {
                        _syncMarkerItemList[i].IsDisplayed = (i == (currentItemIndex - 1)) ? true : false;
                    }
                }
            }
        }

        /// <summary>
        /// Gets the next SyncMarker starting at the current SyncMarker and sets it visible.
        /// </summary>
        public void ShowSyncMarkerByNext()
        {
            // If no marker is displayed the index stays 0, so the marker at index 1 becomes the
            // only visible one; at the last marker nothing changes.
            if (_syncMarkerItemList != null)
            {
                int currentItemIndex = 0;

                for (int i = 0; i < _syncMarkerItemList.Count; i++)
                {
                    if (_syncMarkerItemList[i].IsDisplayed)
                    {
                        currentItemIndex = i;
                        break;
                    }
                }

                if (currentItemIndex + 1 < _syncMarkerItemList.Count)
                {
                    // deactivate all other syncMarkers
                    for (int i = 0; i < _syncMarkerItemList.Count; i++)
                    {
                        _syncMarkerItemList[i].IsDisplayed = (i == (currentItemIndex + 1)) ? true : false;
                    }
                }
            }
        }

        #endregion public methods

        #region private methods

        /// <summary>
        /// Reads the format that is placed in the database.
        /// </summary>
        private void ReadFormatInfo()
        {
            // With a source, sets unit, format size, rounded reel length and the initial zoom
            // window; without one, clears the format values and leaves the zoom window as it was.
            if( _dataserver != null)
            {
                _lengthUnit = _dataserver.GetFormatInfo().LengthUnit;
                _formatWidth = _dataserver.GetFormatInfo().Width;
                _formatLength = _dataserver.GetFormatInfo().Length;

                double divider = UnitDividers.GetFormatBaseUnitDivider();
                // Rounds the reel length down to a whole divider step and adds one step: length
                // 1234.7 with divider 100 gives 1234 / 100 = 12, so 1200 + 100 = 1300, and a
                // length of exactly 1200 also becomes 1300. The divider must be at least 1, since
                // a smaller one truncates to 0 and the integer division throws.
                _reelLength = _zoomXEndPos = (( int )_dataserver.GetReelLength() / ( int )( 1f * divider ) ) * ( 1f * divider ) + ( 1f * divider );

                if( OperationMode == OperationMode.normal )
                {
                    _zoomXStartPos = 0;
                    _zoomXEndPos = _reelLength;
                }
                else
                {
                    // for each our shown of the roll map, 3 hours are displayed on the left and 1 hour on the right
                    double EviewSize = divider * 60 * 60 * 4;

                    // The window is EviewSize wide and starts three EviewSize before 0: with
                    // divider 1 that is -43200 to -28800.
                    _zoomXStartPos = -( EviewSize * 3 );
                    _zoomXEndPos = _zoomXStartPos + EviewSize;
                }

                _zoomYStartPos = 0;
                _zoomYEndPos = FormatWidth;
            }
            else
            {
                _reelLength = 0;
                _lengthUnit = "";
                _formatWidth = 0;
                _formatLength = 0;
            }
        }

        /// <summary>
        /// Calculates the scaling factors on the x and y axis separately to arrange the correct scale size of the roll map.
        /// </summary>
        public void CalcImageScale()
        {
            // Normal mode spreads the whole reel over the drawable width; other modes spread only
            // the zoom window. Example: a reel of 1300 over 1000 pixels gives 1.3 units per pixel,
            // and a Y window of 500 over 500 pixels gives 1.
            if (_canvasWidth > 0)
            {
                if (_canvasHeight > 0)
                {
                    if( this.OperationMode == OperationMode.normal )
                    {
                        _imageScaleX = (_reelLength) / RealCanvasWidth;
                    }
                    else
                    {
                        _imageScaleX = ( _zoomXEndPos - _zoomXStartPos ) / RealCanvasWidth;
                    }
                    _imageScaleY = (_zoomYEndPos - _zoomYStartPos) / RealCanvasHeight;
                }
            }
            // If either scale falls below 1 both are reset to 1, so X 1.3 with Y 0.8 becomes 1 and
            // 1; this also turns the initial zeros into 1 while the canvas size is still 0.
            if (_imageScaleX < 1 || _imageScaleY < 1)
            {
                _imageScaleX = 1;
                _imageScaleY = 1;
            }
        }

        /// <summary>
        /// Refreshes the size of the roll map, checks for a minimum zoom size.
        /// </summary>
        public void CalcCanvasSize()
        {
            // CalcImageScale reads the canvas size set here, so this comes first when both are
            // refreshed. Nothing changes until the viewport is non-zero, the reel length positive
            // and the zoom window non-empty.
            if (_rollmapWidth != 0)
            {
                if (_rollmapHeight != 0)
                {
                    if (_reelLength > 0 && _zoomXEndPos > _zoomXStartPos)
                    {
                        // Reel units per viewport pixel; in normal mode the canvas is as wide as
                        // the whole reel at that density. Example: window 0 to 650 over a
                        // 1040-pixel viewport gives 650 / 1000 = 0.65, so a 1300 reel needs 2000 +
                        // 40 = 2040 pixels.
                        double factor = (double)(_zoomXEndPos - _zoomXStartPos) / (double)(_rollmapWidth - (DistLeftFirstScale + DistRightLastScale));
                        if( _operationMode == OperationMode.normal )
                        {
                            _canvasWidth = (int)(_reelLength / factor) + DistLeftFirstScale + DistRightLastScale;
                        }
                        else
                        {
                            // Outside normal mode the canvas is exactly the viewport width.
                            _canvasWidth = _rollmapWidth;
                        }
                        _canvasHeight = _rollmapHeight;
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds the lane collection from the database. If the database returns no lanes the old
        /// lanes are kept, and if it reports an invalid enumeration the previous LaneEnumeration is
        /// used for numbering.
        /// </summary>
        private void ReadLanesFromDB()
        {
            Dictionary<string, LaneDefData> lanes = _dataserver.GetLanes();

            LateralDirectionType laneEnum = _dataserver.GetLaneDataEnumeration();

            if(laneEnum != LateralDirectionType.invalid )
            {
                LaneEnumeration = laneEnum;
            }

            if( lanes != null)
            {
                _laneItemList.Clear();

                int laneIndex = 0;

                for (int i = 0; i < lanes.Count; i++)
                {
                    string key = lanes.Keys.ElementAt(i);
                    
                    var lane = lanes[key];

                    // Lane numbers follow LaneEnumeration: with four lanes, leftUpper gives 1, 2,
                    // 3, 4 in database order, any other value gives 4, 3, 2, 1.
                    if( LaneEnumeration == LateralDirectionType.leftUpper )
                    {
                        laneIndex = (i + 1);
                    }
                    else
                    {
                        // count index reversed
                        laneIndex = lanes.Count - (i);
                    }

                    LaneItem item = new LaneItem(this, key, laneIndex, lane);
                    // Keyed by the item's LaneId, which ReadDefectsFromDB later passes to
                    // GetDefectsByLane.
                    _laneItemList.Add( item.LaneId, item );
                }

                // sort the list according to the yStart
                var sorted = from pair in _laneItemList
                             orderby pair.Value.LaneDefData.Start_LeftUpperOrigin
                             ascending select pair;

                // The field now refers to a new dictionary, so a caller still holding the one
                // returned earlier by LaneItemList sees the old contents.
                _laneItemList = sorted.ToDictionary(x => x.Key, x => x.Value);
            }
        }

        /// <summary>
        /// Reads the defect list from the database.
        /// </summary>
        public void ReadDefectsFromDB()
        {
            // Replaces the ccd defect items and the startposition item while keeping sporadic
            // measurement items; if no lane collection exists the removal and reload are skipped,
            // but the offset item and the re-sort still happen.
            if( _laneItemList != null)
            {
                // remove ccd defects
                // also the startposition item is removed
                List<string> removeList = new List<string>();

                // Keys are collected first and removed afterwards, so the dictionary is not
                // changed while being enumerated.
                foreach (string key in _defectItemList.Keys)
                {
                    var defectItems = _defectItemList[key];
                    if ( defectItems.ItemDataType == DefectItem.DefectItemDataType.Startposition ||
                         ( defectItems.ItemDataType == DefectItem.DefectItemDataType.Defect &&
                           defectItems.InspectModule == InspectionModules.ccd ) )
                    {
                        removeList.Add(key);
                    }
                }

                foreach( string item in removeList )
                {
                    _defectItemList.Remove( item );
                }

                // read ccd defects
                foreach (string key in _laneItemList.Keys)
                {
                    var laneItem = _laneItemList[key];

                    // get defects from the database
                    Dictionary<string, DefectGroupDataByUseArea> groupDefects = _dataserver.GetDefectsByLane(laneItem.LaneId);

                    // A lane for which the database returns no groups contributes no defects.
                    if (groupDefects != null)
                    {
                        Dictionary<string, InspectionDefClass> defClasses = null;
                        
                        // The class definitions are fetched once per lane; when none exist every
                        // group of that lane is left out.
                        if( _dataserver.GetInspectionClassesDef() != null)
                        {
                            defClasses = _dataserver.GetInspectionClassesDef().AllDefClasses;
                        }

                        foreach (string groupDefect in groupDefects.Keys)
                        {
                            var groupItem = groupDefects[groupDefect];

                            double maxMag = 0;
                            DefectData maxDefect = null;
                            foreach (DefectData defect in groupItem.DefectsList)
                            {
                                // The first defect in a group is always taken. After that, a
                                // defect replaces it only if it has image and class info and a
                                // strictly larger magnitude. If the first defect lacks ClassInfo,
                                // maxMag stays 0.
                                if ( maxDefect == null || defect.ImageInfo != null && defect.ClassInfo != null && defect.ClassInfo.Magnitude > maxMag )
                                {
                                    maxDefect = defect;
                                    maxMag = defect.ClassInfo != null ? defect.ClassInfo.Magnitude : 0;
                                }
                            }

                            if (groupItem != null)
                            {
                                if (maxDefect != null)
                                {
                                    if (maxDefect.ClassInfo != null)
                                    {
                                        // defClasses stays null when GetInspectionClassesDef
                                        // returns null. The group is then skipped.
                                        if (defClasses != null && defClasses.ContainsKey(maxDefect.ClassInfo.ClassName))
                                        {
                                            bool aboveMinWebWidth;
                                            // Both flags are true exactly when the group's winder
                                            // status is confirmed.
                                            if( groupItem.WinderStatus == DefectGroupDataByUseArea.TStatus.confirmed )
                                            {
                                                aboveMinWebWidth = true;
                                            }
                                            else
                                            {
                                                aboveMinWebWidth = false;
                                            }

                                            bool aboveMagLevel;
                                            if( groupItem.WinderStatus == DefectGroupDataByUseArea.TStatus.confirmed )
                                            {
                                                aboveMagLevel = true;
                                            }
                                            else
                                            {
                                                aboveMagLevel = false;
                                            }

                                            DefectItem item = new DefectItem( this, groupDefect, groupItem, laneItem.LaneDefData, defClasses[ maxDefect.ClassInfo.ClassName ], maxDefect.ClassInfo.LevelClass, key, groupItem.Status, aboveMinWebWidth, aboveMagLevel );

                                            // Example: lane key "L2" and group key "17" give
                                            // "L2/17"; when a key already exists the first item is
                                            // kept.
                                            string defectId = key + "/" + groupDefect;
                                            if (!_defectItemList.ContainsKey(defectId))
                                            {
                                                _defectItemList.Add(defectId, item);
                                            }

                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            if (OperationMode == OperationMode.offset)
            {
                // The startposition item is built from the current offset under key "0"; the
                // Offset setter keeps it in line afterwards.
                DefectItem offsetItem = new DefectItem( this, _offset);
                _defectItemList.Add( "0", offsetItem);
            }

            // sort the list according to the absoluteStart
            var sorted = from pair in _defectItemList
                         orderby pair.Value.AbsStart
                         ascending
                         select pair;

            // LINQ orderby is stable, so items with equal AbsStart keep their previous relative
            // order.
            _defectItemList = sorted.ToDictionary(x => x.Key, x => x.Value);
        }

        /// <summary>
        /// Reads the sporadic defect list from the database.
        /// </summary>
        public void ReadSporadicDefectsFromDB()
        {
            // Replaces all sporadic measurement items while keeping ccd defects and the
            // startposition item. Each measure becomes an error item when IsError is true,
            // otherwise an item of its module's specification type. Keys are the raw measure keys,
            // so when two modules use the same key the first one read wins, in the order SIS, ICM,
            // barcode, spectral, RLM.
            List<string> removeList = new List<string>();

            // Remove all data from defectList except ccd defects and startposition
            foreach (string key in _defectItemList.Keys)
            {
                var defectItem = _defectItemList[key];
                if ( defectItem.InspectModule == InspectionModules.TEC ||
                     defectItem.InspectModule == InspectionModules.SIS ||
                     defectItem.InspectModule == InspectionModules.ICM ||
                     defectItem.InspectModule == InspectionModules.barcode ||
                     defectItem.InspectModule == InspectionModules.RLM )
                {
                    removeList.Add(key);
                }
            }

            foreach (string item in removeList)
            {
                _defectItemList.Remove(item);
            }

            // read sporadic defects
            SampleInspectionData sporadic = _dataserver.GetSampleInspectionInfo();
            // Without sample inspection data only the removal and the re-sort take place.
            if ( sporadic != null )
            {
                SisModuleData sis = sporadic.GetSisModuleData();
                if( sis != null )
                {
                    Dictionary<string, SisMeasureData> sisMeasures = sis.GetMeasures();

                    if( sisMeasures != null )
                    {
                        foreach (string key in sisMeasures.Keys)
                        {
                            double rat = sisMeasures[key].Rating();
                            bool isError = sisMeasures[ key ].IsError();

                            string cam = null;
                            string refId = null;
                            if( sisMeasures[ key ].ImageInfo() != null )
                            {
                                cam = sisMeasures[ key ].ImageInfo().Name;
                                refId = sisMeasures[ key ].ImageInfo().RefImgId;
                            }


                            
                            DefectItem item;
                            if (sisMeasures[key].IsError())
                            {
                                item = new DefectItem( this, key, sis, sisMeasures[key], DefectItem.DefectItemDataType.ModuleErrorOrExceededM );
                            }
                            else
                            {
                                item = new DefectItem(this, key, sis, sisMeasures[key], DefectItem.DefectItemDataType.SisSpecification);
                            }

                            if (!_defectItemList.ContainsKey(key))
                            {
                                _defectItemList.Add(key, item);
                            }
                        }
                    }
                }

                IcmModuleData ICM = sporadic.GetIcmModuleData();
                if (ICM != null)
                {
                    Dictionary<string, IcmMeasureData> icmMeasures = ICM.GetMeasures();

                    if( icmMeasures != null )
                    {
                        foreach (string key in icmMeasures.Keys)
                        {
                            DefectItem item;
                            if (icmMeasures[key].IsError())
                            {
                                item = new DefectItem(this, key, ICM, icmMeasures[key], DefectItem.DefectItemDataType.ModuleErrorOrExceededM );
                            }
                            else
                            {
                                item = new DefectItem(this, key, ICM, icmMeasures[key], DefectItem.DefectItemDataType.IcmSpecification);
                            }
                            if (!_defectItemList.ContainsKey(key))
                            {
                                _defectItemList.Add(key, item);
                            }
                        }
                    }
                }

                BarcodeModuleData BarCode = sporadic.GetBarcodeModuleData();
                if( BarCode != null )
                {
                    Dictionary<string, BarcodeMeasureData> barcodingMeasures = BarCode.GetMeasures();

                    if( barcodingMeasures != null )
                    {
                        foreach (string key in barcodingMeasures.Keys)
                        {
                            DefectItem item;
                            if (barcodingMeasures[key].IsError())
                            {
                                item = new DefectItem(this, key, BarCode, barcodingMeasures[key], DefectItem.DefectItemDataType.ModuleErrorOrExceededM );
                            }
                            else
                            {
                                item = new DefectItem(this, key, BarCode, barcodingMeasures[key], DefectItem.DefectItemDataType.BarcodeSpecification);
                            }
                            if (!_defectItemList.ContainsKey(key))
                            {
                                _defectItemList.Add(key, item);
                            }
                        }
                    }
                }

                SpectralColorModuleData spectral = sporadic.GetSpectralColorModuleData();
                if( spectral != null)
                {
                    Dictionary<string, SpectralColorMeasureData> spectralMeasures = spectral.GetMeasures();

                    if( spectralMeasures != null )
                    {
                        foreach (string key in spectralMeasures.Keys)
                        {
                            DefectItem item;
                            if (spectralMeasures[key].IsError())
                            {
                                item = new DefectItem(this, key, spectral, spectralMeasures[key], DefectItem.DefectItemDataType.ModuleErrorOrExceededM );
                            }
                            else
                            {
                                item = new DefectItem(this, key, spectral, spectralMeasures[key], DefectItem.DefectItemDataType.IncoCheckSpecification);
                            }
                            if (!_defectItemList.ContainsKey(key))
                            {
                                _defectItemList.Add(key, item);
                            }
                        }
                    }
                }

                RlmModuleData rlm = sporadic.GetRlmModuleData();
                if( rlm != null)
                {
                    Dictionary<string, RlmMeasureData> rlmMeasures = rlm.GetMeasures();

                    if( rlmMeasures != null )
                    {
                        foreach (string key in rlmMeasures.Keys)
                        {
                            double cLength = rlmMeasures[key].CurrLength();
                            double wSpeed = rlmMeasures[key].WebSpeed();
                            double rLength = rlmMeasures[key].RefLength();
                            bool isError = rlmMeasures[ key ].IsError();

                            DefectItem item;
                            if (rlmMeasures[key].IsError())
                            {
                                item = new DefectItem(this, key, rlm, rlmMeasures[key], DefectItem.DefectItemDataType.ModuleErrorOrExceededM );
                            }
                            else
                            {
                                item = new DefectItem(this, key, rlm, rlmMeasures[key], DefectItem.DefectItemDataType.RlmSpecification);
                            }
                            if (!_defectItemList.ContainsKey(key))
                            {
                                _defectItemList.Add(key, item);
                            }
                        }
                    }
                }
            }

            // sort the list according to the absoluteStart
            var sorted = from pair in _defectItemList
                         orderby pair.Value.AbsStart
                         ascending
                         select pair;

            // Re-sorting places the sporadic items among the ccd defects by AbsStart, the order
            // the navigation methods walk.
            _defectItemList = sorted.ToDictionary(x => x.Key, x => x.Value);
        }

        /// <summary>
        /// Reads the maculature list from the database.
        /// </summary>
        public void ReadMaculatureFromDB()
        {
            // clear old
            _maculatureItemList.Clear();

            // get new maculature from db
            Dictionary<string, MaculatureAreaData> autoMacu = _dataserver.Maculature( MaculatureAreaData.MacuStatus.automatic );
            Dictionary<string, MaculatureAreaData> manualMacu = _dataserver.Maculature( MaculatureAreaData.MacuStatus.manual );

            // The manual entries are merged into the automatic dictionary. A key present in both
            // keeps the manual entry. A missing set is treated as empty.
            if (autoMacu == null)
            {
                autoMacu = new Dictionary<string, MaculatureAreaData>();
            }
            if (manualMacu != null)
            {
                foreach (string key in manualMacu.Keys)
                {
                    autoMacu[ key ] = manualMacu[ key ];
                }
            }

            if (autoMacu != null)
            {
                // first look for a correct vector
                foreach (string key in autoMacu.Keys)
                {
                    var macuItem = autoMacu[key];
                    MaculatureItem item = new MaculatureItem(this, key, macuItem, true);
                    // Keyed by the item's MacuId; the maculature selection keys are not cleared by
                    // the reload, so a selected key that still exists stays selected.
                    _maculatureItemList.Add(item.MacuId, item);
                }
            }
        }

        /// <summary>
        /// Reads the total reel length from the database.
        /// </summary>
        private void ReadReelLengthStatusFromDB()
        {
            // A length of 0 or less leaves no reel-length item, which UpdateStatusDisplayCoords
            // then skips; an exception keeps the previous item.
            try
            {
                double totalReelLength = _dataserver.GetReelLength();
                
                if (totalReelLength > 0)
                {
                    _reelLengthStatusItem = new StatusItem(this, totalReelLength);
                }
                else
                {
                    _reelLengthStatusItem = null;
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Reads the status list from the database.
        /// </summary>
        private void ReadStatusFromDB()
        {
            try
            {
                // The ccd entries are replaced only when the database returns a list; a null
                // result leaves the old ones. New entries are appended after any sporadic ones
                // already present.
                var statusEntrys = _dataserver.GetInspectionStatus();
                if (statusEntrys != null)
                {
                    // remove ccdstatus
                    List<StatusItem> removeList = new List<StatusItem>();
                    foreach (StatusItem item in _statusItemList)
                    {
                        if (item.InspectModule == InspectionModules.ccd)
                        {
                            removeList.Add(item);
                        }
                    }

                    foreach (StatusItem item in removeList)
                    {
                        _statusItemList.Remove(item);
                    }

                    for (int i = 0; i < statusEntrys.Count; i++)
                    {
                        var status = statusEntrys[i];
                        StatusItem item = new StatusItem( this, status, InspectionModules.ccd );
                        _statusItemList.Add( item );
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Reads the sporadic status list from the database.
        /// </summary>
        private void ReadSporadicStatusFromDB()
        {
            try
            {
                // Replaces the status entries of the five sporadic modules; if the sample
                // inspection info is null, the old entries stay, and an exception part way leaves
                // the modules read so far.
                var sporadicState = _dataserver.GetSampleInspectionInfo();
                if (sporadicState != null)
                {
                    // remove tecstatus
                    List<StatusItem> removeList = new List<StatusItem>();
                    foreach (StatusItem item in _statusItemList)
                    {
                        if ( item.InspectModule == InspectionModules.TEC ||
                             item.InspectModule == InspectionModules.SIS ||
                             item.InspectModule == InspectionModules.ICM ||
                             item.InspectModule == InspectionModules.barcode ||
                             item.InspectModule == InspectionModules.RLM )
                        {
                            removeList.Add(item);
                        }
                    }

                    foreach (StatusItem item in removeList)
                    {
                        _statusItemList.Remove(item);
                    }

                    SisModuleData sis = sporadicState.GetSisModuleData();
                    if (sis != null)
                    {
                        if (sis.GetStatus() != null)
                        {
                            List<SyraTro.Reel.InspectionStatusInfo> sisStatusEntrys = sis.GetStatus();

                            for (int i = 0; i < sisStatusEntrys.Count; i++)
                            {
                                var sisStatus = sisStatusEntrys[i];
                                StatusItem statusItem = new StatusItem( this, sisStatus, InspectionModules.SIS );
                                _statusItemList.Add( statusItem );
                            }
                        }
                    }

                    IcmModuleData icm = sporadicState.GetIcmModuleData();
                    if (icm != null)
                    {
                        if (icm.GetStatus() != null)
                        {
                            List<SyraTro.Reel.InspectionStatusInfo> icmStatusEntrys = icm.GetStatus();

                            for (int i = 0; i < icmStatusEntrys.Count; i++)
                            {
                                var icmStatus = icmStatusEntrys[i];
                                StatusItem statusitem = new StatusItem(this, icmStatus, InspectionModules.ICM );
                                _statusItemList.Add(statusitem);
                            }
                        }
                    }

                    BarcodeModuleData barcode = sporadicState.GetBarcodeModuleData();
                    if (barcode != null)
                    {
                        if (barcode.GetStatus() != null)
                        {
                            List<SyraTro.Reel.InspectionStatusInfo> barcodeStatusEntrys = barcode.GetStatus();

                            for (int i = 0; i < barcodeStatusEntrys.Count; i++)
                            {
                                var barcodeStatus = barcodeStatusEntrys[i];
                                StatusItem statusitem = new StatusItem(this, barcodeStatus, InspectionModules.barcode );
                                _statusItemList.Add(statusitem);
                            }
                        }
                    }

                    SpectralColorModuleData incoCheck = sporadicState.GetSpectralColorModuleData();
                    if (incoCheck != null)
                    {
                        if (incoCheck.GetStatus() != null)
                        {
                            List<SyraTro.Reel.InspectionStatusInfo> incoCheckStatusEntrys = incoCheck.GetStatus();

                            for (int i = 0; i < incoCheckStatusEntrys.Count; i++)
                            {
                                var incoCheckStatus = incoCheckStatusEntrys[i];

                                // Spectral module status is stored under TEC, so the TEC entry in
                                // the removal list clears it on the next reload.
                                StatusItem statusitem = new StatusItem(this, incoCheckStatus, InspectionModules.TEC);
                                _statusItemList.Add(statusitem);
                            }
                        }
                    }

                    RlmModuleData rlm = sporadicState.GetRlmModuleData();
                    if (rlm != null)
                    {
                        if (rlm.GetStatus() != null)
                        {
                            List<SyraTro.Reel.InspectionStatusInfo> rlmStatusEntrys = rlm.GetStatus();

                            for (int i = 0; i < rlmStatusEntrys.Count; i++)
                            {
                                var rlmStatus = rlmStatusEntrys[i];
                                StatusItem statusitem = new StatusItem(this, rlmStatus, InspectionModules.RLM );
                                _statusItemList.Add(statusitem);
                            }
                        }
                    }
                }
            }
            catch { }
        }


        /// <summary>
        /// Reads the mask sensitivity values list from the database.
        /// </summary>
        private void ReadMaskSensitivityFromDB()
        {
            try
            {
                // A null result keeps the previous items; otherwise the list is replaced in
                // database order, which GetMaskSensitivityItem walks as ascending X.
                var maskSensitivityEntrys = _dataserver.GetInspectionParams();
                if (maskSensitivityEntrys != null)
                {
                    _maskSensitivityItemList.Clear();

                    for (int i = 0; i < maskSensitivityEntrys.Count; i++)
                    {
                        var maskSensitivityEntry = maskSensitivityEntrys[i];
                        MaskSensitivityItem item = new MaskSensitivityItem(this, maskSensitivityEntry);
                        _maskSensitivityItemList.Add(item);
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Reads the sync marker list from the database.
        /// </summary>
        private void ReadSyncMarkersFromDB()
        {
            // The list is cleared before any check, so a null marker list, missing class
            // definitions or an exception leave no markers at all.
            try
            {
                // get syncMarker entrys
                List<SyncMarkerData> AllMarkers = _dataserver.GetMarkers();
                SyraTro.Reel.MarkersClassDefinition inspectionsClass = _dataserver.GetMarkersClassesDef();


                // reset the syncMarkerList
                _syncMarkerItemList.Clear();


                if (AllMarkers != null)
                {
                    if (inspectionsClass != null)
                    {
                        // each syncMarker has a unique position (MetricPos)
                        for (int i = 0; i < AllMarkers.Count; i++)
                        {


                            // get the marker from 'item'
                            foreach (MarkerData mark in AllMarkers[i].Markers)
                            {
                                // Markers whose type has no class definition are skipped. Every
                                // marker of entry i gets the ID i, so markers from one entry share
                                // an ID.
                                if (inspectionsClass.AllDefClasses.ContainsKey(mark.Type()))
                                {
                                    bool showMarker = false;

                                    if (mark != null)
                                    {
                                        if (inspectionsClass.AllDefClasses[mark.Type()] != null)
                                        {
                                            // Visibility by marker type: withoutClass always
                                            // shows, manualSwitch when Switch is 1,
                                            // automaticStatus when Status is 1, both classified
                                            // types when Status equals the class's ActivateStatus,
                                            // and any other type is hidden.
                                            switch (inspectionsClass.AllDefClasses[mark.Type()].MType)
                                            {
                                                case SyraTro.Reel.MarkerType.withoutClass:
                                                    showMarker = true;
                                                    break;
                                                case SyraTro.Reel.MarkerType.manualSwitch:
                                                    showMarker = ((int)mark.Switch() == 1) ? true : false;
                                                    break;
                                                case SyraTro.Reel.MarkerType.automaticStatus:
                                                    showMarker = ((int)mark.Status() == 1) ? true : false;
                                                    break;
                                                case SyraTro.Reel.MarkerType.classifiedActivatableByTimer:
                                                    showMarker = (inspectionsClass.AllDefClasses[mark.Type()].ActivateStatus == mark.Status()) ? true : false;
                                                    break;

                                                case SyraTro.Reel.MarkerType.classifiedNotActivatable:
                                                    showMarker = (inspectionsClass.AllDefClasses[mark.Type()].ActivateStatus == mark.Status()) ? true : false;
                                                    break;

                                                default:
                                                    showMarker = false;
                                                    break;

                                            }
                                        }
                                    }
                                    else
                                    {
                                        showMarker = false;
                                    }
                                    // show the syncMarker only if the type and status shows it
                                    if (showMarker)
                                    {
                                        // Only markers that pass the type rule are kept; hidden
                                        // ones are not added to the list at all.
                                        _syncMarkerItemList.Add(new SyncMarkerItem(this, i.ToString(), mark, inspectionsClass.AllDefClasses[mark.Type()], false));
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Gets the maskSensitivityItem on the mouse position.
        /// </summary>
        public MaskSensitivityItem GetMaskSensitivityItem(double MousePositionX)
        {
            // Returns the last item whose X is at or left of the mouse, stopping at the first item
            // beyond it, so the list must be in ascending X order. Example with X at 0, 100 and
            // 250: a mouse at 180 gives the item at 100, and a mouse left of 0 gives null.
            MaskSensitivityItem retItem = null;

            foreach (MaskSensitivityItem item in _maskSensitivityItemList)
            {
                if (MousePositionX < item.DisplayCoords.X)
                {
                    break;
                }
                retItem = item;
            }

            return retItem;
        }

        /// <summary>
        /// Gets the statusItem string on the mouse position.
        /// </summary>
        public string GetStatusFromItemList(double MousePositionX)
        {
            // Returns the name of the first item, in list order, whose rectangle covers the X
            // position with both edges inclusive, or an empty string; the reel-length item is not
            // in this list and is never reported.
            string retString = string.Empty;

            foreach (StatusItem item in StatusItemList)
            {
                if (MousePositionX >= item.DisplayCoords.Left)
                {
                    if (MousePositionX <= item.DisplayCoords.Right)
                    {
                        retString = item.InspectionStatusInfo.StatusName;
                        break;
                    }
                }
            }

            return retString;
        }

        #endregion private methods
    }

}
