namespace SyraTro.Reel
{
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    /// <summary>
    /// Class to hold the data describing the status of a maculature area.
    /// </summary>
    [DataContract]
    public class MacuAreaStatusData : DateTimeData
    {
        /// <summary>
        /// What is the status of a given maculature area.
        /// </summary>
        [DataMember]
        protected MaculatureAreaData.MacuStatus status;

        /// <summary>
        /// Initializes a new instance of the <see cref="MacuAreaStatusData"/> class.
        /// </summary>
        protected MacuAreaStatusData()
        {
            // A status record made without a value starts as undef, which
            // MaculatureAreaData.Status treats as no status yet.
            this.status = MaculatureAreaData.MacuStatus.undef;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MacuAreaStatusData"/> class.
        /// </summary>
        /// <param name="newStatus">The new maculature area status.</param>
        protected MacuAreaStatusData(MaculatureAreaData.MacuStatus newStatus)
        {
            this.status = newStatus;
        }

        /// <summary>
        /// Gets the area's status, an enum value of MaculatureAreaData.MacuStatus.
        /// </summary>
        /// <returns>a value of MaculatureAreaData.MacuStatus</returns>
        public MaculatureAreaData.MacuStatus Status()
        {// Resharper disable UnusedMember.Global
            return this.status;
        }// Resharper restore UnusedMember.Global
    }

    /// <summary>
    /// Class to hold the data describing a maculature area.
    /// </summary>
    [DataContract]
    public class MaculatureAreaData : RangeFormatDateTimePos
    {
        /// <summary>
        /// Maculature sub protocol id
        /// </summary>
        [DataMember]
        protected string subProtId;

        /// <summary>
        /// Images referencing defects.
        /// </summary>
        [DataMember]
        protected List<ImageFormatDateTime> images;

        /// <summary>
        /// Comment describing the maculature area.
        /// </summary>
        [DataMember]
        protected string comment;

        /// <summary>
        /// Maintained list of status descriptions.
        /// </summary>
        [DataMember]
        protected List<MacuAreaStatusData> statusList;

        /// <summary>
        /// Time of maintaining this area.
        /// </summary>
        [DataMember]
        protected DateTimeData areaTime;

        /// <summary>
        /// any independent structure to specify assigned lane(s)
        /// </summary>
        [DataMember]
        protected LaneAssignData laneAssign;

