/*
 * Shows a list of available reels as a filterable tree of root path, order, production unit and
 * reel, and reports the user's selection through two events. Setting ReelList, or changing the
 * filter category, text or dates, rebuilds the tree through ActualizeTreeView. That method groups
 * the reels that pass the filter with ReadReelOrderHirarchie and creates only the root items.
 * Every item below a root is created lazily in tmpItem_Expanded when its parent is first expanded,
 * with a null placeholder child marking items not yet filled. Selecting an item raises
 * ReelSelectedEvent for a reel or OrderSelectedEvent for a higher level, carrying reels found
 * under it. Text boxes can also be filled through a touch keyboard when UseTouchpad is set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SyraTro.Data;
using SyraTro.HMI.Utilities.EventArguments;

namespace SyraTro.HMI.Utilities
{
    /// <summary>
    /// Interaction logic for ReelTreeViewCtrl.xaml
    /// </summary>
    public partial class ReelTreeViewCtrl : UserControl
    {
        #region EventHandler
        /// <summary>
        /// Raised with the selected reel when a reel leaf is selected, and with null after every
        /// tree rebuild so listeners drop their previous reel.
        /// </summary>
        public event EventHandler<ReelEventArgs> ReelSelectedEvent;
        /// <summary>
        /// Raised when a root, order or production unit item is selected. The list is null for a
        /// root; otherwise it holds the first reel of each production unit at or below the item and
        /// may be empty.
        /// </summary>
        public event EventHandler<ReelListEventArgs> OrderSelectedEvent;
        #endregion

        #region Fields
        /// <summary>
        /// Backing value for IsFilterEnabled; the setter also resizes the filter row.
        /// </summary>
        private bool _isFilterEnabled;
        /// <summary>
        /// Unfiltered source reels, assigned only through ReelList; ActualizeTreeView builds
        /// nothing while this is null.
        /// </summary>
        private List<AvailableReel> _reelList;
        /// <summary>
        /// Grouping of the reels that pass the current filter, keyed by root path; rebuilt on every
        /// ActualizeTreeView and used as the Tag of the root items.
        /// </summary>
        private Dictionary<string, RootPath> _rootOrderReelList;

        /// <summary>
        /// Styles looked up once in the constructor. The plain ones mark items that are not in use,
        /// the InUse ones mark items flagged IsInUse or reels that are not loadable, and the
        /// deleted style takes precedence for reels.
        /// </summary>
        private Style _styleFolderItem;
        private Style _styleOrderItem;
        private Style _styleProdUnitItem;
        private Style _styleReelItem;

        private Style _styleOrderInUseItem;
        private Style _styleProdUnitInUseItem;
        private Style _styleReelInUseItem;
        private Style _styleReelDeletedItem;

        private List<TreeViewItem> _selectedTreeViewItemList;
        /// <summary>
        /// Key path of the last selection from root path downwards, one entry per level of the
        /// selected item; cleared on every selection change.
        /// </summary>
        private List<string> _prevSelectedItemPath;
        #endregion

        #region Constructor
        public ReelTreeViewCtrl()
        {
            InitializeComponent();

            // Fills the category combo box first, because EFilterCategorie maps SelectedIndex
            // straight onto the enum and relies on the items being added in enum order.
            InitFilterCategory();
            IsFilterEnabled = true;
            // Both dates start at now. Any change handler fired by these setters runs before the
            // styles below are loaded; this is harmless only because ReelList is still null, so
            // ActualizeTreeView creates no items.
            FilterStartDate = DateTime.Now;
            FilterEndDate = DateTime.Now;

            // FindResource throws when a key cannot be resolved, so every style key below must
            // exist in the control's resources.
            _styleFolderItem = (Style)this.FindResource("StyleFolderItem_Trans");
            _styleOrderItem = (Style)this.FindResource("StyleOrderItem_Trans");
            _styleProdUnitItem = (Style)this.FindResource("StyleProdUnitItem_Trans");
            _styleReelItem = (Style)this.FindResource("StyleReelItem_Trans");

            _styleOrderInUseItem = (Style)this.FindResource("StyleOrderProdItem_Trans");
            _styleProdUnitInUseItem = (Style)this.FindResource("StyleProdUnitProdItem_Trans");
            _styleReelInUseItem = (Style)this.FindResource("StyleReelProdItem_Trans");
            _styleReelDeletedItem = (Style)this.FindResource("StyleReelDeletedItem_Trans");

            _selectedTreeViewItemList = new List<TreeViewItem>();
            _prevSelectedItemPath = new List<string>();
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets or sets a value indicating whether to use the touchpad.
        /// </summary>
        /// <value>
        /// <c>true</c> if the touchpad should be used, otherwise <c>false</c>.
        /// </value>
        public bool UseTouchpad
        { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the ReelTreeView filter is activated.
        /// </summary>
        /// <value>
        /// <c>true</c> if the  ReelTreeView filter is activated, otherwise <c>false</c>.
        /// </value>
        public bool IsFilterEnabled
        {
            get { return _isFilterEnabled; }
            set
            {
                _isFilterEnabled = value;
                // A row height of 65 shows the filter controls and 0 collapses the row; the
                // current filter values stay in effect either way.
                if (value)
                {
                    GridRowFilter.Height = new GridLength(65);
                }
                else
                {
                    GridRowFilter.Height = new GridLength(0);
                }
            }
        }
        /// <summary>
        /// Reads and selects the category by its displayed, localized text. The getter needs a
        /// selected item. The setter selects the last item whose text equals the value and leaves
        /// the selection unchanged when none does.
        /// </summary>
        public string FilterCategorie
        {
            get { return ((ComboBoxItem)ComboBoxFilterCategory.SelectedItem).Content.ToString(); }
            set
            {
                for (int i = 0; i < ComboBoxFilterCategory.Items.Count; i++)
                {
                    ComboBoxItem item = (ComboBoxItem)ComboBoxFilterCategory.Items[i];
                    if (item != null)
                    {
                        if (item.Content != null)
                        {
                            if (item.Content.ToString() == value)
                            {
                                ComboBoxFilterCategory.SelectedIndex = i;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Casts the selected index to the enum, so this is only meaningful while items sit at the
        /// index of their enum value. The setter ignores values at or past the item count, and
        /// ReadReelOrderHirarchie checks for index -1 itself before reading this.
        /// </summary>
        public EFilterCategoryTreeView EFilterCategorie
        {
            get { return (EFilterCategoryTreeView)ComboBoxFilterCategory.SelectedIndex; }
            set
            {
                if (ComboBoxFilterCategory.Items.Count > (int)value)
                {
                    ComboBoxFilterCategory.SelectedIndex = (int)value;
                }
            }
        }

        public DateTime FilterStartDate
        {
            // Both date getters read SelectedDate.Value and so need a picked date;
            // ReadReelOrderHirarchie checks HasValue before calling them.
            get { return DatePickerStart.SelectedDate.Value; }
            set { DatePickerStart.SelectedDate = value; }
        }
        public DateTime FilterEndDate
        {
            get
            {
                // Moves the end to 23:59:59 of the picked day so reels ending during that day
                // still pass the Endtime test. For a day picked at midnight, 08:15 that day is
                // inside the range and 00:00 of the next day is not.
                DateTime tmpDateTime = DatePickerEnd.SelectedDate.Value;
                tmpDateTime = tmpDateTime.AddHours(23);
                tmpDateTime = tmpDateTime.AddMinutes(59);
                tmpDateTime = tmpDateTime.AddSeconds(59);
                return tmpDateTime;
            }
            set { DatePickerEnd.SelectedDate = value; }
        }
        public string FilterText
        {
            get { return TextBoxFilterText.Text; }
            set { TextBoxFilterText.Text = value; }
        }

        public List<AvailableReel> ReelList
        {
            get { return _reelList; }
            set
            {
                // Assigning rebuilds the tree right away. Assigning null leaves the current items
                // in place, because ActualizeTreeView then skips the clear.
                _reelList = value;
                ActualizeTreeView();
            }
        }

        #endregion

        #region Eventhandler
        private void ComboBoxFilterCategory_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Index 1 is the date mode, which shows the date pickers together with the text box.
            // Any other index hides the pickers and clears the text, which can itself fire
            // TextBoxFilterText_TextChanged and a rebuild before the explicit one at the end.
            if (((ComboBoxItem)ComboBoxFilterCategory.SelectedItem).Content != null
                && ComboBoxFilterCategory.SelectedIndex == 1)
            {
                // Insert DatePicker
                LabelStartDate.Visibility = System.Windows.Visibility.Visible;
                LabelEndDate.Visibility = System.Windows.Visibility.Visible;
                DatePickerStart.Visibility = System.Windows.Visibility.Visible;
                DatePickerEnd.Visibility = System.Windows.Visibility.Visible;
                LabelFilterText.Visibility = System.Windows.Visibility.Visible;
                TextBoxFilterText.Visibility = System.Windows.Visibility.Visible;
                DatePickerStart.Focus();
            }
            else
            {
                // Insert TextBox
                LabelStartDate.Visibility = System.Windows.Visibility.Collapsed;
                LabelEndDate.Visibility = System.Windows.Visibility.Collapsed;
                DatePickerStart.Visibility = System.Windows.Visibility.Collapsed;
                DatePickerEnd.Visibility = System.Windows.Visibility.Collapsed;
                LabelFilterText.Visibility = System.Windows.Visibility.Visible;
                TextBoxFilterText.Visibility = System.Windows.Visibility.Visible;
                TextBoxFilterText.Text = "";
                TextBoxFilterText.Focus();
            }

            // Needed so the new category takes effect when the text was already empty and no
            // TextChanged fired.
            ActualizeTreeView();
        }

        private void TextBoxFilterText_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Every keystroke rebuilds the whole tree from _reelList. The expanded state is
            // discarded, except that the first root is expanded again.
            ActualizeTreeView();
        }

        private void DatePicker_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            ActualizeTreeView();
        }

        /// <summary>
        /// Textbox event to open touch keyboard.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="MouseButtonEventArgs"/> instance containing the event data.</param>
        private void Textbox_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // A mouse-up promoted from a touch is ignored, so one touch does not open the keyboard
            // twice when both handlers are attached; real mouse clicks go on.
            if (e.StylusDevice != null && e.StylusDevice.TabletDevice.Type == TabletDeviceType.Touch) return;
            if (UseTouchpad)
            {
                TextBox textbox = (TextBox)sender;
                // The handler is shared by text boxes through sender. The keyboard's text replaces
                // the box content after Show returns, and for the filter box this rebuilds the
                // tree via TextChanged.
                TouchKeyboard keyboard = new TouchKeyboard(InputMode.Keyboard, "");
                keyboard.Show();
                textbox.Text = keyboard.Text;
            }
        }

        /// <summary>
        /// Textbox event to open touch keyboard.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="TouchEventArgs"/> instance containing the event data.</param>
        private void Textbox_PreviewTouchUp(object sender, TouchEventArgs e)
        {
            // Touch counterpart of the mouse handler above, opening the same keyboard and copying
            // its text the same way.
            if (UseTouchpad)
            {
                TextBox textbox = (TextBox)sender;
                TouchKeyboard keyboard = new TouchKeyboard(InputMode.Keyboard, "");
                keyboard.Show();
                textbox.Text = keyboard.Text;
            }
        }

        /// <summary>
        /// Dispatches on the runtime type name of the selected item's Tag, which ActualizeTreeView
        /// and tmpItem_Expanded set to a RootPath, Order, ProductionUnit or AvailableReel. Nothing
        /// is raised when no item is selected.
        /// </summary>
        private void TreeViewReels_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<Object> e)
        {
            TreeView tv = (TreeView)sender;
            if (tv != null)
            {
                if (tv.SelectedItem != null)
                {
                    TreeViewItem tvi = (TreeViewItem)tv.SelectedItem;
                    List<AvailableReel> selectedAvailableReelList = new List<AvailableReel>();
                    // Cleared before the switch, so a root selection, or a level under which no
                    // reel is found, leaves the path empty.
                    _prevSelectedItemPath.Clear();
                    switch (tvi.Tag.GetType().Name)
                    {
                        case "RootPath":
                            if (OrderSelectedEvent != null)
                            {
                                OrderSelectedEvent(this,
                                                   new ReelListEventArgs(null));
                            }
                            break;
                        case "Order":
                            Order order = (Order)tvi.Tag;
                            // Takes the first reel of each production unit in dictionary
                            // enumeration order, and units without reels add nothing. Example:
                            // units holding 3 and 0 reels give a one-item list.
                            foreach (ProductionUnit tmpPU in order.ProdUnitList.Values)
                            {
                                if (tmpPU.ReelList.Count > 0)
                                {
                                    selectedAvailableReelList.Add(tmpPU.ReelList.Values.ElementAt(0));
                                }
                            }
                            if (selectedAvailableReelList.Count > 0)
                            {
                                // An order's path is root path and order number, both read from
                                // the first collected reel.
                                _prevSelectedItemPath.Add(selectedAvailableReelList[0].RootPath);
                                _prevSelectedItemPath.Add(selectedAvailableReelList[0].Ordernumber);
                            }

                            if (OrderSelectedEvent != null)
                            {
                                OrderSelectedEvent(this, new ReelListEventArgs(selectedAvailableReelList));
                            }
                            break;
                        case "ProductionUnit":
                            ProductionUnit pU = (ProductionUnit)tvi.Tag;
                            if (pU.ReelList.Count > 0)
                            {
                                // A production unit contributes only its first reel, and its path
                                // adds the order id as a third level.
                                selectedAvailableReelList.Add(pU.ReelList.Values.ElementAt(0));
                            }
                            if (selectedAvailableReelList.Count > 0)
                            {
                                _prevSelectedItemPath.Add(selectedAvailableReelList[0].RootPath);
                                _prevSelectedItemPath.Add(selectedAvailableReelList[0].Ordernumber);
                                _prevSelectedItemPath.Add(selectedAvailableReelList[0].OrderId);
                            }

                            if (OrderSelectedEvent != null)
                            {
                                OrderSelectedEvent(this, new ReelListEventArgs(selectedAvailableReelList));
                            }
                            break;
                        case "AvailableReel":
                            AvailableReel aR = (AvailableReel)tvi.Tag;
                            if (aR != null)
                            {
                                // All four levels are recorded, matching the grouping keys of
                                // ReadReelOrderHirarchie. A reel grouped under UniqueReelId still
                                // records CustomerReelId here, which is null for such reels.
                                _prevSelectedItemPath.Add(aR.RootPath);
                                _prevSelectedItemPath.Add(aR.Ordernumber);
                                _prevSelectedItemPath.Add(aR.OrderId);
                                _prevSelectedItemPath.Add(aR.CustomerReelId);
                            }
                            if (ReelSelectedEvent != null)
                            {
                                ReelSelectedEvent(this,
                                                  new ReelEventArgs(aR));
                            }
                            break;
                        default:
                            break;
                    }
                }
            }

            foreach (TreeViewItem tvi in tv.Items)
            {
                bool tmpA = tvi.IsSelected;
            }
        }
        #endregion

        #region Method
        #region FilterCategory
        /// <summary>
        /// Returns the localized caption for a category from the control's resources; any value
        /// without its own case gets the reel id caption.
        /// </summary>
        private string FilterCategoryToString(EFilterCategoryTreeView index)
        {
            switch (index)
            {
                case EFilterCategoryTreeView.All:
                    return FindResource("FilterCategoryTreeViewAll").ToString();
                case EFilterCategoryTreeView.ProductionDate:
                    return FindResource("FilterCategoryTreeViewProductionDate").ToString();
                case EFilterCategoryTreeView.ReelId:
                    return FindResource("FilterCategoryTreeViewReelId").ToString();
                case EFilterCategoryTreeView.CustomerOrderNumber:
                    return FindResource("FilterCategoryTreeViewCustomer").ToString();
                case EFilterCategoryTreeView.InternalOrderNumber:
                    return FindResource("FilterCategoryTreeViewInternalOrderNumber").ToString();
                case EFilterCategoryTreeView.ProductionUnitId:
                    return FindResource("FilterCategoryTreeViewProdUnitId").ToString();
                default:
                    return FindResource("FilterCategoryTreeViewReelId").ToString();
            }
        }

        /// <summary>
        /// Adds one item per enum value from All up to ReelId in enum order, with captions from
        /// FilterCategoryToString. The item index equals the enum value only while All is 0 and the
        /// values are consecutive. No item is selected here.
        /// </summary>
        private void InitFilterCategory()
        {
            // Create the ComboBoxItem
            for (EFilterCategoryTreeView index = EFilterCategoryTreeView.All; index <= EFilterCategoryTreeView.ReelId; index++)
            {
                ComboBoxItem item = new ComboBoxItem();
                item.Content = FilterCategoryToString(index);
                ComboBoxFilterCategory.Items.Add(item);
            }
        }
        #endregion

        #region TreeViewActions
        /// <summary>
        /// Clears the tree and adds one item per root path with a null placeholder child, so each
        /// root shows an expander and is filled only on its first expand by tmpItem_Expanded. The
        /// header is the root path followed by its order count; a root with two orders reads as the
        /// key followed by (2).
        /// </summary>
        private void ActualizeTreeView()
        {
            if (_reelList != null)
            {
                TreeViewReels.Items.Clear();
                _rootOrderReelList = ReadReelOrderHirarchie();
                if (_rootOrderReelList != null)
                {
                    foreach (string key in _rootOrderReelList.Keys)
                    {
                        // ROOT Path
                        TreeViewItem tmpItem = new TreeViewItem();
                        tmpItem.Expanded += new RoutedEventHandler(tmpItem_Expanded);
                        tmpItem.Style = _styleFolderItem;
                        tmpItem.Header = string.Format("{0} ({1})",
                                                   key,
                                                   _rootOrderReelList[key].OrderList.Count);
                        tmpItem.Tag = _rootOrderReelList[key];
                        tmpItem.Items.Add(null);
                        TreeViewReels.Items.Add(tmpItem);
                    }
                }

                //do not select anything by default
                if (ReelSelectedEvent != null)
                {
                    ReelSelectedEvent(this,
                                      new ReelEventArgs(null));
                }
            }

            // Runs even when _reelList is null, expanding whatever first root is already present.
            ExpandSelectedItem();
        }

        /// <summary>
        /// Groups the reels that pass the filter by root path, order number, order id (the
        /// production unit) and customer reel id: the levels the tree shows and that a selection
        /// path remembers. Production date filters on the reel's end time between the two dates;
        /// every other category keeps the reels whose field contains the filter text (case is
        /// ignored, an empty text keeps all), All looking in each of these fields.
        /// </summary>
        private Dictionary<string, RootPath> ReadReelOrderHirarchie()
        {
            Dictionary<string, RootPath> rootOrderReelList = new Dictionary<string, RootPath>();
            // With no combo box item selected the filter falls back to All instead of casting -1.
            EFilterCategoryTreeView category = ComboBoxFilterCategory.SelectedIndex < 0 ? EFilterCategoryTreeView.All : EFilterCategorie;
            // Upper-cased with the invariant culture, as the fields are below, so matching ignores
            // case. Example: the text " ab " becomes "AB" and matches an order number "xAbY".
            string text = (FilterText ?? "").Trim().ToUpperInvariant();

            foreach (AvailableReel reel in _reelList)
            {
                if (reel == null)
                    continue;
                string[] fields;
                switch (category)
                {
                    case EFilterCategoryTreeView.ProductionDate:
                        // A missing start or end date leaves that side of the range open. Reels
                        // outside the range are skipped, and the filter text is not applied for
                        // this category because fields stays null.
                        if (DatePickerStart.SelectedDate.HasValue && reel.Endtime < FilterStartDate)
                            continue;
                        if (DatePickerEnd.SelectedDate.HasValue && reel.Endtime > FilterEndDate)
                            continue;
                        fields = null;
                        break;
                    case EFilterCategoryTreeView.CustomerOrderNumber: fields = new[] { reel.Customer }; break;
                    case EFilterCategoryTreeView.InternalOrderNumber: fields = new[] { reel.Ordernumber }; break;
                    case EFilterCategoryTreeView.ProductionUnitId: fields = new[] { reel.OrderId }; break;
                    case EFilterCategoryTreeView.ReelId: fields = new[] { reel.CustomerReelId }; break;
                    default: fields = new[] { reel.RootPath, reel.Ordernumber, reel.OrderId, reel.CustomerReelId, reel.Customer }; break;
                }
                // A reel passes when any non-null listed field contains the text; an empty text
                // keeps every reel.
                if (fields != null && text.Length > 0 && !fields.Any(f => f != null && f.ToUpperInvariant().Contains(text)))
                    continue;

                // Null keys are grouped under the empty string rather than dropped.
                string rootKey = reel.RootPath ?? "";
                string orderKey = reel.Ordernumber ?? "";
                string prodUnitKey = reel.OrderId ?? "";
                // A reel without a customer reel id is keyed by its unique id, or by the empty
                // string when both are null.
                string reelKey = reel.CustomerReelId ?? reel.UniqueReelId ?? "";
                if (!rootOrderReelList.ContainsKey(rootKey))
                    rootOrderReelList.Add(rootKey, new RootPath());
                RootPath rootPath = rootOrderReelList[rootKey];
                if (!rootPath.OrderList.ContainsKey(orderKey))
                    rootPath.OrderList.Add(orderKey, new Order());
                Order order = rootPath.OrderList[orderKey];
                if (!order.ProdUnitList.ContainsKey(prodUnitKey))
                    order.ProdUnitList.Add(prodUnitKey, new ProductionUnit());
                // The indexer overwrites, so of two passing reels with the same four keys only the
                // later one is kept, and header counts include it once.
                order.ProdUnitList[prodUnitKey].ReelList[reelKey] = reel;
            }
            return rootOrderReelList;
        }

        /// <summary>
        /// Expands only the first root item. This raises Expanded and so fills that root's orders
        /// through tmpItem_Expanded.
        /// </summary>
        private void ExpandSelectedItem()
        {
            if (TreeViewReels != null)
            {
                if (TreeViewReels.Items.Count > 0)
                {
                    TreeViewItem tmpTreeViewItem = (TreeViewItem)TreeViewReels.Items[0];
                    tmpTreeViewItem.IsExpanded = true;
                }
            }

        }
        #endregion

        #region EventHandler
        /// <summary>
        /// Fills an item on its first expand. Expanded bubbles through the parents, each of which
        /// has this handler, so the item to fill is taken from OriginalSource. The check for a
        /// single null child turns every later call, whether a repeated expand or a bubbled copy,
        /// into a no-op.
        /// </summary>
        void tmpItem_Expanded(object sender, RoutedEventArgs e)
        {
            TreeViewItem tmpItem = (TreeViewItem)e.OriginalSource;
            if (tmpItem != null)
            {
                try
                {
                    if (tmpItem.Items.Count == 1)
                    {
                        if (tmpItem.Items[0] == null)
                        {
                            // The placeholder is removed before filling. If filling throws, the
                            // empty catch swallows the exception, and the item keeps whatever
                            // children were already added and is not filled again.
                            tmpItem.Items.Clear();
                            switch (tmpItem.Tag.GetType().Name)
                            {
                                case "RootPath":
                                    RootPath rootPath = (RootPath)tmpItem.Tag;
                                    if (rootPath.OrderList != null)
                                    {
                                        foreach (string key in rootPath.OrderList.Keys)
                                        {
                                            TreeViewItem tmpItem2 = new TreeViewItem();
                                            tmpItem2.Expanded += new RoutedEventHandler(tmpItem_Expanded);

                                            if (rootPath.OrderList[key].IsInUse)
                                            {
                                                tmpItem2.Style = _styleOrderInUseItem;
                                            }
                                            else
                                            {
                                                tmpItem2.Style = _styleOrderItem;
                                            }

                                            // Order headers show the key and the total reel count
                                            // from GetReelCount, and each order gets a placeholder
                                            // for its own lazy fill.
                                            tmpItem2.Header = string.Format("{0} ({1})",
                                                                            key,
                                                                            rootPath.OrderList[key].GetReelCount());

                                            tmpItem2.Tag = rootPath.OrderList[key];
                                            tmpItem2.Items.Add(null);
                                            tmpItem.Items.Add(tmpItem2);
                                        }
                                    }
                                    break;
                                case "Order":
                                    Order order = (Order)tmpItem.Tag;
                                    if (order.ProdUnitList != null)
                                    {
                                        // An order with a single production unit skips that level
                                        // and lists its reels directly as leaves. With two or more
                                        // units, each one becomes an expandable child whose header
                                        // shows its reel count.
                                        if (order.ProdUnitList.Count == 1)
                                        {
                                            foreach (string prodUnit in order.ProdUnitList.Keys)
                                            {
                                                foreach (string reelId in order.ProdUnitList[prodUnit].ReelList.Keys)
                                                {
                                                    TreeViewItem tmpItem2 = new TreeViewItem();
                                                    tmpItem2.Expanded += new RoutedEventHandler(tmpItem_Expanded);

                                                    // IsDeleted takes precedence; otherwise loadable
                                                    // reels get the normal style and all others the
                                                    // in-use style.
                                                    if (order.ProdUnitList[prodUnit].ReelList[reelId].IsDeleted)
                                                    {
                                                        tmpItem2.Style = _styleReelDeletedItem;
                                                    }
                                                    else if (order.ProdUnitList[prodUnit].ReelList[reelId].IsLoadable)
                                                    {
                                                        tmpItem2.Style = _styleReelItem;
                                                    }
                                                    else
                                                    {
                                                        tmpItem2.Style = _styleReelInUseItem;
                                                    }
                                                    tmpItem2.Header = reelId;

                                                    tmpItem2.Tag = order.ProdUnitList[prodUnit].ReelList[reelId];
                                                    tmpItem.Items.Add(tmpItem2);
                                                }
                                            }
                                            break;
                                        }
                                        else
                                        {
                                            foreach (string prodUnit in order.ProdUnitList.Keys)
                                            {
                                                TreeViewItem tmpItem2 = new TreeViewItem();
                                                tmpItem2.Expanded += new RoutedEventHandler(tmpItem_Expanded);

                                                if (order.ProdUnitList[prodUnit].IsInUse)
                                                {
                                                    tmpItem2.Style = _styleProdUnitInUseItem;
                                                }
                                                else
                                                {
                                                    tmpItem2.Style = _styleProdUnitItem;
                                                }

                                                tmpItem2.Header = string.Format("{0} ({1})",
                                                                                prodUnit,
                                                                                order.ProdUnitList[prodUnit].ReelList.Count);

                                                tmpItem2.Tag = order.ProdUnitList[prodUnit];
                                                // The placeholder makes the production unit
                                                // expandable and marks it for the ProductionUnit
                                                // case on its first expand.
                                                tmpItem2.Items.Add(null);
                                                tmpItem.Items.Add(tmpItem2);
                                            }
                                        }
                                    }
                                    break;
                                case "ProductionUnit":
                                    ProductionUnit tmpProdUnit = (ProductionUnit)tmpItem.Tag;
                                    if (tmpProdUnit.ReelList != null)
                                    {
                                        // Reels are leaves: they get no placeholder, so they show
                                        // no expander, and the Expanded handler attached to them
                                        // has nothing to fill.
                                        foreach (string reelId in tmpProdUnit.ReelList.Keys)
                                        {
                                            TreeViewItem tmpItem2 = new TreeViewItem();
                                            tmpItem2.Expanded += new RoutedEventHandler(tmpItem_Expanded);

                                            if (tmpProdUnit.ReelList[reelId].IsDeleted)
                                            {
                                                tmpItem2.Style = _styleReelDeletedItem;
                                            }
                                            else if (tmpProdUnit.ReelList[reelId].IsLoadable)
                                            {
                                                tmpItem2.Style = _styleReelItem;
                                            }
                                            else
                                            {
                                                tmpItem2.Style = _styleReelInUseItem;
                                            }
                                            tmpItem2.Header = reelId;

                                            tmpItem2.Tag = tmpProdUnit.ReelList[reelId];
                                            tmpItem2.Items.Clear();
                                            tmpItem.Items.Add(tmpItem2);
                                        }
                                    }
                                    break;
                                default:
                                    break;
                            }
                        }
                    }
                }
                catch
                {
                }
            }
        }
        #endregion
        #endregion
    }
}
