/*
 * Keeps the service-side registry of open order protocols and answers client calls against it.
 * OpenOrderProtocolAccess parses an order file into an OrderProtocolHandle and registers it by
 * order id in a static dictionary. Later calls look the handle up there and delegate to it, and
 * Close removes the entry once no client still holds loaded reports. Most changing calls take a
 * per-order OrderLock, fetch the entry under a short lock on the dictionary, do the work, and
 * release the OrderLock before DataDistributor.SendChangingOrderToClients notifies other clients.
 * A second static dictionary counts external locks, and while an id is counted there
 * OpenOrderProtocolAccess refuses to open it.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Xml;
using System.ServiceModel;

using SyraTro.Reel;

using SyraTro.Logging;

namespace SyraTro.Data.Distributor
{
    /// <summary>
    /// Has no instance fields: both dictionaries are static, so every instance reads and changes
    /// the same open orders and external locks, including the temporary one
    /// RemoveClientRessourceLocks creates.
    /// </summary>
    internal class OrderProtocolAccess : IOrderProtocolAccess
    {
        /// <summary>
        /// holds the informations of oper orders
        /// </summary>
        private static Dictionary<string, OrderInfo> _orderInfoList = new Dictionary<string, OrderInfo>();
        // Needed to enshure the data protocol for
        // the sync-tool to import can't be edited
        // at the same time
        private static Dictionary<string, int> _archiveLockList = new Dictionary<string, int>();
        /// <summary>
        /// service side open order list to check for lock possibility before delete procedure
        /// </summary>
        internal static Dictionary<string, OrderInfo> OrderInfoList
        {
            // Returns the live dictionary, not a copy, so lock(OrderInfoList) and
            // lock(_orderInfoList) take the same monitor. Code outside this class that locks on it
            // is serialized with the methods here.
            get { return _orderInfoList; }
        }

        /// <summary>
        /// to check for established connnection, in the ClientConnectDialogue
        /// to check for active connection
        /// </summary>
        /// <returns></returns>
        public bool CheckConnection()
        {
            // Performs no check and always answers true, so a caller learns only that the call
            // itself completed.
            return true;
        }

        /// <summary>
        /// open oper order protocol
        /// </summary>
        /// <param name="orderId">order number</param>
        /// <param name="client"></param>
        /// <returns>true if order could be opened or is already opened</returns> 
        public bool OpenOrderProtocolAccess(string orderId, string client)
        {
            bool succeed = false;

            try
            {
                // Any external lock count for this id refuses the open before the OrderLock is
                // even tried; the refusal is logged at DEBUG and returns false.
                if (!IsLockedFromExternal(orderId))
                {
                    // Enshure the init is complete
                    OrderLock orderLock = new OrderLock();
                    // LockForId answers false when the order cannot be taken now. This path then
                    // gives up at once with false instead of waiting, and the log text says the
                    // client will retry.
                    if (orderLock.LockForId(orderId))
                    {
                        try
                        {
                            bool isOrderOpened = false;
                            // Only the membership test runs under the dictionary lock; reading and
                            // parsing the order file below happen outside it while the OrderLock
                            // is still held.
                            lock (OrderInfoList)
                            {
                                isOrderOpened = _orderInfoList.ContainsKey(orderId);
                            }

                            // An order already in the dictionary counts as success for this client
                            // as well. Opening records nothing per client; that only happens when
                            // reports are loaded.
                            if (!isOrderOpened)
                            {
                                // A null path means no order file was found for the id, which is
                                // logged as an error and answered with false.
                                string absOrderFile = DataDistributor.GetOrderFileFromId(orderId);
                                if (absOrderFile != null)
                                {
                                    OrderProtocolHandle orderProtHandle = new OrderProtocolHandle(absOrderFile, null);
                                    // The id parsed from the file must equal the requested id
                                    // exactly. On a mismatch the handle is dropped, nothing is
                                    // registered and false is returned.
                                    if (orderId == orderProtHandle.Id)
                                    {
                                        OrderInfo orderInfo = new OrderInfo(orderProtHandle);
                                        // Dictionary.Add throws on a key already present, which
                                        // the inner catch turns into a logged error and a false
                                        // result.
                                        lock (_orderInfoList)
                                        {
                                            _orderInfoList.Add(orderProtHandle.Id, orderInfo);
                                        }
                                        DataDistributor.WriteMessage(Log.LogLevel.DEBUG, "Protocol to order " + orderId + " successfully opened for client: " + client);
                                        succeed = true;
                                    }
                                    else
                                    {
                                        DataDistributor.WriteMessage(Log.LogLevel.ERROR, "Protocol to order " + orderId + " could not be opened for client: " + client);
                                        succeed = false;
                                    }
                                }
                                else
                                {
                                    DataDistributor.WriteMessage(Log.LogLevel.ERROR, "Order file for order number " + orderId + " could not be opened, no landmarks file on archive. Send informations will not be complete. Client: " + client);
                                    succeed = false;
                                }
                            }
                            else
                            {
                                DataDistributor.WriteMessage(Log.LogLevel.DEBUG, "Protocol to order " + orderId + " successfully already opened for client: " + client);
                                succeed = true;
                            }
                        }
                        catch (Exception e)
                        {
                            // Covers failures in GetOrderFileFromId, in parsing the handle and in
                            // the Add above; the finally still releases the OrderLock.
                            DataDistributor.WriteMessageAndException(Log.LogLevel.ERROR, "Protocol to order " + orderId + " could not be opened for client: " + client, e.ToString());
                            succeed = false;
                        }
                        finally
                        {
                            // Runs on every path once LockForId succeeded, so an open attempt that
                            // threw never leaves the order locked.
                            orderLock.Unlock();
                        }
                    }
                    else
                    {
                        DataDistributor.WriteMessage(Log.LogLevel.DEBUG, "Protocol to order " + orderId + " could not be opened now, locked from client saving stuff. Will retry on client: " + client);
                        succeed = false;
                    }
                }
                else
                {
                    DataDistributor.WriteMessage(Log.LogLevel.DEBUG, "Can't open order " + orderId + " locked for edit from external by synctool for client: " + client);
                    succeed = false;
                }
            }
            catch (Exception e)
            {
                // Reached for failures before the OrderLock was taken, such as in
                // IsLockedFromExternal or while creating the OrderLock.
                DataDistributor.WriteMessageAndException(Log.LogLevel.ERROR, "Protocol to order " + orderId + " could not be opened for client: " + client, e.ToString());
                succeed = false;
            }
            return succeed;
        }

        /// <summary>
        /// To check if order protocol is opened, used in client connects
        /// </summary>
        /// <param name="orderId"></param>
        /// <param name="client"></param>
        /// <returns></returns>
        public bool IsOrderProtHandleOpened(string orderId, string client)
        {
            // The client argument is ignored: the answer is true if any client has the order open.
            return IsOrderOpen(orderId);
        }
        
        /// <summary>
        /// info on open order
        /// </summary>
        /// <param name="orderId">order number</param>
        /// <param name="client"></param>
        /// <returns>OrderData object or null</returns>
        public OrderData GetOrderInfo(string orderId, string client)
        {
            // order must be open!
            try
            {
                // The lookup and the read of the handle's OrderInfo both run under the dictionary
                // lock. An order that is not open yields null, and any exception is swallowed
                // without logging into the same null.
                lock (_orderInfoList)
                {
                    if(_orderInfoList.ContainsKey(orderId))
                    {
                        DataDistributor.WriteMessage(Log.LogLevel.DEBUG, "Get order info to order " + orderId + " for client: " + client);
                        return _orderInfoList[orderId].OrderProtHandle.OrderInfo;
                    }
                }
            }
            catch
            {
                return null;
            }
            return null;
        }

        /// <summary>
        /// info on open format
        /// </summary>
        /// <param name="orderId">order number</param>
        /// <param name="client"></param>
        /// <returns>Format object or null</returns>
        public Format GetFormatInfo(string orderId, string client)
        {
            // order must be open!
            try
            {
                // Same pattern as GetOrderInfo: the value is read under the dictionary lock, and
                // null comes back for an order that is not open or for a failed read.
                lock (_orderInfoList)
                {
                    if (_orderInfoList.ContainsKey(orderId))
                    {
                        DataDistributor.WriteMessage(Log.LogLevel.DEBUG, "Get format info to order " + orderId + " for client: " + client);
                        return _orderInfoList[orderId].OrderProtHandle.FormatInfo;
                    }
                }
            }
            catch
            {
                return null;
            }
            return null;
        }

        /// <summary>
        /// info on refernce image
        /// </summary>
        /// <param name="orderId">order number</param>
        /// <param name="client"></param>
        /// <returns>path/name of the reference image file or null</returns>
        public string GetReferenceImageName(string orderId, string client)
        {
            // order must be open!
            try
            {
                // Returns the handle's ReferenceImageName unchanged while the dictionary lock is
                // held; the result is null if the order is not open or the read throws.
                lock (_orderInfoList)
                {
                    if (_orderInfoList.ContainsKey(orderId))
                    {
                        DataDistributor.WriteMessage(Log.LogLevel.DEBUG, "Get format info to order " + orderId + " for client: " + client);
                        return _orderInfoList[orderId].OrderProtHandle.ReferenceImageName;
                    }
                }
            }
            catch
            {
                return null;
            }
            return null;
        }

        /// <summary>
        /// lanes info from open order protocol
        /// </summary>
        /// <param name="orderId">order to search for</param>
        /// <param name="client"></param>
        /// <param name="isEditable">true if order protocol has writable permission</param>
        /// <returns>all open lanes for the order</returns>
        public Dictionary<string, LaneDefData> GetLanes(string orderId, string client, out bool isEditable)
        {
            // The out value must be set before any return, so it starts false and stays false when
            // the order is not open or the lookup fails before reaching the handle.
            isEditable = false;
            // order must be open!
            try
            {
                lock (_orderInfoList)
                {
                    if (_orderInfoList.ContainsKey(orderId))
                    {
                        // GetLanes on the handle fills isEditable through the same out variable,
                        // so one call gives the caller both the lanes and whether the protocol is
                        // writable.
                        DataDistributor.WriteMessage(Log.LogLevel.DEBUG, "Get lanes to order " + orderId + " for client: " + client);
                        // true if order is in edit mode
                        return _orderInfoList[orderId].OrderProtHandle.GetLanes(out isEditable);
                    }
                }
            }
            catch
            {
                return null;
            }
            return null;
        }

        /// <summary>
        /// type of edit mode of lane data
        /// </summary>
        /// <param name="orderId">order to search for</param>
        /// <param name="client"></param>
        /// <returns>edit mode of lane data</returns>
        public LateralDirectionType GetLaneDataEnumeration(string orderId, string client)
        {
            // order must be open!
            try
            {
                // Unset is answered both when the order is not open and when reading the value
                // throws; no log is written on either path.
                lock (_orderInfoList)
                {
                    if (_orderInfoList.ContainsKey(orderId))
                    {
                        DataDistributor.WriteMessage(Log.LogLevel.DEBUG, "Get lanes to order " + orderId + " for client: " + client);
                        return _orderInfoList[orderId].OrderProtHandle.LaneDataEnumeration;
                    }
                }
            }
            catch
            {
                return LateralDirectionType.Unset;
            }
            return LateralDirectionType.Unset;
        }

        /// <param name="orderId">order number to search for</param>
        /// <param name="client"></param>
        /// <param name="user"></param>
        /// <param name="laneCoords"></param>
        /// <returns>true if saving succeeded</returns>
        public bool SaveOrderLaneDef(string orderId, string client, string user, List<double[]> laneCoords)
        {
            bool succeed = false;
            try
            {
                OrderProtocolHandle orderHandle = null;
                // order must be open!
                OrderLock orderLock = new OrderLock();
                // Takes the per-order OrderLock before touching the handle. When LockForId answers
                // false there is no else branch, so the method returns false without logging.
                if (orderLock.LockForId(orderId))
                {
                    try
                    {
                        lock (_orderInfoList)
                        {
                            if (_orderInfoList.ContainsKey(orderId))
                            {
                                // Only the handle reference is taken under the dictionary lock.
                                // The save below therefore runs with the dictionary free for other
                                // orders and only the OrderLock held.
                                orderHandle = _orderInfoList[orderId].OrderProtHandle;
                            }
                        }
                        if (orderHandle != null)
                        {
                            DataDistributor.WriteMessage(Log.LogLevel.DEBUG, "Save order lane definition for order " + orderId + " for client: " + client);
                            // The available reels are refreshed and other clients notified only
                            // when the handle reports success; a false result returns false
                            // without a log message.
                            succeed = orderHandle.SaveOrderLaneDef(user, laneCoords);
                            if (succeed)
                            {
                                // update client
                                DataDistributor.UpdateAvailableReelsFromHandle(orderHandle);

                                // to clients of same order changed
                                orderLock.Unlock();
                                // The OrderLock was released just before this broadcast, so
                                // notification runs without it; the finally block then calls
                                // Unlock a second time on this path.
                                DataDistributor.SendChangingOrderToClients(orderId);
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        DataDistributor.WriteMessageAndException(Log.LogLevel.ERROR, "Save order lane definition for order " + orderId + " for client: " + client, e.ToString());
                        succeed = false;
                    }
                    finally
                    {
                        orderLock.Unlock();
                    }
                }
            }
            catch
            {
                // Reached only if creating or taking the OrderLock throws; nothing is logged.
                succeed = false;
            }
            return succeed;
        }

        /// <summary>
        /// load cut pattern
        /// </summary>
        /// <param name="orderId">order to search for</param>
        /// <param name="client"></param>
        /// <returns>cut pattern info</returns>
        public List<string[]> GetCutPattern(string orderId, string client)
        {
            // order must be open!
            try
            {
                lock (_orderInfoList)
                {
                    // Same pattern as the other readers: GetCutPattern runs on the handle while
                    // the dictionary lock is held, and a closed order or a failure gives null.
                    if (_orderInfoList.ContainsKey(orderId))
                    {
                        DataDistributor.WriteMessage(Log.LogLevel.DEBUG, "Get lanes to order " + orderId + " for client: " + client);
                        return _orderInfoList[orderId].OrderProtHandle.GetCutPattern();
                    }
                }
            }
            catch
            {
                return null;
            }
            return null;
        }

        /// <summary>
        /// save cut pattern
        /// </summary>
        /// <param name="orderId">order to search for</param>
        /// <param name="client"></param>
        /// <param name="laneIds">list of all lane ids to save</param>
        /// <param name="length">cut length</param>
        /// <param name="idMode">the mode for the reel customer id</param>
        /// <param name="stepIds">list of all step ids to save</param>
        /// <returns>true if save succeeded</returns>
        public bool SaveCutPattern(string orderId, string client, List<string[]> laneIds, double length, string idMode, List<string> stepIds)
        {
            // order must be open!
            try
            {
                // Takes no OrderLock: InsertCutPattern runs entirely while the dictionary lock is
                // held. Neither the available reels nor other clients are updated afterwards.
                lock (_orderInfoList)
                {
                    if (_orderInfoList.ContainsKey(orderId))
                    {
                        DataDistributor.WriteMessage(Log.LogLevel.DEBUG, "Save cut pattern to order " + orderId + " for client: " + client);
                        return _orderInfoList[orderId].OrderProtHandle.InsertCutPattern(laneIds, length, idMode, stepIds);
                    }
                }
            }
            catch
            {
                return false;
            }
            return false;
        }

        /// <summary>
        /// a ptot got saved to another client, must be closed on the client
        /// </summary>
        /// <param name="orderId">order to search for</param>
        /// <param name="client"></param>
        /// <param name="rDataId">id of the open report to close</param>
        /// <param name="protData"></param>
        /// <returns>true if saving succeeded</returns>
        public bool SaveReelData(string orderId, string client, string rDataId, AllProdProtocolDataAccess protData)
        {
            bool succeed = false;

            try
            {
                // SaveReel runs while the dictionary lock is held, and no OrderLock is taken. The
                // report stays open for the client afterwards; CloseReelData is the call that ends
                // it.
                lock (_orderInfoList)
                {
                    // order must be open!
                    if (_orderInfoList.ContainsKey(orderId))
                    {
                        // Saving requires the whole chain: an open order, a non-null ReelInfoList,
                        // an entry for this client and rDataId in that client's set. A break
                        // anywhere leaves succeed false with no log.
                        if (_orderInfoList[orderId].ReelInfoList != null)
                        {
                            // client must hold the data opened to save!
                            if (_orderInfoList[orderId].ReelInfoList.ContainsKey(client))
                            {
                                if (_orderInfoList[orderId].ReelInfoList[client].Contains(rDataId))
                                {
                                    _orderInfoList[orderId].OrderProtHandle.SaveReel(rDataId, protData);
                                    DataDistributor.WriteMessage(Log.LogLevel.DEBUG, client + " : Reel protocol successfully saved to id " + rDataId + ". Saved for order: " + orderId + ".");
                                    succeed = true;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Only failures thrown by SaveReel or by the lookups are logged; a report the
                // client does not hold is answered with false silently.
                DataDistributor.WriteMessageAndException(Log.LogLevel.ERROR, client + " : Reel protocol could not be saved to id " + rDataId + ". For order: " + orderId + ".", e.ToString());
                succeed = false;
            }
            return succeed;
        }

        /// <summary>
        /// a ptot got saved to another client, must be closed on the client
        /// </summary>
        /// <param name="orderId">order to search for</param>
        /// <param name="client"></param>
        /// <param name="rDataId">id of the open report to close</param>
        /// <param name="protData"></param>
        /// <param name="lanesLenStats"></param>
        /// <returns>true if close succeeded</returns>
        public bool CloseReelData(string orderId, string client, string rDataId, AllProdProtocolDataAccess protData, ReelLanesLengthStats lanesLenStats)
        {
            bool succeed = false;
            try
            {
                // order must be open!
                OrderLock orderLock = new OrderLock();
                // Unlike SaveReelData, the close runs under the OrderLock, and only the entry
                // lookup happens under the dictionary lock.
                if (orderLock.LockForId(orderId))
                {
                    try
                    {
                        OrderInfo orderInfo = null;
                        lock (_orderInfoList)
                        {
                            if (_orderInfoList.ContainsKey(orderId))
                            {
                                orderInfo = _orderInfoList[orderId];
                            }
                        }
                        // Same ownership chain as SaveReelData: the report is closed only if this
                        // client loaded it, and any other case returns false without a log.
                        if (orderInfo != null)
                        {
                            if (orderInfo.ReelInfoList != null)
                            {
                                // client must hold the data opened to save!
                                if (orderInfo.ReelInfoList.ContainsKey(client))
                                {
                                    if (orderInfo.ReelInfoList[client].Contains(rDataId))
                                    {
                                        // CloseReel runs before the id leaves the client's set, so
                                        // if it throws the report is still recorded for the
                                        // client.
                                        orderInfo.OrderProtHandle.CloseReel(rDataId, protData, lanesLenStats);
                                        orderInfo.ReelInfoList[client].Remove(rDataId);
                                        DataDistributor.WriteMessage(Log.LogLevel.DEBUG, client + " : Reel protocol successfully closed to id " + rDataId + ". For order: " + orderId + ".");
                                        succeed = true;
                                        // After the close, available reels are refreshed, the
                                        // OrderLock is released and clients are notified; the
                                        // finally below calls Unlock again on this path.
                                        DataDistributor.UpdateAvailableReelsFromHandle(orderInfo.OrderProtHandle);
                                        orderLock.Unlock();
                                        DataDistributor.SendChangingOrderToClients(orderId);
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        DataDistributor.WriteMessageAndException(Log.LogLevel.ERROR, client + " : Reel protocol could not be closed for order: " + orderId + "!", e.ToString());
                        succeed = false;
                    }
                    finally
                    {
                        orderLock.Unlock();
                    }
                }
                else
                {
                    // LockForId failing is logged as an ERROR here, while OpenOrderProtocolAccess
                    // logs the same situation at DEBUG.
                    DataDistributor.WriteMessage(Log.LogLevel.ERROR, client + " : Reel protocol could not be closed for order: " + orderId + ", order locked by another client.");
                    succeed = false;
                }
            }
            catch (Exception e)
            {
                DataDistributor.WriteMessageAndException(Log.LogLevel.ERROR, client + " : Reel protocol could not be closed for order: " + orderId + "!", e.ToString());
                succeed = false;
            }
            return succeed;
        }

        /// <summary>
        /// Closes the report at the service side.
        /// </summary>
        /// <param name="orderId">order to search for</param>
        /// <param name="client"></param>
        /// <param name="rDataId">id of the open report to close</param>
        /// <param name="reportContentId">order_report_entry id or any other identification of the auto report</param>
        /// <returns>true if close succeeded</returns>
        public bool CloseAutoReport(string orderId, string client, string rDataId, string reportContentId)
        {
            bool succeed = false;
            try
            {
                // order must be open!
                OrderLock orderLock = new OrderLock();
                // Same lock and ownership chain as CloseReelData; only the way the report ends
                // differs.
                if (orderLock.LockForId(orderId))
                {
                    try
                    {
                        OrderInfo orderInfo = null;
                        lock (_orderInfoList)
                        {
                            if (_orderInfoList.ContainsKey(orderId))
                            {
                                orderInfo = _orderInfoList[orderId];
                            }
                        }
                        if (orderInfo != null)
                        {
                            if (orderInfo.ReelInfoList != null)
                            {
                                // client must hold the data opened to save!
                                if (orderInfo.ReelInfoList.ContainsKey(client))
                                {
                                    if (orderInfo.ReelInfoList[client].Contains(rDataId))
                                    {
                                        // Each reel the report involves is marked done with
                                        // reportContentId. For reels {R1, R2} this calls
                                        // SetReportDone(R1, id) and then SetReportDone(R2, id). A
                                        // null list marks nothing, and the report is still ended.
                                        string[] reelIds = orderInfo.OrderProtHandle.ReelIdsInvolved(rDataId);
                                        if (reelIds != null)
                                        {
                                            foreach (string reelId in reelIds)
                                            {
                                                orderInfo.OrderProtHandle.SetReportDone(reelId, reportContentId);
                                            }
                                        }
                                        // The report is ended with CancelCloseReel, not with
                                        // CloseReel as in CloseReelData, and then removed from the
                                        // client's set.
                                        orderInfo.OrderProtHandle.CancelCloseReel(rDataId);
                                        orderInfo.ReelInfoList[client].Remove(rDataId);
                                        DataDistributor.WriteMessage(Log.LogLevel.DEBUG, client + " : Report protocol successfully closed to id " + rDataId + ". For order: " + orderId + ".");
                                        succeed = true;
                                        // Refresh, unlock and broadcast follow in the same order
                                        // as in CloseReelData, with the finally block calling
                                        // Unlock once more.
                                        DataDistributor.UpdateAvailableReelsFromHandle(orderInfo.OrderProtHandle);
                                        orderLock.Unlock();
                                        DataDistributor.SendChangingOrderToClients(orderId);
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        DataDistributor.WriteMessageAndException(Log.LogLevel.ERROR, client + " : Reel protocol could not be closed for order: " + orderId + "!", e.ToString());
                        succeed = false;
                    }
                    finally
                    {
                        orderLock.Unlock();
                    }
                }
                else
                {
                    DataDistributor.WriteMessage(Log.LogLevel.ERROR, client + " : Reel protocol could not be closed for order: " + orderId + ", order locked by another client.");
                    succeed = false;
                }
            }
            catch (Exception e)
            {
                DataDistributor.WriteMessageAndException(Log.LogLevel.ERROR, client + " : Reel protocol could not be closed for order: " + orderId + "!", e.ToString());
                succeed = false;
            }
            return succeed;
        }

        /// <param name="orderNumber">order to search for</param>
        /// <param name="client"></param>
        /// <param name="rDataId">id of the open report to cancel</param>
        /// <returns>true if cancel succeeded</returns>
        public bool CancelReelData(string orderNumber, string client, string rDataId)
        {
            bool succeed = false;
            try
            {
                // order must be open!
                OrderLock orderLock = new OrderLock();
                // Cancelling needs the OrderLock; when it cannot be taken, the report stays
                // recorded for the client and false is returned.
                if (orderLock.LockForId(orderNumber))
                {
                    try
                    {
                        OrderInfo orderInfo = null;
                        lock (_orderInfoList)
                        {
                            if (_orderInfoList.ContainsKey(orderNumber))
                            {
                                orderInfo = _orderInfoList[orderNumber];
                            }
                        }
                        if (orderInfo != null)
                        {
                            if (orderInfo.ReelInfoList != null)
                            {
                                // client must hold the data opened to save!
                                if (orderInfo.ReelInfoList.ContainsKey(client))
                                {
                                    if (orderInfo.ReelInfoList[client].Contains(rDataId))
                                    {
                                        // store reel ids to create protocol with
                                        string[] reelIds = orderInfo.OrderProtHandle.ReelIdsInvolved(rDataId);

                                        // rDataId leaves the client's set right after the handle
                                        // cancels it. succeed is true from here on even if the
                                        // status update below changes nothing.
                                        orderInfo.OrderProtHandle.CancelCloseReel(rDataId);
                                        orderInfo.ReelInfoList[client].Remove(rDataId);
                                        DataDistributor.WriteMessage(Log.LogLevel.DEBUG, client + " : Reel protocol successfully closed to id " + rDataId + ". For order: " + orderNumber + ".");
                                        succeed = true;

                                        // Clients are notified only when
                                        // DetermineAndUpdateLoadableStatus reports a change; null
                                        // or empty reelIds give false, so nothing is sent.
                                        // UpdateAvailableReelsFromHandle is not called on this
                                        // path, unlike in CloseReelData.
                                        if (DetermineAndUpdateLoadableStatus(orderNumber, reelIds))
                                        {
                                            orderLock.Unlock();
                                            DataDistributor.SendChangingOrderToClients(orderNumber);
                                        }
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        DataDistributor.WriteMessageAndException(Log.LogLevel.ERROR, client + " : Reel protocol could not be closed for order: " + orderNumber + "!", e.ToString());
                        succeed = false;
                    }
                    finally
                    {
                        orderLock.Unlock();
                    }
                }
                else
                {
                    DataDistributor.WriteMessage(Log.LogLevel.ERROR, client + " : Reel protocol could not be closed for order: " + orderNumber + ", order locked, could not be canceled and removed.");
                    succeed = false;
                }
            }
            catch (Exception e)
            {
                DataDistributor.WriteMessageAndException(Log.LogLevel.ERROR, client + " : Reel protocol could not be closed for order: " + orderNumber + "!", e.ToString());
                succeed = false;
            }
            return succeed;
        }

        /// <summary>
        /// unlock record and cose order protocol
        /// </summary>
        /// <param name="orderId">order to search for</param>
        /// <param name="client"></param>
        /// <returns>true if order close succeeded</returns>
        public bool Close(string orderId, string client)
        {
            bool succeed = false;
            try
            {
                // order must be open!
                OrderLock orderLock = new OrderLock();
                // Close needs the OrderLock; if the order is busy, the client's reports stay
                // recorded and the order stays open.
                if (orderLock.LockForId(orderId))
                {
                    try
                    {
                        OrderInfo orderInfo = null;
                        lock (_orderInfoList)
                        {
                            if (_orderInfoList.ContainsKey(orderId))
                            {
                                orderInfo = _orderInfoList[orderId];
                            }
                        }
                        // An order id that is not open leaves succeed false, with no log message.
                        if (orderInfo != null)
                        {
                            // determine loadable
                            bool ChangingClients = false;
                            if (orderInfo.ReelInfoList != null)
                            {
                                // client must hold the data opened to save!
                                if (orderInfo.ReelInfoList.ContainsKey(client))
                                {
                                    // Collects the reel ids of every report the client holds, for
                                    // one status update after the loop. Reports on reels {A, B}
                                    // and {B, C} give {A, B, B, C}; the repeated B does no harm
                                    // because DetermineAndUpdateLoadableStatus keeps one status
                                    // per reel id.
                                    string[] reelIds = null;
                                    foreach (string rDataId in orderInfo.ReelInfoList[client])
                                    {
                                        // store reel ids to write as changed reels
                                        if(reelIds == null)
                                        {
                                            // The first result is taken as is. If it is null,
                                            // reelIds is still null on the next report, which then
                                            // starts the collection again through this branch.
                                            reelIds = orderInfo.OrderProtHandle.ReelIdsInvolved(rDataId);
                                        }
                                        else
                                        {
                                            // A null result from ReelIdsInvolved for a later
                                            // report adds no ids.
                                            reelIds = reelIds.Concat(orderInfo.OrderProtHandle.ReelIdsInvolved(rDataId) ?? new string[0]).ToArray();
                                        }

                                        // Each report is cancelled while iterating, and the set
                                        // itself stays unchanged during the loop. The whole client
                                        // entry is removed only after the loop, so the enumeration
                                        // is not disturbed.
                                        orderInfo.OrderProtHandle.CancelCloseReel(rDataId);
                                    }
                                    orderInfo.ReelInfoList.Remove(client);
                                    DataDistributor.WriteMessage(Log.LogLevel.DEBUG, client + " : successfully canceled and removed all reel data. For order: " + orderId + ".");
                                    // A null reelIds (the client held no reports, or none of them
                                    // involved reels) makes this false, so no notification
                                    // follows.
                                    ChangingClients = DetermineAndUpdateLoadableStatus(orderId, reelIds);
                                    
                                }
                            }

                            // The order leaves the dictionary only when no client holds reports
                            // any more. While other clients still hold reports, this client's
                            // entry is gone but the order stays open, and succeed is true in both
                            // cases. A client that never loaded a report closes the order as soon
                            // as nobody else holds one.
                            if (orderInfo.ReelInfoList == null || orderInfo.ReelInfoList.Count == 0)
                            {
                                // Runs on the handle before the entry is removed, while the
                                // OrderLock is still held.
                                orderInfo.OrderProtHandle.CloseCancelCloseReels();
                                lock (_orderInfoList)
                                {
                                    _orderInfoList.Remove(orderId);
                                }

                                DataDistributor.WriteMessage(Log.LogLevel.DEBUG, client + " : successfully closed order protocol for order: " + orderId + ".");
                            }
                            succeed = true;

                            // Only a loadable-status change triggers the broadcast; removing the
                            // order from the dictionary sends nothing by itself.
                            if (ChangingClients)
                            {
                                orderLock.Unlock();
                                DataDistributor.SendChangingOrderToClients(orderId);
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        DataDistributor.WriteMessageAndException(Log.LogLevel.ERROR, client + " : Client could not be unlocked and order protocol closed for order: " + orderId + ".", e.ToString());
                        succeed = false;
                    }
                    finally
                    {
                        orderLock.Unlock();
                    }
                }
                else
                {
                    // The OrderLock could not be taken, so the client's reports and the order
                    // entry are left as they were.
                    DataDistributor.WriteMessage(Log.LogLevel.ERROR, client + " : Client could not be unlocked and order protocol closed for order: " + orderId + ", order locked! Protocol might not be complete!");
                    succeed = false;
                }
            }
            catch (Exception e)
            {
                DataDistributor.WriteMessageAndException(Log.LogLevel.ERROR, client + " : Client could not be unlocked and order protocol closed for order: " + orderId + ".", e.ToString());
                succeed = false;
            }

            return succeed;
        }

        /// <summary>
        /// Load single report.
        /// </summary>
        /// <param name="orderId">order to search for</param>
        /// <param name="client"></param>
        /// <param name="fileAccess">true if protocol could be opened for the client</param>
        /// <param name="reelIds">reels to load</param>
        /// <param name="openForWriteAccess">read only if false</param>
        /// <param name="justAcceptCurrentReels">true if the reels should be just accepted; false if rewinded, <see cref="OpenForWriteAccess"/> must be checked to be true</param>
        /// <param name="rDataId">id of the protocol</param>
        /// <param name="rDataAccess">interface to the protocol handle on the service</param>
        /// <param name="user">user name</param>
        /// <param name="stepId">station step id</param>
        /// <returns></returns>
        public ReelData.ReturnMode LoadReelData(string orderId, string client, bool fileAccess, string[] reelIds, bool openForWriteAccess, bool justAcceptCurrentReels,
			string user, string stepId, out string rDataId, out ReelDataAccess rDataAccess)
        {
            ReelData.ReturnMode retVal = ReelData.ReturnMode.NotSuccessfull;
            rDataAccess = null;
            rDataId = null;
            // Used only in log messages. Ids are joined with a trailing separator, so {"A", "B"}
            // becomes "A, B, ".
            string reelsToLoadText = "";
            if (reelIds != null)
            {
                foreach (string id in reelIds)
                {
                    reelsToLoadText += id + ", ";
                }
            }
            try
            {
                // order must be open!
                OrderLock orderLock = new OrderLock();
                // Loading runs under the OrderLock like the close methods; a failed LockForId is
                // logged and answered with NotSuccessfull.
                if (orderLock.LockForId(orderId))
                {
                    try
                    {
                        OrderInfo orderInfo = null;
                        lock (_orderInfoList)
                        {
                            if (_orderInfoList.ContainsKey(orderId))
                            {
                                orderInfo = _orderInfoList[orderId];
                            }
                        }
                        // A missing entry means the order is not open on the service; rDataId and
                        // rDataAccess then stay null.
                        if (orderInfo != null)
                        {
                            // check if still there
                            retVal = orderInfo.OrderProtHandle.LoadReelData(fileAccess, reelIds, openForWriteAccess, justAcceptCurrentReels, user, stepId, out rDataId, out rDataAccess);
                            // everything went fine
                            if (retVal != ReelData.ReturnMode.NotSuccessfull)
                            {
                                // add report to dict to the respective client
                                // report already added
                                if (!orderInfo.ReelInfoList.ContainsKey(client))
                                {
                                    // The first report of a client creates its ReelInfo holding
                                    // rDataId. Later reports of the same client are added to that
                                    // set, so one client can hold several reports per order at
                                    // once.
                                    orderInfo.ReelInfoList.Add(client, new ReelInfo(rDataId));
                                }
                                else
                                {
                                    orderInfo.ReelInfoList[client].Add(rDataId);
                                }

                                // Any ReturnMode other than NotSuccessfull counts as loaded and is
                                // handed back to the caller unchanged, together with rDataId and
                                // rDataAccess from the handle.
                                DataDistributor.WriteMessage(Log.LogLevel.DEBUG, "Successfully loaded reel/s for order " + orderId + ": " + reelsToLoadText + " for client: " + client);
                                // Recomputes loadable status for the requested reelIds, not for
                                // ids read back from the handle; clients are notified only if the
                                // available list changed.
                                if (DetermineAndUpdateLoadableStatus(orderId, reelIds))
                                {
                                    orderLock.Unlock();
                                    DataDistributor.SendChangingOrderToClients(orderId);
                                }
                            }
                            else
                            {
                                // The handle's own out values are still passed back to the caller
                                // here; only retVal is set to NotSuccessfull.
                                DataDistributor.WriteMessage(Log.LogLevel.DEBUG, "Could not load reel/s (reelId might not be in available list of reels to load!) for order " + orderId + ": " + reelsToLoadText + " for client: " + client);
                                retVal = ReelData.ReturnMode.NotSuccessfull;
                            }
                        }
                        else
                        {
                            DataDistributor.WriteMessage(Log.LogLevel.ERROR, "Could not find orderInfo, order might be closed on service! Could not load reel/s for order " + orderId + ": " + reelsToLoadText + " for client: " + client);
                            retVal = ReelData.ReturnMode.NotSuccessfull;
                        }
                    }
                    catch (Exception e)
                    {
                        DataDistributor.WriteMessageAndException(Log.LogLevel.ERROR, "Error on loading reel/s for order " + orderId + ": " + reelsToLoadText + " for client: " + client, e.ToString());
                        retVal = ReelData.ReturnMode.NotSuccessfull;
                    }
                    finally
                    {
                        // Releases the OrderLock on every path once it was taken, including after
                        // the release before a broadcast.
                        orderLock.Unlock();
                    }
                }
                else
                {
                    DataDistributor.WriteMessage(Log.LogLevel.ERROR, "Order locked by another client to save/open/close. Could not load reel/s for order " + orderId + ": " + reelsToLoadText + " for client: " + client + ", ");
                    retVal = ReelData.ReturnMode.NotSuccessfull;
                }
            }
            catch (Exception e)
            {
                DataDistributor.WriteMessageAndException(Log.LogLevel.ERROR, "Error on loading reel/s for order " + orderId + ": " + reelsToLoadText + " for client: " + client, e.ToString());
                retVal = ReelData.ReturnMode.NotSuccessfull;
            }

            return retVal;
        }

        /// <summary>
        /// true if a reel data protocol is already opened
        /// </summary>
        /// <param name="orderId"></param>
        /// <param name="client"></param>
        /// <param name="rDataId"></param>
        /// <returns></returns>
        public bool IsReelDataOpened(string orderId, string client, string rDataId)
        {
            // Walks the same chain as SaveReelData: an open order, a ReelInfoList present, a
            // client entry, then rDataId in that client's set. Any missing link answers false.
            if (_orderInfoList.ContainsKey(orderId))
            {
                if (_orderInfoList[orderId].ReelInfoList != null)
                {
                    // client must hold the data opened to save!
                    if (_orderInfoList[orderId].ReelInfoList.ContainsKey(client))
                    {
                        return _orderInfoList[orderId].ReelInfoList[client].Contains(rDataId);
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Appends the specified end-/beginning to another
        /// </summary>
        /// <param name="orderId">order to search for</param>
        /// <param name="client"></param>
        /// <param name="reelId1">delete end or only standing</param>
        /// <param name="reelId2">delete end or can't stand</param>
        /// <param name="insertNewReelId">id of new reel to insert between</param>
        /// <param name="user">user name</param>
        /// <param name="stepId">station step id</param>
        /// <param name="newReelId">the reel id where length got appended to</param>
        /// <returns></returns>
        public bool AppendReels(string orderId, string client, string reelId1, string reelId2, string insertNewReelId, string user, string stepId, out string newReelId)
        {
            bool retVal = false;
            newReelId = null;
            try
            {
                // order must be open!
                OrderLock orderLock = new OrderLock();
                // Runs under the OrderLock; the handle is fetched under the dictionary lock and
                // used after that lock is released.
                if (orderLock.LockForId(orderId))
                {
                    try
                    {
                        OrderProtocolHandle orderProtHandle = null;
                        lock (_orderInfoList)
                        {
                            if (_orderInfoList.ContainsKey(orderId))
                            {
                                orderProtHandle = _orderInfoList[orderId].OrderProtHandle;
                            }
                        }
                        if (orderProtHandle != null)
                        {
                            // Refresh and broadcast follow whatever AppendReels returned, unlike
                            // SetReelDeleted and SetCustomerReelId, which do so only on success.
                            // newReelId is whatever the handle set.
                            retVal = orderProtHandle.AppendReels(reelId1, reelId2, insertNewReelId, user, stepId, out newReelId);
                            DataDistributor.UpdateAvailableReelsFromHandle(orderProtHandle);
                            orderLock.Unlock();
                            DataDistributor.SendChangingOrderToClients(orderId);
                        }
                        else
                        {
                            // Reached when the order is not open; newReelId stays null.
                            DataDistributor.WriteMessage(Log.LogLevel.ERROR, "Could not append next reel for order " + orderId + ": " + reelId1 + " / " + reelId2 + " for client: " + client);
                            retVal = false;
                        }
                    }
                    catch (Exception e)
                    {
                        DataDistributor.WriteMessageAndException(Log.LogLevel.ERROR, "Could not append next reel for order " + orderId + ": " + reelId1 + " / " + reelId2 + " for client: " + client, e.ToString());
                        retVal = false;
                    }
                    finally
                    {
                        orderLock.Unlock();
                    }
                }
                else
                {
                    DataDistributor.WriteMessage(Log.LogLevel.ERROR, "Could not append next reel for order " + orderId + ": " + reelId1 + " / " + reelId2 + ", order locked by another client to save/open/close; client: " + client);
                    retVal = false;
                }
            }
            catch (Exception e)
            {
                DataDistributor.WriteMessageAndException(Log.LogLevel.ERROR, "Could not append next reel for order " + orderId + ": " + reelId1 + " / " + reelId2 + " for client: " + client, e.ToString());
                retVal = false;
            }

            return retVal;
        }

        /// <summary>
        /// Inserting new reels behind the specified postion
        /// </summary>
        /// <param name="orderId"></param>
        /// <param name="client"></param>
        /// <param name="reelId"></param>
        /// <param name="protAccess"></param>
        /// <param name="user"></param>
        /// <param name="stepId"></param>
        /// <param name="lastPartId">last id of each part's reel id</param>
        /// <returns></returns>
        public bool InsertNewReels(string orderId, string client, string reelId, List<ReelProtocolAccessAndId> protAccess, string user, string stepId, out string lastPartId)
        {
            bool retVal = false;
            // lastPartId stays null unless the handle sets it, for example when the order is not
            // open or the lock cannot be taken.
            lastPartId = null;
            try
            {
                // order must be open!
                OrderLock orderLock = new OrderLock();
                if (orderLock.LockForId(orderId))
                {
                    try
                    {
                        OrderProtocolHandle orderProtHandle = null;
                        lock (_orderInfoList)
                        {
                            if (_orderInfoList.ContainsKey(orderId))
                            {
                                orderProtHandle = _orderInfoList[orderId].OrderProtHandle;
                            }
                        }
                        if (orderProtHandle != null)
                        {
                            // As in AppendReels, refresh, unlock and broadcast follow regardless
                            // of the value InsertNewReels returned.
                            retVal = orderProtHandle.InsertNewReels(reelId, protAccess, user, stepId, out lastPartId);
                            DataDistributor.WriteMessage(Log.LogLevel.DEBUG, client + " successfully saved protocol and inserted new reel for order: " + orderId + ".");
                            DataDistributor.UpdateAvailableReelsFromHandle(orderProtHandle);

                            orderLock.Unlock();
                            DataDistributor.SendChangingOrderToClients(orderId);
                        }
                        else
                        {
                            DataDistributor.WriteMessage(Log.LogLevel.ERROR, "Could not save protocol and insert new reel for order: " + orderId + " for client: " + client);
                            retVal = false;
                        }
                    }
                    catch (Exception e)
                    {
                        DataDistributor.WriteMessageAndException(Log.LogLevel.ERROR, "Could not save protocol and insert new reel for order: " + orderId + " for client: " + client, e.ToString());
                        retVal = false;
                    }
                    finally
                    {
                        orderLock.Unlock();
                    }
                }
                else
                {
                    DataDistributor.WriteMessage(Log.LogLevel.ERROR, "Could not save protocol and insert new reel for order: " + orderId + ", order locked by another client to save/open/close; client: " + client);
                    retVal = false;
                }
            }
            catch (Exception e)
            {
                DataDistributor.WriteMessageAndException(Log.LogLevel.ERROR, "Could not save protocol and insert new reel for order: " + orderId + " for client: " + client, e.ToString());
                retVal = false;
            }

            return retVal;
        }

        /// <summary>
        /// Deletes (and also restores) the specified reel
        /// </summary>
        /// <param name="orderId"></param>
        /// <param name="client"></param>
        /// <param name="reelId"></param>
        /// <param name="delete">true to delete; false to restore</param>
        /// <returns></returns>
        public bool SetReelDeleted(string orderId, string client, string reelId, bool delete)
        {
            bool retVal = false;
            try
            {
                // order must be open!
                OrderLock orderLock = new OrderLock();
                // Deleting and restoring run under the OrderLock; a busy order is logged and
                // answered with false.
                if (orderLock.LockForId(orderId))
                {
                    try
                    {
                        OrderProtocolHandle orderProtHandle = null;
                        lock (_orderInfoList)
                        {
                            if (_orderInfoList.ContainsKey(orderId))
                            {
                                orderProtHandle = _orderInfoList[orderId].OrderProtHandle;
                            }
                        }
                        if (orderProtHandle != null)
                        {
                            // Built from Configuration.CustomerReelIdMode on each call and handed
                            // to the handle together with the flag, where delete set to false
                            // means restore.
                            CustomerReelIdModeData customerReelIdModeHandling = new CustomerReelIdModeData(Configuration.CustomerReelIdMode);
                            retVal = orderProtHandle.SetReelDeleted(reelId, delete, customerReelIdModeHandling);
                            // Only a successful change refreshes the reels and notifies clients; a
                            // false result from the handle returns false without a log.
                            if(retVal)
                            {
                                DataDistributor.UpdateAvailableReelsFromHandle(orderProtHandle);
                                orderLock.Unlock();
                                DataDistributor.SendChangingOrderToClients(orderId);
                                // The placeholders are filled in argument order: {0} is the delete
                                // flag, {1} the order id, {2} the reel id and {3} the client.
                                DataDistributor.WriteMessage(Log.LogLevel.DEBUG, string.Format("Reel to delete state: {0}. Successfully set reel {1} to reel {2} of client {3}", delete, orderId, reelId, client));
                            }
                        }
                        else
                        {
                            DataDistributor.WriteMessage(Log.LogLevel.ERROR, "Could not delete (or restore) reel " + orderId + " to reel " + reelId + " of client "+ client);
                            retVal = false;
                        }
                    }
                    catch (Exception e)
                    {
                        DataDistributor.WriteMessageAndException(Log.LogLevel.ERROR, "Could not delete (or restore) reel " + orderId + " to reel " + reelId + " of client "+ client, e.ToString());
                        retVal = false;
                    }
                    finally
                    {
                        orderLock.Unlock();
                    }
                }
                else
                {
                    DataDistributor.WriteMessage(Log.LogLevel.ERROR, "Could not delete (or restore) reel " + orderId + " to reel " + reelId + ", order locked for client: " + client);
                    retVal = false;
                }
            }
            catch (Exception e)
            {
                DataDistributor.WriteMessageAndException(Log.LogLevel.ERROR, "Could not delete (or restore) reel " + orderId + " to reel " + reelId + " of client "+ client, e.ToString());
                retVal = false;
            }

            return retVal;
        }

        /// <summary>
        /// Sets a new customer id on one reel of an open order. It follows the same OrderLock,
        /// lookup, refresh and broadcast sequence as SetReelDeleted, but logs a false result from
        /// the handle as an error.
        /// </summary>
        public bool SetCustomerReelId(string orderId, string client, string reelId, string newId)
        {
            bool retVal = false;
            try
            {
                // order must be open!
                OrderLock orderLock = new OrderLock();
                if (orderLock.LockForId(orderId))
                {
                    try
                    {
                        OrderProtocolHandle orderProtHandle = null;
                        lock (_orderInfoList)
                        {
                            if (_orderInfoList.ContainsKey(orderId))
                            {
                                orderProtHandle = _orderInfoList[orderId].OrderProtHandle;
                            }
                        }
                        if (orderProtHandle != null)
                        {
                            retVal = orderProtHandle.SetCustomerReelId(reelId, newId);
                            if(retVal)
                            {
                                DataDistributor.UpdateAvailableReelsFromHandle(orderProtHandle);
                                
                                // The OrderLock is released before clients are told, and released
                                // again in the finally block.
                                orderLock.Unlock();
                                DataDistributor.SendChangingOrderToClients(orderId);
                                DataDistributor.WriteMessage(Log.LogLevel.DEBUG, "Successfully changed customer reel id to " + newId + " for order " + orderId + ": reel " + reelId + " of client " + client);
                            }
                            else
                            {
                                DataDistributor.WriteMessage(Log.LogLevel.ERROR, "Could not change customer reel id for order " + orderId + ": reel " + reelId + " of client " + client);
                                retVal = false;
                            }
                        }
                        else
                        {
                            DataDistributor.WriteMessage(Log.LogLevel.ERROR, "Could not change customer reel id for order " + orderId + ": reel " + reelId + " of client " + client);
                            retVal = false;
                        }
                    }
                    catch (Exception e)
                    {
                        DataDistributor.WriteMessageAndException(Log.LogLevel.ERROR, "Can't change customer reel id for order " + orderId + ": reel " + reelId + " of client " + client, e.ToString());
                        retVal = false;
                    }
                    finally
                    {
                        orderLock.Unlock();
                    }
                }
                else
                {
                    DataDistributor.WriteMessage(Log.LogLevel.ERROR, "Can't change customer reel id for order " + orderId + ": reel " + reelId + ", order locked for client: " + client);
                    retVal = false;
                }
            }
            catch (Exception e)
            {
                DataDistributor.WriteMessageAndException(Log.LogLevel.ERROR, "Can't change customer reel id for order " + orderId + ": reel " + reelId + " of client " + client, e.ToString());
                retVal = false;
            }

            return retVal;
        }

        /// <summary>
        /// To lock order for saving stuff from outside
        /// </summary>
        /// <param name="orderId"></param>
        /// <returns></returns>
        public bool LockOrderFromExternal(string orderId)
        {
            bool succeed = false;
            try
            {
                // Calls nest: two calls for the same id leave a count of 2, and two
                // UnlockOrderFromExternal calls are then needed before the order can be opened.
                // Open clients are not checked, so an order already open stays open; only later
                // opens are refused.
                lock (_archiveLockList)
                {
                    if(_archiveLockList.ContainsKey(orderId))
                    {
                        _archiveLockList[orderId]++;
                    }
                    else
                    {
                        _archiveLockList.Add(orderId,1);
                    }
                }
                // True whenever the dictionary update did not throw, whether the count was created
                // or raised.
                succeed = true; 
            }
            catch (Exception e)
            {
                DataDistributor.WriteMessageAndException(Log.LogLevel.ERROR, "Can't lock order " + orderId + " for external writeaccess.", e.ToString());
                succeed = false;
            }
            return succeed;
        }

        /// <summary>
        /// Tells whether the order is locked for saving stuff from outside
        /// </summary>
        /// <param name="orderId"></param>
        public bool IsOrderLocked(string orderId)
        {
            // Gives the same answer as IsLockedFromExternal: true while any count exists for the
            // id.
            return IsLockedFromExternal(orderId);
        }

        /// <summary>
        /// To lift lock for saving stuff from outside
        /// </summary>
        /// <param name="orderId"></param>
        public bool UnlockOrderFromExternal(string orderId)
        {
            bool succeed = false;
            try
            {
                lock(_archiveLockList)
                {
                    if (_archiveLockList.ContainsKey(orderId))
                    {
                        // A count of 2 becomes 1 and the lock remains. A count of 1 removes the
                        // key, which is what IsLockedFromExternal tests, so the order can be
                        // opened again after the last unlock.
                        if (_archiveLockList[orderId] <= 1)
                        {
                            _archiveLockList.Remove(orderId);
                        }
                        else
                        {
                            _archiveLockList[orderId]--;
                        }
                        // True for both a decrement and a removal, so the caller cannot tell
                        // whether locks remain.
                        succeed = true;
                    }
                    else // Might be it was removed because of timeout ot client death before
                    {
                        succeed = false;
                    }
                }
            }
            catch (Exception e)
            {
                DataDistributor.WriteMessageAndException(Log.LogLevel.ERROR, "Can't unclock order " + orderId + " for external writeaccess.", e.ToString());
                succeed = false;
            }
            return succeed;
        }

        /// <summary>
        /// Removes corresponding open protocols from the specified client
        /// </summary>
        /// <param name="clientId"></param>
        internal static bool RemoveClientRessourceLocks(string clientId)
		{
			bool succeed = false;
			// Each entry is a {client, order} pair; Close below takes the order id from index 1
			// and the client from index 0.
			var resKeysToRemove = new List<string[]>();
			try
			{
			   
				// Pairs are only collected under the dictionary lock. Close runs after the lock is
				// released, because it removes dictionary entries, which would break the
				// enumeration over _orderInfoList.Keys.
				lock (_orderInfoList)
				{
				    foreach (string orderKey in _orderInfoList.Keys)
				    {
				        OrderInfo ordInf = _orderInfoList[orderKey];
		                // ReelInfoList keys are unique, so each open order contributes at most one
		                // pair for the client.
		                foreach (string clientKey in ordInf.ReelInfoList.Keys)
		                {
		                    if(clientKey == clientId)
							{
								resKeysToRemove.Add(new string[] {clientKey, orderKey});
							}
		                }
				    }
				}
			}
			catch(Exception e)
			{
			    // A failure while collecting is logged, and the pairs gathered so far are still
			    // closed below.
			    DataDistributor.WriteMessageAndException(Log.LogLevel.ERROR, "Error on removing clients ressources locks for client: " + clientId, e.ToString());
			}
			
			if(resKeysToRemove.Any())
			{
				// Any instance serves, because the state it works on is static.
				OrderProtocolAccess hand = new OrderProtocolAccess();
				foreach (var pair in resKeysToRemove)
                {
					// Close may answer false, for example when the order is busy. That result is
					// not checked here, so the client's reports can stay recorded.
					hand.Close(pair[1], pair[0]);
					// Becomes true once a Close is attempted, whatever it returned. When the
					// client holds no reports in any open order, the method answers false.
					succeed = true;
				}
			}
			return succeed;
		}

        /// <summary>
        /// Finds an open handle by order file path, or parses a new one; orderWasAlreadyOpen tells
        /// the caller which of the two happened.
        /// </summary>
        internal static OrderProtocolHandle GetOrOpenOrder(string absOrderFile, out bool orderWasAlreadyOpen)
        {
            OrderProtocolHandle orderHandle = null;

            orderWasAlreadyOpen = false;

            lock (OrderInfoList)
            {
                foreach (KeyValuePair<string, OrderInfo> item in _orderInfoList)
                {
                    // Every open order id is resolved back to its file path while the dictionary
                    // lock is held, so the cost grows with the number of open orders.
                    string absOrderFileLocal = DataDistributor.GetOrderFileFromId(item.Key);
                    if (absOrderFileLocal != null)
                    {
                        // Uses plain ordinal string equality, so paths that differ only in case or
                        // separators are treated as different files.
                        if (absOrderFileLocal == absOrderFile)
                        {
                            orderWasAlreadyOpen = true;
                            orderHandle = item.Value.OrderProtHandle;
                            break;
                        }
                    }
                }
            }

            // A handle parsed here is returned to the caller but not added to _orderInfoList, so
            // the lookups of this class do not see it.
            if (!orderWasAlreadyOpen)
            {
                // instantiate OrderProtocolHandle
                bool parserError;
                // An XmlException ends the loop with a null handle, as any other exception does.
                do
                {
                    try
                    {
                        orderHandle = new OrderProtocolHandle(absOrderFile, null);
                        parserError = false;
                    }
                    catch (XmlException e)
                    {
                        DataDistributor.WriteMessageAndException(Log.LogLevel.ERROR, "Protocol with order file " + absOrderFile + " got a fault. Please correct it manually.", e.Message);
                        parserError = false;
                    }
                    catch (Exception e)
                    {
                        // Any other failure is logged with only the exception message and yields
                        // null, so callers must check the returned handle.
                        orderHandle = null;
                        DataDistributor.WriteMessageAndException(Log.LogLevel.ERROR, "Protocol with order file " + absOrderFile + " is not a valid welding protocol. Couldn't open order file: ", e.Message);
                        parserError = false;
                    }
                }
                while (parserError);
            }
            return orderHandle;
        }

        internal static bool IsOrderOpen(string orderId)
        {
            // A membership test that ignores clients; IsOrderProtHandleOpened gives clients this
            // same answer.
            lock (_orderInfoList)
            {
                return _orderInfoList.ContainsKey(orderId);
            }

        }

        internal static bool IsLockedFromExternal(string orderId)
        {
            // True from the first LockOrderFromExternal until the matching last
            // UnlockOrderFromExternal for the id.
            return _archiveLockList != null && _archiveLockList.ContainsKey(orderId);
        }

        /// <summary>
        /// Determines the reel that the specified entries are involved
        /// </summary>
        /// <param name="orderId"></param>
        /// <param name="reelIdsInvolved"></param>
        /// <returns></returns>
        private static bool DetermineAndUpdateLoadableStatus(string orderId, string[] reelIdsInvolved)
        {
            bool ChangingClients = false;
            // Null or empty input returns false without touching the dictionary, so callers then
            // skip their broadcast.
            if (reelIdsInvolved != null)
            {
                if (reelIdsInvolved.Length > 0)
                {
                    try
                    {
                        // The dictionary lock is held for the whole determination and for the
                        // DataDistributor update, so other lookups wait until every reel's status
                        // is computed.
                        lock (_orderInfoList)
                        {
                            if (_orderInfoList.ContainsKey(orderId))
                            {
                                if (_orderInfoList[orderId].OrderProtHandle != null)
                                {
                                    OrderProtocolHandle orderHandle = _orderInfoList[orderId].OrderProtHandle;
                                    // A fresh map on each call; it holds only the reels passed in,
                                    // not every reel of the order.
                                    Dictionary<string, ReelLoadableStatus> reelLoadablaStatusList = new Dictionary<string, ReelLoadableStatus>();

                                    // Only determine reel data and save them to one common status per reel
                                    foreach (string reelId in reelIdsInvolved)
                                    {
                                        // Status is computed for every entry, duplicates included,
                                        // but only the first result per reel id is kept: {A, B, A}
                                        // gives two entries, A and B.
                                        ReelLoadableStatus reelStatus = orderHandle.DetermineReelLoadableStatus(reelId);
                                        if (!reelLoadablaStatusList.ContainsKey(reelId))
                                        {
                                            reelLoadablaStatusList.Add(reelId, reelStatus);
                                        }
                                    }

                                    // Create available list and renews it in the client
                                    ChangingClients = DataDistributor.UpdateAvailableDataListLoadableStatus(orderId, reelLoadablaStatusList);
                                }
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        // A failure is logged and reported as no change, so the caller sends no
                        // notification.
                        DataDistributor.WriteMessageAndException(Log.LogLevel.ERROR, orderId + " : could not determine and update loadable status of order.", e.ToString());
                    }
                }
            }

            return ChangingClients;
        }
    }
}
