/*
 * Runs the rewinder screen: it loads a reel into the placement engine held by the App, drives that
 * engine from a dispatcher timer, and mirrors its state on the roll map, the defect skip view and
 * the main window title bar. Init or InitForReload must run before the timer starts; the timer
 * stops again when the grid unloads. Skip, cut, sync and load actions all share one lock flag, so
 * only one of them talks to the engine at a time. The roll map and skip view are refreshed through
 * ActualizeRollmap and ActualizeSkipView after every engine change and on every tick.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;


using SyraTro.Misc;
using SyraTro.Logging;
using SyraTro.HMI.DefectSkipView.EventArguments;
using SyraTro.HMI.RollMap.EventArguments;
using SyraTro.HMI.Utilities;
using SyraTro.Placement;
using SyraTro.Commands;
using SyraTro.Reel;

using System.Windows.Threading;
using System.Windows.Controls;
using System.Collections.Generic;
using System.Linq;
using SyraTro.Data.Query;
using SyraTro.HMI.RollMap;

namespace SyraTro.SyraTroScreen
{
    /// <summary>
    /// Interaction logic for RollMapRewind.xaml
    /// </summary>
    public partial class RollMapRewind : Window
    {
        #region PRIVATE MEMBERS

        /// <summary>
        /// Cached length unit; the empty string means it has not been read yet, and Init or
        /// InitForReload fill it once when order info is available.
        /// </summary>
        private string                       _lengthUnit;
        /// <summary>
        /// Periodic driver of the placement engine. Init and InitForReload start it, and
        /// RootGrid_Unloaded stops it.
        /// </summary>
        private DispatcherTimer              _rewinderTimer;
        /// <summary>
        /// Guard shared by every handler that calls the placement engine. Each one sets it on entry
        /// and clears it in a finally block, and any handler entered while it is set returns
        /// without doing its work.
        /// </summary>
        private bool                         _lockPlacement;        
        /// <summary>
        /// Reel position last pushed to the roll map. Starts at 0, so the first push comes once the
        /// reel is at least the minimum distance away from 0.
        /// </summary>
        private double                       _lastPos;
        /// <summary>
        /// Reel position read on the most recent tick. The lane cut dialog closes the reel at this
        /// position.
        /// </summary>
        private double                       _currentPos;
        /// <summary>
        /// Position picked on the roll map for a later sync. Const.UNDEF means none is pending, and
        /// ButtonSync_Click then does nothing.
        /// </summary>
        private double                       _posToSync;
        /// <summary>
        /// Count of handled defect groups seen by the last ActualizeRollmap call. A change in this
        /// count triggers a full roll map redraw.
        /// </summary>
        private int                          _lastHandledCount;
        /// <summary>
        /// Set while the screen unloads, so the Unchecked handler resets only the cut button's look
        /// and leaves an active cut running in the engine.
        /// </summary>
        private bool                         _exitCut;
       

        #endregion // PRIVATE MEMBERS

        #region CONSTRUCTION

        /// <summary>
        /// Sets up the roll map for rewinder use and creates the update timer without starting it.
        /// </summary>
        public RollMapRewind()
        {
            InitializeComponent();

            // Starts unlocked so the first Init call can proceed.
            _lockPlacement = false;

            // read out configuration
            RollMapCtrl.OperationMode = OperationMode.Rewinder;
            // Both the roll map and the total reel status follow the same statistics setting.
            // RootGrid_Loaded applies it again after a reload.
            RollMapCtrl.IsUseStatistics = ((App)Application.Current).Configuration.IsUsesStatistics;
            ReelStatusCtrlTotal.IsUseStatistics = ((App)Application.Current).Configuration.IsUsesStatistics;
            RollMapCtrl.LaneDirection = LaneDisplayDirection.LeftToRight;
            // Draws the roll map once with the new mode and direction before any reel is loaded.
            RollMapCtrl.UpdateView(true, true);

            // A DispatcherTimer ticks on the UI thread, so the tick handler can touch controls
            // directly.
            _rewinderTimer = new DispatcherTimer();
            // handler für den instanz timer tick einrichten
            _rewinderTimer.Tick += _rewinderTimer_Tick;
            // timer intervall einstellen und starten
            _rewinderTimer.Interval = new TimeSpan(0, 0, 0, 0, ((App)Application.Current).Configuration.DispUpdateInterval);

            // No sync position is pending at start, so the sync button has nothing to act on.
            _posToSync = Const.UNDEF;

            // Empty marks the unit as not yet read; see the checks in Init and InitForReload.
            _lengthUnit = "";
        }
        
        #endregion // CONSTRUCTION

        #region EVENTS

        /// <summary>
        /// Runs on each load of the grid, including after a reload, and resets the per-visit state.
        /// </summary>
        private void RootGrid_Loaded(object sender, RoutedEventArgs e)
        {
            // put also keyboard focus to the rollmap ctrl to enable keyboard interaction
            // this is because after reload the focus was not elsewhere and so keyboard events were not send to the rollmap
            RollMapCtrl.Focusable = true;
            Keyboard.Focus(RollMapCtrl);

            // Clearing _exitCut lets a later uncheck of the cut button deactivate the cut in the
            // engine again.
            _exitCut             = false;
            // Zero makes the next ActualizeRollmap redraw the roll map as soon as any handled
            // group exists.
            _lastHandledCount    = 0;

            this.RollMapCtrl.IsUseStatistics = ((App)Application.Current).Configuration.IsUsesStatistics;
            this.ReelStatusCtrlTotal.IsUseStatistics = ((App)Application.Current).Configuration.IsUsesStatistics;
        }

        /// <summary>
        /// Stops engine polling before the cut button is reset, so no tick runs against a screen
        /// that is going away.
        /// </summary>
        private void RootGrid_Unloaded(object sender, RoutedEventArgs e)
        {            
            // alles stoppen
            _rewinderTimer.Stop();
            // Must be set before IsChecked changes, because clearing IsChecked raises
            // ButtonCut_Unchecked synchronously, and that handler reads this flag to leave the
            // engine's cut untouched.
            _exitCut = true;
            // Resets only the look of the button. An active cut stays on in the engine, and Init
            // checks the button again when CutActive reports it.
            ButtonCut.IsChecked = false;
        }

        /// <summary>
        /// Key presses anywhere in the grid send focus back to the roll map, so its own key
        /// handling keeps working.
        /// </summary>
        private void RootGrid_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // newly focus the rollmapctrl, so that for example HomeKey still works
            RollMapCtrl.Focusable = true;
            Keyboard.Focus(RollMapCtrl);
        }

        private void RootGrid_PreviewKeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // newly focus the rollmapctrl, so that for example HomeKey still works
            RollMapCtrl.Focusable = true;
            Keyboard.Focus(RollMapCtrl);
        }

        /// <summary>
        /// Handles a skip request from the skip view. An empty defect id or a missing engine does
        /// nothing. A refused skip shows a warning, and a successful skip refreshes both views.
        /// </summary>
        protected void DefectSkipViewCtrl_DefectSkippedEvent(object sender, DefectSkippedEventArgs e)
        {            
            string defectId = e.DefectId;

            // wenn in Placement muss KeyboardCmd nicht noch eine Vorlaufzeit ablaufen lassen
            if (_lockPlacement == false)
            {
                // The lock is released in finally, so a thrown skip still frees it for the timer
                // and other handlers.
                try
                {
                    _lockPlacement = true;

                    // wenn wir einen Defekt skippen wollen, dann gib der Placement Engine bescheid
                    if (defectId != "")
                    {
                        // Without a placement engine the skip is silently dropped.
                        if (((App)Application.Current).PlaceControl != null)
                        {
                            // Skip returns false when the engine does not accept the skip for this
                            // defect id.
                            if (((App)Application.Current).PlaceControl.Skip(defectId) == false)
                            {
                                TouchMessageBox.Show(this.FindResource(TextId.TXT_ID__SkipDefect).ToString(), this.FindResource(TextId.TXT_ID__REWINDING).ToString(), MessageBoxButton.OK, MessageBoxImage.Warning);
                            }
                            else
                            {
                                // The skip view is refreshed before the roll map, so both show the
                                // defect groups the engine reports after the skip.
                                ActualizeSkipView();
                                ActualizeRollmap();
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Shows the exception text under the skip message, separated by
                    // Const.FORMAT_LINE.
                    TouchMessageBox.Show(this.FindResource(TextId.TXT_ID__SkipDefect).ToString() + Const.FORMAT_LINE + ex.Message, this.FindResource(TextId.TXT_ID__REWINDING).ToString(), MessageBoxButton.OK, MessageBoxImage.Error);
                }
                finally
                {
                    // wieder das setzen der neuen Platzierung erlauben
                    _lockPlacement = false;
                }
            }

            return;
        }

        /// <summary>
        /// Stores the chosen offset and shows the enabled, blinking sync button. Nothing is sent to
        /// the engine until ButtonSync_Click.
        /// </summary>
        protected void RollMapCtrl_SyncPosSelectedEvent(object sender, RollMapOffsetEventArgs e)
        {
            _posToSync = e.Offset;

            ButtonSync.IsEnabled = true;
            BlinkingRectangleSync.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Tries to start a cut in the engine. The cut runs only if an engine exists, no cut is
        /// active yet and ActivateCut(true) succeeds. In every other case the button's look and the
        /// roll map fall back to the no-cut state. When Init checks the button, the lock is already
        /// held, so this handler does nothing.
        /// </summary>
        private void ButtonCut_Checked(object sender, RoutedEventArgs e)
        {
            // wenn in Placement muss KeyboardCmd nicht noch eine Vorlaufzeit ablaufen lassen
            if (_lockPlacement == false)
            {
                try
                {                    
                    _lockPlacement = true;

                    // The conditions short-circuit from left to right, so ActivateCut is only
                    // called when no cut is active. With a cut already active, the else branch
                    // runs even though the button is checked.
                    if ((((App)Application.Current).PlaceControl != null) && (!((App)Application.Current).PlaceControl.CutActive()) && ((App)Application.Current).PlaceControl.ActivateCut(true))
                    {                        
                        BlinkingRectangleCut.Visibility = Visibility.Visible;
                        LabelCut.Content = this.FindResource(TextId.TXT_ID__MarkmeterCut).ToString();
                        RollMapCtrl.StartMacuCut();                        
                    }
                    else
                    {
                        // Any failed condition ends here and closes the cut on the roll map via
                        // CompeleteMacuCut.
                        BlinkingRectangleCut.Visibility = Visibility.Hidden;
                        LabelCut.Content = this.FindResource(TextId.TXT_ID__NoCut).ToString();                        
                        RollMapCtrl.CompeleteMacuCut();                      
                    }

                }
                catch { }
                finally
                {
                    // Any exception in the block is swallowed, and the controls keep whatever
                    // state they had reached. The lock is still released here.
                    _lockPlacement = false;
                }
            }
        }

        /// <summary>
        /// Turns off the cut display first, then deactivates the engine's cut. The second step is
        /// skipped while the screen unloads, because _exitCut is set then.
        /// </summary>
        private void ButtonCut_Unchecked(object sender, RoutedEventArgs e)
        {
            // wenn in Placement muss KeyboardCmd nicht noch eine Vorlaufzeit ablaufen lassen
            if (_lockPlacement == false)
            {
                try
                {
                    // The visual reset happens before the lock is taken, so the button's look
                    // changes even when the engine call later fails.
                    BlinkingRectangleCut.Visibility = Visibility.Hidden;
                    LabelCut.Content = this.FindResource(TextId.TXT_ID__NoCut).ToString();                    

                    // The lock is taken only after the guard check above. Entering while the lock
                    // is already held skips this whole block, including the visual reset.
                    _lockPlacement = true;                    

                    // wenn gerade ein Schnitt gemacht wurde und wird abgebrochen
                    if (!_exitCut)
                    {
                        // ActivateCut(false) is called only when the engine reports an active cut.
                        if (((App)Application.Current).PlaceControl != null)
                        {
                            if (((App)Application.Current).PlaceControl.CutActive())
                            {
                                ((App)Application.Current).PlaceControl.ActivateCut(false);
                            }
                        }

                        // The roll map's cut is closed even when no engine exists or no cut was
                        // active.
                        RollMapCtrl.CompeleteMacuCut();
                    }
                }
                catch { }
                finally
                {                    
                    _lockPlacement = false;
                }
            }            
        }

        /// <summary>
        /// Opens the lane cut dialog and, on confirmation, closes the current reel at the last
        /// ticked position, inserting new reels along the chosen lane pattern. It then reloads the
        /// screen with the new reel id.
        /// </summary>
        private void ButtonLaneCut_Click(object sender, RoutedEventArgs e)
        {
            ReelCutDlg dlg = new ReelCutDlg( ((App)Application.Current).DataServer);

            dlg.ShowDlg();

            // DialogResult is nullable, so a cancelled or closed dialog (false or null) does
            // nothing.
            if (dlg.DialogResult == true)
            {
                // A null or empty lane list ends the action without touching the data server.
                if ((dlg.LanesToCut != null) && (dlg.LanesToCut.Count > 0))
                {                                         
                    // The new reel id is written into the first selected reel, so at least one
                    // selected reel must exist.
                    if ((((App)Application.Current).Configuration.SelectedReels != null) && (((App)Application.Current).Configuration.SelectedReels.Count > 0))
                    {
                        // The out parameter of the next call overwrites this initial value.
                        string uniqueReelId = "";

                        ((App)Application.Current).DataServer.CloseReelWithInsertReelsAlongLaneCutPatternAtPos(_currentPos, dlg.LanesToCut, dlg.SeperateReelsIds, "", out uniqueReelId);
                        ((App)Application.Current).Configuration.LaneIdsToCut = null;

                        // Reload runs only when the data server returned a non-empty reel id. The
                        // selected reel then points at the new reel before the reload command
                        // executes.
                        if (uniqueReelId != string.Empty)
                        {
                            ((App)Application.Current).Configuration.SelectedReels[0].UniqueReelId = uniqueReelId;
                            SyraTro.Commands.NavigationCommands.ReelReloadAfterCut.Execute(null, null);
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// The sync button syncs the winder to the position chosen on the roll map.
        /// </summary>
        private void ButtonSync_Click(object sender, RoutedEventArgs e)
        {
            if (_posToSync != Const.UNDEF)
            {
                SyncTo(_posToSync);
            }
        }

        /// <summary>
        /// The sync button of a defect's pop-up on the roll map syncs to that defect's start.
        /// </summary>
        protected void RollMapCtrl_SyncPosClickedEvent(object sender, RollMapOffsetEventArgs e)
        {
            SyncTo(e.Offset);
        }

        /// <summary>
        /// The skip view's sync button syncs to the position of the defect it shows.
        /// </summary>
        protected void DefectSkipViewCtrl_SyncDefectEvent(object sender, SyncDefectEventArgs e)
        {
            SyncTo(e.Position);
        }

        /// <summary>
        /// Tells the placement engine that the reel stands at pos. On success the chosen sync
        /// position is cleared and both views are refreshed; otherwise the no-sync label shows.
        /// Ignored while another placement operation holds the lock.
        /// </summary>
        private void SyncTo(double pos)
        {
            if (_lockPlacement == false && ((App)Application.Current).PlaceControl != null)
            {
                try
                {
                    _lockPlacement = true;

                    bool synced = ((App)Application.Current).PlaceControl.Sync(pos);
                    // A failed sync shows the no-sync label. A later tick may hide it again,
                    // depending on the engine's reel status.
                    LabelNoSync.Visibility = synced ? Visibility.Hidden : Visibility.Visible;
                    if (synced)
                    {
                        _posToSync = Const.UNDEF;
                        ButtonSync.IsEnabled = false;
                        BlinkingRectangleSync.Visibility = Visibility.Hidden;
                        ActualizeSkipView();
                        ActualizeRollmap();
                    }
                }
                catch (Exception ex)
                {
                    // An exception counts as a failed sync. It is logged at INFO with the full
                    // exception text, and the pending sync position stays set for another try.
                    LabelNoSync.Visibility = Visibility.Visible;
                    SyraTro.Logging.Log.Save(SyraTro.Logging.Log.LogType.HMI, SyraTro.Logging.Log.LogLevel.INFO, this, Const.LOGGING_METHOD__REWINDING, ex.ToString());
                }
                finally
                {
                    _lockPlacement = false;
                }
            }
        }

        /// <summary>
        /// The periodic rewinder update (every DispUpdateInterval ms while a reel is loaded): lets
        /// the placement engine follow the winder, moves the roll map to the reel position once it
        /// has moved MinRewindDistForUpdate (mm), refreshes the skip view and the roll map, keeps
        /// the winder state and the position of the reel in rewind for a later resume, and shows
        /// velocity and stop states in the title bar.
        /// </summary>
        private void _rewinderTimer_Tick(object sender, EventArgs e)
        {
            // The engine is read once per tick, so the whole tick works on the same instance.
            PlaceControl placeControl = ((App)Application.Current).PlaceControl;
            // A tick skips itself while another handler holds the lock or before any engine
            // exists. No state changes in that case.
            if (_lockPlacement || placeControl == null)
            {
                return;
            }
            try
            {
                _lockPlacement = true;

                // The engine is updated first, so the position, status and velocity read below
                // come from this tick.
                placeControl.Update();

                double pos;
                // Also stored in _currentPos, which the lane cut dialog uses as the cut position.
                bool running = placeControl.IsRunning(out pos);
                _currentPos = pos;
                // The threshold is converted into reel units. For example, a configured 500 with a
                // factor of 10 gives 50, so the roll map moves only after the reel has travelled
                // 50 or more since the last push.
                double minDist = ((App)Application.Current).Configuration.MinRewindDistForUpdate / ProtocolInterface.UnitToMMFac(((App)Application.Current).DataServer);
                // Math.Abs catches movement in both directions, so rewinding backwards also moves
                // the map.
                if (Math.Abs(pos - _lastPos) >= minDist)
                {
                    _lastPos = pos;
                    // The roll map receives both the live position and the engine's shifted stop
                    // position.
                    RollMapCtrl.SetCurrentPositions(pos, placeControl.CurrentShiftedStopPos());
                }

                ActualizeSkipView();
                ActualizeRollmap();

                // Read once and reused for both the reel status and the title bar flags.
                WinderPositioningStatus positioning = placeControl.PositioningStatus();
                // If positioning is not initialized, the status is NA; otherwise it is RUNNING or
                // STOP, taken from IsRunning above.
                placeControl.Configuration.RewinderReelStatus = positioning == WinderPositioningStatus.NotInitialized ? ReelWinderStatus.NA
                                                                : (running ? ReelWinderStatus.RUNNING : ReelWinderStatus.STOP);
                // This overrides any no-sync label SyncTo left behind. The label stays visible
                // only while the engine's reel status is Undefined.
                LabelNoSync.Visibility = placeControl.ReelStatus == ReelWinderStatus.Undefined ? Visibility.Visible : Visibility.Hidden;

                Configuration cfg = ((App)Application.Current).Configuration;
                if (cfg.SelectedReels != null && cfg.SelectedReels.Count > 0)
                {
                    // Stores the first selected reel and its position on every tick. Init later
                    // resumes from these values when IsReelInterrupted is set and the load is not
                    // a reload.
                    cfg.InterruptedOrderId = cfg.SelectedReels[0].OrderId;
                    cfg.InterruptedOrderNumber = cfg.SelectedReels[0].Ordernumber;
                    cfg.InterruptedSubreelId = cfg.SelectedReels[0].UniqueReelId;
                    // The cast truncates toward zero: 1234.9 is stored as 1234.
                    cfg.InterruptedReelPos = (int)pos;
                }

                string velocityUnit;
                // The unit comes back through the out parameter and goes to the title bar next to
                // the value.
                uint velocity = placeControl.Velocity(out velocityUnit);
                MainWindow mainWindow = Application.Current.MainWindow as MainWindow;
                if (mainWindow != null)
                {
                    // The title bar gets a fixed sequence: velocity text, unit, running flag, four
                    // positioning flags (slowdown, regular final stop, final stop after machine
                    // stop, waste stop) and the label counter failure flag.
                    mainWindow.SetTitleBarInfos(new object[] { velocity.ToString(), velocityUnit, running,
                        positioning == WinderPositioningStatus.Slowdown,
                        positioning == WinderPositioningStatus.RegularFinalStop,
                        positioning == WinderPositioningStatus.FinalStopAfterMachineStop,
                        positioning == WinderPositioningStatus.WasteStop,
                        placeControl.LabelCounterFail() });
                }
            }
            catch (Exception ex)
            {
                // Tick errors are logged only at DEBUG with the message text, and the timer keeps
                // running.
                SyraTro.Logging.Log.Save(SyraTro.Logging.Log.LogType.HMI, SyraTro.Logging.Log.LogLevel.DEBUG, this, Const.LOGGING_METHOD__REWINDING, ex.Message);
            }
            finally
            {
                _lockPlacement = false;
            }
        }

        /// <summary>
        /// Passes the roll map's vertical scroll offset to the lane status control, keeping the two
        /// scrolled together.
        /// </summary>
        protected void RollMapCtrl_VerticalScrollEvent(object sender, RollMapOffsetEventArgs e)
        {
            LaneStatusCtrl.SetVerticalScrollEventOffset(e.Offset);
        }

        /// <summary>
        /// The three zoom handlers forward to the roll map and skip when the control is null.
        /// </summary>
        private void ButtonZoomIn_Click(object sender, RoutedEventArgs e)
        {
            if (RollMapCtrl != null)
            {
                RollMapCtrl.ZoomIn();
            }
        }

        private void ButtonZoomOut_Click(object sender, RoutedEventArgs e)
        {
            if (RollMapCtrl != null)
            {
                RollMapCtrl.ZoomOut();
            }
        }

        private void ButtonZoomAll_Click(object sender, RoutedEventArgs e)
        {         
            if (RollMapCtrl != null)
            {
                RollMapCtrl.ZoomAll();
            }
        }

        /// <summary>
        /// Toggles the stored rewind direction, writes it to the reel in the data server, and
        /// reloads the screen so the views follow the new direction.
        /// </summary>
        private void ButtonTurnDirection_Click(object sender, RoutedEventArgs e)
        {
            // Only the data server is checked here. The body also dereferences PlaceControl.
            if (((App)Application.Current).DataServer != null)
            {
                // update current configuration and push values to database
                ((App)Application.Current).PlaceControl.Configuration.TurnRewindDirection = !((App)Application.Current).PlaceControl.Configuration.TurnRewindDirection;
                ((App)Application.Current).DataServer.InsertTurnToReel(((App)Application.Current).PlaceControl.Configuration.TurnRewindDirection);

                // fire event to update interface
                SyraTro.Commands.NavigationCommands.ReelReloadAfterDirectionTurn.Execute(null, null);
            }
        }

        #endregion //EVENTS

        #region PUBLIC METHODS

        /// <summary>
        /// Creates the placement engine if needed, loads the reel into it, starts the timer and
        /// lays out the cut buttons. It returns false when the lock is held, the engine cannot be
        /// created or loaded, or any step throws. The finally block still executes
        /// RewinderPLCParamChanged and frees the lock, even after an early return.
        /// </summary>
        public bool Init(bool isReload)
        {
            // A call made while another placement operation holds the lock is logged at DEBUG and
            // returns false without touching anything.
            if (_lockPlacement == false)
            {
                // Stays Normal unless the load below runs; only its two motor speed values lead to
                // a message after loading.
                PlaceControl.PlaceStatus loadResult = PlaceControl.PlaceStatus.Normal;

                // Filled with the engine's slowdown and stop values and sent in finally. After an
                // early failure, its entries are still null when sent.
                string[] context = new string[PlacementConst.RESULT_CONTEXT_COUNT];

                try
                {
                    // Held for the whole method. Cut button changes made below therefore raise
                    // Checked and Unchecked handlers that return at once.
                    _lockPlacement = true;

                    // sorge dafür, das die Platzierung vorhanden ist
                    #region instanze_placecontrol

                    try
                    {
                        // erstelle eine Instance vom PlaceControl, falls noch nicht geschehen
                        if (((App)Application.Current).PlaceControl == null)
                        {
                            ((App)Application.Current).PlaceControl = new PlaceControl();
                        }
                    }
                    catch (Exception ex)
                    {
                        // When the engine cannot be created, App.PlaceControl is reset to null, so
                        // the next Init tries to create it again.
                        TouchMessageBox.Show(this.FindResource(TextId.TXT_ID__CannotCreateMotorPlacement).ToString() + Const.FORMAT_LINE + ex.Message, this.FindResource(TextId.TXT_ID__REWINDING).ToString(), MessageBoxButton.OK, MessageBoxImage.Error);
                        ((App)Application.Current).PlaceControl = null;
                        // Returning inside try still runs finally, which sends the empty context
                        // and releases the lock.
                        return false;
                    }

                    #endregion

                    #region ctrl_init

                    // erstmal noch nicht sichtbar, erst wenn Bahnen existieren dann macht zeigen wir die Bahn auch an
                    RollMapCtrl.Visibility = Visibility.Hidden;

                    // The roll map must have the data server before the load path below calls its
                    // offset, position and macu methods.
                    RollMapCtrl.Dataserver    = ((App)Application.Current).DataServer;

                    LabelNoSync.Visibility = Visibility.Hidden;

                    BlinkingRectangleSync.Visibility = Visibility.Hidden;

                    // Read once per window instance. Order info must be present before the format
                    // info's length unit is read.
                    if (_lengthUnit == "")
                    {
                        if (((App)Application.Current).DataServer != null)
                        {
                            if (((App)Application.Current).DataServer.GetOrderInfo() != null)
                                _lengthUnit = ((App)Application.Current).DataServer.GetFormatInfo().LengthUnit;
                        }
                    }

                    #endregion

                    // The skip view's previous defects are cleared, so the first ActualizeSkipView
                    // below rebuilds its info completely.
                    DefectSkipViewCtrl.NextPlacementDefects = null;
                    DefectSkipViewCtrl.NextPlacementDefectsInfo = null;

                    // Skipping is allowed only for a logged-in user with the skip defects right.
                    if (((App)Application.Current).Configuration.LoggedUser != null)
                    {
                        DefectSkipViewCtrl.EnableSkip = ((App)Application.Current).Configuration.LoggedUser.has_RIGHT_SKIPDEFECTS();
                    }
                    else
                    {
                        DefectSkipViewCtrl.EnableSkip = false;
                    }

                    // After the creation step above, this is only false if App.PlaceControl was
                    // left null elsewhere.
                    if (((App)Application.Current).PlaceControl != null)
                    {
                        // lade die Platzierung
                        loadResult = PlaceControl.PlaceStatus.Abort;

                        // Output buffers for the engine queries below. The speed values are
                        // overwritten by the second query and are not used.
                        double targetPos = 0;
                        double fullToSlowPos = 0;
                        double slowToStopPos = 0;
                        string fullToSlowUnit = null;
                        string slowToStopUnit = null;
                        uint speedBitMask = 0;
                        string speedValue = null;
                        string speedLimit = null;

                        // Three start positions are tried in order: a resumed interrupted reel, a
                        // configured reel offset, then the engine's default. Each also moves the
                        // roll map to the chosen start.
                        try
                        {
                            // check a previously interrupted reel that shows the wrong starting point if it will be loaded again 
                            if (((App)Application.Current).Configuration.IsReelInterrupted && !isReload)
                            {
                                // The resume path is skipped on reloads, so a reload after a cut
                                // or direction turn does not jump back to the stored interrupted
                                // position.
                                loadResult = ((App)Application.Current).PlaceControl.Load(((App)Application.Current).DataServer, ((App)Application.Current).Configuration.InterruptedReelPos);
                                this.RollMapCtrl.Offset = ((App)Application.Current).Configuration.InterruptedReelPos;
                                this.RollMapCtrl.SetCurrentPositions(((App)Application.Current).Configuration.InterruptedReelPos, ((App)Application.Current).Configuration.InterruptedReelPos);
                            }
                            // check also a reel for it's starting point that will be loaded at the first time
                            else if (((App)Application.Current).PlaceControl.Configuration.ReelOffset > 0.0)
                            {
                                // A positive ReelOffset is used as the start. A starting cut is
                                // then recorded at that offset, and the roll map reads its cuts
                                // back from the protocol.
                                loadResult = ((App)Application.Current).PlaceControl.Load(((App)Application.Current).DataServer, ((App)Application.Current).PlaceControl.Configuration.ReelOffset);
                                this.RollMapCtrl.Offset = ((App)Application.Current).PlaceControl.Configuration.ReelOffset;
                                this.RollMapCtrl.SetCurrentPositions(((App)Application.Current).PlaceControl.Configuration.ReelOffset, ((App)Application.Current).PlaceControl.Configuration.ReelOffset);

                                // A failed insert throws, and the catch below reports it as a load
                                // failure and returns false.
                                if (!((App)Application.Current).DataServer.InsertStartingCut(((App)Application.Current).PlaceControl.Configuration.ReelOffset))
                                    throw new Exception(DataQuery.Str_ErrorWhileInsertingStartingCut);

                                // Runs only after the starting cut was inserted, so the roll map
                                // can show it.
                                this.RollMapCtrl.UpdateMacuFromProtocol();
                            }

                            // default handling for a reel that will be loaded the first time, starting point 0
                            else
                            {
                                // LoadDefault chooses the start position itself and returns it
                                // through targetPos.
                                loadResult = ((App)Application.Current).PlaceControl.LoadDefault(((App)Application.Current).DataServer, out targetPos);
                                this.RollMapCtrl.Offset = targetPos;
                                this.RollMapCtrl.SetCurrentPositions(targetPos, targetPos);
                            }

                            // The marker count is set from the engine's BlockmarkCount
                            // configuration after any successful load path. The context below
                            // reports it back through NbMarkersPerFormatLen.
                            if (((App)Application.Current).PlaceControl != null)
                            {
                                ((App)Application.Current).PlaceControl.SetNbMarkersPerFormatLen((uint)((App)Application.Current).PlaceControl.Configuration.BlockmarkCount);
                            }
                            
                        }
                        catch (Exception ex)
                        {
                            // Load failures show the exception message and return false before the
                            // timer starts.
                            TouchMessageBox.Show(this.FindResource(TextId.TXT_ID__CannotLoadMotorPlacement).ToString() + Const.FORMAT_LINE + ex.Message, this.FindResource(TextId.TXT_ID__REWINDING).ToString(), MessageBoxButton.OK, MessageBoxImage.Error);
                            return false;
                        }
                        
                        // The context gets real values only if both queries succeed. If either
                        // fails, all four entries become Const.UNDEF and empty units.
                        if (((App)Application.Current).PlaceControl.GetValuesToControlFullToSlow(out fullToSlowPos, out fullToSlowUnit, out speedBitMask, out speedValue, out speedLimit) &&
                            ((App)Application.Current).PlaceControl.GetValuesToControlSlowToStop(out slowToStopPos, out slowToStopUnit, out speedBitMask, out speedValue, out speedLimit))
                        {
                            // Positions are rounded to two decimals before formatting; for
                            // example, 3.14159 becomes "3.14".
                            context[PlacementConst.RESULT_CONTEXT_FULLTOSLOW__POS] = (Math.Round(fullToSlowPos, 2)).ToString();
                            context[PlacementConst.RESULT_CONTEXT_FULLTOSLOW__UNIT] = fullToSlowUnit;
                            context[PlacementConst.RESULT_CONTEXT_SLOWTOSTOP__POS] = (Math.Round(slowToStopPos, 2)).ToString();
                            context[PlacementConst.RESULT_CONTEXT_SLOWTOSTOP__UNIT] = slowToStopUnit;
                        }
                        else
                        {
                            context[PlacementConst.RESULT_CONTEXT_FULLTOSLOW__POS] = Const.UNDEF.ToString();
                            context[PlacementConst.RESULT_CONTEXT_FULLTOSLOW__UNIT] = "";
                            context[PlacementConst.RESULT_CONTEXT_SLOWTOSTOP__POS] = Const.UNDEF.ToString();
                            context[PlacementConst.RESULT_CONTEXT_SLOWTOSTOP__UNIT] = "";
                        }

                        // Sent in every case, also when the speed queries fail.
                        context[PlacementConst.RESULT_CONTEXT_BLOCKMARK_COUNT] = ((App)Application.Current).PlaceControl.NbMarkersPerFormatLen().ToString();

                        // The timer starts only after a successful load, and both views are filled
                        // right away instead of waiting for the first tick.
                        _rewinderTimer.Start();
                        ActualizeSkipView();
                        ActualizeRollmap();

                        // No sync position is pending yet, so the sync button stays disabled until
                        // the roll map reports a selection.
                        ButtonSync.IsEnabled = false;

                        // Thickness is a struct, so these are copies. The changes only take effect
                        // when they are assigned back to the controls below.
                        Thickness stsMargin = ReelStatusCtrlTotal.Margin;
                        Thickness btnMargin = ButtonLaneCut.Margin;

                        // The cut button is hidden unless the cut area handling is one of
                        // rectangle only, macu only or both.
                        if (((App)Application.Current).PlaceControl.Configuration.PlacementHowToHandleCutAreas != PlacementConst.PLACEMENT_CUT_ONLY_RECT_ACTIVE && ((App)Application.Current).PlaceControl.Configuration.PlacementHowToHandleCutAreas != PlacementConst.PLACEMENT_CUT_ONLY_MACU_ACTIVE && ((App)Application.Current).PlaceControl.Configuration.PlacementHowToHandleCutAreas != PlacementConst.PLACEMENT_CUT_BOTH_ACTIVE)
                        {
                            ButtonCut.Visibility = Visibility.Hidden;
                            BlinkingRectangleCut.Visibility = Visibility.Hidden;

                            // The lane cut button appears only when the reel cut dialog is
                            // enabled. Each top margin stacks the heights of the buttons above it
                            // plus a gap.
                            if (((App)Application.Current).Configuration.HowToShowReelCutDlg == PlacementConst.ENABLED)
                            {
                                ButtonLaneCut.Visibility = Visibility.Visible;
                                // For example, with the complete and sync buttons at 60 each, the
                                // lane cut button starts at 152 and, with a lane cut height of 60,
                                // the status block starts at 240.
                                btnMargin.Top = ButtonComplete.Height + ButtonSync.Height + 32;
                                stsMargin.Top = ButtonComplete.Height + ButtonSync.Height + ButtonLaneCut.Height + 60;
                            }
                            else
                            {
                                ButtonLaneCut.Visibility = Visibility.Hidden;
                                stsMargin.Top = ButtonComplete.Height + ButtonSync.Height + 32;
                            }
                        }
                        else
                        {
                            // With cut handling active, the cut button's height is added to both
                            // margins, pushing the lane cut button and the status block further
                            // down.
                            ButtonCut.Visibility = Visibility.Visible;

                            if (((App)Application.Current).Configuration.HowToShowReelCutDlg == PlacementConst.ENABLED)
                            {
                                ButtonLaneCut.Visibility = Visibility.Visible;
                                btnMargin.Top = ButtonComplete.Height + ButtonSync.Height + ButtonCut.Height + 32;
                                stsMargin.Top = ButtonComplete.Height + ButtonSync.Height + ButtonCut.Height + ButtonLaneCut.Height + 60;
                            }
                            else
                            {
                                ButtonLaneCut.Visibility = Visibility.Hidden;
                                stsMargin.Top = ButtonComplete.Height + ButtonSync.Height + ButtonCut.Height + 32;
                            }

                            // Applied here and again after the branch. The values are the same
                            // both times.
                            ReelStatusCtrlTotal.Margin = stsMargin;
                            ButtonLaneCut.Margin = btnMargin;

                            // den Markcameraschnitt einschalten falls noch an
                            if (((App)Application.Current).PlaceControl.CutActive())
                            {
                                // Restores the checked state when the engine still has a cut
                                // running, for example after the screen was unloaded during a cut.
                                // The lock keeps ButtonCut_Checked from calling the engine again.
                                ButtonCut.IsEnabled = true;
                                ButtonCut.IsChecked = true;
                            }
                            else
                            {
                                // Without an active cut, the button is disabled and cannot be
                                // checked from this screen.
                                ButtonCut.IsEnabled = false;
                                ButtonCut.IsChecked = false;
                            }
                        }

                        ReelStatusCtrlTotal.Margin = stsMargin;
                        ButtonLaneCut.Margin = btnMargin;
                    }
                    else
                    {
                        SyraTro.Logging.Log.Save(SyraTro.Logging.Log.LogType.HMI, SyraTro.Logging.Log.LogLevel.INFO, this, Const.LOGGING_METHOD__REWINDING, Const.LOGGING_TEXT__PLACEENGINE_NOT_ACTIVE);
                        return false;
                    }

                    // update this property at the end
                    RollMapCtrl.StatusCtrlTotal = ReelStatusCtrlTotal;
                    // The status controls and touch setting are handed to the roll map only after
                    // the load and layout steps, just before it is shown.
                    RollMapCtrl.StatusCtrlLane = LaneStatusCtrl;
                    RollMapCtrl.IsTouchHandling = ((App)Application.Current).Configuration.UseTouchpad;
                    
                    // switch now on visibility when everything is complete
                    RollMapCtrl.Visibility = Visibility.Visible;

                    // Only the two motor speed results get a warning: TooLow shows the speed
                    // overflow text and TooHigh shows the cannot-load text. Any other result
                    // returns true silently.
                    switch (loadResult)
                    {
                        // handle the case that the reel motor speed value is to high
                        case PlaceControl.PlaceStatus.ReelMotorSpeedMmSecTooLow:
                        {
                            TouchMessageBox.Show(this.FindResource(TextId.TXT_ID__ReelMotorSpeedOverflow).ToString(), this.FindResource(TextId.TXT_ID__REWINDING).ToString(), MessageBoxButton.OK, MessageBoxImage.Warning);
                            break;
                        }
                        // handle the case that the reel motor speed value is to low
                        case PlaceControl.PlaceStatus.ReelMotorSpeedMmSecTooHigh:
                        {
                            TouchMessageBox.Show(this.FindResource(TextId.TXT_ID__CannotLoadMotorPlacement).ToString(), this.FindResource(TextId.TXT_ID__REWINDING).ToString(), MessageBoxButton.OK, MessageBoxImage.Warning);
                            break;
                        }
                    }

                    // The finally block still executes RewinderPLCParamChanged with the filled
                    // context before the caller sees true.
                    return true;
                }
                catch (Exception ex)
                {
                    // Any other failure is logged with the full exception at INFO and reported as
                    // a wrong machine configuration.
                    SyraTro.Logging.Log.Save(SyraTro.Logging.Log.LogType.HMI, SyraTro.Logging.Log.LogLevel.INFO, this, Const.LOGGING_METHOD__REWINDING, ex.ToString());
                    TouchMessageBox.Show(this.FindResource(TextId.TXT_ID__WrongMachineConfiguration).ToString(), this.FindResource(TextId.TXT_ID__REWINDING).ToString(), MessageBoxButton.OK, MessageBoxImage.Error);
                    return false;
                }
                finally
                {
                    // write changed placement parameter to dataserver
                    SyraTro.Commands.NavigationCommands.RewinderPLCParamChanged.Execute(context, null);

                    _lockPlacement = false;
                }
            }
            else
            {
                // The lock was held by someone else, so finally is not involved and no context is
                // sent.
                SyraTro.Logging.Log.Save(SyraTro.Logging.Log.LogType.HMI, SyraTro.Logging.Log.LogLevel.DEBUG, this, Const.LOGGING_METHOD__REWINDING, Const.LOGGING_TEXT__LOCKED_PLACEMENT);

                return false;
            }
        }

        /// <summary>
        /// Prepares the screen again for the engine that is already loaded, without creating or
        /// loading it. It then refreshes the speed context, the timer, the views and the cut
        /// buttons like Init. It returns false when locked, when no engine exists, or on any
        /// exception, and finally still sends the context.
        /// </summary>
        public bool InitForReload()
        {
            if (_lockPlacement == false)
            {
                // get actual parameter
                string[] context = new string[PlacementConst.RESULT_CONTEXT_COUNT];

                try
                {
                    _lockPlacement = true;

                    // erstmal noch nicht sichtbar, erst wenn Bahnen existieren dann macht zeigen wir die Bahn auch an
                    RollMapCtrl.Visibility = Visibility.Hidden;

                    #region ctrl_init

                    RollMapCtrl.Dataserver = ((App)Application.Current).DataServer;

                    LabelNoSync.Visibility = Visibility.Hidden;

                    BlinkingRectangleSync.Visibility = Visibility.Hidden;

                    if (_lengthUnit == "")
                    {
                        if (((App)Application.Current).DataServer != null)
                        {
                            if (((App)Application.Current).DataServer.GetOrderInfo() != null)
                                _lengthUnit = ((App)Application.Current).DataServer.GetFormatInfo().LengthUnit;
                        }
                    }
                    #endregion

                    DefectSkipViewCtrl.NextPlacementDefects = null;
                    DefectSkipViewCtrl.NextPlacementDefectsInfo = null;                    

                    if (((App)Application.Current).Configuration.LoggedUser != null)
                    {
                        DefectSkipViewCtrl.EnableSkip = ((App)Application.Current).Configuration.LoggedUser.has_RIGHT_SKIPDEFECTS();
                    }
                    else
                    {
                        DefectSkipViewCtrl.EnableSkip = false;
                    }

                    // The roll map offset is reset to 0 rather than set from a load position.
                    this.RollMapCtrl.Offset = 0.0;

                    // Unlike Init, nothing here creates the engine, so a missing engine is logged
                    // at INFO and returns false.
                    if (((App)Application.Current).PlaceControl != null)
                    {
                        double fullToSlowPos = 0;
                        double slowToStopPos = 0;
                        string fullToSlowUnit = null;
                        string slowToStopUnit = null;
                        uint speedBitMask = 0;
                        string speedValue = null;
                        string speedLimit = null;

                        // get actual defined speeds
                        if (((App)Application.Current).PlaceControl.GetValuesToControlFullToSlow(out fullToSlowPos, out fullToSlowUnit, out speedBitMask, out speedValue, out speedLimit) &&
                            ((App)Application.Current).PlaceControl.GetValuesToControlSlowToStop(out slowToStopPos, out slowToStopUnit, out speedBitMask, out speedValue, out speedLimit))
                        {
                            context[PlacementConst.RESULT_CONTEXT_FULLTOSLOW__POS] = (Math.Round(fullToSlowPos, 2)).ToString();
                            context[PlacementConst.RESULT_CONTEXT_FULLTOSLOW__UNIT] = fullToSlowUnit;
                            context[PlacementConst.RESULT_CONTEXT_SLOWTOSTOP__POS] = (Math.Round(slowToStopPos, 2)).ToString();
                            context[PlacementConst.RESULT_CONTEXT_SLOWTOSTOP__UNIT] = slowToStopUnit;
                        }
                        else
                        {
                            context[PlacementConst.RESULT_CONTEXT_FULLTOSLOW__POS] = Const.UNDEF.ToString();
                            context[PlacementConst.RESULT_CONTEXT_FULLTOSLOW__UNIT] = "";
                            context[PlacementConst.RESULT_CONTEXT_SLOWTOSTOP__POS] = Const.UNDEF.ToString();
                            context[PlacementConst.RESULT_CONTEXT_SLOWTOSTOP__UNIT] = "";
                        }

                        context[PlacementConst.RESULT_CONTEXT_BLOCKMARK_COUNT] = ((App)Application.Current).PlaceControl.NbMarkersPerFormatLen().ToString();

                        _rewinderTimer.Start();
                        ActualizeSkipView();
                        ActualizeRollmap();

                        ButtonSync.IsEnabled = false;

                        Thickness stsMargin = ReelStatusCtrlTotal.Margin;
                        Thickness btnMargin = ButtonLaneCut.Margin;

                        // Here the cut button is shown only for the macu-only cut mode; every
                        // other mode takes the hidden branch.
                        if (((App)Application.Current).PlaceControl.Configuration.PlacementHowToHandleCutAreas != PlacementConst.PLACEMENT_CUT_ONLY_MACU_ACTIVE)
                        {
                            ButtonCut.Visibility = Visibility.Hidden;
                            BlinkingRectangleCut.Visibility = Visibility.Hidden;

                            if (((App)Application.Current).Configuration.HowToShowReelCutDlg == PlacementConst.ENABLED)
                            {
                                ButtonLaneCut.Visibility = Visibility.Visible;
                                btnMargin.Top = ButtonComplete.Height + ButtonSync.Height + 32;
                                stsMargin.Top = ButtonComplete.Height + ButtonSync.Height + ButtonLaneCut.Height + 60;
                            }
                            else
                            {
                                ButtonLaneCut.Visibility = Visibility.Hidden;
                                stsMargin.Top = ButtonComplete.Height + ButtonSync.Height + 32;
                            }
                        }
                        else
                        {
                            ButtonCut.Visibility = Visibility.Visible;

                            if (((App)Application.Current).Configuration.HowToShowReelCutDlg == PlacementConst.ENABLED)
                            {
                                ButtonLaneCut.Visibility = Visibility.Visible;
                                btnMargin.Top = ButtonComplete.Height + ButtonSync.Height + ButtonCut.Height + 32;
                                stsMargin.Top = ButtonComplete.Height + ButtonSync.Height + ButtonCut.Height + ButtonLaneCut.Height + 60;
                            }
                            else
                            {
                                ButtonLaneCut.Visibility = Visibility.Hidden;
                                stsMargin.Top = ButtonComplete.Height + ButtonSync.Height + ButtonCut.Height + 32;
                            }
                        
                            ReelStatusCtrlTotal.Margin = stsMargin;
                            ButtonLaneCut.Margin = btnMargin;

                            // den Markcameraschnitt einschalten falls noch an
                            if (((App)Application.Current).PlaceControl.CutActive())
                            {
                                ButtonCut.IsEnabled = true;
                                ButtonCut.IsChecked = true;
                            }
                            else
                            {
                                ButtonCut.IsEnabled = false;
                                ButtonCut.IsChecked = false;
                            }
                        }

                        ReelStatusCtrlTotal.Margin = stsMargin;
                        ButtonLaneCut.Margin = btnMargin;
                    }
                    else
                    {
                        SyraTro.Logging.Log.Save(SyraTro.Logging.Log.LogType.HMI, SyraTro.Logging.Log.LogLevel.INFO, this, Const.LOGGING_METHOD__REWINDING, Const.LOGGING_TEXT__PLACEENGINE_NOT_ACTIVE);
                        return false;
                    }
                                        
                    // update this property at the end
                    RollMapCtrl.StatusCtrlTotal = ReelStatusCtrlTotal;
                    RollMapCtrl.StatusCtrlLane = LaneStatusCtrl;
                    RollMapCtrl.IsTouchHandling = ((App)Application.Current).Configuration.UseTouchpad;

                    // switch now on visibility when everything is complete
                    RollMapCtrl.Visibility = Visibility.Visible;

                    return true;
                }
                catch (Exception ex)
                {
                    // Failures are handled as in Init: logged with the full exception at INFO and
                    // shown as a wrong machine configuration.
                    SyraTro.Logging.Log.Save(SyraTro.Logging.Log.LogType.HMI, SyraTro.Logging.Log.LogLevel.INFO, this, Const.LOGGING_METHOD__REWINDING, ex.ToString());
                    TouchMessageBox.Show(this.FindResource(TextId.TXT_ID__WrongMachineConfiguration).ToString(), this.FindResource(TextId.TXT_ID__REWINDING).ToString(), MessageBoxButton.OK, MessageBoxImage.Error);
                    return false;
                }
                finally
                {
                    // write changed placement parameter to dataserver
                    SyraTro.Commands.NavigationCommands.RewinderPLCParamChanged.Execute(context, null);

                    _lockPlacement = false;
                }
            }
            else
            {
                SyraTro.Logging.Log.Save(SyraTro.Logging.Log.LogType.HMI, SyraTro.Logging.Log.LogLevel.DEBUG, this, Const.LOGGING_METHOD__REWINDING, Const.LOGGING_TEXT__LOCKED_PLACEMENT);

                return false;
            }
        }

        #endregion // PUBLIC METHODS

        #region PRIVATE METHODS
                
        /// <summary>
        /// Rebuilds the skip view's per-group display info from the engine's next defects, but only
        /// when the set of group keys changed. A group whose defects change while its key stays the
        /// same keeps its old info.
        /// </summary>
        private void ActualizeSkipView()
        {
            if (((App)Application.Current).PlaceControl != null) 
            {
                // Keyed by defect group. Each value is the list of defects in that group.
                Dictionary<string, List<DefectVisInfo>> NextDefects = ((App)Application.Current).PlaceControl.GetNextDefects();

                // Assumes a rebuild is needed unless the comparison below shows the same keys.
                bool NewDefect = true;

                // in case the gui was too late to display the defects
                // check if the defect infos has been affected previously. if there is a defect group
                // with no matching view then trigger update at all.
                // otherwise the skip view control has not knolwedge about the existing defects.
                Dictionary<string, List<object>> OldDefectsInfo = DefectSkipViewCtrl.NextPlacementDefectsInfo;
                // A null old info, which Init and InitForReload set on purpose, always forces a
                // rebuild.
                if (OldDefectsInfo != null)
                {
                    // Equal counts plus every new key present in the old info means the two key
                    // sets are identical.
                    if (OldDefectsInfo.Count == NextDefects.Count)
                    {
                        bool isEqual = true;
                        // One missing key is enough to force a rebuild, so the loop stops at the
                        // first one.
                        foreach (string key in NextDefects.Keys)
                        {
                            if (OldDefectsInfo.ContainsKey(key) == false)
                            {
                                isEqual = false; break;
                            }
                        }

                        // With the same keys, the existing info is kept and nothing below runs.
                        if (isEqual)
                        {
                            NewDefect = false;
                        }
                    }
                }

                // recently added, to update defect information
                if (NewDefect)
                {
                    // Defect positions are divided into the format's base unit, and the skip view
                    // is told which unit that is.
                    DefectSkipViewCtrl.Unit = UnitDividers.GetFormatBaseUnit();
                    // For example, with a divider of 1000, an AbsStart of 2000 becomes 2 in the
                    // skip view.
                    double divider = UnitDividers.GetFormatBaseUnitDivider();
                    Dictionary<string, List<Object>> exchange = new Dictionary<string, List<Object>>();

                    // Keys and values of the same unchanged dictionary enumerate in the same
                    // order, so the value at index i matches the key added at index i below.
                    for (int i = 0; i < NextDefects.Count; i++)
                    {
                        // ElementAt walks the collection from the start on each call.
                        List<DefectVisInfo>     defectInfos = NextDefects.Values.ElementAt(i);
                        List<BitmapImage>       defectBITMAPS = new List<BitmapImage>();
                        List<Rect>              defectOffset = new List<Rect>();
                        Rect                    formatOffset = new Rect();
                        // minStart starts at the largest double, so it takes the smallest defect
                        // start in display units. An empty or null group leaves maxEnd at 0,
                        // so the format offset becomes Rect.Empty.
                        double                  minStart = double.MaxValue;
                        double                  maxEnd = 0;

                        // A null group yields empty bitmap and offset lists and an empty format
                        // offset.
                        if (defectInfos != null)
                        {
                            foreach (DefectVisInfo d in defectInfos)
                            {                                
                                minStart = Math.Min(d.AbsStart / divider, minStart);
                                maxEnd = Math.Max(d.AbsEnd / divider, maxEnd);
                            }
                        }

                        // Example: defects at 2000 to 2500 and 3000 to 3200 with a divider of 1000
                        // give minStart 2 and maxEnd 3.2, so the format offset starts at 2 and is
                        // 1.2 wide.
                        if (maxEnd - minStart > 0)
                        {
                            formatOffset.X = minStart;
                            formatOffset.Width = maxEnd - minStart;
                        }
                        else
                        {
                            formatOffset = Rect.Empty;
                        }

                        // A second pass builds one bitmap and one offset for each defect, in the
                        // same order.
                        if (defectInfos != null)
                        {
                            foreach (DefectVisInfo d in defectInfos)
                            {
                                // The image part for this defect is fetched from the data server
                                // by its image source and part definition.
                                BitmapImage bmp = ((App)Application.Current).DataServer.GetDefectBitmapPartVis(d.ImgSrc, d.PartDef);

                                // Each defect rectangle sits at its scaled start with the scaled
                                // absolute length and a fixed height of 25. For the example above,
                                // these are (2,0,0.5,25) and (3,0,0.2,25).
                                defectOffset.Add(new Rect(d.AbsStart / divider, 0, Math.Abs((d.AbsEnd - d.AbsStart) / divider), 25));

                                // A null bitmap is still added, so bitmap i always belongs to
                                // offset i.
                                if (bmp != null)
                                {
                                    defectBITMAPS.Add(bmp);
                                }
                                else
                                {
                                    defectBITMAPS.Add(null);
                                }
                            }
                        }

                        // Each group's entry holds three items in this order: the bitmaps, the
                        // defect rectangles, then the format offset.
                        List<object> Parameter = new List<object>();

                        Parameter.Add(defectBITMAPS);
                        Parameter.Add(defectOffset);
                        Parameter.Add(formatOffset);

                        // Keys come from the engine's dictionary, so they are unique and Add
                        // cannot collide.
                        exchange.Add(NextDefects.Keys.ElementAt(i), Parameter);                        
                    }

                    // Replacing the whole dictionary also becomes the old info for the next key
                    // comparison.
                    DefectSkipViewCtrl.NextPlacementDefectsInfo = exchange;
                }
            }
        }

        /// <summary>
        /// Gives the roll map the engine's next and handled defect groups on each call, but redraws
        /// it fully only when the number of handled groups changes.
        /// </summary>
        private void ActualizeRollmap()
        {
            if (((App)Application.Current).PlaceControl != null)
            {
                // Assigned on every call, even when no redraw follows.
                RollMapCtrl.NextRewinderDefects = ((App)Application.Current).PlaceControl.GetDefectGroupsAffectedByNextDefects();
                RollMapCtrl.HandledDefectGroups = ((App)Application.Current).PlaceControl.GetDefectGroupsHandled();

                if (RollMapCtrl.HandledDefectGroups != null)
                {
                    // A null handled list neither redraws nor changes the stored count.
                    if (RollMapCtrl.HandledDefectGroups.Count != _lastHandledCount)
                    {
                        _lastHandledCount = RollMapCtrl.HandledDefectGroups.Count;

                        // For example, when the handled count goes from 3 to 4, the count is
                        // stored and the view is redrawn once; later calls with 4 do not redraw.
                        RollMapCtrl.UpdateView(false, false);
                    }
                }
            }
        }

        #endregion // PRIVATE METHODS
    }       
}
