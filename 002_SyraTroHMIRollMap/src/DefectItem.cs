/*
 * Holds one roll-map marker and turns its positions into a pixel rectangle on the map canvas. The
 * marker is a grouped defect, a sporadic module measurement (SIS, ICM, barcode, spectral colour or
 * RLM) or the start-position line. Each constructor records the item's kind, inspection module,
 * source data, level and status, and copies the start and end positions from that data. It then
 * ends by calling UpdateDisplayCoords, which reads the shared DisplayManagement settings: canvas
 * size, scales, zoom window, operation mode, lane direction, minimum widths and show filters.
 * UpdateDisplayCoords picks a drawing routine, which sets IsDisplayed from its filter and writes
 * DisplayCoords, where Rect(0,0,0,0) means nothing to draw. Nothing in the class recomputes by
 * itself, so coordinates reflect the display state at the last UpdateDisplayCoords call, and
 * CompareTo orders items by AbsStart.
 */
using System;
using System.Windows;
using SyraTro.Reel;

namespace SyraTro.HMI.RollMap
{
    /// <summary>
    /// Each constructor fills only the group of source-data properties that matches it. The other
    /// groups stay null, and each drawing routine checks its own group for null before drawing.
    /// </summary>
    public class DefectItem
    {
        /// <summary>
        /// Shared display settings, read again on every recalculation. It is null after the
        /// parameterless constructor, and then UpdateDisplayCoords only produces an empty
        /// rectangle.
        /// </summary>
        private DisplayManagement _displayManagment;

        // constructor

        public DefectItem()
        {

            // Builds an item with no display settings and no source data. No coordinates are
            // computed here, so DisplayCoords keeps the default all-zero Rect until a caller sets
            // things up.
            ItemDataType = ItemDataType.Unknown;
            InspectModule = InspectionModules.inspectionmoduletc;

        }

        // defect item instantiation constructor

        public DefectItem(DisplayManagement dispManagement, string defectGroupId, DefectGroupDataByUseArea defectData, LaneDefData laneData, InspectionDefClass inspectionDefClass, ushort defectLevel, string laneId, DefectData.DefectStatusType defectStatus, bool isSkipped, bool isHandled)
        {

            // Every field is assigned before UpdateDisplayCoords runs last. The calculation reads
            // ItemDataType, InspectModule, DefectGroupData and LaneId, so calling it earlier would
            // work on unset values.
            _displayManagment = dispManagement;


            // Together these two values send UpdateDisplayCoords to UpdateTCDisplayCoords.
            ItemDataType = ItemDataType.Defect;
            InspectModule = InspectionModules.inspectionmoduletc;

            DefectItemId = defectGroupId;
            DefectGroupData = defectData;
            InspectionDefClass = inspectionDefClass;

            DefectLevel = defectLevel;

            LaneId = laneId;

            DefectStatus = defectStatus;
            IsSkipped = isSkipped;
            IsHandled = isHandled;
            // With null defect data, AbsStart and AbsEnd stay 0. The tc routine then returns an
            // empty rectangle because it checks DefectGroupData itself.
            if (defectData != null)
            {
                AbsStart = defectData.AbsStart;
                AbsEnd = defectData.AbsEnd;
            }
            UpdateDisplayCoords();

        }

        // sis item instantiation constructor
        
        public DefectItem(DisplayManagement dispManagement, string sisMeasureId, SisModuleData moduleData, SisMeasureData measureData, ushort defectLevel)
        {
            // Sporadic module items start as neither skipped nor handled, and their status comes
            // from the measurement. The level passed in decides which filter setting shows them.
            _displayManagment = dispManagement;

            ItemDataType = ItemDataType.SisData;
            InspectModule = InspectionModules.inspectionmoduleSIS;

            DefectItemId = sisMeasureId;
            SisModuleData = moduleData;
            SisMeasureData = measureData;

            DefectLevel = defectLevel;

            DefectStatus = measureData.Status();
            IsSkipped = false;
            IsHandled = false;
            
            if (measureData != null)
            {
                // These copies feed CompareTo; the SIS drawing routine reads the positions again
                // from SisMeasureData rather than from AbsStart and AbsEnd.
                AbsStart = measureData.AbsStartPosition;
                AbsEnd = measureData.AbsEndPosition;
            }
            UpdateDisplayCoords();
        }

        // icm item instantiation constructor
        
        public DefectItem(DisplayManagement dispManagement, string icmMeasureId, IcmModuleData moduleData, IcmMeasureData measureData, ushort defectLevel)
        {
            // Follows the SIS constructor step for step, filling only IcmModuleData and
            // IcmMeasureData.
            _displayManagment = dispManagement;

            ItemDataType = ItemDataType.IcmData;
            InspectModule = InspectionModules.inspectionmoduleICM;

            DefectItemId = icmMeasureId;
            IcmModuleData = moduleData;
            IcmMeasureData = measureData;

            DefectLevel = defectLevel;

            DefectStatus = measureData.Status();
            IsSkipped = false;
            IsHandled = false;

            if (measureData != null)
            {
                AbsStart = measureData.AbsStartPosition;
                AbsEnd = measureData.AbsEndPosition;
            }
            UpdateDisplayCoords();
        }

        // barcodes item instantiation constructor
        
        public DefectItem(DisplayManagement dispManagement, string bcMeasureId, BarcodeModuleData moduleData, BarcodeMeasureData measureData, ushort defectLevel)
        {
            // Follows the SIS constructor step for step, filling only the barcode module and
            // measurement properties.
            _displayManagment = dispManagement;

            ItemDataType = ItemDataType.BarcodeData;
            InspectModule = InspectionModules.inspectionmoduleBarCodes;


            DefectItemId = bcMeasureId;
            BarcodeModuleData = moduleData;
            BarcodeMeasureData = measureData;

            DefectLevel = defectLevel;

            DefectStatus = measureData.Status();
            IsSkipped = false;
            IsHandled = false;

            if (measureData != null)
            {
                AbsStart = measureData.AbsStartPosition;
                AbsEnd = measureData.AbsEndPosition;
            }
            UpdateDisplayCoords();
        }

        // spectral color checking instantiation constructor

        public DefectItem(DisplayManagement dispManagement, string bcMeasureId, SpectralColorModuleData moduleData, SpectralColorMeasureData measureData, ushort defectLevel)
        {
            // The spectral colour item uses the IncoCheck module value, so the
            // SporadicIncoCheckDataToShow setting is the filter that governs it.
            _displayManagment = dispManagement;

            ItemDataType = ItemDataType.SpectralData;
            InspectModule = InspectionModules.inspectionmoduleIncoCheck;


            DefectItemId = bcMeasureId;
            SpectralColorModuleData = moduleData;
            SpectralColorMeasureData = measureData;

            DefectLevel = defectLevel;

            DefectStatus = measureData.Status();
            IsSkipped = false;
            IsHandled = false;

            if (measureData != null)
            {
                AbsStart = measureData.AbsStartPosition;
                AbsEnd = measureData.AbsEndPosition;
            }
            UpdateDisplayCoords();
        }

