/*
 * Carries out admin operations on the orders known to the data distributor: deleting an order's
 * folder from disk, moving it to another directory, dropping it from the in-memory list,
 * re-reading one order file, and a liveness check with a shared token value. Delete, move and
 * remove follow the same sequence: take an OrderLock for the id, confirm the id is in
 * DataDistributor.AvailableDataList, and then change the disk, the list or both. Delete and move
 * also refuse to act while OrderProtocolAccess reports the order open. Exceptions are caught and
 * turned into OrderFileOpResult codes, and most failures are logged. The instance holds no state;
 * everything shared lives in static members of DataDistributor.
 */
using System;
using System.IO;
using SyraTro.Logging;

namespace SyraTro.Data.Distributor
{
    /// <summary>
    /// Has no fields, so any number of instances share the same DataDistributor state.
    /// </summary>
    internal class ReelAdminAccess : IReelAdminAccess
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public ReelAdminAccess()
        {
        }

        /// <summary>
        /// Returns true while the service can be reached.
        /// </summary>
        public bool CheckConnection()
        {
            // Always returns true, so a caller that gets an answer at all knows the call reached
            // the service.
            return true;
        }

        /// <summary>
        /// Deletes Order from the DataDistributor and the data folder and deletes reference.
        /// </summary>
        public OrderFileOpResult DeleteOrder(string orderId)
        {
            // Stays UnknownError if a step succeeds but its follow-up check fails, such as the
            // folder still existing after the move.
            OrderFileOpResult result = OrderFileOpResult.UnknownError;

            try
            {
                // Lock this order before proceeding with the delete...
                OrderLock orderLock = new OrderLock();
                // If the lock cannot be taken, nothing on disk or in the list is touched and the
                // result is FileOperationError.
                if (orderLock.LockForId(orderId))
                {
                    try
                    {
                        if (DataDistributor.AvailableDataList.ContainsKey(orderId))
                        {
                            // An order that a client has open is left alone and reported as
                            // OperationInProgress.
                            if (!OrderProtocolAccess.IsOrderOpen(orderId))
                            {
                                try
                                {
                                    // Get reel info from appropriate list to get the current path...
                                    string currPath = DataDistributor.AvailableDataList[orderId].ProtPath;

                                    // Construct a filepath to the "deleted" folder in the data area...
                                    string deletedPath = currPath + FileIndexManager.DeletedSubdir;

                                    // Move the folder to the "deleted" location, then delete it there
                                    if (!Directory.Exists(currPath))
                                    {
                                        // The list entry is kept in this case; only the disk state
                                        // is reported.
                                        DataDistributor.WriteMessage(Log.LogLevel.ERROR, $"Order Id '{orderId}' No longer exists!");
                                        result = OrderFileOpResult.ProdIdNotExists;
                                    }
                                    else if (!Directory.Exists(deletedPath))
                                    {
                                        // The folder is renamed first and then deleted under its
                                        // new name.
                                        Directory.Move(currPath, deletedPath);
                                        if (Directory.Exists(deletedPath))
                                        {
                                            // Recursive delete removes the folder together with
                                            // all files and subfolders under it.
                                            Directory.Delete(deletedPath, true);
                                            if (!Directory.Exists(deletedPath))
                                            {
                                                // NoError is set once the folder is gone, before the
                                                // list removal, so a failed removal still returns
                                                // NoError, although clients are then not told.
                                                result = OrderFileOpResult.NoError;

                                                // Delete the order from the list in memory;
                                                bool removed = DataDistributor.DeleteFromAvailableDataList(orderId);

                                                if (removed)
                                                {
                                                    // The lock is released before clients are told, so a
                                                    // client reacting to the notice does not find the id
                                                    // still locked.
                                                    orderLock.Unlock();

                                                    // Inform the clients that an order was removed from the list last...
                                                    DataDistributor.SendDeletedOrderToClients(orderId);
                                                }
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // A leftover folder at the target name blocks the move, so
                                        // the order stays on disk and in the list.
                                        DataDistributor.WriteMessage(Log.LogLevel.ERROR, $"Order Id '{orderId}' 'deleted' folder exists but 'current' doesn't!");
                                        result = OrderFileOpResult.FileOperationError;
                                    }
                                }
                                catch
                                {
                                    // Any file-system exception here gives FileOperationError
                                    // without a log entry, unlike the outer handlers.
                                    result = OrderFileOpResult.FileOperationError;
                                }
                            }
                            else
                            {
                                DataDistributor.WriteMessage(Log.LogLevel.ERROR, $"Order Id '{orderId}', is open in another client!");
                                result = OrderFileOpResult.OperationInProgress;
                            }
                        }
                        else
                        {
                            DataDistributor.WriteMessage(Log.LogLevel.ERROR, $"Order Id '{orderId}', does not exist on the Data distributor!");
                            result = OrderFileOpResult.ProdIdNotExists;
                        }
                    }
                    catch (Exception error)
                    {
                        DataDistributor.WriteMessageAndException(Log.LogLevel.ERROR, $"Exception deleting Order '{orderId}':",
                            error.ToString());
                        result = OrderFileOpResult.UnknownError;
                    }
                    finally
                    {
                        // Runs on every path once the lock was taken, including exceptions and
                        // early error results.
                        orderLock.Unlock();
                    }
                }
                else
                {
                    DataDistributor.WriteMessage(Log.LogLevel.ERROR, $"Unable to lock: Order '{orderId}'!");
                    result = OrderFileOpResult.FileOperationError;
                }
            }
            catch (Exception ex)
            {
                // Catches exceptions from creating the lock or from LockForId itself, which happen
                // outside the inner try.
                DataDistributor.WriteMessageAndException(Log.LogLevel.ERROR, $"Exception deleting Order '{orderId}':",
                    ex.ToString());
                result = OrderFileOpResult.UnknownError;
            }

            return result;
        }

        /// <summary>
        /// Move an existent order to another directory on the specified production node
        /// </summary>
        public OrderFileOpResult MoveOrder(string orderId, string destPath)
        {
            OrderFileOpResult result = OrderFileOpResult.UnknownError;

            try
            {
                OrderLock orderLock = new OrderLock();
                if (orderLock.LockForId(orderId))
                {
                    try
                    {
                        if (DataDistributor.AvailableDataList.ContainsKey(orderId))
                        {
                            if (!OrderProtocolAccess.IsOrderOpen(orderId))
                            {
                                // Get reel info from appropriate list to get the current path...
                                string currPath = DataDistributor.AvailableDataList[orderId].ProtPath;
                                // Keeps the leading separator. For example, currPath
                                // "D:\data\ORD1" gives orderName "\ORD1", so destPath "E:\archive"
                                // becomes "E:\archive\ORD1". A path with no separator makes
                                // LastIndexOf return -1, Substring throws, and the inner catch
                                // returns UnknownError.
                                string orderName = currPath.Substring(currPath.LastIndexOf(Path.DirectorySeparatorChar), currPath.Length - currPath.LastIndexOf(Path.DirectorySeparatorChar));
                                // Build a new path to the "current" folder in the destination area...
                                string newDestPath = destPath + orderName;

                                // Only the parent destination must exist; the order folder inside
                                // it is created by CopyFolder.
                                if (!Directory.Exists(destPath))
                                {
                                    DataDistributor.WriteMessage(Log.LogLevel.ERROR, $"Order with Id '{orderId}' destination path doesn't exist!");
                                    result = OrderFileOpResult.ProdIdNotExists;
                                }
                                else if (Directory.Exists(currPath))
                                {
                                    // Copy-then-delete works across volumes, which Directory.Move
                                    // cannot do. If a copy fails partway, the exception leaves the
                                    // source intact and a partial copy at the destination.
                                    CopyFolder(currPath, newDestPath);
                                    if (Directory.Exists(newDestPath))
                                    {
                                        // Runs only after the copied folder is confirmed present,
                                        // so the source is never deleted before a copy exists.
                                        Directory.Delete(currPath, true);
                                        if ((Directory.Exists(newDestPath)) && (!Directory.Exists(currPath)))
                                        {
                                            result = OrderFileOpResult.NoError;
                                        }
                                        else
                                        {
                                            // In this case both folders may exist, or the source
                                            // may be partly deleted.
                                            DataDistributor.WriteMessage(Log.LogLevel.ERROR, $"Unable to remove Order '{orderId}', but copied to new dest!");
                                            result = OrderFileOpResult.FileOperationError;
                                        }
                                    }
                                }
                                else
                                {
                                    DataDistributor.WriteMessage(Log.LogLevel.ERROR, $"Order Id '{orderId}' source folder no longer exists!");
                                    result = OrderFileOpResult.ProdIdNotExists;
                                }
                            }
                            else
                            {
                                DataDistributor.WriteMessage(Log.LogLevel.ERROR, $"Order Id '{orderId}' open in another client, can't be moved!");
                                result = OrderFileOpResult.OperationInProgress;
                            }
                        }
                        else
                        {
                            DataDistributor.WriteMessage(Log.LogLevel.ERROR, $"Order Id '{orderId}', does not exist on the Data distributor!");
                            result = OrderFileOpResult.ProdIdNotExists;
                        }
                    }
                    catch (Exception error)
                    {
                        // Unlike DeleteOrder, this logs through WriteMessage with the exception
                        // text inline.
                        DataDistributor.WriteMessage(Log.LogLevel.ERROR, $"Exception moving Order '{orderId}', message: {error.ToString()}!");
                        result = OrderFileOpResult.UnknownError;
                    }

                    // Not in a finally block, so it runs only when the inner try either completes
                    // or its exception is caught. That holds because the catch handles every
                    // Exception.
                    orderLock.Unlock();

                    if (result == OrderFileOpResult.NoError)
                    {
                        // Only a successful move refreshes from the order files. The
                        // AvailableDataList entry is not edited here, so its ProtPath keeps the
                        // old folder until this reread.
                        DataDistributor.ReadAllOrderFiles();
                    }
                }
                else
                {
                    DataDistributor.WriteMessage(Log.LogLevel.ERROR, $"Unable to lock: Order id'{orderId}'!");
                    result = OrderFileOpResult.FileOperationError;
                }
            }
            catch (Exception ex)
            {
                DataDistributor.WriteMessage(Log.LogLevel.ERROR, $"Exception moving Order '{orderId}', message: {ex.ToString()}!");
                result = OrderFileOpResult.UnknownError;
            }

            return result;
        }

        /// <summary>
        /// Sets a dummy value to act as a token that the service is still
        /// running and a reel in any order hasn't changed in a way that
        /// would need to be communicated to clients.
        /// </summary>
        public bool SetDummyVal(long val)
        {
            // Stored in a static member of DataDistributor, so every instance and caller sees the
            // last value written.
            DataDistributor.DummyVal = val;
            // Always true; the return value carries no failure case.
            return true;
        }

        /// <summary>
        /// Returns a dummy value to act as a token that the service is still
        /// running and a reel in any order hasn't changed in a way that
        /// would need to be communicated to clients.
        /// </summary>
        public long GetDummyVal()
        {
            // Returns whatever SetDummyVal last stored through any instance.
            return DataDistributor.DummyVal;
        }

        /// <summary>
        /// Removes server reference to Order by Id and inform clients to do the same..
        /// </summary>
        public OrderFileOpResult RemoveOrderFromList(string orderId)
        {
            // Nothing on disk is touched here; only the in-memory list and the clients are
            // affected.
            OrderFileOpResult result = OrderFileOpResult.UnknownError;

            try
            {
                // Lock this order before proceeding with the delete...
                OrderLock orderLock = new OrderLock();
                if (orderLock.LockForId(orderId))
                {
                    // No open-order check is made, so an order open in a client can still be
                    // removed from the list.
                    try
                    {
                        // Make sure the order is in the list before proceeding...
                        if (DataDistributor.AvailableDataList.ContainsKey(orderId))
                        {
                            // Delete the order from the in-memory list;
                            if (DataDistributor.DeleteFromAvailableDataList(orderId))
                            {
                                // Clients are notified only after a confirmed removal, so they are
                                // never told about an entry that is still listed.
                                result = OrderFileOpResult.NoError;

                                // Inform the clients that an order was removed from the list...
                                DataDistributor.SendDeletedOrderToClients(orderId);
                            }
                            else
                            {
                                // The id was present when checked but DeleteFromAvailableDataList
                                // reported no removal; no log entry is written.
                                result = OrderFileOpResult.UnknownError;
                            }
                        }
                        else
                        {
                            DataDistributor.WriteMessage(Log.LogLevel.ERROR, $"Order Id '{orderId}', does not exist on the Data distributor!");
                            result = OrderFileOpResult.ProdIdNotExists;
                        }
                    }
                    catch (Exception error)
                    {
                        DataDistributor.WriteMessageAndException(Log.LogLevel.ERROR, $"Exception remove order '{orderId}' from list:",
                            error.ToString());
                        result = OrderFileOpResult.UnknownError;
                    }
                    finally
                    {
                        // Released on success, on failure and on exception alike.
                        orderLock.Unlock();
                    }
                }
                else
                {
                    DataDistributor.WriteMessage(Log.LogLevel.ERROR, $"Unable to lock: Order '{orderId}'!");
                    result = OrderFileOpResult.FileOperationError;
                }
            }
            catch (Exception ex)
            {
                DataDistributor.WriteMessageAndException(Log.LogLevel.ERROR, $"Exception deleting Order '{orderId}':", 
                    ex.ToString());
                result = OrderFileOpResult.UnknownError;
            }

            return result;
        }

        /// <summary>
        /// Forces the update of a specific order on the files list.
        /// </summary>
        public void UpdateOrderListFromFile(string orderFile)
        {
            // Delegates entirely to DataDistributor; any exception from the read propagates to the
            // caller, since nothing here catches it.
            DataDistributor.ReadOrderFileAndUpdate(orderFile);
        }

        /// <summary>
        /// Copies files in source folder and subfolders to corresponding destination folder
        /// </summary>
        private static void CopyFolder(string sourceFolder, string destFolder)
        {
            // Creating the destination first means an empty source still yields an empty
            // destination folder.
            if (!Directory.Exists(destFolder))
            {
                Directory.CreateDirectory(destFolder);
            }

            string[] files = Directory.GetFiles(sourceFolder);
            foreach (string file in files)
            {
                string name = Path.GetFileName(file);
                string dest = Path.Combine(destFolder, name);
                // File.Copy without the overwrite flag throws if the target file exists, so
                // copying into a folder that already holds the same names fails at the first
                // clash.
                File.Copy(file, dest);
            }

            string[] folders = Directory.GetDirectories(sourceFolder);
            foreach (string folder in folders)
            {
                // Path.GetFileName on a directory path returns its last segment, e.g. "sub" from
                // "D:\data\ORD1\sub", which becomes the matching child folder under destFolder.
                string name = Path.GetFileName(folder);
                string dest = Path.Combine(destFolder, name);
                // Recursion depth follows the depth of the source tree, and each level creates its
                // own destination folder before copying into it.
                CopyFolder(folder, dest);
            }
        }
    }
}
