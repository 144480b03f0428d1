using System;
using System.Collections.Generic;
using System.Linq;

using SyraTro.Reel;
using System.Windows;

namespace SyraTro.Placement
{
    /// <summary>
    /// Multipurpose structure containing an absolute position.
    /// 
    /// This structure can be used as start or end position, but will always save the smaller position as "pos".
    /// In addition it contains the area number information and if this structure is used as an extended area.
    /// </summary>
    internal class DefectLocalisation
    {
        private double pos;                 // smaller position
        private double posEnd;              // larger position
        private Boolean isExtended;         // nextdefinfo is extended over a rectangle
        private Int32 posAreaNb;
        private Int32 posEndAreaNb;
        private Int32 internalIndex;        // additional fine-grained sorting (used in case of same start pos)

        /// <summary>
        /// Constructor to use in case of single defect up to m_endPosin. The larger position is set internally.
        /// </summary>
        /// <param name="newPos">Start or end of rectangle</param>
        /// <param name="nb">Area number</param>
        /// <param name="index">index for fine-grained sorting</param>
        protected DefectLocalisation(double newPos, Int32 nb, Int32 index)
        {
            pos = newPos;
            posAreaNb = nb;
            isExtended = false;
            // A single position is its own end, so PosEnd is always valid and never smaller than
            // Pos.
            posEnd = newPos;
            posEndAreaNb = nb;
            internalIndex = index;
        }

        /// <summary>
        /// Constructor to use in case of an extended defect with pos and posEnd coordinates. The smaller and
        /// larger absolute position is calculated internally.
        /// </summary>
        /// <param name="pos1">relative position within area</param>
        /// <param name="pos2">relative position within area</param>
        /// <param name="nb">area number</param>
        /// <param name="nbEnd">absPos +- rectangle width</param>
        /// <param name="index">index for fine-grained sorting</param>
        protected DefectLocalisation(Double pos1, Double pos2, Int32 nb, Int32 nbEnd, Int32 index)
        {
            // Storing min and max means callers may pass the two positions in either order; pos1 =
            // 12, pos2 = 5 gives Pos = 5 and PosEnd = 12.
            pos = Math.Min(pos1, pos2);
            posEnd = Math.Max(pos1, pos2);
            isExtended = true;
            posAreaNb = nb;
            posEndAreaNb = nbEnd;
            internalIndex = index;
        }

        /// <summary>
        /// Copy constructor
        /// </summary>
        /// <param name="src">Source instance</param>
        protected DefectLocalisation(DefectLocalisation src)
        {
            // A null source leaves all fields at their defaults (0, false) instead of throwing.
            if (src != null)
            {
                pos = src.pos;
                posEnd = src.posEnd;
                isExtended = src.isExtended;
                posAreaNb = src.posAreaNb;
                posEndAreaNb = src.posEndAreaNb;
                internalIndex = src.internalIndex;
            }
        }

        /// <summary>
        /// Smaller position of this defect or the only position that is specified.
        /// </summary>
        public Double Pos
        {
            get { return pos; }
        }

        /// <summary>
        /// Flag that determines whether there is a second position and so an extended area spanned.
        /// </summary>
        public Boolean IsExtended
        {
            get { return isExtended; }
        }

        /// <summary>
        /// If there is a second position specified, this is the larger one.
        /// </summary>
        public Double PosEnd
        {
            get { return posEnd; }
        }

        /// <summary>
        /// Indicates to which area/section the postion belongs.
        /// </summary>
        public Int32 PosAreaNb
        {
            get { return posAreaNb; }
        }

        /// <summary>
        /// Indicates to which area/section the end postion (when spaning an extended area) belongs.
        /// </summary>
        public Int32 PosEndAreaNb
        {
            get { return posEndAreaNb; }
        }

        /// <summary>
        /// Internal index for fine-grained sorting when two absolute positions are equal.
        /// </summary>
        public Int32 InternalIndex
        {
            get { return internalIndex; }
        }

        public void EnsurePos(Double absPos)
        {
            // Only moves the start earlier, never later; for a non-extended entry the end follows
            // so Pos and PosEnd stay equal.
            if (absPos < pos)
            {
                pos = absPos;
                if (!isExtended)
                {
                    posEnd = absPos;
                }
            }
        }
    }

    public class DefectVisInfo : PartVisInfo
    {
        private string imgSrc;
        private string refImgId;
        private double absStart;
        private double absEnd;

