/*
 * Parses one spectral color module element into its parts and writes them back out as a report.
 * The constructor reads six optional children in turn: inspection status, valid settings list,
 * field references, field positions, reference images and measures. Each child, or each entry in
 * the keyed lists, is built inside its own try, so a failure is logged and the rest still loads.
 * The three keyed collections are filled by one pattern: key from an attribute, an empty key
 * logged when missing, first entry per key kept. GetReportElem emits the parts in a fixed order.
 */
using SyraTro.Reel;
using SyraTro.Reel.XReelProtocol;
using SyraTro.Server.Properties;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.Runtime.Serialization;
using System;
using System.Collections;

namespace SyraTro.Reel.XReelProtocol
{
  [DataContract]
  [KnownType(typeof(XSpectralColorFieldReferenceData))]
  [KnownType(typeof(XSpectralColorFieldPositionData))]
  [KnownType(typeof(XSpectralColorMeasureData))]
  [KnownType(typeof(XInspectionStatusProtocol))]
  class XSpectralColorModuleData : SpectralColorModuleData
  {

    #region constructor
    /// <summary>
    /// A null element leaves every part unassigned, and GetReportElem then returns null.
    /// </summary>
    public XSpectralColorModuleData(XElement icmElement, String protPath) {

      if (icmElement != null) {
        XElement ipstat_elem = icmElement.Element(Resource.IPSTATUS);
        // Status and settings list failures are logged and leave that part unassigned without
        // stopping the others.
        if (ipstat_elem != null) try {
            XInspectionStatusProtocol iprt = new XInspectionStatusProtocol(ipstat_elem);
            statusProt = iprt;
          } catch (Exception exsts) {
            WriteProtocolLogs.WriteExceptionMessage(Resource.EXC_SPCMOD_IPSTATUS, exsts.ToString());
          }
        XElement valList_elem = icmElement.Element(Resource.INST_VALS);
        if (valList_elem != null) try {
            XSpectralColorSettingsListData svals = new XSpectralColorSettingsListData(valList_elem);
            settingsValidList = svals;
          } catch (Exception extvals) {
            WriteProtocolLogs.WriteExceptionMessage(Resource.EXC_SPCMOD_VALIDVALS, extvals.ToString());
          }
        XElement fields_elem = icmElement.Element(Resource.FIELDS_ELEM);
        if (fields_elem != null) {
          IEnumerable<XElement> fieldRefs_elem = fields_elem.Elements(Resource.FIELDREF_ELEM);
          if (fieldRefs_elem != null) {
            // The dictionary is created only when at least one reference element exists; otherwise
            // fieldReferences is not assigned here and no fields element is reported.
            if (fieldRefs_elem.Any()) {
              fieldReferences = new Dictionary<String, SpectralColorFieldReferenceData>();
              String key;
              foreach (XElement fieldElem in fieldRefs_elem) {
                // The key is read outside the try so the catch can add it to the logged exception
                // data.
                if (fieldElem.Attribute(Resource.DEFECTZONETYPE_a) != null) key = fieldElem.Attribute(Resource.DEFECTZONETYPE_a).Value;
                else {
                  // A missing key is logged and replaced by the empty key; the element is still
                  // parsed, so the first keyless element is kept and any later one is dropped as a
                  // duplicate.
                  key = "";
                  WriteProtocolLogs.WriteErrorMessage(Resource.ATTR_MISSING_FIELD + fieldElem.Name.ToString() + Resource.ATTR_MISSING_FIELD_END);
                } try {
                  XSpectralColorFieldReferenceData pf = new XSpectralColorFieldReferenceData(fieldElem);
                  // On duplicate keys the first entry wins and later ones are only logged.
                  if (!fieldReferences.ContainsKey(key))
                    fieldReferences.Add(key, pf);
                  else {
                    WriteProtocolLogs.WriteErrorMessage(Resource.FIELD_WO_KEY + key + Resource.FIELD_WO_KEY_END);
                  }
                } catch (Exception exfi) {
                  // Element name and key are added to the exception's Data before logging so the
                  // log names the failing element; the loop then continues with the next one.
                  IDictionary data = exfi.Data;
                  data.Add(Resource.DATA_KEY_TISDEF + fieldElem.Name.ToString() + Resource.DATA_KEY_TYPE + key + Resource.DATA_KEY_TISDEF_END, Resource.DATA_KEY_TISDEF_END2);
                  WriteProtocolLogs.WriteExceptionMessage(Resource.EXC_SPCMOD_REF, exfi.ToString());
                }
              }
            }
          }
        }
        XElement posElement = icmElement.Element(Resource.FPOSS_ELEM);
        if (posElement != null) {
          IEnumerable<XElement> positions_elem = posElement.Elements(Resource.FIELDPOS_ELEM);
          if (positions_elem != null) {
            if (positions_elem.Any()) {
              positions = new Dictionary<String, SpectralColorFieldPositionData>();
              String key;
              foreach (XElement posEl in positions_elem) {
                // Positions use the same pattern with the version number attribute; a version
                // element lacking its number inside a position throws from
                // XSpectralColorFieldPositionData and is caught below, skipping that whole
                // position.
                if (posEl.Attribute(Resource.V_NR_ATT) != null) key = posEl.Attribute(Resource.V_NR_ATT).Value;
                else {
                  key = "";
                  WriteProtocolLogs.WriteErrorMessage(Resource.EXCEPTION_VERELEM_WO_ATTV + posEl.Name.ToString() + Resource.EXCEPTION_VERELEM_WO_ATTV_END);
                } try {
                  XSpectralColorFieldPositionData pf = new XSpectralColorFieldPositionData(posEl);
                  if (!positions.ContainsKey(key))
                    positions.Add(key, pf);
                  else {
                    WriteProtocolLogs.WriteErrorMessage(Resource.POS_WO_KEY + key + Resource.POS_WO_KEY_END);
                  }
                } catch (Exception exposfi) {
                  IDictionary data = exposfi.Data;
                  data.Add(Resource.DATA_KEY_TISDEF + posEl.Name.ToString() + Resource.DATA_KEY_TYPE + key + Resource.DATA_KEY_TISDEF_END, Resource.DATA_KEY_TISDEF_END2);
                  WriteProtocolLogs.WriteExceptionMessage(Resource.EXC_SPCMOD_POS, exposfi.ToString());
                }
              }
            }
          }
        }
        XElement pics_elem = icmElement.Element(Resource.IMAGES_ELEM);
        if (pics_elem != null) {
          try {
            // The reference images receive protPath, as do the measures below.
            XSpectralColorReferenceImages pl = new XSpectralColorReferenceImages(pics_elem, protPath);
            referenceImages = pl;
          } catch (Exception eximage) {
            WriteProtocolLogs.WriteExceptionMessage(Resource.EXC_SPCMOD_IMAGES, eximage.ToString());
          }
        }

        XElement measures_elem = icmElement.Element(Resource.RESULTS_ELEM);
        if (measures_elem != null) {
          IEnumerable<XElement> meas_elements = measures_elem.Elements(Resource.MEASURE_ELEM);
          if (meas_elements != null) {
            if (meas_elements.Any()) {
              measures = new Dictionary<String, SpectralColorMeasureData>();
              String key;
              foreach (XElement meas_elem in meas_elements) {
                // Measures follow the same pattern, keyed by the version number attribute.
                if (meas_elem.Attribute(Resource.V_NR_ATT) != null) key = meas_elem.Attribute(Resource.V_NR_ATT).Value;
                else {
                  key = "";
                  WriteProtocolLogs.WriteErrorMessage(Resource.EXCEPTION_VERELEM_WO_ATTV + meas_elem.Name.ToString() + Resource.EXCEPTION_VERELEM_WO_ATTV_END);
                } try {
                  XSpectralColorMeasureData meas = new XSpectralColorMeasureData(meas_elem, protPath);
                  if (!measures.ContainsKey(key))
                    measures.Add(key, meas);
                  else {
                    WriteProtocolLogs.WriteErrorMessage(Resource.MEAS_WO_KEY + key + Resource.MEAS_WO_KEY_END);
                  }
                } catch (Exception exmeas) {
                  IDictionary data = exmeas.Data;
                  data.Add(Resource.DATA_KEY_TISDEF + meas_elem.Name.ToString() + Resource.DATA_KEY_TYPE + key + Resource.DATA_KEY_TISDEF_END, Resource.DATA_KEY_TISDEF_END2);
                  WriteProtocolLogs.WriteExceptionMessage(Resource.EXC_SPCMOD_MEAS, exmeas.ToString());
                }
              }
            }
          }
        }
      }
    }
    #endregion

