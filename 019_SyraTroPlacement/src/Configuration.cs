/*
 * Loads and saves the placement settings of a machine as XML, and restores the config file from
 * its backup copy. GetConfigFromXElement reads either of two layouts: a former one nested under
 * Global/Machine, or a current flat one directly under the root. SaveConfigToFile always writes
 * the current flat layout, so a file read in the former layout is converted the next time it is
 * saved. The private XMLElement overload turns the PLCParameters element into a list. If any part
 * of it fails to parse, it adds the built-in parameter defaults and sets isLoaded back to
 * FILE_NOT_FOUND.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;
using SyraTro.Logging;
using SyraTro.Misc;
using SyraTro.Reel;
namespace SyraTro.Placement
{
	public class Configuration : ConfigurationBase
	{
		/// <summary>
		/// These five handling modes are public fields, while the other settings are properties.
		/// All five are read from and written to the SearchMarks element.
		/// </summary>
		public SkipMode PlacementHowToHandleSkips;
		public MacuHandlingMode PlacementHowToHandleMacu;
		public DefectHandlingMode PlacementHowToHandleDefects;
		public CutAreaHandlingMode PlacementHowToHandleCutAreas;
		public bool PlacementAdaptEndHandle;
		public Configuration(string configDir) : base(configDir)
		{
		}
		// Defaults of the settings that Placement.xml leaves out: the PLC on this machine
		public static class ADSSettings
		{
			public const string DEFADSNetId = @"127.0.0.1.1.1";
		}
		private const int DefadsPortPlacement = 851;
		private const bool DefjustVisNoPlace = false;
		private const bool DefadaptPlaceEnd = false;
		private const bool DefadaptEndHandle = false;
		private const bool DefenableTeachInterval = false;
		private const int DefteachSignalDuration = 1000; // ms
		/// <summary>
		/// These four values are neither read by GetConfigFromXElement nor written by
		/// SaveConfigToFile, so they do not survive a save and reload.
		/// </summary>
		public ReelWinderStatus RewinderReelStatus { get; set; }
		public int BlockmarkCount { get; set; }
		public double ReelOffset { get; set; }
		public bool TurnRewindDirection { get; set; }
		/// <summary>
		/// The file name is combined with ConfigDirectory in the log messages of SaveConfigToFile
		/// and BackupConfigFile.
		/// </summary>
		public override string ConfigFile => @"Placement.xml";
		public string ADSNetId { get; set; }
		public int ADSPort { get; set; }
		public PLCParameters PLCParameters { get; set; }
		public MacuVisPlaceMode PlacementHowToVisPlaceMacu { get; set; }
		public DefectVisPlaceMode PlacementHowToVisPlaceDefects { get; set; }
		public AreaVisPlaceMode PlacementHowToVisPlaceArea { get; set; }
		public bool PlacementJustVisNoPlace { get; set; }
		public ReelData.PosInFormatMode PlacementHowToPlaceStartInFormat { get; set; }
		public bool PlacementAdaptPlaceEnd { get; set; }
		public ReelData.PosInFormatMode PlacementHowToStartHandleInFormat { get; set; }
		public bool EnableTeachInterval { get; set; }
		public int TeachSignalDuration { get; set; }
		// Platzierformat - Klassenparameter - Start
		public List<string> DefectClassesPlaceOnWastePos { get; set; }
		public List<string> DefectClassesPlaceOnControlPos { get; set; }

		// Platzierformat - Klassenparameter - Ende
		public override bool GetConfigFromXElement(XElement rootElement, bool isFormerVersion)
		{
			// isLoaded is reset first, so the check in the former-layout branch logs an error
			// unless something during the reads has set it to another value. The private PLC
			// parser can set it back to FILE_NOT_FOUND.
			isLoaded = EConfigLoaded.FILE_NOT_FOUND;
			try
			{
				// In the former layout, ADSNetId, ADSPort, SearchMarks and PLCParameters sit under
				// Global/Machine, and TeachingIntervals sits under Global. A missing Global or
				// Machine element makes the next Element call throw, and the catch below then
				// returns false.
				if (isFormerVersion) // Format vor Config-Vereinheitlichung
				{
					var globalElement = rootElement.Element(@"Global");
					var machineElement = globalElement.Element(@"Machine");
					ADSNetId = XMLElement(machineElement, @"ADSNetId", ADSSettings.DEFADSNetId);
					ADSPort = XMLElement(machineElement, @"ADSPort", DefadsPortPlacement);
					var placingElement = machineElement.Element(@"SearchMarks");
					PlacementHowToVisPlaceMacu = (MacuVisPlaceMode)XMLElement(typeof(MacuVisPlaceMode), placingElement, @"HowToVisPlaceMacu", MacuVisPlaceMode.VIS_PLACE_MACU_ON_START_POSITION);
					PlacementHowToVisPlaceDefects = (DefectVisPlaceMode)XMLElement(typeof(DefectVisPlaceMode), placingElement, @"HowToVisPlaceDefects", DefectVisPlaceMode.VIS_PLACE_DEFECTS_WHERE_IDENTIFIED);
					PlacementHowToVisPlaceArea = (AreaVisPlaceMode)XMLElement(typeof(AreaVisPlaceMode), placingElement, @"HowToVisPlaceArea", AreaVisPlaceMode.VIS_PLACE_AREA_SIMPLIFIED);
					PlacementJustVisNoPlace = XMLElement(placingElement, @"JustVisNoPlace", DefjustVisNoPlace);
					PlacementHowToPlaceStartInFormat = (ReelData.PosInFormatMode)XMLElement(typeof(ReelData.PosInFormatMode), placingElement, @"HowToPlaceStartInFormat", ReelData.PosInFormatMode.CALC);
					PlacementAdaptPlaceEnd = XMLElement(placingElement, @"AdaptPlaceEnd", DefadaptPlaceEnd);
					PlacementHowToHandleSkips = (SkipMode)XMLElement(typeof(SkipMode), placingElement, @"HowToHandleSkips", SkipMode.SKIPMODEIGNOREUNTIL);
					PlacementHowToHandleMacu = (MacuHandlingMode)XMLElement(typeof(MacuHandlingMode), placingElement, @"HowToHandleMacu", MacuHandlingMode.MACUMODENORMAL);
					PlacementHowToHandleDefects = (DefectHandlingMode)XMLElement(typeof(DefectHandlingMode), placingElement, @"HowToHandleDefects", DefectHandlingMode.DEFECT_MODE_IGNORE_WHEN_EQUAL_OR_AFTER);
					PlacementHowToHandleCutAreas = (CutAreaHandlingMode)XMLElement(typeof(CutAreaHandlingMode), placingElement, @"HowToHandleCutAreas", CutAreaHandlingMode.CUTAREAMODESTART);
					PlacementHowToStartHandleInFormat = (ReelData.PosInFormatMode)XMLElement(typeof(ReelData.PosInFormatMode), placingElement, @"HowToStartHandleInFormat", ReelData.PosInFormatMode.START);
					PlacementAdaptEndHandle = XMLElement(placingElement, @"AdaptEndHandle", DefadaptEndHandle);
					var plcElement = machineElement.Element(@"PLCParameters");
					// The private overload does the parsing. It falls back to the default
					// parameter set when the element is missing or malformed.
					PLCParameters = XMLElement(plcElement);
					var intervalElement = globalElement.Element(@"TeachingIntervals");
					EnableTeachInterval = XMLElement(intervalElement, @"EnableTeachInterval", DefenableTeachInterval);
                    TeachSignalDuration = XMLElement(intervalElement, @"TeachSignalDuration", DefteachSignalDuration);
					// Platzierformat - Klassenparameter - Start
					DefectClassesPlaceOnControlPos = new List<string>();
					DefectClassesPlaceOnWastePos = new List<string>();
					// Platzierformat - Klassenparameter - Ende
					if (isLoaded == EConfigLoaded.FILE_NOT_FOUND)
					{
						// This also fires when PLCParameters was broken, because that parse sets
						// isLoaded to FILE_NOT_FOUND before this check runs.
						Log.Save(Log.LogType.LOGFILE, Log.LogLevel.ERROR, @"PlaceConfig.GetConfigFromXElement", $@"Placement-Configfile not found in '{ConfigDirectory}'.", @"");
					}
				}
				else // Format nach Config-Vereinheitlichung
				{
					// In the current layout, ADSConnection, SearchMarks, PLCParameters,
					// TeachingIntervals and Classes are all direct children of the root element.
					// The ADS settings sit under ADSConnection instead of Machine.
					var machineElement = rootElement.Element(@"ADSConnection");
					ADSNetId = XMLElement(machineElement, @"ADSNetId", ADSSettings.DEFADSNetId);
					ADSPort = XMLElement(machineElement, @"ADSPort", DefadsPortPlacement);
					var placingElement = rootElement.Element(@"SearchMarks");
					PlacementHowToVisPlaceMacu = (MacuVisPlaceMode)XMLElement(typeof(MacuVisPlaceMode), placingElement, @"HowToVisPlaceMacu", MacuVisPlaceMode.VIS_PLACE_MACU_ON_START_POSITION);
					PlacementHowToVisPlaceDefects = (DefectVisPlaceMode)XMLElement(typeof(DefectVisPlaceMode), placingElement, @"HowToVisPlaceDefects", DefectVisPlaceMode.VIS_PLACE_DEFECTS_WHERE_IDENTIFIED);
					PlacementHowToVisPlaceArea = (AreaVisPlaceMode)XMLElement(typeof(AreaVisPlaceMode), placingElement, @"HowToVisPlaceArea", AreaVisPlaceMode.VIS_PLACE_AREA_SIMPLIFIED);
					PlacementJustVisNoPlace = XMLElement(placingElement, @"JustVisNoPlace", DefjustVisNoPlace);
					PlacementHowToPlaceStartInFormat = (ReelData.PosInFormatMode)XMLElement(typeof(ReelData.PosInFormatMode), placingElement, @"HowToPlaceStartInFormat", ReelData.PosInFormatMode.CALC);
					PlacementAdaptPlaceEnd = XMLElement(placingElement, @"AdaptPlaceEnd", DefadaptPlaceEnd);
					PlacementHowToHandleSkips = (SkipMode)XMLElement(typeof(SkipMode), placingElement, @"HowToHandleSkips", SkipMode.SKIPMODEIGNOREUNTIL);
					PlacementHowToHandleMacu = (MacuHandlingMode)XMLElement(typeof(MacuHandlingMode), placingElement, @"HowToHandleMacu", MacuHandlingMode.MACUMODENORMAL);
					PlacementHowToHandleDefects = (DefectHandlingMode)XMLElement(typeof(DefectHandlingMode), placingElement, @"HowToHandleDefects", DefectHandlingMode.DEFECT_MODE_IGNORE_WHEN_EQUAL_OR_AFTER);
					PlacementHowToHandleCutAreas = (CutAreaHandlingMode)XMLElement(typeof(CutAreaHandlingMode), placingElement, @"HowToHandleCutAreas", CutAreaHandlingMode.CUTAREAMODESTART);
					PlacementHowToStartHandleInFormat = (ReelData.PosInFormatMode)XMLElement(typeof(ReelData.PosInFormatMode), placingElement, @"HowToStartHandleInFormat", ReelData.PosInFormatMode.START);
					PlacementAdaptEndHandle = XMLElement(placingElement, @"AdaptEndHandle", DefadaptEndHandle);
					var plcElement = rootElement.Element(@"PLCParameters");
					PLCParameters = XMLElement(plcElement);
					var intervalElement = rootElement.Element(@"TeachingIntervals");
					EnableTeachInterval = XMLElement(intervalElement, @"EnableTeachInterval", DefenableTeachInterval);
					TeachSignalDuration = XMLElement(intervalElement, @"TeachSignalDuration", DefteachSignalDuration);
					// Platzierformat - Klassenparameter - Start
					var classesElement = rootElement.Element(@"Classes");
					// The Classes element holds one Content child per class name, as written by
					// SaveConfigToFile.
					DefectClassesPlaceOnWastePos = XMLElement(classesElement, @"DefectClassesPlaceOnWastePos");
					DefectClassesPlaceOnControlPos = XMLElement(classesElement, @"DefectClassesPlaceOnControlPos");
					// Platzierformat - Klassenparameter - Ende
				}
			}
			catch (Exception e)
			{
				// Properties assigned before the exception keep their new values. The rest keep
				// whatever they held before the call.
				Log.Save(Log.LogType.LOGFILE, Log.LogLevel.ERROR, @"PlaceConfig.GetConfigFromXElement", $@"Exception while parsing Configfile '{ConfigDirectory}'.", e.ToString());
				return false;
			}
			return true;
		}
		/// <summary>
		/// Builds a new document in the current layout from the in-memory values. It is not merged
		/// with the file on disk, so XML content this class does not write is lost on save.
		/// </summary>
		public override bool SaveConfigToFile(bool backUpConfig)
		{
			try
			{
				XDocument xmlConfiguration = new XDocument();
				// The root is named Placement. On reading, the root name is not checked, only its
				// children.
				XElement roootElement = new XElement(@"Placement");
				var machineElement = new XElement(@"ADSConnection");
				machineElement.Add(new XElement(@"ADSNetId", ADSNetId));
				machineElement.Add(new XElement(@"ADSPort", ADSPort.ToString()));
				roootElement.Add(machineElement);
				var plcElement = new XElement(@"PLCParameters");
				// A null PLCParameters still produces an empty PLCParameters element.
				if (PLCParameters != null)
				{
					foreach (PLCParameter plcp in PLCParameters.ParameterList)
					{
						// The parameter name becomes the element name, so a name that is not a
						// valid XML name throws here. The catch then returns false and nothing is
						// written.
						XElement paramElement = new XElement(plcp.Name, plcp.Value);
						paramElement.Add(new XAttribute(@"Type", plcp.Type));
						// Visible is written from a bool, and Convert.ToBoolean reads it back on
						// load, so the value round-trips.
						paramElement.Add(new XAttribute(@"Visible", plcp.IsVisible));
						paramElement.Add(new XAttribute(@"Unit", plcp.Unit));
						plcElement.Add(paramElement);
					}
				}
				roootElement.Add(plcElement);
				var placingElement = new XElement(@"SearchMarks");
				// Enum values are written as their member names, which the typed reads in
				// GetConfigFromXElement parse back.
				placingElement.Add(new XElement(@"HowToVisPlaceMacu", PlacementHowToVisPlaceMacu));
				placingElement.Add(new XElement(@"HowToVisPlaceDefects", PlacementHowToVisPlaceDefects));
				placingElement.Add(new XElement(@"HowToVisPlaceArea", PlacementHowToVisPlaceArea));
				placingElement.Add(new XElement(@"JustVisNoPlace", PlacementJustVisNoPlace));
				placingElement.Add(new XElement(@"HowToPlaceStartInFormat", PlacementHowToPlaceStartInFormat));
				placingElement.Add(new XElement(@"AdaptPlaceEnd", PlacementAdaptPlaceEnd));
				placingElement.Add(new XElement(@"HowToHandleSkips", PlacementHowToHandleSkips));
				placingElement.Add(new XElement(@"HowToHandleMacu", PlacementHowToHandleMacu));
				placingElement.Add(new XElement(@"HowToHandleDefects", PlacementHowToHandleDefects));
				placingElement.Add(new XElement(@"HowToHandleCutAreas", PlacementHowToHandleCutAreas));
				placingElement.Add(new XElement(@"HowToStartHandleInFormat", PlacementHowToStartHandleInFormat));
				placingElement.Add(new XElement(@"AdaptEndHandle", PlacementAdaptEndHandle));
				roootElement.Add(placingElement);
				var intervalElement = new XElement(@"TeachingIntervals");
				intervalElement.Add(new XElement(@"EnableTeachInterval", EnableTeachInterval));
				intervalElement.Add(new XElement(@"TeachSignalDuration", TeachSignalDuration));
				roootElement.Add(intervalElement);
				// Platzierformat - Klassenparameter - Start
				XElement classesElement = new XElement(@"Classes");
				XElement onWasteElement = new XElement(@"DefectClassesPlaceOnWastePos");
				// A null list makes this foreach throw, which the catch turns into a false return.
				// Loading must therefore run before saving.
				foreach (string s in DefectClassesPlaceOnWastePos)
				{
					onWasteElement.Add(new XElement(@"Content", s));
				}
				classesElement.Add(onWasteElement);
				XElement onControlElement = new XElement(@"DefectClassesPlaceOnControlPos");
				foreach (string s in DefectClassesPlaceOnControlPos)
				{
					onControlElement.Add(new XElement(@"Content", s));
				}
				classesElement.Add(onControlElement);
				roootElement.Add(classesElement);
				// Platzierformat - Klassenparameter - Ende

				xmlConfiguration.Add(roootElement);
				// With an empty ConfigFilePath nothing is written or backed up. The method logs
				// and returns false.
				if (ConfigFilePath != @"")
				{
					// The current file is copied before it is overwritten, so the previous state
					// survives a bad save. Each backup replaces the last ".backup" copy, so only one
					// generation is kept.
					if (File.Exists(ConfigFilePath) && backUpConfig)
					{
						File.Copy(ConfigFilePath, $@"{ConfigFilePath}.backup", true);
					}
					// The whole file is overwritten with the newly built document.
					xmlConfiguration.Save(ConfigFilePath);
					return true;
				}
				else
				{
					Log.Save(Log.LogType.LOGFILE, Log.LogLevel.ERROR, @"PlaceConfig.GetConfigFromXElement", $@"ConfigFile '{ConfigDirectory}\{ConfigFile}' not found. ConfigPath not set or configfile does not exist.", @"");
					return false;
				}
			}
			catch (Exception ex)
			{
				Log.Save(Log.LogType.LOGFILE, Log.LogLevel.ERROR, @"PlaceConfig.GetConfigFromXElement", $@"ConfigFile '{ConfigDirectory}\{ConfigFile}' not found. ConfigPath not set or configfile does not exist.", ex.ToString());
				return false;
			}
		}
		/// <summary>
		/// Copies the .backup file written by SaveConfigToFile back over the config file, replacing
		/// its contents. The in-memory settings are not reloaded, so GetConfigFromXElement must run
		/// again to use the restored values.
		/// </summary>
		public bool BackupConfigFile()
		{
			// Only an empty ConfigFilePath yields false. A missing backup file still returns true
			// without copying anything, and exceptions from File.Copy are not caught here.
			if (ConfigFilePath != @"")
			{
				string backupFile = ConfigFilePath + @".backup";
				if (File.Exists(backupFile))
				{
					File.Copy(backupFile, ConfigFilePath, true);
				}
			}
			else
			{
				Log.Save(Log.LogType.LOGFILE, Log.LogLevel.ERROR, @"PlaceConfig.GetConfigFromXElement", $@"ConfigFile '{ConfigDirectory}\{ConfigFile}' not found. ConfigPath not set or configfile does not exist.", @"");
				return false;
			}
			return true;
		}
		/// <summary>
		/// Each child element becomes one PLCParameter: the element name is the parameter name, the
		/// text is the value, and the Type, Visible and Unit attributes are read as well. A null
		/// element makes Elements throw, so the outer catch marks the result invalid.
		/// </summary>
		private PLCParameters XMLElement(XElement aElement)
		{
			//Parse XElement to Content-List

			bool bisValid = true;
			PLCParameters result = new PLCParameters();
			try
			{
				// A failure on one child is logged and skipped, and the loop continues. For
				// example, with three children where the second lacks a Unit attribute, the first
				// and third are added and the second is logged.
				foreach (XElement l in aElement.Elements())
				{
					try
					{
						// A missing attribute makes Attribute return null, so .Value throws. A
						// Visible text other than true or false (in any case) makes
						// Convert.ToBoolean throw.
						result.ParameterList.Add(new PLCParameter(l.Name.ToString(), l.Value.ToString(), l.Attribute(@"Type").Value.ToString(), Convert.ToBoolean(l.Attribute(@"Visible").Value), l.Attribute(@"Unit").Value.ToString()));
					}
					catch (Exception e)
					{
						// The per-child catch marks the whole result invalid, so the default set
						// below is applied even when only one child was bad.
						Log.Save(Log.LogType.LOGFILE, Log.LogLevel.ERROR, @"PLCParameters.XMLElement", $@"Exception while parsing PLCParameters. {aElement.Name}' or not valid in '{l.ToString()}", e.ToString());
						bisValid = false;
					}
				}
			}
			catch (Exception e)
			{
				// The null-conditional on aElement keeps this log call working when the
				// PLCParameters element was missing.
				Log.Save(Log.LogType.LOGFILE, Log.LogLevel.ERROR, @"PLCParameters.XMLElement", @"Exception while parsing PLCParameters. " + aElement?.Name, e.ToString());
				bisValid = false;
			}
			finally
			{
				// The finally block runs after either catch, so both failure paths reach the
				// defaults before the return. What AddDefault does with a name that is already in
				// the list depends on PLCParameters.
				if (bisValid == false)
				{
					result.AddDefault(new PLCParameter(@"MacuLength", @"200000", @"int", false, @""));
					result.AddDefault(new PLCParameter(@"MarkOffsetAddress", @"0", @"int", false, @""));
					result.AddDefault(new PLCParameter(@"CutterOffsetAddress", @"0.0", @"float", false, @""));
					result.AddDefault(new PLCParameter(@"OffsetCompAddress", @"10.0", @"float", false, @""));
					result.AddDefault(new PLCParameter(@"MacuLengthFilmAbsAddress", @"2000", @"int", false, @""));
					result.AddDefault(new PLCParameter(@"MacuLengthFilmCompensationAddress", @"0.0", @"int", false, @""));
					result.AddDefault(new PLCParameter(@"ReelWinderAddress", @"T_CW8", @"string", false, @""));
					result.AddDefault(new PLCParameter(@"TapeLengthAddress", @"2.00", @"float", false, @""));
					result.AddDefault(new PLCParameter(@"T_CW8SyncPos", @"100000", @"int", false, @""));
					result.AddDefault(new PLCParameter(@"T_CW8Left", @"200000", @"int", false, @""));
					result.AddDefault(new PLCParameter(@"T_CW8Right", @"300000", @"int", false, @""));
					result.AddDefault(new PLCParameter(@"CD_Delta", @"0.01", @"float", false, @""));
					result.AddDefault(new PLCParameter(@"WA_CharacterDelta", @"0.1", @"float", false, @""));
					result.AddDefault(new PLCParameter(@"OffsetAccelerationWA", @"5000", @"int", false, @""));
					result.AddDefault(new PLCParameter(@"OffsetGearRatioWA", @"100", @"int", false, @""));
					result.AddDefault(new PLCParameter(@"UPS_EventloggerCom", @"5", @"int", false, @""));
					result.AddDefault(new PLCParameter(@"TraceLevelFilm", @"0", @"int", false, @""));
					result.AddDefault(new PLCParameter(@"TraceLevelLightBox", @"0", @"int", false, @""));
					result.AddDefault(new PLCParameter(@"TraceLevelStrobeLight", @"0", @"int", false, @""));
					result.AddDefault(new PLCParameter(@"TraceLevelSelectReel", @"0", @"int", false, @""));
					result.AddDefault(new PLCParameter(@"TraceLevelRewinder", @"0", @"int", false, @""));
					result.AddDefault(new PLCParameter(@"TraceLevelOffset", @"0", @"int", false, @""));
					// Any PLC parse failure reports the configuration as not loaded. Parsed values
					// from the other elements are kept.
					isLoaded = EConfigLoaded.FILE_NOT_FOUND;
				}
			}
			// Returns a non-null object in every case, even when nothing could be parsed.
			return result;
		}
	}
}
