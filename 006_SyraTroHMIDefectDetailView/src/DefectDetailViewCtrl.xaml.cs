/*
 * Shows defect details in one content area by choosing one of six data views from the exact
 * runtime type of the value assigned to DetailInfo, then handing that view the data, showing its
 * root grid and refreshing it. The views are created in the Loaded handler and closed in the
 * Unloaded handler, so a non-null DetailInfo and any DefectIdList access depend on Loaded having
 * run first. Requests for defect information from the TC view are passed on through this control's
 * own event, which keeps the defect index.
 */
using SyraTro.HMI.DefectDetailView.EventArguments;
using SyraTro.HMI.DefectDetailView.Properties;
using SyraTro.Misc;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace SyraTro.HMI.DefectDetailView
{
    /// <summary>
    /// Interaction logic for DefectDetailViewCtrl.xaml
    /// </summary>
    public partial class DefectDetailViewCtrl : UserControl
    {
        /// <summary>
        /// Each view field stays null until UserControl_Loaded creates it, and from then on one
        /// instance is reused for every assignment.
        /// </summary>
        private TCDataView _wndTCDataView;
        private SISDataView _wndSISDataView;
        private ICMDataView _wndICMDataView;
        private BCDataView _wndBCDataView;
        private IncoCheckDataView _wndIncoCheckDataView;
        private RLMDataView _wndRLMDataView;

        /// <summary>
        /// Raised with this control as sender each time the TC view raises its own request event.
        /// </summary>
        public event EventHandler<RequestDefectInfosEventArgs> RequestDefectInfosEvent;

        public DefectDetailViewCtrl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Updates the content in the detail section of the tool window.
        /// </summary>
        public object DetailInfo
        {
            set
            {
                if (value != null)
                {
                    // The checks compare exact types, so a derived type does not match any branch
                    // and reaches the clearing else branch. The TC view takes a
                    // List<TCDetailInfo>: assigning a single TCDetailInfo does not match here and
                    // clears every view.
                    if (value.GetType() == typeof(List<TCDetailInfo>))
                    {
                        // The data is set before the grid is shown and UpdateView is called, so
                        // the refresh works on the new data.
                        _wndTCDataView.DetailInfoList = (List<TCDetailInfo>)value;
                        this.ContentPresenterDetailView.Content = _wndTCDataView.RootGrid;
                        _wndTCDataView.UpdateView();
                    }
                    else if (value.GetType() == typeof(SISDetailInfo))
                    {
                        _wndSISDataView.DetailInfo = (SISDetailInfo)value;
                        this.ContentPresenterDetailView.Content = _wndSISDataView.RootGrid;
                        _wndSISDataView.UpdateView();
                    }
                    else if (value.GetType() == typeof(ICMDetailInfo))
                    {
                        _wndICMDataView.DetailInfo = (ICMDetailInfo)value;
                        this.ContentPresenterDetailView.Content = _wndICMDataView.RootGrid;
                        _wndICMDataView.UpdateView();
                    }
                    else if (value.GetType() == typeof(BCDetailInfo))
                    {
                        _wndBCDataView.DetailInfo = (BCDetailInfo)value;
                        this.ContentPresenterDetailView.Content = _wndBCDataView.RootGrid;
                        _wndBCDataView.UpdateView();
                    }
                    else if (value.GetType() == typeof(SpectralColorDetailInfo))
                    {
                        _wndIncoCheckDataView.DetailInfo = (SpectralColorDetailInfo)value;
                        this.ContentPresenterDetailView.Content = _wndIncoCheckDataView.RootGrid;
                        _wndIncoCheckDataView.UpdateView();
                    }
                    else if (value.GetType() == typeof(RLMDetailInfo))
                    {
                        _wndRLMDataView.DetailInfo = (RLMDetailInfo)value;
                        this.ContentPresenterDetailView.Content = _wndRLMDataView.RootGrid;
                        _wndRLMDataView.UpdateView();
                    }
                    else
                    {
                        // An unrecognised type clears all six views without null checks, so this
                        // branch relies on the views existing already.
                        _wndTCDataView.DetailInfoList = null;
                        _wndSISDataView.DetailInfo = null;
                        _wndBCDataView.DetailInfo = null;
                        _wndICMDataView.DetailInfo = null;
                        _wndIncoCheckDataView.DetailInfo = null;
                        _wndRLMDataView.DetailInfo = null;
                        this.ContentPresenterDetailView.Content = null;
                    }
                }
                else
                {
                    // Each view gets a null check here, so assigning null before Loaded only
                    // empties the content presenter.
                    if (_wndTCDataView != null)
                        _wndTCDataView.DetailInfoList = null;
                    if (_wndSISDataView != null)
                        _wndSISDataView.DetailInfo = null;
                    if (_wndBCDataView != null)
                        _wndBCDataView.DetailInfo = null;
                    if (_wndICMDataView != null)
                        _wndICMDataView.DetailInfo = null;
                    if (_wndIncoCheckDataView != null)
                        _wndIncoCheckDataView.DetailInfo = null;
                   if (_wndRLMDataView != null)
                        _wndRLMDataView.DetailInfo = null;
                    this.ContentPresenterDetailView.Content = null;
                }
            }
        }

        private void _wndTCDataView_RequestDefectInfosEvent(object sender, RequestDefectInfosEventArgs e)
        {
            // Copying the delegate to a local means the null check and the call use the same
            // handler list, even if a subscriber detaches in between.
            EventHandler<RequestDefectInfosEventArgs> handler = RequestDefectInfosEvent;
            if (handler != null)
            {
                // A new argument object is built from the incoming DefectIndex, and this control,
                // not the TC view, is passed as the sender.
                handler(this, new RequestDefectInfosEventArgs(e.DefectIndex));
            }
        }

        /// <summary>
        /// List of IDs and length of items returned from camera based search.
        /// </summary>
        public Dictionary<int, double> DefectIdList
        {
            get
            {
                // The list is kept only by the TC view; this property reads and writes it there.
                return _wndTCDataView.DefectIdList;
            }
            set
            {
                _wndTCDataView.DefectIdList = value;
            }

        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            _wndTCDataView = new TCDataView();
            // Only the TC view's request event is subscribed, so only that view's requests reach
            // RequestDefectInfosEvent.
            _wndTCDataView.RequestDefectInfosEvent += new EventHandler<RequestDefectInfosEventArgs>(_wndTCDataView_RequestDefectInfosEvent);
            _wndSISDataView = new SISDataView();
            _wndICMDataView = new ICMDataView();
            _wndBCDataView = new BCDataView();
            _wndIncoCheckDataView = new IncoCheckDataView();
            _wndRLMDataView = new RLMDataView();
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // The TC and SIS views have toggle timers, which are disabled before those views are
            // closed.
            _wndTCDataView.ToggleTimer.IsEnabled = false;
            _wndTCDataView.Close();
            _wndSISDataView.ToggleTimer.IsEnabled = false;
            _wndSISDataView.Close();
            _wndICMDataView.Close();
            _wndBCDataView.Close();
            _wndIncoCheckDataView.Close();
            _wndRLMDataView.Close();
        }
    }
}
