/*
 * Loads and saves DataServerLocationInfoList, the data server addresses keyed by entry name.
 * Loading runs GetConfigFromXElement and then DataServerLocationInfoXMLElement, which rebuilds the
 * dictionary from the children of a DataServerLocationInfo element. Saving walks the dictionary
 * and writes the same shape under a Config root. The shared isLoaded state is set to LOADED first
 * and lowered to EMPTY if parsing fails. Failures are logged rather than thrown.
 */
using SyraTro.Logging;
using SyraTro.Misc;
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;

namespace SyraTro.Data.Query
{
    /// <summary>
    /// Loads and saves the named data server addresses stored in syraTro.Query.xml under the
    /// configuration directory.
    /// </summary>
    public class QueryConfiguration : ConfigurationBase
    {
        public QueryConfiguration(string configDir) : base(configDir)
        {
        }

        public override string ConfigFile
        {
            get
            {
                return "syraTro.Query.xml";
            }
        }

        public Dictionary<string, DataServerLocationInfo> DataServerLocationInfoList { get; set; }

        /// <summary>
        /// isLoaded is set before parsing so the helper can lower it. A parse error caught inside
        /// the helper still makes this method return true, with isLoaded left at EMPTY. An unknown
        /// former version makes it return false.
        /// </summary>
        public override bool GetConfigFromXElement(XElement rootElement, bool isFormerVersion)
        {
            isLoaded = EConfigLoaded.LOADED;
            try
            {
                // Files in the former 1.7 layout nest the list one level deeper, under an Arrays
                // element. Any other former version string throws, and the catch below turns that
                // into a logged false.
                if (isFormerVersion)
                {
                    switch (FormerVersion)
                    {
                        case "1.7":
                            {
                                XElement arraysElement = rootElement.Element("Arrays");
                                DataServerLocationInfoXMLElement(arraysElement, "DataServerLocationInfo");
                                if (isLoaded == EConfigLoaded.NOT_FOUND_IN_PATH)
                                {
                                    Log.Save(Log.LogType.FILE, Log.LogLevel.ERROR
                                        , System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.ToString()
                                        , string.Format("Couldn't find custom query config file in the directory:\r\n\"{0}\"\r\nSave button will save them to a new custom file.", ConfigDirectory));
                                }
                            }
                            break;
                        default:
                            throw new Exception("Unknown ConfigurationFile version.");
                    }
                }
                else
                {
                    // In the current layout, the DataServerLocationInfo element sits directly
                    // under the root element passed in.
                    DataServerLocationInfoXMLElement(rootElement, "DataServerLocationInfo");
                }
            }
            catch (Exception ex)
            {
                Log.Save(Log.LogType.FILE, Log.LogLevel.ERROR
                    , System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.ToString()
                    , string.Format("Failed to read \"{0}\" config file:", ConfigDirectory)
                    , ex.ToString());
                return false;
            }
            return true;
        }

        /// <summary>
        /// Rebuilds the whole file from DataServerLocationInfoList, and a null list writes a bare
        /// Config root with no entries. If backUpConfig is set and the file exists, it is first
        /// copied to the same path plus .bak, overwriting any older backup.
        /// </summary>
        public override bool SaveConfigToFile(bool backUpConfig)
        {
            try
            {
                XDocument document = new XDocument();
                XElement rootNode = new XElement("Config");
                if (DataServerLocationInfoList != null)
                {
                    XElement arraysElement = new XElement("DataServerLocationInfo");
                    foreach (string name in DataServerLocationInfoList.Keys)
                    {
                        // Each key becomes an element name, with IP and Port as child elements. A
                        // key that is not a valid XML name, such as one containing a space, makes
                        // XElement throw, so the save is logged and returns false.
                        XElement element = new XElement(name);
                        element.Add(new XElement("IP", DataServerLocationInfoList[name].IP));
                        element.Add(new XElement("Port", DataServerLocationInfoList[name].Port));
                        arraysElement.Add(element);
                    }
                    rootNode.Add(arraysElement);
                }
                document.Add(rootNode);
                // If ConfigFilePath is empty, nothing is written, no backup is made and false is
                // returned.
                if (ConfigFilePath != "")
                {
                    if (File.Exists(ConfigFilePath) && backUpConfig)
                    {
                        File.Copy(ConfigFilePath, string.Format("{0}.bak", ConfigFilePath), true);
                    }
                    document.Save(ConfigFilePath);
                }
                else
                {
                    Log.Save(Log.LogType.FILE, Log.LogLevel.ERROR
                        , System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.ToString()
                        , string.Format("Failed to save custom query config file to the directory:\r\n\"{0}\"\\{1}", ConfigDirectory, ConfigFile));
                    return false;
                }
            }
            catch (Exception ex)
            {
                Log.Save(Log.LogType.FILE, Log.LogLevel.ERROR
                , System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.ToString()
                , string.Format("Failed to save custom query to the file \"{0}\\{1}\"", ConfigDirectory, ConfigFile)
                , ex.ToString());
                return false;
            }

            Log.Save(Log.LogType.FILE, Log.LogLevel.INFO
                , System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.ToString()
                , string.Format("Successfully saved custom query config file to the directory:\r\n\"{0}\"\r\n{1}", ConfigDirectory, ConfigFile));
            return true;

        }

        /// <summary>
        /// Replaces DataServerLocationInfoList with a fresh dictionary before reading, so a failed
        /// read leaves only the entries parsed before the error. Each child element's name is used
        /// as both the key and Name. IP is read as text and Port through Convert.ToInt32, so port
        /// text 5000 gives 5000. A missing IP or Port child, a non-numeric port or a duplicate name
        /// throws. That error is logged and isLoaded is set to EMPTY.
        /// </summary>
        private void DataServerLocationInfoXMLElement(XElement aElement, string XMLNode)
        {
            try
            {
                DataServerLocationInfoList = new Dictionary<string, DataServerLocationInfo>();
                foreach (XElement element in aElement.Element(XMLNode).Elements())
                {
                    DataServerLocationInfoList.Add(element.Name.ToString(), new DataServerLocationInfo(element.Name.ToString(), element.Element("IP").Value, Convert.ToInt32(element.Element("Port").Value)));
                }
            }
            catch (Exception ex)
            {
                Log.Save(Log.LogType.FILE, Log.LogLevel.ERROR
                    , System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.ToString()
                    , "Cannot read " + XMLNode + " XML node from file \"" + aElement.Name + "\""
                    , ex.ToString());
                isLoaded = EConfigLoaded.EMPTY;
            }
        }
    }
}
