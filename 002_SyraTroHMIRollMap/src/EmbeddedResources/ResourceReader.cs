namespace EmbeddedResources
{
    using System;
    using System.IO;

    /// <summary>
    /// Reads values from the assembly's embedded data resource at the given offset, as they are
    /// stored. Zero (no bytes) when no such resource ships or the offset lies past its end. The
    /// compiled XAML and the .resx tables (*.resources) are not this resource.
    /// </summary>
    internal static class ResourceReader
    {
        public static int ReadInt(int offset)
        {
            byte[] bytes = new byte[4];
            return ReadBytesInto(bytes, offset) == 4 ? BitConverter.ToInt32(bytes, 0) : 0;
        }

        public static double ReadDouble(int offset)
        {
            byte[] bytes = new byte[8];
            return ReadBytesInto(bytes, offset) == 8 ? BitConverter.ToDouble(bytes, 0) : 0.0;
        }

        /// <summary>
        /// Fills target from offset on and returns the number of bytes read.
        /// </summary>
        public static int ReadBytesInto(byte[] target, int offset)
        {
            var assembly = typeof(ResourceReader).Assembly;
            foreach (string name in assembly.GetManifestResourceNames())
            {
                if (name.EndsWith(".resources", StringComparison.OrdinalIgnoreCase))
                    continue;
                using (Stream stream = assembly.GetManifestResourceStream(name))
                {
                    if (stream == null || stream.Length < offset + target.Length)
                        continue;
                    stream.Position = offset;
                    int read = 0, n;
                    while (read < target.Length && (n = stream.Read(target, read, target.Length - read)) > 0)
                        read += n;
                    return read;
                }
            }
            return 0;
        }
    }
}
