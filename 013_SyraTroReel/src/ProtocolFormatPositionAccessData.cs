using System;
using System.Windows;
using System.Runtime.Serialization;

namespace SyraTro.Reel
{
    [DataContract]
    public class ProtocolFormatPositionAccessData
    {
        [DataMember]
        double formatLength;

        [DataMember]
        double formatWidth;

        [DataMember]
        double currFormatWidth;

        [DataMember]
        double currFormatOffset;

        [DataMember]
        double finalCoordsOffset;

        [DataMember]
        protected bool turnDirectionMode;  // ProtocolX is then displayed as x multiplied by (-1)

        // all lengths in meter
        internal ProtocolFormatPositionAccessData(bool turnMode, double fWidth, double fLength, double currFWidth, double currFOffset, double coordsOffset)
        {
            // Widths and length must be positive. The current format must fit within the full
            // width within FailEpsVal, e.g. with fWidth 2.0 and currFOffset 0.3, currFWidth may be
            // at most 1.4. The coordinate offset must not be negative.
            if (fWidth <= 0.0 || fLength <= 0.0 || currFWidth <= 0.0 || Math.Abs(currFOffset) >= fWidth / 2.0 || (Math.Abs(currFOffset) + currFWidth / 2.0) > fWidth / 2.0 + ReadWriteCoords.FailEpsVal || coordsOffset < 0.0)
                throw new ReelDataException("Illegal reel format access parameters.");

            formatWidth = fWidth;
            formatLength = fLength;
            currFormatWidth = currFWidth;
            currFormatOffset = currFOffset;
            finalCoordsOffset = coordsOffset;

            turnDirectionMode = turnMode;
        }

        /// <summary>
        /// The setter is empty so that serialization can write the property while the value always
        /// comes from the field.
        /// </summary>
        [DataMember]
        internal bool TurnDirectionMode
        {
            get { return turnDirectionMode; }
            private set { }
        }

        [DataMember]
        internal double FormatLength
        {
            get { return formatLength; }
            private set { }
        }

        [DataMember]
        internal double CurrFormatWidth
        {
            get { return currFormatWidth; }
            private set { }
        }

        [DataMember]
        protected double HalfFormatLength // always in reference to the moving row direction
        {
            get { return formatLength / 2.0; }
            private set { }
        }

        [DataMember]
        double HalfFormatWidth // always from left to right
        {
            get { return formatWidth / 2.0; }
            set { }
        }

        [DataMember]
        private double CurrFormatLeft // standard
        {
            // The current format is centred at currFormatOffset, e.g. offset 0.2 and width 1.0
            // give a left edge of -0.3 and a right edge of 0.7.
            get { return currFormatOffset - currFormatWidth / 2.0; }
            set { }
        }

        [DataMember]
        private double CurrFormatRight // standard
        {
            get { return currFormatOffset + currFormatWidth / 2.0; }
            set { }
        }

        // All coordinates in this system below are always in the standard orientation!
        // That is with ProtocolY in direction of the movement and ProtocolX towards the right.
        internal bool IsSectionInOrigFormat(Rect section)
        {
            // FailEpsVal lets edges lie marginally outside the full format without triggering
            // clipping.
            if (Math.Abs(section.Bottom) > HalfFormatLength + ReadWriteCoords.FailEpsVal || Math.Abs(section.Top) > HalfFormatLength + ReadWriteCoords.FailEpsVal || Math.Abs(section.Left) > HalfFormatWidth + ReadWriteCoords.FailEpsVal || Math.Abs(section.Right) > HalfFormatWidth + ReadWriteCoords.FailEpsVal)
                return false;

            return true;
        }

