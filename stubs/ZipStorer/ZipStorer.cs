// Stand-in for ZipStorer, the single-file zip library (class System.IO.Compression.ZipStorer)
// that SyraTro.Reel (013) and the DataDistributor (016) use for the protocol packages. No
// registry serves it. This replacement has only the members those parts call and hands the
// work on to System.IO.Compression.ZipArchive; a corrupt archive raises InvalidDataException.
using System.Collections.Generic;
using System.Linq;

namespace System.IO.Compression
{
    public class ZipStorer : IDisposable
    {
        public enum Compression : ushort { Store = 0, Deflate = 8 }

        /// <summary>One entry of the archive's central directory.</summary>
        public class ZipFileEntry
        {
            public string FilenameInZip;
            public override string ToString() { return FilenameInZip; }
        }

        private FileStream stream;
        private ZipArchive archive;

        private ZipStorer(string file, FileMode mode, FileAccess access)
        {
            stream = new FileStream(file, mode, access == FileAccess.Read ? FileAccess.Read : FileAccess.ReadWrite,
                                    access == FileAccess.Read ? FileShare.Read : FileShare.None);
            try
            {
                archive = new ZipArchive(stream, access == FileAccess.Read ? ZipArchiveMode.Read : ZipArchiveMode.Update, true);
            }
            catch
            {
                stream.Dispose();
                throw;
            }
        }

        /// <summary>Creates a new, empty archive file (an existing one is replaced).</summary>
        public static ZipStorer Create(string filename, string comment)
        {
            return new ZipStorer(filename, FileMode.Create, FileAccess.ReadWrite);
        }

        /// <summary>Opens an existing archive for reading, or for reading and adding.</summary>
        public static ZipStorer Open(string filename, FileAccess access)
        {
            return new ZipStorer(filename, FileMode.Open, access);
        }

        public List<ZipFileEntry> ReadCentralDir()
        {
            return archive.Entries.Select(e => new ZipFileEntry { FilenameInZip = e.FullName }).ToList();
        }

        public ZipFileEntry AddFile(Compression method, string pathname, string filenameInZip, string comment)
        {
            string name = filenameInZip.Replace('\\', '/');
            ZipArchiveEntry entry = archive.CreateEntry(name, method == Compression.Store ? CompressionLevel.NoCompression : CompressionLevel.Optimal);
            entry.LastWriteTime = File.GetLastWriteTime(pathname);
            using (Stream source = File.OpenRead(pathname))
            using (Stream target = entry.Open())
            {
                source.CopyTo(target);
            }
            return new ZipFileEntry { FilenameInZip = name };
        }

        /// <summary>Extracts every entry below the folder, keeping the entries' sub folders.</summary>
        public void ExtractAll(string directory)
        {
            string root = Path.GetFullPath(directory);
            foreach (ZipArchiveEntry entry in archive.Entries)
            {
                string target = Path.GetFullPath(Path.Combine(root, entry.FullName.Replace('\\', '/').Replace('/', Path.DirectorySeparatorChar)));
                if (!target.StartsWith(root, StringComparison.Ordinal))
                    throw new InvalidDataException("Zip entry outside the target folder: " + entry.FullName);
                if (entry.FullName.EndsWith("/") || entry.FullName.EndsWith("\\"))
                {
                    Directory.CreateDirectory(target);
                    continue;
                }
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                using (Stream source = entry.Open())
                using (Stream dest = File.Create(target))
                {
                    source.CopyTo(dest);
                }
                File.SetLastWriteTime(target, entry.LastWriteTime.DateTime);
            }
        }

        /// <summary>Removes the entries from an archive opened for writing.</summary>
        public static bool RemoveEntries(ref ZipStorer zip, List<ZipFileEntry> zfes)
        {
            if (zip == null || zip.archive.Mode != ZipArchiveMode.Update)
                return false;
            foreach (ZipFileEntry zfe in zfes)
            {
                ZipArchiveEntry entry = zip.archive.GetEntry(zfe.FilenameInZip);
                if (entry != null)
                    entry.Delete();
            }
            return true;
        }

        /// <summary>Writes the archive out and releases the file.</summary>
        public void Close()
        {
            if (archive != null)
            {
                archive.Dispose();
                archive = null;
            }
            if (stream != null)
            {
                stream.Dispose();
                stream = null;
            }
        }

        public void Dispose()
        {
            Close();
        }
    }
}
