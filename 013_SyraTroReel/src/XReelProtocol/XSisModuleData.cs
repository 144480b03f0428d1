/*
 * Loads one SIS module from protocol XML into its status, parameter list, positions, reference
 * images and measures, and writes them back as report elements. Each part is read in its own try
 * block with failures logged, so a faulty part is skipped while the others still load. Positions
 * and measures are dictionaries keyed by the id attribute, where the first occurrence wins and
 * entries without an id share the empty key. GetReportElem emits the parts in a fixed order
 * (status, parameters, poses, reference images, measures) and returns null when nothing was added.
 */
namespace SyraTro.Reel.XReelProtocol
{
  using System.Xml.Linq;
  using System.Collections.Generic;
  using System.Linq;
  using System.Runtime.Serialization;
  

  [KnownType(typeof(XSisParameterListData))]
  [KnownType(typeof(XSisPositionData))]
  [DataContract]
  [KnownType(typeof(XInspectionStatusProtocol))]
  [KnownType(typeof(XInspectionReferenceImages))]
  [KnownType(typeof(XSisMeasureData))]
  internal class XSisModuleData : SisModuleData
  {
    /// <summary>
    /// protPath is passed on to the reference images and to each measure. A null element leaves
    /// every part unset.
    /// </summary>
    public XSisModuleData(XElement sisElement, string protPath)
    {
      if (sisElement != null)
      {
        XElement statusElem = sisElement.Element(XReelTags.STATUS);
        if (statusElem != null)
        {
          try
          {
            XInspectionStatusProtocol statusProt = new XInspectionStatusProtocol(statusElem);
            this.statusProt = statusProt;
          }
          catch (System.Exception e)
          {
            WriteProtocolLogs.WriteExceptionMessage("Analysis reports : at one load of inspection status protocol element an exception occurs : ",
                        e.ToString());
          }
        }
        else
        {
          WriteProtocolLogs.WriteErrorMessage("Analysis reports : dataset part " + sisElement.Name.ToString() + " without any inspection status element.");
        }

        XElement sisParamsElement = sisElement.Element(XReelTags.PARAMETERS);
        if (sisParamsElement != null)
        {
          try
          {
            XSisParameterListData paramList = new XSisParameterListData(sisParamsElement);
            paramValidList = paramList;

          }
          catch (System.Exception e)
          {
            WriteProtocolLogs.WriteExceptionMessage("ReportModuleData.constructor in ReelModuleData : create for one Sis process data at one load of parameter valid list element an exception occurs : ",
                        e.ToString());
          }
        }
        XElement sisPosesElement = sisElement.Element(XReelTags.POSES);
        if (sisPosesElement != null)
        {
          IEnumerable<XElement> sisPosesElems = sisPosesElement.Elements(XReelTags.POSE);
          if (sisPosesElems != null)
          {
            if (sisPosesElems.Any())
            {
              // Positions are created only when at least one pose child exists, otherwise the
              // dictionary stays null.
              positions = new Dictionary<string, SisPositionData>();
              string posId;
              foreach (XElement sisPoseElem in sisPosesElems)
              {
                XAttribute idAttr = sisPoseElem.Attribute(XReelTags.ID);
                if (idAttr != null)
                {
                  posId = idAttr.Value;
                }
                else
                {
                  posId = "";
                  WriteProtocolLogs.WriteErrorMessage("Analysis reports : dataset sub part " + sisPoseElem.Name.ToString() + " without any id.");
                }

                try
                {
                  // The position is parsed before the duplicate check, so a duplicate id still has
                  // its parse errors caught and logged like any other.
                  XSisPositionData pose = new XSisPositionData(sisPoseElem);
                  if (!positions.ContainsKey(posId))
                  {
                    positions.Add(posId, pose);
                  }
                  else
                  {
                    WriteProtocolLogs.WriteErrorMessage("Analysis reports : at parsing file dataset has more than one position with identifier " + posId + ".");
                  }
                }
                catch (System.Exception e)
                {
                  // The element name and id are added to the exception's Data so that the logged
                  // message identifies the failing pose.
                  e.Data.Add("Element " + sisPoseElem.Name.ToString() + " with id=" + posId + ".", "Id");
                  WriteProtocolLogs.WriteExceptionMessage("Analysis reports : at parsing file a position data dataset an exception occurs : ", e.ToString());
                }
              }
            }
          }
        }

        XElement sisRefImgsElem = sisElement.Element(XReelTags.REF_IMGS);
        if (sisRefImgsElem != null)
        {
          try
          {
            // A failure here leaves refImages null, and GetReportElem then skips the reference
            // images entirely.
            XInspectionReferenceImages refImgsLists = new XInspectionReferenceImages(sisRefImgsElem,  protPath);
            refImages = refImgsLists;
          }
          catch (System.Exception e)
          {
            WriteProtocolLogs.WriteExceptionMessage("Analysis reports : at parsing file a hypobars reference images lists dataset an exception occurs : ", e.ToString());
          }
        }

        XElement sisMeasuresElem = sisElement.Element(XReelTags.MEASURES);
        if (sisMeasuresElem != null)
        {
          IEnumerable<XElement> sisMeasuresElems = sisMeasuresElem.Elements(XReelTags.MEASURE);
          if (sisMeasuresElems != null)
          {
            if (sisMeasuresElems.Any())
            {
              // As with positions, the dictionary exists only when the measures element has at
              // least one measure child. Duplicate ids keep the first entry.
              measures = new Dictionary<string, SisMeasureData>();
              string measId;
              foreach (XElement sisMeasuresElem2 in sisMeasuresElems)
              {
                XAttribute idAttr = sisMeasuresElem2.Attribute(XReelTags.ID);
                if (idAttr != null)
                {
                  measId = idAttr.Value;
                }
                else
                {
                  measId = "";
                  WriteProtocolLogs.WriteErrorMessage("Analysis reports : dataset sub part " + sisMeasuresElem2.Name.ToString() + " without any id.");
                }

                try
                {
                  XSisMeasureData barrdots = new XSisMeasureData(sisMeasuresElem2,  protPath);
                  if (!measures.ContainsKey(measId))
                  {
                    measures.Add(measId, barrdots);
                  }
                  else
                  {
                    WriteProtocolLogs.WriteErrorMessage("Analysis reports : at parsing file dataset has more than one hypothesis barrdot with identifier " + measId + ".");
                  }
                }
                catch (System.Exception e)
                {
                  e.Data.Add("Element " + sisMeasuresElem2.Name.ToString() + " with id=" + measId + ".", "Id");
                  WriteProtocolLogs.WriteExceptionMessage("Analysis reports : at parsing file a hypothesis barrdot dataset an exception occurs : ", e.ToString());
                }
              }
            }
          }
        }
      }
    }
    
