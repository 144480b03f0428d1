using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using SyraTro.Data;
using SyraTro.Data.Query;
using SyraTro.HASPDongle;
using SyraTro.Reel;
using Xunit;

namespace SyraTro.Tests
{
    /// <summary>
    /// Runs a DataQuery the way a program hosts it: in an application domain whose entry assembly
    /// is a program in &lt;root&gt;/bin, so that DataQuery reads syraTro.Query.xml and Report.xml
    /// from &lt;root&gt;/config (copied from 003_SyraTro/config).
    /// </summary>
    public sealed class DataQueryClient : IDisposable
    {
        private readonly AppDomain domain;

        public DataQueryClient(string root)
        {
            Directory.CreateDirectory(Path.Combine(root, "bin"));
            CopyDir(Path.Combine(DataQueryTestBase.RepoRoot(), "003_SyraTro", "config"), Path.Combine(root, "config"));
            string host = Path.Combine(root, "bin", "Host.exe");
            var options = new CompilerParameters { GenerateExecutable = true, OutputAssembly = host };
            CompilerResults built = CodeDomProvider.CreateProvider("CSharp").CompileAssemblyFromSource(options, "class Host { static void Main() { } }");
            Assert.False(built.Errors.HasErrors, "host program not built");

            domain = AppDomain.CreateDomain("DataQueryClient", null, new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory });
            domain.ExecuteAssembly(host);
            Query = Create<DataQueryRunner>();
        }

        public DataQueryRunner Query { get; }

        public T Create<T>()
        {
            return (T)domain.CreateInstanceAndUnwrap(typeof(T).Assembly.FullName, typeof(T).FullName);
        }

        /// <summary>
        /// Ends the client as a program does on exit. The domain is not unloaded: Mono's unload
        /// waits without end for the domain's thread-pool and finalizer work, which now and then
        /// never ends while the client's WCF channels are open, and then holds up the whole run.
        /// </summary>
        public void Dispose()
        {
            try { Query.Terminate(); } catch (Exception) { }
        }

