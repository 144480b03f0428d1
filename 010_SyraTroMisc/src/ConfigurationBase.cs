using SyraTro.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Xml.Linq;

namespace SyraTro.Misc
{
    /// <summary>
    /// Base for XML-backed settings: derived classes name the file and map elements to properties,
    /// and every typed reader logs, marks isLoaded as WithDefaults and returns its default instead
    /// of throwing.
    /// </summary>
    public abstract class ConfigurationBase
    {
        #region Constructors

        public ConfigurationBase() { }

        /// <summary>
        /// ConfigFilePath is built once here from ConfigFile, so a derived ConfigFile must not
        /// depend on state set after this constructor runs.
        /// </summary>
        public ConfigurationBase(string configDir)
        {
            ConfigDirectory = configDir;
            ConfigFilePath = configDir + System.IO.Path.DirectorySeparatorChar + ConfigFile;
        }

        #endregion

        #region Properties

        //\! Config file name itself 
        public abstract string ConfigFile { get; }

        //\! Is Configuration Loaded successfully, otherwise,can save on xml
        public EConfigLoaded isLoaded { get; set; }

        //\! Config file configuration path
        public string ConfigFilePath { get; set; }

        //\! Configuration directory
        public string ConfigDirectory { get; set; }

        //\! Layout version of a former-version file, read by GetConfigFromXElement when isFormerVersion
        public string FormerVersion { get; set; }
        #endregion

        #region Logging Properties

        //! Defoult logging level
        public int Logging_Level { get; set; }

        //! Logging path
        public string Logging_Path { get; set; }

        //! Write log in different time spans
        public TimeSpan Logging_TimeSpan { get; set; }

        #endregion

        #region Virtual Configuration Methods

        //! Get configuration from passed XElement config root
        public abstract bool GetConfigFromXElement(XElement root, bool isFormerVersion);

        //! Save configuration to the config file
        public abstract bool SaveConfigToFile(bool backUpConfig);

        #endregion


        /// <summary>
        /// Missing element throws a NullReferenceException on .Value, which lands in the catch and
        /// yields Default; an empty element returns "" without touching isLoaded.
        /// </summary>
        public string XMLElement(XElement aElement, string XMLNode, string Default)
        {
            try
            {
                return aElement.Element(XMLNode).Value;
            }
            catch (Exception exсc)
            {
                Log.Save(Log.LogType.Error, Log.LogLevel.Min, this, "parse configuration element: " + XMLNode + "using defaulft value: " + Default, exсc.ToString());
                // Any fallback downgrades the load state; nothing here ever sets it back to
                // Succsess, so callers must reset it before a load.
                isLoaded = EConfigLoaded.WithDefaults;
                return Default;
            }
        }

        //**********************************************
        //!  Получить поле из xml документа типа bool
        /*!
          * Используя метод XMLElement получаем значение поля xml документа и 
          * преобразовываем его в тип данных bool. В случае ошибки - возвраащем значение по умолчанию
          * \param aElement - указатель на элемент дерева xml документа.
          * \param XMLNode - альяс искомого поля xml документа.
          * \param Default -  значение, возвращаемое по умолчанию.
        */
        public bool XMLElement(XElement aElement, string XMLNode, bool Default)
        {
            string element;
            element = string.Empty;

            try
            {
                // Passing Default as text means a missing element parses the default itself and
                // succeeds, so only a present but unparsable value reaches the catch below.
                element = XMLElement(aElement, XMLNode, Default.ToString());
                // bool.Parse accepts only "True"/"False" in any case, with surrounding whitespace;
                // "1" or "yes" falls back to Default.
                return bool.Parse(element);
            }
            catch (Exception exсc)
            {
                Log.Save(Log.LogType.Error, Log.LogLevel.Min, this, "parse configuration element: " + XMLNode + ", value= " + element +
                    "using defaulft value: " + Default.ToString(), exсc.ToString());
                isLoaded = EConfigLoaded.WithDefaults;
                return Default;
            }
        }

        //**********************************************
        //!  Получить поле из xml документа типа enum
        /*!
          * Используя метод XMLElement получаем значение поля xml документа и 
          * преобразовываем его в тип данных enum. В случае ошибки - возвраащем значение по умолчанию
          * \param enumType - тип перечислителя для соотнесения с получаемым полем.
          * \param aElement - указатель на элемент дерева xml документа.
          * \param XMLNode - альяс искомого поля xml документа.
          * \param Default -  значение, возвращаемое по умолчанию.
        */
        public object XMLElement(Type enumType, XElement aElement, string XMLNode, object Default)
        {
            string element;
            element = string.Empty;

            try
            {
                // Enum.Parse is case-sensitive here and also accepts numeric text, so "3" gives a
                // value even if no member has it; the boxed result must be cast by the caller.
                element = XMLElement(aElement, XMLNode, Default.ToString());

                return Enum.Parse(enumType, element);
            }
            catch (Exception exсc)
            {
                Log.Save(Log.LogType.Error, Log.LogLevel.Min, this, "parse configuration element: " + XMLNode + ", value= " + element +
                    "using defaulft value: " + Default.ToString(), exсc.ToString());
                isLoaded = EConfigLoaded.WithDefaults;
                return Default;
            }
        }

