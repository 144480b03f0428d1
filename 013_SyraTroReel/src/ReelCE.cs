/*
 * Wraps reel protocol data from the XReelProtocol layer into reel-level objects that a production
 * step can load, run sessions on, report on and close. ReelData is built from a ReelDataAccess: it
 * pairs every reel id with a customer id and its protocol access, turns the requested direction
 * mode into a protocol direction way, and hands all of it to the inherited LoadProtocolAndInit.
 * IndividualProtocolReelData holds one protocol's application mode, status and ProdProtocolData.
 * Its sessions are started by StartSession and ended by WriteReelStatus through Close or
 * CloseWithoutSave, and a successful close switches the mode to ProtAccessReadWrite so that later
 * closes end no session. OrigProtocolFileData gives access to a protocol's metadata and saves it
 * back once through its ProtocolLocationData, while SeveralProtocolsKeyManagement builds and
 * strips keys prefixed with a protocol id.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.ServiceModel;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;

using SyraTro.Reel.XReelProtocol;
using SyraTro.Reel;

namespace SyraTro.Reel {
    //-----------------------

    class UsesLenData
    {
        /// <summary>
        /// Three counts fixed at construction; nbPrev and nbFollow are internal fields as well, so
        /// code in the assembly can change them directly, while nbCompleted can only be read
        /// through NbCompleted.
        /// </summary>
        uint nbCompleted;
        internal uint nbPrev;
        internal uint nbFollow;
        //---------------------------------
        internal UsesLenData(uint newComp, uint newPrev, uint newFoll) {nbCompleted = newComp; nbPrev = newPrev; nbFollow = newFoll;}
        //---------------------------------
        internal uint NbCompleted {
            get { return nbCompleted; }
            private set { return; }
        }
        internal uint NbPrev {
            get { return nbPrev; }
            private set { return; }
        }
        internal uint NbFollow {
            get { return nbFollow; }
            private set { return; }
        }
        //---------------------------------
    }

    //----------
    [System.Runtime.Serialization.DataContractAttribute]
    public class ReportArea {
        /// <summary>
        /// Start and end positions and the area type are data contract members; the constructor is
        /// internal, so only code in this assembly creates areas.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute]
        double startPos, endPos;
        [System.Runtime.Serialization.DataMemberAttribute]
        ReportAreaType type;
        public enum ReportAreaType { Defect, LaneRejected, undef, ERROR, FLAWED_QUALITY, Measured};
        internal ReportArea(double start, double end, ReportAreaType tp) {startPos = start; endPos = end; type = tp;}
        [System.Runtime.Serialization.DataMemberAttribute]
        internal double StartPos {
            get { return startPos; }
            private set { return; }
        }
        [System.Runtime.Serialization.DataMemberAttribute]
        internal double EndPos {
            get { return endPos; }
            private set { return; }
        }
        [System.Runtime.Serialization.DataMemberAttribute]
        internal ReportAreaType Type {
            get { return type; }
            private set { return; }
        }
    }
    //----------
    [Serializable]
    public class ReelDataException : Exception {
        /// <summary>
        /// Standard exception constructors; the code here throws this type for prefix mismatches,
        /// unknown enum values and status writes not allowed in the current mode.
        /// </summary>
        public ReelDataException() : base() {}
        public ReelDataException(string text) : base(text) {}
        public ReelDataException(string text, Exception baseExcept) : base(text, baseExcept) {}
        /// <summary>
        /// Needed with [Serializable] so the runtime serializer can rebuild the exception from
        /// SerializationInfo.
        /// </summary>
        protected ReelDataException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) {}
    //------------------
    }
    //----------------
    [System.Runtime.Serialization.DataContractAttribute]
    internal class SeveralProtocolsKeyManagement {
        //-------------------
        public SeveralProtocolsKeyManagement() {}
        //-------------------
        public static string GetSevProtsKeyPre(string protId) {return protId + "_SepProts_";}
        //-------------------
        public static string SevProtsKey(string keyPre, string key) {return (keyPre + key);}
        //-------------------
        public static bool TestLocalFromSevProtsKey(string keyPre, string sevReelsKey) {return (sevReelsKey.StartsWith(keyPre)? (true) : (false));}
        /// <summary>
        /// The prefix is the protocol id followed by "_SepProts_"; e.g. protId "P1" and key "A"
        /// give "P1_SepProts_A", and LocalFromSevProtsKey("P1_SepProts_", "P1_SepProts_A") returns
        /// "A".
        /// </summary>
        public static string LocalFromSevProtsKey(string keyPre, string sevReelsKey) {
            // A key without the prefix throws ReelDataException instead of being returned
            // unchanged; TestLocalFromSevProtsKey gives the same check as a bool without throwing.
            return (sevReelsKey.StartsWith(keyPre)? (sevReelsKey.Remove(0, keyPre.Length)) : throw new ReelDataException("Programming Error: (result key = \"" + sevReelsKey + "\" to shorten does not start with pre - key = \"" + keyPre + "\")! \n"));
        }
        //-------------------
    }

    /// <summary>
    /// Metadata view of one protocol plus a single save path; only the ProtocolLocationData
    /// constructor keeps a location, so only those objects can close successfully.
    /// </summary>
    public class OrigProtocolFileData: XReelProtocol.XReelProtocolMetaData {
        //---------------
        private ProtocolLocationData thisProtLoc;
        //---------------
        public OrigProtocolFileData(ProtocolLocationData protLoc, string xsdSchemaName) : base(protLoc.GetProtData(), protLoc.ProtocolOrigPathLocation) {thisProtLoc = protLoc;}
        /// <summary>
        /// No location is kept here, so Close returns Error for objects built from a bare protocol
        /// element.
        /// </summary>
        public OrigProtocolFileData(SyraTro.Reel.XReelProtocol.ProtocolDataElement protElem, string protOrigPath, string xsdSchemaName) : base(protElem, protOrigPath) {thisProtLoc = null;}
        public OrderData GetOrderInfo() {return OrderInfo;}
        public TimeProtocolEntry GetProductionInfo() {return ProductionTime;}
        internal string GetProductionOperator() {return ProductionOperator;}
        internal string GetExemplaryRawRefImgPath() {return ExemplaryRawRefImgPath;}
        public string GetProtFileId() {return ProtFileId;}
        /// <summary>
        /// The statistics are built from the inspection status, the recorded length and the lane
        /// count, with the two middle arguments passed as null.
        /// </summary>
        public ReelLanesLengthStats GetLengthStatistics() {return new ReelLanesLengthStats(GetInspectionStatus(), null, null, Length, NbLanes());}
        /// <summary>
        /// Nothing is held open by this object, so cancelling has nothing to undo and reports Ok.
        /// </summary>
        public ReelData.ReturnMode CancelClose() {return ReelData.ReturnMode.Ok;}
        /// <summary>
        /// Close returns Ok only when a protocol element exists, a location is known and its Save
        /// reports success; in every other case it returns Error and keeps the location.
        /// </summary>
        public ReelData.ReturnMode Close() {
            ReelData.ReturnMode retVal = ReelData.ReturnMode.Error;
            SyraTro.Reel.XReelProtocol.ProtocolDataElement protElem = Protocol();
            if (protElem != null)
                if (thisProtLoc != null)
                    if (thisProtLoc.Save(protElem)) {
                        // Dropping the location after the save makes any later Close return Error,
                        // so the protocol is written back at most once per object.
                        reset();
                        retVal = ReelData.ReturnMode.Ok;
                    }
            return retVal;
        }
        public UsesAndLanesDescription GetLanesAndUses() {return GetOrigLanesAndUsesDesc();}
        //-------------------
        private int NbLanes() {UsesAndLanesDescription usLanes = GetOrigLanesAndUsesDesc(); return ((usLanes != null) ? ((usLanes.LanesDesc != null) ? (usLanes.LanesDesc.Count) : (0)) : (0));}
        //-------------------
        private void reset() {thisProtLoc = null;}
    //------------------------------------
    }

    /// <summary>
    /// Pairs a reel id with the protocol access it belongs to; the access is handed to the base
    /// constructor.
    /// </summary>
    [System.Runtime.Serialization.DataContractAttribute]
    public class ReelProtocolIdAccess : ReelProtocolAccess {
        //-------------
        [System.Runtime.Serialization.DataMemberAttribute]
        private string id;
        //--------------------
        internal ReelProtocolIdAccess(string rId, ReelProtocolAccess access) : base(access) {id = rId;}
        //--------------------
        [System.Runtime.Serialization.DataMemberAttribute]
        internal string Id {
            get { return id; }
            set { return; }
        }
        //-------------------
    }
    /// <summary>
    /// Adds the customer-facing id, which ReelData sets to the reel id itself when no customer reel
    /// id is defined.
    /// </summary>
    [System.Runtime.Serialization.DataContractAttribute]
    public class ReelProtocolIdCIdAccess : ReelProtocolIdAccess {
        //-------------
        [System.Runtime.Serialization.DataMemberAttribute]
        private string customerId;
        //--------------------
        internal ReelProtocolIdCIdAccess(string rId, string cId, ReelProtocolAccess access) : base(rId, access) {customerId = cId;}
        //--------------------
        [System.Runtime.Serialization.DataMemberAttribute]
        internal string CustomerId {
            get { return customerId; }
            set { return; }
        }
        //-------------------
    }

    //------------------

    [System.Runtime.Serialization.DataContractAttribute]
    public class ReelData : SeveralProtocolsData {
        //-------------
        public enum ApplicationMode {
            DefectEdit,
            Winder,
            EditOnWinder,
            ProtAccessReadWrite,
            ProtAccessRead,
            undef,
            /// <summary>
            /// eProduction and REELDATA share the value of ProtAccessReadWrite, so a switch can
            /// list only one of these names and ToString on that value may print any of them.
            /// </summary>
            REPORT, eProduction = ProtAccessReadWrite, REELDATA = ProtAccessReadWrite
        };
        [System.Runtime.Serialization.DataMemberAttribute]
        private ReelData.ApplicationMode genAppMode;
        /// <summary>
        /// AgainstFlow, eTopToBottom, MACHINE and Input share values with the modes they equal, so
        /// Load treats them exactly as those modes; undef and TopCenterInSpoolOut have no mapping
        /// there and make Load throw.
        /// </summary>
        public enum ReelDirectionMode {ForwardAsPrint, BackwardAgainstPrint, DirectionFromDataCurrentStep, DirectionFromDataNextStep, undef,
            TopCenterInSpoolOut, AgainstFlow = BackwardAgainstPrint,
            eTopToBottom = ForwardAsPrint, MACHINE = DirectionFromDataCurrentStep, Input = DirectionFromDataCurrentStep};
        public enum PosInFormatMode {FormatStart, FormatMean, AllPos, EndInFormat, InMeters, relToFormat, CALC, START = FormatStart};
        /// <summary>
        /// Error is -1 and Ok 0, the following members count up from Ok, and every alias equals Ok
        /// or Error, so success is tested by comparing with Ok.
        /// </summary>
        public enum ReturnMode {Error = -1, Ok, WarningEditMiss, undef, NotLoadedFunctionError, NOK,
            AllDone, DBNothingFound, FailReadConstProt, ForcedAll, JustUserRight,
            eExceptionError, eFailure, eReelNotAvailable, NoErrorOrFatal = Ok,
            ERROR = Error, OK = Ok, eOK = Ok, STATE_OK = Ok, STATE_ERROR = Error, NotSuccessfull = Error, DBSuccess = Ok,
            // a reel loaded and its sessions started
            LoadedInitialized = Ok, JustLoadProduct = Ok};
        /// <summary>
        /// Close is 0; Ok, eFinished, UNLOADED and UnknownQuality also equal 0 and Incomplete
        /// equals Break, so these names cannot be told apart at run time.
        /// </summary>
        public enum Status {Close = 0, Break, OnGoing, ContinueTurn, NewTurn, undef, NoData, Ok = Close,
            eFinished = Close, UNLOADED = Close, UnknownQuality = Close, Incomplete = Break};
        [System.Runtime.Serialization.DataMemberAttribute]
        private string operatorName;
        [System.Runtime.Serialization.DataMemberAttribute]
        private string processName;
        [System.Runtime.Serialization.DataMemberAttribute]
        private string id;
        [System.Runtime.Serialization.DataMemberAttribute]
        private ReelProtocolIdCIdAccess[] protAccess;
        [System.Runtime.Serialization.DataMemberAttribute]
        private ReelDataAccess rdAccess;
        /// <summary>
        /// Offset and direction mode as given to the constructor; Load itself receives the argument
        /// values directly.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute]
        private double origOffset;
        [System.Runtime.Serialization.DataMemberAttribute]
        private ReelDirectionMode origDirMode;
        //-------------
        public ReelData(string dataId, ReelData.ApplicationMode applicationMode, string opName, string stepId, ReelDataAccess dataAccess, ReelData.ReelDirectionMode dirMode, out ReelData.ReturnMode rMode, out ReelData.Status status) : this(dataId, applicationMode, opName, stepId, dataAccess, 0.0, dirMode, false, out rMode, out status) {}
        /// <summary>
        /// rMode and status start as undef and only Load replaces them; with a null dataAccess
        /// nothing is loaded, both stay undef and protAccess stays null, so such an object cannot
        /// produce a report.
        /// </summary>
        public ReelData(string dataId, ReelData.ApplicationMode applicationMode, string opName, string stepId, ReelDataAccess dataAccess, double offset, ReelData.ReelDirectionMode dirMode, bool insertTurn, out ReelData.ReturnMode rMode, out ReelData.Status status) {
            rMode = ReelData.ReturnMode.undef; status = ReelData.Status.undef;
            // String.Copy throws ArgumentNullException on null, so opName, stepId and dataId must
            // not be null.
            genAppMode = applicationMode; operatorName = String.Copy(opName); processName = String.Copy(stepId); id = String.Copy(dataId); rdAccess = dataAccess;
            origOffset = offset; origDirMode = dirMode;
            if (dataAccess != null) {
                // The array is sized from ReelAccess().Count() and filled in the order
                // ReelAccess() enumerates, so both enumerations must yield the same entries.
                protAccess = new ReelProtocolIdCIdAccess[dataAccess.ReelAccess().Count()];
                int i = 0;
                foreach (KeyValuePair<string, ReelDefData> redDef in dataAccess.ReelAccess()) {
                    // The customer id defaults to the reel key and is replaced only by a non-null,
                    // non-empty CustomerReelId; e.g. key "R7" with CustomerReelId "" keeps "R7",
                    // while "C12" would give "C12".
                    string cId = redDef.Key;
                    if (redDef.Value.CustomerReelId != null)
                        if (redDef.Value.CustomerReelId != "")
                            cId = redDef.Value.CustomerReelId;
                    protAccess[i++] = new ReelProtocolIdCIdAccess(redDef.Key, cId, redDef.Value.ProtocolAccess);
                }
                {
                    AllProdProtocolDataAccess prodData = dataAccess.ProtData();
                    // The array is passed as its base element type; array covariance lets the same
                    // array be used without copying.
                    ReelProtocolIdAccess[] protAccessBis = protAccess;
                    // Load's result becomes the constructor's rMode, and the status it reports
                    // becomes the out status.
                    rMode = Load(prodData, protAccessBis, offset, dirMode, insertTurn, dataAccess.UsesLanes(), out status);
                }
            }
        }
        //-------------
        [System.Runtime.Serialization.DataMemberAttribute]
        public string OperatorName {
            get { return operatorName; }
            private set { return; }
        }
        [System.Runtime.Serialization.DataMemberAttribute]
        public string ProcessName {
            get { return processName; }
            private set { return; }
        }
        [System.Runtime.Serialization.DataMemberAttribute]
        public string Id {
            get { return id; }
            private set { return; }
        }
        //-------------------
        internal ReelData.ReturnMode Load(AllProdProtocolDataAccess prodProtAccess, ReelProtocolIdAccess[] prot, double offset, ReelData.ReelDirectionMode directionMode, bool addTurn, UseDescriptionSet currUsesLanes, out ReelData.Status status) {
            ReelProtocolData.ProtocolDirectionWay direction;
            // Only the two fixed directions set turnIfDirFixed; the data-driven modes leave it
            // false and take the direction from the recorded data.
            bool turnIfDirFixed = false;
            switch (directionMode) {
                case ReelData.ReelDirectionMode.ForwardAsPrint: {
                    direction = ReelProtocolData.ProtocolDirectionWay.MetersWiseFromOrigin;
                    turnIfDirFixed = true;
                    break;
                }
                case ReelData.ReelDirectionMode.BackwardAgainstPrint: {
                    direction = ReelProtocolData.ProtocolDirectionWay.LastPagesWiseFromLastMeter;
                    turnIfDirFixed = true;
                    break;
                }
                case ReelData.ReelDirectionMode.DirectionFromDataCurrentStep: {
                    direction = ReelProtocolData.ProtocolDirectionWay.TakeDirectionFromAlreadyTurnedData;
                    break;
                }
                case ReelData.ReelDirectionMode.DirectionFromDataNextStep: {
                    direction = ReelProtocolData.ProtocolDirectionWay.TakeDirectionFromDataRecorded;
                    break;
                }
                default:
                    // Every mode not listed, including undef and TopCenterInSpoolOut, throws
                    // before anything is loaded.
                    throw new ReelDataException("ReelData.ReelDirectionMode value (("+directionMode.ToString()+")) not defined: to inscrust? see calling parameters ...");
            }
            // LoadProtocolAndInit receives the application mode and operator name stored by the
            // constructor, so Load depends on those fields being set first.
            return LoadProtocolAndInit(genAppMode, operatorName, prodProtAccess, prot, offset, direction, turnIfDirFixed, addTurn, currUsesLanes, out status);
        }
        //-------------------
        public ReelDataReport GetReport(OrderData order, string refImgName, string bcOrder, Dictionary<string, ProcessStepOp> lastSteps)
        {
            // Maps reel id to customer id; when a reel id appears twice the first entry wins,
            // since later duplicates are skipped instead of raising the Dictionary's duplicate-key
            // exception.
            Dictionary<string, string> cIdFromRId = new Dictionary<string, string>();
            foreach (ReelProtocolIdCIdAccess prAc in protAccess)
            if (!cIdFromRId.ContainsKey(prAc.Id))
                cIdFromRId.Add(prAc.Id, prAc.CustomerId);
            //--------------------------
            return GetReport(Id, OperatorName, order, refImgName, bcOrder, cIdFromRId, lastSteps);
        }
        //-------------------
    }

    /// <summary>
    /// Reel data for a single protocol, keeping the application mode that decides which sessions
    /// run, the status those sessions reached and the ProdProtocolData used to save, store or
    /// cancel.
    /// </summary>
    [System.Runtime.Serialization.DataContractAttribute]
    internal class IndividualProtocolReelData : XReelProtocolData {
        //-------------
        [System.Runtime.Serialization.DataMemberAttribute]
        private ReelData.ApplicationMode appMode;
        [System.Runtime.Serialization.DataMemberAttribute]
        private ReelData.Status status;
        [System.Runtime.Serialization.DataMemberAttribute]
        private ProdProtocolData dataAccess;
        //-------------
        internal IndividualProtocolReelData(ReelData.ApplicationMode loadAppMode, string protId, ProdProtocolData prodProtData, string subProtId, ReelProtocolData.ProtocolDirectionWay wayToDirection, bool turnIfDirFixed, bool addTurnIfDirFromData, UseDescriptionSet currUsesLanesDesc, out ReelData.Status reelStatus, out ReelData.ReturnMode retVal) : base(subProtId, prodProtData.ProtElem(), wayToDirection, turnIfDirFixed, addTurnIfDirFromData, currUsesLanesDesc, prodProtData.ProtPathExtension()) {
            // The out values are set to undef here and are not changed later in the constructor.
            retVal = ReelData.ReturnMode.undef; reelStatus = ReelData.Status.undef; status = ReelData.Status.undef; appMode = loadAppMode;
            // A null or empty file id is accepted; only a non-empty id different from protId
            // throws, and then dataAccess is never set.
            if (ProtFileId != null)
                if (ProtFileId != "")
                    if (ProtFileId != protId)
                        throw new ReelDataException("DefectData: (Init. protocol) protId ("+protId+") is not the same as found in reel data ("+ProtFileId+")!");
            dataAccess = prodProtData;
        }
        //-------------------
        internal ReelData.ReturnMode StartSession(string operatorName, out ReelData.Status reelStatus) {
            // Edit modes start an edit session and set OnGoing; winder modes start a winder
            // session and set OnGoing only when a reference was found, otherwise Break. For
            // EditOnWinder both run and the winder result decides the status; other modes start
            // nothing, return Ok and report the status unchanged.
            ReelData.ReturnMode retVal = ReelData.ReturnMode.Ok; reelStatus = ReelData.Status.undef;
            if ((appMode == ReelData.ApplicationMode.DefectEdit)
                || (appMode == ReelData.ApplicationMode.EditOnWinder)) {
                StartEditSession(operatorName, "");
                status = ReelData.Status.OnGoing;
            }
            if ((appMode == ReelData.ApplicationMode.Winder)
                || (appMode == ReelData.ApplicationMode.EditOnWinder)) {
                bool referenceFound;
                StartWinderSession(operatorName, "", out referenceFound);
                if (referenceFound == true)
                    status = ReelData.Status.OnGoing;
                else
                    status = ReelData.Status.Break;
                // EditOnWinder without defect edit info still gets both sessions but returns
                // WarningEditMiss instead of Ok.
                if (appMode == ReelData.ApplicationMode.EditOnWinder)
                    if (!DefectsEditInfoAvailable)
                        retVal = ReelData.ReturnMode.WarningEditMiss;
            }
            reelStatus = status;
            return retVal;
        }
        //-------------------
        internal ReelData.ReturnMode Save(out ProdProtocolData protData) {
            // Save returns Ok in every case; with a null dataAccess nothing is written and
            // protData stays null, so callers test protData rather than the return value.
            protData = null;
            ProtocolDataElement protElem = Protocol();
            if (dataAccess != null) {
                dataAccess.Save(protElem);
                protData = dataAccess;
            }
            return ReelData.ReturnMode.Ok;
        }
        //-------------------
        internal bool SaveAndCloseDataAccess(out ProdProtocolData protData) {
            bool retVal = false;
            protData = null;
            ProtocolDataElement protElem = Protocol();
            if (dataAccess != null)
                if (dataAccess.SaveAndClose(protElem)) {
                    protData = dataAccess;
                    retVal = true;
                }
            return retVal;
        }
        //-------------------
        internal bool StoreDataAccess(out ProdProtocolData protData) {
            bool retVal = false;
            protData = null;
            ProtocolDataElement protElem = Protocol();
            if (dataAccess != null) {
                // The result of Store is not checked, so true only means a data access exists and
                // was handed back.
                dataAccess.Store(protElem);
                protData = dataAccess;
                retVal = true;
            }
            return retVal;
        }
        //-------------------
        internal bool CancelDataAccess() {
            // Cancels through the data access when present; false only means there was no data
            // access.
            if (dataAccess != null) {
                dataAccess.CancelClose();
                return true;
            }
            return false;
        }
        //-------------------
        private bool WriteReelStatus(ReelData.Status newStatus) {
            XReelProtocol.XReelProtocolData.ReelStatusInProtocol status; string statusSource;
            // Only Close and Break are written: Close maps to the protocol's Close status and
            // Break to BreakOnGoing, each with a source text; any other status returns false
            // before a session is touched.
            switch (newStatus) {
                case ReelData.Status.Close: {
                    status = XReelProtocol.XReelProtocolData.ReelStatusInProtocol.Close;
                    statusSource = "Close procedure";
                    break;
                }
                case ReelData.Status.Break: {
                    status = XReelProtocol.XReelProtocolData.ReelStatusInProtocol.BreakOnGoing;
                    statusSource = "Break procedure";
                    break;
                }
                default: {
                    return false;
                }
            }
            // The mode decides which sessions end with that status; each ending case jumps to the
            // ProtAccessReadWrite case to return true.
            switch (appMode) {
                case ReelData.ApplicationMode.DefectEdit:
                    EndEditSession(status, statusSource);
                    goto case ReelData.ApplicationMode.ProtAccessReadWrite;
                case ReelData.ApplicationMode.EditOnWinder:
                    EndEditSession(status, statusSource);
                    EndWinderSession(status, statusSource);
                    goto case ReelData.ApplicationMode.ProtAccessReadWrite;
                case ReelData.ApplicationMode.Winder:
                    EndWinderSession(status, statusSource);
                    goto case ReelData.ApplicationMode.ProtAccessReadWrite;
                // A reel opened for reading may not get a status, and undef or REPORT throw,
                // including the undef mode left by CancelClose.
                case ReelData.ApplicationMode.ProtAccessRead:
                    throw new ReelDataException("Status assignment whereas open for reading!");
                default:
                    throw new ReelDataException("ReelData.ApplicationMode value (("+appMode.ToString()+")) not defined: to inscrust? see calling parameters ...");
                // This case is reached on its own for a reel loaded in this mode (REELDATA,
                // eProduction) or already closed, since Close and CloseWithoutSave set appMode to
                // ProtAccessReadWrite; no session is ended and the status write counts as done.
                case ReelData.ApplicationMode.ProtAccessReadWrite:
                    return true;
            }
        }
        //-------------------
        internal bool Close(ReelData.Status newStatus, out ProdProtocolData protData, out ReelLanesLengthStats lanesLensStats) {
            // The statistics are taken before saving and stay in lanesLensStats even when
            // SaveAndClose then fails and false is returned.
            protData = null;
            lanesLensStats = null;
            if (!WriteReelStatus(newStatus))
                return false;
            lanesLensStats = GetLanesLengthStatistics();
            if (SaveAndCloseDataAccess(out protData)) {
                // Switching to ProtAccessReadWrite after a successful close means a second Close
                // ends no session and only saves again.
                status = ReelData.Status.Close; appMode = ReelData.ApplicationMode.ProtAccessReadWrite;
                return true;
            }
            else
                return false;
        }
        //-------------------
        internal bool CloseWithoutSave(out ProdProtocolData protData) {
            // Always writes Close as the status, then stores through Store instead of
            // SaveAndClose; success only needs a data access.
            protData = null;
            if (!WriteReelStatus(ReelData.Status.Close))
                return false;
            if (StoreDataAccess(out protData)) {
                status = ReelData.Status.Close; appMode = ReelData.ApplicationMode.ProtAccessReadWrite;
                return true;
            }
            else
                return false;
        }
        //---------------
        internal bool CancelClose() {
                // Mode and status go back to undef, so a later WriteReelStatus, Close or
                // CloseWithoutSave throws for the undefined mode; true is returned even when there
                // is no data access.
                status = ReelData.Status.undef; appMode = ReelData.ApplicationMode.undef;
                CancelDataAccess();
          return true;
        }
        //---------------
        internal bool CreateSubProtocolsAtPos(string subProtId, List<string[]> cutElemDefs, double pos, out SubProtAccessData[] patternProts, out SubProtAccessData lastProt) {
            string subProtIdTurnId;
            // The base overload creates the sub-protocols and reports the new turn id; only edit
            // modes switch the current turn to it, and a false from the base is passed on.
            if (CreateSubProtocolsAtPos(subProtId, cutElemDefs, pos, out subProtIdTurnId, out patternProts, out lastProt)) {
                if ((appMode == ReelData.ApplicationMode.DefectEdit)
                    || (appMode == ReelData.ApplicationMode.EditOnWinder)) {
                    ExchangeCurrentTurnId(subProtIdTurnId);
                }
                return true;
            }
            else
                return false;
        }
        //-------------------
        internal void ChangeUser(string newOpName)
        {
            // On a change of operator the running session is ended as BreakOnGoing and a new one
            // started under the new name. Both the edit and the winder session are ended when
            // OnGoing or Break.
            if ((appMode == ReelData.ApplicationMode.DefectEdit)
                || (appMode == ReelData.ApplicationMode.EditOnWinder))
            {
                if ((status == ReelData.Status.OnGoing)
                    || (status == ReelData.Status.Break))
                    EndEditSession(XReelProtocol.XReelProtocolData.ReelStatusInProtocol.BreakOnGoing, "Edition start");
                StartEditSession(newOpName, "Edition continue");
            };
            //---------------------------------
            if ((appMode == ReelData.ApplicationMode.Winder)
                || (appMode == ReelData.ApplicationMode.EditOnWinder))
            {
                if ((status == ReelData.Status.OnGoing)
                    || (status == ReelData.Status.Break))
                    EndWinderSession(XReelProtocol.XReelProtocolData.ReelStatusInProtocol.BreakOnGoing, "Edition start");
                // The status field is not changed here and referenceFound is not stored, so status
                // keeps the value set by StartSession.
                bool referenceFound;
                StartWinderSession(newOpName, "Winding continue", out referenceFound);
            };
            //---------------------------------
        }
        //-------------------
    }

}
