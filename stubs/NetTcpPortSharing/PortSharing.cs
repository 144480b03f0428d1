// Stand-in for WCF's net.tcp port sharing under Mono.
// .NET Framework lets several ServiceHosts of one process listen on one net.tcp port, told apart
// by the path of their address. Mono's WCF opens one socket per endpoint, so the second host on a
// port fails ("Address already in use"), and it listens where the config file's address says,
// whatever address the program sets before Open. This endpoint behavior, named in an exe.config
// (<behaviorExtensions>), moves each endpoint's listener to a free loopback port and routes the
// connections that arrive on the port of the endpoint's address to it, by the Via of the net.tcp
// preamble ([MC-NMF]). Mono's listener also closes a streamed (singleton mode) connection after
// one request, where the client sends its next request on the same connection: the router gives
// each such request a connection of its own. Under .NET Framework it does nothing.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel.Channels;
using System.ServiceModel.Configuration;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.Threading.Tasks;

namespace NetTcpPortSharing
{
    /// <summary>Config element: &lt;add name="netTcpPortSharing" type="NetTcpPortSharing.PortSharingElement, NetTcpPortSharing" /&gt;</summary>
    public class PortSharingElement : BehaviorExtensionElement
    {
        public override Type BehaviorType { get { return typeof(PortSharingBehavior); } }

        protected override object CreateBehavior() { return new PortSharingBehavior(); }
    }

    public class PortSharingBehavior : IEndpointBehavior
    {
        static readonly bool OnMono = Type.GetType("Mono.Runtime") != null;
        Router router;
        string path;

        // Called before the endpoint's listener is built: the listener goes to a free loopback port.
        public void AddBindingParameters(ServiceEndpoint endpoint, BindingParameterCollection bindingParameters)
        {
            Uri address = endpoint.Address.Uri;
            if (!OnMono || address.Scheme != "net.tcp")
                return;
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int backendPort = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            endpoint.ListenUri = new Uri(string.Format("net.tcp://127.0.0.1:{0}{1}", backendPort, address.AbsolutePath));
            path = address.AbsolutePath;
            router = Router.Add(address.Port, path, backendPort);
        }

        // The route is dropped when the endpoint's dispatcher closes.
        public void ApplyDispatchBehavior(ServiceEndpoint endpoint, EndpointDispatcher endpointDispatcher)
        {
            if (router == null)
                return;
            Router r = router;
            string p = path;
            endpointDispatcher.ChannelDispatcher.Closed += delegate { r.Remove(p); };
            endpointDispatcher.ChannelDispatcher.Faulted += delegate { r.Remove(p); };
        }

        public void ApplyClientBehavior(ServiceEndpoint endpoint, ClientRuntime clientRuntime) { }

        public void Validate(ServiceEndpoint endpoint) { }
    }

    /// <summary>One listening socket per shared port, forwarding each connection to the listener of its path.</summary>
    class Router
    {
        static readonly Dictionary<int, Router> routers = new Dictionary<int, Router>();
        readonly Dictionary<string, int> routes = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
        readonly List<TcpClient> connections = new List<TcpClient>();
        readonly int port;
        TcpListener listener;

        Router(int port) { this.port = port; }

        internal static Router Add(int port, string path, int backendPort)
        {
            lock (routers)
            {
                Router r;
                if (!routers.TryGetValue(port, out r))
                {
                    r = new Router(port);
                    r.listener = new TcpListener(IPAddress.Any, port);
                    r.listener.Start();
                    routers.Add(port, r);
                    Task.Run(() => r.AcceptLoop(r.listener));
                }
                r.routes[path] = backendPort;
                return r;
            }
        }

        internal void Remove(string path)
        {
            lock (routers)
            {
                if (routes.Remove(path) && routes.Count == 0 && listener != null)
                {
                    listener.Stop();
                    listener = null;
                    routers.Remove(port);
                    foreach (TcpClient connection in connections)
                        connection.Close();
                }
            }
        }

        async Task AcceptLoop(TcpListener l)
        {
            while (true)
            {
                TcpClient client;
                try { client = await l.AcceptTcpClientAsync(); }
                catch (Exception) { return; } // stopped
                lock (routers)
                    connections.Add(client);
                // A thread of its own: the forwarding waits in blocking reads for the client's
                // next request, which would hold the program's pool threads.
                new System.Threading.Thread(() => Forward(client)) { IsBackground = true }.Start();
            }
        }

