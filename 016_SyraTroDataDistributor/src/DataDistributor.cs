using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Linq;

using System.Diagnostics;

using SyraTro.Reel;
using SyraTro.Logging;
using SyraTro.HASPDongle;


namespace SyraTro.Data.Distributor
{
    /// <summary>
    /// Holds only static state and methods; everything shared between the WCF service threads, the
    /// two background threads and the console control handler lives in these static fields.
    /// </summary>
    class DataDistributor
    {
        /// <summary>
        /// named according to CTRL signal type
        /// </summary>
        enum CtrlType
        {
            /// <summary>
            /// The numeric values must match the codes Windows passes to a console control handler,
            /// because the native call delivers the raw number and it is cast straight to this
            /// enum.
            /// </summary>
            CTRL_C_EVENT = 0,
            CTRL_BREAK_EVENT = 1,
            CTRL_CLOSE_EVENT = 2,       // Console window's close button clicked
            CTRL_LOGOFF_EVENT = 5,      // User logoff
            CTRL_SHUTDOWN_EVENT = 6     // System shutdown
        };

        /// <summary>
        /// Mehod declaration referencing to system function for hiding the Console window
        /// </summary>
        [DllImport("user32.dll")]
        private static extern bool ShowWindow(System.IntPtr Handle, int showState);

        /// <summary>
        /// Method declaration referencint to system function returning the handle to the console window
        /// </summary>
        [DllImport("kernel32.dll")]
        public static extern IntPtr GetConsoleWindow();

        /// <summary>
        /// Method declaration referencing to system function for final system process
        /// </summary>
        [DllImport("Kernel32")]
        private static extern bool SetConsoleCtrlHandler(EventHandler handler, bool add);
        /// <summary>
        /// Signature of the native handler routine: it receives the signal code and returns true
        /// when the signal counts as handled.
        /// </summary>
        private delegate bool EventHandler(CtrlType sig);   // Delegate type for previous imported method
        /// <summary>
        /// Kept in a static field so the delegate stays reachable for as long as native code holds
        /// a pointer to it; a delegate that was only local could be garbage-collected while still
        /// registered.
        /// </summary>
        static EventHandler exitHandler;                    // Variable of delegate type (register cleanup events)

        /// <summary>
        /// Thread that runs Watchdog; started last in Main.
        /// </summary>
        static Thread _watchdogThread;
        /// <summary>
        /// Thread that runs UpdateReelsInfo, the hourly re-read of all order files.
        /// </summary>
        static Thread _updateReelsInfoThread;

        /// <summary>
        /// Created in Main from DataRootPath; the helpers below dereference it without null checks,
        /// so it must exist before any service or thread starts.
        /// </summary>
        static DataDirAndFileNameManagement _dataPathManager;               // Handling of directory and file access
        /// <summary>
        /// Rooted at ExtProtLocation when one is configured, otherwise at DataRootPath.
        /// </summary>
        static UnlockedProtocolFileManagement _unlockProtFileManager;       // Supports handling of unlocked protocol parts

        /// <summary>
        /// Both background loops run while this is false; Main clears it before either thread
        /// starts.
        /// </summary>
        static bool _terminateThread = false;               // End of thread indication
        /// <summary>
        /// Also serves as the lock object for every read and change of the index, so it must be
        /// created before any lock statement below runs, because locking a null reference throws.
        /// </summary>
        static AvailableData _availableDataList = null;     // List holding summary data on available protocols in the local data root directory (specified via DATA_ROOT)

        /// <summary>
        /// Time of the last full read; UpdateReelsInfo compares it with the current time to decide
        /// when to read again.
        /// </summary>
        static DateTime _updateReelsInfoTimestamp;
        /// <summary>
        /// Arguments are days, hours, minutes and seconds, so this is one hour between full
        /// re-reads.
        /// </summary>
        static TimeSpan _updateInterval = new TimeSpan(0, 1, 0, 0);

        /// <summary>
        /// Created when the type is initialized; Main polls it for the dongle and RemoveClientData
        /// releases per-client licenses through it.
        /// </summary>
        public static DongleMultiLicenseServer LicenseServer = new DongleMultiLicenseServer();

        /// <summary>
        /// 0x100000 is 1,048,576 bytes; once the log file is larger than this, the next line
        /// written replaces the whole file.
        /// </summary>
        const Int64 MAX_LOGFILE_SIZE = 0x100000;            // Size for file to be overwritten (instead of appended)

        public static Dictionary<string, ReelFetchInfo> ReelFetchInfoList = new Dictionary<string, ReelFetchInfo>();

        /// <summary>
        /// Runs on a thread the system creates for the signal, in parallel with the rest of the
        /// process. It tells ClientManagement that the server is going down, and returning true
        /// marks the signal as handled so later handlers in the chain are not called.
        /// </summary>
        static bool ExitHandler(CtrlType sig)
        {
            ConsoleWriteLine("Console window closing, death comes. >>> Received signal " + sig.ToString());
            ClientManagement.ServerShuttingDown();

            return true;
        }

