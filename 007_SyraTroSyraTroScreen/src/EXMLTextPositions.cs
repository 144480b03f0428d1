namespace SyraTro.SyraTroScreen {

	/// <summary>
	/// File name of the screen configuration, read from and written to its configuration folder.
	/// </summary>
	public static class Constances {
		public const string configFile = "SyraTroScreen.xml";
	}

	/// <summary>
	/// Element names of the screen configuration file, and the defaults and formats Configuration
	/// uses with them (the *Def values, PartialLevelTag, ConfigFileBackupName, LogSystem).
	/// </summary>
	public static class EXMLTextPositions {
		public const string Auxiliaries = "Auxiliaries";
		public const string BarcodeBaudRate = "BarcodeBaudRate";
		public const string BarcodeDataBits = "BarcodeDataBits";
		public const string BarcodeHandshake = "BarcodeHandshake";
		public const string BarcodeParity = "BarcodeParity";
		public const string BarcodePortName = "BarcodePortName";
		public const string BarcodePortNameDef = "COM1";
		public const string BarcodeReader = "BarcodeReader";
		public const string BarcodeStopBits = "BarcodeStopBits";
		public const string ConfigFileBackupName = "{0}.backup";
		public const string DateFormat = "DateFormat";
		public const string DateFormatDef = "dd.MM.yyyy";
		public const string DefectClassThresholds = "DefectClassThresholds";
		public const string DefectLevelThresholdMode = "DefectLevelThresholdMode";
		public const string DispUpdateInterval = "DispUpdateInterval";
		public const string EditStationName = "EditStationName";
		public const string EditStationNameDef = "Edit";
		public const string EnableBarcodeReader = "EnableBarcodeReader";
		public const string EnableSrbInterface = "EnableSrbInterface";
		public const string EnableSubappEdit = "EnableSubappEdit";
		public const string EnableSubappProtocolViewer = "EnableSubappProtocolViewer";
		public const string EnableSubappReport = "EnableSubappReport";
		public const string EnableSubappRewind = "EnableSubappRewind";
		public const string EnableSwitchToApp = "EnableSwitchToApp";
		public const string FormerProfilesFile = "FormerProfilesFile";
		public const string FormerSettings = "FormerSettings";
		public const string FormerUserArchiveFile = "FormerUserArchiveFile";
		public const string FormerUserConfigFile = "FormerUserConfigFile";
		public const string HowToShowReelCutDlg = "HowToShowReelCutDlg";
		public const string InterruptedOrderFilePath = "InterruptedOrderFilePath";
		public const string InterruptedOrderId = "InterruptedOrderId";
		public const string InterruptedOrderNumber = "InterruptedOrderNumber";
		public const string InterruptedReelPos = "InterruptedReelPos";
		public const string InterruptedSubreelId = "InterruptedSubreelId";
		public const string IsReelInterrupted = "IsReelInterrupted";
		public const string Language = "Language";
		public const string LanguageKey = "LanguageKey";
		public const string LanguageKeyDef = "en";
		public const string LogLevel = "LogLevel";
		public const string LogPath = "LogPath";
		public const string LogPathDef = "Logs";
		public const string LogSystem = "SyraTroScreen";
		public const string LogTime = "LogTime";
		public const string Logging = "Logging";
		public const string Magnitude = "Magnitude";
		public const string MeasSettings = "MeasSettings";
		public const string MinRewindDistForUpdate = "MinRewindDistForUpdate";
		public const string PartialLevelTag = "Level{0}";
		public const string PersonalWorkspace = "PersonalWorkspace";
		public const string ProductName = "ProductName";
		public const string ProductNameDef = "SyraTroScreen";
		public const string ProfilesFile = "ProfilesFile";
		public const string ProfilesFileDef = "UserProfiles.xml";
		public const string Projectdata = "Projectdata";
		public const string ProtocolViewerStationName = "ProtocolViewerStationName";
		public const string ProtocolViewerStationNameDef = "ProtocolViewer";
		public const string ReelCutterSection = "ReelCutterSection";
		public const string ReelFilterCategorie = "ReelFilterCategorie";
		public const string ReelFilterText = "ReelFilterText";
		public const string ReelSummaryUpdateInterval = "ReelSummaryUpdateInterval";
		public const string ReportStationName = "ReportStationName";
		public const string ReportStationNameDef = "Report";
		public const string RewindStationName = "RewindStationName";
		public const string RewindStationNameDef = "Rewind";
		public const string ShowCustomerReport = "ShowCustomerReport";
		public const string StartupSubapp = "StartupSubapp";
		public const string Statistics = "Statistics";
		public const string SwitchAppProcName = "SwitchAppProcName";
		public const string SwitchAppWindowTitle = "SwitchAppWindowTitle";
		public const string SwitchAppWindowTitleDef = "";
		public const string SwitchProcArguments = "SwitchProcArguments";
		public const string TCSection = "TCSection";
		public const string TimeFormat = "TimeFormat";
		public const string TimeFormatDef = "HH:mm:ss";
		public const string Unit = "Unit";
		public const string UnitDef = "m";
		public const string UseTouchpad = "UseTouchpad";
		public const string User = "User";
		public const string UserArchiveFile = "UserArchiveFile";
		public const string UserArchiveFileDef = "UsersArchiv.xml";
		public const string UserConfigFile = "UserConfigFile";
		public const string UserConfigFileDef = "Users.xml";
		public const string Value = "Value";
		public const string WebbrowserPath = "WebbrowserPath";
		public const string WebbrowserPathDef = "";
		public const string WindowMode = "WindowMode";
		public const string WindowRect = "WindowRect";
	}
}
