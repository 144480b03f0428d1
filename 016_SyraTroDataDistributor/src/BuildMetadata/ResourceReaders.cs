using System.IO;

namespace BuildMetadata
{
    /// <summary>
    /// Reads a string stored at an offset of the assembly's embedded resource, as it is (no
    /// decoding). Yields an empty string where no resource ships or the offset lies beyond it.
    /// </summary>
    internal static class ResourceStringReader
    {
        public static string ReadInternedString(int offset)
        {
            using (BinaryReader reader = ResourceIntReader.Open(offset))
            {
                try
                {
                    return reader == null ? string.Empty : string.Intern(reader.ReadString());
                }
                catch (IOException)
                {
                    return string.Empty;
                }
            }
        }
    }

    /// <summary>
    /// Reads an Int32 stored at an offset of the assembly's embedded resource, as it is. Yields 0
    /// where no resource ships or the offset lies beyond it.
    /// </summary>
    internal static class ResourceIntReader
    {
        public static int ReadInt32At(int offset)
        {
            using (BinaryReader reader = Open(offset))
            {
                try
                {
                    return reader == null ? 0 : reader.ReadInt32();
                }
                catch (IOException)
                {
                    return 0;
                }
            }
        }

        internal static BinaryReader Open(int offset)
        {
            System.Reflection.Assembly assembly = typeof(ResourceIntReader).Assembly;
            foreach (string name in assembly.GetManifestResourceNames())
            {
                Stream stream = assembly.GetManifestResourceStream(name);
                if (stream.Length > offset)
                {
                    stream.Position = offset;
                    return new BinaryReader(stream);
                }
                stream.Dispose();
            }
            return null;
        }
    }
}
