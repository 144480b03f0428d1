/*
 * Reads the XML elements of an inspection protocol into the reel data model and turns that data
 * back into report elements. XInspectionData's parsing constructor fills the inherited fields from
 * optional child elements. A failure in Lanes or Uses is rethrown with context added to the
 * exception's Data. A failure in any section that depends on InspectionStatus is logged instead,
 * and that field is left null. The image classes check path, section and resolution attributes and
 * keep their source element, and the status and parameter-range classes write report elements from
 * their data.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using System.Xml.Linq;

using SyraTro.Logging;


namespace SyraTro.Reel.XReelProtocol {
    /// <summary>
    /// The KnownType attributes list the derived types that the inherited fields hold, so
    /// DataContractSerializer can serialize them through their base-typed fields.
    /// </summary>
    [DataContract]
    [KnownType(typeof(XInspectionMasks))]
    [KnownType(typeof(XInspectionDefClass))]
    [KnownType(typeof(XInspectionReferenceImages))]
    [KnownType(typeof(XInspectionSensitivitySets))]
    [KnownType(typeof(XInspectionDefectClassDefinition))]
    [KnownType(typeof(XTimeProtocol))]
    [KnownType(typeof(XLanesDescData))]
    [KnownType(typeof(XHundredProcInspectionStatusProtocol))]
    [KnownType(typeof(XUsesDescData))]
    internal class XInspectionData : InspectionData {
        /// <summary>
        /// Root element of the protocol. GetReportElem uses its name for the report root, so any
        /// constructor must set it before GetReportElem is called.
        /// </summary>
        [ DataMember ]
        private XElement inspectionElem;

        /// <summary>
        /// Wraps data that is already parsed, keeping iElem only so GetReportElem can name its
        /// result.
        /// </summary>
        internal XInspectionData(XElement iElem, InspectionData data) : base(data) {
            inspectionElem = iElem;
        }

        /// <summary>
        /// Each child section is optional; a missing element leaves its field as the base class
        /// left it. protPath is passed on to the image and mask parsers so that they can resolve
        /// file locations.
        /// </summary>
        public XInspectionData(XElement inspectionRootElement, string protPath) {
            XElement downTimesRoot = inspectionRootElement.Element("DownTimes");
            if (downTimesRoot != null) {
                List<XElement> downTimesElementList = downTimesRoot.Elements("ShutDown").ToList();
                // A DownTimes element with no ShutDown children sets no down-time data, so
                // GetReportElem then writes no DownTimes entry.
                if (downTimesElementList.Any()) {
                    XTimeProtocol downTimeProt = new XTimeProtocol(downTimesElementList, true, true, true);
                    shutDowns = downTimeProt;
                }
            }

            XElement lanesDescRoot = inspectionRootElement.Element("Lanes");
            if (lanesDescRoot != null) {
                try {
                    XLanesDescData lanesDescProt = new XLanesDescData(lanesDescRoot);
                    lanes = lanesDescProt;
                }
                catch (XReelProtocolException ex) {
                    // Exception.Data.Add throws ArgumentException if the key is already present,
                    // so this key, built from the root element's name, must not already be in the
                    // exception's Data.
                    ex.Data.Add("ExceptionWasThrown" + inspectionRootElement.Name.ToString() + "Constructor", "While processing element: " + inspectionRootElement.Name.ToString());
                    throw ex;
                }
            }

            XElement usesDescRoot = inspectionRootElement.Element("Uses");
            if (usesDescRoot != null) {
                try {
                    XUsesDescData usesDescProt = new XUsesDescData(usesDescRoot);
                    uses = usesDescProt;
                }
                catch (XReelProtocolException ex) {
                    ex.Data.Add("ExceptionWasThrown" + inspectionRootElement.Name.ToString() + "Constructor", "While processing element: " + inspectionRootElement.Name.ToString());
                    throw ex;
                }
            }

            XElement statusRoot = inspectionRootElement.Element("InspectionStatus");
            XElement refImageRoot = inspectionRootElement.Element("RefImages");
            XElement definitionClassRoot = inspectionRootElement.Element("DefClassDef");
            XElement sensitivityRoot = inspectionRootElement.Element("SensitivitySettings");
            XElement masksRoot = inspectionRootElement.Element("Masks");

            // Set whether or not InspectionStatus exists: GetReportElem takes its name.
            inspectionElem = inspectionRootElement;
            // Reference images, defect classes, sensitivity settings and masks are only read
            // inside this branch, so a protocol without InspectionStatus leaves all of them unset
            // even if their elements exist.
            if (statusRoot != null) {
                try {
                    XHundredProcInspectionStatusProtocol xStatus = new XHundredProcInspectionStatusProtocol(statusRoot);
                    statusProtocol = xStatus;
                }
                catch (Exception ex) {
                    statusProtocol = null;
                    WriteProtocolLogs.WriteExceptionMessage("ProtocolDataError", ex.ToString());
                }

                if (refImageRoot != null) {
                    try {
                        XInspectionReferenceImages refImgProt = new XInspectionReferenceImages(refImageRoot, protPath);
                        refImages = refImgProt;
                    }
                    catch (Exception ex) {
                        refImages = null;
                        WriteProtocolLogs.WriteExceptionMessage("ProtocolDataError", ex.ToString());
                    }
                }
                // Defect class definitions must be parsed before the sensitivity sets, because
                // that constructor receives defClassDefinition.
                if (definitionClassRoot != null) {
                    try {
                        XInspectionDefectClassDefinition defClassDefProt = new XInspectionDefectClassDefinition(definitionClassRoot);
                        defClassDefinition = defClassDefProt;
                    }
                    catch (Exception ex) {
                        defClassDefinition = null;
                        WriteProtocolLogs.WriteExceptionMessage("ProtocolDataError", ex.ToString());
                    }
                }
                if (sensitivityRoot != null) {
                    try {
                        // If the defect class section was missing or failed, defClassDefinition is
                        // null here and is passed on as null.
                        XInspectionSensitivitySets sensitivityProt = new XInspectionSensitivitySets(sensitivityRoot, defClassDefinition);
                        sensitivitySets = sensitivityProt;
                    }
                    catch (Exception ex) {
                        sensitivitySets = null;
                        WriteProtocolLogs.WriteExceptionMessage("ProtocolDataError", ex.ToString());
                    }
                }
                if (masksRoot != null) {
                    try {
                        XInspectionMasks masksProt = new XInspectionMasks(masksRoot, protPath);
                        masks = masksProt;
                    }
                    catch (Exception ex) {
                        masks = null;
                        WriteProtocolLogs.WriteExceptionMessage("ProtocolDataError", ex.ToString());
                    }
                }
            }
            else {
                // then without at least the status protocol, the
                // remaining functionality tends to be just too unreliable.
                // so, we write the message.
                WriteProtocolLogs.WriteMessage(Log.LogLevel.ERROR, "Error reading Inspection Protocol.\n" +
                                                                   "Hundred Protocol Status doesn't exist.");
            }
        }

    	/// <summary>
    	/// Builds the report in a fixed order: DownTimes, lanes, status, reference images, defect
    	/// classes, sensitivity sets, masks. Null fields are skipped.
    	/// </summary>
    	internal override SyraTro.Reel.ReportElement GetReportElem() {
            
            SyraTro.Reel.ReportElement resultElem = new SyraTro.Reel.ReportElement(inspectionElem.Name.ToString());
            
            if (shutDowns != null) {
                List<SyraTro.Reel.ReportElement> downTimeList = shutDowns.GetTimeProtReportElems();
                // An empty DownTimes element is added first and then looked up again to receive
                // each entry. Because resultElem is new, Element finds exactly this one.
                resultElem.Add(new XElement("DownTimes"));
                foreach (SyraTro.Reel.ReportElement dtReportElem in downTimeList)
                    (resultElem.Element("DownTimes")).Add(dtReportElem);
            }

            if (lanes != null) {
                resultElem.Add(lanes.GetReportElem());
            }

            if (statusProtocol != null) {
                resultElem.Add(statusProtocol.GetReportElem());
            }
            if (refImages != null) {
                resultElem.Add(refImages.GetReportElem());
            }
            if (defClassDefinition != null) {
                resultElem.Add(defClassDefinition.GetReportElem());
            }
            if (sensitivitySets != null) {
                resultElem.Add(sensitivitySets.GetReportElem());
            }
            if (masks != null) {
                resultElem.Add(masks.GetReportElem());
            }
            return resultElem;
        }
    }

    /// <summary>
    /// Report writer for parameter ranges. GetReportElem walks each range, and for each of its
    /// geometries it emits a Geometry element through GeometryReport and a ParamValueSet element
    /// through ValueSetReport, marking what changed.
    /// </summary>
    public class XInspectionParamGeometriesRanges : InspectionParamGeometriesRanges {
        internal XInspectionParamGeometriesRanges(InspectionParamGeometriesRanges data) : base(data) {}

        /// <summary>
        /// One ParamRange element per range (its positions and reference image), holding the
        /// geometry and the value set of each geometry in it.
        /// </summary>
        internal SyraTro.Reel.ReportElement GetReportElem(string elemName) {
            SyraTro.Reel.ReportElement result = new SyraTro.Reel.ReportElement(elemName);
            foreach (InspectionParamGeometries range in this) {
                SyraTro.Reel.ReportElement rangeElem = new SyraTro.Reel.ReportElement("ParamRange");
                rangeElem.SetAttributeValue("start", ReadWriteVals.valStringFromVal(range.StartAbsPosition));
                rangeElem.SetAttributeValue("end", ReadWriteVals.valStringFromVal(range.EndAbsPosition));
                rangeElem.SetAttributeValue("refImgId", range.RefImgId);
                rangeElem.SetAttributeValue("isRefImgNew", range.IsRefImgsNew);
                rangeElem.SetAttributeValue("change", range.Change);
                foreach (InspectionParamGeometryWithChanges geom in range.ParamGeometries) {
                    // A geometry counts as new only when it has a Change object and that object
                    // reports a geometry change; a null Change gives false.
                    bool geomChange = (geom.Change != null) && geom.Change.ContainsGeometryChange();
                    rangeElem.Add(GeometryReport(geom.ParamGeometry, geomChange));
                    // ChangingClasses is split on commas without trimming, so entries must match
                    // the value keys exactly. For example, "Width,Height" marks Width and Height
                    // as new, but " Height" would not match.
                    rangeElem.Add(ValueSetReport(geom.ParamGeometry, (geom.ChangingClasses != null) ? geom.ChangingClasses.Split(',') : null));
                }
                result.Add(rangeElem);
            }
            return result;
        }

        private SyraTro.Reel.ReportElement ValueSetReport(InspectionParamGeometryDataSet paramGeom, string[] changesSplit) {

            SyraTro.Reel.ReportElement valueSetResult = new SyraTro.Reel.ReportElement("ParamValueSet");
            // isStandard, noInspect and id are always written; name and nameIsSetup only when a
            // name exists.
            valueSetResult.SetAttributeValue("isStandard", paramGeom.IsStandardParamSet);
            valueSetResult.SetAttributeValue("noInspect", paramGeom.IsNoInspect);
            if (paramGeom.ParamValueSetName != null) {
                valueSetResult.SetAttributeValue("name", paramGeom.ParamValueSetName);
                valueSetResult.SetAttributeValue("nameIsSetup", paramGeom.IsNameToTranslate);
            }

            valueSetResult.SetAttributeValue("id", paramGeom.ParamValueSetId);

            // A no-inspect set gets no ParamValues child at all, only its attributes.
            if (!paramGeom.IsNoInspect) {
                SyraTro.Reel.ReportElement paramValsResult = new SyraTro.Reel.ReportElement("ParamValues");

                foreach (KeyValuePair<string, InspectionParamValues> val in paramGeom.ParamValues) {
                    SyraTro.Reel.ReportElement kvp = new SyraTro.Reel.ReportElement(val.Key);

                    // A special value type takes precedence over the numeric value. ValueBased is
                    // written as "value-based" and SetupSetAverageBased as "average-based"; only
                    // otherwise is ErrorVal formatted as a number. warnVal follows the same rule
                    // below.
                    if (val.Value.ErrorSpecVal == InspectionParamValues.SpecialValType.ValueBased) {
                        kvp.SetAttributeValue("errorVal", "value-based");
                    } else if (val.Value.ErrorSpecVal == InspectionParamValues.SpecialValType.SetupSetAverageBased) {
                        kvp.SetAttributeValue("errorVal", "average-based");
                    } else {
                        kvp.SetAttributeValue("errorVal", ReadWriteVals.valStringFromVal(val.Value.ErrorVal));
                    }
                    if (val.Value.WarnSpecVal == InspectionParamValues.SpecialValType.ValueBased) {
                        kvp.SetAttributeValue("warnVal", "value-based");
                    } else if (val.Value.WarnSpecVal == InspectionParamValues.SpecialValType.SetupSetAverageBased) {
                        kvp.SetAttributeValue("warnVal", "average-based");
                    } else {
                        kvp.SetAttributeValue("warnVal", ReadWriteVals.valStringFromVal(val.Value.WarnVal));
                    }
                    kvp.SetAttributeValue("units", val.Value.UnitStr);
                    
                    // isNew is written on every value: true only when a change list exists and
                    // contains this key, false otherwise, including when there is no list.
                    if (changesSplit != null) {
                        if (changesSplit.Contains(val.Key))
                            kvp.SetAttributeValue("isNew", true);
                        else
                            kvp.SetAttributeValue("isNew", false);
                    }
                    else
                        kvp.SetAttributeValue("isNew", false);

                    paramValsResult.Add(kvp);
                }
                valueSetResult.Add(paramValsResult);
            }
            return valueSetResult;
        }

        /// <summary>
        /// Writes the geometry's id, standard flag and z-order, then adds the position data of its
        /// adapted section together with the extended lower and upper Y sections.
        /// </summary>
        private SyraTro.Reel.ReportElement GeometryReport(InspectionParamGeometryDataSet paramGeom, bool isGeometryChange) {

            SyraTro.Reel.ReportElement geometryResult = new SyraTro.Reel.ReportElement("Geometry");
            geometryResult.SetAttributeValue("id", paramGeom.GeometryId);
            geometryResult.SetAttributeValue("isStandard", paramGeom.IsStandardGeometry);
            geometryResult.SetAttributeValue("zOrder", paramGeom.GeometryZOrder);
            geometryResult.SetAttributeValue("isNew", isGeometryChange);

            InspectionGeometryData geom = paramGeom.Geometry;
            XPositionData.AddToReportElement(geometryResult, geom.AdaptedSection(), geom.ExtendedLowerYAdaptedSection(), geom.ExtendedUpperYAdaptedSection());
            return geometryResult;
        }
    }

    [DataContract]
    internal class XImageFormatDateTime : ImageFormatDateTime {
        [DataMember]
        private XElement imageElement;

        /// <summary>
        /// A null element leaves every field at its default and raises no error.
        /// </summary>
        public XImageFormatDateTime(XElement imageElem, string protDir) {
            if (imageElem != null) {
                XAttribute resolAttr = imageElem.Attribute("resolution");
                if (resolAttr != null) {
                    try {
                        // Only FormatException is wrapped. ushort.Parse throws OverflowException
                        // for values above 65535 or below zero, and that exception leaves this
                        // constructor unchanged.
                        resolution = ushort.Parse(resolAttr.Value);
                    }
                    catch (FormatException ex) {
                        throw new XReelProtocolException("The \"resolution\" attribute of the " + imageElem.Name.ToString() + " element cannot be converted to a number.", ex);
                    }
                }
                else{
                    // A missing resolution attribute is stored as 0 rather than treated as an
                    // error.
                    resolution = 0; // No resolution information in this band.
                }
                try{
                        XFormatDateTimeData format = new XFormatDateTimeData(imageElem,true,false);
                        link(format);
                }
                catch (XReelProtocolException ex) {
                    ex.Data.Add("ExceptionWasThrown" + imageElem.Name.ToString() + "Constructor",
                                         "While processing element: " + imageElem.Name.ToString());
                    throw ex;
                }
                // The image file name is the element's text content, not an attribute, unlike the
                // location and clip classes below.
                name = imageElem.Value;
                if(name == ""){
                    throw new XReelProtocolException("The image location did not specify a name.");
                }
                // Rebuilding the path from its directory and file name normalizes separators. A
                // bare "a.png" stays "a.png", because its directory part is empty.
                name = Path.Combine(Path.GetDirectoryName(name), Path.GetFileName(name));
                // The same rebuild drops a trailing separator from the protocol directory, for
                // example "C:\prot\" becomes "C:\prot".
                protocolDir = Path.Combine(Path.GetDirectoryName(protDir), Path.GetFileName(protDir));
                imageElement = imageElem;
            }
        }
    }

    [DataContract]
    internal class XImageLocData : ImageLocData {
        [DataMember]
        private XElement locImgElement;

        /// <summary>
        /// A null element leaves every field at its default. Otherwise the path and sct attributes
        /// are required, and resolution is optional and defaults to 0.
        /// </summary>
        internal XImageLocData(XElement lImgElem, string protDir) {
            if (lImgElem != null) {
                XAttribute nameAttr = lImgElem.Attribute("path");
                XAttribute sectAttr = lImgElem.Attribute("sct");
                XAttribute resolAttr = lImgElem.Attribute("resolution");
                // The attribute count check adds nothing once both path and sct are known to
                // exist, because those two already make two attributes.
                if (lImgElem.Attributes().Count() >= 2 && nameAttr != null && sectAttr != null) {
                    name = nameAttr.Value;
                    if(name == ""){
                        throw new XReelProtocolException("The image location did not specify a name.");
                    }
                    name = Path.Combine(Path.GetDirectoryName(name), Path.GetFileName(name));
                    protocolDir = Path.Combine(Path.GetDirectoryName(protDir), Path.GetFileName(protDir));
                    try {
                        // The sct text is converted to a rectangle. On a ReelDataException, the
                        // element name and the image name are added to the exception before it is
                        // rethrown.
                        imgSection = ReadWriteCoords.rectFromCoords(sectAttr.Value);
                    }
                    catch (ReelDataException ex) {
                        ex.Data.Add("ExceptionWasThrown" + lImgElem.Name.ToString() + "Constructor",
                                            "While processing element: " + lImgElem.Name.ToString() + ", for image named " +
                                            name + ".");
                        throw ex;
                    }
                    if (resolAttr != null) {
                        try {
                            resolution = ushort.Parse(resolAttr.Value);
                        }
                        catch (FormatException ex) {
                            throw new XReelProtocolException("The \"resolution\" attribute of the " + lImgElem.Name.ToString() + " element cannot be converted to a number.", ex);
                        }
                    }
                    else {
                        resolution = 0; // No resolution information in this band.
                    }
                }
                else {
                    throw new XReelProtocolException("The inspection protocol requires at least a path and section location for the interior images.");
                }
                // The source element is kept unchanged, because GetReportElem reports it verbatim
                // instead of rebuilding it from the parsed fields.
                locImgElement = lImgElem;
            }
        }

    	internal override SyraTro.Reel.ReportElement GetReportElem() {
            return new SyraTro.Reel.ReportElement(locImgElement);
        }
    }

    [DataContract]
    internal class XClipImageData : ImageClipData {
        [DataMember]
        private XElement clipImgElement;

        /// <summary>
        /// Parsing goes through XImageLocData, so a clip image needs the same path and sct
        /// attributes, and copy then moves the parsed values into this object.
        /// </summary>
        internal XClipImageData(XElement cImgElem, string protDir) {
            if (cImgElem != null) {
                XImageLocData imgLoc = new XImageLocData(cImgElem, protDir);
                copy(imgLoc);
                clipImgElement = cImgElem;
            }
        }

    	internal override SyraTro.Reel.ReportElement GetReportElem() {
            return new SyraTro.Reel.ReportElement(clipImgElement);
        }
    }

    [DataContract]
    internal class XExtClipImageData : ImageClipData {
        [DataMember]
        private XElement clipImgElement;

        /// <summary>
        /// Unlike XClipImageData, an extended clip image needs only a path attribute and has no
        /// section rectangle. resolution is again optional and defaults to 0.
        /// </summary>
        internal XExtClipImageData(XElement cImgElem, string protDir) {
            if (cImgElem != null) {
                XAttribute nameAttr = cImgElem.Attribute("path");
                XAttribute resolAttr = cImgElem.Attribute("resolution");
                // Any() is already true whenever path exists, so the path check alone decides this
                // branch.
                if (cImgElem.Attributes().Any() && nameAttr != null) {
                    name = nameAttr.Value;
                    if(name == ""){
                        throw new XReelProtocolException("The image location did not specify a name.");
                    }
                    name = Path.Combine(Path.GetDirectoryName(name),Path.GetFileName(name));
                    protocolDir = Path.Combine(Path.GetDirectoryName(protDir), Path.GetFileName(protDir));
                    if (resolAttr != null) {
                        try {
                            resolution = ushort.Parse(resolAttr.Value);
                        }
                        catch (FormatException ex) {
                            throw new XReelProtocolException("The \"resolution\" attribute of the " + cImgElem.Name.ToString() + " element cannot be converted to a number.", ex);
                        }
                    }
                    else{
                        resolution = 0; // No resolution information in this band.
                    }
                }
                else {
                    throw new XReelProtocolException("The inspection protocol requires at least a path for the extended clip images.");
                }
                clipImgElement = cImgElem;
            }
        }
    }

    [DataContract]
    [KnownType(typeof(XRangeFormatDateTimePos))]
    [KnownType(typeof(XFormatDateTimeData))]
    internal class XInspectionStatusInfo : InspectionProtStatusInfo {
        [DataMember]
        private XElement inspectStatusElement;

        /// <summary>
        /// The same element is passed as both arguments of the range. The status value is taken
        /// from the element's name.
        /// </summary>
        public XInspectionStatusInfo(XElement statusElem) {
            if (statusElem != null) {
                range = new XRangeFormatDateTimePos(statusElem,statusElem,true,false);
                // The name is matched case-sensitively against the enum members. A name that
                // matches no member falls back to unknownstr instead of throwing.
                if (!Enum.TryParse(statusElem.Name.ToString(), false, out status)) {
                    status = InspectionStatusInfo.InspectionStatus.unknownstr;
                }
                // reason is optional and stays at its default when the attribute is missing.
                XAttribute reasonAttr = statusElem.Attribute("reason");
                if(reasonAttr != null){
                    reason = reasonAttr.Value;
                }
                inspectStatusElement = statusElem;
            }
        }

    	/// <summary>
    	/// Returns null when the range is not valid. Otherwise it returns a copy of the source
    	/// status element with the range start added to it.
    	/// </summary>
    	internal override SyraTro.Reel.ReportElement GetReportElem() {
            SyraTro.Reel.ReportElement retElem = null;
            if(range.IsValid() == true){
                retElem = new SyraTro.Reel.ReportElement(inspectStatusElement);
                range.AddStartToReportElem(retElem);
            }
            return retElem;
        }
    }
}
