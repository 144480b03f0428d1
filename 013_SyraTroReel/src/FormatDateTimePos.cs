/*
 * Models positions on a reel as format-based date/time points and as ranges between two such
 * points. FormatDateTimePos adds a signed offset to the point it inherits from FormatDateTimeData.
 * The offset is kept either in reel coordinates or as a fraction of the format length, and that
 * offset is applied to every absolute position it reports. RangeFormatDateTimePos keeps two
 * endpoints in any order and reads them through StartFormatData and EndFormatData, which pick them
 * by absolute position. On that basis it offers unify, intersect, difference and containment tests
 * on absolute positions. Endpoints must go through the Complete… or UpdateAbsPositions methods
 * before their positions fit the current posAccess and cut list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.ServiceModel.Channels;

namespace SyraTro.Reel
{
    /// <summary>
    /// A single reel point: the inherited position shifted by lengthPosCoord, or by lengthFrac
    /// times the format length when the fraction is marked valid; start, end and position all
    /// report that same shifted value.
    /// </summary>
    [DataContract]
    public class FormatDateTimePos: FormatDateTimeData
    {
#region data
        /// <summary>
        /// Signed offset in reel coordinates added to the inherited position; negative when built
        /// as a start point from existing data.
        /// </summary>
        [DataMember]
        protected Double lengthPosCoord;
        /// <summary>
        /// Set only when the offset's magnitude exceeds epsVal, so tiny offsets are treated as no
        /// offset at all.
        /// </summary>
        [DataMember]
        protected Boolean lengthPosCoordValid;
        /// <summary>
        /// Offset as a fraction of posAccess.FormatLength; CompleteAndCalcAbsPosition turns it back
        /// into lengthPosCoord for the current format length.
        /// </summary>
        [DataMember]
        protected Double lengthFrac;
        /// <summary>
        /// When set, lengthFrac takes precedence over lengthPosCoord in GetRawAbsPosition,
        /// GetOrigFormat and CompleteAndCalcAbsPosition.
        /// </summary>
        [DataMember]
        protected Boolean lengthFracValid;
#endregion
#region constructor

        /// <summary>
        /// Builds the base point from posAccess and the cut list, then lets MoveTo place it at pos
        /// and derive the offset.
        /// </summary>
        internal FormatDateTimePos( Double pos, Boolean largestFormatFlag, ReelProtocolPositionAccessData posAccess, CutPositions cutPosList):base(posAccess, cutPosList)
        {
            MoveTo( pos, largestFormatFlag);
        }

        /// <summary>
        /// Copies the pattern's base data and then moves to pos, so the offset is recomputed rather
        /// than taken from the pattern.
        /// </summary>
        internal FormatDateTimePos(FormatDateTimeData pattern, Double pos, Boolean largestFormatFlag): base(pattern)
         {
             MoveTo( pos, largestFormatFlag);
         }

        /// <summary>
        /// Runs init so both offsets start at zero and both flags are cleared.
        /// </summary>
        protected FormatDateTimePos():base()
        {
            init();
        }

        protected FormatDateTimePos(FormatDateTimePos src) : base( src)
        {
            // With a null source only the base copy runs, and the offset fields keep their
            // defaults (zero and false).
            if( src != null)
            {
                this.lengthPosCoord = src.lengthPosCoord;
                this.lengthPosCoordValid = src.lengthPosCoordValid;
                this.lengthFracValid = src.lengthFracValid;
                this.lengthFrac = src.lengthFrac;
            }
        }

        /// <summary>
        /// Stores the distance between data's start and current position as the offset, signed by
        /// role. Example: AbsStartPosition 100 and AbsPosition 130 give +30 for end data and -30
        /// otherwise.
        /// </summary>
        internal FormatDateTimePos( FormatDateTimeData data, Boolean isEndData)
            : base(data)
        {
            this.lengthPosCoord = Math.Abs( data.AbsStartPosition - data.AbsPosition);
            if( !isEndData)
            {
                this.lengthPosCoord = -this.lengthPosCoord;
            }
            // A distance within epsVal, e.g. a point sitting on its own start, leaves the offset
            // marked invalid.
            this.lengthPosCoordValid = Math.Abs(this.lengthPosCoord) > ReadWriteCoords.epsVal;
            // The fraction is cleared so the coordinate offset just computed is the one in use.
            this.lengthFracValid = false;
            this.lengthFrac = 0;
        }
        #endregion
#region overrides

        /// <summary>
        /// Chooses the offset (fraction first, then coordinate, else 0) and hands it to
        /// GetRawAbsPositionInternalOff. Example: lengthFrac 0.25 with FormatLength 400 passes 100.
        /// </summary>
        internal override Boolean GetRawAbsPosition( Boolean topFlag, ReelProtocolPositionAccessData posAccess, out Double absPos)
        {
            absPos = 0;
            Double lengthToUse = 0;
            if( lengthFracValid)
            {
                lengthToUse = this.lengthFrac * posAccess.FormatLength;
            }
            else if( lengthPosCoordValid)
            {
                lengthToUse = this.lengthPosCoord;
            }

            return this.GetRawAbsPositionInternalOff( lengthToUse, posAccess, out absPos);
        }


        /// <summary>
        /// Returns the format value from calcFracFormatFromFormat for formatNb and a fraction that
        /// defaults to 1. Example: a coordinate offset of 50 with fLength 200 uses 0.25.
        /// </summary>
        internal override Double GetOrigFormat(Double fLength)
        {
            Double lengthFracToUse = 1;

            if (lengthFracValid)
            {
                lengthFracToUse = this.lengthFrac;
            }
            else if (lengthPosCoordValid)
            {
                lengthFracToUse = this.lengthPosCoord / fLength;
            }

            return ReelProtocolPositionAccessData.calcFracFormatFromFormat( formatNb, lengthFracToUse);
        }

        /// <summary>
        /// Valid when the base is valid and, if an offset exists, the shifted position lies the
        /// offset's magnitude away from the unshifted base position, within LargeFailEpsVal.
        /// </summary>
        internal override Boolean IsValid()
        {
            if ( !base.IsValid())
            {
                return false;
            }
            if (!this.lengthPosCoordValid)
            {
                return true;
            }

            // Example: base position 100 and offset -30 should give AbsPosition 70; |70-100| minus
            // 30 is 0, which passes.
            return Math.Abs(Math.Abs(this.AbsPosition - base.AbsPosition) - Math.Abs(lengthPosCoord)) < ReadWriteCoords.LargeFailEpsVal;
        }

        #region properties
        /// <summary>
        /// Always derived from the inherited position plus the offset; the empty setter makes
        /// assigned or deserialized values have no effect.
        /// </summary>
        [DataMember]
        public override Double AbsPosition
        {
            get
            {
                return this.MovedAbsPositionForInternalDist((lengthPosCoordValid) ? lengthPosCoord : 0);
            }

            set { }
        }

        /// <summary>
        /// A point has no extent, so start position equals AbsPosition.
        /// </summary>
        [DataMember]
        public override Double AbsStartPosition
        {
            get
            {
                return this.AbsPosition;
            }

            set { }
        }

        /// <summary>
        /// Same as AbsStartPosition: the end of a point is the point itself.
        /// </summary>
        [DataMember]
        public override Double AbsEndPosition
        {
            get
            {
                return this.AbsPosition;
            }

            set { }
        }
#endregion
#endregion

        /// <summary>
        /// Carries the start format's lead (start minus mean) over to this format's mean. If this
        /// point lies beyond that spot, one FormatLength is added, capped at LastValidReelPosition.
        /// Example: start 90 and mean 100 give -10; with own mean 500 the result is 490, and an end
        /// above 490 with length 40 gives 530.
        /// </summary>
        internal override Double PosAdaptedToFormatLength( FormatDateTimeData startFormatData)
        {
            Double frontPartLength = startFormatData.AbsStartPosition - startFormatData.AbsFormatMeanPosition;
            Double meanPos = AbsFormatMeanPosition;
            Double result = meanPos + frontPartLength;
            if( AbsEndPosition - meanPos > frontPartLength)
            {
                if( locPosAccess != null)
                {
                    result += locPosAccess.FormatLength;
                    if( result > locPosAccess.LastValidReelPosition)
                    {
                        result = locPosAccess.LastValidReelPosition;
                    }
                }
                else
                {
                    // Adding the format length needs locPosAccess, so a missing one is reported by
                    // an exception rather than a guessed length.
                    throw new ReelDataException("RFDTP:326 posAccess = null");
                }
            }
            return result;
        }

        /// <summary>
        /// The base MoveTo writes the offset straight into lengthPosCoord and returns a format
        /// value in origFormat.
        /// </summary>
        protected void MoveTo(Double pos, Boolean largestFormatFlag)
        {
            Double origFormat = 1;
            MoveTo( pos, largestFormatFlag, out this.lengthPosCoord, out origFormat);
            this.lengthPosCoordValid = Math.Abs( this.lengthPosCoord) > ReadWriteCoords.epsVal;
            // lengthFrac is refreshed only when the fraction flag is already set; this method
            // never sets that flag itself.
            if( this.lengthFracValid)
            {
                this.lengthFrac = origFormat;
            }
        }

        /// <summary>
        /// Links the base data to iniData, then copies its offset and fraction state so both
        /// describe the same shifted point.
        /// </summary>
        protected void link( FormatDateTimePos iniData)
        {
            base.link( iniData);

            this.lengthPosCoord = iniData.lengthPosCoord;
            this.lengthPosCoordValid = iniData.lengthPosCoordValid;
            this.lengthFracValid = iniData.lengthFracValid;
            this.lengthFrac = iniData.lengthFrac;
        }

        /// <summary>
        /// Resets the base first, then clears both offset representations so no offset applies.
        /// </summary>
        private void init()
        {
            base.init();
            this.lengthPosCoordValid = false;
            this.lengthPosCoord = 0;
            this.lengthFracValid = false;
            this.lengthFrac = 0;
        }

        /// <summary>
        /// The base is completed first; after that, a valid fraction is converted back into a
        /// coordinate offset for the current FormatLength, so position reads use the new length.
        /// </summary>
        internal override void CompleteAndCalcAbsPosition(ReelProtocolPositionAccessData posAccess, CutPositions cutPosList)
        {
            base.CompleteAndCalcAbsPosition( posAccess, cutPosList);
            if( lengthFracValid)
            {
                lengthPosCoord = lengthFrac * posAccess.FormatLength;
                this.lengthPosCoordValid = Math.Abs(lengthPosCoord) > ReadWriteCoords.epsVal;
            }
        }
    }


    #region range
    /// <summary>
    /// Orders ranges by ascending StartAbsPosition, with equal starts comparing as 0. Both
    /// arguments must be non-null because their properties are read directly.
    /// </summary>
    public class RangeIncreasingStartAbsPosSorter : IComparer<RangeFormatDateTimePos>
    {
        public RangeIncreasingStartAbsPosSorter()
        {
        }

        public int Compare( RangeFormatDateTimePos pos1, RangeFormatDateTimePos pos2)
        {
            if( pos1.StartAbsPosition < pos2.StartAbsPosition)
            {
                return -1;
            }
            if( pos1.StartAbsPosition > pos2.StartAbsPosition)
            {
                return 1;
            }
            return 0;
        }
    }

    /// <summary>
    /// A range between two FormatDateTimeData endpoints. The fields keep construction order, but
    /// all position logic reads them through StartFormatData and EndFormatData, which sort them by
    /// AbsPosition. A missing endpoint makes every property report 0 or an empty string.
    /// </summary>
    [DataContract]
    public class RangeFormatDateTimePos
    {
        #region data
        /// <summary>
        /// One of the two endpoints; not necessarily the lower position.
        /// </summary>
        [DataMember]
        protected FormatDateTimeData start;
        [DataMember]
        protected FormatDateTimeData end;
#endregion
        #region constr dstr

        /// <summary>
        /// Leaves both endpoints null, giving an empty range whose positions read 0 and whose
        /// IsValid is false.
        /// </summary>
        protected RangeFormatDateTimePos()
        {
            start = end = null;
        }

        /// <summary>
        /// Shares the source's endpoint objects rather than copying them, so later completion or
        /// moves on either range affect both. A null source leaves an empty range.
        /// </summary>
        internal RangeFormatDateTimePos( RangeFormatDateTimePos src)
        {
            if( src != null)
            {
                start = src.start;
                end = src.end;
            }
        }

        internal RangeFormatDateTimePos( Double pos1, Double pos2, ReelProtocolPositionAccessData posAccess, CutPositions cutPosList)
        {
            Double p1, p2;
            // In turn-direction mode the larger position becomes the start point. Example: pos1 10
            // and pos2 50 give start 10, end 50 normally, and start 50, end 10 when turned.
            if (posAccess.TurnDirectionMode)
            {
                p1 = Math.Max(pos1, pos2);
                p2 = Math.Min(pos1, pos2);
            }
            else
            {
                p1 = Math.Min(pos1, pos2);
                p2 = Math.Max(pos1, pos2);
            }
            // The start is built with largestFormatFlag true and the end with false.
            start = new FormatDateTimePos(p1, true, posAccess, cutPosList);
            end = new FormatDateTimePos(p2, false, posAccess, cutPosList);
        }

        internal RangeFormatDateTimePos(FormatDateTimeData fPos1, Double pos1, FormatDateTimeData fPos2, Double pos2)
        {
            // Whichever template comes first by CompareByOccurence, with ties going to fPos1,
            // becomes the start, and it is moved to the position given with it.
            if ( FormatDateTimeData.CompareByOccurence( fPos1, fPos2) <= 0)
            {
                start = new FormatDateTimePos(fPos1, pos1, true);
                end = new FormatDateTimePos(fPos2, pos2, false);
            }
            else
            {
                start = new FormatDateTimePos(fPos2, pos2, true);
                end = new FormatDateTimePos(fPos1, pos1, false);
            }
        }

        internal RangeFormatDateTimePos(FormatDateTimeData pos1, FormatDateTimeData pos2)
        {
            // Stores the given objects themselves, ordered by CompareByOccurence; if either is
            // null, both fields are cleared.
            if ((pos1 != null) && (pos2 != null))
            {
                if (FormatDateTimeData.CompareByOccurence(pos1, pos2) <= 0)
                {
                    start = pos1;
                    end = pos2;
                }
                else
                {
                    start = pos2;
                    end = pos1;
                }
            }
            else
            {
                start = end = null;
            }
        }

        #endregion
#region base

        #region get pos
        /// <summary>
        /// Both endpoint calls always run, and their results are sorted with Min/Max so startRange
        /// never exceeds endRange. Returns false, with both outputs 0, when an endpoint is missing.
        /// </summary>
        internal Boolean GetRawAbsPosition(ReelProtocolPositionAccessData posAccess, out Double startRange, out Double endRange)
        {
            startRange = endRange = 0;
            if ( ( start != null) && (end != null))
            {
                Double absPos1, absPos2;

                Boolean startOk = start.GetRawAbsPosition(true, posAccess, out absPos1);
                Boolean endOk = end.GetRawAbsPosition(false, posAccess, out absPos2);

                startRange = Math.Min(absPos1, absPos2);
                endRange = Math.Max(absPos1, absPos2);
                return startOk & endOk;
            }

            return false;
        }

        /// <summary>
        /// Unlike the position methods, this reads start and end in field order, not sorted by
        /// position; the results are not reordered.
        /// </summary>
        internal Boolean GetOrigFormats(Double fLength, out Double startRange, out Double endRange)
        {
            startRange = endRange = 0;
            if ((start != null) && (end != null))
            {
                startRange = start.GetOrigFormat(fLength);
                endRange = end.GetOrigFormat(fLength);
                return true;
            }

            return false;
        }
        #endregion
        /// <summary>
        /// True when either endpoint, not only the start, has the same format as the argument.
        /// </summary>
        internal Boolean StartsWithFormat(FormatDateTimeData format)
        {
            if ((start != null) && (end != null))
            {
                return start.IsSameFormat(format) || end.IsSameFormat(format);
            }
            return false;
        }

        /// <summary>
        /// Checks the positionally lower endpoint for being the reel start format.
        /// </summary>
        internal Boolean StartsWithReelStartFormat()
        {
            if ((start != null) && (end != null))
            {
                return this.StartFormatData.IsReelStartFormat();
            }
            return false;
        }

        /// <summary>
        /// Compares the positionally lower endpoints of both ranges; rangeToMatch must be non-null
        /// and complete or its StartFormatData is null.
        /// </summary>
        internal Boolean StartsWith(RangeFormatDateTimePos rangeToMatch)
        {
            if ((start != null) && (end != null))
            {
                return this.StartFormatData.IsSameFormat(rangeToMatch.StartFormatData);
            }
            return false;
        }

        /// <summary>
        /// Needs a length above epsVal; a point-sized range or one with a missing endpoint (both
        /// positions 0) is invalid.
        /// </summary>
        internal virtual Boolean IsValid()
        {
            return this.EndAbsPosition - this.StartAbsPosition > ReadWriteCoords.epsVal;
        }

        /// <summary>
        /// Builds a new range from fresh FormatDateTimeData copies of src's two fields, independent
        /// of this instance; a null src gives null.
        /// </summary>
        internal RangeFormatDateTimePos Copy(RangeFormatDateTimePos src)
        {
            if (src != null)
            {
                RangeFormatDateTimePos posRange = new RangeFormatDateTimePos();

                posRange.start = new FormatDateTimeData(src.start);
                posRange.end = new FormatDateTimeData(src.end);

                return posRange;
            }
            return null;
        }

        /// <summary>
        /// Reports the range in the chosen frame and the format numbers of both endpoints. When
        /// adaptToFormatLength is false, endPos is always EndAbsPosition. Returns false, with all
        /// outputs zero, if an endpoint is missing or the mode is not handled.
        /// </summary>
        public Boolean GetPosInFormat(ReelData.PosInFormatMode startPosInFormat, Boolean adaptToFormatLength, out Double startPos, out Double endPos, out UInt32 startFormatNb, out UInt32 endFormatNb)
        {
            startPos = endPos = 0;
            startFormatNb = endFormatNb = 0;
            FormatDateTimeData startFormatData = this.StartFormatData;
            FormatDateTimeData endFormatData = this.EndFormatData;
            if ((startFormatData != null) && (endFormatData != null))
            {
                switch (startPosInFormat)
                {
                    // The end may be pushed into the following format by PosAdaptedToFormatLength,
                    // which uses the start format's lead.
                    case ReelData.PosInFormatMode.AllPos:
                        {
                            startPos = StartAbsPosition;
                            endPos = adaptToFormatLength ?
                                endFormatData.PosAdaptedToFormatLength(startFormatData) : EndAbsPosition;
                        }
                        break;
                    // Both ends snap to their formats' mean positions when adapting.
                    case ReelData.PosInFormatMode.FormatMean:
                        {

                            startPos = startFormatData.AbsFormatMeanPosition;
                            endPos = adaptToFormatLength ?
                                endFormatData.AbsFormatMeanPosition : EndAbsPosition;
                        }
                        break;
                    // Snaps to the start of the first format and, when adapting, to the end of the
                    // last format.
                    case ReelData.PosInFormatMode.FormatStart:
                        {

                            startPos = startFormatData.AbsFormatStartPosition;
                            endPos = adaptToFormatLength ?
                                endFormatData.AbsFormatEndPosition : EndAbsPosition;
                        }
                        break;
                    default:
                        {
                            return false;
                        }
                }
                // Format numbers are filled only on success, so callers should not read them after
                // a false result.
                startFormatNb = startFormatData.FormatNb;
                endFormatNb = endFormatData.FormatNb;
                return true;
            }
            return false;
        }

        #region properties
        /// <summary>
        /// Like the other public properties, this is computed on every read; its empty setter
        /// discards serialized input.
        /// </summary>
        [DataMember]
        public Double StartAbsPosition
        {
            get
            {
                FormatDateTimeData dateTimeData = this.StartFormatData;

                if (dateTimeData != null)
                {
                    return dateTimeData.AbsStartPosition;
                }
                return 0;
            }
            private set { }
        }

        /// <summary>
        /// Time text of the lower endpoint, or an empty string if the range is incomplete.
        /// </summary>
        [DataMember]
        public string StartTime
        {
            get
            {
                FormatDateTimeData dateTimeData = this.StartFormatData;

                if (dateTimeData != null)
                {
                    return dateTimeData.Time;
                }
                return "";
            }
            private set { }
        }

        /// <summary>
        /// Uses the upper endpoint's end position; 0 when the range is incomplete.
        /// </summary>
        [DataMember]
        public Double EndAbsPosition
        {
            get
            {
                FormatDateTimeData dateTimeData = this.EndFormatData;

                if (dateTimeData != null)
                {
                    return dateTimeData.AbsEndPosition;
                }
                return 0;
            }
            private set { }
        }

        /// <summary>
        /// Time text of the upper endpoint, or an empty string when incomplete.
        /// </summary>
        [DataMember]
        public string EndTime
        {
            get
            {
                FormatDateTimeData dateTimeData = this.EndFormatData;

                if (dateTimeData != null)
                {
                    return dateTimeData.Time;
                }
                return "";
            }
            private set { }
        }

        /// <summary>
        /// Derived from the sorted endpoints, so it is never negative for a complete range and is 0
        /// for an empty one.
        /// </summary>
        [DataMember]
        public Double Length
        {
            get
            {
                return this.EndAbsPosition - this.StartAbsPosition;
            }
            private set { }
        }

        /// <summary>
        /// Unlike the other properties, this has a public setter, but it also discards the value.
        /// </summary>
        [DataMember]
        public UInt32 StartFormat
        {
            get
            {
                FormatDateTimeData dateTimeData = this.StartFormatData;

                if (dateTimeData != null)
                {
                    return dateTimeData.FormatNb;
                }
                return 0;
            }
            set { }
        }

        [DataMember]
        public UInt32 EndFormat
        {
            get
            {
                FormatDateTimeData dateTimeData = this.EndFormatData;

                if (dateTimeData != null)
                {
                    return dateTimeData.FormatNb;
                }
                return 0;
            }
            set { }
        }

        /// <summary>
        /// Format start position of the lower endpoint.
        /// </summary>
        [DataMember]
        public Double StartFormatStart
        {
            get
            {
                FormatDateTimeData dateTimeData = this.StartFormatData;

                if (dateTimeData != null)
                {
                    return dateTimeData.AbsFormatStartPosition;
                }
                return 0;
            }
            private set { }
        }

        /// <summary>
        /// The lower endpoint's format end, read through GetFormatEndPosition(true).
        /// </summary>
        [DataMember]
        public Double StartFormatEnd
        {
            get
            {
                FormatDateTimeData dateTimeData = this.StartFormatData;

                if (dateTimeData != null)
                {
                    return dateTimeData.GetFormatEndPosition( true);
                }
                return 0;
            }
            private set { }
        }

        /// <summary>
        /// The upper endpoint's format start, read through GetFormatStartPosition(false).
        /// </summary>
        [DataMember]
        public Double EndFormatStart
        {
            get
            {
                FormatDateTimeData dateTimeData = this.EndFormatData;

                if (dateTimeData != null)
                {
                    return dateTimeData.GetFormatStartPosition( false);
                }
                return 0;
            }
            private set { }
        }
        #endregion

        /// <summary>
        /// Inclusive check on format numbers: a range from format 3 to 5 contains 3, 4 and 5. An
        /// incomplete range contains none.
        /// </summary>
        public Boolean IsFormatIn(UInt32 format)
        {
            FormatDateTimeData dateTimeDataStart = this.StartFormatData;
            FormatDateTimeData dateTimeDataEnd = this.EndFormatData;
            if ((dateTimeDataStart != null) && (dateTimeDataEnd != null))
            {
                return (dateTimeDataStart.FormatNb <= format) && (format <= dateTimeDataEnd.FormatNb);
            }

            return false;
        }

        /**
      * @brief IsIn: checks the given range with this instance
      * @param start:   start position
      * @param end:     end position
      * @return true: if the specified range fits
      */
        public Boolean IsIn(Double start, Double end)
        {
            // Both bounds are inclusive: range 10..20 is in 10..20 but not in 11..20.
            return (this.StartAbsPosition >= start) && (this.EndAbsPosition <= end);
        }

        /// <summary>
        /// Spans from the earlier start to the later end without checking for overlap, so 10..20
        /// and 30..40 unify to 10..40. The new range shares endpoint objects with its inputs, and a
        /// null argument gives null.
        /// </summary>
        public RangeFormatDateTimePos Unify(RangeFormatDateTimePos rangeToUnify)
        {
            RangeFormatDateTimePos unifiedRange = null;
            if (rangeToUnify != null)
            {
                unifiedRange = new RangeFormatDateTimePos(
                    (rangeToUnify.StartAbsPosition < this.StartAbsPosition) ? rangeToUnify.StartFormatData : StartFormatData,
                    (rangeToUnify.EndAbsPosition > this.EndAbsPosition) ? rangeToUnify.EndFormatData : EndFormatData);
            }
            return unifiedRange;
        }

        public RangeFormatDateTimePos Intersect(RangeFormatDateTimePos rangeToMatch)
        {
            Boolean startRangeToMatch, endRangeToMatch;
            return Intersect(rangeToMatch, out startRangeToMatch, out endRangeToMatch);
        }

        /// <summary>
        /// Overlap is strict, so ranges that only touch (one ends where the other starts) give
        /// null. Each flag is true when rangeToMatch supplies that bound. Example: this 10..50 and
        /// other 20..60 give 20..50 with the start flag true and the end flag false.
        /// </summary>
        public RangeFormatDateTimePos Intersect(RangeFormatDateTimePos rangeToMatch, out Boolean startRangeToMatch, out Boolean endRangeToMatch)
        {
            RangeFormatDateTimePos intersection = null;
            endRangeToMatch = startRangeToMatch = false;
            if (rangeToMatch != null)
            {
                if ((this.StartAbsPosition < rangeToMatch.EndAbsPosition) && (this.EndAbsPosition > rangeToMatch.StartAbsPosition))
                {
                    startRangeToMatch = rangeToMatch.StartAbsPosition > this.StartAbsPosition;
                    endRangeToMatch = rangeToMatch.EndAbsPosition < this.EndAbsPosition;
                    intersection = new RangeFormatDateTimePos(
                        startRangeToMatch ? rangeToMatch.StartFormatData : StartFormatData,
                        endRangeToMatch ? rangeToMatch.EndFormatData : EndFormatData);
                }
            }
            return intersection;
        }

        /// <summary>
        /// Returns the parts of this range lying before and after rangeToMatch. Example: this
        /// 10..50 against 20..30 gives 10..20 and 30..50. A range wholly inside rangeToMatch gives
        /// false with both outputs null.
        /// </summary>
        public Boolean DifferenceTo(RangeFormatDateTimePos rangeToMatch, out RangeFormatDateTimePos diffRangeBefore, out RangeFormatDateTimePos diffRangeAfter)
        {
            Boolean differences = false;
            diffRangeBefore = diffRangeAfter = null;
            if (rangeToMatch != null)
            {
                if ((this.StartAbsPosition < rangeToMatch.StartAbsPosition) || (this.EndAbsPosition > rangeToMatch.EndAbsPosition))
                {
                    differences = true;
                    if (this.StartAbsPosition < rangeToMatch.StartAbsPosition)
                    {
                        // If this range ends at or before the other starts, the whole range is the
                        // before-part and shares this range's endpoints.
                        if (this.EndAbsPosition <= rangeToMatch.StartAbsPosition)
                        {
                            diffRangeBefore = new RangeFormatDateTimePos(this);
                        }
                        else
                        {
                            // Otherwise new FormatDateTimePos endpoints are created at this start
                            // and at the other range's start.
                            diffRangeBefore = new RangeFormatDateTimePos(this.StartFormatData, this.StartAbsPosition,
                                rangeToMatch.StartFormatData, rangeToMatch.StartAbsPosition);
                        }
                        // Empty or inverted pieces are dropped. The flag reset is balanced by the
                        // final return, which still reports any piece that remains.
                        if (!(diffRangeBefore.StartAbsPosition < diffRangeBefore.EndAbsPosition))
                        {
                            diffRangeBefore = null;
                            differences = false;
                        }
                    }
                    if (this.EndAbsPosition > rangeToMatch.EndAbsPosition)
                    {
                        // If this range starts at or after the other's end, the whole range is the
                        // after-part.
                        if (this.StartAbsPosition >= rangeToMatch.EndAbsPosition)
                        {
                            diffRangeAfter = new RangeFormatDateTimePos(this);
                        }
                        else
                        {
                            diffRangeAfter = new RangeFormatDateTimePos(rangeToMatch.EndFormatData, rangeToMatch.EndAbsPosition,
                                this.EndFormatData, this.EndAbsPosition);
                        }
                        if (!(diffRangeAfter.StartAbsPosition < diffRangeAfter.EndAbsPosition))
                        {
                            diffRangeAfter = null;
                            differences = false;
                        }
                    }
                }
            }
            // True when any piece survived, even if an empty piece on the other side cleared the
            // flag.
            return differences || (diffRangeBefore != null) || (diffRangeAfter != null);
        }


        /// <summary>
        /// Shares Intersect's strict overlap rule, so touching ranges do not intersect.
        /// </summary>
        public Boolean IntersectsWith(RangeFormatDateTimePos rangeToMatch)
        {
            Boolean startRangeToMatch, endRangeToMatch;
            return (Intersect(rangeToMatch, out startRangeToMatch, out endRangeToMatch) != null);
        }

        /// <summary>
        /// rangeToMatch counts as contained when the overlap is as long as it, within
        /// LargeFailEpsVal. Example: this 10..50 and other 20..30 overlap 20..30, length 10 each,
        /// so true.
        /// </summary>
        public Boolean Contains(RangeFormatDateTimePos rangeToMatch)
        {
            Boolean startRangeToMatch, endRangeToMatch;
            RangeFormatDateTimePos intersection = Intersect(rangeToMatch, out startRangeToMatch, out endRangeToMatch);

            if (intersection != null)
            {
                return Math.Abs( intersection.Length - rangeToMatch.Length) < ReadWriteCoords.LargeFailEpsVal;
            }

            return false;
        }

        /// <summary>
        /// Strict comparison; equal ends give false.
        /// </summary>
        internal Boolean EndsAfter(RangeFormatDateTimePos rangeToCompare)
        {
            return this.EndAbsPosition > rangeToCompare.EndAbsPosition;
        }

        /// <summary>
        /// Strict comparison; equal starts give false.
        /// </summary>
        internal Boolean StartsBefore(RangeFormatDateTimePos rangeToCompare)
        {
            return this.StartAbsPosition < rangeToCompare.StartAbsPosition;
        }

        internal Boolean EndsWithStartOrBefore(RangeFormatDateTimePos rangeToCompare)
        {
            // Tolerates an end up to LargeFailEpsVal past the other range's start, so nearly
            // touching ranges still count as ending before it.
            return this.EndAbsPosition <= rangeToCompare.StartAbsPosition + ReadWriteCoords.LargeFailEpsVal;
        }
