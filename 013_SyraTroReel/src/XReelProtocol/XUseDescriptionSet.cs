/*
 * Keeps a use description set in two synchronized forms: the base-class fields and an XML element.
 * Two constructors build from in-memory data through @init. @init creates the element, stamps it
 * with date-time attributes, writes the id, origin and optional standard flag, and appends a child
 * element for each present lanes, uses, edit-area and winder-area description. The XElement
 * constructor does the reverse: it parses each child with its matching X* type, reads the
 * attributes and date-time data, then keeps the element it was given. GetReportElem is separate
 * from both and builds a fresh ReportElement from UsesAndLanesData.
 */
using System;
using System.Runtime.Serialization;
using System.Xml.Linq;

namespace SyraTro.Reel.XReelProtocol
{
    [KnownType(typeof(XUseAreasDescData))]
    [KnownType(typeof(XDateTimeData))]
    [KnownType(typeof(XUsesInFormatDescData))]
    [KnownType(typeof(XLanesDescData))]
    [DataContract]
    [KnownType(typeof(XUsesDescData))]
    class XUseDescriptionSet : UseDescriptionSet
    {
        private const string _lanesDescElemString = "lanesDesc";
        private const string _usesDescElemString = "usesDesc";
        private const string _editUseAreasDescElemString = "editUseAreasDesc";
        private const string _winderUseAreasDescElemString = "winderUseAreasDesc";
        private const string _useSetIdAttrStr = "useSetId";
        private const string _originAttrStr = "origin";
        private const string _standardFlagAttrStr = "isStandard";
        // the text XAttribute writes for a true flag
        private const string _standardFlagAttrYesValue = "true";
        private const bool _isStandard = true;
        private const bool _isNotStandard = false;
        // add date and time are both expected
        private const bool _addDate = true;
        private const bool _alwaysSet = true;
        // Contains one use description set in an XML element.
        [DataMember]
        XElement useDescSetElement;

        /// <summary>
        /// Construct from a UseDescriptionSet.
        /// </summary>
        /// <param name="useDescSetElemRootName">The element containing the use description set(s).</param>
        /// <param name="newSet">The UseDescriptionSet instance to add. The instance is not
        /// changed, only a shallow copy is stored however. Can not be empty string.</param>
        public XUseDescriptionSet(string useDescSetElemRootName, UseDescriptionSet newSet)
        {
            // Id, origin and standard flag come from newSet, and newSet also supplies the lane,
            // use and area descriptions, so the set keeps its existing id.
            @init(useDescSetElemRootName, newSet.Id, newSet.Origin, newSet.IsStandard, newSet);
        }

        /// <summary>
        /// Construct from the individual elements.
        /// </summary>
        public XUseDescriptionSet(string useDescSetElemRootName, string newOrigin, bool isStandard, UsesAndLanesDescription oLanes)
        {
            // No id is supplied here, so UseIdGenerator.Next() provides one for the new set.
            @init(useDescSetElemRootName, UseIdGenerator.Next(), newOrigin, isStandard, oLanes);
        }

