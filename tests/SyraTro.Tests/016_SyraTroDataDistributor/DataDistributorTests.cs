using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using SyraTro.Data;
using SyraTro.HASPDongle;
using SyraTro.Reel;
using Xunit;

namespace SyraTro.Tests
{
    /// <summary>
    /// The data server's jobs through its real hosts: DataDistributor.exe started on a loopback
    /// port, reels delivered to its data root as an inspection machine does and filed by the
    /// server's insert job, everything called through 001's contracts.
    /// </summary>
    public class DataDistributorTests : IClassFixture<DataDistributorTests.Server>
    {
        public sealed class Server : IDisposable
        {
            public readonly DataServerProcess Process = new DataServerProcess(root =>
            {
                NewReels.Add(root, "M1", "ORDER-A", "REEL-A1");
                NewReels.Add(root, "M1", "ORDER-B", "REEL-B1");
            });
            public readonly bool Inserted;

            public Server()
            {
                try
                {
                    Inserted = Process.Channel<IOrigReelManagementAccess>("OrigReelManagementAccess").CheckForNewReels("test");
                }
                catch
                {
                    Process.Dispose();
                    throw;
                }
            }

            public void Dispose() { Process.Dispose(); }
        }

        readonly Server fixture;
        readonly DataServerProcess server;

        public DataDistributorTests(Server fixture)
        {
            this.fixture = fixture;
            server = fixture.Process;
        }

        string OrderId(string number)
        {
            AvailableData all = server.Channel<ISummaryAccess>("SummaryDataAccess").GetAdminSummary(ReeldataMode.Orig, "test");
            return all.Single(o => o.Value.Ordernumber == number).Key;
        }

        [Fact]
        public void NewReelsAreFiledIntoOrdersAndServed()
        {
            Assert.True(fixture.Inserted);
            Assert.True(File.Exists(Path.Combine(server.DataRoot, "M1", "INSERTED", "REEL-A1.txt")));
            Assert.Empty(Directory.GetFiles(Path.Combine(server.DataRoot, "M1", "NEW")));

            AvailableData all = server.Channel<ISummaryAccess>("SummaryDataAccess").GetAdminSummary(ReeldataMode.Orig, "test");
            Assert.Equal(new[] { "ORDER-A", "ORDER-B" }, all.Values.Select(o => o.Ordernumber).OrderBy(n => n));
            AvailableOrderReelPathData orderA = all.Values.Single(o => o.Ordernumber == "ORDER-A");
            Assert.Equal(new[] { "REEL-A1" }, orderA.GetReels().Keys);
            Assert.True(File.Exists(orderA.File));

            ClientAvailableData mine = server.Channel<ISummaryAccess>("SummaryDataAccess")
                .GetSummary(new List<string> { OrderId("ORDER-B") }, ReeldataMode.Orig, false, "test");
            Assert.Equal(new[] { "REEL-B1" }, mine.Single().Value.GetReels().Keys);
        }

        [Fact]
        public void OrderProtocolAndReelDataAreServed()
        {
            string id = OrderId("ORDER-A");
            IOrderProtocolAccess orders = server.Channel<IOrderProtocolAccess>("OrderPortAccess");
            Assert.True(orders.OpenOrderProtocolAccess(id, "test"));
            try
            {
                Assert.Equal("ORDER-A", orders.GetOrderInfo(id, "test").Number);
                Assert.Equal(0.8, orders.GetFormatInfo(id, "test").Width);
                Assert.Equal(2, orders.GetLanes(id, "test", out bool editable).Count);

                ReelData.ReturnMode loaded = orders.LoadReelData(id, "test", false, new[] { "REEL-A1" }, false, true, "user", "",
                    out string rDataId, out ReelDataAccess reelData);
                Assert.Equal(ReelData.ReturnMode.Ok, loaded);
                Assert.NotNull(reelData);
                Assert.True(orders.IsReelDataOpened(id, "test", rDataId));
            }
            finally
            {
                Assert.True(orders.Close(id, "test"));
            }
        }

        [Fact]
        public void LockedOrderIsNotOpened()
        {
            string id = OrderId("ORDER-B");
            IOrderProtocolAccess orders = server.Channel<IOrderProtocolAccess>("OrderPortAccess");
            Assert.True(orders.LockOrderFromExternal(id));
            Assert.True(orders.IsOrderLocked(id));
            Assert.False(orders.OpenOrderProtocolAccess(id, "test"));
            Assert.True(orders.UnlockOrderFromExternal(id));
            Assert.False(orders.IsOrderLocked(id));
            Assert.True(orders.OpenOrderProtocolAccess(id, "test"));
            Assert.True(orders.Close(id, "test"));
        }

        [Fact]
        public void UnknownOrderIdIsRefused()
        {
            IOrderProtocolAccess orders = server.Channel<IOrderProtocolAccess>("OrderPortAccess");
            Assert.False(orders.OpenOrderProtocolAccess("no-such-order", "test"));
            Assert.Null(orders.GetOrderInfo("no-such-order", "test"));
        }

        [Fact]
        public void ClientsGetNoLicenceWithoutDongle()
        {
            IDiagnosticAccess diagnostic = server.Channel<IDiagnosticAccess>("DiagnosticAccess");
            diagnostic.AskForLicenseInfo(out LicenseStatus status, out string message, out DongleLicenseDetails info, "test", "localhost");
            Assert.Equal(LicenseStatus.NoLicenseAvailable, status);
        }

