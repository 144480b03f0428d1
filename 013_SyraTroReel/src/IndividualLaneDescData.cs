/*
 * Describes one lane as an x interval plus the ids of the uses it holds. An instance is built from
 * a copy, from a start and width, or from a use dictionary's keys, and IsEqual compares use ids
 * before deferring to the interval comparison.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace SyraTro.Reel
{
    [DataContract]
    public class IndividualLaneDescData : XIntervalCoords
    {
        [DataMember]
        protected List<string> useIds;

        protected IndividualLaneDescData() { }

        internal IndividualLaneDescData(IndividualLaneDescData cp) : base(cp)
        {
            if (cp != null)
            {
                // The list reference is shared with cp, not copied, so later changes to either
                // list show in both.
                useIds = cp.useIds;
            }
        }

        /// <summary>
        /// The interval ends at x plus width, e.g. x 10 and width 5 give 10 to 15; use ids stay
        /// null.
        /// </summary>
        internal IndividualLaneDescData(double x, double width) : base(x, x + width) { }

        internal IndividualLaneDescData(Dictionary<string, IndividualUseDescData> uses)
        {
            useIds = new List<string>();
            if (uses != null)
            {
                useIds = new List<string>();
                foreach (var use in uses)
                {
                    useIds.Add(use.Key);
                }
            }
        }

        [DataMember]
        internal List<string> UseIds
        {
            get
            {
                return useIds;
            }
            private set
            {

            }
        }

        /// <summary>
        /// Every id here must occur in orig, while a lane with no ids matches only an orig with
        /// null or empty ids.
        /// </summary>
        internal bool IsEqual(IndividualLaneDescData orig)
        {
            if (useIds != null)
            {
                if (orig != null && orig.useIds != null)
                {
                    foreach (string use in useIds)
                    {
                        if (!orig.useIds.Contains(use))
                        {
                            return false;
                        }
                    }
                }
                else
                {
                    return false;
                }
            }
            else
            {
                if (!(orig == null || orig.useIds == null || orig.useIds.Count == 0))
                {
                    return false;
                }
            }
            return base.IsEqual(orig);
        }
    }
}
