using System;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;

namespace Tests
{
    /// <summary>
    /// TelsaLia as the README starts it: in a terminal (script gives it one), with the serial
    /// stand-in: socat links a pty as ./com1 (its device side here is a TCP port) and the shim
    /// answers the modem-line ioctls.
    /// </summary>
    public class TelsaLiaFixture : IDisposable
    {
        public const int Port = 15731, DevicePort = 15732;
        public readonly string Folder = ProgramRun.NewFolder();
        private readonly Process serial, program;
        public readonly TcpClient Device;

        public TelsaLiaFixture()
        {
            // socat makes the pty link com1 in the test folder and listens for the device side on
            // loopback only. reuseaddr lets a later run bind the same port at once.
            serial = Process.Start(new ProcessStartInfo("socat", "pty,raw,echo=0,link=com1 tcp-listen:" + DevicePort + ",bind=127.0.0.1,reuseaddr")
                { WorkingDirectory = Folder, UseShellExecute = false });
            program = Start(Folder, "port " + Port + " log");
            // Connect retries because socat may not be listening yet.
            Device = Connect(DevicePort);
        }

        public static Process Start(string folder, string args)
        {
            // script runs the program in a pseudo-terminal and flushes after each write (-f). Its
            // copy of the session goes to /dev/null.
            var psi = new ProcessStartInfo("script", "-qfc \"mono " + ProgramRun.RepoFile("TelsaLia/bin/Debug/TelsaLia.exe") + " " + args + "\" /dev/null")
            {
                WorkingDirectory = folder,
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardInput = true,
            };
            // MONO_IOMAP=all makes Mono match file paths without regard to case or slash style.
            psi.EnvironmentVariables["MONO_IOMAP"] = "all";
            psi.EnvironmentVariables["LD_PRELOAD"] = ProgramRun.RepoFile("TelsaLia/bin/Debug/libserialshim.so");
            Process p = Process.Start(psi);
            p.OutputDataReceived += (s, e) => { };
            p.BeginOutputReadLine();
            return p;
        }

        public static TcpClient Connect(int port)
        {
            // A refused connection is retried 100 times, 100 ms apart (about 10 s), before the
            // SocketException is passed on.
            for (int i = 0; ; i++)
            {
                try { return new TcpClient("127.0.0.1", port); }
                catch (SocketException) when (i < 100) { Thread.Sleep(100); }
            }
        }

        public static string Read(TcpClient client, int waitMs = 1000)
        {
            // There is no reply framing: whatever arrived within the wait is the reply, and later
            // bytes are read by the next call. A wait of 0 returns only bytes already buffered.
            Thread.Sleep(waitMs);
            var sb = new StringBuilder();
            byte[] buffer = new byte[1024];
            while (client.Available > 0)
            {
                int n = client.GetStream().Read(buffer, 0, buffer.Length);
                sb.Append(Encoding.UTF8.GetString(buffer, 0, n));
            }
            return sb.ToString();
        }

        public static void Write(TcpClient client, string text)
        {
            byte[] data = Encoding.UTF8.GetBytes(text);
            client.GetStream().Write(data, 0, data.Length);
        }

        public void Dispose()
        {
            program.Kill();
            serial.Kill();
        }
    }

    public class TelsaLiaTests : IClassFixture<TelsaLiaFixture>, IDisposable
    {
        private readonly TelsaLiaFixture fx;
        private readonly TcpClient client;

        public TelsaLiaTests(TelsaLiaFixture fixture)
        {
            fx = fixture;
            client = TelsaLiaFixture.Connect(TelsaLiaFixture.Port);
            // Each test starts with port 1 set to 9600 8N1 and open. The device side is drained
            // and the receive buffer cleared, so no bytes carry over from earlier tests.
            Command("ComSet=1 9600 n 8 1");
            Command("ComOpen=1");
            TelsaLiaFixture.Read(fx.Device, 200);
            Command("ComClearBuffer=1");
        }

        public void Dispose()
        {
            client.Close();
        }

        string Command(string line)
        {
            TelsaLiaFixture.Write(client, line + "\r\n");
            return TelsaLiaFixture.Read(client, 400);
        }

