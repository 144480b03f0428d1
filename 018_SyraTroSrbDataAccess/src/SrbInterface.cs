/*
 * Connects a port-based tool component to a QUABERIADataQuery data server, so that orders, reels
 * and defect data can be shown and acted on through named table, post, display and trigger ports.
 * The constructor builds every port and both incoming connections, registers the data-server event
 * handlers and captures a synchronization context. After that, start() must run to bind each port
 * to the address found in the port dictionary and open the provided ports, and finish() later
 * detaches, closes and finishes them. Leaving a session and clearing the available-order table
 * follow the same rule on the shared reelDataManipulationDone flag: save with status Ok when it is
 * set, otherwise cancel, then reset it.
 */
using System;
using System.Collections.Generic;
using lanlador;
using System.Threading;
using SyraTro.Reel;
using SyraTro.Data.Query;
using System.Linq;
using System.Windows.Threading;
using SyraTro.Misc;
using SyraTro.Logging;

namespace SyraTro.SrbDataAccess
{
    partial class SrbInterface : ToolComp
    {
        #region classADMIN

        private const int cMaxImageWidthUI = 510;
        /// <summary>
        /// Maps logical port names such as "CurrentOrderLocIdIn" to the address strings that
        /// start() passes to attach or provide; when it is null, start() logs an error for every
        /// port.
        /// </summary>
        private Dictionary<string, string> srbPorts;
        private QUABERIADataQuery dataAccess;

        private IfTable m_tableAvailableOrderReelData;
        private IfPost m_postOrderReelId;
        private IfDisplay m_displayDefectClassDefinition;
        private IfTable m_tableDefectData;
        private IfDisplay m_displayReelData;
        private IfTrigger m_currentReelRequest;
        private IfPost m_toggleRelevance;
        private IfPost m_unlockReel;

        private IStrinCnct m_currentOrderLocIdIn;
        private IResourceCnct m_resourceCurrentReelData;

        private string latestReelOrderId;
        /// <summary>
        /// Serves as the value definition returned by getValuedef and as the prefix of the only
        /// list item, so order id "A12" is listed as "containsLatestReelA12".
        /// </summary>
        private const string latestReelOrderMarker = "containsLatestReel";
        private bool currOrderIn;
        /// <summary>
        /// Starts empty in the constructor and holds a ushort status per string key.
        /// </summary>
        private Dictionary<string, ushort> currentOrderReelStatus;
        private DateTime lastCurrentReelResponse;
        private string currentOrderToOpen;
        private string currentReelToOpen;
        /// <summary>
        /// Starts as an empty list, and expectedResponse starts as QAUERYTYPE_NOQUERY, so a new
        /// instance has no query queued or awaited.
        /// </summary>
        private List<RessourceQueryType> requestedQueriesQueue;
        private RessourceQueryType expectedResponse;
        private bool openReelThreadRunning;
        private bool closeReelAfterLoad;
        private bool newReelDataFromSnapshot;
        private SynchronizationContext syncContext;
        /// <summary>
        /// Decides, when a session is left or the available-order table is cleared, whether the
        /// data server saves the reel with status Ok or cancels it; both paths reset it afterwards.
        /// </summary>
        private bool reelDataManipulationDone;
        private string moduleGlobalRcrdDesc;
        private string colorModuleGlobalRcrdDesc;

