/*
 * Serves summary, lookup and update requests over the shared DataDistributor.AvailableDataList,
 * which maps order ids to order data and, through GetReels, to each order's reels. Methods that
 * read or change that dictionary lock it first, so they run one at a time with any other code
 * locking the same object. The summary methods copy mode-filtered reel maps per order, the lookup
 * methods resolve case variants of ids, and UnlockReels and UpdatePackages change reel lock state
 * or rewrite reel prot zip files. The current order comes from the static _currOrderLocationId
 * when it is set, and otherwise from a TCJobInfo XML file downloaded from
 * Configuration.UriTCJobInfo. Exceptions are caught and logged, and the caller gets a default or
 * partial result.
 */
#region

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.ServiceModel;
using System.Xml.Linq;
using SyraTro.Logging;

#endregion

namespace SyraTro.Data.Distributor
{
  /// <summary>
  /// Holds no instance state, so every instance shares the static current-order id and the
  /// distributor's static data.
  /// </summary>
  internal class SummaryAccess : ISummaryAccess
  {
    public SummaryAccess()
    {
    }

    /// <summary>
    /// Static, so it is shared by all instances; an empty string means no current order location
    /// has been set. IsCurrentOrderInfoAvailable and GetCurrentOrderDirIdFromTCInfo read it.
    /// </summary>
    private static string _currOrderLocationId = "";
    public bool CheckConnection()
    {
      // Reports success without touching any data.
      return true;
    }

    /// <summary>
    /// Builds a per-client snapshot. It includes every order when orderIds is null and none when
    /// orderIds is an empty list. Each order keeps only the reels matching mode, and deleted reels
    /// are dropped unless getDeleted is set. Example: with mode Current and getDeleted false, reels
    /// A (current), B (current, deleted) and C (orig only) leave only A. If an exception occurs,
    /// the orders added before it are still returned.
    /// </summary>
    public ClientAvailableData GetSummary(List<string> orderIds, ReeldataMode mode, bool getDeleted, string client)
    {
      var availableData = new ClientAvailableData();
      DataDistributor.WriteMessage(Log.LogLevel.DEBUG, string.Format("Performing GetSummary for client \"{0}\"", client));
      // The lock is held for the whole walk, so other code that locks the same object cannot
      // change the dictionary during enumeration.
      lock (DataDistributor.AvailableDataList)
      {
        try
        {
          var sw = new Stopwatch();
          sw.Restart();
          if (DataDistributor.AvailableDataList != null)
          {
            foreach (var orderPair in DataDistributor.AvailableDataList)
            {
              if (orderPair.Value != null)
              {
                if (orderIds == null || orderIds.Contains(orderPair.Key))
                {
                  Dictionary<string, AvailableReelData> reels = null;
                  var orderReelPath = orderPair.Value.GetReels();
                  if (orderReelPath != null)
                  {
                    reels = new Dictionary<string, AvailableReelData>();
                    foreach (var reelPair in orderReelPath)
                    {
                      // A reel passes only when the flag that matches mode is set. Any mode other
                      // than Orig or Current keeps no reels.
                      if ((mode == ReeldataMode.Orig && reelPair.Value.IsOrig) || (mode == ReeldataMode.Current && reelPair.Value.IsCurrent))
                      {
                        if (getDeleted || !reelPair.Value.IsDeleted)
                        {
                          reels.Add(reelPair.Key, reelPair.Value);
                        }
                      }
                    }
                  }
                  // Orders whose GetReels returned null are still listed, with a null reel map.
                  var orderReels = new AvailableOrderReelData(orderPair.Value, reels);
                  availableData.Add(orderPair.Key, orderReels);
                }
              }
            }
            sw.Stop();
            DataDistributor.WriteMessage(Log.LogLevel.DEBUG, string.Format("Distributed AvailableData for client \"{0}\" ({1} ms)", client, sw.ElapsedMilliseconds));
          }
        }
        catch (Exception ex)
        {
          DataDistributor.WriteMessageAndException(Log.LogLevel.ERROR, string.Format("Exception while executing GetSummary for client \"{0}\".", client), ex.ToString());
        }
      }
      return availableData;
    }