    /// <summary>
    /// Builds the module element named sisModuleName from whichever parts were loaded. A null
    /// result from any part's report is dropped, except for the reference images.
    /// </summary>
    internal override ReportElement GetReportElem(string sisModuleName)
    {
      ReportElement reportElem = new ReportElement(sisModuleName);

      if (statusProt != null)
      {
        ReportElement statusElem = statusProt.GetReportElem();
        if (statusElem != null)
        {
          reportElem.Add(statusElem);
        }
      }
      if (paramValidList != null)
      {
        ReportElement paramListElem = paramValidList.GetReportElem(XReelTags.PARAMETERS);
        if (paramListElem != null)
        {
          reportElem.Add(paramListElem);
        }
      }

      if (positions != null)
      {
        // Pose ids are written as the raw dictionary key and the poses are not sorted, so they
        // appear in dictionary enumeration order.
        ReportElement posesElem = new ReportElement(XReelTags.POSES);
        foreach (KeyValuePair<string, SisPositionData> kvp in positions)
        {
          ReportElement el = kvp.Value.GetReportElem(XReelTags.POSE);
          if (el != null)
          {
            el.SetAttributeValue(XReelTags.ID,  kvp.Key);
            posesElem.Add(el);
          }
        }
        // The poses element is added only if at least one position produced a report element.
        if (posesElem.HasElements)
        {
          reportElem.Add(posesElem);
        }
      }

      if (refImages != null)
      {
        reportElem.Add(refImages.GetReportElem());
      }

      if (measures != null)
      {
        // Measures that yield no report element are dropped. The rest are sorted with
        // ReportElementFormatComparer before being grouped.
        List<ReportElement> elemList = new List<ReportElement>();
        foreach (KeyValuePair<string, SisMeasureData> kvp in measures)
        {
          ReportElement barrdotElem = kvp.Value.GetReportElem();
          if (barrdotElem != null)
          {
            // Unlike pose ids, measure ids are rewritten through SevProtsKey with idPrefix and the
            // dictionary key.
            barrdotElem.SetAttributeValue(XReelTags.ID, SeveralProtocolsKeyManagement.SevProtsKey(idPrefix, kvp.Key));
            elemList.Add(barrdotElem);
          }
        }
        if (elemList.Any())
        {
          ReportElement barrdotsElem = new ReportElement(XReelTags.MEASURES);
          elemList.Sort(new ReportElementFormatComparer());
          foreach (ReportElement elem in elemList)
            barrdotsElem.Add(elem);
          reportElem.Add(barrdotsElem);
        }
      }

      // A module with no reported parts returns null instead of an empty element.
      if (reportElem.HasElements)
      {
        return reportElem;
      }
      
      else
        return null;
    }
    
  }

}
