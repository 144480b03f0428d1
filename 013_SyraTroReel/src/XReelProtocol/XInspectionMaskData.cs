/*
 * Parses one mask definition element into a standard flag, a geometry type, an optional end of
 * validity and a list of geometry property entries, and turns it back into a report element. A
 * mask must carry a geometry type and at least one property child, or parsing throws an
 * XReelProtocolException. For the report, each property is asked for its own report element, and
 * the mask is dropped when none of them produces one.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using System.Runtime.Serialization;
using System.Collections.Generic;

namespace SyraTro.Reel.XReelProtocol
{
    [DataContract]
    [KnownType(typeof(XInspectionMaskProperties))]
    [KnownType(typeof(FormatDateTimeData))]
    [KnownType(typeof(XFormatDateTimeData))]
    class XInspectionMaskData: InspectionMaskData
    {
        /// <summary>
        /// Source element; its name is reused as the report element name.
        /// </summary>
        [DataMember]
        XElement maskElement;

        /// <summary>
        /// Wraps already built mask data with its source element without parsing it again.
        /// </summary>
        internal XInspectionMaskData(XElement elem, InspectionMaskData data) : base(data)
        {
            maskElement=elem;
        }

        public XInspectionMaskData(XElement maskInfoElem) : base()
        {   
            // With a null element every field keeps its base-constructor default.
            if (maskInfoElem!=null)
            {
                XAttribute isStandardAttr=maskInfoElem.Attribute(XReelTag.ISSTANDARD);
                if (isStandardAttr != null)
                {
                    try
                    {
                        // bool.Parse accepts "true" or "false" in any case, with surrounding white
                        // space. Any other value is rethrown as a protocol error.
                        this.isStandard=bool.Parse(isStandardAttr.Value);
                    }
                    catch (FormatException fex)
                    {
                        throw new XReelProtocolException("Invalid Boolean value for xml element "+maskInfoElem.Name.ToString()+" as isstandard", fex);
                    }
                }
                XAttribute geometryTypeAttr=maskInfoElem.Attribute((XReelTag.GEOMTYPE));
                // The geometry type is accepted only when the element has at least one more
                // attribute. An element whose only attribute is the geometry type takes the
                // throwing branch, just like one that has none.
                if (maskInfoElem.Attributes().Count()>1&&geometryTypeAttr!=null)
                {
                    this.geometryType=geometryTypeAttr.Value;
                }
                else
                {
                    throw new XReelProtocolException("An xml mask element '"+EntityType.MASK+EntityType.PROPERTY_GEOMETRY_POSTFIX+"' had no geometry type!");
                }

                XElement endOfValidityElem = maskInfoElem.Element(XReelTag.VALID);
                // Cleared first so that a mask without a validity child has no expiry.
                this.endOfValidity = null;
                if (endOfValidityElem != null) { 
                    try
                    {
                        XFormatDateTimeData endOfValidity=new XFormatDateTimeData(endOfValidityElem);
                        this.endOfValidity = endOfValidity;
                    }
                    catch (XReelProtocolException e)
                    {
                        e.Data.Add("Error", EntityType.MASK+EntityType.PROPERTY_GEOMETRY_POSTFIX);
                        throw e;
                    }
                }

                IEnumerable<XElement> propertyElems=maskInfoElem.Elements(XReelTag.PROPERTYGEOMETRY);
                if (propertyElems != null && propertyElems.Any())
                {
                    // Each property child is parsed in turn; the first one that fails aborts the
                    // whole mask.
                    foreach (XElement elem in propertyElems)
                    {                        
                        XInspectionMaskProperties property=new XInspectionMaskProperties(elem);
                        allProperties.Add(property);
                    }
                }
                else
                {
                    throw new XReelProtocolException("An xml element '"+maskInfoElem.Name.ToString()+"' had no geomtry properties set"); 
                }
                this.maskElement=maskInfoElem;
            }
        }

        internal override ReportElement GetReportElem()
        {
            ReportElement geomInfoElem=null;
            if (allProperties != null)
            {
                List<ReportElement> maskPropertiesReportElems=new List<ReportElement>();
                for (int i=0; i<allProperties.Count; i++)
                {
                    ReportElement elem=allProperties[i].GetReportElem();
                    if (elem != null)
                    {
                        maskPropertiesReportElems.Add(elem);
                    }
                }
                if (maskPropertiesReportElems.Any())
                {
                    // Attributes are written only when set; isstandard is written only when true,
                    // so false and absent read back the same.
                    geomInfoElem=new ReportElement(maskElement.Name.ToString());
                    if (isStandard)
                    {
                        geomInfoElem.SetAttributeValue(XReelTag.ISSTANDARD, isStandard);
                    }
                    if (geometryType != null)
                    {
                        geomInfoElem.SetAttributeValue(XReelTag.GEOMTYPE, geometryType);
                    }
                    if (endOfValidity != null)
                    {
                        ReportElement endOfValidityElem=new ReportElement(XReelTag.VALID);
                        endOfValidity.AddToReportElem(endOfValidityElem);
                        geomInfoElem.Add(endOfValidityElem);
                    }
                    // Properties are put in the order given by ReportElementFormatComparer before
                    // being appended, whatever their input order.
                    maskPropertiesReportElems.Sort(new ReportElementFormatComparer());
                    foreach (ReportElement elem in maskPropertiesReportElems)
                    {
                        geomInfoElem.Add(elem);
                    }
                }
            }
            // Null when there are no properties or none of them produced a report element.
            return geomInfoElem;
        }

    }
}