        // roll ligth map item instantiation constructor

        public DefectItem(DisplayManagement dispManagement, string rlmMeasureId, RlmModuleData moduleData, RlmMeasureData measureData, ushort defectLevel)
        {
            // Follows the SIS constructor step for step, filling only RlmModuleData and
            // RlmMeasureData.
            _displayManagment = dispManagement;

            ItemDataType = ItemDataType.RlmData;
            InspectModule = InspectionModules.inspectionmoduleRLM;

            DefectItemId = rlmMeasureId;
            RlmModuleData = moduleData;
            RlmMeasureData = measureData;

            DefectLevel = defectLevel;

            DefectStatus = measureData.Status();
            IsSkipped = false;
            IsHandled = false;

            if (measureData != null)
            {
                AbsStart = measureData.AbsStartPosition;
                AbsEnd = measureData.AbsEndPosition;
            }
            UpdateDisplayCoords();
        }

        // start position instantiation constructor

        public DefectItem(DisplayManagement dispManagement, double offset)
        {
            // A start-position marker is a single point. AbsStart and AbsEnd both take the offset,
            // so its drawn width comes entirely from MinStartposRectWidth. Id, level, lane and
            // status keep their default values.
            _displayManagment = dispManagement;

            ItemDataType = ItemDataType.StartPos;

            InspectModule = InspectionModules.inspectionmoduletc;

            AbsStart = AbsEnd = offset;

            UpdateDisplayCoords();
        }

        // data

        public ItemDataType ItemDataType { get; set; }

        /// <summary>
        /// Item types as the display management names them, and the defect levels it gives the
        /// sporadic measurements: an error or exceeded measurement is critical (level 5), one
        /// within its specification simple (level 0).
        /// </summary>
        public static class DefectItemDataType
        {
            public const SyraTro.HMI.RollMap.ItemDataType Defect = SyraTro.HMI.RollMap.ItemDataType.Defect;
            public const SyraTro.HMI.RollMap.ItemDataType Startposition = SyraTro.HMI.RollMap.ItemDataType.StartPos;
            public const ushort ModuleErrorOrExceededM = 5;
            public const ushort SisSpecification = 0;
            public const ushort IcmSpecification = 0;
            public const ushort BarcodeSpecification = 0;
            public const ushort IncoCheckSpecification = 0;
            public const ushort RlmSpecification = 0;
        }
        /// <summary>
        /// When ItemDataType is Defect, this value selects which drawing routine
        /// UpdateDisplayCoords calls.
        /// </summary>
        public InspectionModules InspectModule { get; set; }
        public string DefectItemId { get; set; }
        /// <summary>
        /// Positions along the roll, in the same units as ZoomXStartPos since the routines subtract
        /// one from the other. They may arrive in either order, because every routine takes their
        /// min and max.
        /// </summary>
        public double AbsStart { get; set; }
        public double AbsEnd { get; set; }
        public DefectGroupDataByUseArea DefectGroupData { get; set; }
        public InspectionDefClass InspectionDefClass { get; set; }
        public SisModuleData SisModuleData { get; set; }
        public SisMeasureData SisMeasureData { get; set; }
        public IcmModuleData IcmModuleData { get; set; }
        public IcmMeasureData IcmMeasureData { get; set; }
        public BarcodeModuleData BarcodeModuleData { get; set; }
        public BarcodeMeasureData BarcodeMeasureData { get; set; }
        public SpectralColorModuleData SpectralColorModuleData { get; set; }
        public SpectralColorMeasureData SpectralColorMeasureData { get; set; }
        public RlmModuleData RlmModuleData { get; set; }
        public RlmMeasureData RlmMeasureData { get; set; }
        /// <summary>
        /// For sporadic items, 0 and 5 choose the filter rule and any other value is shown whatever
        /// the filter says. The tc routine does not read it.
        /// </summary>
        public ushort DefectLevel { get; set; }
        /// <summary>
        /// Key into the display's LaneItemList. A grouped defect whose lane is not listed gets an
        /// empty rectangle.
        /// </summary>
        public string LaneId { get; set; }

        /// <summary>
        /// Canvas rectangle in pixels. X comes from the along-roll positions and Y from the cross
        /// extent, and Rect(0,0,0,0) stands for nothing to draw.
        /// </summary>
        public Rect DisplayCoords { get; set; }
        /// <summary>
        /// Set at the last recalculation from the show filters and the zoom window, separately from
        /// DisplayCoords. An item can therefore have IsDisplayed true and an empty rectangle, for
        /// example a start marker outside zoom mode.
        /// </summary>
        public bool IsDisplayed { get; set; }

        public DefectData.DefectStatusType DefectStatus { get; set; }
        public bool IsSkipped { get; set; }
        public bool IsHandled { get; set; }

        // methods
        public void UpdateDisplayCoords()
        {
            // This guard covers every private routine below, none of which checks
            // _displayManagment for null. A missing manager, or a canvas with zero width or
            // height, gives an empty rectangle and leaves IsDisplayed as it was.
            if ((_displayManagment != null) && (_displayManagment.CanvasWidth > 0) && (_displayManagment.CanvasHeight > 0))
            {
                // ItemDataType picks the family, and for Defect items InspectModule then picks the
                // routine. A combination with no case leaves DisplayCoords unchanged.
                switch (ItemDataType)
                {
                    case ItemDataType.Defect:
                        switch (InspectModule)
                        {
                            case InspectionModules.inspectionmoduletc:
                                UpdateTCDisplayCoords();
                                break;
                            case InspectionModules.inspectionmoduleSIS:
                                UpdateSISDisplayCoords();
                                break;
                            case InspectionModules.inspectionmoduleICM:
                                UpdateICMDisplayCoords();
                                break;
                            case InspectionModules.inspectionmoduleBarCodes:
                                UpdateBCDisplayCoords();
                                break;
                            case InspectionModules.inspectionmoduleIncoCheck:
                                UpdateIncoCheckDisplayCoords();
                                break;
                            case InspectionModules.inspectionmoduleRLM:
                                UpdateRLMDisplayCoords();
                                break;
                        }
                        break;
                    case ItemDataType.StartPos:
                        UpdateStartPosDisplayCoords();
                        break;
                    default:  // do nothing
                        break;
                }
            }
            else
            {
                DisplayCoords = new Rect(0, 0, 0, 0);
            }
        }

