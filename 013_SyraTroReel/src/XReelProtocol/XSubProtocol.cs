/*
 * Wraps the XML element of a subprotocol and keeps it in step with the SubProtocolData fields. An
 * instance is built in one of three ways: by wrapping an element together with copied data, by
 * creating a new element from coordinates, lanes and range formats, or by parsing an existing
 * element. Either division method may run only while subProts is still null. It builds an
 * XSubProtocolSet, attaches it to the fields and appends its element to the subprotocol element,
 * so the XML and the objects stay matched. GetReportElem starts from the stored element and
 * overwrites the range, the lanes, the range formats and the nested set from current values.
 */
using System;
using System.Runtime.Serialization;
using System.Collections.Generic;
using System.Xml.Linq;
using System.Linq;


namespace SyraTro.Reel.XReelProtocol
{
    /// <summary> 
    /// The Information about a subprotocol 
    /// </summary>
    [DataContract]
    [KnownType(typeof(XRangeFormatDateTimePos))]
    [KnownType(typeof(XSubProtocolSet))]
    internal class XSubProtocol : SubProtocolData
    {
        /// <summary>
        /// Value of XSubProtocol element
        /// </summary>
        [DataMember]
        private XElement subProtElement;

        /// <summary>
        /// Initializes XSubProtocol from an existing element and subprotocol data
        /// </summary>
        ///<param name="elem"> XElement source</param>
        ///<param name="data"> SubprotocolData source </param>

        internal XSubProtocol(XElement elem, SubProtocolData data) : base(data)
        {
           // The element is stored as given; its contents are not checked against data.
           this.subProtElement = elem;
        }

        /// <summary>
        /// Initializes XSubProtocol and assigning position
        /// </summary>
        ///<param name="rootElName"> Root of elements name </param>
        ///<param name="idElName"> Name of id elements </param>
        ///<param name="id">Id of this subprotocol instance</param>
        ///<param name="startPos">Start position</param>
        ///<param name="endPos">End position</param>
        ///<param name="glaneAssign">lane assignment data that is used</param>
        ///<param name="newRange">New range used for the data</param>
        ///<param name="posAccess">Position access protocol format data containing size formats</param>
        ///<param name="allCutPosList">All cut positions list</param>


        public XSubProtocol(string rootElName, string idElName, string id, double startPos, double endPos, LaneAssignData glaneAssign, FullXCoords newRange, ReelProtocolPositionAccessData posAccess, CutPositions allCutPosList)
        {
            this.subProtElement = new XElement(rootElName);
            this.subProtElement.SetAttributeValue(idElName, id);
            // InitFull must run before the range attribute is written, because the attribute takes
            // its values from this.Start and this.End, which InitFull sets from the
            // left-upper-origin coordinates.
            this.InitFull(newRange.Start_LeftUpperOrigin, newRange.End_LeftUpperOrigin,posAccess);
            this.subProtElement.SetAttributeValue(YdXElemAttrNames.SubProtRangeAttr, ReadWriteCoords.coordsStringFromValPair(this.Start, this.End));
            this.laneAssign = glaneAssign;
            // The lane count is derived from the assignment. For example, three lane assignments
            // give nbLanes 3, and the nbLanes attribute is set to match.
            this.nbLanes = glaneAssign.Count();
            this.subProtElement.SetAttributeValue(YdXElemAttrNames.nbLanesAttr, this.nbLanes);
            
            // startPos and endPos define the range formats, separately from the X range. Each
            // element that XRangeFormatDateTimePos produces is appended as a child.
            XRangeFormatDateTimePos formats = new XRangeFormatDateTimePos( startPos,endPos , posAccess, allCutPosList);
            rangeFormats = formats;
            List<XElement> rangeElems = formats.XRangeElem();

            foreach (XElement elem in rangeElems)
            {
                this.subProtElement.Add(elem);
            }
        }

        /// <summary>
        /// Initializes a new instance of the New XSubProtocol, with a new X position
        /// </summary>
        ///<param name="rootElName"> Root of elements name </param>
        ///<param name="idElName"> Name of id elements </param>
        ///<param name="id">Id of this subprotocol instance</param>
        ///<param name="startPos">Start position</param>
        ///<param name="endPos">End position</param>
        ///<param name="glaneAssign">lane assignment data that is used</param>
        ///<param name="startX">X start position</param>
        ///<param name="endX">X end position</param>
        ///<param name="newXRangeFlag">To determine whether this is a new X range </param>
        ///<param name="posAccess">Position access protocol format data containing size formats</param>
        ///<param name="allCutPosList">All cut positions list</param>

