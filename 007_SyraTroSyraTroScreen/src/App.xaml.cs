using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows;

using SyraTro.Data.Query;
using SyraTro.Placement;

namespace SyraTro.SyraTroScreen
{
    /// <summary>
    /// Start of the operator screen: loads the screen configuration, then shows the main window,
    /// whose Loaded handler runs the rest of the start-up. Holds what the windows share.
    /// </summary>
    public partial class App : Application
    {
        // The work areas RollMapEdit compares Configuration.ActualSubapp with.
        public const Subapp EditView = Subapp.Edit;
        public const Subapp ReelView = Subapp.Edit;
        public const Subapp ProtocolView = Subapp.ProtocolViewer;

        public Configuration Configuration { get; private set; }
        public DataQuery DataServer { get; set; }
        public bool IsDataserverConnected { get; set; }
        public PlaceControl PlaceControl { get; set; }
        public BarcodeReader BarcodeReader { get; set; }

        /// <summary>
        /// True while the data server is there and connected.
        /// </summary>
        public bool DatabaseOnline
        {
            get { return DataServer != null && IsDataserverConnected; }
        }

        /// <summary>
        /// The configuration folder is the first argument, else "..\config" beside the program,
        /// the folder DataQuery reads its own files from.
        /// </summary>
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            string configDir = e.Args.Length > 0 ? e.Args[0] : new Uri(new Uri(Assembly.GetEntryAssembly().Location), @"..\config").LocalPath;
            Configuration = new Configuration(configDir);
            _configLoaded = Configuration.LoadConfigFromFile();

            MainWindow = new MainWindow();
            MainWindow.Show();
        }

        private bool _configLoaded;

        /// <summary>
        /// Writes the configuration back, so the interrupted-reel state of this session is offered
        /// again at the next start. A file that could not be read is left as it is.
        /// </summary>
        protected override void OnExit(ExitEventArgs e)
        {
            if (_configLoaded)
                Configuration.SaveConfigToFile();
            base.OnExit(e);
        }

        /// <summary>
        /// The work areas that check the licence take a dongle licence: edit licensing (Edit, the
        /// protocol viewer) and inspection licensing (Rewind, Report) alike.
        /// </summary>
        public bool SubAppNeedsDongleLicense()
        {
            Subapp subapp = Configuration.ActualSubapp;
            return subapp == Subapp.Edit || subapp == Subapp.ProtocolViewer || subapp == Subapp.Rewind || subapp == Subapp.Report;
        }

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern IntPtr FindWindow(string lpClassName, string lpWindowName);
        [DllImport("user32.dll")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);
        [DllImport("user32.dll")]
        private static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);
        [DllImport("user32.dll")]
        private static extern bool IsIconic(IntPtr hWnd);
        private const int SW_RESTORE = 9;

        /// <summary>
        /// Brings the top-level window with this title to the front; false when there is none.
        /// </summary>
        public bool BringWindowToFront(string windowTitle)
        {
            IntPtr hwnd = FindWindow(null, windowTitle);
            return hwnd != IntPtr.Zero && BringWindowToFront(hwnd);
        }

        public bool BringWindowToFront(IntPtr hwnd)
        {
            if (hwnd == IntPtr.Zero)
                return false;
            if (IsIconic(hwnd))
                ShowWindow(hwnd, SW_RESTORE);
            return SetForegroundWindow(hwnd);
        }

        /// <summary>
        /// Path of the touch-monitor calibration tool, "" when it is not installed.
        /// </summary>
        public string GetValidEloProcPath()
        {
            return FindInProgramFiles(@"Elo Touch Solutions\EloVa.exe");
        }

        /// <summary>
        /// Path of the remote-support program, "" when it is not installed.
        /// </summary>
        public string GetValidTeamViewerProcPath()
        {
            return FindInProgramFiles(@"TeamViewer\TeamViewer.exe");
        }

        private static string FindInProgramFiles(string relativePath)
        {
            foreach (var folder in new[] { Environment.SpecialFolder.ProgramFiles, Environment.SpecialFolder.ProgramFilesX86 })
            {
                string path = Path.Combine(Environment.GetFolderPath(folder), relativePath);
                if (File.Exists(path))
                    return path;
            }
            return "";
        }
    }
}
