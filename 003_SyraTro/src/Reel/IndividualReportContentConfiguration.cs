/*
 * Describes how a single report's page is laid out and which of its sections are printed, using
 * settable strings, flags and enums. The parameterless constructor sets empty page strings, a
 * default paper unit, a default reel direction and big detail images, while every flag starts
 * false. The copy constructor duplicates each property one by one, and ReportContentConfiguration
 * relies on it to take over the individual settings.
 */
namespace SyraTro.Reel
{
    public class IndividualReportContentConfiguration
    {
        /// <summary>
        /// Chooses how defect detail images are shown; none is the first member, so it is also the
        /// value an unset property holds.
        /// </summary>
        public enum ReportDetailImagesType
        {
            none,
            standard,
            big,
            undef,
            Simple
        }


        public IndividualReportContentConfiguration()
        {
            PaperHeight = "";
            PaperWidth = "";
            PaperUnit = Report.paperUnit_default;
            PaperMarginTopBottom = "";
            PaperMarginLeftRight = "";

            ReportReelDirectionMode = ReelData.ReelDirectionMode.TopCenterInSpoolOut;
            ReportDetailImages = ReportDetailImagesType.big;
        }

        /// <summary>
        /// Copies all 27 properties, so a property added to the class must also be copied here or
        /// it is lost when the combined configuration is built. With a null cp nothing is set:
        /// strings stay null, flags false and enums at value zero, not at the parameterless
        /// constructor's defaults.
        /// </summary>
        public IndividualReportContentConfiguration(IndividualReportContentConfiguration cp)
        {
            if(cp != null)
            {
                PaperHeight = cp.PaperHeight;
                PaperWidth = cp.PaperWidth;
                PaperUnit = cp.PaperUnit;
                PaperMarginTopBottom = cp.PaperMarginTopBottom;
                PaperMarginLeftRight = cp.PaperMarginLeftRight;
                PrintNoHeader = cp.PrintNoHeader;
                PrintNoFooter = cp.PrintNoFooter;
                ReportReelDirectionMode = cp.ReportReelDirectionMode;

                ReportOrderData = cp.ReportOrderData;
                ReportNoFormatLength = cp.ReportNoFormatLength;
                ReportRefImage = cp.ReportRefImage;
                ReportProduction = cp.ReportProduction;
                ReportLastStepProduction = cp.ReportLastStepProduction;
                ReportStatistics = cp.ReportStatistics;
                ReportLaneMaps = cp.ReportLaneMaps;

                ReportReelId = cp.ReportReelId;
                ReportReelBarcodeId = cp.ReportReelBarcodeId;
                ReportReelProduction = cp.ReportReelProduction;
                ReportReelStatistics = cp.ReportReelStatistics;
                ReportReelMap = cp.ReportReelMap;
                ReportReelTable = cp.ReportReelTable;
                ReportReelMarkers = cp.ReportReelMarkers;
                ReportReelSettings = cp.ReportReelSettings;

                ReportDetailImages = cp.ReportDetailImages;
                ReportDefectTime = cp.ReportDefectTime;

                ReportIsUsesStatistics = cp.ReportIsUsesStatistics;
                ReportClassesStatistics = cp.ReportClassesStatistics;
            }
        }


        /// <summary>
        /// Page size and margin values are kept as text, not numbers, and the parameterless
        /// constructor starts them empty.
        /// </summary>
        public string PaperHeight { get; set; }
        public string PaperWidth { get; set; }
        public string PaperUnit { get; set; }
        public string PaperMarginTopBottom { get; set; }
        public string PaperMarginLeftRight { get; set; }
        public bool PrintNoHeader { get; set; }
        public bool PrintNoFooter { get; set; }
        public ReelData.ReelDirectionMode ReportReelDirectionMode { get; set; }

        public bool ReportOrderData { get; set; }
        public bool ReportNoFormatLength { get; set; }        
        public bool ReportRefImage { get; set; }
        public bool ReportProduction { get; set; }
        public bool ReportStatistics { get; set; }
        public bool ReportLaneMaps { get; set; }

        public bool ReportReelId { get; set; }
        public bool ReportReelBarcodeId { get; set; }
        public bool ReportReelProduction { get; set; }
        public bool ReportReelStatistics { get; set; }
        public bool ReportReelMap { get; set; }
        public bool ReportReelTable { get; set; }
        public bool ReportReelMarkers { get; set; }
        public bool ReportReelSettings { get; set; }

        public ReportDetailImagesType ReportDetailImages { get; set; }
        public bool ReportDefectTime { get; set; }
        public bool ReportLastStepProduction { get; set; }

        public bool ReportIsUsesStatistics { get; set; }
        public bool ReportClassesStatistics { get; set; }
    }
}