        /// <summary>
        /// Constructor to create a defect visualization information (DefectVisInfo) out of PartVisInfo.
        /// </summary>
        /// <param name="img">name of defect icon</param>
        /// <param name="refId">reference to internal vis id</param>
        /// <param name="visInfo">PartVisInfo that contains specifications</param>
        /// <param name="absStartPos">absolute start position of defect</param>
        /// <param name="absEndPos">absolute end position of defect</param>
        public DefectVisInfo(string img, string refId, PartVisInfo visInfo, double absStartPos, double absEndPos)
            : base(visInfo)
        {
            imgSrc = img;
            refImgId = refId;
            absStart = absStartPos;
            absEnd = absEndPos;
        }

        ////////////////////////////
        // PartVisInfo

        public string ImgSrc
        {
            get { return imgSrc; }
        }

        public string RefImgId
        {
            get { return refImgId; }
        }

        /// <summary>
        /// Absolute start position of part visualisation based on defect info.
        /// </summary>
        public double AbsStart
        {
            get { return absStart; }
        }

        /// <summary>
        /// Absolute end position of part visualisation based on defect info.
        /// </summary>
        public double AbsEnd
        {
            get { return absEnd; }
        }

        public PartVisInfo PartDef
        {
            // Gives callers the base-class view of this object; it returns the same instance, not
            // a copy.
            get { return this; }
        }
    }

    /// <summary>
    /// Contains the information to which rectangle (lane or use area) a defect has been binded.
    /// Lane and use area are both stored as id string to enable the connection of HMI and PM service (keys).
    /// The "withinMacu" information is relevant for snaking factor adjustment of visualisation.
    /// </summary>
    public class DefectGroupInfo
    {
        private String groupId;
        private String defectId;
        private String laneId;
        private String useAreaId;
        private Boolean withinMacu;
        private Boolean isMacu;

        public DefectGroupInfo(String group, String defect, String lane, String useArea, Boolean isInMacu = false)
        {
            groupId = group;
            defectId = defect;
            laneId = lane;
            useAreaId = useArea;
            withinMacu = isInMacu;
            // IsMacu is set to false by both constructors and no shown code changes it.
            isMacu = false;
        }

        /// <summary>
        /// Only the group id is known at this point; defect, lane and use area stay null until
        /// filled in later, so readers must allow for nulls.
        /// </summary>
        public DefectGroupInfo(String group)
        {
            groupId = group;
            defectId = null;
            laneId = null;
            useAreaId = null;
            withinMacu = false;
            isMacu = false;
        }

        public String GroupId
        {
            get { return groupId; }
        }

        public String DefectId
        {
            get { return defectId; }
        }

        public String LaneId
        {
            get { return laneId; }
        }

        public String UseAreaId
        {
            get { return useAreaId; }
        }

        public Boolean WithinMacu
        {
            get { return withinMacu; }
        }

        public Boolean IsMacu
        {
            get { return isMacu; }
        }
    }


    public class LaneInfo
    {
        private string _id;
        private int _number;
        private bool _isAccepted;
        /// <summary>
        /// Structure containing the Id, the lane number and information if the lane has been accepted.
        /// 
        /// </summary>
        /// <param name="id">HMI id of lane</param>
        /// <param name="number">lane number (usually 1 - 17)</param>
        /// <param name="isAccepted">Is the lane accepted (no)</param>
        public LaneInfo(string id, int number, bool isAccepted)
        {
            _id = id;
            _number = number;
            _isAccepted = isAccepted;
        }

        public string Id
        {
            get { return _id; }
        }

        public int Number
        {
            get { return _number; }
        }

        public bool IsAccepted
        {
            get { return _isAccepted; }
        }
    }

