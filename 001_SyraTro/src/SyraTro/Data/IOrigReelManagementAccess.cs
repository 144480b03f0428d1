/*
 * Declares a WCF contract for original reels. A client can check for new or deleted reels, fetch
 * new-reel information for a machine and client, and list the available id-mode descriptions. It
 * can also repress a reel, or insert one reel or all available reels of a machine, optionally cut
 * with a cut id mode.
 */
using System.ServiceModel;
using System.Collections.Generic;

using SyraTro.Reel;

namespace SyraTro.Data
{
    [ServiceContract]
    public interface IOrigReelManagementAccess
    {
        [PreserveReferences]
        [OperationContract]
        bool CheckConnection();


        [PreserveReferences]
        [OperationContract]
        bool CheckForNewReels(string client);


        [PreserveReferences]
        [OperationContract]
        bool CheckForDeletedReels(string client, List<string> dirsDeleted);


        [PreserveReferences]
        [OperationContract]
        OrigReelClientAvailableData GetNewReelInfo(string machineId, string client);


        /// <summary>
        /// The descriptions come back as plain strings, whereas InsertReel and
        /// InsertAllAvailableReels take a CustomerReelIdModeData plus a cutIdMode string.
        /// </summary>
        [PreserveReferences]
        [OperationContract]
        string[] GetAvailableIdModeDesc();


        [PreserveReferences]
        [OperationContract]
        bool RepressReel(string reel);


        [PreserveReferences]
        [OperationContract]
        bool InsertReel(string reel, CustomerReelIdModeData baseCustomerIdMode, bool cut, string cutIdMode);


        [PreserveReferences]
        [OperationContract]
        bool InsertAllAvailableReels(string machineId, CustomerReelIdModeData baseCustomerIdMode, bool cut, string cutIdMode, string client);


    }
}
