using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using SyraTro.Data;
using Xunit;

namespace SyraTro.Tests
{
    /// <summary>
    /// ReelFetch (017) as its README command starts it: one fetch pass (the one at start) over a
    /// web folder served on the loopback, into the machine folder of a running data server.
    /// </summary>
    public class ReelFetchTests
    {
        [Fact]
        public void OneFetchPassHandsTheListedReelToTheServer()
        {
            using (DataServerProcess server = new DataServerProcess(root => Directory.CreateDirectory(Path.Combine(root, "M1"))))
            {
                // A directory listing as a web server gives it: links to <folder>/<..._folder_...>.zip,
                // the folder between the underscores being where the package goes below the machine.
                string web = Path.Combine(server.Folder, "web");
                ReelSamples.WritePackage(Path.Combine(web, "ORDER-F"), "M1_ORDER-F_REEL-F1", "ORDER-F");
                int port;
                HttpListener listener = ServeListing(web, out port);
                try
                {
                    string config = WriteConfig(server, port, 1, "");
                    using (ProgramProcess fetch = new ProgramProcess("ReelFetch.exe", config))
                    {
                        string inserted = Path.Combine(server.DataRoot, "M1", "INSERTED");
                        DateTime until = DateTime.Now.AddSeconds(30);
                        while (!(Directory.Exists(inserted) && Directory.GetFiles(inserted).Any()) && DateTime.Now < until)
                            Thread.Sleep(100);
                        Assert.True(Directory.Exists(inserted) && Directory.GetFiles(inserted).Any(), fetch.Output + server.Output);
                    }
                }
                finally
                {
                    listener.Close();
                }

                AvailableData all = server.Channel<ISummaryAccess>("SummaryDataAccess").GetAdminSummary(ReeldataMode.Orig, "test");
                Assert.Equal(new[] { "M1_ORDER-F_REEL-F1" }, all.Values.Single(o => o.Ordernumber == "ORDER-F").GetReels().Keys);
            }
        }

        [Fact]
        public void WithAnExternalSourceAnUnlistedReelRemovesOnlyItsFolder()
        {
            using (DataServerProcess server = new DataServerProcess(root => Directory.CreateDirectory(Path.Combine(root, "M1", "OTHER"))))
            {
                // The reel was filed before (its link file stands in INSERTED) and then leaves the listing.
                string web = Path.Combine(server.Folder, "web"), machine = Path.Combine(server.DataRoot, "M1");
                string zip = Path.Combine(web, "ORDER-F", "M1_ORDER-F_REEL-F1.zip"), linkFile = Path.Combine(machine, "INSERTED", "M1_ORDER-F_REEL-F1.dfref");
                Directory.CreateDirectory(Path.GetDirectoryName(zip));
                File.WriteAllText(zip, "");
                Directory.CreateDirectory(Path.Combine(machine, "ORDER-F"));
                Directory.CreateDirectory(Path.GetDirectoryName(linkFile));
                File.WriteAllText(linkFile, zip);
                int port;
                HttpListener listener = ServeListing(web, out port);
                try
                {
                    string config = WriteConfig(server, port, 0, "<ExternalProtocolLocation>" + web + "</ExternalProtocolLocation>");
                    using (ProgramProcess fetch = new ProgramProcess("ReelFetch.exe", config))
                    {
                        // A second pass has begun, so the first one saw the link listed.
                        DateTime until = DateTime.Now.AddSeconds(30);
                        while (fetch.Output.Split(new[] { "Run Fetch" }, StringSplitOptions.None).Length < 3 && DateTime.Now < until)
                            Thread.Sleep(100);
                        File.Delete(zip);
                        until = DateTime.Now.AddSeconds(30);
                        while (File.Exists(linkFile) && DateTime.Now < until)
                            Thread.Sleep(100);
                        Assert.False(File.Exists(linkFile), fetch.Output);
                        Assert.False(Directory.Exists(Path.Combine(machine, "ORDER-F")), fetch.Output);
                        Assert.True(Directory.Exists(Path.Combine(machine, "OTHER")), fetch.Output);
                    }
                }
                finally
                {
                    listener.Close();
                }
            }
        }

        [Fact]
        public void APackageWithAnUpperCaseExtensionIsKeptAfterItsDownload()
        {
            using (DataServerProcess server = new DataServerProcess(root => Directory.CreateDirectory(Path.Combine(root, "M1"))))
            {
                string web = Path.Combine(server.Folder, "web");
                string zip = ReelSamples.WritePackage(Path.Combine(web, "ORDER-F"), "M1_ORDER-F_REEL-F1", "ORDER-F");
                File.Move(zip, Path.ChangeExtension(zip, ".ZIP"));
                int port;
                HttpListener listener = ServeListing(web, out port);
                try
                {
                    string config = WriteConfig(server, port, 1, "");
                    using (ProgramProcess fetch = new ProgramProcess("ReelFetch.exe", config))
                    {
                        Assert.True(fetch.WaitForOutput("Successfully created dfref file", 30), fetch.Output);
                        Assert.True(File.Exists(Path.Combine(server.DataRoot, "M1", "ORDER-F", "M1_ORDER-F_REEL-F1.ZIP")), fetch.Output);
                    }
                }
                finally
                {
                    listener.Close();
                }
            }
        }

        /// <summary>Writes ReelFetch's config beside the data server: its machine folder M1, the listing on the port, the pass interval and further settings.</summary>
        static string WriteConfig(DataServerProcess server, int port, int interval, string more)
        {
            string config = Path.Combine(server.Folder, "ReelFetch.xml");
            File.WriteAllText(config, "<FetchSettings><FetchSettings><IP>127.0.0.1</IP><Port>" + server.Port + "</Port>"
                + "<AppName>ReelFetch</AppName><Logging_Level>3</Logging_Level><Logging_Path>logs/</Logging_Path><Interval>" + interval + "</Interval>"
                + "<LocalRootPath>data/M1/</LocalRootPath><UriToRedirect>http://127.0.0.1:" + port + "/</UriToRedirect>" + more + "</FetchSettings></FetchSettings>");
            return config;
        }

        /// <summary>Serves the web folder on a free loopback port.</summary>
        static HttpListener ServeListing(string web, out int port)
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            new Thread(() => Serve(listener, web)) { IsBackground = true }.Start();
            return listener;
        }

        static void Serve(HttpListener listener, string web)
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                string path = Uri.UnescapeDataString(context.Request.Url.AbsolutePath).TrimStart('/');
                byte[] body;
                if (path == "")
                    body = Encoding.UTF8.GetBytes("<html><body>" + string.Concat(Directory.GetFiles(web, "*", SearchOption.AllDirectories)
                        .Select(f => f.Substring(web.Length).Replace('\\', '/')).Select(f => "<A HREF=\"" + f + "\">" + Path.GetFileName(f) + "</A><br>")) + "</body></html>");
                else if (File.Exists(Path.Combine(web, path)))
                    body = File.ReadAllBytes(Path.Combine(web, path));
                else
                {
                    context.Response.StatusCode = 404;
                    body = new byte[0];
                }
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
        }
    }
}
