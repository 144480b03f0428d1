/*
 * Maps the data root directories onto the folder layout the distributor works with. It finds
 * orderProt.xml files, finds NEW folders and the link files directly inside them, and builds the
 * INSERTED, ERROR_IN_INSERT and UNLOCKED paths that go with them. Every query walks the shared
 * root list: the constructor's root comes first and Add appends more, so list order decides which
 * root wins when roots overlap. A link file's machine root is the parent of its NEW folder, and
 * its machine id comes from that folder. The order file for a link file is found from the link's
 * working protocol directory, either in that directory or in its parent.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Mime;

namespace SyraTro.Data.Distributor
{
    public class DataDirAndFileNameManagement
    {   
        // Configuration
        const string ConstDefaultMachineId = "Inspection";      ///!< standard machine id.
        /// <summary>
        /// Link files sit directly inside a folder with this name. The parent of that folder is the
        /// machine root, and the INSERTED and ERROR_IN_INSERT folders are placed beside it.
        /// </summary>
        const string ConstNewDirName = "NEW";                   ///!< name of folder with new reels.
        const string ConstInsertedDirName = "INSERTED";         ///!< name of folder with inserted reels.
        const string ConstErrorDirName = "ERROR_IN_INSERT";     ///!< name of folder with reel insert errors.
        const string ConstOrderFileName = "orderProt.xml";      ///!< name of order file.

        /// <summary>
        /// Roots in insertion order, with the constructor's root at index 0. GetOrderFileForPathId
        /// uses only that first entry, and the other lookups return the first root that matches.
        /// </summary>
        List<string> dataRootDirList;

        /// <summary>
        /// Rebuilding the path from its directory name and file name drops a trailing separator, so
        /// "D:\Data\" is stored as "D:\Data". A drive root such as "C:\" has a null directory name,
        /// which Path.Combine rejects. Unlike Add, the constructor does not expand a relative path
        /// to a full path.
        /// </summary>
        public DataDirAndFileNameManagement(string dataRoot)
        {
            dataRootDirList = new List<string>();
            dataRootDirList.Add(System.IO.Path.Combine(System.IO.Path.GetDirectoryName(dataRoot), System.IO.Path.GetFileName(dataRoot)));
        }

        /// <summary>
        /// Null or empty input is ignored. The path is normalised the same way as in the
        /// constructor, and a relative path is then expanded against the current working directory.
        /// </summary>
        public void Add(string newRootDir)
        {
            if (newRootDir != null && newRootDir != "")
            {
                string newDir = Path.Combine(System.IO.Path.GetDirectoryName(newRootDir), System.IO.Path.GetFileName(newRootDir));
                if (!Path.IsPathRooted(newDir))
                    newDir = Path.GetFullPath(newDir);
                // Duplicates are detected by exact string comparison, so two spellings of the same
                // folder that differ in case or form are both kept.
                if (dataRootDirList == null || !dataRootDirList.Contains(newDir))
                {
                    if (dataRootDirList == null)
                        dataRootDirList = new List<string>();
                    dataRootDirList.Add(newDir);
                }
            }
        }

        /// <summary>
        /// returns all order files in work directory
        /// </summary>
        /// <returns></returns>
        internal List<string> GetAllOrderFiles()
        {
            // Returns null when there are no roots. It returns an empty list when roots exist but
            // hold no order files, and callers must tell these two cases apart.
            List<string> orderProtFiles = null;
            if (dataRootDirList != null)
            {
                if (dataRootDirList.Any())
                {
                    orderProtFiles = new List<string>();
                    foreach (string dir in dataRootDirList)
                    {
                        if (Directory.Exists(dir))
                        {
                            // Searches the whole subtree, so order files at any depth below a root
                            // are found.
                            string[] orderFiles = Directory.GetFiles(dir, ConstOrderFileName, SearchOption.AllDirectories);
                            if (orderFiles != null && orderFiles.Length > 0)
                            {
                                foreach (string orderProtFile in orderFiles)
                                {
                                    // One root can lie inside another, so the same file may be
                                    // found twice; only its first occurrence is kept.
                                    if (!orderProtFiles.Contains(orderProtFile))
                                        orderProtFiles.Add(orderProtFile);
                                }
                            }
                        }
                    }
                }
            }
            return orderProtFiles;
        }

        /// <summary>
        /// returns all order files in work directory
        /// </summary>
        /// <returns></returns>
        internal Dictionary<string, string> GetAllOrderFilesWithRootDir()
        {
            // Maps each order file to the root it was found under. If roots nest, the file is
            // assigned to the root that comes first in the list.
            Dictionary<string, string> orderProtFiles = null;
            if (dataRootDirList != null)
            {
                if (dataRootDirList.Any())
                {
                    orderProtFiles = new Dictionary<string, string>();
                    foreach (string dir in dataRootDirList)
                    {
                        if (Directory.Exists(dir))
                        {
                            string[] orderFiles = Directory.GetFiles(dir, ConstOrderFileName, SearchOption.AllDirectories);
                            foreach (string orderFile in orderFiles)
                            {
                                if (!orderProtFiles.ContainsKey(orderFile))
                                    orderProtFiles.Add(orderFile, dir);
                            }
                        }
                    }
                    return orderProtFiles;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the order files that exist for the link files currently in NEW folders. If two
        /// link files share one order file, the list holds that path more than once. A link file
        /// counts only when its protocol directories resolve and the order file exists on disk.
        /// </summary>
        internal List<string> GetExistingOrderFilesForLinkFiles()
        {
            List<string> orderProtFiles = new List<string>();
            List<LinkFile> link = GetNewLinkFiles();
            if (link != null )
            {
                string orderProtFile;
                foreach (LinkFile linkFile in link)
                {
                    // With firstTry set to true, the order file is looked for in the parent of the
                    // link's working protocol directory.
                    if (GetAssignedOrderFile(linkFile, true, out orderProtFile))
                    {
                        if (File.Exists(orderProtFile))
                            orderProtFiles.Add(orderProtFile);
                    }
                }
            }
            return orderProtFiles;
        }

        /// <summary>
        /// Builds the order file path under the first root. For example, root "D:\Data" and
        /// orderIdPath "M1\Order42" give "D:\Data\M1\Order42\orderProt.xml". The file is not
        /// checked for existence. The result is null when there are no roots.
        /// </summary>
        internal string GetOrderFileForPathId(string orderIdPath)
        {
            string orderProtFile = null;
            if (dataRootDirList != null)
            {
                if (dataRootDirList.Any())
                {
                    if (dataRootDirList.Count > 1)
                    {
                        DataDistributor.WriteMessage(Logging.Log.LogLevel.WARN, Properties.Resources.MWARN_GetOrderFileForPathIdMoreThanOneRootPath);
                    }

                    // With several roots, a warning is logged above and only the first root is
                    // used.
                    string dataRootDir = dataRootDirList.First();

                    orderProtFile = Path.Combine(Path.Combine(dataRootDir, orderIdPath), ConstOrderFileName);
                }
            }
            return orderProtFile;
        }

        /// <summary>
        /// returns root path of path
        /// </summary>
        /// <param name="file"></param>
        /// <returns></returns>
        internal string GetRootForFile(string file)
        {
            return GetRootPathForPath(file);
        }

        /// <summary>
        /// Matches by substring, not prefix, so a root matches if its text appears anywhere in the
        /// path. The first matching root in list order is returned, or null if none match.
        /// </summary>
        private string GetRootPathForPath(string file)
        {
            if (dataRootDirList != null)
            {
                if (dataRootDirList.Any())
                {
                    foreach (string dir in dataRootDirList)
                    {
                        if (file.Contains(dir))
                            return dir;
                    }
                }
            }
            return null;
        }

        internal bool GetAssignedOrderFile(LinkFile linkFile, bool firstTry, out string orderProtFile)
        {
            string protLocInOrder;
            string origProtDir;
            string workingProtDir;
            return GetAssignedOrderFile(linkFile, firstTry, out orderProtFile, out protLocInOrder, out origProtDir, out workingProtDir);
        }

        /// <summary>
        /// Locates the order file for a link file and where the reel protocol sits relative to it.
        /// The bool result only reports whether LinkFile.GetReelProtDirs succeeded; the out values
        /// are computed either way.
        /// </summary>
        internal bool GetAssignedOrderFile(LinkFile linkFile, bool firstTry, out string orderProtFile, out string protLocInOrder, out string origProtDir, out string workingProtDir)
        {
            orderProtFile = null;
            protLocInOrder = null;
            bool getPathOk = linkFile.GetReelProtDirs(out origProtDir, out workingProtDir);
            // Try first to find orderProt.xml in upper dir as inspection machine dir, then try orderProt.xml in inspection machine dir
            string orderProtPath = GetOrderProtPathFromReelProtPath(workingProtDir, firstTry);
            orderProtFile = Path.Combine(orderProtPath, ConstOrderFileName);
            if (!linkFile.IsContentRooted)
            {
                Uri reelProtDir = new Uri(workingProtDir);
                // Adding a trailing separator makes the order directory act as a folder base for
                // the URI. For example, base "D:\Data\M1\Order42\" and working directory
                // "D:\Data\M1\Order42\Reel7" give the relative location "Reel7".
                Uri relative = new Uri(orderProtPath + System.IO.Path.DirectorySeparatorChar).MakeRelativeUri(reelProtDir);
                protLocInOrder = relative.OriginalString;
            }
            else
            {
                // For rooted link content, the original protocol directory is passed through
                // unchanged instead of a relative location.
                protLocInOrder = origProtDir;
            }
            return getPathOk;
        }

        /// <summary>
        /// Goes from the order file's directory up to the folder directly below its data root, then
        /// turns that folder into a machine id.
        /// </summary>
        internal string GetMachineIdFromOrderProtFile(string orderFile)
        {
            return GetMachineIdForMachineRootPath(GetMachineRootPathFromOrderProtPath(Path.GetDirectoryName(orderFile)));
        }

        /// <summary>
        /// delivers all NEW directories below the data root directories
        /// </summary>
        /// <returns>if success: list with all NEW directories, else null</returns>
        internal List<string> GetAllNewPathsForRoot()
        {
            // Returns null when there are no roots, and an empty list when no NEW folder exists.
            // Roots missing on disk are skipped.
            List<string> dirNewPath = null;
            if (dataRootDirList != null)
            {
                if (dataRootDirList.Any())
                {
                    dirNewPath = new List<string>();
                    foreach (string dataRootDir in dataRootDirList)
                    {
                        if (!Directory.Exists(dataRootDir))
                            continue;
                        // Searches recursively for folders named NEW, with duplicates from nested
                        // roots removed below.
                        foreach (string dir in Directory.GetDirectories(dataRootDir, ConstNewDirName, SearchOption.AllDirectories))
                        {
                            if (dir != null)
                            {
                                if (!dirNewPath.Contains(dir))
                                    dirNewPath.Add(dir);
                            }
                        }
                    }
                }
            }
            return dirNewPath;
        }

        /// <summary>
        /// returns link file for reel as identified by reel
        /// </summary>
        /// <param name="reel">reel to look for file name</param>
        /// <returns>not null: linkFile for reel, else null</returns>
        public LinkFile GetLinkFile(string reel)
        {
            List<string> newPaths = GetAllNewPathsForRoot();
            if (newPaths != null)
            {
                if (reel != null && reel != "")
                {
                    foreach (string dir in newPaths)
                    {
                        // Reads only files directly inside each NEW folder, not its subfolders,
                        // and applies no extension filter.
                        string[] files = Directory.GetFiles(dir);
                        foreach (string file in files)
                        {
                            LinkFile linkFile = new LinkFile(file, GetMachineRootPathForNewLinkFile(file), GetMachineIdForNewLinkFile(file));
                            // A LinkFile is built for each file in turn until its Id matches the
                            // reel exactly. The search stops at the first match, following the
                            // order of NEW folders and then files.
                            if (linkFile.Id == reel)
                                return linkFile;
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// returns link files as complete file path with path in the NEW dir
        /// </summary>
        /// <returns>list of files with path in this dir</returns>
        public List<LinkFile> GetNewLinkFiles()
        {
            // Returns null when there are no roots, otherwise a list with one LinkFile for every
            // file found directly in any NEW folder.
            List<string> newPaths = GetAllNewPathsForRoot();
            if (newPaths != null)
            {
                List<LinkFile> ret = new List<LinkFile>();
                foreach (string newPath in newPaths)
                {
                    string[] files = Directory.GetFiles(newPath);
                    foreach (string file in files)
                    {
                        ret.Add(new LinkFile(file, GetMachineRootPathForNewLinkFile(file), GetMachineIdForNewLinkFile(file)));
                    }
                }
                return ret;
            }
            return null;
        }

        /// <summary>
        /// returns the inserted link file name which belongs to link file in NEW
        /// </summary>
        /// <param name="linkFileName">link file name</param>
        /// <returns></returns>
        public string GetInsertedLinkFileFromNewLinkFile(string linkFileName)
        {
            // Pure string work with no disk access and no check that the parent folder is named
            // NEW. For example, "D:\Data\M1\NEW\r.lnk" becomes "D:\Data\M1\INSERTED\r.lnk".
            string fileName = Path.GetFileName(linkFileName);
            string mainpath = GetParentFromPath(Path.GetDirectoryName(linkFileName));
            return Path.Combine(Path.Combine(mainpath, ConstInsertedDirName), fileName);
        }

        /// <summary>
        /// returns the inserted error file name which belongs to link file in NEW
        /// </summary>
        /// <param name="linkFileName">link file name</param>
        /// <returns></returns>
        public string GetErrorLinkFileFromNewLinkFile(string linkFileName)
        {
            // Same mapping as for INSERTED, so "D:\Data\M1\NEW\r.lnk" becomes
            // "D:\Data\M1\ERROR_IN_INSERT\r.lnk".
            string fileName = Path.GetFileName(linkFileName);
            string mainpath = GetParentFromPath(Path.GetDirectoryName(linkFileName));
            return Path.Combine(Path.Combine(mainpath, ConstErrorDirName), fileName);
        }

        private string GetMachineRootPathForNewLinkFile(string linkFileName)
        {
            return GetMachineRootPathFromNewPath(Path.GetDirectoryName(linkFileName));
        }

        private string GetMachineIdForNewLinkFile(string linkFileName)
        {
            return GetMachineIdForMachineRootPath(GetMachineRootPathFromNewPath(Path.GetDirectoryName(linkFileName)));
        }

        /// <summary>
        /// If the machine path equals a root that exists on disk, the default id "Inspection" is
        /// returned. For example, NEW directly under "D:\Data" gives machine root "D:\Data", which
        /// yields "Inspection". Otherwise an existing folder supplies its own name, so "D:\Data\M1"
        /// gives "M1"; a missing folder gives null.
        /// </summary>
        private string GetMachineIdForMachineRootPath(string machinePath)
        {
            if (dataRootDirList != null)
            {
                if (dataRootDirList.Any())
                {
                    if (dataRootDirList.First() != "")
                    {
                        foreach (string path in dataRootDirList)
                        {
                            if (Directory.Exists(path))
                            {
                                if (machinePath == path)
                                    return ConstDefaultMachineId;
                            }
                        }
                    }
                }
            }
            if (Directory.Exists(machinePath))
                return Path.GetFileName(machinePath);
            return null;
        }

        private string GetMachineRootPathFromNewPath(string newPath)
        {
            return GetParentFromPath(newPath);
        }

        /// <summary>
        /// Climbs parent by parent until the parent equals the matching root. For example, root
        /// "D:\Data" and order directory "D:\Data\M1\Order42" reach "D:\Data\M1". If the root is
        /// never hit, the loop ends when GetDirectoryName returns null above the drive and the
        /// result is null; this includes an order directory that is the root itself.
        /// </summary>
        private string GetMachineRootPathFromOrderProtPath(string orderProtPath)
        {
            string machinePath = null;
            bool found = false;
            string rootDir = GetRootPathForPath(orderProtPath);
            if (rootDir != null)
            {
                string dir = orderProtPath;
                while (!found && dir != null)
                {
                    string parent = GetParentFromPath(dir);
                    if (parent == rootDir)
                    {
                        found = true;
                        machinePath = dir;
                    }
                    dir = parent;
                }
            }
            return machinePath;
        }

        /// <summary>
        /// The first try uses the parent directory, and a later try uses the reel protocol
        /// directory itself.
        /// </summary>
        private string GetOrderProtPathFromReelProtPath(string reelProtPath, bool firstTry)
        {
            if (firstTry)
                return GetParentFromPath(reelProtPath);
            return reelProtPath;
        }

        private string GetParentFromPath(string path)
        {
            return Path.GetDirectoryName(path);
        }

        public string[] GetProtFilePathFromExtPackagePath(string path)
        {
            List<string> filePaths = new List<string>();
            var directory = Path.GetDirectoryName(path);  // PackageDir/NEW/Machine/REEL
            // Splits on both separator kinds. For example, "X:\a\b\Pkg\NEW\M1\Reel7" gives seven
            // parts, with index 2 = "b" and index 3 = "Pkg". These are the fifth-last and
            // fourth-last parts, and they are placed between each root and "UNLOCKED".
            string[] directories = directory.Split('\\', '/');
            // With fewer than six parts, an empty array is returned.
            if (directories.Length >= 6)
            {
                foreach (string dataRootDir in dataRootDirList)
                {
                    filePaths.Add(string.Format("{0}/{1}/{2}/UNLOCKED", dataRootDir, directories[directories.Length - 5], directories[directories.Length - 4]));
                }
            }
            return filePaths.ToArray();
        }

        public string GetExtProtFilePathFromExtPackagePath(string path)
        {
            // Inserts the whole directory part of path. For example, "Reel7/p.zip" gives
            // "NEW/Inspection/Reel7/UNLOCKED".
            return string.Format(ConstNewDirName + "/" + ConstDefaultMachineId + "/{0}/UNLOCKED", Path.GetDirectoryName(path));
        }
    }
}
