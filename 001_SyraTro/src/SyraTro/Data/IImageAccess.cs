/*
 * Declares a WCF contract that checks the connection and returns an image, requested by file name
 * and client, as a MemoryStream.
 */
using System.ServiceModel;
using System.IO;

using SyraTro.Reel;

namespace SyraTro.Data
{
    [ServiceContract]
    [ServiceKnownType(typeof(FileStream))]
    public interface IImageAccess
    {
        [PreserveReferences]
        [OperationContract]
        bool CheckConnection();

        [PreserveReferences]
        [OperationContract]
        MemoryStream GetImageFromFilename(string imageFile, string client);
    }
}
