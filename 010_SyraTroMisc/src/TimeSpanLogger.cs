/*
 * Measures time between checkpoints and writes each interval to the shared Log with a fixed entry
 * type and level. The constructor initializes Log, Start begins timing, and each RestartAndLog
 * logs the span since the last checkpoint.
 */
using SyraTro.Logging;
using System;
using System.Diagnostics;

namespace SyraTro.Misc
{
    public class TimeSpanLogger
    {
        private Stopwatch _stopwatch;
        private Log.LogType _logEntryType;
        private Log.LogLevel _logEntryLevel;

        public TimeSpanLogger(int logLevel, string appName, string logPath, TimeSpan logTimeSpan, Log.LogType logEntryType, Log.LogLevel logEntryLevel)
        {
            _stopwatch = new Stopwatch();     
            _logEntryType = logEntryType;
            _logEntryLevel = logEntryLevel;
            Log.Init(logLevel, appName, logPath, logTimeSpan);            
        }

        public void Start()
        {
            _stopwatch.Start();
        }

        public void RestartAndLog(string logMsg)
        {
            Log.Save(_logEntryType,_logEntryLevel, this, logMsg, "Time span= " + _stopwatch.ElapsedMilliseconds + " ms" );
            // Restarting after the save keeps the time spent writing the log out of the next
            // interval.
            _stopwatch.Restart();
        }
    }
}
