using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using System.Threading;
using SyraTro.Data;
using SyraTro.Data.Archiver;
using SyraTro.Data.Archiver.DBQuery;
using Xunit;

namespace SyraTro.Tests
{
    // The parts of the data server's contracts (001) that the archiver calls, under the same
    // contract names, so its own clients talk to them unchanged.
    [ServiceContract(Name = "ISummaryAccess")]
    public interface IArchiverSummaryPart
    {
        [OperationContract] bool CheckConnection();
        [OperationContract] AvailableData GetAdminSummary(ReeldataMode mode, string client);
    }

    [ServiceContract(Name = "IOrderProtocolAccess")]
    public interface IArchiverOrderPart
    {
        [OperationContract] bool CheckConnection();
        [OperationContract] bool LockOrderFromExternal(string orderId);
        [OperationContract] bool UnlockOrderFromExternal(string orderId);
        [OperationContract] bool IsOrderLocked(string orderId);
    }

    [ServiceContract(Name = "IReelAdminAccess")]
    public interface IArchiverReelAdminPart
    {
        [OperationContract] bool CheckConnection();
        [OperationContract] OrderFileOpResult RemoveOrderFromList(string orderId);
        [OperationContract] void UpdateOrderListFromFile(string orderFile);
    }

    /// <summary>A data server's order list as the archiver sees it: one order, lockable, removable, re-registrable.</summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class ArchiverDataServer : IArchiverSummaryPart, IArchiverOrderPart, IArchiverReelAdminPart
    {
        public readonly Dictionary<string, string> Orders = new Dictionary<string, string>();   // key -> orderProt.xml
        public readonly HashSet<string> Locked = new HashSet<string>();
        public readonly List<string> Registered = new List<string>();
        public string Root, Machine;
        public DateTime EndTime;

        public bool CheckConnection() { return true; }

        public AvailableData GetAdminSummary(ReeldataMode mode, string client)
        {
            var data = new AvailableData();
            lock (Orders)
                foreach (var o in Orders)
                {
                    var reel = new AvailableReelData("R1", EndTime, "op", Machine, null, true, 10, 90, true, 2, null, default, false, true, true, false, null);
                    data[o.Key] = new AvailableOrderReelPathData("4711", "foil", "", "ACME", "m", null, Root, o.Value, Machine, new Dictionary<string, AvailableReelData> { { "R1", reel } });
                }
            return data;
        }

        public bool LockOrderFromExternal(string orderId) { lock (Locked) return Locked.Add(orderId); }
        public bool UnlockOrderFromExternal(string orderId) { lock (Locked) return Locked.Remove(orderId); }
        public bool IsOrderLocked(string orderId) { lock (Locked) return Locked.Contains(orderId); }

        public OrderFileOpResult RemoveOrderFromList(string orderId)
        {
            lock (Orders) return Orders.Remove(orderId) ? OrderFileOpResult.Ok : OrderFileOpResult.Error;
        }

        public void UpdateOrderListFromFile(string orderFile)
        {
            lock (Orders) { Registered.Add(orderFile); Orders["K1"] = orderFile; }
        }
    }

    public class ArchiverTests : IDisposable
    {
        private readonly string _root = Path.Combine(Path.GetTempPath(), "syratro-arch-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            GC.Collect();
            GC.WaitForPendingFinalizers();
            if (Directory.Exists(_root)) Directory.Delete(_root, true);
        }

        private static void WaitFor(Func<bool> done, string what)
        {
            for (int i = 0; i < 300 && !done(); i++) Thread.Sleep(100);
            Assert.True(done(), "timed out waiting for " + what);
        }

        private string Src => Path.Combine(_root, "data");
        private string Dst => Path.Combine(_root, "archive");
        private string Prot(string p) => Path.Combine(Src, "M1", p);

