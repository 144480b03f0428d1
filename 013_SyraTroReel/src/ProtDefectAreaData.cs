/*
 * Collects a reel's maculature areas, defect groups and sample measurements into position-sorted
 * lists of MeasAtFixPos entries, and later merges overlapping entries into areas for protocol,
 * per-lane and report output. The constructor joins both maculature dictionaries and calls
 * GetSortedMeasPosList twice: once giving one entry per defect group across all its qualifying
 * lanes (typePosList), once giving one entry per lane (typePosListAllLanes). The per-lane queries
 * filter typePosList by lane, type and error flag, then merge overlaps with
 * GetAreaDetailsFromList. ExtractDefDetailsFromMeasDetails then gives each merged area a relevant
 * class and level based on nbLevels. The protected copy constructor shares the source's
 * collections rather than cloning them.
 */
using SyraTro.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Windows;

namespace SyraTro.Reel
{
    /// <summary>
    /// Only the fields marked DataMember are serialized, and DataContractSerializer does not run a
    /// constructor on deserialization, so the computed lists and nbLevels must travel with the
    /// object instead of being rebuilt.
    /// </summary>
    [DataContract]
    public class ProtDefectAreaData
    {
        #region construction
        /// <summary>
        /// Defect groups keyed by id; GetAreaDetailsFromList and ExtractDefDetailsFromMeasDetails
        /// index this with the Id of every Defect entry, so each such id must be a key here.
        /// </summary>
        [DataMember]
        private Dictionary<string, DefectGroupData> defects = null;
        /// <summary>
        /// Maculature areas and cut areas are kept apart here, but the constructor merges them into
        /// one dictionary for building entries, while macuCut alone is also handed to every
        /// MeasAtFixPos.
        /// </summary>
        [DataMember]
        private Dictionary<string, MaculatureAreaData> macuDef = null;
        [DataMember]
        private Dictionary<string, MaculatureAreaData> macuCut = null;
        /// <summary>
        /// Read only by GetSampleMeasStats after construction; the sample entries themselves are
        /// already part of both position lists.
        /// </summary>
        [DataMember]
        private SampleInspectionData sampleData = null;
        /// <summary>
        /// Lane definitions keyed by lane name; their enumeration order decides the order of lanes
        /// in per-lane results and the ascending check in GetAllDefect100MacuReportAreaPerLane.
        /// </summary>
        [DataMember]
        private Dictionary<string, LaneDefData> laneDef = null;
        /// <summary>
        /// Seeds the per-class buckets in GetDefect100ClassesAreaPerLane; duplicates collapse to
        /// one bucket, and defects whose class is not listed here are left out of that result.
        /// </summary>
        [DataMember]
        private string[] sortedDefClasses = null;
        // all data to be regarded in protocol and defect areas
        [DataMember]
        private List<MeasAtFixPos> typePosList = null;
        /// <summary>
        /// Same content as typePosList, but defect groups appear once per qualifying lane, each
        /// with only that lane's range; only GetMeasAreaDetails reads it.
        /// </summary>
        [DataMember]
        private List<MeasAtFixPos> typePosListAllLanes = null;
        /// <summary>
        /// Highest defect class level plus two; a merged area containing maculature gets level
        /// nbLevels - 1, one above any defect level. Example: highest class level 3 gives nbLevels
        /// 5 and a maculature level of 4.
        /// </summary>
        [DataMember]
        private ushort nbLevels = 0;
        /// <summary>
        /// The account and skip flags are stored for serialization and copying; the public
        /// constructor always sets the account flags to true and the skip flag to false.
        /// </summary>
        [DataMember]
        private bool accountMacu = false;
        [DataMember]
        private bool accountDefects = false;
        [DataMember]
        private bool accountSamples = false;
        [DataMember]
        private bool skipDefectsAlongProtocol = false;