        // standard coords
        private bool IsSectionInFormat(Rect section)
        {
            // x is checked against the current format and y against the full length, since length
            // never narrows.
            if (section.Top < -HalfFormatLength - ReadWriteCoords.FailEpsVal || section.Bottom > HalfFormatLength + ReadWriteCoords.FailEpsVal || section.Left < CurrFormatLeft - ReadWriteCoords.FailEpsVal || section.Right > CurrFormatRight + ReadWriteCoords.FailEpsVal)
                return false;

            return true;
        }

        // standard coords
        private bool AreCoordsInFormat(double start, double end)
        {
            if (start < CurrFormatLeft - ReadWriteCoords.FailEpsVal || end > CurrFormatRight + ReadWriteCoords.FailEpsVal)
                return false;

            return true;
        }

        // standard coords
        private bool AreXCoordsInFormat(double x)
        {
            if (x < CurrFormatLeft - ReadWriteCoords.FailEpsVal || x > CurrFormatRight + ReadWriteCoords.FailEpsVal)
                return false;

            return true;
        }

        // standard coords
        private bool AreYCoordsInFormat(double y)
        {
            if (Math.Abs(y) > HalfFormatLength + ReadWriteCoords.FailEpsVal)
                return false;

            return true;
        }

        // return the given section with eventually clipped coords according to this standard format
        // with standart coords
        internal Rect AdaptToOrigFormat(Rect section)
        {
            double top = section.Top;
            // Only the magnitude is clipped, while Math.Sign keeps the side, e.g. y -0.8 with half
            // length 0.5 becomes -0.5.
            if (Math.Abs(section.Top) > HalfFormatLength)
                top = Math.Sign(section.Top) * HalfFormatLength;
            double bottom = section.Bottom;
            if (Math.Abs(section.Bottom) > HalfFormatLength)
                bottom = Math.Sign(section.Bottom) * HalfFormatLength;

            double left = section.Left;
            if (Math.Abs(section.Left) > HalfFormatWidth)
                left = Math.Sign(section.Left) * HalfFormatWidth;
            double right = section.Right;
            if (Math.Abs(section.Right) > HalfFormatWidth)
                right = Math.Sign(section.Right) * HalfFormatWidth;

            return new Rect(new Point(left, top), new Point(right, bottom));
        }

        // return the given section with eventually clipped coords according to the current format
        // standard coords in/out
        private Rect AdaptToCurrFormat(Rect section)
        {
            if (!IsSectionInOrigFormat(section))
                section = AdaptToOrigFormat(section);

            double left = section.Left;
            double right = section.Right;

            // An edge lying beyond the opposite current edge is clamped to that edge, so a section
            // fully outside gives zero width.
            if (section.Left < CurrFormatLeft)
                left = CurrFormatLeft;
            else
                if (section.Left > CurrFormatRight)
                left = CurrFormatRight;
            if (section.Right > CurrFormatRight)
                right = CurrFormatRight;
            else
                if (section.Right < CurrFormatLeft)
                right = CurrFormatLeft;

            return new Rect(new Point(left, section.Top), new Point(right, section.Bottom));
        }

        // standard coords in/out
        private double AdaptXToCurrFormat(double x)
        {
            if (x < CurrFormatLeft)
                return CurrFormatLeft;

            if (x > CurrFormatRight)
                return CurrFormatRight;

            return x;
        }

        // Standard format section: From -width / 2 to width / 2 in x, and from - length / 2 to length /2 ins y (in whole format row direction).
        [DataMember]
        internal Rect StandardFormatSection
        {
            // Covers only the current width, while its length is the full format length.
            get { return new Rect(CurrFormatLeft, -HalfFormatLength, currFormatWidth, formatLength); }
            set { }
        }

        // Standard full format section: From -width / 2 to width / 2 in x, and from - length / 2 to length /2 in y (in whole format row direction).
        [DataMember]
        internal Rect StandardFullFormatSection
        {
            // Covers the full format width centred at 0.
            get { return new Rect(-HalfFormatWidth, -HalfFormatLength, formatWidth, formatLength); }
            set { }
        }

