// Stand-in for the cifX fieldbus card's API class (the card is a device these machines lack),
// with only the members TelleVan's cifXDriver uses. It simulates one card, board "cifX0", with one
// communication channel, set up from the environment when the driver is opened:
//   CIFX_FIRMWARE       firmware of channel 0 (default "PROFINET IO Device")
//   CIFX_CHANNEL_ERROR  channel error code the card reports (default 0)
//   CIFX_BUS            "off" for a stopped bus (default on)
// The communication state reaches 4 (operate) only with the host ready and the bus on; then the
// bus partner loops the output area back into the input area.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;

namespace TelleVan
{
    public class cifXUser
    {
        public const byte CHANNEL_UNDEFINED = 0;
        public const byte CHANNEL_NOT_AVAILABLE = 1;
        public const byte CHANNEL_RESERVED = 2;
        public const byte CHANNEL_SYSTEM = 3;
        public const byte CHANNEL_HANDSHAKE = 4;
        public const byte CHANNEL_COMMUNICATION = 5;
        public const byte CHANNEL_APPLICATION = 6;

        public uint CIFX_CONFIGURATION_UNLOCK = 0;
        public uint CIFX_CONFIGURATION_LOCK = 1;
        public uint CIFX_CONFIGURATION_GETLOCKSTATE = 2;
        public uint CIFX_HOST_STATE_NOT_READY = 0;
        public uint CIFX_HOST_STATE_READY = 1;
        public uint CIFX_HOST_STATE_READ = 2;
        public uint CIFX_BUS_STATE_OFF = 0;
        public uint CIFX_BUS_STATE_ON = 1;
        public uint CIFX_BUS_STATE_GETSTATE = 2;
        public uint CIFX_IO_INPUT_AREA = 1;
        public uint CIFX_IO_OUTPUT_AREA = 2;
        public uint CIFX_CMD_READ_DATA = 1;
        public uint CIFX_CMD_WRITE_DATA = 2;

        public struct DRIVER_INFORMATIONtag { }
        public struct BOARD_INFORMATIONtag { public byte[] abBoardName; }
        public struct CHANNEL_INFORMATIONtag
        {
            public byte[] abFWName;
            public uint ulDeviceNumber, ulSerialNumber, ulChannelError, ulIOInAreaCnt, ulIOOutAreaCnt;
        }
        public struct CHANNEL_IO_INFORMATIONtag { public uint ulTotalSize, ulReserved; }
        public struct NETX_COMMON_STATUS_BLOCKtag { public uint ulCommunicationCOS, ulCommunicationState; }
        public struct NETX_CONTROL_BLOCKtag { public uint ulApplicationCOS, ulDeviceWatchdog; }
        public struct SYSTEM_CHANNEL_INFORMATIONtag { public uint ulDeviceNumber, ulSerialNumber; }
        public struct SYSTEM_CHANNEL_INFO_BLOCKtag { public uint ulDeviceNumber, ulSerialNumber; }
        public struct SYSTEM_CHANNEL_SYSTEM_CONTROL_BLOCKtag { }
        public struct SYSTEM_CHANNEL_SYSTEM_STATUS_BLOCKtag { public uint ulSystemCOS, ulSystemStatus; }
        public struct CIFX_DIRECTORYENTRYtag { public uint hList; public byte[] szFilename; public byte bFiletype; public uint ulFilesize; }

        public static DRIVER_INFORMATIONtag DriverInformation;
        public static BOARD_INFORMATIONtag BoardInformation;
        public static CHANNEL_INFORMATIONtag ChannelInformation;
        public static CHANNEL_IO_INFORMATIONtag ChannelIOInformation;
        public static NETX_COMMON_STATUS_BLOCKtag ChannelCommonStatusBlock;
        public static SYSTEM_CHANNEL_INFORMATIONtag SystemChannelInformation;
        public static SYSTEM_CHANNEL_INFO_BLOCKtag SystemchannelSystemInfoBlock;
        public static SYSTEM_CHANNEL_SYSTEM_CONTROL_BLOCKtag SystemChannelSystemControlBlock;
        public static SYSTEM_CHANNEL_SYSTEM_STATUS_BLOCKtag SystemChannelSystemStatusBlock;
        public static CIFX_DIRECTORYENTRYtag CifXdirectoryEntry;
        public static string ActiveBoard = string.Empty;
        public static int ActiveChannel = 0;