        /// <summary>
        /// Stores the inputs by reference, builds both sorted position lists and derives nbLevels;
        /// every input dictionary may be null except where noted on the steps below.
        /// </summary>
        internal ProtDefectAreaData(Dictionary<string, DefectGroupData> defectList,Dictionary<string, MaculatureAreaData> macuDefList,
            Dictionary<string, MaculatureAreaData> macuCutList, SampleInspectionData sampleInspection, Dictionary<string, LaneDefData> laneInfo,
            string[] sortedDefectClasses, ReelData.PosInFormatMode startPosInFormat, bool adaptToFormatLength)
        {
            // The flags are fixed before the lists are built because GetSortedMeasPosList reads
            // them as arguments rather than from the fields.
            accountMacu = true;
            accountDefects = true;
            accountSamples = true;
            skipDefectsAlongProtocol = false;

            defects = defectList;
            macuDef = macuDefList;
            macuCut = macuCutList;
            sampleData = sampleInspection;
            laneDef = laneInfo;
            sortedDefClasses = sortedDefectClasses;
            Dictionary<string, MaculatureAreaData> allMacu = null;
            // allMacu stays null when both sources are null, which makes GetSortedMeasPosList skip
            // maculature entirely; Dictionary.Add throws if the same key occurs in both macuDef
            // and macuCut.
            if (macuDef != null || macuCut != null)
            {
                allMacu = new Dictionary<string, MaculatureAreaData>();
                if (macuDef != null)
                {
                    foreach (KeyValuePair<string, MaculatureAreaData> entry in macuDef)
                    {
                        allMacu.Add(entry.Key, entry.Value);
                    }
                }
                if (macuCut != null)
                {
                    foreach (KeyValuePair<string, MaculatureAreaData> entry in macuCut)
                    {
                        allMacu.Add(entry.Key, entry.Value);
                    }
                }
            }
            // The two calls differ only in the last argument: false merges each defect group over
            // its lanes, true emits one entry per lane.
            typePosList = GetSortedMeasPosList(defectList, allMacu, macuCut, sampleInspection, laneInfo, accountMacu, accountDefects, accountSamples, startPosInFormat, adaptToFormatLength, skipDefectsAlongProtocol, false);
            typePosListAllLanes = GetSortedMeasPosList(defectList, allMacu, macuCut, sampleInspection, laneInfo, accountMacu, accountDefects, accountSamples, startPosInFormat, adaptToFormatLength, skipDefectsAlongProtocol, true);
            // maxLevel starts at 0, so with no defect groups or only level-0 groups nbLevels ends
            // up as 2.
            ushort maxLevel = 0;
            ushort hl;
            if (defects != null)
            {
                if (defects.Count > 0)
                {
                    foreach(DefectGroupData data in defects.Values)
                    {
                        hl = data.HighestClassLevel();
                        if (hl > maxLevel)
                        {
                            maxLevel = hl;
                        }
                    }
                }
            }
            // The compound assignment on a ushort converts back to ushort, so the sum wraps for
            // levels of 65534 and above. Example: groups with highest levels 1 and 3 give maxLevel
            // 3 and nbLevels 5.
            nbLevels = maxLevel += 2;
        }
        /// <summary>
        /// Copies flags and collection references from src; the lists are shared, not duplicated,
        /// and a null src leaves every field at its default.
        /// </summary>
        protected ProtDefectAreaData(ProtDefectAreaData src)
        {
            if (src != null)
            {
                accountMacu = src.accountMacu;
                accountDefects = src.accountDefects;
                accountSamples = src.accountSamples;
                skipDefectsAlongProtocol = src.skipDefectsAlongProtocol;

                defects = src.defects;
                macuDef = src.macuDef;
                macuCut = src.macuCut;
                laneDef = src.laneDef;
                sortedDefClasses = src.sortedDefClasses;
                typePosList = src.typePosList;
                typePosListAllLanes = src.typePosListAllLanes;
                nbLevels = src.nbLevels;
            }
        }
        /// <summary>
        /// Leaves every field null or zero for derived types that fill the state themselves.
        /// </summary>
        protected ProtDefectAreaData() { }
        #endregion
        #region private methods
        /// <summary>
        /// Maps a sample's inspection module to the defect type used for its entry; any module not
        /// listed, including maculature and cut, yields DefectTypes.Undefined.
        /// </summary>
        private DefectTypes GetDefTypeFromSampleModuleType(InspectionModules module)
        {
            // macu and cut for samples are not handled in this component
            DefectTypes type = DefectTypes.Undefined;
            switch (module)
            {
                case InspectionModules.MODULE_DEFECT:
                    type = DefectTypes.Defect;
                    break;
                case InspectionModules.MODULE_PINHOLE:
                    type = DefectTypes.Hole;
                    break;
                case InspectionModules.MODULE_THICKNESS:
                    type = DefectTypes.Thickness;
                    break;
                case InspectionModules.MODULE_WIDTH:
                    type = DefectTypes.Width;
                    break;
                case InspectionModules.MODULE_EDGEPOSITION:
                    type = DefectTypes.EdgeShift;
                    break;
            }
            return type;
        }
        /// <summary>
        /// Builds entries in three passes (maculature, defect groups, samples) into one list, then
        /// sorts it with RangeAtFixPosComparer; the result is never null, but may be empty.
        /// </summary>
        private List<MeasAtFixPos> GetSortedMeasPosList(Dictionary<string, DefectGroupData> allDefects, Dictionary<string,MaculatureAreaData>macuInfo,
            Dictionary<string, MaculatureAreaData> macuCut, SampleInspectionData allSampleData, Dictionary<string, LaneDefData>laneInfo,
            bool accountMacu, bool accountDefects, bool accountSamples, ReelData.PosInFormatMode startPosInFormat, bool adaptToFormatLength, bool skipDefectsAlongProtocol, bool separateLanes)
        {
            DefectGroupData currDefData;
            MaculatureAreaData currMacu;
            List<MeasAtFixPos> sortedInfo = new List<MeasAtFixPos>();
            if ((macuInfo != null) && accountMacu)
            {
                // Maculature entries carry only lanes whose status is valid; with no laneInfo they
                // carry a null lane dictionary and so match no lane in the per-lane queries.
                Dictionary<string, LaneDefData> lanes = null;
                if (laneInfo != null)
                {
                    lanes = new Dictionary<string, LaneDefData>();
                    foreach (KeyValuePair<string, LaneDefData> entry in laneInfo)
                    {
                        if (entry.Value.Status == InspectionStatus.STATUS_VALID)
                        {
                            lanes.Add(entry.Key, entry.Value);
                        }
                    }
                }
                foreach (string currKey in macuInfo.Keys)
                {
                    // The key comes from the same dictionary, so this lookup always finds a value.
                    macuInfo.TryGetValue(currKey, out currMacu);
                    // Maculature entries pass true in the flag slot where samples pass their error
                    // state, with no class, image or image positions.
                    sortedInfo.Add(new MeasAtFixPos(currKey, (RangeFormatDateTimePos)currMacu, DefectTypes.Macu, "", true, lanes, macuCut, null, Rect.Empty, Double.NaN, Double.NaN, startPosInFormat, adaptToFormatLength));
                }
            }
            if (allDefects != null && accountDefects)
            {
                // One dictionary is reused for every group and cleared at the start of each, so it
                // collects only the current group's lanes.
                Dictionary<string, LaneDefData> allPlaces = new Dictionary<string, LaneDefData>();
                RangeFormatDateTimePos defectPosInfo;
                foreach (string defKey in allDefects.Keys)
                {
                    currDefData = allDefects[defKey];
                    allPlaces.Clear();
                    defectPosInfo = null;
                    // A lane contributes to a group only if the lane's status is valid, the group
                    // is assigned to it, its edge status is VALID, it is not cut there, the winder
                    // has not suppressed it, and it is not TAKEN while skipDefectsAlongProtocol is
                    // set.
                    foreach (KeyValuePair<string, LaneDefData> currLane in laneInfo)
                    {
                        if (currLane.Value.Status == InspectionStatus.STATUS_VALID)
                        {
                            if (currDefData.AssignedTo(currLane.Key))
                            {
                                if (currDefData.Status(currLane.Key) == DefectData.EdgeStatus.VALID)
                                {
                                    if (!currDefData.IsCut(currLane.Key))
                                    {
                                        if (currDefData.WinderStatus(currLane.Key) != DefectData.ProcessStatus.SUPPRESSED)
                                        {
                                            if (!(skipDefectsAlongProtocol && currDefData.WinderStatus(currLane.Key) == DefectData.ProcessStatus.TAKEN))
                                            {
                                                // In per-lane mode each qualifying lane gets its own
                                                // entry with that lane's range and majority class,
                                                // so the same group id can appear several times.
                                                if (separateLanes)
                                                {
                                                    // separate entries for correct online in protocol representation
                                                    List<DefectData> defs = currDefData.Defects(currLane.Key);
                                                    String currentImgSrc = null;
                                                    Rect currentCoords = Rect.Empty;
                                                    double y1 = double.NaN;
                                                    double y2 = double.NaN;
                                                    if (defs != null)
                                                    {
                                                        // When several defects carry image info, the last
                                                        // one wins. y1 and y2 are absolute positions: mean
                                                        // position 1200 with image rectangle top -5 and
                                                        // bottom 15 gives 1195 and 1215.
                                                        foreach (DefectData def in defs)
                                                        {
                                                            if (def.ImageInfo != null)
                                                            {
                                                                currentImgSrc = def.ImageInfo.Name;
                                                                currentCoords = def.ImageInfo.AdaptedOrig;
                                                                y1 = ((double)def.AbsFormatMeanPosition + currentCoords.Top);
                                                                y2 = ((double)def.AbsFormatMeanPosition + currentCoords.Bottom);
                                                            }
                                                        }
                                                    }
                                                    // The entry gets a new one-lane dictionary, so it
                                                    // does not share lane state with other entries.
                                                    sortedInfo.Add(new MeasAtFixPos(defKey, currDefData.Range(currLane.Key), DefectTypes.Defect, currDefData.MajorityClass(currLane.Key), true, new Dictionary<string, LaneDefData>(1) { { currLane.Key, currLane.Value } }, macuCut, currentImgSrc, currentCoords, y1, y2, startPosInFormat, adaptToFormatLength));
                                                }
                                                else
                                                {
                                                    // In merged mode the lane is only collected; the
                                                    // first lane's range is wrapped in a new
                                                    // RangeFormatDateTimePos and later lanes are joined
                                                    // to it with Unify, so the entry covers all lanes'
                                                    // ranges.
                                                    allPlaces.Add(currLane.Key, currLane.Value);
                                                    if (defectPosInfo == null)
                                                    {
                                                        defectPosInfo = new RangeFormatDateTimePos(currDefData.Range(currLane.Key));
                                                    }
                                                    else
                                                    {
                                                        defectPosInfo = defectPosInfo.Unify(currDefData.Range(currLane.Key));
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    // A group with no qualifying lane produces no entry; otherwise exactly one
                    // entry lists all collected lanes.
                    if (allPlaces.Count > 0)
                    {
                        // adapt to simultanous lane calculation, show in all defect lane icons, but list only once
                        List<DefectData> defs = currDefData.DefectsList();
                        String currentImgSrc = null;
                        Rect currentCoords = Rect.Empty;
                        double y1 = double.NaN;
                        double y2 = double.NaN;
                        if (defs != null)
                        {
                            foreach (DefectData def in defs)
                            {
                                if (def.ImageInfo != null)
                                {
                                    currentImgSrc = def.ImageInfo.Name;
                                    currentCoords = def.ImageInfo.AdaptedOrig;
                                    y1 = ((double)def.AbsFormatMeanPosition + currentCoords.Top);
                                    y2 = ((double)def.AbsFormatMeanPosition + currentCoords.Bottom);
                                }
                            }
                        }
                        // MajorityClass is asked without a lane key because this entry stands for
                        // all collected lanes at once.
                        sortedInfo.Add(new MeasAtFixPos(defKey, defectPosInfo, DefectTypes.Defect, currDefData.MajorityClass(null), true, allPlaces, macuCut, currentImgSrc, currentCoords, y1, y2, startPosInFormat, adaptToFormatLength));
                    }
                }
            }
            if (allSampleData != null && accountSamples)
            {
                // matchingLanes is reused and cleared for each sample, like allPlaces above.
                List<SampleMeasureData> allSamples = allSampleData.GetMeasures();
                Dictionary<string, LaneDefData> matchingLanes = new Dictionary<string, LaneDefData>();
                double[] laneIntersectionXPosUpLeft;
                DefectTypes currType;
                foreach (SampleMeasureData sample in allSamples)
                {
                    currType = GetDefTypeFromSampleModuleType(sample.Type);
                    // The sample's horizontal extent, in upper-left origin, is tested against each
                    // valid lane; the intersection positions are only an out argument and are not
                    // used.
                    SectionXExtend sampleRange = sample.SectionX_UpperLeftOrigin();
                    matchingLanes.Clear();
                    foreach (KeyValuePair<string, LaneDefData> laneEntry in laneInfo)
                    {
                        // laneInfo[laneEntry.Key] is the same object as laneEntry.Value; both
                        // checks must hold for the lane to match.
                        if ((laneInfo[laneEntry.Key].Status == InspectionStatus.STATUS_VALID) && laneInfo[laneEntry.Key].Intersect(sampleRange.Left, sampleRange.Right, out laneIntersectionXPosUpLeft))
                        {
                            matchingLanes.Add(laneEntry.Key, laneEntry.Value);
                        }
                    }
                    // Samples that overlap no valid lane are dropped from the position lists,
                    // though GetSampleMeasStats still counts them.
                    if (matchingLanes.Any())
                    {
                        // A sample counts as an error only when IsError is true and its status is
                        // ERROR; it has no image rectangle, and its absolute start and end fill
                        // the image position slots.
                        sortedInfo.Add(new MeasAtFixPos(sample.Id, (SectionFormatDateTime)sample, currType, "", (sample.IsError() && (sample.Status() == MeasureData.EdgeStatus.ERROR)), matchingLanes, macuCut, sample.ImgSrc, Rect.Empty, sample.AbsStartPosition, sample.AbsEndPosition, startPosInFormat, adaptToFormatLength));
                    }
                }
            }
            // Sorting gives GetAreaDetailsFromList the ordering its gap check depends on.
            if (sortedInfo.Count > 0)
            {
                sortedInfo.Sort(new RangeAtFixPosComparer());
            }
            return sortedInfo;
        }
        /// <summary>
        /// Sweeps an ordered list and groups consecutive entries into one area while they overlap,
        /// comparing the running maximum end with the next start; returns null for null input and
        /// an empty list for empty input.
        /// </summary>
        private List<MeasAreaDetailsData> GetAreaDetailsFromList(List<MeasAtFixPos> currentToRegard)
        {
            List<MeasAreaDetailsData> measAreaDetailsData = null;
            if (currentToRegard != null)
            {
                measAreaDetailsData = new List<MeasAreaDetailsData>();
                bool endAreaFlag = false;
                // maxEndPos and lastMergedArea are not reset between areas; because a new area
                // starts only when the next start is at or past maxEndPos, the carried value does
                // not block the next area's update.
                double maxEndPos = 0.0f;
                double minStartPos = 0.0f;
                MeasAtFixPos lastMergedArea = null;
                MeasAtFixPos firstFormatPosArea;
                int i = 0;
                while (i < currentToRegard.Count)
                {
                    endAreaFlag = false;
                    // Each area gets its own detail list, which is handed to MeasAreaDetailsData
                    // at the end of the inner loop.
                    List<MeasDetailData> detailData = new List<MeasDetailData>();
                    minStartPos = currentToRegard[i].StartPos;
                    firstFormatPosArea = currentToRegard[i];
                    while (i < currentToRegard.Count && !endAreaFlag)
                    {
                        List<LaneAccess> laneAccess = new List<LaneAccess>();
                        // Every lane in laneDef is classified for this entry: lanes failing
                        // IsValid are left out, non-valid status gives NOT_DEFINED, lanes not in
                        // the entry give NO_ACCESS, and lanes in the entry give ACCESS only for a
                        // defect whose edge status there is VALID, otherwise NO_DETECTION.
                        foreach (KeyValuePair<string, LaneDefData> entry in laneDef)
                        {
                            if (entry.Value.IsValid())
                            {
                                if (entry.Value.Status == InspectionStatus.STATUS_VALID)
                                {
                                    if (currentToRegard[i].Lanes.Contains(entry.Key))
                                    {
                                        if (currentToRegard[i].Type == DefectTypes.Defect)
                                        {
                                            // Requires the entry's Id to be a key of defects; a
                                            // Defect entry whose id is missing makes the indexer
                                            // throw.
                                            if (defects[currentToRegard[i].Id].Status(entry.Key) == DefectData.EdgeStatus.VALID)
                                            {
                                                laneAccess.Add(new LaneAccess(entry.Key, LaneAccess.LAccessStatus.LAS_ACCESS));
                                            }
                                            else
                                            {
                                                laneAccess.Add(new LaneAccess(entry.Key, LaneAccess.LAccessStatus.LAS_NO_DETECTION));
                                            }
                                        }
                                        else
                                        {
                                            laneAccess.Add(new LaneAccess(entry.Key, LaneAccess.LAccessStatus.LAS_NO_DETECTION));
                                        }
                                    }
                                    else
                                    {
                                        laneAccess.Add(new LaneAccess(entry.Key, LaneAccess.LAccessStatus.LAS_NO_ACCESS));
                                    }
                                }
                                else
                                {
                                    laneAccess.Add(new LaneAccess(entry.Key, LaneAccess.LAccessStatus.LAS_NOT_DEFINED));
                                }
                            }
                        }
                        // Looks for an earlier detail with the same id in this area, which happens
                        // when per-lane entries repeat a defect group; int.MaxValue is only a
                        // sentinel that any real start beats.
                        double currentDetectorMinStart = int.MaxValue;
                        String currentDetMinTime = "";
                        double currentDetectorMaxEnd = 0.0f;
                        String currentDetMaxTime = "";
                        int currentDetIndex = -1;
                        for (int detIndex = 0; detIndex < detailData.Count; ++detIndex)
                        {
                            MeasDetailData currentDetails = detailData[detIndex];
                            if (currentDetails.Id() == currentToRegard[i].Id)
                            {
                                if (currentDetails.Start() < currentDetectorMinStart)
                                {
                                    currentDetectorMinStart = currentDetails.Start();
                                    currentDetMinTime = currentDetails.StartTime();
                                }
                                if (currentDetails.End() > currentDetectorMaxEnd)
                                {
                                    currentDetectorMaxEnd = currentDetails.End();
                                    currentDetMaxTime = currentDetails.EndTime();
                                }
                                currentDetIndex = detIndex;
                            }
                        }
                        // Only the last matching detail is replaced. If the new entry lies inside
                        // the known range, nothing is added and its lane access is not recorded.
                        if (currentDetIndex >= 0)
                        {
                            if (currentToRegard[i].StartPos < currentDetectorMinStart || currentToRegard[i].EndPos > currentDetectorMaxEnd)
                            {
                                // adapt MeasDetail area into start and end
                                detailData.RemoveAt(currentDetIndex);
                                // The extended detail takes the wider bounds, with each time from
                                // the side that supplied that bound. Example: existing 100 to 150,
                                // new 120 to 170 gives 100 with the existing start time and 170
                                // with the new end time.
                                detailData.Add(new MeasDetailData(currentToRegard[i].Id, currentToRegard[i].Type, currentToRegard[i].IsError, Math.Min(currentDetectorMinStart, currentToRegard[i].StartPos), Math.Max(currentDetectorMaxEnd, currentToRegard[i].EndPos),laneAccess, currentToRegard[i].ImgSrc, currentToRegard[i].ImgCoords, currentToRegard[i].ImgSrcStartAbsPos, currentToRegard[i].ImgSrcEndAbsPos, 
                                    currentDetectorMinStart < currentToRegard[i].StartPos ? currentDetMinTime : currentToRegard[i].StartTime, 
                                    currentDetectorMaxEnd > currentToRegard[i].EndPos ? currentDetMaxTime : currentToRegard[i].EndTime));
                            }
                        }
                        else
                        {
                            detailData.Add(new MeasDetailData(currentToRegard[i].Id, currentToRegard[i].Type, currentToRegard[i].IsError, currentToRegard[i].StartPos, currentToRegard[i].EndPos, laneAccess, currentToRegard[i].ImgSrc, currentToRegard[i].ImgCoords, currentToRegard[i].ImgSrcStartAbsPos, currentToRegard[i].ImgSrcEndAbsPos, currentToRegard[i].StartTime, currentToRegard[i].EndTime));
                        }
                        // Using >= lets a later entry with an equal end become lastMergedArea.
                        if (currentToRegard[i].EndPos >= maxEndPos)
                        {
                            maxEndPos = currentToRegard[i].EndPos;
                            lastMergedArea = currentToRegard[i];
                        }
                        // An area closes when the next entry starts at or after the largest end
                        // seen. Example: A 0 to 10, B 5 to 8, C 10 to 20 give area A plus B (last
                        // A), then area C, so touching ranges are not merged.
                        if ((i + 1) < currentToRegard.Count)
                        {
                            if (maxEndPos <= currentToRegard[i + 1].StartPos)
                            {
                                endAreaFlag = true;
                            }
                        }
                        ++i;
                    }
                    // create values
                    measAreaDetailsData.Add(new MeasAreaDetailsData(firstFormatPosArea, lastMergedArea, detailData));
                }
            }
            // The finished areas are re-sorted with MeasAreaDetailsPosComparer rather than relying
            // on the order they were built in.
            if (measAreaDetailsData != null)
            {
                if (measAreaDetailsData.Count > 0)
                {
                    measAreaDetailsData.Sort(new MeasAreaDetailsPosComparer());
                }
            }
            return measAreaDetailsData;
        }
        #endregion
        #region public/internal methods
        /// <summary>
        /// Uses the per-lane list with no type or error filter, so every entry, including non-error
        /// samples, takes part in the merge.
        /// </summary>
        internal List<MeasAreaDetailsData> GetMeasAreaDetails()
        {
            return GetAreaDetailsFromList(typePosListAllLanes);
        }

        /// <summary>
        /// Error entries of type Defect and Macu are merged together per lane, so a maculature area
        /// can absorb overlapping defects.
        /// </summary>
        internal Dictionary<string, List<DefectAreaData>> GetAllDefect100MacuAreaPerLane()
        {
            Dictionary<string, List<DefectAreaData>> areaData = GetAreaTypesPerLane(new List<DefectTypes>() { DefectTypes.Defect, DefectTypes.Macu });
            return areaData;
        }

        /// <summary>
        /// Same per-lane merge as above, but with maculature entries only.
        /// </summary>
        internal Dictionary<string, List<DefectAreaData>> GetAllMacuAreaPerLane()
        {
            Dictionary<string, List<DefectAreaData>> areaData = GetAreaTypesPerLane(new List<DefectTypes>() { DefectTypes.Macu });
            return areaData;
        }

        /// <summary>
        /// Returns null when typePosList, laneDef or types is null; otherwise every lane passing
        /// IsValid with valid status gets a list, possibly empty, and other lanes get no key.
        /// </summary>
        private Dictionary<string, List<DefectAreaData>> GetAreaTypesPerLane(List<DefectTypes> types)
        {
            Dictionary<string, List<DefectAreaData>> areaData = null;
            List<MeasAtFixPos> currentLaneElements = null;
            if (typePosList != null)
            {
                if (laneDef != null && types != null)
                {
                    areaData = new Dictionary<string, List<DefectAreaData>>();
                    foreach (string laneKey in laneDef.Keys)
                    {
                        if (laneDef[laneKey].IsValid())
                        {
                            if (laneDef[laneKey].Status == InspectionStatus.STATUS_VALID)
                            {
                                currentLaneElements = new List<MeasAtFixPos>();
                                // Uses the merged-lane list, so a group spanning several lanes is
                                // added to each of those lanes with its unified range.
                                foreach (MeasAtFixPos typePos in typePosList)
                                {
                                    if (typePos.IsError)
                                    {
                                        if (types.Contains(typePos.Type))
                                        {
                                            if (typePos.Lanes != null)
                                            {
                                                if (typePos.Lanes.Contains(laneKey))
                                                {
                                                    currentLaneElements.Add(typePos);
                                                }
                                            }
                                        }
                                    }
                                }
                                // A non-null list always yields a non-null area list, so each
                                // listed lane always maps to a list.
                                List<MeasAreaDetailsData> areaDetails = GetAreaDetailsFromList(currentLaneElements);
                                areaData.Add(laneKey, ExtractDefDetailsFromMeasDetails(areaDetails, new string[] { laneKey }));
                            }
                        }
                    }
                }
            }
            return areaData;
        }

        /// <summary>
        /// Result is class, then lane, then merged areas, built only from error Defect entries;
        /// returns null when typePosList, sortedDefClasses or laneDef is null.
        /// </summary>
        internal Dictionary<string, Dictionary<string, List<DefectAreaData>>> GetDefect100ClassesAreaPerLane()
        {
            Dictionary<string, Dictionary<string, List<DefectAreaData>>> areaData = null;
            if (typePosList != null)
            {
                if (sortedDefClasses != null && laneDef != null)
                {
                    areaData = new Dictionary<string, Dictionary<string, List<DefectAreaData>>>();
                    Dictionary<string, List<MeasAtFixPos>> currentEdElements = new Dictionary<string, List<MeasAtFixPos>>();
                    // init with classes
                    foreach (string defClass in sortedDefClasses)
                    {
                        if (!currentEdElements.ContainsKey(defClass))
                        {
                            currentEdElements.Add(defClass, new List<MeasAtFixPos>());
                        }
                    }
                    // The class buckets are shared across lanes and cleared per lane; this is
                    // allowed because each bucket is fully processed before the next lane begins.
                    foreach (string laneKey in laneDef.Keys)
                    {
                        if (laneDef[laneKey].IsValid())
                        {
                            if (laneDef[laneKey].Status == InspectionStatus.STATUS_VALID)
                            {
                                // make empty entries for this lane and group according to class
                                foreach (KeyValuePair<string, List<MeasAtFixPos>> entry in currentEdElements)
                                {
                                    entry.Value.Clear();
                                }
                                // iterate and distribute defects along classes
                                foreach (MeasAtFixPos typePos in typePosList)
                                {
                                    if (typePos.IsError)
                                    {
                                        if (typePos.Type == DefectTypes.Defect)
                                        {
                                            if (typePos.Lanes != null)
                                            {
                                                if (typePos.Lanes.Contains(laneKey))
                                                {
                                                    // Entries whose class was not seeded from
                                                    // sortedDefClasses are dropped for every lane.
                                                    if (currentEdElements.ContainsKey(typePos.TypeClass))
                                                    {
                                                        currentEdElements[typePos.TypeClass].Add(typePos);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                                foreach (KeyValuePair<string, List<MeasAtFixPos>> entry in currentEdElements)
                                {
                                    List<MeasAreaDetailsData> areaDetails = GetAreaDetailsFromList(entry.Value);
                                    List<DefectAreaData> newDataList = ExtractDefDetailsFromMeasDetails(areaDetails, new string[] { laneKey });
                                    // For a non-null bucket this list is never null, so every
                                    // seeded class gets an entry for every valid lane, even when
                                    // it holds no areas.
                                    if (newDataList != null)
                                    {
                                        if (!areaData.ContainsKey(entry.Key))
                                        {
                                            areaData.Add(entry.Key, new Dictionary<string, List<DefectAreaData>>());
                                        }
                                        // Guards against adding the same lane to a class twice.
                                        if (!areaData[entry.Key].ContainsKey(laneKey))
                                        {
                                            areaData[entry.Key].Add(laneKey, newDataList);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return areaData;
        }

        /// <summary>
        /// For each merged area, takes the class of the defect with the highest class level. A macu
        /// in the area raises the level to nbLevels - 1. A defect after the macu can still set
        /// the class, but it never lowers the level.
        /// </summary>
        private List<DefectAreaData> ExtractDefDetailsFromMeasDetails(List<MeasAreaDetailsData> areaDetails, string[] laneInfo)
        {
            // Returns null only for null input; each merged area yields exactly one
            // DefectAreaData.
            List<DefectAreaData> defDetails = null;
            if (areaDetails != null)
            {
                defDetails = new List<DefectAreaData>();
                foreach (MeasAreaDetailsData detail in areaDetails)
                {
                    String classRelevant = null;
                    ushort currHighestLevel = 0;
                    bool hasMacuArea = false;
                    String id;
                    foreach (MeasDetailData measDetails in detail.MeasDetails())
                    {
                        if (measDetails.Type() == DefectTypes.Defect)
                        {
                            id = measDetails.Id();
                            // classRelevant == null lets the first defect set the class even at
                            // level 0; equal levels keep the earlier class. Example with nbLevels
                            // 5: defect level 2 class x, then macu raises level to 4, then defect
                            // level 3 keeps class x and level 4.
                            if (defects[id].HighestClassLevel() > currHighestLevel || classRelevant == null)
                            {
                                currHighestLevel = Math.Max(currHighestLevel, defects[id].HighestClassLevel());
                                classRelevant = defects[id].MajorityClass();
                            }
                        }
                        else if (measDetails.Type() == DefectTypes.Macu)
                        {
                            hasMacuArea = true;
                            // An area holding only maculature keeps classRelevant null with level
                            // nbLevels - 1.
                            currHighestLevel = (ushort)(nbLevels - 1);
                        }
                    }
                    defDetails.Add(new DefectAreaData(detail, hasMacuArea, laneInfo, classRelevant, currHighestLevel));
                }
            }
            return defDetails;
        }

        /// <summary>
        /// Returns null when laneDef is null, empty, or has no lane passing IsValid. startPos and
        /// endPos are only used as the span of the FLAWED_QUALITY area for lanes whose status is
        /// not valid.
        /// </summary>
        internal Dictionary<string, List<ReportArea>> GetAllDefect100MacuReportAreaPerLane(double startPos, double endPos, out bool lanePosAscending)
        {
            Dictionary<string, List<ReportArea>> areaData = null;
            lanePosAscending = true;
            if (laneDef != null)
            {
                if (laneDef.Any())
                {
                    // Compares the first and last lanes in enumeration order; equal starts count
                    // as ascending. The out value is set to true first so that it has a value on
                    // every return path.
                    if (laneDef.Last().Value.Start_LeftUpperOrigin >= laneDef.First().Value.Start_LeftUpperOrigin)
                    {
                        lanePosAscending = true;
                    } else
                    {
                        lanePosAscending = false;
                    }
                    foreach (string laneKey in laneDef.Keys)
                    {
                        if (laneDef[laneKey].IsValid())
                        {
                            if (areaData == null)
                            {
                                areaData = new Dictionary<string, List<ReportArea>>();
                            }
                            List<ReportArea> areas = new List<ReportArea>();
                            List<MeasAtFixPos> currentLaneElements = null;
                            // Lanes that are valid and have valid status get one ERROR area per
                            // merged defect or maculature area. If typePosList is null, such a
                            // lane gets an empty list.
                            if (laneDef[laneKey].Status == InspectionStatus.STATUS_VALID)
                            {
                                if (typePosList != null)
                                {
                                    currentLaneElements = new List<MeasAtFixPos>();
                                    foreach (MeasAtFixPos typePos in typePosList)
                                    {
                                        if (typePos.IsError)
                                        {
                                            if (typePos.Type == DefectTypes.Defect || typePos.Type == DefectTypes.Macu)
                                            {
                                                if (typePos.Lanes != null)
                                                {
                                                    if (typePos.Lanes.Contains(laneKey))
                                                    {
                                                        currentLaneElements.Add(typePos);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    List<MeasAreaDetailsData> areaDetails = GetAreaDetailsFromList(currentLaneElements);
                                    List<DefectAreaData> defDetails = ExtractDefDetailsFromMeasDetails(areaDetails, new string[] { laneKey });
                                    if (defDetails != null)
                                    {
                                        foreach (DefectAreaData detail in defDetails)
                                        {
                                            areas.Add(new ReportArea(detail.StartPos, detail.EndPos, ReportArea.ReportAreaType.ERROR));
                                        }
                                    }
                                }
                            } else
                            {
                                // A lane that passes IsValid without valid status is marked over
                                // the whole requested span rather than being left out.
                                areas.Add(new ReportArea(startPos, endPos, ReportArea.ReportAreaType.FLAWED_QUALITY));
                            }
                            areaData.Add(laneKey, areas);
                        }
                    }
                }
            }
            return areaData;
        }
        /// <summary>
        /// Counts valid sample measurements of the given module, with UNKNOWN matching every
        /// module; both outputs are zero when there is no sample data.
        /// </summary>
        public void GetSampleMeasStats(InspectionModules type, out int nbGood, out int nbFail)
        {
            nbGood = nbFail = 0;
            if (sampleData != null)
            {
                List<SampleMeasureData> data = sampleData.GetMeasures();
                foreach (SampleMeasureData measure in data)
                {
                    if (measure.IsValid())
                    {
                        if (type == InspectionModules.UNKNOWN || type == measure.Type)
                        {
                            // A measurement with IsError true but status other than ERROR is
                            // counted in neither total. Example: statuses error/ERROR, error/other
                            // and no error give nbFail 1 and nbGood 1.
                            if (measure.IsError())
                            {
                                if (measure.Status() == MeasureData.EdgeStatus.ERROR)
                                {
                                    nbFail += 1;
                                }
                            }
                            else
                            {
                                nbGood += 1;
                            }
                        }
                    }
                }
            }
        }
        #endregion
    }
}
