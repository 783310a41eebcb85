/*
 * Runs the built tool as a child process with -zippath and checks its exit code and the zip it
 * writes. The child's temp folder, SystemRoot, config home and Mono event log are all pointed into
 * a per-test folder. With stub programs on PATH, a full run exits 0. Without them it exits 3. A
 * zip path in a missing folder gives 2. A separate test drives Gather in-process through its
 * Progress and Complete events to check cancelling.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Threading;
using Xunit;

// Gather always works in <temp>/xSyncClassroomLog, and the language tests change /usr/share.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LogGatherTool.Tests
{
    public class GatherTests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        /// <summary>
        /// The assembly that defines Gather is the tool's own executable, so it is started
        /// directly.
        /// </summary>
        private readonly string _exe = typeof(Gather).Assembly.Location;

        public GatherTests()
        {
            Directory.CreateDirectory(_dir);
        }

        public void Dispose()
        {
            Directory.Delete(_dir, true);
        }

        [Fact]
        public void SilentRunZipsSystemInformationAndProductFiles()
        {
            // The settings tree goes under the config home that RunSilent passes to the child as
            // XDG_CONFIG_HOME.
            string product = Path.Combine(_dir, "config", PathHost.COMPANY_NAME, PathHost.PRODUCT_NAME);
            foreach (string file in new[] { "Host/Logs/a.log", "Host/Content Cache/b", "Host/Logs/Data Cache/c", "Client/Logs/d.log", "Client/Bin/e" })
            {
                Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(product, file)));
                File.WriteAllText(Path.Combine(product, file), file);
            }
            // ProgramFiles is empty on Mono: the Host program folder lies under the current folder.
            string bin = Path.Combine(_dir, PathHost.COMPANY_NAME, PathHost.PRODUCT_NAME, PathHost.HOST);
            Directory.CreateDirectory(bin);
            // The copied exe gives the Host module list one known entry to look for.
            File.Copy(_exe, Path.Combine(bin, "LogGatherTool.exe"));
            string events = Environment.GetEnvironmentVariable("MONO_EVENTLOG_TYPE");
            // The variable is changed only in this process, and only while the source is created
            // and written, so the entry lands in the same local store the child reads; the finally
            // block puts the old value back.
            Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", "local:" + Path.Combine(_dir, "events"));
            try
            {
                EventLog.CreateEventSource("LogGatherToolTests", "System");
                // The message spans CRLF, so both halves are checked separately in the dump.
                EventLog.WriteEntry("LogGatherToolTests", "first line\r\nsecond line");
            }
            finally
            {
                Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", events);
            }
            string zip = Path.Combine(_dir, "out.zip");

            Assert.Equal(0, RunSilent(zip, true));

            using (ZipArchive archive = ZipFile.OpenRead(zip))
            {
                // These outputs come from the stub programs on PATH; a zero length means the
                // capture failed.
                Assert.NotEqual(0, archive.GetEntry("ipinfo.txt").Length);
                Assert.NotEqual(0, archive.GetEntry("sysinfo.txt").Length);
                Assert.NotEqual(0, archive.GetEntry("dxdiag.txt").Length);
                Assert.Contains("first line", Read(archive, "EventSystem.txt"));
                Assert.Contains("second line", Read(archive, "EventSystem.txt"));
                Assert.Contains("LogGatherTool.exe,LogGatherTool,", Read(archive, "ProgramModuleListHost.csv"));
                // Host/Logs under the settings tree is stored as Host/User/Logs in the zip.
                Assert.Equal("Host/Logs/a.log", Read(archive, "Host/User/Logs/a.log"));
                Assert.Equal("Client/Logs/d.log", Read(archive, "Client/User/Logs/d.log"));
                Assert.DoesNotContain(archive.Entries, e => e.FullName.Contains("Cache") || e.FullName.Contains("Bin/"));
            }
        }

        [Fact]
        public void SilentRunWithoutTheWindowsProgramsIsPartial()
        {
            string zip = Path.Combine(_dir, "out.zip");

            // Without the stubs the Windows programs cannot start, the run exits 3, and ipinfo.txt
            // records the exception text instead.
            Assert.Equal(3, RunSilent(zip, false));

            using (ZipArchive archive = ZipFile.OpenRead(zip))
            {
                Assert.StartsWith("Exception:", Read(archive, "ipinfo.txt"));
            }
        }

        [Fact]
        public void SilentRunFailsWhenTheZipCannotBeWritten()
        {
            // The missing folder is never created, so the zip cannot be written and the run exits
            // 2.
            Assert.Equal(2, RunSilent(Path.Combine(_dir, "missing", "out.zip"), true));
        }

        [Fact]
        public void CancelStopsAfterTheCurrentStepAndLeavesNothing()
        {
            string zip = Path.Combine(_dir, "out.zip");
            Gather gather = new Gather();
            ManualResetEvent done = new ManualResetEvent(false);
            Gather.Status status = Gather.Status.OK;
            // Cancel is requested from the handler when step 2 is reported; Complete records the
            // final status and releases the wait.
            gather.Progress += (total, current) => { if (current == 2) gather.Cancel(); };
            gather.Complete += s => { status = s; done.Set(); };

            gather.Start(zip);

            Assert.True(done.WaitOne(60000));
            Assert.Equal(Gather.Status.Cancel, status);
            Assert.False(File.Exists(zip));
            // The in-process run uses the real temp folder, so its work folder must be gone after
            // the cancel.
            Assert.False(Directory.Exists(Path.Combine(Path.GetTempPath(), "xSyncClassroomLog")));
        }

        private int RunSilent(string inZipPath, bool inStubs)
        {
            // The quotes keep a zip path containing spaces as one argument.
            ProcessStartInfo info = new ProcessStartInfo(_exe, "-zippath \"" + inZipPath + "\"");
            info.UseShellExecute = false;
            // The working folder is _dir, so the Host program folder created above sits under the
            // child's current folder.
            info.WorkingDirectory = _dir;
            if (inStubs)
            {
                // The stubs folder is found four levels up from the test output folder.
                string stubs = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "..", "stubs"));
                // Prepending puts the stubs ahead of any real programs of the same name.
                info.EnvironmentVariables["PATH"] = stubs + Path.PathSeparator + info.EnvironmentVariables["PATH"];
            }
            // A temp folder with a space in its name, as under a user name with a space.
            info.EnvironmentVariables["TMPDIR"] = Directory.CreateDirectory(Path.Combine(_dir, "temp dir")).FullName;
            info.EnvironmentVariables["SystemRoot"] = _dir;
            info.EnvironmentVariables["XDG_CONFIG_HOME"] = Path.Combine(_dir, "config");
            info.EnvironmentVariables["MONO_EVENTLOG_TYPE"] = "local:" + Path.Combine(_dir, "events");
            using (Process process = Process.Start(info))
            {
                // The test fails if the child has not exited within two minutes.
                Assert.True(process.WaitForExit(120000));
                return process.ExitCode;
            }
        }

        private static string Read(ZipArchive inArchive, string inName)
        {
            // A missing entry makes GetEntry return null, so the test fails here with an
            // exception.
            using (StreamReader reader = new StreamReader(inArchive.GetEntry(inName).Open()))
            {
                return reader.ReadToEnd();
            }
        }
    }
}
