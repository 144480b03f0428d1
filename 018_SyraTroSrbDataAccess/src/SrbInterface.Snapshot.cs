/*
 * Drives the current-reel snapshot exchange with a resource connection and picks one defect detail
 * out of a group. DoSnapshotQuery sends a query once no reply is pending and at least 1.5 s have
 * passed since the last reply. cbResourceCurrentReelDataRespond handles each reply, steered by the
 * shared expectedResponse state and the requestedQueriesQueue. It resends a queued query or watch,
 * or reads a finished sample into dataAccess and notifies the reel display and table objects.
 * DetermineMaxMagDetail and DeterminePosDetail return a list index, or -1, and prefer entries that
 * carry an image.
 */
using System;
using System.IO;
using System.Text;
using System.Collections.Generic;

using SyraTro.Misc;

using lanlador;
using System.Globalization;
using SyraTro.Logging;
using SyraTro.Data.Query;
using System.Security.Cryptography;
using System.Net.NetworkInformation;
using System.IO.Compression;
using SyraTro.Data;
using System.Xml.Linq;
using SyraTro.Reel;
using System.Linq;

namespace SyraTro.SrbDataAccess
{
    internal partial class SrbInterface : ToolComp
    {
        #region PMAC Inbounds

        /// <summary>
        /// Reply handler for the current-reel resource. Every path ends with expectedResponse set
        /// to the request now awaited, or None, and lastCurrentReelResponse set to now. A nonzero
        /// retval or a null connection clears all pending state. Exceptions are caught and logged,
        /// and they also clear that state, so a bad reply does not block later snapshot queries.
        /// </summary>
        public void cbResourceCurrentReelDataRespond(IResourceCnct cnct, short retval)
        {
            Write2Console("cbResourceCurrentReelDataRespond()");
            if (retval == 0)
            {
                if (cnct != null)
                {
                    try
                    {
                        Write2Console(string.Format("", expectedResponse));
                        Log.Save(Log.LogType.FileOnly, Log.LogLevel.Info, this, "", string.Concat("", expectedResponse));

                        // A watchlist reply only resets the state. Otherwise the order of checks
                        // matters: nothing expected comes first, then queued requests, then
                        // reading the sample. So queued requests are dropped when no reply was
                        // expected.
                        if (expectedResponse != RessourceQueryType.CurrReelWatchlist)
                        {
                            // With nothing expected, the queue is discarded and a fresh sample
                            // query is sent, but only while currOrderIn is set.
                            if (expectedResponse == RessourceQueryType.None)
                            {
                                requestedQueriesQueue.Clear();

                                expectedResponse = RessourceQueryType.CurrReelSample;
                                if (currOrderIn)
                                {
                                    int sendQueryReturn = cnct.query("", new Mrcrd());
                                    // A positive return means the query was accepted and its reply
                                    // is awaited; a refused query leaves nothing pending, so the
                                    // next callback or snapshot can send again.
                                    if (sendQueryReturn <= 0)
                                    {
                                        expectedResponse = RessourceQueryType.None;
                                    }
                                }
                            }
                            else if (requestedQueriesQueue.Any())
                            {
                                // A queued watchlist request wins over any other queued request.
                                // The whole queue is cleared in both branches, so duplicate
                                // entries collapse into one send.
                                if (requestedQueriesQueue.Contains(RessourceQueryType.CurrReelWatchlist))
                                {
                                    Log.Save(Log.LogType.FileOnly, Log.LogLevel.Info, this, "", "");

                                    requestedQueriesQueue.Clear();

                                    expectedResponse = RessourceQueryType.CurrReelWatchlist;
                                    int sendWatchReturn = cnct.watch(new Mstr(), currReelWatchListGenerator());
                                    // As with query, a positive return from watch means its
                                    // watchlist reply is awaited.
                                    if (sendWatchReturn <= 0)
                                    {
                                        expectedResponse = RessourceQueryType.None;
                                    }
                                }
                                else
                                {
                                    Log.Save(Log.LogType.FileOnly, Log.LogLevel.Info, this, "", "");

                                    requestedQueriesQueue.Clear();

                                    expectedResponse = RessourceQueryType.CurrReelSample;
                                    int sendQueryReturn = cnct.query("", new Mrcrd());
                                    if (sendQueryReturn <= 0)
                                    {
                                        expectedResponse = RessourceQueryType.None;
                                    }
                                }
                            }
                            else
                            {
                                // The awaited sample has arrived. Field 0 is passed to
                                // UpdateCurrReelContent along with the parsed XML from field 1. An
                                // empty field 1 only logs, and both cases return to None.
                                Mrcrd mrcrd = new Mrcrd();
                                cnct.query_readres(ref mrcrd);

                                String resMatch = mrcrd.getString(0, "");
                                String xmlRes = mrcrd.getString(1, "");
                                if (xmlRes != null && xmlRes != "")
                                {
                                    Write2Console(string.Format("", xmlRes.Length, xmlRes.Substring(0, Math.Min(xmlRes.Length, 100))));
                                    Log.Save(Log.LogType.FileOnly, Log.LogLevel.Info, this, "", string.Concat("", xmlRes.Length, "", xmlRes.Substring(0, Math.Min(xmlRes.Length, 100)), ""));
                                    MemoryStream xmlResStream = new MemoryStream(Encoding.UTF8.GetBytes(xmlRes));
                                    Write2Console(string.Format("", xmlResStream.Length));

                                    // Malformed XML throws here and is handled by the catch below,
                                    // which resets the state.
                                    XElement xElement = XElement.Load(xmlResStream);
                                    if (dataAccess != null)
                                    {
                                        Write2Console("");
                                        dataAccess.UpdateCurrReelContent(xElement, resMatch);

                                        Write2Console("");
                                        m_tableAvailableOrderReelData.cbValue(new Mstr(string.Concat("", latestReelOrderId)));

                                        Log.Save(Log.LogType.FileOnly, Log.LogLevel.Info, this, "", "");
                                        if (dataAccess.IsOpenReelOngoing())
                                        {
                                            Log.Save(Log.LogType.FileOnly, Log.LogLevel.Info, this, "", "");
                                        }
                                        if (dataAccess.IsOpenReelInProduction())
                                        {
                                            Write2Console("");
                                            Log.Save(Log.LogType.FileOnly, Log.LogLevel.Info, this, "", "");
                                            // The flag is true only while
                                            // m_displayReelData.cbValue runs, so code reached from
                                            // that call can tell that the data came from a
                                            // snapshot.
                                            newReelDataFromSnapshot = true;
                                            m_displayReelData.cbValue();
                                            newReelDataFromSnapshot = false;
                                            m_tableDefectData.cbList();
                                        }
                                        else
                                        {
                                            Log.Save(Log.LogType.FileOnly, Log.LogLevel.Info, this, "", "");
                                        }
                                    }
                                }
                                else
                                {
                                    Write2Console(string.Format("", expectedResponse));
                                    Log.Save(Log.LogType.FileOnly, Log.LogLevel.Info, this, "", string.Concat("", expectedResponse, ""));
                                }

                                expectedResponse = RessourceQueryType.None;
                            }
                        }
                        else
                        {
                            Write2Console("");

                            expectedResponse = RessourceQueryType.None;

                            requestedQueriesQueue.Clear();
                        }
                    }
                    catch (Exception ex)
                    {
                        Write2Console(string.Concat("", ex.ToString()));
                        Log.Save(Log.LogType.FileOnly, Log.LogLevel.Error, this, "", ex.ToString());
                        expectedResponse = RessourceQueryType.None;
                        requestedQueriesQueue.Clear();
                    }
                    // DoSnapshotQuery compares this timestamp against its 1.5 s wait, so it is
                    // updated on success and on failure alike.
                    lastCurrentReelResponse = DateTime.Now;
                    Write2Console("");
                    return;
                }
            }
            Write2Console(string.Format("", retval));
            expectedResponse = RessourceQueryType.None;
            requestedQueriesQueue.Clear();
            lastCurrentReelResponse = DateTime.Now;
            Write2Console("");
        }

