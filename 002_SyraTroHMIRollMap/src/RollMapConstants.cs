namespace SyraTro.HMI.RollMap
{
    /// <summary>
    /// Constants of the HMI controls: resource keys the host supplies, and display sizes.
    /// </summary>
    public static class HMIConstants
    {
        /// <summary>Starting mode of the reel status bar: not 0 shows statistics.</summary>
        public const int USE_STATISTICS_IN_REEL_STATUS_BAR = 0;

        public const string RESOURCE_REELSTATUSCTRL_COMPLETE = "ReelStatusCtrl_Complete";
        public const string RESOURCE_REELSTATUSCTRL_COMPLETE_OPT10_EFFICIENCY = "ReelStatusCtrl_CompleteOpt10Efficiency";
        public const string RESOURCE_REELSTATUSCTRL_EFFICIENCY = "ReelStatusCtrl_Efficiency";
        public const string RESOURCE_REELSTATUSCTRL_ACTIVE_UNMARKED_GOOD = "ReelStatusCtrl_ActiveUnmarkedGood";

        /// <summary>Padding in pixels around a place area.</summary>
        public const double DISPLAY_PLACEAREA_SIZE = 10;
    }

    /// <summary>
    /// Keys of special areas in the maculature item list.
    /// </summary>
    public static class SpecialAreaTabColumns
    {
        /// <summary>Key of the temporary waste section of a running cut.</summary>
        public const string VSTR_MACUTMP = "MacuTmp";
    }

    /// <summary>
    /// Resource keys of the texts the host supplies.
    /// </summary>
    public static class Localization
    {
        public static class Strings
        {
            public const string STR_MARKER_POS_IN_CMD = "STR_MARKER_POS_IN_CMD";
            public const string STR_MARKER_TIME = "STR_MARKER_TIME";
            public const string STR_MARKER_USER = "STR_MARKER_USER";
            public const string STR_MARKER_SWITCHVALUE = "STR_MARKER_SWITCHVALUE";
            public const string STR_MARKER_STATUSVALUE = "STR_MARKER_STATUSVALUE";
            public const string STR_MARKER_IMAGEINFO = "STR_MARKER_IMAGEINFO";
        }
    }

    /// <summary>
    /// Layout numbers of the roll map (pixels, counts and factors).
    /// </summary>
    public static class MainParameterNr
    {
        public static class Default
        {
            public static class Scale
            {
                /// <summary>Number of gaps between the first and the last scale line.</summary>
                public const int NoOfScaleDist = 10;
                public const int NoOfScaleLines = NoOfScaleDist + 1;
                public const int DistBetweenScaleLinesInNo = 1;
                public const int NoOfScaleText = NoOfScaleDist;
                public const int DistanceBetweenScaleTextInNo = 2;
                public const double StrokeThicknessScaleLines = 1;
                public const double Y1ScaleLines = 0;
                /// <summary>Line end as a part of the scale height.</summary>
                public const double Y2ScaleLines = 0.4;
                /// <summary>Text top as a part of the scale height.</summary>
                public const double ScaleTextPosY = 0.4;
                /// <summary>Zoom range (in base units) above which positions are shown with fewer digits.</summary>
                public const double ZoomHeightLimit = 10;
                public const int RoundScalePositionSmall = 0;
                public const int RoundScalePositionBig = 2;
                public const double DistTextBorderX = 20;
                public const double DistTextBorderXHalf = DistTextBorderX / 2;
            }

            public static class Lanes
            {
                public const double LimitMinDisplayCoordWith = 1;
                public const double LimitMinDisplayCoordHeight = 1;
            }

            public static class LanesUi
            {
                public const double CheckBoxHeight = 20;
                public const double PaddingLeft = 0;
                public const double PaddingTop = 0;
                public const double PaddingRight = 0;
                public const double PaddingBottom = 0;
                public const double ScaleTransformX = 1;
                public const double ScaleTransformY = 1;
                /// <summary>(Top + Bottom) / DistanceLane is the middle of the lane.</summary>
                public const double DistanceLane = 2;
                /// <summary>Height / HeightCalcValue centres a checkbox or label on the lane.</summary>
                public const double HeightCalcValue = 2;
                public const double SetRight = 0;
                public const double SetLeft = 0;
                public const bool LabelFocusable = false;
                public const double LabelHeight = 20;
                public const double LabelPadding = 0;
            }

            public static class UI
            {
                public const double UpdateStatsTotalOverCanvas = 0;
                public const double UpdateStatsLaneRollMapHeight = 0;
                public const double UpdateStatsLaneCanvasHeight = 0;
            }
        }
    }
}

namespace SyraTro.HMI.RollMap
{
    /// <summary>
    /// How the parameters of a mask range changed, as the status strip asks it.
    /// </summary>
    public static class ChangeMode
    {
        public const SyraTro.Reel.InspectionParams.RangeDataChange DefaultUnchanged = SyraTro.Reel.InspectionParams.RangeDataChange.NOCHANGE;
        public const SyraTro.Reel.InspectionParams.RangeDataChange DefaultChanged = SyraTro.Reel.InspectionParams.RangeDataChange.APPLY;
        public const SyraTro.Reel.InspectionParams.RangeDataChange DeleteOverdetection = SyraTro.Reel.InspectionParams.RangeDataChange.DELETE;
    }

    /// <summary>
    /// Names of the sensitivity setting fields.
    /// </summary>
    public static class SettingFields
    {
        /// <summary>The length setting.</summary>
        public const string Len = "Len";
    }
}
