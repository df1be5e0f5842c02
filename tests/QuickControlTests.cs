using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using TMQuickControl;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The robot controller stand-in and TMQuickControl, started as the README says, the service in
    /// a culture whose decimal separator is a comma.
    /// </summary>
    public class QuickControlFixture : IDisposable
    {
        public readonly string Folder = ProgramRun.NewFolder();
        private readonly Process robot;
        private readonly Process control;
        private readonly List<string> commands = new List<string>();

        public QuickControlFixture()
        {
            robot = ProgramRun.Start("stubs/RobotController/bin/Debug/RobotController.exe", Folder);
            // The event fires on a reader thread, so the list is locked, and its last call passes
            // null Data, which every reader of the list skips.
            robot.OutputDataReceived += (s, e) => { lock (commands) commands.Add(e.Data); };
            robot.BeginOutputReadLine();
            Assert.True(SpinWait.SpinUntil(() => Received(l => l.StartsWith("listening")), 10000));
            control = ProgramRun.Start("TMQuickControl/bin/Debug/TMQuickControl.exe", Folder, "de_DE.UTF-8");
            // The empty handler still drains the redirected output, so the service never blocks on
            // a full pipe.
            control.OutputDataReceived += (s, e) => { };
            control.BeginOutputReadLine();
        }

        /// <summary>Types a line on the stand-in's console and waits until it has taken it.</summary>
        public void Type(string line)
        {
            // Only lines after this count is taken count, so a "state [" line from an earlier Type
            // cannot end the wait.
            int seen;
            lock (commands) seen = commands.Count;
            robot.StandardInput.WriteLine(line);
            Assert.True(SpinWait.SpinUntil(() => { lock (commands) return commands.Skip(seen).Any(l => l != null && l.StartsWith("state [")); }, 10000));
        }

        public void Clear()
        {
            lock (commands) commands.Clear();
        }

        public bool Received(Func<string, bool> match)
        {
            lock (commands) return commands.Any(l => l != null && match(l));
        }

        public bool WaitFor(Func<string, bool> match, int timeoutMs = 10000)
        {
            return SpinWait.SpinUntil(() => Received(match), timeoutMs);
        }

        /// <summary>
        /// One request on a pipe: [2-byte big-endian length][UTF-16 text], as the UI sends. A
        /// client that connects while the previous server instance closes is reset: it sends again.
        /// </summary>
        public static string Request(string pipe, string text, bool answer)
        {
            for (int attempt = 1; ; attempt++)
            {
                try
                {
                    using (var client = new NamedPipeClientStream(".", pipe, PipeDirection.InOut))
                    {
                        client.Connect(10000);
                        byte[] b = Encoding.Unicode.GetBytes(text);
                        // The length counts bytes, not characters, high byte first: "13:True" is 7
                        // characters, 14 bytes, sent as {0, 14}. Texts over 65535 bytes do not fit
                        // in two bytes.
                        client.Write(new[] { (byte)(b.Length / 256), (byte)(b.Length & 255) }, 0, 2);
                        client.Write(b, 0, b.Length);
                        client.Flush();
                        string reply = answer ? ReadString(client) : null;
                        // This returns only after the server has closed its end, so the next
                        // request meets a new server instance.
                        while (client.ReadByte() != -1) { }
                        return reply;
                    }
                }
                catch (IOException) when (attempt < 5)
                {
                }
            }
        }

        public static string ReadString(PipeStream pipe)
        {
            int len = pipe.ReadByte() * 256;
            len += pipe.ReadByte();
            byte[] data = new byte[len];
            int got = 0;
            while (got < len) got += pipe.Read(data, got, len - got);
            return Encoding.Unicode.GetString(data);
        }

        public void Dispose()
        {
            control.Kill();
            robot.Kill();
        }
    }

    public class QuickControlTests : IClassFixture<QuickControlFixture>
    {
        private readonly QuickControlFixture qc;

        public QuickControlTests(QuickControlFixture fixture)
        {
            qc = fixture;
            File.Delete(Path.Combine(qc.Folder, "joystick.txt"));
            QuickControlFixture.Request("pipeStatic1", "11:StickMove", false);
            // These values use a dot although the service runs in a comma culture.
            QuickControlFixture.Request("pipeStatic1", "12:0.1,1,1,0.1,1,1", false);
            QuickControlFixture.Request("pipeStatic1", "13:True", false);
            QuickControlFixture.Request("pipeStatic1", "14:Tool", false);
            qc.Type("0 0 0 0 0 0");
            qc.Type("0 0");
        }

        static string Ask(string text)
        {
            return QuickControlFixture.Request("pipeStatic1", text, true);
        }

        [Fact]
        public void StaticPipeAnswersAndChangesTheSettings()
        {
            Assert.Equal("StickMove", Ask("1:"));
            // The answer uses a dot and at least one decimal whatever the service's culture.
            Assert.Equal("0.1,1.0,1.0,0.1,1.0,1.0", Ask("2:"));
            Assert.Equal("True", Ask("3:"));
            Assert.Equal("Tool", Ask("4:"));
            Assert.Equal("1", Ask("5:"));
            QuickControlFixture.Request("pipeStatic1", "12:0.2,2,3,0.4,5,6", false);
            QuickControlFixture.Request("pipeStatic1", "13:False", false);
            QuickControlFixture.Request("pipeStatic1", "14:Base", false);
            Assert.Equal("0.2,2.0,3.0,0.4,5.0,6.0", Ask("2:"));
            Assert.Equal("False", Ask("3:"));
            Assert.Equal("Base", Ask("4:"));
        }

        [Fact]
        public void DynamicPipeStreamsTheRobotPoseWithThreeDecimals()
        {
            qc.Type("1234.5 -20 300.25 180 0 -90.125");
            Assert.True(qc.WaitFor(l => l.StartsWith("2054")));
            Thread.Sleep(500);
            using (var client = new NamedPipeClientStream(".", "pipeDynamic", PipeDirection.InOut))
            {
                client.Connect(10000);
                // Three decimals and a dot separator, padded with zeros: 1234.5 becomes
                // "1234.500".
                Assert.Equal("1234.500,-20.000,300.250,180.000,0.000,-90.125", QuickControlFixture.ReadString(client));
            }
        }

        [Fact]
        public void StickMoveLocksWithFreeBotHeldAndStepsWhenReleased()
        {
            qc.Clear();
            qc.Type("8 1");
            Assert.True(qc.WaitFor(l => l == "1536 [\"false\",\"true\",\"true\",\"true\",\"false\",\"false\",\"false\"]"));
            qc.Type("0 0");
            Thread.Sleep(1000);
            qc.Type("8 0");
            Assert.True(qc.WaitFor(l => l.StartsWith("1541")));
            qc.Type("0 0");
            // Received looks at every line since Clear, so these two may have come at any point
            // before this one.
            Assert.True(qc.Received(l => l.StartsWith("1540")));
            Assert.True(qc.Received(l => l == "1538 [\"0.15\",\"0.1\",\"0\",\"0\",\"0\",\"0\",\"0\"]"));
        }

        [Fact]
        public void JoyStickModeMovesWhenTheStickIsDeflected()
        {
            File.WriteAllText(Path.Combine(qc.Folder, "joystick.txt"), "0 32767 0");
            qc.Clear();
            QuickControlFixture.Request("pipeStatic1", "11:JoyStick", false);
            Assert.Equal("JoyStick", Ask("1:"));
            // The second value must be negative for this file's stick deflection.
            Assert.True(qc.WaitFor(l => Regex.IsMatch(l, "^1537 \\[\"0\\.01\",\"-[0-9.]+\",\"0\",")));
            File.Delete(Path.Combine(qc.Folder, "joystick.txt"));
        }

        [Fact]
        public void JoystickLostDuringAContinuousRotaryJogDoesNotHangTheService()
        {
            // Buttons 1 and 2 held: continuous jog of the rotary axes, X stick fully left.
            File.WriteAllText(Path.Combine(qc.Folder, "joystick.txt"), "0 32767 3");
            qc.Clear();
            QuickControlFixture.Request("pipeStatic1", "11:JoyStick", false);
            Assert.True(qc.WaitFor(l => l.StartsWith("1538 [\"0.01\",\"0\",\"0\",\"0\",\"-179\"")));
            Assert.True(qc.WaitFor(l => l.StartsWith("1540")));
            File.Delete(Path.Combine(qc.Folder, "joystick.txt"));
            QuickControlFixture.Request("pipeStatic1", "11:StickMove", false);
            Thread.Sleep(1500);
            // Only lines from after the joystick was lost count, so a new "2064" line shows the
            // service is still running.
            qc.Clear();
            Assert.True(qc.WaitFor(l => l.StartsWith("2064")));
        }

        [Fact]
        public void JoyStickModeWithoutAJoystickTellsTheUi()
        {
            using (var alive = new NamedPipeClientStream(".", "alivepipe", PipeDirection.InOut))
            {
                // The alive pipe stays connected for the whole wait.
                alive.Connect(10000);
                QuickControlFixture.Request("pipeStatic1", "11:JoyStick", false);
                string notice = null;
                Assert.True(SpinWait.SpinUntil(() =>
                {
                    using (var client = new NamedPipeClientStream(".", "pipeStatic2", PipeDirection.InOut))
                    {
                        // Each try waits 100 ms for a connection. Notices other than "3:False" are
                        // read and passed over until the 10 s limit.
                        try { client.Connect(100); } catch (TimeoutException) { return false; }
                        notice = QuickControlFixture.ReadString(client);
                        return notice == "3:False";
                    }
                }, 10000));
            }
        }

        [Fact]
        public void MatrixTransformOfAKnownPose()
        {
            MatrixCS H = MatrixCS.ConvertTSFtoH(new double[] { 10, 20, 30, 0, 0, 90 });
            // With a 90° turn about z, cos = 0 and sin = 1, so the rotation block is [0,-1;1,0]
            // and the translation column is (10, 20, 30).
            double[,] expected = { { 0, -1, 0, 10 }, { 1, 0, 0, 20 }, { 0, 0, 1, 30 }, { 0, 0, 0, 1 } };
            for (int i = 0; i < 4; i++)
                for (int j = 0; j < 4; j++)
                    Assert.Equal(expected[i, j], H.getElement(i, j), 9);
            // The Euler angles go through composeR_fXYZAng and back through getXYZAng_fR.
            double a = 0, b = 0, c = 0;
            new Quaternion(30, 20, 10).toEuler(ref a, ref b, ref c);
            Assert.Equal(new[] { 30.0, 20.0, 10.0 }, new[] { a, b, c }.Select(v => Math.Round(v, 9)));
        }

        [Fact]
        public void SlerpBetweenEqualOrientationsGivesThatOrientation()
        {
            // Its dot product with itself rounds to just above 1.
            Quaternion q = new Quaternion(0, 84, 10);
            Quaternion same = new Quaternion(q);
            Assert.True(q.slerp(ref same, 0.5, 1e-6).isApprox(q));
        }

        [Fact]
        public void MatrixProductsTransposeAndDimensionRules()
        {
            MatrixCS A = new MatrixCS(new double[,] { { 1, 2, 3 }, { 4, 5, 6 } });
            // ~ transposes, so a 2×3 matrix times its 3×2 transpose is 2×2: 1·1+2·2+3·3 = 14,
            // 1·4+2·5+3·6 = 32, 4·4+5·5+6·6 = 77.
            MatrixCS P = A * (~A);
            Assert.Equal(new double[,] { { 14, 32 }, { 32, 77 } }, P.getContent());
            MatrixCS x = new MatrixCS(new double[,] { { 1 }, { 0 }, { 0 } });
            MatrixCS y = new MatrixCS(new double[,] { { 0 }, { 1 }, { 0 } });
            // On two 3×1 columns, * gives the cross product (x × y = z) and ^ gives the dot
            // product (0).
            Assert.Equal(new double[,] { { 0 }, { 0 }, { 1 } }, (x * y).getContent());
            Assert.Equal(0, x ^ y);
            Assert.Equal(new double[,] { { 2 }, { 1 }, { 0 } }, (2 * x + y).getContent());
            // A 2×3 matrix times a 2×3 matrix, and the sum of two different shapes, are refused. A
            // matrix of 2s on the diagonal has determinant 8, so it is not a rotation and is
            // refused too.
            Assert.Throws<MatrixCsException>(() => A * A);
            Assert.Throws<MatrixCsException>(() => A + x);
            Assert.Throws<MatrixCsException>(() => new Quaternion(new double[,] { { 2, 0, 0 }, { 0, 2, 0 }, { 0, 0, 2 } }));
        }
    }
}
