/*
 * Barcode parameter ranges, barcode reference data and barcode positions are data-contract types
 * that deserialization fills and that are then completed in place. A BarcodeParameterListData
 * keeps its ranges in list order. DetermineAbsPosAndEndOfStateData gives each range its successor
 * so the range can finish itself from it. ErrorThres then returns the error level of the first
 * range that covers a format. Report output goes through virtual GetReportElem or AddToReportElem
 * members that throw in these base classes, so derived types have to override them.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace SyraTro.Reel
{
  [DataContract]
  public class BarcodeParameterData : RangeFormatDateTimePos
  {
    [DataMember]
    protected double errLevel;

    [DataMember]
    protected double warnLevel;

    public BarcodeParameterData()
    {
    }

    public double ErrLevel()
    {
      return errLevel;
    }

    public double WarnLevel()
    {
      return warnLevel;
    }

    /// <summary>
    /// Forwards to the inherited CompleteFromFollowerCalcAbsPositions. followUp is the next range
    /// in the owning list, or null for the last one.
    /// </summary>
    internal void CompleteAndCalcAbsPosition(BarcodeParameterData followUp, ReelProtocolPositionAccessData posAccess, CutPositions cutPosList)
    {
      CompleteFromFollowerCalcAbsPositions(followUp, posAccess, cutPosList);
    }

    internal virtual ReportElement GetReportElem()
    {
      throw new ReelDataException("Method not implemented in base class.");
    }
  }

  [DataContract]
  public class BarcodeParameterListData
  {
    [DataMember]
    protected List<BarcodeParameterData> paramValidList;

    internal BarcodeParameterListData()
    {
      paramValidList = new List<BarcodeParameterData>();
    }

    public List<BarcodeParameterData> ParamValidListInfo()
    {
      return paramValidList;
    }

    /// <summary>
    /// Scans in list order and returns at the first range whose IsFormatIn accepts the format, so
    /// overlapping ranges resolve to the earlier one. Returns 0.0 for a null list or when no range
    /// matches.
    /// </summary>
    internal double ErrorThres(uint format)
    {
      if (paramValidList != null)
      {
        foreach (BarcodeParameterData item in paramValidList)
        {
          if (item.IsFormatIn(format))
          {
            return item.ErrLevel();
          }
        }
      }
      return 0.0;
    }

    internal void DetermineAbsPosAndEndOfStateData(ReelProtocolPositionAccessData posAccess, CutPositions cutPosList)
    {
      if (paramValidList != null)
      {
        // Walks one step behind the loop. For ranges A, B, C the calls are A with B, then B with
        // C, and finally C with null after the loop.
        BarcodeParameterData followUp = null;
        foreach (BarcodeParameterData item in paramValidList)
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

    internal void Add(BarcodeParameterListData src)
    {
      if (src != null)
      {
        if (src.paramValidList != null)
        {
          // Items are appended by reference in source order with no duplicate check, so both lists
          // then hold the same range objects.
          foreach (var item in src.paramValidList)
          {
            paramValidList.Add(item);
          }
        }
      }
    }

    internal virtual ReportElement GetReportElem(string elName)
    {
      throw new ReelDataException("Method not implemented in base class.");
    }
  }

  [DataContract]
  public class BarcodeReferenceData
  {
    [DataMember]
    protected string bcType;

    public BarcodeReferenceData()
    {
    }

    internal string BcType()
    {
      return bcType;
    }

    internal virtual void AddToReportElem(ReportElement el)
    {
      throw new ReelDataException("Method not implemented in base class.");
    }
  }

  [DataContract]
  public class BarcodePositionData : PositionData
  {
    [DataMember]
    protected BarcodeReferenceData refData;

    public BarcodePositionData()
    {
    }

    public BarcodeReferenceData RefData()
    {
      return refData;
    }

    internal void CompleteAndCalcAbsPosition(ReelProtocolPositionAccessData posAccess, CutPositions cutPosList)
    {
      CompleteCoordinates(posAccess);
    }

    internal virtual ReportElement GetReportElem(string elName)
    {
      throw new ReelDataException("Method not implemented in base class.");
    }
  }
}
