namespace SyraTro.Reel
{
  using System;
  using System.Collections.Generic;
  using System.Runtime.Serialization;
  using System.Windows;

  /// <summary>
  /// contains a list of filling coordinates for polygons
  /// </summary>
  /// <remarks>
  /// as the parameters of pos access etc. are not known in this context 
  /// completion needs to be done later on
  /// for completion length of entry must be determined
  /// </remarks>
  [DataContract]
  public class PolygonInFormatAllData
  {
    /// <summary>
    /// the base poly fields data
    /// </summary>
    [DataMember]
    protected List<PolygonInFormat> allPolys;

    /// <summary>
    /// Initializes a new instance of the <see cref="PolygonInFormatAllData"/> class
    /// default constructor
    /// </summary>
    protected PolygonInFormatAllData()
    {
      // The list starts empty and is never null after construction. Deserialisation, however,
      // skips constructors, which is why the methods below still check for null.
      this.allPolys = new List<PolygonInFormat>();
    }

    /// <summary>
    /// returns a list of polygons (all of it)
    /// </summary>
    [DataMember]
    internal List<PolygonInFormat> AllPolys
    {
      get
      {
        return this.allPolys;
      }

      private set
      {
      }
    }

    /// <summary>
    /// must be completed 
    /// length must be increased according to widht of format
    /// by calling the internal coordinate completion of the polygons
    /// </summary>
    /// <param name="posAccess">
    /// available for positionAccess
    /// </param>
    internal void CompleteCoordinates(ProtocolFormatPositionAccessData posAccess)
    {
      if (this.allPolys != null)
      {
        // Every polygon gets the same position access. Polygons without valid start and end are
        // widened to the full format width there.
        foreach (PolygonInFormat pol in this.allPolys)
        {
          pol.CompleteCoordinates(posAccess);
        }
      }
    }

    /// <summary>
    /// virtual method for report element generation
    /// </summary>
    /// <param name="elName">
    /// the name to generate a report element for
    /// </param>
    /// <returns>
    /// the according report element
    /// </returns>
    internal virtual List<ReportElement> GetReportElem(string elName)
    {
      // The base class has no report logic. Subclasses must override it, or the call throws.
      throw new ReelDataException(Labels.ExceptionUnimplementedVirtual);
    }

    /// <summary>
    /// determines intersecting area
    /// </summary>
    /// <param name="area">
    /// with this area
    /// </param>
    /// <returns>
    /// the gotten intersection area
    /// </returns>
    internal Rect Intersect(Rect area)
    {
      // The result starts Empty and grows by union with each polygon overlap. It stays Empty when
      // nothing overlaps, and the result is a bounding box, not an exact area.
      Rect intersection = Rect.Empty;
      if (this.allPolys != null)
      {
        Rect isectRes;
        foreach (PolygonInFormat pol in this.allPolys)
        {
          isectRes = Rect.Intersect(area, pol.Section_LeftUpperOrigin());
          if (isectRes != Rect.Empty)
          {
            intersection.Union(isectRes);
          }
        }
      }

      return intersection;
    }

  }

  /// <summary>
  /// in this class style coordinates are implemented
  /// </summary>
  [DataContract]
  public class PolygonInFormat : FullSectionCoords
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="PolygonInFormat"/> class
    /// default constructor
    /// </summary>
    public PolygonInFormat()
      : base()
    {
    }

    // sets the parameters from data
    protected void initFromData(double[] x, double[] y)
    {
      XYCoords xycoords = new XYCoords(x, y);
      // Only the bounding box of the points is kept. For example, x {1,4,2} and y {3,0,5} give X
      // 1..4 and Y 0..5.
      this.Init(xycoords.XCoordsMin, xycoords.YCoordsMin, xycoords.XCoordsMax, xycoords.YCoordsMax);
    }

    /// <summary>
    /// Completes the coordinates for styles having style coordinates from start to end
    /// <see cref="PolygonInFormat.Start_LeftUpperOrigin"/> and
    /// <see cref="PolygonInFormat.End_LeftUpperOrigin"/>
    /// </summary>
    /// <param name="posAccess">
    /// the position access data
    /// </param>
    internal void CompleteCoordinates(ProtocolFormatPositionAccessData posAccess)
    {
      base.CompleteCoordinates(posAccess);
    }

