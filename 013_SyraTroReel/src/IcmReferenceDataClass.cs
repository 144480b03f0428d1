/*
 * IcmReferenceData adds nothing to ColorModulesReferenceData. IcmReferenceDataRange ties one such
 * reference to a format range and is completed from the next range in its list through the
 * inherited follower logic.
 */
using System.Runtime.Serialization;

namespace SyraTro.Reel
{
  [DataContract]
  public class IcmReferenceData : ColorModulesReferenceData
  {
    public IcmReferenceData()
    {
    }
  }

  [DataContract]
  public class IcmReferenceDataRange: RangeFormatDateTimePos
  {
    [DataMember]
    protected IcmReferenceData refData;

    public IcmReferenceDataRange()
    {
    }

    public IcmReferenceData RefData()
    {
      return refData;
    }

    internal void CompleteAndCalcAbsPosition(IcmReferenceDataRange followUp, ReelProtocolPositionAccessData posAccess, CutPositions cutPosList)
    {
      CompleteFromFollowerCalcAbsPositions(followUp, posAccess, cutPosList);
    }

    internal virtual ReportElement GetReportElem()
    {
      throw new ReelDataException("Method not implemented in base class.");
    }
  }
}
