/*
 * Buffers text in memory and writes it to dated files from one background thread. log appends to
 * LogMessage under _LOG_Lock and calls Start, which creates a thread only when AloneThread is
 * null. That thread flushes the buffer every PeriodTime milliseconds and ends after KeepTime
 * milliseconds without a write, starting again if text remains. Each flush takes the buffer's
 * contents under the lock and writes them outside it, rolling a file over once it passes
 * LOG_FILE_SIZE and deleting the oldest matching files when their total grows too large. Dispose
 * stops the thread after a final flush.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Runtime;
using System.IO;
using System.Diagnostics;

namespace TmResMonitor
{
    class ThreadLogger : IDisposable
    {
        /// <summary>
        /// Set and cleared only under _LOG_Lock; null means no writer thread is running, and
        /// Dispose waits for it to become null.
        /// </summary>
        private Thread AloneThread;

        private object _LOG_Lock = new object();
        /// <summary>
        /// A relative folder, resolved against the working directory; the constructor replaces this
        /// and the prefix and size defaults.
        /// </summary>
        private string LOG_FOLDER = ".\\HMILOG";
        private string LOG_PREFIX = "xxx_";
        private string LOG_FORMAT = "yyyyMMdd";
        private string LOG_EXTENSION = ".log";
        private int LOG_FILE_SIZE = 52428800; // 約 50MB
        private long LOG_MAX_SIZE = 1048576000; // 約 1GB
        private string LOG_HEADER = string.Empty;

        /// <summary>
        /// Pending text shared between callers and the writer thread; every append, copy or clear
        /// of it happens under _LOG_Lock.
        /// </summary>
        private StringBuilder LogMessage = new StringBuilder();

        /// <summary>
        /// KeepTime is the idle time in milliseconds after which the writer thread ends; PeriodTime
        /// is how often it flushes.
        /// </summary>
        private int KeepTime = 30000;
        private int PeriodTime = 4000;

        /// <summary>
        /// Negative sizes are clamped to 0; with a file size of 0, any non-empty existing file
        /// rolls over on the next write. An empty prefix makes LogGetFileName return empty, so no
        /// file is written.
        /// </summary>
        public ThreadLogger(string log_folder, string file_prefix, int file_size, long max_size)
        {
            LOG_FOLDER = (log_folder == null) ? string.Empty : log_folder;
            LOG_PREFIX = (file_prefix == null) ? string.Empty : file_prefix;
            LOG_FILE_SIZE = (file_size < 0) ? 0 : file_size;
            LOG_MAX_SIZE = (max_size < 0) ? 0 : max_size;
            LOG_HEADER = string.Empty;

            if (LogMessage == null)
                LogMessage = new StringBuilder();
            LogMessage.Clear();
        }

        ~ThreadLogger()
        {
            Dispose(true);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        bool disposed = false;
        /// <summary>
        /// Setting disposed first makes the writer loop leave at its next check, flush through
        /// LogFree and clear AloneThread; the spin waits at most 1200 ms for that. Once disposed,
        /// the thread does not restart itself.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                // If disposing equals true, dispose all managed
                if (disposing)
                {
                    disposed = true;

                    // 等待釋放
                    SpinWait.SpinUntil(() =>
                    {
                        return AloneThread == null;
                    }, 1200);
                }

                // Indicate that the instance has been disposed.
                disposed = true;
            }
        }


        /// <summary>
        /// With the defaults, a flush happens about every 4 s and the thread ends after 30 s in
        /// which no write succeeded, since LogWrite returns false for an empty buffer. Intervals
        /// are measured with stopwatches, so time spent writing counts toward them.
        /// </summary>
        private void LogThread()
        {
            try
            {
                // 使用timer 才不會因其他系統原因 造成卡死

                var T = new Stopwatch();
                T.Restart();

                var T_Keep = new Stopwatch();
                T_Keep.Restart();

                // 初始化
                LogInit();

                // A KeepTime of 0 or less keeps the thread running until disposal.
                while (!disposed && (KeepTime <= 0 || T_Keep.ElapsedMilliseconds < KeepTime))
                {
                    try
                    {
                        if (T.ElapsedMilliseconds >= this.PeriodTime)
                        {
                            // Only a successful write restarts the idle timer, so T_Keep measures
                            // time since text was last written.
                            if (LogWrite())
                                T_Keep.Restart();
                            T.Restart();
                        }
                        if (disposed)
                            break;

                        // Checks happen only after each 1 s sleep, so a PeriodTime under 1000
                        // still flushes about once a second, and disposal is noticed within about
                        // a second.
                        Thread.Sleep(1000);
                    }
                    catch
                    {
                    }
                }
                // 釋放記憶體
                LogFree();

                // 結束
                lock (_LOG_Lock)
                {
                    // Cleared under the lock so a concurrent Start either sees the old thread and
                    // returns, or creates a new one after this point; text that came in after the
                    // last flush starts a new one here.
                    AloneThread = null;
                    if (!disposed && LogMessage.Length > 0)
                        Start();
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Each pass rescans the folder for prefix*extension files, sums their sizes, sorts them
        /// oldest first by last write time and deletes one file when the total exceeds the
        /// capacity. With the default sizes the capacity is 1,048,576,000 + 52,428,800 =
        /// 1,101,004,800 bytes, and the oldest files go until the total fits.
        /// </summary>
        private void DeleteLogs()
        {
            try
            {
                var _key = this.LOG_PREFIX + "*" + this.LOG_EXTENSION;
                long _capacity = this.LOG_MAX_SIZE + this.LOG_FILE_SIZE;

                while (true)
                {
                    long _total_size = 0;

                    List<FileInfo> z = new List<FileInfo>();
                    try
                    {
                        // Only the top folder is searched; the pattern matches both dated files
                        // and their time-stamped roll-overs.
                        var _file_list = Directory.GetFileSystemEntries(this.LOG_FOLDER, _key, SearchOption.TopDirectoryOnly);
                        for (int i = 0; _file_list != null && i < _file_list.Length; i++)
                        {
                            try
                            {
                                if (string.IsNullOrEmpty(_file_list[i]))
                                    continue;

                                var _fi = new FileInfo(_file_list[i].Trim());
                                if (_fi == null || !_fi.Exists)
                                    continue;

                                z.Add(_fi);
                                _total_size = _total_size + _fi.Length;
                            }
                            catch
                            {
                            }
                        }

                        if (z.Count >= 2)
                        {
                            z.Sort((x, y) => { return x.LastWriteTimeUtc.CompareTo(y.LastWriteTimeUtc); });
                        }
                    }
                    catch { }

                    try
                    {
                        if (_total_size > _capacity && z != null && z.Count > 0)
                        {
                            bool _deleted = false;
                            for (int i = 0; z != null && i < z.Count; i++)
                            {
                                try
                                {
                                    if (z[i] != null && z[i].Exists)
                                    {
                                        z[i].Delete();
                                        _deleted = true;
                                        break;
                                    }
                                }
                                catch { }
                            }
                            // After a deletion the sizes are counted again from scratch; if no
                            // file could be deleted the loop ends, so an undeletable file cannot
                            // keep it spinning.
                            if (_deleted)
                                continue;
                        }
                        break;
                    }
                    catch
                    {
                        break;
                    }
                }
            }
            catch
            {
            }
        }
        /// <summary>
        /// The name is the prefix, the current date in LOG_FORMAT and the extension, under
        /// LOG_FOLDER. When that file already exceeds LOG_FILE_SIZE it is renamed with _HHmmss
        /// added to the date, so the returned name then refers to a new file, and only then does
        /// old-file cleanup run.
        /// </summary>
        private string LogGetFileName()
        {
            // 取得檔案名稱
            if (string.IsNullOrEmpty(this.LOG_PREFIX))
                return string.Empty;

            string _file_name = null;
            try
            {
                _file_name = Path.Combine(this.LOG_FOLDER, this.LOG_PREFIX + DateTime.Now.ToString(this.LOG_FORMAT) + this.LOG_EXTENSION);
                if (File.Exists(_file_name))
                {
                    var _fi = new FileInfo(_file_name);
                    if (_fi == null)
                        return _file_name;

                    // 判斷檔案大小
                    if (_fi.Length > this.LOG_FILE_SIZE)
                    {
                        // 檔名加流水號
                        try
                        {
                            var _file_name_new = Path.Combine(this.LOG_FOLDER, this.LOG_PREFIX + DateTime.Now.ToString(this.LOG_FORMAT + "_HHmmss") + this.LOG_EXTENSION);
                            // If the time-stamped name already exists, as with a second roll-over
                            // within one second, the rename is skipped and writing continues in
                            // the oversized file.
                            if (File.Exists(_file_name) && !string.IsNullOrEmpty(_file_name_new) && !File.Exists(_file_name_new))
                            {
                                File.Move(_file_name, _file_name_new);
                            }

                            DeleteLogs();
                        }
                        catch
                        {
                        }
                    }
                }
            }
            catch
            {
            }

            // 補上 Header
            try
            {
                // The header goes only into a file that does not exist yet, that is at a new date
                // or right after a roll-over, so each file starts with it once.
                if (!string.IsNullOrEmpty(this.LOG_HEADER))
                {
                    if (!File.Exists(_file_name))
                    {
                        // 開啟檔案
                        using (var _fs = new FileStream(_file_name, FileMode.Append, FileAccess.Write, FileShare.ReadWrite))
                        {
                            using (var _writer = new StreamWriter(_fs))
                            {
                                try
                                {
                                    if (this.LOG_HEADER != null)
                                    {
                                        _writer.Write(this.LOG_HEADER);
                                        _writer.Flush();
                                    }
                                }
                                catch (Exception)
                                {
                                }
                            }
                        }
                    }
                }
            }
            catch
            {
            }

            return _file_name;
        }
        /// <summary>
        /// The shared buffer is copied into a local builder and cleared under the lock, and file
        /// I/O happens outside it so callers can keep appending during a slow write. Returns false
        /// when there was nothing to write, the folder could not be made or no file name exists. An
        /// append value of 1 appends; any other value truncates the file.
        /// </summary>
        private bool LogWriteFile(ref StringBuilder mesg, int append)
        {
            try
            {
                var sb = new StringBuilder();

                // 清空內部緩存
                try
                {
                    if (mesg != null && mesg.Length > 0)
                    {
                        lock (_LOG_Lock)
                        {
                            if (mesg != null)
                            {
                                try
                                {
                                    sb.Append(mesg);
                                }
                                catch { }
                                mesg.Clear();
                            }
                        }
                    }

                    // An empty buffer returns false, which is what lets the writer thread's idle
                    // timer run down.
                    if (sb == null || sb.Length <= 0)
                        return false;
                }
                catch { }
                try
                {
                    // 初始化
                    if (!LogInit())
                        return false;

                    var _file_name = LogGetFileName();
                    if (string.IsNullOrEmpty(_file_name))
                        return false;

                    // 開啟檔案
                    var _mode = (append == 1) ? FileMode.Append : FileMode.Create;
                    using (var _fs = new FileStream(_file_name, _mode, FileAccess.Write, FileShare.ReadWrite))
                    {
                        using (var _writer = new StreamWriter(_fs))
                        {
                            try
                            {
                                if (sb != null)
                                {
                                    _writer.Write(sb);
                                    _writer.Flush();
                                }
                            }
                            catch (Exception)
                            {

                            }
                        }

                    }

                    return true;
                }
                catch
                {
                    return false;
                }
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// A null message clears the pending buffer instead of appending. Start is called while
        /// _LOG_Lock is held and takes the same lock again, which Monitor allows for the owning
        /// thread.
        /// </summary>
        private void log_append(ref StringBuilder sb, StringBuilder mesg)
        {
            try
            {
                lock (_LOG_Lock)
                {
                    if (sb == null)
                        sb = new StringBuilder();

                    if (sb != null)
                    {
                        if (mesg == null)
                            sb.Clear();
                        else
                            sb.Append(mesg);
                    }

                    Start();
                }
            }
            catch
            {
            }
        }
        private void log_append(ref StringBuilder sb, params string[] mesg)
        {
            try
            {
                lock (_LOG_Lock)
                {
                    if (sb == null)
                        sb = new StringBuilder();

                    if (sb != null)
                    {
                        // A null or empty array, or a null first element, clears the buffer;
                        // otherwise null items are skipped and the rest are appended in order.
                        if (mesg == null || mesg.Length == 0 || mesg[0] == null)
                        {
                            sb.Clear();

                        }
                        else
                        {
                            foreach (var _msg in mesg)
                            {
                                if (_msg != null)
                                    sb.Append(_msg);
                            }
                        }
                    }

                    Start();
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Makes up to 10 attempts 20 ms apart, about 200 ms at most, to create the folder,
        /// returning true as soon as it exists.
        /// </summary>
        private bool LogInit()
        {
            try
            {
                if (Directory.Exists(this.LOG_FOLDER))
                    return true;
            }
            catch
            {
            }

            try
            {
                for (int i = 0; i < 10; i++)
                {
                    try
                    {
                        if (!Directory.Exists(this.LOG_FOLDER))
                        {
                            Directory.CreateDirectory(this.LOG_FOLDER);
                        }

                        // 確認是否存在
                        if (Directory.Exists(this.LOG_FOLDER))
                            return true;
                    }
                    catch
                    {
                    }

                    Thread.Sleep(20);
                }

                return false;
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// Runs at thread exit; the lock is held across the final write, so no append slips in
        /// between the flush and the clear.
        /// </summary>
        private void LogFree()
        {
            try
            {
                lock (_LOG_Lock)
                {
                    // 若保有緩存是要先寫
                    LogWrite();

                    if (LogMessage != null)
                    {
                        LogMessage.Clear();
                    }
                }
            }
            catch
            {
            }
        }
        private bool LogWrite()
        {
            try
            {
                return LogWriteFile(ref LogMessage, 1);
            }
            catch
            {
                return false;
            }
        }


        // 啟動寫檔 log (獨立跑一條 Thread)
        public void Start(bool standalone_thread = false)
        {
            lock (_LOG_Lock)
            {

                if (AloneThread != null)
                    return;

                AloneThread = new Thread(LogThread);
                AloneThread.IsBackground = true;
                AloneThread.Start();

            }
        }

        /// <summary>
        /// Setters take _LOG_Lock while getters read without it; a changed folder, prefix, format
        /// or extension is used from the next file name computation on.
        /// </summary>
        public string LogFolder
        {
            get
            {
                return LOG_FOLDER;
            }
            set
            {
                lock (_LOG_Lock)
                {
                    LOG_FOLDER = value;
                }
            }
        }
        public string LogPrefix
        {
            get
            {
                return LOG_PREFIX;
            }
            set
            {
                lock (_LOG_Lock)
                {
                    LOG_PREFIX = value;
                }
            }
        }
        public string LogFormat
        {
            get
            {
                return LOG_FORMAT;
            }
            set
            {
                lock (_LOG_Lock)
                {
                    LOG_FORMAT = value;
                }
            }

        }
        public string LogExtension
        {
            get
            {
                return LOG_EXTENSION;
            }
            set
            {
                lock (_LOG_Lock)
                {
                    LOG_EXTENSION = value;
                }
            }
        }
        public string LogHeader
        {
            get
            {
                return LOG_HEADER;
            }
            set
            {
                lock (_LOG_Lock)
                {
                    LOG_HEADER = value;
                }
            }
        }

        /// <summary>
        /// Values of 0 or less keep the writer thread alive until disposal.
        /// </summary>
        public int LogKeepTime
        {
            get
            {
                return KeepTime;
            }
            set
            {
                lock (_LOG_Lock)
                {
                    KeepTime = value;
                }
            }
        }
        public int LogWritePeriod
        {
            get
            {
                return PeriodTime;
            }
            set
            {
                lock (_LOG_Lock)
                {
                    PeriodTime = value;
                }
            }
        }

        /// <summary>
        /// True once the folder exists, checking again until timeout_ms has passed.
        /// </summary>
        public static bool IsDirectoryExists(string path, int timeout_ms)
        {
            return SpinWait.SpinUntil(() => Directory.Exists(path), timeout_ms);
        }

        /// <summary>
        /// The builder's contents are copied into the shared buffer under the lock, so the caller
        /// may reuse it afterwards; null is ignored.
        /// </summary>
        public void log(StringBuilder sb)
        {
            try
            {
                if (sb == null)
                    return;

                log_append(ref LogMessage, sb);
            }
            catch
            {
            }
        }
        /// <summary>
        /// Null is ignored; any other string, even an empty one, goes through the params overload
        /// and starts the writer thread if none is running.
        /// </summary>
        public void log(string msg)
        {
            try
            {
                if (msg == null)
                    return;

                log_append(ref LogMessage, msg);
            }
            catch
            {
            }
        }

    }
}
