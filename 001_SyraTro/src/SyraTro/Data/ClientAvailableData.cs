using System.Collections.Generic;

namespace SyraTro.Data
{
    /// <summary>
    /// Class for getting all reels available to this client
    /// </summary>
    public class ClientAvailableData : Dictionary<string, AvailableOrderReelData>
    {
        public ClientAvailableData() : base()
        {

        }
    }

    /// <summary>
    /// Class for getting all reels available to this client, Original source to report back
    /// </summary>
    public class OrigReelClientAvailableData : Dictionary<string, AvailableOrderReelData>
    {
        public OrigReelClientAvailableData() : base()
        {

        }
    }
}
