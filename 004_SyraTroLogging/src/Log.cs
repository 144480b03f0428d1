/*
 * Writes leveled log entries as small XML files in a folder tree (year, month, day, hour) under a
 * working directory, and can merge every stored entry back into one XML element. All state is
 * static: the static constructor seeds the level threshold, root, clear interval and the existence
 * flag from values in the assembly's embedded resource, and Init or SetLogLevel later replace them
 * and rebuild the working directory through InitWorkDir. Save writes only while _Exist is true and
 * the entry's level lies between quiet and the configured threshold, then may prune folders and
 * files older than now minus _TimeToClear, at most once per interval. GetCompleteLog and
 * GetCompleteLogDoc walk the tree in sorted name order to gather the entries.
 */
using System ;
using System.IO ;

using System.Xml.Linq ;


using App.Diagnostics ;

namespace SyraTro.Logging {
  /// <summary>
  /// Plain holder for the six text fields of one log entry; the parameterless constructor sets all
  /// six to empty strings so none starts out null.
  /// </summary>
  public class LogInfo {
    // **************
    // * Constructor
    // ***************
    public LogInfo () {
      // *************
      // * Initialie 
      // **************
      LogTime = LogType = LogLevel = LogObject = LogText1 = LogText2 = string.Empty;
    } // public LogInfo () 
    
    
    /// <summary>
    /// Copies each argument into its property as given, so a null argument stays null.
    /// </summary>
    public LogInfo (string sLogTime, string sLogType, string sLogLevel, string sLogObject
                  , string sLogText1, string sLogText2   
                  ) {
      // *************
      // * Initialie 
      // **************
      LogTime   = sLogTime;
      LogType   = sLogType;
      LogLevel  = sLogLevel;
      LogObject = sLogObject;
      LogText1  = sLogText1;
      LogText2  = sLogText2;
    } // public LogInfo (.....) 
    
    public string LogTime { get; set;}
    public string LogType { get; set;}
    public string LogLevel { get; set;}
    public string LogObject { get; set;}
    public string LogText1 { get; set;}
    public string LogText2 { get; set;}
    
  } // public class LogInfo
  
  
} // namespace SyraTro.Logging
namespace App.Diagnostics {
    /// <summary>
    /// The constructor discards its argument, so the attribute carries no data.
    /// </summary>
    internal class AssemblyInfoAttribute : Attribute {
      public AssemblyInfoAttribute(string str) {
      }
    }
} // namespace App.Diagnostics

namespace SyraTro.Logging {
  
  /// <summary>
  /// Static logger; every member is static, so all callers in the process share one configuration
  /// and one working directory.
  /// </summary>
  public class Log {
    private static string _LogRoot { get; set;}
    private static string _AppName { get; set;}
    private static string _WorkingDir { get; set;}
    /// <summary>
    /// Highest level Save writes; an entry is written only when its numeric level is at most this
    /// value.
    /// </summary>
    private static LogLevel eLogLevel { get; set;}
    /// <summary>
    /// Age beyond which Save prunes logs, and also the minimum gap between two prunings.
    /// </summary>
    private static System.TimeSpan _TimeToClear {get; set;}
    private const string _XMLExtention = ".XML";
    /// <summary>
    /// These prefixes name the folders Save creates, and ClearFolders finds folders by the same
    /// prefix and parses the digits after it, so both must stay in step.
    /// </summary>
    private const string _sYear = "Year- ";
    private const string _sMonth = "Month- ";
    private const string _sDay = "Day- ";
    private const string _sHour = "Hour- ";
    /// <summary>
    /// While false, Save writes nothing; a failed folder creation in Save sets it false, and only
    /// InitWorkDir (through SetLogLevel) sets it again.
    /// </summary>
    private static bool _Exist;
    /// <summary>
    /// Starts at MinValue so the first Save allowed to prune always finds the interval elapsed.
    /// </summary>
    private static System.DateTime _LastClearing = System.DateTime.MinValue;

