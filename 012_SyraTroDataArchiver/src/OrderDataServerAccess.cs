/*
 * Keeps a WCF net.tcp connection to an order server and forwards order lock, unlock and lock-state
 * queries over it. Connect builds a fresh channel factory and channel, probes it, and arms a
 * ten-second one-shot timer. Each tick reports any status change and, while the last known status
 * is disconnected, calls Connect again before re-arming the timer. Status is compared with the
 * last value seen, so subscribers hear only transitions, starting from an assumed disconnected
 * state. Every call on the shared channel is made under a lock on this instance.
 */
using System;
using System.ServiceModel;

namespace SyraTro.Data.Archiver
{
    /// <summary>
    /// 6. Data-Server
    /// </summary>
    class OrderDataServerAccess
    {
        public delegate void ConnectStatusChangedDelegate(bool connected); // 状態変化ハンドラのデリゲート

        /// <summary>
        /// 状態変化ハンドラ
        /// </summary>
        public event ConnectStatusChangedDelegate ConnectStatusChangedEvent;

        private string _client;
        private string _ip;
        private int _port;

        private ChannelFactory<IOrderProtocolAccess> _factoryOrder;
        private IOrderProtocolAccess _channelOrder;

        // 通信状態監視関連
        private System.Timers.Timer _aliveTimer;
        private int _connectCount;
        /// <summary>
        /// Last status seen by checkSendChange. Starting at false means the first successful check
        /// raises the event with true, and the timer keeps retrying until then.
        /// </summary>
        private bool previousConnectStatus;

        public OrderDataServerAccess(string ip, int port)
        {
            this._ip = ip;
            this._port = port;
            _connectCount = 3;
            DateTime now = DateTime.Now;
            // The value is the machine name, then " : ", then a 17-digit local timestamp: 14
            // digits of date and time plus three digits of milliseconds.
            this._client = Environment.GetEnvironmentVariable("COMPUTERNAME") + " : " + now.ToString("yyyyMMddHHmmss") + now.Millisecond.ToString("000");

            this._aliveTimer = new System.Timers.Timer(10 * 1000);
            this._aliveTimer.Elapsed += new System.Timers.ElapsedEventHandler(checkAlive);
            // The timer is one-shot, so checkAlive re-arms it itself after each check.
            this._aliveTimer.AutoReset = false;

            this.previousConnectStatus = false;
        }

        /// <summary>
        /// Data-Server Connection
        /// </summary>
        public bool Connect()
        {
            bool ret = false;
            try
            {
                _connectCount += 1;
                EndpointAddress address = new EndpointAddress(string.Format("net.tcp://{0}:{1}/OrderPortAccess", _ip, _port));
                System.ServiceModel.NetTcpBinding myBinding = Binds.GetStreamBinding();
                // Abort drops the previous factory and its channels without a graceful close, so a
                // reconnect replaces the old connection rather than adding to it.
                if (this._factoryOrder != null)
                    this._factoryOrder.Abort();
                this._factoryOrder = new ChannelFactory<IOrderProtocolAccess>(myBinding, address);
                _channelOrder = this._factoryOrder.CreateChannel();
                // One call at a time on the channel: the alive timer and the state machine share it,
                // and Mono's net.tcp channel fails two calls in flight at once.
                lock (this) ret = _channelOrder.CheckConnection();
                // This probes the server a second time through IsConnected and raises the status
                // event if the result differs from the last seen status.
                checkSendChange();

                if (ret == true)
                {
                    _connectCount = 0;  // とりあえず繋がったら戻す
                }
            }
            catch
            {
                // Any failure while building or probing the channel counts as not connected. The
                // timer below is still armed, so retries continue.
                ret = false;
            }

            // 繋がらなかった場合でも、watch dog の用にTcp接続し続ける♪
            if (_aliveTimer.Enabled == false)
            {
                _aliveTimer.Enabled = true;
            }
            return ret;
        }

        /// <summary>
        /// Data-Server Connection Check
        /// </summary>
        public bool IsConnected()
        {
            try
            {
                if (this._channelOrder != null)
                {
                    // Exceptions from the probe, such as those from a faulted channel, are
                    // reported as disconnected rather than thrown.
                    lock (this) return this._channelOrder.CheckConnection();
                }
                return false;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Connection Check
        /// </summary>
        private void checkAlive(Object sender, System.Timers.ElapsedEventArgs e)
        {
            checkSendChange();

            // Reconnect only while the last status is disconnected; a live channel is reused as it
            // is.
            if ((this.previousConnectStatus == false))
            {
                this.Connect();

            }
            _aliveTimer.Enabled = true;
        }

        /// <summary>
        /// 通知
        /// </summary>
        private void checkSendChange()
        {
            bool Status = IsConnected();
            if (Status != previousConnectStatus)
            {
                if (this.ConnectStatusChangedEvent != null)
                {
                    // On timer ticks this runs on a thread-pool thread, not the thread that
                    // created this object.
                    this.ConnectStatusChangedEvent(Status);
                }
            }
            previousConnectStatus = Status;
        }

        /// <summary>
        /// Orderにロックする
        /// </summary>
        public bool LockOrder(string orderId)
        {
            bool ret = false;
            try
            {
                // If no channel was ever created, the result is false without contacting the
                // server. Exceptions from the call reach the caller.
                if (_channelOrder != null)
                {
                    lock (this) ret = _channelOrder.LockOrderFromExternal(orderId);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return ret;
        }

        /// <summary>
        /// Orderのロックを解除する
        /// </summary>
        public bool UnlockOrder(string orderId)
        {
            bool ret = false;
            try
            {
                if (_channelOrder != null)
                {
                    lock (this) ret = _channelOrder.UnlockOrderFromExternal(orderId);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return ret;
        }

        /// <summary>
        /// Orderのロック状態取得
        /// </summary>
        public bool IsOrderLocked(string orderId)
        {
            bool ret = false;
            try
            {
                if (_channelOrder != null)
                {
                    lock (this) ret = _channelOrder.IsOrderLocked(orderId);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return ret;
        }
    }
}
