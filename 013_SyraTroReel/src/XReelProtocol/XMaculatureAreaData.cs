/*
 * Keeps one maculature area in two forms: as inherited data (status history, time, sub-protocol,
 * lane assignment, images, range, comment) and as its XML element. An area is parsed from an
 * existing element, built fresh with a generated id, or paired by the owning collection with an
 * element and existing data before Move or ChangeStatus, which update both forms. Parse errors are
 * XReelProtocolExceptions that get the failing element's name added to their Data and are
 * rethrown. GetReportElem produces a report element whose start and end positions come from the
 * base data rather than the stored XML.
 */
namespace SyraTro.Reel.XReelProtocol
{
    using SyraTro.Logging;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.Serialization;
    using System.Xml;
    using System.Xml.Linq;

    [DataContract, KnownType(typeof(XDateTimeData)), KnownType(typeof(XMacuAreaStatusData)), KnownType(typeof(XImageFormatDateTime)), KnownType(typeof(XRangeFormatDateTimePos))]
    internal class XMaculatureAreaData : MaculatureAreaData
    {
        /// <summary>
        /// The element this data mirrors, serialized along with the object as a DataMember; stays
        /// null when the parse constructor gets a null element.
        /// </summary>
        [DataMember]
        private XElement macuAreaElement;

        /// <summary>
        /// Pairs an existing element with already built area data without re-reading the XML;
        /// XMaculatureData uses it to change an area's element in place.
        /// </summary>
        internal XMaculatureAreaData(XElement elem, MaculatureAreaData data) : base(data)
        {
            this.macuAreaElement = elem;
        }

        /// <summary>
        /// Builds a new area element with a fresh id from MacuAreaIdGenerator under the attribute
        /// named idxElName (handed back as newId), date and time attributes, the sub-protocol
        /// attribute, one initial status and range elements built from the two positions. The lane
        /// assignment stays null unless the sub-protocol id is non-empty and known to
        /// subProtocolInfo.
        /// </summary>
        public XMaculatureAreaData(string xElName, MaculatureAreaData.MacuStatus mStatusI, string subProtIdI, SubProtocolSet subProtocolInfo, double pos1I, double pos2I, ReelProtocolPositionAccessData posAccess, CutPositions macuCutPosList, string idxElName, out string newId)
        {
            this.macuAreaElement = new XElement(xElName);
            newId = MacuAreaIdGenerator.Next();
            this.macuAreaElement.SetAttributeValue(idxElName, newId);
            XDateTimeData timeData = new XDateTimeData();
            timeData.SetAttributes(this.macuAreaElement);
            this.areaTime = timeData;
            this.subProtId = subProtIdI;
            this.laneAssign = null;
            if ((this.subProtId != null) && (this.subProtId != ""))
            {
                this.macuAreaElement.SetAttributeValue(Constants.ElemSubProt, this.subProtId);
                if (subProtocolInfo != null)
                {
                    if (subProtocolInfo.ContainsSubProt(this.subProtId))
                    {
                        this.laneAssign = subProtocolInfo.GetSubProt(this.subProtId).LaneAssign();
                    }
                }
            }
            // This first <Status> child is what ChangeStatus later inserts after.
            XMacuAreaStatusData item = new XMacuAreaStatusData(Constants.ElemStatus, mStatusI);
            this.statusList.Add(item);
            this.macuAreaElement.Add(item.MacuStatusElem());
            XRangeFormatDateTimePos pos = new XRangeFormatDateTimePos(pos1I, pos2I, posAccess, macuCutPosList);
            // link stores the range in the base data, and the same range then yields the XML start
            // and end elements, so both forms start in step.
            link(pos);
            List<XElement> list = pos.XRangeElem();
            foreach (XElement element in list)
            {
                this.macuAreaElement.Add(element);
            }
        }