    /// <summary>
    /// Seeds defaults from the embedded resource; with no resource long enough, each read gives 0
    /// or an empty string, which means LEVEL_QUIET, an empty root, a zero interval and _Exist
    /// false.
    /// </summary>
    static Log () {
      eLogLevel = (LogLevel) EmbeddedData.ReadInt32 (432);
      _LogRoot = EmbeddedStrings.ReadInternedString (368);
      // Calls the static ToString below, so the default application name is "APP".
      _AppName = ToString();
      // The four values are days, hours, minutes and seconds, in the order of the TimeSpan
      // constructor.
      _TimeToClear = new System.TimeSpan (EmbeddedData.ReadInt32 (436)
                                        , EmbeddedData.ReadInt32 (440)
                                        , EmbeddedData.ReadInt32 (444)
                                        , EmbeddedData.ReadInt32 (448));
      _Exist = EmbeddedData.ReadInt32 (452) != 0;
    } // static Log ()

    // ************
    //  * Logtype
    // *************
    public enum LogType { 
      /// <summary>
      /// Members take consecutive values from 0 in declared order; only the name reaches the file,
      /// so reordering changes nothing written.
      /// </summary>
      EVENT_LOG,
      EXCEPTION_LOG,
      USER_LOG,
      // The names the parts log under; each name is the element name in the log file.
      QUERY_PROT, File, HMI, ISDT, Application, FILE, Setting, Parameter,
      ERROR, Runtime, Error, Public, FileOnly, LogAlways, DEBUG, DEBUG_,
      STANDARD, SYSTEM, LOG_SCREEN, SYSTEM_LOG_FILE, DebugLogs, CONTROL, DETAILSONLY, Configuration,
      Event, ConfigurationError, Info, LOGFILE, ErrorSystem, LOG_ERROR, INFORMATION, Exception,
      Dfct, SyraTro_Screen, Alarm, TypeInfo, CONSOLE, DONGLE_PROT, Fatal, AppDef,
      ALL, LogSystem, CRITICAL_ERROR, F, SERVER, FILEBYEXCEPTIONS, LOCKER, INFO,
      TOOL, WARNING, Current, User, Config
    }
    
    // *************
    //  * LEVEL
    // **************
    public enum LogLevel { 
      /// <summary>
      /// Only the six LEVEL_ values are distinct (0 to 5); lower means more severe, so with the
      /// threshold at LEVEL_WARNING (2) Save writes FATAL (1) and WARNING (2) entries and drops
      /// INFO (3).
      /// </summary>
      LEVEL_QUIET,
      LEVEL_FATAL,
      LEVEL_WARNING,
      LEVEL_INFO, 
      LEVEL_DEBUG,
      LEVEL_TRACE,
      // The names the parts log with, each an alias of one of the six levels above.
      ERROR = LEVEL_FATAL, Error = LEVEL_FATAL, error = LEVEL_FATAL, E = LEVEL_FATAL, Exception = LEVEL_FATAL, LevelException = LEVEL_FATAL, LevelError = LEVEL_FATAL, ACTION_ERROR = LEVEL_FATAL, CRITICAL = LEVEL_FATAL, Critical = LEVEL_FATAL, SEVERE = LEVEL_FATAL, Fail = LEVEL_FATAL, F = LEVEL_FATAL, HIGH = LEVEL_FATAL, HighImportance = LEVEL_FATAL, IMPORTANT = LEVEL_FATAL,
      WARNING = LEVEL_WARNING, Warning = LEVEL_WARNING, WARN = LEVEL_WARNING, Warn = LEVEL_WARNING, W = LEVEL_WARNING, LogWarning = LEVEL_WARNING,
      INFO = LEVEL_INFO, Info = LEVEL_INFO, INFORMATION = LEVEL_INFO, Information = LEVEL_INFO, I = LEVEL_INFO, NORMAL = LEVEL_INFO, NORM = LEVEL_INFO, Monitoring = LEVEL_INFO, S = LEVEL_INFO,
      DEBUG = LEVEL_DEBUG, Debug = LEVEL_DEBUG, DEB = LEVEL_DEBUG, D = LEVEL_DEBUG, DETAIL = LEVEL_DEBUG, DebugDetail = LEVEL_DEBUG, LOW = LEVEL_DEBUG, L = LEVEL_DEBUG, L2 = LEVEL_DEBUG, Min = LEVEL_DEBUG,
      DEBUG_TRACE = LEVEL_TRACE, VERBOSE = LEVEL_TRACE, T = LEVEL_TRACE, Full = LEVEL_TRACE, RELEASE_TRACE = LEVEL_TRACE,
      /// <summary>
      /// Because NONE equals LEVEL_QUIET, Save drops any entry logged with it.
      /// </summary>
      NONE = LEVEL_QUIET
    }

