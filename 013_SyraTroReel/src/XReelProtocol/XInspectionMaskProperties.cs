/*
 * Parses one geometry property of a mask: its start time, and a shape given either as a coordinate
 * rectangle or as an ellipse by center, major-axis end point and eccentricity. It also reads
 * either a sensitivity set id or a no-inspect flag, plus an optional z-order. When required data
 * is missing or unreadable, a step throws an XReelProtocolException or rethrows a
 * ReelDataException tagged with the element name. GetReportElem writes the shape back, turning the
 * stored ellipse rectangle and angle into a center and a major-axis end point.
 */
using System;
using System.Windows;
using System.Xml.Linq;
using System.Runtime.Serialization;

namespace SyraTro.Reel.XReelProtocol
{
    [DataContract]
    [KnownType(typeof(XSectionFormatDateTime))]
    class XInspectionMaskProperties: InspectionMaskProperties
    {
        [DataMember]
        XElement maskPropertyElement;

        /// <summary>
        /// Pairs existing property data with its source element without parsing.
        /// </summary>
        public XInspectionMaskProperties(XElement elem, InspectionMaskProperties data) : base(data)
        {
            maskPropertyElement=elem;
        }

        public XInspectionMaskProperties(XElement geomElem): base()
        {
            if (geomElem != null)
            {
                try
                {
                    // The start time is read from the element itself; the end is a separate value
                    // built from it.
                    XFormatDateTimeData datetime=new XFormatDateTimeData(geomElem);
                    this.start=datetime;
                    this.end=new XFormatDateTimeData(datetime);
                }
                catch (XReelProtocolException e)
                {
                    e.Data.Add("Error", EntityType.PROPERTY_GEOMETRY_PREFIX+geomElem.Name.ToString()+EntityType.PROPERTY_GEOMETRY_POSTFIX);
                    throw e;
                }

                XAttribute coordsAttr=geomElem.Attribute(XReelTag.COORDS);
                XAttribute ellipseCenterAttr=geomElem.Attribute(XReelTag.ELLCENTER);
                XAttribute ellipseMajorAttr=geomElem.Attribute(XReelTag.ELLMAJOR);
                XAttribute ellipseEccentricAttr=geomElem.Attribute(XReelTag.ELLECCENTRIC);
                // Rectangle coordinates take precedence: when coords is present, the ellipse
                // attributes are ignored even if all three are given.
                if (coordsAttr!=null)
                {
                    try
                    {
                        Rect coordsRect=ReadWriteCoords.rectFromCoords(coordsAttr.Value);
                        this.coords=new ExtendSectionCoords(coordsRect);
                    }
                    catch (ReelDataException e)
                    {
                        e.Data.Add("Error", EntityType.PROPERTY_GEOMETRY_PREFIX+geomElem.Name.ToString()+EntityType.PROPERTY_GEOMETRY_POSTFIX);
                        throw e;
                    }
                }
                else
                    if (ellipseCenterAttr!=null&&ellipseMajorAttr!=null&&ellipseEccentricAttr!=null)
                    {
                        try
                        {
                            this.ellCenter=new double[2];
                            // Center and major each hold two values, read straight into the two
                            // array slots.
                            ReadWriteCoords.readTwoDoubleCoords(ellipseCenterAttr.Value, out this.ellCenter[0], out this.ellCenter[1]);
                            this.ellMajor=new double[2];
                            ReadWriteCoords.readTwoDoubleCoords(ellipseMajorAttr.Value, out this.ellMajor[0], out this.ellMajor[1]);
                            bool dummy;
                            // The second output of readDoubleValue is not used here.
                            this.ellEccentric=ReadWriteVals.readDoubleValue(ellipseEccentricAttr.Value, out dummy);
                        }
                        catch (ReelDataException e)
                        {
                            e.Data.Add("Error", EntityType.PROPERTY_GEOMETRY_PREFIX+geomElem.Name.ToString()+EntityType.PROPERTY_GEOMETRY_POSTFIX);
                            throw e;
                        }
                    }
                    else
                    {
                        throw new XReelProtocolException("The xml mask property element '"+EntityType.PROPERTY_GEOMETRY_PREFIX+geomElem.Name.ToString()+EntityType.PROPERTY_GEOMETRY_POSTFIX+"' has no geometry to describe the section");
                    }

                XAttribute sensSetIdAttr=geomElem.Attribute(XReelTag.SENSIDREF);
                // A sensitivity set id wins over no-inspect: when the id is present, the property
                // is inspected and any noinspect attribute is not read.
                if (sensSetIdAttr!=null)
                {
                    this.sensSetId=sensSetIdAttr.Value;
                    this.noInspectFlag=false;
                }
                else
                {
                    XAttribute noInspectAttr=geomElem.Attribute(XReelTag.NOINSPECT);
                    if (noInspectAttr!=null)
                    {
                        // Without a sensitivity set the noinspect attribute is required, and
                        // bool.Parse of its value decides the flag.
                        this.sensSetId=null;
                        try
                        {
                            this.noInspectFlag=bool.Parse(noInspectAttr.Value);
                        }
                        catch (FormatException fex)
                        {
                            throw new XReelProtocolException("The xml mask property element '"+EntityType.PROPERTY_GEOMETRY_PREFIX+geomElem.Name.ToString()+EntityType.PROPERTY_GEOMETRY_POSTFIX+"' no noinspect value", fex);
                        }
                    }
                    else
                    {
                        throw new XReelProtocolException("The xml mask property element '"+EntityType.PROPERTY_GEOMETRY_PREFIX+geomElem.Name.ToString()+EntityType.PROPERTY_GEOMETRY_POSTFIX+"' has "+(sensSetIdAttr==null? "no " : "an incorrect ")+"sensor set id AND "+(noInspectAttr==null? "no " : "an incorrect ")+" no inspect attribute (at least one is needed)");
                    }
                }

                XAttribute zorderAttr=geomElem.Attribute(XReelTag.ZORDER);
                if (zorderAttr != null)
                {
                    try
                    {
                        // The z-order is parsed as an unsigned integer and stored as an int; when
                        // the attribute is absent the base value stays.
                        this.zorder=(int)uint.Parse(zorderAttr.Value);
                    }
                    catch (FormatException fex)
                    {
                        throw new XReelProtocolException("The xml mask property element '"+EntityType.PROPERTY_GEOMETRY_PREFIX+geomElem.Name.ToString()+EntityType.PROPERTY_GEOMETRY_POSTFIX+"' no valid zorder value", fex);
                    }
                }
                this.maskPropertyElement=geomElem;
            }
        }

