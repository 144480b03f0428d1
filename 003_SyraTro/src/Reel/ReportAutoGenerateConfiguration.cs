/*
 * Holds the settings for generating a report automatically: the station and content configuration
 * it refers to, the viewer and generation flags, and an optional copy target path. The copy
 * constructor duplicates all six values and requires a non-null src.
 */
namespace SyraTro.Reel
{
    public class ReportAutoGenerateConfiguration
    {
        public ReportAutoGenerateConfiguration()
        {
        }

        public ReportAutoGenerateConfiguration(ReportAutoGenerateConfiguration src)
        {
            OriginStationId = src.OriginStationId;
            ContentConfigId = src.ContentConfigId;
            ReportJustGeneration = src.ReportJustGeneration;
            OpenViewer = src.OpenViewer;

            EnableFileCopy = src.EnableFileCopy;
            FileCopyPath = src.FileCopyPath;
        }


        public string OriginStationId { get; set; }
        public string ContentConfigId { get; set; }
        public bool ReportJustGeneration { get; set; }
        public bool OpenViewer { get; set; }

        public bool EnableFileCopy { get; set; }
        public string FileCopyPath { get; set; }
    }
}
