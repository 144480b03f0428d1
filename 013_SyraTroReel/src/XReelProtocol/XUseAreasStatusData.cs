/*
 * Reads and writes the enabled or disabled status of use areas, grouped into sets, as reel
 * protocol XML. XUseAreaStatusData is one status with timing and an area id, XUseAreaSetStatusData
 * is an Id-keyed set of such statuses, and XUseAreaSetsStatusData is the list of sets. Each class
 * keeps its XElement in step with its data list, so every status added in code also appends a
 * matching child element. SetLaneStatus appends to the latest set whose id matches, or starts a
 * new set when none does.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.Runtime.Serialization;

namespace SyraTro.Reel.XReelProtocol
{
    [DataContract]
    [KnownType(typeof(XDateTimeData))]
    internal class XUseAreaStatusData : UseAreaStatusData
    {
        [DataMember]
        XElement useStatusElement;

        public XUseAreaStatusData(XElement useStatusElem)
        {
            if (useStatusElem != null)
            {
                try
                {
                    // Timing attributes are parsed first, and their failure is rethrown with the
                    // element name added before the status text and Id are checked.
                    XDateTimeData xStatTime = new XDateTimeData(useStatusElem, true, true);
                    link(xStatTime);
                }
                catch (XReelProtocolException xre)
                {
                    xre.Data.Add("Failed making " + useStatusElem.Name.ToString() + " status timing info.", "...");
                    throw xre;
                }

                string stat = useStatusElem.Value;
                // The text must equal one of the two enum names exactly; any other value,
                // including an empty one, is rejected.
                if (stat == LStatus.EnabledBranchUART.ToString())
                {
                    status = LStatus.EnabledBranchUART;
                }
                else if (stat == LStatus.DisabledBranchUART.ToString())
                {
                    status = LStatus.DisabledBranchUART;
                }
                else
                {
                    throw new XReelProtocolException("Bad status value: " + stat + ".");
                }

                XAttribute idAttrib = useStatusElem.Attribute("Id");
                if (idAttrib != null)
                {
                    useAreaId = idAttrib.Value;
                }
                else
                {
                    throw new XReelProtocolException("ID required in a Use Branch Status Element: " + useStatusElem.Name.ToString() + ".");
                }
                useStatusElement = useStatusElem;
            }
        }

        public XUseAreaStatusData(string xElName, string areaId, LStatus newStatus)
            : base(newStatus)
        {
            // Writes timing attributes from a default XDateTimeData, then the status name as text,
            // in the same form the parser compares against.
            useStatusElement = new XElement(xElName);
            XDateTimeData xUseAreaTime = new XDateTimeData();
            xUseAreaTime.SetAttributes(useStatusElement);
            useStatusElement.SetValue(Status.ToString());
            useStatusElement.SetAttributeValue("Id", areaId);
        }

        public XElement UseAreaStatusElem()
        {
            return useStatusElement;
        }
    }

    [DataContract]
    [KnownType(typeof(XUseAreaStatusData))]
    internal class XUseAreaSetStatusData : UseAreaSetStatusData
    {
        [DataMember]
        XElement useAreaSetStatusElement;

        public XUseAreaSetStatusData(XElement useAreaSetStatusElem)
        {
            if (useAreaSetStatusElem != null)
            {
                XAttribute idAttrib = useAreaSetStatusElem.Attribute("Id");
                if (idAttrib != null)
                {
                    id = idAttrib.Value;
                }
                else
                {
                    throw new XReelProtocolException("ID required in a Use Area Set Status Element: " + useAreaSetStatusElem.Name.ToString() + ".");
                }
                // Unlike the other parsers, this one accepts a set with no UseAreaStatus children
                // and leaves its list empty.
                IEnumerable<XElement> useAreaStatusElems = useAreaSetStatusElem.Elements("UseAreaStatus");
                if (useAreaStatusElems.Any())
                {
                    XUseAreaStatusData xCurStat; 
                    foreach (var statElem in useAreaStatusElems)
                    {
                        xCurStat = new XUseAreaStatusData(statElem);
                        statusList.Add(xCurStat);
                    }
                }
                useAreaSetStatusElement = useAreaSetStatusElem;
            }
        }

        /// <summary>
        /// Starts a set that holds a single status, building the element and the list together.
        /// </summary>
        public XUseAreaSetStatusData(string xElName, string setId, string areaId, UseAreaStatusData.LStatus newStatus)
        {
            useAreaSetStatusElement = new XElement(xElName);
            useAreaSetStatusElement.SetAttributeValue("Id", setId);
            id = setId;
            XUseAreaStatusData xStat = new XUseAreaStatusData("UseAreaStatus", areaId, newStatus);
            statusList.Add(xStat);
            useAreaSetStatusElement.Add(xStat.UseAreaStatusElem());
        }

        internal XUseAreaSetStatusData(XElement elem, UseAreaSetStatusData data)
            : base(data)
        {
            useAreaSetStatusElement = elem;
        }

        public XElement UseAreaSetStatusElem()
        {
            return useAreaSetStatusElement;
        }

        /// <summary>
        /// Appends only when setId matches this set's id; otherwise nothing changes and false is
        /// returned.
        /// </summary>
        public bool Add(string setId, string areaId, UseAreaStatusData.LStatus newStatus)
        {
            if (setId == id)
            {
                XUseAreaStatusData xStat = new XUseAreaStatusData("UseAreaStatus", areaId, newStatus);
                statusList.Add(xStat);
                // The new child goes into the stored element, so when that element sits in a
                // larger tree, the tree is updated too.
                useAreaSetStatusElement.Add(xStat.UseAreaStatusElem());
                return true;
            }
            else
            {
                return false;
            }
        }
    }

    [DataContract]
    [KnownType(typeof(XUseAreaSetStatusData))]
    internal class XUseAreaSetsStatusData : UseAreaSetsStatusData
    {
        [DataMember]
        XElement useAreaSetsStatusElement;

        internal XUseAreaSetsStatusData(XElement elem, UseAreaSetsStatusData data)
            : base(data)
        {
            useAreaSetsStatusElement = elem;
        }

        public XUseAreaSetsStatusData(XElement useAreaSetsStatusElem)
        {
            if (useAreaSetsStatusElem != null)
            {
                // Sets with no UseAreaSetStatus children are allowed, and children with other
                // names are ignored.
                IEnumerable<XElement> useAreaSetStatusElems = useAreaSetsStatusElem.Elements("UseAreaSetStatus");
                if (useAreaSetStatusElems.Any())
                {
                    XUseAreaSetStatusData xCurSetStat;
                    foreach (var setStatElem in useAreaSetStatusElems)
                    {
                        xCurSetStat = new XUseAreaSetStatusData(setStatElem);
                        useAreaSetsStatus.Add(xCurSetStat);
                    }
                }
                useAreaSetsStatusElement = useAreaSetsStatusElem;
            }
        }

        /// <summary>
        /// Starts the list with one set holding one status, added through the private Add.
        /// </summary>
        public XUseAreaSetsStatusData(string xElName, string setId, string areaId, UseAreaStatusData.LStatus newStatus)
        {
            useAreaSetsStatusElement = new XElement(xElName);
            Add(setId, areaId, newStatus);
        }

        internal XElement UseAreaStatusSetsXElem()
        {
            return useAreaSetsStatusElement;
        }

        public bool SetLaneStatus(string setId, string areaId, UseAreaStatusData.LStatus newStatus)
        {
            
            // Looks for an existing set only when there is both data and an element to update;
            // otherwise a new set is added.
            if ((useAreaSetsStatus != null) && (useAreaSetsStatus.Count > 0) && (useAreaSetsStatusElement != null) &&
                (useAreaSetsStatusElement.Elements("UseAreaSetStatus") != null))
            {
                // see if the xml is already present
                XElement[] useSetStatusElems = useAreaSetsStatusElement.Elements("UseAreaSetStatus").ToArray();
                // Element i and list entry i are paired by position, so when the counts differ
                // nothing is changed and false is returned.
                if(useSetStatusElems.Length != useAreaSetsStatus.Count)
                {
                    return false; // these versions must be unsynced 
                }

                // change the latest if same id
                for (int i = (useSetStatusElems.Length - 1); i >= 0; i -= 1)
                {
                    // Walking from the end picks the most recent set with that id when several
                    // sets share it.
                    if (useAreaSetsStatus[i].Id == setId)
                    {
                        // Wraps the existing element, which is still attached to this tree, with
                        // that set's data, so the appended status lands inside the stored XML.
                        XUseAreaSetStatusData xStat = new XUseAreaSetStatusData(useSetStatusElems[i], useAreaSetsStatus[i]);
                        // go ahead and update
                        return xStat.Add(setId, areaId, newStatus);
                    }
                }
            }
            // Reached when no set has a matching id or when the preconditions above fail.
            return Add(setId, areaId, newStatus);
        }

        private bool Add(string setId, string areaId, UseAreaStatusData.LStatus newStatus)
        {
            // Returns false without adding anything when either the list or the element is
            // missing.
            if (useAreaSetsStatus != null)
            {
                if (useAreaSetsStatusElement != null)
                {
                    XUseAreaSetStatusData xStat = new XUseAreaSetStatusData("UseAreaSetStatus", setId, areaId, newStatus);
                    useAreaSetsStatus.Add(xStat);
                    useAreaSetsStatusElement.Add(xStat.UseAreaSetStatusElem());
                    return true;
                }
            }
            return false;
        }
    }
}
