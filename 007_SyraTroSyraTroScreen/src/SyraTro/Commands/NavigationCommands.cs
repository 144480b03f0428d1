using System.Linq;
using System.Windows.Input;

namespace SyraTro.Commands
{
    /// <summary>
    /// Basic commands for navigating WPF apps.
    /// </summary>
    public static class NavigationCommands
    {
        /// <summary>
        /// Each command is created once in a static readonly field, so every binding, InputBinding
        /// and CommandManager handler in the app sees the same instance. RoutedCommand routing
        /// matches on object identity, not on the name string, so a second instance with the same
        /// name would never reach the handlers bound to the first.
        /// </summary>
        private static readonly RoutedUICommand _changeUser = new RoutedUICommand("ChangeUser", "ChangeUser", typeof(NavigationCommands));
        private static readonly RoutedUICommand _enableTooltips = new RoutedUICommand("EnableTooltips", "EnableTooltips", typeof(NavigationCommands));
        private static readonly RoutedUICommand _showHelp = new RoutedUICommand("ShowHelp", "ShowHelp", typeof(NavigationCommands));
        private static readonly RoutedUICommand _hideHelp = new RoutedUICommand("HideHelp", "HideHelp", typeof(NavigationCommands));

        /// <summary>
        /// The first argument of RoutedUICommand is the Text shown by controls that take their
        /// label from the command; the second is the Name. Both are kept equal here, so renaming
        /// one without the other makes the UI label and the lookup key differ.
        /// </summary>
        private static readonly RoutedUICommand _selectEditSubapp = new RoutedUICommand("SelectEditSubapp", "SelectEditSubapp", typeof(NavigationCommands));
        private static readonly RoutedUICommand _selectRewindSubapp = new RoutedUICommand("SelectRewindSubapp", "SelectRewindSubapp", typeof(NavigationCommands));
        private static readonly RoutedUICommand _selectProtocolViewerSubapp = new RoutedUICommand("SelectProtocolViewerSubapp", "SelectProtocolViewerSubapp", typeof(NavigationCommands));
        private static readonly RoutedUICommand _selectReportSubapp = new RoutedUICommand("SelectReportSubapp", "SelectReportSubapp", typeof(NavigationCommands));
        private static readonly RoutedUICommand _selectReelAdminSubapp = new RoutedUICommand("SelectReelAdminSubapp", "SelectReelAdminSubapp", typeof(NavigationCommands));

        /// <summary>
        /// Edit, rewind and report modes each get their own reel-manager command rather than one
        /// command with a parameter. A handler bound to one of them does not react when another is
        /// executed.
        /// </summary>
        private static readonly RoutedUICommand _showReelManagerInEditMode = new RoutedUICommand("ShowReelManagerInEditMode", "ShowReelManagerInEditMode", typeof(NavigationCommands));
        private static readonly RoutedUICommand _showReelProtocolInEditMode = new RoutedUICommand("ShowReelProtocolInEditMode", "ShowReelProtocolInEditMode", typeof(NavigationCommands));

        private static readonly RoutedUICommand _showReelManagerInRewindMode = new RoutedUICommand("ShowReelManagerInRewindMode", "ShowReelManagerInRewindMode", typeof(NavigationCommands));
        private static readonly RoutedUICommand _showRewinderInRewindMode = new RoutedUICommand("ShowRewinderInRewindMode", "ShowRewinderInRewindMode", typeof(NavigationCommands));

        private static readonly RoutedUICommand _showReelManagerInReportMode = new RoutedUICommand("ShowReelManagerInReportMode", "ShowReelManagerInReportMode", typeof(NavigationCommands));

