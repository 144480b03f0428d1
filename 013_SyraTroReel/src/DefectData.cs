using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Windows;

namespace SyraTro.Reel
{
  [DataContract]
  public class DefectData : SectionFormatDateTime
  {
    /// <summary>
    /// Display priority of a defect in the roll map, 0 first; not relevant defects draw with the first.
    /// </summary>
    public enum ShowInfoDefectLevel : byte { Priority0, Priority1, Priority2, Priority3, Priority4, NotRelevant = Priority0 }

    /// <summary>
    /// Locations of the defect in the format
    /// </summary>
    [DataMember]
    protected PolygonInFormatAllData locDetails;
    /// <summary>
    /// Position info of the defect in the reel (Extern System)
    /// </summary>
    [DataMember]
    protected AbsPositionLengthUnit absPosInfoFromExtern;
    /// <summary>
    /// class of the defect and is detection confidence
    /// </summary>
    [DataMember]
    protected DefectClassData classInfo;
    /// <summary>
    /// image clip information of the defect
    /// which images are available and where exact is the defect in each image
    /// </summary>
    [DataMember]
    protected ImageClipData imageInfo;
    /// <summary>
    /// status information of the defect for the defect handling within the editors
    /// </summary>
    [DataMember]
    protected DefectEditData editInfo;
    [DataMember]
    protected DefectWinderData winderInfo;
    /// <summary>
    /// Assignment of the defect to the inspection lanes
    /// </summary>
    [DataMember]
    private LaneAssignData laneAssign;
    /// <summary>
    /// Assignment of the defect to the inspection sub protocols
    /// </summary>
    [DataMember]
    private SubProtocolAssignData subProtAssign;
    /// <summary>
    /// Assignment of the defect to the use areas for editors
    /// </summary>
    [DataMember]
    private UseAssignData editUseAssign;
    /// <summary>
    /// Assignment of the defect to the use areas for the rewinder
    /// </summary>
    [DataMember]
    private UseAssignData winderUseAssign;
    /// <summary>
    /// the reference image id
    /// like the defect instance class, images are not shared for main 
    /// data - because filters, that can detect dependent on adjacent format, are disabled
    /// This current usage restriction must be avoided with an optimized image database
    /// cross format information could exist then to support cross format filters
    /// </summary>
    [DataMember]
    private string refImgId;

    protected DefectData()
    {
      locDetails = null;
      laneAssign = null;
      editUseAssign = null;
      winderUseAssign = null;
      subProtAssign = null;
      refImgId = null;
    }
    /// <summary>
    /// copying c'tor (has no own data)
    /// </summary>
    /// <param name="src">source object</param>
    internal DefectData(DefectData src)
    {
      // The copy shares every member object with src rather than cloning it, so changes to those
      // objects show in both copies. A null src leaves all fields at their defaults.
      if (src != null)
      {
        this.link(src);
        locDetails = src.locDetails;
        absPosInfoFromExtern = src.absPosInfoFromExtern;
        classInfo = src.classInfo;
        imageInfo = src.imageInfo;
        editInfo = src.editInfo;
        winderInfo = src.winderInfo;
        laneAssign = src.laneAssign;
        subProtAssign = src.subProtAssign;
        editUseAssign = src.editUseAssign;
        winderUseAssign = src.winderUseAssign;
        refImgId = src.refImgId;
      }
    }

    [DataMember]
    public double AbsPosInfoFromExtern
    {
      get
      {
        // Without an external position this reports 0.0, which cannot be told apart from a real
        // position of 0.
        if (absPosInfoFromExtern != null)
        {
          return absPosInfoFromExtern.AbsPos;
        }
        return 0.0;
      }
      // The empty setter only lets the property be a DataMember. Deserialized values are dropped,
      // and the getter always reads the backing field.
      private set { }
    }
    [DataMember]
    public DefectClassData ClassInfo
    {
      get
      {
        return classInfo;
      }
      private set
      { }
    }
    [DataMember]
    public ImageClipData ImageInfo
    {
      get
      {
        return imageInfo;
      }
      private set
      { }
    }
    [DataMember]
    public string RefImgId
    {
      get
      {
        return refImgId;
      }
      private set
      { }
    }

