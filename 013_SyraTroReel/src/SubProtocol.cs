using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

using SyraTro.Logging;

namespace SyraTro.Reel
{
	#region Sub Protocol and its container classes
		/// <summary>
		/// Represents a part of a protocol as a partial ribbon tagged with a formats range
		/// </summary>
		[DataContract]
		public class SubProtocolData : FullXCoords
		{
			[DataMember]
			protected int nbLanes;
			[DataMember]
			protected RangeFormatDateTimePos rangeFormats;
			[DataMember]
			protected SubProtocolSet subProts;
			[DataMember]
			protected LaneAssignData laneAssign;

            protected SubProtocolData()
			{
				rangeFormats = null;
				subProts = null;
                nbLanes = 0;
                laneAssign = null;
			}

			/// <summary>
			/// Shallow copy: rangeFormats, subProts and laneAssign are shared with src, so
			/// completing or updating positions on one object also changes the other. A null src
			/// leaves every field at its default.
			/// </summary>
			protected SubProtocolData(SubProtocolData src) : base(src)
			{
				if (src != null)
				{
					rangeFormats = src.rangeFormats;
					subProts = src.subProts;
                    nbLanes = src.nbLanes;
                    laneAssign = src.laneAssign;
				}
			}

            /// <summary>
            /// Both outputs are 0.0 and the result is false when no format range is set.
            /// </summary>
            internal bool GetRawAbsPosition(ReelProtocolPositionAccessData posAccess, out double startProt, out double endProt)
			{
				startProt = endProt = 0.0;

				if (rangeFormats != null)
				{
					return rangeFormats.GetRawAbsPosition(posAccess, out startProt, out endProt);
				}

				return false;
			}

			internal void GetOrigFormats(double fLength, out bool lenValid, out double startProt, out double endProt, out bool widthValid, out double startX, out double endX)
			{
				startProt = endProt = startX = endX = 0.0;

				lenValid = widthValid = false;
				// widthValid depends only on the horizontal coordinates and lenValid only on the
				// format range, so one can be valid without the other.
				widthValid = GetOrigCoords(out startX, out endX);

				startProt = endProt = 0.0;
				if (rangeFormats != null)
				{
					lenValid = rangeFormats.GetOrigFormats(fLength, out startProt, out endProt);
				}
				else
				{
					lenValid = false;
				}
			}

			/// <summary>
			/// Determines the number of lanes that can be assigned for this range
			/// </summary>
			/// <returns>Number of lanes that can be assigned for this range</returns>
			public int NbLanes()
			{
				return nbLanes;
			}

			/// <summary>
			/// Determines whether an inspection assigned to <paramref name="laneId"/> contains this section
            /// (or any of its sub-protocols)
			/// </summary>
			/// <param name="laneId">Lane identifier to inspect</param>
			/// <returns><c>true</c>, if an inspection assigned to <paramref name="laneId"/> contains this section
			/// (or any of its sub-protocols); else <c>false</c></returns>
			internal bool AssignedTo(string laneId)
			{
				if (laneAssign == null)
                {
                    return false;
                }

                return laneAssign.ContainsKey(laneId);
			}

            internal LaneAssignData LaneAssign()
            {
                return laneAssign;
            }

			/// <summary>
			/// Retrieves the complete set of "grand" sub-protocols of a protocol.
			/// <note type="attention">The set is exported as a <see cref="SubProtocolSet"/>
			/// and it includes all sub-protocols of children.</note>
			/// </summary>
			/// <returns>The complete set of "grand" sub-protocols of a protocol</returns>
			public SubProtocolSet SubProts()
			{
				return subProts;
			}

			/// <summary>
			/// Exchanges a sub-protocol set by an extended one. <note type="attention">The new set
			/// holds all data of the old one, but, other than the old one, it includes
			/// all sub-protocols of children.</note>
			/// </summary>
			/// <param name="set">The sub-protocol set</param>
			internal void ExchangeSubProtSet(SubProtocolSet set)
			{
				subProts = set;
			}

			/// <summary>
			/// Checks whether a given protocol is a "grand" sub-protocol
			/// </summary>
			/// <param name="id">The ID of the sub-protocol of any level</param>
			/// <returns><c>true</c> if the given sub-protocol's id is between one of the
			/// sub-protocols of this protocol, otherwise <c>false</c></returns>
			public bool ContainsSubProt(string id)
			{
                if (subProts != null)
				{
					if (subProts.ContainsSubProt(id))
                    {
                        return true;
                    }
				}

				return false;
			}

