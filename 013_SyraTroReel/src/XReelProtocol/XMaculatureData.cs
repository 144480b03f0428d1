/*
 * Holds the maculature areas of one maculature element in a dictionary keyed by each area's id
 * attribute, and keeps that dictionary and the child XML elements in step. Parsing builds one
 * XMaculatureAreaData per <MacuArea> child. InsertArea creates both a new area object and its
 * element. MoveArea and ChangeStatus find the area's element by id, pair it with the stored data,
 * apply the change and swap the new wrapper into the dictionary. DeleteArea is only a status
 * change, so deleted areas stay in both places.
 */
namespace SyraTro.Reel.XReelProtocol
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.Serialization;
    using System.Xml;
    using System.Xml.Linq;

    [DataContract, KnownType(typeof(XMaculatureAreaData))]
    internal class XMaculatureData : MaculatureData
    {
        /// <summary>
        /// The maculature element whose &lt;MacuArea&gt; children match the macuAreas entries,
        /// serialized as a DataMember.
        /// </summary>
        [DataMember]
        private XElement macuElement;

        internal XMaculatureData(XElement elem, MaculatureData data) : base(data)
        {
            this.macuElement = elem;
        }

        /// <summary>
        /// Starts an empty element named xElName; areas are added later through InsertArea.
        /// </summary>
        public XMaculatureData(string xElName)
        {
            this.macuElement = new XElement(xElName);
        }

        /// <summary>
        /// At least one &lt;MacuArea&gt; child is required, and each must carry the id attribute,
        /// which becomes its dictionary key. A null element adds no areas and leaves no element.
        /// </summary>
        public XMaculatureData(XElement macuElem, string protPath)
        {
            if (macuElem != null)
            {
                IEnumerable<XElement> source = macuElem.Elements(Constants.ElemMacuArea);
                if (Enumerable.Any<XElement>(source))
                {
                    foreach (XElement element in source)
                    {
                        string key;
                        XAttribute attribute = element.Attribute(Constants.AttrIdAreaId);
                        if (attribute != null)
                        {
                            key = attribute.Value;
                        }
                        else
                        {
                            throw new XReelProtocolException("Error reading Macu.Id, <Macu> Element: <" + macuElem.Name.ToString() + ">");
                        }
                        try
                        {
                            XMaculatureAreaData data = new XMaculatureAreaData(element, protPath);
                            this.macuAreas.Add(key, data);
                        }
                        catch (XReelProtocolException exception)
                        {
                            // Adds the enclosing element's name to the area's error context before
                            // rethrowing.
                            exception.Data.Add("Error reading Member data in Element: <" + macuElem.Name.ToString() + ">", DataKeys.XmlElement);
                            throw exception;
                        }
                    }
                    this.macuElement = macuElem;
                }
                else
                {
                    throw new XReelProtocolException("Non/Empty <MacuArea> found in Element: <" + macuElem.Name.ToString() + ">");
                }
            }
        }

        public XElement XMacuElement()
        {
            return this.macuElement;
        }

        /// <summary>
        /// Returns null when there are no areas or none yields a report element, since invalid
        /// areas give null. Each kept report gets its dictionary key as id attribute and goes into
        /// a new element named like macuElement: three areas with one invalid give a wrapper with
        /// two children.
        /// </summary>
        internal override ReportElement GetReportElem()
        {
            ReportElement element = null;
            if ((this.macuAreas != null) && Enumerable.Any<KeyValuePair<string, MaculatureAreaData>>(this.macuAreas))
            {
                List<ReportElement> list = new List<ReportElement>();
                foreach (KeyValuePair<string, MaculatureAreaData> pair in this.macuAreas)
                {
                    ReportElement reportElem = pair.Value.GetReportElem();
                    if (reportElem != null)
                    {
                        reportElem.SetAttributeValue(Constants.AttrIdAreaId, pair.Key);
                        list.Add(reportElem);
                    }
                }
                if (Enumerable.Any<ReportElement>(list))
                {
                    element = new ReportElement(this.macuElement.Name.ToString());
                    foreach (ReportElement areaReportElem in list)
                    {
                        element.Add(areaReportElem);
                    }
                }
            }
            return element;
        }

        /// <summary>
        /// Creates an area from an existing range, registers it under its generated id and appends
        /// its element to macuElement. Unlike the position-based overload, it returns false with
        /// null outputs instead of throwing when the element or dictionary is missing.
        /// </summary>
        public bool InsertArea(MaculatureAreaData.MacuStatus mStatus, string subProtId, SubProtocolSet subProtocolInfo, RangeFormatDateTimePos range, out string newId, out MaculatureAreaData newArea)
        {
            newId = null;
            newArea = null;
            if (this.macuElement != null)
            {
                if (this.macuAreas != null)
                {
                    XMaculatureAreaData newMData = new XMaculatureAreaData(Constants.ElemMacuArea, mStatus, subProtId, subProtocolInfo, range, Constants.AttrIdAreaId, out newId);
                    this.macuAreas.Add(newId, newMData);
                    this.macuElement.Add(newMData.XMacuAreaElement());
                    newArea = newMData;
                    return true;
                }
                return false;
            }
            return false;
        }

        /// <summary>
        /// Position-based counterpart; the range is built from pos1, pos2, posAccess and
        /// macuCutPosList. A missing element or dictionary throws ReelDataException rather than
        /// returning false.
        /// </summary>
        public bool InsertArea(MaculatureAreaData.MacuStatus mStatus, string subProtId, SubProtocolSet subProtocolInfo, double pos1, double pos2, ReelProtocolPositionAccessData posAccess, CutPositions macuCutPosList, out string newId, out MaculatureAreaData newArea)
        {
            newId = null;
            newArea = null;
            if (this.macuElement != null)
            {
                if (this.macuAreas != null)
                {
                    XMaculatureAreaData data = new XMaculatureAreaData(Constants.ElemMacuArea, mStatus, subProtId, subProtocolInfo, pos1, pos2, posAccess, macuCutPosList, Constants.AttrIdAreaId, out newId);
                    this.macuAreas.Add(newId, data);
                    this.macuElement.Add(data.XMacuAreaElement());
                    newArea = data;
                    return true;
                }
                throw new ReelDataException("XMaculature.AddArea - Internal Data Error: MacuAreas == 0!");
            }
            throw new ReelDataException("XMaculature.AddArea - Internal Data Error: macuElement == 0!");
        }

        /// <summary>
        /// Marks the area deleted through ChangeStatus, so its element and dictionary entry remain
        /// and the same false cases apply.
        /// </summary>
        public bool DeleteArea(string areaId)
        {
            return this.ChangeStatus(areaId, MaculatureAreaData.MacuStatus.deleted);
        }

        /// <summary>
        /// Returns false for an unknown id, when no child element carries that id, or when the area
        /// refuses the move. The lookup reads the id attribute of each &lt;MacuArea&gt; child it
        /// passes, so each must have one, as parsed and inserted areas do.
        /// </summary>
        public bool MoveArea(string areaId, double pos1, double pos2)
        {
            if (this.macuElement != null)
            {
                if (this.macuAreas != null)
                {
                    if (!this.macuAreas.ContainsKey(areaId))
                    {
                        Console.WriteLine("XMaculature.ChangeStatus: unknown areaId!");
                        return false;
                    }
                    List<XElement> list = Enumerable.ToList<XElement>(this.macuElement.Elements(Constants.ElemMacuArea));
                    if (list != null)
                    {
                        foreach (XElement element in list)
                        {
                            if (element.Attribute(Constants.AttrIdAreaId).Value.ToString() == areaId)
                            {
                                // Pairs the live child element with the stored data so Move edits
                                // the element inside macuElement; the dictionary entry is replaced
                                // only after a successful move.
                                XMaculatureAreaData data = new XMaculatureAreaData(element, this.macuAreas[areaId]);
                                if (!data.Move(pos1, pos2))
                                {
                                    return false;
                                }
                                this.macuAreas[areaId] = data;
                                return true;
                            }
                        }
                    }
                    return false;
                }
                throw new ReelDataException("XMaculature.MoveArea - Internal Data Error: MacuAreas == 0!");
            }
            throw new ReelDataException("XMaculature.MoveArea - Internal Data Error: macuElement == 0!");
        }

        /// <summary>
        /// Same lookup as MoveArea. The status change is applied to the live element and stored
        /// data, and the dictionary entry is replaced only when the area accepts the new status.
        /// </summary>
        public bool ChangeStatus(string areaId, MaculatureAreaData.MacuStatus newStatus)
        {
            if (this.macuElement != null)
            {
                if (this.macuAreas != null)
                {
                    if (!this.macuAreas.ContainsKey(areaId))
                    {
                        Console.WriteLine("XMaculature.ChangeStatus: unknown areaId!");
                        return false;
                    }
                    List<XElement> list = Enumerable.ToList<XElement>(this.macuElement.Elements(Constants.ElemMacuArea));
                    if (list != null)
                    {
                        foreach (XElement element in list)
                        {
                            if (element.Attribute(Constants.AttrIdAreaId).Value.ToString() == areaId)
                            {
                                XMaculatureAreaData data = new XMaculatureAreaData(element, this.macuAreas[areaId]);
                                if (!data.ChangeStatus(newStatus))
                                {
                                    return false;
                                }
                                this.macuAreas[areaId] = data;
                                return true;
                            }
                        }
                    }
                    return false;
                }
                throw new ReelDataException("XMaculature.ChangeStatus - Internal Data Error: MacuAreas == 0!");
            }
            throw new ReelDataException("XMaculature.ChangeStatus - Internal Data Error: macuElement == 0!");
        }
    }
}