    /// <summary>
    /// calculation of the location with respect to the formatting direction
    /// </summary>
    /// <param name="area">potential area of interest</param>
    /// <returns>location and empty if no intersection with given area</returns>
    public Rect Section_UpperLeftOrigin(Rect area)
    {
      // A detailed location intersects its polygons with the area. Without details the whole
      // section rectangle is used instead.
      if (locDetails != null)
      {
        return locDetails.Intersect(area);
      }
      return Rect.Intersect(Section_UpperLeftOrigin(), area);
    }
    /// <summary>
    /// Visual information for display including the image and the location
    /// not in bounds of the image are zeroed
    /// </summary>
    /// <param name="areaSect">area in the format where the rectangle should be located</param>
    /// <returns>null if no image info</returns>
    /// <example>
    /// Visual per instance must not cover a larger rectangle than the size of a threshold Data "Width or Height"
    /// </example>
    public PartVisInfo Visual(Rect areaSect)
    {
      if (ImageInfo != null)
      {
        // The detailed polygons give a tighter image part than the plain section rectangle.
        if (locDetails != null)
        {
          return ImageInfo.ImgIntersectPart(locDetails, areaSect);
        }
        else
        {
          return ImageInfo.ImgIntersectPart(Section_UpperLeftOrigin(), areaSect);
        }
      }
      return null;
    }

    /// <summary>
    /// Visual information for display including the image and the location
    /// not in bounds of the image are zeroed
    /// </summary>
    /// <returns>null if no image info</returns>
    /// <example>
    /// Works for not localized defects
    /// in case of defect localization detail the visual info is more detailed
    /// and location information no longer belongs to the defect, and so no longer required
    /// </example>
    public PartVisInfo FormatVisual()
    {
      if (ImageInfo != null)
      {
        if (locDetails != null)
        {
          return ImageInfo.FormatImgIntersectPart(locDetails);
        }
        return ImageInfo.FormatImgIntersectPart(Section_UpperLeftOrigin());
      }
      return null;
    }
    /// <summary>
    /// determine status for the handling in the editors
    /// </summary>
    /// <param name="laneId">Lane identifier</param>
    /// <returns>status type</returns>
    public DefectStatusType Status(string laneId)
    {
      if (editInfo != null)
      {
        return editInfo.GetStatus(laneId);
      }
      // Without edit data, the default status stands for every lane the defect belongs to. Lanes
      // it does not belong to get "undef".
      if ((laneId == null) || (laneId == "") || AssignedTo(laneId))
      {
        return DefectEditEntry.DefaultStatus;
      }
      return DefectStatusType.undef;
    }

