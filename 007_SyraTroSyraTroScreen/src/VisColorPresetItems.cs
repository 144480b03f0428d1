namespace SyraTro.SyraTroScreen
{
    /// <summary>
    /// Preset visualisation colours, given to the defect detail view as a one-entry colour
    /// (an index into the presets, unlike the three RGB entries of a defect class colour).
    /// </summary>
    public static class VisColorPresetItems
    {
        public const ushort RED = 1;
        public const ushort BLUE = 3;
    }
}
