/*
 * Connects a placement workflow to a DataQuery. On construction it takes snapshots of defect
 * groups, winding maculature areas, lanes and inspection statuses, and merges the selected kinds
 * into one list of position entries sorted by DefectTypePosComparer. Callers step through that
 * list with GetNextArea, which returns clusters of neighbouring entries and advances a shared
 * cursor; RefreshList rebuilds the list and puts the cursor back at the same start position. For a
 * chosen group, the GetAffDefects overloads collect the lanes still under review plus visual
 * entries, and SetSkip, SetHandled, ResetStatus, Cut and CutDefects write results back through the
 * query. Static helpers read the format length and its unit factor to millimetres.
 */
#pragma warning disable 0108

using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;

using SyraTro.Data;
using SyraTro.Data.Query;
using SyraTro.Reel;

namespace SyraTro.Placement
{
    public class ProtocolInterface
    {
        /// <summary>
        /// Query used for every read and write; it stays null when the constructor receives null,
        /// and most members then fall back to false, null, zero or an exception.
        /// </summary>
        private DataQuery dataserver;
        /// <summary>
        /// Snapshots taken once in the constructor. CutDefects, GetAffDefects and initSortedPosList
        /// read these copies, so RefreshList rebuilds from them rather than querying again.
        /// </summary>
        private Dictionary<string, DefectGroupData> allDefects;
        private Dictionary<string, MaculatureAreaData> macuInfo;
        private Dictionary<string, LaneDefData> laneInfo;
        private List<InspectionStatusInfo> statusList;
        private List<DefectTypePos> defectTypeSortedPosList;
        private DefectTypePosComparer posCompare;
        /// <summary>
        /// Cursor into defectTypeSortedPosList shared by GetNextArea, RefreshList and
        /// CurrentListPos; it equals the list count once every entry has been handed out.
        /// </summary>
        private int currentIndex;
        /// <summary>
        /// When true, initSortedPosList leaves out lanes whose winder status is MANUAL_SKIP.
        /// </summary>
        private bool skipDefectsAlongProtocol;

        /// <summary>
        /// Start mode and length adaptation passed to every maculature entry, and to defect entries
        /// only when accountDefectAsArea is set.
        /// </summary>
        private ReelData.PosInFormatMode startPosInFormat;
        private bool adaptToFormatLength;
        /// <summary>
        /// Select which kinds of entries initSortedPosList puts into the sorted list.
        /// </summary>
        private bool accountMacu, accountDefects, accountDefectAsArea;

        public ProtocolInterface(DataQuery data, ReelData.PosInFormatMode startInFormat, bool adaptLenToFormat, bool skipAlongProtocol,
                                    bool accountForMacu, bool accountForDefects, bool accountForDefectAsArea)
        {
            // Fields are only set for a non-null query; with null every field keeps its default
            // and the position list is never created.
            if (data != null)
            {
                dataserver = data;
                startPosInFormat = startInFormat;
                adaptToFormatLength = adaptLenToFormat;
                accountMacu = accountForMacu;
                accountDefects = accountForDefects;
                accountDefectAsArea = accountForDefectAsArea;

                allDefects = dataserver.GetAllDefects();
                macuInfo = dataserver.Maculature(MaculatureAreaData.MacuStatus.WIND);
                // Lane dictionary keyed by lane id; a lane counts as usable only while its Status
                // is NONE.
                laneInfo = data.GetLanes();
                statusList = dataserver.GetInspectionStatus();
                defectTypeSortedPosList = new List<DefectTypePos>();

                posCompare = new DefectTypePosComparer();

                // The list has to be filled after the snapshots and the skip flag are stored,
                // because initSortedPosList reads all of them.
                currentIndex = 0;
                skipDefectsAlongProtocol = skipAlongProtocol;
                initSortedPosList();
            }
        }

