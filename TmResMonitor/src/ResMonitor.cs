/*
 * Samples system-wide and per-process CPU and memory use, network adapter load and free disk space
 * on a cycle of about 1.2 seconds, and writes each sample as a CSV row through a ThreadLogger. The
 * singleton's constructor builds the monitored process and adapter lists, the performance counters
 * keyed by those names and the CSV header, and then starts one background thread. That thread runs
 * ResThread, which calls GetResourceUsed; GetResourceUsed calls GetCpuUsed and GetRamUsed and
 * passes the finished row to log, until Dispose sets the exit flag. Every row's column order
 * follows the two name lists, which are fixed once the header is built. Network change events
 * refresh adapter status on other threads, and Initialize lets a caller receive the header and
 * every later row.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using System.Diagnostics;
using System.Linq;
using System.Net.NetworkInformation;

namespace TmResMonitor
{
    class ResMonitor : IDisposable
    {
        /// <summary>
        /// Entries ending in "*" are resolved to real process names in the constructor, and the
        /// lone "*" stands for the current process. Column order in the CSV follows this order,
        /// followed by any discovered or file-listed names.
        /// </summary>
        private static readonly string[] RES_MONITOR_PROCESS = new[]{
            "System",
            "TMflow*",
            "TMProxyServer*",            
            "dorvilia_visiontools",
            "TMVisionDNNServing",
            "QR3DViewer",    
            "TMRobot.Aggregator",
            "TMRobot.Analyzer",
            "DORVILIA_VisionTools_Client",
            "TMActionerViewer",
            "TMVisionViewer",
            "Socket_Server",
            "*",
        };

        private ThreadLogger _res_logger = new ThreadLogger(@".\HMILOG\Actioner", "res_", 51200000, (1024000 * 1000L));

        /// <summary>
        /// Both paths are relative to the working directory and are tried in this order. The first
        /// one that exists becomes the parent of the Actioner log folder.
        /// </summary>
        private string LOG_HMIFOLDER_1 = @"\..\..\HMILOG";
        private string LOG_HMIFOLDER_2 = @"\..\..\..\HMILOG";
        /// <summary>
        /// Used only when neither HMILOG candidate exists. It is made absolute in the constructor,
        /// so later changes to the working directory do not move it.
        /// </summary>
        private string LOG_FOLDER = @".\ResLogs";
        /// <summary>
        /// Each entry is matched as a prefix of an interface description, so numbered duplicates of
        /// the same model also match.
        /// </summary>
        private static readonly string[] RES_MONITOR_NADAPTER = new[]{
            "Intel(R) Ethernet Connection I217-LM",
            "Intel(R) 82575EB Gigabit Network Connection",
            "Intel(R) Dual Band Wireless-AC 7260",
            "ASIX AX88179 USB 3.0 to Gigabit Ethernet Adapter",
            "ASIX AX88178A USB 2.0 to Gigabit Ethernet Adapter",
            "ASIX AX88772B USB2.0 to Fast Ethernet Adapter",
            "Intel(R) I211 Gigabit Network Connection",
            "Intel(R) I210 Gigabit Network Connection",
            "Intel(R) Ethernet Connection (10) I219-V"
        };
        /// <summary>
        /// Holds resolved process names in column order. It may hold the same name twice, because
        /// only the counter dictionaries are de-duplicated.
        /// </summary>
        private List<string> res_monitor_process_name_list = null;
        /// <summary>
        /// Keys are either process names or the symbols "#", "!" and "@", which the constructor
        /// binds to system-wide counters and which GetCpuUsed and GetRamUsed treat as totals.
        /// </summary>
        private Dictionary<string, PerformanceCounter> cpuCounter = null;
        private Dictionary<string, PerformanceCounter> ramCounter = null;
        /// <summary>
        /// Count consecutive failed counter reads. At 5, GetCpuUsed or GetRamUsed stops querying,
        /// and only the reset at the start of ResThread clears it.
        /// </summary>
        private byte cpu_invalid_query = 0;
        private byte ram_invalid_query = 0;

        /// <summary>
        /// Net Adapter Monitor
        /// </summary>
        private List<string> res_monitor_adapter_name_list = null;
        /// <summary>
        /// Keyed by the instance name derived from the adapter description, which is the same
        /// string stored in res_monitor_adapter_name_list.
        /// </summary>
        private Dictionary<string, NetAdapterCounter> netCounter = null;

        /// <summary>
        /// 判斷是否已執行過 Dispose 方法
        /// </summary>
        bool disposed = false;

        /// <summary>
        /// A caller-supplied buffer that receives the header and a copy of every row. It stays null
        /// until Initialize is called.
        /// </summary>
        StringBuilder event_sb = null;

        #region Singleton
        /// <summary>
        /// Lazy's default mode builds the instance once, even under concurrent first access.
        /// Because the constructor starts the sampling thread, the first read of Instance also
        /// starts monitoring.
        /// </summary>
        private static readonly Lazy<ResMonitor> _instance = new Lazy<ResMonitor>(() => { return new ResMonitor(); });
        public static ResMonitor Instance
        {
            get
            {
                return _instance.Value;
            }
        }
        private ResMonitor()
        {
            // The working directory anchors the HMILOG, Shadows and TMcraft lookups below.
            // Starting from a different directory changes every discovered path.
            string hmi_folder = Environment.CurrentDirectory;
            string hmi_log_folder = null;
            {
                var hmi_folder1 = hmi_folder + LOG_HMIFOLDER_1;
                if (Directory.Exists(hmi_folder1))
                {
                    hmi_log_folder = hmi_folder1;
                }
                else
                {
                    var hmi_folder2 = hmi_folder + LOG_HMIFOLDER_2;
                    if (Directory.Exists(hmi_folder2))
                    {
                        hmi_log_folder = hmi_folder2;
                    }
                }
            }
            // With no HMILOG folder found, hmi_log_folder stays null, Directory.Exists returns
            // false, and the .\ResLogs default is kept.
            if (Directory.Exists(hmi_log_folder))
            {
                LOG_FOLDER = Path.Combine(hmi_log_folder, @"Actioner");
            }

            LOG_FOLDER = Path.GetFullPath(LOG_FOLDER);
            PublicFUN.CreateDirectory(LOG_FOLDER, false, 5000);

            Console.WriteLine(LOG_FOLDER);

            if (res_monitor_process_name_list == null)
            {
                res_monitor_process_name_list = new List<string>();
            }
            res_monitor_process_name_list.Clear();

            if (cpuCounter == null)
            {
                cpuCounter = new Dictionary<string, PerformanceCounter>();
            }
            cpuCounter.Clear();

            try
            {
                // These are the three processor-wide _Total counters under symbolic keys. If one
                // constructor throws, the later ones in this block are skipped, and their columns
                // stay empty for the whole run.
                cpuCounter.Add("#", new PerformanceCounter("Processor", "% Processor Time", "_Total", true));
                cpuCounter.Add("!", new PerformanceCounter("Processor", "% DPC Time", "_Total", true));
                cpuCounter.Add("@", new PerformanceCounter("Processor", "% Interrupt Time", "_Total", true));                
            }
            catch { }

            if (ramCounter == null)
            {
                ramCounter = new Dictionary<string, PerformanceCounter>();
            }
            ramCounter.Clear();

            try
            {
                // These are the memory-wide counters. GetRamUsed scales "#" to KB and scales "!"
                // and "@" to MB, which matches the header units.
                ramCounter.Add("#", new PerformanceCounter("Memory", "Available Bytes", String.Empty, true));
                ramCounter.Add("!", new PerformanceCounter("Memory", "Commit Limit", String.Empty, true));
                ramCounter.Add("@", new PerformanceCounter("Memory", "Committed Bytes", String.Empty, true));
            }
            catch { }

            List<string> res_proc = new List<string>();

            res_proc.AddRange(RES_MONITOR_PROCESS);

            //
            // 監控清單連接已關閉的 shadow - Actioner, Edit, AutoTuning
            //
            try
            {
                // Shadow and TMcraft executables are added only when an HMILOG folder was found,
                // which ties both scans to the installed folder layout.
                if (Directory.Exists(hmi_log_folder))
                {
                    try
                    {
                        string shadows_folder = hmi_folder + @"\..\..\Shadows";

                        if (Directory.Exists(shadows_folder))
                        {
                            // Every .exe at any depth under Shadows becomes a monitored name,
                            // taken from its file name without the extension. The current process
                            // is left out because the "*" entry already covers it.
                            string[] shadows = Directory.GetFiles(shadows_folder, "*.exe", SearchOption.AllDirectories);
                            if (shadows != null && shadows.Length > 0)
                            {
                                string my_proc_name = null;

                                try
                                {
                                    Process my_proc = Process.GetCurrentProcess();
                                    if (my_proc != null)
                                    {
                                        my_proc_name = my_proc.ProcessName;
                                    }
                                }
                                catch { }


                                for (int s_idx = 0; shadows != null && s_idx < shadows.Length; s_idx++)
                                {
                                    string shadows_fname = shadows[s_idx];

                                    if (!String.IsNullOrEmpty(shadows_fname))
                                    {
                                        string proc_name = Path.GetFileNameWithoutExtension(shadows_fname);

                                        if (proc_name != my_proc_name)
                                        {
                                            res_proc.Add(proc_name);
                                        }
                                    }
                                }
                            }
                        }
                    }
                    catch { }

                    //原始方法底下多一層
                    try
                    {
                        // TMcraft is searched one level above the two levels used for Shadows,
                        // starting from the working directory.
                        string project_folder = hmi_folder + @"\..\..\..";
                        string tmcraft_folder = project_folder + @"\TMcraft";

                        if (Directory.Exists(tmcraft_folder))
                        {
                            string[] processes = Directory.GetFiles(tmcraft_folder, "*.exe", SearchOption.AllDirectories);
                            if (processes != null && processes.Length > 0)
                            {
                                string my_proc_name = null;

                                try
                                {
                                    Process my_proc = Process.GetCurrentProcess();
                                    if (my_proc != null)
                                    {
                                        my_proc_name = my_proc.ProcessName;
                                    }
                                }
                                catch { }


                                for (int p_index = 0; processes != null && p_index < processes.Length; p_index++)
                                {
                                    string proc_name = processes[p_index];

                                    if (!String.IsNullOrEmpty(proc_name))
                                    {
                                        proc_name = Path.GetFileNameWithoutExtension(proc_name);

                                        if (proc_name != my_proc_name)
                                        {
                                            res_proc.Add(proc_name);
                                        }
                                    }
                                }
                            }
                        }
                    }
                    catch { }
                }
            }
            catch { }

            try
            {
                // Each line of TmResMonitor.txt in the working directory is appended as-is. Blank
                // lines are dropped by the IsNullOrEmpty check in the loop below.
                if (PublicFUN.IsFileExists("TmResMonitor.txt", 5000))
                {
                    string[] ln_proc = File.ReadAllLines("TmResMonitor.txt");
                    if (ln_proc != null && ln_proc.Length >= 1)
                    {
                        res_proc.AddRange(ln_proc);
                    }
                }
            }
            catch { }

            for (int i = 0; res_proc != null && i < res_proc.Count; i++)
            {
                if (!String.IsNullOrEmpty(res_proc[i]))
                {
                    string pname = res_proc[i];

                    // If the lookup throws, the literal "*" is kept as the name. Its counter
                    // creation then fails quietly, and its column stays empty.
                    if (pname == "*")
                    {
                        try
                        {
                            Process my_proc = Process.GetCurrentProcess();
                            if (my_proc != null)
                            {
                                pname = my_proc.ProcessName;
                            }
                        }
                        catch
                        {
                        }
                    }
                    else if (pname.EndsWith("TMflow*"))
                    {
                        // Any entry ending in "TMflow*" resolves to TMflow, or to TMflow.vshost
                        // when only that one is running at construction time. The choice is made
                        // once, so starting the other variant later is not picked up.
                        try
                        {
                            pname = "TMflow";

                            Process[] tmflow_proc = Process.GetProcessesByName("TMflow");
                            if (tmflow_proc != null && tmflow_proc.Length >= 1)
                            {
                                pname = "TMflow";
                            }
                            else
                            {
                                tmflow_proc = Process.GetProcessesByName("TMflow.vshost");

                                if (tmflow_proc != null && tmflow_proc.Length >= 1)
                                {
                                    pname = "TMflow.vshost";
                                }
                            }
                        }
                        catch
                        {
                            pname = "TMflow";
                        }
                    }
                    else if (pname.EndsWith("TMProxyServer*"))
                    {
                        // This follows the same rule as the TMflow entry. TMProxyServer.vshost is
                        // chosen only if it alone is running now, and any error falls back to the
                        // plain name.
                        try
                        {
                            pname = "TMProxyServer";

                            Process[] tmserver_proc = Process.GetProcessesByName("TMProxyServer");
                            if (tmserver_proc != null && tmserver_proc.Length >= 1)
                            {
                                pname = "TMProxyServer";
                            }
                            else
                            {
                                tmserver_proc = Process.GetProcessesByName("TMProxyServer.vshost");
                                if (tmserver_proc != null && tmserver_proc.Length >= 1)
                                {
                                    pname = "TMProxyServer.vshost";
                                }
                            }
                        }
                        catch
                        {
                            pname = "TMProxyServer";
                        }
                    }

                    // Every resolved name gets a pair of columns, duplicates included. The
                    // ContainsKey checks below make duplicates share one counter, so a name both
                    // in TmResMonitor.txt and under Shadows shows identical values twice.
                    res_monitor_process_name_list.Add(pname);

                    try
                    {
                        if (pname != null && cpuCounter != null && !cpuCounter.ContainsKey(pname))
                        {
                            // The process name is the counter instance name. If creation throws,
                            // no key is added, and GetCpuUsed leaves this column empty.
                            cpuCounter.Add(pname, new PerformanceCounter("Process", "% Processor Time", pname, true));
                        }
                    }
                    catch { }
                    try
                    {
                        if (pname != null && ramCounter != null && !ramCounter.ContainsKey(pname))
                        {
                            ramCounter.Add(pname, new PerformanceCounter("Process", "Working Set - Private", pname, true));
                        }
                    }
                    catch { }
                }
            }

            //
            //Net Adapter
            //
            List<string> network_adapter_names = new List<string>();

            try
            {
                if (res_monitor_adapter_name_list == null)
                {
                    res_monitor_adapter_name_list = new List<string>();
                }
                res_monitor_adapter_name_list.Clear();

                if (netCounter == null)
                {
                    netCounter = new Dictionary<string, NetAdapterCounter>();
                }

                // Interfaces are read once at construction. Adapters that appear later never get a
                // column, but NetworkInterfanceEvent refreshes the status of those already found.
                NetworkInterface[] ifaces = NetworkInterface.GetAllNetworkInterfaces();

                for (int i = 0; i < RES_MONITOR_NADAPTER.Length; i++)
                {
                    if (!String.IsNullOrEmpty(RES_MONITOR_NADAPTER[i]))
                    {
                        try
                        {
                            foreach (var ifinfo in ifaces)
                            {
                                try
                                {
                                    if (ifinfo == null || ifinfo.Description == null) continue;

                                    // Because the outer loop runs over RES_MONITOR_NADAPTER,
                                    // adapters are ordered by that list and not by system order.
                                    // One interface whose description starts with two entries
                                    // would be added twice.
                                    if (ifinfo.Description.StartsWith(RES_MONITOR_NADAPTER[i]))
                                    {
                                        string instance_name = NetAdapterCounter.NetAdapterNameToInstanceName(ifinfo.Description);

                                        NetAdapterCounter counter = new NetAdapterCounter(instance_name);
                                        counter.UpdateStatus(ifinfo);

                                        // The two lists grow in parallel, because the header code
                                        // reads network_adapter_names[i] for
                                        // res_monitor_adapter_name_list[i]. If netCounter.Add
                                        // throws for a repeated instance name, both lists keep the
                                        // entry, and that column reads the first counter stored
                                        // under the name.
                                        network_adapter_names.Add(ifinfo.Description);
                                        res_monitor_adapter_name_list.Add(instance_name);
                                        netCounter.Add(instance_name, counter);
                                    }
                                } catch { }
                            }
                        }
                        catch { }
                    }
                }

                

                // Both events share one handler, which only refreshes the status of already-known
                // adapters.
                NetworkChange.NetworkAddressChanged += NetworkInterfanceEvent;
                NetworkChange.NetworkAvailabilityChanged += NetworkInterfanceEvent;
            }
            catch { }

            #region _res_logger
            if (_res_logger != null)
            {
                _res_logger.LogFolder = LOG_FOLDER;
                _res_logger.LogExtension = ".csv";

                StringBuilder columnSB = new StringBuilder();
                // The five fixed columns after Time appear in the same order in which
                // GetResourceUsed appends cpu_total, ram_available, commit_limit, committed_bytes
                // and isr.
                columnSB.Append("Time,CPU(%),Available(KB),CommitLimit(MB),CommittedBytes(MB),ISR(%)");

                for (int i = 0; i < res_monitor_process_name_list.Count; i++)
                {
                    if (!String.IsNullOrEmpty(res_monitor_process_name_list[i]))
                    {
                        string pname = res_monitor_process_name_list[i];

                        columnSB.Append(",");
                        columnSB.Append(pname + "(%)");
                        columnSB.Append(",");
                        columnSB.Append(pname + "(KB)");
                    }
                }

                //
                //網路傳輸網卡型號
                //
                List<string[]> col_pinfos = null;
                // Hardware info is requested only when at least one adapter was matched. On
                // failure col_pinfos stays null, and columns keep the plain instance name.
                try { if (network_adapter_names.Count > 0) { col_pinfos = ComputerInfo.GetNetAdapterHardwareInfo(); } }
                catch { }
                for (int i = 0; i < res_monitor_adapter_name_list.Count; i++)
                {
                    if (!String.IsNullOrEmpty(res_monitor_adapter_name_list[i]))
                    {
                        string stat_name = res_monitor_adapter_name_list[i];

                        try
                        {
                            string ifce_descr = network_adapter_names[i];
                            for (int j = 0; col_pinfos != null && j < col_pinfos.Count; j++)
                            {
                                string[] nwinfo = col_pinfos[j];
                                if (nwinfo != null)
                                {
                                    // A hardware row matches when its first field equals the full
                                    // adapter description and its second starts with "PCI". The
                                    // second field is then appended after ";" to the column name,
                                    // and each matching row appends again.
                                    if (nwinfo[0] == ifce_descr && nwinfo[1].StartsWith("PCI"))
                                    {
                                        stat_name = stat_name + ";" + nwinfo[1];
                                    }
                                }
                            }
                        }
                        catch { }


                        columnSB.Append(",");
                        columnSB.Append(stat_name + "(%)");
                    }
                }
                // Disk(B) is filled only on rows where freesize is true. Other rows end one field
                // earlier than this header.
                columnSB.Append(",Disk(B)");
                columnSB.Append(Environment.NewLine);

                _res_logger.LogHeader = columnSB.ToString();
            }
            #endregion
            
            
            // In the constructor the thread field is still null, so exactly one sampling thread
            // starts per instance.
            if (_res_thread != null) return;

            _res_thread = new Thread(this.ResThread);
            // As a background thread it does not keep the process alive on exit, even if Dispose
            // is never called.
            _res_thread.IsBackground = true;
            _res_thread.Start();
        }
        #endregion Singleton

        #region IDisposable Support
        ~ResMonitor()
        {
            Dispose(true);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The disposed flag makes repeat calls no-ops. The exit flag is set before the wait, so
        /// the loop can end on its own and clear _res_thread. If it does not finish within 1200 ms,
        /// about one cycle, the thread is aborted before the counters are released.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
                if (disposing)
                {
                    NetworkChange.NetworkAddressChanged -= NetworkInterfanceEvent;
                    NetworkChange.NetworkAvailabilityChanged -= NetworkInterfanceEvent;
                    set_exit_event();

                    if (_res_logger != null)
                    {
                        _res_logger.Dispose();
                    }
                    // log checks _res_logger for null, so a row the thread completes after this
                    // point is not written to file.
                    _res_logger = null;

                    try
                    {
                        bool ret = SpinWait.SpinUntil(delegate ()
                        {
                            return (_res_thread == null);
                        }, 1200);

                        if (ret == false)
                        {
                            if (_res_thread != null)
                            {
                                _res_thread.Abort();
                            }
                        }
                        foreach (var counter in cpuCounter.Values.Concat(ramCounter.Values)) counter.Dispose();
                    }
                    catch { }
                }

                this.disposed = true;
            }
        }
        #endregion IDisposable Support

        /// <summary>
        /// The header is copied once, at the time of the call, and every later row is appended by
        /// log from the sampling thread. Rows logged before this call are not copied, and passing
        /// null stops copying.
        /// </summary>
        public void Initialize(StringBuilder esb)
        {
            event_sb = esb;

            if (event_sb != null && _res_logger != null)
            {
                event_sb.Append(_res_logger.LogHeader);
            }
        }

        //==============================================================================
        // Net Adapter event
        //==============================================================================
        private void NetworkInterfanceEvent(object sender, EventArgs e)
        {
            // For each monitored instance name, the current interfaces are scanned. The first
            // interface whose converted description equals the name updates that counter. Names
            // with no matching interface keep their last status.
            try
            {
                NetworkInterface[] ifaces = NetworkInterface.GetAllNetworkInterfaces();

                for (int i = 0; i < res_monitor_adapter_name_list.Count; i++)
                {
                    if (!String.IsNullOrEmpty(res_monitor_adapter_name_list[i]))
                    {
                        string stat_name = res_monitor_adapter_name_list[i];

                        try
                        {
                            foreach (var ifinfo in ifaces)
                            {
                                try
                                {
                                    if (ifinfo == null || ifinfo.Description == null) continue;

                                    if (NetAdapterCounter.NetAdapterNameToInstanceName(ifinfo.Description) != stat_name) continue;

                                    NetAdapterCounter counter = null;
                                    if (netCounter != null && stat_name != null && netCounter.TryGetValue(stat_name, out counter) && counter != null)
                                    {
                                        counter.UpdateStatus(ifinfo);
                                    } 

                                    break;
                                }
                                catch { }
                            }
                        }
                        catch { }
                    }
                }
            }
            catch { }
        }

        #region res_Monitor

        private void set_exit_event()
        {
            try
            {
                // The flag is a plain field read by the ResThread loop and by GetSleep. The thread
                // notices it after its current sleep, at most 1000 ms, or at the next 30 ms
                // GetSleep.
                _res_exit_event = true;
            }
            catch { }
        }

        private Thread _res_thread = null;
        private bool _res_exit_event = false;

        private void ResThread()
        {
            try
            {
                // Resetting here gives the counter reads a fresh set of five failures each time
                // the thread starts.
                cpu_invalid_query = 0;
                ram_invalid_query = 0;

                Stopwatch resSW = new Stopwatch();
                Stopwatch waitSW = new Stopwatch();

                resSW.Restart();
                waitSW.Restart();

                while (!_res_exit_event)
                {
                    try
                    {
                        // waitSW was restarted right after the last sleep, so this subtracts the
                        // time spent sampling from a 1200 ms cycle, with the sleep clamped to
                        // 500–1000 ms. For example, 100 ms of work sleeps 1000, 500 ms sleeps 700,
                        // and 900 ms sleeps 500, stretching that cycle to 1400 ms.
                        int wait_period = (int)(1200 - waitSW.ElapsedMilliseconds);
                        if (wait_period >= 1000)
                        {
                            Thread.Sleep(1000);
                        }
                        else if (wait_period < 500)
                        {
                            Thread.Sleep(500);
                        }
                        else
                        {
                            Thread.Sleep(wait_period);
                        }
                        waitSW.Restart();

                        if (_res_exit_event == true) break;

                        // Disk space is logged for the first 5 s, and again once 600000 ms have
                        // passed. That restarts resSW, so the next rows within 5 s also qualify,
                        // giving a burst of about four rows every ten minutes.
                        bool freesize = false;
                        if (resSW.ElapsedMilliseconds <= 5000)
                        {
                            freesize = true;
                        }
                        else if (resSW.ElapsedMilliseconds >= 600000)
                        {
                            freesize = true;
                            resSW.Restart();
                        }

                        GetResourceUsed(freesize);
                    }
                    catch { }
                }

                // Clearing the field is the signal Dispose spins on for up to 1200 ms; GetSleep
                // stops a half-built row once the exit flag is set.
                _res_thread = null;
            }
            catch { }
        }

        /// <summary>
        /// Returns a whole-number percent as text, or an empty string when the process is absent or
        /// the counter is missing or disabled. A per-process value is divided by the core count: on
        /// 8 cores, a raw 200 becomes "25".
        /// </summary>
        private string GetCpuUsed(string ProcName = null, Process[] Procs = null)
        {
            int CPUs = Environment.ProcessorCount;

            // The symbolic keys are system-wide _Total counters, which already report 0–100, so no
            // division by cores is applied.
            if (ProcName == null || ProcName == "#" || ProcName == "!" || ProcName == "@")
            {
                if (ProcName == null) ProcName = "#";
                CPUs = 1;
            }
            else
            {
                Process[] gps = null;

                if (Procs == null)
                {
                    gps = Process.GetProcessesByName(ProcName);
                }
                else
                {
                    gps = Procs;
                }

                bool pex = false;

                // A process must exist by exact name in the snapshot. Otherwise its field is empty
                // rather than a stale or zero value, and the shared failure count is left
                // unchanged.
                if (gps != null)
                {
                    foreach (Process p in gps)
                    {
                        if (p != null && p.ProcessName == ProcName)
                        {
                            pex = true;
                            break;
                        }
                    }
                }
                if (pex == false) return String.Empty;
            }

            string value = String.Empty;

            // PERF_100NSEC_TIMER_INV
            // https://msdn.microsoft.com/en-us/library/windows/desktop/aa371890(v=vs.85).aspx
            // https://msdn.microsoft.com/en-us/library/windows/desktop/aa372694(v=vs.85).aspx
            if (cpu_invalid_query < 5)
            {
                // A success on any key resets the shared count, and an exception on any key raises
                // it. Once five consecutive reads throw, no CPU value is queried again until the
                // thread restarts.
                try
                {
                    if (cpuCounter != null && cpuCounter.ContainsKey(ProcName))
                    {
                        // A missing key leaves value empty but still counts as a success. Rate
                        // counters read 0 on their first NextValue, so the first row's CPU figures
                        // are 0.
                        value = (cpuCounter[ProcName].NextValue() / CPUs).ToString("0");
                    }
                    cpu_invalid_query = 0;
                }
                catch
                {
                    cpu_invalid_query++;
                }
            }

            return value;
        }

        /// <summary>
        /// The divisor converts bytes. "#" and process private working sets are divided by 1024 to
        /// give KB, so 4294967296 available bytes gives "4194304". "!" and "@" are divided by
        /// 1048576 to give MB, so a 17179869184 commit limit gives "16384".
        /// </summary>
        private string GetRamUsed(string ProcName = null, Process[] Procs = null)
        {
            int CPUs = 1024;

            if (ProcName == null || ProcName == "#" || ProcName == "!" || ProcName == "@" || ProcName == "$")
            {
                if (ProcName == null) ProcName = "#";
                if (ProcName == "!" || ProcName == "@")
                {
                    CPUs = 1024 * 1024;
                }
                if (ProcName == "$")
                {
                    CPUs = 1;
                }
            }
            else
            {
                Process[] gps = null;

                if (Procs == null)
                {
                    // Without a supplied snapshot a fresh process lookup is made. GetResourceUsed
                    // passes its own snapshot for process names, and calls for the totals skip
                    // this branch.
                    gps = Process.GetProcessesByName(ProcName);
                }
                else
                {
                    gps = Procs;
                }

                bool pex = false;

                if (gps != null)
                {
                    foreach (Process p in gps)
                    {
                        if (p != null && p.ProcessName == ProcName)
                        {
                            pex = true;
                            break;
                        }
                    }
                }
                if (pex == false) return String.Empty;
            }

            string value = String.Empty;

            // This uses the same shared five-failure cutoff as GetCpuUsed, but with its own
            // counter, so RAM columns can keep working after CPU columns go blank.
            if (ram_invalid_query < 5)
            {
                try
                {
                    if (ramCounter != null && ramCounter.ContainsKey(ProcName))
                    {
                        value = (ramCounter[ProcName].NextValue() / CPUs).ToString("0");
                    }

                    ram_invalid_query = 0;
                }
                catch
                {
                    ram_invalid_query++;
                }

            }

            return value;
        }

        /// <summary>
        /// Returns true once the exit flag is set, so GetResourceUsed drops a partly built row.
        /// </summary>
        private bool GetSleep()
        {
            Thread.Sleep(30);
            if (_res_exit_event) return true;
            return false;
        }

        /// <summary>
        /// Each row costs 6 fixed pauses, plus 2 per process name, 1 per adapter and 1 final pause.
        /// For example, 13 processes and 2 adapters give 35 pauses, about 1050 ms, which leaves
        /// ResThread its minimum 500 ms sleep.
        /// </summary>
        private void GetResourceUsed(bool freesize = false)
        {
            try
            {
                // One snapshot serves every per-process existence check in this row, so a process
                // started mid-row is seen only in the next row.
                Process[] process_infos = Process.GetProcesses();
                // Each 30 ms pause spreads the counter reads; a true result means the monitor is
                // stopping and the row is dropped.
                if (GetSleep()) return;

                string isr_part = GetCpuUsed("!", process_infos);
                int isr_from = 0;
                // A failed or empty read parses to 0, so the ISR column is always a number. For
                // example, DPC "3" plus interrupt "1" logs 4.
                int.TryParse(isr_part, out isr_from);

                if (GetSleep()) return;
                isr_part = GetCpuUsed("@", process_infos);
                int isr_to = 0;
                int.TryParse(isr_part, out isr_to);
                int isr = isr_from + isr_to;

                if (GetSleep()) return;
                string cpu_total = GetCpuUsed("#", process_infos);
                if (GetSleep()) return;

                string ram_available = GetRamUsed("#");
                if (GetSleep()) return;
                string commit_limit = GetRamUsed("!");
                if (GetSleep()) return;
                string committed_bytes = GetRamUsed("@");

                // process_cpu and process_ram are sized to the process list, and every entry starts empty
                // so the column count always matches the header built in the constructor.
                string[] process_cpu = new string[res_monitor_process_name_list.Count];
                string[] process_ram = new string[res_monitor_process_name_list.Count];

                for (int i = 0; i < res_monitor_process_name_list.Count; i++)
                {
                    process_cpu[i] = String.Empty;
                    process_ram[i] = String.Empty;

                    if (!String.IsNullOrEmpty(res_monitor_process_name_list[i]))
                    {
                        try
                        {
                            string pname = res_monitor_process_name_list[i];

                            if (GetSleep()) return;
                            process_cpu[i] = GetCpuUsed(pname, process_infos);
                            if (GetSleep()) return;
                            process_ram[i] = GetRamUsed(pname, process_infos);
                        }
                        catch { }
                    }
                }

                string[] netTraffic = new string[res_monitor_adapter_name_list.Count];
                for (int i = 0; i < res_monitor_adapter_name_list.Count; i++)
                {
                    netTraffic[i] = String.Empty;

                    if (!String.IsNullOrEmpty(res_monitor_adapter_name_list[i]))
                    {
                        try
                        {
                            string stat_name = res_monitor_adapter_name_list[i];
                            if (GetSleep()) return;

                            // A missing key throws and is caught, leaving this adapter's field
                            // empty while the row keeps its column count.
                            netTraffic[i] = netCounter[stat_name].UsePercent();
                        }
                        catch { }
                    }
                }
                if (GetSleep()) return;

                StringBuilder sb = new StringBuilder();
                // Fields are written in header order. An empty string still gets its comma, so a
                // missing value becomes a blank field rather than a shifted column.
                sb.Append(cpu_total);
                sb.Append(",");
                sb.Append(ram_available);
                sb.Append(",");
                sb.Append(commit_limit);
                sb.Append(",");
                sb.Append(committed_bytes);
                sb.Append(",");
                sb.Append(isr.ToString());

                for (int i = 0; i < res_monitor_process_name_list.Count; i++)
                {
                    sb.Append(",");
                    sb.Append(process_cpu[i]);
                    sb.Append(",");
                    sb.Append(process_ram[i]);
                }

                for (int i = 0; i < res_monitor_adapter_name_list.Count; i++)
                {
                    sb.Append(",");
                    sb.Append(netTraffic[i]);
                }

                if (freesize)
                {
                    sb.Append(",");
                    // Free space goes last to line up with the trailing Disk(B) header column.
                    sb.Append(PublicFUN.GetFreeSpace(Environment.CurrentDirectory));
                }

                log(sb.ToString());
            }
            catch { }
        }

        /// <summary>
        /// Measures the gap between consecutive logged rows. It is created on the first row, so
        /// that row never carries a hold note.
        /// </summary>
        private Stopwatch timeSW = null;
        void log(string msg)
        {
            try
            {
                if (_res_logger != null && msg != null)
                {
                    StringBuilder LogData = new StringBuilder();
                    string holdLog = String.Empty;

                    if (timeSW == null)
                    {
                        timeSW = new Stopwatch();
                        timeSW.Start();
                    }

                    // A gap of 6000 ms or more since the previous row adds one extra field. For
                    // example, a row logged 7500 ms after the last one ends with ",Hold 6000ms
                    // 7500" plus any fractional digits.
                    if (timeSW.Elapsed.TotalMilliseconds >= 6000)
                    {
                        string message = "Hold 6000ms " + timeSW.Elapsed.TotalMilliseconds.ToString();

                        holdLog = "," + message;
                    }

                    timeSW.Restart();

                    // The time of day without a date becomes the Time column, matching the first
                    // header field.
                    LogData.Append(DateTime.Now.ToString("HH:mm:ss.fff"));
                    LogData.Append(",");

                    LogData.Append(msg);
                    LogData.Append(holdLog);
                    LogData.Append(Environment.NewLine);

                    string logMsg = LogData.ToString();

                    _res_logger.log(logMsg);

                    if (event_sb != null)
                    {
                        // The same timestamped line that goes to the file is copied into the
                        // caller's buffer and then echoed to the console.
                        event_sb.Append(LogData);
                    }

                    Console.Write(logMsg);
                }
            }
            catch { }
        }
        #endregion res_Monitor
    }
}
