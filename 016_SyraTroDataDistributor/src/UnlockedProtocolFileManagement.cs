/*
 * Keeps one text file per order id in the folder UNLOCKED under the first data root. Each line of
 * a file is a package file path. Add creates the folder and file as needed and appends a path only
 * if no existing line contains it already. After a new file is created, DeleteNeedlessFiles
 * removes every unlocked file in which at least one listed path now exists on disk.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using SyraTro.Logging;

namespace SyraTro.Data.Distributor
{
    public class UnlockedProtocolFileManagement
    {
        // Configuration
        const string ConstUnlockedDirName = "UNLOCKED";         ///!< name of folder with unlocked protocol files
        const string ConstFileExtension = "txt";              ///!< extension of unlocked protocol files

        /// <summary>
        /// Only index 0 is read. The constructor sets the one entry, normalised without a trailing
        /// separator.
        /// </summary>
        List<string> dataRootDirList;

        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="dataRoot">root directory of data (main directory for work directories)</param>
        public UnlockedProtocolFileManagement(string dataRoot)
        {
            dataRootDirList = new List<string>();
            dataRootDirList.Add(System.IO.Path.Combine(System.IO.Path.GetDirectoryName(dataRoot), System.IO.Path.GetFileName(dataRoot)));
        }

        /// <summary>
        /// adds an entry
        /// </summary>
        /// <param name="orderId">reel order id</param>
        /// <param name="reelId">reel id</param>
        /// <param name="packageFilePath">information package path</param>
        public bool Add(string orderId, string reelId, string packageFilePath)
        {
            // Only empty strings are rejected here. The method returns false when the root list is
            // empty, the root does not exist, or the UNLOCKED folder cannot be made.
            if (orderId != string.Empty && reelId != string.Empty && packageFilePath != string.Empty)
            {
                if (dataRootDirList != null)
                {
                    if (dataRootDirList.Count > 0)
                    {
                        // create directory if not exists
                        if (Directory.Exists(dataRootDirList[0]))
                        {
                            // Forward slashes are used, and the file system APIs accept them
                            // alongside backslashes.
                            string dirOfUnlockedFile = string.Format("{0}/{1}", dataRootDirList[0], ConstUnlockedDirName);
                            if (!Directory.Exists(dirOfUnlockedFile))
                                Directory.CreateDirectory(dirOfUnlockedFile);
                            // This second check catches a folder that still does not exist after
                            // the create attempt.
                            if (!Directory.Exists(dirOfUnlockedFile))
                                return false;
                            // create file if not exists
                            string fileOfUnlockedFile = string.Format("{0}/{1}.{2}", dirOfUnlockedFile, orderId, ConstFileExtension);
                            // The order id becomes part of the file name. If it resolves outside
                            // UNLOCKED, nothing is written; for example, "../x" gives
                            // "<root>/UNLOCKED/../x.txt", which resolves to "<root>/x.txt".
                            if (!IsInsideDirectory(fileOfUnlockedFile, dirOfUnlockedFile))
                                return false;
                            // A new file gets the package path as its only line.
                            if (!File.Exists(fileOfUnlockedFile))
                            {
                                // Create a file to write to.
                                using (StreamWriter sw = File.CreateText(fileOfUnlockedFile))
                                {
                                    DataDistributor.WriteMessage(Log.LogLevel.DEBUG, string.Format("Creating unlocked file {0}.", fileOfUnlockedFile));
                                    sw.WriteLine(packageFilePath);
                                    sw.Flush();
                                    sw.Close();
                                }
                                // Cleanup runs only after a file is created, not after an append
                                // or an early return.
                                DeleteNeedlessFiles();
                                return true;
                            }
                            // package path is already inserted into file
                            bool alreadyInsertedPackagePath = false;
                            using (StreamReader sr = File.OpenText(fileOfUnlockedFile))
                            {
                                string s = "";
                                while ((s = sr.ReadLine()) != null)
                                {
                                    // Matching is by substring, not whole line. A line such as
                                    // "C:\p\a.zip.bak" counts as already holding "C:\p\a.zip", and
                                    // true is returned without writing.
                                    if (s.Contains(packageFilePath))
                                    {
                                        alreadyInsertedPackagePath = true;
                                        break;
                                    }
                                }
                                sr.Close();
                            }
                            if (alreadyInsertedPackagePath)
                                return true;

                            // add to file
                            using (StreamWriter sw = File.AppendText(fileOfUnlockedFile))
                            {
                                // The path is appended as a new line at the end of the existing
                                // file.
                                DataDistributor.WriteMessage(Log.LogLevel.DEBUG, string.Format("Appending unlocked file {0}.", fileOfUnlockedFile));
                                sw.WriteLine(packageFilePath);
                                sw.Flush();
                                sw.Close();
                            }
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        private static bool IsInsideDirectory(string filePath, string dirPath)
        {
            // The trailing separator is trimmed and then added back once. This ensures that a
            // sibling folder such as "UNLOCKED2" does not pass the prefix test for "UNLOCKED".
            string fullDir = Path.GetFullPath(dirPath).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string fullFile = Path.GetFullPath(filePath);
            // The comparison ignores case, matching Windows path rules.
            return fullFile.StartsWith(fullDir, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// deletes all unlocked files which list an existing package file
        /// </summary>
        public void DeleteNeedlessFiles()
        {
            if (dataRootDirList != null)
            {
                if (dataRootDirList.Count > 0)
                {
                    if (Directory.Exists(dataRootDirList[0]))
                    {
                        string dirOfUnlockedFile = string.Format("{0}/{1}", dataRootDirList[0], ConstUnlockedDirName);
                        if (!Directory.Exists(dirOfUnlockedFile))
                            return ;

                        // Deletions are collected first and carried out after every file has been
                        // read, so no file is removed while it is still being scanned.
                        List<string> filesToDelete = new List<string>();
                        // check all unlocked files
                        string[] filesOfUnlockedFile = Directory.GetFiles(dirOfUnlockedFile);
                        foreach (string file in filesOfUnlockedFile)
                        {
                            bool foundExistingFile = false;
                            using (StreamReader sr = File.OpenText(file))
                            {
                                string s = "";
                                while ((s = sr.ReadLine()) != null)
                                {
                                    // One existing path is enough to mark the whole file; reading
                                    // stops at the first hit. Empty or invalid lines make
                                    // File.Exists return false.
                                    if (File.Exists(s))
                                    {
                                        foundExistingFile = true;
                                        break;
                                    }
                                }
                                sr.Close();
                            }
                            if (foundExistingFile)
                                filesToDelete.Add(file);
                        }
                        // Every file under UNLOCKED is scanned, not only the one just created by
                        // Add.
                        foreach (string delFile in filesToDelete)
                        {
                            DataDistributor.WriteMessage(Log.LogLevel.DEBUG, string.Format("Deleting unlocked file {0}.", delFile));
                            File.Delete(delFile);
                        }
                    }
                }
            }
        }
    }
}
