using SyraTro.Logging;
using SyraTro.Reel;
using System;
using System.Reflection;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.ServiceModel.Channels;

namespace SyraTro.Data.ReelManager
{
    class ReelManagerDataQuery
    {
        public delegate void ConnectStatusChangedDelegate(bool connected);
        public event ConnectStatusChangedDelegate ConnectStatusChangedEvent;

        /// <summary>
        /// Built from the COMPUTERNAME environment variable plus the construction time's seconds
        /// and milliseconds, for example "HOST-07045".
        /// </summary>
        private string _client;
        private string _ip;
        private int _port;
        private ChannelFactory<IOrigReelManagementAccess> _factoryReelManagement;
        private IOrigReelManagementAccess _channelReelManagement;
        /// <summary>
        /// Counts Connect calls since the last one that reached a connected server; a successful
        /// connect resets it to 0.
        /// </summary>
        private int _connectCount;

        public ReelManagerDataQuery(string ip, int port)
        {
            _ip = ip;
            _port = port;
            _connectCount = 0;
            DateTime now = DateTime.Now;
            _client = System.Environment.GetEnvironmentVariable("COMPUTERNAME") + "-" + now.ToString("ss")+ now.Millisecond.ToString("000");
        }

        private bool previousConnectStatus;

        public bool Connect()
        {
            try
            {
                _connectCount++;

                EndpointAddress address = new EndpointAddress(string.Format(@"net.tcp://{0}:{1}/OrigReelManagementAccess", _ip, _port));

                NetTcpBinding tcpBinding = Binds.GetStreamBinding();

                // Abort closes the old channel and factory at once, without waiting for a graceful
                // close.
                if (_channelReelManagement != null)
                    ((ICommunicationObject)_channelReelManagement).Abort();
                if (_factoryReelManagement != null)
                    _factoryReelManagement.Abort();

                _factoryReelManagement = new ChannelFactory<IOrigReelManagementAccess>(tcpBinding, address);

                
                // Channel Creation for each method begin
                _channelReelManagement = _factoryReelManagement.CreateChannel();
                // This is the first remote call on the new channel. If the server cannot be
                // reached, the exception leaves Connect before the event is raised.
                bool localConnectionStatus = _channelReelManagement.CheckConnection();

                previousConnectStatus = localConnectionStatus;

                // Raised on every successful CheckConnection, whether the status is true or false
                // and whether or not it changed.
                if (ConnectStatusChangedEvent != null)
                    ConnectStatusChangedEvent(localConnectionStatus);

                if (localConnectionStatus)
                {
                    _connectCount = 0;
                }
                
                return localConnectionStatus;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        
        /// <summary>
        /// Each call makes a remote CheckConnection call, so a dropped connection shows up here as
        /// an exception rather than as false.
        /// </summary>
        public bool IsConnected()
        {
            try
            {
                if (_channelReelManagement != null)
                    return _channelReelManagement.CheckConnection();
                else
                    return false;                
            }
            catch (Exception ex)
            {
                throw ex;
            }           
        }

        /// <summary>
        /// The entry assembly's name is sent as an extra argument with the machine id.
        /// </summary>
        public OrigReelClientAvailableData GetNewReelInfo(string machineId)
        {
            try
            {
                if (_channelReelManagement != null)
                    return _channelReelManagement.GetNewReelInfo(machineId, Assembly.GetEntryAssembly().GetName().Name);
                else
                    return null;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public string[] GetAvailableIdModeDesc()
        {
            try
            {
                if (_channelReelManagement != null)
                    return _channelReelManagement.GetAvailableIdModeDesc();
                else
                    return null;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Like GetNewReelInfo, this also sends the entry assembly's name. A null
        /// baseCustomerIdMode is passed through as it is.
        /// </summary>
        public bool InsertAllAvailableReels(string machineId, CustomerReelIdModeData baseCustomerIdMode, bool cut, string idMode)
        {
            try
            {
                if (_channelReelManagement != null)
                    return _channelReelManagement.InsertAllAvailableReels(machineId, baseCustomerIdMode, cut, idMode, Assembly.GetEntryAssembly().GetName().Name);
                else
                    return false;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Forwards to the service's InsertReel, and unlike the calls above sends no assembly name.
        /// </summary>
        public bool InsertReelToSystem(string newReel, CustomerReelIdModeData baseCustomerIdMode, bool cut, string idMode)
        {
            try
            {
                if (_channelReelManagement != null)
                    return _channelReelManagement.InsertReel(newReel, baseCustomerIdMode, cut, idMode);
                else
                    return false;
            }
            catch (Exception ex)
            {
                throw ex;
            }            
        }

        public bool RepressReel(string newReel)
        {
            try
            {
                if (_channelReelManagement != null)
                    return _channelReelManagement.RepressReel(newReel);
                else
                    return false;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }
}