        // This is: Format section in directed coords with user offset: standard format section (user offset), directed coords!
        [DataMember]
        internal Rect StandardUpperLeftFormatSection
        {
            get { return TransForwardSectionToUpperLeftCoords(StandardFormatSection); }
            private set { }
        }

        // This is: current standard format section transformed into standard coords, turn direction mode, user offset and DisplayX factor
        [DataMember]
        internal Rect CurrentUpperLeftFormatSection
        {
            get { return TransForwardSectionToCurrDirectionAndUpperLeftCoords(StandardFormatSection); }
            private set { }
        }

        // Transform the given section in standard coords and extended values to left top coords (directed coords)
        // The section coordinates are clipped to the current format!
        internal Rect TransForwardSectionToUpperLeftCoords(Rect section)
        {
            if (!IsSectionInOrigFormat(section))
                section = AdaptToOrigFormat(section);

            Rect resRec = AdaptToCurrFormat(section);
            // Shifts the current left edge to 0 and the format top to 0, e.g. with left -0.3, x
            // -0.3 becomes 0.0 and y -HalfFormatLength becomes 0.0.
            resRec.Offset(-CurrFormatLeft, HalfFormatLength);              // standard coords

            resRec.Offset(finalCoordsOffset, 0.0);                         // upper left coords
            return resRec;
        }

        // Transform the given format section in standard coords and extended values to left top coords (directed coords)
        internal Rect TransForwardSectionToCurrDirectionAndUpperLeftCoords(Rect section)
        {
            if (!IsSectionInOrigFormat(section))
                section = AdaptToOrigFormat(section);

            // transform first to standard from standard coords:
            if (turnDirectionMode)     // Film is retracted!
            {
                Rect resRec = AdaptToCurrFormat(section);
                // Mirroring both axes swaps the edges, so the negated Right becomes the new Left
                // and the negated Bottom becomes the new Top, keeping width and height positive.
                resRec = new Rect(turnDirectionMode ? -resRec.Right : resRec.Left, turnDirectionMode ? -resRec.Bottom : resRec.Top, resRec.Width, resRec.Height);
                // After mirroring, the right edge moves to 0, e.g. with right 0.7, x 0.7 maps to
                // 0.0 and x -0.3 maps to 1.0.
                resRec.Offset(CurrFormatRight, HalfFormatLength);          // standard coords
                resRec.Offset(finalCoordsOffset, 0.0);                     // upper left coords
                return resRec;
            }

            return TransForwardSectionToUpperLeftCoords(section);
        }

        // Transform the given format section in standard coords and extended values to left top coords (directed coords)
        internal Rect TransForwardSectionToCurrDirectionAndUpperLeftCoordsWithoutClip(Rect section)
        {
            Rect resRec = TransForwardSectionToCurrDirectionWithoutClip(section);
            // Without clipping, the full format width is used for the shift instead of the current
            // format edge, so x counts from the full format's left edge.
            resRec.Offset(HalfFormatWidth, HalfFormatLength);              // left upper coords

            return resRec;
        }

        // Transform the given section in standard coords to standard coords and extended values (turn direction mode transformation)
        // Only depends on the retraction or forward mode of the film not by the protocol orientation
        internal Rect TransForwardSectionToCurrDirection(Rect section)
        {
            if (!IsSectionInOrigFormat(section))
                section = AdaptToOrigFormat(section);

            Rect resRec = AdaptToCurrFormat(section);

            if (turnDirectionMode)     // Film is retracted!
            {
                Rect resRec2 = new Rect(turnDirectionMode ? -resRec.Right : resRec.Left, turnDirectionMode ? -resRec.Bottom : resRec.Top, resRec.Width, resRec.Height);
                return resRec2;
            }

            return resRec;
        }

        internal Rect TransForwardSectionToCurrDirectionWithoutClip(Rect section)
        {
            return new Rect(turnDirectionMode ? -section.Right : section.Left, turnDirectionMode ? -section.Bottom : section.Top, section.Width, section.Height);
        }