        void FromDevice(string text)
        {
            TelsaLiaFixture.Write(fx.Device, text);
            Thread.Sleep(300);
        }

        [Fact]
        public void InitCommandAnswersOk()
        {
            Assert.Equal("OK", Command("InitCommand"));
        }

        [Fact]
        public void WritesReachTheDevice()
        {
            Command("ComWrite=1 hello world=");
            Assert.Equal("hello world=", TelsaLiaFixture.Read(fx.Device));
            Command("ComWriteHex=1 48690D0A");
            Assert.Equal("Hi\r\n", TelsaLiaFixture.Read(fx.Device));
            // With an odd number of digits the last one is dropped: "48690" sends only "Hi".
            Command("ComWriteHex=1 48690");
            Assert.Equal("Hi", TelsaLiaFixture.Read(fx.Device));
        }

        [Fact]
        public void ReceivedBytesAreCheckedReadAndCleared()
        {
            FromDevice("#>value");
            // "#>value" is 7 bytes, so "eq 7" holds and "gt 7" does not.
            Assert.Equal("y", Command("ComCheckBuffer=1 eq 7"));
            Assert.Equal("n", Command("ComCheckBuffer=1 gt 7"));
            Assert.Equal("value", Command("ComReadAfter=1 #>"));
            // The bytes before the marker, "ok ", are dropped.
            FromDevice("ok #>next");
            Assert.Equal("next", Command("ComReadAfter=1 #>"));
            FromDevice("0123456789");
            // From ten buffered bytes "0123456789" this returns "345".
            Assert.Equal("345", Command("ComReadPos=1 10 3 3"));
            FromDevice("plain");
            Assert.Equal("plain", Command("ComRead=1"));
            FromDevice("stale");
            Command("ComClearBuffer=1");
            Assert.Equal("y", Command("ComCheckBuffer=1 eq 0"));
        }

        [Fact]
        public void ClosedPortIsNotReady()
        {
            Command("ComClose=1");
            FromDevice("after close");
            // A closed port answers with nothing, and the attempt is logged as not ready.
            Assert.Equal("", Command("ComRead=1"));
            Assert.Equal("OK", Command("InitCommand"));
            Assert.Contains("LOG Serial Port is not ready", File.ReadAllText(LogFile()));
        }

        [Fact]
        public void BadCommandsSendNothingAndAreLogged()
        {
            // Four settings instead of five are refused. None of these lines may send anything to
            // the device.
            Assert.Equal("", Command("ComSet=1 9600 n 8"));
            Assert.Equal("", Command("ComSet=1 fast n 8 1"));
            Assert.Equal("", Command("ComSet=1 9600 x 8 1"));
            Assert.Equal("", Command("ComJump=1"));
            Assert.Equal("", TelsaLiaFixture.Read(fx.Device, 0));
            string log = File.ReadAllText(LogFile());
            Assert.Contains("LOG Program start with parameters:port " + TelsaLiaFixture.Port + " log", log);
            Assert.Contains("LOG Invalid parameter:1 9600 n 8", log);
            Assert.Contains("LOG Invalid baudrate:fast", log);
            Assert.Contains("LOG Invalid ParityCheck:x", log);
            Assert.Contains("LOG Unknown command:ComJump=1", log);
        }

        [Fact]
        public void PortComesFromTheShadowFileWhenNoneIsGiven()
        {
            string folder = ProgramRun.NewFolder();
            File.WriteAllText(Path.Combine(folder, "shadow.txt"), "Port = 15733\n");
            // With no port given, the port is taken from shadow.txt in the working folder.
            Process p = TelsaLiaFixture.Start(folder, "");
            try
            {
                using (TcpClient other = TelsaLiaFixture.Connect(15733))
                {
                    TelsaLiaFixture.Write(other, "InitCommand\r\n");
                    Assert.Equal("OK", TelsaLiaFixture.Read(other));
                }
            }
            finally
            {
                p.Kill();
            }
        }

        string LogFile()
        {
            return Path.Combine(fx.Folder, "TelsaLia_" + DateTime.Now.ToString("yyyyMMdd") + ".log");
        }
    }
}
