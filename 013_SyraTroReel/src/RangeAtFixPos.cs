/*
 * Models a stretch of reel as absolute start and end positions, together with its times, the
 * numbers of its first and last formats, the positions where the first format ends and the last
 * format starts, the lane definitions that apply and the cut areas lying inside it. Constructors
 * build an instance from range or section data, copy one, restrict its lanes, or merge two into
 * their union. The intersection methods measure overlap length and shared format count, or build
 * an intersected instance and count its uses. Use counting splits a range into first format, whole
 * middle formats and last format, asks each LaneDefData for its counts and sums them, pairing
 * partial uses across format joints.
 */
using SyraTro.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Windows;

namespace SyraTro.Reel
{
    /// <summary>
    /// Both the private fields and the read-only properties carry DataMember, so serialized data
    /// holds each value under the field name and under the property name.
    /// </summary>
    [DataContract]
    public class RangeAtFixPos
    {
        /// <summary>
        /// Absolute positions on the reel; Length is endPos minus startPos, so a range from 100 to
        /// 350 has length 250.
        /// </summary>
        [DataMember]
        private double startPos, endPos;

        /// <summary>
        /// Times are stored as given; the single-section constructor sets both to the same value.
        /// </summary>
        [DataMember]
        private string startTime, endTime;

        /// <summary>
        /// Equal numbers mean the range lies in one format, and DetermineUsesLengthForLane picks
        /// its counting path by comparing these two.
        /// </summary>
        [DataMember]
        private uint startFormatNb, endFormatNb;

        /// <summary>
        /// Absolute position where the start format ends and where the end format begins; they
        /// split a multi-format range into head, middle formats and tail.
        /// </summary>
        [DataMember]
        private double startFormatEndPos, endFormatStartPos;

        /// <summary>
        /// Maps a lane key to its definition; null or empty means no lanes, and then the use-count
        /// methods return zeros or null.
        /// </summary>
        [DataMember]
        private Dictionary<string, LaneDefData> laneUsesInfo = null;

        /// <summary>
        /// Stays null until a qualifying cut is found, except after the union constructor, which
        /// always creates it.
        /// </summary>
        [DataMember]
        private Dictionary<string, MaculatureAreaData> cutsIncluded;

