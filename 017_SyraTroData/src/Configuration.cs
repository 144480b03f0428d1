using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using SyraTro.Logging;

namespace SyraTro.Data
{
    class Configuration
    {
        #region Enum

        public enum EConfigLoaded
        {
            Succsess,
            BackUpLoad,
            WithDefaults,
            BackUpWithDefaults,
            noSuccsess
        }

        #endregion

        #region Constructor

        public Configuration()
        {
        }

        #endregion

        #region Public Declarations
        /// <summary>
        /// gets or sets if the configuration is loaded
        /// </summary>
        public static EConfigLoaded isLoaded { get; set; }

        /// <summary>
        /// Gets or sets the Config File
        /// </summary>
        public static Uri ConfigFile { get; set; }

        /// <summary>
        /// Gets or Sets the AppName for the Logging
        /// </summary>
        public static string AppName { get; set; }

        /// <summary>
        /// Gets or Sets the IPAddress to establish the connection
        /// </summary>
        public static string IP { get; set; }

        /// <summary>
        /// Gets or Sets the Port to establish the connection
        /// </summary>
        public static int Port { get; set; }

        /// <summary>
        /// Gets or Sets the WindowState of the Form
        /// </summary>
        public static int WindowVisibleState { get; set; }

        /// <summary>
        /// Gets or Sets the Uri to Fetchwindow (for UI browser)
        /// </summary>
        public static string UriString { get; set; }

        public static string UriTCJobInfo { get; set; }
        public static string ExternalProtocolLocation { get; set; }

        /// <summary>
        /// Gets or Sets the local root path of the reels.
        /// </summary>
        public static string LocalRootPath { get; set; }

        /// <summary>
        /// Gets or Sets the Interval
        /// </summary>
        public static int Interval { get; set; }

        /// <summary>
        /// Gets or Sets Logging Level
        /// </summary>
        public static int Logging_Level { get; set; }

        /// <summary>
        /// Gets or Sets Path wehere to store logs
        /// </summary>
        public static string Logging_Path { get; set; }

        public static TimeSpan Logging_TimeSpan { get; set; }

        #endregion

        #region internal XML-Read-Functions

        /// <summary>
        /// Read X element from aElement(!must exists!) and returns its value, if not exists the default value
        /// </summary>
        /// <param name="aElement">node which must contain XMLNode X</param>
        /// <param name="XMLNode">node , if not exists, Default</param>
        /// <param name="Default">value returned if the node cannot be read</param>
        private static String XMLElement(XElement aElement, String XMLNode, String Default)
        {
            // A missing node makes Element return null, and reading .Value then throws; that
            // exception is the only path to the default.
            try
            {
                return aElement.Element(XMLNode).Value;
            }
            catch (Exception eFehler)
            {
                Log.Save(Log.LogType.ConfigurationError, Log.LogLevel.Error, "Configuration", "Node " + XMLNode + " could not be extracted(read). default : " + Default, eFehler.ToString());
                // Any fallback to a default marks the whole load as not successful. The typed
                // overloads below reach this through their call into this method as well.
                isLoaded = EConfigLoaded.noSuccsess;
                return Default;
            }
        }

        private static bool XMLElement(XElement aElement, String XMLNode, bool Default)
        {
            string value = string.Empty;
            try
            {
                // A missing node goes through the string overload, which returns
                // Default.ToString(); that text parses back to the same default, so isLoaded is
                // set to noSuccsess without a second log entry.
                value = Configuration.XMLElement(aElement, XMLNode, Default.ToString());
                return Boolean.Parse(value);
            }
            catch (Exception eFehler)
            {
                Log.Save(Log.LogType.ConfigurationError, Log.LogLevel.Error, "Configuration", "Value of element " + XMLNode + " was : " + value + "and could not be parsed to a Boolean. Default" + Default, eFehler.ToString());
                isLoaded = EConfigLoaded.noSuccsess;
                return Default;
            }
        }

        private static Object XMLElement(Type enumType, XElement aElement, String XMLNode, object Default)
        {
            string value = string.Empty;
            try
            {
                // Default must not be null, since ToString is called on it before the try can
                // catch anything useful; the returned object must be cast by the caller.
                value = Configuration.XMLElement(aElement, XMLNode, Default.ToString());
                return Enum.Parse(enumType, value);
            }
            catch (Exception eFehler)
            {
                Log.Save(Log.LogType.ConfigurationError, Log.LogLevel.Error, "Configuration", "Value of element " + XMLNode + " was : " + value + "and could not be parsed to a Enum. Default" + Default.ToString(), eFehler.ToString());
                isLoaded = EConfigLoaded.noSuccsess;
                return Default;
            }
        }

