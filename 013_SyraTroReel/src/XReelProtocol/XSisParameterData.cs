/*
 * Reads one SIS threshold parameter from an XML element: the error and warning thresholds as
 * doubles, a sensitivity value as an integer, and a comment. All four attributes are mandatory,
 * and a missing attribute or a failed conversion ends construction with an XReelProtocolException.
 * The same time data serves as both start and end of the parameter. GetReportElem turns the kept
 * source element into a report element that carries the start time.
 */
using System;
using System.Runtime.Serialization;
using System.Xml.Linq;

namespace SyraTro.Reel.XReelProtocol
{
    [System.Runtime.Serialization.DataContract()]   // Internal "class" has data member
    [System.Runtime.Serialization.KnownType(typeof(XFormatDateTimeData))]
    internal class XSisParameterData : SisParameterData
    {
        [System.Runtime.Serialization.DataMember()]
        private XElement paramElem;

        public XSisParameterData(XElement paramElement)
        {
            if (paramElement != null)
            {
                XAttribute errThrAttr = paramElement.Attribute("errThreshold");
                XAttribute warnThrAttr = paramElement.Attribute("warnThreshold");
                // The sensitivity attribute's name comes from the resources rather than a literal,
                // so the XML name can differ from the field name.
                XAttribute sensValAttr = paramElement.Attribute(Properties.Resources.SensValXmlLabel);
                XAttribute commentAttr = paramElement.Attribute("comment");

                if (errThrAttr != null && warnThrAttr != null
                        && sensValAttr != null && commentAttr != null)
                {
                    try
                    {
                        bool isInf;
                        errLevel = ReadWriteVals.readDoubleValue(errThrAttr.Value, out isInf);
                        warnLevel = ReadWriteVals.readDoubleValue(warnThrAttr.Value, out isInf);
                        sensVal = ReadWriteVals.readInt32Value(sensValAttr.Value);
                        comment = commentAttr.Value;
                    }
                    catch (Exception e)
                    {
                        // Wrapping keeps the original conversion exception as the inner exception
                        // and names the element, so any failure inside the try reaches callers as
                        // an XReelProtocolException.
                        throw new XReelProtocolException("Value conversion error in " +
                                                         paramElement.Name.ToString() +
                                                         " element.", e);
                    }
                }
                else
                {
                    throw new XReelProtocolException("XML element '" + paramElement.Name.ToString()
                     + "' is missing mandatory attribute.");
                }

                XFormatDateTimeData formdata = new XFormatDateTimeData(
                        paramElement,
                        Properties.Settings.Default.PREFER_CONTROLLER_TIMEZONE_INFORMATION,
                        Properties.Settings.Default.END_INTERVAL_BEHAVIOR);
                start = formdata;
                // start and end get separate objects, so a later change to one does not alter the
                // other.
                end = new XFormatDateTimeData(formdata); // Copy formdata object

                paramElem = paramElement;
            }
        }

        internal override ReportElement GetReportElem()
        {
            ReportElement retElem = new ReportElement(paramElem);
            AddStartToReportElem(retElem);

            return retElem;
        }
    }
}
