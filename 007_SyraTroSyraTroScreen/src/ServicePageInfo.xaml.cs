/*
 * Shows a read-only diagnostic page: file and assembly versions of the running executable and of
 * the SyraTro.*.dll files beneath its folder, the license clients and counts reported by the
 * application's DataServer, and per-URI reel fetch times. The Loaded handler calls Init, which
 * clears the three observable collections, binds them to their data grids and refills them; the
 * handler then resets SettingsChanged. AssemblyInfo, LoggedClientInfo and ReelFetchInfo are the
 * row types. Any exception outside the per-DLL loop stops the filling, and is logged and shown in
 * a message box.
 */
using SyraTro.Misc;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows;

namespace SyraTro.SyraTroScreen
{
    /// <summary>
    /// Interaction logic for ServicePageInfo.xaml
    /// </summary>
    public partial class ServicePageInfo : Window
    {
        /// <summary>
        /// Created once in the constructor and kept for the window's lifetime; Init empties and
        /// refills these same instances, so the grids see the changes.
        /// </summary>
        private ObservableCollection<AssemblyInfo> _assemblyInfoList = null;
        private ObservableCollection<LoggedClientInfo> _loggedClientsList = null;
        private ObservableCollection<ReelFetchInfo> _reelFetchInfoList = null;

        public ServicePageInfo()
        {
            InitializeComponent();

            SettingsChanged = false;
            _assemblyInfoList = new ObservableCollection<AssemblyInfo>();
            _loggedClientsList = new ObservableCollection<LoggedClientInfo>();
            _reelFetchInfoList = new ObservableCollection<ReelFetchInfo>();
        }

        public bool SettingsChanged { get; set; }

        private void RootGrid_Loaded(object sender, RoutedEventArgs e)
        {
            this.Init();
            // Reset after Init so that filling the page on load does not count as a user change.
            SettingsChanged = false;
        }

