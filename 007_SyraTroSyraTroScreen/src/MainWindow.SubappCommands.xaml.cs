/*
 * Routed-command handlers of the main window that switch between work areas and the panels inside
 * them, all reading and writing the shared configuration object reached through the App instance.
 * The SelectSubapp handlers record the chosen work area and its display name, may re-check the
 * licence, then swap the vertical button bar and the main content presenter to grids of already
 * created windows. Each Executed handler publishes a breadcrumb text through NavigationPath, while
 * the CanExecute handlers enable commands from the enable flags, the database state and the
 * StateReelIn… and StateUserLogged flags. Reel selection in edit mode checks the licence before
 * starting an asynchronous protocol load with the UI locked. Failures are logged and rethrown.
 */
namespace SyraTro.SyraTroScreen
{
    #region using

    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Input;
    using SyraTro.Commands;
    using NavigationCommands = SyraTro.Commands.NavigationCommands;
    using SyraTro.HMI.RollMap;
    using SyraTro.HMI.UserManager;
    using SyraTro.Logging;
    using SyraTro.Misc;
    using SyraTro.HMI.DefectDetailView;
    using System.Windows.Interop;
    using System.Windows.Controls;
    using SyraTro.HMI.Utilities;

    #endregion using

    public partial class MainWindow
    {
        //-------------------------------------------------------------------------
        #region Command Handler

        #region Subapp Rewind
        /// <summary>
        /// Handles the SelectSubappRewind command
        /// </summary>
        private void CmdHandleSelectSubappRewindExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // ActualSubapp and ActualSubappName are written before anything else, because the
            // licence check and the breadcrumb below both read the work area or its name from the
            // configuration.
            try
            {
                ((App)Application.Current).Configuration.ActualSubapp = Subapp.Rewind;
                ((App)Application.Current).Configuration.ActualSubappName = this.FindResource("SubappRewind").ToString(); ;
                // Rewind, Report and the protocol viewer re-check the licence for the work area
                // just set (App.SubAppNeedsDongleLicense). ReelAdmin leaves the licence as it was.
                this.updateLicenseManagement(5, 50);//Define: Menu selection is inspection

                // Rewind gets its own button bar, but the main area shows the same job manager
                // grid that Report and ProtocolViewer also show.
                ContentPresenterVerticalButtonBarEdit.Content = _wndTabButtonBarRewind.RootGrid;
                ContentPresenterMain.Content = _wndJobmanager.RootGrid;

                // The breadcrumb is the localized work area name, " - ", and the localized
                // inspection mode text, e.g. "<SubappRewind> - <ModeInspection>".
                NavigationCommands.NavigationPath.Execute(((App)Application.Current).Configuration.ActualSubappName + @" - " + this.FindResource("ModeInspection").ToString(), null);

                // A reel stored as interrupted is offered for recovery each time Rewind is
                // selected, until the operator declines or the flag is cleared elsewhere.
                if (((App)Application.Current).Configuration.IsReelInterrupted == true)
                {
                    // string.Format receives six arguments (indices 0 to 5), so the
                    // RecoverInterruptedReel_Text resource may only use placeholders {0} to {5}; a
                    // higher index throws FormatException, which the catch below logs and
                    // rethrows.
                    string sMessageBox = string.Format(this.FindResource("RecoverInterruptedReel_Text").ToString(),
                        this.FindResource("SubappRewind").ToString(), this.FindResource("RecoverInterruptedReel_PartOne").ToString(),
                        ((App)Application.Current).Configuration.InterruptedOrderNumber, this.FindResource("RecoverInterruptedReel_PartTwo").ToString(),
                        ((App)Application.Current).Configuration.InterruptedSubreelId, this.FindResource("RecoverInterruptedReel_PartThree").ToString());


                    // Only a Yes answer starts the recovery; any other result takes the else
                    // branch and discards the interrupted reel data.
                    var result = TouchMessageBox.Show(sMessageBox, this.FindResource("ReelRecovery_Title").ToString(),
                        MessageBoxButton.YesNo, MessageBoxImage.Question);
                    if (result.MessageBoxResult == MessageBoxResult.Yes)
                    {
                        // The existing list is cleared rather than replaced, so after this step
                        // SelectedReels is never null and is left holding only the interrupted
                        // reel.
                        if (((App)Application.Current).Configuration.SelectedReels != null)
                        {
                            ((App)Application.Current).Configuration.SelectedReels.Clear();
                        }
                        else
                        {
                            ((App)Application.Current).Configuration.SelectedReels = new List<SyraTro.Data.AvailableReel>();
                        }
                        // The reel is rebuilt from two stored values only, the subreel id and the
                        // order id; every other AvailableReel member keeps its default.
                        var ar = new SyraTro.Data.AvailableReel();
                        ar.UniqueReelId = ((App)Application.Current).Configuration.InterruptedSubreelId;
                        ar.OrderId = ((App)Application.Current).Configuration.InterruptedOrderId;
                        ((App)Application.Current).Configuration.SelectedReels.Add(ar);

                        // Recovery reuses the normal rewind reel selection path, running it with
                        // no parameter and no target as if the operator had picked this reel.
                        NavigationCommands.ReelSelectedInRewindMode.Execute(null, null);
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
            catch (Exception ex)
            {
                // The full exception text, including the stack trace where it occurred, is logged
                // before the exception is passed on to the command's caller.
                Log.Save(Log.LogType.ERROR, Log.LogLevel.NORMAL, this,
                    "CmdHandleSelectSubappRewindExecuted", ex.ToString());
                throw ex;
            }
        }

        #endregion Subapp Rewind

        //-------------------------------------------------------------------------

        #region Subapp ReelAdmin

        /// <summary>
        /// Handles the SelectSubappReelAdmin command
        /// </summary>
        private void CmdHandleSelectSubappReelAdminCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // ReelAdmin can only be selected while the App reports its database as online; the
            // other work areas depend on configuration flags instead.
            e.CanExecute = (((App)(Application.Current)).DatabaseOnline);
        }

        /// <summary>
        /// Handle the SelectSubapp{Edit,Rewind,Report,ProtocolViewer} commands: a work area can be
        /// chosen when the configuration enables it.
        /// </summary>
        private void CmdHandleSelectSubappEditCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = ((App)(Application.Current)).Configuration.EnableSubappEdit;
        }

        private void CmdHandleSelectSubappRewindCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = ((App)(Application.Current)).Configuration.EnableSubappRewind;
        }

        private void CmdHandleSelectSubappReportCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = ((App)(Application.Current)).Configuration.EnableSubappReport;
        }

        private void CmdHandleSelectSubappProtocolViewerCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = ((App)(Application.Current)).Configuration.EnableSubappProtocolViewer;
        }

        /// <summary>
        /// Handles the SelectSubappReelAdmin command
        /// </summary>
        private void CmdHandleSelectSubappReelAdminExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                ((App)Application.Current).Configuration.ActualSubapp = Subapp.ReelAdmin;
                ((App)Application.Current).Configuration.ActualSubappName = this.FindResource("SubappReelAdmin").ToString(); ;

                // ReelAdmin shows the empty button bar, so no tab buttons are offered in this work
                // area.
                ContentPresenterVerticalButtonBarEdit.Content = _wndTabButtonBarEmpty.RootGrid;
                ContentPresenterMain.Content = _wndReelAdmin.RootGrid;
                // Init runs on every ReelAdmin selection, after its grid is placed in the main
                // presenter, so the view is prepared again each time it is entered.
                _wndReelAdmin.Init();

                // Unlike the other work areas, the ReelAdmin breadcrumb is just its name, with no
                // mode suffix.
                NavigationCommands.NavigationPath.Execute(((App)Application.Current).Configuration.ActualSubappName, null);
            }
            catch (Exception ex)
            {
                Log.Save(Log.LogType.ERROR, Log.LogLevel.NORMAL, this,
                    "CmdHandleSelectSubappReelAdminExecuted", ex.ToString());
                throw ex;
            }
        }


        #endregion

        //-------------------------------------------------------------------------

        #region Subapp ProtocolViewer
        /// <summary>
        /// Handles the SelectSubappProtocolViewer command
        /// </summary>
        private void CmdHandleSelectSubappProtocolViewerExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                ((App)Application.Current).Configuration.ActualSubapp = Subapp.ProtocolViewer;
                ((App)Application.Current).Configuration.ActualSubappName = this.FindResource("SubappProtocolView").ToString(); ;
                // ProtocolViewer passes the same two arguments to the licence update as Rewind and
                // Report do.
                this.updateLicenseManagement(5, 50);//Define: Menu selection is edit mode

                // ProtocolViewer has no bar of its own: it reuses the Edit work area's button bar
                // together with the shared job manager grid.
                ContentPresenterVerticalButtonBarEdit.Content = _wndTabButtonBarEdit.RootGrid;
                ContentPresenterMain.Content = _wndJobmanager.RootGrid;

                NavigationCommands.NavigationPath.Execute(((App)Application.Current).Configuration.ActualSubappName + @" - " + this.FindResource("ModeInspection").ToString(), null);
            }
            catch (Exception ex)
            {
                Log.Save(Log.LogType.ERROR, Log.LogLevel.NORMAL, this,
                    "CmdHandleSelectSubappProtocolViewerExecuted", ex.ToString());
                throw ex;
            }
        }

        #endregion Subapp ProtocolViewer

        #region Subapp Report
        /// <summary>
        /// Handles the SelectSubappReport command
        /// </summary>
        private void CmdHandleSelectSubappReportExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                ((App)Application.Current).Configuration.ActualSubapp = Subapp.Report;
                ((App)Application.Current).Configuration.ActualSubappName = this.FindResource("SubappReport").ToString(); ;
                this.updateLicenseManagement(5, 50);//Define: Menu selection is inspection

                // Report uses its own button bar but the same job manager grid, so the job manager
                // content shown depends on which work area was selected last.
                ContentPresenterVerticalButtonBarEdit.Content = _wndTabButtonBarReport.RootGrid;
                ContentPresenterMain.Content = _wndJobmanager.RootGrid;

                NavigationCommands.NavigationPath.Execute(((App)Application.Current).Configuration.ActualSubappName + @" - " + this.FindResource("ModeInspection").ToString(), null);
            }
            catch (Exception ex)
            {
                Log.Save(Log.LogType.ERROR, Log.LogLevel.NORMAL, this,
                    "CmdHandleSelectSubappReportExecuted", ex.ToString());
                throw ex;
            }
        }

        #endregion Subapp Report

        //-------------------------------------------------------------------------

        #region Subapp Edit

        /// <summary>
        /// Handles the ShowReelManagerInEditMode command
        /// </summary>
        private void CmdHandleShowReelManagerInEditModeExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                // Only the main area is switched; the vertical button bar stays as set by the last
                // work area selection.
                ContentPresenterMain.Content = _wndJobmanager.RootGrid;

                NavigationCommands.NavigationPath.Execute(((App)Application.Current).Configuration.ActualSubappName + @" - " + this.FindResource("ModeInspection").ToString(), null);
                // Checking the reel manager radio button keeps the edit button bar in step with
                // the panel just shown, also when the command is raised from elsewhere.
                _wndTabButtonBarEdit.RadioButtonReelManager.IsChecked = true;
            }
            catch (Exception ex)
            {
                Log.Save(Log.LogType.ERROR, Log.LogLevel.NORMAL, this,
                    "CmdHandleShowReelManagerInEditModeExecuted", ex.ToString());
                throw ex;
            }
        }

        /// <summary>
        /// Handles the ShowReelManagerInEditMode command
        /// </summary>
        private void CmdHandleShowReelManagerInEditModeCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Two separate login signals must agree: a LoggedUser object must exist and
            // StateUserLogged must be true. Example: LoggedUser set but StateUserLogged false
            // gives false.
            if (((App)(Application.Current)).Configuration.LoggedUser != null)
            {
                // The reel manager may only be opened while no reel is open in edit, rewind or
                // protocol view; if any of the three flags is true the command is disabled.
                if (((App)(Application.Current)).Configuration.StateReelInEdit == false &&
                    ((App)(Application.Current)).Configuration.StateReelInRewind == false &&
                    ((App)(Application.Current)).Configuration.StateReelInProtocolView == false &&
                    ((App)(Application.Current)).Configuration.StateUserLogged == true)
                {
                    e.CanExecute = true;
                }
                else
                {
                    e.CanExecute = false;
                }
            }
            else
            {
                e.CanExecute = false;
            }
        }
        #endregion Subapp Edit

        //-------------------------------------------------------------------------

        #region ReelPlacement

        /// <summary>
        /// Handles the ShowReelProtocolInEditMode command
        /// </summary>
        private void CmdHandleShowReelProtocolInEditModeExecuted(object sender, ExecutedRoutedEventArgs e)
        {
        }

        /// <summary>
        /// Handles the ShowReelProtocolInEditMode command
        /// </summary>
        private void CmdHandleShowReelProtocolInEditModeCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Same login requirement as the reel manager command in edit mode.
            if (((App)(Application.Current)).Configuration.LoggedUser != null)
            {
                // This is the counterpart of the reel manager rule: it is enabled only while a
                // reel is open in edit, with rewind and protocol view closed. Example:
                // StateReelInEdit true, the other two false, user logged in gives true.
                if(((App)(Application.Current)).Configuration.StateReelInEdit == true &&
                    ((App)(Application.Current)).Configuration.StateReelInRewind == false &&
                    ((App)(Application.Current)).Configuration.StateReelInProtocolView == false &&
                    ((App)(Application.Current)).Configuration.StateUserLogged == true)
                {
                    e.CanExecute = true;
                }
                else
                {
                    e.CanExecute = false;
                }
            }
            else
            {
               e.CanExecute = false;
            }  
        }

        #endregion ReelPlacement

        #region ServiceWindow

        /// <summary>
        /// Handles the ShowServiceInEditMode command
        /// </summary>
        private void CmdHandleShowServiceInEditModeExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                // When a reel is open in edit, the handler does nothing: neither the content nor
                // the breadcrumb changes.
                if (((App)(Application.Current)).Configuration.StateReelInEdit == false)
                {
                    // All three ShowService commands place the same service grid in the main area;
                    // only the breadcrumb suffix tells the modes apart.
                    ContentPresenterMain.Content = _wndService.RootGrid;

                    // The breadcrumb has three parts, e.g. "<ActualSubappName> - <ModeInspection>
                    // - <SubappEdit>", built from the current work area name and two resources.
                    NavigationCommands.NavigationPath.Execute(((App)Application.Current).Configuration.ActualSubappName +
                        @" - " + this.FindResource("ModeInspection").ToString() +
                        @" - " + this.FindResource("SubappEdit").ToString(), null);
                }
            }
            catch (Exception ex)
            {
                Log.Save(Log.LogType.ERROR, Log.LogLevel.NORMAL, this,
                    "CmdHandleShowServiceInEditModeExecuted", ex.ToString());
                throw ex;
            }
        }

        /// <summary>
        /// Handles the ShowServiceInEditMode command
        /// </summary>
        private void CmdHandleShowServiceInEditModeCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Enabled only with no reel open in edit, rewind or protocol view and StateUserLogged
            // true; unlike the reel manager command, LoggedUser is not checked here.
            if (((App)(Application.Current)).Configuration.StateReelInEdit == false &&
                ((App)(Application.Current)).Configuration.StateReelInRewind == false &&
                ((App)(Application.Current)).Configuration.StateReelInProtocolView == false &&
                ((App)(Application.Current)).Configuration.StateUserLogged == true)
            {
                e.CanExecute = true;
            }
            else
            {
                e.CanExecute = false;
            }            
        }
        /// <summary>
        /// Handles the ShowServiceInRewindMode command
        /// </summary>
        private void CmdHandleShowServiceInRewindModeExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                // This version guards on the rewind flag, so it does nothing while a reel is open
                // in rewind.
                if (((App)(Application.Current)).Configuration.StateReelInRewind == false)
                {
                    ContentPresenterMain.Content = _wndService.RootGrid;

                    NavigationCommands.NavigationPath.Execute(((App)Application.Current).Configuration.ActualSubappName +
                        @" - " + this.FindResource("ModeInspection").ToString() +
                        @" - " + this.FindResource("SubappRewind").ToString(), null);
                }
            }
            catch (Exception ex)
            {
                Log.Save(Log.LogType.ERROR, Log.LogLevel.NORMAL, this,
                    "CmdHandleShowServiceInRewindModeExecuted", ex.ToString());
                throw ex;
            }
        }

        /// <summary>
        /// Handles the ShowServiceInReportMode command (its CanExecute is the rewind one: no reel open, a user logged in)
        /// </summary>
        private void CmdHandleShowServiceInReportModeExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                // The report version has no state guard in the handler itself and always switches
                // to the service grid.
                ContentPresenterMain.Content = _wndService.RootGrid;

                NavigationCommands.NavigationPath.Execute(((App)Application.Current).Configuration.ActualSubappName +
                    @" - " + this.FindResource("ModeInspection").ToString() +
                    @" - " + this.FindResource("SubappReport").ToString(), null);
            }
            catch (Exception ex)
            {
                Log.Save(Log.LogType.ERROR, Log.LogLevel.NORMAL, this,
                    "CmdHandleShowServiceInReportModeExecuted", ex.ToString());
                throw ex;
            }
        }

        /// <summary>
        /// Handles the ShowServiceInRewindMode command
        /// </summary>
        private void CmdHandleShowServiceInRewindModeCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Same four conditions as the edit mode service command: all three reel-open flags
            // false and a user logged in.
            if (((App)(Application.Current)).Configuration.StateReelInEdit == false &&
                ((App)(Application.Current)).Configuration.StateReelInRewind == false &&
                ((App)(Application.Current)).Configuration.StateReelInProtocolView == false &&
                ((App)(Application.Current)).Configuration.StateUserLogged == true)
            {
                e.CanExecute = true;
            }
            else
            {
                e.CanExecute = false;
            }
        }
        
        #endregion ServiceWindow

        #region Rewind

        /// <summary>
        /// Handles the ShowReelManagerInRewindMode command
        /// </summary>
        private void CmdHandleShowReelManagerInRewindModeExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                // Only the main area is switched, back to the shared job manager grid; the rewind
                // button bar stays in place.
                ContentPresenterMain.Content = _wndJobmanager.RootGrid;

                NavigationCommands.NavigationPath.Execute(((App)Application.Current).Configuration.ActualSubappName +
                        @" - " + this.FindResource("ModeInspection").ToString(), null);
                // The rewind bar's reel manager radio button is checked so the bar shows which
                // panel is active.
                _wndTabButtonBarRewind.RadioButtonReelManager.IsChecked = true;
            }
            catch (Exception ex)
            {
                Log.Save(Log.LogType.ERROR, Log.LogLevel.NORMAL, this,
                    "CmdHandleShowReelManagerInRewindModeExecuted", ex.ToString());
                throw ex;
            }
        }

        /// <summary>
        /// Handles the ShowReelManagerInRewindMode command
        /// </summary>
        private void CmdHandleShowReelManagerInRewindModeCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Only the rewind flag and the login flag are checked here; a reel open in edit or
            // protocol view does not disable this command.
            if (((App)(Application.Current)).Configuration.StateReelInRewind == false &&
                ((App)(Application.Current)).Configuration.StateUserLogged == true)
            {
                e.CanExecute = true;
            }
            else
            {
                e.CanExecute = false;
            }
        }

        /// <summary>
        /// Handles the ShowRewinderInRewindMode command
        /// </summary>
        private void CmdHandleShowRewinderInRewindModeExecuted(object sender, ExecutedRoutedEventArgs e)
        {
        }

        /// <summary>
        /// Handles the ShowRewinderInRewindMode command
        /// </summary>
        private void CmdHandleShowRewinderInRewindModeCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // The opposite of the rewind reel manager rule: enabled only while a reel is open in
            // rewind and a user is logged in.
            if (((App)(Application.Current)).Configuration.StateReelInRewind == true &&
                ((App)(Application.Current)).Configuration.StateUserLogged == true)
            {
                e.CanExecute = true;
            }
            else
            {
                e.CanExecute = false;
            }
        }

        #endregion Rewind

        //-------------------------------------------------------------------------

        #region Report

        /// <summary>
        /// Handles the ShowReelManagerInReportMode command
        /// </summary>
        private void CmdHandleShowReelManagerInReportModeCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Report mode uses its own flag, StateReelInReport, which none of the edit, rewind or
            // service rules check.
            if (((App)(Application.Current)).Configuration.StateReelInReport == false &&
                ((App)(Application.Current)).Configuration.StateUserLogged == true)
            {
                e.CanExecute = true;
            }
            else
            {
                e.CanExecute = false;
            }
        }

        /// <summary>
        /// Handles the ShowReelManagerInReportMode command
        /// </summary>
        private void CmdHandleShowReelManagerInReportModeExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                // Main area only, as in the other reel manager commands; the report button bar
                // stays.
                ContentPresenterMain.Content = _wndJobmanager.RootGrid;

                NavigationCommands.NavigationPath.Execute(((App)Application.Current).Configuration.ActualSubappName +
                        @" - " + this.FindResource("ModeInspection").ToString(), null);
                // The report bar's reel manager radio button is checked to match the panel shown.
                _wndTabButtonBarReport.RadioButtonReelManager.IsChecked = true;
            }
            catch (Exception ex)
            {
                Log.Save(Log.LogType.ERROR, Log.LogLevel.NORMAL, this,
                    "CmdHandleShowReelManagerInEditModeExecuted", ex.ToString());
                throw ex;
            }
        }

        #endregion Report

        //-------------------------------------------------------------------------

        #region Reel Selection

        /// <summary>
        /// Handles the ReelSelectedInEditMode command
        /// </summary>
        private void CmdHandleReelSelectedInEditModeExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                // Both variables are filled by the licence check as out parameters; only the
                // message is used afterwards.
                string resultMessage;
                SyraTro.HASPDongle.ClientLicenseStatus result;
                // The licence check receives whether the current work area needs a dongle licence;
                // when it returns false, nothing is loaded and resultMessage is shown instead.
                if (((App)(Application.Current)).DataServer.CheckLicenseForReelSelect(((App)(Application.Current)).SubAppNeedsDongleLicense(), out result, out resultMessage))
                {

                    // A null or empty selection passes the licence check but then does nothing,
                    // with no message to the operator.
                    if (((App)(Application.Current)).Configuration.SelectedReels != null)
                    {
                        if (((App)(Application.Current)).Configuration.SelectedReels.Count > 0)
                        {
                            // The wait label, the wait cursor and the disabled main presenter are
                            // set before the load starts, so the operator cannot act on the job
                            // manager during loading.
                            _wndJobmanager.LabelWaitLoad.Visibility = System.Windows.Visibility.Visible;
                            this.Cursor = Cursors.Wait;
                            ContentPresenterMain.IsEnabled = false;
                            // The load is started with true and runs asynchronously, so the
                            // handler returns before the protocol is loaded; this handler does not
                            // restore the label or the presenter's enabled state.
                            LoadReelProtocolAsync(true);
                        }
                    }
                }
                else
                {
                    // A failed licence check is reported in an information box with only an OK
                    // button; its result is not used.
                    var result2 = TouchMessageBox.Show(this.FindResource("Info").ToString(), resultMessage, MessageBoxButton.OK, MessageBoxImage.Information, true, false);
                }
            }
            catch (Exception ex)
            {
                Log.Save(Log.LogType.ERROR, Log.LogLevel.NORMAL, this,
                    "CmdHandleReelSelectedInEditModeExecuted", ex.ToString());
                throw ex;
            }
            finally
            {
                // The finally block runs on every exit, including right after the load has
                // started. The wait cursor therefore lasts only until this handler returns, not
                // until loading ends.
                this.Cursor = Cursors.Arrow;
            }
        }
        #endregion Reel Selection
        #endregion Command Handler

    }
}
