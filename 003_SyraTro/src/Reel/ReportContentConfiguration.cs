/*
 * Combines the report-wide general settings, one individual content configuration and an
 * auto-print flag. Individual settings are copied in through the base copy constructor, while the
 * general ones are read from the held general object on each access. GetLanguageFiles picks the
 * language file and an optional customer file for the language key. GetMergedLanguageFileContent
 * then overlays the customer entries onto the base file and writes the result to a XAML file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Threading;
using System.Windows.Markup;
using System.Windows.Controls;
using SyraTro.Data;
using SyraTro.Logging;


namespace SyraTro.Reel
{
    public class ReportContentConfiguration : IndividualReportContentConfiguration
    {
        /// <summary>
        /// Kept by reference, so later changes to the general object show through the forwarding
        /// getters; it must be non-null before any of them is read.
        /// </summary>
        private GeneralReportContentConfiguration genConfig;
        private bool autoPrint;

        public ReportContentConfiguration(GeneralReportContentConfiguration gen, IndividualReportContentConfiguration ind, bool autoP)
            :base(ind)
        {
            this.genConfig = gen;
            this.autoPrint = autoP;
        }


        public string ReportLanguageKey
        {
            get { return genConfig.ReportLanguageKey; }
        }
        public string ReportUnit
        {
            get { return genConfig.ReportUnit; }
        }
        public string ReportDateFormat
        {
            get { return genConfig.ReportDateFormat; }
        }
        public string ReportTimeFormat
        {
            get { return genConfig.ReportTimeFormat; }
        }
        public bool AutoPrint
        {
            get { return autoPrint; }
        }

        /// <summary>
        /// Returns false, with languageFile null, when the language directory or both candidate
        /// files are missing or an exception occurs. The customer file is optional: when none is
        /// found, customerLangFile is null and the method still returns true.
        /// </summary>
        public bool GetLanguageFiles(out string languageFile, out string customerLangFile)
        {
            languageFile = null;
            customerLangFile = null;

            string langFileDir = Path.GetFullPath(Paths.LanguageFileDirectory);
            string customerLangFileDir = Path.GetFullPath(Paths.CustomerSpecificDataDirectory);

            try
            {
                if (Directory.Exists(langFileDir))
                {
                    // The key-specific file comes first, e.g. key DE gives ReportLang_DE.xaml; if
                    // it is missing, the fixed default language file is tried.
                    languageFile = string.Format(@"{0}/ReportLang_{1}.xaml", langFileDir, ReportLanguageKey);
                    if (!File.Exists(languageFile))
                    {
                        languageFile = string.Format(@"{0}/ReportLang_ENGBST.xaml", langFileDir);
                        if (!File.Exists(languageFile))
                        {
                            Log.Save(Log.LogType.FILE, Log.LogLevel.ERROR, "ReportContentConfiguration.GetLanguageFiles()",
                                string.Format("Language file '{0}' doesn't exists.", languageFile), "");
                            languageFile = null;

                            return false;
                        }

                    }

                    // Uses the same two-step search for the customer file, key-specific then
                    // generic; a missing customer directory just leaves customerLangFile null.
                    if (Directory.Exists(customerLangFileDir))
                    {
                        customerLangFile = string.Format(@"{0}/ReportLang_{1}.Customer.xaml", customerLangFileDir, ReportLanguageKey);
                        if (!File.Exists(customerLangFile))
                        {
                            customerLangFile = string.Format(@"{0}/ReportLang.Customer.xaml", customerLangFileDir);
                            if (!File.Exists(customerLangFile))
                            {
                                customerLangFile = null;
                            }
                        }
                    }
                }
                else
                {
                    // A missing directory is logged only at INFO level, unlike a missing file, but
                    // still makes the method return false.
                    Log.Save(Log.LogType.FILE, Log.LogLevel.INFO, "ReportContentConfiguration.GetLanguageFiles()",
                                string.Format("Language directory '{0}' doesn't exists.", langFileDir), "");

                    return false;
                }
            }
            catch (Exception ex)
            {
                Log.Save(Log.LogType.FILE, Log.LogLevel.ERROR, "ReportContentConfiguration.GetLanguageFiles()", 
                                "Getting language file(s) has failed.", ex.ToString());

                return false;
            }

            return true;
        }

        /// <summary>
        /// Needs both files to exist. A null or missing customerLangFile, which GetLanguageFiles
        /// may return, leads to the final log entry and false, so no base-only file is written.
        /// </summary>
        public bool GetMergedLanguageFileContent(string languageFile, string customerLangFile, string tempXamlFilename)        
        {
            if (File.Exists(languageFile))
            {
                if (File.Exists(customerLangFile))
                {
                    try
                    {
                        ResourceDictionary baseDict = new ResourceDictionary();
                        // Uri needs an absolute path; GetLanguageFiles builds its paths from
                        // Path.GetFullPath, so its results qualify, while a relative path would
                        // throw here and be caught.
                        baseDict.Source = new Uri(languageFile);

                        ResourceDictionary customerDict = new ResourceDictionary();
                        customerDict.Source = new Uri(customerLangFile);

                        
                        if ((customerDict.Keys != null) && (customerDict.Keys.Count > 0))
                        {
                            foreach(string key in customerDict.Keys)
                            {
                                // Customer entries win. An existing key is removed first because
                                // adding a key already present would throw. E.g. base has Title
                                // and Unit and the customer file has Title, so the result keeps
                                // the base Unit and the customer Title.
                                if (baseDict.Contains(key))
                                {
                                    baseDict.Remove(key);
                                }

                                baseDict.Add(key, customerDict[key]);
                            }
                        }

                        // Overwrites tempXamlFilename with the merged dictionary serialized as
                        // XAML.
                        StreamWriter writer = new StreamWriter(tempXamlFilename);
                        XamlWriter.Save(baseDict, writer);
                        writer.Close();
                        writer = null;

                        return true;
                    }
                    catch (Exception ex)
                    {
                        Log.Save(Log.LogType.FILE, Log.LogLevel.ERROR, "ReportContentConfiguration.GetMergedLanguageFileContent()", "", ex.ToString());
                        return false;
                    }
                }
            }

            Log.Save(Log.LogType.FILE, Log.LogLevel.ERROR, "ReportContentConfiguration.GetMergedLanguageFileContent()", 
                string.Format("File '{0}' or '{1}' to build merged file '{2}' doesn't exists.", languageFile, customerLangFile, tempXamlFilename), "");

            return false;
        }
    }  
}
