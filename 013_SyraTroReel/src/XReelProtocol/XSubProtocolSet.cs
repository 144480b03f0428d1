using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml;
using System.Xml.Linq;


namespace SyraTro.Reel.XReelProtocol
{
    /// <summary>
    /// This is the extension of the SubProtocolSet class.  
    /// It only takes in XElements or constructs Lane Assignment information in
    /// the form of XElements.
    /// There are four constructors.  One wraps an existing subprotocol set together
    /// with its XML element, two create a set of subprotocols from various components,
    /// and the fourth converts an XML element into reel data.
    /// </summary>
    [DataContract]
    [KnownType(typeof(XSubProtocol))]
    internal class XSubProtocolSet : SubProtocolSet
    {
        [DataMember]
        private XElement subProtSetElement;

        #region Constructors and Xml generators
        /// <summary>
        /// This constructor takes a SubProtocolSet and the XML element
        /// that belongs to it.
        /// </summary>
        /// <param name="elem"></param>
        /// <param name="data"></param>
        internal XSubProtocolSet(XElement elem, SubProtocolSet data) : 
            base(data)
        {
            this.subProtSetElement = elem;

        }

        /// <summary>
        /// This constructor takes various components and constructs subprotocols,
        /// from beginning to end.
        /// </summary>
        /// <param name="rootElName"></param>
        /// <param name="parentId"></param>
        /// <param name="startPos"></param>
        /// <param name="positions"></param>
        /// <param name="endPos"></param>
        /// <param name="laneAssign"></param>
        /// <param name="startX"></param>
        /// <param name="endX"></param>
        /// <param name="newXRangeFlag"></param>
        internal XSubProtocolSet(string rootElName,
            string parentId, double startPos, double[] positions, double endPos,
            LaneAssignData laneAssign, double startX, double endX, bool newXRangeFlag,
            ReelProtocolPositionAccessData posAccess, CutPositions allCutPosList) : base()
        {
            // With no cut positions nothing is built and subProtSetElement stays null, so
            // XSubProtSetElement returns null and GetReportElem returns no report.
            if (positions != null && positions.Length > 0)
            {
                subProtSetElement = new XElement(rootElName);
                string tempId = null;
                double curStart = startPos;
                double curEnd = endPos;
                //create subprotocol pairs and recall these to generate 
                // an XSubProtocol containing an XSubProtocolSet
                XSubProtocol tempSubProt = null;
                for (uint p = 0; p < positions.Length; p = p + 1)
                {
                    curEnd = positions[p];
                    tempId = SubProtocolIdGenerator.Follower(parentId, p);
                    // in this case the type is just "subProtocol"
                    tempSubProt = new XSubProtocol(
                        XReelNames.protSetElemNameValue,
                        XReelNames.protIdKey, tempId,
                        curStart, curEnd,
                        laneAssign, startX, endX, newXRangeFlag, posAccess, allCutPosList);
                    // Dictionary.Add throws on a duplicate key, so the generated ids must be
                    // distinct for each index p.
                    subProtLocs.Add(tempId, tempSubProt);
                    subProtSetElement.Add(tempSubProt.XSubProtElem());
                    // Each piece starts where the previous one ended, so adjacent subprotocols
                    // share their boundary and the positions are expected in ascending order
                    // between startPos and endPos.
                    curStart = curEnd;
                }
                // The last piece runs from the final cut to endPos, so n cut positions always
                // yield n + 1 subprotocols with ids Follower(parentId, 0) through
                // Follower(parentId, n); for cuts {10, 20} on 0..30 the pieces are 0-10, 10-20 and
                // 20-30.
                tempId = SubProtocolIdGenerator.Follower(parentId, (uint)positions.Length);
                tempSubProt = new XSubProtocol(
                    XReelNames.protSetElemNameValue,
                    XReelNames.protIdKey, tempId,
                    curStart, endPos, laneAssign, startX, endX, newXRangeFlag, posAccess, allCutPosList);
                subProtLocs.Add(tempId, tempSubProt);
                subProtSetElement.Add(tempSubProt.XSubProtElem());
            }
        }