        [Fact]
        public void ImageIsServed()
        {
            string file = Path.Combine(server.Folder, "image.png");
            using (Bitmap bitmap = new Bitmap(40, 30))
                bitmap.Save(file, System.Drawing.Imaging.ImageFormat.Png);
            using (MemoryStream stream = server.Channel<IImageAccess>("ImageDataAccess").GetImageFromFilename(file, "test"))
            using (Image image = Image.FromStream(stream))
                Assert.Equal(new Size(40, 30), image.Size);
        }
    }

    /// <summary>
    /// The sample data root of 016's part folder (the README's start command serves it), a client
    /// registered for change callbacks, and an order deleted through the admin service.
    /// </summary>
    public class DataDistributorSampleTests
    {
        class Callback : IClientManagementCb
        {
            public readonly ManualResetEventSlim Deleted = new ManualResetEventSlim();
            public List<string> Orders;

            public void ChangedOrder(List<string> newOrders, bool toDelete)
            {
                if (toDelete)
                {
                    Orders = newOrders;
                    Deleted.Set();
                }
            }

            public void ServerGone() { }
        }

        [Fact]
        public void RegisteredClientIsToldOfDeletedOrder()
        {
            using (DataServerProcess server = new DataServerProcess(root => DataServerProcess.CopySample(root)))
            {
                AvailableData all = server.Channel<ISummaryAccess>("SummaryDataAccess").GetAdminSummary(ReeldataMode.Orig, "test");
                Assert.Equal(new[] { "ORDER-A", "ORDER-B" }, all.Values.Select(o => o.Ordernumber).OrderBy(n => n));
                KeyValuePair<string, AvailableOrderReelPathData> orderB = all.Single(o => o.Value.Ordernumber == "ORDER-B");

                Callback callback = new Callback();
                DuplexChannelFactory<IClientManagement> factory = new DuplexChannelFactory<IClientManagement>(
                    new InstanceContext(callback), Binds.GetBufferedBinding(), server.Address("ClientManagement"));
                try
                {
                    factory.CreateChannel().RegisterClient("test");
                    Thread.Sleep(500);  // RegisterClient is one-way

                    Assert.Equal(OrderFileOpResult.NoError, server.Channel<IReelAdminAccess>("ReelAdminAccess").DeleteOrder(orderB.Key));
                    Assert.True(callback.Deleted.Wait(10000));
                    Assert.Equal(new[] { orderB.Key }, callback.Orders);
                    Assert.False(File.Exists(orderB.Value.File));
                    Assert.Single(server.Channel<ISummaryAccess>("SummaryDataAccess").GetAdminSummary(ReeldataMode.Orig, "test"));
                }
                finally
                {
                    factory.Abort();
                }
            }
        }

        [Fact]
        public void MalformedOrderFileIsPassedOverAtStart()
        {
            // The initial read of the order files ends, and the server comes up with the readable orders.
            using (DataServerProcess server = new DataServerProcess(root =>
            {
                DataServerProcess.CopySample(root);
                Directory.CreateDirectory(Path.Combine(root, "M1", "ORDER-C"));
                File.WriteAllText(Path.Combine(root, "M1", "ORDER-C", "orderProt.xml"), "<OrderProtocol><Order>");
            }))
            {
                AvailableData all = server.Channel<ISummaryAccess>("SummaryDataAccess").GetAdminSummary(ReeldataMode.Orig, "test");
                Assert.Equal(new[] { "ORDER-A", "ORDER-B" }, all.Values.Select(o => o.Ordernumber).OrderBy(n => n));
            }
        }

        [Fact]
        public void ConfigWithoutDataRootServesTheOrdersBesideIt()
        {
            // No DataRootPath element: the data root is the config file's folder.
            string folder = Path.Combine(Path.GetTempPath(), "DataServer_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            DataServerProcess.CopySample(folder);
            System.Net.Sockets.TcpListener probe = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            probe.Start();
            int port = ((System.Net.IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            string config = Path.Combine(folder, "DataDistributorConfig.xml");
            File.WriteAllText(config, "<DataDistributorConfig><Config><Port>" + port + "</Port>"
                + "<Logging_Level>5</Logging_Level><Logging_Path>logs/</Logging_Path></Config></DataDistributorConfig>");
            try
            {
                using (ProgramProcess server = new ProgramProcess("DataDistributor.exe", config))
                {
                    Assert.True(server.WaitForOutput("ClientManagement up", 60), server.Output);
                    ChannelFactory<ISummaryAccess> factory = new ChannelFactory<ISummaryAccess>(Binds.GetStreamBinding(),
                        new EndpointAddress(string.Format("net.tcp://127.0.0.1:{0}/SummaryDataAccess", port)));
                    try
                    {
                        AvailableData all = factory.CreateChannel().GetAdminSummary(ReeldataMode.Orig, "test");
                        Assert.Equal(new[] { "ORDER-A", "ORDER-B" }, all.Values.Select(o => o.Ordernumber).OrderBy(n => n));
                    }
                    finally
                    {
                        factory.Abort();
                    }
                }
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }
    }
}
