/*
 * Builds an inspection status protocol from XML by turning every child element into a status-info
 * entry, and rebuilds a sorted report element from those entries. Parsing fails if there are no
 * children or if any child is rejected. In the second case the parent element's name is added to
 * the exception data before the exception is rethrown. The source element is stored so the report
 * can reuse its name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.Runtime.Serialization;

namespace SyraTro.Reel.XReelProtocol
{
    [DataContract]
    [KnownType(typeof(XInspectionStatusInfo))]
    internal class XInspectionStatusProtocol : InspectionStatusProtocol
    {
        [DataMember]
        XElement inspectStatusProtocolElement;

        public XInspectionStatusProtocol(XElement statusProtElem)
        {
            if (statusProtElem != null)
            {
                // Every child is taken whatever its name, so each one must be a valid status info
                // element.
                IEnumerable<XElement> statusInfoElements = statusProtElem.Elements();
                if (statusInfoElements.Any())
                {
                    XInspectionStatusInfo xStatInfo;
                    foreach (var xStatInfoElem in statusInfoElements)
                    {
                        try
                        {
                            xStatInfo = new XInspectionStatusInfo(xStatInfoElem);
                            statusInfo.Add(xStatInfo);
                        }
                        catch (XReelProtocolException xre)
                        {
                            // Context goes into the exception's Data so the caller can see which
                            // parent element failed.
                            xre.Data.Add("Failed making " + statusProtElem.Name.ToString() + " status info.", "...");
                            throw xre;
                        }
                    }
                }
                else
                {
                    throw new XReelProtocolException("Required " + statusProtElem.Name.ToString() + " info missing.");
                }
                inspectStatusProtocolElement = statusProtElem;
            }
        }

        internal override ReportElement GetReportElem()
        {
            // Returns null when there are no entries or when no entry produces a report element.
            ReportElement reportElem = null;
            if (statusInfo != null)
            {
                List<ReportElement> inspProtStatInfoReportElems = new List<ReportElement>();
                ReportElement reportElem2;
                for (int i = 0; i < statusInfo.Count; i += 1)
                {
                    // Entries that return null are skipped rather than added as empty children;
                    // the rest are sorted before being added, because order matters in the report.
                    reportElem2 = statusInfo[i].GetReportElem();
                    if (reportElem2 != null)
                    {
                        inspProtStatInfoReportElems.Add(reportElem2);
                    }
                }
                if (inspProtStatInfoReportElems.Any())
                {
                    // Create the report element for the format
                    reportElem = new ReportElement(inspectStatusProtocolElement.Name.ToString());
                    // sort elems - order matters
                    inspProtStatInfoReportElems.Sort(new ReportElementFormatComparer());
                    foreach (var elem in inspProtStatInfoReportElems)
                    {
                        reportElem.Add(elem);
                    }
                }
            }
            return reportElem;
        }
    }
}
