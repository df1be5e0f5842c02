/*
 * Brings a cifX communication card up and down through a cifX user-driver object, and adds
 * host-side checks for the card's presence, its installed driver package and its firmware files.
 * Enable opens the driver, walks boards and channels to pick the active board and channel, opens
 * the system device and then the channel. Disable closes the channel, the system device and the
 * driver in reverse order. Most helpers share state through static members of cifXUser, such as
 * ActiveBoard, ActiveChannel and the information structures, so an enumeration must run before
 * anything that opens the system device or the channel. Each helper reports failure as false or a
 * CIFXDriverStatus code, puts the driver's error text or the exception text into errMsg, and
 * writes a log line.
 */
using System;
using System.Linq;
using System.IO;
using System.Text;
using System.Management;//要手動引用System.Management.dll
using System.Runtime.InteropServices;//DllImport
using System.Collections.Generic;
using TmResMonitor;

namespace TelleVan
{
    public class cifXDriver
    {
        /// <summary>
        /// Selects the expected channel firmware: 0 for the PROFINET IO Device name, 1 for the
        /// EtherCAT Slave name and 2 for the EtherNet/IP Adapter name. Enable passes it to
        /// EnumBoardChannel and GetProtocolType returns it. Nothing in this class assigns it, so it
        /// stays 0 unless set from outside.
        /// </summary>
        protected int protocolType;

        /// <summary>
        /// Handshake sequence counters. Within this class only CmdHandShakeSN is read, through
        /// GetCmdHandShakeSN, and none of the three is assigned here.
        /// </summary>
        protected int CmdHandShakeSN;//CmdHandShakeSN++
        protected int CmdHandShakeMaxSN;
        protected int CmdHandShakeMinSN;

        /// <summary>
        /// Set by Dispose once Disable has returned, so a later Dispose call or the finalizer skips
        /// a second shutdown.
        /// </summary>
        protected bool disposed;

        //API dynamic link library變數編號
        private static string TAG = System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name;

        //cifX設定變數
        private cifXUser cifXUserObj = new cifXUser();

        /// <summary>
        /// Directory entries gathered by GetSysDeviceFile from the system device file system. Each
        /// call appends to the list and nothing in this class clears it, so listing twice adds the
        /// same files again.
        /// </summary>
        private List<cifXUser.CIFX_DIRECTORYENTRYtag> SysDeviceFileList = new List<cifXUser.CIFX_DIRECTORYENTRYtag>();
        /// <summary>
        /// Directory entries gathered by GetChannelFile from the open channel's file system. Like
        /// SysDeviceFileList, it only grows.
        /// </summary>
        private List<cifXUser.CIFX_DIRECTORYENTRYtag> ChannelFileList = new List<cifXUser.CIFX_DIRECTORYENTRYtag>();

        private const string sPROFINET = "Profinet";
        /// <summary>
        /// The three public firmware names are compared exactly against the channel firmware name
        /// read from the card, after trailing NUL characters are trimmed. A name that differs in
        /// case or spacing does not match, and that channel is skipped during enumeration.
        /// </summary>
        public const string sPROFINET_IODEVICE = "PROFINET IO Device";
        private const string sETHERCAT = "EtherCAT";
        public const string sETHERCAT_SLAVE = "EtherCAT Slave";
        public const string sETHERNETIP_ADAPTER = "EtherNet/IP Adapter";//20150831

        //20160108 add used by CopyCIFXFiles
        private const string sCIFX = "cifX";//利用產品名稱作判斷
        /// <summary>
        /// Last folder of the per-card firmware directory that CopyCIFXFiles builds under
        /// sCIFX_DRIVER_PATH.
        /// </summary>
        private const string sCHANNEL_0 = "Channel0";
        private const string sCIFX_FIRMWARE = "Firmware.nxf";
        private const string sCIFX_CONFIG = "CONFIG.nxd";
        private const string sCIFX_NWID = "NWID.nxd";

        /// <summary>
        /// Root of the per-card folders. CopyCIFXFiles appends the device number, an underscore,
        /// the serial number and then the Channel0 folder to this root.
        /// </summary>
        private const string sCIFX_DRIVER_PATH = @"D:\cifX Device Driver";//20160307 修正
        /// <summary>
        /// Source folders for CopyCIFXFiles, one per protocolType. Because these paths are
        /// relative, they resolve against the process's current working directory, not the folder
        /// of the executable.
        /// </summary>
        private const string sCIFX_PROFINET_PATH = @".\Tools\cifX\Profinet\";
        private const string sCIFX_ETHERCAT_PATH = @".\Tools\cifX\EtherCAT\";
        private const string sCIFX_ETHERNETIP_PATH = @".\Tools\cifX\EtherNetIP\";

        //20151002 如CIFX驅動程式為啟動,都為false
        protected bool cifXActive { get; set; }

        /// <summary>
        /// Timeouts and state buffers handed to the driver calls below. As static fields they are
        /// shared by every instance of this class, so all instances see one set of returned lock,
        /// host and bus states.
        /// </summary>
        private static uint ulSystemTimeout = 10000;
        private static uint ulChannelTimeout = 10000;
        /// <summary>
        /// Area 0 at offset 0 is the only I/O window that ReadChannelIOData and WriteChannelIOData
        /// use. The transfer length comes from the caller's buffer.
        /// </summary>
        private static uint ulIOAreaNumber = 0;
        private static uint ulIOOffset = 0;
        private static uint ulLockTimeout = 1000;
        /// <summary>
        /// Receives the lock state that xChannelConfigLock writes back. It keeps the last value
        /// from any call, whichever mode was requested.
        /// </summary>
        private static uint puLockState = 0;
        private static uint ulHostTimeout = 1000;
        private static uint pulHostState = 0;
        private static uint ulBusTimeout = 5000;
        /// <summary>
        /// Holds the bus state the driver returned last. ChannelBusState copies it into its
        /// iBusState output even when the call fails or no call is made.
        /// </summary>
        private static uint pulBusState = 0;

        //20170111 Dispose
        ~cifXDriver()
        {
            // Runs the full shutdown from the finalizer thread when Dispose was never called.
            // Dispose catches and logs any exception, so the finalizer itself does not throw.
            Dispose();
        }

        //20170111 Dispose
        public void Dispose()
        {
            try
            {
                // A second call returns at once, so the finalizer does nothing after an explicit
                // Dispose has succeeded.
                if (disposed) { return; }

                string errMsg = string.Empty;

                // The status code of Disable is ignored. Even if a close step fails, the object is
                // marked disposed and the shutdown is not tried again. Only an exception leaves
                // disposed false.
                Disable(ref errMsg);

                disposed = true;
            }
            catch (Exception ex)
            {
                // Because an exception skips the assignment to disposed, the finalizer can run
                // Disable again later.
                CommDataFun.writelog(TAG, "Dispose failed." + ex.ToString(), false);
            }
        }


        //20170803 readback cifx file
        private byte[] ReadFile(string filePath)
        {
            byte[] buffer;
            // FileMode.Open throws if the file is missing. SysDeviceDownload and ChannelDownload
            // check File.Exists first, and their catch blocks take any remaining failure.
            FileStream fs = new FileStream(filePath, FileMode.Open, FileAccess.Read);
            try
            {
                // The whole file is loaded into one array sized from the stream length.
                int length = (int)fs.Length;  // get file length
                buffer = new byte[length];            // create buffer
                int count;                            // actual number of bytes read
                int sum = 0;                          // total number of bytes read

                // read until Read method returns 0 (end of the stream has been reached)
                while ((count = fs.Read(buffer, sum, length - sum)) > 0)
                {
                    // Read may return fewer bytes than asked, so the offset advances by what was
                    // actually read. For example, a 1000-byte file read as 600 and then 400 bytes
                    // ends with sum 1000. The next Read asks for 0 bytes, returns 0 and ends the
                    // loop.
                    sum += count;  // sum is a buffer offset for next reading
                }
            }
            finally
            {
                // Closing in finally releases the file handle even when a read throws. The
                // exception still propagates to the caller's catch block.
                fs.Close();
            }
            return buffer;
        }

        //20170824
        public int GetProtocolType()
        {
            return protocolType;
        }

        #region cifX activation

        /// <summary>
        /// 確認cifX driver是否啟動
        /// </summary>
        /// <returns>cifX driver啟動或關閉</returns>
        public bool IsActive()
        {
            // Reflects only the outcome of the last Enable or Disable and is not refreshed from
            // the card. IsChannelOK and IsChannelCommunicationOK query the card itself.
            return cifXActive;
        }

        /// <summary>
        /// cifX取得寫入個數
        /// </summary>
        /// <returns></returns>
        public int GetCmdHandShakeSN()
        {
            // Returns the counter as it stands. This class never changes it.
            return CmdHandShakeSN;
        }

        // 20150806 依加密狗需求修改軟體檢查cifX驅動程式方法
        /// <summary>
        /// 檢查開發平台.cifX driver及安裝package的驅動程式是否工作正常
        /// 兩個問題檢查:EtherCAT Master Stack API lib檔案是否存在或產品腳位接觸不良
        /// </summary>
        /// <returns>有安裝驅動程式 及 device插上 則傳回true</returns>
        public int IsDeviceDriverOK()
        {
            // Both checks always run, and their results combine into one code. No device and no
            // driver gives FailNoDeviceAndNoDriver. A device without a driver gives
            // FailNoSetupDriver. No device with the driver installed keeps FailNoDevice. Both
            // present stays Pass.
            int status = CIFXDriverStatus.Pass;
            if (!IsDeviceExist())//檢查硬體是否存在or產品腳位接觸不良
            {
                status = CIFXDriverStatus.FailNoDevice;
            }

            if (!IsDriverSetup())//檢查是否有安裝archnetwork driver
            {
                // At this point the only status below Pass is FailNoDevice from the device check
                // above, so this comparison picks the combined code. It relies on failure codes
                // comparing lower than Pass.
                if (status < CIFXDriverStatus.Pass)
                {
                    status = CIFXDriverStatus.FailNoDeviceAndNoDriver;
                }
                else
                {
                    status = CIFXDriverStatus.FailNoSetupDriver;
                }
            }

            return status;
        }

