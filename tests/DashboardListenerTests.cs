using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;

namespace Tests
{
    /// <summary>The listener as its users start it: a copy of its build folder, run under mono.</summary>
    public class DashboardListenerFixture : IDisposable
    {
        /// <summary>
        /// The listener runs from this copy, so the files it writes under Tools/TMDashborad never
        /// land in the repository.
        /// </summary>
        public readonly string Folder = ProgramRun.NewFolder();
        private readonly Process process;

        public DashboardListenerFixture()
        {
            string bin = ProgramRun.RepoFile("TMDashboardListener/bin/Debug");
            foreach (string file in Directory.GetFiles(bin, "*", SearchOption.AllDirectories))
            {
                // The +1 skips the separator after the bin path, which leaves a path relative to
                // bin.
                string target = Path.Combine(Folder, file.Substring(bin.Length + 1));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target);
            }
            process = ProgramRun.Start(Path.Combine(Folder, "TMDashboardListener.exe"), Folder);
            // Waits up to 100 × 100 ms, about 10 s, for the listener to accept on port 5433.
            for (int i = 0; i < 100; i++)
            {
                try { using (new TcpClient("127.0.0.1", 5433)) return; }
                catch (SocketException) { Thread.Sleep(100); }
            }
        }

        public void Dispose()
        {
            // One process is shared by every test in the class, so the tests see each other's
            // files.
            process.Kill();
        }
    }

    public class DashboardListenerTests : IClassFixture<DashboardListenerFixture>
    {
        private readonly string tools;

        public DashboardListenerTests(DashboardListenerFixture fixture)
        {
            tools = Path.Combine(fixture.Folder, "Tools/TMDashborad");
        }

        /// <summary>
        /// Frame layout: a 4-byte payload length in machine byte order, one type byte, then the
        /// payload. A 3-byte payload gives 8 bytes: 03 00 00 00, the type, p0 p1 p2. The length
        /// leaves out the 5-byte header.
        /// </summary>
        static byte[] Frame(byte type, byte[] payload)
        {
            byte[] frame = new byte[payload.Length + 5];
            BitConverter.GetBytes(payload.Length).CopyTo(frame, 0);
            frame[4] = type;
            payload.CopyTo(frame, 5);
            return frame;
        }

        static byte[] Text(string text)
        {
            return Frame(1, Encoding.UTF8.GetBytes(text));
        }

        /// <summary>
        /// Payload: a 4-byte byte count of the UTF-16 name, the name, then the UTF-8 content up to
        /// the frame's end. The name "a.txt" counts 10 bytes.
        /// </summary>
        static byte[] Upload(string name, string content)
        {
            byte[] n = Encoding.Unicode.GetBytes(name);
            byte[] c = Encoding.UTF8.GetBytes(content);
            byte[] payload = new byte[4 + n.Length + c.Length];
            BitConverter.GetBytes(n.Length).CopyTo(payload, 0);
            n.CopyTo(payload, 4);
            c.CopyTo(payload, 4 + n.Length);
            return Frame(0xfc, payload);
        }

        static void Send(params byte[][] sends)
        {
            using (TcpClient client = new TcpClient("127.0.0.1", 5433))
            {
                foreach (byte[] data in sends)
                {
                    client.GetStream().Write(data, 0, data.Length);
                    // The pause makes it likely that each write reaches the listener as a separate
                    // read, which the split-frame test depends on.
                    Thread.Sleep(300);
                }
            }
        }

        static bool WaitFor(Func<bool> condition)
        {
            return SpinWait.SpinUntil(condition, 5000);
        }

        [Fact]
        public void WriteAutoRunStoresANameOnce()
        {
            // The same name is sent twice. The XML-escaped entry must appear exactly once, so
            // splitting on it gives 2 parts.
            Send(Text("WriteAutoRUN,Pick & <Place>"), Text("WriteAutoRUN,Pick & <Place>"));
            Thread.Sleep(500);
            string config = File.ReadAllText(Path.Combine(tools, "DashboradConfig.xml"));
            Assert.Equal(2, config.Split(new[] { "<List>Pick &amp; &lt;Place&gt;</List>" }, StringSplitOptions.None).Length);
        }

        [Fact]
        public void RunDashboardIsForwardedToTheRmsServer()
        {
            // The listener forwards RUNDashborad frames to port 5438, and this test stands in for
            // that server there.
            TcpListener rms = new TcpListener(IPAddress.Loopback, 5438);
            rms.Start();
            try
            {
                Send(Text("RUNDashborad,flow1"));
                Assert.True(SpinWait.SpinUntil(rms.Pending, 5000));
                using (TcpClient forwarded = rms.AcceptTcpClient())
                {
                    byte[] buffer = new byte[64];
                    forwarded.GetStream().ReadTimeout = 5000;
                    int n = forwarded.GetStream().Read(buffer, 0, buffer.Length);
                    Assert.Equal(Text("RUNDashborad,flow1"), new ArraySegment<byte>(buffer, 0, n));
                    // The listener closes the forwarding connection once the frame is sent.
                    Assert.Equal(0, forwarded.GetStream().Read(buffer, 0, buffer.Length));
                }
            }
            finally
            {
                rms.Stop();
            }
        }

        [Fact]
        public void UploadStoresTheFileAndRefusesNamesOutsideTheFolder()
        {
            // A name that climbs out of the folder with ".." must not be written.
            Send(Upload("flows/a.txt", "content"), Upload("../outside.txt", "no"));
            Assert.True(WaitFor(() => File.Exists(Path.Combine(tools, "flows/a.txt"))));
            Assert.Equal("content", File.ReadAllText(Path.Combine(tools, "flows/a.txt")));
            Assert.False(File.Exists(Path.Combine(tools, "../outside.txt")));
        }

        [Fact]
        public void FramesSplitOrJoinedAcrossSendsAreEachHandled()
        {
            byte[] first = Upload("split.txt", "one");
            byte[] joined = Combine(Upload("joined1.txt", "two"), Upload("joined2.txt", "three"));
            // A cut after 7 bytes falls inside the name-length field (5 header bytes plus 2), so
            // the listener must keep partial data between reads. The last write carries two whole
            // frames at once.
            Send(Sub(first, 0, 7), Sub(first, 7, first.Length - 7), joined);
            Assert.True(WaitFor(() => File.Exists(Path.Combine(tools, "split.txt")) && File.Exists(Path.Combine(tools, "joined2.txt"))));
            Assert.Equal("one", File.ReadAllText(Path.Combine(tools, "split.txt")));
            Assert.Equal("two", File.ReadAllText(Path.Combine(tools, "joined1.txt")));
        }

        [Fact]
        public void UnknownFrameTypeIsLoggedAsAnError()
        {
            Send(Frame(0x42, new byte[] { 1, 2, 3 }));
            // The log file is named after today's local date.
            string log = Path.Combine(tools, "DashLOG/Container_" + DateTime.Now.ToString("yyyyMMdd") + ".log");
            Assert.True(WaitFor(() => File.Exists(log) && File.ReadAllText(log).Contains("RunError\t1\t\tMasterProcessRequest\tProgram_Case_Empty")));
        }

        static byte[] Sub(byte[] data, int start, int length)
        {
            byte[] part = new byte[length];
            Array.Copy(data, start, part, 0, length);
            return part;
        }

        static byte[] Combine(byte[] a, byte[] b)
        {
            byte[] both = new byte[a.Length + b.Length];
            a.CopyTo(both, 0);
            b.CopyTo(both, a.Length);
            return both;
        }
    }
}
