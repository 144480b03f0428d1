using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Shapes;
using SyraTro.Common;
using SyraTro.HMI.Utilities;
using SyraTro.Reel;

namespace SyraTro.HMI.RollMap;

/// <summary>
/// Anzeige der RollMap
/// </summary>
public partial class RollMapCtrl : UserControl, IComponentConnector
{
    [Flags]
    public enum UpdateElementSelect
    {
        None = 0x000,
        Scale = 0x001,
        Lanes = 0x002,
        Defects = 0x004,
        Status = 0x008,
        Maculature = 0x010,
        RewinderLines = 0x020,
        Statistics = 0x040,
        Selected = 0x080,
        SyncMarkers = 0x100,
        All = 0x200
    }

    /// <summary>
    /// Setzt die aktuelle Sync- und Stopp-Position
    /// </summary>
    public void SetCurrentPositions(double currentSyncPos, double currentShiftedStopPos)
    {
        _displayManagement.CurrentSyncPos = currentSyncPos;
        _displayManagement.CurrentShiftedStopPos = currentShiftedStopPos;

        _isSingleSyncMarkerSelected = true;

        PopupSyncMarker.IsOpen = true;
        _displayManagement.SetSyncMarkerVisibility(true);

        if (!_distLineSelected)
        {
            if (_displayManagement != null &&
                _displayManagement.OperationMode == OperationMode.OperationModeOffline)
            {
                var width = _displayManagement.ZoomXEndPos - _displayManagement.ZoomXStartPos;

                _displayManagement.ZoomXStartPos = _displayManagement.CurrentSyncPos -
                                                   width * _displayManagement.DisplayScalePosFactor;
                _displayManagement.ZoomXEndPos = _displayManagement.ZoomXStartPos + width;

                if (_displayManagement.MaculatureItemList.ContainsKey("currentSyncMarkerMaculatureItem"))
                {
                    if (_displayManagement.CurrentSyncPos >
                        _displayManagement.MaculatureItemList["currentSyncMarkerMaculatureItem"]
                            .AbsStartRewindCut)
                        // absEndRewindCut entspricht Position des Syncmarkers
                        _displayManagement.MaculatureItemList["currentSyncMarkerMaculatureItem"]
                                .AbsEndRewindCut =
                            _displayManagement.CurrentSyncPos;
                }

                var defectUnselected = _displayManagement.UnselectAllDefectsAndMacu();
                var syncMarkerUnselected = _displayManagement.UnselectAllSyncMarkers();
                ClearRollmap();
                UpdateRollmap(UpdateElementSelect.All);
            }
        }
    }

    #region InitializeComponent

