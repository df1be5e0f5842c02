using System;
using System.IO;
using System.IO.Pipes;
using System.Threading;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Diagnostics;
using HslCommunication;
using HslCommunication.ModBus;

namespace TMQuickControl
{

    internal class Communicate
    {
		// UI Alive
		public static bool bUI_Alive = false;

		// JoyStick Detect & Modbus enable check
		public static bool bJoyDongle = false;
		/// <summary>
		/// Set by CheckTMflowModbus: true after a successful connect, false after any failed one.
		/// </summary>
		public static bool bModbusEnable = false;

		/// <summary>
		/// Holds the latest pose as six values, written by TM_Robot_CMD_Read (command 2054) and
		/// Get_Robot_Position and streamed to the UI by CommShadowDynamicWrite.
		/// </summary>
		public static float[] fRobot_Position = new float[6] { 0.0f, 0.0f, 0.0f, 0.0f, 0.0f, 0.0f};

        /// <summary>
        /// Counts consecutive failed checks and is reset to zero on a success.
        /// </summary>
        private static int iDongle_miss  = 0;
        private static int iModbus_miss  = 0;

        private static System.Globalization.NumberFormatInfo nfi = new System.Globalization.NumberFormatInfo();
        /// <summary>
        /// Three decimals and no group separator, so 1234.5678f prints as "1234.568" and adds no
        /// commas inside the comma-separated pose list.
        /// </summary>
        private static System.Globalization.NumberFormatInfo nfiPose = new System.Globalization.NumberFormatInfo { NumberDecimalDigits = 3, NumberGroupSeparator = "" };

        /// <summary>
        /// Frame counter shared by TM_Robot_CMD_Write and Get_Robot_Position; it is bumped with
        /// Interlocked so concurrent senders get distinct values until the 16-bit wrap.
        /// </summary>
        private static int str_Count = 0;
        private static IPAddress host = IPAddress.Parse("127.0.0.1");
        private static IPEndPoint ipendpoint = new IPEndPoint(host, 3849);
        /// <summary>
        /// Socket_Reconnect replaces this with a new instance, so callers must read the field each
        /// time rather than keep a copy.
        /// </summary>
        public static Socket tcpClient = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
        /// <summary>
        /// Result of the last command 265 reply; it is false when that reply isn't a boolean
        /// string.
        /// </summary>
        public static bool bCommandReturn_109 = false;

		// Modbus 
		public static ModbusTcpNet busTcpClient = new ModbusTcpNet("127.0.0.1", 502, 1);
		public static bool bModbusFailed = false;

		/// <summary>
		/// Raised by CommShadowStaticWrite while it waits for the UI; HandlePipeTimeout polls it to
		/// decide whether to force the wait open.
		/// </summary>
		private static Boolean bPipe = false;

		// Defines the data protocol for reading and writing strings on our stream
		public class StreamString
		{
			private Stream ioStream;
			private UnicodeEncoding streamEncoding;

			/// <summary>
			/// Each message is a two-byte big-endian length followed by that many bytes of UTF-16LE
			/// text; for "True" that is 00 08 followed by 8 bytes.
			/// </summary>
			public StreamString(Stream ioStream)
			{
				this.ioStream = ioStream;
				streamEncoding = new UnicodeEncoding();
			}

			public string ReadString()
			{
				int len = 0;

				try{
					// At end of stream ReadByte returns -1, making len negative. The array
					// allocation then throws, and the catch returns null, which callers treat as a
					// failed read.
					len = ioStream.ReadByte() * 256;
					len += ioStream.ReadByte();
					var inBuffer = new byte[len];
					ioStream.Read(inBuffer, 0, len);

					return streamEncoding.GetString(inBuffer);
				}catch(Exception){
					return null;
				}
			}

			public int WriteString(string outString)
			{
				byte[] outBuffer = streamEncoding.GetBytes(outString);
				int len = outBuffer.Length;

				// The length field holds at most 65535, so longer text is cut to that many bytes.
				// The return value still counts the whole encoded text plus the 2 prefix bytes.
				if (len > UInt16.MaxValue) {
					len = UInt16.MaxValue;
				}
				try{
					ioStream.WriteByte((byte)(len / 256));
					ioStream.WriteByte((byte)(len & 255));
					ioStream.Write(outBuffer, 0, len);
					ioStream.Flush();

					return outBuffer.Length + 2;
				}catch(Exception){
					return 0;
				}
			}

		}

