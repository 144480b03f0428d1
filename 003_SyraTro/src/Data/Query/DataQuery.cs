using SyraTro.HASPDongle;
using SyraTro.Logging;
using SyraTro.Misc;
using SyraTro.Reel;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Net;
using System.Runtime.Versioning;
using System.ServiceModel;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Xml.Linq;

namespace SyraTro.Data.Query
{
    /// <summary>
    /// Extends ReelDataQuery: the ReelData* calls, GetReelId, GetUser, GetProcess, GetBitmap,
    /// SaveImageToFile, _channelImage, _factoryImage, _imgClient and isImageserverLocal used below
    /// are inherited, and the operations here pair them with calls on the server channels.
    /// </summary>
    public class DataQuery : ReelDataQuery
    {
        /// <summary>
        /// Signature of the connection handlers: Connect passes its overall result, and
        /// serverConnect passes the new state only when it differs from previousConnectStatus.
        /// </summary>
        public delegate void ConnectStatusChangedDelegate(bool connected);
        /// <summary>
        /// Signature of the summary handlers, raised by integrateNewOrderData after at least one
        /// cached order entry was removed or replaced.
        /// </summary>
        public delegate void SummaryDataChangedDelegate();

        /// <summary>
        /// Both events are private, so handlers can join only through AddConnectStatusChangeEvent
        /// and AddSummaryDataChangeEvent; they run on whatever thread raises them, such as the
        /// dispatcher thread of the status timer.
        /// </summary>
        private event ConnectStatusChangedDelegate ConnectStatusChangedEvent;
        private event SummaryDataChangedDelegate SummaryDataChangedEvent;

        //config
        private QueryConfiguration _configuration;
        /// <summary>
        /// Folder holding the query and report configuration files, resolved in the constructor
        /// relative to the entry assembly.
        /// </summary>
        private string _configDirectory;

        /// <summary>
        /// Null when its file fails to load, in which case _formattedReport is never created.
        /// </summary>
        private ReportConfiguration _reportConfiguration;
        /// <summary>
        /// Renders report elements to PDF; created only together with a loaded report
        /// configuration, and GenerateReport returns false while it is null.
        /// </summary>
        private FormattedReport _formattedReport;

        //fields
        private object _lockAccessToDataQuery;
        /// <summary>
        /// Held while channel fields are created or replaced, in Connect and in IsConnected, so one
        /// rebuild never runs interleaved with another.
        /// </summary>
        private object _lockAccessToChannelInstances;
        // Under Mono a streamed client channel takes one call at a time: each call on
        // _channelSummary is made under this lock, held only around the call itself.
        private object _lockAccessToChannelSummary;
        // The same for each call on _channelOrder (held only around the call itself).
        private object _lockAccessToChannelOrder;

        /// <summary>
        /// Fires every 3 seconds on the dispatcher of the constructing thread to run IsConnected;
        /// it is created stopped, started by Connect, and stopped and dropped by Terminate.
        /// </summary>
        private System.Windows.Threading.DispatcherTimer _statusTimer;
        /// <summary>
        /// Fields of the open order: set by OpenOrderProtocolAccess and cleared together by
        /// CloseOrderAccess or a failed open; most order-channel calls send _orderId as it stands,
        /// null included.
        /// </summary>
        private string _orderId, _orderNumber, _orderName;
        /// <summary>
        /// _client is this instance's unique id on the server; _name, _ip and _port keep the last
        /// target so IsConnected can reconnect to it.
        /// </summary>
        private string _client, _name, _ip;
        private int _port;

        //channel instances
        private ChannelFactory<IOrderProtocolAccess> _factoryOrder;
        private ChannelFactory<ISummaryAccess> _factorySummary;
        private ChannelFactory<IDiagnosticAccess> _factoryDiagnostic;
        private ChannelFactory<IReelAdminAccess> _factoryReelAdmin;
        private DuplexChannelFactory<IClientManagement> _factoryClientManagement;

        /// <summary>
        /// Channel proxies; Connect nulls all of them together when it fails, and IsConnected
        /// treats any null one as the signal to connect again.
        /// </summary>
        private IOrderProtocolAccess _channelOrder;
        private ISummaryAccess _channelSummary;
        private IDiagnosticAccess _channelDiagnostic;
        private IReelAdminAccess _channelReelAdmin;
        private IClientManagement _channelClientManagement;

        /// <summary>
        /// Counts Connect attempts since the last successful one; a success sets it back to 0.
        /// </summary>
        private int _connectCount;
        /// <summary>
        /// Last connection state reported to handlers; Connect writes it directly, and
        /// serverConnect compares against it so each change is reported once.
        /// </summary>
        private bool previousConnectStatus;

        /// <summary>
        /// Server summary of available reels keyed by order id, read by the filter, availability
        /// and report methods; null after a failed fetch or a lost connection, and guarded by
        /// _lockAccessToLastSummaryData.
        /// </summary>
        protected ClientAvailableData _lastCurrentReelSummaryData;
        protected object _lockAccessToLastSummaryData;

        /// <summary>
        /// Connect treats the server as local only for this exact string, so other spellings of the
        /// local host, such as a host name, count as remote.
        /// </summary>
        private const string SpecialLocalIp = "127.0.0.1";
        // User name under which reports load their reels.
        private const string DEFAULT_USER = "report";
        /// <summary>Message of a failed InsertStartingCut, raised by the rewind work area.</summary>
        public const string Str_ErrorWhileInsertingStartingCut = "Error while inserting the starting cut";
        /// <summary>
        /// Sent with each LoadReelData call and used by GenerateReport to decide whether the
        /// reference image must first be copied to a local temporary file.
        /// </summary>
        private bool isDataserverLocal;

        /// <summary>
        /// Receives the callbacks of the duplex client-management channel; it is built with a
        /// reference to this instance.
        /// </summary>
        private ClientManagementCb clientManagementObj;

        /// <summary>
        /// Queue of automatic report jobs, each identified by order, reel and content id; the list
        /// is also the lock object for every access to it, and at most one entry is marked onGoing
        /// at a time.
        /// </summary>
        private List<ReportGenerationStore> reportGenerationStore;

        /// <summary>
        /// Loads both configuration files, prepares the stopped status timer, builds the unique
        /// client id and creates the locks and the callback object; no server contact happens until
        /// Connect.
        /// </summary>
        public DataQuery()
        {
            // Resolves the relative path against the entry assembly file, so an entry at
            // C:\App\bin\Prog.exe gives C:\App\config.
            _configDirectory = new Uri(new Uri(System.Reflection.Assembly.GetEntryAssembly().Location), @"..\config").LocalPath;
            _configuration = new QueryConfiguration(_configDirectory);
            // A failed load sets the field to null, so Configuration can be null and
            // ConnectByIndex and ConnectByKey check for that.
            if (_configuration == null || !_configuration.LoadConfigFromFile())
            {
                _configuration = null;
            }

            _reportConfiguration = new ReportConfiguration(_configDirectory);
            // The same for the report configuration; the formatter is built only from a loaded
            // one, with its file settings and FOP trace-window flag.
            if (_reportConfiguration == null || !_reportConfiguration.LoadConfigFromFile())
            {
                _reportConfiguration = null;
            }
            else
            {
                _formattedReport = new FormattedReport(_reportConfiguration.FilesConfig, _reportConfiguration.ShowFopTraceWindow);
            }

            // No failed attempts yet and no order open.
            _connectCount = 0;
            _orderId = null;
            _orderNumber = null;

            // Created at Normal priority but not started here; Connect starts it once its first
            // attempt ends.
            _statusTimer = new System.Windows.Threading.DispatcherTimer(System.Windows.Threading.DispatcherPriority.Normal);
            _statusTimer.Tick += new EventHandler(_statusTimer_Tick); ;
            _statusTimer.Interval = new TimeSpan(0, 0, 3);

            DateTime now = DateTime.Now;
            // The id is the machine name, an underscore, the local time with a trailing dot, then
            // the millisecond count unpadded, so 7 ms appends 7 rather than 007; two instances on
            // one machine get different ids unless created in the same millisecond.
            _client = System.Environment.GetEnvironmentVariable("COMPUTERNAME") +
               @"_" + now.ToString("yyyy.MM.dd_HH.mm.ss.") + now.Millisecond.ToString();
            // The image side uses the same client id.
            _imgClient = _client;
            _lockAccessToLastSummaryData = new object();

            _lockAccessToDataQuery = new object();
            _lockAccessToChannelInstances = new object();
            _lockAccessToChannelSummary = new object();
            _lockAccessToChannelOrder = new object();

            reportGenerationStore = new List<ReportGenerationStore>();

            //instance of the callback object
            clientManagementObj = new ClientManagementCb(this);

        }

        //Properties
        public QueryConfiguration Configuration { get { return _configuration; } }
        public ReportConfiguration ReportConfiguration { get { return _reportConfiguration; } }
        public string Name { get { return _name; } }

        public string IP { get { return _ip; } }

        public int Port { get { return _port; } }

        public string Client { get { return _client; } }
        public string OrderId { get { return _orderId; } }

        public string OrderNumber { get { return _orderNumber; } }

        public string OrderName { get { return _orderName; } }

        /// <summary>
        /// Computed on each read from the open reel, not stored here.
        /// </summary>
        public string ReelId { get { return GetReelId(); } }

        /// <summary>
        /// Also read from the open reel on each access.
        /// </summary>
        public string ReelDataId { get { return GetReelDataId(); } }


        /// <summary>
        /// Adds a handler under the main lock; the result is always true.
        /// </summary>
        public bool AddConnectStatusChangeEvent(ConnectStatusChangedDelegate cbFunction)
        {
            bool result = false;
            lock (_lockAccessToDataQuery)
            {
                ConnectStatusChangedEvent += cbFunction;
                result = true;
            }
            return result;
        }

        /// <summary>
        /// Adds a summary handler the same way; the result is always true.
        /// </summary>
        public bool AddSummaryDataChangeEvent(SummaryDataChangedDelegate cbFunction)
        {
            bool result = false;

            lock (_lockAccessToDataQuery)
            {
                SummaryDataChangedEvent += cbFunction;
                result = true;
            }
            return result;
        }

        /// <summary>
        /// Ends the session: closes the open reel and order, releases the client id on the server
        /// and stops the timer; failures are logged and the timer is stopped anyway.
        /// </summary>
        public void Terminate()
        {
            lock (_lockAccessToDataQuery)
            {
                try
                {
                    // If Cancel throws, ReleaseClient is skipped and only the catch below runs.
                    Cancel();

                    _channelClientManagement.ReleaseClient(_client);
                }
                catch (System.Exception ex)
                {
                    Log.Save(Log.LogType.QUERY_PROT, Log.LogLevel.ERROR, this, "[DataQuery::Terminate]", ex.ToString());
                }


                // Dropping the timer also keeps the finally block of a later Connect from starting
                // it again.
                if (_statusTimer != null)
                {
                    _statusTimer.Stop();
                    _statusTimer = null;
                }
            }
        }

        /// <summary>
        /// Connect to a DataServer instance by using its location information.
        /// </summary>
        /// <param name="toConnect"> name, ip-adress and port of the DataServer</param>
        /// <returns>
        /// true if the connection was established successfully, 
        /// false if the connection could not be established</returns>
        public bool Connect(DataServerLocationInfo toConnect)
        {
            // Forwards the name, address and port of the location entry.
            return Connect(toConnect.Name, toConnect.IP, toConnect.Port);
        }

