namespace SyraTro.Global
{
    /// <summary>
    /// Application settings read by the reel statistics.
    /// </summary>
    internal static class settings
    {
        private static readonly StatisticModuleSettings statisticModuleSection = new StatisticModuleSettings();

        internal static StatisticModuleSettings StatisticModuleSection
        {
            get { return statisticModuleSection; }
        }
    }

    /// <summary>
    /// Statistic module settings: how defect positions are placed in a format, and whether cuts on
    /// maculature enlarge the statistics areas.
    /// </summary>
    internal sealed class StatisticModuleSettings
    {
        internal int PosInFormatMode { get; set; } = (int)SyraTro.Reel.ReelData.PosInFormatMode.FormatStart;

        internal bool IsUsingCutsOnMacuToIncreaseStatisticsAreas { get; set; } = false;
    }
}
