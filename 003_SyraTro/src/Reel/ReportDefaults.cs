namespace SyraTro.Reel
{
    /// <summary>
    /// Report defaults.
    /// </summary>
    public static class Report
    {
        public const string paperUnit_default = "mm";
    }

    /// <summary>
    /// Folders of the report language files (ReportLang_KEY.xaml) and of the customer's own
    /// translations, relative to the working folder.
    /// </summary>
    public static class Paths
    {
        public static string LanguageFileDirectory = "Language";
        public static string CustomerSpecificDataDirectory = "CustomerSpecificData";
    }
}
