/*
 * Draws a reel's length statistics as a vertical stacked bar on a WPF canvas and places the
 * matching text labels of a ReelStatusCtrl. An instance serves either the whole reel (no lane id:
 * all lanes are summed and the legend labels are shown) or one LaneItem (only that lane's entry is
 * used, drawn at the lane's display top and height, with the legend labels hidden). Update must
 * run first. It fetches the per-category lengths into the length fields, stacks four rectangles
 * from top to bottom (inactive, inactive defect, active defect, good) and records each bar's top.
 * UpdateLabels and UpdatePopUp then read those stored values, so they show whatever the last
 * Update computed.
 */
using System.Windows.Controls;
using System.Windows.Shapes;
using SyraTro.Misc;
using System.Collections.Generic;
using System;
using System.Windows.Media;
using System.Windows;
using SyraTro.Reel;

namespace SyraTro.HMI.RollMap
{
    public class ReelStatusBarGraph
    {
        /// <summary>
        /// Sets the fixed bar colours (dark blue, lighter blue, red, green) and zeroes the lengths;
        /// both public constructors chain here before binding to a control.
        /// </summary>
        public ReelStatusBarGraph() {
            _InActiveBrush = new SolidColorBrush(Color.FromRgb(17, 96, 152));
            _InActiveMacuBrush = new SolidColorBrush(Color.FromRgb(27, 127, 211));
            _DefectBrush = new SolidColorBrush(Color.FromRgb(250, 0, 0));
            _GootBrush = new SolidColorBrush(Color.FromRgb(41, 213, 32));
            _ReelCompleteLength = 0.0;
            _DefectLengthActive = 0.0;
            _DefectLengthInActive = 0.0;
            _GoodLength = 0.0;
        }

