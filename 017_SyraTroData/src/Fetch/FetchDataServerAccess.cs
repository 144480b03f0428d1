/*
 * Wraps a net.tcp WCF client for a reel-management service at a given host and port. Connect must
 * run first, because it creates the channel factory and channel that IsConnected, CheckForNewReels
 * and CheckForDeletedReels use; until then those methods return false without contacting the
 * service. Each Connect reports its check result through ConnectStatusChangedEvent. Every reel
 * call sends a client id built once per instance, and exceptions from the channel are rethrown to
 * the caller.
 */
using SyraTro.Data;
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;


namespace SyraTro.Data.Fetch
{
    class FetchDataServerAccess
    {
        public delegate void ConnectStatusChangedDelegate(bool connected);

        public event ConnectStatusChangedDelegate ConnectStatusChangedEvent;
        private string _client;
        private string _ip;
        private int _port;
        private ChannelFactory<IOrigReelManagementAccess> _factoryReelManagement;
        private IOrigReelManagementAccess _channelReelManagement;
        /// <summary>
        /// Counts Connect attempts since the last one whose connection check returned true.
        /// </summary>
        private int _connectCount;
        private bool previousConnectStatus = false;

        public FetchDataServerAccess(string ip, int port)
        {
            _ip = ip;
            _port = port;
            _connectCount = 0;

            DateTime now = DateTime.Now;
            // The id is the machine name, an underscore, the date and 12-hour-clock time from
            // "yyyyMMdd_hhmmss", then three-digit milliseconds, so two instances created on one
            // machine differ unless they share the same millisecond.
            _client = Environment.GetEnvironmentVariable("COMPUTERNAME") + @"_" + now.ToString("yyyyMMdd_hhmmss") + now.Millisecond.ToString("000");
        }

        public bool Connect()
        {
            try
            {
                bool retVal;

                _connectCount++;

                EndpointAddress serviceIOrigReelManagementAccess = new EndpointAddress(string.Format("net.tcp://{0}:{1}/OrigReelManagementAccess", _ip, _port));
                NetTcpBinding connectionBindingReelManagement = Binds.GetStreamBinding();

                // Each call builds a new factory and channel and aborts the old factory, which
                // also aborts its channel, before replacing the references.
                if (_factoryReelManagement != null)
                {
                    _factoryReelManagement.Abort();
                }
                _factoryReelManagement = new ChannelFactory<IOrigReelManagementAccess>(connectionBindingReelManagement, serviceIOrigReelManagementAccess);
                _channelReelManagement = _factoryReelManagement.CreateChannel();

                // If the check throws, the exception leaves Connect before the event fires and
                // before the counter is reset.
                retVal = _channelReelManagement.CheckConnection();
                this.previousConnectStatus = retVal;
                // The null test skips raising the event when nothing has subscribed.
                if (ConnectStatusChangedEvent != null)
                {
                    ConnectStatusChangedEvent(retVal);
                }

                if (retVal == true)
                {
                    // Only a successful check clears the attempt count; a false result leaves it
                    // incremented.
                    _connectCount = 0;
                }
                return retVal;
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        public bool IsConnected()
        {
            bool retVal;
            try
            {
                if (_channelReelManagement != null)
                {
                    // The service is asked again on each call, so the result reflects the live
                    // channel rather than the last Connect.
                    retVal = _channelReelManagement.CheckConnection();
                    return retVal;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        public bool CheckForNewReels()
        {
            try
            {
                if (_channelReelManagement != null)
                {
                    return _channelReelManagement.CheckForNewReels(_client);
                }
                else
                {
                    return false;
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        public bool CheckForDeletedReels(List<string> dirsDeleted)
        {
            try
            {
                if (_channelReelManagement != null)
                {
                    // The list is passed to the service together with this instance's client id.
                    return _channelReelManagement.CheckForDeletedReels(_client, dirsDeleted);
                }
                else
                {
                    return false;
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }


    }
}
