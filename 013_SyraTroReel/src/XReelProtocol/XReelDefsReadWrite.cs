using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using SyraTro.Logging;

namespace SyraTro.Reel.XReelProtocol
{
    #region xml serialization .Net Reel classes

    #region xml serialized Reel Protocol classes

    #region Reel Conversion Lane Length Information

    [System.Runtime.Serialization.DataContract]
    internal class XReelLanesLengthStats : ReelLanesLengthStats
    {
        internal XReelLanesLengthStats(XElement reelDefElem)
        {
            if (reelDefElem != null)
            {
                XAttribute allLenAttr = reelDefElem.Attribute(XReelName.RLAllLenAttrib);
                XAttribute activeLenAttr = reelDefElem.Attribute(XReelName.RLActiveLenAttrib);
                XAttribute inactiveLenAttr = reelDefElem.Attribute(XReelName.RLInactiveLenAttrib);
                XAttribute nbLanesAttr = reelDefElem.Attribute(XReelName.RLNbLanesAttrib);

                if (activeLenAttr != null)
                {
                    // Length figures are read only when the active length comes with either the
                    // inactive length or the total length; an active length on its own leaves
                    // lenDataValid false, and nothing about lengths is read.
                    if ((allLenAttr != null) || (inactiveLenAttr != null))
                    {
                        try
                        {
                            bool correctValue; // not used
                            activeLength = ReadWriteVals.readDoubleValue(activeLenAttr.Value, out correctValue);

                            // The inactive length wins over the total length when both attributes
                            // are present, so a total that disagrees with active plus inactive is
                            // ignored.
                            if (inactiveLenAttr != null)
                                inactiveLength = ReadWriteVals.readDoubleValue(inactiveLenAttr.Value, out correctValue);
                            else
                            {
                                if (allLenAttr != null)
                                    inactiveLength = ReadWriteVals.readDoubleValue(allLenAttr.Value, out correctValue) - activeLength;
                            }
                            // lenDataValid is set only after every read has succeeded, because a
                            // FormatException skips this line.
                            lenDataValid = true;
                        }
                        catch (FormatException exc)
                        {
                            // The attribute named in the message is the total-length one whenever
                            // it exists, even if the bad value came from another attribute.
                            string msg = "Wrong Format Of Reel Lane Length Info, Attribute = "
                                + (allLenAttr != null ? allLenAttr.Name.ToString() : inactiveLenAttr.Name.ToString())
                                + ", Value = " + activeLenAttr + ".";
                            throw new XReelProtocolException(msg, exc);
                        }
                    }
                }

                // The lane count is independent of the length figures and has its own validity
                // flag, so either group can be present without the other.
                if (nbLanesAttr != null)
                {
                    // The lane count is read outside the try block, so a FormatException from it
                    // is not turned into a protocol exception.
                    nbLanes = ReadWriteVals.readInt32Value(nbLanesAttr.Value);
                    laneDataValid = true;
                }
            }
        }

        /// <summary>
        /// This constructor copies the statistics from the base data and then writes them as
        /// attributes onto the given element. Only the side effect on the element matters here.
        /// </summary>
        internal XReelLanesLengthStats(XElement reelDefElement, ReelLanesLengthStats lengthStatsData)
            : base(lengthStatsData)
        {
            if (reelDefElement != null)
            {
                if (lenDataValid)
                {
                    // If active plus inactive is above the failure tolerance, the inactive length
                    // is written and the total can be rebuilt on read as active plus inactive.
                    // Otherwise the total length is written instead, so the reader gets its second
                    // attribute and still accepts the active length.
                    if ((activeLength + inactiveLength) > ReadWriteCoords.LargeFailEpsVal)
                    {
                        reelDefElement.SetAttributeValue(XReelName.RLInactiveLenAttrib, ReadWriteCoords.lenStringFromVal(inactiveLength));
                    }
                    else
                    {
                        reelDefElement.SetAttributeValue(XReelName.RLAllLenAttrib, ReadWriteCoords.lenStringFromVal(allLength));
                    }
                    // The active length is always written when the length data is valid, because
                    // the reader ignores the length figures without it.
                    reelDefElement.SetAttributeValue(XReelName.RLActiveLenAttrib, ReadWriteCoords.lenStringFromVal(activeLength));
                }

                if (laneDataValid)
                    reelDefElement.SetAttributeValue(XReelName.RLNbLanesAttrib, nbLanes);
            }
        }
    }