        /// <summary>
        /// Runs the archiver's state machine against a stand-in data server on a loopback port that
        /// lists the given orders (key K1, K2... for the folders P1, P2... of machine M1, ended in January 2024).
        /// </summary>
        private void WithArchiver(int archiveAfterDays, Action<FSM, ArchiverDataServer> job, params string[] prots)
        {
            var server = new ArchiverDataServer { Root = Src, Machine = "M1", EndTime = new DateTime(2024, 1, 15, 8, 0, 0) };
            for (int i = 0; i < prots.Length; i++)
            {
                Directory.CreateDirectory(Path.Combine(Prot(prots[i]), "R1"));
                File.WriteAllText(Path.Combine(Prot(prots[i]), "orderProt.xml"), "<order/>");
                File.WriteAllText(Path.Combine(Prot(prots[i]), "R1", "reelProt.xml"), "<reel/>");
                server.Orders["K" + (i + 1)] = Path.Combine(Prot(prots[i]), "orderProt.xml");
            }
            Directory.CreateDirectory(Dst);
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            // Three paths on one port, as the data server serves them (under Mono through the port-sharing stand-in).
            var host = new ServiceHost(server);
            foreach (var ep in new[] { Tuple.Create(typeof(IArchiverSummaryPart), "SummaryDataAccess"), Tuple.Create(typeof(IArchiverOrderPart), "OrderPortAccess"), Tuple.Create(typeof(IArchiverReelAdminPart), "ReelAdminAccess") })
                host.AddServiceEndpoint(ep.Item1, Binds.GetStreamBinding(), "net.tcp://127.0.0.1:" + port + "/" + ep.Item2).Behaviors.Add(new NetTcpPortSharing.PortSharingBehavior());
            host.Open();
            FSM fsm = null;
            try
            {
                Logging.Log.Init(0, "ArchiverTest", Path.Combine(_root, "log"), TimeSpan.FromDays(1));
                Configuration.AppName = "ArchiverTest";
                Configuration.Src_Path = Src;
                Configuration.Dst_Path = Dst;
                Configuration.Enable = true;
                Configuration.ArchivAfterDays = archiveAfterDays;
                Configuration.ReloadedArchivAfterDays = 30;
                Configuration.MinimumFreeSpaceMB = 0;
                Configuration.Timer = 1;

                var sum = new SummaryDataServerAccess("127.0.0.1", port);
                var ord = new OrderDataServerAccess("127.0.0.1", port);
                var rel = new ReelAdminDataServerAccess("127.0.0.1", port);
                fsm = new FSM(ref sum, ref ord, ref rel);
                fsm.Init();
                fsm.ProcessEvent(FSM.Events.RscOpen);
                job(fsm, server);
            }
            finally
            {
                fsm?.ProcessEvent(FSM.Events.RscClose);
                host.Close();
            }
        }

        [Fact]
        public void AnOldOrderIsArchivedAndReloadedThroughTheStateMachine()
        {
            WithArchiver(30, (fsm, server) =>
            {
                // Archive: copied to Dst/<yyyyMM>/<machine>/<prot>, recorded, gone from the server and the data root.
                string archived = Path.Combine(Dst, "202401", "M1", "P1");
                WaitFor(() => !Directory.Exists(Prot("P1")) && fsm.State == FSM.States.Idle, "the archive");
                Assert.True(File.Exists(Path.Combine(archived, "R1", "reelProt.xml")));
                Assert.Empty(server.Orders);
                Assert.Empty(server.Locked);
                var db = new DataBaseManage();
                var dbOrder = Assert.Single(db.QueryData(new DirectoryInfo(Path.Combine(Dst, "202401"))));
                Assert.Equal(new[] { "M1", "P1", "4711", "R1" }, new[] { dbOrder.Machine, dbOrder.Job, dbOrder.Ordernumber, Assert.Single(dbOrder.ReelList).Reelname });

                // Reload (IArchiveAccess.ReloadOrder): back into the data root, registered with its order file, out of the archive.
                Assert.True(fsm.MoveArchivedOrder(1300, Path.Combine(Dst, "202401"), dbOrder.Id, true));
                WaitFor(() => !Directory.Exists(archived) && fsm.State == FSM.States.Idle, "the reload");
                Assert.Equal("<reel/>", File.ReadAllText(Path.Combine(Prot("P1"), "R1", "reelProt.xml")));
                Assert.Equal(new[] { Path.Combine(Prot("P1"), "orderProt.xml") }, server.Registered);
                Assert.Empty(db.QueryData(new DirectoryInfo(Path.Combine(Dst, "202401"))));
                Assert.Contains("machine=\"M1\" job=\"P1\"", File.ReadAllText(Path.Combine(Src, "reloadedArchivs.xml")));

                // The reloaded order is aged from its reload, so the next runs leave it in place.
                Thread.Sleep(2500);
                Assert.True(File.Exists(Path.Combine(Prot("P1"), "orderProt.xml")));
                Assert.True(server.Orders.ContainsKey("K1"));
            }, "P1");
        }

