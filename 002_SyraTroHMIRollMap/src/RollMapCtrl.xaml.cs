/*
 * Handles user input on the roll map control: unloading, lane check boxes, resizing, keyboard
 * commands, clicks and pointer moves on defect rectangles, the mouse wheel, and dragging a
 * selection rectangle on the drawing canvas. Most handlers change state held in _displayManagement
 * (selection, zoom window, scroll offsets, lane status) and then call UpdateView to redraw, while
 * lane status and maculature deletions are also written through _dataserver. _isInitialized gates
 * the resize handlers, and _keyStrgIsPressed carries the Ctrl state from KeyDown to KeyUp and to
 * defect clicks. _regionSelectActive, _regionSelectStartPoint and _regionSelectRect carry a region
 * selection from mouse down through mouse move. Errors are either shown in a TouchMessageBox built
 * from resource strings or swallowed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using SyraTro.Reel;
using static SyraTro.Reel.DefectData;
using static SyraTro.Reel.UseAreaStatusData;
using SyraTro.Data.Query;
using SyraTro.HMI.Utilities;

namespace SyraTro.HMI.RollMap
{
    public partial class RollMapCtrl : System.Windows.Controls.UserControl
    {
        #region Event Handler

        /// <summary>
        /// Clearing _isInitialized first makes the size-change handlers skip their redraw while the
        /// control is being torn down; the status controls, mask sensitivity control, sync markers
        /// and defect popup are then reset.
        /// </summary>
        private void RollMap_Unloaded(object sender, RoutedEventArgs e)
        {
            try
            {
                _isInitialized = false;
                StatusCtrlTotal.Clear();
                StatusCtrlLane.Clear();
                this.MaskSensityCtrl.Visibility = Visibility.Collapsed;
                ReinitSyncMarkers();
                PopupDefect.IsOpen = false;
            }
            catch (Exception ex)
            {
                 // The message text joins a resource message and the exception message with a
                 // blank line, and a second resource string supplies the caption.
                 TouchMessageBox.Show(this.FindResource("Central_MsgBoxText_ErrorMsg").ToString() + "\r\n\r\n" + ex.Message, this.FindResource("Central_MsgBoxText_Error").ToString(), MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// The check box Name doubles as the lane key in LaneItemList, so boxes whose Name is not a
        /// lane key are ignored. Only a lane that is currently Deactiv is switched, so a Checked
        /// event for an already active lane changes nothing.
        /// </summary>
        private void checkLane_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                System.Windows.Controls.CheckBox cb = ((System.Windows.Controls.CheckBox)(sender));
                if (this._displayManagement.LaneItemList.Keys.Contains(cb.Name))
                {
                    if (this._displayManagement.LaneItemList[cb.Name].LaneDefData.Status == SyraTro.Reel.UseAreaStatusData.LStatus.Deactiv)
                    {
                        // The data server is updated before the local lane status, so if
                        // SetLaneStatus throws, the local status stays as it was and the error box
                        // is shown.
                        this._dataserver.SetLaneStatus(cb.Name, SyraTro.Reel.UseAreaStatusData.LStatus.Active);
                        this._displayManagement.LaneItemList[cb.Name].LaneDefData.Status = SyraTro.Reel.UseAreaStatusData.LStatus.Active;
                        // Defect, maculature and sync marker selections are cleared before the
                        // redraw because they refer to what was shown before the lane status
                        // changed.
                        this._displayManagement.UnselectAllDefectsAndMacu();
                        this._displayManagement.UnselectAllSyncMarkers();
                        UpdateView(true, true);
                    }
                }
            }
            catch (Exception ex)
            {
                 TouchMessageBox.Show(this.FindResource("Central_MsgBoxText_SelectErrorMsg").ToString() + "\r\n\r\n" + ex.Message, this.FindResource("Central_MsgBoxText_SelectError").ToString(), MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Mirror of checkLane_Checked: only a lane that is currently Active is set to Deactiv,
        /// first on the data server and then locally, followed by clearing selections and
        /// redrawing.
        /// </summary>
        private void checkLane_Unchecked(object sender, RoutedEventArgs e)
        {
            try
            {
                System.Windows.Controls.CheckBox cb = ((System.Windows.Controls.CheckBox)(sender));
                if (this._displayManagement.LaneItemList.ContainsKey(cb.Name))
                {
                    if (this._displayManagement.LaneItemList[cb.Name].LaneDefData.Status == SyraTro.Reel.UseAreaStatusData.LStatus.Active)
                    {
                        this._dataserver.SetLaneStatus(cb.Name, SyraTro.Reel.UseAreaStatusData.LStatus.Deactiv);
                        this._displayManagement.LaneItemList[cb.Name].LaneDefData.Status = SyraTro.Reel.UseAreaStatusData.LStatus.Deactiv;
                        this._displayManagement.UnselectAllDefectsAndMacu();
                        this._displayManagement.UnselectAllSyncMarkers();
                        UpdateView(true, true);
                    }
                }
            }
            catch (Exception ex)
            {
                 TouchMessageBox.Show(this.FindResource("Central_MsgBoxText_UnselectErrorMsg").ToString() + "\r\n\r\n" + ex.Message, this.FindResource("Central_MsgBoxText_SelectError").ToString(), MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Copies the scroll viewer's actual size, truncated to int, into _displayManagement so the
        /// drawn map follows the visible area. For example, a width of 812.6 becomes 812.
        /// </summary>
        private void ScrollViewRollmap_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (this._isInitialized)
            {
                if (this._displayManagement != null)
                {
                    this._displayManagement.RollmapWidth = (int)this.ScrollViewRollmap.ActualWidth;
                    this._displayManagement.RollmapHeight = (int)this.ScrollViewRollmap.ActualHeight;
                    UpdateView();
                }
            }
        }

        /// <summary>
        /// Uses the scroll viewer's size rather than the control's own, so either resize event
        /// leaves _displayManagement with the same dimensions.
        /// </summary>
        private void RollMap_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (this._isInitialized)
            {
                if (this._displayManagement != null)
                {
                    this._displayManagement.RollmapWidth = (int)this.ScrollViewRollmap.ActualWidth;
                    this._displayManagement.RollmapHeight = (int)this.ScrollViewRollmap.ActualHeight;
                    UpdateView();
                }
            }
        }

        /// <summary>
        /// Only records that Ctrl is held, and only in inspection mode; every key is marked handled
        /// so parent elements do not process it.
        /// </summary>
        private void RollMap_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {

                if (this._displayManagement != null)
                {
                    if (this._displayManagement.OperationMode == OperationMode.InspectionMode)
                    {
                        if (e.Key == Key.LeftCtrl || e.Key == Key.RightCtrl)
                        {
                            _keyStrgIsPressed = true;
                        }
                    }
                }

                e.Handled = true;
            }
            catch
            { }

        }

        /// <summary>
        /// Dispatches keyboard commands. viewUpdate starts true and is set false by the branches
        /// that change defect status or delete maculature; the finally block passes it as the first
        /// UpdateView argument. The finally block also runs after a swallowed exception, so the
        /// scroll offset is stored and the view redrawn in every case.
        /// </summary>
        private void RollMap_KeyUp(object sender, KeyEventArgs e)
        {
            bool viewUpdate = true;
            try
            {
                if (this._displayManagement.OperationMode == OperationMode.InspectionMode)
                {
                    if (e.Key == Key.LeftCtrl || e.Key == Key.RightCtrl)
                    {
                        _keyStrgIsPressed = false;
                    }
                    else if (e.Key == Key.Delete && _isEditAllowed && _displayManagement.GetSelectedMacuCount() == 0)
                    {
                       // Delete toggles the status of the selected defects only while no
                       // maculature is selected; with maculature selected, Delete falls through to
                       // the maculature branch further down.
                       this._displayManagement.SwitchSelectedDefectsStatus();
                        viewUpdate = false;
                    }
                    else if (e.Key == Key.Right)
                    {
                        // Selects the next defect, moves _displayManagement's zoom window so that
                        // defect is centred, then scrolls the viewer to ZoomXStartPos divided by
                        // ImageScaleX so the viewer matches the zoom window.
                        this._displayManagement.SelectNextDefect();
                     
                            this._displayManagement.ScrollDefectToCenter();
                            this.ScrollViewRollmap.ScrollToHorizontalOffset(this._displayManagement.ZoomXStartPos / this._displayManagement.ImageScaleX);
                      
                    }
                    else if (e.Key == Key.Left)
                    {
                        // Same as the Right key, but steps to the previous defect.
                        this._displayManagement.SelectPreviousDefect();
                        this._displayManagement.ScrollDefectToCenter();
                        this.ScrollViewRollmap.ScrollToHorizontalOffset(this._displayManagement.ZoomXStartPos / this._displayManagement.ImageScaleX);
                    }
                    else if (e.Key == Key.Down)
                    {
                        // Up and Down only change the lane shown; the redraw happens in the
                        // finally block.
                        this._displayManagement.ScrollToLowerLane();
                    }
                    else if (e.Key == Key.Up)
                    {
                        this._displayManagement.ScrollToUpperLane();
                    }
                    else if ((e.Key == Key.NumPad1 || e.Key == Key.NumPad3 || e.Key == Key.NumPad7) && _isEditAllowed)
                    {
                        // With edit rights, NumPad1, 3 or 7 marks the current defect OpeDeleted
                        // and advances to the next one, then centres and scrolls to it, so defects
                        // can be classified one after another from the keypad.
                        this._displayManagement.SwitchStatusAndSelectNextDefect(DefectStatusType.OpeDeleted);
                        this._displayManagement.ScrollDefectToCenter();
                        this.ScrollViewRollmap.ScrollToHorizontalOffset(this._displayManagement.ZoomXStartPos / this._displayManagement.ImageScaleX);
                        viewUpdate = false;
                    }
                    else if ((e.Key == Key.NumPad2 || e.Key == Key.NumPad4 || e.Key == Key.NumPad8) && _isEditAllowed)
                    {
                        // With edit rights, NumPad2, 4 or 8 marks the defect OpeReinsp and
                        // advances. Because NumPad8 is caught here first, the NumPad8 zoom-in
                        // branch below runs in inspection mode only when editing is not allowed.
                        this._displayManagement.SwitchStatusAndSelectNextDefect(DefectStatusType.OpeReinsp);
                        this._displayManagement.ScrollDefectToCenter();
                        this.ScrollViewRollmap.ScrollToHorizontalOffset(this._displayManagement.ZoomXStartPos / this._displayManagement.ImageScaleX);
                        viewUpdate = false;
                    }
                    else if (e.Key == Key.A && _keyStrgIsPressed)
                    {
                        // Ctrl+A toggles: it selects all defects unless all are already selected,
                        // in which case it clears defects and maculature. Sync markers are cleared
                        // either way.
                        if (this._displayManagement.CheckAllSelected() == false)
                        {
                            this._displayManagement.SelectAllDefects();
                        }
                        else
                        {
                            this._displayManagement.UnselectAllDefectsAndMacu();
                        }
                        this._displayManagement.UnselectAllSyncMarkers();
                    }
                    else if (e.Key == Key.NumPad5)
                    {
                        // Defect centre is DefectStart plus half the defect length truncated to
                        // int, e.g. Start 100 and End 305 give 100 + 102 = 202. It is mapped to
                        // image pixels by EffectiveImageWidth / ShownRollLength, half the viewport
                        // is subtracted to centre it, and the result is divided by ImageScaleX;
                        // with width 2000, shown length 4000, viewport 60 and scale 1, that gives
                        // 101 - 30 = 71. The scroll happens before the zoom out.
                        double defectCenter = this._displayManagement.DefectStart + (int)(((double)(this._displayManagement.DefectEnd - this._displayManagement.DefectStart)) / 2.0);
                        this.ScrollViewRollmap.ScrollToHorizontalOffset((defectCenter * this._displayManagement.EffectiveImageWidth / this._displayManagement.ShownRollLength - (this.ScrollViewRollmap.ViewportWidth / 2)) / this._displayManagement.ImageScaleX);
                        this._displayManagement.Zoom(ZoomMode.Out);
                    }
                    else if (e.Key == Key.NumPad8)
                    {
                        // Same centring as NumPad5, followed by a zoom in instead of a zoom out.
                        double defectCenter = this._displayManagement.DefectStart + (int)(((double)(this._displayManagement.DefectEnd - this._displayManagement.DefectStart)) / 2.0);
                        this.ScrollViewRollmap.ScrollToHorizontalOffset((defectCenter * this._displayManagement.EffectiveImageWidth / this._displayManagement.ShownRollLength - (this.ScrollViewRollmap.ViewportWidth / 2)) / this._displayManagement.ImageScaleX);
                        this._displayManagement.Zoom(ZoomMode.In);
                    }
                    else if (e.Key == Key.Delete && _isEditAllowed)
                    {
                        // Each selected maculature area is deleted on the data server first, then
                        // removed from the local selection, and the list is reloaded from the
                        // database so the display shows what is stored.
                        foreach (string macuID in _displayManagement.SelectedMacuList)
                        {
                            _dataserver.DeleteMacuArea(macuID);
                        }
                        _displayManagement.DeleteSelectedMacu();
                        _displayManagement.ReadMaculatureFromDB();
                        viewUpdate = false;
                    }

                    // Raised after every key in inspection mode, whether or not the selection
                    // changed.
                    CreateSelectedEvent();
                }
                else
                {
                    // Outside inspection mode only NumPad5 and NumPad8 act, zooming out or in
                    // around the current defect centre.
                    if (e.Key == Key.NumPad5)
                    {
                        double defectCenter = this._displayManagement.DefectStart + (int)(((double)(this._displayManagement.DefectEnd - this._displayManagement.DefectStart)) / 2.0);
                        this.ScrollViewRollmap.ScrollToHorizontalOffset((defectCenter * this._displayManagement.EffectiveImageWidth / this._displayManagement.ShownRollLength - (this.ScrollViewRollmap.ViewportWidth / 2)) / this._displayManagement.ImageScaleX);
                        this._displayManagement.Zoom(ZoomMode.Out);
                    }
                    else if (e.Key == Key.NumPad8)
                    {
                        double defectCenter = this._displayManagement.DefectStart + (int)(((double)(this._displayManagement.DefectEnd - this._displayManagement.DefectStart)) / 2.0);
                        this.ScrollViewRollmap.ScrollToHorizontalOffset((defectCenter * this._displayManagement.EffectiveImageWidth / this._displayManagement.ShownRollLength - (this.ScrollViewRollmap.ViewportWidth / 2)) / this._displayManagement.ImageScaleX);
                        this._displayManagement.Zoom(ZoomMode.In);
                    }


                }
                e.Handled = true;
            }
            catch
            { }
            finally
            {
                // The viewer's offset is written back so that the next redraw and zoom
                // calculations start from where the user actually is.
                this._displayManagement.HorizontalScrollOffset = this.ScrollViewRollmap.HorizontalOffset;
                UpdateView(viewUpdate, true);
            }

        }

        /// <summary>
        /// Marking the press handled stops it from bubbling on to parent handlers, so only the
        /// button-up handler acts on a defect click.
        /// </summary>
        private void DefectItemRect_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
        }

        /// <summary>
        /// The rectangle's Name is used as the defect item id. Without Ctrl, or outside inspection
        /// mode, the click replaces the selection; with Ctrl held in inspection mode, the defect is
        /// added to the existing selection.
        /// </summary>
        private void DefectItemRect_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                e.Handled = true;
                System.Windows.Shapes.Rectangle rectSender = (System.Windows.Shapes.Rectangle)sender;
                if (_keyStrgIsPressed == false || this._displayManagement.OperationMode != OperationMode.InspectionMode)
                {
                    this._displayManagement.UnselectAllDefectsAndMacu();
                }
                this._displayManagement.UnselectAllSyncMarkers();

                this._displayManagement.SelectDefectByItemId(rectSender.Name);
                UpdateView(true, true);
                CreateSelectedEvent();
            }

            catch
            {  }
        }

        /// <summary>
        /// The DefectItem is taken from the rectangle's Tag only when its exact type matches, so a
        /// derived type is not accepted; a null Tag throws and the exception is swallowed.
        /// </summary>
        private void DefectItemRect_MouseEnter(object sender, MouseEventArgs e)
        {
            try
            {
                e.Handled = true;
                System.Windows.Shapes.Rectangle rectSender = (System.Windows.Shapes.Rectangle)sender;
                DefectItem defectItem = null;
                if (rectSender.Tag.GetType() == typeof(DefectItem))
                {
                    defectItem = (DefectItem)rectSender.Tag;
                }
                if (this._regionSelectActive == false && this._regionSelectRect != null && defectItem != null)
                { 
                    if(defectItem.DefectGroupData != null){
                        // Converts the pointer X inside the rectangle into an absolute roll
                        // position: X times ImageScaleX plus the group's AbsStart, e.g. X 40,
                        // scale 2.5 and AbsStart 1000 give 1100.
                        int pos = (int)((e.GetPosition(rectSender).X * this._displayManagement.ImageScaleX) + defectItem.DefectGroupData.AbsStart);
                    }
                   
                }
            }
            catch
            { }
        }

        /// <summary>
        /// Reads the defect from Tag as MouseEnter does, but computes the position only while no
        /// region selection is active and no selection rectangle exists.
        /// </summary>
        private void DefectItemRect_MouseMove(object sender, MouseEventArgs e)
        {
            try
            {
                e.Handled = true;
                System.Windows.Shapes.Rectangle rectSender = (System.Windows.Shapes.Rectangle)sender;
                DefectItem defectItem = null;
                if (rectSender.Tag.GetType() == typeof(DefectItem))
                {
                    defectItem = (DefectItem)rectSender.Tag;
                }
                if (this._regionSelectActive == false && this._regionSelectRect == null && defectItem != null)
                {
                    if (defectItem.DefectGroupData != null)
                    {
                        // Same conversion as in MouseEnter, from pointer X in the rectangle to an
                        // absolute roll position.
                        int pos = (int)((e.GetPosition(rectSender).X * this._displayManagement.ImageScaleX) + defectItem.DefectGroupData.AbsStart);
                    }

                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Leaving a defect rectangle triggers no action.
        /// </summary>
        private void DefectItemRect_MouseLeave(object sender, MouseEventArgs e)
        {

        }

        /// <summary>
        /// The horizontal offset is stored before scrolling so the redraw in finally keeps the
        /// current horizontal position. In inspection mode a positive wheel delta moves to the
        /// upper lane and a negative one to the lower lane; a delta of zero does nothing.
        /// </summary>
        private void CanvasRollmapDraw_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            try
            {
                this._displayManagement.HorizontalScrollOffset = this.ScrollViewRollmap.HorizontalOffset;
                if (this._displayManagement.OperationMode == OperationMode.InspectionMode)
                {
                    if (e.Delta > 0)
                    {
                           ScrollToUpperLane();
                    }
                    else if (e.Delta < 0)
                    {
                         ScrollToLowerLane();
                    }
                }
            }
            catch
            {}
            finally
            {
                UpdateView();
            }

        }

        /// <summary>
        /// A region selection starts only for presses more than 10 px from the left edge and above
        /// the scale, maculature and status bands at the bottom of the canvas. For example, with a
        /// canvas 600 px high and bands of 30, 20 and 20 px, only Y below 530 counts.
        /// </summary>
        private void CanvasRollmapDraw_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                ReinitSyncMarkers(); // entferne evt. Sortierrefences auf der Rolle
                if (e.GetPosition(this.CanvasRollmapDraw).X > 10)
                {
                    if (e.GetPosition(this.CanvasRollmapDraw).Y < (this.CanvasRollmapDraw.ActualHeight - this._displayManagement.ScaleBackgroundHeight - this._displayManagement.MaculatureBackgroundHeight - this._displayManagement.StatusBackgroundHeight))
                    {
                        if (this._displayManagement.OperationMode == OperationMode.InspectionMode)
                        {
                            this._regionSelectActive = true;
                            this._regionSelectStartPoint = e.GetPosition(this.CanvasRollmapDraw);
                            // A rectangle left over from an earlier selection is removed, so a new
                            // drag always starts without one.
                            if (this._regionSelectRect != null)
                            {
                                this.CanvasRollmapDraw.Children.Remove(this._regionSelectRect);
                                this._regionSelectRect = null;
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
        /// Any pointer move in inspection mode hides the mask sensitivity control. While a region
        /// selection is active, the rectangle is created once the drag passes the threshold and is
        /// then resized on each move.
        /// </summary>
        private void CanvasRollmapDraw_MouseMove(object sender, MouseEventArgs e)
        {
            try
            {
                if (this._displayManagement.OperationMode == OperationMode.InspectionMode)
                {
                    this.MaskSensityCtrl.Visibility = Visibility.Collapsed;
                    if (this._regionSelectActive == true)
                    {
                        if (this._regionSelectRect == null)
                        {
                            // The rectangle is created only after the pointer has moved more than
                            // 10 px from the start point in both X and Y, so small jitters during
                            // a click do not start a selection. Its colour depends on
                            // _isMultiSelect.
                            if (Math.Abs(this._regionSelectStartPoint.X - e.GetPosition(this.CanvasRollmapDraw).X) > 10)
                            {
                                if (Math.Abs(this._regionSelectStartPoint.Y - e.GetPosition(this.CanvasRollmapDraw).Y) > 10)
                                {
                                    this._regionSelectRect = new System.Windows.Shapes.Rectangle();
                                    if (this._isMultiSelect)
                                    {
                                        this._regionSelectRect.Stroke = new SolidColorBrush(Color.FromRgb(200, 255, 20));
                                        this._regionSelectRect.Fill = new SolidColorBrush(Color.FromArgb(50, 200, 255, 20));
                                    }
                                    else
                                    {
                                        this._regionSelectRect.Stroke = new SolidColorBrush(Color.FromRgb(50, 200, 255));
                                        this._regionSelectRect.Fill = new SolidColorBrush(Color.FromArgb(50, 50, 200, 255));
                                    }
                                    this._regionSelectRect.StrokeThickness = 2;
                                    this._regionSelectRect.Width = 50;
                                    this._regionSelectRect.Height = 50;
                                    this._regionSelectRect.Visibility = Visibility.Visible;

                                    this.CanvasRollmapDraw.Children.Add(this._regionSelectRect);
                                    // The rectangle's top-left corner is pinned at the start
                                    // point, so it can only grow to the right and downward.
                                    Canvas.SetTop(this._regionSelectRect, this._regionSelectStartPoint.Y);
                                    Canvas.SetLeft(this._regionSelectRect, this._regionSelectStartPoint.X);
                                }
                            }
                        }

                        if (this._regionSelectRect != null)
                        {
                            // The size is taken from the pointer position relative to the
                            // rectangle. A pointer at (120, 80) gives 120 x 80, but a pointer
                            // within 10 px of the start on either axis, or above or left of it,
                            // resets the rectangle to 50 x 50.
                            if (e.GetPosition(this._regionSelectRect).X > 10)
                            {
                                if (e.GetPosition(this._regionSelectRect).Y > 10)
                                {
                                    this._regionSelectRect.Width = e.GetPosition(this._regionSelectRect).X;
                                    this._regionSelectRect.Height = e.GetPosition(this._regionSelectRect).Y;
                                    this._regionSelectRect.Visibility = Visibility.Visible;
                                }
                                else
                                {
                                    this._regionSelectRect.Width = 50;
                                    this._regionSelectRect.Height = 50;
                                    this._regionSelectRect.Visibility = Visibility.Visible;
                                }
                            }
                            else
                            {
                                this._regionSelectRect.Width = 50;
                                this._regionSelectRect.Height = 50;
                                this._regionSelectRect.Visibility = Visibility.Visible;
                            }
                        }
                    }
                }

            }
            catch
            {
            }
        }

        #endregion


    }
}
