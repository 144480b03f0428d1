/*
 * Turns the XML elements of a reel inspection protocol into protocol data objects, and turns those
 * objects back into report elements. Each class derives from a base data type, reads its
 * attributes or child elements in its constructor, and overrides GetReportElem or AddToReportElem
 * to write a ReportElement. XBarcodeModuleData reads a barcode element's status, parameter list,
 * positions and measures, and hands each part to the smaller barcode classes here. The spectral
 * colour classes follow the same pattern, from a field element down to its SpectrPos children.
 * Several classes keep their source XElement so the report element can be rebuilt from it, and so
 * that edits can be written back into it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.Runtime.Serialization;

namespace SyraTro.Reel.XReelProtocol
{
    /// <summary>
    /// One parameter entry (a PParam element): its Err and Warn limits, plus a start and end time
    /// read from the same element.
    /// </summary>
    [DataContract]
    [KnownType(typeof(XFormatDateTimeData))]
    class XBarcodeParameterData : BarcodeParameterData
    {
        /// <summary>
        /// Holds the source element so GetReportElem can build the report element from it. As a
        /// DataMember it is serialized together with the object.
        /// </summary>
        [DataMember]
        XElement paramElem;

        /// <summary>
        /// A null element leaves every field at its base default. Otherwise both Err and Warn must
        /// be present, or an XReelProtocolException naming the element is thrown. Any failure while
        /// parsing them is wrapped in the same exception type, with the original kept as the inner
        /// exception.
        /// </summary>
        public XBarcodeParameterData(XElement paramElement)
        {
            if (paramElement != null)
            {
                XAttribute errLevelAttr = paramElement.Attribute("Err");
                XAttribute warnLevAttr = paramElement.Attribute("Warn");

                if (warnLevAttr != null && errLevelAttr != null)
                {
                    try
                    {
                        bool valIsValid;
                        errLevel = ReadWriteVals.readDoubleValue( errLevelAttr.Value, out valIsValid);
                        warnLevel = ReadWriteVals.readDoubleValue(warnLevAttr.Value, out valIsValid);
                    }
                    catch (Exception e)
                    {
                        throw new XReelProtocolException("error reading parameter limits: " + paramElement.Name.ToString() + "!\n", e);
                    }
                }
                else
                {
                    throw new XReelProtocolException("missing parameter limits: " + paramElement.Name.ToString() + "!");
                }

                // Only elements named P_OP or O_OP interpolate the start time, and only PO_O or
                // O_O interpolate the end time. Any other name, such as PParam, passes false for
                // both flags.
                bool interpolateStart = paramElement.Name.ToString().Equals("P_OP") || paramElement.Name.ToString().Equals("O_OP");
                bool interpolateEnd = paramElement.Name.ToString().Equals("PO_O") || paramElement.Name.ToString().Equals("O_O");

                // The end value is constructed from startData instead of being read from the
                // element a second time, so start and end both come from this one element.
                XFormatDateTimeData startData = new XFormatDateTimeData(paramElement, interpolateStart, interpolateEnd);
                start = startData;
                end = new XFormatDateTimeData(startData);
                paramElem = paramElement;
            }
        }


        /// <summary>
        /// Builds the report element from the stored source element, then adds the start time
        /// through the base helper; the end time is not written here.
        /// </summary>
        internal override ReportElement GetReportElem()
        {
            ReportElement paramElem = new ReportElement(this.paramElem);

            this.AddStartToReportElem(paramElem);

            return paramElem;
        }
    }


    /// <summary>
    /// Ordered list of parameter entries, built from the PParam children of a Parameter element.
    /// </summary>
    [DataContract]
    [KnownType(typeof(XBarcodeParameterData))]
    class XBarcodeParameterListData : BarcodeParameterListData
    {
        /// <summary>
        /// Adds one XBarcodeParameterData per PParam child, in document order. If there are no
        /// PParam children, paramValidList is not created here and stays as the base class left it.
        /// A parameter that throws is not caught here, so one bad PParam ends the whole
        /// constructor; XBarcodeModuleData then logs the error and keeps no parameter list.
        /// </summary>
        public XBarcodeParameterListData(XElement paramElement)
        {
            if (paramElement != null)
            {
                IEnumerable<XElement> pParamElement = paramElement.Elements("PParam");

                if (pParamElement != null)
                {
                    if (pParamElement.Any())
                    {
                        this.paramValidList = new List<BarcodeParameterData>();
                        foreach (var pParam in pParamElement)
                        {
                            XBarcodeParameterData barcodeParamData = new XBarcodeParameterData(pParam);
                            this.paramValidList.Add(barcodeParamData as BarcodeParameterData);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Collects the report element of each parameter and drops any that are null. The rest are
        /// sorted with ReportElementFormatComparer and placed under a new element named elName.
        /// Returns null when the list was never created or no parameter produced an element, so
        /// callers must check for null.
        /// </summary>
        internal override ReportElement GetReportElem(string elName)
        {
            ReportElement paramListElem = null;

            if (this.paramValidList != null)
            {
                List<ReportElement> paramList = new List<ReportElement>();
                foreach (BarcodeParameterData pData in this.paramValidList)
                {
                    ReportElement pElem = pData.GetReportElem();
                    if (pElem != null)
                        paramList.Add(pElem);
                }
                if (paramList.Any())
                {
                    paramListElem = new ReportElement(elName);
                    paramList.Sort(new ReportElementFormatComparer());
                    foreach (ReportElement pElem in paramList)
                    {
                        paramListElem.Add(pElem);
                    }
                }
            }

            return paramListElem;
        }
    }


    /// <summary>
    /// Barcode reference of a position: the required BcType attribute.
    /// </summary>
    [DataContract]
    class XBarcodeReferenceData : BarcodeReferenceData
    {
        /// <summary>
        /// A present element without BcType throws XReelProtocolException. A null element leaves
        /// bcType unset.
        /// </summary>
        public XBarcodeReferenceData(XElement posElement)
        {
            if (posElement != null)
            {
                XAttribute bcAttrib = posElement.Attribute("BcType");
                if (bcAttrib != null)
                {
                    bcType = bcAttrib.Value;
                }
                else
                {
                    throw new XReelProtocolException("no missing barcode type attribute: " + posElement.Name.ToString() + "!");
                }
            }
        }

        /// <summary>
        /// Copies BcType onto the given report element; a null target is ignored.
        /// </summary>
        internal override void AddToReportElem(ReportElement reportElem)
        {
            if (reportElem != null)
            {
                reportElem.SetAttributeValue("BcType", bcType);
            }
        }
    }


    /// <summary>
    /// Barcode position: area data together with its barcode type reference.
    /// </summary>
    [DataContract]
    [KnownType(typeof(XPositionData))]
    [KnownType(typeof(XBarcodeReferenceData))]
    class XBarcodePositionData : BarcodePositionData
    {
        /// <summary>
        /// The same element supplies both parts. The area data is attached to this object through
        /// link, and the BcType comes from XBarcodeReferenceData. A missing BcType therefore makes
        /// the whole position throw, and XBarcodeModuleData logs it and skips that position.
        /// </summary>
        public XBarcodePositionData(XElement posElement)
        {
            if (posElement != null)
            {
                XPositionData posData = new XPositionData(posElement);
                link(posData);

                XBarcodeReferenceData reference = new XBarcodeReferenceData(posElement);
                refData = reference;
            }
        }


        /// <summary>
        /// Returns null unless IsValid holds. Otherwise it creates an element named elName and
        /// writes three things into it: the adapted section, its extended lower-Y and upper-Y
        /// variants, and then BcType.
        /// </summary>
        internal override ReportElement GetReportElem(string elName)
        {
            ReportElement posElem = null;

            if (this.IsValid())
            {
                posElem = new ReportElement(elName);

                XPositionData.AddToReportElement(posElem, this.AdaptedSection(), this.ExtendedLowerYAdaptedSection(), this.ExtendedUpperYAdaptedSection());

                refData.AddToReportElem(posElem);
            }

            return posElem;
        }
    }


    /// <summary>
    /// Grading results of one barcode measurement, read from a Measure element.
    /// </summary>
    [DataContract]
    [KnownType(typeof(XMeasureData))]
    class XBarcodeMeasureData : BarcodeMeasureData
    {
        /// <summary>
        /// The source Measure element. GetReportElem copies it, and SetStatus appends edit entries
        /// into it.
        /// </summary>
        [DataMember]
        XElement measureElem;
        /// <summary>
        /// Measurement values are attached through link first, and then the grading attributes are
        /// read. Every attribute is optional, and an absent one leaves its field unchanged. Integer
        /// attributes use Int32.Parse, so text such as "3.5" raises FormatException and a value
        /// above 2147483647 raises OverflowException. Either exception leaves this constructor, and
        /// XBarcodeModuleData catches it for this one measure.
        /// </summary>
        public XBarcodeMeasureData(XElement measElement, string protPath)
        {
            if (measElement != null)
            {
                XMeasureData measData = new XMeasureData(measElement);
                link(measData);
                XAttribute humanReadInterAttr = measElement.Attribute("HRI");
                XAttribute rminAttr = measElement.Attribute("RMin");
                XAttribute seChMinAttr = measElement.Attribute("SeChMin");
                XAttribute ecMinAttr = measElement.Attribute("ECMin");
                XAttribute modAttr = measElement.Attribute("Mod");
                XAttribute defAttr = measElement.Attribute("Def");
                XAttribute vAttr = measElement.Attribute("V");
                XAttribute dAttr = measElement.Attribute("D");
                // overall grading
                XAttribute overallAttr = measElement.Attribute("Overall");
                XAttribute overallClassAttr = measElement.Attribute("OverallClass");
                XAttribute overallClassNumAttr = measElement.Attribute("OverallClassNum");
                XAttribute overallDAttr = measElement.Attribute("OverallD");
                // xdim uniformity grading
                XAttribute axnonuniAttr = measElement.Attribute("AxNoNuni");
                XAttribute sizeinconstAttr = measElement.Attribute("SizeIncoNst");

                XAttribute errAttr = measElement.Attribute("Err");

                // parse and store 
                if (humanReadInterAttr != null)
                    this.hri = humanReadInterAttr.Value;
                if (rminAttr != null)
                    this.rmin = Int32.Parse(rminAttr.Value);
                if (seChMinAttr != null)
                    this.sc = Int32.Parse(seChMinAttr.Value);
                if (ecMinAttr != null)
                    this.ecmin = Int32.Parse(ecMinAttr.Value);
                if (modAttr != null)
                    this.mod = Int32.Parse(modAttr.Value);
                if (defAttr != null)
                    this.def = Int32.Parse(defAttr.Value);
                if (vAttr != null)
                    this.v = Int32.Parse(vAttr.Value);
                if (dAttr != null)
                    this.d = Int32.Parse(dAttr.Value);
                // OverallD is the only grading attribute read as a double. overallDIsValid is set
                // whenever the attribute is present.
                if (overallDAttr != null)
                {
                    bool valIsValid;
                    this.overallD = ReadWriteVals.readDoubleValue( overallDAttr.Value , out valIsValid);
                    this.overallDIsValid = true;
                } 
                if (overallAttr != null)
                    this.overall = Int32.Parse(overallAttr.Value);
                if (overallClassAttr != null)
                    this.overall_class = overallClassAttr.Value;
                if (overallClassNumAttr != null)
                {
                    this.overall_class_num = Int32.Parse(overallClassNumAttr.Value);
                }


                if (axnonuniAttr != null)
                    this.axnonuni = Int32.Parse(axnonuniAttr.Value);
                if (sizeinconstAttr != null)
                    this.sizeinconst = Int32.Parse(sizeinconstAttr.Value);
                if (errAttr != null)
                    this.err = Int32.Parse(errAttr.Value);

                this.measureElem = measElement;
            }
        }


        /// <summary>
        /// Returns null unless IsValid holds. Otherwise it copies the stored Measure element and
        /// adds the date and time by wrapping this object in an XFormatDateTimeData.
        /// </summary>
        internal override ReportElement GetReportElem()
        {
            ReportElement measureElem = null;

            if (this.IsValid())
            {
                measureElem = new ReportElement(this.measureElem);

                XFormatDateTimeData startData = new XFormatDateTimeData(this as FormatDateTimeData);
                startData.AddToReportElem(measureElem);
            }

            return measureElem;

        }


        /// <summary>
        /// Records a status change in two places. It is added to editInfo, which is created on
        /// first use. It is also written as an edit element into the stored Measure element, when
        /// that element exists. The return value is false on every path.
        /// </summary>
        public override bool SetStatus(DefectData.DefectStatusType newStatus)
        {
            XDefectEditEntry editEntry = new XDefectEditEntry("printed", null, newStatus);

            if (this.editInfo == null)
            {
                this.editInfo = new XDefectEditData();
            }
            this.editInfo.Add(editEntry);
            if ( this.measureElem != null )
            {
                // Element returns only the first printed child, so the last one is found
                // separately. For example, with two printed children the new entry goes after the
                // second, which keeps the entries in the order they were made. If there is no
                // printed child, the entry becomes the element's first child.
                XElement xstatusElem = measureElem.Element("printed");
                if ( xstatusElem!= null )
                    measureElem.Elements("printed").ToList().Last().AddAfterSelf(editEntry.EditElement());
                else
                    measureElem.AddFirst(editEntry.EditElement());
            }
             return false;
        }

    }


    /// <summary>
    /// One barcode module: inspection status, parameter limits, and positions and measures keyed by
    /// their Num attribute.
    /// </summary>
    [DataContract]
    [KnownType(typeof(XBarcodeMeasureData))]
    [KnownType(typeof(XBarcodePositionData))]
    [KnownType(typeof(XBarcodeParameterListData))]
    [KnownType(typeof(XInspectionStatusProtocol))]
    class XBarcodeModuleData : BarcodeModuleData
    {
        /// <summary>
        /// Each of the four containers is optional, and each is handled on its own. A failure in
        /// the status block, the parameter list, one position or one measure is logged and skipped,
        /// so the rest of the module still loads.
        /// </summary>
        public XBarcodeModuleData(XElement barcodeElement, string protPath)
        {
            if (barcodeElement != null)
            {
                // containers
                XElement statusElem = barcodeElement.Element("BarcodeStatus");
                XElement paramElem = barcodeElement.Element("Parameter");
                XElement positionsElem = barcodeElement.Element("Positions");
                XElement measuresElem = barcodeElement.Element("Measures");

                // status
                if (statusElem != null)
                {
                    try
                    {
                        XInspectionStatusProtocol statProt = new XInspectionStatusProtocol(statusElem);
                        statusProt = statProt as InspectionStatusProtocol;
                    }
                    catch ( Exception ex )
                    {
                        WriteProtocolLogs.WriteExceptionMessage("error instantiating InspectionStatusProtocol in BarcodeModuleData: ", ex.ToString());
                    }
                }

                // parameters
                if (paramElem != null)
                {
                    try
                    {
                        XBarcodeParameterListData paramList = new XBarcodeParameterListData(paramElem);
                        this.paramValidList = paramList as BarcodeParameterListData;
                    }
                    catch ( Exception ex )
                    {
                        WriteProtocolLogs.WriteExceptionMessage("error instantiating BarcodeParameterListData in BarcodeModuleData: ", ex.ToString());
                    }
                }

                // positions
                if (positionsElem != null)
                {
                    // The positions dictionary is created only if there is at least one Position.
                    // An empty Positions element therefore leaves positions null, not empty.
                    IEnumerable<XElement> positionList = positionsElem.Elements("Position");
                    if (positionList != null)
                    {
                        if (positionList.Any())
                        {
                            this.positions = new Dictionary<string, BarcodePositionData>();
                            foreach (XElement position in positionList)
                            {
                                string positionId;
                                XAttribute positionIdAttr = position.Attribute("Num");
                                // A missing Num is logged and replaced by an empty key. A later
                                // entry with the same key, including a second one without Num, is
                                // logged and dropped. For example, with two entries Num="1" and
                                // Num="1", only the first is kept.
                                if (positionIdAttr != null)
                                    positionId = positionIdAttr.Value;
                                else
                                {
                                    positionId = "";
                                    WriteProtocolLogs.WriteErrorMessage("error reading barcode position id from " + position.Name.ToString() + "!");
                                }

                                try
                                {
                                    XBarcodePositionData barData = new XBarcodePositionData(position);
                                    if (!this.positions.ContainsKey(positionId))
                                        this.positions.Add(positionId, barData as BarcodePositionData);
                                    else
                                        WriteProtocolLogs.WriteErrorMessage("protocol error: found two (or more) position with id '" + positionId + "' in one protocol!");
                                }
                                catch (Exception e)
                                {
                                    // Adds the element name and id to the exception's Data before
                                    // it is logged, so the logged text shows which entry failed.
                                    e.Data.Add("protocol section XBarcodeModuleData, element name: " + position.Name.ToString() + ", id name: " + positionId + ", trace", "error reading barcode data!");
                                    WriteProtocolLogs.WriteExceptionMessage("error instantiating XBarcodePositionData in BarcodeModuleData: ", e.ToString());
                                }
                            }
                        }
                    }
                }

                // measures
                if (measuresElem != null)
                {
                    // Measures are read the same way as positions, but into their own dictionary,
                    // which is created only if at least one Measure exists.
                    IEnumerable<XElement> measureList = measuresElem.Elements("Measure");
                    if (measureList != null)
                    {
                        if (measureList.Any())
                        {
                            this.measures = new Dictionary<string, BarcodeMeasureData>();

                            foreach (XElement measure in measureList)
                            {
                                string measureId;
                                XAttribute measureIdAttr = measure.Attribute("Num");
                                if (measureIdAttr != null)
                                    measureId = measureIdAttr.Value;
                                else
                                {
                                    measureId = "";
                                    WriteProtocolLogs.WriteErrorMessage("error reading barcode position id from " + measure.Name.ToString() + "!");
                                }

                                try
                                {
                                    XBarcodeMeasureData barData = new XBarcodeMeasureData(measure, protPath);
                                    if (!this.measures.ContainsKey(measureId))
                                        this.measures.Add(measureId, barData as BarcodeMeasureData);
                                    else
                                        WriteProtocolLogs.WriteErrorMessage("protocol error: found two (or more) measures with id '" + measureId + "' in one protocol!");
                                }
                                catch (Exception e)
                                {
                                    e.Data.Add("protocol section XBarcodeModuleData, element name: " + measure.Name.ToString() + ", id name: " + measureId + ", trace", "error reading barcode data!");
                                    WriteProtocolLogs.WriteExceptionMessage("error instantiating XBarcodeMeasureData in BarcodeModuleData: ", e.ToString());
                                }
                            }
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Rebuilds the module for the report, in this order: status, parameters, positions,
        /// measures. Parts that are missing or produce no element are left out.
        /// </summary>
        internal override ReportElement GetReportElem(string barcodeModuleName)
        {
            ReportElement barcodeElem = new ReportElement(barcodeModuleName);

            if (this.statusProt != null)
            {
                ReportElement statusElem = this.statusProt.GetReportElem();
                if (statusElem != null)
                {
                    barcodeElem.Add(statusElem);
                }
            }

            if (this.paramValidList != null)
            {
                ReportElement paramListElem = this.paramValidList.GetReportElem("Parameter");
                if (paramListElem != null)
                {
                    barcodeElem.Add(paramListElem);
                }
            }

            if (this.positions != null)
            {
                // Positions are written in dictionary order, not sorted. Each one gets its raw key
                // as Num. The Positions element is added only if at least one position was valid.
                ReportElement posElem = new ReportElement("Positions");
                foreach (KeyValuePair<string, BarcodePositionData> position in this.positions)
                {
                    ReportElement barPosElem = position.Value.GetReportElem("Position");
                    if (barPosElem != null)
                    {
                        barPosElem.SetAttributeValue("Num", position.Key);
                        posElem.Add(barPosElem);
                    }
                }
                if (posElem.HasElements)
                {
                    barcodeElem.Add(posElem);
                }
            }

            if (this.measures != null)
            {
                List<ReportElement> measList = new List<ReportElement>();
                foreach (KeyValuePair<string, BarcodeMeasureData> measure in this.measures)
                {
                    ReportElement barMeasElem = measure.Value.GetReportElem();
                    if (barMeasElem != null)
                    {
                        // A measure's Num is not the raw key. It is built by SevProtsKey from
                        // idPrefix and the key, and the measures are then sorted before being
                        // placed under Measures.
                        barMeasElem.SetAttributeValue("Num", SeveralProtocolsKeyManagement.SevProtsKey(this.idPrefix, measure.Key));
                        measList.Add(barMeasElem);
                    }
                }
                if (measList.Any())
                {
                    ReportElement measElem = new ReportElement("Measures");

                    measList.Sort(new ReportElementFormatComparer());
                    foreach (ReportElement meas in measList)
                    {
                        measElem.Add(meas);
                    }
                    barcodeElem.Add(measElem);
                }
            }

            // Returns null when the module produced no child element, so an empty module is left
            // out of the report.
            if (barcodeElem.HasElements)
                return barcodeElem;
            else
                return null;
        }
    }


    /// <summary>
    /// Spectral reference values of one colour position, on top of the colour-module reference
    /// data.
    /// </summary>
    [DataContract]
    class XSpectralColorReferenceData : SpectralColorReferenceData
    {
        /// <summary>
        /// The common reference data is read first and attached through link. After that come the
        /// spectral values: D and TVis default to -1.0 when absent, and Ref is optional, so
        /// refImgId stays unset without it.
        /// </summary>
        public XSpectralColorReferenceData(XElement paramElement)
        {
            if (paramElement != null)
            {
                XColorModulesReferenceData referenceData = new XColorModulesReferenceData(paramElement);
                link(referenceData);

                // spectrum data
                XAttribute nomDAttr = paramElement.Attribute("D");
                XAttribute nomTVisAttr = paramElement.Attribute("TVis");
                XAttribute refImgIdAttr = paramElement.Attribute("Ref");

                bool valIsValid;
                if (nomDAttr != null)
                    this.nom_d = ReadWriteVals.readDoubleValue( nomDAttr.Value, out valIsValid);
                else
                    this.nom_d = -1.0;

                if (nomTVisAttr != null)
                    this.nom_tv = ReadWriteVals.readDoubleValue( nomTVisAttr.Value, out valIsValid );
                else
                    this.nom_tv = -1.0;

                if (refImgIdAttr != null)
                    this.refImgId = refImgIdAttr.Value;
            }
        }
    }


    /// <summary>
    /// One spectral reference entry together with its start and end time.
    /// </summary>
    [DataContract]
    [KnownType(typeof(XSpectralColorReferenceData))]
    class XSpectralColorReferenceDataRange : SpectralColorReferenceDataRange
    {
        /// <summary>
        /// The source SpectrPos element, which GetReportElem copies.
        /// </summary>
        [DataMember]
        XElement paramElem;

        /// <summary>
        /// The start time is read with interpolation off at both ends, and the end value is
        /// constructed from it. The spectral reference data comes from the same element. A null
        /// element leaves everything unset.
        /// </summary>
        public XSpectralColorReferenceDataRange(XElement paramElement)
        {
            if (paramElement != null)
            {
                XFormatDateTimeData startData = new XFormatDateTimeData(paramElement, false, false); 
                start = startData;
                end = new XFormatDateTimeData(startData);

                // spectral data
                XSpectralColorReferenceData reference = new XSpectralColorReferenceData(paramElement);
                refData = reference;

                paramElem = paramElement;
            }
        }


        /// <summary>
        /// Returns null unless IsValid holds. Otherwise it copies the stored element and adds the
        /// start time.
        /// </summary>
        internal override ReportElement GetReportElem()
        {
            ReportElement elem = null;

            if (this.IsValid())
            {
                elem = new ReportElement(this.paramElem);

                this.AddStartToReportElem(elem);
            }

            return elem;
        }
    }


    /// <summary>
    /// All spectral reference entries of one colour field.
    /// </summary>
    [DataContract]
    [KnownType(typeof(XSpectralColorReferenceDataRange))]
    class XSpectralColorFieldReferenceData : SpectralColorFieldReferenceData
    {
        /// <summary>
        /// Adds one range per SpectrPos child, in document order. The list is created only if there
        /// is at least one such child. A child that throws is not caught here, so it ends the whole
        /// constructor.
        /// </summary>
        public XSpectralColorFieldReferenceData(XElement fieldElement)
        {
            if (fieldElement != null)
            {
                IEnumerable<XElement> pParamElement = fieldElement.Elements("SpectrPos");

                if (pParamElement != null)
                {
                    if (pParamElement.Any())
                    {
                        this.fieldRefData = new List<SpectralColorReferenceDataRange>();
                        foreach (XElement dataElem in pParamElement)
                        {
                            XSpectralColorReferenceDataRange barcodeParamData = new XSpectralColorReferenceDataRange( dataElem );
                            this.fieldRefData.Add(barcodeParamData as SpectralColorReferenceDataRange);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Works like the parameter list's GetReportElem. Null range elements are dropped and the
        /// rest are sorted with ReportElementFormatComparer under an element named elName. Returns
        /// null when nothing remains.
        /// </summary>
        internal override ReportElement GetReportElem(string elName)
        {
            ReportElement fieldElem = null;

            if (this.fieldRefData != null)
            {
                List<ReportElement> refList = new List<ReportElement>();
                foreach (SpectralColorReferenceDataRange refRange in this.fieldRefData)
                {
                    ReportElement elem = refRange.GetReportElem();
                    if (elem != null)
                        refList.Add( elem );
                }
                if (refList.Any())
                {
                    fieldElem = new ReportElement(elName);
                    refList.Sort(new ReportElementFormatComparer());
                    foreach (ReportElement elem in refList)
                    {
                        fieldElem.Add(elem);
                    }
                }
            }

            return fieldElem;
        }
    }


}