        /// <summary>
        /// Draws a grouped defect. Visibility comes from the TC filter, X from the defect's
        /// along-roll extent in the current mode, and Y from its Left and Right extent clipped to
        /// the Y zoom window. It needs DefectGroupData and a lane present in LaneItemList.
        /// </summary>
        private void UpdateTCDisplayCoords()
        {

            if ( (DefectGroupData != null) && (_displayManagment.LaneItemList.ContainsKey(LaneId)))
            {
                int iPosRectX = 0, iPosRectX2 = 0, iPosRectY = 0, iPosRectY2 = 0;
                double dULx, dUry;

                // Shown only under BothTCUnknownData or OnlyDefectDataIsShown. The Y window checks
                // further down can still switch it off.
                IsDisplayed =  ((_displayManagment.TCDataToShow == DisplayManagement.TCDataIsShownStatus.BothTCUnknownData ||
                                (_displayManagment.TCDataToShow == DisplayManagement.TCDataIsShownStatus.OnlyDefectDataIsShown))) ? true : false;

                int distFromLeftBorderToFirstScale = _displayManagment.DistLeftFirstScale;
                // Overview maps the whole roll from 0, while zoom subtracts ZoomXStartPos first.
                // Example in zoom: AbsStart 2500, AbsEnd 2000, ZoomXStartPos 1000, ImageScaleX 10,
                // DistLeftFirstScale 40 gives X = (2000-1000)/10+40 = 140 and X2 = 190. In any
                // other mode both stay 0.
                if (_displayManagment.OperationMode == OperationModeStatus.OverView)
                {
                    iPosRectX = (int)(System.Math.Min(DefectGroupData.AbsStart, DefectGroupData.AbsEnd) / _displayManagment.ImageScaleX) + distFromLeftBorderToFirstScale;
                    iPosRectX2 = (int)(System.Math.Max(DefectGroupData.AbsStart, DefectGroupData.AbsEnd) / _displayManagment.ImageScaleX) + distFromLeftBorderToFirstScale;
                }
                else if (_displayManagment.OperationMode == OperationModeStatus.ZoomIn)
                {
                    iPosRectX = (int)((System.Math.Min(DefectGroupData.AbsStart, DefectGroupData.AbsEnd) - _displayManagment.ZoomXStartPos) / _displayManagment.ImageScaleX) + distFromLeftBorderToFirstScale;
                    iPosRectX2 = (int)((System.Math.Max(DefectGroupData.AbsStart, DefectGroupData.AbsEnd) - _displayManagment.ZoomXStartPos) / _displayManagment.ImageScaleX) + distFromLeftBorderToFirstScale;
                }
                // Widens a narrow defect around its centre. Example: X 140, X2 142,
                // MinProportionalRectWidth 10 gives centre 141, so 136 to 146. Halving is integer
                // division, so an odd minimum comes out one pixel short: 7 yields width 6.
                if (iPosRectX2 - iPosRectX < _displayManagment.MinProportionalRectWidth)
                {
                    int iCenteredvalue = (iPosRectX + iPosRectX2) / 2;
                    iPosRectX = iCenteredvalue - _displayManagment.MinProportionalRectWidth / 2;
                    iPosRectX2 = iCenteredvalue + _displayManagment.MinProportionalRectWidth / 2;
                }
                iPosRectY = iPosRectY2 = DisplayManagement.DefaultPosValue;
                dULx = DefectGroupData.Left;
                dUry = DefectGroupData.Right;
                // Hidden when the defect lies wholly before ZoomYStartPos (a right edge equal to
                // the start still counts as before) or wholly at or past ZoomYEndPos with its
                // right edge beyond it.
                if(((dULx < _displayManagment.ZoomYStartPos) && (dUry <= _displayManagment.ZoomYStartPos)) || 
                   ((dULx >= _displayManagment.ZoomYEndPos) && (dUry > _displayManagment.ZoomYEndPos)))
                {
                    // With both edges zeroed, the rows below become -ZoomYStartPos/ImageScaleY.
                    // When ZoomYStartPos is 0 that is 0 and 0, which the empty-rectangle branch
                    // catches.
                    dULx = 0;
                    dUry = 0;
                    IsDisplayed = false;
                }
                else
                {
                    // A partly visible defect is clipped to the window. Example: window 100 to
                    // 500, Left 80, Right 150 becomes 100 to 150, and with ImageScaleY 2 the pixel
                    // rows are 0 and 25.
                    dULx = System.Math.Max(dULx, _displayManagment.ZoomYStartPos);
                    dUry = System.Math.Min(dUry, _displayManagment.ZoomYEndPos);
                }
                iPosRectY = (int)((dULx - _displayManagment.ZoomYStartPos) / _displayManagment.ImageScaleY);
                iPosRectY2 = (int)((dUry - _displayManagment.ZoomYStartPos) / _displayManagment.ImageScaleY);
                // Bottom-to-up lanes mirror Y around RealCanvasHeight and then reorder the pair.
                // Continuing the example with RealCanvasHeight 400: rows 0 and 25 become 400 and
                // 375, so Y is 375 and Y2 is 400.
                if (_displayManagment.LaneDirection == LaneDirection.BottomToUp)
                {
                    int iPosRectY_Temp2;
                    int iPosRectY2_Temp2;
                    iPosRectY_Temp2 = (iPosRectY - _displayManagment.RealCanvasHeight) * -1;
                    iPosRectY2_Temp2 = (iPosRectY2 - _displayManagment.RealCanvasHeight) * -1;
                    iPosRectY = System.Math.Min(iPosRectY_Temp2, iPosRectY2_Temp2);
                    iPosRectY2 = System.Math.Max(iPosRectY_Temp2, iPosRectY2_Temp2);
                }
                // Both rows at 0 means there is no cross extent on screen, so the defect is hidden
                // and its rectangle emptied.
                if ( ! ((iPosRectY == 0) && (iPosRectY2 == 0)))
                {
                    // Y uses the same minimum and centring as X, so even a very thin defect is
                    // drawn at least MinProportionalRectWidth tall.
                    if (iPosRectY2 - iPosRectY < _displayManagment.MinProportionalRectWidth)
                    {
                        int iCenteredvalue2 = (iPosRectY + iPosRectY2) / 2;
                        iPosRectY = iCenteredvalue2 - _displayManagment.MinProportionalRectWidth / 2;
                        iPosRectY2 = iCenteredvalue2 + _displayManagment.MinProportionalRectWidth / 2;
                    }
                    // Abs keeps width and height non-negative. System.Windows.Rect requires this,
                    // and its constructor throws on a negative size.
                    DisplayCoords = new Rect(iPosRectX, iPosRectY, System.Math.Abs(iPosRectX2 - iPosRectX), System.Math.Abs(iPosRectY2 - iPosRectY));
                }
                else
                {
                    DisplayCoords = new Rect(0, 0, 0, 0);
                    IsDisplayed = false;
                }
            }
            else
            {
                // Missing group data or an unlisted lane: nothing is drawn, and IsDisplayed is not
                // touched.
                DisplayCoords = new Rect(0, 0, 0, 0);
            }
        }

