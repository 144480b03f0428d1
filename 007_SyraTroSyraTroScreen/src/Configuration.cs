/*
 * Holds the screen application's settings and its runtime state in one object, and maps the
 * settings to and from an XML configuration document. GetConfigFromXElement reads one of two
 * layouts. In the former layout, most values sit under one FormerSettings element, with the TC and
 * reel-cutter values under a root-level Auxiliaries element. In the current layout, each topic has
 * its own root-level section. Logging is always set up first, so that later reads and any load
 * failure go to the configured log. SaveConfigToFile always writes the current layout, so a file
 * loaded in the former layout is rewritten in the current one on its next save. Runtime members
 * such as the logged user, the state flags and the reel selections are neither read from nor
 * written to the file.
 */
using SyraTro.Data;
using SyraTro.HMI.RollMap;
using SyraTro.HMI.UserManager;
using SyraTro.Logging;
using SyraTro.Misc;
using SyraTro.Reel;
using static SyraTro.SyraTroScreen.ReelCutDlg;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Xml.Linq;

namespace SyraTro.SyraTroScreen {

	/// <summary>
	/// Config class for loading and saving configurationfile data
	/// </summary>
	public class Configuration : ConfigurationBase {

		/// <summary>
		/// Creates configuration file
		/// </summary>
		/// <param name="configDir">config directory</param>
		public Configuration(string configDir)
			: base(configDir) {
		}

		// User config
		public string UserConfigFile { get; set; }
		/// <summary>
		/// Read from the User section in the current layout, or from the FormerProfilesFile entry
		/// in the former layout, and always written back to the User section under the current tag
		/// name.
		/// </summary>
		public string UserProfilesFile { get; set; }
		public string UserArchiveFile { get; set; }
		/// <summary>
		/// Neither read nor written by this class's load and save, so it keeps whatever value other
		/// code assigns for the life of the object.
		/// </summary>
		public bool UserFiles_CodingOn { get; set; }

		/// <summary>
		/// Access to LoggedUser
		/// </summary>
		public User LoggedUser { get; set; }

		//State variables
		public bool StateUserLogged { get; set; }
        /// <summary>
        /// Like StateUserLogged, these flags are runtime-only and never reach the saved file;
        /// StateReelInRewind is also what ShowRewinderStatus returns.
        /// </summary>
        public bool StateReelInEdit { get; set; }
        public bool StateReelInRewind { get; set; }
        public bool StateReelInProtocolView { get; set; }
        public bool StateReelInReport { get; set; }

		/// <summary>
		/// Access to the current running subapp, enum Subapp
		/// </summary>
		public Subapp ActualSubapp { get; set; }

		/// <summary>
		/// Access to the name of the current running subapp
		/// </summary>
		public string ActualSubappName { get; set; }

		/// <summary>
		/// Runtime-only, like the subapp fields above; GetConfigFromXElement and SaveConfigToFile
		/// do not touch it.
		/// </summary>
		public bool IsNavigationPathVisible { get; set; }

		/// <summary>
		/// Access to toggle state of measurment type tire condition
		/// </summary>
		public MeasDataToShow TCDataToShow { get; set; }

		/// <summary>
		/// Access to toggle state of measurment type sporadic, supplier inspection
		/// </summary>
		public MeasDataToShow SporadicSISDataToShow { get; set; }

		/// <summary>
		/// Access to toggle state of measurment type sporadic, incoming check
		/// </summary>
		public MeasDataToShow SporadicICMDataToShow { get; set; }

		/// <summary>
		/// Access to toggle state of measurment type sporadic, barcode check
		/// </summary>
		public MeasDataToShow SporadicBarcodeDataToShow { get; set; }

		/// <summary>
		/// Access to toggle state of measurement type sporadic, inconsistency check
		/// </summary>
		public MeasDataToShow SporadicIncoCheckDataToShow { get; set; }

		/// <summary>
		/// A runtime toggle like the other DataToShow properties; none of them are loaded or saved
		/// by this class.
		/// </summary>
		public MeasDataToShow SporadicRLMDataToShow { get; set; }

		/// <summary>
		/// Stores the last edit data information
		/// </summary>
		public List<string[]> LaneIdsToCut { get; set; }

		/// <summary>
		/// Stores the reels of the last selection
		/// </summary>
		public List<AvailableReel> SelectedReels { get; set; }

		/// <summary>
		/// Is true, when the last selected reels all belong to the same order
		/// </summary>
		public bool IsSelectedReelsSingleOrder {
			// Compares every reel's OrderId with the first reel's and returns false at the first
			// mismatch. A null list, an empty list or a single reel all count as one order.
			// Example: order ids A, A, B pass index 1 and fail at index 2, giving false.
			get {
				if (SelectedReels != null) {
					if (SelectedReels.Count > 1) {
						for (int i = 1; i < SelectedReels.Count; i++) {
							if (SelectedReels[i].OrderId != SelectedReels[0].OrderId) return false;
						}
					}
				}
				return true;
			}
		}

		/// <summary>
		/// DateTime of the last manual or automatic summary reset
		/// </summary>
		public DateTime LastSummaryTimestamp { get; set; }

		#region Überschriebene Methoden

		/// <summary>
		/// The file name is a fixed constant rather than a setting, so it is never read from or
		/// written into the XML itself.
		/// </summary>
		public override string ConfigFile {
			get { return Constances.configFile; }
		}

		/// <summary>
		/// The settings from here down to BarcodeHandshake are filled by GetConfigFromXElement and
		/// written by SaveConfigToFile. The last argument of each read is the fallback value handed
		/// to XMLElement.
		/// </summary>
		public string ProductName { get; set; }
		public string LanguageKey { get; set; }
		public string Unit { get; set; }
		public Subapp StartupSubapp { get; set; }

		/// <summary>
		/// All four enable flags are read with true as their fallback value and are saved in the
		/// Projectdata section.
		/// </summary>
		public bool EnableSubappEdit { get; set; }
		public bool EnableSubappRewind { get; set; }
		public bool EnableSubappProtocolViewer { get; set; }
		public bool EnableSubappReport { get; set; }

