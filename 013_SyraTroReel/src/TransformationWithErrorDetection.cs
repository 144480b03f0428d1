/*
 * Keeps rectangular sections and X intervals, each with flags that record whether its coordinates
 * have been set, and offers set operations and tolerant comparisons on them. SectionData holds a
 * WPF Rect. FullSectionCoords adds access data that converts that Rect to and from directed
 * upper-left coordinates and adapts sections to the original format. It also computes the part of
 * a section that spills above or below the standard format, shifted by one format height.
 * ExtendSectionCoords keeps spilling sections unadapted, and XIntervalCoords holds an ordered
 * start/end pair. Coordinates must be set through Init, Copy or CompleteCoordinates first; until
 * then, getters return empty values or throw ReelDataException.
 */
using System;
using System.Linq;
using System.Windows;
using System.Runtime.Serialization;
using System.ServiceModel.Channels;
using System.Xml.Serialization;
using System.Runtime.Serialization.Json;
using System.ServiceModel;

namespace SyraTro.Reel
{
  /// <summary>
  /// Base for a rectangle whose validity flag decides whether coords means anything: every getter
  /// checks coordsValid first, so stale coords left behind by Copy or link stay hidden.
  /// </summary>
  [DataContractAttribute]
  public class SectionData
  {
    [DataMember()]
    private Rect coords;
    /// <summary>
    /// False until one of the Init overloads, Copy or link sets it; the deserializer restores it
    /// from the stream instead of running a constructor.
    /// </summary>
    [DataMember()]
    private bool coordsValid;

    protected SectionData()
    {
      coords = Rect.Empty;
      coordsValid = false;
    }

    protected SectionData(Rect pos)
    {
      Init(pos);
    }

    protected SectionData( SectionData cp)
    {
      Copy(cp);
    }

    protected SectionData(double x1, double y1, double x2, double y2)
    {
      Init(x1, y1, x2, y2);
    }

    /// <summary>
    /// The data-member properties with empty private setters are written out when serializing, but
    /// anything read back into them is discarded; only the two fields carry state.
    /// </summary>
    [DataMember()]
    protected bool IsDataValid
    {
      get
      {
        return coordsValid;
      }

      private set { }
    }

    /// <summary>
    /// Rect.Empty stands for "no section" here, and callers in the derived classes compare against
    /// it.
    /// </summary>
    [DataMember()]
    protected Rect Section {
      get
      {
        if (coordsValid)
          return coords;
        return Rect.Empty;
      }

      private set { }
    }

    /// <summary>
    /// Vertical centre of the section; for example, Top 10 and Bottom 30 give 20, and an unset
    /// section gives 0.
    /// </summary>
    [DataMember()]
    protected double MeanY
    {
      get
      {
        if (coordsValid)
          return (coords.Top + coords.Bottom)/2.0;
        return 0;
      }

      private set { }
    }

    [DataMember()]
    protected double Width
    {
      get
      {
        if (coordsValid)
          return coords.Width;
        return 0;
      }

      private set { }
    }

    [DataMember()]
    protected double Height
    {
      get
      {
        if (coordsValid)
          return coords.Height;
        return 0;
      }

      private set { }
    }

    /// <summary>
    /// Copies the rectangle component by component and marks it valid.
    /// </summary>
    protected void Init( Rect pos)
    {
      coords = new Rect(pos.Left, pos.Top, pos.Width, pos.Height);
      coordsValid = true;
   }

    /// <summary>
    /// Accepts the two corners in any order and normalizes them; for example, (10,20) and (4,5)
    /// give X 4, Y 5, Width 6, Height 15.
    /// </summary>
    protected void Init( double x1, double y1, double x2, double y2)
    {
      coords = new Rect(Math.Min(x1, x2), Math.Min(y1, y2), Math.Abs(x2 - x1), Math.Abs(y2 - y1));
      coordsValid = true;
    }

    /// <summary>
    /// When cp is unset, only the flag is copied, so the old coords stay but are hidden by the
    /// false flag.
    /// </summary>
    protected void Copy(SectionData cp)
    {
      if (cp.coordsValid)
      {
        coords = new Rect(cp.coords.X, cp.coords.Y, cp.coords.Width, cp.coords.Height);
      }
      coordsValid = cp.coordsValid;
    }