        /// <summary>
        /// 檢查硬體是否存在or產品腳位接觸不良
        /// </summary>
        /// <returns></returns>
        private bool IsDeviceExist()
        {
            // Lists every Plug and Play entity on the local machine through WMI and succeeds on
            // the first whose Name contains the product text. The match is case-sensitive, and
            // entities without a Name are skipped.
            ManagementScope scope = new ManagementScope(@"\\.\ROOT\cimv2");
            ObjectQuery query = new ObjectQuery("SELECT * FROM Win32_PnPEntity");
            using ManagementObjectSearcher searcher = new ManagementObjectSearcher(scope, query);
            using ManagementObjectCollection devices = searcher.Get();

            foreach (var device in devices)
            {
                if (device["Name"] != null && device["Name"].ToString().Contains(sCIFX))
                {
                    return true;
                }
            }
            // Reached only when no entity matched. An exception from the WMI query is not caught
            // here and goes to the caller of IsDeviceDriverOK.
            CommDataFun.writelog(TAG, "IsDeviceExist() == false", false);
            return false;
        }

        private bool IsDriverSetup()
        {
            // Searches the installed program names that InstalledPrograms returns for the product
            // text, case-sensitively. The first match is enough.
            List<string> issList = InstalledPrograms.GetInstalledPrograms();
            foreach (string _DisplayName in issList)
            {
                if (_DisplayName.Contains(sCIFX))
                {
                    return true;
                }
            }
            CommDataFun.writelog(TAG, "IsDriverSetup() == false", false);
            return false;
        }

        #endregion Private Functions

        #region cifX FW start-up

        //20160107 copy firmware file from git tools folder.
        /// <summary>
        /// copy firmware file from git tools folder
        /// </summary>
        /// <param name="protocolType"></param>
        /// <param name="errMsg"></param>
        /// <returns></returns>
        public bool CopyCIFXFiles(int protocolType, ref string errMsg)
        {
            string cifxPath = string.Empty;
            string toolsPath = string.Empty;
            string deviceNumber = string.Empty;
            string serialNumber = string.Empty;
            string fileName = string.Empty;

            errMsg = string.Empty;

            try
            {
                //板名 板號 序號
                uint deviceNo = cifXUser.ChannelInformation.ulDeviceNumber;
                // Device and serial number come from the static ChannelInformation, so this must
                // run after enumeration or xChannelInfo has filled that structure. Before then,
                // the folder name is built from whatever values it still holds.
                deviceNumber = deviceNo.ToString();
                uint serialNo = cifXUser.ChannelInformation.ulSerialNumber;
                serialNumber = serialNo.ToString();

                //檢查CIFX firmware path exists
                cifxPath = sCIFX_DRIVER_PATH + @"\" + deviceNumber + "_" + serialNumber + @"\" + sCHANNEL_0 + "\\";
                // With device number 5 and serial number 12, for example, the path is D:\cifX
                // Device Driver\5_12\Channel0\. This folder must already exist, and a limit of
                // 5000 is handed to ThreadLogger.IsDirectoryExists before the method gives up and
                // returns false.
                if (!ThreadLogger.IsDirectoryExists(cifxPath, 5000))
                {
                    CommDataFun.writelog(TAG, "CopyCIFXFiles() IsDirectoryExists(" + cifxPath + ") == false", false);
                    return false;
                }

                //Move cifX Firmware from c tools folder to d cifX folder
                if (protocolType == 0)//PROFINET
                {
                    // protocolType picks the source folder: 0 for PROFINET, 1 for EtherCAT, 2 for
                    // EtherNet/IP. Any other value leaves toolsPath empty. Directory.GetFiles then
                    // throws an ArgumentException, which the catch below turns into a false
                    // return.
                    toolsPath = sCIFX_PROFINET_PATH;
                }
                else if (protocolType == 1)//ETHERCAT
                {
                    toolsPath = sCIFX_ETHERCAT_PATH;
                }
                else if (protocolType == 2)//ETHERNETIP
                {
                    toolsPath = sCIFX_ETHERNETIP_PATH;
                }

                // Only files directly inside the source folder are copied, and subfolders are
                // ignored. A file with the same name in the target folder is overwritten. A
                // failure partway through leaves the files copied so far in place.
                string[] files = Directory.GetFiles(toolsPath);
                foreach (string s in files)
                {
                    var fi = new FileInfo(s);
                    fi.CopyTo(cifxPath + fi.Name, true); //true will replace the file if it already exists
                }
            }
            catch (Exception ex)
            {
                // errMsg receives the full exception text, stack trace included. Callers see this
                // as the error message, the same as in every other catch block in this class.
                errMsg = ex.ToString();
                CommDataFun.writelog(TAG, "CopyCIFXFiles() ex: " + ex.ToString(), false);
                return false;
            }
            return true;
        }

        #endregion cifX FW start-up Function

        #region Driver open
        //Open a new cifX user driver session as an instance of 
        //CCIFXUserApi for the given instance name. 
        private bool DriverOpen(ref string errMsg)
        {
            // bRet starts true and is cleared by either a driver error code or an exception. The
            // driver wrappers below follow this same pattern.
            bool bRet = true;

            errMsg = string.Empty;

            try
            {
                int lRet = 0;

                //Open a new cifX user driver session as an instance for the given instance name
                lRet = cifXUserObj.xDriverOpen();
                // Any code other than CIFX_NO_ERROR counts as failure. Enable and
                // GetActiveBoardAndChannelInfo stop at once when the driver cannot be opened.
                if (lRet != cifxBase.CIFX_NO_ERROR)
                {
                    // SetLastError produces the text for the driver's numeric code that is stored
                    // in errMsg and logged.
                    errMsg = cifxBase.SetLastError(lRet);
                    CommDataFun.writelog(TAG, "xDriverOpen() failed. Error=" + errMsg, false);

                    bRet = false;
                }
            }
            catch (Exception ex)
            {
                errMsg = ex.ToString();
                CommDataFun.writelog(TAG, "DriverOpen() ex: " + ex.ToString(), false);

                bRet = false;
            }

            return bRet;
        }
        #endregion Driver open

        #region Driver close
        //Close an open cifX user driver session. 
        private bool DriverClose(ref string errMsg)
        {
            bool bRet = true;

            errMsg = string.Empty;

            try
            {
                int lRet = 0;

                //Close an open cifX user driver session. 
                lRet = cifXUserObj.xDriverClose();
                if (lRet != cifxBase.CIFX_NO_ERROR)
                {
                    errMsg = cifxBase.SetLastError(lRet);
                    // Disable reports a failed close as FailEnDisable. Dispose marks the object
                    // disposed regardless.
                    CommDataFun.writelog(TAG, "xDriverClose() failed. Error=" + errMsg, false);

                    bRet = false;
                }
            }
            catch (Exception ex)
            {
                errMsg = ex.ToString();
                CommDataFun.writelog(TAG, "DriverClose() ex: " + ex.ToString(), false);

                bRet = false;
            }

            return bRet;
        }
        #endregion Driver close

        #region Driver information
        //Get the drivers information
        private bool GetDriverInfo(ref string errMsg)
        {
            bool bRet = true;

            errMsg = string.Empty;

            try
            {
                int lRet = 0;

                //Get the drivers information.
                lRet = cifXUserObj.xDriverGetInformation();
                if (lRet != cifxBase.CIFX_NO_ERROR)
                {
                    errMsg = cifxBase.SetLastError(lRet);
                    CommDataFun.writelog(TAG, "xDriverGetInformation() failed. Error=" + errMsg, false);

                    bRet = false;
                }

                // The information is logged even after xDriverGetInformation failed. The logged
                // structure then holds whatever it last contained.
                showInfo(cifXUser.DriverInformation);
            }
            catch (Exception ex)
            {
                errMsg = ex.ToString();
                CommDataFun.writelog(TAG, "GetDriverInfo() ex: " + ex.ToString(), false);

                bRet = false;
            }

            return bRet;
        }
        #endregion Driver information

        #region Board and channel enumeration
        /// <summary>
        /// 20170608
        /// Enumerates all boards which are provided by the driver and returns the number of total boards. 
        /// </summary>
        /// <param name="errMsg"></param>
        /// <returns></returns>
        private int EnumBoardChannel(int protocolType, ref string errMsg)
        {
            // Negative protocol types are rejected before the driver is touched. Values above 2
            // skip the mismatch test below, so any channel found is accepted for them.
            if (protocolType < 0)
            {
                CommDataFun.writelog(TAG, "EnumBoardChannel() error: protocolType=" + protocolType.ToString(), false);
                return CIFXDriverStatus.FailEnDisable;
            }

            try
            {
                string activeBoard = string.Empty;
                uint activeBordCnt = 0;

                errMsg = string.Empty;
                // GetActiveBoard also stores the board name in cifXUser.ActiveBoard, which
                // SysDeviceOpen and ChannelOpen read later.
                if (!GetActiveBoard(ref activeBoard, ref activeBordCnt, ref errMsg))
                {
                    // A missing board and a channel without supported firmware both map to
                    // FailEnDisable. Only a protocol mismatch gets its own code.
                    return CIFXDriverStatus.FailEnDisable;
                }

                string activeChName = string.Empty;
                uint activeChannelCnt = 0;

                errMsg = string.Empty;
                // The board index found above, not a count, selects which board's channels are
                // searched. GetActiveChannel stores the found channel number in
                // cifXUser.ActiveChannel.
                if (!GetActiveChannel(activeBordCnt, ref activeChName, ref activeChannelCnt, ref errMsg))
                {
                    return CIFXDriverStatus.FailEnDisable;
                }

                // A supported firmware of a different protocol than the one requested yields
                // FailWrongDriver, which Enable passes through unchanged. For example,
                // protocolType 1 with a channel reporting the PROFINET IO Device name fails here
                // even though the channel itself was found.
                if (((protocolType == 0) && (activeChName != sPROFINET_IODEVICE)) ||
                    ((protocolType == 1) && (activeChName != sETHERCAT_SLAVE)) ||
                    ((protocolType == 2) && (activeChName != sETHERNETIP_ADAPTER)))//20150831
                {
                    CommDataFun.writelog(TAG, "EnumBoardChannel() : Communication protocol is mismatch.", false);
                    return CIFXDriverStatus.FailWrongDriver;
                }
            }
            catch (Exception ex)
            {
                errMsg = ex.ToString();
                CommDataFun.writelog(TAG, "EnumBoardChannel() ex: " + ex.ToString(), false);
                return CIFXDriverStatus.FailEnDisable;
            }

            return CIFXDriverStatus.Pass;
        }

