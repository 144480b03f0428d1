/*
 * Command handlers on the main window for the rewinder screen. The biggest one clears the
 * interrupted-reel state and rebuilds per-class defect thresholds after a direction turn. It then
 * switches the main view to the rewind rollmap. Other handlers copy reel-positioning PLC values
 * into the title bar and update the navigation bar. They also edit three PLC values through
 * dialogs, mark reels deleted or restored, close the window and start external programs. All of
 * them share state through the App's Configuration, DataServer and PlaceControl objects and the
 * child window fields of this class.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using SyraTro.Misc;
using SyraTro.Commands;
using SyraTro.Logging;
using SyraTro.Data;
using SyraTro.HMI.Utilities;
using SyraTro.HMI.UserManager;
using SyraTro.Data.Query;
using SyraTro.Reel;
using SyraTro.Placement;

namespace SyraTro.SyraTroScreen
{
    public partial class MainWindow : Window
    {
        #region CommandHandling

        #region CmdHandleReelReloadAfterDirectionTurnExecuted
        /// <summary>
        /// Runs when a reel is reloaded after a direction turn. Resets the interrupted-reel fields,
        /// recalculates defect level class assignments, sets the subapp state flags, posts the
        /// navigation path and shows the rewind rollmap. Any exception is logged and then passed on
        /// to the caller.
        /// </summary>
        private void CmdHandleReelReloadAfterDirectionTurnExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // The interruption fields are cleared first, so the reloaded reel no longer counts as
            // interrupted, even if a later step fails.
            try
            {
                ((App)Application.Current).Configuration.IsReelInterrupted = false;
                ((App)Application.Current).Configuration.InterruptedReelPos = 0;
                ((App)Application.Current).Configuration.InterruptedOrderId = String.Empty;
                ((App)Application.Current).Configuration.InterruptedOrderNumber = String.Empty;
                ((App)Application.Current).Configuration.InterruptedOrderFilePath = String.Empty;
                ((App)Application.Current).Configuration.InterruptedSubreelId = String.Empty;
                // When no class definition is returned, the threshold step is skipped, but the
                // view is still switched below.
                InspectionDefectClassDefinition inspDefDef = ((App)Application.Current).DataServer.GetInspectionClassesDef();
                if (inspDefDef != null)
                {
                    // Receives exactly one two-value threshold array per defect class key of the
                    // definition, filled by one of the two branches below.
                    Dictionary<string, double[]> thresholds = new Dictionary<string, double[]>();
                    DefectLevelClassData defectLevelClassData;
                    Dictionary<string, InspectionDefClass> inspClasses = inspDefDef.AllDefClasses;
                    // Magnitude mode takes thresholds from the configured magnitude table; every
                    // other mode uses the value table and falls back to values derived from the
                    // data.
                    if (((App)Application.Current).Configuration.DefectLevelThresholdMode == DefectLevelClassData.ThresholdMode.Magnitude)
                    {
                        foreach (string key in inspClasses.Keys)
                        {
                            // A configured entry is used only when the table exists, holds the
                            // class key and has at least two values. For example, {30, 60} for
                            // class "A" is taken as is, while an entry with one value, or none at
                            // all, gets {50, 70}.
                            if ((((App)Application.Current).Configuration.DefectClassMagnitudeThresholds != null)
                                && (((App)Application.Current).Configuration.DefectClassMagnitudeThresholds.ContainsKey(key))
                                && (((App)Application.Current).Configuration.DefectClassMagnitudeThresholds[key].Length >= 2))
                            {
                                thresholds.Add(key, ((App)Application.Current).Configuration.DefectClassMagnitudeThresholds[key]);
                            }
                            else
                            {
                                thresholds.Add(key, new double[] { 50.0, 70.0 });
                            }
                        }
                        // In magnitude mode every class has an entry at this point, because each
                        // one got either its configured pair or the {50, 70} default.
                        defectLevelClassData = new DefectLevelClassData(thresholds, DefectLevelClassData.ThresholdMode.MAGNITUDE);
                    }
                    else
                    {
                        // Set when at least one class has no usable configured pair. Classes that
                        // do have one keep it; only the missing ones are filled in the second
                        // pass.
                        bool useDefaults = false;
                        foreach (string key in inspClasses.Keys)
                        {
                            if ((((App)Application.Current).Configuration.DefectClassValueThresholds != null)
                                && (((App)Application.Current).Configuration.DefectClassValueThresholds.ContainsKey(key))
                                && (((App)Application.Current).Configuration.DefectClassValueThresholds[key].Length >= 2))
                            {
                                thresholds.Add(key, ((App)Application.Current).Configuration.DefectClassValueThresholds[key]);
                            }
                            else
                            {
                                useDefaults = true;
                            }
                        }
                        if (useDefaults == true)
                        {
                            // The min/max table is fetched only when some class needs a fallback,
                            // and it is used just for classes still missing from the thresholds.
                            Dictionary<string, double[]> minMaxDefValues = ((App)Application.Current).DataServer.GetDefectMinMaxValues();
                            foreach (string key in inspClasses.Keys)
                            {
                                if (!thresholds.ContainsKey(key))
                                {
                                    if (minMaxDefValues.ContainsKey(key))
                                    {
                                        // Thresholds come from the defect min/max values. The flag
                                        // is true only when the class orientation is positive, so it
                                        // tells the helper which end of the range counts as more
                                        // severe.
                                        double[] actDefect = FilterUtilities.GetTwoThresholdsFromDefectMinMaxValue(minMaxDefValues[key], (inspClasses[key].ValOrientation == InspectionValueDefClass.ValueOrientation.positive ? true : false));
                                        // The helper may return null. The class then drops through
                                        // to the zero pair below.
                                        if (actDefect != null)
                                        {
                                            thresholds.Add(key, actDefect);
                                        }
                                    }
                                }
                                // Last fallback, which keeps the rule that every class in the
                                // definition has a threshold pair. For example, class "B", absent
                                // from both the configuration and the min/max table, ends up with
                                // {0.0, 0.0}.
                                if (!thresholds.ContainsKey(key))
                                {
                                    thresholds.Add(key, new double[] { 0.0, 0.0 });
                                }
                            }
                        }
                        // Passes the configured mode on, not a fixed one, so the value-based modes
                        // stay distinct.
                        defectLevelClassData = new DefectLevelClassData(thresholds, ((App)Application.Current).Configuration.DefectLevelThresholdMode);
                    }
                    ((App)Application.Current).DataServer.CalcDefectLevelClassAssigns(defectLevelClassData);
                }
                ((App)Application.Current).Configuration.StateReelInEdit      = (((App)Application.Current).Configuration.ActualSubapp == Subapp.Edit)      ? true : false;
                ((App)Application.Current).Configuration.StateReelInProtocolView = (((App)Application.Current).Configuration.ActualSubapp == Subapp.ProtocolViewer)   ? true : false;
                ((App)Application.Current).Configuration.StateReelInRewind       = (((App)Application.Current).Configuration.ActualSubapp == Subapp.Rewind) ? true : false;
                // Only the first four arguments appear in the format, giving text like "Rewind >
                // Rollmap '123' - Foil". The path handler below turns " > " into a space.
                // SelectedReels must hold at least one reel, or indexing throws and the catch
                // rethrows.
                SyraTro.Commands.NavigationCommands.NavigationPath.Execute(String.Format("{0} > {1} '{2}' - {3}",
                                                           ((App)Application.Current).Configuration.ActualSubappName,
                                                           this.FindResource("Rollmap").ToString(),
                                                           ((App)Application.Current).Configuration.SelectedReels[0].Ordernumber,
                                                           ((App)Application.Current).Configuration.SelectedReels[0].Ordername,                                                          
                                                           ((App)Application.Current).Configuration.SelectedReels[0].CustomerReelId), null);
                // If the rewind rollmap cannot be initialised, the error is logged and the method
                // returns. The main content and title bar then stay as they were.
                if (_wndRollMapRewind.Init(true) == false)
                {
                    Log.Save(Log.LogType.FILE, Log.LogLevel.ERROR, this, "Error in processing command CmdHandleReelReloadAfterDirectionTurnExecuted", "_wndRollMapRewind.Init(true) returned 'false'");
                    return;
                }
                // The reel number label is filled only in maximized window mode and only when the
                // reel has a customer reel id; otherwise it is blanked.
                if ((((App)Application.Current).Configuration.WindowMode == WindowMode.Maximized)
                    && (((App)Application.Current).Configuration.SelectedReels[0].CustomerReelId != ""))
                {
                    _wndRollMapEdit.LabelReelNumber.Content  = String.Format("{0} {1}", this.FindResource("Reel").ToString(), ((App)Application.Current).Configuration.SelectedReels[0].CustomerReelId);
                }
                else
                {
                    _wndRollMapEdit.LabelReelNumber.Content  = String.Empty;
                }
                // The view switch comes after Init succeeds, so the presenter never shows an
                // uninitialised rollmap grid.
                ContentPresenterMain.Content                           = _wndRollMapRewind.RootGrid;
                // Checks the rollmap tab button so the tab bar matches the content just shown.
                _wndTabButtonBarRewind.RadioButtonRollmap.IsChecked     = true;
                // Turns on the rewinder status in the title bar and resets its status elements for
                // the newly loaded reel.
                _wndTitleBar.ShowRewinderStatus(true);
                _wndTitleBar.ResetStatusElements();
            }
            catch (Exception Exp)
            {
                // Exp.ToString() logs the full stack trace before the rethrow, because rethrowing
                // with "throw Exp" replaces the trace.
                Log.Save(Log.LogType.FILE, Log.LogLevel.ERROR, this, "Error in processing command CmdHandleReelReloadAfterDirectionTurnExecuted", Exp.ToString());
                throw (Exp);
            }
        }
        #endregion

        #region CmdHandleRewinderPLCParamChangedExecuted
        /// <summary>
        /// Expects e.Parameter to be an object array indexed by the PlacementConst result
        /// positions. Each slot is copied to the title bar only when its runtime type is exactly
        /// string; other types are skipped and leave the shown value unchanged.
        /// </summary>
        private void CmdHandleRewinderPLCParamChangedExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                object[] args = (object[])e.Parameter;
                // GetType on a null slot throws, and so does a parameter that is not an object
                // array or is too short. Each of these ends in the catch block.
                if (Object.ReferenceEquals(args[PlacementConst.RESULT_CONTEXT_FULLTOSLOW__POS].GetType(), typeof(string)))
                {
                    _wndTitleBar.PLCParam_DeccFullToSlow = (string)args[PlacementConst.RESULT_CONTEXT_FULLTOSLOW__POS];
                }
                if (Object.ReferenceEquals(args[PlacementConst.RESULT_CONTEXT_FULLTOSLOW__UNIT].GetType(), typeof(string)))
                {
                    _wndTitleBar.PLCParamUnit_DeccFullToSlow = (string)args[PlacementConst.RESULT_CONTEXT_FULLTOSLOW__UNIT];
                }
                if (Object.ReferenceEquals(args[PlacementConst.RESULT_CONTEXT_SLOWTOSTOP__POS].GetType(), typeof(string)))
                {
                    _wndTitleBar.PLCParam_DeccSlowToStop = (string)args[PlacementConst.RESULT_CONTEXT_SLOWTOSTOP__POS];
                }
                if (Object.ReferenceEquals(args[PlacementConst.RESULT_CONTEXT_SLOWTOSTOP__UNIT].GetType(), typeof(string)))
                {
                    _wndTitleBar.PLCParamUnit_DeccSlowToStop = (string)args[PlacementConst.RESULT_CONTEXT_SLOWTOSTOP__UNIT];
                }
                if (Object.ReferenceEquals(args[PlacementConst.RESULT_CONTEXT_BLOCKMARK_COUNT].GetType(), typeof(string)))
                {
                    _wndTitleBar.PLCParam_BlockmarkCount = (string)args[PlacementConst.RESULT_CONTEXT_BLOCKMARK_COUNT];
                }
            }
            catch
            {
                // Any failure blanks all five title bar values, including ones already set earlier
                // in this same call.
                _wndTitleBar.PLCParam_DeccFullToSlow = "";
                _wndTitleBar.PLCParamUnit_DeccFullToSlow = "";
                _wndTitleBar.PLCParam_DeccSlowToStop = "";
                _wndTitleBar.PLCParamUnit_DeccSlowToStop = "";
                _wndTitleBar.PLCParam_BlockmarkCount = "";
            }
        }
        #endregion

        #region CmdHandleNavigationPathExecuted
        /// <summary>
        /// Sets the navigation bar path with each " &gt; " separator replaced by a single space.
        /// For example, "Rewind &gt; Rollmap '123'" becomes "Rewind Rollmap '123'".
        /// </summary>
        private void CmdHandleNavigationPathExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                // A null parameter makes ToString throw, which leaves the path empty.
                _wndNavigationBar.Path = e.Parameter.ToString().Replace(" > ", " ");
            }
            catch
            {
                _wndNavigationBar.Path = "";
            }
        }
        #endregion

        #region CmdHandleNavigationPathVisibleExecuted
        /// <summary>
        /// The parameter must be a boxed Visibility. A null parameter or any other type fails the
        /// unboxing and hides the bar.
        /// </summary>
        private void CmdHandleNavigationPathVisibleExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                _wndNavigationBar.IsBarVisible = (Visibility)e.Parameter;
            }
            catch
            {
                _wndNavigationBar.IsBarVisible = Visibility.Hidden;
            }
        }
        #endregion        
        #region CmdHandleEditPLCParamDeccFullToSlowExecuted
        /// <summary>
        /// Reads the current values for the full-to-slow stage, lets the user edit the deceleration
        /// in a dialog and writes a positive result to the PLC. The title bar then shows the new
        /// value, or "-" when the write reports failure.
        /// </summary>
        private void CmdHandleEditPLCParamDeccFullToSlowExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // The separation and deceleration read from the controller are passed to the dialog as
            // its starting values.
            double actSep = 0;
            UInt32 actDecc = 0;
            try
            {
                // With no placement controller, the handler does nothing and shows no message.
                if (((App)Application.Current).PlaceControl != null)
                {
                    string resultDistSensor = null, reserve1 = null, reserve2 = null;
                    ((App)Application.Current).PlaceControl.GetValuesToControlFullToSlow(out actSep, out resultDistSensor, out actDecc, out reserve1, out reserve2);
                    // The read call's result is not checked here, so the dialog opens with
                    // whatever values the controller returned.
                    DeccFullToSlowWindow deccFullToSlowWindow = new DeccFullToSlowWindow(actDecc, actSep);
                    deccFullToSlowWindow.ShowDialog();
                    // A value of zero or less is treated as no change, and nothing is written.
                    if (deccFullToSlowWindow.DeccFullToSlow > 0)
                    {
                        try
                        {
                            if (((App)Application.Current).PlaceControl.SetDeccFullToSlow(deccFullToSlowWindow.DeccFullToSlow) == true)
                            {
                                _wndTitleBar.PLCParam_DeccFullToSlow = deccFullToSlowWindow.DeccFullToSlow.ToString();
                            }
                            else
                            {
                                // "-" in the title bar marks a write that the controller refused.
                                _wndTitleBar.PLCParam_DeccFullToSlow = "-";
                            }
                        }
                        catch (Exception Exp)
                        {
                            ((App)Application.Current).PlaceControl = null;
                            // Only an exception during the write discards the controller. Later
                            // PLC handlers then skip their work through the null check until
                            // PlaceControl is assigned again. The wrapped message is shown by the
                            // outer catch.
                            throw new Exception(this.FindResource("PlaceControlError").ToString() + ": SetDeccFullToSlow => " + Exp.Message);
                        }
                    }
                }
            }
            catch (Exception Exp)
            {
                // Every error in this handler ends in a touch message box, including read or
                // dialog errors that leave the controller in place; nothing is logged.
                TouchMessageBox.Show(Exp.Message, this.FindResource("Attention").ToString(), MessageBoxButton.OK, MessageBoxImage.Error, true, true, "");
            }
        }
        #endregion

        #region CmdHandleEditPLCParamDeccSlowToStopExecuted
        /// <summary>
        /// Same flow as the full-to-slow handler, but the dialog opens only when reading the
        /// slow-to-stop values returns true. A false result ends the handler silently.
        /// </summary>
        private void CmdHandleEditPLCParamDeccSlowToStopExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            double actSep = 0;
            UInt32 actDecc = 0;
            try
            {
                if (((App)Application.Current).PlaceControl != null)
                {
                    string resultDistSensor = null, reserve1 = null, reserve2 = null;
                    bool result = ((App)Application.Current).PlaceControl.GetValuesToControlSlowToStop(out actSep, out resultDistSensor, out actDecc, out reserve1, out reserve2);
                    if (result == true)
                    {
                        // The current deceleration and separation become the dialog's starting
                        // values.
                        DeccSlowToStopWindow deccSlowToStopWindow = new DeccSlowToStopWindow(actDecc, actSep);
                        deccSlowToStopWindow.ShowDialog();
                        // Zero or less means the user made no change, so the PLC is not written.
                        if (deccSlowToStopWindow.DeccSlowToStop > 0)
                        {
                            try
                            {
                                if (((App)Application.Current).PlaceControl.SetDeccSlowToStop(deccSlowToStopWindow.DeccSlowToStop) == true)
                                {
                                    _wndTitleBar.PLCParam_DeccSlowToStop = deccSlowToStopWindow.DeccSlowToStop.ToString();
                                }
                                else
                                {
                                    _wndTitleBar.PLCParam_DeccSlowToStop = "-";
                                }
                            }
                            catch (Exception Exp)
                            {
                                ((App)Application.Current).PlaceControl = null;
                                // The controller is discarded and the error, tagged with the
                                // setter name, goes to the outer catch, which shows it to the
                                // user.
                                throw new Exception(this.FindResource("PlaceControlError").ToString() + ": SetDeccSlowToStop => " + Exp.Message);
                            }
                        }
                    }
                }
            }
            catch (Exception Exp)
            {
                TouchMessageBox.Show(Exp.Message, this.FindResource("Attention").ToString(), MessageBoxButton.OK, MessageBoxImage.Error, true, true, "");
            }
        }
        #endregion

        #region CmdHandleEditPLCParamBlockmarkCountExecuted
        /// <summary>
        /// Reads the number of markers per format length, lets the user edit it and writes back a
        /// positive value. On success the title bar shows the count, and on refusal it shows "-".
        /// </summary>
        private void CmdHandleEditPLCParamBlockmarkCountExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            uint nr;
            try
            {
                if (((App)Application.Current).PlaceControl != null)
                {
                    // The current marker count becomes the starting value of the dialog.
                    nr = ((App)Application.Current).PlaceControl.NbMarkersPerFormatLen();
                    UsesInLengthWindow usesInLengthWindow = new UsesInLengthWindow(nr);
                    usesInLengthWindow.ShowDialog();
                    // Zero or less means no change.
                    if (usesInLengthWindow.NrBlockmarks > 0)
                    {
                        try
                        {
                            // The dialog value is cast to UInt32 for the controller call.
                            if (((App)Application.Current).PlaceControl.SetNbMarkersPerFormatLen((UInt32)usesInLengthWindow.NrBlockmarks) == true)
                            {
                                _wndTitleBar.PLCParam_BlockmarkCount = usesInLengthWindow.NrBlockmarks.ToString();
                            }
                            else
                            {
                                _wndTitleBar.PLCParam_BlockmarkCount = "-";
                            }
                        }
                        catch (Exception Exp)
                        {
                            ((App)Application.Current).PlaceControl = null;
                            // As in the other PLC edits, an exception during the write drops the
                            // controller before the user sees the message.
                            throw new Exception(this.FindResource("PlaceControlError").ToString() + ": NbMarkersPerFormatLen => " + Exp.Message);
                        }
                    }
                }
            }
            catch (Exception Exp)
            {
                // Errors are shown in a touch message box and not logged.
                TouchMessageBox.Show(Exp.Message, this.FindResource("Attention").ToString(), MessageBoxButton.OK, MessageBoxImage.Error, true, true, "");
            }
        }
        #endregion
        #region CmdHandleSetReelDeletedExecuted
        /// <summary>
        /// Marks a reel as deleted after the user confirms. This needs a non-empty order id and
        /// protocol access to that order for the logged-in user.
        /// </summary>
        private void CmdHandleSetReelDeletedExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // The cast sits outside the try, so a parameter of another type throws straight to the
            // command system, and the finally block does not run.
            AvailableReel availReel = (AvailableReel)e.Parameter;
            try
            {
                if (availReel != null)
                {
                    if (availReel.OrderId != "")
                    {
                        // If protocol access is not granted, the handler ends silently; the
                        // finally block still calls Cancel.
                        if (((App)Application.Current).DataServer.OpenOrderProtocolAccess(availReel.OrderId, ((App)Application.Current).Configuration.LoggedUser.Name))
                        {
                            if (TouchMessageBox.Show(this.FindResource("SetReelDeletedQuestion").ToString(),
                                                     this.FindResource("Attention").ToString(),
                                                     MessageBoxButton.YesNo, MessageBoxImage.Question, true, true, "").MessageBoxResult
                                == MessageBoxResult.Yes)
                            {
                                // A false result from the data server is reported to the user;
                                // exceptions are swallowed by the empty catch.
                                if (((App)Application.Current).DataServer.SetReelDeleted(availReel.UniqueReelId, true) == false)
                                {
                                    TouchMessageBox.Show(this.FindResource("SetReelDeletedError").ToString(),
                                                                                         this.FindResource("Attention").ToString(),
                                                                                         MessageBoxButton.OK, MessageBoxImage.Error, true, true, "");
                                }
                            }
                        }
                    }
                }
            }
            catch
            {
            }
            finally
            {
                ((App)Application.Current).DataServer.Cancel();
            }
        }
        #endregion
        #region CmdHandleSetReelRestoreExecuted
        /// <summary>
        /// Restores a reel by clearing its deleted flag. It works like the delete handler, but asks
        /// for no confirmation.
        /// </summary>
        private void CmdHandleSetReelRestoreExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // As in the delete handler, a parameter of the wrong type throws before the try and
            // skips Cancel.
            AvailableReel availReel = (AvailableReel)e.Parameter;
            try
            {
                if (availReel != null)
                {
                    if (availReel.OrderId != "")
                    {
                        // Protocol access must be opened before the flag can change; a refusal
                        // ends the handler without a message.
                        if (((App)Application.Current).DataServer.OpenOrderProtocolAccess(availReel.OrderId, ((App)Application.Current).Configuration.LoggedUser.Name))
                        {
                            // Passing false clears the deleted flag set by the delete handler.
                            if (((App)Application.Current).DataServer.SetReelDeleted(availReel.UniqueReelId, false) == false)
                            {
                                TouchMessageBox.Show(this.FindResource("SetReelRestoreError").ToString(),
                                                                                     this.FindResource("Attention").ToString(),
                                                                                     MessageBoxButton.OK, MessageBoxImage.Error, true, true, "");
                            }
                        }
                    }
                }
            }
            catch
            {
            }
            finally
            {
                ((App)Application.Current).DataServer.Cancel();
            }
        }
        #endregion

        #region CmdHandleShutdownExecuted
        /// <summary>
        /// Closes the main window; any exception raised during closing is ignored.
        /// </summary>
        private void CmdHandleShutdownExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                Close();
            }
            catch
            {
            }
        }
        #endregion

        #region CmdHandleCalibrateMonitorExecuted
        /// <summary>
        /// Starts the monitor calibration program whose path the App supplies. An empty path means
        /// none was found, which is logged as an error.
        /// </summary>
        private void CmdHandleCalibrateMonitorExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                // The returned path is resolved against the current directory by GetFullPath
                // before the process starts.
                string fullFileName = ((App)Application.Current).GetValidEloProcPath();
                if (fullFileName != "")
                {
                    // The process is started without waiting for it, and no handle is kept after
                    // this method returns.
                    System.Diagnostics.Process process = new System.Diagnostics.Process();
                    process.StartInfo.FileName = Path.GetFullPath(fullFileName);
                    process.Start();
                    Log.Save(Log.LogType.FILE, Log.LogLevel.INFO, this, "CmdHandleCalibrateMonitorExecuted start process :", "");
                }
                else
                {
                    Log.Save(Log.LogType.FILE, Log.LogLevel.ERROR, this, "CmdHandleCalibrateMonitorExecuted no touch path exists :", "");
                }
            }
            catch (Exception Exp)
            {
                // Start failures are logged only and never shown to the user.
                Log.Save(Log.LogType.FILE, Log.LogLevel.ERROR, this, "CmdHandleCalibrateMonitorExecuted", Exp.ToString());
            }
        }
        #endregion

        #region CmdHandleShowTeamViewerExecuted
        /// <summary>
        /// Starts an external program from a path supplied by the App; an empty path is logged as
        /// an error.
        /// </summary>
        private void CmdHandleShowTeamViewerExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                // The empty string is the App's signal that no usable program path exists.
                string fullFileName = ((App)Application.Current).GetValidTeamViewerProcPath();
                if (fullFileName != "")
                {
                    System.Diagnostics.Process process = new System.Diagnostics.Process();
                    process.StartInfo.FileName = Path.GetFullPath(fullFileName);
                    process.Start();
                    // Unlike the calibration handler, the started path is included in the log
                    // entry.
                    Log.Save(Log.LogType.FILE, Log.LogLevel.INFO, this, "CmdHandleShowTeamViewerExecuted start process :", fullFileName);
                }
                else
                {
                    Log.Save(Log.LogType.FILE, Log.LogLevel.ERROR, this, "CmdHandleShowTeamViewerExecuted no path exists :", "no directory on server with rewinder for teamviewer");
                }
            }
            catch (Exception Exp)
            {
                // Exceptions from resolving the path or starting the process are logged and not
                // shown to the user.
                Log.Save(Log.LogType.FILE, Log.LogLevel.ERROR, this, "CmdHandleShowTeamViewerExecuted", Exp.ToString());
            }
        }
#endregion
        #endregion CommandHandling
    }
}