        public XSubProtocol(string rootElName, string idElName, string id, double startPos, double endPos, LaneAssignData glaneAssign, double startX,
       double endX, bool newXRangeFlag, ReelProtocolPositionAccessData posAccess, CutPositions allCutPosList)
        {
            this.subProtElement = new XElement(rootElName);
            this.subProtElement.SetAttributeValue(idElName, id);
            this.InitFull(startX, endX, posAccess);
            this.laneAssign = glaneAssign;
            this.nbLanes = glaneAssign.Count();
            // The range and lane attributes are written only for a new X range. Without the flag,
            // the element carries just the id and the range format children, although Start, End
            // and nbLanes are still set on the object.
            if (newXRangeFlag == true)
            {
                this.subProtElement.SetAttributeValue(YdXElemAttrNames.SubProtRangeAttr, ReadWriteCoords.coordsStringFromValPair(this.Start, this.End));
                this.subProtElement.SetAttributeValue(YdXElemAttrNames.nbLanesAttr, this.nbLanes);
            }
            XRangeFormatDateTimePos formats = new XRangeFormatDateTimePos(startPos, endPos, posAccess, allCutPosList);
            this.rangeFormats = formats;

            List<XElement> rangeElems = formats.XRangeElem();
            foreach (XElement elem in rangeElems)
            {
                this.subProtElement.Add(elem);
            }
        }

        /// <summary>
        /// Initializes a new instance of the XSubProtocol.
        /// </summary>
        ///<param name="reelLocElem"> Source XElement source </param>
        public XSubProtocol(XElement reelLocElem)
        {
            if (reelLocElem != null)
            {
                XAttribute xPosElem = reelLocElem.Attribute(YdXElemAttrNames.SubProtRangeAttr);
                if (xPosElem != null)
                {
                    // The range attribute is optional; when it is absent, Init is not called here.
                    try
                    {
                        double startSubX, endSubX;
                        ReadWriteCoords.readTwoDoubleCoords(xPosElem.Value, out  startSubX, out endSubX);
                        this.Init(startSubX, endSubX);
                    }
                    catch (XReelProtocolException ex)
                    {
                        ex.Data.Add("problem with " + reelLocElem.Name.ToString() + " subposition ", "");
                        throw ex;
                    }

                }
                XAttribute lanesAttr = reelLocElem.Attribute(YdXElemAttrNames.nbLanesAttr);
                if (lanesAttr != null)
                {
                    // The nbLanes attribute is optional; when it is missing, nbLanes keeps its
                    // previous value.
                    this.nbLanes = ReadWriteVals.readInt32Value(lanesAttr.Value);

                }
                try
                {
                    // Either child element may be absent, in which case a null is passed to the
                    // range format reader.
                    XRangeFormatDateTimePos rangeFormatDef = new XRangeFormatDateTimePos(reelLocElem.Element(YdXElemAttrNames.pmsRangeFormatStartElementName),
                       reelLocElem.Element(YdXElemAttrNames.pmsRangeFormatEndElementName), true);
                    this.rangeFormats = rangeFormatDef;
                }
                catch (XReelProtocolException ex)
                {
                    ex.Data.Add("problem with " + reelLocElem.Name.ToString() + " ", "");
                    throw ex;
                }
                // A nested subprotocol set is read recursively when it exists, so parsed
                // subdivisions come back as subProts.
                XElement subProtsSubpdats = reelLocElem.Element(YdXElemAttrNames.pmsSubProtSetElementName);
                if (subProtsSubpdats != null)
                {
                    var subProtsSet = new XSubProtocolSet(subProtsSubpdats);
                    this.subProts = subProtsSet;
                }
                // This assignment comes last, so for a null input the stored element stays null.
                this.subProtElement = reelLocElem;
            }
        }

        /// <summary>
        /// Each call builds a new set object from the nested element and the current subProts; it
        /// does not return a cached instance.
        /// </summary>
        public XSubProtocolSet GetXSubProtSet()
        {
            return new XSubProtocolSet(this.subProtElement.Element(YdXElemAttrNames.pmsSubProtSetElementName), this.subProts);
        }

        /// <summary>
        /// Returns the xml element of this subprotocol
        /// </summary>

        public XElement XSubProtElem()
        {
            return this.subProtElement;
        }

        internal override ReportElement GetReportElem()
        {
            // The stored element is the base, so any attribute or child not overwritten below is
            // carried into the report as it was read.
            ReportElement subProtSetElem = new ReportElement(subProtElement);
            string range = ReadWriteCoords.coordsStringFromValPair(this.AdaptedStart(), this.AdaptedEnd());
            subProtSetElem.SetAttributeValue(YdXElemAttrNames.SubProtRangeAttr, range);
            subProtSetElem.SetAttributeValue(YdXElemAttrNames.nbLanesAttr, this.nbLanes);
            if (rangeFormats != null)
            {
                // The formats are written into wrappers around the existing start and end format
                // children of the copy.
                rangeFormats.AddStartToReportElem(new ReportElement(subProtSetElem.Element(YdXElemAttrNames.pmsRangeFormatStartElementName)));
                rangeFormats.AddEndToReportElem(new ReportElement(subProtSetElem.Element(YdXElemAttrNames.pmsRangeFormatEndElementName)));
            }
            if (subProts != null)
            {
                // The old nested set child is removed first so the report holds a single set, the
                // one built from current subProts.
                if (subProtSetElem.Element(YdXElemAttrNames.pmsSubProtSetElementName) != null)
                {
                    subProtSetElem.Element(YdXElemAttrNames.pmsSubProtSetElementName).Remove();
                }
                subProtSetElem.Add(subProts.GetReportElem());
            }
            return subProtSetElem;
        }