        /// <summary>
        /// This constructor takes various components and constructs subprotocols,
        /// one for each entry of the pattern.
        /// </summary>
        /// <param name="rootElName"></param>
        /// <param name="parentId"></param>
        /// <param name="startPos"></param>
        /// <param name="endPos"></param>
        /// <param name="lanes"></param>
        /// <param name="pattern"></param>
        /// <param name="posAccess"></param>
        /// <param name="allCutPosList"></param>
        /// <param name="ids"></param>
        internal XSubProtocolSet(string rootElName,
            string parentId, double startPos, double endPos, LaneAssignData[] lanes, FullXCoords[] pattern,
            ReelProtocolPositionAccessData posAccess, CutPositions allCutPosList, out string[] ids)
        {
            // When pattern is null, ids stays null and no element is created, leaving
            // subProtSetElement null.
            ids = null;
            if(pattern != null)
            {
                subProtSetElement = new XElement(rootElName);
                // The returned ids array lines up index for index with pattern, and lanes is read
                // at the same index, so lanes must have at least as many entries as pattern.
                ids = new string[pattern.Length];
                for (uint p = 0; p < pattern.Length; p++)
                {
                    String tempId = SubProtocolIdGenerator.Follower(parentId, p);
                    XSubProtocol tempSubProt = new XSubProtocol(XReelNames.protSetElemNameValue,
                        XReelNames.protIdKey, tempId,
                        startPos, endPos, lanes[p], pattern[p],
                        posAccess, allCutPosList);
                    subProtLocs.Add(tempId, tempSubProt);
                    subProtSetElement.Add(tempSubProt.XSubProtElem());
                    ids[p] = tempId;
                }

            }


        }

        /// <summary>
        /// This constructor takes an XElement which should be
        /// a set of subprotocols, for conversion from XML to
        /// Reel Data.
        /// </summary>
        /// <param name="subProtSetElem"></param>
        internal XSubProtocolSet(XElement subProtSetElem) : base()
        {
            if (subProtSetElem != null)
            {
                IEnumerable<XElement> tempXSubProts
                    = subProtSetElem.Elements(XReelNames.protSetElemNameValue);
                // An element with no subprotocol children is rejected as not being a subprotocol
                // set; a null element leaves the object empty without error.
                if (tempXSubProts.Any())
                {
                    String protIdStr = "";
                    foreach (XElement tempSubProtElem in tempXSubProts)
                    {
                        // Every subprotocol element must carry an id attribute, because the id
                        // becomes the lookup key in subProtLocs.
                        if (tempSubProtElem.Attribute(XReelNames.protIdKey) != null)
                        {
                            protIdStr = tempSubProtElem.Attribute(XReelNames.protIdKey).Value;
                        }
                        else
                        {
                            throw new XReelProtocolException("Subprotocol set does not contain an id");
                        }
                        XSubProtocol tempSubProt;
                        try
                        {
                            tempSubProt = new XSubProtocol(tempSubProtElem);
                        }
                        catch (XReelProtocolException e)
                        {
                            IDictionary excDict = e.Data;
                            // The construction failure is annotated with the element name and id,
                            // then rethrown; throw e resets the stack trace to this point. Adding
                            // the same key twice to Data would throw an ArgumentException instead.
                            excDict.Add("Subprotocol construction: XML element as ID " + tempSubProtElem.Name.ToString() + "/ " + protIdStr + "/ ", "subprotocol element contains contains no protocol Begin/End subprotocol");
                            throw e;
                        }
                        // A duplicate id among sibling elements makes Add throw, so ids must be
                        // unique within one set.
                        subProtLocs.Add(protIdStr, tempSubProt);
                    }
                    // The element is kept only after every child parsed, and the method returns so
                    // a populated set never reaches the type error below.
                    subProtSetElement = subProtSetElem;
                    return;
                }
                else
                {
                    throw new XReelProtocolException("XML element, " + subProtSetElem.Name.ToString() + ", is not a subprotocol set type");
                }
            }
        }