        // Transform the given section in upper left coords to standard coords and extended values to standard coords  (turn direction mode transformation)
        internal Rect TransSectionFromUpperLeftCoordsAndDirection(Rect section)
        {
            Rect resRec = Rect.Empty;
            if (turnDirectionMode)
            {
                Rect offset = new Rect(section.Left, section.Top, section.Width, section.Height);
                offset.Offset(-finalCoordsOffset, 0.0);
                // This undoes the turned forward transform: the offset is removed first, then the
                // shift, then the mirror is applied.
                offset.Offset(-CurrFormatRight, -HalfFormatLength);   // from upper left to standard directed coords.
                resRec = new Rect(turnDirectionMode ? -offset.Right : offset.Left, turnDirectionMode ? -offset.Bottom : offset.Top, offset.Width, offset.Height);
            }
            else
            {
                resRec = new Rect(section.Left, section.Top, section.Width, section.Height);
                resRec.Offset(-finalCoordsOffset, 0.0);
                resRec.Offset(CurrFormatLeft, -HalfFormatLength);   // from upper left to standard directed coords.
            }
            // Results outside the current format are clipped back to it, so the output always lies
            // inside StandardFormatSection.
            if (!IsSectionInFormat(resRec))
                resRec = AdaptToCurrFormat(resRec);
            return resRec;
        }

        // Transform the given coordinate into directed coords with extended values and clipping to the standard format
        internal double TransStandXToDirectedUpperLeftCoords(double x)
        {
            double d = AdaptXToCurrFormat(x);
            if (turnDirectionMode)
                d = -d + CurrFormatRight;
            else
                d -= CurrFormatLeft;

            d += finalCoordsOffset;

            return d;
        }

        // Transform the given x coordinate in standard coords to a directed coordinate with extended values and clipping to the standard format
        internal double TransStandXToDirectedCoords(double x)
        {
            double d = AdaptXToCurrFormat(x);
            if (turnDirectionMode)
                d = -d;

            d += finalCoordsOffset;

            return d;
        }

        // Transform back into standard coords and extended values and clipping to the standard format
        internal double TransXFromDirectedUpperLeftCoordsToStand(double x)
        {
            double d = x - finalCoordsOffset;
            if (turnDirectionMode)
                d = -d + CurrFormatRight;
            else
                d += CurrFormatLeft;
            if (!AreXCoordsInFormat(d))
                d = AdaptXToCurrFormat(d);

            return d;
        }

        // Transform the given coordinate (left to right standard) into left upper move direction coordinate system
        internal double TransYToDirectedUpperLeftCoords(double y)
        {
            if (turnDirectionMode)
                return -y + HalfFormatLength;
            else
                return y + HalfFormatLength;
        }
    };

    [DataContract]
    public class OrigFormatAccess : ProtocolFormatPositionAccessData
    {
        /// <summary>
        /// The full format is the current format here, with no offset, no coordinate shift and no
        /// turning.
        /// </summary>
        internal OrigFormatAccess(double fWidth, double fLength) : base(false, fWidth, fLength, fWidth, 0, 0)  // false, means left to right!
        {
        }
    };


    // offsets given by the user for the forward coordinates, so that the zero of the protocol is different from the zero of the reel and the zero of the treatment.
    // No order of the parameters given, thus reel may be in end before start!
    // Valid format parameters must always include the whole treatment width.
    // Coordinates given are without TreatmentXOffset!
    [DataContract]
    public class ReelProtocolPositionAccessData : ProtocolFormatPositionAccessData
    {
        [DataMember]
        double reelStartFormat;

        [DataMember]
        double reelEndFormat;

        [DataMember]
        double currPartStartFormat;

        [DataMember]
        double currPartEndFormat;

