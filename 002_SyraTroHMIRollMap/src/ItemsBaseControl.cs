using SyraTro.Reel;
using System;

namespace SyraTro.HMI.RollMap
{
    /// <summary>
    /// Lane item, representing all info required to display data
    /// <summary>
    public class LaneItem
    {
        private DisplayManagement _displayManagment;

        /// <summary>
        /// Default Contructor
        /// <summary>
        public LaneItem() { }

        /// <summary>
        /// Contructor
        /// <summary>
        public LaneItem(DisplayManagement dispManagement, string laneId, int laneNumber, LaneDefData laneDefData)
        {
            _displayManagment = dispManagement;

            LaneId = laneId;      

            LaneNumber = laneNumber;

            LaneDefData = laneDefData;

            UpdateDisplayCoords();
        }

        #region Public Properties

        /// <summary>
        /// Retrieves or sets the lane identifier
        /// <summary>
        public string LaneId { get; set; }

        /// <summary>
        /// Retrieves or sets the lane number
        /// <summary>
        public int LaneNumber { get; set; }

        /// <summary>
        /// Retrieves or sets lane definition data
        /// <summary>
        public LaneDefData LaneDefData { get; set; }

        /// <summary>
        /// Retrieves or sets the Display coords
        /// <summary>
        public System.Windows.Rect DisplayCoords { get; set; }
        #endregion // Public Properties

        /// <summary>
        /// update the display coords
        /// <summary>
        public void UpdateDisplayCoords()
        {
            // Any missing display manager, missing lane data or canvas of one pixel or less in
            // width or height falls through to the empty rectangle at the end.
            if (_displayManagment != null)
            {
                if (LaneDefData != null)
                {
                    if (_displayManagment.CanvasWidth > 1 && _displayManagment.CanvasHeight > 1)
                    {
                        double startPos = 0.0;
                        double endPos = 0.0;

                        // Si no cae en el zoom, no se muestra
                        if ((LaneDefData.Start_LeftUpperOrigin < _displayManagment.ZoomYStartPos && LaneDefData.End_LeftUpperOrigin <= _displayManagment.ZoomYStartPos) ||
                            (LaneDefData.Start_LeftUpperOrigin >= _displayManagment.ZoomYEndPos && LaneDefData.End_LeftUpperOrigin > _displayManagment.ZoomYEndPos))
                        {
                            startPos = endPos = 0;
                        }
                        else if (LaneDefData.Start_LeftUpperOrigin >= _displayManagment.ZoomYStartPos &&
                            LaneDefData.End_LeftUpperOrigin <= _displayManagment.ZoomYEndPos)
                        {
                            // Positions are lane offsets from the zoom start divided by the Y
                            // scale; e.g. start 1200 with zoom start 1000 and scale 2 gives 100.
                            startPos = (LaneDefData.Start_LeftUpperOrigin - _displayManagment.ZoomYStartPos) / _displayManagment.ImageScaleY;
                            endPos = (LaneDefData.End_LeftUpperOrigin - _displayManagment.ZoomYStartPos) / _displayManagment.ImageScaleY;
                        }
                        else if (LaneDefData.Start_LeftUpperOrigin <= _displayManagment.ZoomYStartPos && LaneDefData.End_LeftUpperOrigin >= _displayManagment.ZoomYEndPos)
                        {
                            startPos = 0.0;
                            endPos = _displayManagment.RealCanvasHeight;
                        }
                        else if (LaneDefData.Start_LeftUpperOrigin <= _displayManagment.ZoomYStartPos)
                        {
                            startPos = 0.0;
                            endPos = (LaneDefData.End_LeftUpperOrigin - _displayManagment.ZoomYStartPos) / _displayManagment.ImageScaleY;
                        }
                        else if (LaneDefData.End_LeftUpperOrigin >= _displayManagment.ZoomYEndPos)
                        {
                            startPos = (LaneDefData.Start_LeftUpperOrigin - _displayManagment.ZoomYStartPos) / _displayManagment.ImageScaleY;
                            endPos = _displayManagment.RealCanvasHeight;
                        }
                        else
                        {
                            startPos = endPos = 0.0;
                        }

                        // Both values below 1 means nothing lands on the canvas, so the rectangle
                        // is emptied.
                        if (startPos >= 1.0 || endPos >= 1.0)
                        {
                            if(_displayManagment.LaneDirection == LaneDisplayDirection.LeftToRight)
                            {
                                // In LeftToRight mode positions are mirrored within RealCanvasHeight;
                                // e.g. 100 on a height of 300 becomes 200.
                                startPos = _displayManagment.RealCanvasHeight - startPos;
                                endPos = _displayManagment.RealCanvasHeight - endPos;
                            }

                            // Min and Abs keep the height non-negative even when the mirroring
                            // above reverses their order.
                            DisplayCoords = new System.Windows.Rect(0, Math.Min(startPos, endPos), _displayManagment.CanvasWidth,
                            Math.Abs(startPos - endPos));
                        }
                        else
                        {
                            DisplayCoords = new System.Windows.Rect(0, 0, 0, 0);
                        }

                        // Returning here keeps the empty fallback below from overwriting the
                        // computed rectangle.
                        return;
                    }
                }
            }

            DisplayCoords = new System.Windows.Rect(0, 0, 0, 0);
        }

