/*
 * Handles requests to open or close a reel that arrive as a semicolon-separated string, loads the
 * reel's data on a BackgroundWorker and, when the load completes, either refreshes the display and
 * table ports, applies a close that was deferred, or starts the newest pending request. The flags
 * openReelThreadRunning, closeReelAfterLoad and reelDataManipulationDone, together with the
 * pending pair currentOrderToOpen/currentReelToOpen, are shared by the request handler, the worker
 * and its completion callback so that only one load runs at a time. The same class serves the
 * defect class definitions as colored records and builds a defect table list that merges defect
 * keys with error sample measures by position; the remaining table callbacks only log.
 */
using System;
using lanlador;
using SyraTro.Data.Query;
using System.Collections.Generic;
using SyraTro.Logging;
using SyraTro.Reel;
using SyraTro.Misc;
using System.ComponentModel;
using System.Threading;
using System.Linq;

namespace SyraTro.SrbDataAccess
{
    internal partial class SrbInterface : ToolComp
    {

        #region Open Reel Handling

        /// <summary>
        /// Entry point for open/close requests. An empty value closes the current reel, at once or
        /// after a running load. A value with at least three ';' fields opens a reel. A null value,
        /// or one with fewer fields, only resets the pending request.
        /// </summary>
        public void QAPostOrderReelId_onDeliver(IfPost iact, PfRep pfr, string val)
        {
            Write2Console("QAPostOrderReelId_onDeliver() Enter");

            // Clearing the pending pair first means an empty or rejected request drops any request
            // queued during a running load. WorkerThread_ReelLoaded reads this empty order to
            // decide whether a deferred close still applies.
            currentOrderToOpen = currentReelToOpen = "";
            Write2Console("RemoteAccess: New order/reelId " + val);

            Log.Save(Log.LogType.DEBUG_, Log.LogLevel.INFO, this, QUERY_SOURCE_TAG, val);

            if (dataAccess != null && val != null)
            {
                if (val == (""))
                {
                    if (openReelThreadRunning)
                    {
                        // The close is applied by WorkerThread_ReelLoaded once the load is done.
                        closeReelAfterLoad = true;
                        Write2Console("RemoteAccess: Reel Open Thread is busy - close request applied after the load");
                    }
                    else
                    {
                        closeReelData();
                    }
                }
                else
                {
                    // Field 0 is searched for the order tag, field 1 is the default order id and
                    // field 2 onward hold reel ids.
                    string[] OrderReelId = val.Split(';');

                    // Indices 0 to 2 are read below, so anything shorter is ignored without
                    // changing the open reel.
                    if (OrderReelId == null || OrderReelId.Length <= 2)
                    {
                        Write2Console("QAPostOrderReelId_onDeliver() Exit");
                        return;
                    }

                    string tmpOrderId = OrderReelId[1];
                    //Re-added temporarily to fix a hardcoded call to SRB on PQDef
                    int OrderIdx = OrderReelId[0].IndexOf(JALNELIA_ORDER_ID_TAG);

                    // IndexOf gives -1 when the tag is absent and 0 when field 0 starts with it.
                    // Only a later position replaces the order id with the text that follows the
                    // tag.
                    if (OrderIdx > 0)
                    {
                        tmpOrderId = OrderReelId[0].Substring(OrderIdx + JALNELIA_ORDER_ID_TAG.Length);
                    }

                    Log.Save(Log.LogType.DEBUG_, Log.LogLevel.INFO, this, QUERY_SOURCE_TAG, "Stripped order: " + tmpOrderId);

                    // A tag at the start of field 0 accepts field 1 without checking it.
                    // Otherwise, including when the tag is absent, the id must equal
                    // latestReelOrderId.
                    if (OrderIdx == 0 || tmpOrderId == latestReelOrderId)
                    {
                        currentOrderToOpen = tmpOrderId;
                        currentReelToOpen = OrderReelId[2];

                        if (OrderReelId.Length > 3)
                        {
                            // Every second field from index 3 on is appended. For example,
                            // "T;O1;R1;R2;x;R3" gives the reel string "R1,R2,R3", and "x" is
                            // skipped.
                            for (int idx = 3; idx < OrderReelId.Length; idx += 2)
                            {
                                currentReelToOpen += "," + OrderReelId[idx];
                            }
                        }

                        Log.Save(Log.LogType.DEBUG_, Log.LogLevel.INFO, this, QUERY_SOURCE_TAG, "Going to start process for order " + tmpOrderId + ";" + currentReelToOpen);

                        Write2Console("RemoteAccess: Gonna call start reel process...");
                        
                        startReelOpenProcess(tmpOrderId, currentReelToOpen);

                    }
                    else
                    {
                        Log.Save(Log.LogType.DEBUG_, Log.LogLevel.INFO, this, QUERY_SOURCE_TAG, "Order ID not valid for PQDef");
                    }
                }
            }
            else
            {
                Log.Save(Log.LogType.DEBUG_, Log.LogLevel.INFO, this, QUERY_SOURCE_TAG, "Data access is NULL!");
            }

            Write2Console("QAPostOrderReelId_onDeliver() Exit");
            
        }

