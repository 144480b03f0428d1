/*
 * Turns path parameters, each relative to the base path given at construction, into absolute local
 * paths for FOP, its configuration, the stylesheet, Java and the logo images. Each getter resolves
 * its parameter again on every read through GetLocalPathFromParameter. That method returns null
 * when the target does not exist, so callers must check for null. The logo getters also turn
 * backslashes into forward slashes.
 */
using System;
using SyraTro.Data;
using SyraTro.Logging;
using System.IO;


namespace SyraTro.Reel
{
    public class ReportFilesConfiguration
    {
        private string parameterBasePath;
        
        public ReportFilesConfiguration(string basePath)
        {
            parameterBasePath = basePath;
        }


        public string FopDirectoryParameter { get; set; }
        public string FopPath
        {
            get
            {
                return GetLocalPathFromParameter(FopDirectoryParameter, true);
            }
        }

        public string FopBatFile
        {
            get
            {
                // FopDirectoryParameter must not be null; Path.Combine throws on null. The file is
                // started as "java -jar", so it is FOP's jar, which finds its libraries from the FOP
                // folder (the working folder while FOP runs).
                string fopBatFile = Path.Combine(FopDirectoryParameter, @"fop.jar");
                return GetLocalPathFromParameter(fopBatFile, false);
            }
        }

        public string FopConfigFileParameter { get; set; }
        public string FopConfigFile
        {
            get { return GetLocalPathFromParameter(FopConfigFileParameter, false); }
        }

        public string StylesheetFileParameter { get; set; }
        public string StylesheetFile
        {
            get { return GetLocalPathFromParameter(StylesheetFileParameter, false); }
        }

        public string JavaPathParameter { get; set; }
        public string JavaPath
        {
            get { return GetLocalPathFromParameter(JavaPathParameter, true); }
        }

        public string VeltaTorLogoFileParameter { get; set; }
        public string VeltaTorLogoFileUri
        {
            get
            {
                string logoFile = GetLocalPathFromParameter(VeltaTorLogoFileParameter, false);
                if (logoFile != null)
                {
                    // Only non-null paths are converted, e.g. C:\Data\logo.png becomes
                    // C:/Data/logo.png; a missing file stays null.
                    logoFile = logoFile.Replace('\\', '/');
                }
                return logoFile;
            }
        }

        public string CustomerLogoFileParameter { get; set; }
        public string CustomerLogoFileUri
        {
            get
            {
                string logoFile = GetLocalPathFromParameter(CustomerLogoFileParameter, false);
                if (logoFile != null)
                {
                    logoFile = logoFile.Replace('\\', '/');
                }
                return logoFile;
            }
        }


        /// <summary>
        /// Path.Combine returns pathParameter unchanged when it is already rooted and throws on a
        /// null parameter. The combined path must be absolute for the Uri constructor, and
        /// LocalPath turns it back into a plain local path. With isDirectory true an existing
        /// directory is accepted, but an existing file there is returned too; with false only a
        /// file counts. E.g. base C:\Params and fop\fop.xconf give C:\Params\fop\fop.xconf when
        /// that file exists, else null.
        /// </summary>
        private string GetLocalPathFromParameter(string pathParameter, bool isDirectory)
        {
            Uri combinedUri = new Uri(Path.Combine(parameterBasePath, pathParameter));
            string localPath = combinedUri.LocalPath;

            if ((isDirectory) && (Directory.Exists(localPath)))
            {
                //Location exists
                return localPath;
            }
            else if (File.Exists(localPath))
            {
                //File exists
                return localPath;
            }

            return null;
        }
    }
}