        /// <summary>
        /// Compare two LaneItem objects
        /// <summary>
        public int CompareTo(object obj)
        {
            int retVal = 1;

            if (obj != null)
            {
                if (obj is LaneItem)
                {
                    LaneItem item = obj as LaneItem;

                    double currentStart = LaneDefData.Start_LeftUpperOrigin;
                    // Throws if either item has null LaneDefData.
                    retVal = currentStart.CompareTo(item.LaneDefData.Start_LeftUpperOrigin);
                }
            }

            return retVal;
        }
    }

    /// <summary>
    /// maculature item, representing all info required to display data
    /// <summary>
    public class MaculatureItem
    {
        private DisplayManagement _displayManagment;

        /// <summary>
        /// Default Contructor
        /// <summary>
        public MaculatureItem() { }

        /// <summary>
        /// Contructor RewindMode
        /// <summary>
        public MaculatureItem(DisplayManagement dispManagement, string macuId, MaculatureAreaData macuData, bool isSelected)
        {
            _displayManagment = dispManagement;

            MacuId = macuId;

            MaculatureAreaData = macuData;

            UpdateDisplayCoords();
        }

        /// <summary>
        /// Contructor Edit Mode
        /// <summary>
        public MaculatureItem(DisplayManagement dispManagement, string macuId, double startAbs, double endAbs, bool isSelected)
        {
            _displayManagment = dispManagement;

            MacuId = macuId;

            MaculatureAreaData = null;

            AbsStartRewindCut = startAbs;

            AbsEndRewindCut = endAbs;

            UpdateDisplayCoords();
        }

        #region Public Properties
        /// <summary>
        /// Retrieves or sets Macu Identifier
        /// <summary>
        public string MacuId { get; set; }

        /// <summary>
        /// Retrieves or sets Start abs on edit mode
        /// <summary>
        public double AbsStartRewindCut { get; set; }

        /// <summary>
        /// Retrieves or sets End abs on edit mode
        /// <summary>
        public double AbsEndRewindCut { get; set; }

        /// <summary>
        /// Retrieves or sets maculature area data
        /// <summary>
        public MaculatureAreaData MaculatureAreaData { get; set; }

        /// <summary>
        /// Retrieves or sets rectangle slider 
        /// <summary>
        public System.Windows.Rect DisplayCoordsSlider { get; set; }

        /// <summary>
        /// Retrieves or sets rectangle Display coords
        /// <summary>
        public System.Windows.Rect DisplayCoordsRectangle { get; set; }
        #endregion // Public Properties