        /// <summary>
        /// Whole-reel mode: myLaneID stays null, which is the flag Update and UpdateLabels test to
        /// sum every lane and to lay out the legend labels, so all legend and value labels are made
        /// visible here.
        /// </summary>
        public ReelStatusBarGraph(ReelStatusCtrl StatusCtrl, int LanesCount) : this() {
            myLaneID = null;
            _statusCtrl = StatusCtrl;
            _BarGraphCanvas = _statusCtrl.BarGraphCanvas;
            _statusCtrl.CompleteLabel.Visibility = Visibility.Visible;
            _statusCtrl.InactiveLabel.Visibility = Visibility.Visible;
            _statusCtrl.InactiveMacuLabel.Visibility = Visibility.Visible;
            _statusCtrl.ActiveDefectLabel.Visibility = Visibility.Visible;
            _statusCtrl.ActiveGoodLabel.Visibility = Visibility.Visible;
            _statusCtrl.CompleteValLabel.Visibility = Visibility.Visible;
            _statusCtrl.InactiveValLabel.Visibility = Visibility.Visible;
            _statusCtrl.InactiveMacuValLabel.Visibility = Visibility.Visible;
            _statusCtrl.ActiveDefectValLabel.Visibility = Visibility.Visible;
            _statusCtrl.ActiveGoodValLabel.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Per-lane mode: the lane id selects a single dictionary entry in Update, and the lane's
        /// DisplayCoords give the vertical placement, so the shared legend labels are hidden here.
        /// </summary>
        public ReelStatusBarGraph(ReelStatusCtrl StatusCtrl, LaneItem alaneItem) : this() {
            myLaneItem = alaneItem;
            myLaneID = myLaneItem.LaneId;
            _statusCtrl = StatusCtrl;
            _BarGraphCanvas = _statusCtrl.BarGraphCanvas;
            _statusCtrl.CompleteLabel.Visibility = Visibility.Hidden;
            _statusCtrl.InactiveLabel.Visibility = Visibility.Hidden;
            _statusCtrl.InactiveMacuLabel.Visibility = Visibility.Hidden;
            _statusCtrl.ActiveDefectLabel.Visibility = Visibility.Hidden;
            _statusCtrl.ActiveGoodLabel.Visibility = Visibility.Hidden;
            _statusCtrl.CompleteValLabel.Visibility = Visibility.Hidden;
            _statusCtrl.InactiveValLabel.Visibility = Visibility.Hidden;
            _statusCtrl.InactiveMacuValLabel.Visibility = Visibility.Hidden;
            _statusCtrl.ActiveDefectValLabel.Visibility = Visibility.Hidden;
            _statusCtrl.ActiveGoodValLabel.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Null means whole-reel mode; any non-null value makes Update look up that key in the
        /// per-lane dictionary.
        /// </summary>
        public string myLaneID { get; set; }

        public LaneItem myLaneItem { get; set; }

        /// <summary>
        /// After Update, Start is the canvas y where the first bar begins and Height is the
        /// unrounded total bar height (all length times the scale), so callers can align other
        /// elements with the bar.
        /// </summary>
        public double Start;
        public double Height;


        /// <summary>
        /// isUsesData picks the unit divider: false uses the format base unit divider, true the
        /// default divider. The label text follows the same flag, adding the base unit name only
        /// when it is false.
        /// </summary>
        public void Update(bool isUsesData, Dictionary<string, StatisticsAllLenData> lenByLanes) {
            // Pixels per length unit. It stays 6.0 when the total length is zero, or when an
            // exception stops the data step before the scale is computed.
            double linesFactor = 6.0;
            double current_vertical = 2.0;
            double current_horizontal = 14.0;
            // In lane mode, bars start 82 px from the left and lose that much width, which leaves
            // the left strip of the canvas free.
            double graph_horizintalShift = 82.0;
            double graph_horizontal = 110.0;

            // Nothing is drawn until the canvas has been laid out; a zero ActualWidth or
            // ActualHeight would give zero-width bars or a meaningless scale.
            if (lenByLanes == null) return;
            if (_BarGraphCanvas == null) return;
            if (_BarGraphCanvas.ActualWidth <= 0) return;
            if (_BarGraphCanvas.ActualHeight <= 0) return;
            graph_horizontal = _BarGraphCanvas.ActualWidth;
            // Any exception in the data step is swallowed. The lengths then keep the zeros set
            // just below, unless the copies at the end of the block already ran.
            try {
                _DefectLengthActive = 0.0;
                _DefectLengthInActive = 0.0;
                _GoodLength = 0.0;
                _InactiveLength = 0.0;
                _ReelCompleteLength = 0.0;
                var data = new StatisticsDividerAllLenData();
                // Whole-reel mode: each lane's data is converted with the chosen divider and added
                // into one accumulator, so the bar shows the sum over all lanes.
                if (myLaneID == null) {
                    foreach (var item in lenByLanes.Values) {
                        StatisticsDividerAllLenData splittedLenData;
                        if(!isUsesData) {
                            splittedLenData = item.GetDividerLengthData(UnitDividers.GetFormatBaseUnitDivider());
                        } else {
                            splittedLenData = item.GetDividerLengthData(UnitDividers.GetDefaultUnitDivider());
                        }

                        data.Add(splittedLenData);
                    }
                    // Fits the whole bar below the complete label with a 2 px margin. Example:
                    // canvas 200 px, label 20 px, total 89 gives (200 - 20 - 2) / 89 = 2.0 px per
                    // unit.
                    if (data.AllLength != 0.0) linesFactor = (_BarGraphCanvas.ActualHeight - _statusCtrl.CompleteLabel.ActualHeight - current_vertical) / data.AllLength;
                    // Bars start right under the complete label, which UpdateLabels also uses as
                    // its first label position.
                    current_vertical = _statusCtrl.CompleteLabel.ActualHeight;
                }
                else {
                    // If the lane id is missing from the dictionary, data stays the freshly
                    // created accumulator.
                    if (lenByLanes.ContainsKey(myLaneID)) {
                        if(!isUsesData) {
                            data = lenByLanes[myLaneID].GetDividerLengthData(UnitDividers.GetFormatBaseUnitDivider());
                        } else {
                            data = lenByLanes[myLaneID].GetDividerLengthData(UnitDividers.GetDefaultUnitDivider());
                        }
                    }
                    // The scale maps the lane's total length onto the lane's display height. A
                    // non-positive height keeps the default 6.0.
                    if (data.AllLength != 0.0) {
                        if (myLaneItem.DisplayCoords.Height > 0.0) {
                            linesFactor = (myLaneItem.DisplayCoords.Height) / data.AllLength;
                        }
                    }
                    current_vertical = myLaneItem.DisplayCoords.Top;
                    current_horizontal = graph_horizintalShift;
                    // The shifted left edge is taken from the canvas width, so the bars still end
                    // at the right edge of the canvas.
                    graph_horizontal -= current_horizontal;
                }
                // These five fields are the state shared with UpdateLabels and UpdatePopUp.
                _DefectLengthActive = data.ActiveDefLength;
                _DefectLengthInActive = data.InactiveDefLength;
                _GoodLength = data.ActiveGoodLength;
                _InactiveLength = data.InactiveLength;
                _ReelCompleteLength = data.AllLength;
            } catch {

            }
            Start = current_vertical;

            // Unrounded, while each bar's height is rounded separately, so the sum of the bar
            // heights can differ from Height by a few pixels.
            Height = _ReelCompleteLength * linesFactor;

            // Inacitve Graph
            _InactiveGraph = new Rectangle();
            _InactiveGraph.Fill = _InActiveBrush;
            _InactiveGraph.Width = graph_horizontal;
            // Math.Round uses banker's rounding, so 0.5 px becomes 0. A short but real length
            // (more than 0.1 units) that rounds to 0 is forced to 1 px so it stays visible.
            // Example: 0.2 units at 2.0 px per unit gives 0.4, which rounds to 0 and is then
            // raised to 1.
            _InactiveGraph.Height = Math.Round(_InactiveLength * linesFactor);
            if (_InactiveGraph.Height == 0.0) {
                if (_InactiveLength > 0.1) {
                    if (linesFactor > 0) {
                        _InactiveGraph.Height = 1.0;
                    }
                }
            }
            // Each call adds new rectangles to the canvas children; this method does not remove
            // any existing children.
            _BarGraphCanvas.Children.Add(_InactiveGraph);
            // The recorded tops are canvas y positions. UpdateLabels reads the defect and good
            // tops to place the defect label.
            _InactiveGraphTop = current_vertical;
            Canvas.SetTop(_InactiveGraph, current_vertical);
            Canvas.SetLeft(_InactiveGraph, current_horizontal);
            _InactiveGraph.Visibility = Visibility.Visible;
            // Advancing the cursor by the rounded height makes the next bar start exactly where
            // this one ends, so the segments touch without a gap or overlap.
            current_vertical += _InactiveGraph.Height;

            // Inacitve Macu Graph
            _InactiveMacuGraph = new Rectangle();
            _InactiveMacuGraph.Fill = _InActiveMacuBrush;
            _InactiveMacuGraph.Width = graph_horizontal;
            // The inactive defect segment uses the same rounding and 1 px minimum rule as the
            // inactive segment above.
            _InactiveMacuGraph.Height = Math.Round(_DefectLengthInActive * linesFactor);
            if (_InactiveMacuGraph.Height == 0.0) {
                if (_DefectLengthInActive > 0.1) {
                    if (linesFactor > 0) {
                        _InactiveMacuGraph.Height = 1.0;
                    }
                }
            }
            _BarGraphCanvas.Children.Add(_InactiveMacuGraph);
            _InactiveMacuGraphTop = current_vertical;
            Canvas.SetTop(_InactiveMacuGraph, _InactiveMacuGraphTop);
            Canvas.SetLeft(_InactiveMacuGraph, current_horizontal);
            _InactiveMacuGraph.Visibility = Visibility.Visible;
            current_vertical += _InactiveMacuGraph.Height;

            // Defect graph
            _DefectBarGraph = new Rectangle();
            _DefectBarGraph.Fill = _DefectBrush;
            _DefectBarGraph.Width = graph_horizontal;
            _DefectBarGraph.Height = Math.Round(_DefectLengthActive * linesFactor);
            if (_DefectBarGraph.Height == 0.0) {
                if (_DefectLengthActive > 0.1) {
                    if (linesFactor > 0) {
                        _DefectBarGraph.Height = 1.0;
                    }
                }
            }
            _BarGraphCanvas.Children.Add(_DefectBarGraph);
            _DefectBarGraphTop = current_vertical;
            Canvas.SetTop(_DefectBarGraph, current_vertical);
            Canvas.SetLeft(_DefectBarGraph, current_horizontal);
            _DefectBarGraph.Visibility = Visibility.Visible;
            current_vertical += _DefectBarGraph.Height;

            // Good graph
            _GoodBarGraph = new Rectangle();
            _GoodBarGraph.Fill = _GootBrush;
            _GoodBarGraph.Width = graph_horizontal;
            // The good bar is last and gets no 1 px minimum, so a good length that rounds to 0 px
            // draws nothing. The cursor is not advanced after it.
            _GoodBarGraph.Height = Math.Round(_GoodLength * linesFactor);
            _BarGraphCanvas.Children.Add(_GoodBarGraph);
            _GoodBarGraphTop = current_vertical;
            Canvas.SetTop(_GoodBarGraph, current_vertical);
            Canvas.SetLeft(_GoodBarGraph, current_horizontal);
            _GoodBarGraph.Visibility = Visibility.Visible;

            // Labels are laid out after the bars because the defect label position depends on the
            // bar tops just recorded.
            UpdateLabels(isUsesData);
        }

        /// <summary>
        /// Fills the popup labels from the values stored by the last Update. The complete and good
        /// values are always written; the other three rows are shown only when their length is
        /// above zero.
        /// </summary>
        public void UpdatePopUp(bool isUsesStatistics) {

            // The raw double is written through default string conversion, followed by the base
            // unit name only when the flag is false.
            _statusCtrl.PopCompleteValLabel.Content = _ReelCompleteLength + (isUsesStatistics ? "" : " " + UnitDividers.GetFormatBaseUnit());
            if (_InactiveLength > 0.0) {
                _statusCtrl.PopInactiveLabel.Visibility = Visibility.Visible;
                _statusCtrl.PopInactiveValLabel.Visibility = Visibility.Visible;
                _statusCtrl.PopInactiveValLabel.Content = _InactiveLength + (isUsesStatistics ? "" : " " + UnitDividers.GetFormatBaseUnit());
            }
            else {
                _statusCtrl.PopInactiveLabel.Visibility = Visibility.Hidden;
                _statusCtrl.PopInactiveValLabel.Visibility = Visibility.Hidden;
            }

            if (_DefectLengthInActive > 0.0) {
                _statusCtrl.PopInactiveMacuLabel.Visibility = Visibility.Visible;
                _statusCtrl.PopInactiveMacuValLabel.Visibility = Visibility.Visible;
                _statusCtrl.PopInactiveMacuValLabel.Content = _DefectLengthInActive + (isUsesStatistics ? "" : " " + UnitDividers.GetFormatBaseUnit());
            }
            else {
                _statusCtrl.PopInactiveMacuLabel.Visibility = Visibility.Hidden;
                _statusCtrl.PopInactiveMacuValLabel.Visibility = Visibility.Hidden;
            }

            if (_DefectLengthActive > 0.0) {
                _statusCtrl.PopActiveDefectLabel.Visibility = Visibility.Visible;
                _statusCtrl.PopActiveDefectValLabel.Visibility = Visibility.Visible;
                _statusCtrl.PopActiveDefectValLabel.Content = _DefectLengthActive + (isUsesStatistics ? "" : " " + UnitDividers.GetFormatBaseUnit());
            }
            else {
                _statusCtrl.PopActiveDefectLabel.Visibility = Visibility.Hidden;
                _statusCtrl.PopActiveDefectValLabel.Visibility = Visibility.Hidden;
            }

            _statusCtrl.PopActiveGoodValLabel.Content = _GoodLength + (isUsesStatistics ? "" : " " + UnitDividers.GetFormatBaseUnit());
        }

        /// <summary>
        /// Thickness is a struct, so the margin is copied, changed and assigned back; changing the
        /// copy alone would not move the label.
        /// </summary>
        private void SetLabelMarginTop(System.Windows.Controls.Label myLabel, double top) {
            Thickness myThick = myLabel.Margin;
            myThick.Top = top ;
            myLabel.Margin = myThick;

        }

        /// <summary>
        /// Places the legend labels beside the bar and fills in their values. Only whole-reel mode
        /// does this; in lane mode the method does nothing, and the labels stay hidden from the
        /// constructor.
        /// </summary>
        private void UpdateLabels(bool isUsesStatistics) {
            double currentPosition, currentPosition2;
            double position_macu = 14.0;
            Visibility visibilityInactive, visibilityInactiveMacu;
            Visibility visibilityDefect = Visibility.Hidden;
            if (myLaneID == null) {
                _statusCtrl.CompleteValLabel.Content = _ReelCompleteLength + (isUsesStatistics ? "" : " " + UnitDividers.GetFormatBaseUnit());
                // Labels stack downward from the bottom of the complete label. A row whose length
                // is zero is hidden and takes no space, so the next row moves up.
                currentPosition = _statusCtrl.CompleteLabel.ActualHeight;
                if (_InactiveLength > 0.0) {
                    visibilityInactive = Visibility.Visible;
                    _statusCtrl.InactiveValLabel.Content = _InactiveLength + (isUsesStatistics ? "" : " " + UnitDividers.GetFormatBaseUnit());
                    currentPosition2 = currentPosition + _statusCtrl.InactiveLabel.ActualHeight;
                }
                else {
                    visibilityInactive = Visibility.Hidden;
                    currentPosition2 = currentPosition;
                }



                // position_macu holds the defect label's top. Its starting value of 14 is always
                // replaced in this branch.
                if (_DefectLengthInActive > 0.0) {
                    visibilityInactiveMacu = Visibility.Visible;
                    _statusCtrl.InactiveMacuValLabel.Content = _DefectLengthInActive + (isUsesStatistics ? "" : " " + UnitDividers.GetFormatBaseUnit());
                    position_macu = currentPosition2 + _statusCtrl.InactiveMacuLabel.ActualHeight;
                }
                else {
                    visibilityInactiveMacu = Visibility.Hidden;
                    position_macu = currentPosition2;
                }



                if (_DefectLengthActive > 0.0) {
                    visibilityDefect = Visibility.Visible;
                    _statusCtrl.ActiveDefectValLabel.Content = _DefectLengthActive + (isUsesStatistics ? "" : " " + UnitDividers.GetFormatBaseUnit());
                    // When the defect bar starts past half the total bar height, the defect label
                    // is moved to the bar's top so it sits beside its segment.
                    if (_DefectBarGraphTop > Height / 2.0) {
                        position_macu = _DefectBarGraphTop;
                        // The label is then kept from running into the good bar. Example: label 20
                        // px, good top 160, defect top 150; since 150 > 160 - 32, the label moves
                        // to 160 - 16 = 144.
                        if (position_macu > _GoodBarGraphTop - 1.6 * _statusCtrl.InactiveMacuLabel.ActualHeight) {
                            position_macu = _GoodBarGraphTop - 0.8 * _statusCtrl.InactiveMacuLabel.ActualHeight;
                        }
                    }
                }  else  {
                    visibilityDefect = Visibility.Hidden;
                }

                // The inactive rows sit at currentPosition and the inactive defect rows at
                // currentPosition2, which matches the stacking order of the bars.
                SetLabelMarginTop(_statusCtrl.InactiveLabel, currentPosition);
                SetLabelMarginTop(_statusCtrl.InactiveValLabel, currentPosition);
                _statusCtrl.InactiveLabel.Visibility = visibilityInactive;
                _statusCtrl.InactiveValLabel.Visibility = visibilityInactive;

                SetLabelMarginTop(_statusCtrl.InactiveMacuLabel, currentPosition2);
                SetLabelMarginTop(_statusCtrl.InactiveMacuValLabel, currentPosition2);
                _statusCtrl.InactiveMacuLabel.Visibility = visibilityInactiveMacu;
                _statusCtrl.InactiveMacuValLabel.Visibility = visibilityInactiveMacu;

                SetLabelMarginTop(_statusCtrl.ActiveDefectLabel, position_macu);
                SetLabelMarginTop(_statusCtrl.ActiveDefectValLabel, position_macu);
                _statusCtrl.ActiveDefectLabel.Visibility = visibilityDefect;
                _statusCtrl.ActiveDefectValLabel.Visibility = visibilityDefect;

                // The good value is always written, even when the good length is zero.
                _statusCtrl.ActiveGoodValLabel.Content = _GoodLength + (isUsesStatistics ? "" : " " + UnitDividers.GetFormatBaseUnit());

            }


        }

        #region Fields

        /// <summary>
        /// Lengths in the unit of the divider chosen in the last Update. Update zeroes them before
        /// refilling them on each call.
        /// </summary>
        private double _ReelCompleteLength;
        private double _InactiveLength;
        private double _GoodLength;
        private double _DefectLengthActive;
        private double _DefectLengthInActive;

        /// <summary>
        /// The rectangles created by the most recent Update call.
        /// </summary>
        Rectangle _InactiveGraph;
        Rectangle _InactiveMacuGraph;
        Rectangle _DefectBarGraph;
        Rectangle _GoodBarGraph;

        /// <summary>
        /// Canvas y positions of the bars from the last Update.
        /// </summary>
        double _InactiveGraphTop;
        double _InactiveMacuGraphTop;
        double _DefectBarGraphTop;
        double _GoodBarGraphTop;

        /// <summary>
        /// Fill colours set once in the default constructor and shared by every rectangle this
        /// instance creates.
        /// </summary>
        SolidColorBrush _InActiveBrush;
        SolidColorBrush _InActiveMacuBrush;
        SolidColorBrush _DefectBrush;
        SolidColorBrush _GootBrush;
        Canvas _BarGraphCanvas;

        /// <summary>
        /// Supplies the canvas plus the legend and popup labels that this class positions and
        /// fills.
        /// </summary>
        ReelStatusCtrl _statusCtrl;

        #endregion

 

    }
}
