using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Xunit;

namespace Tests
{
    public class ResMonitorTests
    {
        const string Exe = "TmResMonitor/bin/Debug/TmResMonitor.exe";

        /// <summary>Runs the monitor until it has printed rows, then ends it with a key.</summary>
        static string[] RunAndReadCsv(string workDir, string csvFolder)
        {
            using (Process p = ProgramRun.Start(Exe, workDir))
            {
                int rows = 0;
                // Only lines with a ':' are counted as rows, since each row starts with a clock
                // time.
                p.OutputDataReceived += (s, e) => { if (e.Data != null && e.Data.Contains(":")) Interlocked.Increment(ref rows); };
                p.BeginOutputReadLine();
                Assert.True(SpinWait.SpinUntil(() => rows >= 2, 30000));
                // An empty line on standard input is the key press that ends the monitor.
                p.StandardInput.WriteLine();
                Assert.True(p.WaitForExit(10000));
            }
            // The file is named by today's local date, looked up once the run has ended.
            string csv = Path.Combine(csvFolder, "res_" + DateTime.Now.ToString("yyyyMMdd") + ".csv");
            return File.ReadAllLines(csv);
        }

        [Fact]
        public void WritesHeaderAndTimedRowsUnderResLogs()
        {
            string dir = ProgramRun.NewFolder();
            string[] lines = RunAndReadCsv(dir, Path.Combine(dir, "ResLogs"));
            Assert.StartsWith("Time,CPU(%),Available(KB),CommitLimit(MB),CommittedBytes(MB),ISR(%),System(%),System(KB)", lines[0]);
            Assert.Contains(",TmResMonitor(%),TmResMonitor(KB)", lines[0]);
            Assert.EndsWith(",Disk(B)", lines[0]);
            Assert.True(lines.Length >= 2);
            Assert.All(lines.Skip(1), row => Assert.Matches(@"^\d\d:\d\d:\d\d\.\d\d\d,", row));
        }

        [Fact]
        public void ExtraProcessesAndTheHmiLogFolderAreUsed()
        {
            string root = ProgramRun.NewFolder();
            string dir = Path.Combine(root, "a", "b");
            Directory.CreateDirectory(dir);
            Directory.CreateDirectory(Path.Combine(root, "HMILOG"));
            // The blank line adds no column: the header lists sshd and cron side by side.
            File.WriteAllText(Path.Combine(dir, "TmResMonitor.txt"), "sshd\n\ncron\n");
            // With an HMILOG folder two levels above the working folder, the CSV goes under
            // HMILOG/Actioner and no ResLogs folder is made.
            string[] lines = RunAndReadCsv(dir, Path.Combine(root, "HMILOG", "Actioner"));
            Assert.Contains(",sshd(%),sshd(KB),cron(%),cron(KB),", lines[0]);
            Assert.False(Directory.Exists(Path.Combine(dir, "ResLogs")));
        }

        [Fact]
        public void AdapterDescriptionsMapToCounterInstanceNames()
        {
            MethodInfo convert = Assembly.LoadFrom(ProgramRun.RepoFile(Exe)).GetType("TmResMonitor.NetAdapterCounter").GetMethod("NetAdapterNameToInstanceName");
            // '(' and ')' become '[' and ']', and '#' and '/' become '_'.
            Assert.Equal("Intel[R] Wi-Fi 6 AX201 160MHz _2 802.11a_b_g_n_ac_ax",
                convert.Invoke(null, new object[] { "Intel(R) Wi-Fi 6 AX201 160MHz #2 802.11a/b/g/n/ac/ax" }));
        }

        [Fact]
        public void LoggerRotatesPastItsSizeAndHeadsEachFile()
        {
            Type type = Assembly.LoadFrom(ProgramRun.RepoFile(Exe)).GetType("TmResMonitor.ThreadLogger");
            string dir = ProgramRun.NewFolder();
            // The first row is longer than the 10 given here, so the next write starts a new file.
            object logger = Activator.CreateInstance(type, dir, "t_", 10, 1000000L);
            type.GetProperty("LogHeader").SetValue(logger, "H1,H2\n");
            type.GetProperty("LogWritePeriod").SetValue(logger, 0);
            type.GetMethod("log", new[] { typeof(string) }).Invoke(logger, new object[] { "first row over ten bytes\n" });
            string today = Path.Combine(dir, "t_" + DateTime.Now.ToString("yyyyMMdd") + ".log");
            // Read sharing the file as the logger does, so a read never makes its write or rename
            // fail; the file may be renamed before it is opened, and that read counts as "not yet".
            Func<string, bool> holds = text =>
            {
                try
                {
                    using (var reader = new StreamReader(new FileStream(today, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete)))
                        return reader.ReadToEnd().Contains(text);
                }
                catch (IOException) { return false; }
            };
            Assert.True(SpinWait.SpinUntil(() => holds("first"), 5000));
            Thread.Sleep(1100);
            type.GetMethod("log", new[] { typeof(string) }).Invoke(logger, new object[] { "second row\n" });
            Assert.True(SpinWait.SpinUntil(() => holds("second"), 5000));
            ((IDisposable)logger).Dispose();

            // The file with today's plain name has the shorter path, so files[0] is the current
            // file and files[1] the one rotated away. Each starts with the header.
            string[] files = Directory.GetFiles(dir).OrderBy(f => f.Length).ToArray();
            Assert.Equal(2, files.Length);
            Assert.Equal("H1,H2\nsecond row\n", File.ReadAllText(files[0]));
            Assert.Equal("H1,H2\nfirst row over ten bytes\n", File.ReadAllText(files[1]));
        }
    }
}