    // The six level names in level order: aliases make LogLevel.ToString() ambiguous.
    public static readonly string[] LevelNames = { "LEVEL_QUIET", "LEVEL_FATAL", "LEVEL_WARNING", "LEVEL_INFO", "LEVEL_DEBUG", "LEVEL_TRACE" };

    // What the logging page reads back: the names Save writes, in ArrayStringIndex order.
    public enum ArrayStringIndex { user, time, timeext, number, description, level }
    public static readonly string[] ArrayString = { "TIME", "LEVEL", "LEVEL_", "OBJECT", "USER", "LEVEL" };

    // *******************
    //  * Set Directories
    private static void InitWorkDir () {
      // The working directory is root, a slash and the application name, e.g. root "C:/logs" and
      // name "Tool" give "C:/logs/Tool".
      _WorkingDir = _LogRoot + "/" + _AppName  ;
      // Resetting _Exist here lets a later SetLogLevel resume writing after Save had switched it
      // off.
      _Exist = SetArchiveDir();
    } // private static void InitWorkDir ()

    /// <summary>
    /// Static, so calls inside this class get "APP", used as the default name and as the object of
    /// warnings about pruning.
    /// </summary>
    private static string ToString () {
      return "APP";
    }

    /// <summary>
    /// At LEVEL_QUIET nothing is touched on disk and the result is still true; otherwise the
    /// directory is created (an existing one is kept) and any exception turns the result to false.
    /// </summary>
    private static bool SetArchiveDir () { 
      bool bReturn = false ;
      try { 
        if (eLogLevel > LogLevel.LEVEL_QUIET) { 
          System.IO.Directory.CreateDirectory (_WorkingDir);
          bReturn = true;
        } else { 
          bReturn = true;
        } 

      } catch  {
        bReturn = false;
      } //

      return bReturn ;
    } // public bool SetArchiveDir () 


    // ******************
    //  *  DescrpitionFromLevel
    // ***************************
    private static string DescrpitionFromLevel(LogLevel theLevel) { 
      // Indexes by numeric value, so an alias such as WARN still yields "LEVEL_WARNING"; a value
      // outside 0 to 5 cast into the enum throws IndexOutOfRangeException.
      return LevelNames[(int)theLevel];
    } // DescrpitionFromLevel (LogLevel theLevel)

    // ************
    //  *  LevelFromInt
    // **************
    private static LogLevel LevelFromInt (int iLevel) { 
      // Values 0 to 5 map one to one; anything else, such as -1 or 9, falls back to LEVEL_WARNING.
      switch (iLevel) {
        case 0 :
          return LogLevel.LEVEL_QUIET;
        case 1 : 
          return LogLevel.LEVEL_FATAL;
        case 2 : 
          return LogLevel.LEVEL_WARNING;
        case 3 : 
          return LogLevel.LEVEL_INFO;
        case 4 : 
          return LogLevel.LEVEL_DEBUG;
        case 5 : 
          return LogLevel.LEVEL_TRACE;
        default:
          return LogLevel.LEVEL_WARNING;
      } // switch (iLevel)
    } // private static LogLevel LevelFromInt (int iLevel)