        #endregion Constructors and Xml generators
        #region Extraction Functions
        public XElement XSubProtSetElement()
        {
            return subProtSetElement;
        }
        #endregion Extraction Functions
        #region Interface Functions
        #region Report Functions
        /// <summary>
        /// Returns a ReportElement, which can be part of a tree of elements
        /// to be dumped out to an XML Element. 
        /// </summary>
        /// <returns></returns>
        internal override ReportElement GetReportElem()
        {
            ReportElement reportElem = null;
            if (subProtLocs != null && subProtSetElement != null)
            {
                reportElem = new ReportElement(subProtSetElement.Name.ToString());
                foreach (var kvp in subProtLocs)
                {
                    ReportElement subElem = kvp.Value.GetReportElem();
                    // The id is written back from the dictionary key so each report child can be
                    // matched to its subprotocol.
                    subElem.SetAttributeValue(XReelNames.protIdKey, kvp.Key);
                    reportElem.Add(subElem);
                }
            }
            return reportElem;
        }


        #endregion Report Functions
        #region Other interactions
        /// <summary>
        /// This function takes a protocol id and divides the subprotocol found
        /// in this class along the pattern specified.
        /// </summary>
        /// <param name="protocolId">Protocol Id containing a subprot set to be divided</param>
        /// <param name="newRanges">ranges to add</param>
        /// <param name="posAccess">position access data</param>
        /// <returns></returns>
        internal string[] DivideSubProtocolSetAlongPattern(string protocolId,
            LaneAssignData[] lanes, FullXCoords[] newRanges,
            ReelProtocolPositionAccessData posAccess, CutPositions allCutPosList)
        {
            if (subProtLocs == null || subProtLocs.Count <= 0)
            {
                throw new ReelDataException("cannot divide an empty subprotocol set");
            }
            if (protocolId == null || protocolId == "")
            {
                throw new ReelDataException("cannot find a protocol with a null Id");
            }
            // The protocol is first sought among the direct children; if absent, the search
            // recurses into the first child whose nested set contains it.
            if (subProtLocs.ContainsKey(protocolId))
            {
                //need to get the correct element in the collection
                // for deposition
                IEnumerable<XElement> subProtSetEls = subProtSetElement.Elements(XReelNames.protSetElemNameValue);
                if (subProtSetEls != null)
                {
                    foreach (XElement subPel in subProtSetEls)
                    {
                        if (subPel.Attribute(XReelNames.protIdKey).Value
                            == protocolId)
                        {
                            XSubProtocol divSubProt = new XSubProtocol(subPel,
                                subProtLocs[protocolId]);
                            // A leaf is divided and its replacement stored; an already divided
                            // subprotocol is not divided again and its existing child ids are
                            // returned instead.
                            if (subProtLocs[protocolId].SubProts() == null)
                            {
                                string[] moreIds = divSubProt.DivideSubProtocolAlongPattern(protocolId, lanes,
                                     newRanges, posAccess, allCutPosList);
                                if (moreIds != null)
                                {
                                    //This statement updates the hash table.
                                    subProtLocs[protocolId] = divSubProt;
                                    return moreIds;

                                }
                                return null;
                            }
                            return subProtLocs[protocolId].SubProts().AllSubProtLocs().Keys.ToArray();
                        }
                    }
                }
                // Reaching here means the id is in the dictionary but no XML child carries it, so
                // the data and its element have drifted apart.
                return null;
            }
            else // go to sublevel
            {

                foreach (String curKey in subProtLocs.Keys)
                {
                    if (subProtLocs[curKey].SubProts() != null)
                    {
                        if (subProtLocs[curKey].SubProts().ContainsSubProt(protocolId))
                        {
                            // Unlike the direct case, all child elements are scanned here, not
                            // only subprotocol elements, so each must have an id attribute or the
                            // Value access fails.
                            List<XElement> subProtSetEls = subProtSetElement.Elements().ToList();
                            if (subProtSetEls != null)
                            {
                                foreach (XElement subElem in subProtSetEls)
                                {
                                    if (subElem.Attribute(XReelNames.protIdKey).Value
                                        == curKey)
                                    {
                                        XSubProtocol tempSubProt = new XSubProtocol(subElem, subProtLocs[curKey]);
                                        XSubProtocolSet xReelTempSetData = tempSubProt.GetXSubProtSet();
                                        string[] moreIds = xReelTempSetData.DivideSubProtocolSetAlongPattern(protocolId, lanes,
                                                newRanges, posAccess, allCutPosList);
                                        if (moreIds != null)
                                        {
                                            // The divided nested set is swapped into the parent
                                            // entry only when the division produced ids.
                                            subProtLocs[curKey].ExchangeSubProtSet(xReelTempSetData);
                                            return moreIds;
                                        }
                                        return null;

                                    }
                                }
                            }


                        }
                    }
                }
            }
            // Thrown only when no direct or nested subprotocol holds the id.
            throw new ReelDataException("cannot locate " + protocolId + " in this subprotocol " +
                "set containing the additional sub protocols");
        }

