/*
 * Serializable lane description with internal constructors that build lanes either from a start
 * and widths or from per-lane use sets.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace SyraTro.Reel
{
    [DataContract]
    public class ChangeableLanesDescData : LanesDescData
    {
        internal ChangeableLanesDescData(double startX, double[] indWidth) : base(startX, indWidth) { }
        internal ChangeableLanesDescData(Dictionary<string, IndividualUseDescData>[] assignedUses) : base(assignedUses) { }
    }
}