    /// <summary>
    /// determine status (unification) for a specific (known) lane
    /// </summary>
    /// <param name="laneId">Lane identifier</param>
    /// <returns>status type</returns>
    private DefectWinderStatusType determineStatusForLane(string laneId)
    {
      DefectWinderStatusType result = DefectWinderStatusType.undef;
      if (laneAssign != null)
      {
        if (laneAssign.ContainsKey(laneId))
        {
          if (laneAssign[laneId].Any())
          {
            // Only called from WinderStatus after winderInfo was checked for null, so winderInfo
            // is never null here. The first use-area id of the lane sets the status; any later id
            // with a different status makes the whole lane "mixed".
            result = winderInfo.GetStatus(laneAssign[laneId][0]);
            for (int i = 1; i < laneAssign[laneId].Count; i++)
            {
              if (result != winderInfo.GetStatus(laneAssign[laneId][i]))
              {
                result = DefectWinderStatusType.mixed;
                break;
              }
            }
          }
        }
      }
      return result;
    }
    /// <summary>
    /// determine status for rewinder handling
    /// </summary>
    /// <param name="laneId">the lane id</param>
    /// <returns>the status</returns>
    /// <example>
    /// For a defect without any lane assignment and without lane pattern the result is "undef"
    /// the overall status is never "undef" (if determinable) 
    /// </example>
    internal DefectWinderStatusType WinderStatus(string laneId)
    {
      if (winderInfo != null)
      {
        DefectWinderStatusType result = DefectWinderStatusType.undef;
        // With no lane given and at least one lane assigned, the statuses of all lanes are folded
        // together: equal statuses keep that value, any difference gives "mixed". For example,
        // lanes A=cut and B=cut give cut, while A=cut and B=skiped give mixed.
        if ((laneAssign != null) && (laneAssign.Any()) && ((laneId == null) || (laneId == "")))
        {
          KeyValuePair<string, List<string>> entry = laneAssign.ElementAt(0);
          result = determineStatusForLane(entry.Key);
          for (int i = 1; i < laneAssign.Count(); i++)
          {
            DefectWinderStatusType tmpRes = result;
            entry = laneAssign.ElementAt(i);
            if (tmpRes != determineStatusForLane(entry.Key))
            {
              result = DefectWinderStatusType.mixed;
              break;
            }
          }
        }
        else
        {
          // A named lane that is not in laneAssign, or has an empty id list, gives "undef".
          result = determineStatusForLane(laneId);
        }
        return result;
      }
      // Without winder data, an empty lane id or any kind of assignment to the id gives the
      // default winder status. Only ids the defect is not assigned to give "undef".
      if ((laneId == null) || (laneId == "") || AssignedTo(laneId))
      {
        return DefectWinderEntry.DefaultStatus;
      }
      return DefectWinderStatusType.undef;
    }

    /// <summary>
    /// determines based on the class information
    /// </summary>
    /// <param name="levelClass">value of level class</param>
    /// <returns>result with respect to lower or equal level class value</returns>
    internal bool HasLevel(ushort levelClass)
    {
      // Without class info the defect matches every level. With class info, only an exact level
      // match counts.
      if (classInfo != null)
      {
        return (classInfo.LevelClass == levelClass);
      }
      return true;
    }
    /// <summary>
    /// Initiates the calculation of the defect position in the reel/winder coordinates
    /// </summary>
    /// <param name="posAccess">position access service</param>
    /// <param name="cutPosList">list of fix knife cut positions</param>
    /// <example>
    /// additonally the positions in the section rectangles, that are visualized are calculated
    /// </example>
    internal void calcAbsPosAssigns(ReelProtocolPositionAccessData posAccess, CutPositions cutPosList)
    {
      // The section's own absolute position is completed first. The details, external position,
      // image and winder positions are completed afterwards with the same position access and cut
      // list.
      CompleteAndCalcAbsPosition(posAccess, cutPosList);
      if (locDetails != null)
      {
        locDetails.CompleteCoordinates(posAccess);
      }
      if (absPosInfoFromExtern != null)
      {
        absPosInfoFromExtern.CompleteAbsPosCoordinates(posAccess, cutPosList);
      }
      if (imageInfo != null)
      {
        imageInfo.CompleteCoordinatesInfo(posAccess);
      }
      if (winderInfo != null)
      {
        winderInfo.CompleteAbsPositions(posAccess, cutPosList);
      }
    }

    /// <summary>
    /// start update after cut
    /// </summary>
    /// <param name="cutPosList">the knife cut positions</param>
    internal void UpdateAbsPositions(CutPositions cutPosList)
    {
      // After a cut only the absolute positions are recalculated. The format coordinates of the
      // details and image stay as they were.
      UpdateAbsPosition(cutPosList);
      if (absPosInfoFromExtern != null)
      {
        absPosInfoFromExtern.ReCalcAbsPosCoordinates(cutPosList);
      }
      if (winderInfo != null)
      {
        winderInfo.UpdateAbsPositions(cutPosList);
      }
    }

