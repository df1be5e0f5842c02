// Stand-in for the camera SDK (namespace CppDeviceFunc): the cameras are devices these machines
// lack. It simulates the cameras listed in cameras.txt in the working folder, one a line:
//     <service> <serial> <model> [<firmware version>]
// e.g. "USB_{a8f8db5e} 2000059 GS054 0x10". Flashing reads the named .pck file from the working
// folder, keeps its checksum, and the camera reboots: it drops off the bus and comes back
// CAMERA_REBOOT_MS milliseconds later (default 3000), so the session that flashed it is lost.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace CppDeviceFunc
{
    public enum API { API_OK, API_ERROR_NOCONNECT, API_ERROR_NOT_LOGIN, API_ERROR_CHECKSUM }

    public enum eM { GS054, GS053, GS050 }

    public enum eSoc { Pass, FileNotFound, ModelMismatch, NoConnect }

    public enum UM { CameraInt }

    /// <summary>One simulated camera; every field is guarded by the Bus lock.</summary>
    internal class SimCamera
    {
        public string Service;
        public uint Serial;
        public eM Model;
        public uint Version;
        public uint FlashedChecksum;
        public int Boots;
        public DateTime OnlineAt = DateTime.MinValue;

        public bool Online { get { return DateTime.Now >= OnlineAt; } }
    }

    internal static class Bus
    {
        public static readonly object Lock = new object();
        private static List<SimCamera> cameras;

        public static List<SimCamera> Cameras
        {
            get
            {
                if (cameras == null)
                {
                    cameras = new List<SimCamera>();
                    if (File.Exists("cameras.txt"))
                    {
                        foreach (string line in File.ReadAllLines("cameras.txt"))
                        {
                            string[] f = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                            if (f.Length < 3) continue;
                            cameras.Add(new SimCamera
                            {
                                Service = f[0],
                                Serial = uint.Parse(f[1]),
                                Model = (eM)Enum.Parse(typeof(eM), f[2]),
                                Version = f.Length > 3 ? Convert.ToUInt32(f[3], 16) : 0,
                            });
                        }
                    }
                }
                return cameras;
            }
        }

        public static SimCamera Find(uint serial)
        {
            return Cameras.Find(c => c.Serial == serial);
        }

        public static uint Checksum(string file)
        {
            uint sum = 0;
            foreach (byte b in File.ReadAllBytes(file))
            {
                sum = sum * 31 + b;
            }
            return sum;
        }

        public static int RebootMs
        {
            get
            {
                int ms;
                return int.TryParse(Environment.GetEnvironmentVariable("CAMERA_REBOOT_MS"), out ms) ? ms : 3000;
            }
        }
    }

    public class CsFactoryB
    {
        public void Enumerate(ref uint count, List<string> ports)
        {
            lock (Bus.Lock)
            {
                count = 0;
                foreach (SimCamera c in Bus.Cameras)
                {
                    if (!c.Online) continue;
                    ports.Add(c.Service + " " + c.Serial);
                    count++;
                }
            }
        }

        public API EnumerateMatchCamera(uint serial)
        {
            lock (Bus.Lock)
            {
                SimCamera c = Bus.Find(serial);
                return c != null && c.Online ? API.API_OK : API.API_ERROR_NOCONNECT;
            }
        }

        public void Terminate()
        {
        }
    }

    public class CsDeviceB
    {
        private SimCamera camera;
        private int sessionBoot;

        public uint Serial { get; private set; }

        public string uiname { get; private set; }

        public API DeviceLogin(uint serial)
        {
            lock (Bus.Lock)
            {
                Serial = serial;
                SimCamera c = Bus.Find(serial);
                if (c == null || !c.Online) return API.API_ERROR_NOCONNECT;
                camera = c;
                sessionBoot = c.Boots;
                uiname = c.Model + " #" + c.Serial;
                return API.API_OK;
            }
        }

        /// <summary>True once the camera this session logged in to has dropped or rebooted.</summary>
        public bool IsDisconnect()
        {
            lock (Bus.Lock)
            {
                return camera == null || !camera.Online || camera.Boots != sessionBoot;
            }
        }

        public unsafe API GetCameraVer(uint* version)
        {
            if (IsDisconnect()) return API.API_ERROR_NOT_LOGIN;
            lock (Bus.Lock)
            {
                *version = camera.Version;
                return API.API_OK;
            }
        }

        public bool IsModel(eM model)
        {
            lock (Bus.Lock)
            {
                return camera != null && camera.Model == model;
            }
        }

        public eSoc Update_SoCFW(UM target, string file, bool reboot)
        {
            if (IsDisconnect()) return eSoc.NoConnect;
            if (!File.Exists(file)) return eSoc.FileNotFound;
            lock (Bus.Lock)
            {
                string code = camera.Model.ToString().Substring(2);
                if (!Path.GetFileName(file).Contains("ZGC" + code)) return eSoc.ModelMismatch;
                camera.FlashedChecksum = Bus.Checksum(file);
                if (reboot)
                {
                    camera.Boots++;
                    camera.OnlineAt = DateTime.Now.AddMilliseconds(Bus.RebootMs);
                }
                return eSoc.Pass;
            }
        }

        public API Get_CheckSum_Compare(string file)
        {
            if (IsDisconnect()) return API.API_ERROR_NOT_LOGIN;
            lock (Bus.Lock)
            {
                return File.Exists(file) && Bus.Checksum(file) == camera.FlashedChecksum ? API.API_OK : API.API_ERROR_CHECKSUM;
            }
        }

        public bool NotNull()
        {
            return camera != null;
        }

        public void SetTerminate(bool terminate)
        {
        }

        public void DeviceLogout()
        {
            lock (Bus.Lock)
            {
                camera = null;
            }
        }
    }
}
