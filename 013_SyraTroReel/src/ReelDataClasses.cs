/*
 * Holds reel positional data: measurement areas with their detail lists, per-lane access states,
 * single measurement details, defect areas, measurements at a fixed position, and status areas.
 * Most of the area types derive from RangeAtFixPos, and their constructors pass positions, cuts
 * and lanes to its base constructors. LaneAccess and MeasDetailData are plain value holders. Three
 * comparers sort items by ascending StartPos. DefectAreaData, MeasAtFixPos and StatusAreaData are
 * DataContract types: private fields marked DataMember carry the values, and properties marked
 * DataMember expose them with empty private setters.
 */
namespace SyraTro.Reel
{
    using System.Collections.Generic;
    using System.Collections;
    using System.Linq;
    using System;
    using System.Runtime.Serialization;
    using System.Windows;

    public class MeasAreaDetailsPosComparer : IComparer<MeasAreaDetailsData>
    {
        /// <summary>
        /// Orders by StartPos alone, so two areas starting at the same position compare equal
        /// whatever their end. For example, 2.5 against 4.0 gives -1. If either StartPos is NaN,
        /// both tests are false and the result is 0. A null argument throws NullReferenceException.
        /// </summary>
        public int Compare(MeasAreaDetailsData pos1, MeasAreaDetailsData pos2)
        {
            if (pos1.StartPos < pos2.StartPos)
                return -1;
            else if (pos1.StartPos > pos2.StartPos)
                return 1;
            else
                return 0;
        }
    }

    public class MeasAreaDetailsData : RangeAtFixPos
    {
        /// <summary>
        /// Keeps the caller's list reference without copying it.
        /// </summary>
        private List<MeasDetailData> measDetails;

        public MeasAreaDetailsData(RangeAtFixPos start, RangeAtFixPos end, List<MeasDetailData> measList)
            : base(start, end)
        {
            // Later changes to the caller's list show up through MeasDetails, and changes through
            // MeasDetails reach the caller's list.
            measDetails = measList;
        }

        public List<MeasDetailData> MeasDetails()
        {
            return measDetails;
        }
    }

    public class LaneAccess
    {
        /// <summary>
        /// Holds a lowercase group and an upper-case LAS_ group of values. Code that switches on
        /// this enum must handle both groups.
        /// </summary>
        public enum LAccessStatus
        {
            relevant, nonrelevant, outOfRange, laneRejected, undef,
            LAS_ACCESS, LAS_NO_DETECTION, LAS_NO_ACCESS, LAS_NOT_DEFINED
        };

        private string laneId;
        private LAccessStatus laneAccessStatus;

        /// <summary>
        /// Both fields are set only here and have no setters, so an instance is fixed once built.
        /// </summary>
        public LaneAccess(string newlaneId, LAccessStatus newStatus)
        {
            laneId = newlaneId;
            laneAccessStatus = newStatus;
        }

        public string LaneId()
        {
            return laneId;
        }

        public LAccessStatus LaneAccessStatus()
        {
            return laneAccessStatus;
        }
    }
    /// <summary>
    /// Holds one measurement detail with two position pairs. start and end belong to the detail
    /// itself, while imgSrcAbsStartPos and imgSrcAbsEndPos belong to its image source. The start
    /// and end times are stored as strings, unparsed.
    /// </summary>
    public class MeasDetailData
    {
        private string id;
        private DefectTypes type;
        private bool isError;
        private double start, end;
        /// <summary>
        /// The lane list is kept by reference, as passed in, and LanePattern returns that same
        /// list.
        /// </summary>
        private List<LaneAccess> lanePattern;
        private string imgSrc;
        private Rect imgCoords;
        private double imgSrcAbsStartPos, imgSrcAbsEndPos;
        private string startTime, endTime;

        public MeasDetailData(string newId, DefectTypes newType, bool isFail, double newStart, double newEnd, List<LaneAccess> newLanePattern,
            string newImgSrc, Rect newImgCoords, double imgStartPos, double imgEndPos, string sTime, string eTime)
        {
            // Each constructor argument is assigned to its field in declaration order. A swapped
            // argument at a call site, such as newStart and newEnd, would not be detected.
            id = newId; type = newType; isError = isFail; start = newStart; end = newEnd;
            lanePattern = newLanePattern; imgSrc = newImgSrc; imgCoords = newImgCoords;
            imgSrcAbsStartPos = imgStartPos; imgSrcAbsEndPos = imgEndPos;
            startTime = sTime; endTime = eTime;
        }

        public double Start()
        {
            return start;
        }

        public string StartTime()
        {
            return startTime;
        }

        public double End()
        {
            return end;
        }

        public string EndTime()
        {
            return endTime;
        }

        public string Id()
        {
            return id;
        }

        public DefectTypes Type()
        {
            return type;
        }

        public string ImgSrc()
        {
            return imgSrc;
        }

        public Rect ImgCoords()
        {
            return imgCoords;
        }