        [DataMember]
        uint reelForwardOffsetFormats;              // from formats + pics on old reel + before this treatment!

        // dependent on dirFlag, reelOffset, reelStart, reelEnd, currPartStart, currPartEnd!
        [DataMember]
        int firstFormatOnCurrentReel;

        [DataMember]
        int firstFormatOnReel;

        [DataMember]
        int lastFormatOnCurrentReel;

        [DataMember]
        int lastFormatOnReel;

        [DataMember]
        double lastReelFormatEndPos;       // from start!
        [DataMember]
        double lastCurrPartFormatEndPos;   // from start
        [DataMember]
        double lastValidPos;               // from start
        [DataMember]
        double firstReelFormatStartPos;    // from start
        [DataMember]
        double firstCurrPartFormatStartPos; // from start
        [DataMember]
        double firstValidPos;               // from start

        [DataMember]
        double reelForwardOffsetPos;                // from formats already found on reel (or discarded)

        // all lengths in meter, the boundaries are in format fractions.
        internal ReelProtocolPositionAccessData(bool turnDirFlag, double fWidth, double fLength, double reelStart, double reelEnd, double currFWidth, double currFOffset, double currPartStart, double currPartEnd, double reelOffset, double xOffset)
            : base(turnDirFlag, fWidth, fLength, currFWidth, currFOffset, xOffset)
        {
            if (((reelEnd - reelStart < 0.0) || (reelOffset < 0.0) || (currPartEnd - currPartStart < 0.0)) && ((currPartStart >= reelStart) && (currPartEnd <= reelEnd)))
                throw new ReelDataException("Illegal reel format access parameters.");

            reelStartFormat = reelStart;
            reelEndFormat = reelEnd;
            currPartStartFormat = currPartStart;
            currPartEndFormat = currPartEnd;
            // Rounds up so a partial format of forward offset counts as a whole format, e.g.
            // reelOffset 2.5 m with FormatLength 1.0 m gives 3 formats and reelForwardOffsetPos
            // 3.0 m.
            reelForwardOffsetFormats = (uint)Math.Ceiling(reelOffset / FormatLength);               // round up!

            firstFormatOnCurrentReel = calcFirstValidFormatFromReelStart(currPartStartFormat);
            firstFormatOnReel = calcFirstValidFormatFromReelStart(reelStartFormat);
            lastFormatOnCurrentReel = calcLastValidFormatFromReelEnd(currPartEndFormat);
            lastFormatOnReel = calcLastValidFormatFromReelEnd(reelEndFormat);

            // The last format's end equals formatNb * FormatLength, because numbering starts at 1.
            lastReelFormatEndPos = lastFormatOnReel * FormatLength;
            lastCurrPartFormatEndPos = lastFormatOnCurrentReel * FormatLength;
            lastValidPos = currPartEndFormat * FormatLength;

            // The start of a format is (formatNb - 1) * FormatLength, e.g. format 3 with
            // FormatLength 1.0 starts at 2.0.
            firstReelFormatStartPos = (firstFormatOnReel - 1) * FormatLength;
            firstCurrPartFormatStartPos = (firstFormatOnCurrentReel - 1) * FormatLength;
            firstValidPos = currPartStartFormat * FormatLength;

            reelForwardOffsetPos = reelForwardOffsetFormats * FormatLength;
        }


        [DataMember]
        internal int LastFormatOnCurrentReel
        {
            get { return lastFormatOnCurrentReel; }
            private set { }
        }

        [DataMember]
        internal int LastFormatOnReel
        {
            get { return lastFormatOnReel; }
            set { }
        }

        [DataMember]
        internal int FirstFormatOnCurrentReel
        {
            get { return firstFormatOnCurrentReel; }
            private set { }
        }

