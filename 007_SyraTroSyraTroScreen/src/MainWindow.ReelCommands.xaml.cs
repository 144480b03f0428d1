/*
 * Handles the routed commands that start and finish work on a selected reel in the main window.
 * Starting means loading a reel for PDF report or label printing, or loading its protocol for
 * rewinding. Finishing means closing the reel after editing, rewinding, protocol viewing or a cut.
 * The load handlers need a non-null, non-empty SelectedReels list, and three of the four also need
 * a passing license check; they then set the wait cursor and disable ContentPresenterMain before
 * calling LoadReelForPrintingAsync or LoadReelProtocolAsync. The completion handlers use the
 * user's rights and dialog answers to save the protocol with a status or cancel it, clear the
 * matching state flag in the shared configuration, put the job manager grid back and run the
 * navigation path command. Every handler logs an exception as an action error and rethrows it.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using SyraTro.HMI.Utilities;
using SyraTro.Reel;
namespace SyraTro.SyraTroScreen
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Loads the selected reel for PDF report printing with the first individual content
        /// configuration id. Nothing happens when there are no such ids or no selected reels. When
        /// the license check fails, the message it returned is shown as a warning instead. This
        /// method never hides the wait label or re-enables ContentPresenterMain.
        /// </summary>
        void CmdHandleReelSelectedInPDFReportModeExecuted(
                object sender,
                ExecutedRoutedEventArgs e)
        {
            try
            {
                //PDF-Report wird schon auf QM-Servern generiert und druckfäfig gemacht, keine Berechtigung auf Sub-Ebene erforderlich

                if (((App)Application.Current).DataServer.ReportConfiguration.IndivContentConfigIds.Any())
                {
                    string msg = "";
                    SyraTro.HASPDongle.ClientLicenseStatus dncolic;
                    // The license check fills msg with the text that the else branch shows when it
                    // returns false.
                    if (((App)Application.Current).DataServer.CheckLicenseForReelSelect(((App)Application.Current).SubAppNeedsDongleLicense(), out dncolic, out msg))
                    {
                        if (((App)Application.Current).Configuration.SelectedReels != null)
                        {
                            if (((App)Application.Current).Configuration.SelectedReels.Count > 0)
                            {
                                _wndJobmanager.LabelWaitLoad.Visibility = Visibility.Visible;
                                Cursor = Cursors.Wait;
                                ContentPresenterMain.IsEnabled = false;

                                // Any() above guarantees that index 0 exists. The report handler
                                // passes the first id and the label handler passes the second.
                                LoadReelForPrintingAsync(((App)Application.Current).DataServer.ReportConfiguration.IndivContentConfigIds[0]);
                            }
                        }
                    }
                    else
                    {
                        TouchMessageBoxResult result = HMI.Utilities.TouchMessageBox.Show(FindResource("Warning_Caption").ToString(), msg, MessageBoxButton.OK, MessageBoxImage.Warning, false, false, "");
                    }
                }
            }
            catch (Exception ex)
            {
                Logging.Log.Save(Logging.Log.LogType.LOG_ERROR,
                         Logging.Log.LogLevel.ACTION_ERROR,
                         this,
                         "Processing Error: ",
                         ex.ToString());
                throw ex;
            }
            finally
            {
                // Runs on every path, including right after the load has been started. The wait
                // cursor therefore lasts only until this handler returns, while the wait label and
                // the disabled content presenter stay as they are.
                Cursor = Cursors.Arrow;
            }
        }

        /// <summary>
        /// Label printing needs at least two content configuration ids because it uses index 1.
        /// With exactly one id, report printing still works but this command does nothing.
        /// </summary>
        void CmdHandleReelSelectedInPDFLabelModeExecuted(
                object sender,
                ExecutedRoutedEventArgs e)
        {
            try
            {
                //PDF-Report wird schon auf QM-Servern generiert und druckfäfig gemacht, keine Berechtigung auf Sub-Ebene erforderlich

                if (((App)Application.Current).DataServer.ReportConfiguration.IndivContentConfigIds.Count() > 1)
                {
                    string msg = "";
                    SyraTro.HASPDongle.ClientLicenseStatus dncolic;
                    if (((App)Application.Current).DataServer.CheckLicenseForReelSelect(((App)Application.Current).SubAppNeedsDongleLicense(), out dncolic, out msg))
                    {
                        if (((App)Application.Current).Configuration.SelectedReels != null)
                        {
                            if (((App)Application.Current).Configuration.SelectedReels.Count > 0)
                            {
                                _wndJobmanager.LabelWaitLoad.Visibility = Visibility.Visible;
                                Cursor = Cursors.Wait;
                                ContentPresenterMain.IsEnabled = false;

                                // Count() > 1 above guarantees index 1. For ids [A, B], report
                                // mode loads with A and label mode with B.
                                LoadReelForPrintingAsync(((App)Application.Current).DataServer.ReportConfiguration.IndivContentConfigIds[1]);
                            }
                        }
                    }
                    else
                    {
                        TouchMessageBoxResult result = HMI.Utilities.TouchMessageBox.Show(FindResource("Warning_Caption").ToString(), msg, MessageBoxButton.OK, MessageBoxImage.Warning, false, false, "");
                    }
                }
            }
            catch (Exception ex)
            {
                Logging.Log.Save(Logging.Log.LogType.LOG_ERROR,
                         Logging.Log.LogLevel.ACTION_ERROR,
                         this,
                         "Processing Error: ",
                         ex.ToString());
                throw ex;
            }
            finally
            {
                Cursor = Cursors.Arrow;
            }
        }


        /// <summary>
        /// Rewind loading runs the same license and selection checks but has no content id
        /// requirement and shows no wait label. It passes false to LoadReelProtocolAsync, while the
        /// reload after a cut passes true.
        /// </summary>
        void CmdHandleReelSelectedInRewindModeExecuted(
                object sender,
                ExecutedRoutedEventArgs e)
        {
            try
            {
                string msg = "";
                SyraTro.HASPDongle.ClientLicenseStatus dncolic;
                if (((App)Application.Current).DataServer.CheckLicenseForReelSelect(((App)Application.Current).SubAppNeedsDongleLicense(), out dncolic, out msg))
                {
                    if (((App)Application.Current).Configuration.SelectedReels != null)
                    {
                        if (((App)Application.Current).Configuration.SelectedReels.Count > 0)
                        {
                            Cursor = Cursors.Wait;
                            ContentPresenterMain.IsEnabled = false;

                            LoadReelProtocolAsync(false);
                        }
                    }
                }
                else
                {
                    TouchMessageBoxResult result = HMI.Utilities.TouchMessageBox.Show(FindResource("Warning_Caption").ToString(), msg, MessageBoxButton.OK, MessageBoxImage.Warning, false, false, "");
                }
            }
            catch (Exception ex)
            {
                Logging.Log.Save(Logging.Log.LogType.LOG_ERROR,
                         Logging.Log.LogLevel.ACTION_ERROR,
                         this,
                         "Processing Error: ",
                         ex.ToString());
                throw ex;
            }
            finally
            {
                Cursor = Cursors.Arrow;
            }
        }


        /// <summary>
        /// Only a logged-in user in the Edit sub-app with the edit-mode right is asked
        /// Yes/No/Cancel. The dialog has a checkbox for the customer report, preset from the
        /// configuration. Every other user gets an automatic OK with the box checked.
        /// </summary>
        void CmdHandleReelCompletedInEditModeExecuted(
                object sender,
                ExecutedRoutedEventArgs e)
        {
            try
            {
                TouchMessageBoxResult result;
                if(((App)Application.Current).Configuration.LoggedUser != null && ((App)Application.Current).Configuration.ActualSubapp == Subapp.Edit &&
                        ((App)Application.Current).Configuration.LoggedUser.has_RIGHT_EDITREEL_EDITMODE())
                {
                    result = HMI.Utilities.TouchMessageBox.Show(FindResource("MENUITEM_ONBOARD_OPERATION").ToString(),
                                    FindResource("UpdatePreQm").ToString(),
                                    MessageBoxButton.YesNoCancel,
                                    MessageBoxImage.Question,
                                    true,
                                        ((App)Application.Current).Configuration.ShowCustomerReport,
                                    FindResource("ShowCustomerReport").ToString()) ;
                }
                else
                {
                    // Trace for a user without the right: IsChecked true turns ShowCustomerReport
                    // on, so OK opens the report window. OK is neither Yes nor No, so the protocol
                    // is neither saved nor cancelled, and the reel still leaves edit mode.
                    result = new TouchMessageBoxResult(MessageBoxResult.OK, true);
                }
                
                // A None result leaves the configuration, the protocol and the view untouched, so
                // the reel stays in edit mode.
                if (result.MessageBoxResult != System.Windows.MessageBoxResult.None)
                {
                    ((App)Application.Current).Configuration.ShowCustomerReport = result.IsChecked;
                    // The checkbox value was stored just above, before any check for Cancel. A
                    // Cancel answer therefore still keeps the choice as the preset for the next
                    // dialog.
                    if (((App)Application.Current).Configuration.ShowCustomerReport == true)
                    {
                        // The report window opens on any answer except Cancel, so it opens for
                        // Yes or No in the dialog and on the path for users without the right.
                        if (result.MessageBoxResult != System.Windows.MessageBoxResult.Cancel)
                        {
                            ReelReportWindow wndReelReport = new ReelReportWindow();
                            wndReelReport.ShowDialog();
                        }
                    }
                    // Yes saves the protocol with UnknownQuality and No cancels it. Cancel and OK
                    // fall through without touching the protocol, but still clear StateReelInEdit
                    // and return to the job manager.
                    if (result.MessageBoxResult == System.Windows.MessageBoxResult.Yes)
                    {
                        // data will only be for QM to be available
                        SaveReelProtocol(ReelData.Status.UnknownQuality);
                    }
                        
                    else if (result.MessageBoxResult == System.Windows.MessageBoxResult.No)
                    {
                        CancelReelProtocol();
                    }

                    ((App)Application.Current).Configuration.StateReelInEdit = false;
                    updateLicenseManagement(5, 50);

                    // The main area goes back to the job manager grid, and the reel manager button
                    // on the edit tab bar is unchecked. The navigation path is then set to the
                    // sub-app name plus the main label resource.
                    ContentPresenterMain.Content = _wndJobmanager.RootGrid;
                    _wndTabButtonBarEdit.RadioButtonReelManager.IsChecked = false;
                    SyraTro.Commands.NavigationCommands.NavigationPath.Execute(((App)Application.Current).Configuration.ActualSubappName 
                                                                + " " + FindResource("MAIN_LABEL").ToString(), null);
                }
            }
            catch (Exception ex)
            {
                Logging.Log.Save(Logging.Log.LogType.LOG_ERROR,
                         Logging.Log.LogLevel.ACTION_ERROR,
                         this,
                             "Error: ",
                         ex.ToString());
                throw ex;
            }
        }


        /// <summary>
        /// A user with the rewind-mode right is asked Yes/No/Cancel. Without that right the answer
        /// is taken as Yes, so the protocol is always closed out according to the rewinder status.
        /// </summary>
        void CmdHandleReelCompletedInRewindModeExecuted(
                object sender,
                ExecutedRoutedEventArgs e)
        {
            try
            {
                MessageBoxResult result;
                if(((App)Application.Current).Configuration.LoggedUser != null &&
                        ((App)Application.Current).Configuration.LoggedUser.has_RIGHT_EDITREEL_REWINDMODE())
                {
                    result = HMI.Utilities.TouchMessageBox.Show(FindResource("MENUITEM_ONBOARD_OPERATION").ToString(),
                                    FindResource("UpdatePreQm").ToString(),
                                    MessageBoxButton.YesNoCancel,
                                    MessageBoxImage.Question,
                                    true,
                                    false,
                                    "").MessageBoxResult;
                }
                else
                {
                    result = MessageBoxResult.Yes;
                }
                
                // Cancel returns before any state change, so the reel stays in rewind mode and the
                // title bar keeps showing the rewinder status.
                if (result == System.Windows.MessageBoxResult.Cancel)
                {
                    return;
                }
                else if (result == System.Windows.MessageBoxResult.Yes)
                {
                    
                    // With Yes, the rewinder status decides what happens. STOP saves the protocol
                    // as Incomplete and clears the interruption record. NA clears the record and
                    // asks again. RUNNING saves and asks whether to keep the reel marked as
                    // interrupted. Any other status saves nothing but still leaves rewind mode
                    // below.
                    if (((App)Application.Current).PlaceControl.Configuration.RewinderReelStatus == SyraTro.Placement.ReelWinderStatus.STOP)
                    {
                        // The protocol is saved first, and only then are the interrupted order
                        // path, ids and reel position reset to empty and zero.
                        SaveReelProtocol(ReelData.Status.Incomplete);

                        ((App)Application.Current).Configuration.IsReelInterrupted = false;
                        ((App)Application.Current).Configuration.InterruptedOrderFilePath = "";
                        ((App)Application.Current).Configuration.InterruptedOrderId = "";
                        ((App)Application.Current).Configuration.InterruptedSubreelId = "";
                        ((App)Application.Current).Configuration.InterruptedReelPos = 0;
                    }
                    else if (((App)Application.Current).PlaceControl.Configuration.RewinderReelStatus == SyraTro.Placement.ReelWinderStatus.NA)//Offline Matcher
                    {
                        ((App)Application.Current).Configuration.IsReelInterrupted = false;
                        ((App)Application.Current).Configuration.InterruptedOrderFilePath = "";
                        ((App)Application.Current).Configuration.InterruptedOrderId = "";
                        ((App)Application.Current).Configuration.InterruptedSubreelId = "";
                        ((App)Application.Current).Configuration.InterruptedReelPos = 0;

                        // Yes saves the protocol as Incomplete and No cancels it. Any other answer
                        // returns early, after the interruption fields above are already cleared
                        // and while the reel is still in rewind mode.
                        MessageBoxResult rwResult = HMI.Utilities.TouchMessageBox.Show(FindResource("ReelComplete_Text").ToString(), FindResource("ReelComplete_Caption").ToString(), MessageBoxButton.YesNo, MessageBoxImage.Question, false, false, "").MessageBoxResult;
                        if (rwResult == System.Windows.MessageBoxResult.Yes)
                        {
                            SaveReelProtocol(ReelData.Status.Incomplete);
                        }
                        else if (rwResult == System.Windows.MessageBoxResult.No)
                        {
                            CancelReelProtocol();
                        }
                        else
                            return;
                    }
                    else if (((App)Application.Current).PlaceControl.Configuration.RewinderReelStatus == SyraTro.Placement.ReelWinderStatus.RUNNING)
                    {
                        // Both answers save the protocol as Incomplete. OK also sets
                        // IsReelInterrupted and Cancel clears it. The stored order path, ids and
                        // reel position are left as they were in both cases.
                        MessageBoxResult mbResult = HMI.Utilities.TouchMessageBox.Show(FindResource("RWAfterCut_Text").ToString(), FindResource("RWAfterCut_Caption").ToString(), MessageBoxButton.OKCancel, MessageBoxImage.Question, false, false, "").MessageBoxResult;
                        if (mbResult == System.Windows.MessageBoxResult.OK)
                        {
                            SaveReelProtocol(ReelData.Status.Incomplete);

                            ((App)Application.Current).Configuration.IsReelInterrupted = true;
                        }
                        else
                        {
                            SaveReelProtocol(ReelData.Status.Incomplete);
                            ((App)Application.Current).Configuration.IsReelInterrupted = false;
                        }
                    }
                }
                else
                {
                    // Reached only for No, which discards the protocol without saving.
                    CancelReelProtocol();
                }

                ((App)Application.Current).Configuration.StateReelInRewind = false;
                // Clearing StateReelInRewind and hiding the rewinder status go together; the early
                // returns above skip both.
                _wndTitleBar.ShowRewinderStatus(false);

                ContentPresenterMain.Content = _wndJobmanager.RootGrid;
                // Unchecks the button on the rewind tab bar, whereas the edit and protocol viewer
                // handlers use the edit tab bar.
                _wndTabButtonBarRewind.RadioButtonReelManager.IsChecked = false;
                SyraTro.Commands.NavigationCommands.NavigationPath.Execute(((App)Application.Current).Configuration.ActualSubappName
                                                                    + " " + FindResource("MAIN_LABEL").ToString(), null);
            }
            catch (Exception ex)
            {
                Logging.Log.Save(Logging.Log.LogType.LOG_ERROR,
                         Logging.Log.LogLevel.ACTION_ERROR,
                         this,
                         "Error: ",
                         ex.ToString());
                throw ex;
            }
        }

        /// <summary>
        /// Closing the protocol viewer always cancels the protocol and never asks the user, so
        /// nothing viewed here is saved. It then returns to the job manager in the same way as the
        /// edit completion.
        /// </summary>
        void CmdHandleReelCompletedInProtocolViewerModeExecuted(
                object sender,
                ExecutedRoutedEventArgs e)
        {

            try
            {
                CancelReelProtocol();

                ((App)Application.Current).Configuration.StateReelInProtocolView = false;


                ContentPresenterMain.Content = _wndJobmanager.RootGrid;
                _wndTabButtonBarEdit.RadioButtonReelManager.IsChecked = false;
                SyraTro.Commands.NavigationCommands.NavigationPath.Execute(((App)Application.Current).Configuration.ActualSubappName
                                                                    + " " + FindResource("MAIN_LABEL").ToString(), null);
            }
            catch (Exception ex)
            {
                Logging.Log.Save(Logging.Log.LogType.LOG_ERROR,
                         Logging.Log.LogLevel.ACTION_ERROR,
                         this,
                         "Error: ",
                         ex.ToString());
                throw ex;
            }
        }

        /// <summary>
        /// Discards the current protocol and leaves rewind mode, then reloads the selected reel's
        /// protocol with true. Unlike rewind loading there is no license check. With no selected
        /// reels the reel has left rewind mode and nothing is loaded.
        /// </summary>
        void CmdHandleReelReloadAfterCutExecuted(
                object sender,
                ExecutedRoutedEventArgs e)
        {
            try
            {
                CancelReelProtocol();

                ((App)Application.Current).Configuration.StateReelInRewind = false;
                _wndTitleBar.ShowRewinderStatus(false);

                if (((App)Application.Current).Configuration.SelectedReels != null)
                {
                    if (((App)Application.Current).Configuration.SelectedReels.Count > 0)
                    {
                        _wndJobmanager.LabelWaitLoad.Visibility = Visibility.Visible;
                        // This handler has no finally block, so it does not reset the wait cursor
                        // it sets here.
                        Cursor = Cursors.Wait;
                        ContentPresenterMain.IsEnabled = false;

                        LoadReelProtocolAsync(true);
                    }
                }
            }
            catch (Exception ex)
            {
                Logging.Log.Save(Logging.Log.LogType.LOG_ERROR,
                         Logging.Log.LogLevel.ACTION_ERROR,
                         this,
                         "Error: ",
                         ex.ToString());
                throw ex;
            }
        }

    }
}
