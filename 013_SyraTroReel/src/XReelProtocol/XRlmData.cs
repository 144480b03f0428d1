/*
 * Builds the RLM module's data model from protocol XML and turns it back into report elements.
 * XRlmModuleData reads the status, parameters and measures children of one module element.
 * Parameters go through XRlmTolerancesListData, which makes one XRlmTolerancesData per
 * valid-parameter child, and each measure child becomes an XRlmMeasureData keyed by its id
 * attribute. Failures while loading the status, the parameter list or a single measure are logged
 * and skipped, so one bad part does not stop the rest from loading. The GetReportElem methods walk
 * the same tree back, dropping null results, sorting child lists with ReportElementFormatComparer,
 * and returning null for a module with nothing to report.
 */
namespace SyraTro.Reel.XReelProtocol
{
  using System.Xml.Linq;
  using System.Collections.Generic;
  using System.Linq;
  using System.Runtime.Serialization;
  using System.Windows;

  /// <summary>
  /// One tolerance parameter set read from the attributes of a single valid-parameter element. The
  /// source element is kept so that the report element can be rebuilt from it.
  /// </summary>
  [KnownType(typeof(XFormatDateTimeData))]
  [DataContract]
  internal class XRlmTolerancesData : RlmTolerancesData
  {
    /// <summary>
    /// Being a data member, the source element is serialized with the object, and GetReportElem
    /// builds its result from it.
    /// </summary>
    [DataMember]
    private XElement paramElem;
    /// <summary>
    /// A null element leaves the base defaults untouched. Otherwise all five attributes must be
    /// present or an XReelProtocolException is thrown, and any parse failure is rethrown wrapped,
    /// with the element name in the message and the original as inner exception.
    /// </summary>
    public XRlmTolerancesData(XElement paramElement)
      : base()
    {
      if (paramElement != null)
      {

        XAttribute errShrinkAttr = paramElement.Attribute(XReelTags.REL_ERROR_SHRINK);
        XAttribute errExpandAttr = paramElement.Attribute(XReelTags.REL_ERROR_EXPAND);
        XAttribute warnShrinkAttr = paramElement.Attribute(XReelTags.REL_WARNING_SHRINK);
        XAttribute warnExpandAttr = paramElement.Attribute(XReelTags.REL_WARNING_EXPAND);
        XAttribute nomLenAttr = paramElement.Attribute(XReelTags.NOMINAL_LENGTH);

        // All five attributes are required. For example, an element with both error limits, both
        // warning limits and no nominal length throws at the else branch and loads none of the
        // values.
        if (errShrinkAttr != null && errExpandAttr != null && warnShrinkAttr != null
          && warnExpandAttr != null && nomLenAttr != null)
        {
          try
          {
            bool canStore;
            this.errShrink = ReadWriteVals.readDoubleValue(errShrinkAttr.Value, out canStore);
            this.errExpand = ReadWriteVals.readDoubleValue(errExpandAttr.Value, out canStore);
            this.warnShrink = ReadWriteVals.readDoubleValue(warnShrinkAttr.Value, out canStore);
            this.warnExpand = ReadWriteVals.readDoubleValue(warnExpandAttr.Value, out canStore);
            this.nomLength = ReadWriteVals.readDoubleValue(nomLenAttr.Value, out canStore);
          }
          catch (System.Exception e)
          {
            throw new XReelProtocolException("XRlmTolerancesData constructor : at one load of parameter " + paramElement.Name.ToString() + " exception occurs : ", e);
          }
        }
        else
        {
          throw new XReelProtocolException("XRlmTolerancesData constructor: on data parameter " + paramElement.Name.ToString() + " missing one element");
        }
        // The start date and time are read from the same parameter element, and the end is built
        // from that start object rather than read from the element again.
        XFormatDateTimeData fData = new XFormatDateTimeData(paramElement, true, true);
        this.start = fData;
        this.end = new XFormatDateTimeData(fData);
        this.paramElem = paramElement;
      }
    }
    
    /// <summary>
    /// The report element starts from the stored XML element, and the base class then adds the
    /// start date and time to it.
    /// </summary>
    internal override ReportElement GetReportElem()
    {
      ReportElement reportElem = new ReportElement(this.paramElem);

      base.AddStartToReportElem(reportElem);

      return reportElem;
    }
  }
  /// <summary>
  /// Holds all valid tolerance parameter sets of one parameters element.
  /// </summary>
  [DataContract]
  [KnownType(typeof(XRlmTolerancesData))]
  internal class XRlmTolerancesListData : RlmTolerancesListData
  {
    /// <summary>
    /// No exception is caught here, so a failing child constructor aborts the whole list.
    /// XRlmModuleData catches and logs that failure, and its tolerance list then stays unset.
    /// </summary>
    public XRlmTolerancesListData(XElement paramElement)
      : base()
    {
      if (paramElement != null)
      {
        IEnumerable<XElement> paramElems = paramElement.Elements(XReelTags.PARAMETER_VALID);
        if (paramElems != null)
        {
          // The list is created only when at least one valid-parameter child exists. For an empty
          // parameters element it stays null, and GetReportElem then returns null.
          if (paramElems.Any())
          {
            this.toleranceValidList = new List<RlmTolerancesData>();
            foreach (XElement paramVal in paramElems)
            {
              XRlmTolerancesData paramVel = new XRlmTolerancesData(paramVal);

              this.toleranceValidList.Add(paramVel);
            }
          }
        }
      }
    }
    
