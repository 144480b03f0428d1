/*
 * ICM results from one or more protocols are gathered here: a status protocol, field references
 * keyed by field id, positions keyed by position id, and measures keyed by a local defect id. Add
 * merges further module data into this instance. CompleteAndCalcAbsPosition then sets the key
 * prefix, completes every part and drops measures that can't be resolved. GetMeasures and
 * SetStatus both convert between local and prefixed ids through idPrefix, which that call sets.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace SyraTro.Reel
{
  /// <summary>
  /// Contains all relevant ICM data
  /// </summary>
  [DataContract]
  public class IcmModuleData
  {
    /// <summary>
    /// Prefix that turns local measure ids into the keys returned by GetMeasures, and back again in
    /// SetStatus. It is written by Add and by CompleteAndCalcAbsPosition.
    /// </summary>
    [DataMember]
    protected string idPrefix;

    [DataMember]
    protected InspectionStatusProtocol statusProt;

    [DataMember]
    protected Dictionary<string, IcmFieldReferenceData> fieldReferences;

    [DataMember]
    protected Dictionary<string, IcmPositionData> positions;

    [DataMember]
    protected Dictionary<string, IcmMeasureData> measures;

    /// <summary>
    /// Constructor
    /// </summary>
    public IcmModuleData()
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
      // The caller passes a prefixed key as produced by GetMeasures, and it is turned back into
      // the local key used in measures.
      string localDefId = SeveralProtocolsKeyManagement.LocalFromSevProtsKey(idPrefix, defId);

      if (measures != null)
      {
        if (measures.ContainsKey(localDefId))
        {
          // The result is whatever the measure's own SetStatus reports. An unknown id or a missing
          // dictionary gives false.
          found = measures[localDefId].SetStatus(newStatus);
        }
      }

      return found;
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
      // Returns null rather than an empty list when no status protocol exists.
      return null;
    }

    public Dictionary<string, IcmPositionData> GetPositions()
    {
      return positions;
    }

    /// <summary>
    /// Return measurements
    /// </summary>
    /// <returns></returns>
    public Dictionary<string, IcmMeasureData> GetMeasures()
    {
      Dictionary<string, IcmMeasureData> result = null;
      if (measures != null)
      {
        // A new dictionary with prefixed keys is built on every call. The measure objects
        // themselves are shared, not copied.
        result = new Dictionary<string, IcmMeasureData>();
        foreach (KeyValuePair<string, IcmMeasureData> item in measures)
        {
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
    internal void Add(IcmModuleData additionalData)
    {
      if (additionalData != null)
      {
        // The prefix is taken from the added data every time, even when it is null, so the last
        // merged source decides it.
        idPrefix = additionalData.idPrefix;
        if (additionalData.statusProt != null)
        {
          if (statusProt == null)
          {
            statusProt = new InspectionStatusProtocol();
          }
          // Status data is merged through InspectionStatusProtocol.Add, and an empty protocol is
          // created first if none exists yet.
          statusProt.Add(additionalData.statusProt);
        }
        if (additionalData.positions != null)
        {
          if (positions == null)
          {
            positions = new Dictionary<string, IcmPositionData>();
          }
          foreach (KeyValuePair<string, IcmPositionData> item in additionalData.positions)
          {
            // First wins: a position id that is already present keeps its existing entry.
            if (!positions.ContainsKey(item.Key))
            {
              positions.Add(item.Key, item.Value);
            }
          }
        }
        if (additionalData.fieldReferences != null)
        {
          if (fieldReferences == null)
          {
            fieldReferences = new Dictionary<string, IcmFieldReferenceData>();
          }
          foreach (KeyValuePair<string, IcmFieldReferenceData> item in additionalData.fieldReferences)
          {
            // The same first-wins rule applies to field references keyed by field id.
            if (!fieldReferences.ContainsKey(item.Key))
            {
              fieldReferences.Add(item.Key, item.Value);
            }
          }
        }
        // Duplicate measure ids are skipped, as in the other module data merges.
        if (additionalData.measures != null)
        {
          if (measures == null)
          {
            measures = new Dictionary<string, IcmMeasureData>();
          }
          foreach (KeyValuePair<string, IcmMeasureData> item in additionalData.measures)
          {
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
      // A null prefix is stored as an empty string.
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
      if (fieldReferences != null)
      {
        foreach (IcmFieldReferenceData item in fieldReferences.Values)
        {
          item.CompleteAndCalcAbsPosition(posAccess, cutPosList);
        }
      }
      if (positions != null)
      {
        foreach (IcmPositionData item in positions.Values)
        {
          item.CompleteAndCalcAbsPosition(posAccess);
        }
      }
      // Measures are handled last because each one reads its position, field version and reference
      // from the dictionaries completed above.
      if (measures != null)
      {
        if (positions != null)
        {
          // Failed ids are collected and removed after the loop, because removing from a
          // Dictionary while enumerating it throws InvalidOperationException.
          List<string> errors = new List<string>();
          foreach (KeyValuePair<string, IcmMeasureData> item in measures)
          {
            if (!item.Value.CompleteAndCalcAbsPosition(positions, fieldReferences, posAccess, cutPosList))
            {
              WriteProtocolLogs.WriteErrorMessage("ICM-Data of defect " + item.Key + " incomplete!");
              errors.Add(item.Key);
            }
          }
          if (errors.Any())
          {
            foreach (var item in errors)
            {
              measures.Remove(item);
            }
          }
        }
        else
        {
          WriteProtocolLogs.WriteErrorMessage("ICM-Data incomplete. Measures without Positions!");
          // Without any positions no measure can be resolved, so all measures are discarded at
          // once.
          measures = null;
        }
      }
    }

    /// <summary>
    /// The base version always throws, so a derived module type has to override it to produce the
    /// report element.
    /// </summary>
    internal virtual ReportElement GetReportElem(string elName)
    {
      throw new ReelDataException("Method not implemented in base class.");
    }
  }

}
