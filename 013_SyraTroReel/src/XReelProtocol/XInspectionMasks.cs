/*
 * Parses the masks section into either a keyed set of mask definitions or a single image-masks
 * block, and writes the chosen form back as a report element. Mask definition children take
 * precedence: the image-masks child is read only when there are none, and a section with neither
 * throws. Each mask definition is parsed on its own, so a bad one is logged and skipped while the
 * rest are kept.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Windows;
using System.Xml.Linq;
using SyraTro.Logging;

namespace SyraTro.Reel.XReelProtocol
{
    [DataContract]
    [KnownType(typeof(XInspectionMaskData))]
    [KnownType(typeof(XInspectionImageMasks))]
    class XInspectionMasks: InspectionMasks
    {
        [DataMember]
        XElement masksElement;
        public XInspectionMasks(XElement masksElem, String protDir)
        {
            if (masksElem != null)
            {
                // Both children are looked up first; which one is used depends only on whether any
                // mask info element exists.
                IEnumerable<XElement> maskElems=masksElem.Elements(XReelTag.MASKINFO);
                XElement imgMaskElem=masksElem.Element(XReelTag.IMGMASKS);
                if (maskElems.Any())
                {
                    string key="";
                    XInspectionMaskData maskData=null;

                    // key and maskData are overwritten on each pass; a failure before Add leaves
                    // no entry for that element in masks.
                    foreach (XElement elem in maskElems)
                    {
                        try
                        {
                            XAttribute keyAttr=elem.Attribute(XReelTag.ID);
                            if (keyAttr !=null)
                            {
                                key=keyAttr.Value;
                            }
                            else
                            {
                                throw new XReelProtocolException("In the xml mask element '"+elem.Name.ToString()+"' the key is missing or incorrect!");
                            }
                            maskData=new XInspectionMaskData(elem);
                            masks.Add(key, maskData);
                        }
                        catch (Exception ex)
                        {
                            WriteProtocolLogs.WriteExceptionMessage("An exception occurred while parsing an echo mask element. Info that might help fixing the problem: ", ex.ToString());
                        }
                    }
                }
                else if (imgMaskElem != null)
                {
                    // Unlike mask definitions, errors from the image-masks block propagate to the
                    // caller.
                    XInspectionImageMasks imageMasksInfo=new XInspectionImageMasks(imgMaskElem, protDir);
                    this.imageMasks=imageMasksInfo;
                }
                else
                {
                    throw new XReelProtocolException("The xml mask element '"+masksElem.Name.ToString()+"' was empty!");
                }
                this.masksElement=masksElem;
            }
        }

        internal override ReportElement GetReportElem()
        {
            ReportElement masksElem = null;

            // Needs masksElement set by the parsing constructor; with a null source element the
            // section is left out of the report.
            if (masksElement == null)
                return null;
            masksElem = new ReportElement(masksElement.Name.ToString());

            // Image masks are reported instead of the keyed masks whenever they are set. Each
            // keyed mask gets its key written back as the ID attribute, and masks whose own report
            // is null are left out.
            if (imageMasks != null)
            {
                ReportElement imgMasksElem=imageMasks.GetReportElem();
                if (imgMasksElem != null)
                    masksElem.Add(imgMasksElem);
            }
            else
                if (masks != null)
                {                   
                    foreach (KeyValuePair<string, InspectionMaskData> entry in masks)
                    {
                        ReportElement elem=entry.Value.GetReportElem();
                        if (elem != null)
                        {
                            elem.SetAttributeValue(XReelTag.ID, entry.Key);
                            masksElem.Add(elem);
                        }
                    }
                }
                else
                {
                    // With neither image masks nor a mask collection there is nothing to report,
                    // so the section element is discarded.
                    masksElem = null;
                }

            return masksElem;
        }
    }
    
}
