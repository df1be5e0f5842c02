/*
 * Maps Windows network adapters to hardware locations by querying WMI in the root\StandardCimv2
 * namespace. GetNetAdapterHardwareInfo walks each interface .NET reports and asks
 * GetNetAdapterLocationByDescription for a location, keeping only those that resolve.
 * GetNetAdapterDescriptionByBusNumber goes the other way, from PCI numbers to a description.
 * WmiTrim turns WMI property values into trimmed strings, and the methods answer false, empty or a
 * partial list instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Management;
using System.Net.Sockets;
using System.Runtime;
using System.Net.NetworkInformation;

namespace TmResMonitor
{
    class ComputerInfo
    {
        /// <summary>
        /// Matching is exact and case-sensitive against the trimmed WMI description; the argument
        /// itself is not trimmed. The PCI table is tried first, so bus 3, device 0, function 0
        /// yields PCI\3&amp;0&amp;0, and the second query runs only when no hardware entry matches.
        /// </summary>
        public static bool GetNetAdapterLocationByDescription(string description,out string location)
        {
            location = "";
            if (string.IsNullOrEmpty(description))
                return false;

            try
            {
                var scope = "root\\StandardCimv2";
                string queryString = "Select * From MSFT_NetAdapterHardwareInfoSettingData";
                using var s = new ManagementObjectSearcher(scope, queryString);

                foreach (ManagementObject ho in s.Get())
                {
                    try
                    {
                        var des = WmiTrim(ho["Description"]);
                        if (description == des)
                        {
                            var busN = WmiTrim(ho["BusNumber"]);
                            var devN = WmiTrim(ho["DeviceNumber"]);
                            var funN = WmiTrim(ho["FunctionNumber"]);

                            location = "PCI\\" + busN + "&" + devN + "&" + funN;
                            return true;
                        }
                    }
                    catch
                    {
                        // An object whose properties cannot be read is skipped, so one bad entry
                        // does not end the search.
                        continue;
                    }
                }

                // Fallback for adapters with no PCI entry: the location becomes the PnP device ID,
                // a bar, then the description.
                queryString = "Select * From MSFT_NetAdapter";
                using var searcher = new ManagementObjectSearcher(scope, queryString);

                foreach (ManagementObject queryObj in searcher.Get())
                {
                    try
                    {
                        var des = WmiTrim(queryObj["InterfaceDescription"]);
                        if (description == des)
                        {
                            location = WmiTrim(queryObj["PnPDeviceID"]) + "|" + description;
                            return true;
                        }
                    }
                    catch
                    {
                        continue;
                    }
                }
                return false;
            }
            catch
            {
                // A failed query, such as one against a namespace the system lacks, reports no
                // match.
                return false;
            }
        }

        /// <summary>
        /// Numbers are compared as decimal strings with the trimmed WMI values. Device and function
        /// default to 0, so passing only a bus number looks for device 0, function 0. The first
        /// match wins; no match or any failure gives an empty string.
        /// </summary>
        public static string GetNetAdapterDescriptionByBusNumber(int bus_number, int device_number = 0, int function_number = 0)
        {
            try
            {
                var ret = "";
                var scope = "root\\StandardCimv2";
                string queryString = "Select * From MSFT_NetAdapterHardwareInfoSettingData";
                using var s = new ManagementObjectSearcher(scope, queryString);

                foreach (ManagementObject ho in s.Get())
                {
                    try
                    {
                        var busN = WmiTrim(ho["BusNumber"]);
                        var devN = WmiTrim(ho["DeviceNumber"]);
                        var funN = WmiTrim(ho["FunctionNumber"]);

                        if (busN == bus_number.ToString() && devN == device_number.ToString() && funN == function_number.ToString())
                        {
                            ret = WmiTrim(ho["Description"]);
                            break;
                        }
                    }
                    catch
                    {
                        continue;
                    }
                }
                return ret;
            }
            catch
            {
                return "";
            }
        }
        
        /// <summary>
        /// Each entry is a two-element array of description then location. Interfaces without a
        /// resolvable location are left out, an exception midway returns what was gathered so far,
        /// and each interface runs its own WMI queries.
        /// </summary>
        public static List<string[]> GetNetAdapterHardwareInfo()
        {
            var ret_list = new List<string[]>();
            try
            {
                foreach (var nic in NetworkInterface.GetAllNetworkInterfaces())
                {
                    if (nic == null)
                        continue;

                    string location;
                    if (GetNetAdapterLocationByDescription(nic.Description, out location))
                        ret_list.Add(new string[] { nic.Description, location });
                }
                return ret_list;
            }
            catch
            {
                return ret_list;
            }
        }


        /// <summary>
        /// Null values, and values whose ToString gives null or throws, all become an empty string,
        /// so callers compare results without null checks.
        /// </summary>
        private static string WmiTrim(object s)
        {
            try
            {
                if (s == null)
                    return string.Empty;
                var ss = s.ToString();
                if (ss == null)
                    return string.Empty;

                return ss.Trim();
            }
            catch
            {
                return string.Empty;
            }
        }
    }
}