#endregion

#region private
        /// <summary>
        /// The endpoint with the lower AbsPosition; on a tie the start field wins. Null if either
        /// field is missing.
        /// </summary>
        [DataMember]
        private FormatDateTimeData StartFormatData
        {
            get
            {
                if ((start == null) || (end == null))
                {
                    return null;
                }

                return (start.AbsPosition <= end.AbsPosition) ? start : end;
            }
            set { }
        }

        /// <summary>
        /// The complement of StartFormatData: on a tie the end field is returned, so the two never
        /// pick the same object.
        /// </summary>
        [DataMember]
        private FormatDateTimeData EndFormatData
        {
            get
            {
                if ((start == null) || (end == null))
                {
                    return null;
                }
                return ( start.AbsPosition <= end.AbsPosition) ? end: start;
            }
            set { }
        }

        #endregion

#region internal
        /// <summary>
        /// If the reel has no length over all formats, both endpoints are dropped and the range
        /// becomes empty. Otherwise both are recomputed first and then the end is moved: before the
        /// follower's start field if there is a follower, else by MoveToEnd(null).
        /// </summary>
        internal void CompleteFromFollowerCalcAbsPositions( RangeFormatDateTimePos follower, ReelProtocolPositionAccessData posAccess, CutPositions cutPosList)
        {
            if (posAccess.ReelLengthAllFormats > 0)
            {
                if (start != null)
                {
                    start.CompleteAndCalcAbsPosition( posAccess, cutPosList);
                }
                if (end != null)
                {
                    end.CompleteAndCalcAbsPosition( posAccess, cutPosList);
                    if (follower != null)
                    {
                        end.MoveToPredecessorOf(follower.start);
                    }
                    else
                    {
                        end.MoveToEnd(null);
                    }
                }
            }
            else
            {
                start = end = null;
            }
        }

        /// <summary>
        /// Same completion as for a follower, but the end is moved by MoveToEnd with last; the two
        /// branches amount to MoveToEnd(last).
        /// </summary>
        internal void CompleteUntilLastCalcAbsPositions( FormatDateTimeData last, ReelProtocolPositionAccessData posAccess, CutPositions cutPosList)
        {
            if (posAccess.ReelLengthAllFormats > 0)
            {
                if (start != null)
                {
                    start.CompleteAndCalcAbsPosition( posAccess, cutPosList);
                }
                if (end != null)
                {
                    end.CompleteAndCalcAbsPosition( posAccess, cutPosList);
                    if (last != null)
                    {
                        end.MoveToEnd(last);
                    }
                    else
                    {
                        end.MoveToEnd(null);
                    }
                }
            }
            else
            {
                start = end = null;
            }
        }

        /// <summary>
        /// Recomputes whichever endpoints exist, without the reel-length check or end moves of the
        /// methods above.
        /// </summary>
        internal void CompleteAndCalcAbsPosition(ReelProtocolPositionAccessData posAccess, CutPositions cutPosList)
        {
            if (start != null)
            {
                start.CompleteAndCalcAbsPosition(posAccess, cutPosList);
            }

            if (end != null)
            {
                end.CompleteAndCalcAbsPosition(posAccess, cutPosList);
            }
        }

        /// <summary>
        /// Passes the cut list to each existing endpoint; missing endpoints are skipped.
        /// </summary>
        internal void UpdateAbsPositions(CutPositions cutPosList)
        {
            if (start != null)
            {
                start.UpdateAbsPosition(cutPosList);
            }

            if (end != null)
            {
                end.UpdateAbsPosition(cutPosList);
            }
        }


        /// <summary>
        /// Shares src's endpoint objects with this range; a null src leaves the current endpoints
        /// unchanged.
        /// </summary>
        protected void link(RangeFormatDateTimePos src)
        {
            if (src != null)
            {
                start = src.start;
                end = src.end;
            }
        }


        /// <summary>
        /// Adds the lower endpoint, by position, to the report element; nothing is added for an
        /// incomplete range.
        /// </summary>
        internal virtual void AddStartToReportElem(ReportElement rElem)
        {
            if (this.StartFormatData != null)
            {
                this.StartFormatData.AddToReportElem(rElem);
            }
        }

        /// <summary>
        /// Adds the upper endpoint, by position; skipped when the range is incomplete.
        /// </summary>
        internal virtual void AddEndToReportElem(ReportElement rElem)
        {
            if (this.EndFormatData != null)
            {
                this.EndFormatData.AddToReportElem(rElem);
            }
        }
        #endregion
    }
    #endregion
}