    /// <summary>
    /// Class needed for sorting according to defect locations during snaking.
    /// (sorting, deciding when a defect should be printed - reasonable position)
    /// </summary>
    internal class NextDefectInfoComparer : IComparer<NextDefectInfo>
    {
        /// <summary>
        /// Comparison of two instances regarding relative position and if provided the absolute start position.
        /// In this way the (min) start position of an extended defect is used for sorting.
        /// In the rest of the time, DefectHandler knows how to deal with both positions anyway. 
        /// </summary>
        /// <param name="pos1">NextDefectInfo instance</param>
        /// <param name="pos2">NextDefectInfo instance</param>
        /// <returns>1 if first instance is "greater" then the second, -1 if it is "smaller" and 0 if equal.</returns>
        /// <remarks>Comparison from ICompare</remarks>
        public int Compare(NextDefectInfo pos1, NextDefectInfo pos2)
        {
            // check area nb compare

            if (pos1.PosAreaNb < pos2.PosAreaNb)
                return -1;
            // Sort order is area number first, then internal index, then position; Pos is compared
            // last, so two entries in the same area with different indices are ordered by index
            // even if their positions differ.
            if (pos1.PosAreaNb > pos2.PosAreaNb)
                return +1;

            // check internal index

            if (pos1.InternalIndex < pos2.InternalIndex)
                return -1;
            if (pos1.InternalIndex > pos2.InternalIndex)
                return +1;

            // check pos values

            if (pos1.Pos < pos2.Pos)
                return -1;
            // Equal area, index and Pos compare as 0, so List.Sort may put such entries in any
            // order.
            if (pos1.Pos > pos2.Pos)
                return +1;

            // positions are the same

            return 0;
        }
    }

    /// <summary>
    /// Instance of defect with positions, affected lanes and use areas, visualisation information
    /// and internal information needed for snaking, sorting, etc.
    /// </summary>
    internal class NextDefectInfo : DefectLocalisation
    {
        private enum HandleStatus { init, skipped, skippedForVis, stoppedAt, handled };

        private String id;                      // Auto-generated ID for internal visualisation purposes
        // "-OldYCoord" or "-NewYCoord" added depending on the thread adjustment

        private List<DefectVisInfo> visInfo;    // defect information for all possible icons of a defect
        private List<DefectGroupInfo> affectedGroups;   // lanes and use areas the defect has been bonded to

        private HandleStatus status;
        private String useAreaId;

        private Double[] areaPos;               // absolute own positions

        /// <summary>
        /// Constructor to use in case of an extended defect. The smaller and larger position is set internally.
        /// </summary>
        /// <param name="pos1"></param>
        /// <param name="pos2"></param>
        /// <param name="areaNb"></param>
        /// <param name="endPosAreaNb"></param>
        /// <param name="index"></param>
        public NextDefectInfo(Double pos1, Double pos2, Int32 areaNb, Int32 endPosAreaNb, Int32 index):
                base(pos1, pos2, areaNb, endPosAreaNb, index)
        {
            // Every construction takes a fresh id from the shared counter, including search areas,
            // so building temporary instances uses up ids.
            id = DefVisInfoIdGenerator.Next();
            visInfo = new List<DefectVisInfo>();
            affectedGroups = new List<DefectGroupInfo>();

            status = HandleStatus.init;

            useAreaId = null;
            // Only the search-area constructor fills AreaPos; for defects it stays null, so
            // readers must check before indexing.
            areaPos = null;
        }

        /// <summary>
        /// Constructor to use for search areas with all information (thread &amp; id)
        /// </summary>
        /// <param name="areaNb">number of area</param>
        /// <param name="position">position</param>
        /// <param name="index">index</param>
        public NextDefectInfo(Int32 areaNb, Double position, Int32 index)
            : this("", areaNb, position, position, index)
        {
        }

        /// <summary>
        /// Constructor to use for search areas with all information (thread &amp; id)
        /// </summary>
        /// <param name="areaId">id of area</param>
        /// <param name="areaNb">number of area</param>
        /// <param name="areaStart">start point of area</param>
        /// <param name="areaEnd">end point of arear</param>
        /// <param name="index">index</param>
        public NextDefectInfo(String areaId, Int32 areaNb, Double areaStart, Double areaEnd, Int32 index)
            : base((areaStart + areaEnd) / 2, areaNb, index)
        {
            id = DefVisInfoIdGenerator.Next();
            visInfo = new List<DefectVisInfo>();
            affectedGroups = new List<DefectGroupInfo>();

            status = HandleStatus.init;

            useAreaId = areaId;

            areaPos = new Double[2];
            areaPos[0] = areaStart;
            areaPos[1] = areaEnd;
        }

        /// <summary>
        /// Auto-generated ID for internal visualisation purposes
        /// "-OldYCoord" or "-NewYCoord" added depending on the thread adjustment
        /// </summary>
        public String Id
        {
            get { return id; }
        }

        public List<DefectVisInfo> VisInfo
        {
            get { return visInfo; }
        }

        public List<DefectGroupInfo> AffectedGroups
        {
            get { return affectedGroups; }
        }

