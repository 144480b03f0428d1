namespace SyraTro.Data.Distributor.Properties
{
    /// <summary>
    /// Message texts of the data server.
    /// </summary>
    internal static class Resources
    {
        internal const string MINFO_Client_HasCheckedOutForActiveConnection = "Client {0} has checked for an active connection";

        internal const string MWARN_GetOrderFileForPathIdMoreThanOneRootPath = "GetOrderFileForPathId: more than one data root path, the first one is used";
    }
}