		public string EditStationName { get; set; }
		public string RewindStationName { get; set; }
		public string ProtocolViewerStationName { get; set; }
		public string ReportStationName { get; set; }

		/// <summary>
		/// Read with a fallback of 200. The former layout keeps it in the TC section under
		/// Auxiliaries; the current layout keeps it in PersonalWorkspace.
		/// </summary>
		public int DispUpdateInterval { get; set; }
		/// <summary>
		/// Read with a fallback of 0 from the same section as DispUpdateInterval, and saved next to
		/// it in PersonalWorkspace.
		/// </summary>
		public int MinRewindDistForUpdate { get; set; }
		public bool UseTouchpad { get; set; }

		/// <summary>
		/// The title bar shows the rewinder status while a reel is in rewind.
		/// </summary>
		public bool ShowRewinderStatus { get { return StateReelInRewind; } }

		/// <summary>
		/// Help is offered when a browser for it is configured.
		/// </summary>
		public bool IsHelpAvailable { get { return !string.IsNullOrEmpty(WebbrowserPath); } }

		/// <summary>
		/// True if there is a runable backup of the ordermaster from last edit
		/// </summary>
		public bool IsReelInterrupted { get; set; }

		/// <summary>
		/// Absolute path of runable backup order
		/// </summary>
		public string InterruptedOrderFilePath { get; set; }
		/// <summary>
		/// Together with IsReelInterrupted and InterruptedOrderFilePath, these identify the
		/// interrupted edit. All are stored in the ReelCutter section; the strings fall back to
		/// empty and the position falls back to -1.
		/// </summary>
		public string InterruptedOrderId { get; set; }
		public string InterruptedOrderNumber { get; set; }
		public string InterruptedSubreelId { get; set; }
		public int InterruptedReelPos { get; set; }

		/// <summary>
		/// Absolute path to webbrowser
		/// </summary>
		public string WebbrowserPath { get; set; }
		/// <summary>
		/// Read through the typeof-based enum overload with AfterLoad as fallback, and saved by its
		/// enum name in PersonalWorkspace.
		/// </summary>
		public ReelCutDlgShowMode HowToShowReelCutDlg { get; set; }
		public bool ShowCustomerReport { get; set; }
		/// <summary>
		/// EnableSrbInterface and EnableSwitchToApp are stored in Projectdata, while the window
		/// title, process name and arguments strings that follow are stored in PersonalWorkspace.
		/// </summary>
		public bool EnableSrbInterface { get; set; }
		public bool EnableSwitchToApp { get; set; }
		public string SwitchAppWindowTitle { get; set; }
		public string SwitchAppProcName { get; set; }
		public string SwitchProcArguments { get; set; }
		/// <summary>
		/// Maps a defect class name to its level thresholds in document order. On save the class
		/// name becomes an XML element name, so it has to be a valid XML name; otherwise creating
		/// the XName throws and the whole save returns false.
		/// </summary>
		public Dictionary<string, double[]> DefectClassMagnitudeThresholds { get; set; }
		public Dictionary<string, double[]> DefectClassValueThresholds { get; set; }
		/// <summary>
		/// Read with Magnitude as fallback and stored in MeasSettings, next to the
		/// DefectClassThresholds element that holds both threshold dictionaries.
		/// </summary>
		public DefectLevelClassData.ThresholdMode DefectLevelThresholdMode { get; set; }

		/// <summary>
		/// Saved in PersonalWorkspace and read back with empty strings as fallback in both layouts.
		/// </summary>
		public string ReelFilterCategorie { get; set; }
		public string ReelFilterText { get; set; }

		/// <summary>
		/// Refresh time in ms for the reel selection
		/// </summary>
		public ushort ReelSummaryUpdateInterval { get; set; }

		/// <summary>
		/// Sets display mode for main window
		/// </summary>
		public WindowMode WindowMode { get; set; }
		/// <summary>
		/// Saved as four comma-separated integers, so fractional parts are truncated: Rect(10.6, 0,
		/// 1280.9, 1024) is written as 10,0,1280,1024. The read fallback is origin 0,0 with size
		/// 1280 by 1024.
		/// </summary>
		public Rect WindowRect { get; set; }

		public string DateFormat { get; set; }
		public string TimeFormat { get; set; }
		/// <summary>
		/// Stored in the Language section together with the date and time formats, and read with
		/// false as fallback.
		/// </summary>
		public bool IsUsesStatistics { get; set; }

		/// <summary>
		/// The serial settings fall back to 9600 baud, 8 data bits, no parity, one stop bit and no
		/// handshake. The enums are saved by name and read back through the typeof-based overload.
		/// </summary>
		public bool EnableBarcodeReader { get; set; }
		public string BarcodePortName { get; set; }
		public int BarcodeBaudRate { get; set; }
		public System.IO.Ports.Parity BarcodeParity { get; set; }
		public int BarcodeDataBits { get; set; }
		public System.IO.Ports.StopBits BarcodeStopBits { get; set; }
		public System.IO.Ports.Handshake BarcodeHandshake { get; set; }

