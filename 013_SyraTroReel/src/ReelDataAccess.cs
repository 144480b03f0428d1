/*
 * Bundles the production protocol map, the reel map and a use description set into one data
 * contract so they serialize together; each accessor returns the held instance, not a copy.
 */
using System.Runtime.Serialization;
using System.Linq;

using SyraTro.Logging;
using SyraTro.Reel.XReelProtocol;

namespace SyraTro.Reel
{
    [DataContract]
    [KnownType(typeof(XReelDefData))]
    [KnownType(typeof(XUseDescriptionSet))]
    public class ReelDataAccess
    {
        [DataMember]
        private AllProdProtocolDataAccess protData = null;
        [DataMember]
        private AllReelDataAccess reelAccess = null;
        [DataMember]
        private UseDescriptionSet usesLanes = null;

        public ReelDataAccess(AllProdProtocolDataAccess newProtData, AllReelDataAccess newReelAccess,
            UseDescriptionSet newUsesLanes)
        {
            protData = newProtData;
            reelAccess = newReelAccess;
            usesLanes = newUsesLanes;
        }
        public AllProdProtocolDataAccess ProtData()
        {
            return protData;
        }
        public AllReelDataAccess ReelAccess()
        {
            return reelAccess;
        }
        public System.Collections.Generic.List<string> ReelIds()
        {
            if (reelAccess != null)
            {
                // Copies the keys into a new list, so changing that list does not alter the
                // dictionary; the result is null when no reel map was given.
                return reelAccess.Keys.ToList();
            }
            return null;
        }
        public UseDescriptionSet UsesLanes()
        {
            return usesLanes;
        }

    }
}
