/*
 * A WPF settings window lets a user view and edit the screen configuration. It covers language,
 * unit, date and time formats, statistics, station names, the data server address, the touch
 * keyboard and the serial barcode scanner. RootGrid_Loaded calls Init, which copies values from
 * the application's Configuration, DataServer and BarcodeReader into the controls. The change
 * handlers then set SettingsChanged, but only once _initCompleted is true. SaveSettings compares
 * each control with the stored value and writes back the ones that differ, logging each change
 * with the logged-in user's name. When the serial or address values change, it reopens the barcode
 * reader and runs the data server reconnect command.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Diagnostics;
using System.Linq;
using System.Windows.Media;
using SyraTro.Commands;
using SyraTro.Logging;
using SyraTro.HMI.Utilities;
using System.IO.Ports;
using System.IO;
using System.Text.RegularExpressions;
using SyraTro.Data.Query;
using System.Windows.Threading;
using SyraTro.SyraTroScreen.EventArguments;
using SyraTro.Misc;

namespace SyraTro.SyraTroScreen
{
    /// <summary>
    /// Logique d'interaction pour ServicePageSettings.xaml
    /// </summary>
    public partial class ServicePageSettings : Window
    {
        /// <summary>
        /// Stays false while Init fills the controls, so the TextChanged, SelectionChanged and
        /// Checked events raised by that filling do not count as user edits.
        /// </summary>
        private bool _initCompleted;

        /// <summary>
        /// Only builds the XAML controls; they are filled later by Init from RootGrid_Loaded, once
        /// the grid has loaded.
        /// </summary>
        public ServicePageSettings()
        {
            InitializeComponent();
        }

        #region Properties

        /// <summary>
        /// Set true by any edit after initialisation. Reset to false when the grid loads and at the
        /// end of a SaveSettings run that passes validation without an exception.
        /// </summary>
        public bool SettingsChanged
        { get; set; }
        #endregion //Properties


        #region Events
        /// <summary>
        /// The order matters: the flag is cleared before Init and set only after it, so every value
        /// Init writes into a control leaves SettingsChanged false.
        /// </summary>
        private void RootGrid_Loaded(object sender, RoutedEventArgs e)
        {
            _initCompleted = false;
            SettingsChanged = false;
            Init();
            _initCompleted = true;
        }

        /// <summary>
        /// Shared by the text boxes; text written by Init is ignored because _initCompleted is
        /// still false then.
        /// </summary>
        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (_initCompleted)
            {
                SettingsChanged = true;
            }
        }

        /// <summary>
        /// A touch tap also raises a promoted mouse event whose StylusDevice belongs to a touch
        /// tablet. Returning early leaves touch taps to Textbox_PreviewTouchUp, so one tap opens
        /// the on-screen keyboard once.
        /// </summary>
        private void Textbox_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (e.StylusDevice != null && e.StylusDevice.TabletDevice.Type == TabletDeviceType.Touch) return;
            if (_initCompleted)
            {
                TextBox tbox = (TextBox)sender;
                if (((App)Application.Current).Configuration.UseTouchpad)
                {
                    if (tbox != null)
                    {
                        // The keyboard starts with the box's current text. After Show returns, the
                        // box receives touchinput.Text and SettingsChanged is set even when the
                        // text came back unchanged.
                        TouchKeyboard touchinput = new TouchKeyboard(SyraTro.HMI.Utilities.InputMode.Any, tbox.Text) { };
                        touchinput.Show();
                        tbox.Text = touchinput.Text;
                        SettingsChanged = true;
                    }

                }
            }
        }
        /// <summary>
        /// Same path as the mouse handler, but for touch input, so no stylus check is needed here.
        /// The keyboard opens only when the configuration enables the touchpad and initialisation
        /// has finished.
        /// </summary>
        private void Textbox_PreviewTouchUp(object sender, TouchEventArgs e)
        {
            if (_initCompleted)
            {
                TextBox tbox = (TextBox)sender;
                if (((App)Application.Current).Configuration.UseTouchpad)
                {
                    if (tbox != null)
                    {
                        TouchKeyboard touchinput = new TouchKeyboard(SyraTro.HMI.Utilities.InputMode.Any, tbox.Text) { };
                        touchinput.Show();
                        tbox.Text = touchinput.Text;
                        SettingsChanged = true;
                    }

                }
            }
        }




        /// <summary>
        /// Shared by the combo boxes; Init's own selection of entry 0 is ignored because the flag
        /// is still false then.
        /// </summary>
        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_initCompleted)
            {
                SettingsChanged = true;
            }
        }

        /// <summary>
        /// Shared by several check boxes, so whichever one is checked, the align button is only
        /// shown when the touch keyboard box is checked and GetValidEloProcPath returns a non-empty
        /// path.
        /// </summary>
        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            if (_initCompleted)
            {
                SettingsChanged = true;
            }
            if (CheckBoxUseTouchkeyboard.IsChecked.Value)
            {
                if (((App)Application.Current).GetValidEloProcPath() != "")
                {
                    ButtonTouchAlign.Visibility = Visibility.Visible;
                }
            }
        }
        /// <summary>
        /// Hidden rather than Collapsed keeps the button's layout space. It is hidden only when the
        /// touch keyboard box itself is unchecked.
        /// </summary>
        private void CheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            if (_initCompleted)
            {
                SettingsChanged = true;
            }
            if (CheckBoxUseTouchkeyboard.IsChecked.Value == false)
            {
                ButtonTouchAlign.Visibility = Visibility.Hidden;
            }

        }
        /// <summary>
        /// The path is queried again at click time, so a path that has become empty since Init
        /// simply does nothing.
        /// </summary>
        private void ButtonTouchAlign_Click(object sender, RoutedEventArgs e)
        {
            var value = ((App)Application.Current).GetValidEloProcPath();
            if (value != "")
            {
                // The page does not wait for the started program and keeps no handle to it after
                // this method.
                Process proc = new Process();

                // GetFullPath resolves a relative path against the process's current working
                // directory before starting it.
                proc.StartInfo.FileName = Path.GetFullPath(value);
                proc.Start();


            }
            

        }
        #endregion //Events


        #region Private members
        /// <summary>
        /// returns whether an IP address is valid or not
        /// </summary>
        /// <param name="addr">string that contains a valid or nonvalid IP address</param>
        /// <returns>true = valid, false = non valid</returns>
        private bool IsValidIP(string addr)
        {
            string pattern = @"^([01]?\d\d?|2[0-4]\d|25[0-5])\.([01]?\d\d?|2[0-4]\d|25[0-5])\.([01]?\d\d?|2[0-4]\d|25[0-5])\.([01]?\d\d?|2[0-4]\d|25[0-5])$";
            Regex check = new Regex(pattern);
            //empty string is not valid
            bool valid = false;
            if (addr == "")
            {
                valid = false;
            }
            else
            {
                //use IsMatch() to verify
                valid = check.IsMatch(addr, 0);

            }
            return valid;
        }
        #endregion //Private members

        #region Handlers
        /// <summary>
        /// BeginInvoke queues the label update on the window's dispatcher without blocking the
        /// sender, so it works whatever thread raises the event; WPF controls may only be changed
        /// on their own dispatcher thread.
        /// </summary>
        protected void BarcodeReader_BarcodeReceivedEvent(object sender, BarcodeReceivedEventArgs e)
        {
            Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
            {
                this.LabelBarcodeText.Content = e.Barcode;
            }));
        }
        #endregion //Handlers
        #region Public members

        /// <summary>
        /// Fills the controls from the screen and data server configurations. Each combo box
        /// starts with the current value as entry 0 (SaveSettings keeps the value for entry 0),
        /// followed by the values that can be chosen.
        /// </summary>
        public void Init()
        {
            // Any exception is logged and stops filling, so controls after the failing step keep
            // their XAML defaults.
            try
            {
                Configuration cfg = ((App)Application.Current).Configuration;
                // With LanguageKey en the items become en, en, de and en is selected. The current
                // value appears twice, and SaveSettings treats index 0 as keep.
                FillComboBox(ComboBoxLanguage, cfg.LanguageKey, new[] { "en", "de" });
                FillComboBox(ComboBoxUnit, cfg.Unit, new[] { "ppm", "part/billion" });
                // These are .NET custom format strings. They are stored exactly as shown, because
                // their case carries meaning (MM is month, mm is minute).
                FillComboBox(ComboBoxDateNotation, cfg.DateFormat, new[] { "dd.MM.yyyy", "dd/MM/yyyy", "MM/dd/yyyy", "yyyy-MM-dd" });
                FillComboBox(ComboBoxTimeNotation, cfg.TimeFormat, new[] { "HH:mm:ss", "HH:mm:ss.fff", "hh:mm:ss tt" });
                CheckBoxIsUseStatistics.IsChecked = cfg.IsUsesStatistics;

                TextBoxStationname1.Text = cfg.EditStationName;
                TextBoxStationname2.Text = cfg.RewindStationName;
                TextBoxStationname3.Text = cfg.ProtocolViewerStationName;
                TextBoxStationname4.Text = cfg.ReportStationName;

                DataQuery dataServer = ((App)Application.Current).DataServer;
                // Each link of the chain is checked. With no data server or no location entry, the
                // IP and port boxes keep their XAML content.
                if (dataServer != null && dataServer.Configuration != null && dataServer.Configuration.DataServerLocationInfoList != null && dataServer.Configuration.DataServerLocationInfoList.Count > 0)
                {
                    // Only the first entry of Values is shown; SaveSettings reads and edits the
                    // same first entry.
                    TextBoxDataserverIP.Text = dataServer.Configuration.DataServerLocationInfoList.Values.ElementAt(0).IP;
                    TextBoxDataserverPort.Text = dataServer.Configuration.DataServerLocationInfoList.Values.ElementAt(0).Port.ToString();
                }

                CheckBoxUseTouchkeyboard.IsChecked = cfg.UseTouchpad;
                // Same rule as the check box handlers: visible only when the touchpad is used and
                // a non-empty path is returned.
                ButtonTouchAlign.Visibility = (cfg.UseTouchpad && ((App)Application.Current).GetValidEloProcPath() != "") ? Visibility.Visible : Visibility.Hidden;

                CheckBoxEnableBarcodeScanner.IsChecked = cfg.EnableBarcodeReader;
                // The configured port is entry 0 even if it is not among the names GetPortNames
                // currently reports.
                FillComboBox(ComboBoxPort, cfg.BarcodePortName, SerialPort.GetPortNames());
                // ToString gives the same text SaveSettings later compares with, so an unchanged
                // baud rate is recognised.
                FillComboBox(ComboBoxBaudrate, cfg.BarcodeBaudRate.ToString(), new[] { "1200", "2400", "4800", "9600", "19200", "38400", "57600", "115200" });
                // Enum names are offered so that Enum.Parse in SaveSettings can turn the chosen
                // text back into the enum value.
                FillComboBox(ComboBoxParity, cfg.BarcodeParity.ToString(), Enum.GetNames(typeof(Parity)));
                FillComboBox(ComboBoxDataBits, cfg.BarcodeDataBits.ToString(), new[] { "7", "8" });
                FillComboBox(ComboBoxStopBits, cfg.BarcodeStopBits.ToString(), Enum.GetNames(typeof(StopBits)));
                FillComboBox(ComboBoxHandshake, cfg.BarcodeHandshake.ToString(), Enum.GetNames(typeof(Handshake)));

                // Scanned codes are shown in LabelBarcodeText while the page is open.
                if (((App)Application.Current).BarcodeReader != null)
                {
                    ((App)Application.Current).BarcodeReader.BarcodeReceivedEvent -= BarcodeReader_BarcodeReceivedEvent;
                    ((App)Application.Current).BarcodeReader.BarcodeReceivedEvent += BarcodeReader_BarcodeReceivedEvent;
                }
            }
            catch (Exception ex)
            {
                // Logged with the method name; no message is shown to the user here.
                Log.Save(Log.LogType.Exception, Log.LogLevel.Error, this, "Init", ex.ToString());
            }
        }

        /// <summary>
        /// Clears the list, adds the current value first, then every choice, and selects index 0.
        /// If choices is empty, only the current value is listed.
        /// </summary>
        private static void FillComboBox(ComboBox comboBox, string current, string[] choices)
        {
            comboBox.Items.Clear();
            comboBox.Items.Add(current);
            foreach (string choice in choices)
                comboBox.Items.Add(choice);
            // This selection raises SelectionChanged, which is ignored because Init runs while
            // _initCompleted is false.
            comboBox.SelectedIndex = 0;
        }

   
        /// <summary>
        /// Save the settings on closing the settings menu
        /// </summary>
        public bool SaveSettings()
        {
            // Sections run in order: language, unit, date and time, statistics, data server with
            // barcode, station names, touch keyboard. Each changed value is applied at once, so an
            // early return false leaves the earlier sections already stored. The later sections
            // stay unsaved, and SettingsChanged keeps its value.
            try
            {
                #region language
                // Index 0 is the current value, so nothing is written. Picking a choice equal to
                // the current key is also skipped by the lower-case comparison below.
                if (ComboBoxLanguage.SelectedIndex != 0)
                {
                    if (ComboBoxLanguage.Text.ToLower() != ((App)Application.Current).Configuration.LanguageKey)
                    {
                        // The message is shown before the new key is stored. Its text comes from
                        // the window's resources.
                        TouchMessageBox.Show(this.FindResource("txErrEnglishLanguage").ToString(), this.FindResource("txEnglish").ToString(), MessageBoxButton.OK, MessageBoxImage.Information);

                        string oldMessage = ((App)Application.Current).Configuration.LanguageKey;
                        ((App)Application.Current).Configuration.LanguageKey = ComboBoxLanguage.Text.ToLower();

                        // The user name comes from Configuration.LoggedUser. If that property is
                        // null, the access throws and the catch block reports the save as failed.
                        Log.Save(Log.LogType.Setting, Log.LogLevel.Information, this, "SaveSettings", String.Format("Language was changed from {0} to {1} by {2}", oldMessage, ((App)Application.Current).Configuration.LanguageKey, ((App)Application.Current).Configuration.LoggedUser.Name));
                    }
                }
                #endregion

                #region Unit
                // Compared and stored in lower case, like the language key.
                if (ComboBoxUnit.SelectedIndex != 0)
                {
                    if (ComboBoxUnit.Text.ToLower() != ((App)Application.Current).Configuration.Unit)
                    {
                        string oldUnit = ((App)Application.Current).Configuration.Unit;
                        ((App)Application.Current).Configuration.Unit = ComboBoxUnit.Text.ToLower();

                        Log.Save(Log.LogType.Setting, Log.LogLevel.Information, this, "SaveSettings", String.Format("Unit was changed from {0} to {1} by {2}", oldUnit, ((App)Application.Current).Configuration.Unit, ((App)Application.Current).Configuration.LoggedUser.Name));
                        // UnitDividers.Unit receives the new unit too, so it and the configuration
                        // hold the same value.
                        UnitDividers.Unit = ((App)Application.Current).Configuration.Unit;
                    }
                }
                #endregion
                #region Date
                if (ComboBoxDateNotation.SelectedIndex != 0)
                {
                    // Compared without ToLower because format strings are case sensitive;
                    // dd/MM/yyyy and dd/mm/yyyy are different formats.
                    if (ComboBoxDateNotation.Text != ((App)Application.Current).Configuration.DateFormat)
                    {
                        string oldformat = ((App)Application.Current).Configuration.DateFormat;
                        ((App)Application.Current).Configuration.DateFormat = ComboBoxDateNotation.Text;
                        Log.Save(Log.LogType.Setting, Log.LogLevel.Information, this, "SaveSettings", String.Format("DateFormat was changed from {0} to {1} by {2}", oldformat, ((App)Application.Current).Configuration.DateFormat, ((App)Application.Current).Configuration.LoggedUser.Name));
                        // DateTimeFormat.DateFormat is kept equal to the stored configuration
                        // value.
                        DateTimeFormat.DateFormat = ((App)Application.Current).Configuration.DateFormat;
                    }
                }

                // Case matters here as well: HH is a 24-hour clock and hh a 12-hour one.
                if (ComboBoxTimeNotation.SelectedIndex != 0)
                {
                    if (ComboBoxTimeNotation.Text != ((App)Application.Current).Configuration.TimeFormat)
                    {
                        string oldformat = ((App)Application.Current).Configuration.TimeFormat;
                        ((App)Application.Current).Configuration.TimeFormat = ComboBoxTimeNotation.Text;
                        Log.Save(Log.LogType.Setting, Log.LogLevel.Information, this, "SaveSettings", String.Format("TimeFormat was changed from {0} to {1} by {2}", oldformat, ((App)Application.Current).Configuration.TimeFormat, ((App)Application.Current).Configuration.LoggedUser.Name));
                        DateTimeFormat.TimeFormat = ((App)Application.Current).Configuration.TimeFormat;
                    }
                }
                #endregion

                #region statistics
                // A check box has no keep entry, so its value is compared with the configuration
                // directly.
                if (CheckBoxIsUseStatistics.IsChecked.Value != ((App)Application.Current).Configuration.IsUsesStatistics)
                {
                    bool oldvalue = ((App)Application.Current).Configuration.IsUsesStatistics;
                    string messageString = oldvalue.ToString();
                    ((App)Application.Current).Configuration.IsUsesStatistics = CheckBoxIsUseStatistics.IsChecked.Value;
                    Log.Save(Log.LogType.Setting, Log.LogLevel.Information, this, "SaveSettings", String.Format("IsUsesStatisticgroupbox was changed from {0} to {1} by {2}", messageString, ((App)Application.Current).Configuration.IsUsesStatistics, ((App)Application.Current).Configuration.LoggedUser.Name));
                }
                #endregion

                #region Dataserver Settings
                // The whole data server block, including the barcode settings inside it, runs only
                // when the data server configuration has at least one location entry.
                if (((App)Application.Current).DataServer.Configuration != null)
                {
                    if (((App)Application.Current).DataServer.Configuration.DataServerLocationInfoList != null)
                    {
                        if (((App)Application.Current).DataServer.Configuration.DataServerLocationInfoList.Count > 0)
                        {
                            // Collects whether the IP or the port changed, so the reconnect runs
                            // once after both are handled.
                            bool reconnectDataserver = false;
                            #region IP
                            if (TextBoxDataserverIP.Text != ((App)Application.Current).DataServer.Configuration.DataServerLocationInfoList.Values.ElementAt(0).IP)
                            {
                                if (IsValidIP(TextBoxDataserverIP.Text))
                                {
                                    // White clears a red mark left by an earlier failed attempt.
                                    TextBoxDataserverIP.Background = new SolidColorBrush(Colors.White);
                                    string oldString = ((App)Application.Current).DataServer.Configuration.DataServerLocationInfoList.Values.ElementAt(0).IP;
                                    ((App)Application.Current).DataServer.Configuration.DataServerLocationInfoList.Values.ElementAt(0).IP = TextBoxDataserverIP.Text;
                                    Log.Save(Log.LogType.Setting, Log.LogLevel.Information, this, "SaveSettings", String.Format("DataserverIP was changed from {0} to {1} by {2}", oldString, ((App)Application.Current).DataServer.Configuration.DataServerLocationInfoList.Values.ElementAt(0).IP, ((App)Application.Current).Configuration.LoggedUser.Name));
                                    reconnectDataserver = true;
                                }
                                else
                                {
                                    TextBoxDataserverIP.Background = new SolidColorBrush(Colors.Red);
                                    // Returns before SettingsChanged is reset, so the window still
                                    // counts as changed.
                                    return false;
                                }
                            }
                            #endregion
                            #region Port
                            // The comparison is textual. For example, 08080 against a stored 8080
                            // counts as a change; it parses to 8080 and is logged.
                            if (TextBoxDataserverPort.Text != ((App)Application.Current).DataServer.Configuration.DataServerLocationInfoList.Values.ElementAt(0).Port.ToString())
                            {
                                int value = 0;
                                // Only the integer parse is checked, so any int value is accepted.
                                // Text such as 80a turns the box red and stops the save.
                                if (int.TryParse(TextBoxDataserverPort.Text, out value))
                                {
                                    TextBoxDataserverPort.Background = new SolidColorBrush(Colors.White);
                                    string oldString = ((App)Application.Current).DataServer.Configuration.DataServerLocationInfoList.Values.ElementAt(0).Port.ToString();
                                    ((App)Application.Current).DataServer.Configuration.DataServerLocationInfoList.Values.ElementAt(0).Port = value;
                                    Log.Save(Log.LogType.Setting, Log.LogLevel.Information, this, "SaveSettings", String.Format("DataserverPort was changed from {0} to {1} by {2}", oldString, ((App)Application.Current).DataServer.Configuration.DataServerLocationInfoList.Values.ElementAt(0).Port.ToString(), ((App)Application.Current).Configuration.LoggedUser.Name));
                                    reconnectDataserver = true;
                                }
                                else
                                {
                                    TextBoxDataserverPort.Background = new SolidColorBrush(Colors.Red);
                                    return false;
                                }
                            }
                            #endregion
                            // Set when the enable flag or any serial parameter changes; it
                            // triggers the single reader rebuild below.
                            bool isbarcodechanged = false;

                            #region checkbox barcodescanner
                            // IsChecked is a nullable bool, so this is a lifted comparison with
                            // the stored bool.
                            if (CheckBoxEnableBarcodeScanner.IsChecked != ((App)Application.Current).Configuration.EnableBarcodeReader)
                            {
                                isbarcodechanged = true;
                                bool oldvalue = ((App)Application.Current).Configuration.EnableBarcodeReader;
                                ((App)Application.Current).Configuration.EnableBarcodeReader = CheckBoxEnableBarcodeScanner.IsChecked.Value;
                                Log.Save(Log.LogType.Setting, Log.LogLevel.Information, this, "SaveSettings", String.Format("Barcode scanner enabled was changed from {0} to {1} by {2}", oldvalue, ((App)Application.Current).Configuration.EnableBarcodeReader, ((App)Application.Current).Configuration.LoggedUser.Name));
                            }
                            #endregion
                            #region port
                            // Index 0 keeps the configured port, even one that GetPortNames no
                            // longer lists.
                            if (ComboBoxPort.SelectedIndex != 0)
                            {
                                if (ComboBoxPort.Text != ((App)Application.Current).Configuration.BarcodePortName)
                                {
                                    isbarcodechanged = true;
                                    string oldString = ((App)Application.Current).Configuration.BarcodePortName;
                                    ((App)Application.Current).Configuration.BarcodePortName = ComboBoxPort.Text;
                                    Log.Save(Log.LogType.Setting, Log.LogLevel.Information, this, "SaveSettings", String.Format("Barcode port was changed from {0} to {1} by {2}", oldString, ((App)Application.Current).Configuration.BarcodePortName, ((App)Application.Current).Configuration.LoggedUser.Name));
                                }
                            }
                            #endregion
                            #region baudrate
                            if (ComboBoxBaudrate.SelectedIndex != 0)
                            {
                                // The stored rate is compared through ToString, the same text Init
                                // placed at index 0.
                                if (ComboBoxBaudrate.Text != ((App)Application.Current).Configuration.BarcodeBaudRate.ToString())
                                {
                                    isbarcodechanged = true;
                                    int oldInt = ((App)Application.Current).Configuration.BarcodeBaudRate;
                                    ((App)Application.Current).Configuration.BarcodeBaudRate = Convert.ToInt32(ComboBoxBaudrate.Text);
                                    Log.Save(Log.LogType.Setting, Log.LogLevel.Information, this, "SaveSettings", String.Format("Barcode baudrate was changed from {0} to {1} by {2}", oldInt, ((App)Application.Current).Configuration.BarcodeBaudRate, ((App)Application.Current).Configuration.LoggedUser.Name));
                                }

                            }
                            #endregion
                            #region parity
                            if (ComboBoxParity.SelectedIndex != 0)
                            {
                                // The enum's ToString name matches the names Init took from
                                // Enum.GetNames, so an unchanged value compares equal.
                                if (ComboBoxParity.Text != ((App)Application.Current).Configuration.BarcodeParity.ToString())
                                {
                                    isbarcodechanged = true;
                                    System.IO.Ports.Parity oldparity = ((App)Application.Current).Configuration.BarcodeParity;
                                    ((App)Application.Current).Configuration.BarcodeParity = (System.IO.Ports.Parity)Enum.Parse(typeof(System.IO.Ports.Parity), ComboBoxParity.Text);
                                    Log.Save(Log.LogType.Setting, Log.LogLevel.Information, this, "SaveSettings", String.Format("Barcode parity was changed from {0} to {1} by {2}", oldparity, ((App)Application.Current).Configuration.BarcodeParity, ((App)Application.Current).Configuration.LoggedUser.Name));
                                }
                            }
                            #endregion
                            #region databits
                            // Same pattern as the baud rate, using the offered values 7 and 8.
                            if (ComboBoxDataBits.SelectedIndex != 0)
                            {
                                // The number of data bits is compared through its ToString text.
                                if (ComboBoxDataBits.Text != ((App)Application.Current).Configuration.BarcodeDataBits.ToString())
                                {
                                    isbarcodechanged = true;
                                    int oldValue = ((App)Application.Current).Configuration.BarcodeDataBits;
                                    ((App)Application.Current).Configuration.BarcodeDataBits = Convert.ToInt32(ComboBoxDataBits.Text);
                                    Log.Save(Log.LogType.Setting, Log.LogLevel.Information, this, "SaveSettings", String.Format("Barcode databits was changed from {0} to {1} by {2}", oldValue, ((App)Application.Current).Configuration.BarcodeDataBits, ((App)Application.Current).Configuration.LoggedUser.Name));
                                }
                            }
                            #endregion
                            #region stopbits
                            // The names come from Enum.GetNames(typeof(StopBits)) in Init.
                            if (ComboBoxStopBits.SelectedIndex != 0)
                            {
                                // The enum name is compared with the chosen entry.
                                if (ComboBoxStopBits.Text != ((App)Application.Current).Configuration.BarcodeStopBits.ToString())
                                {
                                    isbarcodechanged = true;
                                    System.IO.Ports.StopBits oldvalue = ((App)Application.Current).Configuration.BarcodeStopBits;
                                    ((App)Application.Current).Configuration.BarcodeStopBits = (System.IO.Ports.StopBits)Enum.Parse(typeof(System.IO.Ports.StopBits), ComboBoxStopBits.Text);
                                    Log.Save(Log.LogType.Setting, Log.LogLevel.Information, this, "SaveSettings", String.Format("Barcode stopbits was changed from {0} to {1} by {2}", oldvalue, ((App)Application.Current).Configuration.BarcodeStopBits, ((App)Application.Current).Configuration.LoggedUser.Name));
                                }
                            }
                            #endregion
                            #region handshake
                            // The names come from Enum.GetNames(typeof(Handshake)) in Init.
                            if (ComboBoxHandshake.SelectedIndex != 0)
                            {
                                // The enum name is compared with the chosen entry.
                                if (ComboBoxHandshake.Text != ((App)Application.Current).Configuration.BarcodeHandshake.ToString())
                                {
                                    isbarcodechanged = true;
                                    System.IO.Ports.Handshake oldvalue = ((App)Application.Current).Configuration.BarcodeHandshake;
                                    ((App)Application.Current).Configuration.BarcodeHandshake = (System.IO.Ports.Handshake)Enum.Parse(typeof(System.IO.Ports.Handshake), ComboBoxHandshake.Text);
                                    Log.Save(Log.LogType.Setting, Log.LogLevel.Information, this, "SaveSettings", String.Format("Barcode handshake was changed from {0} to {1} by {2}", oldvalue, ((App)Application.Current).Configuration.BarcodeHandshake, ((App)Application.Current).Configuration.LoggedUser.Name));
                                }
                            }
                            #endregion
                            #region Reconnect Barcode
                            // With no reader, a new one is built from the saved values. Otherwise
                            // the existing reader is closed and gets every parameter before
                            // reopening.
                            if (isbarcodechanged)
                            {
                                if (((App)Application.Current).BarcodeReader == null)
                                {
                                    ((App)Application.Current).BarcodeReader = new BarcodeReader(((App)Application.Current).Configuration.BarcodePortName, ((App)Application.Current).Configuration.BarcodeBaudRate, ((App)Application.Current).Configuration.BarcodeParity, ((App)Application.Current).Configuration.BarcodeDataBits, ((App)Application.Current).Configuration.BarcodeStopBits, ((App)Application.Current).Configuration.BarcodeHandshake);
                                }
                                else
                                {
                                    ((App)Application.Current).BarcodeReader.Close();
                                    ((App)Application.Current).BarcodeReader.PortName = ((App)Application.Current).Configuration.BarcodePortName;
                                    ((App)Application.Current).BarcodeReader.BaudRate = ((App)Application.Current).Configuration.BarcodeBaudRate;
                                    ((App)Application.Current).BarcodeReader.Parity = ((App)Application.Current).Configuration.BarcodeParity;
                                    ((App)Application.Current).BarcodeReader.DataBits = ((App)Application.Current).Configuration.BarcodeDataBits;
                                    ((App)Application.Current).BarcodeReader.StopBits = ((App)Application.Current).Configuration.BarcodeStopBits;
                                    ((App)Application.Current).BarcodeReader.Handshake = ((App)Application.Current).Configuration.BarcodeHandshake;
                                }
                                // If Open fails, the application's reader is cleared, so the next
                                // change builds a fresh one. A reader that opens gets the label
                                // handler attached.
                                if (!((App)Application.Current).BarcodeReader.Open())
                                {
                                    ((App)Application.Current).BarcodeReader = null;
                                }
                                else
                                {
                                    ((App)Application.Current).BarcodeReader.BarcodeReceivedEvent += BarcodeReader_BarcodeReceivedEvent;
                                }
                                // The label is cleared so a code from the old connection is not
                                // shown, then the restart notice is displayed.
                                this.LabelBarcodeText.Content = string.Empty;
                                TouchMessageBox.Show(this.FindResource("txBarcodescannerrestartrequired").ToString(), this.FindResource("txEnglish").ToString(), MessageBoxButton.OK, MessageBoxImage.Information);
                            }
                            #endregion
                            #region Dataserver Reconnect
                            // Runs only when the IP or port was accepted and changed. It passes
                            // the first location entry as the command parameter.
                            if (reconnectDataserver)
                            {
                                if (((App)Application.Current).DataServer.Configuration != null)
                                {
                                    SyraTro.Commands.NavigationCommands.ReconnectDataserver.Execute(((App)Application.Current).DataServer.Configuration.DataServerLocationInfoList.Values.ElementAt(0), null);
                                }
                            }
                            #endregion

                        }
                    }
                }
                #endregion


                #region Station name
                // Station names are compared exactly; any text, including an empty one, is
                // accepted and logged.
                if (((App)Application.Current).Configuration.EditStationName != TextBoxStationname1.Text)
                {
                    string oldString = ((App)Application.Current).Configuration.EditStationName;
                    ((App)Application.Current).Configuration.EditStationName = TextBoxStationname1.Text;
                    Log.Save(Log.LogType.Setting, Log.LogLevel.Information, this, "SaveSettings", String.Format("editstationname was changed from {0} to {1} by {2}", oldString, ((App)Application.Current).Configuration.EditStationName, ((App)Application.Current).Configuration.LoggedUser.Name));
                }
                // Rewind station name, same exact comparison.
                if (((App)Application.Current).Configuration.RewindStationName != TextBoxStationname2.Text)
                {
                    string oldString = ((App)Application.Current).Configuration.RewindStationName;
                    ((App)Application.Current).Configuration.RewindStationName = TextBoxStationname2.Text;
                    Log.Save(Log.LogType.Setting, Log.LogLevel.Information, this, "SaveSettings", String.Format("rewindstationname was changed from {0} to {1} by {2}", oldString, ((App)Application.Current).Configuration.RewindStationName, ((App)Application.Current).Configuration.LoggedUser.Name));
                }
                // Protocol viewer station name, same exact comparison.
                if (((App)Application.Current).Configuration.ProtocolViewerStationName != TextBoxStationname3.Text)
                {
                    string oldString = ((App)Application.Current).Configuration.ProtocolViewerStationName;
                    ((App)Application.Current).Configuration.ProtocolViewerStationName = TextBoxStationname3.Text;
                    Log.Save(Log.LogType.Setting, Log.LogLevel.Information, this, "SaveSettings", String.Format("Protocolstationname was changed from {0} to {1} by {2}", oldString, ((App)Application.Current).Configuration.ProtocolViewerStationName, ((App)Application.Current).Configuration.LoggedUser.Name));
                }
                // Report station name, same exact comparison.
                if (((App)Application.Current).Configuration.ReportStationName != TextBoxStationname4.Text)
                {
                    string oldString = ((App)Application.Current).Configuration.ReportStationName;
                    ((App)Application.Current).Configuration.ReportStationName = TextBoxStationname4.Text;
                    Log.Save(Log.LogType.Setting, Log.LogLevel.Information, this, "SaveSettings", String.Format("Reportstationname was changed from {0} to {1} by {2}", oldString, ((App)Application.Current).Configuration.ReportStationName, ((App)Application.Current).Configuration.LoggedUser.Name));
                }

                // Stored only here, while the align button's visibility follows the check box
                // handlers at once.
                if (CheckBoxUseTouchkeyboard.IsChecked.Value != ((App)Application.Current).Configuration.UseTouchpad)
                {
                    bool oldvalue = ((App)Application.Current).Configuration.UseTouchpad;
                    string messageString = oldvalue.ToString();
                    ((App)Application.Current).Configuration.UseTouchpad = CheckBoxUseTouchkeyboard.IsChecked.Value;
                    Log.Save(Log.LogType.Setting, Log.LogLevel.Information, this, "SaveSettings", String.Format("UseTouchKeyboardGroupbox enabled was changed from {0} to {1} by {2}", messageString, ((App)Application.Current).Configuration.UseTouchpad, ((App)Application.Current).Configuration.LoggedUser.Name));
                }
                #endregion
                // Reached only when no validation failed and nothing threw.
                SettingsChanged = false;
            }
            catch (Exception ex)
            {
                // Any exception shows an error message and is logged. Changes applied before it
                // stay in the configuration, and the method reports failure.
                TouchMessageBox.Show(this.FindResource("txErrRegistryWrite").ToString(), this.FindResource("txNonfunctional").ToString(), MessageBoxButton.OK, MessageBoxImage.Stop);
                Log.Save(Log.LogType.Setting, Log.LogLevel.Error, this, "SaveSettings", ex.ToString());
                return false;
            }
            // True means every section ran; values that did not differ were simply left as they
            // were.
            return true;
        }
        #endregion // Public members

    }
}
