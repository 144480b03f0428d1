/*
 * Runs as a console program that loads the configuration file named on the command line, connects
 * to a reel data server through ReelManagerDataQuery, and checks the configured ID modes against
 * the list the server returns. If the checks pass, it starts a thread that repeatedly asks the
 * server to insert all available reels for the configured machine. Main keeps retrying the
 * connection every Configuration.Interval seconds until IsConnected reports true. Only after that
 * does it read the server's ID modes into availableIdModes, which isIdModeValid depends on. The
 * static dataQuery proxy is shared by Main and the lookup thread. Every message goes to the
 * console, to a size-capped application log file and to the Log facility.
 */
using System;
using System.Linq;
using System.Threading;

using Log = SyraTro.Logging.Log;
using SyraTro.Reel;
using System.Runtime.InteropServices;
using System.IO;
using System.Diagnostics;

namespace SyraTro.Data.ReelManager
{
    class OrigReelManager
    {
        /// <summary>
        /// Set only by Main and then used by the lookup thread, which stops if this is still null.
        /// </summary>
        static ReelManagerDataQuery dataQuery;
        /// <summary>
        /// Null until Main asks the server for it; while null, isIdModeValid rejects any non-empty
        /// mode.
        /// </summary>
        static string[] availableIdModes;
        static Thread availableReelLookupThread;
        /// <summary>
        /// The shown code only ever sets this to false, so the lookup loop ends only when dataQuery
        /// is null or the process stops.
        /// </summary>
        static bool terminateThread;
        /// <summary>
        /// Once the log file grows past this many bytes, ConsoleWriteLine starts it over instead of
        /// appending.
        /// </summary>
        const long MAX_LOGFILE_SIZE = 1048576L;             // 1 Mbyte logfile maximum

        /// <summary>
        /// Called by Main with Configuration.WindowVisibleState to show or hide the console window.
        /// </summary>
        [DllImport("user32.dll")]
        private static extern bool ShowWindow(IntPtr Handle, int showState);

        [DllImport("kernel32.dll")]
        public static extern IntPtr GetConsoleWindow();

        /// <summary>
        /// Prefixes text with the local time as "MM/dd/yyyy hh:mm:ss", then a colon and the
        /// three-digit millisecond. hh is a 12-hour clock with no AM/PM marker. The line is then
        /// written to the console, the log file and Log with an empty detail.
        /// </summary>
        internal static void WriteMessage(Log.LogLevel theLevel, string text)
        {
            DateTime dt = DateTime.Now;

            string messageString = string.Format("{0}:{1}, {2}", dt.ToString("MM/dd/yyyy hh:mm:ss"), dt.Millisecond.ToString("000"), text);
            ConsoleWriteLine(messageString);
            Log.Save(Log.LogType.FILE, theLevel, Configuration.AppName, messageString, "");       
        }

        /// <summary>
        /// Uses the same timestamp prefix, but puts the detail on its own indented console line and
        /// saves it as the detail of a SEVERE log entry.
        /// </summary>
        internal static void WriteExceptionMessage(string text, string msgText)
        {
            DateTime dt = DateTime.Now;

            string messageString = string.Format("{0}:{1}, {2}", dt.ToString("MM/dd/yyyy hh:mm:ss"), dt.Millisecond.ToString("000"), text);
            ConsoleWriteLine(messageString);
            ConsoleWriteLine(string.Format("     Detail: {0}", msgText));

            Log.Save(Log.LogType.FILE, Log.LogLevel.SEVERE, Configuration.AppName, messageString, msgText);
        }

        /// <summary>
        /// Writes to the console and to &lt;Logging_Path&gt;/&lt;AppName&gt;.log, but only if the
        /// log directory already exists. Every exception is swallowed, so a logging failure never
        /// stops the caller.
        /// </summary>
        internal static void ConsoleWriteLine(string text)
        {
            try
            {
                Console.WriteLine(text);
                string logPath = Path.Combine(Configuration.Logging_Path, Configuration.AppName + ".log");
                if (Directory.Exists(Configuration.Logging_Path))
                {
                    if (System.IO.File.Exists(logPath))
                    {
                        FileInfo fileInfo = new FileInfo(logPath);

                        bool append = true;

                        // A StreamWriter opened with append false truncates the file. For example,
                        // a 1,048,577-byte file is replaced by just the new line.
                        if (fileInfo.Length > MAX_LOGFILE_SIZE)
                        {
                            append = false;
                        }

                        using (StreamWriter logWriter = new StreamWriter(logPath, append))
                        {
                            logWriter.WriteLine(text);
                        }
                    }
                    else
                    {
                        // try to create the file
                        using (StreamWriter logWriter = new StreamWriter(logPath, false))
                        {
                            logWriter.WriteLine(text);
                        }
                    }
                }                
            }
            catch
            {

            }
        }