		// Contains the method executed in the context of the impersonated user
		public class ReadFileToStream
		{
			private string fn;
			private StreamString ss;

			public ReadFileToStream(StreamString str, string filename)
			{
				fn = filename;
				ss = str;
			}

			/// <summary>
			/// Reads the whole file as text and sends it as one framed message, subject to
			/// WriteString's 65535-byte cap.
			/// </summary>
			public void Start()
			{				
				string contents = File.ReadAllText(fn);
				ss.WriteString(contents);
			}
		}

        /// <summary>
        /// Endless loop serving one UI at a time. Each connection sets bUI_Alive, then sends "True"
        /// and "False" alternately every 500 ms until the pipe reports disconnected. The flag is
        /// then cleared and a new server waits for the next client.
        /// </summary>
        public static void CommAlive()
        {
            while (true)
            {
                // Open the named pipe.
                NamedPipeServerStream pipeAlive = new NamedPipeServerStream("alivepipe", PipeDirection.InOut, 1);

                pipeAlive.WaitForConnection();

                StreamString ss = new StreamString(pipeAlive);
                bUI_Alive = true;
                while (pipeAlive.IsConnected)
                {
                    ss.WriteString("True");
                    Thread.Sleep(500);
                    ss.WriteString("False");
                    Thread.Sleep(500);
                }
                pipeAlive.Close();
                bUI_Alive = false;
            }
        }

        /// <summary>
        /// Serves one request per connection: the UI writes "code:params" and gets a reply for
        /// codes 1 to 5, while codes 11 to 14 change settings without a reply. Other codes get
        /// nothing, and the pipe is then closed and a new one opened.
        /// </summary>
        public static void CommShadowStaticRead()
        {

            while (true)
            {
                // Step values are sent with one decimal, e.g. 2.54f becomes "2.5".
                nfi.NumberDecimalDigits = 1;
                var pipeServer = new NamedPipeServerStream("pipeStatic1", PipeDirection.InOut, 1);
				pipeServer.WaitForConnection();

                StreamString ss = new StreamString(pipeServer);

                string RevC = ss.ReadString();

                if (string.IsNullOrEmpty(RevC))
                {
                    Console.WriteLine("fail to communicate UI (read)!");
                }
                else
                {
                    // For "12:1,2,3,4,5,6" the code is 12 and Para holds the six step values; a
                    // code with no parameters still needs the colon.
                    string[] mySplitC = RevC.Split(new Char[] { ':' });
                    string[] Para = mySplitC[1].Split(new Char[] { ',' });

                    switch (Convert.ToInt32(mySplitC[0]))
                    {
                        case 1:
                            // Code 1 switches any mode other than "JoyStick" to "StickMove" and
                            // reports the resulting mode.
                            if (MainClass.sControlMode == "JoyStick")
                            {
                                ss.WriteString("JoyStick");
                            }
                            else
                            {
                                MainClass.sControlMode = "StickMove";
                                ss.WriteString("StickMove");
                            }

                            break;
                        case 2:
                            // The UI must read translation normal, fast and display, then rotation
                            // normal, fast and display, which is the same order case 12 parses.
                            ss.WriteString(StickMove.fStep_Trans.ToString("N", nfi) + "," +
                                StickMove.fStep_Trans_fast.ToString("N", nfi) + "," +
                                StickMove.fStep_Trans_display.ToString("N", nfi) + "," +
                                StickMove.fStep_Rot.ToString("N", nfi) + "," +
                                StickMove.fStep_Rot_fast.ToString("N", nfi) + "," +
                                StickMove.fStep_Rot_display.ToString("N", nfi));
                            break;
                        case 3:
                            ss.WriteString(StickMove.bLight_Enable.ToString());
                            break;
                        case 4:
                            // false means the Base frame and true the Tool frame, matching case
                            // 14.
                            if (StickMove.bReference_Coordinate == false)
                            {
                                ss.WriteString("Base");
                            }
                            else
                            {
                                ss.WriteString("Tool");
                            }
                            break;
                        case 5:
                            ss.WriteString(StickMove.iLockAxis_Status.ToString());
                            break;
                        case 11:
                            // Stores the mode text as given, without checking it.
                            MainClass.sControlMode = Para[0]; 
                            break;
                        case 12:
                            StickMove.fStep_Trans = Convert.ToSingle(Para[0]);
                            StickMove.fStep_Trans_fast = Convert.ToSingle(Para[1]);
                            StickMove.fStep_Trans_display = Convert.ToSingle(Para[2]);
                            StickMove.fStep_Rot = Convert.ToSingle(Para[3]);
                            StickMove.fStep_Rot_fast = Convert.ToSingle(Para[4]);
                            StickMove.fStep_Rot_display = Convert.ToSingle(Para[5]);
                            break;
                        case 13:
                            StickMove.bLight_Enable = Convert.ToBoolean(Para[0]);
                            break;
                        case 14:
                            // Any value other than "Base" or "Tool" leaves the frame unchanged.
                            if (Para[0] == "Base")
                            {
                                StickMove.bReference_Coordinate = false;
                            }
                            else if (Para[0] == "Tool")
                            {
                                StickMove.bReference_Coordinate = true;
                            }
                            break;
                    }
                }
                pipeServer.Close();
            }
        }

