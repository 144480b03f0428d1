using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using SyraTro.Logging;
using SyraTro.Reel;
using SyraTro.Reel.XReelProtocol;

namespace SyraTro.Data.Query
{
    /// <summary>
    /// Holds the protocols of the reels in production of the current order, as pushed by the
    /// inspection (UpdateCurrReelContent), until the data server has them: a reel goes from
    /// inProduction to waitForComplete (reel acquired), completed (closed) and
    /// availableViaDataserver (listed by the server), after which it can be dropped.
    /// </summary>
    internal class CurrentReelGenerator
    {
        private Dictionary<string, CurrentReelData> reels = new Dictionary<string, CurrentReelData>();
        private AvailableOrderData orderDesc;
        private string orderId;

        public CurrentReelGenerator()
        {
            Init();
        }

        /// <summary>
        /// Order the reels belong to, set by Reset.
        /// </summary>
        public string OrderId
        {
            get { return orderId; }
        }

        /// <summary>
        /// Order description taken from the latest protocol; null before the first update.
        /// </summary>
        public AvailableOrderData OrderDescData
        {
            get { return orderDesc; }
        }

        /// <summary>
        /// A copy of the reel descriptions, keyed by reel id.
        /// </summary>
        public Dictionary<string, AvailableReelData> AllReelDescData
        {
            get { return reels.ToDictionary(r => r.Key, r => r.Value.content.reelDescData); }
        }

        /// <summary>
        /// Id of the reel still in production; empty when there is none.
        /// </summary>
        public string ReelKeyInProduction
        {
            get { return reels.Where(r => r.Value.status == CurrReelStatus.inProduction).Select(r => r.Key).LastOrDefault() ?? ""; }
        }

        /// <summary>
        /// Empties the store; the order stays.
        /// </summary>
        public void Init()
        {
            reels.Clear();
            orderDesc = null;
        }

        /// <summary>
        /// Starts over for a newly opened order.
        /// </summary>
        public void Reset(string newOrderId)
        {
            Init();
            orderId = newOrderId;
        }

        public bool ContainsReel(string reelId)
        {
            return reelId != null && reels.ContainsKey(reelId);
        }

        public ReelData GetReelData(string reelId)
        {
            return ContainsReel(reelId) ? reels[reelId].content.rData : null;
        }

        public bool IsReelDataOngoing(string reelId)
        {
            return ContainsReel(reelId) && (reels[reelId].status == CurrReelStatus.inProduction || reels[reelId].status == CurrReelStatus.waitForComplete);
        }

        /// <summary>
        /// The inspection reports the reel acquired: its last update is still to come.
        /// </summary>
        public void CompleteReel(string protId)
        {
            if (ContainsReel(protId) && reels[protId].status == CurrReelStatus.inProduction)
                reels[protId].status = CurrReelStatus.waitForComplete;
        }

        /// <summary>
        /// The reel is closed: every reel still held is complete.
        /// </summary>
        public void CompleteReels()
        {
            foreach (CurrentReelData reel in reels.Values)
                if (reel.status != CurrReelStatus.availableViaDataserver)
                    reel.status = CurrReelStatus.completed;
        }

        /// <summary>
        /// The data server lists the reel; a reel still in production keeps its status.
        /// </summary>
        public void SetToBeAvailableViaDataserver(string reelId)
        {
            if (ContainsReel(reelId) && !IsReelDataOngoing(reelId))
                reels[reelId].status = CurrReelStatus.availableViaDataserver;
        }

        /// <summary>
        /// Drops the reels that the data server serves.
        /// </summary>
        public void RemoveWhatPossible()
        {
            foreach (string reelId in reels.Where(r => r.Value.status == CurrReelStatus.availableViaDataserver).Select(r => r.Key).ToList())
                reels.Remove(reelId);
        }

        /// <summary>
        /// Stores the pushed protocol of a reel and returns the reel id (the protocol file id).
        /// An unknown reel starts in production; the update awaited after the reel acquisition
        /// completes it.
        /// </summary>
        public string Update(XElement currReel, string protPath)
        {
            ProtocolDataElement protElem = new ProtocolDataElement(currReel);
            OrigProtocolFileData prot = new OrigProtocolFileData(protElem, protPath, null);
            string reelId = prot.GetProtFileId();
            if (string.IsNullOrEmpty(reelId))
                throw new ReelDataException("Current reel protocol without id (" + protPath + ")");

            OrderData order = prot.GetOrderInfo();
            TimeProtocolEntry prodInfo = prot.GetProductionInfo();
            ReelLanesLengthStats stats = prot.GetLengthStatistics();
            if (order != null && order.JobInfo != null)
                orderDesc = new AvailableOrderData(order.Number, order.JobInfo.Name, prodInfo != null ? prodInfo.Comment : "",
                    order.JobInfo.Customer, order.JobInfo.LengthUnit, "");

            DateTime end = DateTime.Now;
            if (prodInfo != null && prodInfo.End != null)
                DateTime.TryParse(prodInfo.End.Date + " " + prodInfo.End.Time, out end);
            AvailableReelData desc = new AvailableReelData(reelId, end, "", "", null,
                stats.LenDataValid, stats.InactiveLength, stats.ActiveLength, stats.LaneDataValid, stats.NbLanes,
                null, ReelLoadableStatus.ReadOnly, false, false, true, true, protPath);

            // The reel data reads the protocol held in memory, not a file.
            AllProdProtocolDataAccess protAccess = new AllProdProtocolDataAccess();
            protAccess.Add(reelId, new ProdProtocolData(null, protElem, protPath));
            AllReelDataAccess reelAccess = new AllReelDataAccess();
            reelAccess.Add(reelId, new ReelDefData("", reelId, new ReelProtocolAccess(reelId, stats), protPath));
            ReelData.ReturnMode rMode;
            ReelData.Status rStatus;
            ReelData rData = new ReelData(reelId, ReelData.ApplicationMode.ProtAccessRead, "", "",
                new ReelDataAccess(protAccess, reelAccess, null), ReelData.ReelDirectionMode.DirectionFromDataCurrentStep, out rMode, out rStatus);
            if (rMode == ReelData.ReturnMode.Error)
                Log.Save(Log.LogType.ISDT, Log.LogLevel.WARNING, this, "Update", "reel data of " + reelId + " not loaded");

            CurrentReelContentData content = new CurrentReelContentData(protElem, desc, rMode == ReelData.ReturnMode.Error ? null : rData);
            if (ContainsReel(reelId))
            {
                reels[reelId].UpdateContent(content);
                if (reels[reelId].status == CurrReelStatus.waitForComplete)
                    reels[reelId].status = CurrReelStatus.completed;
            }
            else
            {
                reels.Add(reelId, new CurrentReelData(content, CurrReelStatus.inProduction));
            }
            return reelId;
        }
    }
}
