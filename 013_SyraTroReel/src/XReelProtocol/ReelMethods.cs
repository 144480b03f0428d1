/*
 * Turns reel protocol XML into defect data and hundred-percent inspection status data, and from
 * that into report elements, keeping each source XElement next to the parsed data. Parsing runs
 * top-down: XAllDefectsData reads the defect group elements, each XDefectGroupData reads its edit,
 * winder and defect children, and the status protocol reads each of its status children. Parse
 * errors surface as XReelProtocolException, and each level adds its element context to the
 * exception before rethrowing. Status changes go down the same way: the matching group and defect
 * are rewrapped with their XElement, changed, and written back into the inherited dictionaries,
 * while edit entries are also inserted into the group's XML.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.Runtime.Serialization;
using SyraTro.Logging;

namespace SyraTro.Reel.XReelProtocol
{
    #region xml userdata,defects
    /* defects group xml element:
         <groupElem groupAttr="an id">
         [<defect elements>]
         </groupElem>
    */
    [KnownType(typeof(XDefectData))]
    [KnownType(typeof(XDefectEditData))]
    [KnownType(typeof(XDefectWinderData))]
    [DataContract]
    internal class XDefectGroupData : DefectGroupData
    {
        /// <summary>
        /// Serialized with the data so the group can still be changed and saved as XML; the edit
        /// and winder helpers below insert new entries into this element directly.
        /// </summary>
        [DataMember]
        private XElement defectGroupElement = null; // the xelement with attributes and defect elements in it to save and use

        /// <summary>
        /// Rewraps existing group data together with its XML element; XAllDefectsData uses it to
        /// get a fresh wrapper that it can change and then store back in its dictionary.
        /// </summary>
        internal XDefectGroupData(XElement groupEl, DefectGroupData data) : base(data)
        {
            defectGroupElement = groupEl;
        }

        /// <summary>
        /// Parses a defect group: edit and winder children first, then every defect child, each of
        /// which must carry an id, and protPath is passed on to each defect. A group without defect
        /// children is rejected, and the element is stored only once all children have parsed.
        /// </summary>
        public XDefectGroupData(XElement defectGroupElem, string protPath)
        {
            // A null element yields an empty group with no stored element.
            if (defectGroupElem == null) return;

            // edit and winders data
            var editEls = defectGroupElem.Elements(ReelNames.editInfoElName).ToList();
            // All edit elements go to one XDefectEditData and all winder elements to one
            // XDefectWinderData, in document order.
            var winderEls = defectGroupElem.Elements(ReelNames.winderInfoElName).ToList();
            try
            {
                if (editEls.Any())
                {
                    XDefectEditData edit = new XDefectEditData(editEls);
                    editInfo = edit;
                }
                if (winderEls.Any())
                {
                    XDefectWinderData winder = new XDefectWinderData(winderEls);
                    winderInfo = winder;
                }
            }
            catch (XReelProtocolException e)
            {
                // Adds the group element's name as context before rethrowing, so the caller can
                // see where parsing failed.
                e.Data.Add("element in groupElem " + defectGroupElem.Name.ToString() + " exception", "e");
                throw e;
            }
            // defect data
            var defs = defectGroupElem.Elements(ReelNames.defectElName);
            // Only children named as defect elements count here; a group holding only edit or
            // winder children still ends up in the error branch.
            if (defs.Any())
            {
                foreach (XElement defEl in defs)
                {
                    string defId = "";
                    // A defect element without an id attribute aborts the whole group.
                    XAttribute atrib = defEl.Attribute(ReelNames.IdAtrName);
                    if (atrib != null)
                        defId = atrib.Value;
                    else
                        throw new XReelProtocolException("defect element without id attibute");

                    XDefectData defData;
                    try
                    {
                        defData = new XDefectData(defEl, protPath);
                        // Every defect is parsed, but for a duplicated id only the first is kept:
                        // given two defects with id "7", the second is still validated by
                        // XDefectData and then dropped.
                        if (!defects.ContainsKey(defId))
                            defects.Add(defId, defData);
                    }
                    catch(XReelProtocolException e)
                    {
                        e.Data.Add("element in groupElem " + defectGroupElem.Name.ToString() + " defId " + defId + " exception", "e");
                        throw e;
                    }
                }
            }
            else
            {
                // An empty group is treated as a protocol error, not as an empty result.
                throw new XReelProtocolException("defectGroup without defects " + defectGroupElem.Name.ToString()+" data");
            }
            defectGroupElement = defectGroupElem;
        }

        /// <summary>
        /// Builds the group's report element: edit info first, then winder info, then the defects.
        /// Returns null when no defect yields a report element, so a group without reportable
        /// defects drops its edit and winder info as well.
        /// </summary>
        internal override ReportElement GetReportElem()
        {
            ReportElement groupEl = null;
            if (defects != null)
            {
                List<ReportElement> defEls = new List<ReportElement>();
                foreach (KeyValuePair<string, DefectData> defIdPair in defects)
                {
                    ReportElement defEl = defIdPair.Value.GetReportElem();
                    if (defEl != null)
                    {
                        // The id is set here from the dictionary key, not taken from the defect's
                        // own report element.
                        defEl.SetAttributeValue (ReelNames.IdAtrName, defIdPair.Key);
                        defEls.Add(defEl);
                    }
                }
                if (defEls.Any())
                {
                    // The name comes from the stored group element, which both constructors set
                    // when given a non-null element.
                    groupEl = new ReportElement(defectGroupElement.Name.ToString());
                    if (editInfo != null)
                    {
                        var els = editInfo.GetReportElems();
                        foreach (var el in els)
                            groupEl.Add(el);
                    }
                    if (winderInfo != null)
                    {
                        var els = winderInfo.GetReportElems();
                        foreach (var el in els)
                            groupEl.Add(el);
                    }
                    // Sorting happens after the edit and winder elements are added, so only the
                    // defects are reordered, and they always come last.
                    defEls.Sort(new ReportElementFormatComparer());
                    foreach (ReportElement el in defEls)
                        groupEl.Add(el);
                }
            }
            return groupEl;
        }

        /// <summary>
        /// Changes the status of the defects assigned to the given lane by swapping each in as a
        /// fresh XDefectData over its XML element. If any of them changed, one edit entry with the
        /// lane and the new status is written, and the result is that of localAddEditElement; it is
        /// false when nothing changed or no group element is stored.
        /// </summary>
        public override bool SetStatus(DefectData.DefectStatusType newStatus, string laneId)
        {
            bool changed = false;

            List<XElement> defElems = defectGroupElement.Elements( ReelNames.defectElName).ToList();
            if (defElems.Any())
            {
                // GetAssignedDefects is asked about this lane only, and its keys are the defect
                // ids to change; for example, if lane "L1" has defects "3" and "5" assigned, both
                // are updated but only one edit entry is added.
                Dictionary<string, List<string>> laneAssignedDefIds = GetAssignedDefects(new List<string> { laneId }); // defids assigned to given lane
                if (laneAssignedDefIds != null)
                {
                    foreach (string defId in laneAssignedDefIds.Keys)
                    {
                        foreach (XElement defEl in defElems)
                        {
                            // Matching needs an id attribute on every defect element, which the
                            // parsing constructor enforces; the defects dictionary must also hold
                            // that id, or the indexer below throws.
                            if (defEl.Attribute(ReelNames.IdAtrName).Value.ToString() == defId)
                            {
                                XDefectData data = new XDefectData(defEl, defects[defId]);
                                if (data.SetStatus(newStatus, laneId))
                                {
                                    defects[defId] = data;
                                    changed = true;
                                }
                            }
                        }
                    }
                    // add edit entry 
                    if (changed)
                    {
                        XDefectEditEntry entry = new XDefectEditEntry(ReelNames.editInfoElName, laneId, newStatus);
                        return localAddEditElement(entry);
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Sets the winder status either for one defect, when defId is given and GetAssignToDefect
        /// accepts it for useIds, or for every defect that GetAssignedDefects returns for useIds.
        /// Each defect whose status changed replaces its dictionary entry, and the method returns
        /// true whenever it completes.
        /// </summary>
        public override bool SetWinderStatus(string defId, DefectData.DefectWinderStatusType newStatus, List<string> useIds)
        {
            List<XElement> defElems = defectGroupElement.Elements(ReelNames.defectElName).ToList();
            if (defElems.Any())
            {
                Dictionary<string, List<string>> assignedDefIds = null;
                // Null and empty defId both mean all assigned defects.
                if (defId != null && defId != "")
                {
                    List<string> toUse;
                    // toUse is the id list GetAssignToDefect gives for this defect, and it is what
                    // the defect receives instead of useIds.
                    if (GetAssignToDefect(defId, useIds, out toUse))
                        assignedDefIds = new Dictionary<string, List<string>> { { defId, toUse } };
                }
                else // all assigned 
                    assignedDefIds = GetAssignedDefects(useIds);

                // Null means neither lookup found anything, so no defect is touched.
                if (assignedDefIds != null)
                {
                    foreach (KeyValuePair<string, List<string>> amp in assignedDefIds)
                    {
                        foreach (XElement defEl in defElems)
                        {
                            if (defEl.Attribute(ReelNames.IdAtrName).Value.ToString() == amp.Key)
                            {
                                {
                                    XDefectData data = new XDefectData(defEl, defects[amp.Key]);
                                    if (data.SetWinderStatus(newStatus, amp.Value))
                                    {
                                        defects[amp.Key] = data;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return true;
        }
        /// <summary>
        /// Records an edit entry in editInfo, creating it if the group had none, and mirrors the
        /// entry into the XML. A new entry goes after the last existing edit element, or first in
        /// the group when there is none, so edit elements stay together at the top in the order
        /// they were added. Returns true only when a group element exists to write into.
        /// </summary>
        private bool localAddEditElement(XDefectEditEntry newEntry)
        {
            bool changed = false;
            if (editInfo == null) // from seeded defects for example
            {
                XDefectEditData d = new XDefectEditData();
                editInfo = d;
            }
            editInfo.Add(newEntry);
            if (defectGroupElement != null)
            {
                if (defectGroupElement.Element(ReelNames.editInfoElName) != null)
                    defectGroupElement.Elements(ReelNames.editInfoElName).ToList().Last().AddAfterSelf(newEntry.EditElement()); // first add edit info in groupelement
                else
                    defectGroupElement.AddFirst(newEntry.EditElement()); // first add edit info in groupelement
                changed = true;
            }
            return changed;
        }
        /// <summary>
        /// Same pattern for winder entries, but in the XML the new element goes before the first
        /// existing winder element, or at the end of the group when there is none, so the newest
        /// winder element comes first among them.
        /// </summary>
        private bool localAddWinderElement(XDefectWinderEntry newEntry)
        {
            bool changed = false;
            if (winderInfo == null) // from seeded defects for example
            {
                XDefectWinderData d = new XDefectWinderData();
                winderInfo = d;
            }
            winderInfo.Add(newEntry);
            if (defectGroupElement != null)
            {
                if (defectGroupElement.Element(ReelNames.winderInfoElName) != null)
                    defectGroupElement.Element(ReelNames.winderInfoElName).AddBeforeSelf(newEntry.WinderElement());  // add winder after edit info in group element, should be last
                else
                    defectGroupElement.Add(newEntry.WinderElement()); // add winder after edit info in group element
                changed = true;
            }
            return changed;
        }
    } // class XDefectGroupData

    /// <summary>
    /// Holds all defect groups keyed by group id together with the defects element they were read
    /// from; status calls are routed to the group whose element carries the matching id.
    /// </summary>
    [KnownType(typeof(XDefectGroupData))]
    [DataContract]
    internal class XAllDefectsData : AllDefectsData
    {
        [DataMember]
        private XElement defectsElement = null; // contains defectgroups and defects - and to save - we need the element; or else the data can be separated again
        /// <summary>
        /// Rewraps existing data with its element, as the group class does.
        /// </summary>
        internal XAllDefectsData(XElement elem, AllDefectsData defData) : base(defData)
        {
            defectsElement = elem;
        }

        /// <summary>
        /// Parses every defect group child. Each group must have exactly one attribute, the id, so
        /// a group with an id plus any other attribute throws. For duplicate group ids the first
        /// group is kept, although later ones are still fully parsed and can still throw; having no
        /// groups at all is an error.
        /// </summary>
        public XAllDefectsData(XElement defectsElem, string protPath)
        {
            if (defectsElem == null) return;
            var group = defectsElem.Elements(ReelNames.defectGroupElName);
            if (group.Any())
            {
                // groupId keeps the last id read, and it names the group in the exception context.
                string groupId = "";
                XDefectGroupData defGroupData = null;
                foreach (XElement groupEl in group)
                {
                    XAttribute attrib = groupEl.Attribute(ReelNames.IdAtrName);
                    if (groupEl.Attributes().Count() == 1 && attrib != null)
                        groupId = attrib.Value;
                    else
                        throw new XReelProtocolException("group must contain only id attibute");

                    try
                    {
                        defGroupData = new XDefectGroupData(groupEl, protPath);
                        if (!defectGroups.ContainsKey(groupId))
                            defectGroups.Add(groupId, defGroupData);
                    }
                    catch (XReelProtocolException e)
                    {
                        e.Data.Add("element " + defectsElem.Name.ToString() + " exception in groupElem " + groupId + " data", "e");
                        throw e;
                    }
                }
            }
            else
            {
                // A defects element without groups throws instead of yielding an empty collection.
                throw new XReelProtocolException("element " + defectsElem.Name.ToString()+" without group"); // return not allowed
            }
            defectsElement = defectsElem;
        }

        /// <summary>
        /// Collects the report elements of the groups that produce one and tags each with an id
        /// built from idPrefix and the group key through SeveralProtocolsKeyManagement.SevProtsKey;
        /// returns null when no group produced anything.
        /// </summary>
        internal override ReportElement GetReportElem()
        {
            ReportElement defEl = null;
            if (defectGroups != null)
            {
                List<ReportElement> groupEls = new List<ReportElement>();
                foreach (KeyValuePair<string, DefectGroupData> g in defectGroups)
                {
                    ReportElement groupEl = g.Value.GetReportElem();
                    if (groupEl != null)
                    {
                        groupEl.SetAttributeValue(ReelNames.IdAtrName, SeveralProtocolsKeyManagement.SevProtsKey(idPrefix, g.Key));
                        groupEls.Add(groupEl);
                    }
                }
                if (groupEls.Any())
                {
                    defEl = new ReportElement(defectsElement.Name.ToString());
                    foreach (ReportElement groupEl in groupEls)
                        defEl.Add(groupEl);
                }
            }
            return defEl;
        }

        /// <summary>
        /// Finds the defect's group through GetGroupById, passes the change to a fresh wrapper over
        /// that group's XML element, and stores the wrapper back only if it reports a change. defId
        /// serves only to find the group: the group then changes every defect assigned to the lane.
        /// </summary>
        public bool SetStatus(string defId, DefectData.DefectStatusType newStatus, string laneId)
        {
            string groupId = GetGroupById(defId);
            if (groupId != null)
            {
                List<XElement> groupEls = defectsElement.Elements(ReelNames.defectGroupElName).ToList();
                if (groupEls != null)
                {
                    foreach (XElement groupEl in groupEls)
                    {
                        // Group elements are matched on their id attribute, which parsing required
                        // on each of them.
                        if (groupEl.Attribute(ReelNames.IdAtrName).Value.ToString() == groupId)
                        {
                            XDefectGroupData data = new XDefectGroupData(groupEl, defectGroups[groupId]);
                            if (data.SetStatus( newStatus, laneId))
                            {
                                defectGroups[groupId] = data;
                                // Stops at the first group that changed; false covers an unknown
                                // group, no matching element and no change.
                                return true;
                            }
                        }
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Looks up the group with GetGroupById(groupId) and hands defId, the status and useIds to
        /// a fresh wrapper over the matching element. Because the group method returns true
        /// whenever it runs, a found and matching group always gets stored back and yields true.
        /// </summary>
        public bool SetWinderStatus(string groupId, string defId, DefectData.DefectWinderStatusType newStatus, List<string> useIds)
        {
            string dGroupId = GetGroupById(groupId);
            if (dGroupId != null)
            {
                List<XElement> groupEls = defectsElement.Elements(ReelNames.defectGroupElName).ToList();
                if (groupEls != null)
                {
                    foreach (XElement groupEl in groupEls)
                    {
                        if (groupEl.Attribute(ReelNames.IdAtrName).Value.ToString() == dGroupId)
                        {
                            XDefectGroupData data = new XDefectGroupData(groupEl, defectGroups[dGroupId]);
                            if (data.SetWinderStatus( defId, newStatus, useIds))
                            {
                                defectGroups[dGroupId] = data;
                                return true;
                            }
                        }
                    }
                }
            }
            return false;
        }
    } // class XAllDefectsData
    #endregion xml equivalents of defects

    #region xml hundred proc inspection
    /* xml  
    <statusElem nameAttr="limbo;ok;repair">
    <range>
        <range></range>
        or
        <range nanosecs="utc nanoseconds">
            <start>[<format_date_time_element>]<start>
            <end>[<format_date_time_element>]<end>
        </range>
        <position beginAttr="beg pos" endAttr="end pos"/>
     </range>
     <refImageId imageIdAttr="img id"/>
    </statusElem>
    or
    <statusProtocolElem>
    {statusElem}
    </statusProtocolElem>
    */
    [KnownType(typeof(XFormatDateTimeData))]
    [KnownType(typeof(XRangeFormatDateTimePos))]
    [DataContract]
    internal class XHundredProcInspectionStatusInfo: HundredProcInspectionStatusInfo
    { // one not-nested status element
        /// <summary>
        /// Kept so the report element can be built straight from the source XML.
        /// </summary>
        [DataMember]
        private XElement inspectStatusElement = null;
        /// <summary>
        /// Parses one status element: its name gives the status, and its attributes give the
        /// referenced image id and a reason, both optional.
        /// </summary>
        public XHundredProcInspectionStatusInfo(XElement statusElem) :base()
        {
            if (statusElem == null) return;
            range = new XRangeFormatDateTimePos( statusElem, statusElem, false, false); // must not be empty, must have range element - exceptions if not, no tmstamp available here
            // assume error if enum alterations or wrong
            if ( !Enum.TryParse(statusElem.Name.ToString(), false, out status))
                status = InspectionStatusInfo.InspectionStatus.error;
            XAttribute id = statusElem.Attribute(ReelNames.isiIdAtrName);
            if (id != null)
                refImgId = id.Value;
            XAttribute reason = statusElem.Attribute(ReelNames.reaativ);
            if (reason != null)
                this.reason = reason.Value;

            inspectStatusElement = statusElem;
        }
        /// <summary>
        /// Copies the stored status element into a report element and adds the range start only
        /// when the range is valid.
        /// </summary>
        internal override ReportElement GetReportElem()
        {
            ReportElement el = new ReportElement(inspectStatusElement);
            if (range.IsValid())
                range.AddStartToReportElem(el);
            return el;
        }
    } // XHundredProcInspectionStatusInfo
    /// <summary>
    /// Wraps a protocol element whose children are all treated as status elements.
    /// </summary>
    [DataContract]
    [KnownType(typeof(XHundredProcInspectionStatusInfo))]
    internal class XHundredProcInspectionStatusProtocol : HundredProcInspectionStatusProtocol
    { // the nested protocol element
        [DataMember]
        private XElement inspectStatusProtocolElement = null;
        internal XHundredProcInspectionStatusProtocol( XElement elem, HundredProcInspectionStatusProtocol data): base(data)
        {
            inspectStatusProtocolElement = elem;
        }
        /// <summary>
        /// Parses every child element as a status entry, whatever its name; the child's name then
        /// decides the status, so an unrecognised name gets the error status instead of being
        /// skipped. A protocol without children throws.
        /// </summary>
        public XHundredProcInspectionStatusProtocol(XElement statusProtElem)
            : base()
        {
            if (statusProtElem == null) return;

            var statusElements = statusProtElem.Elements();
            if (statusElements.Any())
            {
                foreach (var el in statusElements)
                {
                    XHundredProcInspectionStatusInfo info;
                    try
                    {
                        info = new XHundredProcInspectionStatusInfo(el);
                        statusInfo.Add(info);
                    }
                    catch (XReelProtocolException e)
                    {
                        // Adds the protocol element's name as context and rethrows, so the first
                        // bad status child stops the parse.
                        e.Data.Add("element " + statusProtElem.Name.ToString() + " statusElem data", "e");
                        throw e;
                    }
                }
            }
            else
            {
                throw new XReelProtocolException("Element " + statusProtElem.Name.ToString()+" without statusElem data"); // return not allowed
            }
            inspectStatusProtocolElement = statusProtElem;
        }

        /// <summary>
        /// Sorts the status report elements with ReportElementFormatComparer before adding them,
        /// and returns null when statusInfo is null or no entry produced an element.
        /// </summary>
        internal override ReportElement GetReportElem()
        {
            ReportElement el = null;
            if (statusInfo != null)
            {
                List<ReportElement> statusEls = new List<ReportElement>();
                for (int i = 0; i < statusInfo.Count; i++)
                {
                    ReportElement statusEl = statusInfo[i].GetReportElem();
                    if (statusEl != null)
                        statusEls.Add(statusEl);
                }
                if (statusEls.Any())
                {
                    el = new ReportElement (inspectStatusProtocolElement.Name.ToString());
                    statusEls.Sort(new ReportElementFormatComparer());
                    foreach (ReportElement e in statusEls)
                        el.Add(e);
                }
            }
            return el;
        }
    } // XHundredProcInspectionStatusProtocol
    #endregion xml equivalents of hundred proc inspection
}