			/// <summary>
			/// Gets the absolute position of the first point of this range
			/// </summary>
			/// <return>The absolute position of the first point of this range</return>
			public double StartAbsPosition()
			{
				if (rangeFormats != null)
				{
					return rangeFormats.StartAbsPosition;
				}

				return 0.0;
			}

			/// <summary>
			/// Gets the absolute position of the last point of this range
			/// </summary>
			/// <return>The absolute position of the last point of this range</return>
			public double EndAbsPosition()
			{
				if (rangeFormats != null)
				{
					return rangeFormats.EndAbsPosition;
				}

				return 0.0;
			}

			/// <summary>
			/// Returns the length of this range
			/// </summary>
			/// <returns>The length of this range</returns>
			public double Length()
			{
				// Yields 0.0 when no format range is set, since both positions then default to
				// 0.0.
				return (EndAbsPosition() - StartAbsPosition());
			}

			/// <summary>
			/// Returns the origional coordinates of this range; the result has 2 entries: 
			/// first the "left" coordinate of the start of the range, then the "left"
			/// coordinate of the range's end
			/// </summary>
			/// <returns>Origional coordinates of this range</returns>
			public double[] Coords_LeftUpperOrigin()
			{
				double[] result = new double[2];

				result[0] = Start_LeftUpperOrigin;
				result[1] = End_LeftUpperOrigin;

				return result;
			}

            /// <summary>
            /// Gets protocol's horizontal as well as absolute vertical coordinates
            /// </summary>
            /// <returns>Protocol's coordinates</returns>
            internal XYCoords ProtocolCoords()
            {
                double[] xCoords = new double[2];
                double[] yCoords = new double[2];

                xCoords[0] = Start_LeftUpperOrigin;
                xCoords[1] = End_LeftUpperOrigin;

                yCoords[0] = StartAbsPosition();
                yCoords[1] = EndAbsPosition();

                return new XYCoords(xCoords, yCoords);
            }

            /// <summary>
            /// Converts the child sub-protocol set into a coordinate set
            /// </summary>
            /// <returns>Coordinate set of the children of this sub-protocol
            /// or <b>null</b> if this sub-protocol has no children</returns>
            internal Dictionary<string, XYCoords> ChildProtocolCoords()
            {
                // Returns only leaf descendants, not the direct children themselves; null when
                // there is no set or the set is empty.
                if (subProts != null)
                {
                    Dictionary<string, SubProtocolData> current = subProts.CurrentSubProts();

                    if (current != null)
                    {
                        Dictionary<string, XYCoords> result = new Dictionary<string, XYCoords>();

                        foreach (KeyValuePair<string, SubProtocolData> item in current)
                        {
                            result.Add(item.Key, item.Value.ProtocolCoords());
                        }

                        return result;
                    }
                }

                return null;
            }

			/// <summary>
			/// Converts relative absolute position measured from the start of the main band
			/// into absolute position measured from the start of the respective protocol;
			/// uses the provided cut positions to convert the protocol's absolute position
			/// </summary>
			/// <param name="cutPosList">List of cut positions relative to the start of the main band</param>
			public void UpdateAbsPositions(CutPositions cutPosList)
			{
				if (rangeFormats != null)
				{
					rangeFormats.UpdateAbsPositions(cutPosList);
				}

				if (subProts != null)
				{
					subProts.UpdateAbsPositions(cutPosList);
				}
			}

            /// <summary>
            /// Adds 1-D coordinates and absolute positions to this sub-protocol and its children
            /// </summary>
            /// <param name="posAccess">Time access to lane faults</param>
            /// <param name="cutPosList">Start and end positions in meters of the reel
            /// and its piece numbers (one-based)</param>
            /// <param name="laneDef">Lane definition to assign sub-protocols to lanes</param>
            /// <exception cref="ReelDataException">Thrown if some data are missing</exception>
            internal void CompleteLocationData(ReelProtocolPositionAccessData posAccess, CutPositions cutPosList, LanesData laneDef)
			{
                // Order matters: the own coordinates and absolute range are completed before the
                // children, and lane assignment runs last so it sees the finished coordinates.
                CompleteCoordinates(posAccess);

                if (rangeFormats != null)
				{
					rangeFormats.CompleteAndCalcAbsPosition(posAccess, cutPosList);
				}

				if (subProts != null)
				{
					subProts.CompleteLocationData(posAccess, cutPosList, laneDef);
				}

                // With a null lane definition the previous laneAssign is kept unchanged rather
                // than cleared.
                CalcLaneAssign(laneDef);
            }