    /// <summary>
    /// Like Copy, but a null source leaves this instance untouched.
    /// </summary>
    internal void link( SectionData src)
    {
      if (src != null)
      {
        coordsValid = src.coordsValid;
        if (src.coordsValid)
          coords = src.coords;
      }
    }

    /// <summary>
    /// Returns a new section covering the overlap, or null when either side is unset or they do not
    /// meet. WPF IntersectsWith counts touching edges, so rectangles that only share an edge give a
    /// zero-width or zero-height result rather than null.
    /// </summary>
    protected SectionData Intersect(SectionData part)
    {
      if (coordsValid)
      {
        if (part.coordsValid)
        {
          if (coords.IntersectsWith(part.coords))
          {
            // Rebuilds a copy from corners, then narrows the new instance's own coords field in
            // place.
            SectionData inter = new SectionData(coords.X, coords.Y, coords.Right, coords.Bottom);
            inter.coords.Intersect(part.coords);
            return inter;
          }
        }
      }
      return null;
    }

    /// <summary>
    /// Grows this section to the bounding box of both. An unset receiver simply takes add's
    /// coordinates, and the return value says whether add contributed anything.
    /// </summary>
    internal bool Unify(SectionData add)
    {
      if (add.coordsValid)
      {
        if (!coordsValid)
          Copy(add);
        else
          coords.Union(add.coords);
        return true;
      }
      return false;
    }

    /// <summary>
    /// Only this side's flag is checked; range's coords are used as they are stored.
    /// </summary>
    protected bool Contains(SectionData range)
    {
      if (coordsValid)
        return coords.Contains(range.coords);
      return false;
    }

 
    /// <summary>
    /// Intersects orig with this section and requires the overlap to be as large as this section
    /// within LargeFailEpsVal. This section therefore has to lie inside orig, while orig may be
    /// larger: 0,0,10,10 against 0,0,20,20 gives a 10x10 overlap and true. Reversed, the overlap is
    /// 10x10 against 20x20 and the result is false.
    /// </summary>
    internal bool IsEqual(SectionData orig)
    {
      if (coordsValid)
      {
        if (orig != null)
        {
          if (orig.coordsValid)
          {
            Rect cmp = new Rect(orig.coords.Left, orig.coords.Top, orig.coords.Width, orig.coords.Height);
            cmp.Intersect(coords);
            if ((Math.Abs(cmp.Width - coords.Width) <= ReadWriteCoords.LargeFailEpsVal) && (Math.Abs(cmp.Height - coords.Height) <= ReadWriteCoords.LargeFailEpsVal))
            {
              return true;
            }
            else
            {
              return false;
            }
          }
        }
      }

      // Two unset sections, or an unset one compared with null, count as equal.
      if ((!coordsValid) && ((orig == null) || (! orig.coordsValid)))
      {
        return true;
      }
      return false;
    }
  }

  /// <summary>
  /// Section whose Rect is interpreted through coordAccess. The access data supplies the standard
  /// format and the transforms to current direction and upper-left coordinates, so most members
  /// here need it to be non-null.
  /// </summary>
  [DataContractAttribute]
  public class FullSectionCoords : SectionData
  {   
    [DataMember()]
    private ProtocolFormatPositionAccessData coordAccess;

    // always only sub-sections
    protected FullSectionCoords(uint x, uint y, uint nbX, uint nbY,
                                ProtocolFormatPositionAccessData posAccess): base()
    {
      
      // Cuts the standard format into an nbX by nbY grid and takes cell (x, y); for example, a
      // width of 100 with nbX 4 and x 1 gives a cell 25 wide starting at Left + 25.
      Rect gosFormat = posAccess.StandardFormatSection;

      double width = gosFormat.Width/nbX;
      double height = gosFormat.Height/nbY;
      Init(new Rect(gosFormat.Left + x*width,
            gosFormat.Top + y*height,
            width, height));
      // Runs the adaptation, so a cell outside the original format is replaced by
      // AdaptToOrigFormat's result.
      CompleteCoordinates(posAccess);
    }

