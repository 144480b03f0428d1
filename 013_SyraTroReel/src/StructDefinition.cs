/*
 * Holds the serializable data types for reel positions, cut ranges, defect coordinates, winder and
 * edit protocols, and formats. NormPosData is an ordered start/end pair, and CutPositions keeps a
 * list of them sorted by start through PosComparer after every Add or Merge. The position queries
 * (GetCutLengthBefore, GetCurrentCut, GetNormPos) walk that sorted list front to back and depend
 * on that order. The protocol classes wrap TimeProtocol session lists and per-turn records, and
 * they share their sub-objects by reference in their copy constructors. Most public properties
 * have empty private setters, so after deserialization the state comes from the serialized backing
 * fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace SyraTro.Reel
{
    /// <summary>
    /// One range on the position axis, with the start always at or below the end.
    /// </summary>
    [DataContract]
    public class NormPosData
    {
        [DataMember]
        private double absStart;

        [DataMember]
        private double absEnd;

        /// <summary>
        /// Endpoints are ordered, so (5, 2) becomes start 2 and end 5 and Length is never negative.
        /// </summary>
        public NormPosData(double start, double end)
        {
            absStart = Math.Min(start, end);
            absEnd = Math.Max(start, end);
        }

        public NormPosData(NormPosData cp)
        {
            absStart = cp.absStart;
            absEnd = cp.absEnd;
        }

        [DataMember]
        public double AbsStart
        {
            get { return absStart; }
            // The setter discards its value. The serialized backing fields carry the real state.
            private set { }
        }

        [DataMember]
        public double AbsEnd
        {
            get { return absEnd; }
            private set { }
        }

        [DataMember]
        public double Length
        {
            // This is worked out on every read from the two endpoints and is 0 for an empty range.
            get { return AbsEnd - AbsStart; }
            private set { }
        }

        /// <summary>
        /// Both bounds are inclusive, so two equal ranges contain each other. A range that only
        /// partly overlaps is not contained.
        /// </summary>
        public bool Contains(NormPosData posIn)
        {
            if (absStart <= posIn.absStart)
            {
                if (absEnd >= posIn.absEnd)
                {
                    return true;
                }
            }

            return false;
        }
    }

    /// <summary>
    /// Cut ranges kept sorted by AbsStart. The tolerance queries below rely on this order.
    /// </summary>
    [DataContract]
    public class CutPositions
    {
        [DataMember]
        private List<NormPosData> posDataList;

        [DataMember]
        private PosComparer posEntryComparer;

        public CutPositions()
        {
            posDataList = new List<NormPosData>();
            posEntryComparer = new PosComparer();
        }

        /// <summary>
        /// Each range is copied, but the comparer object is shared with the source. A null source,
        /// or one with a null list, leaves an empty instance.
        /// </summary>
        public CutPositions(CutPositions src) : this()
        {
            if (src != null)
                if (src.posDataList != null)
                {
                    foreach (NormPosData t in src.posDataList)
                    {
                        this.posDataList.Add(new NormPosData(t));
                    }
                    posEntryComparer = src.posEntryComparer;
                }
        }

        /// <summary>
        /// The new range is dropped if any stored range already covers it, for example adding [3,4]
        /// when [2,5] exists. Otherwise it is appended and the list is re-sorted. Stored ranges
        /// that the new one covers stay in the list.
        /// </summary>
        public void Add(double start, double end)
        {
            if (posDataList == null)
                posDataList = new List<NormPosData>();

            NormPosData posData = new NormPosData(start, end);
            bool alreadyContained = false;

            if (posDataList.Count > 0)
            {
                foreach(NormPosData posDataInDb in posDataList)
                {
                    if (posDataInDb.Contains(posData))
                    {
                        alreadyContained = true;
                        break;
                    }
                }
            }
            if (!alreadyContained)
            {
                posDataList.Add(posData);
                posDataList.Sort(posEntryComparer);
            }
        }

        /// <summary>
        /// Combines another cut list into this one. A null or empty input changes nothing, and
        /// ranges that partly overlap are kept as separate entries.
        /// </summary>
        public void Merge(CutPositions secList)
        {
            if (secList == null || secList.posDataList == null || secList.posDataList.Count == 0)
                return;

            if (posDataList == null)
                posDataList = new List<NormPosData>();

            // When either side has fewer than two ranges, all incoming ranges are appended without
            // any containment check.
            if (posDataList.Count < 2 || secList.posDataList.Count < 2)
            {
                posDataList.AddRange(secList.posDataList);
                posDataList.Sort(posEntryComparer);
                return;
            }

            List<NormPosData> overlappingRanges = new List<NormPosData>();

            // find overlapping range
            foreach (NormPosData secListTestRange in secList.posDataList)
            {
                foreach(NormPosData existingRange in posDataList)
                {
                    // Finds existing ranges that lie wholly inside an incoming range. Each
                    // incoming range collects every existing range it covers.
                    if (secListTestRange.Contains(existingRange))
                    {
                        overlappingRanges.Add(existingRange);
                    }
                }
            }

            // An existing range covered by several incoming ranges is listed more than once. Later
            // Remove calls for it find nothing and return false.
            foreach (NormPosData posRange in overlappingRanges)
            {
                posDataList.Remove(posRange);
            }

            // Removal can leave fewer than two ranges, and then all incoming ranges are appended
            // unchecked, as in the short-list case above.
            if (posDataList.Count < 2)
            {
                posDataList.AddRange(secList.posDataList);
                posDataList.Sort(posEntryComparer);
                return;
            }

            // Example: existing [0,2],[5,6],[10,12] and incoming [4,7],[11,13]. [5,6] is removed,
            // neither incoming range is covered, and the result is [0,2],[4,7],[10,12],[11,13].
            foreach (NormPosData posRange in secList.posDataList)
            {
                bool alreadyContained = false;
                foreach (NormPosData existingRange in posDataList)
                {
                    if (existingRange.Contains(posRange))
                    {
                        alreadyContained = true;
                        break;
                    }
                }
                if (!alreadyContained)
                {
                    // The incoming objects are shared rather than copied, and the list is
                    // re-sorted afterwards.
                    posDataList.Add(posRange);
                }
            }
            posDataList.Sort(posEntryComparer);
        }

        /// <summary>
        /// Plain sum of all range lengths. Overlapping entries are counted once each.
        /// </summary>
        public double GetCutLength()
        {
            double length = 0;

            for (int idx = 0; idx < posDataList.Count; idx++)
            {
                length += posDataList[idx].Length;
            }
            return length;
        }

        /// <summary>
        /// Returns how much cut length lies before pos. Example: cuts [2,4],[6,9] and pos 7 give 2
        /// from [2,4] plus 7-6=1 from the range pos falls in, so 3.
        /// </summary>
        public double GetCutLengthBefore(double pos)
        {
            int idx = 0;
            double cutLen = 0;

            // Sums the full length of every range that ends at or before the position, within the
            // FailEpsVal tolerance. This relies on the list being sorted by start, which Add and
            // Merge keep.
            while (idx < posDataList.Count && (posDataList[idx].AbsEnd - ReadWriteCoords.FailEpsVal) <= pos)
            {
                cutLen += posDataList[idx++].Length;
            }

            // Only the first range not yet passed is checked for a partial share, because later
            // ranges start after it.
            if (idx < posDataList.Count)
            {
                if (posDataList[idx].AbsStart - ReadWriteCoords.FailEpsVal < pos)
                {
                    cutLen += (pos - posDataList[idx++].AbsStart);
                }
            }

            return cutLen;
        }

        /// <summary>
        /// Returns true when pos lies inside a cut and gives that cut's bounds. lenBefore is the
        /// total length of the cuts that end before pos. Example: cuts [2,4],[6,9] and pos 7 give
        /// lenBefore 2, startPos 6, endPos 9 and true.
        /// </summary>
        public bool GetCurrentCut(double pos, out double lenBefore, out double startPos, out double endPos)
        {
            int idx = 0;
            bool isInCut = false;
            lenBefore = startPos = endPos = 0;

            while (idx < posDataList.Count && (posDataList[idx].AbsEnd - ReadWriteCoords.FailEpsVal) <= pos)
            {
                lenBefore += posDataList[idx++].Length;
            }

            if (idx < posDataList.Count)
            {
                // Here the tolerance is added to the start, so pos must be more than FailEpsVal
                // past the start to count as inside. GetCutLengthBefore subtracts it instead.
                if (posDataList[idx].AbsStart + ReadWriteCoords.FailEpsVal < pos)
                {
                    isInCut = true;
                    startPos = posDataList[idx].AbsStart;
                    endPos = posDataList[idx].AbsEnd;
                }
            }

            return isInCut;
        }

        /// <summary>
        /// Maps a position measured with the cuts removed back to the absolute axis. Each cut that
        /// starts at or before the running result pushes it further.
        /// </summary>
        public double GetNormPos(double pos)
        {
            int idx = 0;
            double normPos = pos;

            // The running value is compared, not the input. Example: cuts [2,4],[6,9] and pos 3
            // become 5 after [2,4], and 5 is below 6, so the result is 5.
            while (idx < posDataList.Count && (posDataList[idx].AbsStart - ReadWriteCoords.FailEpsVal) <= normPos)
            {
                normPos += posDataList[idx++].Length;
            }

            return normPos;
        }
    }

    [DataContract]
    public class PosComparer : IComparer<NormPosData>
    {
        public PosComparer()
        {
        }

        /// <summary>
        /// Orders by AbsStart only, so ranges with equal starts compare as 0. List.Sort is not
        /// stable, so their relative order after sorting is not fixed.
        /// </summary>
        public Int32 Compare(NormPosData macuArea1, NormPosData macuArea2)
        {
            if (macuArea1.AbsStart < macuArea2.AbsStart)
                return -1;
            if (macuArea1.AbsStart > macuArea2.AbsStart)
                return 1;
            return 0;
        }
    }

    [DataContract]
    public class XYCoords
    {
        // Defect coordinates
        [DataMember]
        private Double[] xCoords;

        [DataMember]
        private Double[] yCoords;

        /// <summary>
        /// The arrays are stored as passed, without copying, so later changes to them by the caller
        /// show through here.
        /// </summary>
        public XYCoords(Double[] x, Double[] y)
        {
            xCoords = x;
            yCoords = y;
        }

        [DataMember]
        public Double XCoordsStart
        {
            // Start and End are the first two array elements as stored, not the smallest and
            // largest. A missing element reads as 0.0.
            get
            {
                if (xCoords != null && xCoords.Length != 0)
                    return xCoords[0];
                return 0.0;
            }
            private set { }
        }

        [DataMember]
        public Double XCoordsEnd
        {
            get
            {
                if (xCoords != null && xCoords.Length > 1)
                    return xCoords[1];
                return 0.0;
            }
            private set { }
        }

        [DataMember]
        public Double XCoordsMin
        {
            get { return MinCoord(xCoords); }
            private set { }
        }

        [DataMember]
        public Double XCoordsMax
        {
            get { return MaxCoord(xCoords); }
            private set { }
        }

        [DataMember]
        public Double YCoordsStart
        {
            get
            {
                if (yCoords != null && yCoords.Length != 0)
                    return yCoords[0];
                return 0.0;
            }
            private set { }
        }

        [DataMember]
        public Double YCoordsEnd
        {
            get
            {
                if (yCoords != null && yCoords.Length > 1)
                    return yCoords[1];
                return 0.0;
            }
            private set { }
        }

        [DataMember]
        public Double YCoordsMin
        {
            get { return MinCoord(yCoords); }
            private set { }
        }

        [DataMember]
        public Double YCoordsMax
        {
            get { return MaxCoord(yCoords); }
            private set { }
        }

        /// <summary>
        /// Linear scan. A null or empty array returns 0.0, not double.MaxValue.
        /// </summary>
        private static double MinCoord(Double[] coords)
        {
            if (coords != null && coords.Length > 0)
            {
                double min = double.MaxValue;
                foreach (double val in coords)
                {
                    if (val < min)
                        min = val;
                }
                return min;
            }
            return 0.0;
        }

        /// <summary>
        /// Mirrors MinCoord. A null or empty array returns 0.0.
        /// </summary>
        private static double MaxCoord(Double[] coords)
        {
            if (coords != null && coords.Length > 0)
            {
                double max = double.MinValue;
                foreach (double val in coords)
                {
                    if (val > max)
                        max = val;
                }
                return max;
            }
            return 0.0;
        }
    }

    [DataContract]
    public class WinderSessionsProtocol : TimeProtocol
    {
        protected WinderSessionsProtocol(WinderSessionsProtocol data) : base(data)
        {
        }

        protected WinderSessionsProtocol() : base()
        {
        }

        [DataMember]
        public bool Closed
        {
            // True only when the inherited protocol list has entries and the Status of the last
            // entry matches the literal it is compared to. An empty or null list reads as not
            // closed.
            get
            {
                if (this.protocol != null)
                    if (this.protocol.Count > 0)
                        return (this.protocol.Last().Status == "");
                return false;
            }
            private set
            {
            }
        }
    }

    [DataContract]
    public class WinderTurnProtocol
    {
        [DataMember]
        protected string subProtId;

        [DataMember]
        protected WinderSessionsProtocol sessions;

        [DataMember]
        protected UseAreasDescData useAreas;

        [DataMember]
        protected double reelLength;

        protected WinderTurnProtocol()
        {
        }

        /// <summary>
        /// Shallow copy: sessions and useAreas are shared with the source. A null source leaves all
        /// fields at their defaults.
        /// </summary>
        protected WinderTurnProtocol(WinderTurnProtocol src)
        {
            if (src != null)
            {
                this.subProtId = src.subProtId;
                this.sessions = src.sessions;
                this.useAreas = src.useAreas;
                this.reelLength = src.reelLength;
            }
        }

        [DataMember]
        public string SubProtId
        {
            get { return subProtId; }
            private set { }
        }

        [DataMember]
        public bool Done
        {
            // Reads Closed on the sessions object, so sessions must be set before Done is read.
            get { return Sessions.Closed; }
            private set { }
        }

        [DataMember]
        public WinderSessionsProtocol Sessions
        {
            get { return sessions; }
            private set { }
        }

        [DataMember]
        public UseAreasDescData UseAreas
        {
            get { return useAreas; }
            private set { }
        }

        [DataMember]
        public double ReelLength
        {
            get { return reelLength; }
            private set { }
        }
    }

    [DataContract]
    public class WinderProtocol
    {
        [DataMember]
        protected List<WinderTurnProtocol> turns;

        protected WinderProtocol()
        {
            turns = new List<WinderTurnProtocol>();
        }

        /// <summary>
        /// The turn list is new, but it holds the same turn objects as the source.
        /// </summary>
        protected WinderProtocol(WinderProtocol src) // copy constructor
        {
            this.turns = new List<WinderTurnProtocol>();

            if (src != null)
            {
                foreach (WinderTurnProtocol t in src.turns)
                {
                    this.turns.Add(t);
                }
            }
        }

        [DataMember]
        public List<WinderTurnProtocol> Turns
        {
            get { return turns; }
            private set { }
        }

        [DataMember]
        public WinderTurnProtocol CurrentTurn
        {
            get
            {
                if (turns != null && turns.Count > 0)
                    return turns.Last();
                else
                    return null;
            }
            // Replaces the last turn instead of appending. On an empty or null list it just adds
            // the value.
            protected set
            {
                if (turns == null)
                    turns = new List<WinderTurnProtocol>();
                if (turns.Count > 0)
                {
                    turns.Remove(turns.Last());
                }
                turns.Add(value);
            }
        }

        /// <summary>
        /// Decides the direction flag from the turns that belong to subProtId, either directly or
        /// through SubProts. firstProtDone ends up holding the Done state of the last matching
        /// turn.
        /// </summary>
        internal bool TurnDirectionForSubProt(ReelProtocolData.ProtocolDirectionWay wayToDir, string subProtId, SubProtocolSet SubProts)
        {
            int numDoneProts = 0;
            bool firstProtDone = false;

            foreach (WinderTurnProtocol turnProt in this.turns)
            {
                if (turnProt.SubProtId != subProtId && (SubProts == null || !SubProts.IsPartOfSubProt(turnProt.SubProtId, subProtId)))
                    continue;

                if (turnProt.Done)
                {
                    firstProtDone = true;
                    numDoneProts++;
                }
                else
                {
                    firstProtDone = false;
                }
            }
            // Example: matching turns done, done, not done give numDoneProts 2 and a last state of
            // false. LeftToRightWay then returns false and RightToLeftWay returns true. With no
            // matching turns the results are the same: false and true.
            bool finishCurrentFirst = (numDoneProts % 2 == 0);

            switch (wayToDir)
            {
                case ReelProtocolData.ProtocolDirectionWay.LeftToRightWay:
                    return firstProtDone ? finishCurrentFirst : !finishCurrentFirst;
                case ReelProtocolData.ProtocolDirectionWay.RightToLeftWay:
                    return finishCurrentFirst;
            }
            // Any other direction value gives false.
            return false;
        }

        /// <summary>
        /// The base version always throws ReelDataException, so callers rely on a derived override.
        /// </summary>
        internal virtual ReportElement GetReportElem()
        {
            throw new ReelDataException("");
        }
    }


    [DataContract]
    public class EditSessionsProtocol : TimeProtocol
    {
        protected EditSessionsProtocol(EditSessionsProtocol data) : base(data)
        {
        }

        protected EditSessionsProtocol() : base()
        {
        }
    }

    [DataContract]
    public class DefectsEditProtocol
    {
        [DataMember]
        protected EditSessionsProtocol sessions;

        [DataMember]
        protected UseAreasDescData useAreas;

        [DataMember]
        protected UseAreaSetsStatusData useAreaStatusSets = null;

        protected DefectsEditProtocol()
        {
        }

        protected DefectsEditProtocol(DefectsEditProtocol src)
        {
            // copy constructor
            if (src != null)
            {
                this.sessions = src.sessions;
                this.useAreas = src.useAreas;
                this.useAreaStatusSets = src.useAreaStatusSets;
            }
        }

        [DataMember]
        public UseAreasDescData UseAreas
        {
            get { return useAreas; }
            private set { }
        }

        /// <summary>
        /// Returns the current set from useAreaStatusSets, or null when no status sets are held.
        /// </summary>
        [DataMember]
        public UseAreaSetStatusData UseAreaStatusInfo
        {
            get
            {
                if (useAreaStatusSets != null)
                    return useAreaStatusSets.CurrentSet;
                return null;
            }
            private set
            {
            }
        }

        internal virtual ReportElement GetReportElem()
        {
            throw new ReelDataException("");
        }
    }

    /// <summary>
    /// IsReference makes the serializer keep object identity, so a Format shared by several objects
    /// is written once. KnownType lets the XFormatData subtype deserialize in place of Format.
    /// </summary>
    [DataContract(IsReference = true)]
    [KnownType(typeof(XReelProtocol.XFormatData))]
    public class Format
    {
        [DataMember]
        protected string lengthUnit;

        [DataMember]
        protected double length;

        [DataMember]
        protected double width;

        protected Format()
        {
        }

        protected Format(Format data)
        {
            if (data != null)
            {
                this.lengthUnit = data.lengthUnit;
                this.length = data.length;
                this.width = data.width;
            }
        }

        [DataMember]
        public string LengthUnit
        {
            get { return lengthUnit; }
            private set { }
        }

        [DataMember]
        public double Length
        {
            get { return length; }
            private set { }
        }

        [DataMember]
        public double Width
        {
            get { return width; }
            private set { }
        }

        /// <summary>
        /// Returns a copy that still holds the previous width, while this instance takes the new
        /// width w.
        /// </summary>
        internal Format AdaptFormatToNewWidth(double w)
        {
            Format ret = new Format(this);
            this.width = w;
            return ret;
        }

        /// <summary>
        /// The parameters come in the order unit, width, length, which differs from the field
        /// order.
        /// </summary>
        protected void SetData(string unit, double w, double l)
        {
            this.lengthUnit = unit;
            this.length = l;
            this.width = w;
        }

        /// <summary>
        /// Units must match exactly. Length and width may each differ by less than LargeFailEpsVal.
        /// A null argument gives false.
        /// </summary>
        internal bool IsEqual(Format fmt)
        {
            if (fmt != null)
            {
                if (this.lengthUnit == fmt.lengthUnit)
                {
                    if (Math.Abs(this.length - fmt.length) < ReadWriteCoords.LargeFailEpsVal
                     && Math.Abs(this.width - fmt.width) < ReadWriteCoords.LargeFailEpsVal)
                        return true;
                }
                return false;
            }
            return false;
        }

        /// <summary>
        /// Concatenates width and length, each followed by the length unit, using the default
        /// number formatting.
        /// </summary>
        internal string PrintData()
        {
            string retVal = "" + this.width + this.lengthUnit + "" + this.length + this.lengthUnit + "";
            return retVal;
        }
    }
}