        /// <summary>
        /// Read X element from aElement(!must exists!) and returns its value
        /// </summary>
        /// <param name="aElement">node which must contain XMLNode X</param>
        /// <param name="XMLNode">Node which should be read</param>
        /// <returns>Value of Node in specified aElement</returns>
        private static Int32 XMLElement(XElement aElement, String XMLNode, Int32 Default)
        {
            string value = string.Empty;
            try
            {
                // Int32.Parse uses the current culture and throws on empty text, overflow or
                // surrounding non-digits, so those values also fall back to Default.
                value = Configuration.XMLElement(aElement, XMLNode, Default.ToString());
                return Int32.Parse(value);
            }
            catch (Exception eFehler)
            {
                Log.Save(Log.LogType.ConfigurationError, Log.LogLevel.Error, "Configuration", "Value of element " + XMLNode + " : " + value + "and could not be parsed to INT32. Default Value: " + Default.ToString(), eFehler.ToString());
                isLoaded = EConfigLoaded.noSuccsess;
                return Default;
            }
        }

        /// <summary>
        /// Read X element from aElement(!must exists!) and returns its value
        /// </summary>
        /// <param name="aElement">node which must contain XMLNode X</param>
        /// <param name="XMLNode">Node which should be read</param>
        /// <returns>Value of Node in specified aElement</returns>
        private static UInt16 UInt16XMLElement(XElement aElement, String XMLNode, Int32 Default)
        {
            // val stays 0 if the inner read throws, so the log line then shows 0 rather than the
            // text of the node.
            int val = 0;
            try
            {
                val = XMLElement(aElement, XMLNode, Default);
                // Convert.ToUInt16 throws for values below 0 or above 65535. In that case this
                // returns 0 and ignores Default.
                return Convert.ToUInt16(val);
            }
            catch (Exception eFehler)
            {
                Log.Save(Log.LogType.ConfigurationError, Log.LogLevel.Error, "Configuration", "Value of element " + XMLNode + " : " + val.ToString() + "and could not be parsed to INT32. Default Value: " + Default.ToString(), eFehler.ToString());
                isLoaded = EConfigLoaded.noSuccsess;
                return (UInt16)0;
            }
        }

        /// <summary>
        /// Read X element from aElement(!must exists!) and returns its value
        /// </summary>
        /// <param name="aElement">node which must contain XMLNode X</param>
        /// <param name="XMLNode">Node which should be read</param>
        /// <returns>Value of Node in specified aElement</returns>
        private static TimeSpan XMLElement(XElement aElement, String XMLNode, TimeSpan Default)
        {
            string value = string.Empty;
            try
            {
                // The default 10:00:00 round-trips through ToString and TimeSpan.Parse in the
                // "hh:mm:ss" form, so a missing node yields the same ten hours.
                value = Configuration.XMLElement(aElement, XMLNode, Default.ToString());
                return TimeSpan.Parse(value);
            }
            catch (Exception eFehler)
            {
                Log.Save(Log.LogType.ConfigurationError, Log.LogLevel.Error, "Configuration", "Value of element " + XMLNode + " : " + value + "and could not be parsed to TimeSpan. Default Value: " + Default.ToString(), eFehler.ToString());
                isLoaded = EConfigLoaded.noSuccsess;
                return Default;
            }
        }

        private static Double XMLElement(XElement aElement, String XMLNode, Double Default)
        {
            string value = string.Empty;
            try
            {
                value = Configuration.XMLElement(aElement, XMLNode, Default.ToString());
                // Double.Parse uses the current culture, so "1.5" may fail or mean something else
                // under a comma-decimal culture.
                return Double.Parse(value);
            }
            catch (Exception eFehler)
            {
                Log.Save(Log.LogType.ConfigurationError, Log.LogLevel.Error, "Configuration", "Value of element " + XMLNode + " : " + value + "and could not be parsed to Double. Default Value: " + Default.ToString(), eFehler.ToString());
                isLoaded = EConfigLoaded.noSuccsess;
                return Default;
            }
        }

        #endregion

        #region Methods to LoadConfigurations