        /// <summary>
        /// Build an instance of use description set from an XML Element containing the description of the set.
        /// </summary>
        /// <param name="useDescSetElem">Element containing the use description set(s).</param>
        public XUseDescriptionSet(XElement useDescSetElem)
        {
            // LanesDesc, UsesDesc and XUseAreasDescData not mandatory.
            if (useDescSetElem != null)
            {
                // Element returns the first child with that name, or null when there is none, so
                // each absent optional part leaves its base field unset.
                XElement lanesDescElement = useDescSetElem.Element(_lanesDescElemString);
                XElement usesDescElement = useDescSetElem.Element(_usesDescElemString);
                XElement editAreasDescElement = useDescSetElem.Element(_editUseAreasDescElemString);
                XElement winderAreasDescElement = useDescSetElem.Element(_winderUseAreasDescElemString);

                // One and only one lanesDesc element must be preset. Everything else is optional.
                if (lanesDescElement != null)
                {
                    // Nested parsers throw XReelProtocolException, and the catch adds this set's
                    // element name to the exception's Data before rethrowing, so the error shows
                    // which set was being parsed.
                    try
                    {
                        XLanesDescData xLanesDescData = new XLanesDescData(lanesDescElement);
                        this.lanesDesc = xLanesDescData; 

                        // Uses, edit areas and winder areas are parsed only after lanesDesc has
                        // been found, because the whole try block depends on that check.
                        if (usesDescElement != null)
                        {
                            XUsesDescData xUsesData = new XUsesDescData(usesDescElement);
                            this.usesDesc = xUsesData;
                            
                        }

                        if (editAreasDescElement != null)
                        {
                            XUseAreasDescData xUsedAreasDescData = new XUseAreasDescData(editAreasDescElement);
                            this.editUseAreasDesc = xUsedAreasDescData;
                        }

                        if (winderAreasDescElement != null)
                        {
                            XUseAreasDescData xWinderAreasDescData = new XUseAreasDescData(winderAreasDescElement);
                            this.winderUseAreasDesc = xWinderAreasDescData;
                        }
                    }
                    catch (XReelProtocolException e)
                    {
                        e.Data.Add("in <" + useDescSetElem.Name.ToString() + "> ", "from XML node");
                        throw e;
                    }
                }
                else
                {
                        // A set without lanesDesc is rejected before any attribute is read.
                        throw new XOrderProtocolException("In <" + useDescSetElem.Name.ToString() + "> Invalid syntax. At least a " + _lanesDescElemString +
                                          " element must be present in a UseDescriptionSet.");
                }
                // Origin and UUID mandatory attributes
                this.id = useDescSetElem.Attribute(_useSetIdAttrStr).Value;
                this.origin = useDescSetElem.Attribute(_originAttrStr).Value;
                // standard flag optional
                if ((useDescSetElem.Attribute(_standardFlagAttrStr) != null)
                    && (useDescSetElem.Attribute(_standardFlagAttrStr).Value == _standardFlagAttrYesValue))
                {
                    // Only the exact text "true" counts, which is what SetAttributeValue writes
                    // for a true bool in @init and GetReportElem.
                    this.standard = _isStandard;
                }
                else
                {
                    // An absent attribute or any other text, for example "True" or "1", gives a
                    // non-standard set.
                    this.standard = _isNotStandard;
                }

                // The date-time data is read outside the try block, so its exceptions do not get
                // this element's name added to Data.
                XDateTimeData xAddDateTime = new XDateTimeData(useDescSetElem, _addDate, _alwaysSet);
                this.link(xAddDateTime);                
                // Successfully updated
                this.useDescSetElement = useDescSetElem;
            }
        }

        public XElement XUseDescSetElem()
        {
            return this.useDescSetElement;
        }

        /// <summary>
        /// Convert the data to an XML element that can be put into a report.
        /// </summary>
        /// <param name="data">The data to convert.</param>
        /// <param name="elName">The name of the XML element the UsesAndLanesDescription instance is put into.</param>
        /// <param name="origDesc">The use description set providing id, origin and standard flag.</param>
        /// <returns>An ReportElement containing the definition of the use description set.</returns>
        static internal ReportElement GetReportElem (UsesAndLanesData data, string elName, UseDescriptionSet origDesc)
        {
            // Stays null when data is null, so callers must handle a null report element.
            ReportElement resultRep = null;
            
            if (data != null)
            {
                resultRep = new ReportElement(elName);

                // Each of the four parts is added only when it is present in data and its
                // converter returns an element.
                if (data.Lanes != null)
                {
                    XElement locRepre = XLanesDescData.GetReportElem(data.Lanes, _lanesDescElemString);
                    if (locRepre != null)
                    {
                        resultRep.Add(locRepre);
                    }
                }
                if (data.Uses != null)
                {
                    XElement locRepre = XUsesDescData.GetReportElem(data.Uses, _usesDescElemString);
                    if (locRepre != null)
                    {
                        resultRep.Add(locRepre);
                    }
                }
                if (data.EditAreas != null)
                {
                    XElement locRepre = XUseAreasDescData.GetReportElem(data.EditAreas, _editUseAreasDescElemString);
                    if (locRepre != null)
                    {
                        resultRep.Add(locRepre);
                    }
                }
                if (data.WinderAreas != null)
                {
                    XElement locRepre = XUseAreasDescData.GetReportElem(data.WinderAreas, _winderUseAreasDescElemString);
                    if (locRepre != null)
                    {
                        resultRep.Add(locRepre);
                    }
                }

                // When no part produced a child, the result is null rather than an empty element.
                // origDesc is dereferenced only on this branch, so it is not touched when there is
                // no content. Example: if only data.Lanes is set, the element gets one lanesDesc
                // child plus useSetId and origin, and isStandard only when origDesc.IsStandard is
                // true.
                if (resultRep.HasElements)
                {
                    resultRep.SetAttributeValue(_useSetIdAttrStr, origDesc.Id);
                    resultRep.SetAttributeValue(_originAttrStr, origDesc.Origin);
                    if (origDesc.IsStandard)
                    {
                        // The flag is written only when true, matching @init and the parser, where
                        // a missing attribute means not standard.
                        resultRep.SetAttributeValue(_standardFlagAttrStr, origDesc.IsStandard);
                    }
                }
                else
                {
                    resultRep = null;
                }
            }

            return resultRep;
        }