        /// <summary>
        /// Closes the current reel, opens order access and starts an asynchronous load of reelId.
        /// It is called from the request handler and again from WorkerThread_ReelLoaded when a
        /// newer request is waiting.
        /// </summary>
        private void startReelOpenProcess(string orderId, string reelId)
        {
            Write2Console("startReelOpenProcess() Enter");

            // While a load runs, nothing starts here. The request stays in
            // currentOrderToOpen/currentReelToOpen for WorkerThread_ReelLoaded, so only the last
            // request made while busy survives.
            if (!openReelThreadRunning)
            {
                // The previous reel is released with the same rule as closeReelData: saved as
                // UNLOADED if modified, otherwise cancelled.
                if (reelDataManipulationDone)
                {
                    dataAccess.SaveAndClose(ReelData.Status.UNLOADED);
                }
                else
                {
                    if (dataAccess.Cancel())
                    { }
                }
                reelDataManipulationDone = false;

                Log.Save(Log.LogType.DEBUG_, Log.LogLevel.INFO, this, "Starting reel load process for order", orderId + ";" + reelId);

                Write2Console("RemoteAccess: Gonna call data query layer for order " + orderId);
                // If order access fails, no worker starts and the running flag stays false, so the
                // next request can try again.
                if (dataAccess.OpenOrderProtocolAccess(orderId))
                {
                    // Set before the worker starts so that requests arriving during the load are
                    // queued instead of starting a second load.
                    openReelThreadRunning = true;
                    
                    BackgroundWorker workerThread = new BackgroundWorker();
                    workerThread.DoWork += WorkerThread_LoadReelProtocol;
                    workerThread.RunWorkerCompleted += WorkerThread_ReelLoaded;
                    
                    Write2Console("RemoteAccess: Start async reel load thread... " + reelId);
                    // reelId travels to WorkerThread_LoadReelProtocol as e.Argument.
                    workerThread.RunWorkerAsync(reelId);

                }
           }
            else
            {
                Write2Console("RemoteAccess: Reel Open Thread is busy - Overriding reel [" + currentReelToOpen + "]");
            }

        }

        /// <summary>
        /// Runs on the worker. Any exception cancels the data access and yields NOK, so e.Result
        /// always holds a ReturnMode for the cast in WorkerThread_ReelLoaded.
        /// </summary>
        private void WorkerThread_LoadReelProtocol(object sender, DoWorkEventArgs e)
        {
            Write2Console("WorkerThread_LoadProtocol() Enter");

            ReelData.ReturnMode res = ReelData.ReturnMode.NOK;

            try
            {
                string reelId = (string)e.Argument;
                Write2Console("RemoteAccess: Load reel " + reelId);

                Log.Save(Log.LogType.DEBUG_, Log.LogLevel.INFO, this, "WorkerThread_LoadReelProtocol", reelId);

                res = dataAccess.LoadReelData(reelId);

            }
            catch (Exception e1)
            {

                Write2Console("WorkerThread_LoadReelData() Exception: " + e1.Message.ToString());

                Log.Save(Log.LogType.DEBUG_, Log.LogLevel.INFO, this, "WorkerThread_LoadReelProtocol", e1.ToString());

                if (dataAccess.Cancel())
                { }
                res = ReelData.ReturnMode.NOK;
            }

            e.Result = res;
        }