        /// <summary>
        /// This function takes a protocol id and divides the subprotocol found
        /// in this class at the cut positions specified.
        /// </summary>
        /// <param name="protocolId">Protocol Id containing a subprot set to be divided</param>
        /// <param name="cutPos">positions at which to divide</param>
        /// <param name="posAccess">position access data</param>
        /// <returns></returns>
        internal bool DivideSubProtocolSetAtPos(string protocolId,
            double[] cutPos,
            ReelProtocolPositionAccessData posAccess, CutPositions allCutPosList, out string[] protIds)
        {
            if (subProtLocs == null || subProtLocs.Count <= 0)
            {
                // cutPos.ToString() gives the array type name, not the positions; a null cutPos
                // would throw here before the message is built.
                throw new ReelDataException("cannot divide an empty subprotocol set at cut" +
                    cutPos.ToString() + " ");
            }
            if (protocolId == null || protocolId == "")
            {
                throw new ReelDataException("cannot find a protocol with a null Id");
            }
            // protIds is assigned only after the argument checks, because the earlier exits throw
            // and need no out value.
            protIds = null;
            if (subProtLocs.ContainsKey(protocolId))
            {
                //need to get the correct element in the collection
                // for deposition
                List<XElement> subProtSetEls = subProtSetElement.Elements(XReelNames.protSetElemNameValue).ToList();
                if (subProtSetEls != null)
                {
                    foreach (XElement subPel in subProtSetEls)
                    {
                        if (subPel.Attribute(XReelNames.protIdKey).Value
                            == protocolId)
                        {
                            XSubProtocol divSubProt = new XSubProtocol(subPel,
                                subProtLocs[protocolId]);
                            if (divSubProt.DivideSubProtocolAtPos(protocolId, cutPos,
                                    posAccess, allCutPosList, out protIds))
                            {
                                //This statement updates the hash table.
                                subProtLocs[protocolId] = divSubProt;
                                return true;

                            }
                            return false;
                        }
                    }
                }
                return false;
            }
            else // go to sublevel
            {

                foreach (String curKey in subProtLocs.Keys)
                {
                    if (subProtLocs[curKey].SubProts() != null)
                    {
                        if (subProtLocs[curKey].SubProts().ContainsSubProt(protocolId))
                        {
                            List<XElement> subProtSetEls = subProtSetElement.Elements().ToList();
                            if (subProtSetEls != null)
                            {
                                foreach (XElement subElem in subProtSetEls)
                                {
                                    // Only the child element whose id matches curKey is paired
                                    // with the entry for curKey.
                                    if (subElem.Attribute(XReelNames.protIdKey).Value != curKey)
                                    {
                                        continue;
                                    }
                                    XSubProtocol tempSubProt = new XSubProtocol(subElem, subProtLocs[curKey]);
                                    XSubProtocolSet xReelTempSetData = tempSubProt.GetXSubProtSet();
                                    if (xReelTempSetData.DivideSubProtocolSetAtPos(protocolId, cutPos,
                                            posAccess, allCutPosList, out protIds))
                                    {
                                        // The nested set that took the division is exchanged into
                                        // the parent entry so the change is visible from this
                                        // level.
                                        subProtLocs[curKey].ExchangeSubProtSet(xReelTempSetData);
                                        return true;
                                    }
                                    return false;
                                }
                            }


                        }
                    }
                }
            }
            throw new ReelDataException("cannot locate " + protocolId + " in this subprotocol " +
                "set at cut " + cutPos.ToString() + " ");
        }
        #endregion Other interactions
        #endregion Interface Functions
        #region Auxilliary support functions
        #endregion Auxilliary support functions

    }
    /// <summary>
    /// Exception thrown when converting new DefectInspection data to older DefectInspection protocol
    /// </summary>
    [Serializable]
    internal class XDataHandleException : Exception
    {
        public XDataHandleException() { }
        public XDataHandleException(string text) : base(text) { }
        public XDataHandleException(string text, Exception baseExcept) : base(text, baseExcept) { }
        protected XDataHandleException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
    }
    /// <summary>
    /// Exception thrown when converting new Reel data to older ReelProtocol data.
    /// </summary>
    [Serializable]
    internal class XReelProtocolException : Exception
    {
        public XReelProtocolException() { }
        public XReelProtocolException(string text) : base(text) { }
        public XReelProtocolException(string text, Exception baseExcept) : base(text, baseExcept) { }
        protected XReelProtocolException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
    }
    /// <summary>
    /// Holds the XElement constituting the root of the protocol
    /// data.  
    /// It is marked serializable to allow it to be sent to the client as 
    /// part of the protocol data, specifically for the Dynamic Protocol, which sends
    /// no file for the client to read.
    /// </summary>
    [DataContract]
    public class ProtocolDataElement
    {
        [DataMember]
        private XElement protElem;

