using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Linq;
using SyraTro.Reel;
using Xunit;

namespace SyraTro.Tests
{
    /// <summary>
    /// 013's jobs: order and reel protocols written through its own classes and read back, a
    /// reel's lanes, defects and uses, and the report built from a reel.
    /// </summary>
    public class ReelProtocolTests : IDisposable
    {
        private readonly string root = Path.Combine(Path.GetTempPath(), "syratro013_" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            if (Directory.Exists(root))
                Directory.Delete(root, true);
        }

        [Fact]
        public void OrderProtocol_WrittenAndReadBack()
        {
            string orderFile = ReelSamples.WriteOrder(Path.Combine(root, "4711"), "4711", "R1", "R2");

            OrderProtocolHandle order = new OrderProtocolHandle(orderFile, null);
            Assert.Equal("4711", order.OrderInfo.Number);
            Assert.Equal(new[] { "R1", "R2" }, order.ReelsProductionInfo.Keys.OrderBy(k => k));
            Assert.Equal(2, order.GetLanes(out bool editable).Count);
            // The same package again is refused, and a deleted reel stays deleted.
            string r2 = Path.Combine(root, "4711", "R2");
            Assert.True(order.ProtocolDataAlreadyIn(new ProtocolAndOrderLocationData("R2.zip", r2, r2, "R2")));
            Assert.True(order.SetReelDeleted("R2", true, new CustomerReelIdModeData("")));
            order.CloseCancelCloseReels();

            OrderProtocolHandle reread = new OrderProtocolHandle(orderFile, null);
            Assert.Equal(order.Id, reread.Id);
            Assert.False(reread.ReelsProductionInfo["R1"].IsReelDeleted());
            Assert.True(reread.ReelsProductionInfo["R2"].IsReelDeleted());
            Assert.Equal(ReelLoadableStatus.WriteAccess, reread.DetermineReelLoadableStatus("R1"));
            Assert.Equal(ReelLoadableStatus.PermissionDenied, reread.DetermineReelLoadableStatus("R2"));
        }

        [Fact]
        public void Reel_LanesDefectsAndUses()
        {
            OrderProtocolHandle order = new OrderProtocolHandle(ReelSamples.WriteOrder(Path.Combine(root, "4711"), "4711", "R1"), null);
            ReelData reel = ReelSamples.LoadReel(order, "R1", true, out string openedId, ReelData.ApplicationMode.Winder);

            Dictionary<string, LaneDefData> lanes = reel.GetLanes();
            Assert.Equal(new[] { "L1", "L2" }, lanes.Keys.OrderBy(k => k));
            Assert.Equal(0.8, lanes.Values.Max(l => l.End_LeftUpperOrigin) - lanes.Values.Min(l => l.Start_LeftUpperOrigin), 3);

            Dictionary<string, DefectGroupData> defects = reel.GetAllDefects();
            Assert.Equal(2, defects.Count);
            Assert.All(defects.Values, d => Assert.True(d.AbsEnd() > d.AbsStart() && d.AbsEnd() <= reel.GetReelLength()));
            // Each defect lies on the lane its position is in, and on that lane only.
            Assert.Equal(new[] { "G1" }, reel.GetDefectsByLane("L1").Keys.Select(k => k.Substring(k.Length - 2)));
            Assert.Equal(new[] { "G2" }, reel.GetDefectsByLane("L2").Keys.Select(k => k.Substring(k.Length - 2)));

            // Uses: the winder splits the reel in two use areas along its width.
            Assert.True(reel.AddWinderUseAreaDef(1, 2));
            Assert.Equal(2, reel.GetWinderUseAreaDef().UseAreas.Count);
        }

        private class PlainGroup : DefectGroupData { }

        private class PlainDefects : AllDefectsData
        {
            public PlainDefects() { defectGroups.Add("G1", new PlainGroup()); defectGroups.Add("G2", new PlainGroup()); }
        }

        [Fact]
        public void Defects_ById_WithoutPrefix()
        {
            // Defect data not yet completed has no id prefix: an id still gives that group alone,
            // and changing the result leaves the held groups as they are.
            PlainDefects defects = new PlainDefects();
            Assert.Equal(new[] { "G2" }, defects.GetDefectGroups("G2").Keys);
            defects.GetDefectGroups(null).Clear();
            Assert.Equal(2, defects.GetDefectGroups(null).Count);
        }

