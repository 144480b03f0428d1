/*
 * Parses the sensitivity sets section: an optional unit system and a set of sensitivity sets keyed
 * by their ID. Each set is built with the shared defect class definitions and that unit system.
 * The sets are written back as a report element, with each key restored as the ID attribute.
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
    [KnownType(typeof(XInspectionSensSet))]
    class XInspectionSensitivitySets: InspectionSensitivitySets
    {
        [DataMember]
        private XElement sensSetsElement;

        /// <summary>
        /// Wraps existing data with its source element without parsing.
        /// </summary>
        internal XInspectionSensitivitySets(XElement elem, InspectionSensitivitySets data) : base(data)
        {
            sensSetsElement=elem;
        }


        public XInspectionSensitivitySets(XElement sensSetsElem, InspectionDefectClassDefinition classDefinitions) : base()
        {
            if (sensSetsElem != null)
            {
                XAttribute unitSystemAttr=sensSetsElem.Attribute(XReelTag.UNITSYSTEM);
                // The unit system is taken only when it is the element's sole attribute. With any
                // other attribute present, or none at all, it becomes the empty string.
                if (sensSetsElem.Attributes().Count() == 1 && unitSystemAttr != null)
                {
                    this.unitSystem=unitSystemAttr.Value;
                }
                else
                {
                    this.unitSystem="";
                }
                IEnumerable<XElement> sensSetElems = sensSetsElem.Elements(XReelTag.SENSSET);
                if (sensSetElems.Any())
                {
                    string key="";
                    XInspectionSensSet sensSet=null;
                    // Unlike mask definitions, a sensitivity set that has no ID or fails to parse
                    // aborts the whole section.
                    foreach (XElement elem in sensSetElems)
                    {
                        XAttribute keyAttr=elem.Attribute(XReelTag.ID);
                        if (elem.Attributes().Any() && keyAttr != null)
                        {
                            key=keyAttr.Value;
                        }
                        else
                        {
                            throw new XReelProtocolException("In an xml sensitivity set the key is missing or incorrect!");
                        }
                        // Every set is given the section's unit system, which is why that value is
                        // read before this loop.
                        sensSet=new XInspectionSensSet(elem, classDefinitions, this.unitSystem);
                        sensSets.Add(key, sensSet);
                    }
                }
                else
                {
                    throw new XReelProtocolException("An xml sensitivity set element '"+sensSetsElem.Name.ToString()+"' was empty");
                }
                this.sensSetsElement=sensSetsElem;
            }
        }

        internal override ReportElement GetReportElem()
        {
            ReportElement sensSetsElem=null;
            if (sensSets != null)
            {
                // The section element is emitted even when no set produces a report entry; in that
                // case it is empty.
                sensSetsElem=new ReportElement(sensSetsElement.Name.ToString());
                foreach (KeyValuePair<string, InspectionSensSet> entry in sensSets)
                {
                    ReportElement elem=entry.Value.GetReportElem();
                    if (elem != null)
                    {
                        elem.SetAttributeValue(XReelTag.ID, entry.Key);
                        sensSetsElem.Add(elem);
                    }
                }
            }
            return sensSetsElem;
        }
    }
    
}