    protected FullSectionCoords()
    {
      coordAccess = null;
    }

    protected FullSectionCoords(FullSectionCoords cp) : base(cp)
    {
      coordAccess = cp.coordAccess;
    }

    protected FullSectionCoords(SectionData cp, ProtocolFormatPositionAccessData posAccess) : base(cp)
    {
      coordAccess = posAccess;
    }

    protected FullSectionCoords(Rect rect, ProtocolFormatPositionAccessData posAccess)
      : base(rect)
    {
      coordAccess = posAccess;
    }

    internal FullSectionCoords(Rect rect) : base(rect)
    {
      coordAccess = null;
    }

    /// <summary>
    /// Converts the given rectangle back from upper-left directed coordinates through its access
    /// data; this throws when that access data is null.
    /// </summary>
    protected FullSectionCoords(FullXCoords xCoords)
    {
      InitFromCoords(xCoords.FullRect_LeftUpperOrigin, xCoords.CoordAccess);
    }

    // for internal calls in Tracking where this section is always already borderclipped; 
    internal Rect OriginalSection()
    {
      // Returns the stored Rect without any transform.
      if (IsDataValid)
      {
        return Section;
      }
      throw new ReelDataException("Requesting original section of an undefined section"); // shouldn't happen
    }

    /// <summary>
    /// Same as Section_LeftUpperOrigin but through the transform named WithoutClip;
    /// ExtendSectionCoords uses it when the clipped form has no width.
    /// </summary>
    protected Rect Orig_LeftUpperOrigin()
    {
      if ((coordAccess != null) && (IsDataValid))
      {
        return coordAccess.TransForwardSectionToCurrDirectionAndUpperLeftCoordsWithoutClip(Section);
      }
      throw new ReelDataException("Requesting original section of an undefined section"); // shouldn't happen
    }

    
    public Rect Section_LeftUpperOrigin()
    {
      if ((coordAccess != null) && (IsDataValid))
      {
        return coordAccess.TransForwardSectionToCurrDirectionAndUpperLeftCoords(Section);
      }
      throw new ReelDataException("Requesting original section of an undefined section"); // shouldn't happen
    }

    /// <summary>
    /// Part of the section that lies above the standard format top, moved down by one format height
    /// and clipped to the format's left and right. Example: format Top 0, Height 100, section Top
    /// -20, Bottom 30 give an extension from 80 to 100. Sections starting more than one height
    /// above give Rect.Empty.
    /// </summary>
    private Rect Extension_UpperY()
    {
       Rect extension = Rect.Empty;
       if ((coordAccess != null) && (IsDataValid))
       {
        Rect stdFormat = coordAccess.StandardFormatSection;
        Rect sectionCoords = Section;
        if (sectionCoords.Top < stdFormat.Top) 
        {
          if (sectionCoords.Top >= stdFormat.Top - stdFormat.Height)
          {
            double left = Math.Max(stdFormat.Left, sectionCoords.Left);
            double right = Math.Min(stdFormat.Right, sectionCoords.Right);
            // A section lying wholly above the format is shifted as a whole; otherwise only the
            // strip between its top and the format top is kept.
            if (sectionCoords.Bottom < stdFormat.Top)
            {
              extension = new Rect(left, sectionCoords.Top + stdFormat.Height, right - left, sectionCoords.Height);
            }
            else
            {
              extension = new Rect(left, sectionCoords.Top + stdFormat.Height, right - left, stdFormat.Top - sectionCoords.Top);
            }
          }
        }
      }
      return extension;
    }