        /// <summary>
        /// Sends one message to the UI over pipeStatic2 and returns. The UI must connect within
        /// about one second, or HandlePipeTimeout connects a throwaway client so WaitForConnection
        /// returns.
        /// </summary>
        public static void CommShadowStaticWrite(string input)
        {
			// Must be set before the watchdog starts, since the watchdog exits at once if it sees
			// false.
			bPipe = true;

			Thread myThread = new Thread(HandlePipeTimeout);
            myThread.Start();

            // Open the named pipe.
            var pipeClient = new NamedPipeServerStream("pipeStatic2", PipeDirection.InOut, 1, PipeTransmissionMode.Byte, PipeOptions.None);

            try
            {
                pipeClient.WaitForConnection();

                StreamString ss = new StreamString(pipeClient);
                // If the watchdog's dummy client was the one that connected, the message goes to
                // it. A write failure is swallowed inside WriteString, so the catch here sees only
                // connection errors.
                ss.WriteString(input);
            }
            catch
            {
                Console.WriteLine("fail to communicate UI (write)!");
            }

			// Cleared before stopping the watchdog so that, if it is still polling, it sees the
			// wait finished and skips the dummy connect.
			bPipe = false;
   			myThread.Abort();

              	pipeClient.Close();
		}

		/// <summary>
		/// For each UI connection, sends the six pose values as one comma-separated string every 50
		/// ms using nfiPose, e.g. "100.000,-20.500,300.000,180.000,0.000,90.000". The values are
		/// whatever the TCP readers last stored.
		/// </summary>
		public static void CommShadowDynamicWrite()
		{
			while (true)
			{
                // Open the named pipe.
                var pipeServer = new NamedPipeServerStream("pipeDynamic", PipeDirection.InOut, 1);
				pipeServer.WaitForConnection();
				StreamString ss = new StreamString(pipeServer);
				// Send Robot Position and Tool type
				while (pipeServer.IsConnected)
				{
					ss.WriteString(fRobot_Position[0].ToString("N", nfiPose) + "," +
						fRobot_Position[1].ToString("N", nfiPose) + "," +
						fRobot_Position[2].ToString("N", nfiPose) + "," +
						fRobot_Position[3].ToString("N", nfiPose) + "," +
						fRobot_Position[4].ToString("N", nfiPose) + "," +
						fRobot_Position[5].ToString("N", nfiPose));

					Thread.Sleep(50);
				}
				pipeServer.Close();
			}
		}

