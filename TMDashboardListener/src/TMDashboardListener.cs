/*
 * Runs a TCP listener that takes framed commands from clients and acts on them: it adds entries to
 * an XML config, forwards a run command to another TCP service, or stores uploaded files.
 * Program.Main builds a DashboardListener. Its constructor reads DashboradConfig.xml to set
 * Program.RMSIP and Program.ManagementPort, binds the listener, and then starts a background
 * accept thread. Each accepted socket gets its own background thread, which rebuilds frames (a
 * 4-byte length, a type byte, then the payload) and hands each complete frame to a Task. All these
 * threads share the _Mastertcplistenerstate flag, and the tasks share configFile under a lock.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Microsoft.Win32;
using System.Xml;
using Newtonsoft.Json;
using System.Xml.Serialization;
using Newtonsoft.Json.Linq;
using System.Diagnostics;
using CommonLib;
using CommonLib.Database;


namespace TMDashboardListener
{
    /// <summary>
    /// Owns the listening socket, the loaded config document and the per-connection receive
    /// threads.
    /// </summary>
    public class DashboardListener
    {
        //宣告事件…
        public event MyDelegate EventToContainer;
        /// <summary>
        /// Goes up by one at each logged failure in this class; it is separate from
        /// Program.RMSDBErrorCount.
        /// </summary>
        private int RMSDBErrorCount = 0;
        private TcpListener _MastertcpListener = null;
        /// <summary>
        /// The accept loop and every connection loop run only while this is true; the accept
        /// thread's finally block is the one place that sets it back to false, which also ends
        /// every open connection loop.
        /// </summary>
        private bool _Mastertcplistenerstate = false;

        private DataSource masterDB_DataSource = null;

        List<string> ActionFormLists = new List<string>();
        List<CommonLib.Editor.ActionForm> ActionFormLists_ActionForm = new List<CommonLib.Editor.ActionForm>();

        /// <summary>
        /// Holds the outgoing connection of the most recent RUNDashborad command; each such command
        /// replaces it.
        /// </summary>
        private Socket socket = null;
        /// <summary>
        /// Loaded once by read_SystemFile and then changed and saved by WriteAutoRUN, so callers
        /// lock on it before use.
        /// </summary>
        private XmlDocument configFile = new XmlDocument();

        public DashboardListener()
        {

            // Must run first, because it sets Program.RMSIP and Program.ManagementPort, and the
            // listener below binds to them.
            if (read_SystemFile())
            {
                _MastertcpListener = new TcpListener(IPAddress.Parse(Program.RMSIP), Program.ManagementPort);
                _Mastertcplistenerstate = true;

                Thread MasterRMSTcpListenerThread = new Thread(MasterTcpListenerThread);
                // A background thread does not keep the process alive; Main's infinite sleep does
                // that.
                MasterRMSTcpListenerThread.IsBackground = true;
                MasterRMSTcpListenerThread.Start();
            }
            else
            {
                RMSDBErrorCount++;
                // On failure no listener is created and no thread starts, so the process stays up
                // but accepts nothing.
                Program._LOG.Write_ConfigError(1, "OnStart", LogSourceName.RMS, "", RMSError.ConfigFileError_DBFail, 0, "TMDashboardListener init fail");
            }

            // This record is written on both the success path and the failure path.
            Program._LOG.Write_Record(0, "", LogTitle.Program, LogSourceName.RMS, "", "===TMDashboardListener init :OK===");
 
        }

        /// <summary>
        /// Works like the default constructor but binds to ip1 in place of Program.RMSIP; the port
        /// still comes from the config, and RMSIP is still set from the config for the outgoing
        /// RUNDashborad connection.
        /// </summary>
        public DashboardListener(string ip1)
        {

            if (read_SystemFile())
            {
                _MastertcpListener = new TcpListener(IPAddress.Parse(ip1), Program.ManagementPort);
                _Mastertcplistenerstate = true;

                Thread MasterRMSTcpListenerThread = new Thread(MasterTcpListenerThread);
                MasterRMSTcpListenerThread.IsBackground = true;
                MasterRMSTcpListenerThread.Start();
            }
            else
            {
                RMSDBErrorCount++;
                Program._LOG.Write_ConfigError(1, "OnStart", LogSourceName.RMS, "", RMSError.ConfigFileError_DBFail, 0, "TMDashboardListener init fail");
            }

            Program._LOG.Write_Record(0, "", LogTitle.Program, LogSourceName.RMS, "", "===TMDashboardListener init :OK===");

        }

        private void TMDashboardListener_Load()
        {

        }

        #region [read_SystemFile]
        private bool read_SystemFile(uint logid = 0)
        {
            Program._LOG.Write_Record(0, "", LogTitle.Program, LogSourceName.RMS, "", "TMDashboardListener read systemfile start");
            try
            {
                if (File.Exists(Application.StartupPath + "\\Tools\\TMDashborad\\DashboradConfig.xml"))
                {
                    configFile.Load(Application.StartupPath + "\\Tools\\TMDashborad\\DashboradConfig.xml");
                    Program._LOG.Write_Record(0, "", LogTitle.Program, LogSourceName.RMS, "", "Path: " + Application.StartupPath + "\\Tools\\TMDashborad\\DashboradConfig.xml");
                    XmlNode containerConfigList = configFile.SelectSingleNode("configuration/ContainerConfig");
                    if (containerConfigList != null)
                    {
                        string _ip = "";
                        // Each child of ContainerConfig is read in order, so an ip or port on a
                        // later child overwrites one on an earlier child.
                        foreach (XmlNode config in containerConfigList.ChildNodes)
                        {
                            if (config.Attributes != null)
                            {
                                foreach (XmlAttribute xa in config.Attributes)
                                {
                                    // Attribute names are matched case-insensitively, so "IP" and
                                    // "Port" are accepted as well.
                                    switch (xa.Name.ToLower())
                                    {
                                        case "ip":
                                            bool foundIP = false;
                                            _ip = config.Attributes[xa.Name].Value.Trim();
                                            // The loopback address is accepted without a DNS
                                            // lookup.
                                            if (_ip == IPAddress.Loopback.ToString())
                                            {
                                                foundIP = true; //找到IP
                                            }
                                            else
                                            {
                                                // Any other address must equal one of the IPv4
                                                // addresses that this host's name resolves to; IPv6
                                                // entries are skipped.
                                                string hostName = Dns.GetHostName();
                                                IPHostEntry ipHostEntry = Dns.GetHostEntry(hostName);
                                                foreach (IPAddress ipAddress in ipHostEntry.AddressList)
                                                {
                                                    if (ipAddress.AddressFamily == AddressFamily.InterNetwork)
                                                    {
                                                        if (_ip == ipAddress.ToString().Trim())
                                                        {
                                                            foundIP = true; //找到IP
                                                            break;
                                                        }
                                                    }
                                                    if (foundIP) break;
                                                }
                                            }
                                            if (foundIP)
                                            {
                                                Program.RMSIP = _ip;
                                            }
                                            else
                                            {
                                                RMSDBErrorCount++;
                                                Program._LOG.Write_ConfigError(logid, "read DashboradConfig.xml", LogSourceName.RMS, "", RMSError.ConfigFileError_DBFail, 0, "RMSIP=" + _ip + " fail.");
                                                // Returning here skips any remaining attributes and
                                                // children, and the listener is never created.
                                                return false;
                                            }

                                            break;
                                        case "port":
                                            // A value that is not numeric throws, so the catch
                                            // below returns false.
                                            Program.ManagementPort = Int32.Parse(config.Attributes[xa.Name].Value);
                                            break;
                                        default://default allow
                                            break;
                                    }
                                }
                            }

                        }
                    }
                }
            }
            catch (Exception ex)
            {
                RMSDBErrorCount++;
                Program._LOG.Write_ExceptionError(logid, "read_DashboradConfig", RMSError.Program_Ex, LogSourceName.RMS, "", 0, ex.Message);
                return false;
            }
            
            Program._LOG.Write_Record(0, "", LogTitle.Program, LogSourceName.RMS, "", "TMDashboardListener read systemfile done");
            return true;
        }
        #endregion

        #region TCP連線
        #region MasterRMS device連線
        /// <summary>
        /// Checks Pending rather than blocking in AcceptSocket, so the loop can notice the state
        /// flag turning false within about 100 ms.
        /// </summary>
        public void MasterTcpListenerThread()
        {
            Program._LOG.Write_Record(0, "", LogTitle.Program, LogSourceName.RMS, "", "TMDashboardListener MasterTcpListenerThread start");
            Socket _sockinfo = null;
            try
            {
                _MastertcpListener.Start();
                while (_Mastertcplistenerstate)
                {
                    //必要的判斷：如果沒有連線，就讓步給其他執行緒
                    if (_MastertcpListener == null || !_MastertcpListener.Pending())//連線端
                    {
                        // Waits up to 100 ms but returns at once if the state flag is cleared.
                        SpinWait.SpinUntil(() => { return !_Mastertcplistenerstate; }, 100);
                        continue;
                    }
                    else
                    {
                        //如果TCP連線到,透過Socket與客戶端連線做資料交換
                        _sockinfo = _MastertcpListener.AcceptSocket();//連線端
                        if (_Mastertcplistenerstate)
                        {
                            Thread LoginProcessRequest_Thread = new Thread(MasterProcessRequest);
                            LoginProcessRequest_Thread.IsBackground = true;
                            // One thread per client: a slow or idle client does not hold up the
                            // accept loop.
                            LoginProcessRequest_Thread.Start(_sockinfo);
                        }
                    }
                }

                if (_MastertcpListener != null)
                {
                    _MastertcpListener.Stop();
                }
            }
            catch (Exception ex)
            {
                if (_MastertcpListener != null)
                {
                    _MastertcpListener.Stop();
                }
                RMSDBErrorCount++;
                Program._LOG.Write_ExceptionError(1, "MasterTcpListenerThread", RMSError.Program_Ex, LogSourceName.RMS, "", 0, ex.Message);
            }
            finally
            {
                // Clearing the flag on any exit also makes every connection thread leave its
                // receive loop after its next read.
                _Mastertcplistenerstate = false;
            }
            Program._LOG.Write_Record(0, "", LogTitle.Program, LogSourceName.RMS, "", "TMDashboardListener MasterTcpListenerThread done");
        }

        /// <summary>
        /// Reads raw bytes, buffers them in totalBytes, and splits them into frames: 4 bytes of
        /// payload length (BitConverter, host byte order), 1 command byte, then the payload.
        /// Example on a little-endian host: 03 00 00 00 01 61 62 63 is type 1 with payload "abc";
        /// it may arrive over several reads, and nothing is dispatched until all 8 bytes are
        /// present.
        /// </summary>
        private void MasterProcessRequest(object socket)
        {  
            if(socket == null)
            {
                return;
            }
            object lockObj = new object();
            Socket _sockinfo = (Socket)socket;
            // Each read takes at most 1024 bytes, so a larger frame builds up over several reads
            // in totalBytes.
            byte[] RecvDataBuf = new byte[1024];
            List<byte> totalBytes = new List<byte>();
            
            string ipport = "";
            try
            {
                // On a connected TCP socket, ReceiveFrom simply reads the stream; ep is kept only
                // as text for logging and for the handlers.
                EndPoint ep = _sockinfo.RemoteEndPoint;
                ipport = ep.ToString();
                _sockinfo.IOControl(IOControlCode.KeepAliveValues, ToolFun.KeepAlive(1, 5 * 1000, 1 * 1000), null);	//設定Keep-Alive

                int recvCnt = 0;
                while (_Mastertcplistenerstate)
                {
                    recvCnt = _sockinfo.ReceiveFrom(RecvDataBuf, ref ep);
                    // A read of zero bytes means the peer closed the connection, so the loop ends
                    // and the socket is closed.
                    if (recvCnt == 0)
                    {
                        break;
                    }
                    byte[] rData = new byte[recvCnt];
                    Array.Copy(RecvDataBuf, rData, recvCnt);

                    try
                    {
                        lock (lockObj)
                        {
                            recvCnt = 0;
                            totalBytes.AddRange(rData);
                            // With fewer than 5 bytes the length and type are not yet known;
                            // continue goes back and reads more.
                            if (totalBytes.Count < 5) continue;

                            byte[] contextLength = new byte[] { totalBytes[0], totalBytes[1], totalBytes[2], totalBytes[3] };
                            int _len = BitConverter.ToInt32(contextLength, 0);

                            // Waits until the whole payload has arrived; for length 3 that means
                            // at least 8 bytes in the buffer.
                            if (totalBytes.Count < _len + 5) continue;
                            // One read can hold several frames, so this loop dispatches each
                            // complete frame in turn and keeps any trailing partial frame for the
                            // next read.
                            do
                            {
                                byte _cmdType = totalBytes[4];
                                // _data is declared inside the loop, so each Task below captures
                                // only its own frame's payload.
                                List<byte> _data = totalBytes.GetRange(5, _len);
                                totalBytes.RemoveRange(0, _len + 5); //remove (encode nonce + data)

                                // Type 1 is a comma-separated text command, 0xfc is a file upload,
                                // 0xfd is ignored and 0xfe is a JSON RMSProtocol object; any other
                                // type is logged and its payload dropped.
                                switch (_cmdType)
                                {
                                    case 1:
                                        #region 0x01 Container Server Command
                                        {
                                            var theString = Encoding.UTF8.GetString(_data.ToArray(), 0, _data.Count);
                                            string[] cmd = theString.Split(new char[] { ',' });
                                            Task cmd_rmsreport2 = new Task(() =>
                                            {
                                                ResolveData2String(ipport, cmd);
                                            });
                                            cmd_rmsreport2.Start();
                                        }
                                        #endregion
                                        break;
                                    case 0xfc://252
                                        #region 0xfc
                                        Task cmd_rmsreport252 = new Task(() =>
                                        {
                                            Master_ResolveData2File(ipport, _data.ToArray());
                                        });
                                        cmd_rmsreport252.Start();
                                        #endregion
                                        break;
                                    case 0xfd://253
                                        break;
                                    case 0xfe://254
                                        #region 0xfe
                                        // The JSON is parsed on this receive thread, so bad JSON
                                        // throws into the inner catch, which ends this connection.
                                        RMSProtocol obj = JsonConvert.DeserializeObject<RMSProtocol>(Encoding.UTF8.GetString(_data.ToArray(), 0, _data.Count));
                                        Task cmd_rmsreport254 = new Task(() =>
                                        {
                                            Master_ResolveData2RMSProtocol(_sockinfo, ipport, obj);
                                        });
                                        cmd_rmsreport254.Start();
                                        #endregion
                                        break;
                                    default:
                                        RMSDBErrorCount++;
                                        Program._LOG.Write_RunError(1, "", "MasterProcessRequest", RMSError.Program_Case_Empty, LogSourceName.Container, ipport, 0, "收到未定義的封包");
                                        break;
                                }

                                // Stops when the leftover bytes do not yet hold a full header and
                                // payload; they stay in totalBytes for the next read.
                                if (totalBytes.Count < 5) break;
                                contextLength = new byte[] { totalBytes[0], totalBytes[1], totalBytes[2], totalBytes[3] };
                                _len = BitConverter.ToInt32(contextLength, 0);
                                if (totalBytes.Count < _len + 5) break;
                            } while (totalBytes.Count >= 5 && _Mastertcplistenerstate);

                        }

                    }
                    catch (Exception ex)
                    {
                        RMSDBErrorCount++;
                        Program._LOG.Write_ExceptionError(1, "MasterProcessRequest", RMSError.Program_Ex, LogSourceName.RMS, "", 0, ex.Message);
                        // Any error while parsing frames ends the loop, and the connection is
                        // closed below.
                        break;
                    }
                }
            }
            catch (Exception ex)
            {

                RMSDBErrorCount++;
                Program._LOG.Write_ExceptionError(1, "MasterProcessRequest", RMSError.Program_Ex, LogSourceName.RMS, "", 0, ex.Message);
            }

            lockObj = null;
            if (_sockinfo != null)
            {

                _sockinfo.Close();
            }
        }

        /// <summary>
        /// Handles a type-1 text command, where cmd[0] is the verb and cmd[1] is its argument.
        /// Errors, including a missing cmd[1], are caught and logged.
        /// </summary>
        private void ResolveData2String(string ipport, string[] cmd)
        {
            Program._LOG.Write_Record(0, "", LogTitle.Program, LogSourceName.RMS, "", "TMDashboardListener ResolveData2String start: " + ipport + ", " + string.Join(", ", cmd));
            string ip = ipport.Split(new char[] { ':' })[0].Trim();
            try
            {
                for (int i=1;i< cmd.Length;i++)
                {
                    // The payload is split on commas, so a 0x03 byte inside a field stands for a
                    // comma and is turned back into one here; cmd[0] is left as it is.
                    cmd[i] = cmd[i].Replace("\x03", ",");
                }


                switch (cmd[0])
                {
                    case "WriteAutoRUN":
                        // Many tasks can run at once, so each change to configFile and each save
                        // happen under this lock.
                        lock (configFile)
                        {
                            // found stays true only if no existing AutoRunLists/List has the same
                            // trimmed text as cmd[1], so duplicates are not added.
                            bool found = true;
                            XmlNodeList runList = configFile.SelectNodes("configuration/ActionConfig/AutoRunLists/List");
                            if (runList != null)
                            {  
                                foreach(XmlNode xml in runList)
                                {
                                    if(xml.InnerText != null && xml.InnerText.Trim() != "")
                                    {  
                                        if (cmd[1] == xml.InnerText.Trim())
                                        {
                                            found = false;
                                        }
                                    } 
                                }
                            }

                            if (found)
                            { 
                                XmlNode el_ActionConfig = configFile.SelectSingleNode("configuration/ActionConfig/AutoRunLists");
                            
                                XmlElement el_Action = configFile.CreateElement("List");
                                el_Action.InnerText = cmd[1];

                                // The new entry goes right after the first child; if AutoRunLists
                                // has no children, InsertAfter with a null reference puts it at
                                // the start. A missing AutoRunLists node throws here and lands in
                                // the catch.
                                el_ActionConfig.InsertAfter(el_Action, el_ActionConfig.FirstChild);
                                // Saving writes the whole document back to the file read at
                                // startup, so it lasts across restarts.
                                configFile.Save(Application.StartupPath + "\\Tools\\TMDashborad\\DashboradConfig.xml");
                            }
                        }

                        break;
                    case "RUNDashborad":

                        socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

                        socket.SetSocketOption(SocketOptionLevel.Tcp, SocketOptionName.Debug, 1);
                        //Scan server:正常情況只有一種server（先假設port號固定為5438）需要連接
                        //所以以下變數以[client]為主，分為[本地]與[遠端]
                        IPEndPoint rmsipep = new IPEndPoint(IPAddress.Parse(Program.RMSIP), 5438);  //通知RMS，避免RMS停機
                        if (rmsLoopConnect(socket, rmsipep))  //通知RMS，避免RMS停機
                        {
                            socket.IOControl(IOControlCode.KeepAliveValues, ToolFun.KeepAlive(1, 5 * 1000, 1 * 1000), null);  //設定Keep-Alive
                        }
                        else
                        {
                            // If the connection fails, the command is dropped and the done record
                            // below is not written.
                            return;
                        }

                        // 將字串轉成byte[]
                        byte[] send_bytes = Encoding.UTF8.GetBytes("RUNDashborad,"+cmd[1]); //nonce + data(include pname)
                        // Builds a frame in the same layout this listener reads: a 4-byte length,
                        // type 0x01, then the UTF-8 text. Example: "RUNDashborad,x" is 14 bytes,
                        // so the frame is 19 bytes long and starts with 0E 00 00 00 01 on a
                        // little-endian host.
                        byte[] _sendData = new byte[send_bytes.Length + 5];
                        // 把來源陣列長度複製到_sendData的頭4個bytes
                        byte[] len = BitConverter.GetBytes(send_bytes.Length);
                        len.CopyTo(_sendData, 0);

                        _sendData[4] = 0x01;

                        send_bytes.CopyTo(_sendData, 5);

                        // A single Send of the whole frame, followed at once by Close, so no reply
                        // is read.
                        socket.Send(_sendData, 0, _sendData.Length, SocketFlags.None);
                        socket.Close();
                        break;
                      
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                RMSDBErrorCount++;
                Program._LOG.Write_ExceptionError(1, "MasterProcessRequest", RMSError.Program_Ex, LogSourceName.RMS, "", 0, ex.Message);
            }
            Program._LOG.Write_Record(0, "", LogTitle.Program, LogSourceName.RMS, "", "TMDashboardListener ResolveData2String done");
        }

        /// <summary>
        /// rmsLoopConnect (尋找欲連接的IP位置)
        /// </summary>
        /// <param name="rmsNet"></param>
        /// <param name="host"></param>
        /// <returns></returns>
        private bool rmsLoopConnect(Socket rmsNet, IPEndPoint host)
        {
            try
            {
                IAsyncResult iar = rmsNet.BeginConnect(host, null, null);
                // If the wait times out, IsCompleted stays false and the method falls through to
                // close the socket.
                iar.AsyncWaitHandle.WaitOne(2000, true);
                if (iar.IsCompleted)
                {
                    rmsNet.EndConnect(iar);
                    if (isSocketConnected(rmsNet))
                    {
                        return true;
                    }
                }
            }
            catch { }
            if (rmsNet != null)
            {
                rmsNet.Close();
                rmsNet = null;
            }
            return false;
        }

        /// <summary>
        /// Treats a socket as connected unless Connected is false, or unless a 100-microsecond Poll
        /// reports it readable while no bytes are available, which is how a closed peer shows up.
        /// </summary>
        private bool isSocketConnected(Socket sock)
        {
            if (sock == null) return false;
            if (sock.Connected == false) return false;
            bool part1 = sock.Poll(100, SelectMode.SelectRead);
            bool part2 = (sock.Available == 0);
            if ((part1 && part2) || !sock.Connected)
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Handles a 0xfc upload, whose payload is a 4-byte name length in bytes, then the name in
        /// UTF-16, then the file contents. The file is written under Program.FileStoragePath, and
        /// any existing file with that name is replaced.
        /// </summary>
        private void Master_ResolveData2File(string ip, byte[] data)
        {
            Program._LOG.Write_Record(0, "", LogTitle.Program, LogSourceName.RMS, "", "TMDashboardListener Master_ResolveData2File start");
            byte[] contextLength = new byte[] { data[0], data[1], data[2], data[3] };
            Int32 nameLen = BitConverter.ToInt32(contextLength, 0);
            // nameLen counts bytes, not characters; for example, a 5-character name takes 10
            // bytes.
            var name = Encoding.Unicode.GetString(data, 4, nameLen);  //Id + ":" + filename
            // Combines the name with the storage folder and goes through Uri and GetFullPath, so
            // ".." segments are resolved before the containment check below.
            var path = Path.GetFullPath(new Uri(Path.Combine(Program.FileStoragePath, name)).LocalPath);
            // A resolved path outside the storage folder is logged and nothing is written.
            if (!IsUnderFolder(Program.FileStoragePath, path))
            {
                RMSDBErrorCount++;
                Program._LOG.Write_RunError(1, "", "Master_ResolveData2File", RMSError.Program_Case_Empty, LogSourceName.Container, ip, 0, "檔案路徑不在存放目錄內");
                return;
            }
            // Creates any subfolders in the name, so a name such as "a\\b.txt" writes into a new
            // folder "a".
            Directory.CreateDirectory(Path.GetDirectoryName(path));  
            BinaryWriter bw = new BinaryWriter(File.Open(path, FileMode.Create, FileAccess.Write));
            // The contents are everything after the name; with nameLen 10 and a 100-byte payload,
            // bytes 14 to 99 are written, 86 in all.
            bw.Write(data, 4 + nameLen, data.Length - 4 - nameLen);
            bw.Close();
            bw.Dispose();
            Program._LOG.Write_Record(0, "", LogTitle.Program, LogSourceName.RMS, "", "TMDashboardListener Master_ResolveData2File done");
        }

        /// <summary>
        /// Resolves baseFolder to a full path (an empty or null value means the current directory)
        /// and then does a case-insensitive prefix test on fullPath.
        /// </summary>
        private static bool IsUnderFolder(string baseFolder, string fullPath)
        {
            string baseFull = Path.GetFullPath(string.IsNullOrEmpty(baseFolder) ? "." : baseFolder);
            // The trailing separator makes a sibling such as "...\\TMDashboradX\\f" fail the test
            // against "...\\TMDashborad\\", which a bare prefix test would accept.
            if (!baseFull.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                baseFull += Path.DirectorySeparatorChar;
            }
            return fullPath.StartsWith(baseFull, StringComparison.OrdinalIgnoreCase);
        }

        private void Master_ResolveData2RMSProtocol(Socket sender, string ipport, RMSProtocol obj)
        {
        }
        #endregion
        #endregion

        public delegate void MyDelegate(string cmd);
    }

    /// <summary>
    /// Holds the process-wide settings and logger used by DashboardListener.
    /// </summary>
    static class Program
    {
        /// <summary>
        /// 應用程式的主要進入點。
        /// </summary>
        [STAThread]
        static void Main()
        {
            // The constructor starts the work on background threads; the object is not kept.
            new DashboardListener();
            // Keeps the process alive, because every worker thread is a background thread.
            Thread.Sleep(Timeout.Infinite);
        }

        #region [mysql connection]
        public static ConnectMasterPool ConnectRMSMasterPool = new ConnectMasterPool();
        public static int RMSDBErrorCount = 0;
        /// <summary>
        /// Default values; read_SystemFile overwrites them from the config when it has ip or port
        /// attributes.
        /// </summary>
        public static string RMSIP = "127.0.0.1"; 
        public static int ManagementPort = 5433;
        /// <summary>
        /// Logs go under Tools\\TMDashborad\\DashLOG beside the executable.
        /// </summary>
        public static LOG _LOG = new LOG("TMDashborad", Application.StartupPath + "\\Tools\\TMDashborad\\DashLOG", "Container_");

        //檔案存放路徑
        public static string FileStoragePath = Application.StartupPath + "\\Tools\\TMDashborad";
        #endregion

    }
}