    /// <summary>
    /// assign the reference image id to the defect
    /// </summary>
    /// <param name="protocol">the inspection protocol</param>
    internal void calcRefImgAssign(HundredProcInspectionStatusProtocol protocol)
    {
      if (protocol != null)
      {
        // refImgId is set through the out parameter even when the lookup fails. It is only passed
        // on to the image clip info when the lookup succeeds.
        if (protocol.GetRefImgId(FormatNb, out refImgId))
        {
          if (imageInfo != null)
          {
            imageInfo.AssignRefImgId(refImgId);
          }
        }
      }
    }

    /// <summary>
    /// assign defect to lanes
    /// </summary>
    /// <param name="currLaneDef">the lane definition</param>
    internal void CalcLaneAssigns(LanesData currLaneDef)
    {
      if (currLaneDef != null)
      {
        // The lane assignment is replaced even when the defect is not valid. An invalid defect is
        // then left with an empty assignment rather than the previous one.
        laneAssign = new LaneAssignData();
        if (IsValid())
        {
          if (locDetails != null)
          {
            // Each polygon of a detailed location is assigned on its own, so one defect can fall
            // into several lanes.
            foreach (PolygonInFormat poly in locDetails.AllPolys)
            {
              currLaneDef.calcAssignToSection(poly.Section_LeftUpperOrigin(), laneAssign);
            }
          }
          else
          {
            currLaneDef.calcAssignToSection(Section_UpperLeftOrigin(), laneAssign);
          }
        }
      }
    }

    /// <summary>
    /// assign defect to sub protocols for the reporter
    /// </summary>
    /// <param name="allSubProts">the sub protocol data</param>
    internal void CalcSubProtAssigns(SubProtocolSet allSubProts)
    {
      if (allSubProts != null)
      {
        if (IsValid())
        {
          double relCoversageRate;
          allSubProts.calcAssignToFormatSection(this, out subProtAssign, out relCoversageRate);
        }
      }
    }

    /// <summary>
    /// calculate the assignment of the defect to the use areas in focus of the editors
    /// </summary>
    /// <param name="allUses">the use area identifiers and definitions (format based)</param>
    internal void CalcEditUseAreaAssigns(UseAreasData allUses)
    {
      if (allUses != null)
      {
        if (IsValid())
        {
          // Unlike the lane assignment, the use-area assignment is only replaced for a valid
          // defect. An invalid defect keeps whatever assignment it had before.
          editUseAssign = new UseAssignData();
          if (locDetails != null)
          {
            foreach (PolygonInFormat poly in locDetails.AllPolys)
            {
              allUses.calcAssignToSection(poly.Section_LeftUpperOrigin(), editUseAssign);
            }
          }
          else
          {
            allUses.calcAssignToSection(Section_UpperLeftOrigin(), editUseAssign);
          }
        }
      }
    }

    /// <summary>
    /// calculate the assignment of the defect to the use areas in focus of the rewinders
    /// </summary>
    /// <param name="allUses">the use area identifiers and definitions (format based)</param>
    internal void CalcWinderUseAreaAssigns(UseAreasData allUses)
    {
      if (allUses != null)
      {
        if (IsValid())
        {
          winderUseAssign = new UseAssignData();
          if (locDetails != null)
          {
            foreach (PolygonInFormat poly in locDetails.AllPolys)
            {
              allUses.calcAssignToSection(poly.Section_LeftUpperOrigin(), winderUseAssign);
            }
          }
          else
          {
            allUses.calcAssignToSection(Section_UpperLeftOrigin(), winderUseAssign);
          }
        }
      }
    }

    /// <summary>
    /// update the defect with the class information containing the instance
    /// </summary>
    /// <param name="currDefectLevelClassDef">class definition</param>
    internal void calcDefectLevelClassAssigns(DefectLevelClassData currDefectLevelClassDef)
    {
      if (classInfo != null)
      {
        classInfo.assignLevelClass(currDefectLevelClassDef);
      }
    }

