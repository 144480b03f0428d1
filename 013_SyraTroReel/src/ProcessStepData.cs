/*
 * Describes a production step as an operator name plus a step id on top of date and time data;
 * ProcessStepDef adds lane length statistics. Step ids listed in ReservedStepIds are recognized by
 * IsReservedStep. Two steps count as equal when operator and id match, regardless of time or
 * statistics.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;


namespace SyraTro.Reel
{
    [DataContract]
    [KnownType(typeof(ProcessStepDef))]
    [KnownType(typeof(XReelProtocol.XProcessStepDef))]
    [KnownType(typeof(XReelProtocol.XDateTimeData))]
    public class ProcessStepOp : DateTimeData
    {
        [DataMember]
        public static string[] ReservedStepIds = { "Report", "LaneEditor" };

        /// <summary>
        /// The enum values mirror the positions in ReservedStepIds: Report is at 0 and LaneEditor
        /// at 1.
        /// </summary>
        public enum ReservedStepIndizes { Report, LaneEditor }

        [DataMember]
        protected string opName;
        [DataMember]
        protected string stepId;

        protected ProcessStepOp()
        {
        }

        protected ProcessStepOp(ProcessStepOp cp)
        {
            if (cp != null)
            {
                this.opName = cp.opName;
                this.stepId = cp.stepId;
                this.link(cp);
            }
        }

        public ProcessStepOp(string operatorName, string id)
        {
            this.opName = operatorName;
            this.stepId = id;
        }

        public ProcessStepOp(string operatorName, string id, DateTimeData poT)
            : base(poT)
        {
            this.opName = operatorName;
            this.stepId = id;
        }

        // serializing ...
        [DataMember]
        public string Operator
        {
            get { return this.opName; }
            private set { }
        }

        [DataMember]
        public string StepId
        {
            get { return this.stepId; }
            private set { }
        }

        public bool IsReservedStep()
        {
            // Matches by string equality against the reserved ids; a null step id matches none of
            // them.
            return ReservedStepIds.Contains(this.stepId);
        }

        public bool IsEqual(ProcessStepOp cmp)
        {
            if (cmp != null)
            {
                // Date and time values are not compared, so the same operator and id at different
                // times are equal.
                if ((this.opName == cmp.opName) && (this.stepId == cmp.stepId))
                {
                    return true;
                }
            }
            return false;
        }
    }

    [DataContract]
    public class ProcessStepDef : ProcessStepOp
    {
        [DataMember]
        protected ReelLanesLengthStats laneLenStats;

        protected ProcessStepDef()
        {
        }

        protected ProcessStepDef(ProcessStepDef cp)
            : base(cp)
        {
            if (cp != null)
            {
                // The statistics are assigned as they are, rather than rebuilt through a copy
                // constructor.
                this.laneLenStats = cp.laneLenStats;
            }
        }
        /// <summary>
        /// Operator, id and time data come from stepOp via the protected copy constructor.
        /// </summary>
        public ProcessStepDef(ProcessStepOp stepOp, ReelLanesLengthStats newLaneLens)
            : base(stepOp)
        {
            this.laneLenStats = newLaneLens;
        }

        public ProcessStepDef(string operatorName, string id, ReelLanesLengthStats newLaneLens, DateTimeData poT)
            : base(operatorName, id, poT)
        {
            this.laneLenStats = newLaneLens;
        }

        // serializing ...
        [DataMember]
        public ReelLanesLengthStats LaneLenStats
        {
            get { return this.laneLenStats; }
            private set { }
        }
    }
}
