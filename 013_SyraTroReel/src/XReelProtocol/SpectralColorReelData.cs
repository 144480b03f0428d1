/*
 * Turns spectral colour and ICM inspection elements of reel protocol XML into data objects built
 * on shared base classes, and can rebuild report elements from them later. Each constructor reads
 * its XElement, sets the inherited fields, and often keeps the element so GetReportElem can start
 * from the original XML. Nesting follows the XML: a position holds fields keyed by id, a field
 * holds versions keyed by id, and a field reference holds referenceParameters ranges. Missing
 * required attributes or children throw XReelProtocolException. A null element leaves the object
 * at its defaults. Report builders skip children that return null and return null themselves when
 * nothing is left.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Windows;
using System.Xml.Linq;

namespace SyraTro.Reel.XReelProtocol
{
    /*********************************************************************************************/

    using XMeasure=XCommon.XMeasureNames;
    using XEditOp=XCommon.XEditOperationNames;

    /// <summary>
    /// One spectral colour setting read from a "setting" element; the KnownType lets the
    /// DataContract serializer handle the XFormatDateTimeData objects stored in start and end.
    /// </summary>
    [DataContract]
    [KnownType(typeof(XFormatDateTimeData))]
    class XSpectralColorSettingsData : SpectralColorSettingsData
    {
        /// <summary>
        /// Kept so the report can reproduce the source XML; marked DataMember so it survives
        /// serialization together with the parsed values.
        /// </summary>
        [DataMember]
        private XElement settingElem;
        /// <summary>
        /// With a null element nothing is assigned, so every field, settingElem included, keeps its
        /// default.
        /// </summary>
        public XSpectralColorSettingsData(XElement setElem)
        {
            if (setElem != null)
            {
                XAttribute methodAttr = setElem.Attribute("method");
                XAttribute observerAttr = setElem.Attribute("observer");
                XAttribute weightAttr = setElem.Attribute("weight");
                XAttribute lightAttr = setElem.Attribute("light");
                XAttribute backsideAttr = setElem.Attribute("backside");
                XAttribute dmeastypeAttr = setElem.Attribute("dmeastype");
                XAttribute opmeasAttr = setElem.Attribute("opmeas");
                // All seven attributes must be present, even when empty; if any one is missing, no
                // field is assigned and the constructor throws the "missing required attributes"
                // exception.
                if (methodAttr != null && observerAttr != null && weightAttr != null && lightAttr != null && backsideAttr != null && dmeastypeAttr != null  && opmeasAttr != null)
                {
                    // Any exception raised while assigning the values is rethrown as
                    // XReelProtocolException, naming the element and keeping the original as the
                    // inner exception.
                    try
                    {
                        method = methodAttr.Value;
                        observer = observerAttr.Value;
                        weight = weightAttr.Value;
                        light = lightAttr.Value;
                        backside = backsideAttr.Value;
                        dmeastype = dmeastypeAttr.Value;
                        // The comparison is exact and case-sensitive. For example, opmeas="Tfield"
                        // or opmeas="" give the TField constant, "TWeight" gives the TWeight
                        // constant, and a value such as "TField" reaches the last branch
                        // unchanged.
                        if (opmeasAttr.Value == "Tfield" || opmeasAttr.Value == "")
                        {
                            opmeas = XMeasure.SpectralColorOpmeasTField;
                        }
                        else if (opmeasAttr.Value == "TWeight")
                        {
                            opmeas = XMeasure.SpectralColorOpmeasTWeight;
                        }
                        else
                        {
                            opmeas = opmeasAttr.Value;//should never get here if XML is validated
                        }
                    }
                    catch(Exception e)
                    {
                        throw new XReelProtocolException("Inspection conversion error in " + setElem.Name.ToString() + " element", e);
                    }
                }
                else
                {
                    throw new XReelProtocolException("Inspection missing required attributes in " + setElem.Name.ToString() + " element");
                }
                // The start is read from the setting element itself; its date and time are expected
                // and it describes the largest format, as for the other sample modules.
                XFormatDateTimeData startEndTime = new XFormatDateTimeData(setElem, true, true);
                // Start and end are both taken from this single element, so a setting covers one
                // point in time rather than a span.
                start = startEndTime;
                end = new XFormatDateTimeData(startEndTime);
                // Assigned only after parsing succeeded; on any throw the object is never
                // returned.
                settingElem = setElem;
            }
        }
        /// <summary>
        /// Starts from the stored setting XML and adds the start date-time through the base class
        /// helper.
        /// </summary>
        internal override ReportElement GetReportElem()
        {
            ReportElement ret = new ReportElement(settingElem);
            AddStartToReportElem(ret);
            return ret;
        }
    }

    /*********************************************************************************************/

    [DataContract]
    [KnownType(typeof(XSpectralColorSettingsData))]
    class XSpectralColorSettingsListData : SpectralColorSettingsListData
    {
        /// <summary>
        /// Each "setting" child becomes one settings object in document order. Without children the
        /// list field is not assigned here.
        /// </summary>
        public XSpectralColorSettingsListData(XElement settingsElement)
        {
            if (settingsElement != null)
            {
                IEnumerable<XElement> settingsEnum = settingsElement.Elements("setting");
                if (settingsEnum != null)
                {
                    if (settingsEnum.Any())
                    {
                        settingsValidList = new List<SpectralColorSettingsData>();
                        // An exception from any one setting propagates, so a single bad setting
                        // stops the whole list.
                        foreach (XElement setElem in settingsEnum)
                        {
                            XSpectralColorSettingsData temp = new XSpectralColorSettingsData(setElem);
                            settingsValidList.Add(temp);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Children that return null are dropped. The rest are sorted with
        /// ReportElementFormatComparer and wrapped in a new element named elName.
        /// </summary>
        internal override ReportElement GetReportElem(string elName)
        {
            ReportElement ret = null;
            if (settingsValidList != null)
            {
                List<ReportElement> sorter = new List<ReportElement>();
                foreach (SpectralColorSettingsData set in settingsValidList)
                {
                    ReportElement settingRepElem = set.GetReportElem();
                    if (settingRepElem != null)
                    {
                        sorter.Add(settingRepElem);
                    }
                }
                // With no usable children the result is null rather than an empty wrapper. For
                // example, with two settings where one yields null, the wrapper holds one child.
                if (sorter.Any())
                {
                    ret = new ReportElement(elName);
                    sorter.Sort(new ReportElementFormatComparer());
                    foreach (ReportElement set in sorter)
                    {
                        ret.Add(set);
                    }
                }
            }
            return ret;
        }
    }

    /*********************************************************************************************/

    [DataContract]
    class XSpectralColorReferenceImages : InspectionReferenceImages
    {
        [DataMember]
        private XElement referenceImgsElement;
        /// <summary>
        /// Wraps already-built image data through the base constructor and attaches the matching
        /// XML so reports can still be produced.
        /// </summary>
        internal XSpectralColorReferenceImages(XElement elem, InspectionReferenceImages data)
            : base(data)
        {
            referenceImgsElement = elem;
        }
        /// <summary>
        /// Each "image" child must carry only an id attribute and a non-empty text path. A
        /// reference element with no image children is rejected.
        /// </summary>
        public XSpectralColorReferenceImages(XElement referenceImgsElem, string protocolPath)
        {
            if (referenceImgsElem != null)
            {
                string labString = "";
                string pathString = "";
                IEnumerable<XElement> imageEnum = referenceImgsElem.Elements("image");
                if (imageEnum.Any())
                {
                    foreach (XElement imageElem in imageEnum)
                    {
                        XAttribute labAttr = imageElem.Attribute("id");
                        // The attribute count must be exactly one and that one must be id. For
                        // example, an image with id plus any second attribute throws.
                        if (imageElem.Attributes().Count() == 1 && labAttr != null)
                        {
                            labString = labAttr.Value;
                        }
                        else
                        {
                            throw new XReelProtocolException("Invalid attributes in reference image element");
                        }
                        pathString = imageElem.Value;
                        // Only a text value of exactly "" is rejected here; text made only of
                        // whitespace passes this check.
                        if (pathString == "")
                        {
                            throw new XReelProtocolException("Empty image path in reference image element");
                        }
                        // The id becomes the key. The protocolPath is passed to ImageLocData along
                        // with the path text.
                        refImgs.Add(labString, new ImageLocData(pathString, protocolPath));
                    }
                }
                else
                {
                    throw new XReelProtocolException("Missing image elements in " + referenceImgsElem.Name.ToString() + " element");
                }
                referenceImgsElement = referenceImgsElem;
            }
        }
        /// <summary>
        /// The report reuses the stored reference images XML as it stands.
        /// </summary>
        internal override ReportElement GetReportElem()
        {
            return new ReportElement(referenceImgsElement);
        }
    }

    /*********************************************************************************************/

    [DataContract]
    class XIcmReferenceData : IcmReferenceData
    {
        /// <summary>
        /// Parsing is delegated to XColorModulesReferenceData, and link attaches the result to this
        /// object.
        /// </summary>
        public XIcmReferenceData(XElement paramElement)
        {
            if (paramElement != null)
            {
                XColorModulesReferenceData psData = new XColorModulesReferenceData(paramElement);
                link(psData);
            }
        }
    }

    /*********************************************************************************************/

    [DataContract]
    [KnownType(typeof(XIcmReferenceData))]
    class XIcmReferenceDataRange : IcmReferenceDataRange
    {
        /// <summary>
        /// Source referenceParameters element, kept for the report.
        /// </summary>
        [DataMember]
        private XElement paramElem;
        /// <summary>
        /// Start and end come from the same element, as for the settings. The reference values are
        /// parsed from that element as well.
        /// </summary>
        public XIcmReferenceDataRange(XElement paramElement)
        {
            if (paramElement != null)
            {
                XFormatDateTimeData startEnd = new XFormatDateTimeData(paramElement, true, true);
                start = startEnd;
                end = new XFormatDateTimeData(startEnd);
                XIcmReferenceData blank = new XIcmReferenceData(paramElement);
                refData = blank;
                paramElem = paramElement;
            }
        }
        /// <summary>
        /// Returns null when IsValid fails. The parent field reference then leaves this range out.
        /// </summary>
        internal override ReportElement GetReportElem()
        {
            ReportElement ret = null;
            if (IsValid())
            {
                ret = new ReportElement(paramElem);
                AddStartToReportElem(ret);
            }
            return ret;
        }
    }

    /*********************************************************************************************/

    [DataContract]
    [KnownType(typeof(XIcmReferenceDataRange))]
    class XIcmFieldReferenceData : IcmFieldReferenceData
    {
        /// <summary>
        /// Each "referenceParameters" child becomes one range. Without children fieldRefData is not
        /// assigned here.
        /// </summary>
        public XIcmFieldReferenceData(XElement fieldElement)
        {
            if (fieldElement != null)
            {
                IEnumerable<XElement> paramsEnum = fieldElement.Elements("referenceParameters");
                if (paramsEnum != null)
                {
                    if (paramsEnum.Any())
                    {
                        fieldRefData = new List<IcmReferenceDataRange>();
                        foreach (XElement paramElement in paramsEnum)
                        {
                            XIcmReferenceDataRange psData = new XIcmReferenceDataRange(paramElement);
                            fieldRefData.Add(psData);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Same pattern as the settings list: ranges that return null are dropped, the rest are
        /// sorted by ReportElementFormatComparer, and null is returned when none remain.
        /// </summary>
        internal override ReportElement GetReportElem(string elName)
        {
            ReportElement ret = null;
            if (fieldRefData != null)
            {
                List<ReportElement> sorter = new List<ReportElement>();
                foreach (IcmReferenceDataRange fieldRepData in fieldRefData)
                {
                    ReportElement psRepElem = fieldRepData.GetReportElem();
                    if (psRepElem != null)
                    {
                        sorter.Add(psRepElem);
                    }
                }
                if (sorter.Any())
                {
                    ret = new ReportElement(elName);
                    sorter.Sort(new ReportElementFormatComparer());
                    foreach (ReportElement fieldRepData in sorter)
                    {
                        ret.Add(fieldRepData);
                    }
                }
            }
            return ret;
        }
    }

    /*********************************************************************************************/

    [DataContract]
    class XIcmFieldParameterData : IcmFieldParameterData
    {
        /// <summary>
        /// Field parameters are parsed by XColorModulesFieldParameterData and attached through
        /// link.
        /// </summary>
        public XIcmFieldParameterData(XElement paramElement)
        {
            if (paramElement != null)
            {
                XColorModulesFieldParameterData psData = new XColorModulesFieldParameterData(paramElement);
                link(psData);
            }
        }
    }

    /*********************************************************************************************/

    [DataContract]
    [KnownType(typeof(XMeasureData))]
    class XIcmMeasureData : IcmMeasureData
    {
        /// <summary>
        /// Measure XML, kept both for the report and so SetStatus can record its edits into it.
        /// </summary>
        [DataMember]
        private XElement measureElem;
        /// <summary>
        /// The measurement values are parsed by XColorModulesMeasureData and attached through link.
        /// </summary>
        public XIcmMeasureData(XElement measElement)
        {
            if (measElement != null)
            {
                XColorModulesMeasureData ic2Data = new XColorModulesMeasureData(measElement);
                link(ic2Data);
                measureElem = measElement;
            }
        }
        /// <summary>
        /// When valid, the stored XML gets this measure's own date-time values, wrapped in
        /// XFormatDateTimeData so they can be written into the report element.
        /// </summary>
        internal override ReportElement GetReportElem()
        {
            ReportElement ret = null;
            if (IsValid())
            {
                ret = new ReportElement(measureElem);
                XFormatDateTimeData formatData = new XFormatDateTimeData((FormatDateTimeData)this);
                formatData.AddToReportElem(ret);
            }
            return ret;
        }
        /// <summary>
        /// Records a status change both in editInfo and, when present, in the measure XML. The
        /// return value comes from editInfo.Add.
        /// </summary>
        public override bool SetStatus(DefectData.DefectStatusType newStatus)
        {
            XDefectEditEntry newElem = new XDefectEditEntry(XEditOp.SetStatusEdit, null, newStatus);
            // editInfo is created only on the first edit.
            if (editInfo == null)
            {
                XDefectEditData temp = new XDefectEditData();
                editInfo = temp;
            }
            bool ret = editInfo.Add(newElem);
            if (measureElem != null)
            {
                // A new set-status element is placed after the last existing one, or first in the
                // measure element if none exists yet, so edits stay in the order they were made.
                if (measureElem.Element(XEditOp.SetStatusEdit) != null)
                {
                    measureElem.Elements(XEditOp.SetStatusEdit).ToList<XElement>().Last().AddAfterSelf(newElem.EditElement());
                }
                else
                {
                    measureElem.AddFirst(newElem.EditElement());
                }
                
            }
            return ret;
        }
    }

    /*********************************************************************************************/

    [DataContract]
    [KnownType(typeof(XIcmFieldParameterData))]
    [KnownType(typeof(XPositionData))]
    class XIcmFieldVersionData : IcmFieldVersionData
    {
        /// <summary>
        /// Version element, reused as the base of the report element.
        /// </summary>
        [DataMember]
        private XElement versionEl;
        /// <summary>
        /// Position and parameter data are both read from the same version element.
        /// </summary>
        public XIcmFieldVersionData(XElement fieldElement)
        {
            if (fieldElement != null)
            {
                XPositionData temp = new XPositionData(fieldElement);
                link(temp);
                XIcmFieldParameterData data = new XIcmFieldParameterData(fieldElement);
                paramInfo = data;
                versionEl = fieldElement;
            }
        }
        /// <summary>
        /// Invalid versions give null. Otherwise the stored XML gets the adapted section and its
        /// extended lower and upper Y sections.
        /// </summary>
        internal override ReportElement GetReportElem()
        {
            ReportElement ret = null;
            if (IsValid())
            {
                ret = new ReportElement(versionEl);
                XPositionData.AddToReportElement(ret, AdaptedSection(), ExtendedLowerYAdaptedSection(), ExtendedUpperYAdaptedSection());
            }
            return ret;
        }
    }

    /*********************************************************************************************/

    [DataContract]
    [KnownType(typeof(XIcmFieldVersionData))]
    class XIcmFieldData : IcmFieldData
    {
        /// <summary>
        /// Versions are keyed by their id attribute. Without version children fieldProperties stays
        /// unassigned.
        /// </summary>
        public XIcmFieldData(XElement fieldElement)
        {
            if (fieldElement != null)
            {
                IEnumerable<XElement> icVersionEnum = fieldElement.Elements("version");
                if (icVersionEnum != null)
                {
                    if (icVersionEnum.Any())
                    {
                        fieldProperties = new Dictionary<string, IcmFieldVersionData>();
                        foreach (XElement icFieldVersion in icVersionEnum)
                        {
                            // A version without an id throws before any version data is parsed for
                            // it.
                            XAttribute idAttr = icFieldVersion.Attribute("id");
                            string id;
                            if (idAttr != null)
                            {
                                id = idAttr.Value;
                            }
                            else
                            {
                                throw new XReelProtocolException("Invalid version element in " + icFieldVersion.Name.ToString() + " element");
                            }
                            XIcmFieldVersionData icFieldVersionData = new XIcmFieldVersionData(icFieldVersion);
                            // Dictionary.Add throws ArgumentException when an id repeats, and
                            // nothing here catches it.
                            fieldProperties.Add(id, icFieldVersionData);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// The key is written back as the id attribute of each version's report element. No sorting
        /// takes place, so the order is the dictionary's enumeration order.
        /// </summary>
        internal override ReportElement GetReportElem(string elName)
        {
            ReportElement ret = null;
            if (fieldProperties != null)
            {
                ReportElement tempRet = new ReportElement(elName);
                foreach (KeyValuePair<string, IcmFieldVersionData> idData in fieldProperties)
                {
                    ReportElement icVersion = idData.Value.GetReportElem();
                    if (icVersion != null)
                    {
                        icVersion.SetAttributeValue("id", idData.Key);
                        tempRet.Add(icVersion);
                    }
                }
                // A wrapper with no versions is discarded, and null is returned instead.
                if (tempRet.HasElements)
                {
                    ret = tempRet;
                }
            }
            return ret;
        }
    }

    /*********************************************************************************************/

    [DataContract]
    [KnownType(typeof(XIcmFieldData))]
    [KnownType(typeof(XPositionData))]
    class XIcmPositionData : IcmPositionData
    {
        /// <summary>
        /// Position data is read first. After that, every "field" child must have an id, and at
        /// least one field is required.
        /// </summary>
        public XIcmPositionData(XElement posElement)
        {
            if (posElement != null)
            {
                XPositionData temp = new XPositionData(posElement);
                link(temp);
                IEnumerable<XElement> ic2FieldEnum = posElement.Elements("field");
                if (ic2FieldEnum != null)
                {
                    if (ic2FieldEnum.Any())
                    {
                        fieldDataDict = new Dictionary<string, IcmFieldData>();
                        foreach (XElement field in ic2FieldEnum)
                        {
                            XAttribute fieldAttr = field.Attribute("id");
                            string id;
                            if (fieldAttr != null)
                            {
                                id = fieldAttr.Value;
                            }
                            else
                            {
                                // Raised for a field element without an id.
                                throw new XReelProtocolException("Invalid version element in " + field.Name.ToString() + " element");
                            }
                            XIcmFieldData fieldData = new XIcmFieldData(field);
                            fieldDataDict.Add(id, fieldData);
                        }
                    }
                    else
                    {
                        // Unlike the other collections in this file, a position with no field
                        // children is an error rather than being left empty.
                        throw new XReelProtocolException("Missing field element in " + posElement.Name.ToString() + " element");
                    }
                }
            }
        }

        /// <summary>
        /// Null when the position is invalid or no field produces a report. Otherwise each field
        /// element gets its id, and the position sections are added once to the wrapper.
        /// </summary>
        internal override ReportElement GetReportElem(string elName)
        {
            ReportElement ret = null;
            if (IsValid())
            {
                if (fieldDataDict != null)
                {
                    ReportElement tempRet = new ReportElement(elName);
                    foreach (KeyValuePair<string, IcmFieldData> idData in fieldDataDict)
                    {
                        ReportElement field = idData.Value.GetReportElem("field");
                        if (field != null)
                        {
                            field.SetAttributeValue("id", idData.Key);
                            tempRet.Add(field);
                        }
                    }
                    if (tempRet.HasElements)
                    {
                        ret = tempRet;
                        // Position sections are added only once at least one field is present, so
                        // an empty position never reaches the report.
                        XPositionData.AddToReportElement(ret, AdaptedSection(), ExtendedLowerYAdaptedSection(), ExtendedUpperYAdaptedSection());
                    }
                }
            }
            return ret;
        }
    }

    /*********************************************************************************************/
}
