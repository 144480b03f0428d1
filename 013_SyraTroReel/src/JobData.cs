/*
 * Holds a job's customer, name and format, copies the format deeply and exposes it either as the
 * plain Format or adapted to a width. Its compatibility check defers to the format and treats a
 * changed customer or name as a difference that never blocks.
 */
using System.Runtime.Serialization;


namespace SyraTro.Reel
{
    [DataContract]
    public class JobData
    {
        [DataMember]
        protected string customer;
        [DataMember]
        protected string name;
        [DataMember]
        protected FormatData formatInfo;
 
        protected JobData()
        {
        }

        internal JobData(JobData src)
        {
            if (src != null)
            {
                this.customer = src.customer;
                this.name = src.name;

                this.formatInfo = new FormatData(src.formatInfo);
            }
        }

        // serializing ...
        [DataMember]
        public string Customer
        {
            get { return this.customer; }
            private set { }
        }

        [DataMember]
        public string Name
        {
            get { return this.name; }
            private set { }
        }

        [DataMember]
        public string LengthUnit
        {
            // Delegates to the format, so formatInfo must be set.
            get { return this.formatInfo.LengthUnit; }
            private set { }
        }

        [DataMember]
        internal FormatData FormatDataInfo
        {
            get { return this.formatInfo; }
            private set { }
        }

        internal Format GetFormatInfo(ProtocolFormatPositionAccessData posAccess)
        {
            Format frmtInfo = this.formatInfo.FormatInfo;
            // The format is adapted to the width reported by the protocol position, whereas
            // GetOrigFormatInfo returns it unchanged.
            return frmtInfo.AdaptFormatToNewWidth(posAccess.CurrFormatWidth);
        }

        internal Format GetOrigFormatInfo()
        {
            return this.formatInfo.FormatInfo;
        }

        internal bool IsCompatibleTo(JobData orig, out bool isDifferent, out string causeOfIncompatability)
        {
            isDifferent = false;

            // isDifferent may already be set by the format check. The customer and name tests
            // below can only turn it on, never off, and the result stays true.
            if (this.formatInfo.IsCompatibleTo(orig.FormatDataInfo, out isDifferent, out causeOfIncompatability))
            {
                // these informations do not mind ...
                if (this.customer != orig.customer)
                {
                    isDifferent = true;
                }
                if (this.name != orig.name)
                {
                    isDifferent = true;
                }
                return true;
            }
            return false;
        }
    }
}
