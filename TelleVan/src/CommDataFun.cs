using System;
using System.IO;

namespace TelleVan
{
    public static class CommDataFun
    {
        private static readonly object lockObj = new object();

        /// <summary>Appends "time [tag] message" to CommData.log in the working folder, and to the console when asked.</summary>
        public static void writelog(string tag, string message, bool showConsole)
        {
            string line = DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss.fff") + " [" + tag + "] " + message;
            lock (lockObj)
            {
                File.AppendAllText("CommData.log", line + Environment.NewLine);
            }
            if (showConsole)
            {
                Console.WriteLine(line);
            }
        }
    }
}
