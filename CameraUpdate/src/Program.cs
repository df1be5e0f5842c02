/*
 * Prepares connected cameras and pushes a firmware package to each one, then writes OK to
 * RESULT.TXT for an outside check. Main first refreshes three driver files in a fixed folder, then
 * reads the version of a device DLL and runs DiscoveryTask on a background thread. DiscoveryTask
 * reads a serial number from each enumerated port and starts one GetDeviceTask thread per new
 * serial. Each GetDeviceTask picks a package by comparing the DLL's build part with a per-model
 * table. It then updates the camera and waits for it to reboot. The threads share Global's
 * factory, its serial list and the version info, which Main must set before discovery starts.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using CppDeviceFunc;

namespace CameraUpdate
{
    class Program
    {
        /// <summary>
        /// Holds the state that Main, DiscoveryTask and every GetDeviceTask thread share, along
        /// with the native logging entry point that LOGX and LOGV call.
        /// </summary>
        public static class Global
        {
            /// <summary>
            /// Main assigns this before any device thread starts, and GetDeviceTask reads its
            /// ProductBuildPart to choose a package.
            /// </summary>
            public static FileVersionInfo devicedllVersionInfo;

            [DllImport("ExternCall264.dll", CallingConvention = CallingConvention.Cdecl)]
            public static extern void LOGX2(int x, string str);

            public static object lockObj = new object();
            public static object lockResult = new object();
            public static CsFactoryB Factory = new CsFactoryB();
            /// <summary>
            /// Holds the serials already handed to a GetDeviceTask thread, so a serial that appears
            /// on two ports gets only one update thread.
            /// </summary>
            public static List<uint> MyConnect_uint = new List<uint>();
            public static bool fg_Discovery = true;
        }

        /// <summary>
        /// The result file is written on both branches below: here when the DLL is missing, and
        /// otherwise by DiscoveryTask or the device threads.
        /// </summary>
        static void Main(string[] args)
        {
            string Soc = "2000009";
            string driver = "ndislwf.sys";
            string INF = "netlwf.inf";
            string cat = "netlwf.cat";
            string FilterDriverUpdate = @"d:\TRI_Camera_Driver";
            string FilterDriverUpdate_src = Path.Combine(FilterDriverUpdate, driver);
            string FilterDriverUpdate_inf = Path.Combine(FilterDriverUpdate, INF);
            string FilterDriverUpdate_cat = Path.Combine(FilterDriverUpdate, cat);

            string cur = Directory.GetCurrentDirectory();
            OperatingSystem osInfo = Environment.OSVersion;
            // The source driver files sit under the working directory, in a folder named after
            // Soc.
            string _driver = @"Driver\" + Soc + @"\win10\x64\" + driver;
            string _INF = @"Driver\" + Soc + @"\win10\x64\" + INF;
            string _cat = @"Driver\" + Soc + @"\win10\x64\" + cat;
            string legacyPath = @"d:\\Evdania Robot\\TM flow\\Vision\\device64.dll";
            string File_driver = Path.Combine(cur, _driver);
            string File_INF = Path.Combine(cur, _INF);
            string File_cat = Path.Combine(cur, _cat);

            // Files are copied only when the OS reports version 6.2, the destination driver
            // already exists and the source driver exists; copies overwrite. The INF and CAT
            // sources are not checked, so only the driver file's presence gates all three copies.
            if (osInfo.Version.Major == 6 && osInfo.Version.Minor == 2 && File.Exists(FilterDriverUpdate_src) && File.Exists(File_driver))
            {
                File.Copy(File_driver, FilterDriverUpdate_src, true);
                File.Copy(File_INF, FilterDriverUpdate_inf, true);
                File.Copy(File_cat, FilterDriverUpdate_cat, true);
            }

            if (File.Exists(legacyPath))
            {
                // This must happen before the discovery thread starts, because GetDeviceTask reads
                // it without a null check.
                Global.devicedllVersionInfo = FileVersionInfo.GetVersionInfo(legacyPath);

                Thread t_Discovery = new Thread(DiscoveryTask);
                t_Discovery.IsBackground = true;
                t_Discovery.Start();

                // After three seconds Main joins a still-running discovery thread. Because the
                // thread is a background thread, Main must stay alive until it ends or the thread
                // would be killed when the process exits.
                Thread.Sleep(3000);

                if (t_Discovery.IsAlive)
                {
                    LOGX("t_Discovery.Join!");
                    t_Discovery.Join();
                }

                // Terminate runs only after discovery and every device thread it joined have
                // finished.
                Global.Factory.Terminate();
            }
            else
            {
                LOGV("No TRI Camera dll in vision path!");
                Global.Factory.Terminate();

                RESULT_OUTPUT("OK"); //設定輸出給外部check的文字
            }
        }

        /// <summary>
        /// LOGX writes only to the native log, tagged with the calling managed thread id. LOGV
        /// below also echoes the text to the console.
        /// </summary>
        static void LOGX(string v)
        {
            Global.LOGX2(Thread.CurrentThread.ManagedThreadId, v);
        }

        static void LOGV(string v)
        {
            Global.LOGX2(Thread.CurrentThread.ManagedThreadId, v);
            Console.WriteLine(v);
        }

        static void DiscoveryTask()
        {
            uint Count = 0;
            List<string> ports = new List<string>();
            List<Thread> t_PlugIn = new List<Thread>();

            ports.Clear();
            t_PlugIn.Clear();

            {
                // Enumerate fills Count and ports in a single call; the loop below works from the
                // strings in ports, not from Count.
                Global.Factory.Enumerate(ref Count, ports);

                if (Count > 0)
                {
                    foreach (string item in ports)
                    {
                        uint _SN;
                        // Each port string is split on spaces, and the second token is taken as
                        // the camera's serial number. Entries whose token does not parse as a uint
                        // are skipped silently.
                        List<string> loServiceName = new List<string>(item.Split(' ')); //USB_{a8f8db5e-5e91-4b1f-9347-a88549a36b2f} 2000059
                        if (uint.TryParse(loServiceName[1], out _SN)) //2000059
                        {
                            // When a serial is already in the list, no second thread starts, so
                            // each camera is updated at most once per run.
                            if (Global.MyConnect_uint.Exists(x => x == _SN) == false)
                            {
                                Global.MyConnect_uint.Add(_SN);
                                Thread t = new Thread(GetDeviceTask);
                                t.IsBackground = true;
                                t.Start(_SN);
                                lock (Global.lockObj)
                                {
                                    t_PlugIn.Add(t);
                                }
                            }
                        }
                    }
                }
                else
                {
                    ports.Add("No Device!");

                    LOGV("No TRI Camera!");

                    // When no camera is found, the result is written here, because no
                    // GetDeviceTask will run to write it.
                    RESULT_OUTPUT("OK"); //設定輸出給外部check的文字
                }

                // Joining every device thread keeps DiscoveryTask, and so Main, waiting until all
                // updates have ended.
                foreach (Thread t in t_PlugIn)
                {
                    t.Join();
                }

                LOGX("Exit Discovery thread!");
            }
        }

        static void RESULT_OUTPUT(string v)
        {
            lock (Global.lockResult)
            {
                // FileMode.Create truncates, so each call replaces the result rather than adding
                // to it; lockResult keeps camera threads from opening the file at the same time.
                FileStream fp = new FileStream(@".\\RESULT.TXT", FileMode.Create);
                StreamWriter sw = new StreamWriter(fp);
                sw.Write(v.ToUpper()); //輸出給外部check的文字
                sw.Flush();
                sw.Close();
                fp.Close();
            }
        }

        /////////////////////////////////////////////////////////////////

        internal class CsDevice : CsDeviceB
        {
            /// <summary>
            /// Holds the serial passed to the thread. strSN is filled from the device's Serial
            /// property after login.
            /// </summary>
            public uint _SN;
            public string strSN;

            public CsDevice() : base()
            {
                _SN = 0;
                strSN = "";
            }
        }

        /// <summary>
        /// Runs on its own thread for one serial. It logs in, picks a package for the model and
        /// updates the camera, then logs out and writes OK whatever the outcome.
        /// </summary>
        static unsafe void GetDeviceTask(object state)
        {
            Dictionary<uint, string> BinV = new Dictionary<uint, string>();
            CsDevice tp = new CsDevice();
            uint _SN = (uint)state;
            bool fg_Model = false;

            API result = tp.DeviceLogin(_SN);
            // strSN is read before the login result is checked, so it is set even when login
            // fails.
            tp.strSN = tp.Serial.ToString();

            if (result == API.API_OK)
            {
                LOGX(tp.uiname + " Login OK!");

                BinV.Clear();
                uint Camera_VerValue;
                API retval;

                // The version is read into a stack local through a pointer, which is why the
                // method is unsafe. Only the return code decides whether to go on.
                retval = tp.GetCameraVer(&Camera_VerValue);

                if (retval == API.API_OK)
                {
                    /////////////////////////////////////////////////////////////////

                    if (tp.IsModel(eM.GS054))
                    {
                        // The keys are listed in ascending order within each model's table and are
                        // compared below with the DLL's build part.
                        BinV.Add(0x3C, "header-ZGC054B-ZGC054B-1.0.1.0-0x43731c6d.pck");
                        BinV.Add(0x3E, "header-ZGC054B-ZGC054B-1.0.2.0-0x43768e39.pck");
                        BinV.Add(0x3F, "header-ZGC054B-ZGC054B-1.0.3.0-0x4385df5b.pck");
                        BinV.Add(0x42, "header-ZGC054B-ZGC054B-1.0.5.0-0x4387dd8c.pck");
                        BinV.Add(0x44, "header-ZGC054B-ZGC054B-1.0.6.0-0x438b31bb.pck");
                        BinV.Add(0x47, "header-ZGC054B-ZGC054B-1.0.7.0-0x438b64a4.pck");
                        BinV.Add(0x48, "header-ZGC054B-ZGC054B-1.0.8.0-0x438b446b.pck");
                        BinV.Add(0x49, "header-ZGC054B-ZGC054B-1.0.9.0-0x438c5e33.pck");
                        BinV.Add(0x4D, "header-ZGC054B-ZGC054B-1.0.11.0-0x437c8169.pck");
                        fg_Model = true;
                    }
                    else if (tp.IsModel(eM.GS053))
                    {
                        BinV.Add(0x39, "header-ZGC053B-ZGC053B-1.0.11.0-0x437d48f8.pck");
                        BinV.Add(0x3C, "header-ZGC053B-ZGC053B-1.0.12.0-0x437db4bd.pck");
                        BinV.Add(0x3E, "header-ZGC053B-ZGC053B-1.0.13.0-0x437feb75.pck");
                        BinV.Add(0x3F, "header-ZGC053B-ZGC053B-1.0.14.0-0x438eb3c5.pck");
                        BinV.Add(0x42, "header-ZGC053B-ZGC053B-1.0.16.0-0x4390ab1a.pck");
                        BinV.Add(0x44, "header-ZGC053B-ZGC053B-1.0.17.0-0x4393c9d8.pck");
                        BinV.Add(0x47, "header-ZGC053B-ZGC053B-1.0.18.0-0x4393c30b.pck");
                        BinV.Add(0x48, "header-ZGC053B-ZGC053B-1.0.19.0-0x439445f7.pck");
                        BinV.Add(0x49, "header-ZGC053B-ZGC053B-1.0.20.0-0x43964325.pck");
                        fg_Model = true;
                    }
                    else
                    {
                        LOGV("Not 054 or 053!");
                    }

                    /////////////////////////////////////////////////////////////////

                    if (fg_Model)
                    {
                        LOGV("File: " + Global.devicedllVersionInfo.FileDescription + ", Version number: " + Global.devicedllVersionInfo.FileVersion);

                        uint clientVer = (uint)Global.devicedllVersionInfo.ProductBuildPart;
                        string SocFile = "";

                        // Each key at or below clientVer overwrites SocFile, so the last
                        // qualifying key in enumeration order wins. For example, a GS054 with
                        // clientVer 0x45 qualifies 0x3C through 0x44, which leaves the 0x44
                        // package when the keys are enumerated in the order added. A clientVer
                        // below every key leaves SocFile empty.
                        foreach (uint Ver in BinV.Keys)
                        {
                            if (clientVer >= Ver)
                            {
                                SocFile = BinV[Ver];
                            }
                        }
                        LOGV("client dll version: " + clientVer + ", SocFile : " + SocFile);

                        /////////////////////////////////////////////////////////////////

                        if (SocFile != "")
                        {
                            // 1000 * 60 * 5 = 300000 ms. This budget covers both waits together,
                            // because TimeoutMS carries the first wait's time into the reboot
                            // loop.
                            uint mTimeout = 1000 * 60 * 5; // maximum timeout 5mins
                            long TimeoutMS = 0;
                            Stopwatch sw = new Stopwatch();
                            sw.Reset();
                            sw.Start();

                            // The stopwatch started just before this call, so the update's own
                            // duration also counts toward the budget.
                            eSoc ret = tp.Update_SoCFW(UM.CameraInt, SocFile, true);

                            LOGV("#" + tp.strSN + " UpdateFW status: " + ret.ToString());

							if (ret == eSoc.Pass)
							{
								// After a passed update it waits, polling once a second and at
								// most the five-minute budget, until the camera drops off the
								// link, and only then does the reboot wait begin.
								while (sw.ElapsedMilliseconds < mTimeout)
								{
									if (tp.IsDisconnect())
									{
										break;
									}
									SpinWait.SpinUntil(() => false, 1000);
								}

								sw.Stop();

								TimeoutMS += sw.ElapsedMilliseconds;

								// Every two seconds the loop checks whether the camera is back. If
								// it is, the loop logs in again, compares the checksum of the
								// chosen package and stops. For example, if dropping off the link
								// took 40 s, about 260 s, or roughly 130 polls, remain.
								while (TimeoutMS < mTimeout)
								{
									sw.Reset();
									sw.Start();

									Thread.Sleep(2000);

									// When the camera is not yet enumerable, the elapsed slice is
									// still added and a wait message is logged, so the loop ends
									// once the total reaches 300000 ms.
									if (Global.Factory.EnumerateMatchCamera(_SN) == API.API_OK)
									{
										// tc stays NOCONNECT when the camera is found but the new
										// login fails, and the log line then reports that status.
										API tc = API.API_ERROR_NOCONNECT;

										if (tp.DeviceLogin(_SN) == API.API_OK)
										{
											tc = tp.Get_CheckSum_Compare(SocFile);
										}

										sw.Stop();

										TimeoutMS += sw.ElapsedMilliseconds;

										LOGV(_SN.ToString() + " update Done: " + (TimeoutMS / 1000).ToString() + " s, get checksum status: " + tc.ToString());
										break;
									}

									sw.Stop();
									TimeoutMS += sw.ElapsedMilliseconds;

									LOGV("Transfer bin to " + _SN.ToString() + " Done, wait Reboot... " + (TimeoutMS / 1000).ToString() + " s");
								}
							}
							else
                            {
                                sw.Stop();
                                TimeoutMS += sw.ElapsedMilliseconds;

                                LOGV(ret.ToString() + " " + (TimeoutMS / 1000).ToString() + " s");
                            }
                        }
                        else
                        {
                            LOGV("Not find match dll version!");
                        }
                    }
                }
                else
                {
                    LOGV("Read Camera version fail!");
                }

                /////////////////////////////////////////////////////////////////
            }
            else
            {
                LOGX("GetDevice fail!");
            }

            // The thread logs out only from a device that exists and has not dropped off. A camera
            // that has disconnected is left alone.
            if (tp.NotNull() && !tp.IsDisconnect())
            {
                tp.SetTerminate(true);
                tp.DeviceLogout();
            }

            LOGX("Exit GetDeviceTask thread!");

            // Every device thread rewrites the same result file, and the file's lock keeps these
            // writes from overlapping.
            RESULT_OUTPUT("OK"); //設定輸出給外部check的文字
        }
    }
}