        /// <summary>System channel information block: one row a channel (type, flags, states, sizes).</summary>
        public byte[,] abInfoBlock = new byte[8, 16];

        private const string BoardName = "cifX0";
        private const uint DeviceNumber = 1250100, SerialNumber = 20345, AreaSize = 64;

        // The simulated card, shared by every instance as the one device is.
        private static bool driverOpen, sysdeviceOpen, channelOpen, hostReady, configLocked, busOn;
        private static string firmware;
        private static uint channelError;
        private static byte[] inputArea = new byte[AreaSize], outputArea = new byte[AreaSize];
        private static readonly Dictionary<string, byte[]> sysdeviceFiles = new Dictionary<string, byte[]>(), channelFiles = new Dictionary<string, byte[]>();
        private static int sysdeviceFileIndex, channelFileIndex;

        private static uint CommunicationState
        {
            get { return !channelOpen || !hostReady ? 0u : busOn ? 4u : 2u; }
        }

        public int xDriverOpen()
        {
            firmware = Environment.GetEnvironmentVariable("CIFX_FIRMWARE") ?? "PROFINET IO Device";
            channelError = Convert.ToUInt32(Environment.GetEnvironmentVariable("CIFX_CHANNEL_ERROR") ?? "0");
            busOn = Environment.GetEnvironmentVariable("CIFX_BUS") != "off";
            driverOpen = true;
            return cifxBase.CIFX_NO_ERROR;
        }

        public int xDriverClose()
        {
            if (!driverOpen) return cifxBase.CIFX_DRV_NOT_OPENED;
            driverOpen = false;
            return cifxBase.CIFX_NO_ERROR;
        }

        public int xDriverGetInformation()
        {
            if (!driverOpen) return cifxBase.CIFX_DRV_NOT_OPENED;
            DriverInformation = new DRIVER_INFORMATIONtag();
            return cifxBase.CIFX_NO_ERROR;
        }

        public int xDriverEnumBoards(uint board)
        {
            if (!driverOpen) return cifxBase.CIFX_DRV_NOT_OPENED;
            if (board > 0) return cifxBase.CIFX_NO_MORE_ENTRIES;
            BoardInformation = new BOARD_INFORMATIONtag { abBoardName = Name(BoardName, 16) };
            return cifxBase.CIFX_NO_ERROR;
        }

        public int xDriverEnumChannels(uint board, uint channel)
        {
            if (!driverOpen) return cifxBase.CIFX_DRV_NOT_OPENED;
            if (board > 0) return cifxBase.CIFX_INVALID_BOARD;
            if (channel > 0) return cifxBase.CIFX_NO_MORE_ENTRIES;
            FillChannelInformation();
            return cifxBase.CIFX_NO_ERROR;
        }

        public int xDriverRestartDevice(ref string deviceName)
        {
            if (!driverOpen) return cifxBase.CIFX_DRV_NOT_OPENED;
            if (deviceName.TrimEnd('\0') != BoardName) return cifxBase.CIFX_INVALID_BOARD;
            channelOpen = hostReady = configLocked = false;
            return cifxBase.CIFX_NO_ERROR;
        }

        public int xSysdeviceOpen(string board)
        {
            if (!driverOpen) return cifxBase.CIFX_DRV_NOT_OPENED;
            if (board != BoardName) return cifxBase.CIFX_INVALID_BOARD;
            sysdeviceOpen = true;
            return cifxBase.CIFX_NO_ERROR;
        }

