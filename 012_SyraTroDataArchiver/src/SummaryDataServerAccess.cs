/*
 * Keeps a net.tcp WCF channel to a summary data service, reports connect and disconnect changes
 * through an event, and turns the service's admin summary into Order and Reel lists. Connect
 * builds a fresh channel factory, probes it and starts a one-shot 2-second timer. Each tick
 * compares a new probe with the last result, raises the event on a change, reconnects while down
 * and rearms itself. Every call on the channel is made under a lock on the instance, so the timer
 * thread and callers never overlap on it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.ServiceModel;
using System.Threading;
using System.Timers;

namespace SyraTro.Data.Archiver
{
    internal class SummaryDataServerAccess
    {
        public delegate void ConnectStatusChangedDelegate(bool connected);
        private event ConnectStatusChangedDelegate _connectStatusChanged;
        /// <summary>
        /// Handlers run on whichever thread does the check: the caller of Connect, or a thread-pool
        /// thread when the alive timer fires.
        /// </summary>
        public event ConnectStatusChangedDelegate ConnectStatusChangedEvent { add { _connectStatusChanged += value; } remove { _connectStatusChanged -= value; } }
        
        private string _client;

        private string _ip;
        private int _port;

        private ChannelFactory<ISummaryAccess> _factorySummary;
        private ISummaryAccess _channelSummary;

        private System.Timers.Timer _aliveTimer;
        private int _connectCount;
        private bool previousConnectStatus;

        public SummaryDataServerAccess(string ip, int port)
        {
            _ip = ip;
            _port = port;
            _connectCount = 5;
            // Client id sent with each summary request: machine name, a backslash, then the
            // creation time down to milliseconds.
            _client = Environment.GetEnvironmentVariable("computername") + "\\" + DateTime.Now.ToString("dd.MM.yyyy hh:mm:ss") + DateTime.Now.Millisecond.ToString(".000");

            _aliveTimer = new System.Timers.Timer(2000);
            _aliveTimer.Elapsed += checkAlive;
            // With AutoReset off, ticks never overlap; checkAlive rearms the timer when it
            // finishes, leaving a 2-second gap between checks.
            _aliveTimer.AutoReset = false;
            // Starting at false means nothing is raised while early attempts fail, only once a
            // connection succeeds.
            previousConnectStatus = false;

        }

        public bool Connect()
        {
            bool bRet = false;
            try
            {
                _connectCount++;
                EndpointAddress address = new EndpointAddress(string.Format("net.tcp://{0}:{1}/SummaryDataAccess", _ip, _port));
                NetTcpBinding tcpbinding = Binds.GetStreamBinding();

                // The old factory is aborted rather than closed, so a dead connection is dropped
                // at once before the new one replaces it.
                if (_factorySummary != null)
                    _factorySummary.Abort();
                _factorySummary = new ChannelFactory<ISummaryAccess>(tcpbinding, address);
                _channelSummary = _factorySummary.CreateChannel();
                // One call at a time on the channel: the alive timer and the state machine share it,
                // and Mono's net.tcp channel fails two calls in flight at once.
                lock (this) bRet = _channelSummary.CheckConnection();
                // Probes again through IsConnected to store the status and raise the event if it
                // changed.
                checkSendChange();

                if (bRet)
                {
                    _connectCount = 5;
                }
            }
            catch
            {
                // Any failure building or probing the channel counts as not connected; the timer
                // still starts below, so the next tick retries.
                bRet = false;
            }

            if(false == _aliveTimer.Enabled)
            {
                _aliveTimer.Enabled = true;
            }

            return bRet;
        }

        public bool IsConnected()
        {
            try
            {
                // Before the first Connect there is no channel, so the answer is false.
                if (_channelSummary != null)
                    lock (this) return _channelSummary.CheckConnection();

                return false;
            }
            catch
            {
                return false;
            }
        }

        public List<Order> GetAdminSummary(ReeldataMode mode)
        {
            List<Order> lList = new List<Order>();
            try
            {
                if (_channelSummary != null)
                {
                    AvailableData data;
                    lock (this) data = _channelSummary.GetAdminSummary(mode, _client);
                    foreach(KeyValuePair<string, AvailableOrderReelPathData> kvp in data)
                    {
                        Order order = new Order();
                        order.Key = kvp.Key;
                        order.Machine = kvp.Value.Machine;
                        order.ProtPath = kvp.Value.ProtPath;
                        // Prot is the last segment of ProtPath, e.g. /data/P17 gives P17.
                        order.Prot = (new DirectoryInfo(order.ProtPath)).Name;
                        order.DataRoot = kvp.Value.DataRoot;
                        order.Customer = kvp.Value.Customer;
                        order.Ordername = kvp.Value.Ordername;
                        order.Ordernumber = kvp.Value.Ordernumber;
                        order.ReferenceImg = null;
                        if (false == string.IsNullOrWhiteSpace(kvp.Value.RefImage))
                        {
                            FileInfo fi = new FileInfo(kvp.Value.RefImage);
                            order.ReferenceImg = fi.Name;
                        }

                        // Starts at DateTime's default value, which an order without reels keeps
                        // as its end time.
                        DateTime endtime = new DateTime();
                        foreach(var reelpair in kvp.Value.GetReels())
                        {
                            Reel reel = new Reel();
                            reel.Reelnumber = reelpair.Value.CustomerReelId;
                            reel.ProductDate = reelpair.Value.Endtime;
                            // Counts inspected and uninspected length on every lane, e.g. (100 +
                            // 400) * 2 lanes = 1000.
                            reel.Length = (reelpair.Value.NoninspectedLen + reelpair.Value.InspectedLen) * reelpair.Value.NbLanes;
                            order.ReelList.Add(reel);
                            
                            // The clock value is relabelled as UTC, not converted; the order keeps
                            // the latest reel end.
                            DateTime endutc = DateTime.SpecifyKind(reelpair.Value.Endtime, DateTimeKind.Utc);
                            if (endutc.CompareTo(endtime) > 0)
                                endtime = endutc;
                        }
                        order.EndTime = endtime;

                        lList.Add(order);
                    } 
                }
            }
            catch (Exception ex)
            {
                // Service errors reach the caller instead of a partial list.
                throw ex;
            }

            return lList;
        }

        private void checkAlive(Object sender, ElapsedEventArgs e )
        {
            // Refreshes the stored status first, so the reconnect decision below rests on a fresh
            // probe.
            checkSendChange();
            if (!previousConnectStatus)
            {
                Connect();
            }
            _aliveTimer.Enabled = true;
        }

        private void checkSendChange()
        {
            bool bConnect = IsConnected();
            // Only a change raises the event, so subscribers get one call per transition, not one
            // per tick.
            if (bConnect != previousConnectStatus)
            {

                if (_connectStatusChanged != null)
                    _connectStatusChanged(bConnect);
            }
            previousConnectStatus = bConnect;
        }
    }
}
