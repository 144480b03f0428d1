/*
 * Holds the editable lanes of a format as ChangeableLaneDefData objects keyed by lane id, next to
 * the lane descriptions kept by the base type. Construction from a description builds one lane per
 * described lane and, when coordinates are missing, spreads all lanes evenly over the current
 * format section. ReplaceWith rebuilds both dictionaries from a coordinate list, while the
 * calcAssign methods and FilterLanes test lanes against an area or x range and report or collect
 * the matches. Lane objects are passed by reference between instances rather than copied.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Windows;

namespace SyraTro.Reel
{
    [DataContract]
    [KnownType(typeof(ChangeableLaneDefData))]
    public class LanesData : LanesDescData
    {
        [DataMember]
        protected Dictionary<string, ChangeableLaneDefData> lanes;

        protected LanesData()
        {
            this.lanes = new Dictionary<string, ChangeableLaneDefData>();
        }

        /// <summary>
        /// Copies entries but not the lane objects, which stay shared with src; the base
        /// descriptions stay empty because this() uses the parameterless base constructor.
        /// </summary>
        protected LanesData(LanesData src) : this()
        {
            if (src != null)
            {
                if (src.lanes != null)
                {
                    foreach (var entry in src.lanes)
                    {
                        this.lanes.Add(entry.Key, entry.Value);
                    }
                }
            }
        }

        protected LanesData(LanesDescData src, UsesData allUses, ProtocolFormatPositionAccessData posAccess) : base(src)
        {
            this.lanes = new Dictionary<string, ChangeableLaneDefData>();
            if (src != null)
            {
                // Once a lane without valid coordinates is seen, any later lane that has them
                // raises ReelDataException.
                bool missingCoords = false;
                foreach (var desc in LaneDesc)
                {
                    ChangeableLaneDefData newLane = new ChangeableLaneDefData(desc.Value, allUses, posAccess);
                    this.lanes.Add(desc.Key, newLane);
                    if (!newLane.CoordinatesValid)
                    {
                        missingCoords = true;
                    }
                    else if (missingCoords)
                    {
                        throw new ReelDataException("Lane: " + desc.Key + " has a different format position as others");
                    }
                }
                if (missingCoords)
                {
                    // Missing coordinates are filled by splitting the horizontal span of the
                    // current upper-left format section evenly across all lanes, including any
                    // that already had coordinates.
                    Rect span = posAccess.CurrentUpperLeftFormatSection;
                    calcEquiLaneCoordinates(span.Left, span.Right);
                }
            }
        }

        [DataMember]
        public Dictionary<string, LaneDefData> Lanes
        {
            // Builds a fresh dictionary on each read holding only lanes whose IsValid is true; the
            // lane objects in it are the stored ones, not copies.
            get
            {
                Dictionary<string, LaneDefData> res = new Dictionary<string, LaneDefData>();
                foreach(var lane in lanes)
                {
                    if (lane.Value.IsValid())
                    {
                        res.Add(lane.Key, lane.Value);
                    }
                }
                return res;
            }
            private set
            {
            }
        }

        /// <summary>
        /// Unlike Lanes, returns the lane even when it is not valid; null when the id is unknown.
        /// </summary>
        public LaneDefData getLaneData(string id)
        {
            if (lanes != null)
            {
                ChangeableLaneDefData result;
                if (lanes.TryGetValue(id, out result))
                {
                    return result;
                }
            }
            return null;
        }

        [DataMember]
        public bool IsDefault
        {
            // True only when exactly one lane exists and it fills the format width; unlike the
            // base IsDefault, a single narrower lane does not count.
            get
            {
                if (lanes != null)
                {
                    if (lanes.Count == 1)
                    {
                        return lanes.First().Value.FillsFormatWidth;
                    }
                    else
                    {
                        return false;
                    }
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

        /// <summary>
        /// Rebuilds all lanes from coordList, each entry a start and end pair, with a copy of the
        /// first current lane as the template for every new lane. Both dictionaries are cleared
        /// first and each lane gets a new id, e.g. [[0,10],[10,20]] yields two lanes with fresh
        /// ids. Returns false without changes when coordList or the lanes are null or empty.
        /// </summary>
        protected bool ReplaceWith(List<double[]> coordList)
        {
            bool res = false;
            if (coordList != null)
            {
                if (coordList.Any())
                {
                    if (lanes != null)
                    {
                        if (lanes.Any())
                        {
                            string firstLaneId;
                            ChangeableLaneDefData lane = new ChangeableLaneDefData(lanes.First().Value);    // copy of It to change coords
                            lanes.Clear();
                            lanesDesc.Clear();
                            res = true;

                            ChangeableLaneDefData laneData = null;
                            IndividualLaneDescData laneDecrData = null;
                            foreach (var coords in coordList)
                            {
                                // An entry of any other length stops the loop and returns false,
                                // leaving only the lanes built so far, since both dictionaries are
                                // already cleared.
                                if (coords.Length == 2)
                                {
                                    firstLaneId = LaneIdGenerator.Next();
                                    laneData = new ChangeableLaneDefData(lane);
                                    bool dummyRes = laneData.Move(coords[0], coords[1]);
                                    lanes.Add(firstLaneId, laneData);

                                    // The description takes the moved lane's adapted start and
                                    // width, under the same id as the lane.
                                    laneDecrData = new IndividualLaneDescData(laneData.AdaptedStart(), laneData.Width);
                                    lanesDesc.Add(firstLaneId, laneDecrData);
                                }
                                else
                                {
                                    res = false;
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            return res;
        }

        /// <summary>
        /// Returns false when the id is unknown, leaving all lanes untouched.
        /// </summary>
        protected bool SetStatus(string laneId, UseAreaStatusData.LStatus newStatus)
        {
            if (lanes != null)
            {
                ChangeableLaneDefData lane;
                if (lanes.TryGetValue(laneId, out lane))
                {
                    lane.SetStatus(newStatus);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Passes each lane the lane count and its index in dictionary enumeration order, e.g.
        /// three lanes get indexes 0, 1 and 2 with count 3; returns true even with no lanes.
        /// </summary>
        public bool calcEquiLaneCoordinates(double allStart, double allEnd)
        {
            if (lanes != null)
            {
                if (lanes.Any())
                {
                    UInt32 nbLanes = (UInt32)lanes.Count;
                    UInt32 lanePos = 0;
                    foreach (var lane in lanes)
                    {
                        lane.Value.SetEquiPartOf(allStart, allEnd, nbLanes, lanePos);
                        lanePos += 1;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// True when there are no lanes or every lane has valid coordinates.
        /// </summary>
        public bool IsDataComplete()
        {
            if (lanes != null)
            {
                if (lanes.Any())
                {
                    foreach (var lane in lanes)
                    {
                        if (!lane.Value.CoordinatesValid)
                        {
                            return false;
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Merges, per lane, the ids AssignedTo returns for extend into assign, adding the lane
        /// when new and otherwise only ids it does not list yet; lanes returning null are skipped
        /// and a null assign does nothing.
        /// </summary>
        public void calcAssignToSection(Rect extend, LaneAssignData assign)
        {
            if (assign != null)
            {
                if (lanes != null)
                {
                    if (lanes.Any())
                    {
                        foreach (var lane in lanes)
                        {
                            List<string> res = lane.Value.AssignedTo(extend);
                            if (res != null)
                            {
                                if (!assign.ContainsKey(lane.Key))
                                {
                                    assign.Add(lane.Key, res);
                                }
                                else
                                {
                                    foreach (string sec4 in res)
                                    {
                                        if (!assign[lane.Key].Contains(sec4))
                                        {
                                            assign[lane.Key].Add(sec4);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds each lane that IsAssignedTo extend under its id with a null id list; lanes already
        /// in assign keep their existing entry.
        /// </summary>
        public void calcAssignToCoords(FullXCoords extend, LaneAssignData assign)
        {
            if (assign != null)
            {
                if (lanes != null)
                {
                    if (lanes.Any())
                    {
                        foreach (var lane in lanes)
                        {
                            if (lane.Value.IsAssignedTo(extend))
                            {
                                if(!assign.ContainsKey(lane.Key))
                                {
                                    assign.Add(lane.Key, null);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns null when there are no lanes, otherwise a new LanesData holding the lanes that
        /// intersect start to end; the lanes are shared, not copied, the intersection frame is
        /// discarded and the result has no lane descriptions.
        /// </summary>
        public LanesData FilterLanes(double start, double end)
        {
            LanesData toColl = null;
            if (lanes != null)
            {
                if (lanes.Any())
                {
                    toColl = new LanesData();
                    double[] frame;
                    foreach (var lane in lanes)
                    {
                        if (lane.Value.Intersect(start, end, out frame))
                        {
                            toColl.lanes.Add(lane.Key, lane.Value);
                        }
                    }
                }
            }
            return toColl;
        }
    }
}
