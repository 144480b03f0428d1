using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using SyraTro.HMI.UserManager;
using SyraTro.Misc;
using System.Windows.Threading;
using SyraTro.Commands;
using SyraTro.HMI.Utilities;
using NavigationCommands = SyraTro.Commands.NavigationCommands;


namespace SyraTro.SyraTroScreen
{
    public partial class TitleBar : Window
    {
        /// <summary>
        /// A DispatcherTimer raises Tick on the UI thread, so the handler can write the labels
        /// directly.
        /// </summary>
        DispatcherTimer _dispatcherTimer = new DispatcherTimer();

        private User _LoggedUser;
        private bool _bDemoMode;

        // Store the original width to the columns
        private GridLength _originalColumnWidth_PLCParams;
        private GridLength _originalColumnWidth_RewinderStatus;
        private GridLength _originalColumnWidth_CounterStatus;
        private GridLength _originalColumnWidth_RewinderVelocity;

        /// <summary>
        /// The clock starts on RootGrid's Loaded event, not here, so the timer does not run before
        /// the visual tree exists.
        /// </summary>
        public TitleBar()
        {
            InitializeComponent();
        }

        /// <summary>
        /// kapcsolás normal vagy demo módba
        /// </summary>
        public bool IsDemoMode
        {
            // This only reports the flag. The visible state is applied in the setter when the flag
            // changes.
            get { return _bDemoMode; }
            set
            {
                _bDemoMode = value;
                if (_bDemoMode == true)
                {
                    this.SetDemoMode();
                }
                else
                {
                    // Assigning the property to itself reruns its setter, so leaving demo mode
                    // repaints the name and background for the current user. With no user set, the
                    // label keeps showing "DEMO", because the setter only paints when a user is
                    // present.
                    this.LoggedUser = this.LoggedUser;
                }
            }
        }

        public User LoggedUser
        {
            // The getter returns the user as last assigned, including while demo mode hides the
            // name.
            get { return _LoggedUser; }
            set
            {
                _LoggedUser = value;

                // In demo mode the demo look wins over any user, but the app select button below
                // still follows whether a user is set.
                if (!IsDemoMode)
                {
                    if (_LoggedUser != null)
                    {
                        this.LabelUser.Content = _LoggedUser.Name;
                        // Ha a felhasználónak minden joga megvan, akkor a figyelmeztető pirosra vált, egyébként zöld.
                        if (_LoggedUser.has_ALL_RIGHTS())
                            CanvasUser.Background = Brushes.Red;
                        else
                            CanvasUser.Background = new SolidColorBrush(Color.FromRgb(128, 195, 46));
                    }
                }
                else
                {
                    this.SetDemoMode();
                }

                // Ha van bejelentkezett felhasználó, akkor engedélyezni kell az app választó gombot
                if (_LoggedUser != null)
                {
                    // The module selector can only be used while a user is set. Setting null
                    // disables it again.
                    ToggleButtonAppSelect.IsEnabled = true;
                }
                else
                {
                    // Ha nincs bejelentkezett felhasználó, akkor az alkalmazás választó gombot nem lehet használni
                    ToggleButtonAppSelect.IsEnabled = false;
                }
            }
        }

        public void SetLoggedUser()
        {
            // A null user in the configuration leaves the current user unchanged, so this call can
            // never clear the title bar back to no user.
            if (((App)App.Current).Configuration.LoggedUser != null)
            {
                this.LoggedUser = ((App)App.Current).Configuration.LoggedUser;
            }
        }

