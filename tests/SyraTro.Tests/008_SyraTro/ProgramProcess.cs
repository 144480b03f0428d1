using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;

namespace SyraTro.Tests
{
    /// <summary>
    /// A client program of the data server (OrigReelManager, ReelFetch) as its users start it:
    /// mono &lt;exe beside the test assembly&gt; &lt;config&gt;. Dispose ends the process.
    /// </summary>
    public sealed class ProgramProcess : IDisposable
    {
        readonly Process process;
        readonly StringBuilder output = new StringBuilder();

        public string Output { get { lock (output) return output.ToString(); } }

        public ProgramProcess(string exeName, string config)
        {
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, exeName);
            process = new Process
            {
                StartInfo = new ProcessStartInfo("mono", "\"" + exe + "\" \"" + config + "\"")
                {
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    RedirectStandardInput = true,
                    WorkingDirectory = Path.GetDirectoryName(config),
                }
            };
            process.OutputDataReceived += (s, e) => { lock (output) output.AppendLine(e.Data); };
            process.ErrorDataReceived += (s, e) => { lock (output) output.AppendLine(e.Data); };
            process.Start();
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
        }

        /// <summary>Waits until the program has written text, at most the given seconds.</summary>
        public bool WaitForOutput(string text, int seconds)
        {
            DateTime until = DateTime.Now.AddSeconds(seconds);
            while (!Output.Contains(text))
            {
                if (DateTime.Now > until)
                    return false;
                Thread.Sleep(100);
            }
            return true;
        }

        public void Dispose()
        {
            try
            {
                if (!process.HasExited)
                {
                    process.Kill();
                    process.WaitForExit(10000);
                }
            }
            catch (InvalidOperationException)
            {
            }
            process.Dispose();
        }
    }
}