        public double ImgStartPos()
        {
            return imgSrcAbsStartPos;
        }

        public double ImgEndPos()
        {
            return imgSrcAbsEndPos;
        }

        public bool IsError()
        {
            return isError;
        }

        public List<LaneAccess> LanePattern()
        {
            return lanePattern;
        }
    }

    public class DefectAreaDataPosComparer : IComparer<DefectAreaData>
    {
        /// <summary>
        /// Compares by StartPos only and returns 0 for equal starts or a NaN operand. List.Sort is
        /// unstable, so defect areas sharing a start can end up in any order.
        /// </summary>
        public int Compare(DefectAreaData pos1, DefectAreaData pos2)
        {
            if (pos1.StartPos < pos2.StartPos)
                return -1;
            else if (pos1.StartPos > pos2.StartPos)
                return 1;
            else
                return 0;
        }
    }

    /// <summary>
    /// Struct for summarizing information about one defect area.
    /// </summary>

    [DataContract]
    public class DefectAreaData : RangeAtFixPos
    {
        /// <summary>
        /// Private fields carry the DataMember attribute, so they are serialized and restored
        /// directly, with no property involved.
        /// </summary>
        [DataMember]
        private bool isMacu;
        [DataMember]
        private string defClass;
        [DataMember]
        private ushort defLevel;

        // for defect areas that have a fixed length
        public DefectAreaData(RangeAtFixPos area, bool macu, string[] lanes, string className, ushort maxLevel)
            : base(area, lanes)
        {
            isMacu = macu;
            defClass = className;
            defLevel = maxLevel;
        }

        // for defect areas that have an individual lenght
        public DefectAreaData(RangeAtFixPos start, RangeAtFixPos end, bool macu, string[] lanes, string className, ushort maxLevel)
            : base(start, end, lanes)
        {
            isMacu = macu;
            defClass = className;
            defLevel = maxLevel;
        }

        public string Class()
        {
            return defClass;
        }

        public ushort Level()
        {
            return defLevel;
        }

        public bool IsMacu()
        {
            return isMacu;
        }
    }

    public class RangeAtFixPosComparer : IComparer<RangeAtFixPos>
    {
        /// <summary>
        /// Works on the base type, so it can sort a mixed list of any RangeAtFixPos subclasses
        /// together by start position. For example, starts 7.0, 1.5 and 3.2 sort to 1.5, 3.2, 7.0.
        /// </summary>
        public int Compare(RangeAtFixPos pos1, RangeAtFixPos pos2)
        {

            double value1 = pos1.StartPos;
            double value2 = pos2.StartPos;
            if (value1 < value2)
                return -1;
            else if (value1 > value2)
                return 1;
            else
                return 0;
        }
    }

    /// <summary>
    /// Struct for a position in circumferential direction in a reel.
    /// 
    /// If there is a startSection and a endSection at a specific time, the defect occured between this times and we have no precise position.
    /// If there is no startSection / endSection, s ResultData is available for the position and the defect occursed precieselyat this time.
    /// </summary>
    [DataContract]
    public class MeasAtFixPos : RangeAtFixPos
    {
        [DataMember]
        private string id;
        [DataMember]
        private DefectTypes type;
        [DataMember]
        private string typeClass;
        [DataMember]
        private bool isError;
        /// <summary>
        /// Keeps the lane dictionary as a copy made in the constructor. It stays null when no lanes
        /// were given.
        /// </summary>
        [DataMember]
        private Dictionary<string, LaneDefData> laneInfo;
        [DataMember]
        private string imgSrc;
        [DataMember]
        private Rect imgCoords;
        [DataMember]
        private double imgSrcStartAbsPos; // in m
        [DataMember]
        private double imgSrcEndAbsPos; // in m

        /// <summary>
        /// Passes the format-position mode and length-adjust flag on to the base constructor
        /// together with the position, cuts and lanes.
        /// </summary>
        public MeasAtFixPos(string defId, RangeFormatDateTimePos defPos, DefectTypes defType, string defClass, bool isFail,
            Dictionary<string, LaneDefData> lanes, Dictionary<string, MaculatureAreaData> cuts,
            string nImgSrc, Rect nImgCoords, double nImgSrcStartPos, double nImgSrcEndPos,
            ReelData.PosInFormatMode sPosInFormat, bool adToFormatLength)
            : base(defPos, cuts, lanes, sPosInFormat, adToFormatLength)
        {
            id = defId;
            type = defType;
            typeClass = defClass;
            isError = isFail;
            // A null lanes argument leaves laneInfo null instead of empty, and Lanes then returns
            // null.
            if (lanes != null)
            {
                // The key/value pairs are copied into a new dictionary, so entries added to or
                // removed from the caller's dictionary later do not change laneInfo. The source is
                // a dictionary, so Add never sees a duplicate key.
                laneInfo = new Dictionary<string, LaneDefData>();
                foreach (KeyValuePair<string, LaneDefData> kvp in lanes)
                    laneInfo.Add(kvp.Key, kvp.Value);
            }
            imgSrc = nImgSrc;
            imgCoords = nImgCoords;
            imgSrcStartAbsPos = nImgSrcStartPos;
            imgSrcEndAbsPos = nImgSrcEndPos;
        }