        public void Init()
        {
            try
            {
                // Clearing first keeps a repeated Init from duplicating rows.
                _assemblyInfoList.Clear();
                _loggedClientsList.Clear();
                _reelFetchInfoList.Clear();

                dataGridAssemblyInfo.ItemsSource = _assemblyInfoList;
                dataGridDataServerClients.ItemsSource = _loggedClientsList;
                dataGridReelFetches.ItemsSource = _reelFetchInfoList;

                // The directory of the running process's main executable is the root for the DLL
                // search below.
                string mainexe = System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName;
                string dir = Path.GetDirectoryName(mainexe);

                // The executable forms the first row; if loading it fails, the outer catch ends
                // Init before any other data is read.
                _assemblyInfoList.Add(new AssemblyInfo(new FileInfo(mainexe), FileVersionInfo.GetVersionInfo(mainexe), Assembly.LoadFrom(mainexe)));

                // Searches all subdirectories; a file that cannot be read or loaded as an assembly
                // is skipped by the empty catch, so the rest are still listed.
                string[] _DNSFiles = Directory.GetFiles(dir, "SyraTro.*.dll", SearchOption.AllDirectories);
                for (int i = 0; i < _DNSFiles.Length; i++)
                {
                    string f = _DNSFiles[i];
                    try
                    {
                        _assemblyInfoList.Add(new AssemblyInfo(new FileInfo(f), FileVersionInfo.GetVersionInfo(f), Assembly.LoadFrom(f)));
                    }
                    catch { }
                }

                string[] clients;
                string[] dnsnames;
                // Rows are added only when the call succeeds and both arrays exist with equal
                // length, because clients[i] is paired with dnsnames[i]; otherwise this grid stays
                // empty.
                if ((((App)Application.Current).DataServer.GetLicenseLoggedClients(out clients, out dnsnames)) && (clients != null) && (dnsnames != null) && (clients.Length == dnsnames.Length))
                {
                    for (int i = 0; i < clients.Length; i++)
                    {
                        _loggedClientsList.Add(new LoggedClientInfo(clients[i], dnsnames[i]));
                    }
                }

                LabelDongleInfo.Content = ((App)Application.Current).DataServer.GetLicenseSerialId();
                // The resource text carries a '?' placeholder that is replaced by the remaining
                // count, so a count of 3 fills every '?' with 3.
                LabelDongleRemaining.Content = this.FindResource("TextBlockLicenseRemaining").ToString().Replace("?", ((App)Application.Current).DataServer.GetLicensesRemaining().ToString());

                Dictionary<string, List<TimeSpan>> rfinfos = ((App)Application.Current).DataServer.GetReelFetchInfos(); //Uri, LastTry, LastUpdate, LastDownload
                if (rfinfos != null)
                    foreach (string uri in rfinfos.Keys)
                    {
                        string lastTry = string.Empty;
                        string lastUpdate = string.Empty;
                        string lastDownload = string.Empty;
                        int offset = 0;
                        // A four-entry list starts with LastTry, so offset moves to 1 for
                        // LastUpdate and 2 for LastDownload; any other length leaves LastTry empty
                        // and reads LastUpdate at index 0 and LastDownload at index 1. A list with
                        // fewer than two entries throws, and the outer catch then ends processing
                        // of the remaining URIs.
                        if (rfinfos[uri].Count == 4) //0=LastTry, 1=LastUpdate, 2=LastDownload
                        {
                            // TimeSpan.MaxValue marks a missing time and leaves the cell empty;
                            // the hh format shows only the hours part, so 1.02:03:04 appears as
                            // 02:03:04.
                            if (rfinfos[uri][offset] != TimeSpan.MaxValue)
                                lastTry = rfinfos[uri][offset].ToString(@"hh\:mm\:ss");

                            offset++;
                        }
                        if (rfinfos[uri][offset] != TimeSpan.MaxValue)
                            lastUpdate = rfinfos[uri][offset].ToString(@"hh\:mm\:ss");

                        offset++;
                        if (rfinfos[uri][offset] != TimeSpan.MaxValue)
                            lastDownload = rfinfos[uri][offset].ToString(@"hh\:mm\:ss");

                        _reelFetchInfoList.Add(new ReelFetchInfo(uri, lastTry, lastUpdate, lastDownload));
                    }
            }
            catch (Exception exc)
            {
                // Rows added before the failure stay visible in the grids.
                Logging.Log.Save(Logging.Log.LogType.File, Logging.Log.LogLevel.ERROR, this, "Init", exc.ToString());

                HMI.Utilities.TouchMessageBox.Show(this.FindResource("MessageBoxTextCouldNotFetchData").ToString(), this.FindResource("MessageBoxTextCaptionERROR").ToString(), MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        public void SaveSettings()
        {
            SettingsChanged = false;
        }
    }

    public class AssemblyInfo : INotifyPropertyChanged
    {
        private String _name;
        private String _fileVersion;
        private String _assemblyVersion;
        private String _date;

        public AssemblyInfo(FileInfo info, FileVersionInfo version, Assembly assembly)
        {
            _name = info.Name;
            // Local last-write time as day.month.year, two spaces, then 24-hour time.
            _date = info.LastWriteTime.ToString("dd.MM.yyyy  HH:mm:ss");
            _fileVersion = version.FileVersion;

            string[] ar = assembly.FullName.Split(new char[] { ',', '=' }, StringSplitOptions.RemoveEmptyEntries);
            if (ar.Length >= 7)
                _assemblyVersion = ar[2];
        }

        /// <summary>
        /// Assigns through the setters, but no handler can be attached yet, so no PropertyChanged
        /// reaches a listener.
        /// </summary>
        public AssemblyInfo(string name, string fileversion, string assemblyversion, string date)
        {
            Name = name;
            FileVersion = fileversion;
            AssemblyVersion = assemblyversion;
            Date = date;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public string Name { get { return _name; } set { _name = value; Changed("Name"); } }

        public string FileVersion { get { return _fileVersion; } set { _fileVersion = value; Changed("FileVersion"); } }

        public string AssemblyVersion { get { return _assemblyVersion; } set { _assemblyVersion = value; Changed("AssemblyVersion"); } }

        public string Date { get { return _date; } set { _date = value; Changed("Date"); } }

        /// <summary>
        /// Raises the event only when at least one handler is subscribed.
        /// </summary>
        private void Changed(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    public class LoggedClientInfo : INotifyPropertyChanged
    {
        private string _id = string.Empty;
        private string _dnsName = string.Empty;

        /// <summary>
        /// Writes the fields directly, so construction raises no PropertyChanged.
        /// </summary>
        public LoggedClientInfo(string id, string dsnName)
        {
            _id = id;
            _dnsName = dsnName;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public string Id { get { return _id; } set { _id = value; Changed("Id"); } }

        public string DnsName { get { return _dnsName; } set { _dnsName = value; Changed("DnsName"); } }

        private void Changed(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    public class ReelFetchInfo : INotifyPropertyChanged
    {
        private string _uri = string.Empty;
        private string _lastTryTime = string.Empty;
        private string _lastUpdateTime = string.Empty;
        private string _lastDownloadTime = string.Empty;

        public ReelFetchInfo(string uri, string lastTry, string lastUpdate, string lastDownload)
        {
            _uri = uri;
            _lastTryTime = lastTry;
            _lastUpdateTime = lastUpdate;
            _lastDownloadTime = lastDownload;
        }
        public event PropertyChangedEventHandler PropertyChanged;

        public string Uri { get { return _uri; } set { _uri = value; Changed("Uri"); } }

        public string LastTryTime { get { return _lastTryTime; } set { _lastTryTime = value; Changed("LastTryTime"); } }

        public string LastUpdateTime { get { return _lastUpdateTime; } set { _lastUpdateTime = value; Changed("LastUpdateTime"); } }

        public string LastDownloadTime { get { return _lastDownloadTime; } set { _lastDownloadTime = value; Changed("LastDownloadTime"); } }

        private void Changed(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
