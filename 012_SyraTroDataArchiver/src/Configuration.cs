/** 
  * @file Configuration.cs
  * @brief NetLog configuration class
*/

using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using System.Collections.Generic;
using SyraTro.Logging;

namespace SyraTro.Data.Archiver
{
    /**
      * @class Configuration
     
      * @brief Verwaltet die Configurationsdaten
     */
    internal class Configuration
    {
        /// <summary>
        /// Load results, where Succsess means every value came from the file and noSuccsess means
        /// at least one fell back to its default.
        /// </summary>
        public enum EConfigLoaded
        {
            Succsess = 0,
            BackUpLoad,
            WithDefaults,
            BackUpWithDefaults,
            noSuccsess,
        }
        /**
          * @brief Read the Attribute form XML.
          * @param aElement reference to XML-Element
          * @param XMLNode reference to XML-Node
          * @param Defailt Defautl Value
          * @return Value from XML or Defailt
      */
        private static string XMLElement(XElement aElement, string XMLNode, string Default)
        {
            try
            {
                // Element returns null when the node is missing, and reading Value on it throws.
                // That exception is what selects the default.
                return aElement.Element(XMLNode).Value;
            }
            catch (Exception e)
            {
                Log.Save(Log.LogType.Public, Log.LogLevel.Error, typeof(Configuration).Name, "Configuration.XMLElement(aElement, \"" + XMLNode + "\", \"" + Default, e.ToString());
                // Any missing element or null parent ends here, including a null aElement when the
                // Configuration element is absent. So a file without that element still loads,
                // with every value at its default and the state at noSuccsess.
                isLoaded = EConfigLoaded.noSuccsess;
                return Default;
            }
        }

        /**
          * @brief Read the Attribute form XML.
          * @param aElement reference to XML-Element
          * @param XMLNode reference to XML-Node
          * @param Defailt Defautl Value
          * @return Value from XML or Defailt
      */
        private static bool XMLElement(XElement aElement, string XMLNode, bool Default)
        {
            string s = string.Empty;
            try
            {
                // When the element is missing, the string overload has already set noSuccsess and
                // returns the default's text. That text then parses back to the default, so this
                // catch is reached only for text present but unparsable.
                s = XMLElement(aElement, XMLNode, Default.ToString());
                return bool.Parse(s);
            }
            catch (Exception e)
            {
                Log.Save(Log.LogType.Public, Log.LogLevel.Error, typeof(Configuration).Name, "Configuration.XMLElement(aElement, \"" + XMLNode + "\", \"" + s + "\"): Parsing Error -> Take Defautl \"" + Default.ToString(), e.ToString());
                isLoaded = EConfigLoaded.noSuccsess;
                return Default;
            }
        }

        /**
          * @brief Read the Attribute form XML.
          * @param aElement reference to XML-Element
          * @param XMLNode reference to XML-Node
          * @param Defailt Defautl Value
          * @return Value from XML or Defailt
      */
        private static object XMLElement(Type enumType, XElement aElement, string XMLNode, object Default)
        {
            string s = string.Empty;
            try
            {
                s = XMLElement(aElement, XMLNode, Default.ToString());
                // Enum.Parse is case-sensitive here and accepts either a member name or a numeric
                // string. A number that matches no member still parses without error.
                return Enum.Parse(enumType, s);
            }
            catch (Exception e)
            {
                Log.Save(Log.LogType.Public, Log.LogLevel.Error, typeof(Configuration).Name, "Configuration.XMLElement(aElement, \"" + XMLNode + "\", \"" + s + "\"): Parsing Error -> Take Defautl \"" + Default.ToString(), e.ToString());
                isLoaded = EConfigLoaded.noSuccsess;
                return Default;
            }
        }

        /**
          * @brief Read the Attribute form XML.
          * @param aElement reference to XML-Element
          * @param XMLNode reference to XML-Node
          * @param Defailt Defautl Value
          * @return Value from XML or Defailt
      */
        private static int XMLElement(XElement aElement, string XMLNode, int Default)
        {
            string s = string.Empty;
            try
            {
                s = XMLElement(aElement, XMLNode, Default.ToString());
                return int.Parse(s);
            }
            catch (Exception e)
            {
                Log.Save(Log.LogType.Public, Log.LogLevel.Error, typeof(Configuration).Name, "Configuration.XMLElement(aElement, \"" + XMLNode + "\", \"" + s + "\"): Parsing Error -> Take Defautl \"" + Default.ToString(), e.ToString());
                isLoaded = EConfigLoaded.noSuccsess;
                return Default;
            }
        }

