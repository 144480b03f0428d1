using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml.Linq;
using SyraTro.Reel;
using Xunit;

namespace SyraTro.Tests
{
    /// <summary>
    /// The SRB access program (009+018) started as the README says, against a DataDistributor (016)
    /// holding one reel with two defect groups (013's sample) and locking the reels it takes in later, on loopback ports;
    /// a local client of the lanlador stand-in (stubs/lanlador) plays the SRB peer on the program's served ports.
    /// </summary>
    public sealed class SrbDataAccessTests : IDisposable
    {
        private readonly string root = Path.Combine(Path.GetTempPath(), "srb_" + Guid.NewGuid().ToString("N"));
        private DataServerProcess server;
        private Process srb;
        private TcpClient peer;
        private StreamReader fromSrb;
        private StreamWriter toSrb;
        private readonly System.Text.StringBuilder output = new System.Text.StringBuilder();
        private string Output { get { lock (output) return output.ToString(); } }

        private static int FreePort()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        private static bool WaitFor(Func<bool> done, int seconds)
        {
            for (var until = DateTime.Now.AddSeconds(seconds); DateTime.Now < until; Thread.Sleep(250))
                if (done()) return true;
            return false;
        }

        private static bool Accepts(int port)
        {
            try { using (var c = new TcpClient()) { c.Connect(IPAddress.Loopback, port); return true; } }
            catch (SocketException) { return false; }
        }

        /// <summary>Sends "port verb [argument]" to the stand-in and returns its one-line JSON answer.</summary>
        private string Ask(string port, string verbAndArgument)
        {
            toSrb.WriteLine("srb.localhost." + port + " " + verbAndArgument);
            try { return fromSrb.ReadLine(); }
            catch (IOException) { lock (output) throw new TimeoutException(port + " " + verbAndArgument + " got no answer:\n" + output); }
        }

        public SrbDataAccessTests()
        {
            try
            {
                server = new DataServerProcess(data => NewReels.Add(data, "M1", "ORDER-S", "REEL-S1"), "<LockIncoming>true</LockIncoming>");
                Assert.True(server.Channel<SyraTro.Data.IOrigReelManagementAccess>("OrigReelManagementAccess").CheckForNewReels("test"));

                // The program in a folder of its own: it reads ../config/syraTro.Query.xml (003).
                string bin = Path.Combine(root, "bin");
                Directory.CreateDirectory(bin);
                foreach (string f in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory))
                    File.Copy(f, Path.Combine(bin, Path.GetFileName(f)));
                Directory.CreateDirectory(Path.Combine(root, "config"));
                new XElement("Config", new XElement("DataServerLocationInfo",
                    new XElement("Server0", new XElement("IP", "127.0.0.1"), new XElement("Port", server.Port))))
                    .Save(Path.Combine(root, "config", "syraTro.Query.xml"));

                int lanladorPort = FreePort();
                var start = new ProcessStartInfo("mono", "\"" + Path.Combine(bin, "SrbDataAccess.exe") + "\" SrbDataAccessConfig.xml")
                {
                    UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true,
                    RedirectStandardError = true, WorkingDirectory = bin,
                };
                start.EnvironmentVariables["LANLADOR_PORT"] = lanladorPort.ToString();
                // Under Mono a net.tcp call of the program's first connect now and then never
                // answers (the binding's timeouts are minutes): such a start is tried once more.
                for (int attempt = 1; ; attempt++)
                {
                    srb = Process.Start(start);
                    srb.OutputDataReceived += (s, e) => { lock (output) output.AppendLine(e.Data); };
                    srb.ErrorDataReceived += (s, e) => { lock (output) output.AppendLine(e.Data); };
                    srb.BeginOutputReadLine();
                    srb.BeginErrorReadLine();
                    if (WaitFor(() => Accepts(lanladorPort), 60) || attempt == 2)
                        break;
                    srb.Kill();
                    srb.WaitForExit(10000);
                    srb.Dispose();
                }
                Assert.True(Accepts(lanladorPort), "SrbDataAccess did not open its ports:\n" + Output);

                peer = new TcpClient();
                peer.Connect(IPAddress.Loopback, lanladorPort);
                peer.ReceiveTimeout = 60000;
                fromSrb = new StreamReader(peer.GetStream());
                toSrb = new StreamWriter(peer.GetStream()) { AutoFlush = true };
            }
            catch
            {
                Dispose();
                throw;
            }
        }

        public void Dispose()
        {
            try { toSrb?.WriteLine("shutdown"); fromSrb?.ReadLine(); } catch (IOException) { }
            peer?.Close();
            if (srb != null)
            {
                if (!srb.WaitForExit(10000)) srb.Kill();
                srb.Dispose();
            }
            server?.Dispose();
            try { Directory.Delete(root, true); } catch (IOException) { }
        }