		/// <summary>
		/// Gets config from :ConfigBase.XMLConfigFile
		/// </summary>
		/// <param name="rootElement">root element of configfile</param>
		/// <returns>true if successful</returns>
		public override bool GetConfigFromXElement(XElement rootElement, bool isFormerVersion) {
			// Starts as Successful. Only the former-layout branch checks it again after its reads.
			isLoaded = EConfigLoaded.Successful;
			try {
				// In the former layout, logging, program, language, user, window and threshold
				// values all hang off FormerSettings.
				if (isFormerVersion) {
					// Logging
					XElement formerElement = rootElement.Element(EXMLTextPositions.FormerSettings);
					// Logging is read and Log.Init is called before anything else, so the reads
					// that follow, and the error written by the catch, use the configured level
					// and path.
					Logging_Level = XMLElement(formerElement, EXMLTextPositions.LogLevel, (byte)Log.LogLevel.Info);
					Logging_Path = XMLElement(formerElement, EXMLTextPositions.LogPath, EXMLTextPositions.LogPathDef);
					// A relative log path is resolved against the config directory:
					// ConfigDirectory C:\Cfg with LogPath Logs gives C:\Cfg\Logs. A rooted path is
					// kept as it is.
					if (!Path.IsPathRooted(Logging_Path))
						Logging_Path = Path.Combine(ConfigDirectory, Logging_Path);
					// new TimeSpan(24, 0, 0, 0) is 24 days, not 24 hours, because this
					// four-argument constructor takes days first.
					Logging_TimeSpan = XMLElement(formerElement, EXMLTextPositions.LogTime, new TimeSpan(24, 0, 0, 0));
					Log.Init(Logging_Level, EXMLTextPositions.LogSystem, Logging_Path, Logging_TimeSpan);

					// Program
					ProductName = XMLElement(formerElement, EXMLTextPositions.ProductName, EXMLTextPositions.ProductNameDef);

					// Startup
					StartupSubapp = (Subapp)XMLElement(typeof(Subapp), formerElement, EXMLTextPositions.StartupSubapp, Subapp.Undefined);
					EnableSubappEdit = XMLElement(formerElement, EXMLTextPositions.EnableSubappEdit, true);
					EnableSubappRewind = XMLElement(formerElement, EXMLTextPositions.EnableSubappRewind, true);
					EnableSubappProtocolViewer = XMLElement(formerElement, EXMLTextPositions.EnableSubappProtocolViewer, true);
					EnableSubappReport = XMLElement(formerElement, EXMLTextPositions.EnableSubappReport, true);
					EditStationName = XMLElement(formerElement, EXMLTextPositions.EditStationName, EXMLTextPositions.EditStationNameDef);
					RewindStationName = XMLElement(formerElement, EXMLTextPositions.RewindStationName, EXMLTextPositions.RewindStationNameDef);
					ProtocolViewerStationName = XMLElement(formerElement, EXMLTextPositions.ProtocolViewerStationName, EXMLTextPositions.ProtocolViewerStationNameDef);
					ReportStationName = XMLElement(formerElement, EXMLTextPositions.ReportStationName, EXMLTextPositions.ReportStationNameDef);
					UseTouchpad = XMLElement(formerElement, EXMLTextPositions.UseTouchpad, false);
					ShowCustomerReport = XMLElement(formerElement, EXMLTextPositions.ShowCustomerReport, true);

					// Language
					LanguageKey = XMLElement(formerElement, EXMLTextPositions.LanguageKey, EXMLTextPositions.LanguageKeyDef);
					Unit = XMLElement(formerElement, EXMLTextPositions.Unit, EXMLTextPositions.UnitDef);
					DateFormat = XMLElement(formerElement, EXMLTextPositions.DateFormat, EXMLTextPositions.DateFormatDef);
					TimeFormat = XMLElement(formerElement, EXMLTextPositions.TimeFormat, EXMLTextPositions.TimeFormatDef);
					IsUsesStatistics = XMLElement(formerElement, EXMLTextPositions.Statistics, false);

					WebbrowserPath = XMLElement(formerElement, EXMLTextPositions.WebbrowserPath, EXMLTextPositions.WebbrowserPathDef);

					// User
					UserProfilesFile = XMLElement(formerElement, EXMLTextPositions.FormerProfilesFile, EXMLTextPositions.ProfilesFileDef);
					// The former layout uses the Former… tag names for the user files but the same
					// fallbacks as the current layout. Save writes these values under the current
					// names in the User section.
					UserConfigFile = XMLElement(formerElement, EXMLTextPositions.FormerUserConfigFile, EXMLTextPositions.UserConfigFileDef);
					UserArchiveFile = XMLElement(formerElement, EXMLTextPositions.FormerUserArchiveFile, EXMLTextPositions.UserArchiveFileDef);

					EnableSrbInterface = XMLElement(formerElement, EXMLTextPositions.EnableSrbInterface, false);
					EnableSwitchToApp = XMLElement(formerElement, EXMLTextPositions.EnableSwitchToApp, false);
					SwitchAppWindowTitle = XMLElement(formerElement, EXMLTextPositions.SwitchAppWindowTitle, EXMLTextPositions.SwitchAppWindowTitleDef);
					SwitchAppProcName = XMLElement(formerElement, EXMLTextPositions.SwitchAppProcName, string.Empty);
					SwitchProcArguments = XMLElement(formerElement, EXMLTextPositions.SwitchProcArguments, string.Empty);

					ReelFilterCategorie = XMLElement(formerElement, EXMLTextPositions.ReelFilterCategorie, string.Empty);
					ReelFilterText = XMLElement(formerElement, EXMLTextPositions.ReelFilterText, string.Empty);
					// The property is a ushort, so the interval can be at most 65535 ms; 5000 ms
					// is the fallback.
					ReelSummaryUpdateInterval = UInt16XMLElement(formerElement, EXMLTextPositions.ReelSummaryUpdateInterval, 5000);

					WindowMode = (WindowMode)XMLElement(typeof(WindowMode), formerElement, EXMLTextPositions.WindowMode, WindowMode.Maximized);
					WindowRect = XMLElement(formerElement, EXMLTextPositions.WindowRect, new Rect(0, 0, 1280, 1024));

					// Mes Settings
					DefectLevelThresholdMode = (DefectLevelClassData.ThresholdMode)XMLElement(typeof(DefectLevelClassData.ThresholdMode), formerElement, EXMLTextPositions.DefectLevelThresholdMode, DefectLevelClassData.ThresholdMode.Magnitude);
					// Thresholds come from the MeasSettings child of FormerSettings here, whereas
					// the current layout reads the MeasSettings child of the root.
					DefectClassThresholdsFromXMLElement(formerElement, EXMLTextPositions.MeasSettings);

					// Auxiliaries
					XElement auxElement = rootElement.Element(EXMLTextPositions.Auxiliaries);

					// TC
					XElement tcElement = auxElement.Element(EXMLTextPositions.TCSection);
					// If the root has no Auxiliaries element, auxElement is null and the Element
					// call on it throws. The catch then logs the error and the load returns false.
					DispUpdateInterval = XMLElement(tcElement, EXMLTextPositions.DispUpdateInterval, 200);
					MinRewindDistForUpdate = XMLElement(tcElement, EXMLTextPositions.MinRewindDistForUpdate, 0);
					HowToShowReelCutDlg = (ReelCutDlgShowMode)XMLElement(typeof(ReelCutDlgShowMode), tcElement, EXMLTextPositions.HowToShowReelCutDlg, ReelCutDlgShowMode.AfterLoad);

					// ReelCutter
					XElement reelCutterElement = auxElement.Element(EXMLTextPositions.ReelCutterSection);
					// The reel-cutter values also sit under Auxiliaries in the former layout; the
					// position falls back to -1 and the strings to empty.
					IsReelInterrupted = XMLElement(reelCutterElement, EXMLTextPositions.IsReelInterrupted, false);
					InterruptedOrderFilePath = XMLElement(reelCutterElement, EXMLTextPositions.InterruptedOrderFilePath, string.Empty);
					InterruptedOrderId = XMLElement(reelCutterElement, EXMLTextPositions.InterruptedOrderId, string.Empty);
					InterruptedOrderNumber = XMLElement(reelCutterElement, EXMLTextPositions.InterruptedOrderNumber, string.Empty);
					InterruptedSubreelId = XMLElement(reelCutterElement, EXMLTextPositions.InterruptedSubreelId, string.Empty);
					InterruptedReelPos = XMLElement(reelCutterElement, EXMLTextPositions.InterruptedReelPos, -1);

					// Barcode Reader
					XElement reelBarcodeElement = formerElement.Element(EXMLTextPositions.BarcodeReader);
					// Unlike the TC and reel-cutter values, the barcode settings are a child of
					// FormerSettings, not of Auxiliaries.
					EnableBarcodeReader = XMLElement(reelBarcodeElement, EXMLTextPositions.EnableBarcodeReader, false);
					BarcodePortName = XMLElement(reelBarcodeElement, EXMLTextPositions.BarcodePortName, EXMLTextPositions.BarcodePortNameDef);
					BarcodeBaudRate = XMLElement(reelBarcodeElement, EXMLTextPositions.BarcodeBaudRate, 9600);
					BarcodeParity = (System.IO.Ports.Parity)XMLElement(typeof(System.IO.Ports.Parity), reelBarcodeElement, EXMLTextPositions.BarcodeParity, System.IO.Ports.Parity.None);
					BarcodeDataBits = XMLElement(reelBarcodeElement, EXMLTextPositions.BarcodeDataBits, 8);
					BarcodeStopBits = (System.IO.Ports.StopBits)XMLElement(typeof(System.IO.Ports.StopBits), reelBarcodeElement, EXMLTextPositions.BarcodeStopBits, System.IO.Ports.StopBits.One);
					BarcodeHandshake = (System.IO.Ports.Handshake)XMLElement(typeof(System.IO.Ports.Handshake), reelBarcodeElement, EXMLTextPositions.BarcodeHandshake, System.IO.Ports.Handshake.None);

					// Logs an error when isLoaded no longer equals Successful after the reads
					// above, and the method still returns true afterwards. The current-layout
					// branch has no such check.
					if (isLoaded != EConfigLoaded.Successful)
						Log.Save(Log.LogType.Dfct, Log.LogLevel.Error, EXMLTextPositions.LogSystem, string.Format("Error while loading config '{0}'", ConfigDirectory), "");
				} else {

					// Logging
					XElement loggingElement = rootElement.Element(EXMLTextPositions.Logging);
					// In the current layout, logging again comes first so that Log.Init runs
					// before the other sections are read. The relative-path handling and the
					// 24-day fallback work as in the former branch.
					Logging_Level = XMLElement(loggingElement, EXMLTextPositions.LogLevel, (byte)Log.LogLevel.Info);
					Logging_Path = XMLElement(loggingElement, EXMLTextPositions.LogPath, EXMLTextPositions.LogPathDef);
					if (!Path.IsPathRooted(Logging_Path))
						Logging_Path = Path.Combine(ConfigDirectory, Logging_Path);
					Logging_TimeSpan = XMLElement(loggingElement, EXMLTextPositions.LogTime, new TimeSpan(24, 0, 0, 0));
					Log.Init(Logging_Level, EXMLTextPositions.LogSystem, Logging_Path, Logging_TimeSpan);

					// User
					XElement UserElement = rootElement.Element(EXMLTextPositions.User);
					// The user file names come from the User section under their current tag
					// names, matching what SaveConfigToFile writes.
					UserProfilesFile = XMLElement(UserElement, EXMLTextPositions.ProfilesFile, EXMLTextPositions.ProfilesFileDef);
					UserConfigFile = XMLElement(UserElement, EXMLTextPositions.UserConfigFile, EXMLTextPositions.UserConfigFileDef);
					UserArchiveFile = XMLElement(UserElement, EXMLTextPositions.UserArchiveFile, EXMLTextPositions.UserArchiveFileDef);

					// Program
					XElement programmElement = rootElement.Element(EXMLTextPositions.Projectdata);
					// Program and startup settings share the Projectdata section, which also holds
					// the SRB and switch-to-app enable flags read a few lines below.
					ProductName = XMLElement(programmElement, EXMLTextPositions.ProductName, EXMLTextPositions.ProductNameDef);

					// Startup
					StartupSubapp = (Subapp)XMLElement(typeof(Subapp), programmElement, EXMLTextPositions.StartupSubapp, Subapp.Undefined);
					EnableSubappEdit = XMLElement(programmElement, EXMLTextPositions.EnableSubappEdit, true);
					EnableSubappRewind = XMLElement(programmElement, EXMLTextPositions.EnableSubappRewind, true);
					EnableSubappProtocolViewer = XMLElement(programmElement, EXMLTextPositions.EnableSubappProtocolViewer, true);
					EnableSubappReport = XMLElement(programmElement, EXMLTextPositions.EnableSubappReport, true);
					EditStationName = XMLElement(programmElement, EXMLTextPositions.EditStationName, EXMLTextPositions.EditStationNameDef);
					RewindStationName = XMLElement(programmElement, EXMLTextPositions.RewindStationName, EXMLTextPositions.RewindStationNameDef);
					ProtocolViewerStationName = XMLElement(programmElement, EXMLTextPositions.ProtocolViewerStationName, EXMLTextPositions.ProtocolViewerStationNameDef);
					ReportStationName = XMLElement(programmElement, EXMLTextPositions.ReportStationName, EXMLTextPositions.ReportStationNameDef);
					ShowCustomerReport = XMLElement(programmElement, EXMLTextPositions.ShowCustomerReport, true);
					EnableSrbInterface = XMLElement(programmElement, EXMLTextPositions.EnableSrbInterface, false);
					EnableSwitchToApp = XMLElement(programmElement, EXMLTextPositions.EnableSwitchToApp, false);

					// Language
					XElement langElement = rootElement.Element(EXMLTextPositions.Language);
					// Save writes the same five values back under Language, so this section
					// round-trips unchanged.
					LanguageKey = XMLElement(langElement, EXMLTextPositions.LanguageKey, EXMLTextPositions.LanguageKeyDef);
					Unit = XMLElement(langElement, EXMLTextPositions.Unit, EXMLTextPositions.UnitDef);
					DateFormat = XMLElement(langElement, EXMLTextPositions.DateFormat, EXMLTextPositions.DateFormatDef);
					TimeFormat = XMLElement(langElement, EXMLTextPositions.TimeFormat, EXMLTextPositions.TimeFormatDef);
					IsUsesStatistics = XMLElement(langElement, EXMLTextPositions.Statistics, false);

					// Barcode Reader
					XElement barcodeElement = rootElement.Element(EXMLTextPositions.BarcodeReader);
					// Here the barcode section is a child of the root, while the former layout
					// nests it in FormerSettings.
					EnableBarcodeReader = XMLElement(barcodeElement, EXMLTextPositions.EnableBarcodeReader, false);
					BarcodePortName = XMLElement(barcodeElement, EXMLTextPositions.BarcodePortName, EXMLTextPositions.BarcodePortNameDef);
					BarcodeBaudRate = XMLElement(barcodeElement, EXMLTextPositions.BarcodeBaudRate, 9600);
					BarcodeParity = (System.IO.Ports.Parity)XMLElement(typeof(System.IO.Ports.Parity), barcodeElement, EXMLTextPositions.BarcodeParity, System.IO.Ports.Parity.None);
					BarcodeDataBits = XMLElement(barcodeElement, EXMLTextPositions.BarcodeDataBits, 8);
					BarcodeStopBits = (System.IO.Ports.StopBits)XMLElement(typeof(System.IO.Ports.StopBits), barcodeElement, EXMLTextPositions.BarcodeStopBits, System.IO.Ports.StopBits.One);
					BarcodeHandshake = (System.IO.Ports.Handshake)XMLElement(typeof(System.IO.Ports.Handshake), barcodeElement, EXMLTextPositions.BarcodeHandshake, System.IO.Ports.Handshake.None);

					// Auxiliaries ReelCutter
					XElement reelCutterElement = rootElement.Element(EXMLTextPositions.ReelCutterSection);
					// The ReelCutter section is at root level here, not under Auxiliaries as in
					// the former layout.
					IsReelInterrupted = XMLElement(reelCutterElement, EXMLTextPositions.IsReelInterrupted, false);
					InterruptedOrderFilePath = XMLElement(reelCutterElement, EXMLTextPositions.InterruptedOrderFilePath, string.Empty);
					InterruptedOrderId = XMLElement(reelCutterElement, EXMLTextPositions.InterruptedOrderId, string.Empty);
					InterruptedOrderNumber = XMLElement(reelCutterElement, EXMLTextPositions.InterruptedOrderNumber, string.Empty);
					InterruptedSubreelId = XMLElement(reelCutterElement, EXMLTextPositions.InterruptedSubreelId, string.Empty);
					InterruptedReelPos = XMLElement(reelCutterElement, EXMLTextPositions.InterruptedReelPos, -1);

					// Mes Settings
					XElement measSettingsElement = rootElement.Element(EXMLTextPositions.MeasSettings);
					// The threshold mode is read from MeasSettings directly.
					// DefectClassThresholdsFromXMLElement is given the root instead and looks up
					// MeasSettings itself, then its DefectClassThresholds child.
					DefectLevelThresholdMode = (DefectLevelClassData.ThresholdMode)XMLElement(typeof(DefectLevelClassData.ThresholdMode), measSettingsElement, EXMLTextPositions.DefectLevelThresholdMode, DefectLevelClassData.ThresholdMode.Magnitude);
					DefectClassThresholdsFromXMLElement(rootElement, EXMLTextPositions.MeasSettings);

					// Personal Workspace
					XElement personalWorkspaceElement = rootElement.Element(EXMLTextPositions.PersonalWorkspace);
					// PersonalWorkspace gathers the touchpad, browser, switch-app, window, filter
					// and update settings. It also holds the TC display values and the reel-cut
					// dialog mode that the former layout kept under Auxiliaries.
					UseTouchpad = XMLElement(personalWorkspaceElement, EXMLTextPositions.UseTouchpad, false);
					WebbrowserPath = XMLElement(personalWorkspaceElement, EXMLTextPositions.WebbrowserPath, EXMLTextPositions.WebbrowserPathDef);
					SwitchAppWindowTitle = XMLElement(personalWorkspaceElement, EXMLTextPositions.SwitchAppWindowTitle, EXMLTextPositions.SwitchAppWindowTitleDef);
					SwitchAppProcName = XMLElement(personalWorkspaceElement, EXMLTextPositions.SwitchAppProcName, string.Empty);
					SwitchProcArguments = XMLElement(personalWorkspaceElement, EXMLTextPositions.SwitchProcArguments, string.Empty);
					WindowMode = (WindowMode)XMLElement(typeof(WindowMode), personalWorkspaceElement, EXMLTextPositions.WindowMode, WindowMode.Maximized);
					WindowRect = XMLElement(personalWorkspaceElement, EXMLTextPositions.WindowRect, new Rect(0, 0, 1280, 1024));
					ReelFilterCategorie = XMLElement(personalWorkspaceElement, EXMLTextPositions.ReelFilterCategorie, string.Empty);
					ReelFilterText = XMLElement(personalWorkspaceElement, EXMLTextPositions.ReelFilterText, string.Empty);
					ReelSummaryUpdateInterval = UInt16XMLElement(personalWorkspaceElement, EXMLTextPositions.ReelSummaryUpdateInterval, 5000);
					DispUpdateInterval = XMLElement(personalWorkspaceElement, EXMLTextPositions.DispUpdateInterval, 200);
					MinRewindDistForUpdate = XMLElement(personalWorkspaceElement, EXMLTextPositions.MinRewindDistForUpdate, 0);
					HowToShowReelCutDlg = (ReelCutDlgShowMode)XMLElement(typeof(ReelCutDlgShowMode), personalWorkspaceElement, EXMLTextPositions.HowToShowReelCutDlg, ReelCutDlgShowMode.AfterLoad);
				}
			} catch (Exception e) {
				// Any exception from the reads is logged with its full exception text and turns
				// into a false result. Properties already assigned before the failure keep their
				// new values.
				Log.Save(Log.LogType.Dfct, Log.LogLevel.Error, EXMLTextPositions.LogSystem, string.Format("Error while loading config '{0}'", ConfigDirectory), e.ToString());
				return false;
			}
			return true;
		}