    #endregion

    #region Reel Processing Section definition

    /// <summary>
    /// XML serialized Reel Protcol Section Definition.
    /// </summary>
    [System.Runtime.Serialization.DataContract]
    [System.Runtime.Serialization.KnownType(typeof(XReelLanesLengthStats))]
    internal class XProtocolSectionDef : ProtocolSectionDef
    {
        /// <summary>
        /// Xml element containing the Protocol Section Definition.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute]
        private XElement protSectionDefElement;

        /// <summary>
        /// Build XML serialized Reel Protocol Section Definition from the given XML element
        /// </summary>
        /// <param name="protSectionDefElem">Xml Element containing the Protocol Section Definition.</param>
        public XProtocolSectionDef(XElement protSectionDefElem)
        {
            if (protSectionDefElem != null)
            {
                XAttribute protocolAttr = protSectionDefElem.Attribute(XReelName.RImgIdAttrib);
                XAttribute subProtocolAttr = protSectionDefElem.Attribute(XReelName.RSubImgIdAttrib);

                // The section id is required. A missing id stops the whole read with a protocol
                // exception, and the sub-protocol id below is optional.
                if (protocolAttr != null)
                    protocolId = protocolAttr.Value;
                else
                    throw new XOrderProtocolException("Missing Processing Protocol Section Id in Element "
                        + protSectionDefElem.Name.ToString() + ".");

                if (subProtocolAttr != null)
                    subProtocolId = subProtocolAttr.Value;

                // The length statistics are read from the same element as the ids, so their
                // attributes sit next to the section id attributes.
                XReelLanesLengthStats lengthStats = new XReelLanesLengthStats(protSectionDefElem);
                this.lengthStats = lengthStats;

                protSectionDefElement = protSectionDefElem;
            }
        }

        /// <summary>
        /// Build XML serialized Reel Protocol Section Definition from the given protocol info.
        /// </summary>
        /// <param name="protSectionDefElemName">Name used for XML Element wrapping the Protocol Section Definition.</param>
        /// <param name="prot">Protocol Section Definition Info.</param>
        public XProtocolSectionDef(string protSectionDefElemName, ProtocolSectionDef prot)
            : base(prot)
        {
            protSectionDefElement = new XElement(protSectionDefElemName);

            // Writing requires a non-empty protocol id; a null or empty id, or null protocol info,
            // raises a protocol exception instead of producing an element without an id.
            if ((prot != null) && (prot.ProtocolId != null) && (prot.ProtocolId != ""))
                protSectionDefElement.SetAttributeValue(XReelName.RImgIdAttrib, prot.ProtocolId);
            else
                throw new XOrderProtocolException("Missing Processing Protocol Section Id For Element "
                    + protSectionDefElemName + ".");

            // This line dereferences prot, which is safe here because a null prot has already
            // raised an exception above.
            if ((prot.SubProtocolId != null) && (prot.SubProtocolId != ""))
                protSectionDefElement.SetAttributeValue(XReelName.RSubImgIdAttrib, prot.SubProtocolId);

            if (prot.LengthStats != null)
            {
                // The instance is not kept. Its constructor writes the length attributes directly
                // onto protSectionDefElement.
                XReelLanesLengthStats lengthStats = new XReelLanesLengthStats(protSectionDefElement, prot.LengthStats);
            }
        }

        /// <summary>
        /// Gets the Protocol Section Definition Info.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute]
        public ProtocolSectionDef ProtocolSectionDefInfo
        {
            // This returns the same object viewed as its base type, not a copy, so later changes
            // to either view are shared.
            get
            {
                return this;
            }
            private set
            {
            }
        }

        /// <summary>
        /// Gets the Xml element containing the Protocol Section Definition.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute]
        public XElement XProtSectionDefElem
        {
            get
            {
                return protSectionDefElement;
            }
            private set
            {
            }
        }
    }

    #endregion

    #region Reel Processing Protocol Access

    /// <summary>
    /// XML serialized Reel Protcol Access.
    /// </summary>
    [System.Runtime.Serialization.DataContract]
    [System.Runtime.Serialization.KnownType(typeof(XProtocolSectionDef))]
    internal class XReelProtocolAccess : ReelProtocolAccess
    {
        /// <summary>
        /// Xml element containing the Protocol Access.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute]
        private XElement protAccessElement;