        //20170525 cifX SDK原有的列舉動作.
        private bool GetActiveBoard(ref string ActBoardName, ref uint ActBoardCnt, ref string errMsg)
        {
            // Starting at board 0, asks the driver for each board in turn. A board with a null or
            // empty name is skipped and the index advances. The first named board ends the search
            // with success, and the first driver error ends it with failure.
            int lRet = 0;
            uint lBoardCnt = 0;

            string szBoardName = string.Empty;
            bool bRet = false;

            // Outputs are reset first, so a failed search hands back an empty name and index 0
            // rather than leftover values from the caller.
            ActBoardName = string.Empty;
            ActBoardCnt = 0;
            errMsg = string.Empty;

            //20160506 add because if not Profinet, will loop forever
            while (true)
            {
                // bRet is cleared on each pass, so only the break after a valid name leaves it
                // true.
                bRet = false;
                szBoardName = string.Empty;

                lRet = cifXUserObj.xDriverEnumBoards(lBoardCnt);//(uint lBoard)
                if (lRet == cifxBase.CIFX_NO_ERROR)
                {
                    if (cifXUser.BoardInformation.abBoardName != null)
                    {
                        // Trailing NUL padding from the fixed-size byte array is removed, so a
                        // buffer of only NULs counts as an empty name.
                        szBoardName = cifxBase.ByteArrayToString(cifXUser.BoardInformation.abBoardName).TrimEnd(new[] { '\0' });
                        if (!string.IsNullOrEmpty(szBoardName))
                        {
                            bRet = true;
                            break;
                        }
                    }
                }
                else
                {
                    // Running past the last board also ends here, so the loop exits without error
                    // only on a named board.
                    errMsg = cifxBase.SetLastError(lRet);
                    break;
                }

                // Reached when the driver answered but the board had no name, so the next index is
                // tried.
                lBoardCnt++;
            }

            if (!bRet)
            {
                CommDataFun.writelog(TAG, "EnumBoardChannel() GetActiveBoard errMsg=" + errMsg, false);
                return bRet;
            }

            // Set only on success. ActBoardCnt receives the index at which the board was found,
            // for example 1 when board 0 reported an empty name.
            cifXUser.ActiveBoard = szBoardName;
            ActBoardName = szBoardName;
            ActBoardCnt = lBoardCnt;

            return true;
        }

        //20170525 cifX SDK原有的列舉動作.
        private bool GetActiveChannel(uint lBoardCnt, ref string ActChannelFWName, ref uint ActChannelCnt, ref string errMsg)
        {
            // Walks channels 0, 1, 2 and onward of the given board and stops at the first whose
            // firmware name equals one of the three supported names. Channels with other firmware
            // are skipped, and a driver error ends the search with failure.
            int lRet = 0;
            uint lChannelCnt = 0;

            string szChannelFWName = string.Empty;
            bool bRet = false;

            ActChannelFWName = string.Empty;
            ActChannelCnt = 0;
            errMsg = string.Empty;

            while (true)
            {
                bRet = false;
                szChannelFWName = string.Empty;

                lRet = cifXUserObj.xDriverEnumChannels(lBoardCnt, lChannelCnt);//(uint ulBoard, uint ulChannel)
                if (lRet == cifxBase.CIFX_NO_ERROR)
                {
                    if (cifXUser.ChannelInformation.abFWName != null)
                    {
                        // The firmware name, with NUL padding trimmed, is compared whole against
                        // the supported names. A partial match does not count.
                        szChannelFWName = cifxBase.ByteArrayToString(cifXUser.ChannelInformation.abFWName).TrimEnd(new[] { '\0' });
                        if ((szChannelFWName == sPROFINET_IODEVICE) ||
                            (szChannelFWName == sETHERCAT_SLAVE) ||
                            (szChannelFWName == sETHERNETIP_ADAPTER))//20150831
                        {
                            bRet = true;
                            break;
                        }
                    }
                }
                else
                {
                    errMsg = cifxBase.SetLastError(lRet);
                    break;
                }

                // The channel answered but runs other or no firmware, so the next channel index is
                // tried.
                lChannelCnt++;
            }

            if (!bRet)
            {
                CommDataFun.writelog(TAG, "EnumBoardChannel() GetActiveChannel errMsg=" + errMsg, false);
                return bRet;
            }

            // ActiveChannel is the channel index, for example 2 when channels 0 and 1 ran other
            // firmware. ChannelOpen and the system-device file searches read it.
            cifXUser.ActiveChannel = (int)lChannelCnt;
            ActChannelFWName = szChannelFWName;
            ActChannelCnt = lChannelCnt;

            return true;
        }
        #endregion Board and channel enumeration

        #region Device restart
        /// <summary>
        /// After this function is called the device is set to its startup state. 
        /// Each running operation will be interrupted with a reset command.
        /// The configured media direction is preserved.
        /// </summary>
        /// <param name="errMsg"></param>
        /// <returns></returns>
        private bool DriverRestartDevice(ref string errMsg)
        {
            bool bRet = true;

            errMsg = string.Empty;

            try
            {
                int lRet = 0;

                // After this function is called the device is set to its startup state. 
                // The pabDeviceName element of the BOARD_INFORMATION structure is used to identify the device to be restarted.
                string strDeviceName = cifxBase.ByteArrayToString(cifXUser.BoardInformation.abBoardName);
                // The device is identified by the board name that the last xDriverEnumBoards call
                // left in BoardInformation, so a board enumeration must come before this call.
                lRet = cifXUserObj.xDriverRestartDevice(ref strDeviceName);

                if (lRet != cifxBase.CIFX_NO_ERROR)
                {
                    errMsg = cifxBase.SetLastError(lRet);
                    CommDataFun.writelog(TAG, "xDriverRestartDevice() failed. Error= " + errMsg, false);

                    bRet = false;
                }
            }
            catch (Exception ex)
            {
                errMsg = ex.ToString();
                CommDataFun.writelog(TAG, "DriverRestartDevice() ex: " + ex.ToString(), false);

                bRet = false;
            }

            return bRet;
        }
        #endregion Device restart

        private string GetChannelType(byte bCHType)
        {
            // Maps a channel-type byte to the label that GetSystemChannelBlock compares against.
            // Unknown values are labeled RESERVED, the same as CHANNEL_RESERVED.
            switch (bCHType)
            {
                case cifXUser.CHANNEL_UNDEFINED:
                    return "UNDEFINED";
                case cifXUser.CHANNEL_NOT_AVAILABLE:
                    return "NOT AVAILABLE";
                case cifXUser.CHANNEL_RESERVED:
                    return "RESERVED";
                case cifXUser.CHANNEL_SYSTEM:
                    return "SYSTEM";
                case cifXUser.CHANNEL_HANDSHAKE:
                    return "HANDSHAKE";
                case cifXUser.CHANNEL_COMMUNICATION:
                    return "COMMUNICATION";
                case cifXUser.CHANNEL_APPLICATION:
                    return "APPLICATION";
                default:
                    return "RESERVED";
            }
        }

        #region System device open and close
        private bool SysDeviceOpen(ref string errMsg)
        {
            bool bRet = true;

            errMsg = string.Empty;

            try
            {
                int lRet = 0;

                // Opens the system device of the board chosen during enumeration. If no
                // enumeration has succeeded yet, ActiveBoard is whatever it held before, possibly
                // empty after an earlier SysDeviceClose.
                lRet = cifXUserObj.xSysdeviceOpen(cifXUser.ActiveBoard);
                if (lRet != cifxBase.CIFX_NO_ERROR)
                {
                    errMsg = cifxBase.SetLastError(lRet);
                    CommDataFun.writelog(TAG, "xSysdeviceOpen() failed. Error= " + errMsg, false);

                    bRet = false;
                }
            }
            catch (Exception ex)
            {
                errMsg = ex.ToString();
                CommDataFun.writelog(TAG, "SysDeviceOpen() ex: " + ex.ToString(), false);

                bRet = false;
            }

            return bRet;
        }

        private bool SysDeviceClose(ref string errMsg)
        {
            bool bRet = true;

            errMsg = string.Empty;

            try
            {
                int lRet = 0;

                // Disable calls this only after the channel has closed successfully.
                lRet = cifXUserObj.xSysdeviceClose();
                if (lRet != cifxBase.CIFX_NO_ERROR)
                {
                    errMsg = cifxBase.SetLastError(lRet);
                    CommDataFun.writelog(TAG, "xSysdeviceClose() failed. Error= " + errMsg, false);

                    bRet = false;
                }
                else
                {
                    // The board name is cleared only after a successful close, so after a failed
                    // close the name stays available for another attempt.
                    cifXUser.ActiveBoard = string.Empty;
                }
            }
            catch (Exception ex)
            {
                errMsg = ex.ToString();
                CommDataFun.writelog(TAG, "SysDeviceClose() ex: " + ex.ToString(), false);

                bRet = false;
            }

            return bRet;
        }
        #endregion System device open and close

        #region System device information
        // CIFX_INFO_CMD_SYSTEM_INFORMATION
        private bool GetSystemGenericInformation(ref string errMsg)
        {
            bool bRet = true;

            errMsg = string.Empty;

            try
            {
                int lRet = 0;

                // The argument selects the information block named in the comment above. The
                // driver fills the matching static cifXUser structure, which is then logged.
                lRet = cifXUserObj.xSysdeviceInfo(1);
                if (lRet != cifxBase.CIFX_NO_ERROR)
                {
                    errMsg = cifxBase.SetLastError(lRet);
                    CommDataFun.writelog(TAG, "xSysdeviceInfo(cifXUser.CIFX_INFO_CMD_SYSTEM_INFORMATION) failed. " + errMsg, false);

                    bRet = false;
                }

                // Logged whether or not the read succeeded, so a failed read logs stale values.
                showInfo(cifXUser.SystemChannelInformation);
            }
            catch (Exception ex)
            {
                errMsg = ex.ToString();
                CommDataFun.writelog(TAG, "GetSystemGenericInformation() ex: " + ex.ToString(), false);

                bRet = false;
            }

            return bRet;
        }

        // CIFX_INFO_CMD_SYSTEM_INFO_BLOCK
        private bool GetSystemInfoBlock(ref string errMsg)
        {
            bool bRet = true;

            errMsg = string.Empty;

            try
            {
                int lRet = 0;

                // Selects the info-block request. The result lands in SystemchannelSystemInfoBlock
                // and is logged even after a failure.
                lRet = cifXUserObj.xSysdeviceInfo(2);
                if (lRet != cifxBase.CIFX_NO_ERROR)
                {
                    errMsg = cifxBase.SetLastError(lRet);
                    CommDataFun.writelog(TAG, "xSysdeviceInfo(cifXUser.CIFX_INFO_CMD_SYSTEM_INFO_BLOCK) failed. " + errMsg, false);

                    bRet = false;
                }

                showInfo(cifXUser.SystemchannelSystemInfoBlock);
            }
            catch (Exception ex)
            {
                errMsg = ex.ToString();
                CommDataFun.writelog(TAG, "GetSystemInfoBlock() ex: " + ex.ToString(), false);

                bRet = false;
            }

            return bRet;
        }

