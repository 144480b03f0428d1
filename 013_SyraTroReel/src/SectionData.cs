using System;
using System.Runtime.Serialization;
using System.Windows;

namespace SyraTro.Reel
{
  /// <summary>
  ///  Data class to store a rectangular rect of a Format or an Area inside a Format
  ///  Obligatory Rect
  /// </summary>
  [DataContract]
  public class IndividualUseAreaDescData : SectionData
  {
    //------------------------------------------------------------------------------
    #region Attributes

    [DataMember()]
    protected string[] useIds;

    [DataMember()]
    protected uint nbCollected;
    #endregion

    #region Construction and Destruction

    protected IndividualUseAreaDescData()
    {
    }

    internal IndividualUseAreaDescData(
        IndividualUseAreaDescData cp)
      : base( cp)
    {
      if (cp != null) {
        if (cp.useIds != null
            && cp.useIds.Length > 0)
        {
          useIds = new string[cp.useIds.Length];
          for (int i=0; i<cp.useIds.Length; i+=1)
            useIds[i] = cp.useIds[i];
          // nbCollected is copied only when the source has use ids. An area with no ids copies as
          // 0.
          nbCollected = cp.nbCollected;
        }
      }
    }

    internal IndividualUseAreaDescData(
      double x,
      double y,
      double width,
      double height)
      : base( x, y, x + width, y + height)
    {
      // An area built from explicit coordinates counts as one collected use and has no use ids, so
      // IsDefault is true for it.
      nbCollected = 1;
    }

    internal IndividualUseAreaDescData(
      System.Collections.Generic.Dictionary< string,
        IndividualUseDescData> uses,
      uint nb)
    {
      useIds = null;
      if (uses != null) {
        // A non-null but empty dictionary leaves useIds as an empty array, which IsDefault treats
        // as default.
        useIds = new string[uses.Count];
        uint i = 0;
        foreach (System.Collections.Generic.KeyValuePair< string, IndividualUseDescData> use in uses) {
          // The return value of Unify is ignored. The call is made for its effect on this area as
          // each use is visited.
          bool bCh = Unify( use.Value);
          useIds[i++] = use.Key;
        }
        nbCollected = nb;
      }
    }

    #endregion

    #region Access

    [DataMember()]
    internal string[] UseIds
    {
        get { return useIds; }
        private set {
        }
    }

    [DataMember()]
    internal uint NbCollected
    {
        get { return nbCollected; }
        private set {
        }
    }

    [DataMember()]
    internal bool IsDefault
    {
      get {
        // A null array and an empty array both count as default.
        return (useIds != null ? useIds.Length == 0 : true);
      }
      private set {
      }
    }

    #endregion
  }

  /// <summary>
  ///  Data class to store specification of uses that can be added or deleted
  ///  by changing the format size.
  ///  Obligatory at Least one Set which is standard;
  /// </summary>
  [DataContract]
  public class ChangeableUsesDescData : UsesDescData
  {
    //------------------------------------------------------------------------------
    #region Construction and Destruction

    internal ChangeableUsesDescData(
      System.Collections.Generic.Dictionary<string, IndividualUseDescData>[] coords)
      : base( coords)
    {
    }

    #endregion
  }

  /// <summary>
  ///  Data class to store specification of a single use
  ///  Obligatory Rect
  /// </summary>
  [DataContract]
  public class IndividualUseDescData : SectionData
  {
    //------------------------------------------------------------------------------
    #region Types

    // the ordering is important: the values can be compared
    public enum UseDescStatus
    {
      Complete = 0,
      ToCompleteByNeighFormat = 1,
      Incomplete = 2,
      Undef = 3,
      UseDefined, SectionDefined, ReelEndUseDefined, foil, NOT_USED,
      undef = Undef
    }
    #endregion

    #region Attributes

    [DataMember()]
    protected UseDescStatus status;

    #endregion

    #region Construction and Destruction

    internal IndividualUseDescData()
    {
      status = UseDescStatus.Complete;
    }

    internal IndividualUseDescData(
      Rect coord,
      UseDescStatus st)
      : base( coord)
    {
      status = st;
    }

    internal IndividualUseDescData(
        IndividualUseDescData cp)
      : base( cp)
    {
      if (cp != null)
        status = cp.status;
    }
    #endregion

    #region Access

    [DataMember()]
    public UseDescStatus Status
    {
        get { return status; }
        private set {
        }
    }
    #endregion
  }

