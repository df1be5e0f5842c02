using System;
using System.IO;

namespace TelsaLia
{
    /// <summary>
    /// While IsLogToFile is set (as it is at start), each call appends one time-stamped line,
    /// marked by its kind, to TelsaLia_yyyyMMdd.log in the working folder: LOG program messages and
    /// errors, CON console commands, TCP network commands, INP other commands, ACK replies.
    /// </summary>
    public static class Logger
    {
        private static readonly object lockObj = new object();

        public static bool IsLogToFile { get; set; } = true;

        public static void log(string msg) { Write("LOG", msg); }

        public static void con(string msg) { Write("CON", msg); }

        public static void tcp(string msg) { Write("TCP", msg); }

        public static void inp(string msg) { Write("INP", msg); }

        public static void ack(string msg) { Write("ACK", msg); }

        private static void Write(string kind, string msg)
        {
            if (!IsLogToFile) return;
            DateTime now = DateTime.Now;
            lock (lockObj)
            {
                File.AppendAllText("TelsaLia_" + now.ToString("yyyyMMdd") + ".log",
                    now.ToString("HH:mm:ss.fff") + " " + kind + " " + msg + Environment.NewLine);
            }
        }
    }
}