        /// <summary>
        /// Build XML serialized Reel Protocol Access from existing XML element.
        /// </summary>
        /// <param name="protAccessElem">Xml Element containing the Protocol Access.</param>
        public XReelProtocolAccess(XElement protAccessElem)
        {
            if (protAccessElem != null)
            {
                IEnumerable<XElement> allProtElem = protAccessElem.Elements(XReelName.RImg);

                // At least one section element is required; an access element without sections is
                // reported as a protocol error.
                if (allProtElem.Any())
                {
                    XProtocolSectionDef singleProt = null;
                    // Count() enumerates the sequence a second time, and the array is sized from
                    // that count so each section fills exactly one slot in document order.
                    sections = new ProtocolSectionDef[allProtElem.Count()];
                    int i = 0;

                    foreach (var protElem in allProtElem)
                    {
                        singleProt = new XProtocolSectionDef(protElem);
                        sections[i] = singleProt.ProtocolSectionDefInfo;
                        i += 1;
                    }
                }
                else
                    throw new XOrderProtocolException("Missing Processing Sections in Element "
                        + protAccessElem.Name.ToString() + ".");

                protAccessElement = protAccessElem;
            }
        }

        /// <summary>
        /// Build XML serialized Reel Protocol Access from Protocol Access info.
        /// </summary>
        /// <param name="protAccessElemName">Name used for XML Element wrapping the Protocol Access.</param>
        /// <param name="prot">Protocol Access Info.</param>
        public XReelProtocolAccess(string protAccessElemName, ReelProtocolAccess prot)
            : base(prot)
        {
            protAccessElement = new XElement(protAccessElemName);
            XProtocolSectionDef singleDef = null;

            // Every section is written under the same element name as the reader expects. A
            // section with a missing id throws here and aborts the whole write.
            for (int i = 0; (i < prot.NbSections); i += 1)
            {
                singleDef = new XProtocolSectionDef(XReelName.RImg, prot.Sections[i]);
                protAccessElement.Add(singleDef.XProtSectionDefElem);
            }
        }

        /// <summary>
        /// Gets the Reel Protocol Access Info.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute]
        public ReelProtocolAccess ProtocolAccessInfo
        {
            get
            {
                return this;
            }
            private set
            {
            }
        }

        /// <summary>
        /// Gets the Xml Element containing the Protocol Access.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute]
        public System.Xml.Linq.XElement XProtAccessElem
        {
            get
            {
                return protAccessElement;
            }
            private set
            {
            }
        }
    }

    #endregion

    #region Reel Cut Element Definitions

    /// <summary>
    /// Reel Cut Definition of based on XML format
    /// </summary>
    internal class XReelCutElemDef : ReelCutElemDef
    {
        /// <summary>Xml element containing the Cut Element Defintion.</summary>
        private XElement cutDefElement;

        /// <summary>Construct a new Cut Element Definition by extracting the information
        /// from the given XML element.</summary>
        /// <param name="cutDefElem">Xml element containing the Cut Element Defintion.</param>
        public XReelCutElemDef(XElement cutDefElem)
        {
            if (cutDefElem != null)
            {
                XAttribute idAttr = cutDefElem.Attribute(XReelName.RCutID);

                // The id is cast to ushort without a range check, so values outside 0..65535 wrap
                // around. A missing id leaves nb at its default.
                if (idAttr != null)
                    nb = (ushort)ReadWriteVals.readInt32Value(idAttr.Value);
            }

            // The element is kept even when it is null, so callers can get a null element back.
            cutDefElement = cutDefElem;
        }

        /// <summary>
        /// Construct new XML Cut Element Definition based on the given information.
        /// </summary>
        /// <param name="cutDefElemName">Wrapping element name.</param>
        /// <param name="newDef">New cut definition.</param>
        public XReelCutElemDef(string cutDefElemName, ReelCutElemDef newDef)
            : base(newDef)
        {
            // A definition whose number is not positive gets no element, and XReelCutDefElem then
            // returns null for it.
            if (nb > 0)
            {
                // Create Wrapping Definition element
                cutDefElement = new XElement(cutDefElemName);
                cutDefElement.SetAttributeValue(XReelName.RCutID, nb);
            }
        }

