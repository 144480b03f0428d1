/*
 * Fills the colour-module field parameters from the attributes of one XML element: group name,
 * comment, tolerance, auto-validation flag and Lab reference colour. Each attribute is optional,
 * and a missing one leaves its field untouched, except tolerance, which then becomes -1. A null
 * element leaves every field at its inherited default.
 */
using System;
using System.Xml.Linq;


namespace SyraTro.Reel.XReelProtocol
{
    [System.Runtime.Serialization.DataContract()]   // Internal "class" has data member
    internal class XColorModulesFieldParameterData : ColorModulesFieldParameterData
    {
        public XColorModulesFieldParameterData(XElement paramElement)
        {
            if (paramElement != null)
            {
                XAttribute groupnameAttr = paramElement.Attribute("groupname");
                XAttribute toleranceAttr = paramElement.Attribute("tolerance");
                XAttribute labrefAutoValidAttr = paramElement.Attribute("labrefAutoValid");
                XAttribute labrefAttr = paramElement.Attribute("labref");
                XAttribute commentAttr = paramElement.Attribute("comment");

                if (groupnameAttr != null)
                {
                    groupName = groupnameAttr.Value;
                }

                if (toleranceAttr != null)
                {
                    bool isInf;
                    // The infinity flag is ignored, and an unparsable tolerance keeps
                    // whatever value readDoubleValue returns.
                    tolerance = ReadWriteVals.readDoubleValue(toleranceAttr.Value, out isInf);
                }
                else
                {
                    // An absent tolerance attribute is recorded as -1 instead of keeping the
                    // inherited value.
                    tolerance = -1;
                }

                if (labrefAutoValidAttr != null)
                {
                    // Boolean.Parse accepts only "True" or "False" in any letter case, so a value
                    // such as "1" or "yes" throws FormatException out of the constructor.
                    labRefAutoValid = Boolean.Parse(labrefAutoValidAttr.Value);
                }

                if (labrefAttr != null)
                {
                    labRef = ReadWriteColors.readColor(labrefAttr.Value);
                }

                if (commentAttr != null)
                {
                    comment = commentAttr.Value;
                }
            }
        }
    }
}
