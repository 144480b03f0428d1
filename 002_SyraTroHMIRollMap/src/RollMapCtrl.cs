/*
 * WPF user control that draws a roll map. It keeps all of its display state in one
 * DisplayManagement instance, which every RollmapVisualHost layer and both status bar controls
 * share. Most public properties forward straight to that instance, and setters that change what is
 * visible also recompute coordinates or raise the selection event. Sizing and the first drawing
 * happen in the Loaded handler, once the scroll viewer has a real size. The public events are
 * stored in private delegate fields through explicit add/remove accessors.
 */
using SyraTro.Data.Query;
using SyraTro.HMI.Utilities;
using SyraTro.HMI.RollMap.EventArguments;
using SyraTro.Misc;
using SyraTro.Placement;
using SyraTro.Reel;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Shapes;

namespace SyraTro.HMI.RollMap
{
public partial class RollMapCtrl : UserControl
{
  /// <summary>
  /// Backing delegates for the public events. The pairing is not by name: SyncPosSelectedEvent uses
  /// rollMapOffsetHandler, SyncPosClickedEvent uses syncOffsetRequested, and VerticalScrollEvent
  /// uses scrollOffsetChanged.
  /// </summary>
  private EventHandler<DefectSelectedEventArgs> defectSelectedHandler;
  private EventHandler<MacuSelectedEventArgs> macuSelectedHandler;
  private EventHandler<RollMapOffsetEventArgs> scrollOffsetChanged;
  private EventHandler<RollMapOffsetEventArgs> rollMapOffsetHandler;
  private EventHandler<RollMapOffsetEventArgs> syncOffsetRequested;
  private bool _isInitialized;
  /// <summary>
  /// When true, leaving the defect layer keeps the popup open, because a touch produces no matching
  /// hover to close it.
  /// </summary>
  private bool _isTouchHandling;
  private bool _isEditAllowed;
  private bool _isMultiSelect;
  private bool _isSingleSyncMarkerSelected;
  /// <summary>
  /// Also handed to _displayManagement by the Dataserver setter, so both always reference the same
  /// query object.
  /// </summary>
  private SyraTro.Data.Query.DataQuery _dataserver;
  /// <summary>
  /// Single shared state object, passed to every visual host in the constructors and to the status
  /// controls in their setters.
  /// </summary>
  private DisplayManagement _displayManagement;
  private bool _regionSelectActive;
  private System.Windows.Shapes.Rectangle _regionSelectRect;
  private System.Windows.Point _regionSelectStartPoint;
  private bool _keyStrgIsPressed;
  /// <summary>
  /// Three-byte colour values, one per defect level, set in the constructors. OK and NotRelevant
  /// get identical values.
  /// </summary>
  private byte[] _colorDefectLevelNotRelevant;
  private byte[] _colorDefectLevelOK;
  private byte[] _colorDefectLevel0;
  private byte[] _colorDefectLevel1;
  private byte[] _colorDefectLevel2;
  private const int _minZoomWidth = 10;
  private const int _minZoomHeight = 10;
  private bool _distLineSelected;
  private double _macuMouseClickPosX;
  private bool _isNewMacuOp;
  private System.Windows.Shapes.Rectangle _newMacuRect;
  private const string _rewindCutMacuId = "TmpRewindCutMacu";
  private const string _selectedRectName = "SelectedRect_";
  private ReelStatusCtrl _statusCtrlTotal;
  private ReelStatusCtrl _statusCtrlLane;
  private SyraTro.Reel.DefectData _popupDefectData;
  /// <summary>
  /// Created before InitializeComponent and starts empty.
  /// </summary>
  private Dictionary<string, RollmapVisualHost> _visualHostList;
  private RollmapVisualHost _lanesVisual;
  private RollmapVisualHost _placeAreasVisual;
  private RollmapVisualHost _defectsVisual;
  private RollmapVisualHost _selectedVisual;
  private RollmapVisualHost _rewinderLinesVisual;
  private RollmapVisualHost _macuVisual;
  private RollmapVisualHost _macuSliderVisual;
  /// <summary>
  /// Width of ColumnLaneCheck as defined in markup, captured once. Loaded then sets the column to
  /// this width or to half of it.
  /// </summary>
  private double _columnLaneCheckWidth;

  public event EventHandler<DefectSelectedEventArgs> DefectSelectedEvent
  {
    add { defectSelectedHandler += value; }
    remove { defectSelectedHandler -= value; }
  }

  public event EventHandler<MacuSelectedEventArgs> MacuSelectedEvent
  {
    add { macuSelectedHandler += value; }
    remove { macuSelectedHandler -= value; }
  }