        /// <summary>
        /// Closes the current reel: saved as UNLOADED if it was modified, otherwise cancelled.
        /// </summary>
        private void closeReelData()
        {
            if (reelDataManipulationDone)
            {
                dataAccess.SaveAndClose(ReelData.Status.UNLOADED);
            }
            else
            {
                if (dataAccess.Cancel())
                { }
            }

            reelDataManipulationDone = false;
        }

        /// <summary>
        /// Completion callback of the load worker. It clears the running flag on every path, then
        /// chooses one outcome: a deferred close, a restart with a newer request, a port refresh,
        /// or nothing on failure.
        /// </summary>
        private void WorkerThread_ReelLoaded(object sender, RunWorkerCompletedEventArgs e)
        {
            Write2Console("WorkerThread_ReelLoaded() Enter");

            Write2Console("RemoteAccess: Reel Open dynamic update...");

            ReelData.ReturnMode res = ReelData.ReturnMode.NOK;
            if (e != null)
            {
                // A null argument is treated as a failed load.
                res = (ReelData.ReturnMode)e.Result;
            }

            // A close delivered during the load is applied now, unless a reel was requested after
            // it: that request closes the loaded reel itself.
            if (closeReelAfterLoad)
            {
                // The flag is cleared in either case. When a newer request is pending, the close
                // is dropped. After a successful load, the comparison below starts that request,
                // and its startReelOpenProcess releases the loaded reel.
                closeReelAfterLoad = false;
                if (currentOrderToOpen == "")
                {
                    openReelThreadRunning = false;
                    closeReelData();
                    return;
                }
            }

            if (res == ReelData.ReturnMode.OK)
            {
                string openedReelId = dataAccess.ReelId;
                string openedOrderId = dataAccess.OrderId;

                Write2Console("RemoteAccess: Reel Open FINISHED SUCCESSFULLY [" + openedReelId + "]");

                Log.Save(Log.LogType.DEBUG_, Log.LogLevel.INFO, this,"WorkerThread_ReelLoaded", openedOrderId + ";" + openedReelId);

                // Cleared before the comparison so that startReelOpenProcess below is not rejected
                // as busy.
                openReelThreadRunning = false;

                if (currentOrderToOpen != null && currentOrderToOpen != "")
                {
                    if (currentReelToOpen != null && currentReelToOpen != "")
                    {
                        if (openedReelId != null && openedReelId != "")
                        {
                            if (openedOrderId != null && openedOrderId != "")
                            {
                                // The reel is compared as the whole comma-joined string against
                                // dataAccess.ReelId. If any of the four values is empty, no
                                // restart happens and the ports are refreshed instead.
                                if (currentOrderToOpen != openedOrderId || currentReelToOpen != openedReelId)
                                {
                                    //Request a new reel load
                                    Log.Save(Log.LogType.DEBUG_, Log.LogLevel.INFO, this, "WorkerThread_ReelLoaded", "Requested different order/reel: " + openedOrderId + ";" + currentOrderToOpen + ";" + openedReelId + ";" + currentReelToOpen);

                                    Write2Console("RemoteAccess: New order/reel requested " + currentReelToOpen);

                                    startReelOpenProcess(currentOrderToOpen, currentReelToOpen);

                                    return;
                                }
                            }
                        }
                    }
                }

                Write2Console("RemoteAccess: Send INF_REFRESH / QUERY_STATE to display and table SRB ports ...");
                // Ports are refreshed only when the loaded reel matches the pending request or no
                // request is pending.
                m_displayReelData.cbValue();
                m_tableDefectData.cbList();
            }
            else
            {
                // On failure, a pending request is not retried and the ports are not refreshed.
                openReelThreadRunning = false;

                Write2Console("RemoteAccess: Reel Open Load FAILED");

                Log.Save(Log.LogType.DEBUG_, Log.LogLevel.INFO, this, "WorkerThread_ReelLoaded", " Load returned ");

            }
        }
        #endregion Open Reel Handling

