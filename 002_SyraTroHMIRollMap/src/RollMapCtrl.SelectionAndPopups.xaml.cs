/*
 * Turns the display manager's current selection into events for the host and drives the defect
 * popup, the sync-marker popup and the sync-marker tooltip. CreateSelectedEvent reads the selected
 * defect, maculature and sync-marker lists from _displayManagement and raises the offset,
 * defect-selected and macu-selected handlers. ShowDefectPopup hit-tests the pointer on
 * CanvasRollmapDraw and finds the defect nearest the pointer in the group under it. It then fills
 * the image, time and length fields of PopupDefect. The sync-marker members build grid rows from a
 * SyncMarkerItem. _displayManagement, _popupDefectData and the touch and region-select flags are
 * shared with the rest of the class.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using SyraTro.Data.Query;
using SyraTro.HMI.RollMap.EventArguments;
using SyraTro.HMI.Utilities;
using SyraTro.Misc;
using SyraTro.Reel;
using Microsoft.Win32;

namespace SyraTro.HMI.RollMap
{
    /// <summary>
    /// Interaction logic for RollMapCtrl.xaml
    /// </summary>
    public partial class RollMapCtrl
    {
        #region Functions
        /// <summary>
        /// Raises the offset event up to twice in sequence: first at the selected defect's start,
        /// then at the single selected macu's start or else at the selected sync marker's position.
        /// A defect event and a macu event are always raised, either with data or with an empty
        /// deselect value.
        /// </summary>
        private void CreateSelectedEvent()
        {
            bool oneDefectSelected = false;
            bool oneMacuSelected = false;
            // Only the first selected id that is also a key in DefectItemList is used, because of
            // the break below. Ids missing from the dictionary are skipped without any event.
            foreach (string defectId in _displayManagement.SelectedDefectList)
            {
                if (_displayManagement.DefectItemList.ContainsKey(defectId))
                {
                    // Set display position to the clicked defect
                    rollMapOffsetHandler?.Invoke(this, new RollMapOffsetEventArgs(_displayManagement.DefectItemList[defectId].AbsStart));

                    if (defectSelectedHandler != null)
                    {
                        // Csm sends its group data as the only list entry. Each other listed
                        // module sends a two-entry list of module data then measure data, so
                        // receivers must branch on the module.
                        switch (_displayManagement.DefectItemList[defectId].InspectModule)
                        {
                            case InspectionModules.Csm: // CSM
                                defectSelectedHandler(this, new DefectSelectedEventArgs(_displayManagement.DefectItemList[defectId].InspectModule,
                                    new List<object>() { _displayManagement.DefectItemList[defectId].DefectGroupData }));
                                break;
                            case InspectionModules.Sis: // SIS
                                defectSelectedHandler(this, new DefectSelectedEventArgs(_displayManagement.DefectItemList[defectId].InspectModule,
                                    new List<object>() { _displayManagement.DefectItemList[defectId].SisModuleData,
                                        _displayManagement.DefectItemList[defectId].SisMeasureData }));
                                break;
                            case InspectionModules.Mcd: // ICM
                                defectSelectedHandler(this, new DefectSelectedEventArgs(_displayManagement.DefectItemList[defectId].InspectModule,
                                    new List<object>() { _displayManagement.DefectItemList[defectId].IcmModuleData,
                                        _displayManagement.DefectItemList[defectId].IcmMeasureData }));
                                break;
                            case InspectionModules.Bcr: // BAR
                                defectSelectedHandler(this, new DefectSelectedEventArgs(_displayManagement.DefectItemList[defectId].InspectModule,
                                    new List<object>() { _displayManagement.DefectItemList[defectId].BarcodeModuleData,
                                        _displayManagement.DefectItemList[defectId].BarcodeMeasureData }));
                                break;
                            case InspectionModules.Scc: // SCC
                                defectSelectedHandler(this, new DefectSelectedEventArgs(_displayManagement.DefectItemList[defectId].InspectModule,
                                    new List<object>() { _displayManagement.DefectItemList[defectId].SpectralColorModuleData,
                                        _displayManagement.DefectItemList[defectId].SpectralColorMeasureData }));
                                break;
                            case InspectionModules.Rlm:
                                defectSelectedHandler(this, new DefectSelectedEventArgs(_displayManagement.DefectItemList[defectId].InspectModule,
                                    new List<object>() { _displayManagement.DefectItemList[defectId].RlmModuleData,
                                        _displayManagement.DefectItemList[defectId].RlmMeasureData }));
                                break;
                            // An unlisted module raises no defect event. It still sets
                            // oneDefectSelected, so the deselect event below is not sent either.
                            default:
                                break;
                        }
                    }

                    oneDefectSelected = true;
                    break;
                }
            }
            // A deselect is signalled as module Csm with a null list, not an empty one.
            if (!oneDefectSelected)
            {
                // No defect selected, deselect all
                defectSelectedHandler?.Invoke(this, new DefectSelectedEventArgs(InspectionModules.Csm, null));
            }

            if (_displayManagement.SelectedMacuList.Count > 0)
            {
                // Only the first macu in the selection list is reported, even if several are
                // selected.
                macuSelectedHandler?.Invoke(this,
                    new MacuSelectedEventArgs(_displayManagement.SelectedMacuList[0]));
                oneMacuSelected = true;
            }

            if (!oneMacuSelected)
            {
                // An empty id tells listeners that no macu is selected.
                macuSelectedHandler?.Invoke(this, new MacuSelectedEventArgs(string.Empty));
            }

            // The macu offset needs GetSingleSelectedMacu to return an item. When it does, the
            // early return skips sync-marker positioning. When it returns null with a non-empty
            // list, control falls through to the sync-marker check.
            if (_displayManagement.SelectedMacuList.Count > 0)
            {
                if (_displayManagement.GetSingleSelectedMacu() != null)
                {
                    // Set display position to the clicked defect
                    rollMapOffsetHandler?.Invoke(this,
                        new RollMapOffsetEventArgs(_displayManagement.GetSingleSelectedMacu().MaculatureAreaData.
                            StartAbsPosition));
                    return;
                }
            }
            if (_displayManagement.SelectedSyncMarkerList.Count > 0)
            {
                if (_displayManagement.GetSelectedSyncMarker() != null)
                {
                    // Set display position to the clicked sync marker
                    rollMapOffsetHandler?.Invoke(this,
                        new RollMapOffsetEventArgs(_displayManagement.GetSelectedSyncMarker().SyncMarkerData.AbsPosition));
                }
            }
        }

        /// <summary>
        /// Does nothing during touch handling or while a region selection is active or its
        /// rectangle exists. If the pointer is over a defect without group data, the popup is
        /// closed. If no defect is under the pointer, the popup is left as it was.
        /// </summary>
        private void ShowDefectPopup(MouseEventArgs e)
        {
            double leftAbsRatio = 0.0, lenAbsRatio = 0.0, widthRelRatio = 0.0, heightRelRatio = 0.0;

            if (_isTouchHandling)
            {
                return;
            }

            Point mousePositionIn = e.GetPosition(CanvasRollmapDraw);
            DefectItem defect = _displayManagement.GetDefectByDisplayPos(mousePositionIn);

            if (!_regionSelectActive && _regionSelectRect == null)
            {
                // single click, not a drag

                if (defect != null)
                {
                    if (defect.DefectGroupData != null)
                    {
                        // Position of the mouse pointer on the roll
                        double curAbsPos;
                        // Converts the pointer X to a roll position in the units of
                        // DefectData.AbsPosition. Example: X=150, DistLeftFirstScale=50,
                        // ImageScaleX=0.02 gives 2.0 in Classification mode. With
                        // ZoomXStartPos=100 in any other mode it gives 102.0.
                        if (OperationMode == OperationMode.Classification)
                        {
                            curAbsPos = (mousePositionIn.X - _displayManagement.DistLeftFirstScale) *
                                        _displayManagement.ImageScaleX;
                        }
                        else
                        {
                            curAbsPos = (mousePositionIn.X - _displayManagement.DistLeftFirstScale) *
                                        _displayManagement.ImageScaleX +
                                        _displayManagement.ZoomXStartPos;
                        }

                        if (defect.DefectGroupData != null)
                        {
                            List<DefectData> defectsList = defect.DefectGroupData.DefectsList;
                            Rect visArea = defect.DefectGroupData.VisRect;

                            if (defectsList != null)
                            {
                                // A candidate must lie strictly closer than 0.5 to the pointer,
                                // and each accepted one lowers the limit to its own distance.
                                // Example: pointer at 2.0, defects at 2.3 and 1.8 give distances
                                // 0.3 and 0.2, so 1.8 wins if its ratios qualify.
                                const double defectDisplayMinMarginM = 0.5;
                                double minDistanceM = defectDisplayMinMarginM;

                                // Search the defect that is closest to the current by position and also contains the mouse pointer
                                _popupDefectData = null;

                                // The four ratio variables are declared once at the top of the
                                // method, and GetImgCoordsRel overwrites them for every defect
                                // that has visual info.
                                foreach (DefectData curData in defectsList)
                                {
                                    double distanceM = Math.Abs(curAbsPos - curData.AbsPosition);

                                    if (curData.ImageInfo != null)
                                    {
                                        PartVisInfo visInfo = curData.Visual(visArea);
                                        if (visInfo != null)
                                        {
                                            visInfo.GetImgCoordsRel(out leftAbsRatio, out lenAbsRatio, out widthRelRatio, out heightRelRatio);

                                            // Besides being nearer, a defect must have ImageInfo
                                            // and non-null visual info, with both widthRelRatio
                                            // and heightRelRatio above zero. If none passes,
                                            // _popupDefectData stays null and the image area turns
                                            // gray.
                                            if (distanceM < minDistanceM)
                                            {
                                                // The abs. position is nearer than all previous ones

                                                if (widthRelRatio > 0.0)
                                                {
                                                    // Extent is numerically usable, i.e. could be interpreted

                                                    if (heightRelRatio > 0.0)
                                                    {
                                                        // vertical Position is visible, i.e. within the drawn roll image

                                                        minDistanceM = distanceM;
                                                        _popupDefectData = curData;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }

                                // When GetDefectBitmapArea returns null, CanvasImage keeps its
                                // previous background, but the time label is still updated.
                                // DateTime.Parse throws FormatException if Time is not a parsable
                                // date string.
                                if (_popupDefectData != null && _popupDefectData.ImageInfo != null)
                                {
                                    // Show image
                                    BitmapImage tempBitmapImage = _dataserver.GetDefectBitmapArea(_popupDefectData, visArea);

                                    if(tempBitmapImage!=null)
                                    {
                                        ImageBrush tempImageBrush = new ImageBrush(tempBitmapImage)
                                        {
                                            Stretch = Stretch.Uniform,
                                            TileMode = TileMode.None,
                                            ImageSource = tempBitmapImage
                                        };
                                        // Load image into defect image area
                                        CanvasImage.Background = tempImageBrush;
                                    }

                                    // Show time
                                    LabelDefectTime.Content = GetFormattedTimeString(DateTime.Parse(_popupDefectData.Time));
                                }
                                else
                                {
                                    CanvasImage.Background = Brushes.Gray;
                                }


                                // Group extent divided by the base unit divider, rounded to one
                                // decimal. Example: AbsStart 10.00 and AbsEnd 10.04 with a divider
                                // of 1 gives 0.0. A double zero would print as "0", so the zero
                                // case writes "0.0 " explicitly.
                                double length = Math.Round((defect.DefectGroupData.AbsEnd - defect.DefectGroupData.AbsStart) / UnitDividers.GetFormatBaseUnitDivider(), 1);
                                if (length == 0.0)  // Special case: point shaped geometry
                                {
                                    LabelDefectLength.Content = "0.0 " + UnitDividers.GetFormatBaseUnit();
                                }
                                else
                                {
                                    LabelDefectLength.Content = length + UnitDividers.GetFormatBaseUnit();
                                }
                            }

                            // The popup opens whenever group data exists, even when DefectsList is
                            // null and the labels were not refreshed.
                            PopupDefect.IsOpen = true;
                            return;
                        }
                    }

                    // the selected defect class is not Csm
                    PopupDefect.IsOpen = false;
                }
            }
        }

        private void HidePopupImage()
        {
            PopupDefect.IsOpen = false;
        }

        /// <summary>
        /// The left and right arrow buttons are hidden when a single marker is selected. Their
        /// visibility is set before the null checks, so it changes even when the popup stays
        /// closed. The popup opens only after InitMarkerGrid has filled it from a marker that has
        /// both data and a definition class.
        /// </summary>
        private void ShowSyncMarkerPopup(SyncMarkerItem syncItem)
        {
            if (_isSingleSyncMarkerSelected)
            {
                ButtonSyncMarkLeft.Visibility = Visibility.Hidden;
                ButtonSyncMarkRight.Visibility = Visibility.Hidden;
            }
            else
            {
                ButtonSyncMarkLeft.Visibility = Visibility.Visible;
                ButtonSyncMarkRight.Visibility = Visibility.Visible;
            }

            if(syncItem != null)
            {
                if (syncItem.SyncMarkerData != null && syncItem.MarkerDefClass != null)
                {
                    InitMarkerGrid(syncItem);
                    PopupSyncMarker.IsOpen = true;
                }
            }
        }

        private void HideSyncMarkerPopup()
        {
            PopupSyncMarker.IsOpen = false;
        }

        /// <summary>
        /// Invariant culture keeps the output of the TimeFormat pattern independent of the
        /// machine's regional settings.
        /// </summary>
        private string GetFormattedTimeString(DateTime dateTime)
        {
            return dateTime.ToString(TimeFormat, System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Rebuilds the tooltip's "MarkerToolTipGrid" from the template, so the template must
        /// already be applied for FindName to find it. A null result leaves the tooltip unchanged.
        /// The cast throws InvalidCastException if the named element is not a Grid.
        /// </summary>
        private void InitMarkerToolTip(ToolTip tooltip, SyncMarkerItem marker)
        {
            if (tooltip != null && marker != null)
            {
                if (marker.MarkerDefClass != null && marker.SyncMarkerData != null)
                {
                    Grid grid = (Grid)tooltip.Template.FindName("MarkerToolTipGrid", tooltip);
                    if (grid != null)
                    {
                        // colorGrey is built from the first three VisColor entries as red, green
                        // and blue, so VisColor needs at least three elements. It colors only the
                        // header row.
                        SolidColorBrush colorGrey = new SolidColorBrush(Color.FromRgb((byte)marker.MarkerDefClass.VisColor[0],
                                                                                      (byte)marker.MarkerDefClass.VisColor[1],
                                                                                      (byte)marker.MarkerDefClass.VisColor[2]));
                        SolidColorBrush colorBlack = new SolidColorBrush(System.Windows.Media.Colors.Black);

                        // Clearing first keeps repeated calls from stacking row definitions on the
                        // same grid.
                        grid.RowDefinitions.Clear();

                        // Type
                        CreateMarkerInfoGridRow(grid, new string[] { marker.SyncMarkerData.Type() }, 0, HorizontalAlignment.Center, colorGrey, 1.0);

                        // Position
                        string position = string.Format("{0} {1}", marker.SyncMarkerData.AbsPosition / UnitDividers.GetFormatBaseUnitDivider(), UnitDividers.GetFormatBaseUnit());
                        // Row indices are fixed from 0 to 8, so omitted Content, Reason or image
                        // rows leave gaps rather than shifting later rows up. The position is not
                        // rounded: for example, AbsPosition 1500 with a divider of 1000 shows
                        // "1.5" followed by the unit. The time row below uses
                        // DateTimeFormat.GetFormattedTimeString, not this class's own formatter.
                        CreateMarkerInfoGridRow(grid, new string[] { " ", position }, 1, HorizontalAlignment.Center, colorBlack, 0.8);

                        // Time
                        CreateMarkerInfoGridRow(grid, new string[] { " ", DateTimeFormat.GetFormattedTimeString(DateTime.Parse(marker.SyncMarkerData.Time)) }, 2, HorizontalAlignment.Center, colorBlack, 0.8);

                        // Content
                        if (marker.SyncMarkerData.Content() != null)
                        {
                            // Content and Reason rows are added only when their methods return
                            // non-null text.
                            CreateMarkerInfoGridRow(grid, new string[] { " ", marker.SyncMarkerData.Content() }, 3, HorizontalAlignment.Center, colorBlack, 0.8);
                        }

                        // Reason
                        if (marker.SyncMarkerData.Reason() != null)
                        {
                            CreateMarkerInfoGridRow(grid, new string[] { " ", marker.SyncMarkerData.Reason() }, 4, HorizontalAlignment.Center, colorBlack, 0.8);
                        }

                        // Active
                        CreateMarkerInfoGridRow(grid, new string[] { "Active", marker.SyncMarkerData.GetsActive().ToString() }, 5, HorizontalAlignment.Center, colorBlack, 0.8);

                        // Switch
                        CreateMarkerInfoGridRow(grid, new string[] { "Switch", marker.SyncMarkerData.Switch().ToString() }, 6, HorizontalAlignment.Center, colorBlack, 0.8);

                        // Status
                        CreateMarkerInfoGridRow(grid, new string[] { "Status", marker.SyncMarkerData.Status().ToString() }, 7, HorizontalAlignment.Center, colorBlack, 0.8);

                        // Image data if available
                        if (marker.SyncMarkerData.ImageInfo != null)
                        {
                            // Row 8 appears only when the marker carries image info.
                            CreateMarkerInfoGridRow(grid, new string[] { "SecLef_UppOri", marker.SyncMarkerData.ImageInfo.Section_LeftUpperOrigin().ToString() }, 8, HorizontalAlignment.Center, colorBlack, 0.8);
                        }
                    }
                }
            }
        }
        #endregion
    }
}
