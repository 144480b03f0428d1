/*
 * Console entry point that loads the configuration named on the command line, prints the settings,
 * creates the LanladorInterface and then waits for console input. Console output goes through
 * ConsoleWriteLine, which also copies each line into a text file in the logging folder.
 * WriteMessage and WriteExceptionMessage add a timestamp and pass the same text to Log.Save. Until
 * the configuration is loaded Logging_Path is unset, so the banner lines reach only the console.
 */
using SyraTro.Logging;
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;


namespace SyraTro.SrbDataAccess
{
    class SrbDataAccessStandAlone
    {
        /// <summary>
        /// Size limit for the copied text log: 1 &lt;&lt; 20 = 1,048,576 bytes (1 MiB).
        /// </summary>
        private const Int64 MAX_LOGFILE_SIZE = (1L << 20);

        /// <summary>
        /// Win32 ShowWindow; the second argument is the show command applied to the window handle.
        /// </summary>
        [DllImport("User32.dll")]
        private static extern Boolean ShowWindow(System.IntPtr Handle, Int32 showState);

        [DllImport("kernel32.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern IntPtr GetConsoleWindow();

        /// <summary>
        /// Prefixes the text with the local time as HH:mm:ss.fff, e.g. "14:03:07.045: text", writes
        /// it to the console and text file, then to the log at theLevel.
        /// </summary>
        internal static void WriteMessage(Log.LogLevel theLevel, String text)
        {
            DateTime now = DateTime.Now;
            string txt = string.Format("{0}.{1}: {2}", now.ToString("HH:mm:ss"), now.Millisecond.ToString("000"), text);
            ConsoleWriteLine(txt);
            Log.Save(Log.LogType.STANDARD, theLevel, Configuration.AppName, txt, "");
        }

        /// <summary>
        /// Uses the same timestamp as WriteMessage; the detail goes on a second, indented console
        /// line and as the detail argument of an ERROR log entry.
        /// </summary>
        internal static void WriteExceptionMessage(String text, string msgText)
        {
            DateTime now = DateTime.Now;
            string txt = string.Format("{0}.{1}: {2}", now.ToString("HH:mm:ss"), now.Millisecond.ToString("000"), text);
            ConsoleWriteLine(txt);
            ConsoleWriteLine(string.Format(" {0}", msgText));
            Log.Save(Log.LogType.STANDARD, Log.LogLevel.ERROR, Configuration.AppName, txt, msgText);
        }

        /// <summary>
        /// Writes to the console and appends to &lt;Logging_Path&gt;\&lt;AppName&gt;.txt. Once the
        /// file is larger than MAX_LOGFILE_SIZE, the writer opens with append false, which
        /// truncates it, so a 1,048,577-byte file restarts with just this line. Nothing goes to
        /// file if the folder does not exist, and every exception is swallowed so output never
        /// fails the caller.
        /// </summary>
        internal static void ConsoleWriteLine(string text)
        {
            try
            {
                Console.WriteLine(text);
                string logFileName = string.Format("{0}\\{1}.txt", Configuration.Logging_Path, Configuration.AppName);
                if (System.IO.Directory.Exists(Configuration.Logging_Path))
                {
                    if (System.IO.File.Exists(logFileName))
                    {
                        System.IO.FileInfo info = new System.IO.FileInfo(logFileName);
                        if (info != null)
                        {
                            bool saveCur = true;
                            if (info.Length > MAX_LOGFILE_SIZE) saveCur = false;
                            using (StreamWriter file = new StreamWriter(logFileName, saveCur))
                            {
                                file.WriteLine(text);
                            }
                        }
                    }
                    else
                    {
                        using (StreamWriter file = new StreamWriter(logFileName, false))
                        {
                            file.WriteLine(text);
                        }
                    }
                }
            }
            catch { }
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        static void Main(string[] args)
        {
            // Set before the first output so the banner and early log entries carry a name;
            // loading the config replaces it with RootPath Name or its default.
            Configuration.AppName = "LANLADOR-SRB-ACCESS";

            ConsoleWriteLine("----------------------------------------");
            ConsoleWriteLine("--------- LANLADOR SRB Access ---------");
            ConsoleWriteLine("----------------------------------------");

            try
            {
                if (args.Length >= 1)
                {
                    string ConfigFileString = args[0];
                    // A relative config path resolves against the executable's location, e.g.
                    // cfg.xml beside C:\app\prog.exe gives C:\app\cfg.xml; an absolute path is
                    // used as given.
                    Configuration.ConfigFile = new Uri(new System.Uri(System.Reflection.Assembly.GetEntryAssembly().Location), ConfigFileString);

                    if (Configuration.LoadConfigFromFile())
                    {
                        IntPtr hWndConsole = GetConsoleWindow();
                        // WindowVisibleState is passed as the Win32 show command, so the default 0
                        // hides the console window.
                        ShowWindow(hWndConsole, Configuration.WindowVisibleState);

                        if (args.Length >= 2)
                        {
                            // A second argument replaces the path used by ConsoleWriteLine for the
                            // text log; Log.Init has already run with the configured path.
                            Configuration.Logging_Path = args[1];
                        }

                        ConsoleWriteLine(string.Format("ApplicationName: {0}", Configuration.AppName));
                        ConsoleWriteLine(string.Format("Logging Level  : {0}", Configuration.Logging_Level.ToString()));
                        ConsoleWriteLine(string.Format("Logging Path   : {0}", Configuration.Logging_Path));
                        ConsoleWriteLine(string.Format("Logging TimeSpan  : {0}", Configuration.Logging_TimeSpan.ToString()));
                        ConsoleWriteLine(string.Format("DataServer   : {0}", Configuration.DataServerName));

                        ConsoleWriteLine("----------------------------------------");

                        // Allows up to 10 concurrent HTTP connections per host for
                        // ServicePointManager-based clients, above the default of 2 for client
                        // applications.
                        ServicePointManager.DefaultConnectionLimit = 10;

                        LanladorInterface lanladorInterface = new LanladorInterface(Configuration.AppName);
                        // Blocks until console input is entered, so Main does not return right
                        // after creating the interface.
                        Console.Read();



                    }
                    else
                    {
                        ConsoleWriteLine("Error on loading Config from File");
                        ConsoleWriteLine(string.Format("File: {0}", Configuration.ConfigFile));

                        Console.Read();
                    }
                }
                else
                {
                    ConsoleWriteLine("Error: No config file given as command line parameter!");
                    Console.Read();
                }
            }
            catch (Exception e)
            {
                // Only the exception message is shown and logged, not the stack trace.
                WriteExceptionMessage("Error: ", e.Message);
                Console.Read();
            }
        }
    }

    /// <summary>
    /// Assembly-level attribute whose constructor ignores its string argument.
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly)]
    class AssemblyInfoAttribute : Attribute
    {
        public AssemblyInfoAttribute(String str)
        { }
    }
}
