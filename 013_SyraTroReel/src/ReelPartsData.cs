/*
 * Serializable reel-inspection data is built here: image-clip intersections, per-range inspection
 * states split around splices, and the reference images of a protocol. An image clip intersects
 * its own geometry with an inspection area or the current format, and packs the result into a
 * PartVisInfo. A PartVisInfo is a PartImageInfo that also carries the defect section. Status
 * entries in InspectionStatusProtocol are first completed, each from the entry after it, which
 * gives every entry one status piece; AssignSpliceInfo may then replace that piece with pieces cut
 * at splices, and GetStatusInfo joins the pieces of all entries into one list. Read-only
 * properties are marked DataMember and have empty private setters, so they are written out but any
 * incoming value is thrown away.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Windows;
using System.Media;

using SyraTro.Logging;
using System.ServiceModel.Security;

namespace SyraTro.Reel
{
  //***********************************************************************************************
  //***********************************************************************************************
  [DataContract]
  public class ImageClipData: ImageLocData
  {
    // image reference id (necessary to assign the corresponding image if list of images exists)
    [DataMember]
    String refImgId;

    protected ImageClipData()
    {
      refImgId = null;
    }

    /// <summary>
    /// Copies the reference id only when a source is given; with a null source the base copy runs
    /// and refImgId keeps its default null.
    /// </summary>
    protected ImageClipData( ImageClipData src) : base( src )
    {
      if ( src != null )
      {
        refImgId = src.refImgId;
      }
    }

    /// <summary>
    /// Exposed read-only for serialization; the empty setter ignores incoming values, so on reading
    /// the id comes back only through the refImgId field, which is serialized too.
    /// </summary>
    [DataMember]
    public String RefImgId
    {
      get
      {
        return refImgId;
      }
      private set
      {
      }
    }

    /// <summary>
    /// Returns null when the inherited Intersect reports no overlap between this clip and areaSect,
    /// otherwise a new PartVisInfo built from Intersect's out values.
    /// </summary>
    internal PartVisInfo ImgIntersectPart( Rect defSectionUpperLeftOrigin, Rect areaSect )
    {
      PartVisInfo partInfo = null;
      // intersect sections
      Rect intRect;
      Rect clip;
      double[] relImgStart;
      double[] relImgSize;
      Boolean directionFlag;
      // Note the argument order below: intRect goes to the clipCoords parameter, so it becomes
      // ImgClipCoords, and clip becomes DefSection of the result.
      if ( // two rectangles areas (the image clip and the inspection area) have been intersected
        Intersect( areaSect, defSectionUpperLeftOrigin, out intRect, out clip, out relImgStart, out relImgSize, out directionFlag ) 
      )
      {
        // The area size stored with the part is the width and height of the inspection area, not
        // of the intersection; e.g. areaSect 200x50 gives {200, 50}.
        double[] areaSize = new double[] { areaSect.Width, areaSect.Height };
        partInfo = new PartVisInfo( areaSize, relImgStart, relImgSize, intRect, clip, directionFlag );
      }
      return partInfo;
    }
    
    /// <summary>
    /// Same as the rectangle overload, but this clip is intersected against polygon data; a null
    /// result again means no overlap.
    /// </summary>
    internal PartVisInfo ImgIntersectPart( PolygonInFormatAllData defPolygons, Rect areaSect ) 
    {
      PartVisInfo partInfo = null;
      // intersect sections
      Rect intRect;
      Rect clip;
      double[] relImgStart;
      double[] relImgSize;
      Boolean directionFlag;
      if ( // two rectangles areas (the image clip and the inspection area) have been intersected
        Intersect( areaSect, defPolygons, out intRect, out clip, out relImgStart, out relImgSize, out directionFlag ) 
      )
      {
        double[] areaSize = new double[] { areaSect.Width, areaSect.Height };
        partInfo = new PartVisInfo( areaSize, relImgStart, relImgSize, intRect, clip, directionFlag );
      }
      return partInfo;
    }
    
    internal PartVisInfo FormatImgIntersectPart( PolygonInFormatAllData defPolygons ) 
    {
      // The current format rectangle is taken from inherited state; Rect.Empty marks that no
      // format is set.
      Rect formatRect = this.GetCurentFormatUpperLeftCoords();
      if ( formatRect != Rect.Empty )
      {
        return this.ImgIntersectPart( defPolygons, formatRect );
      }

      // Reached only when no current format exists; callers get an exception here, not a null
      // result, which would mean no overlap.
      throw new ReelDataException( "FormatImgIntersectPart() - no current format" );
    }

    internal PartVisInfo FormatImgIntersectPart( Rect defSectionUpperLeftOrigin ) 
    {
      Rect formatRect = this.GetCurentFormatUpperLeftCoords();
      if ( formatRect != Rect.Empty )
      {
        return this.ImgIntersectPart( defSectionUpperLeftOrigin, formatRect );
      }

      throw new ReelDataException( "FormatImgIntersectPart() - no current format" );
    }

    /// <summary>
    /// The only way to change the id after construction, since the RefImgId setter discards its
    /// value.
    /// </summary>
    internal void AssignRefImgId( String extRefImgId )
    {
      this.refImgId = extRefImgId;
    }
  }

  //***********************************************************************************************
  //***********************************************************************************************
  [DataContract]
  public class PartVisInfo: PartImageInfo
  {
    // size of defect producing image section - in user coordinates
    [DataMember]
    private Rect defSection;

    /// <summary>
    /// relImgStart and relImgSize must each hold at least two elements (x then y); they are indexed
    /// directly in the base constructor.
    /// </summary>
    public PartVisInfo( double[] area, double[] relImgStart, double[] relImgSize, 
                        Rect clipCoords, Rect section, Boolean directionFlag ) : base( area, relImgStart, relImgSize, clipCoords, directionFlag )
    {
      this.defSection = section;
    }

    /// <summary>
    /// A null source leaves defSection at its default empty Rect value, and the base copy leaves
    /// the other fields at their defaults.
    /// </summary>
    public PartVisInfo( PartVisInfo src) : base (src)
    {
      if ( src != null )
      {
        this.defSection = src.defSection;
      }
    }

    /// <summary>
    /// Read-only view of the section passed as the section argument at construction.
    /// </summary>
    [DataMember]
    public Rect DefSection
    {
      get
      {
        return defSection;
      }
      private set
      {
      }
    }

    [DataMember]
    public PartImageInfo ImgPart
    {
      get
      {
        // Returns this same object viewed as its base type. The services serialize with object
        // references kept (PreserveReferences), so this member is written as a reference to it.
        return (PartImageInfo)this;
      }
      private set
      {
      }
    }
  }

  //***********************************************************************************************
  //***********************************************************************************************
  [DataContract]
  public class PartImageInfo
  {
    [DataMember]
    private double[] areaSize;        // inspection area size
    [DataMember]
    private Rect imgClipCoords;          // image clip coordinates - in user coordinates, virtual section independent 
    [DataMember]
    private double imgStartXRel;      // abscissa origin of the image clip relative to the reference (left upper corner of the image)  (pixels, zero based)
    [DataMember]
    private double imgStartYRel;      // ordinate origin of the image clip relative to the reference (left upper corner of the image)  (pixels, zero based)
    [DataMember]
    private double imgWidthRel;       // width of section
    [DataMember]
    private double imgHeightRel;      // height of section
    [DataMember]
    private Boolean directionTurned;  // reference image data describes part of the original image transformed by mirroring by 90 degrees 

    /// <summary>
    /// Leaves areaSize null and imgClipCoords at the default Rect; no public member changes them
    /// later.
    /// </summary>
    protected PartImageInfo()
    {
      this.imgStartXRel = 0;
      this.imgStartYRel = 0;
      this.imgWidthRel = 0;
      this.imgHeightRel = 0;
      this.directionTurned = false;
    }

    public PartImageInfo( double[] area, double[] relImgStart, double[] relImgSize, 
                          Rect clipCoords, Boolean directionFlag)
    {
      // The array itself is stored, not its values, so later changes by the caller to area show
      // through AreaSize.
      this.areaSize = area;
      this.imgClipCoords = clipCoords;
      this.imgStartXRel = relImgStart[0];
      this.imgStartYRel = relImgStart[1];
      this.imgWidthRel = relImgSize[0];
      this.imgHeightRel = relImgSize[1];

      this.directionTurned = directionFlag;
    }

    /// <summary>
    /// The copy shares the same areaSize array with src; with a null src every field keeps its
    /// default (zeros, false, null).
    /// </summary>
    public PartImageInfo( PartImageInfo src)
    {
      if ( src != null )
      {
        this.areaSize = src.areaSize;
        this.imgClipCoords = src.imgClipCoords;
        this.imgStartXRel = src.imgStartXRel;
        this.imgStartYRel = src.imgStartYRel;
        this.imgWidthRel = src.imgWidthRel;
        this.imgHeightRel = src.imgHeightRel;
        this.directionTurned = src.directionTurned;
      }
    }

    [DataMember]
    public double[] AreaSize
    {
      get
      {
        return areaSize;
      }
      private set
      {
      }
    }

    [DataMember]
    public Rect ImgClipCoords
    {
      get
      {
        return imgClipCoords;
      }
      private set
      {
      }
    }

    [DataMember]
    public Boolean DirectionTurned
    {
      get
      {
        return directionTurned;
      }
      private set
      {
      }
    }

    /// <summary>
    /// Hands back the four relative clip values in order start x, start y, width, height, as stored
    /// from relImgStart and relImgSize.
    /// </summary>
    public void GetImgCoordsRel( out double startX, out double startY, out double widthRel, out double heightRel)
    {
      startX = this.imgStartXRel;
      startY = this.imgStartYRel;
      widthRel = this.imgWidthRel;
      heightRel = this.imgHeightRel;
    }
  }

  //***********************************************************************************************
  //***********************************************************************************************
  [DataContract]
  public class InspectionStatusInfo: RangeFormatDateTimePos
  {
    /// <summary>
    /// inactive is the zero value, so a status field that is never assigned reads as inactive.
    /// </summary>
    public enum InspectionStatus
    {
      inactive,
      learn,
      active,
      undef,
      error, unknownstr
    }
    
    [DataMember]
    protected InspectionStatus status;
    [DataMember]
    protected String reason;
    [DataMember]
    protected Boolean isSplice;

    /// <summary>
    /// Copy runs after the base constructor and before the own fields are set; with a null source
    /// the fields stay at their defaults.
    /// </summary>
    internal InspectionStatusInfo( InspectionStatusInfo src) : base( src )
    {
      if ( src != null )
      {
        this.Copy( src );
        this.status = src.status;
        this.isSplice = src.isSplice;
        this.reason = src.reason;
      }
    }
    
    /// <summary>
    /// Builds one status piece: the position data come from src, and the status, remark and splice
    /// flag come from the arguments; AssignSplices and CompleteAndCalcAbsPosition create pieces
    /// this way.
    /// </summary>
    internal InspectionStatusInfo( InspectionStatus newStatus, String remark, Boolean newSplice, RangeFormatDateTimePos src ) : base( src )
    {
      if ( src != null )
      {
        this.Copy( src );
        this.status = newStatus;
        this.isSplice = newSplice;
        this.reason = remark;
      }
    }

    [DataMember]
    public String StatusName
    {
      get
      {
        // The splice flag takes precedence over the status, so a splice piece is named SPLICE
        // whatever its status value.
        if ( this.isSplice )
        {
          return "SPLICE";
        }
        return status.ToString();
      }
      private set
      {
      }
    }

    [DataMember]
    public String Reason
    {
      get
      {
        return this.reason;
      }
      private set
      {
      }
    }

    [DataMember]
    public Boolean IsActive
    {
      get
      {
        // && binds tighter than ||, so this is true for any splice piece and otherwise only for
        // status active.
        return (!this.isSplice) && this.status == InspectionStatus.active || this.isSplice;
      }
      private set
      {
      }
    }

    [DataMember]
    public Boolean IsLearn
    {
      get
      {
        // As with IsActive, a splice piece is always reported as learn too, so a splice reads true
        // in both properties.
        return (!this.isSplice) && this.status == InspectionStatus.learn || this.isSplice;
      }
      private set 
      {
      }
    }

    [DataMember]
    public Boolean IsActiveEnlarged
    {
      get
      {
        // True only when the piece is active (or a splice) and the inherited IsValid() also holds.
        if ( this.IsActive )
        {
          return this.IsValid();
        }

        return false;
      }
      private set
      {
      }
    }
  }

  //***********************************************************************************************
  //***********************************************************************************************
  [DataContract]
  public class InspectionProtStatusInfo
  {
    [DataMember]
    protected InspectionStatusInfo.InspectionStatus status;
    [DataMember]
    protected String reason;

    [DataMember]
    protected RangeFormatDateTimePos range;

    // used only to join rangeStatus with the context exemplary reference image
    [DataMember]
    private List<InspectionStatusInfo> allStatusInfo;

#region Attributes & Methods

    /// <summary>
    /// Defaults for a new instance; range and allStatusInfo stay null until set elsewhere.
    /// </summary>
    protected InspectionProtStatusInfo()
    {
      this.reason = "";
      this.status = InspectionStatusInfo.InspectionStatus.undef;
    }

    /// <summary>
    /// Returns the stored list itself, or null while the entry has not been completed and no splice
    /// has been assigned.
    /// </summary>
    internal List<InspectionStatusInfo> GetStatusInfo()
    {
      return this.allStatusInfo;
    }

    /// <summary>
    /// Completes this entry's range from the follower's range (null for the last entry), then
    /// resets the pieces to one non-splice piece spanning the whole range.
    /// </summary>
    internal void CompleteAndCalcAbsPosition( InspectionProtStatusInfo followUp, ReelProtocolPositionAccessData posAccess, CutPositions cutPosList )
    {
      if ( this.range != null )
      {
        this.range.CompleteFromFollowerCalcAbsPositions( followUp != null ? followUp.range : null, posAccess, cutPosList );

        // Replacing the list here discards any earlier splice split, so AssignSplices must run
        // after this call, not before.
        this.allStatusInfo = new List<InspectionStatusInfo>();
        this.allStatusInfo.Add( new InspectionStatusInfo( this.status, this.reason, false, this.range ) );
      }
    }

    /// <summary>
    /// Updates the range and every derived piece; the pieces are separate objects built from the
    /// range, so each needs its own update.
    /// </summary>
    public void UpdateAbsPositions( CutPositions cutPosList )
    {
      if ( this.range != null )
      {
        this.range.UpdateAbsPositions( cutPosList );
        if ( this.allStatusInfo != null )
        {
          foreach ( InspectionStatusInfo item in this.allStatusInfo )
          {
            item.UpdateAbsPositions( cutPosList );
          }
        }
      }
    }

    /// <summary>
    /// Cuts this entry's range at every splice it overlaps. Overlaps are collected, sorted by
    /// start, and turned into alternating non-splice and splice pieces. If no splice overlaps, the
    /// existing pieces are kept unchanged.
    /// </summary>
    internal virtual void AssignSplices(SplicesProtocol splices)
    {
      List<RangeFormatDateTimePos> assignedIntersections = null;
      foreach (Splice splice in splices)
      {
        RangeFormatDateTimePos intersection = this.range.Intersect(splice);
        if (intersection != null)
        {
          if ( assignedIntersections == null )
          {
            assignedIntersections = new List<RangeFormatDateTimePos>();
          }
          assignedIntersections.Add( intersection );
        }
      }
      if ( assignedIntersections != null )
      {
        // The piece building below relies on this order; the gap to the next splice is taken from
        // the following list element.
        assignedIntersections.Sort( new RangeIncreasingStartAbsPosSorter() );
        this.allStatusInfo = new List<InspectionStatusInfo>();
        for ( int i = 0; i < assignedIntersections.Count; ++i )
        {
          RangeFormatDateTimePos before;
          RangeFormatDateTimePos after;
          this.range.DifferenceTo( assignedIntersections[i], out before, out after );
          // Only the first overlap adds a leading piece; for later overlaps the before part
          // reaches back over pieces already added.
          if ( before != null && i == 0 )
          {
            this.allStatusInfo.Add( new InspectionStatusInfo( this.status, this.reason, false, before ) );
          }

          this.allStatusInfo.Add( new InspectionStatusInfo( this.status, this.reason, true, assignedIntersections[i] ) );

          // the "after" piece ends where the next splice begins
          if ( after != null && i + 1 < assignedIntersections.Count )
          {
            RangeFormatDateTimePos gap;
            RangeFormatDateTimePos rest;
            // e.g. range 0–100 with splices 20–30 and 60–70: at i = 0 the after part 30–100 is cut
            // at 60–70 to the gap 30–60, so the pieces become 0–20, 20–30 splice, 30–60, 60–70
            // splice, 70–100.
            after.DifferenceTo( assignedIntersections[i + 1], out gap, out rest );
            after = gap;
          }

          // For the last overlap the after part is kept whole and runs to the end of the range.
          if ( after != null )
          {
            this.allStatusInfo.Add( new InspectionStatusInfo( this.status, this.reason, false, after ) );
          }
        }
      }
    }

    /// <summary>
    /// An entry without a range is treated as not covering any format.
    /// </summary>
    internal Boolean IsFormatIn( UInt32 format )
    {
      if ( this.range != null )
      {
        return this.range.IsFormatIn( format );
      }
      return false;
    }

    internal virtual ReportElement GetReportElem()
    {
      // must be reimplemented in derived classes
      throw new ReelDataException( "Wrong use of base class" );
    }

    #endregion
  }
  //***********************************************************************************************
  //***********************************************************************************************
  [DataContract]
  public class InspectionStatusProtocol
  {
    [DataMember]
    protected List<InspectionProtStatusInfo> statusInfo;

    #region Attributes and Methods

    /// <summary>
    /// Starts with an empty list, so the loops below can run before any entry is added.
    /// </summary>
    internal InspectionStatusProtocol ()
    {
      this.statusInfo = new List<InspectionProtStatusInfo>();
    }

    /// <summary>
    /// Builds a new flat list in entry order; entries whose pieces are still null add nothing, so
    /// an unprepared protocol yields an empty list.
    /// </summary>
    internal List<InspectionStatusInfo> GetStatusInfo()
    {
      List<InspectionStatusInfo> detailedStatus = new List<InspectionStatusInfo>();
      
      foreach ( InspectionProtStatusInfo item in this.statusInfo )
      {
        List<InspectionStatusInfo> itemStatus = item.GetStatusInfo();

        if ( itemStatus != null )
        {
          detailedStatus.AddRange( itemStatus );
        }
      }

      return detailedStatus;
    }

    /// <summary>
    /// Stops at the first piece that is enlarged-active; entries without pieces are skipped.
    /// </summary>
    internal Boolean ContainsEnlargedActiveRange()
    {
      if ( this.statusInfo != null )
      {
        foreach ( InspectionProtStatusInfo item in this.statusInfo )
        {
          List<InspectionStatusInfo> itemStatus = item.GetStatusInfo();
          if ( itemStatus == null )
          {
            continue;
          }
          foreach ( InspectionStatusInfo statItem in itemStatus )
          {
            if ( statItem.IsActiveEnlarged ) // IsActiveEnlarged covers IsValid() also
            {
              return true;
            }
          }
        } 
      }
      return false;
    }

    /// <summary>
    /// Forwards the cut positions to every entry, which updates its range and its pieces.
    /// </summary>
    public void UpdateAbsPositions( CutPositions cutPosList )
    {
      foreach (InspectionProtStatusInfo item in this.statusInfo)
      {
        item.UpdateAbsPositions( cutPosList );
      }
    }

    /// <summary>
    /// Completes each entry using the one after it in list order, and the last with null; e.g.
    /// entries A, B, C are completed as A with B, B with C, C with null. Running this resets every
    /// entry's pieces.
    /// </summary>
    public void DetermineAbsPosAndEndOfStateData( ReelProtocolPositionAccessData posAccess, CutPositions cutPosList )
    {
      InspectionProtStatusInfo last = null;

      foreach (InspectionProtStatusInfo item in this.statusInfo)
      {
        if (last != null)
        {
          last.CompleteAndCalcAbsPosition( item, posAccess, cutPosList );
        }

        last = item;
      }
      if (last != null)
      {
        last.CompleteAndCalcAbsPosition( null, posAccess, cutPosList );
      }
    }

    /// <summary>
    /// Returns false only when there is no entry list; otherwise every entry is offered the
    /// splices, including entries with no overlap.
    /// </summary>
    internal Boolean AssignSpliceInfo( SplicesProtocol splices )
    {
      if ( this.statusInfo != null )
      {
        foreach ( InspectionProtStatusInfo item in this.statusInfo )
        {
          item.AssignSplices( splices );
        }
        return true;
      }
      return false;
    }

    /// <summary>
    /// Appends the same entry objects as src holds, so both protocols then share them.
    /// </summary>
    internal void Add( InspectionStatusProtocol src )
    {
      if ( src != null )
      {
        if ( src.statusInfo != null )
        {
          foreach ( InspectionProtStatusInfo item in src.statusInfo )
          {
            this.statusInfo.Add( item );
          }
        }
      }
    }

    internal virtual ReportElement GetReportElem()
    {
      // must be reimplemented in derived classes
      throw new ReelDataException( "Wrong use of base class" );
    }

    #endregion
  }

  //***********************************************************************************************
  //***********************************************************************************************
  // class groups information on reference images and their creation, current reference image filename and the file references dictionary
  [DataContract]
  public class InspectionReferenceImages
  {
    [DataMember]
    // dictionary of reference images ; key is reference Id which is autonumbering integer stored in the XML protocol,
    // value is I/O-abstracting interface to reference image data to be stored or retrieved from the system
    protected Dictionary<String, ImageLocData> refImgs;

    [DataMember]
    private String idPrefix;

    #region Attributes and Methods

    /// <summary>
    /// Starts with an empty dictionary and an empty prefix, so lookups work before CompleteData is
    /// called.
    /// </summary>
    internal InspectionReferenceImages()
    {
      this.refImgs = new Dictionary<String, ImageLocData>();
      this.idPrefix = "";
    }

    /// <summary>
    /// Entries are taken over by reference through Add, then the source prefix is copied.
    /// </summary>
    protected InspectionReferenceImages( InspectionReferenceImages src ) : this()
    {
      if ( src != null )
      {
        this.Add( src );
        this.idPrefix = src.idPrefix;
      }
    }

    /// <summary>
    /// Returns null, not an empty list, when there are no images; each local key is turned into a
    /// prefixed key.
    /// </summary>
    public List<String> GetAllKeys()
    {
      List<String> allKeys = null;
      if ( this.refImgs != null )
      {
        if ( this.refImgs.Count > 0 )
        {
          allKeys = new List<string>();
          foreach ( String key in this.refImgs.Keys )
          {
            allKeys.Add( SeveralProtocolsKeyManagement.SevProtsKey( this.idPrefix, key ));
          }
        }
      }
      return allKeys;
    }

    /// <summary>
    /// The prefixed form of the exemplary key, or null when there are no images.
    /// </summary>
    internal String GetExemplaryKey()
    {
      String lastKey = this.GetExemplaryLocalKey();

      if ( lastKey != null )
      {
        return SeveralProtocolsKeyManagement.SevProtsKey( this.idPrefix, lastKey );
      }
      return null;
    }

    private String GetExemplaryLocalKey()
    {
      if ( this.refImgs != null )
      {
        if ( this.refImgs.Count > 0 )
        {
          // The exemplary image is the last key in the dictionary's enumeration order.
          return this.refImgs.Last().Key;
        }
      }
      return null;
    }

    [DataMember]
    public String ExemplaryRawRefImgPath  // virtual path to the exemplary reference image file ; used for image transfer over the network
    {
      // Computed on each read from the exemplary image's Name; null when there are no images.
      get
      {
        string lastKey = this.GetExemplaryLocalKey();

        if ( lastKey != null )
        {
          return this.refImgs[lastKey].Name;
        }
        return null;
      }
      private set
      {
      }
    }

    // returns reference Image object, or NULL if does not exist
    public ImageLocData GetReferenceImageData( String refImgId ) // id may be empty for an empty according image clip
    {
      // Returns null when the dictionary is missing or empty, or when the resolved key is not
      // present.
      if ( this.refImgs != null )
      {
        if ( this.refImgs.Count > 0 )
        {
          String refId = null;
          // A given id is expected in prefixed form and is turned back into a local key with this
          // object's prefix.
          if ( refImgId != null && refImgId != "" )
          {
            refId = SeveralProtocolsKeyManagement.LocalFromSevProtsKey( this.idPrefix, refImgId );
          }
          else
          {                  
            refId = this.GetExemplaryLocalKey(); // any image is sufficient, so use exemplary one
          }

          // A prefixed id from another protocol's prefix may resolve to a key not found here,
          // which gives null.
          if ( this.refImgs.ContainsKey( refId ) )
          {
            return this.refImgs[refId];
          }
        }
      }
      return null;
    }

    // complete data retrieved from protocol:
    // - complete coordinates for both images clips and the exemplary image
    // - assign the reference images id refix for access from standard code
    internal void CompleteData( String idPre, ReelProtocolPositionAccessData posAccess )
    {
      // A null prefix is stored as an empty string, so key building never sees null.
      if ( idPre != null )
      {
        this.idPrefix = idPre;
      }
      else
      {
        this.idPrefix = "";
      }

      if ( this.refImgs != null )
      {                  
        foreach ( ImageLocData refImgClip in refImgs.Values )
        {
          refImgClip.CompleteCoordinatesInfo( posAccess );
        }
      }
    }

    // complete data retrieved from protocol:
    // - complete coordinates for both images clips and the exemplary image
    // - assign the reference images id refix for access from standard code
    internal void CompleteDataWithSection( String idPre, Dictionary<String, FullSectionCoords> refImgClipCoords, ReelProtocolPositionAccessData posAccess )
    {
      if ( idPre != null )
      {
        this.idPrefix = idPre;
      }
      else
      {
        this.idPrefix = "";
      }

      if ( this.refImgs != null )
      {                  
        // Images with their own entry in refImgClipCoords, looked up by local key, get
        // section-based coordinates; all others fall back to the plain completion.
        foreach ( KeyValuePair<string, ImageLocData> item in this.refImgs )
        {          
          if ( refImgClipCoords.ContainsKey( item.Key ))
          {
            item.Value.CompleteCoordinatesInfoWithSection( refImgClipCoords[ item.Key ], posAccess );
          }
          else
          {
            item.Value.CompleteCoordinatesInfo( posAccess );
          }
        }
      }
    }

    /// <summary>
    /// Merges by key; when a key already exists, the entry already held is kept and the one from
    /// src is ignored.
    /// </summary>
    internal void Add( InspectionReferenceImages src )
    {
      if ( src != null )
      {
        if ( src.refImgs != null )
        {
          foreach ( KeyValuePair<String,ImageLocData> item in src.refImgs )
          {
            if ( !this.refImgs.ContainsKey( item.Key ))
            {
              this.refImgs.Add( item.Key, item.Value );
            }
          }
        }
      }
    }

    internal virtual ReportElement GetReportElem()
    {
      // must be reimplemented in derived classes
      throw new ReelDataException( "Wrong use of base class" );
    }

    #endregion
  }

  //***********************************************************************************************
  //***********************************************************************************************
  public class UseAssignData: List<String>
  {  
  }

  //***********************************************************************************************
  //***********************************************************************************************
  public class UseDefDataCompare: IComparer<KeyValuePair<String, UseDefData>>
  {
    public UseDefDataCompare() {}

    /// <summary>
    /// Orders pairs by ascending MeanY; the same key compares as equal first, and different keys
    /// with equal MeanY also return 0.
    /// </summary>
    public int Compare( KeyValuePair<String, UseDefData> u1, KeyValuePair<String, UseDefData> u2 )
    {
      if ( u1.Key == u2.Key )
      {
        return 0;
      }
      else if ( u1.Value.MeanY > u2.Value.MeanY )
      {
        return 1;
      }
      else if ( u1.Value.MeanY < u2.Value.MeanY )
      {
        return -1;
      }
      return 0;
    }
  }

  //***********************************************************************************************
  //***********************************************************************************************
  public class UseAreaDefDataCompare: IComparer<KeyValuePair<String, UseAreaDefData>>
  {
    public UseAreaDefDataCompare() {}

    /// <summary>
    /// Same ordering as UseDefDataCompare, applied to area use definitions: equal keys first, then
    /// ascending MeanY.
    /// </summary>
    public int Compare( KeyValuePair<String, UseAreaDefData> u1, KeyValuePair<String, UseAreaDefData> u2 )
    {
      if ( u1.Key == u2.Key )
      {
        return 0;
      }
      else if ( u1.Value.MeanY > u2.Value.MeanY )
      {
        return 1;
      }
      else if ( u1.Value.MeanY < u2.Value.MeanY )
      {
        return -1;
      }
      return 0;
    }
  }

  //***********************************************************************************************
  //***********************************************************************************************
  [DataContract]
  public class ChangeableUseDefData: UseDefData
  {      
    /// <summary>
    /// Forwards to the UseDefData copy constructor, which also handles a null source.
    /// </summary>
    protected ChangeableUseDefData( UseDefData cp ) : base( cp ) 
    {
    }

    /// <summary>
    /// Builds the data from a use description, read through the given format position access.
    /// </summary>
    internal ChangeableUseDefData( IndividualUseDescData cp, ProtocolFormatPositionAccessData posAccess ) : base( cp, posAccess ) 
    {}
  }

  //***********************************************************************************************
  //***********************************************************************************************
  [DataContract]
  public class UseDefData: FullSectionCoords
  {      
    [DataMember]
    protected IndividualUseDescData.UseDescStatus status;

    /// <summary>
    /// A null source falls back to the foil status.
    /// </summary>
    protected UseDefData( UseDefData cp ) : base( cp )
    {
      if ( cp != null )
      {
        this.status = cp.status;
      }
      else
      {
        this.status = IndividualUseDescData.UseDescStatus.foil;
      }
    }

    /// <summary>
    /// The description is passed to the base as SectionData for its coordinates; only the status is
    /// read here, with foil as the fallback for null.
    /// </summary>
    protected UseDefData( IndividualUseDescData cp, ProtocolFormatPositionAccessData posAccess ) : base( (SectionData) cp, posAccess)
    {
      if ( cp != null )
      {
        this.status = cp.Status;
      }
      else
      {
        this.status = IndividualUseDescData.UseDescStatus.foil;
      }
    }

    [DataMember]
    public IndividualUseDescData.UseDescStatus Status
    {
      get
      {
        return status;
      }
      private set
      {
      }
    }

    /// <summary>
    /// An invalid definition is never assigned; a valid one is assigned when its section intersects
    /// the given extent.
    /// </summary>
    internal Boolean IsAssignedTo( Rect extend )
    {
      if ( IsValid() )
      {
        return this.IntersectsWith( extend );
      }
      else
      {
        return false;
      }
    }
  }

  //***********************************************************************************************
  //***********************************************************************************************
  public class ChangeableUsesData: UsesData
  {
    /// <summary>
    /// Adds no behavior of its own; it only forwards the description and position access to
    /// UsesData.
    /// </summary>
    internal ChangeableUsesData( UsesDescData desc, ProtocolFormatPositionAccessData posAccess ) : base( desc, posAccess) 
    {
    }
  }

}