        /// <summary>
        /// Positions and format numbers come from RangeFormatDateTimePosWithinFormatAccess, which
        /// applies the in-format mode and length flag, while times and format boundaries are copied
        /// from defPos directly.
        /// </summary>
        public RangeAtFixPos(RangeFormatDateTimePos defPos, Dictionary<string, MaculatureAreaData> cuts, Dictionary<string, LaneDefData> laneInfo, ReelData.PosInFormatMode sPosInFormat, bool adToFormatLength)
        {
            RangeFormatDateTimePosWithinFormatAccess posWithinFormatAccess = 
                new RangeFormatDateTimePosWithinFormatAccess(defPos, sPosInFormat, adToFormatLength);

            this.startPos = posWithinFormatAccess.StartPos;
            this.endPos = posWithinFormatAccess.EndPos;
            this.startTime = defPos.StartTime;
            this.endTime = defPos.EndTime;
            this.startFormatNb = posWithinFormatAccess.StartingFormat;
            this.endFormatNb = posWithinFormatAccess.EndFormat;
            this.laneUsesInfo = laneInfo;
            this.startFormatEndPos = defPos.StartFormatEnd;
            this.endFormatStartPos = defPos.EndFormatStart;

            if (cuts != null)
            {
                foreach (var cut in cuts)
                {
                    // Only cuts with a length of at most 700 are kept.
                    if (cut.Value.Length <= 700)
                    {
                        // The cut must lie strictly inside the range: for a range 100 to 500, a
                        // cut from 100 to 150 is skipped, while one from 120 to 150 is kept.
                        if (cut.Value.StartAbsPosition > startPos &&
                            cut.Value.EndAbsPosition < endPos)
                        {
                            // Created only when the first qualifying cut shows up, so a range with
                            // no cuts keeps a null dictionary, which the counting code checks for.
                            if (cutsIncluded == null)
                            {
                                cutsIncluded = new Dictionary<string, MaculatureAreaData>();
                            }

                            // Keys come from the source dictionary, so they are unique and Add
                            // cannot collide.
                            cutsIncluded.Add(cut.Key, cut.Value);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds a range covering one section, so the start and end formats are the same, and the
        /// two boundary fields hold that format's end and start positions.
        /// </summary>
        public RangeAtFixPos(SectionFormatDateTime pos, Dictionary<string, MaculatureAreaData> cuts, Dictionary<string, LaneDefData> laneInfo)
        {
            this.startPos = pos.AbsStartPosition;
            this.endPos = pos.AbsEndPosition;
            this.startTime = this.endTime = pos.Time;
            this.startFormatNb = this.endFormatNb = pos.FormatNb;
            this.laneUsesInfo = laneInfo;
            this.startFormatEndPos = pos.AbsFormatEndPosition;
            this.endFormatStartPos = pos.AbsFormatStartPosition;
            // Uses the same cut filter as the range constructor: length at most 700 and strictly
            // inside the section.
            if (cuts != null)
            {
                foreach (var cut in cuts)
                {
                    if (cut.Value.Length <= 700)
                    {
                        if (cut.Value.StartAbsPosition > startPos &&
                            cut.Value.EndAbsPosition < endPos)
                        {
                            if (cutsIncluded == null)
                            {
                                cutsIncluded = new Dictionary<string, MaculatureAreaData>();
                            }

                            cutsIncluded.Add(cut.Key, cut.Value);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A null argument leaves every field at its default value; otherwise both dictionaries are
        /// shared by reference with the source.
        /// </summary>
        public RangeAtFixPos(RangeAtFixPos pos)
        {
            if (pos != null)
            {
                this.startPos = pos.startPos;
                this.endPos = pos.endPos;
                this.startTime = pos.startTime;
                this.endTime = pos.endTime;
                this.startFormatNb = pos.startFormatNb;
                this.endFormatNb = pos.endFormatNb;
                this.laneUsesInfo = pos.laneUsesInfo;
                this.startFormatEndPos = pos.startFormatEndPos;
                this.endFormatStartPos = pos.endFormatStartPos;
                this.cutsIncluded = pos.cutsIncluded;
            }
        }

        /// <summary>
        /// Keeps only the lanes listed in laneIds, or all lanes when laneIds is null or empty; a
        /// new dictionary is built so the source instance's lanes stay untouched.
        /// </summary>
        public RangeAtFixPos(RangeAtFixPos pos, string[] laneIds) : this(pos)
        {
            if (pos.laneUsesInfo != null)
            {
                laneUsesInfo = new Dictionary<string, LaneDefData>();
                foreach (var keyVal in pos.laneUsesInfo)
                {
                    if (laneIds == null || laneIds.Length == 0 ||
                        laneIds.Contains(keyVal.Key))
                    {
                        laneUsesInfo.Add(keyVal.Key, keyVal.Value);
                    }
                }
            }
        }

        /// <summary>
        /// Forms the union of two ranges: start-side fields come from whichever starts first,
        /// end-side fields from whichever ends last, and pos1 wins ties. For 100 to 300 in formats
        /// 2 to 4 and 200 to 500 in formats 3 to 6, the result is 100 to 500 in formats 2 to 6.
        /// </summary>
        public RangeAtFixPos(RangeAtFixPos pos1, RangeAtFixPos pos2)
        {
            RangeAtFixPos sArgPos = (pos1.startPos <= pos2.startPos ? pos1 : pos2);
            RangeAtFixPos eArgPos = (pos1.endPos >= pos2.endPos ? pos1 : pos2);

            this.startPos = sArgPos.startPos;
            this.endPos = eArgPos.endPos;
            this.startTime = sArgPos.startTime;
            this.endTime = eArgPos.endTime;
            this.startFormatNb = sArgPos.startFormatNb;
            this.endFormatNb = eArgPos.endFormatNb;
            this.startFormatEndPos = sArgPos.startFormatEndPos;
            this.endFormatStartPos = eArgPos.endFormatStartPos;

            // When both have lanes, they are merged into a new dictionary in which pos1's entry
            // wins on a shared key; when only one has lanes, its dictionary is shared by
            // reference; when neither has lanes, the result is null.
            if (pos1.laneUsesInfo != null)
            {
                if (pos2.laneUsesInfo != null)
                {
                    laneUsesInfo = new Dictionary<string, LaneDefData>();
                    foreach (var keyVal in pos1.laneUsesInfo)
                    {
                        laneUsesInfo.Add(keyVal.Key, keyVal.Value);
                    }

                    foreach (var keyVal in pos2.laneUsesInfo)
                    {
                        if (!laneUsesInfo.ContainsKey(keyVal.Key))
                        {
                            laneUsesInfo.Add(keyVal.Key, keyVal.Value);
                        }
                    }
                }
                else
                {
                    laneUsesInfo = pos1.laneUsesInfo;
                }
            }
            else
            {
                laneUsesInfo = pos2.laneUsesInfo;
            }

            // Cuts of both ranges are merged with pos1 winning on duplicate keys, without
            // filtering them again against the union's bounds.
            cutsIncluded = new Dictionary<string, MaculatureAreaData>();

            if (pos1.cutsIncluded != null)
            {
                foreach (var keyVal in pos1.cutsIncluded)
                {
                    cutsIncluded.Add(keyVal.Key, keyVal.Value);
                }
            }

            if (pos2.cutsIncluded != null)
            {
                foreach (var keyVal in pos2.cutsIncluded)
                {
                    if (!cutsIncluded.ContainsKey(keyVal.Key))
                    {
                        cutsIncluded.Add(keyVal.Key, keyVal.Value);
                    }
                }
            }
        }

        /// <summary>
        /// Forms the union first, then drops every lane not in laneIds, keeping all lanes when
        /// laneIds is null or empty.
        /// </summary>
        public RangeAtFixPos(RangeAtFixPos pos1, RangeAtFixPos pos2, string[] laneIds): this(pos1, pos2)
        {
            if (laneUsesInfo != null)
            {
                // Copying first keeps the removals from changing a dictionary the base constructor
                // may have shared from pos1 or pos2.
                laneUsesInfo = new Dictionary<string, LaneDefData>(laneUsesInfo);
                // Keys are collected and removed after the loop, because removing from a
                // Dictionary while enumerating its Keys throws InvalidOperationException.
                List<string> removalList = new List<string>();
                foreach (string laneId in laneUsesInfo.Keys)
                {
                    if (laneIds != null && laneIds.Length > 0)
                    {
                        if (!laneIds.Contains(laneId))
                        {
                            removalList.Add(laneId);
                        }
                    }
                }

                foreach (string laneIdToRemove in removalList)
                {
                    laneUsesInfo.Remove(laneIdToRemove);
                }
            }
        }

        /// <summary>
        /// Used by IntersectUses to build the intersection from values already worked out, with no
        /// cut filtering.
        /// </summary>
        private RangeAtFixPos(double sPos, double ePos, string sTime, string eTime, uint sFormatNb, uint eFormatNb, Dictionary<string, LaneDefData> lInfo,
            double sInFormat, double eInFormat, Dictionary<string, MaculatureAreaData> cuts)
        {
            this.startPos = sPos;
            this.endPos = ePos;
            this.startTime = sTime;
            this.endTime = eTime;
            this.startFormatNb = sFormatNb;
            this.endFormatNb = eFormatNb;
            this.laneUsesInfo = lInfo;
            this.startFormatEndPos = sInFormat;
            this.endFormatStartPos = eInFormat;
            this.cutsIncluded = cuts;
        }

        [DataMember]
        public double StartPos
        {
            get => startPos;
            private set { }
        }

        [DataMember]
        public string StartTime
        {
            get => startTime;
            private set { }
        }

        [DataMember]
        public double EndPos
        {
            get => endPos;
            private set { }
        }

        /// <summary>
        /// Derived on every read rather than stored, and zero when start and end coincide.
        /// </summary>
        [DataMember]
        public double Length
        {
            get => endPos - startPos;
            private set { }
        }

        [DataMember]
        public string EndTime
        {
            get => endTime;
            private set { }
        }

        [DataMember]
        internal uint StartFormatNb
        {
            get => startFormatNb;
            private set { }
        }

        [DataMember]
        internal uint EndFormatNb
        {
            get => endFormatNb;
            private set { }
        }

        /// <summary>
        /// Accepts the external bounds in either order. For a range 100 to 300 and arguments (400,
        /// 200), the overlap is min(300,400) minus max(100,200), which is 100.
        /// </summary>
        public double IntersectLen(double extStartPos, double extEndPos)
        {
            double intersectLength;
            if (extStartPos > extEndPos)
            {
                intersectLength = Math.Min(this.EndPos, extStartPos) - Math.Max(this.StartPos, extEndPos);
            }
            else
            {
                intersectLength = Math.Min(this.EndPos, extEndPos) - Math.Max(this.StartPos, extStartPos);
            }

            // Disjoint or only touching ranges give a negative or zero difference, and this
            // returns zero for both.
            if (intersectLength >= 0.0)
            {
                return intersectLength;
            }
            return 0.0;
        }

        public double IntersectLen(RangeAtFixPos pos)
        {
            // Unlike the overload above, this assumes the other range's start is not after its
            // end.
            double intersectLength = Math.Min(this.EndPos, pos.EndPos) - Math.Max(this.StartPos, pos.startPos);
            if (intersectLength >= 0.0)
            {
                return intersectLength;
            }
            return 0.0;
        }

        /// <summary>
        /// Counts formats both ranges share, both ends included: formats 2 to 5 and 4 to 8 share 4
        /// and 5, giving 2.
        /// </summary>
        public uint IntersectFormats(RangeAtFixPos pos)
        {
            uint startingFormat = Math.Max(startFormatNb, pos.startFormatNb);
            uint endingFormat = Math.Min(endFormatNb, pos.endFormatNb);

            // The check must come before the subtraction, since with uint a negative difference
            // would wrap to a huge value.
            if (endingFormat >= startingFormat)
            {
                return endingFormat - startingFormat + 1;
            }
            return 0;
        }

        /// <summary>
        /// Intersects two ranges and counts uses in the overlap, returning false with zero counts
        /// when they do not overlap or share no lanes. The overlap runs from the later start to the
        /// earlier end; on equal values pos supplies that side.
        /// </summary>
        public bool IntersectUses(RangeAtFixPos pos, out uint nbCompleted, out uint nbPrev, out uint nbFoll)
        {
            nbCompleted = nbPrev = nbFoll = 0;
            RangeAtFixPos startPosition = this.startPos > pos.startPos ? this : pos;
            RangeAtFixPos endPosition = this.endPos < pos.endPos ? this : pos;
            // A strictly positive overlap is required, so ranges that only touch do not intersect.
            if (startPosition.startPos < endPosition.endPos)
            {
                uint sFormat = startPosition.startFormatNb;
                uint eFormat = endPosition.endFormatNb;

                Dictionary<string, LaneDefData> iLaneInfo = new Dictionary<string, LaneDefData>();

                // Lanes are those of this range that pos also has, or all of this range's lanes
                // when pos has none; if this range has none, pos's lanes are used.
                if (this.laneUsesInfo != null &&
                    Enumerable.Any(laneUsesInfo))
                {
                    foreach (KeyValuePair<string, LaneDefData> keyValue in laneUsesInfo)
                    {
                        if (pos.laneUsesInfo == null ||
                            pos.laneUsesInfo.ContainsKey(keyValue.Key))
                        {
                            iLaneInfo.Add(keyValue.Key, keyValue.Value);
                        }
                    }
                }
                else if (pos.laneUsesInfo != null)
                {
                    foreach (KeyValuePair<string, LaneDefData> keyValue in pos.laneUsesInfo)
                    {
                        iLaneInfo.Add(keyValue.Key, keyValue.Value);
                    }
                }
                else
                {
                    // When neither range has any lanes, an exception is thrown instead of
                    // returning false.
                    throw new Exception("DPP: Don't expect this scenario");
                }

                // Only cuts present in both ranges are kept, taking this range's value; cuts stays
                // null when none match.
                Dictionary<string, MaculatureAreaData> cuts = null;
                if (cutsIncluded != null)
                {
                    foreach (KeyValuePair<string, MaculatureAreaData> keyVal in cutsIncluded)
                    {
                        if (pos.cutsIncluded != null)
                        {
                            if (pos.cutsIncluded.ContainsKey(keyVal.Key))
                            {
                                if (cuts == null)
                                {
                                    cuts = new Dictionary<string, MaculatureAreaData>();
                                }
                                cuts.Add(keyVal.Key, keyVal.Value);
                            }
                        }
                    }
                }
                
                // iLaneInfo is never null here, but it can be empty when the two lane sets share
                // no key, and then the method returns false.
                if (iLaneInfo != null &&
                    Enumerable.Any(iLaneInfo))
                {
                    // Boundaries come from the same sides as the positions, so the intersection's
                    // head and tail formats match its start and end.
                    double sInFormat = startPosition.startFormatEndPos;
                    double eInFormat = endPosition.endFormatStartPos;
                    // Built through the private constructor, so the cuts are not filtered again
                    // against the narrower bounds.
                    RangeAtFixPos intersectPos = new RangeAtFixPos(startPosition.startPos, endPosition.endPos, startPosition.startTime, 
                        endPosition.endTime, sFormat, eFormat, iLaneInfo, sInFormat, eInFormat, cuts);

                    intersectPos.DetermineUsesLength(out nbCompleted, out nbPrev, out nbFoll);
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Gives every lane the whole range length, and returns null, not an empty dictionary, when
        /// there are no lanes.
        /// </summary>
        internal Dictionary<string, double> DetermineLengthPerLane()
        {
            Dictionary<string, double> lengthPerLane = null;
            if (laneUsesInfo != null && 
                Enumerable.Any(laneUsesInfo))
            {
                lengthPerLane = new Dictionary<string, double>();
                foreach (var keyVal in laneUsesInfo)
                {
                    lengthPerLane.Add(keyVal.Key, this.Length);
                }
            }
            return lengthPerLane;
        }

        // In the case there are Lane data being used.
        internal void DetermineUsesLength(out uint nbCompleted, out uint nbPrev, out uint nbFoll)
        {
            // Sums the per-lane counts over all lanes; with no lanes all three outputs stay zero.
            nbCompleted = nbPrev = nbFoll = 0;
            if (laneUsesInfo != null &&
                Enumerable.Any(laneUsesInfo))
            {   
                uint nbComp;
                uint nbNPrev;
                uint nbNFoll;
                foreach (var keyVal in laneUsesInfo)
                {
                    DetermineUsesLengthForLane(keyVal.Value, out nbComp, out nbNPrev, out nbNFoll);
                    nbCompleted += nbComp;
                    nbPrev += nbNPrev;
                    nbFoll += nbNFoll;
                }
            }
        }

        /// <summary>
        /// An empty or null laneId sums over all lanes, a known laneId counts only that lane, and
        /// an unknown laneId gives zeros.
        /// </summary>
        internal void DetermineUsesLength(string laneId, out uint nbCompleted, out uint nbPrev, out uint nbFoll)
        {
            nbCompleted = nbPrev = nbFoll = 0;
            uint nbComp;
            uint nbNPrev;
            uint nbNFoll;

            if (laneUsesInfo != null &&
                Enumerable.Any(laneUsesInfo) &&
                (laneId == null || laneId == "" || this.laneUsesInfo.ContainsKey(laneId)))
            {
                if (laneId == null || laneId == "")
                {
                    foreach (var keyVal in this.laneUsesInfo)
                    {
                        this.DetermineUsesLengthForLane(keyVal.Value, out nbComp, out nbNPrev, out nbNFoll);
                        nbCompleted += nbComp;
                        nbPrev += nbNPrev;
                        nbFoll += nbNFoll;
                    }
                }
                else
                {
                    // Counts for a single lane are written straight into the outputs, with no
                    // summing.
                    this.DetermineUsesLengthForLane(this.laneUsesInfo[laneId], out nbCompleted, out nbPrev, out nbFoll);
                }
            }
        }

        /// <summary>
        /// Unlike DetermineUsesLength, keeps each lane's counts separate, and returns null when
        /// there are no lanes.
        /// </summary>
        internal Dictionary<string, UsesLenData> DetermineUsesLengthPerLane()
        {
            Dictionary<string, UsesLenData> usesLenData = null;
            if (this.laneUsesInfo != null &&
                Enumerable.Any(laneUsesInfo))
            {
                usesLenData = new Dictionary<string, UsesLenData>();
                uint nbCompleted;
                uint nbPrev;
                uint nbFoll;
                foreach (var keyVal in this.laneUsesInfo)
                {
                    this.DetermineUsesLengthForLane(keyVal.Value, out nbCompleted, out nbPrev, out nbFoll);
                    usesLenData.Add(keyVal.Key, new UsesLenData(nbCompleted, nbPrev, nbFoll));
                }
            }
            return usesLenData;
        }

        /// <summary>
        /// Counts completed uses and the partial uses cut off at the start (nbPrev) and at the end
        /// (nbFoll) for one lane. The path depends on whether the range spans one format, two
        /// adjacent formats or more.
        /// </summary>
        private void DetermineUsesLengthForLane(LaneDefData laneDef, out uint nbCompleted, out uint nbPrev, out uint nbFoll)
        {
            nbCompleted = nbPrev = nbFoll = 0;

            Rect iRect = Rect.Empty;
            // Single format: with a cut, NbUsesWithCut uses only the first cut found and logs an
            // error when there are more.
            if (this.startFormatNb == this.endFormatNb)
            {
                if (cutsIncluded != null && Enumerable.Any(cutsIncluded))
                {
                    if (cutsIncluded.Count > 1)
                    {
                        WriteProtocolLogs.WriteErrorMessage("DPP: This shouldn't be the case - single format with multiple cuts. ("
                            + startFormatNb + ")");
                    }
                    laneDef.NbUsesWithCut(startPos, endPos, Enumerable.First(cutsIncluded).Value.StartAbsPosition, 
                        endFormatStartPos, startFormatEndPos, out nbCompleted, out nbPrev, out nbFoll);
                }
                else
                {
                    // Without a cut, the range length is passed together with the offset from the
                    // range start to the format start.
                    if (this.endPos > this.startPos)
                    {
                        laneDef.NbUsesWithoutCut(endPos - startPos, false, endFormatStartPos - startPos, out nbCompleted, out nbPrev, out nbFoll);
                    }
                    else
                    {
                        // For some reason when splitting up sections at the joints the sections have end position equal to the start positions 
                        // - will run DPP on those regardless, and it seems to work out.
                        laneDef.NbUsesAtCut(startPos, this.endFormatStartPos, this.startFormatEndPos, out nbCompleted, out nbPrev, out nbFoll);
                    }
                }
                return;
            }
            // The cast to int keeps an end format number of 0 from wrapping to uint.MaxValue in
            // the subtraction. Two adjacent formats are treated as one joint at the midpoint of
            // their boundaries: for 1000 and 1010 both boundary arguments are 1005.
            if ((int)this.startFormatNb == (int)this.endFormatNb - 1)
            {
                laneDef.NbUsesAtCut(this.startPos, (this.endFormatStartPos + this.startFormatEndPos) / 2.0,
                    (this.endFormatStartPos + this.startFormatEndPos) / 2.0, out nbCompleted, out nbPrev, out nbFoll);
                return;
            }
            // Three or more formats: the head format, whole middle formats and tail format are
            // counted in that order, each one's trailing partial uses joined with the next one's
            // leading partial uses.
            if (this.endFormatNb > this.startFormatNb)
            {
                // MaxValue marks that no cut has been found in the start format.
                double cutStart = double.MaxValue;
                double cutFormatStart = double.MaxValue;
                if (this.cutsIncluded != null)
                {
                    foreach (KeyValuePair<string, MaculatureAreaData> keyVal in this.cutsIncluded)
                    {
                        // Only a cut lying entirely within the start format counts; the first one
                        // found is used and any later one is logged.
                        if (keyVal.Value.StartFormat == this.startFormatNb && keyVal.Value.EndFormat == this.startFormatNb)
                        {
                            if (cutStart < double.MaxValue)
                            {
                                WriteProtocolLogs.WriteErrorMessage("DPP: This shouldn't be the case - more than one cut. (" 
                                    + this.startFormatNb + ")");
                            }
                            else
                            {
                                cutStart = keyVal.Value.StartAbsPosition;
                                cutFormatStart = keyVal.Value.StartFormatStart;
                            }
                        }
                    }
                }
                
                if (cutStart < double.MaxValue)
                {
                    // A head cut that starts at or after the start format's end adds nothing, so
                    // the head counts stay zero.
                    if (cutStart < this.startFormatEndPos)
                    {
                        laneDef.NbUsesWithCut(this.startPos, this.startFormatEndPos,
                            cutStart, cutFormatStart, this.startFormatEndPos, out nbCompleted, out nbPrev, out nbFoll);
                    }
                }
                else
                {
                    // With no head cut, the head spans from startPos to the start format's end,
                    // with MaxValue as the format-start argument.
                    laneDef.NbUsesWithoutCut(this.startFormatEndPos - this.startPos, false, double.MaxValue, out nbCompleted, out nbPrev, out nbFoll);
                }

                // Collects cuts that each sit within one middle format, excluding the first and
                // last formats.
                Dictionary<string, MaculatureAreaData> fullFormat = null;

                if (cutsIncluded != null &&
                    Enumerable.Any(cutsIncluded))

                {
                    fullFormat = new Dictionary<string, MaculatureAreaData>();
                    foreach (var keyVal in this.cutsIncluded)
                    {
                        if (keyVal.Value.StartFormat == keyVal.Value.EndFormat)
                        {
                            if (keyVal.Value.StartFormat > this.startFormatNb &&
                                keyVal.Value.EndFormat < this.endFormatNb)
                            {
                                fullFormat.Add(keyVal.Key, keyVal.Value);
                            }                            
                        }
                    }
                }

                cutStart = double.MaxValue;
                if (fullFormat != null &&
                    Enumerable.Any(fullFormat))
                {
                    // This is the count of formats by which looping should occur
                    for (uint sFormat = this.startFormatNb + 1; sFormat < this.endFormatNb; sFormat += 1)
                    {
                        // A middle format holding a cut is counted through NbUsesWithCut across
                        // that whole format; one without a cut adds the lane's full NbUses.
                        bool hasCut = false;
                        foreach (KeyValuePair<string, MaculatureAreaData> keyVal in fullFormat)
                        {
                            if (keyVal.Value.StartFormat == sFormat)
                            {
                                hasCut = true;
                                // these are full formats that exclude the 1st and the last format nos
                                laneDef.NbUsesWithCut(keyVal.Value.StartFormatStart, keyVal.Value.StartFormatEnd, keyVal.Value.StartAbsPosition,
                                    keyVal.Value.StartFormatStart, keyVal.Value.StartFormatEnd, out uint currNbCompleted, 
                                    out uint currNbPrev, out uint currNbFoll);
                                nbCompleted += currNbCompleted;
                                // If the previous format left partial uses and this format's
                                // leading partial count equals them, they join into completed
                                // uses; with 2 left over and 2 leading, 2 more are completed. A
                                // mismatch is only logged, and nbFoll then takes this format's
                                // trailing count.
                                if (nbFoll > 0)
                                {
                                    if (currNbPrev == nbFoll)
                                    {
                                        nbCompleted += currNbPrev;
                                    }
                                    else
                                    {
                                        WriteProtocolLogs.WriteMessage(Log.LogLevel.INFORMATION, "Should be more precise that this - nbPrev "
                                            + nbFoll + " vs nbFoll " + currNbPrev + ".");
                                    }
                                }
                                nbFoll = currNbFoll;
                            }
                        }
                        if (!hasCut)
                        {
                            nbCompleted += laneDef.NbUses;
                        }
                    }
                }
                else
                {
                    // No middle cuts: each middle format adds NbUses, so formats 3 to 7 add three
                    // times NbUses for formats 4, 5 and 6. The subtraction cannot underflow
                    // because endFormatNb is greater here.
                    nbCompleted += ((this.endFormatNb - this.startFormatNb) - 1) * laneDef.NbUses;
                }

                // Looks for a tail cut in the same way as for the head: a cut lying entirely in
                // the end format, the first one used and any later one logged.
                double cutEnd = double.MaxValue;
                double cutEndFormatEnd = double.MaxValue;

                if (this.cutsIncluded != null)
                {
                    foreach (KeyValuePair<string, MaculatureAreaData> keyVal in this.cutsIncluded)
                    {
                        if (keyVal.Value.StartFormat == this.endFormatNb && keyVal.Value.EndFormat == this.endFormatNb)
                        {
                            if (cutEnd < double.MaxValue)
                            {
                                WriteProtocolLogs.WriteErrorMessage("DPP: This shouldn't be the case - more than one cut. (" 
                                    + this.startFormatNb + ")");
                            }
                            else
                            {
                                cutEnd = keyVal.Value.StartAbsPosition;
                                cutEndFormatEnd = keyVal.Value.StartFormatEnd;
                            }
                        }
                    }
                }

                uint endNbCompleted, endNbPrev, endNbFoll;
                // The tail spans from the end format's start to endPos; its counts are kept apart
                // so they can be joined with the previous trailing partials.
                if (cutEnd < double.MaxValue)
                {
                    laneDef.NbUsesWithCut(this.endFormatStartPos, this.endPos,
                        cutEnd, this.endFormatStartPos, cutEndFormatEnd, out endNbCompleted, out endNbPrev, out endNbFoll);
                }
                else
                {
                    laneDef.NbUsesWithoutCut(this.endPos - this.endFormatStartPos, false, double.MaxValue, 
                        out endNbCompleted, out endNbPrev, out endNbFoll);
                }

                nbCompleted += endNbCompleted;
                // Joins the tail's leading partials with the uses left over from before, the same
                // as between middle formats. The tail's trailing count then becomes the final
                // nbFoll, while nbPrev keeps the head's leading count.
                if (nbFoll > 0)
                {
                    if (endNbPrev == nbFoll)
                    {
                        nbCompleted += endNbPrev;
                        nbFoll = 0;
                    }
                    else
                    {
                        WriteProtocolLogs.WriteMessage(Log.LogLevel.INFORMATION, "Should be more precise that this - nbPrev "
                            + nbFoll + " vs nbFoll " + endNbPrev + ".");
                    } 
                }
                nbFoll = endNbFoll;
            }
            else
            {
                // When the start format number is above the end format number, nothing is counted:
                // the case is logged and all outputs stay zero.
                WriteProtocolLogs.WriteMessage(Log.LogLevel.ERROR, "Somehow the start of this section is after the end? "
                    + this.startFormatNb + " vs " + this.endFormatNb + ".");
            }
        }
    }
}
