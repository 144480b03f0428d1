using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Windows;

namespace SyraTro.Reel
{
    /// <summary>
    /// Gathers data of all defects of a prod
    /// </summary>
    [DataContract]
    public class AllDefectsData
    {
        /// <summary>
        /// all defect groups
        /// </summary>
        [DataMember]
        protected Dictionary<string, DefectGroupData> defectGroups;

        /// <summary>
        /// prefix for all defect ids
        /// </summary>
        [DataMember]
        protected string idPrefix;

        /// <summary>
        /// ctor
        /// </summary>
        protected AllDefectsData()
        {
            // Start with no groups and an empty prefix, which means ids are used as they are.
            // DataContract deserialization skips constructors, so a deserialized object holds only
            // what the data held; the null checks in the methods cover that.
            defectGroups = new Dictionary<string, DefectGroupData>();
            this.idPrefix = "";
        } // ctor

        /// <summary>
        /// Copy ctor
        /// </summary>
        /// <param name="src"></param>
        internal AllDefectsData(AllDefectsData src)
        {
            // A null source leaves both fields null.
            if (src != null)
            {
                // The copy shares the same dictionary object, so groups added or removed through
                // either object are seen by both.
                this.defectGroups = src.defectGroups;
                this.idPrefix = src.idPrefix;
            } // if (src != null)
        } // AllDefectsData(AllDefectsData src)

        #region class methods

        /* *
         * This method gets a group from an external (protocol) id or directly by an internal id
         * */

        /// <summary>
        /// This method gets a group from an external (protocol) id or directly by an internal id
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        protected string GetGroupById(string id)
        {
            // Maps an id to the internal key of an existing group. With a prefix set, the id is
            // taken as a several-protocols key and turned back into the local key first; without
            // one it is looked up as it is. Returns null when there are no groups or the key is
            // unknown.
            string groupId = null;
            if (defectGroups != null && defectGroups.Count > 0)
            {
                groupId = id;
                if (null != idPrefix && "" != idPrefix)
                {
                    groupId = SeveralProtocolsKeyManagement.LocalFromSevProtsKey(idPrefix, id);
                } // if (null != idPrefix && "" != idPrefix)
                if (defectGroups.ContainsKey(groupId))
                {
                    return groupId;
                } // if (defectGroups.ContainsKey(groupId))
            } // if (defectGroups != null && defectGroups.Count > 0)
            return null;
        } // string GetGroupById(string id)

        /// <summary>
        /// getter method
        /// </summary>
        /// <returns></returns>
        public Dictionary<string, DefectGroupData> GetDefectGroups(string id)
        {
            // With or without a prefix the groups are handed out in a new dictionary, cut ones
            // left out; an empty prefix leaves the keys as they are. Only when there are no groups
            // is the stored dictionary (null or empty) returned.
            if (null != defectGroups)
            {
                if (defectGroups.Any())
                {
                    Dictionary<string, DefectGroupData> defectGroupList = new Dictionary<string, DefectGroupData>();
                    // A null or empty id means all groups.
                    if (null != id && "" != id)
                    {
                        var groupId = GetGroupById(id);
                        // A cut group is left out even when asked for by id.
                        if (null != groupId && defectGroups.ContainsKey(groupId) && !defectGroups[groupId].IsCut())
                        {
                            // Keyed by the id as passed in, not by the local key, so the caller
                            // finds it under the key it used.
                            defectGroupList.Add(id, defectGroups[groupId]);
                        } // if ((defectGroup.Id == id) && !defectGroup.ISCut)
                    } // if (null != id)
                    else
                    {
                        foreach (var keyValue in defectGroups)
                        {
                            var defectGroup = keyValue.Value;
                            if (!defectGroup.IsCut())
                            {
                                // Keys get the prefix so that groups from different protocols do
                                // not clash.
                                defectGroupList.Add(SeveralProtocolsKeyManagement.SevProtsKey(idPrefix, keyValue.Key), defectGroup);
                            } // if (!defectGroup.ISCut)
                        } // foreach (DefectGroup defectGroup in defectGroups)
                    } // else of if (null != id)
                    return defectGroupList;
                } // if (defectGroups.Any())
            } // if (null != defectGroups)
            return defectGroups;
        } // defectGroup GetDefectGroups()

