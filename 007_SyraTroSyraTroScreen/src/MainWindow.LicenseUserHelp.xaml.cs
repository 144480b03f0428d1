/*
 * Handles the main window's license polling, data-server events, shutdown and routed-command
 * handlers for changing user, showing or hiding help, switching to another application and
 * selecting the Edit sub-app. All of them read and write the shared configuration and data server
 * on the running App, and they drive the child windows held in fields such as _wndTitleBar and
 * _wndJobmanager. Selecting Edit first records the sub-app, then polls the license (possibly
 * blocking and showing dialogs), then swaps the content presenters. The help and switch handlers
 * find running processes by name, then confirm each one with a WMI query of its command line
 * before acting on it.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shapes;
using System.Diagnostics;
using SyraTro.Commands;
using SyraTro.Misc;
using SyraTro.Logging;
using SyraTro.HASPDongle;
using SyraTro.HMI.Utilities;
using System.Management;
using NavigationCommands = SyraTro.Commands.NavigationCommands;

namespace SyraTro.SyraTroScreen
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        #region private functions

        //
        // Update license management
        //
        private void updateLicenseManagement(int nbTries, int msToSleep)
        {
            // Set when a read ends in success or timeout; together with nbTries it ends the retry
            // loop.
            bool bTryDone = false;
            string msg = "";
            // Overwritten on the first pass, because the do-while always reads once, even when
            // nbTries is 0 or negative.
            ClientLicenseStatus licenseStatus = ClientLicenseStatus.FEATURE_ACCESS_DENIED;
            int tryReading = 0;
            do
            {
                // Polls the data server, which also returns a message text that is later shown in
                // the dialogs; with the Edit handler's arguments (5, 50) there are at most five
                // reads.
                licenseStatus = ((App)(Application.Current)).DataServer.GetLicenseStatus(
                    ((App)(Application.Current)).SubAppNeedsDongleLicense(),
                    out msg);
                tryReading++;

                // done
                if (licenseStatus == ClientLicenseStatus.NO_ERROR || licenseStatus == ClientLicenseStatus.LICENSE_TIMEOUT)
                {
                    bTryDone = true;
                }
                else // failed
                {
                    // The sleep also runs after the last failed attempt, so five failures block
                    // the calling thread for about 5 × 50 = 250 ms.
                    Thread.Sleep(msToSleep);
                    bTryDone = false;
                }

            } while (!bTryDone && tryReading < nbTries);

            // set the license In demo configuration
            bool bInDemoTmp = licenseStatus == ClientLicenseStatus.LICENSE_TIMEOUT;
            // The title bar and job manager flags change only when either differs from the new
            // state. The demo warning therefore appears once on entering demo mode, not on every
            // call, and leaving demo mode clears both flags without a dialog.
            if (_wndTitleBar.IsDemoMode != bInDemoTmp || _wndJobmanager.IsDemoMode != bInDemoTmp)
            {
                _wndTitleBar.IsDemoMode = bInDemoTmp;
                _wndJobmanager.IsDemoMode = bInDemoTmp;
                if (bInDemoTmp)
                {
                    // Logged and shown only on the transition into demo mode, with the data
                    // server's message as the dialog's second text.
                    Log.Save(Log.LogType.DEBUG, Log.LogLevel.INFO, this, "Demo mode", "");
                    TouchMessageBoxResult result =
                    TouchMessageBox.Show(
                        this.FindResource("InfoAccessDenied").ToString(),
                        msg,
                        MessageBoxButton.OK,
                        MessageBoxImage.Warning,
                        true,
                        false,
                        "");
                }
            }

            // if license status is not show now, 
            // it will be shown when the user do something and the dongle is back
            if (licenseStatus == ClientLicenseStatus.FEATURE_ACCESS_DENIED)
            {
                // Unlike the demo warning, this is shown on every call whose final status is
                // FEATURE_ACCESS_DENIED. Statuses other than the three tested here show nothing.
                Log.Save(Log.LogType.DEBUG, Log.LogLevel.INFO, this, "License not OK", "");
                TouchMessageBoxResult result =
                TouchMessageBox.Show(
                    this.FindResource("InfoLicenseProblem").ToString(),
                    msg,
                    MessageBoxButton.OK,
                    MessageBoxImage.Warning,
                    true,
                    false,
                    "");
            }
        }

        /// <summary>
        /// Manage the connecting / disconnecting  of the tcp client
        /// </summary>
        private void DataServer_ConnectStatusChangedEvent(bool connected)
        {
            ((App)Application.Current).IsDataserverConnected = connected;
            // The connected flag is stored on the App before the job manager is re-initialised,
            // and report auto-generation for the configured station follows on every change,
            // connect or disconnect.
            _wndJobmanager.Init();
            
            // AutoGenerate the report if in auto
            ((App)(Application.Current)).DataServer.AutoGenerateReport(((App)(Application.Current)).Configuration.ReportStationName);
        }

        /// <summary>
        /// A summary-data change triggers the same job manager refresh and report auto-generation
        /// as a connection change.
        /// </summary>
        private void DataServer_SummaryDataChangedEvent()
        {
            _wndJobmanager.Init();

            // AutoGenerate the report if in auto
            ((App)(Application.Current)).DataServer.AutoGenerateReport(((App)(Application.Current)).Configuration.ReportStationName);
        }

        private void MainWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Any exception here is logged and not rethrown, so closing continues. A throw still
            // skips the Close calls that follow it.
            try
            {
                // Sub windows
                NavigationCommands.HideHelp.Execute(null, null);

                // Closeing close sub windows
                _wndTitleBar.Close();
                // Navigation and title bars close first, then the tab button bars, then the main
                // frames.
                _wndNavigationBar.Close();

                _wndTabButtonBarEdit.Close();
                _wndTabButtonBarReport.Close();
                _wndTabButtonBarRewind.Close();
                _wndTabButtonBarEmpty.Close();
                _wndTabButtonBarGlobal.Close();

                // Main frames
                _wndJobmanager.Close();
                _wndReelAdmin.Close();
                _wndRollMapEdit.Close();
                _wndRollMapRewind.Close();
                _wndService.Close();

            }
            catch (Exception ex)
            {
                Log.Save(Log.LogType.CRITICAL_ERROR, Log.LogLevel.ERROR, this, "Unhandled Exception :", ex.ToString());
            }
        }
        #endregion

        #region commands
        // 
        // ChangeUser
        //
        private void CmdHandleChangeUserExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                // The dialog is opened with the current logged user and blocks until it closes.
                LoginWindow window = new LoginWindow(((App)Application.Current).Configuration.LoggedUser);
                window.ShowDialog();
                // The current user is replaced only when an operator with a non-empty name was
                // chosen; a null or blank result keeps the previous user and logged state.
                if (window.SelectedOperator != null)
                {
                    if (window.SelectedOperator.Name != "")
                    {
                        ((App)(Application.Current)).Configuration.LoggedUser = window.SelectedOperator;
                        ((App)(Application.Current)).Configuration.StateUserLogged = true;
                        _wndTitleBar.SetLoggedUser();
                    }
                }
                // The service window is re-initialised even when the user did not change.
                if(_wndService != null)
                {
                    _wndService.Init();
                }

               
                // log result
                Log.Save(Log.LogType.DEBUG, Log.LogLevel.INFO, this, "CmdHandleChangeUserExecuted", ((App)(Application.Current)).Configuration.LoggedUser.Name);

                // if no admin make it redefect or edit
                if (((App)Application.Current).Configuration.ActualSubapp == Subapp.ReelAdmin)
                {
                    // Reel administration needs the admin right; without it the user is moved to
                    // the Edit sub-app if it is enabled, otherwise to Rewind.
                    if (!((App)(Application.Current)).Configuration.LoggedUser.has_RIGHT_ADMINREELS())
                    {
                        if (((App)Application.Current).Configuration.EnableSubappEdit)
                        {
                            NavigationCommands.SelectEditSubapp.Execute(null, null);
                        }
                        else {
                            NavigationCommands.SelectRewindSubapp.Execute(null, null);
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                // Logged as critical and then rethrown to the caller.
                Log.Save(Log.LogType.CRITICAL_ERROR, Log.LogLevel.ERROR, this, "CmdHandleChangeUserExecuted", ex.ToString());
                throw ex;
            }
        }
        private void CmdHandleChangeUserCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Changing user is offered only while some user is logged in.
            e.CanExecute = ((App)(Application.Current)).Configuration.StateUserLogged;
        }

        // 
        // Enable / Disable tooltips menu
        //

        // Executed
        private void CmdHandleEnableTooltipsExecuted(object sender, ExecutedRoutedEventArgs e)
        {
        }

        // CanExecute
        private void CmdHandleEnableTooltipsCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Always enabled; its Executed handler does nothing.
            e.CanExecute = true;
        }
        #endregion

        #region user defined Handler

        #region ShowHelp
        /// <summary>
        /// Either brings an existing documentation browser to the front or starts a new one after
        /// checking that both the browser and the HTML file exist.
        /// </summary>
        private void CmdHandleShowHelpExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                // If the help are already opened bring it to front
                Process[] pname = Process.GetProcesses();

                // A process counts as the open help only when its lower-cased name matches and its
                // command line contains "remoteappexe.bat". The first match is brought to front
                // and the handler returns, so no second browser is started.
                foreach (Process pr in pname)
                {
                    if (pr.ProcessName.ToLower() == "dtdocumentation.windows.browser")
                    {
                        try
                        {
                            // One WMI query per matching process. Failures such as an exited
                            // process or a null CommandLine, whose ToString throws, are swallowed
                            // and that process is skipped.
                            using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT CommandLine FROM Win32_Process WHERE ProcessID = " + pr.Id))
                            {
                                foreach (ManagementObject mo in searcher.Get())
                                {
                                    if (mo["CommandLine"].ToString().ToLower().Contains("remoteappexe.bat"))
                                    {
                                        IntPtr ptr = pr.MainWindowHandle;

                                        ((App)(Application.Current)).BringWindowToFront(ptr);

                                        return;
                                    }
                                }
                            }
                        }
                        catch { }
                    }
                }

                // Compute language key
                string sKey = ((App)(Application.Current)).Configuration.LanguageKey;

                // Compute html file path
                if (sKey.ToLower() == "fr") sKey = "Fra";

                // Only "fr" in any case is mapped, to "Fra", giving "Fra_DT_Documentation.html";
                // other keys are used unchanged, so "en" gives "en_DT_Documentation.html".
                string sHtmlFile = String.Format("{0}_DT_Documentation.html", sKey);
                Uri helpURI = new Uri(new Uri(((App)(Application.Current)).Configuration.ConfigFilePath), sHtmlFile);
                Uri browserURI = new Uri(new Uri(((App)(Application.Current)).Configuration.ConfigFilePath), ((App)(Application.Current)).Configuration.WebbrowserPath);

                // The browser is checked before the HTML file, so when both are missing only the
                // missing browser is reported.
                if (!File.Exists(browserURI.LocalPath))
                {
                    TouchMessageBox.Show(
                        this.FindResource("InfoHelpAppNotFound").ToString(),
                        this.FindResource("Error").ToString(),
                        MessageBoxButton.OK,
                        MessageBoxImage.Warning,
                        true,
                        false,
                        "");


                    // Log event
                    Log.Save(Log.LogType.DEBUG, Log.LogLevel.ERROR, this, "CmdHandleShowHelpExecuted", "Help application not found");
                    return;
                }
                if (!File.Exists(helpURI.LocalPath))
                {
                    TouchMessageBox.Show(
                        this.FindResource("InfoHelpHtmlNotFound").ToString(),
                        this.FindResource("Error").ToString(),
                        MessageBoxButton.OK,
                        MessageBoxImage.Warning,
                        true,
                        false,
                        "");

                    // Log event
                    Log.Save(Log.LogType.DEBUG, Log.LogLevel.ERROR, this, "CmdHandleShowHelpExecuted", "Help HTML not found");
                    return;
                }

                // Call help
                Process proc = new Process();

                // The same browserURI checked above is started, so a relative WebbrowserPath
                // resolves against the configuration file's directory.
                proc.StartInfo.FileName = browserURI.LocalPath;
                // The HTML path is quoted so that a path containing spaces reaches the browser as
                // a single argument.
                proc.StartInfo.Arguments = String.Format("\"{0}\"", helpURI.LocalPath);

                // Start does not wait, and the process object is not kept; later lookups find the
                // browser again by name and command line.
                proc.Start();
            }
            catch (Exception ex)
            {
                // Logged and rethrown; exceptions from the process search are handled per process
                // above and do not reach here.
                Log.Save(Log.LogType.DEBUG, Log.LogLevel.ERROR, this, "CmdHandleShowHelpExecuted", ex.ToString());
                throw ex;
            }

        }
        /// <summary>
        /// Switching application is allowed only while no reel is in edit or in rewind.
        /// </summary>
        private void CmdHandleSwitchTCCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = !((App)(Application.Current)).Configuration.StateReelInEdit && !((App)(Application.Current)).Configuration.StateReelInRewind;
        }
        #endregion

        #region ShowHelp
        /// <summary>
        /// Uses the same name and command-line match as showing help, and asks only the first
        /// matching process to close its main window.
        /// </summary>
        private void CmdHandleHideHelpExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                // If the help is opened close it
                Process[] pname = Process.GetProcesses();

                foreach (Process pr in pname)
                {
                    if (pr.ProcessName.ToLower() == "dtdocumentation.windows.browser")
                    {
                        try
                        {
                            using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT CommandLine FROM Win32_Process WHERE ProcessID = " + pr.Id))
                            {
                                foreach (ManagementObject mo in searcher.Get())
                                {
                                    // CloseMainWindow sends a close request to the window and does
                                    // not end the process by force.
                                    if (mo["CommandLine"].ToString().ToLower().Contains("remoteappexe.bat"))
                                    {
                                        pr.CloseMainWindow();

                                        return;
                                    }
                                }
                            }
                        }
                        catch { }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Save(Log.LogType.DEBUG, Log.LogLevel.ERROR, this, "CmdHandleHideHelpExecuted", ex.ToString());
                throw ex;
            }

        }
        #endregion

        #region SwitchTC
        private void CmdHandleSwitchTCExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                // Records whether either lookup, by title or by process, found the target window.
                bool windowFound = false;

                // If the window already opened bring it to front
                windowFound = ((App)(Application.Current)).BringWindowToFront(((App)(Application.Current)).Configuration.SwitchAppWindowTitle);
                if (windowFound)
                {
                    // Log result
                    Log.Save(Log.LogType.DEBUG, Log.LogLevel.INFO, this, "Bring window to front :", ((App)(Application.Current)).Configuration.SwitchAppWindowTitle);
                }

                if (!windowFound)
                {

                    //
                    // Second try to retrieve window if the title has changed
                    // - retrieve all process with the name
                    // - For each process do a query to its command lines
                    //
                    Process[] pname = Process.GetProcesses();
                    // The fallback compares the process name and the command-line fragment
                    // case-insensitively. It does not return on a match, so every matching process
                    // is brought to front in turn and the last one ends up in front.
                    foreach (Process pr in pname)
                    {
                        if (pr.ProcessName.ToLower() == ((App)(Application.Current)).Configuration.SwitchAppProcName.ToLower())
                        {
                            try
                            {
                                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT CommandLine FROM Win32_Process WHERE ProcessID = " + pr.Id))
                                {
                                    foreach (ManagementObject mo in searcher.Get())
                                    {
                                        if (mo["CommandLine"].ToString().ToLower().Contains(((App)(Application.Current)).Configuration.SwitchProcArguments.ToLower()))
                                        {
                                            IntPtr ptr = pr.MainWindowHandle;

                                            ((App)(Application.Current)).BringWindowToFront(ptr);

                                            windowFound = true;

                                            // Log result
                                            Log.Save(Log.LogType.DEBUG, Log.LogLevel.INFO, this, "Second try  : Bring window to front :", pr.MainWindowTitle);
                                        }

                                    }
                                }
                            }
                            catch { }
                        }

                    }
                }

                // Shown only when neither lookup matched. The format receives the software name,
                // the process name and the command-line fragment as its {0}, {1} and {2}
                // arguments.
                if (!windowFound)
                {
                    Log.Save(Log.LogType.DEBUG, Log.LogLevel.ERROR, this, "CmdHandleSwitchTCExecuted", "");

                    TouchMessageBox.Show(
                        String.Format(this.FindResource("InfoSwitchTcAppNotFound").ToString(), this.FindResource("SoftwareName").ToString(), ((App)(Application.Current)).Configuration.SwitchAppProcName, ((App)(Application.Current)).Configuration.SwitchProcArguments),
                        this.FindResource("Error").ToString()
                        );
                }


            }
            catch (Exception ex)
            {
                // Unlike the other handlers, this one does not rethrow; any exception is logged
                // and reported with the same not-found message.
                Log.Save(Log.LogType.DEBUG, Log.LogLevel.ERROR, this, "CmdHandleSwitchTCExecuted", ex.ToString());
                TouchMessageBox.Show(String.Format(this.FindResource("InfoSwitchTcAppNotFound").ToString(), this.FindResource("SoftwareName").ToString(), ((App)(Application.Current)).Configuration.SwitchAppProcName, ((App)(Application.Current)).Configuration.SwitchProcArguments),
                this.FindResource("Error").ToString()
                );            
            }
        }
        /// <summary>
        /// Help is offered only to a logged-in user, and then only when the configuration marks it
        /// as available.
        /// </summary>
        private void CmdHandleShowHelpCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (((App)(Application.Current)).Configuration.StateUserLogged)
            {
                e.CanExecute = ((App)(Application.Current)).Configuration.IsHelpAvailable;
            
            }
            else
            {
                e.CanExecute = false ;
            }
        }
        #endregion
        #region SelectReelEdit

        /// <summary>
        /// The sub-app and its caption are set before the license check, so the check and its
        /// dialogs run with Edit already recorded as the active sub-app.
        /// </summary>
        private void CmdHandleSelectSubappEditExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                // Actual sub app
                ((App)(Application.Current)).Configuration.ActualSubapp = Subapp.Edit;
                ((App)(Application.Current)).Configuration.ActualSubappName = this.FindResource("TxtTabButtonBarEditCaption").ToString();

                // Up to 5 reads 50 ms apart; demo or denied dialogs may be shown before the Edit
                // views appear.
                updateLicenseManagement(5, 50);

                // set the correct ButtonBar 
                ContentPresenterVerticalButtonBarEdit.Content = _wndTabButtonBarEdit.RootGrid;

                // Select center frame
                ContentPresenterMain.Content = _wndJobmanager.RootGrid;
                // The navigation path is built as the Edit caption, " - ", and the job manager
                // caption, for example "Edit - Job manager".
                NavigationCommands.NavigationPath.Execute(((App)(Application.Current)).Configuration.ActualSubappName + " - " + this.FindResource("JobManager").ToString(), null);
            }
            catch (Exception ex)
            {
                Log.Save(Log.LogType.DEBUG, Log.LogLevel.ERROR, this, "CmdHandleSelectSubappEditExecuted", ex.ToString());
                throw ex;
            }
        }
        #endregion

        #endregion
    }
}
