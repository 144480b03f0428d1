/*
 * Maps lane definitions to and from XML and report elements. XIndividualLaneDescData describes one
 * lane by either a start/end bound pair or a space-separated list of member lane ids, never both.
 * XLanesDescData groups those lanes by id under one root: it writes one child per lane, or parses
 * each child through the single-lane constructor and adds context to protocol errors. Each object
 * keeps its XElement, built or parsed, next to the base data, and the static GetReportElem helpers
 * return null when no valid lane remains.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using SyraTro.Logging;
using System.Runtime.Serialization;

namespace SyraTro.Reel.XReelProtocol
{
    #region INDIV_LANES

    [DataContract]
    class XIndividualLaneDescData : IndividualLaneDescData
    {
        [DataMember]
        private XElement laneDescElement;
        /// <summary>
        /// The base constructor runs first with newLaneDef. useIds, Start and End are then read to
        /// decide what the new element, tagged with the id, carries.
        /// </summary>
        public XIndividualLaneDescData(string laneDefElemName, string idElName, string id,
            IndividualLaneDescData newLaneDef) : base(newLaneDef)
        {
            laneDescElement = new XElement(laneDefElemName);
            laneDescElement.SetAttributeValue(idElName, id);

            // A non-empty member list wins: ids are joined with single spaces, e.g. ["L1", "L2"]
            // gives "L1 L2", and the early return keeps bounds out, matching the reader that
            // rejects both together. A null or empty list falls through to the bounds.
            if (useIds!=null)
            {
                if (useIds.Count > 0)
                {
                    string stringMemberList = useIds[0];
                    for (int i = 1; i < useIds.Count; ++i)
                    {
                        stringMemberList += " " + useIds[i];
                    }
                    laneDescElement.SetAttributeValue(CommonXReelStructure.laneMemberList, stringMemberList);
                    return;
                }
            }
            
            //Utilisation de Math.floor pour l'arrondi dans le xml
            if (IsStartAndEndValid)
            {
                // Truncates toward zero to one decimal and keeps the sign. -3.47 gives Floor(34.7)
                // / 10 = 3.4, times -1 = -3.4, where plain Math.Floor would give -3.5; 2.99 gives
                // 2.9. Invalid bounds leave the element with only its id.
                double newStart = Math.Floor(Math.Abs(Start)*10)/10 * Math.Sign(Start);      //On arrondit à la dernière étape
                double newEnd = Math.Floor(Math.Abs(End)*10)/10 * Math.Sign(End);            
                laneDescElement.SetAttributeValue(CommonXReelStructure.laneBoundAttr,
                    ReadWriteCoords.coordsStringFromValPair(newStart, newEnd));
            }
        }

        /// <summary>
        /// Requires the bounds attribute or the member-list attribute and rejects both together. A
        /// null element is accepted and leaves laneDescElement null.
        /// </summary>
        public XIndividualLaneDescData(XElement laneElem)
        {
            if (laneElem != null)
            {
                XAttribute startEndAttr = laneElem.Attribute(CommonXReelStructure.laneBoundAttr);
                XAttribute membersAttr = laneElem.Attribute(CommonXReelStructure.laneMemberList);
                if (startEndAttr == null && membersAttr == null)
                {
                    throw new XReelProtocolException("Missing mandatory bounds or member list.");
                }

                if (startEndAttr != null)
                {
                    try
                    {
                        double start, end;
                        // Bounds are parsed and applied through Init before the member list is
                        // checked, so an element carrying both still fails at the consistency
                        // check below.
                        ReadWriteCoords.readTwoDoubleCoords(startEndAttr.Value, out start, out end);
                        Init(start, end);
                    }
                    catch (XReelProtocolException e)
                    {
                        e.Data.Add("Exception raised when reading from lane element named " + laneElem.Name.ToString() + " : ", ParentMethod.Name);
                        throw e;
                    }
                }

                if (membersAttr != null)
                {
                    //Passage à une liste
                    if (startEndAttr != null)
                    {
                        throw new XReelProtocolException("Inconsistent coords with list of IDs in lane element.");
                    }

                    // Split on single spaces, so "L1 L2" yields two member ids.
                    string[] allIds = membersAttr.Value.Split(' ');
                    if (allIds.Length == 0)
                    {
                        throw new XReelProtocolException("Invalid list of member lanes.");
                    }
                    else
                    {
                        useIds = new List<string>();
                        for (int i = 0; i < allIds.Length; i += 1)
                        {
                            useIds.Add(allIds[i]);
                        }
                    }
                }
                // Keeps the input element itself rather than a rebuilt one, so LanesDescElement
                // returns the XML as it was parsed.
                laneDescElement = laneElem;
            }
        }
        internal XElement LanesDescElement()
        {
            return laneDescElement;
        }

        /// <summary>
        /// Returns null for a null or invalid lane. Otherwise the element's bound pair comes from
        /// AdaptedStart and AdaptedEnd, without the one-decimal truncation done by the constructor;
        /// XLanesDescData.GetReportElem adds the id.
        /// </summary>
        internal static ReportElement GetReportElem(LaneDefData indivLane, string elName)
        {
            ReportElement result = null;
            if (indivLane != null)
            {
                if (indivLane.IsValid())
                {
                    result = new ReportElement(elName);
                    result.SetAttributeValue(CommonXReelStructure.laneBoundAttr, 
                        ReadWriteCoords.coordsStringFromValPair(indivLane.AdaptedStart(), indivLane.AdaptedEnd()));
                }
            }

            return result;
        }
    }//end of XIndividualLaneDescData

    #endregion

    #region COL_LANES
    [KnownType(typeof(XIndividualLaneDescData))]
    [DataContract]
    class XLanesDescData : LanesDescData
    {
        [DataMember]
        private XElement lanesDescElement;

        internal XLanesDescData(XElement elem, LanesDescData data) :base(data)
        {
            lanesDescElement = elem;
        }

        /// <summary>
        /// Builds one lane child per key of newLanes.LaneDesc, tagged with that key as id, and
        /// stores the same wrapper in lanesDesc so the data and its XML come from one object.
        /// </summary>
        public XLanesDescData(string rootElName, LanesDescData newLanes)
        {
            lanesDescElement = new XElement(rootElName);

            XIndividualLaneDescData currentLaneDesc;
            foreach (string key in newLanes.LaneDesc.Keys)
            {
                currentLaneDesc = new XIndividualLaneDescData(CommonXReelStructure.laneDefEl, CommonXReelStructure.idAtt, key, newLanes.LaneDesc[key]);
                lanesDesc.Add(key, currentLaneDesc);
                lanesDescElement.Add(currentLaneDesc.LanesDescElement());
            }
        }

        /// <summary>
        /// A null root leaves the object empty and a root without lane children throws. Each child
        /// must carry an id before it is parsed and added to lanesDesc under that id.
        /// </summary>
        public XLanesDescData(XElement lanesRootElem)
        {
            if (lanesRootElem != null)
            {
                IEnumerable<XElement> allLaneDef = lanesRootElem.Elements(CommonXReelStructure.laneDefEl);
                if (allLaneDef.Any())
                {
                    string currentId = "";
                    XIndividualLaneDescData currentLane;
                    foreach (XElement laneDef in allLaneDef)
                    {
                        XAttribute idAttr = laneDef.Attribute(CommonXReelStructure.idAtt);
                        if (idAttr != null)
                        {
                            currentId = idAttr.Value;
                        }
                        else
                        {
                            throw new XReelProtocolException("Missing mandatory id in lane element.");
                        }

                        try
                        {
                            currentLane = new XIndividualLaneDescData(laneDef);
                            lanesDesc.Add(currentId, currentLane);
                        }
                        catch (XReelProtocolException e)
                        {
                            // Adds the root name and the failing lane id to the error context so
                            // the rejected child can be located.
                            e.Data.Add("Exception raised when reading from lanes element named " + lanesRootElem.Name.ToString()
                                + " and with the id " + currentId + " : ", ParentMethod.Name);
                            throw e;
                        }
                    }
                    lanesDescElement = lanesRootElem;
                }
                else
                {
                    throw new XReelProtocolException("No lane defined in " + lanesRootElem.Name.ToString() + " element.");
                }
            }
        }

        /// <summary>
        /// Hides a base member of the same name. The private setter discards its value, so the
        /// property only exposes lanesDescElement.
        /// </summary>
        [DataMember]
        public new XElement XLanesElement
        {
            get { return lanesDescElement; }
            private set {;}
        }

        internal override ReportElement GetReportElem()
        {
            return new ReportElement(lanesDescElement);
        }

        /// <summary>
        /// Adds one child per valid lane, tagged with its key as id, and skips lanes that yield
        /// null. Returns null instead of an empty element when nothing was added, which includes
        /// null lanes.
        /// </summary>
        internal static ReportElement GetReportElem(LanesData lanes, string elName)
        {
            ReportElement result = new ReportElement(elName);

            if (lanes != null)
            {
                foreach (KeyValuePair<string, LaneDefData> laneDef in lanes.Lanes)
                {
                    ReportElement resultElem = XIndividualLaneDescData.GetReportElem(laneDef.Value, CommonXReelStructure.laneDefEl);
                    if (resultElem != null)
                    {
                        resultElem.SetAttributeValue(CommonXReelStructure.idAtt, laneDef.Key);
                        result.Add(resultElem);
                    }
                }
            }

            return result.HasElements ? result : null;
        }

    }//end of XLanesDescData

    #endregion
}
