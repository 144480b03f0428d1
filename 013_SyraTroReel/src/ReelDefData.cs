/*
 * Models a reel as an ordered list of production steps plus reel-level data: status, parent reel,
 * customer reel id, reports done, a current flag and access to its protocol. ReelProductionData
 * keeps the steps in insertion order; the first is the initial step and the last feeds the length
 * statistics. ReelDefData adds status handling and identity. It takes LengthStatistics from the
 * last step when that step has valid figures, and otherwise from the protocol access. A reel
 * without a parent id counts as a base reel.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;


namespace SyraTro.Reel
{
    /// <summary>
    /// IsReference keeps object identity when the same instance is reached more than once in a
    /// serialized graph.
    /// </summary>
    [DataContract(IsReference = true)]
    public class ReelProductionData
    {
        [DataMember]
        protected List<ProcessStepDef> steps;

        protected ReelProductionData()
        {
            this.steps = new List<ProcessStepDef>();
        }

        protected ReelProductionData(ReelProductionData src) :
            this()
        {
            // Steps are added by reference, so a change to a step shows in both copies, while the
            // lists themselves stay separate.
            this.link(src);
        }

        internal ReelProductionData(ProcessStepDef currStep) :
            this()
        {
            this.Add(currStep);
        }

        internal ReelProductionData(string opName, string machineId, ReelLanesLengthStats lanesLen, DateTimeData poT)
            : this()
        {
            ProcessStepDef currStep = new ProcessStepDef(opName, machineId, lanesLen, poT);
            this.Add(currStep);
        }

        // serializing ...
        [DataMember]
        public ProcessStepDef InitStep
        {
            get
            {
                // InitStep and LastStep both return null on an empty list; with one step they are
                // the same object.
                if (this.steps != null)
                {
                    if (this.steps.Count > 0)
                    {
                        return this.steps.First();
                    }
                }
                return null;
            }
            private set { }
        }

        [DataMember]
        public ProcessStepDef LastStep
        {
            get
            {
                if (this.steps != null)
                {
                    if (this.steps.Count > 0)
                    {
                        return this.steps.Last();
                    }
                }
                return null;
            }
            private set { }
        }

        [DataMember]
        public List<ProcessStepOp> Steps
        {
            // Builds a new list on each call that holds the same step objects typed as
            // ProcessStepOp, so adding to it does not change the reel.
            get 
            {
                List<ProcessStepOp> result = null;
                if (this.steps != null)
                {
                    result = new List<ProcessStepOp>();
                    foreach (ProcessStepDef step in this.steps)
                    {
                        result.Add(step);
                    }
                }
                return result;
            }
            private set { }
        }

        public bool HasOtherThanReservedSteps()
        {
            if (this.steps != null)
            {
                if (this.steps.Count > 0)
                {
                    // Example: steps [A/m1, Report, A/m1] give false, because Report is reserved
                    // and the others equal the initial step. Steps [A/m1, B/m2] give true.
                    // Equality here means the same operator and id only.
                    foreach (ProcessStepDef step in this.steps)
                    {
                        if (!step.IsReservedStep())
                        {
                            if (!step.IsEqual(this.InitStep))
                            {
                                return true;
                            }
                        }  
                    }
                }
            }
            return false;
        }

        internal void Add(ProcessStepDef currStep)
        {
            // Appends at the end, so the newest step becomes LastStep; duplicates are kept.
            this.steps.Add(currStep);
        }

        protected void link(ReelProductionData src)
        {
            if (src != null)
            {
                if (src.steps != null)
                {
                    foreach (ProcessStepDef step in src.steps)
                    {
                        this.steps.Add(step);
                    }
                }
            }
        }
    }
    
    [DataContract]
    public class ReelDefData : ReelProductionData
    {
        /// <summary>
        /// Active and Retired are aliases with the same values as reelOK and reelDeleted, so a
        /// comparison against either name matches. undef is the third value.
        /// </summary>
        public enum ReelStatus { reelOK, reelDeleted, undef, Active = reelOK, Retired = reelDeleted };

        [DataMember]
        protected ReelStatus status;
        [DataMember]
        protected string fromReelId;
        [DataMember]
        protected string customerReelId;
        [DataMember]
        protected bool clientCustId;
        [DataMember]
        protected List<string> reportsDone;
        [DataMember]
        protected bool isCurrent;
        [DataMember]
        protected ReelProtocolAccess protAccess;
        [DataMember]
        protected string reelProtPath;

        protected ReelDefData(ReelDefData src) :
            base(src)
        {
            if (src != null)
            {
                this.fromReelId = src.fromReelId;
                this.customerReelId = src.customerReelId;
                this.clientCustId = src.clientCustId;
                this.protAccess = src.protAccess;
                this.status = src.status;
                this.isCurrent = src.isCurrent;
                this.reelProtPath = src.reelProtPath;
            }
        }

        protected ReelDefData():
            base()
        {
            this.status = ReelStatus.undef;
            this.isCurrent = false;
            this.customerReelId = "";
            this.clientCustId = false;
            this.reelProtPath = "";
        }

        /// <summary>
        /// This constructor leaves status at its default, reelOK, unlike the parameterless one,
        /// which sets undef. The implicit base constructor still creates the empty step list.
        /// </summary>
        public ReelDefData(string parentId, string customerId, ReelProtocolAccess access, string path)
        {
            this.fromReelId = parentId;
            this.customerReelId = customerId;
            this.protAccess = access;
            this.clientCustId = false;
            this.reelProtPath = path;
        }

        internal bool IsReelOk()
        {
            return this.status == ReelStatus.reelOK;
        }

        public bool IsReelDeleted()
        {
            return this.status == ReelStatus.reelDeleted;
        }

        // serializing ...
        [DataMember]
        public bool CurrentReel
        {
            get
            {
                return this.isCurrent;
            }
            // This setter is internal, unlike the other members whose setters discard values, so
            // deserializing restores the current flag.
            internal set
            {
                this.isCurrent = value;
            }
        }

        /// <summary>
        /// Any call moves the status to reelOK or reelDeleted, so an undef status cannot come back
        /// through this method.
        /// </summary>
        protected virtual void SetDeleted(bool delete)
        {
            if (delete)
            {
                this.status = ReelStatus.reelDeleted;
            }
            else
            {
                this.status = ReelStatus.reelOK;
            }
        }

        internal void InsertCustomerReelId(string newCustomerReelId, bool isFromClient)
        {
            // The customer id and its client flag are always replaced together.
            this.customerReelId = newCustomerReelId;
            this.clientCustId = isFromClient;
        }

        internal void InsertReportDone(string reportDone)
        {
            // The list is created on first use, so ReportsDone is null until a report is recorded;
            // duplicates are kept.
            if (this.reportsDone == null)
            {
                this.reportsDone = new List<string>();
            }
            this.reportsDone.Add(reportDone);
        }

        [DataMember]
        public ReelLanesLengthStats LengthStatistics
        {
            get
            {
                // The last step's statistics win only when they are present and valid; otherwise
                // the protocol access supplies them.
                ProcessStepDef lastStep = this.LastStep;
                if (lastStep != null)
                {
                    if (lastStep.LaneLenStats != null)
                    {
                        if (lastStep.LaneLenStats.IsValid)
                        {
                            return lastStep.LaneLenStats;
                        }
                    }
                }
                return this.protAccess.GetLengthStatistics();
            }
            private set { }
        }

        [DataMember]
        internal string ParentReelId
        {
            get { return this.fromReelId; }
            private set { }
        }

        [DataMember]
        public string CustomerReelId
        {
            get { return this.customerReelId; }
            private set { }
        }

        [DataMember]
        public bool IsClientCustId
        {
            get { return this.clientCustId; }
            private set { }
        }

        [DataMember]
        public List<string> ReportsDone
        {
            get { return this.reportsDone; }
            private set { }
        }

        [DataMember]
        internal ReelProtocolAccess ProtocolAccess
        {
            get { return this.protAccess; }
            private set { }
        }

        [DataMember]
        public string ReelProtPath
        {
            get { return this.reelProtPath; }
            private set { }
        }

        internal bool HasParentReel()
        {
            return (this.fromReelId != null);
        }

        public bool IsBaseReel()
        {
            // True exactly when no parent reel id is set, that is, when fromReelId is null.
            return (this.HasParentReel()? 1 : 0) == 0;
        }
    }
}