  /// <summary>
  ///  Data class to store specification of uses that can not be added or deleted
  ///  by changing the format size.
  ///  Obligatory at Least one Set which is standard;
  /// </summary>
  [DataContract]
  public class UsesDescData
  {
    //------------------------------------------------------------------------------
    #region Attributes

    [DataMember()]
    protected System.Collections.Generic.Dictionary<string, IndividualUseDescData> usesSect;

    #endregion

    #region Construction and Destruction

    protected UsesDescData()
    {
      usesSect = new System.Collections.Generic.Dictionary<string, IndividualUseDescData>();
    }

    protected UsesDescData(
        System.Collections.Generic.Dictionary<string, IndividualUseDescData>[] coords)
    {
      // A null or empty coords array leaves usesSect null, which IsDefault and IsEqual both
      // accept.
      if (coords != null
        && coords.Length > 0)
      {
        usesSect = new System.Collections.Generic.Dictionary<string, IndividualUseDescData>();
        for (int i=0; i<coords.Length; i+=1) {
          if (coords[i] != null) {
            foreach (System.Collections.Generic.KeyValuePair<string, IndividualUseDescData> use in coords[i])
            {
              // When the same key appears in several sets, the first set wins and later duplicates
              // are ignored.
              if (!usesSect.ContainsKey( use.Key)) {
                usesSect.Add( use.Key, use.Value);
              }
            }
          }
        }
      }
    }

    internal UsesDescData(
        UsesDescData cp)
    {
      usesSect = new System.Collections.Generic.Dictionary<string, IndividualUseDescData>();
      if (cp != null) {
        // Entries are shared, not cloned: the copy refers to the same IndividualUseDescData
        // instances.
        if (cp.usesSect != null && cp.usesSect.Count > 0) {
          foreach (System.Collections.Generic.KeyValuePair<string, IndividualUseDescData> use in cp.usesSect)
          {
            usesSect.Add( use.Key, use.Value);
          }
        }
      }
    }
    #endregion

    #region Access

    [DataMember()]
    internal bool IsDefault
    {
      get {
        return (usesSect != null ? usesSect.Count == 0 : true);
      }
      private set {
      }
    }

    //-------------------------------------- IsEqual ---------------------------------
    internal bool IsEqual(
      UsesDescData orig)
    {
      if (usesSect != null) {
        if (orig != null
            && orig.usesSect != null)
        {
          if (usesSect.Count != orig.usesSect.Count)
            return false;
          foreach (System.Collections.Generic.KeyValuePair<string, IndividualUseDescData> use in usesSect)
          {
            if (orig.usesSect.ContainsKey( use.Key)) {
              if (!usesSect[ use.Key].IsEqual( orig.usesSect[ use.Key])) {
                return false;
              }
            }
            else {
              // new use
              return false;
            }
          }
          return true;
        }
      }
      else {
        if (orig != null
            && orig.usesSect != null)
        {
          // A null dictionary equals only a null or empty one.
          return (orig.usesSect.Count == 0);
        }
        else {
          return true;
        }
      }

      // Reached when this object has uses but orig, or its dictionary, is null.
      return false;
    }
    //-------------------------------------- IsEqual end -----------------------------

    [DataMember()]
    internal System.Collections.Generic.Dictionary<string, IndividualUseDescData> UsesDesc
    {
        get { return usesSect; }
        private set {
        }
    }
    #endregion
  }

  /// <summary>
  ///  Data class to store the description of a grid form which specifies uses
  ///  in the format. Obligatory all bounds
  /// </summary>
  [DataContract]
  public class UsesGridDescData
  {
    //------------------------------------------------------------------------------
    #region Attributes

    [DataMember()]
    protected double boundLeft;

    [DataMember()]
    protected double boundRight;

    [DataMember()]
    protected double boundTop;

    [DataMember()]
    protected double boundBottom;

    #region Number and dimensions of formats within a reel

    [DataMember()]
    protected int nbX;

    [DataMember()]
    protected int nbY;

    #endregion

    [DataMember()]
    protected double offsetX;

    [DataMember()]
    protected double offsetY;
    #endregion

    #region Construction and Destruction

    protected UsesGridDescData()
    {
      boundLeft = boundRight = boundTop = boundBottom = 0;
      // One column and one row with zero bounds and offsets is the default grid that IsDefault
      // checks for.
      nbX = nbY = 1;
      offsetX = offsetY = 0;
    }

