/*
 * Wraps one loaded reel behind a single lock and exposes its data to callers: lifecycle steps for
 * subclasses, plus queries, edits and image lookups. Every direct read or write of reelData
 * happens inside lockAccessToReelData. Nearly every method catches exceptions, logs them to file
 * and returns a neutral value (null, "", 0, false or Unknown), so callers cannot tell a failure
 * from an empty result. A reel must be loaded with ReelDataLoad or ReelDataPush before queries
 * return data. ReelDataClose and ReelDataCancel drop it again, while ReelDataSave keeps it. Image
 * methods look up reference-image records in the reel and pass their names and clip areas to the
 * loaders inherited from ImageDataQuery.
 */
using SyraTro.Logging;
using SyraTro.Reel;
using System.Windows.Media.Imaging;
using System.Linq;
using SyraTro.Misc;
using System.Collections.Generic;
using System;
using System.Windows;

namespace SyraTro.Data.Query
{
    /// <summary>
    /// Inherits the image loaders (GetBitmap, GetBitmapPart, GetReferenceBitmapPart,
    /// GetDefectPixelArray, GetScaledReferencePixelArray and others) that the image methods below
    /// call with names and clip parts taken from the reel's records.
    /// </summary>
    public class ReelDataQuery : ImageDataQuery
    {
        /// <summary>
        /// Width cap that GetDefectImgPixelArray passes to GetDefectPixelArray. The other
        /// pixel-array methods take the cap from their caller instead.
        /// </summary>
        private const int DefPixArrayMaxImgWidth = 4096;
        /// <summary>
        /// The current reel, or null when none is loaded. ReelDataLoad and ReelDataPush set it,
        /// ReelDataClose and ReelDataCancel clear it, and ReelDataSave leaves it in place.
        /// </summary>
        private ReelData reelData = null;
        /// <summary>
        /// One monitor guards reelData and both event fields. C# lock is re-entrant on the same
        /// thread, which is what lets nested calls such as ReelDataSave into GetReelDataId, or
        /// GetReferenceBitmap into GetReferenceImageData, take it again without blocking.
        /// </summary>
        private object lockAccessToReelData = null;

        /// <summary>
        /// Only subclasses can construct this class. The lock object is created here, and until
        /// this body runs the field is null; lock on a null object throws.
        /// </summary>
        protected ReelDataQuery()
        {
            this.lockAccessToReelData = new object();
        }

        public delegate void DefectStatusChangedDelegate(string changedId);
        /// <summary>
        /// Private, so outside code can only subscribe through AddDefectStatusChangeEvent.
        /// DefectSetStatus raises it with the defect id, and only after the reel accepted the
        /// change.
        /// </summary>
        private event DefectStatusChangedDelegate DefectStatusChangedEvent;
        
        public delegate void LaneStatusChangedDelegate(string changedId);
        /// <summary>
        /// Private, so subscription goes through AddLaneChangeEvent. SetLaneStatus raises it with
        /// the lane id.
        /// </summary>
        private event LaneStatusChangedDelegate LaneDataChangedEvent;

        /// <summary>
        /// Adds the handler under the reel lock and returns true. The result has no failure path.
        /// Adding the same delegate twice makes it run twice per change, as usual for multicast
        /// delegates.
        /// </summary>
        public bool AddDefectStatusChangeEvent(DefectStatusChangedDelegate cbFunction)
        {
            bool result = false;
            lock (this.lockAccessToReelData)
            {
                this.DefectStatusChangedEvent += cbFunction;
                result = true;
            }
            return result;
        }

        /// <summary>
        /// Same as AddDefectStatusChangeEvent but for lane changes. It always returns true once the
        /// handler is added.
        /// </summary>
        public bool AddLaneChangeEvent(LaneStatusChangedDelegate cbFunction)
        {
            bool result = false;
            lock (this.lockAccessToReelData)
            {
                this.LaneDataChangedEvent += cbFunction;
                result = true;
            }
            return result;
        }

        /// <summary>
        /// Reports whether a reel is loaded at the moment the lock is held. Another thread can
        /// close or replace the reel right after this returns, so the answer is only a snapshot.
        /// </summary>
        public bool IsReelAccessValid()
        {
            bool ret = false;
            lock (this.lockAccessToReelData)
            {
                ret = (this.reelData != null);
            }
            return ret;
        }

