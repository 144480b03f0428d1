/*
 * Imports reel protocol files, announced by link files, into order data, and describes pending
 * reels to clients without inserting them. Every public entry point takes one static lock, and
 * Monitor lets the same thread re-enter it, so the chain CheckForNewReels, InsertAllAvailableReels
 * and InsertReel can nest without deadlock while other threads wait. A single insert looks up its
 * link file and finds the assigned order file. It then calls tryToInsert, which holds an OrderLock
 * while it opens the order and adds the protocol data. The status that comes back decides where
 * the link file goes: the inserted location on success, or a copy in the error location with the
 * original deleted.
 */
using System;
using System.IO;
using System.Collections.Generic;

using SyraTro.Reel;
using SyraTro.Logging;
using System.Threading;

namespace SyraTro.Data.Distributor
{
    /// <summary>
    /// Holds no per-instance state, so all coordination goes through the static lock below, and
    /// separate instances still serialise against each other.
    /// </summary>
    internal class OrigReelManagementAccess : IOrigReelManagementAccess
    {
        public OrigReelManagementAccess()
		{}

        /// <summary>
        /// Static, so every instance shares it. Monitor locks are re-entrant per thread, and the
        /// nested lock calls in CheckForNewReels, InsertAllAvailableReels and InsertReel depend on
        /// that; a non-re-entrant primitive here would deadlock those paths.
        /// </summary>
        private static object _lockAccessToOrigReelData = new object();

        /// <summary>
        /// Any non-null array of id mode descriptions counts as a live connection, even an empty
        /// one. An exception from the lookup is not caught here and reaches the caller instead of
        /// producing false.
        /// </summary>
        public bool CheckConnection()
        {
            return (GetAvailableIdModeDesc() != null ? true : false);
        }

        /// <summary>
        /// Imports every pending link file for all machines. The null machineId selects all
        /// machines, and the null base mode makes InsertReel fall back to the configured customer
        /// reel id mode. Cut is true with no cut id mode. Returns false as soon as any single reel
        /// failed, not only when all failed.
        /// </summary>
        public bool CheckForNewReels(String client)
        {
            lock(_lockAccessToOrigReelData)
            {
                return InsertAllAvailableReels(null, null, true,null,client);
            }
        }

        /// <summary>
        /// Passes the deleted directories to DataDistributor under the shared lock, so the update
        /// cannot interleave with an insert. Returns true whenever UpdateDeletedDirs returns
        /// normally; an exception from it propagates.
        /// </summary>
        public bool CheckForDeletedReels(String client, List<String> dirsDeleted)
        {
            lock (_lockAccessToOrigReelData)
            {
                DataDistributor.UpdateDeletedDirs(dirsDeleted);
                return true;
            }
        }