        private ProtocolDataElement() { }

        /// <summary>
        /// Assumes that the XElement will contain information of the type
        /// PrototocolInfo
        /// </summary>
        /// <param name="baseElem"></param>
        public ProtocolDataElement(XElement baseElem)
        {
            // The element is copied, so later edits to baseElem do not reach the stored protocol.
            protElem = new XElement(baseElem);
        }

        public XElement ProtElem()
        {
            return protElem;
        }

        public void Save(System.IO.FileStream stream)
        {
            // Nothing is written when no element is held.
            if (protElem != null)
                protElem.Save(stream);

        }

    }
    /// <summary>
    /// Contains the Meta-data for the Xml protocol, unlike the ReelProtocolMetaData,
    /// Protocol and XMLParsing are encapsulated, and all that is extracted from this 
    /// class are trace records ready to be printed to Xml, or that are constructed from Xml.
    /// </summary>
    public class XReelProtocolMetaData : ReelProtocolMetaData
    {
        private XElement protocolRootElement;

        internal XReelProtocolMetaData() { ; }

        /// <summary>
        /// Sets up the defaults for the class to contain the xml data corresponding to
        /// a protocol.
        /// </summary>
        /// <param name="xmlRoot"></param>
        /// <param name="protPath"></param>
        internal XReelProtocolMetaData(ProtocolDataElement xmlRoot, String protPath)
        {
            if (xmlRoot != null)
            {
                // Fields are reset before parsing so a failed parse leaves id and the root element
                // null instead of stale values.
                protocolRootElement = null;
                id = null;
                try
                {
                    initMetaFromXmlElem(xmlRoot.ProtElem(), protPath);
                    CompleteProtocolEntries();
                }
                catch (Exception e)
                {
                    WriteProtocolLogs.WriteExceptionMessage("extracting metadata from xml", e.ToString());
                }
            }
        }
        /// <summary>
        /// Retrieves the Xml Protocol from the class
        /// </summary>
        /// <returns></returns>
        internal ProtocolDataElement Protocol()
        {
            // Each call wraps a fresh copy of the root element, so callers cannot alter the stored
            // XML through it.
            return new ProtocolDataElement(protocolRootElement);
        }
        #region Internal (file level functions) private
        /// <summary>
        /// This subroutine initializes the document level parameters of the protocol from
        /// the standard root element of the XML protocol
        /// </summary>
        /// <param name="xmlRootElement"></param>
        private void initMetaFromXmlElem(XElement xmlRootElement, string protPath)
        {
            if (xmlRootElement != null)
            {
                XAttribute xmlIdAttr = xmlRootElement.Attribute(XReelNames.protIdKey);
                if (xmlIdAttr != null)
                {
                    id = xmlIdAttr.Value;
                }
                else
                {
                    // A root without an id attribute aborts the whole metadata read; the caller
                    // logs it.
                    throw new XReelProtocolException("Empty Xml attribute from: " + XReelNames.protIdKey);
                }
                XElement orderDataElem = xmlRootElement.Element(XReelNames.orderInfoRootElemNameValue);
                XElement productionDataElem = xmlRootElement.Element(XReelNames.prodInfoRootElemNameValue);
                XElement inspectDataElem = xmlRootElement.Element(XReelNames.inspectAndDefectRootElemNameValue);
                XElement sporadicInspectionDataElem = xmlRootElement.Element(XReelNames.spradicInspectAndDefectRootElemNameValue);
                //handle the other format here

                if(sporadicInspectionDataElem == null)
                {
                    // Sporadic inspection data is accepted under either element name, the first
                    // taking precedence.
                    sporadicInspectionDataElem = xmlRootElement.Element(XReelNames.sporDefectRootElemNameValue);
                }
                XElement useDescripSetsElem = xmlRootElement.Element(XReelNames.orderUseDescriptionSetsElemNameValue);

                // Each section is read on its own and a failure is logged and skipped, so one bad
                // section does not stop the others.
                if (orderDataElem != null)
                {
                    try
                    {
                        XOrderData tempOrderData = new XOrderData(orderDataElem);
                        orderInfo = tempOrderData;

                    }
                    catch (Exception e)
                    {
                        WriteProtocolLogs.WriteExceptionMessage("orderInfo:  Error building order info from xml: ",
                            e.ToString());
                    }
                }
                else
                {
                    WriteProtocolLogs.WriteErrorMessage("orderInfo: Node does not exist in element " +
                        xmlRootElement.Name.ToString() + ".  Orderinfo skipped.");
                }
                if (productionDataElem != null)
                {
                    try
                    {
                        // Production data needs the order's original format length, so it must be
                        // read after order info; if order info is missing or failed, orderInfo is
                        // null or left at its prior value and the resulting exception is logged as
                        // a production error.
                        XProductionData tempDefInfo = new XProductionData(productionDataElem,
                            orderInfo.JobInfo.GetOrigFormatInfo().Length);
                        productionInfo = tempDefInfo;
                    }
                    catch (Exception e)
                    {
                        WriteProtocolLogs.WriteExceptionMessage("productionInfo: Error building production info from xml: ",
                            e.ToString());
                    }
                }
                else
                {
                    WriteProtocolLogs.WriteErrorMessage(
                        "productionInfo: Node does not exist in element "
                        + xmlRootElement.Name.ToString() + ". productionInfo skipped.");
                }
                // Missing inspection, sporadic and usage-description sections are skipped
                // silently, unlike order and production data, which log an error.
                if (inspectDataElem != null)
                {
                    try
                    {

                        XInspectionData tempIOInfo = new XInspectionData(inspectDataElem, protPath);
                        inspectionInfo = tempIOInfo;

                    }
                    catch (Exception e)
                    {
                        WriteProtocolLogs.WriteExceptionMessage("inspectionInfo: Error converting xml data for inspection and defect data",
                            e.ToString());
                    }

                }
                if (sporadicInspectionDataElem != null)
                {
                    try
                    {
                        XSporadicInspectionData tempPIInfo = new XSporadicInspectionData(sporadicInspectionDataElem, protPath);
                        sporadicInspectionInfo = tempPIInfo;
                    }
                    catch (Exception e)
                    {
                        WriteProtocolLogs.WriteExceptionMessage("sporadicInspectionInfo: Error building sporadic inspection info from xml: ",
                            e.ToString());
                    }
                }
                if (useDescripSetsElem != null)
                {
                    try
                    {
                        XUseDescriptionSets tempUDInfo = new XUseDescriptionSets(useDescripSetsElem);
                        orderUseDescriptionSets = tempUDInfo;
                    }
                    catch (Exception e)
                    {
                        WriteProtocolLogs.WriteExceptionMessage("orderUseDescriptionSets: Error building description sets from XML: ",
                            e.ToString());
                    }
                }
                // The root element is kept only when the id was present, since a missing id throws
                // before this point.
                protocolRootElement = xmlRootElement;
            }
        }
        #endregion Internal(file level functions) Scoped Helper functions
    }
}