        internal static DataDirAndFileNameManagement DataPathManager { get { return _dataPathManager; } }
        internal static UnlockedProtocolFileManagement UnlockProtFileManager { get { return _unlockProtFileManager; } }
        /// <summary>
        /// The setter replaces the whole dictionary; a lock taken on the old instance does not
        /// exclude code that locks the new one.
        /// </summary>
        internal static AvailableData AvailableDataList { get { return _availableDataList; } set { _availableDataList = value; } }

        static Int64 _dummyVal = 0;
        internal static Int64 DummyVal
        {
            get
            {
                return _dummyVal;
            }
            set
            {
                _dummyVal = value;
                // Each assignment is also written to the log at RELEASE_TRACE.
                WriteMessage(Log.LogLevel.RELEASE_TRACE, string.Format("DummyVal: {0}", value));
            }
        }


        /// <summary>
        /// Check log level and write message text to log file
        /// </summary>
        internal static void WriteMessage(Log.LogLevel theLevel, string text)
        {
            // The timestamp is taken once, so the console line shows when the message was issued
            // rather than when it was written.
            DateTime dt = DateTime.Now;
            // The console echo happens for any level at or below CRITICAL in the enum order, or
            // for every level once the configured logging level is at least DEBUG_TRACE; the
            // Log.Save call after it runs whatever the level.
            if ((theLevel <= Log.LogLevel.CRITICAL) || (Configuration.Logging_Level >= Log.GetLevelFromString(Log.LogLevel.DEBUG_TRACE.ToString())))
            {
                // The milliseconds are padded to three digits, so 7 ms prints as "007" and the
                // lines sort correctly by time.
                ConsoleWriteLine(System.String.Format("-{0}.{1} {2}", dt.ToString("yyyy.MM.dd HH:mm:ss"), dt.Millisecond.ToString("D3"), text));
            }
            Log.Save(Log.LogType.FILE, theLevel, Configuration.AppName, text, "");
        }

        /// <summary>
        /// Unlike WriteMessage there is no level check: the text and the exception message always
        /// reach the console, the second on its own line prefixed with "&gt;&gt;&gt;&gt;", and both
        /// go to Log.Save as a FILEBYEXCEPTIONS entry.
        /// </summary>
        internal static void WriteMessageAndException(Log.LogLevel theLevel, string text, string msgText)
        {
            DateTime dt = DateTime.Now;
            ConsoleWriteLine(System.String.Format("-{0}.{1} {2}", dt.ToString("yyyy.MM.dd HH:mm:ss"), dt.Millisecond.ToString("D3"), text));
            ConsoleWriteLine(System.String.Format(">>>>{0}", msgText));
            Log.Save(Log.LogType.FILEBYEXCEPTIONS, theLevel, Configuration.AppName, text, msgText);
        }

        /// <summary>
        /// Writes each line to the console and also to &lt;Logging_Path&gt;/&lt;AppName&gt;.log,
        /// opening and closing the file for every line. When the logging directory does not exist,
        /// only the console gets the text. Every exception is swallowed, so logging never breaks
        /// the caller, but a line that fails to write is lost without notice.
        /// </summary>
        internal static void ConsoleWriteLine(string text)
        {
            try
            {
                Console.WriteLine(text);

                string logFile = Path.Combine(Configuration.Logging_Path, Configuration.AppName + ".log");
                if (Directory.Exists(Configuration.Logging_Path))
                {
                    if (File.Exists(logFile))
                    {
                        FileInfo fi = new FileInfo(logFile);
                        bool append = true;
                        // The test is strictly greater: a file of exactly 1,048,576 bytes is still
                        // appended to, while one of 1,048,577 bytes is truncated and restarts with
                        // just this line.
                        if (fi.Length > MAX_LOGFILE_SIZE)
                        {
                            append = false;
                        }
                        using (StreamWriter sw = new StreamWriter(logFile, append))
                        {
                            sw.WriteLine(text);
                        }
                        ;
                    }
                    else
                    {
                        // No file yet, so a new one is created holding this line.
                        using (StreamWriter sw = new StreamWriter(logFile, false))
                        {
                            sw.WriteLine(text);
                        }
                        ;
                    }
                }
            }
            catch
            {
            }
        }

