using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Runtime.Serialization;

namespace SyraTro.Reel
{
    /// <summary>
    /// Group of defects detected at the same spot in parallel by several systems
    /// </summary>
    [DataContract]
    public class DefectGroupData
    {
        /// <summary>
        /// Data about base edit groups
        /// </summary>
        [DataMember]
        protected DefectEditData editInfo;

        /// <summary>
        /// Data about base winder groups
        /// </summary>
        [DataMember]
        protected DefectWinderData winderInfo;

        /// <summary>
        /// Lookup table to find a defect detected by the base formatting (identified by its format number) from its ID (link between winder and edit groups)
        /// </summary>
        [DataMember]
        protected Dictionary<string, DefectData> defects;

        /// <summary>
        /// Used when no defect is detected: position interval without major defect
        /// </summary>
        [DataMember]
        private Dictionary<string, RangeFormatDateTimePos> rangesByUseAreas;

        [DataMember]
        private double leftCoord;
        [DataMember]
        private double rightCoord;

        /// <summary>
        /// The empty private setter lets the data contract serializer accept this member; the value
        /// always comes from leftCoord, so anything written through the setter is discarded.
        /// </summary>
        [DataMember]
        public double Left
        {
            get
            {
                return leftCoord;
            }
            private set { }
        }

        /// <summary>
        /// Same pattern as Left: the setter exists for serialization only and the value always
        /// comes from rightCoord.
        /// </summary>
        [DataMember]
        public double Right
        {
            get
            {
                return rightCoord;
            }
            private set { }
        }

        /// <summary>
        /// For datacontract serialization - default constructor
        /// </summary>
        protected DefectGroupData()
        {
            // Only the defect table is created here; the range table stays null until
            // calcDefaultAssigns runs with a lane definition.
            defects = new Dictionary<string, DefectData>();
        }

        /// <summary>
        /// Copy constructor - keep that to keep inheritance in back compatibility
        /// </summary>
        internal DefectGroupData(DefectGroupData defGr) 
        {
            if (defGr != null)
            {
                // The references are shared, not cloned, so the new group and the source see the
                // same defect and range dictionaries and changes to either show in both.
                editInfo = defGr.editInfo;
                winderInfo = defGr.winderInfo;
                defects = defGr.defects;
                rangesByUseAreas = defGr.rangesByUseAreas;
                leftCoord = defGr.leftCoord;
                rightCoord = defGr.rightCoord;
            }
        }

