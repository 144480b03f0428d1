namespace SyraTro.Data.Query.DataQuerySettings
{
    /// <summary>
    /// Settings of the data query. RetryFail is the connection state reported when the server
    /// announces that it is going away: not connected, so the status timer reconnects.
    /// </summary>
    internal sealed class DataQuerySettings
    {
        internal static readonly DataQuerySettings dataQuerySettings = new DataQuerySettings();

        public bool RetryFail { get { return false; } }
    }
}