    /// <summary>
    /// virtual method for report element generation
    /// </summary>
    /// <param name="elName">
    /// the name to generate a report element for
    /// </param>
    /// <returns>
    /// the according report element
    /// </returns>
    internal virtual ReportElement GetReportElem(string elName)
    {
      throw new ReelDataException(Labels.ExceptionUnimplementedVirtual);
    }
  }

  /// <summary>
  /// represents a protocol entry
  /// </summary>
  [DataContract]
  public class TimeProtocolEntry
  {
    /// <summary>
    /// the name of a protocol entry (date/time) (e.g. for diverse hole numbers)
    /// </summary>
    [DataMember]
    protected string name;

    /// <summary>
    /// the status of a protocol entry (date/time) (e.g. removed or read)
    /// </summary>
    [DataMember]
    protected string status;

    /// <summary>
    /// an additional identifier / or a group info id / combining date/times
    /// </summary>
    [DataMember]
    protected string subProtId;

    /// <summary>
    /// the start date/time
    /// </summary>
    [DataMember]
    protected DateTimeData start;

    /// <summary>
    /// the end date/time
    /// </summary>
    [DataMember]
    protected DateTimeData end;

    /// <summary>
    /// some user protocol
    /// </summary>
    [DataMember]
    protected string comment;

    /// <summary>
    /// a value indicating if the session should be auto opened
    /// </summary>
    [DataMember]
    protected bool sessionOpenFlag;

    /// <summary>
    /// Initializes a new instance of the <see cref="TimeProtocolEntry"/> class
    /// default constructor
    /// </summary>
    protected TimeProtocolEntry()
    {
      // New entries always start with the session closed.
      this.sessionOpenFlag = false;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="TimeProtocolEntry"/> class
    /// by copying an existing object
    /// </summary>
    /// <param name="src">
    /// the source object to copy data from
    /// </param>
    protected TimeProtocolEntry(TimeProtocolEntry src)
    {
      // Preset before the null check, so copying from null leaves a closed, empty entry.
      this.sessionOpenFlag = false;
      if (src != null)
      {
        this.name = src.name;
        this.status = src.status;
        this.subProtId = src.subProtId;
        this.start = src.start;
        this.end = src.end;
        this.comment = src.comment;
        this.sessionOpenFlag = src.sessionOpenFlag;
      }
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="TimeProtocolEntry"/> class
    /// </summary>
    /// <param name="attName">
    /// attribute name for entry
    /// </param>
    /// <param name="attStatus">
    /// attribute status for entry
    /// </param>
    /// <param name="attSubProtId">
    /// supplementary identifier attribute for entry
    /// </param>
    /// <param name="commentStr">
    /// optional comment for entry
    /// </param>
    protected TimeProtocolEntry(string attName, string attStatus, string attSubProtId, string commentStr)
    {
      // Null and empty strings are treated alike. Either one leaves the field null, so empty
      // values are never stored.
      if (attName != null)
      {
        if (attName != string.Empty)
        {
          this.name = attName;
        }
      }

      if (attStatus != null)
      {
        if (attStatus != string.Empty)
        {
          this.status = attStatus;
        }
      }

      if (attSubProtId != null)
      {
        if (attSubProtId != string.Empty)
        {
          this.subProtId = attSubProtId;
        }
      }

      if (commentStr != null)
      {
        if (commentStr != string.Empty)
        {
          this.comment = commentStr;
        }
      }

      this.sessionOpenFlag = false;
    }

    /// <summary>
    /// Gets the name attribute for return only
    /// </summary>
    [DataMember]
    public string Name
    {
      get
      {
        return this.name;
      }

      private set
      {
      }
    }

    /// <summary>
    /// Gets the Status for return only
    /// </summary>
    [DataMember]
    public string Status
    {
      get
      {
        return this.status;
      }

      private set
      {
      }
    }

    /// <summary>
    /// Gets the sub protocol identifier for return only
    /// </summary>
    [DataMember]
    public string SubProtId
    {
      get
      {
        return this.subProtId;
      }

      private set
      {
      }
    }

    /// <summary>
    /// Gets the begin date/time for return only
    /// </summary>
    [DataMember]
    public DateTimeData Start
    {
      get
      {
        return this.start;
      }

      private set
      {
      }
    }

    /// <summary>
    /// Gets the end date/time for return only
    /// </summary>
    [DataMember]
    public DateTimeData End
    {
      get
      {
        return this.end;
      }

      private set
      {
      }
    }

    /// <summary>
    /// Gets comment for return only
    /// </summary>
    [DataMember]
    public string Comment
    {
      get
      {
        return this.comment;
      }

      private set
      {
      }
    }

    /// <summary>
    /// Gets a value indicating whether session is open return only
    /// </summary>
    [DataMember]
    public bool SessionOpenFlag
    {
      get
      {
        return this.sessionOpenFlag;
      }

      private set
      {
      }
    }
  }

  /// <summary>
  /// holds a list with protocol entries
  /// holds one entry for each call of a calculation
  /// </summary>
  [DataContract]
  public class TimeProtocol
  {
    /// <summary>
    /// the list containing time protocol entries
    /// </summary>
    [DataMember]
    protected List<TimeProtocolEntry> protocol;

    /// <summary>
    /// Initializes a new instance of the <see cref="TimeProtocol"/> class
    /// default constructor
    /// </summary>
    protected TimeProtocol()
    {
      this.protocol = new List<TimeProtocolEntry>();
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="TimeProtocol"/> class
    /// by copy
    /// </summary>
    /// <param name="src">
    /// the source to copy data from
    /// </param>
    protected TimeProtocol(TimeProtocol src)
    {
      this.protocol = new List<TimeProtocolEntry>();
      if (src != null)
      {
        // Entries are shared, not cloned. Changing one through either protocol affects both.
        foreach (TimeProtocolEntry entry in src.protocol)
        {
          this.protocol.Add(entry);
        }
      }
    }

    /// <summary>
    /// Gets a list containing date/time protocol elements
    /// </summary>
    [DataMember]
    public List<TimeProtocolEntry> Protocol
    {
      get
      {
        return this.protocol;
      }

      private set
      {
      }
    }

    /// <summary>
    /// Returns a protocol entry 
    /// </summary>
    /// <param name="i">
    /// the id of the protocol entry
    /// </param>
    /// <returns>
    /// a time protocol entry or null if not available
    /// </returns>
    public TimeProtocolEntry session(int i)
    {
      if (this.protocol != null)
      {
        // An index past the end gives null rather than an exception.
        if (i < this.protocol.Count)
        {
          return this.protocol[i];
        }
      }

      return null;
    }

    /// <summary>
    /// appends the entries of another protocol
    /// </summary>
    /// <param name="extension">
    /// the protocol whose entries are appended
    /// </param>
    public void Extend(TimeProtocol extension)
    {
      if (extension != null)
      {
        // Appends the other protocol's entries by reference, keeping their order. A null extension
        // is ignored.
        this.protocol.AddRange(extension.protocol);
      }
    }

    /// <summary>
    /// virtual function to collect measurement report element information (for reporting)
    /// </summary>
    /// <returns>
    /// the protocol report elements
    /// </returns>
    internal virtual List<ReportElement> GetTimeProtReportElems()
    {
      throw new ReelDataException(Labels.ExceptionUnimplementedVirtual);
    }
  }

  /// <summary>
  /// holds a complete dataset coordinates and its reference components
  /// </summary>
  [DataContract]
  public class FullXCoords : XIntervalCoords
  {
    /// <summary>
    /// the format access data required to transform from / to standard to 
    /// orientation specific format 
    /// </summary>
    [DataMember]
    private ProtocolFormatPositionAccessData coordAccess;

    /// <summary>
    /// Initializes a new instance of the <see cref="FullXCoords"/> class
    /// default constructor
    /// </summary>
    protected FullXCoords()
    {
      this.coordAccess = null;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="FullXCoords"/> class
    /// constructor
    /// </summary>
    /// <param name="posAccess">
    /// the position access object
    /// </param>
    protected FullXCoords(ProtocolFormatPositionAccessData posAccess)
    {
      this.coordAccess = posAccess;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="FullXCoords"/> class
    /// copy constructor
    /// </summary>
    /// <param name="cp">
    /// the source to copy data from
    /// </param>
    protected FullXCoords(FullXCoords cp)
     : base(cp)
    {
      // The position access is shared with the source, not copied. cp must not be null.
      this.coordAccess = cp.coordAccess;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="FullXCoords"/> class
    /// constructor
    /// </summary>
    /// <param name="cp">
    /// the XIntervall coordinates
    /// </param>
    /// <param name="posAccess">
    /// the position acces object
    /// </param>
    internal FullXCoords(XIntervalCoords cp, ProtocolFormatPositionAccessData posAccess)
      : base(cp)
    {
      this.coordAccess = posAccess;
    }

    /// <summary>
    /// Gets coordAccess for return only
    /// </summary>
    [DataMember]
    internal ProtocolFormatPositionAccessData CoordAccess
    {
      get
      {
        return this.coordAccess;
      }

      private set
      {
      }
    }

    /// <summary>
    /// Gets points to leftmost section (start/end will be swapped if necessary
    /// as it is not clear where is up or down)
    /// this means the start/end of the x-axis of the section in the given direction 
    /// we take the smaller of both numbers for every parameter
    /// exceptions for non-caculateable parameters
    /// </summary>
    public double Start_LeftUpperOrigin
    {
      get
      {
        // Both ends are transformed and the smaller taken, since the direction may mirror X.
        // Missing access or an invalid end throws instead of returning a value.
        if (this.coordAccess != null)
        {
          double stindsxcoord;
          if (this.GetStart(out stindsxcoord))
          {
            double stindexcoord;
            if (this.GetEnd(out stindexcoord))
            {
              return Math.Min(
                this.coordAccess.TransStandXToDirectedUpperLeftCoords(stindsxcoord),
                this.coordAccess.TransStandXToDirectedUpperLeftCoords(stindexcoord));
            }
          }
        }

        // we return either null or do not transform
        throw new ReelDataException(Labels.ExceptionUnhandledXCoords);
      }

      private set
      {
      }
    }

    /// <summary>
    /// Gets the coordinates end based on start and end points ( <see cref="FullXCoords.Start_LeftUpperOrigin"/> and
    /// <see cref="FullXCoords.End_LeftUpperOrigin"/> )
    /// </summary>
    public double End_LeftUpperOrigin
    {
      get
      {
        if (this.coordAccess != null)
        {
          double stindsxcoord;
          if (this.GetStart(out stindsxcoord))
          {
            double stindexcoord;
            if (this.GetEnd(out stindexcoord))
            {
              // The mirror of Start_LeftUpperOrigin, so End is never less than Start.
              return Math.Max(
                this.coordAccess.TransStandXToDirectedUpperLeftCoords(stindsxcoord),
                this.coordAccess.TransStandXToDirectedUpperLeftCoords(stindexcoord));
            }
          }
        }

        // we return either null or do not transform
        throw new ReelDataException(Labels.ExceptionUnhandledXCoords);
      }

      private set
      {
      }
    }

    /// <summary>
    /// Gets a value representing the whole rectangle around section style, based on base coordinates
    /// all in upper left origins
    /// </summary>
    public Rect FullRect_LeftUpperOrigin
    {
      get
      {
        if (this.coordAccess != null)
        {
          double stindsxcoord;
          if (this.GetStart(out stindsxcoord))
          {
            double stindexcoord;
            if (this.GetEnd(out stindexcoord))
            {
              Rect formatRect = this.coordAccess.StandardFormatSection;
              // The full height of the standard format is used with the absolute X span. The
              // rectangle therefore covers the whole format height whatever order start and end
              // have.
              Rect xRect = new Rect(
                stindsxcoord, formatRect.Top, Math.Abs(stindexcoord - stindsxcoord), formatRect.Height);
              return this.coordAccess.TransForwardSectionToCurrDirectionAndUpperLeftCoords(xRect);
            }
          }
        }

        // we return either null or do not transform
        throw new ReelDataException(Labels.ExceptionUnhandledXCoords);
      }

      private set
      {
      }
    }

    /// <summary>
    /// Gets the adapted full format rect, 
    /// this format is in actual direction
    /// </summary>
    internal Rect AdaptedFullRect
    {
      get
      {
        if (this.coordAccess != null)
        {
          double stindsxcoord;
          if (this.GetStart(out stindsxcoord))
          {
            double stindexcoord;
            if (this.GetEnd(out stindexcoord))
            {
              Rect formatRect = this.coordAccess.StandardFormatSection;
              Rect xRect = new Rect(
                stindsxcoord, formatRect.Top, Math.Abs(stindexcoord - stindsxcoord), formatRect.Height);
              // The same rectangle as FullRect_LeftUpperOrigin, but in current direction
              // coordinates without the upper left origin.
              return this.coordAccess.TransForwardSectionToCurrDirection(xRect);
            }
          }
        }

        // we return either null or do not transform
        throw new ReelDataException(Labels.ExceptionUnhandledXCoords);
      }

      private set
      {
      }
    }

    // for internal use
    internal double AdaptedStart()
    {
      if (this.coordAccess != null)
      {
        double stindsxcoord;
        if (this.GetStart(out stindsxcoord))
        {
          double stindexcoord;
          if (this.GetEnd(out stindexcoord))
          {
            // Directed coordinates, where 0.0 is the left end in the given direction, as opposed
            // to the upper left form above.
            return Math.Min(
              this.coordAccess.TransStandXToDirectedCoords(stindsxcoord),
              this.coordAccess.TransStandXToDirectedCoords(stindexcoord));
          }
        }
      }

      // we return either null or do not transform
      throw new ReelDataException(Labels.ExceptionUnhandledXCoords);
    }

    // for internal use
    // the 0.0 is always the left end of the sector in the given direction
    internal double AdaptedEnd()
    {
      if (this.coordAccess != null)
      {
        double stindsxcoord;
        if (this.GetStart(out stindsxcoord))
        {
          double stindexcoord;
          if (this.GetEnd(out stindexcoord))
          {
            return Math.Max(
              this.coordAccess.TransStandXToDirectedCoords(stindsxcoord),
              this.coordAccess.TransStandXToDirectedCoords(stindexcoord));
          }
        }
      }

      // we return either null or do not transform
      throw new ReelDataException(Labels.ExceptionUnhandledXCoords);
    }

    /// <summary>
    /// Gets a value indicating whether coordinates are valid return only
    /// (e.g. external coordinates provided)
    /// </summary>
    [DataMember]
    public bool CoordinatesValid
    {
      get
      {
        if (this.coordAccess != null)
        {
          return this.IsStartAndEndValid;
        }

        return false;
      }

      private set
      {
      }
    }

    /// <summary>
    /// Gets a value indicating whether coordinates are valid and entire format width return only
    /// </summary>
    public bool FillsFormatWidth
    {
      get
      {
        if (this.CoordinatesValid)
        {
          // The interval counts as filling the format when its width is within FailEpsVal of the
          // standard format width. Invalid coordinates throw instead of returning false.
          return Math.Abs(this.coordAccess.StandardFormatSection.Width - this.Width)
          < ReadWriteCoords.FailEpsVal;
        }
        throw new ReelDataException(Labels.ExceptionUnhandledState);
      }

      private set
      {
      }
    }

    /// <summary>
    /// tests if a point is contained in x-dimension
    /// </summary>
    /// <param name="pos">
    /// the point to check
    /// </param>
    /// <returns>
    /// yes or no  
    /// </returns>
    public bool Contains(double pos) // here is the xWidth relative to section csn::sw
    {
      if (this.coordAccess != null)
      {
        // The position comes in upper left coordinates and is converted to standard X before the
        // base check.
        return base.Contains(this.coordAccess.TransXFromDirectedUpperLeftCoordsToStand(pos));
      }

      throw new ReelDataException(Labels.ExceptionUnhandledState);
    }

    /// <summary>
    /// true, if pos start on given position
    /// </summary>
    /// <param name="pos">
    /// the position to start check on
    /// </param>
    /// <returns>
    /// yes or no
    /// </returns>
    public bool StartsWith(double pos)
    {
      if (this.coordAccess != null)
      {
        return base.StartsWith(this.coordAccess.TransXFromDirectedUpperLeftCoordsToStand(pos));
      }

      throw new ReelDataException(Labels.ExceptionUnhandledState);
    }

    /// <summary>
    /// true, if pos end on given position
    /// </summary>
    /// <param name="pos">
    /// the position to end check on
    /// </param>
    /// <returns>
    /// yes or no
    /// </returns>
    public bool EndsWith(double pos)
    {
      if (this.coordAccess != null)
      {
        return base.EndsWith(this.coordAccess.TransXFromDirectedUpperLeftCoordsToStand(pos));
      }

      throw new ReelDataException(Labels.ExceptionUnhandledState);
    }

    /// <summary>
    /// tests for intersection of dataset coords with external coords
    /// </summary>
    /// <param name="intervallStart">
    /// start of the intervall to check in Upper Left Origin
    /// </param>
    /// <param name="intervallEnd">
    /// end of the internvall to check in Upper Left Origin
    /// </param>
    /// <param name="intersection">
    /// the array to get the intersection
    /// the array has index 0 for start, index 1 for end
    /// </param>
    /// <returns>
    /// indicator if there is an unambiguous intersection
    /// </returns>
    public bool Intersect(double intervallStart, double intervallEnd, out double[] intersection)
    {
      intersection = null;
      const int xSPos = 0;
      const int xEPos = 1;

      // Both sides are in upper left coordinates. Touching or disjoint intervals give false and
      // leave intersection null. Because the ends are read through Start_LeftUpperOrigin and
      // End_LeftUpperOrigin, missing access throws.
      double start = Math.Max(this.Start_LeftUpperOrigin, intervallStart);
      double end = Math.Min(this.End_LeftUpperOrigin, intervallEnd);
      if (start < end)
      {
        intersection = new double[2];
        intersection[xSPos] = start;
        intersection[xEPos] = end;
        return true;
      }

      return false;
    }

    /// <summary>
    /// moves start position 
    /// </summary>
    /// <param name="newStart">
    /// the new start position
    /// </param>
    /// <returns>
    /// indicator for success
    /// </returns>
    protected bool MoveStart(double newStart)
    {
      if (this.coordAccess != null)
      {
        return base.MoveStart(this.coordAccess.TransXFromDirectedUpperLeftCoordsToStand(newStart));
      }

      throw new ReelDataException(Labels.ExceptionUnhandledState);
    }

    /// <summary>
    /// moves end position
    /// </summary>
    /// <param name="newEnd">
    /// the new end position
    /// </param>
    /// <returns>
    /// indicator for success
    /// </returns>
    protected bool MoveEnd(double newEnd)
    {
      if (this.coordAccess != null)
      {
        return base.MoveEnd(this.coordAccess.TransXFromDirectedUpperLeftCoordsToStand(newEnd));
      }

      throw new ReelDataException(Labels.ExceptionUnhandledState);
    }

    /// <summary>
    /// moves start and end position
    /// </summary>
    /// <param name="pos1">
    /// first position
    /// </param>
    /// <param name="pos2">
    /// second position
    /// </param>
    /// <returns>
    /// indicator for success
    /// </returns>
    protected bool Move(double pos1, double pos2)
    {
      if (this.coordAccess != null)
      {
        double reqStart = this.coordAccess.TransXFromDirectedUpperLeftCoordsToStand(pos1);
        double reqEnd = this.coordAccess.TransXFromDirectedUpperLeftCoordsToStand(pos2);

        // The converted ends are ordered, so pos1 and pos2 may come in either order.
        this.Init(Math.Min(reqStart, reqEnd), Math.Max(reqStart, reqEnd));
        return true;
      }

      throw new ReelDataException(Labels.ExceptionUnhandledState);
    }

    /// <summary>
    /// sets the position access and fills the full format width if start and end are not valid
    /// </summary>
    /// <param name="posAccess">
    /// the position access object
    /// </param>
    protected void CompleteCoordinates(ProtocolFormatPositionAccessData posAccess)
    {
      this.coordAccess = posAccess;

      // Existing valid coordinates are kept. Only invalid ones are widened to the full format, and
      // only when access is not null.
      if (this.IsStartAndEndValid == false)
      {
        if (this.coordAccess != null)
        {
          Rect fullFormat = this.coordAccess.StandardFullFormatSection;
          this.Init(fullFormat.Left, fullFormat.Right);
        }
      }
    }

    /// <summary>
    /// init with a new format this means in upper left origin
    /// </summary>
    /// <param name="pos1">
    /// fisrt position
    /// </param>
    /// <param name="pos2">
    /// second position
    /// </param>
    /// <param name="posAccess">
    /// the position access object
    /// </param>
    protected void InitFull(double pos1, double pos2, ProtocolFormatPositionAccessData posAccess)
    {
      // Access must be set before the overload runs, because that overload needs it for the
      // conversion.
      this.coordAccess = posAccess;
      this.InitFull(pos1, pos2);
    }

    /// <summary>
    /// init with a new format this means in upper left origin
    /// </summary>
    /// <param name="pos1">
    /// position one
    /// </param>
    /// <param name="pos2">
    /// position two
    /// </param>
    protected void InitFull(double pos1, double pos2)
    {
      if (this.coordAccess != null)
      {
        pos1 = this.coordAccess.TransXFromDirectedUpperLeftCoordsToStand(pos1);
        pos2 = this.coordAccess.TransXFromDirectedUpperLeftCoordsToStand(pos2);
        // Init orders the converted positions, as Move does.
        this.Init(pos1, pos2);
      }
      else
      {
        throw new ReelDataException(Labels.ExceptionUnhandledState);
      }
    }

    /// <summary>
    /// initializes full X-coordinates
    /// </summary>
    /// <param name="cp">
    /// source of the XIntervalCoords values
    /// </param>
    /// <param name="posAccess">
    /// the position access object
    /// </param>
    protected void InitFull(XIntervalCoords cp, ProtocolFormatPositionAccessData posAccess)
    {
      this.coordAccess = posAccess;
      // Values are copied as given in standard coordinates. No conversion takes place.
      this.Copy(cp);
    }

    /// <summary>
    /// links data to another entry
    /// </summary>
    /// <param name="orig">
    /// the origin to link data from to this object 
    /// </param>
    protected void link(FullXCoords orig)
    {
      // The access object is shared with orig, not copied.
      this.coordAccess = orig.coordAccess;
      this.Copy(orig);
    }
  }

  /// <summary>
  /// for sorting of areas
  /// </summary>
  public class FullSectionComparer : IComparer<FullSectionCoords>
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="FullSectionComparer"/> class.
    /// default constructor
    /// </summary>
    public FullSectionComparer()
    {
    }

    /// <summary>
    /// compares 2 areas
    /// </summary>
    /// <param name="area1">
    /// the first area to compare
    /// </param>
    /// <param name="area2">
    /// the second area to compare
    /// </param>
    /// <returns>
    /// -1, 0, 1 for correct order identification
    /// </returns>
    public int Compare(FullSectionCoords area1, FullSectionCoords area2)
    {
      Rect area1LeftUpper = area1.Section_LeftUpperOrigin();
      Rect area2LeftUpper = area2.Section_LeftUpperOrigin();

      // Tops further apart than FailEpsVal decide the order. Tops closer than that count as the
      // same row, and Left decides instead. For example, with FailEpsVal at 0.5, Tops of 10.0 and
      // 10.3 fall through to the Left comparison.
      if (Math.Abs(area1LeftUpper.Top - area2LeftUpper.Top) > ReadWriteCoords.FailEpsVal)
      {
        if (area1LeftUpper.Top < area2LeftUpper.Top)
        {
          return -1;
        }

        return 1;
      }

      // Same row: the area further left sorts first. Equal Left values give 0, so a sort may place
      // such areas in either order.
      if (area1LeftUpper.Left < area2LeftUpper.Left)
      {
        return -1;
      }

      if (area1LeftUpper.Left > area2LeftUpper.Left)
      {
        return 1;
      }

      return 0;
    }
  }
}
