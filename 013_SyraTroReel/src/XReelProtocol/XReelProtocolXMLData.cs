namespace SyraTro.Reel.XReelProtocol
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Xml;
    using System.Xml.Linq;
    using System.Runtime.Serialization;
    #region XML Data

    // Date time data access.
    [DataContract]
    [KnownType(typeof(XDateTimeData))]
    internal class XFormatDateTimeData : FormatDateTimeData
    {
        internal XFormatDateTimeData(FormatDateTimeData fData)
            : base(fData)
        {}

        // @expectDateTime determines whether the presence of the Element Date, Time, DateTime is mandatory.
        // @largestFormatFlag determines whether the data structure represents the largest image format or the
        // currently smallest image format.
        public XFormatDateTimeData(XElement locElem, bool expectDateTime = true, bool largestFormatFlag = false)
            : this(locElem, expectDateTime)
        {
            // Only this public read constructor and the format-number constructor record the
            // largest-format flag. The private one leaves it invalid.
            this.isLargestFormatFlagValid = true;
            this.isLargestFormatFlag = largestFormatFlag;
        }

        // @expectDateTime determines whether the presence of the Element Date, Time, DateTime is mandatory.
        // The format described by this structure is only valid for one particular size of the images.
        // We keep track of this by using the @isLargestFormatFlag boolean.
        private XFormatDateTimeData(XElement locElem, bool expectDateTime)
        {
            if (locElem != null)
            {
                //<SectionDateTime format="1">
                //<Date Day="15" Month="09" Year="2008" />
                //<Time Hour="23" Minute="45" Second="56" Millisec="234" />
                //or
                //<Date Day="15" Month="09" Year="2008" />
                //<Time Hour="23" Minute="45" Second="56" />
                //</SectionDateTime>
                XAttribute locAttr = locElem.Attribute(Reel.Validation.XProtocolElements.paramColFormatAtt);
                // The format attribute is mandatory. Its absence and a non-integer value both
                // raise XReelProtocolException, wrapping the parse error in the latter case.
                if (locAttr != null)
                {
                    try
                    {
                        this.formatNb = Int32.Parse(locAttr.Value);
                    }
                    catch (System.FormatException ex)
                    {
                        throw new XReelProtocolException("XFormatDateTimeData.GetFormatDateTimeData(): Error reading Element \"" + locElem.Name.ToString() + "\"s format Attribute.", ex);
                    }
                }
                else
                {
                    throw new XReelProtocolException("XFormatDateTimeData.GetFormatDateTimeData(): Element \"" + locElem.Name.ToString() + "\"s mandatory format Attribute not found.");
                }
                try
                {
                    // expectDateTime is passed twice, so date and time are required or optional
                    // together.
                    XDateTimeData timeData = new XDateTimeData(locElem, expectDateTime, expectDateTime);
                    this.time = timeData.Time;
                    this.date = timeData.Date;
                }
                catch (XReelProtocolException ex)
                {
                    // When date and time are optional, a failed read is ignored and time and date
                    // keep their default values.
                    if (expectDateTime)
                    {
                        // The failure context is added to the exception's Data before it is
                        // rethrown to the caller.
                        ex.Data.Add("XFormatDateTimeData.GetFormatDateTimeData(): Element \"" + locElem.Name.ToString() + "\"s date Attribute invalid.", "dateElem");
                        throw ex;
                    }
                }
            }
        }

        public XFormatDateTimeData(int fNb, XElement dateTimeElem, bool expectDateTime, bool isLargestFormat)
        {
            // With a null element nothing is set, including the format number and the
            // largest-format flag.
            if (dateTimeElem != null)
            {
                this.formatNb = fNb;
                try
                {
                    XDateTimeData timeData = new XDateTimeData(dateTimeElem, expectDateTime, expectDateTime);
                    base.time = timeData.Time;
                    base.date = timeData.Date;
                }
                catch (XReelProtocolException ex)
                {
                    if (expectDateTime)
                    {
                        ex.Data.Add("XFormatDateTimeData.GetFormatDateTimeData(): Element \"" + dateTimeElem.Name.ToString() + "\"s date Attribute invalid.", "dateElem");
                        throw ex;
                    }
                }
                // The largest-format flag is recorded even when optional date/time data failed to
                // read.
                base.isLargestFormatFlagValid = true;
                base.isLargestFormatFlag = isLargestFormat;
            }
        }
        #region Write element

        internal override void AddToReportElem(ReportElement reportElem)
        {
            // The report gets the format number and the date/time attributes of this object.
            reportElem.SetAttributeValue(Reel.Validation.XProtocolElements.paramColFormatAtt, FormatNb);
            XDateTimeData xTimeData = new XDateTimeData((DateTimeData)this);
            xTimeData.SetAttributes(reportElem);
        }

        internal void AddElement(XElement formatElement)
        {
            formatElement.SetAttributeValue(Reel.Validation.XProtocolElements.paramColFormatAtt, formatNb);
            XDateTimeData timeData = new XDateTimeData((DateTimeData)this);
            timeData.SetAttributes(formatElement);
        }

        internal void AddElement(XElement formatElement, double fracFormat)
        {
            formatElement.SetAttributeValue(Reel.Validation.XProtocolElements.paramColFormatAtt, ReadWriteVals.valStringFromVal(fracFormat));
            XDateTimeData timeData = new XDateTimeData((DateTimeData)this);
            timeData.SetAttributes(formatElement);
        }

        internal void MoveTo(XElement rootElement, FormatDateTimeData fData)
        {
            if (rootElement == null)
            {
                // A null root element is reported as a coding error and not as bad file data.
                throw new XReelProtocolException("XFormatDateTimeData.MoveTo(): Coding error. XElement not instatiated.");
            }
            // The in-memory data is updated first, so the format number written below is the one
            // taken from fData.
            MoveTo(fData);
            rootElement.SetAttributeValue(Reel.Validation.XProtocolElements.paramColFormatAtt, this.formatNb);
            XDateTimeData xTimeData = new XDateTimeData();
            // A moved element is stamped with the current time, not with the time it held before
            // the move.
            xTimeData.SetToCurrent();
            xTimeData.SetAttributes(rootElement);
        }
        #endregion


    }

    // This class adds a position format. In most cases the position format is the same as the one for 
    // the date and time accesses. An exception are defects created by the graphical user
    // interface, and cut markers maintained over image format changes.

    // Read:
    // @endElementData determines whether we are expecting a date/time format or a format with 
    // position after that data format.
    // Write:
    // In Data's case (all cases but not in image source information or cut markers), we don't write the  
    // position format (because it is identical to the date and time format), else it is valid 
    // data in the file.
    [DataContract]
    [KnownType(typeof(XFormatDateTimeData))]
    internal class XFormatDateTimePos : FormatDateTimePos
    {
        #region XFormatDateTimePos Constructor Write
        // We construct the data we will write.
        // @largestFormatFlag determines whether the data structure represents the largest image format or the
        // currently smallest image format.
        // @posAccess and @cutPosList are used to find out whether there is a cut marker at the current position
        // and to find out the exact format.
        public XFormatDateTimePos(XElement rootElem, double pos, bool largestFormatFlag, ReelProtocolPositionAccessData posAccess, CutPositions cutPosList)
            : base(pos, largestFormatFlag, posAccess, cutPosList)
        {
            XFormatDateTimeData fData = new XFormatDateTimeData(this);
            // Format and date/time attributes are written first, and the position attribute is
            // added to the same element afterwards.
            fData.AddElement(rootElem);
            // Position
            //<SectionDateTime format="1">
            //<Date Day="15" Month="09" Year="2008" />
            //<Time Hour="23" Minute="45" Second="56" Millisec="234" 
            //pos="123.567" or
            //pos="23" (largest format or no format change)/>
            //</SectionDateTime>
            // We write the absolute (case (1)) position unless it is a data length position (we don't know
            // whether it is in meters, or in feet or what direction else) or we are writing the largest format image 
            // source information.
            rootElem.SetAttributeValue(Reel.Validation.XProtocolElements.paramColPosAtt,
                ReadWriteCoords.coordsStringFromVal(lengthPosCoordValid ? lengthPosCoord : .0, largestFormatFlag == true));
        }
        #endregion

        #region Constructor Read
        // THROWS: XReelProtocolException
        public XFormatDateTimePos(XElement locElem, bool expectDateTime, bool isLargestFormat)
        {
            if (locElem != null)
            {
                XAttribute formatAtt = locElem.Attribute(Reel.Validation.XProtocolElements.paramColFormatAtt);
                if (formatAtt != null)
                {
                    int lengthOrNumberFormat;
                    XFormatDateTimeData fData = null;
                    // An integer format attribute marks a number format that may carry a position
                    // attribute. Anything that does not parse as an integer is treated as a
                    // fractional length format.
                    if (Int32.TryParse(formatAtt.Value, out lengthOrNumberFormat))
                    {
                        try
                        {
                            fData = new XFormatDateTimeData(locElem, expectDateTime, isLargestFormat);
                        }
                        catch (XReelProtocolException ex)
                        {
                            if (expectDateTime)
                            {
                                ex.Data.Add("XFormatDateTimePos.XFormatDateTimePos(): Element \"" + locElem.Name.ToString() + "\"s part of format Attribute invalid.", "dateElem");
                                throw ex;
                            }
                        }
                        // Its a number format. We expect a position attribute.
                        XAttribute posAtt = locElem.Attribute(Reel.Validation.XProtocolElements.paramColPosAtt);
                        // The position attribute is optional for number formats. Its absence only
                        // clears lengthPosCoordValid and raises no error.
                        if (posAtt != null)
                        {
                            // Length position is optional however.
                            try
                            {
                                bool isValid;
                                this.lengthPosCoord = ReadWriteVals.readDoubleValue(posAtt.Value, out isValid);
                                // The coordinate is marked valid as soon as the value parses,
                                // whatever readDoubleValue reports through isValid.
                                this.lengthPosCoordValid = true;
                            }
                            catch (System.FormatException ex)
                            {
                                throw new XReelProtocolException("XFormatDateTimePos.XFormatDateTimePos(): Error reading Element \"" + locElem.Name.ToString() + "\"s position Attribute.", ex);
                            }
                        }
                        else
                        {
                            this.lengthPosCoordValid = false;
                        }
                    }
                    else
                    {
                        // Its a fractional format.
                        bool isValid;
                        double lFrac = ReadWriteVals.readDoubleValue(formatAtt.Value, out isValid);
                        // The fractional value is split into a whole format number, which feeds
                        // the date/time data, and a length fraction, which is kept so that
                        // AddElement can write the fractional format back.
                        lengthOrNumberFormat = ReelProtocolPositionAccessData.calcValidFormatFromFracFormat(lFrac, out this.lengthFrac);
                        this.lengthFracValid = true;
                        // A fractional format never reads the position attribute, so the length
                        // coordinate stays invalid even when one is present in the element.
                        this.lengthPosCoordValid = false; // Only written for length formats physically present on reel
                        try
                        {
                            fData = new XFormatDateTimeData(lengthOrNumberFormat, locElem, expectDateTime, isLargestFormat);
                        }
                        catch (XReelProtocolException ex)
                        {
                            if (expectDateTime)
                            {
                                ex.Data.Add("XFormatDateTimePos.XFormatDateTimePos(): Element \"" + locElem.Name.ToString() + "\"s part of format Attribute invalid.", "dateElem");
                                throw ex;
                            }
                        }
                    }
                    // The date/time part is linked after both branches. When expectDateTime is
                    // false and reading failed, fData is still null at this point.
                    this.link(fData);
                }
            }
        }
        #endregion

        #region Copy Constructor
        internal XFormatDateTimePos(FormatDateTimeData data, bool isEndData)
            : base(data, isEndData)
        { }

        internal XFormatDateTimePos(FormatDateTimePos data)
            : base(data)
        { }
        #endregion

        #region Write element
        internal override void AddToReportElem(ReportElement reportElem)
        {
            XFormatDateTimeData fData = new XFormatDateTimeData(this);
            fData.AddToReportElem(reportElem);

            // The largest format doesn't need a position format as it is immediately clear
            // what that format is.
            bool format = this.isLargestFormatFlagValid == false || this.isLargestFormatFlag == false;
            reportElem.SetAttributeValue(Reel.Validation.XProtocolElements.paramColPosAtt,
                ReadWriteCoords.coordsStringFromVal((double)(this.AbsPosition - this.AbsFormatMeanPosition), format == true));
        }

        public void MoveTo(XElement rootElement, double pos, bool largestFormatFlag)
        {
            XFormatDateTimeData fData = new XFormatDateTimeData(this);
            // The position is moved before the date/time part is written, so the element gets the
            // moved format.
            MoveTo(pos, largestFormatFlag);
            fData.MoveTo(rootElement, this);
            XElement elem = rootElement;
            XName xName = Reel.Validation.XProtocolElements.paramColPosAtt;
            // An invalid length coordinate is written as 0.
            double posCoord = (lengthPosCoordValid == false) ? .0 : lengthPosCoord;
            bool isLargest = largestFormatFlag == true;
            elem.SetAttributeValue(xName, ReadWriteCoords.coordsStringFromVal(posCoord, isLargest));
        }

        internal void AddElement(XElement elem)
        {
            XFormatDateTimeData fData = new XFormatDateTimeData(this);
            // Fractional formats are written as the combined fractional value without a position
            // attribute, matching how the reader treats them. Only number formats get a position.
            if (!this.lengthFracValid)
            {
                fData.AddElement(elem);
                // The largest format doesn't need a position format as it is immediately clear
                // what that format is.
                bool format = this.isLargestFormatFlagValid == false || this.isLargestFormatFlag == false;
                elem.SetAttributeValue(Reel.Validation.XProtocolElements.paramColPosAtt,
                    ReadWriteCoords.coordsStringFromVal(lengthPosCoordValid ? lengthPosCoord : .0, format));
            }
            else
            {
                double formatD = ReelProtocolPositionAccessData.calcFracFormatFromFormat(formatNb, this.lengthFrac);
                fData.AddElement(elem, formatD);
            }
        }

        #endregion
    }

    // Read and write formats and length coords and their contents.
    // Read:
    // THROWS: XReelProtocolException
    // @lengthPosCoord and @lengthFrac default to 0, @lengthPosCoordValid & @lengthFracValid
    // default to false. A calling method should set this.lengthPosCoord and this.lengthFrac according
    // to the method arguments.
    // * We don't expect a length coord. tag to write one out. If one is read we use it as metres value.
    // * We check for a length format. If there is one, we use it.
    // * If there is no length format we expect a number format. We calculate the
    //   corresponding length format, set this.lengthPosCoord from it and compare it to the position
    //   we read from the file.
    // * It's an error if there is no format and no position.
    // * There should only occur a length position if there is also a length format and conversely.
    // @endElementData determines whether we are expecting a date/time format or a format with 
    // position after that data format.
    [DataContract]
    [KnownType(typeof(XFormatDateTimePos))]
    internal class XRangeFormatDateTimePos : RangeFormatDateTimePos
    {
        [DataMember]
        private XElement startElem = null;
        [DataMember]
        private XElement endElem = null;

        // Copy constructor.
        public XRangeFormatDateTimePos(RangeFormatDateTimePos data)
            : base(data)
        {
            // Start of range.
            this.startElem = new XElement(Reel.Validation.XProtocolElements.headerImageStartPostionElem);
            // The second argument marks whether the copy is the end of the range. The start
            // element is built from the copy before the copy replaces base.start.
            XFormatDateTimePos fStPos = new XFormatDateTimePos(base.start, false);
            fStPos.AddElement(startElem);
            base.start = fStPos;
            // End of range.
            this.endElem = new XElement(Reel.Validation.XProtocolElements.headerImageEndPostionElem);
            XFormatDateTimePos fEnPos = new XFormatDateTimePos(base.end, true);
            fEnPos.AddElement(endElem);
            base.end = fEnPos;
        }

        // THROWS: XReelProtocolException
        public XRangeFormatDateTimePos(XElement startEl, XElement endEl, bool expectDateTime)
        {
            // If either element is null, nothing is read and start, end and both stored elements
            // keep their defaults.
            if (startEl != null)
            {
                if (endEl != null)
                {
                    this.startElem = startEl;
                    this.endElem = endEl;
                    // The start element is read as a non-largest format and the end element as the
                    // largest format, so the two flags always differ within a range.
                    XFormatDateTimePos fStPos = new XFormatDateTimePos(this.startElem, expectDateTime, false);
                    base.start = fStPos;
                    XFormatDateTimePos fEnPos = new XFormatDateTimePos(this.endElem, expectDateTime, true);
                    base.end = fEnPos;
                }
            }
        }

        // THROWS: XReelProtocolException
        public XRangeFormatDateTimePos(XElement startEl, XElement endEl, bool expectDateTime, bool expectFormatDateTimeData)
        {
            if (startEl != null)
            {
                if (endEl != null)
                {
                    this.startElem = startEl;
                    this.endElem = endEl;
                    // This variant reads only format and date/time data without positions, using
                    // the same start and end flag assignment.
                    XFormatDateTimeData fStData = new XFormatDateTimeData(this.startElem, expectDateTime, false);
                    base.start = fStData;
                    XFormatDateTimeData fEnData = new XFormatDateTimeData(this.endElem, expectDateTime, true);
                    base.end = fEnData;
                }
            }
        }

        // (1) Dynamic case and
        // (2) Defect case.
        // Always write out formats with positions in (1) and (2).
        // In (2) we write out two XElements, one for @start and one for @end.
        public XRangeFormatDateTimePos(double pos1, double pos2, ReelProtocolPositionAccessData posAccess, CutPositions allCutPosList)
        {
            double lower;
            double upper;
            // In turn direction mode the range runs from the greater to the smaller position. With
            // pos1 = 10 and pos2 = 40, start gets 40 and end gets 10, while in normal mode start
            // gets 10 and end gets 40.
            if (posAccess.TurnDirectionMode == true)
            {
                lower = Math.Max(pos1, pos2);
                upper = Math.Min(pos1, pos2);
            }
            else
            {
                lower = Math.Min(pos1, pos2);
                upper = Math.Max(pos1, pos2);
            }
            startElem = new XElement(Reel.Validation.XProtocolElements.headerImageStartPostionElem);
            // Both ends of a dynamic or defect range are written with the largest-format flag set,
            // and each position is written into its own new element.
            XFormatDateTimePos fStPos = new XFormatDateTimePos(startElem, lower, true, posAccess, allCutPosList);
            base.start = fStPos;
            // End of range.
            endElem = new XElement(Reel.Validation.XProtocolElements.headerImageEndPostionElem);
            XFormatDateTimePos fEnPos = new XFormatDateTimePos(endElem, upper, true, posAccess, allCutPosList);
            base.end = fEnPos;
        }

        public List<XElement> XRangeElem()
        {
            List<XElement> retVal = new List<System.Xml.Linq.XElement>();
            retVal.Add(this.startElem);
            retVal.Add(this.endElem);
            return retVal;
        }

        public bool MoveTo(XElement rangeParentElement, double pos1, double pos2)
        {
            // The copies take the current start and end as end flags false and true, so each side
            // keeps its role before it is moved.
            XFormatDateTimePos newStart = new XFormatDateTimePos(this.start, false);
            XFormatDateTimePos newEnd = new XFormatDateTimePos(this.end, true);
            // The orientation of the stored range is kept. If start lay after end, end receives
            // the smaller new position and start the larger.
            if (start.AbsPosition <= end.AbsPosition)
            {
                // Non reversed case.
                newStart.MoveTo(this.startElem, Math.Min(pos1, pos2), false);
                newEnd.MoveTo(this.endElem, Math.Max(pos1, pos2), true);
            }
            else
            {
                // Reversed positions.
                newEnd.MoveTo(this.endElem, Math.Min(pos1, pos2), false);
                newStart.MoveTo(this.startElem, Math.Max(pos1, pos2), true);
            }
            this.start = newStart;
            this.end = newEnd;
            // Replace from left and right to allow for long-term SubElement order constraints.
            rangeParentElement.Element(Reel.Validation.XProtocolElements.headerImageStartPostionElem).AddAfterSelf(this.startElem);
            rangeParentElement.Elements(Reel.Validation.XProtocolElements.headerImageStartPostionElem).ToList().First().Remove();
            rangeParentElement.Element(Reel.Validation.XProtocolElements.headerImageEndPostionElem).AddAfterSelf(this.endElem);
            rangeParentElement.Elements(Reel.Validation.XProtocolElements.headerImageEndPostionElem).ToList().First().Remove();
            return true;
        }
    }

    // FormatDateTimeData can be written out as two different binary writable versions of data. One is the C++
    // structure that corresponds to FormatDateTimeData's Constructor, one without starting int,
    // but with a trailing ReelData().
    // Also of interest is a version of this data with a StaticReelReadableFormatDateTime() instead of ReelData().
    // That version writes out the access time and mean access time.
    [DataContract]
    [KnownType(typeof(XFormatDateTimeData))]
    internal class XSectionFormatDateTime : SectionFormatDateTime
    {
        internal XSectionFormatDateTime(XElement elem, SectionFormatDateTime data)
            :base(data)
        {
            // 500, 700, 1300, 2000
            string secVal = ReadWriteCoords.coordsStringFromRect(this.section);
            // The section rectangle is written as four coordinates, as in the example above.
            elem.SetAttributeValue(Reel.Validation.XProtocolElements.paramColSecAtt, secVal);
        }

        // THROWS: XReelProtocolException
        internal XSectionFormatDateTime(XElement secTimeElem)
        {
            if (secTimeElem != null)
            {
                try
                {
                    // A section requires date and time and is always read as a non-largest format.
                    XFormatDateTimeData fDTData = new XFormatDateTimeData(secTimeElem, true, false);
                    this.link(fDTData);
                }
                catch (XReelProtocolException ex)
                {
                    // A date/time failure is rethrown with the section element's context attached.
                    ex.Data.Add("XSectionFormatDateTime.XSectionFormatDateTime(): Element \"" + secTimeElem.Name.ToString() + "\"s data Element invalid.", "secTimeElem");
                    throw ex;
                }
                // Section.
                XAttribute secAtt = secTimeElem.Attribute(Reel.Validation.XProtocolElements.paramColSecAtt);
                if (secAtt != null)
                {
                    try
                    {
                        // Only ReelDataException from parsing the rectangle is given section
                        // context. The attribute itself is mandatory.
                        this.section = ReadWriteCoords.rectFromCoords(secAtt.Value);
                    }
                    catch (ReelDataException ex)
                    {
                        ex.Data.Add("XSectionFormatDateTime.XSectionFormatDateTime(): Element \"" + secTimeElem.Name.ToString() + "\"s part of format Attribute invalid.", "secTimeElem");
                        throw ex;
                    }
                }
                else
                {
                    throw new XReelProtocolException("XSectionFormatDateTime.XSectionFormatDateTime(): Element \"" + secTimeElem.Name.ToString() + "\"s mandatory section attribute missing.");
                }
            }
        }

        internal override void AddToReportElem(ReportElement reportElem)
        {
            XFormatDateTimeData fData = new XFormatDateTimeData(this);
            fData.AddToReportElem(reportElem);
            // The report writes the adapted section, not the stored section.
            string secVal = ReadWriteCoords.coordsStringFromRect(AdaptedSection());
            reportElem.SetAttributeValue(Reel.Validation.XProtocolElements.paramColSecAtt, secVal);
        }
    }

    [KnownType(typeof(XPolygonInFormat))]
    [DataContract]
    internal class XPolygonInFormatAllData : PolygonInFormatAllData
    {
        [DataMember]
        private List<XElement> allPolygonElems;

        internal XPolygonInFormatAllData(List<XElement> polyElems)
        {
            if (polyElems != null)
            {
                // Each polygon element is parsed in turn. The first invalid one throws, and
                // allPolygonElems is then not stored.
                foreach (XElement elem in polyElems)
                {
                    XPolygonInFormat pol = new XPolygonInFormat(elem);
                    this.allPolys.Add(pol);
                }
                this.allPolygonElems = polyElems;
            }
        }

        internal override List<ReportElement> GetReportElem(string elName)
        {
            List<ReportElement> retVal = null;
            if (this.allPolys != null)
            {
                // A null or empty polygon list yields null and not an empty list. Polygons whose
                // report element is null are skipped.
                if (this.allPolys.Any())
                {
                    retVal = new List<ReportElement>();
                    ReportElement elem = null;
                    foreach (PolygonInFormat p in this.allPolys)
                    {
                        elem = p.GetReportElem(elName);
                        if (elem != null)
                        {
                            retVal.Add(elem);
                        }
                    }
                }
            }
            return retVal;
        }
    }

    // Read
    // @polyElem is the XML-Element containing the polygon coordinates. We expect it to look like this:
    //<?xml version="1.0" encoding="utf-8" ?> 
    //- <HeaderRecord>
    //    - <ProtocolType>
    //      <ProtocolID protocolID="REELPROTOCOL" /> 
    //      <GroupProtocolID protocolVersion="4.0" /> 
    //      </ProtocolType>
    //    - <PolygonInImageFormat format="1">
    [DataContract]
    internal class XPolygonInFormat : PolygonInFormat
    {
        internal XPolygonInFormat(XElement polyElem)
        {
            if (polyElem != null)
            {
                //  <Polygon internalFormatNb="600"
                //    yArray="216 258 275 293 305 300 273 250 223 195 161 128 100 205" 
                //    xArray="1298 1335 1352 1354 1339 1309 1269 1223 1188 1154 1147 1199 1244 1301" />
                XElement polyX = polyElem.Element(Reel.Validation.XProtocolElements.polyXElem);
                XElement polyY = polyElem.Element(Reel.Validation.XProtocolElements.polyYElem);
                // Both coordinate subelements are required. A missing one throws even before any
                // values are parsed.
                if (polyX != null && polyY != null)
                {
                    try
                    {   // X and Y are switched (19.01.2009)
                        double[] xArr = ReadWriteCoords.readDoubleCoords(polyX.Value, Reel.Validation.XProtocolElements.polyYAtt);
                        double[] yArr = ReadWriteCoords.readDoubleCoords(polyY.Value, Reel.Validation.XProtocolElements.polyXAtt);
                        // The coordinate arrays must both be present and have equal lengths, since
                        // each x pairs with the y at the same index.
                        if (xArr != null && yArr != null && xArr.Length == yArr.Length)
                        {
                            // Shifts are already applied.
                            initFromData(xArr, yArr);
                        }
                        else
                        {
                            throw new XReelProtocolException("XPolygonInFormat(): One or more attribute values missing. " + polyElem.Name.ToString() + " incorrect or missing subelements.");
                        }
                    }
                    catch (XReelProtocolException ex)
                    {
                        ex.Data.Add("XPolygonInFormat(): Element \"" + polyElem.Name.ToString() + "\"s part of istance Attribute invalid.", "dateElem");
                        throw ex;
                    }
                }
                else
                {
                    throw new XReelProtocolException("XPolygonInFormat(): At least one of the " + polyElem.Name.ToString() + "'s mandatory polygon attributes missing.");
                }
            }
        }

        internal override ReportElement GetReportElem(string elName)
        {
            ReportElement retVal = null;
            // Invalid polygons produce no report element, and the caller skips the null.
            if (IsValid() == true)
            {
                retVal = new ReportElement(elName);
                string xCoords;
                string yCoords = null;
                
                // The report coordinates are derived from the adapted section rather than from the
                // stored polygon points.
                ReadWriteCoords.coordsPolyStringFromRect(this.AdaptedSection(), out xCoords, out yCoords);
                ReportElement xElem = new ReportElement(Reel.Validation.XProtocolElements.polyXElem);
                xElem.SetValue(xCoords);
                retVal.Add(xElem);
                ReportElement yElem = new ReportElement(Reel.Validation.XProtocolElements.polyYElem);
                yElem.SetValue(yCoords);
                retVal.Add(yElem);
            }
            return retVal;
        }
    }
    #endregion
}