        [Fact]
        public void ManualArchiveDeleteAndDeleteOfAnArchiveDoWhatTheyAreNamed()
        {
            WithArchiver(3650, (fsm, server) =>
            {
                // IArchiveAccess.ArchiveOrder passes true, DeleteOrder false; they are taken up at the next run.
                Assert.True(fsm.MoveDataDistOrder(1301, "K1", true));
                Assert.True(fsm.MoveDataDistOrder(1302, "K2", false));
                WaitFor(() => !Directory.Exists(Prot("P1")) && !Directory.Exists(Prot("P2")) && fsm.State == FSM.States.Idle, "archive and delete");
                Assert.Empty(server.Orders);
                Assert.Empty(server.Locked);
                Assert.True(Directory.Exists(Path.Combine(Dst, "202401", "M1", "P1")));
                Assert.False(Directory.Exists(Path.Combine(Dst, "202401", "M1", "P2")));
                var db = new DataBaseManage();
                var dbOrder = Assert.Single(db.QueryData(new DirectoryInfo(Path.Combine(Dst, "202401"))));

                // IArchiveAccess.DeleteArchivedOrder passes false: record and archive folder go, nothing comes back.
                Assert.True(fsm.MoveArchivedOrder(1304, Path.Combine(Dst, "202401"), dbOrder.Id, false));
                WaitFor(() => !Directory.Exists(Path.Combine(Dst, "202401", "M1", "P1")) && fsm.State == FSM.States.Idle, "the delete of the archive");
                Assert.Empty(db.QueryData(new DirectoryInfo(Path.Combine(Dst, "202401"))));
                Assert.False(Directory.Exists(Prot("P1")));
                Assert.Empty(server.Registered);
            }, "P1", "P2");
        }

        [Fact]
        public void AnOrderWhoseArchiveFolderExistsIsSkippedAndTheFolderKept()
        {
            string archived = Path.Combine(Dst, "202401", "M1", "P1");
            Directory.CreateDirectory(archived);
            File.WriteAllText(Path.Combine(archived, "old.xml"), "old");
            WithArchiver(30, (fsm, server) =>
            {
                // Each run finds the archive folder present: it stays as it was, and so does the order.
                Thread.Sleep(2500);
                Assert.Equal("old", File.ReadAllText(Path.Combine(archived, "old.xml")));
                Assert.True(File.Exists(Path.Combine(Prot("P1"), "orderProt.xml")));
                Assert.True(server.Orders.ContainsKey("K1"));
                Assert.Empty(server.Locked);
            }, "P1");
        }

        [Fact]
        public void CopyIntoAnExistingFolderReportsItAndLeavesTheFolder()
        {
            var src = Directory.CreateDirectory(Path.Combine(_root, "src"));
            var dst = Directory.CreateDirectory(Path.Combine(_root, "dst"));
            File.WriteAllText(Path.Combine(src.FullName, "a.xml"), "new");
            File.WriteAllText(Path.Combine(dst.FullName, "a.xml"), "old");

            var mover = new FolderMove();
            var done = new ManualResetEventSlim();
            FolderMove.FinishEventArgs result = null;
            mover.Finish += (s, e) => { result = e; done.Set(); };
            Assert.True(mover.FolderCopy(src, dst));
            Assert.True(done.Wait(10000));

            Assert.Equal(FolderMove.FinishError.ALLREADY_EXISTS, result.Type);
            Assert.Equal("old", File.ReadAllText(Path.Combine(dst.FullName, "a.xml")));
            Assert.Empty(mover.GetPendingCopyList(_root));
        }
    }
}
