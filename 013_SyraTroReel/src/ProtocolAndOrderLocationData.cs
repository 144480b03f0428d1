/*
 * Extends ProtocolLocationData with one serialized field that records where the protocol sits
 * within the order.
 */
using System;
using System.Runtime.Serialization;

namespace SyraTro.Reel
{
    [DataContract]
    public class ProtocolAndOrderLocationData : ProtocolLocationData
    {
        [DataMember]
        protected String protLocInOrder;

        protected ProtocolAndOrderLocationData()
            : base()
        {
        }

        public ProtocolAndOrderLocationData(String protPackage, String origProtLoc, String workingProtLoc, String protInOrder)
            : base(protPackage, origProtLoc, workingProtLoc)
        {
            protLocInOrder = protInOrder;
        }

        /// <summary>
        /// The base copy runs first; a null source leaves protLocInOrder unset.
        /// </summary>
        protected ProtocolAndOrderLocationData(ProtocolAndOrderLocationData cp) : base(cp)
        {
            if (cp != null)
            {
                protLocInOrder = cp.protLocInOrder;
            }
        }
    }
}