            internal void CalcLaneAssign(LanesData currLaneDef)
            {
                if (currLaneDef != null)
                {
                    // A fresh assignment replaces any earlier one, so repeated calls do not
                    // accumulate lanes.
                    laneAssign = new LaneAssignData();

                    currLaneDef.calcAssignToCoords(this, laneAssign);
                }
            }

			/// <summary>
			/// Intersects an extend with this sub-protocol <br/>
			/// If the extend overlaps this sub-protocol's absolute positions and the horizontal
			/// intersection is non-empty, <c>true</c> is returned together with the intersection
			/// and the assignment of the sub-protocols within it.
			/// </summary>
			/// <param name="extend">The extend of the reel examination area</param>
			/// <param name="assign">If the intersection is non-empty and this sub-protocol has
			/// sub-protocols, the assignment of those sub-protocols that intersect
			/// <paramref name="extend"/>; else <b>null</b></param>
			/// <param name="intersection">If the intersection is non-empty, 
			/// a pair of double numbers which is the intersection relative to the left 
            /// end of <paramref name="extend"/>, 0 thus meaning the left end of <paramref name="extend"/>;
			/// else <b>null</b></param>
			/// <returns><c>true</c>, if the intersection is non-empty; else <c>false</c></returns>
			public bool Intersect(SectionFormatDateTime extend,
                out SubProtocolAssignData assign, out double[] intersection)
			{
				assign = null;
				intersection = null;

                // Reject only when the extend lies completely before or after this range; touching
                // ends still count as a vertical overlap, but an identical start and end
                // horizontally yields no intersection because start < end is strict.
                if ((extend.AbsEndPosition < StartAbsPosition()) ||
                    (extend.AbsStartPosition > EndAbsPosition()))
                    return false;

				SectionXExtend extendX = extend.SectionX_UpperLeftOrigin();
				double left = extendX.Left;
				double start = Math.Max(Start_LeftUpperOrigin, left);
				double end = Math.Min(End_LeftUpperOrigin, extendX.Right);
				
				// Example: Start_LeftUpperOrigin 10, End 50, extend Left 30, Right 80 gives start
				// 30, end 50 and intersection {0, 20}, relative to the extend's left edge.
				if (start < end)
				{
					intersection = new double[2] { start - left, end - left };
					
                    // assign stays null when there are no children or none intersect; subWidth is
                    // computed but not passed on.
                    if (subProts != null)
                    {
                        double subWidth;
                        subProts.calcAssignToFormatSection(extend, out assign, out subWidth);
                    }

                    return true;
				}

				return false;
			}
			
            /// <summary>
            /// Determines the protocol's length that lies within a certain time range
            /// </summary>
            /// <param name="cmpRange">The range to compare</param>
            /// <returns>The length of the intersection in meters
            /// or 0.0 if there is none</returns>
            public double IntersectLength(RangeFormatDateTimePos cmpRange)
			{
				double result = 0.0;

				// Returns 0.0 when either range is missing or the two do not overlap.
				if (rangeFormats != null)
				{
					if (cmpRange != null)
					{
						bool bStartCut, bEndCut;
						RangeFormatDateTimePos subsection = rangeFormats.Intersect(cmpRange, out bStartCut, out bEndCut);

						if (subsection != null)
						{
							result = subsection.Length;
						}
					}
				}

				return result;
			}

			internal virtual ReportElement GetReportElem()
			{
				// The base class has no report element; a derived type must override this or
				// callers get a ReelDataException.
				throw new ReelDataException(Errors.Message(Errors.ERR_RDATA));
			}
		}

		/// <summary>
		/// Data structure that contains all sub protocols of a protocol
		/// </summary>
		[DataContract]
		public class SubProtocolSet
		{
			[DataMember]
			protected Dictionary<string, SubProtocolData> subProtLocs;

            protected SubProtocolSet()
			{
				// The dictionary is created here, but the data contract serializer does not run
				// constructors, so a deserialized set can still carry null, which most members
				// check for.
				subProtLocs = new Dictionary<string, SubProtocolData>();
			}

			protected SubProtocolSet(SubProtocolSet src) : this()
			{
				if (src != null)
				{
					if (src.subProtLocs != null)
					{
						foreach (KeyValuePair<string, SubProtocolData> element in src.subProtLocs)
						{
							subProtLocs.Add(element.Key, element.Value);
						}
					}
				}
			}