    internal UsesGridDescData(
        UsesGridDescData cp): this()
    {
      if (cp != null) {
        boundLeft = cp.boundLeft;
        boundRight = cp.boundRight;
        boundTop = cp.boundTop;
        boundBottom = cp.boundBottom;

        nbX = cp.nbX;
        nbY = cp.nbY;

        offsetX = cp.offsetX;
        offsetY = cp.offsetY;
      }
    }
    #endregion

    #region Access

    [DataMember()]
    internal bool IsDefault
    {
      get {
        return (nbX == 1)
          && (nbY == 1)

          && (boundLeft == 0)
          && (boundRight == 0)
          && (boundTop == 0)
          && (boundBottom == 0)

          && (offsetX == 0)
          && (offsetY == 0);
      }
      private set {
      }
    }

    //-------------------------------------- IsEqual ---------------------------------
    /// <summary>
    /// Returns true if the two grids specify the same uses, false otherwise
    /// </summary>
    /// <param name="orig">Description to compare</param>
    /// <returns>True if the two grids specify the same uses, false otherwise</returns>
    internal bool IsEqual(
      UsesGridDescData orig)
    {
      if (orig != null) {
        // The counts must match exactly. Bounds and offsets match within LargeFailEpsVal.
        if (nbX == orig.nbX
            && nbY == orig.nbY
            && Math.Abs(boundLeft - orig.boundLeft) < ReadWriteCoords.LargeFailEpsVal
            && Math.Abs(boundRight - orig.boundRight) < ReadWriteCoords.LargeFailEpsVal
            && Math.Abs(boundTop - orig.boundTop) < ReadWriteCoords.LargeFailEpsVal
            && Math.Abs(boundBottom - orig.boundBottom) < ReadWriteCoords.LargeFailEpsVal
            && Math.Abs(offsetX - orig.offsetX) < ReadWriteCoords.LargeFailEpsVal
            && Math.Abs(offsetY - orig.offsetY) < ReadWriteCoords.LargeFailEpsVal
          )
        {
          return true;
        }
      }

      return false;
    }
    //-------------------------------------- IsEqual end -----------------------------

