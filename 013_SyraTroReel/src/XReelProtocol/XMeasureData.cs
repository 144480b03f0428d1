/*
 * Parses the common part of a measurement from an XML element and lets a status change be written
 * back into that same element. The constructor reads the position id, collects any
 * defect_status_edit children into edit data, and links time-stamp data built with the
 * application's time-zone and interval settings. SetStatus adds the new status to the in-memory
 * edit list and, when the source element is known, also adds it as a new child element, so the XML
 * keeps the full edit history.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace SyraTro.Reel.XReelProtocol
{
    [System.Runtime.Serialization.DataContract()]   // Internal "class" has data member
    [System.Runtime.Serialization.KnownType(typeof(XFormatDateTimeData))]
    internal class XMeasureData : MeasureData
    {
        private XElement measureElem;

        public XMeasureData(XElement measureElement)
        {
            if (measureElement != null)
            {
                XAttribute measPosIdAttr = measureElement.Attribute("measPos");
                if (measPosIdAttr != null)
                {
                    measPosId = measPosIdAttr.Value;
                }
                else
                {
                    // "N/A" marks a measure element without a measPos attribute, so measPosId is
                    // never null once an element was given.
                    measPosId = "N/A";
                }

                // check if there are any editinfo child elements, if yes, get edit information
                List<XElement> defEditElements = measureElement.Elements("defect_status_edit").ToList();
                if (defEditElements.Any())
                {
                    XDefectEditData ddata = new XDefectEditData(defEditElements);
                    editInfo = ddata;
                }

                XFormatDateTimeData formdata = new XFormatDateTimeData(
                        measureElement,
                        Properties.Settings.Default.PREFER_CONTROLLER_TIMEZONE_INFORMATION,
                        Properties.Settings.Default.END_INTERVAL_BEHAVIOR);
                link(formdata);

                measureElem = measureElement;
            }
        }

        public XMeasureData(XElement measElement, MeasureData data)
            : base(data)
        {
            // This constructor takes its values from an existing MeasureData and only attaches the
            // XML element; passing null gives an object whose SetStatus changes stay in memory
            // only.
            measureElem = measElement;
        }

        public override bool SetStatus(DefectData.DefectStatusType newStatus)
        {
            XDefectEditEntry newEntry = new XDefectEditEntry("defect_status_edit", null, newStatus);

            if (editInfo == null)
            {
                XDefectEditData edData = new XDefectEditData();
                editInfo = edData;
            }

            bool retVal = editInfo.Add(newEntry);

            if (measureElem != null) // The measure element (original data) must be present to persist changes
            {
                if (measureElem.Element("defect_status_edit") != null)
                {
                    var edits = from ed in measureElem.Elements("defect_status_edit")
                                select ed;
                    XElement lastelem = edits.Last();
                    lastelem.AddAfterSelf(newEntry.EditElement());
                }
                else
                {
                    measureElem.AddFirst(newEntry.EditElement());
                }
            }

            return retVal;
        }
    }
}