    // ************************
    //  * LogNameFromType
    // ***********************
    private static string LogNameFromType(LogType theLogType) { 
      // LogType has no shared values, so ToString gives the member name, which becomes the XML
      // element name.
      return theLogType.ToString();
    } // LogNameFromType(LogType theLogType) 

    // ************
    //  * ToNormString
    // ************
    private static string ToNormString (int Tag, int count) { 
      // Left-pads with zeros to count digits: (7, 2) gives "07", (2024, 4) gives "2024", and
      // (12345, 4) stays "12345" because the loop runs zero times.
      string stemp = Tag.ToString();
      string sAdd = "";
      for (int i = 0 ; i < count - stemp.Length  ; i += 1) { 
        sAdd += "0";
      } // for (int i = 0 ; i < count ; i += 1) 

      return sAdd + Tag.ToString();
    } // private static string ToNormString (int Tag, int count)


    
    // ************
    //  * TimeStamp
    // **************
    private static string TimeStamp(DateTime myDateTime, bool FullTime) {
      // The date and time parts are joined by separator strings read from the embedded resource,
      // empty when none ships; ClearFiles' fixed offsets match this layout only when the separator
      // read at offset 28 is one character long.
      string sTimestamp = myDateTime.Year
                        + EmbeddedStrings.ReadInternedString (22)
                        + ToNormString (myDateTime.Month, 2)
                        + EmbeddedStrings.ReadInternedString (22)
                        + ToNormString (myDateTime.Day, 2)
                        + EmbeddedStrings.ReadInternedString (25)
                        ;
      sTimestamp += ToNormString (myDateTime.Hour, 2)
                  + EmbeddedStrings.ReadInternedString (28)
                  + ToNormString (myDateTime.Minute, 2)
                  ;
      if (FullTime) {
        sTimestamp += EmbeddedStrings.ReadInternedString (28)
                    + ToNormString (myDateTime.Second, 2)
                    + EmbeddedStrings.ReadInternedString (28)
                    + ToNormString (myDateTime.Millisecond, 3)
                    ;

      } // if (FullTime)
      
      return sTimestamp ;
    } // private static string TimeStamp()

    /// <summary>
    /// Lists subfolders of StartFolder whose names begin with SearchName, reads the last iLength
    /// characters as a number and deletes, with contents, those below iDate; with iDate 2024,
    /// "Year- 2023" goes and "Year- 2024" stays.
    /// </summary>
    private static void ClearFolders (int iDate, string SearchName
                                     , string StartFolder, int iLength) 
    { if (System.IO.Directory.Exists(StartFolder)) 
      {  string[] directories;
        directories = System.IO.Directory.GetDirectories(StartFolder, SearchName + "*");
        foreach (var directory in directories)
        {
            try
            {
                // A name whose tail is not a number throws here and the silent catch below skips
                // that folder.
                var iF = System.Convert.ToInt32 (directory.Substring(directory.Length - iLength));
                if (iF < iDate)
                {
                  try { 
                    System.IO.Directory.Delete(directory, true);
                  } catch (Exception x) { 
                    // Passing false keeps this warning from starting another pruning while one is
                    // running.
                    Save (LogType.USER_LOG, LogLevel.LEVEL_WARNING, ToString() 
                      , "ClearFolders couldn't clear folder " + directory, x.ToString(), false);
                  }
                } 
                
            } catch (Exception ) {
                         
            }
        }
        
      }
      

     } // private static void ClearFolders

