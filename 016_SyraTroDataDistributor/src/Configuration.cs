/*
 * Loads the application's settings from an XML file into static properties, using typed readers
 * that fall back to a default whenever a node is missing or cannot be parsed. LoadConfigFromFile()
 * loads the file named by ConfigFile and checks the root element's name, then hands that root to
 * the overload that reads the "Config" child. That overload starts logging as soon as the logging
 * values are known and resolves relative paths against ConfigFile, so ConfigFile must be set
 * before either call. LinkFile wraps a file whose text is a path to content, resolved against a
 * working machine root, and two comparers order LinkFile instances by file creation time.
 */
using System;

using BuildMetadata;

namespace SyraTro.Data.Distributor
{
    internal class Configuration
    {
        /// <summary>
        /// Set to Succsess at the start of each load and lowered to noSuccsess by any reader that
        /// falls back to its default, so after a load it tells a fully read file from one that used
        /// defaults.
        /// </summary>
        public static Configuration.EConfigLoaded isLoaded { get; set; }

        public static int Port { get; set; }

        /// <summary>
        /// Used both as the location of the file to load and as the base URI for relative
        /// Logging_Path and DataRootPath values.
        /// </summary>
        public static Uri ConfigFile { get; set; }

        public static string AppName { get; set; }

        public static int WindowVisibleState { get; set; }

        public static string UriTCJobInfo { get; set; }

        public static bool QUABERIAInternal { get; set; }

        public static string CustomerReelIdMode { get; set; }

        public static bool LockIncoming { get; set; }

        public static string ExtProtLocation { get; set; }

        public static string DataRootPath { get; set; }

        public static int Logging_Level { get; set; }

        public static string Logging_Path { get; set; }

        public static TimeSpan Logging_TimeSpan { get; set; }

        /// <summary>
        /// Base reader for the other overloads. A missing child makes Element return null, so
        /// reading .Value throws; the exception is logged, isLoaded drops to noSuccsess and Default
        /// is returned. A null aElement goes down the same path.
        /// </summary>
        private static string XMLElement(System.Xml.Linq.XElement aElement, string XMLNode, string Default)
        {
            try
            {
                return aElement.Element(XMLNode).Value;
            }
            catch (Exception ex)
            {
                Logging.Log.Save(Logging.Log.LogType.SYSTEM, Logging.Log.LogLevel.ERROR, ResourceStringReader.ReadInternedString(398), "Failed to read '" + XMLNode + "' from config file. Setting value to default '" + Default, ex.ToString());
                Configuration.isLoaded = EConfigLoaded.noSuccsess;
                return Default;
            }
        }

        /// <summary>
        /// Passes Default.ToString() to the string reader, so a missing node yields "True" or
        /// "False", which bool.Parse accepts. Only a node that is present but not a boolean, such
        /// as "yes", reaches this catch and logs a second time.
        /// </summary>
        private static bool XMLElement(System.Xml.Linq.XElement aElement, string XMLNode, bool Default)
        {
            string aString = string.Empty;
            try
            {
                aString = Configuration.XMLElement(aElement, XMLNode, Default.ToString());
                return bool.Parse(aString);
            }
            catch (Exception ex)
            {
                Logging.Log.Save(Logging.Log.LogType.SYSTEM, Logging.Log.LogLevel.ERROR, ResourceStringReader.ReadInternedString(398), "Failed to read '" + XMLNode + "' Value: " + aString + " from config file. Setting value to default '" + Default.ToString(), ex.ToString());
                Configuration.isLoaded = EConfigLoaded.noSuccsess;
                return Default;
            }
        }

        /// <summary>
        /// Default must be a value of enumType: its ToString() gives the member name, which
        /// Enum.Parse turns back into the same value when the node is missing. Present text must be
        /// a member name or a numeric string.
        /// </summary>
        private static object XMLElement(Type enumType, System.Xml.Linq.XElement aElement, string XMLNode, object Default)
        {
            string aString = string.Empty;

