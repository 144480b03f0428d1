/*
 * Hosts the archiver as a console process. Main loads the configuration from a path resolved
 * against the entry assembly, opens the configuration service host and creates three data-server
 * access objects that share one connection-status handler. It then builds the FSM over those
 * objects and starts a polling thread. The status handler keeps a counter that is changed with
 * Interlocked. It sends RscOpen to the FSM when all three objects are connected, and RscClose on
 * every disconnect. RestartFSM only sets a flag under a lock, so the FSM restart runs on the
 * polling thread. Logging helpers stamp each message, echo it to the console and to a size-capped
 * log file, and hand it to Log.Save.
 */
using SyraTro.Logging;

using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.Threading;

namespace SyraTro.Data.Archiver
{
    internal class DataArchiver
    {
        /// <summary>
        /// Runs MyThreadMethod. It is a foreground thread, so it keeps the process alive after Main
        /// returns.
        /// </summary>
        private static Thread _mySampleThread;
        /// <summary>
        /// Loop condition of MyThreadMethod; it is cleared before the thread starts.
        /// </summary>
        private static bool _terminateThread = false;

        /// <summary>
        /// Created and opened by OpenAllSvrPorts and closed by CloseAllSvrPorts; it stays null
        /// until OpenAllSvrPorts runs.
        /// </summary>
        private static ServiceHost? archiveService;

        private static ReelAdminDataServerAccess? dataServerAccess;
        private static SummaryDataServerAccess? summaryServerAccess;
        private static OrderDataServerAccess? orderProtocolServerAccess;
        /// <summary>
        /// Number of access objects currently reporting connected; it runs from 0 up to
        /// maxConnection.
        /// </summary>
        private static int connectCnt;
        /// <summary>
        /// Matches the three access objects created in Main, each of which reports through the same
        /// handler.
        /// </summary>
        private const int maxConnection = 3;

        /// <summary>
        /// Guards _restart, which RestartFSM sets and the polling thread reads and clears.
        /// </summary>
        static private object _restartLock = new object();
        static private bool _restart = false;

        private static FSM? fsm;

        /// <summary>
        /// Equal to 1024 * 1024 bytes; an existing log file larger than this is overwritten instead
        /// of appended.
        /// </summary>
        private const long MAX_LOGFILE_SIZE = 1048576;

        private static long _dummyVal = 0;

        [DllImport("user32.dll", EntryPoint = "ShowWindow")]
        private static extern int ShowWindow(IntPtr Handle, int showState);

        [DllImport("kernel32.dll", EntryPoint = "GetConsoleWindow")]
        public static extern IntPtr GetConsoleWindow();

        [DllImport("Kernel32", EntryPoint = "SetConsoleCtrlHandler")]
        private static extern bool SetConsoleCtrlHandler(EventHandler handler, bool add);

        /// <summary>
        /// Every assignment also logs a WARNING that includes the new value.
        /// </summary>
        internal static long DummyVal
        {
            get { return _dummyVal; }
            set { _dummyVal = value; WriteMessage(Log.LogLevel.WARNING, String.Format("Non critical function placeholder. Value = {0}.", value)); }
        }

        /// <summary>
        /// The prefix is the date and time plus a three-digit millisecond field, giving for example
        /// "... 14:05:09.007 text". The same stamped text goes to the console, the log file and
        /// Log.Save as an INFO entry at the given level.
        /// </summary>
        internal static void WriteMessage(Log.LogLevel theLevel, String text)
        {
            String formText = String.Format("{0}.{1} {2}", 
                                            DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss"), 
                                            DateTime.Now.Millisecond.ToString("000"), 
                                            text);
            ConsoleWriteLine(formText);
            Log.Save(Log.LogType.INFO, theLevel, Configuration.AppName, formText, "");
        }

