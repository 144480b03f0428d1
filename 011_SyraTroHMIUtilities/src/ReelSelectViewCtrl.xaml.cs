/*
 * A WPF user control that shows reels one page at a time in a data grid, beneath a filter bar with
 * a category combo box, two date pickers with matching text boxes, and a free-text box. The host
 * assigns ReelList, which wraps the list in an AvailableReelProvider. ActualizeDataGrid then sizes
 * the separate vertical scroll bar to the provider's count and fills the "AvailableReelsResource"
 * collection with only as many rows as fit in the grid, starting at the scroll bar value;
 * scrolling refills that same collection. The filter handlers do not apply the criteria
 * themselves: they raise ReelReloadEvent and reset the scroll position, and new data arrives only
 * through ReelList or Actualize. Grid selection is kept, loadable reels only, in
 * _selectedReelList, which the selection events report and which is selected again in the grid
 * after every refresh.
 */
using SyraTro.Data;
using SyraTro.HMI.Utilities.EventArguments;
using SyraTro.Misc;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace SyraTro.HMI.Utilities
{
    /// <summary>
    /// Interaktionslogik für ReelSelectViewCtrl.xaml
    /// </summary>
    public partial class ReelSelectViewCtrl : System.Windows.Controls.UserControl
    {
        #region Event
        /// <summary>
        /// Raised on a double click while exactly one row is selected, passing _selectedReelList
        /// after it has been reduced to that row.
        /// </summary>
        public event EventHandler<ReelListEventArgs> ReelSelectedEvent;

        /// <summary>
        /// Raised from the selection-changed handler, and only when at least one selected row is
        /// loadable.
        /// </summary>
        public event EventHandler<ReelListEventArgs> ReelClickedEvent;

        /// <summary>
        /// Raised after an order header text block is clicked, if _selectedReelList then holds at
        /// least one reel.
        /// </summary>
        public event EventHandler<ReelListEventArgs> OrderInfoClickedEvent;

        /// <summary>
        /// Raised whenever the category, the filter text or either date changes; this control does
        /// no reloading of its own in response.
        /// </summary>
        public event EventHandler<EventArgs> ReelReloadEvent;

        #endregion

        #region Data

        /// <summary>
        /// Set only by the ReelList setter. While it is null, neither scrolling nor
        /// ActualizeDataGrid refills the grid.
        /// </summary>
        private AvailableReelProvider _availableReelProvider = null;

        private const int _pageSize = 19;

        /// <summary>
        /// The reels treated as selected. The double-click and selection-changed handlers rebuild
        /// it, and ActualizeDataGrid uses it to select the same reels again after a refresh.
        /// </summary>
        private List<AvailableReel> _selectedReelList;

        /// <summary>
        /// Read in two places: ActualizeDataGrid uses it, by position, to show or hide grid
        /// columns, and DropDownOpened uses it, by key, to show or hide combo entries.
        /// </summary>
        private Dictionary<Data.EFilterCategory, bool> _gridColumnsVisible;

        #endregion

        #region Property

        public bool UseTouchpad { get; set; }

        public bool IsCurrentOrderInfoAvailable { get; set; }

        /// <summary>
        /// Works by display text. The getter returns an empty string when the selected index equals
        /// None. The setter selects every item whose text equals value, so the last match wins; an
        /// unknown text leaves the selection unchanged.
        /// </summary>
        public string FilterCategorie
        {
            get
            {
                // The code treats the combo index and the enum value as the same number, because
                // InitFilterCategory adds the items in enum order starting at None.
                if (this.ComboBoxFilterCategory.SelectedIndex != (int)EFilterCategory.None)
                {
                    return ((ComboBoxItem)this.ComboBoxFilterCategory.SelectedItem).Content.ToString();
                }
                return String.Empty;
            }
            set
            {
                for (int i = 0; i < this.ComboBoxFilterCategory.Items.Count; ++i)
                {
                    ComboBoxItem item = (ComboBoxItem)this.ComboBoxFilterCategory.Items[i];
                    if (item != null && item.Content != null && item.Content.ToString() == value)
                    {
                        this.ComboBoxFilterCategory.SelectedIndex = i;
                    }
                }
            }
        }

        /// <summary>
        /// Out-of-range values are ignored. With nine items, for example, assigning a value of 9 or
        /// more keeps the current selection.
        /// </summary>
        public EFilterCategory EFilterCategorie
        {
            get { return (EFilterCategory)this.ComboBoxFilterCategory.SelectedIndex; }
            set
            {
                if (this.ComboBoxFilterCategory.Items.Count > (int)value)
                {
                    this.ComboBoxFilterCategory.SelectedIndex = (int)value;
                }
            }
        }

        public DateTime FilterStartDate
        {
            // A picker without a date, e.g. cleared by the user, leaves the range open at that end.
            get { return this.DatePickerStart.SelectedDate ?? DateTime.MinValue; }
            set { this.DatePickerStart.SelectedDate = value; }
        }
        /// <summary>
        /// Moves the end to the last second of the chosen day, so a midnight date D becomes D
        /// 23:59:59 and the whole day falls inside the range. With no date, MaxValue.Date plus
        /// 23:59:59 still stays within DateTime's range.
        /// </summary>
        public DateTime FilterEndDate
        {
            get { return (this.DatePickerEnd.SelectedDate ?? DateTime.MaxValue.Date).AddHours(23).AddMinutes(59).AddSeconds(59); }
            set { this.DatePickerEnd.SelectedDate = value; }
        }

        public string FilterText
        {
            get { return TextBoxFilterText.Text; }
            set { TextBoxFilterText.Text = value; }
        }

        public bool IsRewindSubapp { get; set; }

        public bool IsReelInterrupted { get; set; }

        public string InterruptedOrderId { get; set; }

        public string InterruptedSubreelId { get; set; }

        public double FormatBaseUnitDivider { get; set; }
        public string FormatBaseUnit { get; set; }

        /// <summary>
        /// The getter returns null before the first assignment. The setter builds a new provider
        /// with the current IsDemoMode, so IsDemoMode has to be set before ReelList to take effect.
        /// It then refreshes the grid at once.
        /// </summary>
        public List<AvailableReel> ReelList
        {
            get
            {
                if (this._availableReelProvider != null)
                {
                    return this._availableReelProvider.AvailableReelList;
                }

                return null;
            }
            set
            {
                this._availableReelProvider = new AvailableReelProvider(value, this.IsDemoMode);
                this.ActualizeDataGrid();
            }
        }

        /// <summary>
        /// Assigning this does not refresh anything; the new map takes effect on the next
        /// ActualizeDataGrid or when the drop-down next opens.
        /// </summary>
        public Dictionary<Data.EFilterCategory, bool> GridColumnsVisible
        {
            get { return _gridColumnsVisible; }
            set { _gridColumnsVisible = value; }
        }

        public bool IsDemoMode { get; set; }

        /// <summary>
        /// Extended allows several rows at once, otherwise Single. This changes how the
        /// order-header click and the post-refresh selection set the grid's selection.
        /// </summary>
        public bool IsMultiselect
        {
            get { return (this.DataGridReels.SelectionMode == DataGridSelectionMode.Extended); }
            set {
                if (value)
                {
                    this.DataGridReels.SelectionMode = DataGridSelectionMode.Extended;
                }
                else
                {
                    this.DataGridReels.SelectionMode = DataGridSelectionMode.Single;
                }
            }
        }

        /// <summary>
        /// Replacing the list changes which reels the next ActualizeDataGrid selects again. Every
        /// user of the list checks it for null.
        /// </summary>
        public List<AvailableReel> SelectedReelList
        {
            get { return this._selectedReelList; }
            set { this._selectedReelList = value; }
        }

        #endregion

        #region Init
        /// <summary>
        /// InitializeComponent has to run first, because the lines after it use the named elements.
        /// Both pickers start at the current date and time, and the selection list starts empty,
        /// not null.
        /// </summary>
        public ReelSelectViewCtrl()
        {
            InitializeComponent();
            InitFilterCategory();
            FilterStartDate = DateTime.Now;
            FilterEndDate = DateTime.Now;
            _selectedReelList = new List<AvailableReel>();
        }
        #endregion

        #region Event

        /// <summary>
        /// Clicks whose original source type is named "TextBlockIsLoaded" are ignored. Only a
        /// single selected row is reported, and the list is cleared and refilled with just that
        /// row.
        /// </summary>
        private void DataGridReels_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (e.OriginalSource.GetType().Name.Equals("TextBlockIsLoaded"))
            {
                return;
            }
            if (this.DataGridReels.SelectedItems.Count == 1)
            {
                if (this._selectedReelList == null)
                {
                    this._selectedReelList = new List<AvailableReel>();
                }
                else
                {
                    this._selectedReelList.Clear();
                }
                this._selectedReelList.Add((AvailableReel)this.DataGridReels.SelectedItem);
                if (this._selectedReelList != null)
                {
                    if (this._selectedReelList.Count > 0)
                    {
                        this.ReelSelectedEvent?.Invoke(this, new ReelListEventArgs(this._selectedReelList));
                    }
                }
            }
        }

        /// <summary>
        /// Does nothing while the control is disabled. Non-loadable rows are first removed from the
        /// grid selection, and then the list is rebuilt from the rows that remain.
        /// </summary>
        private void DataGridReels_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this.IsEnabled == false)
            {
                return;
            }
            if (this.DataGridReels.SelectedItems != null)
            {
                if (this.DataGridReels.SelectedItems.Count > 0)
                {
                    // Removing an item while enumerating SelectedItems would break the enumerator,
                    // so each pass removes at most one non-loadable row and then breaks. With 3
                    // rows selected, 2 of them not loadable, pass one removes the first, pass two
                    // the second, and pass three finds none.
                    for (int i = this.DataGridReels.SelectedItems.Count; i > 0; i--)
                    {
                        foreach(AvailableReel ar in this.DataGridReels.SelectedItems)
                        {
                            if (ar.IsLoadable == false)
                            {
                                this.DataGridReels.SelectedItems.Remove(ar);
                                break;
                            }
                        }
                    }

                    if (this._selectedReelList == null)
                    {
                        this._selectedReelList = new List<AvailableReel>();
                    }
                    else
                    {
                        this._selectedReelList.Clear();
                    }

                    // Only AvailableReel instances that are loadable are copied. If every selected
                    // row was dropped, the list stays empty and no event is raised.
                    for (int i = 0; i < this.DataGridReels.SelectedItems.Count; i++)
                    {
                        if (this.DataGridReels.SelectedItems[i].GetType() == typeof(AvailableReel))
                        {
                            AvailableReel ar = (AvailableReel)this.DataGridReels.SelectedItems[i];
                            if (ar.IsLoadable == true)
                            {
                                this._selectedReelList.Add(ar);
                            }
                        }
                    }
                    if (this._selectedReelList != null)
                    {
                        if (this._selectedReelList.Count > 0)
                        {
                            this.ReelClickedEvent?.Invoke(this, new ReelListEventArgs(this._selectedReelList));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Three layouts. CurrentJobSummary hides every date and text input and sets the shared
        /// CurrentJobSummaryAccess.IsChoosen flag. ProductionOrder shows only the text box and
        /// focuses it. Every other category shows the date inputs. The filter text is cleared
        /// wherever the box is hidden.
        /// </summary>
        private void ComboBoxFilterCategory_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (((ComboBoxItem)ComboBoxFilterCategory.SelectedItem).Content != null)
            { 
                if (ComboBoxFilterCategory.SelectedIndex == (int)EFilterCategory.CurrentJobSummary)
                {
                    CurrentJobSummaryAccess.IsChoosen = true;

                    LabelStartDate.Visibility = Visibility.Hidden;
                    LabelEndDate.Visibility = Visibility.Hidden;
                    DatePickerStart.Visibility = Visibility.Hidden;
                    TextBoxDateStart.Visibility = Visibility.Hidden;
                    DatePickerEnd.Visibility = Visibility.Hidden;
                    TextBoxDateEnd.Visibility = Visibility.Hidden;
                    LabelFilterText.Visibility = Visibility.Hidden;
                    TextBoxFilterText.Visibility = Visibility.Hidden;
                    TextBoxFilterText.Text = "";
                    TextBoxFilterText.IsEnabled = false;
                }
                else if (ComboBoxFilterCategory.SelectedIndex == (int)EFilterCategory.ProductionOrder)
                {
                    CurrentJobSummaryAccess.IsChoosen = false;

                    LabelStartDate.Visibility = Visibility.Hidden;
                    LabelEndDate.Visibility = Visibility.Hidden;
                    DatePickerStart.Visibility = Visibility.Hidden;
                    TextBoxDateStart.Visibility = Visibility.Hidden;
                    DatePickerEnd.Visibility = Visibility.Hidden;
                    TextBoxDateEnd.Visibility = Visibility.Hidden;
                    LabelFilterText.Visibility = Visibility.Visible;
                    TextBoxFilterText.Visibility = Visibility.Visible;
                    TextBoxFilterText.IsEnabled = true;
                    this.TextBoxFilterText.Focus();
                }
                else
                {
                    CurrentJobSummaryAccess.IsChoosen = false;

                    LabelStartDate.Visibility = Visibility.Visible;
                    LabelEndDate.Visibility = Visibility.Visible;
                    DatePickerStart.Visibility = Visibility.Visible;
                    TextBoxDateStart.Visibility = Visibility.Visible;
                    DatePickerEnd.Visibility = Visibility.Visible;
                    TextBoxDateEnd.Visibility = Visibility.Visible;
                    LabelFilterText.Visibility = Visibility.Hidden;
                    TextBoxFilterText.Visibility = Visibility.Hidden;
                    TextBoxFilterText.IsEnabled = false;
                    TextBoxFilterText.Text = "";
                    this.TextBoxFilterText.Focus();
                }
            }

            // Raised even when the selected item has no content. Setting the scroll bar back to 0
            // makes the next results start at the top. The scroll bar null check covers calls made
            // before it exists.
            this.ReelReloadEvent?.Invoke(this, new EventArgs());
            if (this.ScrollBarVertDataGrid != null)
            {
                this.ScrollBarVertDataGrid.Value = 0;
            }
        }

        /// <summary>
        /// Fires on every change to the text, so each keystroke asks the host to reload.
        /// </summary>
        private void TextBoxFilterText_TextChanged(object sender, TextChangedEventArgs e)
        {
            this.ReelReloadEvent?.Invoke(this, new EventArgs());
            if (this.ScrollBarVertDataGrid != null)
            {
                this.ScrollBarVertDataGrid.Value = 0;
            }
        }

        /// <summary>
        /// Shared by both pickers, so each call refreshes both text boxes, whichever picker
        /// changed. The null checks cover calls made before the text boxes are created while the
        /// XAML loads.
        /// </summary>
        private void DatePicker_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this.TextBoxDateStart != null && this.DatePickerStart.SelectedDate.HasValue)
            {
                string DateTimeString = DateTimeFormat.GetFormattedDateTimeString((DateTime)(this.DatePickerStart.SelectedDate));
                // Keeps the text before the first space, which is the date part of the formatted
                // date-and-time string.
                this.TextBoxDateStart.Text = DateTimeString.Substring(0, DateTimeString.IndexOf(' '));

            }
            if (this.TextBoxDateEnd != null && this.DatePickerEnd.SelectedDate.HasValue)
            {
                string DateTimeString = DateTimeFormat.GetFormattedDateTimeString((DateTime)(this.DatePickerEnd.SelectedDate));
                this.TextBoxDateEnd.Text = DateTimeString.Substring(0, DateTimeString.IndexOf(' '));

            }
            this.ReelReloadEvent?.Invoke(this, new EventArgs());
            if (this.ScrollBarVertDataGrid != null)
            {
                this.ScrollBarVertDataGrid.Value = 0;
            }
        }

        private void Textbox_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Touch input is left to Textbox_PreviewTouchUp, so a single tap does not open the
            // keyboard twice.
            if (e.StylusDevice != null && e.StylusDevice.TabletDevice.Type == TabletDeviceType.Touch) return;
            if (this.UseTouchpad)
            {
                TextBox tb = (TextBox)sender;
                // Alphabetic layout, starting from the current text. After Show returns, the box
                // takes the keyboard's Text, even when it is unchanged.
                TouchKeyboard tk = new TouchKeyboard(InputMode.Alpha, tb.Text);
                tk.Show();
                tb.Text = tk.Text;
            }
        }

        private void Textbox_PreviewTouchUp(object sender, TouchEventArgs e)
        {
            // Touch counterpart of the mouse handler above, with the same alphabetic keyboard.
            if (this.UseTouchpad)
            {
                TextBox tb = (TextBox)sender;
                TouchKeyboard tk = new TouchKeyboard(InputMode.Alpha, tb.Text);
                tk.Show();
                tb.Text = tk.Text;
            }
        }

        private void ComboBoxFilterCategory_DropDownOpened(object sender, EventArgs e)
        {
            // Entries are hidden by setting their height to 0, not by removing them, so each combo
            // index still matches its enum value.
            foreach (ComboBoxItem ci in ComboBoxFilterCategory.Items)
            {
                double height = 20;

                // The Tag is set to the enum value in InitFilterCategory. A category with an entry
                // in GridColumnsVisible follows that entry; any other category stays visible,
                // except CurrentJobSummary, which shows only when IsCurrentOrderInfoAvailable is
                // true.
                EFilterCategory category = (EFilterCategory)ci.Tag;

                if (GridColumnsVisible != null && GridColumnsVisible.ContainsKey(category))
                {
                    if (GridColumnsVisible[category] == false)
                    {
                        ci.Height = 0;
                        continue;
                    }
                }
                if (GridColumnsVisible != null && GridColumnsVisible.ContainsKey(category))
                {
                    if (GridColumnsVisible[category] == true)
                    {
                        ci.Height = height;
                        continue;
                    }
                }

                // activation of current job only in Infeed and Rewind windows
                if (ci.Content.ToString() != FilterCategoryToString(EFilterCategory.CurrentJobSummary))
                {
                    ci.Height = height;
                }
                else if (IsCurrentOrderInfoAvailable == false)
                {
                    ci.Height = 0;
                }
                else
                {
                    ci.Height = height;
                }
            }
        }

        /// <summary>
        /// Matches the clicked text against OrderHeaderInfo only among the rows of the current
        /// page. In Extended mode it selects every match; in Single mode, the first one.
        /// </summary>
        private void TextBlock_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            TextBlock tb = ((TextBlock)sender);
            this.DataGridReels.Focus();

            ObservableReels ors = (ObservableReels)this.Resources["AvailableReelsResource"];
            if (ors != null)
            {
                if(this.DataGridReels.SelectionMode == DataGridSelectionMode.Extended)
                {
                    this.DataGridReels.SelectedItems.Clear();
                    foreach (AvailableReel ar in ors)
                    {
                        if (ar.OrderHeaderInfo == tb.Text)
                        {
                            this.DataGridReels.SelectedItems.Add(ar);
                        }
                    }
                }
                else
                {
                    foreach (AvailableReel ar in ors)
                    {
                        if (ar.OrderHeaderInfo == tb.Text)
                        {
                            this.DataGridReels.SelectedItem = ar;
                            break;
                        }
                    }
                }

                // Reports _selectedReelList, which the selection-changed handler rebuilds whenever
                // the selection set above changes.
                if (this._selectedReelList != null)
                {
                    if (this._selectedReelList.Count > 0)
                    {
                        this.OrderInfoClickedEvent?.Invoke(this, new ReelListEventArgs(this._selectedReelList));
                    }
                }
            }
        }

        /// <summary>
        /// The scroll value is the index of the first row shown. The cast drops the fraction, so a
        /// value of 40.7 fetches a page starting at row 40, sized to the rows that fit.
        /// </summary>
        private void ScrollBarVertDataGrid_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (_availableReelProvider != null)
            {
                ObservableReels ors = (ObservableReels)this.Resources["AvailableReelsResource"];

                // Get new Anzeigeinhalt and show it
                ors.Clear();

                foreach (AvailableReel item in _availableReelProvider.FetchRange2((int)this.ScrollBarVertDataGrid.Value, this.CalcRowCountForDataGrid()))
                {
                    ors.Add(item);
                }
            }
        }

        private void UserControlReelSelectView_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // The grid gets whatever height the filter row leaves, never less than 0. This height
            // is what CalcRowCountForDataGrid divides. It does not refresh the page.
            this.DataGridReels.Height = Math.Max(0, this.ActualHeight - this.GridRowFilter.ActualHeight);
        }

        /// <summary>
        /// A valid date string updates the start picker and turns the box white. An invalid one
        /// turns it red and leaves the picker, and so the filter, at the last valid date.
        /// </summary>
        private void TextBoxDateStart_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox tb = (TextBox)sender;
            if (DateTimeFormat.IsAllowedDateString(tb.Text))
            {
                this.DatePickerStart.SelectedDate = DateTimeFormat.GetDateFromString(tb.Text);
                tb.Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.White);
            }
            else
            {
                tb.Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Red);
            }
        }

        /// <summary>
        /// Mouse input only, as in Textbox_PreviewMouseLeftButtonUp. A numeric keyboard edits the
        /// date text, and a valid result is pushed to the start picker.
        /// </summary>
        private void TextBoxDateStart_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (e.StylusDevice != null && e.StylusDevice.TabletDevice.Type == TabletDeviceType.Touch) return;
            if (this.UseTouchpad)
            {
                TextBox tb = (TextBox)sender;
                TouchKeyboard tk = new TouchKeyboard(InputMode.Numeric, tb.Text);
                tk.Show();
                tb.Text = tk.Text;
                if (DateTimeFormat.IsAllowedDateString(tb.Text))
                {
                    this.DatePickerStart.SelectedDate = DateTimeFormat.GetDateFromString(tb.Text);
                }
            }
        }

        /// <summary>
        /// Touch counterpart, with the same numeric keyboard and validation.
        /// </summary>
        private void TextBoxDateStart_PreviewTouchUp(object sender, TouchEventArgs e)
        {
            if (this.UseTouchpad)
            {
                TextBox tb = (TextBox)sender;
                TouchKeyboard tk = new TouchKeyboard(InputMode.Numeric, tb.Text);
                tk.Show();
                tb.Text = tk.Text;
                if (DateTimeFormat.IsAllowedDateString(tb.Text))
                {
                    this.DatePickerStart.SelectedDate = DateTimeFormat.GetDateFromString(tb.Text);
                }
            }
        }

        /// <summary>
        /// Same rules as the start box, applied to the end picker.
        /// </summary>
        private void TextBoxDateEnd_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox tb = (TextBox)sender;
            if (DateTimeFormat.IsAllowedDateString(tb.Text))
            {
                this.DatePickerEnd.SelectedDate = DateTimeFormat.GetDateFromString(tb.Text);
                tb.Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.White);
            }
            else
            {
                tb.Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Red);
            }
        }

        /// <summary>
        /// Mouse-only numeric entry for the end date. A valid result updates the end picker.
        /// </summary>
        private void TextBoxDateEnd_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (e.StylusDevice != null && e.StylusDevice.TabletDevice.Type == TabletDeviceType.Touch) return;
            if (this.UseTouchpad)
            {
                TextBox tb = (TextBox)sender;
                TouchKeyboard tk = new TouchKeyboard(InputMode.Numeric, tb.Text);
                tk.Show();
                tb.Text = tk.Text;
                if (DateTimeFormat.IsAllowedDateString(tb.Text))
                {
                    this.DatePickerEnd.SelectedDate = DateTimeFormat.GetDateFromString(tb.Text);
                }
            }
        }

        /// <summary>
        /// Touch counterpart for the end date.
        /// </summary>
        private void TextBoxDateEnd_PreviewTouchUp(object sender, TouchEventArgs e)
        {
            if (this.UseTouchpad)
            {
                TextBox tb = (TextBox)sender;
                TouchKeyboard tk = new TouchKeyboard(InputMode.Numeric, tb.Text);
                tk.Show();
                tb.Text = tk.Text;
                if (DateTimeFormat.IsAllowedDateString(tb.Text))
                {
                    this.DatePickerEnd.SelectedDate = DateTimeFormat.GetDateFromString(tb.Text);
                }
            }
        }
        #endregion

        #region private Functions


        /// <summary>
        /// Looks up each category's display text in the resources. Values not listed fall back to
        /// the None text. FindResource throws if a key cannot be found.
        /// </summary>
        private string FilterCategoryToString(EFilterCategory index)
        {
            switch (index)
            {
                case EFilterCategory.None:
                    return FindResource("filterCatNone").ToString();
                case EFilterCategory.CustomerOrder:
                    return FindResource("filterCatCustomerOrder").ToString();
                case EFilterCategory.CustomerOrderId:
                    return FindResource("filterCatCustomerOrderId").ToString();
                case EFilterCategory.ProductionOrder:
                    return FindResource("filterCatProductionOrder").ToString();
                case EFilterCategory.ProductionOrderId:
                    return FindResource("filterCatProductionOrderId").ToString();
                case EFilterCategory.ReelNo:
                    return FindResource("filterCatReelNo").ToString();
                case EFilterCategory.Product:
                    return FindResource("filterCatProduct").ToString();
                case EFilterCategory.Customer:
                    return FindResource("filterCatCustomer").ToString();
                case EFilterCategory.CurrentJobSummary:
                    return FindResource("filterCatCurrentJobSummary").ToString();
                default:
                    return FindResource("filterCatNone").ToString();
            }
        }

        private void InitFilterCategory()
        {
            // Adds one item for each value from None up to, but not including, EncoderReelNo. The
            // Tag holds the enum value for DropDownOpened, and the Content holds the text that
            // FilterCategorie matches.
            for (EFilterCategory i = EFilterCategory.None; i < EFilterCategory.EncoderReelNo; i++)
            {
                ComboBoxItem item = new ComboBoxItem();
                item.Tag = i;
                item.Content = FilterCategoryToString(i);
                this.ComboBoxFilterCategory.Items.Add(item);
            }
        }
        private void CollectionViewSource_Filter(object sender, FilterEventArgs e)
        {
        }

        /// <summary>
        /// Gets the available order data from the filter criteria in the configured DB and shows it in the DataGrid
        /// </summary>
        private void ActualizeDataGrid()
        {
            ObservableReels ors = null;

            if (this._availableReelProvider != null)
            {
                this.ScrollBarVertDataGrid.Minimum = 0;
                // The scroll range counts rows, from 0 to the provider's total.
                this.ScrollBarVertDataGrid.Maximum = this._availableReelProvider.FetchCount();
                if (this.ScrollBarVertDataGrid.Maximum == 0)
                {
                    this.ScrollBarVertDataGrid.ViewportSize = 100;
                }
                else
                {
                    // With Minimum at 0 this works out to 100 whatever the count: for a count of
                    // 250, (100 / 250) * 250 = 100.
                    this.ScrollBarVertDataGrid.ViewportSize = (100.0 / (this.ScrollBarVertDataGrid.Maximum - this.ScrollBarVertDataGrid.Minimum)) * this.ScrollBarVertDataGrid.Maximum;
                }

                // A position beyond the new count starts again at the top. A value of 300 against
                // a new count of 120 becomes 0.
                if (this.ScrollBarVertDataGrid.Value > this.ScrollBarVertDataGrid.Maximum)
                {
                    this.ScrollBarVertDataGrid.Value = 0;
                }

                ors = (ObservableReels)this.Resources["AvailableReelsResource"];

                // Replaces the page contents with the rows that fit, starting at the current
                // scroll position.
                ors.Clear();
                foreach (AvailableReel item in this._availableReelProvider.FetchRange2((int)this.ScrollBarVertDataGrid.Value, this.CalcRowCountForDataGrid()))
                {
                    ors.Add(item);
                }
            }

            if ((this._gridColumnsVisible != null))
            {
                // Column visibility is applied only when the map has exactly one entry per column.
                // Entries are matched to columns by their position in the map's Values, not by
                // key.
                if (_gridColumnsVisible.Count == this.DataGridReels.Columns.Count)
                {
                    for (int i = 0; i < _gridColumnsVisible.Values.ToArray().Length; i++)
                    {
                        this.DataGridReels.Columns[i].Visibility = Visibility.Hidden;
                    }
                    for (int i = 0; i < _gridColumnsVisible.Values.ToArray().Length; i++)
                    {
                        if (_gridColumnsVisible.Values.ToArray()[i] == false)
                        {
                            this.DataGridReels.Columns[i].Visibility = Visibility.Hidden;
                        }
                        else
                        {
                            this.DataGridReels.Columns[i].Visibility = Visibility.Visible;
                        }
                    }
                }
            }

            // Ist ein ReelDatensatz ausgewählt, dann diesen in der Anzeige selektieren
            if (this._selectedReelList != null)
            {
                // A reel is selected again only when both OrderId and UniqueReelId match a row of
                // the current page, so selected reels outside the page stay unselected.
                if (this._selectedReelList.Count > 0)
                {
                    if (ors != null)
                    {
                        if (this.DataGridReels.SelectionMode == DataGridSelectionMode.Extended)
                        {
                            this.DataGridReels.SelectedItems.Clear();
                        }
                        // Iterates a copy, because selecting rows below can run
                        // DataGridReels_SelectionChanged, which clears and refills
                        // _selectedReelList.
                        foreach (AvailableReel _selectedReel in this._selectedReelList.ToArray<AvailableReel>())
                        {
                            // Zu überprüfen ist, ob das Item (UniqueReelId) im DataGrid vorhanden ist. Dazu müssen die Are`s im DataGrid überprüft werden.
                            foreach (AvailableReel availableReel in this.DataGridReels.Items)
                            {
                                if (_selectedReel.OrderId == availableReel.OrderId)
                                {
                                    if (_selectedReel.UniqueReelId == availableReel.UniqueReelId)
                                    {
                                        // Ist das Item vorhanden, dann selektiere es im DataGrid
                                        this.DataGridReels.UpdateLayout();
                                        this.DataGridReels.ScrollIntoView(availableReel);
                                        // In Extended mode every match is added after the clear
                                        // above. In Single mode each match replaces the previous
                                        // one, so the last match stays selected.
                                        if (this.DataGridReels.SelectionMode == DataGridSelectionMode.Extended)
                                        {
                                            this.DataGridReels.SelectedItems.Add(availableReel);
                                        }
                                        else
                                        {
                                            this.DataGridReels.SelectedItem = availableReel;
                                        }
                                        this.DataGridReels.ScrollIntoView(availableReel);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Calculate the count of rows in the DataGrid for the fetch limits
        /// </summary>
        /// <returns>count of rows in the DataGrid</returns>
        private int CalcRowCountForDataGrid()
        {
            // Returns the number of whole rows that fit: 400 / 30 = 13.33 gives 13. It returns 0
            // while RowHeight is unset (NaN fails the test) or before the grid has a height, and a
            // page is then fetched with a count of 0.
            if (this.DataGridReels.RowHeight > 0)
            {
                if (this.DataGridReels.ActualHeight > 0)
                {
                    return (int)(this.DataGridReels.ActualHeight / this.DataGridReels.RowHeight);
                }
            }
            return 0;
        }

        #endregion

        #region public functions

        /// <summary>
        /// Actualize the VisibleContent in the DataGrid. Is for the external purpose
        /// </summary>
        public void Actualize()
        {
            // Refreshes from the current provider without replacing it. This applies a changed
            // GridColumnsVisible, SelectedReelList or size.
            this.ActualizeDataGrid();
        }
        #endregion
    }
}
