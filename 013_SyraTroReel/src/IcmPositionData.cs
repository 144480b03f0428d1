/*
 * An ICM position holds its fields by field id, and each field holds versions. GetFieldProperties
 * resolves the field id and then the version. Completion fills the position's own coordinates
 * before those of every field version.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace SyraTro.Reel
{
  [DataContract]
  public class IcmPositionData : PositionData
  {
    [DataMember]
    protected Dictionary<string, IcmFieldData> fieldDataDict;

    public IcmPositionData()
    {
    }

    public IcmFieldVersionData GetFieldProperties(string fieldId, string version)
    {
      if (fieldDataDict != null)
      {
        if (fieldDataDict.ContainsKey(fieldId))
        {
          // An unknown field id gives null here; an unknown version gives null from IcmFieldData.
          return fieldDataDict[fieldId].GetFieldProperties(version);
        }
      }
      return null;
    }

    internal void CompleteAndCalcAbsPosition(ReelProtocolPositionAccessData posAccess)
    {
      CompleteCoordinates(posAccess);
      if (fieldDataDict != null)
      {
        foreach (var item in fieldDataDict.Values)
        {
          item.CompleteCoordinates(posAccess);
        }
      }
    }

    internal virtual ReportElement GetReportElem(string elName)
    {
      throw new ReelDataException("Method not implemented in base class.");
    }

  }
}
