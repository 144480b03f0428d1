namespace SyraTro.Data.Query
{
    /// <summary>
    /// One queued automatic report: the reel and layout to print, and where a copy goes.
    /// onGoing marks the single entry whose generation is running.
    /// </summary>
    internal class ReportGenerationStore
    {
        public string orderId;
        public string orderNumber;
        public string reelId;
        public string customerReelId;
        public string contentId;
        public bool openViewer;
        public bool enableFileCopy;
        public string fileCopyGeneralPath;
        public bool onGoing;
    }
}
