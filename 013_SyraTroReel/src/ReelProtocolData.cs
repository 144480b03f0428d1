/*
 * Holds one reel protocol's order, production, inspection, sync, maculature, defect, winder and
 * sub-protocol data, and derives reel lengths, positions, lane views and statistics from it.
 * DetermineDirection sets the turn direction first, because CompleteProtocolEntries passes it into
 * the position-access object it builds from the original format and the production reel range.
 * CompleteProtocolEntries then rebuilds uses and lanes, takes the cut positions from maculature,
 * and hands the position object and cut list to every sub-data object so each can compute absolute
 * positions. Until that has run, most position, length and lane accessors throw ReelDataException.
 * allCutPosList is subtracted from lengths and end positions; newCutPosList is subtracted on top
 * of that only by CurrentRealLength and CurrentPos.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Windows;

namespace SyraTro.Reel
{
    /// <summary>
    /// The KnownType list registers these classes with the data contract serializer, so instances
    /// of them can appear in this object graph when it is serialized or read back.
    /// </summary>
    [DataContract]
    [KnownType(typeof(ChangeableUseAreasData))]
    [KnownType(typeof(ChangeableUseAreasDescData))]
    [KnownType(typeof(ChangeableLanesData))]
    [KnownType(typeof(ReelProtocolPositionAccessData))]
    [KnownType(typeof(ChangeableUsesData))]
    class ReelProtocolData
    {
        [DataMember]
        protected string id;

        [DataMember]
        protected string version;

        [DataMember]
        protected string sourceSystem;

        [DataMember]
        protected OrderData orderInfo;

        [DataMember]
        protected ProductionData productionInfo;

        [DataMember]
        protected SubProtocolSet subProtocolInfo;

        [DataMember]
        protected InspectionData inspectionInfo;

        [DataMember]
        protected SynchronisationData syncInfo;

        [DataMember]
        protected UseDescriptionSets orderUseDescriptionSets;

        [DataMember]
        protected DefectsEditProtocol defectsEditInfo;

        [DataMember]
        protected WinderProtocol winderInfo;

        [DataMember]
        protected MaculatureData maculatureInfo;

        [DataMember]
        protected AllDefectsData defectsInfo;

        [DataMember]
        protected SampleInspectionData sporadicInspectionInfo;

        /// <summary>
        /// Built only by CompleteProtocolEntries; while it is null, every length and reel-position
        /// accessor throws ReelDataException, and FormatInfo passes null on to the job data.
        /// </summary>
        [DataMember]
        private ReelProtocolPositionAccessData posAccess;

        /// <summary>
        /// Set by DetermineDirection and passed as the first argument when posAccess is built, so
        /// it must be decided before CompleteProtocolEntries runs.
        /// </summary>
        [DataMember]
        private bool turnDirection;

        /// <summary>
        /// Cut positions taken from maculature in CompleteProtocolEntries; their total cut length
        /// is subtracted from Length, CurrentRealLength, LastReelPos and LastValidReelPos.
        /// </summary>
        [DataMember]
        private CutPositions allCutPosList;

        /// <summary>
        /// A second cut list that is subtracted only by CurrentRealLength and CurrentPos, and
        /// merged with allCutPosList for the lane length statistics.
        /// </summary>
        [DataMember]
        private CutPositions newCutPosList;

        /// <summary>
        /// When null, the protocol stands for the whole file: SubProtId falls back to the file id,
        /// SubProtocol returns null and Maculature does not filter by sub-protocol.
        /// </summary>
        [DataMember]
        protected string currentSubProtId;

        /// <summary>
        /// Created by the first UpdateUseDescriptionAssigns call with the posAccess current at that
        /// moment; later calls only update it, and all lane and use-area accessors throw while it
        /// is null.
        /// </summary>
        [DataMember]
        protected UsesAndLanesData currentUsesAndLanes;

        public ReelProtocolData() { }

        /// <summary>
        /// Returns the current sub-protocol id when one is set, otherwise the file id, so comparing
        /// it with ProtFileId tells whether this instance is a sub-protocol. The setter ignores its
        /// value, so on read-back the field stays the only source.
        /// </summary>
        [DataMember]
        internal string SubProtId
        {
            get
            {
                if (null != currentSubProtId)
                {
                    return currentSubProtId;
                }
                else
                {
                    return ProtFileId;
                }
            }
            private set { }
        }

        /// <summary>
        /// True when the id equals the current sub-protocol id, otherwise the sub-protocol set
        /// decides; with no set it is false. A null id matches whenever no current sub-protocol is
        /// set.
        /// </summary>
        internal bool ContainsSubProt(string id)
        {
            if (id == currentSubProtId)
            {
                return true;
            } // if
            if (null != subProtocolInfo)
            {
                return subProtocolInfo.ContainsSubProt(id);
            } // if
            return false;
        }

        [DataMember]
        internal string ProtFileId
        {
            get { return id; }
            private set { }
        }

        /// <summary>
        /// Reel length after maculature cuts, e.g. a reel length of 1000 with 50 cut gives 950.
        /// Throws if CompleteProtocolEntries has not built posAccess yet.
        /// </summary>
        [DataMember]
        internal double Length
        {
            get
            {
                double protLength;
                if (null != posAccess)
                {
                    protLength = posAccess.ReelLengthAllFormats;
                } // if
                else
                {
                    throw new ReelDataException("Error: accessing reel protocol length not correctly initialized!");
                } // else
                if (null != allCutPosList)
                {
                    protLength = protLength - allCutPosList.GetCutLength();
                } // if
                return protLength;
            }
            private set { }
        }

        /// <summary>
        /// Subtracts both cut lists, so a reel of 1000 with 50 in allCutPosList and 20 in
        /// newCutPosList gives 930, against 950 for Length.
        /// </summary>
        [DataMember]
        internal double CurrentRealLength
        {
            get
            {
                double realLength;
                if (null != posAccess)
                {
                    realLength = posAccess.ReelLengthAllFormats;
                } // if
                else
                {
                    throw new ReelDataException("Error: accessing reel protocol real length not correctly initialized!");
                } // else

                if (null != allCutPosList)
                {
                    realLength = realLength - allCutPosList.GetCutLength();
                } // if
                if (null != newCutPosList)
                {
                    realLength = realLength - newCutPosList.GetCutLength();
                } // if
                return realLength;
            }
            private set { }
        }

        [DataMember]
        internal double FirstValidReelPos
        {
            // Returns the first valid position unchanged; cuts do not shift the start. The setter
            // ignores its value.
            get { if (null != posAccess) { return posAccess.FirstValidReelPosition; } throw new ReelDataException("Error: accessing start reel position not correctly initialized!"); }
            set { }
        }

        [DataMember]
        internal double FirstReelPos
        {
            get { if (null != posAccess) { return posAccess.FirstReelPosition; } throw new ReelDataException("Error: accessing start reel position not correctly initialized!"); }
            private set { }
        }

        /// <summary>
        /// The end position is shifted back by the total cut length, e.g. a last position of 1000
        /// with 50 cut gives 950; newCutPosList has no effect here.
        /// </summary>
        [DataMember]
        internal double LastReelPos
        {
            get
            {
                if (null != posAccess)
                {
                    double lastReelPos = posAccess.LastReelPosition;
                    if (null != allCutPosList)
                    {
                        lastReelPos = lastReelPos - allCutPosList.GetCutLength();
                    }
                    return lastReelPos;
                } // if
                throw new ReelDataException("Error: accessing end reel position not correctly initialized!");
            }
            private set { }
        }

        /// <summary>
        /// Same adjustment as LastReelPos, applied to the last valid position instead of the last
        /// raw one.
        /// </summary>
        [DataMember]
        internal double LastValidReelPos
        {
            get
            {
                if (null != posAccess)
                {
                    double lastReelPos = posAccess.LastValidReelPosition;
                    if (null != allCutPosList)
                    {
                        lastReelPos = lastReelPos - allCutPosList.GetCutLength();
                    }
                    return lastReelPos;
                } // if
                throw new ReelDataException("Error: accessing end reel position not correctly initialized!");
            }
            private set { }
        }
        /// <summary>
        /// Rejects positions outside FirstReelPos..LastReelPos, where the upper bound already has
        /// allCutPosList removed, then subtracts only the new cuts lying before pos. With first 0,
        /// last 1000 and 50 cut, 960 throws; 500 with 30 of new cuts before it gives 470.
        /// </summary>
        internal double CurrentPos(double pos)
        {
            if (pos < FirstReelPos || pos > LastReelPos)
            {
                throw new ReelDataException("Wrong 'currentPos' " + pos + " of "  +
                     FirstReelPos + ".." +
                     LastReelPos);
            }
            if (null != newCutPosList)
            {
                return pos - newCutPosList.GetCutLengthBefore(pos);
            }
            return pos;
        }

        /// <summary>
        /// Distance from the raw start to the first valid position, e.g. 12 - 10 = 2; throws
        /// through the accessors if posAccess is null.
        /// </summary>
        internal double ReelOffset()
        {
            return FirstValidReelPos - FirstReelPos;
        }

        [DataMember]
        internal UseAreasData EditUseAreas
        {
            get
            {
                if (null != currentUsesAndLanes)
                {
                    return currentUsesAndLanes.EditAreas;
                } // if
                throw new ReelDataException("Error: accessing order data edit use areas not initialized!");
            }
            private set { }
        }

        [DataMember]
        internal UseAreasData WinderUseAreas
        {
            get
            {
                if (null != currentUsesAndLanes)
                {
                    return currentUsesAndLanes.WinderAreas;
                } // if
                throw new ReelDataException("Error: accessing order data winder use areas not initialized!");
            }
            private set { }
        }

        /// <summary>
        /// Null when no use description sets exist or none is current, so callers must expect null
        /// rather than an exception.
        /// </summary>
        [DataMember]
        internal string CurrentUseDescriptionId
        {
            get
            {
                if (null != orderUseDescriptionSets)
                {
                    if (null != orderUseDescriptionSets.CurrentSet)
                    {
                        return orderUseDescriptionSets.CurrentSet.Id;
                    } // if
                } // if
                return null;
            }
            private set { }
        }

        [DataMember]
        internal OrderData OrderInfo
        {
            get
            {
                return orderInfo;
            }
            private set { }
        }

        /// <summary>
        /// Built from the job data with the current posAccess, so before completion it is computed
        /// with a null position object; null when order or job data is missing.
        /// </summary>
        [DataMember]
        internal Format FormatInfo
        {
            get
            {
                Format returnFormat = null;
                if (null != OrderInfo)
                {
                    if (null != OrderInfo.JobInfo)
                    {
                        returnFormat = OrderInfo.JobInfo.GetFormatInfo(posAccess);
                    }
                }
                return returnFormat;
            }
            private set { }
        }

        [DataMember]
        internal TimeProtocolEntry ProductionTime
        {
            get
            {
                if (null != productionInfo)
                {
                    return productionInfo.ProductionTimeData;
                } // if
                return null;
            }
            private set { }
        }

        [DataMember]
        internal string ProductionOperator
        {
            get
            {
                if (null != productionInfo)
                {
                    return productionInfo.OperatorName;
                } // if
                return null;
            }
            private set { }
        }


        /// <summary>
        /// Only the first two values, and the two aliases set equal to them, make
        /// DetermineDirection read winder data; every other value keeps the direction passed in.
        /// </summary>
        public enum ProtocolDirectionWay
        {
            DirFromCurrentData,
            DirForNextStep,
            DirFixed,
            MetersWiseFromOrigin, LastPagesWiseFromLastMeter, viaFullTurns, LeftToRightWay, RightToLeftWay,
            TakeDirectionFromAlreadyTurnedData = DirFromCurrentData, TakeDirectionFromDataRecorded = DirForNextStep
        }

        /// <summary>
        /// Each of the reference image lookups below returns null when there is no inspection data
        /// or no reference image collection.
        /// </summary>
        internal List<string> GetAllRefImgIds()
        {
            if (null != inspectionInfo)
            {
                if (null != inspectionInfo.RefImages)
                {
                    return inspectionInfo.RefImages.GetAllKeys();
                } // if
            } // if
            return null;
        }

        internal string GetExemplaryReferenceImageId()
        {
            if (null != inspectionInfo)
            {
                if (null != inspectionInfo.RefImages)
                {
                    return inspectionInfo.RefImages.GetExemplaryKey();
                } // if
            } // if
            return null;
        }

        internal ImageLocData GetReferenceImageData(string refId)
        {
            if (null != inspectionInfo)
            {
                if (null != inspectionInfo.RefImages)
                {
                    return inspectionInfo.RefImages.GetReferenceImageData(refId);
                } // if
            } // if
            return null;
        }

        [DataMember]
        internal string ExemplaryRawRefImgPath
        {
            get
            {
                if (null != inspectionInfo)
                {
                    if (null != inspectionInfo.RefImages)
                    {
                        return inspectionInfo.RefImages.ExemplaryRawRefImgPath;
                    }
                }
                return null;
            }
            private set { }
        }

        [DataMember]
        internal Dictionary<string, InspectionDefClass> InspectionClasses
        {
            get
            {
                if (null != inspectionInfo)
                {
                    if (null != inspectionInfo.DefClassDefinition)
                    {
                        return inspectionInfo.DefClassDefinition.AllDefClasses;
                    }
                }
                return null;
            }
            private set { }
        }

        [DataMember]
        internal InspectionDefectClassDefinition InspectionClassesDef
        {
            get
            {
                if (null != inspectionInfo)
                {
                    return inspectionInfo.DefClassDefinition;
                }
                return null;
            }
            private set { }
        }

        [DataMember]
        internal bool DefectsEditInfoAvailable
        {
            get { return null != defectsEditInfo; }
            private set { }
        }

        /// <summary>
        /// Builds a range helper from the two positions, posAccess and the maculature cut list, and
        /// returns its success flag; the index values it also produces are discarded.
        /// </summary>
        internal bool GetPosAdaptedToFormat(double pos1, double pos2,
            ReelData.PosInFormatMode startPosInFormat, bool adaptToFormatLength,
            out double startPos, out double endPos)
        {
            RangeFormatDateTimePos rangeFormatDateTimePos = new RangeFormatDateTimePos(pos1, pos2, posAccess, allCutPosList);

            uint idx, cutIdx;
            return rangeFormatDateTimePos.GetPosInFormat(startPosInFormat, adaptToFormatLength,
                out startPos, out endPos, out idx, out cutIdx);
        }

        /// <summary>
        /// For a sub-protocol (SubProtId differs from ProtFileId), the file id, sub-protocol set
        /// and sub id are passed so areas can be narrowed to that piece; for the whole file, null,
        /// null and an empty id are passed. Returns null when there is no maculature data.
        /// </summary>
        internal Dictionary<String, MaculatureAreaData> Maculature(MaculatureAreaData.MacuStatus mStatus)
        {
            if (null != maculatureInfo)
            {
                if (SubProtId != ProtFileId)
                {
                    return maculatureInfo.MacuAreas(mStatus, ProtFileId, subProtocolInfo, SubProtId);
                }
                else
                {
                    return maculatureInfo.MacuAreas(mStatus, null, null, "");
                }
            }
            return null;
        }

        /// <summary>
        /// Unlike Maculature, this throws instead of returning null when no maculature data exists.
        /// </summary>
        internal MaculatureAreaData.MacuStatus MaculatureStatus(string areaId)
        {
            if (null != maculatureInfo)
            {
                return maculatureInfo.MacuAreaStatus(areaId);
            }
            throw new ReelDataException("No maculature data, cannot return active state of area '" + areaId + "'.");
        }

        [DataMember]
        internal LanesData LaneData
        {
            get
            {
                if (null != currentUsesAndLanes)
                {
                    return currentUsesAndLanes.Lanes;
                }
                throw new ReelDataException("Error: accessing order data lanes not initialized!");
            }
            private set { }
        }

        /// <summary>
        /// Requires the full order, job and format chain; any missing link throws rather than
        /// returning a default direction.
        /// </summary>
        [DataMember]
        internal LateralDirectionType LaneDataEnumeration
        {
            get
            {
                if (null != OrderInfo)
                {
                    if (null != OrderInfo.JobInfo)
                    {
                        if (null != OrderInfo.JobInfo.FormatDataInfo)
                        {
                            return OrderInfo.JobInfo.FormatDataInfo.Direction;
                        }
                    }
                }
                throw new ReelDataException("Error: accessing lane data direction not initialized!");
            }
            private set { }
        }

        /// <summary>
        /// Lane data from inspection wins unless it is absent or marked default; in that case the
        /// format's use description is used. If the format gives nothing, the inspection lanes,
        /// possibly null, are wrapped in a new description with all other parts null, so the result
        /// is never null.
        /// </summary>
        internal UsesAndLanesDescription GetOrigLanesAndUsesDesc()
        {
            UsesAndLanesDescription returnUsesAndLanesDescript = null;
            LanesDescData lanesDescr = null;
            if (null != inspectionInfo)
            {
                lanesDescr = inspectionInfo.Lanes;
            } // if
            if ((null == lanesDescr) || lanesDescr.IsDefault)
            {
                if (null != OrderInfo)
                {
                    if (null != OrderInfo.JobInfo)
                    {
                        if (null != OrderInfo.JobInfo.FormatDataInfo)
                        {
                            returnUsesAndLanesDescript = OrderInfo.JobInfo.FormatDataInfo.GetUseDescription();
                        } // if
                    } // if
                } // if
            } // if

            if (null == returnUsesAndLanesDescript)
            {
                returnUsesAndLanesDescript = new UsesAndLanesDescription(lanesDescr, null, null, null);
            }
            return returnUsesAndLanesDescript;
        }

        internal bool DefectValuesAvailable()
        {
            if (null != defectsInfo)
            {
                return defectsInfo.DefectValuesAvailable();
            }
            return false;
        }


        /// <summary>
        /// The flag is passed unchanged to the defect data; null means no defect data, not an empty
        /// result.
        /// </summary>
        internal Dictionary<string, List<double>> GetDefectEvalData(bool useValues)
        {
            if (null != defectsInfo)
            {
                return defectsInfo.GetValues(useValues);
            }
            return null;
        }


        internal Dictionary<string, double> GetClassSensValues()
        {
            if (null != inspectionInfo)
            {
                return inspectionInfo.GetClassSensValues();
            }
            return null;
        }

        /// <summary>
        /// Does nothing without defect data; the class assignments are stored in the defect data,
        /// not returned.
        /// </summary>
        internal void CalcDefectLevelClassAssigns(DefectLevelClassData currDefectLevelClassDef)
        {
            if (null != defectsInfo)
            {
                defectsInfo.calcDefectLevelClassAssigns(currDefectLevelClassDef);
            }
        }

        internal Dictionary<string, DefectGroupData> GetAllDefects(string id)
        {
            if (null != defectsInfo)
            {
                return defectsInfo.GetDefectGroups(id);
            }
            return null;
        }


        /* filters the defect, maculature and sample inspection areas and returns the defects which are assigned to each lane. */
        internal Dictionary<string, List<DefectAreaData>> GetDefectAreaDataPerLane()
        {
            Dictionary<string, LaneDefData> laneDefData = LaneData.Lanes;
            // Collects defects of all groups, available and unavailable-amount maculature, and
            // sample inspection areas, placed relative to the format, then splits them per lane.
            ProtDefectAreaData allDefectData = new ProtDefectAreaData(GetAllDefects(null),
                Maculature(MaculatureAreaData.MacuStatus.AVAILABLE),
                Maculature(MaculatureAreaData.MacuStatus.UNAVAILABLE_AMOUNT),
                GetSampleInspectionData(),
                laneDefData, null != InspectionClassesDef ? InspectionClassesDef.ClassNames : null,
                ReelData.PosInFormatMode.relToFormat, true);

            Dictionary<string, List<DefectAreaData>> retDictOfDefectAreaDataPerLane = allDefectData.GetAllDefect100MacuAreaPerLane();

            Dictionary<string, List<DefectAreaData>> sortedDefectAreasForLaneDict = null;
            // The result has exactly one entry per lane in laneDefData: lanes without areas get an
            // empty list and areas under keys that are not lanes are dropped. It stays null when
            // either dictionary is null.
            if (null != laneDefData)
            {
                if (null != retDictOfDefectAreaDataPerLane)
                {
                    sortedDefectAreasForLaneDict = new Dictionary<string, List<DefectAreaData>>();
                    foreach (KeyValuePair<string, LaneDefData> laneDefKeyValuePair in laneDefData)
                    {
                        if (retDictOfDefectAreaDataPerLane.ContainsKey(laneDefKeyValuePair.Key))
                        {
                            sortedDefectAreasForLaneDict.Add(laneDefKeyValuePair.Key, retDictOfDefectAreaDataPerLane[laneDefKeyValuePair.Key]);
                        }
                        else
                        {
                            sortedDefectAreasForLaneDict.Add(laneDefKeyValuePair.Key, new List<DefectAreaData>());
                        }
                    }
                }
            }
            return sortedDefectAreasForLaneDict;
        }

        internal MarkersClassDefinition GetMarkerClassesDef()
        {
            if (null != syncInfo)
            {
                return syncInfo.MarkersDef();
            }
            return null;
        }

        internal List<SyncMarkerData> GetMarkers()
        {
            if (null != syncInfo)
            {
                return syncInfo.Markers();
            }
            return null;
        }

        /// <summary>
        /// Unavailable-amount maculature is passed as the last argument, so it counts in the
        /// statistics but is left out of the per-lane area view used elsewhere.
        /// </summary>
        internal ProtStatistics GetStatistics()
        {
            List<InspectionStatusInfo> iStatusInfo = GetInspectionStatus();
            string[] iDefClasses = null;
            if (null != InspectionClassesDef)
            {
                iDefClasses = InspectionClassesDef.ClassNames;
            } // if
            return new ProtStatistics(GetAllDefects(null),
                Maculature(MaculatureAreaData.MacuStatus.AVAILABLE),
                GetSampleInspectionData(),
                LaneData.Lanes, iDefClasses, iStatusInfo,
                Maculature(MaculatureAreaData.MacuStatus.UNAVAILABLE_AMOUNT));  // add unavailableAmountMacul too, but only for the statistics
        }

        /// <summary>
        /// The merged cut list is built only when new cuts exist; otherwise null goes to the
        /// statistics even when allCutPosList has entries. LaneData throws before completion.
        /// </summary>
        public ReelLanesLengthStats GetLanesLengthStatistics()
        {
            List<InspectionStatusInfo> iStatusInfo = GetInspectionStatus();
            CutPositions mergedCutPositions = NewCutPosList != null ? MergedCutPosList() : null;
            return new ReelLanesLengthStats(iStatusInfo, mergedCutPositions,
                Maculature(MaculatureAreaData.MacuStatus.UNAVAILABLE_AMOUNT),
                CurrentRealLength,
                LaneData.Lanes);
        }

        /// <summary>
        /// Builds a new CutPositions from AllCutPosList and merges the new cuts into that new
        /// object; if only new cuts exist, the result is built from them alone; null when both are
        /// null.
        /// </summary>
        private CutPositions MergedCutPosList()
        {
            CutPositions mergedCutPositions = null;
            if (null != AllCutPosList)
            {
                mergedCutPositions = new CutPositions(AllCutPosList);
                mergedCutPositions.Merge(NewCutPosList);
            }
            else
            {
                if (null != NewCutPosList)
                {
                    mergedCutPositions = new CutPositions(NewCutPosList);
                }
            } // else
            return mergedCutPositions;
        }

        /// <summary>
        /// The lane dictionary indexer throws KeyNotFoundException for an unknown lane id, and
        /// LaneData throws before completion; the lane's full rectangle is copied into a Rect used
        /// to filter the defects.
        /// </summary>
        internal Dictionary<string, DefectGroupDataByUseArea> DefectsFilter(string laneId)
        {
            if (null != defectsInfo)
            {
                LaneDefData lane = LaneData.Lanes[laneId];
                System.Windows.Rect r = new Rect(lane.FullRect_LeftUpperOrigin.X,
                    lane.FullRect_LeftUpperOrigin.Y,
                    lane.FullRect_LeftUpperOrigin.Width,
                    lane.FullRect_LeftUpperOrigin.Height);
                return defectsInfo.Filter(laneId, r);
            }
            return null;
        }

        internal List<InspectionStatusInfo> GetInspectionStatus()
        {
            if (null != inspectionInfo)
            {
                if (null != inspectionInfo.StatusProtocol)
                {
                    return inspectionInfo.StatusProtocol.GetStatusInfo();
                } // if
            } // if
            return null;
        }

        internal InspectionParamGeometriesRanges GetInspectionParams()
        {
            if (null != inspectionInfo)
            {
                return inspectionInfo.GetInspectionParameters();
            }
            return null;
        }

        /// <summary>
        /// Returns the same object as GetSampleInspectionData; both are null when no sample
        /// inspection data is present.
        /// </summary>
        internal SampleInspectionData GetSporadicInspectionData()
        {
            if (null != sporadicInspectionInfo)
            {
                return sporadicInspectionInfo;
            }
            return null;
        }

        internal SampleInspectionData GetSampleInspectionData()
        {
            if (null != sporadicInspectionInfo)
            {
                return sporadicInspectionInfo;
            }
            return null;
        }

        /* Returns the rect in logical coordinates */
        internal XYCoords GetSubProtCoords()
        {
            double[] lorx = new double[2];
            double[] lory = new double[2];
            Rect rc = posAccess.CurrentUpperLeftFormatSection;
            lorx[0] = rc.Left;
            lorx[1] = rc.Right;
            lory[0] = FirstValidReelPos;
            lory[1] = LastValidReelPos;
            XYCoords retXY = new XYCoords(lorx, lory);
            return retXY;
        }

        /* Returns the rects of all sub protocols in logical coordinates */
        internal Dictionary<string, XYCoords> GetAllSubProtCoords()
        {
            Dictionary<string, XYCoords> allSubProtRects = null;
            // A sub-protocol lists only its own child rectangles. The whole file lists every
            // sub-protocol and the children of each, flattened into one dictionary.
            if (null != SubProtocol)
            {
                allSubProtRects = SubProtocol.ChildProtocolCoords();
            }
            else if (null != subProtocolInfo)
            {
                allSubProtRects = new Dictionary<string, XYCoords>();
                foreach (KeyValuePair<string, SubProtocolData> entry in subProtocolInfo.AllSubProtLocs())
                {
                    allSubProtRects.Add(entry.Key, entry.Value.ProtocolCoords());
                    Dictionary<string, XYCoords> luPosAreas = entry.Value.ChildProtocolCoords();
                    if (null != luPosAreas)
                    {
                        foreach (KeyValuePair<string, XYCoords> entryRect in luPosAreas)
                        {
                            // Dictionary.Add throws ArgumentException on a duplicate key, so child
                            // ids must differ from each other and from all sub-protocol ids.
                            allSubProtRects.Add(entryRect.Key, entryRect.Value);
                        }
                    } // if
                }
            }
            if (null == allSubProtRects)
            {
                allSubProtRects = new Dictionary<string, XYCoords>();
            } // if
            // The own entry is always added last under SubProtId, which also throws if any earlier
            // key already equals it.
            allSubProtRects.Add(SubProtId, GetSubProtCoords());
            return allSubProtRects;
        }

        [DataMember]
        protected ReelProtocolPositionAccessData PositionAccessData
        {
            get { return posAccess; }
            private set { }
        }

        [DataMember]
        internal bool TurnDirection
        {
            get { return turnDirection; }
            private set { }
        }

        /// <summary>
        /// Replacing this list does not recompute positions by itself; UpdateAbsPositions must be
        /// called afterwards so the sub-data use the new cuts.
        /// </summary>
        [DataMember]
        protected CutPositions AllCutPosList
        {
            get { return allCutPosList; }
            set { allCutPosList = value; }
        }

        [DataMember]
        protected CutPositions NewCutPosList
        {
            get { return newCutPosList; }
            set { newCutPosList = value; }
        }

        /// <summary>
        /// The given direction is stored first and stays in place unless the way reads from data
        /// and winder data exists. With winder data but no turns it becomes false.
        /// </summary>
        protected void DetermineDirection(ProtocolDirectionWay wayToDirection, bool turnDirectionGiven)
        {
            this.turnDirection = turnDirectionGiven;

            if ((wayToDirection == ProtocolDirectionWay.DirFromCurrentData) ||
                (wayToDirection == ProtocolDirectionWay.DirForNextStep))
            {
                if (null != winderInfo)
                {
                    if ((null != winderInfo.Turns) && (winderInfo.Turns.Count > 0))
                    {
                        // A set current sub-protocol id decides the direction on its own, through
                        // the winder data.
                        if (null != currentSubProtId)
                        {
                            turnDirection = winderInfo.TurnDirectionForSubProt(wayToDirection, currentSubProtId, subProtocolInfo);
                        }
                        else
                        {
                            if (null != subProtocolInfo)
                            {
                                if (null != subProtocolInfo.CurrentSubProts())
                                {
                                    // With several current pieces, the first piece sets the
                                    // direction, and after the loop the last piece is compared
                                    // with it; e.g. true, true, false throws. An empty collection
                                    // leaves the direction false.
                                    bool isFirst = true;
                                    bool pieceTurnDir = false;
                                    turnDirection = pieceTurnDir;
                                    foreach (KeyValuePair<string, SubProtocolData> curSubProt in subProtocolInfo.CurrentSubProts())
                                    {
                                        pieceTurnDir = winderInfo.TurnDirectionForSubProt(wayToDirection, curSubProt.Key, subProtocolInfo);
                                        if (isFirst)
                                        {
                                            turnDirection = pieceTurnDir;
                                            isFirst = false;
                                        }
                                    } // foreach
                                    if (pieceTurnDir != turnDirection)
                                    {
                                        throw new ReelDataException("Error: different winding directions in same protocol (this is currently not supported)!");
                                    } // if
                                } // if
                                else
                                {
                                    // No current pieces are reported, so the direction is taken
                                    // for SubProtId, which here is the file id.
                                    turnDirection = winderInfo.TurnDirectionForSubProt(wayToDirection, SubProtId, subProtocolInfo);
                                }
                            } // if
                            else
                            {
                                turnDirection = winderInfo.TurnDirectionForSubProt(wayToDirection, SubProtId, subProtocolInfo);
                            } // else
                        } // else
                    }
                    else
                    {
                        turnDirection = false;
                    } // else
                } // if
            } // if-elseif
        }

        /// <summary>
        /// Throws unless order, job, format and production data all exist. The steps must stay in
        /// this order: posAccess first, then uses and lanes built from it, then cut positions, then
        /// every sub-data completed with both.
        /// </summary>
        protected void CompleteProtocolEntries(string idPrefix, double reelOffset, double xOffset)
        {
            if (null == OrderInfo || null == OrderInfo.JobInfo || null == OrderInfo.JobInfo.FormatDataInfo ||
                null == ProductionInfo)
            {
                throw new ReelDataException("Error: order and/or job and/or format data not initialized!");
            }

            // The original format is used, not FormatInfo, because posAccess does not exist yet.
            Format format = OrderInfo.JobInfo.GetOrigFormatInfo();
            double prodReelStart = ProductionInfo.ReelStart;
            double prodReelEnd = ProductionInfo.ReelEnd;
            double upperLeftFmtYPos = 0, formatWithMacul = 0;
            bool useMaculature = false;
            // Production reel start and end are the defaults, replaced by the sub-protocol's
            // positions only when it reports itself connected to the production format.
            double subProtUpperLeftXPos = prodReelStart;
            double subProtLowLeftYPos = prodReelEnd;
            bool subProtProdFmtConnected = false;
            if (null != SubProtocol)
            {
                SubProtocol.GetOrigFormats(format.Length, out subProtProdFmtConnected,
                    out subProtUpperLeftXPos, out subProtLowLeftYPos,
                    out useMaculature, out upperLeftFmtYPos, out formatWithMacul);
            }

            // With maculature, the sixth and seventh arguments are the span between the two format
            // values and their midpoint, e.g. 100 and 400 give 300 and 250; without it they are
            // the format width and 0.0.
            posAccess = new ReelProtocolPositionAccessData(turnDirection,
                format.Width, format.Length, prodReelStart, prodReelEnd,
                useMaculature ? (formatWithMacul - upperLeftFmtYPos) : format.Width,
                useMaculature ? ((upperLeftFmtYPos + formatWithMacul) * 0.5) : 0.0,
                subProtProdFmtConnected ? subProtUpperLeftXPos : prodReelStart,
                subProtProdFmtConnected ? subProtLowLeftYPos : prodReelEnd,
                reelOffset, xOffset);

            // Must run after posAccess is assigned, because a first call builds the uses and lanes
            // with the current posAccess.
            UpdateUseDescriptionAssigns();
            if ((null != currentUsesAndLanes) && (null != defectsEditInfo))
            {
                if (null != defectsEditInfo.UseAreaStatusInfo)
                {
                    LanesData laneData = currentUsesAndLanes.Lanes;
                    if (null != laneData)
                    {
                        // Copies each saved edit status onto the lane with the same use area id,
                        // overriding the state that was just rebuilt.
                        foreach (UseAreaStatusData statusData in defectsEditInfo.UseAreaStatusInfo.StatusList)
                        {
                            laneData.getLaneData(statusData.UseAreaId).Status = statusData.Status;
                        }
                    }
                }
            }

            if (null != maculatureInfo)
            {
                // The cut list is computed before the completion calls below because each of them
                // receives it.
                allCutPosList = maculatureInfo.GetCutPositions(posAccess);
            }
            if (null != productionInfo)
            {
                productionInfo.CompleteAndCalcAbsPosition(posAccess, allCutPosList);
            }
            if (null != subProtocolInfo)
            {
                subProtocolInfo.CompleteLocationData(posAccess, allCutPosList, LaneData);
            }
            if (null != inspectionInfo)
            {
                inspectionInfo.CompleteAndCalcAbsPosition(idPrefix, posAccess, allCutPosList);
            }
            if (null != syncInfo)
            {
                syncInfo.CompleteAndCalcAbsPosition(posAccess, allCutPosList);
            }
            if (null != maculatureInfo)
            {
                maculatureInfo.CompleteAndCalcAbsPosition(posAccess, allCutPosList, subProtocolInfo);
            }
            // Default assignments need both the lanes and the inspection sensitivity and status
            // data. EditUseAreas and WinderUseAreas throw if uses and lanes were not created.
            if (null != defectsInfo)
            {
                if (null != inspectionInfo)
                {
                    defectsInfo.calcDefaultAssigns(idPrefix, inspectionInfo.SensitivitySets,
                        LaneData, inspectionInfo.StatusProtocol, posAccess, allCutPosList);
                }
                defectsInfo.CalcEditUseAreaAssigns(EditUseAreas);
                defectsInfo.CalcWinderUseAreaAssigns(WinderUseAreas);
                defectsInfo.CalcSubProtAssigns(subProtocolInfo);
            }
            if (null != sporadicInspectionInfo)
            {
                sporadicInspectionInfo.CompleteAndCalcAbsPosition(idPrefix, posAccess, allCutPosList);
            }
        }

        /// <summary>
        /// Recomputes absolute positions from the current allCutPosList after the cuts change;
        /// production and sample inspection data are not included in this pass.
        /// </summary>
        protected void UpdateAbsPositions()
        {
            if (null != subProtocolInfo)
            {
                subProtocolInfo.UpdateAbsPositions(allCutPosList);
            }
            if (null != inspectionInfo)
            {
                inspectionInfo.UpdateAbsPositions(allCutPosList);
            }
            if (null != syncInfo)
            {
                syncInfo.UpdateAbsPositions(allCutPosList);
            }
            if (null != maculatureInfo)
            {
                maculatureInfo.UpdateAbsPositions(allCutPosList);
            }
            if (null != defectsInfo)
            {
                defectsInfo.UpdateAbsPositions(allCutPosList);
            }
        }

        /// <summary>
        /// The order's current use description set takes priority over the description from
        /// inspection or format data. The first call creates the uses and lanes, later calls update
        /// them in place and keep the posAccess given at creation.
        /// </summary>
        protected void UpdateUseDescriptionAssigns()
        {
            if ((null != orderUseDescriptionSets) &&
                (null != orderUseDescriptionSets.CurrentSet))
            {
                UseDescriptionSet usedes = orderUseDescriptionSets.CurrentSet;
                if (null == currentUsesAndLanes)
                {
                    currentUsesAndLanes = new UsesAndLanesData(usedes, posAccess);
                }
                else
                {
                    currentUsesAndLanes.Update(usedes);
                }
            }
            else
            {
                UsesAndLanesDescription usedes = GetOrigLanesAndUsesDesc();
                if (null == currentUsesAndLanes)
                {
                    currentUsesAndLanes = new UsesAndLanesData(usedes, posAccess);
                }
                else
                {
                    currentUsesAndLanes.Update(usedes);
                }
            }
            return;
        }

        /// <summary>
        /// Returns null when uses and lanes have not been created yet; otherwise the updated winder
        /// use areas.
        /// </summary>
        protected UseAreasData AddWinderUseAreaDef(uint nbXParts, uint nbYParts)
        {
            if (null != currentUsesAndLanes)
            {
                return currentUsesAndLanes.UpdateWinderUseAreas(nbXParts, nbYParts);
            }
            return null;
        }

        /// <summary>
        /// Reports false with a null result when uses and lanes are missing; otherwise the flag and
        /// result come from the update.
        /// </summary>
        protected bool AddWinderUseAreaDef(uint nbYUses, out UseAreasData newData)
        {
            newData = null;
            if (null != currentUsesAndLanes)
            {
                return currentUsesAndLanes.UpdateWinderUseAreas(nbYUses, out newData);
            }
            return false;
        }

        /// <summary>
        /// Resolves the current sub-protocol entry by id; null when no id is set or there is no
        /// sub-protocol set. The setter ignores its value.
        /// </summary>
        [DataMember]
        protected SubProtocolData SubProtocol
        {
            get
            {
                if ((null != currentSubProtId) && (null != subProtocolInfo))
                {
                    return subProtocolInfo.GetSubProt(currentSubProtId);
                } // if
                return null;
            }
            set { }
        }

        [DataMember]
        private ProductionData ProductionInfo
        {
            get { return productionInfo; }
            set { }
        }


        /*virtual function returns the whole reportelements info corresponding to reel*/
        internal virtual ReportElement GetReportElem(
            out string id, out double width, out int nbLanes, out int nbAllLanes)
        {
            throw new ReelDataException("Function 'GetReportElem' is not implemented in this instance of type 'ReelProtocolData'");
        }
    }
}
