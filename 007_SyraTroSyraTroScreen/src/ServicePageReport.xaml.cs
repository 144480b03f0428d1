/*
 * Lets an operator edit the report configuration held by the application's data server and write
 * it back. When the window loads, Init fills the controls from that configuration and builds a
 * working list of auto-generation rules; meanwhile _initCompleted stops those fills from setting
 * SettingsChanged. After loading, handlers set SettingsChanged, and the handlers of the generated
 * rule controls write edits straight into the rule object held in the control's Tag. SaveSettings
 * compares each control with the stored value, writes and logs every difference, then refills the
 * configuration's rule list from the working list. Settings that belong to one print format are
 * read and written under the id shown in ComboBoxPrintFormat.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

using SyraTro.Data.Query;

using SyraTro.HMI.DefectDetailView;
using SyraTro.HMI.DefectSkipView;
using SyraTro.HMI.RollMap;
using SyraTro.HMI.Utilities;
using InputMode = SyraTro.HMI.Utilities.InputMode;

using SyraTro.Logging;

using SyraTro.Misc;

using SyraTro.Reel;
using static SyraTro.Reel.ReelData;

using SyraTro.Placement;

namespace SyraTro.SyraTroScreen
{
    /// <summary>
    /// Interaction logic for ServicePageReport.xaml
    /// </summary>
    public partial class ServicePageReport : Window
    {
        /// <summary>
        /// Gate for change tracking. It is false while Init or InitPrintFormat fill controls, so
        /// the events those assignments raise are not counted as user edits. Handlers check it
        /// before setting SettingsChanged.
        /// </summary>
        private bool _initCompleted = false;

        /// <summary>
        /// Working rule list that the generated rule grid edits through Tag references. Init
        /// replaces it with objects built from the stored rules, and the add and remove buttons
        /// change it. SaveSettings refills the configuration's list with objects built from these
        /// rules.
        /// </summary>
        List<ReportAutoGenerateConfiguration> _autoGenerateList = new List<ReportAutoGenerateConfiguration>();

        /// <summary>
        /// Controls are not filled here but in RootGrid_Loaded, so the page is filled from the
        /// configuration each time the root grid loads.
        /// </summary>
        public ServicePageReport()
        {
            InitializeComponent();


        }

        /// <summary>
        /// True once something was edited since the last load or successful save. RootGrid_Loaded
        /// and the end of a successful SaveSettings clear it; handlers set it only while
        /// _initCompleted is true.
        /// </summary>
        public bool SettingsChanged { get; set; }

        /// <summary>
        /// Runs on every Loaded event of the root grid, which WPF can raise again when the element
        /// re-enters the visual tree. Each run refills every control from the configuration and
        /// rebuilds the working rule list, dropping rule edits that were not saved.
        /// </summary>
        private void RootGrid_Loaded(object sender, RoutedEventArgs e)
        {
            // Cleared before Init so that the selection, text and check changes Init causes are
            // not taken as edits.
            _initCompleted = false;

            SettingsChanged = false;

            Init();

            // Set after Init returns, also when Init logged an exception, so input from then on is
            // tracked.
            _initCompleted = true;
        }

        /// <summary>
        /// Shared handler for text boxes whose values SaveSettings reads directly; it only records
        /// that something changed.
        /// </summary>
        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (_initCompleted)
            {
                SettingsChanged = true;
            }
        }

        /// <summary>
        /// Attached by InitAutoGenerate to each rule's origin station box. It copies the text into
        /// the rule held in Tag. A rebuild assigns Text after attaching this handler, so it also
        /// runs then and writes back the value the rule already had.
        /// </summary>
        private void TextBoxOriginStation_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (_initCompleted)
            {
                SettingsChanged = true;
            }

            TextBox textbox = (TextBox)sender;

            if (textbox != null)
            {
                if (textbox.Tag != null)
                {
                    // GetType is compared exactly, so only a Tag of type
                    // ReportAutoGenerateConfiguration itself is written, not a subclass.
                    if (textbox.Tag.GetType() == typeof(ReportAutoGenerateConfiguration))
                    {
                        ReportAutoGenerateConfiguration value = (ReportAutoGenerateConfiguration)textbox.Tag;

                        value.OriginStationId = textbox.Text;
                    }
                }
            }
        }

        /// <summary>
        /// Same pattern as the origin station handler, for the rule's copy path box. The text is
        /// stored as typed, with no check of the path.
        /// </summary>
        private void TextBoxFileCopyPath_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (_initCompleted)
            {
                SettingsChanged = true;
            }

            TextBox textbox = (TextBox)sender;

            if (textbox != null)
            {
                if (textbox.Tag != null)
                {
                    if (textbox.Tag.GetType() == typeof(ReportAutoGenerateConfiguration))
                    {
                        ReportAutoGenerateConfiguration value = (ReportAutoGenerateConfiguration)textbox.Tag;

                        value.FileCopyPath = textbox.Text;
                    }
                }
            }
        }

        /// <summary>
        /// For a mouse click, opens the on-screen keyboard when the application configuration
        /// enables the touchpad, then puts the keyboard's text back into the box.
        /// </summary>
        private void Textbox_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // WPF promotes touch input to mouse events, so a release that comes from a touch
            // device is skipped here and left to Textbox_PreviewTouchUp; without this check one
            // tap would open two keyboards.
            if (e.StylusDevice != null && e.StylusDevice.TabletDevice.Type == TabletDeviceType.Touch) return;
            if (_initCompleted)
            {
                TextBox textbox = (TextBox)sender;

                // The keyboard starts with the box's current text, and its Text is copied back
                // once Show returns. That assignment raises TextChanged, which for a rule box also
                // updates the rule.
                if (((App)Application.Current).Configuration.UseTouchpad)
                {
                    if (textbox != null)
                    {
                        TouchKeyboard touchKeyboard = new TouchKeyboard(InputMode.String, textbox.Text);

                        touchKeyboard.Show();

                        textbox.Text = touchKeyboard.Text;

                        // The page is marked as changed even if the keyboard returns the same
                        // text.
                        SettingsChanged = true;
                    }
                }
            }
        }

        /// <summary>
        /// Touch counterpart of the mouse handler and identical to it, except that it needs no
        /// promotion check because touch events are not produced from mouse input.
        /// </summary>
        private void Textbox_PreviewTouchUp(object sender, TouchEventArgs e)
        {
            if (_initCompleted)
            {
                TextBox textbox = (TextBox)sender;

                if (((App)Application.Current).Configuration.UseTouchpad)
                {
                    if (textbox != null)
                    {
                        TouchKeyboard touchKeyboard = new TouchKeyboard(InputMode.String, textbox.Text);

                        touchKeyboard.Show();

                        textbox.Text = touchKeyboard.Text;

                        SettingsChanged = true;
                    }
                }
            }
        }


        /// <summary>
        /// Generic selection handler; SaveSettings reads the selected values itself.
        /// </summary>
        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_initCompleted)
            {
                SettingsChanged = true;
            }
        }

        /// <summary>
        /// Attached to each rule's content id combo box; copies the selected id into the rule in
        /// Tag. InitAutoGenerate sets SelectedItem after attaching this handler, so a rebuild
        /// raises it too. When the rule's id is not among the configured ids, nothing gets
        /// selected, no event fires and the rule keeps its id.
        /// </summary>
        private void ComboBoxContentId_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_initCompleted)
            {
                SettingsChanged = true;
            }

            ComboBox combobox = (ComboBox)sender;

            if (combobox != null)
            {
                if (combobox.Tag != null)
                {
                    if (combobox.Tag.GetType() == typeof(ReportAutoGenerateConfiguration))
                    {
                        ReportAutoGenerateConfiguration value = (ReportAutoGenerateConfiguration)combobox.Tag;

                        value.ContentConfigId = combobox.SelectedItem.ToString();
                    }
                }
            }
        }
        /// <summary>
        /// Checked and Unchecked handlers for check boxes whose states SaveSettings reads directly;
        /// both only flag the change.
        /// </summary>
        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            if (_initCompleted)
            {
                SettingsChanged = true;
            }
        }

        private void CheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            if (_initCompleted)
            {
                SettingsChanged = true;
            }
        }
        /// <summary>
        /// When automatic printing is switched on, selects the first individual content id in
        /// ComboBoxAutoPrint, so SaveSettings has an id to store. This replaces any earlier choice
        /// each time the box is checked. With a null or empty id list the selection stays as it
        /// was.
        /// </summary>
        private void CheckBoxAutoPrint_Checked(object sender, RoutedEventArgs e)
        {
            if (_initCompleted)
            {
                SettingsChanged = true;
            }

            if (((App)Application.Current).DataServer.ReportConfiguration.IndivContentConfigIds != null)
            {
                if (((App)Application.Current).DataServer.ReportConfiguration.IndivContentConfigIds.Any())
                {
                    ComboBoxAutoPrint.SelectedItem = ((App)Application.Current).DataServer.ReportConfiguration.IndivContentConfigIds[0];
                }
            }
        }

        /// <summary>
        /// Writes the generate-only flag into the rule in Tag. It is hooked to both Checked and
        /// Unchecked, so the rule follows the box in both directions.
        /// </summary>
        private void CheckBoxJustGeneration_CheckedChanged(object sender, RoutedEventArgs e)
        {
            if (_initCompleted)
            {
                SettingsChanged = true;
            }

            CheckBox checkbox = (CheckBox)sender;

            if (checkbox != null)
            {
                if (checkbox.Tag != null)
                {
                    if (checkbox.Tag.GetType() == typeof(ReportAutoGenerateConfiguration))
                    {
                        ReportAutoGenerateConfiguration value = (ReportAutoGenerateConfiguration)checkbox.Tag;

                        // IsChecked.Value needs a definite state. These generated boxes are
                        // two-state and their IsChecked is only ever set from a bool, so the value
                        // here is true or false.
                        value.ReportJustGeneration = checkbox.IsChecked.Value;
                    }
                }
            }
        }


        /// <summary>
        /// Same as the generate-only handler, but for the rule's open-viewer flag.
        /// </summary>
        private void CheckBoxOpenViewer_CheckedChanged(object sender, RoutedEventArgs e)
        {
            if (_initCompleted)
            {
                SettingsChanged = true;
            }

            CheckBox checkbox = (CheckBox)sender;

            if (checkbox != null)
            {
                if (checkbox.Tag != null)
                {
                    if (checkbox.Tag.GetType() == typeof(ReportAutoGenerateConfiguration))
                    {
                        ReportAutoGenerateConfiguration value = (ReportAutoGenerateConfiguration)checkbox.Tag;

                        value.OpenViewer = checkbox.IsChecked.Value;
                    }
                }
            }
        }

        /// <summary>
        /// Same pattern, for the rule's file copy switch. The copy path is edited in a separate
        /// text box and is kept even while copying is off.
        /// </summary>
        private void CheckBoxEnableFileCopy_CheckedChanged(object sender, RoutedEventArgs e)
        {
            if (_initCompleted)
            {
                SettingsChanged = true;
            }

            CheckBox checkbox = (CheckBox)sender;

            if (checkbox != null)
            {
                if (checkbox.Tag != null)
                {
                    if (checkbox.Tag.GetType() == typeof(ReportAutoGenerateConfiguration))
                    {
                        ReportAutoGenerateConfiguration value = (ReportAutoGenerateConfiguration)checkbox.Tag;

                        value.EnableFileCopy = checkbox.IsChecked.Value;
                    }
                }
            }
        }

        /// <summary>
        /// Lets the user pick a stylesheet file, starting from the stored location. On success the
        /// box shows the path relative to the configuration file, as returned by BrowseFile. A
        /// missing configuration, a cancelled dialog or a failure leaves the box unchanged.
        /// </summary>
        private void ButtonBrowseReportStylesheetFile_Click(object sender, RoutedEventArgs e)
        {
            string selectedFile = string.Empty;

            if (((App)Application.Current).DataServer.ReportConfiguration != null)
            {
                if (BrowseFile(((App)Application.Current).DataServer.ReportConfiguration.ReportStylesheetFile, out selectedFile))
                {
                    // Only the text box changes here; SaveSettings writes the configuration.
                    TextBoxReportStylesheetFile.Text = selectedFile;

                    if (_initCompleted)
                    {
                        SettingsChanged = true;
                    }
                }
            }
        }

        /// <summary>
        /// Same as the stylesheet browser, but for the logo file.
        /// </summary>
        private void ButtonBrowseLogoFile_Click(object sender, RoutedEventArgs e)
        {
            string selectedFile = string.Empty;

            if (((App)Application.Current).DataServer.ReportConfiguration != null)
            {
                if (BrowseFile(((App)Application.Current).DataServer.ReportConfiguration.ReportCustomerLogoFile, out selectedFile))
                {
                    TextBoxLogoFile.Text = selectedFile;

                    if (_initCompleted)
                    {
                        SettingsChanged = true;
                    }
                }
            }
        }

        /// <summary>
        /// Loads the stored values of the newly selected print format into the controls for that
        /// format. When Init clears the items, this handler runs with no added item, and the count
        /// check ignores it. It does not set SettingsChanged. Unsaved edits of the format shown
        /// before are overwritten on screen, and SaveSettings writes only the format shown at save
        /// time.
        /// </summary>
        private void ComboBoxPrintFormat_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count > 0)
            {
                string printFormatId = e.AddedItems[0].ToString();

                InitPrintFormat(printFormatId);
            }
        }

        /// <summary>
        /// Keeps the paper size boxes in step with the chosen paper format. The user-defined entry,
        /// recognized by comparing with the localized resource text, enables both boxes and shows
        /// the print format's stored size. A predefined id disables them and shows that format's
        /// own width and height. In both cases the unit labels show the print format's stored unit.
        /// </summary>
        private void ComboBoxPaperFormat_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_initCompleted)
            {
                SettingsChanged = true;
            }

            if (e.AddedItems.Count > 0)
            {
                string paperFormatId = e.AddedItems[0].ToString();

                // A print format must already be selected. During loading Init selects a paper
                // format only through InitPrintFormat, which runs after the print format has been
                // selected, so this holds.
                string printFormatId = ComboBoxPrintFormat.SelectedItem.ToString();

                if (paperFormatId == this.FindResource("LID4_PaperFormatUser").ToString())
                {
                    TextBoxPaperWidth.IsEnabled = true;
                    TextBoxPaperWidth.Text = ((App)Application.Current).DataServer.ReportConfiguration.GetReportPaperWidth(printFormatId);
                    LabelPaperWidthUnit.Content = ((App)Application.Current).DataServer.ReportConfiguration.GetReportPaperUnit(printFormatId);

                    TextBoxPaperHeight.IsEnabled = true;
                    TextBoxPaperHeight.Text = ((App)Application.Current).DataServer.ReportConfiguration.GetReportPaperHeight(printFormatId);
                    LabelPaperHeightUnit.Content = ((App)Application.Current).DataServer.ReportConfiguration.GetReportPaperUnit(printFormatId);
                }
                else
                {
                    // When this lookup returns null, the size boxes keep their current text and
                    // enabled state.
                    PaperFormat paperFormat = PrintPaperFormats.GetPaperFormatFromId(paperFormatId);

                    if (paperFormat != null)
                    {
                        TextBoxPaperWidth.IsEnabled = false;
                        // When this handler runs from InitPrintFormat, that method replaces these
                        // texts right afterwards with the stored width and height, but the boxes
                        // stay disabled.
                        TextBoxPaperWidth.Text = paperFormat.Width.ToString();
                        LabelPaperWidthUnit.Content = ((App)Application.Current).DataServer.ReportConfiguration.GetReportPaperUnit(printFormatId);

                        TextBoxPaperHeight.IsEnabled = false;
                        TextBoxPaperHeight.Text = paperFormat.Height.ToString();
                        LabelPaperHeightUnit.Content = ((App)Application.Current).DataServer.ReportConfiguration.GetReportPaperUnit(printFormatId);
                    }
                }
            }
        }

        /// <summary>
        /// Appends a rule with defaults: the first individual content id, no origin station, every
        /// action off and a fixed default copy path. With no content id the button does nothing.
        /// The grid is then rebuilt from the list.
        /// </summary>
        private void ButtonAutoGenerateNewRule_Click(object sender, RoutedEventArgs e)
        {
            if (((App)Application.Current).DataServer.ReportConfiguration.IndivContentConfigIds.Any())
            {
                ReportAutoGenerateConfiguration rule = new ReportAutoGenerateConfiguration();

                rule.ContentConfigId = ((App)Application.Current).DataServer.ReportConfiguration.IndivContentConfigIds[0];
                rule.OriginStationId = string.Empty;
                rule.ReportJustGeneration = false;
                rule.OpenViewer = false;
                rule.EnableFileCopy = false;
                rule.FileCopyPath = "Data;Report";

                _autoGenerateList.Add(rule);

                // The rebuild recreates the controls of every rule, not only the new one. Because
                // _initCompleted is true here, the handlers the rebuild raises also mark the page
                // as changed.
                InitAutoGenerate();

                if (_initCompleted)
                {
                    SettingsChanged = true;
                }
            }
        }


        /// <summary>
        /// Removes the rule held in the button's Tag from the working list and rebuilds the grid.
        /// InitAutoGenerate puts into the Tag the same object the list contains, so Contains and
        /// Remove find it. A rule that is not in the list is ignored and the page stays unmarked.
        /// </summary>
        private void ButtonAutoGenerateRemoveRule_Click(object sender, RoutedEventArgs e)
        {
            Button button = (Button)sender;

            if (button.Tag != null)
            {
                if (button.Tag.GetType() == typeof(ReportAutoGenerateConfiguration))
                {
                    ReportAutoGenerateConfiguration rule = (ReportAutoGenerateConfiguration)button.Tag;

                    if (_autoGenerateList != null)
                    {
                        if (_autoGenerateList.Contains(rule))
                        {
                            _autoGenerateList.Remove(rule);

                            InitAutoGenerate();

                            if (_initCompleted)
                            {
                                SettingsChanged = true;
                            }
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Folder version of BrowseFile. The stored path is resolved against the configuration
        /// file's location to preselect a folder, and the chosen folder is returned relative to
        /// that file. A cancelled dialog or any exception, such as a path that cannot form a URI,
        /// gives false and an empty path.
        /// </summary>
        private bool BrowseFolder(string selPath, out string path)
        {
            try
            {

                System.Windows.Forms.FolderBrowserDialog openFileDlg = new System.Windows.Forms.FolderBrowserDialog();

                // A relative selPath replaces the file name part of the configuration file's URI,
                // so it is taken relative to the configuration file's folder. An absolute selPath
                // is used unchanged.
                openFileDlg.SelectedPath = new Uri(new Uri(((App)Application.Current).Configuration.ConfigFilePath), selPath).LocalPath;

                if (openFileDlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    // MakeRelativeUri works on URIs, so the result uses forward slashes and starts
                    // with ../ when the folder lies outside the configuration file's folder. The
                    // relative URI is also escaped, so a space appears as %20.
                    path = new Uri(((App)Application.Current).Configuration.ConfigFilePath).MakeRelativeUri(new Uri(openFileDlg.SelectedPath)).OriginalString;

                    return true;
                }
                else
                {
                    path = "";

                    return false;
                }
            }
            catch
            {
                path = "";

                return false;
            }
        }

        /// <summary>
        /// Shows a file dialog at the stored file's location, resolved against the configuration
        /// file, and returns the picked file relative to the configuration file. Example: with the
        /// configuration at C:\App\config.xml and C:\App\Report\logo.png picked, file becomes
        /// Report/logo.png. Resolving that against the configuration URI gives the absolute path
        /// again.
        /// </summary>
        private bool BrowseFile(string selFile, out string file)
        {
            try
            {

                System.Windows.Forms.OpenFileDialog openFileDlg = new System.Windows.Forms.OpenFileDialog();

                // Combining with the configuration file's URI drops its file name: config.xml plus
                // Report/logo.png gives C:\App\Report\logo.png. The result is assigned as the
                // dialog's starting location.
                openFileDlg.InitialDirectory = new Uri(new Uri(((App)Application.Current).Configuration.ConfigFilePath), selFile).LocalPath;

                if (openFileDlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {

                    // Relative to the configuration file, not to the dialog's starting location,
                    // so the string can be resolved again on the next browse and in Init's text
                    // boxes.
                    file = new Uri(((App)Application.Current).Configuration.ConfigFilePath).MakeRelativeUri(new Uri(openFileDlg.FileName)).OriginalString;

                    return true;
                }
                else
                {
                    file = "";

                    return false;
                }
            }
            catch
            {
                // Any failure, for example an empty configuration path that the Uri constructor
                // rejects, is reported like a cancelled choice.
                file = "";

                return false;
            }
        }

        /// <summary>
        /// Rebuilds the rule editor from _autoGenerateList. It creates one 60 px row per rule and
        /// five columns: content id, origin station, action flags, copy path and remove button.
        /// Every control bound to a rule holds that same rule object in Tag, which is how edits
        /// reach the list. With an empty list the grid ends up with no rows.
        /// </summary>
        /// <summary>
        /// Fills the page from the data server's report configuration. The language, unit, date
        /// and time combo boxes start with the current value as entry 0 (SaveSettings keeps the
        /// value for entry 0). Selecting the first print format loads its values through
        /// InitPrintFormat. The auto-generation rules are copied into the working list.
        /// </summary>
        public void Init()
        {
            try
            {
                ReportConfiguration rc = ((App)Application.Current).DataServer.ReportConfiguration;
                // A missing configuration leaves every control as it was and the rule list
                // unchanged.
                if (rc == null)
                    return;

                // Item 0 is the stored value, followed by fixed choices, so the stored value can
                // appear twice. SaveSettings skips index 0, and for a repeated value its
                // comparison finds no difference. Example: a stored language of de gives the list
                // de, en, de.
                FillComboBox(ComboBoxLanguage, new[] { rc.ReportLanguageKey, "en", "de" });
                FillComboBox(ComboBoxUnits, new[] { rc.ReportUnit, "ppm", "part/billion" });
                // Date and time patterns are case-sensitive format strings, where MM and mm
                // differ. For that reason SaveSettings compares and stores them without
                // lowercasing, unlike the language and unit.
                FillComboBox(ComboBoxDateNotation, new[] { rc.ReportDateFormat, "dd.MM.yyyy", "dd/MM/yyyy", "MM/dd/yyyy", "yyyy-MM-dd" });
                FillComboBox(ComboBoxTimeNotation, new[] { rc.ReportTimeFormat, "HH:mm:ss", "HH:mm", "hh:mm:ss tt" });
                ComboBoxLanguage.SelectedIndex = ComboBoxUnits.SelectedIndex = ComboBoxDateNotation.SelectedIndex = ComboBoxTimeNotation.SelectedIndex = 0;

                TextBoxReportStylesheetFile.Text = rc.ReportStylesheetFile;
                TextBoxLogoFile.Text = rc.ReportCustomerLogoFile;

                // Enum.GetValues lists aliased members that share a value more than once, and
                // ToString gives the same name for each, so Distinct keeps every name once.
                // SaveSettings turns the chosen name back into the enum with Enum.Parse.
                FillComboBox(ComboBoxReelDirection, Enum.GetValues(typeof(ReelData.ReelDirectionMode)).Cast<object>().Select(v => v.ToString()).Distinct().ToArray());
                FillComboBox(ComboBoxReportDetailImages, Enum.GetValues(typeof(IndividualReportContentConfiguration.ReportDetailImagesType)).Cast<object>().Select(v => v.ToString()).Distinct().ToArray());
                // The user-defined entry, a localized resource string, comes first and is followed
                // by the predefined paper format ids. The handlers recognize it by comparing with
                // the same resource.
                FillComboBox(ComboBoxPaperFormat, new[] { this.FindResource("LID4_PaperFormatUser").ToString() }.Concat(PrintPaperFormats.FormatIds).ToArray());

                // A null id list is treated as empty. No print format is then selected and no
                // format values are loaded.
                string[] ids = rc.IndivContentConfigIds ?? new string[0];
                FillComboBox(ComboBoxPrintFormat, ids);
                // Selecting index 0 raises ComboBoxPrintFormat_SelectionChanged, which loads the
                // values of that format through InitPrintFormat. Clearing the items just before
                // dropped any earlier selection, so the event fires here.
                if (ids.Length > 0)
                    ComboBoxPrintFormat.SelectedIndex = 0;

                FillComboBox(ComboBoxAutoPrint, ids);
                // Automatic printing counts as on when the stored list has any entry. Only its
                // first entry is shown here and compared in SaveSettings.
                CheckBoxAutomaticPrint.IsChecked = rc.AutoPrintConfig != null && rc.AutoPrintConfig.Count > 0;
                if (CheckBoxAutomaticPrint.IsChecked == true)
                    ComboBoxAutoPrint.SelectedItem = rc.AutoPrintConfig[0];

                CheckBoxShowFopTrace.IsChecked = rc.ShowFopTraceWindow;

                // A fresh working list is built from new objects, one per stored rule, and the
                // rule grid is drawn from it. A null stored list gives an empty grid.
                _autoGenerateList = new List<ReportAutoGenerateConfiguration>();
                if (rc.AutoGenerateConfig != null)
                {
                    foreach (var rule in rc.AutoGenerateConfig)
                        _autoGenerateList.Add(new ReportAutoGenerateConfiguration(rule));
                }
                InitAutoGenerate();
            }
            catch (Exception ex)
            {
                // Exceptions are logged, not rethrown, so the page can be partly filled;
                // RootGrid_Loaded still turns change tracking on afterwards.
                Log.Save(Log.LogType.HMI, Log.LogLevel.ERROR, this, "REPORT_SETTING_INIT", ex.ToString());
            }
        }

        /// <summary>
        /// Replaces the items with the given strings in the same order, keeping duplicates.
        /// Clearing drops any selection, which raises SelectionChanged with no added items.
        /// </summary>
        private static void FillComboBox(ComboBox comboBox, string[] items)
        {
            comboBox.Items.Clear();
            foreach (string item in items)
                comboBox.Items.Add(item);
        }

        /// <summary>
        /// Shows the stored values of one print format (the individual content configuration id).
        /// The paper format is the predefined one of the stored size, else the user-defined entry.
        /// Filling the controls does not mark the page as changed.
        /// </summary>
        private void InitPrintFormat(string printFormatId)
        {
            // The earlier state is saved rather than set back to true. A call during Init leaves
            // tracking off until Init finishes, and a call after loading turns it on again.
            bool initCompleted = _initCompleted;
            _initCompleted = false;
            try
            {
                ReportConfiguration rc = ((App)Application.Current).DataServer.ReportConfiguration;
                double width, height;
                PaperFormat paperFormat = null;
                // Stored sizes are strings. Both must parse with the invariant culture before a
                // predefined format of that size is looked up. Example: 210 and 297 select the
                // predefined format with that size if one exists; an unparsable or unmatched size
                // selects the user-defined entry.
                if (double.TryParse(rc.GetReportPaperWidth(printFormatId), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out width) &&
                    double.TryParse(rc.GetReportPaperHeight(printFormatId), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out height))
                    paperFormat = PrintPaperFormats.GetPaperFormatFromSize(width, height);
                // This selection runs ComboBoxPaperFormat_SelectionChanged at once, which sets
                // whether the size boxes are enabled. The stored texts assigned next replace
                // whatever sizes that handler wrote.
                ComboBoxPaperFormat.SelectedItem = paperFormat != null ? paperFormat.Id : this.FindResource("LID4_PaperFormatUser").ToString();

                TextBoxPaperWidth.Text = rc.GetReportPaperWidth(printFormatId);
                TextBoxPaperHeight.Text = rc.GetReportPaperHeight(printFormatId);
                TextBoxPaperMarginHor.Text = rc.GetReportPaperMarginLeftRight(printFormatId);
                TextBoxPaperMarginVert.Text = rc.GetReportPaperMarginTopBottom(printFormatId);
                // The four unit labels all show the single unit stored for the format.
                LabelPaperWidthUnit.Content = LabelPaperHeightUnit.Content = LabelPaperMarginHorUnit.Content = LabelPaperMarginVertUnit.Content = rc.GetReportPaperUnit(printFormatId);

                ComboBoxReelDirection.SelectedItem = rc.GetReportReelDirectionMode(printFormatId).ToString();
                // The header and footer boxes show the opposite of the stored no-header and
                // no-footer flags; SaveSettings inverts them back.
                CheckBoxPrintHeader.IsChecked = !rc.GetReportPrintNoHeader(printFormatId);
                CheckBoxPrintFooter.IsChecked = !rc.GetReportPrintNoFooter(printFormatId);
                CheckBoxReportOrderData.IsChecked = rc.GetReportOrderData(printFormatId);
                CheckBoxNoFormatLength.IsChecked = rc.GetReportNoFormatLength(printFormatId);
                CheckBoxReportRefImage.IsChecked = rc.GetReportRefImage(printFormatId);
                CheckBoxProduction.IsChecked = rc.GetReportProduction(printFormatId);
                CheckBoxLastStepProduction.IsChecked = rc.GetReportLastStepProduction(printFormatId);
                CheckBoxReportOrderStatistics.IsChecked = rc.GetReportStatistics(printFormatId);
                CheckBoxReportLaneMaps.IsChecked = rc.GetReportLaneMaps(printFormatId);
                CheckBoxIsUseStatistics.IsChecked = rc.GetReportIsUsesStatistics(printFormatId);
                CheckBoxIsClassesStatistics.IsChecked = rc.GetReportClassesStatistics(printFormatId);
                CheckBoxReportReelId.IsChecked = rc.GetReportReelId(printFormatId);
                CheckBoxReportReelBarcodeId.IsChecked = rc.GetReportReelBarcodeId(printFormatId);
                CheckBoxReportReelProduction.IsChecked = rc.GetReportReelProduction(printFormatId);
                CheckBoxReportReelStatistics.IsChecked = rc.GetReportReelStatistics(printFormatId);
                CheckBoxReportReelMap.IsChecked = rc.GetReportReelMap(printFormatId);
                CheckBoxReportReelTable.IsChecked = rc.GetReportReelTable(printFormatId);
                CheckBoxReportReelMarkers.IsChecked = rc.GetReportReelMarkers(printFormatId);
                CheckBoxReportReelSettings.IsChecked = rc.GetReportReelSettings(printFormatId);
                CheckBoxReportDefectTime.IsChecked = rc.GetReportDefectTime(printFormatId);
                // Enum values are selected by name, which matches the name strings Init put into
                // these combo boxes.
                ComboBoxReportDetailImages.SelectedItem = rc.GetReportDetailImages(printFormatId).ToString();
            }
            catch (Exception ex)
            {
                // Logged under the same code as Init's errors; controls after the failing one keep
                // their earlier content.
                Log.Save(Log.LogType.HMI, Log.LogLevel.ERROR, this, "REPORT_SETTING_INIT", ex.ToString());
            }
            // Restored outside the try, so an exception cannot leave change tracking off.
            _initCompleted = initCompleted;
        }

        /// <summary>
        /// Runs after loading and after each add or remove. Each control's value is assigned after
        /// its handler is attached, so those handlers run during the rebuild and write back the
        /// values the rules already hold. Once _initCompleted is true, a rebuild therefore also
        /// sets SettingsChanged.
        /// </summary>
        public void InitAutoGenerate()
        {
            // Children and row definitions are both cleared, so no row of a removed rule remains.
            GridAutoGenerateRule.Children.Clear();
            GridAutoGenerateRule.RowDefinitions.Clear();

            // An empty working list leaves the grid with no rows.
            for (int i = 0; i < _autoGenerateList.Count; i++)
            {
                // The object that every control of this row shares through Tag, and the one the
                // handlers change.
                ReportAutoGenerateConfiguration rule = _autoGenerateList.ElementAt(i);

                RowDefinition rowDef1 = new RowDefinition();

                rowDef1.Height = new GridLength(60);

                GridAutoGenerateRule.RowDefinitions.Add(rowDef1);

                StackPanel containerContentId = new StackPanel();

                containerContentId.Orientation = Orientation.Horizontal;

                Label labelContentIdCaption = new Label();
                labelContentIdCaption.Content = this.FindResource("LID5_ReportContentId").ToString();
                labelContentIdCaption.Margin = new Thickness(1, 10, 10, 3);
                labelContentIdCaption.VerticalAlignment = VerticalAlignment.Center;
                labelContentIdCaption.VerticalContentAlignment = VerticalAlignment.Center;

                containerContentId.Children.Add(labelContentIdCaption);

                ComboBox comboboxContentId = new ComboBox();
                // The handler is attached before the items and selection are set, so the selection
                // below reaches the rule through it.
                comboboxContentId.SelectionChanged += new SelectionChangedEventHandler(ComboBoxContentId_SelectionChanged);
                comboboxContentId.Tag = rule;

                // Each rule offers all configured content ids; this loop needs
                // IndivContentConfigIds to be non-null.
                foreach (string item in ((App)Application.Current).DataServer.ReportConfiguration.IndivContentConfigIds)
                {
                    comboboxContentId.Items.Add(item);
                }

                // An id that is not among the items selects nothing and leaves the box empty.
                comboboxContentId.SelectedItem = rule.ContentConfigId;
                comboboxContentId.Width = 100;
                comboboxContentId.Height = 35;
                comboboxContentId.Margin = new Thickness(3, 3, 3, 3);

                containerContentId.Children.Add(comboboxContentId);




                // RowDefinitions.Count - 1 is the row just added and equals i; for example, the
                // third rule goes into row 2.
                Grid.SetRow(containerContentId, (GridAutoGenerateRule.RowDefinitions.Count - 1));
                Grid.SetColumn(containerContentId, 0);

                GridAutoGenerateRule.Children.Add(containerContentId);


                StackPanel containerOriginStation = new StackPanel();

                containerOriginStation.Orientation = Orientation.Horizontal;

                Label labelOriginStationCaption = new Label();
                labelOriginStationCaption.Content = this.FindResource("LID5_ReportOriginStationId").ToString();
                labelOriginStationCaption.Margin = new Thickness(10, 10, 20, 3);
                labelOriginStationCaption.VerticalAlignment = VerticalAlignment.Center;
                labelOriginStationCaption.VerticalContentAlignment = VerticalAlignment.Center;

                containerOriginStation.Children.Add(labelOriginStationCaption);

                TextBox textboxOriginStation = new TextBox();
                textboxOriginStation.TextChanged += new TextChangedEventHandler(TextBoxOriginStation_TextChanged);
                // Only the origin station box gets the touch keyboard handlers; the copy path box
                // does not.
                textboxOriginStation.PreviewMouseLeftButtonUp += new MouseButtonEventHandler(Textbox_PreviewMouseLeftButtonUp);
                textboxOriginStation.PreviewTouchUp += new EventHandler<TouchEventArgs>(Textbox_PreviewTouchUp);
                textboxOriginStation.Margin = new Thickness(10, 3, 20, 3);
                textboxOriginStation.Tag = rule;
                // Assigned after TextChanged is hooked, so a non-empty id raises
                // TextBoxOriginStation_TextChanged, which writes the same text back into the rule.
                textboxOriginStation.Text = rule.OriginStationId;
                textboxOriginStation.Width = 100;
                textboxOriginStation.Height = 35;
                textboxOriginStation.VerticalAlignment = VerticalAlignment.Center;
                textboxOriginStation.VerticalContentAlignment = VerticalAlignment.Center;

                containerOriginStation.Children.Add(textboxOriginStation);


                Grid.SetRow(containerOriginStation, (GridAutoGenerateRule.RowDefinitions.Count - 1));
                Grid.SetColumn(containerOriginStation, 1);

                GridAutoGenerateRule.Children.Add(containerOriginStation);

                StackPanel containerAction = new StackPanel();

                containerAction.Orientation = Orientation.Horizontal;

                CheckBox checkboxJustGeneration = new CheckBox();
                // Both Checked and Unchecked lead to the same handler, which copies the current
                // state into the rule.
                checkboxJustGeneration.Checked += new RoutedEventHandler(CheckBoxJustGeneration_CheckedChanged);
                checkboxJustGeneration.Unchecked += new RoutedEventHandler(CheckBoxJustGeneration_CheckedChanged);
                checkboxJustGeneration.Margin = new Thickness(10, 20, 10, 20);
                checkboxJustGeneration.Tag = rule;
                checkboxJustGeneration.Content = this.FindResource("LID5_ReportGenerateOnly").ToString();
                // The box starts unchecked, so only a true value raises Checked here.
                checkboxJustGeneration.IsChecked = rule.ReportJustGeneration;
                checkboxJustGeneration.VerticalAlignment = VerticalAlignment.Center;
                checkboxJustGeneration.VerticalContentAlignment = VerticalAlignment.Center;

                containerAction.Children.Add(checkboxJustGeneration);



                CheckBox checkboxOpenViewer = new CheckBox();
                checkboxOpenViewer.Checked += new RoutedEventHandler(CheckBoxOpenViewer_CheckedChanged);
                checkboxOpenViewer.Unchecked += new RoutedEventHandler(CheckBoxOpenViewer_CheckedChanged);
                checkboxOpenViewer.Margin = new Thickness(10, 20, 10, 20);
                checkboxOpenViewer.Tag = rule;
                checkboxOpenViewer.Content = this.FindResource("LID5_ReportOpenViewer").ToString();
                checkboxOpenViewer.IsChecked = rule.OpenViewer;
                checkboxOpenViewer.VerticalAlignment = VerticalAlignment.Center;
                checkboxOpenViewer.VerticalContentAlignment = VerticalAlignment.Center;

                containerAction.Children.Add(checkboxOpenViewer);


                CheckBox checkboxEnableFileCopy = new CheckBox();
                checkboxEnableFileCopy.Checked += new RoutedEventHandler(CheckBoxEnableFileCopy_CheckedChanged);
                checkboxEnableFileCopy.Unchecked += new RoutedEventHandler(CheckBoxEnableFileCopy_CheckedChanged);
                checkboxEnableFileCopy.Margin = new Thickness(10, 20, 10, 20);
                checkboxEnableFileCopy.Tag = rule;
                checkboxEnableFileCopy.Content = this.FindResource("LID5_ReportFileCopyOnlyPDF").ToString();
                checkboxEnableFileCopy.IsChecked = rule.EnableFileCopy;
                checkboxEnableFileCopy.VerticalAlignment = VerticalAlignment.Center;
                checkboxEnableFileCopy.VerticalContentAlignment = VerticalAlignment.Center;

                containerAction.Children.Add(checkboxEnableFileCopy);

                Grid.SetRow(containerAction, (GridAutoGenerateRule.RowDefinitions.Count - 1));
                Grid.SetColumn(containerAction, 2);

                GridAutoGenerateRule.Children.Add(containerAction);



                StackPanel containerCopyPath = new StackPanel();

                containerCopyPath.Orientation = Orientation.Horizontal;

                Label labelFileCopyCaption = new Label();
                labelFileCopyCaption.Content = this.FindResource("LID5_ReportFileCopyPath").ToString();
                labelFileCopyCaption.Margin = new Thickness(10, 10, 3, 3);
                labelFileCopyCaption.VerticalAlignment = VerticalAlignment.Center;
                labelFileCopyCaption.VerticalContentAlignment = VerticalAlignment.Center;

                containerCopyPath.Children.Add(labelFileCopyCaption);

                TextBox textboxCopyPath = new TextBox();
                textboxCopyPath.TextChanged += new TextChangedEventHandler(TextBoxFileCopyPath_TextChanged);
                textboxCopyPath.Tag = rule;
                // Assigning the path raises TextBoxFileCopyPath_TextChanged, which stores the same
                // text in the rule.
                textboxCopyPath.Text = rule.FileCopyPath;
                textboxCopyPath.Width = 100;
                textboxCopyPath.Height = 35;
                textboxCopyPath.Margin = new Thickness(3, 3, 10, 3);
                textboxCopyPath.VerticalAlignment = VerticalAlignment.Center;
                textboxCopyPath.VerticalContentAlignment = VerticalAlignment.Center;

                containerCopyPath.Children.Add(textboxCopyPath);


                Grid.SetRow(containerCopyPath, (GridAutoGenerateRule.RowDefinitions.Count - 1));
                Grid.SetColumn(containerCopyPath, 3);

                GridAutoGenerateRule.Children.Add(containerCopyPath);

                Button buttonRemove = new Button();
                // The same object as rule, so the remove handler finds it in the list.
                buttonRemove.Tag = _autoGenerateList.ElementAt(i);
                buttonRemove.Width = 150;
                buttonRemove.Height = 50;
                buttonRemove.Margin = new Thickness(0, 0, 0, 0);
                buttonRemove.Click += new RoutedEventHandler(ButtonAutoGenerateRemoveRule_Click);

                StackPanel stackpanel = new StackPanel();
                stackpanel.Background = new SolidColorBrush(Colors.Transparent);
                stackpanel.Orientation = Orientation.Horizontal;
                stackpanel.Width = buttonRemove.Width;

                Image image = new Image();
                image.Stretch = Stretch.UniformToFill;
                image.VerticalAlignment = VerticalAlignment.Center;

                BitmapImage bitmapImage = new BitmapImage();
                // BitmapImage takes its UriSource between BeginInit and EndInit; the path is a
                // pack URI for an image resource in the Reel assembly.
                bitmapImage.BeginInit();
                bitmapImage.UriSource = new Uri(@"/Reel;component/Image/minus.png", UriKind.RelativeOrAbsolute);
                bitmapImage.EndInit();

                image.Source = bitmapImage;

                Label label = new Label();
                label.Content = this.FindResource("LID_HMI_REC_Remove").ToString();
                label.VerticalContentAlignment = VerticalAlignment.Center;

                stackpanel.Children.Add(image);
                stackpanel.Children.Add(label);

                buttonRemove.Content = stackpanel;



                Grid.SetRow(buttonRemove, (GridAutoGenerateRule.RowDefinitions.Count - 1));
                Grid.SetColumn(buttonRemove, 4);

                GridAutoGenerateRule.Children.Add(buttonRemove);
            }
        }

        /// <summary>
        /// Writes each control value that differs from the configuration into it and logs the old
        /// value, the new value and the logged-in user, then returns true. A missing configuration
        /// or any exception along the way shows a warning, logs the error and returns false. Values
        /// written before the exception stay written, and SettingsChanged keeps its value.
        /// </summary>
        public bool SaveSettings()
        {
            try
            {
                if (((App)Application.Current).DataServer.ReportConfiguration != null)
                {
                    // Index 0 holds the value Init loaded, so only a different entry is
                    // considered. The lowercased text is compared, so picking the repeated stored
                    // value writes nothing.
                    if (ComboBoxLanguage.SelectedIndex != 0)
                    {
                        if (ComboBoxLanguage.Text.ToLower() != ((App)Application.Current).DataServer.ReportConfiguration.ReportLanguageKey)
                        {
                            string reportLanguageKeyBefore = ((App)Application.Current).DataServer.ReportConfiguration.ReportLanguageKey;


                            ((App)Application.Current).DataServer.ReportConfiguration.ReportLanguageKey = ComboBoxLanguage.Text.ToLower();

                            // The new value is read back from the configuration, so the log shows
                            // what the configuration holds after the assignment.
                            Log.Save(Log.LogType.HMI, Log.LogLevel.INFO, this, "SETTINGS_IMAGING_CHANGE", string.Format("Report language key changed from {0} to : {1}. Change done by : {2}",
                                reportLanguageKeyBefore,
                                ((App)Application.Current).DataServer.ReportConfiguration.ReportLanguageKey,
                                ((App)Application.Current).Configuration.LoggedUser.Name));
                        }
                    }

                    if (ComboBoxUnits.SelectedIndex != 0)
                    {
                        // Lowercased like the language key. Example: with ppm stored, choosing
                        // part/billion writes part/billion.
                        if (ComboBoxUnits.Text.ToLower() != ((App)Application.Current).DataServer.ReportConfiguration.ReportUnit)
                        {
                            string reportUnitBefore = ((App)Application.Current).DataServer.ReportConfiguration.ReportUnit;

                            ((App)Application.Current).DataServer.ReportConfiguration.ReportUnit = ComboBoxUnits.Text.ToLower();

                            Log.Save(Log.LogType.HMI, Log.LogLevel.INFO, this, "SETTINGS_IMAGING_CHANGE", string.Format("Report unit changed from {0} to : {1}. Change done by : {2}",
                                reportUnitBefore,
                                ((App)Application.Current).DataServer.ReportConfiguration.ReportUnit,
                                ((App)Application.Current).Configuration.LoggedUser.Name));
                        }
                    }

                    if (ComboBoxDateNotation.SelectedIndex != 0)
                    {
                        // Compared and stored exactly as shown, keeping the case that separates
                        // patterns such as MM and mm.
                        if (ComboBoxDateNotation.Text != ((App)Application.Current).DataServer.ReportConfiguration.ReportDateFormat)
                        {
                            string reportDateFormatBefore = ((App)Application.Current).DataServer.ReportConfiguration.ReportDateFormat;

                            ((App)Application.Current).DataServer.ReportConfiguration.ReportDateFormat = ComboBoxDateNotation.Text;

                            Log.Save(Log.LogType.HMI, Log.LogLevel.INFO, this, "SETTINGS_IMAGING_CHANGE", string.Format("Report date notation changed from {0} to : {1}. Change done by : {2}",
                                reportDateFormatBefore,
                                ((App)Application.Current).DataServer.ReportConfiguration.ReportDateFormat,
                                ((App)Application.Current).Configuration.LoggedUser.Name));
                        }
                    }

                    if (ComboBoxTimeNotation.SelectedIndex != 0)
                    {
                        if (ComboBoxTimeNotation.Text != ((App)Application.Current).DataServer.ReportConfiguration.ReportTimeFormat)
                        {
                            string reportTimeFormatBefore = ((App)Application.Current).DataServer.ReportConfiguration.ReportTimeFormat;

                            ((App)Application.Current).DataServer.ReportConfiguration.ReportTimeFormat = ComboBoxTimeNotation.Text;

                            Log.Save(Log.LogType.HMI, Log.LogLevel.INFO, this, "SETTINGS_IMAGING_CHANGE", string.Format("Report time format changed from {0} to : {1}. Change done by : {2}",
                                reportTimeFormatBefore,
                                ((App)Application.Current).DataServer.ReportConfiguration.ReportTimeFormat,
                                ((App)Application.Current).Configuration.LoggedUser.Name));
                        }
                    }

                    // Paths are compared as exact strings, so the same file written with a
                    // different case or different slashes counts as a change.
                    if (TextBoxReportStylesheetFile.Text != ((App)Application.Current).DataServer.ReportConfiguration.ReportStylesheetFile)
                    {
                        string reportStylesheetFileBefore = ((App)Application.Current).DataServer.ReportConfiguration.ReportStylesheetFile;

                        ((App)Application.Current).DataServer.ReportConfiguration.ReportStylesheetFile = TextBoxReportStylesheetFile.Text;

                        Log.Save(Log.LogType.HMI, Log.LogLevel.INFO, this, "SETTINGS_IMAGING_CHANGE", string.Format("Report style sheet file changed from {0} to : {1}. Change done by : {2}",
                            reportStylesheetFileBefore,
                            ((App)Application.Current).DataServer.ReportConfiguration.ReportStylesheetFile,
                            ((App)Application.Current).Configuration.LoggedUser.Name));
                    }

                    if (TextBoxLogoFile.Text != ((App)Application.Current).DataServer.ReportConfiguration.ReportCustomerLogoFile)
                    {
                        string reportCustomerLogoFileBefore = ((App)Application.Current).DataServer.ReportConfiguration.ReportCustomerLogoFile;


                        ((App)Application.Current).DataServer.ReportConfiguration.ReportCustomerLogoFile = TextBoxLogoFile.Text;

                        Log.Save(Log.LogType.HMI, Log.LogLevel.INFO, this, "SETTINGS_IMAGING_CHANGE", string.Format("Report customer logo file changed from {0} to : {1}. Change done by : {2}",
                            reportCustomerLogoFileBefore,
                            ((App)Application.Current).DataServer.ReportConfiguration.ReportCustomerLogoFile,
                            ((App)Application.Current).Configuration.LoggedUser.Name));
                    }

                    // Every format-specific value below is written for the print format shown at
                    // save time; other formats keep their stored values.
                    string printFormatId = ComboBoxPrintFormat.Text;

                    // Widths and margins are stored as typed strings; no number check is made
                    // here.
                    if (TextBoxPaperWidth.Text != ((App)Application.Current).DataServer.ReportConfiguration.GetReportPaperWidth(printFormatId))
                    {
                        string reportPaperWidth = ((App)Application.Current).DataServer.ReportConfiguration.GetReportPaperWidth(printFormatId);

                        ((App)Application.Current).DataServer.ReportConfiguration.SetReportPaperWidth(printFormatId, TextBoxPaperWidth.Text);

                        Log.Save(Log.LogType.HMI, Log.LogLevel.INFO, this, "SETTINGS_IMAGING_CHANGE", string.Format("Report paper width changed from {0} to : {1}. Change done by : {2}",
                            reportPaperWidth,
                            ((App)Application.Current).DataServer.ReportConfiguration.GetReportPaperWidth(printFormatId),
                            ((App)Application.Current).Configuration.LoggedUser.Name));
                    }

                    if (TextBoxPaperHeight.Text != ((App)Application.Current).DataServer.ReportConfiguration.GetReportPaperHeight(printFormatId))
                    {
                        string reportPaperHeight = ((App)Application.Current).DataServer.ReportConfiguration.GetReportPaperHeight(printFormatId);

                        ((App)Application.Current).DataServer.ReportConfiguration.SetReportPaperHeight(printFormatId, TextBoxPaperHeight.Text);

                        Log.Save(Log.LogType.HMI, Log.LogLevel.INFO, this, "SETTINGS_IMAGING_CHANGE", string.Format("Report paper height changed from {0} to : {1}. Change done by : {2}",
                            reportPaperHeight,
                            ((App)Application.Current).DataServer.ReportConfiguration.GetReportPaperHeight(printFormatId),
                            ((App)Application.Current).Configuration.LoggedUser.Name));
                    }

                    if (TextBoxPaperMarginHor.Text != ((App)Application.Current).DataServer.ReportConfiguration.GetReportPaperMarginLeftRight(printFormatId))
                    {
                        string reportPaperMarginLeftRight = ((App)Application.Current).DataServer.ReportConfiguration.GetReportPaperMarginLeftRight(printFormatId);

                        ((App)Application.Current).DataServer.ReportConfiguration.SetReportPaperMarginLeftRight(printFormatId, TextBoxPaperMarginHor.Text);

                        Log.Save(Log.LogType.HMI, Log.LogLevel.INFO, this, "SETTINGS_IMAGING_CHANGE", string.Format("Report paper margin left and right changed from {0} to : {1}. Change done by : {2}",
                            reportPaperMarginLeftRight,
                            ((App)Application.Current).DataServer.ReportConfiguration.GetReportPaperMarginLeftRight(printFormatId),
                            ((App)Application.Current).Configuration.LoggedUser.Name));
                    }

                    if (TextBoxPaperMarginVert.Text != ((App)Application.Current).DataServer.ReportConfiguration.GetReportPaperMarginTopBottom(printFormatId))
                    {
                        string reportPaperMarginTopBottom = ((App)Application.Current).DataServer.ReportConfiguration.GetReportPaperMarginTopBottom(printFormatId);

                        ((App)Application.Current).DataServer.ReportConfiguration.SetReportPaperMarginTopBottom(printFormatId, TextBoxPaperMarginVert.Text);

                        Log.Save(Log.LogType.HMI, Log.LogLevel.INFO, this, "SETTINGS_IMAGING_CHANGE", string.Format("Report paper margin top and bottom changed from {0} to : {1}. Change done by : {2}",
                            reportPaperMarginTopBottom,
                            ((App)Application.Current).DataServer.ReportConfiguration.GetReportPaperMarginTopBottom(printFormatId),
                            ((App)Application.Current).Configuration.LoggedUser.Name));
                    }

                    // The name in the combo box is parsed back into the enum. The names came from
                    // Enum.GetValues in Init, so a selected name parses, while empty text makes
                    // Enum.Parse throw into the catch below.
                    if (ComboBoxReelDirection.Text != ((App)Application.Current).DataServer.ReportConfiguration.GetReportReelDirectionMode(printFormatId).ToString())
                    {
                        string reportReelDirectionMode = ((App)Application.Current).DataServer.ReportConfiguration.GetReportReelDirectionMode(printFormatId).ToString();

                        ((App)Application.Current).DataServer.ReportConfiguration.SetReportReelDirectionMode(printFormatId, (ReelData.ReelDirectionMode)Enum.Parse(typeof(ReelData.ReelDirectionMode), ComboBoxReelDirection.Text));

                        Log.Save(Log.LogType.HMI, Log.LogLevel.INFO, this, "SETTINGS_IMAGING_CHANGE", string.Format("Report reel direction mode changed from {0} to : {1}. Change done by : {2}",
                            reportReelDirectionMode,
                            ((App)Application.Current).DataServer.ReportConfiguration.GetReportReelDirectionMode(printFormatId).ToString(),
                            ((App)Application.Current).Configuration.LoggedUser.Name));
                    }

                    // The box shows the opposite of the stored flag. Example: a stored no-header
                    // of false shows checked; after unchecking, false differs from true, so
                    // no-header is set to true.
                    if (CheckBoxPrintHeader.IsChecked.Value != !((App)Application.Current).DataServer.ReportConfiguration.GetReportPrintNoHeader(printFormatId))
                    {
                        bool reportPrintNoHeader = ((App)Application.Current).DataServer.ReportConfiguration.GetReportPrintNoHeader(printFormatId);

                        ((App)Application.Current).DataServer.ReportConfiguration.SetReportPrintNoHeader(printFormatId, CheckBoxPrintHeader.IsChecked == false);

                        Log.Save(Log.LogType.HMI, Log.LogLevel.INFO, this, "SETTINGS_IMAGING_CHANGE", string.Format("Report print no header changed from {0} to : {1}. Change done by : {2}",
                            reportPrintNoHeader,
                            ((App)Application.Current).DataServer.ReportConfiguration.GetReportPrintNoHeader(printFormatId),
                            ((App)Application.Current).Configuration.LoggedUser.Name));
                    }

                    if (CheckBoxPrintFooter.IsChecked.Value != !((App)Application.Current).DataServer.ReportConfiguration.GetReportPrintNoFooter(printFormatId))
                    {
                        bool reportPrintNoFooter = ((App)Application.Current).DataServer.ReportConfiguration.GetReportPrintNoFooter(printFormatId);

                        ((App)Application.Current).DataServer.ReportConfiguration.SetReportPrintNoFooter(printFormatId, CheckBoxPrintFooter.IsChecked == false);

                        Log.Save(Log.LogType.HMI, Log.LogLevel.INFO, this, "SETTINGS_IMAGING_CHANGE", string.Format("Report print no footer changed from {0} to : {1}. Change done by : {2}",
                            reportPrintNoFooter,
                            ((App)Application.Current).DataServer.ReportConfiguration.GetReportPrintNoFooter(printFormatId),
                            ((App)Application.Current).Configuration.LoggedUser.Name));
                    }

                    // The remaining check boxes map one to one onto stored flags; on a difference
                    // the value stored is IsChecked == true.
                    if (CheckBoxReportOrderData.IsChecked.Value != ((App)Application.Current).DataServer.ReportConfiguration.GetReportOrderData(printFormatId))
                    {
                        bool reportOrderData = ((App)Application.Current).DataServer.ReportConfiguration.GetReportOrderData(printFormatId);

                        ((App)Application.Current).DataServer.ReportConfiguration.SetReportOrderData(printFormatId, CheckBoxReportOrderData.IsChecked == true);

                        Log.Save(Log.LogType.HMI, Log.LogLevel.INFO, this, "SETTINGS_IMAGING_CHANGE", string.Format("Report print order data changed from {0} to : {1}. Change done by : {2}",
                            reportOrderData,
                            ((App)Application.Current).DataServer.ReportConfiguration.GetReportOrderData(printFormatId),
                            ((App)Application.Current).Configuration.LoggedUser.Name));
                    }

                    if (CheckBoxNoFormatLength.IsChecked.Value != ((App)Application.Current).DataServer.ReportConfiguration.GetReportNoFormatLength(printFormatId))
                    {
                        bool reportNoFormatLength = ((App)Application.Current).DataServer.ReportConfiguration.GetReportNoFormatLength(printFormatId);

                        ((App)Application.Current).DataServer.ReportConfiguration.SetReportNoFormatLength(printFormatId, CheckBoxNoFormatLength.IsChecked == true);

                        Log.Save(Log.LogType.HMI, Log.LogLevel.INFO, this, "SETTINGS_IMAGING_CHANGE", string.Format("Report print no format length changed from {0} to : {1}. Change done by : {2}",
                            reportNoFormatLength,
                            ((App)Application.Current).DataServer.ReportConfiguration.GetReportNoFormatLength(printFormatId),
                            ((App)Application.Current).Configuration.LoggedUser.Name));
                    }

                    if (CheckBoxReportRefImage.IsChecked.Value != ((App)Application.Current).DataServer.ReportConfiguration.GetReportRefImage(printFormatId))
                    {
                        bool reportRefImage = ((App)Application.Current).DataServer.ReportConfiguration.GetReportRefImage(printFormatId);

                        ((App)Application.Current).DataServer.ReportConfiguration.SetReportRefImage(printFormatId, CheckBoxReportRefImage.IsChecked == true);

                        Log.Save(Log.LogType.HMI, Log.LogLevel.INFO, this, "SETTINGS_IMAGING_CHANGE", string.Format("Report print ref image changed from {0} to : {1}. Change done by : {2}",
                            reportRefImage,
                            ((App)Application.Current).DataServer.ReportConfiguration.GetReportRefImage(printFormatId),
                            ((App)Application.Current).Configuration.LoggedUser.Name));
                    }

                    if (CheckBoxProduction.IsChecked.Value != ((App)Application.Current).DataServer.ReportConfiguration.GetReportProduction(printFormatId))
                    {
                        bool reportProduction = ((App)Application.Current).DataServer.ReportConfiguration.GetReportProduction(printFormatId);

                        ((App)Application.Current).DataServer.ReportConfiguration.SetReportProduction(printFormatId, CheckBoxProduction.IsChecked == true);

                        Log.Save(Log.LogType.HMI, Log.LogLevel.INFO, this, "SETTINGS_IMAGING_CHANGE", string.Format("Report print production changed from {0} to : {1}. Change done by : {2}",
                            reportProduction,
                            ((App)Application.Current).DataServer.ReportConfiguration.GetReportProduction(printFormatId),
                            ((App)Application.Current).Configuration.LoggedUser.Name));
                    }

                    if (CheckBoxLastStepProduction.IsChecked.Value != ((App)Application.Current).DataServer.ReportConfiguration.GetReportLastStepProduction(printFormatId))
                    {
                        bool reportLastStepProduction = ((App)Application.Current).DataServer.ReportConfiguration.GetReportLastStepProduction(printFormatId);

                        ((App)Application.Current).DataServer.ReportConfiguration.SetReportLastStepProduction(printFormatId, CheckBoxLastStepProduction.IsChecked == true);

                        Log.Save(Log.LogType.HMI, Log.LogLevel.INFO, this, "SETTINGS_IMAGING_CHANGE", string.Format("Report print last step production changed from {0} to : {1}. Change done by : {2}",
                            reportLastStepProduction,
                            ((App)Application.Current).DataServer.ReportConfiguration.GetReportLastStepProduction(printFormatId),
                            ((App)Application.Current).Configuration.LoggedUser.Name));
                    }

                    if (CheckBoxReportOrderStatistics.IsChecked.Value != ((App)Application.Current).DataServer.ReportConfiguration.GetReportStatistics(printFormatId))
                    {
                        bool reportStatistics = ((App)Application.Current).DataServer.ReportConfiguration.GetReportStatistics(printFormatId);

                        ((App)Application.Current).DataServer.ReportConfiguration.SetReportStatistics(printFormatId, CheckBoxReportOrderStatistics.IsChecked == true);

                        Log.Save(Log.LogType.HMI, Log.LogLevel.INFO, this, "SETTINGS_IMAGING_CHANGE", string.Format("Report print order statistics changed from {0} to : {1}. Change done by : {2}",
                            reportStatistics,
                            ((App)Application.Current).DataServer.ReportConfiguration.GetReportStatistics(printFormatId),
                            ((App)Application.Current).Configuration.LoggedUser.Name));
                    }

                    if (CheckBoxReportLaneMaps.IsChecked.Value != ((App)Application.Current).DataServer.ReportConfiguration.GetReportLaneMaps(printFormatId))
                    {
                        bool reportLaneMaps = ((App)Application.Current).DataServer.ReportConfiguration.GetReportLaneMaps(printFormatId);

                        ((App)Application.Current).DataServer.ReportConfiguration.SetReportLaneMaps(printFormatId, CheckBoxReportLaneMaps.IsChecked == true);

                        Log.Save(Log.LogType.HMI, Log.LogLevel.INFO, this, "SETTINGS_IMAGING_CHANGE", string.Format("Report print lane maps changed from {0} to : {1}. Change done by : {2}",
                            reportLaneMaps,
                            ((App)Application.Current).DataServer.ReportConfiguration.GetReportLaneMaps(printFormatId),
                            ((App)Application.Current).Configuration.LoggedUser.Name));
                    }

                    if (CheckBoxIsUseStatistics.IsChecked.Value != ((App)Application.Current).DataServer.ReportConfiguration.GetReportIsUsesStatistics(printFormatId))
                    {
                        bool reportIsUsesStatistics = ((App)Application.Current).DataServer.ReportConfiguration.GetReportIsUsesStatistics(printFormatId);

                        ((App)Application.Current).DataServer.ReportConfiguration.SetReportIsUsesStatistics(printFormatId, CheckBoxIsUseStatistics.IsChecked == true);

                        Log.Save(Log.LogType.HMI, Log.LogLevel.INFO, this, "SETTINGS_IMAGING_CHANGE", string.Format("Report print is uses statistics changed from {0} to : {1}. Change done by : {2}",
                            reportIsUsesStatistics,
                            ((App)Application.Current).DataServer.ReportConfiguration.GetReportIsUsesStatistics(printFormatId),
                            ((App)Application.Current).Configuration.LoggedUser.Name));
                    }

                    if (CheckBoxIsClassesStatistics.IsChecked.Value != ((App)Application.Current).DataServer.ReportConfiguration.GetReportClassesStatistics(printFormatId))
                    {
                        bool reportClassesStatistics = ((App)Application.Current).DataServer.ReportConfiguration.GetReportClassesStatistics(printFormatId);

                        ((App)Application.Current).DataServer.ReportConfiguration.SetReportClassesStatistics(printFormatId, CheckBoxIsClassesStatistics.IsChecked == true);

                        Log.Save(Log.LogType.HMI, Log.LogLevel.INFO, this, "SETTINGS_IMAGING_CHANGE", string.Format("Report print classes statistics changed from {0} to : {1}. Change done by : {2}",
                            reportClassesStatistics,
                            ((App)Application.Current).DataServer.ReportConfiguration.GetReportClassesStatistics(printFormatId),
                            ((App)Application.Current).Configuration.LoggedUser.Name));
                    }

                    if (CheckBoxReportReelId.IsChecked.Value != ((App)Application.Current).DataServer.ReportConfiguration.GetReportReelId(printFormatId))
                    {
                        bool reportReelId = ((App)Application.Current).DataServer.ReportConfiguration.GetReportReelId(printFormatId);

                        ((App)Application.Current).DataServer.ReportConfiguration.SetReportReelId(printFormatId, CheckBoxReportReelId.IsChecked == true);

                        Log.Save(Log.LogType.HMI, Log.LogLevel.INFO, this, "SETTINGS_IMAGING_CHANGE", string.Format("Report print reel id changed from {0} to : {1}. Change done by : {2}",
                            reportReelId,
                            ((App)Application.Current).DataServer.ReportConfiguration.GetReportReelId(printFormatId),
                            ((App)Application.Current).Configuration.LoggedUser.Name));
                    }

                    if (CheckBoxReportReelBarcodeId.IsChecked.Value != ((App)Application.Current).DataServer.ReportConfiguration.GetReportReelBarcodeId(printFormatId))
                    {
                        bool reportReelBarcodeId = ((App)Application.Current).DataServer.ReportConfiguration.GetReportReelBarcodeId(printFormatId);

                        ((App)Application.Current).DataServer.ReportConfiguration.SetReportReelBarcodeId(printFormatId, CheckBoxReportReelBarcodeId.IsChecked == true);

                        Log.Save(Log.LogType.HMI, Log.LogLevel.INFO, this, "SETTINGS_IMAGING_CHANGE", string.Format("Report print reel barcode id changed from {0} to : {1}. Change done by : {2}",
                            reportReelBarcodeId,
                            ((App)Application.Current).DataServer.ReportConfiguration.GetReportReelBarcodeId(printFormatId),
                            ((App)Application.Current).Configuration.LoggedUser.Name));
                    }

                    if (CheckBoxReportReelProduction.IsChecked.Value != ((App)Application.Current).DataServer.ReportConfiguration.GetReportReelProduction(printFormatId))
                    {
                        bool reportReelProduction = ((App)Application.Current).DataServer.ReportConfiguration.GetReportReelProduction(printFormatId);

                        ((App)Application.Current).DataServer.ReportConfiguration.SetReportReelProduction(printFormatId, CheckBoxReportReelProduction.IsChecked == true);

                        Log.Save(Log.LogType.HMI, Log.LogLevel.INFO, this, "SETTINGS_IMAGING_CHANGE", string.Format("Report print reel production changed from {0} to : {1}. Change done by : {2}",
                            reportReelProduction,
                            ((App)Application.Current).DataServer.ReportConfiguration.GetReportReelProduction(printFormatId),
                            ((App)Application.Current).Configuration.LoggedUser.Name));
                    }

                    if (CheckBoxReportReelStatistics.IsChecked.Value != ((App)Application.Current).DataServer.ReportConfiguration.GetReportReelStatistics(printFormatId))
                    {
                        bool reportReelStatistics = ((App)Application.Current).DataServer.ReportConfiguration.GetReportReelStatistics(printFormatId);

                        ((App)Application.Current).DataServer.ReportConfiguration.SetReportReelStatistics(printFormatId, CheckBoxReportReelStatistics.IsChecked == true);

                        Log.Save(Log.LogType.HMI, Log.LogLevel.INFO, this, "SETTINGS_IMAGING_CHANGE", string.Format("Report print reel statistics changed from {0} to : {1}. Change done by : {2}",
                            reportReelStatistics,
                            ((App)Application.Current).DataServer.ReportConfiguration.GetReportReelStatistics(printFormatId),
                            ((App)Application.Current).Configuration.LoggedUser.Name));
                    }

                    if (CheckBoxReportReelMap.IsChecked.Value != ((App)Application.Current).DataServer.ReportConfiguration.GetReportReelMap(printFormatId))
                    {
                        bool reportReelMap = ((App)Application.Current).DataServer.ReportConfiguration.GetReportReelMap(printFormatId);

                        ((App)Application.Current).DataServer.ReportConfiguration.SetReportReelMap(printFormatId, CheckBoxReportReelMap.IsChecked == true);

                        Log.Save(Log.LogType.HMI, Log.LogLevel.INFO, this, "SETTINGS_IMAGING_CHANGE", string.Format("Report print reel map changed from {0} to : {1}. Change done by : {2}",
                            reportReelMap,
                            ((App)Application.Current).DataServer.ReportConfiguration.GetReportReelMap(printFormatId),
                            ((App)Application.Current).Configuration.LoggedUser.Name));
                    }

                    if (CheckBoxReportReelTable.IsChecked.Value != ((App)Application.Current).DataServer.ReportConfiguration.GetReportReelTable(printFormatId))
                    {
                        bool reportReelTable = ((App)Application.Current).DataServer.ReportConfiguration.GetReportReelTable(printFormatId);

                        ((App)Application.Current).DataServer.ReportConfiguration.SetReportReelTable(printFormatId, CheckBoxReportReelTable.IsChecked == true);

                        Log.Save(Log.LogType.HMI, Log.LogLevel.INFO, this, "SETTINGS_IMAGING_CHANGE", string.Format("Report print reel table changed from {0} to : {1}. Change done by : {2}",
                            reportReelTable,
                            ((App)Application.Current).DataServer.ReportConfiguration.GetReportReelTable(printFormatId),
                            ((App)Application.Current).Configuration.LoggedUser.Name));
                    }

                    if (CheckBoxReportReelMarkers.IsChecked.Value != ((App)Application.Current).DataServer.ReportConfiguration.GetReportReelMarkers(printFormatId))
                    {
                        bool reportReelMarkers = ((App)Application.Current).DataServer.ReportConfiguration.GetReportReelMarkers(printFormatId);

                        ((App)Application.Current).DataServer.ReportConfiguration.SetReportReelMarkers(printFormatId, CheckBoxReportReelMarkers.IsChecked == true);

                        Log.Save(Log.LogType.HMI, Log.LogLevel.INFO, this, "SETTINGS_IMAGING_CHANGE", string.Format("Report print reel markers changed from {0} to : {1}. Change done by : {2}",
                            reportReelMarkers,
                            ((App)Application.Current).DataServer.ReportConfiguration.GetReportReelMarkers(printFormatId),
                            ((App)Application.Current).Configuration.LoggedUser.Name));
                    }

                    if (CheckBoxReportReelSettings.IsChecked.Value != ((App)Application.Current).DataServer.ReportConfiguration.GetReportReelSettings(printFormatId))
                    {
                        bool reportReelSettings = ((App)Application.Current).DataServer.ReportConfiguration.GetReportReelSettings(printFormatId);

                        ((App)Application.Current).DataServer.ReportConfiguration.SetReportReelSettings(printFormatId, CheckBoxReportReelSettings.IsChecked == true);

                        Log.Save(Log.LogType.HMI, Log.LogLevel.INFO, this, "SETTINGS_IMAGING_CHANGE", string.Format("Report print reel settings changed from {0} to : {1}. Change done by : {2}",
                            reportReelSettings,
                            ((App)Application.Current).DataServer.ReportConfiguration.GetReportReelSettings(printFormatId),
                            ((App)Application.Current).Configuration.LoggedUser.Name));
                    }

                    if (CheckBoxReportDefectTime.IsChecked.Value != ((App)Application.Current).DataServer.ReportConfiguration.GetReportDefectTime(printFormatId))
                    {
                        bool reportDefectTime = ((App)Application.Current).DataServer.ReportConfiguration.GetReportDefectTime(printFormatId);

                        ((App)Application.Current).DataServer.ReportConfiguration.SetReportDefectTime(printFormatId, CheckBoxReportDefectTime.IsChecked == true);

                        Log.Save(Log.LogType.HMI, Log.LogLevel.INFO, this, "SETTINGS_IMAGING_CHANGE", string.Format("Report print defect time changed from {0} to : {1}. Change done by : {2}",
                            reportDefectTime,
                            ((App)Application.Current).DataServer.ReportConfiguration.GetReportDefectTime(printFormatId),
                            ((App)Application.Current).Configuration.LoggedUser.Name));
                    }

                    // Parsed back by name, like the reel direction.
                    if (ComboBoxReportDetailImages.Text != ((App)Application.Current).DataServer.ReportConfiguration.GetReportDetailImages(printFormatId).ToString())
                    {
                        string reportDetailImages = ((App)Application.Current).DataServer.ReportConfiguration.GetReportDetailImages(printFormatId).ToString();

                        ((App)Application.Current).DataServer.ReportConfiguration.SetReportDetailImages(printFormatId, (IndividualReportContentConfiguration.ReportDetailImagesType)Enum.Parse(typeof(IndividualReportContentConfiguration.ReportDetailImagesType), ComboBoxReportDetailImages.Text));

                        Log.Save(Log.LogType.HMI, Log.LogLevel.INFO, this, "SETTINGS_IMAGING_CHANGE", string.Format("Report print detail images changed from {0} to : {1}. Change done by : {2}",
                            reportDetailImages,
                            ((App)Application.Current).DataServer.ReportConfiguration.GetReportDetailImages(printFormatId),
                            ((App)Application.Current).Configuration.LoggedUser.Name));
                    }

                    // With automatic printing on, the selected id ends up as the list's first
                    // entry. An empty or null list gets it added; a different first entry makes
                    // the list cleared down to just the selection; an equal first entry leaves the
                    // list as it is. With nothing selected, ToString throws and the save fails.
                    if (CheckBoxAutomaticPrint.IsChecked.Value)
                    {
                        if (((App)Application.Current).DataServer.ReportConfiguration.AutoPrintConfig == null)
                        {
                            ((App)Application.Current).DataServer.ReportConfiguration.AutoPrintConfig = new List<string>();
                        }

                        // A null list was replaced by an empty one just above, so this branch
                        // covers both cases.
                        if (((App)Application.Current).DataServer.ReportConfiguration.AutoPrintConfig.Count == 0)
                        {
                            ((App)Application.Current).DataServer.ReportConfiguration.AutoPrintConfig.Add(ComboBoxAutoPrint.SelectedItem.ToString());

                            Log.Save(Log.LogType.HMI, Log.LogLevel.INFO, this, "SETTINGS_IMAGING_CHANGE", string.Format("Report print automatic print format id changed from {0} to : {1}. Change done by : {2}",
                                string.Empty,
                                ((App)Application.Current).DataServer.ReportConfiguration.AutoPrintConfig[0],
                                ((App)Application.Current).Configuration.LoggedUser.Name));
                        }
                        else
                        {
                            // Only the first entry is compared, so any further entries stay when
                            // it already matches.
                            if (((App)Application.Current).DataServer.ReportConfiguration.AutoPrintConfig[0] != ComboBoxAutoPrint.SelectedItem.ToString())
                            {
                                string reportAutoPrintConfig = ((App)Application.Current).DataServer.ReportConfiguration.AutoPrintConfig[0];

                                ((App)Application.Current).DataServer.ReportConfiguration.AutoPrintConfig.Clear();

                                ((App)Application.Current).DataServer.ReportConfiguration.AutoPrintConfig.Add(ComboBoxAutoPrint.SelectedItem.ToString());

                                Log.Save(Log.LogType.HMI, Log.LogLevel.INFO, this, "SETTINGS_IMAGING_CHANGE", string.Format("Report print automatic print format id changed from {0} to : {1}. Change done by : {2}",
                                    reportAutoPrintConfig,
                                    ((App)Application.Current).DataServer.ReportConfiguration.AutoPrintConfig[0],
                                    ((App)Application.Current).Configuration.LoggedUser.Name));
                            }
                        }
                    }
                    else
                    {
                        // Switching off clears the list and logs a change from empty to empty,
                        // also when the list was already empty.
                        if (((App)Application.Current).DataServer.ReportConfiguration.AutoPrintConfig != null)
                        {
                            ((App)Application.Current).DataServer.ReportConfiguration.AutoPrintConfig.Clear();

                            Log.Save(Log.LogType.HMI, Log.LogLevel.INFO, this, "SETTINGS_IMAGING_CHANGE", string.Format("Report print automatic print format id changed from {0} to : {1}. Change done by : {2}",
                                string.Empty,
                                string.Empty,
                                ((App)Application.Current).Configuration.LoggedUser.Name));
                        }
                    }


                    // ShowFopTraceWindow is one flag for the whole configuration, not per print
                    // format.
                    if (CheckBoxShowFopTrace.IsChecked.Value != ((App)Application.Current).DataServer.ReportConfiguration.ShowFopTraceWindow)
                    {
                        bool showFopTraceWindow = ((App)Application.Current).DataServer.ReportConfiguration.ShowFopTraceWindow;

                        ((App)Application.Current).DataServer.ReportConfiguration.ShowFopTraceWindow = CheckBoxShowFopTrace.IsChecked == true;

                        Log.Save(Log.LogType.HMI, Log.LogLevel.INFO, this, "SETTINGS_IMAGING_CHANGE", string.Format("Report show fop trace window changed from {0} to : {1}. Change done by : {2}",
                            showFopTraceWindow,
                            ((App)Application.Current).DataServer.ReportConfiguration.ShowFopTraceWindow,
                            ((App)Application.Current).Configuration.LoggedUser.Name));
                    }


                    // The stored rule list is created or emptied, then refilled with new objects
                    // built from each working rule, so the saved order matches the grid order.
                    // This runs on every successful pass, whether or not rules changed, and rule
                    // changes are not logged.
                    if (((App)Application.Current).DataServer.ReportConfiguration.AutoGenerateConfig == null)
                    {
                        ((App)Application.Current).DataServer.ReportConfiguration.AutoGenerateConfig = new List<ReportAutoGenerateConfiguration>();
                    }
                    else
                    {
                        ((App)Application.Current).DataServer.ReportConfiguration.AutoGenerateConfig.Clear();
                    }


                    foreach (var rule in _autoGenerateList)
                    {
                        ((App)Application.Current).DataServer.ReportConfiguration.AutoGenerateConfig.Add(new ReportAutoGenerateConfiguration(rule));
                    }


                    // Reached only when every step above ran without an exception.
                    SettingsChanged = false;
                }
                else
                {
                    // A missing configuration is turned into an exception so that it takes the
                    // same warning and logging path as any other failure.
                    throw new Exception("Settings could not be saved");
                }
            }
            catch (Exception ex)
            {
                // The caption and message come from the window's resources; the message box
                // appears before the error is logged.
                TouchMessageBox.Show(this.FindResource("LID5_ReportSettingsError").ToString(), this.FindResource("LID_HMI_GEN_Warning").ToString(), MessageBoxButton.OK, MessageBoxImage.Warning, false, true, "");

                Log.Save(Log.LogType.HMI, Log.LogLevel.ERROR, this, "REPORT_SETTING_ERROR", ex.ToString());

                return false;
            }

            return true;
        }
    }
}