    /// <summary>
    /// Same walk as GetSummary, but it covers every order, keeps deleted reels, and wraps each
    /// order as AvailableOrderReelPathData inside AvailableData.
    /// </summary>
    public AvailableData GetAdminSummary(ReeldataMode mode, string client)
    {
      var availableData = new AvailableData();
      lock (DataDistributor.AvailableDataList)
      {
        try
        {
          var sw = new Stopwatch();
          sw.Restart();
          if (DataDistributor.AvailableDataList != null)
          {
            foreach (var orderPair in DataDistributor.AvailableDataList)
            {
              if (orderPair.Value != null)
              {
                Dictionary<string, AvailableReelData> reels = null;
                var orderReelPath = orderPair.Value.GetReels();
                if (orderReelPath != null)
                {
                  reels = new Dictionary<string, AvailableReelData>();
                  foreach (var reelPair in orderReelPath)
                  {
                    if ((mode == ReeldataMode.Orig && reelPair.Value.IsOrig) || (mode == ReeldataMode.Current && reelPair.Value.IsCurrent))
                    {
                      reels.Add(reelPair.Key, reelPair.Value);
                    }
                  }
                }
                var orderReels = new AvailableOrderReelPathData(orderPair.Value, reels);
                availableData.Add(orderPair.Key, orderReels);
              }
            }
            sw.Stop();
            DataDistributor.WriteMessage(Log.LogLevel.DEBUG, string.Format("Distributed AvailableData for client \"{0}\" ({1} ms)", client, sw.ElapsedMilliseconds));
          }
        }
        catch (Exception e)
        {
          DataDistributor.WriteMessageAndException(Log.LogLevel.ERROR, string.Format("Exception while executing GetSummary for admin client \"{0}\".", client), e.ToString());
        }
      }
      return availableData;
    }


    public bool IsCurrentOrderInfoAvailable()
    {
      // Checks only the config flag and whether an id is stored; it does not check the id against
      // AvailableDataList.
      return Configuration.QUABERIAInternal || (_currOrderLocationId != null && _currOrderLocationId != "");
    }

    public bool IsCurrentOrderValid()
    {
      // When no location id is stored, this can trigger a download of TCJobInfo, so the call may
      // block for up to the web client timeout.
      var e = GetCurrentOrderDirIdFromTCInfo();
      return (e != string.Empty);
    }

    /// <summary>
    /// Returns the key of the first order whose ProtPath contains the current dir id as a
    /// substring, and "" when there is none or on error. Because the match is on a substring, the
    /// dictionary's enumeration order decides between several matching orders. The dir id is
    /// resolved inside the lock, so a TCJobInfo download holds the lock while it runs.
    /// </summary>
    public string GetCurrOrderId()
    {
      var orderId = "";
      try
      {
        lock (DataDistributor.AvailableDataList)
        {
          var e = GetCurrentOrderDirIdFromTCInfo();
          if (e != string.Empty)
          {
            if (DataDistributor.AvailableDataList != null)
            {
              foreach (var pair in DataDistributor.AvailableDataList)
              {
                if (pair.Value.ProtPath.Contains(e))
                {
                  orderId = pair.Key;
                  break;
                }
              }
            }
          }
        }
      }
      catch (Exception ex)
      {
        DataDistributor.WriteMessageAndException(Log.LogLevel.ERROR, "Exception while executing GetCurrOrderId.", ex.ToString());
      }
      return orderId;
    }


    /// <summary>
    /// Stores value as the current location id and returns the order id that
    /// DataDistributor.GetOrderIdForPathId maps it to. A null or empty value clears the stored id
    /// and returns null. On exception the result is null, but the stored id has already been
    /// replaced.
    /// </summary>
    public string SetCurrentOrderLocationId(string value)
    {
      string orderId = null;

      try
      {
        if ((value != null) && (value != ""))
        {
          lock (DataDistributor.AvailableDataList)
          {
            _currOrderLocationId = value;
            orderId = DataDistributor.GetOrderIdForPathId(value);
          }
        }
        else
          _currOrderLocationId = "";
      }
      catch (Exception ex)
      {
        DataDistributor.WriteMessageAndException(Log.LogLevel.ERROR, "Exception while executing SetCurrentOrderLocationId.", ex.ToString());
        orderId = null;
      }
      return orderId;
    }