        /// <summary>
        /// Beírja a Titlebarba melyik subapp-on belül is van pontosan a felhasználó
        /// </summary>
        public Subapp SelectedSubapp
        {
            get
            {
                // The label text must match the resource text with " _" removed, as the setter
                // writes it. Any other text, including the initial empty content, yields Undefined.
                if (LabelSubappName.Content.ToString() == FindResource("SubAppName_DefectEdit").ToString().Replace(" _", ""))
                    return Subapp.Edit;
                else if (LabelSubappName.Content.ToString() == FindResource("SubAppName_DefectRewind").ToString().Replace(" _", ""))
                    return Subapp.Rewind;
                else if (LabelSubappName.Content.ToString() == FindResource("SubAppName_DefectReport").ToString().Replace(" _", ""))
                    return Subapp.Report;              
                else if (LabelSubappName.Content.ToString() == FindResource("SubAppName_DefectReel").ToString().Replace(" _", ""))
                    return Subapp.ReelAdmin;
                else
                    return Subapp.Undefined;
            }

            // The label text always comes from the configured startup subapp. Replace removes
            // every " _" occurrence, so a resource such as "Edit _" is shown as "Edit". If the
            // startup subapp is none of the four, the label keeps its previous text.
            set
            {
                // A sablonnál az app neve mellett látni "_" jelet, mivel azt is el kell fogadaniuk szerkesztőknek, így abban az egy stringben
                // van mindhárom nyelv méretének megfelelően elhelyezve a feliratok. Amikor a felhasználó valamelyik subappelt választja, akkor
                // a nem számára nem fontos karaktereket rendberakjuk.
                //
                if( ( (App)App.Current).Configuration.StartupSubapp == Subapp.Edit)
                    LabelSubappName.Content = FindResource("SubAppName_DefectEdit").ToString().Replace(" _", "");
                else if (((App)App.Current).Configuration.StartupSubapp == Subapp.Rewind)
                    LabelSubappName.Content = FindResource("SubAppName_DefectRewind").ToString().Replace(" _", "");
                else if (((App)App.Current).Configuration.StartupSubapp == Subapp.Report)
                    LabelSubappName.Content = FindResource("SubAppName_DefectReport").ToString().Replace(" _", "");
                else if (((App)App.Current).Configuration.StartupSubapp == Subapp.ReelAdmin)
                    LabelSubappName.Content = FindResource("SubAppName_DefectReel").ToString().Replace(" _", "");
            }
        }

        /// <summary>
        /// Show or hide the rewinder status elements (The reel processing state LEDs and the velocity)
        /// </summary>
        public void ShowRewinderStatus(bool visible)
        {
            // Get the default width values
            // (only if they are not set yet)
            //
            if (this._originalColumnWidth_PLCParams.Value == 0) this._originalColumnWidth_PLCParams = this.ColumnPLCParams.Width;
            // A Value of 0 marks a width that has not been captured yet, because a default
            // GridLength has Value 0. Widths are captured on the first call, before any hiding, so
            // the XAML widths 300, 150, 60 and 150 are kept. Later calls never overwrite them with
            // the zeroed widths.
            if (this._originalColumnWidth_RewinderStatus.Value == 0) this._originalColumnWidth_RewinderStatus = this.ColumnRewinderStatus.Width;
            if (this._originalColumnWidth_CounterStatus.Value == 0) this._originalColumnWidth_CounterStatus = this.ColumnLabelcounterStatus.Width;
            if (this._originalColumnWidth_RewinderVelocity.Value == 0) this._originalColumnWidth_RewinderVelocity = this.ColumnRewinderVelocity.Width;

            if (visible)
            {
                // Restore the original width values
                //
                this.ColumnPLCParams.Width = this._originalColumnWidth_PLCParams;
                this.ColumnRewinderStatus.Width = this._originalColumnWidth_RewinderStatus;
                this.ColumnLabelcounterStatus.Width = this._originalColumnWidth_CounterStatus;
                this.ColumnRewinderVelocity.Width = this._originalColumnWidth_RewinderVelocity;
            }
            else
            {
                // Set the width to zero, so the content will not visible
                //
                this.ColumnPLCParams.Width = new GridLength(0);
                // A zero width collapses the column, but the controls and their values stay in
                // place, so restoring the widths shows the last values again.
                this.ColumnRewinderStatus.Width = new GridLength(0);
                this.ColumnLabelcounterStatus.Width = new GridLength(0);
                this.ColumnRewinderVelocity.Width = new GridLength(0);
            }
        }

        /// <summary>
        /// Gets or sets the text of the PLC Parameter Slow to stop
        /// </summary>
        public string PLCParam_DeccSlowToStop
        {
            // Content.ToString() throws on null. The XAML starts every label at "", so these
            // getters hold only as long as no null is assigned. The same applies to the other text
            // properties.
            get { return LabelPLCParam_DeccSlowToStop.Content.ToString(); }
            set { LabelPLCParam_DeccSlowToStop.Content = value; }
        }

