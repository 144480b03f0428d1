/*
 * Wraps one loaded order protocol and an OpenReelAccessHandle that records which reels are
 * currently open. A derived class calls LoadProtocol to fill the protocol. Until then most getters
 * return null or 0.0, and the query methods throw OrderProtocolException. Loading goes through a
 * fixed order of steps: reel ids are checked against the protocol, then the handle is asked
 * whether their protocol ids may be opened, then ReelDataAccess is built and the opening is
 * registered in the handle. SaveReel and CancelCloseReel(s) later act on that same handle entry.
 * The file also defines a WCF operation behavior attribute that makes DataContractSerializer
 * preserve object references.
 */
using SyraTro.Logging;
using SyraTro.Reel.XReelProtocol;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml;

namespace SyraTro.Reel
{
    /// <summary>
    /// The constructor is protected, so only derived classes can create an instance, and they are
    /// the only ones that can call LoadProtocol.
    /// </summary>
    public class OrderProtocolReadAccess
    {
        /// <summary>
        /// Null until LoadProtocol runs. Almost every member tests it first and falls back to null,
        /// 0.0 or an exception.
        /// </summary>
        protected XOrderProtocolData orderProtocol;
        /// <summary>
        /// Created once in the constructor and shared by every open, save and close call. Its
        /// entries are keyed by the id string produced in LoadReelData.
        /// </summary>
        protected OpenReelAccessHandle openReelAccess;
        protected OrderProtocolReadAccess()
        {
            orderProtocol = null;
            openReelAccess = new OpenReelAccessHandle();
        }
        /// <summary>
        /// Replaces any protocol loaded earlier but leaves the open-reel handle as it is. The file
        /// name is used only for its directory, which becomes the protocol's base directory. The
        /// content itself is read from the stream and checked against the schema passed in.
        /// </summary>
        protected void LoadProtocol(string orderProtocolFileName, FileStream orderProtocolFileStream, string orderProtSchema)
        {
            orderProtocol = new XOrderProtocolData(orderProtocolFileStream, orderProtSchema,
                                                   Path.GetDirectoryName(orderProtocolFileName));
        }
        /// <summary>
        /// Returns false when the protocol has no ProdProtocolInfo. Otherwise it hands the package
        /// file and original directory to IsAlreadyIn.
        /// </summary>
        public bool ProtocolDataAlreadyIn(string newProtPackageFile, string origProtDir)
        {
            if (orderProtocol == null)
                throw new OrderProtocolException("Empty order protocol!");
            if (null != orderProtocol.ProdProtocolInfo)
            if (orderProtocol.ProdProtocolInfo.IsAlreadyIn(newProtPackageFile, origProtDir))
                return true;
            return false;
        }
        /// <summary>
        /// Same as the overload above, but the test is done against a whole location object.
        /// </summary>
        public bool ProtocolDataAlreadyIn(ProtocolLocationData testProtLoc)
        {
            if (orderProtocol == null)
                throw new OrderProtocolException("Empty order protocol!");
            if (null != orderProtocol.ProdProtocolInfo)
            if (orderProtocol.ProdProtocolInfo.IsAlreadyIn(testProtLoc))
                return true;
            return false;
        }
        /// <summary>
        /// Follows protocol info, then the reel's entry, then its first section's protocol id, then
        /// that id's location. The package path comes only from section 0. Any missing link gives
        /// string.Empty rather than null, for example an unknown reel, a reel with no sections, or
        /// an id with no location.
        /// </summary>
        public string GetProtPackagePathForReel(string reelId)
        {
            if (orderProtocol == null)
                throw new OrderProtocolException("Empty order protocol!");

            if (null != orderProtocol.ProdProtocolInfo)
                if (null != orderProtocol.ReelsProductionInfo)
                    if (orderProtocol.ReelsProductionInfo.ContainsKey(reelId))
                        if (orderProtocol.ReelsProductionInfo[reelId].ProtocolAccess.Sections.Any())
                        {
                            string protId = orderProtocol.ReelsProductionInfo[reelId].ProtocolAccess.
                                                    Sections[0].ProtocolId;
                            ProtocolLocationData loc = orderProtocol.ProdProtocolInfo.GetProtocolLocation(protId);
                            if (null != loc)
                                return loc.ProtocolPackageFileLocation;
                        }
            return string.Empty;
        }
        /// <summary>
        /// Does nothing, without reporting it, when protData is null. The reelId must be the same
        /// key that was used when the reel was opened, which for LoadReelData is the concatenated
        /// id.
        /// </summary>
        public void SaveReel(string reelId, AllProdProtocolDataAccess protData)
        {
            if (null != openReelAccess)
                if (null != protData)
                {
                    openReelAccess.Save(reelId, protData);
                }
        }
        /// <summary>
        /// Releases the one handle entry under reelId.
        /// </summary>
        public void CancelCloseReel(string reelId)
        {
            if (null != openReelAccess)
                openReelAccess.Close(reelId);
        }
        /// <summary>
        /// Releases every entry held by the handle.
        /// </summary>
        public void CancelCloseReels()
        {
            if (null != openReelAccess)
                openReelAccess.Close();
        }
        public string Id
        {
            get
            {
                if (orderProtocol != null)
                    return orderProtocol.Id;
                else
                    return null;
            }
        }
        public OrderData OrderInfo
        {
            get
            {
                if (orderProtocol != null)
                    return orderProtocol.OrderInfo;
                else
                    return null;
            }
        }
        /// <summary>
        /// Null when there is no order info or no job info. Otherwise it is the job's original
        /// format.
        /// </summary>
        public Format FormatInfo
        {
            get
            {
                if (null != OrderInfo)
                    if (null != OrderInfo.JobInfo)
                        return OrderInfo.JobInfo.GetOrigFormatInfo();
                return null;    // Can't be
            }
        }
        /// <summary>
        /// LDirNone is the fallback when any object on the path to the format direction is missing.
        /// </summary>
        public LateralDirectionType LaneDataEnumeration
        {
            get
            {
                if (null != OrderInfo)
                    if (null != OrderInfo.JobInfo)
                        if (null != OrderInfo.JobInfo.FormatDataInfo)
                            return OrderInfo.JobInfo.FormatDataInfo.Direction;
                return LateralDirectionType.LDirNone;   // can't be!
            }
        }
        /// <summary>
        /// The setter body is empty, so assigning to this property has no effect. The same holds
        /// for the next two properties.
        /// </summary>
        public Dictionary<string, ReelDefData> ReelsProductionInfo
        {
            get
            {
                if (orderProtocol != null)
                    return orderProtocol.ReelsProductionInfo;
                else
                    return null;
            }

            private set { }
        }

