/*
 * Holds a defect's list of edit entries together with the element name those entries use in XML.
 * It builds the list from a set of edit elements, rewraps base entries as XDefectEditEntry objects
 * under that element name, and produces one report element per entry. DevelopLaneAssign replaces
 * the lane edits with one edit per area. An area gets an edit when all of its lanes share a status
 * and at least one lane has an edit with that status.
 */
using SyraTro.Reel;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml.Linq;
using System.Linq;
using SyraTro.Logging;

namespace SyraTro.Reel.XReelProtocol
{
    [DataContract]
    [KnownType(typeof(XDefectEditEntry))]
    internal class XDefectEditData : DefectEditData
    {

        /// <summary>
        /// This is the element name given to entries rebuilt by GetXEditEntries and
        /// DevelopLaneAssign. It stays null until set by the name constructor or by reading
        /// elements.
        /// </summary>
        [DataMember]
        string elsName = null;

        internal XDefectEditData()
        {
            elsName = null;
        }

        internal XDefectEditData(string name, DefectEditData data) : base(data)
        {
            elsName = name;
        }

        /// <summary>
        /// Entries are added in element order. A failing entry stops the whole read, and context is
        /// added to the exception's Data before it is rethrown. Only the first element's name is
        /// kept as elsName.
        /// </summary>
        public XDefectEditData(List<XElement> editElems)
        {
            if (editElems != null)
            {
                if (editElems.Any())
                {

                    XDefectEditEntry xEditElem;
                    foreach (XElement editElem in editElems)
                    {
                        try
                        {
                            xEditElem = new XDefectEditEntry(editElem);
                            editInfo.Add(xEditElem);
                        }
                        // add extra information just for context
                        catch (XReelProtocolException e)
                        {
                            e.Data.Add("Bad Format occurred in " + xElement.defectIdEditElementName + " element when reading " + editElem.Name.ToString() + " element.", Reel.mandatoryElsMessage);
                            throw e;
                        }
                    }
                    elsName = editElems[0].Name.ToString();
                }
            }
        }
        /// <summary>
        /// Returns null when editInfo is null and an empty list when it has no entries. Each item
        /// is a fresh XDefectEditEntry built from elsName, not the stored element.
        /// </summary>
        public List<XDefectEditEntry> GetXEditEntries()
        {
            List<XDefectEditEntry> xedis = null;

            if (editInfo != null)
            {
                xedis = new List<XDefectEditEntry>();
                foreach (DefectEditEntry defE in editInfo)
                {
                    xedis.Add(new XDefectEditEntry(elsName, defE));
                }
            }
            return xedis;
        }
        internal override List<ReportElement> GetReportElems()
        {
            List<ReportElement> list = new List<ReportElement>();
            if (editInfo == null) return list;

            foreach (DefectEditEntry de in editInfo)
            {
                list.Add(de.GetReportElem());
            }
            return list;
        }

        public bool Add(XDefectEditEntry newEntry)
        {
            return base.Add(newEntry);
        }
        /// <summary>
        /// laneDevelop maps each area id to its lane ids and their status pairs. Example: area A
        /// has lanes L1 and L2, both at status S, and L1 has an edit with status S. The lane edits
        /// are then replaced by one entry for A with status S, named xElName. If L2 had another
        /// status, A would get no entry.
        /// </summary>
        public void DevelopLaneAssign(string xElName, Dictionary<string, Dictionary<string, PairOfDefectStatus>> laneDevelop)
        {
            List<XDefectEditEntry> xedits = null;
            if (editInfo != null)
            {
                if (editInfo.Count > 0)
                {
                    xedits = new List<XDefectEditEntry>();
                    foreach (DefectEditEntry defE in editInfo)
                    {
                        xedits.Add(new XDefectEditEntry(elsName, defE));
                    }
                }
            }
            // Nothing changes when editInfo is null or empty, since xedits then stays null.
            if (xedits != null)
            {
                if (laneDevelop != null)
                {
                    List<XDefectEditEntry> newXEditsList = null;

                    bool lastHasBeenSet = false;
                    DefectData.DefectStatusType editStatus;
                    bool sameEditStatus;
                    // compareStatus is reset for each area, so each area is compared only against
                    // its own lanes' status. "other" counts as unset
                    // and is replaced by the next lane's status.
                    DefectData.DefectStatusType compareStatus = DefectData.DefectStatusType.other;
                    foreach (string key in laneDevelop.Keys)
                    {
                        lastHasBeenSet = false;
                        sameEditStatus = true;
                        compareStatus = DefectData.DefectStatusType.other;
                        foreach (string innnerKey in laneDevelop[key].Keys)
                        {
                            if (compareStatus == DefectData.DefectStatusType.other)
                            {
                                compareStatus = laneDevelop[key][innnerKey].status;
                            }
                            if (compareStatus != laneDevelop[key][innnerKey].status)
                            {
                                sameEditStatus = false;
                                // The loop stops at the first mismatch, so edits for later lanes
                                // of this area are not checked.
                                break;
                            }

                            // When HasEditStatusEntry reports a status for the lane, that status
                            // must equal the area's common status or the method throws.
                            if (HasEditStatusEntry(innnerKey, out editStatus))
                            {
                                lastHasBeenSet = true;
                                if (editStatus != compareStatus)
                                {
                                    throw new ReelDataException("Conflict occurred. Edit entry for " + innnerKey + " doesn't have the same defect status as other edits.");
                                }
                            }
                        }

                        if ((sameEditStatus == true) & lastHasBeenSet)
                        {
                            if (newXEditsList == null)
                            {
                                newXEditsList = new List<XDefectEditEntry>();
                            }
                            XDefectEditEntry newXEdit = new XDefectEditEntry(xElName, key, compareStatus);
                            newXEditsList.Add(newXEdit);
                        }
                    }
                    xedits = newXEditsList;

                    // The rewrapped list built at the start is discarded. editInfo keeps only the
                    // per-area entries, and it is left empty when no area qualified.
                    editInfo.Clear();
                    if (xedits != null)
                    {
                        foreach (XDefectEditEntry defE in xedits)
                        {
                            editInfo.Add(defE);
                        }
                    }
                }
                else
                {
                    xedits = null;
                    editInfo = null;
                }
            }
        }
    }
}