        [DataContract]
        private class PlainCoords : FullXCoords { }

        [Fact]
        public void FullXCoords_SerialisedBeforeCompletion()
        {
            // X coordinates without position access and without valid ends go through the data
            // contract serializer, as the services send them.
            new DataContractSerializer(typeof(PlainCoords)).WriteObject(new MemoryStream(), new PlainCoords());
        }

        [Fact]
        public void Barcode_OrderAndReelReadBack()
        {
            // A child reel id with a dot and an O comes back whole, after the order id.
            string barcode = BarcodeIdGenerator.CompleteBarcodeWithReelId("orderproto68131842110", "ROLL-A1.1");
            BarcodeIdGenerator.GetOrderAndReelFromBarcodeId(barcode, out string orderId, out string reelId);
            Assert.Equal(new[] { "orderproto68131842110", "ROLL-A1.1" }, new[] { orderId, reelId });
        }

        [Fact]
        public void ReelProtocol_EditsWrittenAndReadBack()
        {
            OrderProtocolHandle order = new OrderProtocolHandle(ReelSamples.WriteOrder(Path.Combine(root, "4711"), "4711", "R1"), null);
            ReelData reel = ReelSamples.LoadReel(order, "R1", true, out string openedId, ReelData.ApplicationMode.Winder);
            // A reel open for writing can't be opened again, for writing or reading.
            Assert.Null(ReelSamples.LoadReel(order, "R1", true, out _));
            Assert.Null(ReelSamples.LoadReel(order, "R1", false, out _));

            string g1 = reel.GetDefectsByLane("L1").Keys.Single();
            Assert.True(reel.DefectSetStatus(InspectionModules.printInspection, g1, DefectData.DefectStatusType.nonrelevant, "L1"));
            Assert.True(reel.InsertMacuArea(MaculatureAreaData.MacuStatus.New, 100, 200));
            var statuses = reel.GetAllDefects().ToDictionary(d => d.Key, d => d.Value.Status("L1"));
            MaculatureAreaData written = reel.Maculature(MaculatureAreaData.MacuStatus.New).Values.Single();
            double[] macuRange = { written.StartAbsPosition, written.EndAbsPosition };
            Assert.Equal(ReelData.ReturnMode.Ok, reel.Save(out AllProdProtocolDataAccess protData));
            order.SaveReel(openedId, protData);
            order.CancelCloseReel(openedId);
            order.CloseCancelCloseReels();

            OrderProtocolHandle reopened = new OrderProtocolHandle(Path.Combine(root, "4711", "orderProt.xml"), null);
            ReelData reread = ReelSamples.LoadReel(reopened, "R1", false, out _);
            Assert.Equal(statuses, reread.GetAllDefects().ToDictionary(d => d.Key, d => d.Value.Status("L1")));
            Assert.Equal(DefectData.DefectStatusType.nonrelevant, statuses[g1]);
            MaculatureAreaData macu = reread.Maculature(MaculatureAreaData.MacuStatus.New).Values.Single();
            Assert.Equal(macuRange, new[] { macu.StartAbsPosition, macu.EndAbsPosition });
            Assert.Equal(100, macu.EndAbsPosition - macu.StartAbsPosition, 3);
        }

        [Fact]
        public void ReelProtocol_NewestMacuStatusAcrossTheYear()
        {
            OrderProtocolHandle order = new OrderProtocolHandle(ReelSamples.WriteOrder(Path.Combine(root, "4711"), "4711", "R1"), null);
            // An area put on hold just after New Year, with dates as the program writes them.
            string protFile = Path.Combine(root, "4711", "R1", "prot", "R1.xml");
            XElement prot = XElement.Load(protFile);
            string oldDate = new DateTime(2026, 12, 31).ToShortDateString(), newDate = new DateTime(2027, 1, 1).ToShortDateString();
            prot.Add(new XElement("defect-system-macu",
                new XElement("MacuArea", new XAttribute("Id", "A1"), new XAttribute("Date", oldDate), new XAttribute("Time", "23:50"), new XAttribute("SubProt", "R1"),
                    new XElement("Status", new XAttribute("Date", oldDate), new XAttribute("Time", "23:50"), "New"),
                    new XElement("Status", new XAttribute("Date", newDate), new XAttribute("Time", "00:10"), "OnHold"),
                    new XElement("StartPos", new XAttribute("format", "100"), new XAttribute("Date", oldDate), new XAttribute("Time", "23:50"), new XAttribute("pos", "0")),
                    new XElement("EndPos", new XAttribute("format", "200"), new XAttribute("Date", oldDate), new XAttribute("Time", "23:50"), new XAttribute("pos", "0")))));
            prot.Save(protFile);

            ReelData reel = ReelSamples.LoadReel(order, "R1", false, out _);
            Assert.Empty(reel.Maculature(MaculatureAreaData.MacuStatus.New));
            Assert.Single(reel.Maculature(MaculatureAreaData.MacuStatus.OnHold));
        }