    /// <summary>
    /// Gathers the non-null report elements of all entries, sorts them and wraps them in an element
    /// named elName. It returns null when there is no list or when every entry returned null.
    /// </summary>
    internal override ReportElement GetReportElem(string elName)
    {
      ReportElement reportElem = null;
      if (toleranceValidList != null)
      {
        List<ReportElement> elemList = new List<ReportElement>();
        foreach (RlmTolerancesData paramVel in toleranceValidList)
        {
          ReportElement tolElem = paramVel.GetReportElem();
          if (tolElem != null)
          {
            elemList.Add(tolElem);
          }
        }
        if (elemList.Any())
        {
          reportElem = new ReportElement(elName);
          elemList.Sort(new ReportElementFormatComparer());
          foreach (ReportElement elem in elemList)
            reportElem.Add(elem);
        }
      }
      return reportElem;
    }
  }

  /// <summary>
  /// One measure of the RLM module, linked to an XMeasureData read from the same element. It also
  /// keeps the element so that status edits can be written back into it.
  /// </summary>
  [DataContract]
  [KnownType(typeof(XExtClipImageData))]
  [KnownType(typeof(XMeasureData))]
  internal class XRlmMeasureData : RlmMeasureData
  {
    [DataMember]
    private XElement measureElem;
    /// <summary>
    /// Length and speed are optional attributes. When one is absent, the base value is kept.
    /// </summary>
    public XRlmMeasureData(XElement measElement, string protPath)
      : base()
    {
      if (measElement != null)
      {
        XMeasureData hyp = new XMeasureData(measElement);
        this.link(hyp);

        XAttribute measAttr = measElement.Attribute(XReelTags.LENGTH);
        if (measAttr != null)
        {
          bool canStore;
          this.currLength = ReadWriteVals.readDoubleValue(measAttr.Value, out canStore);
        }
        XAttribute speedAttr = measElement.Attribute(XReelTags.SPEED);
        if (speedAttr != null)
        {
          bool canStore;
          this.webSpeed = ReadWriteVals.readDoubleValue(speedAttr.Value, out canStore);
        }
        // The section starts as the empty rectangle, with its origin at positive infinity and its
        // size at negative infinity.
        this.section = Rect.Empty;
        this.measureElem = measElement;
      }
    }

    /// <summary>
    /// Only a measure that passes IsValid is reported. Any other measure yields null and is left
    /// out of the module's measures element. The date and time part is added through an
    /// XFormatDateTimeData built from this object viewed as FormatDateTimeData.
    /// </summary>
    internal override ReportElement GetReportElem()
    {
      ReportElement reportElem = null;
      if (this.IsValid())
      {
        reportElem = new ReportElement(this.measureElem);
        XFormatDateTimeData fData = new XFormatDateTimeData((FormatDateTimeData)this);
        fData.AddToReportElem(reportElem);
      }
      return reportElem;
    }