  public event EventHandler<RollMapOffsetEventArgs> VerticalScrollEvent
  {
    add { scrollOffsetChanged += value; }
    remove { scrollOffsetChanged -= value; }
  }

  public event EventHandler<RollMapOffsetEventArgs> SyncPosSelectedEvent
  {
    add { rollMapOffsetHandler += value; }
    remove { rollMapOffsetHandler -= value; }
  }

  public event EventHandler<RollMapOffsetEventArgs> SyncPosClickedEvent
  {
    add { syncOffsetRequested += value; }
    remove { syncOffsetRequested -= value; }
  }

  public RollMapCtrl()
  {
    _visualHostList = new Dictionary<string, RollmapVisualHost>();
    // Must run before the last line of the constructor, which reads ColumnLaneCheck from the
    // loaded markup.
    this.InitializeComponent();

    // Created before the visual hosts because each host receives this same instance.
    _displayManagement = new DisplayManagement();

    _lanesVisual = new RollmapVisualHost(_displayManagement);
    _placeAreasVisual = new RollmapVisualHost(_displayManagement);
    _defectsVisual = new RollmapVisualHost(_displayManagement);
    // Only this constructor subscribes the defect layer's mouse events. These events drive the
    // hover popup.
    _defectsVisual.MouseEnter += _defectsVisual_MouseEnter;
    _defectsVisual.MouseMove += _defectsVisual_MouseMove;
    _defectsVisual.MouseLeave += _defectsVisual_MouseLeave;
    _selectedVisual = new RollmapVisualHost(_displayManagement);
    _rewinderLinesVisual = new RollmapVisualHost(_displayManagement);

    _macuVisual = new RollmapVisualHost(_displayManagement);
    _macuSliderVisual = new RollmapVisualHost(_displayManagement);

    _regionSelectActive = false;
    _keyStrgIsPressed = false;
    _colorDefectLevelOK = new byte[] { 100, 100, 100 };
    _colorDefectLevelNotRelevant = new byte[] { 100, 100, 100 };
    _colorDefectLevel0 = new byte[] { 200, 200, 10 };
    _colorDefectLevel1 = new byte[] { 0, 255, 0 };
    _colorDefectLevel2 = new byte[] { 255, 0, 0 };

    _distLineSelected = false;
    _macuMouseClickPosX = 0;
    _isNewMacuOp = false;

    // Width.Value is read as a raw number, so a Star-sized column would give its star factor here
    // instead of pixels.
    _columnLaneCheckWidth = ColumnLaneCheck.Width.Value;
  }


  /// <summary>
  /// Repeats the setup of the parameterless constructor, except that no mouse handlers are attached
  /// to _defectsVisual. Controls built this way show no hover popup.
  /// </summary>
  public RollMapCtrl(string reelProtocolPath, string reelID)
  {
    _visualHostList = new Dictionary<string, RollmapVisualHost>();
    this.InitializeComponent();

    _displayManagement = new DisplayManagement();

    _lanesVisual = new RollmapVisualHost(_displayManagement);
    _placeAreasVisual = new RollmapVisualHost(_displayManagement);
    _defectsVisual = new RollmapVisualHost(_displayManagement);
    _selectedVisual = new RollmapVisualHost(_displayManagement);
    _rewinderLinesVisual = new RollmapVisualHost(_displayManagement);

    _macuVisual = new RollmapVisualHost(_displayManagement);
    _macuSliderVisual = new RollmapVisualHost(_displayManagement);

    _regionSelectActive = false;
    _keyStrgIsPressed = false;
    _colorDefectLevelOK = new byte[] { 100, 100, 100 };
    _colorDefectLevelNotRelevant = new byte[] { 100, 100, 100 };
    _colorDefectLevel0 = new byte[] { 200, 200, 10 };
    _colorDefectLevel1 = new byte[] { 0, 255, 0 };
    _colorDefectLevel2 = new byte[] { 255, 0, 0 };

    _distLineSelected = false;
    _macuMouseClickPosX = 0;
    _isNewMacuOp = false;

    _columnLaneCheckWidth = ColumnLaneCheck.Width.Value;
  }

  /// <summary>
  /// Enter and Move both call ShowDefectPopup, so the popup follows the pointer over defects.
  /// </summary>
  private void _defectsVisual_MouseEnter(object sender, MouseEventArgs e)
  {
    ShowDefectPopup(e);
  }

  private void _defectsVisual_MouseMove(object sender, MouseEventArgs e)
  {
    ShowDefectPopup(e);
  }

  /// <summary>
  /// Closes the popup only in mouse mode. In touch mode it stays until hidden elsewhere.
  /// </summary>
  private void _defectsVisual_MouseLeave(object sender, MouseEventArgs e)
  {
    if (!_isTouchHandling)
    {
      HidePopupImage();
    }
  }