        static void Main(string[] args)
        {
            // Sets the process priority class explicitly to Normal, whatever class the process was
            // started with.
            Process.GetCurrentProcess().PriorityClass = ProcessPriorityClass.Normal;

            // Must come before the first ConsoleWriteLine, because the log file name is built from
            // AppName; Logging_Path at this point still holds whatever Configuration had before
            // the file is loaded.
            Configuration.AppName = "DataDistributor";

            ConsoleWriteLine("**********************************************");
            ConsoleWriteLine("* Start of ZALSAVAN's ClientDataDistributor  *");
            ConsoleWriteLine("**********************************************");


            // Register (some kind) of handler for last messages
            exitHandler += new EventHandler(ExitHandler);
            // Registers the handler with Windows so close, logoff and shutdown signals reach
            // ExitHandler.
            SetConsoleCtrlHandler(exitHandler, true);


            try
            {
                string configFileName = string.Empty;
                // The first argument names the configuration file; it is resolved against the
                // entry assembly's location, so "dd.cfg" next to C:\app\dd.exe becomes
                // C:\app\dd.cfg, while an absolute path replaces the base entirely.
                if (args.Length >= 1)
                {
                    configFileName = args[0];
                    Configuration.ConfigFile = new Uri(new Uri(Assembly.GetEntryAssembly().Location), configFileName);

                    // If loading fails, nothing is started; the problem is shown and the process
                    // waits for a key.
                    if (Configuration.LoadConfigFromFile())
                    {
                        // Other config file directives.
                        if (args.Length >= 2)
                        {
                            // Optional positional arguments override values from the file: 2nd
                            // logging path, 3rd data root, 4th external protocol location, 5th
                            // LockIncoming. LockIncoming is read only when exactly five arguments
                            // are given, and bool.Parse throws on anything other than "true" or
                            // "false" (case-insensitive), which ends setup in the outer catch.
                            Configuration.Logging_Path = args[1];
                        }
                        if (args.Length >= 3)
                        {
                            Configuration.DataRootPath = args[2];
                        }
                        if (args.Length >= 4)
                        {
                            Configuration.ExtProtLocation = args[3];
                        }
                        if (args.Length == 5)
                        {
                            Configuration.LockIncoming = bool.Parse(args[4]);
                        }


                        // Now, we can set the window invisible under Visual Studio session environment
                        System.IntPtr Handle = GetConsoleWindow();
                        // The configured value is passed unchanged as the ShowWindow command, so
                        // the config decides whether the console window is hidden, minimized or
                        // shown.
                        ShowWindow(Handle, Configuration.WindowVisibleState);

                        // Path management for protocol data
                        _dataPathManager = new DataDirAndFileNameManagement(Configuration.DataRootPath);
                        // Unlocked protocol files go to the external location when one is given,
                        // otherwise under the same root as the order data.
                        if (Configuration.ExtProtLocation != string.Empty)
                        {
                            _unlockProtFileManager = new UnlockedProtocolFileManagement(Configuration.ExtProtLocation);
                        }
                        else
                        {
                            _unlockProtFileManager = new UnlockedProtocolFileManagement(Configuration.DataRootPath);
                        }

                        ConsoleWriteLine(string.Format("{0}: read config file OK", Configuration.AppName));
                        ConsoleWriteLine(string.Format("Version: {0}", "x.x.x.x"));

                        ConsoleWriteLine(string.Format("Port: {0}", Configuration.Port));
                        ConsoleWriteLine(string.Format("Data Root path: {0}", Configuration.DataRootPath));
                        ConsoleWriteLine(string.Format("Window style on start: {0}", Configuration.WindowVisibleState));
                        if (Configuration.QUABERIAInternal)
                        {
                            ConsoleWriteLine(string.Format("QUABERIAInternal: {0}", Configuration.QUABERIAInternal));
                        }
                        if (Configuration.UriTCJobInfo != "")
                        {
                            ConsoleWriteLine(string.Format("Uri TC Job Info: {0}", Configuration.UriTCJobInfo));
                        }
                        if (Configuration.CustomerReelIdMode != "")
                        {
                            ConsoleWriteLine(string.Format("Customer Reel Id Check Mode: {0}", Configuration.CustomerReelIdMode));
                        }
                        if (Configuration.LockIncoming)
                        {
                            ConsoleWriteLine(string.Format("Lock Incoming: {0}", Configuration.LockIncoming));
                        }
                        if (Configuration.ExtProtLocation != "")
                        {
                            ConsoleWriteLine(string.Format("Ext Protocol Location: {0}", Configuration.ExtProtLocation));
                        }

                        ConsoleWriteLine(string.Format("Logging Level: {0}", Configuration.Logging_Level.ToString()));
                        ConsoleWriteLine(string.Format("Logging Path: {0}", Configuration.Logging_Path));
                        ConsoleWriteLine(string.Format("Logging TimeSpan: {0}", Configuration.Logging_TimeSpan.ToString()));

                        ConsoleWriteLine("**********************************************");


                        // Created before the dongle check and the first read; ReadAllOrderFiles
                        // and every service helper lock this instance.
                        _availableDataList = new AvailableData();

                        // When QUABERIAInternal is set, the dongle is not checked at all.
                        if (!Configuration.QUABERIAInternal)
                        {
                            // Wait for dongle of WaitMax ms
                            bool bDongleInit = false;
                            // Polls every 2000 ms until the dongle answers: after n failed checks
                            // tMax is 2000·n, and the loop stops at n = 30, when tMax reaches
                            // 60000, so at most 30 checks over about one minute. Startup goes on
                            // whether or not the dongle was found; only its message is logged.
                            int tMax = 0;
                            WriteMessage(Log.LogLevel.INFORMATION, "Trying to get license from dongle");
                            do
                            {
                                bDongleInit = LicenseServer.CheckDongle();
                                if (!bDongleInit)
                                {
                                    Thread.Sleep(2000);
                                    tMax += 2000;
                                }
                            } while ((!bDongleInit) && (tMax < 60000));

                            WriteMessage(Log.LogLevel.INFORMATION, LicenseServer.DongleMessage());
                        }

                        WriteMessage(Log.LogLevel.INFORMATION, "Client Data Distributor: Starting initial read of available data");
                        // Runs synchronously before any service is opened, so the first clients to
                        // connect already see a filled index.
                        ReadAllOrderFiles();

                        // Set after the initial read so the first background refresh comes a full
                        // hour later.
                        _updateReelsInfoTimestamp = DateTime.Now;

                        WriteMessage(Log.LogLevel.INFORMATION, "Opening Order Access Channels ");

                        ServiceHost hostOrderAccess = new ServiceHost(typeof(OrderProtocolAccess));        // Service for main application (manipulation of orders)
                        ServiceEndpoint endpoint = hostOrderAccess.Description.Endpoints[0];
                        endpoint.Address = new EndpointAddress(string.Format("net.tcp://localhost:{0}/OrderPortAccess", Configuration.Port));
                        hostOrderAccess.Description.Endpoints[0] = endpoint;
                        hostOrderAccess.Open();
                        WriteMessage(Log.LogLevel.INFORMATION, "   OrderProtocolAccess up");

                        ServiceHost hostSummaryAccess = new ServiceHost(typeof(SummaryAccess));                                     // Service for Summary List retrieval
                        endpoint = hostSummaryAccess.Description.Endpoints[0];
                        endpoint.Address = new EndpointAddress(string.Format("net.tcp://localhost:{0}/SummaryDataAccess", Configuration.Port));
                        hostSummaryAccess.Description.Endpoints[0] = endpoint;
                        hostSummaryAccess.Open();
                        WriteMessage(Log.LogLevel.INFORMATION, "   SummaryAccess up");

                        ServiceHost hostImageAccess = new ServiceHost(typeof(ImageAccess));                                         // Service for Image retrieval
                        endpoint = hostImageAccess.Description.Endpoints[0];
                        endpoint.Address = new EndpointAddress(string.Format("net.tcp://localhost:{0}/ImageDataAccess", Configuration.Port));
                        hostImageAccess.Description.Endpoints[0] = endpoint;
                        hostImageAccess.Open();
                        WriteMessage(Log.LogLevel.INFORMATION, "   ImageAccess up");

                        ServiceHost hostDiagnosticAccess = new ServiceHost(typeof(DiagnosticAccess));                               // Service for diagnostic information (e.g. managed threads)
                        endpoint = hostDiagnosticAccess.Description.Endpoints[0];
                        endpoint.Address = new EndpointAddress(string.Format("net.tcp://localhost:{0}/DiagnosticAccess", Configuration.Port));
                        hostDiagnosticAccess.Description.Endpoints[0] = endpoint;
                        hostDiagnosticAccess.Open();
                        WriteMessage(Log.LogLevel.INFORMATION, "   DiagnosticAccess up");

                        ServiceHost hostOrigReelManagementAccess = new ServiceHost(typeof(OrigReelManagementAccess));                               // Service for locked "original" Reel Management
                        endpoint = hostOrigReelManagementAccess.Description.Endpoints[0];
                        endpoint.Address = new EndpointAddress(string.Format("net.tcp://localhost:{0}/OrigReelManagementAccess", Configuration.Port));
                        hostOrigReelManagementAccess.Description.Endpoints[0] = endpoint;
                        hostOrigReelManagementAccess.Open();
                        WriteMessage(Log.LogLevel.INFORMATION, "   OrigReelManagementAccess up");

                        ServiceHost hostReelAdminAccess = new ServiceHost(typeof(ReelAdminAccess));                               // Service for ReelAdmin
                        endpoint = hostReelAdminAccess.Description.Endpoints[0];
                        endpoint.Address = new EndpointAddress(string.Format("net.tcp://localhost:{0}/ReelAdminAccess", Configuration.Port));
                        hostReelAdminAccess.Description.Endpoints[0] = endpoint;
                        hostReelAdminAccess.Open();
                        WriteMessage(Log.LogLevel.INFORMATION, "   ReelAdminAccess up");

                        ServiceHost hostClientManagementAccess = new ServiceHost(typeof(ClientManagement));                         // Service client creation
                        endpoint = hostClientManagementAccess.Description.Endpoints[0];
                        endpoint.Address = new EndpointAddress(string.Format("net.tcp://localhost:{0}/ClientManagement", Configuration.Port));
                        hostClientManagementAccess.Description.Endpoints[0] = endpoint;
                        hostClientManagementAccess.Open();
                        WriteMessage(Log.LogLevel.INFORMATION, "   ClientManagement up");
                        WriteMessage(Log.LogLevel.INFORMATION, "Opening Order Access Channels completed");

                        // Reset here because both loops test it on entry.
                        _terminateThread = false;
                        // Threads created this way are foreground threads, so the process keeps
                        // running after Main returns for as long as the loops run.
                        _updateReelsInfoThread = new Thread(UpdateReelsInfo);
                        _updateReelsInfoThread.Start();

                        WriteMessage(Log.LogLevel.INFORMATION, "UpdateReelsInfo Background service started");

                        _watchdogThread = new Thread(Watchdog);
                        _watchdogThread.Start();

                        WriteMessage(Log.LogLevel.DEBUG_TRACE, "Start time");
                        WriteMessage(Log.LogLevel.INFORMATION, "Background service for watchdog started");
                    }
                    else
                    {
                        ConsoleWriteLine("**********************************************");
                        ConsoleWriteLine(string.Format("Problem while reading configuration file {0}", Configuration.ConfigFile));
                        Console.ReadKey();
                    }
                }
                else
                {
                    ConsoleWriteLine("Configuration file not found. Press any key to stop.");
                    Console.ReadKey();
                }
            }
            catch (Exception ex)
            {
                // Any exception during setup, such as a bad fifth argument, a missing endpoint or
                // a port already in use, is logged as CRITICAL and the process waits for a key.
                WriteMessageAndException(Log.LogLevel.CRITICAL, "ClientDataDistributor: Error setting up server", ex.Message);
                Console.ReadKey();
            }
        }