		/// <summary>
		/// Busy-waits up to 1000 ms while bPipe stays true. If the flag is still set after that, it
		/// connects to pipeStatic2 itself, which releases the pending WaitForConnection in
		/// CommShadowStaticWrite, then closes after 10 ms.
		/// </summary>
		static void HandlePipeTimeout()
		{
			Stopwatch sw = new Stopwatch();

			sw.Reset();
			sw.Start();
			while(bPipe && sw.ElapsedMilliseconds <= 1000);

			if (bPipe && sw.ElapsedMilliseconds > 1000)
			{
				/* Connect to the dummy pipe in order to unlock the fricking named pipe 
                 * as it doesn't provide any type of built in timeout feature for writing */
				var pipeClient = new NamedPipeClientStream(
					".",
					"pipeStatic2",
					PipeDirection.InOut,
					PipeOptions.None,
					System.Security.Principal.TokenImpersonationLevel.Impersonation);

				pipeClient.Connect();

				Thread.Sleep(10);

				pipeClient.Close();
				pipeClient.Dispose();
                Console.WriteLine("Release static server (write)!");
			}
			sw.Stop();
		}

		/// <summary>
		/// Only SocketException is caught and logged with its native code; Disconnect(true) keeps
		/// the socket object reusable.
		/// </summary>
		public static void Socket_Disconnect()
		{
			try
			{
                tcpClient.Shutdown(SocketShutdown.Both);
                tcpClient.Disconnect(true);
                Console.WriteLine("Disconnect");
            }
            catch (SocketException ex)
			{
                Console.WriteLine("d");
                Console.WriteLine(" error code {0}!", ex.NativeErrorCode);
            }
		}

		public static void Socket_Reconnect()
		{
			if (tcpClient.Connected)
			{
				try
				{
                    tcpClient.Shutdown(SocketShutdown.Both);
                    tcpClient.Disconnect(true);
                }
                catch (SocketException ex)
				{
                    Console.WriteLine("rd");
                    Console.WriteLine(" error code {0}!", ex.NativeErrorCode);
                }
			}

			try
			{
				tcpClient.Close();
				tcpClient = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
				tcpClient.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                // Linger on with a zero timeout makes Close reset the connection at once rather
                // than wait for unsent data.
                tcpClient.LingerState = new LingerOption(true, 0);
                tcpClient.Connect(ipendpoint);
                Console.WriteLine("Socket Connected!");
            }
            catch (SocketException ex)
			{
                Console.WriteLine("r");
                Console.WriteLine(" error code {0}!", ex.NativeErrorCode);
            }
        }

        /// <summary>
        /// Builds one frame and sends it on tcpClient, reconnecting first if needed; if the socket
        /// is still not connected, the command is dropped without an error.
        /// </summary>
        public static void TM_Robot_CMD_Write(ushort command, string py)
        {
            if (!tcpClient.Connected)
            {
                Socket_Reconnect();
            }

            if (tcpClient.Connected)
            {
                byte[] bpy = new byte[0];
                UInt16 checksum = 0;

                if (!string.IsNullOrEmpty(py))
                {
                    bpy = Encoding.UTF8.GetBytes(py);  //轉碼
                    // The checksum is the byte sum of the UTF-8 payload kept to 16 bits; "ab"
                    // gives 97 + 98 = 195, written "00C3".
                    for (int i = 0; i < bpy.Length; i++)  //字串長度
                        checksum = (UInt16)(checksum + bpy[i]); //轉碼後個byte求和
                }
                byte CPM_byte_0 = 2; //SendID
                // Header layout is byte 0 type, bytes 1-4 counter, 5 comma, 6-9 command, 10 comma,
                // 11-18 payload length, 19 comma and 20-23 checksum, all as uppercase hex ASCII;
                // the payload starts at byte 24.
                byte[] bSendKMP = new byte[24 + bpy.Length];
                bSendKMP[0] = CPM_byte_0;                //Type, 1 : Primary, 2 : Script/Listen
                // The counter wraps after 0xFFFF, so the 65536th frame is numbered "0000".
                String str_cn = (Interlocked.Increment(ref str_Count) & 0xFFFF).ToString("X4");
                byte[] bstr_cn = Encoding.UTF8.GetBytes(str_cn);
                Array.Copy(bstr_cn, 0, bSendKMP, 1, bstr_cn.Length);
                byte CPM_byte_Resver = (byte)',';
                bSendKMP[5] = CPM_byte_Resver;
                // X4 always yields four characters for a ushort, so the command fills bytes 6-9
                // exactly; 265 becomes "0109".
                bstr_cn = Encoding.UTF8.GetBytes(command.ToString("X4"));
                Array.Copy(bstr_cn, 0, bSendKMP, 6, bstr_cn.Length);
                bSendKMP[10] = CPM_byte_Resver;
                // The length counts UTF-8 bytes, not characters, so "é" counts as 2.
                bstr_cn = Encoding.UTF8.GetBytes(bpy.Length.ToString("X8"));
                Array.Copy(bstr_cn, 0, bSendKMP, 11, bstr_cn.Length);
                bSendKMP[19] = CPM_byte_Resver;
                bstr_cn = Encoding.UTF8.GetBytes(checksum.ToString("X4"));
                Array.Copy(bstr_cn, 0, bSendKMP, 20, bstr_cn.Length);
                if (bpy.Length != 0)
                {
                    Array.Copy(bpy, 0, bSendKMP, 24, bpy.Length);
                }
                if (tcpClient.Connected)
                {
                    tcpClient.Send(bSendKMP, 0, bSendKMP.Length, SocketFlags.None);
                }
            }
		}