        // CIFX_INFO_CMD_SYSTEM_CHANNEL_BLOCK
        private bool GetSystemChannelBlock(ref string errMsg)
        {
            bool bRet = true;

            errMsg = string.Empty;

            try
            {
                int lRet = 0;

                // Selects the channel-block request, which fills the abInfoBlock table read by the
                // loop below.
                lRet = cifXUserObj.xSysdeviceInfo(3);
                if (lRet != cifxBase.CIFX_NO_ERROR)
                {
                    errMsg = cifxBase.SetLastError(lRet);
                    CommDataFun.writelog(TAG, "xSysdeviceInfo(cifXUser.CIFX_INFO_CMD_SYSTEM_CHANNEL_BLOCK) failed. " + errMsg, false);

                    bRet = false;
                }

                // Walks eight rows of abInfoBlock. Column 0 holds the channel type byte, and
                // columns 4 to 7 are read as flags and states. The values decoded in this loop
                // stay in locals, and the method reports only success or failure.
                for (int i = 0; i < 8; i++)
                {
                    string strCHtype = GetChannelType(cifXUserObj.abInfoBlock[i, 0]);
                    uint ulCHFlags = cifXUserObj.abInfoBlock[i, 4];
                    uint ulHostState = cifXUserObj.abInfoBlock[i, 5];
                    uint ulBusState = cifXUserObj.abInfoBlock[i, 6];
                    uint ulMBXState = cifXUserObj.abInfoBlock[i, 7];
                    if (strCHtype.Equals("SYSTEM"))
                    {
                        uint ulSize = (uint)cifXUserObj.abInfoBlock[i, 8] +
                                     ((uint)cifXUserObj.abInfoBlock[i, 9] << 16) +
                                     ((uint)cifXUserObj.abInfoBlock[i, 10] << 32) +
                                     ((uint)cifXUserObj.abInfoBlock[i, 11] << 48);
                    }
                    else if (strCHtype.Equals("HANDSHAKE"))
                    {

                    }
                    else if (strCHtype.Equals("COMMUNICATION"))
                    {
                        uint ulSize = (uint)cifXUserObj.abInfoBlock[i, 8] +
                                     ((uint)cifXUserObj.abInfoBlock[i, 9] << 16) +
                                     ((uint)cifXUserObj.abInfoBlock[i, 10] << 32) +
                                     ((uint)cifXUserObj.abInfoBlock[i, 11] << 48);
                        uint ulDPMsize = (uint)cifXUserObj.abInfoBlock[i, 12] +
                                     ((uint)cifXUserObj.abInfoBlock[i, 13] << 16);
                    }
                    else if (strCHtype.Equals("APPLICATION"))
                    {

                    }
                    else
                    {

                    }
                }
            }
            catch (Exception ex)
            {
                errMsg = ex.ToString();
                CommDataFun.writelog(TAG, "DriverClose() ex: " + ex.ToString(), false);

                bRet = false;
            }

            return bRet;
        }

        // CIFX_INFO_CMD_SYSTEM_CONTROL_BLOCK
        private bool GetSystemControlBlock(ref string errMsg)
        {
            bool bRet = true;

            errMsg = string.Empty;

            try
            {
                int lRet = 0;

                // Selects the control-block request. SystemChannelSystemControlBlock is logged
                // whatever the result.
                lRet = cifXUserObj.xSysdeviceInfo(4);
                if (lRet != cifxBase.CIFX_NO_ERROR)
                {
                    errMsg = cifxBase.SetLastError(lRet);
                    CommDataFun.writelog(TAG, "xSysdeviceInfo(cifXUser.CIFX_INFO_CMD_SYSTEM_CONTROL_BLOCK) failed. " + errMsg, false);

                    bRet = false;
                }

                showInfo(cifXUser.SystemChannelSystemControlBlock);
            }
            catch (Exception ex)
            {
                errMsg = ex.ToString();
                CommDataFun.writelog(TAG, "GetSystemControlBlock() ex: " + ex.ToString(), false);

                bRet = false;
            }

            return bRet;
        }

        // CIFX_INFO_CMD_SYSTEM_STATUS_BLOCK
        private bool GetSystemStatusBlock(ref string errMsg)
        {
            bool bRet = true;

            errMsg = string.Empty;

            try
            {
                int lRet = 0;

                // Selects the status-block request. SystemChannelSystemStatusBlock is logged
                // whatever the result.
                lRet = cifXUserObj.xSysdeviceInfo(5);
                if (lRet != cifxBase.CIFX_NO_ERROR)
                {
                    errMsg = cifxBase.SetLastError(lRet);
                    CommDataFun.writelog(TAG, "xSysdeviceInfo(cifXUser.CIFX_INFO_CMD_SYSTEM_STATUS_BLOCK) failed. " + errMsg, false);

                    bRet = false;
                }

                showInfo(cifXUser.SystemChannelSystemStatusBlock);
            }
            catch (Exception ex)
            {
                errMsg = ex.ToString();
                CommDataFun.writelog(TAG, "GetSystemStatusBlock() ex: " + ex.ToString(), false);

                bRet = false;
            }

            return bRet;
        }
        #endregion System device information

        #region System device reset
        private bool SysDeviceReset(ref string errMsg)
        {
            bool bRet = true;

            errMsg = string.Empty;

            try
            {
                int lRet = 0;

                // Resets the whole system device, waiting up to ulSystemTimeout. ChannelReset, by
                // contrast, affects only the communication channel.
                lRet = cifXUserObj.xSysdeviceReset(ulSystemTimeout);
                if (lRet != cifxBase.CIFX_NO_ERROR)
                {
                    errMsg = cifxBase.SetLastError(lRet);
                    CommDataFun.writelog(TAG, "xSysdeviceReset() failed. Error= " + errMsg, false);

                    bRet = false;
                }
            }
            catch (Exception ex)
            {
                errMsg = ex.ToString();
                CommDataFun.writelog(TAG, "SysDeviceReset() ex: " + ex.ToString(), false);

                bRet = false;
            }

            return bRet;
        }
        #endregion System device reset

        #region System device files
        //This services provides functionality to iterate through all existing files in the systemdevice file system. 
        private bool GetSysDeviceFile(ref string errMsg)
        {
            bool bRet = true;

            errMsg = string.Empty;

            try
            {
                cifXUser.CIFX_DIRECTORYENTRYtag CifXdirectoryEntry = new cifXUser.CIFX_DIRECTORYENTRYtag();
                string strFileName = string.Empty;
                bool bFound = false;

                errMsg = string.Empty;
                // A failed first search makes the method return false before any entry is added to
                // SysDeviceFileList.
                if (!GetSysDeviceFirstFile(ref errMsg))
                {
                    return false;
                }
                strFileName = cifxBase.ByteArrayToString(cifXUser.CifXdirectoryEntry.szFilename);
                // Entries whose name begins with a dot are left out. The fields are copied out of
                // the static cifXUser.CifXdirectoryEntry, which each find call refills.
                if (!(strFileName.StartsWith(@".")))
                {
                    CifXdirectoryEntry.hList = cifXUser.CifXdirectoryEntry.hList;
                    CifXdirectoryEntry.szFilename = cifXUser.CifXdirectoryEntry.szFilename;
                    CifXdirectoryEntry.bFiletype = cifXUser.CifXdirectoryEntry.bFiletype;
                    CifXdirectoryEntry.ulFilesize = cifXUser.CifXdirectoryEntry.ulFilesize;
                    SysDeviceFileList.Add(CifXdirectoryEntry);
                }

                do
                {
                    errMsg = string.Empty;
                    // The listing ends at the first failed xSysdeviceFindNextFile call, which also
                    // writes a failure line to the log. The method still returns true, and errMsg
                    // keeps the text of that last error.
                    bFound = GetSysDeviceNextFile(ref errMsg);
                    if (!bFound)
                    {
                        break;
                    }
                    strFileName = cifxBase.ByteArrayToString(cifXUser.CifXdirectoryEntry.szFilename);
                    if (!(strFileName.StartsWith(@".")))
                    {
                        CifXdirectoryEntry.hList = cifXUser.CifXdirectoryEntry.hList;
                        CifXdirectoryEntry.szFilename = cifXUser.CifXdirectoryEntry.szFilename;
                        CifXdirectoryEntry.bFiletype = cifXUser.CifXdirectoryEntry.bFiletype;
                        CifXdirectoryEntry.ulFilesize = cifXUser.CifXdirectoryEntry.ulFilesize;
                        SysDeviceFileList.Add(CifXdirectoryEntry);
                    }
                } while (bFound);
            }
            catch (Exception ex)
            {
                errMsg = ex.ToString();
                CommDataFun.writelog(TAG, "GetSysDeviceFile() ex: " + ex.ToString(), false);

                bRet = false;
            }

            return bRet;
        }

        //Searching the first file within the SYSDEV file system. 
        private bool GetSysDeviceFirstFile(ref string errMsg)
        {
            bool bRet = true;

            errMsg = string.Empty;

            try
            {
                UIntPtr hFindFile = System.UIntPtr.Zero;
                // Searches the file system of the channel number stored during enumeration. A zero
                // handle is passed by reference for the driver to set.
                UInt32 ulChannel = (UInt32)cifXUser.ActiveChannel;
                int lRet = 0;

                lRet = cifXUserObj.xSysdeviceFindFirstFile(ulChannel, ref hFindFile);
                if (lRet != cifxBase.CIFX_NO_ERROR)
                {
                    errMsg = cifxBase.SetLastError(lRet);
                    CommDataFun.writelog(TAG, "xSysdeviceFindFirstFile() failed. Error= " + errMsg, false);

                    bRet = false;
                }
            }
            catch (Exception ex)
            {
                errMsg = ex.ToString();
                CommDataFun.writelog(TAG, "GetSysDeviceFirstFile() ex: " + ex.ToString(), false);

                bRet = false;
            }

            return bRet;
        }

