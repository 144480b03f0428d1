/*
 * Builds on the defect and maculature area data held by the base class, adds one StatusStatistics
 * per inspection module that delivered a status list, and answers length and use queries against
 * them. The constructor fills statusStats with the IIM entry first and then the sample-inspection
 * modules, and every lookup by module walks that list comparing Type(). GetAllLengthsPerLane is
 * the main path: it gathers ranges per lane from the base class and picks the status statistics of
 * the requested module. For each lane it then splits the ranges into active and inactive amounts
 * with DetermineUses (format counts) or DetermineLength (lengths), paired with that lane's status
 * amount.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

using SyraTro.Logging;

namespace SyraTro.Reel
{
    /// <summary>
    /// statusStats is the only member this class adds to the data contract; the area data comes
    /// through the base class.
    /// </summary>
    [DataContract]
    internal class ProtStatistics : ProtDefectAreaData
    {
        /// <summary>
        /// Holds one entry per module whose status list was non-null, in the order the constructor
        /// adds them. It is created at the start of the constructor body.
        /// </summary>
        [DataMember]
        private List<StatusStatistics> statusStats = null;

     
        #region Construction

        /// <summary>
        /// The position format mode and whether cuts on maculature widen the statistic areas come
        /// from the global statistic module settings, not from the arguments. statusList is the IIM
        /// status, and macuCutList and laneInfo are handed to every StatusStatistics built here.
        /// </summary>
        internal ProtStatistics(Dictionary<string, DefectGroupData> defectList,
                                 Dictionary<string, MaculatureAreaData> macuDefList,
                                 SampleInspectionData sampleInspection,
                                 Dictionary<string, LaneDefData> laneInfo,
                                 String[] defClassNames,
                                 List<InspectionStatusInfo> statusList,
                                 Dictionary<string, MaculatureAreaData> macuCutList)
            : base(defectList, macuDefList, macuCutList, sampleInspection, laneInfo, defClassNames, (ReelData.PosInFormatMode)(Global.settings.StatisticModuleSection.PosInFormatMode), Global.settings.StatisticModuleSection.IsUsingCutsOnMacuToIncreaseStatisticsAreas)
        {
            // Any exception while building the entries is written out and swallowed, so the object
            // is still created, holding only the entries added before the failure.
            try
            {
                statusStats = new List<StatusStatistics>();

                // IIM is added first, which makes it the type GetValidStatusType reports whenever
                // statusList is non-null.
                AddStatusStat(InspectionModules.IIM, statusList, macuCutList, laneInfo);
                // Without sample inspection data only the IIM entry can exist.
                if (sampleInspection != null)
                {
                    // Each sample module is considered only when its data object exists; a null
                    // status list from it is then dropped in AddStatusStat.
                    if (sampleInspection.GetSisModuleData() != null)
                    {
                            AddStatusStat(InspectionModules.INR, sampleInspection.GetSisModuleData().GetStatus(), macuCutList, laneInfo);
                    }
                    if (sampleInspection.GetIcmModuleData() != null)
                    {
                        AddStatusStat(InspectionModules.ICM, sampleInspection.GetIcmModuleData().GetStatus(), macuCutList, laneInfo);
                    }
                    if (sampleInspection.GetSpectralColorModuleData() != null)
                    {
                        AddStatusStat(InspectionModules.CM, sampleInspection.GetSpectralColorModuleData().GetStatus(), macuCutList, laneInfo);
                    }
                    if (sampleInspection.GetBarcodeModuleData() != null)
                    {
                        AddStatusStat(InspectionModules.BCS, sampleInspection.GetBarcodeModuleData().GetStatus(), macuCutList, laneInfo);
                    }
                    if (sampleInspection.GetRlmModuleData() != null)
                    {
                        AddStatusStat(InspectionModules.RLM, sampleInspection.GetRlmModuleData().GetStatus(), macuCutList, laneInfo);
                    }
                }
            }
                       
            catch (Exception lvException)
            {
                lvException.CreateExceptionOutput();
                
            }
        }

        /// <summary>
        /// Null status lists are skipped, so a module without status data has no entry and the
        /// lookups below return their null or zero results for it.
        /// </summary>
        private void AddStatusStat(InspectionModules type, List<InspectionStatusInfo> statusList, Dictionary<string, MaculatureAreaData> cuts, Dictionary<string, LaneDefData> laneInfo)
        {
            if (statusList != null)
            {
                statusStats.Add(
                                new StatusStatistics(type, statusList, cuts, laneInfo)
                               );
            }
        }

        #endregion

        /// <summary>
        /// Reports the module of the first entry: IIM when it had a status list, otherwise the
        /// first sample module added, and INVALID when the list is empty.
        /// </summary>
        internal InspectionModules GetValidStatusType()
        {
            if (statusStats!=null)
            {
                if (statusStats.Any())
                {
                    return (statusStats[0].Type());
                }
            }
            return (InspectionModules.INVALID);
        }


        /// <summary>
        /// The loop does not stop at a match, so if two entries share a type the last one's areas
        /// are returned. The result is null when no entry matches.
        /// </summary>
        internal List<StatusAreaData> GetStatusAreaData(InspectionModules type)
        {
            List<StatusAreaData>        statusAreaData      = null;

            if (statusStats!=null)
            {
                foreach (StatusStatistics lvStatusStats in statusStats)
                {
                    if (lvStatusStats.Type() == type)
                    {
                        statusAreaData      = lvStatusStats.GetStatusAreaData();
                    }
                }
            }

            return (statusAreaData);
        }


        /**
         * GetCurrReelLengthByStatus returns the current reel length data
         * of the status statistics that belong to the given module.
         * 
         * @param type the current inspection module
         * @return StatisticsLenData the current reel length data or null
         */
        internal StatisticsLenData GetCurrReelLengthByStatus(InspectionModules type)
        {
            // Unlike GetStatusAreaData, the loop stops at the first entry of the module.
            StatisticsLenData           lenData             = null;

            if (statusStats !=null)
            {
                foreach (StatusStatistics lvStatusStats in statusStats)
                {
                    if (lvStatusStats.Type() == type)
                    {
                        lenData             = lvStatusStats.GetReelLengthByStatus();
                        break;
                    }
                }
            }

            return (lenData);
        }

        /**
         * GetTotalLength returns the total length of the status statistics
         * that belong to the given module.
         * If no such status statistics were found, this method returns <b>0.0</b>
         *
         * @return The total length or 0.
         */
        public double GetTotalLength(bool isUsesStat, InspectionModules module)
        {
            // isUsesStat is passed on unchanged, and the first entry of the module supplies the
            // value.
            double          totalLen            = 0.0;

            if (statusStats!=null)
            {
                foreach (StatusStatistics stat in statusStats)
                {
                    if (stat.Type() == module)
                    {
                        totalLen        = stat.GetTotalLength(isUsesStat);
                        break;
                    }
                }
            }

            return (totalLen);
        }

        internal Dictionary<string, List<ReportArea>> GetAllDefect100MacuReportAreaPerLane(
                                                                                            out bool lanePosAscending)
        {
            double                      startPos            = 0.0;
            // These defaults are used when no IIM status areas exist; the range then runs from 0
            // to 0xFFFFFFFF.
            double                      endPos              = (double)0xFFFFFFFF;
            List<StatusAreaData>        statData            = null;
            
            statData        = GetStatusAreaData(InspectionModules.IIM);
            if (statData!=null)
            {
                // The bounds come from the first and last IIM status areas, so this relies on the
                // list being ordered by position.
                if (statData.Any())
                {
                    startPos            = statData.First().StartPos;
                    endPos              = statData.Last().EndPos;
                }
            }

            return (GetAllDefect100MacuReportAreaPerLane(startPos, endPos, out lanePosAscending));
        }


        internal Dictionary<string, Dictionary<string, StatisticsAllLenData>> GetAllLengthsPerLane(bool isUsesStat,
                                                                                                    InspectionModules moduleType,
                                                                                                    ReelStatistics.DataToUseType dataToUse)
        {
            // The outer key is the data set name and the inner key is the lane.
            Dictionary<string, Dictionary<string, StatisticsAllLenData>>    retVal              = new Dictionary<string, Dictionary<string, StatisticsAllLenData>>();
            Dictionary<string, Dictionary<string, List<DefectAreaData>>>    dataPerType         = new Dictionary<string, Dictionary<string, List<DefectAreaData>>>();
            StatusStatistics                                                currStatus          = null;

            // dataToUse picks which ranges are measured. Any other value leaves dataPerType empty,
            // so the result is an empty dictionary.
            switch (dataToUse)
            {
                case ReelStatistics.DataToUseType.Defects100AndMacu:
                    Dictionary<string, List<DefectAreaData>>        defAndMacuPerLane       = GetAllDefect100MacuAreaPerLane();
                    dataPerType.Add(dataToUse.ToString(), defAndMacuPerLane);
                    break;
                case ReelStatistics.DataToUseType.Macu:
                    Dictionary<string, List<DefectAreaData>>        macuPerLane             = GetAllMacuAreaPerLane();
                    dataPerType.Add(dataToUse.ToString(), macuPerLane);
                    break;
                case ReelStatistics.DataToUseType.Defects100ClassesAndMacu:
                    // Here dataPerType is replaced by the per-class dictionary from the base
                    // class. The maculature ranges are then added under the key Defects100Classes,
                    // which Dictionary.Add requires not to be present already.
                    dataPerType         = GetDefect100ClassesAreaPerLane();
                    if (dataPerType != null)
                    {
                        Dictionary<string, List<DefectAreaData>>    macuPerLaneClasses      = GetAllMacuAreaPerLane();
                        dataPerType.Add("Defects100Classes", macuPerLaneClasses);
                    }
                    break;
            }
            // Picks the first entry of the requested module; without one the result stays empty.
            currStatus      = null;
            if (statusStats != null)
            {
                foreach (StatusStatistics lvStatusStats in statusStats)
                {
                    if (lvStatusStats.Type() == moduleType)
                    {
                        currStatus      = lvStatusStats;
                        break;
                    }
                }
            }

            if (currStatus != null)
            {
                Dictionary<string, StatisticsLenData>   statusLengthPerLane         = null;
                
                // The per-lane status amounts use the same isUsesStat choice, so both halves of
                // each StatisticsAllLenData are counts or both are lengths.
                statusLengthPerLane         = currStatus.GetLengthPerLane(isUsesStat);

                if ((statusLengthPerLane != null) && (dataPerType != null))
                {
                    foreach (KeyValuePair<string, Dictionary<string, List<DefectAreaData>>> lvDataPerType in dataPerType)
                    {
                        Dictionary<string, StatisticsAllLenData>        allLengthsPerLane       = null;
                        StatisticsLenData                               currLength              = null;

                        allLengthsPerLane       = new Dictionary<string, StatisticsAllLenData>();
                        // Every lane key in the range data must also be a lane in
                        // statusLengthPerLane. Otherwise the indexer below throws
                        // KeyNotFoundException, and nothing in this method catches it.
                        foreach (KeyValuePair<string, List<DefectAreaData>> defectsPerLane in lvDataPerType.Value)
                        {
                            if (isUsesStat)
                            {
                                // A null lane list yields a null currLength, which is still stored
                                // in the pair.
                                currLength                      = DetermineUses(defectsPerLane.Value, currStatus);
                            }
                            else
                            {
                                currLength                      = DetermineLength(defectsPerLane.Value, currStatus);
                            }

                            allLengthsPerLane.Add(defectsPerLane.Key, new StatisticsAllLenData(currLength, statusLengthPerLane[defectsPerLane.Key]));
                        }
                        // One inner dictionary is added per data set, keyed as in dataPerType.
                        retVal.Add(lvDataPerType.Key, allLengthsPerLane);
                    }
                }
            }

            return (retVal);
        }

        /// <summary>
        /// Counts the formats (uses) of the ranges that fall in active and in inactive status
        /// areas, walking the status areas in their list order. IntersectUses splits a range's
        /// overlap with an area into three counts. The first two are booked at once, while the
        /// third waits in carryOverUses until it is merged with an adjacent range or booked at an
        /// area boundary.
        /// </summary>
        private StatisticsLenData DetermineUses(List<DefectAreaData> defRanges, StatusStatistics statusStats)
        {
            StatisticsLenData                   retVal              = null;
            uint                                totalActiveUses     = (uint)0;
            uint                                totalInactiveUses   = (uint)0;
            List<StatusAreaData>                statusAreaLists     = statusStats.GetStatusAreaData();

            if (defRanges != null)
            {
                try
                {
                    if (statusStats != null)
                    {
                        uint                lvPart1                 = (uint)0;
                        uint                lvPart2                 = (uint)0;
                        uint                lvPart3                 = (uint)0;
                        int                 lvEndFormatNb           = 0;
                        // carryOverUses holds part3 of the last intersecting range.
                        // lastActiveStatus is the previous status area's state, which is read when
                        // a carry-over is closed at the start of the next area.
                        uint                carryOverUses           = (uint)0;
                        bool                lastActiveStatus        = false;
                        bool                lastUsesCalculation     = false;

                        foreach (StatusAreaData statusAreaPart in statusAreaLists)
                        {
                            // Reset for each status area, so the adjacency merge below only joins
                            // ranges within the same area.
                            lvEndFormatNb       = 0;

                            // A range whose start format lies at or before this status part's
                            // start format closes any pending carry-over from the previous part,
                            // counted as the larger of the carry-over and this range's middle part
                            // so the shared format is not counted twice. After the first status
                            // part the middle part is booked so even with no carry-over; on the
                            // first part it is a use begun before the status data and is left
                            // out, as StatusStatistics.GetLengthPerLane leaves out its NbPrev.
                            foreach (DefectAreaData defect in defRanges)
                            {
                                if (statusAreaPart.IntersectUses((RangeAtFixPos)defect, out lvPart1, out lvPart2, out lvPart3))
                                {
                                    if (defect.StartFormatNb <= statusAreaPart.StartFormatNb)
                                    {
                                        if (!lastUsesCalculation)
                                        {
                                            if ((carryOverUses > (uint)0) || (statusAreaPart != statusAreaLists[0]))
                                            {
                                                // The closed carry-over counts as active only when
                                                // both this area and the previous one are active;
                                                // any change of state books it as inactive.
                                                if (statusAreaPart.IsActive && lastActiveStatus)
                                                {
                                                    totalActiveUses     += Math.Max(carryOverUses, lvPart2);
                                                }
                                                else
                                                {
                                                    totalInactiveUses   += Math.Max(carryOverUses, lvPart2);
                                                }
                                            }
                                        }
                                        // Both are cleared so the uses already booked above (or,
                                        // on the first status part, left out) are not added in the
                                        // sum below.
                                        carryOverUses   = (uint)0;
                                        lvPart2         = (uint)0;
                                    }

                                    // For example, a range ending at format 10 leaves
                                    // carryOverUses 1, and the next range starts at 11 with parts
                                    // 0, 4 and 2. Part 2 becomes Max(4, 1) = 4 and the carry is
                                    // cleared, so 4 is added rather than 5, and 2 is then carried
                                    // on.
                                    if ((carryOverUses > (uint)0) && (lvEndFormatNb > 0))
                                    {
                                        if (defect.StartFormatNb == (lvEndFormatNb + 1))
                                        {
                                            lvPart2     = Math.Max(lvPart2, carryOverUses);
                                            carryOverUses = (uint)0;
                                        }
                                    }

                                    // When no merge happened, a pending carry-over is added here
                                    // together with this range's parts. This includes one from the
                                    // previous status area when the range starts after this area's
                                    // start, and it then lands in this area's bucket.
                                    if (statusAreaPart.IsActive)
                                    {
                                        totalActiveUses   += (lvPart1 + lvPart2 + carryOverUses);
                                    }
                                    else
                                    {
                                        totalInactiveUses += (lvPart1 + lvPart2 + carryOverUses);
                                    }
                                    // EndFormatNb is narrowed to int for the adjacency test. part3
                                    // becomes the new carry-over, replacing the one just booked.
                                    lvEndFormatNb           = (int)defect.EndFormatNb;
                                    carryOverUses           = lvPart3;
                                }
                            }
                            // A carry-over from a range that ends before this area's end is booked
                            // in this area. One from a range reaching to or past the end stays
                            // pending for the next area, and after the last area it is not
                            // included in the result.
                            if (carryOverUses > (uint)0)
                            {
                                if (lvEndFormatNb < statusAreaPart.EndFormatNb)
                                {
                                    if (statusAreaPart.IsActive)
                                    {
                                        totalActiveUses     += carryOverUses;
                                    }
                                    else
                                    {
                                        totalInactiveUses   += carryOverUses;
                                    }

                                    carryOverUses       = (uint)0;
                                    lvEndFormatNb       = 0;
                                }
                            }

                            lastUsesCalculation         = false;
                            lastActiveStatus            = statusAreaPart.IsActive;
                        }

                        // The counts become doubles so that uses and lengths share
                        // StatisticsLenData.
                        retVal          = new StatisticsLenData((double)(totalActiveUses), (double)(totalInactiveUses));
                    }
                }
                catch (Exception exc)
                {
                    // On an exception the error is written out and null is returned.
                    exc.CreateExceptionOutput();
                }
            }

            return (retVal);
        }

        /// <summary>
        /// Adds, for each status area, the intersection length of every range to the active or
        /// inactive total. Each range is added on its own, so ranges that overlap one another
        /// contribute their common part once per range. The result is null when either list is
        /// null.
        /// </summary>
        private StatisticsLenData DetermineLength(List<DefectAreaData> defRanges, StatusStatistics statusStats)
        {
            StatisticsLenData                   retVal              = null;
            double                              totalActiveLength   = 0.0;
            double                              totalInactiveLength = 0.0;
            List<StatusAreaData>                statusAreaLists     = statusStats.GetStatusAreaData();

            if (defRanges != null)
            {
                if (statusAreaLists != null)
                {
                    double              tmpLength               = 0.0;
                    double              totalLength             = 0.0;

                    foreach (StatusAreaData statusAreaPart in statusAreaLists)
                    {
                        foreach (DefectAreaData defect in defRanges)
                        {
                            tmpLength       = totalLength       = 0.0;

                            // IntersectLen gives the part of the range lying inside this status
                            // area. Ranges outside the area add nothing beyond what it returns for
                            // them.
                            tmpLength       = statusAreaPart.IntersectLen((RangeAtFixPos)defect);
                            totalLength     = totalLength + tmpLength;

                            if (statusAreaPart.IsActive)
                                totalActiveLength += tmpLength;
                            else
                                totalInactiveLength += tmpLength;
                        }
                    }

                    // Unlike DetermineUses, nothing is carried between areas, so the result is the
                    // plain sum over all area and range pairs.
                    retVal          = new StatisticsLenData(totalActiveLength, totalInactiveLength);
                }
            }
            return (retVal);
        }
    }
}