        /// <summary>
        /// Set Values of two Thresholds (e.g. >Val1 and >Val2)
        /// </summary>
        private static List<Double> SetThresholds(Double val1, Double val2)
        {
            List<Double> thresholds = new List<Double>();
            thresholds.Add(val1);
            thresholds.Add(val2);
            return thresholds;
        }

        /// <summary>
        /// Loads Config from File (or defaults)
        /// </summary>
        public static bool LoadConfigFromFile(XElement root)
        {
            // Starts as Succsess; any reader that falls back to its default sets noSuccsess, so
            // the value after loading tells whether every setting was read cleanly.
            isLoaded = Configuration.EConfigLoaded.Succsess;
            try
            {
                // If FetchSettings is missing, settings is null and every string read falls back
                // to its default, leaving isLoaded at noSuccsess. Only the settings.Element calls
                // further down throw, and the catch turns that into false.
                XElement settings = root.Element("FetchSettings");

                IP = XMLElement(settings, "IP", "127.0.0.1");
                Port = XMLElement(settings, "Port", 17500);
                AppName = XMLElement(settings, "AppName", "FetchReel");
                Logging_Level = XMLElement(settings, "Logging_Level", 0);

                // A relative path is resolved against the config file's own location, not the
                // working directory. For example, a config at C:\app\cfg.xml with "Logging" gives
                // C:\app\Logging. ConfigFile must already be set and absolute, or new Uri throws
                // and the load returns false.
                Logging_Path = XMLElement(settings, "Logging_Path", "Logging");
                if (!Path.IsPathRooted(Logging_Path))
                {
                    Logging_Path = new Uri(ConfigFile, Logging_Path == "" ? "." : Logging_Path).LocalPath;
                }
                Logging_TimeSpan = XMLElement(settings, "Logging_TimeSpan", new TimeSpan(0, 10, 00, 00));

                // The logger is initialised here, after the logging values are read. Errors logged
                // while reading those values go out before Init, and Log.Init must run before the
                // later reads so that their errors are written with these settings.
                SyraTro.Logging.Log.Init(Logging_Level, AppName, Logging_Path, Logging_TimeSpan);

                Interval = XMLElement(settings, "Interval", 5);
                LocalRootPath = XMLElement(settings, "LocalRootPath", "reels");
                if (!Path.IsPathRooted(LocalRootPath))
                {
                    LocalRootPath = new Uri(ConfigFile, LocalRootPath == "" ? "." : LocalRootPath).LocalPath;
                }

                WindowVisibleState = XMLElement(settings, "WindowVisibleState", 1);
                UriString = XMLElement(settings, "UriToRedirect", "");

                UriTCJobInfo = "";
                // These nodes are optional. Checking for them first keeps their absence from being
                // logged as an error and from clearing the Succsess state.
                if (settings.Element("UriTCJobInformation") != null)
                {
                    UriTCJobInfo = XMLElement(settings, "UriTCJobInformation", "");
                }

                ExternalProtocolLocation = "";
                if (settings.Element("ExternalProtocolLocation") != null)
                {
                    ExternalProtocolLocation = XMLElement(settings, "ExternalProtocolLocation", "");
                }

                // Reaching this point means no exception was thrown, so the method returns true
                // even when isLoaded is noSuccsess. Callers must check isLoaded to tell whether
                // defaults were used.
                if (isLoaded == EConfigLoaded.Succsess)
                {
                    Log.Save(Log.LogType.Config, Log.LogLevel.Debug, "Configuration", @"Configuration Successfuly loaded and valid.", "");
                }

            }
            catch (Exception eFehler)
            {
                Log.Save(Log.LogType.ConfigurationError, Log.LogLevel.Error, "Configuration", @"Configuration could not be loaded & tried backup, etc. Use..", eFehler.ToString());
                return false;
            }


            return true;
        }

        /// <summary>
        /// Overload to Load config from File
        /// </summary>
        public static bool LoadConfigFromFile()
        {
            bool retVal = true;
            try
            {
                // The root element itself must be named FetchSettings, and the one-argument
                // overload then looks for a child FetchSettings inside it, so the file needs a
                // FetchSettings element nested in a FetchSettings root.
                XElement setting = XElement.Load(string.Format(@"{0}", ConfigFile.ToString()));
                if (setting != null && setting.Name == "FetchSettings")
                {
                    retVal = LoadConfigFromFile(setting);
                }
                else
                {
                    throw new Exception();
                }
            }
            catch
            {
                retVal = false;
            }
            return retVal;
        }

        #endregion
    }//Class
}
