namespace EmbeddedResources
{
    using System.IO;

    /// <summary>
    /// Reads strings from the assembly's embedded resource at the given offset, as they are stored.
    /// Empty when no resource ships or the offset lies past its end.
    /// </summary>
    internal static class StringTable
    {
        public static string ReadString(int offset)
        {
            using (BinaryReader reader = EmbeddedResourceReader.Open(offset))
            {
                try
                {
                    return reader == null ? string.Empty : reader.ReadString();
                }
                catch (IOException)
                {
                    return string.Empty;
                }
            }
        }
    }

    /// <summary>
    /// Reads 32-bit values from the assembly's embedded resource at the given offset, as they are
    /// stored. Zero when no resource ships or the offset lies past its end.
    /// </summary>
    internal static class EmbeddedResourceReader
    {
        public static int ReadInt32(int offset)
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
            var assembly = typeof(EmbeddedResourceReader).Assembly;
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