        public string QADisplayDefectClassDefinition_getInfo(IfDisplay iact)
        {
            Write2Console("QADisplayDefectClassDefinition_getInfo() Enter");

            Write2Console("RemoteAccess: Prepare def classes info");

            return DEF_CLASSES_INFO;

        }
        /// <summary>
        /// Returns one row per defect class: name, color, value type and direction. The record has
        /// zero rows when there is no data access, no valid reel access or no class definition.
        /// </summary>
        public Mrcrd QADisplayDefectClassDefinition_getValue(IfDisplay iact)
        {
            Write2Console("QADisplayDefectClassDefinition_getValue() Enter");

            Rcrddscr rcrdDesc = new Rcrddscr(DEF_CLASSES_NAME_COLUMN + ";Color:RGB24;ValType;ValDirection");

            Mrcrd mrcrd = new Mrcrd(rcrdDesc, 0);

            if (dataAccess != null)
            {
                if (dataAccess.IsReelAccessValid())
                {
                    InspectionDefectClassDefinition inspectClassesDef = dataAccess.GetInspectionClassesDef();

                    if (inspectClassesDef != null)
                    {

                        Dictionary<string, InspectionDefClass> dictDefClass = inspectClassesDef.AllDefClasses;

                        // Rows are sized to the class count and filled in dictionary enumeration
                        // order, with contador as the row index.
                        mrcrd.resize((uint)dictDefClass.Count);

                        uint contador = 0;

                        foreach (string key in dictDefClass.Keys)
                        {

                            InspectionDefClass defClass = dictDefClass[key];

                            mrcrd.set(contador, DEF_CLASSES_NAME_COLUMN, key);

                            ushort[] visColor = defClass.VisColor;

                            Rgb24 VisColor;

                            // Only a three-component color is used, each component cast to a byte.
                            // Any other length gets the fixed fallback color below.
                            if (visColor.Length == 3)
                            {
                                VisColor = new Rgb24((byte)visColor[0],
                                    (byte)visColor[1],
                                    (byte)visColor[2]);
                            }
                            else
                            {
                                VisColor = new Rgb24((byte)34,
                                    (byte)139,
                                    (byte)34);
                            }

                            mrcrd.set(contador, COLOR_FIELD_NAME, VisColor);
                            mrcrd.set(contador, VAL_TYPE_NAME, defClass.ValType.ToString());
                            // ValDirection is true only for HORIZONTAL. Every other orientation
                            // gives false.
                            mrcrd.set(contador, VAL_DIRECTION_NAME, (defClass.ValOrientation == DefClassValOrientation.HORIZONTAL));

                            contador++;
                        }
                    }
                }
            }

            return mrcrd;
        }


        /// <summary>
        /// Declares the table's value columns: the class name column and Color.
        /// </summary>
        public Mstrpair QATableDefectData_getValuedef(IfTable tablePort)
        {
            Write2Console("QATableDefectData_getValuedef() Enter");

            Mstrpair mstrpair = new Mstrpair(DEF_CLASSES_NAME_COLUMN + ";Color");

            return mstrpair;
        }

