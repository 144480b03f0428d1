/*
 * Window dialog that loads an order's format and lanes through a DataQuery, lets the operator set
 * the lane count, the border widths and the gap between equal lanes, and saves the resulting job
 * lanes. Handlers on the text boxes, combo box and check box parse input into private fields,
 * check it with CheckLanesDimensionsOK, then call updating. That rebuilds the lane list in the cut
 * pattern control and reads it back into the inputs and the grid. The _isUpdate flag guards this
 * round trip so that writing to the inputs does not re-enter the handlers. DataServer must be set
 * before ShowDlg, which loads the order and opens the window modally; closing the window calls
 * Cancel on the data server.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;
using System.Windows.Media.Imaging;
using System.Windows.Interop;
using System.Windows.Input;
using SyraTro.HMI.Utilities;
using InputMode = SyraTro.HMI.Utilities.InputMode;
using SyraTro.Misc;
using SyraTro.HMI.RollMap;
using SyraTro.Logging;
using SyraTro.Data;
using SyraTro.Data.Query;

namespace SyraTro.SyraTroScreen
{
    /// <summary>
    /// Interaction logic for LaneCutPatternDlg.xaml
    /// </summary>
    public partial class LaneCutPatternDlg : Window
    {
        #region Private Member

        /// <summary>
        /// Unit name appended to the input labels; only "mm" is ever assigned in this class.
        /// </summary>
        public string BasedUnit;
        /// <summary>
        /// Factor between displayed values and internal lengths: input is multiplied by it and
        /// output divided by it. Starts at 1000.0 and is replaced when DataServer is set and the
        /// base unit is "mm".
        /// </summary>
        public double BasedUnitDivider;
        private double _formatWidth;
        private double _formatLength;
        private int _lanesCount;
        /// <summary>
        /// True when all job lanes share one width; only then are lanes rebuilt from the fields and
        /// the gap box shown.
        /// </summary>
        private bool _sameWide;
        /// <summary>
        /// Set while updating or FillInLaneParameters writes to the inputs, so the change handlers
        /// ignore the events those writes raise.
        /// </summary>
        private bool _isUpdate;
        private bool _useTouchpad;
        private bool _isEditable;
        private double _leftborder;
        private double _rightborder;
        private double _betweenarea;
        private double _laneWitdh;
        /// <summary>
        /// The combo box offers 1 to MaxLanes - 1 lanes, which is 24 with the value set in the
        /// constructor.
        /// </summary>
        private int MaxLanes;
        
        #endregion

        #region External Member

        private DataQuery _dataServer;

        #endregion

        #region Public Methods & Property


        public LaneCutPatternDlg()
        {
            BasedUnit = "mm";
            BasedUnitDivider = 1000.0;
            _lanesCount = 2;
            _sameWide = true;
            MaxLanes = 25;

            InitializeComponent();

            // The item at index i-1 holds the text i, which is why the selection handler takes
            // SelectedIndex + 1 as the lane count.
            for (int i = 1; i < MaxLanes; i += 1)
            {
                ComboBoxNumberLanes.Items.Add(i.ToString());
            }

            // The grid shows the control's own lane list, so lanes added or cleared there appear
            // in the grid after a rebind.
            CoordinateDataGrid.ItemsSource = CorrdinateSoure;
            _useTouchpad = ((App)Application.Current).Configuration.UseTouchpad;
            CutPatternCtrl.UseTouchpad = _useTouchpad;
            CutPatternCtrl.IsRewind = false;
        }

        /// <summary>
        /// Pass-through to the control's coordinate list; the dialog keeps no copy of its own.
        /// </summary>
        private Lanedefinition CorrdinateSoure
        {
            get { return CutPatternCtrl.LaneCoordinates; }
            set { CutPatternCtrl.LaneCoordinates = value; }
        }
        public DataQuery DataServer
        {
            get { return _dataServer; }
            set 
            {  
                 _dataServer = value;
                // Setting the server also fixes the unit divider used by every later conversion
                // between text and internal lengths.
                SetDimension(UnitDividers.GetFormatBaseUnit(), UnitDividers.GetFormatBaseUnitDivider());
            }
        }

        /// <summary>
        /// The setter mirrors the flag into the control, and SetDialogIsEditable applies it to the
        /// inputs.
        /// </summary>
        private bool DlgIsEditable
        {
            get { return _isEditable; }
            set 
            {
                _isEditable = value;
                CutPatternCtrl.IsEditable = _isEditable;
            }
        }

        private BitmapSource RefImage
        {
            set { CutPatternCtrl.SetReferenceImage(value); }
        }

        /// <summary>
        /// The setter pushes the width to the control as its real width, while
        /// CheckLanesDimensionsOK and CalculateLanes use the stored field.
        /// </summary>
        private double FormatWidth
        {
            get { return _formatWidth; }
            set 
            {
                _formatWidth = value;
                CutPatternCtrl.RealWidth = _formatWidth;
            }
        }

        private double FormatLength
        {
            get { return _formatLength; }
            set 
            {
                _formatLength = value;
                CutPatternCtrl.RealHeight = _formatLength;
            }
        }
        #endregion

        #region Local Methods & Events
        private void BetweenTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (!_isUpdate)
            {
                // In unequal-width mode the gap text is not parsed, yet the inputs are still
                // refreshed below.
                if (_sameWide)
                {
                    double oldBetweenarea = _betweenarea;
                    // The new gap is kept only when the resulting lane width passes
                    // CheckLanesDimensionsOK. Otherwise the previous value is restored, but
                    // updating still runs and rewrites the other text boxes from the control.
                    _betweenarea = ToFLoad(BetweenTextBox.Text, BasedUnitDivider);
                    if (!CheckLanesDimensionsOK())
                    {
                        _betweenarea = oldBetweenarea;
                    }
                }
                updating();
            }
        }

        private void BetweenTextBox_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            // Touch also raises promoted mouse events; those are skipped because the
            // PreviewTouchUp handler handles the same tap, so the keyboard opens only once.
            if (e.StylusDevice != null && e.StylusDevice.TabletDevice.Type == TabletDeviceType.Touch) return;
            if (((App)Application.Current).Configuration.UseTouchpad)
            {
                TextBox tb = (TextBox)sender;
                // Writing the text raises TextChanged, which parses and validates the new value.
                BetweenTextBox.Text = TextboxTouchInput(tb.Text);
            }

        }
        private void BetweenTextBox_PreviewTouchUp(object sender, TouchEventArgs e)
        {
            if (((App)Application.Current).Configuration.UseTouchpad)
            {
                TextBox tb = (TextBox)sender;
                BetweenTextBox.Text = TextboxTouchInput(tb.Text);
            }
        }

        private void LeftBorderTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (!_isUpdate)
            {
                double oldLeftborder = _leftborder;
                // Text that cannot be parsed becomes 1.0 in internal units through ToFLoad.
                _leftborder = ToFLoad(LeftBorderTextBox.Text, BasedUnitDivider);
                // A rejected border is rolled back, and updating then writes the old value back
                // into the box unless it has keyboard focus.
                if (!CheckLanesDimensionsOK())
                {
                    _leftborder = oldLeftborder;
                }
                updating();
            }
        }

        private void LeftBorderTextBox_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            if (e.StylusDevice != null && e.StylusDevice.TabletDevice.Type == TabletDeviceType.Touch) return;
            if (((App)Application.Current).Configuration.UseTouchpad)
            {
                TextBox tb = (TextBox)sender;
                LeftBorderTextBox.Text = TextboxTouchInput(tb.Text);
            }

        }
        private void LeftBorderTextBox_PreviewTouchUp(object sender, TouchEventArgs e)
        {
            if (((App)Application.Current).Configuration.UseTouchpad)
            {
                TextBox tb = (TextBox)sender;
                LeftBorderTextBox.Text = TextboxTouchInput(tb.Text);
            }
        }

        private void RightBorderTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (!_isUpdate)
            {
                double oldRightBorder = _rightborder;
                _rightborder = ToFLoad(RightBorderTextBox.Text, BasedUnitDivider);
                if (!CheckLanesDimensionsOK())
                {
                    _rightborder = oldRightBorder;
                }
                updating();
            }

        }

        private void RightBorderTextBox_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            if (e.StylusDevice != null && e.StylusDevice.TabletDevice.Type == TabletDeviceType.Touch) return;
            if (((App)Application.Current).Configuration.UseTouchpad)
            {
                TextBox tb = (TextBox)sender;
                string sEin = TextboxTouchInput(tb.Text);
                RightBorderTextBox.Text = sEin;
            }

        }
        private void RightBorderTextBox_PreviewTouchUp(object sender, TouchEventArgs e)
        {
            if (((App)Application.Current).Configuration.UseTouchpad)
            {
                TextBox tb = (TextBox)sender;
                RightBorderTextBox.Text = TextboxTouchInput(tb.Text);
            }

        }

        private void NumberLanesComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!_isUpdate)
            {
                // Choosing a lane count returns to equal widths before the check, since the new
                // lanes are spread evenly.
                _sameWide = true;
                int oldLanesCount = _lanesCount;
                // For example, index 3 gives 4 lanes.
                _lanesCount = ComboBoxNumberLanes.SelectedIndex + 1;
                if (!CheckLanesDimensionsOK())
                {
                    _lanesCount = oldLanesCount;
                }
                updating();
            }
        }

        private void LaneWidthCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            if (!_isUpdate)
            {
                // Unchecking keeps the current list, because CalculateLanes rebuilds only in
                // equal-width mode.
                _sameWide = (bool)LaneWidthCheckBox.IsChecked;
                updating();
            }
        }

        private void CoordinateDataGrid_SelectedCellsChanged(object sender,
            System.Windows.Controls.SelectedCellsChangedEventArgs e)
        {

            // Only the first newly selected cell is considered.
            if (e.AddedCells.Count > 0)
            {

                DataGridCellInfo _cellInfo = e.AddedCells[0];
                if (_cellInfo.IsValid)
                {
                    string CutString = (string)this.FindResource("Cut");
                    String DColomName = _cellInfo.Column.Header.ToString();
                    // Only a click in the column whose header matches the "Cut" resource asks to
                    // clear that lane.
                    if (DColomName == CutString)
                    {
                        Lanedef ldef = _cellInfo.Item as Lanedef;

                        if (TouchMessageBox.Show(CutString, ldef.ID, MessageBoxButton.OKCancel, MessageBoxImage.Question).MessageBoxResult == MessageBoxResult.OK)

                        {
                            
                            // Clearing uses the grid's selected row index together with the row's
                            // Lanedef.
                            CutPatternCtrl.ClearArea(CoordinateDataGrid.SelectedIndex, ldef);
                            updating();
                        }
                    }
                }
            }
        }

        private void ButtonZoomIn_Click(object sender, RoutedEventArgs e) { CutPatternCtrl.ZoomPlus(); }

        private void ButtonZoomOut_Click(object sender, RoutedEventArgs e) { CutPatternCtrl.ZoomMinus(); }

        private void ButtonZoomAll_Click(object sender, RoutedEventArgs e) { CutPatternCtrl.ZoomNorm(); }

        private void OK_Button_Click(object sender, RoutedEventArgs e)
        {
            // Each saved entry is a two-element array holding a job lane's start X1 and end X2;
            // border and gap entries are left out.
            List<double[]> LogicalLanes = new List<double[]>();

            foreach (Lanedef ldef in CutPatternCtrl.LaneCoordinates)
            {
                if (ldef.KindOfLane == Lanedescription.JOB_LANE) { LogicalLanes.Add(new[] { ldef.X1, ldef.X2 }); }
            }
            // The save uses the logged-in user's name; on failure a warning is shown, but the
            // dialog closes either way.
            if (!_dataServer.SaveOrderLaneDef(((App)Application.Current).Configuration.LoggedUser.Name, LogicalLanes))
            {
                TouchMessageBox.Show((string)this.FindResource("LaneDefError"), "", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            Close();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            _dataServer.Cancel();
            Close();
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            // OK and the window's own close also give the order access back.
            _dataServer.Cancel();
        }

        /// <summary>
        /// Opens a numeric TouchKeyboard seeded with the box text and returns its text as a number
        /// string; if that text cannot be converted to a double, the original text is returned
        /// unchanged.
        /// </summary>
        private string TextboxTouchInput(string BoxText)
        {
            double tmp = 0.0;
            TouchKeyboard tch = new TouchKeyboard(InputMode.NUMERIC, BoxText);
            tch.Show();
            try
            {
                tmp = (System.Convert.ToDouble(tch.Text));
                return tmp.ToString();
            }
            catch { return BoxText; }
        }


        /// <summary>
        /// Cancel is not among these controls.
        /// </summary>
        private void SetDialogIsEditable()
        {
            ComboBoxNumberLanes.IsEnabled = DlgIsEditable;
            BetweenTextBox.IsEnabled = DlgIsEditable;
            LeftBorderTextBox.IsEnabled = DlgIsEditable;
            RightBorderTextBox.IsEnabled = DlgIsEditable;
            LaneWidthCheckBox.IsEnabled = DlgIsEditable;
            CoordinateDataGrid.IsEnabled = DlgIsEditable;
            OK_Button.IsEnabled = DlgIsEditable;
        }

        /// <summary>
        /// Computes the width each lane would get after both borders and the lanes-1 gaps, and
        /// accepts only widths of at least 50 internal units. Example: width 1000, borders 10 and
        /// 20, gap 5 and 3 lanes give (1000 - 30 - 10) / 3 = 320, so the values pass.
        /// </summary>
        private bool CheckLanesDimensionsOK()
        {
            double check = (_formatWidth - (_rightborder + _leftborder)
                        - (_betweenarea * (_lanesCount - 1))) / _lanesCount;
            return (check >= 50) ? true : false;
        }

        private void FillInLaneParameters()
        {
            _isUpdate = true;
            // The lane count is taken from the control, not from the value LoadJobInfos stored.
            _lanesCount = CutPatternCtrl.CheckLanesCount();
            // The combo index is the count minus one, matching the items added in the constructor.
            ComboBoxNumberLanes.SelectedIndex = _lanesCount - 1;
            ComboBoxNumberLanes.Text = _lanesCount.ToString();
            // CheckWideOfLanes is true when a lane's width differs from the others.
            _sameWide=!CutPatternCtrl.CheckWideOfLanes();
            LaneWidthCheckBox.IsChecked = _sameWide;
            if (_sameWide)
            {
                BetweenTextBox.Visibility = System.Windows.Visibility.Visible;
                BetweenLabel.Visibility = System.Windows.Visibility.Visible;
                // The gap is read back from the control, between its first two lanes, so a loaded
                // layout keeps its gaps. A box that has the keyboard focus keeps the text being
                // typed into it.
                List<Lanedef> lanes = CutPatternCtrl.LaneCoordinates.FindAll(l => l.KindOfLane == Lanedescription.JOB_LANE);
                if (lanes.Count > 1)
                    _betweenarea = lanes[1].X1 - lanes[0].X2;
                if (!BetweenTextBox.IsKeyboardFocused)
                    BetweenTextBox.Text = (_betweenarea / BasedUnitDivider).ToString("N1"); 
            }
            else
            {
                BetweenTextBox.Visibility = System.Windows.Visibility.Hidden;
                BetweenLabel.Visibility = System.Windows.Visibility.Hidden;
            }
            // Border values are shown with one decimal after dividing by BasedUnitDivider.
            _leftborder = CutPatternCtrl.LeftBorder;
            _rightborder = CutPatternCtrl.rightBorder;
            if (!RightBorderTextBox.IsKeyboardFocused)
                RightBorderTextBox.Text = (_rightborder / BasedUnitDivider).ToString("N1"); 
            if (!LeftBorderTextBox.IsKeyboardFocused)
                LeftBorderTextBox.Text = (_leftborder / BasedUnitDivider).ToString("N1"); 
            // Cleared here even when called from updating, so the guard is off while
            // FromCtrlUpdateAll rebinds the grid and refreshes the control.
            _isUpdate = false;
        }
        private void SetDimension(string sBasedUnit, double dBasedUnitDivider)
        {
            // Any other unit leaves BasedUnit and the divider at their current values.
            if (sBasedUnit == "mm")
            {
                BasedUnit = "mm";
                BasedUnitDivider = dBasedUnitDivider/1000.0;
            }
        }

        /// <summary>
        /// Rebuilds the whole coordinate list from left to right: an optional left border, then
        /// each lane, with a gap after every lane but the last, then an optional right border.
        /// Lanes are built only when all widths are equal; otherwise the list is left as it is.
        /// </summary>
        private void CalculateLanes()
        {

            double start = 0.000;
            double previousvalue;
            if (_sameWide)
            {
                // The list is cleared in place, so the grid and the control keep the same
                // instance.
                CutPatternCtrl.LaneCoordinates.Clear();
                // Example: width 1000, left 10, right 20, gap 5 and 3 lanes give lanes 320 wide.
                // The list becomes border 0-10, Lane0 10-330, gap 330-335, Lane1 335-655, gap
                // 655-660, Lane2 660-980 and border 980-1000.
                _laneWitdh = (_formatWidth - (_rightborder + _leftborder)
                            - (_betweenarea * (_lanesCount -1))) / _lanesCount;
                for (int i = 0; i < _lanesCount; i+=1)
                {
                    if (i == 0) 
                    {
                        if (_leftborder > 0)
                        {
                            CutPatternCtrl.LaneCoordinates.Add(new Lanedef("",
                                                                           0,
                                                                           0.0,
                                                                           _leftborder,
                                                                           Lanedescription.NO_LANE));
                            start = _leftborder;
                        }
                    }
                    previousvalue = start;
                    start = start + _laneWitdh;
                    // Lanes are named from "Lane0" onward, but their number argument starts at 1.
                    CutPatternCtrl.LaneCoordinates.Add(new Lanedef("Lane" + i.ToString(),
                                                                   i + 1,
                                                                   previousvalue,
                                                                   start,
                                                                   Lanedescription.JOB_LANE));
                    // No gap entry is added when the gap is zero, or after the last lane.
                    if (_betweenarea > 0 && i < (_lanesCount - 1))
                    {
                        previousvalue = start;
                        start = start + _betweenarea;
                        CutPatternCtrl.LaneCoordinates.Add(new Lanedef("",
                            0,
                            previousvalue,
                            start,
                            Lanedescription.NO_LANE));
                    }
                    if (i == _lanesCount - 1)
                    {
                        if (_rightborder > 0)
                        {
                            // The right border runs from the end of the last lane to the full
                            // format width.
                            CutPatternCtrl.LaneCoordinates.Add(new Lanedef("",
                                                                       0,
                                                                       start,
                                                                       _formatWidth,
                                                                       Lanedescription.NO_LANE));
                            start = _leftborder;
                        }
                    }
                }
            }
            
        }
        /// <summary>
        /// Converts displayed text to an internal length by multiplying by the divider; parse
        /// failures yield 1.0 instead of throwing.
        /// </summary>
        private float ToFLoad(string text, double Divider)
        {
            try
            {
                return ((float)(System.Convert.ToDouble(text) * Divider));
            }
            catch { return (1.0f); }
        }
        /// <summary>
        /// Lets the control request the same read-back and refresh that updating performs, without
        /// rebuilding the lanes.
        /// </summary>
        protected void FromCtrl_UpdateAllEvent(object sender, EventArgs e)
        {
            FromCtrlUpdateAll();
        }
        private void FromCtrlUpdateAll()
        {
            FillInLaneParameters();
            // The source is set to null first so the grid rebinds to the same list instance and
            // shows its changed rows.
            CoordinateDataGrid.ItemsSource = null;
            CoordinateDataGrid.ItemsSource = CorrdinateSoure;
            CutPatternCtrl.Refresh();
        }
        private void updating()
        {
            // The guard keeps the changes that CalculateLanes and FillInLaneParameters make to the
            // inputs from re-entering the handlers.
            _isUpdate = true;
            CalculateLanes();
            FromCtrlUpdateAll();
            _isUpdate = false;
            
        }

        private bool LoadJobInfos(AvailableReel selectedReel)
        {
            try
            {

                // Loading goes on only if the order's protocol access opens for the logged-in
                // user; otherwise false is returned with nothing loaded.
                if (DataServer.OpenOrderProtocolAccess(selectedReel.OrderId, ((App)Application.Current).Configuration.LoggedUser.Name))
                {
                    FormatWidth = DataServer.GetFormatInfo().Width;
                    FormatLength = DataServer.GetFormatInfo().Length; 
                    bool isEditable = false;
                    
                    CutPatternCtrl.LaneEnumeration = DataServer.GetLaneDataEnumeration();
                    CutPatternCtrl.LaneDict = DataServer.GetLanes(out isEditable);
                    // Provisional count; FillInLaneParameters later takes it from the control.
                    _lanesCount = CutPatternCtrl.LaneDict.Count;

                    // The editable flag comes from the same GetLanes call through its out
                    // parameter.
                    DlgIsEditable = isEditable;

                    CutPatternCtrl.CutPattern = DataServer.GetCutPattern();
                    CutPatternCtrl.Turned = false;
                    // Each load resets the control to an unturned view with no clipping.
                    CutPatternCtrl.ClipCoords = Int32Rect.Empty;

                    // provide reference image to cut pattern control
                    RefImage = DataServer.GetOrderReferenceBitmap(true);

                    return true;
                }
                else
                    return false;
            }
            catch (System.Exception E)
            {
                // Any exception during loading is logged and reported as a failed load.
                Log.Save(Log.LogType.ERROR, Log.LogLevel.NORMAL, this, "LoadJobInfos()", E.ToString());
                return false;
            }
        }

        public void ShowDlg(AvailableReel selectedReel)
        {

            // Each label gets the unit suffix appended to its existing content.
            NunmberLanesLabel.Content = NunmberLanesLabel.Content + " (in " + BasedUnit + ")";
            BetweenLabel.Content = BetweenLabel.Content + " (in " + BasedUnit + ")";
            LeftBorderLabel.Content = LeftBorderLabel.Content+" (in " + BasedUnit + ")";
            RightBorderLabel.Content = RightBorderLabel.Content+" (in " + BasedUnit + ")";

            if (LoadJobInfos(selectedReel))
            {
                // After a successful load the inputs are enabled or disabled, the fields are
                // filled from the control, and the window opens modally.
                SetDialogIsEditable();

                FillInLaneParameters();
                ShowDialog();
            }
            else
            {
                // When loading fails, a warning is shown and the window itself is not opened.
                TouchMessageBox.Show((string)this.FindResource("NoReferenceImage"), (string)this.FindResource("SelectReel"), MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }
        #endregion



    }
}