            try
            {
                aString = Configuration.XMLElement(aElement, XMLNode, Default.ToString());
                return Enum.Parse(enumType, aString);
            }
            catch (Exception ex)
            {
                Logging.Log.Save(Logging.Log.LogType.SYSTEM, Logging.Log.LogLevel.ERROR, ResourceStringReader.ReadInternedString(398), "Failed to read '" + XMLNode + "' Value: " + aString + " from config file. Setting value to default '" + Default.ToString(), ex.ToString());
                Configuration.isLoaded = EConfigLoaded.noSuccsess;
                return Default;
            }
        }

        /// <summary>
        /// int.Parse rejects text like "69.5" or "", which leads to the catch and returns Default.
        /// A missing node parses Default's own text instead.
        /// </summary>
        private static int XMLElement(System.Xml.Linq.XElement aElement, string XMLNode, int Default)
        {
            string aString = string.Empty;

            try
            {
                aString = Configuration.XMLElement(aElement, XMLNode, Default.ToString());
                return int.Parse(aString);
            }
            catch (Exception ex)
            {
                Logging.Log.Save(Logging.Log.LogType.SYSTEM, Logging.Log.LogLevel.ERROR, ResourceStringReader.ReadInternedString(398), "Failed to read '" + XMLNode + "' Value: " + aString + " from config file. Setting value to default '" + Default.ToString(), ex.ToString());
                Configuration.isLoaded = EConfigLoaded.noSuccsess;
                return Default;
            }
        }

        /// <summary>
        /// The int reader already handles missing and non-numeric nodes, so this catch only sees
        /// Convert.ToUInt16 overflowing on values outside 0..65535. For example, 70000 logs and
        /// returns the fixed value 6999 rather than Default.
        /// </summary>
        private static ushort UInt16XMLElement(System.Xml.Linq.XElement aElement, string XMLNode, int Default)
        {
            int aValue = 0;

            try
            {
                aValue = Configuration.XMLElement(aElement, XMLNode, Default);
                return Convert.ToUInt16(aValue);
            }
            catch (Exception ex)
            {
                Logging.Log.Save(Logging.Log.LogType.SYSTEM, Logging.Log.LogLevel.ERROR, ResourceStringReader.ReadInternedString(698), "Failed to read '" + XMLNode + "' Value: " + aValue.ToString() + " from config file. Setting value to default '" + Default.ToString(), ex.ToString());
                Configuration.isLoaded = EConfigLoaded.noSuccsess;
                return 6999;
            }
        }

        /// <summary>
        /// TimeSpan text uses the d.hh:mm:ss form: "00:00:10" is ten seconds. Default.ToString()
        /// produces text in that form, so a missing node parses back to Default.
        /// </summary>
        private static TimeSpan XMLElement(System.Xml.Linq.XElement aElement, string XMLNode, TimeSpan Default)
        {
            string aString = string.Empty;

            try
            {
                aString = Configuration.XMLElement(aElement, XMLNode, Default.ToString());
                return TimeSpan.Parse(aString);
            }
            catch (Exception ex)
            {
                Logging.Log.Save(Logging.Log.LogType.SYSTEM, Logging.Log.LogLevel.ERROR, ResourceStringReader.ReadInternedString(398), "Failed to read '" + XMLNode + "' Value: " + aString + " from config file. Setting value to default '" + Default.ToString(), ex.ToString());
                Configuration.isLoaded = EConfigLoaded.noSuccsess;
                return Default;
            }
        }