        /// <summary>
        /// Gets or sets the unit of the PLC Parameter Slow to stop
        /// </summary>
        public string PLCParamUnit_DeccSlowToStop
        {
            get { return LabelPLCParamUnit_DeccSlowToStop.Content.ToString(); }
            set { LabelPLCParamUnit_DeccSlowToStop.Content = value; }
        }

        /// <summary>
        /// Gets or sets the text of the PLC Parameter Fast to slow
        /// </summary>
        public string PLCParam_DeccFullToSlow
        {
            get { return LabelPLCParam_DeccFullToSlow.Content.ToString(); }
            set { LabelPLCParam_DeccFullToSlow.Content = value; }
        }

        /// <summary>
        /// Gets or sets the unit of the PLC Parameter Fast to slow
        /// </summary>
        public string PLCParamUnit_DeccFullToSlow
        {
            get { return LabelPLCParamUnit_DeccFullToSlow.Content.ToString(); }
            set { LabelPLCParamUnit_DeccFullToSlow.Content = value; }
        }

        /// <summary>
        ///  Gets or sets the text of the blockmark lenght
        /// </summary>
        public string PLCParam_BlockmarkCount
        {
            get { return LabelPLCParam_BlockmarkCount.Content.ToString(); }
            set { LabelPLCParam_BlockmarkCount.Content = value; }
        }

        /// <summary>
        /// Gets or sets the velocity of the rewinder (m/min)
        /// </summary>
        public string Velocity
        {
            get { return LabelVelocity.Content.ToString(); }
            set { LabelVelocity.Content = value; }
        }

        /// <summary>
        /// Gets or sets the unit of the rewinder velocity
        /// </summary>
        public string VelocityUnit
        {
            get { return LabelVelocityUnit.Content.ToString(); }
            set { LabelVelocityUnit.Content = value; }
        }

        public bool IsRewinderStarted
        {
            get
            {
                return StatusLEDStarted.Status == LEDStatus.on;
            }

            set
            {
                if (value == true)
                {
                    StatusLEDStarted.Status = LEDStatus.on;
                }
                else
                {
                    StatusLEDStarted.Status = LEDStatus.off;
                }
            }
        }

        public bool IsRewinderSlowdown
        {
            get
            {
                return StatusLEDSlowDown.Status == LEDStatus.on;
            }

            set
            {
                if (value == true)
                {
                    StatusLEDSlowDown.Status = LEDStatus.on;
                }
                else
                {
                    StatusLEDSlowDown.Status = LEDStatus.off;
                }
            }
        }

        /// <summary>
        /// This is an int rather than a bool because the LED has three states: 0 is off, 1 is on
        /// and 2 is blink. The getter returns 99 for any other LED status.
        /// </summary>
        public int IsRewinderFinalstop
        {
            get
            {
                switch (StatusLEDFinalStop.Status)
                {
                    case LEDStatus.off:
                        return 0;
                    case LEDStatus.blink:
                        return 2;
                    case LEDStatus.on:
                        return 1;
                    default:
                        return (99);
                }
            }
            // Values other than 0, 1 and 2 switch the LED off, so setting 5 reads back as 0.
            set
            {
                switch (value)
                {
                    case 0:
                        StatusLEDFinalStop.Status = LEDStatus.off;
                        break;
                    case 1:
                        StatusLEDFinalStop.Status = LEDStatus.on;
                        break;
                    case 2:
                        StatusLEDFinalStop.Status = LEDStatus.blink;
                        break;
                    default:
                        // Undefined -> turn off
                        StatusLEDFinalStop.Status = LEDStatus.off;
                        break;
                }
            }
        }

        public bool IsSensorError
        {
            get
            {
                return StatusLEDLabelcounter.Status == LEDStatus.on;
            }

            set
            {
                if (value == true)
                {
                    StatusLEDLabelcounter.Status = LEDStatus.on;
                }
                else
                {
                    StatusLEDLabelcounter.Status = LEDStatus.off;
                }
            }
        }


        /// <summary>
        /// Reset all LEDs to the default state
        /// </summary>
        public void ResetStatusElements()
        {
            // Only the four LEDs are reset. Velocity and PLC parameter texts keep their last
            // values.
            StatusLEDStarted.Status = LEDStatus.off;
            StatusLEDSlowDown.Status = LEDStatus.off;
            StatusLEDFinalStop.Status = LEDStatus.off;
            StatusLEDLabelcounter.Status = LEDStatus.off;
        }

