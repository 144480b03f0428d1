/*
 * Gives an order protocol editing access on top of read access, by keeping working copies of the
 * lane definition and the cut pattern and forwarding reel operations to the loaded protocol.
 * LoadProtocol builds the working lanes and pattern from the protocol. SaveOrderLaneDef and
 * InsertCutPattern change only these copies and set a changed flag. UpdateProt later writes
 * flagged changes back into the protocol. Reel operations such as deleting, renaming, closing,
 * cutting and appending reels check that a protocol is loaded and throw OrderProtocolException
 * otherwise. The lane and cut pattern methods instead return false or null when their data is
 * missing.
 */
namespace SyraTro.Reel
{
    using System.Collections.Generic;
    using System.Linq;


    using System.IO;
    using System;

    public class OrderProtocolFullAccess : OrderProtocolReadAccess
    {
        /// <summary>
        /// Set by a successful SaveOrderLaneDef; cleared once UpdateProt has written the lanes, or
        /// when the working data is rebuilt.
        /// </summary>
        private bool lanesChanged;
        /// <summary>
        /// Working lane definition; stays null unless the protocol has a current use description
        /// set, order info and an original format.
        /// </summary>
        private UsesAndLanesData currUsesLaneDef;

        /// <summary>
        /// Working cut pattern; null until the protocol supplies one for the step or GetCutPattern
        /// generates a default.
        /// </summary>
        private ChangeableReelCutPattern currCutPattern;
        private bool cutPatternChanged;

        #region Construction / Creation Methods
        /// <summary>
        /// Constructor
        /// </summary>
        protected OrderProtocolFullAccess()
        {
            this.lanesChanged = false;
            this.currUsesLaneDef = null;
            this.currCutPattern = null;
            this.cutPatternChanged = false;
        }

        /// <summary>
        /// The working lanes and pattern are rebuilt with a null step id after loading, so any
        /// unsaved edits are dropped.
        /// </summary>
        protected void LoadProtocol(string orderProtocolFileName, System.IO.FileStream orderProtocolFileStream, string orderProtSchema)
        {
            base.LoadProtocol(orderProtocolFileName, orderProtocolFileStream, orderProtSchema);
            this.InitLanesAndCutsFromProtocol(null);
        }
        #endregion

        #region Order Protocol Activities
        public bool SetReelDeleted(string reelId, bool delete, CustomerReelIdModeData custIdCalcMode)
        {
            if (this.orderProtocol == null)
            {
                throw new OrderProtocolException("Order protocol has not been loaded!");
            }

            return this.orderProtocol.SetReelDeleted(reelId, delete, custIdCalcMode);
        }

        public bool SetCustomerReelId(string reelId, string newId)
        {
            if (this.orderProtocol == null)
            {
                throw new OrderProtocolException("Order protocol has not been loaded!");
            }

            return this.orderProtocol.SetCustomerReelId(reelId, newId);
        }

        public bool SetReportDone(string reelId, string reportId)
        {
            if (this.orderProtocol == null)
            {
                throw new OrderProtocolException("Attempt to set reporting status without loaded protocol!");
            }

            return this.orderProtocol.SetReportDone(reelId, reportId);
        }

        /// <summary>
        /// Does nothing beyond the load check when no reel is open. The reel data is saved first.
        /// The close step is then built from the open reel's step and the length statistics, and
        /// added to every reel involved, before the open reel is closed.
        /// </summary>
        public void CloseReel(string reelId, AllProdProtocolDataAccess protData, ReelLanesLengthStats lanesLenStats)
        {
            if (this.orderProtocol == null)
            {
                throw new OrderProtocolException("Order protocol has not been loaded!");
            }

            if (this.openReelAccess != null)
            {
                this.SaveReel(reelId, protData);
                ProcessStepDef closeReelStep = new ProcessStepDef(this.openReelAccess.Step(reelId), lanesLenStats);
                this.orderProtocol.AddProcessStepToReel(this.openReelAccess.ReelsInvolved(reelId), closeReelStep);
                this.openReelAccess.Close(reelId);
            }
        }