        /// <summary>
        /// double.Parse uses the current culture, as does Default.ToString(), so the fallback text
        /// parses back. A file written with a different decimal separator can fail to parse or be
        /// read differently.
        /// </summary>
        private static double XMLElement(System.Xml.Linq.XElement aElement, string XMLNode, double Default)
        {
            string aString = string.Empty;

            try
            {
                aString = Configuration.XMLElement(aElement, XMLNode, Default.ToString());
                return double.Parse(aString);
            }
            catch (Exception ex)
            {
                Logging.Log.Save(Logging.Log.LogType.SYSTEM, Logging.Log.LogLevel.ERROR, ResourceStringReader.ReadInternedString(398), "Failed to read '" + XMLNode + "' Value: " + aString + " from config file. Setting value to default '" + Default.ToString(), ex.ToString());
                Configuration.isLoaded = EConfigLoaded.noSuccsess;
                return Default;
            }
        }

        /// <summary>
        /// Returns a new two-element list holding val1 then val2 in that order.
        /// </summary>
        private static System.Collections.Generic.List<double> SetThresholds(double val1, double val2)
        {
            System.Collections.Generic.List<double> doubles = new System.Collections.Generic.List<double>();
            doubles.Add(val1);
            doubles.Add(val2);

            return doubles;
        }

        /// <summary>
        /// Reads every setting from the "Config" child of root. It returns true even when some
        /// readers fell back, so callers check isLoaded to tell a clean load from one with
        /// defaults. If "Config" is absent, the plain readers catch and return defaults, but the
        /// direct Element call on UriTCJobInfo throws, which ends in the outer catch and returns
        /// false.
        /// </summary>
        public static bool LoadConfigFromFile(System.Xml.Linq.XElement root)
        {
            // Reset before reading so that a failure from an earlier load does not carry over.
            Configuration.isLoaded = EConfigLoaded.Succsess;

            try
            {
                System.Xml.Linq.XElement xElement = root.Element("Config");

                Configuration.Port = Configuration.XMLElement(xElement, "Port", 6900);
                Configuration.AppName = Configuration.XMLElement(xElement, "ApplicationName", "DataDistributor");

                Configuration.Logging_Level = Configuration.XMLElement(xElement, "Logging_Level", 0);
                Configuration.Logging_Path = Configuration.XMLElement(xElement, "Logging_Path", "");
                if (!System.IO.Path.IsPathRooted(Configuration.Logging_Path))
                {
                    Configuration.Logging_Path = new Uri(Configuration.ConfigFile, string.IsNullOrEmpty(Configuration.Logging_Path) ? "./" : Configuration.Logging_Path).LocalPath;
                }
                Configuration.Logging_TimeSpan = Configuration.XMLElement(xElement, "Logging_TimeSpan", new TimeSpan(0, 0, 0, 10));
                // Logging is started only after the four values it takes are read. Fallback
                // messages from the reads above this line are therefore saved before Init runs.
                Logging.Log.Init(Configuration.Logging_Level, Configuration.AppName, Configuration.Logging_Path, Configuration.Logging_TimeSpan);

                Configuration.DataRootPath = Configuration.XMLElement(xElement, "DataRootPath", "");
                if (!System.IO.Path.IsPathRooted(Configuration.DataRootPath))
                {
                    Configuration.DataRootPath = new Uri(Configuration.ConfigFile, string.IsNullOrEmpty(Configuration.DataRootPath) ? "./" : Configuration.DataRootPath).LocalPath;
                }
                Configuration.WindowVisibleState = Configuration.XMLElement(xElement, "WindowVisibleState", 0);
                Configuration.QUABERIAInternal = Configuration.XMLElement(xElement, "QUABERIAInternal", true);
                // Checking that the node exists first means an absent optional node sets an empty
                // string without logging and leaves isLoaded unchanged. The same applies to
                // CustomerReelMode below, which fills the CustomerReelIdMode property.
                if (xElement.Element("UriTCJobInfo") != null)
                    Configuration.UriTCJobInfo = Configuration.XMLElement(xElement, "UriTCJobInfo", "");
                else
                    Configuration.UriTCJobInfo = "";
                if (xElement.Element("CustomerReelMode") != null)
                    Configuration.CustomerReelIdMode = Configuration.XMLElement(xElement, "CustomerReelMode", "");
                else
                    Configuration.CustomerReelIdMode = "";
                Configuration.LockIncoming = Configuration.XMLElement(xElement, "LockIncoming", false);
                Configuration.ExtProtLocation = Configuration.XMLElement(xElement, "ExtProtLocation", "");
                // The INFO message is written only when no reader had to fall back.
                if (Configuration.isLoaded == EConfigLoaded.Succsess)
                {
                    Logging.Log.Save(Logging.Log.LogType.SYSTEM, Logging.Log.LogLevel.INFO, ResourceStringReader.ReadInternedString(1286), "Configuration loaded from config-file", "");
                }
            }
            catch (Exception ex)
            {
                Logging.Log.Save(Logging.Log.LogType.SYSTEM, Logging.Log.LogLevel.ERROR, ResourceStringReader.ReadInternedString(1286), "Can't read/parse config file.", ex.ToString());
                return false;
            }
            return true;
        }

