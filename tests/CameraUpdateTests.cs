using System.Diagnostics;
using System.IO;
using Xunit;

namespace Tests
{
    public class CameraUpdateTests
    {
        const string Exe = "CameraUpdate/bin/Debug/CameraUpdate.exe";
        /// <summary>
        /// The GS054 image the program is expected to pick for library version 1.0.77.0. The test
        /// only writes this file, and the "SocFile" line in the output shows it was chosen.
        /// </summary>
        const string Gs054Latest = "header-ZGC054B-ZGC054B-1.0.11.0-0x437c8169.pck";

        /// <summary>
        /// The vision library named by legacyPath: the literal name is what File.Exists sees, and
        /// its folder form under "d:" is what FileVersionInfo opens under MONO_IOMAP.
        /// </summary>
        static string Folder(string cameras, string libraryVersion)
        {
            string dir = ProgramRun.NewFolder();
            // A null camera list writes no cameras.txt. An empty string still writes an empty
            // file, which the "No TRI Camera!" case uses.
            if (cameras != null) File.WriteAllText(Path.Combine(dir, "cameras.txt"), cameras);
            // With a null version no device64.dll is built, which leads to the "No TRI Camera dll
            // in vision path!" branch.
            if (libraryVersion != null)
            {
                File.WriteAllText(Path.Combine(dir, "version.cs"),
                    "[assembly: System.Reflection.AssemblyFileVersion(\"" + libraryVersion + "\")]");
                File.WriteAllText(Path.Combine(dir, "library.sh"),
                    "mkdir -p 'd:/Evdania Robot/TM flow/Vision'\n" +
                    "mcs -target:library -out:'d:/Evdania Robot/TM flow/Vision/device64.dll' version.cs\n" +
                    "cp 'd:/Evdania Robot/TM flow/Vision/device64.dll' 'd:\\\\Evdania Robot\\\\TM flow\\\\Vision\\\\device64.dll'\n");
                var psi = new ProcessStartInfo("sh", "library.sh") { WorkingDirectory = dir, UseShellExecute = false };
                // Waits for the build so the library exists before the program under test starts.
                using (Process p = Process.Start(psi)) p.WaitForExit();
            }
            return dir;
        }

        [Fact]
        public void WithoutVisionLibraryReportsOk()
        {
            string dir = Folder("USB_{a8f8} 2000059 GS054 0x10", null);
            string output = ProgramRun.Run(Exe, dir);
            Assert.Contains("No TRI Camera dll in vision path!", output);
            // The run reports OK even when there is nothing to flash.
            Assert.Equal("OK", File.ReadAllText(Path.Combine(dir, "RESULT.TXT")));
        }

        [Fact]
        public void FlashesTheFirmwareForTheLibraryBuildAndChecksItAfterReboot()
        {
            string dir = Folder("USB_{a8f8} 2000059 GS054 0x10", "1.0.77.0");
            File.WriteAllText(Path.Combine(dir, Gs054Latest), "firmware image");
            string output = ProgramRun.Run(Exe, dir);
            Assert.Contains("SocFile : " + Gs054Latest, output);
            Assert.Contains("#2000059 UpdateFW status: Pass", output);
            Assert.Contains("get checksum status: API_OK", output);
            Assert.Equal("OK", File.ReadAllText(Path.Combine(dir, "RESULT.TXT")));
            Assert.Contains("Login OK!", File.ReadAllText(Path.Combine(dir, "LOGX.txt")));
        }

        [Fact]
        public void MissingFirmwareFileFailsTheUpdate()
        {
            string dir = Folder("USB_{a8f8} 2000059 GS053 0x10", "1.0.77.0");
            string output = ProgramRun.Run(Exe, dir);
            // The GS053 image name is printed, but no such file is written, so the update reports
            // FileNotFound while RESULT.TXT still says OK.
            Assert.Contains("header-ZGC053B-ZGC053B-1.0.20.0-0x43964325.pck", output);
            Assert.Contains("UpdateFW status: FileNotFound", output);
            Assert.Equal("OK", File.ReadAllText(Path.Combine(dir, "RESULT.TXT")));
        }

        /// <summary>
        /// Each case stops before flashing: no camera, a model other than 054 or 053, or a library
        /// version with no matching firmware. Every case must still leave OK in RESULT.TXT.
        /// </summary>
        [Theory]
        [InlineData("", "1.0.77.0", "No TRI Camera!")]
        [InlineData("USB_{a8f8} 2000059 GS050 0x10", "1.0.77.0", "Not 054 or 053!")]
        [InlineData("USB_{a8f8} 2000059 GS054 0x10", "1.0.50.0", "Not find match dll version!")]
        public void BranchesThatFlashNothingStillReportOk(string cameras, string version, string message)
        {
            string dir = Folder(cameras, version);
            Assert.Contains(message, ProgramRun.Run(Exe, dir));
            Assert.Equal("OK", File.ReadAllText(Path.Combine(dir, "RESULT.TXT")));
        }
    }
}