        /// <summary>
        /// The access object is used without a null check to register handlers, so a null argument
        /// throws here even though later methods do test dataAccess for null.
        /// </summary>
        public SrbInterface(string name, Dictionary<string, string> ports, QUABERIADataQuery access)
            : base(name)
        {
            moduleGlobalRcrdDesc = "cbValue cbValueVoid: ";
            colorModuleGlobalRcrdDesc = "cbColor cbValueVoid: ";

            Write2Console("*                    Setup PQIdle ToolComp");


            // Ports are only created and named here; they get no address until start() calls
            // provide.
            m_tableAvailableOrderReelData = new IfTable("QATableAvailableOrderReelData", this, null, null, null, null, null);

            m_postOrderReelId = new IfPost("QAPostOrderReelId", this, null, null, null);

            m_displayDefectClassDefinition = new IfDisplay("QADisplayDefectClassDefinition", this, null, null, null, null, null);

            m_tableDefectData = new IfTable("QATableDefectData", this, null, null, null, null, null);

            m_displayReelData = new IfDisplay("QADisplayReelData", this, null, null, null, null, null);

            m_currentReelRequest = new IfTrigger("QACurrentReelRequest", this, null, null, null);

            m_toggleRelevance = new IfPost("QAToggleRelevance", this, null, null, null);

            m_unlockReel = new IfPost("QAUnlockReel", this, null, null, null);

            // Both incoming connections are built from callback methods of this class and are
            // bound to an address only when start() calls attach.
            m_currentOrderLocIdIn = new IStrinCnct(cbCurrentOrderLocIdValue, cbCurrentOrderLocIdConnect, null, null, cbCurrentOrderLocIdOpen, cbCurrentOrderLocIdClose, cbCurrentOrderLocIdRespond);

            m_resourceCurrentReelData = new IResourceCnct(cbResourceCurrentReelDataNotify, cbResourceCurrentReelDataConnect, cbResourceCurrentReelDataDisconnect, null, cbResourceCurrentReelDataOpen, cbResourceCurrentReelDataClose, cbResourceCurrentReelDataRespond);

            // Every flag here is set from the same comparison against esmcfalse that later code
            // uses to reset reelDataManipulationDone.
            currOrderIn = (esmcfalse != 0);
            currentOrderReelStatus = new Dictionary<string, ushort>();
            // Both open targets start as empty strings, not null.
            currentOrderToOpen = currentReelToOpen = "";
            openReelThreadRunning = (esmcfalse != 0);
            newReelDataFromSnapshot = (esmcfalse != 0);

            // Handlers are registered only after all ports exist, because the summary handler
            // calls into m_tableAvailableOrderReelData.
            dataAccess = access;
            // The results of registering the handlers are not checked.
            dataAccess.AddConnectStatusChangeEvent(DataServer_ConnectStatusChangedEvent);
            dataAccess.AddSummaryDataChangeEvent(DataServer_SummaryDataChangedEvent);

            this.srbPorts = ports;

            requestedQueriesQueue = new List<RessourceQueryType>();
            expectedResponse = RessourceQueryType.QAUERYTYPE_NOQUERY;
            // Starts at construction time, so any elapsed-time check measures from creation until
            // the first response replaces it.
            lastCurrentReelResponse = DateTime.Now;
            // this code is needed to be able to receive connect status change events from the dataserver
            // the events are raised from a thread that has no sycncronization context
            syncContext = SynchronizationContext.Current;
            // A dispatcher context is installed only when the constructing thread has none, and an
            // existing one is kept as it is.
            if (syncContext == null)
            {
                try
                {
                    SynchronizationContext.SetSynchronizationContext(new System.Windows.Threading.DispatcherSynchronizationContext());
                }
                // Mono's WindowsBase has no dispatcher context: the thread then keeps none, and
                // completions and events run on pool threads.
                catch (NotImplementedException) { }
                // Current is read again so syncContext holds the new dispatcher context, or stays
                // null when the catch swallowed NotImplementedException.
                syncContext = SynchronizationContext.Current;
            }

            reelDataManipulationDone = (esmcfalse != 0);

        }
        #endregion

        #region Utility

        /// <summary>
        /// Finds a name for logging by comparing the given object by reference against each port
        /// and connection field in turn; an object that matches none of them, null included, yields
        /// "".
        /// </summary>
        private string objectToString(object iact)
        {
            Write2Console("----- resolve object");
            string iName = "";

            if (iact == m_tableAvailableOrderReelData)
            {
                iName = "TableAvailableOrderReelData";
            }
            else if (iact == m_postOrderReelId)
            {
                iName = "PostOrderReelId";
            }
            else if (iact == m_displayDefectClassDefinition)
            {
                iName = "DisplayDefectClassDefinition";
            }
            else if (iact == m_tableDefectData)
            {
                iName = "TableDefectData";
            }
            else if (iact == m_displayReelData)
            {
                iName = "DisplayReelData";
            }
            else if (iact == m_currentReelRequest)
            {
                iName = "CurrentReelRequest";
            }
            else if (iact == m_toggleRelevance)
            {
                iName = "ToggleRelevance";
            }
            else if (iact == m_unlockReel)
            {
                iName = "UnlockReel";
            }
            else if (iact == m_currentOrderLocIdIn)
            {
                iName = "CurrentOrderLocIdIn";
            }
            else if (iact == m_resourceCurrentReelData)
            {
                iName = "ResourceCurrentReelData";
            }
            return iName;
        }

