/*
 * Reads application settings from an XML document into static properties and starts logging from
 * them. LoadConfigFromFile() loads the file named by ConfigFile, checks that its root element is
 * Config and passes it to the overload taking a root element, which reads the DataServer,
 * RootPath, Logging and Console sections. Each value goes through a typed XMLElement overload. On
 * a missing or unparsable node, that overload logs the problem, returns a built-in default and
 * lowers the shared isLoaded status to WithDefaults. ConfigFile must be set before loading,
 * because the file and any relative logging path are resolved against it.
 */
using SyraTro.Logging;
using System;
using System.Xml.Linq;
using System.IO;


namespace SyraTro.SrbDataAccess
{
    class Configuration
    {

        /// <summary>
        /// Load outcome codes; BackUpWithDefaults has the value of BackUpLoad and WithDefaults
        /// combined (1 | 2 = 3), though the enum is not marked as flags.
        /// </summary>
        public enum EConfigLoaded
        {
            Success = 0x0,
            BackUpLoad = 0x1,
            WithDefaults = 0x2,
            BackUpWithDefaults = 0x3,
            noSuccess = 0x4,
        }
        /// <summary>
        /// Shared status: LoadConfigFromFile(XElement) resets it to Success and every failing
        /// XMLElement overload sets it to WithDefaults, so after a load it tells whether any
        /// default was used.
        /// </summary>
        public static EConfigLoaded isLoaded { get; set; }
        /// <summary>
        /// Absolute URI of the config file; also the base against which a relative Logging_Path is
        /// resolved.
        /// </summary>
        public static Uri ConfigFile { get; set; }

        #region config File Item
        public static string AppName { get; set; }
        public static int WindowVisibleState { get; set; }
        public static string DataServerName { get; set; }
        public static int Logging_Level { get; set; }
        public static string Logging_Path { get; set; }
        public static TimeSpan Logging_TimeSpan { get; set; }
        #endregion config File Item

        #region From Config File

        /// <summary>
        /// Returns the text of the child element named XMLNode. If the section aElement is null or
        /// the child is missing, the access throws, the error is logged and Default is returned; an
        /// empty child element yields an empty string, not the default.
        /// </summary>
        private static string XMLElement(XElement aElement, string XMLNode, string Default)
        {
            string Value;
            try
            {
                Value = aElement.Element(XMLNode).Value;
            }
            catch (Exception Ex)
            {
                Log.Save(Log.LogType.STANDARD, Log.LogLevel.ERROR,
                                            "reading external XML config file", "read error: "
                                                                        + XMLNode + " - Default; " + Default, Ex.ToString());
                isLoaded = EConfigLoaded.WithDefaults;

                return Default;
            }
            return Value;
        }
        /// <summary>
        /// Reads the node as text through the string overload, passing the default as text, so a
        /// missing node gives back the default after one read-error log; only text that bool.Parse
        /// rejects (anything but true or false, in any case) is logged here as invalid format.
        /// </summary>
        private static bool XMLElement(XElement aElement, string XMLNode, bool Default)
        {
            string Value = string.Empty;

            try
            {
                Value = XMLElement(aElement, XMLNode, Default.ToString());
                return bool.Parse(Value);
            }
            catch (Exception Ex)
            {
                Log.Save(Log.LogType.STANDARD, Log.LogLevel.ERROR,
                                            "reading external XML config file", "invalid format: "
                                                                                + XMLNode + " - Value; " + Value + " - Default; " + Default.ToString(),
                                                                                Ex.ToString()
                         );
                isLoaded = EConfigLoaded.WithDefaults;

                return Default;
            }

        }
        /// <summary>
        /// Enum.Parse accepts a member name or a numeric string, case-sensitively; the result is
        /// boxed, so the caller must cast it to enumType.
        /// </summary>
        private static object XMLElement(Type enumType, XElement aElement, string XMLNode, object Default)
        {
            string Value = string.Empty;