    /// <summary>
    /// The order key must equal tOrder exactly, or its upper-case or lower-case form must equal
    /// tOrder. Example: key "Ab12" matches "AB12" and "ab12", but not "aB12". Reel ids are matched
    /// the same way inside the matched order. rOrder can be set while the method returns false,
    /// when the order matched but no reel did. The search then moves on to later orders, which can
    /// overwrite rOrder.
    /// </summary>
    public bool VerifyIds(string tOrder, string tReel, out string rOrder, out string rReel, string client)
    {
      rOrder = rReel = null;
      var found = false;
      try
      {
        lock (DataDistributor.AvailableDataList)
        {
          foreach (var orderPair in DataDistributor.AvailableDataList)
          {
            if (orderPair.Key.ToUpper() == tOrder || orderPair.Key == tOrder || orderPair.Key.ToLower() == tOrder)
            {
              rOrder = orderPair.Key;
              var reels = orderPair.Value.GetReels();
              if (reels != null)
              {
                if (reels.Any())
                {
                  foreach (var reelId in reels.Keys)
                  {
                    if (reelId.ToUpper() == tReel || reelId == tReel || reelId.ToLower() == tReel)
                    {
                      rReel = reelId;
                      found = true;
                      break;
                    }
                  }
                }
              }
              // Stops at the first order in which both the order and the reel matched.
              if (found) break;
            }
          }
        }
      }
      catch (Exception ex)
      {
        DataDistributor.WriteMessageAndException(Log.LogLevel.ERROR, string.Format("Exception while executing VerifyIds for client \"{0}\".", client), ex.ToString());
      }
      return found;
    }

    /// <summary>
    /// Scans the reels of every order for one whose CustomerReelId, upper-cased, equals testId, so
    /// only an upper-case testId can match. The first hit in enumeration order sets both out
    /// values; when nothing matches, both stay null.
    /// </summary>
    public bool SearchForReel(string testId, out string rOrder, out string rReel, string client)
    {
      rOrder = rReel = null;
      var found = false;

      try
      {
        lock (DataDistributor.AvailableDataList)
        {
          if (DataDistributor.AvailableDataList != null)
          {
            foreach (var orderPair in DataDistributor.AvailableDataList)
            {
              var reels = orderPair.Value.GetReels();
              if (reels != null)
              {
                foreach (var reelPair in reels)
                {
                  // check all the reels, if found, store the reel path and break
                  if (reelPair.Value.CustomerReelId.ToUpper() == testId)
                  {
                    rReel = reelPair.Key;
                    rOrder = orderPair.Key;
                    found = true;
                    break;
                  }
                }
              }
              if (found) break;
            }
          }
        }
      }
      catch (Exception ex)
      {
        DataDistributor.WriteMessageAndException(Log.LogLevel.ERROR, string.Format("Exception while executing VerifyIds for client \"{0}\".", client), ex.ToString());
      }
      return found;
    }

    /// <summary>
    /// Unlocks each listed reel of the order that exists and is currently locked, and registers it
    /// with UnlockProtFileManager together with its prot path. Returns true if at least one reel
    /// was unlocked. Unknown ids, reels that are already unlocked, and a null orderId or reelIds
    /// are skipped without logging.
    /// </summary>
    public bool UnlockReels(string orderId, string client, List<string> reelIds)
    {
      bool result = false;
      try
      {
        if (reelIds != null)
        {
          lock (DataDistributor.AvailableDataList)
          {
            if (DataDistributor.AvailableDataList != null && orderId != null)
            {
              // search order
              if (DataDistributor.AvailableDataList.ContainsKey(orderId))
              {
                var reelData = DataDistributor.AvailableDataList[orderId].GetReels();
                if (reelData != null)
                {
                  var addedReels = new List<string>();
                  // search each reel... we are already in a lock, so this should be safe
                  foreach (var reelId in reelIds)
                  {
                    if (reelData.ContainsKey(reelId))
                    {
                      if (reelData[reelId].Locked)
                      {
                        Log.Save(Log.LogType.LOCKER, Log.LogLevel.DEBUG, this, "UnlockReels", string.Format("{0} and {1} and {2}", reelId, reelData, reelData.Count));
                        // Unlock runs before the prot file is handed to UnlockProtFileManager, all
                        // under the same lock.
                        reelData[reelId].Unlock();
                        result = true;
                        addedReels.Add(reelId);
                        DataDistributor.UnlockProtFileManager.Add(orderId, reelId, reelData[reelId].ReelProtPath);
                      }
                    }
                  }
                }
              }
            }
          }
        }
      }
      catch (Exception ex)
      {
        DataDistributor.WriteMessageAndException(Log.LogLevel.ERROR, string.Format("Exception while executing UnlockReels for client \"{0}\".", client), ex.ToString());
      }
      return result;
    }

