using System;
using System.Diagnostics;
using System.IO;

namespace Tests
{
    /// <summary>Runs the repository's programs under mono, as their users start them.</summary>
    static class ProgramRun
    {
        public static string RepoFile(string relative)
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "Program.sln")))
            {
                dir = Path.GetDirectoryName(dir.TrimEnd('/'));
            }
            return Path.Combine(dir, relative);
        }

        public static string NewFolder()
        {
            string dir = Path.Combine(Path.GetTempPath(), "rt-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>Starts the program; culture, if given, is the locale it runs in (LC_ALL).</summary>
        public static Process Start(string exe, string workDir, string culture = null)
        {
            var psi = new ProcessStartInfo("mono", "\"" + RepoFile(exe) + "\"")
            {
                WorkingDirectory = workDir,
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardInput = true,
            };
            psi.EnvironmentVariables["MONO_IOMAP"] = "all";
            if (culture != null) psi.EnvironmentVariables["LC_ALL"] = culture;
            return Process.Start(psi);
        }

        /// <summary>Runs the program to its end and returns what it printed.</summary>
        public static string Run(string exe, string workDir)
        {
            using (Process p = Start(exe, workDir))
            {
                string output = p.StandardOutput.ReadToEnd();
                if (!p.WaitForExit(60000)) p.Kill();
                return output;
            }
        }
    }
}