			/// <summary>
			/// Accessor to all the sub protocols of a protocol as a "raw" dictionary 
			/// mapping the sub protocol reel ID to the parameter set
			/// </summary>
			/// <returns>Dictionary, that assigns all the sub protocols of a protocol to its part ID</returns>
			public Dictionary<string, SubProtocolData> AllSubProtLocs()
			{
				return subProtLocs;
			}
			
			/// <summary>
			/// Getter to a subprotocol of the current protocol
			/// that not need be one step deeper than this. This sub protocol might lie even deeper than one
			/// level deeper than the current protocol.
			/// </summary>
			/// <param name="subProtId">The ID of the partial protocol to return</param>
			/// <returns>The required partial protocol or null</returns>
			public SubProtocolData GetSubProt(string subProtId)
			{
				if (subProtId != null)
				{
					if (subProtLocs.ContainsKey(subProtId))
					{
						return subProtLocs[subProtId];
					}

					foreach (KeyValuePair<string, SubProtocolData> item in subProtLocs)
					{
                        if (item.Value.SubProts() != null)
						{
							if (item.Value.SubProts().ContainsSubProt(subProtId))
							{
								return item.Value.SubProts().GetSubProt(subProtId);
							}
						}
					}

					return null;
				}
				
				return null;
			}
			
			/// <summary>
			/// Gathers the current sub-protocols (go back to lowest level so that children
            /// mask their "parents")
			/// </summary>
			/// <returns>The sub-protocols that are inside the current</returns>
			public Dictionary<string, SubProtocolData> CurrentSubProts()
			{
				if (subProtLocs != null)
				{
					if (subProtLocs.Count > 0)
					{
						Dictionary<string, SubProtocolData> subProt = 
							new Dictionary<string, SubProtocolData>();

						foreach (KeyValuePair<string, SubProtocolData> item in subProtLocs)
						{
							if (item.Value.SubProts() != null)
							{
								Dictionary<string, SubProtocolData> subSubProt = item.Value.SubProts().CurrentSubProts();
								
								if (subSubProt != null)
								{
									foreach (KeyValuePair<string, SubProtocolData> subItem in subSubProt)
									{
										// Dictionary.Add throws on a duplicate key, so two
										// branches holding leaves with the same ID make the whole
										// call fail.
										subProt.Add(subItem.Key, subItem.Value);
									}
								}
								else
								{
									subProt.Add(item.Key, item.Value);
								}
							}
							else
							{
								subProt.Add(item.Key, item.Value);
							}
						}

						return subProt;
					}
				}

				return null;
			}

			/// <summary>
			/// Determines the number of sub protocols of this set
			/// </summary>
			/// <returns>Number of sub protocols of this set</returns>
			public int NbSubProts()
			{
				if (subProtLocs != null)
				{
					return (subProtLocs.Count);
				}

				return 0;
			}

			/// <summary>
			/// Checks whether a given protocol is a "grand" sub-protocol
			/// <note type="attention">This method does <em>not</em> use recursion to call 
			/// <see cref="SubProtocolData.ContainsSubProt"/> of a possible child sub-protocol, but calls 
			/// the children's <see cref="SubProtocolSet.ContainsSubProt"/> method instead.</note>
			/// </summary>
			/// <param name="partReelid">The ID of the sub-protocol of any level</param>
			/// <returns><c>true</c> if the given sub-protocol's id is between one of the
			/// sub-protocols of this protocol, otherwise <c>false</c></returns>
			public bool ContainsSubProt(string partReelid)
			{
				// Throws if partReelid is null, because Dictionary.ContainsKey rejects null keys;
				// GetSubProt guards against that itself.
				if (subProtLocs.ContainsKey(partReelid))
				{
					return true;
				}

				foreach (KeyValuePair<string, SubProtocolData> item in subProtLocs)
				{
                    if (item.Value.SubProts() != null)
					{
						if (item.Value.SubProts().ContainsSubProt(partReelid))
						{
							return true;
						}
					}
				}

				return false;
			}