        public Dictionary<string, ReelDefData> DeletedReelsProductionInfo
        {
            get
            {
                if (orderProtocol != null)
                    return orderProtocol.DeletedReelsProductionInfo;
                else
                    return null;
            }

            private set { }
        }

        public string ReferenceImageName
        {
            get
            {
                if (orderProtocol != null)
                    return orderProtocol.RefImg;
                else
                    return null;
            }

            private set { }
        }

        /// <summary>
        /// 0.0 when no protocol is loaded.
        /// </summary>
        public double GetProductionLen()
        {
            if (orderProtocol != null)
                return orderProtocol.GetProductionLen();
            else
                return 0.0;
        }

        /// <summary>
        /// Gives the length demand of the cut pattern for stepId. It is 0.0 when no protocol is
        /// loaded or the step has no pattern.
        /// </summary>
        public double CutPatternLength(string stepId)
        {
            if (null != orderProtocol)
            {
                ReelCutPattern ptrn = orderProtocol.PatternForStep(stepId);
                if (null != ptrn)
                    return ptrn.LengthDemand;
            }
            return 0.0;
        }

        /// <summary>
        /// Throws on a null or empty id and when no protocol is loaded. If the id is a key in
        /// ReelsProtocolAccess, the result is just that id in a one-element array. Otherwise the
        /// handle is asked which reels belong to the id.
        /// </summary>
        public string[] ReelIdsInvolved(string reelDataId)
        {
            if ((reelDataId == null) || (reelDataId == ""))
                throw new OrderProtocolException("There is anyway no reel dedicated to the given (empty) reel data!"); // unexpected

            if (null == orderProtocol)
                throw new OrderProtocolException("No order protocol available to get data from!"); // Unexpected
            if ((null == orderProtocol.ReelsProtocolAccess) || (!orderProtocol.ReelsProtocolAccess.ContainsKey(reelDataId)))
            {   // Probably a group reel data
                if (null != openReelAccess)
                    return openReelAccess.ReelsInvolved(reelDataId);
            }
            else
            {
                string[] oneReel = new string[1];
                oneReel[0] = reelDataId;
                return oneReel;
            }
            return null;    // shouldn't happen
        }

