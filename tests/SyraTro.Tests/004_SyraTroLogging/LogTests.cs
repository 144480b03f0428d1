using System;
using System.IO;
using System.Linq;
using SyraTro.Logging;
using Xunit;

namespace SyraTro.Tests
{
    public class LogTests : IDisposable
    {
        private readonly string _root = Path.Combine(Path.GetTempPath(), "syratro-log-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            if (Directory.Exists(_root)) Directory.Delete(_root, true);
        }

        [Fact]
        public void SavedEntryIsWrittenUnderTheAppFolderAndReadBack()
        {
            Log.Init(Log.GetLevelFromString("INFO"), "LogTest.exe", _root, TimeSpan.FromDays(30));
            Log.Save(Log.LogType.Event, Log.LogLevel.ERROR, this, "disk full");

            var file = Directory.GetFiles(Path.Combine(_root, "LogTest"), "*.XML", SearchOption.AllDirectories).Single();
            Assert.Contains(Path.DirectorySeparatorChar + "Year- " + DateTime.Now.Year + Path.DirectorySeparatorChar, file);

            var entry = Log.GetCompleteLogDoc().Elements("Event").Single();
            Assert.Equal("LEVEL_FATAL", entry.Attribute("LEVEL").Value);
            Assert.Equal(GetType().FullName, entry.Attribute("OBJECT").Value);
            Assert.Equal("disk full", entry.Element("USER").Value);
            // The logging page reads each entry through ArrayString: the names must be the written ones.
            Assert.Equal(1, Log.GetLevelFromString(entry.Element(Log.ArrayString[(int)Log.ArrayStringIndex.level]).Value));
            Assert.NotNull(entry.Attribute(Log.ArrayString[(int)Log.ArrayStringIndex.user]));
            Assert.NotNull(entry.Attribute(Log.ArrayString[(int)Log.ArrayStringIndex.number]));
        }

        [Fact]
        public void LevelAboveTheSetOneWritesNothing()
        {
            Log.Init(Log.GetLevelFromString("Warning"), "LevelTest", _root, TimeSpan.FromDays(30));
            Log.Save(Log.LogType.HMI, Log.LogLevel.DEBUG, "test", "not kept", "");
            Log.Save(Log.LogType.HMI, Log.LogLevel.INFO, "test", "not kept", "");
            Assert.Empty(Log.GetCompleteLogDoc().Elements());

            Log.Save(Log.LogType.HMI, Log.LogLevel.WARN, "test", "kept", "");
            Assert.Single(Log.GetCompleteLogDoc().Elements());
        }

        [Fact]
        public void LevelNamesAndAliasesParseToTheirLevel()
        {
            Assert.Equal(5, Log.GetLevelFromString(Log.LogLevel.DEBUG_TRACE.ToString()));
            Assert.Equal(2, Log.GetLevelFromString("level_warning"));
            Assert.Equal(0, Log.GetLevelFromString("no such level"));
        }
    }
}