        // reel length = format length * number of formats (> 0.0!), so not with forward offset
        // The length of the reel inserted in the scanning device (between part boundaries if necessary, not between reel boundaries). But this length is then directed by turn or direction! Forward or backward.
        [DataMember]
        internal double ReelLength
        {
            // Measured between the raw part boundaries, so it can be shorter than
            // ReelLengthAllFormats, which runs to whole format edges.
            get { return lastValidPos - firstValidPos; }
            private set { }
        }

        // the reel and offset to first inserted format not taken into account, so the reel may also be longer (reelLength is taken instead of length)
        [DataMember]
        internal double ReelLengthAllFormats
        {
            get { return lastCurrPartFormatEndPos - firstCurrPartFormatStartPos; }
            private set { }
        }

        // first reel coordinate (valid film (reel) start position)
        [DataMember]
        internal double FirstValidReelPosition
        {
            // Taking the minimum of both ends keeps this correct when turnDirectionMode reverses
            // the order of the reel positions.
            get { return Math.Min(ReelPosition(firstValidPos), ReelPosition(lastValidPos)); }
            private set { }
        }

        // last reel coordinate (valid film (reel) end position)
        [DataMember]
        internal double LastValidReelPosition
        {
            // The maximum is taken for the same reason, since the turned direction swaps which end
            // is larger.
            get { return Math.Max(ReelPosition(firstValidPos), ReelPosition(lastValidPos)); }
            private set { }
        }

        /// first reel coordinate (format start position on film (reel) start position)
        [DataMember]
        internal double FirstReelPosition
        {
            get { return reelForwardOffsetPos; }
            private set { }
        }

        // last reel coordinate (format end position on film (reel) end position)
        [DataMember]
        internal double LastReelPosition
        {
            // This equals ReelLengthAllFormats shifted by the forward offset, so it matches
            // ReelPosition of the far format edge.
            get { return lastCurrPartFormatEndPos - firstCurrPartFormatStartPos + reelForwardOffsetPos; }
            private set { }
        }


        // current internal coord first format start position
        internal bool IsCurrentDirReelStart(int formatNb)
        {
            // When turned, the reel is entered from the end, so the current start is the last
            // format of the part.
            if (!turnDirectionMode)
                return formatNb == FirstFormatOnCurrentReel;
            return formatNb == LastFormatOnCurrentReel;
        }

        /// get the reel position (starting at 0 at film (reel)start) from a given internal position
        internal double ReelPosition(double pos)
        {
            // clamp value: caution: Clamping is cruicial for this algorithm, to concentrate on the relevant production reel.
            if (pos < firstValidPos)
                pos = firstValidPos;
            // Clamping comes before the mapping, so positions outside the valid part all map to
            // its boundary reel positions.
            if (pos > lastValidPos)
                pos = lastValidPos;

            // A worked case: firstCurrPartFormatStartPos 2, lastCurrPartFormatEndPos 10 and offset
            // 3. Forward, pos 4 gives 4 - 2 + 3 = 5; turned, it gives 10 - 4 + 3 = 9. When turned,
            // the reel is counted from the part's end.
            double d = (turnDirectionMode ? lastCurrPartFormatEndPos - pos : pos - firstCurrPartFormatStartPos) + reelForwardOffsetPos;
            return d;
        }

        /// get the internal coordinate from a given reel offset position
        internal double InternalFromReelPosition(double pos)
        {
            pos -= reelForwardOffsetPos;
            // This is the exact inverse of ReelPosition before clamping, e.g. reel position 9 when
            // turned gives 10 - (9 - 3) = 4.
            pos = turnDirectionMode ? lastCurrPartFormatEndPos - pos : pos + firstCurrPartFormatStartPos;
            // clamp value: caution!: Clamping is cruicial for this algorithm, to concentrate on the relevant production reel.
            if (pos < firstValidPos)
                pos = firstValidPos;
            if (pos > lastValidPos)
                pos = lastValidPos;
            return pos;
        }

