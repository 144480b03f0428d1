/*
 * Loads one embedded manifest resource the first time the type is used, runs it through
 * StreamDecoder.DecodeSafe and keeps the result in the static data array. The static readers then
 * pull fixed-width numbers or length-prefixed byte runs from given offsets, so each one relies on
 * the static constructor having filled data.
 */
using System;
using System.IO;
using System.Reflection;
using System.Text;

namespace ResourceData
{
    internal class BlobReader
    {
        internal static readonly byte[] data;
        internal readonly int Version;

        static BlobReader()
        {
            if (data == null)
            {
                string name = "RGVmZWN0VHJhY2tpbmcuSE1JLkRlZmVjdERldGFpbFZpZXcl";
                byte[] nameBytes = Convert.FromBase64String(name);
                name = Encoding.UTF8.GetString(nameBytes, 0, nameBytes.Length);
                // The resource name is the UTF-8 text of the Base64 string decoded just above.
                Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(name);
                data = StreamDecoder.DecodeSafe(97L, stream);
            }
        }

        public BlobReader()
        { }

        internal static int ReadInt32(int offset)
        {
            return BitConverter.ToInt32(data, offset);
        }

        /// <summary>
        /// BitConverter reads in the machine's byte order.
        /// </summary>
        internal static long ReadInt64(int offset)
        {
            return BitConverter.ToInt64(data, offset);
        }

        internal static float ReadSingle(int offset)
        {
            return BitConverter.ToSingle(data, offset);
        }

        internal static double ReadDouble(int offset)
        {
            return BitConverter.ToDouble(data, offset);
        }

        /// <summary>
        /// The prefix at offset sets the length: top bit clear means one byte (0–127); top bits 10
        /// mean 14 bits over two bytes, e.g. 0x81 0x02 gives 258; top bits 11 mean 30 bits over
        /// four bytes.
        /// </summary>
        internal static void CopyBytes(Array destination, int offset)
        {
            int length = 0;
            if ((data[offset] & 128) == 0)
            {
                length = data[offset];
                offset++;
            }
            else if ((data[offset] & 64) == 0)
            {
                length = (data[offset] & ~128) << 8;
                length |= data[offset + 1];
                offset += 2;
            }
            else
            {
                length = (data[offset] & ~192) << 24;
                length |= data[offset + 1] << 16;
                length |= data[offset + 2] << 8;
                length |= data[offset + 3];
                offset += 4;
            }
            if (length < 1)
                return;
            // Bytes following the prefix land at destination index 0.
            Buffer.BlockCopy(data, offset, destination, 0, length);
        }
    }
}