        /// <summary>
        /// Any failure returns false, and nothing is logged here: a null ConfigFile, a missing or
        /// malformed file, a root not named DataDistributorConfig, or a false result from the
        /// reading overload. XElement.Load accepts the URI string that ConfigFile.ToString() gives.
        /// </summary>
        public static bool LoadConfigFromFile()
        {
            bool loaded = false;

            try
            {
                System.Xml.Linq.XElement xElement = System.Xml.Linq.XElement.Load(string.Format("{0}", Configuration.ConfigFile.ToString()));
                if (xElement == null || xElement.Name != "DataDistributorConfig")
                {
                    // Thrown only to reach the catch below, which turns a wrong root element into
                    // a false result.
                    throw new Exception();
                }
                else
                {
                    loaded = Configuration.LoadConfigFromFile(xElement);
                }
            }
            catch
            {
                loaded = false;
            }
            return loaded;
        }

        public enum EConfigLoaded
        {
            Succsess,
            BackUpLoad,
            WithDefaults,
            BackUpWithDefaults,
            noSuccsess
        }
    }

    /// <summary>
    /// Orders link files from oldest to newest by file creation time, reading creation times from
    /// the file system on each comparison. Returns 0 when either argument is null, has no file name
    /// or names a file that does not exist.
    /// </summary>
    public class LinkfilesAscTimeSortComparer : System.Collections.Generic.IComparer<LinkFile>
    {
        public LinkfilesAscTimeSortComparer()
        {
        }

        public int Compare(LinkFile reel1, LinkFile reel2)
        {
            if (reel1 != null && !string.IsNullOrEmpty(reel1.Filename) && System.IO.File.Exists(reel1.Filename))
            {
                if (reel2 != null && !string.IsNullOrEmpty(reel2.Filename) && System.IO.File.Exists(reel2.Filename))
                {
                    if (System.IO.File.GetCreationTime(reel1.Filename) < System.IO.File.GetCreationTime(reel2.Filename))
                    {
                        return -1;
                    }
                    if (System.IO.File.GetCreationTime(reel1.Filename) > System.IO.File.GetCreationTime(reel2.Filename))
                    {
                        return 1;
                    }
                    else
                        return 0;
                }
            }
            return 0;
        }
    }

    /// <summary>
    /// The file named by fileName holds a path to content. That path, if relative, is taken from
    /// workingMachineRootPath.
    /// </summary>
    public class LinkFile
    {
        private string fileName;

        private string workingMachineRootPath;

        private string machineId;

        private string fileContent;

        internal string Filename
        {
            get
            {
                return this.fileName;
            }
        }

        internal string MachineId
        {
            get
            {
                return this.machineId;
            }
        }

        /// <summary>
        /// fileContent is the whole text of the link file, used as it is without trimming.
        /// </summary>
        internal bool IsContentRooted
        {
            get
            {
                if (this.fileContent != null)
                {
                    return System.IO.Path.IsPathRooted(this.fileContent);
                }
                return false;
            }
        }

