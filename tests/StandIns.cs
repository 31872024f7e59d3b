using System;
using System.Diagnostics;
using System.IO;

namespace Amastock.Tests
{
    /// <summary>Stops the stand-ins of stubs/ while run runs, as when the servers cannot be reached, then starts them again.</summary>
    static class StandIns
    {
        public static void Offline(Action run)
        {
            Bash("stop.sh");
            try { run(); }
            finally { Bash("start.sh"); }
        }

        static void Bash(string script)
        {
            using (Process process = Process.Start(new ProcessStartInfo("bash", Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../stubs", script))) { UseShellExecute = false }))
            {
                process.WaitForExit();
            }
        }
    }
}
