using System;
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;
using TelleVan;
using Xunit;

namespace Tests
{
    /// <summary>cifXDriver on the simulated card, which is set up from the environment at driver open.</summary>
    public class CifXDriverTests : IDisposable
    {
        /// <summary>
        /// While this entry exists, IsDeviceDriverOK finds the setup driver installed. The finally
        /// block always removes it again.
        /// </summary>
        const string UninstallKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\cifXTest";
        private readonly cifXDriver driver = new cifXDriver();
        private string errMsg = string.Empty;

        public CifXDriverTests()
        {
            // Each test gets a fresh folder because CopyCIFXFiles works with relative paths. The
            // variables are cleared because they belong to the whole process and the simulated
            // card reads them when the driver opens.
            Environment.CurrentDirectory = ProgramRun.NewFolder();
            foreach (string name in new[] { "CIFX_FIRMWARE", "CIFX_CHANNEL_ERROR", "CIFX_BUS", "CIFX_DEVICE" })
            {
                Environment.SetEnvironmentVariable(name, null);
            }
        }

        public void Dispose()
        {
            // xUnit builds a new instance for every test, so each test closes its own driver.
            driver.Dispose();
        }

        [Fact]
        public void EnableThenDisablePass()
        {
            Assert.Equal(CIFXDriverStatus.Pass, driver.Enable(ref errMsg));
            Assert.True(driver.IsActive());
            Assert.Equal(CIFXDriverStatus.Pass, driver.Disable(ref errMsg));
            Assert.False(driver.IsActive());
        }

        [Fact]
        public void EnableRefusesAChannelOfAnotherProtocol()
        {
            // A slave firmware is not the protocol this driver drives, so Enable fails and the
            // driver stays inactive.
            Environment.SetEnvironmentVariable("CIFX_FIRMWARE", cifXDriver.sETHERCAT_SLAVE);
            Assert.Equal(CIFXDriverStatus.FailWrongDriver, driver.Enable(ref errMsg));
            Assert.False(driver.IsActive());
        }

        [Fact]
        public void WrittenIODataIsReadBackThroughTheCard()
        {
            driver.Enable(ref errMsg);
            Assert.True(driver.WriteChannelIOData(new byte[] { 9, 8, 7 }, ref errMsg));
            byte[] input = new byte[3];
            Assert.True(driver.ReadChannelIOData(ref input, ref errMsg));
            Assert.Equal(new byte[] { 9, 8, 7 }, input);
            // A read of 1000 bytes is refused, while the 3-byte read of the same channel succeeds.
            byte[] tooLarge = new byte[1000];
            Assert.False(driver.ReadChannelIOData(ref tooLarge, ref errMsg));
        }

        [Fact]
        public void ChannelChecksFollowTheCardState()
        {
            driver.Enable(ref errMsg);
            Assert.True(driver.IsChannelOK());
            Assert.True(driver.IsChannelCommunicationOK());
            // The driver is closed before the variables change because the card only reads them
            // when it opens.
            driver.Disable(ref errMsg);

            // A channel error and a bus that is off still let Enable pass. Both channel checks and
            // any write fail afterwards.
            Environment.SetEnvironmentVariable("CIFX_CHANNEL_ERROR", "5124");
            Environment.SetEnvironmentVariable("CIFX_BUS", "off");
            Assert.Equal(CIFXDriverStatus.Pass, driver.Enable(ref errMsg));
            Assert.False(driver.IsChannelOK());
            Assert.False(driver.IsChannelCommunicationOK());
            Assert.False(driver.WriteChannelIOData(new byte[] { 1 }, ref errMsg));
        }

        [Fact]
        public void ActiveBoardAndChannelAreFound()
        {
            // Called without Enable. The second call already sees the firmware set after the first
            // one, so the card is set up again on each call.
            Assert.True(driver.GetActiveBoardAndChannelInfo());
            Environment.SetEnvironmentVariable("CIFX_FIRMWARE", "Modbus TCP");
            Assert.False(driver.GetActiveBoardAndChannelInfo());
        }

        [Fact]
        public void DeviceDriverCheckReportsEachMissingPart()
        {
            // Expected outcomes: registry entry and device give Pass; entry without device gives
            // FailNoDevice; neither gives FailNoDeviceAndNoDriver; device without entry gives
            // FailNoSetupDriver.
            try
            {
                using (RegistryKey key = Registry.LocalMachine.CreateSubKey(UninstallKey))
                {
                    key.SetValue("DisplayName", "cifX Device Driver");
                }
                Assert.Equal(CIFXDriverStatus.Pass, driver.IsDeviceDriverOK());
                Environment.SetEnvironmentVariable("CIFX_DEVICE", "absent");
                Assert.Equal(CIFXDriverStatus.FailNoDevice, driver.IsDeviceDriverOK());
            }
            finally
            {
                // With false, deleting a key that is already gone throws nothing.
                Registry.LocalMachine.DeleteSubKeyTree(UninstallKey, false);
            }
            Assert.Equal(CIFXDriverStatus.FailNoDeviceAndNoDriver, driver.IsDeviceDriverOK());
            Environment.SetEnvironmentVariable("CIFX_DEVICE", null);
            Assert.Equal(CIFXDriverStatus.FailNoSetupDriver, driver.IsDeviceDriverOK());
        }

        [Fact]
        public void CopyCIFXFilesCopiesTheProtocolFilesIntoTheDriverFolder()
        {
            driver.Enable(ref errMsg);
            // Fails while neither the driver folder nor the protocol folder exists.
            Assert.False(driver.CopyCIFXFiles(2, ref errMsg));

            // Directory.Exists sees the literal folder name, the copies go to its folder form.
            File.WriteAllText("folders.sh", "mkdir 'D:\\cifX Device Driver\\1250100_20345\\Channel0\\'\n" +
                "mkdir -p 'D:/cifX Device Driver/1250100_20345/Channel0' Tools/cifX/EtherNetIP\n");
            // The single quotes keep the backslashes, so the first mkdir creates a folder whose
            // name contains them.
            using (Process p = Process.Start(new ProcessStartInfo("sh", "folders.sh") { UseShellExecute = false })) p.WaitForExit();
            File.WriteAllText("Tools/cifX/EtherNetIP/Firmware.nxf", "eip firmware");
            // Channel kind 2 takes its files from Tools/cifX/EtherNetIP.
            Assert.True(driver.CopyCIFXFiles(2, ref errMsg), errMsg);
            Assert.Equal("eip firmware", File.ReadAllText("D:/cifX Device Driver/1250100_20345/Channel0/Firmware.nxf"));
        }
    }
}