        [Fact]
        public void ProtocolLocation_FolderWithSpaceOrNone()
        {
            // A package folder whose name has a space is found and read.
            string package = Path.Combine(root, "pkg");
            Directory.CreateDirectory(Path.Combine(package, "R1 prot"));
            ReelSamples.ReelProtocol("R1", "4711").Save(Path.Combine(package, "R1 prot", "R1.xml"));
            ProtocolLocationData loc = new ProtocolLocationData(null, package, package);
            Assert.Equal(Path.Combine(package, "R1 prot", "R1.xml"), loc.ProtocolFileLocation);
            Assert.NotNull(loc.GetProtData());

            // A folder without a protocol gives no paths instead of throwing.
            string empty = Path.Combine(root, "empty");
            Directory.CreateDirectory(empty);
            ProtocolLocationData none = new ProtocolLocationData(null, empty, empty);
            Assert.Null(none.ProtocolFileLocation);
            Assert.Null(none.ProtocolOrigPathLocation);
        }

        [Fact]
        public void ReelAccess_ReadOnlyWhileOpenForReading()
        {
            OrderProtocolHandle order = new OrderProtocolHandle(ReelSamples.WriteOrder(Path.Combine(root, "4711"), "4711", "R1"), null);
            Assert.NotNull(ReelSamples.LoadReel(order, "R1", false, out _));
            // A reel open for reading is offered for reading only, and can be opened for reading again.
            Assert.Equal(ReelLoadableStatus.ReadOnly, order.DetermineReelLoadableStatus("R1"));
            Assert.NotNull(ReelSamples.LoadReel(order, "R1", false, out _));
            // A single reel the order doesn't hold is refused, not thrown on.
            Assert.Equal(ReelData.ReturnMode.Error, order.LoadReelData(false, new[] { "R9" }, false, false, "operator", "step", out _, out _));
        }

        [Fact]
        public void JoinedReel_MaculatureMovedToTheOtherSection()
        {
            OrderProtocolHandle order = new OrderProtocolHandle(ReelSamples.WriteOrder(Path.Combine(root, "4711"), "4711", "R1", "R2"), null);
            Assert.True(order.AppendReels("R1", "R2", null, "operator", "step", out string joinedId));
            ReelData reel = ReelSamples.LoadReel(order, joinedId, true, out _);

            Assert.True(reel.InsertMacuArea(MaculatureAreaData.MacuStatus.New, 100, 200));
            Assert.True(reel.MoveMacuArea(reel.Maculature(MaculatureAreaData.MacuStatus.New).Keys.Single(), 1300, 1400));
            MaculatureAreaData moved = reel.Maculature(MaculatureAreaData.MacuStatus.New).Values.Single();
            Assert.Equal(100, moved.EndAbsPosition - moved.StartAbsPosition, 3);
            Assert.True(moved.StartAbsPosition > 1200);
        }