    //------------------------------ DetermineUseDesc --------------------------------
    /// <summary>
     /// With the properties describing the grid and the description of the format creates
     /// uses and lanes.
     /// Needs reworking to catch small overlappings between rectangles because of
     /// shifting of the grid.
     /// </summary>
     /// <param name="fData">Description of the dimensions of the format the grid will define the uses for.</param>
     /// <param name="oLanes">out the lanes specified for the format by this grid</param>
     /// <param name="oUses">out the uses specified for the format by this grid</param>
     /// <param name="oWinderRows">out the uses specified within the winder by this grid</param>
    internal void DetermineUseDesc(
      OrigFormatAccess fData,
      out LanesDescData oLanes,
      out UsesDescData oUses,
      out UseAreasDescData oWinderRows)
    {
      oLanes = null;
      oUses = null;
      oWinderRows = null;

      Rect formRect = fData.StandardFullFormatSection;

      double l = formRect.Left + boundLeft;
      double r = formRect.Right - boundRight;
      double t = formRect.Top + boundTop;
      double b = formRect.Bottom - boundBottom;

      // If nbX or nbY is not positive, or the bounds leave no positive width or height, all three
      // outputs stay null.
      if (nbX > 0 && nbY > 0) {
        // Column width and row height come from the format rect after subtracting the four bounds.
        // Example: a width of 1000 with bounds 50 and 50 and nbX = 3 gives w = 300.
        double w = (r - l) / nbX;
        double h = (b - t) / nbY;

        if (w > 0
            && h > 0)
        {
          double dx = 0;
          double dy = 0;
          double dw = 0;

          // calculation for length of the grid
          dx = offsetX;
          while (dx < 0)
            dx += w;
          while (dx > w)
            dx -= w;
          // if there is left space the vertical offset changes the height of the rows
          if (dx > 0) {
            dw = offsetY;
            // Reduces dw toward zero in steps of h until |dw| <= h, and keeps the sign of offsetY.
            while (Math.Abs( dw) > h) {
              if (offsetY > 0)
                dw -= h;
              else
                dw += h;
            }
          }
          // if no: the columns are shifted vertically one after the other
          else {
            // Brings offsetY into the range [0, h]. Example: h = 40 and offsetY = 90 gives dy =
            // 10.
            dy = offsetY;
            while (dy < 0)
              dy += h;
            while (dy > h)
              dy -= h;
          }

          // just to be sure an id will be created
          string id = UseIdGenerator.Next();
          string key;
          Rect rect = Rect.Empty;
          uint row;
          IndividualUseDescData.UseDescStatus status = IndividualUseDescData.UseDescStatus.Complete;
          IndividualUseDescData info = null;

          // lists to distribute the use grid into lane- and column-grid
          System.Collections.Generic.Dictionary< string, IndividualUseDescData>[] columnGrid =
              new System.Collections.Generic.Dictionary<
              string, IndividualUseDescData>[ nbX];
          for (int i=0; i<nbX; i+=1)
            columnGrid[i] =
              new System.Collections.Generic.Dictionary< string, IndividualUseDescData>();

          System.Collections.Generic.Dictionary< string, IndividualUseDescData>[] laneGrid =
              new System.Collections.Generic.Dictionary<
              string, IndividualUseDescData>[ nbY];
          for (int i=0; i<nbY; i+=1)
            laneGrid[i] =
              new System.Collections.Generic.Dictionary< string, IndividualUseDescData>();

          bool first = true;
          // check if the lower row has height <h then there is left space
          // after the last row.
          if (dy > 0) {
            for (uint k=0; k<nbX; k+=1) {
              double posL = ReadWriteVals.RoundDoubleVal( l + k * w);
              double posR = ReadWriteVals.RoundDoubleVal( l + (k+1) * w);

              if (posR > r)
                posR = r;

              // Example: dy = 10 and h = 40 put column 5 at posT = 50. One wrapped use is created
              // at 10..50 on row 0, and the remaining 10 becomes the top piece.
              double posT = k * dy;
              // same as with columns with height
              while (posT > h - ReadWriteCoords.LargeFailEpsVal) {
                posT -= h;
                if (posT < 0)
                  posT = 0;
                double posY = ReadWriteVals.RoundDoubleVal( t + posT);
                double posB = ReadWriteVals.RoundDoubleVal( t + posT + h);
                if (posB > b)
                  posB = b;
                rect = new Rect(
                  posL,
                  posY,
                  posR - posL,
                  posB - posY);
                // SignEpsVal is added before truncating so that a quotient just under an integer
                // from rounding still maps to the intended row.
                row = (uint)( Math.Truncate( posT/h + ReadWriteVals.SignEpsVal));
                key = UseIdGenerator.GenId( id, row+1, k+1);
                info = new IndividualUseDescData( rect, IndividualUseDescData.UseDescStatus.Complete);
                columnGrid[k].Add( key, info);
                // laneGrid has only nbY entries. A row index computed to be nbY or higher throws
                // here.
                laneGrid[row].Add( key, info);
              }
              if (posT > ReadWriteCoords.LargeFailEpsVal) {
                rect = new Rect(
                  posL,
                  t,
                  posR - posL,
                  ReadWriteVals.RoundDoubleVal( posT));
                key = UseIdGenerator.GenId( id, 0, k+1);
                info = new IndividualUseDescData( rect, IndividualUseDescData.UseDescStatus.Complete);
                columnGrid[k].Add( key, info);
                laneGrid[0].Add( key, info);
              }
            }
          }

          // from top to bottom
          for (uint j=0; j<nbY; j+=1) {
            // from left to right
            for (uint i=0; i<nbX; i+=1) {
              // Column i is pushed down by i*dy. The row index below takes this shift into
              // account, so uses in the same row can sit in different lanes.
              double posT = t + j * h + i * dy;

              if (posT > b)
                posT = b;

              double posB = ReadWriteVals.RoundDoubleVal( posT + h + dw);

              if (posB > b)
                posB = b;
              posT = ReadWriteVals.RoundDoubleVal( posT);

              // exit loop as no more uses can be defined?
              if (posB <= posT + ReadWriteCoords.LargeFailEpsVal)
                break;

              // Example: j = 0, i = 5, dy = 10 and h = 40 give row = 0 + Truncate(1.25) = 1.
              row = (uint)( j + Math.Truncate( i * dy / h + ReadWriteVals.SignEpsVal));

              // if not first time createthe lane rect and store in grid of lanes
              if (!first) {
                double posXL = ReadWriteVals.RoundDoubleVal( l + i * w);
                double posXR = ReadWriteVals.RoundDoubleVal( l + (i + 1) * w);

                rect = new Rect(
                  posXL,
                  posT,
                  posXR - posXL,
                  posB - posT);

                key = UseIdGenerator.GenId( id, row + 1, i + 1);

                status = IndividualUseDescData.UseDescStatus.Complete;
                // check uses with dimensions like 80/90
                if (posB - posT < h - ReadWriteCoords.LargeFailEpsVal)
                  status = IndividualUseDescData.UseDescStatus.Incomplete;
                info = new IndividualUseDescData( rect, status);
                // Key collisions throw from Dictionary.Add. The exception is caught in
                // UsesInFormatDescData.DetermineUseDesc, which then returns no uses.
                columnGrid[i].Add( key, info);
                laneGrid[row].Add( key, info);
              }
              // is first time
              else {
                // special case: store left row uses
                if (i == 0 && dx > 0) {
                  rect = new Rect(
                    l,
                    posT,
                    dx,
                    posB - posT);
                  key = UseIdGenerator.GenId( id, row + 1, i);
                  info = new IndividualUseDescData( rect, IndividualUseDescData.UseDescStatus.Complete);
                  columnGrid[i].Add( key, info);
                  laneGrid[row].Add( key, info);
                }
                double posXL = ReadWriteVals.RoundDoubleVal( l + i * w + dx);
                double posXR = ReadWriteVals.RoundDoubleVal( l + (i + 1) * w + dx);

                if (posXR > r)
                  posXR = r;

                // The shifted use in the last column can extend past r. It is clipped there, and
                // it is skipped if nothing wider than LargeFailEpsVal remains.
                if (posXR > posXL + ReadWriteCoords.LargeFailEpsVal) {
                  rect = new Rect(
                    posXL,
                    posT,
                    posXR - posXL,
                    posB - posT);
                  key = UseIdGenerator.GenId( id, row + 1, i + 1);
                  status = IndividualUseDescData.UseDescStatus.Complete;
                  if (posB - posT < h - ReadWriteCoords.LargeFailEpsVal)
                    status = IndividualUseDescData.UseDescStatus.Incomplete;
                  // This check runs after the height check and overwrites it. A use that is both
                  // too short and too narrow ends up as ToCompleteByNeighFormat, not Incomplete.
                  if (posXR - posXL < w - ReadWriteCoords.LargeFailEpsVal)
                    status = IndividualUseDescData.UseDescStatus.ToCompleteByNeighFormat;

                  info = new IndividualUseDescData( rect, status);
                  columnGrid[i].Add( key, info);
                  laneGrid[row].Add( key, info);
                }
              }
            }
            // with a horizontal offset shifted and unshifted rows alternate
            if (dx > 0)
              first = (first ? false : true);
          }
          // parameters are used to create these class instances
          oUses = new ChangeableUsesDescData( columnGrid);
          // Both the uses and the lanes are built from columnGrid. Only the winder rows come from
          // laneGrid.
          oLanes = new ChangeableLanesDescData( columnGrid);
          // A use area of the winder with one row can not be transposed because the number of images is specified
          oWinderRows = new ChangeableUseAreasDescData( laneGrid, 1);
        }
      }
    }
    #endregion
  }