        /**
          * @brief Read the Attribute form XML.
          * @param aElement reference to XML-Element
          * @param XMLNode reference to XML-Node
          * @param Defailt Defautl Value
          * @return Value from XML or 0
      */
        private static UInt16 UInt16XMLElement(XElement aElement, string XMLNode, int Default)
        {
            // The value is first read as int, with the same fallback rules as the int overload,
            // and only then narrowed.
            int i = 0;
            try
            {
                i = XMLElement(aElement, XMLNode, Default);
                // Convert.ToUInt16 throws OverflowException for values outside 0 to 65535, for
                // example 70000 or -1.
                return Convert.ToUInt16(i);
            }
            catch (Exception e)
            {
                Log.Save(Log.LogType.Public, Log.LogLevel.Error, typeof(Configuration).Name, "Configuration.XMLElement(aElement, \"" + XMLNode + "\", \"" + i.ToString() + "\"): Parsing Error -> Take Defautl \"" + Default.ToString(), e.ToString());
                isLoaded = EConfigLoaded.noSuccsess;
                return 0;
            }
        }

        /**
          * @brief Read the Attribute form XML.
          * @param aElement reference to XML-Element
          * @param XMLNode reference to XML-Node
          * @param Defailt Defautl Value
          * @return Value from XML or Defailt
      */
        private static TimeSpan XMLElement(XElement aElement, string XMLNode, TimeSpan Default)
        {
            string s = string.Empty;
            try
            {
                s = XMLElement(aElement, XMLNode, Default.ToString());
                // TimeSpan.Parse reads the same form that TimeSpan.ToString writes on save, for
                // example "01:00:00" for one hour.
                return TimeSpan.Parse(s);
            }
            catch (Exception e)
            {
                Log.Save(Log.LogType.Public, Log.LogLevel.Error, typeof(Configuration).Name, "Configuration.XMLElement(aElement, \"" + XMLNode + "\", \"" + s + "\"): Parsing Error -> Take Defautl \"" + Default.ToString(), e.ToString());
                isLoaded = EConfigLoaded.noSuccsess;
                return Default;
            }
        }

        /**
          * @brief Read the Attribute form XML.
          * @param aElement reference to XML-Element
          * @param XMLNode reference to XML-Node
          * @param Defailt Defautl Value
          * @return Value from XML or Defailt
      */
        private static double XMLElement(XElement aElement, string XMLNode, double Default)
        {
            string s = string.Empty;
            try
            {
                s = XMLElement(aElement, XMLNode, Default.ToString());
                // double.Parse uses the current culture, so "0.5" may fail under a culture that
                // uses a comma as the decimal separator.
                return double.Parse(s);
            }
            catch (Exception e)
            {
                Log.Save(Log.LogType.Public, Log.LogLevel.Error, typeof(Configuration).Name, "Configuration.XMLElement(aElement, \"" + XMLNode + "\", \"" + s + "\"): Parsing Error -> Take Defautl \"" + Default.ToString(), e.ToString());
                isLoaded = EConfigLoaded.noSuccsess;
                return Default;
            }
        }

        /**
          * @brief Set Threshoulds
          * @param val1
          * @param val2
          * @return
      */
        private static List<double> SetThresholds(double val1, double val2)
        {
            // The returned list always holds exactly two entries, val1 then val2.
            List<double> list = new List<double>();
            {
                list.Add(val1);
                list.Add(val2);
            }
            return list;
        }

        /**
          * @brief Property for the load state of the Configuration.
      */
        public static Configuration.EConfigLoaded isLoaded { get; set; }

        /**
          * @brief Property for Configuration File name.
      */
        public static string ConfigFile { get; set; }

        /**
          * @brief Property for Configuration File path.
      */
        public static string ConfigFilePath { get; set; }

        /**
         * @brief Property for Configuration Directory.
        */
        public static string ConfigDirectory { get; set; }

        /**
         * @brief Property for AppName.
        */
        public static string AppName { get; set; }

        /**
          * @brief Property for Logging.IP
      */
        public static string IP { get; set; }

        /**
          * @brief Property for Logging.Port
      */
        public static int Port { get; set; }

        /**
          * @brief Property for Logging.ServicePort
      */
        public static int SvrPort { get; set; }