        /// <summary>
        /// isEditable turns false as soon as any reel has a step other than a reserved one. The
        /// lanes are returned either way and may be null.
        /// </summary>
        public Dictionary<string, LaneDefData> GetLanes(out bool isEditable)
        {
            isEditable = true;

            Dictionary<string, ReelDefData> reels = this.ReelsProductionInfo;
            foreach (ReelDefData prodInfo in reels.Values)
            {
                if (prodInfo.HasOtherThanReservedSteps())
                {
                    // Reels have been processed. Leave protocol as is:
                    isEditable = false;
                    break;
                }
            }

            return this.Lanes;
        }

        private Dictionary<string, LaneDefData> Lanes
        {
            get
            {
                if (this.currUsesLaneDef != null)
                {
                    if (this.currUsesLaneDef.Lanes != null)
                    {
                        return this.currUsesLaneDef.Lanes.Lanes;
                    }
                }

                return null;
            }
        }
        /// <summary>
        /// Returns false without inserting when protLoc is null or its data is already present. On
        /// success the package file of protLoc is deleted.
        /// </summary>
        public bool InsertNewProtocolData(ProtocolAndOrderLocationData protLoc, string reelProtocolSchema,
            CustomerReelIdModeData idMode, bool isClientCustId, string machine, bool isValid, bool cut,
            string cutIdMode)
        {
            if (this.orderProtocol == null)
            {
                throw new OrderProtocolException("Attempt to insert new data without loaded order protocol!");
            }
            if (protLoc == null || this.ProtocolDataAlreadyIn((ProtocolLocationData)protLoc))
            {
                return false;
            }

            bool result = this.orderProtocol.InsertNewProtocol(protLoc, reelProtocolSchema, idMode, isClientCustId, machine, isValid, cut, cutIdMode);

            // Initial new reel situation: no lanes, no pattern
            if (result && this.currUsesLaneDef == null && this.currCutPattern == null)
            {
                this.InitLanesAndCutsFromProtocol(machine);
            }

            if (result)
            {
                protLoc.DeletePackageFile();
            }

            return result;
        }