    /// <summary>
    /// Mirror of Extension_UpperY for the part below the format bottom, moved up by one height.
    /// Example: format 0 to 100 with a section from 90 to 120 gives a strip from 0 to 20.
    /// </summary>
    private Rect Extension_LowerY()
    {
      Rect extension = Rect.Empty;
      if ((coordAccess != null) && (IsDataValid))
      {
        Rect stdFormat = coordAccess.StandardFormatSection;
        Rect sectionCoords = Section;
        if (sectionCoords.Bottom > stdFormat.Bottom)
        {
          if (sectionCoords.Bottom <= stdFormat.Bottom + stdFormat.Height)
          {
            double left = Math.Max(stdFormat.Left, sectionCoords.Left);
            double right = Math.Min(stdFormat.Right, sectionCoords.Right);
            if (sectionCoords.Top > stdFormat.Bottom)
            {
              extension = new Rect(left, sectionCoords.Top - stdFormat.Height, right - left, sectionCoords.Height);
            }
            else
            {
              // Partly overlapping case: the strip starts at the format top and is as tall as the
              // overhang below the bottom.
              extension = new Rect(left, stdFormat.Top, right - left, sectionCoords.Bottom - stdFormat.Bottom);
            }
          }
        }
      }
      return extension;     
    }

    /// <summary>
    /// Both extension helpers return Rect.Empty when there is no spill, and only then is the
    /// transform skipped.
    /// </summary>
    protected Rect ExtensionUpperY_LeftUpperOrigin()
    {
      Rect extensionUy = Extension_UpperY();
      if (extensionUy != Rect.Empty)
      {
        return coordAccess.TransForwardSectionToCurrDirectionAndUpperLeftCoords(extensionUy);
      }
      return Rect.Empty;
    }

    protected Rect ExtensionLowerY_LeftUpperOrigin()
    {
      Rect extensionLy = Extension_LowerY();
      if (extensionLy != Rect.Empty)
      {
        return coordAccess.TransForwardSectionToCurrDirectionAndUpperLeftCoords(extensionLy);
      }
      return Rect.Empty;
    }

    // for internal calls in Tracking where this section is always already borderclipped; 
    // coordinates are given in current direction but in standard format 
    // (i.e., not in current production format coordinates!)
    internal Rect AdaptedSection()
    {
      if ((coordAccess != null) && (IsDataValid))
      {
        Rect adapted = coordAccess.TransForwardSectionToCurrDirection(Section);
        if (adapted.Width > ReadWriteCoords.epsVal)
        {
          if (adapted.Height > ReadWriteCoords.epsVal)
          {
            return adapted;
          }
        }
      }
      return Rect.Empty;
    }

    protected Rect ExtensionUpperYAdaptedSection()
    {
      Rect extensionUy = Extension_UpperY();
      if (extensionUy != Rect.Empty)
      {
        return coordAccess.TransForwardSectionToCurrDirection(extensionUy);
      }
      return Rect.Empty;
    }

    protected Rect ExtensionLowerYAdaptedSection()
    {
      Rect extensionLy = Extension_LowerY();
      if (extensionLy != Rect.Empty)
      {
        return coordAccess.TransForwardSectionToCurrDirection(extensionLy);
      }
      return Rect.Empty;
    }

    /// <summary>
    /// Hides the base MeanY and converts the centre to directed upper-left coordinates; as a data
    /// member, serializing an instance without access data or valid coordinates raises the
    /// exception.
    /// </summary>
    [DataMember()]
    new public double MeanY
    {
      get {
        if ((coordAccess != null)&&(IsDataValid))
          return coordAccess.TransYToDirectedUpperLeftCoords(base.MeanY);
        throw new ReelDataException("Requesting original section of an undefined section");    // shouldn't happen
      }
      private set { }
    }

    /// <summary>
    /// True only when both the access data and the coordinates are set.
    /// </summary>
    [DataMember()]
    protected bool CoordinatesValid
    {
      get
      {
        if (coordAccess != null)
          return IsDataValid;
        return false;
      }

      private set { }
    }

    /// <summary>
    /// Compares the section size with the standard format size using FailEpsVal.
    /// </summary>
    [DataMember()]
    public bool FillsFormat
    {
      get 
      {
        if (CoordinatesValid)
        {
          if ((Math.Abs(coordAccess.StandardFormatSection.Width - Width) < ReadWriteCoords.FailEpsVal) &&
            (Math.Abs(coordAccess.StandardFormatSection.Height - Height) < ReadWriteCoords.FailEpsVal))
              return true;
          return false;
        }
        throw new ReelDataException("Defect is not valid, yet"); // shouldn't happen
      }
      private set { }
    }