        /// <summary>
        /// The console and log file get the stamped text and then an indented line holding the
        /// exception text. Log.Save gets an ERROR entry at IMPORTANT level, with the exception text
        /// in its own field.
        /// </summary>
        internal static void WriteExceptionMessage(String text, String msgText)
        {
            String formText = String.Format("{0}.{1} {2}", DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss"), DateTime.Now.Millisecond.ToString("000"), text);
            ConsoleWriteLine(formText);
            ConsoleWriteLine(String.Format("   Exception Message = '{0}'", msgText));
            Log.Save(Log.LogType.ERROR, Log.LogLevel.IMPORTANT, Configuration.AppName, formText, msgText);
        }

        /// <summary>
        /// Writes one line to the console and to "&lt;Logging_Path&gt;\&lt;AppName&gt;.log".
        /// Nothing is written to disk when the logging folder does not exist; a missing file is
        /// created.
        /// </summary>
        internal static void ConsoleWriteLine(String text)
        {
            // All failures, including a console write failure, are swallowed, so the logging
            // helpers never throw to their callers.
            try
            {
                Console.WriteLine(text);

                // Also write to log file
                bool append = false;
                String logfilePath = Path.Combine(Configuration.Logging_Path, Configuration.AppName + ".log");
                if (Directory.Exists(Configuration.Logging_Path))
                {
                    if (File.Exists(logfilePath))
                    {
                        FileInfo MyFile = new FileInfo(logfilePath);
                        if (MyFile != null)
                        {
                            append = true;

                            // Don't go past 1 meg
                            if (MyFile.Length > MAX_LOGFILE_SIZE)
                            {
                                append = false;
                            }
                            using(StreamWriter sw = new StreamWriter(logfilePath, append))
                            {
                                sw.WriteLine(text);
                            }
                        }
                    }
                    else
                    {
                        using (StreamWriter sw = new StreamWriter(logfilePath, false))
                        {
                            sw.WriteLine(text);
                        }
                    }
                }

            }
            catch
            {
                // Do nothing. Don't care how the write failed
            }
        }

        /// <summary>
        /// Main returns once startup is done; the process keeps running through the foreground
        /// polling thread.
        /// </summary>
        static void Main(string[] args)
        {

            Configuration.AppName = "DataDistArchiver";         // Used for logging

            // Set this application to have a high priority
            Process Proc = Process.GetCurrentProcess();
            Proc.PriorityClass = ProcessPriorityClass.AboveNormal;

            // Ctrl+C sends STOP to the FSM via CancelKeyPress.
            Console.CancelKeyPress += CancelKeyPress;

            try
            {
                // Exactly one argument is accepted; any other count is logged and the program
                // waits for a key.
                if (args.Length == 1)
                {
                    string sConfigPath = args[0];       // The one and only argument should be the path to the configuration file
                    ConsoleWriteLine(".............................................");
                    ConsoleWriteLine("Load configuration file....");
                    ConsoleWriteLine(".............................................");

                    // A relative argument is resolved against the executable's location. For
                    // example, "..\conf.xml" next to C:\App\bin\X.dll gives C:\App\conf.xml; an
                    // absolute path stays as it is.
                    Uri currLocalDLL = new Uri(Assembly.GetEntryAssembly().Location);
                    Uri configurationLoc = new Uri(currLocalDLL, sConfigPath);

                    string testConfigPath = configurationLoc.LocalPath;
                    Configuration.ConfigFilePath = testConfigPath;
                    Configuration.ConfigFile = testConfigPath;

                    // On failure no host, access object or thread is started.
                    if (Configuration.LoadConfigFromFile())
                    {
                        IntPtr IpHwnd = GetConsoleWindow();
                        // The console window is shown or hidden according to the configured state.
                        ShowWindow(IpHwnd, Configuration.WindowVisibleState);

                        ConsoleWriteLine(String.Format("{0} is IDLE VIEW", Configuration.AppName));
                        ConsoleWriteLine(String.Format("   Source location        = '{0}'", Configuration.Src_Path));
                        ConsoleWriteLine(String.Format("   Destination location   = '{0}'", Configuration.Dst_Path));
                        ConsoleWriteLine(String.Format("   Logging level          = {0}", Configuration.Logging_Level.ToString()));
                        ConsoleWriteLine(String.Format("   Logging path           = '{0}'", Configuration.Logging_Path));
                        ConsoleWriteLine(String.Format("   Logging time span      = {0}", Configuration.Logging_TimeSpan.ToString()));

                        ConsoleWriteLine(".............................................");

                        // Log it
                        WriteMessage(Log.LogLevel.IMPORTANT, "CONFIGURATION LOADED");

                        // Run the Archiver WCF service
                        ServiceHost cfgServiceHost = new ServiceHost(typeof(ArchiveConfig));

                        // Modify to use the port specific in the configuration
                        var endPointConfig = cfgServiceHost.Description.Endpoints[0];
                        // Endpoint 0 must exist in the application config, otherwise indexing
                        // throws and Main falls into its catch. The same port setting is also used
                        // by OpenAllSvrPorts, under another path.
                        endPointConfig.Address = new EndpointAddress(String.Format(Binds.GetIndividualStreamBindingUri, Configuration.SvrPort) + nameof(ArchiveConfig));
                        cfgServiceHost.Description.Endpoints[0] = endPointConfig;

                        // Opening binds the configured port; if this throws, nothing after it
                        // starts and the catch logs the error.
                        cfgServiceHost.Open();

                        // Log it
                        WriteMessage(Log.LogLevel.VERBOSE, "Server thread created");

                        // Reset before the access objects exist, so their first status reports
                        // count up from zero.
                        connectCnt = 0;
                        // All three access objects target the same IP and port but are separate
                        // clients.
                        dataServerAccess = new ReelAdminDataServerAccess(Configuration.IP, Configuration.Port);
                        dataServerAccess.ConnectStatusChangedEvent += DataServer_ConnectStatusChangedEvent;

                        summaryServerAccess = new SummaryDataServerAccess(Configuration.IP, Configuration.Port);
                        summaryServerAccess.ConnectStatusChangedEvent += DataServer_ConnectStatusChangedEvent;

                        orderProtocolServerAccess = new OrderDataServerAccess(Configuration.IP, Configuration.Port);
                        orderProtocolServerAccess.ConnectStatusChangedEvent += DataServer_ConnectStatusChangedEvent;

                        // The FSM receives the three access objects through which it works with
                        // the data server.
                        fsm = new FSM(ref summaryServerAccess, ref orderProtocolServerAccess, ref dataServerAccess);
                        fsm.Init();

                        _terminateThread = false;
                        _mySampleThread = new Thread(MyThreadMethod);
                        _mySampleThread.Start();

                        // Log it
                        WriteMessage(Log.LogLevel.VERBOSE, "FSM is running");

                    }
                    else
                    {
                        ConsoleWriteLine(".............................................");
                        ConsoleWriteLine(String.Format("DataDistArchiver unable to load configuration file from '{0}'. Terminating...", Configuration.ConfigFile));
                        // Keeps the console open until a key is pressed, so the message can be
                        // read.
                        Console.ReadKey();
                    }
                }
                else
                {
                    WriteMessage(Log.LogLevel.IMPORTANT, "Command line argument does not include a configuration file");
                    Console.ReadKey();
                }
            }
            catch (Exception ex)
            {
                // Catches any startup failure, including a missing endpoint 0 or a host that fails
                // to open.
                WriteExceptionMessage("Main Thread exception", ex.Message);
                Console.ReadKey();
            }
        }

        /// <summary>
        /// Sends STOP to the FSM if it exists. e.Cancel is left false, so the process still ends
        /// after this handler returns.
        /// </summary>
        private static void CancelKeyPress(object? sender, ConsoleCancelEventArgs e)
        {
            // Log it
            WriteMessage(Log.LogLevel.DEBUG, "CTRL+C was received");
            if (fsm != null)
            {
                fsm.ProcessEvent(FSM.Events.STOP);
            }
        }

        /// <summary>
        /// Reads and clears the flag in one locked step, so several RestartFSM calls between polls
        /// collapse into one Restart.
        /// </summary>
        private static void MyThreadMethod()
        {
            while (!_terminateThread)
            {
                try
                {
                    bool restart;
                    lock(_restartLock)
                    {
                        restart = _restart;
                        _restart = false;
                    }
                    if (restart)
                    {
                        fsm.Restart();
                    }
                }

                catch(Exception ex)
                {
                    // The full exception text is logged and the loop keeps going.
                    WriteExceptionMessage("MyThreadMethod", ex.ToString());
                }
                finally
                {
                    // In finally, so the loop waits one second even after an exception and cannot
                    // spin.
                    Thread.Sleep(1000);
                }
            }
        }

        // This routine counts the number of open ports and resumes the operation of the system if 
        // all the ports are open.
        private static void DataServer_ConnectStatusChangedEvent(bool connected)
        {
            int cnt;
            WriteMessage(Log.LogLevel.VERBOSE, "DataServer_ConnectStatusChangedEvent. connected=" + connected.ToString() + ". Call fsm.");
            // For example, a count going from 2 to 3 sends RscOpen, while a disconnect taking it
            // from 3 to 2 sends RscClose.
            if (connected)
            {
                // The counter is changed atomically since callbacks come from separate
                // timers.
                cnt = Interlocked.Increment(ref connectCnt);
            }
            else
            {
                cnt = Interlocked.Decrement(ref connectCnt);
            }

            if(!connected)
            {
                // Sent on every disconnect, whatever the count is.
                fsm.ProcessEvent(FSM.Events.RscClose);
            }

            // If all the ports are open then wake up the fsm and resume operation
            // else, the system has to stay in a paused state
            else
            {
                // Only the exact transition to maxConnection sends RscOpen; connects below it only
                // raise the count.
                if(cnt == maxConnection)
                {
                    fsm.ProcessEvent(FSM.Events.RscOpen);
                }
            }
        }

        /// <summary>
        /// Reads the same counter that the status handler updates.
        /// </summary>
        public static bool CheckAllPortsOpen()
        {
            return connectCnt == maxConnection;
        }

        /// <summary>
        /// Does not restart directly; the polling thread calls fsm.Restart within about a second.
        /// </summary>
        public static void RestartFSM()
        {
            lock (_restartLock)
            {
                _restart = true;
            }
        }

        /// <summary>
        /// Uses the same SvrPort as the configuration host but a path ending in ArchiveAccess.
        /// Errors are logged and not rethrown, so callers cannot tell whether the host opened.
        /// </summary>
        public static void OpenAllSvrPorts()
        {
            try
            {
                archiveService = new ServiceHost(typeof(ArchiveAccess));
                var endPointAccess = archiveService.Description.Endpoints[0];
                endPointAccess.Address = new EndpointAddress(String.Format(Binds.GetIndividualStreamBindingUri, Configuration.SvrPort) + nameof(ArchiveAccess));
                archiveService.Description.Endpoints[0] = endPointAccess;

                archiveService.Open();

                // Log it
                WriteMessage(Log.LogLevel.VERBOSE, "Server thread created");
            }

            catch (Exception ex)
            {
                WriteExceptionMessage("Open all serv1er ports caught unhandled exception", ex.Message);
            }
        }

        /// <summary>
        /// Does nothing until OpenAllSvrPorts has created the host.
        /// </summary>
        public static void CloseAllSvrPorts()
        {
            if(archiveService != null)
            {
                // Log it
                WriteMessage(Log.LogLevel.VERBOSE, "Closing Archiver server ports");
                archiveService.Close();
                WriteMessage(Log.LogLevel.VERBOSE, "All Archiver server ports are closed");
            }

        }

        /// <summary>
        /// Forwards to the FSM and returns its result unchanged.
        /// </summary>
        public static bool MoveDataDistOrder(int tokken, string orderId,
                                            bool delete)
        {
            return fsm.MoveDataDistOrder(tokken, orderId, delete);
        }

        /// <summary>
        /// Forwards to the FSM and returns its result unchanged.
        /// </summary>
        public static bool MoveArchivedOrder(int tokken, string dbPath, int dbOrderId,
                                              bool delete)
        {
            return fsm.MoveArchivedOrder(tokken, dbPath, dbOrderId, delete);
        }
    }
}