        public int xSysdeviceClose()
        {
            if (!sysdeviceOpen) return cifxBase.CIFX_INVALID_HANDLE;
            sysdeviceOpen = false;
            return cifxBase.CIFX_NO_ERROR;
        }

        public int xSysdeviceInfo(uint command)
        {
            if (!sysdeviceOpen) return cifxBase.CIFX_INVALID_HANDLE;
            switch (command)
            {
                case 1: SystemChannelInformation = new SYSTEM_CHANNEL_INFORMATIONtag { ulDeviceNumber = DeviceNumber, ulSerialNumber = SerialNumber }; break;
                case 2: SystemchannelSystemInfoBlock = new SYSTEM_CHANNEL_INFO_BLOCKtag { ulDeviceNumber = DeviceNumber, ulSerialNumber = SerialNumber }; break;
                case 3:
                    abInfoBlock = new byte[8, 16];
                    abInfoBlock[0, 0] = CHANNEL_SYSTEM;
                    abInfoBlock[1, 0] = CHANNEL_HANDSHAKE;
                    abInfoBlock[2, 0] = CHANNEL_COMMUNICATION;
                    abInfoBlock[2, 5] = (byte)(hostReady ? 1 : 0);
                    abInfoBlock[2, 6] = (byte)(busOn ? 1 : 0);
                    break;
                case 4: SystemChannelSystemControlBlock = new SYSTEM_CHANNEL_SYSTEM_CONTROL_BLOCKtag(); break;
                case 5: SystemChannelSystemStatusBlock = new SYSTEM_CHANNEL_SYSTEM_STATUS_BLOCKtag { ulSystemStatus = 1 }; break;
                default: return cifxBase.CIFX_INVALID_COMMAND;
            }
            return cifxBase.CIFX_NO_ERROR;
        }

        public int xSysdeviceReset(uint timeout)
        {
            if (!sysdeviceOpen) return cifxBase.CIFX_INVALID_HANDLE;
            channelOpen = hostReady = configLocked = false;
            return cifxBase.CIFX_NO_ERROR;
        }

        public int xSysdeviceFindFirstFile(uint channel, ref UIntPtr find)
        {
            if (!sysdeviceOpen) return cifxBase.CIFX_INVALID_HANDLE;
            sysdeviceFileIndex = 0;
            return NextFile(sysdeviceFiles, ref sysdeviceFileIndex);
        }

        public int xSysdeviceFindNextFile(uint channel, ref UIntPtr find)
        {
            if (!sysdeviceOpen) return cifxBase.CIFX_INVALID_HANDLE;
            return NextFile(sysdeviceFiles, ref sysdeviceFileIndex);
        }

        public int xSysdeviceDownload(uint channel, uint mode, string fileName, byte[] data, ref uint size)
        {
            if (!sysdeviceOpen) return cifxBase.CIFX_INVALID_HANDLE;
            sysdeviceFiles[fileName] = (byte[])data.Clone();
            size = (uint)data.Length;
            return cifxBase.CIFX_NO_ERROR;
        }

        public int xSysdeviceUpload(uint channel, uint mode, string fileName, byte[] data, ref UIntPtr size)
        {
            if (!sysdeviceOpen) return cifxBase.CIFX_INVALID_HANDLE;
            uint length = 0;
            int ret = Upload(sysdeviceFiles, fileName, data, ref length);
            size = (UIntPtr)length;
            return ret;
        }

        public int xChannelOpen(string board, int channel)
        {
            if (!driverOpen) return cifxBase.CIFX_DRV_NOT_OPENED;
            if (board != BoardName) return cifxBase.CIFX_INVALID_BOARD;
            if (channel != 0) return cifxBase.CIFX_INVALID_CHANNEL;
            channelOpen = true;
            return cifxBase.CIFX_NO_ERROR;
        }

        public int xChannelClose()
        {
            if (!channelOpen) return cifxBase.CIFX_INVALID_HANDLE;
            channelOpen = false;
            return cifxBase.CIFX_NO_ERROR;
        }

