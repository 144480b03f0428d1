using System.IO;

namespace SyraTro.Reel
{
    /// <summary>
    /// An order protocol file opened with full access. A missing or empty file starts a new
    /// protocol. Save and CloseCancelCloseReels write the file back when its content changed.
    /// </summary>
    public class OrderProtocolHandle : OrderProtocolFullAccess
    {
        private readonly string orderProtocolFile;
        private string savedXml;

        public OrderProtocolHandle(string orderProtocolFile, string orderProtSchema)
        {
            this.orderProtocolFile = Path.GetFullPath(orderProtocolFile);
            using (FileStream stream = new FileStream(this.orderProtocolFile, FileMode.OpenOrCreate, FileAccess.Read, FileShare.ReadWrite))
            {
                LoadProtocol(this.orderProtocolFile, stream, orderProtSchema);
            }
            if (new FileInfo(this.orderProtocolFile).Length > 0)
                savedXml = orderProtocol.XmlText;
        }

        /// <summary>
        /// Writes the protocol with its pending lane and cut pattern edits; an unchanged protocol
        /// leaves the file untouched.
        /// </summary>
        public void Save()
        {
            if (orderProtocol == null)
                return;
            UpdateProt();
            string xml = orderProtocol.XmlText;
            if (xml == null || xml == savedXml)
                return;
            using (FileStream stream = new FileStream(orderProtocolFile, FileMode.Create, FileAccess.Write, FileShare.Read))
            {
                orderProtocol.Save(stream);
            }
            savedXml = xml;
        }

        /// <summary>
        /// Cancels every open reel access, then saves the protocol.
        /// </summary>
        public void CloseCancelCloseReels()
        {
            CancelCloseReels();
            Save();
        }
    }
}