    // ************
    //  * ClearFiles
    // ************
    private static void ClearFiles (int iMinute, int iSecond, string sPath) {
      // Deletes XML files in one hour folder whose name time is before the given minute and
      // second; a name that fails to parse is logged as a warning and a failed delete is ignored.
      if (System.IO.Directory.Exists(sPath)) 
      { foreach (var file in System.IO.Directory.GetFiles(sPath ,"*" + _XMLExtention))      
        {
            try
            {
                // File names end in a full timestamp plus ".XML": seconds sit at length-10 and
                // minutes at length-13, so the name must keep the TimeStamp layout and extension
                // length or parsing fails.
                string stemp = file.Substring (file.Length - 10, 6);
                int Seconds = System.Convert.ToInt32 (file.Substring (file.Length - 10, 2));
                stemp = file.Substring (file.Length - 17, 6);
                int Minutes = System.Convert.ToInt32 (file.Substring (file.Length - 13 , 2));
                try { 
                  // With iMinute 30 and iSecond 15, a file from 29:59 or 30:10 is deleted and one
                  // from 30:15 is kept.
                  if (Minutes < iMinute)
                      System.IO.File.Delete(file);
                    else if (Minutes == iMinute && Seconds < iSecond) 
                      System.IO.File.Delete(file);
                } catch { } 
                
            } catch (Exception x) { 
              Save (LogType.USER_LOG, LogLevel.LEVEL_WARNING, ToString() 
                , "ClearFiles couldn't clear file " + file, x.ToString(), false);

            }
        }
        
      }
     } // private static void ClearFiles


    // ************
    //  * ClearLogs
    // ************
    private static void ClearLogs (System.DateTime DTClearBefore) { 
      // Prunes only along the cutoff's own path: for 2024-03-10 14:25 it deletes years before
      // 2024, then months before 03 inside Year- 2024, days before 10 inside Month- 03, and hours
      // before 14 inside Day- 10.
      ClearFolders (DTClearBefore.Year, _sYear, _WorkingDir, 4);

      string sSearchDir;
      // Save writes the year unpadded, so this four-digit pad matches its folder names for
      // four-digit years.
      sSearchDir = _WorkingDir + "/" + _sYear + ToNormString (DTClearBefore.Year, 4) ;
      ClearFolders (DTClearBefore.Month, _sMonth, sSearchDir, 2);

      sSearchDir += "/" + _sMonth + ToNormString (DTClearBefore.Month, 2) ;
      ClearFolders (DTClearBefore.Day, _sDay, sSearchDir, 2);

      sSearchDir += "/" + _sDay + ToNormString (DTClearBefore.Day, 2);
      ClearFolders (DTClearBefore.Hour, _sHour, sSearchDir, 2);

      sSearchDir += "/" + _sHour + ToNormString (DTClearBefore.Hour, 2);
      // Hours is the hour component, not TotalHours, so an interval of exactly one day also has
      // Hours 0 and reaches this step.
      if (_TimeToClear.Hours < 1) { 
        ClearFiles (DTClearBefore.Minute, DTClearBefore.Second, sSearchDir);
      }

      // Stamps the end of pruning so Save waits a full interval before pruning again.
      _LastClearing = DateTime.Now;
    } // private static void ClearLogs (System.DateTime DTClearBefore)

