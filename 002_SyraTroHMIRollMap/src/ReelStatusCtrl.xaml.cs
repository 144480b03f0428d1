/*
 * A WPF control that draws reel status bar graphs from reel statistics. SetForTotalBarGraph or
 * SetSetLaneBarGraph first takes the data server from a DisplayManagement and rebuilds _ColorBars:
 * either one totals graph, or one graph for each second lane. UpdateView then sets the label text
 * for the current statistics mode and clears the canvas. It fetches the statistics once, caching
 * them until Clear, and passes each graph its per-lane lengths. A size change redraws the control,
 * and mouse enter opens a popup for the graph under the pointer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using SyraTro.Data.Query;
using SyraTro.Reel;

namespace SyraTro.HMI.RollMap
{
    public partial class ReelStatusCtrl : UserControl        
    {
        /// <summary>
        /// Holds either one totals graph or the per-lane graphs. It is emptied and refilled by each
        /// Set method, and read by UpdateView and the mouse-enter handler.
        /// </summary>
        public List<ReelStatusBarGraph> _ColorBars;
        private Dictionary<string, LaneItem> _laneItemList;
       
        /// <summary>
        /// Null means the next UpdateView queries the data server again.
        /// </summary>
        private ReelStatistics _reelStatistics;

        private bool isUseStatistics;

        public ReelStatusCtrl()
        {
            _ColorBars = new List<ReelStatusBarGraph>();
            // Any nonzero constant turns statistics mode on. The mode picks the label resources
            // and is passed to the length query and to every graph update.
            isUseStatistics = HMIConstants.USE_STATISTICS_IN_REEL_STATUS_BAR != 0;

            InitializeComponent();
        }

        public DataQuery _dataServer { get; set; }
        
        public bool IsUseStatistics
        {
            get { return isUseStatistics; }
            set { isUseStatistics = value; }
        }

        private void SetDataServer(DataQuery dataServer)
        {
            _dataServer = dataServer;
        }

        public void SetForTotalBarGraph(DisplayManagement displayManagement)
        {
            SetDataServer(displayManagement.Dataserver);
            // The list is emptied first so repeated calls don't pile up graphs. With no data
            // server it stays empty, and UpdateView does nothing.
            _ColorBars.Clear();
            if (_dataServer != null)
            {
                _ColorBars.Add(new ReelStatusBarGraph(this, displayManagement.LaneItemList.Count));                
            }
        }

        public void SetSetLaneBarGraph(DisplayManagement displayManagement)
        {
            SetDataServer(displayManagement.Dataserver);
            _laneItemList = displayManagement.LaneItemList;
            _ColorBars.Clear();
            if (_dataServer != null)
            {
                 // Stepping by two gives only lanes at positions 0, 2, 4 and so on, in dictionary
                 // order, a graph; for example, 5 lanes give 3 graphs.
                 for (int index = 0; index < _laneItemList.Count; index += 2)
                {
                    ReelStatusBarGraph newItem = new ReelStatusBarGraph(this, _laneItemList.Values.ElementAt(index));
                    _ColorBars.Add(newItem);
                }
            }

        }

       

        public void Clear()
        {
            // Forces the next UpdateView to fetch fresh statistics.
            _reelStatistics = null;
        }

        public void UpdateView()
        {

            if (_dataServer != null)
            {
                // Update Text
                if (isUseStatistics)
                {
                    CompleteLabel.Content = this.FindResource(HMIConstants.RESOURCE_REELSTATUSCTRL_COMPLETE_OPT10_EFFICIENCY).ToString();
                    ActiveGoodLabel.Content = this.FindResource(HMIConstants.RESOURCE_REELSTATUSCTRL_EFFICIENCY).ToString();
                }
                else
                {
                    CompleteLabel.Content = this.FindResource(HMIConstants.RESOURCE_REELSTATUSCTRL_COMPLETE).ToString();
                    ActiveGoodLabel.Content = this.FindResource(HMIConstants.RESOURCE_REELSTATUSCTRL_ACTIVE_UNMARKED_GOOD).ToString();
                }
                
                BarGraphCanvas.Children.Clear();

                // Statistics are fetched once and cached until Clear.
                if (_reelStatistics == null)
                {
                    // Later redraws, including those from resizing, reuse this cached result.
                    _reelStatistics = _dataServer.GetReelStatistics();
                }
                
                Dictionary<string, StatisticsAllLenData> lengths = _reelStatistics.GetAllDef100MacuLengthsByLane(isUseStatistics);
              
                // Only update the totals bar graph
                if (_ColorBars.Count == 1 && _ColorBars[0].myLaneItem == null)
                {
                    _ColorBars[0].Update(isUseStatistics, lengths);
                    return;
                }

                //Update each bar graph with its lane information.
                foreach (ReelStatusBarGraph barGraph in _ColorBars)
                {
                    // Each lane graph gets a dictionary holding at most its own lane's entry. The
                    // dictionary is empty when that lane has no statistics.
                    Dictionary<string, StatisticsAllLenData> lane = new Dictionary<string, StatisticsAllLenData>();

                    if (lengths.ContainsKey(barGraph.myLaneID))
                    {
                        lane.Add(barGraph.myLaneID, lengths[barGraph.myLaneID]);
                    }

                    barGraph.Update(isUseStatistics, lane);
                }

            }
        }
        public void SetVerticalScrollEventOffset( double VerticalOffset)
        {
            StatusViewer.ScrollToVerticalOffset(VerticalOffset);
        }

        private void CanvasStatisticBar_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Resizing reruns the whole update: labels, canvas clearing and graph updates.
            UpdateView();
        }

        private void Statistic_MouseMove(object sender, MouseEventArgs e)
        {
        }

        private void Statistic__MouseLeave(object sender, MouseEventArgs e)
        {
            MouseOverPopup.IsOpen = false;
        }

        private void Statistic__MouseEnter(object sender, MouseEventArgs e)
        {
            // The pointer's Y relative to this control is tested against each graph's band from
            // Start to Start plus Height, both ends included. For example, Start 40 and Height 20
            // match Y from 40 to 60. Where two bands share an edge, both graphs match and each
            // calls UpdatePopUp.
            foreach (ReelStatusBarGraph item in _ColorBars)
            {
                if (item.myLaneItem == null)
                {
                    // total
                    if (e.GetPosition(this).Y >= item.Start)
                    {
                        if (e.GetPosition(this).Y <= item.Start + item.Height)
                        {
                            item.UpdatePopUp(isUseStatistics);
                            MouseOverPopup.PlacementTarget = this;
                            MouseOverPopup.IsOpen = true;
                        }
                    }
                }
                else
                {
                    // specific lane
                    if (e.GetPosition(this).Y >= item.Start)
                        {
                        if (e.GetPosition(this).Y <= item.Start + item.Height)
                        {
                            item.UpdatePopUp(isUseStatistics);
                            MouseOverPopup.PlacementTarget = this;
                            MouseOverPopup.IsOpen = true;
                        }
                    }

                }
            }
        }
    }
}
