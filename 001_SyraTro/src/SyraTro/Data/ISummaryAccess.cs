/*
 * Declares a reel data mode enum and a WCF contract for order summaries. Clients fetch a summary
 * for chosen order ids or an admin summary in a given mode, query the current order and set its
 * location id. They can also verify or search order and reel ids, unlock reels and update
 * packages.
 */
using System.ServiceModel;
using System.Collections.Generic;

using SyraTro.Reel;

namespace SyraTro.Data
{
    /// <summary>
    /// Only Orig 0, Current 1 and undef 2 are distinct values. TEMPORARY and REMOTE equal Current
    /// and Saved equals Orig, so GetSummary receives the same value whether the caller passes
    /// REMOTE or Current.
    /// </summary>
    public enum ReeldataMode
    {
        Orig,
        Current,
        undef,
        TEMPORARY = Current,
        REMOTE = Current,
        Saved = Orig
    }

    [ServiceContract]
    public interface ISummaryAccess
    {
        [PreserveReferences]
        [OperationContract]
        bool CheckConnection();


        [PreserveReferences]
        [OperationContract]
        ClientAvailableData GetSummary(List<string> orderIds, ReeldataMode mode, bool getDeleted, string client);


        [PreserveReferences]
        [OperationContract]
        AvailableData GetAdminSummary(ReeldataMode mode, string client);


        [PreserveReferences]
        [OperationContract]
        bool IsCurrentOrderInfoAvailable();


        [PreserveReferences]
        [OperationContract]
        bool IsCurrentOrderValid();


        [PreserveReferences]
        [OperationContract]
        string GetCurrOrderId();


        [PreserveReferences]
        [OperationContract]
        string SetCurrentOrderLocationId(string value);


        /// <summary>
        /// The out values rOrder and rReel sit between the inputs, which leaves client as the last
        /// argument.
        /// </summary>
        [PreserveReferences]
        [OperationContract]
        bool VerifyIds(string orderId, string reelId, out string rOrder, out string rReel, string client);


        [PreserveReferences]
        [OperationContract]
        bool SearchForReel(string bcId, out string orderId, out string reelId, string client);


        [PreserveReferences]
        [OperationContract]
        bool UnlockReels(string orderId, string client, List<string> reelIds);


        [PreserveReferences]
        [OperationContract]
        bool UpdatePackages(string orderId, List<string> reelIds);
    }
}