        /// <summary>
        /// Gets the Reel Cut Element Definition Info.
        /// </summary>
        public ReelCutElemDef ReelCutDefInfo
        {
            get
            {
                return this;
            }
        }

        /// <summary>
        /// Gets the Xml Elements containing the Reel Cut Element Definition.
        /// </summary>
        public XElement XReelCutDefElem
        {
            get
            {
                return cutDefElement;
            }
        }
    }

    /// <summary>
    /// Hold a set of reel cut element definitions organized in XML format.
    /// </summary>
    internal class XReelCutElemDefSet : ReelCutElemDefSet
    {
        /// <summary>The list of XML elements each one of which is reel cut element definition.</summary>
        private List<XElement> listOfElems;

        internal XReelCutElemDefSet(string elemsName, ReelCutElemDefSet reelCutDef)
            : base(reelCutDef)
        {
            if ((reelCutElemDefs != null) && (reelCutElemDefs.Any()))
            {
                listOfElems = new List<XElement>();

                foreach (var curDef in reelCutElemDefs)
                {
                    var singleXCutDef = new XReelCutElemDef(elemsName, curDef);
                    // The element may be null for a definition with no positive number, and that
                    // null is still added to the list.
                    listOfElems.Add(singleXCutDef.XReelCutDefElem);
                }
            }
        }

        /// <summary>
        /// Construct a new set of reel cut element definitions based on the given XML elements.
        /// </summary>
        /// <param name="defElems">XML elements each one of which is reel cut element definition.</param>
        internal XReelCutElemDefSet(IEnumerable<XElement> defElems)
        {
            if (defElems != null)
            {
                // With no elements, listOfElems stays null, and GetXElements then returns null
                // instead of an empty list.
                if (defElems.Any())
                {
                    listOfElems = new List<XElement>();

                    foreach (var elem in defElems)
                    {
                        XReelCutElemDef reelCutdDef = new XReelCutElemDef(elem);
                        // The cut definitions are added to the list inherited from the base class,
                        // so that list must already exist when this constructor runs.
                        reelCutElemDefs.Add(reelCutdDef.ReelCutDefInfo);
                        listOfElems.Add(reelCutdDef.XReelCutDefElem);
                    }
                }
            }
        }

        /// <summary>Gets the Reel Cut Element Defition Set.</summary>
        internal ReelCutElemDefSet ReelCutElemDefSetInfo
        {
            get
            {
                return this;
            }
        }

        /// <summary>
        /// Gets the Reel Cut Element Definitions.
        /// </summary>
        /// <returns>XML elements each one of which is reel cut element definition.</returns>
        internal List<XElement> GetXElements()
        {
            return listOfElems;
        }
    }

    /// <summary>
    /// Hold info Reel Cut Pattern in XML format.
    /// </summary>
    internal class XReelCutPattern : ReelCutPattern
    {
        /// <summary>The XML element that Reel Cut Pattern Info is part of.</summary>
        private XElement cutPatternElement;