        /// <summary>
        /// Initializes a new instance of the <see cref="MaculatureAreaData"/> class.
        /// </summary>
        protected MaculatureAreaData()
        {
            // init creates empty images and status lists, so later loops need no null checks after
            // construction.
            this.init();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MaculatureAreaData"/> class.
        /// As copy constructor.
        /// </summary>
        /// <param name="src">The source of type <see cref="MaculatureAreaData"/>.</param>
        internal MaculatureAreaData(MaculatureAreaData src)
            : base(src)
        {
            // init runs first so the copied images and statuses are added to fresh lists; the
            // entries themselves stay shared with the source.
            this.init();
            if (src != null)
            {
                this.subProtId = src.subProtId;
                if (src.images != null)
                {
                    foreach (ImageFormatDateTime img in src.images)
                    {
                        this.images.Add(img);
                    }
                }

                this.areaTime = src.areaTime;
                this.comment = src.comment;
                // statusList is read without a null check, so a source with a null list throws
                // here.
                foreach (MacuAreaStatusData status in src.statusList)
                {
                    this.statusList.Add(status);
                }
            }
        }

        /// <summary>
        /// Get the cut positions for the current instance
        /// </summary>
        /// <param name="posAccess">[ in ] The protocol position access object</param>
        /// <returns>Cut positions to be cut -> for operator to take away the maculature area, objekt of CutPositions</returns>
        internal CutPositions GetCutPositions(ReelProtocolPositionAccessData posAccess)
        {
            CutPositions cutList = null;
            // Only an area still marked to be cut later gives a cut position; any other status
            // returns null.
            if (this.Status() == MaculatureAreaData.MacuStatus.defToCutLater)
            {
                if (cutList == null)
                {
                    cutList = new CutPositions();
                }

                // only internal possible
                double relLoc, offs;
                // A defToCutLater area with no usable raw position is an error and throws rather
                // than being skipped.
                if (this.GetRawAbsPosition(posAccess, out relLoc, out offs) == true)
                {
                    cutList.Add(relLoc, offs);
                }
                else
                {
                    throw new ReelDataException("No or wrong raw positions available");
                }
            }

            return cutList;
        }

        /// <summary>
        /// Get the date time of the point of time when this area was defined.
        /// </summary>
        /// <returns>the area's date time as DateTimeData instance</returns>
        public DateTimeData AreaTime()
        {
            return this.areaTime;
        }

        /// <summary>
        /// Determines whether the lane is assigned to an lane.
        /// </summary>
        /// <param name="laneId">The lane identifier.</param>
        /// <returns>true, if assigned to lane</returns>
        public bool AssignedToLane(string laneId)
        {
            // No lane assignment makes the area apply to every lane.
            if (this.laneAssign == null)
            {// no assignment means to be effective in all lanes
                return true;
            }

            return this.laneAssign.ContainsKey(laneId);
        }

        /// <summary>
        /// Collect description about the area's status.
        /// </summary>
        /// <returns>Current area status; from maculature status list a specific order is used to decide weather a status is valid</returns>
        public MaculatureAreaData.MacuStatus Status()
        {
            // An area with no status entries at all is invalid and throws, so callers need at
            // least one record.
            if (this.statusList != null)
            {
                if (this.statusList.Count > 0)
                {
                    MaculatureAreaData.MacuStatus areaStatus = MaculatureAreaData.MacuStatus.undef;
                    MacuAreaStatusData mStatus = null;
                    foreach (MacuAreaStatusData newStatus in this.statusList)
                    {
                        // The first entry is always taken; after that a later-or-same-time entry
                        // wins, so on equal times the one later in the list wins.
                        if ((areaStatus == MaculatureAreaData.MacuStatus.undef) || newStatus.NewerOrAtTimeThan(mStatus))
                        {
                            mStatus = newStatus;
                            areaStatus = newStatus.Status();
                        }
                    }

                    return areaStatus;
                }
            }

            throw new ReelDataException("No or wrong maculature area status");
        }

        /// <summary>
        /// Determines whether a new status is compatible with the currently valid status and the valid status flow.
        /// </summary>
        /// <param name="newStatus">The new status.</param>
        /// <returns>true if new status is compatible</returns>
        public bool IsNewStatusCompatible(MaculatureAreaData.MacuStatus newStatus)
        {
            MaculatureAreaData.MacuStatus curStatus = this.Status();
            // undef is never accepted, a nonValid area accepts nothing, defToCutLater is only
            // accepted from undef and cutDone only from defToCutLater; every other pair is allowed.
            if ((newStatus == MaculatureAreaData.MacuStatus.undef)
                || (curStatus == MaculatureAreaData.MacuStatus.nonValid)
                || ((newStatus == MaculatureAreaData.MacuStatus.defToCutLater) && (curStatus != MaculatureAreaData.MacuStatus.undef))
                || ((newStatus == MaculatureAreaData.MacuStatus.cutDone) && (curStatus != MaculatureAreaData.MacuStatus.defToCutLater)))
            {// invalid new status or wrong sequence
                return false;
            }

            // ok, this new status is compatible
            return true;
        }

        /// <summary>
        /// Gets the maculature sub protocol identifier.
        /// </summary>
        /// <value>
        /// The sub protocol identifier.
        /// </value>
        [DataMember]
        public string SubProtId
        {
            get
            {
                return this.subProtId;
            }

            private set
            {
            }
        }

        /// <summary>
        /// Gets the comment describing the maculature area.
        /// </summary>
        /// <returns>the area's comment as string value</returns>
        public string Comment()
        {
            return this.comment;
        }

        /// <summary>
        /// Update absolute positions of the area and all defects by using the given lane cut positions.
        /// </summary>
        /// <param name="cutPosList">[ in ] The new cut position list</param>
        internal void UpdateAbsPositions(CutPositions cutPosList)
        {
            // The area's own positions are updated before those of its images, all against the
            // same cut list.
            base.UpdateAbsPositions(cutPosList);
            if (this.images != null)
            {
                foreach (ImageFormatDateTime img in this.images)
                {
                    img.UpdateAbsPosition(cutPosList);
                }
            }
        }

        /// <summary>
        /// Update raw-positions and absolute positions of the area and all defects by using the given lane cut positions.
        /// </summary>
        /// <param name="posAccess">[ in ] The source positions access interface class</param>
        /// <param name="cutPosList">[ in ] The new cut position list</param>
        /// <param name="subProtocolInfo">[ in ] The sub protocol for the reel</param>
        internal void CompleteAndCalcAbsPosition(ReelProtocolPositionAccessData posAccess, CutPositions cutPosList, SubProtocolSet subProtocolInfo)
        {
            // Raw and absolute positions are completed for the area and each image before the lane
            // assignment is rebuilt.
            this.CompleteAndCalcAbsPosition(posAccess, cutPosList);
            if (this.images != null)
            {
                foreach (ImageFormatDateTime img in this.images)
                {
                    img.CompleteAndCalcAbsPosition(posAccess, cutPosList);
                }
            }

            // The lane assignment is cleared first, so an area whose sub protocol is unknown ends
            // up assigned to all lanes.
            this.laneAssign = null;

            //// from local, event tracker sub protocol determine lane assignment
            if (subProtocolInfo != null)
            {// complete meta info
                if (this.subProtId != null)
                {
                    if (this.subProtId != string.Empty)
                    {
                        // Both the membership test and a null result from GetSubProt leave the
                        // assignment cleared.
                        if (subProtocolInfo.ContainsSubProt(this.subProtId))
                        {
                            SubProtocolData sp = subProtocolInfo.GetSubProt(this.subProtId);
                            if (sp != null)
                            {
                                this.laneAssign = sp.LaneAssign();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Initializes the maintained member variables.
        /// </summary>
        private void init()
        {
            this.subProtId = null;
            this.images = new List<ImageFormatDateTime>();
            this.areaTime = null;
            this.comment = null;
            this.statusList = new List<MacuAreaStatusData>();
        }

        /// <summary>
        /// Get the report information.
        /// </summary>
        /// <returns>nothing; should return an instance of class ReportElement</returns>
        internal virtual ReportElement GetReportElem()
        {
            // Callers must not reach this base version; it always throws.
            throw new ReelDataException("This function can only be implemented for class objects UseAreasDescData and subclasses.");
        }

        /// <summary>
        /// The possible values indicating the status of a indexed maculature area.
        /// </summary>
        public enum MacuStatus
        {
            /// <summary>
            /// The area should be cut later.
            /// </summary>
            defToCutLater = 0,

            /// <summary>
            /// The area is already cut.
            /// </summary>
            cutDone,

            /// <summary>
            /// Defined maculature is in another reel; switch between two maculature context.
            /// </summary>
            inOther,

            /// <summary>
            /// The status of the area is deleted / invalid.
            /// </summary>
            nonValid,

            /// <summary>
            /// The status is still undefined.
            /// </summary>
            undef,

            valid, problems, problemsPreviouslyAdded, inspectionProblems, spliceProblems,
            AVAILABLE, UNAVAILABLE_AMOUNT, New, OnHold, Planned, Searching, Searched, Executed,
            WIND, automatic, manual,
            deleted = nonValid, Undefined = undef
        }
    }

    /// <summary>
    /// Class to hold the data describing a maculature area.
    /// </summary>
    [DataContract]
    public class MaculatureData
    {
        /// <summary>
        /// Maintained dictionary of describing the maculature areas of the reel.
        /// </summary>
        [DataMember]
        protected Dictionary<string, MaculatureAreaData> macuAreas;

        /// <summary>
        /// Initializes a new instance of the <see cref="MaculatureData"/> class.
        /// </summary>
        protected MaculatureData()
        {
            this.macuAreas = new Dictionary<string, MaculatureAreaData>();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MaculatureData"/> class.
        /// As copy constructor.
        /// </summary>
        /// <param name="src">The source of type <see cref="MaculatureData"/>.</param>
        protected MaculatureData(MaculatureData src)
        {
            this.macuAreas = new Dictionary<string, MaculatureAreaData>();
            if (src != null)
            {
                foreach (KeyValuePair<string, MaculatureAreaData> macArea in src.macuAreas)
                {
                    // Area objects are shared with the source; only the dictionary is new.
                    this.macuAreas.Add(macArea.Key, macArea.Value);
                }
            }
        }

        /// <summary>
        /// Get the cut positions for this collection
        /// </summary>
        /// <param name="posAccess">[ in ] The protocol position access object</param>
        /// <returns>Cut positions to be cut -> for operator to take away the maculature area, objekt of CutPositions</returns>
        internal CutPositions GetCutPositions(ReelProtocolPositionAccessData posAccess)
        {
            CutPositions cutList = null;
            if (this.macuAreas != null)
            {
                foreach (KeyValuePair<string, MaculatureAreaData> area in this.macuAreas)
                {
                    // Cut positions of all areas marked defToCutLater are collected; null is
                    // returned when there are none.
                    if (area.Value.Status() == MaculatureAreaData.MacuStatus.defToCutLater)
                    {
                        if (cutList == null)
                        {
                            cutList = new CutPositions();
                        }

                        // only internal possible
                        double relLoc, offs;
                        if (area.Value.GetRawAbsPosition(posAccess, out relLoc, out offs) == true)
                        {
                            cutList.Add(relLoc, offs);
                        }
                        else
                        {
                            // One area without a usable raw position aborts the whole collection
                            // with an exception.
                            throw new ReelDataException("No or wrong raw positions available");
                        }
                    }
                }
            }

            return cutList;
        }

        /// <summary>
        /// Collect maculature areas fulfilling the passed criterias.
        /// </summary>
        /// <param name="mStatus">requested status of returned maculature areas.</param>
        /// <param name="protFileId">Id of the protocol file.</param>
        /// <param name="subProtData">The sub protocol data for this reel.</param>
        /// <param name="reqSubProtId">event tracker re. eventTracker; null or sub protRef reference; if omitted return areas for reqSubProtId=null (protocol context)</param>
        /// <returns>gives all maculature areas fullfilling te given criterias, dictionary of MaculatureAreaData</returns>
        public Dictionary<string, MaculatureAreaData> MacuAreas(MaculatureAreaData.MacuStatus mStatus, string protFileId, SubProtocolSet subProtData, string reqSubProtId)
        {
            if (this.macuAreas != null)
            {
                // undef cannot be requested; it gives null, as does a missing dictionary.
                if (mStatus != MaculatureAreaData.MacuStatus.undef)
                {
                    Dictionary<string, MaculatureAreaData> newAreas = null;
                    newAreas = new Dictionary<string, MaculatureAreaData>();
                    foreach (KeyValuePair<string, MaculatureAreaData> area in this.macuAreas)
                    {//// restrict to given sub protocol context!!
                        if (area.Value.Status() == mStatus)
                        {
                            // An area with no sub protocol, a request with none, an exact match,
                            // or an area nested in the requested sub protocol is always in
                            // context.
                            if ((area.Value.SubProtId == null) || (area.Value.SubProtId == string.Empty) || (reqSubProtId == null) || (reqSubProtId == string.Empty) || (area.Value.SubProtId == reqSubProtId)
                                || ((subProtData != null) && subProtData.ContainsSubProt(reqSubProtId) && subProtData.ContainsSubProt(area.Value.SubProtId) && subProtData.GetSubProt(reqSubProtId).ContainsSubProt(area.Value.SubProtId)))
                            {
                                // the macu is in the context of the requested sub-protocol (which might be the protocol)
                                newAreas.Add(area.Key, area.Value);
                            }
                            else if ((subProtData != null) && subProtData.ContainsSubProt(reqSubProtId) && ((area.Value.SubProtId == protFileId) || (subProtData.ContainsSubProt(area.Value.SubProtId) && subProtData.GetSubProt(area.Value.SubProtId).ContainsSubProt(reqSubProtId))))
                            {// check possible intersection area of 'the area is in eventTracker context' and 'we ask for areas being in reqSubProtId context'
                                // This branch is also entered when the area's sub protocol equals
                                // protFileId, but only when subProtData is present and
                                // contains reqSubProtId.
                                SubProtocolData reqSp = subProtData.GetSubProt(reqSubProtId);
                                // Overlap must exceed LargeFailEpsVal at both ends, so areas that
                                // only touch the requested range are left out.
                                if (area.Value.StartAbsPosition < reqSp.EndAbsPosition() - ReadWriteCoords.LargeFailEpsVal)
                                {
                                    if (area.Value.EndAbsPosition > reqSp.StartAbsPosition() + ReadWriteCoords.LargeFailEpsVal)
                                    {
                                        newAreas.Add(area.Key, area.Value);
                                    }
                                }
                            }
                        }
                    }

                    return newAreas;
                }
            }

            // at least, unknown or no requested status at all
            return null;
        }

        /// <summary>
        /// Collect description about the area's valid status.
        /// </summary>
        /// <param name="areaId">the area to ask; protocol file unique Id.</param>
        /// <returns>the area's current valid status (as MaculatureAreaData.MacuStatus)</returns>
        public MaculatureAreaData.MacuStatus MacuAreaStatus(string areaId)
        {// Resharper disable UnusedMember.Global
            if (this.macuAreas != null)
            {
                // An unknown ID gives undef rather than an exception.
                if (this.macuAreas.ContainsKey(areaId))
                {
                    return this.macuAreas[areaId].Status();
                }
            }

            return MaculatureAreaData.MacuStatus.undef;
        }// Resharper restore UnusedMember.Global

        /// <summary>
        /// Complete the relative positional meta data using the given positional access class instance.
        /// </summary>
        /// <param name="posAccess">[ in ] The source positions access interface class</param>
        /// <param name="cutPosList">[ in ] The new cut position list</param>
        /// <param name="subProtocolInfo">[ in ] The sub protocol for the reel</param>
        public void CompleteAndCalcAbsPosition(ReelProtocolPositionAccessData posAccess, CutPositions cutPosList, SubProtocolSet subProtocolInfo)
        {// for each instance container we need to adjust the rel locaction values if raw locations are available, this is done here
            if (this.macuAreas != null)
            {
                if (this.macuAreas.Count > 0)
                {
                    foreach (KeyValuePair<string, MaculatureAreaData> area in this.macuAreas)
                    {
                        // Each area also rebuilds its lane assignment from the sub protocol set
                        // while its positions are recalculated.
                        area.Value.CompleteAndCalcAbsPosition(posAccess, cutPosList, subProtocolInfo);
                    }
                }
            }
        }

        /// <summary>
        /// Update absolute positions of all collected maculature data by using the given lane cut positions.
        /// </summary>
        /// <param name="cutPosList">[ in ] The new cut position list</param>
        public void UpdateAbsPositions(CutPositions cutPosList)
        {
            if (this.macuAreas != null)
            {
                if (this.macuAreas.Count > 0)
                {
                    foreach (KeyValuePair<string, MaculatureAreaData> area in this.macuAreas)
                    {
                        area.Value.UpdateAbsPositions(cutPosList);
                    }
                }
            }
        }

        /// <summary>
        /// Get the report information.
        /// </summary>
        /// <returns>nothing; should return an instance of class ReportElement</returns>
        internal virtual ReportElement GetReportElem()
        {
            // Callers must not reach this base version; it always throws.
            throw new ReelDataException("This function can only be implemented for class objects UseAreasDescData and subclasses.");
        }
    }
}
