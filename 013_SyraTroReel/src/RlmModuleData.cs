using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace SyraTro.Reel
{
  /// <summary>
  /// Contains all relevant RLM data
  /// </summary>
  [DataContract]
  public class RlmModuleData
  {
    /// <summary>
    /// Prefix that turns local measure keys into keys unique across several protocols; set on merge
    /// and again by CompleteAndCalcAbsPosition.
    /// </summary>
    [DataMember]
    protected string idPrefix;

    [DataMember]
    protected InspectionStatusProtocol statusProt;

    [DataMember]
    protected RlmTolerancesListData toleranceValidList;

    [DataMember]
    protected Dictionary<string, RlmMeasureData> measures;

    /// <summary>
    /// Constructor
    /// </summary>
    public RlmModuleData()
    {
    }

    /// <summary>
    /// Any valid status block available
    /// </summary>
    internal bool ContainsValidActiveRange()
    {
      if (statusProt != null)
      {
        return statusProt.ContainsEnlargedActiveRange();
      }
      return false;
    }

    /// <summary>
    /// Return status information
    /// </summary>
    /// <returns></returns>
    public List<InspectionStatusInfo> GetStatus()
    {
      if (statusProt != null)
      {
        return statusProt.GetStatusInfo();
      }
      return null;
    }

    /// <summary>
    /// Search Splice in the given protocol and hand it over as extra information
    /// </summary>
    /// <param name="splices"></param>
    /// <returns></returns>
    internal bool AssignSpliceInfo(SplicesProtocol splices)
    {
      if (statusProt != null)
      {
        return statusProt.AssignSpliceInfo(splices);
      }
      return false;
    }

    /// <summary>
    /// Update status of the defect with the given Id
    /// </summary>
    /// <param name="defId">Identification string</param>
    /// <param name="newStatus">Status</param>
    /// <returns></returns>
    internal bool SetStatus(string defId, DefectData.DefectStatusType newStatus)
    {
      bool found = false;
      // Callers pass the combined key produced by GetMeasures, so it is turned back into the local
      // key before lookup.
      string localDefId = SeveralProtocolsKeyManagement.LocalFromSevProtsKey(idPrefix, defId);
      // Returns false when there are no measures or the id is unknown; otherwise the measure
      // decides.
      if (measures != null)
      {
        if (measures.ContainsKey(localDefId))
        {
          found = measures[localDefId].SetStatus(newStatus);
        }
      }

      return found;
    }

    /// <summary>
    /// Return measurements
    /// </summary>
    /// <returns></returns>
    public Dictionary<string, RlmMeasureData> GetMeasures()
    {
      // Null, not empty, when no measures exist, so callers can tell "no data" from "no defects".
      Dictionary<string, RlmMeasureData> result = null;
      if (measures != null)
      {
        result = new Dictionary<string, RlmMeasureData>();
        foreach (KeyValuePair<string, RlmMeasureData> item in measures)
        {
          // Keys are prefixed here so entries from several protocols cannot collide; SetStatus
          // reverses this.
          string key = SeveralProtocolsKeyManagement.SevProtsKey(idPrefix, item.Key);
          result.Add(key, item.Value);
        }
      }
      return result;
    }

    /// <summary>
    /// append an additional one
    /// </summary>
    /// <param name="additionalData"></param>
    internal void Add(RlmModuleData additionalData)
    {
      if (additionalData != null)
      {
        // The prefix of the added data always wins, even when it is null.
        idPrefix = additionalData.idPrefix;
        if (additionalData.statusProt != null)
        {
          if (statusProt == null)
          {
            statusProt = new InspectionStatusProtocol();
          }
          statusProt.Add(additionalData.statusProt);
        }
        if (additionalData.toleranceValidList != null)
        {
          if (toleranceValidList == null)
          {
            toleranceValidList = new RlmTolerancesListData();
          }
          toleranceValidList.Add(additionalData.toleranceValidList);
        }
        if (additionalData.measures != null)
        {
          if (measures == null)
          {
            measures = new Dictionary<string, RlmMeasureData>();
          }
          foreach (KeyValuePair<string, RlmMeasureData> item in additionalData.measures)
          {
            // First wins: a measure id already present is kept and the later entry is dropped, as
            // in the other module data merges.
            if (!measures.ContainsKey(item.Key))
            {
              measures.Add(item.Key, item.Value);
            }
          }
        }
      }
    }

    /// <summary>
    /// Complete calculating missing parts and remove data with error.
    /// </summary>
    internal void CompleteAndCalcAbsPosition(string idPrefixN, ReelProtocolPositionAccessData posAccess, CutPositions cutPosList)
    {
      // A null prefix becomes the empty string so later key building never sees null.
      if (idPrefixN != null)
      {
        idPrefix = idPrefixN;
      }
      else
      {
        idPrefix = "";
      }
      // first complete and finalize
      if (statusProt != null)
      {
        statusProt.DetermineAbsPosAndEndOfStateData(posAccess, cutPosList);
      }
      if (toleranceValidList != null)
      {
        toleranceValidList.DetermineAbsPosAndEndOfStateData(posAccess, cutPosList);
      }
      if (measures != null)
      {
        List<string> errors = new List<string>();
        foreach (KeyValuePair<string, RlmMeasureData> item in measures)
        {
          // Failing measures are only collected here; removing them inside the loop would
          // invalidate the enumerator.
          if (!item.Value.CompleteAndCalcAbsPosition(toleranceValidList, posAccess, cutPosList))
          {
            WriteProtocolLogs.WriteErrorMessage("RLM-Data of defect " + item.Key + " incomplete!");
            errors.Add(item.Key);
          }
        }
        // Incomplete defects are logged and dropped, so GetMeasures returns only completed
        // entries.
        if (errors.Any())
        {
          foreach (var item in errors)
          {
            measures.Remove(item);
          }
        }
      }
    }

    /// <summary>
    /// Derived classes must override; the base always throws.
    /// </summary>
    internal virtual ReportElement GetReportElem(string sisModuleName)
    {
      throw new ReelDataException("Method not implemented in base class.");
    }

  }
}