        public int xChannelFindFirstFile(ref UIntPtr find)
        {
            if (!channelOpen) return cifxBase.CIFX_INVALID_HANDLE;
            channelFileIndex = 0;
            return NextFile(channelFiles, ref channelFileIndex);
        }

        public int xChannelFindNextFile(ref UIntPtr find)
        {
            if (!channelOpen) return cifxBase.CIFX_INVALID_HANDLE;
            return NextFile(channelFiles, ref channelFileIndex);
        }

        public int xChannelDownload(uint mode, string fileName, byte[] data, ref uint size)
        {
            if (!channelOpen) return cifxBase.CIFX_INVALID_HANDLE;
            if (configLocked) return cifxBase.CIFX_DEV_CONFIG_LOCKED;
            channelFiles[fileName] = (byte[])data.Clone();
            size = (uint)data.Length;
            return cifxBase.CIFX_NO_ERROR;
        }

        public int xChannelUpload(uint mode, string fileName, byte[] data, ref uint size)
        {
            if (!channelOpen) return cifxBase.CIFX_INVALID_HANDLE;
            return Upload(channelFiles, fileName, data, ref size);
        }

        public int xChannelReset(uint timeout)
        {
            if (!channelOpen) return cifxBase.CIFX_INVALID_HANDLE;
            hostReady = false;
            return cifxBase.CIFX_NO_ERROR;
        }

        public int xChannelInfo()
        {
            if (!channelOpen) return cifxBase.CIFX_INVALID_HANDLE;
            FillChannelInformation();
            return cifxBase.CIFX_NO_ERROR;
        }

        public int xChannelIOInfo(uint area, uint index)
        {
            if (!channelOpen) return cifxBase.CIFX_INVALID_HANDLE;
            if ((area != CIFX_IO_INPUT_AREA && area != CIFX_IO_OUTPUT_AREA) || index > 0) return cifxBase.CIFX_INVALID_PARAMETER;
            ChannelIOInformation = new CHANNEL_IO_INFORMATIONtag { ulTotalSize = AreaSize };
            return cifxBase.CIFX_NO_ERROR;
        }

        public int xChannelConfigLock(uint command, ref uint state, uint timeout)
        {
            return SetOrRead(command, CIFX_CONFIGURATION_LOCK, CIFX_CONFIGURATION_UNLOCK, CIFX_CONFIGURATION_GETLOCKSTATE, ref configLocked, ref state);
        }

        public int xChannelHostState(uint command, ref uint state, uint timeout)
        {
            return SetOrRead(command, CIFX_HOST_STATE_READY, CIFX_HOST_STATE_NOT_READY, CIFX_HOST_STATE_READ, ref hostReady, ref state);
        }

        public int xChannelBusState(uint command, ref uint state, uint timeout)
        {
            return SetOrRead(command, CIFX_BUS_STATE_ON, CIFX_BUS_STATE_OFF, CIFX_BUS_STATE_GETSTATE, ref busOn, ref state);
        }

        /// <summary>Sets a channel flag on or off, or only reads it, and reports it as 1 or 0.</summary>
        private static int SetOrRead(uint command, uint on, uint off, uint read, ref bool flag, ref uint state)
        {
            if (!channelOpen) return cifxBase.CIFX_INVALID_HANDLE;
            if (command == on || command == off) flag = command == on;
            else if (command != read) return cifxBase.CIFX_INVALID_COMMAND;
            state = flag ? 1u : 0u;
            return cifxBase.CIFX_NO_ERROR;
        }

        public int xChannelControlBlock(uint command, uint offset, uint length)
        {
            if (!channelOpen) return cifxBase.CIFX_INVALID_HANDLE;
            if (offset + length > Marshal.SizeOf(typeof(NETX_CONTROL_BLOCKtag))) return cifxBase.CIFX_INVALID_ACCESS_SIZE;
            return command == CIFX_CMD_READ_DATA || command == CIFX_CMD_WRITE_DATA ? cifxBase.CIFX_NO_ERROR : cifxBase.CIFX_INVALID_COMMAND;
        }