        /// <summary>
        /// Draws a sporadic SIS measurement. Unlike the tc routine, it computes coordinates only in
        /// overview mode and does not subtract ZoomXStartPos. In any other mode the rectangle is
        /// empty.
        /// </summary>
        private void UpdateSISDisplayCoords()
        {
            if ((SisModuleData != null) && (SisMeasureData != null))
            {
                int iPosRectX = 0, iPosRectX2 = 0, iPosRectY = 0, iPosRectY2 = 0;
                double dULx = DisplayManagement.DefaultPosValue, dURx = DisplayManagement.DefaultPosValue;
                SectionXExtend theDefectExtent;

                // Level 0 is shown only under SporadicSimpleDefectIsShown. Level 5 is shown under
                // that setting or under OnlySporadicCriticalIsShown, so the simple setting shows
                // both levels.
                if (DefectLevel == 0)
                {
                    IsDisplayed = (_displayManagment.SporadicSISDataToShow == DisplayManagement.SporadicSISIsShownStatus.SporadicSimpleDefectIsShown)
                                      ? true : false;
                }
                else if (DefectLevel == 5)
                {
                    IsDisplayed = (_displayManagment.SporadicSISDataToShow == DisplayManagement.SporadicSISIsShownStatus.SporadicSimpleDefectIsShown ||
                                   _displayManagment.SporadicSISDataToShow == DisplayManagement.SporadicSISIsShownStatus.OnlySporadicCriticalIsShown)
                                      ? true : false;
                }
                else
                {
                    IsDisplayed = true;
                }

                int distFromLeftBorderToFirstScale = _displayManagment.DistLeftFirstScale;
                if (_displayManagment.OperationMode == OperationModeStatus.OverView)
                {
                    // X comes from the measurement itself. The min and max pair accepts start and
                    // end in either order.
                    iPosRectX = (int)(System.Math.Min(SisMeasureData.AbsStartPosition, SisMeasureData.AbsEndPosition) / _displayManagment.ImageScaleX) + distFromLeftBorderToFirstScale;
                    iPosRectX2 = (int)(System.Math.Max(SisMeasureData.AbsStartPosition, SisMeasureData.AbsEndPosition) / _displayManagment.ImageScaleX) + distFromLeftBorderToFirstScale;
                    if (iPosRectX2 - iPosRectX < _displayManagment.MinProportionalRectWidth)
                    {
                        int iCenteredvalue = (iPosRectX + iPosRectX2) / 2;
                        iPosRectX = iCenteredvalue - _displayManagment.MinProportionalRectWidth / 2; 
                        iPosRectX2 = iCenteredvalue + _displayManagment.MinProportionalRectWidth / 2;
                    }
                    iPosRectY = iPosRectY2 = DisplayManagement.DefaultPosValue;
                    // The cross extent comes from SectionX_UpperLeftOrigin and is sorted with Min
                    // and Max, so a reversed Left and Right pair still gives a positive span.
                    theDefectExtent = SisMeasureData.SectionX_UpperLeftOrigin();
                    dULx = System.Math.Min(theDefectExtent.Left,theDefectExtent.Right);
                    dURx = System.Math.Max(theDefectExtent.Left,theDefectExtent.Right);
                    // Same window test and clipping as the tc routine. A measurement wholly
                    // outside the Y window is hidden regardless of its level.
                    if(((dULx < _displayManagment.ZoomYStartPos) && (dURx <= _displayManagment.ZoomYStartPos)) || 
                       ((dULx >= _displayManagment.ZoomYEndPos) && (dURx > _displayManagment.ZoomYEndPos)))
                    {
                        dULx = 0;
                        dURx = 0;
                        IsDisplayed = false;
                    }
                    else
                    {
                        dULx = System.Math.Max(dULx, _displayManagment.ZoomYStartPos);
                        dURx = System.Math.Min(dURx, _displayManagment.ZoomYEndPos);
                    }
                    iPosRectY = (int)((dULx - _displayManagment.ZoomYStartPos) / _displayManagment.ImageScaleY);
                    iPosRectY2 = (int)((dURx - _displayManagment.ZoomYStartPos) / _displayManagment.ImageScaleY);
                    if (_displayManagment.LaneDirection == LaneDirection.BottomToUp)
                    {
                        int iPosRectY_Temp2;
                        int iPosRectY2_Temp2;
                        iPosRectY_Temp2 = (iPosRectY - _displayManagment.RealCanvasHeight) * -1;
                        iPosRectY2_Temp2 = (iPosRectY2 - _displayManagment.RealCanvasHeight) * -1;
                        iPosRectY = System.Math.Min(iPosRectY_Temp2, iPosRectY2_Temp2);
                        iPosRectY2 = System.Math.Max(iPosRectY_Temp2, iPosRectY2_Temp2);
                    }
                    // In this routine the zero-zero case only empties the rectangle. IsDisplayed
                    // keeps whatever the level filter or the window test set.
                    if ( ! ((iPosRectY == 0) && (iPosRectY2 == 0)))
                    {
                        if (iPosRectY2 - iPosRectY < _displayManagment.MinProportionalRectWidth)
                        {
                            int iCenteredvalue2 = (iPosRectY + iPosRectY2) / 2;
                            iPosRectY = iCenteredvalue2 - _displayManagment.MinProportionalRectWidth / 2; 
                            iPosRectY2 = iCenteredvalue2 + _displayManagment.MinProportionalRectWidth / 2;
                        }
                        DisplayCoords = new Rect(iPosRectX, iPosRectY, System.Math.Abs(iPosRectX2 - iPosRectX), System.Math.Abs(iPosRectY2 - iPosRectY));
                    }
                    else
                    {
                        DisplayCoords = new Rect(0, 0, 0, 0);
                    }
                }
                else
                {
                    DisplayCoords = new Rect(0, 0, 0, 0);
                }
            }
            else
            {
                DisplayCoords = new Rect(0, 0, 0, 0);
            }
        } // end method

