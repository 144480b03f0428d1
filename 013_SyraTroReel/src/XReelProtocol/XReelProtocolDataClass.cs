using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.Xml.Schema;
using System.IO;
using System.Security.Cryptography;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using SyraTro.Logging;
using SyraTro.Reel.XReelProtocol;

namespace SyraTro.Reel.XReelProtocol
{
#if ORIGINAL_REPEAT // repeat of XReelProtocolException, built from XSubProtocolSet.cs
    /// <summary>
    /// Thrown if an exception occurs in the executing of the loading, merging or saving process of protocol elements
    /// </summary>
    class XReelProtocolException : Exception
    {
        /// <summary>
        /// The constructor passing a usual message
        /// </summary>
        /// <param name="msg"></param>
        public XReelProtocolException(string msg) : base(msg) { }
    }

#endif
    /// <summary>
    /// Holds the reel protocol both as typed section objects and as the XML tree they were read
    /// from. Each change updates the XML element and then replaces the matching info field.
    /// </summary>
    [DataContract]
    [KnownType(typeof(XMaculatureData))]
    [KnownType(typeof(XDefectsEditProtocol))]
    [KnownType(typeof(XInspectionData))]
    [KnownType(typeof(XOrderData))]
    [KnownType(typeof(XSynchronisationData))]
    [KnownType(typeof(XProductionData))]
    [KnownType(typeof(XWinderProtocol))]
    [KnownType(typeof(XAllDefectsData))]
    [KnownType(typeof(XSubProtocolSet))]
    [KnownType(typeof(XUseDescriptionSets))]
    [KnownType(typeof(XSporadicInspectionData))]
    class XReelProtocolData : ReelProtocolData
    {
        private static readonly double SMALLEPS = ReadWriteCoords.epsVal;
        /// <summary>
        /// 
        /// the xml representation of the root element in a protocol data set
        /// 
        /// </summary>
        [DataMember]
        private XElement protocolRootElement;

        /// <summary>
        /// the status of the reel regarding to protocol contents at the time of examination
        /// </summary>
        public enum ReelStatusInProtocol
        {
            /// <summary>
            /// reelOngoing is value 0, so it is also the default value of this enum.
            /// </summary>
            reelOngoing = 0,
            reelOk,
            undef,
            BreakOnGoing, Close, Examined, wound
        }

        /// <summary>
        /// the constructor starting a bare meta protocol item for a job completed with load of one of the xml elements obtained by the methods 
        /// from the order description class
        /// </summary>
        internal XReelProtocolData() : base() {} // for the root element in a reel history

        /// <summary>
        /// the main constructor. In general the subProtocols argument is null. If the constructor is used by the inheriting class
        /// for initializing a subprotocol it sets this argument and clears the subprotocolInfo object.
        /// </summary>
        /// <param name="xmlRoot">the xml file with the protocol data</param>
        protected XReelProtocolData(string subProtId, ProtocolDataElement xmlRoot, ProtocolDirectionWay wayToDirection, bool turnDirectionFlag, bool addTurnIfDirFromData, UseDescriptionSet usesLanesDesc, string protPath) : base()
        {
            if (xmlRoot != null)
            {
                // read the protocol file into xml-structure for later modifications
                try
                {
                    // Clears the id, version and source system before reading, so values from an
                    // earlier load cannot survive when the new root lacks them.
                    reset();
                    initFromXmlElem(xmlRoot.ProtElem(), protPath);

                    if (usesLanesDesc != null)
                    {
                        // The use description set is extended only when it differs from the
                        // current one, so reopening with the same description does not add a
                        // duplicate entry.
                        if (CurrentUseDescriptionId == null || CurrentUseDescriptionId != usesLanesDesc.Id)
                        {
                            XUseDescriptionSets uDescs;
                            if (orderUseDescriptionSets == null)
                            {
                                uDescs = new XUseDescriptionSets("uses-lanes-desc");
                                // The uses-lanes-desc element is placed directly after the
                                // production data when that exists, which keeps the section order
                                // the other insert methods rely on.
                                if (protocolRootElement.Element(ReelProtocolFileNames.ProdDataRootElementName) != null)
                                {
                                    protocolRootElement.Element(ReelProtocolFileNames.ProdDataRootElementName).AddAfterSelf(uDescs.XUseDescSetsElem());
                                }
                                else
                                {
                                    protocolRootElement.Add(uDescs.XUseDescSetsElem());
                                }
                            }
                            else
                            {
                                uDescs = new XUseDescriptionSets(protocolRootElement.Element("uses-lanes-desc")
                                        , orderUseDescriptionSets);
                            }
                            // The result of Extend is not used here; the extended set is stored
                            // whether or not anything changed.
                            bool modified = uDescs.Extend(usesLanesDesc);
                            orderUseDescriptionSets = uDescs;
                        }
                    }

                    // An empty id or the reel's own id selects the whole reel. Any other id must
                    // already be defined in the sub-protocol set, otherwise the constructor throws
                    // and the catch below logs it.
                    if (subProtId != null && subProtId != "" && subProtId != id)
                    {
                        if (subProtocolInfo == null || !subProtocolInfo.ContainsSubProt(subProtId))
                        {
                            throw new ReelDataException("Thesub protocol with id " + subProtId 
                                    + " has not been defined in reel " + ProtFileId + " yet");
                        }
                        currentSubProtId = subProtId;
                    }
                    // The turn is added before the direction is determined, so DetermineDirection
                    // already sees the new winder session.
                    if (wayToDirection == ProtocolDirectionWay.viaFullTurns && addTurnIfDirFromData)
                    {
                        // add turn in protocol
                        TurnByAddingWinderSession();
                    }
                    DetermineDirection(wayToDirection, turnDirectionFlag);
                }
                catch (Exception ex)
                {
                    WriteProtocolLogs.WriteExceptionMessage("XProtocolData - XReelProtocolData", ex.ToString());
                }
            }
        }

        /// <summary>
        /// The main protocol xml element
        /// </summary>
        /// <returns></returns>
        internal ProtocolDataElement Protocol()
        {
            return new ProtocolDataElement(protocolRootElement);
        }

