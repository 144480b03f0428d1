using System.IO;
using System.Linq;
using SyraTro.Data;
using Xunit;

namespace SyraTro.Tests
{
    /// <summary>
    /// OrigReelManager (008) as its README command starts it, against a data server whose data
    /// root holds a new reel link file.
    /// </summary>
    public class OrigReelManagerTests
    {
        [Fact]
        public void OneImportPassFilesTheNewReelIntoItsOrder()
        {
            using (DataServerProcess server = new DataServerProcess(root => NewReels.Add(root, "M1", "ORDER-N", "REEL-N1")))
            {
                string config = Path.Combine(server.Folder, "OrigReelManager.xml");
                File.WriteAllText(config, "<Config_File_V5><ReelManager><AppName>OrigReelManager</AppName><Logging_Level>3</Logging_Level>"
                    + "<Logging_Path>logs/</Logging_Path><Interval>1</Interval><IP>127.0.0.1</IP><Port>" + server.Port + "</Port>"
                    + "<ApplyCutPattern>true</ApplyCutPattern></ReelManager></Config_File_V5>");
                using (ProgramProcess manager = new ProgramProcess("OrigReelManager.exe", config))
                    Assert.True(manager.WaitForOutput("InsertAllAvailableReels finished.", 30), manager.Output + server.Output);

                Assert.True(File.Exists(Path.Combine(server.DataRoot, "M1", "INSERTED", "REEL-N1.txt")));
                Assert.Empty(Directory.GetFiles(Path.Combine(server.DataRoot, "M1", "NEW")));
                AvailableData all = server.Channel<ISummaryAccess>("SummaryDataAccess").GetAdminSummary(ReeldataMode.Orig, "test");
                Assert.Equal(new[] { "REEL-N1" }, all.Values.Single(o => o.Ordernumber == "ORDER-N").GetReels().Keys);
            }
        }
    }
}