        /// <summary>
        /// Calculate assignments of defects depending on specific data already available
        /// </summary>
        /// <param name="sensSets"></param>
        /// <param name="currLaneDef"></param>
        /// <param name="protocol"></param>
        /// <param name="cutPosList"></param>
        public void calcDefaultAssigns(InspectionSensitivitySets sensSets, LanesData currLaneDef,
                                HundredProcInspectionStatusProtocol protocol, ReelProtocolPositionAccessData posAccess,
                                CutPositions cutPosList)
        {
            // Contextual assignments for each defect
            if (defects != null)
            {
                foreach (DefectData def in defects.Values)
                {
                    // Absolute positions are computed before the range step below, which reads
                    // AbsStartPosition and AbsEndPosition from these defects.
                    def.calcAbsPosAssigns(posAccess, cutPosList);
                    // Lane assignment must come before the range step, which selects defects per
                    // lane through AssignedTo.
                    def.CalcLaneAssigns(currLaneDef);
                    def.calcRefImgAssign(protocol);
                    def.calcSensSetAssign(sensSets);
                }

                // Calculate range data (start position with first defect-start lane)
                if (currLaneDef != null)
                {
                    if (currLaneDef.Lanes != null)
                    {
                        // The range table is rebuilt from scratch on every call, so ranges from a
                        // previous lane definition never survive; when currLaneDef or its Lanes is
                        // null, the old table is kept unchanged.
                        rangesByUseAreas = new Dictionary<string, RangeFormatDateTimePos>();
                        List<DefectData> defList;
                        DefectData firstDef = null;
                        DefectData lastDef = null;

                        foreach (string lane in currLaneDef.Lanes.Keys)
                        {
                            // Both trackers are reset per lane so one lane's extremes cannot leak
                            // into the next lane's range.
                            lastDef = firstDef = null;
                            // Defects assigned to the lane under consideration
                            defList = Defects(lane);

                            if (defList != null)
                            {
                                if (defList.Count > 0)
                                {
                                    // Search for first defect
                                    foreach (DefectData def in defList)
                                    {
                                        // Strict comparisons keep the earliest-listed defect on
                                        // ties, so with equal start positions the first one
                                        // enumerated becomes the range start.
                                        if (firstDef == null || def.AbsStartPosition < firstDef.AbsStartPosition)
                                        {
                                            firstDef = def;
                                        }
                                        // The end defect is chosen on its own end position, which
                                        // can be a different defect from the one with the earliest
                                        // start, e.g. starts 10 and 12 with ends 30 and 25 give
                                        // the range 10 to 30.
                                        if (lastDef == null || def.AbsEndPosition > lastDef.AbsEndPosition)
                                        {
                                            lastDef = def;
                                        }
                                    }
                                    // Only lanes with at least one assigned defect get a range
                                    // entry; a lane with no defects is absent, so AbsStart, AbsEnd
                                    // and Range for it fall back to their defaults.
                                    rangesByUseAreas.Add(lane, new RangeFormatDateTimePos(firstDef, lastDef));
                                }
                            }

                        }

                    }
                }

                // Min & max coords: absolute position, and circumferential
                if (defects != null)
                {
                    // Starting at the opposite extremes lets the first usable rectangle set both
                    // bounds; if every defect yields Rect.Empty, Left stays Double.MaxValue and
                    // Right stays Double.MinValue.
                    leftCoord = Double.MaxValue;
                    rightCoord = Double.MinValue;
                    foreach (DefectData def in defects.Values)
                    {
                        Rect upLeftCoords = def.Section_UpperLeftOrigin();
                        // Rect.Empty has infinite, negative sizes, so letting it through would
                        // push the bounds to infinity.
                        if (upLeftCoords != Rect.Empty)
                        {
                            leftCoord = Math.Min(leftCoord, upLeftCoords.Left);
                            rightCoord = Math.Max(rightCoord, upLeftCoords.Right);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Update absolute positions (when cut positions changed)
        /// </summary>
        /// <param name="cutPosList"></param>
        public void UpdateAbsPositions(CutPositions cutPosList)
        {
            if (defects != null)
            {
                foreach (DefectData def in defects.Values)
                {
                    def.UpdateAbsPositions(cutPosList);
                }
                if (rangesByUseAreas != null)
                {
                    foreach (RangeFormatDateTimePos range in rangesByUseAreas.Values)
                    {
                        range.UpdateAbsPositions(cutPosList);
                    }
                }
            }
        }

        /// <summary>
        /// Calculate edit groups
        /// </summary>
        /// <param name="useAreaDef"></param>
        public void CalcEditUseAreaAssigns(UseAreasData useAreaDef)
        {
            if (defects != null)
            {
                foreach (DefectData def in defects.Values)
                {
                    def.CalcEditUseAreaAssigns(useAreaDef);
                }
            }
        }

        /// <summary>
        /// Calculate winder groups
        /// </summary>
        /// <param name="useAreaDef"></param>
        public void CalcWinderUseAreaAssigns(UseAreasData useAreaDef)
        {
            if (defects != null)
            {
                foreach (DefectData def in defects.Values)
                {
                    def.CalcWinderUseAreaAssigns(useAreaDef);
                }
            }
        }

        /// <summary>
        /// Calculate sub protocol assignments
        /// </summary>
        /// <param name="subProtDef"></param>
        public void CalcSubProtAssigns (SubProtocolSet subProtDef)
        {
            if (defects != null)
            {
                foreach (DefectData def in defects.Values)
                {
                    def.CalcSubProtAssigns(subProtDef);
                }
            }
        }

        /// <summary>
        /// Assign defect level and classes to each defect IF the class is activated (cf. defectLevelClass data)
        /// </summary>
        /// <param name="currDefectLevelClassDef">User defined level class program</param>
        public void calcDefectLevelClassAssigns(DefectLevelClassData currDefectLevelClassDef)
        {
            DefectData def;
            if (defects != null)
            {
                if (currDefectLevelClassDef != null)
                {
                    foreach (string formatNb in defects.Keys)
                    {
                        // The key comes from the dictionary's own key set, so the lookup always
                        // succeeds and found is not needed.
                        bool found = defects.TryGetValue(formatNb, out def);
                        def.calcDefectLevelClassAssigns (currDefectLevelClassDef);
                    }
                }
            }
        }

        /// <summary>
        /// Does this defect group have a defect assigned to an id (eg. edit lane)
        /// </summary>
        /// <param name="id">Target id (eg lane id)</param>
        /// <returns>has an assignment or not</returns>
        public bool AssignedTo(string id)
        {
            if (defects != null)
            {
                if (defects.Count > 0)
                {
                    foreach (DefectData def in defects.Values)
                    {
                        if (def.AssignedTo(id))
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Absolute start position of defect group
        /// </summary>
        /// <param name="useAreaId">Id of specific use area (eg winder lane for winder), or null for default (default: min of absolute start positions)</param>
        /// <returns></returns>
        public double AbsStart(string useAreaId = null)
        {
            // With no ranges, or an unknown use area, the result stays Double.MaxValue so that a
            // caller comparing positions treats the group as starting beyond any real position.
            double start = double.MaxValue;
            if (rangesByUseAreas != null)
            {
                if (rangesByUseAreas.Any())
                {
                    // A null or empty id means all use areas: the earliest start across every lane
                    // range is returned.
                    if (useAreaId == null || useAreaId == "")
                    {
                        start = Double.MaxValue;
                        foreach (RangeFormatDateTimePos range in rangesByUseAreas.Values)
                        {
                            double thisStart = range.StartAbsPosition;
                            if (thisStart < start)
                            {
                                start = thisStart;
                            }
                        }
                    }

                    else if (rangesByUseAreas.ContainsKey(useAreaId))
                    {
                        start = rangesByUseAreas[useAreaId].StartAbsPosition;
                    }

                }
            }
            return start;
        }

        /// <summary>
        /// Absolute end position of defect group
        /// </summary>
        /// <param name="useAreaId">Id of specific use area (eg winder lane for winder), or null for default (default: max of absolute end positions)</param>
        /// <returns></returns>
        public double AbsEnd(string useAreaId = null)
        {
            // With no ranges, or an unknown use area, the result stays Double.MinValue, the mirror
            // of AbsStart's default.
            double end = double.MinValue;
            if (rangesByUseAreas != null)
            {
                if (rangesByUseAreas.Any())
                {
                    if (useAreaId == null || useAreaId == "")
                    {
                        end = Double.MinValue;
                        foreach (RangeFormatDateTimePos range in rangesByUseAreas.Values)
                        {
                            double thisEnd = range.EndAbsPosition;
                            if (thisEnd > end)
                            {
                                end = thisEnd;
                            }
                        }
                    }

                    else if (rangesByUseAreas != null)
                    {
                        if (rangesByUseAreas.ContainsKey(useAreaId))
                        {
                            return rangesByUseAreas[useAreaId].EndAbsPosition;
                        }
                    }
                }
            }
            return end;
        }

        /// <summary>
        /// Defect status:
        ///       OlderThanX => whatever (meter judgement)
        ///       NoDefect => whatever (meter judgement)
        ///       NotMarked => INVALID
        ///       Marked => INVALID
        ///       Priority1 => whatever
        ///       Priority2 => whatever
        /// </summary>
        /// <param name="laneId"></param>
        /// <returns></returns>
        public DefectData.DefectStatusType Status(String laneId = null)
        {
            if (defects != null)
            {
                if (defects.Count > 0)
                {
                    foreach (DefectData defData in defects.Values)
                    {
                        // A null or empty lane id takes the status of the first defect enumerated,
                        // whatever its lanes; otherwise the first defect assigned to the lane
                        // decides.
                        if ((laneId == null) || (laneId == "") || (defData.AssignedTo(laneId)))
                        {
                            return defData.Status(laneId);
                        }
                    }
                }
            }
            // No defects, or none assigned to the lane, gives StatusInvalid.
            return DefectData.DefectStatusType.StatusInvalid;
        }

        /// <summary>
        /// Change defect group status, and assigned protocol if any
        /// </summary>
        /// <param name="newStatus">new status</param>
        /// <param name="laneId">The lane the winder is currently working on</param>
        /// <returns>Has changed</returns>
        public virtual Boolean SetStatus(DefectData.DefectStatusType newStatus, String laneId)
        {
            // The base group is read-only for status; derived groups must override this to allow
            // changes.
            throw new Exception("Not Supposed to change a DefectGroup Status");
        }

        /// <summary>
        /// Change defect group status, and assigned protocol if any
        /// </summary>
        /// <param name="defId">Defect ID</param>
        /// <param name="newStatus">new status</param>
        /// <param name="useIds">The use area ids (eg: winder lanes)</param>
        /// <returns>Has changed</returns>
        public virtual Boolean SetWinderStatus(String defId, DefectData.DefectWinderStatusType newStatus, List<string> useIds)
        {
            throw new Exception("Not Supposed to change a DefectGroup Winder Status");
        }

        /// <summary>
        /// Status of a defect group with respect to winder 
        /// </summary>
        /// <param name="laneId">the lane the winder is currently working on</param>
        /// <returns></returns>
        public DefectData.DefectWinderStatusType WinderStatus(String laneId)
        {
            // StatusInvalid doubles as "nothing found yet" and as "assigned defects disagree", so
            // the caller cannot tell the two apart.
            DefectData.DefectWinderStatusType status = DefectData.DefectWinderStatusType.StatusInvalid;
            if (defects != null)
            {
                if (defects.Count > 0)
                {
                    foreach (DefectData defData in defects.Values)
                    {
                        if (defData.AssignedTo(laneId))
                        {
                            if (status == DefectData.DefectWinderStatusType.StatusInvalid)
                            {
                                status = defData.WinderStatus(laneId);
                            }
                            else if (status != defData.WinderStatus(laneId))
                            {
                                return DefectData.DefectWinderStatusType.StatusInvalid;
                            }
                        }
                    }
                }
            }
            return status;
        }


        /// <summary>
        /// Is cut cutted the first time, ie previously not cut, but there is a part which is already cut
        /// </summary>
        /// <param name="useAreaId"></param>
        /// <returns></returns>
        internal bool IsCut(string useAreaId = null)
        {
            // A group whose range in this use area is missing or has no length beyond epsVal never
            // counts as cut; a missing range gives MaxValue and MinValue, which fails this test.
            if (this.AbsEnd(useAreaId) <= this.AbsStart(useAreaId) + ReadWriteCoords.epsVal)
            {
                return false;
            }
            else
            {
                bool cut = false;

                if (defects != null)
                {
                    if (defects.Count > 0)
                    {
                        foreach (DefectData defData in defects.Values)
                        {
                            if (defData.AssignedTo(useAreaId))
                            {
                                // A single assigned defect not cut (nor partially cut) keeps the
                                // group in.
                                if ((defData.WinderStatus(useAreaId) == DefectData.DefectWinderStatusType.StatusCut) ||
                                    (defData.WinderStatus(useAreaId) == DefectData.DefectWinderStatusType.StatusPartiallyCut))
                                {
                                    cut = true;
                                }
                                else
                                {
                                    return false;
                                }
                            }
                        }
                    }
                }
                // True only when at least one defect is assigned to the use area and all of them
                // are cut.
                return cut;
            }
        }

        internal bool DefectValuesAvailable()
        {
            if (defects != null)
            {
                foreach (DefectData defData in defects.Values)
                {
                    if (defData.ClassInfo != null)
                    {
                        // Values within epsVal of zero count as not available, so a group whose
                        // values are all zero reports false.
                        if (Math.Abs(defData.ClassInfo.CurrentValue) > ReadWriteCoords.epsVal)
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Get defect class values or magnitudes
        /// </summary>
        /// <param name="useValues">Use values instead of magnitudes</param>
        /// <returns>Dictionary of lists (accumulated values for defects in the group)</returns>
        internal Dictionary<string, List<double>> GetValues(bool useValues)
        {
            // Keyed by class name, each list holds one entry per defect of that class in
            // enumeration order, e.g. two "A" defects and one "B" give A with two values and B
            // with one.
            Dictionary<string, List<double>> valsDict = new Dictionary<string, List<double>>();
            if (defects != null)
            {
                foreach (DefectData defData in defects.Values)
                {
                    if (defData.ClassInfo != null)
                    {
                        double val = (useValues ? defData.ClassInfo.CurrentValue : defData.ClassInfo.Magnitude);
                        if (valsDict.ContainsKey(defData.ClassInfo.ClassName))
                        {
                            valsDict[defData.ClassInfo.ClassName].Add(val);
                        }
                        else
                        {
                            valsDict.Add(defData.ClassInfo.ClassName, new List<double>() { val });
                        }
                    }                    
                }
            }
            return valsDict;
        }

        /// <summary>
        /// Get valid defects
        /// </summary>
        /// <returns>List of defects data</returns>
        public List<DefectData> DefectsList()
        {
            // Returns null rather than an empty list when the group holds no defects, but an empty
            // list when defects exist and none is valid; callers must handle both.
            List<DefectData> assignedDefects = null;
            if (defects != null)
            {
                if (defects.Count > 0)
                {
                    assignedDefects = new List<DefectData>();
                    foreach (DefectData def in defects.Values)
                    {
                        if (def.IsValid())
                        {
                            assignedDefects.Add(def);
                        }
                    }
                }
            }
            return assignedDefects;
        }

        /// <summary>
        /// Get assigned defects
        /// </summary>
        /// <param name="useAreaId">Id of specific use area (eg winder lane for winder), or null for default (all assigned defects)</param>
        /// <returns>List of defects data</returns>
        public List<DefectData> Defects(string useAreaId)
        {
            // Unlike DefectsList, this always returns a list, empty when nothing matches.
            List<DefectData> assignedDefects = new List<DefectData>();
            if (defects != null)
            {
                if (defects.Count > 0)
                {
                    foreach (DefectData def in defects.Values)
                    {
                        if (def.AssignedTo(useAreaId))
                        {
                            assignedDefects.Add(def);
                        }
                    }
                }
            }
            return assignedDefects;
        }

        public DefectData Defect(uint formatNb)
        {
            if (defects != null)
            {
                if (defects.Count > 0)
                {
                    // This walks the values instead of looking up a key, because the table is
                    // keyed by a string ID, not by format number.
                    foreach (DefectData def in defects.Values)
                    {
                        if (def.FormatNb == formatNb)
                        {
                            return def;
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Get assigned defects and their identifier
        /// </summary>
        /// <param name="useAreaId">Id of specific use area (eg winder lane for winder), or null for default (all assigned defects)</param>
        /// <returns>Dictionary of defects data, identified by id</returns>
        public Dictionary<string, DefectData> DefectsDict(string useAreaId)
        {
            Dictionary<string, DefectData> assignedDefects = new Dictionary<string, DefectData>();
            if (defects != null)
            {
                if (defects.Count > 0)
                {
                    foreach (KeyValuePair<string, DefectData> pairKeyDef in defects)
                    {
                        if (pairKeyDef.Value.AssignedTo(useAreaId))
                        {
                            // The source keys are unique, so Add cannot hit a duplicate here.
                            assignedDefects.Add(pairKeyDef.Key, pairKeyDef.Value);
                        }
                    }
                }
            }
            return assignedDefects;
        }

        protected Dictionary<string, List<string>> GetAssignedDefects(List<string> useIds)
        {
            Dictionary<string, List<string>> assignedDefects = new Dictionary<string, List<string>>();

            if (defects != null)
            {
                foreach (KeyValuePair<string, DefectData> keyDef in defects)
                {
                    List<string> assignList;
                    // Defects with no matching use area are left out of the result, unless useIds
                    // is null, which admits every defect.
                    if(GetAssignToDefect(keyDef.Key, useIds, out assignList))
                    {
                        assignedDefects.Add (keyDef.Key, assignList);
                    }
                }
            }

            return assignedDefects;
        }

        protected bool GetAssignToDefect(string defId, List<string> useIds, out List<string> assignList)
        {
            assignList = null;
            bool assignOk = false;

            if (defects != null)
            {
                if (defects.ContainsKey(defId))
                {
                    // A null useIds counts as a match with a null assignList, while an empty list
                    // gives no match.
                    if (useIds != null)
                    {
                        assignList = new List<string>();

                        foreach (String id in useIds)
                        {
                            if (defects[defId].AssignedTo(id))
                            {
                                assignList.Add(id);
                                assignOk = true;
                            }
                        }
                    }
                    else
                    {
                        assignOk = true;
                    }
                }
            }
            return assignOk;
        }

        /// <summary>
        /// Query absolute position ranges of defect group, by use area
        /// </summary>
        /// <param name="useAreaId">Id of specific use area (eg winder lane for winder), or null for default (all assigned defects)</param>
        /// <returns></returns>
        public RangeFormatDateTimePos Range(string useAreaId)
        {
            if (rangesByUseAreas != null)
            {
                // ContainsKey throws on a null key, so a null useAreaId must not reach this method
                // once ranges exist.
                if (rangesByUseAreas.ContainsKey(useAreaId))
                {
                    return rangesByUseAreas[useAreaId];
                }
            }
            return null;
        }

        /// <summary>
        /// Identify whether any part of the defect group is within a given range
        /// </summary>
        /// <param name="startPos"></param>
        /// <param name="endPos"></param>
        /// <returns></returns>
        public bool IsPartIn(double startPos, double endPos)
        {
            if (rangesByUseAreas != null)
            {
                if (rangesByUseAreas.Count > 0)
                {
                    foreach (string lane in rangesByUseAreas.Keys)
                    {
                        // Two ranges overlap when each one starts before the other ends; epsVal
                        // widens the window so that touching ends count, e.g. a lane spanning 5 to
                        // 10 overlaps the query 10 to 20.
                        if ((AbsEnd(lane) >= startPos - ReadWriteCoords.epsVal) && (AbsStart(lane) <= endPos + ReadWriteCoords.epsVal))
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Has the group defect a defect instance with a defect level?
        /// </summary>
        /// <param name="levelClass"></param>
        /// <returns></returns>
        internal bool HasLevel(ushort levelClass)
        {
            if (defects != null)
            {
                if (defects.Count > 0)
                {
                    foreach (DefectData defData in defects.Values)
                    {
                        if (defData.ClassInfo != null)
                        {
                            if (defData.ClassInfo.LevelClass == levelClass)
                            {
                                return true;
                            }
                        }
                    }
                }
            }
            return false;
        }


        /// <summary>
        /// Get the highest defect class assigned to any defect in the group (0 if no level class available)
        /// </summary>
        /// <returns>Highest defect class found in group</returns>
        internal ushort HighestClassLevel()
        {
            // Zero means no class level, so a defect whose level is 0 cannot be told apart from a
            // defect with no class.
            ushort highestClass = 0;
            if (defects != null)
            {
                if (defects.Count > 0)
                {
                    foreach (DefectData defData in defects.Values)
                    {
                        if (defData.ClassInfo != null)
                        {
                            if (defData.ClassInfo.LevelClass > highestClass)
                            {
                                highestClass = defData.ClassInfo.LevelClass;
                            }
                        }
                    }
                }
            }
            return highestClass;
        }

        /// <summary>
        /// Get the highest defect class assigned to any defect in the group (0 if no level class available)
        /// </summary>
        /// <param name="useAreaId">Specific Use Area ID</param>
        /// <returns>Highest defect class found in group</returns>
        internal ushort HighestClassLevel(string useAreaId)
        {
            ushort highestClass = 0;
            if (defects != null)
            {
                if (defects.Count > 0)
                {
                    foreach (DefectData defData in defects.Values)
                    {
                        if (defData.AssignedTo(useAreaId))
                        {
                            if (defData.ClassInfo != null)
                            {
                                if (defData.ClassInfo.LevelClass > highestClass)
                                {
                                    highestClass = defData.ClassInfo.LevelClass;
                                }
                            }
                        }
                    }
                }
            }
            return highestClass;
        }

        public String MajorityClass() { return MajorityClass(null); }

        /// <summary>
        /// Divide defects of the group into defect classes
        /// For each defect class, get occurences and maximum magnitude
        /// Return defect class containing higher nb of occurences (and higher magnitude, if equality)
        /// </summary>
        /// <param name="useAreaId">Only consider defects assigned to the specified use area (for Edit) - can be null</param>
        /// <returns>Most popular defect class</returns>
        internal string MajorityClass(string useAreaId)
        {
            if (defects != null)
            {
                if (defects.Count > 0)
                {
                    Dictionary<string, DefClassStat> nbOcc = new Dictionary<string, DefClassStat>();

                    // Calculate nb occurences per class
                    foreach (DefectData defData in defects.Values)
                    {
                        if (defData.ClassInfo != null)
                        {
                            if (defData.AssignedTo(useAreaId))
                            {
                                if (!nbOcc.ContainsKey(defData.ClassInfo.ClassName))
                                {
                                    nbOcc.Add(defData.ClassInfo.ClassName, new DefClassStat());
                                }
                                // Counts occurrences and tracks the largest magnitude per class
                                // among defects assigned to the use area.
                                nbOcc[defData.ClassInfo.ClassName].nbOcc++;
                                if (defData.ClassInfo.Magnitude > nbOcc[defData.ClassInfo.ClassName].maxMag)
                                {
                                    nbOcc[defData.ClassInfo.ClassName].maxMag = defData.ClassInfo.Magnitude;
                                }
                            }
                        }
                    }

                    // Search class with higest nb occurences and magnitudes
                    uint highNbOcc = 0;
                    // Starting at 0 means a tie between classes whose magnitudes are all 0 or
                    // negative keeps the class that was enumerated first.
                    double highestMag = 0;
                    string highestClass = "";

                    foreach (KeyValuePair<string, DefClassStat> kv in nbOcc)
                    {
                        // More occurrences always wins; magnitude breaks ties only, e.g. A with
                        // three defects at magnitude 1 beats B with two at magnitude 9.
                        if (kv.Value.nbOcc > highNbOcc) 
                        {
                            highNbOcc = kv.Value.nbOcc;
                            highestMag = kv.Value.maxMag;
                            highestClass = kv.Key; 
                        }
                        else if (kv.Value.nbOcc == highNbOcc)
                        {
                            if (kv.Value.maxMag > highestMag)
                            {
                                highestMag = kv.Value.maxMag;
                                highestClass = kv.Key;
                            }
                        }
                    }

                    // A class whose name is the empty string can never be returned, and no
                    // classified assigned defect also gives null.
                    if (highestClass != "")
                    {
                        return highestClass;
                    }
                }
            }
            return null;
        }

        internal bool HasClass(string className)
        {
            if (defects != null)
            {
                if (defects.Count > 0)
                {
                    foreach (DefectData defData in defects.Values)
                    {
                        if (defData.ClassInfo != null)
                        {
                            if (defData.ClassInfo.ClassName == className)
                            {
                                return true;
                            }
                        }
                    }
                }
            }
            return false;
        }


        /// <summary>
        /// Reel-specific report element serialization overload
        /// </summary>
        /// <returns></returns>
        internal virtual ReportElement GetReportElem()
        {
            // The base group has no report form; derived reel groups must override this.
            throw new ReelDataException(ResourcesData._NOT_IMPLEMENTED_);
        }
    }
}