        //This command is used to get all further files in the SYSDEV file system.
        private bool GetSysDeviceNextFile(ref string errMsg)
        {
            bool bRet = true;

            errMsg = string.Empty;

            try
            {
                UIntPtr hFindFile = System.UIntPtr.Zero;
                UInt32 ulChannel = (UInt32)cifXUser.ActiveChannel;
                int lRet = 0;

                lRet = cifXUserObj.xSysdeviceFindNextFile(ulChannel, ref hFindFile);
                if (lRet != cifxBase.CIFX_NO_ERROR)
                {
                    errMsg = cifxBase.SetLastError(lRet);
                    CommDataFun.writelog(TAG, "xSysdeviceFindNextFile() failed. Error= " + errMsg, false);

                    bRet = false;
                }
            }
            catch (Exception ex)
            {
                errMsg = ex.ToString();
                CommDataFun.writelog(TAG, "GetSysDeviceNextFile() ex: " + ex.ToString(), false);

                bRet = false;
            }

            return bRet;
        }

        //Download a file from the Host to an specified device. 
        //The behavior of this function depends on the channel, all files can be downloaded.
        //Example:
        //A Firmware on channel ‘CIFX’. The file will be downloaded and the Firmware will be started.
        //A Firmware on channel ‘SYSTEM’.The file will be downloaded and the Firmware will not be started.
        //A Bootloader on channel ‘SYSTEM’.The file will be downloaded and the Bootloader will be started.
        //A parameter file ‘CONFIG.NXD’ on channel ‘CIFX’. The file will be downloaded and will take set of parameters in use.
        //A file with any file type like ’parameter’. The file can be downloaded the file name of the parameter of the file will not be changed. 
        private bool SysDeviceDownload(uint ulChannel, uint ulMode, string sFilePath, ref string errMsg)
        {
            bool bRet = true;

            errMsg = string.Empty;

            try
            {
                // Modes 1 to 5 are accepted. Any other mode, or a missing file, returns false
                // without setting errMsg, which stays empty.
                if (ulMode < 1 || ulMode > 5)
                {
                    CommDataFun.writelog(TAG, "system device download mode is invalid.", false);
                    return false;
                }
                if (!(File.Exists(sFilePath)))
                {
                    CommDataFun.writelog(TAG, "no system device download file.", false);
                    return false;
                }

                int lRet = 0;
                UInt32 ulFileSize = 0;

                string fileName = string.Empty;
                // The name sent to the card is the text after the last backslash, so
                // Tools\cifX\Profinet\Firmware.nxf becomes Firmware.nxf. A path without a
                // backslash is sent whole, because LastIndexOf returns -1 and the substring starts
                // at 0.
                fileName = sFilePath.Substring(sFilePath.LastIndexOf("\\") + 1);

                // The whole file is read into memory before the driver call. Read errors land in
                // the catch below.
                byte[] sFileData = ReadFile(sFilePath);

                lRet = cifXUserObj.xSysdeviceDownload(ulChannel, ulMode, fileName, sFileData, ref ulFileSize);
                if (lRet != cifxBase.CIFX_NO_ERROR)
                {
                    errMsg = cifxBase.SetLastError(lRet);
                    CommDataFun.writelog(TAG, "xSysdeviceDownload() failed. Error= " + errMsg, false);

                    bRet = false;
                }
            }
            catch (Exception ex)
            {
                errMsg = ex.ToString();
                CommDataFun.writelog(TAG, "SysDeviceDownload() ex: " + ex.ToString(), false);

                bRet = false;
            }

            return bRet;
        }

        //Uploads a file from an specified device, with respect to the data source. 
        //The behavior of the command depends on the channel, the the following data sources:
        //File  
        //Mailbox  
        //Register  
        //Dual-Ported Memory  
        private bool SysDeviceUpload(uint ulChannel, uint ulMode, string sFileName, byte[] abFileData, ref string errMsg)
        {
            bool bRet = true;

            errMsg = string.Empty;

            try
            {
                // Same mode range as the downloads. abFileData is supplied by the caller and
                // passed straight to the driver without a size check here.
                if (ulMode < 1 || ulMode > 5)
                {
                    CommDataFun.writelog(TAG, "channel upload mode is invalid.", false);
                    return false;
                }

                int lRet = 0;
                UIntPtr uiSizeOfFile = System.UIntPtr.Zero;

                lRet = cifXUserObj.xSysdeviceUpload(ulChannel, ulMode, sFileName, abFileData, ref uiSizeOfFile);
                if (lRet != cifxBase.CIFX_NO_ERROR)
                {
                    errMsg = cifxBase.SetLastError(lRet);
                    CommDataFun.writelog(TAG, "xSysdeviceUpload() failed. Error= " + errMsg, false);

                    bRet = false;
                }
            }
            catch (Exception ex)
            {
                errMsg = ex.ToString();
                CommDataFun.writelog(TAG, "SysDeviceUpload() ex: " + ex.ToString(), false);

                bRet = false;
            }

            return bRet;
        }
        #endregion System device files

        #region Channel open and close
        private bool ChannelOpen(ref string errMsg)
        {
            bool bRet = true;

            errMsg = string.Empty;

            try
            {
                int lRet = 0;

                // Uses the board name and channel index chosen during enumeration.
                // EnumBoardChannel or GetActiveBoardAndChannelInfo must have run, and
                // SysDeviceClose must not have cleared ActiveBoard since.
                lRet = cifXUserObj.xChannelOpen(cifXUser.ActiveBoard, cifXUser.ActiveChannel);
                if (lRet != cifxBase.CIFX_NO_ERROR)
                {
                    errMsg = cifxBase.SetLastError(lRet);
                    CommDataFun.writelog(TAG, "xChannelOpen() failed. Error= " + errMsg, false);

                    bRet = false;
                }
            }
            catch (Exception ex)
            {
                errMsg = ex.ToString();
                CommDataFun.writelog(TAG, "ChannelOpen() ex: " + ex.ToString(), false);

                bRet = false;
            }

            return bRet;
        }

        private bool ChannelClose(ref string errMsg)
        {
            bool bRet = true;

            errMsg = string.Empty;

            try
            {
                int lRet = 0;

                lRet = cifXUserObj.xChannelClose();
                if (lRet != cifxBase.CIFX_NO_ERROR)
                {
                    errMsg = cifxBase.SetLastError(lRet);
                    CommDataFun.writelog(TAG, "xChannelClose() failed. Error= " + errMsg, false);

                    bRet = false;
                }
                else
                {
                    // After a successful close, the channel index falls back to 0. The next open
                    // uses channel 0 unless another enumeration sets it again.
                    cifXUser.ActiveChannel = 0;
                }
            }
            catch (Exception ex)
            {
                errMsg = ex.ToString();
                CommDataFun.writelog(TAG, "ChannelClose() ex: " + ex.ToString(), false);

                bRet = false;
            }

            return bRet;
        }
        #endregion Channel open and close

        #region Channel files and reset
        //This services provides functionality to iterate through all existing files in the channel file system.
        private bool GetChannelFile(ref string errMsg)
        {
            bool bRet = true;

            errMsg = string.Empty;

            try
            {
                cifXUser.CIFX_DIRECTORYENTRYtag CifXdirectoryEntry = new cifXUser.CIFX_DIRECTORYENTRYtag();
                string strFileName = string.Empty;
                bool bFound = false;

                errMsg = string.Empty;
                // Mirrors GetSysDeviceFile but lists the open channel's file system, so
                // ChannelOpen must have succeeded first. Entries go to ChannelFileList, and the
                // first failed next-file call ends the listing while the method still returns
                // true.
                if (!GetChannelFirstFile(ref errMsg))
                {
                    return false;
                }
                strFileName = cifxBase.ByteArrayToString(cifXUser.CifXdirectoryEntry.szFilename);
                if (!(strFileName.StartsWith(@".")))
                {
                    CifXdirectoryEntry.hList = cifXUser.CifXdirectoryEntry.hList;
                    CifXdirectoryEntry.szFilename = cifXUser.CifXdirectoryEntry.szFilename;
                    CifXdirectoryEntry.bFiletype = cifXUser.CifXdirectoryEntry.bFiletype;
                    CifXdirectoryEntry.ulFilesize = cifXUser.CifXdirectoryEntry.ulFilesize;
                    ChannelFileList.Add(CifXdirectoryEntry);
                }

                do
                {
                    errMsg = string.Empty;
                    bFound = GetChannelNextFile(ref errMsg);
                    if (!bFound)
                    {
                        break;
                    }
                    strFileName = cifxBase.ByteArrayToString(cifXUser.CifXdirectoryEntry.szFilename);
                    if (!(strFileName.StartsWith(@".")))
                    {
                        CifXdirectoryEntry.hList = cifXUser.CifXdirectoryEntry.hList;
                        CifXdirectoryEntry.szFilename = cifXUser.CifXdirectoryEntry.szFilename;
                        CifXdirectoryEntry.bFiletype = cifXUser.CifXdirectoryEntry.bFiletype;
                        CifXdirectoryEntry.ulFilesize = cifXUser.CifXdirectoryEntry.ulFilesize;
                        ChannelFileList.Add(CifXdirectoryEntry);
                    }
                } while (bFound);
            }
            catch (Exception ex)
            {
                errMsg = ex.ToString();
                CommDataFun.writelog(TAG, "DriverClose() ex: " + ex.ToString(), false);

                bRet = false;
            }

            return bRet;
        }

        //Searching the first file within the channel file system. 
        private bool GetChannelFirstFile(ref string errMsg)
        {
            bool bRet = true;

            errMsg = string.Empty;

            try
            {
                UIntPtr FindFile = System.UIntPtr.Zero;
                int lRet = 0;

                lRet = cifXUserObj.xChannelFindFirstFile(ref FindFile);
                if (lRet != cifxBase.CIFX_NO_ERROR)
                {
                    errMsg = cifxBase.SetLastError(lRet);
                    CommDataFun.writelog(TAG, "xChannelFindFirstFile() failed. Error= " + errMsg, false);

                    bRet = false;
                }
            }
            catch (Exception ex)
            {
                errMsg = ex.ToString();
                CommDataFun.writelog(TAG, "GetChannelFirstFile() ex: " + ex.ToString(), false);

                bRet = false;
            }

            return bRet;
        }