        internal bool IsFormatInCurrentRelPart(int formatNb)
        {
            if (formatNb < FirstFormatOnCurrentReel)
                return false;
            return formatNb <= LastFormatOnCurrentReel;
        }

        // considering also reel start and end and turn direction mode in the last reel format in part
        // first or last!
        // no forward offset!
        internal double PosFromFormatNb(int formatNb)
        {
            // Numbers outside the current part return the valid boundary positions instead of
            // extrapolating.
            if (formatNb < FirstFormatOnCurrentReel)
                return firstValidPos;
            if (formatNb > LastFormatOnCurrentReel)
                return lastValidPos;
            return (formatNb - 1) * FormatLength;   // count internally starting at 0!
        }

        // considering also reel start and end and turn direction mode
        // no forward offset!
        internal double PosFromFormatNbOffset(int formatNb, double offset)
        {
            double d = PosFromFormatNb(formatNb);
            d += offset;
            if (d < firstValidPos)
                d = firstValidPos;
            if (d > lastValidPos)
                d = lastValidPos;
            return d;
        }

        // considering also reel start and end and turn direction mode
        // the middle of the format is given for format coords, this returns the start coord
        // no forward offset!
        internal double FormatStartPosFromFormatNb(int formatNb)
        {
            if (formatNb < FirstFormatOnCurrentReel)
                return firstCurrPartFormatStartPos;
            if (formatNb > LastFormatOnCurrentReel)
                return lastCurrPartFormatEndPos;
            // PosFromFormatNb is used as the format middle here, so the start lies half a format
            // length before it.
            return PosFromFormatNb(formatNb) - HalfFormatLength;
        }

        // considering also reel start and end and turn direction mode
        // the middle of the format is given for format coords, this returns the end coord
        // no forward offset!
        internal double FormatEndPosFromFormatNb(int formatNb)
        {
            if (formatNb < FirstFormatOnCurrentReel)
                return firstCurrPartFormatStartPos;
            if (formatNb > LastFormatOnCurrentReel)
                return lastCurrPartFormatEndPos;
            return PosFromFormatNb(formatNb) + HalfFormatLength;
        }

        // correct to half foil length only if the difference is greater than the rounding error tolerance!
        // correction is not about fFormatLength but about 0 !!!!!
        internal bool CorrectionPos(double isPos, double newPos, out double correction)
        {
            bool fail = false;
            correction = newPos - isPos;
            // Differences below FailEpsVal count as rounding noise and become 0. Differences just
            // over half a format length snap to exactly plus or minus HalfFormatLength. Anything
            // larger sets the return value to true and zeroes the correction.
            if (Math.Abs(correction) < ReadWriteCoords.FailEpsVal)
                correction = 0.0;
            else
                if ((Math.Abs(correction) > HalfFormatLength) && (Math.Abs(correction) < HalfFormatLength + ReadWriteCoords.FailEpsVal))
                correction = Math.Sign(correction) * HalfFormatLength;
            else
                    if (Math.Abs(correction) > HalfFormatLength + ReadWriteCoords.FailEpsVal)
            {
                correction = 0.0;
                fail = true;
            }
            return fail;
        }

        // considering also reel start and end
        // correction is the correction (difference into half format length steps) to arrive at a format boundary from a defects position, given by the client.
        internal void FormatNbFromPos(double pos, bool largestFormatFlag, out int formatNb, out double correction)
        {
            // clamp value: caution: Clamping is cruicial for this algorithm, to concentrate on the relevant production reel, at start and end of the reel.
            if (pos < firstValidPos)
                pos = firstValidPos;
            if (pos > lastValidPos)
                pos = lastValidPos;

            double d = pos / FormatLength;
            // Near a boundary the tolerance picks the lower format, e.g. with FormatLength 1.0,
            // pos 2.0 gives 2 and pos 2.4 gives 3.
            formatNb = (int)Math.Ceiling(d - ReadWriteCoords.FailEpsVal);        // start at 1, d = 0.0, d = 1.0 will give 1, > 1.0 will give 2

            // Ceiling and floor agree only when pos sits on a boundary. Without largestFormatFlag
            // the following format is taken there (pos 2.0 gives 3), but never beyond
            // LastFormatOnReel.
            if (formatNb == (int)Math.Floor(d + ReadWriteCoords.FailEpsVal) && !largestFormatFlag)
                if (formatNb < LastFormatOnReel)
                    formatNb++;

            // The correction is measured from (formatNb - 1) * FormatLength, e.g. pos 2.4 with
            // formatNb 3 gives 2.4 - 2.0 = 0.4.
            CorrectionPos((formatNb - 1) * FormatLength, pos, out correction);
        }

