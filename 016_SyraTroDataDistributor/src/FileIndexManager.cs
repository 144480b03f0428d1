namespace SyraTro.Data.Distributor
{
    /// <summary>
    /// Names used for folders in the data area.
    /// </summary>
    internal static class FileIndexManager
    {
        /// <summary>
        /// Appended to an order folder's path: the order folder is renamed to this sibling before
        /// it is deleted.
        /// </summary>
        internal const string DeletedSubdir = "_DELETED";
    }
}
