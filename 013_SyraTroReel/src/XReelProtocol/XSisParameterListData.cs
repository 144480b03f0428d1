/*
 * Collects the SIS threshold parameters found as child elements of one XML element and turns them
 * back into a single sorted report element. Each child becomes an XSisParameterData, so a child
 * with a missing or bad attribute aborts the whole list with an XReelProtocolException.
 * paramValidList stays null when there are no such children.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace SyraTro.Reel.XReelProtocol
{
    [System.Runtime.Serialization.DataContract()]   // Internal "class" has data member
    [System.Runtime.Serialization.KnownType(typeof(XSisParameterData))]
    internal class XSisParameterListData : SisParameterListData
    {
        public XSisParameterListData(XElement paramElement)
        {
            if (paramElement != null)
            {
                IEnumerable<XElement> paramElements = paramElement.Elements(Properties.Resources.ParamTreshLabel);
                if (paramElements != null)
                {
                    if (paramElements.Any())
                    {
                        paramValidList = new List<SisParameterData>();
                        foreach (XElement xparam in paramElements)
                        {
                            XSisParameterData ddata = new XSisParameterData(xparam);
                            paramValidList.Add(ddata);
                        }
                    }
                }
            }
        }

        internal override ReportElement GetReportElem(string elName)
        {
            ReportElement retElem = null;
            if (paramValidList != null)
            {
                var paramReportElements = new List<ReportElement>();
                foreach (SisParameterData xparam in paramValidList)
                {
                    // Parameters that yield null are skipped instead of being added as empty
                    // entries.
                    ReportElement thisParamReport = xparam.GetReportElem();
                    if (thisParamReport != null)
                    {
                        paramReportElements.Add(thisParamReport);
                    }
                }

                // The wrapper is created only when at least one parameter produced a report
                // element; otherwise the caller gets null rather than an empty elName element.
                if (paramReportElements.Any())
                {
                    retElem = new ReportElement(elName);
                    // Children are sorted with ReportElementFormatComparer before they are added,
                    // so the output order follows that comparer rather than the XML order.
                    paramReportElements.Sort(new ReportElementFormatComparer());
                    foreach (ReportElement thisParamReport in paramReportElements)
                    {
                        retElem.Add(thisParamReport);
                    }
                }
            }

            return retElem;
        }
    }
}