        [Fact]
        public void Report_BuiltFromReel()
        {
            OrderProtocolHandle order = new OrderProtocolHandle(ReelSamples.WriteOrder(Path.Combine(root, "4711"), "4711", "R1"), null);
            ReelData reel = ReelSamples.LoadReel(order, "R1", false, out _);

            ReelDataReport report = reel.GetReport(order.OrderInfo, null, "4711", new Dictionary<string, ProcessStepOp>());
            ReportElement element = report.GetReportDataElement(new ReelDataReportContentConfiguration(false, true, true, true, true, true, true, true, true));

            Assert.Equal("R1", (string)element.Element("Reel").Attribute("ReelId"));
            Assert.Equal("4711", (string)element.Element("OrderData").Attribute("number"));
            // Each defect is reported with the lane it lies on.
            var details = element.Descendants("MeasDetail").ToDictionary(d => ((string)d.Attribute("id")).Substring(((string)d.Attribute("id")).Length - 2));
            Assert.Equal(new[] { "G1", "G2" }, details.Keys.OrderBy(k => k));
            Assert.Equal("LAS_ACCESS", details["G1"].Element("Lanes").Element("L1").Value);
            Assert.Equal("LAS_NO_ACCESS", details["G1"].Element("Lanes").Element("L2").Value);
            Assert.Equal("LAS_ACCESS", details["G2"].Element("Lanes").Element("L2").Value);
            // The inspection settings: the not inspected mask over the inspected range.
            var geometry = element.Descendants("InspectionParams").Descendants("Geometry").Single();
            Assert.Equal("M1", (string)geometry.Attribute("id"));
            Assert.Equal("true", (string)geometry.Parent.Element("ParamValueSet").Attribute("noInspect"));
        }

        [Fact]
        public void Report_SettingsOfJoinedReelLeaveItsSampleData()
        {
            // Both reels' protocols hold a print length (rlm) status; the joined reel has two parts.
            OrderProtocolHandle order = new OrderProtocolHandle(ReelSamples.WriteOrder(Path.Combine(root, "4711"), "4711", "R1", "R2"), null);
            foreach (string reelId in new[] { "R1", "R2" })
                AddPrintLengthMeasure(reelId);
            Assert.True(order.AppendReels("R1", "R2", null, "operator", "step", out string joinedId));
            ReelData reel = ReelSamples.LoadReel(order, joinedId, false, out _);

            // The report's settings sum the parts' sample data without adding into a part's own.
            reel.GetReport(order.OrderInfo, null, "4711", new Dictionary<string, ProcessStepOp>())
                .GetReportDataElement(new ReelDataReportContentConfiguration(false, false, false, false, false, false, true, false, false));
            Assert.Equal(2, reel.GetSampleInspectionInfo().GetRlmModuleData().GetStatus().Count);
        }

        [Fact]
        public void Report_BuiltFromReelWithoutInspectionStatus()
        {
            OrderProtocolHandle order = new OrderProtocolHandle(ReelSamples.WriteOrder(Path.Combine(root, "4711"), "4711", "R1"), null);
            // The reader takes a protocol whose inspection data has no InspectionStatus.
            string protFile = Path.Combine(root, "4711", "R1", "prot", "R1.xml");
            XElement prot = XElement.Load(protFile);
            prot.Element("inspection-data").Element("InspectionStatus").Remove();
            prot.Save(protFile);

            ReelData reel = ReelSamples.LoadReel(order, "R1", false, out _);
            ReelDataReport report = reel.GetReport(order.OrderInfo, null, "4711", new Dictionary<string, ProcessStepOp>());
            ReportElement element = report.GetReportDataElement(new ReelDataReportContentConfiguration(false, true, true, true, true, true, true, true, true));
            Assert.Single(element.Descendants("inspection-data"));
        }

        [Fact]
        public void CutPositions_MergedCutsCountOnceAndInOrder()
        {
            // An incoming cut that covers two held cuts replaces both.
            CutPositions held = new CutPositions();
            held.Add(10, 20);
            held.Add(30, 40);
            CutPositions incoming = new CutPositions();
            incoming.Add(5, 45);
            incoming.Add(100, 110);
            held.Merge(incoming);
            Assert.Equal(50, held.GetCutLength(), 3);
            // A cut merged in before the held ones counts for the positions after it.
            CutPositions later = new CutPositions();
            later.Add(50, 60);
            later.Add(70, 80);
            CutPositions earlier = new CutPositions();
            earlier.Add(10, 20);
            later.Merge(earlier);
            Assert.Equal(10, later.GetCutLengthBefore(30), 3);
        }

        /// <summary>Adds the print length module, active from format 1, with its measure P1 (format 5, 1.002 m) to the unpacked protocol of a reel of order 4711.</summary>
        private void AddPrintLengthMeasure(string reelId)
        {
            string protFile = Path.Combine(root, "4711", reelId, "prot", reelId + ".xml");
            XElement prot = XElement.Load(protFile);
            prot.Add(new XElement("sporadic-defects-inspection", new XElement("rlm",
                new XElement("STATUS", new XElement("active", new XAttribute("format", "1"), new XAttribute("Date", "2026-12-01"), new XAttribute("Time", "08:00:00"))),
                new XElement("MEASURES",
                new XElement("MEASURE", new XAttribute("ID", "P1"), new XAttribute("format", "5"), new XAttribute("Date", "2026-12-01"),
                    new XAttribute("Time", "08:20:00"), new XAttribute("LENGTH", "1.002"), new XAttribute("SPEED", "100"))))));
            prot.Save(protFile);
        }

