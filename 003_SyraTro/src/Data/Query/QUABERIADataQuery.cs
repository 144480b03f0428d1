/*
 * Serves order and reel data for QUABERIA by combining the live reels held in a
 * CurrentReelGenerator with the summary data kept by the DataQuery base class. It also records
 * defect status changes made on the editable reel so they can be reapplied or written back later.
 * GetOrderSummary merges both sources per order, then may start a BackgroundWorker that reopens a
 * reel the live access no longer holds, marks its stored defects as accepted and closes it again;
 * the completion handler then drops the stored entry and unlocks the reel. LoadReelData decides
 * whether the editable reel comes from the live access or from disk, and the
 * isCurrentReelDataAccess flag it sets steers DefectSetStatus, SaveAndClose, Cancel and the
 * ongoing/in-production checks. Most public members serialize on _lockAccessToQUABERIADataQuery,
 * and every access to the defect store also locks the list object itself.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml.Linq;
using SyraTro.Logging;
using SyraTro.Misc;
using SyraTro.Reel;

namespace SyraTro.Data.Query
{
    /// <summary>
    /// Data query for QUABERIA that combines the data of the current reel with the stored summary data
    /// and keeps track of non-relevant defect status changes.
    /// </summary>
    public class QUABERIADataQuery : DataQuery
    {
        // Object used for synchronized access via the members of QUABERIADataQuery.
        private object _lockAccessToQUABERIADataQuery;

        // Access to the data of the current reel(s), used as long as the current order remains the same.
        private CurrentReelGenerator currReelAccess;

        // One entry per order/reel, containing the non-relevant defect status changes.
        List<NonRelevantDefectDesc> nonRelevantDefectsStore;
        /// <summary>
        /// Set just before a background write-back of stored non-relevant defects is started, and
        /// cleared by the completion handler; while it is set, GetOrderSummary skips its defect
        /// store check and starts no new worker.
        /// </summary>
        bool autoUpdateRunning;

        // Whether the reel data was taken from currReelAccess.
        bool isCurrentReelDataAccess;

        // Constructor.
        public QUABERIADataQuery()
        {
            // The lock object and currReelAccess are created once here and never reassigned in
            // this class, so every method locks the same object and works with the same generator;
            // the generator is retargeted through Reset instead of being replaced.
            _lockAccessToQUABERIADataQuery = new object();
            currReelAccess = new CurrentReelGenerator();

            // Starts empty; entries are added only by DefectSetStatus and removed only by the
            // worker completion handler after a successful write-back.
            nonRelevantDefectsStore = new List<NonRelevantDefectDesc>();
            // No background update exists yet, so the first GetOrderSummary call may start one.
            autoUpdateRunning = false;
        }

        /// <summary>
        /// Returns a summary holding one entry keyed by orderId. It returns null when the id is
        /// null or empty, when neither source knows the order, or when an exception occurs, and an
        /// empty non-null summary when the merge path finds no order description.
        /// reelKeyInProduction is filled only on the merge path. After the summary is built, the
        /// pending defect store is always checked and a background write-back may start, whatever
        /// the outcome of the merge.
        /// </summary>
        public ClientAvailableData GetOrderSummary(string orderId, out string reelKeyInProduction)
        {
            // Empty by default, so the invalid-id, fallback and error paths all leave the out
            // value assigned.
            reelKeyInProduction = "";

            ClientAvailableData orderSummary = null;

            #region try
            try
            {
                // Null or empty ids skip both the merge and the fallback, so orderSummary stays
                // null; the defect store check after the catch still runs.
                if ((orderId != null) && (orderId != ""))
                {
                    // Lock member function access until data read is completed.
                    lock (_lockAccessToQUABERIADataQuery)
                    {
                        // Lock member variable access until data needed is read.
                        lock (_lockAccessToLastSummaryData)
                        {
                            #region If an update from _lastSummaryData regarding the orderId is possible
                            // A merge is only possible for the order the live access was last
                            // Reset to; every other order is served by the fallback from the
                            // stored summary alone.
                            if ((currReelAccess != null) && (orderId == currReelAccess.OrderId))
                            {
                                // Live reel descriptions keyed by reel id. Reels not yet in the
                                // stored summary take their live entry; reels already stored keep
                                // the stored entry, except the reel currently open for editing.
                                Dictionary<string, AvailableReelData> availableReelDesc = currReelAccess.AllReelDescData;
                                List<string> unlockReelIds = null;

                                if (availableReelDesc != null)
                                {
                                    // An empty live reel set leaves orderSummary null, so the
                                    // fallback below returns the stored summary unchanged.
                                    if (availableReelDesc.Any())
                                    {
                                        orderSummary = new ClientAvailableData();
                                        AvailableOrderData availableOrderDesc = null;
                                        // A stored order description is preferred; the live
                                        // description is used only for an order that has no
                                        // summary entry yet.
                                        if (!_lastCurrentReelSummaryData.ContainsKey(orderId))
                                        {
                                            availableOrderDesc = currReelAccess.OrderDescData;
                                        }
                                        else
                                        {
                                            availableOrderDesc = _lastCurrentReelSummaryData[orderId];
                                        }

                                        if (availableOrderDesc != null)
                                        {
                                            // The order entry starts with a null reel dictionary
                                            // and is filled reel by reel through AddReel in the
                                            // two passes below.
                                            orderSummary.Add(
                                                orderId, new AvailableOrderReelData(availableOrderDesc, null));
                                        }

                                        // False only when neither source gave an order
                                        // description. orderSummary is then an empty, non-null
                                        // object, so the fallback is skipped and the caller gets
                                        // it empty after the error is logged.
                                        if (orderSummary.ContainsKey(orderId))
                                        {
                                            Dictionary<string, AvailableReelData> oldAvailableReelDesc = null;
                                            if (_lastCurrentReelSummaryData.ContainsKey(orderId))
                                            {
                                                oldAvailableReelDesc =
                                                    _lastCurrentReelSummaryData[orderId].GetReels();
                                            }

                                            // First pass over the stored reels: those the live
                                            // access no longer holds are carried over unchanged,
                                            // so reels completed earlier stay in the summary.
                                            if (oldAvailableReelDesc != null)
                                            {
                                                foreach (KeyValuePair<string, AvailableReelData> entry in
                                                    oldAvailableReelDesc)
                                                {
                                                    if (!availableReelDesc.ContainsKey(entry.Key))
                                                    {
                                                        orderSummary[orderId].AddReel(entry.Key, entry.Value);
                                                    }

                                                    // Do not let the reels of the 'non-current' order, having status 'completed'
                                                    // remain locked, as changes might be detected after a save_and_close (in the 'current reel')
                                                    // that will reopen its status and its locked status.
                                                    if (orderId != this.GetCurrOrderId())
                                                    {
                                                        // Every locked stored reel, including those still
                                                        // held live, is queued, but only when the requested
                                                        // order differs from the current order; UnlockReels
                                                        // later keeps only the reels that ReelCompleted
                                                        // accepts.
                                                        if (entry.Value.Locked)
                                                        {
                                                            // Created on first need, so a null list after the
                                                            // loop means nothing was queued; the check that
                                                            // follows always holds once the list exists.
                                                            if (unlockReelIds == null)
                                                            {
                                                                unlockReelIds = new List<string>();
                                                            }
                                                            if (unlockReelIds != null)
                                                            {
                                                                unlockReelIds.Add(entry.Key);
                                                            }
                                                        }
                                                    }
                                                }
                                            }

                                            // Second pass over the live reels. Example: stored A
                                            // (locked) and B, live B and C, editing B. A was added
                                            // in the first pass, B is resolved from both sources
                                            // below, and C, unknown to the stored summary, is
                                            // added from live data at the end of the loop.
                                            foreach (KeyValuePair<string, AvailableReelData> entry in
                                                availableReelDesc)
                                            {
                                                if (oldAvailableReelDesc != null)
                                                {
                                                    if (oldAvailableReelDesc.ContainsKey(entry.Key))
                                                    {
                                                        // Only the reel open for editing takes its live
                                                        // entry; any other reel known to both sources keeps
                                                        // its stored entry.
                                                        if (entry.Key == this.GetReelId())
                                                        {
                                                            // If the stored entry is unlocked but the live one
                                                            // is locked, the live entry is unlocked in place
                                                            // before it is added, so the edited reel is reported
                                                            // unlocked as the stored summary has it.
                                                            if (!oldAvailableReelDesc[entry.Key].Locked)
                                                            {
                                                                if (entry.Value.Locked)
                                                                {
                                                                    entry.Value.Unlock();
                                                                }
                                                            }
                                                            orderSummary[orderId].AddReel(entry.Key, entry.Value);
                                                        }
                                                        else
                                                        {
                                                            orderSummary[orderId].AddReel(entry.Key, 
                                                                oldAvailableReelDesc[entry.Key]);
                                                        }

                                                        // Each reel found in both sources is flagged on the
                                                        // live access as available via the dataserver,
                                                        // whether or not it is the edited one.
                                                        currReelAccess.SetToBeAvailableViaDataserver(entry.Key);

                                                        // Skips the AddReel after this block, which would
                                                        // otherwise overwrite the entry just chosen with the
                                                        // live one.
                                                        continue;
                                                    }
                                                }

                                                // Reached for reels absent from the stored summary,
                                                // and for all live reels when the order has no
                                                // stored reel dictionary.
                                                orderSummary[orderId].AddReel(entry.Key, entry.Value);
                                            }

                                            // Assigned only when the order entry exists; every
                                            // other path keeps the empty default.
                                            reelKeyInProduction = currReelAccess.ReelKeyInProduction;
                                        }
                                        else
                                        {
                                            Log.Save(Log.LogType.ISDT, Log.LogLevel.ERROR,
                                                this, "GetOrderSummary", "order not found: ");
                                        }
                                    }
                                }

                                // Runs after both passes while both locks are still held.
                                // UnlockReels keeps only reels that pass ReelCompleted, so a
                                // locked reel with pending non-relevant defects stays locked.
                                if (unlockReelIds != null)
                                {
                                    UnlockReels(orderId, unlockReelIds);
                                }
                            }
                            #endregion If an update from _lastSummaryData regarding the orderId is possible

                            #region Otherwise get latest
                            // Fallback for any order not merged above: the stored summary entry is
                            // returned as is, and null remains when there is none.
                            if (orderSummary == null)
                            {
                                if (_lastCurrentReelSummaryData.ContainsKey(orderId))
                                {
                                    orderSummary = new ClientAvailableData();
                                    orderSummary.Add(orderId, _lastCurrentReelSummaryData[orderId]);
                                }
                            }
                            #endregion Otherwise get latest
                        }
                    }
                }
            }
            #endregion try

            #region catch
            catch (Exception e)
            {
                // A partial summary built before the exception is dropped and the out value
                // emptied; the defect store check below still runs afterwards.
                Log.Save(Log.LogType.ISDT, Log.LogLevel.ERROR, this, "GetOrderSummary", e.ToString());

                // Reset
                orderSummary = null;
                reelKeyInProduction = "";
            }
            #endregion catch

            #region finally
            // Runs after the merge whatever its outcome, much like a finally block; exceptions
            // here are logged and never change the returned summary.
            try
            {
                // Skipped while a worker started by an earlier call has not yet reported
                // completion.
                if (nonRelevantDefectsStore != null && !autoUpdateRunning)
                {
                    // Lock access to nonRelevantDefectStore ...
                    lock (_lockAccessToLastSummaryData)
                    lock (nonRelevantDefectsStore)
                    {
                        Log.Save(Log.LogType.ISDT, Log.LogLevel.DEBUG, this, "GetOrderSummary",
                            "elements = " + nonRelevantDefectsStore.Count);

                        // Not reset per entry, but the loop breaks at the first entry that sets
                        // it, so it only marks the entry being handled.
                        bool isSavedReelCompleted = false;
                        foreach (var nonRelevantReel in nonRelevantDefectsStore)
                        {
                            Log.Save(Log.LogType.ISDT, Log.LogLevel.DEBUG, this,
                                "GetOrderSummary",
                                "orderId=" + nonRelevantReel.OrderId
                                    + " , reelId=" + nonRelevantReel.ReelId
                                    + " non-relevant defects=" + nonRelevantReel.NonRelevantDefectStore.Count);

                            // Check whether at least one non-relevant defect is found, 
                            // then start updater,
                            // else leave.
                            if (nonRelevantReel.NonRelevantDefectStore != null)
                            {
                                // Entries without pending defects are skipped here; they are not
                                // removed from the store.
                                if ((nonRelevantReel.NonRelevantDefectStore.Any())
                                    && (currReelAccess != null))
                                {
                                    // Only reels that are no longer held by the current reel access are updated.
                                    if (!currReelAccess.ContainsReel(nonRelevantReel.ReelId))
                                    {
                                        // Reels still held by the live access receive their stored
                                        // changes through UpdateNonrelevantDefects on the editable
                                        // reel; only reels the live access has released are
                                        // written back from here.
                                        Log.Save(Log.LogType.ISDT, Log.LogLevel.DEBUG, this,
                                            "GetOrderSummary",
                                            "not possible to update since ... order not available via dataserver");

                                        // Lock access to last summary data (member of base class DataQuery) 
                                        // while checking ...
                                        lock (_lockAccessToLastSummaryData)
                                        {
                                            // The enclosing lock on the same object is already
                                            // held by this thread, so this nested lock re-enters
                                            // without blocking.
                                            Log.Save(Log.LogType.ISDT, Log.LogLevel.DEBUG, this,
                                                "GetOrderSummary",
                                                "checking order availability");

                                            // The reel counts as saved only when the stored
                                            // summary lists it under its order; otherwise the
                                            // entry waits for a later call.
                                            if (_lastCurrentReelSummaryData.ContainsKey(nonRelevantReel.OrderId))
                                            {
                                                Dictionary<string, AvailableReelData> reels =
                                                    _lastCurrentReelSummaryData[nonRelevantReel.OrderId].GetReels();
                                                if (reels != null)
                                                {
                                                    if (reels.ContainsKey(nonRelevantReel.ReelId))
                                                    {
                                                        isSavedReelCompleted = true;
                                                    }
                                                }
                                            }
                                        }

                                        if (isSavedReelCompleted)
                                        {
                                            Log.Save(Log.LogType.ISDT, Log.LogLevel.INFORMATION, 
                                                "QUABERIADataQuery", 
                                                "auto update nonrelevantDefects discovered orderID=" 
                                                + nonRelevantReel.OrderId + " reelId=" + nonRelevantReel.ReelId, "");

                                            // Set before the worker starts, so any call that
                                            // reaches the check above while it runs skips the
                                            // whole block.
                                            autoUpdateRunning = true;
                                            // The descriptor instance itself is the worker
                                            // argument and comes back in the result, so the
                                            // completion handler removes exactly this object from
                                            // the store.
                                            var worker = new BackgroundWorker();
                                            worker.DoWork += WorkerThread_AutoUpdateNonRelevant;
                                            worker.RunWorkerCompleted += WorkerThread_AutoUpdateNonRelevantDone;
                                            worker.RunWorkerAsync(nonRelevantReel);
                                            break; // only one per ReelID and calling cycle
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Log.Save(Log.LogType.ISDT, Log.LogLevel.ERROR, this, "GetOrderSummary", e.ToString());
            }
            #endregion finally

            return orderSummary;
        }

        /// <summary>
        /// Auto update non relevant defect protocols.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void WorkerThread_AutoUpdateNonRelevant(object sender, DoWorkEventArgs e)
        {
            #region Log

            // Stays false when the argument is null or an exception is thrown, so the result then
            // reports failure.
            bool success = false;

            Log.Save(Log.LogType.ISDT, Log.LogLevel.INFORMATION, "Async worker ID-DT: ", "Started ... ", "");

            #endregion Log

            #region try
            try
            {
                // The argument is the NonRelevantDefectDesc passed to RunWorkerAsync by
                // GetOrderSummary.
                NonRelevantDefectDesc args = (NonRelevantDefectDesc)e.Argument;

                if (args != null)
                {
                    success = OpenAndUpdateNonrelevantDefects(args);
                }
            }
            #endregion try

            #region catch
            catch
            {
                e.Result = new object[] { e.Argument, false };
            }
            #endregion catch

            // On every path the result ends as the pair of the original argument and the success
            // flag, which is the shape the completion handler checks before acting.
            e.Result = new object[] { e.Argument, success };

            Log.Save(Log.LogType.ISDT, Log.LogLevel.INFORMATION, "Async worker ID-DT: ", "end ... ",
                "success=" + success.ToString());
        }

        /// <summary>
        /// Clear auto update non relevant defect protocols.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void WorkerThread_AutoUpdateNonRelevantDone(object sender, RunWorkerCompletedEventArgs e)
        {
            Log.Save(Log.LogType.ISDT, Log.LogLevel.INFORMATION, "Async worker ID-DT Done: ", "Started ... ", "");

            // Checks that the result is the two-element array built by the worker, descriptor
            // first and bool second; each failed check is only logged.
            if (e.Result.GetType() == typeof(Object[]))
            {
                Object[] args = (Object[])e.Result;

                if (args.Length == 2)
                {
                    if (args[0].GetType() == typeof(NonRelevantDefectDesc))
                    {
                        if (args[1].GetType() == typeof(bool))
                        {
                            NonRelevantDefectDesc nonRelevantDefects = (NonRelevantDefectDesc)args[0];
                            bool success = (bool)args[1];
                            // Only a successful write-back removes the entry; after a failure it
                            // stays in the store and a later GetOrderSummary can try it again.
                            if (success)
                            {
                                // remove from store
                                lock (nonRelevantDefectsStore)
                                {
                                    // Removal is by reference, using the same instance that was
                                    // handed to the worker.
                                    nonRelevantDefectsStore.Remove(nonRelevantDefects);
                                }

                                // timing problem, the order might have been updated lately,
                                // if the order and the current order equal the non-relevant defects order id, no unlocking shall be made.
                                if ((nonRelevantDefects.OrderId != this.OrderId) ||
                                    (nonRelevantDefects.OrderId != this.GetCurrOrderId()))
                                {
                                    // The unlock is skipped only when the descriptor's order
                                    // equals both the base OrderId and the current order id; every
                                    // other combination unlocks the reel. Since the entry was just
                                    // removed, the ReelCompleted filter in UnlockReels now depends
                                    // only on dataserver availability.
                                    UnlockReels(nonRelevantDefects.OrderId, new List<string> { nonRelevantDefects.ReelId });
                                }
                            }

                            // Cleared whether the write-back succeeded or failed, so the next
                            // GetOrderSummary can start another worker.
                            autoUpdateRunning = false;
                        }
                        else
                        {
                            Log.Save(Log.LogType.ISDT, Log.LogLevel.INFORMATION,
                                "Async worker ID-DT Done: ", "Result bad use ... ", "");
                        }
                    }
                    else
                    {
                        Log.Save(Log.LogType.ISDT, Log.LogLevel.INFORMATION,
                            "Async worker ID-DT Done: ", "Result bad use ... ", "");
                    }
                }
                else
                {
                    Log.Save(Log.LogType.ISDT, Log.LogLevel.INFORMATION,
                        "Async worker ID-DT Done: ", "Result bad use ... ", "");
                }
            }
            else
            {
                Log.Save(Log.LogType.ISDT, Log.LogLevel.INFORMATION,
                    "Async worker ID-DT Done: ", "Result bad use ... ", "");
            }
        }

        /// <summary>
        /// Open protocols and start update process of old protocols defect status.
        /// </summary>
        /// <param name="nonRelevantDefects"></param>
        private bool OpenAndUpdateNonrelevantDefects(NonRelevantDefectDesc nonRelevantDefects)
        {
            // True only when at least one defect changed and both the reel close and the
            // reel-in-order close succeed; a reel with no changed defects returns false although
            // nothing failed, so its entry stays in the store.
            bool success = false;

            if (nonRelevantDefects != null)
            {
                // The same key is passed to every open, load and close call below, so they all
                // address the same order access.
                string accessKey = "NonRelevantDefectsUpdate";

                try
                {
                    Log.Save(Log.LogType.ISDT, Log.LogLevel.DEBUG,
                        "Async worker ID-DT: ", "update not relevant defects task starting ... ", "");

                    // 1. Open related order
                    if (!DoOpenOrderAccess(nonRelevantDefects.OrderId, accessKey))
                    {
                        // An order that cannot be opened ends the procedure before any reel is
                        // loaded.
                        Log.Save(Log.LogType.ISDT, Log.LogLevel.ERROR, this, "Async worker ID-DT: ",
                            "order not found: " + nonRelevantDefects.OrderId);
                        return false; // stop procedure
                    }
                }
                catch (Exception e)
                {
                    Log.Save(Log.LogType.ISDT, Log.LogLevel.ERROR,
                        this, "Async worker ID-DT: failed: ", e.ToString());
                    return false;
                }

                // Declared outside the try so the catch can cancel the reel close when loading got
                // that far.
                ReelData akReelData = null;
                try
                {
                    // 2a. auto update non-relevant defect(s)
                    ReelDataAccess reelDataAccess = null;
                    string reelDataXmlData;

                    ReelData.ReturnMode returnMode = ReelData.ReturnMode.eFailure;
                    ReelData.Status reelStatus = new ReelData.Status();            // No use

                    Log.Save(Log.LogType.ISDT, Log.LogLevel.DEBUG,
                        "Async worker ID-DT: ", "update nonrelevant defects: opening reel ...", "");

                    // Loads only the single reel named in the descriptor, yielding its XML and a
                    // reel access object for building ReelData.
                    returnMode = DoLoadReelData(nonRelevantDefects.OrderId, accessKey,
                        new string[] { nonRelevantDefects.ReelId },
                        false,
                        false,
                        "", "", out reelDataXmlData, out reelDataAccess);
                    if ((returnMode == ReelData.ReturnMode.eFailure) || (reelDataAccess == null))
                    {
                        Log.Save(Log.LogType.ISDT, Log.LogLevel.ERROR,
                            this, "Async worker ID-DT: ", "failed to load reel " + nonRelevantDefects.ReelId);
                        return false; // stop procedure
                    }

                    // The reel is rebuilt from the loaded XML in production mode, top to bottom;
                    // the return mode and status written by this constructor are not checked.
                    akReelData = new ReelData(reelDataXmlData,
                        ReelData.ApplicationMode.eProduction, "", "",
                        reelDataAccess, ReelData.ReelDirectionMode.eTopToBottom,
                        out returnMode, out reelStatus);

                    bool modified = false;

                    // The store is locked while the descriptor's defects are read, so a
                    // DefectSetStatus call on another thread cannot add to the list during the
                    // loop.
                    lock (nonRelevantDefectsStore)
                    {
                        Log.Save(Log.LogType.ISDT, Log.LogLevel.DEBUG,
                            "Async worker ID-DT: ", "update nonrelevant defects: ", "");

                        // update old reel
                        if (nonRelevantDefects.NonRelevantDefectStore != null)
                        {
                            // Every stored defect is set to accepted; the |= keeps modified true
                            // as soon as any one call reports a change.
                            foreach (KeyValuePair<string, NonRelevantDefect> entry in
                                nonRelevantDefects.NonRelevantDefectStore)
                            {
                                // Update defect specified in the inspection module,
                                // matching to the string key = the defect id,
                                // new status = Accepted,
                                // lane id as specified.
                                modified |= akReelData.DefectSetStatus(entry.Value.Module,
                                    entry.Key, DefectData.DefectStatusType.eAccepted, entry.Value.LaneId);
                            }
                        }
                    }

                    string reelId = akReelData.Id;

                    if (modified)
                    {
                        // 2b. update reel at disk and close it.
                        AllProdProtocolDataAccess analyzeData = null;
                        ReelLanesLengthStats reelLanesLengthStats = null;
                        // Closing as finished yields the analysis data and lane length statistics
                        // that DoCloseReel records against the order; if the reel close fails, the
                        // order-level close is not attempted and success stays false.
                        success = akReelData.Close(ReelData.Status.eFinished, out analyzeData, out reelLanesLengthStats);
                        if (success)
                        {
                            // 2c. close the reel within the order
                            success = DoCloseReel(nonRelevantDefects.OrderId, accessKey,
                                reelId, analyzeData, reelLanesLengthStats);
                        }
                    }
                    else
                    {
                        // cancel of the reel close
                        akReelData.CancelClose();
                    }

                    // 3. close old order
                    DoCloseOrder(nonRelevantDefects.OrderId, accessKey);
                    // Cleared only after DoCloseOrder returns; if that call throws, the catch
                    // still sees the reel, cancels its close and closes the order once more.
                    akReelData = null;
                }
                catch (Exception e)
                {
                    Log.Save(Log.LogType.ISDT, Log.LogLevel.ERROR,
                        this, "failure needs investigation: ", e.ToString());

                    // cancel of reel close if the reel was opened
                    if (akReelData != null)
                    {
                        akReelData.CancelClose();
                        akReelData = null;
                    }

                    // 3. close old order
                    DoCloseOrder(nonRelevantDefects.OrderId, accessKey);

                    // Any exception makes the whole write-back count as failed, so the completion
                    // handler keeps the entry.
                    success = false;
                }
            }

            return success;
        }

        /// <summary>
        /// Loads the reel either from the current reel access or, if not available there, from disk.
        /// </summary>
        /// <param name="reelId"></param>
        /// <returns></returns>
        public ReelData.ReturnMode LoadReelData(string reelId)
        {
            // Failure is the default; it is replaced by the live-access outcome or by the disk
            // load result.
            ReelData.ReturnMode returnStatus = ReelData.ReturnMode.eFailure;
            lock (_lockAccessToQUABERIADataQuery)
            {
                // always false at entry, assuming loading a new reel from disk
                isCurrentReelDataAccess = false;

                if (currReelAccess != null)
                {
                    // The live access is pruned with RemoveWhatPossible before it is asked whether
                    // it still holds the reel.
                    currReelAccess.RemoveWhatPossible();

                    if (currReelAccess.ContainsReel(reelId))
                    {
                        Log.Save(Log.LogType.ISDT, Log.LogLevel.INFORMATION, this, "LoadReelData",
                            "Reel ID: " + reelId + " ~took reelData from currReelAccess");

                        ReelData reelData = currReelAccess.GetReelData(reelId);

                        // reel data taken from the current reel access
                        isCurrentReelDataAccess = true;
                        // Pushed even when the live access returns null; the flag then stays true,
                        // so no disk load follows and the result is eReelNotAvailable.
                        ReelDataPush(reelData);         // base class encapsulation

                        if (reelData != null)
                        {
                            Log.Save(Log.LogType.ISDT, Log.LogLevel.INFORMATION, this, "LoadReelData",
                                "Reel ID: " + reelId + " ~loaded OK.");
                            returnStatus = ReelData.ReturnMode.eOK;
                        }
                        else
                        {
                            Log.Save(Log.LogType.ISDT, Log.LogLevel.WARNING, this, "LoadReelData",
                                "Reel ID: " + reelId + " failed to load");
                            returnStatus = ReelData.ReturnMode.eReelNotAvailable;
                        }
                    }
                }

                if (!isCurrentReelDataAccess)
                {
                    Log.Save(Log.LogType.ISDT, Log.LogLevel.INFORMATION, this, "LoadReelData",
                        "Reel ID: " + reelId + " ~new reel on disk to load");

                    // Disk fallback: a single-reel load in top-to-bottom direction whose return
                    // mode becomes the result.
                    returnStatus = LoadReelDataForEditor(new string[] { reelId },
                        ReelData.ReelDirectionMode.eTopToBottom, "", "");
                }

                // Reapplies stored non-relevant defect changes for this order and reel to the
                // newly loaded data, whichever source it came from; its result does not change the
                // return value.
                UpdateNonrelevantDefects();
            }
            return returnStatus;
        }

        /// <summary>
        /// Sets the current order and resets the current reel access to it.
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public string SetCurrentOrderLocationId(string value)
        {
            string currOrderId = null;

            #region try
            try
            {
                lock (_lockAccessToQUABERIADataQuery)
                {
                    // Process the complete open order procedure.
                    currOrderId = base.SetCurrentOrderLocationId(value);

                    // The live access is retargeted only when both the requested value and the id
                    // returned by the base are non-empty; otherwise it keeps pointing at the
                    // previous order.
                    if ((value != null) && (value != "")
                        && (currOrderId != null) && (currOrderId != ""))
                    {
                        if (currReelAccess != null)
                        {
                            currReelAccess.Reset(currOrderId);
                        }
                    }
                }
            }
            #endregion try

            #region catch
            catch (Exception e)
            {
                Log.Save(Log.LogType.ISDT, Log.LogLevel.ERROR, this, "Saveoperation completed OK on: ", e.ToString());

                // Reset
                currOrderId = null;
            }
            #endregion catch

            // Null after an exception, otherwise whatever the base returned.
            return currOrderId;
        }

        /// <summary>
        /// Completes the specified reel of the current reel access.
        /// </summary>
        /// <param name="protId"></param>
        public void CompleteCurrReel(string protId)
        {
            // Takes the same lock as GetOrderSummary, so a live reel is never completed while a
            // summary is being merged from it.
            lock (_lockAccessToQUABERIADataQuery)
            {
                currReelAccess.CompleteReel(protId);
            }
        }

        /// <summary>
        /// Completes all reels of the current reel access.
        /// </summary>
        public void CompleteAllReels()
        {
            // Serialized with the merge and loading members through the shared lock.
            lock (_lockAccessToQUABERIADataQuery)
            {
                currReelAccess.CompleteReels();
            }
        }

        /// <summary>
        /// Propagates an update push for the current process order.
        /// </summary>
        /// <param name="currReel">Updated information that shall be stored.</param>
        /// <param name="protPath">Path of the protocol.</param>
        public void UpdateCurrReelContent(XElement currReel, string protPath)
        {
            lock (_lockAccessToQUABERIADataQuery)
            {
                try
                {
                    // Update returns the id of the reel the pushed content belongs to, which is
                    // compared with the editable reel below.
                    string reelId = currReelAccess.Update(currReel, protPath);
                    // The editable copy is refreshed only when it was taken from the live access
                    // and is this very reel; a reel loaded from disk is never overwritten by live
                    // pushes.
                    if (isCurrentReelDataAccess)
                    {
                        if (GetReelId() == reelId)
                        {
                            ReelDataPush(currReelAccess.GetReelData(reelId));

                            // The refreshed data comes from the live access, so stored status
                            // changes for this order and reel are applied to it again.
                            UpdateNonrelevantDefects();
                        }
                    }
                }
                catch (Exception e)
                {
                    // On any failure the live access is reinitialized with Init.
                    Log.Save(Log.LogType.ISDT, Log.LogLevel.ERROR, this, "UpdateCurrReelContent", e.ToString());

                    // Rewind
                    currReelAccess.Init();
                }
            }
        }

        // Checks if the opened reel is still ongoing.
        public bool IsOpenReelOngoing()
        {
            lock (_lockAccessToQUABERIADataQuery)
            {
                try
                {
                    if (IsReelAccessValid())
                    {
                        if (isCurrentReelDataAccess)                 // Check that the reel data is taken from the current reel access
                        {
                            return currReelAccess.IsReelDataOngoing(GetReelId());
                        }
                    }
                }
                catch (Exception e)
                {
                    Log.Save(Log.LogType.ISDT, Log.LogLevel.WARNING, this, "IsOpenReelOngoing", e.ToString());
                }
            }

            // False when no reel access is valid, when the reel was loaded from disk, or after an
            // exception.
            return false;
        }

        // Checks if the opened reel is the one still in production.
        public bool IsOpenReelInProduction()
        {
            lock (_lockAccessToQUABERIADataQuery)
            {
                try
                {
                    if (IsReelAccessValid() && isCurrentReelDataAccess)
                    {
                        // Compares the live access's production reel key with the editable reel
                        // id; a disk-loaded reel always yields false.
                        return currReelAccess.ReelKeyInProduction == GetReelId();
                    }
                }
                catch (Exception e)
                {
                    Log.Save(Log.LogType.ISDT, Log.LogLevel.WARNING, this, "IsOpenReelInProduction", e.ToString());
                }
            }

            return false;
        }

        /// <summary>
        /// A reel counts as completed when the dataserver can provide it and no stored non-relevant
        /// defect changes are pending for it; UnlockReels uses this as its filter.
        /// </summary>
        public bool ReelCompleted(string orderId, string reelId)
        {
            return (IsReelAvailableViaDataserver(orderId, reelId) 
                && (NonStoredDefectManipulations(orderId, reelId) == false));
        }

        /// <summary>
        /// Checks for non-saved defect status on another protocol (than the 'current protocol' handling.
        /// </summary>
        /// <param name="orderId"></param>
        /// <param name="reelId"></param>
        /// <returns></returns>
        private bool NonStoredDefectManipulations(string orderId, string reelId)
        {
            // Scans every entry without stopping early; any entry for this order and reel holding
            // at least one stored defect makes the result true.
            bool isAvailableForUpdate = false;

            lock (nonRelevantDefectsStore)
            {
                foreach (var nonRelevant in nonRelevantDefectsStore)
                {
                    if (nonRelevant.OrderId == orderId)
                    {
                        if (nonRelevant.ReelId == reelId)
                        {
                            if (nonRelevant.NonRelevantDefectStore.Any())
                            {
                                isAvailableForUpdate = true;

                                Log.Save(Log.LogType.ISDT, Log.LogLevel.DEBUG,
                                    this, "NonStoredDefectManipulations:",
                                    "in ordeId=" + orderId + " with reelId=" + reelId
                                    + " not saved defect status=" + isAvailableForUpdate.ToString());
                            }
                        }
                    }
                }
            }
            return isAvailableForUpdate;
        }

        /// <summary>
        /// Reset the reelStatus of the specified reels, caller is responsible for that a 'locked' order is visible at client query;
        /// the order will not be unlocked.
        /// </summary>
        /// <param name="orderId"></param>
        /// <param name="reelIds"></param>
        /// <returns></returns>
        public bool UnlockReels(string orderId, List<string> reelIds)
        {
            // Never set to true; the base result is returned only when at least one reel passes
            // the filter, and false otherwise.
            bool unlocked = false;
            if (reelIds != null)
            {
                List<string> reelIdsToUnlock = new List<string>();
                // Example: for reels A and B where B still has pending non-relevant defects, only
                // A passes and is handed to the base.
                foreach (string reelId in reelIds)
                {
                    if (ReelCompleted(orderId, reelId))
                    {
                        reelIdsToUnlock.Add(reelId);
                    }
                }

                if (reelIdsToUnlock.Any())
                {
                    Log.Save(Log.LogType.ISDT, Log.LogLevel.DEBUG,
                        this, "UnlockReels: ",
                        "in ordeId=" + orderId + " with reelId=" + reelIdsToUnlock[0] + " ... "
                        + reelIdsToUnlock.Count + " packages/reels");


                    return base.UnlockReels(orderId, reelIdsToUnlock);
                }
            }

            return unlocked;
        }

        /// <summary>
        /// Reset the reelStatus of all reels in specified order, caller is responsible for that a 'locked' order is visible at client query;
        /// the order will not be unlocked.
        /// </summary>
        /// <param name="orderId"></param>
        /// <returns></returns>
        public bool UnlockReels(string orderId)
        {
            bool unlocked = false;

            string reelKeyInProduction;
            // Goes through GetOrderSummary, so the merge there, and any unlock or background start
            // it triggers, happens before the reel list is read.
            ClientAvailableData availableSummaryData = GetOrderSummary(orderId, out reelKeyInProduction);

            Log.Save(Log.LogType.ISDT, Log.LogLevel.DEBUG,
                this, "UnlockReels: ",
                "preparing for unlock reels in ordeId=" + orderId + "reelKeyInProduction=" + reelKeyInProduction);

            if (availableSummaryData != null)
            {
                if (availableSummaryData.ContainsKey(orderId))
                {
                    Dictionary<string, AvailableReelData> currOrderReels = availableSummaryData[orderId].GetReels();
                    if (currOrderReels != null)
                    {
                        // All reels of the merged summary are offered; the list overload keeps
                        // only those that ReelCompleted accepts.
                        unlocked = UnlockReels(orderId, currOrderReels.Keys.ToList<string>());
                    }

                    Log.Save(Log.LogType.ISDT, Log.LogLevel.DEBUG,
                        this, "UnlockReels: ",
                        string.Format("(currOrderReels != null)= {0} unlocked={1}",
                            (currOrderReels != null), unlocked));
                }
            }

            return unlocked;
        }

        /// <summary>
        /// Stores the defect status change as a non-relevant defect of the current order/reel
        /// and calls the same procedure within the base class.
        /// </summary>
        /// <param name="module"></param>
        /// <param name="defId"></param>
        /// <param name="newStatus"></param>
        /// <param name="laneId"></param>
        /// <returns></returns>
        public bool DefectSetStatus(InspectionModules module, string defId, DefectData.DefectStatusType newStatus, string laneId = null)
        {
            bool success = false;

            lock (_lockAccessToQUABERIADataQuery)
            {
                #region try
                try
                {
                    // Without a valid reel access neither the store nor the base is touched, and
                    // false is returned.
                    if (this.IsReelAccessValid())
                    {
                        if (nonRelevantDefectsStore != null)
                        {
                            // Lock access to non-relevant defect status store.
                            lock (nonRelevantDefectsStore)
                            {
                                NonRelevantDefectDesc foundNRDefDesc = null;
                                // The first entry matching the current order and reel is used; the
                                // search stops there.
                                foreach (var entry in nonRelevantDefectsStore)
                                {
                                    if (entry.OrderId == this.OrderId)
                                    {
                                        if (entry.ReelId == this.GetReelId())
                                        {
                                            foundNRDefDesc = entry;
                                            break;
                                        }
                                    }
                                }

                                // New entries are created only for reels taken from the live
                                // access; for a disk-loaded reel only an existing entry for the
                                // same order and reel is updated.
                                if ((foundNRDefDesc == null) && (isCurrentReelDataAccess))
                                {
                                    // a new description of the current order/reel shall be added
                                    foundNRDefDesc = new NonRelevantDefectDesc(this.OrderId, this.GetReelId());
                                    nonRelevantDefectsStore.Add(foundNRDefDesc);
                                }

                                if (foundNRDefDesc != null)
                                {
                                    // Records the change under the defect id; the returned flag
                                    // does not affect the result.
                                    bool ok = foundNRDefDesc.UpdateDefectStatusList(
                                        module, defId, newStatus, laneId);
                                }
                            }
                        }

                        // Runs after the change is recorded, outside the store lock but still
                        // inside the class lock; its result is the return value.
                        success = base.DefectSetStatus(module, defId, newStatus, laneId);
                    }
                }
                #endregion try

                #region catch
                catch (Exception e)
                {
                    Log.Save(Log.LogType.ISDT, Log.LogLevel.ERROR,
                        this, "DefectSetStatus", e.ToString());

                    success = false;
                }
                #endregion catch
            }
            return success;
        }

        /// <summary>
        /// Applies the stored non-relevant defects of the current order/reel
        /// to the loaded reel, setting their status to accepted.
        /// </summary>
        /// <returns></returns>
        internal bool UpdateNonrelevantDefects()
        {
            bool success = false;
            // C# locks are re-entrant per thread, so the nested DefectSetStatus calls below can
            // take the class lock and the store lock again without blocking.
            lock (_lockAccessToQUABERIADataQuery)
            {
                if (nonRelevantDefectsStore != null)
                {
                    if (IsReelAccessValid())
                    {
                        // Lock access to non-relevant defect status store.
                        lock (nonRelevantDefectsStore)
                        {
                            // Each stored defect is applied through this class's DefectSetStatus,
                            // which records it again in the same entry and then calls the base.
                            foreach (var entry in nonRelevantDefectsStore)
                            {
                                if (entry.OrderId == this.OrderId)
                                {
                                    if (entry.ReelId == this.GetReelId())
                                    {
                                        // An entry without a defect dictionary ends the search for
                                        // this order and reel.
                                        if (entry.NonRelevantDefectStore == null)
                                        {
                                            break;
                                        }
                                        // Iterate through all listed non relevant defects
                                        foreach (KeyValuePair<string, NonRelevantDefect> defect in entry.NonRelevantDefectStore)
                                        {
                                            // Update defect specified in the inspection module,
                                            // matching to the string key = the defect id,
                                            // new status = Accepted,
                                            // lane id as specified.
                                            success = DefectSetStatus(defect.Value.Module,
                                                defect.Key, DefectData.DefectStatusType.eAccepted, defect.Value.LaneId);
                                        }
                                        // Stops after the matching entry; success reflects only
                                        // the last DefectSetStatus call and stays false when the
                                        // entry holds no defects.
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return success;
        }

        /// <summary>
        /// Saves and closes the reel.
        /// </summary>
        /// <param name="status"></param>
        public ReelData.ReturnMode SaveAndClose(ReelData.Status status)
        {
            // Starts as eOK, so a live-access reel whose order access closes returns eOK without
            // any save.
            ReelData.ReturnMode returnStatus = ReelData.ReturnMode.eOK;

            lock (_lockAccessToQUABERIADataQuery)
            {
                #region try
                try
                {
                    // A reel taken from the live access is not saved here; only its reference
                    // images are dropped and the order access is closed.
                    if (isCurrentReelDataAccess)
                    {
                        // Remove any existing ref. images in RAM if loaded
                        ClearReelRefImages();  

                        if (!CloseOrderAccess())
                        {
                            returnStatus = ReelData.ReturnMode.eFailure;
                        }
                    }
                    else
                    {
                        // The base result is returned: STATE_OK (eOK) when saved, STATE_ERROR
                        // otherwise.
                        returnStatus = base.SaveAndClose(status);
                    }
                }
                #endregion try

                #region catch
                catch (Exception e)
                {
                    Log.Save(Log.LogType.ISDT, Log.LogLevel.ERROR,
                        this, "failure needs investigation: ", e.ToString());

                    // Reset
                    returnStatus = ReelData.ReturnMode.eExceptionError;
                }
                #endregion catch
            }

            return returnStatus;
        }

        /// <summary>
        /// Saves the reel; returns false on failure.
        /// </summary>
        /// <returns></returns>
        public bool SaveReel()
        {
            // Serializes the base save with the other members and turns an exception into false.
            lock (_lockAccessToQUABERIADataQuery)
            {
                #region try
                try
                {
                    return base.SaveReel();
                }
                #endregion try

                #region catch
                catch (Exception e)
                {
                    Log.Save(Log.LogType.ISDT, Log.LogLevel.ERROR,
                        this, "SaveReel: ", e.ToString());
                }
                #endregion catch
            }

            return false;
        }

        /// <summary>
        /// Updates the packages of the specified reels in the order.
        /// </summary>
        /// <param name="orderId"></param>
        /// <param name="reelIds"></param>
        /// <returns></returns>
        public bool UpdatePackages(string orderId, List<string> reelIds)
        {
            // Serializes the base package update with the other members and turns an exception
            // into false.
            lock (_lockAccessToQUABERIADataQuery)
            {
                #region try
                try
                {
                    return base.UpdatePackages(orderId, reelIds);
                }
                #endregion try

                #region catch
                catch (Exception e)
                {
                    Log.Save(Log.LogType.ISDT, Log.LogLevel.ERROR,
                        this, "UpdatePackages: ", e.ToString());
                }
                #endregion catch
            }

            return false;
        }

        /// <summary>
        /// Called when here is an operator cancel - or if not possible to make saveAndClose.
        /// </summary>
        public bool Cancel()
        {
            // Unlike most other members, Cancel takes no lock.
            bool ret = false;

            // Editable data loaded from disk is discarded through ReelDataCancel, while data taken
            // from the live access is not cancelled; in both cases the reference images are
            // cleared and the order access is closed, and that close result is returned.
            if (!isCurrentReelDataAccess)
            {
                ReelDataCancel();
            }

            ClearReelRefImages();           // Remove any existing ref. images in RAM if loaded

            ret = CloseOrderAccess();

            return ret;
        }
    }
}