        /// <summary>
        /// The service view has one command per mode, so the page that opened it can be told apart
        /// by which command was raised.
        /// </summary>
        private static readonly RoutedUICommand _showServiceInEditMode = new RoutedUICommand("ShowServiceInEditMode", "ShowServiceInEditMode", typeof(NavigationCommands));
        private static readonly RoutedUICommand _showServiceInRewindMode = new RoutedUICommand("ShowServiceInRewindMode", "ShowServiceInRewindMode", typeof(NavigationCommands));
        private static readonly RoutedUICommand _showServiceInReportMode = new RoutedUICommand("ShowServiceInReportMode", "ShowServiceInReportMode", typeof(NavigationCommands));

        private static readonly RoutedUICommand _showServicePageInfo = new RoutedUICommand("ShowServicePageInfo", "ShowServicePageInfo", typeof(NavigationCommands));
        /// <summary>
        /// The property that exposes this command is ShowServicePageUsers, but its name and text
        /// are "ShowServicePageUser", without the trailing "s". Code or XAML that looks commands up
        /// by Name must use the string as written here, not the property name.
        /// </summary>
        private static readonly RoutedUICommand _showServicePageUsers = new RoutedUICommand("ShowServicePageUser", "ShowServicePageUser", typeof(NavigationCommands));
        private static readonly RoutedUICommand _showServicePageSettings = new RoutedUICommand("ShowServicePageSettings", "ShowServicePageSettings", typeof(NavigationCommands));
        private static readonly RoutedUICommand _showServicePageRewinder = new RoutedUICommand("ShowServicePageRewinder", "ShowServicePageRewinder", typeof(NavigationCommands));
        private static readonly RoutedUICommand _showServicePageLogging = new RoutedUICommand("ShowServicePageLogging", "ShowServicePageLogging", typeof(NavigationCommands));
        private static readonly RoutedUICommand _showServicePageReport = new RoutedUICommand("ShowServicePageReport", "ShowServicePageReport", typeof(NavigationCommands));

        /// <summary>
        /// Selection events are split per mode, including the two PDF modes, so a reel picked for a
        /// label is routed apart from one picked for a report.
        /// </summary>
        private static readonly RoutedUICommand _reelSelectedInEditMode = new RoutedUICommand("ReelSelectedInEditMode", "ReelSelectedInEditMode", typeof(NavigationCommands));
        private static readonly RoutedUICommand _reelSelectedInPDFReportMode = new RoutedUICommand("ReelSelectedInPDFReportMode", "ReelSelectedInPDFReportMode", typeof(NavigationCommands));
        private static readonly RoutedUICommand _reelSelectedInPDFLabelMode = new RoutedUICommand("ReelSelectedInPDFLabelMode", "ReelSelectedInPDFLabelMode", typeof(NavigationCommands));        
        private static readonly RoutedUICommand _reelSelectedInRewindMode = new RoutedUICommand("ReelSelectedInRewindMode", "ReelSelectedInRewindMode", typeof(NavigationCommands));

        /// <summary>
        /// Completion is likewise raised per mode. A listener must bind each variant it cares
        /// about, because no shared "completed" command exists.
        /// </summary>
        private static readonly RoutedUICommand _reelCompletedInEditMode = new RoutedUICommand("ReelCompletedInEditMode", "ReelCompletedInEditMode", typeof(NavigationCommands));
        private static readonly RoutedUICommand _reelCompletedInRewindMode = new RoutedUICommand("ReelCompletedInRewindMode", "ReelCompletedInRewindMode", typeof(NavigationCommands));
        private static readonly RoutedUICommand _reelCompletedInProtocolViewerMode = new RoutedUICommand("ReelCompletedInProtocolViewerMode", "ReelCompletedInProtocolViewerMode", typeof(NavigationCommands));

        /// <summary>
        /// The reload after a cut and the reload after a direction turn are separate commands, so
        /// each trigger can be bound and handled on its own.
        /// </summary>
        private static readonly RoutedUICommand _reelReloadAfterCut = new RoutedUICommand("ReelReloadAfterCut", "ReelReloadAfterCut", typeof(NavigationCommands));
        private static readonly RoutedUICommand _reelReloadAfterDirectionTurn = new RoutedUICommand("ReelReloadAfterDirectionTurn", "ReelReloadAfterDirectionTurn", typeof(NavigationCommands));