        internal string ContentFilename
        {
            get
            {
                if (this.fileContent != null)
                {
                    return System.IO.Path.GetFileName(this.fileContent);
                }
                return null;
            }
        }

        /// <summary>
        /// Rooted content is returned as it is. Relative content is joined to the working root:
        /// "D:\work" with "reel1\prot.xml" gives "D:\work\reel1\prot.xml". Returns null when there
        /// is no content or no working root.
        /// </summary>
        internal string AbsContentFile
        {
            get
            {
                if (this.fileContent != null)
                {
                    if (this.IsContentRooted)
                    {
                        return this.fileContent;
                    }
                    if (this.workingMachineRootPath != null)
                    {
                        return System.IO.Path.Combine(this.workingMachineRootPath, this.fileContent);
                    }
                }
                return null;
            }
        }

        internal string ContentPathExtension
        {
            get
            {
                return this.workingMachineRootPath;
            }
        }

        /// <summary>
        /// The link file is read once, here. fileContent stays null when name is null or the file
        /// does not exist, and later edits to the file are not seen.
        /// </summary>
        internal LinkFile(string name, string workingMachineRoot, string machine)
        {
            this.fileName = name;
            this.workingMachineRootPath = workingMachineRoot;
            this.machineId = machine;
            if (this.fileName != null && System.IO.File.Exists(this.fileName))
            {
                this.fileContent = System.IO.File.ReadAllText(this.fileName);
            }
        }

        /// <summary>
        /// The link file's name without its extension: "C:\links\A123.lnk" gives "A123".
        /// </summary>
        internal string Id
        {
            get
            {
                return System.IO.Path.GetFileNameWithoutExtension(this.fileName);
            }
        }

        /// <summary>
        /// For relative content, both directories are the directory of AbsContentFile. For rooted
        /// content, origDir is the content's own directory, and workingDir is the working root plus
        /// the last two URI segments of that directory. For example, "C:\data\M1\R7\prot.xml" gives
        /// origDir "C:\data\M1\R7", whose segments end "M1/" and "R7", so workingDir becomes root +
        /// "M1/R7". The segments keep URI escaping, so a space appears as %20. The method returns
        /// true in every case that does not throw.
        /// </summary>
        internal bool GetReelProtDirs(out string origDir, out string workingDir)
        {
            workingDir = null;
            origDir = null;
            if (!this.IsContentRooted)
            {
                origDir = workingDir = System.IO.Path.GetDirectoryName(this.AbsContentFile);
            }
            else
            {
                origDir = System.IO.Path.GetDirectoryName(this.fileContent);
                Uri uri = new Uri(origDir);
                string[] segments = uri.Segments;
                if (segments != null)
                {
                    if (segments.Length > 0)
                    {
                        workingDir = System.IO.Path.Combine(this.workingMachineRootPath, segments[segments.Length - 2], segments[segments.Length - 1]);
                    }
                }
            }
            return true;
        }
    }

    /// <summary>
    /// Same ascending creation-time order, but without null checks. A LinkFile with a null Filename
    /// compares as 0, because File.Exists returns false for null, while a null LinkFile argument
    /// throws when Filename is read.
    /// </summary>
    public class LinkFileTimeSortComparer : System.Collections.Generic.IComparer<LinkFile>
    {
        public LinkFileTimeSortComparer()
        {
        }

        public int Compare(LinkFile reel1, LinkFile reel2)
        {
            if (System.IO.File.Exists(reel1.Filename))
            {
                if (System.IO.File.Exists(reel2.Filename))
                {
                    if (System.IO.File.GetCreationTime(reel1.Filename) < System.IO.File.GetCreationTime(reel2.Filename))
                    {
                        return -1;
                    }
                    if (System.IO.File.GetCreationTime(reel1.Filename) > System.IO.File.GetCreationTime(reel2.Filename))
                    {
                        return 1;
                    }
                }
            }
            return 0;
        }
    }
}