        /// <summary>
        /// Asks the current reel to cancel, then forgets it. With no reel loaded it only sets the
        /// field to null. No id or protocol comes back.
        /// </summary>
        protected void ReelDataCancel()
        {
            lock (this.lockAccessToReelData)
            {
                try
                {
                    if (this.reelData != null)
                    {
                        this.reelData.CancelClose();
                    }
                }
                catch (Exception ex)
                {
                    Log.Save(Log.LogType.File, Log.LogLevel.Error, this, ex.ToString());
                }
                finally
                {
                    // Runs even when CancelClose throws, so after this method the class holds no
                    // reel in every case.
                    this.reelData = null;
                }
            }
        }
        /// <summary>
        /// Saves the current reel without unloading it. It returns the reel's id on success and
        /// null on failure or when no reel is loaded. protData carries whatever the reel's Save
        /// produced.
        /// </summary>
        protected string ReelDataSave(out AllProdProtocolDataAccess protData)
        {
            string reelDataId = null;
            protData = null;
            lock (this.lockAccessToReelData)
            {
                if (this.reelData != null)
                {
                    try
                    {
                        // The id is read before saving and can be "" when the reel has no Id, so
                        // "" counts as success and only null means failure.
                        reelDataId = this.GetReelDataId();
                        // Any return mode other than NoErrorOrFatal discards the id. protData is
                        // not reset and keeps what Save wrote into it.
                        if (this.reelData.Save(out protData) != ReelData.ReturnMode.NoErrorOrFatal)
                        {
                            reelDataId = null;
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Save(Log.LogType.File, Log.LogLevel.Error, this, "save error reel = ", ex.ToString());
                        reelDataId = null;
                    }
                }
            }
            return reelDataId;
        }

        /// <summary>
        /// Closes the current reel with the given status and unloads it. It returns the reel id
        /// when Close succeeds and null otherwise, and fills protData and lanesLensStats from the
        /// reel's Close.
        /// </summary>
        protected string ReelDataClose(ReelData.Status status, out AllProdProtocolDataAccess protData, out ReelLanesLengthStats lanesLensStats)
        {
            string reelDataId = null;
            protData = null;
            lanesLensStats = null;
            lock (this.lockAccessToReelData)
            {
                if (this.reelData != null)
                {
                    try
                    {
                        reelDataId = this.GetReelDataId();
                        // A false result from Close discards the id, but the two out values keep
                        // whatever Close wrote.
                        if (!this.reelData.Close(status, out protData, out lanesLensStats))
                        {
                            reelDataId = null;
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Save(Log.LogType.File, Log.LogLevel.Error, this, "save error reel = ", ex.ToString());
                        reelDataId = null;
                    }
                    finally
                    {
                        // Runs on success, failure and exception alike. Once a reel was loaded,
                        // this call always leaves none, and a new ReelDataLoad or ReelDataPush is
                        // needed before reel queries return data again.
                        this.reelData = null;
                    }
                }
            }
            return reelDataId;
        }

        /// <summary>
        /// Swaps in an already built reel without closing or cancelling the previous one. Passing
        /// null unloads the reel.
        /// </summary>
        protected void ReelDataPush(ReelData newData)
        {
            lock (this.lockAccessToReelData)
            {
                this.reelData = newData;
            }
        }

        /// <summary>
        /// Builds a new reel from the given parameters and stores it. It returns the constructor's
        /// return mode, or Error when construction throws.
        /// </summary>
        protected ReelData.ReturnMode ReelDataLoad(string rDataId, ReelData.ApplicationMode mode, string user, string stepId,
                        ReelDataAccess rDataAccess, double offset, ReelData.ReelDirectionMode dirMode, bool insertTurn)
        {
            // The status produced by the constructor is not used after the call.
            ReelData.Status status = default(ReelData.Status);
            ReelData.ReturnMode ret = SyraTro.Reel.ReelData.ReturnMode.Error;

            lock (this.lockAccessToReelData)
            {
                try
                {
                    // The field changes only once the constructor returns. A throwing constructor
                    // leaves the previous reel in place. An error reported through ret without an
                    // exception still stores the new object, so callers must check the returned
                    // mode.
                    this.reelData = new ReelData(rDataId, mode, user, stepId, rDataAccess, offset, dirMode, insertTurn, out ret, out status);
                }
                catch (Exception ex)
                {
                    Log.Save(Log.LogType.File, Log.LogLevel.Error, this, "ReelDataLoad error reel = ", ex.ToString());
                    ret = ReelData.ReturnMode.Error;
                }
            }
            return ret;
        }

        /// <summary>
        /// Returns true only when a reel is loaded and CreateSubProtocolsAtPos succeeds. protAccess
        /// is null when no reel is loaded, and otherwise holds whatever the reel wrote, even on
        /// false.
        /// </summary>
        protected bool ReelDataCreateSubProts(double pos, List<string[]> laneIds, List<string> newReelIds, out List<ReelProtocolAccessAndId> protAccess)
        {
            bool ret = false;
            protAccess = null;

            lock (this.lockAccessToReelData)
            {
                try
                {
                    if (this.reelData != null)
                    {
                        if (this.reelData.CreateSubProtocolsAtPos(laneIds, newReelIds, pos, out protAccess))
                        {
                            ret = true;
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.Save(Log.LogType.File, Log.LogLevel.Error, this, "ReelDataCreateSubProts error reel = ", ex.ToString());
                    ret = false;
                }
            }

            return ret;
        }

        /// <summary>
        /// Calls the reel's CutBeforeLastSubProt with a null first argument. With no reel loaded it
        /// returns false, openOffset 0 and a null protAccess.
        /// </summary>
        protected bool ReelDataCutBeforeLastSubProt(out double openOffset, out List<ReelProtocolAccessAndId> protAccess)
        {
            bool ret = false;
            protAccess = null;
            openOffset = 0;

            lock (this.lockAccessToReelData)
            {
                try
                {
                    if (this.reelData != null)
                    {
                        ret = this.reelData.CutBeforeLastSubProt(null, out openOffset, out protAccess);
                    }
                }
                catch (Exception ex)
                {
                    Log.Save(Log.LogType.File, Log.LogLevel.Error, this, "ReelDataCutBeforeLastSubProt error reel = ", ex.ToString());
                    ret = false;
                }
            }

            return ret;
        }

        /// <summary>
        /// Never returns null. It returns "" when no reel is loaded, when the reel's Id is null, or
        /// when reading it throws. ReelDataSave and ReelDataClose rely on that.
        /// </summary>
        protected string GetReelDataId()
        {
            string reelDataId = "";
            lock (this.lockAccessToReelData)
            {
                try
                {
                    if (this.reelData != null)
                    {
                        if (this.reelData.Id != null)
                        {
                            reelDataId = this.reelData.Id;
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.Save(Log.LogType.File, Log.LogLevel.Error, this, "GetReelDataId error reel = ", ex.ToString());
                    reelDataId = "";
                }
            }

            return reelDataId;
        }

        /// <summary>
        /// Same pattern as GetReelDataId for the reel's ReelId, returning "" in the same three
        /// cases.
        /// </summary>
        protected string GetReelId()
        {
            string reelId = "";
            lock (this.lockAccessToReelData)
            {
                try
                {
                    if (this.reelData != null)
                    {
                        if (this.reelData.ReelId != null)
                        {
                            reelId = this.reelData.ReelId;
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.Save(Log.LogType.File, Log.LogLevel.Error, this, "GetReelId error reel = ", ex.ToString());
                    reelId = "";
                }
            }

            return reelId;
        }

        /// <summary>
        /// Returns "" only when no reel is loaded or the read throws. Unlike GetReelId there is no
        /// null check, so a null OperatorName is returned as null.
        /// </summary>
        protected string GetUser()
        {
            string user = "";
            lock (this.lockAccessToReelData)
            {
                try
                {
                    if (this.reelData != null)
                    {
                        user = this.reelData.OperatorName;
                    }
                }
                catch (Exception ex)
                {
                    Log.Save(Log.LogType.File, Log.LogLevel.Error, this, "GetUser error reel = ", ex.ToString());
                    user = "";
                }
            }

            return user;
        }

        /// <summary>
        /// Same as GetUser for ProcessName. It returns "" for a missing reel or an exception, and
        /// passes a null name through.
        /// </summary>
        protected string GetProcess()
        {
            string process = "";
            lock (this.lockAccessToReelData)
            {
                try
                {
                    if (this.reelData != null)
                    {
                        process = this.reelData.ProcessName;
                    }
                }
                catch (Exception ex)
                {
                    Log.Save(Log.LogType.File, Log.LogLevel.Error, this, "GetProcess error reel = ", ex.ToString());
                    process = "";
                }
            }

            return process;
        }

        /// <summary>
        /// Returns the reel's format information, or null when no reel is loaded or the call
        /// throws.
        /// </summary>
        protected Format GetReelFormatInfo()
        {
            Format format = null;
            lock (this.lockAccessToReelData)
            {
                try
                {
                    if (this.reelData != null)
                    {
                        format = this.reelData.GetFormatInfo();
                    }
                }
                catch (Exception ex)
                {
                    Log.Save(Log.LogType.File, Log.LogLevel.Error, this, "GetReelFormatInfo error lane = ", ex.ToString());
                    format = null;
                }
            }

            return format;
        }

        /// <summary>
        /// Returns the reel's lane dictionary reference, or null. Callers such as
        /// GetDefectMinMaxValues enumerate it after this lock has been released.
        /// </summary>
        protected Dictionary<string, LaneDefData> GetReelLanes()
        {
            Dictionary<string, LaneDefData> retLanes = null;

            lock (this.lockAccessToReelData)
            {
                try
                {
                    if (this.reelData != null)
                    {
                        retLanes = this.reelData.GetLanes();
                    }
                }
                catch (Exception ex)
                {
                    Log.Save(Log.LogType.File, Log.LogLevel.Error, this, "GetReelLanes error lane  = ", ex.ToString());
                    retLanes = null;
                }
            }

            return retLanes;
        }

        /// <summary>
        /// Returns LateralDirectionType.Unknown both when no reel is loaded and when the reel call
        /// throws.
        /// </summary>
        protected LateralDirectionType GetReelLaneDirection()
        {
            LateralDirectionType retLaneDir = LateralDirectionType.Unknown;

            lock (this.lockAccessToReelData)
            {
                try
                {
                    if (this.reelData != null)
                    {
                        retLaneDir = this.reelData.GetLaneDataEnumeration();
                    }
                }
                catch (Exception ex)
                {
                    Log.Save(Log.LogType.File, Log.LogLevel.Error, this, "GetReelLaneDirection error lane  = ", ex.ToString());
                    retLaneDir = LateralDirectionType.Unknown;
                }
            }

            return retLaneDir;
        }

        /// <summary>
        /// Returns 0 when no reel is loaded or on error, which cannot be told apart from a real
        /// last position of 0.
        /// </summary>
        protected double GetLastPosition()
        {
            Double lastPosition = 0;

            lock (this.lockAccessToReelData)
            {
                try
                {
                    if (this.reelData != null)
                    {
                        lastPosition = this.reelData.GetLastReelPos();
                    }
                }
                catch (Exception ex)
                {
                    Log.Save(Log.LogType.File, Log.LogLevel.Error, this, "GetLastPosition error lane  = ", ex.ToString());
                    lastPosition = 0;
                }
            }

            return lastPosition;
        }

        /// <summary>
        /// Returns false when no reel is loaded, so "not turned" and "no reel" look the same.
        /// </summary>
        protected bool IsTurned()
        {
            bool isTurned = false;
            lock (this.lockAccessToReelData)
            {
                try
                {
                    if (this.reelData != null)
                    {
                        isTurned = this.reelData.ReelIsTurnedDirection();
                    }
                }
                catch (Exception ex)
                {
                    Log.Save(Log.LogType.File, Log.LogLevel.Error, this, "IsTurned error lane  = ", ex.ToString());
                    isTurned = false;
                }
            }
            return isTurned;
        }

        /// <summary>
        /// Returns true only when a reel is loaded, it has sample-inspection info, and that info
        /// holds SIS module data. GetSampleInspectionInfo already returns null for a missing reel,
        /// and the catch here covers GetSisModuleData throwing.
        /// </summary>
        public bool IsSISDataAvailable()
        {
            try
            {
                SampleInspectionData sampleInspectionData = GetSampleInspectionInfo();
                return sampleInspectionData != null
                    && sampleInspectionData.GetSisModuleData() != null;
            }
            catch (Exception ex)
            {
                Log.Save(Log.LogType.File, Log.LogLevel.Error, this, ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// Same check as IsSISDataAvailable, applied to the ICM module data.
        /// </summary>
        public bool IsICMDataAvailable()
        {
            try
            {
                SampleInspectionData sampleInspectionData = GetSampleInspectionInfo();
                return sampleInspectionData != null
                    && sampleInspectionData.GetIcmModuleData() != null;
            }
            catch (Exception ex)
            {
                Log.Save(Log.LogType.File, Log.LogLevel.Error, this, ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// Same check as IsSISDataAvailable, applied to the barcode module data.
        /// </summary>
        public bool IsBarcodeDataAvailable()
        {
            try
            {
                SampleInspectionData sampleInspectionData = GetSampleInspectionInfo();
                return sampleInspectionData != null
                    && sampleInspectionData.GetBarcodeModuleData() != null;
            }
            catch (Exception ex)
            {
                Log.Save(Log.LogType.File, Log.LogLevel.Error, this, ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// Same check as IsSISDataAvailable, applied to the spectral color module data.
        /// </summary>
        public bool IsSpectralColorDataAvailable()
        {
            try
            {
                SampleInspectionData sampleInspectionData = GetSampleInspectionInfo();
                return sampleInspectionData != null
                    && sampleInspectionData.GetSpectralColorModuleData() != null;
            }
            catch (Exception ex)
            {
                Log.Save(Log.LogType.File, Log.LogLevel.Error, this, ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// Same check as IsSISDataAvailable, applied to the RLM module data.
        /// </summary>
        public bool IsRLMDataAvailable()
        {
            try
            {
                SampleInspectionData sampleInspectionData = GetSampleInspectionInfo();
                return sampleInspectionData != null
                    && sampleInspectionData.GetRlmModuleData() != null;
            }
            catch (Exception ex)
            {
                Log.Save(Log.LogType.File, Log.LogLevel.Error, this, ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// Returns the reel's defect groups for one lane, or null when no reel is loaded or the
        /// lookup throws.
        /// </summary>
        public Dictionary<string, DefectGroupDataByUseArea> GetDefectsByLane(string laneId)
        {
            Dictionary<string, DefectGroupDataByUseArea> defects = null;
            lock (this.lockAccessToReelData)
            {
                try
                {
                    if (this.reelData != null)
                    {
                        defects = this.reelData.GetDefectsByLane(laneId);
                    }
                }
                catch (Exception ex)
                {
                    Log.Save(Log.LogType.File, Log.LogLevel.Error, this, "reserve defect error = ", ex.ToString());
                    defects = null;
                }
            }

            return defects;
        }

        /// <summary>
        /// Returns every defect group of the reel, or null when no reel is loaded or the call
        /// throws.
        /// </summary>
        public Dictionary<string, DefectGroupData> GetAllDefects()
        {
            Dictionary<string, DefectGroupData> defects = null;

            lock (this.lockAccessToReelData)
            {
                try
                {
                    if (this.reelData != null)
                    {
                        defects = this.reelData.GetAllDefects();
                    }
                }
				catch (Exception ex)
				{
					Log.Save(Log.LogType.File, Log.LogLevel.Error, this, "get defects error = ", ex.ToString());
					defects = null;
				}
			}

			return defects;
        }

        /// <summary>
        /// Looks up defects through the reel's GetAllDefects overload that takes an id and returns
        /// a single group from the result.
        /// </summary>
        public DefectGroupData GetDefectGroup(string id)
        {
            Dictionary<string, DefectGroupData> defects = null;

            lock (this.lockAccessToReelData)
            {
                try
                {
                    if (this.reelData != null)
                    {
                        defects = this.reelData.GetAllDefects(id);
                    }
                }
                catch (Exception ex)
                {
                    Log.Save(Log.LogType.File, Log.LogLevel.Error, this, "get defects error = ", ex.ToString());
                    defects = null;
                }
            }
            // This check runs after the lock is released, on the dictionary already fetched. It
            // gives null for no reel, an error or an empty result.
            if (defects == null || !defects.Any())
                return null;

            // Takes the first entry in the dictionary's enumeration order. When the lookup yields
            // exactly one group, that group is returned.
            return defects.ElementAt(0).Value;
        }

        /// <summary>
        /// Returns 0.0 when no reel is loaded or on error.
        /// </summary>
        public double GetReelLength()
        {
            double retLength = 0.0;

            lock (this.lockAccessToReelData)
            {
                try
                {
                    if (this.reelData != null)
                    {
                        retLength = this.reelData.GetReelLength();
                    }
                }
                catch (Exception ex)
                {
                    Log.Save(Log.LogType.File, Log.LogLevel.Error, this, "GetReelLength error lane  = ", ex.ToString());
                    retLength = 0.0;
                }
            }
            return retLength;
        }

        /// <summary>
        /// Returns null when no reel is loaded or the call throws. IsTCDataAvailable builds on
        /// this.
        /// </summary>
        public List<InspectionStatusInfo> GetInspectionStatus()
        {
            List<InspectionStatusInfo> inpInfos = null;

            lock (this.lockAccessToReelData)
            {
                try
                {
                    if (this.reelData != null)
                    {
                        inpInfos = this.reelData.GetInspectionStatus();
                    }
                }
                catch (Exception ex)
                {
                    Log.Save(Log.LogType.File, Log.LogLevel.Error, this, "reserve statuses error = ", ex.ToString());
                    inpInfos = null;
                }
            }

            return inpInfos;
        }

        /// <summary>
        /// True only for a non-empty inspection-status list. A null list (no reel or error) and an
        /// empty list both give false.
        /// </summary>
        public bool IsTCDataAvailable()
        {
            try
            {
                List<InspectionStatusInfo> inspStatusInfos = GetInspectionStatus();
                return inspStatusInfos != null
                    && inspStatusInfos.Any();
            }
            catch (Exception ex)
            {
                Log.Save(Log.LogType.File, Log.LogLevel.Error, this, ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// Returns null when no reel is loaded or the call throws.
        /// </summary>
        public List<string> GetAllRefImgIds()
        {
            List<string> refImgIds = null;
            lock (this.lockAccessToReelData)
            {
                try
                {
                    if (this.reelData != null)
                    {
                        refImgIds = this.reelData.GetAllRefImgIds();
                    }
                }
                catch (Exception ex)
                {
                    Log.Save(Log.LogType.File, Log.LogLevel.Error, this, "GetAllRefImgIds error info = ", ex.ToString());
                    refImgIds = null;
                }
            }

            return refImgIds;
        }

        /// <summary>
        /// Has no null check of its own. With no reel loaded the member access throws, the catch
        /// logs it and null comes back, which IsReelReferenceImageAvailable then reports as false.
        /// </summary>
        private string GetExemplaryReferenceImageId()
        {
            lock (this.lockAccessToReelData)
            {
                try
                {
                    return this.reelData.GetExemplaryReferenceImageId();
                }
                catch (Exception ex)
                {
                    Log.Save(Log.LogType.File, Log.LogLevel.Error, this, "GetExemplaryReferenceImage error reel = ", ex.ToString());
                    return null;
                }

            }
        }

        /// <summary>
        /// Returns null when no reel is loaded or the lookup throws. The public image methods treat
        /// a null record as an unknown reference id.
        /// </summary>
        private ImageLocData GetReferenceImageData(string refImgId)
        {
            ImageLocData refImage = null;
            lock (this.lockAccessToReelData)
            {
                try
                {
                    refImage = this.reelData.GetReferenceImageData(refImgId);
                }
                catch (Exception ex)
                {
                    Log.Save(Log.LogType.File, Log.LogLevel.Error, this, "GetExemplaryReferenceImage error reel = ", ex.ToString());
                    refImage = null;
                }
            }

            return refImage;
        }

        /// <summary>
        /// Takes no lock itself. GetSampleInspectionInfo locks for its own read. A null at any step
        /// of the chain throws, and the catch turns that into a null result.
        /// </summary>
        private ImageLocData GetSISReferenceImageData(string refImgId)
        {
            ImageLocData refImage = null;
            try
            {
                refImage = GetSampleInspectionInfo().GetSisModuleData().GetReferenceImageData(refImgId);
            }
            catch (Exception ex)
            {
                Log.Save(Log.LogType.File, Log.LogLevel.Error, this, "GetSISReferenceImage error reel = ", ex.ToString());
                refImage = null;
            }

            return refImage;
        }

        /// <summary>
        /// Same chain as GetSISReferenceImageData but through the spectral color module data. Any
        /// null link ends in a logged exception and a null result.
        /// </summary>
        private ImageLocData GetSpectralColorReferenceImageData(string refImgId)
        {
            ImageLocData refImage = null;
            try
            {
                refImage = GetSampleInspectionInfo().GetSpectralColorModuleData().GetReferenceImageData(refImgId);
            }
            catch (Exception ex)
            {
                Log.Save(Log.LogType.File, Log.LogLevel.Error, this, "GetSpectralColorReferenceImage error reel = ", ex.ToString());
                refImage = null;
            }

            return refImage;
        }

        /// <summary>
        /// Returns null when no reel is loaded, because the unchecked access throws and is caught.
        /// </summary>
        public InspectionDefectClassDefinition GetInspectionClassesDef()
        {
            InspectionDefectClassDefinition ret = null;

            lock (this.lockAccessToReelData)
            {
                try
                {
                    ret = this.reelData.GetInspectionClassesDef();
                }
                catch (Exception ex)
                {
                    Log.Save(Log.LogType.File, Log.LogLevel.Error, this, "GetInspectionClassesDef error reel = ", ex.ToString());
                    ret = null;
                }
            }
            return ret;
        }

        /// <summary>
        /// Forwards the class data to the reel under the lock. Failures, including a missing reel,
        /// are only logged and never reported to the caller.
        /// </summary>
        public void CalcDefectLevelClassAssigns(DefectLevelClassData defectClass)
        {
            lock (this.lockAccessToReelData)
            {
                try
                {
                    this.reelData.CalcDefectLevelClassAssigns(defectClass);
                }
                catch (Exception ex)
                {
                    Log.Save(Log.LogType.File, Log.LogLevel.Error, this, "CalcDefectLevelClassAssigns error reel = ", ex.ToString());
                }
            }
        }

        /// <summary>
        /// Returns false when no reel is loaded or the reel call throws.
        /// </summary>
        public bool DefectValuesAvailable()
        {
            bool ret = false;
            
            lock (this.lockAccessToReelData)
            {
                try
                {
                    ret = this.reelData.DefectValuesAvailable();
                }
                catch (Exception ex)
                {
                    Log.Save(Log.LogType.File, Log.LogLevel.Error, this, "DefectValuesAvailable error reel = ", ex.ToString());
                    ret = false;
                }
            }
                        
            return ret;
        }

        /// <summary>
        /// Sets a defect's status in the reel and notifies subscribers only when the reel reports
        /// success.
        /// </summary>
        public bool DefectSetStatus(InspectionModules module, string defId, DefectData.DefectStatusType newStatus, string laneId)
        {
            bool ret = false;

            lock (this.lockAccessToReelData)
            {
                try
                {
                    ret = this.reelData.DefectSetStatus(module, defId, newStatus, laneId);
                    if (ret)
                    {
                        // The event field is null when nobody has subscribed. Handlers run on the
                        // calling thread while the lock is still held. If a handler throws, the
                        // catch below returns false even though the reel already took the new
                        // status.
                        if (this.DefectStatusChangedEvent != null)
                            this.DefectStatusChangedEvent(defId);
                    }
                }
                catch (Exception ex)
                {
                    Log.Save(Log.LogType.File, Log.LogLevel.Error, this, "DefectSetStatus error reel = ", ex.ToString());
                    ret = false;
                }
            }
            return ret;
        }

        /// <summary>
        /// Unlike DefectSetStatus, the lane event fires after any SetLaneStatus call that does not
        /// throw, since that call yields no result to check. A missing reel makes the access throw,
        /// so nothing fires and the error is only logged.
        /// </summary>
        public void SetLaneStatus(string laneId, UseAreaStatusData.LStatus status)
        {
            lock (this.lockAccessToReelData)
            {
                try
                {
                    this.reelData.SetLaneStatus(laneId, status);
                    if (this.LaneDataChangedEvent != null)
                        this.LaneDataChangedEvent(laneId);
                }
                catch (Exception ex)
                {
                    Log.Save(Log.LogType.File, Log.LogLevel.Error, this, "SetLaneStatus error reel = ", ex.ToString());
                }
            }
        }

        /// <summary>
        /// Returns the reel's result for moving the area to start..end, or false when no reel is
        /// loaded or the call throws.
        /// </summary>
        public bool MoveMacuArea(string macuId, double start, double end)
        {
            bool ret = false;
            lock (this.lockAccessToReelData)
            {
                try
                {
                    ret = this.reelData.MoveMacuArea(macuId, start, end);
                }
                catch (Exception ex)
                {
                    Log.Save(Log.LogType.File, Log.LogLevel.Error, this, "MoveMacuArea error reel = ", ex.ToString());
                    ret = false;
                }
            }
            return ret;
        }

        /// <summary>
        /// Returns the reel's result for inserting an area with the given status between pos1 and
        /// pos2, or false on a missing reel or an exception.
        /// </summary>
        public bool InsertMacuArea(MaculatureAreaData.MacuStatus status, double pos1, double pos2)
        {
            bool ret = false;
            lock (this.lockAccessToReelData)
            {
                try
                {
                    ret = this.reelData.InsertMacuArea(status, pos1, pos2);
                }
                catch (Exception ex)
                {
                    Log.Save(Log.LogType.File, Log.LogLevel.Error, this, "InsertMacuArea error reel = ", ex.ToString());
                    ret = false;
                }
            }
            return ret;
        }

        /// <summary>
        /// Returns the reel's result for deleting the area, or false on a missing reel or an
        /// exception.
        /// </summary>
        public bool DeleteMacuArea(string areaId)
        {
            bool ret = false;
            lock (this.lockAccessToReelData)
            {
                try
                {
                    ret = this.reelData.DeleteMacuArea(areaId);
                }
                catch (Exception ex)
                {
                    Log.Save(Log.LogType.File, Log.LogLevel.Error, this, "DeleteMacuArea error reel = ", ex.ToString());
                    ret = false;
                }
            }
            return ret;
        }

        /// <summary>
        /// Returns the reel's result for the given length, or false on a missing reel or an
        /// exception.
        /// </summary>
        public bool InsertStartingCut(double length)
        {
            bool ret = false;
            lock (this.lockAccessToReelData)
            {
                try
                {
                    ret = this.reelData.InsertStartingCut(length);
                }
                catch (Exception ex)
                {
                    Log.Save(Log.LogType.File, Log.LogLevel.Error, this, "InsertStartingCut error reel = ", ex.ToString());
                    ret = false;
                }
            }
            return ret;
        }
        
        /// <summary>
        /// Returns the reel's integer result, and 0 on a missing reel or an exception, so a genuine
        /// 0 looks the same as an error.
        /// </summary>
        public int CutCorrectedPos(double pos)
        {
            int ret = 0;
            lock (this.lockAccessToReelData)
            {
                try
                {
                    ret = this.reelData.CutCorrectedPos(pos);
                }
                catch (Exception ex)
                {
                    Log.Save(Log.LogType.File, Log.LogLevel.Error, this, "CutCorrectedPos error reel = ", ex.ToString());
                    ret = 0;
                }
            }
            return ret;
        }

        /// <summary>
        /// Returns the reel's offset, or 0 on a missing reel or an exception.
        /// </summary>
        public double ReelOffset()
        {
            double ret = 0;
            lock (this.lockAccessToReelData)
            {
                try
                {
                    ret = this.reelData.ReelOffset();
                }
                catch (Exception ex)
                {
                    Log.Save(Log.LogType.File, Log.LogLevel.Error, this, "ReelOffset error reel = ", ex.ToString());
                    ret = 0;
                }
            }
            return ret;
        }

        /// <summary>
        /// Both outputs start at 0, so with no reel loaded the caller sees 0 and 0 together with
        /// false. Otherwise the outputs are whatever the reel's GetPosAdaptedToFormat wrote.
        /// </summary>
        public bool GetPosAdaptedToFormat(double startPos, double endPos, ReelData.PosInFormatMode adaptStart, bool adaptToFormatLength, out double adaptStartPos, out double adaptEndPos)
        {
            adaptStartPos = adaptEndPos = 0;
            bool ret = false;
            lock (this.lockAccessToReelData)
            {
                try
                {
                    ret = this.reelData.GetPosAdaptedToFormat(startPos, endPos, adaptStart, adaptToFormatLength, out adaptStartPos, out adaptEndPos);
                }
                catch (Exception ex)
                {
                    Log.Save(Log.LogType.File, Log.LogLevel.Error, this, "GetPosAdaptedToFormat error reel = ", ex.ToString());
                    ret = false;
                }
            }
            return ret;
        }

        /// <summary>
        /// Returns the reel's areas filtered by the given status, or null on a missing reel or an
        /// exception.
        /// </summary>
        public Dictionary<string, MaculatureAreaData> Maculature(MaculatureAreaData.MacuStatus status)
        {
            Dictionary<string, MaculatureAreaData> macus = null;
            lock (this.lockAccessToReelData)
            {
                try
                {
                    macus = this.reelData.Maculature(status);
                }
                catch (Exception ex)
                {
                    Log.Save(Log.LogType.File, Log.LogLevel.Error, this, "Maculature error reel = ", ex.ToString());
                    macus = null;
                }
            }
            return macus;
        }

        /// <summary>
        /// Overload that passes separate X and Y part counts to the reel. It returns false on a
        /// missing reel or an exception.
        /// </summary>
        public bool AddWinderUseAreaDef(uint nbXParts, uint nbYParts)
        {
            bool ret = false;
            lock (this.lockAccessToReelData)
            {
                try
                {
                    ret = this.reelData.AddWinderUseAreaDef(nbXParts, nbYParts);
                }
                catch (Exception ex)
                {
                    Log.Save(Log.LogType.File, Log.LogLevel.Error, this, "AddWinderUseAreaDef error reel = ", ex.ToString());
                    ret = false;
                }
            }

            return ret;
        }
        
        /// <summary>
        /// Overload that passes only a Y count to the reel's single-argument AddWinderUseAreaDef.
        /// </summary>
        public bool AddWinderUseAreaDef(uint nbYUses)
        {
            bool ret = false;
            lock (this.lockAccessToReelData)
            {
                try
                {
                    ret = this.reelData.AddWinderUseAreaDef(nbYUses);
                }
                catch (Exception ex)
                {
                    Log.Save(Log.LogType.File, Log.LogLevel.Error, this, "AddWinderUseAreaDef error reel = ", ex.ToString());
                    ret = false;
                }
            }

            return ret;
        }

        /// <summary>
        /// Unlike DefectSetStatus, this raises no event on success. It returns false on a missing
        /// reel or an exception.
        /// </summary>
        public bool DefectSetWinderStatus(string GroupId, string defId, DefectData.DefectWinderStatusType type, string laneId, string useAreaId)
        {
            bool ret = false;

            lock (this.lockAccessToReelData)
            {
                try
                {
                    ret = this.reelData.DefectSetWinderStatus(GroupId, defId, type, laneId, useAreaId);
                }
                catch (Exception ex)
                {
                    Log.Save(Log.LogType.File, Log.LogLevel.Error, this, "DefectSetWinderStatus error reel = ", ex.ToString());
                    ret = false;
                }
            }
            return ret;
        }

        /// <summary>
        /// Returns null when no reel is loaded or the call throws.
        /// </summary>
        public UseAreasData GetWinderUseAreaDef()
        {
            UseAreasData useAreaDefinition = null;

            lock (this.lockAccessToReelData)
            {
                try
                {
                    useAreaDefinition = this.reelData.GetWinderUseAreaDef();
                }
                catch (Exception ex)
                {
                    Log.Save(Log.LogType.File, Log.LogLevel.Error, this, "GetWinderUseAreaDef error reel = ", ex.ToString());
                    useAreaDefinition = null;
                }
            }

            return useAreaDefinition;
        }

        /// <summary>
        /// Returns 0 when no reel is loaded or the call throws.
        /// </summary>
        public double GetDistToFirstValidPos()
        {
            Double firstValidPos = 0;

            lock (this.lockAccessToReelData)
            {
                try
                {
                    firstValidPos = this.reelData.GetDistToFirstValidPos();
                }
                catch (Exception ex)
                {
                    Log.Save(Log.LogType.File, Log.LogLevel.Error, this, "GetDistToFirstValidPos error reel = ", ex.ToString());
                    firstValidPos = 0;
                }
            }

            return firstValidPos;
        }

        /// <summary>
        /// Returns the reel's statistics, or null on a missing reel or an exception.
        /// </summary>
        public ReelStatistics GetReelStatistics()
        {
            ReelStatistics reelStats = null;

            lock (this.lockAccessToReelData)
            {
                try
                {
                    reelStats = this.reelData.GetStatistics();
                }
                catch (Exception ex)
                {
                    Log.Save(Log.LogType.File, Log.LogLevel.Error, this, "GetReelStatistics error reel = ", ex.ToString());
                    reelStats = null;
                }
            }

            return reelStats;
        }

        /// <summary>
        /// Shared entry point for the Is...DataAvailable checks and the SIS and spectral reference
        /// lookups. It returns null when no reel is loaded.
        /// </summary>
        public SampleInspectionData GetSampleInspectionInfo()
        {
            SampleInspectionData sampleInspData = null;

            lock (this.lockAccessToReelData)
            {
                try
                {
                    sampleInspData = this.reelData.GetSampleInspectionInfo();
                }
                catch (Exception ex)
                {
                    Log.Save(Log.LogType.File, Log.LogLevel.Error, this, "GetSampleInspectionInfo error reel = ", ex.ToString());
                    sampleInspData = null;
                }
            }

            return sampleInspData;
        }

        /// <summary>
        /// Returns null on a missing reel or an exception.
        /// </summary>
        public List<InspectionParamGeometries> GetInspectionParams()
        {
            List<InspectionParamGeometries> inpParams = null;

            lock (this.lockAccessToReelData)
            {
                try
                {
                    inpParams = this.reelData.GetInspectionParams();
                }
                catch (Exception ex)
                {
                    Log.Save(Log.LogType.File, Log.LogLevel.Error, this, "GetInspectionParams error reel = ", ex.ToString());
                    inpParams = null;
                }
            }

            return inpParams;
        }

        /// <summary>
        /// Returns null on a missing reel or an exception.
        /// </summary>
        public Dictionary<String, List<DefectAreaData>> GetDefectAreasPerLane()
        {
            Dictionary<String, List<DefectAreaData>> defectAreas = null;

            lock (this.lockAccessToReelData)
            {
                try
                {
                    defectAreas = this.reelData.GetDefectAreasPerLane();
                }
                catch (Exception ex)
                {
                    Log.Save(Log.LogType.File, Log.LogLevel.Error, this, "GetDefectAreasPerLane error reel = ", ex.ToString());
                    defectAreas = null;
                }
            }

            return defectAreas;
        }

        /// <summary>
        /// Returns null on a missing reel or an exception.
        /// </summary>
        public MarkersClassDefinition GetMarkersClassesDef()
        {
            MarkersClassDefinition ret = null;

            lock (this.lockAccessToReelData)
            {
                try
                {
                    ret = this.reelData.GetMarkerClassesDef();
                }
                catch (Exception ex)
                {
                    Log.Save(Log.LogType.File, Log.LogLevel.Error, this, "GetMarkersClassesDef error reel = ", ex.ToString());
                    ret = null;
                }
            }
            return ret;
        }

        /// <summary>
        /// Returns null on a missing reel or an exception.
        /// </summary>
        public List<SyncMarkerData> GetMarkers()
        {
            List<SyncMarkerData> ret = null;

            lock (this.lockAccessToReelData)
            {
                try
                {
                    ret = this.reelData.GetMarkers();
                }
                catch (Exception ex)
                {
                    Log.Save(Log.LogType.File, Log.LogLevel.Error, this, "GetMarkers error reel = ", ex.ToString());
                    ret = null;
                }
            }

            return ret;
        }

        /// <summary>
        /// Builds a per-class [min, max] of the defects' CurrentValue across all lanes. Lanes and
        /// each lane's defects are fetched by separate locked calls, so the reel can change between
        /// them. Example: values 3, -20000 and 15000 for one class give [-20000, 15000], which
        /// clamping turns into [-10000, 10000].
        /// </summary>
        public Dictionary<string, double[]> GetDefectMinMaxValues()
        {
            Dictionary<string, double[]> minmaxVal = new Dictionary<string, double[]>();
            
            try
            {
                Dictionary<string, LaneDefData> lanes = GetReelLanes();
                if (lanes != null)
                {
                    foreach (String l in lanes.Keys)
                    {
                        var defects = GetDefectsByLane(l);
                        if (defects != null)
                        {
                            foreach (DefectGroupDataByUseArea defgrp in defects.Values)
                            {
                                foreach (DefectData defdata in defgrp.DefectsList)
                                {
                                    // The first value seen for a class seeds both bounds, so a
                                    // class with a single value 7 ends as [7, 7].
                                    if (!minmaxVal.ContainsKey(defdata.ClassInfo.ClassName))
                                    {
                                        minmaxVal.Add(defdata.ClassInfo.ClassName, new double[2] { defdata.ClassInfo.CurrentValue, defdata.ClassInfo.CurrentValue });
                                    }
                                    minmaxVal[defdata.ClassInfo.ClassName][0] = Math.Min(minmaxVal[defdata.ClassInfo.ClassName][0], defdata.ClassInfo.CurrentValue);
                                    minmaxVal[defdata.ClassInfo.ClassName][1] = Math.Max(minmaxVal[defdata.ClassInfo.ClassName][1], defdata.ClassInfo.CurrentValue);
                                }
                            }
                            // Clamping runs after every lane that returned defects, across all
                            // classes gathered so far. Values are only added in such lanes, so the
                            // final bounds always lie within -10000..10000.
                            foreach (String id in minmaxVal.Keys)
                            {
                                if (minmaxVal[id][1] > 10000)
                                {
                                    minmaxVal[id][1] = 10000;
                                }
                                if (minmaxVal[id][0] < -10000)
                                {
                                    minmaxVal[id][0] = -10000;
                                }
                            }
                        }
                    }
                }

                    // With no reel, no lanes or no defects this returns an empty dictionary. Only
                    // an exception, such as a defect without ClassInfo, yields null.
                    return minmaxVal;
            }
            catch (Exception ex)
            {
                Log.Save(Log.LogType.File, Log.LogLevel.Error, this, "GetReelStatistics error reel = ", ex.ToString());                
                return null;
            }
        }

        /// <summary>
        /// True only for a non-null, non-empty exemplary id. No id comes back when no reel is
        /// loaded.
        /// </summary>
        public bool IsReelReferenceImageAvailable()
        {
            String refId = GetExemplaryReferenceImageId();

            return refId != null && refId != "";
        }

        /// <summary>
        /// Resolves the reel's exemplary reference id and hands it to GetReferenceBitmap. The id
        /// may be null here when no reel is loaded.
        /// </summary>
        public BitmapSource GetExemplaryReferenceBitmap(Boolean turnLeft)
        {
            String refId = GetExemplaryReferenceImageId();

            return GetReferenceBitmap(refId, turnLeft);
        }

        /// <summary>
        /// When the reel knows the id, this crops the reference image to its format intersection
        /// part. Otherwise it loads through GetBitmap using the id itself. null comes back only
        /// after a logged exception.
        /// </summary>
        public BitmapSource GetReferenceBitmap(String refImgId, Boolean turnLeft)
        {
            lock (this.lockAccessToReelData)
            {
                try
                {
                    var refImg = this.GetReferenceImageData(refImgId);
                    if (refImg != null)
                    {
                        // Crops to the part of the reference image that intersects the format.
                        var part = refImg.FormatImgIntersectPart();
                        return GetReferenceBitmapPart(refImgId, refImg.Name, part, turnLeft);
                    }
                    else
                    {
                        // No reference record was found, so the id string is passed on as the
                        // image name.
                        return GetBitmap(refImgId, turnLeft);
                    }
                }
                catch (Exception ex)
                {
                    Log.Save(Log.LogType.File, Log.LogLevel.Error, this, ex.ToString());
                }
            }
            return null;
        }

        /// <summary>
        /// Same lookup as GetReferenceBitmap, but the cropped part goes through the scaling loader
        /// at destWidth by destHeight.
        /// </summary>
        public BitmapSource GetScaledReferenceBitmap(String refImgId, Boolean turnLeft, int destWidth, int destHeight)
        {
            lock (this.lockAccessToReelData)
            {
                try
                {
                    var refImg = this.GetReferenceImageData(refImgId);                    
                    if (refImg != null)
                    {
                        var part = refImg.FormatImgIntersectPart();
                        return GetScaledReferenceBitmapPart(refImgId, refImg.Name, part, turnLeft, destWidth, destHeight);
                    }
                    else
                    {
                        // The fallback does not use destWidth or destHeight and loads the image at
                        // whatever size GetBitmap produces.
                        return GetBitmap(refImgId, turnLeft);
                    }
                }
                catch (Exception ex)
                {
                    Log.Save(Log.LogType.File, Log.LogLevel.Error, this, ex.ToString());
                }
                return null;
            }
        }
        
        /// <summary>
        /// Passes the name and the prepared part straight to GetBitmapPart without turning. It
        /// returns null only after a logged exception.
        /// </summary>
        public System.Windows.Media.Imaging.BitmapImage GetDefectBitmapPartVis(String name, PartVisInfo defectPart)
        {
            lock (this.lockAccessToReelData)
            {
                try
                {
                    return this.GetBitmapPart(name, false, defectPart);                    
                }
                catch (Exception ex)
                {
                    Log.Save(Log.LogType.File, Log.LogLevel.Error, this, ex.ToString());
                }
                return null;
            }
        }

        /// <summary>
        /// Clips the given area from the defect's own image. It returns null for a null defect, a
        /// defect without ImageInfo, or an exception.
        /// </summary>
        public BitmapImage GetDefectBitmapArea(DefectData defect, Rect area)
        {
            BitmapImage bitmap = null;
            lock (this.lockAccessToReelData)
            {
                try
                {
                    if (defect != null)
                    {
                        if (defect.ImageInfo != null)
                        {
                            // first clip the part from the defective image image
                            var visInfo = defect.Visual(area);
                            return GetBitmapPart(defect.ImageInfo.Name, false, visInfo);
                        }
                        else
                        {
                            bitmap = null;
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.Save(Log.LogType.File, Log.LogLevel.Error, this, ex.ToString());
                    bitmap = null;
                }
            }

            return bitmap;
        }

        /// <summary>
        /// Returns the defect clip as GetDefectBitmapArea does and also crops the matching region
        /// of its reference image into refImage. refImage stays null when the reel has no record
        /// for RefImgId or visInfo is null, while the defect bitmap is still returned.
        /// </summary>
        public BitmapImage GetDefectBitmapAreaWithRef(DefectData defect, Rect area, out BitmapSource refImage)
        {
            refImage = null;
            lock (this.lockAccessToReelData)
            {
                try
                {
                    if (defect != null)
                    {
                        if (defect.ImageInfo != null)
                        {
                            // first clip the part from the defective image image
                            var visInfo = defect.Visual(area);
                            BitmapImage bitmap = GetBitmapPart(defect.ImageInfo.Name, false, visInfo);

                            // now clip the reference part from the ref image image
                            var refImageLoc = this.GetReferenceImageData(defect.ImageInfo.RefImgId);
                            if (refImageLoc != null && visInfo != null)
                            {
                                Rect clipVisInfo; 
                                // For a turned direction the clip rectangle is first rotated right
                                // within the area's width and height, so it lines up with the
                                // unturned reference image.
                                if (visInfo.DirectionTurned) {
                                    clipVisInfo = RotateClip(visInfo.ImgClipCoords, RotateClipDirection.right, 
                                        area.Width, area.Height);
                                }
                                else {
                                    clipVisInfo = visInfo.ImgClipCoords;                       
                                }
                                // Rect is a struct, so Offset shifts this local copy from
                                // area-relative to image coordinates. Example: clip (10, 5, 20×30)
                                // with the area at (100, 200) becomes (110, 205, 20×30).
                                clipVisInfo.Offset(area.Left, area.Top);
                                // Intersects the shifted clip with the reference image record to
                                // get the part to load.
                                var refPart = refImageLoc.ImgIntersectPart(clipVisInfo);
                                refImage = GetReferenceBitmapPart(defect.ImageInfo.RefImgId, refImageLoc.Name, refPart, false);
                            }

                            return bitmap;
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.Save(Log.LogType.File, Log.LogLevel.Error, this, ex.ToString());
                }
            }

            return null;
        }

        /// <summary>
        /// For a SIS measure, the reference comes from the SIS module's record cropped to its
        /// format intersection, and the measure bitmap comes from the measure's own clip data.
        /// Either can be null on its own, and refImage is set even when bitmap ends up null.
        /// </summary>
        public BitmapSource GetSISDefectBitmapAreaWithRef(SisMeasureData measure, out BitmapSource refImage)
        {
            refImage = null;
            BitmapSource bitmap = null;

            lock (this.lockAccessToReelData)
            {
                try
                {
                    if (measure != null)
                    {
                        var refImgId = measure.GetRefImgId();
                        var refImg = this.GetSISReferenceImageData(refImgId);
                        if (refImg != null)
                        {
                            // The reference is cropped to the record's whole format intersection,
                            // not to the measure's clip.
                            refImage = GetReferenceBitmapPart(refImgId, refImg.Name, refImg.FormatImgIntersectPart(), false);
                        }

                        // ImageInfo() is called once here and its result reused for both the name
                        // and the part.
                        ImageClipData clpData = measure.ImageInfo();
                        if (clpData != null)
                        {
                            // first clip the part from the defective SIS image
                            bitmap = GetBitmapPart(clpData.Name, false, clpData.FormatImgIntersectPart());
                        }
                        return bitmap;

                    }
                    else
                    {
                        // A null measure is logged and yields null, with refImage left null.
                        SyraTro.Logging.Log.Save(Log.LogType.File, Log.LogLevel.Error, this, "measure from " + this.GetType() + ": ", "measure is null: " + this.GetType());
                        bitmap = null;
                    }
                }
                catch (Exception ex)
                {
                    Log.Save(Log.LogType.File, Log.LogLevel.Error, this, this.GetType() + ": ", ex.ToString());
                    bitmap = null;
                }
            }
            return bitmap;
        }

        /// <summary>
        /// Spectral color variant. Both images are loaded whole rather than clipped. refImage and
        /// bitmap are each null independently when their record or clip data is missing.
        /// </summary>
        public BitmapSource GetSpectralColorDefectBitmapAreaWithRef(SpectralColorMeasureData measure, out BitmapSource refImage)
        {
            refImage = null;
            BitmapSource bitmap = null;

            lock (this.lockAccessToReelData)
            {
                try
                {
                    if (measure != null)
                    {
                        var refImgId = measure.RefImgId;
                        var refImg = this.GetSpectralColorReferenceImageData(refImgId);
                        if (refImg != null)
                        {
                            // The record's Name is passed as the id to GetReferenceBitmap. That
                            // method looks it up among the reel's reference records and falls back
                            // to GetBitmap with that name when nothing matches.
                            refImage = GetReferenceBitmap(refImg.Name, false);
                        }

                        ImageClipData clpData = measure.ImageInfo();
                        // The measure image is loaded whole through GetBitmap using the clip
                        // data's name.
                        if (clpData != null)
                        {
                            // first clip the part from the defective SpectralColor image
                            bitmap = GetBitmap(clpData.Name, false);
                        }
                        return bitmap;
                    }
                    else
                    {
                        SyraTro.Logging.Log.Save(Log.LogType.File, Log.LogLevel.Error, this, "measure from " + this.GetType() + ": ", "measure is null: " + this.GetType());
                        bitmap = null;
                    }
                }
                catch (Exception ex)
                {
                    Log.Save(Log.LogType.File, Log.LogLevel.Error, this, this.GetType() + ": ", ex.ToString());
                    bitmap = null;
                }
            }
            return bitmap;
        }

        /// <summary>
        /// Returns the reference image's raw pixels. Unlike GetReferenceBitmap, an id the reel does
        /// not know gives null rather than a fallback load by name.
        /// </summary>
        public byte[] GetReferenceImgPixelArray(String refImgId)
        {
            lock (this.lockAccessToReelData)
            {
                try
                {
                    var refImg = this.GetReferenceImageData(refImgId);
                    if (refImg != null)
                    {
                        return GetReferencePixelArray(refImgId, refImg.Name);
                    }
                }
                catch (Exception ex)
                {
                    Log.Save(Log.LogType.File, Log.LogLevel.Error, this, ex.ToString());
                }
            }
            return null;
        }

        /// <summary>
        /// Loads an image's pixels capped at DefPixArrayMaxImgWidth (4096) and discards the width
        /// and height the loader reports.
        /// </summary>
        public byte[] GetDefectImgPixelArray(String imgSrc)
        {
            lock (this.lockAccessToReelData)
            {
                try
                {
                    int width, heigth;
                    return GetDefectPixelArray(imgSrc, out width, out heigth, DefPixArrayMaxImgWidth);
                }
                catch (Exception ex)
                {
                    Log.Save(Log.LogType.File, Log.LogLevel.Error, this, ex.ToString());
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the defect image's pixels capped at maxImageWidth. refImage receives the
        /// matching reference part scaled to exactly the width and height the defect load reported,
        /// so both arrays share the same dimensions.
        /// </summary>
        public byte[] GetDefectPixelArrayWithRef(DefectData defect, out byte[] refImage, int maxImageWidth)
        {
            refImage = null;
            lock (this.lockAccessToReelData)
            {
                try
                {
                    if (defect != null)
                    {
                        if (defect.ImageInfo != null)
                        {
                            // first clip the part from the defective image image
                            int width = 0, height = 0;
                            // Uses the defect's format visual with no area argument. Unlike
                            // GetDefectBitmapAreaWithRef, the clip coordinates are used without
                            // rotation or offset.
                            PartVisInfo visInfo = defect.FormatVisual();
                            // width and height are outputs of this load and set the target size of
                            // the reference scaling below, so the defect must be loaded first.
                            byte[] defectPixArray = GetDefectPixelArray(defect.ImageInfo.Name, out width, out height, maxImageWidth);

                            // now clip the reference part from the ref image image
                            var refImageLoc = this.GetReferenceImageData(defect.ImageInfo.RefImgId);
                            if (refImageLoc != null && visInfo != null)
                            {
                                var refPart = refImageLoc.ImgIntersectPart(visInfo.ImgClipCoords);
                                // Scales the reference part to the defect's dimensions. refImage
                                // stays null when the reel has no record for RefImgId or visInfo
                                // is null.
                                refImage = GetScaledReferencePixelArray(defect.ImageInfo.RefImgId, refImageLoc.Name, refPart, width, height);
                            }

                            return defectPixArray;
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.Save(Log.LogType.File, Log.LogLevel.Error, this, ex.ToString());
                }
            }

            return null;
        }

        /// <summary>
        /// SIS variant of GetDefectPixelArrayWithRef. The measure image sets the width and height,
        /// and the SIS reference record's whole format intersection is scaled to match them.
        /// </summary>
        public byte[] GetSISPixelArrayWithRef(SisMeasureData measure, out byte[] refImage, int maxImageWidth)
        {
            refImage = null;
            lock (this.lockAccessToReelData)
            {
                try
                {
                    if (measure != null)
                    {                        
                        if (measure.ImageInfo() != null)
                        {
                            int width = 0, height = 0;
                            // first clip the part from the defective SIS image
                            var clpData = measure.ImageInfo();
                            // The part is only checked for null below and is not used to clip the
                            // defect pixels.
                            var defectPart = clpData.FormatImgIntersectPart();
                            byte[] defectPixArray = GetDefectPixelArray(clpData.Name, out width, out height, maxImageWidth);

                            // now clip the reference part from the ref image image
                            measure.GetRefImgId();
                            // The reference lookup below uses clpData.RefImgId, not the value of
                            // this call.
                            var refImageLoc = this.GetSISReferenceImageData(clpData.RefImgId);
                            if (refImageLoc != null && defectPart != null)
                            {
                                // The whole format intersection of the reference is scaled, not a
                                // region matching the measure's clip.
                                var refPart = refImageLoc.FormatImgIntersectPart();
                                refImage = GetScaledReferencePixelArray(clpData.RefImgId, refImageLoc.Name, refPart, width, height);
                            }
                            return defectPixArray;
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.Save(Log.LogType.File, Log.LogLevel.Error, this, this.GetType() + ": ", ex.ToString());
                }
            }

            return null;
        }

        /// <summary>
        /// Spectral color variant. The reference comes from the spectral module record named by
        /// measure.RefImgId and is loaded before the defect image. The defect image is capped at
        /// maxImageWidth.
        /// </summary>
        public byte[] GetSpectralColorPixelArrayWithRef(SpectralColorMeasureData measure, out byte[] refImage, int maxImageWidth)
        {
            refImage = null;
            lock (this.lockAccessToReelData)
            {
                try
                {
                    if (measure != null)
                    {
                        if (measure.ImageInfo() != null)
                        {
                            var clpData = measure.ImageInfo();
                            var refImageLoc = this.GetSpectralColorReferenceImageData(measure.RefImgId);
                            if (refImageLoc != null)
                            {
                                // Loaded through GetDefectImgPixelArray, so its width is capped at
                                // 4096 and it is not scaled to the defect image's dimensions.
                                refImage = GetDefectImgPixelArray(refImageLoc.Name);
                            }

                            int width = 0, height = 0;
                            
                            // clip the part from the defective SpectralColor image
                            byte[] defectPixArray = GetDefectPixelArray(clpData.Name, out width, out height, maxImageWidth);

                            return defectPixArray;
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.Save(Log.LogType.File, Log.LogLevel.Error, this, this.GetType() + ": ", ex.ToString());
                }
            }

            return null;
        }
    }
}