        /// <summary>
        /// Returns the factor that turns the format's length unit into millimetres: "m" or "M"
        /// gives 1000 and "cm" gives 10, so a length of 2.5 m becomes 2500 mm. The match is
        /// case-sensitive, so "CM" or any other unit throws, as do a missing format or a null
        /// query.
        /// </summary>
        public static double UnitToMMFac(DataQuery dataserver)
        {
            if (dataserver != null)
            {
                Format format = dataserver.GetFormatInfo();
                if (format != null)
                {
                    double ret =1.0;

                    switch (format.LengthUnit)
                    {
                        case "m":
                        case "M":
                            {
                                ret = 1000.0;
                                break;
                            }
                        case "cm":
                            {
                                ret = 10.0;
                                break;
                            }
                        default:
                            {
                                throw new PlaceModuleException("@PlaceModule.unknownLengthUnit");
                            }
                    }
                    return ret;
                }
                else
                {
                    throw new PlaceModuleException("@PlaceModule.formatInfoNotFound");
                }
            }
            else
            {
                throw new PlaceModuleException("@PlaceModule.noDBConnection");
            }
        }

        /// <summary>
        /// Unlike the FormatLength property, a null query and a missing format both raise the same
        /// formatInfoNotFound exception here.
        /// </summary>
        public static double GetFormatLength(DataQuery dataserver)
        {
            if (dataserver != null)
            {
                Format format = dataserver.GetFormatInfo();
                if (format != null)
                {
                    return format.Length;
                }
            }

            throw new PlaceModuleException("@PlaceModule.formatInfoNotFound");
        }