        /**
          * @brief Property for WindowVisibleState.
      */
        public static int WindowVisibleState { get; set; }

        /**
          * @brief Property for Logging.Loglevel
      */
        public static int Logging_Level { get; set; }

        /**
          * @brief Property for Logging.Path
      */
        public static string Logging_Path { get; set; }

        /**
          * @brief Property for Logging.TimeSpan
      */
        public static TimeSpan Logging_TimeSpan { get; set; }

        public static bool Enable { get; set; }

        public static string Src_Path { get; set; }

        public static string Dst_Path { get; set; }

        public static int ArchivAfterDays { get; set; }

        public static int ReloadedArchivAfterDays { get; set; }

        public static int MinimumFreeSpaceMB { get; set; }

        /**
          * @brief Property for the archiving timer period in seconds.
      */
        public static int Timer { get; set; }

        /**
          * @brief Loading the Configuration from File.
          * @param root reference to XML-Element
          * @return True if Parameters successfully have loaded.
          * @see SyraTro::Data::Archiver::Configuration
      */
        public static bool LoadConfigFromFile(XElement root)
        {
            // The state is reset before reading so that it reflects only this load. Any helper
            // that falls back to a default sets it to noSuccsess, and nothing in this method sets
            // it back.
            isLoaded = EConfigLoaded.Succsess;

            try
            {
                XElement config = root.Element("Configuration");
                {
                    AppName = XMLElement(config, "AppName", "MELSALIN Archiver");
                    IP = XMLElement(config, "IP", "127.0.0.1");
                    Port = XMLElement(config, "Port", 2462);
                    SvrPort = XMLElement(config, "SvrPort", 2470);
                    Logging_Level = XMLElement(config, "Logging_Level", 63);
                    Logging_Path = XMLElement(config, "Logging_Path", "");
                    if (!Path.IsPathRooted(Logging_Path))
                    {
                        // A relative path is resolved against the folder of ConfigFile. For
                        // example, C:\svc\cfg.xml with "logs" gives C:\svc\logs. ConfigFile must
                        // therefore be an absolute path, or the Uri constructor throws and the
                        // whole load returns false.
                        Logging_Path = new Uri(new Uri(ConfigFile), Logging_Path == "" ? "." : Logging_Path).LocalPath;
                    }
                    // The default logging time span is one hour.
                    Logging_TimeSpan = XMLElement(config, "Logging_TimeSpan", new TimeSpan(1, 0, 0));
                    Enable = XMLElement(config, "Enable", false);
                    Src_Path = XMLElement(config, "Src_Path", "");
                    if (!Path.IsPathRooted(Src_Path))
                    {
                        Src_Path = new Uri(new Uri(ConfigFile), Src_Path == "" ? "." : Src_Path).LocalPath;
                    }
                    Dst_Path = XMLElement(config, "Dst_Path", "");
                    if (!Path.IsPathRooted(Dst_Path))
                    {
                        Dst_Path = new Uri(new Uri(ConfigFile), Dst_Path == "" ? "." : Dst_Path).LocalPath;
                    }
                    ArchivAfterDays = XMLElement(config, "ArchivAfterDays", 0);
                    ReloadedArchivAfterDays = XMLElement(config, "ReloadedArchivAfterDays", 0);
                    // A value of 0, the default, is stored as read; this class applies no range
                    // check to it or to the two day counts above.
                    MinimumFreeSpaceMB = XMLElement(config, "MinimumFreeSpaceMB", 0);
                    Timer = XMLElement(config, "Timer", 3600);
                    // The logger is started only after its level, path and time span are read.
                    // Errors logged by the reads above happen before this call.
                    Log.Init(Logging_Level, AppName, Logging_Path, Logging_TimeSpan);
                    WindowVisibleState = XMLElement(config, "WindowVisibleState", 0);

                    // The information entry is written only when no value fell back to its
                    // default.
                    if (isLoaded == EConfigLoaded.Succsess)
                    {
                        Log.Save(Log.LogType.Public, Log.LogLevel.Information, typeof(Configuration).Name, "Configuration.LoadConfigFromFile(XmlDocument)", "");
                    }
                }
            }
            catch (Exception e)
            {
                // Read failures are caught inside the helpers, so what reaches this point is
                // mainly path resolution or logger start-up failing. Properties assigned before
                // the failure keep their new values.
                Log.Save(Log.LogType.Public, Log.LogLevel.Error, typeof(Configuration).Name, "Configuration.LoadConfigFromFile(XmlDocument)", e.ToString());
                return false;
            }

            return true;
        }

