/*
 * Reads one SIS reference from an XML element: a mandatory id attribute, plus time data used as
 * both start and end of the reference. A missing id, or an XReelProtocolException from the time
 * data, ends construction with that exception type. GetReportElem writes the start time and the id
 * into a report element named by the caller, or returns null when the reference is not valid.
 */
using System;
using System.Xml.Linq;

namespace SyraTro.Reel.XReelProtocol
{
    [System.Runtime.Serialization.DataContract()]   // Internal "class" has data member
    [System.Runtime.Serialization.KnownType(typeof(XFormatDateTimeData))]
    internal class XSisRefData : SisRefData
    {
        public XSisRefData(XElement refElement)
        {
            if (refElement != null)
            {
                XAttribute refIdAttr = refElement.Attribute("id");
                if (refIdAttr != null)
                {
                    refId = refIdAttr.Value;
                }
                else
                {
                    throw new XReelProtocolException("Required id attribute not found in '"
                            + refElement.Name.ToString() + "' element.");
                }

                try
                {
                    XFormatDateTimeData formdata = new XFormatDateTimeData(
                        refElement,
                        Properties.Settings.Default.PREFER_CONTROLLER_TIMEZONE_INFORMATION,
                        Properties.Settings.Default.END_INTERVAL_BEHAVIOR);
                    start = formdata;
                    end = new XFormatDateTimeData(formdata); // Copy formdata object
                }
                catch (XReelProtocolException e)
                {
                    // The exception gets an INFO entry naming the reference id and element before
                    // it is rethrown, so the message points to the faulty measure interval.
                    e.Data.Add("INFO", "Ref ID: " + refId + " of " + refElement.Name.ToString()
                                        + " has errors in the measure interval.");
                    throw e;
                }
            }
        }

        internal override ReportElement GetReportElem(string elName)
        {
            ReportElement retElem = null;

            if (IsValid())
            {
                retElem = new ReportElement(elName);
                AddStartToReportElem(retElem);
                retElem.SetAttributeValue("id", refId);
            }

            return retElem;
        }
    }
}