        /// <summary>
        /// Asks ClientManagement to test client connections. The sleep sits in finally so that a
        /// failing test still waits 30 s instead of retrying in a tight loop.
        /// </summary>
        private static void Watchdog()
        {
            while (!_terminateThread)
            {
                try
                {
                    ClientManagement.TestClientConnections();
                }
                catch (Exception ex)
                {
                    WriteMessageAndException(Log.LogLevel.ERROR, "Watchdog: problem encountered", ex.Message.ToString());
                }
                finally
                {
                    Thread.Sleep(30000);   // Check every 30s
                }
            }
        }

        /// <summary>
        /// Background thread: check periodically whether available data need be updated.
        /// </summary>
        static void UpdateReelsInfo()
        {
            // Wakes every 2 s and re-reads all order files once more than _updateInterval (one
            // hour) has passed since the last read. The timestamp is set only after
            // ReadAllOrderFiles returns, so if listing the files throws, the exception is
            // discarded silently and the read is tried again 2 s later.
            while (!_terminateThread)
            {
                try
                {
                    if (DateTime.Now - _updateReelsInfoTimestamp > _updateInterval)
                    {
                        ReadAllOrderFiles();
                        _updateReelsInfoTimestamp = DateTime.Now;
                    }
                }
                catch { }
                finally
                {
                    Thread.Sleep(2000);
                }
            }
        }

#region Routines called for Order Data Access 
        /// <summary>
        /// Called when a client exits or disconnects. Its license is released first, and a failure
        /// there is only logged, so the resource locks held by that client are still released and
        /// the result of that release is returned.
        /// </summary>
        internal static bool RemoveClientData(string clientId)
        {
            try
            {
                LicenseServer.ClearLicenseInfoForClient(clientId);
                WriteMessage(Log.LogLevel.INFORMATION, "Removed license data for client " + clientId + " (done at exit / disconnect). Num remaining licenses: " + LicenseServer.NBLicensesRemain.ToString() + ".");
            }
            catch (Exception ex)
            {
                WriteMessageAndException(Log.LogLevel.ERROR, "Problem encountered when removing license info for client " + clientId, ex.ToString());
            }

            return OrderProtocolAccess.RemoveClientRessourceLocks(clientId);
        }

#region Handling of updated Orders lists
        /// <summary>
        /// received list of directories that have been deleted (entire dirs) --> update Order list
        /// </summary>
        /// <param name="dirsDeleted"></param>
        internal static void UpdateDeletedDirs(List<string> dirsDeleted)
        {
            // Holding the lock for the whole method keeps the scan, the removals and the client
            // notification atomic with respect to other index users; the nested lock in
            // DeleteFromAvailableDataList is taken again by the same thread, which Monitor allows.
            lock (_availableDataList)
            {
                // Matching ids are gathered first and removed afterwards, because removing entries
                // from a Dictionary while enumerating it makes the enumeration throw.
                List<string> idsWithPathRemoved = null;

                foreach (string deletedDir in dirsDeleted)
                {
                    // The match is exact string equality on ProtPath, so a deleted directory given
                    // with different casing or a trailing separator matches no entry.
                    foreach (KeyValuePair<string, AvailableOrderReelPathData> dataInfo in _availableDataList)
                    {
                        // note:  compare on basis of "path" - so that when whole data path is removed - the Order File list is properly updated!
                        if (dataInfo.Value.ProtPath == deletedDir)
                        {
                            if (idsWithPathRemoved == null) { idsWithPathRemoved = new List<string>(); }
                            idsWithPathRemoved.Add(dataInfo.Key);
                        }
                    }
                }

                // The list stays null when nothing matched, so an empty input or a directory with
                // no known orders sends no notification; duplicate directories in the input give
                // duplicate ids, and the second removal of an id just returns false.
                if (idsWithPathRemoved != null)
                {
                    foreach (string id in idsWithPathRemoved)
                    {
                        DeleteFromAvailableDataList(id);
                    }
                    SendDeletedOrdersToClients(idsWithPathRemoved);
                }
            }
        }

