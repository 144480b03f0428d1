using System.Collections.Generic;

namespace SyraTro.Reel
{
    /// <summary>
    /// Report data for one module or one defect class: status lengths, per-lane divider lengths and
    /// sample counters.
    /// </summary>
    internal class StatisticsReportModuleData
    {
        /// <summary>
        /// Left null by the default constructor; Add dereferences it without a check, so it must be
        /// set before Add is called.
        /// </summary>
        internal StatisticsLenData statusLen;
        internal Dictionary<string, StatisticsReportModuleDividerLens> dividerLensByLane;
        internal bool sampleValid;
        internal int sampleNbGood;
        internal int sampleNbFail;
        internal StatisticsReportModuleData()
        { // Standard constructor to set all members to default values.
            dividerLensByLane = new Dictionary<string, StatisticsReportModuleDividerLens>();
        }
        internal StatisticsReportModuleDividerLens GetAllLens()
        { // Return one modular divider lens with the length values from all lanes added
            // Stays null only if dividerLensByLane was set to null; with an empty dictionary an
            // all-default sum is returned.
            StatisticsReportModuleDividerLens retValue = null;
            if (dividerLensByLane != null)
            {
                retValue = new StatisticsReportModuleDividerLens();
                foreach (StatisticsReportModuleDividerLens dvrLen in dividerLensByLane.Values)
                {
                    retValue.Add(dvrLen);
                }
            }
            return retValue;
        }
        internal void Add(StatisticsReportModuleData toAdd)
        { // Add values of other to this instance. Lengths per lane and sample counters are added.
            if (toAdd != null)
            {
                statusLen.Add(toAdd.statusLen);
                if (toAdd.dividerLensByLane != null)
                {
                    foreach (KeyValuePair<string, StatisticsReportModuleDividerLens> kvp in toAdd.dividerLensByLane)
                    {
                        // A lane present on both sides is summed into the existing entry; a new
                        // lane gets its own entry with the other's values, so later adds to this
                        // lane leave the source report's data unchanged.
                        if (!dividerLensByLane.ContainsKey(kvp.Key))
                        {
                            dividerLensByLane.Add(kvp.Key, new StatisticsReportModuleDividerLens());
                        }
                        dividerLensByLane[kvp.Key].Add(kvp.Value);
                    }
                }
                // Counters from an invalid sample are dropped, and an invalid other never clears
                // an existing valid flag.
                if (toAdd.sampleValid)
                {
                    sampleValid = true; // If one is valid, the sample is valid
                    sampleNbGood += toAdd.sampleNbGood; // Add any valid count
                    sampleNbFail += toAdd.sampleNbFail;
                }
            }
        }
    }
} // namespace SyraTro.Reel