    // checks if all the Coords are valid in the sense that they are copied in position and
    // at least rudimentatry set in size. Set means at least the upper left point is defined
    // implicitly means TransForward works.
    internal virtual bool IsValid()
    {
      // Checks the clipped upper-left form, so a section lying entirely outside the format is
      // expected to fail here.
      if (CoordinatesValid)
      {
        Rect sect = Section_LeftUpperOrigin();
        if (sect.Right - sect.Left > ReadWriteCoords.epsVal)
        {
          if (sect.Bottom - sect.Top > ReadWriteCoords.epsVal)
            return true;
        }
      }
      return false;
    }

    /// <summary>
    /// The argument is in upper-left directed coordinates and is converted back before the test
    /// against the stored Rect.
    /// </summary>
    public bool IntersectsWith(Rect secToProof)
    {
      if (secToProof != Rect.Empty)
      {
        if (Section != Rect.Empty)
        {
          Rect secToIter = coordAccess.TransSectionFromUpperLeftCoordsAndDirection(secToProof);
          return secToIter.IntersectsWith(Section);
        }
      }
      return false;
    }

    /// <summary>
    /// Inclusive X overlap test after converting both ends; a section ending exactly at no1 still
    /// counts.
    /// </summary>
    public bool IntersectsWith(double x1, double x2)
    {
      if (Section != Rect.Empty)
       {
        double no1 = coordAccess.TransXFromDirectedUpperLeftCoordsToStand( Math.Min(x1, x2));
        double no2 = coordAccess.TransXFromDirectedUpperLeftCoordsToStand( Math.Max(x1,x2));

        if ((no1 <= Section.Right) && (no2 >= Section.Left))
          return true;
        return false;
      }
      return false;
    }

    /// <summary>
    /// The overlap is computed in the stored coordinate system and converted back to upper-left
    /// directed coordinates for the caller.
    /// </summary>
    public bool Intersect(Rect secToProof, out Rect intersection)
    {
      intersection = Rect.Empty;
      if (secToProof != Rect.Empty)
      {
        if (Section != Rect.Empty)
        {
          intersection = coordAccess.TransSectionFromUpperLeftCoordsAndDirection(secToProof);
          intersection.Intersect(Section);
          if (intersection != Rect.Empty)
          {
            intersection = coordAccess.TransForwardSectionToCurrDirectionAndUpperLeftCoords(intersection);
          }
        }
      }
      return (intersection != Rect.Empty);
    }

    /// <summary>
    /// Unlike the Rect overload, the result stays in stored coordinates and shares this instance's
    /// access data.
    /// </summary>
    public bool Intersect(Rect secToProof, out FullSectionCoords intersection)
    {
      Rect inter = Rect.Empty;
      intersection = null;
      if (secToProof != Rect.Empty)
      {
        if (Section != Rect.Empty)
        {
          inter = coordAccess.TransSectionFromUpperLeftCoordsAndDirection(secToProof);
          inter.Intersect(Section);
          if (inter != Rect.Empty)
          {
            intersection = new FullSectionCoords(inter, coordAccess);
          }
        }
      }
      return (intersection != null);
    }

    /// <summary>
    /// A null argument yields true. Each of X, Y, Width and Height must differ by less than
    /// LargeFailEpsVal; an unset section reads as Rect.Empty here.
    /// </summary>
    internal bool Equals(FullSectionCoords cmpData)
    {
      if (cmpData != null)
      {
        if (Math.Abs(Section.X - cmpData.Section.X) < ReadWriteCoords.LargeFailEpsVal)
        {
          if (Math.Abs(Section.Y - cmpData.Section.Y) < ReadWriteCoords.LargeFailEpsVal)
          {
            if (Math.Abs(Section.Width - cmpData.Section.Width) < ReadWriteCoords.LargeFailEpsVal)
            {
              if (Math.Abs(Section.Height - cmpData.Section.Height) < ReadWriteCoords.LargeFailEpsVal)
              { 
                return true;
              }
            }
          }
        }
        return false;
      }
      return true;
    }