        #endregion PMAC Inbounds

        #region private

        /// <summary>
        /// Returns true only when every precondition and the wait have passed and a query was
        /// attempted. expectedResponse changes only if the connection accepts the query.
        /// </summary>
        private Boolean DoSnapshotQuery()
        {
            Write2Console("");
            Log.Save(Log.LogType.FileOnly, Log.LogLevel.Info, this, "", "");
            if (dataAccess != null)
            {
                if (dataAccess.IsReelAccessValid())
                {
                    if (dataAccess.IsOpenReelInProduction())
                    {
                        Write2Console("");
                        if (expectedResponse == RessourceQueryType.None)
                        {
                            Write2Console("");
                            // For example, with the last reply at time t, a query is allowed only
                            // after t + 1.5 s. This spaces out queries even while replies come
                            // back quickly.
                            if (lastCurrentReelResponse.AddSeconds(1.5).CompareTo(DateTime.Now) < 0)
                            {
                                Write2Console(string.Format("", lastCurrentReelResponse.ToString(), DateTime.Now));
                                Log.Save(Log.LogType.FileOnly, Log.LogLevel.Info, this, "", "");
                                // Once the query is accepted its reply is awaited as a current
                                // reel sample, which the callback then reads.
                                int sendQueryReturn = m_resourceCurrentReelData.query("", new Mrcrd());
                                if (sendQueryReturn > 0)
                                {
                                    expectedResponse = RessourceQueryType.CurrReelSample;
                                }
                                // True is returned even when the query was refused, so the caller
                                // can only tell that an attempt was made.
                                return true;
                            }
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Returns the index of the imaged entry with the largest ClassInfo.Magnitude. On ties the
        /// earlier entry wins, because the comparison is strict. A null or empty list returns -1
        /// with noImageAtAll true. For magnitudes 3 (no image), 5 (image) and 4 (image), the result
        /// is 1. noImageAtAll is cleared only when an imaged entry beats the running maximum, which
        /// starts at -1.0.
        /// </summary>
        int DetermineMaxMagDetail(List<DefectData> defectDetails, out Boolean noImageAtAll)
        {
            Write2Console("DetermineMaxMagDetail()");
            int bestSampleNumber = -1;
            noImageAtAll = true;
            DefectData defectData = null;
            if (defectDetails != null)
            {
                if (defectDetails.Count > 0)
                {
                    int defectDetailsCount = defectDetails.Count;
                    double maxMagnitude = -1.0;
                    for (int i = 0; i < defectDetailsCount; ++i)
                    {
                        defectData = defectDetails[i];
                        if (defectData.ImageInfo != null)
                        {
                            if (defectData.ClassInfo.Magnitude > maxMagnitude)
                            {
                                bestSampleNumber = i;
                                maxMagnitude = defectData.ClassInfo.Magnitude;
                                noImageAtAll = false;
                            }
                        }
                    }
                    // When no imaged entry was chosen, maxMagnitude is still -1.0, so this pass
                    // takes the largest magnitude among all entries. For 3, 5, 4 without images,
                    // that is index 1.
                    if (noImageAtAll)
                    {
                        for (int i = 0; i < defectDetailsCount; ++i)
                        {
                            defectData = defectDetails[i];
                                if (defectData.ClassInfo.Magnitude > maxMagnitude)
                                {
                                    bestSampleNumber = i;
                                    maxMagnitude = defectData.ClassInfo.Magnitude;
                                }
                        }
                    }
                }
            }
            return bestSampleNumber;
        }

        /// <summary>
        /// Picks one entry from a group by a "type=value" query, preferring entries with an image.
        /// "P" means a fractional position within the group, "R" and "I" mean an index. Any other
        /// type yields -1, and noImageInGroup then only reports whether any image exists.
        /// </summary>
        int DeterminePosDetail(string detailQuery, List<DefectData> defectDetails, double groupStartPos, double groupEndPos, out Boolean noImageInGroup)
        {
            Write2Console("DeterminePosDetail()");
            noImageInGroup = true;
            int bestSampleNumber = -1;
            string GroupDetailQueryType = null;
            string GroupQueryValue = null;
            // The query needs exactly one '='. Anything else returns -1 with noImageInGroup true.
            String[] vars = detailQuery.Split(new char[] { '=' });
            if (vars != null)
            {
                if (vars.Length == 2)
                {
                    GroupDetailQueryType = vars[0];
                    GroupQueryValue = vars[1];
                    double posQuery = 0.0;
                    int idxQuery = 0;
                    int defectDetailsCount = defectDetails.Count;
                    if (GroupDetailQueryType == "P")
                    {
                        // A fraction outside 0..1, or one that does not parse, becomes 1.0, the
                        // group end. For example, start 100, end 200 and "P=0.25" give posQuery
                        // 125.
                        if (!double.TryParse(GroupQueryValue, NumberStyles.Float, CultureInfo.InvariantCulture, out posQuery) || posQuery < 0.0 || posQuery > 1.0)
                        {
                            posQuery = 1.0;
                        }
                        posQuery = groupStartPos + posQuery * (groupEndPos - groupStartPos);
                    }
                    else if (GroupDetailQueryType == "R" || GroupDetailQueryType == "I")
                    {
                        // An index that does not parse or falls outside the list becomes 0.
                        if (!int.TryParse(GroupQueryValue, NumberStyles.Integer, CultureInfo.InvariantCulture, out idxQuery) || idxQuery < 0 || idxQuery >= defectDetailsCount)
                        {
                            idxQuery = 0;
                        }
                    }
                    DefectData defectData = null;
                    // prevCandidate holds the index of the previous entry visited that has an image.
                    // It stays -1 until the first such entry has passed.
                    int prevCandidate = -1;
                    for (int curr = 0; curr < defectDetailsCount; ++curr)
                    {
                        defectData = defectDetails[curr];
                        if (defectData.ImageInfo != null)
                        {
                            noImageInGroup = false;
                            // "I" takes the first imaged entry after idxQuery. With images at 1, 3
                            // and 5 and "I=2", the result is 3.
                            if (GroupDetailQueryType == "I" && curr > idxQuery)
                            {
                                bestSampleNumber = curr;
                            }
                            else if (GroupDetailQueryType == "R" && prevCandidate >= 0 && curr >= idxQuery)
                            {
                                // "R" takes the previous imaged entry when reaching an imaged
                                // entry at or past idxQuery. With images at 1, 3 and 5 and "R=3",
                                // the result is 1. With images only at 3 and 5, the result is 3,
                                // since nothing precedes 3.
                                bestSampleNumber = prevCandidate;
                            }
                            else if (GroupDetailQueryType == "P" && defectData.AbsPosition > posQuery)
                            {
                                // The first imaged entry past posQuery is compared with the
                                // previous imaged one, and the nearer wins, with ties going to the
                                // previous one. For posQuery 125 with images at 120 and 135, the
                                // distance 10 is not below 5, so 120 is chosen.
                                if (prevCandidate < 0 || defectData.AbsPosition - posQuery < posQuery - defectDetails[prevCandidate].AbsPosition)
                                {
                                    bestSampleNumber = curr;
                                }
                                else
                                {
                                    bestSampleNumber = prevCandidate;
                                }
                            }
                            if (bestSampleNumber >= 0)
                            {
                                break;
                            }
                            prevCandidate = curr;
                        }
                    }
                    if (bestSampleNumber < 0)
                    {
                        // If every imaged entry lies at or before posQuery, the last one is used.
                        // "R" and "I" stay -1 when no candidate qualified.
                        if (GroupDetailQueryType == "P" && prevCandidate >= 0)
                        {
                            bestSampleNumber = prevCandidate;
                        }
                    }
                    // This pass runs when no entry has an image. prevCandidate is then still -1,
                    // and the same selection rules are applied to every entry without regard to
                    // images.
                    if ((bestSampleNumber < 0 || defectDetailsCount < 10) && noImageInGroup)
                    {
                        for (int curr = 0; curr < defectDetailsCount; ++curr)
                        {
                            defectData = defectDetails[curr];
                            if (GroupDetailQueryType == "I" && curr > idxQuery)
                            {
                                bestSampleNumber = curr;
                            }
                            else if (GroupDetailQueryType == "R" && prevCandidate >= 0 && curr >= idxQuery)
                            {
                                bestSampleNumber = prevCandidate;
                            }
                            else if (GroupDetailQueryType == "P" && defectData.AbsPosition > posQuery)
                            {
                                if (prevCandidate < 0 || defectData.AbsPosition - posQuery < posQuery - defectDetails[prevCandidate].AbsPosition)
                                {
                                    bestSampleNumber = curr;
                                }
                                else
                                {
                                    bestSampleNumber = prevCandidate;
                                }
                            }
                            if (bestSampleNumber >= 0)
                            {
                                break;
                            }
                            prevCandidate = curr;
                        }
                        if (bestSampleNumber < 0)
                        {
                            if (GroupDetailQueryType == "P" && prevCandidate >= 0)
                            {
                                bestSampleNumber = prevCandidate;
                            }
                        }
                    }
                }
            }
            return bestSampleNumber;
        }

        #endregion private
    }
}
