/*
 * Appends tab-separated log rows to a per-day file under a lock, and builds the 12-byte keep-alive
 * block for Socket.IOControl. The enums supply the names written into log rows, and the remaining
 * classes have no members.
 */
using System;
using System.IO;

namespace CommonLib
{
    public enum LogTitle { Program }

    public enum LogSourceName { RMS, Container }

    public enum RMSError { ConfigFileError_DBFail, Program_Ex, Program_Case_Empty }

    /// <summary>
    /// Writes one line per call, "time, kind, arguments, message" separated by tabs, into the
    /// file prefix + yyyyMMdd + ".log" in the log folder.
    /// </summary>
    public class LOG
    {
        /// <summary>
        /// There is one lock per LOG instance, and it orders writes from this instance only, so two
        /// instances pointing at the same file are not coordinated.
        /// </summary>
        private readonly object lockObj = new object();
        private readonly string app;
        private readonly string folder;
        private readonly string prefix;

        public LOG(string app, string folder, string prefix)
        {
            this.app = app;
            this.folder = folder;
            this.prefix = prefix;
        }

        public void Write_Record(uint logid, string user, LogTitle title, LogSourceName source, string ip, string message)
        {
            Write("Record", message, logid, user, title, source, ip);
        }

        public void Write_ConfigError(uint logid, string function, LogSourceName source, string ip, RMSError error, int code, string message)
        {
            Write("ConfigError", message, logid, function, source, ip, error, code);
        }

        public void Write_ExceptionError(uint logid, string function, RMSError error, LogSourceName source, string ip, int code, string message)
        {
            Write("ExceptionError", message, logid, function, error, source, ip, code);
        }

        public void Write_RunError(uint logid, string user, string function, RMSError error, LogSourceName source, string ip, int code, string message)
        {
            Write("RunError", message, logid, user, function, error, source, ip, code);
        }

        private void Write(string kind, string message, params object[] args)
        {
            // Arguments are printed with ToString, so enums appear by name. Write_Record(7, "op",
            // LogTitle.Program, LogSourceName.RMS, ip, "hi") yields the time, app, "Record", "7",
            // "op", "Program", "RMS", the ip and "hi", tab-separated.
            string line = DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss.fff") + "\t" + app + "\t" + kind + "\t" +
                string.Join("\t", args) + "\t" + message;
            lock (lockObj)
            {
                Directory.CreateDirectory(folder);
                // The date is read again here, so a row stamped just before midnight can land in
                // the next day's file. CreateDirectory does nothing when the folder already
                // exists.
                File.AppendAllText(Path.Combine(folder, prefix + DateTime.Now.ToString("yyyyMMdd") + ".log"), line + Environment.NewLine);
            }
        }
    }

    public static class ToolFun
    {
        /// <summary>
        /// The block Socket.IOControl(KeepAliveValues) takes: on/off, time before the first probe
        /// and the interval between probes (ms), each a little-endian uint32.
        /// </summary>
        public static byte[] KeepAlive(int onOff, int keepAliveTime, int keepAliveInterval)
        {
            // KeepAlive(1, 5000, 1000) gives 01 00 00 00 88 13 00 00 E8 03 00 00 on a
            // little-endian machine. A negative input wraps, so -1 becomes FF FF FF FF.
            byte[] block = new byte[12];
            BitConverter.GetBytes((uint)onOff).CopyTo(block, 0);
            BitConverter.GetBytes((uint)keepAliveTime).CopyTo(block, 4);
            BitConverter.GetBytes((uint)keepAliveInterval).CopyTo(block, 8);
            return block;
        }
    }

    /// <summary>The JSON message of a 0xfe frame; its handler reads nothing from it.</summary>
    public class RMSProtocol
    {
    }
}

namespace CommonLib.Database
{
    public class ConnectMasterPool
    {
    }

    public class DataSource
    {
    }
}

namespace CommonLib.Editor
{
    public class ActionForm
    {
    }
}
