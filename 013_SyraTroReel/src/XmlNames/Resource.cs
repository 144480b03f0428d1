namespace SyraTro.Server.Properties
{
    /// <summary>
    /// XML names and log messages of the spectral colour module data in a reel protocol.
    /// </summary>
    internal static class Resource
    {
        // elements and attributes
        internal const string IPSTATUS = "IPSTATUS";
        internal const string INST_VALS = "INST_VALS";
        internal const string FIELDS_ELEM = "FIELDS";
        internal const string FIELDREF_ELEM = "FIELDREF";
        internal const string DEFECTZONETYPE_a = "DEFECTZONETYPE";
        internal const string FPOSS_ELEM = "FPOSS";
        internal const string FIELDPOS_ELEM = "FIELDPOS";
        internal const string V_NR_ATT = "V_NR";
        internal const string IMAGES_ELEM = "IMAGES";
        internal const string RESULTS_ELEM = "RESULTS";
        internal const string MEASURE_ELEM = "MEASURE";
        internal const string ORIGINAL_IMAGE = "ORIGINAL_IMAGE";
        internal const string TYPE_EDIT_ELEM = "defect_status_edit";
        internal const string ID_ATT = "ID";
        internal const string VERS_ELEM = "VERS";
        internal const string DREF = "DREF";
        internal const string DSTATE = "DSTATE";
        internal const string OBSERVER = "OBSERVER";
        internal const string LIGHTTYP = "LIGHTTYP";
        internal const string DTOLERANCE = "DTOLERANCE";
        internal const string dd = "dd";
        internal const string act_d = "act_d";
        internal const string PLAUSICHECK = "PLAUSICHECK";
        internal const string ACTOP = "ACTOP";
        internal const string ACTTV = "ACTTV";

        // messages
        internal const string EXC_SPCMOD_IPSTATUS = "Spectral colour module: reading the inspection status failed";
        internal const string EXC_SPCMOD_VALIDVALS = "Spectral colour module: reading the valid values failed";
        internal const string EXC_SPCMOD_REF = "Spectral colour module: reading a field reference failed";
        internal const string EXC_SPCMOD_POS = "Spectral colour module: reading a field position failed";
        internal const string EXC_SPCMOD_IMAGES = "Spectral colour module: reading the images failed";
        internal const string EXC_SPCMOD_MEAS = "Spectral colour module: reading a measure failed";
        internal const string ATTR_MISSING_FIELD = "Attribute missing in field element ";
        internal const string ATTR_MISSING_FIELD_END = "";
        internal const string FIELD_WO_KEY = "Field without key ";
        internal const string FIELD_WO_KEY_END = " ignored";
        internal const string POS_WO_KEY = "Position without key ";
        internal const string POS_WO_KEY_END = " ignored";
        internal const string MEAS_WO_KEY = "Measure without key ";
        internal const string MEAS_WO_KEY_END = " ignored";
        internal const string EXCEPTION_VERELEM_WO_ATTV = "Element ";
        internal const string EXCEPTION_VERELEM_WO_ATTV_END = " has no attribute " + V_NR_ATT;
        internal const string DATA_KEY_TISDEF = "Definition of ";
        internal const string DATA_KEY_TYPE = " of type ";
        internal const string DATA_KEY_TISDEF_END = " failed";
        internal const string DATA_KEY_TISDEF_END2 = "XmlElement";
    }
}
