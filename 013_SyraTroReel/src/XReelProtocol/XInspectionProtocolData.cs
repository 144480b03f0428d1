/*
 * Reads inspection protocol settings from XML into the shared inspection model types, and writes
 * parts of them back out as report elements. XInspectionDefectClassDefinition turns each defClass
 * child into an XInspectionDefClass keyed by its type attribute, and each of those carries its own
 * value settings and optional feature sets. XInspectionSensSet hands its value children to
 * XInspectionSensitivityValidList. That list parses each one into an
 * XInspectionSensitivityValueEntry, sorts them, and groups them into valid ranges. A class
 * definition has to be built before the sensitivity sets, because only parameters it defines are
 * kept in the ranges. Bad config is either logged and skipped or thrown as XReelProtocolException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.Runtime.Serialization;
using SyraTro.Logging;
using ValueType = SyraTro.Reel.InspectionValueDefClass.ValueType;

namespace SyraTro.Reel.XReelProtocol
{
    #region XInspectionValueDefClass

    [DataContract]
    internal class XInspectionValueDefClass : InspectionValueDefClass
    {
        /// <summary>
        /// Fills valType, valOrientation and valToken from the element's attributes, so it can
        /// parse both a defClass element and a featureSet element.
        /// </summary>
        public XInspectionValueDefClass(XElement valueDefElem)
        {
            XAttribute valuetypeAttr = valueDefElem.Attribute("valueType");
            XAttribute valueorientAttr = valueDefElem.Attribute("valueOrien");
            XAttribute tokenAttr = valueDefElem.Attribute("token");

            if (valuetypeAttr != null)
            {
                // Enum.TryParse ignores case here, so "Percentage" and "percentage" both parse;
                // any name the enum does not know ends up as none.
                if (!Enum.TryParse<ValueType>(valuetypeAttr.Value, true, out valType))
                {
                    if (valuetypeAttr.Value == "flaw")
                        valType = ValueType.integer;
                    else
                        valType = ValueType.none;
                }
            }
            else
                valType = ValueType.none;

            if (valueorientAttr != null)
            {
                // An orientation name that does not parse quietly becomes none, the same as when
                // the attribute is missing.
                if (!Enum.TryParse<ValueOrientation>(valueorientAttr.Value, true, out valOrientation))
                    valOrientation = ValueOrientation.none;
            }
            else
                valOrientation = ValueOrientation.none;

            // A token list separated by semicolons is split as given, so "yellow;red" becomes two
            // entries. An empty attribute leaves valToken as it was, while a missing attribute
            // gives the two-entry default.
            if (tokenAttr != null)
            {
                string tok = tokenAttr.Value;
                if (tok != "")
                    valToken = tok.Split(';');
            }
            else
                valToken = new string[2] { "yellow", "amber" };
                

        }
    }//XInspectionValueDefClass
    #endregion

    #region XInspectionDefClass

    /// <summary>
    /// Builds one defect class from its defClass element: its value settings, its feature sets
    /// keyed by type, and its display colour.
    /// </summary>
    [KnownType(typeof(XInspectionValueDefClass))]
    [DataContract]
    internal class XInspectionDefClass : InspectionDefClass
    {
        public XInspectionDefClass(XElement defClassElem)
        {
            // The value attributes sit on the defClass element itself. They are parsed into a
            // temporary value definition and handed to copyFrom, so that this object starts out
            // with them.
            XInspectionValueDefClass mainclass = new XInspectionValueDefClass(defClassElem);
            this.copyFrom(mainclass);

            XElement featuresElem = defClassElem.Element("assocDefFeatures");
            if (featuresElem != null)
            {
                // The features dictionary is only created when at least one featureSet child
                // exists; a class without feature sets keeps whatever features value the base
                // class gives it.
                IEnumerable<XElement> featureSetElems = featuresElem.Elements("featureSet");

                if (featureSetElems != null)
                {
                    if (featureSetElems.Any())
                    {
                        features = new Dictionary<string, InspectionValueDefClass>();

                        foreach(XElement featureElem in featureSetElems)
                        {
                            string feat = null;
                            XAttribute featAttr = featureElem.Attribute("type");
                            if (featAttr != null)
                                feat = featAttr.Value;

                            // A featureSet with a missing or empty type attribute has no key to be
                            // stored under, so it is logged and skipped.
                            if ((feat != null)&&(feat != ""))
                            {
                                XInspectionValueDefClass featClass = new XInspectionValueDefClass(featureElem);
                                // For a repeated feature type the first entry is kept, and each
                                // later one with the same type is logged and dropped.
                                if (!features.ContainsKey(feat))
                                    features.Add(feat, featClass);
                                else
                                {
                                    string defClassName = "";
                                    if (defClassElem.Attribute("type") != null)
                                        defClassName = defClassElem.Attribute("type").Value;

                                    WriteProtocolLogs.WriteMessage(Log.LogLevel.ERROR, "features dictionary already contains the keyvalue : " + feat + " , for defectclass over : " + defClassName + ". Features of this class not added.");
                                }
                            }
                            else
                            {
                                string defClassName = "";
                                if (defClassElem.Attribute("type") != null)
                                    defClassName = defClassElem.Attribute("type").Value;

                                WriteProtocolLogs.WriteMessage(Log.LogLevel.ERROR, "feature defclasses elem did not contain all of its attribute values, defect class is : " + defClassName + ". Features of this class not added.");
                            }
                        }//foreach
                    }//if
                }//if
            }//if

            // visColor is only set when a colour attribute exists; the text is handed to
            // read3ColorValue to parse.
            XAttribute colAttr = defClassElem.Attribute("colour");
            if (colAttr != null)
                visColor = ReadWriteColors.read3ColorValue(colAttr.Value);
        }

        /// <summary>
        /// Replaces the flaw value type with integer. The definition constructor calls this only
        /// for the flawPos and flawNeg classes, before they are stored.
        /// </summary>
        internal void PatchFlaw()
        {
            if (valType == ValueType.flaw)
                valType = ValueType.integer;
        }

        /// <summary>
        /// Only acts on a class with no value type whose token list is exactly ["yellow","red"].
        /// That class is changed to a percentage type and its tokens are cleared. Example:
        /// defColour with no valueType and token "yellow;red" goes from none to percentage. Left
        /// without a token attribute, it gets the yellow/amber default and stays unchanged.
        /// </summary>
        internal void PatchColour()
        {
            if (valType == ValueType.none)
            {
                if (valToken != null)
                {
                    if (valToken.Length == 2)
                    {
                        if (valToken[0] == "yellow")
                        {
                            if (valToken[1] == "red")
                            {
                                valType = ValueType.percentage;
                                valToken = null;
                            }
                        }
                    }
                }

            }
        }

    }//XInspectionDefClass

    #endregion

    #region XInspectionDefectClassDefinition

    [KnownType(typeof(XInspectionDefClass))]
    [DataContract]
    internal class XInspectionDefectClassDefinition : InspectionDefectClassDefinition
    {
        /// <summary>
        /// The source element is kept and serialized with the object, because GetReportElem writes
        /// it back out as it was read.
        /// </summary>
        [DataMember()]
        private XElement defClassDefElement;

        /// <summary>
        /// Pairs existing definition data, passed to the base constructor, with the element that
        /// report output will use.
        /// </summary>
        internal XInspectionDefectClassDefinition(XElement elem, InspectionDefectClassDefinition data) : base(data)
        {
            defClassDefElement = elem;
        }

        /// <summary>
        /// Reads every defClass child into allDefClasses, keyed by its type attribute. A null
        /// element skips parsing and is stored as null.
        /// </summary>
        public XInspectionDefectClassDefinition(XElement defClassDefElem)
        {
            if (defClassDefElem != null)
            {
                string id = "";
                IEnumerable<XElement> defClassElems = defClassDefElem.Elements("defClass");


                // A definition element with no defClass children counts as unusable config, so it
                // throws instead of leaving the dictionary empty.
                if(defClassElems.Any())
                {
                    foreach(var defClassElem in defClassElems)
                    {
                        XAttribute idAttr = defClassElem.Attribute("type");
                        if(idAttr != null)
                            id = idAttr.Value;
                        else
                        {
                            WriteProtocolLogs.WriteMessage(Log.LogLevel.ERROR, "XInspectionDefectClassDefinition() A defclass element did not have the expected attribute type saying what defect class it is. This defclass was not added to the dictionary of defclasses.");
                        }

                        // Nothing is built for an empty id; the definition only adds classes under
                        // a non-empty key.
                        if (id != "")
                        {
                            XInspectionDefClass defClassObj = new XInspectionDefClass(defClassElem);

                            //NOTE: we should fix it for the flaw defClass
                            if ((id == "flawPos") || (id == "flawNeg"))
                                defClassObj.PatchFlaw();

                            if (id == "defColour")
                                defClassObj.PatchColour();
                          
                            // When the same type appears twice, possibly across included files,
                            // the first class stays and each repeat is only logged.
                            if(!allDefClasses.ContainsKey(id))
                                allDefClasses.Add(id, defClassObj);
                            else
                                WriteProtocolLogs.WriteMessage(Log.LogLevel.ERROR, "allDefClasses dictionary already contains the keyvalue : " + id + ". Something is funny in the XML config file for defect classes over multiple files (maybe it is included two times?).");
                        }
                    }
                }
                else
                {
                    //defclassdef does not contain the expected input, we throw an exception and stop waving.
                    throw new XReelProtocolException("XInspectionDefectClassDefinition() the passed element named : " + defClassDefElem.Name.ToString() + " does not contain the expected items");
                }
            }

            defClassDefElement = defClassDefElem;
        }

        /// <summary>
        /// The report is built from the stored XML, not from allDefClasses, so the patches and the
        /// deduplication do not show up in it.
        /// </summary>
        internal override ReportElement GetReportElem()
        {
            return new ReportElement(defClassDefElement);
        }
    }//XInspectionDefectClassDefinition
    #endregion

    #region XInspectionSensitivityValueEntry
    
    [DataContract]
    internal class XInspectionSensitivityValueEntry : InspectionSensitivityValueEntry
    {
        /// <summary>
        /// Parses one sensitivity value element. The type attribute names the parameter, the
        /// element text holds the error value, valWarn holds an optional warning value, and the
        /// format and date data come from the same element.
        /// </summary>
        internal XInspectionSensitivityValueEntry(XElement valueElem)
        {
            if (valueElem != null)
            {
                XAttribute paramNameAttr = valueElem.Attribute("type");
                //if we dont have a parameter name, we report error. because then we cant have an invalid sensitivity set. (just skip this one?)
                if (paramNameAttr == null)
                    throw new XReelProtocolException("XInspectionSensitivityValueEntry() the parameter name attribute was not found in element : " + valueElem.Name.ToString());

                // Reading the warning attribute is optional: when it is absent, the warning value
                // is 0.0 and its flag is false.
                XAttribute valueWarningAttr = valueElem.Attribute("valWarn");

                XFormatDateTimeData dateData;
                try
                {
                    // Format and date errors are passed on as XReelProtocolException, with an
                    // extra hint added to the exception's Data before it is rethrown.
                    dateData = new XFormatDateTimeData(valueElem, true, true);
                    link(dateData);
                }
                catch (XReelProtocolException xe)
                {
                    xe.Data.Add("XInspectionSensitivityValueEntry() the xml datetime format data version did not contain the expected content in element : " + valueElem.Name.ToString(), "Maybe this row's format and/or redundancy separator symbol has not been entered, or the format/redundancy tokens have not been entered.");
                    throw xe;
                }


                double val;
                double valwarn;
                bool isValErr;
                bool isValWarn;
                try
                {
                    // readDoubleValue returns the number and sets a flag through its out
                    // parameter. Both are passed on to InspectionParamJustValues.
                    val = ReadWriteVals.readDoubleValue(valueElem.Value, out isValErr);
                    if (valueWarningAttr != null)
                        valwarn = ReadWriteVals.readDoubleValue(valueWarningAttr.Value, out isValWarn); 
                    else
                    {
                        valwarn = 0.0;
                        isValWarn = false;
                    }
                }
                catch (FormatException fe)
                {
                    // A FormatException from either number is wrapped, so callers only need to
                    // handle XReelProtocolException.
                    throw new XReelProtocolException("XInspectionSensitivityValueEntry() the warning value attribute was not found, or a non double is in the error value in element : " + valueElem.Name.ToString() + " with content " + valueElem.Value, fe);
                }

                paramName = paramNameAttr.Value;
                values = new InspectionParamJustValues(isValErr, val, isValWarn, valwarn);
            }
        }

        /// <summary>
        /// Writes this entry's format and date data onto the report element; the parameter name and
        /// values are added by the caller.
        /// </summary>
        internal override void AddToReportElem(ReportElement reportEl)
        {
            XFormatDateTimeData myDateData = new XFormatDateTimeData(this);
            myDateData.AddToReportElem(reportEl);
        }

    }//XInspectionSensitivityValueEntry
    #endregion

    #region XInspectionSensitivityValidList
    
    [KnownType(typeof(XInspectionSensitivityValueEntry))]
    [DataContract]
    internal class XInspectionSensitivityValidList : InspectionSensitivityValidList
    {
        [DataMember()]
        private List<XElement> validListElems;
       
        /// <summary>
        /// Starts with no ranges and an empty element list, so there is something to serialize even
        /// before any data is read.
        /// </summary>
        internal XInspectionSensitivityValidList() : base()
        {
            validListElems = new List<XElement>();
        }

        /// <summary>
        /// A null or empty element list leaves every range field unset. Otherwise each element
        /// becomes an entry, and the distinct parameter names are collected as they appear.
        /// </summary>
        internal XInspectionSensitivityValidList(List<XElement> valueElems, InspectionDefectClassDefinition classDefinitions, string unit)
        {
            if (valueElems != null)
            {
                if (valueElems.Count > 0)
                {
                    List<InspectionSensitivityValueEntry> entrys = new List<InspectionSensitivityValueEntry>();
                    XInspectionSensitivityValueEntry curEntry = null;
                    List<string> validParams = new List<string>();
                    
                    foreach (XElement elem in valueElems)
                    {
                        curEntry = new XInspectionSensitivityValueEntry(elem);
                        entrys.Add(curEntry);

                        if (!validParams.Contains(curEntry.ParamName))
                            validParams.Add(curEntry.ParamName);
                    }

                    // The entries have to be sorted by occurrence before grouping, because a new
                    // range is only opened when an entry does not match the start of the last
                    // range.
                    entrys.Sort(InspectionSensitivityValueEntry.CompareValueEntriesByOccurence);

                    Dictionary<string, InspectionParamValues> initSet = new Dictionary<string, InspectionParamValues>();

                    // The parameter dictionary only gets keys that appear among the entries and
                    // are also defined as defect classes. An entry whose parameter has no defect
                    // class is skipped later.
                    if (classDefinitions != null)
                    {
                        Dictionary<string, InspectionDefClass> allDefClasses = classDefinitions.AllDefClasses;
                        
                        if (allDefClasses != null)
                        {
                            foreach (KeyValuePair<string, InspectionDefClass> defClassKeyVal in allDefClasses)
                            {
                                if (validParams.Contains(defClassKeyVal.Key))
                                {
                                    string unitText = "";
                                    // The unit text follows the value type. With unit "mm", a
                                    // percentage class gets "mm", a velocity class gets "mm/s",
                                    // and any other type gets "".
                                    switch (defClassKeyVal.Value.ValType)
                                    {
                                        case ValueType.percentage: unitText = unit; break;
                                        case ValueType.velocity: unitText = unit + "/s"; break;
                                        default: unitText = ""; break;
                                    }

                                    initSet.Add(defClassKeyVal.Key, new InspectionParamValues(unitText, defClassKeyVal.Value.ValType, defClassKeyVal.Value.ValOrientation, defClassKeyVal.Value.ValToken));
                                }
                            }
                        }
                    }

                    if (entrys != null)
                    {
                        foreach (InspectionSensitivityValueEntry entry in entrys)
                        {
                            if (initSet.ContainsKey(entry.ParamName))
                            {
                                //update values
                                initSet[entry.ParamName].updateValues(entry.Values);

                                if (paramValidList == null)
                                    paramValidList = new List<InspectionSensitivityValidRange>();

                                if (changesList == null)
                                    changesList = new List<List<string>>();

                                //update param valid list
                                if (paramValidList.Count > 0)
                                {
                                    // An entry that StartsWithFormat matches against the last
                                    // range is merged into that range. Any other entry opens a new
                                    // range.
                                    if (paramValidList.Last().StartsWithFormat(entry))
                                        paramValidList.Last().UpdateValues(entry.ParamName, initSet[entry.ParamName]);
                                    else
                                    {
                                        paramValidList.Add(new InspectionSensitivityValidRange(initSet, new RangeFormatDateTimePos(entry, new XFormatDateTimeData(entry))));
                                       
                                        // changesList runs in step with paramValidList: each range
                                        // gets one list of the parameter names that its entries
                                        // set.
                                        changesList.Add(new List<string>());
                                    }
                                }
                                else
                                {
                                    paramValidList.Add(new InspectionSensitivityValidRange(initSet, new RangeFormatDateTimePos(entry, new XFormatDateTimeData(entry))));

                                    changesList.Add(new List<string>());
                                }

                                // Example: sorted entries A, B, A, where the first A and B share a
                                // start and the second A does not. The first range lists [A, B]
                                // and the second lists [A].
                                changesList.Last().Add(entry.ParamName);
                            }
                        }
                    }

                    // The raw elements are only stored when at least one was given.
                    validListElems = valueElems;

                }//if valuelems.count > 0

            }//if valueelems
        }

        /// <summary>
        /// Produces one "value" element for each parameter of each valid range. It carries the
        /// range's start data, the parameter type, the error value as text and the warning value as
        /// the valWarn attribute; ranges that are not valid are left out.
        /// </summary>
        internal override List<ReportElement> GetReportElems()
        {
            List<ReportElement> reportElems = new List<ReportElement>();
            if(ParamValidList != null)
            {
                foreach(InspectionSensitivityValidRange range in ParamValidList)
                {
                    if(range.IsValid())
                    {
                        if(range.Values != null)
                        {
                            foreach(KeyValuePair<string, InspectionParamValues> keyval in range.Values)
                            {
                                ReportElement retElem = new ReportElement("value");

                                range.AddStartToReportElem(retElem);

                                retElem.SetAttributeValue("type", keyval.Key);

                                // An infinite value is written as "-INF" when it is negative and
                                // as ReadWriteVals.__INFINITY_STR otherwise, instead of being
                                // formatted as a number.
                                if (keyval.Value.ErrorValINF)
                                {
                                    if (keyval.Value.ErrorVal < 0.0)
                                        retElem.SetValue("-INF");
                                    else
                                        retElem.SetValue(ReadWriteVals.__INFINITY_STR);
                                }
                                else
                                    retElem.SetValue(ReadWriteVals.valStringFromVal(keyval.Value.ErrorVal));

                                // The warning value follows the same rule for infinity, but goes
                                // into the valWarn attribute rather than the element text.
                                if (keyval.Value.WarnValINF)
                                {
                                    if (keyval.Value.WarnVal < 0.0)
                                        retElem.SetAttributeValue("valWarn", "-INF");
                                    else
                                        retElem.SetAttributeValue("valWarn", ReadWriteVals.__INFINITY_STR); 
                                }
                                else
                                    retElem.SetAttributeValue("valWarn", ReadWriteVals.valStringFromVal(keyval.Value.WarnVal));
                           
                                reportElems.Add(retElem);
                            }
                        }
                    }
                }
            }

            return reportElems;

        }
    }//XInspectionSensitivityValidList
    #endregion

    #region XInspectionSensSet

    [KnownType(typeof(XInspectionSensitivityValidList))]
    [DataContract]
    internal class XInspectionSensSet : InspectionSensSet
    {
        [DataMember()]
        private XElement sensSetElement;

        /// <summary>
        /// Reads the set's flags and names from attributes and its values from value children; a
        /// set with no value children throws. A null element leaves everything unset and stores
        /// null.
        /// </summary>
        public XInspectionSensSet(XElement sensSetElem, InspectionDefectClassDefinition classDefinitions, string unit)
        {
            if (sensSetElem != null)
            {
                XAttribute isStandAttr = sensSetElem.Attribute("isStandard");
                if (isStandAttr != null)
                {
                    try
                    {
                        // Boolean.Parse only accepts "true" or "false" (case-insensitive). Any
                        // other text is logged and read as false, and a missing attribute leaves
                        // isStandard unchanged.
                        isStandard = Boolean.Parse(isStandAttr.Value);
                    }
                    catch
                    {
                        WriteProtocolLogs.WriteMessage(Log.LogLevel.ERROR, "XInspectionSensSet(): the isStandard value attribute in element " + sensSetElem.Name.ToString() + " is not a boolean, this element is not a valid sensitivity set. Reading defaults false." );
                        isStandard = false;
                    }
                }

                XAttribute sysNameAttr = sensSetElem.Attribute("type");
                if (sysNameAttr != null)
                    systemName = sysNameAttr.Value;

                XAttribute cstNameAttr = sensSetElem.Attribute("custType");
                if (cstNameAttr != null)
                    customerName = cstNameAttr.Value;

                IEnumerable<XElement> valueSetElem = sensSetElem.Elements("value");
                if (valueSetElem.Any())
                {
                    XInspectionSensitivityValidList validList = new XInspectionSensitivityValidList(valueSetElem.ToList(), classDefinitions, unit);
                    this.sensitivityParams = validList;
                }
                else
                {
                    throw new XReelProtocolException("XInspectionSensSet() the passed element named : " + sensSetElem.Name.ToString() + " does not contain the expected items");
                }
            }

            sensSetElement = sensSetElem;
        }

        /// <summary>
        /// Returns null when the set has no value parameters or they produce no value elements;
        /// otherwise it returns an element with the same name as the source.
        /// </summary>
        internal override ReportElement GetReportElem()
        {
            ReportElement retElement = null;
            if (sensitivityParams != null)
            {
                List<ReportElement> valueElems = sensitivityParams.GetReportElems();

                if (valueElems != null)
                {
                    if (valueElems.Any())
                    {
                        retElement = new ReportElement(sensSetElement.Name.ToString());

                        retElement.SetAttributeValue("isStandard", isStandard);

                        // Empty names are left out, so a set read without type or custType does
                        // not gain empty attributes.
                        if (systemName != null)
                        {
                            if (systemName != "")
                                retElement.SetAttributeValue("type", systemName);
                        }

                        if (customerName != null)
                        {
                            if (customerName != "")
                                retElement.SetAttributeValue("custType", customerName);
                        }

                        // The value elements are sorted with ReportElementFormatComparer before
                        // they are added, so the output order is decided here rather than by range
                        // order.
                        valueElems.Sort(new ReportElementFormatComparer());

                        foreach (var elem in valueElems)
                            retElement.Add(elem);
                    }
                }
            }
            return retElement;
        }
      
    }//XInspectionSensSet
    #endregion

}//namespace