        /// <summary>
        /// Construct a new Reel Cut Pattern Info from the given XML element.
        /// </summary>
        /// <param name="cutPatternElem">XML element that Reel Cut Pattern Info is part of.</param>
        public XReelCutPattern(XElement cutPatternElem)
        {
            if (cutPatternElem != null)
            {
                XDateTimeData dateTimeData = new XDateTimeData(cutPatternElem);
                link(dateTimeData);

                XAttribute idAttr = cutPatternElem.Attribute(XReelName.RCutPattId);

                // The pattern id is required. Origin, length demand and applicable steps are
                // optional, and a missing id mode falls back to the default value.
                if (idAttr != null)
                    id = idAttr.Value;
                else
                    throw new XOrderProtocolException("Cut Pattern ID Value Missing On XML Element Tag = "
                        + cutPatternElem.Name.ToString() + ".");

                XAttribute originAttr = cutPatternElem.Attribute(XReelName.ROriginAttrib);

                if (originAttr != null)
                    origin = originAttr.Value;

                XAttribute idModeAttr = cutPatternElem.Attribute(XReelName.RCutIdModeAttrib);

                if (idModeAttr != null)
                    idMode = idModeAttr.Value;
                else
                    idMode = XReelName.RCutIdModeDefaultVal;

                XAttribute lenDemAttr = cutPatternElem.Attribute(XReelName.RCutLenDemandAttrib);

                if (lenDemAttr != null)
                {
                    try
                    {
                        bool correctValue; // not used
                        lengthDemand = ReadWriteVals.readDoubleValue(lenDemAttr.Value, out correctValue);
                    }
                    catch (FormatException exc)
                    {
                        throw new XOrderProtocolException("Wrong Value For Cut Pattern Length Demand Attribute Tag = "
                            + cutPatternElem.Name.ToString() + ".", exc);
                    }
                }

                XAttribute idsToApplyAttr = cutPatternElem.Attribute(XReelName.RCutStepIdsToApply);

                if (idsToApplyAttr != null)
                {
                    try
                    {
                        // Empty entries are removed, so the trailing separator that the writer
                        // appends does not produce an empty step id. Split itself does not throw
                        // FormatException.
                        var idsVals = idsToApplyAttr.Value.Split((new string[] { ReadWriteVals.strStepListSep }), StringSplitOptions.RemoveEmptyEntries);

                        if (idsVals != null)
                            stepIdsToApply = idsVals.ToList();
                    }
                    catch (FormatException exc)
                    {
                        throw new XOrderProtocolException("Wrong Value For Cut Pattern Applicable Steps Attribute Tag = "
                            + cutPatternElem.Name.ToString() + ".", exc);
                    }
                }

                // Each cut definition is read from a direct child element, and all of them are
                // collected into one definition set.
                IEnumerable<XElement> reelCutDefElems = cutPatternElem.Elements(XReelName.RCuts);

                if (reelCutDefElems != null)
                {
                    if (reelCutDefElems.Any())
                    {
                        var allCuts = new XReelCutElemDefSet(reelCutDefElems);
                        reelCutDef = allCuts.ReelCutElemDefSetInfo;
                    }
                }

                cutPatternElement = cutPatternElem;
            }
        }

        /// <summary>Construct a new Reel Cut Pattern Info XML element based on given Reel Cut Patern Info.
        /// </summary>
        /// <param name="cutPatternElemName">XML element name that contains the Reel Cut Pattern Info.</param>
        /// <param name="cutPattern">Reel Cut Pattern being built.</param>
        public XReelCutPattern(string cutPatternElemName, ReelCutPattern cutPattern)
            : base(cutPattern)
        {
            cutPatternElement = new XElement(cutPatternElemName);
            // The id is written without a check, unlike the reader, which requires it.
            cutPatternElement.SetAttributeValue(XReelName.RCutPattId, id);

            if ((origin != null) && (origin != ""))
                cutPatternElement.SetAttributeValue(XReelName.ROriginAttrib, origin);

            if ((idMode != null) && (idMode != ""))
                cutPatternElement.SetAttributeValue(XReelName.RCutIdModeAttrib, idMode);

            // A length demand at or below the small failure tolerance is treated as absent and is
            // not written.
            if (lengthDemand > ReadWriteCoords.SmallFailEpsVal)
                cutPatternElement.SetAttributeValue(XReelName.RCutLenDemandAttrib, ReadWriteCoords.lenStringFromVal(lengthDemand));

            // Apply date time information associated with given cut pattern
            XDateTimeData dateTimeData = new XDateTimeData(this);
            dateTimeData.SetAttributes(cutPatternElement);

            if (stepIdsToApply != null)
            {
                string listOfStepIds = "";

                foreach (var singleStepId in stepIdsToApply)
                {
                    // Every step id is followed by the separator, including the last one. For
                    // example, steps A and B are written as "A", separator, "B", separator, and
                    // the reader drops the resulting empty entry.
                    listOfStepIds = listOfStepIds + singleStepId + ReadWriteVals.strStepListSep;
                }

                // When the step list exists but is empty, the attribute is still written, with an
                // empty value.
                cutPatternElement.SetAttributeValue(XReelName.RCutStepIdsToApply, listOfStepIds);
            }

            if (reelCutDef != null)
            {
                var allCuts = new XReelCutElemDefSet(XReelName.RCuts, reelCutDef);
                var cutElems = allCuts.GetXElements();

                if (cutElems != null)
                {
                    foreach (var elem in cutElems)
                        cutPatternElement.Add(elem);
                }
            }
        }

        /// <summary>
        /// Gets the Reel Cut Pattern Info XML element.
        /// </summary>
        public XElement XCutPatternElem
        {
            get
            {
                return cutPatternElement;
            }
        }

