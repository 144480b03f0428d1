/*
 * Models one lane as a horizontal extent inherited from FullXCoords, plus a status and an array of
 * the lane's uses sorted with UseDefDataCompare. Construction looks up the lane's use ids in a
 * shared UsesData and takes the lane's left and right from the union of those uses' sections. The
 * counting methods cut a vertical band (or two bands around a cut) across the lane's full rect.
 * They pass each use that touches a band to CountUse, which adds it to one of three counters:
 * complete, completed by the previous format, or completed by the following format. SetEquiPartOf
 * and Move change the extent and drop the uses.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Windows;
using SyraTro.Logging;

namespace SyraTro.Reel
{
    [DataContract]
    [KnownType(typeof(ChangeableLaneDefData))]
    [KnownType(typeof(ChangeableUseDefData))]
    public class LaneDefData : FullXCoords
    {
        private static readonly double epsVal = ReadWriteCoords.epsVal;
        /// <summary>
        /// Starts as UseDefined in the building constructor and is carried over by the copy
        /// constructor.
        /// </summary>
        [DataMember]
        protected UseAreaStatusData.LStatus status;

        /// <summary>
        /// Pairs of use id and use, kept in UseDefDataCompare order; CountUse depends on that order
        /// because it scans the entries after a given index. Null when no listed id was found, and
        /// after SetEquiPartOf or Move.
        /// </summary>
        [DataMember]
        protected KeyValuePair<string, UseDefData>[] uses;

        /// <summary>
        /// The extent comes from the uses' sections when any are found, else from the current
        /// format section, else from the lane description itself.
        /// </summary>
        protected LaneDefData(IndividualLaneDescData cp, UsesData allUses, ProtocolFormatPositionAccessData posAccess)
        {
            status = UseAreaStatusData.LStatus.UseDefined;
            uses = null;

            // With no id list, an empty list or no UsesData, the extent is taken from the
            // description and uses stays null.
            if (cp.UseIds != null)
            {
                if (cp.UseIds.Count > 0)
                {
                    if (allUses != null)
                    {
                        // A repeated id in UseIds makes Dictionary.Add throw.
                        Dictionary<string, UseDefData> allUsesInLane = new Dictionary<string, UseDefData>();
                        // Rect.Empty marks that no section was seen yet; the first section
                        // replaces it and later ones are unioned in, so sections spanning x 10..30
                        // and 25..60 give 10..60.
                        Rect usesRect = Rect.Empty;

                        foreach (string id in cp.UseIds)
                        {
                            // Ids that are not in allUses are skipped without notice.
                            if (allUses.Uses.ContainsKey(id))
                            {
                                UseDefData use = allUses.Use(id);

                                allUsesInLane.Add(id, use);

                                if (usesRect == Rect.Empty)
                                {
                                    usesRect = use.Section_LeftUpperOrigin();
                                }
                                else
                                {
                                    usesRect.Union(use.Section_LeftUpperOrigin());
                                }
                            }
                        }
                        
                        if (allUsesInLane.Any())
                        {
                            uses = allUsesInLane.OrderBy(a => a, new UseDefDataCompare()).ToArray();
                        }

                        // None of the ids resolved, so the lane takes the horizontal span of the
                        // current format section.
                        if (usesRect == Rect.Empty)
                        {
                            usesRect = posAccess.CurrentUpperLeftFormatSection;
                        }

                        // Only Left and Right are passed on; the vertical size of the union is not
                        // used for the extent.
                        InitFull(usesRect.Left, usesRect.Right, posAccess); // New full instance
                    }
                    else
                    {
                        InitFull(cp, posAccess); // New full instance
                    }
                }
                else
                {
                    InitFull(cp, posAccess); // New full instance
                }
            }
            else
            {
                InitFull(cp, posAccess); // New full instance
            }
        }

        /// <summary>
        /// Copies status and each use pair into a new array; a null or empty source array leaves
        /// uses null.
        /// </summary>
        protected LaneDefData(LaneDefData cp) : base(cp)
        {
            status = cp.status;
            if (cp.uses != null)
            {
                if (cp.uses.Length > 0)
                {
                    uses = new KeyValuePair<string, UseDefData>[cp.uses.Length];
                    for (int i = 0; (i < cp.uses.Length); i++)
                    {
                        uses[i] = cp.uses[i];
                    }
                }
            }
        }

        [DataMember]
        public UseAreaStatusData.LStatus Status
        {
            get
            {
                return status;
            }

            set
            {
                status = value;
            }
        }

        /// <summary>
        /// Weighted count of uses: UseDefined counts 1, ReelEndUseDefined counts 0.5 and other
        /// statuses count 0. Math.Round rounds halves to even, so two UseDefined plus one
        /// ReelEndUseDefined give 2.5 and then 2, while one of each gives 1.5 and then 2.
        /// </summary>
        [DataMember]
        internal uint NbUses
        {
            get
            {
                if (uses != null)
                {
                    double nb = 0;

                    foreach (KeyValuePair<string, UseDefData> item in uses)
                    {
                        if (item.Value.Status == IndividualUseDescData.UseDescStatus.UseDefined)
                        {
                            nb += 1.0;
                        }
                        else if (item.Value.Status == IndividualUseDescData.UseDescStatus.ReelEndUseDefined)
                        {
                            nb += 0.5;
                        }
                    }

                    return ((uint)Math.Round(nb));
                }

                return 0;
            }

            // The setter is there so the property can be a data member; assigned values are
            // dropped and the count is always recomputed from uses.
            private set
            {
            }
        }

        /// <summary>
        /// A lane whose length is zero, negative or within the epsilon tolerance is invalid, and
        /// every counting method then reports zeros.
        /// </summary>
        internal bool IsValid()
        {
            return ((IsStartAndEndValid) && ((End_LeftUpperOrigin - Start_LeftUpperOrigin) > ReadWriteCoords.epsVal));
        }

        internal bool IsAssignedTo(FullXCoords extend)
        {
            return (IsValid() && Intersects(extend));
        }

        /// <summary>
        /// Returns the ids of the uses whose sections intersect extend. A lane without uses yields
        /// a single empty-string entry when its full rect intersects. The result is null, never
        /// empty, when the lane is invalid or nothing matched.
        /// </summary>
        internal List<string> AssignedTo(Rect extend)
        {
            List<string> res = null;

            if ((IsValid()))
            {
                res = new List<string>();

                if (uses != null)
                {
                    foreach (KeyValuePair<string, UseDefData> item in uses)
                    {
                        Rect r;

                        if (item.Value.Intersect(extend, out r))
                        {
                            res.Add(item.Key);
                        }
                    }
                }
                else if ((FullRect_LeftUpperOrigin.IntersectsWith(extend)))
                {
                    res.Add("");
                }

                if (res.Count == 0)
                {
                    res = null;
                }
            }

            return res;
        }

        /// <summary>
        /// Puts uses[uIndex] into one counter at most. UseDefined counts as complete.
        /// SectionDefined counts as previous when some later entry in the sorted array is
        /// UseDefined, and as following otherwise. Example: statuses SectionDefined, UseDefined at
        /// index 0 give nbPrev 1. Any other status adds nothing.
        /// </summary>
        private void CountUse(int uIndex , out uint nbComplete , out uint nbPrev , out uint nbFoll)
        {
            // Zeroed first so callers can add the outputs unconditionally.
            nbComplete = nbPrev = nbFoll = 0;

            if (uses != null)
            {
                if (uses.Count() >= uIndex)
                {
                    IndividualUseDescData.UseDescStatus uStatus = (uses[uIndex]).Value.Status;

                    if (uStatus == IndividualUseDescData.UseDescStatus.SectionDefined)
                    {
                        bool isPrevComplete = false;

                        // Only entries after uIndex are scanned.
                        for (int i = uIndex + 1; (i < uses.Length); i++)
                        {
                            if (uses[i].Value.Status == IndividualUseDescData.UseDescStatus.UseDefined)
                            {
                                isPrevComplete = true;
                                break;
                            }
                        }

                        if (isPrevComplete)
                        {
                            nbPrev++;
                        }
                        else
                        {
                            nbFoll++;
                        }
                    }
                    else
                    {
                        switch (uStatus)
                        {
                        case IndividualUseDescData.UseDescStatus.UseDefined:
                        {
                            nbComplete++;
                            break;
                        }
                        default:
                        {
                            break;
                        }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds two bands across the lane's width. The start band begins startOffset below the
        /// top and is cutOffsetToStart high. The end band is -cutOffsetToEnd high and ends at
        /// bottom + endOffsetToEnd. With a full rect of 0..100 and the offsets 10, 30, -40, -20,
        /// this gives bands 10..40 and 40..80, which meet at the cut.
        /// </summary>
        private void CountUsesRectsAroundCut(double startOffset , double cutOffsetToStart , double cutOffsetToEnd , double endOffsetToEnd , bool countAll ,
                                             out uint nbComplete , out uint nbPrev , out uint nbFoll)
        {
            nbComplete = nbPrev = nbFoll = 0;

            if (IsValid())
            {
                // The cut must lie strictly after the start band's origin and strictly before the
                // end, which the signs of both offsets encode.
                if (cutOffsetToStart > 0)
                {
                    if (cutOffsetToEnd < 0)
                    {
                        Rect rect = FullRect_LeftUpperOrigin;
                        Rect startRect = new Rect(rect.Left , rect.Top + startOffset , rect.Width , cutOffsetToStart);
                        Rect endRect = new Rect(rect.Left , rect.Bottom + cutOffsetToEnd + endOffsetToEnd , rect.Width , - cutOffsetToEnd);

                        if (startRect.Height > 0 && endRect.Height > 0)
                        {
                            uint nbC;
                            uint nbP;
                            uint nbF;

                            nbC = nbP = nbF = 0;

                            List<Rect> uUsesClipped = new List<Rect>();

                            if (uses != null)
                            {
                                if (uses.Any())
                                {
                                    Rect r;

                                    for (int i = 0; i < uses.Length; i++)
                                    {
                                        // Pass over the band before the cut. A use whose section
                                        // runs below the band's bottom is crossed by the cut, so
                                        // its clipped upper part is only recorded. Uses ending
                                        // inside the band are counted only when countAll is set.
                                        if (uses[i].Value.Intersect(startRect , out r))
                                        {
                                            if (uses[i].Value.Section_LeftUpperOrigin().Bottom > r.Bottom)
                                            {
                                                uUsesClipped.Add(r);
                                            }
                                            else if(countAll)
                                            {
                                                CountUse(i , out nbC , out nbP , out nbF);
                                                
                                                nbComplete += nbC;
                                                nbPrev += nbP;
                                                nbFoll += nbF;
                                            }
                                        }
                                    }
                                    
                                    for (int i = 0; i < uses.Length; i++)
                                    {
                                        // Pass over the band after the cut. A use that starts
                                        // above the band's top also crosses the cut. It is counted
                                        // when its lower part matches a recorded upper part: same
                                        // left and right within LargeFailEpsVal, and heights
                                        // adding up to the whole section height. Example: a
                                        // section 30..50 cut at 40 gives parts of 10 and 10, which
                                        // add up to 20. A use cut short by the bands' outer edges
                                        // fails this check and is not counted.
                                        if (uses[i].Value.Intersect(endRect , out r))
                                        {
                                            if (uses[i].Value.Section_LeftUpperOrigin().Top < r.Top)
                                            {
                                                if (uUsesClipped != null)
                                                {
                                                    if (uUsesClipped.Any())
                                                    {
                                                        foreach (Rect rClipped in uUsesClipped)
                                                        {
                                                            if (Math.Abs(r.Left - rClipped.Left) < ReadWriteCoords.LargeFailEpsVal)
                                                            {
                                                                if (Math.Abs(r.Right - rClipped.Right) < ReadWriteCoords.LargeFailEpsVal)
                                                                {
                                                                    if (Math.Abs(r.Height + rClipped.Height - uses[i].Value.Section_LeftUpperOrigin().Height) < ReadWriteCoords.LargeFailEpsVal)
                                                                    {
                                                                        CountUse(i , out nbC , out nbP , out nbF);

                                                                        nbComplete += nbC;
                                                                        nbPrev += nbP;
                                                                        nbFoll += nbF;
                                                                    }
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                            else if (countAll)
                                            {
                                                CountUse(i , out nbC , out nbP , out nbF);
                                                
                                                nbComplete += nbC;
                                                nbPrev += nbP;
                                                nbFoll += nbF;
                                            }
                                        }
                                    }

                                    return;
                                }
                            }

                            nbComplete = 0;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Offsets passed on, with format 0..100, start 10, cut 40, end 80: startOffset 10,
        /// cutOffsetToStart 30, cutOffsetToEnd -40, endOffsetToEnd -20. Uses entirely on one side
        /// of the cut are not counted (countAll false).
        /// </summary>
        internal void NbUsesWithCut(double startPos , double endPos , double cutPos , double formatStartPos , double formatEndPos ,
                                    out uint nbComplete , out uint nbPrev , out uint nbFoll)
        {
            nbComplete = nbPrev = nbFoll = 0;

            if (IsValid())
            {
                // The start..end range must lie inside the format; otherwise the method returns
                // zeros without logging.
                if (startPos >= formatStartPos && endPos <= formatEndPos)
                {
                    // The cut must lie strictly between start and end; otherwise an error is
                    // logged and all counts stay zero.
                    if (cutPos > startPos && endPos > cutPos)
                    {
                        CountUsesRectsAroundCut(startPos - formatStartPos , cutPos - startPos , cutPos - endPos , endPos - formatEndPos , false ,
                                                out nbComplete , out nbPrev , out nbFoll);
                    }
                    else
                    {
                        WriteProtocolLogs.WriteErrorMessage(
                            "CUT LaneDefData.NbUsesWithCut: startPos = " + startPos + " < " + cutPos +
                            " < " + endPos + " is not satisfied");
                    }
                }
            }
        }



        /// <summary>
        /// Counts uses at a cut measured against the whole format. With format 0..100 and a cut at
        /// 40, the bands are top+0..40 and the last 60 units. countAll is true, so every use inside
        /// either band is counted, and a use crossing the cut is counted when its two parts match.
        /// </summary>
        internal void NbUsesAtCut(double cutPos , double formatStartPos , double formatEndPos , out uint nbComplete , out uint nbPrev , out uint nbFoll)
        {
            nbComplete = nbPrev = nbFoll = 0;

            if (IsValid())
            {
                if (cutPos > formatStartPos && cutPos < formatEndPos)
                {
                    CountUsesRectsAroundCut(0 , cutPos - formatStartPos , cutPos - formatEndPos , 0 , true ,
                                            out nbComplete , out nbPrev , out nbFoll);
                }
                else
                {
                    // The cut is outside the format. Only SectionDefined uses are passed to
                    // CountUse, and only the following count is kept. A SectionDefined use
                    // therefore adds to nbFoll only when no UseDefined entry comes after it.
                    if (uses != null)
                    {
                        if (uses.Any())
                        {
                            uint nbC = 0;
                            uint nbP = 0;
                            uint nbF = 0;

                            for (int i = 0; i < uses.Length; i++)
                            {
                                if (uses[i].Value.Status == IndividualUseDescData.UseDescStatus.SectionDefined)
                                {
                                    CountUse(i, out nbC , out nbP , out nbF);
                                    nbFoll += nbF;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Counts the uses that touch one band of lengthInFormat across the lane's width. From the
        /// start, the band begins offset below the top. Otherwise it ends at bottom + offset.
        /// Example: a full rect of 0..100, length 30, offset -10 and fromStart false give the band
        /// 60..90.
        /// </summary>
        internal void NbUsesWithoutCut(double lengthInFormat , bool fromStart , double offset , out uint nbComplete , out uint nbPrev , out uint nbFoll)
        {
            Rect rect = Rect.Empty;

            nbComplete = nbPrev = nbFoll = 0;

            Rect fRect = FullRect_LeftUpperOrigin;

            if (IsValid())
            {
                // A non-positive length, or a band plus |offset| taller than the lane, leaves all
                // counts at zero.
                if (lengthInFormat > 0 && ((lengthInFormat + Math.Abs(offset)) <= (fRect.Bottom - fRect.Top)))
                {
                    if (fromStart)
                    {
                        rect = new Rect(fRect.Left , fRect.Top + offset , fRect.Width , lengthInFormat);
                    }
                    else
                    {
                        rect = new Rect(fRect.Left , fRect.Bottom + offset - lengthInFormat , fRect.Width , lengthInFormat);
                    }

                    uint nbC;
                    uint nbP;
                    uint nbF;

                    if (uses != null)
                    {
                        if (uses.Any())
                        {
                            nbC = nbP = nbF = 0;
                            
                            for (int i = 0; i < uses.Length; i++)
                            {
                                // Every use whose section intersects the band is classified by
                                // CountUse, whatever its position relative to the band edges.
                                if (uses[i].Value.Intersect(rect, out Rect r))
                                {
                                    CountUse(i, out nbC, out nbP, out nbF);

                                    nbComplete += nbC;
                                    nbPrev += nbP;
                                    nbFoll += nbF;
                                }
                            }

                            return;
                        }
                    }

                    if (Intersect(rect.Left , rect.Right , out double[] dummy))
                    {
                        nbComplete = 0;
                    }
                }
            }
        }

        /// <summary>
        /// Sets the extent to part index of start..end split into totalNb equal parts. Example:
        /// start 0, end 90, totalNb 3 and index 1 give a length of 30 and the part 30..60. The
        /// division is in double, so totalNb 0 does not throw. No uint index is below 0, so the
        /// method then returns false and leaves the lane unchanged.
        /// </summary>
        protected bool SetEquiPartOf(double start, double end, uint totalNb, uint index)
        {
            double length = (end - start) / totalNb;
            if (index < totalNb)
            {
                // The resized lane carries no uses, so the counting methods treat it as a lane
                // without uses.
                uses = null;

                double partStart = start + (index * length);
                double partEnd = start + ((index + 1) * length);

                InitFull(partStart, partEnd);
                return (true);
            }

            return (false);
        }

        /// <summary>
        /// Drops the uses before moving; the result is whatever base.Move returns.
        /// </summary>
        protected bool Move(double pos1, double pos2)
        {
            uses = null;

            return (base.Move(pos1, pos2));
        }
 
        /// <summary>
        /// Complete is explicitly 0, so the other members take 1 through 4 in declaration order.
        /// </summary>
        public enum UseStatus
        {
            Complete = 0,
            ToCompleteByPrevFormat,
            ToCompleteByFollFormat,
            Incomplete,
            Undef
        }
    }
}
