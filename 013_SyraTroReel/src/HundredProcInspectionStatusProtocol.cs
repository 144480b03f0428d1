/*
 * Holds an ordered list of HundredProcInspectionStatusInfo entries and answers queries by walking
 * them in list order and asking each for its inspection status items. The copy constructor fills a
 * new list with the same entry objects. DetermineAbsPosAndEndOfStateData pairs each entry with its
 * successor so that each one can be completed from the one after it. Active ranges are built from
 * active status items, and a learn item marks the active range that follows it.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace SyraTro.Reel
{
    [DataContract]
    public class HundredProcInspectionStatusProtocol
    {
        [DataMember]
        protected List<HundredProcInspectionStatusInfo> statusInfo;


        #region constructors
        protected HundredProcInspectionStatusProtocol()
            : base()
        {
            statusInfo = new List<HundredProcInspectionStatusInfo>();
        }

        protected HundredProcInspectionStatusProtocol(HundredProcInspectionStatusProtocol src)
            : this()
        {
            // A null source, or one whose list is null, leaves the empty list created by this().
            if (src != null)
            {
                if (src.statusInfo != null)
                {
                    foreach (var info in src.statusInfo)
                        statusInfo.Add(info);
                }
            }
        }

        #endregion constructors


        #region public
        /// <summary>
        /// Joins every entry's status items in entry order; entries that return null add nothing,
        /// and the result is an empty list rather than null when nothing is found.
        /// </summary>
        public List<InspectionStatusInfo> GetStatusInfo()
        {
            List<InspectionStatusInfo> retInfo = new List<InspectionStatusInfo>();

            foreach (var info in statusInfo)
            {
                List<InspectionStatusInfo> oneInfo = info.GetStatusInfo();
                if (oneInfo != null) retInfo.AddRange(oneInfo);
            }

            return retInfo;
        }
        #endregion public

        #region internal



        /// <summary>
        /// Returns true as soon as any status item of any entry is IsActiveEnlarged; false for a
        /// null or empty list.
        /// </summary>
        internal bool ContainsEnlargedActiveRange()
        {
            if (statusInfo != null)
            {
                foreach (var info in statusInfo)
                {
                    List<InspectionStatusInfo> status = info.GetStatusInfo();
                    foreach (var stat in status)
                    {
                        if (stat.IsActiveEnlarged)
                            return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Picks the first entry whose format set contains formatNB and whose RefImgId is not null;
        /// matching entries with a null id are passed over, and refImg stays null with false
        /// returned when none qualifies.
        /// </summary>
        public bool GetRefImgId(uint formatNB, out string refImg)
        {
            refImg = null;

            foreach (var list in statusInfo)
            {
                if (list.IsFormatIn(formatNB))
                {
                    if (list.RefImgId != null)
                    {
                        refImg = list.RefImgId;
                        return (refImg != null);
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Returns null for a null or empty list. learnOn carries across entries: a learn item sets
        /// it and stops scanning the rest of that entry's items, and the next active item anywhere
        /// gets learnOn true before it resets. Example: entry A [active a1, learn, active a2],
        /// entry B [active b1] gives a1 (false) and b1 (true); a2 is never reached.
        /// </summary>
        internal List<ActiveRange> GetActiveRanges()
        {
            if (statusInfo == null || statusInfo.Count == 0)
                return null;

            List<ActiveRange> ranges = new List<ActiveRange>();
            bool learnOn = false;

            foreach (var info in statusInfo)
            {
                List<InspectionStatusInfo> status = info.GetStatusInfo();
                if (status != null)
                {
                    foreach (var stat in status)
                    {
                        if (stat.IsLearn)
                        {
                            learnOn = true;
                            break;
                        }
                        else if (stat.IsActive)
                        {
                            ranges.Add(new ActiveRange(info.RefImgId, learnOn, stat));
                            learnOn = false;
                        }
                    }
                }
            }

            return ranges;
        }

        public void UpdateAbsPositions(CutPositions cutPosList)
        {
            foreach (var info in statusInfo)
            {
                info.UpdateAbsPositions(cutPosList);
            }
        }

        /// <summary>
        /// Each entry is completed with its follower as the next state, and the last with null.
        /// Example with E1, E2, E3: E1(E2), E2(E3), then E3(null); an empty list makes no call.
        /// </summary>
        public void DetermineAbsPosAndEndOfStateData(string idPrefix, ReelProtocolPositionAccessData posAccess, CutPositions cutPosList)
        {
            HundredProcInspectionStatusInfo prev = null;

            foreach (var current in statusInfo)
            {
                if (prev != null)
                {
                    prev.CompleteAndCalcAbsPosition(idPrefix, current, posAccess, cutPosList);
                }
                prev = current;
            }
            if (prev != null)
            {
                prev.CompleteAndCalcAbsPosition(idPrefix, null, posAccess, cutPosList);
            }
        }
        #endregion internal

        #region private
        /// <summary>
        /// Hands the same splice protocol to every entry; returns false only when the list itself
        /// is null, true even for an empty list.
        /// </summary>
        internal bool AssignSpliceInfo(SplicesProtocol splices)
        {
            if (statusInfo != null)
            {
                foreach (var info in statusInfo)
                {
                    info.AssignSplices(splices);
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// The base implementation always throws ReelDataException; only an override can produce a
        /// report element.
        /// </summary>
        internal virtual ReportElement GetReportElem()
        {
            throw new ReelDataException("no data available");
        }
        #endregion private
    }

}