        /// <summary>
        /// Same steps as the position-based constructor, but the range is built from an existing
        /// RangeFormatDateTimePos instead of from positions.
        /// </summary>
        public XMaculatureAreaData(string xElName, MaculatureAreaData.MacuStatus mStatusI, string subProtIdI, SubProtocolSet subProtocolInfo, RangeFormatDateTimePos range, string idxElName, out string newId)
        {
            this.macuAreaElement = new XElement(xElName);
            newId = MacuAreaIdGenerator.Next();
            this.macuAreaElement.SetAttributeValue(idxElName, newId);
            XDateTimeData timeData = new XDateTimeData();
            timeData.SetAttributes(this.macuAreaElement);
            this.areaTime = timeData;
            this.subProtId = subProtIdI;
            this.laneAssign = null;
            if ((this.subProtId != null) && (this.subProtId != ""))
            {
                this.macuAreaElement.SetAttributeValue(Constants.ElemSubProt, this.subProtId);
                if (subProtocolInfo != null)
                {
                    if (subProtocolInfo.ContainsSubProt(this.subProtId))
                    {
                        this.laneAssign = subProtocolInfo.GetSubProt(this.subProtId).LaneAssign();
                    }
                }
            }
            XMacuAreaStatusData item = new XMacuAreaStatusData(Constants.ElemStatus, mStatusI);
            this.statusList.Add(item);
            this.macuAreaElement.Add(item.MacuStatusElem());
            XRangeFormatDateTimePos pos = new XRangeFormatDateTimePos(range);
            link(pos);
            List<XElement> list = pos.XRangeElem();
            foreach (XElement element in list)
            {
                this.macuAreaElement.Add(element);
            }
        }

        /// <summary>
        /// Parses a stored area. The sub-protocol attribute, images and comment are optional, and
        /// date and time follow the Constants expectations. At least one &lt;Status&gt; child is
        /// required, and all are kept in document order. A null element leaves the object without
        /// an element.
        /// </summary>
        public XMaculatureAreaData(XElement macuAreaElem, string protPath)
        {
            if (macuAreaElem != null)
            {
                XAttribute attribute = macuAreaElem.Attribute(Constants.ElemSubProt);
                if (attribute != null)
                {
                    this.subProtId = attribute.Value;
                }
                else
                {
                    this.subProtId = null;
                }
                try
                {
                    this.areaTime = new XDateTimeData(macuAreaElem, Constants.ExpectTimeInDateTime, Constants.ExpectDateInDateTime);
                }
                catch (XReelProtocolException exception)
                {
                    // Records which area element failed before rethrowing, so the error context
                    // shows the nesting; the same pattern repeats for each child below.
                    exception.Data.Add("Error reading Member data in Element: <" + macuAreaElem.Name.ToString() + ">", DataKeys.XmlElement);
                    throw exception;
                }
                IEnumerable<XElement> source = macuAreaElem.Elements(Constants.ElemStatus);
                if (!Enumerable.Any<XElement>(source))
                {
                    throw new XReelProtocolException("Non should have read from file before - MacuArea has no <Status>!");
                }
                foreach (XElement element in source)
                {
                    try
                    {
                        XMacuAreaStatusData data = new XMacuAreaStatusData(element);
                        this.statusList.Add(data);
                    }
                    catch (XReelProtocolException exception)
                    {
                        exception.Data.Add("Error reading Member data in Element: <" + macuAreaElem.Name.ToString() + ">", DataKeys.XmlElement);
                        throw exception;
                    }
                }
                IEnumerable<XElement> imageElems = macuAreaElem.Elements(Constants.ElemImage);
                if (Enumerable.Any<XElement>(imageElems))
                {
                    foreach (XElement imageElem in imageElems)
                    {
                        try
                        {
                            XImageFormatDateTime item = new XImageFormatDateTime(imageElem, protPath);
                            this.images.Add(item);
                        }
                        catch (XReelProtocolException exception)
                        {
                            exception.Data.Add("Error reading Member data in Element: <" + macuAreaElem.Name.ToString() + ">", DataKeys.XmlElement);
                            throw exception;
                        }
                    }
                }
                XElement startPosElem = macuAreaElem.Element(Constants.ElemStartPos);
                XElement endPosElem = macuAreaElem.Element(Constants.ElemEndPos);
                XElement commentElem = macuAreaElem.Element(Constants.ElemComment);
                // With only one of the two positions present, no range is linked and no error is
                // raised.
                if ((startPosElem != null) && (endPosElem != null))
                {
                    try
                    {
                        XRangeFormatDateTimePos pos = new XRangeFormatDateTimePos(startPosElem, endPosElem, Constants.ExpectPos == true);
                        this.link(pos);
                    }
                    catch (XReelProtocolException exception)
                    {
                        exception.Data.Add("Error reading Member data in Element: <" + macuAreaElem.Name.ToString() + ">", DataKeys.XmlElement);
                        throw exception;
                    }
                }
                if (commentElem != null)
                {
                    this.comment = commentElem.Value;
                }
                this.macuAreaElement = macuAreaElem;
            }
        }

