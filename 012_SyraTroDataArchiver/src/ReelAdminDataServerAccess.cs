/*
 * Client for a ReelAdmin service reached over net.tcp at a given IP and port. Connect rebuilds the
 * channel factory and channel, probes the server with CheckConnection and reports any change in
 * status through ConnectStatusChangedEvent. When Connect throws, it arms a one-shot one-second
 * timer whose callback rechecks the status and calls Connect again while disconnected. Every call
 * on the channel is made under lock(this). RemoveOrder and AddOrder do nothing while no channel
 * exists.
 */
using SyraTro.Logging;

using System;
using System.ServiceModel;

namespace SyraTro.Data.Archiver
{
    internal class ReelAdminDataServerAccess
    {
        /// <summary>
        /// Raised only when a status check differs from the previous result, with the new status as
        /// argument.
        /// </summary>
        public event ConnectStatusChangedDelegate ConnectStatusChangedEvent;
        public delegate void ConnectStatusChangedDelegate(Boolean connected);

        string _client;
        string _ip;
        int _port;
        ChannelFactory<IReelAdminAccess> _factoryReelAdmin;
        IReelAdminAccess _channelReelAdmin;

        System.Timers.Timer _aliveTimer;
        /// <summary>
        /// Counts Connect attempts since the last successful probe and is reset to zero on success.
        /// </summary>
        int _connectCount;

        /// <summary>
        /// Starts false, so the first successful check raises the event with true.
        /// </summary>
        bool previousConnectStatus;

        public ReelAdminDataServerAccess(string ip, int port)
        {
            _ip = ip;
            _port = port;

            _connectCount = 0;

            _client = Environment.GetEnvironmentVariable("COMPUTERNAME") + @"\" + DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss") + DateTime.Now.Millisecond.ToString("000");
            
            // With AutoReset false, the timer fires once each time it is enabled.
            _aliveTimer = new System.Timers.Timer(1000);
            _aliveTimer.Elapsed += checkAlive;
            _aliveTimer.AutoReset = false;

            previousConnectStatus = false;
        }

        public bool Connect()
        {
            bool open = false;
            _connectCount++;
            try
            {
                EndpointAddress? epa = new EndpointAddress(String.Format(Binds.GetStreamBindingUri, _ip, _port));
                NetTcpBinding binding = Binds.GetStreamBinding();
                // The previous factory is aborted before a new one replaces it; Abort closes it at
                // once without a graceful shutdown.
                if (_factoryReelAdmin != null)
                    _factoryReelAdmin.Abort();
                _factoryReelAdmin = new ChannelFactory<IReelAdminAccess>(binding, epa);
                _channelReelAdmin = _factoryReelAdmin.CreateChannel();

                // The channel is only proven usable by this call; creating it does not contact the
                // server.
                // One call at a time on the channel: the alive timer and the state machine share it,
                // and Mono's net.tcp channel fails two calls in flight at once.
                lock (this) open = _channelReelAdmin.CheckConnection();
                bool rtn = open;

                // This probes the server again through IsConnected, so a successful Connect calls
                // CheckConnection twice.
                checkSendChange();

                if (open)
                {
                    _connectCount = 0;
                }

                return rtn;
            }
            catch
            {
                open = false;
            }

            // Reached only when an exception was thrown above; the timer's callback will then
            // retry Connect.
            if (!_aliveTimer.Enabled)
            {
                _aliveTimer.Enabled = true;
            }

            return open;
        }

        /// <summary>
        /// Returns false when no channel exists or the probe throws.
        /// </summary>
        public bool IsConnected()
        {
            try
            {
                if (_channelReelAdmin != null)
                {
                    lock (this) return _channelReelAdmin.CheckConnection();
                }
                else
                {
                    return false;
                }
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread when the timer elapses. It calls Connect again only while
        /// the last known status is disconnected.
        /// </summary>
        void checkAlive(object sender, System.Timers.ElapsedEventArgs e)
        {
            checkSendChange();

            if (!previousConnectStatus)
            {
                Connect();
            }
        }

        /// <summary>
        /// Compares a fresh probe with the stored status. For example, false then true raises the
        /// event with true, which DataArchiver counts as one more connection.
        /// </summary>
        private void checkSendChange()
        {
            bool connectStatus = IsConnected();
            if(connectStatus != previousConnectStatus)
            {
                if(ConnectStatusChangedEvent != null)
                {
                    ConnectStatusChangedEvent(connectStatus);
                }
            }
            previousConnectStatus = connectStatus;
        }

        /// <summary>
        /// True only for OP_RESULT_SUCCESS, false when no channel exists; exceptions from the call
        /// reach the caller.
        /// </summary>
        public bool RemoveOrder(string orderId)
        {
            bool result = false;
            try
            {
                if (_channelReelAdmin != null)
                {
                    OrderFileOpResult OrderRes;
                    lock (this) OrderRes = _channelReelAdmin.RemoveOrderFromList(orderId);
                    if (OrderRes == OrderFileOpResult.OP_RESULT_SUCCESS)
                    {
                        result = true;
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return result;
        }

        /// <summary>
        /// Asks the server to update its order list from the given path; it is a no-op while no
        /// channel exists.
        /// </summary>
        public void AddOrder(string path)
        {
            try
            {
                if (_channelReelAdmin != null)
                {
                    lock (this) _channelReelAdmin.UpdateOrderListFromFile(path);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }
}
