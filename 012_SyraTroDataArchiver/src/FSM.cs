/*
 * A table-driven state machine that moves production order folders between the source and
 * destination paths. It archives old orders automatically, archives or removes orders on request,
 * and reloads archived orders back from an archive database. The constructor builds a dictionary
 * that maps each state to its event table and its enter and exit actions. ProcessEvent takes the
 * first passing guard for an event, runs that guard's action, the old state's exit action and the
 * new state's enter action, then feeds Trans again so transitions chain until a state waits for
 * FolderMove, the timer or a resource event. Three queues feed SetActOrder, and actOrder holds the
 * order being worked on. Init must be called once after construction to hook up events and enter
 * the Init state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Timers;

using System.IO;
using SyraTro.Data.Archiver.DBQuery;

namespace SyraTro.Data.Archiver
{
    /// <summary>
    /// Holds the transition table, the request queues and the single active order; state changes
    /// pass through ProcessEvent under a lock on the fsm dictionary.
    /// </summary>
    internal class FSM
    {
        #region Types
        /// <summary>
        /// NULL is never given a table entry; ProcessEvent uses it to mean "no transition found".
        /// </summary>
        public enum States
        {
            NULL,
            Init,
            DelCorruptArchives,
            DelCorruptProds,
            RscFault, 
            Idle,
            CheckNewOrders,
            SetActOrder,
            LockOrder,
            CopyOrder,
            DeleteOrder,
            RemoveOrderDD,
            RemoveOrderDB,
            CheckMoreOrders, 
            CleanUpFailedCopy,
        }
        /// <summary>
        /// Trans is the internal event that ProcessEvent raises after every transition; RscClose is
        /// handled ahead of the table lookup.
        /// </summary>
        public enum Events
        {
            NULL,
            Trans,
            RscOpen,
            RscClose,
            MoveFinish,
            MoveError, 
            MoveSkip,
            MoveManu, 
            TimerElapsed,
            STOP,
        }
        #endregion
        #region Classes
        /// <summary>
        /// Item1 is the guard (null means it always passes), Item2 the action run when the guard
        /// passes, Item3 the target state.
        /// </summary>
        private class EvGuard : Tuple<Func<bool>, Action, States>
        {
            public EvGuard(Func<bool> f, Action a, States s) : base(f, a, s) { }
        }
        
        /// <summary>
        /// For one state, maps each event to its guards; list order is priority, so the
        /// unconditional guard must be last.
        /// </summary>
        private class FSMStateEvDic : Dictionary<Events, List<EvGuard>> { }

        /// <summary>
        /// Item1 is the event table, Item2 the enter action, Item3 the exit action; either action
        /// may be null.
        /// </summary>
        private class FSMState : Tuple<FSMStateEvDic, Action, Action>
        {
            public FSMState(FSMStateEvDic ev, Action en, Action ex) : base(ev, en, ex) { }            
        }

        /// <summary>
        /// ProtUnit is filled for orders taken from data distribution, DBUnit and DBPath for orders
        /// taken from an archive database; Tokken 0 marks an automatic order with no client
        /// waiting.
        /// </summary>
        private class FSMOrder
        {
            public Order ProtUnit { get; set; }
            public DataBaseManage.ProtOrder DBUnit { get; set; }
            public DirectoryInfo SrcPath { get; set; }
            public DirectoryInfo DstPath { get; set; }
            public string DBPath { get; set; }            
            public ProcessType Type { get; set; }
            public int Tokken { get; set; }
        }

        /// <summary>
        /// One queued request from MoveArchivedOrder; Delete true later becomes ProcessType.Reload
        /// and false becomes DeleteDB.
        /// </summary>
        private class MoveDBOrder
        {
            public int Id { get; set; }
            public bool Delete { get; set; }
            public string DBPath { get; set; }
            public int Tokken { get; set; }
        }

        /// <summary>
        /// Sets the process type
        /// </summary>
        public enum ProcessType
        {
            /// <summary>
            /// NULL means no active order; enter_stCheckMoreOrders sets it, and so does
            /// enter_stSetActOrder when every queue is empty.
            /// </summary>
            NULL,
            ArchiveAuto,
            ArchiveManu,
            Reload,
            DeleteDB, 
            DeleteDataDist,
        }
        #endregion
        #region members
        /// <summary>
        /// Name of the protocol file inside an archived order folder; addOrderToDD hands its full
        /// path to reel admin.
        /// </summary>
        private const string ORDERPROTFNAME = "orderProt.xml";

        /// <summary>
        /// Filled once in the constructor and never changed afterwards; also serves as the lock
        /// object in ProcessEvent.
        /// </summary>
        private Dictionary<States, FSMState> fsm = new Dictionary<States, FSMState>();

        /// <summary>
        /// Armed by enter_stIdle and stopped by leave_stIdle and enter_stRscFault.
        /// </summary>
        private System.Timers.Timer aTimer = new System.Timers.Timer();

        /// <summary>
        /// Text passed to the client by SendStatus; only check_LockOrderFail and fMover_Finish
        /// assign it.
        /// </summary>
        private string _archiveMsg = "";

        private FolderMove fMover = new FolderMove();        
        private ReloadedOrders reloadedOrders = new ReloadedOrders();
        private DataBaseManage dbManager = new DataBaseManage();

        /// <summary>
        /// Rebuilt on each CheckNewOrders entry; lowest priority in enter_stSetActOrder.
        /// </summary>
        private List<Order> archiveAutoOrders = new List<Order>();
        /// <summary>
        /// Item1 is the order, Item2 the flag (true gives ArchiveManu, false gives DeleteDataDist),
        /// Item3 the client token.
        /// </summary>
        private List<Tuple<Order, bool, int>> moveDataDistOrders = new List<Tuple<Order, bool, int>>();
        /// <summary>
        /// Highest priority queue in enter_stSetActOrder.
        /// </summary>
        private List<MoveDBOrder> moveDBOrders = new List<MoveDBOrder>();

        /// <summary>
        /// List of directories which weren't removed in a correct way
        /// </summary>
        private List<DirectoryInfo> corruptDstList = new List<DirectoryInfo>();
        /// <summary>
        /// Like corruptDstList, but for folders under Src_Path; both are filled by enter_stInit.
        /// </summary>
        private List<DirectoryInfo> corruptSrcList = new List<DirectoryInfo>();

        /// <summary>
        /// Holds parameters of active order to archive / delete
        /// </summary>
        private FSMOrder actOrder = new FSMOrder();
        
        /// <summary>
        /// Connected at the end of Init and used to lock, unlock, remove and add orders.
        /// </summary>
        private ReelAdminDataServerAccess scpReelAdmin;
        private SummaryDataServerAccess scpSummary;
        private OrderDataServerAccess scpOrder;

        /// <summary>
        /// Holds the internal state
        /// </summary>
        public States State { get; set; }

        /// <summary>
        /// Statusmessage to send back after archiving oder
        /// </summary>
        private ArchiveResult _archiveRes;
        #endregion

        /// <summary>
        /// CTOR FSM
        /// </summary>
        /// <param name="sum">ServerAccess for SummaryData</param>
        /// <param name="ord">ServerAccess for OrderData</param>
        /// <param name="rel">ServerAccess for ReelAdminData</param>
        public FSM(ref SummaryDataServerAccess sum, ref OrderDataServerAccess ord, ref ReelAdminDataServerAccess rel)
        {
            // Keeps the caller's access objects; the ref parameters are only read.
            scpReelAdmin = rel;
            scpSummary = sum;
            scpOrder = ord;

            // RscFault: on RscOpen, stays in RscFault while resources are still not ready, which
            // re-runs enter_stRscFault; otherwise goes to Init.
            fsm[States.RscFault] = new FSMState(new FSMStateEvDic() { { Events.RscOpen, new List<EvGuard>()
            {
                new EvGuard(check_RscNOk, null, States.RscFault),
                new EvGuard(null, null, States.Init)
            } } }, enter_stRscFault, null);
            // Init: on RscOpen, cleans corrupt archives first, then corrupt production folders,
            // and otherwise goes to Idle.
            fsm[States.Init] = new FSMState(new FSMStateEvDic() { { Events.RscOpen, new List<EvGuard>()
            {
                new EvGuard(check_CorruptDstList, null, States.DelCorruptArchives),
                new EvGuard(check_CorruptSrcList, null, States.DelCorruptProds),
                new EvGuard(null, null, States.Idle)
            } } }, enter_stInit, null);
            // DelCorruptArchives: success or failure of the delete both continue to the source
            // cleanup if it has entries, or to Idle.
            fsm[States.DelCorruptArchives] = new FSMState(new FSMStateEvDic() { { Events.MoveFinish, new List<EvGuard>()
            {
                new EvGuard(check_CorruptSrcList, null, States.DelCorruptProds),
                new EvGuard(null, null, States.Idle)
            } }, { Events.MoveError, new List<EvGuard>()
            {
                new EvGuard(check_CorruptSrcList, null, States.DelCorruptProds),
                new EvGuard(null, null, States.Idle)
            } } }, enter_stDelCorruptArchives, null);
            // DelCorruptProds: finishes the startup cleanup and goes to Idle whatever the delete
            // outcome.
            fsm[States.DelCorruptProds] = new FSMState(new FSMStateEvDic() { { Events.MoveFinish, new List<EvGuard>()
            {
                new EvGuard(null, null, States.Idle)
            } }, { Events.MoveError, new List<EvGuard>()
            {
                new EvGuard(null, null, States.Idle)
            } } }, enter_stDelCorruptProds, null);
            // Idle: the timer tick starts a new scan of orders.
            fsm[States.Idle] = new FSMState(new FSMStateEvDic() { { Events.TimerElapsed,  new List<EvGuard>()
            {
                new EvGuard(null, null, States.CheckNewOrders)
            } }, 
            { Events.RscClose, new List<EvGuard>()
            {
                new EvGuard(null, null, States.RscFault)
            } } }, enter_stIdle, leave_stIdle);
            // CheckNewOrders: goes to SetActOrder if any of the three queues holds an order, else
            // back to Idle.
            fsm[States.CheckNewOrders] = new FSMState(new FSMStateEvDic() { { Events.Trans, new List<EvGuard>()
            {
                new EvGuard(check_ArchivList, null, States.SetActOrder),
                new EvGuard(null, null, States.Idle)
            } } }, enter_stCheckNewOrders, null);
            // SetActOrder: archive types and DeleteDataDist lock the order first, Reload copies
            // straight away, DeleteDB removes the database entry, and NULL moves on to
            // CheckMoreOrders.
            fsm[States.SetActOrder] = new FSMState(new FSMStateEvDic() { { Events.Trans,  new List<EvGuard>()
            {
                new EvGuard(check_TypeArchive, null, States.LockOrder),
                new EvGuard(check_TypeDeleteDataDist, null, States.LockOrder),
                new EvGuard(check_TypeReload, null, States.CopyOrder),
                new EvGuard(check_TypeDeleteDB, null, States.RemoveOrderDB),
                new EvGuard(null, null, States.CheckMoreOrders)
            } } }, enter_stSetActOrder, null);
            // LockOrder: a failed lock reports status and returns to Idle; DeleteDataDist skips
            // the copy and removes the order from reel admin; every other type copies.
            fsm[States.LockOrder] = new FSMState(new FSMStateEvDic() { { Events.Trans, new List<EvGuard>()
            {
                new EvGuard(check_LockOrderFail, SendStatus, States.Idle),
                new EvGuard(check_TypeDeleteDataDist, null, States.RemoveOrderDD),
                new EvGuard(null, null, States.CopyOrder)
            } } }, enter_stLockOrder, null);
            // CopyOrder: a finished Reload registers the copy with reel admin and drops the
            // database entry; a finished archive adds the order to the database and drops it from
            // reel admin. An error cleans up the destination, and an existing destination unlocks
            // archive orders and goes to Idle.
            fsm[States.CopyOrder] = new FSMState(new FSMStateEvDic() { { Events.MoveFinish, new List<EvGuard>()
            {
                new EvGuard(check_TypeReload, addOrderToDD, States.RemoveOrderDB),
                new EvGuard(null, addOrderToDB, States.RemoveOrderDD)
            } }, { Events.MoveError, new List<EvGuard>()
            {
                new EvGuard(null, null, States.CleanUpFailedCopy)
            } }, { Events.MoveSkip, new List<EvGuard>()
            {
                new EvGuard(check_TypeArchive, unlockOrder, States.Idle),
                new EvGuard(null, null, States.CheckMoreOrders)
            } } }, enter_stCopyOrder, null);
            // RemoveOrderDD: on success the reload record is dropped and the source folder
            // deleted; on failure archive types go to Idle and DeleteDataDist goes to
            // CleanUpFailedCopy.
            fsm[States.RemoveOrderDD] = new FSMState(new FSMStateEvDic() { { Events.Trans, new List<EvGuard>()
            {
                new EvGuard(check_RemoveOrderDD, removeFromReloadedList, States.DeleteOrder),
                new EvGuard(check_TypeArchive, null, States.Idle),
                new EvGuard(null, null, States.CleanUpFailedCopy)
            } } }, enter_stRemoveOrderDD, null);
            // RemoveOrderDB: check_RemoveOrderDB returns true, so the first guard is always taken
            // and the flow continues to DeleteOrder, which removes the archived folder at SrcPath.
            fsm[States.RemoveOrderDB] = new FSMState(new FSMStateEvDic() { { Events.Trans, new List<EvGuard>()
            {
                new EvGuard(check_RemoveOrderDB, addToReloadedList, States.DeleteOrder),
                new EvGuard(check_TypeReload, null, States.Idle),
                new EvGuard(null, null, States.CleanUpFailedCopy)
            } } }, enter_stRemoveOrderDB, null);
            // DeleteOrder: SendStatus is the exit action, so the client gets the final result when
            // this state is left, whether the delete succeeded or not.
            fsm[States.DeleteOrder] = new FSMState(new FSMStateEvDic() { { Events.MoveFinish, new List<EvGuard>()
            {
                new EvGuard(null, null, States.CheckMoreOrders)
            } }, { Events.MoveError, new List<EvGuard>()
            {
                new EvGuard(null, null, States.CheckMoreOrders)
            } } }, enter_stDeleteOrder, SendStatus);
            // CleanUpFailedCopy: once the partial copy is deleted, archive orders are unlocked and
            // the machine returns to Idle; other types go to CheckMoreOrders.
            fsm[States.CleanUpFailedCopy] = new FSMState(new FSMStateEvDic() { { Events.MoveFinish, new List<EvGuard>()
            {
                new EvGuard(check_TypeArchive, unlockOrder, States.Idle),
                new EvGuard(null, null, States.CheckMoreOrders)
            } }, { Events.MoveError, new List<EvGuard>()
            {
                new EvGuard(check_TypeArchive, unlockOrder, States.Idle),
                new EvGuard(null, null, States.CheckMoreOrders)
            } } }, enter_stCleanUpFailedCopy, null);
            // CheckMoreOrders: takes the next queued order; if none is queued and disk space is
            // below the minimum, it rescans so that another order can be archived.
            fsm[States.CheckMoreOrders] = new FSMState(new FSMStateEvDic() { { Events.Trans, new List<EvGuard>()
            {
                new EvGuard(check_ArchivList, null, States.SetActOrder),
                new EvGuard(check_BelowMinimumSpace, null, States.CheckNewOrders),
                new EvGuard(null, null, States.Idle)
            } } }, enter_stCheckMoreOrders, null);
        }

        /// <summary>
        /// processes the event
        /// </summary>
        /// <param name="theEvent"></param>
        public void ProcessEvent(Events theEvent)
        {
            // One event at a time: the timer, the service requests and FolderMove's Finish come on
            // threads of their own.
            lock (fsm)
            {
            // Stays NULL if no guard passes, and then nothing changes.
            States nextState = States.NULL;
            // RscClose is accepted in every state, whether or not the state's table lists it, and
            // always leads to RscFault unless the machine is already there.
            if (theEvent == Events.RscClose)
            {
                if (State != States.RscFault)
                    nextState = States.RscFault;
            }
            else
            {
                // Events that the current state does not list are dropped without effect.
                if (!fsm.ContainsKey(State)) return;
                if (!fsm[State].Item1.ContainsKey(theEvent)) return;
                // Guards are tried in list order, and the first that returns true wins, so guard
                // side effects such as locking or removing an order happen only for guards that
                // are actually reached.
                foreach (Tuple<Func<bool>, Action, States> t in fsm[State].Item1[theEvent])
                {
                    if (t.Item1 == null || t.Item1())
                    {
                        // Event handler
                        if (t.Item2 != null) t.Item2();
                        // The action runs before the old state's exit action and the new state's
                        // enter action, so it still sees the active order as the guard left it.
                        nextState = t.Item3;
                        break;
                    }
                }
            }

            // Dropped or unmatched events leave the state and the exit and enter actions
            // untouched.
            if (nextState == States.NULL)
                return;

            // The exit action of the old state runs first, for example stopping the timer when
            // leaving Idle or sending status when leaving DeleteOrder.
            if(fsm[State].Item3 != null)
                fsm[State].Item3();
            State = nextState;
            // The enter action may start FolderMove work, whose Finish event later arrives as a
            // new ProcessEvent call.
            if (fsm[State].Item2 != null)
                fsm[State].Item2();

            // Chains Trans transitions recursively; the lock is re-entrant for the same thread.
            // For example, CheckNewOrders, SetActOrder, LockOrder and CopyOrder follow each other
            // within one call, and the chain stops in CopyOrder, which only reacts to move events.
            ProcessEvent(Events.Trans);
            }
        }

        /// <summary>
        /// Inits all needed classes and varaiables
        /// </summary>
        public void Init()
        {
            // Register for FolderMove events
            fMover.Finish += new EventHandler<FolderMove.FinishEventArgs>(fMover_Finish);            
            // Progress events are forwarded to the waiting client in FMover_Process.
            fMover.Process += new EventHandler<FolderMove.ProcessEventArgs>(FMover_Process);

            // Register for Timer event
            aTimer.Elapsed += new ElapsedEventHandler(aTimer_Elapsed);
            // Each Idle entry sets a fresh interval and leaving Idle stops the timer, so the timer
            // only runs while the machine is in Idle.
            aTimer.AutoReset = true;

            // Init is entered directly, without ProcessEvent, so no exit action runs. Init's table
            // has no Trans entry, so the following ProcessEvent leaves the machine waiting for
            // RscOpen after enter_stInit has built the corrupt lists.
            State = States.Init;
            if (fsm[State].Item2 != null)
                fsm[State].Item2();

            ProcessEvent(Events.Trans);
          
            // --------------------------------
            // Connect Remoting Server Access
            // --------------------------------
            scpReelAdmin.Connect();
            scpSummary.Connect();
            scpOrder.Connect();
        }

        /// <summary>
        /// Adds the order to the list with orders to be moved
        /// </summary>
        /// <param name="orderId"></param>
        /// <param name="delete"></param>
        /// <returns>TRUE if further processing possible</returns>
        public bool MoveDataDistOrder(int tokken, string orderId, bool delete)
        {
            // Refuses an order that is already queued for automatic archiving or for data
            // distribution.
            if (archiveAutoOrders.Find(x => x.Key == orderId) != null) return false;
            if (moveDataDistOrders.Find(x => x.Item1.Key == orderId) != null) return false;
            // Also refuses the order currently being archived or reloaded, matched by key.
            if (actOrder.Type == ProcessType.ArchiveAuto || actOrder.Type == ProcessType.ArchiveManu || actOrder.Type == ProcessType.Reload)
            {
                if (actOrder.ProtUnit != null && actOrder.ProtUnit.Key == orderId)
                    return false;
            }

            // Hole alle AdminSummary
            List<Order> adminProts = scpSummary.GetAdminSummary(ReeldataMode.REMOTE);
            // Suche requested order
            IEnumerable<Order> filtered = adminProts.Where(a => a.Key == orderId);
            // The key must match exactly one entry of the remote admin summary; zero or several
            // matches give false and nothing is queued.
            if (filtered.Count() != 1) return false;

            // Add order to list
            moveDataDistOrders.Add(new Tuple<Order, bool, int>(filtered.First(), delete, tokken));

            // Raises the event on a separate thread so the caller does not wait for the lock; the
            // queued order is picked up whenever check_ArchivList next runs.
            Thread t = new Thread(() => { ProcessEvent(Events.MoveManu); });
            t.Start();
            
            return true;
        }

        /// <summary>
        /// Moves an order from archive to array data distribution
        /// </summary>
        /// <param name="dbPath">path to archive db</param>
        /// <param name="dbOrderId">Id in ArchiveDB</param>
        /// <param name="delete">if true, wnhen reload done delete from archive</param>
        /// <returns></returns>
        public bool MoveArchivedOrder(int tokken, string dbPath, int dbOrderId, bool delete)
        {
            MoveDBOrder request = new MoveDBOrder()
            {
                DBPath = dbPath,
                Delete = delete,
                Id = dbOrderId, 
                Tokken = tokken,
            };
            // A request counts as a duplicate when both the database path and the Id match a
            // queued one.
            if (moveDBOrders.Find((x) => { if(x.DBPath == request.DBPath) return x.Id == request.Id; else return false; }) != null) return false;

            // Also refuses the database order that is currently active with a DeleteDB or Reload
            // type.
            if (actOrder.Type == ProcessType.DeleteDB || actOrder.Type == ProcessType.Reload)
            {
                if (actOrder.DBPath == dbPath)
                    if (actOrder.DBUnit.Id == dbOrderId)
                        return false;
            }

            moveDBOrders.Add(request);

            Thread t = new Thread(() => { ProcessEvent(Events.MoveManu); });
            t.Start();

            return true;
        }
        #region Restart after moving order to array data dist
        /// <summary>
        /// Processes trans and transToEnd event to restart state machine
        /// </summary>
        public void Restart()
        {
            // Two Trans events; each moves the machine only if the current state lists Trans and a
            // guard passes.
            ProcessEvent(Events.Trans);
            ProcessEvent(Events.Trans);
        }
        #endregion
        



        #region Action of State-Machine
        /// <summary>
        /// Enter function of state Init
        /// </summary>
        private void enter_stInit()
        {
            DataArchiver.WriteMessage(Logging.Log.LogLevel.DEB, "Init");

            // Folders under Dst_Path with a copy or delete still pending; check_CorruptDstList
            // later decides whether DelCorruptArchives runs.
            corruptDstList = fMover.GetPendingCopyList(Configuration.Dst_Path);
            corruptDstList.AddRange(fMover.GetPendingDelList(Configuration.Dst_Path));

            corruptSrcList = fMover.GetPendingCopyList(Configuration.Src_Path);
            corruptSrcList.AddRange(fMover.GetPendingDelList(Configuration.Src_Path));

            // Opens the server ports after the lists are built.
            DataArchiver.OpenAllSvrPorts();            
        }

        /// <summary>
        /// Enter function of state DelCorruptArchives
        /// </summary>
        private void enter_stDelCorruptArchives()
        {
            DataArchiver.WriteMessage(Logging.Log.LogLevel.DEB, "Delete corrupt archives");
            fMover.FolderDelete(corruptDstList);
        }

        /// <summary>
        /// Enter function of state DelCorruptProds
        /// </summary>
        private void enter_stDelCorruptProds()
        {
            DataArchiver.WriteMessage(Logging.Log.LogLevel.DEB, "Delete corrupt production data");
            fMover.FolderDelete(corruptSrcList);
        }


        /// <summary>
        /// Enter function of state RscFault
        /// </summary>
        private void enter_stRscFault()
        {
            DataArchiver.WriteMessage(Logging.Log.LogLevel.DEB, "Enter Rsc Fault");

            // Logs the configuration, cancels FolderMove work and stops the timer, so no Finish or
            // Elapsed handling continues the old flow.
            WriteParameters();
            fMover.Cancel();
            aTimer.Stop();
            DataArchiver.CloseAllSvrPorts();
            // Unlocks the active order only when it has a non-empty key and the order server is
            // still connected.
            if (actOrder != null)
                if(actOrder.ProtUnit !=null)
                    if (actOrder.ProtUnit.Key != null)
                        if (actOrder.ProtUnit.Key != "")
                            if (scpOrder.IsConnected())
                            {
                                scpOrder.UnlockOrder(actOrder.ProtUnit.Key);
                            }

        }


        /// <summary>
        /// Enter function of state Idle
        /// </summary>
        private void enter_stIdle()
        {
            DataArchiver.WriteMessage(Logging.Log.LogLevel.DEB, "Idle");
            // Aligns the tick to whole multiples of Configuration.Timer seconds since UTC
            // midnight. Example: Timer 3600 at 10:15:30 UTC gives 36930 % 3600 = 930, so (3600 -
            // 930) * 1000 = 2670000 ms, and the tick fires at 11:00:00.
            double interval = (Configuration.Timer -  (DateTime.UtcNow.TimeOfDay.TotalSeconds % Configuration.Timer)) * 1000;
            aTimer.Interval = interval;
            aTimer.Start();
        }


        /// <summary>
        /// left function of state Idle
        /// </summary>
        private void leave_stIdle()
        {
            aTimer.Stop();
        }

        /// <summary>
        /// Enter function of state CheckNewOrders
        /// </summary>
        private void enter_stCheckNewOrders()
        {
            DataArchiver.WriteMessage(Logging.Log.LogLevel.DEB, "Check new orders");
            // Clear all old lists
            archiveAutoOrders.Clear();

            // Fill with new values
            List<Order> adminProts = scpSummary.GetAdminSummary(ReeldataMode.REMOTE);
            // Oldest EndTime first, so the archive queue and the low-space fallback take the
            // oldest orders first.
            adminProts.Sort((x, y) => DateTime.Compare(x.EndTime, y.EndTime));
            // Each entry holds the machine, the protocol and the time the order was reloaded.
            List<Tuple<string, string, DateTime>> reloadOrders = reloadedOrders.GetReloadedOrders(new DirectoryInfo(Configuration.Src_Path));
            foreach (var prot in adminProts)
            {
                // Reloaded orders age from their reload time instead of EndTime. Example: with
                // ReloadedArchivAfterDays 10, an order that ended 40 days ago but was reloaded 5
                // days ago is not queued.
                var reload = reloadOrders.Find(x => x.Item1 == prot.Machine && x.Item2 == prot.Prot);
                var DdDiff = DateTime.UtcNow - prot.EndTime;
                if (reload != null)
                {
                    if ((DateTime.UtcNow - reload.Item3).TotalDays > Configuration.ReloadedArchivAfterDays)
                        archiveAutoOrders.Add(prot);
                }
                else if (DdDiff.TotalDays > Configuration.ArchivAfterDays)
                {
                    archiveAutoOrders.Add(prot);
                }
            }

            // Add order if list empty and minimum free space fails
            if (check_BelowMinimumSpace())
            {
                // When space is short and nothing has aged out, queues only the oldest order, and
                // only if the summary holds more than one. CheckMoreOrders then rescans, so orders
                // are archived one by one until space recovers.
                if (archiveAutoOrders.Count == 0)
                    if (adminProts.Count > 1)
                    {
                        DataArchiver.WriteMessage(Logging.Log.LogLevel.DEB, "Add single order to archive, because minimum free space is reached");
                        archiveAutoOrders.Add(adminProts.First());
                    }
            }
        }


        /// <summary>
        /// Enter function of state SetActOrder
        /// </summary>
        private void enter_stSetActOrder()
        {
            // Priority is archive-database requests, then data distribution requests, then
            // automatic orders; each branch takes the first entry and removes it.
            if (moveDBOrders.Count > 0)
            {
                // Check if reload first: manual archive orders processed first
                MoveDBOrder request = moveDBOrders.First();
                // Read ProtOrder from db
                DataBaseManage.ProtOrder retval = dbManager.QueryOrder(new DirectoryInfo(request.DBPath), request.Id);
                // A database order is copied from DBPath/Machine/Job back to Src_Path/Machine/Job.
                actOrder.DstPath = new DirectoryInfo(Path.Combine(Configuration.Src_Path, retval.Machine, retval.Job));
                actOrder.SrcPath = new DirectoryInfo(Path.Combine(request.DBPath, retval.Machine, retval.Job));
                actOrder.DBPath = request.DBPath;
                actOrder.DBUnit = retval;
                actOrder.Tokken = request.Tokken;

                // The request's Delete flag picks the type: true gives Reload, false gives
                // DeleteDB.
                if (request.Delete)
                {
                    actOrder.Type = ProcessType.Reload;
                }
                else
                {
                    actOrder.Type = ProcessType.DeleteDB;
                }

                moveDBOrders.Remove(moveDBOrders.First());
                return;
            }
            if (moveDataDistOrders.Count > 0)
            {
                var moveDataDist = moveDataDistOrders.First();
                actOrder.ProtUnit = moveDataDist.Item1;
                // Archive layout is Dst_Path/year/Machine/Prot; addOrderToDB uses the same
                // Dst_Path/year folder for the database.
                actOrder.DstPath = new DirectoryInfo(Path.Combine(Configuration.Dst_Path, actOrder.ProtUnit.GetYearString(), actOrder.ProtUnit.Machine, actOrder.ProtUnit.Prot));
                actOrder.SrcPath = new DirectoryInfo(actOrder.ProtUnit.ProtPath);
                actOrder.Tokken = moveDataDist.Item3;
                if (moveDataDist.Item2)
                    actOrder.Type = ProcessType.ArchiveManu;
                else
                    actOrder.Type = ProcessType.DeleteDataDist;

                moveDataDistOrders.Remove(moveDataDistOrders.First());
                return;
            }
            if (archiveAutoOrders.Count > 0)
            {
                var order = archiveAutoOrders.First();
                actOrder.ProtUnit = archiveAutoOrders.First();
                actOrder.DstPath = new DirectoryInfo(Path.Combine(Configuration.Dst_Path, order.GetYearString(), order.Machine, order.Prot));
                actOrder.SrcPath = new DirectoryInfo(actOrder.ProtUnit.ProtPath);
                actOrder.Type = ProcessType.ArchiveAuto;
                // Token 0 keeps FMover_Process from reporting progress for automatic orders.
                actOrder.Tokken = 0;

                archiveAutoOrders.Remove(archiveAutoOrders.First());
                return;
            }
            DataArchiver.WriteMessage(Logging.Log.LogLevel.DEB, "Hmm, check_ArchivList says yes but we seem to have no order");
            // A NULL type sends SetActOrder's table on to CheckMoreOrders.
            actOrder.Type = ProcessType.NULL;
        }

        /// <summary>
        /// Enter function of state LockOrder
        /// </summary>
        private void enter_stLockOrder()
        {
            // Only logs; the lock itself is taken by check_LockOrderFail when Trans follows.
            String sSrcPath = String.Format("{0}",
                            actOrder.ProtUnit.Key);
            DataArchiver.WriteMessage(Logging.Log.LogLevel.DEB, "LockOrder " + sSrcPath + "...");
        }


        /// <summary>
        /// Enter function of state CopyOrder
        /// </summary>
        private void enter_stCopyOrder()
        {
            DirectoryInfo src = actOrder.SrcPath;
            DirectoryInfo dst = actOrder.DstPath;

            String sSrcPath = String.Format("Copy {0} to {1}", src.FullName, dst.FullName);
            DataArchiver.WriteMessage(Logging.Log.LogLevel.DEB, "CopyOrder " + sSrcPath + "...");
            // The copy's outcome comes back through fMover_Finish as MoveFinish, MoveError or
            // MoveSkip.
            fMover.FolderCopy(src, dst);
        }


        /// <summary>
        /// Enter function of state DeleteOrder
        /// </summary>
        private void enter_stDeleteOrder()
        {
            // SrcPath is the data distribution folder for ProtUnit orders and the archived folder
            // for database orders, so this removes whichever side the order left.
            DirectoryInfo src = actOrder.SrcPath;
            String sSrcPath = String.Format("{0}", src.FullName);

            DataArchiver.WriteMessage(Logging.Log.LogLevel.DEB, "Delete Production Order: " + sSrcPath + "...");
            fMover.FolderDelete(src);
        }

        /// <summary>
        /// Enter function of state RemoveOrderDD
        /// </summary>
        private void enter_stRemoveOrderDD()
        {
            // Only logs; the removal is done by the check_RemoveOrderDD guard on Trans.
            String sSrcPath = String.Format("{0}", actOrder.ProtUnit.Key);
            DataArchiver.WriteMessage(Logging.Log.LogLevel.DEB, "RemoveOrderDD " + sSrcPath + "...");
        }


        /// <summary>
        /// Enter function of state RemoveOrderDB
        /// </summary>
        private void enter_stRemoveOrderDB()
        {
            // Only logs; the database removal runs in the check_RemoveOrderDB guard.
            String sSrcPath = String.Format("{0}", actOrder.DBUnit.Id);
            DataArchiver.WriteMessage(Logging.Log.LogLevel.DEB, "RemoveOrderDB " + sSrcPath + "...");
        }
        /// <summary>
        /// Enter function of state CleanUpFailedCopy
        /// </summary>
        private void enter_stCleanUpFailedCopy()
        {
            // DstPath holds the partial copy that is removed here.
            DirectoryInfo src = actOrder.DstPath;

            String sSrcPath = String.Format("{0}", src.FullName);
            DataArchiver.WriteMessage(Logging.Log.LogLevel.DEB, "Cleanup failed copy attempt from: " + sSrcPath + "...");
            fMover.FolderDelete(src);
        }

        /// <summary>
        /// Enter function of state CheckMoreOrders
        /// </summary>
        private void enter_stCheckMoreOrders()
        {
            DataArchiver.WriteMessage(Logging.Log.LogLevel.DEB, "Cleanup active order, removes tokken");
            // Releases the client token and clears the type, so the duplicate checks in
            // MoveDataDistOrder and MoveArchivedOrder no longer match the finished order.
            ArchiveAccess.RemoveTokken(actOrder.Tokken);

            actOrder.Type = ProcessType.NULL;
        }
        #endregion

        #region Function to check states

        /// <summary>
        /// Checks if corrupt archives could be detected
        /// </summary>
        /// <returns></returns>
        private bool check_CorruptDstList()
        {
            return corruptDstList.Any();
        }

        /// <summary>
        /// Checks if corrupt production orders could be detected
        /// </summary>
        /// <returns></returns>
        private bool check_CorruptSrcList()
        {
            return corruptSrcList.Any();
        }

        /// <summary>
        /// Checks if archive list is not empty
        /// </summary>
        /// <returns></returns>
        private bool check_ArchivList()
        {
            return archiveAutoOrders.Count > 0 || moveDataDistOrders.Count > 0 || moveDBOrders.Count > 0;
        }

        /// <summary>
        /// Checks if rsc to arcchive are entered and if the service is ready to work
        /// </summary>
        /// <returns>true if service is not ready, false otherwise</returns>
        private bool check_RscNOk()
        {
            // Ready needs open ports, existing source and destination paths, the service enabled
            // and all three thresholds above zero; the method returns true when any of these
            // fails.
            bool retV = DataArchiver.CheckAllPortsOpen() && new DirectoryInfo(Configuration.Src_Path).Exists && new DirectoryInfo(Configuration.Dst_Path).Exists
                                                      && Configuration.Enable && Configuration.ArchivAfterDays > 0 && Configuration.ReloadedArchivAfterDays > 0
                                                      && Configuration.MinimumFreeSpaceMB > 0;
            WriteParameters();
            if (!retV)
                DataArchiver.WriteMessage(Logging.Log.LogLevel.WARN, "Check whether service is enabled and recourses such as file paths exist.");
            return !retV;
        }

        /// <summary>
        /// Checks if the selected order could be locked and otherwise writes an info message
        /// </summary>
        /// <returns></returns>
        private bool check_LockOrderFail()
        {
            // This guard has a side effect: if the order is not locked elsewhere it locks it, and
            // it returns true when that lock fails. Result and message are set only for the
            // already-locked case.
            string key = actOrder.ProtUnit.Key;
            if (scpOrder.IsOrderLocked(key))
            {
                DataArchiver.WriteMessage(Logging.Log.LogLevel.WARN, "Order is currently inspected, so order could not be archived. Try to archive again at the next trial.");
                _archiveRes = ArchiveResult.ARCHIV_ORDER_LOCKED;
                _archiveMsg = "ARCHIV_ORDER_LOCKED";
                return true;
            }
            return !scpOrder.LockOrder(key);
        }

        /// <summary>
        /// Checks if reel admin could be removed and order could be unlocked
        /// </summary>
        /// <returns></returns>
        private bool check_RemoveOrderDD()
        {
            string key = actOrder.ProtUnit.Key;
            // The order is unlocked only after reel admin removed it; either call failing gives
            // false.
            if (scpReelAdmin.RemoveOrder(key))
            {
                return scpOrder.UnlockOrder(key);
            }
            return false;
        }

        /// <summary>
        /// Removes an order from DB
        /// </summary>
        /// <returns></returns>
        private bool check_RemoveOrderDB()
        {
            // Always reports success; the RemoveOrderDB table relies on this return value.
            dbManager.RemoveOrder(new DirectoryInfo(actOrder.DBPath), actOrder.DBUnit.Id);
            return true;
        }

        /// <summary>
        /// Checks if minimum free disk space is reached
        /// </summary>
        /// <returns></returns>
        private bool check_BelowMinimumSpace()
        {
            // Integer division turns bytes into MB, for example 5368709120 / 1048576 = 5120.
            int freeSpaceMB = (int)(fMover.GetFreeDiskSpace(new DirectoryInfo(Configuration.Src_Path)) / (1024 * 1024));
            return freeSpaceMB < Configuration.MinimumFreeSpaceMB;
        }

        /// <summary>
        /// check is order is to archive
        /// </summary>
        /// <returns></returns>
        private bool check_TypeArchive()
        {
            // Both automatic and manual archiving count as archive here.
            return actOrder.Type == ProcessType.ArchiveManu || actOrder.Type == ProcessType.ArchiveAuto;
        }
        /// <summary>
        /// Check if order is to reload
        /// </summary>
        /// <returns></returns>
        private bool check_TypeReload()
        {
            return actOrder.Type == ProcessType.Reload;
        }
        /// <summary>
        /// Check if order is to delete archive
        /// </summary>
        /// <returns></returns>
        private bool check_TypeDeleteDB()
        {
            return actOrder.Type == ProcessType.DeleteDB;
        }
        /// <summary>
        /// Check if order is to delete data dist
        /// </summary>
        /// <returns></returns>
        private bool check_TypeDeleteDataDist()
        {
            return actOrder.Type == ProcessType.DeleteDataDist;
        }

        #endregion

        #region Function for actions
        /// <summary>
        /// unlocks order
        /// </summary>
        private void unlockOrder()
        {
            // Releases the lock taken in check_LockOrderFail.
            scpOrder.UnlockOrder(actOrder.ProtUnit.Key);
        }

        /// <summary>
        /// Adds a copied order to the DB
        /// </summary>
        private void addOrderToDB()
        {
            Order protUnit = actOrder.ProtUnit;
            // The database lives in the year folder that also holds the archived order folder.
            DirectoryInfo dbPath = new DirectoryInfo(Path.Combine(Configuration.Dst_Path, actOrder.ProtUnit.GetYearString()));
            dbManager.AddOrder(dbPath, protUnit.ToDBOrder());
        }

        /// <summary>
        /// Sets the copied order back to reeladmin
        /// </summary>
        private void addOrderToDD()
        {
            // Registers the reloaded folder with reel admin through its protocol file.
            scpReelAdmin.AddOrder(Path.Combine(actOrder.DstPath.FullName, ORDERPROTFNAME));
        }

        private void addToReloadedList()
        {
            // Only Reload records the order as reloaded, so CheckNewOrders later ages it with
            // ReloadedArchivAfterDays; DeleteDB leaves the list unchanged.
            if (check_TypeReload())
            {
                reloadedOrders.AddReloadedOrder(new DirectoryInfo(Configuration.Src_Path), actOrder.DBUnit.Machine, actOrder.DBUnit.Job);
            }
        }
        private void removeFromReloadedList()
        {
            List<Tuple<string, string, DateTime>> reloadeds = reloadedOrders.GetReloadedOrders(new DirectoryInfo(Configuration.Src_Path));
            // The reload record is removed only if one exists for this machine and protocol.
            Tuple<string, string, DateTime> exists = reloadeds.Find(m => m.Item1 == actOrder.ProtUnit.Machine && m.Item2 == actOrder.ProtUnit.Prot);
            if (exists != null)
            {
                reloadedOrders.RemoveReloadedOrders(new DirectoryInfo(Configuration.Src_Path), actOrder.ProtUnit.Machine, actOrder.ProtUnit.Prot);
            }
        }
        #endregion
        #region EventHandler of FolderMove events
        /// <summary>
        /// Eventhandler for folder move finished
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void fMover_Finish(object sender, FolderMove.FinishEventArgs e)
        {
            if (e.Type == FolderMove.FinishError.NONE)
                DataArchiver.WriteMessage(Logging.Log.LogLevel.INFO, $"FolderMove.Finish: {e.Type}");
            else
                DataArchiver.WriteMessage(Logging.Log.LogLevel.WARN, $"FolderMove.Finish: {e.Type}");

            // Maps the FolderMove result to the event for the table and to the result reported to
            // the client.
            Events retEvent = Events.NULL;
            switch (e.Type) 
            {
                case FolderMove.FinishError.NONE:
                    retEvent = Events.MoveFinish;
                    _archiveRes = ArchiveResult.ARCHIV_OK;
                    break;
                case FolderMove.FinishError.ALLREADY_EXISTS:
                    retEvent = Events.MoveSkip;
                    _archiveRes = ArchiveResult.ARCHIV_ORDER_ALREADY_EXISTS;
                    _archiveMsg = "ARCHIV_ORDER_ALREADY_EXISTS";
                    break;
                case FolderMove.FinishError.NOT_ENOUGH_SPACE:
                    retEvent = Events.MoveError;
                    _archiveRes = ArchiveResult.ARCHIV_FAIL;
                    _archiveMsg = "ARCHIV_FAIL_NOT_ENOUGH_SPACE";
                    break;
                case FolderMove.FinishError.EXCEPTION:
                    retEvent = Events.MoveError;
                    _archiveRes = ArchiveResult.ARCHIV_FAIL;
                    _archiveMsg = e.Message;
                    if(_archiveMsg == "")
                        _archiveMsg = "ARCHIV_FAIL";
                    break;
                default:
                    retEvent = Events.MoveError;
                    _archiveRes = ArchiveResult.ARCHIV_FAIL;
                    break;
            }
            // Skip and error results are reported immediately; success is reported when
            // DeleteOrder is left.
            if(retEvent == Events.MoveSkip || retEvent == Events.MoveError)
            {
                SendStatus();
            }
            // Runs on whatever thread raised Finish, and the lock in ProcessEvent serialises it
            // with the timer and the request threads.
            ProcessEvent(retEvent);
        }
        /// <summary>
        /// Eventhandler for folder move process
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void FMover_Process(object sender, FolderMove.ProcessEventArgs e)
        {
            // Progress is reported only when a client token exists.
            if (actOrder.Tokken != 0)
            {
                ArchiveAccess.StatusToClient(actOrder.Tokken, ArchiveResult.ARCHIV_IN_PROGRESS, e.proc, "");
            }
        }
        #endregion

        #region EventHandler of Timer
        /// <summary>
        /// Eventhandler of timer for new internal event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void aTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            DataArchiver.WriteMessage(Logging.Log.LogLevel.DEB, "Start archiving");
            // Only Idle lists TimerElapsed, so ticks arriving in any other state are dropped.
            ProcessEvent(Events.TimerElapsed);
        }
        #endregion

        /// <summary>
        /// Sends result of active archive order back to waiting server
        /// </summary>
        private void SendStatus()
        {
            // Progress is always reported as 100, with the last stored result and message.
            ArchiveAccess.StatusToClient(actOrder.Tokken, _archiveRes, 100, _archiveMsg);
        }

        /// <summary>
        /// Writes important values to logfile for debugging reasons
        /// </summary>
        private void WriteParameters()
        {
            // Logs the readiness inputs that check_RscNOk tests, together with the paths.
            string retStr = String.Format("RSC[{0}] Enable=[{1}] SRC=[{2}] DST=[{3}] ArchiveAfter=[{4}] ReloadedArchiveAfter=[{5}] FreeSpaceMB=[{6}]",
                                            DataArchiver.CheckAllPortsOpen(), Configuration.Enable, Configuration.Src_Path, Configuration.Dst_Path, Configuration.ArchivAfterDays, Configuration.ReloadedArchivAfterDays, Configuration.MinimumFreeSpaceMB);
            DataArchiver.WriteMessage(Logging.Log.LogLevel.INFO, retStr);
        }
    }
}
