/*
 * Each test copies the built start-up helper into its own temporary folder, beside an executable
 * shell script named CustomHardwareMonitor.exe that appends every argument it receives to
 * args.log. RunHelper runs the helper under mono with HOME pointed at the folder's home directory.
 * WaitForLog then polls that log. The constructor must build the folder before either step, and
 * Dispose deletes it all afterwards.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace CustomHardwareMonitor.Tests
{
    /// <summary>
    /// Runs the built start-up helper under mono beside a script named CustomHardwareMonitor.exe
    /// that records each argument it gets, one a line.
    /// </summary>
    public class StartUpTests : IDisposable
    {
        /// <summary>
        /// A GUID per test instance keeps separate tests from sharing a folder or a log.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "StartUpTests", Guid.NewGuid().ToString());
        private readonly string home;
        private readonly string log;

        public StartUpTests()
        {
            home = Path.Combine(folder, "home");
            log = Path.Combine(folder, "args.log");
            Directory.CreateDirectory(home);
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CustomHardwareMonitorStartUp.exe"), Path.Combine(folder, "CustomHardwareMonitorStartUp.exe"));
            string script = Path.Combine(folder, "CustomHardwareMonitor.exe");
            // printf writes one line per argument, so a path containing a space shows up as one
            // line only if it arrived as one argument.
            File.WriteAllText(script, "#!/bin/sh\nfor a in \"$@\"; do printf '%s\\n' \"$a\" >> '" + log + "'; done\n");
            // The helper cannot launch the script unless the execute bit is set.
            Process.Start("chmod", "+x '" + script + "'").WaitForExit();
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        private void RunHelper()
        {
            ProcessStartInfo info = new ProcessStartInfo("mono", "'" + Path.Combine(folder, "CustomHardwareMonitorStartUp.exe") + "'") { UseShellExecute = false };
            // HOME and XDG_DATA_HOME are adjusted so the run sees the test's home tree, where the
            // files go under .local/share, instead of the user's own.
            info.EnvironmentVariables["HOME"] = home;
            info.EnvironmentVariables.Remove("XDG_DATA_HOME");
            using (Process process = Process.Start(info))
            {
                // The test fails if the helper has not exited within 30 seconds.
                Assert.True(process.WaitForExit(30000));
            }
        }

        private string[] WaitForLog(int lines)
        {
            // Polls at most 100 times at 100 ms, about 10 seconds, until the log holds at least
            // the requested number of lines.
            for (int i = 0; i < 100 && (!File.Exists(log) || File.ReadAllLines(log).Length < lines); i++)
            {
                Thread.Sleep(100);
            }
            // Anything more that was started has had time to arrive too.
            Thread.Sleep(500);
            // No log file means nothing was started.
            return File.Exists(log) ? File.ReadAllLines(log) : new string[0];
        }

        [Fact]
        public void EachLayoutStartsOnceAsOneArgument()
        {
            string data = Path.Combine(home, ".local", "share", "Melvabex", "CustomHardwareMonitor");
            Directory.CreateDirectory(data);
            string spaced = Path.Combine(folder, "my layout.cmoni");
            string plain = Path.Combine(folder, "plain.cmoni");
            // The blank line between the two paths must not lead to a third launch.
            File.WriteAllText(Path.Combine(data, "OpenFile"), spaced + "\n\n" + plain + "\n");

            RunHelper();

            // Launches may log in either order, so both sides are compared after an ordinal sort.
            Assert.Equal(new[] { spaced, plain }, WaitForLog(2).OrderBy(line => line, StringComparer.Ordinal));
        }

        [Fact]
        public void WithoutOpenFileNothingStarts()
        {
            RunHelper();

            // With nothing started, this waits the full poll plus the extra half second before
            // checking.
            Assert.Empty(WaitForLog(1));
        }
    }
}