  /// <summary>
  ///  Data class to defines uses relative to the format that can be changed by
  ///  changing the format size.
  ///  Optional for every object by a UsesDescData object with a single set for
  ///  all formats.
  /// </summary>
  [DataContract]
  public class UsesInFormatDescData
  {
    //------------------------------------------------------------------------------
    #region Attributes

    [DataMember()]
    protected UsesGridDescData grid;

    [DataMember()]
    protected LanesDescData lanes;

    #region Position in format
    [DataMember()]
    internal static LateralDirectionType defaultDirection;

    [DataMember()]
    protected LateralDirectionType direction;

    #endregion

    #endregion

    #region Construction and Destruction

    protected UsesInFormatDescData()
    {
      direction = defaultDirection;
    }

    internal UsesInFormatDescData(
        UsesInFormatDescData cp): this()
    {
      if (cp != null) {
        // grid and lanes are shared with cp, not deep-copied.
        grid = cp.grid;

        lanes = cp.lanes;

        direction = cp.direction;
      }
    }
    #endregion

    #region Access

    [DataMember()]
    internal LateralDirectionType Direction
    {
        get { return direction; }
        private set {
        }
    }

    [DataMember()]
    internal bool IsDefault
    {
        get {
            // When a grid is present, only the grid decides. The lanes are then ignored.
            if (grid != null)
            {
                return grid.IsDefault;
            }
            if (lanes != null)
            {
                return lanes.IsDefault;
            }
            return true;
        }
        private set {
        }
    }