        //**********************************************
        //!  Получить поле из xml документа типа Rect
        /*!
          * Используя метод XMLElement получаем значение поля xml документа и 
          * преобразовываем его в тип данных Rect. В случае ошибки - возвраащем значение по умолчанию
          * \param aElement - указатель на элемент дерева xml документа.
          * \param XMLNode - альяс искомого поля xml документа.
          * \param Default -  значение, возвращаемое по умолчанию.
        */
        public Rect XMLElement(XElement aElement, string XMLNode, Rect Default)
        {
            string element;
            element = string.Empty;
            Rect Rect = new Rect();

            try
            {
                // Default.ToString() in the current culture may use ';' as separator, which would
                // not split into four parts for a missing element.
                element = XMLElement(aElement, XMLNode, Default.ToString());

                string[] splitted = element.Split(',');
                // Text with other than four comma-separated parts goes to the catch and yields
                // Default, marking isLoaded.
                if (splitted.Length == 4)
                {
                    Rect.X = Convert.ToDouble(splitted[0]);
                    Rect.Y = Convert.ToDouble(splitted[1]);
                    Rect.Width = Convert.ToDouble(splitted[2]);
                    Rect.Height = Convert.ToDouble(splitted[3]);
                }
                else
                    throw new FormatException();

                return Rect;
            }
            catch (Exception exсc)
            {
                Log.Save(Log.LogType.Error, Log.LogLevel.Min, this, "parse configuration element: " + XMLNode + ", value= " + element +
                    "using defaulft value: " + Default.ToString(), exсc.ToString());
                isLoaded = EConfigLoaded.WithDefaults;
                return Default;
            }
        }

        //**********************************************
        //!  Получить поле из xml документа типа int
        /*!
          * Используя метод XMLElement получаем значение поля xml документа и 
          * преобразовываем его в тип данных int. В случае ошибки - возвраащем значение по умолчанию
          * \param aElement - указатель на элемент дерева xml документа.
          * \param XMLNode - альяс искомого поля xml документа.
          * \param Default -  значение, возвращаемое по умолчанию.
        */
        public int XMLElement(XElement aElement, string XMLNode, int Default)
        {
            string element;
            element = string.Empty;

            try
            {
                element = XMLElement(aElement, XMLNode, Default.ToString());
                return int.Parse(element);
            }
            catch (Exception exсc)
            {
                Log.Save(Log.LogType.Error, Log.LogLevel.Min, this, "parse configuration element: "
                    + XMLNode + ", value= " + element
                    + "using defaulft value: " + Default.ToString(),
                    exсc.ToString());
                isLoaded = EConfigLoaded.WithDefaults;
                return Default;
            }
        }

        /// <summary>
        /// Получить поле из xml документа типа ushort
        /// используя метод XMLElement получаем значение поля xml документа и 
        /// преобразовываем его в тип данных uInt. В случае ошибки - возвраащем значение по умолчанию
        /// </summary>
        /// <param name="AElement">указатель на элемент дерева xml документа.</param>
        /// <param name="XMLNode">альяс искомого поля xml документа.</param>
        /// <param name="Default">значение, возвращаемое по умолчанию.</param>
        /// <returns></returns>
        public ushort UInt16XMLElement(XElement aElement, string XMLNode, int Default)
        {
            // Reads through the int overload first, so a missing or bad value already becomes
            // Default before the range check.
            int element = 0;
            try
            {
                element = XMLElement(aElement, XMLNode, Default);
                // Values outside 0..65535 throw OverflowException, e.g. Default of -1 or 70000.
                return Convert.ToUInt16(element);
            }
            catch (Exception exсc)
            {
                Log.Save(Log.LogType.Error, Log.LogLevel.Min, this, "parse configuration element: "
                    + XMLNode + ", value= " + element.ToString()
                    + "using defaulft value: " + Default.ToString(),
                    exсc.ToString());
                isLoaded = EConfigLoaded.WithDefaults;
                // Returns 0 rather than Default on overflow, so an out-of-range Default always
                // ends as 0.
                return 0;
            }


        }