    /// <summary>
    /// Writes one entry to the file for the current millisecond, then optionally prunes; bLogClear
    /// is false only when called from inside pruning.
    /// </summary>
    private static void Save(LogType theLogtype, LogLevel theLogLevel, string sObject
                            , string sUserText, string sInternalText, bool bLogClear)
    {
      System.DateTime myDateTime = System.DateTime.Now;
      string sLogFolder = string.Empty ;
      string sLogFile = string.Empty ;

      if (_Exist) { 
        if (theLogLevel > LogLevel.LEVEL_QUIET)
        { 
          if (theLogLevel <= eLogLevel)
          { 
              // Builds the relative folder, e.g. "/Year- 2024/Month- 03/Day- 10/Hour- 14".
              sLogFolder =  "/" + _sYear + myDateTime.Year 
                          + "/" + _sMonth + ToNormString (myDateTime.Month, 2) 
                          + "/" + _sDay + ToNormString (myDateTime.Day, 2) 
                          + "/" + _sHour + ToNormString (myDateTime.Hour, 2) 
                          ; 
              
              try { 
                if (!Directory.Exists(_WorkingDir + sLogFolder)) 
                { 
                  System.IO.Directory.CreateDirectory (_WorkingDir + sLogFolder); 
                }
              } catch { 
                // One failed creation stops this and every later Save until InitWorkDir runs
                // again.
                _Exist = false;
              }
          } // if (theLogLevel <= eLogLevel)

            if (_Exist) { 
              
              if (theLogLevel <= eLogLevel)
              { 
                  sLogFile = _WorkingDir + sLogFolder 
                            + "/" + TimeStamp (myDateTime, true)
                            + _XMLExtention;
                  
                  XDocument DocComplete;
                  XElement RootComplete;
                  // The name carries milliseconds, so an existing file means another Save in the
                  // same millisecond; its entries are loaded and the new one appended.
                  if (File.Exists (sLogFile)) { 
                    try 
                    { 
                      DocComplete = XDocument.Load (sLogFile);
                      RootComplete = DocComplete.Root;
                    } catch { 
                      // An unreadable file is replaced by an empty root, and saving overwrites its
                      // old content.
                      DocComplete = new XDocument ();
                      RootComplete = new XElement("s");
                      DocComplete.Add(RootComplete);
                    } // try 
                  } else { 
                    DocComplete = new XDocument ();
                    RootComplete = new XElement("s");
                    DocComplete.Add(RootComplete);
                  } // if File.Exists 
                        
                  XElement chlid;
                  // Each entry is an element named after its LogType, with LEVEL, TIME and OBJECT
                  // attributes and USER, INTERNAL and LEVEL children.
                  chlid = new XElement(LogNameFromType(theLogtype));
                  chlid.SetAttributeValue ("LEVEL", DescrpitionFromLevel(theLogLevel));
                  chlid.SetAttributeValue ("TIME", TimeStamp (myDateTime, false));
                  chlid.SetAttributeValue ("OBJECT", sObject);
                  chlid.Add (new XElement ("USER", sUserText));
                  chlid.Add (new XElement ("INTERNAL", sInternalText));
                  chlid.Add (new XElement ("LEVEL", DescrpitionFromLevel(theLogLevel)));
                  
                  RootComplete.Add (chlid);

                  try { 
                    // Write failures are dropped without a trace.
                    DocComplete.Save (sLogFile);
                  } catch {
                  } // try { 

              } // if (theLogLevel <= eLogLevel)
            } // if (_Exist)

        // This check sits outside the threshold test, so any non-quiet entry can trigger pruning;
        // with a seven-day interval and the last prune eight days ago, the cutoff becomes now
        // minus seven days.
        if (myDateTime.Subtract (_LastClearing) > _TimeToClear
            && bLogClear)
        { 
          ClearLogs (myDateTime.Subtract (  _TimeToClear));
        } // if (myDateTime.Subtract (_LastClearing) > _TimeToClear)
        } // if (theLogLevel > LogLevel.LEVEL_QUIET)
      } // if (_Exist) 
      }  // private static void Save (...)
    

    


    
    // ******************
    //  * InsertNotesFromRoot
    // **********************
    private static void InsertNotesFromRoot (XElement CompleteDocumentRoot) { 
      // Walks four folder levels below the working directory, each sorted by name so zero-padded
      // months, days and hours come out in time order, and appends every entry of every XML file;
      // unreadable files are skipped.
      if (System.IO.Directory.Exists(_WorkingDir)) { 
        
        string[] yearDirs = System.IO.Directory.GetDirectories (_WorkingDir);
        Array.Sort(yearDirs);
        foreach (var yearDir in yearDirs) { 
          var monthDirs = System.IO.Directory.GetDirectories (yearDir);
          Array.Sort(monthDirs);
          foreach (var monthDir in monthDirs) { 
            var dayDirs = System.IO.Directory.GetDirectories (monthDir);
            Array.Sort(dayDirs);
            foreach (var dayDir in dayDirs) { 
              var hourDirs = System.IO.Directory.GetDirectories (dayDir);
              Array.Sort(hourDirs);
              foreach (var hourDir in hourDirs) { 
                  // Only hour-level folders are read, so merged files that GetCompleteLog writes
                  // into the working directory itself are never read back in.
                  var logFiles = System.IO.Directory.GetFiles (hourDir, "*" + _XMLExtention);
                  Array.Sort(logFiles);
                  foreach (var logFile in logFiles)      
                  {
                      try
                      {
                        var doc = XDocument.Load (logFile);
                        var xmllROOT = doc.Root;
                        var CHILD = xmllROOT.Elements();
                        // The children still belong to doc, so LINQ to XML adds copies of them.
                        CompleteDocumentRoot.Add (CHILD);
                      } catch (Exception )  {
                      }
                  } // for each 
              }
            }
          }
        }
      } 
    }


