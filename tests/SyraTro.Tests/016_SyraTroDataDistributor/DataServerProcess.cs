using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.ServiceModel;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using SyraTro.Data;

namespace SyraTro.Tests
{
    /// <summary>
    /// The data server (016) as its README command starts it: DataDistributor.exe (beside the test
    /// assembly) with a config in a temporary folder, on a free loopback port, over a data root
    /// that the caller fills, and with any further config elements given. Dispose ends the process
    /// and deletes the folder.
    /// </summary>
    public sealed class DataServerProcess : IDisposable
    {
        readonly ProgramProcess process;

        public int Port { get; }
        public string Folder { get; }
        public string DataRoot { get; }

        public string Output { get { return process.Output; } }

        public DataServerProcess(Action<string> fillDataRoot, string moreConfig = "")
        {
            Folder = Path.Combine(Path.GetTempPath(), "DataServer_" + Guid.NewGuid().ToString("N"));
            DataRoot = Path.Combine(Folder, "data");
            Directory.CreateDirectory(DataRoot);
            fillDataRoot?.Invoke(DataRoot);

            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            string config = Path.Combine(Folder, "DataDistributorConfig.xml");
            File.WriteAllText(config, "<DataDistributorConfig><Config><Port>" + Port + "</Port>"
                + "<Logging_Level>5</Logging_Level><Logging_Path>logs/</Logging_Path><DataRootPath>data/</DataRootPath>"
                + moreConfig + "</Config></DataDistributorConfig>");

            process = new ProgramProcess("DataDistributor.exe", config);

            // Main opens ClientManagement last.
            if (!process.WaitForOutput("ClientManagement up", 60))
            {
                string text = Output;
                Dispose();
                throw new InvalidOperationException("data server did not start:\n" + text);
            }
        }

        /// <summary>Copies the sample data root of 016's part folder (sample/data) into dataRoot.</summary>
        public static void CopySample(string dataRoot)
        {
            string sample = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(ThisFile()), "../../../016_SyraTroDataDistributor/sample/data"));
            foreach (string file in Directory.GetFiles(sample, "*", SearchOption.AllDirectories))
            {
                string target = Path.Combine(dataRoot, file.Substring(sample.Length + 1));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target);
            }
        }

        static string ThisFile([System.Runtime.CompilerServices.CallerFilePath] string file = "") { return file; }

        public EndpointAddress Address(string path)
        {
            return new EndpointAddress(string.Format("net.tcp://127.0.0.1:{0}/{1}", Port, path));
        }

        /// <summary>
        /// A channel of one of the streamed services (all but ClientManagement). Each call fails
        /// after 30 s: a Mono host that fails to write a reply leaves its client waiting.
        /// </summary>
        public T Channel<T>(string path)
        {
            return (T)new TimedCalls(typeof(T), new ChannelFactory<T>(Binds.GetStreamBinding(), Address(path)).CreateChannel()).GetTransparentProxy();
        }

        class TimedCalls : RealProxy
        {
            readonly object channel;

            public TimedCalls(Type type, object channel) : base(type) { this.channel = channel; }

            public override IMessage Invoke(IMessage message)
            {
                IMethodCallMessage call = (IMethodCallMessage)message;
                object[] args = call.Args;
                Task<object> task = Task.Run(() => call.MethodBase.Invoke(channel, args));
                try
                {
                    if (!task.Wait(TimeSpan.FromSeconds(30)))
                        return new ReturnMessage(new TimeoutException(call.MethodName + ": no reply from the data server"), call);
                }
                catch (AggregateException e)
                {
                    return new ReturnMessage(e.InnerException.InnerException ?? e.InnerException, call);
                }
                return new ReturnMessage(task.Result, args, args.Length, call.LogicalCallContext, call);
            }
        }

        public void Dispose()
        {
            process.Dispose();
            try
            {
                Directory.Delete(Folder, true);
            }
            catch (IOException)
            {
            }
        }
    }
}