        /// <summary>
        /// Throws on an empty id or no protocol. An id unknown to ReelsProtocolAccess gives false.
        /// Otherwise the reel's protocol ids are checked against the handle for the requested mode.
        /// </summary>
        public bool ReelProtDataAccessOk(string reelId, bool writeAccess)
        {
            if ((reelId == null) || (reelId == ""))
                throw new OrderProtocolException("There is anyway no reel dedicated to the given (empty) reel data!"); // unexpected

            if (null == orderProtocol)
                throw new OrderProtocolException("No order protocol available to get data from!"); // Unexpected
            if ((null == orderProtocol.ReelsProtocolAccess) || (!orderProtocol.ReelsProtocolAccess.ContainsKey(reelId)))
                return false;

            List<string> protIdList = orderProtocol.ReelsProtocolAccess[reelId].ProtIdsInvolved;

            if (null != openReelAccess)
                return openReelAccess.ReelProtDataAccessOk(protIdList, writeAccess);
            else
                return false;
        }

        /// <summary>
        /// Unlike the single-reel overload, an unknown reel id throws here instead of returning
        /// false. The protocol ids of all reels go into one list and are checked in a single call.
        /// An id shared by two reels appears twice in that list.
        /// </summary>
        public bool ReelProtDataAccessOk(string[] reels, bool writeAccess)
        {
            if (null == orderProtocol)
                return false;  //Shouldn't have happened!!!

            if ((reels == null) || (reels.Length < 1))
                return false; // shouldn't happen

            List<string> protIdList = new List<string>();

            foreach (string reelId in reels)
            {
                if ((null == orderProtocol.ReelsProtocolAccess) || (!orderProtocol.ReelsProtocolAccess.ContainsKey(reelId)))
                    throw new OrderProtocolException("No reel protocol access data for reel Id " + reelId + " (multiple load data access)"); // Unexpected for that case!!

                protIdList.AddRange(orderProtocol.ReelsProtocolAccess[reelId].ProtIdsInvolved);
            }

            if (null != openReelAccess)
                return openReelAccess.ReelProtDataAccessOk(protIdList, writeAccess);
            else
                return false;
        }

        /// <summary>
        /// An empty or unknown id, or no loaded protocol, gives PermissionDenied without asking the
        /// handle.
        /// </summary>
        public ReelLoadableStatus DetermineReelLoadableStatus(string reelId)
        {
            if (reelId == null || reelId == "" || null == orderProtocol ||
                null == orderProtocol.ReelsProtocolAccess ||
                !orderProtocol.ReelsProtocolAccess.ContainsKey(reelId))   // Such kind of reels are read only!!
            {
                return ReelLoadableStatus.PermissionDenied;
            }

            List<string> protIdList = orderProtocol.ReelsProtocolAccess[reelId].ProtIdsInvolved;

            // PermissionDenied also stays the result when the id list is null or empty, or when
            // the handle is null.
            ReelLoadableStatus checkStatus = ReelLoadableStatus.PermissionDenied;

            if (null != protIdList)
                if (protIdList.Count > 0)
                    if (null != openReelAccess)
                    {
                        // The write probe is tested first and maps to WriteAccess; the read
                        // probe maps to ReadOnly.
                        if (openReelAccess.ReelProtDataAccessOk(protIdList, true))
                            checkStatus = ReelLoadableStatus.WriteAccess;
                        else
                            if (openReelAccess.ReelProtDataAccessOk(protIdList, false))
                            checkStatus = ReelLoadableStatus.ReadOnly;
                        else
                            checkStatus = ReelLoadableStatus.PermissionDenied;
                    }
            return checkStatus;
        }

