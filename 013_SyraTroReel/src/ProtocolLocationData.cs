/*
 * Locates one protocol XML file inside an unpacked protocol package and reads or writes it as a
 * ProtocolDataElement. The constructor resolves both directories to absolute paths and unpacks the
 * zip package into the working directory when needed. It then records the single subfolder and its
 * single XML file as a relative directory plus a file name. The path properties rebuild absolute
 * paths from those fields, preferring the working copy over the original; GetProtData reads
 * through them, and Save writes into the working directory.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using System.Runtime.Serialization;
using System.Collections.Generic;
using System.IO.Compression;

using SyraTro.Reel.XReelProtocol;

namespace SyraTro.Reel
{
    [DataContract]
    [KnownType(typeof(XProtocolAndOrderLocationData))]
    public class ProtocolLocationData : DateTimeData
    {
        [DataMember]
        protected string packageFileName = null;
        [DataMember]
        protected string fileRelLocationDir = null;
        [DataMember]
        protected string fileName = null;

        [DataMember]
        protected string absOrigProtLocationDir = null;
        [DataMember]
        protected string absWorkingProtLocationDir = null;


        #region Constructors

        // ProtocolLocationData(protPackage, origProtLoc, workingProtLoc)
        public ProtocolLocationData(string protPackage, string origProtLoc, string workingProtLoc)
        {
            // The equality checks compare these absolute strings exactly, and relative inputs
            // resolve against the current directory here.
            absOrigProtLocationDir = Path.GetFullPath(origProtLoc);
            absWorkingProtLocationDir = Path.GetFullPath(workingProtLoc);
            // Created before ExtractFiles, which unpacks into this directory.
            if (!Directory.Exists(absWorkingProtLocationDir))
            {
                Directory.CreateDirectory(absWorkingProtLocationDir);
            }

            packageFileName = protPackage;

            // The return value is ignored, so a missing package still lets the scan below find
            // folders that are already unpacked.
            ExtractFiles();

            // The original directory is tried first. The working directory is scanned the same way
            // only when the original holds no subfolder or more than one.
            List<string> ldirs = Directory.EnumerateDirectories(absOrigProtLocationDir, "*").ToList();
            if (ldirs != null)
            {
                if (ldirs.Count == 1)
                {
                    List<string> lfiles = Directory.EnumerateFiles(ldirs[0],"*.xml").ToList();
                    if (lfiles != null)
                    {
                        // Exactly one XML file is required. Zero or several files are logged and
                        // leave fileName and fileRelLocationDir null, which makes the path
                        // properties return null.
                        if (lfiles.Count == 1)
                        {
                            fileName = Path.GetFileName(lfiles[0]);
                            // The trailing separator makes the base a directory, so the relative
                            // URI is just the subfolder name. Unescaping turns percent-encoded
                            // characters, for example %20, back into the plain characters of the
                            // folder name.
                            fileRelLocationDir = Uri.UnescapeDataString(new Uri (absOrigProtLocationDir + Path.DirectorySeparatorChar). 
                                MakeRelativeUri(new Uri(ldirs[0])).OriginalString);
                            return;
                        }
                    }
                    WriteProtocolLogs.WriteExceptionMessage ("ProtocolLocationData-Exception", "Protocol files exceeding one file per directory are not allowed!");
                    return;
                }
            }
            ldirs = Directory.EnumerateDirectories(absWorkingProtLocationDir, "*").ToList();
            if (ldirs != null)
            {
                if (ldirs.Count == 1)
                {
                    List<string> lfiles = Directory.EnumerateFiles(ldirs[0],"*.xml").ToList();
                    if (lfiles != null)
                    {
                        if (lfiles.Count == 1)
                        {
                            fileName = Path.GetFileName(lfiles[0]);
                            fileRelLocationDir = Uri.UnescapeDataString(new Uri (absWorkingProtLocationDir + Path.DirectorySeparatorChar). 
                                MakeRelativeUri(new Uri(ldirs[0])).OriginalString);
                            return;
                        }
                    }
                    WriteProtocolLogs.WriteExceptionMessage ("ProtocolLocationData-Exception", "Protocol files exceeding one file per directory are not allowed!");
                    return;
                }
            }
            // Reached when neither directory has exactly one subfolder.
            WriteProtocolLogs.WriteExceptionMessage ("ProtocolLocationData-Exception", "Subfolders containing protocol files are assumed to be exactly one!");
        }

        // ProtocolLocationData(cp)
        protected ProtocolLocationData(ProtocolLocationData cp) : base(cp)
        {
            // A null source leaves every field null.
            if (cp != null)
            {
                fileName = cp.fileName;
                fileRelLocationDir = cp.fileRelLocationDir;
                packageFileName = cp.packageFileName;
                absOrigProtLocationDir = cp.absOrigProtLocationDir;
                absWorkingProtLocationDir = cp.absWorkingProtLocationDir;
            }
        }

        // ProtocolLocationData()
        protected ProtocolLocationData()
        {
        }
        #endregion

        #region Data Member Accessing

        /// <summary>
        /// The empty private setter lets the serializer write the computed value and discard it on
        /// read, so after deserialization the getter recomputes it from the stored fields.
        /// </summary>
        [DataMember]
        public string ProtocolFilePath
        {
            get
            {
                if (fileRelLocationDir == null)
                {
                    return null;
                }
                string absWorkingProtFilePointer = Path.Combine(absWorkingProtLocationDir, fileRelLocationDir);
                // The working copy wins over the original whenever its folder exists, for example
                // after the first Save has created it.
                if (Directory.Exists(absWorkingProtFilePointer))
                {
                    return absWorkingProtFilePointer;
                }

                string absProtFilePointer = Path.Combine(absOrigProtLocationDir, fileRelLocationDir);
                if (Directory.Exists(absProtFilePointer))
                {
                    return absProtFilePointer;
                }

                return null;
            }
            private set {}
        }

        [DataMember]
        public string ProtocolFileLocation
        {
            get
            {
                // Null when the folder or the file is missing, so callers can treat null as
                // nothing to read.
                string path = ProtocolFilePath; 
                if (path != null)
                {
                    string fname = Path.Combine(path, fileName);
                    if (File.Exists(fname))
                    {
                        return fname;
                    }
                }
                return null;
            }
            private set {}
        }

        [DataMember]
        public string ProtocolOrigPathLocation
        {
            get
            {
                if (fileRelLocationDir == null)
                {
                    return null;
                }
                // Unlike ProtocolFilePath, this does not check that the folder exists.
                return Path.Combine(absOrigProtLocationDir, fileRelLocationDir);
            }
            private set {}
        }

        [DataMember]
        public string ProtocolLocationInPackage
        {
            get
            {
                return fileRelLocationDir;
            }
            private set {}
        }

        [DataMember]
        public string ProtocolPackageFileLocation
        {
            get
            {
                // Always built on the original directory, even when ExtractFiles found the package
                // in the working directory.
                return string.Format("{0}{1}{2}", absOrigProtLocationDir, Path.DirectorySeparatorChar, packageFileName);
            }
            private set {}
        }

        
        #endregion

        #region Interaction with underlying Files

        private void closeStream (FileStream protFileStream)
        {
            if (protFileStream != null)
            {
                protFileStream.Flush ();
                protFileStream.Close ();
                protFileStream = null;
            }
        }

        public bool IsFileTooLarge()
        {
            bool tooLarge = false;
            if (ProtocolFileLocation != null)
            {
                if (File.Exists(ProtocolFileLocation))
                {
                    FileInfo fi = new FileInfo(ProtocolFileLocation);
                    if (fi != null)
                    {
                        // The limit is 15 MiB (15,728,640 bytes). A file of exactly that size is
                        // not too large, and a missing file also yields false.
                        if (fi.Length > (1024 * 1024 * 15))
                        {
                            tooLarge = true;
                        }
                    }
                }
            }
            return tooLarge;
        }

        public ProtocolDataElement GetProtData ()
        {
            ProtocolDataElement nwProt = null;
            FileStream protFileStream = null;
            if (ProtocolFileLocation != null)
            {
                // Opened read-only with FileShare.Read, so other readers are not blocked while the
                // file loads.
                if (File.Exists(ProtocolFileLocation))
                {
                    protFileStream = new FileStream (ProtocolFileLocation,
                        FileMode.Open, FileAccess.Read, FileShare.Read);
                }
            }
            if (protFileStream != null)
            {
                // The whole document is parsed from the stream. The result stays null when no file
                // was located.
                XElement xel = XElement.Load(protFileStream);
                if (xel != null)
                {
                    nwProt = new ProtocolDataElement(xel);
                }
                closeStream (protFileStream);
            }
            return nwProt;
        }

        public bool Save (ProtocolDataElement protData)
        {
            if (protData != null)
            {
                // The relative folder found by the constructor scan is reused under the working
                // directory, mirroring the layout of the original.
                if (!Directory.Exists(Path.Combine(absWorkingProtLocationDir, fileRelLocationDir))) 
                {
                    Directory.CreateDirectory(Path.Combine (absWorkingProtLocationDir, fileRelLocationDir));
                }
                string loc = Path.Combine(Path.Combine(absWorkingProtLocationDir, fileRelLocationDir), fileName);
                FilenameHandler.PrepareFileForSave(loc,true);
                FileStream protFileStream = null;
                // Truncate empties an existing file, so shorter content leaves no tail of the old
                // content; Create covers the first save.
                if (File.Exists(loc))
                {
                    // WriteThrough with a one-byte (no) buffer makes each write go straight to disk.
                    protFileStream = new FileStream (loc, FileMode.Truncate, FileAccess.Write, 
                        FileShare.None, 1, FileOptions.WriteThrough);
                }
                else
                {
                    protFileStream = new FileStream (loc, FileMode.Create, FileAccess.Write, 
                        FileShare.None, 1, FileOptions.WriteThrough);
                }
                if (protFileStream != null)
                {
                    protData.Save(protFileStream);
                    protFileStream.Flush ();
                    closeStream (protFileStream);
                }
            }
            return true;
        }
        #endregion
        #region Internal Storage Management

        internal bool ExtractFiles()
        {
            string destLoc = null;
            string testLoc = null;
            if (packageFileName != null)
            {
                // The working directory is checked first, so a package copied there takes
                // precedence over the one in the original directory.
                testLoc = Path.Combine(absWorkingProtLocationDir, packageFileName);
                if (File.Exists(testLoc))
                {
                    destLoc = absWorkingProtLocationDir;
                }
                else
                {
                    testLoc = Path.Combine(absOrigProtLocationDir, packageFileName);
                    if (File.Exists(testLoc))
                    {
                        destLoc = absOrigProtLocationDir;
                    }
                    else
                        testLoc = null;
                }
            }
            if (destLoc != null && testLoc != null)
            {
                // Extraction happens only when the directory holding the package has no subfolders
                // yet. Otherwise the package counts as already unpacked and the result is true.
                List<string> ldirs = Directory.EnumerateDirectories(destLoc).ToList();
                if (ldirs == null || ldirs.Count == 0)
                {
                    ZipStorer zip = ZipStorer.Open(testLoc, FileAccess.Read);
                    
                    // Always unpacks into the working directory, even when the package was found
                    // in the original directory.
                    zip.ExtractAll(absWorkingProtLocationDir);
                    zip.Close();

                    ldirs = Directory.EnumerateDirectories (absWorkingProtLocationDir).ToList();
                    // Logs and returns false when extraction produced no folder.
                    if (ldirs == null || ldirs.Count <= 0)
                    {
                        WriteProtocolLogs.WriteExceptionMessage ("Protocol-Extraction-Exception", "No Files extracted from " + testLoc+ ".");
                        return false;
                    }
                }
                return true;
            }
            // False when no package name was given or the package exists in neither directory.
            return false;
        }
        internal bool DeletePackageFile ()
        {
            string fileName = Path.Combine (absWorkingProtLocationDir, packageFileName);
            if (File.Exists(fileName))
            {
            
                // The package is deleted only when its contents appear to be unpacked, that is,
                // when the working directory holds at least one folder.
                List<string> dirs = Directory.EnumerateDirectories(absWorkingProtLocationDir).ToList();
                if (dirs == null || dirs.Count < 1)
                {
                    return false;
                }
            
                // Up to 10 attempts; each failed delete calls DoEventsMimic.DoEvents before the
                // next try.
                for (short ct = 10; File.Exists (fileName) && ct > 0; ct--)
                {
                    try
                    {
                        File.Delete (fileName);
                    }
                    catch
                    {
                        DoEventsMimic.DoEvents ();
                    }
                }
                // False if the file still exists after all attempts.
                if (File.Exists (fileName))
                {
                    return false;
                }
                return true;
            }
            return false;
        }
        #endregion
        #region Equality Check
        public bool IsEqual(string newPackage, string packageLoc)
        {
            // Matches when packageLoc equals either directory by exact, case-sensitive string
            // comparison, so a relative or differently spelled path does not match.
            if (packageLoc == absOrigProtLocationDir ||
                packageLoc == absWorkingProtLocationDir)
            {
                if (packageFileName == newPackage)
                {
                    return true;
                }
            }
            return false;
        }
        public bool IsEqual(ProtocolLocationData testLoc)
        {
            // Sharing either the original or the working directory, together with the same package
            // name, is enough to count as equal.
            if (absOrigProtLocationDir == testLoc.absOrigProtLocationDir ||
                absWorkingProtLocationDir == testLoc.absWorkingProtLocationDir)
            {
                if (packageFileName == testLoc.packageFileName)
                {
                    return true;
                }
            }
            return false;
        }
        #endregion
    }
}