        /// <summary>
        /// Draws a sporadic ICM measurement using the same steps as the SIS routine, with
        /// IcmMeasureData and the SporadicICMDataToShow filter. It also draws only in overview
        /// mode.
        /// </summary>
        private void UpdateICMDisplayCoords()
        {
            if ((IcmModuleData != null) && (IcmMeasureData != null))
            {
                int iPosRectX = 0, iPosRectX2 = 0, iPosRectY = 0, iPosRectY2 = 0;
                double dULx = DisplayManagement.DefaultPosValue, dURx = DisplayManagement.DefaultPosValue;
                SectionXExtend theDefectExtent;

                // A level other than 0 or 5 bypasses the ICM filter and is always shown, unless
                // the Y window test hides it.
                if (DefectLevel == 0)
                {
                    IsDisplayed = (_displayManagment.SporadicICMDataToShow == DisplayManagement.SporadicICMIsShownStatus.SporadicSimpleDefectIsShown)
                                      ? true : false;
                }
                else if (DefectLevel == 5)
                {
                    IsDisplayed = (_displayManagment.SporadicICMDataToShow == DisplayManagement.SporadicICMIsShownStatus.SporadicSimpleDefectIsShown ||
                                   _displayManagment.SporadicICMDataToShow == DisplayManagement.SporadicICMIsShownStatus.OnlySporadicCriticalIsShown)
                                      ? true : false;
                }
                else
                {
                    IsDisplayed = true;
                }

                int distFromLeftBorderToFirstScale = _displayManagment.DistLeftFirstScale;
                if (_displayManagment.OperationMode == OperationModeStatus.OverView)
                {
                    iPosRectX = (int)(System.Math.Min(IcmMeasureData.AbsStartPosition, IcmMeasureData.AbsEndPosition) / _displayManagment.ImageScaleX) + distFromLeftBorderToFirstScale;
                    iPosRectX2 = (int)(System.Math.Max(IcmMeasureData.AbsStartPosition, IcmMeasureData.AbsEndPosition) / _displayManagment.ImageScaleX) + distFromLeftBorderToFirstScale;
                    // Example: positions 3000 and 3004, ImageScaleX 10, DistLeftFirstScale 40.
                    // Both map to 340 because the int cast truncates 300.4, so with
                    // MinProportionalRectWidth 8 the marker spans 336 to 344.
                    if (iPosRectX2 - iPosRectX < _displayManagment.MinProportionalRectWidth)
                    {
                        int iCenteredvalue = (iPosRectX + iPosRectX2) / 2;
                        iPosRectX = iCenteredvalue - _displayManagment.MinProportionalRectWidth / 2;
                        iPosRectX2 = iCenteredvalue + _displayManagment.MinProportionalRectWidth / 2;
                    }
                    iPosRectY = iPosRectY2 = DisplayManagement.DefaultPosValue;
                    // The extent is taken in upper-left-origin form, which matches rows counted
                    // downward from ZoomYStartPos.
                    theDefectExtent = IcmMeasureData.SectionX_UpperLeftOrigin();
                    dULx = System.Math.Min(theDefectExtent.Left,theDefectExtent.Right);
                    dURx = System.Math.Max(theDefectExtent.Left,theDefectExtent.Right);
                    if(((dULx < _displayManagment.ZoomYStartPos) && (dURx <= _displayManagment.ZoomYStartPos)) || 
                       ((dULx >= _displayManagment.ZoomYEndPos) && (dURx > _displayManagment.ZoomYEndPos)))
                    {
                        dULx = 0;
                        dURx = 0;
                        IsDisplayed = false;
                    }
                    else
                    {
                        dULx = System.Math.Max(dULx, _displayManagment.ZoomYStartPos);
                        dURx = System.Math.Min(dURx, _displayManagment.ZoomYEndPos);
                    }
                    iPosRectY = (int)((dULx - _displayManagment.ZoomYStartPos) / _displayManagment.ImageScaleY);
                    iPosRectY2 = (int)((dURx - _displayManagment.ZoomYStartPos) / _displayManagment.ImageScaleY);
                    // Example: with RealCanvasHeight 300, rows 40 and 60 become 260 and 240,
                    // reordered to 240 and 260.
                    if (_displayManagment.LaneDirection == LaneDirection.BottomToUp)
                    {
                        int iPosRectY_Temp2;
                        int iPosRectY2_Temp2;
                        iPosRectY_Temp2 = (iPosRectY - _displayManagment.RealCanvasHeight) * -1;
                        iPosRectY2_Temp2 = (iPosRectY2 - _displayManagment.RealCanvasHeight) * -1;
                        iPosRectY = System.Math.Min(iPosRectY_Temp2, iPosRectY2_Temp2);
                        iPosRectY2 = System.Math.Max(iPosRectY_Temp2, iPosRectY2_Temp2);
                    }
                    if ( ! ((iPosRectY == 0) && (iPosRectY2 == 0)))
                    {
                        if (iPosRectY2 - iPosRectY < _displayManagment.MinProportionalRectWidth)
                        {
                            int iCenteredvalue2 = (iPosRectY + iPosRectY2) / 2;
                            iPosRectY = iCenteredvalue2 - _displayManagment.MinProportionalRectWidth / 2; 
                            iPosRectY2 = iCenteredvalue2 + _displayManagment.MinProportionalRectWidth / 2;
                        }
                        DisplayCoords = new Rect(iPosRectX, iPosRectY, System.Math.Abs(iPosRectX2 - iPosRectX), System.Math.Abs(iPosRectY2 - iPosRectY));
                    }
                    else
                    {
                        DisplayCoords = new Rect(0, 0, 0, 0);
                    }
                }
                else
                {
                    DisplayCoords = new Rect(0, 0, 0, 0);
                }
            }
            else
            {
                DisplayCoords = new Rect(0, 0, 0, 0);
            }
        } // end method