            /// <summary>
            /// Determines whether an inspection assigned to <paramref name="laneId"/> contains this set
            /// (or any of its sub-protocols)
            /// </summary>
            /// <param name="laneId">Lane identifier to inspect</param>
            /// <returns><c>true</c>, if an inspection assigned to <paramref name="laneId"/> contains this set
            /// (or any of its sub-protocols); else <c>false</c></returns>
            public bool AssignedTo(string laneId)
            {
                if (subProtLocs != null)
                {
                    if (subProtLocs.Count > 0)
                    {
                        foreach (KeyValuePair<string, SubProtocolData> item in subProtLocs)
                        {
                            if (item.Value.AssignedTo(laneId))
                                return true;
                        }
                    }
                }

                return false;
            }

            /// <summary>
            /// Calculates the set's lane assignment
            /// </summary>
            /// <returns>The lane assignment</returns>
            public LaneAssignData LaneAssign()
            {
                LaneAssignData result = null;

                if (subProtLocs != null)
                {
                    if (subProtLocs.Count > 0)
                    {
                        result = new LaneAssignData();

                        foreach (KeyValuePair<string, SubProtocolData> current in subProtLocs)
                        {
                            // The merged assignment covers only the direct children's own
                            // assignments; it is null when the set is empty or its dictionary is
                            // null.
                            result.SupplementWith(current.Value.LaneAssign());
                        }
                    }
                }

                return result;
            }

            public bool IsPartOfSubProt(string protId, string subProtId)
			{
                // A protocol counts as part of itself; otherwise subProtId must lie anywhere below
                // protId, whose position is searched through all levels.
                if (protId == subProtId)
                    return true;

				// When protId is a direct child, only its subtree is searched and a negative
				// answer is final.
				if (subProtLocs.ContainsKey(protId))
                {
                    if (subProtLocs[protId].SubProts() != null)
                    {
                        return subProtLocs[protId].SubProts().ContainsSubProt(subProtId);
                    }
                    else
                    {
                        return false;
                    }
                }

				foreach (KeyValuePair<string, SubProtocolData> item in subProtLocs)
				{
					if (item.Value.SubProts() != null)
					{
						if (item.Value.SubProts().IsPartOfSubProt(protId, subProtId))
							return true;
					}
				}

				return false;
			}

            /// <summary>
            /// Converts the current sub-protocol set into a coordinate set
            /// </summary>
            /// <returns>Coordinate set of this protocol; 
            /// <note type="attention"><b>null</b> if there are no sub-protocols.</note></returns>
            [DataMember]
            internal Dictionary<string, XYCoords> ProtocolCoords
            {
                get
                {
                    // Unlike CurrentSubProts, this keeps every level: each child's own coordinates
                    // are written after its descendants, and the indexer overwrites instead of
                    // throwing, so on a duplicate ID the later entry wins.
                    if (NbSubProts() > 0)
                    {
                        Dictionary<string, XYCoords> result = new Dictionary<string, XYCoords>();

                        foreach (KeyValuePair<string, SubProtocolData> item in subProtLocs)
                        {
                            Dictionary<string, XYCoords> childCoords = item.Value.ChildProtocolCoords();

                            if (childCoords != null)
                            {
                                foreach (KeyValuePair<string, XYCoords> child in childCoords)
                                {
                                    result[child.Key] = child.Value;
                                }
                            }

                            result[item.Key] = item.Value.ProtocolCoords();
                        }

                        return result;
                    }

                    return null;
                }

                // The empty private setter exists only so the data contract serializer accepts the
                // property; values sent in are discarded and the getter always recomputes from
                // subProtLocs.
                private set
                {
                }
            }

			/// <summary>
			/// Converts relative absolute position measured from the start of the main band
			/// into absolute position measured from the start of the respective protocol;
			/// uses the provided cut positions to convert the protocol's absolute positions
			/// </summary>
			/// <param name="cutPosList">List of cut positions relative to the start of the main band</param>
			public void UpdateAbsPositions(CutPositions cutPosList)
			{
				if (subProtLocs != null)
				{
					if (subProtLocs.Count > 0)
					{
						foreach (KeyValuePair<string, SubProtocolData> item in subProtLocs)
						{
							item.Value.UpdateAbsPositions(cutPosList);
						}
					}
				}
			}

