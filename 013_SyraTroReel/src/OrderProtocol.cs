/*
 * Bundles the data known about one order: its order records, production protocol, reference image,
 * reel history, use description sets and cut patterns. Most members forward to one of these parts
 * and return null when that part is absent. Reel views come from ReelHistoryData, which builds new
 * dictionaries on each call. Two exception types are defined alongside for protocol content and
 * file access errors.
 */
using System;
using System.Collections.Generic;
using System.Linq;


namespace SyraTro.Reel
{
    public class OrderProtReferenceImage
    {
        protected String refImg;
        protected String absPathPrefix;

        public OrderProtReferenceImage()
        {
        }

        public String RefImg
        {
            get
            {
                // Path.Combine throws when either part is null; if refImg is rooted, Combine
                // returns refImg unchanged and the prefix is ignored.
                return (System.IO.Path.Combine(absPathPrefix, refImg));
            }
            // The empty private setter discards any assigned value.
            private set { }
        }
    }

    public class OrderProtocolData
    {
        protected String id;
        protected List<OrderData> orderInfo;
        protected ProductionProtocolData prodProtocolInfo;
        protected OrderProtReferenceImage refImage;
        protected ReelHistoryData reelHistoryInfo;
        protected UseDescriptionSets useDescriptionSets;
        protected ReelCutPatterns cutPatterns;

        protected OrderProtocolData()
        {
            orderInfo = new List<OrderData>();
        }

        internal string Id
        {
            get
            {
                return id;
            }
        }

        /// <summary>
        /// Returns the most recently added order record, or null when none has been added.
        /// </summary>
        internal OrderData OrderInfo
        {
            get
            {
                if (orderInfo != null)
                {
                    if (orderInfo.Count > 0)
                    {
                        return orderInfo.Last();
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Sums active plus inactive length over base reels marked ok. Two such reels of 100 + 5
        /// and 80 + 0 give 185; with no history or no qualifying reels the result is 0.
        /// </summary>
        internal double GetProductionLen()
        {
            Double retVal = 0.0;

            if (reelHistoryInfo != null)
            {
                Dictionary<String, ReelDefData> validBaseReels = reelHistoryInfo.BaseValidReelsProduction;
                if (validBaseReels != null)
                {
                    foreach (ReelDefData rdd in validBaseReels.Values)
                    {
                        retVal += (rdd.LengthStatistics.ActiveLength + rdd.LengthStatistics.InactiveLength);
                    }
                }
            }
            return retVal;
        }

        internal ProductionProtocolData ProdProtocolInfo
        {
            get
            {
                return prodProtocolInfo;
            }
        }

        internal string RefImg
        {
            get
            {
                if (refImage != null) return refImage.RefImg;
                return null;
            }
        }

        internal Dictionary<String, ReelProtocolAccess> BaseReelsProtocolAccess
        {
            get
            {
                if (reelHistoryInfo != null)
                    return reelHistoryInfo.BaseReelsProtocolAccess;
                return null;
            }
        }

        internal Dictionary<String, ReelProtocolAccess> CurrentReelsProtocolAccess
        {
            get
            {
                if (reelHistoryInfo != null)
                    return reelHistoryInfo.CurrentReelsProtocolAccess;
                return null;
            }
        }
        internal Dictionary<String, ReelProtocolAccess> ReelsProtocolAccess
        {
            get
            {
                if (reelHistoryInfo != null)
                    return reelHistoryInfo.ReelsProtocolAccess;
                return null;
            }
        }

        /// <summary>
        /// Returns null rather than an empty array when there are no base reels. The id order
        /// follows dictionary enumeration, and each call rebuilds the underlying dictionary.
        /// </summary>
        internal string[] BaseReelIds
        {
            get
            {
                String[] retVal = null;

                Dictionary<String, ReelProtocolAccess> basesProtAcc = BaseReelsProtocolAccess;

                if (basesProtAcc != null)
                {
                    if (basesProtAcc.Count > 0)
                    {
                        retVal = new String[basesProtAcc.Count];

                        int cnt = 0;

                        foreach (String aId in basesProtAcc.Keys)
                        {
                            retVal[cnt++] = aId;
                        }
                    }
                }
                return retVal;
            }
        }

        /// <summary>
        /// Null when there is no history or the id is unknown.
        /// </summary>
        internal ReelProductionData GetReelProductionData(String reelId)
        {
            if (reelHistoryInfo != null) return reelHistoryInfo.GetProductionData(reelId);
            return null;
        }

        internal Dictionary<String, ReelDefData> ReelsProductionInfo
        {
            get
            {
                if (reelHistoryInfo != null) return reelHistoryInfo.ReelsProduction;
                return null;
            }
        }

        internal Dictionary<String, ReelDefData> DeletedReelsProductionInfo
        {
            get
            {
                if (reelHistoryInfo != null) return reelHistoryInfo.DeletedReelsProduction;
                return null;
            }
        }

        internal UseDescriptionSet CurrentUseDescSet
        {
            get
            {
                if (useDescriptionSets != null) return useDescriptionSets.CurrentSet;
                return null;
            }
        }

        /// <summary>
        /// Null when no cut patterns are held; otherwise the lookup result for the step id is
        /// passed through as is.
        /// </summary>
        internal ReelCutPattern PatternForStep(String stepId)
        {
            if (cutPatterns != null) return cutPatterns.PatternForStep(stepId);
            return null;
        }
    }

    public class OrderProtocolException : Exception
	{
		public OrderProtocolException() : base()
		{
		}

		public OrderProtocolException(String text) : base(text)
		{
		}

		public OrderProtocolException(String text, Exception baseExcept) : base(text, baseExcept)
		{
		}
	}

	/// <summary>
	/// Derives from Exception directly rather than from OrderProtocolException, so a catch for one
	/// type does not catch the other.
	/// </summary>
	public class OrderProtocolFileAccessException : Exception
	{
		public OrderProtocolFileAccessException() : base()
		{
		}

		public OrderProtocolFileAccessException(String text) : base(text)
		{
		}

		public OrderProtocolFileAccessException(String text, Exception baseExcept) : base(text, baseExcept)
		{
		}
	}
}
