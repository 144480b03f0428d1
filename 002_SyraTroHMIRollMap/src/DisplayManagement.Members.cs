using System.Collections.Generic;
using SyraTro.Reel;

namespace SyraTro.HMI.RollMap
{
    /// <summary>
    /// Zoom direction of DisplayManagement.Zoom
    /// </summary>
    public enum ZoomMode
    {
        In,
        Out
    }

    /// <summary>
    /// Members of the display management that the roll map and the items call.
    /// </summary>
    public partial class DisplayManagement
    {
        /// <summary>Window factor of one zoom step in (half the shown length) and out (twice).</summary>
        private const double _zoomInFactor = 0.5;
        private const double _zoomOutFactor = 2.0;

        /// <summary>Display position an item gets before it is placed.</summary>
        public const int DefaultPosValue = 0;

        /// <summary>Operation modes as the display data names them.</summary>
        public static class DisplayOperationModes
        {
            /// <summary>Whole reel on a widened canvas, positions from the reel start.</summary>
            public const OperationMode NormalOperation = OperationMode.normal;
        }

        /// <summary>Filter values of the TC (main inspection) data.</summary>
        public static class TCDataIsShownStatus
        {
            public const MeasDataToShow BothTCUnknownData = MeasDataToShow.All;
            public const MeasDataToShow OnlyDefectDataIsShown = MeasDataToShow.OnlyDefects;
        }

        /// <summary>Filter values of the sporadic modules: all levels, or only the critical ones.</summary>
        public static class SporadicSISIsShownStatus
        {
            public const MeasDataToShow SporadicSimpleDefectIsShown = MeasDataToShow.All;
            public const MeasDataToShow OnlySporadicCriticalIsShown = MeasDataToShow.OnlyDefects;
        }

        public static class SporadicICMIsShownStatus
        {
            public const MeasDataToShow SporadicSimpleDefectIsShown = MeasDataToShow.All;
            public const MeasDataToShow OnlySporadicCriticalIsShown = MeasDataToShow.OnlyDefects;
        }

        public static class SporadicBarcodeIsShownStatus
        {
            public const MeasDataToShow SporadicSimpleDefectIsShown = MeasDataToShow.All;
            public const MeasDataToShow OnlySporadicCriticalIsShown = MeasDataToShow.OnlyDefects;
        }

        public static class SporadicIncoCheckIsShownStatus
        {
            public const MeasDataToShow SporadicSimpleDefectIsShown = MeasDataToShow.All;
            public const MeasDataToShow OnlySporadicCriticalIsShown = MeasDataToShow.OnlyDefects;
        }

        public static class SporadicRLMIsShownStatus
        {
            public const MeasDataToShow SporadicSimpleDefectIsShown = MeasDataToShow.All;
            public const MeasDataToShow OnlySporadicCriticalIsShown = MeasDataToShow.OnlyDefects;
        }

        /// <summary>
        /// Reel position shown at the left of the view after a zoom: the start of the zoom window.
        /// </summary>
        public double DEFAULT_MARK_POS
        {
            get { return _zoomXStartPos; }
        }

        /// <summary>Start of the single selected defect, 0 when none is.</summary>
        public double DefectStart
        {
            get { DefectItem item = GetSingleSelectedDefect(); return item != null ? item.AbsStart : 0; }
        }

        /// <summary>End of the single selected defect, 0 when none is.</summary>
        public double DefectEnd
        {
            get { DefectItem item = GetSingleSelectedDefect(); return item != null ? item.AbsEnd : 0; }
        }

        /// <summary>Width in pixels the reel is drawn on (canvas without the scale margins).</summary>
        public double EffectiveImageWidth
        {
            get { return RealCanvasWidth; }
        }

        /// <summary>Reel length drawn on EffectiveImageWidth.</summary>
        public double ShownRollLength
        {
            get { return RealCanvasWidth * ImageScaleX; }
        }

        public void Zoom(ZoomMode mode)
        {
            Zoom(mode == ZoomMode.In ? _zoomInFactor : _zoomOutFactor);
        }

        public void Zoom(bool zoomIn)
        {
            Zoom(zoomIn ? ZoomMode.In : ZoomMode.Out);
        }

        /// <summary>
        /// Toggles the selected defects between check and normal.
        /// </summary>
        /// <returns>true if every status was stored</returns>
        public bool SwitchSelectedDefectsStatus()
        {
            bool result = true;
            foreach (DefectItem item in GetSelectedEditableDefects())
            {
                result &= SetDefectStatus(item, item.DefectStatus == DefectData.DefectStatusType.check
                    ? DefectData.DefectStatusType.normal : DefectData.DefectStatusType.check);
            }
            return result;
        }

        /// <summary>
        /// Sets the status of the selected defects.
        /// </summary>
        /// <returns>true if every status was stored</returns>
        public bool SetSelectedDefectsStatus(DefectData.DefectStatusType status)
        {
            bool result = true;
            foreach (DefectItem item in GetSelectedEditableDefects())
            {
                result &= SetDefectStatus(item, status);
            }
            return result;
        }

        /// <summary>
        /// The selected, displayed defects whose status is stored, as in SwitchStatusAndSelectNextDefect:
        /// ccd defects and other defects of level 0.
        /// </summary>
        private List<DefectItem> GetSelectedEditableDefects()
        {
            var items = new List<DefectItem>();
            foreach (string id in _selectedDefectList)
            {
                if (_defectItemList.ContainsKey(id))
                {
                    DefectItem item = _defectItemList[id];
                    if (item.IsDisplayed && item.ItemDataType == DefectItem.DefectItemDataType.Defect &&
                        (item.InspectModule == InspectionModules.ccd || item.DefectLevel == 0))
                    {
                        items.Add(item);
                    }
                }
            }
            return items;
        }

        /// <summary>
        /// Stores the status through the data server; the item takes it only when it was stored.
        /// </summary>
        private bool SetDefectStatus(DefectItem item, DefectData.DefectStatusType status)
        {
            try
            {
                bool stored = _dataserver.DefectSetStatus(item.InspectModule, item.DefectItemId, status, item.LaneId);
                if (stored)
                {
                    item.DefectStatus = status;
                }
                return stored;
            }
            catch
            {
                return false;
            }
        }
    }
}