        /// <summary>
        /// Builds from a SectionFormatDateTime, and calls the three-argument base constructor with
        /// the position, cuts and lanes.
        /// </summary>
        public MeasAtFixPos(string defId, SectionFormatDateTime pos, DefectTypes defType, string defClass, bool isFail,
            Dictionary<string, LaneDefData> lanes, Dictionary<string, MaculatureAreaData> cuts,
            string nImgSrc, Rect nImgCoords, double nImgSrcStartPos, double nImgSrcEndPos,
            ReelData.PosInFormatMode sPosInFormat, bool adToFormatLength)
            : base(pos, cuts, lanes)
        {
            id = defId;
            type = defType;
            typeClass = defClass;
            isError = isFail;
            // Uses the same lane copy as the first constructor, so both construction paths give
            // the same Lanes behavior.
            if (lanes != null)
            {
                laneInfo = new Dictionary<string, LaneDefData>();
                foreach (KeyValuePair<string, LaneDefData> kvp in lanes)
                    laneInfo.Add(kvp.Key, kvp.Value);
            }
            imgSrc = nImgSrc;
            imgCoords = nImgCoords;
            imgSrcStartAbsPos = nImgSrcStartPos;
            imgSrcEndAbsPos = nImgSrcEndPos;
        }

        /// <summary>
        /// Id
        /// </summary>
        [DataMember]
        public string Id
        {
            get { return id; }
            // The empty setter discards any value assigned during deserialization. The value
            // actually comes back through the id field, which is a DataMember of its own.
            private set { }
        }

        /// <summary>
        /// Type of defect
        /// </summary>
        [DataMember]
        public DefectTypes Type
        {
            get { return type; }
            private set { }
        }
        /// <summary>
        /// Class of the defect
        /// </summary>
        [DataMember]
        public string TypeClass
        {
            get { return typeClass; }
            private set { }
        }
        /// <summary>
        /// Flag whether the part of the reel is unusable
        /// </summary>
        [DataMember]
        public bool IsError
        {
            get { return isError; }
            private set { }
        }

        /// <summary>
        /// List of affected lanes
        /// </summary>
        [DataMember]
        public List<string> Lanes
        {
            // Returns a new list on each call, built from the dictionary keys. Adding to that list
            // does not change laneInfo, and its order follows the dictionary's enumeration order.
            get
            {
                if (laneInfo != null)
                    return laneInfo.Keys.ToList<string>();
                else
                    return null;
            }
            // Discards any assigned list, so deserialized lanes come back only through laneInfo.
            private set { }
        }

        /// <summary>
        /// ImgSource
        /// </summary>
        [DataMember]
        public string ImgSrc
        {
            get { return imgSrc; }
            private set { }
        }
        /// <summary>
        /// Rectangle of the defect in the Image
        /// </summary>
        [DataMember]
        public Rect ImgCoords
        {
            get { return imgCoords; }
            private set { }
        }
        /// <summary>
        /// Absolute start position of the image source in the reel in meter
        /// </summary>
        [DataMember]
        public double ImgSrcStartAbsPos
        {
            get { return imgSrcStartAbsPos; }
            private set { }
        }
        /// <summary>
        /// Absolute end position of the image source in the reel in meter
        /// </summary>
        [DataMember]
        public double ImgSrcEndAbsPos
        {
            get { return imgSrcEndAbsPos; }
            private set { }
        }
    }

    /// <summary>
    /// Marks an area in which a named status applies. It uses the same base positioning as the
    /// first MeasAtFixPos constructor.
    /// </summary>
    [DataContract]
    public class StatusAreaData : RangeAtFixPos
    {
        [DataMember]
        private string statusName;
        [DataMember]
        private bool isActive;

        /// <summary>
        /// laneInfo goes only to the base constructor and is not stored here.
        /// </summary>
        public StatusAreaData(string name, bool active, RangeFormatDateTimePos defPos,
            Dictionary<string, LaneDefData> laneInfo, Dictionary<string, MaculatureAreaData> cuts,
            ReelData.PosInFormatMode sPosInFormat, bool adToFormatLength)
            : base(defPos, cuts, laneInfo, sPosInFormat, adToFormatLength)
        {
            statusName = name;
            isActive = active;
        }

        [DataMember]
        public string Name
        {
            get { return statusName; }
            // Like the other DataMember properties in this namespace, the empty setter leaves the
            // value to the statusName field during deserialization.
            private set { }
        }

        [DataMember]
        public bool IsActive
        {
            get { return isActive; }
            private set { }
        }
    }
}
