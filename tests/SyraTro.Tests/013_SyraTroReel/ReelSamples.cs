using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Xml.Linq;
using SyraTro.Reel;

namespace SyraTro.Tests
{
    /// <summary>
    /// Reel protocols as an inspection machine delivers them, and orders built from them through
    /// 013's own classes. A reel protocol (the one of 016's sample data) has its lengths in metres,
    /// a 1 x 0.8 m format with two lanes (L1, L2: x in format coordinates, centre 0), 1200 m of
    /// length, an active inspection from format 1, a mask M1 not inspected from format 1 on, and two
    /// defect groups: G1 (D1) on L1 in format 3, G2 (D2) on L2 in format 7.
    /// </summary>
    public static class ReelSamples
    {
        public static XElement ReelProtocol(string protId, string orderNumber)
        {
            XElement lanes = new XElement("Lanes",
                new XElement("laneDef", new XAttribute("id", "L1"), new XAttribute("laneBound", "-0.4,0")),
                new XElement("laneDef", new XAttribute("id", "L2"), new XAttribute("laneBound", "0,0.4")));
            return new XElement("reel-protocol", new XAttribute("id", protId),
                new XElement("order-data", new XAttribute("number", orderNumber),
                    new XElement("jobDataElement", new XAttribute("jobCustomer", "Sample customer"), new XAttribute("jobName", "Job " + orderNumber),
                        new XElement("formatLengthUnit", "m"),
                        new XElement("formatLength", "1"),
                        new XElement("formatWidth", "0.8"),
                        new XElement(lanes) { Name = "lanesElements" })),
                new XElement("production-data", new XAttribute("operatorName", "operator"), new XAttribute("machine", "M1"),
                    new XElement("reelLength", "1200"),
                    new XElement("timeProduction", new XAttribute("name", "production"), new XAttribute("status", "done"), new XAttribute("subProtocolId", protId),
                        new XElement("StartTime", new XAttribute("Date", "2026-12-01"), new XAttribute("Time", "08:00:00")),
                        new XElement("EndTime", new XAttribute("Date", "2026-12-01"), new XAttribute("Time", "09:30:00")),
                        new XElement("Comment", ""))),
                new XElement("inspection-data", lanes,
                    new XElement("InspectionStatus",
                        new XElement("active", new XAttribute("format", "1"), new XAttribute("Date", "2026-12-01"), new XAttribute("Time", "08:00:00"))),
                    new XElement("Masks", new XElement("MASKINFO", new XAttribute("ID", "M1"), new XAttribute("ISSTANDARD", "false"), new XAttribute("GEOMTYPE", "rectangular"),
                        new XElement("PROPERTYGEOMETRY", new XAttribute("format", "1"), new XAttribute("Date", "2026-12-01"), new XAttribute("Time", "08:00:00"),
                            new XAttribute("COORDS", "-0.3,-0.4,-0.1,0.4"), new XAttribute("NOINSPECT", "true"), new XAttribute("ZORDER", "1"))))),
                new XElement("defects-inspection",
                    Group("G1", "D1", 3, "-0.3,-0.2,-0.25,-0.14", "hole"),
                    Group("G2", "D2", 7, "0.1,0.1,0.12,0.13", "spot")));
        }

        private static XElement Group(string groupId, string defectId, int format, string section, string className)
        {
            return new XElement("defectGroup", new XAttribute("id", groupId),
                new XElement("defect", new XAttribute("id", defectId), new XAttribute("format", format),
                    new XAttribute("Date", "2026-12-01"), new XAttribute("Time", "08:10:00"), new XAttribute("sec", section),
                    new XElement("DefectClassInfo", new XAttribute("name", className), new XAttribute("m", "1"))));
        }

        /// <summary>
        /// Writes reelDir/protId.zip holding prot/protId.xml, the package the order takes in.
        /// </summary>
        public static string WritePackage(string reelDir, string protId, string orderNumber)
        {
            string protDir = Path.Combine(reelDir, "prot");
            Directory.CreateDirectory(protDir);
            ReelProtocol(protId, orderNumber).Save(Path.Combine(protDir, protId + ".xml"));
            string package = Path.Combine(reelDir, protId + ".zip");
            ZipFile.CreateFromDirectory(protDir, package, CompressionLevel.Optimal, true);
            Directory.Delete(protDir, true);
            return package;
        }

        /// <summary>
        /// Writes orderDir/orderProt.xml through OrderProtocolHandle with one base reel per id
        /// (reel packages in orderDir/&lt;id&gt;), and returns the order file.
        /// </summary>
        public static string WriteOrder(string orderDir, string orderNumber, params string[] reelIds)
        {
            string orderFile = Path.Combine(orderDir, "orderProt.xml");
            Directory.CreateDirectory(orderDir);
            OrderProtocolHandle order = new OrderProtocolHandle(orderFile, null);
            foreach (string reelId in reelIds)
            {
                string reelDir = Path.Combine(orderDir, reelId);
                WritePackage(reelDir, reelId, orderNumber);
                order.InsertNewProtocolData(new ProtocolAndOrderLocationData(reelId + ".zip", reelDir, reelDir, reelId), null, null, false, "M1", true, false, null);
            }
            order.CloseCancelCloseReels();
            return orderFile;
        }

        /// <summary>
        /// Opens a reel of an open order as the data server does (LoadReelData, then ReelData); the
        /// winder mode starts a winder session on it.
        /// </summary>
        public static ReelData LoadReel(OrderProtocolHandle order, string reelId, bool forWriting, out string openedId,
                                        ReelData.ApplicationMode mode = ReelData.ApplicationMode.DefectEdit)
        {
            ReelDataAccess access;
            ReelData.ReturnMode result = order.LoadReelData(false, new[] { reelId }, forWriting, false, "operator", "step", out openedId, out access);
            if (result != ReelData.ReturnMode.Ok)
                return null;
            ReelData.Status status;
            return new ReelData(openedId, mode, "operator", "step", access, ReelData.ReelDirectionMode.ForwardAsPrint, out result, out status);
        }
    }
}
