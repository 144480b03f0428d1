/*
 * Reads a SIS position from an XML pos element: the coords attribute becomes the linked position
 * data through XPositionData, and every reference child becomes an XSisRefData. A position without
 * reference children is rejected with an XReelProtocolException. GetReportElem reverses this path,
 * writing the coordinates from the adapted sections and then the reference report elements in
 * sorted order. It does so only when at least one reference produces output.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Linq;

namespace SyraTro.Reel.XReelProtocol
{
    [System.Runtime.Serialization.DataContract()]   // Internal "class" has data member
    [System.Runtime.Serialization.KnownType(typeof(XPositionData))]
    [System.Runtime.Serialization.KnownType(typeof(XSisRefData))]
    internal class XSisPositionData : SisPositionData
    {
        public XSisPositionData(XElement posElement)
        {
            if (posElement != null)
            {
                // XPositionData throws when coords is missing, so that check happens before any
                // reference is read.
                XPositionData xpos = new XPositionData(posElement);
                link(xpos);

                IEnumerable<XElement> refElements = posElement.Elements(Properties.Resources.RefTag);

                if (refElements != null)
                {
                    if (refElements.Any())
                    {
                        refDataList = new List<SisRefData>();

                        foreach (XElement xref in refElements)
                        {
                            XSisRefData refData = new XSisRefData(xref);
                            refDataList.Add(refData);
                        }
                    }
                    else
                    {
                        // A position must carry at least one reference child; otherwise
                        // construction fails here.
                        throw new XReelProtocolException("Missing reference sub element in '"
                            + posElement.Name.ToString() + "' element.");
                    }
                }
            }
        }

        internal override ReportElement GetReportElem(string elName)
        {
            ReportElement retElem = null;

            if (IsValid())
            {
                if (refDataList != null)
                {
                    // pre-fetch the report elements to prevent empty position report elements
                    List<ReportElement> refReportElements = new List<ReportElement>();
                    foreach (SisRefData reference in refDataList)
                    {
                        ReportElement thisRefReport = reference.GetReportElem(Properties.Resources.RefTag);
                        if (thisRefReport != null)
                        {
                            refReportElements.Add(thisRefReport);
                        }
                    }

                    if (refReportElements.Any())
                    {
                        retElem = new ReportElement(elName);
                        // Coordinates come from the inner adapted section. When that section is
                        // empty, coords falls back to the lower extended section, then to the
                        // upper one. coordsExtLower and coordsExtUpper are written only alongside
                        // a non-empty inner section, and if all three sections are empty no coords
                        // attribute is set.
                        XPositionData.AddToReportElement(
                                    retElem,
                                    AdaptedSection(),
                                    ExtendedLowerYAdaptedSection(),
                                    ExtendedUpperYAdaptedSection());

                        refReportElements.Sort(new ReportElementFormatComparer());
                        foreach (ReportElement thisRefReport in refReportElements)
                        {
                            retElem.Add(thisRefReport);
                        }
                    }
                }
            }

            return retElem;
        }
    }
}
