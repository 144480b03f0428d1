/*
 * Holds the four report-wide text settings (language key, unit, date format and time format) as
 * plain settable properties.
 */
namespace SyraTro.Reel
{
    public class GeneralReportContentConfiguration
    {
        public GeneralReportContentConfiguration()
        {            
        }


        public string ReportLanguageKey { get; set; }
        public string ReportUnit { get; set; }
        public string ReportDateFormat { get; set; }
        public string ReportTimeFormat { get; set; }

    }
}
