using System.Collections.Generic;
using Microsoft.Win32;

namespace TelleVan
{
    public static class InstalledPrograms
    {
        private static readonly string[] UNINSTALL_KEYS = new[]
        {
            @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall",
            @"SOFTWARE\WOW6432Node\Microsoft\Windows\CurrentVersion\Uninstall",
        };

        /// <summary>The DisplayName of every program registered under the Uninstall keys.</summary>
        public static List<string> GetInstalledPrograms()
        {
            List<string> programs = new List<string>();
            foreach (string keyName in UNINSTALL_KEYS)
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(keyName))
                {
                    // A key that does not exist on this machine is skipped.
                    if (key == null) continue;
                    foreach (string subKeyName in key.GetSubKeyNames())
                    {
                        using (RegistryKey subKey = key.OpenSubKey(subKeyName))
                        {
                            object name = subKey == null ? null : subKey.GetValue("DisplayName");
                            // Entries without a DisplayName are left out. A name found under both
                            // keys is added twice.
                            if (name != null) programs.Add(name.ToString());
                        }
                    }
                }
            }
            return programs;
        }
    }
}