        /// <summary>
        /// Draws a sporadic barcode measurement using the same steps as the SIS routine, with
        /// BarcodeMeasureData and the SporadicBarcodeDataToShow filter. It draws only in overview
        /// mode.
        /// </summary>
        private void UpdateBCDisplayCoords()
        {
            if ((BarcodeModuleData != null) && (BarcodeMeasureData != null))
            {
                int iPosRectX = 0, iPosRectX2 = 0, iPosRectY = 0, iPosRectY2 = 0;
                double dULx = DisplayManagement.DefaultPosValue, dURx = DisplayManagement.DefaultPosValue;
                SectionXExtend theDefectExtent;

                if (DefectLevel == 0)
                {
                    // Under OnlySporadicCriticalIsShown, a level 0 barcode result is hidden while
                    // a level 5 one stays visible.
                    IsDisplayed = (_displayManagment.SporadicBarcodeDataToShow == DisplayManagement.SporadicBarcodeIsShownStatus.SporadicSimpleDefectIsShown)
                                      ? true : false;
                }
                else if (DefectLevel == 5)
                {
                    IsDisplayed = (_displayManagment.SporadicBarcodeDataToShow == DisplayManagement.SporadicBarcodeIsShownStatus.SporadicSimpleDefectIsShown ||
                                   _displayManagment.SporadicBarcodeDataToShow == DisplayManagement.SporadicBarcodeIsShownStatus.OnlySporadicCriticalIsShown)
                                      ? true : false;
                }
                else
                {
                    IsDisplayed = true;
                }

                int distFromLeftBorderToFirstScale = _displayManagment.DistLeftFirstScale;
                if (_displayManagment.OperationMode == OperationModeStatus.OverView)
                {
                    // The int cast truncates toward zero, so a position of 2049 with ImageScaleX
                    // 10 lands on pixel 204 plus the left scale distance, not 205.
                    iPosRectX = (int)(System.Math.Min(BarcodeMeasureData.AbsStartPosition, BarcodeMeasureData.AbsEndPosition) / _displayManagment.ImageScaleX) + distFromLeftBorderToFirstScale;
                    iPosRectX2 = (int)(System.Math.Max(BarcodeMeasureData.AbsStartPosition, BarcodeMeasureData.AbsEndPosition) / _displayManagment.ImageScaleX) + distFromLeftBorderToFirstScale;
                    if (iPosRectX2 - iPosRectX < _displayManagment.MinProportionalRectWidth)
                    {
                        int iCenteredvalue = (iPosRectX + iPosRectX2) / 2;
                        iPosRectX = iCenteredvalue - _displayManagment.MinProportionalRectWidth / 2;
                        iPosRectX2 = iCenteredvalue + _displayManagment.MinProportionalRectWidth / 2;
                    }
                    iPosRectY = iPosRectY2 = DisplayManagement.DefaultPosValue;
                    theDefectExtent = BarcodeMeasureData.SectionX_UpperLeftOrigin();
                    dULx = System.Math.Min(theDefectExtent.Left,theDefectExtent.Right);
                    dURx = System.Math.Max(theDefectExtent.Left,theDefectExtent.Right);
                    if(((dULx < _displayManagment.ZoomYStartPos) && (dURx <= _displayManagment.ZoomYStartPos)) || 
                       ((dULx >= _displayManagment.ZoomYEndPos) && (dURx > _displayManagment.ZoomYEndPos)))
                    {
                        dULx = 0;
                        dURx = 0;
                        IsDisplayed = false;
                    }
                    else
                    {
                        dULx = System.Math.Max(dULx, _displayManagment.ZoomYStartPos);
                        dURx = System.Math.Min(dURx, _displayManagment.ZoomYEndPos);
                    }
                    // Rows are counted from the Y window start, so the first row of the window is
                    // pixel 0.
                    iPosRectY = (int)((dULx - _displayManagment.ZoomYStartPos) / _displayManagment.ImageScaleY);
                    iPosRectY2 = (int)((dURx - _displayManagment.ZoomYStartPos) / _displayManagment.ImageScaleY);
                    if (_displayManagment.LaneDirection == LaneDirection.BottomToUp)
                    {
                        int iPosRectY_Temp2;
                        int iPosRectY2_Temp2;
                        iPosRectY_Temp2 = (iPosRectY - _displayManagment.RealCanvasHeight) * -1;
                        iPosRectY2_Temp2 = (iPosRectY2 - _displayManagment.RealCanvasHeight) * -1;
                        iPosRectY = System.Math.Min(iPosRectY_Temp2, iPosRectY2_Temp2);
                        iPosRectY2 = System.Math.Max(iPosRectY_Temp2, iPosRectY2_Temp2);
                    }
                    if ( ! ((iPosRectY == 0) && (iPosRectY2 == 0)))
                    {
                        if (iPosRectY2 - iPosRectY < _displayManagment.MinProportionalRectWidth)
                        {
                            int iCenteredvalue2 = (iPosRectY + iPosRectY2) / 2;
                            iPosRectY = iCenteredvalue2 - _displayManagment.MinProportionalRectWidth / 2; 
                            iPosRectY2 = iCenteredvalue2 + _displayManagment.MinProportionalRectWidth / 2;
                        }
                        // The rectangle keeps the widened X span even when only a clipped part of
                        // the cross extent is visible.
                        DisplayCoords = new Rect(iPosRectX, iPosRectY, System.Math.Abs(iPosRectX2 - iPosRectX), System.Math.Abs(iPosRectY2 - iPosRectY));
                    }
                    else
                    {
                        DisplayCoords = new Rect(0, 0, 0, 0);
                    }
                }
                else
                {
                    DisplayCoords = new Rect(0, 0, 0, 0);
                }
            }
            else
            {
                DisplayCoords = new Rect(0, 0, 0, 0);
            }
        } // end method

