/*
 * Converts reel-protocol defect records between XML elements and the base defect data types, and
 * back into ReportElement trees for output. XDefectData parses one defect element by handing each
 * child group (section time, required class info, optional image, absolute location, edit entries,
 * winder entries, polygon details) to its matching X-type, and keeps the source element for later
 * edits. XDefectWinderData turns every winder element into an XDefectWinderEntry, which either
 * keeps the parsed element or builds a new one from data. SetStatus and SetWinderStatus add new
 * entries to the in-memory data and to the kept defect element, so both stay in step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

using System.Xml.Linq;

namespace SyraTro.Reel.XReelProtocol
{
    // Zusatzknoten zum Winder-Node (Enumerations-/String-Werte wurden auch übernommen
    [DataContract]
    internal class XDefectWinderEntry : DefectWinderEntry
    {
        /// <summary>
        /// XML node for this entry; GetReportElem wraps it directly, so whatever it holds is what
        /// is reported.
        /// </summary>
        [DataMember]
        private System.Xml.Linq.XElement winderElement;

        // interne Generierung/Erzeugung von winderElement im Protokoll-Format
        // interne/lokale Erzeugung eines Elementes aus einem String
        internal XDefectWinderEntry(string xElName, DefectWinderEntry data) : base(data)
        {
            // Base data is copied first; the element then gets, in this order, the time
            // attributes, AbsPos only when a final position exists, the status, and the joined
            // IDs.
            winderElement = new System.Xml.Linq.XElement(xElName);

            // The time object is linked to this entry before it writes its attributes onto the new
            // element.
            XDateTimeData xTime = new XDateTimeData();
            link(xTime);

            xTime.SetAttributes(winderElement);

            if (finalPos != null)
            {
                winderElement.SetAttributeValue(RPCons.AbsPos, finalPos.AbsPos);
            }

            winderElement.SetAttributeValue(RPCons.WinderStatus, defectWinderStatus);


            // optional, nur falls ungleich NULL denn ID(s) necessary
            if (useIds != null)
            {
                // Joins the IDs with RPCons.sep_Id between them; e.g. ["A","B","C"] gives "A",
                // sep, "B", sep, "C" with no trailing separator, because only indices below
                // Count-1 append one.
                string idStr = "";

                for (int i = 0; i < useIds.Count; i++)
                {
                    idStr += useIds.ElementAt<string>(i);

                    if (i < (useIds.Count - 1))
                    {
                        idStr += RPCons.sep_Id;
                    }
                }

                // falls String leer, nicht einfügen
                if (idStr != "")
                {
                    // An empty ID list yields "" and so no UId attribute; a null list is skipped
                    // before the loop.
                    winderElement.SetAttributeValue(RPCons.UId, idStr);
                }
            }
        }

        // Konstruktor für eine Winder-Infomation ohne Zuordnung
        // diese Infomation wird z.B. zum Entfernen vom gelagerten Winder-Knoten verwendet
        public XDefectWinderEntry(string xElName, List<string> idToSet, DefectData.DefectWinderStatusType status)
        {
            // This constructor does not copy base data; it takes the ID list and status as given
            // and builds the element from them.
            useIds = idToSet;
            defectWinderStatus = status;

            XDateTimeData xTime = new XDateTimeData();
            link(xTime);

            winderElement = new System.Xml.Linq.XElement(xElName);

            xTime.SetAttributes(winderElement);

            if (finalPos != null)
            {
                winderElement.SetAttributeValue(RPCons.AbsPos, finalPos.AbsPos);
            }

            // Unlike the data-copy constructor, the status is written explicitly as its enum name.
            winderElement.SetAttributeValue(RPCons.WinderStatus, defectWinderStatus.ToString());

            // optional, nur falls ungleich NULL denn ID(s) necessary
            if (useIds != null)
            {
                string idStr = "";

                for (int i = 0; i < useIds.Count; i++)
                {
                    idStr += useIds.ElementAt<string>(i);

                    if (i < (useIds.Count - 1))
                    {
                        idStr += RPCons.sep_Id;
                    }
                }

                if (idStr != "")
                {
                    winderElement.SetAttributeValue(RPCons.UId, idStr);
                }
            }
        }

        // Konstruktor aus XElement
        // erszeugt aus einem XElement die XWinder-Datenstruktur ab dem XElement-Knoten "Winder"
        public XDefectWinderEntry(System.Xml.Linq.XElement defWElem)
        {
            // A null element leaves the entry without an element, status or time.
            if (defWElem != null)
            {
                // AbsPos/ AbsPosMeter hier freilassen
                try
                {
                    // Time attributes are read from the element itself; on a protocol error,
                    // context naming the element is added to the exception's Data before it is
                    // rethrown.
                    XDateTimeData xTime = new XDateTimeData(defWElem, false, true);
                    link(xTime);
                }
                catch (XReelProtocolException rex)
                {
                    rex.Data.Add("Exception when create XDefectData from Element" + defWElem.Name.ToString() + ": ", "Adding wrong Element-Name");
                    throw rex;
                }

                // ggf. DefectId-Info auslesen und abspeichern; die Reihenfolge der Ids ist die zuerst ausgelesene Reihenfolge!
                var mySta = defWElem.Attribute(RPCons.WinderStatus);
                var myDefEntry = defWElem.Attribute(RPCons.RefIdDLOAbsPos);
                var myUsed = defWElem.Attribute(RPCons.UId);
                
                // Winder-Element mit Attribut
                if (mySta != null)
                {
                    // The attribute text must exactly match one enum name (case-sensitive); e.g.
                    // "WA" maps to WA, while "wa" falls through to the exception listing all six
                    // accepted names.
                    if (mySta.Value == DefectData.DefectWinderStatusType.DLFE.ToString())
                    {
                        defectWinderStatus = DefectData.DefectWinderStatusType.DLFE;
                    }
                    else if (mySta.Value == DefectData.DefectWinderStatusType.DLSK.ToString())
                    {
                        defectWinderStatus = DefectData.DefectWinderStatusType.DLSK;
                    }
                    else if (mySta.Value == DefectData.DefectWinderStatusType.EL.ToString())
                    {
                        defectWinderStatus = DefectData.DefectWinderStatusType.EL;
                    }
                    else if (mySta.Value == DefectData.DefectWinderStatusType.LE.ToString())
                    {
                        defectWinderStatus = DefectData.DefectWinderStatusType.LE;
                    }
                    else if (mySta.Value == DefectData.DefectWinderStatusType.PBR.ToString())
                    {
                        defectWinderStatus = DefectData.DefectWinderStatusType.PBR;
                    }
                    else if (mySta.Value == DefectData.DefectWinderStatusType.WA.ToString())
                    {
                        defectWinderStatus = DefectData.DefectWinderStatusType.WA;
                    }
                    else
                    {
                        throw new XReelProtocolException("Winder with unknown XML-value '" + RPCons.WinderStatus + "'= '" +
                            DefectData.DefectWinderStatusType.DLFE.ToString()
                            + "'/ '"
                            + DefectData.DefectWinderStatusType.DLSK.ToString()
                             + "'/ '"
                            + DefectData.DefectWinderStatusType.EL.ToString()
                            + "'/ '"
                            + DefectData.DefectWinderStatusType.LE.ToString()
                            + "'/ '"
                            + DefectData.DefectWinderStatusType.PBR.ToString()
                            + "'/ '"
                            + DefectData.DefectWinderStatusType.WA.ToString()
                            + "' in XML-element " + defWElem.Name.ToString());
                    }
                }
                else
                {
                    // A winder element without the status attribute is rejected outright rather
                    // than given a default status.
                    throw new XReelProtocolException("Won't create XDefectWinderEntry because of missing required XML-attribute '" + RPCons.WinderStatus + "' in XML-element " + defWElem.Name.ToString());
                }

                if (myDefEntry != null)
                {
                    // The position is read from the RefIdDLOAbsPos attribute of this same element,
                    // not from a child element.
                    XAbsLocation tempAbsPos = new XAbsLocation(defWElem, RPCons.RefIdDLOAbsPos);
                    finalPos = tempAbsPos;
                }
                
                // am Ende die IDs ggf. verwenden, ist optional
                if (myUsed != null)
                {
                    string tempUsed = myUsed.Value;
                    char[] sepChar = { Convert.ToChar(RPCons.sep_Id) };
                    // Split keeps the order found in the attribute; e.g. "A", sep, "B" yields the
                    // IDs A then B, and an empty attribute value yields one empty ID.
                    string[] arrIds = tempUsed.Split(sepChar);
          
                    if (arrIds != null && arrIds.Length > 0)
                    {
                        foreach (var item in arrIds)
                        {
                            useIds.Add(item);
                        }
                    }
                    else
                    {
                        throw new XReelProtocolException("Error parsing IDs out of 'UIds'-attribute!");
                    }
                }

                // The source element is kept as-is only after parsing succeeds, so reporting a
                // parsed entry re-emits its original XML, including attributes not interpreted
                // here.
                winderElement = defWElem;
            }
        }

        // hole den XML-Element-Knoten für den Winder
        internal System.Xml.Linq.XElement WinderElement()
        {
            return winderElement;
        }

        // erstelle ein ReportElement aus vorhandenen Data und liefere dieses zurück zur Ausgabe für ein Protokoll
        internal override ReportElement GetReportElem()
        {
            // No new element is built; the report wraps the stored winderElement, whether parsed
            // or generated.
            var retRepEnt = new ReportElement(winderElement);

            return retRepEnt;
        }
    } // XDefectWinderEntry

    // Winder-Knoten, enthält mind. 1 aber i.d.R. bis zu max. mehrere
    [DataContract]
    // Zusatzknoten zum Winder-Node (Enumerations-/String-Werte wurden auch übernommen
    [KnownType(typeof(XDefectWinderEntry))]
    internal class XDefectWinderData : DefectWinderData
    {
        /// <summary>
        /// Element name that GetXWinderEntries gives to rebuilt entries.
        /// </summary>
        [DataMember]
        private string elsName;

        public XDefectWinderData() : base()
        {
            // Default name used when winder data is created empty, e.g. by SetWinderStatus.
            elsName = RPCons.graDefWinderInfo;
        }

        internal XDefectWinderData(string name, DefectWinderData data) : base(data)
        {
            elsName = name;
        }

        // Konstruktor aus XElement
        // erzeugt aus einer Liste von XElementen die Winder-Datenstruktur
        public XDefectWinderData(List<System.Xml.Linq.XElement> winderElems)
        {
            // A null or empty list leaves elsName unset and adds no entries.
            if (winderElems != null)
            {
                if (winderElems.Any())        // immerhin gibt es mind. 1 Winder im Defekt
                {
                    foreach (var item in winderElems)
                    {
                        try
                        {
                            // Each element is parsed on its own; the first failure stops the loop
                            // and is rethrown with the failing element's name.
                            var winderInf = new XDefectWinderEntry(item);
                            winderInfo.Add(winderInf);
                        }
                        catch (XReelProtocolException rex)
                        {
                            rex.Data.Add("Exception when create XDefectWinderData from Element" + item.Name.ToString() + ": ", "Adding wrong Element-Name");
                            throw rex;
                        }
                    }

                    // The name is taken from the first element only, so later elements are assumed
                    // to share it.
                    elsName = winderElems[0].Name.ToString();
                }
            }
        }

        /// <summary>
        /// Returns newly built entries from the stored data under elsName instead of the parsed
        /// elements; returns null when there is no winder list.
        /// </summary>
        public List<XDefectWinderEntry> GetXWinderEntries()
        {
            List<XDefectWinderEntry> retXWinderEnt = null;

            if (winderInfo != null)
            {
                retXWinderEnt = new List<XDefectWinderEntry>(); 

                foreach (var item in winderInfo)
                {
                    retXWinderEnt.Add(new XDefectWinderEntry(elsName, item));
                }
            }

            return retXWinderEnt;
        }

        // abstrakter Anteil
        internal override List<ReportElement> GetReportElems()
        {
            // Keeps the order of winderInfo; yields an empty list, not null, when there is none.
            var retEleData = new List<ReportElement>();

            if (winderInfo != null)
            {
                foreach (var item in winderInfo)
                {
                    retEleData.Add(item.GetReportElem());
                }
            }

            return retEleData;
        }
    } // XDefectWinderData

    // Datenstruktur fürs XML-Protokoll
    [DataContract]
    [KnownType(typeof(XDefectWinderData))]
    [KnownType(typeof(XDefectEditData))]
    [KnownType(typeof(XSectionFormatDateTime))]
    [KnownType(typeof(XAbsLocation))]
    [KnownType(typeof(XDefectClassData))]
    [KnownType(typeof(XClipImageData))]
    [KnownType(typeof(XPolygonInFormatAllData))]
    internal class XDefectData : DefectData
    {
        /// <summary>
        /// Source or working XML for the defect; SetStatus and SetWinderStatus insert new child
        /// elements into it, and GetReportElem reuses its name.
        /// </summary>
        [DataMember]
        private System.Xml.Linq.XElement defectElement;

        internal XDefectData(System.Xml.Linq.XElement defectElem, DefectData defData) : base(defData)
        {
            // Wraps already existing data with an element without parsing or checking it against
            // the data.
            defectElement = defectElem;
        }

        // Konstruktor aus XElement
        // erzeugt aus einem XElement die XData-Datenstruktur bis hinab auf die Ebene Defekt/Defect, egal wie die Informationen verteilt sind
        internal XDefectData(System.Xml.Linq.XElement defectElem, string protPath)
        {
            // A null element produces an object with no parsed parts and no stored element.
            if (defectElem != null)
            {
                try
                {
                    // Section time is parsed first, so a defect with bad time data fails before
                    // any child element is inspected.
                    XSectionFormatDateTime xTime = new XSectionFormatDateTime(defectElem);
                    link(xTime);
                }
                catch (XReelProtocolException rex)
                {
                    rex.Data.Add("Exception when create XDefectData from Element" + defectElem.Name.ToString() + ": ", "Adding wrong Element-Name");
                    throw rex;
                }

                // Element returns only the first match for class, image and location; edit and
                // winder entries are collected in full.
                var evClassInfo = defectElem.Element(RPCons.myDefectClassInfo);
                var evImageInfo = defectElem.Element(RPCons.myDefectImageInfo);
                var evEmptyAbsLoc = defectElem.Element(RPCons.myDefectAbsLocInfo);
                var edInfo = defectElem.Elements(RPCons.DefEditInfo).ToList();
                var defWinderInfo = defectElem.Elements(RPCons.graDefWinderInfo).ToList();
                var myDefDetails = defectElem.Element(RPCons.graDefLocDetails);

                List<XElement> myDetailInfos = null;

                if (myDefDetails != null)
                {
                    // Polygon locations are only looked up inside the details container, never
                    // directly under the defect.
                    myDetailInfos = myDefDetails.Elements(RPCons.graPolygonLocation).ToList();
                }

                // ein Defekt ohne Defektklasse wird nicht erzeugt
                if (evClassInfo != null)
                {
                    try
                    {
                        var xClassInfo = new XDefectClassData(evClassInfo);
                        classInfo = xClassInfo;
                        
                        // Defekt ohne Bildinformation wird NICHT ignoriert!
                        if (evImageInfo != null)
                        {
                            // The protocol path is passed on so the image data can resolve its
                            // references relative to it.
                            var xImageInfo = new XClipImageData(evImageInfo, protPath);
                            imageInfo = xImageInfo;
                        }

                        // wenn ein leerer Defekt übermittelt wird, kommt nur diese XML-Anteil, wohingegen die Bildinformationen nicht mitkommen
                        if (evEmptyAbsLoc != null)
                        {
                            // Per the protocol, an empty defect carries only this location part
                            // and no image, so both are independently optional.
                            XAbsLocation xAbsLoc = new XAbsLocation(evEmptyAbsLoc, RPCons.absOfMyDefectAbsLocInfo);
                            absPosInfoFromExtern = xAbsLoc;
                        }

                        if (edInfo.Any())
                        {
                            var xEditInfo = new XDefectEditData(edInfo);
                            editInfo = xEditInfo;
                        }

                        if (defWinderInfo.Any())
                        {
                            var xWinderInfo = new XDefectWinderData(defWinderInfo);
                            winderInfo = xWinderInfo;
                        }

                        // Details are set only when the container exists and holds at least one
                        // polygon location.
                        if (myDetailInfos != null)
                        {
                            if (myDetailInfos.Any())
                            {
                                var xDetailInfo = new XPolygonInFormatAllData(myDetailInfos);
                                locDetails = xDetailInfo;
                            }
                        }
                    }
                    catch (XReelProtocolException rex)
                    {
                        // Any protocol error from a child part gets this defect's element name
                        // added before being rethrown.
                        rex.Data.Add("Exception when create XDefectWinderData from Element" + defectElem.Name.ToString() + ": ", "Adding wrong Element-Name");
                        throw rex;
                    }
                }
                else
                {
                    throw new XReelProtocolException("Won't create XDefectData because of missing REONLY - needed - XML-Element '" + RPCons.myDefectClassInfo + "'");
                }

                // Stored only after every part parsed, so a failed parse never leaves a half-built
                // object holding the element.
                defectElement = defectElem;
            }
        }

        // erstelle ein ReportElement aus vorhandenen Data und liefere dieses zurück zur Ausgabe für ein Protokoll
        // erstellt ein ReportElement in der vorhandenen DatenStruktur für einen beliebigen Defekt.
        // Diese kann je nach der Umgebung wieder in XML dargestellt und somit weiterverarbeitet werden
        internal override ReportElement GetReportElem()
        {
            // Stays null when IsValid fails, so callers get null instead of a partial element.
            ReportElement retRepEnt = null;     // Rückgabe-Element

            if (IsValid())
            {
                // Aufbau dieser DefektMeldung im XReel-Protokoll
                retRepEnt = new ReportElement(defectElement.Name.ToString());


                // Time is written first, followed by edit entries, winder entries, class, image,
                // and finally location details.
                XSectionFormatDateTime myTime = new XSectionFormatDateTime(retRepEnt, this);
                myTime.AddToReportElem(retRepEnt);

                if (editInfo != null)
                {
                    List<ReportElement> lstOfEditInfo = editInfo.GetReportElems();

                    foreach (var item in lstOfEditInfo)
                    {
                        retRepEnt.Add(item);
                    }
                }

                if (winderInfo != null)
                {
                    List<ReportElement> lstOfWinderInfo = winderInfo.GetReportElems();

                    foreach (var item in lstOfWinderInfo)
                    {
                        retRepEnt.Add(item);
                    }
                }

                if (classInfo != null)
                {
                    retRepEnt.Add(classInfo.GetReportElem());
                }

                if (imageInfo != null)
                {
                    retRepEnt.Add(imageInfo.GetReportElem());
                }

                if (locDetails != null)
                {
                    // The polygon elements are regrouped under one new details container, which is
                    // left out entirely when the list is null or empty.
                    List<ReportElement> lstPolyInfos = locDetails.GetReportElem(RPCons.graPolygonLocation);

                    if (lstPolyInfos != null)
                    {
                        if (lstPolyInfos.Any())
                        {

                            ReportElement DefLocDetEnt = new ReportElement(RPCons.graDefLocDetails);
                            foreach (var item in lstPolyInfos)
                            {
                                DefLocDetEnt.Add(item);
                            }

                            retRepEnt.Add(DefLocDetEnt);
                        }
                    }
                }
            }

            return retRepEnt;
        }

        public bool SetStatus(DefectData.DefectStatusType newStatus, string useAreaId)
        {
            // The edit data is created lazily, so the first status change on a defect without
            // edits still succeeds.
            var newEle = new XDefectEditEntry(RPCons.DefEditInfo, useAreaId, newStatus);

            if (editInfo == null)
            {
                var newInit = new XDefectEditData();
                editInfo = newInit;
            }

            // The value returned to the caller is the result of adding to the in-memory edit data,
            // regardless of the XML update below.
            var retInEdit = editInfo.Add(newEle);

            if (defectElement != null)
            {
                // Keeps edit elements together: a new one goes after the last existing edit
                // element, or becomes the first child when there is none.
                if (defectElement.Element(RPCons.DefEditInfo) != null)
                {
                    defectElement.Elements(RPCons.DefEditInfo).ToList().Last().AddAfterSelf(newEle.EditElement());
                }
                else
                {
                    defectElement.AddFirst(newEle.EditElement());
                }
            }

            return retInEdit;
        }

        public bool SetWinderStatus(DefectData.DefectWinderStatusType newStatus, List<string> useIds)
        {
            // newEle is only built once the early-exit checks below have passed.
            XDefectWinderEntry newEle;
            
            // wenn es Winder-Information gab, wird nachgeschaut, ob DLFE oder DLSK als Status angefordert wurde, indem ich dann checke,
            // a) bei vorhandenem Id-Feld aus der Liste ist z.B. der DLFE-Status vorhanden -> raus ohne weiteren Winder-Entry hinzufügen,
            // b) wird kein Detail übergeben, dann schaue ich, ob bei irgend einer UsedArea der DLFE-Status gesetzt ist,
            //    wenn es einen DLFE gab, Ende
            if (winderInfo != null)
            {
                // Only DLFE and DLSK requests are checked; any other status is always appended.
                if (newStatus == DefectWinderStatusType.DLFE || newStatus == DefectWinderStatusType.DLSK)
                {
                    if (useIds != null)
                    {
                        // With IDs given, each ID's current status is checked; e.g. requesting
                        // DLSK for ["A","B"] while B is already LE returns true and adds nothing.
                        foreach (var item in useIds)
                        {
                            if (winderInfo.GetStatus(item)== DefectWinderStatusType.DLFE || winderInfo.GetStatus(item) == DefectWinderStatusType.DLSK || winderInfo.GetStatus(item) == DefectWinderStatusType.LE)
                            {
                                return true;
                            }
                        }
                    }
                    else
                    {
                        // Without IDs, the status looked up with a null ID decides in the same way
                        // whether the request is skipped.
                        if (winderInfo.GetStatus(null)== DefectWinderStatusType.DLFE || winderInfo.GetStatus(null) == DefectWinderStatusType.DLSK || winderInfo.GetStatus(null) == DefectWinderStatusType.LE)
                        {
                            return true;
                        }
                    }
                }
            }

            // keinen alten Status gefunden, dann mach das mal
            newEle = new XDefectWinderEntry(RPCons.graDefWinderInfo, useIds, newStatus);

            if (winderInfo == null)
            {
                // Winder data is created lazily with the default element name.
                var newInit = new XDefectWinderData();
                winderInfo = newInit;
            }

            // The caller gets the result of adding to the in-memory winder data; the XML insertion
            // below does not affect it.
            bool retInWinder = winderInfo.Add(newEle);

            if (defectElement != null)
            {
                // Same grouping rule as for edits; when no winder element exists yet, the new one
                // is placed as first child, ahead of any existing edit elements.
                if (defectElement.Element(RPCons.graDefWinderInfo) != null)
                {
                    defectElement.Elements(RPCons.graDefWinderInfo).ToList().Last().AddAfterSelf(newEle.WinderElement());
                }
                else
                {
                    defectElement.AddFirst(newEle.WinderElement());
                }
            }

            return retInWinder;
        }
    } // XDefectData
} //SyraTro.Reel.XReelProtocol
