/*
 * Converts use area descriptions between reel protocol XML and their data objects, in both
 * directions. XUseAreasDescData holds one UseArea child per area id, and
 * XIndividualUseAreaDescData handles each child. An individual child is written with either a
 * Section rectangle or a comma-separated UseLaneIds list, plus a NumImagesCollected count, and the
 * same attributes are read back. The data-to-XML constructors build new elements from base data,
 * while the XML-to-data constructors keep the parsed element. The static GetReportElem methods
 * build report elements from separate use area data, keeping only valid areas with their adapted
 * sections.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.Runtime.Serialization;

namespace SyraTro.Reel.XReelProtocol
{
    [DataContract]
    internal class XIndividualUseAreaDescData : IndividualUseAreaDescData
    {
        [DataMember]
        XElement useAreaElement;

        /// <summary>
        /// Builds a fresh element from copied data; callers choose both the element name and the
        /// name of the id attribute.
        /// </summary>
        public XIndividualUseAreaDescData(string useAreaDefElemName, string idElName, string id, IndividualUseAreaDescData newUseAreaDef)
            : base(newUseAreaDef)
        {
            useAreaElement = new XElement(useAreaDefElemName);
            useAreaElement.SetAttributeValue(idElName, id);
            // Section is written only when there are no use ids; when ids are present, the
            // UseLaneIds list replaces it.
            if (useIds == null)
            {
                useAreaElement.SetAttributeValue("Section", ReadWriteCoords.coordsStringFromRect(Section));
            }
            else
            {
                // Joins the ids with commas and puts none after the last, so ids {"A","B","C"}
                // give "A,B,C".
                string useIdsString = "";
                for (int i = 0; i < useIds.Length; i += 1)
                {
                    useIdsString += useIds[i];
                    if( i < (useIds.Length - 1))
                    {
                        useIdsString += ",";
                    }
                }
                useAreaElement.SetAttributeValue("UseLaneIds", useIdsString);
            }
            // Written in both cases, so the parser can read it back.
            useAreaElement.SetAttributeValue("NumImagesCollected", nbCollected);
        }

        public XIndividualUseAreaDescData(XElement useAreaElem)
        {
            if (useAreaElem != null)
            {
                // handle the non-essential info - robustness principle - this is optional
                nbCollected = 0;
                // The count defaults to zero when the attribute is missing; TryParse also leaves
                // zero when the text is not a valid uint, for example "-3".
                XAttribute nbCollectedAttrib = useAreaElem.Attribute("NumImagesCollected");
                if (nbCollectedAttrib != null)
                {
                    try
                    {
                        // error masking
                        uint.TryParse(nbCollectedAttrib.Value, out nbCollected);
                    }
                    catch (Exception ex)
                    {
                        WriteProtocolLogs.WriteExceptionMessage("This is confusing. Make sure number collected is uint.", ex.ToString());
                        nbCollected = 0;
                    }
                }

                // Section and UseLaneIds are both optional and read independently, so an element
                // may carry either, both, or neither.
                XAttribute sectAttrib = useAreaElem.Attribute("Section");
                if (sectAttrib != null)
                {
                    try
                    {
                        // The parsed rectangle goes through Init, and a format error from the
                        // coordinate reader gets the element name added before it is rethrown.
                        Init(ReadWriteCoords.rectFromCoords(sectAttrib.Value));
                    }
                    catch (ReelDataException rde)
                    {
                        rde.Data.Add("If present " + useAreaElem.Name.ToString() + " must be of proper format", "...");
                        throw rde;
                    }
                }

                XAttribute uslIdsAttrib = useAreaElem.Attribute("UseLaneIds");
                if (uslIdsAttrib != null)
                {
                    // Splitting on commas keeps empty entries, so "A,,B" gives three ids with an
                    // empty one in the middle.
                    useIds = uslIdsAttrib.Value.Split(new char[] { ',' });
                    if (useIds.Length == 0)
                    {
                        throw new XReelProtocolException("If present UseLaneIds must have at least one id in the list");
                    }
                }
                useAreaElement = useAreaElem;
            }
        }

        internal XElement UseAreaElem()
        {
            return useAreaElement;
        }

        internal static ReportElement GetReportElem(UseAreaDefData useArea, string elName)
        {
            ReportElement reportElem = null;
            if (useArea != null)
            {
                // An area that is null or fails IsValid gives null, so callers must check the
                // result before adding it.
                if (useArea.IsValid())
                {
                    reportElem = new ReportElement(elName);
                    // The report uses the adapted section rather than the raw one.
                    reportElem.SetAttributeValue("Section", ReadWriteCoords.coordsStringFromRect(useArea.AdaptedSection()));
                }
            }
            return reportElem;
        }
    }

    [DataContract]
    [KnownType(typeof(XIndividualUseAreaDescData))]
    internal class XUseAreasDescData : UseAreasDescData
    {
        [DataMember]
        XElement useAreasDescElement;

        public XUseAreasDescData(string rootElName, UseAreasDescData newUseAreas)
            : base(newUseAreas)
        {
            useAreasDescElement = new XElement(rootElName);
            XIndividualUseAreaDescData xUseArea;
            // Adds one UseArea child per dictionary entry, with the dictionary key as its Id
            // attribute.
            Dictionary<string, IndividualUseAreaDescData> useAreasDescForUpdate = UseAreasDesc;
            foreach (var useId in useAreasDescForUpdate.Keys)
            {
                xUseArea = new XIndividualUseAreaDescData("UseArea", "Id", useId, useAreasDescForUpdate[useId]);
                useAreasDescElement.Add(xUseArea.UseAreaElem());
            }
        }

        public XUseAreasDescData(XElement useAreasRootElem)
        {
            if (useAreasRootElem != null)
            {
                IEnumerable<XElement> useAreaDescElems = useAreasRootElem.Elements("UseArea");
                if (useAreaDescElems.Any())
                {
                    string useAreaId = "";
                    XIndividualUseAreaDescData xUseAreaDesc;
                    foreach (var useAreaDescElem in useAreaDescElems)
                    {
                        // The Id is read here because the individual parser does not read it; it
                        // becomes the key of the entry.
                        XAttribute idAttrib = useAreaDescElem.Attribute("Id");
                        if (idAttrib != null)
                        {
                            useAreaId = idAttrib.Value;
                        }
                        else
                        {
                            throw new XReelProtocolException("Id attribute required in UseArea.");
                        }
                        try
                        {
                            xUseAreaDesc = new XIndividualUseAreaDescData(useAreaDescElem);
                            useAreasDesc.Add(useAreaId, xUseAreaDesc);
                        }
                        catch (XReelProtocolException xpe)
                        {
                            // The area id is included so a failure can be traced to a single
                            // UseArea.
                            xpe.Data.Add("Failed making " + useAreasRootElem.Name.ToString() + " use area for: " + useAreaId + ".", "...");
                            throw xpe;
                        }
                    }
                }
                else
                {
                    throw new XReelProtocolException("Required " + useAreasRootElem.Name.ToString() + " info missing.");
                }
                useAreasDescElement = useAreasRootElem;
            }
        }

        public XElement XUseAreasElement()
        {
            return useAreasDescElement;
        }

        internal static ReportElement GetReportElem(UseAreasData useAreas, string elName)
        {
            ReportElement reportElem = new ReportElement(elName);
            ReportElement reportElem2;

            if (useAreas != null)
            {

                foreach (var useAreaKV in useAreas.UseAreas)
                {
                    reportElem2 = XIndividualUseAreaDescData.GetReportElem(useAreaKV.Value, "UseArea");
                    if (reportElem2 != null)
                    {
                        reportElem2.SetAttributeValue("Id", useAreaKV.Key);
                        reportElem.Add(reportElem2);
                    }
                }

            }
            // Returns null instead of an empty element when no area produced a report, for example
            // when useAreas is null or every area is invalid.
            return (reportElem.HasElements) ? reportElem : null;
        }
    }
}
