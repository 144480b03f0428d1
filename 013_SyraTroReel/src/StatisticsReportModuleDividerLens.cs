namespace SyraTro.Reel
{
    /// <summary>
    /// Holds one lane's length totals in three length units plus the matching "uses" counts, so a
    /// lane can be summed as one unit.
    /// </summary>
    internal class StatisticsReportModuleDividerLens
    {
        internal StatisticsDividerAllLenData origUnitLen;
        internal StatisticsDividerAllLenData mUnitLen;
        internal StatisticsDividerAllLenData ftUnitLen;
        internal StatisticsDividerAllLenData usesData;
        internal StatisticsReportModuleDividerLens()
        { // Standard constructor to set all members to default values.
            origUnitLen = new StatisticsDividerAllLenData();
            mUnitLen = new StatisticsDividerAllLenData();
            ftUnitLen = new StatisticsDividerAllLenData();
            usesData = new StatisticsDividerAllLenData();
        }
        internal StatisticsReportModuleDividerLens(StatisticsDividerAllLenData orig, StatisticsDividerAllLenData mUnit, StatisticsDividerAllLenData ftUnit, StatisticsDividerAllLenData uses)
        { // Constructor assigning values to all members
            origUnitLen = orig;
            mUnitLen = mUnit;
            ftUnitLen = ftUnit;
            usesData = uses;
        }
        internal void Add(StatisticsReportModuleDividerLens toAdd)
        { // Add the length values of other to this instance.
            if (toAdd != null)
            {
                // The bool results of Add are not read, so a failed add is neither reported nor
                // undone.
                origUnitLen.Add(toAdd.origUnitLen);
                mUnitLen.Add(toAdd.mUnitLen);
                ftUnitLen.Add(toAdd.ftUnitLen);
                usesData.Add(toAdd.usesData);
            }
        }
    }
} // namespace SyraTro.Reel
