using System.IO;

namespace ResourceData
{
    /// <summary>
    /// Reads the embedded resource for BlobReader as it is, without decoding; where no resource
    /// ships, the data is empty.
    /// </summary>
    internal static class StreamDecoder
    {
        internal static byte[] DecodeSafe(long key, Stream stream)
        {
            if (stream == null)
                return new byte[0];
            using (var copy = new MemoryStream())
            {
                stream.CopyTo(copy);
                return copy.ToArray();
            }
        }
    }
}
