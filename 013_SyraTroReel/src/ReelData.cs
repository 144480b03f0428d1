namespace SyraTro.Reel
{
  using System;
  using System.Runtime.Remoting.Contexts;
  using System.Runtime.Serialization;
  using System.Windows;


  /// <summary>
  /// all the data required by datetime format adaption<br />
  /// should hold / deliver all data around dates/times
  /// independent of direction, reel length and data line alignment
  /// </summary>
  [DataContract]
  public class SectionFormatDateTime : FormatDateTimeData
  {
    /// <summary>
    /// the section in the standard reel direction
    /// left upper start is the absolute position
    /// </summary>
    [DataMember]
    protected Rect section;

    /// <summary>
    /// default constructor
    /// </summary>
    protected SectionFormatDateTime()
      : base()
    {
      this.section = Rect.Empty;
    }

    /// <summary>
    /// copy constructor
    /// </summary>
    /// <param name="src">
    /// original source for copy
    /// </param>
    protected SectionFormatDateTime(SectionFormatDateTime src)
      : base(src)
    {
      // A null source gives an empty section rather than an exception.
      if (src != null)
      {
        this.section = src.section;
      }
      else
      {
        this.section = Rect.Empty;
      }
    }

    /// <summary>
    /// calculates a position for top or bottom without order problem
    /// (slightly offsets to desired direction)
    /// </summary>
    /// <param name="topFlag">
    /// if it is the top flag
    /// </param>
    /// <param name="posAccess">
    /// the position access data
    /// </param>
    /// <param name="absPos">
    /// the value it should calculate
    /// </param>
    /// <returns>
    /// a value indicating success (use of raw abs position constructed)
    /// </returns>
    internal override bool GetRawAbsPosition(bool topFlag, ReelProtocolPositionAccessData posAccess, out double absPos)
    {
      // Preset so the out parameter is set on every path.
      absPos = 0.0;
      if (topFlag)
      {
        // A section without data falls back to position 0.0 for both top and bottom.
        return this.GetRawAbsPositionInternalOff(
          this.section != Rect.Empty ? this.section.Top : 0.0, posAccess, out absPos);
      }

      return this.GetRawAbsPositionInternalOff(
        this.section != Rect.Empty ? this.section.Bottom : 0.0, posAccess, out absPos);
    }

    /// <summary>
    /// returns the actual section in actual direction of reading
    /// </summary>
    /// <returns>
    /// a rectangle for the section in current direction
    /// </returns>
    protected virtual Rect AdaptedSection()
    {
      // Without position access the current direction is unknown, so Empty is returned rather than
      // an untransformed section.
      if (this.locPosAccess != null)
      {
        return this.locPosAccess.TransForwardSectionToCurrDirection(this.section);
      }

      return Rect.Empty;
    }

    /// <summary>
    /// returns all in x-Dimension
    /// </summary>
    /// <returns>
    /// a structure in x direction for the section in actual format
    /// </returns>
    public SectionXExtend SectionX_UpperLeftOrigin()
    {
      // Null when no position access is set. Callers that read Left or Right must handle that.
      SectionXExtend extend = null;

      if (this.locPosAccess != null)
      {
        extend =
          new SectionXExtend(
            this.locPosAccess.TransForwardSectionToCurrDirectionAndUpperLeftCoords(this.section));
      }

      return extend;
    }

    /// <summary>
    /// returns the actual section in upper left coordinate origin
    /// </summary>
    /// <returns>
    /// a rectangle for the section with upper left start but actual direction
    /// </returns>
    public virtual Rect Section_UpperLeftOrigin()
    {
      if (this.locPosAccess != null)
      {
        return this.locPosAccess.TransForwardSectionToCurrDirectionAndUpperLeftCoords(this.section);
      }

      return Rect.Empty;
    }

    /// <summary>
    /// determines if the entry is valid (integrity not checked)
    /// </summary>
    /// <returns>
    /// valid or not value
    /// </returns>
    internal override bool IsValid()
    {
      // only if section could be set
      if (this.section != Rect.Empty)
      {
        SectionXExtend extend = this.SectionX_UpperLeftOrigin();
        return base.IsValid() && extend != null && (extend.Right - extend.Left > ReadWriteCoords.epsVal);
      }

      return false;
    }

    /// <summary>
    /// right aligned position to internal constructs
    /// </summary>
    /// <seealso cref="SectionFormatDateTime.MovedAbsPositionForInternalDist"/>
    [DataMember]
    public override double AbsPosition
    {
      get
      {
        if (this.section != Rect.Empty)
        {
          // The midpoint of Top and Bottom gives the position. For example, Top 10 and Bottom 30
          // give 20 before the internal distance shift.
          return this.MovedAbsPositionForInternalDist((this.section.Top + this.section.Bottom) / (2));
        }

        return base.AbsPosition;
      }

      // The setter is empty on purpose. The value is always derived from section and cannot be
      // stored by deserialisation.
      set
      {
      }
    }

    /// <summary>
    /// left aligned position to internal constructs
    /// </summary>
    /// <seealso cref="SectionFormatDateTime.MovedAbsPositionForInternalDist"/>
    [DataMember]
    public override double AbsStartPosition
    {
      get
      {
        if (this.section != Rect.Empty)
        {
          // Both edges are shifted and the smaller one is taken, because the shift may reverse
          // their order depending on direction.
          var width1 = this.MovedAbsPositionForInternalDist(this.section.Top);
          var width2 = this.MovedAbsPositionForInternalDist(this.section.Bottom);

          return Math.Min(width1, width2);
        }

        // With no section, start, end and midpoint all fall back to the same base AbsPosition.
        return base.AbsPosition;
      }

      set
      {
      }
    }

    /// <summary>
    /// align right (section width is meassured to the right)
    /// </summary>
    /// <seealso cref="SectionFormatDateTime.MovedAbsPositionForInternalDist"/> 
    [DataMember]
    public override double AbsEndPosition
    {
      get
      {
        if (this.section != Rect.Empty)
        {
          var width1 = this.MovedAbsPositionForInternalDist(this.section.Top);
          var width2 = this.MovedAbsPositionForInternalDist(this.section.Bottom);

          // The larger of the two shifted edges, so that end is never before start.
          return Math.Max(width1, width2);
        }

        return base.AbsPosition;
      }

      set
      {
      }
    }

    /// <summary>
    /// completes and calculates the absolute position without adapting the section
    /// </summary>
    /// <param name="posAccess">
    /// position access to format meta data
    /// </param>
    /// <param name="cutPosList">
    /// cutting positions
    /// </param>
    protected void CompleteAndCalcAbsPositionWithoutClip(
      ReelProtocolPositionAccessData posAccess, CutPositions cutPosList)
    {
      base.CompleteAndCalcAbsPosition(posAccess, cutPosList);
    }

    /// <summary>
    /// a main construct called during loading
    /// </summary>
    /// <param name="posAccess">
    /// position access to format meta data
    /// </param>
    /// <param name="cutPosList">
    /// cutting positions
    /// </param>
    internal override void CompleteAndCalcAbsPosition(ReelProtocolPositionAccessData posAccess, CutPositions cutPosList)
    {
      // only if differing from the given format they are recalculated
      if (posAccess.IsSectionInOrigFormat(this.section) == false)
      {
        this.section = posAccess.AdaptToOrigFormat(this.section);
      }

      // This must run after section is adapted, so the base class computes from the final section.
      base.CompleteAndCalcAbsPosition(posAccess, cutPosList);
    }

    /// <summary>
    /// copies values from a reference containing the data
    /// </summary>
    /// <param name="cpData">
    /// copy data for section format date time to this object
    /// </param>
    protected void link(SectionFormatDateTime cpData)
    {
      // Copies the reference data, not the section handling. cpData must not be null.
      base.link(cpData);
      this.section = cpData.section;
    }
  }

  /// <summary>
  /// for sections in writ style a section is a rectangle
  /// </summary>
  [DataContract]
  public class SectionXExtend
  {
    /// <summary>
    /// the extension from left to right tab in upper left origin
    /// </summary>
    [DataMember]
    private Rect extend;

    /// <summary>
    /// default constructor
    /// </summary>
    /// <param name="newExtend">
    /// set the value when creating
    /// </param>
    public SectionXExtend(Rect newExtend)
    {
      // Stored as given. Only Left and Right are exposed, so the vertical extent is not used.
      this.extend = newExtend;
    }

    /// <summary>
    /// return left boundary in upper left origin coordinate
    /// </summary>
    [DataMember]
    public double Left
    {
      get
      {
        return this.extend.Left;
      }

      private set
      {
      }
    }

    /// <summary>
    /// return right boundary in upper left origin coordinate
    /// </summary>
    [DataMember]
    public double Right
    {
      get
      {
        return this.extend.Right;
      }

      private set
      {
      }
    }
  }
}
