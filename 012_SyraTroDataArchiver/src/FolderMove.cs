using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

namespace SyraTro.Data.Archiver
{
    /// <summary>
    /// Copies and deletes order folders on a worker thread and reports the end through Finish and
    /// the copy progress through Process. A folder being copied into or deleted holds a marker
    /// file until the work is done, so what an interrupted run leaves behind is found again by
    /// GetPendingCopyList and GetPendingDelList.
    /// </summary>
    internal class FolderMove
    {
        public enum FinishError
        {
            NONE,
            ALLREADY_EXISTS,
            NOT_ENOUGH_SPACE,
            EXCEPTION,
        }

        public class FinishEventArgs : EventArgs
        {
            public FinishError Type { get; set; }
            public string Message { get; set; }
        }

        public class ProcessEventArgs : EventArgs
        {
            /// <summary>Progress of the copy in percent (0-100).</summary>
            public double proc { get; set; }
        }

        public event EventHandler<FinishEventArgs> Finish;
        public event EventHandler<ProcessEventArgs> Process;

        private const string COPYMARK = "archiver.copying";
        private const string DELMARK = "archiver.deleting";

        private CancellationTokenSource _cts = new CancellationTokenSource();

        /// <summary>
        /// Copies src into the new folder dst; a dst that exists already is left untouched and
        /// reported as ALLREADY_EXISTS.
        /// </summary>
        public bool FolderCopy(DirectoryInfo src, DirectoryInfo dst)
        {
            return Start(ct => Copy(src, dst, ct));
        }

        public bool FolderDelete(DirectoryInfo dir)
        {
            return FolderDelete(new List<DirectoryInfo> { dir });
        }

        public bool FolderDelete(List<DirectoryInfo> dirs)
        {
            return Start(ct =>
            {
                foreach (DirectoryInfo dir in dirs)
                {
                    Delete(dir, ct);
                }
                return FinishError.NONE;
            });
        }

        /// <summary>
        /// Stops the running work after the current file; a cancelled work raises no Finish.
        /// </summary>
        public void Cancel()
        {
            _cts.Cancel();
        }

        public List<DirectoryInfo> GetPendingCopyList(string root)
        {
            return Pending(root, COPYMARK);
        }

        public List<DirectoryInfo> GetPendingDelList(string root)
        {
            return Pending(root, DELMARK);
        }

        /// <summary>
        /// Free bytes on the drive that holds dir (the mounted drive whose root is the longest
        /// prefix of its path).
        /// </summary>
        public long GetFreeDiskSpace(DirectoryInfo dir)
        {
            char sep = Path.DirectorySeparatorChar;
            string path = dir.FullName.TrimEnd(sep) + sep;
            DriveInfo drive = DriveInfo.GetDrives()
                .Where(d => path.StartsWith(d.RootDirectory.FullName.TrimEnd(sep) + sep, StringComparison.OrdinalIgnoreCase))
                .OrderByDescending(d => d.RootDirectory.FullName.Length)
                .FirstOrDefault();
            return drive == null ? 0 : drive.AvailableFreeSpace;
        }

        /// <summary>
        /// Runs the work on its own thread, so Finish comes after the caller has returned.
        /// </summary>
        private bool Start(Func<CancellationToken, FinishError> work)
        {
            CancellationTokenSource cts = new CancellationTokenSource();
            _cts = cts;
            Thread t = new Thread(() =>
            {
                FinishEventArgs e = new FinishEventArgs() { Type = FinishError.NONE, Message = "" };
                try
                {
                    e.Type = work(cts.Token);
                }
                catch (Exception ex)
                {
                    e.Type = FinishError.EXCEPTION;
                    e.Message = ex.Message;
                }
                if (!cts.IsCancellationRequested && Finish != null)
                {
                    Finish(this, e);
                }
            });
            t.IsBackground = true;
            t.Start();
            return true;
        }

        private FinishError Copy(DirectoryInfo src, DirectoryInfo dst, CancellationToken ct)
        {
            dst.Refresh();
            if (dst.Exists)
            {
                return FinishError.ALLREADY_EXISTS;
            }
            FileInfo[] files = src.GetFiles("*", SearchOption.AllDirectories);
            long total = files.Sum(f => f.Length);
            if (total > GetFreeDiskSpace(dst))
            {
                return FinishError.NOT_ENOUGH_SPACE;
            }

            dst.Create();
            string mark = Path.Combine(dst.FullName, COPYMARK);
            File.WriteAllText(mark, src.FullName);
            int root = src.FullName.TrimEnd(Path.DirectorySeparatorChar).Length + 1;
            foreach (DirectoryInfo d in src.GetDirectories("*", SearchOption.AllDirectories))
            {
                Directory.CreateDirectory(Path.Combine(dst.FullName, d.FullName.Substring(root)));
            }
            long done = 0;
            foreach (FileInfo f in files)
            {
                ct.ThrowIfCancellationRequested();
                f.CopyTo(Path.Combine(dst.FullName, f.FullName.Substring(root)));
                done += f.Length;
                if (Process != null)
                {
                    Process(this, new ProcessEventArgs() { proc = total == 0 ? 100 : 100.0 * done / total });
                }
            }
            File.Delete(mark);
            return FinishError.NONE;
        }

        private static void Delete(DirectoryInfo dir, CancellationToken ct)
        {
            dir.Refresh();
            if (!dir.Exists)
            {
                return;
            }
            // The marker goes last, so a folder left half deleted is still found.
            File.WriteAllText(Path.Combine(dir.FullName, DELMARK), "");
            foreach (DirectoryInfo d in dir.GetDirectories())
            {
                ct.ThrowIfCancellationRequested();
                d.Delete(true);
            }
            foreach (FileInfo f in dir.GetFiles().Where(f => f.Name != DELMARK))
            {
                f.Delete();
            }
            dir.Delete(true);
        }

        private static List<DirectoryInfo> Pending(string root, string mark)
        {
            if (string.IsNullOrEmpty(root) || !Directory.Exists(root))
            {
                return new List<DirectoryInfo>();
            }
            return Directory.GetFiles(root, mark, SearchOption.AllDirectories).Select(f => new FileInfo(f).Directory).ToList();
        }
    }
}