        /// <summary>Posts a reel of an order and waits until the reel display shows it.</summary>
        private void PostAndShow(string order, string reel)
        {
            Assert.Contains("\"retval\":0", Ask("PostOrderReelId", "deliver JalneliaOrderId;" + order + ";" + reel));
            string shown = null;
            Assert.True(WaitFor(() => (shown = Ask("DisplayReelData", "release")).Contains("\"REEL_ID\":\"" + reel + "\""), 30), shown + "\n" + Output);
        }

        [Fact]
        public void LatestReel_IsListed_Posted_Shown_AndADefectToggled()
        {
            // The order location closes: the program takes the order with the latest reel.
            Assert.Contains("\"retval\":0", Ask("CurrentOrderLocIdIn", "close"));
            Assert.Contains("\"attached\":true", Ask("TableAvailableOrderReelData", "attach"));
            string listed = Ask("TableAvailableOrderReelData", "release");
            string order = Regex.Match(listed, "\"containsLatestReel([^\"]+)\"").Groups[1].Value;
            Assert.NotEqual("", order);

            // An order that is neither tagged nor the latest one is not opened.
            Ask("PostOrderReelId", "attach");
            Ask("DisplayReelData", "attach");
            Assert.Contains("\"retval\":0", Ask("PostOrderReelId", "deliver x;NoSuchOrder;NoSuchReel"));
            Thread.Sleep(1000);
            Assert.DoesNotContain("REEL_ID", Ask("DisplayReelData", "release"));

            // The latest order's reel, posted with the order tag, is loaded and shown.
            string reel = "REEL-S1";
            PostAndShow(order, reel);
            Assert.Contains("\"REEL_LENGTH\":", Ask("DisplayReelData", "release"));

            // Its defects are listed, and their values are read by key.
            Ask("TableDefectData", "attach");
            var keys = Regex.Matches(Regex.Match(Ask("TableDefectData", "release"), "\"itemlist\":\\[([^\\]]*)\\]").Groups[1].Value, "\"([^\"]+)\"")
                .Cast<Match>().Select(m => m.Groups[1].Value).ToList();
            Assert.NotEmpty(keys);
            string values = Ask("TableDefectData", "query_value " + keys[0] + "|gkey;groupOn;status");
            Assert.Contains("\"gkey\":\"" + keys[0] + "\"", values);
            Assert.Contains("\"groupOn\":[", values);
            Assert.DoesNotContain("{}", values);

            // Toggling a defect's relevance pushes the changed row to the table's clients.
            Ask("TableDefectData", "events");
            Ask("ToggleRelevance", "attach");
            Assert.Contains("\"retval\":0", Ask("ToggleRelevance", "deliver " + keys[0]));
            Assert.Contains("\"items\":[\"" + keys[0] + "\"]", Ask("TableDefectData", "events"));

            // Clearing the order table ends the edit: the reel is saved and closed on the data server,
            // whose copy, loaded again, holds the toggled status.
            Assert.Contains("\"retval\":0", Ask("TableAvailableOrderReelData", "suppress clear"));
            var orders = server.Channel<SyraTro.Data.IOrderProtocolAccess>("OrderPortAccess");
            Assert.True(WaitFor(() => orders.OpenOrderProtocolAccess(order, "test"), 30), server.Output);
            try
            {
                Assert.Equal(ReelData.ReturnMode.Ok, orders.LoadReelData(order, "test", false, new[] { reel }, false, true, "user", "",
                    out string rDataId, out ReelDataAccess access));
                var saved = new ReelData(rDataId, ReelData.ApplicationMode.ProtAccessRead, "user", "", access,
                    ReelData.ReelDirectionMode.ForwardAsPrint, out ReelData.ReturnMode ret, out ReelData.Status status);
                Assert.Equal(DefectData.DefectStatusType.USER_DETECTED, saved.GetAllDefects()[keys[0]].Status());
            }
            finally
            {
                orders.Close(order, "test");
            }

            // Two more reels come in, one after the other, each filed into an order of its own in
            // "M1/ORDER T", and stay locked on the data server until the SRB side unlocks them. The
            // order table, released again, tells its clients of summary changes and current reels.
            Ask("TableAvailableOrderReelData", "release");
            var summary = server.Channel<SyraTro.Data.ISummaryAccess>("SummaryDataAccess");
            string OrderOf(string id) => summary.GetAdminSummary(SyraTro.Data.ReeldataMode.Orig, "test").Single(o => o.Value.GetReels().ContainsKey(id)).Key;
            bool Locked(string id) => summary.GetAdminSummary(SyraTro.Data.ReeldataMode.Orig, "test")[OrderOf(id)].GetReels()[id].Locked;
            foreach (string id in new[] { "REEL-T1", "REEL-T2" })
            {
                NewReels.Add(server.DataRoot, "M1", "ORDER T", id);
                Assert.True(server.Channel<SyraTro.Data.IOrigReelManagementAccess>("OrigReelManagementAccess").CheckForNewReels("test"));
                Assert.True(Locked(id));
            }

            // The order location of REEL-T1 opens; opening the current reel resource registers its watch list.
            Assert.Contains("\"retval\":0", Ask("CurrentOrderLocIdIn", "value M1/ORDER;T/REEL-T1"));
            Ask("ResourceCurrentReelData", "open");
            Assert.True(WaitFor(() => Output.Contains("manage OPEN"), 30), Output);

            // The watch list's reply asks for the current reel, a notify event asks again: each reply is read
            // (the order table's clients are told), and the reel in production can be posted.
            string current = "reply REEL-T9|" + ReelSamples.ReelProtocol("REEL-T9", "ORDER T").ToString(SaveOptions.DisableFormatting);
            Ask("TableAvailableOrderReelData", "events");
            Ask("ResourceCurrentReelData", "respond 0");
            Ask("ResourceCurrentReelData", current);
            Assert.Contains("\"event\":\"value\"", Ask("TableAvailableOrderReelData", "events"));
            Ask("ResourceCurrentReelData", "notify PluginInterface.notify");
            Ask("ResourceCurrentReelData", current);
            Assert.Contains("\"event\":\"value\"", Ask("TableAvailableOrderReelData", "events"));
            Ask("ResourceCurrentReelData", "notify PluginInterface.notify;REEL-T9");
            Ask("ResourceCurrentReelData", current);
            Assert.Contains("\"event\":\"value\"", Ask("TableAvailableOrderReelData", "events"));
            string orderT1 = OrderOf("REEL-T1");
            PostAndShow(orderT1, "REEL-T9");

            // UnlockReel on REEL-T1, after a write on it, saves it and unlocks it on the data server.
            PostAndShow(orderT1, "REEL-T1");
            Ask("ToggleRelevance", "deliver " + keys[0].Replace(reel, "REEL-T1"));
            Ask("UnlockReel", "attach");
            Assert.Contains("\"retval\":0", Ask("UnlockReel", "deliver REEL-T1"));
            Assert.True(WaitFor(() => !Locked("REEL-T1"), 30), Output);

            // With the location of REEL-T2, a write on it and the current reel resource's close save it
            // and unlock it on the data server.
            Ask("CurrentOrderLocIdIn", "value M1/ORDER;T/REEL-T2");
            string orderT2 = OrderOf("REEL-T2");
            PostAndShow(orderT2, "REEL-T2");
            Ask("ToggleRelevance", "deliver " + keys[0].Replace(reel, "REEL-T2"));
            Ask("ResourceCurrentReelData", "close");
            Assert.True(WaitFor(() => !Locked("REEL-T2"), 30), Output);
            Assert.Contains("defectStatus=", File.ReadAllText(Path.Combine(server.DataRoot, "M1", "ORDER T", "REEL-T2", "prot", "REEL-T2.xml")));

            // The order location of REEL-T3 opens: the reel in production, pushed as the current reel, is posted and a
            // group toggled. Production goes on at REEL-T2, the reel is filed into the data server, and when the order
            // location closes (the program then reads the order summary) the toggle is written to its protocol there
            // and the reel unlocked.
            Directory.CreateDirectory(Path.Combine(server.DataRoot, "M1", "ORDER T", "REEL-T3"));
            Ask("CurrentOrderLocIdIn", "value M1/ORDER;T/REEL-T3");
            Ask("ResourceCurrentReelData", "open");
            Ask("ResourceCurrentReelData", "respond 0");
            Ask("ResourceCurrentReelData", "reply REEL-T3|" + ReelSamples.ReelProtocol("REEL-T3", "ORDER T").ToString(SaveOptions.DisableFormatting));
            PostAndShow(Regex.Match(Ask("TableAvailableOrderReelData", "release"), "\"containsLatestReel([^\"]+)\"").Groups[1].Value, "REEL-T3");
            Assert.Contains("\"retval\":0", Ask("ToggleRelevance", "deliver " + keys[0].Replace(reel, "REEL-T3")));
            Ask("CurrentOrderLocIdIn", "value M1/ORDER;T/REEL-T2");
            PostAndShow(orderT2, "REEL-T2");
            NewReels.Add(server.DataRoot, "M1", "ORDER T", "REEL-T3");
            Assert.True(server.Channel<SyraTro.Data.IOrigReelManagementAccess>("OrigReelManagementAccess").CheckForNewReels("test"));
            string t3 = Path.Combine(server.DataRoot, "M1", "ORDER T", "REEL-T3", "prot", "REEL-T3.xml");
            Assert.True(WaitFor(() => Ask("CurrentOrderLocIdIn", "close") != null && File.ReadAllText(t3).Contains("defect_status_edit") && !Locked("REEL-T3"), 60), Output);
            // The update closes only its own access: REEL-T2 stays held by the program.
            Assert.Equal(ReelLoadableStatus.PermissionDenied, summary.GetAdminSummary(SyraTro.Data.ReeldataMode.Orig, "test")[orderT2].GetReels()["REEL-T2"].Loadable);
        }
    }
}