        /// <summary>
        /// Only logs the session join and the name of the port it came through; no state changes.
        /// </summary>
        protected override void onJoinSession(ToolComp.Session ssn, object iact, PfRep pfr)
        {
            Write2Console("*******   onJoinSession");
            string iName = objectToString(iact);
            Write2Console("*******   onJoinSession on port: " + iName);
        }

        protected override void onLeaveSession(ToolComp.Session ssn, object iact, PfRep pfr)
        {
            Write2Console("*******   onLeaveSession");
            string iName = objectToString(iact);
            Write2Console("*******   onLeaveSession on port: " + iName);

            // Data-server calls are skipped when dataAccess is null, and in that case the flag
            // keeps its value.
            if (dataAccess != null)
            {
                if (reelDataManipulationDone)
                    dataAccess.SaveAndClose(SyraTro.Reel.ReelData.Status.Ok);
                else
                    dataAccess.Cancel();
                // The reset makes the next session start with nothing pending, so a later leave or
                // clear cancels unless something sets the flag again.
                reelDataManipulationDone = (esmcfalse != 0);
            }
        }
        #endregion

        #region Setup

        /// <summary>
        /// Binds the two incoming connections with attach and the eight outgoing ports with
        /// provide. For each one an error is logged when the dictionary is null, the key is
        /// missing, or the call returns nonzero. A failure does not stop the method: the remaining
        /// ports are still bound, and no result is returned to the caller.
        /// </summary>
        public void start()
        {
            Write2Console("----- start");

            // Short-circuit evaluation means attach runs only when the dictionary exists and holds
            // the key, so a missing key never reaches the indexer and throws.
            if (srbPorts == null || !srbPorts.ContainsKey("CurrentOrderLocIdIn") || m_currentOrderLocIdIn.attach(srbPorts["CurrentOrderLocIdIn"]) != 0)
            {
                Log.Save(Log.LogType.LOG_SCREEN, Log.LogLevel.Error, this, "SrbInterface: No port info found or attach failed: name: CurrentOrderLocIdIn", "");
            }

            if (srbPorts == null || !srbPorts.ContainsKey("ResourceCurrentReelData") || m_resourceCurrentReelData.attach(srbPorts["ResourceCurrentReelData"]) != 0)
            {
                Log.Save(Log.LogType.LOG_SCREEN, Log.LogLevel.Error, this, "SrbInterface: No port info found or attach failed: name: ResourceCurrentReelData", "");
            }

            if (srbPorts == null || !srbPorts.ContainsKey("TableAvailableOrderReelData") || m_tableAvailableOrderReelData.provide(srbPorts["TableAvailableOrderReelData"]) != 0)
            {
                Log.Save(Log.LogType.LOG_SCREEN, Log.LogLevel.Error, this, "SrbInterface: No port info found or attach failed: name: TableAvailableOrderReelData", "");
            }

            if (srbPorts == null || !srbPorts.ContainsKey("PostOrderReelId") || m_postOrderReelId.provide(srbPorts["PostOrderReelId"]) != 0)
            {
                Log.Save(Log.LogType.LOG_SCREEN, Log.LogLevel.Error, this, "SrbInterface: No port info found or attach failed: name: PostOrderReelId", "");
            }

            if (srbPorts == null || !srbPorts.ContainsKey("DisplayDefectClassDefinition") || m_displayDefectClassDefinition.provide(srbPorts["DisplayDefectClassDefinition"]) != 0)
            {
                Log.Save(Log.LogType.LOG_SCREEN, Log.LogLevel.Error, this, "SrbInterface: No port info found or attach failed: name: DisplayDefectClassDefinition", "");
            }

            if (srbPorts == null || !srbPorts.ContainsKey("TableDefectData") || m_tableDefectData.provide(srbPorts["TableDefectData"]) != 0)
            {
                Log.Save(Log.LogType.LOG_SCREEN, Log.LogLevel.Error, this, "SrbInterface: No port info found or attach failed: name: TableDefectData", "");
            }

            if (srbPorts == null || !srbPorts.ContainsKey("DisplayReelData") || m_displayReelData.provide(srbPorts["DisplayReelData"]) != 0)
            {
                Log.Save(Log.LogType.LOG_SCREEN, Log.LogLevel.Error, this, "SrbInterface: No port info found or attach failed: name: DisplayReelData", "");
            }

            if (srbPorts == null || !srbPorts.ContainsKey("CurrentReelRequest") || m_currentReelRequest.provide(srbPorts["CurrentReelRequest"]) != 0)
            {
                Log.Save(Log.LogType.LOG_SCREEN, Log.LogLevel.Error, this, "SrbInterface: No port info found or attach failed: name: CurrentReelRequest", "");
            }

            if (srbPorts == null || !srbPorts.ContainsKey("ToggleRelevance") || m_toggleRelevance.provide(srbPorts["ToggleRelevance"]) != 0)
            {
                Log.Save(Log.LogType.LOG_SCREEN, Log.LogLevel.Error, this, "SrbInterface: No port info found or attach failed: name: ToggleRelevance", "");
            }

            if (srbPorts == null || !srbPorts.ContainsKey("UnlockReel") || m_unlockReel.provide(srbPorts["UnlockReel"]) != 0)
            {
                Log.Save(Log.LogType.LOG_SCREEN, Log.LogLevel.Error, this, "SrbInterface: No port info found or attach failed: name: UnlockReel", "");
            }

            // Every provided port is opened even if its provide call failed above; the two
            // incoming connections are not opened here.
            m_tableAvailableOrderReelData.open();
            m_postOrderReelId.open();
            m_displayDefectClassDefinition.open();
            m_tableDefectData.open();
            m_displayReelData.open();
            m_currentReelRequest.open();
            m_toggleRelevance.open();
            m_unlockReel.open();
        }