        public int xChannelCommonStatusBlock(uint command, uint offset, uint length)
        {
            if (!channelOpen) return cifxBase.CIFX_INVALID_HANDLE;
            if (command != CIFX_CMD_READ_DATA) return cifxBase.CIFX_INVALID_COMMAND;
            if (offset + length > Marshal.SizeOf(typeof(NETX_COMMON_STATUS_BLOCKtag))) return cifxBase.CIFX_INVALID_ACCESS_SIZE;
            ChannelCommonStatusBlock = new NETX_COMMON_STATUS_BLOCKtag { ulCommunicationState = CommunicationState };
            return cifxBase.CIFX_NO_ERROR;
        }

        public int xChannelIORead(uint area, uint offset, uint length, ref byte[] data)
        {
            int ret = CheckIO(area, offset, length, data);
            if (ret != cifxBase.CIFX_NO_ERROR) return ret;
            Array.Copy(inputArea, offset, data, 0, length);
            return cifxBase.CIFX_NO_ERROR;
        }

        public int xChannelIOWrite(uint area, uint offset, uint length, ref byte[] data)
        {
            int ret = CheckIO(area, offset, length, data);
            if (ret != cifxBase.CIFX_NO_ERROR) return ret;
            Array.Copy(data, 0, outputArea, offset, length);
            // The bus partner echoes the outputs back as the inputs of its next cycle.
            Array.Copy(outputArea, inputArea, AreaSize);
            return cifxBase.CIFX_NO_ERROR;
        }

        private static int CheckIO(uint area, uint offset, uint length, byte[] data)
        {
            if (!channelOpen) return cifxBase.CIFX_INVALID_HANDLE;
            if (area != 0) return cifxBase.CIFX_INVALID_PARAMETER;
            if (data == null || length > data.Length || offset + length > AreaSize) return cifxBase.CIFX_INVALID_ACCESS_SIZE;
            if (CommunicationState != 4) return cifxBase.CIFX_DEV_NO_COM_FLAG;
            return cifxBase.CIFX_NO_ERROR;
        }

        private static void FillChannelInformation()
        {
            ChannelInformation = new CHANNEL_INFORMATIONtag
            {
                abFWName = Name(firmware, 63),
                ulDeviceNumber = DeviceNumber,
                ulSerialNumber = SerialNumber,
                ulChannelError = channelError,
                ulIOInAreaCnt = 1,
                ulIOOutAreaCnt = 1,
            };
        }

        private static int NextFile(Dictionary<string, byte[]> files, ref int index)
        {
            if (index >= files.Count) return cifxBase.CIFX_NO_MORE_ENTRIES;
            KeyValuePair<string, byte[]> file = files.ElementAt(index);
            CifXdirectoryEntry = new CIFX_DIRECTORYENTRYtag { hList = (uint)index, szFilename = Name(file.Key, 16), bFiletype = 1, ulFilesize = (uint)file.Value.Length };
            index++;
            return cifxBase.CIFX_NO_ERROR;
        }

        private static int Upload(Dictionary<string, byte[]> files, string fileName, byte[] data, ref uint size)
        {
            byte[] file;
            if (!files.TryGetValue(fileName, out file)) return cifxBase.CIFX_FILE_NOT_FOUND;
            if (data.Length < file.Length) return cifxBase.CIFX_INVALID_BUFFERSIZE;
            file.CopyTo(data, 0);
            size = (uint)file.Length;
            return cifxBase.CIFX_NO_ERROR;
        }

        /// <summary>A NUL-padded name buffer, as the card fills its fixed-size name fields.</summary>
        private static byte[] Name(string name, int size)
        {
            byte[] buffer = new byte[size];
            Encoding.ASCII.GetBytes(name, 0, Math.Min(name.Length, size - 1), buffer, 0);
            return buffer;
        }
    }
}