        private static readonly RoutedUICommand _applyServiceChanges = new RoutedUICommand("ApplyServiceChanges", "ApplyServiceChanges", typeof(NavigationCommands));

        /// <summary>
        /// NavigationPath changes the breadcrumb content, while NavigationPathVisible toggles only
        /// its visibility. Both need handlers if both are used.
        /// </summary>
        private static readonly RoutedUICommand _navigationPath = new RoutedUICommand("NavigationPath", "NavigationPath", typeof(NavigationCommands));
        private static readonly RoutedUICommand _navigationPathVisible = new RoutedUICommand("NavigationPathVisible", "NavigationPathVisible", typeof(NavigationCommands));
        
        /// <summary>
        /// Unlike most commands here, this name and text start with a lower-case letter
        /// ("switchTC"). Anything that compares command names as strings is case-sensitive by
        /// default, so it must use this exact spelling.
        /// </summary>
        private static readonly RoutedUICommand _switchTC = new RoutedUICommand("switchTC", "switchTC", typeof(NavigationCommands));

        private static readonly RoutedUICommand _rewinderPLCParamChanged = new RoutedUICommand("RewinderPLCParamChanged", "RewinderPLCParamChanged", typeof(NavigationCommands));
        /// <summary>
        /// These three PLC parameter commands also use lower-case names, so string comparisons
        /// against them must match the lower-case first letter.
        /// </summary>
        private static readonly RoutedUICommand _plcParamDeccFullToSlowEdit = new RoutedUICommand("plcParamDeccFullToSlowEdit", "plcParamDeccFullToSlowEdit", typeof(NavigationCommands));
        private static readonly RoutedUICommand _plcParamDeccSlowToStopEdit = new RoutedUICommand("plcParamDeccSlowToStopEdit", "plcParamDeccSlowToStopEdit", typeof(NavigationCommands));
        private static readonly RoutedUICommand _plcParamBlockmarkCountEdit = new RoutedUICommand("plcParamBlockmarkCountEdit", "plcParamBlockmarkCountEdit", typeof(NavigationCommands));

        /// <summary>
        /// Delete and restore are two commands rather than one toggle, so the command raised says
        /// which way the reel state should change.
        /// </summary>
        private static readonly RoutedUICommand _setReelDeleted = new RoutedUICommand("SetReelDeleted", "SetReelDeleted", typeof(NavigationCommands));
        private static readonly RoutedUICommand _setReelRestore = new RoutedUICommand("SetReelRestore", "SetReelRestore", typeof(NavigationCommands));

        /// <summary>
        /// The owner type passed as the third argument is this class for every command, so all of
        /// them are registered under NavigationCommands whichever view handles them.
        /// </summary>
        private static readonly RoutedUICommand _shutdown = new RoutedUICommand("Shutdown", "Shutdown", typeof(NavigationCommands));

        private static readonly RoutedUICommand _calibrateMonitor = new RoutedUICommand("CalibrateMonitor", "CalibrateMonitor", typeof(NavigationCommands));

        private static readonly RoutedUICommand _showTeamViewer = new RoutedUICommand("ShowTeamViewer", "ShowTeamViewer", typeof(NavigationCommands));
        private static readonly RoutedUICommand _showWindowsExplorer = new RoutedUICommand("ShowWindowsExplorer", "ShowWindowsExplorer", typeof(NavigationCommands));
        private static readonly RoutedUICommand _reconnectDataserver = new RoutedUICommand("ReconnectDataserver", "ReconnectDataserver", typeof(NavigationCommands));
        /// <summary>
        /// This command has no keyboard gesture, so it runs only when code executes it, for example
        /// when a barcode arrives, and any payload travels as the command parameter.
        /// </summary>
        private static readonly RoutedUICommand _barcodeReceived = new RoutedUICommand("BarcodeReceived", "BarcodeReceived", typeof(NavigationCommands));
        private static readonly RoutedUICommand _reelSetCustomerId = new RoutedUICommand("ReelSetCustomerId", "ReelSetCustomerId", typeof(NavigationCommands));