        /// <summary>
        /// Gets the Reel Cut Pattern Info.
        /// </summary>
        public ReelCutPattern ReelCutPatternInfo
        {
            get
            {
                return this;
            }
        }
    }

    /// <summary>
    /// Hold all Reel Cut Pattern Sets in XML format.
    /// </summary>
    internal class XReelCutPatterns : ReelCutPatterns
    {
        /// <summary>The XML element that Reel Cut Pattern Sets is part of.</summary>
        private XElement cutPatternsElement;

        /// <summary>
        /// Construct a new Reel Cut Pattern Sets based on the given XML element.
        /// </summary>
        /// <param name="cutPatternsElem">XML element that Reel Cut Pattern Sets are part of.</param>
        /// <param name="data">Reel cut patterns.</param>
        internal XReelCutPatterns(XElement cutPatternsElem, ReelCutPatterns data)
            : base(data)
        {
            cutPatternsElement = cutPatternsElem;
        }

        /// <summary>
        /// Construct a new Reel Cut Pattern Sets based on the given XML element.
        /// </summary>
        /// <param name="cutPatternsElem">XML element that Reel Cut Pattern Sets are part of.</param>
        public XReelCutPatterns(XElement cutPatternsElem)
        {
            if (cutPatternsElem != null)
            {
                IEnumerable<XElement> cutPatternElements = cutPatternsElem.Elements(XReelName.RCutPattern);

                if (cutPatternElements != null)
                {
                    // At least one cut pattern element is required. The element is stored and the
                    // constructor returns early only on success, so falling through always raises
                    // the protocol exception.
                    if (cutPatternElements.Any())
                    {
                        foreach (var elem in cutPatternElements)
                        {
                            XReelCutPattern reelCutPattern = new XReelCutPattern(elem);
                            cutPatternSets.Add(reelCutPattern.ReelCutPatternInfo);
                        }

                        this.cutPatternsElement = cutPatternsElem;
                        return;
                    }
                }

                throw new XOrderProtocolException("Missing Reel Cut Pattern Info on XML Element Tag = "
                    + cutPatternsElem.Name.ToString() + ".");
            }
        }

        /// <summary>
        /// Construct new set of Reel Cut Pattern Sets based on the given XML element name.
        /// </summary>
        /// <param name="cutPatternsElemName">Name of XML element containing Reel Cut Pattern Sets.</param>
        public XReelCutPatterns(string cutPatternsElemName)
        {
            // This starts an empty container. Patterns are added later through Extend.
            cutPatternsElement = new XElement(cutPatternsElemName);
        }

        /// <summary>
        /// Gets the Reel Cut Pattern Sets information.
        /// </summary>
        public ReelCutPatterns ReelCutPatternsInfo
        {
            get
            {
                return this;
            }
            private set
            {
            }
        }

        /// <summary>
        /// Gets the XML element that contains the Reel Cut Pattern Sets.
        /// </summary>
        public XElement XReelCutPatternsElem
        {
            get
            {
                return cutPatternsElement;
            }
            private set
            {
            }
        }

        /// <summary>
        /// Extend the information about reel cut patterns by adding the given
        /// cut pattern.
        /// </summary>
        /// <param name="cutPattern">Cut pattern that might be extended to the cut patterns.</param>
        /// <returns>True if the given patterns is extended, false otherwise.</returns>
        public bool Extend(ReelCutPattern cutPattern)
        {
            // The pattern is added both to the data list and to the XML element, so the two stay
            // in step.
            XReelCutPattern reelCutPat = new XReelCutPattern(XReelName.RCutPattern, cutPattern);
            cutPatternSets.Add(reelCutPat.ReelCutPatternInfo);

            IEnumerable<XElement> cutPatternElements = cutPatternsElement.Elements(XReelName.RCutPattern);

            // A new pattern goes after the last existing pattern element, or first in the
            // container when there is none, which keeps patterns grouped in insertion order ahead
            // of any other child elements.
            if ((cutPatternElements != null) && cutPatternElements.Any())
                cutPatternElements.ToList().Last().AddAfterSelf(reelCutPat.XCutPatternElem);
            else
                cutPatternsElement.AddFirst(reelCutPat.XCutPatternElem);

            // This method always returns true, and errors surface as exceptions from building the
            // pattern element.
            return true;
        }
    }

    #endregion

    #region Processing Protocol Markers definition

