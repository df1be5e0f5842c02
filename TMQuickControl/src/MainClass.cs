/*
 * Sets the invariant culture, starts three background pipe threads from Communicate, then loops
 * forever, running the JoyStick or StickMove job chosen by the shared sControlMode string.
 */
using System;
using System.Globalization;
using System.Net.Sockets;
using System.Threading;

namespace TMQuickControl
{
    public class MainClass
    {
        /// <summary>
        /// Main reads this before each job, so a new value takes effect only after the running job
        /// returns; any other string makes the loop run no job.
        /// </summary>
        public static string sControlMode = "StickMove";

        static void Main()
        {
            // The robot's commands and replies, the pipe messages and the step texts use '.'
            // decimals whatever the machine's culture is.
            CultureInfo.DefaultThreadCurrentCulture = CultureInfo.InvariantCulture;
            // The main thread already exists, so it is set directly; the default above covers the
            // pipe threads created next.
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
            Thread PipeReadThread = new Thread(Communicate.CommAlive);
            Thread PipeWriteThread = new Thread(Communicate.CommShadowStaticRead);
            Thread PipeDynamicThread = new Thread(Communicate.CommShadowDynamicWrite);
            // Background threads don't keep the process alive; the endless loop below does.
            PipeReadThread.IsBackground = true;
            PipeWriteThread.IsBackground = true;
            PipeDynamicThread.IsBackground = true;
            PipeReadThread.Start();
            PipeWriteThread.Start();
            PipeDynamicThread.Start();

            while (true)
            {
                if (sControlMode == "JoyStick")
                {
                    Console.WriteLine("JoyStick");
                    Thread.Sleep(1000);
                    JoyStick.JoyStickJob();
                }
                else if (sControlMode == "StickMove")
                {
                    Console.WriteLine("StickMove");
                    // Format "N" under the invariant culture gives two decimals, so 0.5 prints as
                    // 0.50.
                    Console.WriteLine(StickMove.fStep_Trans.ToString("N") + "," +
                        StickMove.fStep_Trans_fast.ToString("N") + "," +
                        StickMove.fStep_Trans_display.ToString("N") + "," +
                        StickMove.fStep_Rot.ToString("N") + "," +
                        StickMove.fStep_Rot_fast.ToString("N") + "," +
                        StickMove.fStep_Rot_display.ToString("N"));
                    Console.WriteLine(StickMove.bLight_Enable.ToString());
                    Console.WriteLine(StickMove.bReference_Coordinate.ToString());
                    Thread.Sleep(1000);
                    StickMove.StickMoveJob();
                }
            }
        }
    }
}
