using System.IO;
using System.Linq;
using SyraTro.Data.Query;
using SyraTro.Reel;

namespace SyraTro.Tests
{
    /// <summary>
    /// A reel for the winder: REEL-A1 of 016's sample data (ReelSamples' protocol: lanes L1 and L2,
    /// defect group G1 on L1 in format 3, G2 on L2 in format 7, lengths in metres), copied with its
    /// order into root and loaded into a DataQuery as the winder does.
    /// </summary>
    public static class PlacementReel
    {
        public static ReelQuery Load(string root)
        {
            DataServerProcess.CopySample(root);
            var handle = new OrderProtocolHandle(Path.Combine(root, "M1", "ORDER-A", "REEL-A1", "orderProt.xml"), null);
            handle.LoadReelData(false, new[] { "REEL-A1" }, false, false, "operator", "winder", out string reelDataId, out ReelDataAccess access);
            var query = new ReelQuery();
            query.Load(reelDataId, access);
            return query;
        }
    }

    /// <summary>The DataQuery of the winder, with its reel loaded from the reel data access.</summary>
    public class ReelQuery : DataQuery
    {
        public ReelData.ReturnMode Load(string reelDataId, ReelDataAccess access)
        {
            return ReelDataLoad(reelDataId, ReelData.ApplicationMode.REELDATA, "operator", "winder", access, 0.0,
                ReelData.ReelDirectionMode.DirectionFromDataCurrentStep, false);
        }

        /// <summary>
        /// The reel's defect groups as "id start..end formatStart" (formatStart: where the format
        /// of its first defect starts), in reel order.
        /// </summary>
        public string[] DefectGroups()
        {
            return GetAllDefects().OrderBy(g => g.Value.AbsStart())
                .Select(g => g.Key + " " + g.Value.AbsStart() + ".." + g.Value.AbsEnd() + " " + g.Value.DefectsList()[0].AbsFormatStartPosition).ToArray();
        }
    }
}
