/*
 * Stores lane descriptions keyed by generated lane id and serves as the base of the lane data
 * types. Lanes come from a start and consecutive widths, from one use dictionary per lane, or from
 * a deep copy. Count, IsDefault and IsEqual read the dictionary, which stays null when a building
 * constructor gets null or empty input.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace SyraTro.Reel
{
    [DataContract]
    public class LanesDescData
    {
        [DataMember]
        protected Dictionary<string, IndividualLaneDescData> lanesDesc;

        protected LanesDescData()
        {
            lanesDesc = new Dictionary<string, IndividualLaneDescData>();
        }

        /// <summary>
        /// Lanes are laid side by side from startX: widths [5, 3] with startX 10 give lanes 10 to
        /// 15 and 15 to 18.
        /// </summary>
        protected LanesDescData(double startX, double[] indWidth)
        {
            if (indWidth != null)
            {
                if (indWidth.Length != 0)
                {
                    lanesDesc = new Dictionary<string, IndividualLaneDescData>();
                    double Start = startX;
                    for (uint i = 0; i < indWidth.Length; ++i)
                    {
                        string Id = LaneIdGenerator.Next();
                        lanesDesc.Add(Id, new IndividualLaneDescData(Start, indWidth[i]));
                        Start += indWidth[i];
                    }
                }
            }
        }

        protected LanesDescData(Dictionary<string, IndividualUseDescData>[] usesPerLane)
        {
            if (usesPerLane != null)
            {
                if (usesPerLane.Length != 0)
                {
                    lanesDesc = new Dictionary<string, IndividualLaneDescData>();
                    for (uint i = 0; i < usesPerLane.Length; ++i)
                    {
                        string Id = LaneIdGenerator.Next();
                        lanesDesc.Add(Id, new IndividualLaneDescData(usesPerLane[i]));
                    }
                }
            }
        }

        /// <summary>
        /// Each description is copied through its copy constructor while keeping the same lane ids.
        /// </summary>
        internal LanesDescData(LanesDescData cp)
        {
            this.lanesDesc = new Dictionary<string, IndividualLaneDescData>();
            foreach (var lineDesc in cp.lanesDesc)
            {
                this.lanesDesc.Add(lineDesc.Key, new IndividualLaneDescData(lineDesc.Value));
            }
        }

        /// <summary>
        /// True for exactly one described lane, whatever its extent.
        /// </summary>
        [DataMember]
        internal bool IsDefault
        {
            get
            {
                if (lanesDesc != null)
                {
                    return lanesDesc.Count == 1;
                }
                else
                {
                    return false;
                }
            }
            private set
            {
            }
        }

        [DataMember]
        internal Dictionary<string, IndividualLaneDescData> LaneDesc
        {
            get
            {
                return lanesDesc;
            }
            private set
            {
            }
        }

        /// <summary>
        /// Reports 0 instead of failing while the dictionary is null.
        /// </summary>
        [DataMember]
        public int Count
        {
            get
            {
                if (lanesDesc != null)
                {
                    return lanesDesc.Count;
                }
                else
                {
                    return 0;
                }
            }
            private set
            {
            }
        }

        /// <summary>
        /// Each lane here must exist under the same id in orig and match it; with no lanes here,
        /// orig matches when null or empty, and a null orig never matches a non-null dictionary.
        /// </summary>
        internal bool IsEqual(LanesDescData orig)
        {
            if (lanesDesc != null)
            {
                if (orig != null && orig.lanesDesc != null)
                {
                    foreach (var desc in lanesDesc)
                    {
                        if (orig.lanesDesc.ContainsKey(desc.Key))
                        {
                            if (!lanesDesc[desc.Key].IsEqual(orig.lanesDesc[desc.Key]))
                            {
                                return false;
                            }
                        }
                        else
                        {
                            return false;
                        }
                    }
                    return true;
                }
            }
            else if (orig == null || orig.lanesDesc == null || orig.lanesDesc.Count == 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Calling this on a type that does not override it raises ReelDataException.
        /// </summary>
        internal virtual ReportElement GetReportElem()
        {
            throw new ReelDataException("This type does not support a report version.");
        }
    }
}