        /// <summary>
        /// Preconditions: no existing subdivision, and at least two pattern entries with exactly
        /// one lane assignment each. Every entry must lie inside this range in left-upper-origin
        /// coordinates. For example, with an own range of 0–100, an entry of 20–110 throws because
        /// 110 &gt; 100. The set itself is built from absolute positions.
        /// </summary>
        public string[] DivideSubProtocolAlongPattern(string ownId, LaneAssignData[] lanes, FullXCoords[] pattern, ReelProtocolPositionAccessData posAccess, CutPositions allCutPosList)
        {
            if (subProts != null)
            {
                throw new ReelDataException("subprotocol being divided already has subprots");
            }
            if (pattern == null || pattern.Length < 2 ||
                lanes == null || lanes.Length < 2 || lanes.Length != pattern.Length)
            {
                throw new ReelDataException("problem with subdivision inputs");
            }
            foreach (FullXCoords item in pattern)
            {
                // Only containment is checked here; overlap or ordering between entries is left to
                // the set constructor.
                if (this.Start_LeftUpperOrigin > item.Start_LeftUpperOrigin || this.End_LeftUpperOrigin < item.End_LeftUpperOrigin)
                {
                    throw new ReelDataException("Problem with pattern for " + Start_LeftUpperOrigin.ToString() + "-" + End_LeftUpperOrigin.ToString() + "; taken with " + item.Start_LeftUpperOrigin.ToString() + "-" + item.End_LeftUpperOrigin.ToString() + " which is outside the range");
                }
            }
            string[] newIds = null;
            XSubProtocolSet ownSubProts = new XSubProtocolSet(YdXElemAttrNames.pmsSubProtSetElementName, ownId, this.StartAbsPosition(), this.EndAbsPosition(), lanes, pattern, posAccess, allCutPosList, out newIds);
            this.subProts = ownSubProts;
            // The new set's element is appended to this element so the XML holds the subdivision
            // too.
            this.subProtElement.Add(ownSubProts.XSubProtSetElement());
            return newIds;
        }

        public bool DivideSubProtocolAtPos(string ownId, double[] positions, ReelProtocolPositionAccessData posAccess, CutPositions allCutPosList, out string[] protIds)
        {
            protIds = null;
            if (subProts != null)
            {
                throw new ReelDataException("problem with " + ownId + ", subprotocol being divided already has subprots");
            }
            // The start must be above -LargeFailEpsVal and the end above +LargeFailEpsVal. This
            // runs before the empty-positions check, so an out-of-range subprotocol throws even
            // when no positions are given.
            if (!(StartAbsPosition() > -ReadWriteCoords.LargeFailEpsVal) || !(this.EndAbsPosition() > ReadWriteCoords.LargeFailEpsVal))
            {
                throw new ReelDataException("problem with " + ownId + ", position(s) outside physical range");
            }
            if (positions == null || positions.Length < 1)
            {
                // With no positions, the method returns false and protIds stays null.
                return false;
            }
            // Every cut must sit at least LargeFailEpsVal inside the range. With start 10 and end
            // 50, a position of exactly 10 fails, since min 10 is less than 10 + LargeFailEpsVal.
            if (this.StartAbsPosition()+ReadWriteCoords.LargeFailEpsVal > positions.Min() ||
                this.EndAbsPosition() -ReadWriteCoords.LargeFailEpsVal < positions.Max()   )
            {
                throw new ReelDataException("Problem with subdivision positions for " + this.StartAbsPosition().ToString() + " - " + this.EndAbsPosition().ToString() + "");
            }
            // The set is built with the current lane assignment and the left-upper-origin bounds,
            // with true as its flag.
            XSubProtocolSet ownSubProts = new XSubProtocolSet(YdXElemAttrNames.pmsSubProtSetElementName, ownId, this.StartAbsPosition(), positions, this.EndAbsPosition(), laneAssign, this.Start_LeftUpperOrigin, this.End_LeftUpperOrigin,
                true, posAccess, allCutPosList);
            this.subProts = ownSubProts;
            this.subProtElement.Add(ownSubProts.XSubProtSetElement());
            // By the time of this check, subProts and the appended set element are already in
            // place, so a failure here leaves them attached.
            if (subProts.AllSubProtLocs() == null ||
                subProts.AllSubProtLocs().Keys == null || subProts.AllSubProtLocs().Keys.Count < 1)
            {
                throw new ReelDataException("Problem with subdivision of " + ownId + "; creation of sub " +
                    " protocol instances have failed, so far " + positions.Length.ToString() + " position(s) given");
            }
            // The returned ids are the keys of the new set's location map.
            protIds = subProts.AllSubProtLocs().Keys.ToArray();
            return true;
        }

    }
}