        /// <summary>
        /// Teardown runs in three passes, connections detached first, then all ports closed, then
        /// all ports finished, so no port is finished while another is still open. Nothing here
        /// touches dataAccess or the pending reel.
        /// </summary>
        public void finish()
        {
            Write2Console("----- finish");

            m_currentOrderLocIdIn.detach();
            m_resourceCurrentReelData.detach();

            m_tableAvailableOrderReelData.close();
            m_postOrderReelId.close();
            m_displayDefectClassDefinition.close();
            m_tableDefectData.close();
            m_displayReelData.close();
            m_currentReelRequest.close();
            m_toggleRelevance.close();
            m_unlockReel.close();

            m_tableAvailableOrderReelData.finish();
            m_postOrderReelId.finish();
            m_displayDefectClassDefinition.finish();
            m_tableDefectData.finish();
            m_displayReelData.finish();
            m_currentReelRequest.finish();
            m_toggleRelevance.finish();
            m_unlockReel.finish();
        }
        #endregion

        #region BRDataServerEvents

        /// <summary>
        /// Logs the new connection state and nothing else; no port or flag reacts to a lost
        /// connection.
        /// </summary>
        private void DataServer_ConnectStatusChangedEvent(bool isConnected)
        {
            Write2Console("---DataServer_ConnectStatusChangedEvent");
            Write2Console(string.Format("DataServer_ConnectStatusChangedEvent-> isConnected:{0}", isConnected));

        }

        /// <summary>
        /// Logs a change notice and adds the changed id only when it is not null.
        /// </summary>
        private void DataServer_DefectDataChangedEvent(string changedId)
        {
            Write2Console("---DataServer_DefectDataChangedEvent");
            if (changedId != null)
            {
                Write2Console("DataServer_DefectDataChangedEvent -> changedId: " + changedId);
            }
        }