        /// <summary>
        /// Draws a spectral colour measurement using the same steps as the SIS routine, with
        /// SpectralColorMeasureData and the SporadicIncoCheckDataToShow filter. It draws only in
        /// overview mode.
        /// </summary>
        private void UpdateIncoCheckDisplayCoords()
        {
            if ((SpectralColorModuleData != null) && (SpectralColorMeasureData != null))
            {
                int iPosRectX = 0, iPosRectX2 = 0, iPosRectY = 0, iPosRectY2 = 0;
                double dULx = DisplayManagement.DefaultPosValue, dURx = DisplayManagement.DefaultPosValue;
                SectionXExtend theDefectExtent;

                if (DefectLevel == 0)
                {
                    // The level tested here is the one passed to the spectral colour constructor.
                    // The measurement's own status does not take part in the filter.
                    IsDisplayed = (_displayManagment.SporadicIncoCheckDataToShow == DisplayManagement.SporadicIncoCheckIsShownStatus.SporadicSimpleDefectIsShown)
                                      ? true : false;
                }
                else if (DefectLevel == 5)
                {
                    IsDisplayed = (_displayManagment.SporadicIncoCheckDataToShow == DisplayManagement.SporadicIncoCheckIsShownStatus.SporadicSimpleDefectIsShown ||
                                   _displayManagment.SporadicIncoCheckDataToShow == DisplayManagement.SporadicIncoCheckIsShownStatus.OnlySporadicCriticalIsShown)
                                      ? true : false;
                }
                else
                {
                    IsDisplayed = true;
                }

                int distFromLeftBorderToFirstScale = _displayManagment.DistLeftFirstScale;
                if (_displayManagment.OperationMode == OperationModeStatus.OverView)
                {
                    iPosRectX = (int)(System.Math.Min(SpectralColorMeasureData.AbsStartPosition, SpectralColorMeasureData.AbsEndPosition) / _displayManagment.ImageScaleX) + distFromLeftBorderToFirstScale;
                    iPosRectX2 = (int)(System.Math.Max(SpectralColorMeasureData.AbsStartPosition, SpectralColorMeasureData.AbsEndPosition) / _displayManagment.ImageScaleX) + distFromLeftBorderToFirstScale;
                    if (iPosRectX2 - iPosRectX < _displayManagment.MinProportionalRectWidth)
                    {
                        int iCenteredvalue = (iPosRectX + iPosRectX2) / 2;
                        iPosRectX = iCenteredvalue - _displayManagment.MinProportionalRectWidth / 2;
                        iPosRectX2 = iCenteredvalue + _displayManagment.MinProportionalRectWidth / 2;
                    }
                    iPosRectY = iPosRectY2 = DisplayManagement.DefaultPosValue;
                    // A span that reaches past ZoomYEndPos is cut at that edge below, rather than
                    // being hidden.
                    theDefectExtent = SpectralColorMeasureData.SectionX_UpperLeftOrigin();
                    dULx = System.Math.Min(theDefectExtent.Left,theDefectExtent.Right);
                    dURx = System.Math.Max(theDefectExtent.Left,theDefectExtent.Right);
                    if(((dULx < _displayManagment.ZoomYStartPos) && (dURx <= _displayManagment.ZoomYStartPos)) || 
                       ((dULx >= _displayManagment.ZoomYEndPos) && (dURx > _displayManagment.ZoomYEndPos)))
                    {
                        dULx = 0;
                        dURx = 0;
                        IsDisplayed = false;
                    }
                    else
                    {
                        dULx = System.Math.Max(dULx, _displayManagment.ZoomYStartPos);
                        dURx = System.Math.Min(dURx, _displayManagment.ZoomYEndPos);
                    }
                    iPosRectY = (int)((dULx - _displayManagment.ZoomYStartPos) / _displayManagment.ImageScaleY);
                    iPosRectY2 = (int)((dURx - _displayManagment.ZoomYStartPos) / _displayManagment.ImageScaleY);
                    if (_displayManagment.LaneDirection == LaneDirection.BottomToUp)
                    {
                        int iPosRectY_Temp2;
                        int iPosRectY2_Temp2;
                        iPosRectY_Temp2 = (iPosRectY - _displayManagment.RealCanvasHeight) * -1;
                        iPosRectY2_Temp2 = (iPosRectY2 - _displayManagment.RealCanvasHeight) * -1;
                        iPosRectY = System.Math.Min(iPosRectY_Temp2, iPosRectY2_Temp2);
                        iPosRectY2 = System.Math.Max(iPosRectY_Temp2, iPosRectY2_Temp2);
                    }
                    if ( ! ((iPosRectY == 0) && (iPosRectY2 == 0)))
                    {
                        // Widening centres on the integer midpoint. Rows 10 and 13 with a minimum
                        // of 6 give centre 11 and so 8 to 14.
                        if (iPosRectY2 - iPosRectY < _displayManagment.MinProportionalRectWidth)
                        {
                            int iCenteredvalue2 = (iPosRectY + iPosRectY2) / 2;
                            iPosRectY = iCenteredvalue2 - _displayManagment.MinProportionalRectWidth / 2;
                            iPosRectY2 = iCenteredvalue2 + _displayManagment.MinProportionalRectWidth / 2;
                        }
                        DisplayCoords = new Rect(iPosRectX, iPosRectY, System.Math.Abs(iPosRectX2 - iPosRectX), System.Math.Abs(iPosRectY2 - iPosRectY));
                    }
                    else
                    {
                        DisplayCoords = new Rect(0, 0, 0, 0);
                    }
                }
                else
                {
                    DisplayCoords = new Rect(0, 0, 0, 0);
                }
            }
            else
            {
                DisplayCoords = new Rect(0, 0, 0, 0);
            }
        } // end method