        /// <summary>
        /// Builds one AvailableOrderReelData per readable link file, keyed by the link file Id,
        /// each holding a single reel. A failure on one link file is logged and the loop moves on,
        /// so the result may be partial; a failure before the loop leaves it empty. A null or empty
        /// machineId means all machines.
        /// </summary>
        public OrigReelClientAvailableData GetNewReelInfo(String machineId, String client)
        {
            OrigReelClientAvailableData availableData = new OrigReelClientAvailableData();

            try
            {
                OrigProtocolFileData prot;
                OrderData order;
                TimeProtocolEntry ProdInfo;
                string reelId;

                lock(_lockAccessToOrigReelData)
                {
					DataDistributor.WriteMessage(Log.LogLevel.DEBUG, "Call DataPathManager.GetNewLinkFiles()..."  );
					List<LinkFile>  newLinkFilesList = DataDistributor.DataPathManager.GetNewLinkFiles();
					DataDistributor.WriteMessage( Log.LogLevel.DEBUG, "Call DataPathManager.GetNewLinkFiles() done."  );
					// A null list is treated as nothing pending and gives back empty data.
					if(newLinkFilesList != null)
                    {
						DataDistributor.WriteMessage( Log.LogLevel.DEBUG, "List<LinkFile>  newLinkFilesList = DataDistributor.DataPathManager.GetNewLinkFiles(); done."  );
						string protFileName       = null;
                        string protExtractedRelDir = null, protWorkingRelDir = null;
                        // Sorting is skipped for zero or one entry; otherwise the result is filled
                        // in the order the comparer gives.
                        if(newLinkFilesList.Count > 1)
                        {
                            newLinkFilesList.Sort(new LinkfilesAscTimeSortComparer());
                        }

                        foreach(LinkFile linkFile in newLinkFilesList)
                        {
                            // The machine filter is applied per entry here, unlike
                            // InsertAllAvailableReels, which builds a filtered copy of the list
                            // first.
                            if(machineId == null || (machineId == "" || linkFile.MachineId == machineId))
                            {
                                try
                                {
                                    // Fills the extracted and working relative dirs for this link
                                    // file; both feed ProtocolLocationData together with the
                                    // content file name.
                                    linkFile.GetReelProtDirs( out protExtractedRelDir, out protWorkingRelDir );
                                    protFileName = linkFile.ContentFilename;

                                    ProtocolLocationData protAndWorkLocData =
                                            new ProtocolLocationData(
                                                protFileName, 
                                                protExtractedRelDir, 
                                                protWorkingRelDir);

                                    prot = new OrigProtocolFileData(protAndWorkLocData, null);
                                    // The length and lane statistics go into AvailableReelData
                                    // unchanged, validity flags included, so invalid figures are
                                    // passed on with their flag rather than filtered out.
                                    ReelLanesLengthStats ss = prot.GetLengthStatistics();

                                    if(prot != null)
                                    {
                                        order = prot.GetOrderInfo();
                                        ProdInfo = prot.GetProductionInfo();
                                        reelId = prot.GetProtFileId();

                                        // Both values are needed. The order supplies number, job
                                        // name, customer and length unit, and ProdInfo supplies
                                        // the end time and the comment.
                                        if(order != null && ProdInfo != null)
                                        {
                                            DateTime datePart = DateTime.Parse(ProdInfo.End.Date);
                                            DateTime timePart = DateTime.Parse(ProdInfo.End.Time);
                                            DateTime dt;
                                            // The date comes from End.Date and the clock time from
                                            // End.Time, each parsed with the current culture. The
                                            // time part's own date and its milliseconds are
                                            // dropped, so a time that parses to 14:05:30.750 gives
                                            // 14:05:30 on the date part's day. A string that fails
                                            // to parse throws, and the per-file catch below
                                            // handles it.
                                            dt = new DateTime(datePart.Year, datePart.Month, datePart.Day, timePart.Hour, timePart.Minute, timePart.Second);
                                            // The reel's single process step uses the link file's
                                            // machine and the production end. Front and tail
                                            // assessments are null, and the loadable status starts
                                            // as unknown.
                                            AvailableReelData avReel =
                                            new AvailableReelData(
                                                reelId, dt, "",
                                                linkFile.MachineId,
                                                new List<ProcessStepOp>() { new ProcessStepOp( linkFile.MachineId, "", ProdInfo.End) },
                                                ss.LenDataValid, ss.InactiveLength, ss.ActiveLength, ss.LaneDataValid, ss.NbLanes, 
                                                null, //front and tail assessments
                                                ReelLoadableStatus.noStateKnown, 
                                                false,false,false,false,"");

                                            // Each order entry carries exactly one reel, keyed by
                                            // the protocol file id.
                                            Dictionary<string, AvailableReelData> avReels = new Dictionary<string,AvailableReelData>();
                                            avReels.Add(reelId, avReel);

                                            availableData.Add(
                                                linkFile.Id,
                                                new AvailableOrderReelData(
                                                order.Number, order.JobInfo.Name,
                                                ProdInfo.Comment,
                                                order.JobInfo.Customer,
                                                order.JobInfo.LengthUnit, "",
                                                    avReels));
                                        }
                                        else
                                        {
                                            DataDistributor.WriteMessage(Log.LogLevel.ERROR, String.Format("getNewReelInfo.Unable to extract order and/or prod info {0} ({1}).", linkFile.ContentFilename, client));
                                        }
                                        // Called both when order and production info were found
                                        // and when they were missing.
                                        prot.CancelClose();
                                    }
                                    else
                                    {
                                        DataDistributor.WriteMessage(Log.LogLevel.ERROR, String.Format("getNewReelInfo.Unable to open protocol {0} ({1}).", linkFile.ContentFilename, client));
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // Per-file catch: logs the problem and continues with the next
                                    // link file.
                                    DataDistributor.WriteMessageAndException(Log.LogLevel.ERROR, String.Format("getNewReelInfo.Unable to open protocol ({0}).", client), ex.ToString());
                                }
                            }
                        }
						DataDistributor.WriteMessage( Log.LogLevel.DEBUG, "unable to generate..."  );
                    }
                    DataDistributor.WriteMessage(Log.LogLevel.INFO, String.Format("getNewReelInfo for ({0}).", client));
                }
            }
            catch (Exception ex)
            {
                // Catches failures outside the per-file handling, such as GetNewLinkFiles
                // throwing; whatever was added before the failure is still returned.
                DataDistributor.WriteMessageAndException(Log.LogLevel.ERROR, String.Format("getNewReelInfo.Unable to open protocol ({0}).", client), ex.ToString());
            }

            return availableData;
        }

        /// <summary>
        /// CheckConnection also uses this call as its connectivity probe.
        /// </summary>
        public string[] GetAvailableIdModeDesc()
        {
            return CustomerReelIdModeData.GetIdModeDescriptions();
        }

        /// <summary>
        /// Outcome of one tryToInsert attempt. InsertReel retries with a second order file lookup
        /// only on AlreadyIn, and copies the link file to the inserted location on AlreadyIn or
        /// InsertToThisOrderFails. Every status other than Ok ends in the error location.
        /// </summary>
        private enum ReelInsertStatus
        {
            Ok,
            Error,
            AlreadyIn,
            InsertToThisOrderFails,
            ProtFileTooLarge,
            ZipArchiveCorrupt,
            /// <summary>
            /// Starting value. It stays in place when no order file is assigned, and InsertReel
            /// then handles it like any failure.
            /// </summary>
            undef
        };

        /// <summary>
        /// Imports every pending link file, or only those whose MachineId equals machineId when
        /// machineId is non-empty. Returns true when the list is null or empty or when every insert
        /// succeeded. A failed or throwing reel sets false, but the remaining reels are still
        /// attempted.
        /// </summary>
        public bool InsertAllAvailableReels(String machineId, 
                                            CustomerReelIdModeData baseCustomerIdMode, 
                                            bool cut, 
                                            string cutIdMode, 
                                            String client)
        {
			bool ret = false;
            DataDistributor.WriteMessage( Log.LogLevel.DEBUG, "InsertAllAvailableReels for (" + machineId + ") from client(" + client + ") ..." );
            List<LinkFile> newLinkFilesList = null;
            try
            {
                lock (_lockAccessToOrigReelData)
                {
                    // Fetched under the shared lock, so no other method of this class can insert a
                    // reel between this read and the loop below.
                    newLinkFilesList = DataDistributor.DataPathManager.GetNewLinkFiles();
					DataDistributor.WriteMessage( Log.LogLevel.DEBUG, "Linkfilelist read from DataDistributor.DataPathManager.GetNewLinkFiles with count: <" + (newLinkFilesList != null ? newLinkFilesList.Count : 0) + ">..." );
					ret = true;
                    if(newLinkFilesList != null)
                    {
                        List<LinkFile> newLinkfilesListMachineSpecific = null;
                        // An empty string is treated like null, meaning no filtering.
                        if(machineId != null && machineId != "")
                        {
							DataDistributor.WriteMessage( Log.LogLevel.DEBUG, "Create machine specific Linkfilelist with machineId: <" + machineId + ">..." );
                            newLinkfilesListMachineSpecific = new List<LinkFile>();
                            foreach(LinkFile lf in newLinkFilesList)
                            {
                                if(lf.MachineId == machineId)
                                {
                                    newLinkfilesListMachineSpecific.Add(lf);
                                }
                            }
                        }
                        else
                        {
							DataDistributor.WriteMessage( Log.LogLevel.DEBUG, "use all machines..." );
                            // Without a machine filter, the fetched list itself is the one sorted
                            // in place below.
                            newLinkfilesListMachineSpecific = newLinkFilesList;
                        }
						DataDistributor.WriteMessage( Log.LogLevel.DEBUG, "machine specific Linkfilelist ready with count: <" + newLinkfilesListMachineSpecific.Count + ">..." );

                        if(newLinkfilesListMachineSpecific.Count > 1)
                        {
                            // Uses LinkFileTimeSortComparer, a different comparer from the one
                            // GetNewReelInfo uses.
                            newLinkfilesListMachineSpecific.Sort(new LinkFileTimeSortComparer());
                        }

                        foreach(LinkFile lf in newLinkfilesListMachineSpecific)
                        {
                            try
                            {
                                // Inserts by link file Id; InsertReel looks the link file up again
                                // by this Id under the same, re-entered lock.
                                if(InsertReel(lf.Id, baseCustomerIdMode, cut, cutIdMode))
                                {
                                    DataDistributor.WriteMessage(Log.LogLevel.DEBUG, "Protocol file " + lf.Id + " imported into database and stored in archive." );
                                }
                                else
                                {
                                    DataDistributor.WriteMessage(Log.LogLevel.ERROR, "Protocol file \"" + lf.Id + "\" NOT imported into database." );
                                    ret = false;
                                }
                            }
                            catch( Exception ex )
                            {
                                // InsertReel catches its own exceptions, so this handler sees only
                                // what escapes it; the loop still continues with the next file.
                                DataDistributor.WriteMessageAndException( Log.LogLevel.ERROR, "Not imported : Protocol file \"" + lf.Id + "\" NOT imported because of error." , ex.ToString() );
                                ret = false;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DataDistributor.WriteMessageAndException(Log.LogLevel.ERROR, "Unable to import protocol files " + client + ".", ex.ToString());
                ret = false;
            }
            return ret;
        }

        public bool RepressReel(String reel)
        {
            // Re-inserts a reel with isValid false, no cut and no cut id mode. The null base mode
            // makes InsertReel use the configured customer reel id mode.
            return InsertReel(reel, null, false, false, null);
        }

        public bool InsertReel(String reel, CustomerReelIdModeData baseCustomerIdMode, bool cut, string cutIdMode)
        {
            // The normal insert marks the data valid and passes the cut settings through
            // unchanged.
            return InsertReel(reel, baseCustomerIdMode, true, cut, cutIdMode);
        }

        /// <summary>
        /// Inserts one reel under the shared lock, then handles its link file by outcome. On Ok it
        /// moves the file to the inserted location and rereads the order file; on any other outcome
        /// it copies the file to the error location and deletes the original. Returns true only for
        /// Ok, and only if the steps after Ok do not throw.
        /// </summary>
        private bool InsertReel(String reel, 
                                CustomerReelIdModeData baseCustomerIdMode, 
                                bool isValid, 
                                bool cut, 
                                string cutIdMode)
        {
            bool ret = false;

            LinkFile currentSelectedLF = null;
            lock(_lockAccessToOrigReelData)	// Locking for single reel hold locking a single protocol entry
			// regard, that a protocol file (since version 2) can have multiple protocol entries
			// (rolls) in it! If a current protocol entry file is now in the inserting process
			// the locking takes correctly at this place. if it is the last roll of the current protocol file
			// the locking will be done twice, and so there can be no interruption between.
			// if it is not the last roll, inserting another roll during insertion of a current roll will be possible
			// before finished.
            {   // begin single reel locking
                try
                {
                    DataDistributor.WriteMessage(Log.LogLevel.INFO, "### insert single reel \"" + reel + "\" ###" );
                    bool origNotSet = false;
                    // Without a supplied mode the configured one is used, and origNotSet records
                    // that. The flag is passed to tryToInsert as isClientCustId.
                    if(baseCustomerIdMode == null)
                    {
                        baseCustomerIdMode = new CustomerReelIdModeData(Configuration.CustomerReelIdMode);
                        origNotSet = true;
                    }
                    DataDistributor.WriteMessage(Log.LogLevel.DEBUG, "import.proceed insert online history for reel \"" + reel + "\" with customer reel id mode (" + baseCustomerIdMode.GetModeName() + ")");

                    // A reel id with no link file, or a link file with no content file name, ends
                    // in the no-link-file branch below without touching any file.
                    currentSelectedLF = DataDistributor.DataPathManager.GetLinkFile(reel);
                    string currLinkFileName = null;
                    if(currentSelectedLF != null)
                    {
                        currLinkFileName = currentSelectedLF.ContentFilename;
                    }

                    if(currLinkFileName != null)
                    {
                        ReelInsertStatus retStatus = ReelInsertStatus.undef;
                        string currOriginOrderFile;
                        string currOriginProtocolFileDir;
                        string workingProtDir;
                        string protFileLocationInOrderFile;
                        // The first lookup passes false and fills in the order file, the protocol
                        // location within it, and both protocol dirs. If it returns false,
                        // retStatus stays undef and the reel takes the error path.
                        if(DataDistributor.DataPathManager.GetAssignedOrderFile(currentSelectedLF, false, out currOriginOrderFile, out protFileLocationInOrderFile, out currOriginProtocolFileDir, out workingProtDir))
                        {
                            retStatus = tryToInsert(currLinkFileName, currOriginProtocolFileDir,
                                 workingProtDir, currOriginOrderFile,
                                 protFileLocationInOrderFile, currentSelectedLF.MachineId,
                                 baseCustomerIdMode, origNotSet, isValid, cut, cutIdMode);
                        }

                        // AlreadyIn in the first order triggers one retry with the lookup flag
                        // true. The out values from this call replace the first ones, so an Ok
                        // here updates the order file that is reread afterwards.
                        if(retStatus == ReelInsertStatus.AlreadyIn)
                        {
                            if(DataDistributor.DataPathManager.GetAssignedOrderFile(currentSelectedLF, true, out currOriginOrderFile, out protFileLocationInOrderFile, out currOriginProtocolFileDir, out workingProtDir))
                            {
                                retStatus = tryToInsert(currLinkFileName, currOriginProtocolFileDir,
                                     workingProtDir, currOriginOrderFile,
                                     protFileLocationInOrderFile, currentSelectedLF.MachineId,
                                     baseCustomerIdMode, origNotSet, isValid, cut, cutIdMode);
                            }
                        }

                        if (retStatus == ReelInsertStatus.Ok)
                        {
                            // Destination for a successfully inserted link file, derived from the
                            // pending link file's path.
                            string currentOnlineFileOKLocation = 
                                            DataDistributor.DataPathManager.GetInsertedLinkFileFromNewLinkFile( currentSelectedLF.Filename );
                            // create for online ok link file renamed to content file name .... 
                            if(!Directory.Exists( Path.GetDirectoryName( currentOnlineFileOKLocation ) ))
                            {
                                Directory.CreateDirectory( Path.GetDirectoryName( currentOnlineFileOKLocation ) );
                            }
                            if (Directory.Exists(Path.GetDirectoryName(currentOnlineFileOKLocation)))
                            {
                                // If the target already exists, the pending link file is deleted
                                // instead of moved. A failed delete is ignored, so the reel still
                                // counts as inserted.
                                if(! File.Exists( currentOnlineFileOKLocation ))
                                {
                                    File.Move( currentSelectedLF.Filename, currentOnlineFileOKLocation );
                                }
                                else
                                {
                                    DataDistributor.WriteMessage( Log.LogLevel.ERROR, "File for ok link file \"" + reel + "\"" + " already exist, trying to delete." );
                                    try
                                    {
                                        File.Delete( currentSelectedLF.Filename );
                                    }
                                    catch
                                    {}
                                }
                            }
                            // Cleared so that the catch below does not copy the already moved link
                            // file to the error location if the order reread throws.
                            currentSelectedLF = null;
                            ret = true;
                            // Rereads the order file that received the protocol; an exception here
                            // is caught below and makes the method return false after all.
                            DataDistributor.ReadOrderFileAndUpdate(currOriginOrderFile);
                            DataDistributor.WriteMessage(Log.LogLevel.DEBUG, "all ok for reel\"" + reel + "\".");
                        }
                        else 
                        {
                            // the current OK link file does not fit to this order; Check, if it fits for another order
                            // For this purpose it is necessary to copy it back to outgoing online dir.
                            // Maybe there is no longer an open file line entry in an order file (deleted),
                            // so the link file can be moved to another path with a different target order.
                            // If not, nothing should change
                            // copy the file additionally to attic dir in status failure
                            if(retStatus == ReelInsertStatus.AlreadyIn || retStatus == ReelInsertStatus.InsertToThisOrderFails)
                            {
                                string currentOnlineFileAtticLocation = 
                                                DataDistributor.DataPathManager.GetInsertedLinkFileFromNewLinkFile( currentSelectedLF.Filename );
                                // create for online ok link file renamed to content file name .... 
                                if(!Directory.Exists( Path.GetDirectoryName( currentOnlineFileAtticLocation ) ))
                                {
                                    Directory.CreateDirectory( Path.GetDirectoryName( currentOnlineFileAtticLocation ) );
                                }
                                if (Directory.Exists(Path.GetDirectoryName(currentOnlineFileAtticLocation)))
                                {
                                    if(!File.Exists( currentOnlineFileAtticLocation ))
                                    {
                                        File.Copy( currentSelectedLF.Filename, currentOnlineFileAtticLocation );
                                    }
                                }
                            }

                            // Every non-Ok status ends here, including undef, ProtFileTooLarge and
                            // ZipArchiveCorrupt.
                            string currentOnlineFileErrorLocation = 
                                DataDistributor.DataPathManager.GetErrorLinkFileFromNewLinkFile( currentSelectedLF.Filename );
                            // create for online error link file directories if not existing
                            if(!Directory.Exists( Path.GetDirectoryName( currentOnlineFileErrorLocation ) ))
                            {
                                Directory.CreateDirectory( Path.GetDirectoryName( currentOnlineFileErrorLocation ) );
                            }
                            // move the error link file (without time stamp)
                            // to new dir with error state 
                            if(Directory.Exists( Path.GetDirectoryName( currentOnlineFileErrorLocation )))
                            {
                                // One 30000 ms budget covers both waits. The copy wait adds 100
                                // per 100 ms sleep, and the delete loop adds 200 per 100 ms sleep.
                                // With an immediate copy, the delete is therefore retried at most
                                // 150 times, about 15 seconds.
                                int waitTime = 0;
                                if(! File.Exists( currentOnlineFileErrorLocation ))
                                {
                                    File.Copy( currentSelectedLF.Filename, currentOnlineFileErrorLocation );
                                    // wait until done!
                                    while(!File.Exists( currentOnlineFileErrorLocation ) && waitTime < 30000)
                                    {
                                        Thread.Sleep( 100 );
                                        waitTime += 100;
                                    }
                                }
                                // The original is deleted only once the error copy exists. If the
                                // error file was already there, the copy is skipped and the
                                // original is still deleted.
                                if(File.Exists( currentOnlineFileErrorLocation ))
                                {
                                    File.Delete( currentSelectedLF.Filename );
                                    // wait until done!
                                    while(File.Exists( currentSelectedLF.Filename) && waitTime < 30000)
                                    {
                                        Thread.Sleep( 100 );
                                        File.Delete( currentSelectedLF.Filename );
                                        waitTime += 200;
                                    }
                                }
                            }
                            // Clears the link file so the catch below does not repeat the error
                            // handling; every non-Ok status returns false.
                            currentSelectedLF = null;
                            ret = false;
                            DataDistributor.WriteMessage(Log.LogLevel.DEBUG, "Error for reel\"" + reel + "\".");
                        }
                    }
                    else    // no link file selected 
                    {
                        // The link file is neither moved nor copied here, so it stays pending and
                        // is found again by the next GetNewLinkFiles call.
                        ret = false;
                        DataDistributor.WriteMessage(Log.LogLevel.ERROR, "Insert single reel for reel \"" + reel + "\" failed. No correct link file.");
                    }
                }
                catch(Exception ex)
                {
                    // Any exception lands here, including one from the file moves and copies
                    // above; ret is false even if the link file was already moved as inserted.
                    ret = false;
                    DataDistributor.WriteMessageAndException(Log.LogLevel.ERROR, "insert single reel procedure failed.", ex.Message.ToString());

                    // Still set only when the exception came before the link file was handled. In
                    // that case the file is copied to the error location and the original deleted,
                    // as in the failure branch.
                    if(currentSelectedLF != null)
                    {
                        string currentOnlineFileErrorLocation = 
                            DataDistributor.DataPathManager.GetErrorLinkFileFromNewLinkFile( currentSelectedLF.Filename );
                        // create for online error link file directories if not existing
                        if(!Directory.Exists( Path.GetDirectoryName( currentOnlineFileErrorLocation ) ))
                        {
                            Directory.CreateDirectory( Path.GetDirectoryName( currentOnlineFileErrorLocation ) );
                        }
                        // move the error link file (without time stamp)
                        // to new dir with error state 
                        if(Directory.Exists( Path.GetDirectoryName( currentOnlineFileErrorLocation )))
                        {
                            // The budget here is 5000 ms, and both loops add 100 per 100 ms sleep,
                            // so the two waits together last at most about 5 seconds.
                            int waitTime = 0;

                            if(! File.Exists( currentOnlineFileErrorLocation ))
                            {
                                File.Copy( currentSelectedLF.Filename, currentOnlineFileErrorLocation );
                                // wait until done!
                                while(!File.Exists( currentOnlineFileErrorLocation ) && waitTime < 5000)
                                {
                                    Thread.Sleep( 100 );
                                    waitTime += 100;
                                }
                            }
                            if(File.Exists( currentOnlineFileErrorLocation ))
                            {
                                File.Delete( currentSelectedLF.Filename );
                                // wait until done!
                                while(File.Exists( currentSelectedLF.Filename) && waitTime < 5000)
                                {
                                    Thread.Sleep( 100 );
                                    File.Delete( currentSelectedLF.Filename );
                                    waitTime += 100;
                                }
                            }
                        }
                        currentSelectedLF = null;
                        DataDistributor.WriteMessage(Log.LogLevel.DEBUG, "Error for reel\"" + reel + "\".");
                    }
                }
            }   // end single reel lock

			return ret;
        }	// end single reel insert

        /// <summary>
        /// Tries to add one protocol package to one order file and reports the outcome as a status
        /// instead of throwing. The order file is locked with OrderLock first. A failed lock, a
        /// null handle or any exception gives Error, except InvalidDataException, which gives
        /// ZipArchiveCorrupt.
        /// </summary>
        private ReelInsertStatus tryToInsert(string packageName,
                                             string origProtFileDir, string workingProtDir, string absOrderFile, 
                                             string protPathInOrder, string machineId, 
                                             CustomerReelIdModeData baseIdMode, bool isClientCustId,
                                             bool isValid, bool cut, string cutIdMode)  
        {
            ReelInsertStatus ret = ReelInsertStatus.undef;
            bool fileInUse = false;
            try
            {
                OrderLock ol = new OrderLock();
                if(ol.LockForFile(absOrderFile))
                {
                    try
                    {
                    OrderProtocolHandle oph = 
							OrderProtocolAccess.GetOrOpenOrder(absOrderFile, out fileInUse);

					if(oph == null)
                    {
                        ret = ReelInsertStatus.Error;
                    }
                    else
                    {
                        try
                        {
                            // Duplicate check by package name and original protocol dir. A match
                            // returns AlreadyIn, which makes InsertReel try the alternate order
                            // file.
                            if(!oph.ProtocolDataAlreadyIn( packageName, origProtFileDir ))
                            { // insert only not existing data

                                ProtocolAndOrderLocationData protOrderData = new ProtocolAndOrderLocationData(packageName, origProtFileDir, workingProtDir, protPathInOrder);

                                // The size is checked first, and InsertNewProtocolData is not
                                // called for an oversized file.
                                if(!protOrderData.IsFileTooLarge())
                                {
                                    // A false return is logged as a possible double import and
                                    // mapped to Error.
                                    if(oph.InsertNewProtocolData(protOrderData, null, baseIdMode, isClientCustId, machineId, isValid, cut, cutIdMode))					{
                                        ret = ReelInsertStatus.Ok;
                                        DataDistributor.WriteMessage(Log.LogLevel.INFO, "Protocol file " + packageName + " imported into database and stored in archive for order:" + oph.OrderInfo.Number );
                                    }
                                    else
                                    {
                                        ret = ReelInsertStatus.Error;
                                        DataDistributor.WriteMessage(Log.LogLevel.ERROR, "Import error. Protocol file " + packageName + " : possible double import in order:" + oph.OrderInfo.Number );
                                    }
                                }
                                else
                                {
                                    ret = ReelInsertStatus.ProtFileTooLarge;
                                    DataDistributor.WriteMessage(Log.LogLevel.ERROR, "Protocol file " + packageName + " is too long an will not be imported into order:" + oph.OrderInfo.Number ); 
                                }
                            }
                            else
                            {
                                ret = ReelInsertStatus.AlreadyIn;
                                DataDistributor.WriteMessage(Log.LogLevel.INFO, "Protocol file " + packageName + " is already in order:" + oph.OrderInfo.Number );
                            }
                        }
                        catch(System.IO.InvalidDataException ide)
                        {
                            // zip archive corrupt
                            ret = ReelInsertStatus.ZipArchiveCorrupt;
                            DataDistributor.WriteMessageAndException(Log.LogLevel.ERROR, 
                                "Import error. The protocol Zip archive for file " + packageName + " is corrupt. Please report this error directly to support. Don't forget to give us the attached order and lk- file (from attic or trash).",
                                "String: <" + ide.ToString() + ">");
                        }
                        catch(Exception ex)
                        {
                            ret = ReelInsertStatus.Error;
                            DataDistributor.WriteMessageAndException(Log.LogLevel.ERROR, "Import error. Error for copy package : " + packageName, ex.Message.ToString());
                        }
                        finally
                        {
                            if(!fileInUse)
                            {
                                oph.CloseCancelCloseReels();
                            }
                        }
                    }
                    }
                    finally
                    {
                    // Unlock runs after the handle is closed, so another process cannot take the
                    // order file while this one still has it open. It also runs when an exception
                    // escapes from opening or closing the order.
                    ol.Unlock();
                    }
                }
                else 
                {
                    // A lock failure is not retried; InsertReel treats Error like any other
                    // failure and sends the link file to the error location.
                    ret = ReelInsertStatus.Error;
                    DataDistributor.WriteMessage(Log.LogLevel.ERROR, "Cannot lock order " + absOrderFile + " maybe used by other application" );
                }
            }
            catch(Exception ex)
            {
                // Catches failures from creating or taking the OrderLock and anything that escapes
                // the inner finally blocks.
                ret = ReelInsertStatus.Error;
                DataDistributor.WriteMessageAndException(Log.LogLevel.ERROR, "Import error. Error for copy package : " + packageName, ex.Message.ToString());
            }
            return ret;
        }
    }
}
