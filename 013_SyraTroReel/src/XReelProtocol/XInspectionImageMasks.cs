/*
 * Builds image-mask settings from an XML element: a start time, an image location resolved against
 * the protocol directory, and an optional map of colours keyed by sensitivity set id. The source
 * element is kept so a report entry can be produced from it later. A time-stamp parse error is
 * tagged with the element name and rethrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Windows;
using System.Xml.Linq;

namespace SyraTro.Reel.XReelProtocol
{
    [DataContract]
    [KnownType(typeof(XImageLocData))]
    class XInspectionImageMasks : InspectionImageMasks
    {
        /// <summary>
        /// Source element, kept and serialized so GetReportElem can rebuild the report entry from
        /// it.
        /// </summary>
        [DataMember]
        XElement imgMasksElement;

        public XInspectionImageMasks(XElement imgMasksElem, String protDir): base()
        {
            
            if (imgMasksElem != null)
            {
                // The same parsed time is used as the start and as the base of a separate end
                // value. On failure the element name is added under the "Error" key before the
                // exception is rethrown.
                try
                {
                    XFormatDateTimeData datetime=new XFormatDateTimeData(imgMasksElem);
                    this.start=datetime;
                    this.end=new XFormatDateTimeData(datetime);
                }
                catch (XReelProtocolException e)
                {
                    e.Data.Add("Error", imgMasksElem.Name.ToString());
                    throw e;
                }

                XImageLocData imgLocDef=new XImageLocData(imgMasksElem, protDir);
                this.imgMasksDisplay.img=imgLocDef;

                XElement colorsElem = imgMasksElem.Element(XReelTag.COLORS);
                if (colorsElem != null)
                {
                IEnumerable<XElement> colorElems =  colorsElem.Elements(XReelTag.COLOUR);
                if (colorElems != null && colorElems.Any())
                {
                    // The colour map is created only when at least one colour element exists;
                    // otherwise it keeps whatever the base constructor set.
                    ImgMasksDisplay.colours=new Dictionary<string, ushort[]>();
                    foreach (XElement colorElem in colorElems)
                    {
                        XAttribute sensCoreIdAttr = colorElem.Attribute(XReelTag.SENSIDREF);
                        XAttribute colorRefAttr = colorElem.Attribute(XReelTag.COLOURREF);
                        // Entries are skipped without error when they lack a sensitivity set id or
                        // a colour reference, or when read3ColorValue returns null for the colour
                        // string.
                        if (sensCoreIdAttr != null)
                        {
                            if (sensCoreIdAttr.Value != null && colorRefAttr != null)
                            {
                                ushort[] color=ReadWriteColors.read3ColorValue(colorRefAttr.Value);
                                if (color != null)
                                {
                                    // For a repeated sensitivity set id the first colour is kept
                                    // and later ones are ignored instead of throwing.
                                    if (!imgMasksDisplay.colours.ContainsKey(sensCoreIdAttr.Value))
                                    {
                                        imgMasksDisplay.colours.Add(sensCoreIdAttr.Value, color);
                                    }
                                }
                            }
                        }
                    }
                }
                }
                this.imgMasksElement = imgMasksElem;
            }
        }



        internal override ReportElement GetReportElem()
        {
            // The report entry is built from the stored source element, not from the parsed
            // fields.
            ReportElement imgMasksElem = new ReportElement(imgMasksElement);
            return imgMasksElem;
        }
    }
}