        public XElement XMacuAreaElement()
        {
            return this.macuAreaElement;
        }

        /// <summary>
        /// Returns null for areas failing IsValid. Otherwise the stored position children are
        /// removed and rebuilt from the base range data, then appended last: Status, StartPos,
        /// Image, EndPos becomes Status, Image, StartPos, EndPos.
        /// </summary>
        internal override ReportElement GetReportElem()
        {
            ReportElement element = null;
            if (base.IsValid())
            {
                element = new ReportElement(this.macuAreaElement);
                if (element.Element(Constants.ElemStartPos) != null)
                {
                    element.Element(Constants.ElemStartPos).Remove();
                }
                ReportElement content = new ReportElement(Constants.ElemStartPos);
                base.AddStartToReportElem(content);
                element.Add(content);
                if (element.Element(Constants.ElemEndPos) != null)
                {
                    element.Element(Constants.ElemEndPos).Remove();
                }
                ReportElement item = new ReportElement(Constants.ElemEndPos);
                base.AddEndToReportElem(item);
                element.Add(item);
            }
            return element;
        }

        /// <summary>
        /// Throws when the element or its position children are missing. Returns false when the
        /// current status is not valid or MoveTo rejects the positions. On success MoveTo has
        /// rewritten the XML positions and link stores the new range in the data.
        /// </summary>
        public bool Move(double pos1, double pos2)
        {
            if ((this.macuAreaElement == null) || ((this.macuAreaElement.Element(Constants.ElemStartPos) == null) || (this.macuAreaElement.Element(Constants.ElemEndPos) == null)))
            {
                throw new XReelProtocolException("XMaculatureArea.Move() - empty <MacuArea> found!!!");
            }
            if (this.Status() != MaculatureAreaData.MacuStatus.valid)
            {
                return false;
            }
            XRangeFormatDateTimePos pos = new XRangeFormatDateTimePos(this);
            if (!pos.MoveTo(this.macuAreaElement, pos1, pos2))
            {
                return false;
            }
            this.link(pos);
            return true;
        }

        /// <summary>
        /// Returns false without changes when IsNewStatusCompatible rejects the transition.
        /// Otherwise the new status is appended to the history list. Its element goes directly
        /// after the last existing &lt;Status&gt; child, so Status, Status, Image gains a third
        /// Status before Image. Last needs at least one &lt;Status&gt; child, which the building
        /// and parsing constructors provide.
        /// </summary>
        public bool ChangeStatus(MaculatureAreaData.MacuStatus newStatus)
        {
            if ((this.macuAreaElement == null) || ((this.macuAreaElement.Elements(Constants.ElemStatus) == null) || (this.statusList == null)))
            {
                throw new XReelProtocolException("MMaculatureArea.ChangeStatus() - empty <MacuArea> found!!!");
            }
            if (!base.IsNewStatusCompatible(newStatus))
            {
                return false;
            }
            XMacuAreaStatusData item = new XMacuAreaStatusData(Constants.ElemStatus, newStatus);
            this.statusList.Add(item);
            Enumerable.Last<XElement>((IEnumerable<XElement>) Enumerable.ToList<XElement>(this.macuAreaElement.Elements(Constants.ElemStatus))).AddAfterSelf(item.MacuStatusElem());
            return true;
        }
    }
}