        /// <summary>
        /// Beállítjuk a rendszerórát
        /// </summary>
        private void RootGrid_Loaded(object sender, RoutedEventArgs e)
        {
            _dispatcherTimer.Tick += new EventHandler(dispatcherTimer_Tick);
            // The interval is 1000 ms. The date and time labels stay empty until the first tick,
            // about one second after load.
            _dispatcherTimer.Interval = new TimeSpan(0, 0, 0, 0, 1000);
            _dispatcherTimer.Start();
        }

        /// <summary>
        /// Frissítjük a TitleBar órát
        /// </summary>
        private void dispatcherTimer_Tick(object sender, EventArgs e)
        {
            this.LabelDate.Content = DateTimeFormat.GetFormattedDateString(DateTime.Now);
            this.LabelTime.Content = DateTimeFormat.GetFormattedTimeString(DateTime.Now);
        }

        /// <summary>
        /// Jelenítjük a szerkesztő menüt
        /// </summary>
        private void MenuItemSubappEdit_Click(object sender, RoutedEventArgs e)
        {
            // A sablonnál az app neve mellett látni "_" jelet, mivel azt is el kell fogadaniuk szerkesztőknek, így abban az egy stringben
            // van mindhárom nyelv méretének megfelelően elhelyezve a feliratok. Amikor a felhasználó valamelyik subappelt választja, akkor
            // a nem számára nem fontos karaktereket rendberakjuk. 
            //
            LabelSubappName.Content = FindResource("SubAppName_DefectEdit").ToString().Replace(" _", "");

            // IsOpen is bound TwoWay to IsChecked. Clearing both keeps the popup and the toggle in
            // the same state, so the next click on the toggle opens the popup again.
            PopupSelectApp.IsOpen = false;
            ToggleButtonAppSelect.IsChecked = false;

            // The label is updated before the command runs, so it already names the new module
            // while the command executes. The commands are executed with no parameter and no
            // target.
            NavigationCommands.SelectEditSubapp.Execute(null, null);
        }

        /// <summary>
        /// Jelenítjük a visszatekercselő menüt
        /// </summary>
        private void MenuItemSubappRewind_Click(object sender, RoutedEventArgs e)
        {
            // A sablonnál az app neve mellett látni "_" jelet, mivel azt is el kell fogadaniuk szerkesztőknek, így abban az egy stringben
            // van mindhárom nyelv méretének megfelelően elhelyezve a feliratok. Amikor a felhasználó valamelyik subappelt választja, akkor
            // a nem számára nem fontos karaktereket rendberakjuk.
            //
            LabelSubappName.Content = FindResource("SubAppName_DefectRewind").ToString().Replace(" _", "");

            PopupSelectApp.IsOpen = false;
            ToggleButtonAppSelect.IsChecked = false;

            NavigationCommands.SelectRewindSubapp.Execute(null, null);
        }

        /// <summary>
        /// Jelenítjük a riport menüt
        /// </summary>
        private void MenuItemSubappReport_Click(object sender, RoutedEventArgs e)
        {
            // A sablonnál az app neve mellett látni "_" jelet, mivel azt is el kell fogadaniuk szerkesztőknek, így abban az egy stringben
            // van mindhárom nyelv méretének megfelelően elhelyezve a feliratok. Amikor a felhasználó valamelyik subappelt választja, akkor
            // a nem számára nem fontos karaktereket rendberakjuk.
            //
            LabelSubappName.Content = FindResource("SubAppName_DefectReport").ToString().Replace(" _", "");

            PopupSelectApp.IsOpen = false;
            ToggleButtonAppSelect.IsChecked = false;

            NavigationCommands.SelectReportSubapp.Execute(null, null);
        }

        /// <summary>
        /// A gépi menüben visszatérünk a Windows-hoz
        /// </summary>
        private void MenuItemShutdown_Click(object sender, RoutedEventArgs e)
        {
            PopupSelectApp.IsOpen = false;
            ToggleButtonAppSelect.IsChecked = false;

            // The popup is closed first, so it is not left open on screen while the shutdown
            // command runs.
            NavigationCommands.Shutdown.Execute(null, null);
        }

