/*
 * Runs the main window's startup in one pass. It sets the window's shape from the configured
 * window mode and registers the navigation command bindings. It then places the title, navigation
 * and button bars and opens the configured startup subapp. Next it connects to the data server,
 * waits for the TwinCAT link when starting in Rewind, creates the PlaceControl, shows the login
 * dialog and offers to resume an interrupted reel. All results go into the App instance's
 * Configuration, DataServer and PlaceControl, and the splash screen reports progress. The order
 * matters: the interrupted-reel check needs the data server and the logged-in user set by earlier
 * steps.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Input;

using SyraTro.Commands;
using SyraTro.Data.Query;
using SyraTro.HMI.Utilities;
using SyraTro.Logging;
using SyraTro.Placement;

namespace SyraTro.SyraTroScreen
{
    /// <summary>
    /// Interaktionslogik für MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Runs the whole startup in one call on the thread that owns the window, since it sets
        /// window properties directly. Everything that waits here blocks the window until the
        /// method returns: the two ten-second retry loops, the modal login dialog and the
        /// half-second sleep.
        /// </summary>
        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Host name and port are filled in by PlaceControl.IsTwinCATAvailable through out.
            // They stay empty and 0 unless the startup subapp is Rewind.
            string hostNameControl = "";
            // Both values are read only inside the Rewind branch of the TwinCAT check further
            // down. Every other startup subapp leaves them at these defaults.
            int portControl = 0;
            // This outer try catches any exception from the steps below, including those rethrown
            // by the inner catch blocks. Its catch logs the exception and shows a message instead
            // of letting it escape the handler, and the finally block always reveals the user
            // interface.
            try
            {
                // This inner try covers only the window layout. A failure here is logged with its
                // exception text and rethrown, so the outer catch logs it a second time as a
                // startup failure.
                try
                {
                    // init the window
                    Title = ((App)Application.Current).Configuration.ProductName;
                    // Only the three listed modes change the window. Any other value keeps the
                    // properties declared in the markup. Only the Maximized case calls
                    // BeginDisplay on the splash screen; the later Loading and EndDisplay calls
                    // run in every mode.
                    switch (((App)Application.Current).Configuration.WindowMode)
                    {
                        case WindowMode.Maximized:
                            // The splash text is the loading message with the executing assembly's
                            // four-part version string appended directly after it.
                            SyraTro.HMI.Utilities.SplashScreen.BeginDisplay(Properties.Resources.SplashScreenMsgAppLoading + Assembly.GetExecutingAssembly().GetName().Version.ToString());
                            SyraTro.HMI.Utilities.SplashScreen.Loading(FindResource(Properties.Resources.ResourceTranslateStartupSyraTroScreen68Key).ToString());
                            // Each case sets the same four window properties: startup location,
                            // state, style and resize mode. The Maximized case picks style and
                            // resize mode from the Rewind flag below.
                            WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
                            WindowState = System.Windows.WindowState.Maximized;
                            // With the Rewind subapp enabled the maximized window has no border
                            // and cannot be resized. Otherwise it keeps a normal border and stays
                            // resizable.
                            if (((App)Application.Current).Configuration.EnableSubappRewind)
                            {
                                // maximum size for rewind subapp but required border for window behaviour
                                WindowStyle = System.Windows.WindowStyle.None;
                                ResizeMode = System.Windows.ResizeMode.NoResize;
                            }
                            else
                            {
                                // small border for edit and report subapp
                                WindowStyle = System.Windows.WindowStyle.SingleBorderWindow;
                                ResizeMode = System.Windows.ResizeMode.CanResize;
                            }
                            break;
                        // TC_Parallel gives the same borderless, fixed, maximized window as
                        // Maximized with Rewind enabled, but it never starts the splash screen.
                        case WindowMode.TC_Parallel:
                            WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
                            WindowState = System.Windows.WindowState.Maximized;
                            WindowStyle = System.Windows.WindowStyle.None;
                            ResizeMode = System.Windows.ResizeMode.NoResize;
                            break;
                        // TC_Integrated keeps the window in Normal state so the configured
                        // rectangle below takes effect. The zero-size grid rows and column
                        // collapse the tab button column, title bar and navigation bar, leaving
                        // only the main content area.
                        case WindowMode.TC_Integrated:
                            WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
                            WindowState = System.Windows.WindowState.Normal;
                            WindowStyle = System.Windows.WindowStyle.None;
                            ResizeMode = System.Windows.ResizeMode.NoResize;
                            TabButtonColumn.Width = new GridLength(0.0);
                            TitleBarRow.Height = new GridLength(0.0);
                            NavigationBarRow.Height = new GridLength(0.0);

                            // Position and size are copied one to one from WindowRect. For
                            // example, a rectangle of X 100, Y 50, Width 800 and Height 600 puts
                            // the window at Left 100 and Top 50 with that size.
                            Left = ((App)Application.Current).Configuration.WindowRect.X;
                            Top = ((App)Application.Current).Configuration.WindowRect.Y;
                            Width = ((App)Application.Current).Configuration.WindowRect.Width;
                            Height = ((App)Application.Current).Configuration.WindowRect.Height;

                            // set default as TC integrated mode
                            RectangleMainBorderShadow.Visibility = System.Windows.Visibility.Hidden;
                            // The canvas takes over the brush of the shadow rectangle hidden just
                            // above. The fill colour therefore stays visible while the shadow
                            // itself is gone.
                            CanvasMain.Background = RectangleMainBorderShadow.Fill;

                            break;
                    }
                }
                catch (Exception exception)
                {
                    // The exception is logged here before it is rethrown to the outer handler, so
                    // the layout failure appears in the log on its own.
                    SyraTro.Logging.Log.Save(Log.LogType.Fatal, Log.LogLevel.HighImportance, this, Properties.Resources.LogTextException, exception.ToString());
                    throw exception;
                }

                // update rewinder status
                _wndTitleBar.ShowRewinderStatus(((App)Application.Current).Configuration.ShowRewinderStatus);
                // hide default wait load logo
                _wndJobmanager.LabelWaitLoad.Visibility = System.Windows.Visibility.Hidden;

                // initialize the user interface
                SyraTro.HMI.Utilities.SplashScreen.Loading(FindResource(Properties.Resources.ResourceTranslateStartupSyraTroScreen69Key).ToString());

                // define commands
                CommandBindings.Add(new CommandBinding(SyraTro.Commands.NavigationCommands.ChangeUser, CmdHandleChangeUserExecuted, CmdHandleChangeUserCanExecute));
                // Each binding links a routed command to its Executed handler and, where one is
                // given, a CanExecute handler. A binding with only an Executed handler reports the
                // command as executable whenever routing reaches this window.
                CommandBindings.Add(new CommandBinding(SyraTro.Commands.NavigationCommands.EnableTooltips, CmdHandleEnableTooltipsExecuted, CmdHandleEnableTooltipsCanExecute));
                CommandBindings.Add(new CommandBinding(SyraTro.Commands.NavigationCommands.ShowHelp, CmdHandleShowHelpExecuted, CmdHandleShowHelpCanExecute));
                // HideHelp has no CanExecute handler, so it is always enabled here, unlike
                // ShowHelp on the line before.
                CommandBindings.Add(new CommandBinding(SyraTro.Commands.NavigationCommands.HideHelp, CmdHandleHideHelpExecuted));
                CommandBindings.Add(new CommandBinding(SyraTro.Commands.NavigationCommands.SwitchTC, CmdHandleSwitchTCExecuted, CmdHandleSwitchTCCanExecute));
                CommandBindings.Add(new CommandBinding(SyraTro.Commands.NavigationCommands.SelectEditSubapp, CmdHandleSelectSubappEditExecuted, CmdHandleSelectSubappEditCanExecute));
                CommandBindings.Add(new CommandBinding(SyraTro.Commands.NavigationCommands.SelectRewindSubapp, CmdHandleSelectSubappRewindExecuted, CmdHandleSelectSubappRewindCanExecute));
                CommandBindings.Add(new CommandBinding(SyraTro.Commands.NavigationCommands.SelectReportSubapp, CmdHandleSelectSubappReportExecuted, CmdHandleSelectSubappReportCanExecute));
                CommandBindings.Add(new CommandBinding(SyraTro.Commands.NavigationCommands.SelectProtocolViewerSubapp, CmdHandleSelectSubappProtocolViewerExecuted, CmdHandleSelectSubappProtocolViewerCanExecute));
                CommandBindings.Add(new CommandBinding(SyraTro.Commands.NavigationCommands.SelectReelAdminSubapp, CmdHandleSelectSubappReelAdminExecuted, CmdHandleSelectSubappReelAdminCanExecute));
                CommandBindings.Add(new CommandBinding(SyraTro.Commands.NavigationCommands.ShowReelManagerInEditMode, CmdHandleShowReelManagerInEditModeExecuted, CmdHandleShowReelManagerInEditModeCanExecute));
                CommandBindings.Add(new CommandBinding(SyraTro.Commands.NavigationCommands.ShowReelProtocolInEditMode, CmdHandleShowReelProtocolInEditModeExecuted, CmdHandleShowReelProtocolInEditModeCanExecute));
                CommandBindings.Add(new CommandBinding(SyraTro.Commands.NavigationCommands.ShowReelManagerInRewindMode, CmdHandleShowReelManagerInRewindModeExecuted, CmdHandleShowReelManagerInRewindModeCanExecute));
                CommandBindings.Add(new CommandBinding(SyraTro.Commands.NavigationCommands.ShowRewinderInRewindMode, CmdHandleShowRewinderInRewindModeExecuted, CmdHandleShowRewinderInRewindModeCanExecute));
                CommandBindings.Add(new CommandBinding(SyraTro.Commands.NavigationCommands.ShowReelManagerInReportMode, CmdHandleShowReelManagerInReportModeExecuted, CmdHandleShowReelManagerInReportModeCanExecute));
                CommandBindings.Add(new CommandBinding(SyraTro.Commands.NavigationCommands.ShowServiceInEditMode, CmdHandleShowServiceInEditModeExecuted, CmdHandleShowServiceInEditModeCanExecute));
                CommandBindings.Add(new CommandBinding(SyraTro.Commands.NavigationCommands.ShowServiceInRewindMode, CmdHandleShowServiceInRewindModeExecuted, CmdHandleShowServiceInRewindModeCanExecute));
                CommandBindings.Add(new CommandBinding(SyraTro.Commands.NavigationCommands.ShowServiceInReportMode, CmdHandleShowServiceInReportModeExecuted, CmdHandleShowServiceInRewindModeCanExecute));
                // The Reel*, PlcParam*, navigation-path and service commands from here down have
                // no CanExecute handlers. Several of them are executed from code rather than
                // buttons. The startup switch below uses NavigationPath and the interrupted-reel
                // prompt uses ReelSelectedInRewindMode, so these bindings must exist before those
                // calls.
                CommandBindings.Add(new CommandBinding(SyraTro.Commands.NavigationCommands.ReelSelectedInEditMode, CmdHandleReelSelectedInEditModeExecuted));
                CommandBindings.Add(new CommandBinding(SyraTro.Commands.NavigationCommands.ReelSelectedInPDFReportMode, CmdHandleReelSelectedInPDFReportModeExecuted));
                CommandBindings.Add(new CommandBinding(SyraTro.Commands.NavigationCommands.ReelSelectedInPDFLabelMode, CmdHandleReelSelectedInPDFLabelModeExecuted));
                CommandBindings.Add(new CommandBinding(SyraTro.Commands.NavigationCommands.ReelSelectedInRewindMode, CmdHandleReelSelectedInRewindModeExecuted));
                CommandBindings.Add(new CommandBinding(SyraTro.Commands.NavigationCommands.ReelCompletedInEditMode, CmdHandleReelCompletedInEditModeExecuted));
                CommandBindings.Add(new CommandBinding(SyraTro.Commands.NavigationCommands.ReelCompletedInRewindMode, CmdHandleReelCompletedInRewindModeExecuted));
                CommandBindings.Add(new CommandBinding(SyraTro.Commands.NavigationCommands.ReelCompletedInProtocolViewerMode, CmdHandleReelCompletedInProtocolViewerModeExecuted));
                CommandBindings.Add(new CommandBinding(SyraTro.Commands.NavigationCommands.ReelReloadAfterCut, CmdHandleReelReloadAfterCutExecuted));
                CommandBindings.Add(new CommandBinding(SyraTro.Commands.NavigationCommands.ReelReloadAfterDirectionTurn, CmdHandleReelReloadAfterDirectionTurnExecuted));
                CommandBindings.Add(new CommandBinding(SyraTro.Commands.NavigationCommands.RewinderPLCParamChanged, CmdHandleRewinderPLCParamChangedExecuted));
                // NavigationPath receives the text built by the startup switch, either the subapp
                // name alone or name, separator and a resource text.
                CommandBindings.Add(new CommandBinding(SyraTro.Commands.NavigationCommands.NavigationPath, CmdHandleNavigationPathExecuted));
                CommandBindings.Add(new CommandBinding(SyraTro.Commands.NavigationCommands.NavigationPathVisible, CmdHandleNavigationPathVisibleExecuted));
                CommandBindings.Add(new CommandBinding(SyraTro.Commands.NavigationCommands.PlcParamDeccFullToSlowEdit, CmdHandleEditPLCParamDeccFullToSlowExecuted));
                CommandBindings.Add(new CommandBinding(SyraTro.Commands.NavigationCommands.PlcParamDeccSlowToStopEdit, CmdHandleEditPLCParamDeccSlowToStopExecuted));
                CommandBindings.Add(new CommandBinding(SyraTro.Commands.NavigationCommands.PlcParamBlockmarkCountEdit, CmdHandleEditPLCParamBlockmarkCountExecuted));
                CommandBindings.Add(new CommandBinding(SyraTro.Commands.NavigationCommands.SetReelDeleted, CmdHandleSetReelDeletedExecuted));
                CommandBindings.Add(new CommandBinding(SyraTro.Commands.NavigationCommands.SetReelRestore, CmdHandleSetReelRestoreExecuted));
                CommandBindings.Add(new CommandBinding(SyraTro.Commands.NavigationCommands.Shutdown, CmdHandleShutdownExecuted));
                CommandBindings.Add(new CommandBinding(SyraTro.Commands.NavigationCommands.CalibrateMonitor, CmdHandleCalibrateMonitorExecuted));
                CommandBindings.Add(new CommandBinding(SyraTro.Commands.NavigationCommands.ShowTeamViewer, CmdHandleShowTeamViewerExecuted));
                CommandBindings.Add(new CommandBinding(SyraTro.Commands.NavigationCommands.ShowWindowsExplorer, CmdHandleShowWindowsExplorerExecuted));
                CommandBindings.Add(new CommandBinding(SyraTro.Commands.NavigationCommands.ReconnectDataserver, CmdHandleReconnectDataserverExecuted));
                CommandBindings.Add(new CommandBinding(SyraTro.Commands.NavigationCommands.BarcodeReceived, CmdHandleBarcodeReceivedExecuted));
                CommandBindings.Add(new CommandBinding(SyraTro.Commands.NavigationCommands.ReelSetCustomerId, CmdHandleReelSetCustomerId));

                // load user interface components
                ContentPresenterTitleBar.Content = _wndTitleBar.RootGrid;
                // The bars are shown by placing each component's RootGrid into its content
                // presenter. The components themselves are not added to the window.
                ContentPresenterNavigationBar.Content = _wndNavigationBar.RootGrid;
                ContentPresenterVerticalButtonBarGlobal.Content = _wndTabButtonBarGlobal.RootGrid;

                // configure measdata show filter for roll map window
                ((App)Application.Current).Configuration.TCDataToShow = HMI.RollMap.MeasDataToShow.NONE;
                ((App)Application.Current).Configuration.SporadicSISDataToShow = HMI.RollMap.MeasDataToShow.NONE;
                ((App)Application.Current).Configuration.SporadicICMDataToShow = HMI.RollMap.MeasDataToShow.NONE;
                ((App)Application.Current).Configuration.SporadicBarcodeDataToShow = HMI.RollMap.MeasDataToShow.NONE;
                ((App)Application.Current).Configuration.SporadicIncoCheckDataToShow = HMI.RollMap.MeasDataToShow.NONE;

                // select application subapp
                _wndTitleBar.SelectedSubapp = ((App)Application.Current).Configuration.StartupSubapp;
                ((App)Application.Current).Configuration.ActualSubapp = ((App)Application.Current).Configuration.StartupSubapp;
                // Each case stores the translated subapp name in ActualSubappName and sends a
                // navigation path to NavigationPath. It then places a button bar in the vertical
                // bar presenter and a main view in ContentPresenterMain. Edit and ProtocolViewer
                // share the Edit button bar. Every case except ReelAdmin shows the job manager. A
                // startup subapp not listed here leaves the name, path and presenters unset.
                switch (((App)Application.Current).Configuration.StartupSubapp)
                {
                    case Subapp.Edit:
                        ((App)Application.Current).Configuration.ActualSubappName = FindResource(Properties.Resources.ResourceTranslateStartupSyraTroScreen70Key).ToString();
                        // With a null target the routed command starts at the element that has
                        // keyboard focus. The handler bound above runs only if routing from there
                        // reaches this window. The path has the form subapp name, separator, then
                        // the shared resource text used in four cases.
                        SyraTro.Commands.NavigationCommands.NavigationPath.Execute(((App)Application.Current).Configuration.ActualSubappName + Properties.Resources.NavigationPathSeparator + FindResource(Properties.Resources.ResourceTranslateStartupSyraTroScreen19Key).ToString(), null);
                        ContentPresenterVerticalButtonBarEdit.Content = _wndTabButtonBarEdit.RootGrid;
                        ContentPresenterMain.Content = _wndJobmanager.RootGrid;
                        break;
                    // Rewind differs from Edit only in its name text and its button bar, and it is
                    // the only subapp that triggers the TwinCAT check and the interrupted-reel
                    // prompt further down.
                    case Subapp.Rewind:
                        ((App)Application.Current).Configuration.ActualSubappName = FindResource(Properties.Resources.ResourceTranslateStartupSyraTroScreen71Key).ToString();
                        SyraTro.Commands.NavigationCommands.NavigationPath.Execute(((App)Application.Current).Configuration.ActualSubappName + Properties.Resources.NavigationPathSeparator + FindResource(Properties.Resources.ResourceTranslateStartupSyraTroScreen19Key).ToString(), null);
                        ContentPresenterVerticalButtonBarEdit.Content = _wndTabButtonBarRewind.RootGrid;
                        ContentPresenterMain.Content = _wndJobmanager.RootGrid;
                        break;
                    case Subapp.ProtocolViewer:
                        ((App)Application.Current).Configuration.ActualSubappName = FindResource(Properties.Resources.ResourceTranslateStartupSyraTroScreen72Key).ToString();
                        SyraTro.Commands.NavigationCommands.NavigationPath.Execute(((App)Application.Current).Configuration.ActualSubappName + Properties.Resources.NavigationPathSeparator + FindResource(Properties.Resources.ResourceTranslateStartupSyraTroScreen19Key).ToString(), null);
                        ContentPresenterVerticalButtonBarEdit.Content = _wndTabButtonBarEdit.RootGrid;
                        ContentPresenterMain.Content = _wndJobmanager.RootGrid;
                        break;
                    case Subapp.Report:
                        ((App)Application.Current).Configuration.ActualSubappName = FindResource(Properties.Resources.ResourceTranslateStartupSyraTroScreen73Key).ToString();
                        SyraTro.Commands.NavigationCommands.NavigationPath.Execute(((App)Application.Current).Configuration.ActualSubappName + Properties.Resources.NavigationPathSeparator + FindResource(Properties.Resources.ResourceTranslateStartupSyraTroScreen19Key).ToString(), null);
                        ContentPresenterVerticalButtonBarEdit.Content = _wndTabButtonBarReport.RootGrid;
                        ContentPresenterMain.Content = _wndJobmanager.RootGrid;
                        break;
                    case Subapp.ReelAdmin:
                        ((App)Application.Current).Configuration.ActualSubappName = FindResource(Properties.Resources.ResourceTranslateStartupSyraTroScreen74Key).ToString();
                        // ReelAdmin is the only case whose path is the subapp name alone. It gets
                        // the empty button bar and the reel admin view instead of the job manager.
                        SyraTro.Commands.NavigationCommands.NavigationPath.Execute(((App)Application.Current).Configuration.ActualSubappName, null);
                        ContentPresenterVerticalButtonBarEdit.Content = _wndTabButtonBarEmpty.RootGrid;
                        ContentPresenterMain.Content = _wndReelAdmin.RootGrid;
                        break;
                }

                // try to connect the dataserver
                SyraTro.HMI.Utilities.SplashScreen.Loading(FindResource(Properties.Resources.ResourceTranslateStartupSyraTroScreen75Key).ToString());
                // The DataQuery is created and both event handlers are attached before any connect
                // call. Any status change raised while connecting therefore already has a
                // subscriber. DataServer is assigned first, so it is non-null for every later step
                // once this block completes.
                try
                {
                    ((App)Application.Current).DataServer = new DataQuery();
                    ((App)Application.Current).DataServer.AddConnectStatusChangeEvent(DataServer_ConnectStatusChangedEvent);
                    ((App)Application.Current).DataServer.AddSummaryDataChangeEvent(DataServer_SummaryDataChangedEvent);
                    // A connection is tried only when there is a configuration with at least one
                    // location entry. If any of the three checks fails, no connection is attempted
                    // and IsDataserverConnected keeps whatever value it had. Startup carries on
                    // either way.
                    if (((App)Application.Current).DataServer.Configuration != null)
                    {
                        if (((App)Application.Current).DataServer.Configuration.DataServerLocationInfoList != null)
                        {
                            if (((App)Application.Current).DataServer.Configuration.DataServerLocationInfoList.Count > 0)
                            {
                                // Only the first entry of DataServerLocationInfoList.Values is
                                // used. Its IP and port replace the placeholders in the splash
                                // message before the first ConnectByIndex(0) attempt.
                                SyraTro.HMI.Utilities.SplashScreen.Loading(FindResource(Properties.Resources.ResourceTranslateStartupSyraTroScreen75Key).ToString().Replace(Properties.Resources.ReplacementSymbolIP, ((App)Application.Current).DataServer.Configuration.DataServerLocationInfoList.Values.ElementAt(0).IP).Replace(Properties.Resources.ReplacementSymbolPort, ((App)Application.Current).DataServer.Configuration.DataServerLocationInfoList.Values.ElementAt(0).Port.ToString()));
                                ((App)Application.Current).IsDataserverConnected = ((App)Application.Current).DataServer.ConnectByIndex(0);
                                // The start time is taken after the first attempt, so the loop
                                // allows up to ten further seconds of retries on top of it.
                                DateTime timeStart = DateTime.Now;
                                // The loop retries ConnectByIndex(0) immediately with no pause
                                // between attempts. The number of tries therefore depends on how
                                // long each attempt takes, and it stops on success or once ten
                                // seconds have passed.
                                while (((App)Application.Current).IsDataserverConnected == false && (DateTime.Now - timeStart).TotalSeconds < 10)
                                {
                                    // The countdown is 10 minus the elapsed seconds rounded by
                                    // Convert.ToInt32, which rounds to the nearest even number on
                                    // a tie. For example, 3.6 s gives 4 and shows 6, while 2.5 s
                                    // gives 2 and shows 8.
                                    SyraTro.HMI.Utilities.SplashScreen.Loading(FindResource(Properties.Resources.ResourceTranslateStartupSyraTroScreen77Key).ToString().Replace(Properties.Resources.ReplacementSymbolIP, ((App)Application.Current).DataServer.Configuration.DataServerLocationInfoList.Values.ElementAt(0).IP).Replace(Properties.Resources.ReplacementSymbolPort, ((App)Application.Current).DataServer.Configuration.DataServerLocationInfoList.Values.ElementAt(0).Port.ToString()).Replace(Properties.Resources.ReplacementSymbolCount, (10 - Convert.ToInt32((DateTime.Now - timeStart).TotalSeconds)).ToString()));
                                    ((App)Application.Current).IsDataserverConnected = ((App)Application.Current).DataServer.ConnectByIndex(0);
                                }
                                // A failed connection only logs an error and shows a warning box.
                                // Startup goes on without the data server, and later steps must
                                // cope with an unconnected DataServer.
                                if (((App)Application.Current).IsDataserverConnected == false)
                                {
                                    SyraTro.Logging.Log.Save(Log.LogType.Error, Log.LogLevel.HighImportance, this, String.Format(Properties.Resources.LogTextDSConnectNotAvailable, ((App)Application.Current).DataServer.Configuration.DataServerLocationInfoList.Values.ElementAt(0).IP, ((App)Application.Current).DataServer.Configuration.DataServerLocationInfoList.Values.ElementAt(0).Port), "");
                                    TouchMessageBox.Show(FindResource(Properties.Resources.ResourceTranslateStartupSyraTroScreen78Key).ToString(), FindResource(Properties.Resources.ResourceTranslateStartupSyraTroScreen79Key).ToString(), MessageBoxButton.OK, MessageBoxImage.Warning, true, true, "");
                                }
                                else
                                {
                                    // The success entry reads IP and Port from the DataServer
                                    // itself rather than from the location list used in the
                                    // messages above.
                                    SyraTro.Logging.Log.Save(Log.LogType.Info, Log.LogLevel.HighImportance, this, String.Format(Properties.Resources.LogTextDSConnectAvailable, ((App)Application.Current).DataServer.IP, ((App)Application.Current).DataServer.Port), "");
                                }
                            }
                        }
                    }
                }
                catch (Exception exception)
                {
                    // The fatal entry reports the first location's address together with the
                    // exception text. The exception is then rethrown to the outer catch, so the
                    // remaining startup steps are skipped.
                    SyraTro.Logging.Log.Save(Log.LogType.Fatal, Log.LogLevel.HighImportance, this, String.Format(Properties.Resources.LogTextDSConnectNotAvailable, ((App)Application.Current).DataServer.Configuration.DataServerLocationInfoList.Values.ElementAt(0).IP, ((App)Application.Current).DataServer.Configuration.DataServerLocationInfoList.Values.ElementAt(0).Port), exception.ToString());
                    throw exception;
                }

                // TwinCAT connection check
                if (((App)Application.Current).Configuration.StartupSubapp == Subapp.Rewind)
                {
                    // The TwinCAT check runs only when the configured startup subapp is Rewind.
                    // The call fills hostNameControl and portControl on every attempt, and the
                    // splash messages show those values.
                    bool success = PlaceControl.IsTwinCATAvailable(out hostNameControl, out portControl);
                    // The first message shows the host and port returned by the first check.
                    SyraTro.HMI.Utilities.SplashScreen.Loading(FindResource(Properties.Resources.ResourceTranslateStartupSyraTroScreen80Key).ToString().Replace(Properties.Resources.ReplacementSymbolIP, hostNameControl).Replace(Properties.Resources.ReplacementSymbolPort, portControl.ToString()));
                    DateTime timeStart = DateTime.Now;
                    // This retry loop has the same shape as the data server loop: immediate
                    // repeats until success or ten seconds. When it ends, startup continues
                    // whether or not the check succeeded, and the PlaceControl below is created in
                    // every case.
                    while (success == false && (DateTime.Now - timeStart).TotalSeconds < 10)
                    {
                        // Here the remaining time is rounded with Math.Round, which also rounds to
                        // even on a tie, and placed where the port placeholder stands. For
                        // example, 3.4 s elapsed gives Math.Round(6.6), which shows 7.
                        SyraTro.HMI.Utilities.SplashScreen.Loading(FindResource(Properties.Resources.ResourceTranslateStartupSyraTroScreen81Key).ToString().Replace(Properties.Resources.ReplacementSymbolIP, hostNameControl).Replace(Properties.Resources.ReplacementSymbolPort, (Math.Round(10 - (DateTime.Now - timeStart).TotalSeconds)).ToString()));
                        success = PlaceControl.IsTwinCATAvailable(out hostNameControl, out portControl);
                    }
                }

                // setup PLC handler
                // the place control handles the whole PLC communication with the machine and is available via the application context
                try
                {
                    ((App)Application.Current).PlaceControl = null;
                    ((App)Application.Current).PlaceControl = new PlaceControl();
                }
                catch (Exception exception)
                {
                    ((App)Application.Current).PlaceControl = null;
                    // If construction fails, PlaceControl stays null and the warning appends the
                    // exception message after a blank line. Startup is not aborted, so later code
                    // may meet a null PlaceControl.
                    TouchMessageBox.Show(FindResource(Properties.Resources.ResourceTranslateStartupSyraTroScreen82Key).ToString() + System.Environment.NewLine + System.Environment.NewLine + exception.Message, FindResource(Properties.Resources.ResourceTranslateStartupSyraTroScreen83Key).ToString(), MessageBoxButton.OK, MessageBoxImage.Warning, true, true, "");
                }

                // logged user
                SyraTro.HMI.Utilities.SplashScreen.Loading(FindResource(Properties.Resources.ResourceTranslateStartupSyraTroScreen84Key).ToString());
                // ShowDialog blocks until the login window closes. Its SelectedOperator then
                // decides which of the three login outcomes below applies.
                LoginWindow loginWindow = new LoginWindow();
                loginWindow.ShowDialog();
                // A missing operator and an operator with an empty name both clear StateUserLogged
                // and write the logged-out entry. Only an operator with a name other than the
                // empty string becomes the logged-in user.
                if (loginWindow.SelectedOperator != null)
                {
                    if (loginWindow.SelectedOperator.Name != "")
                    {
                        // The operator is stored both on the title bar and in Configuration. The
                        // interrupted-reel check further down reads the Configuration copy.
                        _wndTitleBar.LoggedUser = loginWindow.SelectedOperator;
                        ((App)Application.Current).Configuration.LoggedUser = loginWindow.SelectedOperator;
                        ((App)Application.Current).Configuration.StateUserLogged = true;
                        Opacity = 0.99;

                        // load all service user
                        if (_wndService != null)
                        {
                            // Init is called only after a successful login and only when the
                            // service window exists.
                            _wndService.Init();
                        }

                        // log
                        SyraTro.Logging.Log.Save(Log.LogType.Info, Log.LogLevel.HighImportance, this, Properties.Resources.LogTextUserLoggedIn, ((App)Application.Current).Configuration.LoggedUser.Name);
                    }
                    else
                    {
                        ((App)Application.Current).Configuration.StateUserLogged = false;
                        SyraTro.Logging.Log.Save(Log.LogType.Info, Log.LogLevel.HighImportance, this, Properties.Resources.LogTextUserLoggedOut, "");
                    }
                }
                else
                {
                    ((App)Application.Current).Configuration.StateUserLogged = false;
                    // log
                    SyraTro.Logging.Log.Save(Log.LogType.Info, Log.LogLevel.HighImportance, this, Properties.Resources.LogTextUserLoggedOut, "");
                }

                // status screen message
                SyraTro.HMI.Utilities.SplashScreen.Loading(FindResource(Properties.Resources.ResourceTranslateStartupSyraTroScreen85Key).ToString());
                // Blocks the calling thread for 500 ms before the license management update runs.
                System.Threading.Thread.Sleep(500);

                // update license management
                updateLicenseManagement(0, 0);

                // status message
                SyraTro.HMI.Utilities.SplashScreen.Loading(FindResource(Properties.Resources.ResourceTranslateStartupSyraTroScreen86Key).ToString());
                // check if interrupted reel is available on dataserver
                if (((App)Application.Current).Configuration.IsReelInterrupted == true)
                {
                    // check on dataserver if the reel is still available
                    if (((App)Application.Current).DataServer != null)
                    {
                        // A reel that the data server no longer reports as available clears every
                        // stored interrupted-reel field, so the Rewind prompt below is skipped. If
                        // the server still reports it, or DataServer is null, the stored state is
                        // kept.
                        if (((App)Application.Current).DataServer.IsReelAvailable(((App)Application.Current).Configuration.InterruptedOrderId, ((App)Application.Current).Configuration.InterruptedOrderNumber, ((App)Application.Current).Configuration.InterruptedSubreelId) == false)
                        {
                            // reset interrupted reel state
                            ((App)Application.Current).Configuration.IsReelInterrupted = false;
                            ((App)Application.Current).Configuration.InterruptedOrderId = "";
                            ((App)Application.Current).Configuration.InterruptedOrderNumber = "";
                            ((App)Application.Current).Configuration.InterruptedSubreelId = "";
                            ((App)Application.Current).Configuration.InterruptedOrderFilePath = "";
                            ((App)Application.Current).Configuration.InterruptedReelPos = 0;
                        }
                    }
                }

                // select interrupted reel
                if (((App)Application.Current).Configuration.ActualSubapp == Subapp.Rewind)
                {
                    // check if a rewind process has been interrupted 
                    if (((App)Application.Current).Configuration.IsReelInterrupted == true)
                    {
                        // check user rights
                        if (((App)Application.Current).Configuration.LoggedUser != null)
                        {
                            // The prompt appears only for a logged-in user with the edit-reel
                            // right in Rewind mode. In every other case the interrupted-reel
                            // fields stay in Configuration untouched.
                            if (((App)Application.Current).Configuration.LoggedUser.has_RIGHT_EDITREEL_REWINDMODE() == true)
                            {
                                // ask for user input
                                string message = FindResource(Properties.Resources.ResourceTranslateStartupSyraTroScreen87Key).ToString() + System.Environment.NewLine + Properties.Resources.DefaultFieldSeparator + FindResource(Properties.Resources.ResourceTranslateStartupSyraTroScreen88Key).ToString() + Properties.Resources.DefaultFieldSeparator + Properties.Resources.DefaultFieldSeparator + ((App)Application.Current).Configuration.InterruptedOrderId + System.Environment.NewLine + Properties.Resources.DefaultFieldSeparator + FindResource(Properties.Resources.ResourceTranslateStartupSyraTroScreen89Key).ToString() + Properties.Resources.DefaultFieldSeparator + Properties.Resources.DefaultFieldSeparator + ((App)Application.Current).Configuration.InterruptedSubreelId + System.Environment.NewLine + System.Environment.NewLine + FindResource(Properties.Resources.ResourceTranslateStartupSyraTroScreen90Key).ToString();
                                // The message lists the order id and subreel id, each after a
                                // label framed by field separators, and the title formats the
                                // subreel id and order id into a resource text. Yes resumes the
                                // reel; No clears the stored interrupted-reel state.
                                if (TouchMessageBox.Show(message, String.Format(FindResource(Properties.Resources.ResourceTranslateStartupSyraTroScreen91Key).ToString(), ((App)Application.Current).Configuration.InterruptedSubreelId, ((App)Application.Current).Configuration.InterruptedOrderId), MessageBoxButton.YesNo, MessageBoxImage.Question, true, true, "").MessageBoxResult == MessageBoxResult.Yes)
                                {
                                    // load ordered reels
                                    if (((App)Application.Current).Configuration.SelectedReels != null)
                                    {
                                        ((App)Application.Current).Configuration.SelectedReels.Clear();
                                    }
                                    else
                                    {
                                        ((App)Application.Current).Configuration.SelectedReels = new List<SyraTro.Data.AvailableReel>();
                                    }
                                    // The reel entry carries only the unique reel id and the order
                                    // id. The stored order number, file path and reel position are
                                    // not copied into it.
                                    SyraTro.Data.AvailableReel availableInterruptedReel = new SyraTro.Data.AvailableReel();
                                    availableInterruptedReel.UniqueReelId = ((App)Application.Current).Configuration.InterruptedSubreelId;
                                    availableInterruptedReel.OrderId = ((App)Application.Current).Configuration.InterruptedOrderId;
                                    ((App)Application.Current).Configuration.SelectedReels.Add(availableInterruptedReel);
                                    // The command is executed without a parameter. The only reel
                                    // data prepared for it is the single entry just placed in
                                    // SelectedReels.
                                    SyraTro.Commands.NavigationCommands.ReelSelectedInRewindMode.Execute(null, null);
                                }
                                else
                                {
                                    ((App)Application.Current).Configuration.IsReelInterrupted = false;
                                    ((App)Application.Current).Configuration.InterruptedOrderFilePath = "";
                                    ((App)Application.Current).Configuration.InterruptedOrderId = "";
                                    ((App)Application.Current).Configuration.InterruptedSubreelId = "";
                                    ((App)Application.Current).Configuration.InterruptedReelPos = 0;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                // The outer catch ends startup with a fatal log entry and an error box, but the
                // handler still returns normally. The window stays open with whatever setup
                // finished before the failure.
                SyraTro.Logging.Log.Save(Log.LogType.Fatal, Log.LogLevel.HighImportance, this, Properties.Resources.LogTextStartupFailed, exception.ToString());
                TouchMessageBox.Show(FindResource(Properties.Resources.ResourceTranslateStartupSyraTroScreen92Key).ToString(), FindResource(Properties.Resources.ResourceTranslateStartupSyraTroScreen93Key).ToString(), MessageBoxButton.OK, MessageBoxImage.Error, true, true, "");
            }
            finally
            {
                // close the splash screen and show the user interface
                SyraTro.HMI.Utilities.SplashScreen.EndDisplay();
                // The finally block runs on every path, including after a failure, so the splash
                // screen always closes and RootGrid always becomes visible.
                RootGrid.Visibility = System.Windows.Visibility.Visible;
            }
        }
    }
}
