/*
 * Wraps one version element: parameters are parsed from it into paramInfo, and the element itself
 * is stored for the report.
 */
using SyraTro.Server.Properties;
using System.Xml.Linq;
using System.Runtime.Serialization;

namespace SyraTro.Reel.XReelProtocol
{
  [DataContract]
  [KnownType(typeof(XPositionData))]
  [KnownType(typeof(XSpectralColorFieldParameterData))]
  class XSpectralColorFieldVersionData : SpectralColorFieldVersionData
  {
    [DataMember]
    private XElement versionEl;
    public XSpectralColorFieldVersionData(XElement fieldElement) {
      if (fieldElement != null) {
        XSpectralColorFieldParameterData xparam = new XSpectralColorFieldParameterData(fieldElement);
        paramInfo = xparam;
        versionEl = fieldElement;
      }
    }

    /// <summary>
    /// Returns null unless IsValid holds; the report is built from the stored element, not from the
    /// parsed parameters.
    /// </summary>
    internal override ReportElement GetReportElem() {
      ReportElement retElem = null;
      if (IsValid()) {
        retElem = new ReportElement(versionEl);
      }
      return retElem;
    }

  }
}