        /// <summary>
        /// args[0] is the configuration file path and args[1] an optional log directory. Main
        /// returns after starting the lookup thread, which is a foreground thread by default and so
        /// keeps the process running.
        /// </summary>
        static void Main(string[] args)
        {
            Configuration.AppName = "OrigReelManager";

            Process.GetCurrentProcess().PriorityClass = ProcessPriorityClass.High;

            ConsoleWriteLine("---------------------------------");
            ConsoleWriteLine("Starting " + Configuration.AppName);
            ConsoleWriteLine("---------------------------------");

            availableIdModes = null;

            if (args.Length >= 1)
            {
                string configFilePath = args[0];
                // The argument is resolved against the executable's location. A relative name like
                // "cfg.xml" therefore points next to the executable, and an absolute path is used
                // as given.
                Configuration.ConfigFile = new Uri(new Uri(System.Reflection.Assembly.GetEntryAssembly().Location),configFilePath);

                if (Configuration.LoadConfigFromFile())
                {
                    IntPtr hWnd;
                    hWnd = GetConsoleWindow();
                    ShowWindow(hWnd, Configuration.WindowVisibleState);

                    if (args.Length >= 2)
                    {
                        // Applied after the configuration is loaded, so it replaces the configured
                        // path. The banner lines written before this point went to the configured
                        // directory.
                        Configuration.Logging_Path = args[1];   // override the log file storage location
                    }

                    ConsoleWriteLine(string.Format("Application:                {0}", Configuration.AppName));
                    ConsoleWriteLine(string.Format("IP Addr:                    {0}", Configuration.IP));
                    ConsoleWriteLine(string.Format("Port:                       {0}", Configuration.Port.ToString()));
                    ConsoleWriteLine(string.Format("Machine Id:                 {0}", Configuration.MachineId));
                    ConsoleWriteLine(string.Format("Apply Cut Pattern:          {0}", Configuration.ApplyCutPattern.ToString()));
                    ConsoleWriteLine(string.Format("Base ID Mode:               {0}", Configuration.BaseIdMode));
                    ConsoleWriteLine(string.Format("Cut ID Mode:                {0}", Configuration.CutIdMode));
                    ConsoleWriteLine(string.Format("Reel Poll Interval:         {0}", Configuration.Interval.ToString()));
                    ConsoleWriteLine(string.Format("Log Level:                  {0}", Configuration.Logging_Level.ToString()));
                    ConsoleWriteLine(string.Format("Log Path:                   {0}", Configuration.Logging_Path));
                    ConsoleWriteLine(string.Format("Log Time Span:              {0}", Configuration.Logging_TimeSpan.ToString()));
                    ConsoleWriteLine("---------------------------------");
                }
                else
                {
                    ConsoleWriteLine("--------------------------------------------------------------");
                    ConsoleWriteLine(string.Format("Unable to read configuration file parameters {0}", Configuration.ConfigFile));
                    // Waits for a key so the message can be read before the console closes; the
                    // same pattern is used on each abort path.
                    Console.ReadKey();
                    return;
                }
            }
            else
            {
                WriteMessage(Log.LogLevel.CRITICAL, "ERROR - no parameters on command line. processing aborted.");
                Console.ReadKey();
                return;
            }

            // create the query proxy object
            dataQuery = null;

            bool dataServerConnected = false;

            // The proxy object is created once and reused on later passes. Exceptions are logged
            // and the loop tries again, so Main never gets past here while the server stays
            // unreachable.
            while (!dataServerConnected)
            {
                try
                {
                    System.Net.ServicePointManager.DefaultConnectionLimit = 10;

                    if (dataQuery == null)
                    {
                        // data proxy not connected, attempt connection
                        dataQuery = new ReelManagerDataQuery(Configuration.IP, Configuration.Port);
                        dataQuery.ConnectStatusChangedEvent += DataServer_ConnectStatusChangedEvent;
                    }

                    // Connect's return value is ignored; IsConnected asks the server again.
                    dataQuery.Connect();

                    if (dataQuery.IsConnected())
                    {
                        dataServerConnected = true;
                    }
                    else
                    {
                        WriteMessage(Log.LogLevel.WARNING, "data server is unavailable.");
                    }
                }
                catch (Exception e)
                {
                    WriteMessage(Log.LogLevel.SEVERE, "While attempting to connect to the data server an UNKNOWN error occurred was detected. error message: '" + e.Message + "' Is the Data Server running?");
                }
                finally
                {
                    if (!dataServerConnected)
                    {
                        // Interval is in seconds; for example, 30 gives a 30,000 ms pause.
                        Thread.Sleep(Configuration.Interval * 1000);
                    }
                }
            }

            try
            {
                // Must follow a successful connection, because isIdModeValid compares against this
                // array.
                availableIdModes = dataQuery.GetAvailableIdModeDesc();
                // test basic and test paper id modes
                string idErrors;

                // The && stops early. If the base mode fails, idErrors holds its message;
                // otherwise it holds the cut mode's result.
                if (!(isIdModeValid(Configuration.BaseIdMode, out idErrors) && isIdModeValid(Configuration.CutIdMode, out idErrors)))
                {
                    WriteMessage(Log.LogLevel.CRITICAL, $"Terminating process. One or more ID Modes in the config file are invalid. Please fix the ID Modes and try again. Details are in the log file. Invalid ID Modes: '{idErrors}'");
                    Console.ReadKey();
                    return;
                }
            }
            catch (Exception ex)
            {
                WriteExceptionMessage("Dataserver communication failure. Terminating process", ex.ToString());
                Console.ReadKey();
                return;
            }

            // terminateThread is cleared before Start so the loop's first check sees false.
            availableReelLookupThread = new Thread(availableReelLookup);
            terminateThread = false;
            availableReelLookupThread.Start();
            
            WriteMessage(Log.LogLevel.INFO, "started.");
        }

