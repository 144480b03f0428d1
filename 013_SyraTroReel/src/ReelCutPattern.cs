/*
 * Defines cut patterns for reels and picks one per production step. A ReelCutElemDefSet turns a
 * list of numbers into ReelCutElemDef entries and back. A ReelCutPattern binds such a set to a
 * length demand, an id mode, an origin and the step ids it applies to, and it takes its id from
 * UseIdGenerator once; ChangeableReelCutPattern lets internal code rewrite those settings while
 * the id stays. ReelCutPatterns chooses among stored patterns for a step, and ReelNbIdCalcData
 * expands a number into a comma-joined list of ID_ names.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using System.Linq;

using SyraTro.Logging;


namespace SyraTro.Reel
{
    public class ReelCutElemDef
    {
        protected ushort nb = 0;

        protected ReelCutElemDef() 
        {
        }
        protected ReelCutElemDef(ReelCutElemDef cp)
        {
            if (cp != null)
            {
                nb = cp.Nb;
            }
        }
        public ReelCutElemDef(ushort newNb)
        {
            nb = newNb;
        }
        public ushort Nb
        {
            get
            {
                return nb;
            }
        }
    }
    public class ReelCutElemDefSet
    {
        protected List<ReelCutElemDef> reelCutElemDefs = null;

        protected ReelCutElemDefSet ()
        {
            reelCutElemDefs = new List<ReelCutElemDef>();
        }
        protected ReelCutElemDefSet (ReelCutElemDefSet cp) : this()
        {
            if (cp != null)
            {
                // The new list holds the same ReelCutElemDef instances as the source, not copies.
                foreach (ReelCutElemDef def in cp.reelCutElemDefs)
                {
                    reelCutElemDefs.Add(def);
                }
            }
        }
        internal ReelCutElemDefSet (List<ushort> cutElems) : this()
        {
            if (cutElems != null)
            {
                foreach (ushort nb in cutElems)
                {
                    reelCutElemDefs.Add(new ReelCutElemDef(nb));
                }
            }
        }
        internal List<ushort> GetCutElemDefs()
        {
            // A null or empty set yields null rather than an empty list, so callers must check for
            // null.
            List<ushort> elems = null;

            if (reelCutElemDefs != null)
            {
                if (reelCutElemDefs.Count > 0)
                {
                    elems = new List<ushort>();
                    foreach (ReelCutElemDef def in reelCutElemDefs)
                    {
                        elems.Add(def.Nb);
                    }
                }
            }
            return elems;
        }
    }
    public class ChangeableReelCutPattern : ReelCutPattern
    {
        internal ChangeableReelCutPattern(ReelCutElemDefSet newDef, double length,
            string idModeToApply, List<string> stepIds, string newOrigin)
            : base (newDef, length, idModeToApply, stepIds, newOrigin)
        {
        }
        internal ChangeableReelCutPattern(ReelCutPattern orig)
            : base (orig)
        {
        }
        internal void SetPattern(ReelCutElemDefSet newDef, double length,
            string idModeToApply, List<string> stepIds, string newOrigin)
        {
            // Goes through the base SetPattern, which does not assign id, so a rewritten pattern
            // keeps its original id.
            base.SetPattern(newDef, length, idModeToApply, stepIds, newOrigin);
        }
    }
    public class ReelCutPattern : DateTimeData
    {
        protected ReelCutElemDefSet reelCutDef = null;
        protected double lengthDemand = 0;
        protected string id;

        protected string origin;
        protected string idMode;
        protected List<string> stepIdsToApply = null;


        #region Constructors
        protected ReelCutPattern()
        {
        }
        protected ReelCutPattern (ReelCutPattern cp)
        {
            if (cp != null)
            {
                // The element set is shared with the source. The step id list is copied, so later
                // changes to either list do not affect the other.
                reelCutDef = cp.reelCutDef;
                lengthDemand = cp.lengthDemand;
                id = cp.id;
                origin = cp.origin;
                idMode = cp.idMode;
                if (cp.stepIdsToApply != null)
                {
                    stepIdsToApply = new List<string>();
                    foreach (string stepId in cp.stepIdsToApply)
                    {
                        stepIdsToApply.Add(stepId);
                    }
                }
            }
        }

        protected ReelCutPattern (ReelCutElemDefSet newDef, double length,
            string idModeToApply, List<string> stepIds, string newOrigin)
        {
            // The id is drawn after SetPattern and only in this constructor; SetPattern never
            // assigns it.
            SetPattern(newDef, length, idModeToApply, stepIds, newOrigin);
            id = UseIdGenerator.Next();
        }
        #endregion
        #region States of Use
        internal double LengthDemand 
        { 
            get
            {
                return lengthDemand;
            }
        }
        internal string Id
        {
            get
            {
                return id;
            }
        }
        internal string Origin
        {
            get
            {
                return origin;
            }
        }
        internal string IdMode
        {
            get
            {
                return idMode;
            }
        }
        internal bool ApplyToStep(string stepId)
        {
            bool result = false;
            if (stepId != null)
            {
                // False for a null or empty step id and when no step ids are set. Matching is
                // exact and case-sensitive through List.Contains.
                if (stepId != "" && stepIdsToApply != null)
                {
                    if (stepIdsToApply.Count > 0)
                    {
                        result = stepIdsToApply.Contains(stepId);
                    }
                }
            }
            return result;
        }
        internal ReelCutElemDefSet ReelCutElems
        {
            get
            {
                return reelCutDef;
            }
        }
        #endregion

        protected void SetPattern (ReelCutElemDefSet newDef, double length,
            string idModeToApply, List<string> stepIds, string newOrigin)
        {
            reelCutDef = newDef;
            lengthDemand = length;
            origin = newOrigin;
            idMode = idModeToApply;
            // Cleared first, so a null stepIds leaves the pattern applying to no step. A non-null
            // list is copied, so the caller may change its own list afterwards.
            stepIdsToApply = null;
            if (stepIds != null)
            {
                stepIdsToApply = new List<string>();
                foreach (string stepId in stepIds)
                {
                    stepIdsToApply.Add(stepId);
                }
            }
        }
    }
    public class ReelCutPatterns
    {
        protected List<ReelCutPattern> cutPatternSets = null;

        protected ReelCutPatterns()
        {
            cutPatternSets = new List<ReelCutPattern>();
        }
        protected ReelCutPatterns(ReelCutPatterns src) : this()
        {
            if (src != null)
            {
                if (src.cutPatternSets != null)
                {
                    foreach (ReelCutPattern def in src.cutPatternSets)
                    {
                        // The patterns are shared with the source collection, not copied.
                        cutPatternSets.Add(def);
                    }
                }
            }
        }
        internal ReelCutPattern PatternForStep (string stepId)
        {
            ReelCutPattern available = null;

            if (cutPatternSets != null)
            {
                if (cutPatternSets.Count > 0)
                {
                    foreach (ReelCutPattern pattern in cutPatternSets)
                    {
                        if (pattern.ApplyToStep(stepId))
                        {
                            // The first matching pattern is taken. Each later match replaces the
                            // current pick when NewerOrAtTimeThan returns true against it. The
                            // result is null if no pattern applies to the step.
                            if (available == null || pattern.NewerOrAtTimeThan (available ))
                            {
                                available = pattern;
                            }
                        }
                    }
                }
            }
            return available;
        }
    }
    [DataContract]
    public class ReelNbIdCalcData
    {
        [DataMember]
        private const uint originalStartingCount = 1;
        [DataMember]
        private uint nbIdNbsPerId = 0u;
        [DataMember]
        private const string connectionString = ",";

        [DataMember]
        private uint startingCount = 1;

        public ReelNbIdCalcData(uint start, uint nbIds)
        {
            startingCount = start;
            nbIdNbsPerId = nbIds;
        }


        /// <summary>
        /// Numbering starts at 1 with one id per number, so number n maps to ID_n.
        /// </summary>
        internal ReelNbIdCalcData()
        {
            startingCount = 1;
            startingCount = 1;
            nbIdNbsPerId = 1;
        }


        internal string GetId(string nbId)
        {
            string res = null;
            if (nbId != null)
            {
                uint nbIdInt;
                // Text that is not a number, or that is negative, fails TryParse and yields null.
                if (uint.TryParse(nbId, out nbIdInt))
                {
                    // Each number owns a block of nbIdNbsPerId consecutive ids counted from
                    // startingCount. For example, with start 1, three ids per number and input
                    // "2", fstId is (2-1)*3+1 = 4 and the result is "ID_4,ID_5,ID_6".
                    int fstId = ((int)nbIdInt - 1) * (int)nbIdNbsPerId + (int)startingCount;
                    string format = @"ID_{0}";
                    res = string.Format(format, fstId);
                    // With nbIdNbsPerId of 0 or 1, only the first id is returned; for example, "5"
                    // with start 1 and one id per number gives "ID_5".
                    if (nbIdNbsPerId > 1)
                    {
                        for (int ctr = 1; ctr < nbIdNbsPerId; ctr+=1)
                        {
                            string addition = connectionString + string.Format(format, fstId + ctr);
                            res += addition;
                        }
                    }
                }
            }
            return res;
        }
    }
}
