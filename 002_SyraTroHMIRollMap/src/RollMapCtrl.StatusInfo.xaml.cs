/*
 * Rebuilds the status canvas from the current display model. The canvas is cleared, then redrawn
 * with a reel-length rectangle, rectangles for main-view status items, ellipses for items of the
 * other inspection modules, diamond flags for mask sensitivity items whose settings were changed,
 * and sync markers with a clickable flag and an optional selection outline. `_displayManagement`
 * supplies every position, colour and list. The various `DataToShow` fields and colour arrays
 * decide what appears and how it is coloured. The `Tag` of each shape holds the item it stands
 * for, and several shapes get mouse handlers. Another method reloads defects from the database
 * before asking the roll map to redraw, and two small helpers forward mask settings to another
 * control and place text on a canvas.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Media3D;
using SyraTro.Reel;

namespace SyraTro.HMI.RollMap
{
    /// <summary>
    /// Interaktionslogik für RollMapCtrl.xaml
    /// </summary>
    public partial class RollMapCtrl : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Redraws all of CanvasStatus from scratch on each call, so shapes added here never build
        /// up across calls. Draw order sets z-order: the reel-length rectangle lies at the bottom,
        /// and sync-marker outlines lie on top.
        /// </summary>
        private void UpdateStatusInfo()
        {
            // Half the width and half the height of the diamond drawn for a mask sensitivity item.
            // A flag at (X, Y) therefore covers a 160 by 160 area centred on that point.
            double flagW = 80;
            double flagH = 80;

            // Any exception is swallowed by the empty catch below. Because the canvas is cleared
            // early, a failure part way through leaves only the shapes added before it.
            try
            {
                if (_displayManagement != null)
                {
                    // inspection disabled list
                    if (_displayManagement.StatusItemList != null)
                    {
                        // The canvas is cleared only when both the status list and the mask list
                        // exist. If either is null, the previous drawing stays on screen
                        // unchanged.
                        if (_displayManagement.MaskSensitivityItemList != null)
                        {
                            CanvasStatus.Children.Clear();

                       // The reel-length background is optional. When it is null, the status items
                       // are drawn without it.
                       if (_displayManagement.ReelLengthStatusItem != null)
                       {
                              // Regular rectangle:
                              Rectangle InspectionRectangle = new Rectangle();
                              // Light yellow fill. This rectangle has no mouse handler and sits
                              // beneath everything added later.
                              InspectionRectangle.Fill = new SolidColorBrush(Color.FromRgb(255, 255, 95));

                              InspectionRectangle.StrokeThickness = 2;
                              InspectionRectangle.Stroke = Brushes.Black;

                              InspectionRectangle.Margin = new Thickness(20, 10, 20, 20);
                              InspectionRectangle.Width = _displayManagement.ReelLengthStatusItem.DisplayCoords.Width;
                              InspectionRectangle.Height = _displayManagement.ReelLengthStatusItem.DisplayCoords.Height;
                              // The item is stored in Tag so code holding the shape can get back
                              // to the model object it was drawn from.
                              InspectionRectangle.Tag = _displayManagement.ReelLengthStatusItem;
                              CanvasStatus.Children.Add(InspectionRectangle);
                              Canvas.SetTop(InspectionRectangle, _displayManagement.ReelLengthStatusItem.DisplayCoords.Top);
                              Canvas.SetLeft(InspectionRectangle, _displayManagement.ReelLengthStatusItem.DisplayCoords.Left);
                       }
                            
                            // Each status item becomes at most one shape. Main-view items become
                            // rectangles, and items of the other listed modules become ellipses.
                            foreach (StatusItem tmpStatusItem in _displayManagement.StatusItemList)
                            {
                                // Items with an empty status name are skipped by both branches, so
                                // they never appear.
                                if (tmpStatusItem.InspectionStatusInfo.StatusName != "")
                                {
                                    if (tmpStatusItem.InspectModule == InspectionModules.mainView)
                                    {
                                        // This if has no braces, so it guards only the next if. A
                                        // rectangle is drawn only when TCDataToShow is neither
                                        // no_data nor overdetections. If the filter hides a
                                        // main-view item, it falls through to the ellipse test,
                                        // which never matches mainView.
                                        if (TCDataToShow != MeasDataToShow.no_data)
                                            // with the default Sensitivities there are no overdetections
                                        if (TCDataToShow != MeasDataToShow.overdetections)
                                        {
                                            Rectangle AreaOfInspectionRectangle = new Rectangle();
                                            // Clicks on main-view rectangles go to
                                            // rectStatus_MouseLeftButtonUp, which can read the
                                            // item back from Tag.
                                            AreaOfInspectionRectangle.MouseLeftButtonUp += new MouseButtonEventHandler(rectStatus_MouseLeftButtonUp);

                                            // Fixed colours for main-view items: OK is green,
                                            // defect is blue, NotRelevant is yellow and
                                            // generalError is red.
                                            switch (tmpStatusItem.InspectionStatusInfo.StatusName)
                                            {
                                                case "OK":
                                                    AreaOfInspectionRectangle.Fill = new SolidColorBrush(Color.FromRgb(0, 255, 0));
                                                    break;
                                                case "defect":
                                                    AreaOfInspectionRectangle.Fill = new SolidColorBrush(Color.FromRgb(0, 0, 255));
                                                    break;
                                                case "NotRelevant":
                                                    AreaOfInspectionRectangle.Fill = new SolidColorBrush(Color.FromRgb(255, 255, 0));
                                                    break;
                                                case "generalError":
                                                    AreaOfInspectionRectangle.Fill = new SolidColorBrush(Color.FromRgb(255, 0, 0));
                                                    break;
                                                // Any other status name leaves Fill unset, so the
                                                // rectangle shows only its black outline.
                                                default:
                                                    break;
                                            }
                                            AreaOfInspectionRectangle.StrokeThickness = 2;
                                            AreaOfInspectionRectangle.Stroke = Brushes.Black;

                                            AreaOfInspectionRectangle.Margin = new Thickness(20, 10, 20, 20);
                                            // Size and position come straight from the item's
                                            // DisplayCoords. For example, Left 30, Top 40, Width
                                            // 50 and Height 20 place a 50 by 20 rectangle with its
                                            // top-left corner at (30, 40) on the canvas.
                                            AreaOfInspectionRectangle.Width = tmpStatusItem.DisplayCoords.Width;
                                            AreaOfInspectionRectangle.Height = tmpStatusItem.DisplayCoords.Height;
                                            AreaOfInspectionRectangle.Tag = tmpStatusItem;
                                            CanvasStatus.Children.Add(AreaOfInspectionRectangle);
                                            Canvas.SetTop(AreaOfInspectionRectangle, tmpStatusItem.DisplayCoords.Top);
                                            Canvas.SetLeft(AreaOfInspectionRectangle, tmpStatusItem.DisplayCoords.Left);
                                            // Moves on to the next item, so a rectangle that has
                                            // just been drawn is not also run through the ellipse
                                            // test.
                                            continue;
                                        }
                                    }
                                }

                                // && binds tighter than ||, so the test reads as follows: the
                                // status name is non-empty, and the item's module is SIS, ICM,
                                // barcode, incoCheck or RLM, and that module's own Sporadic filter
                                // is neither no_data nor overdetections. For example, an ICM item
                                // is hidden when SporadicICMDataToShow is overdetections, even if
                                // the SIS filter would allow it.
                                if ((tmpStatusItem.InspectionStatusInfo.StatusName != "") &&
                                    (((tmpStatusItem.InspectModule == InspectionModules.SIS) &&
                                     ((SporadicSISDataToShow != MeasDataToShow.no_data) &&
                                     (SporadicSISDataToShow != MeasDataToShow.overdetections)) ||
                                    ((tmpStatusItem.InspectModule == InspectionModules.ICM) &&
                                     ((SporadicICMDataToShow != MeasDataToShow.no_data) &&
                                     (SporadicICMDataToShow != MeasDataToShow.overdetections)) ||
                                    ((tmpStatusItem.InspectModule == InspectionModules.barcode) &&
                                     ((SporadicBarcodeDataToShow != MeasDataToShow.no_data) &&
                                     (SporadicBarcodeDataToShow != MeasDataToShow.overdetections)) ||
                                    ((tmpStatusItem.InspectModule == InspectionModules.incoCheck) &&
                                     ((SporadicIncoCheckDataToShow != MeasDataToShow.no_data) &&
                                     (SporadicIncoCheckDataToShow != MeasDataToShow.overdetections)) ||
                                        (tmpStatusItem.InspectModule == InspectionModules.RLM) &&
                                     ((SporadicRLMDataToShow != MeasDataToShow.no_data) &&
                                     (SporadicRLMDataToShow != MeasDataToShow.overdetections))))))))
                                {
                                    // Ellipses get no mouse handler, unlike the main-view
                                    // rectangles.
                                    Ellipse InspectionEllipse = new Ellipse();

                                    switch (tmpStatusItem.InspectionStatusInfo.StatusName)
                                    {
                                        case "OK":
                                            // OK and NotRelevant use the configurable colour
                                            // arrays, read as red, green and blue at indexes 0, 1
                                            // and 2. generalError is always pure red.
                                            InspectionEllipse.Fill = new SolidColorBrush(System.Windows.Media.Color.FromRgb(_colorDefectLevelOK[0],
                                                                                                                            _colorDefectLevelOK[1],
                                                                                                                            _colorDefectLevelOK[2]));
                                            break;
                                        case "NotRelevant":
                                            InspectionEllipse.Fill = new SolidColorBrush(System.Windows.Media.Color.FromRgb(_colorDefectLevelNotRelevant[0],
                                                                                                                            _colorDefectLevelNotRelevant[1],
                                                                                                                            _colorDefectLevelNotRelevant[2]));
                                            break;
                                        case "generalError":
                                            InspectionEllipse.Fill = new SolidColorBrush(System.Windows.Media.Color.FromRgb(255, 0, 0));
                                            break;
                                        // A defect status, or any other name, leaves Fill unset on
                                        // the ellipse, so only the outline is drawn.
                                        default:
                                            break;
                                    }

                                    InspectionEllipse.StrokeThickness = 2;
                                    InspectionEllipse.Stroke = Brushes.Black;

                                    InspectionEllipse.Margin = new Thickness(20, 10, 20, 20);
                                    InspectionEllipse.Width = tmpStatusItem.DisplayCoords.Width;
                                    InspectionEllipse.Height = tmpStatusItem.DisplayCoords.Height;
                                    InspectionEllipse.Tag = tmpStatusItem;
                                    CanvasStatus.Children.Add(InspectionEllipse);
                                    Canvas.SetTop(InspectionEllipse, tmpStatusItem.DisplayCoords.Top);
                                    Canvas.SetLeft(InspectionEllipse, tmpStatusItem.DisplayCoords.Left);
                                }
                            }

                            // Masks
                        if (_displayManagement.OperationMode != OperationMode.OneCameraInspection)
                        {
                           // Mask flags are drawn only outside OneCameraInspection mode. An item
                           // whose X is exactly 0 is skipped.
                           foreach (MaskSensitivityItem tmpMaskSensitivityItem in _displayManagement.MaskSensitivityItemList)
                           {
                              // overdetections indication not shown
                              if (tmpMaskSensitivityItem.DisplayCoords.X != 0)
                              {
                                 // Uses the same filter as the main-view rectangles. Flags are
                                 // hidden when TCDataToShow is no_data or overdetections.
                                 if (TCDataToShow != MeasDataToShow.no_data)
                                 {
                                    // with the default Sensitivities there are no overdetections
                                    if (TCDataToShow != MeasDataToShow.overdetections)
                                    {
                                       // Only items whose Change is none of DefaultUnchanged,
                                       // DeleteOverdetection or DefaultChanged get a flag. Items
                                       // still at defaults, or marked for overdetection deletion,
                                       // are not flagged.
                                       if (tmpMaskSensitivityItem.InspectionParamGeometries.Change != ChangeMode.DefaultUnchanged)
                                          if (tmpMaskSensitivityItem.InspectionParamGeometries.Change != ChangeMode.DeleteOverdetection)
                                             if (tmpMaskSensitivityItem.InspectionParamGeometries.Change != ChangeMode.DefaultChanged)
                                             {
                                                // Flag
                                                Polygon Flag = new Polygon();
                                                Flag.Tag = tmpMaskSensitivityItem;

                                                PointCollection points1 = new PointCollection();

                                                // The four points run top, left, bottom, right
                                                // around (X, Y), forming a diamond. For example, X
                                                // 300 and Y 200 give (300,120), (220,200), (300,280)
                                                // and (380,200). No Canvas.SetLeft or SetTop is
                                                // used, so these points are canvas coordinates
                                                // directly.
                                                points1.Add(new System.Windows.Point(tmpMaskSensitivityItem.DisplayCoords.X, tmpMaskSensitivityItem.DisplayCoords.Y - flagH));
                                                points1.Add(new System.Windows.Point(tmpMaskSensitivityItem.DisplayCoords.X - flagW, tmpMaskSensitivityItem.DisplayCoords.Y));
                                                points1.Add(new System.Windows.Point(tmpMaskSensitivityItem.DisplayCoords.X, tmpMaskSensitivityItem.DisplayCoords.Y + flagH));
                                                points1.Add(new System.Windows.Point(tmpMaskSensitivityItem.DisplayCoords.X + flagW, tmpMaskSensitivityItem.DisplayCoords.Y));
                                                Flag.Points = points1;

                                                // Opaque light yellow. Unlike the sync-marker flags,
                                                // this diamond gets no mouse handlers.
                                                Flag.Fill = new SolidColorBrush(Color.FromArgb(255, 255, 255, 102)); ;
                                                Flag.StrokeThickness = 2;
                                                Flag.Stroke = Brushes.Black;

                                                Flag.Margin = new Thickness(10, 10, 10, 10);

                                                CanvasStatus.Children.Add(Flag);
                                             }
                                    }
                                 }
                              }
                           }
                            }

                            // Sync Markers
                            foreach (SyncMarkerItem tmpSyncMarkerItem in _displayManagement.SyncMarkerItemList)
                            {
                                // Only markers marked as displayed and with a positive width are
                                // drawn. Each one adds three or four shapes sharing the same Tag.
                                if (tmpSyncMarkerItem.IsDisplayed == true)
                                {
                                    if (tmpSyncMarkerItem.DisplayCoords.Width > 0)
                                    {
                                        // Upper Square
                                        Ellipse square1 = new Ellipse();
                                        square1.Tag = tmpSyncMarkerItem;

                                        // The 20 by 10 ellipses are placed at Left minus 10, so
                                        // they are centred horizontally on the vertical line at
                                        // Left.
                                        square1.Width = 20;
                                        square1.Height = 10;
                                        square1.Fill = Brushes.Black;

                                        CanvasStatus.Children.Add(square1);
                                        Canvas.SetTop(square1, tmpSyncMarkerItem.DisplayCoords.Top);
                                        Canvas.SetLeft(square1, tmpSyncMarkerItem.DisplayCoords.Left - 10);

                                        // Lower Square
                                        Ellipse square2 = new Ellipse();
                                        square2.Tag = tmpSyncMarkerItem;

                                        square2.Width = 20;
                                        square2.Height = 10;
                                        square2.Fill = Brushes.Black;

                                        CanvasStatus.Children.Add(square2);
                                        // The lower cap starts at Bottom, while the upper one
                                        // starts at Top. The caps mark both ends of the line drawn
                                        // next.
                                        Canvas.SetTop(square2, tmpSyncMarkerItem.DisplayCoords.Bottom);
                                        Canvas.SetLeft(square2, tmpSyncMarkerItem.DisplayCoords.Left - 10);

                                        // Vertical Line
                                        System.Windows.Shapes.Line myLine = new System.Windows.Shapes.Line();
                                        myLine.Tag = tmpSyncMarkerItem;

                                        myLine.StrokeThickness = 2;
                                        myLine.Stroke = Brushes.Black;

                                        // The vertical line runs from (Left, Top) to (Left,
                                        // Bottom) with the same X at both ends. Because of this,
                                        // it needs no canvas positioning.
                                        myLine.X1 = tmpSyncMarkerItem.DisplayCoords.Left;
                                        myLine.Y1 = tmpSyncMarkerItem.DisplayCoords.Top;
                                        myLine.X2 = tmpSyncMarkerItem.DisplayCoords.Left;
                                        myLine.Y2 = tmpSyncMarkerItem.DisplayCoords.Bottom;

                                        CanvasStatus.Children.Add(myLine);

                                        // Triangle/Flag
                                        Polygon Flag = new Polygon();
                                        // Only the triangle reacts to the mouse. Click, enter and
                                        // leave go to the polygonFlag handlers, and the caps and
                                        // line stay passive.
                                        Flag.MouseLeftButtonUp += new MouseButtonEventHandler(polygonFlag_MouseLeftButtonUp);
                                        Flag.MouseEnter += new MouseEventHandler(polygonFlag_MouseEnter);
                                        Flag.MouseLeave += new MouseEventHandler(polygonFlag_MouseLeave);
                                        Flag.Tag = tmpSyncMarkerItem;

                                        PointCollection polygonPoints = new PointCollection();
                                        // The triangle points right. Its three points are (X+10,
                                        // Y+15), (X+Width, Y+Height/2+6) and (X+10, Y+Height-3).
                                        // For example, X 100, Y 50, Width 40 and Height 30 give
                                        // (110,65), (140,71) and (110,77).
                                        polygonPoints.Add(new System.Windows.Point(tmpSyncMarkerItem.DisplayCoords.X +
                                           10, tmpSyncMarkerItem.DisplayCoords.Y + 15));
                                        polygonPoints.Add(new System.Windows.Point(tmpSyncMarkerItem.DisplayCoords.X +
                                           tmpSyncMarkerItem.DisplayCoords.Width, tmpSyncMarkerItem.DisplayCoords.Y +
                                           tmpSyncMarkerItem.DisplayCoords.Height / 2 + 6));
                                        polygonPoints.Add(new System.Windows.Point(tmpSyncMarkerItem.DisplayCoords.X +
                                           10, tmpSyncMarkerItem.DisplayCoords.Y + tmpSyncMarkerItem.DisplayCoords.Height - 3));
                                        Flag.Points = polygonPoints;

                                        // The fill comes from the marker definition's VisColor,
                                        // with entries 0, 1 and 2 used as red, green and blue.
                                        Flag.Fill = new SolidColorBrush(System.Windows.Media.Color.FromRgb((byte)tmpSyncMarkerItem.MarkerDefClass.VisColor[0],
                                            (byte)tmpSyncMarkerItem.MarkerDefClass.VisColor[1], (byte)tmpSyncMarkerItem.MarkerDefClass.VisColor[2]));
                                        Flag.StrokeThickness = 2;
                                        Flag.Stroke = Brushes.Black;

                                        Flag.Margin = new Thickness(10, 10, 10, 10);

                                        CanvasStatus.Children.Add(Flag);

                                        // Selection is held by ID in SelectedSyncMarkerList, not
                                        // on the marker item. A selected marker gets an extra
                                        // outline.
                                        if (_displayManagement.SelectedSyncMarkerList.Contains(
                                            tmpSyncMarkerItem.ID))
                                        {
                                            // marked
                                            PointCollection polylinePoints = new PointCollection();

                                            Polygon SelectedSyncMarkerBorderLine = new Polygon();
                                            // The name is built from the marker ID, giving each
                                            // selected marker's outline a distinct name.
                                            SelectedSyncMarkerBorderLine.Name = "SyncMarkerBorderLine" + tmpSyncMarkerItem.ID;

                                            // The outline enlarges the triangle. It moves the two
                                            // left corners 20 left and 15 outward vertically, and
                                            // the tip 10 right. The example triangle above becomes
                                            // (90,50), (150,71) and (90,92).
                                            polylinePoints.Add(new System.Windows.Point(polygonPoints[0].X - 20, polygonPoints[0].Y - 15));
                                            polylinePoints.Add(new System.Windows.Point(polygonPoints[1].X + 10, polygonPoints[1].Y));
                                            polylinePoints.Add(new System.Windows.Point(polygonPoints[2].X - 20, polygonPoints[2].Y + 15));

                                            SelectedSyncMarkerBorderLine.Points = polylinePoints;

                                            // A transparent fill with a thick blue stroke. Because
                                            // it is added after the flag, it is drawn above it.
                                            SelectedSyncMarkerBorderLine.Fill = Brushes.Transparent;
                                            SelectedSyncMarkerBorderLine.StrokeThickness = 3;
                                            SelectedSyncMarkerBorderLine.Stroke = Brushes.Blue;

                                            SelectedSyncMarkerBorderLine.Margin = new Thickness(0, 0, 0, 0);

                                            CanvasStatus.Children.Add(SelectedSyncMarkerBorderLine);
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
                // Do not let the exception reach the caller
            }
        }

        /// <summary>
        /// Reloads defects only when both the display model and its lane list exist. Otherwise it
        /// does nothing.
        /// </summary>
        private void ReadAndUpdateDefects()
        {
            // Get defects from the database;
            if (_displayManagement != null)
                if (_displayManagement.LaneItemList != null)
                {
                    // Reading must happen before the update, so the roll map redraws its defect
                    // elements from the freshly loaded data.
                    _displayManagement.ReadDefectsFromDB();
                    // Only the defect item list is requested for redraw, not the whole roll map.
                    UpdateRollmap(UpdateElementSelect.defectItemList);
                }
        }

        /// <summary>
        /// Passes the item to MaskSensityCtrl together with the current format width and length
        /// from the display model.
        /// </summary>
        private void UpdateMaskSensitivityItem(MaskSensitivityItem Item)
        {
            this.MaskSensityCtrl.SetMaskAndSensitys(Item, _displayManagement.FormatWidth, _displayManagement.FormatLength);
        }

        /// <summary>
        /// Places a single-line TextBlock at (x, y) in the given canvas using the given colour. It
        /// can target any canvas, not only CanvasStatus, and each call adds a new element.
        /// </summary>
        private void DrawText(double x, double y, String text, System.Windows.Media.Color color, System.Windows.Controls.Canvas canvasObj)
        {
            TextBlock myTextBlock = new TextBlock();
            myTextBlock.Text = text;
            myTextBlock.Foreground = new SolidColorBrush(color);
            // The attached Left and Top values can be set before the block joins the canvas. The
            // canvas reads them when it lays out its children.
            Canvas.SetLeft(myTextBlock, x);
            Canvas.SetTop(myTextBlock, y);

            canvasObj.Children.Add(myTextBlock);

        }

    }
}