        /// <summary>
        /// Remove info in available data list for a given Order Id (path id)
        /// </summary>
        /// <param name="orderId">path id</param>
        internal static bool DeleteFromAvailableDataList(string orderId)
        {
            // Returns true only when an entry was actually removed; a null id or an unknown id
            // gives false without touching the index.
            bool res = false;

            if (orderId != null)
            {
                lock (_availableDataList)
                {
                    if (_availableDataList.ContainsKey(orderId))
                    {
                        _availableDataList.Remove(orderId);
                        res = true;
                    }
                }
            }

            return res;
        }

        /// <summary>
        /// Update info in available data list for a given order - update the Reel loadable info (and only that)
        /// </summary>
        internal static bool UpdateAvailableDataListLoadableStatus(string orderId, Dictionary<string, ReelLoadableStatus> reelIdsInvolved)
        {
            // Returns true if at least one reel's Loadable value actually changed. It only updates
            // reels the index already knows, adds nothing, and sends no client notification, so
            // the caller decides from the result whether to notify.
            bool updatedList = false;
            if (reelIdsInvolved != null)
            {
                // An empty map returns false without taking the lock.
                if (reelIdsInvolved.Any())
                {
                    try
                    {
                        lock (_availableDataList)
                        {
                            foreach (KeyValuePair<string, ReelLoadableStatus> dataInverted in reelIdsInvolved)
                            {
                                ReelLoadableStatus reelLoadableStatus = dataInverted.Value;

                                // Check if id is contained in available data list, if affirmative, update specific reel loadable info for that reel
                                if (_availableDataList.ContainsKey(orderId))
                                {
                                    // The reel map is changed in place, so the change is visible
                                    // through the index entry without reassigning it; a null reel
                                    // map or an unknown reel id is skipped.
                                    Dictionary<string, AvailableReelData> availableReelsInThisOrder = AvailableDataList[orderId].GetReels();
                                    if (availableReelsInThisOrder != null)
                                    {
                                        if (availableReelsInThisOrder.ContainsKey(dataInverted.Key))
                                        {
                                            // Writing only on a real difference keeps the return
                                            // value false when every requested status was already
                                            // set.
                                            if (availableReelsInThisOrder[dataInverted.Key].Loadable != reelLoadableStatus)
                                            {
                                                // update reel data to changed loadable status (only)
                                                availableReelsInThisOrder[dataInverted.Key].Loadable = reelLoadableStatus;
                                                updatedList = true;
                                            }
                                        }
                                    }
                                }
                            }


                        }
                    }
                    catch (Exception ex)
                    {
                        // A null orderId makes ContainsKey throw; it ends up here and the method
                        // reports no change.
                        WriteMessageAndException(Log.LogLevel.ERROR, string.Format("Problem encountered when updating reelids list for order {0}", orderId), ex.ToString());
                    }
                }
            }

            return updatedList;
        }