        /// <summary>
        /// Acquisition of the xml representation of the reel protocol and the inspection history
        /// </summary>
        /// <returns></returns>
        internal override ReportElement GetReportElem(out string id, out double width, out int nbLanes, out int nbAllLanes)
        {
            // The report id is the current sub-protocol id, so each sub-protocol yields its own
            // report element.
            id = SubProtId;
            var prot = new ReportElement(ReportFilesNames.MainReportRootElementName);
            prot.SetAttributeValue(ReportFilesNames.IdAttrName, id);
            prot.SetAttributeValue(ReportFilesNames.VersionAttrName, version);
            prot.SetAttributeValue(ReportFilesNames.SourceSystemAttrName, sourceSystem);
            nbLanes = 0;
            nbAllLanes = 0;
            width = 0.0;
            // The order in which sections are added here fixes the element order in the report.
            if (orderInfo != null)
                prot.Add(orderInfo.GetReportElem());
            // Production data is reported with the position access data and the cut positions, so
            // its positions match the current sub-protocol coordinates.
            if (productionInfo != null)
                prot.Add(productionInfo.GetReportElem(PositionAccessData, AllCutPosList));
            if (subProtocolInfo != null)
            {
                ReportElement elem;
                // When a current sub-protocol is selected, its own lane count and width are used;
                // otherwise the whole set is reported and the lane counts and width are taken from
                // the sections below.
                if (SubProtocol != null)
                {
                    elem = SubProtocol.GetReportElem();
                    nbLanes = SubProtocol.NbLanes();
                    width = SubProtocol.Width;
                }
                else
                {
                    elem = subProtocolInfo.GetReportElem();
                }
                if (elem != null)
                    prot.Add(elem);
            }
            if (inspectionInfo != null)
            {
                ReportElement elem = inspectionInfo.GetReportElem();
                if (elem != null)
                    prot.Add(elem);
            }
            if (syncInfo != null)
            {
                ReportElement elem = syncInfo.GetReportElem();
                if (elem != null)
                    prot.Add(elem);
            }
            if (currentUsesAndLanes != null)
            {
                // This assumes orderUseDescriptionSets is set whenever currentUsesAndLanes is set.
                ReportElement elem = XUseDescriptionSets.GetReportElem(currentUsesAndLanes, orderUseDescriptionSets.CurrentSet);
                if (elem != null)
                    prot.Add(elem);
                // Lane counts from the sub-protocol take priority; the use description only fills
                // them in when they are still zero.
                if (nbLanes == 0)
                    nbLanes = currentUsesAndLanes.Lanes.Lanes.Count;
                if (nbAllLanes == 0)
                    nbAllLanes = currentUsesAndLanes.Lanes.Count;
            }
            // A width below SMALLEPS counts as unknown, and the format width is used instead.
            if (width < SMALLEPS)
            {
                width = FormatInfo.Width;
            }
            if (defectsEditInfo != null)
                prot.Add(defectsEditInfo.GetReportElem());
            if (winderInfo != null)
                prot.Add(winderInfo.GetReportElem());
            if (maculatureInfo != null)
            {
                ReportElement elem = maculatureInfo.GetReportElem();
                if (elem != null)
                    prot.Add(elem);
            }
            if (defectsInfo != null)
            {
                ReportElement elem = defectsInfo.GetReportElem();
                if (elem != null)
                    prot.Add(elem);
            }
            if (sporadicInspectionInfo != null)
            {
                ReportElement elem = sporadicInspectionInfo.GetReportElem();
                if (elem != null)
                    prot.Add(elem);
            }
            return prot;
        }

        /// <summary>
        /// The protocol in a consistent stable internal object format
        /// with the immediate facilities to create the xml version for generating the reports
        /// </summary>
        /// <returns>the report</returns>
        internal SubProtReport GetReport()
        {
            var reportObj = new SubProtReport(this);
            return reportObj;
        }

        /// <summary>
        /// 
        /// 
        /// 
        /// Complement the protocol object with the data calculated in the last section on external position coordinates or additional id-s 
        /// ( e.g.maculature generates an error protocol - the maculature object has to be completed with respect  to start and end
        /// 
        /// or default values for defects - to determind the computed position of the defect relative to the defined error protocol )
        /// 
        /// </summary>
        /// <param name="idUniquePre">a string used to make all ids of elements in the protocol unique in the read-data-context</param>
        /// <param name="protPosOffset">the start position of the protocol(subprotocol) in the above read coordinate system</param>
        /// <param name="protXOffset">the x offset position of the subprotocol</param>
        internal void CompletePositioning(string idUniquePre, double protPosOffset, double protXOffset)
        {
            try
            {
                // The protocol entries are completed first, because the splice and inspection
                // ranges below are compared in the shifted, id-prefixed coordinates.
                CompleteProtocolEntries(idUniquePre, protPosOffset, protXOffset);
                // This assumes productionInfo is set; if it is not, the exception is caught and
                // only logged below.
                SplicesProtocol spliceProtocol = productionInfo.Splices;
                if (spliceProtocol != null)
                {
                    if (inspectionInfo != null)
                    {
                        bool spliceInfoUsed = inspectionInfo.AssignSpliceInfo(spliceProtocol);
                        // When the inspection data has not handled the splices, each not inspected
                        // range whose status is undef becomes a maculature area for inspection
                        // problems, and the splices are then marked handled.
                        if (!spliceProtocol.Handled)
                        {
                            List<InspectionStatusInfo> notInspectedSects = GetInspectionStatus();
                            if (notInspectedSects != null)
                            {
                                foreach (InspectionStatusInfo range in notInspectedSects)
                                {
                                    if (range.StatusName == ColorStatusInProtocol.undef.ToString())
                                    {                                        
                                        InsertMacuArea(MaculatureAreaData.MacuStatus.inspectionProblems, range);
                                    }
                                }
                                // The splices are marked handled only when an inspection status
                                // list exists, so with no list the splice fallback below still
                                // runs.
                                spliceProtocol.SetHandled();
                            }
                        }
                    }
                    if (sporadicInspectionInfo != null)
                    {
                        bool spliceInfoUsed = sporadicInspectionInfo.AssignSpliceInfo(spliceProtocol);
                    }
                    // Any splices still unhandled become maculature areas for splice problems.
                    // SetHandled prevents a second call from inserting the same areas again.
                    if (!spliceProtocol.Handled)
                    {
                        foreach (Splice spl in spliceProtocol)
                        {
                            InsertMacuArea(MaculatureAreaData.MacuStatus.spliceProblems, spl);
                        }
                        spliceProtocol.SetHandled();
                    }
                }
            }
            catch (Exception ex)
            {
                WriteProtocolLogs.WriteExceptionMessage("XReelProtocolData-Complete Positioning", ex.ToString());
            }
        }
        /// <summary>
        /// Start the definition of a set of edit operations for defects
        /// at the time of the operation, as well as an accomondated maculation and macuID and end the last open one
        /// </summary>
        /// <param name="operatorName">the name of the operator</param>
        /// <param name="comment">a related comment</param>
        protected void StartEditSession(string operatorName, string comment)
        {
            XDefectsEditProtocol editData = null;
            // The first edit session creates the defects-edit element directly after
            // uses-lanes-desc, or at the end of the root when that is absent.
            if (defectsEditInfo == null)
            {
                editData = new XDefectsEditProtocol("defects-edit", operatorName, comment);
                defectsEditInfo = editData;
                // the new element has to be inserted after the uses and lanes description
                if (protocolRootElement != null)
                {
                    XElement insertPoint = protocolRootElement.Element("uses-lanes-desc");
                    if (insertPoint != null)
                    {
                        insertPoint.AddAfterSelf(editData.XDefectEditElem());
                    }
                    else
                    {
                        protocolRootElement.Add(editData.XDefectEditElem());
                    }
                }
                else
                {
                    throw new ReelDataException("The protocool root element is null - no protocol file exists for the peel");
                }
            }
            else
            {
                // Later sessions wrap the existing defects-edit element together with the stored
                // data, so new sessions are appended to the same element.
                editData = new XDefectsEditProtocol(protocolRootElement.Element("defects-edit"), defectsEditInfo);
            }
            // A new session is started in the current sub-protocol; the comment above says the
            // last open session is ended.
            editData.StartSession(operatorName, SubProtId, comment);
            defectsEditInfo = editData;
        }

        /*!
         * Close the opend operating area
         * \param status   closing status wether the defects have been controlled and repaired until the end ofthe 
         *                  peel or at least until our endless wind at 100 m is over or the editing was interupted
         *                  by an operational side effect ( e.g. any kind of error)
	    \param comment  a related comment
         */
        protected void EndEditSession(ReelStatusInProtocol status, string comment)
        {
            if (defectsEditInfo != null)
            {
                if (protocolRootElement != null)
                {
                    // Ending a session needs an earlier StartEditSession; otherwise a
                    // ReelDataException is thrown.
                    XDefectsEditProtocol editData = new XDefectsEditProtocol(protocolRootElement.Element("defects-edit"), defectsEditInfo);
                    editData.EndSession(status, comment);
                    defectsEditInfo = editData;
                }
                else
                {
                    throw new ReelDataException("The protocool root element is null - no protocol file exists for the peel");
                }
            }
            else
            {
                throw new ReelDataException("The defects information has not been initiated for the peel - " +
                                            "the protocol does not contain operating defects data");
            }
        }