        /// <summary>
        /// Runs in order: a lane-count check, an optional current-reel check, an access check, then
        /// collecting the protocol data and registering the opening. Every failure is logged and
        /// returns ERROR.
        /// </summary>
        public ReelData.ReturnMode LoadReelData(bool fileAccess, string[] reels, bool openForWriteAccess, bool justAcceptCurrent, string opName,
                                        string processId, out string openedReelId, out ReelDataAccess dataAccess)
        {
            // The out values start as null, so any early ERROR return leaves them null.
            openedReelId = null;
            dataAccess = null;

            if (null == orderProtocol || null == reels || reels.Length == 0)
            {
                Log.Save(Log.LogType.SYSTEM_LOG_FILE, Log.LogLevel.ERROR, this, "Ill formed input to allow to load reel data!" +
                            " Orderprotocol is \"" + orderProtocol + "\" and reels list is \"" + reels + "\".");
                return ReelData.ReturnMode.ERROR;
            }

            // Check for reels combining allowance first
            int laneNumber = 0;
            if (reels.Count() > 0)
            {
                // Only reels with more than one section and valid lane data on section 0 take part
                // in the lane comparison. The first such reel sets laneNumber, and any later one
                // must match it. For example, multi-section reels with 3 and 4 lanes give ERROR,
                // while a single-section reel is never compared. A reel id missing from
                // ReelsProtocolAccess, or a null dictionary, also gives ERROR.
                Dictionary<string, ReelProtocolAccess> prdAcc = orderProtocol.ReelsProtocolAccess;
                if (null != prdAcc)
                    foreach (string testReelId in reels)
                        if (prdAcc.ContainsKey(testReelId))
                        {
                            if (prdAcc[testReelId].NbSections > 1)
                                if (null != prdAcc[testReelId].Sections[0].LengthStats)
                                    if (prdAcc[testReelId].Sections[0].LengthStats.LaneDataValid)
                                        if (laneNumber == 0)
                                            laneNumber = prdAcc[testReelId].Sections[0].LengthStats.NbLanes;
                                        else
                                            if (laneNumber != prdAcc[testReelId].Sections[0].LengthStats.NbLanes)
                                        {
                                            Log.Save(Log.LogType.SYSTEM_LOG_FILE, Log.LogLevel.ERROR, this, "Cannot load and combine reels of different lane number!" +
                                                        " Orderprotocol is \"" + orderProtocol + "\" and reels list is \"" + reels + "\".");
                                            return ReelData.ReturnMode.ERROR;
                                        }
                        }
                        else
                        {
                            Log.Save(Log.LogType.SYSTEM_LOG_FILE, Log.LogLevel.ERROR, this, "No reel id \"" + testReelId + "\" in order protocol!" +
                                        " Orderprotocol is \"" + orderProtocol + "\" and reels list is \"" + reels + "\".");
                            return ReelData.ReturnMode.ERROR;
                        }
                else
                {
                    Log.Save(Log.LogType.SYSTEM_LOG_FILE, Log.LogLevel.ERROR, this, "No reels in order protocol!" +
                                " Orderprotocol is \"" + orderProtocol + "\" and reels list is \"" + reels + "\".");
                    return ReelData.ReturnMode.ERROR;
                }
            }

            // When set, every requested reel must also appear in CurrentReelsProtocolAccess. A
            // null current dictionary gives ERROR.
            if (justAcceptCurrent)
            {
                Dictionary<string, ReelProtocolAccess> prdAcc = orderProtocol.CurrentReelsProtocolAccess;
                if (null != prdAcc)
                {
                    foreach (string reelId in reels)
                        if (!prdAcc.ContainsKey(reelId))
                        {
                            Log.Save(Log.LogType.SYSTEM_LOG_FILE, Log.LogLevel.ERROR, this, "No such reel id in order protocol!" +
                                        " Orderprotocol is \"" + orderProtocol + "\" and reels list is \"" + reels + "\".");
                            return ReelData.ReturnMode.ERROR;
                        }
                }
                else
                {
                    Log.Save(Log.LogType.SYSTEM_LOG_FILE, Log.LogLevel.ERROR, this, "No reels in order protocol!" +
                                " Orderprotocol is \"" + orderProtocol + "\" and reels list is \"" + reels + "\".");
                    return ReelData.ReturnMode.ERROR;
                }
            }

            // Uses the multi-reel access check, so the open is refused when the handle does not
            // grant the requested read or write mode for the combined protocol ids.
            if (ReelProtDataAccessOk(reels, openForWriteAccess))
            {
                // Prepare data
                AllReelDataAccess allReelAccess = new AllReelDataAccess();
                // Both dictionaries are keyed by protocol id. A protocol shared by several
                // requested reels is therefore located and loaded only once.
                Dictionary<string, ProtocolLocationData> prodProtLoc = new Dictionary<string, ProtocolLocationData>();
                openedReelId = "";
                AllProdProtocolDataAccess allProtAccess = new AllProdProtocolDataAccess();
                // Reels are looked up here in ReelsProductionInfo, not in ReelsProtocolAccess. A
                // reel missing from it still gives ERROR at this stage.
                Dictionary<string, ReelDefData> protReelList = orderProtocol.ReelsProductionInfo;
                foreach (string reelId in reels)
                    if (protReelList.ContainsKey(reelId))
                    {
                        ReelProtocolAccess reelProtAcc = protReelList[reelId].ProtocolAccess;
                        allReelAccess.Add(reelId, protReelList[reelId]);
                        foreach (string protId in reelProtAcc.ProtIdsInvolved)
                            if (!prodProtLoc.ContainsKey(protId))
                                if (!allProtAccess.ContainsKey(protId))
                                {
                                    ProtocolLocationData loc = orderProtocol.ProdProtocolInfo.GetProtocolLocation(protId);
                                    prodProtLoc.Add(protId, loc);
                                    ProdProtocolData data;
                                    // With fileAccess, ProdProtocolData gets only the location.
                                    // Otherwise the data is fetched now through GetProtData and
                                    // given together with the original path.
                                    if (fileAccess)
                                        data = new ProdProtocolData(loc, null, null);
                                    else
                                        data = new ProdProtocolData(null, loc.GetProtData(), loc.ProtocolOrigPathLocation);
                                    allProtAccess.Add(protId, data);
                                }
                        // For reels "R1" and "R2" the result is "R1R2". This string becomes the
                        // handle key.
                        openedReelId += reelId; // just to get more reelid debug info into file name
                    }
                    else
                    {
                        // Both out values are cleared again, because openedReelId has already been
                        // partly built by this point.
                        openedReelId = null;
                        dataAccess = null;
                        Log.Save(Log.LogType.SYSTEM_LOG_FILE, Log.LogLevel.ERROR, this, "No reel id \"" + reelId + "\" in order protocol!" +
                                    " Orderprotocol is \"" + orderProtocol + "\".");
                        return ReelData.ReturnMode.ERROR;
                    }
                // Bundles the per-protocol data, the per-reel definitions and the protocol's
                // current use description set.
                dataAccess = new ReelDataAccess(allProtAccess, allReelAccess, orderProtocol.CurrentUseDescSet);

                // Records the operation name and process id with the handle entry.
                ProcessStepOp processStepOp = new ProcessStepOp(opName, processId);
                Log.Save(Log.LogType.SYSTEM_LOG_FILE, Log.LogLevel.INFO, this, "Openning handled reel in open protocol mode (id " +
                            openedReelId + ", write access requested \"" + openForWriteAccess + "\")");
                // The handle is keyed by the concatenated id, so later Save and Close calls must
                // pass that same string. The result of Add is not checked: after the access check
                // above it fails only when the same reels are already open for reading, and a
                // further read-only open of them is allowed, so OK is returned then too.
                openReelAccess.Add(openedReelId, prodProtLoc, reels, processStepOp, openForWriteAccess);

                return ReelData.ReturnMode.OK;
            }
            else
            {
                // Reached when the handle refuses the requested mode for these reels.
                Log.Save(Log.LogType.SYSTEM_LOG_FILE, Log.LogLevel.ERROR, this, "Unallowed reel protocol data access for reels \"" +
                            reels + "\"! Open for write is \"" + openForWriteAccess + "\".");
                return ReelData.ReturnMode.ERROR;
            }
        }

