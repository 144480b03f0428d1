/*
 * Reads an absolute position from a named attribute of an XML element into the inherited pos
 * field. A parse failure becomes a protocol exception that names the attribute.
 */
using SyraTro.Reel;
using System;
using System.Runtime.Serialization;
using System.Xml.Linq;

namespace SyraTro.Reel.XReelProtocol
{
    [DataContract]
    internal class XAbsLocation : AbsPositionLengthUnit
    {

        /// <summary>
        /// A null element is accepted without error and pos keeps its inherited default. A non-null
        /// element that lacks the attribute throws XReelProtocolException.
        /// </summary>
        public XAbsLocation(XElement defectLocElem, string attName)
        {
            if (defectLocElem != null)
            {
                XAttribute defPosAtt = defectLocElem.Attribute(attName);
                if (defPosAtt != null)
                {
                    try
                    {
                        bool resultRead;
                        // Only a FormatException is turned into a protocol error; the infinity
                        // flag is not checked.
                        pos = ReadWriteVals.readDoubleValue(defPosAtt.Value, out resultRead);
                    }
                    catch (FormatException e)
                    {
                        throw new XReelProtocolException("Bad format on " + attName + " attribute of " + DefectDataXML.xDefectLocation + " Element", e);
                    }
                }
                else
                {
                    throw new XReelProtocolException("Inability to find the attribute " + DefectDataXML.xDefPos);
                }
            }
        }
    }
}
