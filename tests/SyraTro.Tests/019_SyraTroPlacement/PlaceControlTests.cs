using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using System.Runtime.CompilerServices;
using System.Xml.Linq;
using SyraTro.Placement;
using TwinCAT.Ads;
using Xunit;

namespace SyraTro.Tests
{
    /// <summary>
    /// PlaceControl reads config/Placement.xml beside the program that hosts it. Each test runs it
    /// in an application domain of its own whose program is an empty host written to a temporary
    /// folder, next to that folder's config/Placement.xml (the sample one, adapted per test).
    /// </summary>
    public sealed class PlacementHost : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "syratro-place-" + Guid.NewGuid().ToString("N"));
        private readonly AppDomain _domain;

        public PlacementHost(Action<XElement> adaptConfig)
        {
            Directory.CreateDirectory(Path.Combine(_dir, "config"));
            XElement config = XElement.Load(SampleConfig());
            adaptConfig?.Invoke(config);
            config.Save(Path.Combine(_dir, "config", "Placement.xml"));

            AssemblyBuilder host = AppDomain.CurrentDomain.DefineDynamicAssembly(new AssemblyName("PlacementHost"), AssemblyBuilderAccess.Save, _dir);
            TypeBuilder program = host.DefineDynamicModule("PlacementHost", "PlacementHost.exe").DefineType("Program");
            MethodBuilder main = program.DefineMethod("Main", MethodAttributes.Public | MethodAttributes.Static, typeof(void), Type.EmptyTypes);
            main.GetILGenerator().Emit(OpCodes.Ret);
            program.CreateType();
            host.SetEntryPoint(main);
            host.Save("PlacementHost.exe");

            _domain = AppDomain.CreateDomain("placement", null, new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory });
            _domain.ExecuteAssembly(Path.Combine(_dir, "PlacementHost.exe"));
            Runner = (PlacementRunner)_domain.CreateInstanceAndUnwrap(typeof(PlacementRunner).Assembly.FullName, typeof(PlacementRunner).FullName);
        }

        public PlacementRunner Runner { get; }

        public void Dispose()
        {
            Runner.Dispose();
            AppDomain.Unload(_domain);
            Directory.Delete(_dir, true);
        }

        internal static string SampleConfig([CallerFilePath] string thisFile = "")
        {
            return Path.Combine(Path.GetDirectoryName(thisFile), "..", "..", "..", "019_SyraTroPlacement", "config", "Placement.xml");
        }
    }

    /// <summary>
    /// Runs PlaceControl inside the host's domain, with the PLC played here: it is ready, it
    /// completes every parameter init it is strobed for, and it takes a sync position as its
    /// current position.
    /// </summary>
    public class PlacementRunner : MarshalByRefObject, IDisposable
    {
        private TcAdsClient _plc;
        private string _target;
        private ReelQuery _query;
        private PlaceControl _place;

        /// <summary>Starts PlaceControl; returns null, or the exception's type and message.</summary>
        public string Start(bool plcReady)
        {
            XElement ads = XElement.Load(Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), "config", "Placement.xml")).Element("ADSConnection");
            _plc = new TcAdsClient();
            _plc.Connect(ads.Element("ADSNetId").Value, int.Parse(ads.Element("ADSPort").Value));
            _target = ads.Element("ADSNetId").Value + ":" + ads.Element("ADSPort").Value;
            WriteBool("main.main.bWinderRequestAccepted", plcReady);
            TcAdsClient.VariableWritten += PlcProgram;
            try
            {
                _place = new PlaceControl();
                return null;
            }
            catch (Exception ex)
            {
                return ex.GetType().Name + ": " + ex.Message;
            }
        }

        public bool SetDeccFullToSlow(double decc) { return _place.SetDeccFullToSlow(decc); }
        public bool HasFullToSlowValues() { return _place.GetValuesToControlFullToSlow(out _, out _, out _, out _, out _); }
        public void Teach(bool flag) { _place.Teach(flag); }

        /// <summary>
        /// Loads the reel (PlacementReel) into PlaceControl at startOffset, or without one at the
        /// configured offset (LoadDefault, as the screen's rewind does); returns the load status.
        /// </summary>
        public PlaceControl.PlaceStatus LoadReel(double? startOffset = null)
        {
            _query = PlacementReel.Load(Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), "data"));
            return startOffset.HasValue ? _place.Load(_query, startOffset.Value) : _place.LoadDefault(_query, out _);
        }

        public string[] DefectGroups() { return _query.DefectGroups(); }

        /// <summary>The next defects as "HMI id start..end", and the groups they affect.</summary>
        public string[] NextDefects()
        {
            return _place.GetNextDefects().Select(d => d.Key + " " + string.Join(";", d.Value.Select(v => v.AbsStart + ".." + v.AbsEnd))).ToArray();
        }

        public string[] NextGroups()
        {
            return _place.GetDefectGroupsAffectedByNextDefects().Select(l => string.Join(";", l.Select(g => g.GroupId))).ToArray();
        }

        public bool Sync(double pos) { return _place.Sync(pos); }
        public WinderPositioningStatus PositioningStatus() { return _place.PositioningStatus(); }
        public bool Skip(string hmiDefectId) { return _place.Skip(hmiDefectId); }

        private void PlcProgram(string target, string symbol)
        {
            if (target != _target)
                return;
            if (symbol.EndsWith("._bStrobe") && ReadBool(symbol))
                WriteBool(symbol.Replace("._bStrobe", "._bComplete"), true);
            if (symbol == "main.main.bSyncWinderPositionRequest" && ReadBool(symbol))
            {
                WriteInt("main.main.fCurrentPosition", ReadInt("main.main.fSyncWinderPosition"));
                WriteBool(symbol, false);
            }
        }

        public bool ReadBool(string symbol) { return Read(symbol, 1, r => r.ReadBoolean()); }
        public int ReadInt(string symbol) { return Read(symbol, 4, r => r.ReadInt32()); }
        public double ReadDouble(string symbol) { return Read(symbol, 8, r => r.ReadDouble()); }

        private T Read<T>(string symbol, int size, Func<AdsBinaryReader, T> read)
        {
            var stream = new AdsStream(size);
            int handle = _plc.CreateVariableHandle(symbol);
            _plc.Read(handle, stream);
            _plc.DeleteVariableHandle(handle);
            return read(new AdsBinaryReader(stream));
        }

        public void WriteBool(string symbol, bool value) { Write(symbol, 1, w => w.Write(value)); }
        public void WriteShort(string symbol, short value) { Write(symbol, 2, w => w.Write(value)); }
        private void WriteInt(string symbol, int value) { Write(symbol, 4, w => w.Write(value)); }

        private void Write(string symbol, int size, Action<AdsBinaryWriter> write)
        {
            var stream = new AdsStream(size);
            write(new AdsBinaryWriter(stream));
            int handle = _plc.CreateVariableHandle(symbol);
            _plc.Write(handle, stream);
            _plc.DeleteVariableHandle(handle);
        }

        public void Dispose()
        {
            TcAdsClient.VariableWritten -= PlcProgram;
            _place?.Dispose();
            _plc?.Dispose();
        }
    }

    public class PlaceControlTests
    {
        [Fact]
        public void StartWritesTheConfiguredParametersToThePlc()
        {
            using (var host = new PlacementHost(null))
            {
                PlacementRunner run = host.Runner;
                Assert.Null(run.Start(plcReady: true));

                Assert.Equal(500.0, run.ReadDouble("OPLACEMENTPARAMETERS.CLX_double_perimeter"));
                Assert.Equal(4096, run.ReadInt("OPLACEMENTPARAMETERS.CLX_uint_Increments"));
                Assert.Equal(50.0, run.ReadDouble("Winder.strWinderParamExternSet.oExtrDeccFullToSlow"));
                Assert.True(run.ReadBool("MAIN.SetWinderParam._bStrobe"), "strobe");

                Assert.True(run.SetDeccFullToSlow(42.5), "decc");
                Assert.Equal(42.5, run.ReadDouble("Winder.strWinderParamExternSet.oExtrDeccFullToSlow"));
                run.Teach(true);
                Assert.True(run.ReadBool("GVL_HMI.bLiftTeach"), "teach");
            }
        }

        // "id start..end [formatStart]" -> id, start, end, formatStart
        private static string Id(string entry) { return entry.Split(' ')[0]; }
        private static double Start(string entry) { return double.Parse(entry.Split(' ')[1].Split(new[] { ".." }, StringSplitOptions.None)[0]); }
        private static double End(string entry) { return double.Parse(entry.Split(' ')[1].Split(new[] { ".." }, StringSplitOptions.None)[1]); }
        private static double FormatStart(string entry) { return double.Parse(entry.Split(' ')[2]); }

        [Fact]
        public void NextDefectsComeInReelOrderAndFollowSyncAndSkip()
        {
            using (var host = new PlacementHost(c => c.Element("ADSConnection").Element("ADSNetId").Value = "0.0.0.0.1.1"))
            {
                PlacementRunner run = host.Runner;
                Assert.Null(run.Start(plcReady: true));
                Assert.Equal(PlaceControl.PlaceStatus.NoWinderMode, run.LoadReel());
                string[] groups = run.DefectGroups();
                Assert.Equal(2, groups.Length);

                string next = Assert.Single(run.NextDefects());
                Assert.Equal(Start(groups[0]), Start(next));
                Assert.Equal(Id(groups[0]), Assert.Single(run.NextGroups()));

                // Synced past the first group: the second one is next.
                Assert.True(run.Sync((End(groups[0]) + Start(groups[1])) / 2));
                next = Assert.Single(run.NextDefects());
                Assert.Equal(Start(groups[1]), Start(next));
                Assert.Equal(Id(groups[1]), Assert.Single(run.NextGroups()));

                // Skipped: nothing is left ahead.
                Assert.True(run.Skip(Id(next)));
                Assert.Empty(run.NextDefects());
                Assert.Empty(run.NextGroups());

                // Synced back to the reel start: the first group is next again.
                Assert.True(run.Sync(0.0));
                Assert.Equal(Id(groups[0]), Assert.Single(run.NextGroups()));
            }
        }

        [Fact]
        public void WinderGetsTheSyncAndStopPositionsInMillimetres()
        {
            using (var host = new PlacementHost(null))
            {
                PlacementRunner run = host.Runner;
                Assert.Null(run.Start(plcReady: true));
                Assert.Equal(PlaceControl.PlaceStatus.Ok, run.LoadReel(1.0));
                Assert.Equal(1000, run.ReadInt("main.main.fSyncWinderPosition"));
                string[] groups = run.DefectGroups();

                // Synced between the two groups (the format is in metres): the winder is to stop
                // at the start of the second one's format, on lane L2 (bit 2), for a defect, not a
                // waste area.
                double between = (End(groups[0]) + Start(groups[1])) / 2;
                Assert.True(run.Sync(between));
                Assert.Equal((int)(between * 1000 + 0.5), run.ReadInt("main.main.fSyncWinderPosition"));
                Assert.Equal((int)(FormatStart(groups[1]) * 1000), run.ReadInt("main.main.fDesiredWinderPosition"));
                Assert.Equal(0x02, run.ReadInt("main.main.iDesiredLanes") & 0xff);
                Assert.False(run.ReadBool("main.main.bPosIsPartOfMacu"));
                Assert.True(run.ReadBool("main.main.bWinderPositioningRequest"));
            }
        }

        [Fact]
        public void AFinalStopReportIsTakenOnce()
        {
            using (var host = new PlacementHost(null))
            {
                PlacementRunner run = host.Runner;
                Assert.Null(run.Start(plcReady: true));

                // The PLC has no final stop position for the winder in the positioning window.
                run.WriteShort("main.main.i16CurrentStopStatus", 1);
                run.WriteBool("main.main.bWinderInPositioningTol", true);
                Assert.Equal(WinderPositioningStatus.noFinalStopPosAvailable, run.PositioningStatus());

                // The winder leaves the window and comes back: nothing new is reported.
                run.WriteBool("main.main.bWinderInPositioningTol", false);
                run.PositioningStatus();
                run.WriteBool("main.main.bWinderInPositioningTol", true);
                Assert.Equal(WinderPositioningStatus.outOfPositioning, run.PositioningStatus());
            }
        }

        [Fact]
        public void PlcThatIsNotReadyStopsTheStart()
        {
            using (var host = new PlacementHost(null))
            {
                Assert.Equal("PlaceModuleException: PLC not in \"ready\" state, please restart PLC", host.Runner.Start(plcReady: false));
            }
        }

        [Fact]
        public void PlcNotOnThisMachineMeansNoWinder()
        {
            using (var host = new PlacementHost(c => c.Element("ADSConnection").Element("ADSNetId").Value = "0.0.0.0.1.1"))
            {
                Assert.Null(host.Runner.Start(plcReady: true));

                Assert.False(host.Runner.SetDeccFullToSlow(42.5));
                Assert.False(host.Runner.HasFullToSlowValues());
            }
        }

        [Fact]
        public void RestoredConfigIsTheOneBackedUpAtTheLastSave()
        {
            string dir = Path.Combine(Path.GetTempPath(), "syratro-placeconfig-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try
            {
                File.Copy(PlacementHost.SampleConfig(), Path.Combine(dir, "Placement.xml"));
                var config = new SyraTro.Placement.Configuration(dir);
                Assert.True(config.LoadConfigFromFile());
                config.TeachSignalDuration = 2000;
                Assert.True(config.SaveConfigToFile(true));
                config.TeachSignalDuration = 3000;
                Assert.True(config.SaveConfigToFile(false));

                // The screen's rewinder page restores the backup when the new settings fail.
                Assert.True(config.BackupConfigFile());
                Assert.True(config.LoadConfigFromFile());
                Assert.Equal(1000, config.TeachSignalDuration);
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void MissingToleranceSettingStopsTheStart()
        {
            using (var host = new PlacementHost(c => c.Element("PLCParameters").Element("ToleranceDist").Remove()))
            {
                Assert.Equal("PlaceModuleException: Missing tolerance dist setting in PLC parameters", host.Runner.Start(plcReady: true));
            }
        }
    }
}