        /**
          * @brief Loading the Configuration from file.
          * @return True if Configuration File exists.
      */
        public static bool LoadConfigFromFile()
        {
            bool rc = false;
            try
            {
                XElement root = XElement.Load(String.Format("{0}", ConfigFile.ToString()));
                // Only a root named NetLog is accepted. A missing file, malformed XML or another
                // root name all end in the empty catch below and return false without a log entry.
                if ((root != null) && (root.Name == "NetLog"))
                {
                    return LoadConfigFromFile(root);
                }
                // The exception only routes the wrong-root case into the same false result as a
                // load failure.
                throw new Exception();
            }
            catch
            {
                rc = false;
            }
            return rc;
        }

        /**
          * @brief Save the Configuration to Config File.
          * @param backUpConfig
          * @return
      */
        public static bool SaveConfigToFile(bool backUpConfig)
        {
            try
            {
                System.Xml.Linq.XDocument doc = new System.Xml.Linq.XDocument();
                // The root name must stay NetLog, because loading rejects any other root.
                System.Xml.Linq.XElement XEroot = new System.Xml.Linq.XElement("NetLog");
                System.Xml.Linq.XElement XEconfig = new System.Xml.Linq.XElement("Configuration");
                XEconfig.Add(new XElement("IP", IP));
                XEconfig.Add(new XElement("Port", Port));
                XEconfig.Add(new XElement("SvrPort", SvrPort));
                XEconfig.Add(new XElement("AppName", AppName));
                XEconfig.Add(new XElement("Logging_Level", Logging_Level));
                XEconfig.Add(new XElement("Logging_Path", Logging_Path));
                // This is written in the constant "c" form, so the value reads back unchanged
                // regardless of culture.
                XEconfig.Add(new XElement("Logging_TimeSpan", Logging_TimeSpan.ToString()));
                XEconfig.Add(new XElement("WindowVisibleState", WindowVisibleState));
                XEconfig.Add(new XElement("Enable", Enable));
                XEconfig.Add(new XElement("Src_Path", Src_Path));
                XEconfig.Add(new XElement("Dst_Path", Dst_Path));
                XEconfig.Add(new XElement("ArchivAfterDays", ArchivAfterDays));
                XEconfig.Add(new XElement("ReloadedArchivAfterDays", ReloadedArchivAfterDays));
                XEconfig.Add(new XElement("MinimumFreeSpaceMB", MinimumFreeSpaceMB));
                XEconfig.Add(new XElement("Timer", Timer));
                XEroot.Add(XEconfig);
                doc.Add(XEroot);
                // Saving goes to ConfigFilePath, not ConfigFile. Only the empty string is caught
                // here; a null path reaches doc.Save, which throws and is handled by the catch
                // below.
                if (ConfigFilePath != "")
                {
                    if (File.Exists(ConfigFilePath) && backUpConfig)
                    {
                        // The backup is copied before the new file is written, so a failing save
                        // still leaves the previous contents in the .bak file. Each backup
                        // overwrites the one before it.
                        File.Copy(ConfigFilePath, String.Format("{0}.bak", ConfigFilePath), true);
                    }
                    // XDocument.Save overwrites an existing file at this path.
                    doc.Save(ConfigFilePath);
                }
                else
                {
                    // The message combines ConfigDirectory and ConfigFile with no separator, only
                    // to identify the file in the log.
                    Log.Save(Log.LogType.Public, Log.LogLevel.Error, typeof(Configuration).Name, "Configuration.SaveConfigToFile(\"" + String.Format("{0}{1}", ConfigDirectory, ConfigFile) + "\") (ConfigFilePath nicht bekannt.", "");
                    return false;
                }
            }
            catch (Exception e)
            {
                Log.Save(Log.LogType.Public, Log.LogLevel.Error, typeof(Configuration).Name, "Configuration.SaveConfigToFile(\"" + String.Format("{0}{1}", ConfigDirectory, ConfigFile) + "\") ", e.ToString());
                return false;
            }
            // The success entry is written only after doc.Save has returned without an exception.
            Log.Save(Log.LogType.Public, Log.LogLevel.Information, typeof(Configuration).Name, "Configuration.SaveConfigToFile(\"" + String.Format("{0}{1}", ConfigDirectory, ConfigFile) + "\")", "");

            return true;
        }
    }
}
