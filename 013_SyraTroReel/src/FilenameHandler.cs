/*
 * Keeps the current contents of an existing file, before it is overwritten, as a numbered copy
 * named name.N.ext. N starts at 2 and skips names already taken in the folder or, when
 * compressing, in the sibling name.zip archive. With compression on, the copy is added to that
 * archive and then deleted from the folder. If no archive existed yet, a new one is created and
 * the loose numbered copies found in the folder are moved into it first. Deletions are retried up
 * to five times, pumping the dispatcher between attempts. Any exception is logged and cleaned up
 * after rather than rethrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO.Compression;

namespace SyraTro.Reel
{
    public class FilenameHandler
    {
        public FilenameHandler()
        {
        }

        /// <summary>
        /// Does nothing when the file does not exist, since there is nothing to keep; compress
        /// selects archiving into name.zip beside the file.
        /// </summary>
        public static void PrepareFileForSave(String file, Boolean compress)
        {
            if (System.IO.File.Exists(file))
            {
                //--------------officelike---------------
                //Check for other files in the directory
                //Collect their names for check
                //Name the new file in the format
                //
                //FileNameWithoutExtension.x.Extension
                //
                //where x is the next running number
                //not already present in the directory
                //or the archive
                //--------------officelike---------------

                String factArchiveName = null;
                // Declared outside the try so the catch block can remove a half-made copy and
                // close or set aside the archive.
                String copyName = null;
                ZipStorer zip = null;

                try
                {
                    String pathname = System.IO.Path.GetDirectoryName(file);
                    String filename = System.IO.Path.GetFileName(file);
                    String fileNameWithoutExtension = System.IO.Path.GetFileNameWithoutExtension(filename);
                    String fileExtension = System.IO.Path.GetExtension(filename);

                    // For C:\data\report.txt this gives C:\data\report.zip; the archive name drops
                    // the original extension.
                    factArchiveName = System.IO.Path.Combine(pathname, fileNameWithoutExtension + ".zip");

                    List<String> archivedFiles = null;
                    if (compress)
                    {
                        if (System.IO.File.Exists(factArchiveName))
                        {
                            // An archive that exists but lists no entries leaves archivedFiles
                            // null, so the folder scan below supplies the taken names instead,
                            // while zip stays open and no new archive is created.
                            zip = ZipStorer.Open(factArchiveName, System.IO.FileAccess.ReadWrite);
                            List<ZipStorer.ZipFileEntry> dir = zip.ReadCentralDir();
                            if (dir != null)
                            {
                                if (dir.Count > 0)
                                {
                                    archivedFiles = new List<string>();
                                    for (UInt16 cnt = 0; cnt < dir.Count; cnt++)
                                    {
                                        archivedFiles.Add(dir.ElementAt(cnt).FilenameInZip);
                                    }
                                }
                            }
                        }
                    }
                    // Without an archive list, loose numbered copies of the target in the folder
                    // (name.N.ext) serve as the blocked names.
                    if (archivedFiles == null)
                    {
                        String[] allFiles = System.IO.Directory.GetFiles(pathname, "*" + fileExtension);
                        if (allFiles != null)
                        {
                            if (allFiles.Length > 0)
                            {
                                archivedFiles = new List<string>();
                                for (UInt16 cnt = 0; cnt < allFiles.Length; cnt++)
                                {
                                    // Strips the directory and its separator, leaving the bare
                                    // file name to compare against.
                                    String bareName = allFiles[cnt].Substring(pathname.Length + 1);
                                    String copyPrefix = fileNameWithoutExtension + ".";
                                    // Only files shaped prefix.digits.ext count. For report.txt,
                                    // report.3.txt passes with middle part "3"; report.txt itself,
                                    // report.a.txt and report..txt are rejected.
                                    if (bareName != filename
                                        && bareName.Length > copyPrefix.Length + fileExtension.Length
                                        && bareName.StartsWith(copyPrefix, StringComparison.OrdinalIgnoreCase)
                                        && bareName.EndsWith(fileExtension, StringComparison.OrdinalIgnoreCase)
                                        && bareName.Substring(copyPrefix.Length, bareName.Length - copyPrefix.Length - fileExtension.Length).All(Char.IsDigit))
                                    {
                                        archivedFiles.Add(bareName);
                                    }
                                }
                            }
                        }
                    }

                    // Incremented before first use, so the first candidate number is 2. With
                    // report.2.txt and report.3.txt taken, the loop tries 2 and 3, then settles on
                    // report.4.txt if no such file is in the folder.
                    UInt32 fileNameNoSuffix = 1;
                    for (; ; )
                    {
                        fileNameNoSuffix++;
                        copyName = fileNameWithoutExtension + "." + fileNameNoSuffix.ToString() + fileExtension;
                        if (archivedFiles != null)
                        {
                            if (archivedFiles.Contains(copyName))
                            {
                                continue;
                            }
                        }
                        // A name is accepted only if it is free both in the collected list and on
                        // disk.
                        if (!System.IO.File.Exists(System.IO.Path.Combine(pathname, copyName)))
                        {
                            break;
                        }
                    }

                    //Target filename found
                    //Copy file

                    System.IO.File.Copy(System.IO.Path.Combine(pathname, filename), System.IO.Path.Combine(pathname, copyName));

                    if (compress)
                    {
                        // zip is null here only when no archive existed, so a fresh one is made
                        // and the loose numbered copies collected from the folder are moved into
                        // it.
                        if (zip == null)
                        {
                            zip = ZipStorer.Create(factArchiveName, "");
                            if (zip != null)
                            {
                                if (archivedFiles != null)
                                {
                                    foreach (String aFile in archivedFiles)
                                    {
                                        ZipStorer.ZipFileEntry entry = zip.AddFile(ZipStorer.Compression.Deflate, System.IO.Path.Combine(pathname, aFile), aFile, "");
                                    
                                        // Up to five delete attempts; a failed delete pumps the
                                        // dispatcher before checking again, and the loop stops as
                                        // soon as the file is gone. A file still present after
                                        // five tries is left in place without an error.
                                        for (UInt16 cnt = 0; cnt < 5; cnt++)
                                        {
                                            try
                                            {
                                                System.IO.File.Delete(System.IO.Path.Combine(pathname, aFile));
                                            }
                                            catch
                                            {
                                                DoEventsMimic.DoEvents();
                                            }
                                            if (!System.IO.File.Exists(System.IO.Path.Combine(pathname, aFile))) break;
                                        }
                                    }
                                }
                                archivedFiles = null;
                            }
                        }
                        // Adds the new copy under its bare name, closes the archive and clears zip
                        // so the catch block will not close it a second time.
                        if (zip != null)
                        {
                            ZipStorer.ZipFileEntry entry = zip.AddFile(ZipStorer.Compression.Deflate, System.IO.Path.Combine(pathname, copyName), copyName, "");
                            zip.Close();
                            zip = null;

                            // Same bounded retry as above, this time for the copy just archived.
                            for (UInt16 cnt = 0; cnt < 5; cnt++)
                            {
                                try
                                {
                                    System.IO.File.Delete(System.IO.Path.Combine(pathname, copyName));
                                }
                                catch
                                {
                                    DoEventsMimic.DoEvents();
                                }
                                if (!System.IO.File.Exists(System.IO.Path.Combine(pathname, copyName))) break;
                            }
                        }
                    }
                }
                catch (Exception excep)
                {
                    // Errors are logged and swallowed; callers get no signal that the copy was not
                    // kept.
                    Logging.Log.Save(Logging.Log.LogType.AppDef, Logging.Log.LogLevel.Error, "SyraTro.Reel.FilenameHandler.PrepareFileForSave", "", excep.ToString());

                    try
                    {
                        if (zip != null)
                        {
                            // Closes an archive left open by the failure before it is moved.
                            zip.Close();
                        }
                        if (factArchiveName != null)
                        {
                            if (System.IO.File.Exists(factArchiveName))
                            {
                                // An existing name.zip is renamed to name.zip.DEBUG, replacing any
                                // earlier .DEBUG file, whether or not compress was requested.
                                String debugName = factArchiveName + ".DEBUG";
                                if (System.IO.File.Exists(debugName)) System.IO.File.Delete(debugName);
                                System.IO.File.Move(factArchiveName, debugName);
                            }
                        }
                        if (copyName != null)
                        {
                            // Rebuilds the directory from file because pathname is scoped to the
                            // try block; the copy is deleted so a failed run leaves no stray
                            // numbered file.
                            String copyPath = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(file) ?? "", copyName);
                            if (System.IO.File.Exists(copyPath))
                            {
                                System.IO.File.Delete(copyPath);
                            }
                        }
                    }
                    catch (Exception excep2)
                    {
                        // A failure during cleanup is only logged, so the archive may stay open or
                        // in place.
                        Logging.Log.Save(Logging.Log.LogType.AppDef, Logging.Log.LogLevel.Error, "SyraTro.Reel.FilenameHandler.PrepareFileForSave", "", excep2.ToString());
                    }
                }
            }
        }
    }
}
