/*
 * Keeps reel definitions keyed by reel id and derives filtered views from them: base reels marked
 * ok, deleted reels, reels marked ok, and current reels marked ok. Each view is a new dictionary
 * built per call and is null when the history is empty, while ReelsProduction exposes the live map
 * itself. DetermineCurrentReels and SetToNoCurrent write the CurrentReel flags that
 * IsCurrentAndValid, LastCurrentReelIdForParent and CurrentReelsProtocolAccess later read. After
 * reels are added or reparented, the flags reflect the tree only once DetermineCurrentReels has
 * run again.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SyraTro.Reel
{
    public class ReelHistoryData
    {
        /// <summary>
        /// Always created by the constructors, so it is never null within this class.
        /// </summary>
        protected Dictionary<String, ReelDefData> reelDataHist;

        protected ReelHistoryData()
        {
            reelDataHist = new Dictionary<string, ReelDefData>();
        }

        /// <summary>
        /// Copies the entries into a new dictionary but shares the ReelDefData objects, so a flag
        /// changed through one history is visible in the other.
        /// </summary>
        protected ReelHistoryData(ReelHistoryData src)
            : this()
        {
            if (src != null)
            {
                if (src.reelDataHist != null)
                {
                    foreach (KeyValuePair<String, ReelDefData> kvp in src.reelDataHist) reelDataHist.Add(kvp.Key, kvp.Value);
                }
            }
        }

        /// <summary>
        /// Returns the live dictionary; changes made by callers change this history. The setter
        /// discards assigned values.
        /// </summary>
        public Dictionary<String, ReelDefData> ReelsProduction
        {
            get
            {
                return reelDataHist;
            }
            private set { }
        }

        /// <summary>
        /// An empty map returns null before ContainsKey is reached, so even a null id is harmless
        /// then; an unknown id also yields null.
        /// </summary>
        public ReelProductionData GetProductionData(String reelId)
        {
            if (reelDataHist != null)
            {
                if (reelDataHist.Count > 0)
                {
                    if (reelDataHist.ContainsKey(reelId))
                    {
                        return reelDataHist[reelId];
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Null when the history is empty, but an empty dictionary when entries exist and none is
        /// both ok and a base reel.
        /// </summary>
        public Dictionary<String, ReelDefData> BaseValidReelsProduction
        {
            get
            {
                if (reelDataHist != null)
                {
                    if (reelDataHist.Count > 0)
                    {
                        Dictionary<String, ReelDefData> retVal = new Dictionary<string, ReelDefData>();

                        foreach (KeyValuePair<String, ReelDefData> kvp in reelDataHist)
                        {
                            if (kvp.Value.IsReelOk() && kvp.Value.IsBaseReel()) retVal.Add(kvp.Key, kvp.Value);
                        }
                        return retVal;
                    }
                }
                return null;
            }
            private set { }
        }

        /// <summary>
        /// False for unknown ids and for reels not marked ok, whatever their CurrentReel flag.
        /// </summary>
        public bool IsCurrentAndValid(String reelId)
        {
            if (reelDataHist != null)
            {
                if (reelDataHist.ContainsKey(reelId))
                {
                    if (reelDataHist[reelId].IsReelOk())
                    {
                        return reelDataHist[reelId].CurrentReel;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// A reel is current when no other reel names it as parent, that is, when it is a leaf.
        /// With A parent of B and B parent of C, A and B become not current and C becomes current.
        /// </summary>
        internal void DetermineCurrentReels()
        {
            if (reelDataHist != null)
            {
                List<String> parentIds = new List<string>();

                foreach (ReelDefData rdd in reelDataHist.Values)
                {
                    if (rdd.HasParentReel()) parentIds.Add(rdd.ParentReelId);
                }

                foreach (String reelId in reelDataHist.Keys)
                {
                    if (parentIds.Count == 0 || !parentIds.Contains(reelId)) reelDataHist[reelId].CurrentReel = true;
                    else reelDataHist[reelId].CurrentReel = false;
                }
            }
        }

        /// <summary>
        /// Unknown ids are ignored; the next DetermineCurrentReels call overwrites this flag.
        /// </summary>
        public void SetToNoCurrent(String reelId)
        {
            if (reelDataHist != null)
            {
                if (reelDataHist.ContainsKey(reelId))
                {
                    reelDataHist[reelId].CurrentReel = false;
                }
            }
        }

        /// <summary>
        /// Relies on the map created in the constructor; a null id throws from ContainsKey.
        /// </summary>
        internal bool IsAlreadyIn(String reelId)
        {
            return reelDataHist.ContainsKey(reelId);
        }

        /// <summary>
        /// Among current children of parentId, picks the one with the newest InitStep. Because the
        /// comparison also accepts equal times, a later-enumerated child wins a tie. Returns null
        /// and sets lastCustomerId to null when there is no such child; the ok status of the reels
        /// is not checked here.
        /// </summary>
        internal string LastCurrentReelIdForParent(String parentId, out String lastCustomerId)
        {
            String retVal = null;
            lastCustomerId = null;

            if (reelDataHist != null)
            {
                foreach (KeyValuePair<String, ReelDefData> kvp in reelDataHist)
                {
                    if (kvp.Value.CurrentReel && kvp.Value.HasParentReel() && kvp.Value.ParentReelId == parentId)
                    {
                        if (retVal == null || kvp.Value.InitStep.NewerOrAtTimeThan(reelDataHist[retVal].InitStep))
                        {
                            retVal = kvp.Key;
                            lastCustomerId = kvp.Value.CustomerReelId;
                        }
                    }
                }
            }
            return retVal;
        }

        /// <summary>
        /// Null when the history is empty, an empty dictionary when no reel is deleted.
        /// </summary>
        public Dictionary<string, ReelDefData> DeletedReelsProduction
        {
            get
            {
                if (reelDataHist != null)
                {
                    if (reelDataHist.Count > 0)
                    {
                        Dictionary<String, ReelDefData> retVal = new Dictionary<string, ReelDefData>();

                        foreach (String reelId in reelDataHist.Keys)
                        {
                            if (reelDataHist[reelId].IsReelDeleted()) retVal.Add(reelId, reelDataHist[reelId]);
                        }
                        return retVal;
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Maps each reel marked ok to its protocol access; reels not ok are left out.
        /// </summary>
        internal Dictionary<string, ReelProtocolAccess> ReelsProtocolAccess
        {
            get
            {
                if (reelDataHist != null)
                {
                    if (reelDataHist.Count > 0)
                    {
                        Dictionary<String, ReelProtocolAccess> reelsProtAccess = new Dictionary<string, ReelProtocolAccess>();

                        foreach (KeyValuePair<String, ReelDefData> kvp in reelDataHist)
                        {
                            if (kvp.Value.IsReelOk()) reelsProtAccess.Add(kvp.Key, kvp.Value.ProtocolAccess);
                        }
                        return reelsProtAccess;
                    }
                }
                return null;
            }
        }

        internal Dictionary<string, ReelProtocolAccess> BaseReelsProtocolAccess
        {
            get
            {
                if (reelDataHist != null)
                {
                    if (reelDataHist.Count > 0)
                    {
                        Dictionary<String, ReelProtocolAccess> reelsProtAccess = new Dictionary<string, ReelProtocolAccess>();

                        foreach (KeyValuePair<String, ReelDefData> kvp in reelDataHist)
                        {
                            if (kvp.Value.IsReelOk() && kvp.Value.IsBaseReel()) reelsProtAccess.Add(kvp.Key, kvp.Value.ProtocolAccess);
                        }
                        return reelsProtAccess;
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Relies on the CurrentReel flags, so the result depends on when DetermineCurrentReels or
        /// SetToNoCurrent last ran.
        /// </summary>
        internal Dictionary<string, ReelProtocolAccess> CurrentReelsProtocolAccess
        {
            get
            {
                if (reelDataHist != null)
                {
                    if (reelDataHist.Count > 0)
                    {
                        Dictionary<String, ReelProtocolAccess> reelsProtAccess = new Dictionary<string, ReelProtocolAccess>();

                        foreach (KeyValuePair<String, ReelDefData> kvp in reelDataHist)
                        {
                            if (kvp.Value.IsReelOk() && kvp.Value.CurrentReel) reelsProtAccess.Add(kvp.Key, kvp.Value.ProtocolAccess);
                        }
                        return reelsProtAccess;
                    }
                }
                return null;
            }
        }
    }
}
