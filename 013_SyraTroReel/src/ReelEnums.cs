namespace SyraTro.Reel
{
    /// <summary>
    /// Inspection modules, under every name the parts use for them. Each name is its own value:
    /// the statistics report walks all values and keys its table by them, and several switches
    /// list names side by side.
    /// </summary>
    public enum InspectionModules
    {
        undef, UNKNOWN, INVALID, None, auto, All, moduleAll, modulCombNm,
        // 100% inspection and the statistics modules
        IIM, INR, ICM, CM, BCS, RLM, Defect, Defect100Classes, AccessContour, printInspection, qualityInspection,
        // measure types of the sample modules
        MODULE_DEFECT, MODULE_PINHOLE, MODULE_THICKNESS, MODULE_WIDTH, MODULE_EDGEPOSITION,
        // sample (sporadic) inspection modules
        sis, barcode, icm, spcolor, rlm,
        // names of the screen, the roll map and the SRB access
        // each module under the other spellings the parts compare across; the main (100 %) inspection
        // and the operator's edits of its defects are the print inspection
        ccd = printInspection, OPERATOR = printInspection,
        Lane = ccd, mainView = ccd, inspectionmoduletc = ccd, Csm = ccd, Tc = ccd,
        SIS = sis, Sis = sis, inspectionmoduleSIS = sis,
        Mcd = ICM, Icm = ICM, inspectionmoduleICM = ICM,
        Bcr = barcode, Barcode = barcode, BARCODE_READER = barcode, inspectionmoduleBarCodes = barcode,
        TEC = spcolor, incoCheck = spcolor, Scc = spcolor, Spectralcolor = spcolor, inspectionmoduleIncoCheck = spcolor,
        Rlm = RLM, inspectionmoduleRLM = RLM
    }

    /// <summary>
    /// Kind of a measured or defect area along the reel.
    /// </summary>
    public enum DefectTypes { Undefined, Defect, Macu, Hole, Thickness, Width, EdgeShift }

    /// <summary>
    /// Marker definition class type (the value of the marker type attribute).
    /// </summary>
    public enum MarkerType
    {
        IMAGE, SWITCH, SWITCH_COMPLEMENT, STATUS, MTYPE_Common,
        Switch = SWITCH, Status = STATUS,
        Document, BeltSplice, ProductionInterruption,
        withoutClass, manualSwitch, automaticStatus, classifiedActivatableByTimer, classifiedNotActivatable
    }

    /// <summary>
    /// Marker status. None is no status, the same as UNDEF: such a marker writes none.
    /// </summary>
    public enum MarkerStatusType { UNDEF, None = UNDEF, ON, OFF, Confirmed, MKS_Discarded, Edge }

    /// <summary>
    /// Lane numbering direction across the web. Unset is the default.
    /// </summary>
    public enum LateralDirectionType
    {
        Unset, Standard, InwardsWebPullout, OffsetWebPullout, LtoR, LDirNone,
        Unknown, UNKNOWN = Unknown, AUTO, CCW, invalid, leftUpper
    }

    /// <summary>
    /// How a reel may be loaded: YES is loadable with write access.
    /// </summary>
    public enum ReelLoadableStatus { noStateKnown, PermissionDenied, ReadOnly, WriteAccess, YES = WriteAccess }

    /// <summary>
    /// The lane status that counts as valid (inspected) for the defect and sample areas.
    /// </summary>
    internal static class InspectionStatus
    {
        internal static readonly UseAreaStatusData.LStatus STATUS_VALID = UseAreaStatusData.LStatus.UseDefined;
    }
}
