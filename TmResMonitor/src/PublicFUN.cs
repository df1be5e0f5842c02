using System;
using System.IO;
using System.Linq;
using System.Threading;

namespace TmResMonitor
{
    static class PublicFUN
    {
        /// <summary>
        /// Makes sure the folder exists, trying again until timeout_ms has passed; show_error
        /// prints the last failure.
        /// </summary>
        public static bool CreateDirectory(string path, bool show_error, int timeout_ms)
        {
            Exception error = null;
            bool ok = SpinWait.SpinUntil(() =>
            {
                try
                {
                    Directory.CreateDirectory(path);
                    return Directory.Exists(path);
                }
                catch (Exception ex)
                {
                    error = ex;
                    return false;
                }
            }, timeout_ms);
            if (!ok && show_error && error != null)
            {
                Console.WriteLine(error.Message);
            }
            return ok;
        }

        /// <summary>
        /// True once the file exists, checking again until timeout_ms has passed.
        /// </summary>
        public static bool IsFileExists(string path, int timeout_ms)
        {
            return SpinWait.SpinUntil(() => File.Exists(path), timeout_ms);
        }

        /// <summary>
        /// Free bytes of the drive (mount) that holds path.
        /// </summary>
        public static long GetFreeSpace(string path)
        {
            string full = Path.GetFullPath(path);
            DriveInfo drive = DriveInfo.GetDrives()
                .Where(d => d.IsReady && full.StartsWith(d.RootDirectory.FullName, StringComparison.OrdinalIgnoreCase))
                .OrderByDescending(d => d.RootDirectory.FullName.Length)
                .FirstOrDefault();
            return drive == null ? 0 : drive.AvailableFreeSpace;
        }
    }
}