        internal override ReportElement GetReportElem()
        {
            ReportElement geomElem=null;
            // A property that fails IsValid yields null, and the mask data that collects it leaves
            // that property out.
            if (IsValid())
            {
                geomElem=new ReportElement(maskPropertyElement);
                base.AddStartToReportElem(geomElem);
                // The ellipse output is derived from ellNormRect and ellAngle, not from the parsed
                // attribute values. Example: a section with Left 10, Top 20, Width 40 and Height
                // 10 gives center (30, 25); with ellAngle 0 the major end is (30+20·1, 25+20·0) =
                // (50, 25).
                if (ellCenter != null && ellMajor != null)
                {
                    Rect ellNormSect;
                    ellNormSect=ellNormRect.AdaptedSection();
                    double centerLeft=ellNormSect.Left+ellNormSect.Width/2;
                    double centerTop=ellNormSect.Top+ellNormSect.Height/2;
                    string ellipseCenterString=ReadWriteCoords.coordsStringFromValPair(centerLeft, centerTop);
                    geomElem.SetAttributeValue(XReelTag.ELLCENTER, ellipseCenterString);
                    // Half the width serves as the semi-major length, rotated by ellAngle in
                    // radians as Math.Cos and Math.Sin expect.
                    double endMajorLeft=centerLeft+ellNormSect.Width/2*Math.Cos(ellAngle);
                    double endMajorTop=centerTop+ellNormSect.Width/2*Math.Sin(ellAngle);
                    string ellipseMajorString=ReadWriteCoords.coordsStringFromValPair(endMajorLeft, endMajorTop);
                    geomElem.SetAttributeValue(XReelTag.ELLMAJOR, ellipseMajorString);
                    string eccentricityString=ReadWriteVals.valStringFromVal(ellEccentric);
                    geomElem.SetAttributeValue(XReelTag.ELLECCENTRIC, eccentricityString);
                }
                else
                {
                    // Otherwise the rectangle is written from the adapted coordinates section.
                    string coordsString=ReadWriteCoords.coordsStringFromRect(coords.AdaptedSection());
                    geomElem.SetAttributeValue(XReelTag.COORDS, coordsString);
                }               
            }
            return geomElem;

        }
    }
}
