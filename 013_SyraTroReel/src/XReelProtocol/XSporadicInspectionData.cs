using System;
using System.Runtime.Serialization;
using System.Xml.Linq;

namespace SyraTro.Reel.XReelProtocol
{
    /// <summary>
    /// Reads the sporadic (sample) inspection part of a protocol: one child element per module,
    /// named after the module (sis, barcode, spcolor, rlm). A module that fails to read is logged
    /// and left out.
    /// </summary>
    [DataContract]
    [KnownType(typeof(XSisModuleData))]
    [KnownType(typeof(XBarcodeModuleData))]
    [KnownType(typeof(XSpectralColorModuleData))]
    [KnownType(typeof(XRlmModuleData))]
    internal class XSporadicInspectionData : SampleInspectionData
    {
        [DataMember]
        private XElement sporadicElement;

        internal XSporadicInspectionData(XElement sporadicElem, string protPath)
        {
            if (sporadicElem == null)
                return;
            sporadicElement = sporadicElem;
            sisModuleInfo = Read(sporadicElem, InspectionModules.sis, e => new XSisModuleData(e, protPath));
            barcodeModuleInfo = Read(sporadicElem, InspectionModules.barcode, e => new XBarcodeModuleData(e, protPath));
            spectralColorModuleInfo = Read(sporadicElem, InspectionModules.spcolor, e => new XSpectralColorModuleData(e, protPath));
            rlmModuleInfo = Read(sporadicElem, InspectionModules.rlm, e => new XRlmModuleData(e, protPath));
        }

        private static T Read<T>(XElement parent, InspectionModules module, Func<XElement, T> reader) where T : class
        {
            XElement moduleElem = parent.Element(module.ToString());
            if (moduleElem == null)
                return null;
            try
            {
                return reader(moduleElem);
            }
            catch (Exception e)
            {
                WriteProtocolLogs.WriteExceptionMessage("XSporadicInspectionData: reading module " + module + " failed: ", e.ToString());
                return null;
            }
        }

        internal override ReportElement GetReportElem()
        {
            return (sporadicElement != null) ? new ReportElement(sporadicElement) : null;
        }
    }
}