        #region area and protocol dependencies
        /// <summary>
        /// Passes the requested split into X and Y parts to the query and returns its result; false
        /// when there is no query.
        /// </summary>
        public bool AddPlaceAreaDef(uint nbXParts, uint nbYParts)
        {
            if (dataserver != null)
            {
                if (dataserver.AddWinderUseAreaDef(nbXParts, nbYParts))
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Variant that defines only a count of uses along Y; returns the query's result, or false
        /// when there is no query.
        /// </summary>
        public bool AddPlaceAreaDef(uint nbYUses)
        {
            if (dataserver != null)
            {
                if (dataserver.AddWinderUseAreaDef(nbYUses))
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Reads the current use-area definition from the query each time; null when there is no
        /// query.
        /// </summary>
        public UseAreasData PlaceAreaDef
        {
            get
            {
                if (dataserver != null)
                {
                    return dataserver.GetWinderUseAreaDef();
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Number of use areas in the current definition, read fresh on each call; 0 when there is
        /// no query or no definition.
        /// </summary>
        public uint NbUsesPerLength
        {
            get
            {
                uint nbUsesPerLength = 0;
                if (dataserver != null)
                {
                    UseAreasData placeAreas = dataserver.GetWinderUseAreaDef();
                    if (placeAreas != null)
                    {
                        nbUsesPerLength = (uint)placeAreas.UseAreas.Count;
                    }
                }

                return nbUsesPerLength;
            }
        }

        /// <summary>
        /// Fetches all defect groups from the query again instead of using the constructor's
        /// snapshot, so it sees groups added later; an unknown id gives an empty string.
        /// </summary>
        public string GetDefectGroupMajorityClass(string defectGroupId)
        {
            if (dataserver != null)
            {
                Dictionary<string, DefectGroupData> allDefects = dataserver.GetAllDefects();
                if (allDefects != null)
                {
                    if (allDefects.ContainsKey(defectGroupId))
                    {
                        return allDefects[defectGroupId].MajorityClass();
                    }
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Returns 0.0 when there is no query.
        /// </summary>
        public double GetDistToFirstValidPos()
        {
            if (dataserver != null)
            {
                return dataserver.GetDistToFirstValidPos();
            }

            return 0.0;
        }

        /// <summary>
        /// Builds one start event plus one end event per inspection status, then sorts them. The
        /// start is taken from the first status when its start is lower than the last status's
        /// start, otherwise from the last one. For starts of 100 and 500 it uses 100; for a list
        /// ordered 500 down to 100 it also uses 100. An empty or missing status list gives an empty
        /// result.
        /// </summary>
        public List<Localisation> GetEventPos()
        {
            List<Localisation> eventList = new List<Localisation>();

            if (statusList != null)
            {
                if (statusList.Any())
                {
                    if (statusList[0].StartAbsPosition < statusList[statusList.Count - 1].StartAbsPosition)
                    {
                        eventList.Add(new Localisation(statusList[0].StartAbsPosition, statusList[0].StartFormat));
                    }
                    else
                    {
                        eventList.Add(new Localisation(statusList[statusList.Count- 1].StartAbsPosition, statusList[statusList.Count - 1].StartFormat));
                    }

                    foreach(var status in statusList)
                    {
                        eventList.Add(new Localisation(status.EndAbsPosition, status.EndFormat));
                    }
                }
            }

            eventList.Sort(new LocalisationComparer());

            return eventList;
        }
        #endregion

        /// <summary>
        /// Returns the next cluster of sorted entries starting at the cursor. A cluster ends before
        /// an entry that starts at least minDist after the cluster's furthest end and whose
        /// starting format is past the cluster's highest end format. Clusters shorter than
        /// minLength are dropped and the next one is tried. When the list runs out, the last
        /// cluster is returned even if it is short. An empty list comes back once the cursor is at
        /// the end.
        /// </summary>
        public List<DefectTypePos> GetNextArea(double minLength, double minDist)
        {
            double currStartPos;
            double currEndPos;
            uint currEndFormat;
            List<DefectTypePos> retList = new List<DefectTypePos>();

            do
            {
                retList.Clear();
                bool skipFilled = false;
                
                // Reset for each new cluster, so a dropped short cluster leaves nothing behind in
                // the running start, end and format.
                currEndPos = 0.0;
                currStartPos = 0.0;
                currEndFormat = 0;

                while (currentIndex < defectTypeSortedPosList.Count && !skipFilled)
                {

                    retList.Add(defectTypeSortedPosList[currentIndex]);
                    
                    // The cluster start comes from the first entry with a positive StartPos; an
                    // entry starting at 0 leaves the start open for the next entry.
                    if (currStartPos <= 0.0)
                    {
                        currStartPos = defectTypeSortedPosList[currentIndex].StartPos;
                    }
                    // Keeps the maximum end, because a later-sorted entry can end before an
                    // earlier, longer one.
                    currEndPos = Math.Max(defectTypeSortedPosList[currentIndex].EndPos, currEndPos);
                    currEndFormat = Math.Max(defectTypeSortedPosList[currentIndex].EndFormat, currEndFormat);

                    // Example with minDist 50: entries 100–200 (format 1), 230–300 (format 2) and
                    // 400–450 (format 4). 200+50 > 230, so the second entry joins. Then 300+50 <=
                    // 400 and format 2 < 4, so the cluster 100–300 closes. With minLength 250 that
                    // cluster is dropped, and 400–450 is returned because the list is exhausted.
                    if (currentIndex + 1 < defectTypeSortedPosList.Count)
                    {
                        if (currEndPos + minDist <= defectTypeSortedPosList[currentIndex + 1].StartPos)
                        {
                            if (currEndFormat < defectTypeSortedPosList[currentIndex + 1].StartingFormat)
                            {
                                skipFilled = true;
                            }
                        }
                    }

                    currentIndex++;
                }
            } while (currEndPos - currStartPos < minLength && currentIndex < defectTypeSortedPosList.Count);

            return retList;
        }

        /// <summary>
        /// Rebuilds the sorted list from the snapshots, applying the status filters again, then
        /// moves the cursor to the first entry whose StartPos is not below the old cursor's
        /// StartPos. When the cursor is already at the end it does nothing and returns false.
        /// </summary>
        public bool RefreshList()
        {
            if (currentIndex < defectTypeSortedPosList.Count)
            {
                // The reference position is read before rebuilding, because the rebuilt list can
                // hold different entries at the old index.
                double refPos = defectTypeSortedPosList[currentIndex].StartPos;
                initSortedPosList();
                currentIndex = 0;
                while (currentIndex < defectTypeSortedPosList.Count && defectTypeSortedPosList[currentIndex].StartPos < refPos)
                {
                    currentIndex++;
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// StartPos of the entry under the cursor, or 0.0 once every entry has been handed out.
        /// </summary>
        public double CurrentListPos
        {
            get
            {
                if (currentIndex < defectTypeSortedPosList.Count)
                {
                    return defectTypeSortedPosList[currentIndex].StartPos;
                }
                return 0.0;
            }
        }

        /// <summary>
        /// Marks each lane of each non-maculature entry as MANUAL_SKIP in the query. Maculature
        /// entries are passed over, and the result is true whatever the query does.
        /// </summary>
        public bool SetSkip(List<DefectGroupInfo> affGroups)
        {
            foreach (var def in affGroups)
            {
                if (!def.IsMacu)
                {
                    dataserver.DefectSetWinderStatus(def.GroupId, def.DefectId, DefectData.DefectWinderStatusType.MANUAL_SKIP, def.LaneId, def.UseAreaId);
                }
            }
            return true;
        }
        /// <summary>
        /// Sets the winder status of each non-maculature entry back to NONE; maculature entries are
        /// passed over and the result is always true.
        /// </summary>
        public bool ResetStatus(List<DefectGroupInfo> affGroups)
        {
            foreach (var def in affGroups)
            {
                if (!def.IsMacu)
                {
                    dataserver.DefectSetWinderStatus(def.GroupId, def.DefectId, DefectData.DefectWinderStatusType.NONE, def.LaneId, def.UseAreaId);
                }
            }
            return true;
        }

        /// <summary>
        /// The query first converts the raw range into format-adapted start and end positions. Only
        /// when that succeeds is a WIND maculature area inserted over the adapted range. The
        /// parameter adaptToFormatLength hides the field of the same name, so the caller's value is
        /// the one used.
        /// </summary>
        public bool Cut(double startPos, ReelData.PosInFormatMode adaptStart, double endPos, bool adaptToFormatLength)
        {
            double posStart, posEnd;
            if (dataserver.GetPosAdaptedToFormat(startPos, endPos, adaptStart, adaptToFormatLength, out posStart, out posEnd))
            {
                if (dataserver.InsertMacuArea(MaculatureAreaData.MacuStatus.WIND, posStart, posEnd))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Cuts one maculature area spanning every affected entry. Maculature ids are looked up in
        /// the maculature snapshot, and defect groups use their per-lane absolute start and end.
        /// Ids found in neither snapshot are ignored. Example: a defect on 120–180 and a maculature
        /// area on 150–260 give a cut from 120 to 260.
        /// </summary>
        public bool CutDefects(List<DefectGroupInfo> affGroups, ReelData.PosInFormatMode adaptStart, bool adaptToFormatLength)
        {
            double minPos = double.MaxValue;
            double maxPos = 0.0;

            if (affGroups != null)
            {
                foreach(var def in affGroups)
                {
                    if (def.IsMacu)
                    {
                        MaculatureAreaData futureMacu;
                        if (macuInfo.TryGetValue(def.GroupId, out futureMacu))
                        {
                            if (futureMacu.StartAbsPosition < minPos)
                            {
                                minPos = futureMacu.StartAbsPosition;
                            }
                            if (futureMacu.EndAbsPosition > maxPos)
                            {
                                maxPos = futureMacu.EndAbsPosition;
                            }
                        }
                    }
                    else
                    {
                        DefectGroupData futureDef;
                        if (allDefects.TryGetValue(def.GroupId, out futureDef))
                        {
                            double currStart = futureDef.AbsStart(def.LaneId);
                            double currEnd = futureDef.AbsEnd(def.LaneId);
                            if (currStart < minPos)
                            {
                                minPos = currStart;
                            }
                            if (currEnd > maxPos)
                            {
                                maxPos = currEnd;
                            }
                        }
                    }
                }

                // minPos still at MaxValue means no id was found, and maxPos at 0.0 means no end
                // was found; either case returns false without cutting.
                if (minPos < double.MaxValue)
                {
                    if (maxPos > 0.0)
                    {
                        return Cut(minPos, adaptStart, maxPos, adaptToFormatLength);
                    }
                }
            }

            return false;
        }


        /// <summary>
        /// Marks each lane of each non-maculature entry as HANDLED, so a later RefreshList leaves
        /// it out of the list if the snapshot reflects the change; always returns true.
        /// </summary>
        public bool SetHandled(List<DefectGroupInfo> affGroups)
        {
            foreach (var def in affGroups)
            {
                if (!def.IsMacu)
                {
                    dataserver.DefectSetWinderStatus(def.GroupId, def.DefectId, DefectData.DefectWinderStatusType.HANDLED, def.LaneId, def.UseAreaId);
                }
            }
            return true;
        }

        /// <summary>
        /// Asks the query for the live group rather than the snapshot. Maculature entries and
        /// unknown groups give false.
        /// </summary>
        public bool IsHandled(DefectGroupInfo def)
        {
            DefectGroupData defData = null;
            if (!def.IsMacu)
            {
                defData = dataserver.GetDefectGroup(def.GroupId);
            }
            if (defData != null)
            {
                return defData.WinderStatus(def.LaneId) == DefectData.DefectWinderStatusType.HANDLED;
            }
            return false;
        }

        /// <summary>
        /// Unlike GetFormatLength, a missing query and a missing format raise different exceptions
        /// here.
        /// </summary>
        public double FormatLength
        {
            get
            {
                if (dataserver != null)
                {
                    Format format = dataserver.GetFormatInfo();
                    if (format != null)
                    {
                        return format.Length;
                    }
                    else
                    {
                        throw new PlaceModuleException("@PlaceModule.formatInfoNotFound");
                    }
                }
                else
                {
                    throw new PlaceModuleException("@PlaceModule.noDBConnection");
                }
            }
        }

        #region private
        /// <summary>
        /// True as soon as any lane has status NONE; false for an empty lane dictionary.
        /// </summary>
        private bool ValidLanes()
        {
            foreach(var lane in laneInfo.Keys)
            {
                if (laneInfo[lane].Status == UseAreaStatusData.LStatus.NONE)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Collects lanes that have status NONE, are assigned to the group and are still
        /// TO_BE_REVIEWED. When a use area is given, the lane must also be assigned to it. Returns
        /// null rather than an empty list when no lane qualifies, so callers test for both.
        /// </summary>
        private List<string> GetAffectedValidLaneIds(DefectGroupData currDefect, UseAreaDefData useArea)
        {
            List<string> ids = null;
            foreach (var lane in laneInfo.Keys)
            {
                if (laneInfo[lane].Status == UseAreaStatusData.LStatus.NONE)
                {
                    if (currDefect.AssignedTo(lane))
                    {
                        if (currDefect.Status(lane) == DefectData.DefectVirtualStatusType.TO_BE_REVIEWED)
                        {
                            if (useArea == null || UseAreasToLanesData.AssignedToEachOther(laneInfo[lane],useArea))
                            {
                                if (ids == null)
                                {
                                    ids = new List<string>();
                                }
                                ids.Add(lane);
                            }
                        }
                    }
                }
            }

            return ids;
        }

        /// <summary>
        /// Same lane filter as the group overload, applied to a single defect.
        /// </summary>
        private List<string> GetAffectedValidLaneIds(DefectData currDefect, UseAreaDefData useArea)
        {
            List<string> ids = null;
            foreach (var lane in laneInfo.Keys)
            {
                if (laneInfo[lane].Status == UseAreaStatusData.LStatus.NONE)
                {
                    if (currDefect.AssignedTo(lane))
                    {
                        if (currDefect.Status(lane) == DefectData.DefectVirtualStatusType.TO_BE_REVIEWED)
                        {
                            if (useArea == null || UseAreasToLanesData.AssignedToEachOther(laneInfo[lane], useArea))
                            {
                                if (ids == null)
                                {
                                    ids = new List<string>();
                                }
                                ids.Add(lane);
                            }
                        }
                    }
                }
            }

            return ids;
        }

        /// <summary>
        /// For one group, picks the first defect in the use area's dictionary that lies on
        /// currFormat and collects one entry per valid lane. With an empty useAreaId, lanes are not
        /// filtered by area and each entry uses the lane id as its area id. Returns null when the
        /// group, the dictionary or a matching defect with valid lanes is missing.
        /// </summary>
        public List<DefectGroupInfo> GetAffDefects(string defGroupId, uint currFormat, string useAreaId, UseAreaDefData useArea, out List<DefectVisInfo> vis, out double absPos, out double useAreaStartPos, out double useAreaEndPos)
        {
            vis = null;
            absPos = useAreaStartPos = useAreaEndPos = 0.0;
            List<DefectGroupInfo> ret = null;
            DefectGroupData defGroup;
            if (allDefects.TryGetValue(defGroupId, out defGroup))
            {
                Dictionary<string, DefectData> defectsDict = defGroup.DefectsDict(useAreaId);
                if (defectsDict != null)
                {
                    bool needImgRequest = false;
                    List<string> validLaneIds = null;
                    // useArea is read here whenever the group and dictionary exist, so callers
                    // must pass a non-null area even when useAreaId is empty.
                    double areaTop = useArea.Section_LeftUpperOrigin().Top;
                    double areaBottom = useArea.Section_LeftUpperOrigin().Bottom;
                    
                    foreach(var item in defectsDict)
                    {
                        DefectData defData = item.Value;
                        if (defData.FormatNb == currFormat)
                        {
                            validLaneIds = GetAffectedValidLaneIds(defData,(string.IsNullOrEmpty(useAreaId) ? null : useArea));

                            // The search stops at the first defect on the format even when it has
                            // no valid lane; later defects on the same format are not tried.
                            if (validLaneIds == null || validLaneIds.Count <= 0)
                            {
                                break;
                            }

                            ret = new List<DefectGroupInfo>();
                            vis = new List<DefectVisInfo>();
                            // The area window in absolute positions is the defect's format start
                            // plus the area's top and bottom. Example: format start 1000, top 20
                            // and bottom 80 give the window 1020 to 1100.
                            double minAPos = defData.AbsFormatStartPosition + areaTop;
                            double maxAPos = defData.AbsFormatStartPosition + areaBottom;


                            needImgRequest = false;
                            foreach (string id in validLaneIds)
                            {
                                ret.Add(new DefectGroupInfo(defGroupId, item.Key, id, (string.IsNullOrEmpty(useAreaId) ? id : useAreaId)));

                                // Image info belongs to the defect, not the lane, so either every
                                // lane adds a visual entry or none does. Each visual is cut to the
                                // lane/area intersection, and its range is clipped to the window.
                                if (defData.ImageInfo != null)
                                {
                                    Rect intersectRect = UseAreasToLanesData.IntersectionRect(laneInfo[id], useArea);
                                    PartVisInfo popUp = defData.Visual(intersectRect);
                                    double aposStart = Math.Max(minAPos, defData.AbsStartPosition);
                                    double aposEnd = Math.Min(maxAPos, defData.AbsEndPosition);
                                    vis.Add(new DefectVisInfo(defData.ImageInfo.Name, defData.ImageInfo.RefImgId, popUp, aposStart, aposEnd));
                                    needImgRequest = true;
                                }
                            }
                            // After the per-lane images, one entry with no image spans the same
                            // clipped range.
                            if (needImgRequest)
                            {
                                vis.Add(new DefectVisInfo(null, null, null, Math.Max(minAPos, defData.AbsStartPosition), Math.Min(maxAPos, defData.AbsEndPosition)));
                            }

                            useAreaStartPos = minAPos;
                            useAreaEndPos = maxAPos;

                            // Midpoint of the defect clipped to the window: a defect on 1030–1120
                            // in the window 1020–1100 is clipped to 1030–1100, giving 1065.
                            absPos = (Math.Max(minAPos, defData.AbsStartPosition) + Math.Min(maxAPos, defData.AbsEndPosition)) / 2.0;
                            break;
                        }
                    }

                }
            }

            return ret;
        }

        /// <summary>
        /// The dictionary maps each id to true for a maculature area and false for a defect group.
        /// It returns the affected entries, and vis holds image entries plus placeholder entries
        /// without an image that cover the spans between them. A null or empty dictionary gives an
        /// empty list with vis null, while a dictionary that matches nothing gives null.
        /// </summary>
        public List<DefectGroupInfo> GetAffDefects(Dictionary<string, bool>defIds, out List<DefectVisInfo> vis)
        {
            vis = null;
            List<DefectGroupInfo> ret = new List<DefectGroupInfo>();
            if (defIds != null)
            {
                if (defIds.Any())
                {
                    {
                        DefectGroupData currDefect;
                        MaculatureAreaData macuAr;
                        List<DefectData> involvedDefects = new List<DefectData>();

                        double maxAPos = 0.0;
                        double minApos = double.MaxValue;
                        double allDefPos = 0.0;

                        foreach(var item in defIds)
                        {
                            if (item.Value == true)
                            {
                                if (macuInfo.TryGetValue(item.Key, out macuAr))
                                {
                                    // A maculature area is included only while at least one lane
                                    // is still usable; it then widens the overall span minApos to
                                    // maxAPos.
                                    if (ValidLanes())
                                    {
                                        ret.Add(new DefectGroupInfo(item.Key));
                                        minApos = Math.Min(minApos, macuAr.StartAbsPosition);
                                        maxAPos = Math.Max(maxAPos, macuAr.EndAbsPosition);
                                    }
                                }
                            }
                            else
                            {
                                if (allDefects.TryGetValue(item.Key, out currDefect))
                                {
                                    var validLanes = GetAffectedValidLaneIds(currDefect, null);
                                    if (validLanes != null && validLanes.Count > 0)
                                    {
                                        foreach (string id in validLanes)
                                        {
                                            // Group entries carry no defect id and use the lane id
                                            // as the use-area id; all of the group's defects are
                                            // gathered for the visual pass.
                                            ret.Add(new DefectGroupInfo(item.Key, null, id, id));
                                        }
                                        involvedDefects.AddRange(currDefect.DefectsList());
                                    }
                                }
                            }

                        }

                        if (ret.Any() == false)
                        {
                            return null;
                        }
                        // With maculature areas only, the span starts at their lowest start, and
                        // the final check adds one placeholder over minApos to maxAPos, for
                        // example 300 to 500.
                        allDefPos = minApos;
                        vis = new List<DefectVisInfo>();

                        if (involvedDefects != null)
                        {
                            if (involvedDefects.Any())
                            {
                                // Ordered by format number only; List.Sort is not stable, so
                                // defects sharing a format can come out in any order.
                                involvedDefects.Sort(new DefectDataFormatComparer());

                                PartVisInfo vi;
                                bool needChange = false;

                                // The running position starts at the earlier of the first defect's
                                // start and the maculature start.
                                allDefPos = Math.Min(involvedDefects[0].AbsStartPosition, minApos);

                                foreach (var def in involvedDefects)
                                {
                                    var validLanes = GetAffectedValidLaneIds(def, null);
                                    if (validLanes != null && validLanes.Count > 0)
                                    {

                                        if (def.ImageInfo != null)
                                        {
                                            vi = def.FormatVisual();

                                            double dstart = def.AbsStartPosition;
                                            double dend = def.AbsEndPosition;

                                            // A placeholder fills the stretch from the running
                                            // position to this defect's format start. Once any
                                            // defect has been seen it is added even when the
                                            // stretch has zero length, for example between
                                            // adjacent formats 3 and 4.
                                            if (needChange || allDefPos < def.AbsFormatStartPosition)
                                            {
                                                vis.Add(new DefectVisInfo(null, null, null, allDefPos, def.AbsFormatStartPosition));
                                            }
                                            vis.Add(new DefectVisInfo(def.ImageInfo.Name, def.ImageInfo.RefImgId, vi, dstart, dend));

                                            // The running position jumps to the end of the imaged
                                            // defect's format, not to the end of the defect.
                                            allDefPos = def.AbsFormatEndPosition;
                                            needChange = true;
                                        }
                                        else
                                        {
                                            // A defect without an image adds no entry and leaves
                                            // the running position where it is, but it still
                                            // causes the closing placeholder.
                                            needChange = true;
                                        }
                                    }
                                }
                                if (needChange)
                                {
                                    // The closing placeholder runs to the later of the last
                                    // defect's end and the maculature end.
                                    vis.Add(new DefectVisInfo(null, null, null, allDefPos, Math.Max(involvedDefects[involvedDefects.Count - 1].AbsEndPosition, maxAPos)));
                                    allDefPos = Math.Max(involvedDefects[involvedDefects.Count - 1].AbsEndPosition, maxAPos);

                                }
                            }
                        }

                        // Covers any maculature span still beyond the running position, such as
                        // when there were no imaged defects.
                        if (allDefPos < maxAPos)
                        {
                            vis.Add(new DefectVisInfo(null, null, null, allDefPos, maxAPos));
                        }
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Refills the list from the snapshots. Maculature areas get one entry each when
        /// accountMacu is set. Defect groups get one entry per lane when accountDefects is set, and
        /// only for lanes that have status NONE, are assigned, are TO_BE_REVIEWED and are not
        /// HANDLED, and when skipping is on, are not MANUAL_SKIP. The list is then sorted with
        /// posCompare.
        /// </summary>
        private void initSortedPosList()
        {
            if (defectTypeSortedPosList.Count > 0)
            {
                defectTypeSortedPosList.Clear();
            }

            MaculatureAreaData currMacu;
            DefectGroupData currDefect;

            if (macuInfo != null && accountMacu == true)
            {
                foreach (var key in macuInfo.Keys)
                {
                    // The key comes from the dictionary's own key set, so this lookup always finds
                    // a value.
                    macuInfo.TryGetValue(key, out currMacu);
                    // Maculature entries carry no lane and always use the configured start mode
                    // and length adaptation.
                    defectTypeSortedPosList.Add(new DefectTypePos(key, currMacu, true, (string)null, startPosInFormat, adaptToFormatLength));
                }
            }
            if (allDefects != null && accountDefects == true)
            {
                foreach (var key in allDefects.Keys)
                {
                    allDefects.TryGetValue(key, out currDefect);

                    // laneInfo is read here without a null check, so the lane snapshot has to
                    // exist whenever defects are counted.
                    foreach(string lane in laneInfo.Keys)
                    {
                        if (laneInfo[lane].Status == UseAreaStatusData.LStatus.NONE)
                        {
                            if (currDefect.AssignedTo(lane))
                            {
                                if (currDefect.Status(lane) == DefectData.DefectVirtualStatusType.TO_BE_REVIEWED)
                                {
                                    if (skipDefectsAlongProtocol == false || currDefect.WinderStatus(lane) != DefectData.DefectWinderStatusType.MANUAL_SKIP)
                                    {
                                        if (currDefect.WinderStatus(lane) != DefectData.DefectWinderStatusType.HANDLED)
                                        {
                                            // Without accountDefectAsArea, a defect entry keeps
                                            // its exact range: start mode START and no stretching
                                            // to the format length.
                                            if (accountDefectAsArea == true)
                                            {
                                                defectTypeSortedPosList.Add(new DefectTypePos(key, currDefect.Range(lane), false, lane, startPosInFormat, adaptToFormatLength));
                                            }
                                            else
                                            {
                                                defectTypeSortedPosList.Add(new DefectTypePos(key, currDefect.Range(lane), false, lane, ReelData.PosInFormatMode.START, false));
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }

                    
                }
            }
            if (defectTypeSortedPosList.Count > 0)
            {
                defectTypeSortedPosList.Sort(posCompare);
            }
        }

        /// <summary>
        /// Orders defects by format number alone, lowest first; defects on the same format compare
        /// as equal.
        /// </summary>
        public class DefectDataFormatComparer : IComparer<DefectData>
        {
            public int Compare(DefectData pos1, DefectData pos2)
            {
                if (pos1.FormatNb < pos2.FormatNb)
                {
                    return -1;
                }

                if (pos1.FormatNb > pos2.FormatNb)
                {
                    return 1;
                }

                return 0;
            }
        }
        #endregion

    }
}