    /// <summary>
    /// For each listed reel found in the order, rewrites the reel's zip at ReelProtPath. Entries
    /// whose names contain "-ProtectivePackage" are replaced by the file at cfgPathToProtFile[0]. A
    /// successful rewrite sets result to true. Result is reset to false only when the cfg PROT file
    /// is missing or an exception reaches the outer catch, so a failure inside the inner try leaves
    /// the value from earlier reels.
    /// </summary>
    public bool UpdatePackages(string orderId, List<string> reelIds)
    {
      var result = false;
      try
      {
        lock (DataDistributor.AvailableDataList)
        {
          if (DataDistributor.AvailableDataList != null)
          {
            if (orderId != null)
            {
              // search order
              if (DataDistributor.AvailableDataList.ContainsKey(orderId))
              {
                var reelData = DataDistributor.AvailableDataList[orderId].GetReels();
                if (reelData != null && reelIds != null)
                {
                  // search each reel... we are already in a lock, so this should be safe
                  foreach (var reelId in reelIds)
                  {
                    if (reelData.ContainsKey(reelId))
                    {
                      var cfgPathToProtFile = DataDistributor.DataPathManager.GetProtFilePathFromExtPackagePath(reelData[reelId].ReelProtPath);
                      var extPathToProtFile = DataDistributor.DataPathManager.GetProtFilePathFromExtPackagePath(
                                reelData[reelId].ReelProtPath);
                      // Backup path next to the prot file. It is used to roll back a failed
                      // rewrite and is always removed in the finally block.
                      string tempFileName = reelData[reelId].ReelProtPath + ".tmp";
                      if (cfgPathToProtFile != null && cfgPathToProtFile.Length > 0 &&
                          extPathToProtFile != null && extPathToProtFile.Length > 0)
                      {
                        if (!File.Exists(cfgPathToProtFile[0]))
                        {
                          DataDistributor.WriteMessage(Log.LogLevel.ERROR, "Unable to access PROT file");
                          result = false;
                        }
                        else
                        {
                          // The backup copy is made before the zip is opened for writing, so the
                          // catch block can restore the untouched original.
                          try
                          {
                            //save off to temp file
                            File.Copy(reelData[reelId].ReelProtPath, tempFileName, true);

                            if (File.Exists(extPathToProtFile[0]))
                            {
                              if (File.Exists(tempFileName))
                              {
                                ZipStorer Zip = ZipStorer.Open(reelData[reelId].ReelProtPath,
                                                                        FileAccess.ReadWrite);
                                if (Zip != null)
                                {
                                  string searchStr = "-ProtectivePackage";
                                  List<ZipStorer.ZipFileEntry> entries = Zip.ReadCentralDir();
                                  // A zip with zero or one entry is treated as unreadable, and the
                                  // rewrite is aborted through the throw below, which restores the
                                  // backup.
                                  if (entries != null && entries.Count > 1)
                                  {
                                    var entriesToDelete = new List<ZipStorer.ZipFileEntry>();
                                    foreach (var entry in entries)
                                    {
                                      if (entry.FilenameInZip.Contains(searchStr))
                                      {
                                        entriesToDelete.Add(entry);
                                      }
                                    }
                                    // Old entries are removed before the add so that the archive
                                    // does not end up with two entries under the same name.
                                    ZipStorer.RemoveEntries(ref Zip, entriesToDelete);
                                    // Adds the cfg file uncompressed, under the bare name
                                    // "-ProtectivePackage", with an empty comment.
                                    Zip.AddFile(ZipStorer.Compression.Store, cfgPathToProtFile[0], searchStr, "");
                                    Zip.Close();
                                    Zip = null;
                                    result = true;
                                  }
                                  else
                                  {
                                    DataDistributor.WriteMessageAndException(Log.LogLevel.ERROR,
                                      string.Format("Unable to read any files from reel prot file {0}", reelData[reelId].ReelProtPath),
                                                            "");
                                    Zip.Close();
                                    Zip = null;
                                    // The throw exists only to reach the inner catch, which
                                    // restores the backup. The plain exception carries no message;
                                    // the log line above holds the detail.
                                    throw new Exception();
                                  }
                                }
                                else
                                {
                                  DataDistributor.WriteMessageAndException(Log.LogLevel.ERROR,
                                      string.Format("Unable to open reel prot file {0} for writing using the cfg file",
                                                    reelData[reelId].ReelProtPath), "");
                                  throw new Exception();
                                }
                              }
                              else
                              {
                                DataDistributor.WriteMessageAndException(Log.LogLevel.ERROR,
                                  string.Format("Temporary reel prot file {0} does not exist - abandonning changes", tempFileName), "");
                                throw new Exception();
                              }
                            }
                            else
                            {
                              DataDistributor.WriteMessageAndException(Log.LogLevel.ERROR,
                                                    string.Format("Could not find reel prot file {0}", extPathToProtFile[0]),
                                                    "");
                              throw new Exception();
                            }
                          }
                          catch (Exception ex)
                          {
                            //In case of fire, break glass
                            if (File.Exists(extPathToProtFile[0]))
                            {
                              if (File.Exists(tempFileName))
                              {
                                // Overwrites the possibly half-written zip with the backup, but
                                // only when both the external prot file and the backup exist.
                                File.Copy(tempFileName, reelData[reelId].ReelProtPath, true);
                              }
                            }
                            DataDistributor.WriteMessageAndException(Log.LogLevel.ERROR,
                              string.Format("Unable to update protectivepackage {0} from cfg file. RVW data may not reflect real shipping contents.", extPathToProtFile[0]),
                                                    ex.ToString());
                          }
                          finally
                          {
                            // Runs after both success and failure, so the backup does not outlive
                            // the call unless the delete itself fails.
                            if (File.Exists(tempFileName))
                            {
                              File.Delete(tempFileName);
                            }
                          }
                        }
                      }
                      else
                        DataDistributor.WriteMessageAndException(Log.LogLevel.ERROR, "Could not get PROT file paths", "");
                    }
                  }
                }
              }
            }
          }
        }
      }
      catch (Exception ex)
      {
        DataDistributor.WriteMessageAndException(Log.LogLevel.ERROR,
                                                string.Format("Exception while executing UpdatePackages for order {0}.",
                                                              orderId), ex.ToString());
        result = false;
      }
      return result;
    }