        public Boolean IsSkipped
        {
            // skippedForVis counts as skipped too, so IsSkipped is true for both states while
            // IsSkippedForVis picks out only the second.
            get { return status == HandleStatus.skipped || status == HandleStatus.skippedForVis; }
        }

        public void SetSkipped()
        {
            status=HandleStatus.skipped;
        }

        public Boolean IsSkippedForVis
        {
            get { return status == HandleStatus.skippedForVis; }
        }

        public void SetSkippedForVis()
        {
            status = HandleStatus.skippedForVis;
        }

        public Boolean IsInit
        {
            get { return status == HandleStatus.init; }
        }

        public void ResetStatus()
        {
            status = HandleStatus.init;
        }

        public Boolean IsHandled
        {
            get { return status == HandleStatus.handled; }
        }

        public void SetHandled()
        {
            status = HandleStatus.handled;
        }

        public void SetStoppedAt()
        {
            // No shown member reads stoppedAt back; after this call, every Is... query returns
            // false.
            status = HandleStatus.stoppedAt;
        }

        public String UseAreaId
        {
            get { return useAreaId; }
        }

        /// <summary>
        /// Own absolute starting (0) and ending (1) position.
        /// </summary>
        public Double[] AreaPos
        {
            get { return areaPos; }
        }

        /// <summary>
        /// Adds affected lanes and use areas to a defect info instance
        /// </summary>
        /// <param name="addGroup">List of DefectGroupInfo to add</param>
        public void AddAffDefects(List<DefectGroupInfo> addGroup)
        {
            // A null or empty list is ignored without error; entries are appended as they are,
            // with no duplicate check.
            if (addGroup != null)
            {
                if (addGroup.Count > 0) 
                {
                    affectedGroups.AddRange(addGroup);
                }
            }
        }

        /// <summary>
        /// Adds group info with all given attributes. For use area defects the data will be incomplete
        /// at first, because many attributes cannot be defined before snaking has been taken care of.
        /// </summary>
        /// <param name="groupId">Id of the group that is added</param>
        public void AddAffGroupsInfo(String groupId)
        {
            affectedGroups.Add(new DefectGroupInfo(groupId));
        }

        /// <summary>
        /// Adds visualisation information to defect (DefectVisInfo instance).
        /// </summary>
        /// <param name="vis">Vis information to add</param>
        public void AddDefVisInfo(List<DefectVisInfo> vis)
        {
            if (vis != null)
            {
                if (vis.Count > 0) 
                {
                    visInfo.AddRange(vis);
                }
            }
        }
    }

    internal class UseAreasToLanesData
    {
        /// <summary>
        /// Calculates whether a lane and use area are inside the machine or in this way indicates that they
        /// can be associated to each other.
        /// </summary>
        /// <param name="lane">Lane to check</param>
        /// <param name="useArea">UseArea to check</param>
        /// <returns>True if both are inside the reel and there is at least one match</returns>
        internal static Boolean AssignedToEachOther(LaneDefData lane, UseAreaDefData useArea)
        {
            // calculate intersection
            Rect isect = IntersectionRect(lane, useArea);

            // Any non-empty intersection counts as an assignment; IntersectionRect already turns
            // slivers narrower than 1 into Empty.
            return isect != Rect.Empty;
        }

        /// <summary>
        /// Returns the intersection rect of lane and useArea. If one of than is null,
        /// the value the other rect is returned (explains parameter "empty").
        /// If coordinates are off and no intersection area can be found, the empty 
        /// rect is returned.
        /// </summary>
        /// <param name="lane">Lane of reel</param>
        /// <param name="useArea">Use area of reel</param>
        /// <returns>Empty rect if there is no intersection</returns>
        internal static Rect IntersectionRect(LaneDefData lane, UseAreaDefData useArea)
        {
            // With both arguments null the result stays Empty; with only one given, that one's
            // rectangle is returned unchanged.
            Rect retval = Rect.Empty;

            // helper to simplify the following lines
            if (lane!=null)
                retval = lane.FullRect_LeftUpperOrigin;

            // check and intersect
            if (useArea != null)
                retval.Intersect(useArea.Section_LeftUpperOrigin());

            // A width below 1 is treated as no overlap, so rectangles that only touch at an edge
            // (width 0) are not assigned to each other.
            if (retval != Rect.Empty && retval.Width >= 1)
            {
                return retval;
            }
            else
            {
                return Rect.Empty;
            }
        }
    }
}