        /// <summary>
        /// Starts the touchpad calibration sofware
        /// </summary>
        private void SubMenuItemCalibrateMonitor_Click(object sender, RoutedEventArgs e)
        {
            PopupSelectApp.IsOpen = false;
            ToggleButtonAppSelect.IsChecked = false;

            NavigationCommands.CalibrateMonitor.Execute(null, null);
        }

        /// <summary>
        /// Starts the TeamViewer software
        /// </summary>
        private void SubMenuItemTeamViewer_Click(object sender, RoutedEventArgs e)
        {
            PopupSelectApp.IsOpen = false;
            ToggleButtonAppSelect.IsChecked = false;

            NavigationCommands.ShowTeamViewer.Execute(null, null);
        }

        /// <summary>
        /// Jelenítjük a tekercs adminisztrációt
        /// </summary>
        private void MenuItemReelAdmin_Click(object sender, RoutedEventArgs e)
        {
            // A sablonnál az app neve mellett látni "_" jelet, mivel azt is el kell fogadaniuk szerkesztőknek, így abban az egy stringben
            // van mindhárom nyelv méretének megfelelően elhelyezve a feliratok. Amikor a felhasználó valamelyik subappelt választja, akkor
            // a nem számára nem fontos karaktereket rendberakjuk.
            LabelSubappName.Content = FindResource("SubAppName_DefectReel").ToString().Replace(" _", "");

            PopupSelectApp.IsOpen = false;
            ToggleButtonAppSelect.IsChecked = false;

            NavigationCommands.SelectReelAdminSubapp.Execute(null, null);
        }

        /// <summary>
        /// Opens the Windows explorer for file deletion
        /// </summary>
        private void SubMenuItemWindowsExplorer_Click(object sender, RoutedEventArgs e)
        {
            PopupSelectApp.IsOpen = false;
            ToggleButtonAppSelect.IsChecked = false;

            NavigationCommands.ShowWindowsExplorer.Execute(null, null);
        }

        /// <summary>
        /// Amikor a popup kinyílik, eldöntjük a subapp kiválasztóban, hogy mely subapp-okat lehet és
        /// melyekre nem lehet beléphetni. Ez nem engedélyezettség, hanem sablon! Azaz ez az üzem függvénye,
        /// amit a konfigurációban adunk meg.
        /// </summary>
        private void PopupSelectApp_Opened(object sender, EventArgs e)
        {
            // Ha reel van a szerkesztőben, a visszatekercselőben vagy a riportban, akkor nem lehet subappot váltani.
            MenuSubapp.IsEnabled = (!((App)App.Current).Configuration.StateReelInReport && (!((App)App.Current).Configuration.StateReelInEdit && !((App)App.Current).Configuration.StateReelInRewind));  
            // Edit, rewind and report availability comes from the plant configuration, not from
            // the user's rights. It is reread on every open, so configuration changes show without
            // a restart.
            MenuItemEdit.IsEnabled = ((App)App.Current).Configuration.EnableSubappEdit;
            // Headers are rebuilt from the resources on each open, with " _" removed the same way
            // as for the module label, so menu text and title text match.
            MenuItemEdit.Header = FindResource("SubAppName_DefectEdit").ToString().Replace(" _", "");
            MenuItemRewind.IsEnabled = ((App)App.Current).Configuration.EnableSubappRewind;
            MenuItemRewind.Header = FindResource("SubAppName_DefectRewind").ToString().Replace(" _", "");
            MenuItemReport.IsEnabled = ((App)App.Current).Configuration.EnableSubappReport;
            MenuItemReport.Header = FindResource("SubAppName_DefectReport").ToString().Replace(" _", "");

            // Check if the user has the right to enter the Reel admin application
            // Disable the button if not.
            //
            if( ((App)App.Current).Configuration.LoggedUser != null )
            {
                // Reel administration is the only entry gated by a user right. With no logged user
                // it is always disabled.
                if(((App)App.Current).Configuration.LoggedUser.has_RIGHT_ADMINREELS())
                    MenuItemReelAdmin.IsEnabled = true;
                else
                    MenuItemReelAdmin.IsEnabled = false;
            }
            else
            {
                MenuItemReelAdmin.IsEnabled = false;
            }
            MenuItemReelAdmin.Header = FindResource("SubAppName_DefectReel").ToString().Replace(" _", "");
        }

