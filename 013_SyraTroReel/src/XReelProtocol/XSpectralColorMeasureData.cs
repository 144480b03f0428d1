/*
 * Holds one spectral color measurement parsed from XML and keeps the source element, later writing
 * it back as a report or recording status edits into it. Numeric attributes fall back to NaN and
 * the plausibility flag to true when absent.
 */
using SyraTro.Server.Properties;
using System;
using System.Linq;
using System.Xml.Linq;
using System.Runtime.Serialization;

namespace SyraTro.Reel.XReelProtocol
{
  [DataContract]
  [KnownType(typeof(XMeasureData))]
  class XSpectralColorMeasureData : SpectralColorMeasureData
  {
    #region general
    [DataMember]
    private XElement measureElem;
    #endregion

    #region constructor
    public XSpectralColorMeasureData(XElement measElement, String protPath) {
      if (measElement != null) {

        XColorModulesMeasureData mst = new XColorModulesMeasureData(measElement);
        link(mst);
        XAttribute dd_att = measElement.Attribute(Resource.dd);
        XAttribute act_d_att = measElement.Attribute(Resource.act_d);
        XAttribute plausicheck_att = measElement.Attribute(Resource.PLAUSICHECK);
        XAttribute actop_att = measElement.Attribute(Resource.ACTOP);
        XAttribute acttv_att = measElement.Attribute(Resource.ACTTV);
        XElement imageInfoElem = measElement.Element(Resource.ORIGINAL_IMAGE);
        bool isSuc;
        if (dd_att != null) dd = ReadWriteVals.readDoubleValue(dd_att.Value, out isSuc);
        else dd = Double.NaN;
        if (act_d_att != null) act_d = ReadWriteVals.readDoubleValue(act_d_att.Value, out isSuc);
        else act_d = Double.NaN;
        // Boolean.Parse throws on text other than true or false; the module constructor catches
        // this and drops the measurement.
        if (plausicheck_att != null) plausicheck = Boolean.Parse(plausicheck_att.Value);
        else plausicheck = true;
        if (actop_att != null) {
          // For act_op and act_tv an empty attribute counts as missing and gives NaN; dd and act_d
          // have no such check.
          if (actop_att.Value != "") {
            act_op = ReadWriteVals.readDoubleValue(actop_att.Value, out isSuc); 
          } else act_op = Double.NaN;
        } else act_op = Double.NaN;
        if (acttv_att != null) {
          if (acttv_att.Value != "") {
            act_tv = ReadWriteVals.readDoubleValue(acttv_att.Value, out isSuc); 
          } else act_tv = Double.NaN;
        } else act_tv = Double.NaN;
        if (imageInfoElem != null) {
          XExtClipImageData imInfo = new XExtClipImageData(imageInfoElem, protPath);
          imageInfo = imInfo;
        }
        // The report and SetStatus both work on this same element, so status edits appear in later
        // reports.
        measureElem = measElement;
      }
    }
    #endregion

    #region saving
    internal override ReportElement GetReportElem() {
      ReportElement retElem = null;
      if (IsValid()) {
        retElem = new ReportElement(measureElem);
        // Formatted date and time data derived from this object is appended to the report element.
        XFormatDateTimeData dtdat = new XFormatDateTimeData(this);
        dtdat.AddToReportElem(retElem);
      }
      return retElem;
    }

    /// <summary>
    /// The edit is recorded in editInfo, created on first use, and mirrored into the stored XML
    /// whatever Add returns; only Add's result is returned.
    /// </summary>
    public override bool SetStatus(DefectData.DefectStatusType newStatus) {
      XDefectEditEntry editEntry = new XDefectEditEntry(Resource.TYPE_EDIT_ELEM, null, newStatus);
      if (editInfo == null) {
        XDefectEditData ed = new XDefectEditData();
        editInfo = ed;
      }
      bool ret = editInfo.Add(editEntry);
      if (measureElem != null) {
        if (measureElem.Element(Resource.TYPE_EDIT_ELEM) != null) {
          // A new edit goes after the last existing edit element so edits stay in order; with none
          // yet it becomes the first child.
          measureElem.Elements(Resource.TYPE_EDIT_ELEM).ToList().Last().AddAfterSelf(editEntry.EditElement());
        } else measureElem.AddFirst(editEntry.EditElement());
      }
      return ret;
    }
    #endregion
  }
}
