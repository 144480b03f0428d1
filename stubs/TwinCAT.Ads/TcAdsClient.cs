// Stand-in for the Beckhoff TwinCAT ADS library (TwinCAT.Ads) and for the PLC it talks to. Neither
// the vendor library nor a PLC is here. This client reaches a target only when its AMS net id names
// this machine (its first four parts are a loopback or local address, e.g. "127.0.0.1.1.1"); the
// PLC's variables are then held in memory, by symbol name (case-insensitive like PLC symbols), per
// target net id and port, so that every client connected to the same target reads back what any
// client wrote. A variable never written reads as zeros. The PLC program itself (its reactions to
// request flags) is not here: whoever plays it (a test) learns of each write through
// VariableWritten. Otherwise only the members that SyraTro.Placement (019) calls exist.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;

namespace TwinCAT.Ads
{
    public class TcAdsClient : IDisposable
    {
        private static readonly Dictionary<string, Dictionary<string, byte[]>> Targets = new Dictionary<string, Dictionary<string, byte[]>>();
        private readonly Dictionary<int, string> _handles = new Dictionary<int, string>();
        private Dictionary<string, byte[]> _memory;
        private string _netId;
        private string _target;
        private int _nextHandle = 1;

        /// <summary>Raised after each Write with the target ("netId:port") and the symbol name.</summary>
        public static event Action<string, string> VariableWritten;

        public void Connect(string netId, int port)
        {
            string[] parts = (netId ?? "").Split('.');
            if (parts.Length != 6 || parts.Any(p => !byte.TryParse(p, out _)))
                throw new ArgumentException("Invalid AMS net id: " + netId);
            _netId = netId;
            lock (Targets)
            {
                _target = netId + ":" + port;
                if (!Targets.TryGetValue(_target, out _memory))
                    Targets[_target] = _memory = new Dictionary<string, byte[]>(StringComparer.OrdinalIgnoreCase);
            }
        }

        public DeviceInfo ReadDeviceInfo()
        {
            if (_memory == null)
                throw new InvalidOperationException("Not connected");
            IPAddress ip = IPAddress.Parse(string.Join(".", _netId.Split('.').Take(4)));
            bool local = IPAddress.IsLoopback(ip) || NetworkInterface.GetAllNetworkInterfaces()
                .SelectMany(n => n.GetIPProperties().UnicastAddresses).Any(a => a.Address.Equals(ip));
            if (!local)
                throw new InvalidOperationException("No ADS target reachable at " + _netId);
            return new DeviceInfo("PLC stand-in");
        }

        public int CreateVariableHandle(string variableName)
        {
            if (_memory == null)
                throw new InvalidOperationException("Not connected");
            lock (_handles)
            {
                _handles[_nextHandle] = variableName.TrimStart('.');
                return _nextHandle++;
            }
        }

        public void DeleteVariableHandle(int variableHandle)
        {
            lock (_handles)
            {
                if (!_handles.Remove(variableHandle))
                    throw new InvalidOperationException("Unknown variable handle " + variableHandle);
            }
        }

        /// <summary>Fills the stream from the variable's bytes; returns the number of bytes read.</summary>
        public int Read(int variableHandle, AdsStream dataStream)
        {
            string symbol = Symbol(variableHandle);
            byte[] buffer = dataStream.GetBuffer();
            Array.Clear(buffer, 0, buffer.Length);
            lock (_memory)
            {
                if (_memory.TryGetValue(symbol, out byte[] value))
                    Array.Copy(value, buffer, Math.Min(value.Length, buffer.Length));
            }
            dataStream.Position = 0;
            return buffer.Length;
        }

        /// <summary>Stores the whole stream as the variable's value.</summary>
        public void Write(int variableHandle, AdsStream dataStream)
        {
            string symbol = Symbol(variableHandle);
            lock (_memory)
                _memory[symbol] = dataStream.ToArray();
            dataStream.Position = 0;
            VariableWritten?.Invoke(_target, symbol);
        }

        public void Dispose()
        {
            lock (_handles)
                _handles.Clear();
            _memory = null;
        }

        private string Symbol(int variableHandle)
        {
            lock (_handles)
            {
                if (_memory == null || !_handles.TryGetValue(variableHandle, out string symbol))
                    throw new InvalidOperationException("Unknown variable handle " + variableHandle);
                return symbol;
            }
        }
    }

    public class DeviceInfo
    {
        public DeviceInfo(string name) { Name = name; }

        public string Name { get; }
    }

    /// <summary>A fixed-size buffer of the variable's size.</summary>
    public class AdsStream : System.IO.MemoryStream
    {
        public AdsStream(int length) : base(new byte[length], 0, length, true, true) { }
    }

    public class AdsBinaryReader : System.IO.BinaryReader
    {
        public AdsBinaryReader(AdsStream stream) : base(stream) { }
    }

    public class AdsBinaryWriter : System.IO.BinaryWriter
    {
        public AdsBinaryWriter(AdsStream stream) : base(stream) { }
    }
}
