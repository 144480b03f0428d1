/*
 * Holds one named data server address, an IP string and a port, as read from or written to the
 * query configuration.
 */
namespace SyraTro.Data.Query
{
    public class DataServerLocationInfo
    {
        public DataServerLocationInfo(string name, string ip, int port)
        {
            Name = name;
            IP = ip;
            Port = port;
        }
        public string Name { get; set; }
        public string IP { get; set; }
        public int Port { get; set; }
    }
}
