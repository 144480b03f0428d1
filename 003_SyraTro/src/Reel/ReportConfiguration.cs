/*
 * Loads and saves the report settings kept in Report.xml and exposes them as flat properties and
 * per-id accessors. GetConfigFromXElement accepts three layouts: a former one under
 * References/Report/GenReportData, a single IndividualReportContent block, and a list of
 * ContentDefinition elements keyed by an Id attribute; the first two store their one content
 * definition under the id "0". The parsed pieces live in shared fields: one files config, one
 * general format config, a dictionary of content definitions, the auto-printed id list and the
 * auto-generate sets, and every accessor reads or writes those same objects. SaveConfigToFile
 * writes the fields back in the list layout only, so a file loaded in either older layout takes
 * the new form on its next save. Accessors that check for null fall back to empty strings, false
 * or a fixed enum value until a load has filled the fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.IO;

using SyraTro.Logging;

namespace SyraTro.Reel
{
    /// <summary>
    /// Inherits ConfigDirectory, ConfigFilePath, isLoaded, the Logging_* settings and the
    /// XMLElement read helpers from Misc.ConfigurationBase, and overrides ConfigFile,
    /// GetConfigFromXElement and SaveConfigToFile to give the report file its name, its parsing and
    /// its output.
    /// </summary>
    public class ReportConfiguration : Misc.ConfigurationBase
    {
        #region Private Members
        /// <summary>
        /// Module tag passed to every Log.Save call in this class, so entries written while loading
        /// or saving the report settings carry the same source name.
        /// </summary>
        private const string m_sModuleName = "ReportConfiguration";
        /// <summary>
        /// Paths for FOP, the stylesheet, Java and the logos; null until a load finds the Files
        /// element, or GenReportData in the former layout, and while null the path properties
        /// return an empty string and ignore writes.
        /// </summary>
        private ReportFilesConfiguration filesConfig;
        /// <summary>
        /// Language, unit, date and time formats shared by every content definition;
        /// GetCurrContentConfig pairs this one object with whichever definition is requested.
        /// </summary>
        private GeneralReportContentConfiguration genContentConfig;
        /// <summary>
        /// Content definitions keyed by their Id attribute, or by "0" when the file holds a single
        /// definition. During loading, auto-print ids and auto-generate sets are kept only if their
        /// id is a key here, and the unkeyed properties act on this dictionary's first entry.
        /// </summary>
        private Dictionary<string, IndividualReportContentConfiguration> allIndivContentConfig;
        /// <summary>
        /// Ids of content definitions printed automatically. GetCurrContentConfig treats null as no
        /// auto-printing; SaveConfigToFile omits AllAutoPrintedIds when this is null but writes an
        /// empty element for an empty list.
        /// </summary>
        private List<string> autoPrintConfig;
        /// <summary>
        /// Auto-generate sets read from AllAutoGenerateSets; null after loading either older layout
        /// and when that element is absent.
        /// </summary>
        private List<ReportAutoGenerateConfiguration> autoGenerateConfig;
        #endregion

        #region Ctors.
        /// <summary>
        /// Only hands the directory to the base class; no field has an initialiser, so everything
        /// stays null until GetConfigFromXElement runs and the null-checking getters return their
        /// fallbacks.
        /// </summary>
        public ReportConfiguration(string configDir)
            : base(configDir) { }
        #endregion

        #region Public Properties
        /// <summary>
        /// Fixed file name of the report settings; SaveConfigToFile's log messages join it to
        /// ConfigDirectory when reporting where a save did not happen.
        /// </summary>
        public override string ConfigFile
        {
            get { return "Report.xml"; }
        }

        /// <summary>
        /// Returns the files object itself, which is null when no Files element was read, so a
        /// caller dereferencing it must check first.
        /// </summary>
        public ReportFilesConfiguration FilesConfig
        {
            get { return filesConfig; }
        }

        /// <summary>
        /// The setter replaces the list without checking its ContentConfigId values against the
        /// loaded definitions; SaveConfigToFile writes whatever list is held, and only the next
        /// load drops sets whose id is unknown, with a warning.
        /// </summary>
        public List<ReportAutoGenerateConfiguration> AutoGenerateConfig
        {
            get { return autoGenerateConfig; }
            set { autoGenerateConfig = value; }
        }

        /// <summary>
        /// As with AutoGenerateConfig, an assigned list is not validated here; ids that name no
        /// definition are filtered out only when the saved file is read again.
        /// </summary>
        public List<String> AutoPrintConfig
        {
            get { return autoPrintConfig; }
            set { autoPrintConfig = value; }
        }

        /// <summary>
        /// Forwards to the general format config. With no GenFormat element loaded, reads give an
        /// empty string and writes are discarded rather than creating a config; the load passes en
        /// as this value's default.
        /// </summary>
        public String ReportLanguageKey
        {
            get { return genContentConfig == null ? "" : genContentConfig.ReportLanguageKey; }
            set 
            {
                if (genContentConfig != null)
                    genContentConfig.ReportLanguageKey = value;
            }
        }

        /// <summary>
        /// Same forwarding as ReportLanguageKey; stored as Unit under GenFormat, with meter as the
        /// load default.
        /// </summary>
        public String ReportUnit
        {
            get { return genContentConfig == null ? "" : genContentConfig.ReportUnit; }
            set 
            {
                if (genContentConfig != null)
                    genContentConfig.ReportUnit = value; 
            }
        }

        /// <summary>
        /// Stored as DateFormat under GenFormat, with D as the load default; a write is lost while
        /// no general config exists.
        /// </summary>
        public String ReportDateFormat
        {
            get { return genContentConfig == null ? "" : genContentConfig.ReportDateFormat; }
            set 
            {
                if (genContentConfig != null)
                    genContentConfig.ReportDateFormat = value; 
            }
        }

        /// <summary>
        /// Stored as TimeFormat under GenFormat, with t as the load default.
        /// </summary>
        public String ReportTimeFormat
        {
            get { return genContentConfig == null ? "" : genContentConfig.ReportTimeFormat; }
            set 
            {
                if (genContentConfig != null)
                    genContentConfig.ReportTimeFormat = value; 
            }
        }

        /// <summary>
        /// Backed by VeltaTorLogoFileParameter. When the loaded Files element had a LogosPaths
        /// child, this and ReportCustomerLogoFile both came from that one value; after a save they
        /// are stored separately as VeltaTorLogoFilePath and CustomerLogoFilePath.
        /// </summary>
        public String ReportLogoFile
        {
            get { return filesConfig == null ? "" : filesConfig.VeltaTorLogoFileParameter; }
            set
            {
                if (filesConfig != null)
                    filesConfig.VeltaTorLogoFileParameter = value; 
            }
        }

        /// <summary>
        /// Backed by CustomerLogoFileParameter; returns an empty string and ignores writes while no
        /// files config is loaded.
        /// </summary>
        public String ReportCustomerLogoFile
        {
            get { return filesConfig == null ? "" : filesConfig.CustomerLogoFileParameter; }
            set
            {
                if (filesConfig != null)
                    filesConfig.CustomerLogoFileParameter = value; 
            }
        }

        /// <summary>
        /// Backed by FopDirectoryParameter and the FopDirectoryPath element; the load default is
        /// fop.
        /// </summary>
        public String ReportFopDirectory
        {
            get { return filesConfig == null ? "" : filesConfig.FopDirectoryParameter; }
            set
            {
                if (filesConfig != null)
                    filesConfig.FopDirectoryParameter = value; 
            }
        }

        /// <summary>
        /// Maps to FopConfigFileParameter, stored in the file as FopBarcodeConfigFilePath, so the
        /// property, the parameter and the element all carry different names.
        /// </summary>
        public String ReportBarcodeConfigFile
        {
            get { return filesConfig == null ? "" : filesConfig.FopConfigFileParameter; }
            set
            {
                if (filesConfig != null)
                    filesConfig.FopConfigFileParameter = value;
            }
        }

        /// <summary>
        /// Maps to StylesheetFileParameter and the XMLStylesheetFilePath element.
        /// </summary>
        public String ReportStylesheetFile
        {
            get { return filesConfig == null ? "" : filesConfig.StylesheetFileParameter; }
            set
            {
                if (filesConfig != null)
                    filesConfig.StylesheetFileParameter = value;
            }
        }

        /// <summary>
        /// Maps to JavaPathParameter and the JavaInstallationPath element; the load default is an
        /// empty string.
        /// </summary>
        public String JavaPath
        {
            get { return filesConfig == null ? "" : filesConfig.JavaPathParameter; }
            set
            {
                if (filesConfig != null)
                    filesConfig.JavaPathParameter = value;
            }
        }

        /// <summary>
        /// Copies the current keys into a new array, so a later reload that replaces the dictionary
        /// does not change an array already handed out. The order follows the dictionary's
        /// enumeration.
        /// </summary>
        public String[] IndivContentConfigIds
        {
            get { return allIndivContentConfig.Keys.ToArray(); }
        }

        /// <summary>
        /// Acts on the first entry the dictionary enumerates, which in both single-definition
        /// layouts is the one stored under "0"; with several ContentDefinition elements use
        /// GetReportPaperUnit with an id. Gives an empty string when there are no definitions,
        /// although a loaded definition without a PaperUnit element holds 1.
        /// </summary>
        public String ReportPaperUnit
        {
            get { 
                if (allIndivContentConfig == null || !allIndivContentConfig.Any()) 
                    return String.Empty; 
                else 
                    return allIndivContentConfig.First().Value.PaperUnit; 
            }
            set 
            {
                if (allIndivContentConfig != null && allIndivContentConfig.Any())
                    allIndivContentConfig.First().Value.PaperUnit = value;
            }
        }

        /// <summary>
        /// Per-id read: an id not in the dictionary yields an empty string, the same value the
        /// unkeyed property gives when there are no definitions.
        /// </summary>
        public String GetReportPaperUnit(String indivContentConfigId)
        {
            if (!allIndivContentConfig.ContainsKey(indivContentConfigId))
                return String.Empty;

            return allIndivContentConfig[indivContentConfigId].PaperUnit;
        }

        /// <summary>
        /// Per-id write; an unknown id is ignored without logging, so a mistyped id leaves every
        /// definition unchanged.
        /// </summary>
        public void SetReportPaperUnit(String indivContentConfigId, String value)
        {
            if (allIndivContentConfig.ContainsKey(indivContentConfigId))
                allIndivContentConfig[indivContentConfigId].PaperUnit = value;
        }

        /// <summary>
        /// First-entry width, empty when there are no definitions; a definition loaded without a
        /// PaperWidth element holds 210.
        /// </summary>
        public String ReportPaperWidth
        {
            get {
                if (allIndivContentConfig == null || !allIndivContentConfig.Any()) 
                    return String.Empty; 
                else 
                    return allIndivContentConfig.First().Value.PaperWidth; 
            }
            set 
            {
                if (allIndivContentConfig != null && allIndivContentConfig.Any())
                    allIndivContentConfig.First().Value.PaperWidth = value;
            }
        }

        /// <summary>
        /// Reads PaperWidth for one definition, or an empty string for an unknown id.
        /// </summary>
        public String GetReportPaperWidth(String indivContentConfigId)
        {
            if (!allIndivContentConfig.ContainsKey(indivContentConfigId))
                return String.Empty;

            return allIndivContentConfig[indivContentConfigId].PaperWidth;
        }

        /// <summary>
        /// A value set here is written to that definition's PaperWidth element on the next
        /// SaveConfigToFile.
        /// </summary>
        public void SetReportPaperWidth(String indivContentConfigId, String value)
        {
            if (allIndivContentConfig.ContainsKey(indivContentConfigId))
                allIndivContentConfig[indivContentConfigId].PaperWidth = value;
        }

        /// <summary>
        /// First-entry height; a definition loaded without a PaperHeight element holds 297.
        /// </summary>
        public String ReportPaperHeight
        {
            get 
            {
                if (allIndivContentConfig == null || !allIndivContentConfig.Any()) 
                    return String.Empty; 
                else 
                    return allIndivContentConfig.First().Value.PaperHeight; 
            }
            set 
            {
                if (allIndivContentConfig != null && allIndivContentConfig.Any())
                    allIndivContentConfig.First().Value.PaperHeight = value;
            }
        }

        /// <summary>
        /// An unknown id gives an empty string, not the 297 load default.
        /// </summary>
        public String GetReportPaperHeight(String indivContentConfigId)
        {
            if (!allIndivContentConfig.ContainsKey(indivContentConfigId))
                return String.Empty;

            return allIndivContentConfig[indivContentConfigId].PaperHeight;
        }

        public void SetReportPaperHeight(String indivContentConfigId, String value)
        {
            if (allIndivContentConfig.ContainsKey(indivContentConfigId))
                allIndivContentConfig[indivContentConfigId].PaperHeight = value;
        }

        /// <summary>
        /// First-entry top and bottom margin, kept as text; the load default is 40.
        /// </summary>
        public String ReportPaperMarginTopBottom
        {
            get 
            {
                if (allIndivContentConfig == null || !allIndivContentConfig.Any())
                    return String.Empty;
                else
                    return allIndivContentConfig.First().Value.PaperMarginTopBottom;
            }
            set 
            {
                if (allIndivContentConfig != null && allIndivContentConfig.Any())
                    allIndivContentConfig.First().Value.PaperMarginTopBottom = value;
            }
        }

        /// <summary>
        /// Reads PaperMarginTopBottom for one definition, empty for an unknown id.
        /// </summary>
        public String GetReportPaperMarginTopBottom(String indivContentConfigId)
        {
            if (!allIndivContentConfig.ContainsKey(indivContentConfigId))
                return String.Empty;

            return allIndivContentConfig[indivContentConfigId].PaperMarginTopBottom;
        }

        public void SetReportPaperMarginTopBottom(String indivContentConfigId, String value)
        {
            if (allIndivContentConfig.ContainsKey(indivContentConfigId))
                allIndivContentConfig[indivContentConfigId].PaperMarginTopBottom = value;
        }

        /// <summary>
        /// First-entry left and right margin, kept as text; the load default is 20.
        /// </summary>
        public String ReportPaperMarginLeftRight
        {
            get 
            {
                if (allIndivContentConfig == null || !allIndivContentConfig.Any())
                    return String.Empty;
                else
                    return allIndivContentConfig.First().Value.PaperMarginLeftRight;
            }
            set 
            {
                if (allIndivContentConfig != null && allIndivContentConfig.Any())
                    allIndivContentConfig.First().Value.PaperMarginLeftRight = value;
            }
        }

        /// <summary>
        /// Reads PaperMarginLeftRight for one definition, empty for an unknown id.
        /// </summary>
        public String GetReportPaperMarginLeftRight(String indivContentConfigId)
        {
            if (!allIndivContentConfig.ContainsKey(indivContentConfigId))
                return String.Empty;

            return allIndivContentConfig[indivContentConfigId].PaperMarginLeftRight;
        }

        public void SetReportPaperMarginLeftRight(String indivContentConfigId, String value)
        {
            if (allIndivContentConfig.ContainsKey(indivContentConfigId))
                allIndivContentConfig[indivContentConfigId].PaperMarginLeftRight = value;
        }

        /// <summary>
        /// First-entry header flag stored as PrintNoHeader; false when there are no definitions,
        /// which matches the load default.
        /// </summary>
        public bool ReportPrintNoHeader
        {
            get { return (allIndivContentConfig == null || !allIndivContentConfig.Any()) ? false : allIndivContentConfig.First().Value.PrintNoHeader; }
            set
            {
                if (allIndivContentConfig != null && allIndivContentConfig.Any())
                    allIndivContentConfig.First().Value.PrintNoHeader = value; 
            }
        }

        /// <summary>
        /// False both for an unknown id and for a definition whose flag is off; the two cases
        /// cannot be told apart from the result.
        /// </summary>
        public bool GetReportPrintNoHeader(String indivContentConfigId)
        {
            if (!allIndivContentConfig.ContainsKey(indivContentConfigId))
                return false;

            return allIndivContentConfig[indivContentConfigId].PrintNoHeader;
        }

        public void SetReportPrintNoHeader(String indivContentConfigId, bool value)
        {
            if (allIndivContentConfig.ContainsKey(indivContentConfigId))
                allIndivContentConfig[indivContentConfigId].PrintNoHeader = value;
        }

        /// <summary>
        /// First-entry footer flag stored as PrintNoFooter; false when there are no definitions.
        /// </summary>
        public bool ReportPrintNoFooter
        {
            get { return (allIndivContentConfig == null || !allIndivContentConfig.Any()) ? false : allIndivContentConfig.First().Value.PrintNoFooter; }
            set
            {
                if (allIndivContentConfig != null && allIndivContentConfig.Any())
                    allIndivContentConfig.First().Value.PrintNoFooter = value;
            }
        }

        public bool GetReportPrintNoFooter(String indivContentConfigId)
        {
            if (!allIndivContentConfig.ContainsKey(indivContentConfigId))
                return false;

            return allIndivContentConfig[indivContentConfigId].PrintNoFooter;
        }

        public void SetReportPrintNoFooter(String indivContentConfigId, bool value)
        {
            if (allIndivContentConfig.ContainsKey(indivContentConfigId))
                allIndivContentConfig[indivContentConfigId].PrintNoFooter = value;
        }

        /// <summary>
        /// Falls back to AgainstFlow when there are no definitions, the same value the load uses
        /// when ReelDirectionMode is absent; the value is saved by enum name.
        /// </summary>
        public ReelData.ReelDirectionMode ReportReelDirectionMode
        {
            get { return (allIndivContentConfig == null || !allIndivContentConfig.Any()) ? ReelData.ReelDirectionMode.AgainstFlow : allIndivContentConfig.First().Value.ReportReelDirectionMode; }
            set
            {
                if (allIndivContentConfig != null && allIndivContentConfig.Any())
                    allIndivContentConfig.First().Value.ReportReelDirectionMode = value; 
            }
        }

        /// <summary>
        /// AgainstFlow for an unknown id, matching the unkeyed property's fallback.
        /// </summary>
        public ReelData.ReelDirectionMode GetReportReelDirectionMode(String indivContentConfigId)
        {
            if (!allIndivContentConfig.ContainsKey(indivContentConfigId))
                return ReelData.ReelDirectionMode.AgainstFlow;

            return allIndivContentConfig[indivContentConfigId].ReportReelDirectionMode;
        }

        public void SetReportReelDirectionMode(String indivContentConfigId, ReelData.ReelDirectionMode mode)
        {
            if (allIndivContentConfig.ContainsKey(indivContentConfigId))
                allIndivContentConfig[indivContentConfigId].ReportReelDirectionMode = mode;
        }

        /// <summary>
        /// First-entry flag stored as OrderData; false when there are no definitions.
        /// </summary>
        public bool ReportOrderData
        {
            get { return (allIndivContentConfig == null || !allIndivContentConfig.Any()) ? false : allIndivContentConfig.First().Value.ReportOrderData; }
            set
            {
                if (allIndivContentConfig != null && allIndivContentConfig.Any())
                    allIndivContentConfig.First().Value.ReportOrderData = value; 
            }
        }

        public bool GetReportOrderData(String indivContentConfigId)
        {
            if (!allIndivContentConfig.ContainsKey(indivContentConfigId))
                return false;

            return allIndivContentConfig[indivContentConfigId].ReportOrderData;
        }

        public void SetReportOrderData(String indivContentConfigId, bool activated)
        {
            if (allIndivContentConfig.ContainsKey(indivContentConfigId))
                allIndivContentConfig[indivContentConfigId].ReportOrderData = activated;
        }

        /// <summary>
        /// First-entry flag stored as NoFormatLength; false when there are no definitions.
        /// </summary>
        public bool ReportNoFormatLength
        {
            get { return (allIndivContentConfig == null || !allIndivContentConfig.Any()) ? false : allIndivContentConfig.First().Value.ReportNoFormatLength; }
            set
            {
                if (allIndivContentConfig != null && allIndivContentConfig.Any())
                    allIndivContentConfig.First().Value.ReportNoFormatLength = value; 
            }
        }

        public bool GetReportNoFormatLength(String indivContentConfigId)
        {
            if (!allIndivContentConfig.ContainsKey(indivContentConfigId))
                return false;

            return allIndivContentConfig[indivContentConfigId].ReportNoFormatLength;
        }

        public void SetReportNoFormatLength(String indivContentConfigId, bool value)
        {
            if (allIndivContentConfig.ContainsKey(indivContentConfigId))
                allIndivContentConfig[indivContentConfigId].ReportNoFormatLength = value;
        }

        /// <summary>
        /// First-entry flag stored as RefImage; false when there are no definitions.
        /// </summary>
        public bool ReportRefImage
        {
            get { return (allIndivContentConfig == null || !allIndivContentConfig.Any()) ? false : allIndivContentConfig.First().Value.ReportRefImage; }
            set
            {
                if (allIndivContentConfig != null && allIndivContentConfig.Any())
                    allIndivContentConfig.First().Value.ReportRefImage = value; 
            }
        }

        public bool GetReportRefImage(String indivContentConfigId)
        {
            if (!allIndivContentConfig.ContainsKey(indivContentConfigId))
                return false;

            return allIndivContentConfig[indivContentConfigId].ReportRefImage;
        }

        public void SetReportRefImage(String indivContentConfigId, bool activated)
        {
            if (allIndivContentConfig.ContainsKey(indivContentConfigId))
                allIndivContentConfig[indivContentConfigId].ReportRefImage = activated;
        }

        /// <summary>
        /// First-entry flag stored as Production.
        /// </summary>
        public bool ReportProduction
        {
            get { return (allIndivContentConfig == null || !allIndivContentConfig.Any()) ? false : allIndivContentConfig.First().Value.ReportProduction; }
            set
            {
                if (allIndivContentConfig != null && allIndivContentConfig.Any())
                    allIndivContentConfig.First().Value.ReportProduction = value; 
            }
        }

        public bool GetReportProduction(String indivContentConfigId)
        {
            if (!allIndivContentConfig.ContainsKey(indivContentConfigId))
                return false;

            return allIndivContentConfig[indivContentConfigId].ReportProduction;
        }

        public void SetReportProduction(String indivContentConfigId, bool value)
        {
            if (allIndivContentConfig.ContainsKey(indivContentConfigId))
                allIndivContentConfig[indivContentConfigId].ReportProduction = value;
        }

        /// <summary>
        /// First-entry flag stored as LastStepProduction.
        /// </summary>
        public bool ReportLastStepProduction
        {
            get { return (allIndivContentConfig == null || !allIndivContentConfig.Any()) ? false : allIndivContentConfig.First().Value.ReportLastStepProduction; }
            set
            {
                if (allIndivContentConfig != null && allIndivContentConfig.Any())
                    allIndivContentConfig.First().Value.ReportLastStepProduction = value; 
            }
        }

        public bool GetReportLastStepProduction(String indivContentConfigId)
        {
            if (!allIndivContentConfig.ContainsKey(indivContentConfigId))
                return false;

            return allIndivContentConfig[indivContentConfigId].ReportLastStepProduction;
        }

        public void SetReportLastStepProduction(String indivContentConfigId, bool value)
        {
            if (allIndivContentConfig.ContainsKey(indivContentConfigId))
                allIndivContentConfig[indivContentConfigId].ReportLastStepProduction = value;
        }

        /// <summary>
        /// First-entry flag stored as Statistics.
        /// </summary>
        public bool ReportStatistics
        {
            get { return (allIndivContentConfig == null || !allIndivContentConfig.Any()) ? false : allIndivContentConfig.First().Value.ReportStatistics; }
            set
            {
                if (allIndivContentConfig != null && allIndivContentConfig.Any())
                    allIndivContentConfig.First().Value.ReportStatistics = value; 
            }
        }

        public bool GetReportStatistics(String indivContentConfigId)
        {
            if (!allIndivContentConfig.ContainsKey(indivContentConfigId))
                return false;

            return allIndivContentConfig[indivContentConfigId].ReportStatistics;
        }

        public void SetReportStatistics(String indivContentConfigId, bool activated)
        {
            if (allIndivContentConfig.ContainsKey(indivContentConfigId))
                allIndivContentConfig[indivContentConfigId].ReportStatistics = activated;
        }

        /// <summary>
        /// First-entry flag stored as LaneMaps.
        /// </summary>
        public bool ReportLaneMaps
        {
            get { return (allIndivContentConfig == null || !allIndivContentConfig.Any()) ? false : allIndivContentConfig.First().Value.ReportLaneMaps; }
            set
            {
                if (allIndivContentConfig != null && allIndivContentConfig.Any())
                    allIndivContentConfig.First().Value.ReportLaneMaps = value; 
            }
        }

        public bool GetReportLaneMaps(String indivContentConfigId)
        {
            if (!allIndivContentConfig.ContainsKey(indivContentConfigId))
                return false;

            return allIndivContentConfig[indivContentConfigId].ReportLaneMaps;
        }

        public void SetReportLaneMaps(String indivContentConfigId, bool activated)
        {
            if (allIndivContentConfig.ContainsKey(indivContentConfigId))
                allIndivContentConfig[indivContentConfigId].ReportLaneMaps = activated;
        }

        /// <summary>
        /// First-entry flag stored in the file as Reel, not ReelId; false when there are no
        /// definitions.
        /// </summary>
        public bool ReportReelId
        {
            get { return (allIndivContentConfig == null || !allIndivContentConfig.Any()) ? false : allIndivContentConfig.First().Value.ReportReelId; }
            set
            {
                if (allIndivContentConfig != null && allIndivContentConfig.Any())
                    allIndivContentConfig.First().Value.ReportReelId = value;
            }
        }

        /// <summary>
        /// Reads the Reel flag of one definition, false for an unknown id.
        /// </summary>
        public bool GetReportReelId(String indivContentConfigId)
        {
            if (!allIndivContentConfig.ContainsKey(indivContentConfigId))
                return false;

            return allIndivContentConfig[indivContentConfigId].ReportReelId;
        }

        public void SetReportReelId(String indivContentConfigId, bool activated)
        {
            if (allIndivContentConfig.ContainsKey(indivContentConfigId))
                allIndivContentConfig[indivContentConfigId].ReportReelId = activated;
        }

        /// <summary>
        /// First-entry flag stored in the file as ReelBarcode.
        /// </summary>
        public bool ReportReelBarcodeId
        {
            get { return (allIndivContentConfig == null || !allIndivContentConfig.Any()) ? false : allIndivContentConfig.First().Value.ReportReelBarcodeId; }
            set
            {
                if (allIndivContentConfig != null && allIndivContentConfig.Any())
                    allIndivContentConfig.First().Value.ReportReelBarcodeId = value; 
            }
        }

        public bool GetReportReelBarcodeId(String indivContentConfigId)
        {
            if (!allIndivContentConfig.ContainsKey(indivContentConfigId))
                return false;

            return allIndivContentConfig[indivContentConfigId].ReportReelBarcodeId;
        }

        public void SetReportReelBarcodeId(String indivContentConfigId, bool activated)
        {
            if (allIndivContentConfig.ContainsKey(indivContentConfigId))
                allIndivContentConfig[indivContentConfigId].ReportReelBarcodeId = activated;
        }

        /// <summary>
        /// First-entry flag stored as ReelProduction.
        /// </summary>
        public bool ReportReelProduction
        {
            get { return (allIndivContentConfig == null || !allIndivContentConfig.Any()) ? false : allIndivContentConfig.First().Value.ReportReelProduction; }
            set
            {
                if (allIndivContentConfig != null && allIndivContentConfig.Any())
                    allIndivContentConfig.First().Value.ReportReelProduction = value; 
            }
        }

        public bool GetReportReelProduction(String indivContentConfigId)
        {
            if (!allIndivContentConfig.ContainsKey(indivContentConfigId))
                return false;

            return allIndivContentConfig[indivContentConfigId].ReportReelProduction;
        }

        public void SetReportReelProduction(String indivContentConfigId, bool activated)
        {
            if (allIndivContentConfig.ContainsKey(indivContentConfigId))
                allIndivContentConfig[indivContentConfigId].ReportReelProduction = activated;
        }

        /// <summary>
        /// First-entry flag stored as ReelStatistics.
        /// </summary>
        public bool ReportReelStatistics
        {
            get { return (allIndivContentConfig == null || !allIndivContentConfig.Any()) ? false : allIndivContentConfig.First().Value.ReportReelStatistics; }
            set
            {
                if (allIndivContentConfig != null && allIndivContentConfig.Any())
                    allIndivContentConfig.First().Value.ReportReelStatistics = value; 
            }
        }

        public bool GetReportReelStatistics(String indivContentConfigId)
        {
            if (!allIndivContentConfig.ContainsKey(indivContentConfigId))
                return false;

            return allIndivContentConfig[indivContentConfigId].ReportReelStatistics;
        }

        public void SetReportReelStatistics(String indivContentConfigId, bool activated)
        {
            if (allIndivContentConfig.ContainsKey(indivContentConfigId))
                allIndivContentConfig[indivContentConfigId].ReportReelStatistics = activated;
        }

        /// <summary>
        /// First-entry flag stored as ReelMap.
        /// </summary>
        public bool ReportReelMap
        {
            get { return (allIndivContentConfig == null || !allIndivContentConfig.Any()) ? false : allIndivContentConfig.First().Value.ReportReelMap; }
            set
            {
                if (allIndivContentConfig != null && allIndivContentConfig.Any())
                    allIndivContentConfig.First().Value.ReportReelMap = value; 
            }
        }

        public bool GetReportReelMap(String indivContentConfigId)
        {
            if (!allIndivContentConfig.ContainsKey(indivContentConfigId))
                return false;

            return allIndivContentConfig[indivContentConfigId].ReportReelMap;
        }

        public void SetReportReelMap(String indivContentConfigId, bool activated)
        {
            if (allIndivContentConfig.ContainsKey(indivContentConfigId))
                allIndivContentConfig[indivContentConfigId].ReportReelMap = activated;
        }

        /// <summary>
        /// First-entry flag stored as ReelTable.
        /// </summary>
        public bool ReportReelTable
        {
            get { return (allIndivContentConfig == null || !allIndivContentConfig.Any()) ? false : allIndivContentConfig.First().Value.ReportReelTable; }
            set
            {
                if (allIndivContentConfig != null && allIndivContentConfig.Any())
                    allIndivContentConfig.First().Value.ReportReelTable = value; 
            }
        }

        public bool GetReportReelTable(String indivContentConfigId)
        {
            if (!allIndivContentConfig.ContainsKey(indivContentConfigId))
                return false;

            return allIndivContentConfig[indivContentConfigId].ReportReelTable;
        }

        public void SetReportReelTable(String indivContentConfigId, bool activated)
        {
            if (allIndivContentConfig.ContainsKey(indivContentConfigId))
                allIndivContentConfig[indivContentConfigId].ReportReelTable = activated;
        }

        /// <summary>
        /// First-entry flag stored as ReelMarkers.
        /// </summary>
        public bool ReportReelMarkers
        {
            get { return (allIndivContentConfig == null || !allIndivContentConfig.Any()) ? false : allIndivContentConfig.First().Value.ReportReelMarkers; }
            set
            {
                if (allIndivContentConfig != null && allIndivContentConfig.Any())
                    allIndivContentConfig.First().Value.ReportReelMarkers = value; 
            }
        }

        public bool GetReportReelMarkers(String indivContentConfigId)
        {
            if (!allIndivContentConfig.ContainsKey(indivContentConfigId))
                return false;

            return allIndivContentConfig[indivContentConfigId].ReportReelMarkers;
        }

        public void SetReportReelMarkers(String indivContentConfigId, bool activated)
        {
            if (allIndivContentConfig.ContainsKey(indivContentConfigId))
                allIndivContentConfig[indivContentConfigId].ReportReelMarkers = activated;
        }

        /// <summary>
        /// First-entry flag stored as ReelSettings.
        /// </summary>
        public bool ReportReelSettings
        {
            get { return (allIndivContentConfig == null || !allIndivContentConfig.Any()) ? false : allIndivContentConfig.First().Value.ReportReelSettings; }
            set
            {
                if (allIndivContentConfig != null && allIndivContentConfig.Any())
                    allIndivContentConfig.First().Value.ReportReelSettings = value; 
            }
        }

        public bool GetReportReelSettings(String indivContentConfigId)
        {
            if (!allIndivContentConfig.ContainsKey(indivContentConfigId))
                return false;

            return allIndivContentConfig[indivContentConfigId].ReportReelSettings;
        }

        public void SetReportReelSettings(String indivContentConfigId, bool activated)
        {
            if (allIndivContentConfig.ContainsKey(indivContentConfigId))
                allIndivContentConfig[indivContentConfigId].ReportReelSettings = activated;
        }

        /// <summary>
        /// Falls back to Simple when there are no definitions, matching the load default for a
        /// missing DetailImages element; saved by enum name.
        /// </summary>
        public IndividualReportContentConfiguration.ReportDetailImagesType ReportDetailImages
        {
            get { return (allIndivContentConfig == null || !allIndivContentConfig.Any()) ? IndividualReportContentConfiguration.ReportDetailImagesType.Simple : allIndivContentConfig.First().Value.ReportDetailImages; }
            set
            {
                if (allIndivContentConfig != null && allIndivContentConfig.Any())
                    allIndivContentConfig.First().Value.ReportDetailImages = value; 
            }
        }

        /// <summary>
        /// Simple for an unknown id.
        /// </summary>
        public IndividualReportContentConfiguration.ReportDetailImagesType GetReportDetailImages(String indivContentConfigId)
        {
            if (!allIndivContentConfig.ContainsKey(indivContentConfigId))
                return IndividualReportContentConfiguration.ReportDetailImagesType.Simple;

            return allIndivContentConfig[indivContentConfigId].ReportDetailImages;
        }

        public void SetReportDetailImages(String indivContentConfigId, IndividualReportContentConfiguration.ReportDetailImagesType value)
        {
            if (allIndivContentConfig.ContainsKey(indivContentConfigId))
                allIndivContentConfig[indivContentConfigId].ReportDetailImages = value;
        }

        /// <summary>
        /// First-entry flag stored as DefectTime.
        /// </summary>
        public bool ReportDefectTime
        {
            get { return (allIndivContentConfig == null || !allIndivContentConfig.Any()) ? false : allIndivContentConfig.First().Value.ReportDefectTime; }
            set
            {
                if (allIndivContentConfig != null && allIndivContentConfig.Any())
                    allIndivContentConfig.First().Value.ReportDefectTime = value; 
            }
        }

        public bool GetReportDefectTime(String indivContentConfigId)
        {
            if (!allIndivContentConfig.ContainsKey(indivContentConfigId))
                return false;

            return allIndivContentConfig[indivContentConfigId].ReportDefectTime;
        }

        public void SetReportDefectTime(String indivContentConfigId, bool activated)
        {
            if (allIndivContentConfig.ContainsKey(indivContentConfigId))
                allIndivContentConfig[indivContentConfigId].ReportDefectTime = activated;
        }

        /// <summary>
        /// First-entry flag stored as IsUsesStatistics.
        /// </summary>
        public bool ReportIsUsesStatistics
        {
            get { return (allIndivContentConfig == null || !allIndivContentConfig.Any()) ? false : allIndivContentConfig.First().Value.ReportIsUsesStatistics; }
            set
            {
                if (allIndivContentConfig != null && allIndivContentConfig.Any())
                    allIndivContentConfig.First().Value.ReportIsUsesStatistics = value; 
            }
        }

        public bool GetReportIsUsesStatistics(String indivContentConfigId)
        {
            if (!allIndivContentConfig.ContainsKey(indivContentConfigId))
                return false;

            return allIndivContentConfig[indivContentConfigId].ReportIsUsesStatistics;
        }

        public void SetReportIsUsesStatistics(String indivContentConfigId, bool activated)
        {
            if (allIndivContentConfig.ContainsKey(indivContentConfigId))
                allIndivContentConfig[indivContentConfigId].ReportIsUsesStatistics = activated;
        }

        /// <summary>
        /// First-entry flag stored as ClassesStatistics.
        /// </summary>
        public bool ReportClassesStatistics
        {
            get { return (allIndivContentConfig == null || !allIndivContentConfig.Any()) ? false : allIndivContentConfig.First().Value.ReportClassesStatistics; }
            set
            {
                if (allIndivContentConfig != null && allIndivContentConfig.Any())
                    allIndivContentConfig.First().Value.ReportClassesStatistics = value; 
            }
        }

        public bool GetReportClassesStatistics(String indivContentConfigId)
        {
            if (!allIndivContentConfig.ContainsKey(indivContentConfigId))
                return false;

            return allIndivContentConfig[indivContentConfigId].ReportClassesStatistics;
        }

        public void SetReportClassesStatistics(String indivContentConfigId, bool activated)
        {
            if (allIndivContentConfig.ContainsKey(indivContentConfigId))
                allIndivContentConfig[indivContentConfigId].ReportClassesStatistics = activated;
        }

        /// <summary>
        /// Read from ShowTraceWindow under GenBehaviour, or under GenReportData in the former
        /// layout, and written under GenBehaviour on every save.
        /// </summary>
        public bool ShowFopTraceWindow { get; set; }
        #endregion

        #region Public Methodes
        /// <summary>
        /// The content of one report layout: its own settings, the general ones, and whether it is
        /// printed automatically. Null for an unknown id.
        /// </summary>
        public ReportContentConfiguration GetCurrContentConfig(string indivContentConfigId)
        {
            // A null id is rejected here before ContainsKey, which throws ArgumentNullException
            // for a null key; a null dictionary, as before any load, also yields null.
            if (indivContentConfigId == null || allIndivContentConfig == null || !allIndivContentConfig.ContainsKey(indivContentConfigId))
                return null;

            // The auto-print flag is worked out at call time: with autoPrintConfig holding "0" and
            // "2", id "2" gives true and id "1" false, and a null list gives false for every id.
            return new ReportContentConfiguration(genContentConfig, allIndivContentConfig[indivContentConfigId],
                autoPrintConfig != null && autoPrintConfig.Contains(indivContentConfigId));
        }

        /// <summary>
        /// Fills the fields from the parsed root element. isFormerVersion selects the
        /// References/Report/GenReportData layout; otherwise Logging, GenFormat, Files and
        /// GenBehaviour are read and definitions come from IndividualReportContent or
        /// AllReportContents. Returns false only when an exception escapes the parsing. Fields
        /// assigned before an exception keep their new values, so a failed load can leave new and
        /// old settings mixed.
        /// </summary>
        public override bool GetConfigFromXElement(XElement rootElement, bool isFormerVersion)
        {
            // Reset to the invalid state at the start of every load; this method assigns isLoaded
            // nowhere else.
            isLoaded = EConfigLoaded.LoadSubConfigInvalid;

			try
            {
                // Former layout: one GenReportData element carries file paths, formats, content
                // flags and the auto-print flag together.
                if (isFormerVersion)
                {
                    // Chained Element calls: a missing References or Report element makes the next
                    // call run on null and throw, which the catch below turns into a critical log
                    // entry and a false return.
                    XElement reportElement = rootElement.Element("References").Element("Report");
                    XElement genReportElement = reportElement.Element("GenReportData");

                    ShowFopTraceWindow = XMLElement(genReportElement, "ShowTraceWindow", false);
                    // The same GenReportData element feeds the files, general format and content
                    // parsers, each picking out its own child names.
                    filesConfig = GetFilesConfigFromXml(ConfigDirectory, genReportElement);
                    genContentConfig = GetGenContentConfigFromXml(genReportElement);

                    // The single definition is stored under id "0". When the parser returns null,
                    // allIndivContentConfig is not reassigned and keeps whatever it held before
                    // this call.
                    IndividualReportContentConfiguration indivContentConfig = GetIndivContentConfigFromXml(genReportElement);
                    if (indivContentConfig != null)
                    {
                        allIndivContentConfig = new Dictionary<string, IndividualReportContentConfiguration>();
                        allIndivContentConfig.Add("0", indivContentConfig);
                    }

                    // A true AutoPrint flag becomes the one-item list {"0"}, pointing at the
                    // definition just stored; false sets the list to null.
                    bool isAutoPrintActived = XMLElement(genReportElement, "AutoPrint", false);
                    if (isAutoPrintActived)
                        autoPrintConfig = new List<string>() { "0" };
                    else
                        autoPrintConfig = null;

                    // The former layout has no auto-generate sets.
                    autoGenerateConfig = null;

                    // Logs success only when isLoaded equals LoadSubConfigSuccess at this point.
                    if (isLoaded == EConfigLoaded.LoadSubConfigSuccess)
                        Log.Save(Log.LogType.Configuration, Log.LogLevel.Information, m_sModuleName, string.Format("Reports configuration loaded from former configuration file {0}.", ConfigDirectory));
                }
                else
                {
                    // Logging settings are read only in the newer layouts; the former branch
                    // leaves the inherited Logging_* values as they were.
                    XElement loggingElement = rootElement.Element("Logging");
                    Logging_Level = XMLElement(loggingElement, "Level", 0);
                    Logging_Path = XMLElement(loggingElement, "Path", "");
                    // A relative log path is anchored at the configuration directory: with
                    // ConfigDirectory cfg and Path logs the result is cfg\logs on Windows, and an
                    // empty Path yields the directory itself because Path.Combine returns the
                    // first part when the second is empty. SaveConfigToFile writes the combined
                    // path back.
                    if (!System.IO.Path.IsPathRooted(Logging_Path))
                        Logging_Path = System.IO.Path.Combine(ConfigDirectory, Logging_Path);
                    // Defaults to a zero TimeSpan.
                    Logging_TimeSpan = XMLElement(loggingElement, "TimeSpan", new TimeSpan(0));

                    // GenFormat and Files are found by name; a missing element leaves the matching
                    // field null, which switches the forwarding properties to their empty-string
                    // fallbacks.
                    XElement genFormatElement = rootElement.Element("GenFormat");
                    genContentConfig = GetGenContentConfigFromXml(genFormatElement);

                    XElement filesElement = rootElement.Element("Files");
                    filesConfig = GetFilesConfigFromXml(ConfigDirectory, filesElement);

                    // GenBehaviour is read for the trace-window flag here and again below for
                    // AutoPrint in the single-definition layout.
                    XElement genBehavElement = rootElement.Element("GenBehaviour");
                    ShowFopTraceWindow = XMLElement(genBehavElement, "ShowTraceWindow", false);

                    // Single-definition layout: one IndividualReportContent element, stored under
                    // id "0" as in the former layout.
                    if (rootElement.Element("IndividualReportContent") != null)
                    {
                        XElement indivReportContentElement = rootElement.Element("IndividualReportContent");
                        IndividualReportContentConfiguration indivContentConfig = GetIndivContentConfigFromXml(indivReportContentElement);
                        if (indivContentConfig != null)
                        {
                            allIndivContentConfig = new Dictionary<string, IndividualReportContentConfiguration>();
                            allIndivContentConfig.Add("0", indivContentConfig);
                        }

                        // In this layout AutoPrint lives in GenBehaviour, which SaveConfigToFile
                        // does not write back, so after a save the choice is carried by
                        // AllAutoPrintedIds instead.
                        bool isAutoPrintActived = XMLElement(genBehavElement, "AutoPrint", false);
                        if (isAutoPrintActived)
                            autoPrintConfig = new List<string>() { "0" };
                        else
                            autoPrintConfig = null;

                        autoGenerateConfig = null;
                    }
                    else
                    {
                        // List layout: without AllReportContents the dictionary is not reassigned
                        // and keeps its earlier value, which is null on a fresh instance.
                        if (rootElement.Element("AllReportContents") != null)
                        {
                            // Only direct ContentDefinition children are taken; Elements returns
                            // an empty sequence when there are none, giving an empty dictionary.
                            List<XElement> contDefinitionsElements = rootElement.Element("AllReportContents").Elements("ContentDefinition").ToList();
                            if (contDefinitionsElements != null)
                            {
                                allIndivContentConfig = new Dictionary<string, IndividualReportContentConfiguration>();

                                string anId;
                                IndividualReportContentConfiguration anIndivContentConfig;
                                foreach (XElement contDef in contDefinitionsElements)
                                {
                                    // A definition needs an Id attribute; elements without one are
                                    // skipped without a log entry.
                                    if (contDef.Attribute("Id") != null)
                                    {
                                        anId = contDef.Attribute("Id").Value;

                                        anIndivContentConfig = GetIndivContentConfigFromXml(contDef);
                                        if (anIndivContentConfig != null)
                                        {
                                            // For a repeated Id the first definition wins and
                                            // later ones are dropped silently, e.g. two
                                            // definitions with Id 3 leave only the first in the
                                            // dictionary.
                                            if (!allIndivContentConfig.ContainsKey(anId))
                                                allIndivContentConfig.Add(anId, anIndivContentConfig);
                                        }
                                    }
                                }
                            }
                        }

                        // Cleared first, so an absent AllAutoPrintedIds means no auto-printing
                        // even if an earlier load had set some.
                        autoPrintConfig = null;
                        if (rootElement.Element("AllAutoPrintedIds") != null)
                        {
                            List<XElement> contIdsElements = rootElement.Element("AllAutoPrintedIds").Elements("AutoPrintedId").ToList();
                            autoPrintConfig = new List<string>();
                            if (contIdsElements != null)
                            {
                                string anId;
                                foreach (XElement idElem in contIdsElements)
                                {
                                    // The id is the element's text. An id missing from the
                                    // dictionary is logged as a warning and dropped; a known id
                                    // listed twice is added twice, since the list keeps
                                    // duplicates.
                                    anId = idElem.Value;
                                    if (allIndivContentConfig.ContainsKey(anId))
                                        autoPrintConfig.Add(anId);
                                    else
                                        Log.Save(Log.LogType.Configuration, Log.LogLevel.Warning, m_sModuleName, "The autoprinted ID " + anId + " was not found in the IDs list.");
                                }
                            }
                        }

                        // Cleared first like the auto-print list, then filled only from
                        // AllAutoGenerateSets.
                        autoGenerateConfig = null;
                        if (rootElement.Element("AllAutoGenerateSets") != null)
                        {
                            List<XElement> autoGenSets = rootElement.Element("AllAutoGenerateSets").Elements("AutoGenerateSet").ToList();
                            autoGenerateConfig = new List<ReportAutoGenerateConfiguration>();
                            if (autoGenSets != null)
                            {
                                ReportAutoGenerateConfiguration anAutoGenerateConfig;
                                foreach (XElement setElem in autoGenSets)
                                {
                                    anAutoGenerateConfig = GetAutoGenerateSetFromXml(setElem);
                                    if (anAutoGenerateConfig != null)
                                    {
                                        // A set is kept only if its ContentConfigId names a loaded
                                        // definition; otherwise a warning with that id is logged
                                        // and the set is dropped.
                                        if (allIndivContentConfig.ContainsKey(anAutoGenerateConfig.ContentConfigId))
                                            autoGenerateConfig.Add(anAutoGenerateConfig);
                                        else
                                            Log.Save(Log.LogType.Configuration, Log.LogLevel.Warning, m_sModuleName, "The autogenerated content ID " + anAutoGenerateConfig.ContentConfigId + " was not found in the IDs list.");
                                    }
                                    else
                                        Log.Save(Log.LogType.Configuration, Log.LogLevel.Warning, m_sModuleName, "The autogenerated report set reading failed : ", setElem.ToString());
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                // Any exception during parsing ends here: it is logged as critical with the
                // directory and the exception text, and the method reports failure.
                Log.Save(Log.LogType.Configuration, Log.LogLevel.Critical, m_sModuleName, string.Format("Reports configuration not loaded from file {0}.", ConfigDirectory), exc.ToString());
                return false;
            }

            // Reached in all three layouts once parsing completes, including when optional
            // elements were missing.
            return true;
        }

        /// <summary>
        /// Rebuilds the document from the current fields, always in the list layout under a Report
        /// root, and writes it to ConfigFilePath, optionally keeping the previous file as a backup.
        /// Element order is Logging, GenFormat, Files, AllReportContents, AllAutoPrintedIds,
        /// AllAutoGenerateSets, GenBehaviour; the loader finds each by name, so reading does not
        /// depend on this order. Returns true only after the document is saved.
        /// </summary>
        public override bool SaveConfigToFile(bool backUpConfig)
        {
            try
            {
                XDocument reportDocument = new XDocument();

                XElement reportRootElement = new XElement("Report");

                XElement loggingElement = new XElement("Logging");
                loggingElement.Add(new XElement("Level", Logging_Level));
                // Logging_Path is written as held, which after a load is the combined path, so a
                // relative entry such as logs is saved in its longer form.
                loggingElement.Add(new XElement("Path", Logging_Path));
                // TimeSpan.ToString gives the constant format, e.g. 01:30:00 for ninety minutes.
                loggingElement.Add(new XElement("TimeSpan", Logging_TimeSpan.ToString()));
                reportRootElement.Add(loggingElement);

                // When genContentConfig is null an empty GenFormat element is still written; on
                // the next load that element exists, so a general config is created from it
                // instead of staying null.
                XElement genFormatElement = new XElement("GenFormat");
                SaveGenContentConfigToXml(genFormatElement, genContentConfig);
                reportRootElement.Add(genFormatElement);

                // Same as GenFormat: a null files config still produces an empty Files element,
                // which the next load turns into a files config.
                XElement filesElement = new XElement("Files");
                SaveFilesConfigToXml(filesElement, filesConfig);
                reportRootElement.Add(filesElement);

                // Each definition becomes a ContentDefinition with its key as the Id attribute, so
                // a definition loaded from either single-definition layout comes back with Id 0. A
                // null dictionary omits AllReportContents entirely.
                XElement contentDefinitionsElement = new XElement("AllReportContents");
                if (allIndivContentConfig != null)
                {
                    foreach (var idAndContConfig in allIndivContentConfig)
                    {
                        XElement contDefinitionElement = new XElement("ContentDefinition");
                        contDefinitionElement.SetAttributeValue("Id", idAndContConfig.Key);
                        SaveIndivContentConfig(contDefinitionElement, idAndContConfig.Value);
                        contentDefinitionsElement.Add(contDefinitionElement);
                    }
                    reportRootElement.Add(contentDefinitionsElement);
                }

                // Each id becomes one AutoPrintedId text element; a null list omits the container
                // and an empty list writes it with no children.
                XElement autoPrintIdsElement = new XElement("AllAutoPrintedIds");
                if (autoPrintConfig != null)
                {
                    foreach (string anId in autoPrintConfig)
                    {
                        XElement autoPrintIdElement = new XElement("AutoPrintedId");
                        autoPrintIdElement.Value = anId;
                        autoPrintIdsElement.Add(autoPrintIdElement);
                    }
                    reportRootElement.Add(autoPrintIdsElement);
                }

                // A null list omits AllAutoGenerateSets, and the next load then leaves
                // autoGenerateConfig null.
                XElement autoGenerateElement = new XElement("AllAutoGenerateSets");
                if (autoGenerateConfig != null)
                {
                    foreach (ReportAutoGenerateConfiguration autoGenSet in autoGenerateConfig)
                    {
                        XElement autoGenElement = new XElement("AutoGenerateSet");
                        SaveAutoGenerateSetToXml(autoGenElement, autoGenSet);
                        autoGenerateElement.Add(autoGenElement);
                    }
                    reportRootElement.Add(autoGenerateElement);
                }

                // Only ShowTraceWindow goes into GenBehaviour; no AutoPrint flag is written here.
                XElement genBehaviourElement = new XElement("GenBehaviour");
                genBehaviourElement.Add(new XElement("ShowTraceWindow", ShowFopTraceWindow));
                reportRootElement.Add(genBehaviourElement);

                reportDocument.Add(reportRootElement);

                // An empty ConfigFilePath stops the write with a warning and false, leaving any
                // existing file untouched.
                if (ConfigFilePath != "")
                {
                    // With backUpConfig set and the file present, the current file is first copied
                    // to the same path plus .bak, replacing any older backup, so one backup
                    // generation is kept.
                    if (File.Exists(ConfigFilePath) && backUpConfig) File.Copy(ConfigFilePath, String.Format("{0}.bak", ConfigFilePath), true);
                    reportDocument.Save(ConfigFilePath);
                    return true;
                }
                else
                {
                    Log.Save(Log.LogType.Configuration, Log.LogLevel.Warning, m_sModuleName,
                        String.Format("Report xml configuration file not saved to {0}/{1} because the file path is empty.", ConfigDirectory, ConfigFile));
                    return false;
                }
            }
            catch (Exception exc)
            {
                // Exceptions from building, copying or saving land here; the exception text is
                // logged as critical and the method returns false.
                Log.Save(Log.LogType.Configuration, Log.LogLevel.Critical, m_sModuleName,
                    String.Format("Report xml configuration file not saved to {0}/{1} because the file path is empty.", ConfigDirectory, ConfigFile),
					exc.ToString());
                return false;
            }

            Log.Save(Log.LogType.Configuration, Log.LogLevel.Critical, m_sModuleName,
                String.Format("Report xml configuration file not saved to {0}/{1} because configuration element is null.", ConfigDirectory, ConfigFile));

            return false;
        }
        #endregion

        #region Private Methodes
        /// <summary>
        /// Builds the files config from whichever element holds the path children: Files in the
        /// newer layouts, GenReportData in the former one. A null element returns null rather than
        /// a config of defaults; basePath is handed to the ReportFilesConfiguration constructor.
        /// </summary>
        private ReportFilesConfiguration GetFilesConfigFromXml(string basePath, XElement reportElement)
        {
            ReportFilesConfiguration config = null;

            if (reportElement != null)
            {
                config = new ReportFilesConfiguration(basePath);
                // The defaults are the relative paths fop, fop\conf\conf.xml and fop\rp_style.xml,
                // and an empty Java path.
                config.FopDirectoryParameter = XMLElement(reportElement, "FopDirectoryPath", @"fop");
                config.FopConfigFileParameter = XMLElement(reportElement, "FopBarcodeConfigFilePath", @"fop\conf\conf.xml");
                config.StylesheetFileParameter = XMLElement(reportElement, "XMLStylesheetFilePath", @"fop\rp_style.xml");
                config.JavaPathParameter = XMLElement(reportElement, "JavaInstallationPath", @"");
                // A LogosPaths child takes precedence: both logo parameters are read from that one
                // value, e.g. LogosPaths img\logo.png sets both to img\logo.png, and the separate
                // logo elements are not read.
                if (reportElement.Element("LogosPaths") != null)
                {
                    config.VeltaTorLogoFileParameter = XMLElement(reportElement, "LogosPaths", @"");
                    config.CustomerLogoFileParameter = XMLElement(reportElement, "LogosPaths", @"");
                }
                else
                {
                    // Otherwise each logo has its own element, the only form SaveFilesConfigToXml
                    // writes.
                    config.VeltaTorLogoFileParameter = XMLElement(reportElement, "VeltaTorLogoFilePath", @"");
                    config.CustomerLogoFileParameter = XMLElement(reportElement, "CustomerLogoFilePath", @"");
                }
            }

            return config;
        }

        /// <summary>
        /// Writes the six path parameters under the names GetFilesConfigFromXml reads; adds nothing
        /// when either argument is null, leaving an empty Files element. The parameter filesConfig
        /// hides the field of the same name inside this method.
        /// </summary>
        private void SaveFilesConfigToXml(XElement filesElement, ReportFilesConfiguration filesConfig)
        {
            if (filesElement != null)
            {
                if (filesConfig != null)
                {
                    filesElement.Add(new XElement("VeltaTorLogoFilePath", filesConfig.VeltaTorLogoFileParameter));
                    filesElement.Add(new XElement("CustomerLogoFilePath", filesConfig.CustomerLogoFileParameter));
                    filesElement.Add(new XElement("JavaInstallationPath", filesConfig.JavaPathParameter));
                    filesElement.Add(new XElement("FopDirectoryPath", filesConfig.FopDirectoryParameter));
                    filesElement.Add(new XElement("FopBarcodeConfigFilePath", filesConfig.FopConfigFileParameter));
                    filesElement.Add(new XElement("XMLStylesheetFilePath", filesConfig.StylesheetFileParameter));
                }
            }
        }

        /// <summary>
        /// Reads the four general format values with the defaults en, meter, D and t; returns null
        /// when the element is absent, which the forwarding properties treat as no general config.
        /// </summary>
        private GeneralReportContentConfiguration GetGenContentConfigFromXml(XElement reportElement)
        {
            GeneralReportContentConfiguration config = null;

            if (reportElement != null)
            {
                config = new GeneralReportContentConfiguration();

                config.ReportLanguageKey = XMLElement(reportElement, "LanguageKey", "en");
                config.ReportUnit = XMLElement(reportElement, "Unit", "meter");
                config.ReportDateFormat = XMLElement(reportElement, "DateFormat", "D");
                config.ReportTimeFormat = XMLElement(reportElement, "TimeFormat", "t");
            }

            return config;
        }

        /// <summary>
        /// Counterpart of GetGenContentConfigFromXml using the same four element names; adds
        /// nothing when either argument is null. The parameter hides the field of the same name.
        /// </summary>
        private void SaveGenContentConfigToXml(XElement formatElement, GeneralReportContentConfiguration genContentConfig)
        {
            if (formatElement != null)
            {
                if (genContentConfig != null)
                {
                    formatElement.Add(new XElement("LanguageKey", genContentConfig.ReportLanguageKey));
                    formatElement.Add(new XElement("Unit", genContentConfig.ReportUnit));
                    formatElement.Add(new XElement("DateFormat", genContentConfig.ReportDateFormat));
                    formatElement.Add(new XElement("TimeFormat", genContentConfig.ReportTimeFormat));
                }
            }
        }

        /// <summary>
        /// Builds one content definition from a former GenReportData, an IndividualReportContent or
        /// a ContentDefinition element. Flags default to false, direction to AgainstFlow, detail
        /// images to Simple, and the paper height, width, unit and margins to the strings 297, 210,
        /// 1, 40 and 20. Returns null only for a null element.
        /// </summary>
        private IndividualReportContentConfiguration GetIndivContentConfigFromXml(XElement reportElement)
        {
            IndividualReportContentConfiguration config = null;

            if (reportElement != null)
            {
                config = new IndividualReportContentConfiguration();

                // Enum values go through the typed XMLElement overload and are cast back to their
                // enum type.
                config.ReportReelDirectionMode = (ReelData.ReelDirectionMode)XMLElement(typeof(ReelData.ReelDirectionMode), reportElement, "ReelDirectionMode", ReelData.ReelDirectionMode.AgainstFlow);
                config.ReportOrderData = XMLElement(reportElement, "OrderData", false);
                config.ReportRefImage = XMLElement(reportElement, "RefImage", false);
                config.ReportProduction = XMLElement(reportElement, "Production", false);
                config.ReportLastStepProduction = XMLElement(reportElement, "LastStepProduction", false);
                config.ReportStatistics = XMLElement(reportElement, "Statistics", false);
                config.ReportLaneMaps = XMLElement(reportElement, "LaneMaps", false);

                config.ReportReelId = XMLElement(reportElement, "Reel", false);
                config.ReportReelBarcodeId = XMLElement(reportElement, "ReelBarcode", false);
                config.ReportReelProduction = XMLElement(reportElement, "ReelProduction", false);
                config.ReportReelStatistics = XMLElement(reportElement, "ReelStatistics", false);
                config.ReportReelMap = XMLElement(reportElement, "ReelMap", false);
                config.ReportReelTable = XMLElement(reportElement, "ReelTable", false);
                config.ReportReelMarkers = XMLElement(reportElement, "ReelMarkers", false);
                config.ReportReelSettings = XMLElement(reportElement, "ReelSettings", false);

                config.ReportDefectTime = XMLElement(reportElement, "DefectTime", false);
                config.ReportIsUsesStatistics = XMLElement(reportElement, "IsUsesStatistics", false);
                config.ReportClassesStatistics = XMLElement(reportElement, "ClassesStatistics", false);
                config.PaperHeight = XMLElement(reportElement, "PaperHeight", "297");
                config.PaperWidth = XMLElement(reportElement, "PaperWidth", "210");
                config.PaperUnit = XMLElement(reportElement, "PaperUnit", "1");
                config.PaperMarginTopBottom = XMLElement(reportElement, "PaperMarginTopBottom", "40");
                config.PaperMarginLeftRight = XMLElement(reportElement, "PaperMarginLeftRight", "20");
                config.PrintNoHeader = XMLElement(reportElement, "PrintNoHeader", false);
                config.PrintNoFooter = XMLElement(reportElement, "PrintNoFooter", false);
                config.ReportNoFormatLength = XMLElement(reportElement, "NoFormatLength", false);
                config.ReportDetailImages = (IndividualReportContentConfiguration.ReportDetailImagesType)XMLElement(typeof(IndividualReportContentConfiguration.ReportDetailImagesType), reportElement, "DetailImages", IndividualReportContentConfiguration.ReportDetailImagesType.Simple);

                // Second pass over the paper, header, footer, length and detail-image values: each
                // is read again only when its element exists, so an absent element keeps the
                // default from the first pass, e.g. a definition without PaperWidth keeps 210
                // rather than the empty string given here.
                if (reportElement.Element("PaperHeight") != null)
                    config.PaperHeight = XMLElement(reportElement, "PaperHeight", "");
                if (reportElement.Element("PaperWidth") != null)
                    config.PaperWidth = XMLElement(reportElement, "PaperWidth", "");
                if (reportElement.Element("PaperMarginTopBottom") != null)
                    config.PaperMarginTopBottom = XMLElement(reportElement, "PaperMarginTopBottom", "");
                if (reportElement.Element("PaperMarginLeftRight") != null)
                    config.PaperMarginLeftRight = XMLElement(reportElement, "PaperMarginLeftRight", "");
                if (reportElement.Element("PrintNoHeader") != null)
                    config.PrintNoHeader = XMLElement(reportElement, "PrintNoHeader", false);
                if (reportElement.Element("PrintNoFooter") != null)
                    config.PrintNoFooter = XMLElement(reportElement, "PrintNoFooter", false);
                if (reportElement.Element("NoFormatLength") != null)
                    config.ReportNoFormatLength = XMLElement(reportElement, "NoFormatLength", false);
                if (reportElement.Element("DetailImages") != null)
                    config.ReportDetailImages = (IndividualReportContentConfiguration.ReportDetailImagesType)XMLElement(typeof(IndividualReportContentConfiguration.ReportDetailImagesType), reportElement, "DetailImages", IndividualReportContentConfiguration.ReportDetailImagesType.Simple);
            }

            return config;
        }

        /// <summary>
        /// Writes every value GetIndivContentConfigFromXml reads, under the same element names, so
        /// a saved definition reloads with the same values; the Id attribute is set by the caller.
        /// Nothing is added when either argument is null.
        /// </summary>
        private void SaveIndivContentConfig(XElement contentElement, IndividualReportContentConfiguration contentConfig)
        {
            if (contentElement != null)
            {
                if (contentConfig != null)
                {
                    // XElement writes an enum value by its name and a bool as true or false, the
                    // forms the reader gets back on the next load.
                    contentElement.Add(new XElement("ReelDirectionMode", contentConfig.ReportReelDirectionMode));
                    contentElement.Add(new XElement("OrderData", contentConfig.ReportOrderData));
                    contentElement.Add(new XElement("RefImage", contentConfig.ReportRefImage));
                    contentElement.Add(new XElement("Production", contentConfig.ReportProduction));
                    contentElement.Add(new XElement("LastStepProduction", contentConfig.ReportLastStepProduction));
                    contentElement.Add(new XElement("Statistics", contentConfig.ReportStatistics));
                    contentElement.Add(new XElement("LaneMaps", contentConfig.ReportLaneMaps));

                    // Some element names differ from the property names: ReportReelId is stored as
                    // Reel and ReportReelBarcodeId as ReelBarcode, so a rename has to be made both
                    // here and in the reader.
                    contentElement.Add(new XElement("Reel", contentConfig.ReportReelId));
                    contentElement.Add(new XElement("ReelBarcode", contentConfig.ReportReelBarcodeId));
                    contentElement.Add(new XElement("ReelProduction", contentConfig.ReportReelProduction));
                    contentElement.Add(new XElement("ReelStatistics", contentConfig.ReportReelStatistics));
                    contentElement.Add(new XElement("ReelMap", contentConfig.ReportReelMap));
                    contentElement.Add(new XElement("ReelTable", contentConfig.ReportReelTable));
                    contentElement.Add(new XElement("ReelMarkers", contentConfig.ReportReelMarkers));
                    contentElement.Add(new XElement("ReelSettings", contentConfig.ReportReelSettings));

                    contentElement.Add(new XElement("DefectTime", contentConfig.ReportDefectTime));
                    contentElement.Add(new XElement("IsUsesStatistics", contentConfig.ReportIsUsesStatistics));
                    contentElement.Add(new XElement("ClassesStatistics", contentConfig.ReportClassesStatistics));
                    contentElement.Add(new XElement("PaperHeight", contentConfig.PaperHeight));
                    contentElement.Add(new XElement("PaperWidth", contentConfig.PaperWidth));
                    contentElement.Add(new XElement("PaperUnit", contentConfig.PaperUnit));
                    contentElement.Add(new XElement("PaperMarginTopBottom", contentConfig.PaperMarginTopBottom));
                    contentElement.Add(new XElement("PaperMarginLeftRight", contentConfig.PaperMarginLeftRight));
                    contentElement.Add(new XElement("PrintNoHeader", contentConfig.PrintNoHeader));
                    contentElement.Add(new XElement("PrintNoFooter", contentConfig.PrintNoFooter));
                    contentElement.Add(new XElement("NoFormatLength", contentConfig.ReportNoFormatLength));
                    contentElement.Add(new XElement("DetailImages", contentConfig.ReportDetailImages));
                }
            }
        }

        /// <summary>
        /// Reads one AutoGenerateSet: the content id comes from an AutoPrintedId child, the same
        /// element name used in the auto-print list, and the station id from StationDirNum. Returns
        /// null only for a null element, so for a real element the caller always receives a set to
        /// check against the loaded ids.
        /// </summary>
        private ReportAutoGenerateConfiguration GetAutoGenerateSetFromXml(XElement reportElement)
        {
            ReportAutoGenerateConfiguration setElement = null;

            if (reportElement != null)
            {
                setElement = new ReportAutoGenerateConfiguration();

                setElement.ContentConfigId = XMLElement(reportElement, "AutoPrintedId", "");
                setElement.ReportJustGeneration = XMLElement(reportElement, "Generate", false);
                setElement.OriginStationId = XMLElement(reportElement, "StationDirNum", "");
                setElement.OpenViewer = XMLElement(reportElement, "Open", false);
                setElement.EnableFileCopy = XMLElement(reportElement, "FileCopyEnabled", false);
                setElement.FileCopyPath = XMLElement(reportElement, "FileCopyPath", "");
            }

            return setElement;
        }

        /// <summary>
        /// Mirror of GetAutoGenerateSetFromXml with the same six element names; nothing is written
        /// when either argument is null.
        /// </summary>
        private void SaveAutoGenerateSetToXml(XElement autoGenSetElement, ReportAutoGenerateConfiguration autoGenSet)
        {
            if (autoGenSetElement != null)
            {
                if (autoGenSet != null)
                {
                    autoGenSetElement.Add(new XElement("AutoPrintedId", autoGenSet.ContentConfigId));
                    autoGenSetElement.Add(new XElement("Generate", autoGenSet.ReportJustGeneration));
                    autoGenSetElement.Add(new XElement("StationDirNum", autoGenSet.OriginStationId));
                    autoGenSetElement.Add(new XElement("Open", autoGenSet.OpenViewer));
                    autoGenSetElement.Add(new XElement("FileCopyEnabled", autoGenSet.EnableFileCopy));
                    autoGenSetElement.Add(new XElement("FileCopyPath", autoGenSet.FileCopyPath));
                }
            }
        }
        #endregion
    }
}