        /// <summary>
        /// update the display coords
        /// <summary>
        public void UpdateDisplayCoords()
        {
            if (_displayManagment != null)
            {
                if (_displayManagment.RollmapWidth > 1 && _displayManagment.RollmapHeight > 1)
                {
                    int startPos = 0;
                    int endPos = 0;

                    // Pixel positions are measured from the left scale offset, and rightOffset is
                    // the last usable pixel before the right scale.
                    int leftOffset = _displayManagment.DistLeftFirstScale;
                    int rightOffset = _displayManagment.RollmapWidth - _displayManagment.DistRightLastScale;

                    if (MaculatureAreaData != null)
                    {
                        if (_displayManagment.OperationMode == OperationMode.Edit)
                        {
                            // In Edit mode positions are scaled from the roll start with no zoom
                            // offset; e.g. 5000 at scale 10 plus offset 40 gives 540.
                            startPos = (int)(MaculatureAreaData.StartAbsPosition / _displayManagment.ImageScaleX) + leftOffset;
                            endPos = (int)(MaculatureAreaData.EndAbsPosition / _displayManagment.ImageScaleX) + leftOffset;
                        }
                        else if ((MaculatureAreaData.StartAbsPosition >= _displayManagment.ZoomXStartPos && MaculatureAreaData.StartAbsPosition <= _displayManagment.ZoomXEndPos) ||
                            (MaculatureAreaData.EndAbsPosition >= _displayManagment.ZoomXStartPos && MaculatureAreaData.EndAbsPosition <= _displayManagment.ZoomXEndPos) ||
                            (MaculatureAreaData.StartAbsPosition <= _displayManagment.ZoomXStartPos && MaculatureAreaData.EndAbsPosition >= _displayManagment.ZoomXEndPos))
                        {
                            // Mostramos las posiciones de macula
                            startPos = (int)((MaculatureAreaData.StartAbsPosition - _displayManagment.ZoomXStartPos) / _displayManagment.ImageScaleX) + leftOffset;
                            endPos = (int)((MaculatureAreaData.EndAbsPosition - _displayManagment.ZoomXStartPos) / _displayManagment.ImageScaleX) + leftOffset;
                        }
                        else
                        {
                            startPos = endPos = 0;
                        }
                    }
                    else
                    {
                        // The Edit constructor path always subtracts the zoom start, whatever the
                        // operation mode.
                        startPos = (int)((AbsStartRewindCut - _displayManagment.ZoomXStartPos) / _displayManagment.ImageScaleX) + leftOffset;
                        endPos = (int)((AbsEndRewindCut - _displayManagment.ZoomXStartPos) / _displayManagment.ImageScaleX) + leftOffset;
                    }

                    // Corregimos para que siempre se muestre la macula
                    if (endPos - startPos < 1)
                    {
                        int medPos = (startPos + endPos) / 2;
                        startPos = medPos - 1;
                        endPos = medPos + 1;
                    }

                    // Cortamos en caso de que se salga de los limites.
                    if (_displayManagment.OperationMode == OperationMode.Edit)
                    {
                        if (startPos < leftOffset)
                        {
                            startPos = leftOffset;
                        }

                        if (endPos > rightOffset)
                        {
                            endPos = rightOffset;
                        }
                    }

                    // A non-positive width after clamping resets both rectangles to empty below.
                    if (endPos - startPos > 0)
                    {
                        if (_displayManagment.MaculatureBackgroundHeight > 0 && _displayManagment.CanvasHeight - EmbeddedResources.ResourceReader.ReadInt(8660) > EmbeddedResources.ResourceReader.ReadInt(8664))
                        {
                            // The slider rectangle is only used in Edit mode and is cleared in
                            // every other mode.
                            if (_displayManagment.OperationMode == OperationMode.Edit)
                            {
                                DisplayCoordsSlider = new System.Windows.Rect(startPos, 0, endPos - startPos,
                                (_displayManagment.MaculatureBackgroundHeight - 4));
                            }
                            else
                            {
                                DisplayCoordsSlider = new System.Windows.Rect(0, 0, 0, 0);
                            }

                            DisplayCoordsRectangle = new System.Windows.Rect(startPos, EmbeddedResources.ResourceReader.ReadDouble(8712),
                                endPos - startPos, (_displayManagment.CanvasHeight - EmbeddedResources.ResourceReader.ReadInt(8720)));

                            return;
                        }
                    }
                }
            }

            DisplayCoordsRectangle = new System.Windows.Rect(0, 0, 0, 0);
            DisplayCoordsSlider = new System.Windows.Rect(0, 0, 0, 0);
        }
    }

    /// <summary>
    /// Item Data Type
    /// <summary>
    public enum ItemDataType
    {
        Measure,
        StartPos,
        SyncMarker,
        Undefined,
        Unknown,
        Defect,
        IdSys,
        // the measurements of the sporadic modules are placed as defects of their module
        SisData = Defect,
        IcmData = Defect,
        BarcodeData = Defect,
        SpectralData = Defect,
        RlmData = Defect,
    }

    /// <summary>
    /// Operation mode
    /// <summary>
    public enum OperationMode
    {
        Edit,
        Rewind,
        Undefined,
        OneCameraInspection,
        // The pieces and the screen name the two modes also by what is done in them: Edit shows
        // the whole reel on a widened canvas for inspecting and editing it, Rewind a window that
        // follows the rewinder's position.
        normal = Edit,
        InspectionMode = Edit,
        View = Edit,
        Classification = Edit,
        Rewinder = Rewind,
        offset = Rewind,
        ProductionReel = Rewind,
        EvaluationReel = Rewind,
        Production = Rewind,
        Maculature = Rewind,
        OperationModeOffline = Rewind
    }

    /// <summary>
    /// How the items place themselves: the whole reel from its start (OverView) or the zoom window
    /// (ZoomIn)
    /// <summary>
    public static class OperationModeStatus
    {
        public const OperationMode OverView = OperationMode.Edit;
        public const OperationMode ZoomIn = OperationMode.Rewind;
    }

    /// <summary>
    /// Line drawing type
    /// <summary>
    public enum RewinderLineType
    {
        Sync,
        ShiftedStop,
        undefined,
        DefectMarker,
        SelectedLane,
        VisibleLanes,
        Synchronisation = Sync
    }