        /// <summary>
        /// Method for access to OrderProtocolInterface from remote location. 
        /// The underlying data is identified by its path
        /// </summary>
        /// <param name="orderIdPath">Path to the protocol underlying the requested data</param>
        internal static string GetOrderIdForPathId(string orderIdPath)
        {
            // Maps a path id to an order id. The path manager call sits outside the try, so its
            // exceptions reach the caller, while any failure inside the locked block returns null.
            string orderId = null;

            // Retrieve file name from directory manager by extracting file name from path
            string orderFile = DataPathManager.GetOrderFileForPathId(orderIdPath);
            WriteMessage(Log.LogLevel.DEBUG_TRACE, "... GetOrderIdForPathId: " + orderFile);

            lock (_availableDataList)
            {
                try
                {
                    // When no file exists at the mapped name, a handle is opened on it, its Id
                    // taken, and the order is saved, closed and then read back into the index by
                    // ReadOrderFileAndUpdate, which also notifies clients; that call locks the
                    // index again on the same thread.
                    if (!File.Exists(orderFile))
                    {
                        // Handle situation where file is seemingly not available. Open it and retrieve it anew. This ensures that at
                        // least the current state is reported, even if the latest updates of the file system event handling are delayed
                        OrderProtocolHandle handle = new OrderProtocolHandle(orderFile, null);
                        orderId = handle.Id;

                        handle.Save();
                        handle.CloseCancelCloseReels();
                        WriteMessage(Log.LogLevel.INFORMATION, "... GetOrderIdForPathId: " + orderFile);

                        ReadOrderFileAndUpdate(orderFile);
                    }
                    else
                    {
                        WriteMessage(Log.LogLevel.INFORMATION, "... GetOrderIdForPathId: order file found but no account update: " + orderFile);
                        // When the file exists, the index is searched linearly for an entry whose
                        // File equals the name exactly; if several match, the last one enumerated
                        // wins, and if none match the result stays null.
                        foreach (KeyValuePair<string, AvailableOrderReelPathData> data in _availableDataList)
                        {
                            if (data.Value.File == orderFile)
                            {
                                orderId = data.Key;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    WriteMessageAndException(Log.LogLevel.ERROR, "Problem encountered when reading order file", ex.ToString());
                    orderId = null;
                }
            }

            return orderId;
        }  

        /// <summary>
        /// Update available reels data for Order + determine updated / added item indication 
        /// </summary>
        /// <param name="handle"></param>
        internal static void UpdateAvailableReelsFromHandle(OrderProtocolHandle handle)
        {
            // Refreshes reel data for an order that is already open, using the machine recorded
            // for its id in the index. The data is read with lockIncoming false, and only an entry
            // that already exists is updated: a new id is not added and clients are not notified
            // here.
            if (handle != null)
            {
                try
                {
                    // Find machine from handle Id
                    string file = GetMachineFromId(handle.Id);

                    // Read updated Order Info ...
                    AvailableOrderReelData availableData = null;
                    // ReadOrderReelInfoFromOrder reports the order id through the out parameter; a
                    // null id or null data leaves the index unchanged.
                    string id = null;
                    availableData = OrderInfo.ReadOrderReelInfoFromOrder(handle, file, false, out id);

                    if (id != null)
                    {
                        if (availableData != null)
                        {
                            // Now make updated information public ...
                            lock (_availableDataList)
                            {
                                if (_availableDataList.ContainsKey(id))
                                {
                                    (_availableDataList[id]).Update(availableData, false);
                                }

                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    WriteMessageAndException(Log.LogLevel.ERROR, "Problem encountered when updating available reels' info from handle, id" + handle.Id, ex.ToString());
                }
            }
        }
        /// <summary>
        /// Returns the order file recorded for an id, or null for a null or unknown id.
        /// </summary>
        internal static string GetOrderFileFromId(string orderId)
        {
            string resFile = null;

            if (orderId != null)
            {
                lock (_availableDataList)
                {
                    if (_availableDataList.ContainsKey(orderId))
                    {
                        resFile = (_availableDataList[orderId]).File;
                    }
                }
            }

            return resFile;
        }

        /// <summary>
        /// Returns the machine recorded for an id, or null for a null or unknown id.
        /// </summary>
        internal static string GetMachineFromId(string orderId)
        {
            string resMachine = null;

            if (orderId != null)
            {
                lock (_availableDataList)
                {
                    if (_availableDataList.ContainsKey(orderId))
                    {
                        resMachine = (_availableDataList[orderId]).Machine;
                    }
                }
            }

            return resMachine;
        }
        #endregion


        #region Entity exchange with client (notification)

        /// <summary>
        /// Wraps a single id in a list for the bulk notification; false marks a change rather than
        /// a deletion.
        /// </summary>
        internal static void SendChangingOrderToClients(string orderId)
        {
            List<string> lista = new List<string>();
            lista.Add(orderId);

           ClientManagement.OrderDataChanged(lista, false);
        }
          
        /// <summary>
        /// Forwards the whole list as one change notification.
        /// </summary>
        internal static void SendChangingOrdersToClients(List<string> orders)
        {
            ClientManagement.OrderDataChanged(orders, false);
        }

        /// <summary>
        /// Single-id form of the deletion notification; true marks the orders as deleted.
        /// </summary>
        internal static void SendDeletedOrderToClients(string orderId)
        {
            List<string> lista = new List<string>();
            lista.Add(orderId);

            ClientManagement.OrderDataChanged(lista, true);
        }

        /// <summary>
        /// Forwards the whole list as one deletion notification.
        /// </summary>
        internal static void SendDeletedOrdersToClients(List<string> orders)
        {
            ClientManagement.OrderDataChanged(orders, true);
        }
        #endregion

#endregion


#region Find file and read information
        /// <summary>
        /// Go through order files and update information about available Reels, no locking for files
        /// </summary>
        internal static void ReadAllOrderFiles()
        {
            // Keys are order file paths and values their data root directories, in the order
            // expected by ReadOrderFileToUpdateAvailableDataList. Bulk reads always pass
            // lockIncoming false, and each file locks the index on its own rather than across the
            // whole loop.
            Dictionary<string, string> orderFiles = DataPathManager.GetAllOrderFilesWithRootDir();
            List<string> idsSomethingChanged = null;
            string idOrder; 
            
            foreach (KeyValuePair<string, string> fileInformation in orderFiles)
            {
                // A non-null id means the file was read and stored, whether or not its content
                // differed, so a periodic refresh reports every readable order as changed.
                idOrder = ReadOrderFileToUpdateAvailableDataList(fileInformation.Key, fileInformation.Value, false);
                if (idOrder != null)
                {
                    if (idsSomethingChanged == null) { idsSomethingChanged = new List<string>(); }
                    idsSomethingChanged.Add(idOrder);
                }
            }
            // All ids go out in a single notification, and none when no file could be read.
            if (idsSomethingChanged != null)
            {
                if (idsSomethingChanged.Any())
                {
                    SendChangingOrdersToClients(idsSomethingChanged);
                }
            }
        }

        /// <summary>
        /// Reads one order file after a file-system change: the root comes from the path manager,
        /// the configured LockIncoming is applied, and clients are told about the order only when
        /// the read stored it.
        /// </summary>
        internal static void ReadOrderFileAndUpdate(string orderProtPath)
        {
            string dataRoot = DataPathManager.GetRootForFile(orderProtPath);

            string id = ReadOrderFileToUpdateAvailableDataList(orderProtPath, dataRoot, Configuration.LockIncoming);
            if (id != null)
            {
                SendChangingOrderToClients(id);
            }
        }

        /// <summary>
        /// Returns the order id when the file was read and stored in the index, otherwise null. A
        /// null file or root, an OrderLock that cannot be obtained, or any exception while reading
        /// all give null; the lock-failure case logs nothing.
        /// </summary>
        private static string ReadOrderFileToUpdateAvailableDataList(string orderFile, string dataRoot, bool lockIncoming)
        {
            string res = null;

            if (orderFile != null)
            {
                if (dataRoot != null)
                {
                    try
                    {
                        OrderLock orderLock = new OrderLock();
                        if (orderLock.LockForFile(orderFile))
                        {
                            AvailableOrderReelData availableData = null;
                            string id = null;
                            bool openedOrderAtCentralLocation = false;
                            OrderProtocolHandle orderHandle = null;

                            try
                            {
                                WriteMessage(Log.LogLevel.DEBUG_TRACE, "ReadOrderFileToUpdateAvailableDataList ..." + orderFile + ")");
                                // GetOrOpenOrder reuses a handle that is already open centrally
                                // when there is one and reports that through the out flag.
                                orderHandle = OrderProtocolAccess.GetOrOpenOrder(orderFile, out openedOrderAtCentralLocation);
                                string machine = DataPathManager.GetMachineIdFromOrderProtFile(orderFile);
                                orderHandle.GetProductionLen();
                                availableData = OrderInfo.ReadOrderReelInfoFromOrder(orderHandle, machine, lockIncoming, out id);
                                WriteMessage(Log.LogLevel.DEBUG_TRACE, "ReadOrderFileToUpdateAvailableDataList: done reading file");

                                // Now make the information available for external retrieval ...
                                if ((id != null) && (availableData != null))
                                {
                                    lock (_availableDataList)
                                    {
                                        if(_availableDataList.ContainsKey(id))
                                        {
                                            // An existing entry is updated in place with the new
                                            // reel data, path, root, machine and the lockIncoming
                                            // flag; a new id gets a fresh entry holding the reel
                                            // data, path, root and machine.
                                            _availableDataList[id].Update(availableData, orderFile, dataRoot, machine, lockIncoming);
                                        }
                                        else
                                        {
                                            _availableDataList.Add(id, new AvailableOrderReelPathData(availableData, orderFile, dataRoot, machine));
                                        }
                                        res = id;
                                    }
                                }

                            }
                            catch (Exception ex)
                            {
                                WriteMessageAndException(Log.LogLevel.ERROR, string.Format("Problem encountered when reading order file:\n{0}\n", orderFile), ex.ToString());
                                res = null;
                            }
                            finally
                            {
                                // Only a handle opened by this method is closed here; a centrally
                                // opened handle is left open for its owner.
                                if (!openedOrderAtCentralLocation && orderHandle != null)
                                {
                                    orderHandle.CloseCancelCloseReels();
                                }

                                // The order lock is released in finally, so it is freed even when
                                // reading fails.
                                orderLock.Unlock();
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        WriteMessageAndException(Log.LogLevel.ERROR, string.Format("Problem encountered when reading order file:\n{0}\n", orderFile), ex.ToString());
                        res = null;
                    }
                }
            }

            return res;
        }
#endregion

    }
}