		/// <summary>
		/// Sends a command, waits 200 ms, then reads one reply of up to 1024 bytes with a 1 s
		/// timeout. The reply text starts at byte 32, and the part between the first "[" and the
		/// first "]" holds the values.
		/// </summary>
		public static void TM_Robot_CMD_Read(ushort command, string py) // TM Robot Return Result
		{
            TM_Robot_CMD_Write(command, py);
            Thread.Sleep(200);
			if (tcpClient.Connected)
			{
				try
				{
					Byte[] bytesReceived = new Byte[1024];
					tcpClient.ReceiveTimeout = 1000;    // set wait for data to 1s
					Int32 bytes = tcpClient.Receive(bytesReceived); //read
					// A reply shorter than 32 bytes, or a timeout, throws here and lands in the
					// catch, which clears the stick flags but leaves fRobot_Position unchanged.
					String data = Encoding.UTF8.GetString(bytesReceived, 32, bytes - 32);
					string ScriptExit = null;
					int index_s = data.IndexOf("[");
					int index_e = data.IndexOf("]");
                    char[] charsToTrim = { ' ', '[', ']' };
                    string[] RobotPosition = null;

                    int stickValue = 0;
                    int safetyValue = 0;

                    if (!string.IsNullOrEmpty(data))
					{
						switch (command)
						{
                            case 265:
                                try
                                {
                                    // Command 265 takes the whole reply text as a boolean, so
                                    // anything other than "True" or "False" (case-insensitive)
                                    // gives false.
                                    bCommandReturn_109 = Convert.ToBoolean(data);
                                }
                                catch
                                {
                                    bCommandReturn_109 = false;
                                }
                                
                                break;
                            case 2054:
                                // Command 2054 expects six comma-separated numbers inside the
                                // brackets; for example, "[1.5,2,3,0,90,180]" fills
                                // fRobot_Position in that order.
                                ScriptExit = data.Substring(index_s + 1, index_e - index_s - 1);
                                RobotPosition = ScriptExit.Split(',');
                                for (int j = 0; j < 6; j++)
                                {
                                    fRobot_Position[j] = Convert.ToSingle(RobotPosition[j]);
                                }
                                break;
							case 2064:
                                ScriptExit = data.Substring(index_s + 1, index_e - index_s - 1);
                                RobotPosition = ScriptExit.Split(',');
                                stickValue = Convert.ToInt32(RobotPosition[0]);
                                safetyValue = Convert.ToInt32(RobotPosition[1]);
                                // Bits of the stick value are peeled from 16 down to 4: 28 gives
                                // minus, plus and stop all true, while 20 gives minus and stop but
                                // not plus.
                                if (stickValue - 16 >= 0)
                                {
                                    stickValue = stickValue - 16;
                                    StickMove.bStickMinus = true;
                                }
                                else
                                {
                                    StickMove.bStickMinus = false;
                                }
                                if (stickValue - 8 >= 0)
                                {
                                    stickValue = stickValue - 8;
                                    StickMove.bStickPlus = true;
                                }
                                else
                                {
                                    StickMove.bStickPlus = false;
                                }
                                if (stickValue - 4 >= 0)
                                {
                                    stickValue = stickValue - 4;
                                    StickMove.bStickStop = true;
                                }
                                else
                                {
                                    StickMove.bStickStop = false;
                                }
                                // Only the lowest bit of the safety value is used: 3 sets pressed
                                // and 2 clears it.
                                if (safetyValue % 2 == 1)
                                {
                                    StickMove.bFreeBot_Current_Pressed = true;
                                }
                                else
                                {
                                    StickMove.bFreeBot_Current_Pressed = false;
                                }
                                break;
						}
					}
				}
				catch (Exception e)
				{
                    StickMove.bStickMinus = false;
                    StickMove.bStickPlus = false;
                    StickMove.bStickStop = false;
                    StickMove.bFreeBot_Current_Pressed = false;
                    Console.WriteLine("Receive fail!");
                    Console.WriteLine(e);
				}
			}
		}

