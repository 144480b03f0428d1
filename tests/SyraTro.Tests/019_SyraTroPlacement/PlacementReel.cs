using System.IO;
using System.Linq;
using SyraTro.Data.Query;
using SyraTro.Reel;

namespace SyraTro.Tests
{
    /// <summary>
    /// A reel for the winder: 013's sample reel protocol (ReelSamples: lanes L1 and L2, defect
    /// group G1 on L1 in format 3, G2 on L2 in format 7) with its format in metres, filed into a
    /// new order through 013's OrderProtocolHandle and loaded into a DataQuery as the winder does.
    /// </summary>
    public static class PlacementReel
    {
        public static ReelQuery Load(string root)
        {
            const string order = "ORDER-P", reel = "REEL-P1";
            string reelDir = Path.Combine(root, reel);
            ReelSamples.WritePackage(reelDir, reel, order, "m");
            var handle = new OrderProtocolHandle(Path.Combine(root, "orderProt.xml"), null);
            handle.InsertNewProtocolData(new ProtocolAndOrderLocationData(reel + ".zip", reelDir, reelDir, reel), null, null, false, "M1", true, false, null);
            handle.Save();

            handle.LoadReelData(false, new[] { reel }, false, false, "operator", "winder", out string reelDataId, out ReelDataAccess access);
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