        /// <summary>
        /// Получить поле из xml документа типа TimeSpan
        /// используя метод XMLElement получаем значение поля xml документа и 
        /// преобразовываем его в тип данных TimeSpan. В случае ошибки - возвраащем значение по умолчанию
        /// </summary>
        /// <param name="AElement">указатель на элемент дерева xml документа.</param>
        /// <param name="XMLNode">альяс искомого поля xml документа.</param>
        /// <param name="Default">значение, возвращаемое по умолчанию.</param>
        /// <returns></returns>
        public TimeSpan XMLElement(XElement aElement, string XMLNode, TimeSpan Default)
        {
            string element;
            element = string.Empty;

            try
            {
                element = XMLElement(aElement, XMLNode, Default.ToString());
                // TimeSpan.Parse reads "d.hh:mm:ss" forms; "00:05:00" is five minutes, while a
                // bare "5" is five days.
                return TimeSpan.Parse(element);
            }
            catch (Exception exсc)
            {
                Log.Save(Log.LogType.Error, Log.LogLevel.Min, this, "parse configuration element: " + XMLNode + ", value= " + element +
                    "using defaulft value: " + Default.ToString(), exсc.ToString());
                isLoaded = EConfigLoaded.WithDefaults;
                return Default;
            }
        }

        /// <summary>
        /// Получить поле из xml документа типа List<string>
        /// используя метод XMLElement получаем значение поля xml документа и 
        /// преобразовываем его в тип данных List<string>.
        /// </summary>
        /// <param name="AElement">указатель на элемент дерева xml документа.</param>
        /// <param name="XMLNode">альяс искомого поля xml документа.</param>
        /// <returns></returns>
        public List<string> XMLElement(XElement aElement, string XMLNode)
        {
            // List readers have no default: a missing element gives an empty list without marking
            // isLoaded, and each child's text is one entry regardless of the child's name.
            List<string> strList = new List<string>();

            try
            {
                XElement element = aElement.Element(XMLNode);
                if (element != null)
                    foreach (XElement item in element.Elements())
                        strList.Add(item.Value);
            }
            catch (Exception exсc)
            {
                Log.Save(Log.LogType.Error, Log.LogLevel.Min, this, "parse configuration element: " + XMLNode + ", value= " + strList + ", list<string> strList", exсc.ToString());
                isLoaded = EConfigLoaded.WithDefaults;
                strList.Clear();
            }
            return strList;
        }

        //! методы загрузки и сохранения файла конфигурации
        public bool LoadConfigFromFile()
        {
            bool configLoad = false;
            bool isFormerVersion = false;

            // Main file is looked up in ConfigDirectory; ConfigFilePath only switches to it when
            // it exists.
            string configPath = String.Format(@"{0}{1}{2}", ConfigDirectory, System.IO.Path.DirectorySeparatorChar, ConfigFile);
            string configPathPrevious = String.Format(@"V:\Program Files (x86)\Movde\PlayerPro\{0}", ConfigFile);
            XElement root = null;
            try
            {
                if (System.IO.File.Exists(configPath))
                {
                    isFormerVersion = false;
                    root = XElement.Load(configPath);
                    ConfigFilePath = configPath;
                }
                else if (System.IO.File.Exists(configPathPrevious))
                {
                    // The fixed older location is flagged so GetConfigFromXElement can read the
                    // former layout.
                    isFormerVersion = true;
                    root = XElement.Load(configPathPrevious);
                }
                if (root != null)
                {
                    configLoad = GetConfigFromXElement(root, isFormerVersion);
                }
                else
                    throw new Exception();

            }
            catch
            {
                try
                {
                    if (System.IO.File.Exists(configPath + ".backup"))
                    {
                        root = XElement.Load(configPath + ".backup");
                    }
                    else if (System.IO.File.Exists(configPathPrevious + ".backup"))
                    {
                        root = XElement.Load(configPathPrevious + ".backup");
                    }
                    else throw new Exception();
                    if (root != null)
                    {
                        configLoad = GetConfigFromXElement(root, isFormerVersion);
                        // The backup content is written back through SaveConfigToFile(true) before
                        // the state is set, so a failed save leaves isLoaded as set by the
                        // readers.
                        if (SaveConfigToFile(true))
                        {
                            if (isLoaded == EConfigLoaded.WithDefaults)
                                isLoaded = EConfigLoaded.BackUpWithDefaults;
                            else if (isLoaded == EConfigLoaded.Succsess)
                                isLoaded = EConfigLoaded.BackUpLoad;
                        }
                    }
                    else
                        configLoad = false;
                }
                catch
                {
                    // Any failure in the backup path, including in GetConfigFromXElement, reports
                    // false with isLoaded unchanged.
                    configLoad = false;
                }
            }
            return configLoad;
        }

        /// <summary>
        /// Numeric values are part of the type; keep them stable if they are stored or compared as
        /// ints.
        /// </summary>
        public enum EConfigLoaded : int
        {
            Succsess = 0,
            BackUpLoad = 1,
            WithDefaults = 2,
            BackUpWithDefaults = 3,
            noSuccsess = 4,
            // Names the subclasses use: an alias where the name means a member above.
            LOADED = Succsess,
            Successful = Succsess,
            NotLoaded = noSuccsess,
            FILE_NOT_FOUND = 5,
            NOT_FOUND_IN_PATH = 6,
            EMPTY = 7,
            LoadSubConfigSuccess = 8,
            LoadSubConfigInvalid = 9,
        }
    }
}