        /// <summary>
        /// Indicates whether the logged in user should be changed.
        /// </summary>
        public static RoutedUICommand ChangeUser
        {
            // Every property here returns the cached static instance and never creates a new one,
            // so repeated reads always give the same object.
            get { return _changeUser; }
        }

        /// <summary>
        /// Indicates whether the tooltips of the screen should be displayed.
        /// </summary>
        public static RoutedUICommand EnableTooltips
        {
            get { return _enableTooltips; }
        }

        /// <summary>
        /// Indicates whether the user guide shoud be displayed.
        /// </summary>
        public static RoutedUICommand ShowHelp
        {
            get { return _showHelp; }
        }

        /// <summary>
        /// Indicates whether the user guide shoud be removed.
        /// </summary>
        public static RoutedUICommand HideHelp
        {
            get { return _hideHelp; }
        }

        /// <summary>
        /// Indicates whether the TC view should be switched from reel map to
        /// alternating reel map/saturation chart view.
        /// </summary>
        public static RoutedUICommand SwitchTC
        {
            // The getter hands out the same instance on every read; the view switch itself is done
            // by whichever handler is bound to this command.
            get { return _switchTC; }
        }

        /// <summary>
        /// Indicates whether the edit subapp view should be displayed.
        /// </summary>
        public static RoutedUICommand SelectEditSubapp
        {
            get { return _selectEditSubapp; }
        }

        /// <summary>
        /// Indicates whether the rewind subapp view should be displayed.
        /// </summary>
        public static RoutedUICommand SelectRewindSubapp
        {
            get { return _selectRewindSubapp; }
        }

        /// <summary>
        /// Indicates whether the report subapp view should be displayed.
        /// </summary>
        public static RoutedUICommand SelectReportSubapp
        {
            get { return _selectReportSubapp; }
        }

        /// <summary>
        /// Indicates whether the protocol viewer subapp view should be displayed.
        /// </summary>
        public static RoutedUICommand SelectProtocolViewerSubapp
        {
            get { return _selectProtocolViewerSubapp; }
        }

        /// <summary>
        /// Indicates whether the reel admin subapp should be displayed.
        /// </summary>
        public static RoutedUICommand SelectReelAdminSubapp
        {
            get { return _selectReelAdminSubapp; }
        }

        /// <summary>
        /// Indicates wether the navigation from "Alle Rollen" to "Rolle Bearbeiten" is successful.
        /// </summary>
        public static RoutedUICommand ShowReelManagerInEditMode
        {
            get { return _showReelManagerInEditMode; }
        }

        /// <summary>
        /// The command is used to navigate from "Rolle Bearbeiten" to "Rollenfortschritt".
        /// </summary>
        public static RoutedUICommand ShowReelProtocolInEditMode
        {
            get { return _showReelProtocolInEditMode; }
        }

        /// <summary>
        /// Indicates whether navigation from "Alle Rollen" to "Rolle rewinden" is successful.
        /// </summary>
        public static RoutedUICommand ShowReelManagerInRewindMode
        {
            get { return _showReelManagerInRewindMode; }
        }

        /// <summary>
        /// Indicates whether navigation from "Alle Rollen" to "Rewinder" is successful.
        /// </summary>
        public static RoutedUICommand ShowRewinderInRewindMode
        {
            get { return _showRewinderInRewindMode; }
        }

        /// <summary>
        /// Indicates whether the "Alle Rollen" view need to be shown in report mode.
        /// </summary>
        public static RoutedUICommand ShowReelManagerInReportMode
        {
            get { return _showReelManagerInReportMode; }
        }