        /// <summary>
        /// Needs at least seven entries. The first seven are each wrapped in double quotes as
        /// given, so {"a","b","c","d","e","f","g"} becomes ["a","b","c","d","e","f","g"].
        /// </summary>
        public static string Trans_To_Json(string[] Par)
        {
            string Par_str = "";
            Par_str = "[\"" + Par[0] + "\",\"" + Par[1] + "\",\"" + Par[2] + "\",\"" + Par[3] + "\",\"" + Par[4] + "\",\"" + Par[5] + "\",\"" + Par[6] + "\"]";

            return Par_str;
        }

        /// <summary>
        /// Background poll using its own socket, because the local host, ipendpoint and tcpClient
        /// hide the static fields, so it does not share tcpClient with TM_Robot_CMD_Read. Each pass
        /// sends command 2054 with no payload, waits 250 ms and parses six values into
        /// fRobot_Position.
        /// </summary>
        public static void Get_Robot_Position()
        {
            IPAddress host = IPAddress.Parse("127.0.0.1");
            IPEndPoint ipendpoint = new IPEndPoint(host, 3849);

            Socket tcpClient = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

            while (true)
            {                
                if (!tcpClient.Connected)
                {
                    try
                    {
                        tcpClient.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                        tcpClient.LingerState = new LingerOption(true, 0);
                        tcpClient.Connect(ipendpoint);
                    }
                    catch (SocketException ex)
                    {
                        Console.WriteLine("background");
                        Console.WriteLine(" error code {0}!", ex.NativeErrorCode);
                    }
                }
                else
                {
                    try
                    {
                        byte[] bpy = new byte[0];
                        UInt16 checksum = 0;

                        // The payload is empty, so this block never runs and the frame is the bare
                        // 24-byte header with length "00000000" and checksum "0000".
                        if (!string.IsNullOrEmpty(""))
                        {
                            bpy = Encoding.UTF8.GetBytes("");  //轉碼
                            for (int i = 0; i < bpy.Length; i++)  //字串長度
                                checksum = (UInt16)(checksum + bpy[i]); //轉碼後個byte求和
                        }
                        byte CPM_byte_0 = 2; //SendID
                        byte[] bSendKMP = new byte[24 + bpy.Length];
                        bSendKMP[0] = CPM_byte_0;                //Type, 1 : Primary, 2 : Script/Listen
                        String str_cn = (Interlocked.Increment(ref str_Count) & 0xFFFF).ToString("X4");
                        byte[] bstr_cn = Encoding.UTF8.GetBytes(str_cn);
                        Array.Copy(bstr_cn, 0, bSendKMP, 1, bstr_cn.Length);
                        byte CPM_byte_Resver = (byte)',';
                        bSendKMP[5] = CPM_byte_Resver;
                        bstr_cn = Encoding.UTF8.GetBytes(2054.ToString("X4"));
                        Array.Copy(bstr_cn, 0, bSendKMP, 6, bstr_cn.Length);
                        bSendKMP[10] = CPM_byte_Resver;
                        bstr_cn = Encoding.UTF8.GetBytes(bpy.Length.ToString("X8"));
                        Array.Copy(bstr_cn, 0, bSendKMP, 11, bstr_cn.Length);
                        bSendKMP[19] = CPM_byte_Resver;
                        bstr_cn = Encoding.UTF8.GetBytes(checksum.ToString("X4"));
                        Array.Copy(bstr_cn, 0, bSendKMP, 20, bstr_cn.Length);
                        if (bpy.Length != 0)
                        {
                            Array.Copy(bpy, 0, bSendKMP, 24, bpy.Length);
                        }
                        if (tcpClient.Connected)
                        {
                            tcpClient.Send(bSendKMP, 0, bSendKMP.Length, SocketFlags.None);
                        }
                        Thread.Sleep(250);
                        Byte[] bytesReceived = new Byte[1024];
                        tcpClient.ReceiveTimeout = 1000;    // set wait for data to 1s
                        Int32 bytes = tcpClient.Receive(bytesReceived); //read
                        // As in TM_Robot_CMD_Read, the text after byte 32 is searched for the
                        // bracketed list. Any failure is printed, and the loop retries on the same
                        // socket.
                        String data = Encoding.UTF8.GetString(bytesReceived, 32, bytes - 32);
                        string ScriptExit = null;
                        int index_s = data.IndexOf("[");
                        int index_e = data.IndexOf("]");
                        string[] RobotPosition = null;

                        ScriptExit = data.Substring(index_s + 1, index_e - index_s - 1);
                        RobotPosition = ScriptExit.Split(',');
                        for (int j = 0; j < 6; j++)
                        {
                            fRobot_Position[j] = Convert.ToSingle(RobotPosition[j]);
                        }
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine(" error: {0}!", e);
                    }
                }
            }
        }