        /// <summary>
        /// Draws an RLM measurement using the same steps as the SIS routine, with RlmMeasureData
        /// and the SporadicRLMDataToShow filter. It draws only in overview mode.
        /// </summary>
        private void UpdateRLMDisplayCoords()
        {
            if ((RlmModuleData != null) && (RlmMeasureData != null))
            {
                int iPosRectX = 0, iPosRectX2 = 0, iPosRectY = 0, iPosRectY2 = 0;
                double dULx = DisplayManagement.DefaultPosValue, dURx = DisplayManagement.DefaultPosValue;
                SectionXExtend theDefectExtent;

                if (DefectLevel == 0)
                {
                    // Under SporadicSimpleDefectIsShown both level 0 and level 5 RLM items are
                    // shown. Under any other setting a level 0 item is hidden.
                    IsDisplayed = (_displayManagment.SporadicRLMDataToShow == DisplayManagement.SporadicRLMIsShownStatus.SporadicSimpleDefectIsShown)
                                      ? true : false;
                }
                else if (DefectLevel == 5)
                {
                    IsDisplayed = (_displayManagment.SporadicRLMDataToShow == DisplayManagement.SporadicRLMIsShownStatus.SporadicSimpleDefectIsShown ||
                                   _displayManagment.SporadicRLMDataToShow == DisplayManagement.SporadicRLMIsShownStatus.OnlySporadicCriticalIsShown)
                                      ? true : false;
                }
                else
                {
                    IsDisplayed = true;
                }

                int distFromLeftBorderToFirstScale = _displayManagment.DistLeftFirstScale;
                if (_displayManagment.OperationMode == OperationModeStatus.OverView)
                {
                    // Overview scaling maps the roll from 0. Position 5000 with ImageScaleX 20 and
                    // DistLeftFirstScale 40 gives pixel 290.
                    iPosRectX = (int)(System.Math.Min(RlmMeasureData.AbsStartPosition, RlmMeasureData.AbsEndPosition) / _displayManagment.ImageScaleX) + distFromLeftBorderToFirstScale;
                    iPosRectX2 = (int)(System.Math.Max(RlmMeasureData.AbsStartPosition, RlmMeasureData.AbsEndPosition) / _displayManagment.ImageScaleX) + distFromLeftBorderToFirstScale;
                    if (iPosRectX2 - iPosRectX < _displayManagment.MinProportionalRectWidth)
                    {
                        int iCenteredvalue = (iPosRectX + iPosRectX2) / 2;
                        iPosRectX = iCenteredvalue - _displayManagment.MinProportionalRectWidth / 2;
                        iPosRectX2 = iCenteredvalue + _displayManagment.MinProportionalRectWidth / 2;
                    }
                    iPosRectY = iPosRectY2 = DisplayManagement.DefaultPosValue;
                    // If the extent's Left and Right are equal, the span is zero and is later
                    // widened to MinProportionalRectWidth, unless both rows are 0.
                    theDefectExtent = RlmMeasureData.SectionX_UpperLeftOrigin();
                    dULx = System.Math.Min(theDefectExtent.Left,theDefectExtent.Right);
                    dURx = System.Math.Max(theDefectExtent.Left,theDefectExtent.Right);
                    if(((dULx < _displayManagment.ZoomYStartPos) && (dURx <= _displayManagment.ZoomYStartPos)) || 
                       ((dULx >= _displayManagment.ZoomYEndPos) && (dURx > _displayManagment.ZoomYEndPos)))
                    {
                        dULx = 0;
                        dURx = 0;
                        IsDisplayed = false;
                    }
                    else
                    {
                        dULx = System.Math.Max(dULx, _displayManagment.ZoomYStartPos);
                        dURx = System.Math.Min(dURx, _displayManagment.ZoomYEndPos);
                    }
                    iPosRectY = (int)((dULx - _displayManagment.ZoomYStartPos) / _displayManagment.ImageScaleY);
                    iPosRectY2 = (int)((dURx - _displayManagment.ZoomYStartPos) / _displayManagment.ImageScaleY);
                    if (_displayManagment.LaneDirection == LaneDirection.BottomToUp)
                    {
                        int iPosRectY_Temp2;
                        int iPosRectY2_Temp2;
                        iPosRectY_Temp2 = (iPosRectY - _displayManagment.RealCanvasHeight) * -1;
                        iPosRectY2_Temp2 = (iPosRectY2 - _displayManagment.RealCanvasHeight) * -1;
                        iPosRectY = System.Math.Min(iPosRectY_Temp2, iPosRectY2_Temp2);
                        iPosRectY2 = System.Math.Max(iPosRectY_Temp2, iPosRectY2_Temp2);
                    }
                    // Rows 0 and 0, for example a zero-width extent at ZoomYStartPos on a top-down
                    // lane, yield an empty rectangle here.
                    if ( ! ((iPosRectY == 0) && (iPosRectY2 == 0)))
                    {
                        if (iPosRectY2 - iPosRectY < _displayManagment.MinProportionalRectWidth)
                        {
                            int iCenteredvalue2 = (iPosRectY + iPosRectY2) / 2;
                            iPosRectY = iCenteredvalue2 - _displayManagment.MinProportionalRectWidth / 2;
                            iPosRectY2 = iCenteredvalue2 + _displayManagment.MinProportionalRectWidth / 2;
                        }
                        DisplayCoords = new Rect(iPosRectX, iPosRectY, System.Math.Abs(iPosRectX2 - iPosRectX), System.Math.Abs(iPosRectY2 - iPosRectY));
                    }
                    else
                    {
                        DisplayCoords = new Rect(0, 0, 0, 0);
                    }
                }
                else
                {
                    DisplayCoords = new Rect(0, 0, 0, 0);
                }
            }
            else
            {
                DisplayCoords = new Rect(0, 0, 0, 0);
            }
        } // end method
        
        /// <summary>
        /// Draws the start-position line. Visibility tests the display's Offset against the X zoom
        /// window, not this item's own AbsStart. A rectangle is produced only in ZoomIn mode, with
        /// its top at row 0.
        /// </summary>
        private void UpdateStartPosDisplayCoords()
        {
            if ((_displayManagment.Offset >= _displayManagment.ZoomXStartPos)      // Needed because of overview (Offset can be left of current import file)
                && (_displayManagment.Offset <= _displayManagment.ZoomXEndPos))
            {
                IsDisplayed = true;
            }
            else
            {
                IsDisplayed = false;
            }

            int distFromLeftBorderToFirstScale = _displayManagment.DistLeftFirstScale;
            if (IsDisplayed)
            {
                if (_displayManagment.OperationMode == OperationModeStatus.ZoomIn)
                {
                    // AbsStart equals AbsEnd for this item, so both edges coincide. Example:
                    // offset 1500, ZoomXStartPos 1000, ImageScaleX 5, DistLeftFirstScale 40 gives
                    // 140 for both.
                    int iPosRectX = (int)((System.Math.Min(AbsStart, AbsEnd) - _displayManagment.ZoomXStartPos) / _displayManagment.ImageScaleX) + distFromLeftBorderToFirstScale;
                    int iPosRectX2 = (int)((System.Math.Max(AbsStart, AbsEnd) - _displayManagment.ZoomXStartPos) / _displayManagment.ImageScaleX) + distFromLeftBorderToFirstScale;
                    // A single-point line always has width 0, so this branch always applies. In
                    // the example, MinStartposRectWidth 6 makes it 137 to 143.
                    if (iPosRectX2 - iPosRectX < _displayManagment.MinStartposRectWidth)
                    {
                        int iCenteredvalue = (iPosRectX + iPosRectX2) / 2;
                        iPosRectX = iCenteredvalue - _displayManagment.MinStartposRectWidth / 2;
                        iPosRectX2 = iCenteredvalue + _displayManagment.MinStartposRectWidth / 2;
                    }

                    // The marker runs down from the top row for the canvas height less a fixed
                    // margin.
                    DisplayCoords = new Rect(iPosRectX, 0, System.Math.Abs(iPosRectX2 - iPosRectX), _displayManagment.RealCanvasHeight - 12);
                }
                else
                {
                    // Outside ZoomIn the rectangle is empty, while IsDisplayed stays true from the
                    // window test.
                    DisplayCoords = new Rect(0, 0, 0, 0);
                }
            }
            else
            {
                DisplayCoords = new Rect(0, 0, 0, 0);
                IsDisplayed = false;
            }
        } // end method

        // comparer
        public int CompareTo(object obj)
        {
            // Orders items by AbsStart only, so items with the same start compare equal. A null or
            // non-DefectItem argument also returns 0 rather than throwing.
            int iCompareValue = 0;
            if (obj != null)
            {
                if (obj is DefectItem)
                {
                    DefectItem defObj = obj as DefectItem;
                    double dAbsPos = AbsStart;
                    iCompareValue = dAbsPos.CompareTo(defObj.AbsStart);
                }
            }
            return iCompareValue;
        } // end method
    } // end class
} // end namespace