    #region save
    /// <summary>
    /// Parts are added in a fixed order: status, settings list, field references, reference images,
    /// positions, results; each only when it yields an element.
    /// </summary>
    internal override ReportElement GetReportElem(String elName) {
      ReportElement elem = new ReportElement(elName);

      if (statusProt != null) {
        ReportElement statusEl = statusProt.GetReportElem();
        if (statusEl != null)
          elem.Add(statusEl);
      }
      if (settingsValidList != null) {
        ReportElement valueListElem = settingsValidList.GetReportElem(Resource.INST_VALS);
        if (valueListElem != null)
          elem.Add(valueListElem);
      }
      if (fieldReferences != null) {
        ReportElement fieldRefElem = new ReportElement(Resource.FIELDS_ELEM);
        foreach (KeyValuePair<string, SpectralColorFieldReferenceData> pair in fieldReferences) {
          ReportElement pair_elem = pair.Value.GetReportElem(Resource.FIELDREF_ELEM);
          if (pair_elem != null) {
            // Field references and positions get their raw dictionary keys back as attributes.
            pair_elem.SetAttributeValue(Resource.DEFECTZONETYPE_a, pair.Key);
            fieldRefElem.Add(pair_elem);
          }
        }
        if (fieldRefElem.HasElements)
          elem.Add(fieldRefElem);
      }
      if (referenceImages != null) {
        elem.Add(referenceImages.GetReportElem());
      }
      if (positions != null) {
        ReportElement posElem = new ReportElement(Resource.FPOSS_ELEM);
        foreach (KeyValuePair<string, SpectralColorFieldPositionData> pair in positions) {
          ReportElement pair_elem = pair.Value.GetReportElem(Resource.FIELDPOS_ELEM);
          if (pair_elem != null) {
            pair_elem.SetAttributeValue(Resource.V_NR_ATT, pair.Key);
            posElem.Add(pair_elem);
          }
        }
        if (posElem.HasElements)
          elem.Add(posElem);
      }
      if (measures != null) {
        List<ReportElement> measureElements = new List<ReportElement>();
        foreach (KeyValuePair<string, SpectralColorMeasureData> pair in measures) {
          ReportElement pair_elem = pair.Value.GetReportElem();
          if (pair_elem != null) {
            // Measure keys, unlike the others, pass through SevProtsKey with idPrefix before being
            // written.
            pair_elem.SetAttributeValue(Resource.V_NR_ATT, SeveralProtocolsKeyManagement.SevProtsKey(idPrefix, pair.Key));
            measureElements.Add(pair_elem);
          }
        }
        // Measure elements are collected first so they can be sorted with
        // ReportElementFormatComparer instead of keeping dictionary order; the results element is
        // added only when at least one measure produced output.
        if (measureElements.Any()) {
          ReportElement resElem = new ReportElement(Resource.RESULTS_ELEM);
          measureElements.Sort(new ReportElementFormatComparer());
          foreach (ReportElement remeasElem in measureElements) {
            resElem.Add(remeasElem);
          }
          elem.Add(resElem);
        }
      }
      // Returns null rather than an empty element when no part produced output, for instance when
      // every part is unassigned.
      if (elem.HasElements)
        return elem;
      else
        return null;
    }
    #endregion
  }
}