    // in this scenario sec precedes all sections preceeds true if this precedes all sec
    // or : if this and sec are at the same level; this precedes sec if this's coordinates are smaller than secs''
    public bool Preceeds(FullSectionCoords sec)
    {
      // Reading order in upper-left coordinates: tops more than FailEpsVal apart decide by top,
      // otherwise by left. For example, tops 10 and 10 with lefts 5 and 8 give true, and equal
      // tops and lefts give false.
      Rect currSec = Section_LeftUpperOrigin();
      Rect secSec = sec.Section_LeftUpperOrigin();

      if (Math.Abs(currSec.Top - secSec.Top) > ReadWriteCoords.FailEpsVal)
      {
        if (currSec.Top < secSec.Top)
        {
          return true;
        }
        return false;
      }
      else
      {
        if (currSec.Left < secSec.Left)
        {
          return true;
        }
      }
      return false;
    }

    /// <summary>
    /// Must run once the access data is known; Init(SectionData, ...) and the grid constructor call
    /// it, and inside this class those calls bind to this version, not to ExtendSectionCoords'
    /// hiding one.
    /// </summary>
    internal void CompleteCoordinates(ProtocolFormatPositionAccessData posAccess)
    {
      // this is the first point where the coordinates should be "changed" when the image is discovered not to be standard
      // requesting original coordinates shouldn't happen ever after this point anymore
      // therefore it is important that all tracking stuff is based on newCoordinates
      SetDataToCompleteCoordinates(posAccess);
      if ((coordAccess != null) && (IsDataValid))
      {
        // Only sections that the access data reports as outside the original format are rewritten.
        if (! coordAccess.IsSectionInOrigFormat(Section))
        {
          Init(posAccess.AdaptToOrigFormat(Section));
        }
      }
    }

    protected void SetDataToCompleteCoordinates(ProtocolFormatPositionAccessData posAccess)
    {
      coordAccess = posAccess;
    }

    protected void InitFromCoords(Rect newPos, ProtocolFormatPositionAccessData posAccess)
    {
      // The field is assigned before the null check, so a failed call still leaves coordAccess
      // null.
      coordAccess = posAccess;
      if (coordAccess != null)
      {
        Init(coordAccess.TransSectionFromUpperLeftCoordsAndDirection(newPos));
      }
      else
      {
        throw new ReelDataException("Translating coordinates to origin yet not valid"); 
      }
    }

    /// <summary>
    /// Copies the raw coordinates first, then attaches the access data and adapts them in that
    /// order.
    /// </summary>
    protected void Init(SectionData newPos, ProtocolFormatPositionAccessData posAccess)
    {
      Copy(newPos);
      CompleteCoordinates(posAccess);
    }
  }

  /// <summary>
  /// Variant whose sections may reach outside the format. Its CompleteCoordinates does not adapt
  /// them, so the wrap extensions above and below the format remain available.
  /// </summary>
  [DataContractAttribute]
  public class ExtendSectionCoords : FullSectionCoords
  {
    internal ExtendSectionCoords( Rect rect)
      : base(rect)
    {
    }

    protected ExtendSectionCoords(FullSectionCoords cp)
      : base(cp)
    {
    }

    protected ExtendSectionCoords()
      : base()
    {
    }

    // checks if all the Coords are valid in the sense that they are copied in position and
    // at least rudimentatry set in size. Set means at least the upper left point is defined
    // implicitly means TransForward works.
    internal override bool IsValid()
    {
      // Accepts a section whose clipped form has no width when the form from Orig_LeftUpperOrigin
      // has height. A clipped form with width but too little height is still rejected.
      if (CoordinatesValid)
      {
        Rect sect = Section_LeftUpperOrigin();
        if (sect.Right - sect.Left > ReadWriteCoords.epsVal)
        {
          if (sect.Bottom - sect.Top > ReadWriteCoords.epsVal)
            return true;
        }
        else
        {
          Rect orig = Orig_LeftUpperOrigin();
          if (orig.Bottom - orig.Top > ReadWriteCoords.epsVal)
            return true;
        }
      }
      return false;

    }