        /// <summary>
        /// Filter method
        /// </summary>
        /// <returns></returns>
        public Dictionary<string, DefectGroupDataByUseArea> Filter(string useAreaId, Rect area)
        {
            // Keeps only groups assigned to the use area and not cut there; each is wrapped for
            // that area and rect and keyed with the prefix.
            Dictionary<string, DefectGroupDataByUseArea> filteredDefectGroups = new Dictionary<string, DefectGroupDataByUseArea>();
            foreach (KeyValuePair<string, DefectGroupData> keyValue in defectGroups)
            {
                if (keyValue.Value.AssignedTo(useAreaId) && !keyValue.Value.IsCut(useAreaId))
                {
                    DefectGroupDataByUseArea defectGroupUseArea = new DefectGroupDataByUseArea(keyValue.Value, useAreaId, area);
                    filteredDefectGroups.Add(SeveralProtocolsKeyManagement.SevProtsKey(idPrefix, keyValue.Key), defectGroupUseArea);
                } // if (keyValue.Value.AssignedTo(useAreaId, lane) && !keyValue.Value.IsCut(useAreaId))
            } // foreach (KeyValuePair<string, DefectGroup> keyValue in defectGroups)
            return filteredDefectGroups;
        } // Dictionary<string, List<DefectData>> Filter()

        /// <summary>
        /// Filter method
        /// </summary>
        /// <returns></returns>
        public Dictionary<string, DefectGroupData> Filter(double startPos, double endPos)
        {
            Dictionary<string, DefectGroupData> filteredDefectGroups = new Dictionary<string, DefectGroupData>();
            foreach (KeyValuePair<string, DefectGroupData> keyValue in defectGroups)
            {
                // Here the overall cut state counts, not the cut state of a use area.
                if (keyValue.Value.IsPartIn(startPos, endPos) && !keyValue.Value.IsCut())
                {
                    filteredDefectGroups.Add(SeveralProtocolsKeyManagement.SevProtsKey(idPrefix, keyValue.Key), keyValue.Value);
                } // if (keyValue.Value.IsPartIn(startPos, endPos) && !keyValue.Value.IsCut())
            } // foreach (KeyValuePair<string, DefectGroup> keyValue in defectGroups)
            return filteredDefectGroups;
        } // Dictionary<string, DefectGroupData> Filter(double startPos, double endPos)

        /// <summary>
        /// Filter method
        /// </summary>
        /// <returns></returns>
        public Dictionary<string, DefectGroupDataByUseArea> Filter(string useAreaId, Rect area, double startPos, double endPos)
        {
            Dictionary<string, DefectGroupDataByUseArea> filteredDefectGroups = new Dictionary<string, DefectGroupDataByUseArea>();
            foreach (var keyValue in defectGroups)
            {
                // Combines both filters above: cut state in the area, assignment to the area and
                // overlap with the length range.
                if (!keyValue.Value.IsCut(useAreaId) && keyValue.Value.AssignedTo(useAreaId) && keyValue.Value.IsPartIn(startPos, endPos))
                {
                    DefectGroupDataByUseArea defectGroupUseArea = new DefectGroupDataByUseArea(keyValue.Value, useAreaId, area);
                    filteredDefectGroups.Add(SeveralProtocolsKeyManagement.SevProtsKey(idPrefix, keyValue.Key), defectGroupUseArea);
                } // if (!keyValue.Value.IsCut(useAreaId) && keyValue.Value.AssignedTo(useAreaId ...
            } // foreach (var keyValue in defectGroups)
            return filteredDefectGroups;
        } // Dictionary<string, DefectGroupDataByUseArea> Filter(string useAreaId, Rect area, double startPos, double endPos)

        /// <summary>
        /// calc default assigns 
        /// </summary>
        /// <param name="idPre"></param>
        /// <param name="sensSets"></param>
        /// <param name="currLaneDef"></param>
        /// <param name="protocol"></param>
        /// <param name="posAccess"></param>
        /// <param name="cutPosList"></param>
        public bool calcDefaultAssigns(string idPre, InspectionSensitivitySets sensSets, LanesData currLaneDef, 
            HundredProcInspectionStatusProtocol protocol, ReelProtocolPositionAccessData posAccess, 
            CutPositions cutPosList)
        {
            // A null prefix is stored as empty, which turns off key conversion in the lookups
            // above.
            if (null != idPre)
            {
                idPrefix = idPre;
            } // if (null != idPre)
            else
            {
                idPrefix = "";
            } // else of if (null != idPre)
            if (null != defectGroups)
            {
                foreach (KeyValuePair<string, DefectGroupData> keyValue in defectGroups)
                {
                    keyValue.Value.calcDefaultAssigns(sensSets, currLaneDef, protocol, posAccess, cutPosList);
                } // foreach (KeyValuePair<string, DefectGroupData> keyValue in defectGroups)
            } // if (null != defectGroups)
            // Always returns true.
            return true;
        } // bool calcDefaultAssigns()