    // ****************
    //  * GetLogsComplete 
    // ****************
    private static XElement GetLogsComplete () { 
      // Uses the same root name "s" as the single files, so the merged result has their shape.
      XElement CompleteDocumentRoot = new XElement("s");
      
      InsertNotesFromRoot (CompleteDocumentRoot);

      return CompleteDocumentRoot;

    } // private static XElement GetLogsComplete ()

    /// <summary>
    /// Keeps the part before the first dot, so "Tool.exe" gives "Tool"; with no dot, or a dot at
    /// index 0, the whole name is kept. The working directory changes only when SetLogLevel next
    /// runs.
    /// </summary>
    public static void Init (string theApplName) { 
      int idot = theApplName.IndexOf ( '.') ;
      if (idot <= 0) { 
        idot = theApplName.Length;
      }
      _AppName = theApplName.Substring (0, idot);
    } // 

    /// <summary>
    /// The name is set first so that the InitWorkDir reached through the second Init builds the
    /// path with it.
    /// </summary>
    public static void Init (int theLogLevel, string theApplName
                            , string theLogRoot
                            , System.TimeSpan TS) 
    { 
      Init (theApplName);
      Init (theLogLevel, theLogRoot, TS);

    } // public static void Init (int theLogLevel, string theApplName)
    
    /// <summary>
    /// Interval and root are set before SetLogLevel because it rebuilds the working directory from
    /// the root.
    /// </summary>
    public static void Init(int theLogLevel, string theLogRoot, System.TimeSpan TS) { 
      _TimeToClear = TS ;
      _LogRoot = theLogRoot;
      SetLogLevel (theLogLevel);
    } // theLogRoot
        
    /// <summary>
    /// Rebuilds the working directory every time; level 0 creates no folder and leaves _Exist true,
    /// but Save then drops every entry by level.
    /// </summary>
    public static void SetLogLevel (int theLogLevel) { 
      eLogLevel = LevelFromInt (theLogLevel);

      InitWorkDir();
    }

    public static void Save (LogType theLogtype, LogLevel theLogLevel, 
                                    object theObject, string sUserText
                                    , string sInternalText) {
      // Public saves always allow pruning; a null theObject throws NullReferenceException at
      // ToString.
      Save (theLogtype, theLogLevel, theObject.ToString() 
                                    , sUserText
                                    , sInternalText, true);
    } // public static void Save (LogType theLogtype, LogLevel theLogLevel, 
      //                               object theObject, string sUserText, string sInternalText) 
    
    public static void Save (LogType theLogtype, LogLevel theLogLevel, 
                                    object theObject, string sUserText) {
      // Same as the five-argument form with empty internal text.
      Save (theLogtype, theLogLevel, theObject, sUserText, string.Empty);
    }

