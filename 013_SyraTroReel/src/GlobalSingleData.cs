using SyraTro.Reel;

namespace SyraTro.Global.SingleData
{
    /// <summary>
    /// Inspection status as the parameter ranges see it: no inspection is the inactive status.
    /// </summary>
    internal enum InspStatusType { noInspect = InspectionStatusInfo.InspectionStatus.inactive }

    /// <summary>
    /// Count of new reference images in a mask display: none new.
    /// </summary>
    internal enum AssignRefImgNew { allOld = 0 }

    /// <summary>
    /// Z-orders given to geometries read without one: standard geometries lie lowest, no-inspection
    /// geometries on top of all others.
    /// </summary>
    internal enum InspRuleParameter { geomZOrderStandard = 0, geomZOrderDefault = 1, geomZOrderNoInspect = int.MaxValue }

    /// <summary>
    /// Id of the sensitivity set assigned to no-inspection geometries.
    /// </summary>
    internal static class InspProtocols
    {
        internal const string assignedNoInspThresholdId = "assignedNoInspThreshold";
    }
}
