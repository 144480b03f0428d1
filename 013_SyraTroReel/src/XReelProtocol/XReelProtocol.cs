/*
 * Maps reel time protocols to and from XML. Each wrapper class pairs the data held by its base
 * class with the XElement that mirrors it, and keeps both in step on every change. Reading walks
 * down from a winder turn element through its Sessions element to each Session entry. It parses
 * StartTime, EndTime, Comment and the attributes, and throws XReelProtocolException on a bad
 * structure. Starting or ending a session rebuilds a transient XTimeProtocol from the current
 * element and data, changes its last entry, then copies the resulting list back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Linq;
using System.Xml.Schema;

using SyraTro.Logging;


namespace SyraTro.Reel.XReelProtocol
{
    /// <summary>
    /// Time protocol entry bound to its XML element; the element is a data member, so it is
    /// serialized together with the inherited entry data.
    /// </summary>
    [KnownType(typeof(XDateTimeData))]
    [DataContract]
    internal class XTimeProtocolEntry : TimeProtocolEntry
    {
        [DataMember]
        XElement timeElement;

        /// <summary>
        /// Rewraps existing entry data with an element already in the tree, so later changes made
        /// through EndUp are written into that element in place.
        /// </summary>
        internal XTimeProtocolEntry(XElement elem, TimeProtocolEntry data) : base(data)
        {
            timeElement = elem;
        }

        /// <summary>
        /// Parses one entry element. The expect flags make the name, status and subProtocolId
        /// attributes mandatory; otherwise an absent attribute is simply left unset. A null element
        /// yields an entry with no fields set here.
        /// </summary>
        public XTimeProtocolEntry(XElement timeProtElement, Boolean expectName, Boolean expectStatus, Boolean expectReelId) : base()
        {
            if (timeProtElement != null)
            {
                int qntElems = timeProtElement.Elements().Count();
                var startElem = timeProtElement.Element("StartTime");
                var endElem = timeProtElement.Element("EndTime");
                var commElem = timeProtElement.Element("Comment");
                // Two layouts are accepted: exactly three children including StartTime and
                // EndTime, or exactly four including StartTime, EndTime and Comment. With three
                // children the third may be any element. Four children without a Comment fail:
                // StartTime, EndTime, Note, Extra throws.
                if (qntElems == 3 && startElem != null && endElem != null || qntElems == 4 && startElem != null && endElem != null && commElem != null)
                {
                    // The comment is read before the times, so it can be attached to the exception
                    // context if a time fails to parse.
                    comment = commElem == null ? "" : commElem.Value;

                    // read date and time of start
                    try
                    {
                        XDateTimeData tmpStartStruct = new XDateTimeData(startElem, false, false);
                        start = tmpStartStruct;
                    }
                    catch (XReelProtocolException e)
                    {
                        // Context keys go into the exception's Data, so the caller can see which
                        // section of which element failed.
                        e.Data.Add("timeProtocolElement", "TimeProtocolEntry");
                        e.Data.Add("timeProtocolElementName", timeProtElement.Name.ToString());
                        e.Data.Add("sectionName", "StartTime");
                        e.Data.Add("comment", comment);
                        e.Data.Add("place", "ctor of XTimeProtocolEntry object");
                        throw e;
                    }

                    // read date and time of end
                    try
                    {
                        XDateTimeData tmpEndStruct = new XDateTimeData(endElem, false, false);
                        end = tmpEndStruct;
                    }
                    catch (XReelProtocolException e)
                    {
                        e.Data.Add("timeProtocolElement", "TimeProtocolEntry");
                        e.Data.Add("timeProtocolElementName", timeProtElement.Name.ToString());
                        e.Data.Add("sectionName", "EndTime");
                        e.Data.Add("comment", comment);
                        e.Data.Add("place", "ctor of XTimeProtocolEntry object");
                        throw e;
                    }


                    // done reading of start and end date and time of the time protocol entry
                    // read name of entry, status of entry, and the reel Id of substitute reel if any


                    XAttribute attrName = timeProtElement.Attribute("name");
                    XAttribute attrStat = timeProtElement.Attribute("status");
                    XAttribute attrReel = timeProtElement.Attribute("subProtocolId");

                    if (attrName != null)
                    {
                        name = attrName.Value;
                    }
                    else if (expectName)
                    {
                        throw new XReelProtocolException("No attribute name in element " + timeProtElement.Name.ToString());
                    }

                    if (attrStat != null)
                    {
                        status = attrStat.Value;
                    }
                    else if (expectStatus)
                    {
                        throw new XReelProtocolException("No attribute status in element " + timeProtElement.Name.ToString());
                    }
                    if (attrReel != null)
                    {
                        subProtId = attrReel.Value;
                    }
                    else if (expectReelId)
                    {
                        throw new XReelProtocolException("No attribute subProtocolId in element " + timeProtElement.Name.ToString());
                    }
                    // The parsed element is stored only on success, because every failure above
                    // throws before this point.
                    timeElement = timeProtElement;
                    return;
                }
                else
                {
                    throw new XReelProtocolException("wrong structure of " + timeProtElement.Name.ToString());
                }

            }
        }

        /// <summary>
        /// Builds a new entry element named elName for a session being started; start and end both
        /// come from freshly created XDateTimeData objects.
        /// </summary>
        public XTimeProtocolEntry(string elName, string attName, string attStatus, string attSubProtId, string commentStr) : base(attName, attStatus, attSubProtId, commentStr)
        {
            XDateTimeData startTimeStruct = new XDateTimeData();
            start = startTimeStruct;
            XDateTimeData endTimeStruct = new XDateTimeData();
            end = endTimeStruct;

            timeElement = new XElement(elName);
            // Null and empty values are both treated as absent, so no empty attribute is ever
            // written.
            if (name != null)
            {
                if (name != "")
                {
                    timeElement.SetAttributeValue("name", name);
                }
            }
            if (status != null)
            {
                if (status != "")
                {
                    timeElement.SetAttributeValue("status", status);
                }
            }
            if (subProtId != null)
            {
                if (subProtId != "")
                {
                    timeElement.SetAttributeValue("subProtocolId", subProtId);
                }
            }
            timeElement.SetElementValue("StartTime", "");
            // SetElementValue creates the child element first, and then the date object writes its
            // attributes onto it.
            startTimeStruct.SetAttributes(timeElement.Element("StartTime"));
            timeElement.SetElementValue("EndTime", "");
            endTimeStruct.SetAttributes(timeElement.Element("EndTime"));
            // Comment is always written, even when empty (a null value would remove it), so a new
            // element always has the StartTime, EndTime, Comment layout the reader accepts.
            timeElement.SetElementValue("Comment", comment ?? "");
        }

        internal XElement XTimeProtElement()
        {
            return timeElement;
        }

        /// <summary>
        /// Closes the session. It throws when the entry's session flag is already false, then
        /// clears the flag so a second call throws. It writes a new date object's attributes onto
        /// the existing EndTime element and replaces the comment. The status changes only when
        /// newStatus is non-empty.
        /// </summary>
        public void EndUp(string newStatus, string comment)
        {
            if (sessionOpenFlag == false)
            {
                throw new ReelDataException("The session related with this time protocol entry already has been ended");
            }
            sessionOpenFlag = false;
            if (newStatus != null)
            {
                if (newStatus != "")
                {
                    status = newStatus;
                    timeElement.SetAttributeValue("status", newStatus);
                }
            }
            XDateTimeData endTimeStruct = new XDateTimeData();
            endTimeStruct.SetAttributes(timeElement.Element("EndTime"));
            timeElement.SetElementValue("Comment", comment ?? "");
        }
    }
    /// <summary>
    /// Ordered list of time protocol entries kept next to the list of their XML elements; the last
    /// entry and the last element are treated as the same session.
    /// </summary>
    [KnownType(typeof(XTimeProtocolEntry))]
    [DataContract]
    internal class XTimeProtocol : TimeProtocol
    {
        /// <summary>
        /// Element of each entry, in the same order as the inherited protocol list; EndSession
        /// pairs the last item of each list.
        /// </summary>
        [DataMember]
        List<XElement> timeProtElems;

        /// <summary>
        /// Element name given to entries created by StartSession, also used to select children when
        /// rebuilding from a root element.
        /// </summary>
        [DataMember]
        string protocolEntry;

        /// <summary>
        /// Rebuilds the wrapper around existing data by collecting every child of rootElem named
        /// protocolEntryName; with a null root the element list stays empty.
        /// </summary>
        internal XTimeProtocol(string protocolEntryName, XElement rootElem, TimeProtocol data) : base(data)
        {
            timeProtElems = new List<XElement>();
            if (rootElem != null)
            {
                if (rootElem.Elements(protocolEntryName) != null)
                {
                    timeProtElems = rootElem.Elements(protocolEntryName).ToList();
                }
            }
            protocolEntry = protocolEntryName;
        }

        /// <summary>
        /// Reads every child named protocolEntryName. The name must be non-empty and at least one
        /// such child must exist, otherwise it throws. A null root leaves the protocol empty.
        /// </summary>
        public XTimeProtocol(XElement rootProtocolElem, string protocolEntryName, Boolean expectName, Boolean expectStatus, Boolean expectReelId) : base()
        {
            if (rootProtocolElem != null)
            {
                if (protocolEntryName != null && protocolEntryName != "")
                {
                    List<XElement> protElements = rootProtocolElem.Elements(protocolEntryName).ToList();
                    if (protElements.Any())
                    {
                        initFromList(protElements, expectName, expectStatus, expectReelId);
                    }
                    else
                    {
                        throw new XReelProtocolException("There are no required elements " + protocolEntryName + " in the root element " + rootProtocolElem.Name.ToString());
                    }
                    protocolEntry = protocolEntryName;
                    return;
                }
                else
                {
                    throw new XDataHandleException("In the element " + rootProtocolElem.Name.ToString() + " protocol entry name is absent");
                }
            }
        }

        /// <summary>
        /// Reads entries from a ready-made list; that same list is kept as the element list, so it
        /// is shared with the caller.
        /// </summary>
        public XTimeProtocol(List<XElement> protocolElems, Boolean expectName, Boolean expectStatus, Boolean expectReelId) : base()
        {
            initFromList(protocolElems, expectName, expectStatus, expectReelId);
        }


        /// <summary>
        /// Empty protocol, ready for StartSession.
        /// </summary>
        public XTimeProtocol(String protocolEntryName) : base()
        {
            timeProtElems = new List<XElement>();
            protocolEntry = protocolEntryName;
        }

        /// <summary>
        /// Produces one report element per stored XML element, and an empty list when there are
        /// none.
        /// </summary>
        internal override List<ReportElement> GetTimeProtReportElems()
        {
            List<ReportElement> repElems = new List<ReportElement>();
            if (timeProtElems != null)
            {
                foreach (XElement el in timeProtElems)
                {

                    repElems.Add(new ReportElement(el));
                }
            }
            return repElems;
        }

        /// <summary>
        /// Refuses to start while the last entry is still open. The new element is added to the
        /// element list but to no parent, so the caller must attach the returned element to the
        /// tree, as XWinderSessionsProtocol.StartSession does.
        /// </summary>
        public XElement StartSession(string name, string newStatus, string subProtId, string comment)
        {
            if (protocol.Count > 0)
            {
                if (protocol.Last() != null)
                {
                    if (protocol.Last().SessionOpenFlag == true)
                    {
                        throw new ReelDataException("Time protocol already has unclosed session. The last session must be closed via EndSession method call");
                    }
                }
            }
            XTimeProtocolEntry timeEntry = new XTimeProtocolEntry(protocolEntry, name, newStatus, subProtId, comment);
            protocol.Add(timeEntry);
            timeProtElems.Add(timeEntry.XTimeProtElement());
            return timeEntry.XTimeProtElement();
        }
        /// <summary>
        /// Ends the last session: it rewraps the last element with the last entry's data, closes it
        /// through EndUp and stores the closed entry back in the last slot. It throws if no session
        /// exists, and EndUp throws if the session is already closed.
        /// </summary>
        public void EndSession(string newStatus, string comment)
        {
            if (protocol == null || protocol.Count == 0 || protocol.Last() == null)
            {
                throw new XReelProtocolException("Time protocol XML object is absent or none of sessions has been started");
            }
            XTimeProtocolEntry timeEntry = new XTimeProtocolEntry(timeProtElems.Last(), protocol.Last());
            timeEntry.EndUp(newStatus, comment);
            protocol[protocol.Count - 1] = timeEntry;
        }

        /// <summary>
        /// Parses the elements in order. A failing element throws out of the loop, leaving the
        /// entries read so far in the protocol. A null or empty list yields no entries, and the
        /// element list becomes that same list.
        /// </summary>
        void initFromList(List<XElement> protocolElems, Boolean expectName, Boolean expectStatus, Boolean expectReelId)
        {
            if (protocolElems != null && protocolElems.Any())
            {
                foreach (XElement el in protocolElems)
                {
                    XTimeProtocolEntry timeEntry = new XTimeProtocolEntry(el, expectName, expectStatus, expectReelId);
                    protocol.Add(timeEntry);
                }
            }
            timeProtElems = protocolElems;
        }

    }

    /// <summary>
    /// Sessions of one winder turn, bound to the Sessions element, which holds one Session child
    /// per session.
    /// </summary>
    [DataContract]
    [KnownType(typeof(XTimeProtocol))]
    class XWinderSessionsProtocol : WinderSessionsProtocol
    {

        [DataMember]
        XElement sessionsElement;
        /// <summary>
        /// Rewraps existing session data with its element; the winder turn does this before each
        /// start or end.
        /// </summary>
        internal XWinderSessionsProtocol(XElement elem, WinderSessionsProtocol data) : base(data)
        {
            sessionsElement = elem;
        }

        public XWinderSessionsProtocol(XElement protocolElem) : base()
        {
            if (protocolElem != null)
            {
                // Sessions read from a log must carry name and status; a session missing either
                // fails the read. The sub-protocol id is the winder turn's, StartSession writes
                // none on the session.
                XTimeProtocol tmpProt = new XTimeProtocol(protocolElem, "Session", true, true, false);
                protocol = tmpProt.Protocol;
                sessionsElement = protocolElem;
            }

        }
        /// <summary>
        /// New empty sessions protocol with a fresh element named elName and no Session children
        /// yet.
        /// </summary>
        public XWinderSessionsProtocol(string elName) : base()
        {
            XTimeProtocol tmpProt = new XTimeProtocol("Session");
            protocol = tmpProt.Protocol;
            sessionsElement = new XElement(elName);
        }


        public XElement XWinderSessionsElement()
        {
            return sessionsElement;
        }

        /// <summary>
        /// A transient XTimeProtocol is rebuilt from the Session children and the current data,
        /// closes the last session, and its list is then copied back.
        /// </summary>
        public void EndSession(string reelStatus, string comment)
        {
            XTimeProtocol tmpProtocol = new XTimeProtocol("Session", sessionsElement, this);
            tmpProtocol.EndSession(reelStatus, comment);
            protocol = tmpProtocol.Protocol;
        }


        /// <summary>
        /// The session element returned by the transient protocol is added to sessionsElement here;
        /// without this step it would never reach the XML tree.
        /// </summary>
        public void StartSession(string operatorName, string newStatus, string comment)
        {
            XTimeProtocol tmpProtocol = new XTimeProtocol("Session", sessionsElement, this);
            XElement addSession = tmpProtocol.StartSession(operatorName, newStatus, null, comment);
            sessionsElement.Add(addSession);
            protocol = tmpProtocol.Protocol;
        }
    }

    /// <summary>
    /// One winder turn: a subProtocolId attribute, a required Sessions element, and optional
    /// UseAreas and ReelLength elements.
    /// </summary>
    [DataContract]
    [KnownType(typeof(XUseAreasDescData))]
    [KnownType(typeof(XWinderSessionsProtocol))]
    class XWinderTurnProtocol : WinderTurnProtocol
    {
        [DataMember]
        XElement winderTurnElem;

        internal XWinderTurnProtocol(XElement elem, WinderTurnProtocol data) : base(data)
        {
            winderTurnElem = elem;
        }

        // winding
        public XWinderTurnProtocol(string elName, string operatorName, string newSubProtId, string comment)
        {
            // Creates the turn element with its id and an empty Sessions child, then opens the
            // first session with status wound, so a new turn always starts with one open session.
            subProtId = newSubProtId;
            winderTurnElem = new XElement(elName);
            winderTurnElem.SetAttributeValue("subProtocolId", subProtId);
            XWinderSessionsProtocol protocolElem = new XWinderSessionsProtocol("Sessions");
            sessions = protocolElem;
            winderTurnElem.Add(protocolElem.XWinderSessionsElement());
            StartSession(operatorName, comment);
        }

        // reading
        public XWinderTurnProtocol(XElement winderElement) : base()
        {
            // Reading requires the subProtocolId attribute and a Sessions child; UseAreas and
            // ReelLength are read only when present. A null element leaves every field unset.
            if (winderElement != null)
            {
                XAttribute attrTurnId = winderElement.Attribute("subProtocolId");
                if (attrTurnId != null)
                {
                    subProtId = attrTurnId.Value;
                }
                else
                {
                    throw new XReelProtocolException("In protocol element " + winderElement.Name.ToString() + " there is no turn identificator");
                }

                XElement refSessions = winderElement.Element("Sessions");
                XElement refReelLength = winderElement.Element("ReelLength");
                XElement refUseAreas = winderElement.Element("UseAreas");
                try
                {
                    // Sessions element is required, other are optional
                    if (refSessions != null)
                    {
                        XWinderSessionsProtocol tmpSessions = new XWinderSessionsProtocol(refSessions);
                        sessions = tmpSessions;
                    }
                    else
                    {
                        throw new XReelProtocolException("In protocol element " + winderElement.Name.ToString() + " there is no Sessions element");
                    }
                    if (refUseAreas != null)
                    {

                        XUseAreasDescData tmpUse = new XUseAreasDescData(refUseAreas);
                        useAreas = tmpUse;
                    }
                }
                catch (XReelProtocolException e)
                {
                    // Adds the turn element's name as context before rethrowing errors from the
                    // Sessions or UseAreas readers.
                    e.Data.Add("protocolElement " + winderElement.Name.ToString(), "reading of protocol element failed");
                    throw e;
                }

                if (refReelLength != null)
                {
                    try
                    {
                        Boolean convResult;
                        // The infinity flag is not checked here; only a FormatException turns
                        // into an XReelProtocolException.
                        reelLength = ReadWriteVals.readDoubleValue(refReelLength.Value, out convResult);
                    }
                    catch (FormatException e)
                    {
                        throw new XReelProtocolException("Error occured while reading conversion param of " + winderElement.Name.ToString() + " element", e);
                    }
                }
                winderTurnElem = winderElement;
            }

        }

        public XElement XWinderTurnElem()
        {
            return winderTurnElem;
        }


        /// <summary>
        /// Closes the current session, using the status enum's name as the status text. The
        /// sessions are rewrapped with the live Sessions child so the change lands in the element
        /// tree.
        /// </summary>
        public void EndSession(XReelProtocolData.ReelStatusInProtocol status, string comment)
        {
            if (sessions != null)
            {
                XWinderSessionsProtocol tmpSessions = new XWinderSessionsProtocol(winderTurnElem.Element("Sessions"), sessions);
                tmpSessions.EndSession(status.ToString(), comment);
                sessions = tmpSessions;
            }
            else
            {
                throw new XReelProtocolException("Winder Sessions protocol element does not exist");
            }
        }


        /// <summary>
        /// Opens a new session with status wound. It throws through XTimeProtocol.StartSession
        /// while the previous session is still open.
        /// </summary>
        public void StartSession(string operatorName, string comment)
        {
            if (sessions != null && winderTurnElem != null)
            {
                XWinderSessionsProtocol tmpSessions = new XWinderSessionsProtocol(winderTurnElem.Element("Sessions"), sessions);
                tmpSessions.StartSession(operatorName, XReelProtocolData.ReelStatusInProtocol.wound.ToString(), comment);
                sessions = tmpSessions;
            }
            else
            {
                throw new XReelProtocolException("Winder Sessions protocol element does not exist");
            }
        }

        /// <summary>
        /// Keeps the field and the attribute in step.
        /// </summary>
        public void ExchangeCurrentTurnId(string turnId)
        {
            subProtId = turnId;
            winderTurnElem.SetAttributeValue("subProtocolId", subProtId);
        }

        /// <summary>
        /// Replaces the use area definition. An existing UseAreas child is removed only if useAreas
        /// was already set, and the new element is placed first among the turn's children. Always
        /// returns true.
        /// </summary>
        public Boolean AddUseAreaDef(UseAreasDescData newUseAreas)
        {
            if (useAreas != null)
            {
                if (winderTurnElem.Element("UseAreas") != null)
                {
                    winderTurnElem.Element("UseAreas").Remove();
                }
            }
            XUseAreasDescData tmpUseAreas = new XUseAreasDescData("UseAreas", newUseAreas);
            useAreas = tmpUseAreas;
            winderTurnElem.AddFirst(tmpUseAreas.XUseAreasElement());
            return true;
        }
    }



}