    /// <summary>
    /// Downloads uri into fileName using a 5000 timeout on TimedWebClient and the system default
    /// proxy. Any exception gives false and is not logged.
    /// </summary>
    private bool DownloadFileFromWebsite(string uri, string fileName)
    {
      try
      {
        TimedWebClient myWebClient = new TimedWebClient();
        myWebClient.Timeout = 5000;
        myWebClient.Proxy = WebRequest.DefaultWebProxy;

        myWebClient.DownloadFile(uri, fileName);
      }
      catch
      {
        return false;
      }
      return true;
    }

    /// <summary>
    /// A stored location id takes precedence. When Configuration.QUABERIAInternal is set, the
    /// stored id is returned even if it is empty. Otherwise, if UriTCJobInfo is configured,
    /// TCJobInfo XML is downloaded beside the entry assembly and read. Example: a CurrentWipPath of
    /// an existing directory ending in "ORD42" yields "ORD42". Any failure yields an empty string.
    /// </summary>
    private string GetCurrentOrderDirIdFromTCInfo()
    {
      var dir = string.Empty;

      if (Configuration.QUABERIAInternal || (_currOrderLocationId != null && _currOrderLocationId != ""))
      {
        dir = _currOrderLocationId;
      }
      else if (Configuration.UriTCJobInfo != "")
      {
        try
        {
          // Any earlier temp file is deleted first, so a file left from a previous call can never
          // be parsed as fresh data.
          var tempFile = Path.GetDirectoryName(new Uri(System.Reflection.Assembly.GetEntryAssembly().Location).LocalPath) + "\\TCJobInfo.tmp";
          if (File.Exists(tempFile))
          {
            File.Delete(tempFile);
          }

          //if we can download the file okay, then process it
          if (DownloadFileFromWebsite(Configuration.UriTCJobInfo, tempFile))
          {
            if (File.Exists(tempFile))
            {
              XElement TCInfo = XElement.Load(tempFile);
              if (TCInfo != null)
              {
                // Only a root element named TCJobInfo is read; any other root leaves the result
                // empty.
                if (TCInfo.Name == "TCJobInfo")
                {
                  var CurrentWipPath = TCInfo.Element("CurrentWipPath");
                  if (CurrentWipPath != null && CurrentWipPath.Value != null && CurrentWipPath.Value != string.Empty)
                  {
                    // The directory must exist on this machine; otherwise the result stays empty
                    // even though the XML named a path.
                    if (Directory.Exists(CurrentWipPath.Value))
                    {
                      // Path.GetFileName returns the last segment of the path. A path ending in a
                      // separator would give an empty string here.
                      dir = Path.GetFileName(CurrentWipPath.Value);
                    }
                  }
                }
              }
            }
          }
          // Cleanup failures are ignored so that a dir id that was already found is still
          // returned.
          try
          {
            if (File.Exists(tempFile))
            {
              File.Delete(tempFile);
            }
          }
          catch
          {
          }
        }
        catch
        {
          // A download, XML or file error means "no current order" for callers such as
          // IsCurrentOrderValid.
          dir = string.Empty;
        }
      }
      return dir;
    }
  }
}
