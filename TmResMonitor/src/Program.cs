using System;
using System.Threading;

namespace TmResMonitor
{
    class Program
    {
        /// <summary>
        /// Samples until a key or Ctrl+C, then disposes the monitor so the last rows are written.
        /// </summary>
        static void Main()
        {
            ManualResetEvent stop = new ManualResetEvent(false);
            Console.CancelKeyPress += (sender, e) => { e.Cancel = true; stop.Set(); };
            ResMonitor.Instance.Initialize(null);
            new Thread(() => { Console.Read(); stop.Set(); }) { IsBackground = true }.Start();
            stop.WaitOne();
            ResMonitor.Instance.Dispose();
        }
    }
}
