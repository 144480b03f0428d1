/*
 * A WPF service window for the rewinder's placement-control settings: ADS address and port, the
 * teach-sensor signal, display update values, placement and handling options, and one row for each
 * visible PLC parameter. When the window loads, Init copies values from the App's
 * PlaceControl.Configuration and Configuration into the controls. The change handlers then set
 * SettingsChanged, but only after _initCompleted is true. SaveSettings compares each control with
 * its configuration value, applies and logs each difference, writes the file and replaces
 * App.PlaceControl with a new instance. The teach button calls Teach(true) when pressed, and
 * Teach(false) on release or when _teachTimer ticks.
 */
namespace SyraTro.SyraTroScreen
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Globalization;
    using System.Text.RegularExpressions;
    using SyraTro.HMI.Utilities;
    using InputMode = SyraTro.HMI.Utilities.InputMode;
    using SyraTro.Misc;
    using SyraTro.Placement;
    using SyraTro.Reel;
    using static ReelCutDlg;
    using Log = Logging.Log;
    using System.Windows.Threading;
    using System.Collections.ObjectModel;

    public partial class ServicePageRewinder : Window
    {
        /// <summary>
        /// Set to true by every change handler once init is done, and cleared by RootGrid_Loaded
        /// and by a SaveSettings run that reaches its end. It is public so the code that owns the
        /// window can read or reset it.
        /// </summary>
        public bool SettingsChanged { get; set; }
        /// <summary>
        /// Stays false while Init fills the controls. Assigning Text, IsChecked or SelectedItem
        /// raises the same events a user edit does, and this flag keeps those events from marking
        /// the settings as changed.
        /// </summary>
        bool _initCompleted;

        /// <summary>
        /// Init clears this list and refills it with each visible parameter. SaveSettings does not
        /// read it; it reaches the parameters through the Tag of each input control in
        /// GridPlcParams.
        /// </summary>
        ObservableCollection<PLCParameter> _plcParametersList;
        public ObservableCollection<PLCParameter> PlcParametersList { get { return _plcParametersList; } set { _plcParametersList = value; } }

        /// <summary>
        /// A one-shot timer that ends a timed teach signal. The press handler enables it, and its
        /// Tick handler disables it again on the first tick.
        /// </summary>
        DispatcherTimer _teachTimer;

        public ServicePageRewinder()
        {
            // InitializeComponent must run first, because the handlers and Init use the named
            // controls it creates.
            InitializeComponent();
            _plcParametersList = new ObservableCollection<PLCParameter>();
            _teachTimer = new DispatcherTimer();
            // The timer starts disabled, so it only runs after a teach press arms it.
            _teachTimer.IsEnabled = false;
            // The Tick handler is attached once, here. Later code only toggles IsEnabled and
            // changes Interval.
            _teachTimer.Tick += _teachTimer_Tick;
            // The interval is in milliseconds: a TeachSignalDuration of 2000 gives 2 s. This reads
            // App.PlaceControl.Configuration, so that object must exist before the window is
            // built. The press handler sets the interval again from the text box.
            _teachTimer.Interval = new TimeSpan(0, 0, 0, 0, ((App)App.Current).PlaceControl.Configuration.TeachSignalDuration);
        }

        private void RootGrid_Loaded(object sender, RoutedEventArgs e)
        {
            // The order matters: clear the flag, reset SettingsChanged, fill the controls, then
            // set the flag. Events raised while Init writes values then leave SettingsChanged
            // false. Init catches its own exceptions, so the flag is set even after a failed fill.
            _initCompleted = false;
            SettingsChanged = false;
            Init();
            _initCompleted = true;
        }

        /// <summary>
        /// One handler for the XAML text boxes and for the PLC parameter text boxes that Init
        /// creates.
        /// </summary>
        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (_initCompleted)
            {
                SettingsChanged = true;
            }
        }

        private void TextBoxSignalDuration_TextChanged(object sender, TextChangedEventArgs e)
        {
            int result;

            // Text that is not an integer, including empty text or "abc", is replaced with "2000".
            // This runs even before init is done.
            if (!int.TryParse(TextBoxSignalDuration.Text, out result))
            {
                // This assignment raises TextChanged again. "2000" parses, so the second call does
                // not replace anything and the chain stops after one more call.
                TextBoxSignalDuration.Text = "2000";
            }

            if (_initCompleted)
            {
                SettingsChanged = true;
            }
        }

        /// <summary>
        /// Init also attaches this handler, and CheckBox_Unchecked, to the check boxes it creates
        /// for BOOL PLC parameters.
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
        /// When FillEnumComboBox sets SelectedItem during Init, this handler also fires, but it is
        /// ignored because _initCompleted is still false.
        /// </summary>
        private void comboBoxPlacementOptions_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_initCompleted)
            {
                SettingsChanged = true;
            }
        }

        void ComboBoxShowReelCutDlg_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_initCompleted)
            {
                SettingsChanged = true;
            }
        }

        /// <summary>
        /// Opens the on-screen keyboard in MarkingPC mode for mouse clicks, but only when the App
        /// configuration has UseTouchpad set.
        /// </summary>
        private void Textbox_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Mouse events raised from touch carry a stylus device whose tablet type is Touch.
            // Returning here leaves those events to Textbox_PreviewTouchUp, so one tap does not
            // open two keyboards.
            if (e.StylusDevice != null && e.StylusDevice.TabletDevice.Type == TabletDeviceType.Touch) return;
            if (_initCompleted)
            {
                TextBox _myTextBox = (TextBox)sender;
                if (((App)App.Current).Configuration.UseTouchpad && _myTextBox != null)
                {
                    TouchKeyboard _touchKeyboard = new TouchKeyboard(InputMode.MarkingPC, _myTextBox.Text);
                    _touchKeyboard.Show();
                    // The text is read back from the keyboard once Show returns. SettingsChanged
                    // is then set to true even if the text is the same as before.
                    _myTextBox.Text = _touchKeyboard.Text;
                    SettingsChanged = true;
                }
            }
        }

        /// <summary>
        /// The touch path does the same as the mouse path, but opens the keyboard with
        /// InputMode.Pad.
        /// </summary>
        private void Textbox_PreviewTouchUp(object sender, TouchEventArgs e)
        {
            if (_initCompleted)
            {
                TextBox _myTextBox = (TextBox)sender;
                if (((App)App.Current).Configuration.UseTouchpad && _myTextBox != null)
                {
                    TouchKeyboard _touchKeyboard = new TouchKeyboard(InputMode.Pad, _myTextBox.Text);
                    _touchKeyboard.Show();
                    _myTextBox.Text = _touchKeyboard.Text;
                    SettingsChanged = true;
                }
            }
        }

        /// <summary>
        /// Pressing the button starts the teach signal. The interval check box is locked while the
        /// button is held or a timed signal runs. The text box value is stored as
        /// TeachSignalDuration before the signal starts. Convert.ToInt32 throws on text that is not
        /// a number, and the catch below handles that like a communication error.
        /// </summary>
        private void ButtonTeachSensor_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                CheckBoxSignalDuration.IsEnabled = false;
                ((App)App.Current).PlaceControl.Configuration.TeachSignalDuration = Convert.ToInt32(TextBoxSignalDuration.Text);
                // Teach(true) is only called when a PlaceControl exists.
                if (((App)App.Current).PlaceControl != null) ((App)App.Current).PlaceControl.Teach(true);
                CheckBoxTeachLED.IsChecked = false;

                // Timed mode needs the interval check box checked and a duration above 0. Example:
                // checked with 1500 means Teach(true) now and Teach(false) from the tick 1.5 s
                // later. The button stays disabled until then, so a second press cannot restart
                // the signal.
                if (CheckBoxSignalDuration.IsChecked.Value && ((App)App.Current).PlaceControl.Configuration.TeachSignalDuration > 0)
                {
                    ButtonTeachSensor.IsEnabled = false;
                    _teachTimer.Interval = new TimeSpan(0, 0, 0, 0, ((App)App.Current).PlaceControl.Configuration.TeachSignalDuration);
                    _teachTimer.IsEnabled = true;
                }
                else _teachTimer.IsEnabled = false;
                
            }
            catch (Exception ex)
            {
                // Any exception in this handler lands here: the LED check box is cleared, the full
                // exception is logged as an alarm, and a message box shows a localized text with
                // the exception message.
                CheckBoxTeachLED.IsChecked = false;
                Log.Save(Log.LogType.Alarm, Log.LogLevel.Exception, this, "PLC Communication", ex.ToString());
                TouchMessageBox.Show(this.FindResource("StringCantEstablishConnectionPlacementControl").ToString() + "\r\n" + ex.Message, this.FindResource("StringMessage").ToString(), MessageBoxButton.OK, MessageBoxImage.Error, false, false, "");
            }
        }

        private void ButtonTeachSensor_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // The interval check box is re-enabled on release only when no timed signal is
                // still running. Otherwise _teachTimer_Tick re-enables it.
                CheckBoxSignalDuration.IsEnabled = !_teachTimer.IsEnabled;
                // Teach(false) is sent here only when the interval check box is unchecked and the
                // timer is off. A null (indeterminate) IsChecked does not equal false, so it skips
                // this branch too.
                if (CheckBoxSignalDuration.IsChecked == false)
                {
                    if (!_teachTimer.IsEnabled)
                    {
                        if (((App)App.Current).PlaceControl != null) ((App)App.Current).PlaceControl.Teach(false);
                        CheckBoxTeachLED.IsChecked = false;
                    }
                }
            }
            catch (Exception ex)
            {
                CheckBoxTeachLED.IsChecked = false;
                Log.Save(Log.LogType.Alarm, Log.LogLevel.Exception, this, "PLC Communication", ex.ToString());
                TouchMessageBox.Show(this.FindResource("StringCantEstablishConnectionPlacementControl").ToString() + "\r\n" + ex.Message, this.FindResource("StringMessage").ToString(), MessageBoxButton.OK, MessageBoxImage.Error, false, false, "");
            }
        }

        /// <summary>
        /// Runs once for each timed signal: it unlocks the button and check box, stops the timer,
        /// and then ends the signal.
        /// </summary>
        private void _teachTimer_Tick(object sender, EventArgs e)
        {
            try
            {
                ButtonTeachSensor.IsEnabled = true;
                CheckBoxSignalDuration.IsEnabled = true;
                // The timer is disabled before Teach(false) is called, so a failure in Teach does
                // not leave it firing again.
                _teachTimer.IsEnabled = false;
                if (((App)App.Current).PlaceControl != null) ((App)App.Current).PlaceControl.Teach(false);
                CheckBoxTeachLED.IsChecked = false;
            }
            catch (Exception ex)
            {
                // Errors here clear the LED check box and show a message; this handler does not
                // log them.
                CheckBoxTeachLED.IsChecked = false;
                TouchMessageBox.Show(this.FindResource("StringCantEstablishConnectionPlacementControl").ToString() + "\r\n" + ex.Message, this.FindResource("StringMessage").ToString(), MessageBoxButton.OK, MessageBoxImage.Error, false, false, "");
            }
        }

        public bool IsValidNetId(string addr)
        {
            // Six numbers from 0 to 255, separated by dots. For example, "5.1.2.3.4.5" matches.
            string pattern = @"^((25[0-5]|2[0-4][0-9]|1[0-9]{2}|[1-9]?[0-9])\.){5}(25[0-5]|2[0-4][0-9]|1[0-9]{2}|[1-9]?[0-9])$";
            // Each group accepts 0 to 255 with no leading zero. "5.1.2.3.4.256" fails on its last
            // group, "05.1.1.1.1.1" fails on its first, and five or seven groups fail because of
            // the anchors and the {5} count.
            Regex isIpAddress = new Regex(pattern);

            bool valid = false;
            // The empty string is rejected before the regex runs. A null address reaches IsMatch,
            // which throws ArgumentNullException.
            if (addr == "")
            {
                valid = false; // cannot be empty
            }
            else
            {
                valid = isIpAddress.IsMatch(addr, 0);
            }
            return valid;
        }

        /// <summary>
        /// Applies each edited field to the in-memory configuration, logs it with the logged-in
        /// user's name, then writes the file and rebuilds PlaceControl. Returns false at the first
        /// invalid field, and that field turns red. Fields handled before it stay changed in memory
        /// but are not written to the file.
        /// </summary>
        /// <summary>
        /// Fills the controls from the placement and screen configurations: ADS address, teach
        /// signal, roll map update, placement options (each combo lists its enum's names), and one
        /// row per visible PLC parameter (a check box for BOOL, a text box otherwise), each with
        /// its parameter in Tag for SaveSettings.
        /// </summary>
        public void Init()
        {
            try
            {
                // If PlaceControl is null, this line throws and the catch at the end logs the
                // error. Any controls filled before that point keep their new values.
                var pc = ((App)App.Current).PlaceControl.Configuration;
                var cfg = ((App)App.Current).Configuration;

                TextBoxNetID.Text = pc.ADSNetId;
                TextBoxPort.Text = pc.ADSPort.ToString();
                CheckBoxSignalDuration.IsChecked = pc.EnableTeachInterval;
                TextBoxSignalDuration.Text = pc.TeachSignalDuration.ToString();
                TextBoxUpdateInterval.Text = cfg.DispUpdateInterval.ToString();
                TextBoxMinDist.Text = cfg.MinRewindDistForUpdate.ToString();

                // Each combo box gets the names of its enum type, with the current value selected.
                // SaveSettings later compares the combo box Text with that value's ToString.
                FillEnumComboBox(ComboBoxShowReelCutDlg, cfg.HowToShowReelCutDlg);
                FillEnumComboBox(ComboBoxHowToPlaceMacu, pc.PlacementHowToVisPlaceMacu);
                FillEnumComboBox(ComboBoxHowToPlaceDefects, pc.PlacementHowToVisPlaceDefects);
                FillEnumComboBox(ComboBoxHowToPlaceArea, pc.PlacementHowToVisPlaceArea);
                FillEnumComboBox(ComboBoxHowToPlaceStart, pc.PlacementHowToPlaceStartInFormat);
                FillEnumComboBox(ComboBoxHowToHandleSkips, pc.PlacementHowToHandleSkips);
                FillEnumComboBox(ComboBoxHowToHandleMacu, pc.PlacementHowToHandleMacu);
                FillEnumComboBox(ComboBoxHowToHandleDefects, pc.PlacementHowToHandleDefects);
                FillEnumComboBox(ComboBoxHowToHandleCutAreas, pc.PlacementHowToHandleCutAreas);
                FillEnumComboBox(ComboBoxHowToStartHandle, pc.PlacementHowToStartHandleInFormat);
                CheckBoxJustVisNoPlace.IsChecked = pc.PlacementJustVisNoPlace;
                CheckBoxAdaptPlaceEnd.IsChecked = pc.PlacementAdaptPlaceEnd;
                CheckBoxAdaptEndHandle.IsChecked = pc.PlacementAdaptEndHandle;

                // The list, children and rows are cleared on each call, so Init can run again (on
                // every Loaded) without duplicating rows. The old controls, with their handlers,
                // leave the grid here.
                _plcParametersList.Clear();
                GridPlcParams.Children.Clear();
                GridPlcParams.RowDefinitions.Clear();
                // The two columns are kept across calls and added only once: labels go in column
                // 0, inputs in column 1.
                if (GridPlcParams.ColumnDefinitions.Count == 0)
                {
                    GridPlcParams.ColumnDefinitions.Add(new ColumnDefinition());
                    GridPlcParams.ColumnDefinitions.Add(new ColumnDefinition());
                }
                if (pc.PLCParameters != null && pc.PLCParameters.ParameterList != null)
                {
                    foreach (PLCParameter parameter in pc.PLCParameters.ParameterList)
                    {
                        // Hidden parameters get no row and no list entry, so SaveSettings never
                        // changes their Value.
                        if (!parameter.IsVisible)
                            continue;
                        _plcParametersList.Add(parameter);
                        GridPlcParams.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                        // The new row is the last one added, so its index is Count - 1: the third
                        // visible parameter gets row 2.
                        int row = GridPlcParams.RowDefinitions.Count - 1;

                        // Name "Speed" with Unit "m/min" gives the label "Speed [m/min]". A null
                        // or empty unit leaves just "Speed".
                        Label label = new Label { Content = parameter.Name + (string.IsNullOrEmpty(parameter.Unit) ? "" : " [" + parameter.Unit + "]") };
                        Grid.SetRow(label, row);
                        GridPlcParams.Children.Add(label);

                        Control input;
                        // The type check is exact and case-sensitive. Every type other than "BOOL"
                        // gets a text box.
                        if (parameter.Type == "BOOL")
                        {
                            // The box is checked only for "True" in any letter case. "1", "yes" or
                            // a null Value show it unchecked. The parameter goes in Tag so
                            // SaveSettings can write the value back.
                            CheckBox checkBox = new CheckBox { Tag = parameter, IsChecked = string.Equals(parameter.Value, "True", StringComparison.OrdinalIgnoreCase) };
                            checkBox.Checked += CheckBox_Checked;
                            checkBox.Unchecked += CheckBox_Unchecked;
                            input = checkBox;
                        }
                        else
                        {
                            // The raw Value string is shown unchanged. The three handlers make
                            // edits set SettingsChanged and open the on-screen keyboard, just like
                            // the XAML text boxes.
                            TextBox textBox = new TextBox { Tag = parameter, Text = parameter.Value, MinWidth = 100 };
                            textBox.TextChanged += TextBox_TextChanged;
                            textBox.PreviewMouseLeftButtonUp += Textbox_PreviewMouseLeftButtonUp;
                            textBox.PreviewTouchUp += Textbox_PreviewTouchUp;
                            input = textBox;
                        }
                        Grid.SetRow(input, row);
                        // The label was not given a column, so it stays in column 0.
                        Grid.SetColumn(input, 1);
                        GridPlcParams.Children.Add(input);
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are only logged. The window stays open and shows whatever was filled so
                // far.
                Log.Save(Log.LogType.Exception, Log.LogLevel.Error, this, "Init", ex.ToString());
            }
        }

        /// <summary>
        /// Lists an enum's names (each value once, aliases left out) and selects the current one,
        /// the text SaveSettings parses back.
        /// </summary>
        private static void FillEnumComboBox(ComboBox comboBox, Enum current)
        {
            // Clearing first lets Init call this again without repeating entries.
            comboBox.Items.Clear();
            // The items are name strings, not enum values. So SelectedItem matches by string, and
            // Text gives a name that Enum.Parse in SaveSettings can read back. A null current
            // makes GetType throw, which Init catches.
            foreach (object value in Enum.GetValues(current.GetType()))
            {
                // Alias members share a value, and GetValues returns that value once per member.
                // Both entries turn into the same ToString text, and this check keeps one of them.
                if (!comboBox.Items.Contains(value.ToString()))
                    comboBox.Items.Add(value.ToString());
            }
            // If current is not a single defined name, for example an undefined number such as 7,
            // its text is not in the list and nothing is selected.
            comboBox.SelectedItem = current.ToString();
        }

        /// <summary>
        /// Each setting is compared as text with its configuration's ToString. A field left
        /// unchanged is not parsed, set or logged, so only edited fields can turn red. The return
        /// value is true only when the end is reached.
        /// </summary>
        public bool SaveSettings()
        {
            // Holds the previous value as text for the "changed from … to …" log entry of
            // whichever setting is being applied.
            string strOld;
            int result;
            try
            {
                // The Net ID is validated only when its text differs from the stored value, so a
                // stored value that IsValidNetId would reject is kept as it is.
                if (TextBoxNetID.Text != ((App)App.Current).PlaceControl.Configuration.ADSNetId)
                {
                    if (IsValidNetId(TextBoxNetID.Text))
                    {
                        strOld = ((App)App.Current).PlaceControl.Configuration.ADSNetId;
                        // A red background from an earlier failed save is reset to white once the
                        // value is accepted.
                        TextBoxNetID.Background = new SolidColorBrush(Colors.White);
                        ((App)App.Current).PlaceControl.Configuration.ADSNetId = TextBoxNetID.Text;
                        Log.Save(Log.LogType.Parameter, Log.LogLevel.Info, this, "PLC Communication", string.Format("AdsNetId changed from {0} to {1} by user {2}", strOld, ((App)App.Current).PlaceControl.Configuration.ADSNetId, ((App)App.Current).Configuration.LoggedUser.Name));
                    }
                    else
                    {
                        // The field turns red and the method returns at once. Later fields are not
                        // processed, and the file is not written.
                        TextBoxNetID.Background = new SolidColorBrush(Colors.Red);
                        return false;
                    }
                }

                // Example: the text "851" equals ADSPort 851 as a string, so it is skipped. " 851"
                // with a space does not match the string, but int.TryParse accepts the leading
                // space and gives 851, so the same number is assigned and logged as a change.
                if (TextBoxPort.Text != ((App)App.Current).PlaceControl.Configuration.ADSPort.ToString())
                {
                    if (int.TryParse(TextBoxPort.Text, out result))
                    {
                        strOld = ((App)App.Current).PlaceControl.Configuration.ADSPort.ToString();
                        TextBoxPort.Background = new SolidColorBrush(Colors.White);
                        ((App)App.Current).PlaceControl.Configuration.ADSPort = result;
                        Log.Save(Log.LogType.Parameter, Log.LogLevel.Info, this, "PLC Communication", string.Format("AdsPort changed from {0} to {1} by user {2}", strOld, ((App)App.Current).PlaceControl.Configuration.ADSPort, ((App)App.Current).Configuration.LoggedUser.Name));
                    }
                    else
                    {
                        TextBoxPort.Background = new SolidColorBrush(Colors.Red);
                        return false;
                    }
                }

                // IsChecked.Value throws InvalidOperationException if the check box is
                // indeterminate (null). The outer catch below handles that.
                if (CheckBoxSignalDuration.IsChecked.Value != ((App)App.Current).PlaceControl.Configuration.EnableTeachInterval)
                {
                    strOld = ((App)App.Current).PlaceControl.Configuration.EnableTeachInterval.ToString();
                    ((App)App.Current).PlaceControl.Configuration.EnableTeachInterval = CheckBoxSignalDuration.IsChecked.Value;
                    Log.Save(Log.LogType.Parameter, Log.LogLevel.Info, this, this.FindResource("StringCommunicationServiceScreenRewinderTitle").ToString(), string.Format(this.FindResource("EnableTeachIntervalChangedFrom").ToString() + " {0} " + this.FindResource("StringTo").ToString() + " {1} " + this.FindResource("StringUpper").ToString() + " {2}", strOld, ((App)App.Current).PlaceControl.Configuration.EnableTeachInterval, ((App)App.Current).Configuration.LoggedUser.Name));
                }

                // Also compared as text. The press handler may already have written this text
                // box's value into TeachSignalDuration, and then no change is logged here.
                if (TextBoxSignalDuration.Text != ((App)App.Current).PlaceControl.Configuration.TeachSignalDuration.ToString())
                {
                    if (int.TryParse(TextBoxSignalDuration.Text, out result))
                    {
                        strOld = ((App)App.Current).PlaceControl.Configuration.TeachSignalDuration.ToString();
                        TextBoxSignalDuration.Background = new SolidColorBrush(Colors.White);
                        ((App)App.Current).PlaceControl.Configuration.TeachSignalDuration = result;
                        Log.Save(Log.LogType.Parameter, Log.LogLevel.Info, this, this.FindResource("StringCommunicationServiceScreenRewinderTitle").ToString(), string.Format(this.FindResource("TeachSignalDurationChangedFrom").ToString() + " {0} " + this.FindResource("StringTo").ToString() + " {1} " + this.FindResource("StringUpper").ToString() + " {2}", strOld, ((App)App.Current).PlaceControl.Configuration.TeachSignalDuration, ((App)App.Current).Configuration.LoggedUser.Name));
                    }
                    else
                    {
                        TextBoxPort.Background = new SolidColorBrush(Colors.Red);
                        return false;
                    }
                }

                // This value and the next one go into the App's own Configuration, not
                // PlaceControl.Configuration.
                if (TextBoxUpdateInterval.Text != ((App)App.Current).Configuration.DispUpdateInterval.ToString())
                {
                    if (int.TryParse(TextBoxUpdateInterval.Text, out result))
                    {
                        strOld = ((App)App.Current).Configuration.DispUpdateInterval.ToString();
                        TextBoxUpdateInterval.Background = new SolidColorBrush(Colors.White);
                        ((App)App.Current).Configuration.DispUpdateInterval = result;
                        Log.Save(Log.LogType.Parameter, Log.LogLevel.Info, this, this.FindResource("StringCommunicationServiceScreenRewinderTitle").ToString(), string.Format(this.FindResource("StringDispUpdateIntervalChangedFrom").ToString() + " {0} " + this.FindResource("StringTo").ToString() + " {1} " + this.FindResource("StringUpper").ToString() + " {2}", strOld, ((App)App.Current).Configuration.DispUpdateInterval, ((App)App.Current).Configuration.LoggedUser.Name));
                    }
                    else
                    {
                        TextBoxUpdateInterval.Background = new SolidColorBrush(Colors.Red);
                        return false;
                    }
                }

                if (TextBoxMinDist.Text != ((App)App.Current).Configuration.MinRewindDistForUpdate.ToString())
                {
                    if (int.TryParse(TextBoxMinDist.Text, out result))
                    {
                        strOld = ((App)App.Current).Configuration.MinRewindDistForUpdate.ToString();
                        TextBoxMinDist.Background = new SolidColorBrush(Colors.White);
                        ((App)App.Current).Configuration.MinRewindDistForUpdate = result;
                        Log.Save(Log.LogType.Parameter, Log.LogLevel.Info, this, this.FindResource("StringCommunicationServiceScreenRewinderTitle").ToString(), string.Format(this.FindResource("StringMinRewindDistForUpdateChangedFrom").ToString() + " {0} " + this.FindResource("StringTo").ToString() + " {1} " + this.FindResource("StringUpper").ToString() + " {2}", strOld, ((App)App.Current).Configuration.MinRewindDistForUpdate, ((App)App.Current).Configuration.LoggedUser.Name));
                    }
                    else
                    {
                        TextBoxMinDist.Background = new SolidColorBrush(Colors.Red);
                        return false;
                    }
                }

                // Enum.Parse reads back a name listed by FillEnumComboBox. If nothing is selected,
                // Text is "" and differs from the stored name, so Enum.Parse throws
                // ArgumentException and the outer catch returns false.
                if (ComboBoxShowReelCutDlg.Text != ((App)App.Current).Configuration.HowToShowReelCutDlg.ToString())
                {
                    strOld = ((App)App.Current).Configuration.HowToShowReelCutDlg.ToString();
                    ((App)App.Current).Configuration.HowToShowReelCutDlg = (ReelCutDlgShowMode)Enum.Parse(typeof(ReelCutDlgShowMode), ComboBoxShowReelCutDlg.Text);
                    Log.Save(Log.LogType.Parameter, Log.LogLevel.Info, this, this.FindResource("StringCommunicationServiceScreenRewinderTitle").ToString(), string.Format( this.FindResource("StringHowToShowReelCutDlgChngedFrom").ToString() + " '{0}' " + this.FindResource("StringTo").ToString() + " '{1}' " + this.FindResource("StringUpper").ToString() + " '{2}'", strOld, ((App)App.Current).Configuration.HowToShowReelCutDlg, ((App)App.Current).Configuration.LoggedUser.Name));
                }

                // The switch uses the runtime type name, so only exact CheckBox and TextBox
                // instances are handled. The Label in each row matches neither case and is
                // skipped.
                foreach (UIElement _uiElement in GridPlcParams.Children)
                {
                    switch (_uiElement.GetType().Name)
                    {
                        case "CheckBox":
                            CheckBox _checkBox = (CheckBox)_uiElement;
                            PLCParameter _checkboxTag = (PLCParameter)_checkBox.Tag;
                            // IsChecked.ToString() gives "True" or "False", which Init reads back
                            // with a case-insensitive compare.
                            _checkboxTag.Value = _checkBox.IsChecked.ToString();
                            break;

                        case "TextBox":
                            TextBox _textBox = (TextBox)_uiElement;
                            PLCParameter _textBoxTag = (PLCParameter)(_textBox.Tag);
                            // Only "UDINT" and "REAL" text is parsed and written back. Text boxes
                            // of other types keep their Value as it was.
                            switch (_textBoxTag.Type)
                            {
                                case "UDINT":
                                    int _uintVar = 0;
                                    // The text is parsed as an int in the current culture. On
                                    // success the number is written back in normal form to both
                                    // Value and the box: "+042" becomes "42".
                                    if (int.TryParse(_textBox.Text, out _uintVar))
                                    {
                                        _textBoxTag.Value = _uintVar.ToString();
                                        _textBox.Background = new SolidColorBrush(Colors.White);
                                        _textBox.Text = _textBoxTag.Value;
                                    }
                                    else
                                    {
                                        // An unparsable row turns red and keeps its old Value. The
                                        // loop goes on, and the save is not stopped by it.
                                        _textBox.Background = new SolidColorBrush(Colors.Red);
                                    }
                                    break;

                                case "REAL":
                                    double _realVar = 0;
                                    // The invariant culture needs "." as the decimal point. "1.5"
                                    // parses, while "1,5" fails, because NumberStyles.Float has no
                                    // thousands separator, and the row turns red.
                                    if (double.TryParse(_textBox.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out _realVar))
                                    {
                                        // ToString uses the current culture, so in a comma-decimal
                                        // culture 1.5 gives "1,5". The Replace stores "1.5", the
                                        // form that parsing above accepts.
                                        _textBoxTag.Value = _realVar.ToString().Replace(",", ".");
                                        _textBox.Background = new SolidColorBrush(Colors.White);
                                        _textBox.Text = _textBoxTag.Value;
                                    }
                                    else
                                    {
                                        _textBox.Background = new SolidColorBrush(Colors.Red);
                                    }
                                    break;
                            }
                            break;
                    }
                }

                // The remaining options follow the same pattern: compare text with the stored
                // value's name, parse the combo box Text (or read IsChecked.Value), assign it,
                // then log the old value, new value and user name.
                if (ComboBoxHowToPlaceMacu.Text != ((App)App.Current).PlaceControl.Configuration.PlacementHowToVisPlaceMacu.ToString())
                {
                    strOld = ((App)App.Current).PlaceControl.Configuration.PlacementHowToVisPlaceMacu.ToString();
                    ((App)App.Current).PlaceControl.Configuration.PlacementHowToVisPlaceMacu = (MacuVisPlaceMode)Enum.Parse(typeof(MacuVisPlaceMode), ComboBoxHowToPlaceMacu.Text);
                    Log.Save(Log.LogType.Parameter, Log.LogLevel.Info, this, this.FindResource("StringCommunicationServiceScreenRewinderTitle").ToString(), String.Format(this.FindResource("StringHowToVisPlaceMacuChangedFrom").ToString() + " {0} " + this.FindResource("StringTo").ToString() + " {1} " + this.FindResource("StringUpper").ToString() + " {2}", strOld, ((App)App.Current).PlaceControl.Configuration.PlacementHowToVisPlaceMacu, ((App)App.Current).Configuration.LoggedUser.Name));
                }

                if (ComboBoxHowToPlaceDefects.Text != ((App)App.Current).PlaceControl.Configuration.PlacementHowToVisPlaceDefects.ToString())
                {
                    strOld = ((App)App.Current).PlaceControl.Configuration.PlacementHowToVisPlaceDefects.ToString();
                    ((App)App.Current).PlaceControl.Configuration.PlacementHowToVisPlaceDefects = (DefectVisPlaceMode)Enum.Parse(typeof(DefectVisPlaceMode), ComboBoxHowToPlaceDefects.Text);
                    Log.Save(Log.LogType.Parameter, Log.LogLevel.Info, this, this.FindResource("StringCommunicationServiceScreenRewinderTitle").ToString(), String.Format(this.FindResource("StringHowToVisPlaceDefectsChangedFrom").ToString() + " {0} " + this.FindResource("StringTo").ToString() + " {1} " + this.FindResource("StringUpper").ToString() + " {2}", strOld, ((App)App.Current).PlaceControl.Configuration.PlacementHowToVisPlaceDefects, ((App)App.Current).Configuration.LoggedUser.Name));
                }

                if (ComboBoxHowToPlaceArea.Text != ((App)App.Current).PlaceControl.Configuration.PlacementHowToVisPlaceArea.ToString())
                {
                    strOld = ((App)App.Current).PlaceControl.Configuration.PlacementHowToVisPlaceArea.ToString();
                    ((App)App.Current).PlaceControl.Configuration.PlacementHowToVisPlaceArea = (AreaVisPlaceMode)Enum.Parse(typeof(AreaVisPlaceMode), ComboBoxHowToPlaceArea.Text);
                    Log.Save(Log.LogType.Parameter, Log.LogLevel.Info, this, this.FindResource("StringCommunicationServiceScreenRewinderTitle").ToString(), String.Format(this.FindResource("StringHowToVisPlaceAreaChangedFrom").ToString() + " {0} " + this.FindResource("StringTo").ToString() + " {1} " + this.FindResource("StringUpper").ToString() + " {2}", strOld, ((App)App.Current).PlaceControl.Configuration.PlacementHowToVisPlaceArea, ((App)App.Current).Configuration.LoggedUser.Name));
                }

                if (CheckBoxJustVisNoPlace.IsChecked.Value != ((App)App.Current).PlaceControl.Configuration.PlacementJustVisNoPlace)
                {
                    strOld = ((App)App.Current).PlaceControl.Configuration.PlacementJustVisNoPlace.ToString();
                    ((App)App.Current).PlaceControl.Configuration.PlacementJustVisNoPlace = CheckBoxJustVisNoPlace.IsChecked.Value;
                    Log.Save(Log.LogType.Parameter, Log.LogLevel.Info, this, this.FindResource("StringCommunicationServiceScreenRewinderTitle").ToString(), String.Format(this.FindResource("StringEnableVisPlaceChangedFrom").ToString() + " {0} " + this.FindResource("StringTo").ToString() + " {1} " + this.FindResource("StringUpper").ToString() + " {2}", strOld, ((App)App.Current).PlaceControl.Configuration.PlacementJustVisNoPlace, ((App)App.Current).Configuration.LoggedUser.Name));
                }

                // The start-in-format placement option and the start-handle option (at the end)
                // both parse into ReelData.PosInFormatMode.
                if (ComboBoxHowToPlaceStart.Text != ((App)App.Current).PlaceControl.Configuration.PlacementHowToPlaceStartInFormat.ToString())
                {
                    strOld = ((App)App.Current).PlaceControl.Configuration.PlacementHowToPlaceStartInFormat.ToString();
                    ((App)App.Current).PlaceControl.Configuration.PlacementHowToPlaceStartInFormat = (ReelData.PosInFormatMode)Enum.Parse(typeof(ReelData.PosInFormatMode), ComboBoxHowToPlaceStart.Text);
                    Log.Save(Log.LogType.Parameter, Log.LogLevel.Info, this, this.FindResource("StringCommunicationServiceScreenRewinderTitle").ToString(), String.Format(this.FindResource("StringHowToPlaceStartChangedFrom").ToString() + " {0} " + this.FindResource("StringTo").ToString() + " {1} " + this.FindResource("StringUpper").ToString() + " {2}", strOld, ((App)App.Current).PlaceControl.Configuration.PlacementHowToPlaceStartInFormat, ((App)App.Current).Configuration.LoggedUser.Name));
                }

                if (CheckBoxAdaptPlaceEnd.IsChecked.Value != ((App)App.Current).PlaceControl.Configuration.PlacementAdaptPlaceEnd)
                {
                    strOld = ((App)App.Current).PlaceControl.Configuration.PlacementAdaptPlaceEnd.ToString();
                    ((App)App.Current).PlaceControl.Configuration.PlacementAdaptPlaceEnd = CheckBoxAdaptPlaceEnd.IsChecked.Value;
                    Log.Save(Log.LogType.Parameter, Log.LogLevel.Info, this, this.FindResource("StringCommunicationServiceScreenRewinderTitle").ToString(), String.Format(this.FindResource("StringPlaceAdaptEndChangedFrom").ToString() + " {0} " + this.FindResource("StringTo").ToString() + " {1} " + this.FindResource("StringUpper").ToString() + " {2}", strOld, ((App)App.Current).PlaceControl.Configuration.PlacementAdaptPlaceEnd, ((App)App.Current).Configuration.LoggedUser.Name));
                }

                if (ComboBoxHowToHandleSkips.Text != ((App)App.Current).PlaceControl.Configuration.PlacementHowToHandleSkips.ToString())
                {
                    strOld = ((App)App.Current).PlaceControl.Configuration.PlacementHowToHandleSkips.ToString();
                    ((App)App.Current).PlaceControl.Configuration.PlacementHowToHandleSkips = (SkipMode)Enum.Parse(typeof(SkipMode), ComboBoxHowToHandleSkips.Text);
                    Log.Save(Log.LogType.Parameter, Log.LogLevel.Info, this, this.FindResource("StringCommunicationServiceScreenRewinderTitle").ToString(), String.Format(this.FindResource("StringHowToHandleSkipsChangedFrom").ToString() + " {0} " + this.FindResource("StringTo").ToString() + " {1} " + this.FindResource("StringFrom").ToString() + " {2}", strOld, ((App)App.Current).PlaceControl.Configuration.PlacementHowToHandleSkips, ((App)App.Current).Configuration.LoggedUser.Name));
                }

                if (ComboBoxHowToHandleMacu.Text != ((App)App.Current).PlaceControl.Configuration.PlacementHowToHandleMacu.ToString())
                {
                    strOld = ((App)App.Current).PlaceControl.Configuration.PlacementHowToHandleMacu.ToString();
                    ((App)App.Current).PlaceControl.Configuration.PlacementHowToHandleMacu = (MacuHandlingMode)Enum.Parse(typeof(MacuHandlingMode), ComboBoxHowToHandleMacu.Text);
                    Log.Save(Log.LogType.Parameter, Log.LogLevel.Info, this, this.FindResource("StringCommunicationServiceScreenRewinderTitle").ToString(), String.Format(this.FindResource("StringPlacementHowToHandleMacuChangedFrom").ToString() + " {0} " + this.FindResource("StringTo").ToString() + " {1} " + this.FindResource("StringFrom").ToString() + " {2}", strOld, ((App)App.Current).PlaceControl.Configuration.PlacementHowToHandleMacu, ((App)App.Current).Configuration.LoggedUser.Name));
                }

                if (ComboBoxHowToHandleDefects.Text != ((App)App.Current).PlaceControl.Configuration.PlacementHowToHandleDefects.ToString())
                {
                    strOld = ((App)App.Current).PlaceControl.Configuration.PlacementHowToHandleDefects.ToString();
                    ((App)App.Current).PlaceControl.Configuration.PlacementHowToHandleDefects = (DefectHandlingMode)Enum.Parse(typeof(DefectHandlingMode), ComboBoxHowToHandleDefects.Text);
                    Log.Save(Log.LogType.Parameter, Log.LogLevel.Info, this, this.FindResource("StringCommunicationServiceScreenRewinderTitle").ToString(), String.Format(this.FindResource("StringPlacementHowToHandleDefectsChangedFrom").ToString() + " {0} " + this.FindResource("StringTo").ToString() + " {1} " + this.FindResource("StringUpper").ToString() + " {2}", strOld, ((App)App.Current).PlaceControl.Configuration.PlacementHowToHandleDefects, ((App)App.Current).Configuration.LoggedUser.Name));
                }

                if (ComboBoxHowToHandleCutAreas.Text != ((App)App.Current).PlaceControl.Configuration.PlacementHowToHandleCutAreas.ToString())
                {
                    strOld = ((App)App.Current).PlaceControl.Configuration.PlacementHowToHandleCutAreas.ToString();
                    ((App)App.Current).PlaceControl.Configuration.PlacementHowToHandleCutAreas = (CutAreaHandlingMode)Enum.Parse(typeof(CutAreaHandlingMode), ComboBoxHowToHandleCutAreas.Text);
                    Log.Save(Log.LogType.Parameter, Log.LogLevel.Info, this, this.FindResource("StringCommunicationServiceScreenRewinderTitle").ToString(), String.Format(this.FindResource("StringPlacementHowToHandleCutAreasChangedFrom").ToString() + " {0} " + this.FindResource("StringTo").ToString() + " {1} " + this.FindResource("StringUpper").ToString() + " {2}", strOld, ((App)App.Current).PlaceControl.Configuration.PlacementHowToHandleCutAreas, ((App)App.Current).Configuration.LoggedUser.Name));
                }

                if (ComboBoxHowToStartHandle.Text != ((App)App.Current).PlaceControl.Configuration.PlacementHowToStartHandleInFormat.ToString())
                {
                    strOld = ((App)App.Current).PlaceControl.Configuration.PlacementHowToStartHandleInFormat.ToString();
                    ((App)App.Current).PlaceControl.Configuration.PlacementHowToStartHandleInFormat = (ReelData.PosInFormatMode)Enum.Parse(typeof(ReelData.PosInFormatMode), ComboBoxHowToStartHandle.Text);
                    Log.Save(Log.LogType.Parameter, Log.LogLevel.Info, this, this.FindResource("StringCommunicationServiceScreenRewinderTitle").ToString(), String.Format(this.FindResource("StringPlacementHowToStartHandleChangedFrom").ToString() + " {0} " + this.FindResource("StringTo").ToString() + " {1} " + this.FindResource("StringUpper").ToString() + " {2}", strOld, ((App)App.Current).PlaceControl.Configuration.PlacementHowToStartHandleInFormat, ((App)App.Current).Configuration.LoggedUser.Name));
                }

                if (CheckBoxAdaptEndHandle.IsChecked.Value != ((App)App.Current).PlaceControl.Configuration.PlacementAdaptEndHandle)
                {
                    strOld = ((App)App.Current).PlaceControl.Configuration.PlacementAdaptEndHandle.ToString();
                    ((App)App.Current).PlaceControl.Configuration.PlacementAdaptEndHandle = CheckBoxAdaptEndHandle.IsChecked.Value;
                    Log.Save(Log.LogType.Parameter, Log.LogLevel.Info, this, this.FindResource("StringCommunicationServiceScreenRewinderTitle").ToString(), String.Format(this.FindResource("StringPlacementAdaptEndHandleChangedFrom").ToString() + " {0} " + this.FindResource("StringTo").ToString() + " {1} " + this.FindResource("StringUpper").ToString() + " {2}", strOld, ((App)App.Current).PlaceControl.Configuration.PlacementAdaptEndHandle, ((App)App.Current).Configuration.LoggedUser.Name));
                }
                // Persists the applied values and then swaps in a new PlaceControl. A failure
                // while saving or building the new instance goes to the catch below.
                try
                {
                    // The file is written only when both PlaceControl and its Configuration exist.
                    // Even when it is skipped, a new instance is still created.
                    if (((App)App.Current).PlaceControl != null)
                    {
                        if (((App)App.Current).PlaceControl.Configuration != null)
                        {
                            ((App)App.Current).PlaceControl.Configuration.SaveConfigToFile(false);
                        }
                    }
                    // The App keeps its current instance until this constructor returns, because
                    // the assignment happens only after that.
                    PlaceControl instance = new PlaceControl();
                    ((App)App.Current).PlaceControl = instance;
                }
                catch (Exception ex)
                {
                    ((App)App.Current).PlaceControl.Configuration.BackupConfigFile();
                    ((App)App.Current).PlaceControl.Configuration.LoadConfigFromFile();
                    // After the catch backs up and reloads the config file through the current
                    // instance, the error is logged as an alarm and shown, and the method returns
                    // false.
                    Log.Save(Log.LogType.Alarm, Log.LogLevel.Exception, this, this.FindResource("StringCouldNotConnectToPlacementScreenTitle").ToString(), ex.ToString());
                    TouchMessageBox.Show(this.FindResource("StringCouldNotConnectRewinder").ToString() + "\r\n" + ex.Message, this.FindResource("StringMessage").ToString(), MessageBoxButton.OK, MessageBoxImage.Exclamation, false, false, "");
                    return false;
                }
                // SettingsChanged is cleared only here, so every false return leaves it as it was.
                SettingsChanged = false;
            }
            catch (Exception ex)
            {
                // Any other exception ends up here, such as a failed Enum.Parse, an indeterminate
                // check box or a missing resource. Values applied in memory before the exception
                // stay applied, but the file is not written.
                TouchMessageBox.Show(this.FindResource("StringCommunicationServiceScreenRewinderTitle").ToString() + "\r\n" + ex.Message, this.FindResource("StringCommunicationServiceScreenRewinderTitle").ToString(), MessageBoxButton.OK, MessageBoxImage.Error, false, false, "");
                Log.Save(Log.LogType.Alarm, Log.LogLevel.Exception, this, "StringCommunicationServiceScreenRewinderTitle", ex.ToString());
                return false;
            }
            // Reached only after the file was saved (when a configuration exists) and the new
            // PlaceControl was created.
            return true;
        }
    }
}
