using System.IO;

namespace SyraTro.Tests
{
    /// <summary>
    /// Delivers reels as an inspection machine hands them to the data server: a reel protocol
    /// package (013's ReelSamples) in the reel's folder and a link file naming it in the machine's
    /// NEW folder. The server's insert job (CheckForNewReels) files them into orderProt.xml.
    /// </summary>
    public static class NewReels
    {
        public static void Add(string dataRoot, string machine, string orderNumber, string reelId)
        {
            ReelSamples.WritePackage(Path.Combine(dataRoot, machine, orderNumber, reelId), reelId, orderNumber);
            string newDir = Path.Combine(dataRoot, machine, "NEW");
            Directory.CreateDirectory(newDir);
            File.WriteAllText(Path.Combine(newDir, reelId + ".txt"), orderNumber + "/" + reelId + "/" + reelId + ".zip");
        }
    }
}