  #region Properties

  public DataQuery Dataserver
  {
    get { return _dataserver; }
    set
    {
      // Stored locally first, then pushed to the display state when that state exists.
      _dataserver = value;
      if (_displayManagement != null)
        _displayManagement.Dataserver = value;
    }
  }

  public ReelStatusCtrl StatusCtrlTotal
  {
    get { return _statusCtrlTotal; }
    set
    {
      _statusCtrlTotal = value;
      // The value is used immediately, so assigning null would throw here. The total control is
      // bound to the shared display state.
      _statusCtrlTotal.SetForTotalBarGraph(_displayManagement);
    }
  }

  public ReelStatusCtrl StatusCtrlLane
  {
    get { return _statusCtrlLane; }
    set
    {
      _statusCtrlLane = value;
      // Same as StatusCtrlTotal, but it sets up the lane bar graph.
      _statusCtrlLane.SetSetLaneBarGraph(_displayManagement);
    }
  }

  public OperationMode OperationMode
  {
    get { if (_displayManagement != null) return _displayManagement.OperationMode; else return new OperationMode(); }
    set { if (_displayManagement != null) _displayManagement.OperationMode = value; }
  }

  public bool IsTouchHandling
  {
    get { return _isTouchHandling; }
    set { _isTouchHandling = value; }
  }

  public bool IsEditAllowed
  {
    get { return _isEditAllowed; }
    set { _isEditAllowed = value; }
  }

  public bool IsMultiSelect
  {
    get { return _isMultiSelect; }
    set
    {
      _isMultiSelect = value;
      // Re-raises the selection event so listeners learn about the current selection under the new
      // mode.
      CreateSelectedEvent();
    }
  }

  public double CurrentSyncPos
  {
    // Unlike the neighbouring properties, this has no null guard on _displayManagement.
    get { return _displayManagement.CurrentSyncPos; }
  }

  public double CurrentShiftedStopPos
  {
    get { return _displayManagement.CurrentShiftedStopPos; }
  }

  public List<List<DefectGroupInfo>> NextRewinderDefects
  {
    get { if (_displayManagement != null) return _displayManagement.NextRewinderDefects; else return null; }
    set
    {
      if (_displayManagement != null)
        _displayManagement.NextRewinderDefects = value;
      // Redraws immediately so the new rewinder defects appear. HandledDefectGroups below stores
      // its value without redrawing.
      UpdateView(true, false);
    }
  }

  public List<List<DefectGroupInfo>> HandledDefectGroups
  {
    get { if (_displayManagement != null) return _displayManagement.HandledDefectGroups; else return null; }
    set
    {
      if (_displayManagement != null)
        _displayManagement.HandledDefectGroups = value;
    }
  }
  
  public double Offset
  {
    get { if (_displayManagement != null) return _displayManagement.Offset; else return 0; }
    set { if (_displayManagement != null) _displayManagement.Offset = value; }
  }

  public LaneDisplayDirection LaneDirection
  {
    get { if (_displayManagement != null) return _displayManagement.LaneDirection; else return new LaneDisplayDirection(); }
    set { if (_displayManagement != null) _displayManagement.LaneDirection = value; }
  }

  public MeasDataToShow TCDataToShow
  {
    get { if (_displayManagement != null) return _displayManagement.TCDataToShow; else return new MeasDataToShow(); }
    set
    {
      if (_displayManagement != null)
      {
        // The order matters. The filter changes first, then defect display coordinates are
        // rebuilt. Defects that are now hidden are deselected, and the selection event comes last
        // so subscribers see the pruned selection. The other sporadic DataToShow setters follow
        // the same sequence.
        _displayManagement.TCDataToShow = value;
        _displayManagement.UpdateDefectsDisplayCoords();

        _displayManagement.UnselectNonDisplayedDefects();
        CreateSelectedEvent();
      }
    }
  }

  public MeasDataToShow SporadicSISDataToShow
  {
    get { if (_displayManagement != null) return _displayManagement.SporadicSISDataToShow; else return new MeasDataToShow(); }
    set
    {
      if (_displayManagement != null)
      {
        _displayManagement.SporadicSISDataToShow = value;
        _displayManagement.UpdateDefectsDisplayCoords();

        _displayManagement.UnselectNonDisplayedDefects();
        CreateSelectedEvent();
      }
    }
  }

  public MeasDataToShow SporadicICMDataToShow
  {
    get { if (_displayManagement != null) return _displayManagement.SporadicICMDataToShow; else return new MeasDataToShow(); }
    set
    {
      if (_displayManagement != null)
      {
        _displayManagement.SporadicICMDataToShow = value;
        _displayManagement.UpdateDefectsDisplayCoords();

        _displayManagement.UnselectNonDisplayedDefects();
        CreateSelectedEvent();
      }
    }
  }

