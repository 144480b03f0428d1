/*
 * Builds a defect class value from an XML element: the "value" attribute supplies both the text
 * and a parsed numeric array, and "valueReference" supplies the reference. A null element or a
 * missing attribute leaves the matching inherited fields unset.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using System.Runtime.Serialization;

namespace SyraTro.Reel.XReelProtocol
{
    /// <summary>
    /// Defect class value read from a report element.
    /// </summary>
    [DataContract]
    internal class XDefectClassValData : DefectClassValData
    {
        internal XDefectClassValData(XElement valElem)
        {
            if (valElem != null)
            {
                XAttribute valAttrib = valElem.Attribute("value");
                XAttribute valRefAttrib = valElem.Attribute("valueReference");

                if (valAttrib != null)
                {
                    stringValue = valAttrib.Value;
                    // The numeric array comes from the same text stored in stringValue, so both
                    // fields describe one attribute.
                    numericArrayValue = ReadWriteVals.readDoubleArray(stringValue);
                }
                if (valRefAttrib != null)
                {
                    referenceValue = valRefAttrib.Value;
                }
            }
        }
    }
}