        /// <summary>
        /// Has no null check of its own, so LoadProtocol must have run before this is called.
        /// </summary>
        public ReelProductionData GetReelProductionData(string reelId)
        {
            return orderProtocol.GetReelProductionData(reelId);
        }
    }

    /// <summary>
    /// WCF operation behavior. On both the client side and the dispatch side, it creates a
    /// PreserveReferencesOperationBehavior from the operation description and hands the call on to
    /// it. AddBindingParameters and Validate do nothing.
    /// </summary>
    [DataContract]
    public class PreserveReferencesAttribute : System.Attribute, System.ServiceModel.Description.IOperationBehavior
    {
        public PreserveReferencesAttribute()
        {
        }

        public void AddBindingParameters(System.ServiceModel.Description.OperationDescription description, System.ServiceModel.Channels.BindingParameterCollection parameters)
        {
        }

        public void ApplyClientBehavior(System.ServiceModel.Description.OperationDescription description, System.ServiceModel.Dispatcher.ClientOperation proxy)
        {
            System.ServiceModel.Description.IOperationBehavior innerBehavior = new PreserveReferencesOperationBehavior(description);
            innerBehavior.ApplyClientBehavior(description, proxy);
        }

        public void ApplyDispatchBehavior(System.ServiceModel.Description.OperationDescription description, System.ServiceModel.Dispatcher.DispatchOperation dispatch)
        {
            System.ServiceModel.Description.IOperationBehavior innerBehavior = new PreserveReferencesOperationBehavior(description);
            innerBehavior.ApplyDispatchBehavior(description, dispatch);
        }