    public new Rect OrigSection_LeftUpperOrigin() { return Orig_LeftUpperOrigin(); }
    public new Rect ExtendedLowerYWrap_LeftUpperOrigin() { return ExtensionLowerY_LeftUpperOrigin(); }
    public new Rect ExtendedUpperYWrap_LeftUpperOrigin() { return ExtensionUpperY_LeftUpperOrigin(); }

    internal new Rect ExtendedLowerYAdaptedSection() { return ExtensionLowerYAdaptedSection(); }
    internal new Rect ExtendedUpperYAdaptedSection() { return ExtensionUpperYAdaptedSection(); }
    /// <summary>
    /// Hides the base method and only stores the access data; a call made through a
    /// FullSectionCoords reference still reaches the adapting base version.
    /// </summary>
    internal new void CompleteCoordinates(ProtocolFormatPositionAccessData posAccess)
    {
      SetDataToCompleteCoordinates(posAccess);
    }
  }

  /// <summary>
  /// Interval on the X axis with separate validity flags for both ends; after Init, start is never
  /// greater than end.
  /// </summary>
  [DataContractAttribute]
  public class XIntervalCoords
  {
    [DataMember]
    private double start;
    [DataMember]
    private double end;
    [DataMember]
    private bool startValid;
    [DataMember]
    private bool endValid;

    protected XIntervalCoords()
    {
      start = end = 0;
      startValid = endValid = false;
    }

    protected XIntervalCoords( XIntervalCoords cp)
    {
      Copy(cp);
    }

    internal XIntervalCoords(double x1, double x2)
    {
      Init(x1, x2);
    }

    /// <summary>
    /// Returns both ends only when both are valid; otherwise both outputs are 0.
    /// </summary>
    protected bool GetOrigCoords(out double startCoord, out double endCoord)
    {
      startCoord = endCoord = 0;
      if (IsStartAndEndValid)
      {
        startCoord = start;
        endCoord = end;
        return true;
      }
      return false;
    }

    [DataMember()]
    protected bool IsStartAndEndValid
    {
      get
      {
        if ((startValid) && (endValid))
          return true;
        return false;
      }

      private set { }
    }

    protected bool GetStart(out double startVal)
    {
      startVal = 0;
      if ( startValid)
      {
        startVal = start;
      }
      return startValid;
    }

    protected bool GetEnd(out double endVal)
    {
      endVal = 0;
      if ( endValid)
      {
        endVal = end;
      }
      return endValid;
    }

    /// <summary>
    /// Reads 0 for an unset end, which cannot be told apart from a real 0; GetStart and GetEnd also
    /// return the flag.
    /// </summary>
    [DataMember()]
    protected double Start {
      get {
        double val;
        if (GetStart(out val))
          return val;
        return 0;
      }

      private set { }
    }

    [DataMember()]
    protected double End
    {
      get
      {
        double val;
        if (GetEnd(out val))
          return val;
        return 0;
      }

      private set { }
    }

    /// <summary>
    /// Zero when either end is unset; otherwise end minus start, which Init keeps non-negative.
    /// </summary>
    [DataMember()]
    public double Width
    {
      get
      {
        if ((startValid) && (endValid))
        {
          return (end - start);
        }
        return 0;
      }

      private set { }
    }

    /// <summary>
    /// Parses with the current culture; when either string fails, the interval keeps its previous
    /// state and false is returned.
    /// </summary>
    protected bool Init(string x1Str, string x2Str)
    {
      double x1;
      double x2;
      if (Double.TryParse(x1Str, out x1))
      {
        if (Double.TryParse(x2Str, out x2))
        {
          Init(x1, x2);
          return true;
        }
      }
      return false;
    }

    /// <summary>
    /// Orders the two values, so Init(8, 3) gives start 3 and end 8.
    /// </summary>
    protected void Init(double x1, double x2)
    {
      start = Math.Min(x1, x2);
      end = Math.Max(x1, x2);
      startValid = endValid = true;
    }

    protected void Copy(XIntervalCoords cp)
    {
      start = cp.start;
      end = cp.end;
      startValid = cp.startValid;
      endValid = cp.endValid;
    }

