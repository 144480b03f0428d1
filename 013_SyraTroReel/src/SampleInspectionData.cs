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
    }
}