        /// <summary>
        /// Same pattern as the defect handler: logs always, adds the id line only when it is not
        /// null.
        /// </summary>
        private void DataServer_LaneStatusChangedEvent(string changedId)
        {
            Write2Console("---DataServer_LaneStatusChangedEvent");
            if (changedId != null)
            {
                Write2Console("DataServer_LaneStatusChangedEvent -> changedId: " + changedId);
            }
        }

        /// <summary>
        /// Any change to the summary data makes the order/reel table list itself again, so the
        /// available-order view is refreshed. This handler runs on the data server's event thread.
        /// </summary>
        private void DataServer_SummaryDataChangedEvent()
        {
            Write2Console("---DataServer_SummaryDataChangedEvent");

            m_tableAvailableOrderReelData.cbList();
        }
        #endregion
        #region table_availableorderreeldata

        /// <summary>
        /// Gives the table its value definition, a pair built from the same marker that prefixes
        /// the list item.
        /// </summary>
        public Mstrpair QATableAvailableOrderReelData_getValuedef(IfTable tablePort)
        {
            Write2Console("----- QATableAvailableOrderReelData_getValuedef");
            Mstrpair mstrpair = new Mstrpair(latestReelOrderMarker);
            return mstrpair;
        }

        /// <summary>
        /// Returns an empty list when latestReelOrderId is null or "", and otherwise exactly one
        /// item, the marker followed by the id.
        /// </summary>
        public Mstr QATableAvailableOrderReelData_getItemlist(IfTable tablePort)
        {
            Write2Console("----- QATableAvailableOrderReelData_getItemlist");
            Mstr mstr = new Mstr();
            if (latestReelOrderId != null)
            {
                if (latestReelOrderId != "")
                {
                    mstr.append(latestReelOrderMarker + latestReelOrderId);
                }
            }
            return mstr;
        }

        /// <summary>
        /// Always reports an empty cursor, whatever the table content.
        /// </summary>
        public string QATableAvailableOrderReelData_getCursor(IfTable tablePort)
        {
            Write2Console("----- QATableAvailableOrderReelData_getCursor");
            return "";
        }

        /// <summary>
        /// Applies the same save-or-cancel rule as onLeaveSession, so clearing the table settles
        /// the pending reel the same way as leaving the session.
        /// </summary>
        public void QATableAvailableOrderReelData_onClear(IfTable tablePort, PfRep pfr)
        {
            Write2Console("----- QATableAvailableOrderReelData_onClear");
            if (dataAccess != null)
            {
                if (reelDataManipulationDone)
                    dataAccess.SaveAndClose(SyraTro.Reel.ReelData.Status.Ok);
                else
                    dataAccess.Cancel();
                reelDataManipulationDone = (esmcfalse != 0);
            }
        }

        /// <summary>
        /// Selection is only logged; it changes no field and sends no query.
        /// </summary>
        public void QATableAvailableOrderReelData_onSelect(IfTable tablePort, PfRep pfr, string item)
        {
            Write2Console("----- QATableAvailableOrderReelData_onSelect");
        }

        /// <summary>
        /// Select-all is only logged, whatever the mode value.
        /// </summary>
        public void QATableAvailableOrderReelData_onSelectAll(IfTable tablePort, PfRep pfr, bool mode)
        {
            Write2Console("----- QATableAvailableOrderReelData_onSelectAll");
        }

        /// <summary>
        /// Cursor updates are only logged, and getCursor keeps returning "".
        /// </summary>
        public void QATableAvailableOrderReelData_onUpdateCursor(IfTable tablePort, PfRep pfr, string item)
        {
            Write2Console("----- QATableAvailableOrderReelData_onUpdateCursor");
        }

        /// <summary>
        /// The state query is only logged; itemList and fields are left as the caller passed them.
        /// </summary>
        public void QATableAvailableOrderReelData_onQueryState(IfTable tablePort, PfRep pfr, Mstr itemList, Rcrddscr fields)
        {
            Write2Console("----- QATableAvailableOrderReelData_onQueryState");
        }
        #endregion
    }
}
