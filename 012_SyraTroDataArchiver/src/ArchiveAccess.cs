/*
 * Hands out integer tokens for archive, delete, reload and archived-delete requests, passing each
 * one to DataArchiver and remembering which client id asked for it. Clients register a callback
 * channel under their id. StatusToClient later maps a token back to its client id and pushes
 * progress through that channel. ReleaseClient drops a client's callback and all of its tokens,
 * and RemoveTokken drops one token. Tokens and callbacks live in static dictionaries shared by
 * every call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.Xml.Linq;

namespace SyraTro.Data.Archiver
{
    /// <summary>
    /// 5. Archive接口
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Single)]
    class ArchiveAccess : IArchiveAccess
    {
        /// <summary>
        /// Stays null until the first RegisterClient call that has an operation context, so every
        /// reader checks it for null first.
        /// </summary>
        private static Dictionary<string, IArchiveAccessCb> clients;

        /// <summary>
        /// client : tokkenのリスト
        /// </summary>
        private static Dictionary<int, string> tokkenDic = new Dictionary<int, string>();
        /// <summary>
        /// Pre-incremented before use, so the first token issued is 1237. The counter is static, so
        /// all four request kinds share one numbering.
        /// </summary>
        private static int tokken = 1236;    // 固定値

        /// <summary>
        /// 通信チェック
        /// </summary>
        public bool CheckConnection()
        {
            return true;
        }

        /// <summary>
        /// Archive
        /// </summary>
        public int ArchiveOrder(string clientId, string orderId)
        {
            try
            {
                // The token is reserved before DataArchiver runs. If the call returns false, the
                // counter steps back and the number is reused: if 1237 fails, the next request
                // gets 1237 again. If the call throws, the counter stays advanced and -1 is
                // returned.
                int ret = ++tokken;
                if (DataArchiver.MoveDataDistOrder(ret, orderId, true))
                {
                    // The client mapping is recorded only on success, so a failed request leaves
                    // no entry in tokkenDic.
                    tokkenDic[ret] = clientId;
                    return ret;
                }
                --tokken;
                return -1;
            }
            catch (Exception ex)
            {
                DataArchiver.WriteExceptionMessage("ArchiveAccess - ArchiveOrder", ex.Message);
            }
            return -1;
        }

        /// <summary>
        /// Archive・削除
        /// </summary>
        public int DeleteOrder(string clientId, string orderId)
        {
            try
            {
                int ret = ++tokken;
                // Same flow as ArchiveOrder, but passes false to MoveDataDistOrder.
                if (DataArchiver.MoveDataDistOrder(ret, orderId, false))
                {
                    tokkenDic[ret] = clientId;
                    return ret;
                }
                --tokken;
                return -1;
            }
            catch (Exception ex)
            {
                DataArchiver.WriteExceptionMessage("ArchiveAccess - ArchiveOrder", ex.Message);
            }
            return -1;
        }

        /// <summary>
        /// 再作業
        /// </summary>
        public int ReloadOrder(string clientId, string dbPath, int dbOrderId)
        {
            try
            {
                int ret = ++tokken;
                // Works on an already archived order, named by its database path and id, and
                // passes true.
                if (DataArchiver.MoveArchivedOrder(ret, dbPath, dbOrderId, true))
                {
                    tokkenDic[ret] = clientId;
                    return ret;
                }
                --tokken;
                return -1;
            }
            catch (Exception ex)
            {
                DataArchiver.WriteExceptionMessage("ArchiveAccess - ArchiveOrder", ex.Message);
            }
            return -1;
        }

        /// <summary>
        /// アーカイブ業務・削除
        /// </summary>
        public int DeleteArchivedOrder(string clientId, string dbPath, int dbOrderId)
        {
            try
            {
                int ret = ++tokken;
                // Same as ReloadOrder, but passes false to MoveArchivedOrder.
                if (DataArchiver.MoveArchivedOrder(ret, dbPath, dbOrderId, false))
                {
                    tokkenDic[ret] = clientId;
                    return ret;
                }
                --tokken;
                return -1;
            }
            catch (Exception ex)
            {
                DataArchiver.WriteExceptionMessage("ArchiveAccess - ArchiveOrder", ex.Message);
            }
            return -1;
        }

        public void RegisterClient(string clientId)
        {
            // A null or empty id is ignored without any error.
            if ((clientId != null) && (clientId != ""))
            {
                if (OperationContext.Current != null)
                {
                    if (clients == null)
                    {
                        clients = new Dictionary<string, IArchiveAccessCb>();
                    }
                    IArchiveAccessCb client = OperationContext.Current.GetCallbackChannel<IArchiveAccessCb>();
                    if (client != null)
                    {
                        // Registering the same id again replaces the earlier callback.
                        clients[clientId] = client;
                    }
                }
            }
        }

        public void ReleaseClient(string clientId)
        {
            if ((clients != null) && clients.ContainsKey(clientId))
            {
                clients.Remove(clientId);
            }
            // Matching keys are collected first because removing from a Dictionary while
            // enumerating it throws InvalidOperationException.
            List<int> delList = new List<int>();
            foreach (KeyValuePair<int, string> c in tokkenDic)
            {
                if (c.Value == clientId)
                {
                    delList.Add(c.Key);
                }
            }
            foreach (int dd in delList)
            {
                if (tokkenDic.ContainsKey(dd))
                {
                    tokkenDic.Remove(dd);
                }
            }
        }

        /// <summary>
        /// Does nothing when the token is unknown or its client has no callback. A failing callback
        /// call is logged, not rethrown, so the caller keeps running.
        /// </summary>
        public static void StatusToClient(int tokken, ArchiveResult res, double val, string msg)
        {
            if (tokkenDic.ContainsKey(tokken))
            {
                if ((clients != null) && clients.ContainsKey(tokkenDic[tokken]))
                {
                    try
                    {
                        clients[tokkenDic[tokken]].Status(tokken, res, val, msg);
                    }
                    catch (Exception ex)
                    {
                        DataArchiver.WriteExceptionMessage("ArchiveAccess - StatusToClient", ex.Message);
                    }
                }
            }
        }

        public static void RemoveTokken(int tokken)
        {
            // Dictionary.Remove returns false for a missing key rather than throwing, so removing
            // twice is harmless.
            tokkenDic.Remove(tokken);
        }
    }
}
