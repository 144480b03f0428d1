/*
 * Loads application settings from an XML file into static properties that the rest of the program
 * reads. The caller sets ConfigFile and then calls the parameterless LoadConfigFromFile, which
 * checks the root element name and hands the root to the overload that reads each child of the
 * ReelManager element. Every value is read through an XMLElement overload: if the value is missing
 * or does not parse, it logs the error, marks isLoaded as WithDefaults and returns a fallback.
 * Logging settings are read first so that Log.Init runs before the remaining values are read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Xml.Linq;
using SyraTro.Logging;
using SyraTro.Reel;
using System.IO;

namespace SyraTro.Data.ReelManager
{
    /// <summary>
    /// All members are static, so the program shares one set of values and each load overwrites it.
    /// </summary>
    class Configuration
    {
        public static String CutIdMode;
        public static String BaseIdMode;
        public static String MachineId;
        public static bool ApplyCutPattern = false;

        public enum EConfigLoaded
        {
            Succsess,
            BackUpLoad,
            WithDefaults,
            BackUpWithDefaults,
            noSuccsess
        }
        /// <summary>
        /// Each root load resets this to noSuccsess, and any XMLElement overload that falls back
        /// sets it to WithDefaults.
        /// </summary>
        public static EConfigLoaded isLoaded { get; set; }
        /// <summary>
        /// Must be set before loading: it is both the file that is read and the base for resolving
        /// a relative Logging_Path.
        /// </summary>
        public static Uri ConfigFile { get; set; }
        public static string AppName { get; set; }
        public static int WindowVisibleState { get; set; }
        public static string IP { get; set; }
        public static int Port { get; set; }
        public static string LocalRootPath { get; set; }
        public static int Interval { get; set; }
        public static int Logging_Level { get; set; }
        public static string Logging_Path { get; set; }
        public static TimeSpan Logging_TimeSpan { get; set; }

        /// <summary>
        /// A missing node makes Element return null, so reading Value throws; the catch turns that
        /// into the default. A null aElement is handled the same way.
        /// </summary>
        private static string XMLElement(XElement aElement, string XMLNode, string Default)
        {
            try
            {
                return aElement.Element(XMLNode).Value;
            }
            catch (Exception Err)
            {
                Log.Save(Log.LogType.CONTROL, Log.LogLevel.ERROR, "Error", " Error on reading " + XMLNode + " from ConfigFile, Setting Default " + Default, Err.ToString());
                isLoaded = EConfigLoaded.WithDefaults;
                return Default;
            }
        }
        /// <summary>
        /// Reads the text with the default's string form as its fallback, so a missing node parses
        /// back to Default; bool.Parse takes "true" or "false" in any case, but "1" fails and gives
        /// Default.
        /// </summary>
        private static bool XMLElement(XElement aElement, string XMLNode, bool Default)
        {
            String Value = String.Empty;
            try
            {
                Value = XMLElement(aElement, XMLNode, Default.ToString());
                return bool.Parse(Value);
            }
            catch (Exception Err)
            {
                Log.Save(Log.LogType.CONTROL, Log.LogLevel.ERROR, "Error", " Error on reading " + XMLNode + " from ConfigFile with current value " + Value + ", Setting Default " + Default.ToString(), Err.ToString());
                isLoaded = EConfigLoaded.WithDefaults;
                return Default;
            }
        }

        /// <summary>
        /// Enum.Parse is case-sensitive and also accepts a numeric string; the result is boxed, so
        /// the caller must cast it to enumType.
        /// </summary>
        private static object XMLElement(Type enumType, XElement aElement, string XMLNode, object Default)
        {
            String Value = string.Empty;
            try
            {
                Value = XMLElement(aElement, XMLNode, Default.ToString());
                return Enum.Parse(enumType, Value);
            }
            catch (Exception Err)
            {
                Log.Save(Log.LogType.CONTROL, Log.LogLevel.ERROR, "Error", " Error on reading " + XMLNode + " from ConfigFile with current value " + Value + ", Setting Default " + Default.ToString(), Err.ToString());
                isLoaded = EConfigLoaded.WithDefaults;
                return Default;
            }
        }

        /// <summary>
        /// A missing node falls back to Default.ToString(), which parses back; text such as
        /// "10003x" fails int.Parse and returns Default.
        /// </summary>
        private static int XMLElement(XElement aElement, string XMLNode, int Default)
        {
            String Value = String.Empty;
            try
            {
                Value = XMLElement(aElement, XMLNode, Default.ToString());
                return int.Parse(Value);
            }
            catch (Exception Err)
            {
                Log.Save(Log.LogType.CONTROL, Log.LogLevel.ERROR, "Error", " Error on reading " + XMLNode + " from ConfigFile with current value " + Value + ", Setting Default " + Default.ToString(), Err.ToString());
                isLoaded = EConfigLoaded.WithDefaults;
                return Default;
            }
        }
        /// <summary>
        /// Convert.ToUInt16 throws for values outside 0 to 65535, for example 70000; the catch then
        /// logs and returns 0.
        /// </summary>
        private static UInt16 UInt16XMLElement(XElement aElement, string XMLNode, int Default)
        {
            int Value = 0;
            try
            {
                Value = XMLElement(aElement, XMLNode, Default);
                return Convert.ToUInt16(Value);
            }
            catch (Exception Err)
            {
                Log.Save(Log.LogType.CONTROL, Log.LogLevel.ERROR, "Error", " Error on reading " + XMLNode + " from ConfigFile with current value " + Value.ToString() + ", Setting Default " + Default.ToString(), Err.ToString());
                isLoaded = EConfigLoaded.WithDefaults;
                return 0;

            }
        }
        /// <summary>
        /// The fallback text is Default.ToString(), so one day becomes "1.00:00:00", which
        /// TimeSpan.Parse reads back to the same value.
        /// </summary>
        private static TimeSpan XMLElement(XElement aElement, string XMLNode, TimeSpan Default)
        {
            String Value = string.Empty;
            try
            {
                Value = XMLElement(aElement, XMLNode, Default.ToString());
                return TimeSpan.Parse(Value);
            }
            catch (Exception Err)
            {
                Log.Save(Log.LogType.CONTROL, Log.LogLevel.ERROR, "Error", " Error on reading " + XMLNode + " from ConfigFile with current value " + Value + ", Setting Default " + Default.ToString(), Err.ToString());
                isLoaded = EConfigLoaded.WithDefaults;
                return Default;
            }
        }
        /// <summary>
        /// Default.ToString() and Double.Parse both use the current culture, so the fallback string
        /// parses back consistently.
        /// </summary>
        private static double XMLElement(XElement aElement, string XMLNode, double Default)
        {
            String Value = string.Empty;
            try
            {
                Value = XMLElement(aElement, XMLNode, Default.ToString());
                return Double.Parse(Value);
            }
            catch (Exception Err)
            {
                Log.Save(Log.LogType.CONTROL, Log.LogLevel.ERROR, "Error", " Error on reading " + XMLNode + " from ConfigFile with current value " + Value + ", Setting Default " + Default.ToString(), Err.ToString());
                isLoaded = EConfigLoaded.WithDefaults;
                return Default;
            }
        }

        /// <summary>
        /// Returns a new two-element list holding val1 and then val2.
        /// </summary>
        private static List<double> SetThresholds(double val1, double val2)
        {
            List<double> CPCThresholds = new List<double>();
            CPCThresholds.Add(val1);
            CPCThresholds.Add(val2);
            return CPCThresholds;
        }

        /// <summary>
        /// Returns true once every read has finished, even if some reads used defaults; callers
        /// check isLoaded to tell a full load from a load that used defaults.
        /// </summary>
        public static Boolean LoadConfigFromFile(XElement root)
        {
            Configuration.isLoaded = EConfigLoaded.noSuccsess;
            try
            {
                // If ReelManager is absent, aElement is null and every read below falls back to
                // its default instead of failing.
                XElement aElement = root.Element("ReelManager");
                AppName = XMLElement(aElement, "AppName", "ReelManager");

                Logging_Level = XMLElement(aElement, "Logging_Level", 2);
                Logging_Path = XMLElement(aElement, "Logging_Path", @"Logs\");
                // A relative path is resolved against the config file's location: with ConfigFile
                // at C:\App\config.xml, "Logs" becomes C:\App\Logs, and an empty value becomes "."
                // and so resolves to C:\App\.
                if (Path.IsPathRooted(Logging_Path) == false)
                {
                    // Throws if ConfigFile is null; the outer catch then makes this method return
                    // false.
                    Logging_Path = new Uri(ConfigFile, Logging_Path == "" ? "." : Logging_Path).LocalPath;  // wird die fehlende Info geliefert und damit der volle Pfad erstellt zusammengebaut
                }
                Logging_TimeSpan = XMLElement(aElement, "Logging_TimeSpan", new TimeSpan(1, 0, 0, 0));

                // The logger is initialised here, before the remaining reads, so their fallback
                // errors are written with these settings.
                Log.Init(Logging_Level, AppName, Logging_Path, Logging_TimeSpan);

                Interval = XMLElement(aElement, "Interval", 0);
                WindowVisibleState = XMLElement(aElement, "WindowVisibleState", 0);
                IP = XMLElement(aElement, "IP", "localhost");
                Port = XMLElement(aElement, "Port", 10003);
                // Any text other than true or false, in any case, leaves this at false.
                ApplyCutPattern = XMLElement(aElement, "ApplyCutPattern", false) == true ? true : false;

                // An empty string is the default for both id modes and for MachineId.
                CutIdMode = XMLElement(aElement, "CutIdMode", "");
                BaseIdMode = XMLElement(aElement, "BaseIdMode", "");

                MachineId = XMLElement(aElement, "MachineId", "");

                if (isLoaded == EConfigLoaded.Succsess)
                {
                    Log.Save(Log.LogType.CONTROL, Log.LogLevel.INFO, "Config Load", "Load Of Config file was Succsessfull", "");
                }
            }
            catch (Exception Err)
            {
                // Reached only by errors the XMLElement overloads do not catch, such as a null
                // ConfigFile during path resolution.
                Log.Save(Log.LogType.CONTROL, Log.LogLevel.ERROR, "Config Load", "Load Of Config file failed", Err.ToString());
                return false;
            }

            return true;
        }

        /// <summary>
        /// Reads ConfigFile, requires the root element to be named Config_File_V5, and returns the
        /// result of the root overload; any failure gives false.
        /// </summary>
        public static Boolean LoadConfigFromFile()
        {
            Boolean Success = false;
            try
            {
                // ConfigFile.ToString() gives the Uri's string form, which XElement.Load opens as
                // the file to read.
                XElement root = XElement.Load(ConfigFile.ToString());
                if (root != null)
                {
                    // A root element with any other name is rejected by throwing, which the catch
                    // below turns into false.
                    if (root.Name == "Config_File_V5")
                    {
                        Success = LoadConfigFromFile(root);
                    }
                    else
                    {
                        throw new Exception();
                    }
                }
                else
                {
                    throw new Exception();
                }
            }
            catch
            {
                // A missing file, malformed XML, a null ConfigFile or a wrong root all end here.
                Success = false;
            }
            return Success;
        }
    }
}
