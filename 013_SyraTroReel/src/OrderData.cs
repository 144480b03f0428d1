/*
 * Holds an order's number, status and job for serialization, with a deep-copying constructor and a
 * flag for uncertain orders.
 */
using System.Runtime.Serialization;


namespace SyraTro.Reel
{
    [DataContract]
    [KnownType(typeof(XReelProtocol.XOrderData))]
    public class OrderData
    {
        public enum StatusType { Standard, Uncertain, Undef, Started, Completed };

        [DataMember]
        protected string number;
        [DataMember]
        protected StatusType status;
        [DataMember]
        protected JobData jobInfo;

        internal OrderData(OrderData src)
        {
            if (src != null)
            {
                this.number = src.number;
                this.status = src.status;
                this.jobInfo = new JobData(src.jobInfo);
            }
        }

        protected OrderData()
        {
            // A fresh instance starts as Undef. The copy constructor instead takes over the source
            // status and rebuilds the job through JobData's copy constructor.
            this.status = StatusType.Undef;
        }

        // serializing ...
        [DataMember]
        public string Number
        {
            get { return this.number; }
            private set { }
        }

        public bool IsUncertain()
        {
            return this.status == StatusType.Uncertain;
        }

        internal void SetUncertain()
        {
            this.status = StatusType.Uncertain;
        }

        [DataMember]
        public JobData JobInfo
        {
            get { return this.jobInfo; }
            private set { }
        }

        internal virtual ReportElement GetReportElem()
        {
            // Throws unless a derived type overrides it, so report access exists only on such
            // subtypes.
            throw new ReelDataException("no report update access !");
        }
    }
}