        [Fact]
        public void Reel_PrintLengthMeasuresRead()
        {
            OrderProtocolHandle order = new OrderProtocolHandle(ReelSamples.WriteOrder(Path.Combine(root, "4711"), "4711", "R1"), null);
            // The order keeps the reel protocol unpacked; a print length (rlm) measure is added to it.
            AddPrintLengthMeasure("R1");

            ReelData reel = ReelSamples.LoadReel(order, "R1", false, out _);
            RlmMeasureData measure = reel.GetSampleInspectionInfo().GetRlmModuleData().GetMeasures().Values.Single();
            Assert.Equal(1.002, measure.CurrLength(), 3);
        }

        [Fact]
        public void Reels_PrintLengthMeasuresWithTheSameIdMerged()
        {
            // Both reels' protocols hold a print length measure with the same local id P1.
            OrderProtocolHandle order = new OrderProtocolHandle(ReelSamples.WriteOrder(Path.Combine(root, "4711"), "4711", "R1", "R2"), null);
            foreach (string reelId in new[] { "R1", "R2" })
                AddPrintLengthMeasure(reelId);

            Assert.Equal(ReelData.ReturnMode.Ok, order.LoadReelData(false, new[] { "R1", "R2" }, false, false, "operator", "step", out string openedId, out ReelDataAccess access));
            ReelData reels = new ReelData(openedId, ReelData.ApplicationMode.DefectEdit, "operator", "step", access, ReelData.ReelDirectionMode.ForwardAsPrint, out _, out _);
            // The set's sample data merges both protocols: the first measure with an id is kept.
            RlmMeasureData measure = reels.GetSampleInspectionInfo().GetRlmModuleData().GetMeasures().Values.Single();
            Assert.Equal(1.002, measure.CurrLength(), 3);
        }

        [Fact]
        public void Reel_SplitInsideTheReel()
        {
            // A cut in the middle of the reel gives two sub-protocols, as the screen's cut does.
            OrderProtocolHandle order = new OrderProtocolHandle(ReelSamples.WriteOrder(Path.Combine(root, "4711"), "4711", "R1"), null);
            ReelData reel = ReelSamples.LoadReel(order, "R1", true, out _, ReelData.ApplicationMode.EditOnWinder);
            Assert.True(reel.CreateSubProtocolsAtPos(null, new List<string> { "R1A" }, 600, out List<ReelProtocolAccessAndId> prots));
            Assert.Equal(2, prots.Count);
        }

        [Fact]
        public void Reel_PatternWithoutCutPosition()
        {
            // The lane pattern without a cut gives one sub-protocol per lane over the whole reel.
            OrderProtocolHandle order = new OrderProtocolHandle(ReelSamples.WriteOrder(Path.Combine(root, "4711"), "4711", "R1"), null);
            ReelData reel = ReelSamples.LoadReel(order, "R1", true, out _, ReelData.ApplicationMode.EditOnWinder);
            Assert.True(reel.CreateSubProtocolsPattern(new List<string[]> { new[] { "L1" }, new[] { "L2" } }, null, out List<ReelProtocolAccessAndId> prots));
            Assert.Equal(2, prots.Count);
        }

        [Fact]
        public void OrderProtocol_SplitReelIdIsTheStoredOne()
        {
            // R1.1 is the first child id of R1, so the child is stored as R1.1_.
            OrderProtocolHandle order = new OrderProtocolHandle(ReelSamples.WriteOrder(Path.Combine(root, "4711"), "4711", "R1", "R1.1"), null);
            ReelProtocolAccessAndId part = new ReelProtocolAccessAndId(null, new List<ProtocolSectionDef> { new ProtocolSectionDef("R1", "R1", null) });
            Assert.True(order.InsertNewReels("R1", new List<ReelProtocolAccessAndId> { part }, "operator", "step", out string childId));
            Assert.Equal("R1.1_", childId);
            Assert.True(order.ReelsProductionInfo.ContainsKey(childId));
        }
    }
}