        /// <summary>
        /// Connect raises this on every call, not only when the state actually changes.
        /// </summary>
        static void DataServer_ConnectStatusChangedEvent(bool connected)
        {
            WriteMessage(Log.LogLevel.INFO, "The data server is " + connected.ToString() + ".");
        }


        /// <summary>
        /// Each pass reconnects if needed, asks the server to insert all available reels, then
        /// sleeps Interval seconds. An exception only logs its message, and the next pass tries
        /// again with a fresh Connect.
        /// </summary>
        static void availableReelLookup()
        {
            while (!terminateThread)
            {
                WriteMessage(Log.LogLevel.INFO, "*** checking for new'available'... ***");

                if (dataQuery != null)
                    try
                    {
                        // ensure that the dataserver is still connected

                        if (!dataQuery.IsConnected())
                        {
                            dataQuery.Connect();
                        }

                        if (dataQuery.IsConnected())
                        {
                            WriteMessage(Log.LogLevel.INFO, "Calling InsertAllAvailableReels...");

                            CustomerReelIdModeData baseCustomerIdMode = null;

                            // An empty or missing base mode is sent as null rather than as a
                            // CustomerReelIdModeData.
                            if ((Configuration.BaseIdMode != null) && (Configuration.BaseIdMode != ""))
                                baseCustomerIdMode = new CustomerReelIdModeData(Configuration.BaseIdMode);

                            dataQuery.InsertAllAvailableReels(Configuration.MachineId, baseCustomerIdMode, Configuration.ApplyCutPattern, Configuration.CutIdMode);

                            WriteMessage(Log.LogLevel.INFO, "InsertAllAvailableReels finished.");
                        }
                        else
                        {
                            WriteMessage(Log.LogLevel.INFO, "PROXY IS: Not Connected.");
                        }
                    }
                    catch (Exception ex)
                    {
                        WriteExceptionMessage("Data Server Communication Failure. Reconnecting...", ex.Message);
                    }
                else
                {
                    WriteMessage(Log.LogLevel.SEVERE, "The datasever proxy object is not active. DataQuery is null.");
                    break;
                }

                Thread.Sleep(Configuration.Interval * 1000);
            }
        }

        /// <summary>
        /// A null or empty mode counts as valid, meaning "not configured". Any other mode must
        /// exactly match, case-sensitively, one of the server's descriptions. messageString is
        /// empty unless the result is false.
        /// </summary>
        static bool isIdModeValid(string idModeDesc, out string messageString)
        {
            messageString = "";

            if ((idModeDesc != null) && (idModeDesc != ""))
            {
                if ((availableIdModes == null) || (!availableIdModes.Contains(idModeDesc)))
                {
                    messageString = $"The ID Mode '{idModeDesc}' is not known to the Data Server. Please fix the enrtry in the configuration file. The valid modes are: '";

                    if (availableIdModes != null)
                    {
                        messageString += "':";

                        foreach (string mode in availableIdModes)
                        {
                            messageString += $" '{mode}";
                        }
                    }

                    return false;
                }
            }

            return true;
        }
    }
}