            try
            {
                Value = XMLElement(aElement, XMLNode, Default.ToString());
                return Enum.Parse(enumType, Value);
            }
            catch (Exception Ex)
            {
                Log.Save(Log.LogType.STANDARD, Log.LogLevel.ERROR,
                                            "reading external XML config file", "invalid format: "
                                                                                + XMLNode + " - Value; " + Value + " - Default; " + Default.ToString(),
                                                                                Ex.ToString()
                         );
                isLoaded = EConfigLoaded.WithDefaults;

                return Default;
            }

        }
        /// <summary>
        /// Text that int.Parse rejects or that overflows an int, e.g. "abc" or "3000000000", is
        /// logged and Default is returned.
        /// </summary>
        private static int XMLElement(XElement aElement, string XMLNode, int Default)
        {
            string Value = string.Empty;

            try
            {
                Value = XMLElement(aElement, XMLNode, Default.ToString());
                return int.Parse(Value);
            }
            catch (Exception Ex)
            {
                Log.Save(Log.LogType.STANDARD, Log.LogLevel.ERROR,
                                            "reading external XML config file", "invalid format: "
                                                                                + XMLNode + " - Value; " + Value + " - Default; " + Default.ToString(),
                                                                                Ex.ToString()
                         );
                isLoaded = EConfigLoaded.WithDefaults;

                return Default;
            }

        }
        /// <summary>
        /// Reads an int through the int overload and narrows it to UInt16; a value outside
        /// 0..65535, e.g. -1 or 70000, makes Convert.ToUInt16 throw an OverflowException and the
        /// catch returns 1.
        /// </summary>
        private static UInt16 UInt16XMLElement(XElement aElement, string XMLNode, int Default)
        {
            int Value = 0;

            try
            {
                Value = XMLElement(aElement, XMLNode, Default);
                return Convert.ToUInt16(Value);
            }
            catch (Exception Ex)
            {
                Log.Save(Log.LogType.STANDARD, Log.LogLevel.ERROR,
                                            "reading external XML config file", "invalid format: "
                                                                                + XMLNode + " - Value; " + Value.ToString() + " - Default; " + Default.ToString(),
                                                                                Ex.ToString()
                         );
                isLoaded = EConfigLoaded.WithDefaults;

                return 0x1;
            }
        }
        /// <summary>
        /// Text like "10:00:00" is ten hours and "1.02:00:00" is one day two hours; the default
        /// round-trips because TimeSpan.ToString writes a format TimeSpan.Parse reads.
        /// </summary>
        private static TimeSpan XMLElement(XElement aElement, string XMLNode, TimeSpan Default)
        {
            string Value = string.Empty;
            try
            {
                Value = XMLElement(aElement, XMLNode, Default.ToString());
                return TimeSpan.Parse(Value);
            }
            catch (Exception Ex)
            {
                Log.Save(Log.LogType.STANDARD, Log.LogLevel.ERROR,
                                            "reading external XML config file", "invalid format: "
                                                                                + XMLNode + " - Value; " + Value + " - Default; " + Default.ToString(),
                                                                                Ex.ToString()
                         );
                isLoaded = EConfigLoaded.WithDefaults; ;

                return Default;
            }

        }
        /// <summary>
        /// Both Default.ToString and double.Parse use the current culture, so the default text
        /// parses back, while values in the file must use that culture's decimal separator.
        /// </summary>
        private static double XMLElement(XElement aElement, string XMLNode, double Default)
        {
            string Value = string.Empty;
            try
            {
                Value = XMLElement(aElement, XMLNode, Default.ToString());
                return double.Parse(Value);
            }
            catch (Exception Ex)
            {
                Log.Save(Log.LogType.STANDARD, Log.LogLevel.ERROR,
                                            "reading external XML config file", "invalid format: "
                                                                                + XMLNode + " - Value; " + Value + " - Default; " + Default.ToString(),
                                                                                Ex.ToString()
                         );
                isLoaded = EConfigLoaded.WithDefaults;

                return Default;
            }

        }

        /// <summary>
        /// Reads every setting from an already loaded root element; isLoaded is reset first so the
        /// final check reflects only this load.
        /// </summary>
        public static bool LoadConfigFromFile(XElement root)
        {
            isLoaded = EConfigLoaded.Success;

            try
            {
                // A missing section makes root.Element return null; the helpers then fall back to
                // their defaults instead of failing.
                XElement txdsrvConfig = root.Element("DataServer");
                DataServerName = XMLElement(txdsrvConfig, "DataServerName", "QAFiiS2Database");

                XElement rootConfig = root.Element("RootPath");
                AppName = XMLElement(rootConfig, "Name", "QA-SRB-ACCESS");

                XElement LoggingConfig = root.Element("Logging");
                Logging_Level = XMLElement(LoggingConfig, "Level", (int)Log.LogLevel.DETAIL);
                Logging_Path = XMLElement(LoggingConfig, "Path", @"Log");

                if (!System.IO.Path.IsPathRooted(Logging_Path))
                {
                    Logging_Path = (new Uri(ConfigFile, Logging_Path)).LocalPath;
                }
                // The default is ten hours: the four-argument constructor takes days first.
                Logging_TimeSpan = XMLElement(LoggingConfig, "Time", new TimeSpan(0, 10, 0, 0));
                // Log.Init needs the level, name, path and span read above, so it must stay after
                // them.
                Log.Init(Logging_Level, AppName, Logging_Path, Logging_TimeSpan);

                XElement ConsoleConfig = root.Element("Console");
                WindowVisibleState = XMLElement(ConsoleConfig, "WindowVisibleState", 0);

                // The confirmation is only logged when no value fell back to a default.
                if (isLoaded == EConfigLoaded.Success)
                {
                    Log.Save(Log.LogType.STANDARD, Log.LogLevel.DETAIL, AppName, "Config file loaded", "");
                }
            }
            catch (Exception Ex)
            {
                // Exceptions the helpers do not handle, such as from resolving the path while
                // ConfigFile is null or from Log.Init, end the load with false.
                Log.Save(Log.LogType.STANDARD, Log.LogLevel.ERROR, AppName, "Load Config File", Ex.ToString());

                return false;
            }
            return true;
        }
        public static bool LoadConfigFromFile()
        {
            // This local shadows the static isLoaded property, so the status property is only
            // changed by the overload called below.
            bool isLoaded = false;

            try
            {
                // A missing or malformed file, or a root element other than Config, lands in the
                // catch and returns false without logging.
                XElement Root = XElement.Load(string.Format(ConfigFile.ToString()));
                if (Root != null && Root.Name == "Config")
                {
                    isLoaded = LoadConfigFromFile(Root);
                }
                else { throw new Exception(); }

            }
            catch
            {
                isLoaded = false;
            }


            return isLoaded;
        }
        #endregion From Config File
    }
}