  public MeasDataToShow SporadicBarcodeDataToShow
  {
    get { if (_displayManagement != null) return _displayManagement.SporadicBarcodeDataToShow; else return new MeasDataToShow(); }
    set
    {
      if (_displayManagement != null)
      {
        _displayManagement.SporadicBarcodeDataToShow = value;
        _displayManagement.UpdateDefectsDisplayCoords();

        _displayManagement.UnselectNonDisplayedDefects();
        CreateSelectedEvent();
      }
    }
  }

  public MeasDataToShow SporadicIncoCheckDataToShow
  {
    get { if (_displayManagement != null) return _displayManagement.SporadicIncoCheckDataToShow; else return new MeasDataToShow(); }
    set
    {
      if (_displayManagement != null)
      {
        // This setter does not call UnselectNonDisplayedDefects. Defects hidden by this filter
        // therefore stay selected and are still reported by CreateSelectedEvent.
        _displayManagement.SporadicIncoCheckDataToShow = value;
        _displayManagement.UpdateDefectsDisplayCoords();
        CreateSelectedEvent();
      }
    }
  }


  public MeasDataToShow SporadicRLMDataToShow
  {
    get { if (_displayManagement != null) return _displayManagement.SporadicRLMDataToShow; else return new MeasDataToShow(); }
    set
    {
      if (_displayManagement != null)
      {
        _displayManagement.SporadicRLMDataToShow = value;
        _displayManagement.UpdateDefectsDisplayCoords();

        _displayManagement.UnselectNonDisplayedDefects();
        CreateSelectedEvent();
      }
    }
  }

  public string TimeFormat { get; set; }

  public bool IsUseStatistics
  {
    // The total control takes precedence. The lane control is used only when the total one is
    // null, and the result is false when neither is set.
    get
    {
      if (null != _statusCtrlTotal)
        return _statusCtrlTotal.IsUseStatistics;
      else
        if (null != _statusCtrlLane)
          return _statusCtrlLane.IsUseStatistics;
        else
          return false;
    }
    set
    {
      // Writes to each status control that is present, so both stay in step.
      if (null != _statusCtrlTotal)
        _statusCtrlTotal.IsUseStatistics = value;
      if (null != _statusCtrlLane)
        _statusCtrlLane.IsUseStatistics = value;
    }
  }

  #endregion

  #region Event Handler

  private void RollMap_Loaded(object sender, RoutedEventArgs e)
  {
    try
    {
      // Cleared while the layout runs and set again in finally, even when an exception is thrown
      // or sizing is skipped.
      _isInitialized = false;

      if (_displayManagement != null)
      {
        // Nothing is sized or drawn until the viewport has a nonzero width and height. Otherwise
        // the canvas size and image scale would be computed from zero.
        if (ScrollViewRollmap.ViewportWidth != 0)
        {
          if (ScrollViewRollmap.ViewportHeight != 0)
          {
            // get size of visible scroll viewer
            _displayManagement.RollmapWidth = (int)ScrollViewRollmap.ActualWidth;
            _displayManagement.RollmapHeight = (int)ScrollViewRollmap.ActualHeight;

            ScrollViewRollmap.VerticalScrollBarVisibility = ScrollBarVisibility.Visible;
            ScrollViewRollmap.HorizontalScrollBarVisibility = ScrollBarVisibility.Hidden;

            // Canvas size is computed before the image scale.
            _displayManagement.CalcCanvasSize();
            _displayManagement.CalcImageScale();

            // Scrolls to the left edge, then records the resulting offset so the display state
            // matches the viewer.
            ScrollViewRollmap.ScrollToHorizontalOffset(0);
            _displayManagement.HorizontalScrollOffset = ScrollViewRollmap.HorizontalOffset;

            // First draw, before any defect is selected.
            UpdateView();

            // Rewind mode preselects the first defect and shows the lane-check column at full
            // width. Every other mode halves that column: a captured width of 40 becomes 20.
            if (_displayManagement.OperationMode == OperationMode.Rewind)
            {
              // Select first defect of first lane at video loaded
              _displayManagement.SelectFirstDefect();

              ColumnLaneCheck.Width = new GridLength(_columnLaneCheckWidth);
            }
            else
            {
              ColumnLaneCheck.Width = new GridLength(_columnLaneCheckWidth / 2);
            }

            // Second draw, so the preselection and the new column width become visible before
            // listeners get the selection event.
            UpdateView();
            this.CreateSelectedEvent();
          }
        }
      }
    }
    catch (Exception ex)
    {
      throw ex;
    }
    finally
    {
      _isInitialized = true;
    }
  }

  #endregion
}
}
