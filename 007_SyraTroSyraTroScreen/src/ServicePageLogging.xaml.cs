/*
 * A WPF window that shows and edits logging settings for the workstation and for a connected data
 * server, and lists log history. On load, RootGrid_Loaded binds an empty observable list to the
 * history grid, runs Init to fill the controls from the app configuration and from the setup the
 * data server reports, and then sets _initCompleted so later edits mark SettingsChanged.
 * RefreshButton_Click reads a complete log XML tree from the chosen source and fills the grid with
 * entries that match the ticked types and the level threshold. SaveSettings writes changed
 * workstation values into the configuration, re-initializes Log, and sends changed server values
 * to the data server, logging each change. The server values live in private fields between Init
 * and SaveSettings.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Linq;
using SyraTro.HMI.DefectDetailView;
using SyraTro.HMI.Utilities;
using InputMode = SyraTro.HMI.Utilities.InputMode;
using SyraTro.Logging;
using Log = SyraTro.Logging.Log;
using System.Windows.Input;


namespace SyraTro.SyraTroScreen
{
    /// <summary>
    /// Interaction logic for ServicePageLogging.xaml
    /// </summary>
    public partial class ServicePageLogging : Window
    {
        /// <summary>
        /// Keeps the change handlers from treating Init's own assignments to text boxes and combo
        /// boxes as user edits; it is false until Init returns inside RootGrid_Loaded.
        /// </summary>
        private bool _initCompleted=false;
        /// <summary>
        /// Created in RootGrid_Loaded and bound as the grid's items source, so RefreshButton_Click
        /// needs the page to have loaded first.
        /// </summary>
        private ObservableCollection<LogInfo> _LogInfoList = null;

        /// <summary>
        /// Server settings as last read by Init from AskForDataServerSetup; SaveSettings compares
        /// the controls against them and overwrites them with the new values before sending.
        /// </summary>
        private int ServerLogLevel;
        private string ServerLogRoot;
        private TimeSpan ServerLogTimeSpan;
        /// <summary>
        /// Set when any of the three server values differs from the controls; cleared only after
        /// the data server accepts the save.
        /// </summary>
        private bool DataServerSettingsChanged { get; set; }
        /// <summary>
        /// Lets callers see unsaved edits: it is set by text, selection and keyboard edits after
        /// init and cleared by a successful SaveSettings.
        /// </summary>
        public bool SettingsChanged { get; set; }

        public double ParentWindowHeight { get; set; }
      
        public ServicePageLogging()
        {
            InitializeComponent();
        }

        private void RootGrid_Loaded(object sender, RoutedEventArgs e)
        {

            _LogInfoList = new ObservableCollection<LogInfo>();

            DataGridHistotry.ItemsSource = _LogInfoList;

            // Init raises TextChanged and SelectionChanged as it fills the controls; with the flag
            // false here, those handlers leave SettingsChanged untouched.
            _initCompleted = false;
            SettingsChanged = false;
            DataServerSettingsChanged = false;
            

            Init();

            // From here on, any change the handlers see counts as a user edit.
            _initCompleted = true; 
        }

        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (_initCompleted)
            {
                SettingsChanged = true;
            }
        }

        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_initCompleted)
            {
                SettingsChanged = true;
            }
        }

        private void Textbox_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // A touch also raises promoted mouse events carrying a touch stylus device; returning
            // early leaves touches to Textbox_PreviewTouchUp, so one tap does not open the
            // keyboard twice.
            if (e.StylusDevice != null && e.StylusDevice.TabletDevice.Type == TabletDeviceType.Touch) return;
           
            if (_initCompleted)
            {
                TextBox tb = (TextBox)sender;
                // The on-screen keyboard opens only when the configuration enables the touchpad;
                // otherwise normal typing goes through TextBox_TextChanged.
                if (((App)Application.Current).Configuration.UseTouchpad)
                {
                    if (tb != null)
                    {
                        TouchKeyboard keyboard = new TouchKeyboard(InputMode.NumericAlpha, tb.Text);
                        keyboard.Show();
                        // The keyboard's text is read back once Show returns and written into the
                        // box; SettingsChanged is set even when the text comes back the same.
                        tb.Text = keyboard.Text;
                        SettingsChanged = true;
                    }
                }
            }


        }

        /// <summary>
        /// Touch version of the mouse handler above, with the same steps and the same touchpad
        /// setting check.
        /// </summary>
        private void Textbox_PreviewTouchUp(object sender, TouchEventArgs e)
        {
            if (_initCompleted)
            {
                TextBox tb = (TextBox)sender;
                if (((App)Application.Current).Configuration.UseTouchpad)
                {
                    if (tb != null)
                    {
                        TouchKeyboard keyboard = new TouchKeyboard(InputMode.NumericAlpha, tb.Text);
                        keyboard.Show();
                        tb.Text = keyboard.Text;
                        SettingsChanged = true;
                    }
                }
            }
            
        }

        /// <summary>
        /// Rebuilds the grid from scratch on each click; the server source can be picked only if
        /// its radio button was enabled by Init.
        /// </summary>
        private void RefreshButton_Click(object sender,RoutedEventArgs e)
        {
            _LogInfoList.Clear();

            string user;
            string type;
            string time;
            string number;
            string desc;
            string level;

            XElement xeCompleteLog;
            if (radioButtonWorkstation.IsChecked.Value)
            {
                xeCompleteLog = Log.GetCompleteLogDoc();
            }
            else
            {
                xeCompleteLog = ((App)Application.Current).DataServer.GetDataServerCompleteLogDoc();
            }

            if (xeCompleteLog != null)
            {
                // Each child element is one entry: the element name is its type, user, time and
                // number are attributes, and description and level are child elements, all named
                // through Log.ArrayString; every entry is expected to carry all of them, or .Value
                // is read on null.
                IEnumerable<XElement> xelements = xeCompleteLog.Elements();
                bool bUser = checkBoxUser.IsChecked.Value;
                bool bEvent = checkBoxEvent.IsChecked.Value;
                bool bException = checkBoxException.IsChecked.Value;

                foreach (XElement xl in xelements)
                {
                    type = xl.Name.ToString();
                    // Colons in the user value are shown as hyphens.
                    user = xl.Attribute(SyraTro.Logging.Log.ArrayString[(int)(SyraTro.Logging.Log.ArrayStringIndex.user)]).Value.Replace(':', '-');
                    String stime = xl.Attribute(SyraTro.Logging.Log.ArrayString[(int)(SyraTro.Logging.Log.ArrayStringIndex.time)]).Value;
                    // Drops as many leading characters as the timeext string has, by length alone;
                    // a time text shorter than that makes Remove throw.
                    time = stime.Remove(0, (SyraTro.Logging.Log.ArrayString[(int)(SyraTro.Logging.Log.ArrayStringIndex.timeext)]).Length);
                    number = xl.Attribute(SyraTro.Logging.Log.ArrayString[(int)(SyraTro.Logging.Log.ArrayStringIndex.number)]).Value;
                    desc = xl.Element(SyraTro.Logging.Log.ArrayString[(int)(SyraTro.Logging.Log.ArrayStringIndex.description)]).Value;
                    level = xl.Element(SyraTro.Logging.Log.ArrayString[(int)(SyraTro.Logging.Log.ArrayStringIndex.level)]).Value;

                    // The type is compared to the User, Event and Exception names without regard
                    // to case, so an entry of any other type is never listed, whatever the check
                    // boxes say.
                    if ((type.ToUpper() == SyraTro.Logging.Log.LogType.User.ToString().ToUpper() && bUser) ||
                       (type.ToUpper() == SyraTro.Logging.Log.LogType.Event.ToString().ToUpper() && bEvent) ||
                       (type.ToUpper() == SyraTro.Logging.Log.LogType.Exception.ToString().ToUpper() && bException))
                    {
                        // The history combo's selected index serves as the numeric threshold, and
                        // an entry is kept when its level number is at or below it; for example,
                        // with index 2, levels 0, 1 and 2 are listed and level 3 is skipped.
                        if(ComboBoxHistoryLevel.SelectedIndex >= SyraTro.Logging.Log.GetLevelFromString(level))
                        {
                            _LogInfoList.Add(new LogInfo(user, type, time, number, desc, level));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns a span built from the three strings when all of them parse; otherwise it returns
        /// TS unchanged and logs the raw inputs as an event. For example, "1", "2", "30" gives
        /// 1.02:30:00, while "1", "x", "30" gives back TS.
        /// </summary>
        private TimeSpan StringToTimespan(string sDays, string sHours, string sMinutes, TimeSpan TS)
        {
            int Days, Hours, Minutes;
            if (int.TryParse(sDays, out  Days))
            {
                if (int.TryParse(sHours, out  Hours))
                {
                    if (int.TryParse(sMinutes, out Minutes))
                    {
                        TS = new TimeSpan(Days, Hours, Minutes, 0);
                        return TS;
                    }
                }
            }
          


            TimeSpan timespan = TS;

            Log.Save(Log.LogType.Event, Log.LogLevel.HIGH, this, "StringToTimespan", "Day(" + sDays + "),Hour(" + sHours + "),Minute(" + sMinutes);

            return timespan;

        }

        /// <summary>
        /// Errors while filling are caught, logged as exceptions and shown in a message box that
        /// uses the save-error resources.
        /// </summary>
        public void Init()
        {
            try
            {
                TextBoxLoggingPath.Text = ((App) Application.Current).Configuration.Logging_Path;

                // Clearing first keeps repeated calls from adding the level names twice.
                ComboBoxLevel.Items.Clear();
                ComboBoxHistoryLevel.Items.Clear();
                ComboBoxLevelServ.Items.Clear();
                // All three level lists are filled with the level names in level order, so an
                // item's index is the numeric level that gets stored and compared.
                string[] levels = Log.LevelNames;
                foreach (string s in levels)
                {
                    ComboBoxLevel.Items.Add(s);
                    ComboBoxHistoryLevel.Items.Add(s);
                    ComboBoxLevelServ.Items.Add(s);
                }

                // The stored numeric level is used directly as the item index, which depends on
                // the lists being filled in level order.
                ComboBoxLevel.SelectedIndex = ((App) Application.Current).Configuration.Logging_Level;

                // Only days, hours and minutes are shown, so seconds in the stored span are
                // dropped, and SaveSettings rebuilds the span with zero seconds.
                TextBoxLoggingDays.Text = ((App) Application.Current).Configuration.Logging_TimeSpan.Days.ToString();
                TextBoxLoggingHours.Text = ((App) Application.Current).Configuration.Logging_TimeSpan.Hours.ToString();
                TextBoxLoggingMinutes.Text = ((App) Application.Current).Configuration.Logging_TimeSpan.Minutes.ToString();

                ((App) Application.Current).DataServer.AskForDataServerSetup(out ServerLogLevel, out ServerLogRoot,
                    out ServerLogTimeSpan);

                // The out values from AskForDataServerSetup are kept in the fields, so
                // SaveSettings can tell what changed.
                TextBoxLoggingServDays.Text = ServerLogTimeSpan.Days.ToString();
                TextBoxLoggingServHours.Text = ServerLogTimeSpan.Hours.ToString();
                TextBoxLoggingServMinutes.Text = ServerLogTimeSpan.Minutes.ToString();


                ComboBoxLevelServ.SelectedIndex = ServerLogLevel;
                TextBoxLoggingServPath.Text = ServerLogRoot;


                // History defaults to the HIGH threshold, the workstation source and all three
                // entry types.
                ComboBoxHistoryLevel.SelectedIndex = (int) Log.LogLevel.HIGH;
                radioButtonWorkstation.IsChecked = true;

                // Whether the server source can be chosen is decided once, here, from the
                // connection state at that moment.
                if (((App) Application.Current).IsDataserverConnected)
                    radioButtonServer.IsEnabled = true;
                else
                    radioButtonServer.IsEnabled = false;


                checkBoxUser.IsChecked = true;
                checkBoxException.IsChecked = true;
                checkBoxEvent.IsChecked = true;
            }
            catch (Exception ex)
            {
                SyraTro.Logging.Log.Save(SyraTro.Logging.Log.LogType.Exception, SyraTro.Logging.Log.LogLevel.HIGH, this, "Init", ex.ToString());
                TouchMessageBox.Show(this.FindResource("log_errorSaveMessage").ToString(), this.FindResource("log_errorSave").ToString(),
                                                                       MessageBoxButton.OK, MessageBoxImage.Error);
            }

        }
        
        /// <summary>
        /// Returns true when all settings are stored; returns false if the data server rejects
        /// changed values or any step throws. Workstation settings are handled first, then server
        /// settings.
        /// </summary>
        public bool SaveSettings()
        {
            try
            {
                // Each workstation setting is written and logged only when it changed, and the old
                // value is captured before it is overwritten so the message can show both.
                if (((App) Application.Current).Configuration.Logging_Path != TextBoxLoggingPath.Text)
                {
                    string oldPath = ((App) Application.Current).Configuration.Logging_Path;
                    ((App) Application.Current).Configuration.Logging_Path = TextBoxLoggingPath.Text;
                    SyraTro.Logging.Log.Save(SyraTro.Logging.Log.LogType.Event, SyraTro.Logging.Log.LogLevel.HIGH, this, "LOGGING=>SaveSettings",
                        string.Format("User's log root paht is changed from {0} to {1} by {2}.", oldPath, ((App) Application.Current).Configuration.Logging_Path,
                            ((App) Application.Current).Configuration.LoggedUser.Name));

                }

                if (((App) Application.Current).Configuration.Logging_Level != ComboBoxLevel.SelectedIndex)
                {
                    string oldlevel = ((App)Application.Current).Configuration.Logging_Level.ToString();
                    ((App) Application.Current).Configuration.Logging_Level = ComboBoxLevel.SelectedIndex;
                    SyraTro.Logging.Log.Save(SyraTro.Logging.Log.LogType.Event, SyraTro.Logging.Log.LogLevel.HIGH, this, "LOGGING=>SaveSettings",
                        string.Format("User's log level is changed from {0} to {1} by {2}.", oldlevel, ((App) Application.Current).Configuration.Logging_Level,
                            ((App) Application.Current).Configuration.LoggedUser.Name));
                }

                // int.Parse throws on text that is not a number, which the catch below turns into
                // a message box and false; workstation values already written stay in place. The
                // constructor also normalizes overflow, for example days "0", hours "25", minutes
                // "0" give 1.01:00:00.
                TimeSpan Tts = new TimeSpan(int.Parse(TextBoxLoggingDays.Text), int.Parse(TextBoxLoggingHours.Text), int.Parse(TextBoxLoggingMinutes.Text), 0);
                if (Tts != ((App) Application.Current).Configuration.Logging_TimeSpan)
                {
                    string oldtsValue = ((App)Application.Current).Configuration.Logging_TimeSpan.ToString();
                    ((App)Application.Current).Configuration.Logging_TimeSpan = Tts;
                    SyraTro.Logging.Log.Save(SyraTro.Logging.Log.LogType.Event, SyraTro.Logging.Log.LogLevel.HIGH, this, "LOGGING=>SaveSettings",
                       string.Format("User's log duration is changed from {0} to {1} by {2}.", oldtsValue, ((App) Application.Current).Configuration.Logging_TimeSpan.ToString(),
                            ((App) Application.Current).Configuration.LoggedUser.Name));
                    
                }

                // Log is re-initialized from the configuration on every save, even when nothing
                // changed.
                SyraTro.Logging.Log.Init(((App) Application.Current).Configuration.Logging_Level, ((App) Application.Current).Configuration.Logging_Path,
                   ((App) Application.Current).Configuration.Logging_TimeSpan);


                // The old server values are captured as text before the fields are overwritten,
                // for the change messages.
                string oldLogLevelSer = ServerLogLevel.ToString();
                string oldLogRootSer = ServerLogRoot;
                string oldLogTimespanSer = ServerLogTimeSpan.ToString();

                if (ServerLogLevel != ComboBoxLevelServ.SelectedIndex)
                {
                    DataServerSettingsChanged = true;
                    ServerLogLevel = ComboBoxLevelServ.SelectedIndex;
                }

                if (ServerLogRoot != TextBoxLoggingServPath.Text)
                {
                    DataServerSettingsChanged = true;
                    ServerLogRoot = TextBoxLoggingServPath.Text;
                }

                TimeSpan TtsLogSer = new TimeSpan(int.Parse(TextBoxLoggingServDays.Text), int.Parse(TextBoxLoggingServHours.Text), int.Parse(TextBoxLoggingServMinutes.Text), 0);
                if (ServerLogTimeSpan != TtsLogSer)
                {
                    DataServerSettingsChanged = true;
                    ServerLogTimeSpan = TtsLogSer;
                }

                // The flag is cleared only after the data server accepts the settings. If the call
                // returns false, the flag stays set, the local fields already hold the new values,
                // and SaveSettings returns false.
                if (DataServerSettingsChanged)
                {
                    // After acceptance, all three server messages are written even if only one
                    // value changed, each showing its old and new value.
                    if (((App) Application.Current).DataServer.SaveDataServerSettings(ServerLogLevel, ServerLogRoot,
                        ServerLogTimeSpan))
                    {
                        SyraTro.Logging.Log.Save(SyraTro.Logging.Log.LogType.Event, SyraTro.Logging.Log.LogLevel.HIGH, this, "LOGGING=>SaveSettings",
                         string.Format("Dataserver log level is changed from {0} to {1} by {2}.", oldLogLevelSer, ServerLogLevel, ((App)Application.Current).Configuration.LoggedUser.Name));
                        SyraTro.Logging.Log.Save(SyraTro.Logging.Log.LogType.Event, SyraTro.Logging.Log.LogLevel.HIGH, this, "LOGGING=>SaveSettings",
                         string.Format("Dataserver log root path is changed from {0} to {1} by {2}.", oldLogRootSer, ServerLogRoot, ((App)Application.Current).Configuration.LoggedUser.Name));
                        SyraTro.Logging.Log.Save(SyraTro.Logging.Log.LogType.Event, SyraTro.Logging.Log.LogLevel.HIGH, this, "LOGGING=>SaveSettings",
                         string.Format("Dataserver log duration is changed from {0} to {1} by {2}.", oldLogTimespanSer, ServerLogTimeSpan.ToString(), ((App)Application.Current).Configuration.LoggedUser.Name));
                        DataServerSettingsChanged = false;
                    }
                    else
                    {
                        return false;
                    }
                }

                // Reached only when no exception occurred and the data server accepted any changed
                // settings, so the page then counts as saved.
                SettingsChanged = false;
            }
            catch (Exception ex)
            {
                // The message box comes first, then the exception is logged; the page stays marked
                // as changed.
                TouchMessageBox.Show(this.FindResource("log_errorSaveMessage").ToString(), this.FindResource("log_errorSave").ToString(),
                                                                        MessageBoxButton.OK, MessageBoxImage.Error);
                SyraTro.Logging.Log.Save(SyraTro.Logging.Log.LogType.Exception, SyraTro.Logging.Log.LogLevel.HIGH, this, "SaveSettings", ex.ToString());
                return false;
            }

            // Reached only after the workstation settings are applied and any server change is
            // accepted.
            return true;
        }

    }
}
