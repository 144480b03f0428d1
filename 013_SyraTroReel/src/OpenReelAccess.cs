/*
 * Holds the protocol locations, reel ids and process step given at construction, and hands back
 * those same references through its getters. Save writes each held protocol back through a
 * matching entry in a protocol data collection.
 */
using System;
using System.Collections.Generic;

namespace SyraTro.Reel
{
    internal class OpenReelAccess
    {
        private Dictionary<String, ProtocolLocationData> protLocs;
        private String[] reelsInvolved;
        private ProcessStepOp step;

        internal OpenReelAccess(Dictionary<String, ProtocolLocationData> protsInvolved, String[] reelIds, ProcessStepOp currStep)
        {
            protLocs = protsInvolved;
            reelsInvolved = reelIds;
            step = currStep;
        }

        /// <summary>
        /// Builds a new list of the location keys on every call, empty rather than null when no map
        /// was given.
        /// </summary>
        internal List<String> ProtsInvolved
        {
            get
            {
                List<String> retVal = new List<string>();

                if (protLocs != null)
                {
                    foreach (String protKey in protLocs.Keys)
                        retVal.Add(protKey);
                }

                return retVal;
            }
        }

        internal Dictionary<String, ProtocolLocationData> ProtLocsInvolved
        {
            get
            {
                return (protLocs);
            }
        }
        
        internal String[] ReelsInvolved
        {
            get
            {
                return (reelsInvolved);
            }
        }
        
        internal ProcessStepOp Step
        {
            get
            {
                return (step);
            }
        }

        /// <summary>
        /// Keys missing from protData are skipped. An entry whose own location is valid saves with
        /// no argument; otherwise it is given the location stored here.
        /// </summary>
        internal void Save(AllProdProtocolDataAccess protData)
        {
            if (protLocs != null)
            {
                foreach (KeyValuePair<String, ProtocolLocationData> kvp in protLocs)
                {
                    if (protData.ContainsKey(kvp.Key))
                    {
                        if (protData[kvp.Key].IsLocValid())
                            protData[kvp.Key].Save();
                        else
                            protData[kvp.Key].Save(kvp.Value);
                    }
                }
            }
        }
    }
}