        //This command is used to get all further files in the file system.
        private bool GetChannelNextFile(ref string errMsg)
        {
            bool bRet = true;

            errMsg = string.Empty;

            try
            {
                UIntPtr FindFile = System.UIntPtr.Zero;
                int lRet = 0;

                lRet = cifXUserObj.xChannelFindNextFile(ref FindFile);
                if (lRet != cifxBase.CIFX_NO_ERROR)
                {
                    errMsg = cifxBase.SetLastError(lRet);
                    CommDataFun.writelog(TAG, "xChannelFindNextFile() failed. Error= " + errMsg, false);

                    bRet = false;
                }
            }
            catch (Exception ex)
            {
                errMsg = ex.ToString();
                CommDataFun.writelog(TAG, "GetChannelNextFile() ex: " + ex.ToString(), false);

                bRet = false;
            }

            return bRet;
        }

        //Download a file from the Host to an channel. 
        //The behavior of this function depends on the channel, all files can be downloaded.
        //Example:
        //A Firmware on channel ‘CIFX’. The file will be downloaded and the Firmware will be started.
        //A Firmware on channel ‘SYSTEM’.The file will be downloaded and the Firmware will not be started.
        //A Bootloader on channel ‘SYSTEM’.The file will be downloaded and the Bootloader will be started.
        //A parameter file ‘CONFIG.NXD’ on channel ‘CIFX’. The file will be downloaded and will take set of parameters in use.
        //A file with any file type like ’parameter’. The file can be downloaded the file name of the parameter of the file will not be changed. 
        private bool ChannelDownload(uint ulMode, string sFilePath, ref string errMsg)
        {
            bool bRet = true;

            errMsg = string.Empty;

            try
            {
                // Same checks as SysDeviceDownload. A bad mode or a missing file returns false and
                // leaves errMsg empty.
                if (ulMode < 1 || ulMode > 5)
                {
                    CommDataFun.writelog(TAG, "channel download mode is invalid.", false);
                    return false;
                }
                if (!(File.Exists(sFilePath)))
                {
                    CommDataFun.writelog(TAG, "no channel download file.", false);
                    return false;
                }

                int lRet = 0;
                UInt32 ulFileSize = 0;

                string fileName = string.Empty;
                fileName = sFilePath.Substring(sFilePath.LastIndexOf("\\") + 1);

                byte[] sFileData = ReadFile(sFilePath);

                // Writes through the open channel rather than taking a channel number.
                // StackConfiguration wraps this call with an unlock before it and a reset and lock
                // after it.
                lRet = cifXUserObj.xChannelDownload(ulMode, fileName, sFileData, ref ulFileSize);
                if (lRet != cifxBase.CIFX_NO_ERROR)
                {
                    errMsg = cifxBase.SetLastError(lRet);
                    CommDataFun.writelog(TAG, "xChannelDownload() failed. Error= " + errMsg, false);

                    bRet = false;
                }
            }
            catch (Exception ex)
            {
                errMsg = ex.ToString();
                CommDataFun.writelog(TAG, "ChannelDownload() ex: " + ex.ToString(), false);

                bRet = false;
            }

            return bRet;
        }

        //Uploads a file from an channel, with respect to the data source. 
        //The behavior of the command depends on the channel, the the following data sources:
        //File  
        //Mailbox  
        //Register  
        //Dual-Ported Memory  
        private bool ChannelUpload(uint ulMode, string sFileName, byte[] abFileData, ref string errMsg)
        {
            bool bRet = true;

            errMsg = string.Empty;

            try
            {
                if (ulMode < 1 || ulMode > 5)
                {
                    CommDataFun.writelog(TAG, "channel upload mode is invalid.", false);
                    return false;
                }

                int lRet = 0;
                uint uiSizeOfFile = 0;

                lRet = cifXUserObj.xChannelUpload(ulMode, sFileName, abFileData, ref uiSizeOfFile);
                if (lRet != cifxBase.CIFX_NO_ERROR)
                {
                    errMsg = cifxBase.SetLastError(lRet);
                    CommDataFun.writelog(TAG, "xChannelUpload() failed. Error= " + errMsg, false);

                    bRet = false;
                }
            }
            catch (Exception ex)
            {
                errMsg = ex.ToString();
                CommDataFun.writelog(TAG, "ChannelUpload() ex: " + ex.ToString(), false);

                bRet = false;
            }

            return bRet;
        }

        //This function resets the communication channel without resetting the whole device. 
        //Additionally a reset can be performed by using the function xChannelControlBlock().
        private bool ChannelReset(ref string errMsg)
        {
            bool bRet = true;

            errMsg = string.Empty;

            try
            {
                int lRet = 0;

                // Resets only the open communication channel, waiting up to ulChannelTimeout.
                // StackConfiguration calls it right after a download.
                lRet = cifXUserObj.xChannelReset(ulChannelTimeout);
                if (lRet != cifxBase.CIFX_NO_ERROR)
                {
                    errMsg = cifxBase.SetLastError(lRet);
                    CommDataFun.writelog(TAG, "xChannelReset() failed. Error= " + errMsg, false);

                    bRet = false;
                }
            }
            catch (Exception ex)
            {
                errMsg = ex.ToString();
                CommDataFun.writelog(TAG, "ChannelReset() ex: " + ex.ToString(), false);

                bRet = false;
            }

            return bRet;
        }
        #endregion Channel files and reset

        #region Channel information and state
        //The function fills the CHANNEL_INFORMATION structure with information about the given communication channel.
        private bool GetChannelInfo(ref string errMsg, bool IsShowInfo)
        {
            bool bRet = true;

            errMsg = string.Empty;

            try
            {
                int lRet = 0;

                // Refreshes the static ChannelInformation that IsChannelOK, GetChannelIOInfo and
                // CopyCIFXFiles read.
                lRet = cifXUserObj.xChannelInfo();
                if (lRet != cifxBase.CIFX_NO_ERROR)
                {
                    errMsg = cifxBase.SetLastError(lRet);
                    CommDataFun.writelog(TAG, "xChannelInfo() failed. Error= " + errMsg, false);

                    bRet = false;
                }

                // IsChannelOK passes false so it can poll without writing a log line on every
                // call.
                if (IsShowInfo)
                {
                    showInfo(cifXUser.ChannelInformation);
                }
            }
            catch (Exception ex)
            {
                errMsg = ex.ToString();
                CommDataFun.writelog(TAG, "GetChannelInfo() ex: " + ex.ToString(), false);

                bRet = false;
            }

            return bRet;
        }

        private bool GetChannelIOInfo(ref string errMsg)
        {
            bool bRet = true;

            errMsg = string.Empty;

            try
            {
                int lRet = 0;

                // Area counts come from the last ChannelInformation read, so GetChannelInfo should
                // run first. With zero areas, both loops are skipped and the method returns true.
                UInt32 ulInAreaCnt = cifXUser.ChannelInformation.ulIOInAreaCnt;
                UInt32 ulOutAreaCnt = cifXUser.ChannelInformation.ulIOOutAreaCnt;
                for (UInt32 i = 0; i < ulInAreaCnt; i++)
                {
                    errMsg = string.Empty;

                    lRet = cifXUserObj.xChannelIOInfo(cifXUserObj.CIFX_IO_INPUT_AREA, i);
                    // A failing area is logged and the loop continues with the next one. Per-area
                    // errors never change the return value, and because errMsg is reset on each
                    // pass, it keeps only an error from the final area attempted.
                    if (lRet != cifxBase.CIFX_NO_ERROR)
                    {
                        errMsg = cifxBase.SetLastError(lRet);
                        CommDataFun.writelog(TAG, "xChannelIOInfo(cifXUserObj.CIFX_IO_INPUT_AREA," + i.ToString() + ") failed. " + errMsg, false);
                    }
                    else
                    {
                        showInfo(cifXUser.ChannelIOInformation);
                    }
                }
                for (UInt32 i = 0; i < ulOutAreaCnt; i++)
                {
                    errMsg = string.Empty;

                    lRet = cifXUserObj.xChannelIOInfo(cifXUserObj.CIFX_IO_OUTPUT_AREA, i);
                    if (lRet != cifxBase.CIFX_NO_ERROR)
                    {
                        errMsg = cifxBase.SetLastError(lRet);
                        CommDataFun.writelog(TAG, "xChannelIOInfo(cifXUserObj.CIFX_IO_INPUT_AREA," + i.ToString() + ") failed. " + errMsg, false);
                    }
                    else
                    {
                        showInfo(cifXUser.ChannelIOInformation);
                    }
                }
            }
            catch (Exception ex)
            {
                errMsg = ex.ToString();
                CommDataFun.writelog(TAG, "DriverClose() ex: " + ex.ToString(), false);

                bRet = false;
            }

            return bRet;
        }

        //This function controls the configuration status of the device. 
        //Configuration can be "locked", if that is done the device can not be reconfigured so long until an unlock occurs. 
        private bool ChannelConfigLock(int iSetStatus, ref string errMsg)
        {
            bool bRet = true;

            errMsg = string.Empty;

            try
            {
                int lRet = 0;

                // 0 unlocks, 1 locks, and 2 reads the lock state into puLockState. Any other value
                // makes no driver call, and lRet stays 0 for the check below.
                if (iSetStatus == 0)
                {
                    lRet = cifXUserObj.xChannelConfigLock(cifXUserObj.CIFX_CONFIGURATION_UNLOCK, ref puLockState, ulLockTimeout);
                }
                else if (iSetStatus == 1)
                {
                    lRet = cifXUserObj.xChannelConfigLock(cifXUserObj.CIFX_CONFIGURATION_LOCK, ref puLockState, ulLockTimeout);
                }
                else if (iSetStatus == 2)
                {
                    lRet = cifXUserObj.xChannelConfigLock(cifXUserObj.CIFX_CONFIGURATION_GETLOCKSTATE, ref puLockState, ulLockTimeout);
                }

                // All three modes report a failure the same way, so only errMsg tells a failed
                // lock from a failed state read.
                if (lRet != cifxBase.CIFX_NO_ERROR)
                {
                    errMsg = cifxBase.SetLastError(lRet);
                    CommDataFun.writelog(TAG, "xChannelConfigLock() failed. Error= " + errMsg, false);

                    bRet = false;
                }
            }
            catch (Exception ex)
            {
                errMsg = ex.ToString();
                CommDataFun.writelog(TAG, "ChannelConfigLock() ex: " + ex.ToString(), false);

                bRet = false;
            }

            return bRet;
        }

