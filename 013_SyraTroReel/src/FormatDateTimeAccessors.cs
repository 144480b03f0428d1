/*
 * Exposes a range position's start, end, format indices and length as data-contract values, and
 * adds extra wrap rectangles to a date/time section. Each getter of
 * RangeFormatDateTimePosWithinFormatAccess calls GetPosInFormat again with the stored mode and
 * adapt flag, so the values follow the wrapped range and nothing is cached. The empty private
 * setters let these computed values be serialized while anything read back into them is dropped.
 * ExtendSectionFormatDateTime forwards section queries to its ExtendSectionCoords and gives
 * Rect.Empty or null while none is set; CompleteSectionDataAndCalcAbsPosition attaches that data
 * after completing the absolute position.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;
using System.Windows;
using SyraTro.Logging;

namespace SyraTro.Reel
{
  [DataContract]
  public class RangeFormatDateTimePosWithinFormatAccess
  {
    [DataMember] 
    private RangeFormatDateTimePos rangePos;  
    [DataMember] 
    private ReelData.PosInFormatMode startPosInFormat;

    [DataMember] 
    private bool adaptToFormatLength;

    public RangeFormatDateTimePosWithinFormatAccess(RangeFormatDateTimePos pos, 
                                                    ReelData.PosInFormatMode sPosInFormat,
                                                    bool adToFormatLength) 
    {
      this.rangePos = pos;
      this.startPosInFormat = sPosInFormat;
      this.adaptToFormatLength = adToFormatLength;
    }
    
    /// <summary>
    /// Unlike the other getters, this ignores the stored mode and flag and always asks for
    /// EndInFormat with adaption on, so it can differ from StartPos.
    /// </summary>
    [DataMember] 
    public double FormatStartPos
    {
      get
      {
        double start, end;
        uint formStart, formEnd;

        rangePos.GetPosInFormat(ReelData.PosInFormatMode.EndInFormat, true, 
                                out start, out end, out formStart, out formEnd);
        return start;
      }
      private set { }
    }

    [DataMember] 
    public double StartPos
    {
      get
      {
        double start, end;
        uint formStart, formEnd;

        rangePos.GetPosInFormat(this.startPosInFormat, adaptToFormatLength, 
                                out start, out end, out formStart, out formEnd);
        return start;
      }
      private set { }
    }

    [DataMember] 
    public double EndPos
    {
      get 
      {
        double start, end;
        uint formStart, formEnd;

        rangePos.GetPosInFormat(this.startPosInFormat, adaptToFormatLength, 
                                out start, out end, out formStart, out formEnd);
        return end;
      }
      private set { }
    }

    [DataMember] 
    public uint StartingFormat
    {
      get 
      {
        double start, end;
        uint formStart, formEnd;

        rangePos.GetPosInFormat(this.startPosInFormat, adaptToFormatLength,
                                out start, out end, out formStart, out formEnd);
        return formStart;
      }
      private set { }
    }

    [DataMember] 
    public uint EndFormat
    {
      get 
      {
        double start, end;
        uint formStart, formEnd;
        rangePos.GetPosInFormat(this.startPosInFormat, adaptToFormatLength, 
                                out start, out end, out formStart, out formEnd);
        return formEnd;
      }
      private set { }
    }

    [DataMember] 
    public double Length
    {
      // Calls GetPosInFormat twice, once through EndPos and once through StartPos.
      get { return EndPos - StartPos; }
      private set { }
    }

    // is there an intersection of more than some epsilon?
    public bool Intersects(RangeFormatDateTimePosWithinFormatAccess sec)
    {
      // Overlap must exceed 0.01, so touching ranges do not count: this 0..10 with sec 9.995..20
      // gives 10 - 9.995 = 0.005, which is false.
      return(Math.Min(this.EndPos, sec.EndPos) - Math.Max(this.StartPos, sec.StartPos) > 0.01); 
    }

    public bool Intersects(double pos1, double pos2) 
    {
      // The two positions are ordered first, so the external range may be given in either
      // direction.
      return (Math.Min(this.EndPos, Math.Max(pos1,pos2)) - 
              Math.Max(this.StartPos, Math.Min(pos1,pos2)) > 0.01); 
    }

    // gives back intersect length or zero if no intersect
    public double IntersectLen(double extStartPos, double extEndPos)
    {
      double intAmount = 0.0;
      // A reversed external range is swapped. For this 2..8 and ext (10, 5): min(8, 10) - max(2,
      // 5) = 3.
      if(extStartPos > extEndPos)
      {
        intAmount = Math.Min(this.EndPos, extStartPos) - 
                    Math.Max(this.StartPos, extEndPos); 
      }
      else
      {
        intAmount = Math.Min(this.EndPos, extEndPos) - 
                    Math.Max(this.StartPos, extStartPos); 
      }
      // A negative amount means the ranges are disjoint and is clamped to 0; ranges that only
      // touch already give 0.
      if(intAmount >= 0)
      {
        return intAmount;
      }
      else 
      {
        return 0.0;
      }
    }
  }

  [DataContract]
  public class ExtendSectionFormatDateTime : SectionFormatDateTime
  {
    [DataMember] 
    protected ExtendSectionCoords allSectionData;

    public ExtendSectionFormatDateTime() : base()
    {
    }

    public override Rect Section_UpperLeftOrigin()
    {
      // Logs an info message and returns only the base section, not the extend parts.
      WriteProtocolLogs.WriteMessage(Log.LogLevel.INFO, Labels.ExtendSectionWarning1);
      return base.Section_UpperLeftOrigin();
    }

    //  returns null if there are no extends
    public Rect[] All_Section_UpperLeftOrigin()
    {
      Rect[] ExtendSections = null;

      if (allSectionData != null) 
      {
        int amountSectionPartsInternal = 0;
        // A main section counts only when it is non-empty and has positive height; a zero-height
        // main rect is left out.
        Rect standSextend = allSectionData.Section_LeftUpperOrigin();

        if (standSextend != Rect.Empty) 
        { 
          if (standSextend.Height > 0) 
          { 
            // height > 0 is indicator of main section
            ++amountSectionPartsInternal; 
          } 
        } 
 
        Rect adptYWrap = allSectionData.ExtendedLowerYWrap_LeftUpperOrigin();
        if (adptYWrap != Rect.Empty) 
        { 
          ++amountSectionPartsInternal; 
        } 
 
        // This holds the upper Y wrap, although the variable is named adaptedXWrap.
        Rect adaptedXWrap = allSectionData.ExtendedUpperYWrap_LeftUpperOrigin();
        if (adaptedXWrap != Rect.Empty) 
        { 
          ++amountSectionPartsInternal; 
        }

        if (amountSectionPartsInternal > 0)
        {
          // The fill below must test exactly the same conditions as the counting above, or idx
          // would overrun the array or leave slots unfilled. The order is main, lower wrap, upper
          // wrap.
          ExtendSections = new Rect[amountSectionPartsInternal];
          int idx = 0;
          if (standSextend != Rect.Empty) 
          { 
            if (standSextend.Height > 0) 
            {
              ExtendSections[idx++] = standSextend; 
            } 
          } 
          if (adptYWrap != Rect.Empty) 
          { 
            ExtendSections[idx++] = adptYWrap; 
          } 
          if (adaptedXWrap != Rect.Empty) 
          { 
            ExtendSections[idx++] = adaptedXWrap; 
          }
        }
      }
      return ExtendSections; 
    }

    /// <summary>
    /// Without extend data this gives Rect.Empty, not the base class's transformed section.
    /// </summary>
    protected override Rect AdaptedSection()
    {
      if (allSectionData != null) 
      {
        return allSectionData.AdaptedSection();  
      }
      return Rect.Empty;
    }

    // for upperYExtended returns extended plus section part
    public Rect ExtendedLowerYAdaptedSection()
    {
      if (allSectionData != null)
      {
        return allSectionData.ExtendedLowerYAdaptedSection();
      }
      return Rect.Empty;
    }

    // for lowerYExtended returns extended plus section part
    public Rect ExtendedUpperYAdaptedSection()
    {
      if (allSectionData != null)
      {
        return allSectionData.ExtendedUpperYAdaptedSection();
      }
      return Rect.Empty;
    }


    internal override void CompleteAndCalcAbsPosition(ReelProtocolPositionAccessData posAccess,
                                                      CutPositions cutPosList)
    {
      // Calls the base completion without the step that adapts the section to the original format,
      // so the section is left unchanged here.
      CompleteAndCalcAbsPositionWithoutClip(posAccess,cutPosList);

    }

    protected void CompleteSectionDataAndCalcAbsPosition(ExtendSectionCoords pos,
                                                         ReelProtocolPositionAccessData posAccess,
                                                         CutPositions cutPosList)
    {
      // Completion runs first, on the current section; only after that are the section and extend
      // data replaced from pos. A null pos leaves both as they were.
      CompleteAndCalcAbsPosition(posAccess, cutPosList);
      if (pos != null) 
      {
        this.section = pos.OriginalSection();
        this.allSectionData = pos;
      }
    }

  }
}