        /// <summary>
        /// Records a turn as a complete winder session started and ended by the system user. The
        /// reel stays in the ongoing status afterwards.
        /// </summary>
        public void TurnByAddingWinderSession()
        {
            bool newTurn;
            StartWinderSession("system", "Direction controlled turn", out newTurn);
            EndWinderSession(ReelStatusInProtocol.reelOngoing, "Direction controlled turn completed");
        }
        /// <summary>
        /// create a turn data element for a wind-off operation which is a turn operation from our angle 
        /// </summary>
        /// <param name="operatorName"></param>
        /// <param name="comment"></param>
        protected void StartWinderSession(string operatorName, string comment, out bool newTurn)
        {
            XWinderProtocol winderData = null;
            if (protocolRootElement != null)
            {
                // The winder element is placed after defects-edit, else after uses-lanes-desc,
                // else at the end of the root, which keeps a fixed section order in the file.
                if (winderInfo == null)
                {
                    winderData = new XWinderProtocol("winder");
                    winderInfo = winderData;
                    // the new element has to be inserted after the defects edit activities
                    XElement insertPoint = protocolRootElement.Element("defects-edit");
                    if (insertPoint != null)
                    {
                        insertPoint.AddAfterSelf(winderData.XWinderElem());
                    }
                    else
                    {
                        insertPoint = protocolRootElement.Element("uses-lanes-desc");
                        if (insertPoint != null)
                        {
                            insertPoint.AddAfterSelf(winderData.XWinderElem());
                        }
                        else
                        {
                            protocolRootElement.Add(winderData.XWinderElem());
                        }
                    }
                }
                else
                {
                    winderData = new XWinderProtocol(protocolRootElement.Element("winder"), winderInfo);
                }
                // newTurn reports whether the session began a new turn.
                winderData.StartSession(operatorName, SubProtId, comment, out newTurn);
                winderInfo = winderData;
                return;
            }
            throw new ReelDataException("The protocool root element is null - no protocol file exists for the peel - " +
                                        "start of the definition of a turning of winding");
        }

        protected void EndWinderSession(ReelStatusInProtocol status, string comment)
        {
            // EndWinderSession throws when no winder session was ever started or the root element
            // is missing.
            if (winderInfo != null)
            {
                if (protocolRootElement != null)
                {
                    XWinderProtocol winderData = new XWinderProtocol(protocolRootElement.Element("winder"), winderInfo);
                    winderData.EndSession(status, comment);
                    winderInfo = winderData;
                    return;
                }
            }
            throw new ReelDataException("The defects information has not been initiated for the peel - " +
                                        "the protocol does not contain turn data");
        }

        // to be used only after the method TurnByAddingWinderSession() and other may be feature turn generating editing activities
        // otherwise the coordinate values are corrupted
        public void ExchangeCurrentTurnId(string turnId)
        {
            // An empty or null turn id is rejected with the same exception as a missing winder
            // section.
            if (winderInfo != null && turnId != null && turnId != "")
            {
                XWinderProtocol winderData = new XWinderProtocol(protocolRootElement.Element("winder"), winderInfo);
                winderData.ExchangeCurrentTurnId(turnId);
                winderInfo = winderData;
            }
            else
            {
                throw new ReelDataException("The defects information has not been initiated for the peel - " +
                                            "the protocol does not contain turn data");
            }
        }
        /// <summary>
        /// set the status for a concrete defect
        /// </summary>
        /// <param name="moduleId">filter for asynchronized defects along the id of the inspection module</param>
        /// <param name="defId"></param>
        /// <param name="newStatus"></param>
        /// <returns></returns>
        public bool SetDefectStatus(InspectionModules moduleId, string defId, DefectData.DefectStatusType newStatus, string laneId)
        {
            bool success = false;
            // Print inspection defects are kept in the defects-inspection section; every other
            // module is passed to the sporadic inspection data.
            if (moduleId == InspectionModules.printInspection)
            {
                if (defectsInfo != null)
                {
                    XAllDefectsData defData = new XAllDefectsData
                            (protocolRootElement.Element(ReelProtocolFileNames.DefInspectionRootElementName), defectsInfo);
                    // defectsInfo is replaced only when the status was set, so a failed change
                    // leaves the stored defects unchanged.
                    if (defData.SetStatus(defId, newStatus, laneId))
                    {
                        defectsInfo = defData;
                        success = true;
                    }
                }
                else
                {
                    // Without defect data the change is only logged, and false is returned.
                    WriteProtocolLogs.WriteErrorMessage("The defects editing activities cannot be stored");
                }
            }
            else
            { // if sporadic modules are used
                if (sporadicInspectionInfo != null)
                {
                    success = sporadicInspectionInfo.SetDefectStatus(moduleId, defId, newStatus);
                }
            }
            return success;
        }

