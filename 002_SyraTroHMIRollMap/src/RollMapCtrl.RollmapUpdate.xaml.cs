/*
 * Handles mouse input on the roll map and rebuilds its drawings. Clicks on maculature rectangles
 * and sync marker flags clear earlier selections in _displayManagement, select the clicked item,
 * call UpdateView and, where the mode calls for it, raise the selected event. UpdateRollmap always
 * recomputes canvas size and image scale first. It then rebuilds only the sections whose
 * UpdateElementSelect flags are set, each by removing a visual from CanvasRollmapDraw, recreating
 * its drawing and adding it back. The scale, the lane checkboxes and labels, and the statistic
 * bars are laid out from _displayManagement values and MainParameterNr.Default settings.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;
using System.Security.Principal;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Windows.Media.Animation;
using SyraTro.Misc;
using SyraTro.Data.Query;
using SyraTro.HMI.RollMap.EventArguments;
using SyraTro.Reel;
using System.Linq;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Effects;
using System.Windows.Threading;
using SyraTro.HMI.RollMap.Properties;

namespace SyraTro.HMI.RollMap
{
    public partial class RollMapCtrl : UserControl
    {
        #region - Singel Visual Objects -

        /// <summary>
        /// Casts the sender to Rectangle and its Tag to MaculatureItem. Any exception, from a
        /// failed cast or from the selection and redraw calls, ends the handler silently through
        /// the empty catch.
        /// </summary>
        private void SingleMacu_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Marking the click handled keeps handlers further up the element tree that skip
                // handled events from also acting on it.
                e.Handled = true;
                var rect = (Rectangle)sender;
                var item = (MaculatureItem)rect.Tag;

                _isNewMacuOp = true;
                // Defects, maculature and sync markers are all unselected first, so after the next
                // call only this maculature item is selected.
                _displayManagement.UnselectAllDefectsAndMacu();
                _displayManagement.UnselectAllSyncMarkers();

                _displayManagement.SelectMacuByItemId(item.MacuId);

                UpdateView(false, false);
                CreateSelectedEvent();
            }
            catch
            {
            }
        }

        /// <summary>
        /// These four handlers only mark the event handled. Mouse input over a maculature rectangle
        /// then does nothing in handlers higher up that ignore handled events; only the left button
        /// release above acts on it.
        /// </summary>
        private void SingleMacu_MouseLeave(object sender, MouseEventArgs e)
        {
            e.Handled = true;
        }

        private void SingleMacu_MouseMove(object sender, MouseEventArgs e)
        {
            e.Handled = true;
        }

        private void SingleMacu_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            e.Handled = true;
        }

        private void SingleMacu_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
        }


        #endregion

        #region - Events -

        /// <summary>
        /// Raises syncOffsetRequested with the absolute start position of the defect shown in the
        /// popup. Nothing happens when no popup defect data is set or when no handler is attached.
        /// </summary>
        private void ButtonSync_Click(object sender, RoutedEventArgs e)
        {
            if (_popupDefectData != null)
            {
                syncOffsetRequested?.Invoke(this, new RollMapOffsetEventArgs(_popupDefectData.AbsStartPosition));
            }
        }

        /// <summary>
        /// Passes the current _displayManagement.Offset to rollMapOffsetHandler subscribers when
        /// the start position visual reports a click.
        /// </summary>
        private void _startPosVisual_StartPosClickedEvent()
        {
            rollMapOffsetHandler?.Invoke(this, new RollMapOffsetEventArgs(_displayManagement.Offset));
        }

        /// <summary>
        /// Hovering shows a sync marker popup only while _isSingleSyncMarkerSelected is false. The
        /// Tag check compares exact types with GetType, so an object of a type derived from
        /// SyncMarkerItem would not match.
        /// </summary>
        private void polygonFlag_MouseEnter(object sender, MouseEventArgs e)
        {
            var polygon = (Polygon)sender;

            if (polygon != null && polygon.Tag != null)
            {
                if (polygon.Tag.GetType() == typeof (SyncMarkerItem))
                {
                    if (!_isSingleSyncMarkerSelected)
                    {
                        var syncItem = (SyncMarkerItem)polygon.Tag;
                        ShowSyncMarkerPopup(syncItem);
                    }
                }
            }
        }

        /// <summary>
        /// The popup closes on leave only while no single sync marker is flagged as selected.
        /// </summary>
        private void polygonFlag_MouseLeave(object sender, MouseEventArgs e)
        {
            if(!_isSingleSyncMarkerSelected)
                PopupSyncMarker.IsOpen = false;
        }

        private void polygonFlag_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            var polygon = (Polygon)sender;

            // The flag is reset before ShowSyncMarkerPopup runs for the clicked marker.
            _isSingleSyncMarkerSelected = false;
            if (polygon.Tag != null)
            {
                if (polygon.Tag.GetType() == typeof(SyncMarkerItem))
                {
                    var syncItem = (SyncMarkerItem)polygon.Tag;

                    ShowSyncMarkerPopup(syncItem);

                    // Deselect all defects
                    _displayManagement.UnselectAllDefectsAndMacu();

                    // Deselect all Syncmarkers
                    _displayManagement.UnselectAllSyncMarkers();
                    
                    // Save the sync marker Id into list
                    if (this.OperationMode == OperationMode.EvaluationReel)
                    {
                        // Only in EvaluationReel mode is the marker ID recorded in
                        // SelectedSyncMarkerList and the selected event raised. In other modes a
                        // click only shows the popup and the marker.
                        _displayManagement.SelectedSyncMarkerList.Add(syncItem.ID);
                    }

                    // Show Syncmarker Popup for the selected Sync Marker
                    _displayManagement.ShowSyncMarkerById(syncItem.ID);

                    UpdateView(false, false);

                    if (this.OperationMode == OperationMode.EvaluationReel)
                    {
                        CreateSelectedEvent();
                    }
                }
            }
        }

        /// <summary>
        /// Clears all selections, steps _displayManagement back to the previous sync marker and
        /// treats the first visible marker as the current one. If the visible list is null or
        /// empty, no popup opens and only the view is redrawn.
        /// </summary>
        private void ButtonSyncMarkLeft_Click(object sender, RoutedEventArgs e)
        {
            _displayManagement.UnselectAllDefectsAndMacu();
            _displayManagement.UnselectAllSyncMarkers();

            _displayManagement.ShowSyncMarkerByPrevious();

            var visibleSyncList = _displayManagement.GetVisibleSyncMarker();

            if (visibleSyncList != null)
            {
                if (visibleSyncList.Count > 0)
                {
                    ShowSyncMarkerPopup(visibleSyncList[0]);

                    if (this.OperationMode == OperationMode.EvaluationReel)
                    {
                        _displayManagement.SelectedSyncMarkerList.Add(visibleSyncList[0].ID);
                        CreateSelectedEvent();
                    }
                }
            }

            UpdateView(false, false);
        }

        /// <summary>
        /// Mirrors ButtonSyncMarkLeft_Click but steps forward with ShowSyncMarkerByNext; the same
        /// handling of empty lists and of EvaluationReel mode applies.
        /// </summary>
        private void ButtonSyncMarkRight_Click(object sender, RoutedEventArgs e)
        {
            _displayManagement.UnselectAllDefectsAndMacu();
            _displayManagement.UnselectAllSyncMarkers();

            _displayManagement.ShowSyncMarkerByNext();

            var visibleSyncList = _displayManagement.GetVisibleSyncMarker();

            if (visibleSyncList != null)
            {
                if (visibleSyncList.Count > 0)
                {
                    ShowSyncMarkerPopup(visibleSyncList[0]);

                    if (this.OperationMode == OperationMode.EvaluationReel)
                    {
                        _displayManagement.SelectedSyncMarkerList.Add(visibleSyncList[0].ID);
                        CreateSelectedEvent();
                    }
                }
            }

            UpdateView(false, false);
        }

        #endregion

        #region - Rollmap -

        /// <summary>
        /// Rebuilds the roll map sections selected in elementsToUpdate. Canvas size and image scale
        /// are recalculated on every call, and both draw canvases receive the new CanvasHeight
        /// before any section runs.
        /// </summary>
        private void UpdateRollmap(UpdateElementSelect elementsToUpdate)
        {
            _displayManagement.CalcCanvasSize();
            _displayManagement.CalcImageScale();
            CanvasRollmapDraw.Height = _displayManagement.CanvasHeight;
            CanvasLaneCheck.Height = _displayManagement.CanvasHeight;

            // Each section runs when its own flag or All is set. The Statistic section at the end
            // checks only its own flag, so All does not refresh the statistic bars.
            if (elementsToUpdate.HasFlag(UpdateElementSelect.All) || elementsToUpdate.HasFlag(UpdateElementSelect.Scale))
            {
                UpdateScale();
            }

            if (elementsToUpdate.HasFlag(UpdateElementSelect.All) || elementsToUpdate.HasFlag(UpdateElementSelect.Lane))
            {
                // Each visual is removed before it is added again because adding an element that
                // is already a child of the panel throws. Re-adding also moves it to the end of
                // the child list, so it draws above children added earlier.
                _displayManagement.UpdateLanesDisplayCoords();
                
                // Remove lane visual from canvas and create an new one
                if (CanvasRollmapDraw.Children.Contains(_lanesVisual))
                {
                    CanvasRollmapDraw.Children.Remove(_lanesVisual);
                }
                _lanesVisual.CreateLanesDrawingVisual();
                
                // Add the new Lane visual
                CanvasRollmapDraw.Children.Add(_lanesVisual);

                // The lane checkbox column is rebuilt from the lane coordinates just updated.
                UpdateLanesCheckbox();


            }

            // The defect section also refreshes maculature and place-area coordinates. The
            // place-area visual is redrawn only in EvaluationReel mode and is added before the
            // defect visual, so defects are drawn above it.
            if (elementsToUpdate.HasFlag(UpdateElementSelect.All) || elementsToUpdate.HasFlag(UpdateElementSelect.Defect))
            {
                _displayManagement.UpdateMaculatureDisplayCoords();

                _displayManagement.UpdateDefectsDisplayCoords();

                _displayManagement.UpdatePlaceAreaDisplayCoords();

                if (this.OperationMode == OperationMode.EvaluationReel)
                {
                    // Remove Placearea visual from canvas and create an new one
                    if (CanvasRollmapDraw.Children.Contains(_placeAreasVisual))
                    {
                        CanvasRollmapDraw.Children.Remove(_placeAreasVisual);
                    }
                    _placeAreasVisual.CreatePlaceAreaDrawingVisual();
                    CanvasRollmapDraw.Children.Add(_placeAreasVisual);
                }

                // Remove defect visual from canvas and create an new one
                if (CanvasRollmapDraw.Children.Contains(_defectsVisual))
                {
                    CanvasRollmapDraw.Children.Remove(_defectsVisual);
                }
                _defectsVisual.CreateDefectsDrawingVisual();
                CanvasRollmapDraw.Children.Add(_defectsVisual);
            }

            // With All set, both this section and the Selected section call UpdateStatusInfo; only
            // the Selected section clears CanvasStatus first.
            if (elementsToUpdate.HasFlag(UpdateElementSelect.All) || elementsToUpdate.HasFlag(UpdateElementSelect.Status))
            {
                _displayManagement.UpdateStatusDisplayCoords();
                _displayManagement.UpdateMaskSensitivityDisplayCoords();
                _displayManagement.UpdateSyncMarkersDisplayCoords();

                UpdateStatusInfo();
            }
            
            // With All, the selected visual is re-added after lanes, place areas and defects, so
            // the selection highlight lies above them.
            if (elementsToUpdate.HasFlag(UpdateElementSelect.All) || elementsToUpdate.HasFlag(UpdateElementSelect.Selected))
            {
                // Remove selected visual from canvas and create an new one
                if (CanvasRollmapDraw.Children.Contains(_selectedVisual))
                {
                    CanvasRollmapDraw.Children.Remove(_selectedVisual);
                }
                _selectedVisual.CreateSelectedDrawingVisual();
                CanvasRollmapDraw.Children.Add(_selectedVisual);

                CanvasStatus.Children.Clear();
                UpdateStatusInfo();
            }

            // Maculature coordinates are updated here again, even if the Defect section already
            // did so. The slider lives in its own CanvasMaculature, which is cleared completely
            // before the slider visual is added back.
            if (elementsToUpdate.HasFlag(UpdateElementSelect.All) || elementsToUpdate.HasFlag(UpdateElementSelect.Maculature))
            {
                _displayManagement.UpdateMaculatureDisplayCoords();

                // Remove maculature visual from canvas and create an new one
                if (CanvasRollmapDraw.Children.Contains(_macuVisual))
                {
                    CanvasRollmapDraw.Children.Remove(_macuVisual);
                }
                _macuVisual.CreateMacuDrawingVisual();
                CanvasRollmapDraw.Children.Add(_macuVisual);

                CanvasMaculature.Children.Clear();
                _macuSliderVisual.CreateMacuSliderDrawingVisual();
                CanvasMaculature.Children.Add(_macuSliderVisual);
            }

            // Rewinder lines are rebuilt only in ProductionReel mode. In other modes an existing
            // rewinder visual is left on the canvas unchanged.
            if (elementsToUpdate.HasFlag(UpdateElementSelect.All) || elementsToUpdate.HasFlag(UpdateElementSelect.RewinderLine))
            {
                if (_displayManagement.OperationMode == OperationMode.ProductionReel)
                {
                    _displayManagement.UpdateRewinderLineCoords();

                    if (CanvasRollmapDraw.Children.Contains(_rewinderLinesVisual))
                    {
                        CanvasRollmapDraw.Children.Remove(_rewinderLinesVisual);
                    }
                    _rewinderLinesVisual.CreateRewinderLineDrawingVisual();
                    CanvasRollmapDraw.Children.Add(_rewinderLinesVisual);
                }
            }

            if (elementsToUpdate.HasFlag(UpdateElementSelect.Statistic))
            {
                UpdateStatisticBars();
            }
        }

        /// <summary>
        /// Returns sync markers to their default state: the popup is closed, the click-selection
        /// flag is cleared, no marker is selected, all markers are visible, and the view is
        /// redrawn.
        /// </summary>
        private void ReinitSyncMarkers()
        {
            PopupSyncMarker.IsOpen = false;
            _isSingleSyncMarkerSelected = false;

            _displayManagement.UnselectAllSyncMarkers();

            _displayManagement.SetSyncMarkerVisibility(true);

            UpdateView(false, false);
        }

        /// <summary>
        /// Empties both roll map canvases, including the visuals that UpdateRollmap later re-adds.
        /// CanvasScale, CanvasStatus and CanvasMaculature are not touched.
        /// </summary>
        private void ClearRollmap()
        {
            CanvasRollmapDraw.Children.Clear();
            CanvasLaneCheck.Children.Clear();
        }

        /// <summary>
        /// Removal happens in a second pass because changing Children while enumerating it would
        /// invalidate the enumerator. Rectangles are removed only when their Tag is exactly a
        /// DefectItem, while every Label is removed whatever its Tag.
        /// </summary>
        private void ClearRollmapDefects()
        {
            var removeItemList = new List<UIElement>();
            foreach (UIElement child in CanvasRollmapDraw.Children)
            {
                if (child.GetType() == typeof(Rectangle))
                {
                    var childRect = (Rectangle)child;
                    if (childRect.Tag != null && (childRect.Tag.GetType() == typeof(DefectItem) || child.GetType() == typeof(Label)))
                    {
                        removeItemList.Add(childRect);
                    }
                }
                else if (child.GetType() == typeof(Label))
                {
                    removeItemList.Add(child);
                }
            }

            foreach (var removeChild in removeItemList)
            {
                CanvasRollmapDraw.Children.Remove(removeChild);
            }
        }

        /// <summary>
        /// Nothing is drawn until CanvasRollmapDraw has a laid-out width above zero. The line
        /// spacing is the scale width minus both margins, divided by NoOfScaleDist. Example: width
        /// 1000, left 40, right 60 and 10 distances give 90, so line i sits at 40 + (int)(i * 90).
        /// The loop advances by DistBetweenScaleLinesInNo.
        /// </summary>
        private void UpdateScale()
        {
            if (CanvasRollmapDraw.ActualWidth > 0)
            {
                if (_displayManagement != null)
                {
                    CanvasScale.Children.Clear();
                    var scaleDistLines = ((CanvasScale.ActualWidth - _displayManagement.DistRightLastScale - _displayManagement.DistLeftFirstScale) / MainParameterNr.Default.Scale.NoOfScaleDist);

                    for (var i = 0; i < MainParameterNr.Default.Scale.NoOfScaleLines; i = i + MainParameterNr.Default.Scale.DistBetweenScaleLinesInNo)
                    {
                        try
                        {
                            // x-Achse
                            Line line = new Line();
                            line.StrokeThickness = MainParameterNr.Default.Scale.StrokeThicknessScaleLines;
                            line.Stroke = Brushes.Black;
                            line.X1 = _displayManagement.DistLeftFirstScale + (int)(i * scaleDistLines);
                            line.X2 = _displayManagement.DistLeftFirstScale + (int)(i * scaleDistLines);
                            line.Y1 = MainParameterNr.Default.Scale.Y1ScaleLines;
                            line.Y2 = CanvasScale.ActualHeight * MainParameterNr.Default.Scale.Y2ScaleLines;
                            CanvasScale.Children.Add(line);
                        }
                        catch
                        {
                        }
                    }

                    // Label values divide the zoom range into NoOfScaleText steps and convert them
                    // with the unit divider. Example: start 0, end 5000 and 10 steps give 500, so
                    // i = 2 yields 1000 before division. Labels are placed with the line spacing,
                    // so label i lines up with line i only when NoOfScaleText matches
                    // NoOfScaleDist.
                    var scaleUnitStep = (double)(_displayManagement.ZoomXEndPos - _displayManagement.ZoomXStartPos) / MainParameterNr.Default.Scale.NoOfScaleText;
                    for (var i = 0; i < MainParameterNr.Default.Scale.NoOfScaleLines; i = i + MainParameterNr.Default.Scale.DistanceBetweenScaleTextInNo)
                    {
                        try
                        {
                            var xPos = (_displayManagement.ZoomXStartPos + (i * scaleUnitStep)) / UnitDividers.GetFormatBaseUnitDivider();
                            // Round value
                            if (_displayManagement.ZoomXEndPos - _displayManagement.ZoomXStartPos > MainParameterNr.Default.Scale.ZoomHeightLimit * UnitDividers.GetFormatBaseUnitDivider())
                            {
                                xPos = Math.Round(xPos, MainParameterNr.Default.Scale.RoundScalePositionSmall);
                            }
                            else
                            {
                                xPos = Math.Round(xPos, MainParameterNr.Default.Scale.RoundScalePositionBig);
                            }

                            // The first label is shifted left by the full DistTextBorderX, and all
                            // later labels by DistTextBorderXHalf.
                            if (i == 0)
                            {
                                DrawText(_displayManagement.DistLeftFirstScale + i * scaleDistLines - MainParameterNr.Default.Scale.DistTextBorderX,
                                    ((CanvasScale.ActualHeight) * (MainParameterNr.Default.Scale.ScaleTextPosY)),
                                    xPos + "" + UnitDividers.GetFormatBaseUnit(),
                                    Colors.Black,
                                    CanvasScale);
                            }
                            else
                            {
                                DrawText(_displayManagement.DistLeftFirstScale + i * scaleDistLines - MainParameterNr.Default.Scale.DistTextBorderXHalf,
                                    (CanvasScale.ActualHeight) * (MainParameterNr.Default.Scale.ScaleTextPosY),
                                    xPos + "" + UnitDividers.GetFormatBaseUnit(),
                                    Colors.Black,
                                    CanvasScale);
                            }
                        }
                        catch
                        {
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds a number label for each lane whose display rectangle exceeds the minimum width and
        /// height. In ProductionReel mode with editing allowed, each such lane also gets a checkbox
        /// showing whether it is active. Lanes are taken in the order LaneItemList.Values
        /// enumerates them. An exception outside the inner try, such as an invalid Name from
        /// LaneId, stops the whole loop, whereas a checkbox failure skips only that checkbox.
        /// </summary>
        private void UpdateLanesCheckbox()
        {
            try
            {
                if (_displayManagement != null)
                {
                    if (_displayManagement.LaneItemList != null)
                    {
                        for (var i = 0; i < _displayManagement.LaneItemList.Count; i++)
                        {
                            var item = _displayManagement.LaneItemList.Values.ElementAt(i);

                            if (item.DisplayCoords.Width > MainParameterNr.Default.Lanes.LimitMinDisplayCoordWith)
                            {
                                if (item.DisplayCoords.Height > MainParameterNr.Default.Lanes.LimitMinDisplayCoordHeight)
                                {
                                    if (_displayManagement.OperationMode == OperationMode.ProductionReel)
                                    {
                                        if (_isEditAllowed)
                                        {
                                            try
                                            {

                                                var height = MainParameterNr.Default.LanesUi.CheckBoxHeight;
                                                var checkLane = new CheckBox
                                                {
                                                    Height = height,
                                                    Padding = new Thickness(MainParameterNr.Default.LanesUi.PaddingLeft,
                                                        MainParameterNr.Default.LanesUi.PaddingTop,
                                                        MainParameterNr.Default.LanesUi.PaddingRight,
                                                        MainParameterNr.Default.LanesUi.PaddingBottom),
                                                    LayoutTransform = new ScaleTransform(MainParameterNr.Default.LanesUi.ScaleTransformX,
                                                        MainParameterNr.Default.LanesUi.ScaleTransformY),
                                                    Focusable = false,
                                                    Name = item.LaneId,

                                                };
                                               
                                                // The handlers are attached before IsChecked is set,
                                                // so checkLane_Checked runs once for every active
                                                // lane during the rebuild. Setting false on a new
                                                // checkbox raises no event because false is already
                                                // its default.
                                                checkLane.Checked += checkLane_Checked;
                                                checkLane.Unchecked += checkLane_Unchecked;
                                                checkLane.Content = "";

                                                CanvasLaneCheck.Children.Add(checkLane);
                                                // The top edge is the lane midpoint minus part of
                                                // the checkbox height. Example: with both settings
                                                // at 2, Top 100, Bottom 140 and height 20 give 120 -
                                                // 10 = 110, which centers the box on the lane.
                                                Canvas.SetTop(checkLane, (item.DisplayCoords.Top + item.DisplayCoords.Bottom) / MainParameterNr.Default.LanesUi.DistanceLane -
                                                                         height / MainParameterNr.Default.LanesUi.HeightCalcValue);
                                                Canvas.SetRight(checkLane,
                                                    MainParameterNr.Default.LanesUi.SetRight);
                                                if (item.LaneDefData.Status ==
                                                    UseAreaStatusData.LStatus.Active)
                                                {
                                                    checkLane.IsChecked = true;
                                                }
                                                else
                                                {
                                                    checkLane.IsChecked = false;
                                                }

                                            }
                                            catch
                                            {

                                            }
                                        }
                                    }

                                    // The label is added whatever the mode or edit right, and it
                                    // shares the lane's vertical position rule with the checkbox
                                    // but is anchored from the left edge.
                                    var label = new Label
                                    {
                                        Content = item.LaneNumber,
                                        Focusable = MainParameterNr.Default.LanesUi.LabelFocusable,
                                        Name = item.LaneId,
                                        Height = MainParameterNr.Default.LanesUi.LabelHeight,
                                        Padding = new Thickness(MainParameterNr.Default.LanesUi.LabelPadding),
                                        VerticalContentAlignment = System.Windows.VerticalAlignment.Top
                                    };

                                    CanvasLaneCheck.Children.Add(label);
                                    Canvas.SetTop(label, (item.DisplayCoords.Top + item.DisplayCoords.Bottom) / MainParameterNr.Default.LanesUi.DistanceLane - label.Height / MainParameterNr.Default.LanesUi.HeightCalcValue);
                                    Canvas.SetLeft(label, MainParameterNr.Default.LanesUi.SetLeft);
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
        /// Resizes and redraws the total and per-lane status controls. The lane control is
        /// refreshed only while rollMap is taller than UpdateStatsLaneRollMapHeight.
        /// </summary>
        private void UpdateStatisticBars()
        {
            if (StatusCtrlTotal != null)
            {
                StatusCtrlTotal.OverLapCanvas.Height = MainParameterNr.Default.UI.UpdateStatsTotalOverCanvas;
                StatusCtrlTotal.Clear();
                StatusCtrlTotal.UpdateView();
            }

            if (StatusCtrlLane != null)
            {
                if (rollMap.ActualHeight > MainParameterNr.Default.UI.UpdateStatsLaneRollMapHeight)
                {
                    StatusCtrlLane.StatusViewer.Height = ScrollViewRollmap.ActualHeight - CanvasHideHorizontalScrollbar.ActualHeight;

                    // When the measured ActualHeight equals UpdateStatsLaneCanvasHeight, the bar
                    // graph takes the Height assigned in UpdateRollmap; otherwise it takes the
                    // measured ActualHeight.
                    if (CanvasRollmapDraw.ActualHeight == MainParameterNr.Default.UI.UpdateStatsLaneCanvasHeight)
                    {
                        StatusCtrlLane.BarGraphCanvas.Height = CanvasRollmapDraw.Height;
                    }
                    else
                    {
                        StatusCtrlLane.BarGraphCanvas.Height = CanvasRollmapDraw.ActualHeight;
                    }
                    
                    // The overlap height adds the scale, status and maculature background heights
                    // to the height of the canvas that hides the horizontal scrollbar.
                    StatusCtrlLane.OverLapCanvas.Height = _displayManagement.ScaleBackgroundHeight + _displayManagement.StatusBackgroundHeight + _displayManagement.MaculatureBackgroundHeight + CanvasHideHorizontalScrollbar.ActualHeight;
                    StatusCtrlLane.Clear();
                    StatusCtrlLane.UpdateView();
                }
            }
        }

        #endregion
    }
}
