using System;
using System.Windows;
using System.Xml.Linq;

namespace SyraTro.Reel.XReelProtocol
{
    [System.Runtime.Serialization.DataContract()]   // Internal "class" has data member
    internal class XPositionData : PositionData
    {
        /// <summary> Initializes this data object from a supplied XML <c>pos</c> element.</summary>
        /// 
        /// <param name="posElement"> </param>
        /// 
        /// <exception cref="XReelProtocolException">If the corresponding XML element is missing 
        /// a mandatory attribute or element, or. <para />
        /// If a "not-a-number" value is contained where a number is expected.</exception>
        public XPositionData(XElement posElement)
        {
            // A null element is silently accepted and leaves the object with no linked
            // coordinates; only a present element without coords throws.
            if (posElement != null)   // must not be null - should be a valid pos tag in XML
            {
                XAttribute coordsAttr = posElement.Attribute("coords");
                if (coordsAttr != null)  // attribute must be present
                {
                    // The coords string is parsed into a single rectangle, which becomes the full
                    // section coordinates linked to this position.
                    Rect r = ReadWriteCoords.rectFromCoords(coordsAttr.Value);
                    FullSectionCoords fsc = new FullSectionCoords(r);

                    link(fsc);
                }
                else
                {
                    throw new XReelProtocolException("XML element '" + posElement.Name.ToString()
                        + "' is missing mandatory coords attribute.");
                }
            }
        }

        /// <summary>
        /// Converts the full section coordinates into a coordinate string an places it into
        /// the report element as the <c>coords</c> attribute
        /// </summary>
        /// 
        /// <param name="reportElem">
        /// The <see cref="ReportElement"/> that will be updated with the coords attribute</param>
        /// 
        /// <param name="adaptIn"> The inner (adapted) blob as a rectangle </param>
        /// <param name="adaptLower">
        /// The lower y-adapted blob as a rectangle or <see cref="Rect.Empty"/></param>
        /// <param name="adaptUpper">
        /// The upper y-adapted blob as a rectangle or <see cref="Rect.Empty"/></param>
        public static void AddToReportElement(ReportElement reportElem,
                                              Rect adaptIn, Rect adaptLower, Rect adaptUpper)
        {
            string coordsString = null;

            // The inner blob wins: when it is present, the lower and upper blobs are written as
            // extra attributes instead of replacing coords.
            if (adaptIn != Rect.Empty)
            {
                coordsString = ReadWriteCoords.coordsStringFromRect(adaptIn);

                if (adaptLower != Rect.Empty)
                {
                    reportElem.SetAttributeValue(
                                   "coordsExtLower",
                                   ReadWriteCoords.coordsStringFromRect(adaptLower));
                }

                if (adaptUpper != Rect.Empty)
                {
                    reportElem.SetAttributeValue(
                                   "coordsExtUpper",
                                   ReadWriteCoords.coordsStringFromRect(adaptUpper));
                }
            }
            else if (adaptLower != Rect.Empty)
            {
                coordsString = ReadWriteCoords.coordsStringFromRect(adaptLower);
            }
            else if (adaptUpper != Rect.Empty)
            {
                coordsString = ReadWriteCoords.coordsStringFromRect(adaptUpper);
            }

            // When all three rectangles are empty, the element gets no coords attribute at all.
            if (coordsString != null)
            {
                reportElem.SetAttributeValue("coords", coordsString);
            }
        }
    }
}
