/*
 * Polls a configured web page for .zip links and turns each new one into a .dfref reference file
 * in the NEW folder below the local root. Main loads the configuration and waits until the
 * DataServer's diagnostic interface accepts a connection. It then starts FetchReels on a thread,
 * which repeats a pass every Interval minutes. Depending on the configuration, a reference points
 * at an external protocol location, at the current order folder read from a TC job info XML, or at
 * a zip downloaded here. Each pass also deletes reference files in INSERTED whose links have
 * disappeared and tells the DataServer about new or removed reels.
 */
using SyraTro.Logging;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Xml;
using System.Xml.Linq;

namespace SyraTro.Data.Fetch
{
	internal class ReelFetch
	{
		// Members
		#region Members

		private static Thread _fetchThread;
		/// <summary>
		/// Checked by FetchReels before each pass; the loop ends only once it is true.
		/// </summary>
		private static bool _terminateThread;
		/// <summary>
		/// Both folder paths are set in Main before the fetch thread starts and are only read
		/// afterwards.
		/// </summary>
		private static string _newFetchDirPath;
		private static string _insertedDirPath;
		/// <summary>
		/// Created in Main; FetchReels uses it only after a pass created or deleted reels, and it
		/// connects lazily.
		/// </summary>
		private static FetchDataServerAccess dataServerAccess = null;
		private static FetchDiagnosticAccess diagnosticAccess = null;
		/// <summary>
		/// Kept across passes so the DataServer connection is opened once; reset to false when a
		/// call throws, so the next pass with changes reconnects.
		/// </summary>
		private static bool isConnected = false;
		#endregion Members

		// Constants
		private const long MAX_LOGFILE_SIZE = 1048576;    // Maximum logfile size 1 MB

		/// <summary>
		/// Used by Main to show or hide the console window according to the configured
		/// WindowVisibleState.
		/// </summary>
		[DllImport("user32.dll")]
		private static extern bool ShowWindow(IntPtr Handle, int showState);

		[DllImport("kernel32.dll")]
		public static extern IntPtr GetConsoleWindow();

		public ReelFetch() { }

		/// <summary>
		/// Main returns right after starting the fetch thread; a new Thread is a foreground thread
		/// by default, so the process keeps running. A failed config load exits before any folder
		/// or connection is set up.
		/// </summary>
		static void Main(string[] args)
		{
			// The config file is the first argument, relative to the executable's folder.
			Configuration.ConfigFile = new Uri(new Uri(Assembly.GetEntryAssembly().Location), args.Length >= 1 ? args[0] : "ReelFetch.xml");
			// Resolving against the executable's file URI replaces its file name: with
			// C:\app\ReelFetch.exe and no argument the config is C:\app\ReelFetch.xml, while an
			// absolute path argument is used as it is.
			if (!Configuration.LoadConfigFromFile())
			{
				ConsoleWriteLine(string.Format("Unable to read configuration file parameters {0}", Configuration.ConfigFile));
				return;
			}
			// ShowWindow needs the loaded configuration, so it comes after LoadConfigFromFile.
			ShowWindow(GetConsoleWindow(), Configuration.WindowVisibleState);

			// The reel links go where the data server reads them: NEW and INSERTED below the local root.
			_newFetchDirPath = Path.Combine(Configuration.LocalRootPath, "NEW");
			_insertedDirPath = Path.Combine(Configuration.LocalRootPath, "INSERTED");
			dataServerAccess = new FetchDataServerAccess(Configuration.IP, Configuration.Port);
			// The status handler is attached before any Connect call, so the first connection
			// change is already logged.
			dataServerAccess.ConnectStatusChangedEvent += DataServer_ConnectStatusChangedEvent;
			diagnosticAccess = new FetchDiagnosticAccess(Configuration.IP, Configuration.Port);
			// Every pass reports to the DataServer's diagnostics, so the fetch starts once it answers.
			while (true)
			{
				try
				{
					// The loop only ends when Connect returns true; a false result or an exception
					// waits 5000 ms and tries again, with no limit on attempts.
					if (diagnosticAccess.Connect())
						break;
				}
				catch (Exception e)
				{
					WriteExceptionMessage("Diagnostic access to the DataServer failed", e.ToString());
				}
				Thread.Sleep(5000);
			}

			_fetchThread = new Thread(FetchReels);
			_fetchThread.Start();
		}

