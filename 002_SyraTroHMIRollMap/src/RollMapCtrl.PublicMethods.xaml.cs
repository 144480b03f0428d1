/*
 * Holds the roll map control's public operations (redraw, zoom, defect navigation and status
 * changes, a temporary waste-area cut, deleting a selected waste area) and the builder for the
 * marker information panel. Most public methods check that _displayManagement (and, for data
 * changes, _dataserver) exists, change state there, and then call UpdateView to clear and redraw
 * the map. The zoom and defect-navigation methods share one order: change zoom or selection,
 * scroll the viewer, copy the viewer's offset back into display management, recompute sizes where
 * the zoom changed, redraw, and raise the selection event. InitMarkerGrid fills GridSyncInfo one
 * row at a time through CreateMarkerInfoGridRow.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using SyraTro.Data.Query;
using SyraTro.Misc;
using SyraTro.Reel;
using SyraTro.HMI.RollMap.EventArguments;
using SyraTro.HMI.Utilities;

namespace SyraTro.HMI.RollMap
{
    public partial class RollMapCtrl
    {

        #region + private methods (-)

        /// <summary>
        /// Rebuilds the marker panel for one marker and does nothing unless the marker, its
        /// definition class and its sync data are all non-null. Rows are added in a fixed order:
        /// title, position, time, then optional user, reason, switch or status value, and image
        /// info rows.
        /// </summary>
        private void InitMarkerGrid(SyncMarkerItem marker)
        {
            if (marker != null)
            {
                if (marker.MarkerDefClass != null)
                {
                    if (marker.SyncMarkerData != null)
                    {
                        // The title colour takes the first three VisColor entries as red, green
                        // and blue, each cast to byte, so VisColor must hold at least three
                        // entries.
                        SolidColorBrush brush = new SolidColorBrush(Color.FromRgb((byte)marker.MarkerDefClass.VisColor[0], (byte)marker.MarkerDefClass.VisColor[1], (byte)marker.MarkerDefClass.VisColor[2]));

                        SolidColorBrush blackbrush = new SolidColorBrush(Colors.Black);

                        // Both the children and the row definitions are cleared, because
                        // CreateMarkerInfoGridRow places each label in the last row definition;
                        // leftover rows from a previous marker would shift every new label.
                        GridSyncInfo.Children.Clear();
                        GridSyncInfo.RowDefinitions.Clear();


                        // The lookup gives a resource key for the marker type. If it is null or
                        // empty, the raw type text is shown. Otherwise FindResource turns the key
                        // into the displayed text and throws if no resource has that key.
                        string ordertype = TransResStrings.GetRessourceForMarkerNameByString(marker.SyncMarkerData.Type());
                        if (ordertype == null || ordertype == string.Empty)
                        {
                            ordertype = marker.SyncMarkerData.Type();
                        }
                        else
                        {
                            ordertype = (string)FindResource(ordertype);
                        }
                        
                        // A single-text row spans both columns and serves as a 30-pixel title in
                        // the marker's own colour at font size 20.
                        CreateMarkerInfoGridRow(GridSyncInfo, new[] {ordertype}, 30, HorizontalAlignment.Center, brush, 20.0);

                        // The absolute position is divided by the base unit divider and followed
                        // by the unit name, separated by one space.
                        var pos = string.Format("{0} {1}", marker.SyncMarkerData.AbsPosition/UnitDividers.GetFormatBaseUnitDivider(), UnitDividers.GetFormatBaseUnit());
                        CreateMarkerInfoGridRow(GridSyncInfo, new[] {FindResource(Localization.Strings.STR_MARKER_POS_IN_CMD).ToString(), pos}, 20,
                            HorizontalAlignment.Center, blackbrush, 16.0);

                        // The stored time is text parsed with DateTime.Parse under the current
                        // culture. An unparseable value throws here, and this method does not
                        // catch it.
                        CreateMarkerInfoGridRow(GridSyncInfo,
                            new[]
                            {FindResource(Localization.Strings.STR_MARKER_TIME).ToString(), DateTimeFormat.GetFormattedTimeString(System.DateTime.Parse(marker.SyncMarkerData.Time))},
                            20,
                            HorizontalAlignment.Center, blackbrush, 16.0);

                        // A user row is added only when Content() is neither null nor empty.
                        if (marker.SyncMarkerData.Content() != null)
                        {
                            if (marker.SyncMarkerData.Content() != string.Empty)
                            {
                                CreateMarkerInfoGridRow(GridSyncInfo,
                                    new[] {FindResource(Localization.Strings.STR_MARKER_USER).ToString(), marker.SyncMarkerData.Content()}, 20, HorizontalAlignment.Center, blackbrush, 16.0);
                            }
                        }
                        
                        if (marker.SyncMarkerData.Reason() != null)
                        {
                            if (marker.SyncMarkerData.Reason() != string.Empty)
                            {
                                // The reason is translated the same way as the type: it goes
                                // through a resource key when one exists, and otherwise the raw
                                // text is shown.
                                string reason = TransResStrings.GetRessourceForMarkerNameByString(marker.SyncMarkerData.Reason());
                                if (reason == null || reason == string.Empty)
                                {
                                    reason = marker.SyncMarkerData.Reason();
                                }
                                else
                                {
                                    reason = FindResource(reason).ToString();
                                }
                                CreateMarkerInfoGridRow(GridSyncInfo, new[] {FindResource(Localization.Strings.STR_MARKER_POS_IN_CMD).ToString(), reason}, 20, HorizontalAlignment.Center, blackbrush, 16.0);
                            }
                        }

                        // Document markers get no value row. Switch, BeltSplice and
                        // ProductionInterruption markers show the switch value, Status markers
                        // show the status value, and any other type adds nothing here.
                        if (marker.MarkerDefClass.MType != MarkerType.Document)
                        {
                            if (marker.MarkerDefClass.MType == MarkerType.Switch || marker.MarkerDefClass.MType == MarkerType.BeltSplice ||
                                marker.MarkerDefClass.MType == MarkerType.ProductionInterruption)
                            {
                                // The switch value's ToString form is the lookup key, so its
                                // translation depends on how that value prints.
                                string switchvalue = TransResStrings.GetRessourceForMarkerNameByString(marker.SyncMarkerData.Switch().ToString());
                                if (switchvalue == null || switchvalue == string.Empty)
                                {
                                    switchvalue = marker.SyncMarkerData.Switch().ToString();
                                }
                                else
                                {
                                    switchvalue = FindResource(switchvalue).ToString();
                                }
                                CreateMarkerInfoGridRow(GridSyncInfo, new[] {FindResource(Localization.Strings.STR_MARKER_SWITCHVALUE).ToString(), switchvalue}, 20,
                                    HorizontalAlignment.Center, blackbrush, 16.0);
                            }
                            else if (marker.MarkerDefClass.MType == MarkerType.Status)
                            {
                                string switchvalue = TransResStrings.GetRessourceForMarkerNameByString(marker.SyncMarkerData.Status().ToString());
                                if (switchvalue == null || switchvalue == string.Empty)
                                {
                                    switchvalue = marker.SyncMarkerData.Status().ToString();
                                }
                                else
                                {
                                    switchvalue = FindResource(switchvalue).ToString();
                                }
                                CreateMarkerInfoGridRow(GridSyncInfo, new[] { FindResource(Localization.Strings.STR_MARKER_STATUSVALUE).ToString(), switchvalue }, 20,
                                    HorizontalAlignment.Center, blackbrush, 16.0);
                            }
                        }

                        // Only the section's left upper origin from the image info is shown, as
                        // its string form.
                        if (marker.SyncMarkerData.ImageInfo != null)
                        {
                            
                            CreateMarkerInfoGridRow(GridSyncInfo,
                                new[] {FindResource(Localization.Strings.STR_MARKER_IMAGEINFO).ToString(), marker.SyncMarkerData.ImageInfo.Section_LeftUpperOrigin().ToString()}, 20,
                                HorizontalAlignment.Center, blackbrush, 16.0);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Appends a row of fixed pixel height and fills it with zero-padding, vertically centred
        /// labels. One text gives one label spanning columns 0 and 1. Two texts give one label in
        /// column 0 and one in column 1. Any other length leaves the new row empty. The grid is
        /// expected to have two columns.
        /// </summary>
        private void CreateMarkerInfoGridRow(Grid grid, string[] textArray, int height, HorizontalAlignment horAlign, SolidColorBrush brush, double fontSize)
        {
            var tempRow = new RowDefinition();
            tempRow.Height = new GridLength(height);
            grid.RowDefinitions.Add(tempRow);

            if (textArray.Length == 1)
            {
                var tempArea = new Label();
                tempArea.Content = textArray[0];
                tempArea.Foreground = brush;
                tempArea.FontSize = fontSize;
                tempArea.Margin = new Thickness(0, 0, 0, 0);
                tempArea.Padding = new Thickness(0, 0, 0, 0);
                tempArea.HorizontalContentAlignment = horAlign;
                tempArea.VerticalContentAlignment = VerticalAlignment.Center;

                // Count - 1 is the index of the row definition added just above, so the label
                // lands in the new row.
                Grid.SetRow(tempArea, grid.RowDefinitions.Count - 1);
                Grid.SetColumn(tempArea, 0);
                Grid.SetColumnSpan(tempArea, 2);
                grid.Children.Add(tempArea);
            }
            else if (textArray.Length == 2)
            {
                var tempArea = new Label();
                tempArea.Content = textArray[0];
                tempArea.Foreground = brush;
                tempArea.FontSize = fontSize;
                tempArea.Margin = new Thickness(0, 0, 0, 0);
                tempArea.Padding = new Thickness(0, 0, 0, 0);
                tempArea.HorizontalContentAlignment = horAlign;
                tempArea.VerticalContentAlignment = VerticalAlignment.Center;

                Grid.SetRow(tempArea, grid.RowDefinitions.Count - 1);
                Grid.SetColumn(tempArea, 0);
                grid.Children.Add(tempArea);


                var tempArea2 = new Label();
                tempArea2.Content = textArray[1];
                tempArea2.Foreground = brush;
                tempArea2.FontSize = fontSize;
                tempArea.Margin = new Thickness(0, 0, 0, 0);
                tempArea2.Padding = new Thickness(0, 0, 0, 0);
                tempArea2.HorizontalContentAlignment = horAlign;
                tempArea2.VerticalContentAlignment = VerticalAlignment.Center;

                Grid.SetRow(tempArea2, grid.RowDefinitions.Count - 1);
                Grid.SetColumn(tempArea2, 1);
                grid.Children.Add(tempArea2);
            }
        }
        #endregion

        #region + public methods
        /// <summary>
        /// Reloads the waste areas from the database into display management. This method does not
        /// redraw by itself, so a caller that wants the change visible follows it with UpdateView.
        /// </summary>
        public void UpdateMacuFromProtocol()
        {
            if (this._displayManagement != null)
            {
                this._displayManagement.ReadMaculatureFromDB();
            }
        }

        /// <summary>
        /// Redraws the whole map, with the statistics unless updateStatistics is false.
        /// </summary>
        public void UpdateView(bool updateStatistics = true)
        {
            UpdateView(updateStatistics, false);
        }

        /// <summary>
        /// With onlySelectedRects false, the map is fully redrawn: the wait cursor is set,
        /// LineMacuTop is shown only in production mode, the canvases are resized, the map is
        /// cleared and redrawn with or without statistics. With onlySelectedRects true, sizing and
        /// clearing are skipped and only markers are refreshed.
        /// </summary>
        public void UpdateView(bool updateStatistics, bool onlySelectedRects)
        {
            // Exceptions thrown while drawing are caught and not reported to the caller. The
            // finally block puts the arrow cursor back on every path, including the markers-only
            // path that never set the wait cursor.
            try
            {
                if (_displayManagement != null)
                {
                    if (!onlySelectedRects)
                    {
                        Cursor = Cursors.Wait;

                        if (_displayManagement.OperationMode == OperationMode.Production)
                        {
                            LineMacuTop.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            LineMacuTop.Visibility = Visibility.Collapsed;
                        }

                        // The main canvas gets both dimensions from display management. The
                        // lane-check canvas follows only its height, and the maculature and status
                        // canvases follow only its width, because each shares one axis with it.
                        CanvasRollmapDraw.Width = _displayManagement.CanvasWidth;
                        CanvasRollmapDraw.Height = _displayManagement.CanvasHeight;
                        CanvasLaneCheck.Height = _displayManagement.CanvasHeight;
                        CanvasMaculature.Width = _displayManagement.CanvasWidth;
                        CanvasStatus.Width = _displayManagement.CanvasWidth;
                        ClearRollmap();
                        if (updateStatistics == false)
                        {
                            UpdateRollmap(UpdateElementSelect.Draw);
                        }
                        else
                        {
                            UpdateRollmap(UpdateElementSelect.DrawAndStatistics);
                        }
                    }
                    else
                    {
                        UpdateRollmap(UpdateElementSelect.Marker);
                    }
                }
            }
            catch (Exception)
            {

            }
            finally
            {
                Cursor = Cursors.Arrow;
            }
        }

        /// <summary>
        /// Puts a temporary waste area under the key VSTR_MACUTMP, reaching from the current sync
        /// position to five units past it; for example, position 1000 gives 1000 to 1005. Any
        /// earlier entry with that key is removed first, so Add never meets a duplicate key and at
        /// most one temporary area exists. The last argument reads the control's own OperationMode,
        /// not the display management's. Nothing is redrawn here.
        /// </summary>
        public void StartMacuCut()
        {
            if (_displayManagement != null)
            {
                if (_displayManagement.MaculatureItemList != null)
                {
                    if (_displayManagement.MaculatureItemList.ContainsKey(SpecialAreaTabColumns.VSTR_MACUTMP))
                    {
                        _displayManagement.MaculatureItemList.Remove(SpecialAreaTabColumns.VSTR_MACUTMP);
                    }
                    _displayManagement.MaculatureItemList.Add(SpecialAreaTabColumns.VSTR_MACUTMP, new MaculatureItem(this._displayManagement, SpecialAreaTabColumns.VSTR_MACUTMP, _displayManagement.CurrentSyncPos, _displayManagement.CurrentSyncPos + 5, OperationMode == OperationMode.Maculature));
                }
            }
        }

        /// <summary>
        /// Drops the temporary cut area and reloads the stored waste areas, so they replace the
        /// temporary one. The view is redrawn whenever the list exists, even if there was no
        /// temporary entry. The result is true on every path.
        /// </summary>
        public bool CompeleteMacuCut()
        {
            if (_displayManagement != null)
            {
                if (_displayManagement.MaculatureItemList != null)
                {
                    if (_displayManagement.MaculatureItemList.ContainsKey(SpecialAreaTabColumns.VSTR_MACUTMP))
                    {
                        _displayManagement.MaculatureItemList.Remove(SpecialAreaTabColumns.VSTR_MACUTMP);
                        _displayManagement.ReadMaculatureFromDB();
                    }
                    
                    UpdateView(true, false);
                }
            }
            return true;
        }

        /// <summary>
        /// Recomputes defect level assignments on the data server and then rereads the defects.
        /// Nothing happens when there is no data server.
        /// </summary>
        public void CalcAndUpdateDefectLevel(DefectLevelClassData levelClasses)
        {
            if (_dataserver != null)
            {
                _dataserver.CalcDefectLevelClassAssigns(levelClasses);
                ReadAndUpdateDefects();
            }
        }

        /// <summary>
        /// The defects at the given level are selected first, and the status is then applied to
        /// that selection, so the order of these two calls matters. A redraw with statistics
        /// follows.
        /// </summary>
        public void DefectSetStatusByLevel(int level, DefectData.DefectStatusType status)
        {
            if (_displayManagement != null)
            {
                _displayManagement.SelectDefectByLevel(level);
                _displayManagement.SetSelectedDefectsStatus(status);
                UpdateView(true, false);
            }
        }

        /// <summary>
        /// The viewer is scrolled to DEFAULT_MARK_POS divided by ImageScaleX; for example, 2000
        /// with scale 4 gives an offset of 500. That scale is the one before CalcImageScale runs
        /// below. The viewer's offset is copied into HorizontalScrollOffset so display management
        /// matches the viewer. The selection event is raised after the redraw.
        /// </summary>
        public void ZoomIn()
        {
            if (_displayManagement != null)
            {
                _displayManagement.Zoom(true);

                ScrollViewRollmap.ScrollToHorizontalOffset(_displayManagement.DEFAULT_MARK_POS / _displayManagement.ImageScaleX);

                _displayManagement.HorizontalScrollOffset = ScrollViewRollmap.HorizontalOffset;

                _displayManagement.CalcCanvasSize();
                _displayManagement.CalcImageScale();

                UpdateView(true, false);
                CreateSelectedEvent();
            }
        }

        /// <summary>
        /// Same sequence as ZoomIn, with the zoom stepped outward.
        /// </summary>
        public void ZoomOut()
        {
            if (_displayManagement != null)
            {
                _displayManagement.Zoom(false);

                ScrollViewRollmap.ScrollToHorizontalOffset(_displayManagement.DEFAULT_MARK_POS / _displayManagement.ImageScaleX);

                _displayManagement.HorizontalScrollOffset = ScrollViewRollmap.HorizontalOffset;

                _displayManagement.CalcCanvasSize();
                _displayManagement.CalcImageScale();

                UpdateView(true, false);
                CreateSelectedEvent();
            }
        }

        /// <summary>
        /// Same sequence as ZoomIn, but ZoomAll sets the zoom instead of stepping it.
        /// </summary>
        public void ZoomAll()
        {
            if (_displayManagement != null)
            {
                _displayManagement.ZoomAll();

                ScrollViewRollmap.ScrollToHorizontalOffset(_displayManagement.DEFAULT_MARK_POS / _displayManagement.ImageScaleX);

                _displayManagement.HorizontalScrollOffset = ScrollViewRollmap.HorizontalOffset;

                _displayManagement.CalcCanvasSize();
                _displayManagement.CalcImageScale();

                UpdateView(true, false);
                CreateSelectedEvent();
            }
        }

        /// <summary>
        /// Advances the selection and centres the defect. The viewer then scrolls to ZoomXStartPos
        /// divided by ImageScaleX. Canvas size and scale are not recomputed because the zoom is
        /// unchanged. The selection event follows the redraw, so listeners see the new defect.
        /// </summary>
        public void SelectNextDefect()
        {
            if (_displayManagement != null)
            {
                _displayManagement.SelectNextDefect();
                _displayManagement.ScrollDefectToCenter();

                ScrollViewRollmap.ScrollToHorizontalOffset(_displayManagement.ZoomXStartPos / _displayManagement.ImageScaleX);
                _displayManagement.HorizontalScrollOffset = ScrollViewRollmap.HorizontalOffset;

                UpdateView(true, false);
                CreateSelectedEvent();
            }
        }

        /// <summary>
        /// Mirror of SelectNextDefect, moving the selection backward.
        /// </summary>
        public void SelectPreviousDefect()
        {
            if (_displayManagement != null)
            {
                _displayManagement.SelectPreviousDefect();
                _displayManagement.ScrollDefectToCenter();

                ScrollViewRollmap.ScrollToHorizontalOffset(_displayManagement.ZoomXStartPos / _displayManagement.ImageScaleX);
                _displayManagement.HorizontalScrollOffset = ScrollViewRollmap.HorizontalOffset;

                UpdateView(true, false);
                CreateSelectedEvent();
            }
        }

        /// <summary>
        /// Display management shifts the view to the upper lane, and the map is redrawn. No
        /// selection event is raised.
        /// </summary>
        public void ScrollToUpperLane()
        {
            if (_displayManagement != null)
            {
                _displayManagement.ScrollToUpperLane();
                UpdateView(true, false);
            }
        }

        /// <summary>
        /// Display management shifts the view to the lower lane, and the map is redrawn. No
        /// selection event is raised.
        /// </summary>
        public void ScrollToLowerLane()
        {
            if (_displayManagement != null)
            {
                _displayManagement.ScrollToLowerLane();
                UpdateView(true, false);
            }
        }

        /// <summary>
        /// Flips the status of the currently selected defects, then redraws with statistics.
        /// </summary>
        public void SwitchSelectedStates()
        {
            if (_displayManagement != null)
            {
                _displayManagement.SwitchSelectedDefectsStatus();
                UpdateView(true, false);
            }
        }

        /// <summary>
        /// Runs only when both the data server and display management exist and at least one waste
        /// area is selected. If GetSingleSelectedMacu returns null, nothing is deleted, but the
        /// selection handler is still raised with an empty string and the view is still redrawn.
        /// </summary>
        public void DeleteSelectedWaste()
        {
            if (_dataserver != null)
            {
                if (_displayManagement != null)
                {
                    if (_displayManagement.GetSelectedMacuCount() >= 1)
                    {
                        var area = _displayManagement.GetSingleSelectedMacu();
                        if (area != null)
                        {
                            // Deletes the area in the database by its MacuId, then reloads the
                            // list so the display no longer holds the removed area.
                            _dataserver.DeleteMacuArea(area.MacuId);
                            _displayManagement.ReadMaculatureFromDB();
                        }

                        macuSelectedHandler?.Invoke(this, new MacuSelectedEventArgs(""));

                        UpdateView(true, false);
                    }
                }
            }
        }

        #endregion
    }
}