		/// <summary>
		/// Passes false, so the current file is overwritten without first copying it to a backup.
		/// </summary>
		public bool SaveConfigToFile() {
			// the service window saves changed user settings, so no backup is made
			return SaveConfigToFile(false);
		}

		/// <summary>
		/// Save information which are contained in a configuration to :ConfigBase.XMLConfigFile
		/// </summary>
		/// <param name="backUpConfig">
		/// true, if the old configfile is to be backed up
		/// If user settings are changed it is false
		/// </param>
		/// <returns>true if successful</returns>
		public override bool SaveConfigToFile(bool backUpConfig) {
			try {
				//Root
				XDocument doc = new XDocument();
				// The root is always named ConfigurationData and only current-layout sections are
				// written, with no FormerSettings element, so reading the file back needs the
				// current-layout branch.
				XElement rootElement = new XElement("ConfigurationData");

				// Logging
				XElement loggingElement = new XElement(EXMLTextPositions.Logging);
				// XElement converts the content: the byte level becomes a number, booleans become
				// true or false, and enums become their names. The log span is converted
				// explicitly, so 24 days is written as 24.00:00:00.
				loggingElement.Add(new XElement(EXMLTextPositions.LogLevel, Logging_Level));
				// The saved path is the one resolved at load. A relative LogPath such as Logs
				// therefore comes back as an absolute path, for example C:\Cfg\Logs.
				loggingElement.Add(new XElement(EXMLTextPositions.LogPath, Logging_Path));
				loggingElement.Add(new XElement(EXMLTextPositions.LogTime, Logging_TimeSpan.ToString()));
				rootElement.Add(loggingElement);

				// User
				XElement userElement = new XElement(EXMLTextPositions.User);
				userElement.Add(new XElement(EXMLTextPositions.ProfilesFile, UserProfilesFile));
				userElement.Add(new XElement(EXMLTextPositions.UserConfigFile, UserConfigFile));
				userElement.Add(new XElement(EXMLTextPositions.UserArchiveFile, UserArchiveFile));
				rootElement.Add(userElement);

				//Projectdata
				XElement projectElement = new XElement(EXMLTextPositions.Projectdata);
				projectElement.Add(new XElement(EXMLTextPositions.ProductName, ProductName));
				projectElement.Add(new XElement(EXMLTextPositions.StartupSubapp, StartupSubapp));
				projectElement.Add(new XElement(EXMLTextPositions.EnableSubappEdit, EnableSubappEdit));
				projectElement.Add(new XElement(EXMLTextPositions.EnableSubappRewind, EnableSubappRewind));
				projectElement.Add(new XElement(EXMLTextPositions.EnableSubappProtocolViewer, EnableSubappProtocolViewer));
				projectElement.Add(new XElement(EXMLTextPositions.EnableSubappReport, EnableSubappReport));
				projectElement.Add(new XElement(EXMLTextPositions.EditStationName, EditStationName));
				projectElement.Add(new XElement(EXMLTextPositions.RewindStationName, RewindStationName));
				projectElement.Add(new XElement(EXMLTextPositions.ProtocolViewerStationName, ProtocolViewerStationName));
				projectElement.Add(new XElement(EXMLTextPositions.ReportStationName, ReportStationName));
				// The SRB and switch-to-app flags go into Projectdata, which is where the
				// current-layout load looks for them.
				projectElement.Add(new XElement(EXMLTextPositions.EnableSrbInterface, EnableSrbInterface));
				projectElement.Add(new XElement(EXMLTextPositions.EnableSwitchToApp, EnableSwitchToApp));
				projectElement.Add(new XElement(EXMLTextPositions.ShowCustomerReport, ShowCustomerReport));
				rootElement.Add(projectElement);

				//Language
				XElement languageElement = new XElement(EXMLTextPositions.Language);
				languageElement.Add(new XElement(EXMLTextPositions.LanguageKey, LanguageKey));
				languageElement.Add(new XElement(EXMLTextPositions.Unit, Unit));
				languageElement.Add(new XElement(EXMLTextPositions.DateFormat, DateFormat));
				languageElement.Add(new XElement(EXMLTextPositions.TimeFormat, TimeFormat));
				languageElement.Add(new XElement(EXMLTextPositions.Statistics, IsUsesStatistics));
				rootElement.Add(languageElement);

				//Barcode
				XElement barcodeElement = new XElement(EXMLTextPositions.BarcodeReader);
				barcodeElement.Add(new XElement(EXMLTextPositions.EnableBarcodeReader, EnableBarcodeReader));
				barcodeElement.Add(new XElement(EXMLTextPositions.BarcodePortName, BarcodePortName));
				// Baud rate and data bits are written as numbers, and parity, stop bits and
				// handshake by their enum names, matching the typeof-based enum reads at load.
				barcodeElement.Add(new XElement(EXMLTextPositions.BarcodeBaudRate, BarcodeBaudRate));
				barcodeElement.Add(new XElement(EXMLTextPositions.BarcodeParity, BarcodeParity));
				barcodeElement.Add(new XElement(EXMLTextPositions.BarcodeDataBits, BarcodeDataBits));
				barcodeElement.Add(new XElement(EXMLTextPositions.BarcodeStopBits, BarcodeStopBits));
				barcodeElement.Add(new XElement(EXMLTextPositions.BarcodeHandshake, BarcodeHandshake));
				rootElement.Add(barcodeElement);

				// Reel Cutter
				XElement reelElement = new XElement(EXMLTextPositions.ReelCutterSection);
				// Reel-cutter state is written at root level, so a file loaded in the former
				// layout moves it out of Auxiliaries on its first save.
				reelElement.Add(new XElement(EXMLTextPositions.IsReelInterrupted, IsReelInterrupted));
				reelElement.Add(new XElement(EXMLTextPositions.InterruptedOrderFilePath, InterruptedOrderFilePath));
				reelElement.Add(new XElement(EXMLTextPositions.InterruptedOrderId, InterruptedOrderId));
				reelElement.Add(new XElement(EXMLTextPositions.InterruptedOrderNumber, InterruptedOrderNumber));
				reelElement.Add(new XElement(EXMLTextPositions.InterruptedSubreelId, InterruptedSubreelId));
				reelElement.Add(new XElement(EXMLTextPositions.InterruptedReelPos, InterruptedReelPos));
				rootElement.Add(reelElement);

				// MeasSettings holds the threshold mode and a single DefectClassThresholds element
				// with one child per defect class.
				XElement measSettingsElement = new XElement(EXMLTextPositions.MeasSettings);
				measSettingsElement.Add(new XElement(EXMLTextPositions.DefectLevelThresholdMode, DefectLevelThresholdMode));
				XElement defectClassThresholds = new XElement(EXMLTextPositions.DefectClassThresholds);
				// For each magnitude class, an element named after the key gets a Magnitude child
				// with one element per level, named by formatting PartialLevelTag with the index
				// 0, 1, 2 and so on. Keys and values are paired through ElementAt(i), which
				// matches because a Dictionary enumerates Keys and Values in the same order.
				if (DefectClassMagnitudeThresholds != null) {
					for (int i = 0; i < DefectClassMagnitudeThresholds.Count; i++) {
						defectClassThresholds.Add(new XElement(DefectClassMagnitudeThresholds.Keys.ElementAt(i)));
						defectClassThresholds.Element(DefectClassMagnitudeThresholds.Keys.ElementAt(i)).Add(new XElement(EXMLTextPositions.Magnitude));
						// XElement writes each double in XML number format, independent of the
						// current culture, which the invariant-culture parse on load reads back.
						for (int j = 0; j < DefectClassMagnitudeThresholds.Values.ElementAt(i).Length; j++) {
							XElement magnitudeElement = defectClassThresholds.Element(DefectClassMagnitudeThresholds.Keys.ElementAt(i)).Element(EXMLTextPositions.Magnitude);
							if(magnitudeElement != null) {
                                magnitudeElement.Add(new XElement(string.Format(EXMLTextPositions.PartialLevelTag, j), DefectClassMagnitudeThresholds.Values.ElementAt(i)[j]));
                            }
						}
					}
				}
				// Value thresholds reuse the class element created for magnitudes when one exists.
				// A class present in both dictionaries therefore ends up as one element holding
				// both a Magnitude and a Value child; otherwise a new class element is added.
				if (DefectClassValueThresholds != null) {
					for (int i = 0; i < DefectClassValueThresholds.Count; i++) {
						if (defectClassThresholds.Element(DefectClassValueThresholds.Keys.ElementAt(i)) == null) {
							defectClassThresholds.Add(new XElement(DefectClassValueThresholds.Keys.ElementAt(i)));
						}
						defectClassThresholds.Element(DefectClassValueThresholds.Keys.ElementAt(i)).Add(new XElement(EXMLTextPositions.Value));
						for (int j = 0; j < DefectClassValueThresholds.Values.ElementAt(i).Length; j++) {
							XElement valueElement = defectClassThresholds.Element(DefectClassValueThresholds.Keys.ElementAt(i)).Element(EXMLTextPositions.Value);
							if(valueElement != null) {
                                valueElement.Add(new XElement(string.Format(EXMLTextPositions.PartialLevelTag, j), DefectClassValueThresholds.Values.ElementAt(i)[j]));
                            }
						}
					}
				}
				// The DefectClassThresholds element is added even when both dictionaries are null.
				// It is then empty, and loading it yields two empty dictionaries.
				measSettingsElement.Add(defectClassThresholds);
				rootElement.Add(measSettingsElement);

				XElement personalWorkspaceElement = new XElement(EXMLTextPositions.PersonalWorkspace);
				// PersonalWorkspace also receives the TC display values and the reel-cut dialog
				// mode, the same place the current-layout load reads them from.
				personalWorkspaceElement.Add(new XElement(EXMLTextPositions.UseTouchpad, UseTouchpad));
				personalWorkspaceElement.Add(new XElement(EXMLTextPositions.WebbrowserPath, WebbrowserPath));
				personalWorkspaceElement.Add(new XElement(EXMLTextPositions.SwitchAppWindowTitle, SwitchAppWindowTitle));
				personalWorkspaceElement.Add(new XElement(EXMLTextPositions.SwitchAppProcName, SwitchAppProcName));
				personalWorkspaceElement.Add(new XElement(EXMLTextPositions.SwitchProcArguments, SwitchProcArguments));
				personalWorkspaceElement.Add(new XElement(EXMLTextPositions.WindowMode, WindowMode));
				// The rectangle is flattened to integers here; a fractional position or size does
				// not survive the round trip.
				personalWorkspaceElement.Add(new XElement(EXMLTextPositions.WindowRect, string.Format("{0},{1},{2},{3}",
					(int)WindowRect.X, (int)WindowRect.Y, (int)WindowRect.Width, (int)WindowRect.Height)));
				personalWorkspaceElement.Add(new XElement(EXMLTextPositions.ReelFilterCategorie, ReelFilterCategorie));
				personalWorkspaceElement.Add(new XElement(EXMLTextPositions.ReelFilterText, ReelFilterText));
				personalWorkspaceElement.Add(new XElement(EXMLTextPositions.ReelSummaryUpdateInterval, ReelSummaryUpdateInterval));
				personalWorkspaceElement.Add(new XElement(EXMLTextPositions.DispUpdateInterval, DispUpdateInterval));
				personalWorkspaceElement.Add(new XElement(EXMLTextPositions.MinRewindDistForUpdate, MinRewindDistForUpdate));
				personalWorkspaceElement.Add(new XElement(EXMLTextPositions.HowToShowReelCutDlg, HowToShowReelCutDlg));
				rootElement.Add(personalWorkspaceElement);

				//Dokument
				doc.Add(rootElement);

				// Only the exact empty string takes the refusal branch, which logs an error and
				// returns false.
				if (ConfigFilePath != "") {
					// A backup is made only when one is requested and a file already exists. Its
					// name is ConfigFileBackupName formatted with the full config path, and the
					// copy overwrites any earlier backup of that name.
					if (File.Exists(ConfigFilePath) & backUpConfig) {
						File.Copy(ConfigFilePath, string.Format(EXMLTextPositions.ConfigFileBackupName, ConfigFilePath), true);
					}
					// If writing fails here, the backup copy from the step above has already been
					// made.
					doc.Save(ConfigFilePath);
				} else {
					Log.Save(Log.LogType.Dfct, Log.LogLevel.Error, EXMLTextPositions.LogSystem, string.Format("No path configured to save config '{0}{1}'", ConfigDirectory, ConfigFile), "");
					return false;
				}
			} catch (Exception e) {
				// Any failure while building or writing, including an invalid defect class name or
				// an I/O error on copy or save, is logged with its exception text and gives false.
				Log.Save(Log.LogType.Dfct, Log.LogLevel.Error, EXMLTextPositions.LogSystem, string.Format("No path configured to save config '{0}{1}'", ConfigDirectory, ConfigFile), e.ToString());
				return false;
			}
			// Success is logged at Info level only after the document has been written.
			Log.Save(Log.LogType.Dfct, Log.LogLevel.Info, EXMLTextPositions.LogSystem, string.Format("Saved configurationfile: '{0}{1}'", ConfigDirectory, ConfigFile), "");
			return true;
		}

