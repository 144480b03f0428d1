/*
 * Builds XML report fragments from reel inspection data: marker lists, per-lane sequences of
 * status and measured areas, failing measurement details with their images and lane patterns, and
 * inspection parameters. Each report class builds its whole element in its constructor and hands
 * it out through ReportElem, so nothing has to be called in a particular order after construction.
 * All of them produce ReportElement, an XElement subclass that can also list and rewrite the paths
 * of the Image elements under it. The file also holds a comparer that orders elements by an
 * integer nFarId attribute, and two data-contract accumulators that sum length statistics.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using System.Runtime.Serialization;
using System.Windows;
using System.Xml.Linq;
using AreaType = SyraTro.Reel.ReportArea.ReportAreaType;
using MarkerStatus = SyraTro.Reel.MarkerStatusType;


namespace SyraTro.Reel
{
    /// <summary>
    /// Turns a marker list into a "Markers" element with one "Marker" child per entry; for a null
    /// or empty list no element is built and ReportElem stays null.
    /// </summary>
    public class MarkerReport
    {
        private ReportElement reportElem;

        internal MarkerReport(List<SyncMarkerData> markers)
        {
            if (markers != null)
            {
                if (markers.Any())
                {
                    reportElem = new ReportElement("Markers");

                    foreach (SyncMarkerData marker in markers)
                    {
                        if (markers != null)
                        {
                            ReportElement markElem = new ReportElement("Marker");

                            double currPos = marker.Pos;
                            // Every marker gets a start; the position is formatted by
                            // lenStringFromVal like the other lengths in the report.
                            markElem.SetAttributeValue("start", ReadWriteCoords.lenStringFromVal(currPos));
                            double endPos = marker.EndPos;
                            // End is written only when it is strictly greater than the start, so a
                            // point marker with Pos = EndPos = 12.5 carries only a start
                            // attribute.
                            if (endPos > currPos)
                            {
                                markElem.SetAttributeValue("end", ReadWriteCoords.lenStringFromVal(endPos));
                            }
                            markElem.SetAttributeValue("type", marker.Type);
                            FullXCoords lat = marker.LateralRange;
                            // Image info takes priority over the lateral range: when it exists but
                            // its adapted section is Rect.Empty, no loc is written even if a
                            // lateral range is present.
                            if (marker.ImageInfo != null)
                            {
                                Rect imageCoords = marker.ImageInfo.AdaptedSection();
                                if (imageCoords != Rect.Empty)
                                {
                                    markElem.SetAttributeValue("loc", ReadWriteCoords.coordsStringFromRect(imageCoords));
                                }
                            }
                            else if (lat != null)
                            {
                                // A lateral range that spans the whole format width adds nothing,
                                // so loc appears only for a partial width.
                                if (!lat.FillsFormatWidth)
                                {
                                    Rect coords = lat.AdaptedFullRect;
                                    markElem.SetAttributeValue("loc", ReadWriteCoords.coordsStringFromRect(coords));
                                }
                            }
                            // Edge status is left out, so a missing status attribute means Edge.
                            if (marker.Status != MarkerStatus.Edge)
                            {
                                markElem.SetAttributeValue("status", marker.Status);
                            }
                            if (marker.Content != null)
                            {
                                markElem.SetAttributeValue("content", marker.Content);
                            }
                            if (marker.Reason != null)
                            {
                                markElem.SetAttributeValue("reason", marker.Reason);
                            }
                            reportElem.Add(markElem);
                        }
                    }
                }
            }
        }
        internal ReportElement ReportElem { get { return reportElem; } }

    }

	/// <summary>
	/// Builds a "MeasDetails" element with up to two sections: a "Lanes" list that interleaves
	/// status areas with measured or blacked-out areas along the reel, and a "MeasAreaDetails" list
	/// of failing measurement details.
	/// </summary>
	public class MeasDetailsReport
	{
		private ReportElement reportElem;

        internal MeasDetailsReport(ReelStatistics statData, bool calcLaneAreas, bool calcDetailAreas)
		{
			reportElem = new ReportElement("MeasDetails");

            double currReelLength = statData.GetCurrReelLength();

            bool emptyRejLane;

            // emptyRejLane is filled here and also decides lane order in the detail section
            // further down, so this call has to run before both sections.
            Dictionary<string, List<ReportArea>> defect100MacuAreasByLane = statData.GetDefect100MacuAreasByLane(out emptyRejLane);

            List<StatusAreaData> statArea = statData.GetStatusAreaData(InspectionModules.All);

            // The Lanes section is written only when it is requested and both the per-lane areas
            // and the status areas are non-empty.
            if (calcLaneAreas)
            {
                if (defect100MacuAreasByLane != null)
                {
                    if (defect100MacuAreasByLane.Any() && statArea != null)
                    {
                        if (statArea.Any())
                        {
                            ReportElement lanes = new ReportElement("Lanes");
                            // Unlike the other lengths, the reel length is written as a raw double
                            // and not through lenStringFromVal.
                            lanes.SetAttributeValue("length", currReelLength);

                            ReportElement lane, areaElem;
                            // lid numbers start at LaneOffset and rise by one per dictionary
                            // entry, so an offset of 1 with three lanes gives 1, 2 and 3.
                            ushort laneId = (ushort)ReelSide.LaneOffset;
                            foreach (KeyValuePair<string, List<ReportArea>> laneEntry in defect100MacuAreasByLane)
                            {
                                lane = new ReportElement("Lane");
                                lane.SetAttributeValue("id", laneEntry.Key);
                                lane.SetAttributeValue("lid", laneId++);
                                // Every lane gets the same rej value, the inverse of the flag
                                // returned with the areas.
                                lane.SetAttributeValue("rej", !emptyRejLane);
                                List<ReportArea> areas = laneEntry.Value;
                                if (areas != null)
                                {
                                    if (areas.Any() || statArea.Any())
                                    {
                                        // Merge walk over both lists by index, which expects each
                                        // to be ordered by position. Example with status A 0–100,
                                        // B 100–300 and one measured area 150–200: first A 0–100
                                        // is written, then the gap B 100–150, then Measured
                                        // 150–200, and finally the tail B 200–300.
                                        int statIndex = 0;
                                        int areaIndex = 0;
                                        while (true)
                                        {
                                            // Step one writes every status area that ends before
                                            // the next area starts (within LargeFailEpsVal), or
                                            // all remaining ones once the areas are used up.
                                            while (statIndex < statArea.Count)
                                            {
                                                if (areaIndex >= areas.Count || statArea[statIndex].EndPos < (areas[areaIndex].StartPos + ReadWriteCoords.LargeFailEpsVal))
                                                {
                                                    areaElem = writeAreaElem(statArea[statIndex].StartPos, statArea[statIndex].EndPos, statArea[statIndex].Name);
                                                    lane.Add(areaElem);
                                                    statIndex++;
                                                }
                                                else
                                                {
                                                    break;
                                                }
                                            }
                                            // Step two writes areas while the current status area
                                            // reaches past the area's start, or once no status
                                            // areas are left.
                                            while (areaIndex < areas.Count && ((statIndex >= statArea.Count || statArea[statIndex].EndPos > (areas[areaIndex].StartPos + ReadWriteCoords.LargeFailEpsVal))))
                                            {
                                                double lastPos = 0.0;
                                                double lastStatPos = 0.0;
                                                if (statIndex >= statArea.Count)
                                                {
                                                    // Last() has a value here because statArea was
                                                    // checked to be non-empty before the lane loop.
                                                    lastStatPos = statArea.Last().EndPos;
                                                }
                                                else
                                                {
                                                    lastStatPos = statArea[statIndex].StartPos;
                                                }
                                                if (areaIndex <= 0)
                                                {
                                                    lastPos = 0.0;
                                                }
                                                else
                                                {
                                                    lastPos = areas[areaIndex - 1].EndPos;
                                                }
                                                // The gap before an area starts at whichever is
                                                // later, the end of the previous area or the start
                                                // of the current status area; for the first area the
                                                // previous end counts as 0.
                                                lastPos = Math.Max(lastStatPos, lastPos);
                                                // Gaps no larger than LargeFailEpsVal are not
                                                // written, so areas that nearly touch stay adjacent
                                                // in the output.
                                                if ((areas[areaIndex].StartPos - lastPos) > ReadWriteCoords.LargeFailEpsVal)
                                                {
                                                    // The gap takes the name of the status area it falls
                                                    // in, or "NoField" once no status area is left.
                                                    areaElem = writeAreaElem(lastPos, areas[areaIndex].StartPos, statIndex < statArea.Count ? statArea[statIndex].Name : "NoField");
                                                    lane.Add(areaElem);
                                                }
                                                areaElem = writeAreaElem(areas[areaIndex].StartPos, areas[areaIndex].EndPos, areas[areaIndex].Type == AreaType.Measured ? "Measured" : "BlackOut");
                                                lane.Add(areaElem);
                                                areaIndex++;
                                            }
                                            // Step three handles the status area that overlaps the
                                            // last written area: it skips status areas that ended
                                            // inside it and writes the part of the next one that
                                            // reaches beyond it.
                                            if (areaIndex > 0)
                                            {
                                                if (((areaIndex - 1) < areas.Count))
                                                {
                                                    if (statIndex < statArea.Count)
                                                    {
                                                        while ((statIndex < statArea.Count) && (statArea[statIndex].EndPos < (areas[areaIndex - 1].EndPos - ReadWriteCoords.LargeFailEpsVal)))
                                                        {
                                                            statIndex++;
                                                        }
                                                        if (statIndex < statArea.Count)
                                                        {
                                                            // A status area that extends more than
                                                            // LargeFailEpsVal past the area gets a tail element
                                                            // only if no further area starts before it ends.
                                                            // Otherwise it stays current, and step two uses its
                                                            // name for the next gap.
                                                            if ((statArea[statIndex].EndPos) > (areas[areaIndex - 1].EndPos + ReadWriteCoords.LargeFailEpsVal))
                                                            {
                                                                if ((areaIndex >= areas.Count) || (statArea[statIndex].EndPos < (areas[areaIndex].StartPos + ReadWriteCoords.LargeFailEpsVal)))
                                                                {
                                                                    areaElem = writeAreaElem(areas[areaIndex - 1].EndPos, statArea[statIndex].EndPos, statArea[statIndex].Name);
                                                                    lane.Add(areaElem);
                                                                    statIndex++;
                                                                }
                                                            }
                                                            else
                                                            {
                                                                // A status area that ends within LargeFailEpsVal of
                                                                // the area's end has been fully covered and is
                                                                // consumed without output.
                                                                statIndex++;
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                            // The walk ends only when both lists are exhausted;
                                            // each pass has to advance at least one index for this
                                            // to be reached.
                                            if (statIndex >= statArea.Count)
                                            {
                                                if (areaIndex >= areas.Count)
                                                {
                                                    break;
                                                }
                                            }
                                        } // run loop until no more statArea and areas left
                                    } // if areas or statArea not empty
                                }
                                // When the flag is set, lanes keep dictionary order; otherwise
                                // each is put first, which reverses the order.
                                if (emptyRejLane)
                                {
                                    lanes.Add(lane);
                                }
                                else
                                {
                                    lanes.AddFirst(lane);
                                }
                            }
                            reportElem.Add(lanes);
                        } // if statArea not empty
                    } // if defect100MacuAreasByLane not empty
                }
            } // if calcLaneAreas

            // section measDetailAreas
            List<MeasAreaDetailsData> detailAreas = statData.GetMeasAreaDetails();
            // Detail areas are fetched even when this section is not requested; only the flag
            // decides whether anything is written.
            if (calcDetailAreas)
            {
                if (detailAreas != null)
                {
                    if (detailAreas.Any())
                    {
                        ReportElement measAreaDetails = new ReportElement("MeasAreaDetails");

                        foreach (MeasAreaDetailsData area in detailAreas)
                        {
                            ReportElement measArea = new ReportElement("MeasArea");
                            measArea.SetAttributeValue("start", ReadWriteCoords.lenStringFromVal(area.StartPos));
                            measArea.SetAttributeValue("end", ReadWriteCoords.lenStringFromVal(area.EndPos));
                            List<MeasDetailData> details = area.MeasDetails();
                            if (details != null)
                            {
                                if (details.Any())
                                {
                                    ReportElement measDetails = new ReportElement("MeasDetails");

                                    foreach (MeasDetailData detail in details)
                                    {
                                        // Only details reporting an error are written, so a
                                        // measurement area whose details all pass produces no
                                        // child.
                                        if (detail.IsError())
                                        {
                                            ReportElement measDetail = new ReportElement("MeasDetail");
                                            measDetail.SetAttributeValue("start", ReadWriteCoords.lenStringFromVal(detail.Start()));
                                            measDetail.SetAttributeValue("startTime", detail.StartTime());
                                            measDetail.SetAttributeValue("end", ReadWriteCoords.lenStringFromVal(detail.End()));
                                            measDetail.SetAttributeValue("endTime", detail.EndTime());
                                            measDetail.SetAttributeValue("type", detail.Type());
                                            measDetail.SetAttributeValue("status", detail.IsError() ? "Failed" : "Passed");
                                            measDetail.SetAttributeValue("id", detail.Id());
                                            // Add image infos
                                            if (detail.ImgSrc() != null)
                                            {
                                                ReportElement detImage = new ReportElement("Image");
                                                detImage.SetAttributeValue("path", detail.ImgSrc().Replace('/', '\\')); // Important when starting on Linux and replaying under Windows
                                                detImage.SetAttributeValue("loc", ReadWriteCoords.coordsStringFromRect(detail.ImgCoords())); // Rect coords
                                                detImage.SetAttributeValue("sPos", ReadWriteVals.valStringFromVal(detail.ImgStartPos()));
                                                detImage.SetAttributeValue("ePos", ReadWriteVals.valStringFromVal(detail.ImgEndPos()));
                                                measDetail.Add(detImage);
                                            }
                                            // Add lanes
                                            ushort laneId = (ushort)ReelSide.LaneOffset;
                                            ReportElement laneList = new ReportElement("Lanes");
                                            // Lane elements are named after the lane id string and
                                            // hold the access status as text; lid is numbered from
                                            // LaneOffset like the Lanes section above.
                                            foreach (LaneAccess lane in detail.LanePattern())
                                            {
                                                ReportElement laneElem = new ReportElement(lane.LaneId());
                                                laneElem.SetValue(lane.LaneAccessStatus().ToString());
                                                laneElem.SetAttributeValue("lid", laneId++);
                                                // Same ordering rule as the Lanes section, so both
                                                // sections list lanes in matching order.
                                                if (emptyRejLane)
                                                {
                                                    laneList.Add(laneElem);
                                                }
                                                else
                                                {
                                                    laneList.AddFirst(laneElem);
                                                }
                                            }
                                            measDetail.Add(laneList);
                                            measDetails.Add(measDetail);
                                        }
                                    }
                                    // Empty groups are dropped: an area appears only if at least
                                    // one failing detail was written.
                                    if (measDetails.HasElements)
                                    {
                                        measArea.Add(measDetails);
                                    }
                                }
                            }
                            if (measArea.HasElements)
                            {
                                measAreaDetails.Add(measArea);
                            }
                        }
                        // The container is added whenever detail areas exist, even if every area
                        // was dropped and it ends up empty.
                        reportElem.Add(measAreaDetails);
                    }
                }
            }
		}
		internal ReportElement ReportElem { get { return reportElem; } }

        // Helper function for the head of lanes
        private ReportElement writeAreaElem(double start, double end, string name)
        {
            ReportElement areaElem = new ReportElement("Area");
            // Start and end are normalised by Min and Max and the length is absolute, so
            // writeAreaElem(200, 150, "B") writes start 150, end 200 and length 50.
            areaElem.SetAttributeValue("start", ReadWriteCoords.lenStringFromVal(Math.Min(start, end)));
            areaElem.SetAttributeValue("end", ReadWriteCoords.lenStringFromVal(Math.Max(start, end)));
            areaElem.SetAttributeValue("length", ReadWriteCoords.lenStringFromVal(Math.Abs(end - start)));
            areaElem.SetAttributeValue("type", name);
            return areaElem;
        }
    }

    /// <summary>
    /// Builds an "InspectionParams" element with a child for each argument that is not null.
    /// </summary>
    public class InspectionParamsReport
    {
        private ReportElement reportElem;

        internal InspectionParamsReport(InspectionParamGeometriesRanges tcParams, SampleInspectionData sampleData)
        {
            reportElem = new ReportElement("InspectionParams");

            ReportElement parElem = null;

            if (tcParams != null)
            {
                SyraTro.Reel.XReelProtocol.XInspectionParamGeometriesRanges tcParamsX =
                    new SyraTro.Reel.XReelProtocol.XInspectionParamGeometriesRanges(tcParams);

                // The parameters are wrapped in their protocol form, which builds the child
                // element under the AccessContour module name.
                parElem = tcParamsX.GetReportElem(InspectionModules.AccessContour.ToString());
                reportElem.Add(parElem);
            }

            if (sampleData != null)
            {
                // Sample data is marked only by a placeholder element whose text is "Not
                // Reported!"; none of its content is written.
                parElem = new ReportElement("SampleData");
                parElem.SetValue("Not Reported!");
                reportElem.Add(parElem);
            }
        }
        internal ReportElement ReportElem { get { return reportElem; } }
    }

    /// <summary>
    /// XElement subclass used as the common node type for all report fragments, with helpers for
    /// the Image descendants that carry file paths.
    /// </summary>
    [DataContract]
    public class ReportElement : XElement
    {
        internal ReportElement(String name) : base(name) { }
        internal ReportElement(XElement src) : base(src) { }

        /// <summary>
        /// Returns the path attribute of every Image descendant in document order, including
        /// duplicates; every Image must carry a path attribute, because Attribute returns null when
        /// it is missing.
        /// </summary>
        public List<String> GetAllImgPathes()
        {
            List<String> imgPathes = new List<string>();
            List<XElement> subImgs = Descendants("Image").ToList();
            if(subImgs != null)
            {
                foreach(XElement subImg in subImgs)
                {
                    imgPathes.Add(subImg.Attribute("path").Value);
                }
            }
            return imgPathes;
        }

        /// <summary>
        /// map holds pairs of old and new path at indexes 0 and 1; any Image whose path equals an
        /// old path gets the new one, and unmatched Images are left unchanged.
        /// </summary>
        public void AdaptImgPathes(List<String[]> map)
        {
            List<XElement> subImgs = Descendants("Image").ToList();
            if (subImgs != null)
            {
                // Nothing is rewritten when the map has more pairs than there are Image
                // descendants.
                if (subImgs.Count >= map.Count)
                {
                    int imgMapIndex = 0;
                    foreach (XElement subImg in subImgs)
                    {
                        string currVal = subImg.Attribute("path").Value;
                        string newVal = null;
                        // Fast path: a cursor moves through the map in order while images match
                        // the next pair. Images a, b, a with map [a→x, b→y] take x and y through
                        // the cursor, and the third is found by the search below.
                        if (imgMapIndex < map.Count && currVal == map[imgMapIndex][0])
                        {
                            newVal = map[imgMapIndex++][1];
                        }
                        else
                        {
                            // Fallback linear search over the whole map; it does not move the
                            // cursor, so a later in-order match can still take the fast path.
                            int i = 0;
                            while (i < map.Count)
                            {
                                if (currVal == map[i][0])
                                {
                                    newVal = map[i][1];
                                    break;
                                }
                                i++;
                            }
                        }
                        if (newVal != null)
                        {
                            subImg.SetAttributeValue("path", newVal.Replace('/', '\\')); // Important for storing qaVideo under Linux, where / in names are possibe;
                        }
                    }
                }
            }
        }
    }

	/// <summary>
	/// Orders report elements by the integer in their nFarId attribute.
	/// </summary>
	internal class ReportElementFormatComparer : IComparer<ReportElement>
	{
		public ReportElementFormatComparer()
		{ }

		public int Compare(ReportElement pos1, ReportElement pos2)
		{
			if (pos1 != null)
			{
				if (pos1.Attribute("nFarId") != null && pos2 != null)
				{
					if (pos2.Attribute("nFarId") != null)
					{
						int index1, index2;
						try
						{
							// If either value fails to parse, both indexes become 0 and the pair
							// compares as equal.
							index1 = int.Parse(pos1.Attribute("nFarId").Value);
							index2 = int.Parse(pos2.Attribute("nFarId").Value);
						}
						catch { index1 = index2 = 0; }

						if (index1 < index2)
						{
							return -1;
						}
						else if (index1 > index2)
						{
							return 1;
						}
					}

				}
			}
			// A null element, or one without nFarId, makes the pair compare as equal.
			return 0;
		}
	}

    /// <summary>
    /// Data-contract pair of active and inactive lengths that starts at zero and is summed through
    /// Add.
    /// </summary>
    [DataContract]
    public class StatisticsLenData
    {
        [DataMember] double activeLength;
        [DataMember] double inactiveLength;

        internal StatisticsLenData()
        {
            activeLength = inactiveLength = 0.0;
        }

        internal StatisticsLenData(double active, double inactive)
        {
            activeLength = active;
            inactiveLength = inactive;
        }

        /// <summary>
        /// The private setter discards its value, so on deserialisation the length comes back only
        /// through the field, which is also a data member.
        /// </summary>
        [DataMember]
        public double ActiveLength
        {
            get { return activeLength; }
            private set { }
        }

        [DataMember]
        public double InactiveLength
        {
            get { return inactiveLength; }
            private set { }
        }

        /// <summary>
        /// A null argument is ignored and leaves both sums as they are.
        /// </summary>
        internal void Add(StatisticsLenData toAdd)
        {
            if (toAdd != null)
            {
                activeLength += toAdd.activeLength;
                inactiveLength += toAdd.InactiveLength;
            }
        }
        internal void Add(double active, double inactive)
        {
            activeLength += active;
            inactiveLength += inactive;
        }
    }

    /// <summary>
    /// Data-contract set of length sums tied to a divider; sets are only merged when their dividers
    /// agree.
    /// </summary>
    [DataContract]
    public class StatisticsDividerAllLenData
    {
        [DataMember]
        double divider;
        [DataMember]
        double activeDefLength;
        [DataMember]
        double inactiveDefLength;
        [DataMember]
        double activeGoodLength;
        [DataMember]
        double inactiveLength;
        [DataMember]
        double allLength;

        /// <summary>
        /// A divider of 0.0 marks the set as not yet tied to any divider, which lets the first Add
        /// adopt one.
        /// </summary>
        public StatisticsDividerAllLenData()
        {
            divider = 0.0;
            activeDefLength = inactiveDefLength = activeGoodLength = inactiveLength = allLength = 0.0;
        }

        internal StatisticsDividerAllLenData(double fac, double actDef, double inactDef, double good, double inact, double all)
            :this()
        {
            divider = fac;
            activeDefLength = actDef;
            inactiveDefLength = inactDef;
            activeGoodLength = good;
            inactiveLength = inact;
            allLength = all;
        }

        [DataMember]
        public double ActiveDefLength
        {
            get { return activeDefLength; }
            private set { }
        }

        [DataMember]
        public double InactiveDefLength
        {
            get { return inactiveDefLength; }
            private set { }
        }

        [DataMember]
        public double ActiveGoodLength
        {
            get { return activeGoodLength; }
            private set { }
        }

        [DataMember]
        public double InactiveLength
        {
            get { return inactiveLength; }
            private set { }
        }

        [DataMember]
        public double AllLength
        {
            get { return allLength; }
            private set { }
        }

        /// <summary>
        /// Returns true and adds every length when this divider is unset or equal to the other's,
        /// and adopts the other's divider. For example, a fresh set that adds divider 2.5 becomes
        /// 2.5, and a later Add with divider 3 returns false without changing anything. A null
        /// argument also returns false.
        /// </summary>
        public bool Add(StatisticsDividerAllLenData toAdd)
        {
            if (toAdd != null)
            {
                // Dividers are compared with exact floating equality, so values that differ only
                // by rounding do not merge.
                if((divider == 0.0) || (divider == toAdd.divider))
                {
                    divider = toAdd.divider;
                    activeDefLength += toAdd.activeDefLength;
                    inactiveDefLength += toAdd.inactiveDefLength;
                    activeGoodLength += toAdd.activeGoodLength;
                    inactiveLength += toAdd.inactiveLength;
                    allLength += toAdd.allLength;
                    return true;
                }
            }
            return false;
        }
    }
}
