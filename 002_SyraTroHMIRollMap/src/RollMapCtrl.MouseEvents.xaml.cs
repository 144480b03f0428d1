/*
 * Handles mouse input on the roll map control. A drag box on the draw canvas either zooms to that
 * region, with the vertical range snapped to whole lanes, or in multi-select mode selects the
 * defects and maculatures inside it; a release with no box selects by click position instead. On
 * the maculature slider bar in edit mode, a press arms a new-area operation and records the start
 * X, each move resizes a yellow preview rectangle, and the release or leave writes the area to the
 * data server and reloads maculatures. Scroll changes keep the status, maculature and lane-check
 * viewers aligned with the roll map and move the zoom window. The handlers share
 * _regionSelectRect, _isMultiSelect, _isNewMacuOp, _macuMouseClickPosX and _newMacuRect, so that
 * press, move and release order matters.
 */
using SyraTro.Data.Query;
using SyraTro.HMI.RollMap.EventArguments;
using SyraTro.HMI.Utilities;
using SyraTro.Misc;
using SyraTro.Reel;
using static SyraTro.Reel.DefectData;
using static SyraTro.Reel.MaculatureAreaData;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace SyraTro.HMI.RollMap
{
    /// <summary>
    /// Control user interface to show the manufactured product as a 2D image, the defects within the material and the maculatures.
    /// </summary>
    public partial class RollMapCtrl
    {
        #region events

        /// <summary>
        /// Called when the left mouse button is released [canvas rollmap draw mouse left button up].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Windows.Input.MouseButtonEventArgs" /> instance containing the event data.</param>
        private void CanvasRollmapDraw_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                // The region-drag flag is cleared before any other step, so it is already off even
                // if a later step throws into the catch below.
                _regionSelectActive = false;
                // A non-null rectangle means a drag drew a box; without one the release is treated
                // as a plain click in the else branch.
                if (_regionSelectRect != null)
                {
                    // Boxes of 5 pixels or less in either dimension neither zoom nor select, but
                    // they are still removed from the canvas further down, so a slight movement
                    // during a click does nothing.
                    if ((_regionSelectRect.Width > 5) && (_regionSelectRect.Height > 5))
                    {
                        if (!_isMultiSelect)
                        {
                            // Canvas X is converted to image units by subtracting the margin
                            // before the first scale mark and multiplying by ImageScaleX; for
                            // example left 150, margin 50, scale 2 and width 100 give 200 and 400.
                            var t = (Canvas.GetLeft(_regionSelectRect) - _displayManagement.DistLeftFirstScale) * _displayManagement.ImageScaleX;
                            var y = (Canvas.GetLeft(_regionSelectRect) + _regionSelectRect.Width - _displayManagement.DistLeftFirstScale) * _displayManagement.ImageScaleX;

                            // Min and Max order the pair so the zoom start never exceeds its end,
                            // whatever the sign of the scale.
                            _displayManagement.ZoomXStartPos = Math.Min(t, y);
                            _displayManagement.ZoomXEndPos = Math.Max(t, y);

                            // Vertical edges have no margin to subtract; top and bottom are simply
                            // multiplied by ImageScaleY.
                            var t1 = Canvas.GetTop(_regionSelectRect) * _displayManagement.ImageScaleY;
                            var y1 = (Canvas.GetTop(_regionSelectRect) + _regionSelectRect.Height) * _displayManagement.ImageScaleY;

                            //normalize position if direction is down -> (Y-Origin)*-1;
                            if (LaneDirection == LaneDisplayDirection.DownTop)
                            {
                                // For DownTop each value v becomes FormatWidth minus v; with
                                // FormatWidth 1000, top 200 and bottom 300 become 800 and 700,
                                // which reverses their order and is why Min and Max follow.
                                t1 = (t1 - _displayManagement.FormatWidth) * -1;
                                y1 = (y1 - _displayManagement.FormatWidth) * -1;
                            }

                            double first = Math.Min(t1, y1);
                            double last = Math.Max(t1, y1);

                            // The vertical zoom snaps to whole lanes: the start comes from a lane
                            // containing first and the end from a lane containing last. If no lane
                            // contains a value, the previous ZoomYStartPos or ZoomYEndPos stays;
                            // if a value lies on a shared boundary, the lane enumerated later
                            // wins. With lanes 0–100 and 100–200, first 50 and last 150 give a
                            // range of 0 to 200.
                            foreach (var lane in _displayManagement.LaneItemList.Values)
                            {
                                if (first >= lane.LaneDefData.Start_LeftUpperOrigin)
                                {
                                    if (first <= lane.LaneDefData.End_LeftUpperOrigin)
                                    {
                                        _displayManagement.ZoomYStartPos = lane.LaneDefData.Start_LeftUpperOrigin;
                                    }
                                }
                                if (last >= lane.LaneDefData.Start_LeftUpperOrigin)
                                {
                                    if (last <= lane.LaneDefData.End_LeftUpperOrigin)
                                    {
                                        _displayManagement.ZoomYEndPos = lane.LaneDefData.End_LeftUpperOrigin;
                                    }
                                }
                            }

                            // The canvas size is recalculated for the new zoom range before the
                            // image scale, and the scroll offset below divides by that new
                            // ImageScaleX, so these steps must stay in this order.
                            _displayManagement.CalcCanvasSize();
                            _displayManagement.CalcImageScale();
                            // Dividing the image-unit start by ImageScaleX turns it back into a
                            // pixel offset, and the offset the viewer then reports is stored as
                            // the shared scroll state.
                            ScrollViewRollmap.ScrollToHorizontalOffset(_displayManagement.ZoomXStartPos / _displayManagement.ImageScaleX);
                            _displayManagement.HorizontalScrollOffset = ScrollViewRollmap.HorizontalOffset;

                            UpdateView(true, true);
                        }
                        else
                        {
                            // Unless _keyStrgIsPressed is set, earlier defect and maculature
                            // selections are dropped so the box replaces them; with it set, the
                            // box adds to them. Sync markers are unselected in both cases.
                            if (!_keyStrgIsPressed)
                            {
                                _ = _displayManagement.UnselectAllDefectsAndMacu();
                            }

                            _ = _displayManagement.UnselectAllSyncMarkers();

                            // Selection uses the box's raw canvas coordinates, unlike the zoom
                            // branch, which converts to image units.
                            _ = _displayManagement.SelectDefectAndMacuByDisplayRect(new(Canvas.GetLeft(_regionSelectRect), Canvas.GetTop(_regionSelectRect), _regionSelectRect.Width, _regionSelectRect.Height));
                            // Resetting the flag means the next box zooms again unless
                            // multi-select is switched on anew.
                            _isMultiSelect = false;

                            UpdateView(true, true);
                            // The selection event is raised only after the view has been redrawn
                            // with the new selection.
                            CreateSelectedEvent();
                        }
                    }
                    // The box is removed and the field nulled in every outcome, including
                    // discarded small boxes, so the next release counts as a click unless a new
                    // box is drawn.
                    CanvasRollmapDraw.Children.Remove(_regionSelectRect);
                    _regionSelectRect = null;
                }
                else
                {
                    _ = _displayManagement.UnselectAllSyncMarkers();
                    // The click point is read in canvas coordinates; GetPosition is called once
                    // for X and once for Y.
                    _ = _displayManagement.SelectDefectAndMacuByDisplayPos(new(e.GetPosition(CanvasRollmapDraw).X, e.GetPosition(CanvasRollmapDraw).Y));
                    UpdateView(true, true);

                    CreateSelectedEvent();
                }
            }
            catch
            {
                //no more error handling needed here!
            }
        }

        /// <summary>
        /// Called when [mouse leave].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Windows.Input.MouseEventArgs" /> instance containing the event data.</param>
        private void CanvasRollmapDraw_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // Leaving the canvas during a drag commits the box the same way a mouse-up does, so no
            // half-drawn box stays behind; unlike mouse-up, leaving without a box selects nothing.
            try
            {
                _regionSelectActive = false;
                if (_regionSelectRect != null)
                {
                    if ((_regionSelectRect.Width > 5) && (_regionSelectRect.Height > 5))
                    {
                        if (!_isMultiSelect)
                        {
                            var t = (Canvas.GetLeft(_regionSelectRect) - _displayManagement.DistLeftFirstScale) * _displayManagement.ImageScaleX;
                            var y = (Canvas.GetLeft(_regionSelectRect) + _regionSelectRect.Width - _displayManagement.DistLeftFirstScale) * _displayManagement.ImageScaleX;

                            _displayManagement.ZoomXStartPos = Math.Min(t, y);
                            _displayManagement.ZoomXEndPos = Math.Max(t, y);

                            var t1 = Canvas.GetTop(_regionSelectRect) * _displayManagement.ImageScaleY;
                            var y1 = (Canvas.GetTop(_regionSelectRect) + _regionSelectRect.Height) * _displayManagement.ImageScaleY;

                            //normalize position if direction is down -> (Y-Origin)*-1;
                            if (LaneDirection == LaneDisplayDirection.DownTop)
                            {
                                t1 = (t1 - _displayManagement.FormatWidth) * -1;
                                y1 = (y1 - _displayManagement.FormatWidth) * -1;
                            }

                            double first = Math.Min(t1, y1);
                            double last = Math.Max(t1, y1);

                            foreach (var lane in _displayManagement.LaneItemList.Values)
                            {
                                if (first >= lane.LaneDefData.Start_LeftUpperOrigin)
                                {
                                    if (first <= lane.LaneDefData.End_LeftUpperOrigin)
                                    {
                                        _displayManagement.ZoomYStartPos = lane.LaneDefData.Start_LeftUpperOrigin;
                                    }
                                }
                                if (last >= lane.LaneDefData.Start_LeftUpperOrigin)
                                {
                                    if (last <= lane.LaneDefData.End_LeftUpperOrigin)
                                    {
                                        _displayManagement.ZoomYEndPos = lane.LaneDefData.End_LeftUpperOrigin;
                                    }
                                }
                            }

                            _displayManagement.CalcCanvasSize();
                            _displayManagement.CalcImageScale();
                            ScrollViewRollmap.ScrollToHorizontalOffset(_displayManagement.ZoomXStartPos / _displayManagement.ImageScaleX);
                            _displayManagement.HorizontalScrollOffset = ScrollViewRollmap.HorizontalOffset;
                            UpdateView(true, true);
                        }
                        else
                        {
                            if (!_keyStrgIsPressed)
                            {
                                _ = _displayManagement.UnselectAllDefectsAndMacu();
                            }

                            _ = _displayManagement.UnselectAllSyncMarkers();

                            _ = _displayManagement.SelectDefectAndMacuByDisplayRect(new(Canvas.GetLeft(_regionSelectRect), Canvas.GetTop(_regionSelectRect), _regionSelectRect.Width, _regionSelectRect.Height));
                            _isMultiSelect = false;

                            UpdateView(true, true);

                            CreateSelectedEvent();
                        }
                    }
                    CanvasRollmapDraw.Children.Remove(_regionSelectRect);
                    _regionSelectRect = null;
                }
            }
            catch
            {
                //no more error handling needed here!
            }
        }

        /// <summary>
        /// Called when a mouse button is pressed on the canvas status.
        /// Sets all sync markers to default color.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">Event arguments.</param>
        private void CanvasStatus_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            ReinitSyncMarkers();
        }

        /// <summary>
        /// Rects the sync marker mouse left button up, where the left button of the mouse was released.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">Event arguments.</param>
        private void SyncRect_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // The sender is cast directly to Rectangle, so this handler only works on rectangles;
            // any other sender throws outside a try block.
            Rectangle? tempRect = (Rectangle)sender;

            // Selections are cleared and the view redrawn first, and only then is the red frame
            // added to the canvas.
            _displayManagement.UnselectAllDefectsAndMacu();
            _displayManagement.UnselectAllSyncMarkers();
            UpdateView(true, true);

            //create the red rectangle
            Rectangle? newRect = new();
            newRect.Stroke = new SolidColorBrush(Color.FromRgb(255, 0, 0));
            newRect.StrokeThickness = 4;
            newRect.Fill = null;
            // Adding 10 to the size and subtracting 5 from top and left centres the frame with a
            // 5-pixel gap on each side; a 40 by 20 marker at (100, 60) gets a 50 by 30 frame at
            // (95, 55).
            newRect.Width = tempRect.Width + 10;    //+10 is for creating small boarder around selected defect image
            newRect.Height = tempRect.Height + 10;  //+10 is for creating small boarder around selected defect image

            _ = CanvasRollmapDraw.Children.Add(newRect);
            Canvas.SetTop(newRect, Canvas.GetTop(tempRect) - 5);
            Canvas.SetLeft(newRect, Canvas.GetLeft(tempRect) - 5);

            // Subscribers receive the current _displayManagement.Offset; with no subscriber the
            // call is skipped.
            rollMapOffsetHandler?.Invoke(this, new(_displayManagement.Offset));
        }

        /// <summary>
        /// Macus the slider bar rect mouse left button down.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">Event arguments.</param>
        private void MacuSliderBarRect_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                // A press while a maculature is selected first clears all selections and redraws
                // the view before the edit checks below run.
                if (_displayManagement.GetMacuSelected())
                {
                    _displayManagement.UnselectAllDefectsAndMacu();
                    _displayManagement.UnselectAllSyncMarkers();
                    UpdateView(true, true);
                }

                if (_displayManagement.OperationMode == OperationMode.Edit)
                {
                    if (!_displayManagement.GetMacuSelected())
                    {
                        if (IsEditAllowed)
                        {
                            // Setting _isNewMacuOp arms the move, release and leave handlers; the
                            // start X is kept in canvas pixels and converted to metric only on
                            // commit.
                            _isNewMacuOp = true;
                            if (_displayManagement.CheckIfPosIsInsideReel(e.GetPosition(CanvasRollmapDraw).X))
                            {
                                _macuMouseClickPosX = e.GetPosition(CanvasRollmapDraw).X;
                            }
                            else
                            {
                                _macuMouseClickPosX = 0;   //Sprung auf 0 wenn wir außerhalb des Rollenbereichs sind damit wir eine Fläche typieren können die größer ist als der Rollenbereich
                            }
                        }
                    }
                }
            }
            catch
            {
                //no more error handling needed here!
            }
        }

        /// <summary>
        /// Macus the slider bar rect mouse move.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">Event arguments.</param>
        private void MacuSliderBarRect_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            try
            {
                if (_isNewMacuOp)
                {
                    if (_displayManagement.OperationMode == OperationMode.Edit)
                    {
                        if (!_displayManagement.GetMacuSelected())
                        {
                            if (IsEditAllowed)
                            {
                                if (_displayManagement.CheckIfPosIsInsideReel(e.GetPosition(CanvasRollmapDraw).X))
                                {
                                    if (_newMacuRect == null)
                                    {
                                        // The preview is created on the first in-reel move only,
                                        // as a yellow outline with a semi-transparent yellow fill
                                        // (alpha 155).
                                        _newMacuRect = new Rectangle
                                        {
                                            Name = "Temp",
                                            Stroke = new SolidColorBrush(Color.FromRgb(255, 255, 0)),
                                            Fill = new SolidColorBrush(Color.FromArgb(155, 255, 255, 0))
                                        };

                                        _ = CanvasRollmapDraw.Children.Add(_newMacuRect);
                                    }

                                    // A zero start, set when the press was outside the reel, is
                                    // replaced by the first in-reel pointer X. A press at exactly
                                    // X 0 is handled the same way.
                                    if (_macuMouseClickPosX == 0)
                                    {
                                        _macuMouseClickPosX = e.GetPosition(CanvasRollmapDraw).X;
                                    }

                                    // The preview is resized only while the span does not overlap
                                    // an existing maculature; on overlap it keeps its last valid
                                    // size.
                                    if (!_displayManagement.CheckMacuOverlap(_macuMouseClickPosX, e.GetPosition(CanvasRollmapDraw).X))
                                    {
                                        // Width is the absolute distance and left is the smaller
                                        // X, so dragging leftwards works too. Height is the canvas
                                        // height minus the scale, maculature and status bands and
                                        // 25 more pixels, placed one pixel below the scale canvas.
                                        _newMacuRect.Width = Math.Abs(e.GetPosition(CanvasRollmapDraw).X - _macuMouseClickPosX);
                                        _newMacuRect.Height = (int)(CanvasRollmapDraw.ActualHeight - _displayManagement.ScaleBackgroundHeight - _displayManagement.MaculatureBackgroundHeight - _displayManagement.StatusBackgroundHeight - 25);
                                        Canvas.SetTop(_newMacuRect, CanvasScale.Height + 1);
                                        Canvas.SetLeft(_newMacuRect, Math.Min(e.GetPosition(CanvasRollmapDraw).X, _macuMouseClickPosX));
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch
            {
                //no more error handling needed here!
            }
        }

        /// <summary>
        /// Macus the slider bar rect mouse left button up.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">Event arguments.</param>
        private void MacuSliderBarRect_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                if (_isNewMacuOp)
                {
                    if (_displayManagement != null)
                    {
                        if (_displayManagement.OperationMode == OperationMode.Edit)
                        {
                            if (!_displayManagement.GetMacuSelected())
                            {
                                if (IsEditAllowed)
                                {
                                    // The flag is cleared before inserting, so one drag commits at
                                    // most once, even when both release and leave fire.
                                    _isNewMacuOp = false;
                                    // Both X positions are converted to metric; the Y value of 20
                                    // is only a placeholder because only X is read.
                                    var calc_macuMouseClickPosX = _displayManagement.TranslateRollmapImagePosToMetric(new System.Windows.Point(_macuMouseClickPosX, 20)).X;
                                    var calc_takeMacuMouseClickPosX = _displayManagement.TranslateRollmapImagePosToMetric(new System.Windows.Point(e.GetPosition(CanvasRollmapDraw).X, 20)).X;

                                    // Equal metric positions, as from a plain click, insert
                                    // nothing.
                                    if (calc_macuMouseClickPosX != calc_takeMacuMouseClickPosX)
                                    {
                                        if (!_displayManagement.CheckMacuOverlap(_macuMouseClickPosX, e.GetPosition(CanvasRollmapDraw).X))
                                        {
                                            // The area is inserted as MacuStatus.Undefined with
                                            // the press position as start and the release position
                                            // as end; the pair is not reordered, so a leftward
                                            // drag passes a start larger than its end.
                                            bool result = _dataserver.InsertMacuArea(MacuStatus.Undefined, calc_macuMouseClickPosX, calc_takeMacuMouseClickPosX);

                                            if (!result)
                                            {
                                                // The message and caption come from resources; if a
                                                // key is missing, null is passed in its place.
                                                _ = TouchMessageBox.Show(FindResource("tmbMsgNewMacuFail")?.ToString(), FindResource("Error")?.ToString(), MessageBoxButton.OK, MessageBoxImage.Error);
                                            }

                                            _newMacuRect = null;
                                            // Maculatures are reloaded from the database after
                                            // every insert attempt, successful or not, so the
                                            // redraw shows what is stored.
                                            _displayManagement.ReadMaculatureFromDB();
                                            UpdateView(true, true);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch
            {
                // Any exception during the commit shows the same failure message as a rejected
                // insert.
                _ = TouchMessageBox.Show(FindResource("tmbMsgNewMacuFail")?.ToString(), FindResource("Error")?.ToString(), MessageBoxButton.OK, MessageBoxImage.Error);
                //no more error handling needed here!
            }
        }

        /// <summary>
        /// Macus the slider bar rect mouse leave.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">Event arguments.</param>
        private void MacuSliderBarRect_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            try
            {
                if (_isNewMacuOp)
                {
                    if (_displayManagement != null)
                    {
                        if (_displayManagement.OperationMode == OperationMode.Edit)
                        {
                            if (!_displayManagement.GetMacuSelected())
                            {
                                if (IsEditAllowed)
                                {
                                    // Leaving the bar mid-drag commits like a release, but there
                                    // is no check that start and end differ before inserting.
                                    _isNewMacuOp = false;
                                    var calc_macuMouseClickPosX = _displayManagement.TranslateRollmapImagePosToMetric(new System.Windows.Point(_macuMouseClickPosX, 20)).X;
                                    var calc_takeMacuMouseClickPosX = _displayManagement.TranslateRollmapImagePosToMetric(new System.Windows.Point(e.GetPosition(CanvasRollmapDraw).X, 20)).X;

                                    if (!_displayManagement.CheckMacuOverlap(_macuMouseClickPosX, e.GetPosition(CanvasRollmapDraw).X))
                                    {
                                        bool result = _dataserver.InsertMacuArea(MacuStatus.Undefined, calc_macuMouseClickPosX, calc_takeMacuMouseClickPosX);

                                        if (!result)
                                        {
                                            _ = TouchMessageBox.Show(FindResource("tmbMsgNewMacuFail")?.ToString(), FindResource("Error")?.ToString(), MessageBoxButton.OK, MessageBoxImage.Error);
                                        }

                                        _newMacuRect = null;
                                        _displayManagement.ReadMaculatureFromDB();
                                        UpdateView(true, true);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch
            {
                _ = TouchMessageBox.Show(FindResource("tmbMsgNewMacuFail")?.ToString(), FindResource("Error")?.ToString(), MessageBoxButton.OK, MessageBoxImage.Error);
                //no more error handling needed here!
            }
        }

        /// <summary>
        /// Called when [scroll changed].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Windows.Controls.ScrollChangedEventArgs" /> instance containing the event data.</param>
        private void ScrollViewer_ScrollChanged(object sender, System.Windows.Controls.ScrollChangedEventArgs e)
        {
            // The offset is stored on every scroll event, even before a zoom range exists.
            _displayManagement.HorizontalScrollOffset = e.HorizontalOffset; //store current scroll pos

            // A zero-width zoom range means nothing has been set up yet, so no viewer is
            // synchronised.
            if ((_displayManagement.ZoomXEndPos - _displayManagement.ZoomXStartPos) > 0)   //if we are not in initial phase
            {
                if (_displayManagement.OperationMode == OperationMode.View)
                {
                    // In View mode only, the status and maculature viewers follow the roll map
                    // horizontally.
                    ScrollViewStatus.ScrollToHorizontalOffset(ScrollViewRollmap.ContentHorizontalOffset);
                    ScrollViewMaculature.ScrollToHorizontalOffset(ScrollViewRollmap.ContentHorizontalOffset);

                    var currentZoom = _displayManagement.ZoomXEndPos - _displayManagement.ZoomXStartPos;  //calculate current zoomrange
                    // The zoom window slides with the scroll while keeping its width; offset 300,
                    // scale 2 and width 500 give 600 to 1100, with the start truncated to a whole
                    // number.
                    _displayManagement.ZoomXStartPos = (int)(e.HorizontalOffset * _displayManagement.ImageScaleX);
                    _displayManagement.ZoomXEndPos = _displayManagement.ZoomXStartPos + currentZoom;
                    // The scale canvas is emptied so the following rollmap update draws marks for
                    // the new range.
                    CanvasScale.Children.Clear();

                    UpdateRollmap(UpdateElementSelect.All);
                }

                // The lane-check viewer follows the vertical offset in every operation mode.
                ScrollViewLaneCheck.ScrollToVerticalOffset(ScrollViewRollmap.ContentVerticalOffset);

                // scrollOffsetChanged fires only for vertical changes, never for purely horizontal
                // ones.
                if (e.VerticalChange != 0)
                {
                    scrollOffsetChanged?.Invoke(this, new(e.VerticalOffset));
                }
            }
        }

        /// <summary>
        /// Rects the status mouse left button up.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">Event arguments.</param>
        private void rectStatus_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Sync markers are reset on every click on the status area, whatever the mode.
            ReinitSyncMarkers();

            if (_displayManagement.OperationMode == OperationMode.View)
            {
                //Get the correct values to create the MaskDensity Control
                double xPos = e.GetPosition(CanvasRollmapDraw).X;
                // The item is looked up by canvas X; the popup appears only when an item exists
                // and GetStatusFromItemList returns "Old" for that X, and is collapsed otherwise.
                MaskSensitivityItem? item = _displayManagement.GetMaskSensitivityItem(xPos);

                try
                {
                    // Placement uses the X relative to LineMacuTop, shifted left by the margin
                    // before the first scale mark.
                    double xPosXP = e.GetPosition(LineMacuTop).X;

                    if (item != null)
                    {
                        if (_displayManagement.GetStatusFromItemList(xPos) == "Old")
                        {
                            double left = xPosXP - _displayManagement.DistLeftFirstScale;

                            // Keeps the popup's right edge inside LineMacuTop; with LineMacuTop
                            // 800 wide, the canvas 200 wide and left 700, 900 exceeds 799, so left
                            // becomes 598. The check measures MaskDensityCanvas while
                            // MaskSensityCtrl is positioned.
                            if ((left + MaskDensityCanvas.ActualWidth) > (LineMacuTop.ActualWidth - 1))  //-1 because boarder need to be visible
                            {
                                left = LineMacuTop.ActualWidth - 2 - MaskDensityCanvas.ActualWidth;
                            }

                            Canvas.SetLeft(MaskSensityCtrl, left);
                            // The popup's bottom edge is fixed at 49 pixels from the bottom of the
                            // canvas.
                            Canvas.SetBottom(MaskSensityCtrl, 49);
                            MaskSensityCtrl.Visibility = System.Windows.Visibility.Visible;

                            // The popup is made visible first and then filled with the found
                            // item's values.
                            UpdateMaskSensitivityItem(item);
                        }
                        else
                        {
                            MaskSensityCtrl.Visibility = System.Windows.Visibility.Collapsed;
                            return;
                        }
                    }
                    else
                    {
                        MaskSensityCtrl.Visibility = System.Windows.Visibility.Collapsed;
                        return;
                    }
                }
                catch
                {
                    //no more error handling needed here!
                }
            }
        }
        #endregion
    }
}