        /// <summary>
        /// Indicates whether the service view need to be shown in edit mode.
        /// </summary>
        public static RoutedUICommand ShowServiceInEditMode
        {
            get { return _showServiceInEditMode; }
        }

        /// <summary>
        /// Indicates whether the service view need to be shown in rewind mode.
        /// </summary>
        public static RoutedUICommand ShowServiceInRewindMode
        {
            get { return _showServiceInRewindMode; }
        }

        /// <summary>
        /// Indicates whether the service view need to be shown in report mode.
        /// </summary>
        public static RoutedUICommand ShowServiceInReportMode
        {
            get { return _showServiceInReportMode; }
        }

        /// <summary>
        /// The command is used to indicate whether the service view of the "Benutzerverwaltung" gets
        /// displayed (= switch service page view).
        /// </summary>
        public static RoutedUICommand ShowServicePageUsers
        {
            get { return _showServicePageUsers; }
        }

        /// <summary>
        /// The command is used to indicate whether the service view of the "Info" gets
        /// displayed (= switch service page view).
        /// </summary>
        public static RoutedUICommand ShowServicePageInfo
        {
            get { return _showServicePageInfo; }
        }

        /// <summary>
        /// The command is used to indicate whether the service view of the "TKM-Bearbeiten" gets
        /// displayed (= switch service page view).
        /// </summary>
        public static RoutedUICommand ShowServicePageSettings
        {
            get { return _showServicePageSettings; }
        }

        /// <summary>
        /// The command is used to indicate whether the service view of the "Rewinder" gets
        /// displayed (= switch service page view).
        /// </summary>
        public static RoutedUICommand ShowServicePageRewinder
        {
            get { return _showServicePageRewinder; }
        }

        /// <summary>
        /// The command is used to indicate whether the service view of the "Logging" gets
        /// displayed (= switch service page view).
        /// </summary>
        public static RoutedUICommand ShowServicePageLogging
        {
            get { return _showServicePageLogging; }
        }
        
        /// <summary>
        /// The command is used to indicate whether the service view of the "Report" gets
        /// displayed (= switch service page view).
        /// </summary>
        public static RoutedUICommand ShowServicePageReport
        {
            get { return _showServicePageReport; }
        }

        /// <summary>
        /// Indicates whether a reel has been selected in edit mode.
        /// </summary>
        public static RoutedUICommand ReelSelectedInEditMode
        {
            get { return _reelSelectedInEditMode; }
        }

        /// <summary>
        /// Indicates whether a reel has been selected in PDF report mode.
        /// </summary>
        public static RoutedUICommand ReelSelectedInPDFReportMode
        {
            get { return _reelSelectedInPDFReportMode; }
        }

        /// <summary>
        /// Indicates whether a reel has been selected in PDF label mode.
        /// </summary>
        public static RoutedUICommand ReelSelectedInPDFLabelMode
        {
            get { return _reelSelectedInPDFLabelMode; }
        }

        /// <summary>
        /// Indicates whether a reel has been selected in rewind mode.
        /// </summary>
        public static RoutedUICommand ReelSelectedInRewindMode
        {
            get { return _reelSelectedInRewindMode; }
        }

        /// <summary>
        /// Indicates whether a reel has been completed in edit mode.
        /// </summary>
        public static RoutedUICommand ReelCompletedInEditMode
        {
            get { return _reelCompletedInEditMode; }
        }

        /// <summary>
        /// Indicates whether a reel has been completed inrewind mode.
        /// </summary>
        public static RoutedUICommand ReelCompletedInRewindMode
        {
            get { return _reelCompletedInRewindMode; }
        }

        /// <summary>
        /// Indicates whether a reel has been completed in protocol viewer mode.
        /// </summary>
        public static RoutedUICommand ReelCompletedInProtocolViewerMode
        {
            get { return _reelCompletedInProtocolViewerMode; }
        }

        /// <summary>
        /// Indicates whether the defect list should be reloaded because one or more defects have been moved
        /// or finish has occured.
        /// </summary>
        public static RoutedUICommand ReelReloadAfterCut
        {
            get { return _reelReloadAfterCut; }
        }

