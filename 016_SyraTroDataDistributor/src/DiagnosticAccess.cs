/*
 * Serves diagnostic requests from clients by reading and writing static state held on
 * DataDistributor: the logging settings in Configuration, the LicenseServer, and
 * ReelFetchInfoList. Most methods wrap their work in try blocks with empty catches, so a failure
 * shows up only as a fallback result: false, -1, an empty string, default out values or a partly
 * filled dictionary. The three SetReelFetch methods each record one timestamp per URI and create
 * the entry on first use. GetReelFetchInfos turns the stored timestamps into elapsed times.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using SyraTro.Data;
using SyraTro.Data.Distributor;
using SyraTro.HASPDongle;
using SyraTro.Logging;

namespace SyraTro.Data.Distributor
{
    /// <summary>
    /// interface class between data server and its clients
    /// </summary>
    class DiagnosticAccess : IDiagnosticAccess
    {
        public DiagnosticAccess()
        {
        }

        /// <summary>
        /// checks connection to client
        /// </summary>
        /// <param name="client">client id / class name</param>
        /// <returns></returns>
        public bool CheckConnection(string client)
        {
            // Logs the client name and returns true; nothing else is checked.
            DataDistributor.WriteMessage(Log.LogLevel.INFO, string.Format(Properties.Resources.MINFO_Client_HasCheckedOutForActiveConnection, client));
            return true;
        }

        /// <summary>
        /// is asking the data server for its log settings
        /// </summary>
        /// <param name="ServerLogLevel">server log level</param>
        /// <param name="ServerLogRoot">server log root directory</param>
        /// <param name="ServerLogTimeSpan">server max time span for log files</param>
        public void AskForDataServerSetup(out int ServerLogLevel, out string ServerLogRoot, out TimeSpan ServerLogTimeSpan)
        {
            ServerLogLevel = Data.Distributor.Configuration.Logging_Level;
            ServerLogRoot = Data.Distributor.Configuration.Logging_Path;
            ServerLogTimeSpan = Data.Distributor.Configuration.Logging_TimeSpan;
        }

        /// <summary>
        /// applies client settings to the data server and saves this new data server log settings
        /// </summary>
        /// <param name="ServerLogLevel">server log level</param>
        /// <param name="ServerLogRoot">server log root directory</param>
        /// <param name="ServerLogTimeSpan">server max time span for log files</param>
        public void SaveDataServerSettings(int ServerLogLevel, string ServerLogRoot, TimeSpan ServerLogTimeSpan)
        {
            // The logger is re-initialised before the settings are stored. If Log.Init throws,
            // Configuration keeps its old values.
            Log.Init(ServerLogLevel, ServerLogRoot, ServerLogTimeSpan);
            Data.Distributor.Configuration.Logging_Level = ServerLogLevel;
            Data.Distributor.Configuration.Logging_Path = ServerLogRoot;
            Data.Distributor.Configuration.Logging_TimeSpan = ServerLogTimeSpan;
        }

        /// <summary>
        /// delivers complete log 
        /// </summary>
        /// <param name="logDoc"></param>
        public void GetDataServerCompleteLogDoc(out XElement logDoc)
        {
            logDoc = Log.GetCompleteLogDoc();
        }

        /// <summary>
        /// delivers the license info for a client
        /// </summary>
        /// <param name="status">license status</param>
        /// <param name="statusMsg">dongle message</param>
        /// <param name="info">license details</param>
        /// <param name="client">client id</param>
        /// <param name="dnsname">client dns name</param>
        public void AskForLicenseInfo(out LicenseStatus status, out string statusMsg, out DongleLicenseDetails info, string client, string dnsname)
        {
            // These defaults are set before the try. If the license server call throws, the caller
            // still gets status ok, an empty message and null info.
            info = null;
            status = LicenseStatus.ok;
            statusMsg = "";
            try
            {
                status = DataDistributor.LicenseServer.CheckAndGetLicenseInfoForClient(client, dnsname, out info);
                statusMsg = DataDistributor.LicenseServer.DongleMessage();
                // Logs the remaining license count with the client id.
                DataDistributor.WriteMessage(Log.LogLevel.INFO, client + ": Number of remaining CSR Licences: " + DataDistributor.LicenseServer.NBLicensesRemain.ToString() + " (Logged licenses: )");
            }
            catch { }
        }

        public bool GetLoggedClients(out string[] ids, out string[] dnsNames)
        {
            ids = null;   
            dnsNames = null;
            try
            {
                if (DataDistributor.LicenseServer.ClientList != null)
                {
                    // Ids come from the client list's keys and DNS names from its values. The
                    // method returns false with both arrays null when the list is null or an
                    // exception occurs.
                    ids = DataDistributor.LicenseServer.ClientList.Keys.ToArray();   
                    dnsNames = DataDistributor.LicenseServer.ClientList.Values.ToArray();
                    return true;
                }
            }
            catch { }
            return false;
        }

        public int GetLicencesRemaining()
        {
            try
            {
                // The check is on ClientList, not on LicenseServer. The method returns -1 when the
                // list is null or the access throws.
                if (DataDistributor.LicenseServer.ClientList != null)
                {
                    return DataDistributor.LicenseServer.NBLicensesRemain;
                }
            }
            catch { }
            return -1;
        }

        public string GetDongleSerialId()
        {
            try
            {
                // Returns an empty string when there is no license server or reading the serial
                // throws.
                if (DataDistributor.LicenseServer != null)
                {
                    return DataDistributor.LicenseServer.DongleSerialId;
                }
            }
            catch { }
            return string.Empty;
        }

        public void SetReelFetchLastTryTime(string uri, DateTime time)
        {
            try
            {
                if (DataDistributor.ReelFetchInfoList != null)
                {
                    // A new URI gets a record with DateTime.MinValue in the two fields not being
                    // set. GetReelFetchInfos reads MinValue as "never happened".
                    if (!(DataDistributor.ReelFetchInfoList.ContainsKey(uri)))
                        DataDistributor.ReelFetchInfoList.Add(uri, new ReelFetchInfo(uri, time, DateTime.MinValue, DateTime.MinValue));
                    else
                        DataDistributor.ReelFetchInfoList[uri].LastTryTime = time;
                }
            }
            catch { }
        }

        public void SetReelFetchLastUpdateTime(string uri, DateTime time)
        {
            try
            {
                if (DataDistributor.ReelFetchInfoList != null)
                {
                    // Same pattern, but only the update time is set.
                    if (!(DataDistributor.ReelFetchInfoList.ContainsKey(uri)))
                        DataDistributor.ReelFetchInfoList.Add(uri, new ReelFetchInfo(uri, DateTime.MinValue, time, DateTime.MinValue));
                    else
                        DataDistributor.ReelFetchInfoList[uri].LastUpdateTime = time;
                }
            }
            catch { }
        }

        public void SetReelFetchLastDownloadTime(string uri, DateTime time)
        {
            try
            {
                if (DataDistributor.ReelFetchInfoList != null)
                {
                    // Same pattern, but only the download time is set.
                    if (!(DataDistributor.ReelFetchInfoList.ContainsKey(uri)))
                        DataDistributor.ReelFetchInfoList.Add(uri, new ReelFetchInfo(uri, DateTime.MinValue, DateTime.MinValue, time));
                    else
                        DataDistributor.ReelFetchInfoList[uri].LastDownloadTime = time;
                }
            }
            catch { }
        }

        public Dictionary<string, List<TimeSpan>> GetReelFetchInfos()
        {
            Dictionary<string, List<TimeSpan>> infos = new Dictionary<string, List<TimeSpan>>();
            try
            {
                // The current time is taken once, so all spans in one call share the same
                // reference point.
                DateTime now = DateTime.Now;
                if (DataDistributor.ReelFetchInfoList != null)
                {
                    foreach (string uri in DataDistributor.ReelFetchInfoList.Keys)
                    {
                        List<TimeSpan> ts = new List<TimeSpan>();
                        // Each URI gets three spans in a fixed order: since last try, since last
                        // update, since last download. TimeSpan.MaxValue stands for a time never
                        // recorded. For example, a try five minutes ago with no update or download
                        // gives [00:05:00, MaxValue, MaxValue].
                        TimeSpan sinceLastTry = TimeSpan.MaxValue;
                        TimeSpan sinceLastUpdate = TimeSpan.MaxValue;
                        TimeSpan sinceLastDownload = TimeSpan.MaxValue;

                        if (DataDistributor.ReelFetchInfoList[uri].LastTryTime != DateTime.MinValue)
                            sinceLastTry = now - DataDistributor.ReelFetchInfoList[uri].LastTryTime;
                        ts.Add(sinceLastTry);
                        if (DataDistributor.ReelFetchInfoList[uri].LastUpdateTime != DateTime.MinValue)
                            sinceLastUpdate = now - DataDistributor.ReelFetchInfoList[uri].LastUpdateTime;
                        ts.Add(sinceLastUpdate);
                        if (DataDistributor.ReelFetchInfoList[uri].LastDownloadTime != DateTime.MinValue)
                            sinceLastDownload = now - DataDistributor.ReelFetchInfoList[uri].LastDownloadTime;
                        ts.Add(sinceLastDownload);
                        infos.Add(uri, ts);
                    }
                }
            }
            catch { }
            // If an exception stops the loop, the entries added so far are still returned.
            return infos;
        }
    }
}
