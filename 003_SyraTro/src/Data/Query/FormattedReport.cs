using System;
using System.IO;
using System.Xml;
using System.Xml.Xsl;
using System.Diagnostics;
using SyraTro.Logging;
using SyraTro.Reel;
namespace SyraTro.Data.Query
{
    /// <summary>
    /// Generating report output in the selected format using the provided XSL files of the handled reel and configuration
    /// from central server
    /// </summary>
    partial class FormattedReport
    {
        private ReportFilesConfiguration files;
        private bool showTraceWindow;
        /// <summary>
        /// Generate instance of FormattedReport for rendering of the report (xml)
        /// </summary>
        /// <param name="filesConfig">The ReportFilesConfiguration which defines the locations of the used files for formatting</param>
        /// <param name="showTrace">indicating if fop batch file should be shown while executing</param>
        public FormattedReport(ReportFilesConfiguration filesConfig, bool showTrace)
        {
            this.files = filesConfig;
            this.showTraceWindow = showTrace;
        }
        /// <summary>
        /// Renders the pdf report file using the intermediate formatted report result (xml) with the specified options.
        /// </summary>
        /// <param name="reportElem">The ReportElement containing the report information as the "source" for presentation
        /// in the specified output format like pdf.</param>
        /// <param name="currConfig">the ReportContentConfiguration set by central server as specified for each user as part of the configuration</param>
        /// <param name="openViewer">indicating if the pdf file should be opened after rendering.</param>
        /// <param name="cpyFile">switch indicating if a copy of the pdf should be copied after successful rendering is completed at the specified location
        /// indicated by cpyPdfPath parameter.
        /// </param>
        /// <param name="cpyPdfPath">the path indicating where the copy of the pdf should be stored if cpyFile is true</param>
        public bool RenderPdfProtocol(ReportElement reportElem, ReportContentConfiguration currConfig, bool openViewer, bool cpyFile, string cpyPdfPath)
        {
            // The method returns true only once the output file exists and the viewer or printer,
            // if requested, has started.
            bool retVal = false;

            string currentStylesheetDir = Directory.GetCurrentDirectory();

            try
            {
                string languageFile;
                string userLanguageFile;
                string mergedLanguageFile = null;
                string mergedTmp = null;
                string tmpXml = null;

                if (currConfig.GetLanguageFiles(out languageFile, out userLanguageFile))
                {
                    mergedLanguageFile = languageFile;
                    if (userLanguageFile != null)
                    {
                        // GetTempFileName creates an empty placeholder file. A sibling name with a
                        // .xml extension is derived from it, and both files are deleted after
                        // success.
                        mergedTmp = System.IO.Path.GetTempFileName();
                        tmpXml = Path.Combine(Path.GetTempPath(), Path.GetFileNameWithoutExtension(mergedTmp) + ".xml");
                        // If merging fails, the base language file is used unchanged, so the
                        // report still renders with the default translation.
                        if (currConfig.GetMergedLanguageFileContent(languageFile, userLanguageFile, tmpXml))
                        {
                            mergedLanguageFile = tmpXml;
                        }
                    }
                }

                string xmlRenderTmp = System.IO.Path.GetTempFileName();
                string xmlRender = Path.Combine(Path.GetTempPath(), Path.GetFileNameWithoutExtension(xmlRenderTmp) + ".xml");
                string xmlFopTmp = System.IO.Path.GetTempFileName();
                string xmlFop = Path.Combine(Path.GetTempPath(), Path.GetFileNameWithoutExtension(xmlFopTmp) + ".xml");
                string pdfFileTmp = System.IO.Path.GetTempFileName();
                string pdfFile = Path.Combine(Path.GetTempPath(), Path.GetFileNameWithoutExtension(pdfFileTmp) + ".pdf");

                reportElem.Save(xmlRender);
                
                // Both document() and embedded script are enabled for the stylesheet. The
                // translation and logo values are passed as paths or URIs, not as content.
                XsltSettings xsltSettings = new XsltSettings(true, true);
                XslCompiledTransform transform = new XslCompiledTransform();
                transform.Load(files.StylesheetFile, xsltSettings, new XmlUrlResolver());

                XsltArgumentList argsList = new XsltArgumentList();
                
                // paper definition (Height, Width, Margin) based on user configuration from central server DB:
                if (currConfig.PaperHeight != null && currConfig.PaperHeight != "")
                {
                    argsList.AddParam("paperHeight", "", currConfig.PaperHeight + currConfig.PaperUnit);
                }
                if (currConfig.PaperWidth != null && currConfig.PaperWidth != "")
                {
                    argsList.AddParam("paperWidth", "", currConfig.PaperWidth + currConfig.PaperUnit);
                }
                // width for this two values are left-right-equal and could differ from width, while height-top-bottom is equal
                if (currConfig.PaperMarginLeftRight != null && currConfig.PaperMarginLeftRight != "")
                {
                    argsList.AddParam("paperMarginLeftRight", "", currConfig.PaperMarginLeftRight + currConfig.PaperUnit);
                }
                // height for this two values are top-bottom-equal and could differ from height, while width-left-right is equal
                if (currConfig.PaperMarginTopBottom != null && currConfig.PaperMarginTopBottom != "")
                {
                    argsList.AddParam("paperMarginTopBottom", "", currConfig.PaperMarginTopBottom + currConfig.PaperUnit);
                }
                // Boolean switches reach the stylesheet as the TrueVal/FalseVal strings, because
                // XSLT parameters here are compared as text.
                argsList.AddParam("printNoHeader", "", currConfig.PrintNoHeader ? TrueVal : FalseVal);
                argsList.AddParam("printNoFooter", "", currConfig.PrintNoFooter ? TrueVal : FalseVal);
                if (mergedLanguageFile != null)
                {
                    argsList.AddParam("usedTranslation", "", mergedLanguageFile);
                }
                argsList.AddParam("reportUnit", "", currConfig.ReportUnit);
                argsList.AddParam("reportDateFormat", "", currConfig.ReportDateFormat);
                argsList.AddParam("reportTimeFormat", "", currConfig.ReportTimeFormat);
                // add paths of both logos:
                if (files.VeltaTorLogoFileUri != null)
                {
                    argsList.AddParam("veltaTorLogo", "", files.VeltaTorLogoFileUri);
                }
                if (files.CustomerLogoFileUri != null)
                {
                    argsList.AddParam("customerLogo", "", files.CustomerLogoFileUri);
                }
                //report subsection specification based on user configuration from central server DB:
                argsList.AddParam("reportOrderData", "", currConfig.ReportOrderData ? TrueVal : FalseVal);
                argsList.AddParam("reportNoFormatLength", "", currConfig.ReportNoFormatLength ? TrueVal : FalseVal);
                argsList.AddParam("reportRefImage", "", currConfig.ReportRefImage ? TrueVal : FalseVal);
                argsList.AddParam("reportProduction", "", currConfig.ReportProduction ? TrueVal : FalseVal);
                argsList.AddParam("reportLastStepProduction", "", currConfig.ReportLastStepProduction ? TrueVal : FalseVal);
                argsList.AddParam("reportStatistics", "", currConfig.ReportStatistics ? TrueVal : FalseVal);
                argsList.AddParam("reportIsUsesStatistics", "", currConfig.ReportIsUsesStatistics ? TrueVal : FalseVal);
                argsList.AddParam("reportClassesStatistics", "", currConfig.ReportClassesStatistics ? TrueVal : FalseVal);
                argsList.AddParam("reportLaneMaps", "", currConfig.ReportLaneMaps ? TrueVal : FalseVal);
                argsList.AddParam("reportReelId", "", currConfig.ReportReelId ? TrueVal : FalseVal);
                argsList.AddParam("reportReelBarcodeId", "", currConfig.ReportReelBarcodeId ? TrueVal : FalseVal);
                argsList.AddParam("reportReelProduction", "", currConfig.ReportReelProduction ? TrueVal : FalseVal);
                argsList.AddParam("reportReelStatistics", "", currConfig.ReportReelStatistics ? TrueVal : FalseVal);
                argsList.AddParam("reportReelMap", "", currConfig.ReportReelMap ? TrueVal : FalseVal);
                argsList.AddParam("reportReelSettings", "", currConfig.ReportReelSettings ? TrueVal : FalseVal);
                argsList.AddParam("reportReelMarkers", "", currConfig.ReportReelMarkers ? TrueVal : FalseVal);
                argsList.AddParam("reportReelTable", "", currConfig.ReportReelTable ? TrueVal : FalseVal);
                // This is the only section parameter passed as its ToString() value instead of
                // TrueVal/FalseVal.
                argsList.AddParam("reportDetailImages", "", currConfig.ReportDetailImages.ToString());
                argsList.AddParam("reportDefectTime", "", currConfig.ReportDefectTime ? TrueVal : FalseVal);

                // The writer must be closed before FOP starts, or FOP could read an incomplete
                // file.
                XmlWriter writer = XmlWriter.Create(xmlFop);
                transform.Transform(xmlRender, argsList, writer);
                writer.Close();

                Log.Save(Log.LogType.INFORMATION, Log.LogLevel.LOW, this, DisplayContent.QUERY_FORMATTING, DisplayContent.QUERY_FORMATTING_FILE);
                Process p = new Process();
                string commandArguments = "\"" + files.JavaPath + "\" -jar " + "\"" + files.FopBatFile + "\" \"" + xmlFop + "\" \"" + pdfFile + "\"";
                // The FOP configuration file is optional, and the -c switch is added only when one
                // is configured.
                if (files.FopConfigFile != null)
                {
                    commandArguments += " -c " + "\"" + files.FopConfigFile + "\"";
                }

                p.StartInfo.FileName = "cmd.exe";

                // /k keeps the console open so FOP output can be read. Otherwise the window is
                // hidden and closes when the command ends.
                if (showTraceWindow)
                {
                    p.StartInfo.Arguments = "/k " + commandArguments;
                }
                else
                {
                    p.StartInfo.Arguments = "/c " + commandArguments;
                    p.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                }

                Log.Save(Log.LogType.INFORMATION, Log.LogLevel.LOW, this, DisplayContent.QUERY_FORMATTING, DisplayContent.QUERY_FORMATTING_COMMAND + "\"" + files.FopPath + "\"");
                // FOP is run with its own folder as the current directory. The finally block
                // restores the earlier directory whether or not rendering succeeds, so other code
                // in this process is unaffected.
                Directory.SetCurrentDirectory(files.FopPath);
                Log.Save(Log.LogType.INFORMATION, Log.LogLevel.LOW, this, DisplayContent.QUERY_FORMATTING, DisplayContent.QUERY_FORMATTING_EXECUTING + files.FopBatFile + " " + commandArguments);
                bool pStart = p.Start();

                if (!pStart)
                {
                    throw new Exception(DisplayContent.QUERY_FORMATTING_EXCEPTION_RESTART);
                }

                // This blocks until cmd.exe exits. With the trace window (/k), cmd stays open
                // after FOP finishes, so this call returns only when the user closes that window.
                p.WaitForExit();

                // The exit code is not checked. A missing output file is the only sign that FOP
                // failed.
                if (!File.Exists(pdfFile))
                {
                    throw new Exception(DisplayContent.QUERY_FORMATTING_FILE_ERROR + " " + pdfFile + DisplayContent.QUERY_FORMATTING_EXCEPTION_RESTART);
                }

                if (cpyFile == true)
                {
                    try
                    {
                        if (!Directory.Exists(Path.GetDirectoryName(cpyPdfPath)))
                        {
                            Directory.CreateDirectory(Path.GetDirectoryName(cpyPdfPath));
                        }
                        // An existing copy is never overwritten, so the overwrite flag passed to
                        // Copy has no effect here. Copy or folder-creation errors are only logged
                        // as warnings and do not fail the rendering.
                        if (!File.Exists(cpyPdfPath))
                        {
                            File.Copy(pdfFile, cpyPdfPath, true);
                            Log.Save(Log.LogType.INFORMATION, Log.LogLevel.LOW, this, DisplayContent.QUERY_FORMATTING, DisplayContent.QUERY_FORMATTING_COPY_SUCCESSFUL + cpyPdfPath);
                        }
                    }
                    catch (Exception e1)
                    {
                        Log.Save(Log.LogType.WARNING, Log.LogLevel.HIGH, this, DisplayContent.QUERY_FORMATTING, DisplayContent.QUERY_FORMATTING_COPY_UNSUCCESSFUL + e1.ToString());
                    }
                }
                Log.Save(Log.LogType.INFORMATION, Log.LogLevel.LOW, this, DisplayContent.QUERY_FORMATTING, DisplayContent.QUERY_FORMATTING_READY_TO_PDF);

                // AutoPrint takes precedence over viewing: the shell "print" verb is used on the
                // file instead of opening it. Start throws when no application is registered for
                // the file, which ends in the outer catch, so the method returns false. It returns
                // false when a running viewer takes the file without a new process; that is no
                // failure.
                if (openViewer || currConfig.AutoPrint)
                {
                    Process viewerProcess = new Process();
                    viewerProcess.StartInfo.FileName = pdfFile;
                    if (currConfig.AutoPrint)
                    {
                        viewerProcess.StartInfo.Verb = "print";
                    }

                    viewerProcess.Start();
                }

                // Success is set before the temporary files are deleted. A failure while deleting
                // is logged but does not change the result.
                retVal = true;
                try
                {
                    if (mergedTmp != null)
                        File.Delete(mergedTmp);

                    if (tmpXml != null)
                        File.Delete(tmpXml);

                    File.Delete(xmlRenderTmp);

                    File.Delete(xmlRender);

                    File.Delete(xmlFopTmp);

                    File.Delete(xmlFop);

                    File.Delete(pdfFileTmp);

                    // CleanUp runs before Add, so the file just handed to the viewer or printer
                    // survives this call. It is left for a later cleanup instead of being deleted
                    // while it may still be open.
                    PdfGarbage.CleanUp();
                    PdfGarbage.Add(pdfFile);
                }
                catch (Exception e)
                {
                    Log.Save(Log.LogType.ERROR, Log.LogLevel.HIGH, this, DisplayContent.QUERY_FORMATTING, DisplayContent.QUERY_GARBAGE_COLLECTION_WARNING + e.ToString());
                }
            }
            catch (Exception e)
            {
                Log.Save(Log.LogType.ERROR, Log.LogLevel.HIGH, this, DisplayContent.QUERY_FORMATTING, DisplayContent.QUERY_RENDERING_ERROR + e.ToString());
                retVal = false;
            }
            finally
            {
                Directory.SetCurrentDirectory(currentStylesheetDir);
            }

            Log.Save(Log.LogType.INFORMATION, Log.LogLevel.NONE, this, DisplayContent.QUERY_FORMATTING, DisplayContent.QUERY_RENDERED_RETURN_VALUE + retVal.ToString());

            return retVal;
        }
    }
}