        /// <summary>
        /// Indicates whether the reel should be reloaded after a direction turn.
        /// </summary>
        public static RoutedUICommand ReelReloadAfterDirectionTurn
        {
            get { return _reelReloadAfterDirectionTurn; }
        }

        /// <summary>
        /// Indicates if the customer id of the current reel should be changed.
        /// </summary>
        public static RoutedUICommand ReelSetCustomerId
        {
            get { return _reelSetCustomerId; }
        }

        /// <summary>
        /// Indicates whether the service parameters should be stored to the database.<br />
        /// The command is handled in the service control.</summary>
        public static RoutedUICommand ApplyServiceChanges
        {
            // This only exposes the command; the database write happens wherever a CommandBinding
            // for it is registered.
            get { return _applyServiceChanges; }
        }

        /// <summary>
        /// Indicates whether a PLC parameter within the rewinder service view has been changed.
        /// </summary>
        public static RoutedUICommand RewinderPLCParamChanged
        {
            get { return _rewinderPLCParamChanged; }
        }

        /// <summary>
        /// Indicates whether the navigation breadcrumbs should be changed.
        /// </summary>
        public static RoutedUICommand NavigationPath
        {
            get { return _navigationPath; }
        }

        /// <summary>
        /// The command is used to change the visiblity of the navigation path.
        /// </summary>
        public static RoutedUICommand NavigationPathVisible
        {
            get { return _navigationPathVisible; }
        }

        /// <summary>
        /// Indicates whether the deccfullToSlowParam has been changed
        /// </summary>
        public static RoutedUICommand PlcParamDeccFullToSlowEdit
        {
            get { return _plcParamDeccFullToSlowEdit; }
        }

        /// <summary>
        /// Indicates whether the deccSlowToStopParam has been changed
        /// </summary>
        public static RoutedUICommand PlcParamDeccSlowToStopEdit
        {
            get { return _plcParamDeccSlowToStopEdit; }
        }

        /// <summary>
        /// Indicates whether the blockmarkCountParam has been changed
        /// </summary>
        public static RoutedUICommand PlcParamBlockmarkCountEdit
        {
            get { return _plcParamBlockmarkCountEdit; }
        }

        /// <summary>
        /// Indicates whether the selected reel should be deleted
        /// </summary>
        public static RoutedUICommand SetReelDeleted
        {
            get { return _setReelDeleted; }
        }

        /// <summary>
        /// Indicates whether the deleted reel restored
        /// </summary>
        public static RoutedUICommand SetReelRestore
        {
            get { return _setReelRestore; }
        }

        /// <summary>
        /// Indicates whether the user has agreed to shutdown the system
        /// </summary>
        public static RoutedUICommand Shutdown
        {
            // Executing this command does nothing unless a CommandBinding for it is found along
            // the routed path from the element that raised it.
            get { return _shutdown; }
        }

        /// <summary>
        /// Used to determine if the calibrate monitor-worker should be stopped
        /// </summary>
        public static RoutedUICommand CalibrateMonitor
        {
            get { return _calibrateMonitor; }
        }

        /// <summary>
        /// Called to show TeamViewer.
        /// </summary>
        public static RoutedUICommand ShowTeamViewer
        {
            get { return _showTeamViewer; }
        }

        /// <summary>
        /// Called to show Windows explorer.
        /// </summary>
        public static RoutedUICommand ShowWindowsExplorer
        {
            get { return _showWindowsExplorer; }
        }

        /// <summary>
        /// Called to reconnect to the dataserver.
        /// </summary>
        public static RoutedUICommand ReconnectDataserver
        {
            get { return _reconnectDataserver; }
        }

        /// <summary>
        /// Called when a barcode has been received.
        /// </summary>
        public static RoutedUICommand BarcodeReceived
        {
            get { return _barcodeReceived; }
        }
    }
}