        /// <summary>
        /// updates all defect groups with material length data
        /// </summary>
        /// <param name="cutPosList">list of all cut positons (maybe empty)</param>
        /// <returns>true if anu change happened, false else</returns>
        public bool UpdateAbsPositions(CutPositions cutPosList)
        {
            if (null != defectGroups)
            {
                foreach (KeyValuePair<string, DefectGroupData> keyValue in defectGroups)
                {
                    keyValue.Value.UpdateAbsPositions(cutPosList);
                } // foreach (KeyValuePair<string, DefectGroupData> keyValue in defectGroups)
            } // if (null != defectGroups)
            // Always returns true, whether or not anything changed.
            return true;
        } // void UpdateAbsPositions(CutPositions cutPosList)

        /// <summary>
        /// check all defect fgroup pos values so that cut was not in defect
        /// </summary>
        /// <param name="useAreaDef"></param>
        public void CalcEditUseAreaAssigns(UseAreasData useAreaDef)
        {
            if (null != defectGroups)
            {
                foreach (KeyValuePair<string, DefectGroupData> keyValue in defectGroups)
                {
                    keyValue.Value.CalcEditUseAreaAssigns(useAreaDef);
                } // foreach (KeyValuePair<string, DefectGroupData> keyValue in defectGroups)
            } // if (null != defectGroups)
        } // void CalcEditUseAreaAssigns(UseAreasData useAreaDef)

        /// <summary>
        /// check all defect fgroup pos values so that cut was not in defect
        /// </summary>
        /// <param name="useAreaDef"></param>
        public void CalcWinderUseAreaAssigns(UseAreasData useAreaDef)
        {
            if (null != defectGroups)
            {
                foreach (KeyValuePair<string, DefectGroupData> keyValue in defectGroups)
                {
                    keyValue.Value.CalcWinderUseAreaAssigns(useAreaDef);
                } // foreach (KeyValuePair<string, DefectGroupData> keyValue in defectGroups)
            } // if (null != defectGroups)
        } // void CalcWinderUseAreaAssigns(UseAreasData useAreaDef)

        /// <summary>
        /// check all defect fgroup pos values so that cut was not in defect
        /// </summary>
        /// <param name="subreelDef"></param>
        public void CalcSubProtAssigns(SubProtocolSet subreelDef)
        {
            if (null != defectGroups)
            {
                foreach (KeyValuePair<string, DefectGroupData> keyValue in defectGroups)
                {
                    keyValue.Value.CalcSubProtAssigns(subreelDef);
                } // foreach (KeyValuePair<string, DefectGroupData> keyValue in defectGroups)
            } // if (null != defectGroups)
        } // void CalcSubProtAssigns(SubProtocolSet subreelDef)

        /// <summary>
        /// Cals the assigns to defect level classes 
        /// </summary>
        /// <param name="currDefectLevelClassDef"></param>
        public void calcDefectLevelClassAssigns(DefectLevelClassData currDefectLevelClassDef)
        {
            if (null != defectGroups)
            {

                DefectGroupData defectGroupValue;
                foreach (string defectGroupKey in defectGroups.Keys)
                {
                    bool erg = defectGroups.TryGetValue(defectGroupKey, out defectGroupValue);
                    defectGroupValue.calcDefectLevelClassAssigns(currDefectLevelClassDef);
                } // foreach (string defectGroupKey in defectGroups.Keys)
            } // if (null != defectGroups)
        } // void calcDefectLevelClassAssigns(DefectLevelClassData currDefectLevelClassDef)