    /// <summary>
    /// Build Marker Defintion Class from xml format
    /// </summary>
    [System.Runtime.Serialization.DataContract]
    internal class XMarkerDefClass : MarkerDefClass
    {
        public XMarkerDefClass(XElement defClassElem)
        {
            // defClassElem is dereferenced without a null check; callers pass only elements
            // already found in the document.
            XAttribute colorAttr = defClassElem.Attribute(XReelName.RVisColor);

            if (colorAttr != null)
            {
                visColor = ReadWriteColors.read3ColorValue(colorAttr.Value);
            }

            XAttribute typeAttr = defClassElem.Attribute(XReelName.RMarkerType);

            if (typeAttr != null)
            {
                // An unknown marker type falls back to the common type, while a missing attribute
                // leaves the field at its default.
                if (!Enum.TryParse<MarkerType>(typeAttr.Value, out mType))
                    mType = MarkerType.MTYPE_Common;
            }

            XAttribute statusAttr = defClassElem.Attribute(XReelName.RActivateStatus);

            if (statusAttr != null)
            {
                // An unknown activation status falls back to discarded, while a missing attribute
                // leaves the field at its default.
                if (!Enum.TryParse<MarkerStatusType>(statusAttr.Value, out activateStatus))
                    activateStatus = MarkerStatusType.MKS_Discarded;
            }
        }
    }

    /// <summary>
    /// Build Marker Definition Class Set from xml format
    /// </summary>
    [System.Runtime.Serialization.DataContract]
    internal class XMarkersClassDefinition : MarkersClassDefinition
    {
        [System.Runtime.Serialization.DataMemberAttribute]
        private XElement defClassDefElement;

        internal XMarkersClassDefinition(XElement elem, MarkersClassDefinition data)
            : base(data)
        {
            defClassDefElement = elem;
        }

        public XMarkersClassDefinition(XElement defClassDefElem)
        {
            if (defClassDefElem != null)
            {
                string classKey = "";
                IEnumerable<XElement> allClassDefs = defClassDefElem.Elements(XReelName.RMarkerDefClass);

                if (allClassDefs.Any())
                {
                    XMarkerDefClass singleClass;

                    foreach (var classDef in allClassDefs)
                    {
                        // Classes are keyed by the origin attribute, and a definition without it
                        // is skipped without a warning.
                        var classNameAttr = classDef.Attribute(XReelName.ROrigin);
                        // Buid the xml marker definition class only if there is an id value
                        // In case there is several definition of the same class, use the first definition and do not overwrite it.
                        if (classNameAttr != null)
                        {
                            classKey = classNameAttr.Value;
                            if (!allDefClasses.ContainsKey(classKey))
                            {
                                singleClass = new XMarkerDefClass(classDef);
                                allDefClasses.Add(classKey, singleClass);
                            }
                            else
                                Log.Save(Log.LogType.ALL, Log.LogLevel.WARN, this, "XMarkersClassDefinition", "Two Marker Class Definitions Given For " + classKey + " Skip the Second One.");
                        }
                    }
                }
                else
                    Log.Save(Log.LogType.ALL, Log.LogLevel.WARN, this, "XMarkersClassDefinition", "No Marker Class Definition Was Given.");
            }
            // The element is stored even when it is null, and GetReportElem then wraps a null
            // element.
            this.defClassDefElement = defClassDefElem;
        }

        internal override ReportElement GetReportElem()
        {
            return new ReportElement(defClassDefElement);
        }
    }

    /// <summary>
    /// Reel Inspection Marker Cliched Image Section on XML Definition
    /// </summary>
    [System.Runtime.Serialization.DataContract]
    internal class XMarkerImgSectionData : MarkerImgSectionData
    {
        /// <summary> XML element containing the clipped image definition</summary>
        [System.Runtime.Serialization.DataMemberAttribute]
        private XElement clipImgElement;

        internal XMarkerImgSectionData(XElement cImgElem, string protDir)
        {
            if (cImgElem != null)
            {
                // The directory of the protocol is passed along with the element so that the
                // clipped image data can be read relative to it.
                XClipImageData xImgData = new XClipImageData(cImgElem, protDir);
                this.imageInfo = xImgData;

                clipImgElement = cImgElem;
            }
        }

        internal override ReportElement GetReportElem()
        {
            return new ReportElement(clipImgElement);
        }
    }
    #endregion

    #endregion

    #endregion
}