        // A duplex connection (buffered transfer) is handed on as it is. In singleton mode
        // (streamed transfer) Mono's listener serves one request per connection and then closes
        // it, while the client sends its next request on the same connection, after a new
        // preamble: each such exchange gets its own connection to the listener.
        void Forward(TcpClient client)
        {
            TcpClient backend = null;
            try
            {
                NetworkStream cs = client.GetStream();
                while (true)
                {
                    MemoryStream copy = new MemoryStream();
                    int mode;
                    string via = ReadVia(cs, copy, out mode);
                    int backendPort;
                    lock (routers)
                    {
                        if (via == null || !routes.TryGetValue(new Uri(via).AbsolutePath, out backendPort))
                            return;
                    }
                    if (backend != null)
                        backend.Close();
                    backend = new TcpClient();
                    backend.Connect(IPAddress.Loopback, backendPort);
                    NetworkStream bs = backend.GetStream();
                    bs.Write(copy.GetBuffer(), 0, (int)copy.Length);
                    Task reply = bs.CopyToAsync(cs);
                    if (mode != 1)
                    {
                        Task.WaitAny(cs.CopyToAsync(bs), reply);
                        return;
                    }
                    ForwardSingletonRequest(cs, bs);
                    // The client's next byte, if any, opens the next exchange.
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                lock (routers)
                    connections.Remove(client);
                client.Close();
                if (backend != null)
                    backend.Close();
            }
        }

        // Hands on the rest of a singleton-mode request ([MC-NMF] 2.2.4): the preamble's remaining
        // records up to the preamble end, the unsized envelope (chunks up to a zero length), the
        // end record.
        static void ForwardSingletonRequest(Stream cs, Stream bs)
        {
            MemoryStream copy = new MemoryStream();
            int record;
            while ((record = ReadByte(cs, copy)) != 0x0C)   // preamble end
            {
                if (record == 3)            // known encoding
                    ReadByte(cs, copy);
                else if (record == 4)       // extensible encoding: length-prefixed text
                    ReadBytes(cs, copy, ReadLength(cs, copy));
                else
                    throw new InvalidDataException();
                bs.Write(copy.GetBuffer(), 0, (int)copy.Length);
                copy.SetLength(0);
            }
            bs.Write(copy.GetBuffer(), 0, (int)copy.Length);
            copy.SetLength(0);
            while ((record = ReadByte(cs, copy)) != 0x07)   // end record
            {
                if (record != 0x05)         // unsized envelope
                    throw new InvalidDataException();
                bs.Write(copy.GetBuffer(), 0, (int)copy.Length);
                copy.SetLength(0);
                int length;
                while ((length = ReadLength(cs, copy)) > 0)
                {
                    bs.Write(copy.GetBuffer(), 0, (int)copy.Length);
                    copy.SetLength(0);
                    byte[] chunk = new byte[length];
                    for (int n = 0; n < length; )
                    {
                        int read = cs.Read(chunk, n, length - n);
                        if (read <= 0)
                            throw new EndOfStreamException();
                        n += read;
                    }
                    bs.Write(chunk, 0, length);
                }
            }
            bs.Write(copy.GetBuffer(), 0, (int)copy.Length);
            bs.Flush();
        }

        // Reads the preamble up to and with the via record ([MC-NMF] 2.2.3: version, mode, via),
        // keeping the bytes read so they can be handed on.
        static string ReadVia(Stream s, MemoryStream copy, out int mode)
        {
            mode = 0;
            while (true)
            {
                int record = s.ReadByte();
                if (record < 0)
                    return null;            // the client has closed the connection
                copy.WriteByte((byte)record);
                if (record == 0)            // version record: major, minor
                {
                    ReadBytes(s, copy, 2);
                }
                else if (record == 1)       // mode record
                {
                    mode = ReadByte(s, copy);
                }
                else if (record == 2)       // via record: length-prefixed UTF-8 text
                {
                    return System.Text.Encoding.UTF8.GetString(ReadBytes(s, copy, ReadLength(s, copy)));
                }
                else
                {
                    return null;
                }
            }
        }

        // 7-bit encoded length.
        static int ReadLength(Stream s, MemoryStream copy)
        {
            int length = 0;
            for (int shift = 0; ; shift += 7)
            {
                int b = ReadByte(s, copy);
                length |= (b & 0x7F) << shift;
                if ((b & 0x80) == 0)
                    return length;
            }
        }

        static byte[] ReadBytes(Stream s, MemoryStream copy, int count)
        {
            byte[] bytes = new byte[count];
            for (int n = 0; n < count; n++)
                bytes[n] = (byte)ReadByte(s, copy);
            return bytes;
        }

        static int ReadByte(Stream s, MemoryStream copy)
        {
            int b = s.ReadByte();
            if (b < 0)
                throw new EndOfStreamException();
            copy.WriteByte((byte)b);
            return b;
        }
    }
}