    //-------------------------------------- IsEqual ---------------------------------
    /// <summary>
    /// Compares two Use descriptions.
    /// </summary>
    /// <param name="orig">Description of which properties should be equal to those
    /// of this object for true to be returned.</param>
    /// <returns>True if objects contain the same data false otherwise</returns>
    internal bool IsEqual(
      UsesInFormatDescData orig)
    {
      // Returns true when orig is null, when either side lacks both a grid and lanes, or when both
      // grids (or both lane sets) are default. direction is compared only when one of them is
      // non-default.
      if (orig != null) {
        if (grid != null
            && orig.grid != null) {
          if (!grid.IsDefault || !orig.grid.IsDefault) {
            if (direction == orig.direction)
              return grid.IsEqual( orig.grid);
            else
              return false;
          }
        }
        else if (lanes != null
            && orig.lanes != null) {
          if (!lanes.IsDefault || !orig.lanes.IsDefault) {
            if (direction == orig.direction)
              return lanes.IsEqual( orig.lanes);
            else
              return false;
          }
        }
      }

      return true;
    }
    //-------------------------------------- IsEqual end -----------------------------

    //------------------------------ DetermineUseDesc --------------------------------
    /// <summary>
    ///  Returns a description of uses within the format defined by the description.
    ///  A description can either be a description of lanes or a grid description.
    ///  An empty description will be retured if the information about
    ///  the dimensions of the format is incomplete.
    /// </summary>
    internal void DetermineUseDesc(
      OrigFormatAccess fData,
      out LanesDescData oLanes,
      out UsesDescData oUses,
      out UseAreasDescData oWinderRows)
    {
      oLanes = null;
      oUses = null;
      oWinderRows = null;
      // Any failure in the grid calculation is logged and all outputs are reset to null. The
      // stored lanes then serve as the fallback.
      try {
        if (grid != null) {
          grid.DetermineUseDesc( fData, out oLanes, out oUses, out oWinderRows);
        }
      } catch (Exception exc) {
        WriteProtocolLogs.WriteExceptionMessage( "Uses within a format", exc.ToString());
        oLanes = null;
        oUses = null;
        oWinderRows = null;
      }
      // The stored lanes are also used when there is no grid or the grid produced nothing. oUses
      // and oWinderRows then stay null.
      if (oLanes == null)
        oLanes = lanes;
    }
    //------------------------------ DetermineUseDesc end ----------------------------
    #endregion
  }

  //**********************************************************************************
  /// <summary>
  /// Describes the lanes and uses defined by within a part of the reel for a specific
  /// collection of lanes and uses in a format.
  /// </summary>
  //**********************************************************************************
  [DataContract]
  public class UseDescriptionSet : UsesAndLanesDescription
  {
    #region Attributes
    [DataMember()]
    protected string id;
    [DataMember()]
    protected string origin;

    [DataMember()]
    protected bool standard;
    #endregion

    protected UseDescriptionSet()
    {
      standard = false;
    }
    //------------------------------------------------------------------------------
    #region Construction and Destruction

    //-------------------------------------- standard
    public UseDescriptionSet(string newId, string newOrigin, bool newStandard,
      UsesAndLanesDescription usesLanes) : base( usesLanes)
    {
      id = newId;
      origin = newOrigin;
      standard = newStandard;
    }
    //---------------------------- standard end --------------------------------------

    //-------------------------------------- standard
    public UseDescriptionSet(string newId,
      UsesAndLanesDescription usesLanes) : base( usesLanes)
    {
      id = newId;
      origin = "";
      // Without an explicit flag, a set is standard exactly when its description is default.
      // usesLanes must not be null here.
      standard = usesLanes.IsDefault;
    }
    //---------------------------- standard end --------------------------------------
    #endregion

    #region Access

    [DataMember()]
    public bool IsStandard
    {
        get { return standard; }
        private set {
        }
    }

    [DataMember()]
    public string Id
    {
        get { return id; }
        private set {
        }
    }

    [DataMember()]
    public string Origin
    {
        get { return origin; }
        private set {
        }
    }

    internal virtual ReportElement GetReportElem()
    {
      // The base class has no report element and always throws. Derived sets must override this
      // method.
      throw new ReelDataException( "UseDescriptionSet.GetReportElem");
    }
    #endregion
  }
  //***********************/ UseDescriptionSet ***********************************
}
