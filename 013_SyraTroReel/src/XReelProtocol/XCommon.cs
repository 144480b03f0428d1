namespace SyraTro.Reel.XReelProtocol
{
    /// <summary>
    /// Names shared by the protocol readers.
    /// </summary>
    internal static class XCommon
    {
        /// <summary>
        /// Spectral colour measure names (the opmeas attribute values).
        /// </summary>
        internal static class XMeasureNames
        {
            internal const string SpectralColorOpmeasTField = "Tfield";
            internal const string SpectralColorOpmeasTWeight = "TWeight";
        }

        /// <summary>
        /// Element names of edit operations.
        /// </summary>
        internal static class XEditOperationNames
        {
            internal const string SetStatusEdit = "SetStatusEdit";
        }
    }
}
