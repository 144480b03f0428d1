/*
 * Builds a colour-module measurement from one XML measure element. The element is first parsed as
 * generic measure data through XMeasureData and attached with link; that step covers the position
 * id, the edit history and the time stamps. Then the field id and version, the actual RGB and Lab
 * colours, the colour difference and the name are read from optional attributes. The source
 * element itself is kept as a serialized data member.
 */
using System.Runtime.Serialization;
using System.Xml.Linq;

namespace SyraTro.Reel.XReelProtocol
{
    [System.Runtime.Serialization.DataContract()]   // Internal "class" has data member
    [System.Runtime.Serialization.KnownType(typeof(XMeasureData))]
    internal class XColorModulesMeasureData : ColorModulesMeasureData
    {
        /// <summary>
        /// Kept so the raw XML travels with the object through data-contract serialization; it
        /// stays null when the constructor gets a null element.
        /// </summary>
        [System.Runtime.Serialization.DataMember()]
        private XElement measureElem;

        public XColorModulesMeasureData(XElement measElement)
        {
            if (measElement != null)
            {
                XMeasureData measData = new XMeasureData(measElement);
                link(measData);

                XAttribute fieldIdAttr = measElement.Attribute("field_id");
                if (fieldIdAttr != null)
                {
                    fieldId = fieldIdAttr.Value;
                }

                XAttribute fieldVersionAttr = measElement.Attribute("field_version");
                if (fieldVersionAttr != null)
                {
                    fieldVersion = fieldVersionAttr.Value;
                }

                XAttribute actrgbAttr = measElement.Attribute("act_rgb");
                if (actrgbAttr != null)
                {
                    act_rgb = ReadWriteColors.readColor(actrgbAttr.Value);
                }

                XAttribute actlabAttr = measElement.Attribute("act_lab");
                if (actlabAttr != null)
                {
                    act_lab = ReadWriteColors.readColor(actlabAttr.Value);
                }

                XAttribute deAttr = measElement.Attribute("de");
                if (deAttr != null)
                {
                    bool isInf;
                    // The infinity flag is ignored, as for the other doubles.
                    de = ReadWriteVals.readDoubleValue(deAttr.Value, out isInf);
                }
                else
                {
                    // A missing de attribute yields -1, the same convention the field parameter
                    // data uses for tolerance.
                    de = -1;
                }

                XAttribute nameAttr = measElement.Attribute("name");
                if (nameAttr != null)
                {
                    name = nameAttr.Value;
                }

                measureElem = measElement;
            }
        }
    }
}
