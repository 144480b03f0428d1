/*
 * Reads one field position element into position data and a dictionary of version data keyed by
 * each version element's number attribute, then turns it back into a report element. The base
 * position is built from the same element and linked before the id is read. GetReportElem writes
 * each version's report under its key and then adds the adapted section ranges.
 */
using SyraTro.Server.Properties;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.Runtime.Serialization;

namespace SyraTro.Reel.XReelProtocol
{
  [DataContract]
  [KnownType(typeof(XPositionData))]
  [KnownType(typeof(XSpectralColorFieldVersionData))]
  class XSpectralColorFieldPositionData : SpectralColorFieldPositionData
  {
    #region constructor

    public XSpectralColorFieldPositionData(XElement posElement) {
      if (posElement != null) {
        XPositionData cpos = new XPositionData(posElement);
        link(cpos);
        XAttribute posimgid_att = posElement.Attribute(Resource.ID_ATT);
        if (posimgid_att != null) posimgid = posimgid_att.Value;

        IEnumerable<XElement> vElements = posElement.Elements(Resource.VERS_ELEM);
        if (vElements != null) {
          // The dictionary is created only when at least one version element exists; with none it
          // is not assigned and GetReportElem returns null.
          if (vElements.Any()) {
            fieldProperties = new Dictionary<String, SpectralColorFieldVersionData>();
            foreach (XElement verElem in vElements) {
              String key;
              XAttribute vk = verElem.Attribute(Resource.V_NR_ATT);
              // A missing number attribute throws, and a repeated number makes Dictionary.Add
              // throw, so either stops the whole position; the module constructor catches and logs
              // it.
              if (vk != null) key = vk.Value;
              else throw new XReelProtocolException(Resource.EXCEPTION_VERELEM_WO_ATTV + verElem.Name.ToString() + Resource.EXCEPTION_VERELEM_WO_ATTV_END);
              XSpectralColorFieldVersionData field = new XSpectralColorFieldVersionData(verElem);
              fieldProperties.Add(key, field);
            }
          }
        }
      }
    }
    #endregion

    #region report
    internal override ReportElement GetReportElem(String elName) {
      ReportElement retElem = null;
      if (IsValid()) {
        if (fieldProperties != null) {
          ReportElement fieldEl = new ReportElement(elName);
          foreach (KeyValuePair<String, SpectralColorFieldVersionData> pair in fieldProperties) {
            ReportElement e = pair.Value.GetReportElem();
            if (e != null) {
              // The key is written back as the number attribute, as it was read.
              e.SetAttributeValue(Resource.V_NR_ATT, pair.Key);
              fieldEl.Add(e);
            }
          }
          if (fieldEl.HasElements) {
            retElem = fieldEl;
            // Section ranges are added only once at least one version element is present.
            XPositionData.AddToReportElement(retElem, AdaptedSection(), ExtendedLowerYAdaptedSection(), ExtendedUpperYAdaptedSection());
          }
        }
      }
      return retElem;
    }
    #endregion
  }
}