        public void Validate(System.ServiceModel.Description.OperationDescription description)
        {
        }
    }

    /// <summary>
    /// Both CreateSerializer overloads build a DataContractSerializer with preserveObjectReferences
    /// set to true. Shared or cyclic objects are then written once and referenced by id.
    /// maxItemsInObjectGraph is int.MaxValue, so there is no limit on graph size, and extension
    /// data is kept.
    /// </summary>
    [DataContract]
    internal class PreserveReferencesOperationBehavior : System.ServiceModel.Description.DataContractSerializerOperationBehavior
    {
        public PreserveReferencesOperationBehavior(System.ServiceModel.Description.OperationDescription operationDescription) : base(operationDescription)
        {
        }

        public override XmlObjectSerializer CreateSerializer(System.Type type, string name, string ns, IList<System.Type> knownTypes)
        {
            return new System.Runtime.Serialization.DataContractSerializer(type, name, ns, knownTypes,
                                                                           maxItemsInObjectGraph: int.MaxValue,
                                                                           ignoreExtensionDataObject: false,
                                                                           preserveObjectReferences: true,
                                                                           dataContractSurrogate: null);
        }

        public override XmlObjectSerializer CreateSerializer(System.Type type, XmlDictionaryString name, XmlDictionaryString ns, IList<System.Type> knownTypes)
        {
            return new System.Runtime.Serialization.DataContractSerializer(type, name, ns, knownTypes,
                                                               maxItemsInObjectGraph: int.MaxValue,
                                                               ignoreExtensionDataObject: false,
                                                               preserveObjectReferences: true,
                                                               dataContractSurrogate: null);
        }
    }
}