    /// <summary>
    /// update the defect with the class sensitivity set
    /// </summary>
    /// <param name="sensSets">the sets</param>
    internal void calcSensSetAssign(InspectionSensitivitySets sensSets)
    {
      if (classInfo != null)
      {
        classInfo.assignSensitivitySet(sensSets);
      }
    }
    /// <summary>
    /// determine there are any information about an assignment
    /// </summary>
    /// <param name="id">lane name</param>
    /// <returns>result of lookup</returns>
    /// <remarks>
    /// for internal EQ14 classification filter called with id == "" 
    /// to avoid the adding of the result to any (too many) lanes
    /// </remarks>
    public bool AssignedTo(string id)
    {
      // An empty or null id counts as assigned to everything, so callers that pass "" always get
      // true.
      if ((id == null) || (id == ""))
      { //for internal usage
        return true;
      }
      if (laneAssign != null)
      {
        if (laneAssign.ContainsKey(id))
        {
          return true;
        }
      }
      // The id is also matched against the use-area ids listed under each lane, not only against
      // the lane keys.
      if (laneAssign != null)
      {
        foreach (List<string> value in laneAssign.Values)
        {
          if (value != null)
          {
            foreach (string candidat in value)
            {
              if (candidat == id)
              {
                return true;
              }
            }
          }
        }
      }
      // After lanes, the editor and rewinder use areas and the sub protocols are checked. A hit in
      // any of them counts as an assignment.
      if (editUseAssign != null) {
        if (editUseAssign.Contains(id)) {
          return true;
        }
      }
      if (winderUseAssign != null) {
        if (winderUseAssign.Contains(id)) {
          return true;
        }
      }
      if (subProtAssign != null)
      {
        if (subProtAssign.ContainsKey(id))
        {
          return true;
        }
      }
      return false;
    }

    /// <summary>
    /// create report element
    /// </summary>
    /// <returns>made element (idByMachine is empty)</returns>
    internal virtual ReportElement GetReportElem()
    {
      // Only derived types can build a report element. Calling this on a type that does not
      // override it always throws.
      throw new ReelDataException("call is invalid on type " + GetType().Name);
    }

    /// <summary>
    /// status type for within editor handling
    /// </summary>
    /// <remarks>
    /// similar as DataTypes::EnumTypes::DefectStatus
    /// </remarks>
    public enum DefectStatusType
    {
      nonrelevant,
      relevant,
      maculature,
      /// <summary>
      /// Set when an internal filter, not a user, marks the defect as not relevant.
      /// </summary>
      nonrelevantbyfilter, //when an internal filter causes it
      undef,
      creation, other, confirmed, desired, inspection, StatusInvalid,
      DefectStatusEnabled, DefectStatusDisabled, Qualified, check, eAccepted, normal,
      OpeDeleted, OpeReinsp,
      ACQUIRED = creation, USER_DETECTED = confirmed,
      NonRelevant = nonrelevant, NotRelevant = nonrelevant, Relevant = relevant,
    };
    /// <summary>
    /// status type for within winder handling
    /// </summary>
    public enum DefectWinderStatusType
    {
      init,
      skiped,
      handled,
      inmacucut,
      cut,
      undef,
      DLFE, DLSK, LE, EL, PBR, WA, retained, mixed, StatusPartiallyCut, fakelyMaculated, StatusInvalid,
      MANUAL_SKIP, NONE, confirmed,
      HANDLED = handled, StatusCut = cut,
    };
    /// <summary>
    /// The defect status that counts as valid for the defect areas: a defect as the inspection
    /// created it, not edited since (DefectEditEntry.DefaultStatus).
    /// </summary>
    public static class EdgeStatus { public const DefectStatusType VALID = DefectStatusType.creation; }
    /// <summary>
    /// The defect status the winder has to look at: not reviewed yet, i.e. as created.
    /// </summary>
    public static class DefectVirtualStatusType { public const DefectStatusType TO_BE_REVIEWED = DefectStatusType.creation; }
    /// <summary>
    /// Winder statuses: suppressed is skipped by the winder, taken is handled by it.
    /// </summary>
    public static class ProcessStatus
    {
      public const DefectWinderStatusType SUPPRESSED = DefectWinderStatusType.skiped;
      public const DefectWinderStatusType TAKEN = DefectWinderStatusType.handled;
    }

  }
  [DataContract]
  class DefClassStat
  {
    public uint nbOcc;
    public double maxMag;
    public DefClassStat()
    {
      nbOcc = 0;
      maxMag = 0.0;
    }
  }

