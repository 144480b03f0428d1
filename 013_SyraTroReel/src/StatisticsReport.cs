/*
 * Builds an XML statistics report for a reel from length totals by lane and status, either
 * directly from a ReelStatistics source or by summing several earlier reports. The first
 * constructor fills a module-keyed table and a class-name-keyed table with
 * StatisticsReportModuleData built by CalcAllStatsLens and CalcSampleStatistics. The second
 * constructor adds up the same two tables taken from each part report. Both constructors finish by
 * calling WriteAllStatsToReportElem, which builds the element tree from the two tables through
 * WriteStatsLens, so the tables must be complete before that call. The finished tree is read
 * through ReportElem.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

using SyraTro.Logging;

namespace SyraTro.Reel
{
    public class StatisticsReport
    {
        /// <summary>
        /// Root of the output tree, set by WriteAllStatsToReportElem; it stays null when the merge
        /// constructor receives a null list.
        /// </summary>
        private ReportElement reportElem;
        /// <summary>
        /// Holds the combined entry under modulCombNm plus one entry per other module whose status
        /// lengths are above zero. A module without data has no entry here and so gets no element
        /// in the output.
        /// </summary>
        private Dictionary<InspectionModules, StatisticsReportModuleData> moduleLenData;
        /// <summary>
        /// Stays null in the first constructor when the reel has no status lengths or the combined
        /// calculation fails; in that case the combined entry is also absent.
        /// </summary>
        private Dictionary<string, StatisticsReportModuleData> module100ClassesLenData;
        /// <summary>
        /// Reads the whole-reel data first and then each module. Each piece is added only when its
        /// source has non-zero length, so an unused module leaves no entry.
        /// </summary>
        internal StatisticsReport(ReelStatistics statData)
        { // Create a statistics report with data from specified statistics
            moduleLenData = new Dictionary<InspectionModules, StatisticsReportModuleData>();
            // moduleAll gives the status lengths of the whole reel. They are reused as statusLen
            // for the combined entry and for every class entry built here.
            StatisticsLenData allInspLen = statData.GetCurrReelLengthByStatus(InspectionModules.moduleAll);
            if (allInspLen != null)
            { // Skip the other calculations if there are not any inspection data.
                // Both lengths at zero means inspection has not started, so neither the combined
                // entry nor the class table is created; the per-module loop below still runs.
                if (allInspLen.InactiveLength > 0 || allInspLen.ActiveLength > 0)
                {
                    // The true-flag lane table becomes the uses side and the false-flag table the
                    // length side, following the argument order of the CalcAllStatsLens call
                    // below.
                    Dictionary<string, StatisticsAllLenData> macuIndApxLens = statData.GetAllDef100MacuLengthsByLane(true);
                    Dictionary<string, StatisticsAllLenData> macu100MuLens = statData.GetAllDef100MacuLengthsByLane(false);
                    StatisticsReportModuleData macuAllStatsLen = CalcAllStatsLens(macu100MuLens, macuIndApxLens);
                    if (macuAllStatsLen != null)
                    {
                        // The combined entry carries the whole-reel status lengths rather than
                        // lengths of its own.
                        macuAllStatsLen.statusLen = allInspLen;
                        moduleLenData.Add(InspectionModules.modulCombNm, macuAllStatsLen);
                        // Loop through the class names added at the time of defect addition and create report
                        Dictionary<string, Dictionary<string, StatisticsAllLenData>> indApx100ClassesLens = statData.GetDef100ClassesLengthsByLane(true);
                        Dictionary<string, Dictionary<string, StatisticsAllLenData>> classes100MuLens = statData.GetDef100ClassesLengthsByLane(false);
                        // Created before the null checks, so a failed class lookup leaves an empty
                        // table and the writer then adds no group_classes element.
                        module100ClassesLenData = new Dictionary<string, StatisticsReportModuleData>();
                        if (indApx100ClassesLens != null && classes100MuLens != null)
                        {
                            // Class names come from the false-flag table. A class present only in
                            // the true-flag table is ignored, and one missing from the true-flag
                            // table is skipped without a log message.
                            foreach (string className in classes100MuLens.Keys)
                            {
                                if (indApx100ClassesLens.ContainsKey(className))
                                {
                                    if (classes100MuLens.ContainsKey(className))
                                    {
                                        StatisticsReportModuleData currClassReport = CalcAllStatsLens(classes100MuLens[className], indApx100ClassesLens[className]);
                                        if (currClassReport != null)
                                        {
                                            // Every class shares the same whole-reel status
                                            // object, so its inactive_len and active_len equal
                                            // those of the combined module.
                                            currClassReport.statusLen = allInspLen;
                                            module100ClassesLenData.Add(className, currClassReport);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // Now calculate the statistics for all inspection modules and write to element
            foreach (InspectionModules currMaMo in Enum.GetValues(typeof(InspectionModules)))
            { // Do not calulate for all modular and combined.
                // moduleAll only supplies whole-reel status, and modulCombNm already has its entry
                // from above. Passing modulCombNm to CalcSampleStatistics could add the same key a
                // second time and make Dictionary.Add throw.
                if (currMaMo != InspectionModules.moduleAll && currMaMo != InspectionModules.modulCombNm)
                {
                    CalcSampleStatistics(statData, currMaMo);
                }
            }
            // Runs in every case, so ReportElem is not null after this constructor. With no data
            // at all it holds a bare statistics element.
            WriteAllStatsToReportElem();
        }
        /// <summary>
        /// Merges parts by module and by class name into totals of their own, so the parts' data
        /// stays unchanged.
        /// </summary>
        internal StatisticsReport(List<StatisticsReport> partReports)
        { // Create a statistics report with data from specified report part list
            moduleLenData = new Dictionary<InspectionModules, StatisticsReportModuleData>();
            // Unlike in the first constructor, the class table is always non-null here, even when
            // no part has class data.
            module100ClassesLenData = new Dictionary<string, StatisticsReportModuleData>();
            if (partReports != null)
            {
                // Parts are summed key by key. If two parts both hold lane A of one module with 4
                // and 6 meters of active defects, the total's lane A shows 10. Sample counts add
                // up the same way, and the total's sampleValid is set if any part's flag is set.
                foreach (StatisticsReport report in partReports)
                {
                    foreach (KeyValuePair<InspectionModules, StatisticsReportModuleData> kvp in report.moduleLenData)
                    {
                        if (!moduleLenData.ContainsKey(kvp.Key)) // Module data not present for this module: an empty total of its own
                        {
                            // A fresh statusLen is needed because StatisticsReportModuleData.Add
                            // calls statusLen.Add without a null check, and the default
                            // constructor leaves statusLen null.
                            moduleLenData.Add(kvp.Key, new StatisticsReportModuleData() { statusLen = new StatisticsLenData() });
                        }
                        // Append data on current.
                        moduleLenData[kvp.Key].Add(kvp.Value);
                    }
                    // Add the custom class statistics data being calculated from a moduled reel
                    if (report.module100ClassesLenData != null)
                    {
                        foreach (KeyValuePair<string, StatisticsReportModuleData> kvp in report.module100ClassesLenData)
                        {
                            if (!module100ClassesLenData.ContainsKey(kvp.Key)) // Class data not present: an empty total of its own
                            {
                                module100ClassesLenData.Add(kvp.Key, new StatisticsReportModuleData() { statusLen = new StatisticsLenData() });
                            }
                            // Append related data
                            module100ClassesLenData[kvp.Key].Add(kvp.Value);
                        }
                    }
                }
                // Sits inside the null check, so a null list leaves ReportElem null, while an
                // empty list still yields a bare statistics element.
                WriteAllStatsToReportElem();
            }
        }
        /// <summary>
        /// Returns the tree built at construction. Nothing rebuilds it afterwards.
        /// </summary>
        internal ReportElement ReportElem { // General access function for report XML element containing the statistics
            get { return reportElem; }
        }
        /// <summary>
        /// Adds one entry for the given module when the module has any status length.
        /// Dictionary.Add throws if the module already has an entry, so each module may be passed
        /// only once per report.
        /// </summary>
        private void CalcSampleStatistics(ReelStatistics statData, InspectionModules type)
        { // Calculate report part for sample statistics and add to list
            StatisticsLenData modStats = statData.GetCurrReelLengthByStatus(type);
            if (modStats != null)
            {
                if (modStats.ActiveLength + modStats.InactiveLength > 0) // A non zero length must be checked to indicate that the stats has been started.
                {
                    Dictionary<string, StatisticsAllLenData> indApxByLane = statData.GetMacuLengthByLaneAndStatus(true, type);
                    Dictionary<string, StatisticsAllLenData> mu100ByLane = statData.GetMacuLengthByLaneAndStatus(false, type);
                    // The argument order matches the constructor's: false-flag data goes to the
                    // length side and true-flag data to the uses side.
                    StatisticsReportModuleData modStatsReport = CalcAllStatsLens(mu100ByLane, indApxByLane);
                    // The sample counters are read whether or not lane data could be computed.
                    int sampleNbGood;
                    int sampleNbFail;
                    statData.GetSampleMeasStats(type, out sampleNbGood, out sampleNbFail);
                    // When the lane tables do not match, CalcAllStatsLens logs an error and
                    // returns null. The empty object keeps the module in the report with its
                    // status lengths and sample counts, but with no group_lanes element.
                    if (modStatsReport == null)
                    {
                        modStatsReport = new StatisticsReportModuleData();
                    }
                    modStatsReport.statusLen = modStats;
                    modStatsReport.sampleValid = true; // Valid data since not null
                    modStatsReport.sampleNbGood = sampleNbGood;
                    modStatsReport.sampleNbFail = sampleNbFail;
                    moduleLenData.Add(type, modStatsReport);
                }
            }
        }
        /// <summary>
        /// Returns null after logging unless the length side is non-empty, the uses side exists and
        /// both sides have the same number of lanes. Equal counts do not guarantee equal keys: with
        /// length lanes A and B and uses lanes A and C, A is added, B is logged and skipped, C is
        /// never read, and the result holds one lane.
        /// </summary>
        private StatisticsReportModuleData CalcAllStatsLens(Dictionary<string, StatisticsAllLenData> lenByLaneAndStatus, Dictionary<string, StatisticsAllLenData> usesByLaneAndStatus)
        { // Create report data object (and subobjects) from the two provided length data dictionaries.
            StatisticsReportModuleData retValue = null;
            if (lenByLaneAndStatus != null)
            {
                if (lenByLaneAndStatus.Any() && usesByLaneAndStatus != null)
                {
                    if (usesByLaneAndStatus.Count == lenByLaneAndStatus.Count)
                    { // Sensible to create/calculate statistics
                        // The three masks select the unitOrigPix, meter and foot views of the same
                        // length-side lane entry.
                        uint origUnitMask = (uint)PixLengthUnits.unitOrigPix;
                        uint mUnitMask = (uint)PixLengthUnits.unitMeter;
                        uint ftUnitMask = (uint)PixLengthUnits.unitFoot;
                        retValue = new StatisticsReportModuleData();
                        foreach (string lane in lenByLaneAndStatus.Keys)
                        {
                            if (usesByLaneAndStatus.ContainsKey(lane))
                            { // Can't add without both.
                                StatisticsDividerAllLenData orig = lenByLaneAndStatus[lane].GetDividerLengthData(origUnitMask);
                                StatisticsDividerAllLenData mUnit = lenByLaneAndStatus[lane].GetDividerLengthData(mUnitMask);
                                StatisticsDividerAllLenData ftUnit = lenByLaneAndStatus[lane].GetDividerLengthData(ftUnitMask);
                                // Only the uses side is read with unitPixNone, and its values are
                                // later written as the len_pix_ attributes.
                                StatisticsDividerAllLenData uses = usesByLaneAndStatus[lane].GetDividerLengthData((uint)PixLengthUnits.unitPixNone); // Uses is above zero in good data
                                // The four-argument constructor only assigns its arguments, so the
                                // report keeps the objects returned by GetDividerLengthData.
                                retValue.dividerLensByLane.Add(lane, new StatisticsReportModuleDividerLens(orig, mUnit, ftUnit, uses));
                            }
                            else
                            {
                                WriteProtocolLogs.WriteErrorMessage("Cannot calculate statistics with status " + lane + " because it is not available in list of uses.");
                            }
                        }
                    }
                }
            }
            // Reached for every failed precondition, including an empty length side, so one
            // message covers them all. A result in which every lane was skipped is still returned,
            // non-null and empty, without this message.
            if (retValue == null)
            {
                WriteProtocolLogs.WriteErrorMessage("Cannot calculate statistics. Length by lane and status or usage by lane or status is not available.");
            }
            return retValue;
        }
        /// <summary>
        /// Builds the element tree from the two tables and replaces any earlier reportElem.
        /// </summary>
        private void WriteAllStatsToReportElem()
        { // Create a xml node tree with all length values in the custom attribute of the node itself.
            reportElem = new ReportElement("statistics");
            // First add the regular inspection modules lengths
            ReportElement currModuleStatsElem = null;
            // Every module other than the combined one is collected here. The combined element
            // therefore sits directly under statistics, and group_sample is added after the loop
            // as the last child.
            ReportElement sampleModMoCoElems = new ReportElement("group_sample"); // Prepare sample modules
            // Write the defect lengths to the report element
            foreach (KeyValuePair<InspectionModules, StatisticsReportModuleData> kvp in moduleLenData)
            {
                // The element name is the enum member's name, so renaming a member changes the
                // XML.
                currModuleStatsElem = new ReportElement(kvp.Key.ToString());
                WriteStatsLens(currModuleStatsElem, moduleLenData[kvp.Key]);
                if (kvp.Key == InspectionModules.modulCombNm)
                {
                    // Add the custom class statistics data being calculated from a moduled reel
                    ReportElement orgElem;
                    ReportElement classElem;
                    if (module100ClassesLenData != null)
                    {
                        orgElem = new ReportElement("group_classes");
                        foreach (KeyValuePair<string, StatisticsReportModuleData> classKvp in module100ClassesLenData)
                        {
                            classElem = new ReportElement("class"); // Add structure with data for current class name
                            // The class name goes into attribute n, the same attribute used for
                            // lane names.
                            classElem.SetAttributeValue("n", classKvp.Key);
                            WriteStatsLens(classElem, module100ClassesLenData[classKvp.Key]);
                            orgElem.Add(classElem);
                        }
                        // Add the class elements to the report if anything was actually added
                        if (orgElem.Elements() != null)
                        {
                            // An empty class table leaves out group_classes rather than writing an
                            // empty group.
                            if (orgElem.Elements().Any())
                            {
                                currModuleStatsElem.Add(orgElem);
                            }
                        }
                    }
                    reportElem.Add(currModuleStatsElem);
                }
                else
                {
                    sampleModMoCoElems.Add(currModuleStatsElem);
                }
            }
            // Add the sample modules to the report if anything was actually added
            if (sampleModMoCoElems.Elements() != null)
            {
                // With no module data other than the combined entry, group_sample is left out.
                if (sampleModMoCoElems.Elements().Any())
                {
                    reportElem.Add(sampleModMoCoElems);
                }
            }
        }
        /// <summary>
        /// Writes the status lengths as inactive_len and active_len child elements, then a
        /// group_lanes element with one lane child per lane, then a sample element. Each part is
        /// skipped when its data is missing.
        /// </summary>
        private void WriteStatsLens(XElement moduleStatsElem, StatisticsReportModuleData allStatsLenData)
        { // Write values in allStatsLenData to moduleStatsElem by adding attributes and sub-elements
            if (allStatsLenData != null)
            {
                if (allStatsLenData.statusLen != null)
                {
                    moduleStatsElem.Add(new ReportElement(new XElement("inactive_len", ReadWriteCoords.lenStringFromVal(allStatsLenData.statusLen.InactiveLength))));
                    moduleStatsElem.Add(new ReportElement(new XElement("active_len", ReadWriteCoords.lenStringFromVal(allStatsLenData.statusLen.ActiveLength))));
                }
                if (allStatsLenData.dividerLensByLane != null)
                {
                    if (allStatsLenData.dividerLensByLane.Any())
                    {
                        // Written only when at least one lane exists, so GetAllLens below always
                        // has a non-null table and at least one lane to sum.
                        XElement laneStatsElem = new ReportElement("group_lanes");
                        foreach (KeyValuePair<string, StatisticsReportModuleDividerLens> kvp in allStatsLenData.dividerLensByLane)
                        {
                            XElement currLaneElem = new ReportElement("lane");
                            currLaneElem.SetAttributeValue("n", kvp.Key);
                            StatisticsDividerAllLenData currLen;
                            // Original-unit values are formatted with lenStringFromVal, while
                            // meters and feet use intStringFromVal.
                            currLen = kvp.Value.origUnitLen;
                            currLaneElem.SetAttributeValue("len_org_active_defects", ReadWriteCoords.lenStringFromVal(currLen.ActiveDefLength));
                            currLaneElem.SetAttributeValue("len_org_inactive_defects", ReadWriteCoords.lenStringFromVal(currLen.InactiveDefLength));
                            currLaneElem.SetAttributeValue("len_org_active_good", ReadWriteCoords.lenStringFromVal(currLen.ActiveGoodLength));
                            currLaneElem.SetAttributeValue("len_org_inactive", ReadWriteCoords.lenStringFromVal(currLen.InactiveLength));
                            currLaneElem.SetAttributeValue("len_org_total", ReadWriteCoords.lenStringFromVal(currLen.AllLength));
                            currLen = kvp.Value.mUnitLen;
                            currLaneElem.SetAttributeValue("len_m_active_defects_m", ReadWriteCoords.intStringFromVal(currLen.ActiveDefLength));
                            currLaneElem.SetAttributeValue("len_m_inactive_defects_m", ReadWriteCoords.intStringFromVal(currLen.InactiveDefLength));
                            currLaneElem.SetAttributeValue("len_m_active_good_m", ReadWriteCoords.intStringFromVal(currLen.ActiveGoodLength));
                            currLaneElem.SetAttributeValue("len_m_inactive_m", ReadWriteCoords.intStringFromVal(currLen.InactiveLength));
                            currLaneElem.SetAttributeValue("len_m_total_m", ReadWriteCoords.intStringFromVal(currLen.AllLength));
                            currLen = kvp.Value.ftUnitLen;
                            currLaneElem.SetAttributeValue("len_ft_active_defects_ft", ReadWriteCoords.intStringFromVal(currLen.ActiveDefLength));
                            currLaneElem.SetAttributeValue("len_ft_inactive_defects_ft", ReadWriteCoords.intStringFromVal(currLen.InactiveDefLength));
                            currLaneElem.SetAttributeValue("len_ft_active_good_ft", ReadWriteCoords.intStringFromVal(currLen.ActiveGoodLength));
                            currLaneElem.SetAttributeValue("len_ft_inactive_ft", ReadWriteCoords.intStringFromVal(currLen.InactiveLength));
                            currLaneElem.SetAttributeValue("len_ft_total_ft", ReadWriteCoords.intStringFromVal(currLen.AllLength));
                            currLen = kvp.Value.usesData;
                            // The pix attributes come from the uses side and are cast to uint
                            // before being set.
                            currLaneElem.SetAttributeValue("len_pix_active_defects_pix", (uint)currLen.ActiveDefLength);
                            currLaneElem.SetAttributeValue("len_pix_inactive_defects_pix", (uint)currLen.InactiveDefLength);
                            currLaneElem.SetAttributeValue("len_pix_active_good_pix", (uint)currLen.ActiveGoodLength);
                            currLaneElem.SetAttributeValue("len_pix_inactive_pix", (uint)currLen.InactiveLength);
                            currLaneElem.SetAttributeValue("len_pix_total_pix", (uint)currLen.AllLength);
                            laneStatsElem.Add(currLaneElem);
                        }
                        // Add the sum of all lanes
                        {
                            // The totals go on group_lanes itself under the same attribute names
                            // as each lane. For lane A with 10 and lane B with 5 meters of active
                            // defects, len_m_active_defects_m on group_lanes is written from the
                            // sum 15.
                            StatisticsReportModuleDividerLens memRepMucLens = allStatsLenData.GetAllLens(); // Sum of the lengths of all lanes.
                            laneStatsElem.SetAttributeValue("len_org_active_defects", ReadWriteCoords.lenStringFromVal(memRepMucLens.origUnitLen.ActiveDefLength));
                            laneStatsElem.SetAttributeValue("len_org_inactive_defects", ReadWriteCoords.lenStringFromVal(memRepMucLens.origUnitLen.InactiveDefLength));
                            laneStatsElem.SetAttributeValue("len_org_active_good", ReadWriteCoords.lenStringFromVal(memRepMucLens.origUnitLen.ActiveGoodLength));
                            laneStatsElem.SetAttributeValue("len_org_inactive", ReadWriteCoords.lenStringFromVal(memRepMucLens.origUnitLen.InactiveLength));
                            laneStatsElem.SetAttributeValue("len_org_total", ReadWriteCoords.lenStringFromVal(memRepMucLens.origUnitLen.AllLength));
                            laneStatsElem.SetAttributeValue("len_m_active_defects_m", ReadWriteCoords.intStringFromVal(memRepMucLens.mUnitLen.ActiveDefLength));
                            laneStatsElem.SetAttributeValue("len_m_inactive_defects_m", ReadWriteCoords.intStringFromVal(memRepMucLens.mUnitLen.InactiveDefLength));
                            laneStatsElem.SetAttributeValue("len_m_active_good_m", ReadWriteCoords.intStringFromVal(memRepMucLens.mUnitLen.ActiveGoodLength));
                            laneStatsElem.SetAttributeValue("len_m_inactive_m", ReadWriteCoords.intStringFromVal(memRepMucLens.mUnitLen.InactiveLength));
                            laneStatsElem.SetAttributeValue("len_m_total_m", ReadWriteCoords.intStringFromVal(memRepMucLens.mUnitLen.AllLength));
                            laneStatsElem.SetAttributeValue("len_ft_active_defects_ft", ReadWriteCoords.intStringFromVal(memRepMucLens.ftUnitLen.ActiveDefLength));
                            laneStatsElem.SetAttributeValue("len_ft_inactive_defects_ft", ReadWriteCoords.intStringFromVal(memRepMucLens.ftUnitLen.InactiveDefLength));
                            laneStatsElem.SetAttributeValue("len_ft_active_good_ft", ReadWriteCoords.intStringFromVal(memRepMucLens.ftUnitLen.ActiveGoodLength));
                            laneStatsElem.SetAttributeValue("len_ft_inactive_ft", ReadWriteCoords.intStringFromVal(memRepMucLens.ftUnitLen.InactiveLength));
                            laneStatsElem.SetAttributeValue("len_ft_total_ft", ReadWriteCoords.intStringFromVal(memRepMucLens.ftUnitLen.AllLength));
                            laneStatsElem.SetAttributeValue("len_pix_active_defects_pix", ReadWriteCoords.intStringFromVal(memRepMucLens.usesData.ActiveDefLength));
                            laneStatsElem.SetAttributeValue("len_pix_inactive_defects_pix", ReadWriteCoords.intStringFromVal(memRepMucLens.usesData.InactiveDefLength));
                            laneStatsElem.SetAttributeValue("len_pix_active_good_pix", ReadWriteCoords.intStringFromVal(memRepMucLens.usesData.ActiveGoodLength));
                            laneStatsElem.SetAttributeValue("len_pix_inactive_pix", ReadWriteCoords.intStringFromVal(memRepMucLens.usesData.InactiveLength));
                            laneStatsElem.SetAttributeValue("len_pix_total_pix", ReadWriteCoords.intStringFromVal(memRepMucLens.usesData.AllLength));
                        }
                        moduleStatsElem.Add(laneStatsElem);
                    }
                }
                // sampleValid is set only by CalcSampleStatistics or by merging a part that had it
                // set. As a result, combined and class entries never get a sample child.
                if (allStatsLenData.sampleValid)
                {
                    XElement sampleStatsElem = new ReportElement("sample");
                    sampleStatsElem.SetAttributeValue("nb_valid", allStatsLenData.sampleNbGood);
                    sampleStatsElem.SetAttributeValue("nb_fail", allStatsLenData.sampleNbFail);
                    moduleStatsElem.Add(sampleStatsElem);
                }
            }
        }
    }
} // namespace SyraTro.Reel