    // To allow movement on the coords
    protected bool MoveStart( double newStart)
    {
      if (IsStartAndEndValid)
      {
        if (newStart < end)
        {
          start = newStart;
          return true;
        }
      }
      return false;
    }

    /// <summary>
    /// Likewise end must stay strictly above start.
    /// </summary>
    protected bool MoveEnd( double newEnd)
    {
      if (IsStartAndEndValid)
      {
        if (newEnd > start)
        {
          end = newEnd;
          return true;
        }
      }
      return false;
    }

    /// <summary>
    /// Containment counts as intersecting even for zero-width parts; otherwise the overlap must be
    /// open, so [0,5] and [5,8] give max 5 &lt; min 5, which is false.
    /// </summary>
    public bool Intersects(XIntervalCoords part)
    {
      if (IsStartAndEndValid)
      {
        if (part.IsStartAndEndValid)
        {
          if (! Contains(part))
            return Math.Max(start, part.start) < Math.Min(end, part.end);
          return true;
        }
      }
      return false;
    }

    /// <summary>
    /// Takes the covering span, gaps included: [0,2] with [5,7] gives [0,7]. The return value
    /// reports whether add was valid.
    /// </summary>
    public bool Unify(XIntervalCoords add)
    {
      if (add.IsStartAndEndValid)
      {
        if (!IsStartAndEndValid)
          Copy(add);
        else
        {
          Init(Math.Min(start, add.start), Math.Max(end, add.end));
        }
        return true;
      }
      return false;
    }

    /// <summary>
    /// Both bounds are inclusive.
    /// </summary>
    protected bool Contains(double pos)
    {
      if (IsStartAndEndValid)
      {
        if ( pos >= start)
          if (pos <= end)
            return true;
        return false;
      }
      return false;
    }

    protected bool Contains(XIntervalCoords range)
    {
      if (IsStartAndEndValid)
      {
        if ( range.start >= start)
          if (range.end <= end)
             return true;
        return false;
      }
      return false;
    }   
   
    /// <summary>
    /// StartsWith and EndsWith match within FailEpsVal of the stored end.
    /// </summary>
    protected bool StartsWith(double pos)
    {
      if (IsStartAndEndValid)
      {
        if (Math.Abs(pos - start) < ReadWriteCoords.FailEpsVal) 
          return true;
      }
      return false;
    }

    protected bool EndsWith(double pos)
    {
      if (IsStartAndEndValid)
      {
        if (Math.Abs(pos - end) < ReadWriteCoords.FailEpsVal)
          return true;
      }
      return false;
    }

    // no check for system and format validation since this IS the procedure to check it
    public bool Follows(XIntervalCoords prevLoc)
    {
      if (IsStartAndEndValid)
      {
        if (prevLoc.IsStartAndEndValid)
        {
          if (StartsWith(prevLoc.end))
            return true;
        }
      }
      return false;
    }

    // no check for system and format validation since this IS the procedure to check it
    public bool Preceeds(XIntervalCoords prevLoc)
    {
      if (IsStartAndEndValid)
      {
        if (prevLoc.IsStartAndEndValid)
        {
          if (EndsWith(prevLoc.start))
            return true;
        }
      }
      return false;
    }

    /// <summary>
    /// Both ends must match within LargeFailEpsVal, which makes the test symmetric, unlike
    /// SectionData.IsEqual; two unset intervals, or an unset one and null, count as equal.
    /// </summary>
    internal bool IsEqual(XIntervalCoords orig)
    {
      if (IsStartAndEndValid)
      {
        if (orig != null)
        {
          if (orig.IsStartAndEndValid)
          {
            if ((Math.Abs(Start - orig.Start) <= ReadWriteCoords.LargeFailEpsVal) && (Math.Abs(End - orig.End) <= ReadWriteCoords.LargeFailEpsVal))
            {
              return true;
            }
            else
            {
              return false;
            }
          }
        }
      }

      if ((!IsStartAndEndValid) && ((orig == null) || (!orig.IsStartAndEndValid)))
      {
        return true;
      }
      return false;
    }
  }
}