    /// <summary>
    /// Records the status change in the edit info, which is created on the first edit. The change
    /// is also mirrored into the stored XML element, whatever Add returned, and the method returns
    /// Add's result.
    /// </summary>
    public override bool SetStatus(DefectData.DefectStatusType newStatus)
    {
      XDefectEditEntry entry = new XDefectEditEntry(XReelTags.STATUS, null,
          newStatus);

      if (this.editInfo == null)
      {
        XDefectEditData data = new XDefectEditData();
        this.editInfo = data;
      }
      bool res = this.editInfo.Add(entry);

      if (this.measureElem != null)
      {
        // The new status element goes right after the last existing status element, or becomes the
        // first child when there is none. This keeps all status entries together and in the order
        // they were set.
        if (this.measureElem.Element(XReelTags.STATUS) != null)
        {
          XElement statusElem = this.measureElem.Elements(XReelTags.STATUS).ToList().Last<XElement>();
          statusElem.AddAfterSelf(entry.EditElement());
        }
        else
        {
          this.measureElem.AddFirst(entry.EditElement());
        }
      }
      return res;
    }
  }
  /// <summary>
  /// Whole RLM module: inspection status, tolerance list and measures keyed by id.
  /// </summary>
  [KnownType(typeof(XRlmTolerancesListData))]
  [KnownType(typeof(XRlmMeasureData))]
  [DataContract]
  [KnownType(typeof(XInspectionStatusProtocol))]
  internal class XRlmModuleData : RlmModuleData
  {
    /// <summary>
    /// Each part is loaded independently. A missing status element is only logged, and a missing
    /// parameters or measures element leaves that part null.
    /// </summary>
    public XRlmModuleData(XElement rlmElement, string protPath)
      : base()
    {
      if (rlmElement != null)
      {
        XElement statusElem = rlmElement.Element(XReelTags.STATUS);
        if (statusElem != null)
        {
          try
          {
            XInspectionStatusProtocol statusProt = new XInspectionStatusProtocol(statusElem);
            this.statusProt = statusProt;
          }
          catch (System.Exception e)
          {
            WriteProtocolLogs.WriteExceptionMessage("Analysis reports : at one load of measures protocol status element an exception occurs : ",
                        e.ToString());
          }
        }
        else
        {
          WriteProtocolLogs.WriteErrorMessage("Analysis reports : dataset part " + rlmElement.Name.ToString() + " without any inspection status element.");
        }

        XElement paramsElement = rlmElement.Element(XReelTags.PARAMETERS);
        if (paramsElement != null)
        {
          try
          {
            XRlmTolerancesListData paramList = new XRlmTolerancesListData(paramsElement);
            this.toleranceValidList = paramList;
          }
          catch (System.Exception e)
          {
            WriteProtocolLogs.WriteExceptionMessage("Constructor of XRlmData.XRlmModuleData for one Rlm process data at one load of parameter valid list element an exception occurs : ",
                        e.ToString());
          }
        }

        XElement barrdotsElem = rlmElement.Element(XReelTags.MEASURES);
        if (barrdotsElem != null)
        {
          IEnumerable<XElement> barrdotElems = barrdotsElem.Elements(XReelTags.MEASURE);
          if (barrdotElems != null)
          {
            if (barrdotElems.Any())
            {
              // The dictionary is created only when at least one measure child exists, so it stays
              // null for an empty measures element.
              this.measures = new Dictionary<string, RlmMeasureData>();
              string barrId;
              foreach (XElement barrdot in barrdotElems)
              {
                XAttribute idAttr = barrdot.Attribute(XReelTags.ID);
                if (idAttr != null)
                {
                  barrId = idAttr.Value;
                }
                else
                {
                  // Measures without an id share the empty key. Only the first of them is stored,
                  // and any later one is logged as a duplicate.
                  barrId = "";
                  WriteProtocolLogs.WriteErrorMessage("Analysis reports : dataset sub part " + barrdot.Name.ToString() + " without any id.");
                }

                try
                {
                  XRlmMeasureData hypobar = new XRlmMeasureData(barrdot,  protPath);
                  // With duplicate ids the first measure wins. Later measures with the same id are
                  // still fully parsed before being dropped.
                  if (!this.measures.ContainsKey(barrId))
                  {
                    this.measures.Add(barrId, hypobar);
                  }
                  else
                  {
                    WriteProtocolLogs.WriteErrorMessage("at parsing file dataset has more than one hypothesis barrdot with identifier " + barrId + ".");
                  }
                }
                catch (System.Exception e)
                {
                  // The element name and id are attached to the exception's Data before it is
                  // logged, so the log shows which measure failed.
                  e.Data.Add("Element " + barrdot.Name.ToString() + " with id=" + barrId + ".", "Id");
                  WriteProtocolLogs.WriteExceptionMessage("at parsing file a hypothesis barrdot dataset an exception occurs : ", e.ToString());
                }
              }
            }
          }
        }
      }
    }
   
    /// <summary>
    /// Children are added in a fixed order: status, parameters, then measures. An empty parameters
    /// or measures result is skipped.
    /// </summary>
    internal override ReportElement GetReportElem(string rlmModuleName)
    {
      ReportElement reportElem = new ReportElement(rlmModuleName);

      if (statusProt != null)
      {
        ReportElement statusElem = statusProt.GetReportElem();
        if (statusElem != null)
        {
          reportElem.Add(statusElem);
        }
      }
      if (toleranceValidList != null)
      {
        ReportElement paramsElem = toleranceValidList.GetReportElem(XReelTags.PARAMETERS);
        if (paramsElem != null)
        {
          reportElem.Add(paramsElem);
        }
      }

      if (measures != null)
      {
        List<ReportElement> barrdotElemList = new List<ReportElement>();
        foreach (KeyValuePair<string, RlmMeasureData> kvp in measures)
        {
          ReportElement barrdotElem = kvp.Value.GetReportElem();
          if (barrdotElem != null)
          {
            // The output id is not the raw dictionary key. It is built by SevProtsKey from
            // idPrefix and that key.
            barrdotElem.SetAttributeValue(XReelTags.ID, SeveralProtocolsKeyManagement.SevProtsKey(this.idPrefix, kvp.Key));
            barrdotElemList.Add(barrdotElem);
          }
        }
        if (barrdotElemList.Any())
        {
          ReportElement barrsElem = new ReportElement(XReelTags.MEASURES);
          barrdotElemList.Sort(new ReportElementFormatComparer());
          foreach (ReportElement elem in barrdotElemList)
            barrsElem.Add(elem);
          reportElem.Add(barrsElem);
        }
      }
      // A module whose status, parameters and measures all yielded nothing is reported as null
      // instead of as an empty element.
      if (reportElem.HasElements)
      {
        return reportElem;
      }
      else
        return null;
    }
  }

}