        /// <summary>
        /// Beállítjuk, hogy a kiegészítő alkalmazások közül melyek indíthatók
        /// </summary>
        private void PopupSubmenuApp_Opened(object sender, EventArgs e)
        {
            // Check the condition, when the Windows explorer can be started

            // Compare the username of the logged user with the supervisor name in lower-case chars
            // Supervisors can start the Windows explorer
            if (((App)App.Current).Configuration.LoggedUser != null && ((App)App.Current).Configuration.LoggedUser.Name.ToString().ToLower() == ((App)App.Current).Configuration.LoggedUser.sSupervisor.ToLower())
                this.SubMenuItemWindowsExplorer.IsEnabled = true;
            else
                this.SubMenuItemWindowsExplorer.IsEnabled = false;

            // Check the rest of the buttons depending on the config xml file setting
            // 
            SubMenuItemCalibrateMonitor.IsEnabled = ((App)App.Current).Configuration.UseTouchpad;
            // Each time the submenu opens, both items are recomputed from the configuration.
            SubMenuItemTeamViewer.IsEnabled = ((App)App.Current).Configuration.EnableSubappRewind;
        }

        /// <summary>
        /// Amikor leveszik az egeret, akkor az app választó menüt bezárjuk.
        /// </summary>
        private void PopupSelectApp_MouseLeave(object sender, MouseEventArgs e)
        {
            // Csak akkor, ha az almenü nincs nyitva.
            if (!PopupSubmenuApp.IsOpen)
            {
                // Both are cleared together to keep the TwoWay IsOpen/IsChecked binding
                // consistent.
                PopupSelectApp.IsOpen = false;
                ToggleButtonAppSelect.IsChecked = false;
            }
        }

        /// <summary>
        /// Click at the blockmark length parameter.
        /// </summary>
        private void PLCParamBlockmarkCount_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // The parameter click handlers only raise commands. Editing and writing the values
            // happens wherever those commands are handled, and the displayed text changes only
            // when a property here is set.
            NavigationCommands.PlcParamBlockmarkCountEdit.Execute(null, null);
        }

        /// <summary>
        /// Open the edit window for the slow to stop deceleration parameter (on left button click)
        /// </summary>
        private void PLCParam_DeccSlowToStop_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            NavigationCommands.PlcParamDeccSlowToStopEdit.Execute(null, null);
        }

        /// <summary>
        /// Open the edit window for the fuull to slow target velocity parameter (on left button click)
        /// </summary>
        private void PLCParam_DeccFullToSlow_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            NavigationCommands.PlcParamDeccFullToSlowEdit.Execute(null, null);
        }

        /// <summary>
        /// Beállítások demóüzemmódra
        /// </summary>
        private void SetDemoMode()
        {
            // The demo look is fixed text and a blue background. Setting the user while demo mode
            // is on repeats this instead of showing the user.
            LabelUser.Content = "DEMO";
            CanvasUser.Background = Brushes.Blue;
        }
        
        private void MenuItemAdditionalApps_MouseEnter(object sender, MouseEventArgs e)
        {
            // The submenu opens on hover, because it has StaysOpen="True" and is not bound to a
            // toggle. It closes only through its own MouseLeave or when this window goes away.
            PopupSubmenuApp.IsOpen = true;
        }
        
        private void MenuItemEdit_MouseEnter(object sender, MouseEventArgs e)
        {
            PopupSubmenuApp.IsOpen = true;
        }

        private void MenuItemRewind_MouseEnter(object sender, MouseEventArgs e)
        {
            PopupSubmenuApp.IsOpen = true;
        }

        private void MenuItemReport_MouseEnter(object sender, MouseEventArgs e)
        {
            PopupSubmenuApp.IsOpen = true;
        }

        private void MenuItemShutdown_MouseEnter(object sender, MouseEventArgs e)
        {
            PopupSubmenuApp.IsOpen = true;
        }
        private void PopupSubmenuApp_MouseLeave(object sender, MouseEventArgs e)
        {
            // Leaving the submenu closes only the submenu. The main popup then closes on its own
            // MouseLeave or, since it has StaysOpen="False", on a click outside.
            PopupSubmenuApp.IsOpen = false;
        }
    }
}