  [DataContract]
  public class DefectGroupDataByUseArea
  {
    /// <summary>
    /// Winder statuses a group is compared with.
    /// </summary>
    public static class TStatus
    {
      public const DefectData.DefectWinderStatusType confirmed = DefectData.DefectWinderStatusType.confirmed;
    }

    /// <summary>
    /// for all view types and use areas the same groups are generated
    /// </summary>
    [DataMember]
    private DefectGroupData baseGroup;
    /// <summary>
    /// use area id
    /// </summary>
    [DataMember]
    private string useAreaId;
    /// <summary>
    /// visible use area section
    /// </summary>
    [DataMember]
    private Rect visRect;
    /// <summary>
    /// the list name depends to the use area
    /// </summary>
    [DataMember]
    private List<DefectData> defectsList;
    /// <summary>
    /// the left most value as recalculated (that the section definition do not denote)
    /// </summary>
    [DataMember]
    private double leftCoord;
    /// <summary>
    /// the right most value as recalculated 
    /// </summary>
    [DataMember]
    private double rightCoord;

    internal DefectGroupDataByUseArea(DefectGroupData group, string id, Rect area)
    {
      baseGroup = group;
      useAreaId = id;
      visRect = area;
      // The defect list comes from the base group per use area and may be null. In that case Left
      // and Right stay 0.
      defectsList = baseGroup.Defects(useAreaId);
      if (defectsList != null)
      {
        // These start values are only replaced by defects whose location meets visRect. If none
        // does, Left stays Double.MaxValue and Right stays Double.MinValue, so Left > Right marks
        // an empty extent.
        leftCoord = Double.MaxValue;
        rightCoord = Double.MinValue;
        foreach (DefectData def in defectsList)
        {
          Rect locSectView = def.Section_UpperLeftOrigin(visRect);
          // Defects outside the visible rectangle give Rect.Empty and do not widen the extent.
          if (locSectView != Rect.Empty)
          {
            // For example, visible parts spanning 10..30 and 25..50 give Left 10 and Right 50.
            leftCoord = Math.Min(leftCoord, locSectView.Left);
            rightCoord = Math.Max(rightCoord, locSectView.Right);
          }
        }
      }
    }
    [DataMember]
    public Rect VisRect
    {
      get { return visRect; }
      private set { }
    }
    [DataMember]
    public List<DefectData> DefectsList
    {
      get { return defectsList; }
      private set { }
    }
    /// <summary>
    /// Status, winder status, level, class and positions are not stored here. They are evaluated
    /// from the base group on every read, using the use-area id.
    /// </summary>
    [DataMember]
    public DefectData.DefectStatusType Status
    {
      get
      {
        return baseGroup.Status(useAreaId);
      }
      private set
      { }
    }
    [DataMember]
    public DefectData.DefectWinderStatusType WinderStatus
    {
      get
      {
        return baseGroup.WinderStatus(useAreaId);
      }
      private set
      { }
    }
    [DataMember]
    public double Left
    {
      get
      {
        return leftCoord;
      }
      private set
      { }
    }
    [DataMember]
    public double Right
    {
      get
      {
        return rightCoord;
      }
      private set
      { }
    }
    [DataMember]
    public ushort Level
    {
      get
      {
        return baseGroup.HighestClassLevel(useAreaId);
      }
      private set { }
    }
    [DataMember]
    public string MajorityClass
    {
      get
      {
        return baseGroup.MajorityClass(useAreaId);
      }
      private set { }
    }
    [DataMember]
    public double AbsStart
    {
      get
      {
        return baseGroup.AbsStart(useAreaId);
      }
      private set { }
    }
    [DataMember]
    public double AbsEnd
    {
      get
      {
        return baseGroup.AbsEnd(useAreaId);
      }
      private set { }
    }
  }
}