        /// <summary>
        /// Rebuilds both threshold dictionaries from the DefectClassThresholds child of aElement's
        /// XMLNode child. Each class element gives one entry in each dictionary, with an empty
        /// array when its Magnitude or Value child is missing. Levels are taken in document order,
        /// and their tag names are ignored.
        /// </summary>
        private void DefectClassThresholdsFromXMLElement(XElement aElement, string XMLNode) {
            // Any exception, such as an unparseable number or a repeated class name, is caught and
            // ignored, so the caller's load continues with whatever entries were built before it.
            try {
                XElement defectClassThresholds = aElement.Element(XMLNode);
                // If the named section or its DefectClassThresholds child is absent, neither
                // dictionary is replaced; both keep their earlier values, which are null on a
                // fresh object.
                if (defectClassThresholds != null) {
                    XElement magnitudeClasses = defectClassThresholds.Element(EXMLTextPositions.DefectClassThresholds);
                    if (magnitudeClasses != null) {
                        // Example: a class element Hole with a Magnitude child holding levels 0.5
                        // and 2 and no Value child yields Hole → [0.5, 2] here and Hole → [] in
                        // the value dictionary.
                        DefectClassMagnitudeThresholds = new Dictionary<string, double[]>();
                        foreach (var defectClass in magnitudeClasses.Elements()) {
                            List<double> defectLevels = new List<double>();
                            var magnitudeDefectLevels = defectClass.Element(EXMLTextPositions.Magnitude);
                            if (magnitudeDefectLevels != null) {
                                for (int i = 0; i < magnitudeDefectLevels.Elements().Count(); i++) {
                                    // Parsing uses the invariant culture, so a decimal point is
                                    // expected as the separator regardless of the machine's
                                    // locale.
                                    defectLevels.Add(double.Parse(magnitudeDefectLevels.Elements().ElementAt(i).Value, System.Globalization.CultureInfo.InvariantCulture.NumberFormat));
                                }
                            }
                            // The class name is the element's local name. A repeated class element
                            // makes Add throw, which the empty catch absorbs, leaving only the
                            // entries added before it.
                            DefectClassMagnitudeThresholds.Add(defectClass.Name.LocalName, defectLevels.ToArray());
                        }

                        DefectClassValueThresholds = new Dictionary<string, double[]>();

                        // The second pass walks the same class elements, so after a complete parse
                        // both dictionaries have the same keys in the same order.
                        foreach (var defectClass in magnitudeClasses.Elements()) {
                            List<double> defectLevels = new List<double>();
                            var valueDefectLevels = defectClass.Element(EXMLTextPositions.Value);
                            if (valueDefectLevels != null) {
                                for (int i = 0; i < valueDefectLevels.Elements().Count(); i++) {
                                    defectLevels.Add(double.Parse(valueDefectLevels.Elements().ElementAt(i).Value, System.Globalization.CultureInfo.InvariantCulture.NumberFormat));
                                }
                            }
                            // A class without a Value child still gets an entry here, holding an
                            // empty array.
                            DefectClassValueThresholds.Add(defectClass.Name.LocalName, defectLevels.ToArray());
                        }
                    }
                }
            } catch {
            }
        }

         #endregion Überschriebene Methoden
    }
}
