/*
 * Declares a WCF service contract for data-server diagnostics. Through it a client can probe the
 * connection and read or save the server's log level, log root and log time span. It can also
 * fetch the whole log as one XElement and query license status, logged clients, remaining licences
 * and the dongle serial id. Finally, it records per-URI reel fetch try, update and download times.
 * Most results come back through out parameters, which WCF returns in the reply message.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.Xml.Linq;

using SyraTro.Reel;
using SyraTro.HASPDongle;

namespace SyraTro.Data
{
    [ServiceContract]
    public interface IDiagnosticAccess
    {
        [PreserveReferences]
        [OperationContract]
        bool CheckConnection(string client);

        [PreserveReferences]
        [OperationContract]
        void AskForDataServerSetup(out int ServerLogLevel, out string ServerLogRoot, out TimeSpan ServerLogTimeSpan);

        [PreserveReferences]
        [OperationContract]
        void SaveDataServerSettings(int ServerLogLevel, string ServerLogRoot, TimeSpan ServerLogTimeSpan);

        [PreserveReferences]
        [OperationContract]
        void GetDataServerCompleteLogDoc(out XElement logDoc);

        /// <summary>
        /// The three out results come before the client and dnsName inputs, so positional callers
        /// must follow this exact order.
        /// </summary>
        [PreserveReferences]
        [OperationContract]
        void AskForLicenseInfo(out LicenseStatus status, out string statusMsg, out DongleLicenseDetails info, string client, string dnsName);

        [PreserveReferences]
        [OperationContract]
        bool GetLoggedClients(out string[] ids, out string[] dnsNames);

        [PreserveReferences]
        [OperationContract]
        int GetLicencesRemaining();

        [PreserveReferences]
        [OperationContract]
        string GetDongleSerialId();

        [PreserveReferences]
        [OperationContract]
        void SetReelFetchLastTryTime(string uri, DateTime time);

        [PreserveReferences]
        [OperationContract]
        void SetReelFetchLastUpdateTime(string uri, DateTime time);

        [PreserveReferences]
        [OperationContract]
        void SetReelFetchLastDownloadTime(string uri, DateTime time);

        [PreserveReferences]
        [OperationContract]
        Dictionary<string, List<TimeSpan>> GetReelFetchInfos();
    }
}