        //This function controls the communication state of the host application.
        //The state indicates to the device whether a host application can serve this communication channel or not.
        //Devices that have no firmware loaded can not communicate with a host application nor can a 
        //communication channel become active without a firmware running. 
        //The device will indicate its ability to run a communication channel using the global device status register.
        private bool ChannelHostState(int iSetStatus, ref string errMsg)
        {
            bool bRet = true;

            errMsg = string.Empty;

            try
            {
                int lRet = 0;

                // 0 signals not ready, 1 signals ready, and 2 reads the host state into
                // pulHostState. Any other value makes no driver call, and lRet stays 0.
                if (iSetStatus == 0)
                {
                    lRet = cifXUserObj.xChannelHostState(cifXUserObj.CIFX_HOST_STATE_NOT_READY, ref pulHostState, ulHostTimeout);
                }
                else if (iSetStatus == 1)
                {
                    lRet = cifXUserObj.xChannelHostState(cifXUserObj.CIFX_HOST_STATE_READY, ref pulHostState, ulHostTimeout);
                }
                else if (iSetStatus == 2)
                {
                    lRet = cifXUserObj.xChannelHostState(cifXUserObj.CIFX_HOST_STATE_READ, ref pulHostState, ulHostTimeout);
                }
                if (lRet != cifxBase.CIFX_NO_ERROR)
                {
                    errMsg = cifxBase.SetLastError(lRet);
                    CommDataFun.writelog(TAG, "xChannelHostState() failed. Error= " + errMsg, false);

                    bRet = false;
                }
            }
            catch (Exception ex)
            {
                errMsg = ex.ToString();
                CommDataFun.writelog(TAG, "ChannelHostState() ex: " + ex.ToString(), false);

                bRet = false;
            }

            return bRet;
        }

        //This function controls the state of the communication system. 
        //The firmware will be instructed to start or stop the communication. 
        private bool ChannelBusState(uint iSetStatus, ref int iBusState, ref string errMsg)
        {
            // Starts at -1, so a caller sees -1 when an exception occurs before a state is read.
            iBusState = -1;

            errMsg = string.Empty;

            try
            {
                int lRet = 0;

                // Unlike the lock and host-state wrappers, iSetStatus is compared with the
                // driver's own constants, so callers pass CIFX_BUS_STATE_OFF, CIFX_BUS_STATE_ON or
                // CIFX_BUS_STATE_GETSTATE directly. Any other value makes no call.
                if (iSetStatus == cifXUserObj.CIFX_BUS_STATE_OFF)
                {
                    lRet = cifXUserObj.xChannelBusState(cifXUserObj.CIFX_BUS_STATE_OFF, ref pulBusState, ulBusTimeout);
                }
                else if (iSetStatus == cifXUserObj.CIFX_BUS_STATE_ON)
                {
                    lRet = cifXUserObj.xChannelBusState(cifXUserObj.CIFX_BUS_STATE_ON, ref pulBusState, ulBusTimeout);
                }
                else if (iSetStatus == cifXUserObj.CIFX_BUS_STATE_GETSTATE)
                {
                    lRet = cifXUserObj.xChannelBusState(cifXUserObj.CIFX_BUS_STATE_GETSTATE, ref pulBusState, ulBusTimeout);
                }

                // Copied before the error check, so even a failed call reports the state the
                // driver last wrote, or the value left over from an earlier call.
                iBusState = (int)pulBusState;
                if (lRet != cifxBase.CIFX_NO_ERROR)
                {
                    errMsg = cifxBase.SetLastError(lRet);
                    CommDataFun.writelog(TAG, "xChannelBusState() failed. Error= " + errMsg, false);

                    return false;
                }
            }
            catch (Exception ex)
            {
                iBusState = -1;

                errMsg = ex.ToString();
                CommDataFun.writelog(TAG, "ChannelBusState() ex: " + ex.ToString(), false);

                return false;
            }

            return true;
        }

        //This function controls input and output data in channel’s cyclic control block. Because accessing the
        //DP-RAM are time consuming operations this function must not be called cyclically during runtime. The
        //data interface for control input and control output information between host and device is specified in the
        //Dual port memory intervace. Precondition for the execution is the activation of the channel firmware. 
        private bool ChannelControlBlock(int iSetStatus, ref string errMsg)
        {
            bool bRet = true;

            errMsg = string.Empty;

            try
            {
                int lRet = 0;

                // 1 reads and 2 writes the whole control block, from offset 0 with the marshaled
                // size of NETX_CONTROL_BLOCKtag. Other values make no call and return true.
                if (iSetStatus == 1)
                {
                    lRet = cifXUserObj.xChannelControlBlock(cifXUserObj.CIFX_CMD_READ_DATA, 0, (uint)Marshal.SizeOf(typeof(cifXUser.NETX_CONTROL_BLOCKtag)));
                }
                else if (iSetStatus == 2)
                {
                    lRet = cifXUserObj.xChannelControlBlock(cifXUserObj.CIFX_CMD_WRITE_DATA, 0, (uint)Marshal.SizeOf(typeof(cifXUser.NETX_CONTROL_BLOCKtag)));
                }

                if (lRet != cifxBase.CIFX_NO_ERROR)
                {
                    errMsg = cifxBase.SetLastError(lRet);
                    CommDataFun.writelog(TAG, "xChannelControlBlock() failed. Error= " + errMsg, false);

                    bRet = false;
                }
            }
            catch (Exception ex)
            {
                errMsg = ex.ToString();
                CommDataFun.writelog(TAG, "ChannelControlBlock() ex: " + ex.ToString(), false);

                bRet = false;
            }
            return bRet;
        }

        //This function can be used to read the status of the device from channel’s cyclic
        //status block. Because accessing the DP-RAM are time consuming operations this
        //function must not be called cyclically during runtime. The data interface for control
        //input and control output information between host and device is specified in the
        //Dual port memory intervace. Precondition for the execution is the activation of the channel firmware. 
        private bool ChannelCommonStatusBlock(ref string errMsg, bool isShowInfo)
        {
            bool bRet = true;

            errMsg = string.Empty;

            try
            {
                int lRet = 0;

                // Always reads the full common status block. The result lands in
                // cifXUser.ChannelCommonStatusBlock, which IsChannelCommunicationOK inspects.
                lRet = cifXUserObj.xChannelCommonStatusBlock(cifXUserObj.CIFX_CMD_READ_DATA, 0, (uint)Marshal.SizeOf(typeof(cifXUser.NETX_COMMON_STATUS_BLOCKtag)));
                if (lRet != cifxBase.CIFX_NO_ERROR)
                {
                    errMsg = cifxBase.SetLastError(lRet);
                    CommDataFun.writelog(TAG, "xChannelCommonStatusBlock() failed. Error= " + errMsg, false);

                    bRet = false;
                }

                if (isShowInfo)
                {
                    showInfo(cifXUser.ChannelCommonStatusBlock);
                }
            }
            catch (Exception ex)
            {
                errMsg = ex.ToString();
                CommDataFun.writelog(TAG, "ChannelCommonStatusBlock() ex: " + ex.ToString(), false);

                bRet = false;
            }

            return bRet;
        }
        #endregion Channel information and state

        #region IO Data
        /// <summary>
        /// 20160113 Get IO Data input or output data
        /// </summary>
        /// <param name="IOData">input and output parameter</param>
        /// <param name="errMsg">error log</param>
        /// <returns></returns>
        public bool ReadChannelIOData(ref byte[] IOData, ref string errMsg)
        {
            try
            {
                int lRet = 0;

                errMsg = string.Empty;

                // The buffer length sets how many bytes are read, from offset 0 of area 0. A null
                // buffer raises an exception, which the catch below reports as false.
                lRet = cifXUserObj.xChannelIORead(ulIOAreaNumber, ulIOOffset, (uint)IOData.Length, ref IOData);//(UInt32 ulAreaNumber, UInt32 ulOffset, UInt32 ulDataLen, out Byte[] abData)
                if (lRet != cifxBase.CIFX_NO_ERROR)
                {
                    errMsg = cifxBase.SetLastError(lRet);
                    CommDataFun.writelog(TAG, "xChannelIORead() failed. Error= " + errMsg, false);

                    return false;
                }
            }
            catch (Exception ex)
            {
                errMsg = ex.ToString();
                CommDataFun.writelog(TAG, "ReadChannelIOData() ex: " + ex.ToString(), false);

                return false;
            }

            return true;
        }

        /// <summary>
        /// 20160113 Set IO Data input or output data
        /// </summary>
        /// <param name="IOData">input and output parameter</param>
        /// <param name="errMsg">error log</param>
        /// <returns></returns>
        public bool WriteChannelIOData(byte[] IOData, ref string errMsg)
        {
            try
            {
                int lRet = 0;

                errMsg = string.Empty;

                // Writes every byte of IOData to area 0 from offset 0. The caller's array length
                // alone decides how much is sent.
                lRet = cifXUserObj.xChannelIOWrite(ulIOAreaNumber, ulIOOffset, (uint)IOData.Length, ref IOData);
                if (lRet != cifxBase.CIFX_NO_ERROR)
                {
                    errMsg = cifxBase.SetLastError(lRet);
                    CommDataFun.writelog(TAG, "xChannelIOWrite() failed. Error= " + errMsg, false);

                    return false;
                }
            }
            catch (Exception ex)
            {
                errMsg = ex.ToString();
                CommDataFun.writelog(TAG, "WriteChannelIOData() ex: " + ex.ToString(), false);

                return false;
            }

            return true;
        }
        #endregion IO Data

