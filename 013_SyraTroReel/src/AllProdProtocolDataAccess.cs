using System.Collections.Generic;

namespace SyraTro.Reel
{
    /// <summary>
    /// Keyed by string; the key meaning is set by the callers.
    /// </summary>
    public class AllProdProtocolDataAccess : Dictionary<string, ProdProtocolData>
    {
        // Holds all relevant data concerning all production protocols linked to a Reel
        public AllProdProtocolDataAccess()
        {
        }
    }
}
