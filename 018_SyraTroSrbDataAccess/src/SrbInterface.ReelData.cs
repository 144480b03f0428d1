/*
 * Handles callbacks from the lanlador host about the current reel; the data-bearing ones read
 * through the shared dataAccess object and do little unless its reel access is valid. The
 * defect-table query gathers defect groups plus barcode, spectral colour, ICM, SIS and RLM
 * measures. It builds one record row per requested key found in any of them, fills each row
 * through a per-source init helper, and then answers the table port with either the record or an
 * error. The display getter packs reel identity, length, grade, format size, lanes and status
 * ranges into a one-row record and may start a snapshot query. The trigger handler opens the
 * current reel either by a snapshot query or by starting the reel open process with the stored
 * order and reel IDs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;

using Microsoft.Win32;

using SyraTro.Misc;

using SyraTro.Data.Query;

using SyraTro.Reel;

using SyraTro.Logging;

namespace SyraTro.SrbDataAccess
{
    partial class SrbInterface : lanlador.ToolComp
    {
        /// <summary>
        /// Builds the defect-table answer for the requested item keys and the given field layout.
        /// Each key may carry a suffix after a single '@'; the part before it is looked up, and the
        /// part after is passed on only to the defect-group helper. The host gets one reply per
        /// call: QueryValueResult with the record when every row helper succeeded, otherwise error.
        /// If access is invalid, itemList or fields is null, or no source holds data, the empty
        /// record is sent as a success.
        /// </summary>
        public void QATableDefectData_onQueryValue(lanlador.IfTable tablePort, lanlador.PfRep pfr, lanlador.Mstr itemList, lanlador.Rcrddscr fields)
        {
            Write2Console("QATableDefectData_onQueryValue");
            // Null inputs are logged as a count of 0 so the log line itself cannot throw.
            Write2Console("-> Field Count: " + (fields != null ? fields.size().ToString() : "0") + " Request # Items: " + (itemList != null ? itemList.size().ToString() : "0"));

            // Starts as an empty record so an early exit still has something to send and to size
            // in the final log line.
            lanlador.Mrcrd rcrd = new lanlador.Mrcrd();
            // Stays true unless a row helper reports failure or an exception is caught; it alone
            // decides between a result reply and an error reply.
            bool faultFree = true;
            try
            {
                if (this.dataAccess != null && this.dataAccess.IsReelAccessValid())
                {
                    if (itemList != null)
                    {
                        if (fields != null)
                        {
                            Dictionary<string, DefectGroupData> defGroupData = this.dataAccess.GetAllDefects();

                            InspectionDefectClassDefinition inspDefClassDef = this.dataAccess.GetInspectionClassesDef();

                            SampleInspectionData sampInspData = this.dataAccess.GetSampleInspectionInfo();

                            // Each measure dictionary stays null when the sample inspection data
                            // or its module is absent, so every later lookup checks for null
                            // first.
                            Dictionary<string, BarcodeMeasureData> bcModGrades = null;
                            Dictionary<string, SpectralColorMeasureData> spectralColorModGrades = null;
                            Dictionary<string, IcmMeasureData> icmModGrades = null;
                            Dictionary<string, SisMeasureData> sisModGrades = null;
                            Dictionary<string, RlmMeasureData> rlmModGrades = null;
                            if (sampInspData != null)
                            {
                                if (sampInspData.GetBarcodeModuleData() != null)
                                    bcModGrades = sampInspData.GetBarcodeModuleData().GetMeasures();

                                if (sampInspData.GetSpectralColorModuleData() != null)
                                    spectralColorModGrades = sampInspData.GetSpectralColorModuleData().GetMeasures();
                                
                                if(sampInspData.GetIcmModuleData() != null)
                                    icmModGrades = sampInspData.GetIcmModuleData().GetMeasures();

                                if(sampInspData.GetSisModuleData() != null)
                                    sisModGrades = sampInspData.GetSisModuleData().GetMeasures();

                                if(sampInspData.GetRlmModuleData() != null)
                                    rlmModGrades = sampInspData.GetRlmModuleData().GetMeasures();
                            }

                            // Row building is skipped when no source has any entry, which leaves
                            // the empty record as the reply.
                            if ((defGroupData != null && defGroupData.Any()) ||
                                (bcModGrades != null && bcModGrades.Any()) ||
                                (spectralColorModGrades != null && spectralColorModGrades.Any()) ||
                                (icmModGrades != null && icmModGrades.Any()) ||
                                (sisModGrades != null && sisModGrades.Any()) ||
                                (rlmModGrades != null && rlmModGrades.Any()))
                            {
                                // The record is sized to one row per matched item; the matched
                                // items are written at rows 0..n-1.
                                uint nrInspSOI = 0;
                                // Maps each accepted lookup key to its '@' suffix and drops
                                // duplicate keys. A key requested twice, even with different
                                // suffixes, yields one row and keeps the suffix of its first
                                // occurrence.
                                Dictionary <string, string> modifiedItemList = new Dictionary<string, string>();
                                for (uint itemIndex = 0; itemIndex < itemList.size(); itemIndex++)
                                {
                                    string key = itemList.get(itemIndex);
                                    string modKey = key;
                                    string addSoi = "";
                                    // Only a key with exactly one '@' is split: 'A@B' gives lookup
                                    // key 'A' and suffix 'B'. A key like 'A@B@C' splits into three
                                    // parts, so it is kept whole with an empty suffix.
                                    if (key.Contains('@'))
                                    {                                       
                                        string[] keyItems = key.Split(new char[] { '@' });
                                        if (keyItems != null && keyItems.Length == 2)
                                        {
                                            modKey = keyItems[0];
                                            addSoi = keyItems[1];
                                        }
                                    }

                                    if (!modifiedItemList.ContainsKey(modKey))
                                    {
                                        // A key counts only if some source holds it; unknown keys
                                        // are dropped without a row. This keeps nrInspSOI equal to
                                        // the number of entries in modifiedItemList.
                                        if ((defGroupData != null && defGroupData.ContainsKey(modKey)) ||
                                            (bcModGrades != null && bcModGrades.ContainsKey(modKey)) ||
                                            (spectralColorModGrades != null && spectralColorModGrades.ContainsKey(modKey)) ||
                                            (icmModGrades != null && icmModGrades.ContainsKey(modKey)) ||
                                            (sisModGrades != null && sisModGrades.ContainsKey(modKey)) ||
                                            (rlmModGrades != null && rlmModGrades.ContainsKey(modKey)))
                                        {
                                            modifiedItemList.Add(modKey, addSoi);
                                            nrInspSOI += 1;
                                        }
                                    }
                                }

                                uint resultIndex = 0;

                                // Built only after counting because the row count must be known up
                                // front. The count may be 0 when sources hold data but none of the
                                // requested keys matched.
                                rcrd = new lanlador.Mrcrd(fields, nrInspSOI);

                                Write2Console("Initialized Result Data Array with Size: " + nrInspSOI.ToString());

                                // Each key is served by the first source that contains it, in the
                                // fixed order defect groups, barcode, spectral colour, ICM, SIS,
                                // RLM. A key present in several sources is filled from the
                                // earliest only.
                                foreach (var entry in modifiedItemList)
                                {
                                    string reqColKey = entry.Key;
                                    // Reset per row so the flag reflects only the current row's
                                    // helper.
                                    faultFree = true;
                                    if (defGroupData != null && defGroupData.ContainsKey(reqColKey))
                                    {
                                        // Only defect groups also receive the inspection class
                                        // definition and the '@' suffix.
                                        faultFree = initM100ResponseData(fields, defGroupData[reqColKey], 
                                            inspDefClassDef, this.dataAccess.GetFormatInfo(), 
                                            reqColKey, entry.Value, rcrd, resultIndex);
                                    }
                                    else if(bcModGrades != null && bcModGrades.ContainsKey(reqColKey))
                                    {                                        
                                        faultFree = initBcResponseData(fields, bcModGrades[reqColKey], 
                                            this.dataAccess.GetFormatInfo(), 
                                            reqColKey, rcrd, resultIndex);
                                    }
                                    else if (spectralColorModGrades != null && spectralColorModGrades.ContainsKey(reqColKey))
                                    {
                                        faultFree = initSpectralColorResponseData(fields, spectralColorModGrades[reqColKey], 
                                            this.dataAccess.GetFormatInfo(), 
                                            reqColKey, rcrd, resultIndex);
                                    }
                                    else if (icmModGrades != null && icmModGrades.ContainsKey(reqColKey))
                                    {
                                        faultFree = initIcmResponseData(fields, icmModGrades[reqColKey],
                                            this.dataAccess.GetFormatInfo(), 
                                            reqColKey, rcrd, resultIndex);
                                    }
                                    else if (sisModGrades != null && sisModGrades.ContainsKey(reqColKey))
                                    {
                                        faultFree = initSisResponseData(fields, sisModGrades[reqColKey],
                                            this.dataAccess.GetFormatInfo(), 
                                            reqColKey, rcrd, resultIndex);
                                    }
                                    else if (rlmModGrades != null && rlmModGrades.ContainsKey(reqColKey))
                                    {
                                        faultFree = initRlmResponseData(fields, rlmModGrades[reqColKey], 
                                            this.dataAccess.GetFormatInfo(), 
                                            reqColKey, rcrd, resultIndex);
                                    }

                                    // The first failing row stops the loop. Later rows stay
                                    // unfilled, and the whole reply becomes an error.
                                    if (!faultFree)
                                        break;

                                    resultIndex += 1;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception, whether from a helper or from dataAccess, discards the partly
                // filled rows and forces the error reply.
                rcrd = new lanlador.Mrcrd(); //empty response
                faultFree = false;
                Write2Console("Exception: " + ex.ToString());
                Log.Save(Log.LogType.DETAILSONLY, Log.LogLevel.DEBUG, this, "QATableDefectData_onQueryValue", ex.ToString());
            }

            // Exactly one of the two port calls is made per query.
            if (faultFree)
            {
                tablePort.QueryValueResult(pfr, rcrd);
            }
            else
            {
                tablePort.error(pfr);
            }
            // rcrd is never null here, since every path assigns a constructed record.
            Write2Console("Response success = " + faultFree.ToString() + " with size: " + rcrd.size().ToString());
        }

        /// <summary>
        /// Returns a fixed identifier string and reads no reel data.
        /// </summary>
        public string QADisplayReelData_getInfo(lanlador.IfDisplay iact)
        {
            Write2Console("QADisplayReelData_getInfo");
            return "i821";
        }

        /// <summary>
        /// Builds a single-row record describing the current reel, or returns the empty record when
        /// access is invalid or an exception occurs. Lanes and inspection status ranges are first
        /// packed into nested records, which are then stored in that row. The call also runs a
        /// snapshot query while newReelDataFromSnapshot is false, so polling this getter has that
        /// side effect.
        /// </summary>
        public lanlador.Mrcrd QADisplayReelData_getValue(lanlador.IfDisplay iact)
        {
            Write2Console("QADisplayReelData_getValue");

            //Formats
            lanlador.Rcrddscr infoFields_ID = new lanlador.Rcrddscr(string.Join(";",
                "REEL_ID", "PROD_ORD_ID", "REEL_DATA_SOURCE", "FIRST_LOCATION",
                "LAST_LOCATION", "REEL_LENGTH", "GRADE", "STATUS"));
            // Layouts of the nested records that are stored in the main row.
            lanlador.Rcrddscr infoFields_StatusPos = new lanlador.Rcrddscr("STATUS_NAME;STATUS_POS");
            lanlador.Rcrddscr Insp_InfoFields_Lane = new lanlador.Rcrddscr("LANE_NO;LANE_POS;CAM_ON");

            lanlador.Mrcrd result = new lanlador.Mrcrd();
            try
            {
                Write2Console("ReelDataQuery_getValue");
                Log.Save(Log.LogType.DETAILSONLY, Log.LogLevel.DEBUG, this, "ReelDataQuery_getValue", "ReelDataQuery_getValue");
                if (this.dataAccess != null && this.dataAccess.IsReelAccessValid())
                {
                    Write2Console("REEL-ID: " + this.dataAccess.ReelDataId);
                    Log.Save(Log.LogType.DETAILSONLY, Log.LogLevel.DEBUG, this, "REEL-ID: ", this.dataAccess.ReelDataId);

                    Format format = this.dataAccess.GetFormatInfo();

                    lanlador.Mrcrd dataTime = null;
                    Dictionary<string, LaneDefData> lanes = this.dataAccess.GetLanes();
                    // A null lane dictionary leaves dataTime null, so no lane field is set later;
                    // an empty dictionary still creates a zero-row record.
                    if (lanes != null)
                    {
                        // One row per lane. LANE_POS holds the lane's start and end values as a
                        // pair, and CAM_ON is true only for the CAMERAONLY inclusion status.
                        dataTime = new lanlador.Mrcrd(Insp_InfoFields_Lane, (uint)lanes.Count);
                        uint idx = (uint)0;
                        foreach (var entry in lanes)
                        {
                            dataTime.set(idx, "LANE_NO", entry.Key);
                            dataTime.set(idx, "LANE_POS", new lanlador.Dpair(entry.Value.Start_LeftUpperOrigin, entry.Value.End_LeftUpperOrigin));
                            dataTime.set(idx, "CAM_ON", entry.Value.Status == DefectInclusion.CAMERAONLY);
                            idx += (uint)1;
                        }
                    }

                    lanlador.Mrcrd dataStatusTime = null;
                    List<InspectionStatusInfo> dataStatus = this.dataAccess.GetInspectionStatus();
                    // Unlike lanes, an empty status list is treated like null and produces no
                    // nested record.
                    if (dataStatus != null && dataStatus.Any())
                    {
                        Write2Console(String.Format("Retrieving {0} Status Entries", dataStatus.Count));
                        dataStatusTime = new lanlador.Mrcrd(infoFields_StatusPos, (uint)dataStatus.Count);

                        for (uint idx = 0; idx < (uint)dataStatus.Count; idx++)
                        {
                            dataStatusTime.set(idx, "STATUS_NAME", dataStatus[(int)idx].StatusName);
                            // Each status row stores the entry's name and its absolute start and
                            // end positions as a pair.
                            dataStatusTime.set(idx, "STATUS_POS", new lanlador.Dpair(dataStatus[(int)idx].StartAbsPosition, dataStatus[(int)idx].EndAbsPosition));
                        }
                    }

                    result = new lanlador.Mrcrd(infoFields_ID, 1);
                    String reelId = this.dataAccess.ReelDataId;
                    // REEL_ID is set only for a non-empty ID; otherwise the field is left unset.
                    if (reelId != null && reelId != "")
                        result.set(0, "REEL_ID", reelId);
                    result.set(0, "PROD_ORD_ID", dataAccess.IsOpenReelOngoing());

                    result.set(0, "REEL_LENGTH", this.dataAccess.GetReelLength());

                    Write2Console("REEL-ID: " + reelId + " >>> LENGTH: " + this.dataAccess.GetReelLength());

                    result.set(0, "GRADE", this.dataAccess.GetLaneDataEnumeration().ToString());

                    Write2Console("REEL-ID: " + reelId + " >>> GRADE: " + this.dataAccess.GetLaneDataEnumeration().ToString());

                    // Format width and length go into the LOCATION field as a pair, only when
                    // format info exists.
                    if (format != null)
                        result.set(0, "LOCATION", new lanlador.Dpair(format.Width, format.Length));

                    // Nested records are attached only when they were built above.
                    if (dataTime != null)
                        result.set(0, "LANE_DATA", dataTime);

                    if (dataStatusTime != null)
                        result.set(0, "STATUS", dataStatusTime);

                    // The snapshot query runs on every call while newReelDataFromSnapshot is
                    // false; this method does not change the flag itself.
                    if (!newReelDataFromSnapshot)
                    {
                        DoSnapshotQuery();
                        Log.Save(Log.LogType.DETAILSONLY, Log.LogLevel.DEBUG, this, "QADisplayReelData_getValue", "Execute DoSnapshotQuery");
                    }
                }
                else
                {
                    Log.Save(Log.LogType.DETAILSONLY, Log.LogLevel.DEBUG, this, "QADisplayReelData_getValue", "REEL CONTEXT INVALID");
                    Write2Console("REEL CONTEXT INVALID");
                }
            }
            catch (Exception ex)
            {
                // An exception discards any partly filled row and returns the empty record.
                result = new lanlador.Mrcrd();
                Write2Console("Exception: " + ex.ToString());
                Log.Save(Log.LogType.DETAILSONLY, Log.LogLevel.DEBUG, this, "QADisplayReelData_getValue", ex.ToString());
            }

            Log.Save(Log.LogType.DETAILSONLY, Log.LogLevel.DEBUG, this, "QADisplayReelData_getValue", "send data to environment");

            return result;
        }

        /// <summary>
        /// Opens the current reel when access is valid and both OrderId and ReelId are non-empty. A
        /// reel still in production is served by a snapshot query. Otherwise, if the dataserver has
        /// the reel, the IDs are stored in currentOrderToOpen and currentReelToOpen and
        /// startReelOpenProcess begins. In every other case the trigger does nothing, and pfr is
        /// not answered in this method.
        /// </summary>
        public void QACurrentReelRequest_onTrigger(lanlador.IfTrigger iact, lanlador.PfRep pfr)
        {
            Write2Console("QACurrentReelRequest_onTrigger");

            Write2Console("=============================> Do Start Reel Open Process");
            Log.Save(Log.LogType.DETAILSONLY, Log.LogLevel.DEBUG, this, "QACurrentReelRequest_onTrigger", "Try Open Current Reel");
            if (this.dataAccess != null)
            {
                if (this.dataAccess.IsReelAccessValid())
                {
                    String orderId = this.dataAccess.OrderId;
                    String reelId = this.dataAccess.ReelId;

                    if (orderId != null && orderId != "" && reelId != null && reelId != "")
                    {
                        Write2Console("=============================> Current Reel Open Process valid");

                        // Production is checked first, so a reel that is both in production and on
                        // the dataserver takes the snapshot route.
                        if (dataAccess.IsOpenReelInProduction())
                        {
                            DoSnapshotQuery();
                        }
                        else if (this.dataAccess.IsOpenReelAvailableViaDataserver())
                        { 
                            Write2Console("LAUC> Reel Open in Production");

                            // Stored before the process starts, so these fields already hold the
                            // IDs while startReelOpenProcess runs.
                            this.currentOrderToOpen = orderId;
                            this.currentReelToOpen = reelId;
                            startReelOpenProcess(orderId, reelId);
                        }
                    }
                }
            }
        }
    }
}
