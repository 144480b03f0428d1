using System;
using System.IO;
using System.Xml.Linq;
using SyraTro.Misc;
using Xunit;

namespace SyraTro.Tests
{
    public class ConfigurationBaseTests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "syratro-misc-" + Guid.NewGuid().ToString("N"));

        // A subclass the way the parts write theirs: status set before reading, typed readers.
        private class SampleConfig : ConfigurationBase
        {
            public SampleConfig(string dir) : base(dir) { }
            public override string ConfigFile => "Sample.xml";
            public bool Enabled;
            public int Saves;
            public override bool GetConfigFromXElement(XElement root, bool isFormerVersion)
            {
                isLoaded = EConfigLoaded.Successful;
                XElement logging = root.Element("Logging");
                Logging_Level = XMLElement(logging, "Level", 1);
                Logging_Path = XMLElement(logging, "Path", "logs");
                Logging_TimeSpan = XMLElement(logging, "TimeSpan", TimeSpan.FromDays(1));
                Enabled = XMLElement(root, "Enabled", false);
                return true;
            }
            public override bool SaveConfigToFile(bool backUpConfig) { Saves++; return true; }
        }

        public ConfigurationBaseTests() { Directory.CreateDirectory(_dir); }

        public void Dispose() { Directory.Delete(_dir, true); }

        private void Write(string name, string level) =>
            File.WriteAllText(Path.Combine(_dir, name),
                "<Config><Logging><Level>" + level + "</Level><Path>/var/log/x</Path><TimeSpan>00:05:00</TimeSpan></Logging><Enabled>True</Enabled></Config>");

        [Fact]
        public void LoadsValuesFromTheFileInTheConfigDirectory()
        {
            Write("Sample.xml", "3");
            var config = new SampleConfig(_dir);

            Assert.True(config.LoadConfigFromFile());
            Assert.Equal(ConfigurationBase.EConfigLoaded.Succsess, config.isLoaded);
            Assert.Equal(3, config.Logging_Level);
            Assert.Equal("/var/log/x", config.Logging_Path);
            Assert.Equal(TimeSpan.FromMinutes(5), config.Logging_TimeSpan);
            Assert.True(config.Enabled);
            Assert.Equal(Path.Combine(_dir, "Sample.xml"), config.ConfigFilePath);
        }

        [Fact]
        public void BadValueFallsBackToItsDefaultAndMarksTheLoad()
        {
            Write("Sample.xml", "three");
            var config = new SampleConfig(_dir);

            Assert.True(config.LoadConfigFromFile());
            Assert.Equal(1, config.Logging_Level);
            Assert.Equal(ConfigurationBase.EConfigLoaded.WithDefaults, config.isLoaded);
        }

        [Fact]
        public void MissingFileLoadsTheBackupAndSavesItBack()
        {
            Write("Sample.xml.backup", "4");
            var config = new SampleConfig(_dir);

            Assert.True(config.LoadConfigFromFile());
            Assert.Equal(4, config.Logging_Level);
            Assert.Equal(1, config.Saves);
            Assert.Equal(ConfigurationBase.EConfigLoaded.BackUpLoad, config.isLoaded);
        }

        [Fact]
        public void MissingFileWithoutBackupFails()
        {
            var config = new SampleConfig(_dir);

            Assert.False(config.LoadConfigFromFile());
            Assert.Equal(0, config.Saves);
        }
    }

    public class MiscFormatTests
    {
        [Fact]
        public void UnitConversionScalesByTheUnitAndItsSquare()
        {
            string saved = UnitDividers.Unit;
            try
            {
                UnitDividers.Unit = "ppm";
                UnitDividers.CalcValueAndUnit(2500, UnitDividers.ValUnitsType.DefectLength, out double value, out string unit);
                Assert.Equal(2.5, value, 9);
                Assert.Equal("μg/g", unit);
                UnitDividers.CalcValueAndUnit(2500000, UnitDividers.ValUnitsType.unitsquare, out value, out unit);
                Assert.Equal(2.5, value, 9);
                Assert.Equal("μg/g²", unit);
                UnitDividers.CalcValueAndUnit(2500, UnitDividers.ValUnitsType.none, out value, out unit);
                Assert.Equal(2500, value);
                Assert.Equal("", unit);

                UnitDividers.Unit = "part/billion";
                UnitDividers.CalcValueAndUnit(3e9, UnitDividers.ValUnitsType.WIDTH, out value, out unit);
                Assert.Equal(3, value, 9);
                Assert.Equal("n/g", unit);
                Assert.Equal(1e6, UnitDividers.GetFormatBaseUnitDivider());
            }
            finally { UnitDividers.Unit = saved; }
        }

        [Fact]
        public void DatesAreFormattedAndParsedExactly()
        {
            var time = new DateTime(2021, 3, 5, 14, 7, 9, 42);

            Assert.Equal("05/03/2021 14:07:09.042", DateTimeFormat.GetFormattedDateTimeString(time));
            Assert.Equal("14:07:09.042", DateTimeFormat.GetFormattedTimeString(time));
            Assert.True(DateTimeFormat.IsAllowedDateString("05/03/2021"));
            Assert.False(DateTimeFormat.IsAllowedDateString("5/3/2021"));
            Assert.Equal(new DateTime(2021, 3, 5), DateTimeFormat.GetDateFromString("05/03/2021"));
            Assert.Equal(DateTime.MinValue, DateTimeFormat.GetDateFromString("2021-03-05"));
        }

        [Fact]
        public void PaperSizeLookupUsesTheSizeOfTheFormatType()
        {
            Assert.Equal("A4", PrintPaperFormats.GetPaperFormatFromSize(209.6, 297.4).Id);
            Assert.Null(PrintPaperFormats.GetPaperFormatFromSize(297, 210));

            PaperFormat a4 = PrintPaperFormats.GetPaperFormatFromId("A4");
            try
            {
                a4.Type = FormatType.ISO216;
                Assert.Same(a4, PrintPaperFormats.GetPaperFormatFromSize(212, 300));
                Assert.Null(PrintPaperFormats.GetPaperFormatFromSize(210, 297));
            }
            finally { a4.Type = FormatType.LEGACY; }
        }
    }
}
