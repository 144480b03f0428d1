/*
 * Holds serializable reel production records. SplicesProtocol is a list of Splice entries with a
 * handled flag. ProductionData holds operator, machine, time data, interrupts, start, end and
 * cut-off positions, and the splices. Both fields and getter-only properties carry DataMember. The
 * properties have empty setters, so the field members carry the values on deserialization. The
 * virtual report and SetHandled methods throw unless overridden. The position methods map format
 * positions through ReelProtocolPositionAccessData and CutPositions, and pass updates on to each
 * splice.
 */
using SyraTro.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace SyraTro.Reel
{
    [DataContract]
    public class SplicesProtocol : List<Splice>
    {
        [DataMember]
        protected bool handled;
        public SplicesProtocol()
        {
        }
        /// <summary>
        /// The empty setter discards any value assigned to it, so the handled field is what holds
        /// the state.
        /// </summary>
        [DataMember]
        internal bool Handled
        {
            get
            {
                return handled;
            }

            private set { }
        }
        /// <summary>
        /// Throws ReelDataException unless a derived class overrides it.
        /// </summary>
        internal virtual ReportElement GetReportElem() // To be redefined in derived classes !!!!!
        {
            throw new ReelDataException("Abstract GetReportElem not allowed to be called!");
        }
        /// <summary>
        /// Throws ReelDataException unless a derived class overrides it.
        /// </summary>
        internal virtual bool SetHandled() // To be redefined in derived classes !!!!!
        {
            throw new ReelDataException("Abstract non subclassed SetHandled method !");
        }
    }
    [DataContract]
    public class Splice : RangeFormatDateTimePos
    {
        public Splice() : base()
        {
        }
    }

    [DataContract]
    public class ProductionData
    {
        /// <summary>
        /// Positions start at 0.0 and the reference members at null. Members that use splices check
        /// for null first.
        /// </summary>
        protected ProductionData()
        {
            reelStart = reelEnd = cutOff = 0.0;
            operatorName = machine = null;
            productionTimeData = null;
            productionInterrupts = null;
            splices = null;
        }
        [DataMember]
        internal string OperatorName
        {
            get
            {
                return operatorName;
            }
            private set { }
        }
        [DataMember]
        internal string Machine
        {
            get
            {
                return machine;
            }
            private set { }
        }
        [DataMember]
        internal TimeProtocolEntry ProductionTimeData
        {
            get
            {
                return productionTimeData;
            }

            private set { }
        }
        [DataMember]
        internal TimeProtocol ProductionInterrupts
        {
            get
            {
                return productionInterrupts;
            }

            private set { }
        }

        [DataMember]
        internal double ReelStart
        {
            get
            {
                return reelStart;
            }

            private set { }
        }

        [DataMember]
        internal double ReelEnd
        {
            get
            {
                return reelEnd;
            }

            private set { }
        }

        [DataMember]
        internal double CutOff
        {
            get
            {
                return cutOff;
            }

            private set { }
        }

        [DataMember]
        internal SplicesProtocol Splices
        {
            get
            {
                return splices;
            }

            private set { }
        }

        /// <summary>
        /// Each end goes from a format position to a reel position, and the total cut length before
        /// that point is subtracted. The result is then converted back to a format position. Min
        /// and Max keep the start no greater than the end. For example, if the start ends up at 120
        /// and the end at 80, normStart is computed from 80 and normEnd from 120.
        /// </summary>
        internal void CalcNormFormatData(ReelProtocolPositionAccessData positionAccessData,
                                         CutPositions cutList,
                                         out double normStartFormat, out double normEndFormat)
        {
            double startAbsPos = positionAccessData.PosFromFormat(reelStart);
            startAbsPos = positionAccessData.ReelPosition(startAbsPos);
            if (null != cutList)
                startAbsPos -= cutList.GetCutLengthBefore(startAbsPos);

            double endAbsPos = positionAccessData.PosFromFormat(reelEnd);
            endAbsPos = positionAccessData.ReelPosition(endAbsPos);
            if (null != cutList)
                endAbsPos -= cutList.GetCutLengthBefore(endAbsPos);

            normStartFormat = positionAccessData.FormatFromPos(Math.Min(startAbsPos,endAbsPos));
            normEndFormat = positionAccessData.FormatFromPos(Math.Max(startAbsPos, endAbsPos));
        }

        /// <summary>
        /// Passes the position access and cut list on to every splice. Nothing happens when splices
        /// is null.
        /// </summary>
        public void CompleteAndCalcAbsPosition(ReelProtocolPositionAccessData posAccess,
                                                CutPositions cutPosList)
        {
            if (null != splices)
                foreach (Splice sp in splices)
                    sp.CompleteAndCalcAbsPosition(posAccess, cutPosList);
        }

        /// <summary>
        /// Recomputes every splice's absolute position from the cut list. Nothing happens when
        /// splices is null.
        /// </summary>
        public void UpdateAbsPositions(CutPositions cutPosList)
        {
            if (null != splices)
                foreach (Splice sp in splices)
                    sp.UpdateAbsPositions(cutPosList);
        }
        // Protocol data if prod data
        [DataMember]
        protected string operatorName;
        [DataMember]
        protected string machine;
        [DataMember]
        protected double reelStart;
        [DataMember]
        protected double reelEnd;
        [DataMember]
        protected double cutOff;
        [DataMember]
        protected TimeProtocolEntry productionTimeData;
        [DataMember]
        protected TimeProtocol productionInterrupts;
        [DataMember]
        protected SplicesProtocol splices;

        /// <summary>
        /// Throws ReelDataException unless a derived class overrides it.
        /// </summary>
        internal virtual ReportElement GetReportElem(ReelProtocolPositionAccessData positionAccessData, CutPositions cutList) // To be redefined in derived classes !!!!!
        {
            throw new ReelDataException("Abstract GetReportElem not allowed to be called!");
        }
    }
}
