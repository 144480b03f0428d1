using SyraTro.Placement;
using static SyraTro.SyraTroScreen.ReelCutDlg;

namespace SyraTro.SyraTroScreen
{
    /// <summary>
    /// Keys of the rewind work area's texts in the language dictionary: each value is the key.
    /// </summary>
    public static class TextId
    {
        public const string TXT_ID__CannotCreateMotorPlacement = "TXT_ID__CannotCreateMotorPlacement";
        public const string TXT_ID__CannotLoadMotorPlacement = "TXT_ID__CannotLoadMotorPlacement";
        public const string TXT_ID__MarkmeterCut = "TXT_ID__MarkmeterCut";
        public const string TXT_ID__NoCut = "TXT_ID__NoCut";
        public const string TXT_ID__REWINDING = "TXT_ID__REWINDING";
        public const string TXT_ID__ReelMotorSpeedOverflow = "TXT_ID__ReelMotorSpeedOverflow";
        public const string TXT_ID__SkipDefect = "TXT_ID__SkipDefect";
        public const string TXT_ID__WrongMachineConfiguration = "TXT_ID__WrongMachineConfiguration";
    }

    /// <summary>
    /// Common values of the rewind work area.
    /// </summary>
    public static class Const
    {
        /// <summary>No position (positions on the reel are never negative).</summary>
        public const double UNDEF = -1.0;
        /// <summary>Separates a message from its detail in message boxes.</summary>
        public const string FORMAT_LINE = "\r\n";
        public const string LOGGING_METHOD__REWINDING = "Rewinding";
        public const string LOGGING_TEXT__PLACEENGINE_NOT_ACTIVE = "The placement engine is not active.";
        public const string LOGGING_TEXT__LOCKED_PLACEMENT = "The placement is locked by another operation.";
    }

    /// <summary>
    /// The slots of the context array sent with RewinderPLCParamChanged (in the order the title
    /// bar reads them), and the settings that show the cut and lane-cut buttons.
    /// </summary>
    public static class PlacementConst
    {
        public const int RESULT_CONTEXT_FULLTOSLOW__POS = 0;
        public const int RESULT_CONTEXT_FULLTOSLOW__UNIT = 1;
        public const int RESULT_CONTEXT_SLOWTOSTOP__POS = 2;
        public const int RESULT_CONTEXT_SLOWTOSTOP__UNIT = 3;
        public const int RESULT_CONTEXT_BLOCKMARK_COUNT = 4;
        public const int RESULT_CONTEXT_COUNT = 5;

        /// <summary>Cut areas cut at their stops (PlaceControl.ActivateCut stops at the area).</summary>
        public const CutAreaHandlingMode PLACEMENT_CUT_ONLY_RECT_ACTIVE = CutAreaHandlingMode.Sync;
        /// <summary>Free cuts at the marker position, set by the operator (asynchronous).</summary>
        public const CutAreaHandlingMode PLACEMENT_CUT_ONLY_MACU_ACTIVE = CutAreaHandlingMode.AsyncActivity;
        /// <summary>Both: asynchronous cuts, handled at the area stop before the cut.</summary>
        public const CutAreaHandlingMode PLACEMENT_CUT_BOTH_ACTIVE = CutAreaHandlingMode.AsyncBeforeCut;

        /// <summary>The lane-cut dialog is opened with its button.</summary>
        public const ReelCutDlgShowMode ENABLED = ReelCutDlgShowMode.WithButton;
    }
}