        /// <summary>
        /// Pending edits are appended to the protocol here and nowhere else. Each flag is cleared
        /// after its write, so a second call does not append the same edit twice.
        /// </summary>
        public void UpdateProt()
        {
            if (this.orderProtocol == null)
            {
                throw new OrderProtocolException("Attempt to update order protocol without loaded protocol!");
            }

            // Save changed use descriptions:
            if (this.lanesChanged)
            {
                _ = this.orderProtocol.ExtendUseDescriptionsByEdit("LaneEditor", this.currUsesLaneDef);
                this.lanesChanged = false; // done
            }

            // Save new cut pattern:
            if (this.cutPatternChanged )
            {
               _ = this.orderProtocol.ExtendCutPatterns(this.currCutPattern);
              
                this.cutPatternChanged = false; // done
            }
        }
        /// <summary>
        /// Returns false when laneCoords is null, when there is no working lane definition, or when
        /// an open reel is not empty. On success a process step with the reserved step id at index
        /// 4 and the new lane count is added to the reels. The lanes reach the protocol only
        /// through UpdateProt.
        /// </summary>
        public bool SaveOrderLaneDef(string user, List<double[]> laneCoords)
        {
            bool result = false;

            if (laneCoords != null)
            {
                if (this.currUsesLaneDef != null)
                {
                    result = false;
                    if (this.openReelAccess != null)
                    {
                        if (!this.openReelAccess.IsEmpty())
                        {
                            return false;
                        }
                    }

                    result = this.currUsesLaneDef.ReplaceLanesWith(laneCoords);
                    if (result)
                    {
                        ProcessStepOp newLanesStep = new ProcessStepOp(user, ProcessStepOp.ReservedStepIds[4]);
                        this.orderProtocol.AddNewLaneNbProcessStepToReels(newLanesStep, laneCoords.Count);

                        this.lanesChanged = true;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Returns one array of lane ids per cut element, in lane key order, or null when no lanes
        /// are defined.
        /// </summary>
        public List<string[]> GetCutPattern()
        {
            if (this.currUsesLaneDef != null)
            {
                if (this.currUsesLaneDef.Lanes != null)
                {
                    if (this.currUsesLaneDef.Lanes.Lanes != null)
                    {
                        string[] lanes = this.currUsesLaneDef.Lanes.Lanes.Keys.ToArray();

                        if (this.currCutPattern == null)
                        {
                            // No cut pattern present: Generate a cut pattern consisting of a single cut
                            List<string[]> result = new List<string[]>();
                            for (int laneNb = 0; laneNb < lanes.Length; laneNb++)
                            {
                                result.Add(new string[] { lanes[laneNb] });
                            }

                            List<ushort> cutDefForAll = new List<ushort>();
                            for (ushort laneNb = 0; laneNb < this.currUsesLaneDef.Lanes.Lanes.Keys.Count; laneNb++)
                            {
                                cutDefForAll.Add(1);
                            }
                            this.currCutPattern = new ChangeableReelCutPattern(new ReelCutElemDefSet(cutDefForAll),
                                999.99 /* dummy*/, null, null, Constants.ReelCuttingIdModes[0]);

                            return result;
                        }
                        else
                        {
                            // return the actual cut pattern.
                            List<string[]> result = new List<string[]>();
                            // Beginning of the lane tags for the next cut element:
                            uint cutStartIndex = 0;

                            // Cut elements are group sizes taken over the lanes in order. For
                            // lanes A to E and elements 2,2,3, the result is [A,B],[C,D],[E],
                            // because Math.Min trims the last group to the one lane left. For
                            // elements 3,3,1 the result is [A,B,C],[D,E]: the last element starts
                            // at index 6, past the lanes, and is skipped.
                            foreach (ushort cutLen in this.currCutPattern.ReelCutElems.GetCutElemDefs())
                            {
                                if (cutStartIndex + 1 <= lanes.Length)
                                {
                                    string[] newCut = new string[Math.Min(cutLen, lanes.Length - cutStartIndex)];
                                   
                                    for (ushort laneNb = 0; laneNb < cutLen && cutStartIndex + laneNb < lanes.Length; laneNb++)
                                    {
                                        newCut[laneNb] = lanes[cutStartIndex + laneNb];
                                    }

                                    result.Add(newCut);
                                }

                                cutStartIndex += cutLen;
                            }
                           
                            return result;
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// 999.99 is returned when there is no pattern, the same value a generated default pattern
        /// carries.
        /// </summary>
        public double CutPatternLength
        {
            get
            {
                if (this.currCutPattern != null)
                {
                    return this.currCutPattern.LengthDemand;
                }

                return 999.99; // Default: unknown
            }
        }

        /// <summary>
        /// Null means no pattern exists and the default mode applies.
        /// </summary>
        public string CutPatternIdMode
        {
            get
            {
                if (this.currCutPattern != null)
                {
                    return this.currCutPattern.IdMode;
                }

                // Use default:
                return null;
            }
        }
        /// <summary>
        /// Works only when a pattern already exists, either loaded or generated by GetCutPattern;
        /// otherwise it returns false. Lane ids are checked only when lanes are defined and
        /// non-empty.
        /// </summary>
        public bool InsertCutPattern(List<string[]> laneIds, double length, string idMode, List<string> stepIds)
        {
            if (this.currCutPattern != null)
            {
                // Check: Do the request parameters match the defined lanes?
                if (this.currUsesLaneDef != null)
                {
                    if (this.currUsesLaneDef.Lanes != null)
                    {
                        if ( this.currUsesLaneDef.Lanes.Lanes.Count > 0)
                        {
                            foreach (string[] lanesInCut in laneIds)
                            {
                                foreach (string lane in lanesInCut)
                                {
                                    if (!this.currUsesLaneDef.Lanes.Lanes.ContainsKey(lane))
                                    {
                                        return false;
                                    }
                                }
                            }
                        }
                    }
                }

                // Only the group sizes are stored, not the lane ids: [[A,B],[C]] becomes 2,1. The
                // new pattern uses cutting id mode 3 and is marked for UpdateProt.
                List<ushort> cutElems = new List<ushort>();

                foreach (string[] cutElem in laneIds)
                {
                    cutElems.Add((ushort)cutElem.Length);
                }

                this.currCutPattern.SetPattern(new ReelCutElemDefSet(cutElems), length, idMode, stepIds, Constants.ReelCuttingIdModes[3]);
                this.cutPatternChanged = true;

                return true;
            }

            return false;
        }

        /// <summary>
        /// The current pattern's id mode is passed on, and is null without a pattern. lastNewReelId
        /// is the last of the new names, or null when none were created.
        /// </summary>
        public bool InsertNewReels(string reelId, List<ReelProtocolAccessAndId> newProts, string user, string stepId, out string lastNewReelId)
        {
            if (this.orderProtocol == null)
            {
                throw new OrderProtocolException("Order protocol has not been loaded!");
            }

            lastNewReelId = null;

            bool result = this.orderProtocol.InsertReelCuts(reelId, newProts, user, stepId, this.CutPatternIdMode, out string[] newNames);
            if (newNames != null)
            {
                if (newNames.Count() > 0)
                {
                    lastNewReelId = newNames[newNames.Count()- 1];
                }
            }
            return result;
        }

        /// <summary>
        /// insertNewReelId is passed to the protocol after user and stepId, not in this method's
        /// parameter order.
        /// </summary>
        public bool AppendReels(string reelId1, string reelId2, string insertNewReelId, string user, string stepId, out string newReelId)
        {
            if (this.orderProtocol == null)
            {
                throw new OrderProtocolException("Order protocol has not been loaded!");
            }

            return this.orderProtocol.AppendReels(reelId1, reelId2, user, stepId, insertNewReelId, out newReelId);
        }
        #endregion

        /// <summary>
        /// Both working objects are cleared before the load check, so they stay null even when it
        /// throws.
        /// </summary>
        private void InitLanesAndCutsFromProtocol(string stepId)
        {
            this.currUsesLaneDef = null;
            this.currCutPattern = null;

            if (this.orderProtocol == null)
            {
                throw new OrderProtocolException("Attempt to read lanes data without loaded order protocol!");
            }

            if (this.orderProtocol.CurrentUseDescSet != null)
            {
                if (this.OrderInfo != null)
                {
                    Format origFormat = this.OrderInfo.JobInfo.GetOrigFormatInfo();
                    if (origFormat != null)
                    {
                        // The format position uses the original width, length and width again,
                        // with both offsets zero.
                        this.currUsesLaneDef = new UsesAndLanesData((UsesAndLanesDescription)this.orderProtocol.CurrentUseDescSet,
                            new ProtocolFormatPositionAccessData(false, origFormat.Width, origFormat.Length, origFormat.Width, 0.0, 0.0));
                    }
                }
            }

            if (this.orderProtocol.PatternForStep(stepId) != null)
            {
                // The step's pattern is wrapped in a ChangeableReelCutPattern, so edits go through
                // the changeable type.
                this.currCutPattern = new ChangeableReelCutPattern(this.orderProtocol.PatternForStep(stepId)); 
            }

            // Freshly read data counts as unchanged, so UpdateProt writes nothing until a new edit
            // is made.
            this.lanesChanged = false;
            this.cutPatternChanged = false;
        }
    }
}