		internal static void WriteMessage(Log.LogLevel theLevel, string text)
		{
			DateTime now = DateTime.Now;
			// Milliseconds are zero-padded to three digits, so 7 ms appears as 007 after the
			// seconds.
			string dispText = string.Format("{0}.{1} {2}", now.ToString("yyyy-MM-dd_hh:mm:ss"), now.Millisecond.ToString("000"), text);

			ConsoleWriteLine(dispText);
			Log.Save(Log.LogType.F, theLevel, Configuration.AppName, dispText, "");
		}

		/// <summary>
		/// Uses the same timestamp as WriteMessage, but the exception text goes on separate console
		/// lines and into Log.Save's last argument, always at level S.
		/// </summary>
		internal static void WriteExceptionMessage(string text, string msgText)
		{
			DateTime now = DateTime.Now;
			string dispText = string.Format("{0}.{1} {2}", now.ToString("yyyy-MM-dd_hh:mm:ss"), now.Millisecond.ToString("000"), text);
			ConsoleWriteLine(dispText);
			ConsoleWriteLine(string.Format("---> Exception:\n{0}", msgText));
			Log.Save(Log.LogType.F, Log.LogLevel.S, Configuration.AppName, dispText, msgText);
		}

		/// <summary>
		/// Writes to the console and also to ReelFetch.dll_&lt;AppName&gt;.log in Logging_Path, but
		/// only when that folder exists. Every exception is swallowed, so logging cannot break a
		/// caller.
		/// </summary>
		internal static void ConsoleWriteLine(string text)
		{
			try
			{
				Console.WriteLine(text);
				string logFilePath = Path.Combine(Configuration.Logging_Path, string.Format(@"ReelFetch.dll_{0}.log", Configuration.AppName));

				if (Directory.Exists(Configuration.Logging_Path))
				{
					if (File.Exists(logFilePath))
					{
						FileInfo info = new FileInfo(logFilePath);
						bool appendMode = true;
						// Once the file exceeds MAX_LOGFILE_SIZE it is overwritten instead of
						// appended, so at 1,048,577 bytes the next write leaves a file holding
						// only this line.
						if (info.Length > MAX_LOGFILE_SIZE)
						{
							appendMode = false;
						}
						using (StreamWriter sw = new StreamWriter(logFilePath, appendMode))
						{
							sw.WriteLine(text);
						}
					}
					else
					{
						using (StreamWriter sw = new StreamWriter(logFilePath, false))
						{
							sw.WriteLine(text);
						}
					}
				}
			}
			catch { }
		}

		/// <summary>
		/// Returns the .zip links found in the page's anchors, in page order with duplicates kept.
		/// Download errors are not caught here and end the caller's pass.
		/// </summary>
		private static List<string> ReadLinksFromWebsite(string uriString)
		{
			List<string> listLinks = new List<string>();

			// für lange Dateien und grosse Dateienmengen timeout setzen
			TimedWebClient webClient = new TimedWebClient();
			webClient.Timeout = 1200 * 1000; // 20 Minuten

			// Proxy einstellen
			webClient.Proxy = WebRequest.DefaultWebProxy;

			// Download der Website in den Stream
			string html = webClient.DownloadString(uriString);
			// A page with no .zip links yields an empty list, which makes FetchReels treat every
			// inserted reel as gone.
			if (html != "")
			{
				// Trennzeichen für die Links aufsplitten
				string[] linkPrefix = { "<a href", "<A HREF" };

				// Each fragment after a separator starts with "=" and holds the quoted link.
				string[] htmlSplitted = html.Split(linkPrefix, StringSplitOptions.RemoveEmptyEntries);
				// Only the two exact spellings split the page; mixed case such as <a HREF, or a
				// space before '=', leaves that anchor unmatched.
				foreach (string link in htmlSplitted)
				{
					if (link.StartsWith("="))
					{
						try
						{
							// extract actual link: the text between the first two quotes
							string realLink = link.Substring(link.IndexOf('\"') + 1, link.IndexOf('\"', link.IndexOf('\"') + 1) - link.IndexOf('\"') - 1);
							string ext = Path.GetExtension(realLink).ToLower();
							if (realLink != string.Empty)
							{
								// The extension is compared in lower case, so .ZIP links are kept
								// too.
								if (ext == ".zip")
								{
									// soll verarbeitet werden
									listLinks.Add(realLink);
								}
							}
						}
						catch { }
					}
				}
			}
			return listLinks;
		}