        //20150418 for debug
        private void showInfo(object param)
        {
            StringBuilder msg = new StringBuilder();
            // The argument only chooses a branch by its runtime type. The logged text comes from
            // the matching static cifXUser member, not from the argument itself. A type not listed
            // logs an empty line, and a null argument throws here.
            Type type = param.GetType();// Get the type of this instance.
            if (type == typeof(cifXUser.DRIVER_INFORMATIONtag))
            {
                msg.Append(cifXUser.DriverInformation.ToString());
            }
            else if (type == typeof(cifXUser.CIFX_DIRECTORYENTRYtag))
            {
                msg.Append(cifXUser.CifXdirectoryEntry.ToString());
            }
            else if (type == typeof(cifXUser.SYSTEM_CHANNEL_INFORMATIONtag))
            {
                msg.Append(cifXUser.SystemChannelInformation.ToString());
            }
            else if (type == typeof(cifXUser.SYSTEM_CHANNEL_INFO_BLOCKtag))
            {
                msg.Append(cifXUser.SystemchannelSystemInfoBlock.ToString());
            }
            else if (type == typeof(cifXUser.SYSTEM_CHANNEL_SYSTEM_CONTROL_BLOCKtag))
            {
                msg.Append(cifXUser.SystemChannelSystemControlBlock.ToString());
            }
            else if (type == typeof(cifXUser.SYSTEM_CHANNEL_SYSTEM_STATUS_BLOCKtag))
            {
                msg.Append(cifXUser.SystemChannelSystemStatusBlock.ToString());
            }
            else if (type == typeof(cifXUser.BOARD_INFORMATIONtag))
            {
                msg.Append(cifXUser.BoardInformation.ToString());
            }
            else if (type == typeof(cifXUser.CHANNEL_INFORMATIONtag))
            {
                msg.Append(cifXUser.ChannelInformation.ToString());
            }
            else if (type == typeof(cifXUser.CHANNEL_IO_INFORMATIONtag))
            {
                msg.Append(cifXUser.ChannelIOInformation.ToString());
            }
            else if (type == typeof(cifXUser.NETX_COMMON_STATUS_BLOCKtag))
            {
                msg.Append(cifXUser.ChannelCommonStatusBlock.ToString());
            }
            // Writes one log line per call. In GetChannelIOInfo that means one line for each area
            // read successfully.
            CommDataFun.writelog(TAG, msg.ToString(), false);
        }

        #region cifX Firmware Initial
        private bool ChannelHandlingOpen(ref string errMsg)
        {
            // Stops at the first failed step and leaves any earlier step in effect.
            // ChannelHandlingClose undoes these steps in reverse order.
            errMsg = string.Empty;

            // 1.Open a dedicated Channel
            if (!ChannelOpen(ref errMsg)) { return false; }

            // 2.Inform the firmware about the presence of a host application
            if (!ChannelHostState((int)cifXUserObj.CIFX_HOST_STATE_READY, ref errMsg)) { return false; }

            // 3.Lock cifX Channel
            //Lock the device configuration to avoid the change of the configuration while uploading the file or 
            //Lock the device configuration while no configuration file was used for configuration
            //Using a locked configuration avoids the change of the configuration while downloading configuration/firmware file or
            //while using the device without a downloaded configuration
            if (!ChannelConfigLock((int)cifXUserObj.CIFX_CONFIGURATION_LOCK, ref errMsg)) { return false; }

            return true;
        }

        private bool StackConfiguration(uint ulMode, string sFilePath, ref string errMsg)
        {
            // The configuration is locked again only when the download and the reset both succeed.
            // A failure at either step leaves the channel unlocked.
            errMsg = string.Empty;

            // 1.Unlock cifX Channel
            //Unlock the device configuration for uploading the file or 
            //Unlock the device configuration for using it without a downloaded configuration
            if (!ChannelConfigLock((int)cifXUserObj.CIFX_CONFIGURATION_UNLOCK, ref errMsg)) { return false; }

            // 2.Download configuration/firmware file
            if (!ChannelDownload(ulMode, sFilePath, ref errMsg)) { return false; }

            //20150417 m9515 transceiver update後,firmware接線恢復,autoscan時,會有5124(0x1404) "ERR_PACKET_ECHO: communication error" error,
            //但firmware實際上已通訊,cifx Reset即可解決
            // 3.Reset the Channel
            if (!ChannelReset(ref errMsg)) { return false; }

            // 4.Lock cifX Channel
            //Lock the device configuration to avoid the change of the configuration while uploading the file or 
            //Lock the device configuration while no configuration file was used for configuration
            //Using a locked configuration avoids the change of the configuration while downloading configuration/firmware file or
            //while using the device without a downloaded configuration
            if (!ChannelConfigLock((int)cifXUserObj.CIFX_CONFIGURATION_LOCK, ref errMsg)) { return false; }

            // Reached only when unlock, download, reset and lock all succeeded.
            return true;
        }

        private bool ChannelHandlingActivateBusCommunication(ref string errMsg)
        {
            // Only switches the bus on. The state returned in eBusState is discarded.
            errMsg = string.Empty;

            // 1.Set the BUS to ON to stop/start communication
            int eBusState = -1;
            if (!ChannelBusState(cifXUserObj.CIFX_BUS_STATE_ON, ref eBusState, ref errMsg)) { return false; }

            return true;
        }

        //20170413 add
        private bool ChannelHandlingClose(ref string errMsg)
        {
            errMsg = string.Empty;

            // The configuration is unlocked before the host signals not-ready and the channel is
            // closed, which reverses ChannelHandlingOpen.
            if (!ChannelConfigLock((int)cifXUserObj.CIFX_CONFIGURATION_UNLOCK, ref errMsg)) { return false; }
            if (!ChannelHostState((int)cifXUserObj.CIFX_HOST_STATE_NOT_READY, ref errMsg)) { return false; }
            // The channel is closed only if the unlock and the not-ready signal both succeed. An
            // earlier failure leaves it open, and Disable then stops before closing the system
            // device and the driver.
            if (!ChannelClose(ref errMsg)) { return false; }

            return true;
        }

        // 20170116 add
        /// <summary>
        /// 檢查Channel狀態
        /// </summary>
        public bool IsChannelOK()
        {
            // 先檢查cifXChannelState是否OK 再往下走
            string errMsg = string.Empty;

            // Reads fresh channel information without logging it. A failed read counts as not OK.
            if (!GetChannelInfo(ref errMsg, false))
            {                
                return false;
            }            

            // 表示有錯誤
            if (cifXUser.ChannelInformation.ulChannelError != 0)
            {                
                // Any nonzero ulChannelError means not OK. Its value is not interpreted here.
                return false;
            }

            return true;
        }

        // 20170116 add
        /// <summary>
        /// 檢查Channel通訊狀態
        /// </summary>
        public bool IsChannelCommunicationOK()
        {
            // 先檢查cifXChannelState是否OK 再往下走
            string errMsg = string.Empty;

            // Reads the common status block without logging it. A failed read counts as not OK.
            if (!ChannelCommonStatusBlock(ref errMsg, false))
            {                
                return false;
            }
            // Only a communication state equal to 4 counts as OK. Every other value returns false.
            if (cifXUser.ChannelCommonStatusBlock.ulCommunicationState != 4)
            {
                return false;
            }

            return true;
        }
        #endregion cifX Firmware Initial

        #region cifX Enable & Disable

        // cifX模組使能=打開驅動程式、韌體載入及apply cifX韌體、設定網路id
        public int Enable(ref string errMsg)
        {
            // The steps run in a fixed order because each depends on the one before: the driver
            // handle, then ActiveBoard and ActiveChannel from enumeration, then the system device
            // for that board, then the channel. On failure it returns at once with cifXActive
            // false and errMsg from the failing step, and does not close what earlier steps
            // opened.
            errMsg = string.Empty;

            // Step 1  Open driver.
            if (!DriverOpen(ref errMsg))
            {
                cifXActive = false;                
                return CIFXDriverStatus.FailEnDisable;
            }

            //Step 1.5 (20170608) add for exchange PNIO to ECAT
            int status = EnumBoardChannel(protocolType, ref errMsg);
            // FailWrongDriver passes through unchanged, while every other enumeration failure is
            // folded into FailEnDisable. This relies on failure codes comparing below Pass.
            if(status == CIFXDriverStatus.FailWrongDriver)
            {
                cifXActive = false;
                return CIFXDriverStatus.FailWrongDriver;
            }
            else
            if (status < CIFXDriverStatus.Pass)
            {
                cifXActive = false;
                return CIFXDriverStatus.FailEnDisable;
            }

            //Step 2. Open a system device instance
            if (!SysDeviceOpen(ref errMsg))
            {
                cifXActive = false;                
                return CIFXDriverStatus.FailEnDisable;
            }

            //Step 3 Prapare for communication with Firmware
            if (!ChannelHandlingOpen(ref errMsg))
            {
                cifXActive = false;
                return CIFXDriverStatus.FailEnDisable;
            }            

            //Start Run application..
            cifXActive = true;
            // cifXActive becomes true only here, after every step has succeeded.
            return CIFXDriverStatus.Pass;            
        }

        // cifX模組停用=熄燈、釋放cifX資源及關閉driver
        public int Disable(ref string errMsg)
        {
            // Closes in the reverse order of Enable and stops at the first failure, so the
            // resources after that step stay open. Every exit path leaves cifXActive false.
            errMsg = string.Empty;

            // Step 99 Stop using Firmware          
            //Sets the communication state to off and closes the channel and the device.Necessary to release the adapter.             
            if (!ChannelHandlingClose(ref errMsg)) { cifXActive = false; return CIFXDriverStatus.FailEnDisable; }

            // Step 99 
            if (!SysDeviceClose(ref errMsg)) { cifXActive = false; return CIFXDriverStatus.FailEnDisable; }

            // Step 99
            if (!DriverClose(ref errMsg)) { cifXActive = false; return CIFXDriverStatus.FailEnDisable; }

            cifXActive = false;                        
            return CIFXDriverStatus.Pass;
        }

        /// <summary>
        /// 20150708 cifX SDK原有的列舉動作.用於UpdateUtility在使用cifx進行FW download切換時或爛掉時的檢查
        /// </summary>        
        public bool GetActiveBoardAndChannelInfo()
        {
            // Opens the driver only long enough to enumerate, closing it on each exit path once
            // the open has succeeded. The enumeration's side effects on cifXUser.ActiveBoard and
            // cifXUser.ActiveChannel remain after the close.
            string errMsg = string.Empty;

            // Step 1  Open driver.
            if (!DriverOpen(ref errMsg))
            {
                return false;
            }

            // 20170405 add, 如cifx module內部為Profinet A,on時driver會無法關閉.
            // Step 3
            string activeBoard = string.Empty;
            uint activeBordCnt = 0;

            errMsg = string.Empty;
            if (!GetActiveBoard(ref activeBoard, ref activeBordCnt, ref errMsg))
            {
                // The close result is ignored because the method already reports failure, and
                // errMsg is a local here.
                DriverClose(ref errMsg);
                return false;
            }

            // Step 4
            string activeChName = string.Empty;
            uint activeChannelCnt = 0;

            errMsg = string.Empty;
            if (!GetActiveChannel(activeBordCnt, ref activeChName, ref activeChannelCnt, ref errMsg))
            {
                DriverClose(ref errMsg);
                return false;
            }
            
            // Step 99 Close driver.
            if (!DriverClose(ref errMsg)) { return false; }

            return true;
        }

        #endregion cifX Enable & Disable
    }
}