        /// <summary>
        /// Connect to a DataServer instance by using its name, ip-adress and port.
        /// </summary>
        /// <param name="name"> name of the DataServer, e.g. Server0"</param>
        /// <param name="ip"> ip-adress of the DataServer machine</param>
        /// <param name="port"> port of the DataServer application</param>
        /// <returns>
        /// true if the connection was established successfully, 
        /// false if the connection could not be established</returns>
        public bool Connect(string name, string ip, int port)
        {
            // Builds all six channels under the main lock, probes five of them, registers the
            // client and on full success refreshes the summary cache; whatever the outcome, the
            // status timer is started.
            bool result = false;

            lock (_lockAccessToDataQuery)
            {
                try
                {
                    _name = name;
                    _ip = ip;
                    // Only the exact loopback string marks the server as local; the image side
                    // takes the same flag.
                    if (_ip == SpecialLocalIp)
                    {
                        isDataserverLocal = true;
                    }
                    else
                    {
                        isDataserverLocal = false;
                    }
                    isImageserverLocal = isDataserverLocal;

                    _port = port;
                    // Incremented per attempt and reset on success.
                    _connectCount++;
                    // The five request channels share the streamed binding; the duplex management
                    // channel uses the buffered one.
                    NetTcpBinding stream_binding = Binds.GetStreamBinding();
                    NetTcpBinding buffered_binding = Binds.GetBufferedBinding();

                    bool orderConnected = false;
                    bool reelAdminConnected = false;
                    bool summaryConnected = false;
                    bool imageConnected = false;
                    bool diagnosticConnected = false;

                    // All channels are replaced inside one lock so IsConnected never sees a
                    // half-built set.
                    lock (_lockAccessToChannelInstances)
                    {
                        EndpointAddress endpointOrder = new EndpointAddress(string.Format(@"net.tcp://{0}:{1}/OrderPortAccess", _ip, _port));
                        _factoryOrder = new ChannelFactory<IOrderProtocolAccess>(stream_binding, endpointOrder);
                        _channelOrder = _factoryOrder.CreateChannel();
                        // Order and summary probes take their own channel locks; the image,
                        // diagnostic and reel admin channels are called without one, here and in
                        // the other methods of this class.
                        lock (_lockAccessToChannelOrder) orderConnected = _channelOrder.CheckConnection();

                        EndpointAddress endpointSummarry = new EndpointAddress(string.Format(@"net.tcp://{0}:{1}/SummaryDataAccess", _ip, _port));
                        _factorySummary = new ChannelFactory<ISummaryAccess>(stream_binding, endpointSummarry);
                        _channelSummary = _factorySummary.CreateChannel();
                        lock (_lockAccessToChannelSummary) summaryConnected = _channelSummary.CheckConnection();

                        EndpointAddress endpointImage = new EndpointAddress(string.Format(@"net.tcp://{0}:{1}/ImageDataAccess", _ip, _port));
                        _factoryImage = new ChannelFactory<IImageAccess>(stream_binding, endpointImage);
                        _channelImage = _factoryImage.CreateChannel();
                        imageConnected = _channelImage.CheckConnection();

                        EndpointAddress endpointProt = new EndpointAddress(string.Format(@"net.tcp://{0}:{1}/DiagnosticAccess", _ip, _port));
                        _factoryDiagnostic = new ChannelFactory<IDiagnosticAccess>(stream_binding, endpointProt);
                        _channelDiagnostic = _factoryDiagnostic.CreateChannel();
                        // The diagnostic probe is the one that sends the client id.
                        diagnosticConnected = _channelDiagnostic.CheckConnection(_client);

                        EndpointAddress endpointReelAdmin = new EndpointAddress(string.Format(@"net.tcp://{0}:{1}/ReelAdminAccess", _ip, _port));
                        _factoryReelAdmin = new ChannelFactory<IReelAdminAccess>(stream_binding, endpointReelAdmin);
                        _channelReelAdmin = _factoryReelAdmin.CreateChannel();
                        reelAdminConnected = _channelReelAdmin.CheckConnection();

                        EndpointAddress endpointClientManagement = new EndpointAddress(string.Format(@"net.tcp://{0}:{1}/ClientManagement", _ip, _port));
                        // Callbacks from the server arrive on clientManagementObj.
                        _factoryClientManagement = new DuplexChannelFactory<IClientManagement>(clientManagementObj, buffered_binding, endpointClientManagement);
                        _channelClientManagement = _factoryClientManagement.CreateChannel();
                        // Registration does not count toward the result, but an exception from it
                        // lands in the catch and nulls every channel.
                        _channelClientManagement.RegisterClient(_client);
                    }

                    // True only when all five probes succeed; storing it in previousConnectStatus
                    // keeps serverConnect from reporting the same state again on the next tick.
                    result = (previousConnectStatus = (orderConnected && reelAdminConnected && summaryConnected && imageConnected && diagnosticConnected));

                    if (result)
                    {
                        // The cache is refreshed before the handlers run, so they see the new
                        // summary.
                        _connectCount = 0;
                        UpdateCurrentReelSummary();
                    }

                    // Handlers get the result whether true or false; the exception path below
                    // raises nothing.
                    if (ConnectStatusChangedEvent != null)
                    {
                        ConnectStatusChangedEvent(result);
                    }
                }
                catch (System.Exception exc)
                {
                    Log.Save(Log.LogType.QUERY_PROT, Log.LogLevel.ERROR, this, "[DataQuery::Connect]", exc.ToString());

                    // Any exception nulls all six channel fields while keeping the factories; the
                    // next timer tick then finds missing channels and calls Connect again with the
                    // stored target.
                    _channelOrder = null;
                    _channelSummary = null;
                    _channelImage = null;
                    _channelDiagnostic = null;
                    _channelReelAdmin = null;
                    _channelClientManagement = null;
                    result = false;
                }
                finally
                {
                    // Runs on success, failure and exception alike, unless Terminate has already
                    // dropped the timer.
                    if (_statusTimer != null)
                    {
                        _statusTimer.Start();
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Connect to a DataServer instance by using its index within the DataServerLocationInfoList of the configuration
        /// </summary>
        /// <returns>
        /// true if the connection was established successfully, 
        /// false if the connection could not be established</returns>
        public bool ConnectByIndex(int index)
        {
            //get server location information
            if (Configuration != null && Configuration.DataServerLocationInfoList != null)
            {
                //test if there is an entry for this index
                if (Configuration.DataServerLocationInfoList.Count > index)
                {
                    // The index follows the enumeration order of DataServerLocationInfoList; with
                    // three servers listed, index 2 picks the third and index 3 falls through to
                    // false.
                    return Connect(Configuration.DataServerLocationInfoList.ElementAt(index).Value);
                }
            }

            // False without a connection attempt when the configuration or its list is missing or
            // the index is too large.
            return false;
        }

        /// <summary>
        /// Connect to a DataServer instance by using its key within the DataServerLocationInfoList of the configuration
        /// </summary>
        /// <returns>
        /// true if the connection was established successfully, 
        /// false if the connection could not be established</returns>
        public bool ConnectByKey(string serverKey)
        {
            //get server location information
            if (Configuration != null && Configuration.DataServerLocationInfoList != null)
            {
                //test if there is an entry for this key
                if (Configuration.DataServerLocationInfoList.ContainsKey(serverKey))
                {
                    // An unknown key gives false without a connection attempt.
                    return Connect(Configuration.DataServerLocationInfoList[serverKey]);
                }
            }

            return false;
        }

        /// <summary>
        /// Open a an order or order section for a planed reel input protocol (the OrderId must have no section suffix)
        /// On failing the Connection to the Server is closed and set to unused
        /// </summary>
        /// <param name="orderId"> name of the order described by format OrderNo/JobNo</param>
        /// <param name="user"> identifier of the user, that want's to create the protocol e.g. "Firstname Lastname"</param>
        public bool OpenOrderProtocolAccess(string orderId, string user)
        {
            // Forwards the order id only.
            return OpenOrderProtocolAccess(orderId);
        }

        /// <summary>
        /// Open a an order or order section for a planed reel input protocol (the OrderId must have no section suffix)
        /// On failing the Connection to the Server is closed and set to unused
        /// </summary>
        /// <param name="orderId"> name of the order described by format OrderNo/JobNo</param>

        public bool OpenOrderProtocolAccess(string orderId)
        {
            // Opens the order on the server first and only then replaces the local order state, so
            // a refused open leaves any previous order open.
            bool result = false;
            lock (_lockAccessToDataQuery)
            {
                try
                {
                    // A null or empty id, or the id of the order already open, returns false and
                    // changes nothing.
                    if ((orderId != null) && (orderId != ""))
                        if (orderId != _orderId)
                        {
                            bool opened;
                            lock (_lockAccessToChannelOrder) opened = _channelOrder.OpenOrderProtocolAccess(orderId, _client);
                            if (opened)
                            {
                                // The previous order is closed only after the server accepted the
                                // new one; CloseOrderAccess clears all three order fields before
                                // the new id is stored.
                                if (_orderId != null && _orderId != "")
                                    if (_orderId != orderId)
                                        CloseOrderAccess();
                                _orderId = orderId;
                                OrderData orderData;
                                // Number and name come from a second call; if it returns null they
                                // keep their current values and the open still counts as a
                                // success.
                                lock (_lockAccessToChannelOrder) orderData = _channelOrder.GetOrderInfo(orderId, _client);

                                if (orderData != null)
                                {
                                    _orderNumber = orderData.Number;
                                    _orderName = orderData.JobInfo.Name;
                                }
                                result = true;
                            }
                            else
                            {
                                result = false;
                            }
                        }
                        else
                        {
                            result = false;
                        }
                }
                catch (System.Exception exc)
                {
                    // Any exception clears the local order fields and reports failure.
                    Log.Save(Log.LogType.QUERY_PROT, Log.LogLevel.ERROR, this, "[DataQuery::OpenOrderProtocolAccess]", exc.ToString());
                    _orderId = null;
                    _orderNumber = null;
                    _orderName = null;
                    result = false;
                }
            }
            return result;
        }

        /// <summary>
        /// Opens a second access to an order under this instance's id with cl appended, so it can
        /// exist beside the main order access; DoCloseOrder closes it. A null channel, order id or
        /// suffix gives false without a server call.
        /// </summary>
        protected bool DoOpenOrderAccess(string oId, string cl)
        {
            bool result = false;

            if (_channelOrder != null && oId != null && cl != null)
            {
                lock (_lockAccessToChannelOrder) result = _channelOrder.OpenOrderProtocolAccess(oId, _client + cl);
            }

            return result;
        }


        /// <summary>
        /// Get info about an order.
        /// </summary>
        /// <returns>
        /// object holding order info,
        /// null if operation failed.
        /// </returns>
        public OrderData GetOrderInfo()
        {
            // Asks about the order in _orderId; no main lock is taken, only the order channel
            // lock.
            OrderData result = null;
            try
            {
                lock (_lockAccessToChannelOrder) result = _channelOrder.GetOrderInfo(_orderId, _client);
            }
            catch (System.Exception exc)
            {
                Log.Save(Log.LogType.QUERY_PROT, Log.LogLevel.ERROR, this, "[DataQuery::GetOrderInfo]", exc.ToString());
                result = null;
            }
            return result;
        }

        /// <summary>
        /// Set lane definition for an order.
        /// </summary>
        /// <returns> Update operation result. </returns>
        public bool SaveOrderLaneDef(string user, List<double[]> laneCoords)
        {
            bool result = false;
            try
            {
                // Stores the lane coordinates against the open order under the given user; an
                // exception becomes false.
                lock (_lockAccessToChannelOrder) result = _channelOrder.SaveOrderLaneDef(_orderId, _client, user, laneCoords);
            }
            catch (System.Exception exc)
            {
                Log.Save(Log.LogType.QUERY_PROT, Log.LogLevel.ERROR, this, "[DataQuery::SaveOrderLaneDef]", exc.ToString());
                result = false;
            }
            return result;
        }

        /// <summary>
        /// Set cut pattern for an order.
        /// </summary>
        /// <returns> Update operation result. </returns>
        public bool SaveCutPattern(List<string[]> laneIds, double length, string idMode, List<string> stepIds)
        {
            bool result = false;
            try
            {
                // Stores lane ids, length, id mode and step ids as the cut pattern of the open
                // order.
                lock (_lockAccessToChannelOrder) result = _channelOrder.SaveCutPattern(_orderId, _client, laneIds, length, idMode, stepIds);
            }
            catch (System.Exception exc)
            {
                Log.Save(Log.LogType.QUERY_PROT, Log.LogLevel.ERROR, this, "[DataQuery::SaveCutPattern]", exc.ToString());
                result = false;
            }
            return result;
        }

        /// <summary>
        /// Sends the close of a reel under the order and client ids exactly as given, without
        /// adding _client; a null channel gives false.
        /// </summary>
        protected bool DoCloseReel(string oId, string cl, string rId, AllProdProtocolDataAccess protData, ReelLanesLengthStats lanesLensStats)
        {
            bool result = false;

            if (_channelOrder != null)
            {
                lock (_lockAccessToChannelOrder) result = _channelOrder.CloseReelData(oId, cl, rId, protData, lanesLensStats);
            }

            return result;
        }


        /// <summary>
        /// Save current reel data and close the associated Reel.
        /// </summary>
        /// <returns> the resulting state of the saving operation (cancel, save, error).</returns>
        public ReelData.ReturnMode SaveAndClose(ReelData.Status status)
        {
            // Closes the open reel locally, stores it on the server, clears reference images and
            // closes the order access, in that order.
            ReelData.ReturnMode result = ReelData.ReturnMode.STATE_ERROR;
            lock (_lockAccessToDataQuery)
            {
                try
                {
                    AllProdProtocolDataAccess protData;
                    ReelLanesLengthStats lanesLensStats;

                    // The local close returns the reel id with the protocol data and lane length
                    // statistics; a null id means there is nothing to send.
                    string id = this.ReelDataClose(status, out protData, out lanesLensStats);

                    if (_orderId != null && id != null)
                    {
                        bool closed;
                        lock (_lockAccessToChannelOrder) closed = _channelOrder.CloseReelData(_orderId, _client, id, protData, lanesLensStats);
                        if (closed)
                        {
                            // OK only when the server stored the data.
                            result = ReelData.ReturnMode.STATE_OK;
                        }
                    }

                    // Images are cleared and the order closed whether or not the store succeeded.
                    this.ClearReelRefImages();

                    // A failed order close turns an OK store into STATE_ERROR.
                    if (!this.CloseOrderAccess())
                    {
                        result = ReelData.ReturnMode.STATE_ERROR;
                    }
                }
                catch (System.Exception exc)
                {
                    Log.Save(Log.LogType.QUERY_PROT, Log.LogLevel.ERROR, this, "[DataQuery::SaveAndClose]", exc.ToString());
                    result = ReelData.ReturnMode.STATE_ERROR;
                }
            }
            return result;
        }


        /// <summary>
        /// Cancel every kind of editing and close the associated Reel.
        /// Note: On failure no errors are handled and the return value is false
        /// </summary>
        public bool Cancel()
        {
            // Discards the open reel edits, clears reference images and closes the order access;
            // exceptions from these steps reach the caller, and the result reflects only the order
            // close, so it is false when no order was open.
            bool result = false;
            ReelDataCancel();

            this.ClearReelRefImages();

            result = CloseOrderAccess();

            return result;
        }


        protected bool DoCloseOrder(string oId, string cl)
        {
            // Returns false without a server call on a null channel, order id or suffix.
            bool result = false;

            if (_channelOrder != null && oId != null && cl != null)
            {
                // Closes the access that DoOpenOrderAccess opened under this instance's id with cl
                // appended; the main order access stays open.
                lock (_lockAccessToChannelOrder) result = _channelOrder.Close(oId, _client + cl);
            }

            return result;
        }



        /// <summary>
        /// Close a an order or order section for a planed reel input protocol
        /// </summary>
        /// <returns> the resulting state of the saving operation (cancel, save, error).</returns>
        protected bool CloseOrderAccess()
        {
            // Closes the order access of this instance on the server; on every path, exceptions
            // included, the finally block clears the three order fields.
            bool result = false;

            lock (_lockAccessToDataQuery)
            {
                try
                {
                    if (_orderId != null)
                    {
                        lock (_lockAccessToChannelOrder) result = _channelOrder.Close(_orderId, _client);
                        Log.Save(Log.LogType.QUERY_PROT, Log.LogLevel.INFO, this, "[DataQuery::CloseOrderAccess]", @"Close Order Order: " + _orderId);
                    }
                    else
                    {
                        // With no order open nothing is sent and the result is false.
                        result = false;
                        Log.Save(Log.LogType.QUERY_PROT, Log.LogLevel.INFO, this, "[DataQuery::CloseOrderAccess]", @"No OrderAccess To Close of Order: " + _orderId);
                    }
                }
                catch (System.Exception exc)
                {
                    Log.Save(Log.LogType.QUERY_PROT, Log.LogLevel.ERROR, this, "[DataQuery::CloseOrderAccess]", exc.ToString());
                    result = false;
                }
                finally
                {
                    // Cleared even when the server close failed or threw, so afterwards this
                    // instance always treats the order as closed.
                    _orderId = null;
                    _orderName = null;
                    _orderNumber = null;
                }
            }

            return result;
        }

        /// <summary>
        /// Save the current content of the current reel into its central file.
        /// </summary>
        /// <returns>Success of the operation </returns>
        public bool SaveReel()
        {
            // Stores the open reel on the server without closing it or the order.
            bool result = false;

            lock (_lockAccessToDataQuery)
            {
                try
                {
                    AllProdProtocolDataAccess data;
                    // The local save returns the reel id and its protocol data; a null id gives
                    // false with no server call.
                    string id = ReelDataSave(out data);

                    if (id != null)
                    {
                        lock (_lockAccessToChannelOrder) result = _channelOrder.SaveReelData(_orderId, _client, id, data);
                    }
                }
                catch (System.Exception exc)
                {
                    Log.Save(Log.LogType.QUERY_PROT, Log.LogLevel.ERROR, this, "[DataQuery::SaveReel]", exc.ToString());
                    result = false;
                }
            }

            return result;
        }

        /// <summary>
        /// Save the "new" assigned PackageNo for all reels.
        /// </summary>
        /// <returns>Success of the operation </returns>
        public bool UpdatePackages(string orderId, List<string> reelIds)
        {
            // Sends the package update for the given order id rather than _orderId, over the
            // summary channel.
            bool result = false;

            lock (_lockAccessToDataQuery)
            {
                try
                {
                    lock (_lockAccessToChannelSummary) result = _channelSummary.UpdatePackages(orderId, reelIds);
                }
                catch (System.Exception exc)
                {
                    Log.Save(Log.LogType.QUERY_PROT, Log.LogLevel.ERROR, this, "[DataQuery::UpdatePackages]", exc.ToString());
                    result = false;
                }
            }

            return result;
        }

        /// <summary>
        /// Loads reels on the server with the local-server flag taken from isDataserverLocal; the
        /// returned id and access object are only passed out, not loaded into the open reel.
        /// </summary>
        protected ReelData.ReturnMode DoLoadReelData(string lOrderId, string lClient, string[] lReelIds, bool openForWriteAccess, bool justAcceptCurrentReels, string user, string stepId, out string rDataId, out ReelDataAccess rDataAccess)
        {
            ReelData.ReturnMode result = ReelData.ReturnMode.STATE_ERROR;

            lock (_lockAccessToChannelOrder) result = _channelOrder.LoadReelData(lOrderId, lClient,
                isDataserverLocal,
                lReelIds, openForWriteAccess,
                justAcceptCurrentReels,
                user, stepId,
                out rDataId,
                out rDataAccess);

            return result;
        }

        /// <summary>
        /// Load existing reels from the DataServer instance.
        /// This function is NOT designed to be called by WINDER applications: use LoadReelDataForWinder
        /// </summary>
        /// <param name="reelIds"> list of ReelIds to load including the ids of the reel parts e.g. M104000001A</param>
        /// <param name="dirMode"> direction mode to apply </param>
        /// <param name="user"> identifier of the user, that want's to create the protocol e.g. "Firstname Lastname"</param>
        /// <returns>one of the ReturnMode.STATE_* codes</returns>
        public ReelData.ReturnMode LoadReelDataForEditor(string[] reelIds, ReelData.ReelDirectionMode dirMode, string user, string stepId)
        {
            // Loads the reels for editing with write access: server call first, then the inherited
            // ReelDataLoad; a failing local load closes the order access.
            ReelData.ReturnMode result = ReelData.ReturnMode.STATE_ERROR;

            lock (_lockAccessToDataQuery)
            {
                ReelDataAccess data = null;
                string protId = null;

                try
                {
                    // The two branches differ only in the local flag, which equals
                    // isDataserverLocal.
                    if (isDataserverLocal)
                    {
                        lock (_lockAccessToChannelOrder) result = _channelOrder.LoadReelData(_orderId, _client,
                            true,
                            reelIds, true, false,
                            user, stepId,
                            out protId,
                            out data);
                    }
                    else
                    {
                        lock (_lockAccessToChannelOrder) result = _channelOrder.LoadReelData(_orderId, _client,
                            false,
                            reelIds, true, false,
                            user, stepId,
                            out protId,
                            out data);
                    }
                }
                catch (System.Exception exc)
                {
                    Log.Save(Log.LogType.QUERY_PROT, Log.LogLevel.ERROR, this, "[DataQuery::LoadReelDataForEditor]", exc.ToString());
                    result = ReelData.ReturnMode.STATE_ERROR;
                }

                // The local load runs only when the server did not report STATE_ERROR and returned
                // data; any other server mode with null data is returned as it is.
                if (result != ReelData.ReturnMode.STATE_ERROR && data != null)
                {
                    try
                    {
                        // Offset 0, the caller's direction and no turn.
                        result = ReelDataLoad(protId, ReelData.ApplicationMode.REELDATA, user, stepId, data, 0, dirMode, false);
                    }
                    catch (System.Exception exc)
                    {
                        Log.Save(Log.LogType.QUERY_PROT, Log.LogLevel.ERROR, this, "[DataQuery::LoadReelDataForEditor]", exc.ToString());
                        result = ReelData.ReturnMode.STATE_ERROR;
                    }
                    finally
                    {
                        // Any error from the local load closes the order access and clears
                        // _orderId, so a retry needs the order opened again; a server-side
                        // STATE_ERROR leaves the order open.
                        if (result == ReelData.ReturnMode.STATE_ERROR)
                        {
                            this.CloseOrderAccess();
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Load a reel for winding.
        /// </summary>
        /// <param name="reelId"> the ReelId</param>
        /// <param name="user">  user name</param>
        /// <param name="stepId">step identifier (operation)</param>
        /// <param name="insertTurn">turn or not</param>
        public ReelData.ReturnMode LoadReelDataForWinder(string reelId, string user, string stepId, bool insertTurn)
        {
            // Starts the cursor at offset 0.
            return LoadReelDataForWinder(reelId, 0.0, user, stepId, insertTurn);
        }

        /// <summary>
        /// Load a reel for winding.
        /// </summary>
        /// <param name="sReelId"> the ReelId</param>
        /// <param name="offset">distance from the ReelData sections start on which to place the machine cursor</param>
        /// <param name="user">  user name</param>
        /// <param name="stepId">step identifier (operation)</param>
        /// <param name="insertTurn">turn or not</param>
        private ReelData.ReturnMode LoadReelDataForWinder(string sReelId, double offset,
            string user, string stepId, bool insertTurn)
        {
            // Loads one reel without write access; insertTurn goes into the slot DoLoadReelData
            // names justAcceptCurrentReels and is passed to the local load as well.
            ReelData.ReturnMode result = ReelData.ReturnMode.STATE_ERROR;

            ReelDataAccess reelDataAccess = null;
            string protId = null;

            lock (_lockAccessToDataQuery)
            {
                try
                {
                    if (isDataserverLocal)
                    {
                        lock (_lockAccessToChannelOrder) result = _channelOrder.LoadReelData(_orderId, _client,
                            true,
                            new string[] { sReelId }, false, insertTurn,
                            user, stepId,
                            out protId,
                            out reelDataAccess);
                    }
                    else
                    {
                        lock (_lockAccessToChannelOrder) result = _channelOrder.LoadReelData(_orderId, _client,
                            false,
                            new string[] { sReelId }, false, insertTurn,
                            user, stepId,
                            out protId,
                            out reelDataAccess);
                    }
                }
                catch (System.Exception exc)
                {
                    result = ReelData.ReturnMode.STATE_ERROR;
                    Log.Save(Log.LogType.QUERY_PROT, Log.LogLevel.ERROR, this, "[DataQuery::LoadReelDataForWinder]", exc.ToString());
                }

                if (result != ReelData.ReturnMode.STATE_ERROR && reelDataAccess != null)
                {
                    try
                    {
                        // The local load always uses MACHINE direction and the given offset, which
                        // CloseReelAndAppend sets to the length cut off before appending.
                        result = ReelDataLoad(protId, ReelData.ApplicationMode.REELDATA, user, stepId, reelDataAccess, offset, ReelData.ReelDirectionMode.MACHINE, insertTurn);
                    }
                    catch (System.Exception exc)
                    {
                        result = ReelData.ReturnMode.STATE_ERROR;
                        Log.Save(Log.LogType.QUERY_PROT, Log.LogLevel.ERROR, this, "[DataQuery::LoadReelDataForWinder]", exc.ToString());
                    }
                    finally
                    {
                        // As in the editor load, a local failure closes the order access.
                        if (result == ReelData.ReturnMode.STATE_ERROR)
                        {
                            this.CloseOrderAccess();
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Load existing reels from the DataServer instance.
        /// This function is NOT designed to be called by WINDER applications: use LoadReelDataForWinder
        /// </summary>
        /// <param name="reelIds"> list of ReelIds to load including the ids of the reel parts e.g. M104000001A</param>
        /// <param name="dirMode"> direction mode to apply </param>
        /// <param name="user"> identifier of the user, that want's to create the protocol e.g. "Firstname Lastname"</param>
        /// <returns>one of the ReturnMode.STATE_* codes</returns>
        public ReelData.ReturnMode LoadReelDataForProtocol(string[] reelIds, ReelData.ReelDirectionMode dirMode, string user, string stepId)
        {
            // Works like LoadReelDataForEditor but tags the server step id with a suffix: S1
            // becomes S1_PROT on the server, while the local load keeps S1.
            ReelData.ReturnMode result = ReelData.ReturnMode.STATE_ERROR;

            lock (_lockAccessToDataQuery)
            {
                ReelDataAccess data = null;
                string protId = null;

                try
                {
                    if (isDataserverLocal)
                    {
                        lock (_lockAccessToChannelOrder) result = _channelOrder.LoadReelData(_orderId, _client,
                        true,
                        reelIds, true, false,
                        user, stepId + "_PROT",
                        out protId,
                        out data);
                    }
                    else
                    {
                        lock (_lockAccessToChannelOrder) result = _channelOrder.LoadReelData(_orderId, _client,
                                                               false,
                                                               reelIds, true, false,
                                                               user, stepId + "_PROT",
                                                               out protId,
                                                               out data);
                    }
                }
                catch (System.Exception exc)
                {
                    Log.Save(Log.LogType.QUERY_PROT, Log.LogLevel.ERROR, this, "[DataQuery::LoadReelDataForProtocol]", exc.ToString());
                    result = ReelData.ReturnMode.STATE_ERROR;
                }

                if (result != ReelData.ReturnMode.STATE_ERROR && data != null)
                {
                    try
                    {
                        result = ReelDataLoad(protId, ReelData.ApplicationMode.REELDATA, user, stepId, data, 0, dirMode, false);
                    }
                    catch (System.Exception exc)
                    {
                        Log.Save(Log.LogType.QUERY_PROT, Log.LogLevel.ERROR, this, "[DataQuery::LoadReelDataForProtocol]", exc.ToString());
                        result = ReelData.ReturnMode.STATE_ERROR;
                    }
                    finally
                    {
                        if (result == ReelData.ReturnMode.STATE_ERROR)
                        {
                            this.CloseOrderAccess();
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Change the customer reel id attribute.
        /// </summary>
        /// <param name="reelId"> reel id</param>
        /// <param name="newReelId"> new customer reel id</param>
        /// <returns>update operation result</returns>
        public bool SetCustomerReelId(string reelId, string newReelId)
        {
            // Changes a reel's customer id in the open order; only the order channel lock is
            // taken.
            bool result = false;

            try
            {
                lock (_lockAccessToChannelOrder) result = _channelOrder.SetCustomerReelId(_orderId, _client,
                    reelId, newReelId);
            }
            catch (System.Exception exc)
            {
                result = false;
                Log.Save(Log.LogType.QUERY_PROT, Log.LogLevel.ERROR, this, "[DataQuery::SetCustomerReelId]", exc.ToString());
            }

            return result;
        }

        /// <summary>
        /// Change the deleted attribute of the reel.
        /// </summary>
        /// <param name="reelId"> reel id</param>
        /// <param name="delete"> new deleted state</param>
        /// <returns>update operation result</returns>
        public bool SetReelDeleted(string reelId, bool delete)
        {
            // Sets or clears the deleted mark of a reel in the open order.
            bool result = false;

            try
            {
                lock (_lockAccessToChannelOrder) result = _channelOrder.SetReelDeleted(_orderId, _client,
                    reelId, delete);
            }
            catch (System.Exception exc)
            {
                result = false;
                Log.Save(Log.LogType.QUERY_PROT, Log.LogLevel.ERROR, this, "[DataQuery::SetReelDeleted]", exc.ToString());
            }

            return result;
        }


        /// <summary>
        /// Close the reel and insert a new part identified by reelIds and laneIds with the cut positions of the EXISTING reels
        /// </summary>
        /// <param name="pos"> position of the first cut.</param>
        /// <param name="laneIds"> the lane ids of the cut pattern.</param>
        /// <param name="newReelIds"> the new ReelId for each lane.</param>
        /// <param name="idMode"> operator id.</param>
        /// <param name="secPartId"> id of the inserted part.</param>

        /// <returns>
        /// true if sucessfull
        /// </returns>
        public bool CloseReelWithInsertReelsAlongLaneCutPatternAtPos(double pos, List<string[]> laneIds, List<string> newReelIds, string idMode, out string secPartId)
        {
            // Splits the open reel at pos into new reels along the given lanes, closes it on the
            // server and inserts the new reels; on success the insert result is returned and the
            // order stays open, otherwise the reel and order are cancelled.
            secPartId = "";
            bool result = false;

            lock (_lockAccessToDataQuery)
            {
                try
                {
                    List<ReelProtocolAccessAndId> subProts;
                    // The sub protocols are built from the open reel before it is closed; if that
                    // fails, nothing is closed and false is returned.
                    if (ReelDataCreateSubProts(pos, laneIds, newReelIds, out subProts))
                    {
                        AllProdProtocolDataAccess dataAccess;
                        ReelLanesLengthStats lanesLensStats;

                        // Root id, user and step are read before the local close.
                        string myRootReelId = this.GetReelId();
                        string user = GetUser();
                        string stepId = GetProcess();

                        // Closed as UNLOADED.
                        string reelId = this.ReelDataClose(ReelData.Status.UNLOADED, out dataAccess, out lanesLensStats);

                        if (reelId != null)
                        {
                            bool closed;
                            lock (_lockAccessToChannelOrder) closed = _channelOrder.CloseReelData(_orderId, _client, reelId, dataAccess, lanesLensStats);
                            if (closed
                                && subProts != null)
                            {
                                // Returns the insert result directly from inside both locks;
                                // secPartId receives the id of the inserted part.
                                lock (_lockAccessToChannelOrder) return _channelOrder.InsertNewReels(_orderId, _client, myRootReelId, subProts,
                                    user,
                                    stepId,
                                    out secPartId);
                            }
                        }

                        // Reached when the local close gave no id, the server refused the close or
                        // there were no sub protocols; Cancel closes the order access and the
                        // result stays false.
                        this.Cancel();
                    }
                }
                catch (System.Exception exc)
                {
                    Log.Save(Log.LogType.QUERY_PROT, Log.LogLevel.ERROR, this, "[DataQuery::CloseReelWithInsertReelsAlongLaneCutPatternAtPos]", exc.ToString());
                    this.Cancel();
                }
            }

            return result;
        }

        /// <summary>
        /// Close the reel and insert a new part having laneIds cutpattern as copy of the EXISTING laneids of the reel and place the cut at "pos"
        /// </summary>
        /// <param name="pos"> position of the first cut.</param>
        /// <param name="idMode"> operator id.</param>
        /// <param name="newReelId"> the new ReelId.</param>
        /// <param name="secPartId"> id of the inserted part.</param>

        /// <returns>
        /// true if sucessfull
        /// </returns>
        public bool CloseReelWithInsertCutAtPos(double pos, string idMode, string newReelId, out string secPartId)
        {
            // Same flow as the lane version, but the sub protocols come from pos alone, with null
            // lanes and one new reel id.
            secPartId = "";
            bool result = false;

            lock (_lockAccessToDataQuery)
            {
                try
                {
                    List<ReelProtocolAccessAndId> subProts;
                    bool ok = ReelDataCreateSubProts(pos, null, new List<string>() { newReelId }, out subProts);
                    if (ok)
                    {
                        AllProdProtocolDataAccess dataAccess;
                        ReelLanesLengthStats lanesLensStats;

                        string myRootReelId = this.GetReelId();
                        string user = GetUser();
                        string stepId = GetProcess();

                        string reelId = this.ReelDataClose(ReelData.Status.UNLOADED, out dataAccess, out lanesLensStats);

                        if (reelId != null)
                        {
                            bool closed;
                            lock (_lockAccessToChannelOrder) closed = _channelOrder.CloseReelData(_orderId, _client, reelId, dataAccess, lanesLensStats);
                            if (closed
                                && subProts != null)
                            {
                                lock (_lockAccessToChannelOrder) return _channelOrder.InsertNewReels(_orderId, _client, myRootReelId, subProts,
                                    user,
                                    stepId,
                                    out secPartId);
                            }
                        }

                        this.Cancel();
                    }
                }
                catch (System.Exception exc)
                {
                    Log.Save(Log.LogType.QUERY_PROT, Log.LogLevel.ERROR, this, "[DataQuery::CloseReelWithInsertCutAtPos]", exc.ToString());
                    this.Cancel();
                }
            }

            return result;
        }

        /// <summary>
        /// Close the reel and atach an other reel at the end.
        /// </summary>
        /// <param name="reelId2"> the ID of the reel to attach at the end.</param>
        /// <param name="insertNewReelId">the ID of the new reel comprising both reels</param>
        /// <param name="autoCutLastPart">insert a cut at the end of the reel</param>
        /// <param name="autoReopen">reopen the new reel after ataching the two reels</param>
        /// <param name="newReelId">the ID of the new reel if atached</param>
        /// <param name="gluePos"> the position of the attachement if reel attached</param>
        /// <returns>
        /// true if sucessfull
        /// </returns>
        public bool CloseReelAndAppend(string reelId2, string insertNewReelId, bool autoCutLastPart, bool autoReopen,
                                       out string newReelId, out double gluePos)
        {
            // Cuts off the last part of the open reel, closes the reel, inserts the cut part as
            // new reels, joins the result with reelId2 through AppendReels and can reopen the
            // joined reel for winding.
            newReelId = "";
            gluePos = 0.0;
            bool result = false;

            lock (_lockAccessToDataQuery)
            {
                try
                {
                    // With no open reel nothing happens and the result is false with gluePos 0.
                    string reelId1 = this.GetReelId();

                    if (reelId1 != null && reelId1 != "")
                    {
                        // The glue position is the last position of the open reel, read before
                        // anything is closed.
                        gluePos = this.GetLastPosition();

                        string user = GetUser();
                        string stepId = GetProcess();

                        double insertLen = 0.0;
                        // Both start as the current id; myNewRootReelId is replaced by
                        // InsertNewReels when cut parts are inserted and otherwise stays the
                        // original id.
                        string myRootReelId = string.Copy(reelId1);
                        string myNewRootReelId = string.Copy(reelId1);
                        // The turn state is read before the close, since it decides the argument
                        // order of the append below.
                        bool isTurned = this.IsTurned();

                        List<ReelProtocolAccessAndId> subProts = null;
                        // Only the auto cut path continues; with autoCutLastPart false the result
                        // stays false, the block below cancels the reel and order, and false is
                        // returned.
                        if (autoCutLastPart)
                        {
                            // insertLen receives the length cut off, later used as the reopen
                            // offset.
                            result = ReelDataCutBeforeLastSubProt(out insertLen, out subProts);
                        }
                        else
                        {
                            result = false;
                        }

                        ReelLanesLengthStats lanesLensStats;
                        AllProdProtocolDataAccess dataAccess = null;
                        string cId = null;

                        if (result)
                        {
                            cId = this.ReelDataClose(ReelData.Status.UNLOADED, out dataAccess, out lanesLensStats);
                            if (cId != null)
                            {
                                lock (_lockAccessToChannelOrder) result = _channelOrder.CloseReelData(_orderId, _client, cId, dataAccess, lanesLensStats);
                            }
                            else { result = false; }
                        }
                        // Any failure so far cancels the reel and the order access.
                        if (!result)
                        {
                            this.Cancel();
                        }

                        // Without sub protocols the insert is skipped and the original id is
                        // appended.
                        if (result && subProts != null)
                        {
                            lock (_lockAccessToChannelOrder) result = _channelOrder.InsertNewReels(_orderId, _client, myRootReelId, subProts,
                                user,
                                stepId,
                                out myNewRootReelId);
                        }

                        if (result)
                        {
                            // The two reel ids swap places in AppendReels: for a turned reel
                            // reelId2 comes first, otherwise the open reel comes first.
                            if (isTurned)
                            {
                                lock (_lockAccessToChannelOrder) result = _channelOrder.AppendReels(_orderId, _client, reelId2, myNewRootReelId, insertNewReelId,
                                    user,
                                    stepId,
                                    out newReelId);
                            }
                            else
                            {
                                lock (_lockAccessToChannelOrder) result = _channelOrder.AppendReels(_orderId, _client, myNewRootReelId, reelId2, insertNewReelId,
                                    user,
                                    stepId,
                                    out newReelId);
                            }
                        }
                        // Reopening loads the joined reel for winding at offset insertLen without
                        // a turn; the return value then reflects only that load.
                        if (result && autoReopen)
                        {
                            if (this.LoadReelDataForWinder(newReelId, insertLen, user, stepId, false) != ReelData.ReturnMode.STATE_OK)
                            {
                                return false;
                            }

                            return true;
                        }
                    }
                }
                catch (System.Exception exc)
                {
                    Log.Save(Log.LogType.QUERY_PROT, Log.LogLevel.ERROR, this, "[DataQuery::CloseReelAndAppend]", exc.ToString());
                    this.Cancel();
                    result = false;
                }
            }

            return result;
        }

        public bool InsertTurnToReel(bool turnFromOrig)
        {
            // Reloads the open reel for winding with a turn: ids are read, the reel and order are
            // cancelled, the order is opened again and the reel loaded with turnFromOrig.
            bool result = false;

            lock (_lockAccessToDataQuery)
            {
                try
                {
                    ReelData.ReturnMode mode = ReelData.ReturnMode.STATE_ERROR;

                    string reelId = this.GetReelId();
                    string user = GetUser();
                    string stepId = GetProcess();

                    // Saved because Cancel clears _orderId.
                    string tmpOrderId = OrderId;

                    // Reopening the same order works only because Cancel cleared _orderId first,
                    // since OpenOrderProtocolAccess refuses the id of the order already open; if
                    // Cancel returns false nothing is reopened and the result is false.
                    if (Cancel())
                    {
                        if (this.OpenOrderProtocolAccess(tmpOrderId))
                        {
                            mode = this.LoadReelDataForWinder(reelId, user, stepId, turnFromOrig);
                        }
                        else
                        {
                            mode = ReelData.ReturnMode.STATE_ERROR;
                        }
                    }

                    result = (mode == ReelData.ReturnMode.STATE_OK);
                }
                catch (System.Exception exc)
                {
                    Log.Save(Log.LogType.QUERY_PROT, Log.LogLevel.ERROR, this, "[DataQuery::InsertTurnToReel]", exc.ToString());
                    this.Cancel();
                }
            }

            return result;
        }

        /// <summary>
        /// Search all reels within an order and create a summary structure based on
        /// the reels found.
        /// </summary>
        /// <param name="mode">
        /// specifies if reels that have been closed for adminitrative purpose should be
        /// added or not.
        /// </param>
        public List<AvailableReel> GetOrderAdminSummary(ReeldataMode mode)
        {
            // Builds the list from a fresh admin summary fetched on every call, not from the
            // cache; a null summary gives an empty list and an exception gives null.
            List<AvailableReel> result = null;

            try
            {
                AvailableData available;
                lock (_lockAccessToChannelSummary) available = _channelSummary.GetAdminSummary(mode, _client);

                result = new List<AvailableReel>();

                if (available != null)
                {
                    // Each entry pairs an order id with that order's data; every reel of every
                    // order becomes one AvailableReel.
                    foreach (KeyValuePair<string, AvailableOrderReelPathData> orderEntry in available)
                    {
                        Dictionary<string, AvailableReelData> reelsData = orderEntry.Value.GetReels();
                        if (reelsData != null)
                        {
                            foreach (KeyValuePair<string, AvailableReelData> reelEntry in reelsData)
                            {
                                List<ProcessStepOp> stepOps = reelEntry.Value.ProcessSteps;
                                string curStepId = "";
                                string curOperator = "";
                                if (stepOps != null)
                                {
                                    // The current step and operator come from the last process
                                    // step; an empty step list makes Last throw and the catch
                                    // returns null for the whole summary.
                                    if (stepOps.Last() != null)
                                    {
                                        curOperator = stepOps.Last().Operator;
                                        curStepId = stepOps.Last().StepId;
                                    }
                                }

                                // The loadable-or-locked flag below is true when the reel is not
                                // YES-loadable or is locked; order path and data root are passed
                                // through from the summary.
                                result.Add(new AvailableReel(reelEntry.Key,
                                                             reelEntry.Value.CustomerReelId,
                                                             orderEntry.Key,
                                                             orderEntry.Value.Ordernumber,
                                                             orderEntry.Value.Ordername,
                                                             orderEntry.Value.Comment,
                                                             orderEntry.Value.Customer,
                                                             reelEntry.Value.Machine,
                                                             reelEntry.Value.Endtime,
                                                             reelEntry.Value.Operator,
                                                             curOperator,
                                                             curStepId,
                                                             false,
                                                             reelEntry.Value.LengthDataValid,
                                                             reelEntry.Value.NoninspectedLen,
                                                             reelEntry.Value.InspectedLen,
                                                             reelEntry.Value.LaneDataValid,
                                                             reelEntry.Value.NbLanes,
                                                             orderEntry.Value.LengthUnit,
                                                             orderEntry.Value.ProtPath,
                                                             orderEntry.Value.DataRoot,
                                                             reelEntry.Value.Loadable != ReelLoadableStatus.YES ||
                                                               reelEntry.Value.Locked == true,
                                                            false, // is winder pool reel ?
                                                             reelEntry.Value.IsDeleted,
                                                             reelEntry.Value.IsOrig,
                                                             reelEntry.Value.IsCurrent,
                                                             reelEntry.Value.ReportsString
                                                             ));
                            }
                        }
                    }
                }
            }
            catch (System.Exception exc)
            {
                Log.Save(Log.LogType.QUERY_PROT, Log.LogLevel.ERROR, this, "[DataQuery::GetOrderAdminSummary]", exc.ToString());
                result = null;
            }

            return result;
        }

        /// <summary>
        /// Fetches the updated orderId of the latest modified reel
        /// </summary>
        public string GetLatestReelOrderId()
        {
            // Returns the order that owns the cached reel with the latest end time, or null.
            string result = null;

            try
            {
                lock (_lockAccessToLastSummaryData)
                {
                    Dictionary<string, AvailableReelData> currReels = null;

                    // The first reel of the first non-empty order seeds the search and later reels
                    // win only when strictly later, so ties keep the earlier order: with A holding
                    // reels ending 10:00 and 12:00 and B one ending 12:00, A is returned.
                    DateTime latestDatetime = new DateTime();
                    bool firstIter = true;
                    // A null cache throws here and the catch returns null.
                    foreach (string orderId in _lastCurrentReelSummaryData.Keys)
                    {
                        currReels = _lastCurrentReelSummaryData[orderId].GetReels();
                        if (currReels != null)
                        {
                            if (currReels.Any())
                            {
                                if (firstIter)
                                {
                                    latestDatetime = currReels.First().Value.Endtime;
                                    result = orderId;
                                    firstIter = false;
                                }

                                foreach (string reelId in currReels.Keys)
                                {
                                    if (currReels[reelId].Endtime.CompareTo(latestDatetime) > 0)
                                    {
                                        latestDatetime = currReels[reelId].Endtime;
                                        result = orderId;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (System.Exception exc)
            {
                Log.Save(Log.LogType.QUERY_PROT, Log.LogLevel.ERROR, this, "[DataQuery::GetLatestReelOrderId]", exc.ToString());
                result = null;
            }

            return result;
        }

        /// <summary>
        /// Patches the cache for the given orders: removes them when toDelete is true, otherwise
        /// refetches them; the summary event fires when at least one entry changed.
        /// </summary>
        internal void integrateNewOrderData(List<string> newOrderIds, bool toDelete)
        {
            if (newOrderIds == null)
            {
                // A null list changes nothing and raises no event.
                return;
            }

            try
            {
                bool updateWinSums = false;

                if (toDelete)
                {
                    lock (_lockAccessToLastSummaryData)
                    {
                        foreach (string orderId in newOrderIds)
                        {
                            // Orders that are not cached are skipped.
                            if (_lastCurrentReelSummaryData.ContainsKey(orderId))
                            {
                                _lastCurrentReelSummaryData.Remove(orderId);

                                updateWinSums = true;
                            }
                        }
                    }

                }
                else
                {
                    Dictionary<string, AvailableOrderReelData> availbleReelData;
                    // The fetch runs outside the cache lock, so readers are not held up while the
                    // server answers; only orders the server returns are replaced, the others keep
                    // their entries.
                    lock (_lockAccessToChannelSummary) availbleReelData =
                        _channelSummary.GetSummary(newOrderIds, ReeldataMode.TEMPORARY, true, _client);

                    if (availbleReelData != null)
                    {
                        lock (_lockAccessToLastSummaryData)
                        {
                            foreach (KeyValuePair<string, AvailableOrderReelData> orderEntry in availbleReelData)
                            {
                                //update reel data
                                if (_lastCurrentReelSummaryData.ContainsKey(orderEntry.Key))
                                {
                                    // Removing first lets Add replace an existing entry without a
                                    // duplicate-key error.
                                    _lastCurrentReelSummaryData.Remove(orderEntry.Key);
                                }

                                _lastCurrentReelSummaryData.Add(orderEntry.Key, orderEntry.Value);

                                updateWinSums = true;
                            }
                        }
                    }
                }

                // Raised after the cache lock is released, so handlers may read the cache.
                if (updateWinSums && SummaryDataChangedEvent != null)
                {
                    SummaryDataChangedEvent();
                }
            }
            catch (System.Exception exc)
            {
                Log.Save(Log.LogType.QUERY_PROT, Log.LogLevel.ERROR, this, "[DataQuery::integrateNewOrderData]", exc.ToString());
            }
        }

        /// <summary>
        /// Search all reels within an order and create a summary structure based on
        /// the reels found.
        /// </summary>
        private void UpdateCurrentReelSummary()
        {
            // Replaces the whole cache with a TEMPORARY summary of all orders, asked for with a
            // null order list; the cache lock is taken before the summary channel lock, and a
            // failed fetch leaves the cache null.
            lock (_lockAccessToLastSummaryData)
            {
                try
                {
                    lock (_lockAccessToChannelSummary) _lastCurrentReelSummaryData = _channelSummary.
                                                                                     GetSummary(null, ReeldataMode.TEMPORARY, true, _client);
                }
                catch (System.Exception exc)
                {
                    Log.Save(Log.LogType.QUERY_PROT, Log.LogLevel.ERROR, this, "[DataQuery::UpdateCurrentReelSummary]", exc.ToString());
                    _lastCurrentReelSummaryData = null;
                }
            }
        }

        /// <summary>
        /// Search and filter reels and create a summary structure based on
        /// the orders and the reels found.
        /// </summary>
        public List<AvailableReel> GetOrderFilterSummary(EFilterCategory FilterCategory,
                                                         string Filtertext,
                                                         DateTime StartTime,
                                                         DateTime EndTime)
        {
            // Filters the cached orders by one category and lists every reel of each matching
            // order; the list is empty when the cache is null and null only on an exception.
            List<AvailableReel> result = null;
            try
            {
                result = new List<AvailableReel>();
                lock (_lockAccessToLastSummaryData)
                {
                    if (_lastCurrentReelSummaryData != null)
                    {
                        // The current order id is read once, before the loop. It is only used by
                        // the CurrentOrder filter.
                        string curOrderId = GetCurrOrderId();
                        foreach (string orderId in _lastCurrentReelSummaryData.Keys)
                        {
                            Dictionary<string, AvailableReelData> reelsData = _lastCurrentReelSummaryData[orderId].GetReels();

                            if (reelsData != null)
                            {
                                // Orders without reels are skipped even if they match.
                                if (reelsData.Any())
                                {
                                    // Exactly one test applies, picked by FilterCategory; the
                                    // order-level Contains methods decide the match, Date uses
                                    // StartTime and EndTime, and the others use Filtertext.
                                    if ((FilterCategory == EFilterCategory.Ordernumber && _lastCurrentReelSummaryData[orderId].ContainsOrderNumber(Filtertext)) ||
                                        (FilterCategory == EFilterCategory.Ordername && _lastCurrentReelSummaryData[orderId].ContainsOrderName(Filtertext)) ||
                                        (FilterCategory == EFilterCategory.Customer && _lastCurrentReelSummaryData[orderId].ContainsCustomer(Filtertext)) ||
                                        (FilterCategory == EFilterCategory.Machine && _lastCurrentReelSummaryData[orderId].ContainsMachine(Filtertext)) ||
                                        (FilterCategory == EFilterCategory.Reel && _lastCurrentReelSummaryData[orderId].ContainsReel(Filtertext)) ||
                                        (FilterCategory == EFilterCategory.Operator && _lastCurrentReelSummaryData[orderId].ContainsOperator(Filtertext)) ||
                                        (FilterCategory == EFilterCategory.LastStepID && _lastCurrentReelSummaryData[orderId].ContainsLastStepId(Filtertext)) ||
                                        (FilterCategory == EFilterCategory.Date && _lastCurrentReelSummaryData[orderId].ContainsDate(StartTime, EndTime)) ||
                                        (FilterCategory == EFilterCategory.CurrentOrder && orderId == curOrderId)
                                        )
                                    {
                                        foreach (string reelId in reelsData.Keys)
                                        {
                                            List<ProcessStepOp> stepOps = reelsData[reelId].ProcessSteps;
                                            string curStepId = "";
                                            string curOperator = "";
                                            if (stepOps != null)
                                            {
                                                if (stepOps.Last() != null)
                                                {
                                                    curOperator = stepOps.Last().Operator;
                                                    curStepId = stepOps.Last().StepId;
                                                }
                                            }

                                            // Order path and data root are passed as empty strings
                                            // here, unlike in GetOrderAdminSummary.
                                            result.Add(new AvailableReel(reelId,
                                                                         reelsData[reelId].CustomerReelId,
                                                                         orderId,
                                                                         _lastCurrentReelSummaryData[orderId].Ordernumber,
                                                                         _lastCurrentReelSummaryData[orderId].Ordername,
                                                                         _lastCurrentReelSummaryData[orderId].Comment,
                                                                         _lastCurrentReelSummaryData[orderId].Customer,
                                                                         reelsData[reelId].Machine,
                                                                         reelsData[reelId].Endtime,
                                                                         reelsData[reelId].Operator,
                                                                         curOperator,
                                                                         curStepId,
                                                                         false,
                                                                         reelsData[reelId].LengthDataValid,
                                                                         reelsData[reelId].NoninspectedLen,
                                                                         reelsData[reelId].InspectedLen,
                                                                         reelsData[reelId].LaneDataValid,
                                                                         reelsData[reelId].NbLanes,
                                                                         _lastCurrentReelSummaryData[orderId].LengthUnit,
                                                                         "",
                                                                         "",
                                                                         reelsData[reelId].Loadable != ReelLoadableStatus.YES ||
                                                                           reelsData[reelId].Locked == true,
                                                                        false, // is winder pool reel ?
                                                                         reelsData[reelId].IsDeleted,
                                                                         reelsData[reelId].IsOrig,
                                                                         reelsData[reelId].IsCurrent,
                                                                         reelsData[reelId].ReportsString));
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (System.Exception exc)
            {
                Log.Save(Log.LogType.QUERY_PROT, Log.LogLevel.ERROR, this, "[DataQuery::GetOrderAdminSummary]", exc.ToString());
                result = null;
            }

            return result;
        }

        /// <summary>
        /// Check if reel is available using the dataserver's summary
        /// </summary>
        /// <param name="orderId"> the reel's orderId (caution orderId and not client specific orderIdstring)</param>
        /// <param name="reelId"> the reel's reelId</param>
        public bool IsReelAvailableViaDataserver(string orderId, string reelId)
        {
            // Answers from the cache alone; null ids give false, and a null cache ends in the
            // catch with false.
            bool result = false;

            try
            {
                if (orderId != null && reelId != null)
                {
                    lock (_lockAccessToLastSummaryData)
                    {
                        if (_lastCurrentReelSummaryData.ContainsKey(orderId))
                        {
                            if (_lastCurrentReelSummaryData[orderId].ContainsReelWithId(reelId))
                            {
                                result = true;
                            }
                        }
                    }
                }
            }
            catch (System.Exception exc)
            {
                Log.Save(Log.LogType.QUERY_PROT, Log.LogLevel.ERROR, this, "[DataQuery::IsReelAvailableViaDataserver]", exc.ToString());
            }
            return result;
        }

        /// <summary>
        /// Check if the open reel (of this instance) is available using the dataserver's summary
        /// </summary>
        public bool IsOpenReelAvailableViaDataserver()
        {
            // Checks the open order and the open reel.
            return IsReelAvailableViaDataserver(_orderId, GetReelId());
        }

        /// <summary>
        /// Maps each requested reel to its last cached process step; null when the cache or the
        /// order entry is missing, and reels without steps are left out.
        /// </summary>
        private Dictionary<string, ProcessStepOp> DetermineLastSteps(string orderId, string[] reelIds)
        {
            Dictionary<string, ProcessStepOp> lastSteps = null;

            lock (_lockAccessToLastSummaryData)
            {
                if (_lastCurrentReelSummaryData != null
                    && _lastCurrentReelSummaryData.ContainsKey(orderId)
                    && _lastCurrentReelSummaryData[orderId] != null)
                {
                    Dictionary<string, AvailableReelData> reelSumm = _lastCurrentReelSummaryData[orderId].GetReels();

                    lastSteps = new Dictionary<string, ProcessStepOp>();

                    foreach (string reelId in reelIds)
                    {
                        if (reelSumm != null && reelSumm.ContainsKey(reelId))
                        {
                            if (reelSumm[reelId].ProcessSteps != null)
                            {
                                // A reel id listed twice makes Add throw, and an empty step list
                                // makes Last throw; both reach the caller.
                                lastSteps.Add(reelId, reelSumm[reelId].ProcessSteps.Last());
                            }
                        }
                    }
                }
            }

            return lastSteps;
        }


        /// <summary>
        /// Asks the server through the summary channel; false also on exception.
        /// </summary>
        public bool IsCurrentOrderInfoAvailable()
        {
            bool result = false;

            try
            {
                lock (_lockAccessToChannelSummary) result = _channelSummary.IsCurrentOrderInfoAvailable();
            }
            catch (System.Exception exc)
            {
                Log.Save(Log.LogType.QUERY_PROT, Log.LogLevel.ERROR, this, "[DataQuery::IsCurrentOrderInfoAvailable]", exc.ToString());
                result = false;
            }

            return result;
        }

        /// <summary>
        /// The same pattern for order validity.
        /// </summary>
        public bool IsCurrentOrderValid()
        {
            bool result = false;

            try
            {
                lock (_lockAccessToChannelSummary) result = _channelSummary.IsCurrentOrderValid();
            }
            catch (System.Exception exc)
            {
                Log.Save(Log.LogType.QUERY_PROT, Log.LogLevel.ERROR, this, "[DataQuery::IsCurrentOrderValid]", exc.ToString());
                result = false;
            }

            return result;
        }

        /// <summary>
        /// Set the name of the machine used for current reel input.
        /// </summary>
        /// <param name="value"> machine name</param>
        /// <returns>the old value</returns>
        protected string SetCurrentOrderLocationId(string value)
        {
            // Takes the main lock and then the summary channel lock; null on exception.
            string result = null;

            try
            {
                lock (_lockAccessToDataQuery)
                {
                    lock (_lockAccessToChannelSummary) result = _channelSummary.SetCurrentOrderLocationId(value);
                }
            }
            catch (System.Exception exc)
            {
                Log.Save(Log.LogType.QUERY_PROT, Log.LogLevel.ERROR, this, "[DataQuery::SetCurrentOrderLocationId]", exc.ToString());
                result = null;
            }

            return result;
        }

        /// <summary>
        /// Get the name of the order that is open
        /// </summary>
        /// <returns> orderId</returns>
        protected string GetCurrOrderId()
        {
            // Returns an empty string on exception, which the CurrentOrder test of
            // GetOrderFilterSummary then compares against.
            string result = "";

            try
            {
                lock (_lockAccessToChannelSummary) result = _channelSummary.GetCurrOrderId();
            }
            catch (System.Exception exc)
            {
                Log.Save(Log.LogType.QUERY_PROT, Log.LogLevel.ERROR, this, "[DataQuery::GetCurrOrderId]", exc.ToString());
                result = "";
            }

            return result;
        }

        /// <summary>
        /// Unlocks reels on the server for this client and, on success, refreshes that order in the
        /// cache; channel exceptions are not caught here.
        /// </summary>
        protected bool UnlockReels(string orderId, List<string> reelIds)
        {
            bool result = false;

            // Nothing is sent for a null order id or a null or empty list.
            if (orderId != null && reelIds != null && reelIds.Any())
            {
                lock (_lockAccessToChannelSummary) result = _channelSummary.UnlockReels(orderId, _client, reelIds);
                // Every attempt is logged at warning level with the first reel id, the count and
                // the result.
                Log.Save(Log.LogType.QUERY_PROT, Log.LogLevel.WARNING,
                    this, "[DataQuery::UnlockReels]",
                    String.Format("order: {0} client: {1} reel: {2} {3} {4}",
                        orderId, _client, reelIds[0], reelIds.Count, result));
                if (result)
                {
                    // The refresh can raise SummaryDataChangedEvent.
                    integrateNewOrderData(new List<string>() { orderId }, false);
                }
            }

            return result;
        }

        /// <summary>
        /// Check if reel is available using the dataserver's summary
        /// </summary>
        /// <param name="orderId"> the reel's orderId (caution orderId and not client specific orderIdstring)</param>
        /// <param name="orderNumber"> the reel's order number</param>
        /// <param name="reelId"> the reel's reelId</param>
        public bool IsReelAvailable(string orderId, string orderNumber, string reelId)
        {
            // Scans the cache for an entry whose key and order number both match, then for the
            // reel id; order number 4711 against a cached 4712 gives false even when order id and
            // reel id match.
            bool result = false;

            try
            {
                lock (_lockAccessToLastSummaryData)
                {
                    if (_lastCurrentReelSummaryData != null)
                    {
                        foreach (KeyValuePair<string, AvailableOrderReelData> orderEntry in _lastCurrentReelSummaryData)
                        {
                            if (orderEntry.Key == orderId &&
                                orderEntry.Value.Ordernumber == orderNumber)
                            {
                                Dictionary<string, AvailableReelData> reelsData = orderEntry.Value.GetReels();
                                if (reelsData != null)
                                {
                                    foreach (KeyValuePair<string, AvailableReelData> reelEntry in reelsData)
                                    {
                                        if (reelEntry.Key == reelId)
                                        {
                                            result = true;
                                            break;
                                        }
                                    }
                                }
                            }
                            if (result)
                            {
                                break;
                            }
                        }
                    }
                }
            }
            catch (System.Exception exc)
            {
                Log.Save(Log.LogType.QUERY_PROT, Log.LogLevel.ERROR, this, "[DataQuery::IsReelAvailable]", exc.ToString());
                result = false;
            }

            return result;
        }

        /// <summary>
        /// Defaults are set before the call so the out values are defined, and set again after an
        /// exception; the diagnostic channel is called without a lock.
        /// </summary>
        public void AskForDataServerSetup(out int ServerLogLevel, out string ServerLogRoot, out TimeSpan ServerLogTimeSpan)
        {
            ServerLogLevel = 0;
            ServerLogTimeSpan = new TimeSpan(0);
            ServerLogRoot = "-";

            try
            {
                _channelDiagnostic.AskForDataServerSetup(out ServerLogLevel,
                                                                  out ServerLogRoot,
                                                                  out ServerLogTimeSpan);
            }
            catch (System.Exception e)
            {
                Log.Save(Log.LogType.QUERY_PROT, Log.LogLevel.ERROR, this, "[DataQuery::AskForServerSetup]", e.ToString());
                ServerLogLevel = 0;
                ServerLogTimeSpan = new TimeSpan(0);
                ServerLogRoot = "-";
            }
        }

        /// <summary>
        /// True means the call returned without an exception.
        /// </summary>
        public bool SaveDataServerSettings(int ServerLogLevel, string ServerLogRoot, TimeSpan ServerLogTimeSpan)
        {
            bool result = false;
            try
            {
                _channelDiagnostic.SaveDataServerSettings(ServerLogLevel,
                                                           ServerLogRoot,
                                                           ServerLogTimeSpan);
                result = true;
            }
            catch (System.Exception e)
            {
                Log.Save(Log.LogType.QUERY_PROT, Log.LogLevel.ERROR, this, "[DataQuery::SaveServerSettings]", e.ToString());
                result = false;
            }
            return result;
        }

        /// <summary>
        /// The log document comes back through an out parameter; null on exception.
        /// </summary>
        public XElement GetDataServerCompleteLogDoc()
        {
            XElement doc = null;

            try
            {
                _channelDiagnostic.GetDataServerCompleteLogDoc(out doc);
            }
            catch (System.Exception e)
            {
                Log.Save(Log.LogType.QUERY_PROT, Log.LogLevel.ERROR, this, "[DataQuery::GetDataServerCompleteLogDoc]", e.ToString());
                doc = null;
            }

            return doc;
        }

        /// <summary>
        /// Get the f the current reel, if available.
        /// Otherwise, try to get the format of the current order.
        /// </summary>
        public Format GetFormatInfo()
        {
            // Prefers the open reel's format; the order's format is asked from the server only
            // when the reel has none and an order is open, and null is returned otherwise.
            Format format = null;

            try
            {
                format = GetReelFormatInfo();

                if (format == null)
                {
                    if (_channelOrder != null && _orderId != null && _orderId != "")
                    {
                        lock (_lockAccessToChannelOrder) format = _channelOrder.GetFormatInfo(_orderId, _client);
                    }
                }
            }
            catch (System.Exception exc)
            {
                Log.Save(Log.LogType.QUERY_PROT, Log.LogLevel.ERROR, this, "[DataQuery::GetFormatInfo]", exc.ToString());
                format = null;
            }

            return format;
        }

        /// <summary>
        /// Get the list of LaneDefData of the current order.
        /// </summary>
        public Dictionary<string, LaneDefData> GetLanes()
        {
            bool isEditable;
            return GetLanes(out isEditable);
        }

        /// <summary>
        /// Get the list of LaneDefData of the current order.
        /// </summary>
        public Dictionary<string, LaneDefData> GetLanes(out bool isEditable)
        {
            // Same fallback as GetFormatInfo; isEditable is set only by the server call, so lanes
            // taken from the open reel report false.
            isEditable = false;
            Dictionary<string, LaneDefData> result = null;

            try
            {
                result = GetReelLanes();

                if (result == null)
                {
                    if (_channelOrder != null && _orderId != null && _orderId != "")
                    {
                        lock (_lockAccessToChannelOrder) result = _channelOrder.GetLanes(_orderId, _client, out isEditable);
                    }
                }
            }
            catch (System.Exception exc)
            {
                Log.Save(Log.LogType.QUERY_PROT, Log.LogLevel.ERROR, this, "[DataQuery::GetLanes]", exc.ToString());
                result = null;
            }

            return result;
        }

        /// <summary>
        /// Get the type of lane data enumeration of the current order.
        /// </summary>
        public LateralDirectionType GetLaneDataEnumeration()
        {
            // The CCW default is replaced by the reel's direction; UNKNOWN asks the server when an
            // order is open and stays UNKNOWN otherwise, while an exception gives AUTO.
            LateralDirectionType result = LateralDirectionType.CCW;

            try
            {
                result = GetReelLaneDirection();

                if (result == LateralDirectionType.UNKNOWN)
                {
                    if (_channelOrder != null && _orderId != null && _orderId != "")
                    {
                        lock (_lockAccessToChannelOrder) result = _channelOrder.GetLaneDataEnumeration(_orderId, _client);
                    }
                }
            }
            catch (System.Exception exc)
            {
                Log.Save(Log.LogType.QUERY_PROT, Log.LogLevel.ERROR, this, "[DataQuery::GetLaneDataEnumeration]", exc.ToString());
                result = LateralDirectionType.AUTO;
            }

            return result;
        }

        /// <summary>
        /// Get the cut pattern of the current order and lane.
        /// </summary>
        public List<string[]> GetCutPattern()
        {
            List<string[]> result = null;
            try
            {
                result = null;
            }
            catch (System.Exception exc)
            {
                Log.Save(Log.LogType.QUERY_PROT, Log.LogLevel.ERROR, this, "[DataQuery::GetCutPattern]", exc.ToString());
                result = null;
            }

            return result;
        }

        /// <summary>
        /// Delete the order from the dataserver
        /// </summary>
        public OrderFileOpResult DeleteOrder(string orderId)
        {
            // Calls the reel admin channel without a lock; Error on exception.
            OrderFileOpResult res = OrderFileOpResult.Error;
            try
            {
                res = _channelReelAdmin.DeleteOrder(orderId);
            }
            catch (System.Exception exc)
            {
                Log.Save(Log.LogType.QUERY_PROT, Log.LogLevel.ERROR, this, "[DataQuery::DeleteOrder]", exc.ToString());
                res = OrderFileOpResult.Error;
            }

            return res;
        }

        /// <summary>
        /// Move the order from the dataserver
        /// </summary>
        public OrderFileOpResult MoveOrder(string orderId, string destDirPath)
        {
            // Moves the order to destDirPath on the server; Error on exception.
            OrderFileOpResult res = OrderFileOpResult.Error;
            try
            {
                res = _channelReelAdmin.MoveOrder(orderId, destDirPath);
            }
            catch (System.Exception exc)
            {
                Log.Save(Log.LogType.QUERY_PROT, Log.LogLevel.ERROR, this, "[DataQuery::MoveOrder]", exc.ToString());
                res = OrderFileOpResult.Error;
            }

            return res;
        }
        /// <summary>
        /// Lock an order
        /// </summary>
        public bool LockOrder(string orderId)
        {
            // Locks an order from outside through the order channel; false for a null or empty id,
            // a missing channel or an exception.
            try
            {
                if (_channelOrder != null && orderId != null && orderId != "")
                {
                    lock (_lockAccessToChannelOrder) return _channelOrder.LockOrderFromExternal(orderId);
                }
            }
            catch (System.Exception exc)
            {
                Log.Save(Log.LogType.QUERY_PROT, Log.LogLevel.ERROR, this, "[DataQuery::LockOrder]", exc.ToString());
            }
            return false;
        }

        /// <summary>
        /// Unlock an order
        /// </summary>
        public bool UnlockOrder(string orderId)
        {
            // Same checks as LockOrder, for the unlock.
            try
            {
                if (_channelOrder != null && orderId != null && orderId != "")
                {
                    lock (_lockAccessToChannelOrder) return _channelOrder.UnlockOrderFromExternal(orderId);
                }
            }
            catch (System.Exception exc)
            {
                Log.Save(Log.LogType.QUERY_PROT, Log.LogLevel.ERROR, this, "[DataQuery::UnlockOrder]", exc.ToString());
            }
            return false;
        }

        /// <summary>
        /// Unlike LockOrder, the id is sent without checks.
        /// </summary>
        public bool IsOrderLocked(string orderId)
        {
            try
            {
                if (_channelOrder != null)
                {
                    lock (_lockAccessToChannelOrder) return _channelOrder.IsOrderLocked(orderId);
                }
            }
            catch (System.Exception exc)
            {
                Log.Save(Log.LogType.QUERY_PROT, Log.LogLevel.ERROR, this, "[DataQuery::IsOrderLocked]", exc.ToString());
            }
            return false;
        }

        /// <summary>
        /// Remove the order from list
        /// </summary>
        public OrderFileOpResult RemoveOrderFromList(string orderId)
        {
            // Error when the reel admin channel is missing or the call throws.
            try
            {
                if (_channelReelAdmin != null)
                {
                    return _channelReelAdmin.RemoveOrderFromList(orderId);
                }
            }
            catch (System.Exception exc)
            {
                Log.Save(Log.LogType.QUERY_PROT, Log.LogLevel.ERROR, this, "[DataQuery::RemoveOrderFromList]", exc.ToString());
            }
            return OrderFileOpResult.Error;
        }

        /// <summary>
        /// Asks the server to update its order list from the file; failures are only logged.
        /// </summary>
        public void UpdateOrderListFromFile(string orderFile)
        {
            try
            {
                if (_channelReelAdmin != null)
                {
                    _channelReelAdmin.UpdateOrderListFromFile(orderFile);
                }
            }
            catch (System.Exception exc)
            {
                Log.Save(Log.LogType.QUERY_PROT, Log.LogLevel.ERROR, this, "[DataQuery::UpdateOrderFromFile]", exc.ToString());
            }
        }

        //--report

        public void AutoGenerateReport(string reportStationId)
        {
            // Queues one report job per cached reel and configured content that is due, then tries
            // to start a job; nothing is queued while the cache is null.
            Log.Save(Log.LogType.QUERY_PROT, Log.LogLevel.DEBUG, this, "[DataQuery::AutoGenerateReport]", "");

            // Each auto-generate entry names an origin station, a content id and the copy and
            // viewer options.
            List<ReportAutoGenerateConfiguration> currReportConfig = _reportConfiguration.AutoGenerateConfig;
            if (currReportConfig != null)
            {
                lock (_lockAccessToLastSummaryData)
                {
                    if (_lastCurrentReelSummaryData != null)
                    {
                        bool updateReportGeberation = false;

                        // The cache lock is held outside the queue lock, the same order
                        // TryStartNextReportGeneration follows when called below.
                        lock (reportGenerationStore)
                        {
                            string orderID;
                            foreach (string orderId in _lastCurrentReelSummaryData.Keys)
                            {
                                orderID = orderId;

                                Dictionary<string, AvailableReelData> currReels = _lastCurrentReelSummaryData[orderId].GetReels();
                                if (currReels != null)
                                {
                                    string reelID;

                                    string stationIdTmp, stepIdTmp;
                                    foreach (string reelId in currReels.Keys)
                                    {
                                        reelID = reelId;

                                        // The machine is compared with the last step id below:
                                        // configs with ReportJustGeneration set accept the reel
                                        // only when the two are equal.
                                        stationIdTmp = currReels[reelId].Machine;
                                        stepIdTmp = "";
                                        List<ProcessStepOp> steps = currReels[reelId].ProcessSteps;
                                        if (steps != null)
                                        {
                                            if(steps.Last() != null)
                                            {
                                                stepIdTmp = steps.Last().StepId;
                                            }
                                        }

                                        // A config applies when its origin station equals the
                                        // reel's last step id; an empty step id matches only an
                                        // empty origin.
                                        foreach (ReportAutoGenerateConfiguration currConfig in currReportConfig)
                                        {
                                            if (currConfig.OriginStationId == stepIdTmp)
                                            {
                                                // Skipped when the reel's done-report list already
                                                // names this content id; a null list counts as
                                                // nothing done.
                                                if (currReels[reelId].ReportsDone == null || !currReels[reelId].ReportsDone.Contains(currConfig.ContentConfigId))
                                                {
                                                    // not done yet, we will check if the reel comes from a reel winder
                                                    if (!currConfig.ReportJustGeneration || stationIdTmp == stepIdTmp)
                                                    {
                                                        // it comes from a winder
                                                        updateReportGeberation = true;

                                                        // Now we check that we didn't already launched the report generation for this particular reel.
                                                        // We do that to avoid loop during the report generation.
                                                        bool alreadyDone = false;
                                                        // The queue check covers pending and running entries
                                                        // by order, reel and content id; once
                                                        // WorkerThread_ReportDone removes an entry, the same
                                                        // triple can be queued again on a later call.
                                                        foreach (ReportGenerationStore storeEntry in reportGenerationStore)
                                                        {
                                                            if (storeEntry.orderId == orderID)
                                                            {
                                                                if (storeEntry.reelId == reelID)
                                                                {
                                                                    if (storeEntry.contentId == currConfig.ContentConfigId)
                                                                    {
                                                                        alreadyDone = true;
                                                                        break;
                                                                    }
                                                                }
                                                            }
                                                        }

                                                        if (!alreadyDone)
                                                        {
                                                            // New entries start as not running and are appended,
                                                            // so jobs start in the order they were found.
                                                            ReportGenerationStore newReport = new ReportGenerationStore();
                                                            newReport.orderId = orderID;
                                                            newReport.orderNumber = _lastCurrentReelSummaryData[orderId].Ordernumber;
                                                            newReport.reelId = reelID;
                                                            newReport.customerReelId = currReels[reelId].CustomerReelId;
                                                            newReport.contentId = currConfig.ContentConfigId;
                                                            newReport.openViewer = currConfig.OpenViewer;
                                                            newReport.enableFileCopy = currConfig.EnableFileCopy;
                                                            newReport.fileCopyGeneralPath = currConfig.FileCopyPath;
                                                            newReport.onGoing = false;
                                                            reportGenerationStore.Add(newReport);
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }

                        // Set whenever a due reel was found, even if it was already queued; the
                        // start attempt then does nothing while a job runs.
                        if (updateReportGeberation)
                        {
                            TryStartNextReportGeneration();
                        }
                    }
                }
            }
        }

        private void TryStartNextReportGeneration()
        {
            // Starts at most one job: if any entry is running it returns, otherwise it starts the
            // first entry in list order; with [A running, B] nothing starts, with [B, C] B starts.
            lock (reportGenerationStore)
            {
                // now we check if there is not already report generation that is on going
                bool alreadyOngoing = false;
                ReportGenerationStore nextGenerated = null;
                foreach (ReportGenerationStore storeEntry in reportGenerationStore)
                {
                    if (storeEntry.onGoing)
                    {
                        alreadyOngoing = true;
                        break;
                    }
                    else
                    {
                        if (nextGenerated == null)
                        {
                            nextGenerated = storeEntry;
                        }
                    }
                }

                if (!alreadyOngoing && nextGenerated != null)
                {
                    // we can start a new report generation
                    nextGenerated.onGoing = true;

                    Log.Save(Log.LogType.QUERY_PROT, Log.LogLevel.VERBOSE, "[DataQuery::TryStartNextReportGeneration]", "orderId: " + nextGenerated.orderId + " reelId: " + nextGenerated.reelId + " contentId: " + nextGenerated.contentId, "");

                    // A BackgroundWorker runs the job on a pool thread and raises its completion
                    // on the synchronization context of the starting thread, if there is one.
                    BackgroundWorker _Worker = new BackgroundWorker();
                    _Worker.DoWork += new DoWorkEventHandler(WorkerThread_AutoGenerateReport);
                    _Worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(WorkerThread_ReportDone);
                    _Worker.RunWorkerAsync(nextGenerated);
                }
            }
        }

        private void WorkerThread_AutoGenerateReport(object sender, DoWorkEventArgs e)
        {
            // Runs on the worker thread: derives the copy file name, generates the report without
            // storing a report step, and returns the entry and the outcome through e.Result.
            bool result = false;

            try
            {
                ReportGenerationStore data = (ReportGenerationStore)e.Argument;
                if (data != null)
                {
                    string dateAndHour = DateTime.Now.ToString("yyyy-MM-dd_HH-mm");
                    string targetFileName = null;
                    bool enableFileCopy = data.enableFileCopy;

                    if (enableFileCopy)
                    {
                        // The copy name prefers the customer reel id and falls back to the
                        // internal id; with neither, copying is turned off.
                        string reelIdTmp = data.customerReelId;
                        if (reelIdTmp == null || reelIdTmp == string.Empty)
                        {
                            reelIdTmp = data.reelId;
                        }
                        if (reelIdTmp != null && reelIdTmp != string.Empty)
                        {
                            if (data.orderNumber != null && data.orderNumber != string.Empty)
                            {
                                // With path P, order number 4711 and reel R1 this gives
                                // P\<time>_4711_R1, the time formatted as yyyy-MM-dd_HH-mm.
                                targetFileName = string.Format(@"{0}\{1}_{2}_{3}", data.fileCopyGeneralPath, dateAndHour, data.orderNumber, reelIdTmp);
                            }
                            else
                            {
                                // Without an order number the name starts with PC_ and the empty
                                // number leaves two underscores: P\PC_<time>__R1.
                                targetFileName = string.Format(@"{0}\PC_{1}_{2}_{3}", data.fileCopyGeneralPath, dateAndHour, data.orderNumber, reelIdTmp);
                            }
                        }
                        else
                        {
                            enableFileCopy = false;
                        }
                    }

                    result = GenerateReport(data.orderId, data.orderNumber, new string[] { data.reelId }, data.contentId, false, data.openViewer, enableFileCopy, targetFileName);
                }
            }
            catch (System.Exception exc)
            {
                result = false;
                e.Result = new object[] { e.Argument, false };
            }

            // Result always holds the entry and the outcome, so WorkerThread_ReportDone can find
            // the entry again.
            e.Result = new object[] { e.Argument, result };
        }

        private void WorkerThread_ReportDone(object sender, RunWorkerCompletedEventArgs e)
        {
            // Accepts only a two-element array holding a store entry and a bool; any other shape
            // is logged with an empty message.
            if (e.Result.GetType() == typeof(object[]))
            {
                object[] res = (object[])e.Result;
                if (res.Length == 2)
                {
                    if (res[0].GetType() == typeof(ReportGenerationStore))
                    {
                        if (res[1].GetType() == typeof(bool))
                        {
                            ReportGenerationStore data = (ReportGenerationStore)res[0];
                            bool result = (bool)res[1];

                            lock (reportGenerationStore)
                            {
                                try
                                {
                                    ReportGenerationStore itemDone = null;
                                    // The entry is found by order, reel and content id.
                                    foreach (ReportGenerationStore storeEntry in reportGenerationStore)
                                    {
                                        if (storeEntry.orderId == data.orderId)
                                        {
                                            if (storeEntry.reelId == data.reelId)
                                            {
                                                if (storeEntry.contentId == data.contentId)
                                                {
                                                    itemDone = storeEntry;
                                                    break;
                                                }
                                            }
                                        }
                                    }

                                    if (itemDone != null)
                                    {
                                        if (result == false)
                                        {
                                            Log.Save(Log.LogType.QUERY_PROT, Log.LogLevel.ERROR, "[DataQuery::WorkerThread_ReportDone]", "(action failed!) orderId: " + data.orderId + " reelId: " + data.reelId + " contentId: " + data.contentId, "");
                                        }
                                        else
                                        {
                                            Log.Save(Log.LogType.QUERY_PROT, Log.LogLevel.INFO, "[DataQuery::WorkerThread_ReportDone]", "(action OK) orderId: " + data.orderId + " reelId: " + data.reelId + " contentId: " + data.contentId, "");
                                        }

                                        // Success and failure both remove the entry, freeing the
                                        // single running slot.
                                        reportGenerationStore.Remove(itemDone);
                                    }
                                    else
                                    {
                                        Log.Save(Log.LogType.QUERY_PROT, Log.LogLevel.ERROR, "[DataQuery::WorkerThread_ReportDone]", "(action failed!) orderId: " + data.orderId + " reelId: " + data.reelId + " contentId: " + data.contentId, "");
                                    }
                                }
                                catch (System.Exception exc)
                                {
                                    Log.Save(Log.LogType.QUERY_PROT, Log.LogLevel.ERROR, "", "[DataQuery::WorkerThread_ReportDone]", exc.ToString());
                                    return;
                                }
                            }

                            // The next job starts after the queue lock is released.
                            TryStartNextReportGeneration();

                            return;
                        }
                    }
                }

                Log.Save(Log.LogType.QUERY_PROT, Log.LogLevel.ERROR, "", "[DataQuery::WorkerThread_ReportDone]", "");
            }
            else
            {
                Log.Save(Log.LogType.QUERY_PROT, Log.LogLevel.ERROR, "", "[DataQuery::WorkerThread_ReportDone]", "");
            }
        }

        /// <summary>
        /// Builds the report element with the sections chosen in the content configuration and
        /// renders it to PDF through FOP.
        /// </summary>
        private bool DoReporting(ReelDataReport report, ReportContentConfiguration currConfig, bool openViewer, bool enableFileCopy, string fileNameForCopy)
        {
            // Each section flag comes straight from the content configuration.
            ReelDataReportContentConfiguration sections = new ReelDataReportContentConfiguration(currConfig.ReportRefImage,
                currConfig.ReportStatistics, currConfig.ReportProduction, currConfig.ReportReelStatistics, currConfig.ReportReelProduction,
                currConfig.ReportReelMap, currConfig.ReportReelSettings, currConfig.ReportReelMarkers, currConfig.ReportReelTable);
            // A null element means the report has no reel; it is logged and false returned without
            // rendering.
            ReportElement reportElem = report.GetReportDataElement(sections);
            if (reportElem == null)
            {
                Log.Save(Log.LogType.QUERY_PROT, Log.LogLevel.ERROR, this, "[DataQuery::DoReporting]", "report has no reel");
                return false;
            }
            return _formattedReport.RenderPdfProtocol(reportElem, currConfig, openViewer, enableFileCopy, fileNameForCopy);
        }

        public bool GenerateReport(string orderId, string orderNumber, string[] reelIds, string contentId,
                                   bool storeReportStep, bool openViewer, bool enableFileCopy, string fileNameForCopy)
        {
            // Opens the order under a separate report id, loads the reels read-only into a
            // standalone REPORT-mode ReelData, builds and renders the report, then discards the
            // reel and closes that access; every failure after the open closes the access before
            // returning false.
            bool result = false;

            ReelData reelData = null;

            // The report uses its own client id, the client id with _REPORT appended, so its order
            // access and reel load stay apart from this instance's own open order.
            string reelDataId = _client + "_REPORT";

            // An unknown content id or a missing formatter returns false before anything is
            // opened.
            ReportContentConfiguration currConfig = _reportConfiguration.GetCurrContentConfig(contentId);
            if (currConfig != null)
            {
                if (_formattedReport != null)
                {
                    try
                    {
                        ReelData.Status s = default(ReelData.Status);

                        Log.Save(Log.LogType.QUERY_PROT, Log.LogLevel.DEBUG, "[DataQuery::GenerateReport]", "Open Order Access", "");
                        bool opened;
                        // A refused open returns false with nothing to close.
                        lock (_lockAccessToChannelOrder) opened = _channelOrder.OpenOrderProtocolAccess(orderId, reelDataId);
                        if (!opened)
                        {
                            Log.Save(Log.LogType.QUERY_PROT, Log.LogLevel.ERROR, this, "[DataQuery::GenerateReport]", "(ERROR: Open order Access Failed!) orderId: " + orderId);
                            return false;
                        }

                        ReelDataAccess currReelData = null;
                        string currReelDataId = null;
                        ReelData.ReturnMode mode = ReelData.ReturnMode.STATE_ERROR;

                        Log.Save(Log.LogType.QUERY_PROT, Log.LogLevel.DEBUG, "[DataQuery::GenerateReport]", "Load Reel Data for Report", "");
                        if (isDataserverLocal)
                        {
                            // Reels are loaded without write access as the report user, with the
                            // content id in place of a step id.
                            lock (_lockAccessToChannelOrder) mode = _channelOrder.LoadReelData(orderId, reelDataId,
                                                                       true,
                                                                       reelIds, false, false,
                                                                       DEFAULT_USER, contentId,
                                                                       out currReelDataId,
                                                                       out currReelData);
                        }
                        else
                        {
                            lock (_lockAccessToChannelOrder) mode = _channelOrder.LoadReelData(orderId, reelDataId,
                                                                   false,
                                                                   reelIds, false, false,
                                                                   DEFAULT_USER, contentId,
                                                                   out currReelDataId,
                                                                   out currReelData);
                        }

                        if (mode == ReelData.ReturnMode.STATE_ERROR || currReelData == null)
                        {
                            Log.Save(Log.LogType.QUERY_PROT, Log.LogLevel.ERROR, this, "[DataQuery::GenerateReport]", "(ERROR: Reel Data Access Failed!) reelId: " + ((reelIds != null && reelIds.Length > 0) ? reelIds[0] : ""));
                            lock (_lockAccessToChannelOrder) _channelOrder.Close(orderId, reelDataId);
                            return false;
                        }

                        // The reel is opened in REPORT mode in the direction the content
                        // configuration asks for.
                        reelData = new ReelData(currReelDataId, ReelData.ApplicationMode.REPORT, DEFAULT_USER, contentId, currReelData, currConfig.ReportReelDirectionMode, out mode, out s);
                    }
                    catch (System.Exception exc)
                    {
                        Log.Save(Log.LogType.QUERY_PROT, Log.LogLevel.ERROR, this, "[DataQuery::GenerateReport]", exc.ToString());
                        lock (_lockAccessToChannelOrder) _channelOrder.Close(orderId, reelDataId);
                        return false;
                    }

                    try
                    {
                        if (reelData != null)
                        {
                            Log.Save(Log.LogType.QUERY_PROT, Log.LogLevel.DEBUG, "[DataQuery::GenerateReport]", "Get Reference Image Name", "");
                            string referenceImage;
                            lock (_lockAccessToChannelOrder) referenceImage = _channelOrder.GetReferenceImageName(orderId, reelDataId);

                            string tempSaveFile = null;
                            string tempImageFile = null;

                            result = true;

                            // For a remote server the reference image is copied to a local temp
                            // file when the report shows the image or the reel table, and dropped
                            // otherwise; a local server's image name is used as is, and a failed
                            // copy keeps the server's name.
                            if (referenceImage != null && !isDataserverLocal)
                            {
                                if (currConfig.ReportRefImage || currConfig.ReportReelTable)
                                {
                                    // GetTempFileName creates an empty file whose base name, with
                                    // the image's extension, names the copy: tmp1A.tmp and ref.png
                                    // give tmp1A.png in the temp folder; both files are deleted
                                    // after rendering.
                                    tempSaveFile = Path.GetTempFileName();
                                    tempImageFile = Path.Combine(Path.GetTempPath(), Path.GetFileNameWithoutExtension(tempSaveFile) + Path.GetExtension(referenceImage));

                                    if (SaveImageToFile(referenceImage, tempImageFile))
                                    {
                                        referenceImage = tempImageFile;
                                    }
                                }
                                else
                                {
                                    referenceImage = null;
                                }
                            }

                            // Last steps come from the cache and are null when the order is not
                            // cached.
                            var lastSteps = DetermineLastSteps(orderId, reelIds);

                            Log.Save(Log.LogType.QUERY_PROT, Log.LogLevel.DEBUG, "[DataQuery::GenerateReport]", "Generate Report", "");
                            OrderData orderInfo;
                            lock (_lockAccessToChannelOrder) orderInfo = _channelOrder.GetOrderInfo(orderId, reelDataId);
                            // The order's barcode part is passed to the report along with the
                            // order info and the last steps.
                            ReelDataReport report = reelData.GetReport(orderInfo, referenceImage, BarcodeIdGenerator.GetOrderBarcodePart(orderId),
                                                                       lastSteps);

                            Log.Save(Log.LogType.QUERY_PROT, Log.LogLevel.DEBUG, "[DataQuery::GenerateReport]", "Handle Report", "");
                            result = DoReporting(report, currConfig, openViewer, enableFileCopy, fileNameForCopy);

                            Log.Save(Log.LogType.QUERY_PROT, Log.LogLevel.DEBUG, "[DataQuery::GenerateReport]", "Delete files", "");
                            if (tempSaveFile != null || tempImageFile != null)
                            {
                                try
                                {
                                    // A failed delete is only logged as a warning.
                                    File.Delete(tempSaveFile);
                                    File.Delete(tempImageFile);
                                }
                                catch (System.Exception exc)
                                {
                                    Log.Save(Log.LogType.QUERY_PROT, Log.LogLevel.WARNING, this, "[DataQuery::GenerateReport]", "can't delete temporary save file: " + exc.ToString());
                                    result = true;
                                }
                            }
                        }
                        else
                        {
                            Log.Save(Log.LogType.QUERY_PROT, Log.LogLevel.ERROR, this, "[DataQuery::GenerateReport]", "reelData is null!");
                            result = false;
                        }
                    }
                    catch (System.Exception exc)
                    {
                        Log.Save(Log.LogType.QUERY_PROT, Log.LogLevel.ERROR, this, "[DataQuery::GenerateReport]", exc.ToString());
                        lock (_lockAccessToChannelOrder) _channelOrder.Close(orderId, reelDataId);
                        return false;
                    }

                    try
                    {
                        // The id is read before CancelClose discards the local reel.
                        string loadedDocId = reelData.Id;
                        reelData.CancelClose();

                        if (result && storeReportStep)
                        {
                            // With storeReportStep and a successful render, the server records the
                            // auto report for that reel and content; the access is closed either
                            // way.
                            lock (_lockAccessToChannelOrder) result = _channelOrder.CloseAutoReport(orderId, reelDataId, loadedDocId, contentId);
                        }

                        lock (_lockAccessToChannelOrder) _channelOrder.Close(orderId, reelDataId);

                        reelData = null;
                    }
                    catch (System.Exception exc)
                    {
                        Log.Save(Log.LogType.QUERY_PROT, Log.LogLevel.ERROR, this, "[DataQuery::SaveAndClose]", exc.ToString());
                        lock (_lockAccessToChannelOrder) _channelOrder.Close(orderId, reelDataId);
                        result = false;
                    }
                }
            }

            return result;
        }

        public bool GetOrderAndReelFromBarcodeId(string bcId, out string orderId, out string reelId)
        {
            // Splits the barcode into order and reel parts and verifies them with the order part
            // lowercased; if that fails, a server-side search by the whole barcode decides.
            orderId = reelId = null;
            bool result = false;

            try
            {
                string orderIdBcId;
                string reelIdBcId;
                BarcodeIdGenerator.GetOrderAndReelFromBarcodeId(bcId, out orderIdBcId, out reelIdBcId);

                bool verified;
                lock (_lockAccessToChannelSummary) verified = _channelSummary.VerifyIds(orderIdBcId.ToLower(), reelIdBcId, out orderId, out reelId, _client);
                if (verified)
                {
                    result = true;
                }
                else
                {
                    lock (_lockAccessToChannelSummary) result = _channelSummary.SearchForReel(bcId, out orderId, out reelId, _client);
                }
            }
            catch (System.Exception exc)
            {
                Log.Save(Log.LogType.QUERY_PROT, Log.LogLevel.ERROR, this, "[DataQuery::GetOrderAndReelFromBarcodeId]", exc.ToString());
                result = false;
            }

            return result;
        }

        //---Licensing
        public ClientLicenseStatus GetLicenseStatus(bool dongleLicenseNeeded, out string statusText)
        {
            // Runs the license check and returns its status; the license details are discarded.
            statusText = "";
            ClientLicenseStatus status = ClientLicenseStatus.OK;
            DongleLicenseDetails licenseInfo = null;
            try
            {
                status = GetLicenseInfo(dongleLicenseNeeded, out licenseInfo, out statusText);
            }
            catch (System.Exception exc)
            {
                Log.Save(Log.LogType.QUERY_PROT, Log.LogLevel.ERROR, this, "[DataQuery::GetOrderAndReelFromBarcodeId]", exc.ToString());
                status = ClientLicenseStatus.ERROR;
                statusText = "";
            }
            return status;
        }

        /// <summary>
        /// Return the result of the license check for reel editor, reel winder, and splicing edition
        /// Test is passed if:
        /// dongleLicenseNeeded is false
        /// license is ok
        /// license lost return a warning message
        /// return false if there is no more licenses are available
        /// </summary>
        public bool CheckLicenseForReelSelect(bool dongleLicenseNeeded, out ClientLicenseStatus status, out string errorText)
        {
            // Wraps CheckLicense; exceptions give ERROR and false.
            bool result = false;
            status = ClientLicenseStatus.OK;
            errorText = "";
            try
            {
                result = CheckLicense(dongleLicenseNeeded, out status, out errorText);
            }
            catch (System.Exception exc)
            {
                Log.Save(Log.LogType.QUERY_PROT, Log.LogLevel.ERROR, this, "[DataQuery::GetOrderAndReelFromBarcodeId]", exc.ToString());
                status = ClientLicenseStatus.ERROR;
                errorText = "";
                result = false;
            }
            return result;
        }

        /// <summary>
        /// Get Active list of ids losted
        /// Active license list
        /// </summary>
        /// <returns>if license management is active or not</returns>
        public bool GetLicenseLoggedClients(out string[] ids, out string[] dnsNames)
        {
            // False when the diagnostic channel is missing or the call fails; the ids and DNS
            // names then stay null.
            try
            {
                ids = null;
                dnsNames = null;

                if (_channelDiagnostic != null)
                {
                    return _channelDiagnostic.GetLoggedClients(out ids, out dnsNames);
                }
                return false;
            }
            catch (System.Exception exc)
            {
                ids = null;
                dnsNames = null;
                Log.Save(Log.LogType.DONGLE_PROT,
                    Log.LogLevel.WARNING,
                    this,
                    "[DataQuery::GetLicenseLoggedClients]",
                    exc.ToString());
                return false;
            }
        }

        /// <summary>
        /// Empty string when there is no channel or the call fails.
        /// </summary>
        public string GetLicenseSerialId()
        {
            try
            {
                if (_channelDiagnostic != null)
                {
                    return _channelDiagnostic.GetDongleSerialId();
                }
                return string.Empty;
            }
            catch (System.Exception exc)
            {
                Log.Save(Log.LogType.DONGLE_PROT,
                    Log.LogLevel.WARNING,
                    this,
                    "[DataQuery::GetLicenseSerialId]",
                    exc.ToString());
                return string.Empty;
            }
        }

        /// <summary>
        /// -1 stands for an unknown count: no channel or a failed call.
        /// </summary>
        public int GetLicensesRemaining()
        {
            try
            {
                if (_channelDiagnostic != null)
                {
                    return _channelDiagnostic.GetLicencesRemaining();
                }
                return -1;
            }
            catch (System.Exception exc)
            {
                Log.Save(Log.LogType.DONGLE_PROT,
                   Log.LogLevel.WARNING,
                    this,
                    "[DataQuery::GetLicenseRemaining]",
                    exc.ToString());
                return -1;
            }
        }

        /// <summary>
        /// Passes for OK and OLD_SERVER and fails for NO_LICENSE and ERROR; exceptions give false.
        /// </summary>
        private bool CheckLicense(bool dongleLicenseNeeded, out ClientLicenseStatus status, out string errorText)
        {
            status = ClientLicenseStatus.OK;
            errorText = "";

            try
            {
                DongleLicenseDetails licenseInfo = null;
                status = GetLicenseInfo(dongleLicenseNeeded, out licenseInfo, out errorText);

                if (status != ClientLicenseStatus.OK && status != ClientLicenseStatus.OLD_SERVER)
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }
            catch (System.Exception exc)
            {
                Log.Save(Log.LogType.QUERY_PROT, Log.LogLevel.ERROR, this, "[DataQuery::CheckLicense]", exc.ToString());
                return false;
            }
        }

        /// <summary>
        /// Asks the server for a license and falls back to the local dongle when the answer is not
        /// Ok.
        /// </summary>
        private ClientLicenseStatus GetLicenseInfo(bool dongleLicenseNeeded,
                                                   out DongleLicenseDetails info,
                                                   out string statusText)
        {
            info = null;
            LicenseStatus status = LicenseStatus.Ok;
            statusText = "";
            try
            {
                DongleSingleLicenseServer dongleOnServer = null;
                bool checkDongle = false;

                // Without dongleLicenseNeeded nothing is asked and the status is OK.
                if (dongleLicenseNeeded)
                {
                    string dnsname;
                    try
                    {
                        // The host's DNS name goes with the request; an empty name is sent when it
                        // can't be resolved.
                        dnsname = Dns.GetHostEntry(Dns.GetHostName()).HostName;
                    }
                    catch
                    {
                        dnsname = string.Empty;
                    }

                    try
                    {
                        // A failed request counts as a warning, so the dongle is still tried.
                        _channelDiagnostic.AskForLicenseInfo(out status, out statusText, out info, _client, dnsname);
                    }
                    catch (System.Exception exc)
                    {
                        Log.Save(Log.LogType.QUERY_PROT, Log.LogLevel.WARNING, this, "[DataQuery::GetLicenseInfo]", exc.ToString());
                        info = null;
                        status = LicenseStatus.Warning;
                        statusText = "";
                    }

                    if (status != LicenseStatus.Ok)
                    {
                        checkDongle = true;
                    }
                    if (checkDongle)
                    {
                        dongleOnServer = new DongleSingleLicenseServer();

                        // A present dongle gives OK with the dongle message, even after a server
                        // error.
                        if (dongleOnServer.IsDongleOn())
                        {
                            statusText = dongleOnServer.DongleMessage();
                            return ClientLicenseStatus.OK;
                        }
                        else
                        {
                            // Without a dongle a server Error gives NO_LICENSE and any other
                            // non-Ok answer gives OLD_SERVER, so a Warning with no dongle still
                            // passes CheckLicense.
                            if (status == LicenseStatus.Error)
                            {
                                return ClientLicenseStatus.NO_LICENSE;
                            }
                            statusText = dongleOnServer.DongleMessage();
                            return ClientLicenseStatus.OLD_SERVER;
                        }
                    }
                }
                return ClientLicenseStatus.OK;
            }
            catch (System.Exception exc)
            {
                Log.Save(Log.LogType.QUERY_PROT, Log.LogLevel.ERROR, this, "[DataQuery::GetLicenseInfo]", exc.ToString());
                return ClientLicenseStatus.ERROR;
            }
        }

        /// <summary>
        /// Fetches the reference image name of the open order and turns it into a bitmap through
        /// GetBitmap, rotated when turn90_270 is set; null on exception.
        /// </summary>
        public BitmapSource GetOrderReferenceBitmap(bool turn90_270)
        {
            try
            {
                string referenceImage;
                lock (_lockAccessToChannelOrder) referenceImage = _channelOrder.GetReferenceImageName(_orderId, _client);
                return GetBitmap(referenceImage, turn90_270);
            }
            catch (System.Exception exc)
            {
                Log.Save(Log.LogType.QUERY_PROT, Log.LogLevel.ERROR, this, "[DataQuery::GetOrderReferenceBitmap]", exc.ToString());
            }

            return null;
        }

        private void _statusTimer_Tick(object sender, EventArgs e)
        {
            // Runs on the dispatcher thread and holds the main lock during the check, so a tick
            // waits for a running load or save and the other way round.
            bool isConnected = false;
            lock (_lockAccessToDataQuery)
            {
                try
                {
                    isConnected = IsConnected();

                }
                catch (System.Exception exc)
                {
                    Log.Save(Log.LogType.QUERY_PROT, Log.LogLevel.ERROR, this, "[DataQuery::_statusTimer_Tick]", exc.ToString());
                    isConnected = false;
                }
                finally
                {
                    // In finally, so the status is reported even when the check threw.
                    serverConnect(isConnected);
                }
            }
        }

        /// <summary>
        /// Reconnects when any channel is missing and rebuilds all channels when the management
        /// channel is not open. Returns true only when that channel is open and registration succeeds.
        /// </summary>
        private bool IsConnected()
        {
            bool result = false;

            lock (_lockAccessToChannelInstances)
            {
                try
                {
                    // Any missing channel triggers a full Connect with the stored target; the
                    // nested locks are reentrant because the same thread holds them, and Connect
                    // reports its own result to the handlers.
                    if (_channelOrder == null
                        || _channelSummary == null
                        || _channelImage == null
                        || _channelDiagnostic == null
                        || _channelReelAdmin == null
                        || _channelClientManagement == null)
                    {
                        Connect(_name, _ip, _port);
                    }
                    if (_channelClientManagement != null)
                    {
                        if ((_channelClientManagement as ICommunicationObject).State != CommunicationState.Opened)
                        {
                            // A management channel that is not Opened means the server was lost:
                            // it and the other five channels are replaced with new ones from the
                            // existing factories, and the client registers again.
                            _channelOrder = _factoryOrder.CreateChannel();
                            _channelSummary = _factorySummary.CreateChannel();
                            _channelImage = _factoryImage.CreateChannel();
                            _channelDiagnostic = _factoryDiagnostic.CreateChannel();
                            _channelReelAdmin = _factoryReelAdmin.CreateChannel();
                            _channelClientManagement = _factoryClientManagement.CreateChannel();
                            _channelClientManagement.RegisterClient(_client);
                        }
                        // Registration is sent on every tick that finds the channel open, not only
                        // after a rebuild.
                        if ((_channelClientManagement as ICommunicationObject).State == CommunicationState.Opened)
                        {
                            _channelClientManagement.RegisterClient(_client);
                            result = true;
                        }
                    }
                }
                catch (System.Exception exc)
                {
                    Log.Save(Log.LogType.QUERY_PROT, Log.LogLevel.ERROR, this, "[DataQuery::IsConnected]", exc.ToString());

                    // A failed registration drops the management channel (on Mono it stays Opened
                    // on a lost server), so that the next tick connects anew with all six channels.
                    _channelClientManagement = null;
                    result = false;
                }
            }

            return result;
        }


        /// <summary>
        /// Reports each connection change once: on a change the cache is refetched or cleared and
        /// the handlers run; with previous true and a tick false the cache is dropped and false
        /// reported, and a second false tick does nothing.
        /// </summary>
        internal void serverConnect(bool isConnected)
        {
            bool updateNeeded = false;

            lock (_lockAccessToDataQuery)
            {
                // Connect already sets previousConnectStatus, so a reconnect made through
                // IsConnected is not reported twice.
                if (isConnected != previousConnectStatus)
                {
                    previousConnectStatus = isConnected;

                    // Lock order here is main lock, cache lock, then the summary channel lock
                    // inside UpdateCurrentReelSummary.
                    lock (_lockAccessToLastSummaryData)
                    {
                        if (isConnected)
                        {
                            UpdateCurrentReelSummary();
                        }
                        else
                        {
                            _lastCurrentReelSummaryData = null;
                        }
                    }
                    updateNeeded = true;
                }
                if (ConnectStatusChangedEvent != null && updateNeeded)
                {
                    ConnectStatusChangedEvent(isConnected);
                }
            }
        }

        /// <summary>
        /// Get a dictionary of the data fetching information, that have been logged on the 
        /// order server
        /// </summary>
        public Dictionary<string, List<TimeSpan>> GetReelFetchInfos()
        {
            // Null when the diagnostic channel is missing or the call fails.
            try
            {
                if (_channelDiagnostic != null)
                {
                    return _channelDiagnostic.GetReelFetchInfos();
                }
            }
            catch (System.Exception exc)
            {
                Log.Save(Log.LogType.QUERY_PROT, Log.LogLevel.ERROR, this, "[DataQuery::GetReelFetchInfos]", exc.ToString());
            }
            return null;
        }
    }
}
