/*
 * Command handlers and background loaders for the main window, working on the reels selected in
 * the application configuration and on the data server connection held by the App object. The
 * handlers open the reports folder, reconnect the data server, answer a scanned barcode by firing
 * the navigation command for the current subapp, and edit a customer reel ID. Loading and printing
 * run on BackgroundWorker threads. The async starters pair a DoWork method with a completion
 * handler, and the DoWork methods open order protocol access before loading or generating a
 * report, then put the outcome into e.Result. The command handlers catch exceptions and log them
 * through Log.Save instead of letting them escape.
 */
using SyraTro.Commands;
using NavigationCommands = SyraTro.Commands.NavigationCommands;
using SyraTro.Data;
using SyraTro.Logging;
using SyraTro.Misc;
using SyraTro.Reel;
using SyraTro.Placement;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using SyraTro.HMI.RollMap;
using SyraTro.HMI.DefectDetailView;
using SyraTro.Data.Query;
using System.Diagnostics;
using SyraTro.HMI.Utilities;
using SyraTro.HMI.UserManager;
using SyraTro.HMI.DefectSkipView;

namespace SyraTro.SyraTroScreen
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Opens Windows Explorer on the Reports folder next to the application, or on Explorer's
        /// default view when that folder does not exist.
        /// </summary>
        private void CmdHandleShowWindowsExplorerExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                Uri uri = new Uri(Assembly.GetExecutingAssembly().Location);
                // Relative resolution drops the assembly file name and then goes up one folder, so
                // an assembly at C:\App\bin\X.dll gives C:\App\Reports.
                Uri reportsDir = new Uri(uri, "..\\Reports");
                string reportsDirPath = reportsDir.LocalPath;

                if (Directory.Exists(reportsDirPath))
                {
                    Process.Start("explorer.exe", reportsDirPath);
                }
                else
                {
                    // With no argument Explorer opens its default location, so the command still
                    // does something visible when Reports is missing.
                    Process.Start("explorer.exe");
                }

                Log.Save(Log.LogType.LogAlways, Log.LogLevel.Information, this,
                    "The commands [MainWindow.HandleShowWindowsExplorer] has resolved successfully!", "");
            }
            catch (Exception exc)
            {
                Log.Save(Log.LogType.LogAlways, Log.LogLevel.Exception, this,
                    "The commands [MainWindow.HandleShowWindowsExplorer] has resolved with an exception!",
                    exc.ToString());
            }
        }

        /// <summary>
        /// Reconnects the shared data server to the location passed as the command parameter,
        /// retrying for up to five seconds and logging the outcome.
        /// </summary>
        private void CmdHandleReconnectDataserverExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                // The check needs the exact type, so a derived type goes to the else branch. A
                // null parameter throws here and is logged by the catch block.
                if (e.Parameter.GetType() == typeof(DataServerLocationInfo))
                {
                    DataServerLocationInfo dsloc = (DataServerLocationInfo)e.Parameter;

                    if (((App)Application.Current).DataServer != null && dsloc != null)
                    {
                        // Connection to the server
                        ((App)Application.Current).IsDataserverConnected =
                            ((App)Application.Current).DataServer.Connect(dsloc.Name, dsloc.IP, dsloc.Port);

                        DateTime timeNow = DateTime.Now;
                        // Retries Connect back to back with no pause until it succeeds or five
                        // seconds have passed since the first attempt. The calling thread is
                        // blocked for that whole time.
                        while (((App)Application.Current).IsDataserverConnected == false &&
                               (DateTime.Now - timeNow).TotalSeconds < 5.0)
                        {
                            // Connection to the server
                            ((App)Application.Current).IsDataserverConnected =
                                ((App)Application.Current).DataServer.Connect(dsloc.Name, dsloc.IP, dsloc.Port);
                        }

                        // The flag on App is left at the last Connect result, so other code
                        // reading IsDataserverConnected sees false after a failed reconnect.
                        if (((App)Application.Current).IsDataserverConnected == false)
                        {
                            Log.Save(Log.LogType.LogAlways, Log.LogLevel.Error, this,
                                $"Error on the Data Server connection (IP = {dsloc.IP}, Port = {dsloc.Port})", "");
                        }
                        else
                        {
                            // The address in this message is read back from the DataServer object,
                            // not from the requested location.
                            Log.Save(Log.LogType.LogAlways, Log.LogLevel.Information, this,
                                $"Connection established to the The Data Server (IP = {((App)Application.Current).DataServer.IP}, Port = {((App)Application.Current).DataServer.Port})",
                                "");
                        }
                    }
                    else
                    {
                        Log.Save(Log.LogType.LogAlways, Log.LogLevel.Exception, this,
                            "Error on the Data Server reconnection", "");
                    }
                }
                else
                {
                    Log.Save(Log.LogType.LogAlways, Log.LogLevel.Exception, this,
                        "Error on the Data Server reconnection",
                        $"Actual Data type = [{e.Parameter.GetType()}], expected type = [SyraTro.Data.Query.DataServerLocationInfo]");
                }
            }
            catch (Exception exc)
            {
                Log.Save(Log.LogType.LogAlways, Log.LogLevel.Exception, this,
                    "Error on the Data Server reconnection", exc.ToString());
            }
        }

        /// <summary>
        /// Acts on a barcode only when the current subapp has a selected reel, by firing the
        /// navigation command for that subapp. Nothing here uses the barcode text itself.
        /// </summary>
        private void CmdHandleBarcodeReceivedExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                // A parameter that is not a string throws InvalidCastException, which the catch
                // block logs.
                string barcode = (string)e.Parameter;

                // While a reel is being edited or rewound, scans are ignored so the active reel is
                // not replaced.
                if( !((App)Application.Current).Configuration.StateReelInEdit &&
                    !((App)Application.Current).Configuration.StateReelInRewind)
                {
                    if (((App)Application.Current).Configuration.SelectedReels != null)
                    {
                        if (((App)Application.Current).Configuration.SelectedReels.Count >= 1)
                        {
                            // Any subapp without a case here, for example ProtocolViewer, makes
                            // the scan a no-op.
                            switch (((App)Application.Current).Configuration.ActualSubapp)
                            {
                                case Subapp.Edit:
                                    {
                                        NavigationCommands.ReelSelectedInEditMode.Execute(null, null);
                                        break;
                                    }
                                case Subapp.Rewind:
                                    {
                                        NavigationCommands.ReelSelectedInRewindMode.Execute(null, null);
                                        break;
                                    }
                                case Subapp.Report:
                                    {
                                        NavigationCommands.ReelSelectedInPDFReportMode.Execute(null, null);
                                        break;
                                    }
                            }
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                Log.Save(Log.LogType.LogAlways, Log.LogLevel.Exception, this,
                    "Error on recieved barcode procedure processing", exc.ToString());
            }
        }

        /// <summary>
        /// Lets the user change the customer reel ID of the first selected reel through a modal
        /// dialog, then stores the new ID on the data server.
        /// </summary>
        private void CmdHandleReelSetCustomerId(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                if (((App)Application.Current).Configuration.SelectedReels != null)
                {
                    if (((App)Application.Current).Configuration.SelectedReels.Count > 0)
                    {
                        AvailableReel reelSel =
                            ((App)Application.Current).Configuration.SelectedReels[0];

                        CustomerReelIdWindow wnd = new CustomerReelIdWindow();
                        string customerReelIdOrig = reelSel.CustomerReelId;
                        wnd.ReelId = customerReelIdOrig;
                        // The dialog starts with the current ID and returns the edited value
                        // through the same ReelId property.
                        wnd.ShowDialog();

                        // An empty or null result counts as a cancel, so the stored ID is only
                        // overwritten with a non-empty value.
                        if (wnd.ReelId != null && wnd.ReelId != string.Empty)
                        {
                            // Protocol access to the reel's order must be opened for the logged
                            // user before the ID can be written. If access is refused, nothing is
                            // written and nothing is logged.
                            if (((App)Application.Current).DataServer.OpenOrderProtocolAccess(
                                reelSel.OrderId, ((App)Application.Current).Configuration.LoggedUser.Name))
                            {
                                if (((App)Application.Current).DataServer.SetCustomerReelId(reelSel.UniqueReelId, wnd.ReelId))
                                {
                                    Log.Save(Log.LogType.LogAlways, Log.LogLevel.Information, this,
                                        $"Customer reel ID has been changed from {customerReelIdOrig} to: {wnd.ReelId}", "");
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                Log.Save(Log.LogType.LogAlways, Log.LogLevel.Exception, this,
                    "Set Customer reel ID error", exc.ToString());
            }
            finally
            {
                ((App)Application.Current).DataServer.Cancel();
            }
        }

        /// <summary>
        /// Starts loading the selected reel's protocol on a background thread. isReload is passed
        /// through as the worker argument, so the completion handler can tell a first load from a
        /// reload.
        /// </summary>
        private void LoadReelProtocolAsync(bool isReload)
        {
            //REWIND MODE
            if (((App)Application.Current).Configuration.ActualSubapp == Subapp.Rewind)
            {
                if (!isReload)
                {
                    // For a first rewind load the user must confirm the pre-rewind window. A
                    // reload skips that step.
                    if (!ShowPreRewindWindow())
                    {
                        // Loading was declined, so the cursor, the wait label and the main content
                        // are restored here and the screen becomes usable again.
                        this.Cursor = Cursors.Arrow;
                        _wndJobmanager.LabelWaitLoad.Visibility = Visibility.Hidden;
                        this.ContentPresenterMain.IsEnabled = true;
                        return;
                    }
                }
            }

            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += WorkerThread_LoadReelProtocol;
            worker.RunWorkerCompleted += WorkerThread_ReelProtocolLoaded;

            // Neither handler is removed from the worker, so each call creates a new worker.
            worker.RunWorkerAsync(isReload);
        }

        /// <summary>
        /// Starts report generation for the selected reels on a background thread, passing the
        /// content configuration ID as the worker argument.
        /// </summary>
        private void LoadReelForPrintingAsync(string contentConfigId)
        {
            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += WorkerThread_LoadAndPrintReel;
            worker.RunWorkerCompleted += WorkerThread_LoadAndPrintReelDone;

            worker.RunWorkerAsync(contentConfigId);
        }

        /// <summary>
        /// Runs on the worker thread. It opens protocol access to the first selected reel's order
        /// and loads that reel in the way the current subapp needs.
        /// </summary>
        private void WorkerThread_LoadReelProtocol(object sender, DoWorkEventArgs e)
        {
            // This failure default is what gets reported when access is refused, when the subapp
            // has no case below (such as Report), or when any step throws, including an empty
            // SelectedReels.
            ReelData.ReturnMode loadedMode = ReelData.ReturnMode.FailReadConstProt;

            try
            {
                //OPENING THE REEL DATA
                if (((App)Application.Current).DataServer.OpenOrderProtocolAccess(
                    ((App)Application.Current).Configuration.SelectedReels[0].OrderId,
                   ((App)Application.Current).Configuration.LoggedUser.Name))
                {
                    switch (((App)Application.Current).Configuration.ActualSubapp)
                    {
                        //LOAD THE REEL DATA FOR THE EDITOR
                        case Subapp.Undefined:
                        // Undefined is loaded the same way as Edit, through the editor path with input
                        // direction.
                        case Subapp.Edit:
                            {
                                string[] uniqueReelNumbers = new string[1];
                                uniqueReelNumbers[0] = ((App)Application.Current).Configuration.SelectedReels[0].UniqueReelId;
                                // The editor call takes an array of reel numbers, so the single
                                // selected reel is wrapped in a one-element array.
                                loadedMode =
                                    ((App)Application.Current).DataServer.LoadReelDataForEditor(uniqueReelNumbers,
                                        ReelData.ReelDirectionMode.Input,
                                        ((App)Application.Current).Configuration.LoggedUser.Name,
                                        ((App)Application.Current).Configuration.EditStationName);

                                break;
                            }
                        //LOAD THE REEL DATA FOR THE PROTOCOL VIEWER, under its own station name
                        case Subapp.ProtocolViewer:
                            {
                                loadedMode =
                                    ((App)Application.Current).DataServer.LoadReelDataForProtocol(
                                        new string[] { ((App)Application.Current).Configuration.SelectedReels[0].UniqueReelId },
                                        ReelData.ReelDirectionMode.Input,
                                        ((App)Application.Current).Configuration.LoggedUser.Name,
                                        ((App)Application.Current).Configuration.ProtocolViewerStationName);

                                break;
                            }
                        //LOAD THE REEL DATA FOR THE WINDER
                        case Subapp.Rewind:
                            {
                                // Defaults to false when PlaceControl or its configuration is
                                // missing, so winder loading still runs without a placement
                                // control.
                                bool rewindDir = false;

                                if (((App)Application.Current).PlaceControl != null)
                                {
                                    if (((App)Application.Current).PlaceControl.Configuration != null)
                                    {
                                        rewindDir = ((App)Application.Current).PlaceControl.Configuration.TurnRewindDirection;
                                    }
                                }

                                // Only the winder call passes the rewind direction, and it takes a
                                // single reel ID instead of an array.
                                loadedMode =
                                    ((App)Application.Current).DataServer.LoadReelDataForWinder(
                                        ((App)Application.Current).Configuration.SelectedReels[0].UniqueReelId,
                                        ((App)Application.Current).Configuration.LoggedUser.Name,
                                        ((App)Application.Current).Configuration.RewindStationName,
                                        rewindDir);

                                break;
                            }
                    }
                }
            }
            catch
            {
                e.Result = new object[] { e.Argument, ReelData.ReturnMode.FailReadConstProt };
            }

            var id = Thread.CurrentThread.ManagedThreadId;
            // The result holds the original argument (the reload flag), the load mode and the
            // worker's thread id, in that order. The completed handler unpacks it in the same order.
            e.Result = new object[] { e.Argument, loadedMode, id };
        }

        /// <summary>
        /// Runs on the worker thread. It generates one report for all selected reels and sets
        /// e.Result to true only when the data server reports success.
        /// </summary>
        private void WorkerThread_LoadAndPrintReel(object sender, DoWorkEventArgs e)
        {
            bool result = false;

            string contentConfigId = (string)e.Argument;

            // With no selected reels nothing is generated and e.Result stays false.
            if (((App)Application.Current).Configuration.SelectedReels != null)
            {
                if (((App)Application.Current).Configuration.SelectedReels.Count > 0)
                {
                    List<string> reelNumbers = new List<string>();
                    List<string> customerReelIds = new List<string>();

                    // Keeps selection order, so reels A then B give the reel numbers [A, B] and
                    // the log text "reel numbers [A, B]".
                    foreach (AvailableReel reel in ((App)Application.Current).Configuration.SelectedReels)
                    {
                        reelNumbers.Add(reel.UniqueReelId);
                        customerReelIds.Add(reel.CustomerReelId);
                    }

                    // The order ID and order number come from the first selected reel only, and
                    // are used for the whole reel list.
                    string orderId = ((App)Application.Current).Configuration.SelectedReels[0].OrderId;

                    try
                    {
                        result = ((App)Application.Current).DataServer.GenerateReport(orderId,
                            ((App)Application.Current).Configuration.SelectedReels[0].Ordernumber,
                            reelNumbers.ToArray(), contentConfigId, false, true, false, null);

                        // A false return is logged with a short title and the order and reels in
                        // the detail field. The catch block below puts them all into the title
                        // instead.
                        if (!result)
                        {
                            Log.Save(Log.LogType.LogAlways, Log.LogLevel.Exception, this,
                                "HandleDefectMapReportPrintClick: ",
                                $"A PDF report generation for order id [{orderId}]" +
                                $"and reel numbers [{string.Join(", ", reelNumbers)}] failed!");
                        }
                    }
                    catch (Exception exc)
                    {
                        Log.Save(Log.LogType.LogAlways, Log.LogLevel.Exception, this,
                           "HandleDefectMapReportPrintClick: " +
                           $"A PDF report generation for order id [{orderId}]" +
                           $"and reel numbers [{string.Join(", ", reelNumbers)}] failed!",
                           exc.ToString());

                        // An exception counts as a failed generation, so the completion handler
                        // receives false in both cases.
                        result = false;
                    }
                }
            }

            e.Result = result;
        }
    }
}
