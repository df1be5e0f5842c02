/*
 * Reports a network adapter's load as a percentage of its link speed using Windows performance
 * counters. The name given is a counter instance name, which NetAdapterNameToInstanceName derives
 * from an adapter description. UpdateStatus must run first: up starts false, and UsePercent
 * returns an empty string until a check finds the adapter operational. Each UpdateStatus also
 * resets bandwidth, so the next UsePercent reads the link speed again.
 */
using System;
using System.Diagnostics;
using System.Net.NetworkInformation;

namespace TmResMonitor
{
    class NetAdapterCounter
    {
        PerformanceCounter bytes_count;

        string name;
        double bandwidth;
        bool up;

        /// <summary>
        /// A null name leaves the byte counter unset; IsAdapterValid then always fails, so
        /// UsePercent returns before touching it.
        /// </summary>
        public NetAdapterCounter(string adapter_name)
        {
            if (adapter_name != null)
            {
                name = adapter_name;
                bytes_count = new PerformanceCounter("Network Interface", "Bytes Total/sec", adapter_name);
            }
            bandwidth = -1;
            up = false;            
        }

        private bool IsAdapterValid(NetworkInterface ni = null)
        {
            try
            {
                if (string.IsNullOrEmpty(name))
                    return false;

                NetworkInterface ni_tmp = null;
                // A supplied interface with a description is used as is; otherwise every interface
                // is scanned for one whose mapped description equals name.
                if (ni == null || ni.Description == null)
                {
                    var nis = NetworkInterface.GetAllNetworkInterfaces();
                    if (nis != null)
                        foreach (var nic in nis)
                        {
                            if (nic == null || nic.Description == null)
                                continue;

                            if (NetAdapterNameToInstanceName(nic.Description) == name)
                            {
                                ni_tmp = nic;
                                break;
                            }
                        }
                }
                else
                    ni_tmp = ni;

                return ni_tmp != null && ni_tmp.OperationalStatus == OperationalStatus.Up;
            }
            catch
            {
                return false;
            }
        }

        public void UpdateStatus(NetworkInterface ni = null)
        {
            if (!IsAdapterValid(ni))
            {
                bandwidth = -1;
                up = false;
                return;
            }

            bandwidth = -1;
            up = true;
        }

        public string UsePercent()
        {
            try
            {
                if (!up)
                    return string.Empty;

                if (bandwidth <= 0)
                {
                    using (var bandwidth_count = new PerformanceCounter("Network Interface", "Current Bandwidth", name))
                    {
                        bandwidth = bandwidth_count.NextValue();
                    }
                }
                if (bandwidth <= 0)
                    return string.Empty;

                // Bytes per second times 8 gives bits per second, divided by the link speed in
                // bits per second. For 1,250,000 bytes/s on a 100,000,000 bit/s link: 10,000,000 /
                // 100,000,000 × 100 = 10.00.
                return ((bytes_count.NextValue() * 8) / bandwidth * 100).ToString("F2");
            }
            catch
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Performance counter instance names cannot hold '#', '/', '\', '(' or ')', so they appear
        /// as '_', '_', '_', '[' and ']'. This mapping must match the names Windows uses, or lookups
        /// fail.
        /// </summary>
        public static string NetAdapterNameToInstanceName(string adapter)
        {
            if (string.IsNullOrEmpty(adapter))
                return string.Empty;

            adapter = adapter.Replace("#", "_");
            adapter = adapter.Replace("/", "_");
            adapter = adapter.Replace("\\", "_");
            adapter = adapter.Replace("(", "[");
            adapter = adapter.Replace(")", "]");
            return adapter;
        }
     }
}
