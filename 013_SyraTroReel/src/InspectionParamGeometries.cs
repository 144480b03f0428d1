/*
 * Carries the inspection parameters and geometries for a range in data-contract form. A range
 * object holds a list of geometry entries, kept in descending z-order, together with
 * reference-image information, mask display data and a summary of the range change. Each entry
 * pairs one geometry data set with an optional list of change flags. That list condenses into a
 * single NOCHANGE, ADD, DELETE or APPLY result. Threshold value classes compare the error and
 * warning thresholds against optional min/max bounds to mark special values. A status info class
 * builds its reference-image key from a prefix that is set only after completion.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using SyraTro.Global;
using SyraTro.Global.SingleData;

namespace SyraTro.Reel
{
  /// <summary>
  /// Result for one range: the geometry entries plus reference-image, mask display and change data.
  /// On deserialization, values arrive through the DataMember fields, because every property setter
  /// here is empty.
  /// </summary>
  [DataContract(Name="InspectionParamGeometries")]
  public class InspectionParamGeometries : RangeFormatDateTimePos
  {
    [DataMember(IsRequired=true)]
    private List<InspectionParamGeometryWithChanges> paramGeometries;
    [DataMember(IsRequired = false)]
    private string refImgId;
    [DataMember(IsRequired=true)]
    private bool isRefImgNew;
    [DataMember(IsRequired = false)]
    private InspectionImageMaskDisplayData imgMaskDisplay;
    [DataMember(IsRequired=true)]
    private InspectionParams.RangeDataChange change;
    internal InspectionParamGeometries(
      List<InspectionParamGeometryWithChanges> paramData, RangeFormatDateTimePos range, string refImg,
      bool refNew, InspectionImageMaskDisplayData imgMaskDspl, InspectionParams.RangeDataChange newRange)
      : base(range)
    {
      this.paramGeometries = paramData;
      // Sorting changes the caller's list itself, since only the reference is stored, so the entry
      // with the highest z-order comes first. Every entry and its ParamGeometry must be non-null,
      // or the comparer throws.
      this.paramGeometries.Sort(new InspectionParamGeometryWithChangesDecZorderSorter());
      this.refImgId = refImg;
      this.isRefImgNew = refNew;
      this.imgMaskDisplay = imgMaskDspl;
      this.change = newRange;
    }
    [DataMember]
    public List<InspectionParamGeometryWithChanges> ParamGeometries
    {
      get { return paramGeometries; }
      // Empty setter: anything the serializer writes through the property is discarded, and the
      // value stays in the field.
      private set { }
    }
    [DataMember]
    public string RefImgId
    {
      get { return this.refImgId; }
      private set { }
    }
    [DataMember]
    public bool IsRefImgsNew
    {
      // Mask display data, when present, overrides the stored flag: any NewRefImgs value other
      // than allOld counts as new. Without mask data, the flag given to the constructor is
      // returned.
      get { return (imgMaskDisplay != null) ? (imgMaskDisplay.NewRefImgs != (int)AssignRefImgNew.allOld) : isRefImgNew; }
      private set { }
    }
    [DataMember]
    public InspectionImageMaskDisplayData ImgMaskDisplay
    {
      get { return this.imgMaskDisplay; }
      private set { }
    }
    [DataMember]
    public InspectionParams.RangeDataChange Change
    {
      get { return change; }
      private set { }
    }
  }
  /// <summary>
  /// Orders entries by descending GeometryZOrder; for example, z-orders 3, 7, 5 sort to 7, 5, 3.
  /// Equal z-orders compare as 0, and List.Sort is not stable, so their relative order is not kept.
  /// </summary>
  public class InspectionParamGeometryWithChangesDecZorderSorter : IComparer<InspectionParamGeometryWithChanges>
  {
    public InspectionParamGeometryWithChangesDecZorderSorter() { }
    public int Compare(InspectionParamGeometryWithChanges pos1, InspectionParamGeometryWithChanges pos2)
    {
      if(pos1.ParamGeometry.GeometryZOrder > pos2.ParamGeometry.GeometryZOrder)
        return -1;
      else if (pos1.ParamGeometry.GeometryZOrder < pos2.ParamGeometry.GeometryZOrder)
        return 1;
      else
        return 0;
    }
  }
  [DataContract(Name="InspectionParamGeometryWithChanges")]
  public class InspectionParamGeometryWithChanges
  {
    [DataMember(IsRequired = true)]
    private InspectionParamGeometryDataSet paramGeometry;
    [DataMember(IsRequired = false)]
    private InspectionParamGeometryChanges change;
    [DataMember(IsRequired = false)]
    private string changingClasses;
    internal InspectionParamGeometryWithChanges(InspectionParamGeometryDataSet paramData,
      InspectionParamGeometryChanges whatChanged, string nowChangingClasses)
    {
      this.paramGeometry = paramData;
      this.change = whatChanged;
      // The changing-classes text is kept only when the change list holds ADD, CHANGEPARARSNEW,
      // DELETE or CHANGEPARAMS; pure geometry or z-order changes drop it to null.
      if ((change != null) && change.ContainsParameterChange())
        this.changingClasses = nowChangingClasses;
      else
        this.changingClasses = null;
    }
    [DataMember]
    public InspectionParamGeometryDataSet ParamGeometry
    {
      get { return paramGeometry; }
      private set { }
    }
    [DataMember]
    public InspectionParamGeometryChanges Change
    {
      get { return change; }
      private set { }
    }
    [DataMember]
    public string ChangingClasses
    {
      get { return changingClasses; }
      private set { }
    }
    /// <summary>
    /// A missing change list means NOCHANGE, so callers can summarize every entry without a null
    /// check.
    /// </summary>
    internal InspectionParams.RangeDataChange GetChangeSummary()
    {
      if(change != null)
        return change.GetSummary();
      else
        return InspectionParams.RangeDataChange.NOCHANGE;
    }
  }
  [DataContract(Name="InspectionParamGeometryChanges")]
  public class InspectionParamGeometryChanges : List<InspectionParams.ParamGeometryChange>
  {
    public InspectionParamGeometryChanges():
      base()
    { }
    /// <summary>
    /// Checks run in order. An empty list gives NOCHANGE, and a list that is exactly [ADD] gives
    /// ADD. Any list containing DELETE gives DELETE, and everything else gives APPLY. For example,
    /// [ADD, CHANGEGEOM] is not a lone ADD and has no DELETE, so it gives APPLY.
    /// </summary>
    internal InspectionParams.RangeDataChange GetSummary()
    { // rule: ADD, DELETE are never mixed with other changes
      if(Count == 0)
        return InspectionParams.RangeDataChange.NOCHANGE;
      else if((this.Count<InspectionParams.ParamGeometryChange>() == 1) && Contains(InspectionParams.ParamGeometryChange.ADD))
        return InspectionParams.RangeDataChange.ADD;
      else if(Contains(InspectionParams.ParamGeometryChange.DELETE))
        return InspectionParams.RangeDataChange.DELETE;
      else
        return InspectionParams.RangeDataChange.APPLY;
    }
    /// <summary>
    /// CHANGEPARARSNEW counts only as the sole flag, while CHANGEPARAMS counts alongside any
    /// others. So [CHANGEPARARSNEW] is true, and [CHANGEPARARSNEW, CHANGEZORDER] is false.
    /// </summary>
    internal bool IsRealDataChange()
    {
      return
        ((this.Count<InspectionParams.ParamGeometryChange>() == 1) && Contains(InspectionParams.ParamGeometryChange.CHANGEPARARSNEW)) ||
        Contains(InspectionParams.ParamGeometryChange.CHANGEPARAMS);
    }
    internal bool ContainsParameterChange()
    {
      return
        Contains(InspectionParams.ParamGeometryChange.ADD) ||
        Contains(InspectionParams.ParamGeometryChange.CHANGEPARARSNEW) ||
        Contains(InspectionParams.ParamGeometryChange.DELETE) ||
        Contains(InspectionParams.ParamGeometryChange.CHANGEPARAMS);
    }
    /// <summary>
    /// CHANGEZORDER and the parameter-only flags are not counted here; ADD and DELETE count as both
    /// a geometry change and a parameter change.
    /// </summary>
    internal bool ContainsGeometryChange()
    {
      return
        Contains(InspectionParams.ParamGeometryChange.ADD) ||
        Contains(InspectionParams.ParamGeometryChange.CHANGEGEOM) ||
        Contains(InspectionParams.ParamGeometryChange.DELETE);
    }
    internal bool ContainsZOrderChange()
    {
      return
        Contains(InspectionParams.ParamGeometryChange.CHANGEZORDER);
    }
  }
  /// <summary>
  /// One geometry with its mask type, shape, drawing order, inspect/no-inspect state, assigned
  /// parameter set and per-key threshold values.
  /// </summary>
  [DataContract(Name = "InspectionParamGeometryDataSet")]
  public class InspectionParamGeometryDataSet
  {
    [DataMember(IsRequired = true)]
    private string geometryId;
    [DataMember(IsRequired = true)]
    private InspectionData.InspectionMaskType geometryType;
    [DataMember(IsRequired = true)]
    private bool isStandardGeometry;
    [DataMember(IsRequired = false)]
    private InspectionGeometryData geometry;
    [DataMember(IsRequired = true)]
    private uint geometryZOrder;
    [DataMember(IsRequired = true)]
    private bool isNoInspect;
    [DataMember(IsRequired = false)]
    private string paramValueSetId;
    [DataMember(IsRequired = false)]
    private string paramValueSetName;
    [DataMember(IsRequired = true)]
    private bool isStandardParamSet;
    [DataMember(IsRequired = true)]
    private bool setNameToTranslate;
    /// <summary>
    /// Threshold values keyed by string; the dictionary reference from the constructor is stored as
    /// is.
    /// </summary>
    [DataMember(IsRequired = false)]
    private Dictionary<string, InspectionParamValues> thresValues;
    internal InspectionParamGeometryDataSet(
      string id, InspectionData.InspectionMaskType type, bool standardMask, InspectionGeometryData maskGeometry, int zorder,
      bool noInspect, string setId, string setName, bool nameToTrans, bool isStandardParams, Dictionary<string,InspectionParamValues> values)
    {
      this.geometryId = id;
      this.geometryType = type;
      this.isStandardGeometry = standardMask;
      this.geometry = maskGeometry;
      this.isNoInspect = noInspect;
      this.paramValueSetId = setId;
      this.paramValueSetName = setName;
      this.setNameToTranslate = nameToTrans;
      this.isStandardParamSet = isStandardParams;
      // workaround smaller live execution:
      if(zorder < 0)
      {
        // A negative z-order selects a default by precedence. No-inspect comes first, either by
        // flag or by the assigned no-inspect threshold set id, then standard geometry or standard
        // parameter set, then the general default. This reads the fields, so their assignments
        // above must stay before this check.
        if(isNoInspect || (setId == InspProtocols.assignedNoInspThresholdId))
          this.geometryZOrder = (uint)InspRuleParameter.geomZOrderNoInspect;
        else if(isStandardGeometry || isStandardParamSet)
          this.geometryZOrder = (uint)InspRuleParameter.geomZOrderStandard;
        else
          this.geometryZOrder = (uint)InspRuleParameter.geomZOrderDefault;
      }
      else
        this.geometryZOrder = (uint)zorder;
      this.thresValues = values;
    }
    [DataMember]
    public string GeometryId
    {
      get { return this.geometryId; }
      private set { }
    }
    [DataMember]
    public InspectionData.InspectionMaskType GeometryType
    {
      get { return this.geometryType; }
      private set { }
    }
    [DataMember]
    public bool IsStandardGeometry
    {
      get { return this.isStandardGeometry; }
      private set { }
    }
    [DataMember]
    public InspectionGeometryData Geometry
    {
      get { return this.geometry; }
      private set { }
    }
    [DataMember]
    public uint GeometryZOrder
    {
      get { return this.geometryZOrder; }
      private set { }
    }
    [DataMember]
    public bool IsNoInspect
    {
      get { return this.isNoInspect; }
      private set { }
    }
    [DataMember]
    public string ParamValueSetId
    {
      get { return this.paramValueSetId; }
      private set { }
    }
    [DataMember]
    public string ParamValueSetName
    {
      get { return this.paramValueSetName; }
      private set { }
    }
    [DataMember]
    public bool IsNameToTranslate
    {
      get { return this.setNameToTranslate; }
      private set { }
    }
    [DataMember]
    public bool IsStandardParamSet
    {
      get { return this.isStandardParamSet; }
      private set { }
    }
    [DataMember]
    public Dictionary<string, InspectionParamValues> ParamValues
    {
      get { return this.thresValues; }
      private set { }
    }
  }
  /// <summary>
  /// Mask shape: section coordinates from the base type plus an ellipse angle and an optional
  /// normalized ellipse rectangle, all taken from the mask properties.
  /// </summary>
  [DataContract(Name = "InspectionGeometryData")]
  public class InspectionGeometryData : ExtendSectionCoords
  {
    [DataMember(IsRequired = true)]
    private double ellAngle;
    [DataMember(IsRequired = false)]
    private ExtendSectionCoords ellNormRect;
    internal InspectionGeometryData(InspectionMaskProperties props) :
      base(props.Section)
    {
      this.ellAngle = props.EllAngle;
      this.ellNormRect = props.EllNormRect;
    }
    [DataMember]
    public ExtendSectionCoords EllNormRect
    {
      get { return this.ellNormRect; }
      private set { }
    }
    [DataMember]
    public double EllAngle
    {
      get { return this.ellAngle; }
      private set { }
    }
  }
  [DataContract(Name = "InspectionParamValues")]
  public class InspectionParamValues : InspectionParamJustValues
  {
    [DataMember(IsRequired = true)]
    private string unitStr;
    [DataMember(IsRequired = true)]
    private InspectionValueDefClass.ValueType valType;
    [DataMember(IsRequired = true)]
    private InspectionValueDefClass.ValueOrientation valDir;
    [DataMember(IsRequired = false)]
    private double[] minMaxVals;
    [DataMember(IsRequired = true)]
    protected SpecialValType errorSpecVal;
    [DataMember(IsRequired = true)]
    protected SpecialValType warnSpecVal;

    /// <summary>
    /// None is an alias with the same underlying value as none.
    /// </summary>
    public enum SpecialValType { all, none, undef, ValueBased, SetupSetAverageBased, VeryBigVal, None = none }

    internal InspectionParamValues(string unit, InspectionValueDefClass.ValueType type,
      InspectionValueDefClass.ValueOrientation or, string[] vals)
    {
      this.unitStr = unit;
      this.valType = type;
      this.valDir = or;
      bool foundMinMax;
      // Bounds are read only when exactly two strings are given; any other count leaves minMaxVals
      // null, and updateValues then skips special-value detection.
      if((vals != null) && (vals.Length == 2))
      {
        this.minMaxVals = new double[2];
        this.minMaxVals[0] = ReadWriteVals.readDoubleValue(vals[0], out foundMinMax);
        this.minMaxVals[1] = ReadWriteVals.readDoubleValue(vals[1], out foundMinMax);
        // A range narrower than |SignEpsVal| drops the bounds. For example, "5" and "5" give a
        // width of 0, and reversed bounds such as "10" and "2" give -8; both set minMaxVals to
        // null.
        if((this.minMaxVals[1] - this.minMaxVals[0]) < Math.Abs(ReadWriteVals.SignEpsVal))
          this.minMaxVals = null;
      }
      // The special types stay undef until updateValues compares thresholds against the bounds.
      this.errorSpecVal = this.warnSpecVal = SpecialValType.undef;
    }
    internal InspectionParamValues(InspectionParamValues src) : 
      base(src)
    {
      if(src != null)
      {
        this.unitStr = src.unitStr;
        this.valType = src.valType;
        this.valDir = src.valDir;
        // The array reference is shared with the source, so both instances see the same bounds
        // array.
        this.minMaxVals = src.minMaxVals;
        this.errorSpecVal = src.errorSpecVal;
        this.warnSpecVal = src.warnSpecVal;
      }
    }
    [DataMember]
    public string UnitStr
    {
      get { return this.unitStr; }
      private set { }
    }
    [DataMember]
    public SpecialValType ErrorSpecVal
    {
      get { return this.errorSpecVal; }
      private set { }
    }
    [DataMember]
    public SpecialValType WarnSpecVal
    {
      get { return this.warnSpecVal; }
      private set { }
    }
    [DataMember]
    public InspectionValueDefClass.ValueType ValType
    {
      get { return this.valType; }
      private set { }
    }

    /// <summary>
    /// This hides the protected base method rather than overriding it. A call through an
    /// InspectionParamJustValues reference copies the thresholds but does not recompute the special
    /// types.
    /// </summary>
    internal void updateValues(InspectionParamJustValues newVals)
    {
      base.updateValues(newVals);
      // Resetting first means a threshold that no longer matches a bound returns to undef.
      this.errorSpecVal = this.warnSpecVal = SpecialValType.undef;
      if(this.minMaxVals != null)
      {
        if(this.minMaxVals.Length == 2)
        {
          // The error threshold is compared within SignEpsVal of each bound. With bounds 0 and 100
          // and orientation xmax, a threshold of 0 gives all and 100 gives none; xmin reverses
          // this. Other orientations, values in between, and a NaN threshold leave undef.
          if(Math.Abs(this.errorThresVal - this.minMaxVals[0]) < ReadWriteVals.SignEpsVal)
          {
            if(this.valDir == InspectionValueDefClass.ValueOrientation.xmax)
              this.errorSpecVal = SpecialValType.all;
            else if(this.valDir == InspectionValueDefClass.ValueOrientation.xmin)
              this.errorSpecVal = SpecialValType.none;
          }
          else if(Math.Abs(this.errorThresVal - this.minMaxVals[1]) < ReadWriteVals.SignEpsVal)
          {
            if(this.valDir == InspectionValueDefClass.ValueOrientation.xmin)
              this.errorSpecVal = SpecialValType.all;
            else if(this.valDir == InspectionValueDefClass.ValueOrientation.xmax)
              this.errorSpecVal = SpecialValType.none;
          }
          // The warning threshold is classified independently of the error threshold, with the
          // same rule.
          if(Math.Abs(this.warnThresVal - this.minMaxVals[0]) < ReadWriteVals.SignEpsVal)
          {
            if(this.valDir == InspectionValueDefClass.ValueOrientation.xmax)
              this.warnSpecVal = SpecialValType.all;
            else if(this.valDir == InspectionValueDefClass.ValueOrientation.xmin)
              this.warnSpecVal = SpecialValType.none;
          }
          else if(Math.Abs(this.warnThresVal - this.minMaxVals[1]) < ReadWriteVals.SignEpsVal)
          {
            if(this.valDir == InspectionValueDefClass.ValueOrientation.xmin)
              this.warnSpecVal = SpecialValType.all;
            else if(this.valDir == InspectionValueDefClass.ValueOrientation.xmax)
              this.warnSpecVal = SpecialValType.none;
          }
        }
      }
    }
  }
  [DataContract(Name = "InspectionParamJustValues")]
  public class InspectionParamJustValues
  {
    /// <summary>
    /// INF flags travel beside the numeric thresholds; their meaning is not derived from the double
    /// values here.
    /// </summary>
    [DataMember(IsRequired = true)]
    protected bool errorThresValINF;
    [DataMember(IsRequired = true)]
    protected double errorThresVal;
    [DataMember(IsRequired = true)]
    protected bool warnThresValINF;
    [DataMember(IsRequired = true)]
    protected double warnThresVal;
    protected InspectionParamJustValues()
    {
      // NaN marks a threshold that has not been set.
      this.errorThresVal = this.warnThresVal = Double.NaN;
      this.errorThresValINF = this.warnThresValINF = false;
    }
    internal InspectionParamJustValues(bool errorINF, double error, bool warnINF, double warn) :
      this()
    {
      this.errorThresValINF = errorINF;
      this.errorThresVal = error;
      this.warnThresValINF = warnINF;
      this.warnThresVal = warn;
    }
    protected InspectionParamJustValues(InspectionParamJustValues src)
    {
      // This does not chain to the parameterless constructor, so with a null source the thresholds
      // stay at 0 and false rather than NaN.
      updateValues(src);
    }
    [DataMember]
    public double ErrorVal
    {
      get { return this.errorThresVal; }
      private set { }
    }
    [DataMember]
    internal bool ErrorValINF
    {
      get { return this.errorThresValINF; }
      private set { }
    }
    [DataMember]
    public double WarnVal
    {
      get { return this.warnThresVal; }
      private set { }
    }
    [DataMember]
    internal bool WarnValINF
    {
      get { return this.warnThresValINF; }
      private set { }
    }

    /// <summary>
    /// A null source leaves every value unchanged.
    /// </summary>
    protected void updateValues(InspectionParamJustValues newVals)
    {
      if(newVals != null)
      {
        this.errorThresValINF = newVals.errorThresValINF;
        this.errorThresVal = newVals.errorThresVal;
        this.warnThresValINF = newVals.warnThresValINF;
        this.warnThresVal = newVals.warnThresVal;
      }
    }
  }
  /// <summary>
  /// Adds no ordering of its own; items stay in the order callers insert them.
  /// </summary>
  class ActiveRangeSortedList : List<ActiveRange>
  {
    public ActiveRangeSortedList() : base() { }
  }
  /// <summary>
  /// A range paired with its reference-image id and a flag for whether that id is new.
  /// </summary>
  class ActiveRange : RangeFormatDateTimePos
  {
    protected string refImgId;
    protected bool isNewId;
    internal ActiveRange(string refImg, bool isNew, RangeFormatDateTimePos range) :
      base(range)
    {
      this.refImgId = refImg;
      this.isNewId = isNew;
    }
    public string RefImgId
    {
      get { return refImgId; }
      private set { }
    }
    public bool IsNewRefId
    {
      get { return isNewId; }
      private set { }
    }
  }
  /// <summary>
  /// Status info that also carries a reference-image id, exposed as a key combined with the id
  /// prefix.
  /// </summary>
  [DataContract(Name = "HundredProcInspectionStatusInfo")]
  public class HundredProcInspectionStatusInfo : InspectionProtStatusInfo
  {
    [DataMember(IsRequired = false)]
    protected string refImgId;
    [DataMember(IsRequired = true)]
    private string idPrefix;

    protected HundredProcInspectionStatusInfo() : 
      base()
    {
      // An empty prefix until CompleteAndCalcAbsPosition supplies the real one.
      this.idPrefix = "";
      this.refImgId = "";
    }
    [DataMember]
    public string RefImgId
    {
      // A null or empty id gives null instead of a key built from an empty id.
      get { return ((refImgId != null) && (refImgId != "")) ? SeveralProtocolsKeyManagement.SevProtsKey(idPrefix, refImgId) : null; }
      private set { }
    }
    #region internal Create Interface
    internal void CompleteAndCalcAbsPosition(string idPre, InspectionProtStatusInfo followUp, ReelProtocolPositionAccessData posAccess, CutPositions cutPosList)
    {
      // The base completion runs first; the prefix is stored afterwards, so RefImgId uses the
      // empty prefix until this call returns.
      CompleteAndCalcAbsPosition(followUp, posAccess, cutPosList);
      this.idPrefix = idPre;
    }
    #endregion
    #region Splices
    internal override void AssignSplices(SplicesProtocol splices)
    {
      // Splices are attached only when the status is not noInspect. The int casts allow comparing
      // across the two enum types.
      if((int)status != (int)InspStatusType.noInspect)
        base.AssignSplices(splices);
    }
    #endregion
  }
}
