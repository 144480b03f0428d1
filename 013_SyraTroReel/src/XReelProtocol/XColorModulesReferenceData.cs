/*
 * Reads a colour-module reference from one XML element: the nominal RGB and nominal Lab colours
 * through ReadWriteColors.readColor, and the method name as plain text. Every attribute is
 * optional, and a missing attribute or a null element leaves the inherited value unchanged.
 */
using System.Xml.Linq;

namespace SyraTro.Reel.XReelProtocol
{
    [System.Runtime.Serialization.DataContract()]   // Internal "class" has data member
    internal class XColorModulesReferenceData : ColorModulesReferenceData
    {
        public XColorModulesReferenceData(XElement paramElement)
        {
            if (paramElement != null)
            {
                XAttribute nom_rgbAttr = paramElement.Attribute("nom_rgb");
                XAttribute nom_labAttr = paramElement.Attribute("nom_lab");
                XAttribute methodAttr = paramElement.Attribute("method");

                if (nom_rgbAttr != null)
                {
                    nom_rgb = ReadWriteColors.readColor(nom_rgbAttr.Value);
                }

                if (nom_labAttr != null)
                {
                    nom_lab = ReadWriteColors.readColor(nom_labAttr.Value);
                }

                if (methodAttr != null)
                {
                    method = methodAttr.Value;
                }
            }
        }
    }
}
