namespace SyraTro.Reel.Properties
{
    /// <summary>XML names of the SIS module data.</summary>
    internal static class Resources
    {
        internal const string ClipTag = "Clip";
        internal const string RefTag = "Ref";
        internal const string SensValXmlLabel = "SensVal";
        internal const string ParamTreshLabel = "ParamTresh";
    }

    /// <summary>Settings of the SIS and measure data readers.</summary>
    internal sealed class Settings
    {
        private static readonly Settings defaultInstance = new Settings();

        internal static Settings Default
        {
            get { return defaultInstance; }
        }

        /// <summary>Whether the date and time of a measure are expected in the element (as for the RLM data).</summary>
        internal bool PREFER_CONTROLLER_TIMEZONE_INFORMATION
        {
            get { return true; }
        }

        /// <summary>Whether a measure's format is the largest format (as for the RLM data).</summary>
        internal bool END_INTERVAL_BEHAVIOR
        {
            get { return true; }
        }
    }
}
