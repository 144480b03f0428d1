using System.Runtime.Serialization;

namespace SyraTro.Reel
{
    /// <summary>
    /// Contains all module relevant information of a syratro report.
    /// </summary>
    [DataContract]
    public class SampleInspectionData : SporadicInspectionData
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public SampleInspectionData()
        {
        }

        /// <summary>
        /// Hands the splices to every module present; true when any module took them.
        /// </summary>
        internal bool AssignSpliceInfo(SplicesProtocol splices)
        {
            bool used = false;
            if (sisModuleInfo != null) used |= sisModuleInfo.AssignSpliceInfo(splices);
            if (barcodeModuleInfo != null) used |= barcodeModuleInfo.AssignSpliceInfo(splices);
            if (icmModuleInfo != null) used |= icmModuleInfo.AssignSpliceInfo(splices);
            if (spectralColorModuleInfo != null) used |= spectralColorModuleInfo.AssignSpliceInfo(splices);
            if (rlmModuleInfo != null) used |= rlmModuleInfo.AssignSpliceInfo(splices);
            return used;
        }
    }
}