        /// <summary>
        /// The connect result drives the Modbus flags: success resets the miss count and reports
        /// "2:True" to a live UI. Each failure clears bModbusEnable at once and calls ConnectServer
        /// a second time, and only after more than three failures in a row does it report
        /// "2:False".
        /// </summary>
        public static void CheckTMflowModbus()
		{
            OperateResult result = busTcpClient.ConnectServer();

            if(result.IsSuccess == true)
            {
                iModbus_miss = 0;
                bModbusEnable = true;

                if (bUI_Alive == true)
                {
                    CommShadowStaticWrite("2:True");
                }
            }
            else if(result.IsSuccess == false)
            {
                result = busTcpClient.ConnectServer();
                iModbus_miss++;
                bModbusEnable = false;

                // The 4th consecutive failure and each one after it push "2:False" again.
                if (iModbus_miss > 3)
                {
                    if (bUI_Alive == true)
                    {
                        CommShadowStaticWrite("2:False");
                    }
                }
            }
        }

		/// <summary>
		/// With no connection it only reconnects and leaves the dongle state alone. Otherwise it
		/// sends command 265 and reads the reply with no pause, unlike TM_Robot_CMD_Read, counting
		/// a miss for any reply that is not "True".
		/// </summary>
		public static void CheckTMflowDongle()
		{
            if (!tcpClient.Connected)
            {
                Socket_Reconnect();
            }
            else
            {
                bool bCheckRun = false;

                try
                {
                    TM_Robot_CMD_Write(265, "[\"False\",\"56\"]");
                    Byte[] bytesReceived = new Byte[1024];
                    tcpClient.ReceiveTimeout = 1000;    // set wait for data to 1s
                    int bytes = tcpClient.Receive(bytesReceived); //read
                    // Only four characters after the header are read, which fits "True". "False"
                    // arrives as "Fals" and fails Convert.ToBoolean, so it counts as a miss like
                    // any other error.
                    string test_ = Encoding.UTF8.GetString(bytesReceived, 32, 4);
                    if (!string.IsNullOrEmpty(test_))
                    {
                        try
                        {
                            bCheckRun = Convert.ToBoolean(test_);
                        }
                        catch
                        {

                        }
                    }                    
                }
                catch
                {

                }

                if (bCheckRun)
                {
                    iDongle_miss = 0;
                    bJoyDongle = true;
                    if (bUI_Alive == true)
                    {
                        CommShadowStaticWrite("1:True");
                    }
                }
                else
                {
                    iDongle_miss++;
                    if (iDongle_miss > 10)
                    {
                        // Clamped at 11 so the counter can't grow without bound; from the 11th
                        // miss on, each further miss pushes "1:False" again.
                        iDongle_miss = 11;
                        bJoyDongle = false;

                        if (bUI_Alive == true)
                        {
                            CommShadowStaticWrite("1:False");
                        }
                    }
                }
            }
            
		}
	}
}
