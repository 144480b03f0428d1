/*
 * Declares the WCF contract for working on one order's protocol. A client opens access to an order
 * and reads its info, format, reference image name, lanes, lane enumeration and cut pattern. It
 * can save lane definitions and cut patterns, then close the order. Reel data is loaded under an
 * id returned in rDataId, which the later reel-data calls take back. Most calls are keyed by
 * orderId plus client, while the lock operations and CheckConnection take no client.
 */
using System.ServiceModel;
using System.Collections.Generic;

using SyraTro.Reel.XReelProtocol;
using SyraTro.Reel;

namespace SyraTro.Data
{
    /// <summary>
    /// Registers XOrderData as a known type for every operation of this contract, so instances of
    /// it can cross the wire where the declared parameter and return types alone would not name it.
    /// </summary>
    [ServiceContract]
    [ServiceKnownType(typeof(XOrderData))]
    public interface IOrderProtocolAccess
    {
        [OperationContract]
        [PreserveReferences]
        bool CheckConnection();


        #region order operations

        [PreserveReferences]
        [OperationContract]
        bool OpenOrderProtocolAccess(string orderId, string client);


        [OperationContract]
        [PreserveReferences]
        bool IsOrderProtHandleOpened(string orderId, string client);


        [OperationContract]
        [PreserveReferences]
        OrderData GetOrderInfo(string orderId, string client);


        [PreserveReferences]
        [OperationContract]
        Format GetFormatInfo(string orderId, string client);


        [PreserveReferences]
        [OperationContract]
        string GetReferenceImageName(string orderId, string client);


        /// <summary>
        /// Besides the lanes keyed by string, the caller receives isEditable as an out value.
        /// </summary>
        [PreserveReferences]
        [OperationContract]
        Dictionary<string, LaneDefData> GetLanes(string orderId, string client, out bool isEditable);


        [PreserveReferences]
        [OperationContract]
        LateralDirectionType GetLaneDataEnumeration(string orderId, string client);



        /// <summary>
        /// laneCoords holds one double array per entry, and the signature does not fix the array
        /// length.
        /// </summary>
        [PreserveReferences]
        [OperationContract]
        bool SaveOrderLaneDef(string orderId, string client, string user, List<double[]> laneCoords);


        [PreserveReferences]
        [OperationContract]
        List<string[]> GetCutPattern(string orderId, string client);


        /// <summary>
        /// laneIds has the same List of string arrays shape that GetCutPattern returns, so a
        /// pattern read there can be sent back here together with length, idMode and stepIds.
        /// </summary>
        [PreserveReferences]
        [OperationContract]
        bool SaveCutPattern(string orderId, string client, List<string[]> laneIds, double length, string idMode, List<string> stepIds);


        [OperationContract]
        [PreserveReferences]
        bool Close(string orderId, string client);


        /// <summary>
        /// Returns a ReelData.ReturnMode rather than a bool. It also hands back rDataId, the id
        /// that IsReelDataOpened, SaveReelData, CloseReelData and CloseAutoReport all expect,
        /// together with an rDataAccess object.
        /// </summary>
        [PreserveReferences]
        [OperationContract]
        ReelData.ReturnMode LoadReelData(string orderId, string client, bool localAccess, string[] reelIds,
                                         bool openForWriteAccess, bool justAcceptCurrentReels,
                                         string user, string stepId, out string rDataId, out ReelDataAccess rDataAccess);


        [PreserveReferences]
        [OperationContract]
        bool IsReelDataOpened(string orderId, string client, string rDataId);


        [PreserveReferences]
        [OperationContract]
        bool SaveReelData(string orderId, string client, string rDataId, AllProdProtocolDataAccess protData);


        /// <summary>
        /// Takes the same protocol data as SaveReelData plus a ReelLanesLengthStats value.
        /// </summary>
        [PreserveReferences]
        [OperationContract]
        bool CloseReelData(string orderId, string client, string rDataId, AllProdProtocolDataAccess protData, ReelLanesLengthStats lanesLenStats);


        [PreserveReferences]
        [OperationContract]
        bool CloseAutoReport(string orderId, string client, string rDataId, string reportContentId);

        #endregion order operations


        #region order and reel operations

        /// <summary>
        /// lastPartId comes back as an out value next to the bool result.
        /// </summary>
        [OperationContract]
        [PreserveReferences]
        bool InsertNewReels(string orderId, string client, string reelId, List<ReelProtocolAccessAndId> protAccess, string user, string stepId, out string lastPartId);


        /// <summary>
        /// Takes two existing reel ids plus insertNewReelId and returns the id of the resulting
        /// reel in newReelId.
        /// </summary>
        [PreserveReferences]
        [OperationContract]
        bool AppendReels(string orderId, string client, string reelId1, string reelId2, string insertNewReelId,
                         string user, string stepId, out string newReelId);


        /// <summary>
        /// The delete flag lets this single call both set and clear the deleted mark.
        /// </summary>
        [PreserveReferences]
        [OperationContract]
        bool SetReelDeleted(string orderId, string client, string reelId, bool delete);


        [PreserveReferences]
        [OperationContract]
        bool SetCustomerReelId(string orderId, string client, string reelId, string newId);

        #endregion order and reel operations


        #region misc functions

        [PreserveReferences]
        [OperationContract]
        bool LockOrderFromExternal(string orderId);


        [PreserveReferences]
        [OperationContract]
        bool UnlockOrderFromExternal(string orderId);


        [PreserveReferences]
        [OperationContract]
        bool IsOrderLocked(string orderId);

        #endregion misc functions



    }
}