			/// <summary>
			/// Adds absolute positions to each protocol 
			/// and converts the relative coordinates to absolute coordinates
			/// </summary>
			/// <param name="posAccess">Time access to lane faults</param>
			/// <param name="cutPosList">Start and end positions in meters of the reel
            /// and its piece numbers (one-based)</param>
			/// <param name="laneDef">Lane definition to assign sub-protocols to lanes</param>
			/// <exception cref="ReelDataException">Thrown if some data is missing</exception>
			public void CompleteLocationData(ReelProtocolPositionAccessData posAccess, 
                CutPositions cutPosList, LanesData laneDef)
			{
				if (this.subProtLocs != null)
				{
					if (this.subProtLocs.Count > 0)
					{
						foreach (KeyValuePair<string, SubProtocolData> item in subProtLocs)
						{
							try
							{
								item.Value.CompleteLocationData(posAccess, cutPosList, laneDef);
							}
							catch (ReelDataException e)
							{
								// Each level of nesting adds its own key to the exception data,
								// recording the path of failing protocol IDs; Data.Add throws if
								// the same key was added already.
								e.Data.Add("ProtocolName[" + item.Key + "]", "CompleteLocationData");
								// Rethrowing with "throw e" resets the stack trace to this point.
								throw e;
							}
						}
					}
				}
			}

			/// <summary>
			/// For each sub-protocol that intersects the extend of a format section
			/// calculates the assignment as well as the accumulated sub-protocol width
			/// </summary>
			/// <param name="extend">The format area on a certain time section</param>
			/// <param name="assign">Assignment to be exported; <b>null</b> if
			/// only sub-protocols outside this extend are present</param>
			/// <param name="assignWidth">Accumulated width that belongs to this assignment</param>
			public void calcAssignToFormatSection(SectionFormatDateTime extend,
                out SubProtocolAssignData assign, out double assignWidth)
			{
				assignWidth = 0.0;
				assign = null;

				if (subProtLocs != null)
				{
                    if (subProtLocs.Any())
					{
						SubProtocolAssignData subAssign = null;

						double[] asign;

						foreach (KeyValuePair<string, SubProtocolData> item in subProtLocs)
						{
                            if (item.Value.Intersect(extend, out subAssign, out asign))
							{
								// Widths add up over siblings only; widths of nested sub-protocols
								// are folded into assign but not into assignWidth.
								assignWidth += asign[1] - asign[0];

								if (assign == null)
								{
									assign = new SubProtocolAssignData();
								}

								assign.Add(item.Key, asign);

								if (subAssign != null)
								{
									// Adjust the sub-protocol
									foreach (KeyValuePair<string, double[]> itemSub in subAssign)
                                    {
                                        // Nested assignments are merged flat beside their parent;
                                        // Add throws if a key repeats across siblings' subtrees.
                                        assign.Add(itemSub.Key, itemSub.Value);
                                    }
								}
							}
						}
					}
				}
			}

			/// <summary>
			/// Convert the set of sub protocols into a data structure that can be
			/// exported using WCF
			/// </summary>
			/// <returns>A Wcf conforming data structure</returns>
			public double[][] Coords_LeftUpperOrigin()
			{
				// One entry per direct child only; nested sub-protocols are not included. Each
				// entry holds the start and end left coordinate.
				double[][] subs = new double[this.subProtLocs.Count][];

				int i = 0;
				foreach (string id in this.subProtLocs.Keys)
				{
                    SubProtocolData myProt;
					if (this.subProtLocs.TryGetValue(id, out myProt))
					{
						subs[i++] = myProt.Coords_LeftUpperOrigin();
					}
				}
				
				return subs;
			}

			internal virtual ReportElement GetReportElem()
			{
				// As in SubProtocolData, derived sets must override this to supply a report
				// element.
				throw new ReelDataException(Errors.Message(Errors.ERR_RDATA));
			}
		}
		#endregion //Sub Protocol and its container classes

    
		/// <summary>
		/// Static methods that write messages and exceptions to the log
		/// </summary>
		internal class WriteProtocolLogs
		{
			/// <summary>
			/// All members are static; the public constructor is never needed to call them.
			/// </summary>
			public WriteProtocolLogs() { }

			internal static void WriteExceptionMessage(string text, string msgText)
			{
                Log.Save(Log.LogType.TypeInfo, Log.LogLevel.LevelException, 
					Errors.Message(Errors.ERR_RFID), text, msgText);
			}

			internal static void WriteErrorMessage(string text)
			{
                // Error messages carry an empty detail text; only WriteExceptionMessage passes
                // one.
                Log.Save(Log.LogType.TypeInfo, Log.LogLevel.LevelError,
					Errors.Message(Errors.ERR_RFID), text, "");
			}

			internal static void WriteMessage(Log.LogLevel level, string text)
			{
                Log.Save(Log.LogType.TypeInfo, level,
					Errors.Message(Errors.ERR_RFID), text, "");
			}
		}
}
