/*
 * A field's reference data is an ordered list of format ranges, each carrying IcmReferenceData.
 * Ranges are completed by chaining each one to its successor. A lookup by format number returns
 * the reference data of the first range that accepts it, or null.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace SyraTro.Reel
{
  [DataContract]
  public class IcmFieldReferenceData
  {
    [DataMember]
    protected List<IcmReferenceDataRange> fieldRefData;

    public IcmFieldReferenceData()
    {
    }

    internal IcmReferenceData GetReferenceData(uint formatNb)
    {
      if (fieldRefData != null)
      {
        if (fieldRefData.Any())
        {
          foreach (IcmReferenceDataRange range in fieldRefData)
          {
            // When ranges overlap, the first match in list order wins.
            if (range.IsFormatIn(formatNb))
            {
              return range.RefData();
            }
          }
        }
      }
      return null;
    }

    internal void CompleteAndCalcAbsPosition(ReelProtocolPositionAccessData posAccess, CutPositions cutPosList)
    {
      if (fieldRefData != null)
      {
        // Each range is completed with the next one in the list, and the last range with null.
        IcmReferenceDataRange followUp = null;
        foreach (IcmReferenceDataRange item in fieldRefData)
        {
          if (followUp != null)
          {
            followUp.CompleteAndCalcAbsPosition(item, posAccess, cutPosList);
          }
          followUp = item;
        }
        if (followUp != null)
        {
          followUp.CompleteAndCalcAbsPosition(null, posAccess, cutPosList);
        }
      }
    }

    internal virtual ReportElement GetReportElem(string elName)
    {
      throw new ReelDataException("Method not implemented in base class.");
    }
  }

  [DataContract]
  public class IcmFieldParameterData : ColorModulesFieldParameterData
  {
    public IcmFieldParameterData()
    {
    }
  }
}
