/*
 * Runs the launcher's Main in a temporary install folder through Windows.Run, with the update
 * folder named by UPDATES_DIR offering version 900000. When version.txt matches, the launcher
 * starts Amastock.exe. When it is older, a message is shown, the served tool.dll replaces
 * Amastock.exe, the new version is written, and the tool starts. EndTool finds and ends the
 * started tool. An invalid version, a failed download or an unreachable server starts nothing.
 */
extern alias Launcher;
using System;
using System.IO;
using System.Reflection;
using Xunit;

namespace Amastock.Tests
{
    public class LauncherTests
    {
        /// <summary>
        /// The field name Luncher is kept as it stands.
        /// </summary>
        static readonly Assembly Luncher = typeof(Launcher::CyvoMex.HttpManager).Assembly;
        static readonly string Tool = typeof(CyvoMex.Login).Assembly.Location;
        static readonly string Updates = Environment.GetEnvironmentVariable("UPDATES_DIR");

        /// <summary>An install folder holding version.txt and Amastock.exe, with version 900000 on the update server.</summary>
        static string Install(string version, Action<string> run)
        {
            string folder = Windows.NewFolder();
            File.WriteAllText(Path.Combine(folder, "version.txt"), version);
            File.WriteAllText(Path.Combine(folder, "Amastock.exe"), "the installed tool");
            // The served folder is named by its version and is deleted in finally, so a later test
            // sees no stale version.
            string served = Directory.CreateDirectory(Path.Combine(Updates, "900000")).FullName;
            File.Copy(Tool, Path.Combine(served, "tool.dll"), true);
            try { run(folder); }
            finally { Directory.Delete(served, true); }
            return folder;
        }

        [Fact]
        public void StartsTheToolWhenCurrent()
        {
            Install("900000", folder =>
            {
                // The real tool is copied in, so what the launcher starts can be found by EndTool.
                File.Copy(Tool, Path.Combine(folder, "Amastock.exe"), true);
                Assert.Empty(Windows.Run(Luncher, folder));
                Assert.True(Windows.EndTool(folder));
                Assert.Equal("900000", File.ReadAllText(Path.Combine(folder, "version.txt")));
                Assert.Equal(File.ReadAllBytes(Tool), File.ReadAllBytes(Path.Combine(folder, "Amastock.exe")));
            });
        }

        [Fact]
        public void UpdatesThenStartsTheTool()
        {
            Install("899999", folder =>
            {
                Assert.StartsWith("Amastockの最新バージョンがあります。", Assert.Single(Windows.Run(Luncher, folder)));
                Assert.True(Windows.EndTool(folder));
                Assert.Equal("900000", File.ReadAllText(Path.Combine(folder, "version.txt")));
                Assert.Equal(File.ReadAllBytes(Tool), File.ReadAllBytes(Path.Combine(folder, "Amastock.exe")));
                Assert.False(File.Exists(Path.Combine(folder, "Amastock.dll")));
            });
        }

        [Fact]
        public void StartsNothingWithoutServerOrWithInvalidVersionOrFailedDownload()
        {
            // "9.1" is rejected as a version, and with it no update is tried.
            string folder = Install("9.1", f => Assert.StartsWith("バージョン情報が不正です。", Assert.Single(Windows.Run(Luncher, f))));
            string failed = Install("899999", f =>
            {
                // A newer version folder with no tool.dll in it makes the download fail.
                string missing = Directory.CreateDirectory(Path.Combine(Updates, "900001")).FullName;
                try { Assert.StartsWith("Amastockの最新バージョンがあります。", Assert.Single(Windows.Run(Luncher, f))); }
                finally { Directory.Delete(missing); }
            });
            // After the failed download the install must stay as it was.
            Assert.Equal("899999", File.ReadAllText(Path.Combine(failed, "version.txt")));
            Assert.Equal("the installed tool", File.ReadAllText(Path.Combine(failed, "Amastock.exe")));
            // Moving the update folder away makes the server unreachable. It is renamed back in
            // finally so other tests still find it.
            Directory.Move(Updates, Updates + ".off");
            try { Assert.StartsWith("インターネットに接続が出来ません。", Assert.Single(Windows.Run(Luncher, folder))); }
            finally { Directory.Move(Updates + ".off", Updates); }
            // No tool was started from this folder.
            Assert.False(Windows.EndTool(folder));
            Assert.Equal("9.1", File.ReadAllText(Path.Combine(folder, "version.txt")));
        }
    }
}