        /// <summary>
        /// Builds the table item list. Defect keys and the ids of error samples are interleaved by
        /// start position. When there is no valid reel access, the list is empty.
        /// </summary>
        public Mstr QATableDefectData_getItemlist(IfTable tablePort)
        {
            Write2Console("QATableDefectData_getItemlist() Enter");

            Mstr mstr = new Mstr();

            if (dataAccess != null)
            {
                if (dataAccess.IsReelAccessValid())
                {
                    //Get Defects
                    Dictionary<string, DefectGroupData> allDefects = dataAccess.GetAllDefects();

                    SampleInspectionData sampleInspectionData = dataAccess.GetSampleInspectionInfo();
                    List<SampleMeasureData> errorSampleData = null;

                    if (sampleInspectionData != null)
                    {
                        errorSampleData = sampleInspectionData.GetMeasures();
                        if (errorSampleData != null)
                        {
                            // An empty measure list becomes null, so the loops below treat it as
                            // having no samples.
                            if (errorSampleData.Any<SampleMeasureData>())
                            {
                                errorSampleData.Sort(new SampleMeasureSorter());
                            }
                            else
                                errorSampleData = null;
                        }
                    }

                    int errorDefectIdx = 0;

                    if (allDefects != null)
                    {
                        foreach (string key in allDefects.Keys)
                        {
                            // The merge assumes the sorted samples ascend by AbsStartPosition.
                            // Samples that start before this defect come first, and non-error
                            // samples are skipped but still consumed. Example: samples at 5
                            // (error), 12 (non-error), 30 (error) with defects A at 10 and B at 20
                            // give s5, A, B, s30.
                            while (errorSampleData != null && errorDefectIdx < errorSampleData.Count)
                            {
                                if (errorSampleData[errorDefectIdx].AbsStartPosition < allDefects[key].AbsStart())
                                {
                                    if (errorSampleData[errorDefectIdx].IsError())
                                    {
                                        mstr.append(errorSampleData[errorDefectIdx].Id);
                                    }
                                }
                                else
                                {
                                    // Strict less-than means a sample at the same position as the
                                    // defect is listed after it.
                                    break;
                                }

                                errorDefectIdx++;
                            }

                            mstr.append(key);
                        }

                        // Samples left after the last defect are appended, errors only.
                        while (errorSampleData != null && errorDefectIdx < errorSampleData.Count)
                        {
                            if (errorSampleData[errorDefectIdx].IsError())
                            {
                                mstr.append(errorSampleData[errorDefectIdx].Id);
                            }

                            errorDefectIdx++;
                        }
                    }
                    else
                    {
                        // With no defect dictionary, only the error samples are listed, in sorted
                        // order.
                        if (errorSampleData != null)
                        {
                            foreach (var errorMeasurement in errorSampleData)
                            {
                                if (errorMeasurement.IsError())
                                {
                                    mstr.append(errorMeasurement.Id);
                                }
                            }
                        }
                    }
                }
            }

            
            Write2Console(string.Format("QATableDefectData_getItemlist() Exit, returning {0} items", mstr.size()));

            return mstr;
            
        }

        public string QATableDefectData_getCursor(IfTable tablePort)
        {
            Write2Console("QATableDefectData_getCursor() Enter");
            // An empty string reports that no cursor is set.
            return "";
        }

        /// <summary>
        /// This and the following table callbacks only log their entry and change no state.
        /// </summary>
        public void QATableDefectData_onClear(IfTable tablePort, PfRep pfr)
        {
            Write2Console("QATableDefectData_onClear() Enter");
        }

        public void QATableDefectData_onSelect(IfTable tablePort, PfRep pfr, string item)
        {
            Write2Console("QATableDefectData_onSelect() Enter");
        }

        public void QATableDefectData_onSelectAll(IfTable tablePort, PfRep pfr, bool mode)
        {
            Write2Console("QATableDefectData_onSelectAll() Enter");
        }

        public void QATableDefectData_onUpdateCursor(IfTable tablePort, PfRep pfr, string item)
        {
            Write2Console("QATableDefectData_onUpdateCursor() Enter");
        }

        public void QATableDefectData_onQueryState(IfTable tablePort, PfRep pfr, Mstr itemList, Rcrddscr fields)
        {
            Write2Console("QATableDefectData_onQueryState() Enter");
        }

    }
}
