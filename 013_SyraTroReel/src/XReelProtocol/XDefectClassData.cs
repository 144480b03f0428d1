/*
 * Builds defect class data from a defect class XML element. It reads the name, the "m" magnitude
 * and the "usId" sensitivity set id attributes, then the element's own values through
 * XDefectClassValData and copyTo, then a dictionary of named Feature children. The source element
 * is kept and later wrapped as the report element, so reports reproduce the XML as read rather
 * than rebuilding it from the fields.
 */
using SyraTro.Reel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Linq;
using SyraTro.Logging;

namespace SyraTro.Reel.XReelProtocol
{
    [DataContract]
    [KnownType(typeof(XDefectClassValData))]

    internal class XDefectClassData : DefectClassData
    {
        /// <summary>
        /// This is part of the data contract, so a deserialized instance can still produce its
        /// report element.
        /// </summary>
        [DataMember]
        XElement defClassElement;

        /// <summary>
        /// A null element yields an object with every field left at its default, including
        /// defClassElement, so GetReportElem then wraps null.
        /// </summary>
        internal XDefectClassData(XElement defectClassElem)
        {
            if (defectClassElem != null)
            {
                XAttribute attElem = defectClassElem.Attribute("name");
                if (attElem != null)
                {
                    className = attElem.Value;
                }

                XAttribute attElem1 = defectClassElem.Attribute("m");
                if (attElem1 != null)
                {
                    bool resultRead;
                    // The infinity flag is ignored, and an unparsable "m" value still sets
                    // magnitude to whatever the reader returns.
                    magnitude = ReadWriteVals.readDoubleValue(attElem1.Value, out resultRead);
                }
                XAttribute attElem2 = defectClassElem.Attribute("usId");
                if (attElem2 != null)
                {
                    sensitivitySetId = attElem2.Value;
                }

                // Value data is read from the class element itself, using the same reader that is
                // applied below to each Feature child.
                XDefectClassValData defectClassValData = new XDefectClassValData(defectClassElem);
                copyTo(defectClassValData);

                XElement featElems = defectClassElem.Element("Features");
                if (featElems != null)
                {
                    IEnumerable<XElement> featElemsEnum = featElems.Elements("Feature");
                    if (featElemsEnum != null)
                    {
                        // features stays unassigned when there is no Features child or it holds no
                        // Feature elements, so it is created only when at least one entry may be
                        // added.
                        if (featElemsEnum.Any())
                        {
                            features = new Dictionary<string, DefectClassValData>();
                            foreach (XElement featElem in featElemsEnum)
                            {
                                string nameAtt = null;
                                XAttribute attElem3 = featElem.Attribute("name");
                                if (attElem3 != null)
                                {
                                    nameAtt = attElem3.Value;
                                }
                                if (nameAtt != null)
                                {
                                    // A feature with a missing or empty name is skipped with a log
                                    // entry. A repeated name keeps the first occurrence and logs
                                    // the later one. In both cases the loop goes on with the next
                                    // feature.
                                    if (nameAtt != "")
                                    {
                                        XDefectClassValData featureVal = new XDefectClassValData(featElem);
                                        if (!features.ContainsKey(nameAtt))
                                        {
                                            features.Add(nameAtt, featureVal);
                                        }
                                        else
                                        {
                                            WriteProtocolLogs.WriteMessage(Log.LogLevel.ERROR, "Stopping processing of features of defect class " + "\"" + nameAtt + "\"" + " for " + className + ". Found feature name already protected.");
                                        }
                                    }
                                    else
                                    {
                                        WriteProtocolLogs.WriteMessage(Log.LogLevel.ERROR, "Stopping processing of features of defect class " + className + ". Found feature name already protected.");
                                    }
                                }
                                else
                                {
                                    WriteProtocolLogs.WriteMessage(Log.LogLevel.ERROR, "Stopping processing of features of defect class " + className + ". Found feature name already protected.");
                                }
                            }
                        }
                    }
                }
                defClassElement = defectClassElem;
            }
        }
        /// <summary>
        /// This wraps the stored source element, so attributes or children not modelled in fields
        /// still appear in the report.
        /// </summary>
        internal override ReportElement GetReportElem()
        {
            return new ReportElement(defClassElement);
        }
    }
}
