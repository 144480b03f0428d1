using System;
using System.Collections.Generic;
using System.Linq;

namespace SyraTro.Reel
{
    /// <summary>
    /// The reel accesses open on one order, keyed by the opened reel data id. A protocol open for
    /// writing is open for nobody else; a protocol open for reading may be read by others.
    /// </summary>
    public class OpenReelAccessHandle
    {
        private readonly Dictionary<string, OpenReelAccess> accesses = new Dictionary<string, OpenReelAccess>();
        private readonly Dictionary<string, bool> writeAccesses = new Dictionary<string, bool>();

        public bool Add(string id, Dictionary<string, ProtocolLocationData> protLocs, string[] reels, ProcessStepOp step, bool writeAccess)
        {
            lock (accesses)
            {
                if (string.IsNullOrEmpty(id) || accesses.ContainsKey(id))
                    return false;
                if (!ReelProtDataAccessOk(protLocs == null ? new List<string>() : protLocs.Keys.ToList(), writeAccess))
                    return false;
                accesses.Add(id, new OpenReelAccess(protLocs, reels, step));
                writeAccesses.Add(id, writeAccess);
                return true;
            }
        }

        public void Save(string id, AllProdProtocolDataAccess protData)
        {
            lock (accesses)
            {
                if (id != null && accesses.ContainsKey(id))
                    accesses[id].Save(protData);
            }
        }

        public void Close(string id)
        {
            lock (accesses)
            {
                if (id != null)
                {
                    accesses.Remove(id);
                    writeAccesses.Remove(id);
                }
            }
        }

        public void Close()
        {
            lock (accesses)
            {
                accesses.Clear();
                writeAccesses.Clear();
            }
        }

        public string[] ReelsInvolved(string id)
        {
            lock (accesses)
            {
                return (id != null && accesses.ContainsKey(id)) ? accesses[id].ReelsInvolved : null;
            }
        }

        public ProcessStepOp Step(string id)
        {
            lock (accesses)
            {
                return (id != null && accesses.ContainsKey(id)) ? accesses[id].Step : null;
            }
        }

        /// <summary>
        /// Whether the protocols may be opened: for writing when no access holds any of them, for
        /// reading when no access holds one of them for writing.
        /// </summary>
        public bool ReelProtDataAccessOk(List<string> protIds, bool writeAccess)
        {
            lock (accesses)
            {
                if (protIds == null)
                    return false;
                foreach (KeyValuePair<string, OpenReelAccess> kvp in accesses)
                {
                    if ((writeAccess || writeAccesses[kvp.Key]) && kvp.Value.ProtsInvolved.Intersect(protIds).Any())
                        return false;
                }
                return true;
            }
        }

        public bool IsEmpty()
        {
            lock (accesses)
            {
                return accesses.Count == 0;
            }
        }
    }
}