        /// <summary>
        /// Check area borders of defect group to make them not in a cutting range
        /// </summary>
        /// <param name="pos1"></param>
        /// <param name="pos2"></param>
        /// <param name="newPos1"></param>
        /// <param name="newPos2"></param>
        public void DetermineAreaBorders(double pos1, double pos2, out double newPos1, out double newPos2)
        {
            // Widens the range pos1..pos2 so that neither border lies inside a defect group. A
            // border strictly inside a group moves to that group's start (pos1) or end (pos2); a
            // border exactly on a group edge stays.
            newPos1 = pos1;
            newPos2 = pos2;
            bool again = true;
            if (null != defectGroups && defectGroups.Count > 0)
            {
                // After each move the scan restarts, since the new border may now lie inside
                // another group. Example: pos1 = 10 with groups 8–12 and 5–9 gives 8, then 5. Each
                // move goes strictly outwards to an existing group edge, so the loop ends.
                while (again)
                {
                    again = false;
                    double start;
                    double end;
                    foreach (DefectGroupData checkGroup in defectGroups.Values)
                    {
                        start = checkGroup.AbsStart();
                        end = checkGroup.AbsEnd();
                        if ((start < newPos1) && (end > newPos1))
                        {
                            newPos1 = start;
                            again = true;
                        } // if ((start < newPos1) && (end > newPos1))
                        if ((start < newPos2) && (end > newPos2))
                        {
                            newPos2 = end;
                            again = true;
                        } // if ((start < newPos2) && (end > newPos2))
                        if (again)
                        {
                            break;
                        } // if (again)
                    } // foreach (DefectGroupData checkGroup in defectGroups.Values)
                } // while(again)
            } // if (null != defectGroups && defectGroups.Count > 0)
        } // void DetermineAreaBorders(double pos1, double pos2, out double newPos1, out double newPos2)

        /// <summary>
        /// checks if any defect value available 
        /// </summary>
        /// <returns></returns>
        internal bool DefectValuesAvailable()
        {
            if (null != defectGroups)
            {
                DefectGroupData currDefect;
                foreach (KeyValuePair<string, DefectGroupData> keyValuePair in defectGroups)
                {
                    currDefect = keyValuePair.Value;
                    // Stops at the first group that has values.
                    if (currDefect.DefectValuesAvailable())
                    {
                        return true;
                    } // if (currDefect.DefectValuesAvailable())
                } // foreach (KeyValuePair<string, DefectGroupData> keyValuePair in defectGroups)
            } // if (null != defectGroups)
            return false;
        } // bool DefectValuesAvailable()

        /// <summary>
        /// gets values for all kind of displayed defects and groups them by defect class
        /// </summary>
        /// <param name="useValues">if true use values else amount</param>
        /// <returns></returns>
        internal Dictionary<string, List<double>> GetValues(bool useValues)
        {
            // Merges the per-class lists of all groups. The first list found for a class becomes
            // the result's list, and later lists for that class are appended to it.
            Dictionary<string, List<double>> groupedValuesComplete = new Dictionary<string, List<double>>();
            if (null != defectGroups)
            {
                Dictionary<string, List<double>> groupedValues;
                foreach (KeyValuePair<string,DefectGroupData> keyValuePair in defectGroups)
                {
                    DefectGroupData currGroup = keyValuePair.Value;
                    groupedValues = currGroup.GetValues(useValues);
                    // A group returning null adds nothing.
                    if (null != groupedValues)
                    {
                        foreach (KeyValuePair<string, List<double>> keyValuePairValues in groupedValues)
                        {
                            if (groupedValuesComplete.ContainsKey(keyValuePairValues.Key))
                            {
                                groupedValuesComplete[keyValuePairValues.Key].AddRange(keyValuePairValues.Value);
                            } // if (groupedValuesComplete.ContainsKey(keyValuePairValues.Key))
                            else
                            {
                                groupedValuesComplete.Add(keyValuePairValues.Key, keyValuePairValues.Value);
                            } // else of if (groupedValuesComplete.ContainsKey(keyValuePairValues.Key))
                        } // foreach (KeyValuePair<string, List<double>> keyValuePairValues in groupedValues)
                    } // if (null != groupedValues)
                } // foreach (KeyValuePair<string, List<double>> keyValuePair in defectGroups)
            } // if (null != defectGroups)
            return groupedValuesComplete;
        } // Dictionary<string, List<double>> GetValues()


        /// <summary>
        /// Gets the report element; has to be provided by a derived class
        /// </summary>
        /// <returns></returns>
        internal virtual ReportElement GetReportElem()
        {
            // Derived classes must override this; the base call always throws.
            throw new ReelDataException("You have to provide this method in upper class only returning something!");
        } // ReportElement GetReportElem()

        #endregion class methods
    } // public class AllDefects
} // namespace SyraTro.Reel
