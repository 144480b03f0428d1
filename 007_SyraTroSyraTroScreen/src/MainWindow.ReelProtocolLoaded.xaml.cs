/*
 * Finishes loading a reel protocol on the main window after a background worker completes. It
 * checks the worker's result and, when the load succeeded and a reel is selected, updates the
 * interrupted-reel bookmark in the application configuration. It then builds per-defect-class
 * threshold pairs from fixed or value thresholds, falling back to measured min/max values, and
 * passes them to the data server. After that it either opens the edit/protocol roll map or the
 * rewind view, or reports a database error. All state it reads and writes lives in
 * App.Configuration, App.DataServer and the window's child views, and the UI's busy state is
 * undone on every path.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Controls.Primitives;
using Microsoft.Win32;
using System.Threading;
using System.Security.Cryptography;
using System.Management;
using System.Security.Principal;

using SyraTro.Commands;
using NavigationCommands = SyraTro.Commands.NavigationCommands;
using SyraTro.HMI.Utilities;
using SyraTro.Data.Query;
using SyraTro.HMI.UserManager;
using SyraTro.Logging;
using SyraTro.Placement;
using SyraTro.HMI.RollMap;
using SyraTro.HMI.DefectSkipView;
using SyraTro.Misc;
using System.ServiceModel;
using System.Windows.Threading;
using System.Windows.Media.Animation;
using SyraTro.Reel;

namespace SyraTro.SyraTroScreen
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        #region Private Functions
        /// <summary>
        /// Runs when the background reel-protocol load completes, so it runs on the UI thread.
        /// e.Result must be an object[] of length 3: [0] a bool that says whether the roll list may
        /// be loaded, [1] a ReelData.ReturnMode, [2] the worker's thread id, not read here. Any other shape is logged as an
        /// error and shown as a DB error. Every exit passes through the finally block, which
        /// re-enables the main content.
        /// </summary>
        private void WorkerThread_ReelProtocolLoaded(object sender, RunWorkerCompletedEventArgs e)
        {
            // Reading e.Result throws when the worker ended with an error or was cancelled, and a
            // null Result throws at GetType. Either way, control jumps to the catch block below
            // and the user sees the DB error with the exception message.
            try
            {
                // Assigned only inside the fully checked branch, which is the only place it is
                // read. That is why it needs no initial value.
                ReelData.ReturnMode returnMode;
                // Defaults to false, so a result that fails validation never reads as permission
                // to load the roll list.
                bool bMayLoadRollList = false;
                // Compares the exact runtime type. An array of a more specific element type, such
                // as string[], is rejected here even though a cast to object[] would succeed. It
                // is reported as a DB error.
                if (e.Result.GetType() == typeof(object[]))
                {
                    object[] retObjects = (object[])e.Result;
                    // Any other length falls through to the error logging after this block, not
                    // into the reel setup.
                    if (retObjects.Length == 3)
                    {
                        // Both checks use the exact boxed type. A plain int holding the same value
                        // as a ReturnMode member does not match. A null element throws at GetType
                        // and ends in the catch block.
                        if (retObjects[0].GetType() == typeof(bool) && retObjects[1].GetType() == typeof(ReelData.ReturnMode))
                        {
                            bMayLoadRollList = (bool)retObjects[0];
                            returnMode = (ReelData.ReturnMode)retObjects[1];
                            // The Error mode returns without logging and without a message box, so
                            // only the finally block runs and the previous content stays on
                            // screen.
                            if (returnMode == ReelData.ReturnMode.Error)
                                return;
                            else
                            {
                                // Every mode other than Error reaches the interrupted-reel and
                                // threshold setup.
                                if (returnMode != ReelData.ReturnMode.Error)
                                {
                                    // A null or empty selection skips the whole setup and lands in
                                    // the Error-level logging below, followed by the DB error
                                    // message.
                                    if (((App)Application.Current).Configuration.SelectedReels != null)
                                    {
                                        // From here on SelectedReels[0] is indexed freely, because
                                        // this check guarantees at least one element.
                                        if (((App)Application.Current).Configuration.SelectedReels.Count > 0)
                                        {
                                            // Reel in Bearbeitung markieren
                                            if(((App)Application.Current).Configuration.ActualSubapp == Subapp.Edit)
                                            {
                                                // The interruption state is reset only when the roll
                                                // list may not be loaded and the selected reel
                                                // differs from the stored one. Reloading the same
                                                // reel keeps IsReelInterrupted and
                                                // InterruptedReelPos. When the roll list may be
                                                // loaded, the flag is left alone here too.
                                                if(bMayLoadRollList == false)
                                                {
                                                    // A mismatch in either the order id or the unique
                                                    // reel id counts as a different reel. Example:
                                                    // stored order A with subreel 2, selected order A
                                                    // with subreel 3, so the flag is cleared and the
                                                    // position set to 1. Afterwards the bookmark is
                                                    // overwritten with the current reel in either case.
                                                    if (((App)Application.Current).Configuration.SelectedReels[0].OrderId != ((App)Application.Current).Configuration.InterruptedOrderId
                                                        || ((App)Application.Current).Configuration.SelectedReels[0].UniqueReelId != ((App)Application.Current).Configuration.InterruptedSubreelId)
                                                    {
                                                        ((App)Application.Current).Configuration.IsReelInterrupted = false;
                                                        ((App)Application.Current).Configuration.InterruptedReelPos = 1;
                                                    }
                                                }
                                                ((App)Application.Current).Configuration.InterruptedOrderId = ((App)Application.Current).Configuration.SelectedReels[0].OrderId;
                                                ((App)Application.Current).Configuration.InterruptedOrderNumber = ((App)Application.Current).Configuration.SelectedReels[0].Ordernumber;
                                                ((App)Application.Current).Configuration.InterruptedOrderFilePath = "";
                                                ((App)Application.Current).Configuration.InterruptedSubreelId = ((App)Application.Current).Configuration.SelectedReels[0].UniqueReelId;
                                            }
                                            else
                                            {
                                                ((App)Application.Current).Configuration.IsReelInterrupted = false;
                                                ((App)Application.Current).Configuration.InterruptedReelPos = 1;
                                                ((App)Application.Current).Configuration.InterruptedOrderId = string.Empty;
                                                ((App)Application.Current).Configuration.InterruptedOrderNumber = string.Empty;
                                                ((App)Application.Current).Configuration.InterruptedOrderFilePath = string.Empty;
                                                ((App)Application.Current).Configuration.InterruptedSubreelId = string.Empty;
                                            }

                                            // Fehlklassenbasierte Thresholding-Parameter in ALLGEMEINES PRÜFCHARAKTERISTIKOBJEKT (Fehlerklassen-Alarmdefinition) kopieren
                                            #region Fehlerklassen-Alarmdefinition
                                            InspectionDefectClassDefinition inspDefClassDef = ((App)Application.Current).DataServer.GetInspectionClassesDef();
                                            // When the data server returns no class definitions,
                                            // the threshold step is skipped and
                                            // CalcDefectLevelClassAssigns is not called for this
                                            // reel.
                                            if (inspDefClassDef != null)
                                            {
                                                // Collects one threshold array per defect class.
                                                // Each branch below adds every class key exactly
                                                // once, so the result covers all defined classes.
                                                Dictionary<string, double[]> values = new Dictionary<string, double[]>();
                                                // The defined class names drive both loops.
                                                // Configured thresholds for names that are not
                                                // defined classes are ignored.
                                                Dictionary<string, InspectionDefClass> classDefs = inspDefClassDef.AllDefClasses;
                                                DefectLevelClassData defClassData;
                                                // FIXED mode takes its pairs from the magnitude
                                                // thresholds. Every other mode takes them from the
                                                // value thresholds, with the measured-range
                                                // fallback.
                                                if(((App)Application.Current).Configuration.DefectLevelThresholdMode == DefectLevelClassData.ThresholdMode.FIXED)
                                                {
                                                    // Example: classes A, B and C with magnitude
                                                    // thresholds A=[1.5, 3.0] and B=[2.0] give A=[1.5,
                                                    // 3.0], B=[0, 0] and C=[0, 0]. B is too short, and C
                                                    // has no entry.
                                                    foreach(string defClassName in classDefs.Keys)
                                                    {
                                                        if(((App)Application.Current).Configuration.DefectClassMagnitudeThresholds != null)
                                                        {
                                                            if(((App)Application.Current).Configuration.DefectClassMagnitudeThresholds.ContainsKey(defClassName))
                                                            {
                                                                // An array with fewer than two entries is treated
                                                                // like a missing entry. A longer array is passed on
                                                                // whole.
                                                                if(((App)Application.Current).Configuration.DefectClassMagnitudeThresholds[defClassName].Length >= 2)
                                                                {
                                                                    // The configured array object itself goes into the
                                                                    // dictionary, so the configuration and the threshold
                                                                    // data refer to the same instance.
                                                                    values.Add(defClassName, ((App)Application.Current).Configuration.DefectClassMagnitudeThresholds[defClassName]);
                                                                    // Skips the zero-pair default below for a class that
                                                                    // already has a usable configured pair.
                                                                    continue;
                                                                }
                                                            }
                                                        }
                                                        // A class without a usable configured pair gets a
                                                        // zero pair.
                                                        values.Add(defClassName, new double[] {0.0, 0.0});
                                                    }
                                                    // The mode is fixed here rather than read from the
                                                    // configuration, because this branch only runs in
                                                    // FIXED mode.
                                                    defClassData = new DefectLevelClassData(values, DefectLevelClassData.ThresholdMode.FIXED);
                                                }
                                                else
                                                {
                                                    // Turns true as soon as one class lacks a usable
                                                    // configured value pair. This decides whether the
                                                    // measured min/max values are fetched at all.
                                                    bool bUseActMinMaxForThres = false;
                                                    // The first pass adds only configured pairs. Classes
                                                    // without one are left out of values so the second
                                                    // pass can tell them apart.
                                                    foreach(string defClassName in classDefs.Keys)
                                                    {
                                                        if(((App)Application.Current).Configuration.DefectClassValueThresholds != null)
                                                        {
                                                            if(((App)Application.Current).Configuration.DefectClassValueThresholds.ContainsKey(defClassName))
                                                            {
                                                                if(((App)Application.Current).Configuration.DefectClassValueThresholds[defClassName].Length >= 2)
                                                                {
                                                                    values.Add(defClassName, ((App)Application.Current).Configuration.DefectClassValueThresholds[defClassName]);
                                                                    continue;
                                                                }
                                                            }
                                                        }
                                                        // The class is not added here. The second pass below
                                                        // fills it from the measured range or with a zero
                                                        // pair.
                                                        bUseActMinMaxForThres = true;
                                                    }
                                                    // When every class had a configured pair, the data
                                                    // server is not asked for min/max values.
                                                    if(bUseActMinMaxForThres)
                                                    {
                                                        // A null dictionary from this call would throw at
                                                        // ContainsKey below and end in the catch block, with
                                                        // no thresholds applied.
                                                        Dictionary<string, double[]> actMinMaxValues = ((App)Application.Current).DataServer.GetDefectMinMaxValues();
                                                        // Classes already filled in the first pass are not
                                                        // touched, so a configured pair always wins over a
                                                        // measured range.
                                                        foreach(string defClassName in classDefs.Keys)
                                                        {
                                                            if(!values.ContainsKey(defClassName))
                                                            {
                                                                // A class with no measured values falls through to
                                                                // the zero-pair default.
                                                                if(actMinMaxValues.ContainsKey(defClassName))
                                                                {
                                                                    // The bool tells the helper whether the value
                                                                    // orientation is positive.
                                                                    double[] thresholds = FilterUtilities.GetTwoThresholdsFromDefectMinMaxValue(actMinMaxValues[defClassName],
                                                                        classDefs[defClassName].ValOrientation == InspectionValueDefClass.ValueOrientation.positive);
                                                                    // When the helper returns null for a class, it also
                                                                    // gets the zero pair below rather than being left
                                                                    // out.
                                                                    if(thresholds != null)
                                                                        values.Add(defClassName, thresholds);
                                                                }
                                                            }
                                                            // Guarantees an entry for every class. Example:
                                                            // class C has no configured pair and no measured
                                                            // range, so it ends as [0, 0].
                                                            if(!values.ContainsKey(defClassName))
                                                                values.Add(defClassName, new double[] {0.0, 0.0});
                                                        }
                                                    }
                                                    // Keeps the configured non-FIXED mode. The resulting
                                                    // class data is passed to
                                                    // CalcDefectLevelClassAssigns before any view is
                                                    // opened.
                                                    defClassData = new DefectLevelClassData(values, ((App)Application.Current).Configuration.DefectLevelThresholdMode);
                                                }
                                                ((App)Application.Current).DataServer.CalcDefectLevelClassAssigns(defClassData);
                                            }
                                            #endregion // Fehlerklassen-Alarmdefinition

                                            // AllDone and JustLoadProduct open a view here.
                                            if(returnMode == ReelData.ReturnMode.AllDone || returnMode == ReelData.ReturnMode.JustLoadProduct)
                                            {
                                                // Uses the order number in this Info entry, while
                                                // the error paths below put OrderId into the same
                                                // format string.
                                                Log.Save(Log.LogType.Runtime, Log.LogLevel.Info, 
                                                    this, Properties.Resources.DEBUG_LOAD_ROLLMAP,
                                                    string.Format(Properties.Resources.DEBUG_LOAD_ROLLMAP001,
                                                        ((App)Application.Current).Configuration.SelectedReels[0].Ordernumber,
                                                        ((App)Application.Current).Configuration.SelectedReels[0].UniqueReelId));

                                                // Without roll-list permission, a user who may
                                                // rewind non-edited reels gets a Yes/No warning and
                                                // loading continues. Any other user, including when
                                                // nobody is logged in, gets an OK warning and the
                                                // method returns.
                                                if (returnMode == ReelData.ReturnMode.JustLoadProduct && bMayLoadRollList == false)
                                                {
                                                    // A null LoggedUser short-circuits to the no-right
                                                    // branch, so has_RIGHT_REWINDNONEDITEDREELS is never
                                                    // called on null.
                                                    if (((App)Application.Current).Configuration.LoggedUser != null
                                                        && ((App)Application.Current).Configuration.LoggedUser.has_RIGHT_REWINDNONEDITEDREELS())
                                                    {
                                                        // After this warning, execution goes on to set the
                                                        // state flags and open the view.
                                                        TouchMessageBox.Show(
                                                            (string)this.FindResource("REWIND_IS_NOT_BLOCKED"),
                                                            (string)this.FindResource("TW_WARN"),
                                                            MessageBoxButton.YesNo,
                                                            MessageBoxImage.Warning,
                                                            false);
                                                    }
                                                    else
                                                    {
                                                        // Shown to users without the rewind right, or when
                                                        // nobody is logged in.
                                                        TouchMessageBox.Show(
                                                            (string)this.FindResource("YOU_HAVE_NO_RIGHT_TO_EDIT"),
                                                            (string)this.FindResource("TW_WARN"),
                                                            MessageBoxButton.OK,
                                                            MessageBoxImage.Warning,
                                                            false);
                                                        // Returns before the state flags are set and before
                                                        // any view opens. The interruption bookmark and
                                                        // threshold assignment above have already been
                                                        // applied.
                                                        return;
                                                    }
                                                }

                                                ((App)Application.Current).Configuration.StateReelInEdit = ((App)Application.Current).Configuration.ActualSubapp == Subapp.Edit;
                                                ((App)Application.Current).Configuration.StateReelInProtocolView = ((App)Application.Current).Configuration.ActualSubapp == Subapp.ProtocolViewer;
                                                ((App)Application.Current).Configuration.StateReelInRewind = ((App)Application.Current).Configuration.ActualSubapp == Subapp.Rewind;

                                                // Edit (0) and ProtocolViewer open the edit roll map;
                                                // Rewind opens the rewind view.
                                                if(((App)Application.Current).Configuration.ActualSubapp == 0 || ((App)Application.Current).Configuration.ActualSubapp == Subapp.ProtocolViewer)
                                                {                                   
                                                    // Builds the breadcrumb as subapp name, edit tab
                                                    // caption, then order number, order name and
                                                    // customer reel id joined with no separator.
                                                    // Example: "S", "T", "4711", "N" and "R12" give
                                                    // "S\T\4711NR12".
                                                    NavigationCommands.NavigationPath.Execute(
                                                        string.Format("{0}\\{1}\\{2}{3}{4}",
                                                            ((App)Application.Current).Configuration.ActualSubappName,
                                                            this.FindResource("TABBUTTON_EDIT_CONTENT").ToString(),
                                                            ((App)Application.Current).Configuration.SelectedReels[0].Ordernumber,
                                                            ((App)Application.Current).Configuration.SelectedReels[0].Ordername,
                                                            ((App)Application.Current).Configuration.SelectedReels[0].CustomerReelId
                                                        ), null);

                                                    // Initialises the edit roll map with the roll-list
                                                    // permission before its root grid is placed in the
                                                    // main content presenter.
                                                    _wndRollMapEdit.Init(bMayLoadRollList);

                                                    // The reel label is shown in the edit subapp only.
                                                    if(((App)Application.Current).Configuration.ActualSubapp == Subapp.Edit)
                                                    {
                                                        // Example: caption "T" and customer reel id "R12"
                                                        // give the label "T R12". An empty id, or any mode
                                                        // other than TC_Integrated, clears the label.
                                                        if(((App)Application.Current).Configuration.WindowMode == WindowMode.TC_Integrated)
                                                        {
                                                            if (((App)Application.Current).Configuration.SelectedReels[0].CustomerReelId != "")
                                                                _wndRollMapEdit.LabelReelNumber.Content = string.Format("{0} {1}", (string)this.FindResource("TABBUTTON_EDIT_CONTENT"),
                                                                ((App)Application.Current).Configuration.SelectedReels[0].CustomerReelId);
                                                            else
                                                                _wndRollMapEdit.LabelReelNumber.Content = "";
                                                        }
                                                        else
                                                            _wndRollMapEdit.LabelReelNumber.Content = "";
                                                    }
                                                    else
                                                        _wndRollMapEdit.LabelReelNumber.Content = "";

                                                    // Replaces whatever the main content presenter
                                                    // showed with the edit roll map.
                                                    ContentPresenterMain.Content = _wndRollMapEdit.RootGrid;
                                                    // Keeps the tab button bar in step with the view
                                                    // that was just shown.
                                                    _wndTabButtonBarEdit.RadioButtonReelProtocol.IsChecked = true;
                                                }
                                                else if (((App)Application.Current).Configuration.ActualSubapp == Subapp.Rewind)
                                                {
                                                    #region Wechsel auf Rewind
                                                    // Same breadcrumb format as in the edit branch, so
                                                    // both subapps show the reel the same way.
                                                    NavigationCommands.NavigationPath.Execute(
                                                            string.Format("{0}\\{1}\\{2}{3}{4}",
                                                                ((App)Application.Current).Configuration.ActualSubappName,
                                                                this.FindResource("TABBUTTON_EDIT_CONTENT").ToString(),
                                                                ((App)Application.Current).Configuration.SelectedReels[0].Ordernumber,
                                                                ((App)Application.Current).Configuration.SelectedReels[0].Ordername,
                                                                ((App)Application.Current).Configuration.SelectedReels[0].CustomerReelId
                                                            ), null);
                                                    // When the rewind roll map cannot be initialised,
                                                    // the method returns before switching content.
                                                    // StateReelInRewind is already set by then, and the
                                                    // previous view stays visible.
                                                    if(!_wndRollMapRewind.Init(bMayLoadRollList))
                                                    {
                                                        // Logged at Error level with the DB error text as
                                                        // detail. No message box is shown on this path.
                                                        Log.Save(Log.LogType.Runtime, Log.LogLevel.Error, this, Properties.Resources.NO_REEL_IN_REWIND_AVAIL, Properties.Resources.DB_ERROR);
                                                        return;
                                                    }
                                                    if(((App)Application.Current).Configuration.WindowMode == WindowMode.TC_Integrated)
                                                    {
                                                        if (((App)Application.Current).Configuration.SelectedReels[0].CustomerReelId != "")
                                                            _wndRollMapEdit.LabelReelNumber.Content = string.Format("{0} {1}", (string)this.FindResource("TABBUTTON_EDIT_CONTENT"),
                                                                ((App)Application.Current).Configuration.SelectedReels[0].CustomerReelId);
                                                        else
                                                            _wndRollMapEdit.LabelReelNumber.Content = "";
                                                    }
                                                    else
                                                        _wndRollMapEdit.LabelReelNumber.Content = "";
                                                    // The rewind roll map becomes the main content only
                                                    // after a successful Init.
                                                    ContentPresenterMain.Content = _wndRollMapRewind.RootGrid;
                                                    // Selects the roll map tab of the rewind tab bar to
                                                    // match the content shown.
                                                    _wndTabButtonBarRewind.RadioButtonRollmap.IsChecked = true;

                                                    // Shows the rewinder status in the title bar and
                                                    // resets its status elements for the new reel.
                                                    _wndTitleBar.ShowRewinderStatus(true);
                                                    _wndTitleBar.ResetStatusElements();

                                                    #region Ausgewählte Lane-Ids vorbelegen lassen
                                                    // The lane list is always emptied, or created when
                                                    // it is null, before the dialog. Lanes chosen for an
                                                    // earlier reel never carry over.
                                                    if (((App)Application.Current).Configuration.LaneIdsToCut == null)
                                                    {
                                                        ((App)Application.Current).Configuration.LaneIdsToCut = new List<string[]>();
                                                    }
                                                    else
                                                    {
                                                        ((App)Application.Current).Configuration.LaneIdsToCut.Clear();
                                                    }


                                                    // The cut dialog opens only in AfterLoad mode and
                                                    // only for a logged-in user with the cut right.
                                                    // Otherwise LaneIdsToCut stays empty.
                                                    if (((App)Application.Current).Configuration.HowToShowReelCutDlg == ReelCutDlg.ReelCutDlgShowMode.AfterLoad
                                                        && ((App)Application.Current).Configuration.LoggedUser != null
                                                        && ((App)Application.Current).Configuration.LoggedUser.has_RIGHT_CUTREEL())
                                                    {
                                                        // The dialog gets the data server so it can offer
                                                        // the lanes to cut.
                                                        ReelCutDlg reelCutDlg = new ReelCutDlg(((App)Application.Current).DataServer);
                                                        reelCutDlg.ShowDlg();
                                                        // DialogResult is compared with true, so a false or
                                                        // unset result takes the else branch and leaves the
                                                        // list empty.
                                                        if (reelCutDlg.DialogResult == true)
                                                        {
                                                            // An accepted dialog with a null or empty lane
                                                            // selection keeps the empty list. Only a non-empty
                                                            // selection replaces it, by reference.
                                                            if (reelCutDlg.LanesToCut != null)
                                                            {
                                                                if (reelCutDlg.LanesToCut.Count > 0)
                                                                {
                                                                    ((App)Application.Current).Configuration.LaneIdsToCut = reelCutDlg.LanesToCut;
                                                                }
                                                            }
                                                        }
                                                        else
                                                            ((App)Application.Current).Configuration.LaneIdsToCut.Clear();                                            
                                                    }
                                                    #endregion // Ausgewählte Lane-Ids vorbelegen lassen

                                                    #endregion // Wechsel auf Rewind
                                                }
                                            }
                                            else if (returnMode == ReelData.ReturnMode.JustUserRight || returnMode == ReelData.ReturnMode.ForcedAll)
                                            {
                                                // JustUserRight and ForcedAll open no view. They log
                                                // at Info level and end with the DB error message.
                                                if (((App)Application.Current).Configuration.SelectedReels != null)
                                                {
                                                    if (((App)Application.Current).Configuration.SelectedReels.Count > 0)
                                                        Log.Save(Log.LogType.Runtime, Log.LogLevel.Info, this, Properties.Resources.NEW_REEL_LOADING,
                                                            string.Format(Properties.Resources.DEBUG_LOAD_ROLLMAP001,
                                                            ((App)Application.Current).Configuration.SelectedReels[0].OrderId,
                                                            ((App)Application.Current).Configuration.SelectedReels[0].UniqueReelId));
                                                    else
                                                        Log.Save(Log.LogType.Runtime, Log.LogLevel.Info, this, Properties.Resources.NEW_REEL_LOADING, "");
                                                }
                                                else
                                                    Log.Save(Log.LogType.Runtime, Log.LogLevel.Info, this, Properties.Resources.NEW_REEL_LOADING, "");

                                                // Same error box as the validation failures, but
                                                // reached after the interruption and threshold setup
                                                // already ran.
                                                TouchMessageBox.Show(
                                                    (string)this.FindResource("DB_ERROR"),
                                                    (string)this.FindResource("ERROR"),
                                                    MessageBoxButton.OK,
                                                    MessageBoxImage.Warning,
                                                    false);
                                            }
                                            // Every outcome of the reel setup ends here, so the
                                            // error logging below runs only when there is no
                                            // selected reel.
                                            return;
                                        }
                                    }
                                }

                                // This is reached when the selection is null or empty. It is
                                // logged at Error level.
                                if(((App)Application.Current).Configuration.SelectedReels != null)
                                {
                                    if(((App)Application.Current).Configuration.SelectedReels.Count > 0)
                                        Log.Save(Log.LogType.Runtime, Log.LogLevel.Error, this, Properties.Resources.NEW_REEL_LOADING,
                                            string.Format(Properties.Resources.DEBUG_LOAD_ROLLMAP001,
                                            ((App)Application.Current).Configuration.SelectedReels[0].OrderId,
                                            ((App)Application.Current).Configuration.SelectedReels[0].UniqueReelId));
                                    else
                                        Log.Save(Log.LogType.Runtime, Log.LogLevel.Error, this, Properties.Resources.NEW_REEL_LOADING, "");
                                }
                                else
                                    Log.Save(Log.LogType.Runtime, Log.LogLevel.Error, this, Properties.Resources.NEW_REEL_LOADING, "");
                                // Tells the user the reel could not be loaded because no reel is
                                // selected, then ends the method.
                                TouchMessageBox.Show(
                                    (string)this.FindResource("DB_ERROR"),
                                    (string)this.FindResource("ERROR"),
                                    MessageBoxButton.OK,
                                    MessageBoxImage.Warning,
                                    false);
                                // Ends the method so this path does not also run the generic
                                // validation error handling below.
                                return;

                            }
                        }
                    }
                    // Reached when the result array does not hold exactly three entries or its
                    // first two entries have the wrong types. It is logged at Error level, with
                    // the first selected reel's order id and unique reel id when there is one.
                    if(((App)Application.Current).Configuration.SelectedReels != null)
                    {
                        if(((App)Application.Current).Configuration.SelectedReels.Count > 0)
                            Log.Save(Log.LogType.Runtime, Log.LogLevel.Error, this, Properties.Resources.NEW_REEL_LOADING,
                                string.Format(Properties.Resources.DEBUG_LOAD_ROLLMAP001,
                                ((App)Application.Current).Configuration.SelectedReels[0].OrderId,
                                ((App)Application.Current).Configuration.SelectedReels[0].UniqueReelId));
                        else
                            Log.Save(Log.LogType.Runtime, Log.LogLevel.Error, this, Properties.Resources.NEW_REEL_LOADING, "");
                    }
                    else
                        Log.Save(Log.LogType.Runtime, Log.LogLevel.Error, this, Properties.Resources.NEW_REEL_LOADING, "");

                    // The user sees only the generic DB error text, without the reason the result
                    // was rejected.
                    TouchMessageBox.Show(
                        (string)this.FindResource("DB_ERROR"),
                        (string)this.FindResource("ERROR"),
                        MessageBoxButton.OK,
                        MessageBoxImage.Warning,
                        false);
                    // Ends the method so this path does not also reach the branch for a non-array
                    // result.
                    return;
                }
                else
                {
                    // Reached when e.Result is not exactly an object[]. It is logged and reported
                    // the same way as a malformed array.
                    if(((App)Application.Current).Configuration.SelectedReels != null)
                    {
                        if(((App)Application.Current).Configuration.SelectedReels.Count > 0)
                            Log.Save(Log.LogType.Runtime, Log.LogLevel.Error, this, Properties.Resources.NEW_REEL_LOADING,
                                string.Format(Properties.Resources.DEBUG_LOAD_ROLLMAP001,
                                ((App)Application.Current).Configuration.SelectedReels[0].OrderId,
                                ((App)Application.Current).Configuration.SelectedReels[0].UniqueReelId));
                        else
                            Log.Save(Log.LogType.Runtime, Log.LogLevel.Error, this, Properties.Resources.NEW_REEL_LOADING, "");
                    }
                    else
                        Log.Save(Log.LogType.Runtime, Log.LogLevel.Error, this, Properties.Resources.NEW_REEL_LOADING, "");
                    // Same generic DB error box as the other validation failures.
                    TouchMessageBox.Show(
                        (string)this.FindResource("DB_ERROR"),
                        (string)this.FindResource("ERROR"),
                        MessageBoxButton.OK,
                        MessageBoxImage.Warning,
                        false);
                    // Ends the method, and the finally block below then restores the UI.
                    return;
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged under the Exception type. With a selected reel, the
                // message is formatted with its order id and unique reel id, and the detail is
                // ex.ToString(), which includes the stack trace.
                if(((App)Application.Current).Configuration.SelectedReels != null)
                {
                    if(((App)Application.Current).Configuration.SelectedReels.Count > 0)
                        Log.Save(Log.LogType.Exception, Log.LogLevel.Error, this, string.Format(Properties.Resources.DEBUG_LOAD_ROLLMAP004,
                            ((App)Application.Current).Configuration.SelectedReels[0].OrderId,
                            ((App)Application.Current).Configuration.SelectedReels[0].UniqueReelId), ex.ToString());
                    else
                        Log.Save(Log.LogType.Exception, Log.LogLevel.Error, this, Properties.Resources.NEW_REEL_LOADING, "");
                }
                else
                    Log.Save(Log.LogType.Exception, Log.LogLevel.Error, this, Properties.Resources.NEW_REEL_LOADING, "");
                
                // Unlike the other error boxes, this one appends the exception message on a new
                // line after the DB error text.
                TouchMessageBox.Show(
                    ((string)this.FindResource("DB_ERROR")) + Environment.NewLine + ex.Message,
                    (string)this.FindResource("ERROR"),
                    MessageBoxButton.OK,
                    MessageBoxImage.Warning,
                    false);
                // The finally block still runs after this return.
                return;
            }
            finally
            {
                // Undoes the busy state: it restores the arrow cursor and hides the job manager's
                // wait label, whichever path ended the method.
                this.Cursor = Cursors.Arrow;
                _wndJobmanager.LabelWaitLoad.Visibility = Visibility.Hidden;
                ContentPresenterMain.IsEnabled = true;
            }

        }
        #endregion // Private Functions
    }
}