        internal static void CopyDir(string src, string dst)
        {
            Directory.CreateDirectory(dst);
            foreach (string file in Directory.GetFiles(src))
                File.Copy(file, Path.Combine(dst, Path.GetFileName(file)), true);
            foreach (string dir in Directory.GetDirectories(src))
                CopyDir(dir, Path.Combine(dst, Path.GetFileName(dir)));
        }
    }

    /// <summary>
    /// The calls of the tests, made inside the client's domain.
    /// </summary>
    public class DataQueryRunner : MarshalByRefObject
    {
        private readonly DataQuery query = new DataQuery();

        public bool ConfigAndReportLoaded { get { return query.Configuration != null && query.ReportConfiguration != null; } }
        public string ServerAddress(string key) { DataServerLocationInfo i = query.Configuration.DataServerLocationInfoList[key]; return i.IP + ":" + i.Port; }
        public bool Connect(int port, string host = "127.0.0.1") { return query.Connect("Server0", host, port); }
        public ClientLicenseStatus Licence() { string text; return query.GetLicenseStatus(true, out text); }

        /// <summary>Order id, order number and reel id of every reel the server lists.</summary>
        public string[][] Reels()
        {
            return query.GetOrderAdminSummary(ReeldataMode.Current).Select(r => new[] { r.OrderId, r.Ordernumber, r.UniqueReelId }).ToArray();
        }

        public double LoadReel(string orderId, string reelId)
        {
            if (!query.OpenOrderProtocolAccess(orderId))
                return -1;
            ReelData.ReturnMode mode = query.LoadReelDataForEditor(new[] { reelId }, ReelData.ReelDirectionMode.DirectionFromDataCurrentStep, "tester", "editor");
            return mode == ReelData.ReturnMode.Ok ? query.GetReelLength() : -2;
        }

        /// <summary>
        /// The screen's edit: a reel loaded for editing, a defect set not relevant, saved on
        /// "complete" (SaveReelProtocol); true if the screen counts the save as done.
        /// </summary>
        public bool SaveEdited(string orderId, string reelId)
        {
            if (LoadReel(orderId, reelId) <= 0
                || !query.DefectSetStatus(InspectionModules.OPERATOR, query.GetAllDefects().Keys.First(), DefectData.DefectStatusType.nonrelevant, null))
                return false;
            ReelData.ReturnMode mode = query.SaveAndClose(ReelData.Status.UnknownQuality);
            return (mode == ReelData.ReturnMode.DBSuccess) || (mode == ReelData.ReturnMode.DBNothingFound);
        }

        public DefectData.DefectStatusType FirstDefectStatus(string orderId, string reelId)
        {
            LoadReel(orderId, reelId);
            return query.GetAllDefects().Values.First().Status();
        }

        public bool[] LockAndUnlock(string orderId)
        {
            return new[] { query.LockOrder(orderId), query.IsOrderLocked(orderId), query.UnlockOrder(orderId), query.IsOrderLocked(orderId) };
        }

        public bool Report(string orderId, string orderNumber, string reelId, string pdfCopy)
        {
            return query.GenerateReport(orderId, orderNumber, new[] { reelId }, "0", false, false, true, pdfCopy);
        }

        public void Terminate() { query.Terminate(); }

        /// <summary>Runs this thread's dispatcher for the given seconds, so the status timer ticks.</summary>
        public void WaitStatus(int seconds)
        {
            var frame = new System.Windows.Threading.DispatcherFrame();
            new System.Windows.Threading.DispatcherTimer(TimeSpan.FromSeconds(seconds), System.Windows.Threading.DispatcherPriority.Normal, (s, e) => frame.Continue = false, System.Windows.Threading.Dispatcher.CurrentDispatcher).Start();
            System.Windows.Threading.Dispatcher.PushFrame(frame);
        }
    }

    /// <summary>
    /// The SRB program's client (QUABERIADataQuery): the inspection pushes the protocol of the reel
    /// in production, the reel is loaded from it, acquired and completed.
    /// </summary>
    public class CurrentReelRunner : MarshalByRefObject
    {
        private readonly QUABERIADataQuery query = new QUABERIADataQuery();

        public void Push(string reelId)
        {
            var protocol = new XElement("reel-protocol", new XAttribute("id", reelId),
                new XElement("order-data", new XAttribute("number", "ORDER-C"),
                    new XElement("jobDataElement", new XAttribute("jobCustomer", "customer"), new XAttribute("jobName", "job"),
                        new XElement("formatLengthUnit", "mm"), new XElement("formatLength", "1000"), new XElement("formatWidth", "800"))),
                new XElement("production-data", new XAttribute("operatorName", "operator"), new XAttribute("machine", "M1"),
                    new XElement("reelLength", "1200000"),
                    new XElement("timeProduction", new XAttribute("name", "production"), new XAttribute("status", "done"), new XAttribute("subProtocolId", reelId),
                        new XElement("StartTime", new XAttribute("Date", "2026-12-01"), new XAttribute("Time", "08:00:00")),
                        new XElement("EndTime", new XAttribute("Date", "2026-12-01"), new XAttribute("Time", "09:30:00")),
                        new XElement("Comment", ""))));
            query.UpdateCurrReelContent(protocol, reelId + ".xml");
        }

        public bool Load(string reelId) { return query.LoadReelData(reelId) == ReelData.ReturnMode.eOK; }
        public double Length() { return query.GetReelLength(); }
        public bool[] OngoingAndInProduction() { return new[] { query.IsOpenReelOngoing(), query.IsOpenReelInProduction() }; }
        public void Acquired(string reelId) { query.CompleteCurrReel(reelId); }
        public bool Saved() { return query.SaveAndClose(ReelData.Status.Ok) == ReelData.ReturnMode.eOK; }
    }

    /// <summary>
    /// A DataDistributor (016) started as a program on a loopback port (h016's DataServerProcess),
    /// with two orders of one reel each delivered and imported as the inspection hands them over.
    /// </summary>
    public sealed class DataQueryServer : IDisposable
    {
        public readonly DataServerProcess Process = new DataServerProcess(root =>
        {
            NewReels.Add(root, "M1", "ORDER-A", "REEL-A1");
            NewReels.Add(root, "M1", "ORDER-B", "REEL-B1");
            NewReels.Add(root, "M1", "ORDER-C", "REEL-C1");
        });

        public DataQueryServer()
        {
            Assert.True(Process.Channel<IOrigReelManagementAccess>("OrigReelManagementAccess").CheckForNewReels("h003"));
        }

        public void Dispose() { Process.Dispose(); }
    }

    public abstract class DataQueryTestBase : IDisposable
    {
        protected readonly string root = Path.Combine(Path.GetTempPath(), "syratro-003-" + Guid.NewGuid().ToString("N"));
        protected DataQueryClient client;

        protected DataQueryTestBase()
        {
            OnPlainThread(() => client = new DataQueryClient(root));
        }

        public void Dispose()
        {
            OnPlainThread(() => client.Dispose());
            if (Directory.Exists(root)) Directory.Delete(root, true);
        }

        /// <summary>
        /// Runs the client on a thread of its own, as a program's thread calls it: not on the test
        /// framework's threads, whose synchronization context Mono's WCF client then waits on. A
        /// call that does not return within two minutes fails the test.
        /// </summary>
        protected static void OnPlainThread(Action body)
        {
            Exception failure = null;
            var thread = new System.Threading.Thread(() => { try { body(); } catch (Exception e) { failure = e; } }) { IsBackground = true };
            thread.Start();
            Assert.True(thread.Join(TimeSpan.FromMinutes(2)), "the data query did not return");
            if (failure != null)
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(failure).Throw();
        }

        internal static string RepoRoot([CallerFilePath] string here = "")
        {
            return Path.GetFullPath(Path.Combine(Path.GetDirectoryName(here), "..", "..", ".."));
        }
    }

    /// <summary>
    /// The client's own rules, without a data server.
    /// </summary>
    public class DataQueryTests : DataQueryTestBase
    {
        [Fact]
        public void SampleConfigsLoadAndPointAtThisMachine()
        {
            OnPlainThread(() =>
            {
                Assert.True(client.Query.ConfigAndReportLoaded);
                Assert.Equal("127.0.0.1:6900", client.Query.ServerAddress("Server0"));
            });
        }

        [Fact]
        public void UnreachableServerAndNoDongleGivesOldServer()
        {
            OnPlainThread(() =>
            {
                // The server's answer is missing (a warning): without a local dongle the client is
                // told that the server is old, which CheckLicense accepts.
                var closed = new TcpListener(IPAddress.Loopback, 0);
                closed.Start();
                int port = ((IPEndPoint)closed.LocalEndpoint).Port;
                closed.Stop();
                Assert.False(client.Query.Connect(port));
                Assert.Equal(ClientLicenseStatus.OLD_SERVER, client.Query.Licence());
            });
        }

        [Fact]
        public void AvailableReelsSortNewestEndTimeFirst()
        {
            var reels = new[] { new DateTime(2026, 1, 2), new DateTime(2026, 1, 3), new DateTime(2026, 1, 1) }
                .Select(t => new AvailableReel { Endtime = t }).ToList();
            reels.Sort(new AvailableReelsDescTimeSortComparer());
            Assert.Equal(new[] { 3, 2, 1 }, reels.Select(r => r.Endtime.Day));
        }

        [Fact]
        public void CurrentReelPushedByTheInspectionIsLoadedUntilCompleted()
        {
            OnPlainThread(() =>
            {
                CurrentReelRunner srb = client.Create<CurrentReelRunner>();
                srb.Push("REEL-C1");
                Assert.True(srb.Load("REEL-C1"));
                Assert.Equal(1200000.0, srb.Length());
                Assert.Equal(new[] { true, true }, srb.OngoingAndInProduction());
                // Acquired: still ongoing until its last protocol arrives, which completes it.
                srb.Acquired("REEL-C1");
                Assert.Equal(new[] { true, false }, srb.OngoingAndInProduction());
                srb.Push("REEL-C1");
                Assert.Equal(new[] { false, false }, srb.OngoingAndInProduction());
            });
        }

        [Fact]
        public void ReelNotFoundOnDiskIsNotReportedSaved()
        {
            OnPlainThread(() =>
            {
                // Not pushed by the inspection and no data server: the disk load fails, so does the save.
                CurrentReelRunner srb = client.Create<CurrentReelRunner>();
                Assert.False(srb.Load("REEL-C1"));
                Assert.False(srb.Saved());
            });
        }
    }

    /// <summary>
    /// The jobs of the client against a running DataDistributor.
    /// </summary>
    public class DataQueryServerTests : DataQueryTestBase, IClassFixture<DataQueryServer>
    {
        private readonly DataServerProcess server;

        public DataQueryServerTests(DataQueryServer fixture)
        {
            server = fixture.Process;
        }

        private DataQueryRunner Connected()
        {
            Assert.True(client.Query.Connect(server.Port));
            return client.Query;
        }

        [Fact]
        public void AvailableReelsAndOrdersAreListed()
        {
            OnPlainThread(() =>
            {
                string[][] reels = Connected().Reels();
                Assert.True(reels.Select(r => r[0]).Distinct().Count() >= 2, "at least two orders");
                Assert.All(reels, r => Assert.False(string.IsNullOrEmpty(r[2])));
            });
        }

        [Fact]
        public void ReelDataIsLoaded()
        {
            OnPlainThread(() =>
            {
                DataQueryRunner query = Connected();
                string[] reel = query.Reels().First();
                Assert.True(query.LoadReel(reel[0], reel[2]) > 0);
            });
        }

        [Fact]
        public void EditedReelIsSavedOnTheServer()
        {
            OnPlainThread(() =>
            {
                DataQueryRunner query = Connected();
                string order = query.Reels().Single(r => r[1] == "ORDER-C")[0];
                Assert.True(query.SaveEdited(order, "REEL-C1"));
                XElement saved = XElement.Load(Directory.GetFiles(server.DataRoot, "REEL-C1.xml", SearchOption.AllDirectories).Single());
                // One edit entry for the group, one for its defect.
                Assert.Equal(new[] { "NotRelevant", "NotRelevant" }, saved.Descendants("defect_status_edit").Select(e => e.Attribute("defectStatus").Value));
                // A client on another address gets the data without its location: the server writes the edit.
                DataQueryRunner remote = client.Create<DataQueryRunner>(), other = client.Create<DataQueryRunner>();
                Assert.True(remote.Connect(server.Port, "localhost"));
                string orderB = query.Reels().Single(r => r[1] == "ORDER-B")[0];
                Assert.True(remote.SaveEdited(orderB, "REEL-B1"));
                saved = XElement.Load(Directory.GetFiles(server.DataRoot, "REEL-B1.xml", SearchOption.AllDirectories).Single());
                Assert.Equal(2, saved.Descendants("defect_status_edit").Count());
                Assert.True(other.Connect(server.Port));
                Assert.Equal(DefectData.DefectStatusType.nonrelevant, other.FirstDefectStatus(orderB, "REEL-B1"));
            });
        }

        [Fact]
        public void DataCallsWorkAgainAfterTheServerRestarts()
        {
            OnPlainThread(() =>
            {
                string copy = Path.Combine(root, "server");
                DataQueryRunner query = client.Create<DataQueryRunner>();
                using (var first = new DataQueryServer())
                {
                    Assert.True(query.Connect(first.Process.Port));
                    DataQueryClient.CopyDir(first.Process.Folder, copy);
                }
                using (var again = new ProgramProcess("DataDistributor.exe", Path.Combine(copy, "DataDistributorConfig.xml")))
                {
                    Assert.True(again.WaitForOutput("ClientManagement up", 60));
                    // The status timer ticks every 3 s: the lost connection is noticed and replaced.
                    query.WaitStatus(12);
                    string[] reel = query.Reels().First();
                    Assert.True(query.LoadReel(reel[0], reel[2]) > 0);
                }
            });
        }

        [Fact]
        public void OrderIsLockedAndUnlocked()
        {
            OnPlainThread(() =>
            {
                DataQueryRunner query = Connected();
                Assert.Equal(new[] { true, true, true, false }, query.LockAndUnlock(query.Reels().First()[0]));
            });
        }

        [Fact]
        public void ClientWithoutDongleGetsNoLicence()
        {
            OnPlainThread(() =>
            {
                // The server has no dongle and refuses; the local check finds none either.
                Assert.Equal(ClientLicenseStatus.NO_LICENSE, Connected().Licence());
            });
        }

        [Fact]
        public void FailedReportLeavesTheOrderClosed()
        {
            OnPlainThread(() =>
            {
                DataQueryRunner query = Connected();
                string[] reel = query.Reels().Single(r => r[1] == "ORDER-A");
                // The order has no such reel: its load for the report fails.
                Assert.False(query.Report(reel[0], reel[1], "REEL-NONE", Path.Combine(root, "out", "report.pdf")));
                Assert.False(server.Channel<IOrderProtocolAccess>("OrderPortAccess").IsOrderProtHandleOpened(reel[0], "h003"));
            });
        }

        /// <summary>
        /// The text drawn on the PDF's pages: FOP writes each page's content as a stream whose
        /// dictionary ends in "/Filter /FlateDecode", zlib data inflated here past its two-byte header.
        /// </summary>
        private static string PdfText(string pdf)
        {
            Encoding bytes = Encoding.GetEncoding("iso-8859-1");
            var text = new StringBuilder();
            foreach (Match stream in Regex.Matches(bytes.GetString(File.ReadAllBytes(pdf)), "/FlateDecode\\s*>>\\s*stream\r?\n(.*?)endstream", RegexOptions.Singleline))
            {
                byte[] data = bytes.GetBytes(stream.Groups[1].Value);
                using (var inflated = new DeflateStream(new MemoryStream(data, 2, data.Length - 2), CompressionMode.Decompress))
                    text.Append(new StreamReader(inflated, bytes).ReadToEnd());
            }
            return text.ToString();
        }

        [Fact]
        public void PdfReportIsProducedByFopFromAReel()
        {
            OnPlainThread(() =>
            {
                DataQueryRunner query = Connected();
                string[] reel = query.Reels().First();
                string pdf = Path.Combine(root, "out", "report.pdf");
                string path = Environment.GetEnvironmentVariable("PATH");
                Environment.SetEnvironmentVariable("PATH", Path.Combine(RepoRoot(), "stubs", "cmd") + Path.PathSeparator + path);
                try
                {
                    Assert.True(query.Report(reel[0], reel[1], reel[2], pdf));
                }
                finally
                {
                    Environment.SetEnvironmentVariable("PATH", path);
                }
                byte[] head = File.ReadAllBytes(pdf).Take(5).ToArray();
                Assert.Equal("%PDF-", System.Text.Encoding.ASCII.GetString(head));
                // The reel's defects are listed with their classes.
                string text = PdfText(pdf);
                Assert.Contains("DefectClassInfo | name: hole", text);
                Assert.Contains("DefectClassInfo | name: spot", text);
            });
        }
    }
}
