/*
 * Runs each cifXDriver call once in a fixed order, enabling the channel before the I/O write and
 * read and disabling it last, and prints every result.
 */
using System;
using TelleVan;

namespace TelleVanExample
{
    /// <summary>Runs each job of cifXDriver once and prints its result.</summary>
    class Program
    {
        static void Main()
        {
            cifXDriver driver = new cifXDriver();
            // One errMsg is passed by ref to every call that takes it, so each printed message is
            // whatever the text holds after that call.
            string errMsg = string.Empty;

            Console.WriteLine("GetActiveBoardAndChannelInfo: " + driver.GetActiveBoardAndChannelInfo());
            Console.WriteLine("IsDeviceDriverOK: " + driver.IsDeviceDriverOK());
            Console.WriteLine("Enable: " + driver.Enable(ref errMsg) + " " + errMsg);

            byte[] output = { 1, 2, 3, 4 };
            Console.WriteLine("WriteChannelIOData: " + driver.WriteChannelIOData(output, ref errMsg) + " " + errMsg);
            byte[] input = new byte[4];
            // input is printed as dash-separated hex, so the four bytes 1, 2, 3, 4 show as
            // "01-02-03-04".
            Console.WriteLine("ReadChannelIOData: " + driver.ReadChannelIOData(ref input, ref errMsg) + " " + BitConverter.ToString(input) + " " + errMsg);

            Console.WriteLine("IsChannelOK: " + driver.IsChannelOK());
            Console.WriteLine("IsChannelCommunicationOK: " + driver.IsChannelCommunicationOK());
            Console.WriteLine("CopyCIFXFiles: " + driver.CopyCIFXFiles(driver.GetProtocolType(), ref errMsg) + " " + errMsg);
            Console.WriteLine("Disable: " + driver.Disable(ref errMsg) + " " + errMsg);
        }
    }
}