        // considering also reel start and end: only find the format number to which the given reel offset position belongs!
        // if largestFormatFlag is set the largest format (including stand outs) is returned on pos = n * halffoil length! This is important on the first format! We need the second because we need to be on the first with the end coords!
        // In both cases the format number of the last format found on a reel is returned, corresponding to the last start position on the reel, even if only <= length! Next reel will start from there.
        internal uint FormatNbFromReelPos(double pos, bool largestFormat)
        {
            // clamp value: caution!
            if (pos < 0.0)
                pos = 0.0;
            // Reel positions are clamped to the span of whole formats in the current part, so
            // out-of-range input maps to the first or last format.
            if (pos > ReelLengthAllFormats)
                pos = ReelLengthAllFormats;

            double d = pos / FormatLength;
            uint res;
            if (largestFormat)
                res = (uint)Math.Ceiling(d - ReadWriteCoords.epsVal / FormatLength);        // start at 1, d = 0.0, d = 1.0 will give 1, > 1.0 will give 2
            else
                res = (uint)(Math.Floor(d + ReadWriteCoords.epsVal / FormatLength) + 1);
            return res;
        }

        internal double PosFromFormat(double formatFrac)
        {
            return formatFrac * FormatLength;
        }

        internal double FormatFromPos(double formatPos)
        {
            return formatPos / FormatLength;
        }


        //  find the valid format number from a given frac format
        internal static int calcValidFormatFromFracFormat(double fracFormatPos, out double fPart)
        {
            int fNb = calcFirstValidFormatFromReelStart(fracFormatPos);
            // fPart is the fraction past the start of the format before fNb, e.g. 2.3 gives fNb 3
            // and fPart 0.3, and 2.0 gives fNb 3 and fPart 0.0.
            fPart = fracFormatPos - fNb + 1.0; // we compute everywhere with start at 0, add 1 here to get to the correct protocol format
            return fNb;
        }

        internal static double calcFracFormatFromFormat(int formatNb, double fPart)
        {
            // This reverses calcValidFormatFromFracFormat, e.g. 3 with 0.3 gives 3 + (0.3 - 1) =
            // 2.3.
            double d = formatNb + (fPart - 1.0);    // we start everywhere with 0, not with 1!
            return d;
        }

        private int calcLastValidFormatFromReelEnd(double reelEnd)
        {
            // Rounds a fractional end up to the format it reaches into, e.g. 5.0 gives 5 and 5.2
            // gives 6. epsVal keeps 5.0000001 at 5.
            int largestFrac = (int)Math.Ceiling(reelEnd - ReadWriteCoords.epsVal);        // start at 1, d = 0.0, d = 1.0 will give 1, > 1.0 will give 2
            return largestFrac;
        }

        private static int calcFirstValidFormatFromReelStart(double reelStart)
        {
            // Formats are numbered from 1, and a start on or inside a format selects the next
            // whole format, e.g. 0.0 gives 1, 2.0 gives 3 and 2.3 gives 3. epsVal lets 1.9999999
            // count as 2.0 and so give 3.
            return (int)(Math.Floor(reelStart + ReadWriteCoords.epsVal) + 1.0);
        }
    }
}
