/*
 * Exposes the base lane collection's ReplaceWith and SetStatus as public members, passing each
 * call and its boolean result straight through to LanesData. Construction likewise hands all its
 * arguments to the base.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace SyraTro.Reel
{
    [DataContract]
    public class ChangeableLanesData : LanesData
    {
        public ChangeableLanesData(LanesDescData src, UsesData allUses, ProtocolFormatPositionAccessData posAccess) : base(src, allUses, posAccess)
        {
        }

        public bool ReplaceWith(List<double[]> coordlist)
        {
            return base.ReplaceWith(coordlist);
        }

        public bool SetStatus(string laneId, UseAreaStatusData.LStatus newStatus)
        {
            return (base.SetStatus(laneId, newStatus));
        }
    }
}
