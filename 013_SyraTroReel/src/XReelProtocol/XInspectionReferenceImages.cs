/*
 * Reads the reference-image and position-image lists of a reel protocol from XML into
 * image-location entries, and keeps the source element for reporting. Both classes parse the same
 * shape: a parent element whose named children each carry exactly one Id attribute and hold the
 * image file location as text. That location is stored with the protocol path in an ImageLocData
 * under the Id. A malformed child stops parsing with an XReelProtocolException. The internal
 * constructors instead pair an element with data that has already been built, and GetReportElem
 * returns the kept element unchanged as a report element.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.Runtime.Serialization;

namespace SyraTro.Reel.XReelProtocol
{
    [DataContract]
    internal class XInspectionReferenceImages : InspectionReferenceImages
    {
        /// <summary>
        /// Kept so the report can reproduce the input XML; it stays null when the parsing
        /// constructor is given a null element.
        /// </summary>
        [DataMember]
        XElement refImgsElement;

        /// <summary>
        /// Pairs an existing element with data copied through the base constructor, without parsing
        /// anything.
        /// </summary>
        internal XInspectionReferenceImages(XElement elem, InspectionReferenceImages data)
            : base(data)
        {
            refImgsElement = elem;
        }

        public XInspectionReferenceImages(XElement refImgsElem, string protocolPath)
        {

            if (refImgsElem != null)
            {
                string areaId = "";
                string fileName = "";

                // Only children named ReferenceImages are read and others are ignored, but at
                // least one ReferenceImages child is required.
                IEnumerable<XElement> xRefImgs = refImgsElem.Elements("ReferenceImages");
                if (xRefImgs.Any())
                {
                    foreach (var xRefImg in xRefImgs)
                    {
                        XAttribute pathAttrib = xRefImg.Attribute("Id");
                        // The Id must be the only attribute, so a child carrying Id plus any
                        // second attribute is rejected.
                        if ((xRefImg.Attributes().Count() == 1) && pathAttrib != null)
                        {
                            areaId = pathAttrib.Value;
                        }
                        else
                        {
                            throw new XReelProtocolException("If ReferenceImages is present, Id together with the image file location is required.");
                        }
                        // Value joins all text inside the child; only a fully empty value is
                        // refused, so a value of only whitespace passes.
                        fileName = xRefImg.Value;
                        if (fileName == "")
                        {
                            throw new XReelProtocolException("If ReferenceImages is present, the image file location is required.");
                        }
                        // The Id becomes the key, and the location is stored together with
                        // protocolPath.
                        refImgs.Add(areaId, new ImageLocData(fileName, protocolPath));
                    }
                }
                else
                {
                    throw new XReelProtocolException("No " + refImgsElem.Name.ToString() + " info present.");
                }
                refImgsElement = refImgsElem;
            }
        }

        internal override ReportElement GetReportElem()
        {
            return new ReportElement(refImgsElement);
        }
    }

    [DataContract]
    internal class XPositionImages : InspectionReferenceImages
    {
        [DataMember]
        XElement refImgsElement;

        internal XPositionImages(XElement elem, InspectionReferenceImages data)
            : base(data)
        {
            refImgsElement = elem;
        }

        /// <summary>
        /// Follows the same rules as the reference-image parser, but reads children named
        /// PositionImages.
        /// </summary>
        public XPositionImages(XElement posImgsElem, string protocolPath)
        {
            if (posImgsElem != null)
            {
                string id = "";
                string fileName = "";

                IEnumerable<XElement> xPosImgs = posImgsElem.Elements("PositionImages");
                if (xPosImgs.Any())
                {
                    foreach (var xPosImg in xPosImgs)
                    {
                        XAttribute pathAttrib = xPosImg.Attribute("Id");
                        if ((xPosImg.Attributes().Count() == 1) && pathAttrib != null)
                        {
                            id = pathAttrib.Value;
                        }
                        else
                        {
                            throw new XReelProtocolException("If PositionImages is present, Id together with the image file location is required.");
                        }
                        fileName = xPosImg.Value;
                        if (fileName == "")
                        {
                            throw new XReelProtocolException("If PositionImages is present, the image file location is required.");
                        }
                        refImgs.Add(id, new ImageLocData(fileName, protocolPath));
                    }
                }
                else
                {
                    throw new XReelProtocolException("No " + posImgsElem.Name.ToString() + " info present.");
                }
                refImgsElement = posImgsElem;
            }
        }

        internal override ReportElement GetReportElem()
        {
            return new ReportElement(refImgsElement);
        }
    }
}
