/*
 * Declares the result codes of order file operations and a WCF admin contract. Through it a client
 * can delete or move an order, remove it from the list, rebuild the list from an order file, and
 * set or read a long value.
 */
using System.ServiceModel;

using SyraTro.Reel;

namespace SyraTro.Data
{
    /// <summary>
    /// Only the first nine members get their own values, Ok 0 through OfoDBerror 8. Every later
    /// member is an alias, so OfoHelperFileError equals FileOperationError (7), and a switch cannot
    /// hold case labels for both.
    /// </summary>
    public enum OrderFileOpResult
    {
        Ok,
        Error,
        SourceNotExist,
        DestNotExist,
        FileBlocked,
        OrderInUse,
        undef,
        FileOperationError,
        OfoDBerror,
        NoError = Ok,
        OP_RESULT_SUCCESS = Ok,
        UnknownError = Error,
        OfoUnknown = Error,
        ProdIdNotExists = SourceNotExist,
        OfoOrderIsDeleted = SourceNotExist,
        OfoTargetPathNotExist = DestNotExist,
        OperationInProgress = OrderInUse,
        OfoHelperFileError = FileOperationError
    }


    [ServiceContract]
    public interface IReelAdminAccess
    {
        [PreserveReferences]
        [OperationContract]
        bool CheckConnection();


        [PreserveReferences]
        [OperationContract]
        OrderFileOpResult DeleteOrder(string orderId);


        [PreserveReferences]
        [OperationContract]
        OrderFileOpResult MoveOrder(string orderId, string newPath);


        [PreserveReferences]
        [OperationContract]
        bool SetDummyVal(long val);


        [PreserveReferences]
        [OperationContract]
        long GetDummyVal();


        [PreserveReferences]
        [OperationContract]
        OrderFileOpResult RemoveOrderFromList(string orderId);


        [PreserveReferences]
        [OperationContract]
        void UpdateOrderListFromFile(string orderFile);
    }
}