        /// <summary>
        /// Private method that does the common construction work.
        /// </summary>
        /// <param name="useDescSetElemRootName"></param>
        /// <param name="newId"></param>
        /// <param name="newOrigin"></param>
        /// <param name="isStandard"></param>
        /// <param name="uLanes"></param>
        private void @init(string useDescSetElemRootName, string newId, string newOrigin, bool isStandard, UsesAndLanesDescription uLanes)
        {                
            // The element is created first because the date-time attributes, the id, origin and
            // flag attributes, and the child elements are all attached to it.
            this.useDescSetElement = new XElement(useDescSetElemRootName);
            XDateTimeData xAddDateTime = new XDateTimeData();
            // The same XDateTimeData writes its attributes onto the element and is then linked to
            // this instance, so the XML and the data share one timestamp.
            xAddDateTime.SetAttributes(this.useDescSetElement);
            this.link(xAddDateTime);

            // Each value is both written as an attribute and stored in its base field, which keeps
            // the element and the data in agreement.
            this.useDescSetElement.SetAttributeValue(_useSetIdAttrStr, newId);
            this.id = newId;
            this.useDescSetElement.SetAttributeValue(_originAttrStr, newOrigin);
            this.origin = newOrigin;
            if (isStandard)
            {
                this.useDescSetElement.SetAttributeValue(_standardFlagAttrStr, isStandard);
            }
            this.standard = isStandard;

            // With a null uLanes, or one without LanesDesc, the element gets no lanesDesc child.
            // Parsing that element back through the XElement constructor would then throw.
            if (uLanes != null)
            {
                if (uLanes.LanesDesc != null)
                {
                    // Children are appended in the order lanes, uses, edit areas, winder areas.
                    // The parser looks them up by name, so the order does not affect reading.
                    XLanesDescData locLanesDescData = new XLanesDescData(_lanesDescElemString, uLanes.LanesDesc);
                    this.lanesDesc = locLanesDescData;
                    this.useDescSetElement.Add(locLanesDescData.XLanesElement);
                }
                if (uLanes.UsesDesc != null)
                {
                    XUsesDescData locUsesData = new XUsesDescData(_usesDescElemString, uLanes.UsesDesc);
                    this.usesDesc = locUsesData;
                    this.useDescSetElement.Add(locUsesData.UsesDescElement());
                }
                if (uLanes.EditAreasDesc != null)
                {
                    // Edit and winder areas use the same XUseAreasDescData type; only the element
                    // name passed in tells them apart, and the parser relies on that name.
                    XUseAreasDescData locEAreaesData = new XUseAreasDescData(_editUseAreasDescElemString, uLanes.EditAreasDesc);
                    this.editUseAreasDesc = locEAreaesData;
			        this.useDescSetElement.Add(locEAreaesData.XUseAreasElement());

                }
                if (uLanes.WinderAreasDesc != null)
                {
                    XUseAreasDescData locWAreaesData = new XUseAreasDescData(_winderUseAreasDescElemString, uLanes.WinderAreasDesc);
                    this.winderUseAreasDesc = locWAreaesData;
                    this.useDescSetElement.Add(locWAreaesData.XUseAreasElement());
                }

            }
        }

    }
}