		/// <summary>
		/// True only for paths strictly inside the local root, ignoring case. With root C:\data the
		/// prefix becomes C:\data\, so C:\data\Order12 passes, C:\database fails because the
		/// separator is part of the prefix, and C:\data itself fails the length check. Callers pass
		/// paths already run through GetFullPath, so .. segments are resolved first.
		/// </summary>
		private static bool IsBelowLocalRoot(string fullPath)
		{
			string root = Path.GetFullPath(Configuration.LocalRootPath + @"/");
			if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()))
			{
				root += Path.DirectorySeparatorChar;
			}
			return fullPath.Length > root.Length && fullPath.StartsWith(root, StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>
		/// Logs and returns false instead of throwing, so callers only branch on the result.
		/// </summary>
		private static bool DownloadFileFromWebsite(string uri, string fileName)
		{
			try
			{
				WebClient webClient = new WebClient();

				// Proxy einstellen
				webClient.Proxy = WebRequest.DefaultWebProxy;

				// Download der Datei ins File
				webClient.DownloadFile(uri, fileName);
			}
			catch (Exception e)
			{
				WriteExceptionMessage("Error in DownloadFileFromWebsite ", e.ToString());
				return false;
			}
			return true;
		}

		/// <summary>
		/// Returns true only when the downloaded file ended up at localFilePath. A null or empty
		/// argument or UriString returns false before anything is touched.
		/// </summary>
		private static bool DownloadZipAndStore(string link, string localFilePath)
		{
			if (Configuration.UriString == null || Configuration.UriString == "" || link == null || link == "" || localFilePath == null || localFilePath == "")
			{
				return false;
			}
			Uri url = new Uri(Configuration.UriString);
			Uri baseURI = url;
			Uri href = new Uri(baseURI, link);
			// The download goes to a .tmp file first, so an existing zip is only replaced after a
			// complete download. Only the extension changes, whatever its case.
			string localFileTmp = Path.ChangeExtension(localFilePath, ".tmp");
			WriteMessage(Log.LogLevel.D, String.Format("Try to download ZIP file:{0}", link));
			if (DownloadFileFromWebsite(href.AbsoluteUri, localFileTmp))
			{
				// The last download time is reported as soon as the transfer succeeded, before the
				// file is moved.
				diagnosticAccess.SetReelFetchLastDownloadTime(Configuration.UriString, DateTime.Now);
				if (File.Exists(localFileTmp))
				{
					// nun ggf. remove der anderen Datei durchführen
					if (File.Exists(localFilePath))
					{
						int tries = 0;
						// Only a Delete that returns without error but leaves the file in place is
						// repeated; a Delete that throws ends the method with that exception.
						do
						{
							File.Delete(localFilePath);
							if (!File.Exists(localFilePath))
							{
								break;
							}
						} while (tries++ < 3);  // one attempt plus up to 3 retries
					}
					// If the old zip survived all attempts, the .tmp file stays and false is
					// returned.
					if (!File.Exists(localFilePath))
					{
						File.Move(localFileTmp, localFilePath);
						return true;
					}
					WriteMessage(Log.LogLevel.E, "downloaded file seems to be damaged. Original file can not be deleted");
				}
			}
			else
			{
				WriteMessage(Log.LogLevel.E, "downloaded file is damaged or can not be downloaded.");

			}
			return false;
		}

		/// <summary>
		/// Runs the passes on the thread started by Main. dictExtractedDirFromLink holds this
		/// pass's links, keyed by their INSERTED .dfref path. dictCurrentExtractedDirFromLink
		/// survives passes and remembers the folder of each inserted file that was still linked, so
		/// the folder can be deleted once the link is gone. currentOrderDir also survives, so an
		/// empty TC job info reply reuses the last order folder.
		/// </summary>
		private static void FetchReels()
		{
			Dictionary<string, string> dictExtractedDirFromLink = new Dictionary<string, string>();
			Dictionary<string, string> dictCurrentExtractedDirFromLink = new Dictionary<string, string>();

			string currentOrderDir = null;

			while (!_terminateThread)
			{
				bool newReelsCreated = false;
				try
				{
					WriteMessage(Log.LogLevel.L, "Run Fetch ...");
					// The try time is reported before the page is read; the update time only after
					// the links were read successfully.
					diagnosticAccess.SetReelFetchLastTryTime(Configuration.UriString, DateTime.Now);
					if (!Directory.Exists(Configuration.LocalRootPath))
					{
						Directory.CreateDirectory(Configuration.LocalRootPath);
					}
					List<string> listLinks = ReadLinksFromWebsite(Configuration.UriString);
					string reelFileNameOnly = null;
					string resultFileName = null;
					string resultFile = null;
					string resultFileInserted = null;
					bool newProgramFile = false;
					string externalSource = null;
					diagnosticAccess.SetReelFetchLastUpdateTime(Configuration.UriString, DateTime.Now);
					foreach (string link in listLinks)
					{
						// classic
						if (link.Contains('/'))
						{
							// The name keeps everything after the first separator: reels/A_B_C.zip
							// gives A_B_C.zip, and srv\share\A_B_C.zip gives share/A_B_C.zip. In
							// the '/' case later backslashes stay as they are.
							reelFileNameOnly = link.Substring(link.IndexOf('/') + 1);
						}
						else if (link.Contains('\\'))
						{
							// neuer Link von SteelCam als UNC Link
							reelFileNameOnly = link.Substring(link.IndexOf('\\') + 1);
							reelFileNameOnly = reelFileNameOnly.Replace('\\', '/');
						}
						else
						{
							reelFileNameOnly = link;
						}
						// unterster Ordner muss angebunden werden
						// Extract last folder from ZIP-File-Name
						if (link.IndexOf('_') == link.LastIndexOf('_'))
						{
							// Equal indexes mean zero or one underscore in the whole link, folder
							// part included, so no folder name can be cut out.
							WriteMessage(Log.LogLevel.W, string.Format("Link {0} has no folder between two underscores", link));
							continue;
						}
						// The folder is the text between the first and the last underscore:
						// reels/X_Order12_R1.zip gives Order12, and X_A_B_R1.zip gives A_B.
						string extractDirPrev = link.Substring(link.IndexOf('_') + 1, link.LastIndexOf('_') - link.IndexOf('_') - 1);
						string extractDir = Path.GetFullPath(Configuration.LocalRootPath + @"/" + extractDirPrev);
						// A folder such as .. resolves above the root after GetFullPath and is
						// skipped here.
						if (!IsBelowLocalRoot(extractDir))
						{
							WriteMessage(Log.LogLevel.W, string.Format("Link {0} points outside of the local root path", link));
							continue;
						}
						// X_Order12_R1.zip becomes X_Order12_R1.dfref, which is looked up in both
						// NEW and INSERTED.
						resultFileName = Path.GetFileNameWithoutExtension(reelFileNameOnly.Replace(@"\", @"/")) + ".dfref";
						resultFile = Path.Combine(_newFetchDirPath, resultFileName);
						resultFileInserted = Path.Combine(_insertedDirPath, resultFileName);
						// The key is the path in the inserted folder, because the cleanup below
						// compares against Directory.GetFiles of that folder. The value is
						// extractDir, the folder that gets deleted later.
						if (!dictExtractedDirFromLink.ContainsKey(resultFileInserted))
						{
							dictExtractedDirFromLink.Add(resultFileInserted, extractDir);
						}
						newProgramFile = false;
						externalSource = null;
						// A link whose reference already waits in NEW or already sits in INSERTED
						// is left alone; only unseen links are fetched.
						if (!File.Exists(resultFile))
						{
							// Programmfile does not exist 
							// fetch it
							if (!File.Exists(resultFileInserted))
							{
								WriteMessage(Log.LogLevel.I, String.Format("Reel link does not exist:{0}", reelFileNameOnly));
								// Three exclusive sources, checked in this order: an external
								// protocol location, the TC job info order folder, or a download
								// into the local root. The first two only write a reference and
								// download nothing.
								if (Configuration.ExternalProtocolLocation != null && Configuration.ExternalProtocolLocation != "")
								{
									WriteMessage(Log.LogLevel.D, @"Setting ExternalProtocolLocation is set:" + Configuration.ExternalProtocolLocation);
									newProgramFile = true;
									// The reference points to the same relative reel name below
									// the external location.
									externalSource = Path.Combine(Configuration.ExternalProtocolLocation, reelFileNameOnly);
									WriteMessage(Log.LogLevel.D, "extern.Reel Uri:" + externalSource);
								}
								else
								{
									string tcDir;
									if (Configuration.UriTCJobInfo != null && Configuration.UriTCJobInfo != "")
									{
										// A non-empty reply replaces the remembered order folder;
										// an empty one keeps the previous value, which may come
										// from an earlier pass.
										tcDir = GetCurrentOrderDirFromTCInfo();
										if (tcDir != null && tcDir != "")
										{
											currentOrderDir = tcDir;
										}
										WriteMessage(Log.LogLevel.T, "Result from TCJobInfo Request is equal to");
										if (currentOrderDir != null && currentOrderDir != "")
										{
											// with steelcam ftp server the link is based at the current order
											// check only for link contain currentOrderDir
											Uri orderUri = new Uri(currentOrderDir);
											// The last URI segment is the order name, e.g. Order12
											// for D:/jobs/Order12.
											string[] folders = orderUri.Segments;
											if (folders != null && folders.Length != 0)
											{
												string order = folders[folders.Length - 1];
												if (reelFileNameOnly.Contains(order))
												{
													// The order name must be followed by a separator in
													// the reel name: with order Order12,
													// share/Order12/R1.zip gives the data source R1.zip,
													// while share/Order12b.zip is rejected.
													char separator = reelFileNameOnly[reelFileNameOnly.IndexOf(order) + order.Length];
													if (separator == '/' || separator == '\\')
													{
														string dataSource = reelFileNameOnly.Substring(reelFileNameOnly.IndexOf(order) + order.Length + 1);
														newProgramFile = true;
														WriteMessage(Log.LogLevel.D, "Result from TCJobInfo Request is " + currentOrderDir + ", Link is " + dataSource);
														externalSource = Path.Combine(currentOrderDir, dataSource);
														WriteMessage(Log.LogLevel.D, "extern.Reel Uri:" + externalSource);
													}
													else
													{
														WriteMessage(Log.LogLevel.L, "result of tcreply does not match the reel path");
													}
												}
												else
												{
													WriteMessage(Log.LogLevel.L, "result of tcreply does not contain the reel path");
												}
											}
											else
											{
												WriteMessage(Log.LogLevel.D, "Result from TCJobInfo Request is set but equals empty");
											}
										}
										else
										{
											WriteMessage(Log.LogLevel.D, "Result from TCJobInfo Request is set but equals null");
										}
									}
									else
									{
										WriteMessage(Log.LogLevel.D, @"Setting UriTCJobInfo is not set");
										// The zip is stored at the local root joined with the reel
										// name, while extractDir is created first when inside the
										// root and otherwise only checked for existence.
										string extractLocalDir = Path.GetFullPath(Configuration.LocalRootPath + @"/" + reelFileNameOnly);
										bool insideRoot = IsBelowLocalRoot(extractLocalDir);
										if (insideRoot && !Directory.Exists(extractDir))
										{
											Directory.CreateDirectory(extractDir);
										}

										if (!insideRoot)
										{
											WriteMessage(Log.LogLevel.W, string.Format("File {0} is outside of the local root path", extractLocalDir));
										}
										else if (Directory.Exists(extractDir))
										{
											// On success the reference holds the reel name
											// relative to the local root.
											if (DownloadZipAndStore(link, extractLocalDir))
											{
												newProgramFile = true;

												// es wird ein Programm upgedated: die neue Datei schreiben
												// neues Programm ist angekommen, dieses bei Gelegenheit suchen
												externalSource = reelFileNameOnly;
												WriteMessage(Log.LogLevel.D, "ZIP File successfully transferred. Set program name to programs.xml");
											}
											else
											{
												WriteMessage(Log.LogLevel.W, string.Format("Error while downloading file {0}", extractLocalDir));
											}
										}
										else
										{
											WriteMessage(Log.LogLevel.W, string.Format("Directory {0} does not exist", extractDir));
										}
									}
								}
								// The reference is written only if NEW does not hold it yet, and
								// its whole content is externalSource.
								if (newProgramFile)
								{
									// Datei im rootVerzeichnis erstellen
									WriteMessage(Log.LogLevel.L, @"Create Reel Result File in SyraTro");
									if (!Directory.Exists(_newFetchDirPath))
									{
										Directory.CreateDirectory(_newFetchDirPath);
									}

									if (!File.Exists(resultFile))
									{
										StreamWriter sw = File.CreateText(resultFile);
										sw.Write(externalSource);
										sw.Flush();
										sw.Close();
										WriteMessage(Log.LogLevel.L, "Successfully created dfref file");
										newReelsCreated = true;
									}
								}
							}
						}
					}
					// Alle Dateien in den _insertedDirPath löschen, die nicht unter _dictExtractedDirFromLink stehen
					List<string> listDeletedDirs = new List<string>();
					if (Directory.Exists(_insertedDirPath))
					{
						// A file counts as still linked only when its full path exactly matches,
						// case included, a key added during this pass.
						string[] files = Directory.GetFiles(_insertedDirPath, "*.dfref");
						if (files != null)
						{
							foreach (string filePath in files)
							{
								// nur wenn ein externer Source angebunden ist
								// ansonsten wollen wir, dass die files gelöscht werden
								if ((Configuration.ExternalProtocolLocation != null && Configuration.ExternalProtocolLocation != "") ||
									(Configuration.UriTCJobInfo != null && Configuration.UriTCJobInfo != ""))
								{
									// In external or TC job info mode an unlinked file also loses
									// the folder remembered for it, which is then reported as
									// deleted. That folder is known only if an earlier pass saw
									// the file here while its link was still listed.
									if (!dictExtractedDirFromLink.ContainsKey(filePath))
									{
										// file should not exists --> delete
										WriteMessage(Log.LogLevel.T, string.Format(@"Check for {0} to delete", filePath));
										// delete file and local directory
										try
										{
											if (dictCurrentExtractedDirFromLink.ContainsKey(filePath))
											{
												if (Directory.Exists(dictCurrentExtractedDirFromLink[filePath]))
												{
													Directory.Delete(dictCurrentExtractedDirFromLink[filePath], true);
													listDeletedDirs.Add(dictCurrentExtractedDirFromLink[filePath]);
													dictCurrentExtractedDirFromLink.Remove(filePath);
												}
											}
											File.Delete(filePath);
											WriteMessage(Log.LogLevel.T, string.Format("Successfully delete Reel file {0}", filePath));
										}
										catch (Exception e)
										{
											WriteExceptionMessage(string.Format("Deleting of file {0} or directory {1} failed", filePath, dictCurrentExtractedDirFromLink.ContainsKey(filePath) ? dictCurrentExtractedDirFromLink[filePath] : string.Empty), e.ToString());
										}
									}
									else
									{
										// wollen wir zurzeit behalten
										if (!dictCurrentExtractedDirFromLink.ContainsKey(filePath))
										{
											// Remembering the folder now lets a later pass delete
											// it once the link disappears.
											dictCurrentExtractedDirFromLink.Add(filePath, dictExtractedDirFromLink[filePath]);
										}
									}
								}
								else
								{
									// In download mode only the reference file is deleted; no
									// folder is removed and listDeletedDirs stays empty, so the
									// DataServer hears only about new reels.
									if (!dictExtractedDirFromLink.ContainsKey(filePath))
									{
										// file should not exists --> delete
										WriteMessage(Log.LogLevel.T, string.Format(@"Check for {0} to delete", filePath));
										// delete file and local directory
										try
										{
											File.Delete(filePath);
											WriteMessage(Log.LogLevel.T, string.Format("Successfully delete Reel file {0}", filePath));
										}
										catch (Exception e)
										{
											WriteExceptionMessage(string.Format("Deleting of file {0} or directory {1} failed", filePath, dictCurrentExtractedDirFromLink.ContainsKey(filePath) ? dictCurrentExtractedDirFromLink[filePath] : string.Empty), e.ToString());
										}
									}
								}
							}
						}
					}
					// notify DataServer
					// bei Erstinbetriebnahme Treeview fixen
					// bei neuen Programmen Db Access machen
					if (newReelsCreated || listDeletedDirs.Any())
					{
						// nur wenn neue files irgendwie angekommen sind
						if (dataServerAccess != null)
						{
							try
							{
								// The connection is opened only when there is something to report,
								// and it is kept for later passes.
								if (!isConnected)
								{
									isConnected = dataServerAccess.Connect();
								}
								if (isConnected)
								{
									if (newReelsCreated)
									{
										// es sind nun neue Reels ereingetreten
										dataServerAccess.CheckForNewReels();
									}
									if (listDeletedDirs.Any())
									{
										// check for removed programs
										dataServerAccess.CheckForDeletedReels(listDeletedDirs);
									}
								}
							}
							catch (Exception e)
							{
								// Dropping the flag makes the next pass with changes call Connect
								// again.
								isConnected = false;
								WriteExceptionMessage("Exception while calling Dataserver", e.ToString());
							}
						}
					}
				}
				catch (Exception e)
				{
					// Any exception, including a failed page read, ends the pass early and skips
					// the cleanup and the DataServer notification.
					WriteExceptionMessage("Exception occurred in main thread", e.ToString());
				}
				finally
				{
					// Clearing after every pass, failed ones included, keeps the dictionary
					// limited to links read in a single pass.
					dictExtractedDirFromLink.Clear();
					// With Interval 5 the thread waits 300,000 ms. The first pass runs right after
					// start, and a failed pass also waits the full interval.
					Thread.Sleep(Configuration.Interval * 60 * 1000); // Dauer zwischen den Downloads in min --> ms
				}
			}
		}

		/// <summary>
		/// Returns the VolumeID folder from the TC job info XML with backslashes turned into '/'.
		/// It returns an empty string when the setting is empty, the download or parsing fails, the
		/// root is not Workspace, or the folder does not exist.
		/// </summary>
		private static string GetCurrentOrderDirFromTCInfo()
		{
			if (Configuration.UriTCJobInfo != null && Configuration.UriTCJobInfo != "")
			{
				// additional steelcam parameter request required
				try
				{
					string currentDir = System.IO.Path.GetDirectoryName(new Uri(Assembly.GetEntryAssembly().Location).LocalPath);
					// The XML is saved next to the executable; an earlier copy is deleted first,
					// so the existence check below only sees this call's download.
					string tmpFile = currentDir + @"\TCJobInfo.xml";
					if (File.Exists(tmpFile))
					{
						File.Delete(tmpFile);
					}
					if (DownloadFileFromWebsite(Configuration.UriTCJobInfo, tmpFile))
					{
						if (File.Exists(tmpFile))
						{
							XElement infoFile;
							// With DTD processing prohibited and no resolver, the reply cannot
							// pull in external entities.
							XmlReaderSettings readerSettings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };
							using (XmlReader reader = XmlReader.Create(tmpFile, readerSettings))
							{
								infoFile = XElement.Load(reader);
							}
							// The temporary file is deleted right after loading; a failure here is
							// ignored because the content is already in memory.
							try
							{
								File.Delete(tmpFile);
							}
							catch { }
							if (infoFile != null)
							{
								if (infoFile.Name == "Workspace")
								{
									// steelCam xml file
									// Volume
									XElement volume = infoFile.Element("VolumeID");
									if (volume != null)
									{
										if (volume.Value != null && volume.Value != string.Empty)
										{
											// check if directory exists
											if (Directory.Exists(volume.Value))
											{
												// Problem: wird nur aktuellere Verzeichnis angeboten
												// Uri always uses a '/'
												if (volume.Value.Contains('\\'))
												{
													// For example \\server\jobs\Order12 becomes
													// //server/jobs/Order12.
													return volume.Value.Replace('\\', '/');
												}
												return volume.Value;
											}
										}
									}
								}
							}
						}
					}
				}
				catch
				{
					return string.Empty;
				}
			}
			return string.Empty;
		}

		/// <summary>
		/// Attached in Main to the data server's status event; it only logs the new state at level
		/// F.
		/// </summary>
		private static void DataServer_ConnectStatusChangedEvent(bool connected)
		{
			WriteMessage(Log.LogLevel.F, "Connecting to DataServer: " + connected.ToString());
		}
	}
}
