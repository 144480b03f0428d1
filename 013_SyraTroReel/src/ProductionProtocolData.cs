/*
 * Keeps protocol locations in a dictionary keyed by id. It answers whether a location is already
 * present by comparing contents, and hands out a location by id after having it extract its files.
 */
using System.Collections.Generic;


namespace SyraTro.Reel
{
    public class ProductionProtocolData
    {
        protected Dictionary<string, ProtocolLocationData> protocols;

        protected ProductionProtocolData()
        {
            this.protocols = new Dictionary<string, ProtocolLocationData> ();
        }
        protected ProductionProtocolData(ProductionProtocolData src) :
            this ()
        {
            if (src != null)
            {
                if (src.protocols != null)
                {
                    // The keys come from another dictionary, so they are unique and Add cannot
                    // meet a duplicate.
                    foreach (KeyValuePair<string, ProtocolLocationData> item in src.protocols)
                    {
                        this.protocols.Add(item.Key, item.Value);
                    }
                }
            }
        }
        public bool IsAlreadyIn(string packageName, string packageLoc)
        {
            if (this.protocols != null)
            {
                // The lookup scans the values and compares by content, ignoring the keys, so its
                // cost grows with the number of protocols.
                foreach (ProtocolLocationData prot in this.protocols.Values)
                {
                    if (prot.IsEqual(packageName, packageLoc))
                    {
                        return true;
                    }

                }
            }
            return false;
        }
        public bool IsAlreadyIn(ProtocolLocationData testLoc)
        {
            if (this.protocols != null)
            {
                foreach (ProtocolLocationData prot in this.protocols.Values)
                {
                    if (prot.IsEqual(testLoc))
                    {
                        return true;
                    }

                }
            }
            return false;
        }
        public ProtocolLocationData GetProtocolLocation(string id)
        {
            if (this.protocols != null)
            {
                // An unknown id yields null, and a known id whose entry is null returns that null
                // without extraction. ExtractFiles runs on every successful call, not only the
                // first.
                if (this.protocols.ContainsKey(id))
                {
                    if (this.protocols[id] != null)
                    {
                        this.protocols[id].ExtractFiles();
                    }
                    return this.protocols[id];
                }
            }
            return null;
        }
    }
}
