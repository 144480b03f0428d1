/*
 * Wraps a WCF net.tcp client for a remote diagnostic service. Connect builds a channel to the
 * given host and port, sends the client identifier through CheckConnection, and raises
 * ConnectStatusChangedEvent with the answer. IsConnected and the three setters go through that
 * channel and do nothing, or report false, until Connect has created one. Exceptions from channel
 * calls are rethrown to the caller.
 */
using System;
using SyraTro.Data.Fetch;
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace SyraTro.Data.Fetch
{
	internal class FetchDiagnosticAccess
	{
		public delegate void ConnectStatusChangedDelegate(bool connected);

		public event ConnectStatusChangedDelegate ConnectStatusChangedEvent;

		private string _client;
		private string _ip;
		private int _port;
		private ChannelFactory<IDiagnosticAccess> _factoryDiagnostic;
		private IDiagnosticAccess _channelDiagnostic;
		private int _connectCount = 0;
		private bool previousConnectStatus = false;

		public FetchDiagnosticAccess(string ip, int port)
		{
			this._ip = ip;
			this._port = port;

			this._connectCount = 0;

			var currentTime = DateTime.Now;
			// The identifier is the machine name, "_PROCESS_", ten digits of month, day, hour,
			// minute and second, then three digits of milliseconds, so two instances created in
			// the same millisecond on one machine share it.
			this._client = Environment.GetEnvironmentVariable("COMPUTERNAME") + "_" + "PROCESS_" + currentTime.ToString("MMddHHmmss") + currentTime.Millisecond.ToString("000");
		}

		public bool Connect()
		{
			try
			{
				this._connectCount++;
				var address = new EndpointAddress(string.Format("net.tcp://{0}:{1}/DiagnosticAccess", this._ip, this._port));
				var binding = Binds.GetStreamBinding();

				// Each call builds a new factory and channel and aborts the previous factory,
				// which also drops its channel's connection, before overwriting them.
				if (this._factoryDiagnostic != null)
					this._factoryDiagnostic.Abort();
				this._factoryDiagnostic = new ChannelFactory<IDiagnosticAccess>(binding, address);
				this._channelDiagnostic = this._factoryDiagnostic.CreateChannel();
				// The service's reply is taken as the connection state, and the event below fires
				// on every Connect call with it, not only when the state changes.
				var onConnect = this._channelDiagnostic.CheckConnection(this._client);

				previousConnectStatus = onConnect;
				var currentConnectedStatus = onConnect;
				if (this.ConnectStatusChangedEvent != null)
					this.ConnectStatusChangedEvent(currentConnectedStatus);
				if (currentConnectedStatus)
					this._connectCount = 2;

				return currentConnectedStatus;
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}

		/// <summary>
		/// Makes a fresh remote call each time, so it can throw when the service is unreachable
		/// rather than return false.
		/// </summary>
		public bool IsConnected()
		{
			try
			{
				if (this._channelDiagnostic != null)
					return this._channelDiagnostic.CheckConnection(this._client);

				return false;
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}

		public void SetReelFetchLastTryTime(string uri, DateTime time)
		{
			try
			{
				// Before the first Connect the channel is null, so the time is silently not sent.
				if (this._channelDiagnostic != null)
					this._channelDiagnostic.SetReelFetchLastTryTime(uri, time);
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}

		public void SetReelFetchLastUpdateTime(string uri, DateTime time)
		{
			try
			{
				if (this._channelDiagnostic != null)
					this._channelDiagnostic.SetReelFetchLastUpdateTime(uri, time);
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}

		public void SetReelFetchLastDownloadTime(string uri, DateTime time)
		{
			try
			{
				if (this._channelDiagnostic != null)
					this._channelDiagnostic.SetReelFetchLastDownloadTime(uri, time);
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}
	}
}