    public static void GetCompleteLog () {
      XElement SaveCompleteDocument = GetLogsComplete();
      try { 
        // The merged file lands in the working directory itself with a full timestamp in its name;
        // save failures are ignored.
        SaveCompleteDocument.Save (_WorkingDir + "/LOGCOMPLETEXML" + TimeStamp (System.DateTime.Now, true) + ".XML");
      } catch { 
      }
    } // public static void GetCompleteLog () 
    
    /// <summary>
    /// Returns the merged element without writing anything to disk.
    /// </summary>
    public static XElement GetCompleteLogDoc () {
        return GetLogsComplete();
    } // public static XElement GetCompleteLogDoc () 


    // *************************
    // * Ersatz f체r ENUM LEVEL
    // ************************
    public static int GetLevelFromString(string sLevel) { 
      // Unknown names give 0 (LEVEL_QUIET); a null sLevel makes TryParse fail and then throws
      // NullReferenceException at ToUpper.
      int iReturn = 0;
      LogLevel eNamed;
      // TryParse ignores case and accepts aliases and numbers, so "warn" gives 2 and "Full" gives
      // 5, while "7" parses but fails IsDefined and leaves 0.
      if (Enum.TryParse (sLevel, true, out eNamed) && Enum.IsDefined (typeof (LogLevel), eNamed)) { 
        iReturn = (int) eNamed;
      }
      if (sLevel.ToUpper () == LogLevel.LEVEL_WARNING.ToString().ToUpper ()) { 
        iReturn = 2;
      }            
      if (sLevel.ToUpper () == LogLevel.LEVEL_FATAL.ToString().ToUpper ()) { 
        iReturn = 1;
      }            
      if (sLevel.ToUpper () == LogLevel.LEVEL_INFO.ToString().ToUpper ()) { 
        iReturn = 3;
      }            
      if (sLevel.ToUpper () == LogLevel.LEVEL_DEBUG.ToString().ToUpper ()) { 
        iReturn = 4;
      }            
      if (sLevel.ToUpper () == LogLevel.LEVEL_TRACE.ToString().ToUpper ()) { 
        iReturn = 5;
      }            
      return iReturn ;
    } // public static int GetLevelFromString(string sLevel)

  } // public class Log



} // namespace SyraTro.Logging

namespace SyraTro.Logging {
  // Readers of the values this assembly keeps in its embedded resource. The resource is read as it
  // is, without decoding; where none ships they give empty strings and zeros.
  internal static class EmbeddedStrings {
    /// <summary>
    /// Reads a length-prefixed string at the offset with BinaryReader.ReadString and interns it; no
    /// reader or a read error gives an empty string.
    /// </summary>
    public static string ReadInternedString (int offset) {
      using (var reader = EmbeddedData.Open (offset)) {
        try {
          return reader == null ? string.Empty : string.Intern (reader.ReadString ());
        } catch (IOException) {
          return string.Empty;
        }
      }
    }
  }

  internal static class EmbeddedData {
    /// <summary>
    /// Reads four bytes at the offset as an int; no reader or a read past the end
    /// (EndOfStreamException is an IOException) gives 0.
    /// </summary>
    public static int ReadInt32 (int offset) {
      using (var reader = Open (offset)) {
        try {
          return reader == null ? 0 : reader.ReadInt32 ();
        } catch (IOException) {
          return 0;
        }
      }
    }

    /// <summary>
    /// Returns a reader on the first resource, in the order GetManifestResourceNames lists them,
    /// that is longer than the offset, positioned there; shorter streams are disposed, and with
    /// several resources different offsets may come from different streams.
    /// </summary>
    internal static BinaryReader Open (int offset) {
      var assembly = typeof (EmbeddedData).Assembly;
      foreach (string name in assembly.GetManifestResourceNames ()) {
        Stream stream = assembly.GetManifestResourceStream (name);
        if (stream.Length > offset) {
          stream.Position = offset;
          return new BinaryReader (stream);
        }
        stream.Dispose ();
      }
      return null;
    }
  }
}