    [DebuggerNonUserCode]
    [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
    public void InitializeComponent()
    {
        if (_contentLoaded) return;

        _contentLoaded = true;
        var resourceLocater =
            new Uri("/HMI.RollMap;component/hmi/rollmap/rollmap.xaml", UriKind.Relative);
        Application.LoadComponent(this, resourceLocater);
    }

    #endregion

    #region Connect

    [DebuggerNonUserCode]
    [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
    [EditorBrowsable(EditorBrowsableState.Never)]
    void IComponentConnector.Connect(int connectionId,
        object target)
    {
        switch (connectionId)
        {
            case 1:
                this.rollMap = (RollMapCtrl) target;
                this.rollMap.Loaded += new RoutedEventHandler(this.RollMap_Loaded);
                this.rollMap.Unloaded += new RoutedEventHandler(this.RollMap_Unloaded);
                this.rollMap.KeyDown += new KeyEventHandler(this.RollMap_KeyDown);
                this.rollMap.KeyUp += new KeyEventHandler(this.RollMap_KeyUp);
                break;
            case 2:
                this.ColumnLaneCheck = (ColumnDefinition) target;
                break;
            case 3:
                this.ScrollViewRollmap = (ScrollViewer) target;
                this.ScrollViewRollmap.ScrollChanged += new ScrollChangedEventHandler(this.ScrollViewer_ScrollChanged);
                this.ScrollViewRollmap.SizeChanged += new SizeChangedEventHandler(this.ScrollViewRollmap_SizeChanged);
                break;
            case 4:
                this.CanvasRollmapDraw = (Canvas) target;
                this.CanvasRollmapDraw.MouseLeftButtonDown +=
                    new MouseButtonEventHandler(this.CanvasRollmapDraw_MouseLeftButtonDown);
                this.CanvasRollmapDraw.MouseLeftButtonUp +=
                    new MouseButtonEventHandler(this.CanvasRollmapDraw_MouseLeftButtonUp);
                this.CanvasRollmapDraw.MouseMove += new MouseEventHandler(this.CanvasRollmapDraw_MouseMove);
                this.CanvasRollmapDraw.MouseLeave += new MouseEventHandler(this.CanvasRollmapDraw_MouseLeave);
                this.CanvasRollmapDraw.MouseWheel += new MouseWheelEventHandler(this.CanvasRollmapDraw_MouseWheel);
                break;
            case 5:
                this.PopupDefect = (Popup) target;
                break;
            case 6:
                this.LabelDefectLength = (Label) target;
                break;
            case 7:
                this.LabelDefectTime = (Label) target;
                break;
            case 8:
                this.CanvasImage = (Canvas) target;
                break;
            case 9:
                this.ScrollViewLaneCheck = (ScrollViewer) target;
                break;
            case 10:
                this.CanvasLaneCheck = (Canvas) target;
                break;
            case 11:
                this.CanvasHideHorizontalScrollbar = (Canvas) target;
                break;
            case 12:
                this.CanvasScale = (Canvas) target;
                break;
            case 13:
                this.ScrollViewStatus = (ScrollViewer) target;
                break;
            case 14:
                this.CanvasStatus = (Canvas) target;
                this.CanvasStatus.MouseDown += new MouseButtonEventHandler(this.CanvasStatus_MouseDown);
                break;
            case 15:
                this.PopupSyncMarker = (Popup) target;
                break;
            case 16:
                this.CanvasSyncMarker = (Canvas) target;
                break;
            case 17:
                this.GridSyncInfo = (Grid) target;
                break;
            case 18:
                this.ButtonSyncMarkLeft = (Button) target;
                this.ButtonSyncMarkLeft.Click += new RoutedEventHandler(this.ButtonSyncMarkLeft_Click);
                break;
            case 19:
                this.ButtonSyncMarkRight = (Button) target;
                this.ButtonSyncMarkRight.Click += new RoutedEventHandler(this.ButtonSyncMarkRight_Click);
                break;
            case 20:
                this.ScrollViewMaculature = (ScrollViewer) target;
                break;
            case 21:
                this.CanvasMaculature = (Canvas) target;
                this.CanvasMaculature.MouseLeftButtonDown +=
                    new MouseButtonEventHandler(this.MacuSliderBarRect_MouseLeftButtonDown);
                this.CanvasMaculature.MouseLeftButtonUp +=
                    new MouseButtonEventHandler(this.MacuSliderBarRect_MouseLeftButtonUp);
                this.CanvasMaculature.MouseMove += new MouseEventHandler(this.MacuSliderBarRect_MouseMove);
                this.CanvasMaculature.MouseLeave += new MouseEventHandler(this.MacuSliderBarRect_MouseLeave);
                break;
            case 22:
                this.LineMacuTop = (Line) target;
                break;
            case 23:
                this.MaskDensityCanvas = (Canvas) target;
                break;
            case 24:
                this.MaskSensityCtrl = (MaskSensityCtrl) target;
                break;
            default:
                _contentLoaded = true;
                break;
        }
    }

    #endregion

    [DebuggerNonUserCode]
    [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
    internal System.Delegate _CreateDelegate(Type delegateType, string handler)
    {
        return Delegate.CreateDelegate(delegateType, this, handler);
    }
}
