/*
 * Builds a SIS measurement from one XML measure element, combining the generic measure data from
 * XMeasureData with a rating and an optional clipping image built from the clip child and
 * protPath. The source element is kept and serialized with the object. GetReportElem copies that
 * element into a report element and adds the time data. SetStatus appends a defect_status_edit
 * child to it in the same way XMeasureData does.
 */
using System.Linq;
using System.Xml.Linq;

namespace SyraTro.Reel.XReelProtocol
{
    [System.Runtime.Serialization.DataContract()]   // Internal "class" has data member
    [System.Runtime.Serialization.KnownType(typeof(XFormatDateTimeData))]
    [System.Runtime.Serialization.KnownType(typeof(XMeasureData))]
    [System.Runtime.Serialization.KnownType(typeof(XExtClipImageData))]
    internal class XSisMeasureData : SisMeasureData
    {
        [System.Runtime.Serialization.DataMember()]
        private XElement measureElem;

        public XSisMeasureData(XElement measElement, string protPath)
        {
            if (measElement != null)
            {
                XMeasureData measData = new XMeasureData(measElement);
                link(measData);

                XAttribute ratingAttr = measElement.Attribute("rating");
                if (ratingAttr != null)
                {
                    bool isInf;
                    // The infinity flag is ignored; a missing rating leaves the inherited default.
                    rating = ReadWriteVals.readDoubleValue(ratingAttr.Value, out isInf);
                }

                // classification is not in
                // it is in SisMeasureData as a non-initialized value

                XElement clipping = measElement.Element(Properties.Resources.ClipTag);
                if (clipping != null)
                {
                    XExtClipImageData clipImgData = new XExtClipImageData(clipping, protPath);
                    // Without a clip child, imageInfo is left as inherited, so image data exists
                    // only for measures that carry one.
                    imageInfo = clipImgData;
                }

                measureElem = measElement;
            }
        }

        internal override ReportElement GetReportElem()
        {
            ReportElement retElem = null;

            // An invalid measurement produces no report element, and the caller gets null.
            if (IsValid())
            {
                retElem = new ReportElement(measureElem);

                // The time data is rebuilt from this object rather than from the XML, so the
                // report carries the time values as this object currently holds them.
                XFormatDateTimeData formdata = new XFormatDateTimeData(this);
                formdata.AddToReportElem(retElem);
            }

            return retElem;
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
                // New edits go right after the last existing defect_status_edit child, or become
                // the first child when there is none, so all edit elements stay together in the
                // order SetStatus was called.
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
