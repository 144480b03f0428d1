/*
 * Handles callbacks from the host framework for one reel-inspection tool. It toggles a defect's
 * status between USER_DETECTED and ACQUIRED, saves and unlocks reels, follows which order is open
 * at a location, and drives the open, close and notify steps of a reel resource. The methods share
 * several pieces of state. latestReelOrderId and currOrderIn are set when an order opens or
 * closes, and they decide whether an unlock request is acted on. currentOrderReelStatus collects
 * the reels written through the toggle callback; the resource close callback then saves, updates
 * packages for and unlocks those reels, and clears the collection. expectedResponse and
 * requestedQueriesQueue hold one outstanding resource query at a time and queue any request that
 * arrives while another is pending.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SyraTro.Data.Query;
using SyraTro.Reel;
using SyraTro.Logging;
using lanlador;


namespace SyraTro.SrbDataAccess
{
    partial class SrbInterface : ToolComp
    {
#region Cbk
        /// <summary>
        /// val is a defect id. The id is looked up first in the reel's full defect dictionary and
        /// then, if it is not there, in the sample measures. Only USER_DETECTED and ACQUIRED are
        /// swapped; for example, ACQUIRED becomes USER_DETECTED. A defect with any other status is
        /// left as it is.
        /// </summary>
        public void QAToggleRelevance_onDeliver(IfPost iact, PfRep pfr, string val)
        {
            Write2Console("cbk QAToggleRelevance_onDeliver");
            Write2Console("val: " + val);
            Log.Save(Log.LogType.DebugLogs, Log.LogLevel.Info, this, "cbk QAToggleRelevance_onDeliver", val);
            // Stays false when dataAccess is null, val is null or empty, reel access is invalid,
            // or the id is not found. In that case nothing is recorded and nothing is pushed to
            // the defect table.
            bool transactionNeeded = false;
            if (this.dataAccess != null)
            {
                if (val != null && val != "")
                {
                    if (dataAccess.IsReelAccessValid())
                    {
                        SyraTro.Reel.DefectData.DefectStatusType currentStatus;
                        // search in the wholde set of measures of the reel
                        Dictionary<string, DefectGroupData> allDefects = this.dataAccess.GetAllDefects();
                        if (allDefects.ContainsKey(val))
                        {

                            // get current status
                            currentStatus = allDefects[val].Status();

                            // toggle
                            if (currentStatus == SyraTro.Reel.DefectData.DefectStatusType.USER_DETECTED)
                            {
                                // Status changes on entries from the full defect set are always
                                // attributed to the OPERATOR inspection module.
                                this.dataAccess.DefectSetStatus(SyraTro.Reel.InspectionModules.OPERATOR, val, SyraTro.Reel.DefectData.DefectStatusType.ACQUIRED);
                            }
                            else if (currentStatus == SyraTro.Reel.DefectData.DefectStatusType.ACQUIRED)
                            {
                                this.dataAccess.DefectSetStatus(SyraTro.Reel.InspectionModules.OPERATOR, val, SyraTro.Reel.DefectData.DefectStatusType.USER_DETECTED);
                            }
                            // Logs the status as read again from the same dictionary entry after
                            // the set call.
                            Write2Console("| new status: " + allDefects[val].Status().ToString());
                            // Set even when the status was neither of the two toggled values, so a
                            // found id always counts as a write.
                            transactionNeeded = true;
                        }
                        else
                        {
                            // search in the set of sporadic measures of the reel
                            SampleInspectionData sampleData = this.dataAccess.GetSampleInspectionInfo();
                            if (sampleData != null)
                            {
                                List<SampleMeasureData> allSpDefects = sampleData.GetMeasures();
                                if (allSpDefects != null)
                                {
                                    // Linear search by Id. The break stops at the first match, so
                                    // only one measure is changed even if ids repeat.
                                    foreach (SampleMeasureData measure in allSpDefects)
                                    {
                                        if (measure.Id == val)
                                        {
                                            currentStatus = measure.Status();

                                            // toggle
                                            if (currentStatus == SyraTro.Reel.DefectData.DefectStatusType.USER_DETECTED)
                                            {
                                                // Unlike the main defect path, the change is
                                                // attributed to the measure's own Type rather than
                                                // to OPERATOR.
                                                this.dataAccess.DefectSetStatus(measure.Type, val, SyraTro.Reel.DefectData.DefectStatusType.ACQUIRED);
                                            }
                                            else if (currentStatus == SyraTro.Reel.DefectData.DefectStatusType.ACQUIRED)
                                            {
                                                this.dataAccess.DefectSetStatus(measure.Type, val, SyraTro.Reel.DefectData.DefectStatusType.USER_DETECTED);
                                            }
                                            transactionNeeded = true;
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        Log.Save(Log.LogType.DebugLogs, Log.LogLevel.Fail, this, "cbk QAToggleRelevance_onDeliver", "reelData is invalid");
                    }
                }
            }

            if (transactionNeeded == true)
            {
                // transactionNeeded is only set inside the dataAccess null check, so dataAccess
                // can be used below without checking it again.
                reelDataManipulationDone = true;
                // A reel of the latest order is saved, updated and unlocked when the current reel
                // resource closes.
                if (this.dataAccess.OrderId == latestReelOrderId)
                {
                    // Records the reel under its id with the value 1. Toggling several defects on
                    // one reel overwrites the same key, so the close callback handles that reel
                    // once. Reels of other orders are not recorded.
                    currentOrderReelStatus[this.dataAccess.ReelId] = 1;
                }

                Write2Console("Defect " + val + " Toggled");
                // Sends the toggled id to the defect table as a one-entry Mstr.
                m_tableDefectData.cbValue(new Mstr(val));
            }
            Write2Console("------");
        }

        /// <summary>
        /// Unlock a reel
        /// </summary>
        /// <param name="iact">the call point this call back is associated to</param>
        /// <param name="pfr">the price of this query (ignore it)</param>
        /// <param name="val"> the reel id (strring format)</param>
        public void QAUnlockReel_onDeliver(IfPost iact, PfRep pfr, string val)
        {
            Write2Console("----------");
            Write2Console("-->> QAUnlockReel_onDeliver");
            Write2Console("val = " + val);
            Log.Save(Log.LogType.DebugLogs, Log.LogLevel.Info, this, "cbk QAUnlockReel_onDeliver", val);

            if (this.dataAccess != null)
            {
                // currOrderIn is true only while ExtractAndSetCurrOrderLocId holds a valid open
                // order, so unlock requests are ignored between orders.
                if (val != null && val != "" && currOrderIn)
                {
                    // val holds reel ids separated by spaces; for example "R1 R2" gives
                    // ["R1","R2"]. Splitting without options means that two spaces in a row yield
                    // an empty id.
                    string[] reelIds = new List<string>(val.Split(new char[] { ' ' })).ToArray();

                    try
                    {

                        // The open reel is saved here only when exactly one id is given and it
                        // matches that reel of the latest order. With several ids the open reel is
                        // not saved, but it is still updated and unlocked below.
                        if (this.dataAccess.OrderId == latestReelOrderId  &&
                            reelIds.Length == 1 && dataAccess.ReelId != null && dataAccess.ReelId == reelIds[0])
                        {
                            // A failed save returns, so packages are never updated for a reel
                            // that failed to save. A failed package update (e.g. no protective
                            // package file for the reel) is reported, and the reel is unlocked.
                            if (this.dataAccess.SaveReel() == true)
                            {
                                Write2Console("current Reel " + val + " updated");
                            }
                            else
                            {
                                Write2Console("failed to save current reel " + val + " settings.");
                                return;
                            }
                        }
                        else
                        {
                            Write2Console("doing thr job on next reel " + val);
                        }

                        // Packages are updated for every given id under latestReelOrderId. A
                        // failure here is only reported, and the unlock still runs.
                        if (this.dataAccess.UpdatePackages(latestReelOrderId, new List<string>(reelIds)) == true)
                        {
                            Write2Console("Reel " + val + " status updated");
                        }
                        else
                        {
                            Write2Console("failed to update reel " + val + " status.");
                        }
                        
                        // A failed unlock returns before the success message is written.
                        if (this.dataAccess.UnlockReels(latestReelOrderId, new List<string>(reelIds)) == true)
                        {
                            Write2Console("reel " + val + " unlocked");
                        }
                        else
                        {
                            Write2Console("failed to unlock reel " + val + ".");
                            return;
                        }
                        
                        Write2Console("reelToUnlock: succes.");
                        
                    }
                    catch (Exception e)
                    {
                        // Exceptions from the save, update or unlock steps are written to the
                        // console and not rethrown.
                        Write2Console("--->> exception EM = " + e.ToString());
                    }      
                }
            }
            return;
        }

#endregion
        /// <summary>
        /// waiting for order to be opened at location "Inspect-In".
        /// </summary>
        /// <param name="cnct">the call point to read the content from.</param>
        public void cbCurrentOrderLocIdOpen(IStrinCnct cnct)
        {
            Write2Console("-- cbCurrentOrderLocIdOpen -->>");
            if (cnct != null)
            {
                // Reads the call point's current value and parses it like a value-change event.
                ExtractAndSetCurrOrderLocId(cnct.getValue());
            }
        }

        /// <summary>
        /// on order closed at location "Inspect-In".
        /// </summary>
        public void cbCurrentOrderLocIdClose(IStrinCnct cnct)
        {
            Write2Console("-- cbCurrentOrderLocIdClose -->>");
            if (cnct != null)
            {
                // The empty string makes ExtractAndSetCurrOrderLocId take its closing path. That
                // path clears currOrderIn, reloads the latest order id from the data layer and
                // unlocks that order's reels.
                ExtractAndSetCurrOrderLocId("");
            }
        }

        /// <summary>
        /// -- not used. --
        /// </summary>
        public void cbCurrentOrderLocIdConnect(IStrinCnct cnct)
        {
            Write2Console("-- cbCurrentOrderLocIdConnect -->>");
            return;
        }

        /// <summary>
        /// Trigger at order changed.
        /// </summary>
        /// <param name="cnct">the call point associated to this callback</param>
        /// <param name="value">the call point's value</param>
        public void cbCurrentOrderLocIdValue(IStrinCnct cnct, string value)
        {
            Write2Console("-- cbCurrentOrderLocIdValue -->>");
            // The value is passed on even when cnct is null, unlike the open and close callbacks.
            ExtractAndSetCurrOrderLocId(value);
        }

        public void cbCurrentOrderLocIdRespond(IStrinCnct cnct, short retval)
        {
            Write2Console("-- cbCurrentOrderLocIdRespond -->>");
            return;
        }

        /// <summary>
        /// gathering jobs to retrieve a qPage id, and updating execution context.
        /// </summary>
        /// <param name="value">the order id.</param>
        void ExtractAndSetCurrOrderLocId(string value)
        {
            // Parses a location value into an order id, passes it to the data layer, and sets
            // latestReelOrderId and currOrderIn from the result. Both an invalid value and a
            // failed lookup lead to the closing path, which unlocks the reels of the latest order.
            Write2Console("-- ExtractAndSetCurrOrderLocId -->>");
            string newReelOrderId = null;
            bool transactionNeeded = false;
            if (value != null && value != "")
            {
                // The value must split on sepChar into exactly two non-empty parts, which are
                // joined with one space. For example, "A", sepChar, "B" gives "A B". Three parts,
                // an empty part or a missing separator leave newReelOrderId null.
                string[] entries = value.Split(sepChar);
                if (entries != null)
                {
                    if (entries.Count() == 2)
                    {
                        if (entries[0] != "" && entries[1] != "")
                        {
                            newReelOrderId = entries[0] + " " + entries[1];
                            transactionNeeded = true;
                        }
                    }

                }

            }
            Write2Console("new order name: " + newReelOrderId);
            Log.Save(Log.LogType.DebugLogs, Log.LogLevel.Info, this, "new order name: ", newReelOrderId);
            
            if (this.dataAccess != null)
            {
                // Called even with a null id, which is what happens when an order closes or a
                // value is malformed.
                string newLatestOrderId = dataAccess.SetCurrentOrderLocationId(newReelOrderId);

                // An order counts as open only when the value parsed and the data layer returned a
                // non-empty id.
                if (transactionNeeded == true && (newLatestOrderId != null && newLatestOrderId != ""))
                {
                    latestReelOrderId = newLatestOrderId;
                    currOrderIn = true;
                }
                else
                {
                    // Closing path: the order id comes from the data layer, currOrderIn turns
                    // false so unlock callbacks are ignored, and every reel of that order is
                    // unlocked through the one-argument overload.
                    latestReelOrderId = this.dataAccess.GetLatestReelOrderId();

                    currOrderIn = false;

                    if (this.dataAccess.UnlockReels(latestReelOrderId) == true)
                    {
                        Write2Console("Resources Unlocked");
                    }
                    else
                    {
                        Write2Console("Resources Unlocked FAILED.");
                    }
                }

                if (transactionNeeded == true)
                {
                    // A well-formed value that the data layer could not resolve has already gone
                    // through the unlock above. It now logs a warning and returns before the
                    // "opened" log.
                    if (newLatestOrderId == null || newLatestOrderId == "")
                    {
                        Write2Console("Fail to update OrderId");
                        Log.Save(Log.LogType.DebugLogs, Log.LogLevel.Warn, this, "Fail to update OrderId", "please check orderId in Psg file and refresh db");
                        return;
                    }
                }
            }
            // Also reached when dataAccess is null; latestReelOrderId is then unchanged.
            Write2Console("->> latest OrderId = " + latestReelOrderId + " opened" );
            Log.Save(Log.LogType.DebugLogs, Log.LogLevel.Info, this, "->> latest OrderId = " + latestReelOrderId + " opened", "");
            return;
        }

        #region Res
        public void cbResourceCurrentReelDataConnect(IResourceCnct cnct)
        {
            Write2Console("-- cbResourceCurrentReelDataConnect -->>");
            return;
        }

        public void cbResourceCurrentReelDataDisconnect(IResourceCnct cnct)
        {
            Write2Console("-- cbResourceCurrentReelDataDisconnect -->>");
            return;
        }

        /// <summary>
        /// Builds the two paths passed to cnct.watch when the resource opens. The notify callback
        /// dispatches on the same two path strings.
        /// </summary>
        Mstr currReelWatchListGenerator()
        {
            Write2Console("-- currReelWatchListGenerator -->>");
            // Two paths are watched: notify events and reel acquisition.
            Mstr watchListString = new Mstr(2);

            watchListString.set(0, "PluginInterface.notify");
            watchListString.set(1, "PluginInterface.reelAcquisition");

            return watchListString;
        }

        /// <summary>
        /// trigger at open
        /// </summary>
        public void cbResourceCurrentReelDataOpen(IResourceCnct cnct)
        {
            Write2Console("-- cbResourceCurrentReelDataOpen -->>");
            if (cnct != null) {
                // expectedResponse acts as a one-slot state: a new request goes out only while the
                // expected response matches. Otherwise the request is added to
                // requestedQueriesQueue.
                if (expectedResponse == RessourceQueryType.OPEN)
                {
                    Write2Console("manage OPEN");
                    // The result is compared with zero below: a positive result clears the state
                    // to NONE, and any other result leaves OPEN as the expected response.
                    int newResult = cnct.watch(new Mstr(), this.currReelWatchListGenerator());
                    if (newResult > 0)
                    {
                        expectedResponse = RessourceQueryType.NONE;      // update query status
                    } 
                }
                else
                {
                    Write2Console(string.Format("OPEN scheduled but expectedResponse={0}", expectedResponse));
                    requestedQueriesQueue.Add(RessourceQueryType.OPEN);
                }
            }
        }

        /// <summary>
        /// Trigger at Reel close.
        /// </summary>
        public void cbResourceCurrentReelDataClose(IResourceCnct cnct)
        {
            Write2Console("-- cbResourceCurrentReelDataClose -->> ");

            // Closing resets the query state and drops queued requests before any reels are saved.
            expectedResponse = RessourceQueryType.NONE;

            requestedQueriesQueue.Clear();
            // Runs on every close, before the save loop and whatever the state of the recorded
            // reels.
            dataAccess.CompleteAllReels();

            // do the update only if transaction is needed (a wrinting action has been done on current or next reel).

            if (currentOrderToOpen != String.Empty && currentOrderReelStatus != null && currentOrderReelStatus.Count > 0 )
            {
                // This block runs only when currentOrderToOpen is not empty and at least one reel
                // was recorded by the toggle callback.
                try
                {
                    // Iterates over a snapshot of the keys. Only the reel now open in dataAccess
                    // for the latest order is saved; the other recorded reels skip the save but
                    // are still updated and unlocked.
                    foreach(string reel in currentOrderReelStatus.Keys.ToList())
                    {
                        if (this.dataAccess != null && this.dataAccess.OrderId == latestReelOrderId &&
                            this.dataAccess.ReelId != null && this.dataAccess.ReelId == reel)
                        {
                            if (this.dataAccess.SaveReel() == true)
                            {
                                Write2Console("current Reel " + reel + " updated");
                            }
                            else
                            {
                                Write2Console("failed to save current reel " + reel + " settings.");
                                // Returning here skips the Clear below, so the recorded reels are
                                // kept and handled again on a later close.
                                return;
                            }
                        }
                        else
                        {
                            Write2Console("doing thr job on next reel " + reel);
                        }
                    }


                    // As in the unlock callback, a failed save returns at once, and a failed
                    // package update is reported before the reels are unlocked.
                    if (this.dataAccess.UpdatePackages(latestReelOrderId, currentOrderReelStatus.Keys.ToList()) == true)
                    {
                        Write2Console("Reel status updated");
                    }
                    else
                    {
                        Write2Console("failed to update sample status.");
                    }
                    
                    // A failed unlock also returns before the Clear, which keeps the recorded
                    // reels.
                    if (this.dataAccess.UnlockReels(latestReelOrderId, currentOrderReelStatus.Keys.ToList()) == true)
                    {
                        Write2Console("resources unlocked");
                    }
                    else
                    {
                        Write2Console("failed to unlock resources.");
                        return;
                    }

                    // The written reels are done with; a later close acts on new writes only.
                    currentOrderReelStatus.Clear();
                    Write2Console("closeReel: succes.");
                }
                catch (Exception e)
                {
                    // An exception likewise leaves currentOrderReelStatus uncleared.
                    Write2Console(string.Format("--->> exception EM = {0}", e.ToString()));
                }
            }
            Write2Console("last Reel updated at Close");

            return;
        }

        /// <summary>
        /// -- Trigger at Reel notification --
        /// </summary>
        public void cbResourceCurrentReelDataNotify(IResourceCnct cnct)
        {
            Write2Console("-- cbResourceCurrentReelDataNotify -->>");

            if (cnct != null)
            {
                // A null cnct or notify ends the callback silently. A null or empty modified list
                // falls through to the "invalid" message at the end.
                IResourceNotify notify = cnct.getNotify();
                if (notify != null)
                {
                    Mstr modifiedMstr = notify.getModified();
                    if (modifiedMstr != null)
                    {
                        if (modifiedMstr.size() > 0)
                        {
                            String pathName = modifiedMstr.get(0);
                            // The second entry, when sent, holds the inspection name used for
                            // reel acquisition; an ordinary notify event sends the path alone.
                            string inspectionName = modifiedMstr.size() > 1 ? modifiedMstr.get(1) : null;

                            Write2Console("Turned notification" + pathName);
                            Log.Save(Log.LogType.DebugLogs, Log.LogLevel.Info, this, "Turned notification", pathName);

                            // Dispatches on the first modified path. Each case returns, so the
                            // "invalid" message is not written for a known or an unknown path.
                            switch (pathName)
                            {
                                case "PluginInterface.notify":
                                    // Uses the same one-slot scheme as the open callback. If an
                                    // event is expected, the notify path is queried, and a
                                    // positive result makes CURRENTREEL the next expected
                                    // response. Otherwise EVENT is queued.
                                    if (expectedResponse == RessourceQueryType.EVENT)
                                    {
                                        Log.Save(Log.LogType.DebugLogs, Log.LogLevel.Info, this, "-->> Process event", "");
                                        // Call Current Reel Content
                                        int newQueryResult = cnct.query("PluginInterface.notify", new Mrcrd());
                                        if (newQueryResult > 0)
                                        {
                                            expectedResponse = RessourceQueryType.CURRENTREEL;
                                        }
                                    }
                                    else
                                    {
                                        Log.Save(Log.LogType.DebugLogs, Log.LogLevel.Info, this, "EVENT is scheduled but expectedResponse=", expectedResponse.ToString());
                                        requestedQueriesQueue.Add(RessourceQueryType.EVENT);
                                    }

                                break;

                                case "PluginInterface.reelAcquisition":
                                    // inspectionName is null when the notification carries only
                                    // the path.
                                    dataAccess.CompleteCurrReel(inspectionName);
                                break;

                                // Paths other than the two watched ones are ignored.
                                default:
                                break;
                            }
                            
                            return;
                        }
                    }

                    Write2Console(" invalid modified mstr");
                }
            }
        }
        #endregion
    }
}