    public enum MeasDataToShow
    {
        All,
        OnlyDefects,
        None,
        Undefined,
        GOODONLY,
        overdetections,
        NONE,
        ALWAYS = All,
        NEVER = None,
        no_data = None
    }

    public enum LaneDisplayDirection
    {
        LeftToRight,
        RightToLeft,
        Undefined,
        Normal,
        DownTop,
        BottomToUp = DownTop
    }

    /// <summary>
    /// Lane directions as the items name them
    /// <summary>
    public static class LaneDirection
    {
        public const LaneDisplayDirection BottomToUp = LaneDisplayDirection.BottomToUp;
    }

    /// <summary>
    /// Sync marker item, representing all info required to display data
    /// <summary>
    public class SyncMarkerItem
    {
        /// <summary>
        /// Positions depend on the display manager at the time UpdateDisplayCoords runs, so it must
        /// be called again after zoom or size changes.
        /// </summary>
        private DisplayManagement _displayManagment;

        /// <summary>
        /// Default Contructor
        /// <summary>
        public SyncMarkerItem() { }

        /// <summary>
        /// Contructor
        /// <summary>
        public SyncMarkerItem(DisplayManagement dispManagement, string id, MarkerData syncMarkerData, MarkerDefClass markerDefClass, bool isDisplayed)
        {
            _displayManagment = dispManagement;

            ID = id;

            SyncMarkerData = syncMarkerData;

            MarkerDefClass = markerDefClass;

            // IsDisplayed is stored but not used in the coordinate calculation.
            IsDisplayed = isDisplayed;

            UpdateDisplayCoords();
        }

        #region Public Properties
        /// <summary>
        /// Retrieves or sets the identifier
        /// <summary>
        public string ID { get; set; }

        /// <summary>
        /// Retrieves or sets sync marker data
        /// <summary>
        public MarkerData SyncMarkerData { get; set; }

        /// <summary>
        /// Retrieves or sets marker definition class
        /// <summary>
        public MarkerDefClass MarkerDefClass { get; set; }

        /// <summary>
        /// If displayed or not
        /// <summary>
        public bool IsDisplayed { get; set; }

        /// <summary>
        /// Retrieves or sets the Display coords
        /// <summary>
        public System.Windows.Rect DisplayCoords { get; set; }
        #endregion // Public Properties

        /// <summary>
        /// update the display coords
        /// <summary>
        public void UpdateDisplayCoords()
        {
            if (_displayManagment != null)
            {
                if (SyncMarkerData != null)
                {
                    int startXpos, endXpos, startYpos, endYpos;
                    startXpos = endXpos = startYpos = endYpos= 0;

                    int leftOffset = _displayManagment.DistLeftFirstScale;
                    int rightOffset = _displayManagment.RollmapWidth - _displayManagment.DistRightLastScale;

                    if (_displayManagment.OperationMode == OperationMode.Edit)
                    {
                        // A marker is one pixel wide; in Edit mode it is scaled from the roll
                        // start without any zoom offset.
                        startXpos = (int)(SyncMarkerData.AbsPosition / _displayManagment.ImageScaleX) + leftOffset;
                        endXpos = startXpos + 1;
                    }
                    else if (_displayManagment.OperationMode == OperationMode.Rewind)
                    {
                        startXpos = (int)((SyncMarkerData.AbsPosition - _displayManagment.ZoomXStartPos) / _displayManagment.ImageScaleX) + leftOffset;
                        endXpos = startXpos + 1;

                        // In Rewind mode a marker outside the scale offsets moves to x 0 with zero
                        // width, not to an empty rectangle.
                        if (startXpos < leftOffset || endXpos > rightOffset)
                        {
                            startXpos = endXpos = 0;
                        }
                    }

                    startYpos = 0;
                    // Height is 60% of the status background; e.g. 50 gives 30. A value that
                    // truncates to 0 gives an empty rectangle.
                    endYpos = (int)(_displayManagment.StatusBackgroundHeight * 0.6);

                    // Because startYpos is always 0, only the height decides whether a rectangle
                    // is drawn.
                    if (startYpos != 0 || endYpos != 0)
                    {
                        DisplayCoords = new System.Windows.Rect(startXpos, startYpos, Math.Abs(endXpos - startXpos),
                        Math.Abs(endYpos - startYpos));

                        return;
                    }
                    
                    DisplayCoords = new System.Windows.Rect(0, 0, 0, 0);
                    
                    return;
                }
            }

            DisplayCoords = new System.Windows.Rect(0, 0, 0, 0);
        }
    }
}