        /// <summary>
        /// Edit activities for macu-defects
        /// 
        /// </summary>
        /// <param name="groupId">the id of the whole defect computed at inspection time (and not the the individual one in this context which is nonexisting)</param>
        /// <param name="defId">null if a placholder for a defect existing in the defect area</param>
        /// <param name="newStatus">new status of all defects to be set</param>
        /// <param name="laneId">the optional lane in which the defect or its placeholder takes place</param>
        /// <param name="wAreaId">the optional lane usage area description in which the defect or its placeholder takes place</param>
        /// <returns></returns>
        public bool SetDefectWinderStatus(string groupId, string defId, DefectData.DefectWinderStatusType newStatus, string laneId, string wAreaId)
        {
            if (defectsInfo != null)
            {
                List<string> useIds = new List<string>();
                List<string> laneUses = null;
                // When a lane id is given, only the uses of that lane count. An unknown lane
                // leaves laneUses null, so no lane filter applies.
                if (laneId != null && laneId != "")
                {
                    LanesDescData uDescs = currentUsesAndLanes.LanesDesc;
                    if (uDescs != null && uDescs.LaneDesc.ContainsKey(laneId))
                    {
                        laneUses = uDescs.LaneDesc[laneId].UseIds;
                    }
                }
                if (wAreaId != null && wAreaId != "")
                {
                    // The current turn's use areas are tried first; the winder area description of
                    // the current use description is the fallback.
                    IndividualUseAreaDescData useArea = null;
                    // first test the use-area-defs if for current turn is fully represented in the winder area which is a complet turn definition
                    if (winderInfo != null && winderInfo.CurrentTurn != null && winderInfo.CurrentTurn.UseAreas != null &&
                        winderInfo.CurrentTurn.UseAreas.UseAreasDesc != null &&
                        winderInfo.CurrentTurn.UseAreas.UseAreasDesc.ContainsKey(wAreaId))
                    {
                        useArea = winderInfo.CurrentTurn.UseAreas.UseAreasDesc[wAreaId];
                    }
                    else
                    {
                        if (currentUsesAndLanes.WinderAreasDesc != null && currentUsesAndLanes.WinderAreasDesc.UseAreasDesc != null &&
                           currentUsesAndLanes.WinderAreasDesc.UseAreasDesc.ContainsKey(wAreaId))
                        {
                            useArea = currentUsesAndLanes.WinderAreasDesc.UseAreasDesc[wAreaId];
                        }
                    }
                    if (useArea != null)
                    {
                        string[] currUseIds = useArea.UseIds;
                        if (currUseIds != null)
                        {
                            foreach (string useId in currUseIds)
                            {
                                // Uses of the area that do not lie in the given lane are skipped.
                                // For example area uses {A,B,C} in a lane holding {B} give {B}.
                                if (laneUses != null)
                                {
                                    if (laneUses != null && !laneUses.Contains(useId))
                                    {
                                        continue;
                                    }
                                }
                                useIds.Add(useId);
                            }
                        }
                    }
                }
                // An empty list becomes null, so SetWinderStatus does not filter by use ids at
                // all, not even to match no defect.
                if (useIds.Count == 0) // maybe about cutting 
                {
                    useIds = null; // the current used useids in defect entry in the winder protocol is then not checked
                }
                XAllDefectsData defData = new XAllDefectsData
                                   (protocolRootElement.Element(ReelProtocolFileNames.DefInspectionRootElementName), defectsInfo);
                if (defData.SetWinderStatus(groupId, defId, newStatus, useIds))
                {
                    defectsInfo = defData;
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                // Unlike SetDefectStatus, a missing defect section throws here instead of
                // returning false.
                throw new ReelDataException("The defects inspection information was unexpectedly not detected");
            }
        }

        /// <summary>
        /// editing activity to change the lane state
        /// </summary>
        /// <param name="laneId"></param>
        /// <param name="newStatus"></param>
        public void SetLaneStatus(string laneId, UseAreaStatusData.LStatus newStatus)
        {
            if (defectsEditInfo != null)
            {
                XDefectsEditProtocol editData = new XDefectsEditProtocol(protocolRootElement.Element("defects-edit"), defectsEditInfo);
                editData.SetLaneStatus(CurrentUseDescriptionId, laneId, newStatus);
                defectsEditInfo = editData;
                // The lane status is also set on the in-memory lane data, even when the protocol
                // entry reports no success.
                LaneData.getLaneData(laneId).Status = newStatus;
            }
            else
            {
                throw new ReelDataException("The defects information has not been initiated for the peel - " +
                                            "the protocol does not contain operating defects data");
            }
        }
        /// <summary>
        /// meintaining maculature data
        /// </summary>
        /// <returns></returns>
        private XMaculatureData MacuAccess()
        {
            XMaculatureData macuData = null;
            if (maculatureInfo == null)
            {
                // The first maculature access creates the section before defects-inspection, or at
                // the end of the root when no defects-inspection element exists yet.
                macuData = new XMaculatureData(ReelProtocolFileNames.MacuDataRootElementName); // if no macu information yet stored in protocol
                // the new element has to be inserted before the defect inspection entries
                XElement insertPoint = protocolRootElement.Element("defects-inspection");
                if (insertPoint != null)
                {
                    insertPoint.AddBeforeSelf(macuData.XMacuElement());
                }
                else
                {
                    // this maculature information is the first information in the protocol; i.e. there is no  info given on defects voids of information 
                    protocolRootElement.Add(macuData.XMacuElement());// however no integrity now just continue adding items after this
                }
                maculatureInfo = macuData;
            }
            else
            {
                macuData = new XMaculatureData(protocolRootElement.Element(ReelProtocolFileNames.MacuDataRootElementName), maculatureInfo);
            }
            return macuData;
        }
        /// <summary>
        /// insert a new macu area given in sub protocol item(controller side) coordinates
        /// 
        /// </summary>
        /// <param name="mStatus"></param>
        /// <param name="range"></param>
        /// <returns></returns>
        internal bool InsertMacuArea(MaculatureAreaData.MacuStatus mStatus, RangeFormatDateTimePos range)
        {
            XMaculatureData macuData = MacuAccess();
            string newId;
            MaculatureAreaData newArea;
            // The area is given in sub-protocol coordinates. The method always returns true,
            // whatever InsertArea reports.
            macuData.InsertArea(mStatus, SubProtId, subProtocolInfo, range, out newId, out newArea);
            maculatureInfo = macuData;
            HandleNewMacuArea(newId, newArea);
            return true;
        }

        /// <summary>
        /// Widens an area so it does not cut through a defect or a known problem area. For example
        /// 12..20 with a problem area 15..25 becomes 12..25.
        /// </summary>
        private void adaptMacuPosToDefectsAndDefMacu(double pos1, double pos2, out double newPos1, out double newPos2)
        {
            newPos1 = pos1;
            newPos2 = pos2;
            if (defectsInfo != null)
            {
                defectsInfo.DetermineAreaBorders(pos1, pos2, out newPos1, out newPos2);
            }
            Dictionary<string, MaculatureAreaData> macuProblems = Maculature(MaculatureAreaData.MacuStatus.problems);
            if (macuProblems != null && macuProblems.Count > 0)
            {
                foreach (var keyValue in macuProblems)
                {
                    // The start moves only when it lies strictly inside a problem area, and the
                    // end only when it lies before that area's end. An edge that touches the area
                    // exactly is left as it is.
                    if (newPos1 > keyValue.Value.StartAbsPosition && newPos1 <= keyValue.Value.EndAbsPosition)
                    {
                        newPos1 = keyValue.Value.StartAbsPosition;
                    }
                    if (newPos2 >= keyValue.Value.StartAbsPosition && newPos2 < keyValue.Value.EndAbsPosition)
                    {
                        newPos2 = keyValue.Value.EndAbsPosition;
                    }
                }
            }
        }
        /*! 
	    insert an area of unknown status etc in the protocol - positions are given absolutely in the linear sense with the original creation format information - no real negative original position
        * the defect borders are evaluted if the positions are nearer than 4 meter from defects
        * then the maculature areas are alsoevaluated and if the area definition position is inside the old then it is extended to fit to the whole
	    \param mStatus   status to set for the area
	    \param pos1   start position of the area
	    \param pos2   end position of the area
	    \return true if successful

         */
        public bool InsertMacuArea(MaculatureAreaData.MacuStatus mStatus, double pos1, double pos2)
        {
            // Positions outside the reel range throw, while positions inside the reel but outside
            // the valid range are only clamped below.
            if (pos1 < FirstReelPos || pos1 > LastReelPos || pos2 < FirstReelPos || pos2 > LastReelPos)
            {
                throw new ReelDataException("The sub protocol positions: " + pos1 + " and " + pos2 +
                                            " are beyond the values of FirstProtPosition: " + SubProtId + ": " +
                                              FirstReelPos + " and LastProtPosition: " + LastReelPos);
            }
            // inhibits faulty access because of beeing called from wrong threads
            if (pos1 < PositionAccessData.FirstValidReelPosition)
            {
                pos1 = PositionAccessData.FirstValidReelPosition;
            }
            if (pos1 > PositionAccessData.LastValidReelPosition)
            {
                pos1 = PositionAccessData.LastValidReelPosition;
            }
            if (pos2 < PositionAccessData.FirstValidReelPosition)
            {
                pos2 = PositionAccessData.FirstValidReelPosition;
            }
            if (pos2 > PositionAccessData.LastValidReelPosition)
            {
                pos2 = PositionAccessData.LastValidReelPosition;
            }
            XMaculatureData macuData = MacuAccess();
            double newPos1 = pos1;
            double newPos2 = pos2;
            // Only areas of status problems are widened to defects and existing problem areas;
            // other statuses keep the given positions.
            if (mStatus == MaculatureAreaData.MacuStatus.problems)
            {
                adaptMacuPosToDefectsAndDefMacu(pos1, pos2, out newPos1, out newPos2);
            }
            string newId;
            MaculatureAreaData newArea;
            macuData.InsertArea(mStatus, SubProtId, subProtocolInfo, newPos1, newPos2, 
                                 PositionAccessData, AllCutPosList, out newId, out newArea);
            maculatureInfo = macuData;
            HandleNewMacuArea(newId, newArea);
            // Returns true even when InsertArea failed.
            return true;
        }

        private void HandleNewMacuArea(string newId, MaculatureAreaData newArea)
        {
            // The status is read from the new area, not from the requested status, so merging in
            // InsertArea decides which branch below runs.
            MaculatureAreaData.MacuStatus mStatus = newArea.Status();
            // ensure consistency of maculature protocol - unify areas that fall together and obtaine only start end and endposition wich differs, can be merged (2015-09-07)
            Dictionary<string, MaculatureAreaData> macuArea = Maculature(MaculatureAreaData.MacuStatus.problems);
            if (macuArea != null && macuArea.Count > 0)
            {
                foreach (var keyValue in macuArea)
                {
                    // Problem areas completely covered by the new area are turned into previously
                    // added problems, so they are not counted twice.
                    if (keyValue.Key != newId &&
                        newArea.StartAbsPosition <= keyValue.Value.StartAbsPosition && newArea.EndAbsPosition >= keyValue.Value.EndAbsPosition)
                    {
                        ChangeMacuStatus(keyValue.Key, MaculatureAreaData.MacuStatus.problemsPreviouslyAdded);
                    }
                }
            }
            if (mStatus == MaculatureAreaData.MacuStatus.problemsPreviouslyAdded)
            {
                // if the already existing area or other already existing areas (in case of unitng) are entered into defmacu whole defects are to erase from defmacu
                double newMacuStart = newArea.StartAbsPosition;
                double newMacuEnd = newArea.EndAbsPosition;
                Dictionary<string, MaculatureAreaData> macuDefPrevAdd =
                                Maculature(MaculatureAreaData.MacuStatus.problemsPreviouslyAdded);
                if (macuDefPrevAdd != null && macuDefPrevAdd.Count > 0)
                {
                    foreach (var keyValue in macuDefPrevAdd)
                    {
                        // Previously added areas strictly inside the new area, by more than
                        // LargeFailEpsVal at both ends, are set back to problems. Areas that share
                        // an edge within that tolerance keep their status.
                        if (keyValue.Key != newId &&
                            keyValue.Value.StartAbsPosition > newMacuStart + ReadWriteCoords.LargeFailEpsVal  &&
                            keyValue.Value.EndAbsPosition < newMacuEnd - ReadWriteCoords.LargeFailEpsVal )
                        {
                            ChangeMacuStatus(keyValue.Key, MaculatureAreaData.MacuStatus.problems);
                        }
                    }
                }
                if (defectsInfo != null)
                {
                    Dictionary<string, DefectGroupData> defectsObstructed = defectsInfo.Filter(newArea.StartAbsPosition,
                                                                                        newArea.EndAbsPosition);
                    foreach (string previousDefectGroupId in defectsObstructed.Keys)
                    {
                        // Only defects lying entirely inside the new area are marked as wrongly
                        // maculated; defects that only overlap it are left as they are.
                        if (defectsObstructed[previousDefectGroupId].AbsStart() >= newArea.StartAbsPosition &&
                            defectsObstructed[previousDefectGroupId].AbsEnd() <= newArea.EndAbsPosition)
                        {
                            // diagnose and correct overlapp of defect with maculature area only if the former is inside the later
                            SetDefectWinderStatus(previousDefectGroupId, null,
                                                  DefectData.DefectWinderStatusType.fakelyMaculated, null, null);
                        }
                    }
                }
                // The cut positions of the new area are merged into NewCutPosList, which is
                // created on first use.
                CutPositions cutPos = newArea.GetCutPositions(PositionAccessData);
                if (cutPos != null)
                {
                    if (NewCutPosList == null)
                    {
                        NewCutPosList = new CutPositions();
                    }
                    NewCutPosList.Merge(cutPos);
                }
            }
        }

        /// <summary>
        /// delete the macu entry
        /// </summary>
        /// <param name="areaId"></param>
        /// <returns></returns>
        public bool DeleteMacuArea(string areaId)
        {
            if (maculatureInfo != null)
            {
                XMaculatureData macuData = new XMaculatureData(protocolRootElement.Element(ReelProtocolFileNames.MacuDataRootElementName), maculatureInfo);
                if (macuData.DeleteArea(areaId))
                {
                    maculatureInfo = macuData;
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                throw new ReelDataException("The defects information has not been initiated for the peel - " +
                                            "the protocol does not contain operating defects data");
            }
        }

        /// <summary>
        /// move the macu entry
        /// </summary>
        /// <param name="areaId"></param>
        /// <param name="pos1"></param>
        /// <param name="pos2"></param>
        /// <returns></returns>
        public bool MoveMacuArea(string areaId, double pos1, double pos2)
        {
            double newPos1, newPos2;
            // The positions are widened before checking for maculature data, so the widening also
            // happens when the call then throws.
            adaptMacuPosToDefectsAndDefMacu(pos1, pos2, out newPos1, out newPos2);

            if (maculatureInfo != null)
            {
                XMaculatureData macuData = new XMaculatureData(protocolRootElement.Element(ReelProtocolFileNames.MacuDataRootElementName), maculatureInfo);
                if (macuData.MoveArea(areaId, newPos1, newPos2))
                {
                    maculatureInfo = macuData;
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                throw new ReelDataException("The defects information has not been initiated for the peel - " +
                                            "the protocol does not contain operating defects data");
            }
        }

        /// <summary>
        /// change a macu entry's status
        /// </summary>
        /// <param name="areaId"></param>
        /// <param name="newStatus"></param>
        /// <returns></returns>
        private bool ChangeMacuStatus(string areaId, MaculatureAreaData.MacuStatus newStatus)
        {
            if (maculatureInfo != null)
            {
                XMaculatureData macuData = new XMaculatureData(protocolRootElement.Element(ReelProtocolFileNames.MacuDataRootElementName), maculatureInfo);
                if (macuData.ChangeStatus(areaId, newStatus))
                {
                    maculatureInfo = macuData;
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                throw new ReelDataException("The defects information has not been initiated for the peel - " +
                                            "the protocol does not contain operating defects data");
            }
        }
        /// <summary>
        /// 
        /// use area partition of the winder
        /// 
        /// </summary>
        /// <param name="nbXParts"></param>
        /// <param name="nbYParts"></param>
        /// <returns></returns>
        public bool AddWinderUseAreaDef(uint nbXParts, uint nbYParts)
        {
            if (winderInfo != null)
            {
                // The base class creates the partition; the winder element and the defect use-area
                // assignments are updated only when it returns a definition.
                UseAreasDescData useAreaDef = base.AddWinderUseAreaDef(nbXParts, nbYParts);
                if (useAreaDef != null)
                {
                    XWinderProtocol winderData = 
                            new XWinderProtocol(protocolRootElement.Element("winder"), winderInfo);
                    // winderInfo is replaced only when the definition was added, but the defect
                    // assignments are recalculated in either case.
                    if (winderData.AddUseAreaDef(useAreaDef))
                    {
                       winderInfo = winderData;
                    }
                    if (defectsInfo != null)
                    {
                        defectsInfo.CalcWinderUseAreaAssigns(WinderUseAreas);
                    }
                    // Returns true once the base created a definition, even if the winder protocol
                    // did not accept it.
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// use area partition of the winder
        /// </summary>
        /// <param name="nbYUses"></param>
        /// <returns></returns>
        public bool AddWinderUseAreaDef(uint nbYUses)
        {
            bool success = false;
            if (winderInfo != null)
            {
                UseAreasData useAreaInfo;
                // success comes from the base method; the winder and the defect assignments are
                // updated only when area info was produced.
                success = AddWinderUseAreaDef(nbYUses, out useAreaInfo);
                if (useAreaInfo != null)
                {
                    XWinderProtocol winderData =
                            new XWinderProtocol(protocolRootElement.Element("winder"), winderInfo);
                    if (winderData.AddUseAreaDef(useAreaInfo))
                    {
                        winderInfo = winderData;
                    }
                    if (defectsInfo != null)
                    {
                        defectsInfo.CalcWinderUseAreaAssigns(WinderUseAreas);
                    }
                }
            }
            return success;
        }
        /// <summary>
        /// 
        /// define new subprotocols along a repetitive lane pattern, e.g. 2-lane printer between flat printers
        /// 
        /// </summary>
        /// <param name="subProtocolId"></param>
        /// <param name="cutElemDefs"></param>
        /// <returns></returns>
        private string[] CreateSubProtsFromLanePattern(string subProtocolId, List<string[]> cutElemDefs)
        {
            // An empty id or the current id splits the whole current protocol. Any other id must
            // exist in the sub-protocol set.
            if (subProtocolId != null && subProtocolId != "" && subProtocolId != SubProtId)
            {
                if (subProtocolInfo == null || !subProtocolInfo.ContainsSubProt(subProtocolId))
                {
                    throw new ReelDataException("Expected occurrence of subprotocol " + subProtocolId
                                              + " or containing sub protocol for spliting it up along a lane pattern" );
                }
            }
            var emptyLanesMap = new Dictionary<string, ReelLanesLengthStats>();

            LanesData theLanes = LaneData;

            if (cutElemDefs != null && cutElemDefs.Any() && cutElemDefs != null &&
                cutElemDefs.Count > 0)
            {
                ChangeableLaneDefData[] changeableLaneDefs = new ChangeableLaneDefData[cutElemDefs.Count];
                LaneAssignData[] laneAssigns = new LaneAssignData[cutElemDefs.Count];

                for (int i = 0; i < cutElemDefs.Count; i++)
                {
                    // Each cut element needs at least one lane id. The first lane is the base and
                    // the others are unified into it, so the order inside an entry only matters
                    // for that base.
                    if (cutElemDefs[i].Length < 1)
                    {
                        throw new ReelDataException("Empty lanes description list has been passed in (" + subProtocolId + ")");
                    }
                    changeableLaneDefs[i] = new ChangeableLaneDefData(theLanes.getLaneData(cutElemDefs[i][0]));
                    for (int j = 1; j < cutElemDefs[i].Length; j++)
                    {
                        changeableLaneDefs[i].Unify(theLanes.getLaneData(cutElemDefs[i][j]));
                    }
                    laneAssigns[i] = new LaneAssignData(cutElemDefs[i].ToList<string>());
                }
                XSubProtocolSet setDef = null;
                // The first split creates the subprot-set element after uses-lanes-desc, else
                // after production data, else at the end. It always covers 0 to Length of the
                // reel.
                if (subProtocolInfo == null)
                {
                    string[] newSubProts;
                    if (subProtocolId != null && subProtocolId != "")
                    {
                        setDef = new XSubProtocolSet("subprot-set", subProtocolId,
                                               0.0, Length, laneAssigns, changeableLaneDefs, PositionAccessData, AllCutPosList, out newSubProts);
                    }
                    else
                    {
                        setDef = new XSubProtocolSet("subprot-set", SubProtId,
                                                0.0, Length, laneAssigns, changeableLaneDefs, PositionAccessData, AllCutPosList, out newSubProts);
                    }
                    subProtocolInfo = setDef;
                    if (protocolRootElement.Element("uses-lanes-desc") != null)
                    {
                        protocolRootElement.Element("uses-lanes-desc").AddAfterSelf(setDef.XSubProtSetElement());
                    }
                    else if (protocolRootElement.Element(ReelProtocolFileNames.ProdDataRootElementName) != null)
                    {
                        protocolRootElement.Element(ReelProtocolFileNames.ProdDataRootElementName).AddAfterSelf(setDef.XSubProtSetElement());
                    }
                    else
                    {
                        protocolRootElement.Add(setDef.XSubProtSetElement());
                    }
                    return newSubProts;
                }
                else
                {
                    // When a set exists, asking to split the current sub-protocol by its own id
                    // returns null and creates nothing.
                    if (subProtocolId != null && subProtocolId != "" && subProtocolId == SubProtId)
                        return null;

                    setDef = new XSubProtocolSet(protocolRootElement.Element("subprot-set"), subProtocolInfo);
                    string[] newSubProts = setDef.DivideSubProtocolSetAlongPattern(subProtocolId, laneAssigns,
                                                                changeableLaneDefs, PositionAccessData, AllCutPosList);
                    // subProtocolInfo is replaced only when the division produced new
                    // sub-protocols.
                    if (newSubProts != null)
                    {
                        subProtocolInfo = setDef;
                        return newSubProts;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// define subprotocols according to print start positions along the web
        /// </summary>
        /// <param name="subProtocolId"></param>
        /// <param name="pos"></param>
        /// <returns></returns>
        private bool CreateSubProtsAtPos(string subProtocolId, double [] pos, out string[] newSubProts)
        {
            newSubProts = null;
            // Unlike the pattern split, an empty id is rejected here unless the sub-protocol set
            // already contains it.
            if ((subProtocolId == null || subProtocolId == "" || subProtocolId != SubProtId) &&
                (subProtocolInfo == null || !subProtocolInfo.ContainsSubProt(subProtocolId)))
            {
                WriteProtocolLogs.WriteExceptionMessage("XReelProtocolData.CreateSubProtsAtPos",
                        "Expected occurrence of subprotocol " + subProtocolId
                                              + " or containing sub protocol for spliting it up along a lane pattern");
                return false; // exception
            }
            if (pos != null && pos.Length > 0)
            {
                for (int i = 0; i < pos.Length; i++)
                {
                    // Positions may lie up to LargeFailEpsVal beyond the reel ends and are then
                    // clamped into the valid range. Note that the array passed in is changed in
                    // place.
                    if (pos[i] < FirstReelPos - ReadWriteCoords.LargeFailEpsVal || pos[i] > LastReelPos + ReadWriteCoords.LargeFailEpsVal)
                    {
                        WriteProtocolLogs.WriteExceptionMessage("XReelProtocolData.CreateSubProtsAtPos",
                                "The sub protocol new positions: " + pos +
                                " are beyond the values of FirstProtPosition: " + SubProtId + ": " +
                                    FirstReelPos + " and LastProtPosition: " + LastReelPos);
                        return false; // exception
                    }
                    // inhibits faulty access because of beeing called from wrong threads
                    if (pos[i] < FirstValidReelPos)
                    {
                        pos[i] = FirstValidReelPos;
                    }
                    if (pos[i] > LastValidReelPos)
                    {
                        pos[i] = LastValidReelPos;
                    }
                }
                XSubProtocolSet setDef = null;
                if (subProtocolInfo == null)
               // if there exist no sub prot infos yet this one is the first for sure
                {
                    XYCoords subProtColRow = GetSubProtCoords();
                    setDef = new XSubProtocolSet("subprot-set", subProtocolId,
                                                subProtColRow.YCoordsStart,
                                                pos, subProtColRow.YCoordsEnd,
                                                new LaneAssignData (LaneData.Lanes.Keys.ToList<string>()),
                                                subProtColRow.XCoordsStart, subProtColRow.XCoordsEnd, false, 
                                                PositionAccessData, AllCutPosList);
                    subProtocolInfo = setDef;
                    if (protocolRootElement.Element("uses-lanes-desc") != null)
                    {
                        protocolRootElement.Element("uses-lanes-desc").AddAfterSelf(setDef.XSubProtSetElement());
                    }
                    else if (protocolRootElement.Element(ReelProtocolFileNames.ProdDataRootElementName) != null)
                    {
                        protocolRootElement.Element(ReelProtocolFileNames.ProdDataRootElementName).AddAfterSelf(setDef.XSubProtSetElement());
                    }
                    else
                    {
                        protocolRootElement.Add(setDef.XSubProtSetElement());
                    }
                    // Creating the first set must yield at least one sub-protocol location more
                    // than there are positions, otherwise it throws.
                    if (subProtocolInfo.AllSubProtLocs() == null || subProtocolInfo.AllSubProtLocs().Keys == null
                        || subProtocolInfo.AllSubProtLocs().Keys.Count < pos.Length + 1)
                    {
                        throw new ReelDataException("Inconsistent creation of the first " + subProtocolId + " subprotocol data");
                    }
                    newSubProts = subProtocolInfo.AllSubProtLocs().Keys.ToArray();
                    return true;
                }
                setDef = new XSubProtocolSet(protocolRootElement.Element("subprot-set"), subProtocolInfo);
                if (setDef.DivideSubProtocolSetAtPos(subProtocolId, pos, PositionAccessData, AllCutPosList, out newSubProts))
                {
                    subProtocolInfo = setDef;
                    return true;
                }
            }
            return false; // exception
        }

        public bool CreateSubProtocolsAlongPattern(string subProtocolId, List<string[]> cutElemDefs, out SubProtAccessData[] prots)
        {
            string pParentStartProt;
            SubProtAccessData pParentLastProt;
            return CreateSubProtocolsAndAccess(subProtocolId, cutElemDefs, 0.0, false, out pParentStartProt, out prots, out pParentLastProt);
        }
        public bool CreateSubProtocolsAtPos(string subProtocolId, List<string[]> cutElemDefs, double pos, 
                                    out string parentStartProt, out SubProtAccessData[] patternProts, out SubProtAccessData lastProt)
        {
            return CreateSubProtocolsAndAccess(subProtocolId, cutElemDefs, pos, true,
                 out parentStartProt, out patternProts, out lastProt);
        }

        private bool CreateSubProtocolsAndAccess(string subProtocolId, List<string[]> cutElemDefs, double pos, bool posValid,
                                        out string parentStartProt, out SubProtAccessData[] patternProts, out SubProtAccessData lastProt)
        {
            parentStartProt = null;
            patternProts = null;
            lastProt = null;
            string parentLastProt = null;
            if (subProtocolId != null && subProtocolId != "" && subProtocolId != SubProtId &&
                (subProtocolInfo == null || !subProtocolInfo.ContainsSubProt(subProtocolId)))
            {

                WriteProtocolLogs.WriteExceptionMessage("XReelProtocolData.CreateSubProtsOfPatternAtPos", 
                            "Expected occurrence of subprotocol " + subProtocolId
                                              + " or containing sub protocol for spliting it up along a lane pattern");
                return false; // exception
            }
            // An empty id means the current sub-protocol is the parent.
            string parentProt = subProtocolId != null && subProtocolId != "" ? subProtocolId : SubProtId;
            string[] parentProts = null;
            if (posValid)
            {
                if (CreateSubProtsAtPos(parentProt, new double[] { pos }, out parentProts))
                {
                    // A split at one position must give exactly two parts: the part before it,
                    // which is then split by the pattern, and the part after it, returned as
                    // lastProt.
                    if (parentProts != null && parentProts.Length == 2)
                    {
                        parentStartProt = parentProts[0];
                        parentLastProt = parentProts[1];
                    }
                    else
                    {
                        return false; // exception
                    }
                }
                else
                {
                    return false;
                }
            }
            else
            {
                parentStartProt = parentProt;
                parentLastProt = null;
            }

            List<ActiveRange> actRanges = null;
            if (inspectionInfo != null)
            {
                if (inspectionInfo.StatusProtocol != null)
                {
                    actRanges = inspectionInfo.StatusProtocol.GetActiveRanges();
                }
            }

            if (cutElemDefs != null && cutElemDefs.Any()) // if the cut element definition list is not empty take this as pattern to build up subprots
            {
                string[] protIds = null;
                protIds = CreateSubProtsFromLanePattern(parentStartProt, cutElemDefs);
                // Success needs exactly one new sub-protocol per cut element; otherwise false is
                // returned, even though the position split may already have been stored.
                if (protIds == null || protIds.Length != cutElemDefs.Count)
                {
                    return false;
                }
                patternProts = new SubProtAccessData[protIds.Length];
                for (int i = 0; i < protIds.Length; i++)
                {
                    patternProts[i] = getSubProtAccess(protIds[i], actRanges);
                }
            }
            else
            {
                // With no pattern the whole start part is returned as the single pattern protocol.
                patternProts = new SubProtAccessData[1];
                patternProts[0] = getSubProtAccess(parentStartProt, actRanges);
            }


            if (parentLastProt != null)
            {
                lastProt = getSubProtAccess(parentLastProt, actRanges);
            }

            return true; // success
        }
        private SubProtAccessData getSubProtAccess(string currSubProtId, List<ActiveRange> actRanges)
        {
            SubProtAccessData subProtAccessData = null;
            var activeLength = 0.0;
            // This needs subProtocolInfo to be set. An unknown id gives null.
            SubProtocolData parentProt = subProtocolInfo.GetSubProt(currSubProtId);
            if (parentProt != null)
            {
                if (actRanges != null)
                {
                    foreach (var actRange in actRanges)
                    {
                        // The active length adds up the overlap with each active inspection range.
                        // For example ranges giving 30 m and 20 m overlap on a 100 m sub-protocol
                        // give 50 active and 50 inactive.
                        activeLength = activeLength + parentProt.IntersectLength(actRange);
                    }
                }
                ReelLanesLengthStats lanesLengthStats = new ReelLanesLengthStats(activeLength,
                          parentProt.Length() - activeLength, parentProt.Length(), parentProt.NbLanes());
                subProtAccessData = new SubProtAccessData(currSubProtId, lanesLengthStats,
                                                           parentProt.ProtocolCoords());
                return subProtAccessData;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// resets the structure to the state before initialisation for reuse
        /// </summary>
        private void reset()
        {
            protocolRootElement = null;
            id = null;
            version = null;
            sourceSystem = null;
        }
        /// <summary>
        /// initialize the protocol data with the data taken from an input file for reading the whole defect history of a inspected reel
        /// </summary>
        /// <param name="xmlFile">the input file</param>
        private void readDataFromFile(Stream xmlFile, string xsdFile, string protPath)
        {
            if (xmlFile == null)
            {
                // A null stream leaves the object in its current state with no root element,
                // rather than throwing.
                return;
            }
            XElement rootElem = XElement.Load(xmlFile);
            if (xsdFile != null)
            {
                var ss = new XmlSchemaSet();
                XmlSchema schema = ss.Add("", xsdFile);

                foreach (XmlSchema s in ss.Schemas())
                {
                    // Validation runs only against schemas that declare exactly one global
                    // element, which is taken as the root. Schemas with several or no global
                    // elements are loaded but never validated against.
                    if (s.Elements.Count == 1)
                    {
                        foreach (XmlSchemaElement e in s.Elements.Values)
                        {
                            // A null validation handler makes any schema violation throw instead
                            // of being collected, so an invalid file never reaches
                            // initFromXmlElem.
                            rootElem.Validate(e, ss, null);
                        }
                    }
                }
            }
            initFromXmlElem(rootElem, protPath);
        }
        /// <summary>
        /// initialize the protocol data with the data encapsulated in an xml element 
        /// </summary>
        /// <param name="xmlRootElement">the rootelement of an xml tree</param>
        private void initFromXmlElem(XElement xmlRootElement, string protPath)
        {
            if (xmlRootElement != null)
            {
                XAttribute att = xmlRootElement.Attribute(ReadWriteCoords.IdAttributeName);
                if (att != null)
                {
                    id = att.Value;
                }
                else
                {
                    // The id attribute is the only mandatory attribute. Without it the whole
                    // protocol is rejected, whereas missing sections are only logged.
                    throw new XReelProtocolException("protocol file does not contain a valid id attribute");
                }
                XAttribute attVal = xmlRootElement.Attribute(ReelProtocolFileNames.VersionAttrName);
                if (attVal != null)
                {
                    version = attVal.Value;
                }
                else
                {
                    // A protocol without a version attribute is treated as version 1.0.
                    version = "1.0";
                }
                XAttribute attVal2 = xmlRootElement.Attribute(ReelProtocolFileNames.SourceSystemAttrName);
                if (attVal2 != null)
                {
                    sourceSystem = attVal2.Value;
                }
                else
                {
                    // A fixed default source system is used when the attribute is absent, so the
                    // report always carries a source system value.
                    sourceSystem = "BST torvolix";
                }

                XElement orderElem = xmlRootElement.Element(ReelProtocolFileNames.OrderDataRootElementName);
                XElement prodElem = xmlRootElement.Element(ReelProtocolFileNames.ProdDataRootElementName);
                XElement subProtElem = xmlRootElement.Element(ReelProtocolFileNames.SubProtRootElementName);
                XElement inspectStatElem = xmlRootElement.Element(ReelProtocolFileNames.InspectRootElementName);
                XElement syncElem = xmlRootElement.Element(ReelProtocolFileNames.SyncRootElementName);
                XElement usesLaneDescElem = xmlRootElement.Element(ReelProtocolFileNames.UsesDescRootElementName);

                XElement editElem = xmlRootElement.Element(ReelProtocolFileNames.EditRootElementName);
                XElement winderElem = xmlRootElement.Element(ReelProtocolFileNames.WinderRootElementName);
                XElement macuElem = xmlRootElement.Element(ReelProtocolFileNames.MacuDataRootElementName);
                XElement defInspectElem = xmlRootElement.Element(ReelProtocolFileNames.DefInspectionRootElementName);
                XElement sporadicInspectElem = xmlRootElement.Element(ReelProtocolFileNames.SporadicInspectionRootLongName);
                // Both the long and the short sporadic inspection element names are accepted. The
                // long name is tried first, so when both exist the long one wins.
                if (sporadicInspectElem == null)
                {
                    sporadicInspectElem = xmlRootElement.Element(ReelProtocolFileNames.SporadicInspectionRootElementName);
                }

                if (orderElem != null)
                {
                    try
                    {
                        XOrderData orderData = new XOrderData(orderElem);
                        orderInfo = orderData;
                    }
                    catch (Exception ex)
                    {
                        WriteProtocolLogs.WriteExceptionMessage("XReelProtocolData.InitFromXmlElem.order-data element failed ", ex.ToString());
                    }
                }
                else
                {
                    WriteProtocolLogs.WriteErrorMessage("The mandatory element " + ReelProtocolFileNames.OrderDataRootElementName +
                                                     " does not exist in the xml roor element of " + xmlRootElement.Name.ToString() );
                }
                if (prodElem != null)
                {
                    try
                    {
                        // The production data needs the original format length from the order
                        // data, so the order section must be parsed first. If the order section is
                        // missing or failed, this line throws and the catch below only logs it,
                        // leaving productionInfo unset.
                        XProductionData productionData = new XProductionData(prodElem, orderInfo.JobInfo.GetOrigFormatInfo().Length);
                        productionInfo = productionData;
                    }
                    catch (Exception ex)
                    {
                        WriteProtocolLogs.WriteExceptionMessage("XReelProtocolData.InitFromXmlElem.production-data element failed ", ex.ToString());
                    }
                }
                else
                {
                    WriteProtocolLogs.WriteErrorMessage("The mandatory element " + ReelProtocolFileNames.ProdDataRootElementName +
                                                     " does not exist in the xml roor element of " + xmlRootElement.Name.ToString());
                }
                if (subProtElem != null)
                {
                    try
                    {
                        XSubProtocolSet subProt = new XSubProtocolSet(subProtElem);
                        subProtocolInfo = subProt;
                    }
                    catch (Exception ex)
                    {
                        WriteProtocolLogs.WriteExceptionMessage("XReelProtocolData.InitFromXmlElem.subprot-set element failed ", ex.ToString());
                    }
                }
                if (inspectStatElem != null)
                {
                    try
                    {
                        XInspectionData inspectData = new XInspectionData(inspectStatElem, protPath);
                        inspectionInfo = inspectData;
                    }
                    catch (Exception ex)
                    {
                        WriteProtocolLogs.WriteExceptionMessage("XReelProtocolData.InitFromXmlElem.inspection-data element failed ", ex.ToString());
                    }
                }
                if (syncElem != null)
                {
                    try
                    {
                        XSynchronisationData syncData = new XSynchronisationData(syncElem, protPath);
                        syncInfo = syncData;
                    }
                    catch (Exception ex)
                    {
                        WriteProtocolLogs.WriteExceptionMessage("XReelProtocolData.InitFromXmlElem.synch-data element failed ", ex.ToString());
                    }
                }
                if (usesLaneDescElem != null)
                {
                    try
                    {
                        XUseDescriptionSets useDescSetInfo = new XUseDescriptionSets(usesLaneDescElem);
                        orderUseDescriptionSets = useDescSetInfo;
                    }
                    catch (Exception ex)
                    {
                        WriteProtocolLogs.WriteExceptionMessage("XReelProtocolData.InitFromXmlElem.uses-lanes-desc element failed ", ex.ToString());
                    }
                }
                if (editElem != null)
                {
                    try
                    {
                        XDefectsEditProtocol editData = new XDefectsEditProtocol(editElem);
                        defectsEditInfo = editData;
                    }
                    catch (Exception ex)
                    {
                        WriteProtocolLogs.WriteExceptionMessage("XReelProtocolData.InitFromXmlElem.defects-edit element failed ", ex.ToString());
                    }
                }
                if (winderElem != null)
                {
                    try
                    {
                        XWinderProtocol winderData = new XWinderProtocol(winderElem);
                        winderInfo = winderData;
                    }
                    catch (Exception ex)
                    {
                        WriteProtocolLogs.WriteExceptionMessage("XReelProtocolData.InitFromXmlElem.winder element failed ", ex.ToString());
                    }
                }
                if (macuElem != null)
                {
                    try
                    {
                        XMaculatureData macuData = new XMaculatureData(macuElem, protPath);
                        maculatureInfo = macuData;
                    }
                    catch (Exception ex)
                    {
                        WriteProtocolLogs.WriteExceptionMessage("XReelProtocolData.InitFromXmlElem.defect-system-macu element failed ", ex.ToString());
                    }
                }
                if (defInspectElem != null)
                {
                    try
                    {
                        XAllDefectsData allDefectsData = new XAllDefectsData(defInspectElem, protPath);
                        defectsInfo = allDefectsData;
                    }
                    catch (Exception ex)
                    {
                        WriteProtocolLogs.WriteExceptionMessage("XReelProtocolData.InitFromXmlElem.defects-inspection element failed ", ex.ToString());
                    }
                }
                if (sporadicInspectElem != null)
                {
                    try
                    {
                        XSporadicInspectionData sporadicInspection = new XSporadicInspectionData(sporadicInspectElem, protPath);
                        sporadicInspectionInfo = sporadicInspection;
                    }
                    catch (Exception ex)
                    {
                        WriteProtocolLogs.WriteExceptionMessage("XReelProtocolData.InitFromXmlElem.spo-defects-inspection element failed ", ex.ToString());
                    }
                }
                // The root element is stored only after every section has been parsed, so a
                // failing section leaves its own info field unset while the rest of the protocol
                // still loads. Later insertions (edit, winder, maculature, sub-protocol sets) are
                // made into this same tree.
                protocolRootElement = xmlRootElement;
            }
        }
    }
}
