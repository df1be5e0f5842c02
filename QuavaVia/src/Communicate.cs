/*
 * Client side of several local named pipes: endless loops copy stick liveness, device status, the
 * current axis and six coordinates into public static fields, while CommUIStaticWrite sends coded
 * requests and stores the replies on MainWindow. Every message goes through StreamString, which
 * frames a UTF-16 string with a two-byte big-endian length, so the server ends of all four pipes
 * must use the same framing. The loop methods never return normally, so each needs its own thread.
 * They reconnect whenever a pipe closes and stop on their first exception.
 */
using System;
using System.IO;
using System.IO.Pipes;
using System.Text;
using System.Security.Principal;
using System.Threading;

namespace QuavaVia
{
    /// <summary>
    /// Holds the pipe client methods; its static fields keep the latest values read from the pipes
    /// for other code to poll.
    /// </summary>
    public class Communicate
    {
        #region UI Var
        /// <summary>
        /// StickAlive.
        /// </summary>
        public static bool bStickAlive = false;
        /// <summary>
        /// ModbusStatus.
        /// </summary>
        public static bool bModbusStatus = true;
        /// <summary>
        /// JoyStickDongle.
        /// </summary>
        public static bool bJoyStickDongle = false;
        /// <summary>
        /// JoyStickUSB.
        /// </summary>
        public static bool bJoyStickUSB = false;
        /// <summary>
        /// CurrentCoordinate.
        /// </summary>
        public static string[] sCurCoordinate = { "000.000", "000.000", "000.000", "000.000", "000.000", "000.000" };
        #endregion

        /// <summary>
        /// CommAlive.
        /// </summary>
        public static void CommAlive()
        {
            // Any exception, including Connect timing out after 3000 ms with no server, ends the
            // whole process with exit code 0.
            try
            {
                // Each pass opens a fresh connection; once the server disconnects, the inner loop
                // ends, the pipe is closed and the client connects again.
                while (true)
                {
                    NamedPipeClientStream pipeAlive = new NamedPipeClientStream(".",
                        "alivepipe", PipeDirection.InOut, PipeOptions.None,
                        TokenImpersonationLevel.Impersonation);

                    // ConnectPipe
                    pipeAlive.Connect(3000);
                    StreamString ssAlive = new StreamString(pipeAlive);
                    while (pipeAlive.IsConnected)
                    {
                        string sAlive = ssAlive.ReadString();

                        // A null read (stream ended or failed), or any text other than exactly
                        // True, sets bStickAlive to false.
                        if (sAlive == "True")
                        {
                            bStickAlive = true;
                        }
                        else
                        {
                            bStickAlive = false;
                        }
                        // ReadString already blocks for the next message, so this only adds a gap
                        // of about 100 ms between reads.
                        Thread.Sleep(100);
                    }
                    pipeAlive.Close();
                }
            }
            catch
            {
                Environment.Exit(0);
            }
        }

        /// <summary>
        /// Init and Change Static Message
        /// </summary>
        /// <param name="input"></param>
        public void CommUIStaticWrite(string input)
        {
            // Any failure, such as no server within 3000 ms or a non-numeric code, is swallowed
            // silently.
            try
            {
                using NamedPipeClientStream pipeStaticWriteStream = new NamedPipeClientStream(".", "pipeStatic1",
                    PipeDirection.InOut,
                    PipeOptions.None,
                    TokenImpersonationLevel.Impersonation);

                // ConnectPipe
                pipeStaticWriteStream.Connect(3000);
                StreamString ssStaticWrite = new StreamString(pipeStaticWriteStream);
                // Only the text before the first colon is parsed as the code, e.g. "2:abc" gives
                // code 2, and "12" with no colon gives code 12.
                string[] tempRead = input.Split(':');
                // Codes up to 10 are requests: the whole input is sent and one reply is read back.
                // Larger codes are sent with no reply awaited.
                if ((Convert.ToInt32(tempRead[0])) <= 10)
                {
                    ssStaticWrite.WriteString(input);
                    string returnMessage = ssStaticWrite.ReadString();
                    // Codes 1, 3 and 4 store the reply as it is, and code 2 splits it on commas.
                    // Code 5 maps a reply of 1 to 6 onto an axis name; any other number, or any
                    // other code, leaves the fields untouched.
                    switch (Convert.ToInt32(tempRead[0]))
                    {
                        case 1:
                            MainWindow.sInitialMode = returnMessage;
                            break;
                        case 2:
                            MainWindow.sInitialParameter = returnMessage.Split(',');
                            break;
                        case 3:
                            MainWindow.sInitialLight = returnMessage;
                            break;
                        case 4:
                            MainWindow.sInitialReference = returnMessage;
                            break;
                        case 5:
                            if (Convert.ToInt32(returnMessage) == 1) // get current axis = Linear X
                            {
                                MainWindow.sCurAxial = "Linear X";
                            }
                            else if (Convert.ToInt32(returnMessage) == 2) // get current axis = Linear Y
                            {
                                MainWindow.sCurAxial = "Linear Y";
                            }
                            else if (Convert.ToInt32(returnMessage) == 3) // get current axis = Linear Z
                            {
                                MainWindow.sCurAxial = "Linear Z";
                            }
                            else if (Convert.ToInt32(returnMessage) == 4) // get current axis = Rotation X
                            {
                                MainWindow.sCurAxial = "Rotation X";
                            }
                            else if (Convert.ToInt32(returnMessage) == 5) // get current axis = Rotation Y
                            {
                                MainWindow.sCurAxial = "Rotation Y";
                            }
                            else if (Convert.ToInt32(returnMessage) == 6) // get current axis = Rotation Z
                            {
                                MainWindow.sCurAxial = "Rotation Z";
                            }
                            break;
                    }
                }
                else
                {
                    ssStaticWrite.WriteString(input);
                }
                pipeStaticWriteStream.Close();
            }
            catch
            {

            }
        }

        /// <summary>
        /// Read Static Message: stick status, modbus status, USB stick, current axis.
        /// </summary>
        public static void CommUIStaticRead()
        {
            // Each connection here carries one message: connect with no timeout, read one string,
            // close, then reconnect for the next.
            try
            {
                while (true)
                {
                    NamedPipeClientStream pipeStaticRead = new NamedPipeClientStream(".", "pipeStatic2",
                        PipeDirection.InOut, PipeOptions.None,
                        TokenImpersonationLevel.Impersonation);


                    // ConnectPipe
                    pipeStaticRead.Connect();
                    StreamString ssStaticRead = new StreamString(pipeStaticRead);
                    string sRead = ssStaticRead.ReadString();
                    if (!String.IsNullOrEmpty(sRead))
                    {
                        // Messages look like code:values, e.g. "2:True" sets bModbusStatus to
                        // true. A message without a colon, or with a non-numeric code, throws, and
                        // the catch ends this loop for good.
                        string[] tempRead = sRead.Split(':');
                        string[] sValues = tempRead[1].Split(',');
                        switch (Convert.ToInt32(tempRead[0]))
                        {
                            case 1:
                                if (sValues[0] == "True")
                                {
                                    bJoyStickDongle = true;
                                }
                                else
                                {
                                    bJoyStickDongle = false;
                                }
                                break;
                            case 2:
                                if (sValues[0] == "True")
                                {
                                    bModbusStatus = true;
                                }
                                else
                                {
                                    bModbusStatus = false;
                                }
                                break;
                            case 3:
                                if (sValues[0] == "True")
                                {
                                    bJoyStickUSB = true;
                                }
                                else
                                {
                                    bJoyStickUSB = false;
                                }
                                break;
                            // Code 11 carries the current axis as a number from 1 to 6, mapped to
                            // the same names CommUIStaticWrite uses for code 5; other numbers
                            // leave sCurAxial as it was.
                            case 11:
                                if (Convert.ToInt32(sValues[0]) == 1) // get current axis = Linear X
                                {
                                    MainWindow.sCurAxial = "Linear X";
                                }
                                else if (Convert.ToInt32(sValues[0]) == 2) // get current axis = Linear Y
                                {
                                    MainWindow.sCurAxial = "Linear Y";
                                }
                                else if (Convert.ToInt32(sValues[0]) == 3) // get current axis = Linear Z
                                {
                                    MainWindow.sCurAxial = "Linear Z";
                                }
                                else if (Convert.ToInt32(sValues[0]) == 4) // get current axis = Rotation X
                                {
                                    MainWindow.sCurAxial = "Rotation X";
                                }
                                else if (Convert.ToInt32(sValues[0]) == 5) // get current axis = Rotation Y
                                {
                                    MainWindow.sCurAxial = "Rotation Y";
                                }
                                else if (Convert.ToInt32(sValues[0]) == 6) // get current axis = Rotation Z
                                {
                                    MainWindow.sCurAxial = "Rotation Z";
                                }
                                break;
                        }
                    }
                    pipeStaticRead.Close();
                }
            }
            catch
            {

            }
        }

        public static void CommUIDynamicRead()
        {
            // Any exception, such as a message with fewer than six fields, ends the loop silently,
            // and the coordinates stop updating.
            try
            {
                while (true)
                {
                    NamedPipeClientStream pipeDynamicRead = new NamedPipeClientStream(".", "pipeDynamic",
                        PipeDirection.InOut, PipeOptions.None,
                        TokenImpersonationLevel.Impersonation);

                    // ConnectPipe
                    pipeDynamicRead.Connect();
                    StreamString ssDynamicRead = new StreamString(pipeDynamicRead);
                    // Reads repeatedly on one connection; when the server goes away, the pipe is
                    // closed and the outer loop waits for a new connection.
                    while (pipeDynamicRead.IsConnected)
                    {
                        string sRead = ssDynamicRead.ReadString();
                        if (sRead != null)
                        {
                            // Expects six comma-separated values, e.g. "1.0,2.0,3.0,0.0,0.0,90.0"
                            // fills indices 0 to 5 in order. Extra fields are ignored, and the
                            // strings are stored without parsing.
                            string[] tempRead = sRead.Split(',');

                            for (int i = 0; i < 6; i++)
                            {
                                sCurCoordinate[i] = tempRead[i];
                            }
                        }
                    }

                    pipeDynamicRead.Close();
                }
            }
            catch
            {

            }
        }
    }

    /// <summary>
    /// Frames strings on a stream as a two-byte big-endian length followed by that many UTF-16
    /// bytes.
    /// </summary>
    public class StreamString
    {
        private Stream ioStream;
        /// <summary>
        /// Default UnicodeEncoding is UTF-16 little-endian, two bytes per ordinary character, so
        /// "True" becomes 8 bytes.
        /// </summary>
        private UnicodeEncoding streamEncoding;
        /// <summary>
        /// Path DisPatch
        /// </summary>
        /// <param name="ioStream"></param>
        public StreamString(Stream ioStream)
        {
            this.ioStream = ioStream;
            streamEncoding = new UnicodeEncoding();
        }

        public string ReadString()
        {
            int len = 0;
            try
            {
                // The high byte comes first: header bytes 0x01 and 0x2C give 1*256+44 = 300 bytes.
                // At end of stream ReadByte returns -1, the length goes negative, the array
                // allocation throws, and null is returned.
                len = ioStream.ReadByte() * 256;
                len += ioStream.ReadByte();
                var inBuffer = new byte[len];
                // A single Read may return fewer than len bytes, so it reads until the message is
                // in or the stream ends.
                int got = 0, n;
                while (got < len && (n = ioStream.Read(inBuffer, got, len - got)) > 0)
                    got += n;

                // The whole buffer is decoded, so if the stream ends early, the unfilled tail
                // stays zero and decodes as NUL characters.
                return streamEncoding.GetString(inBuffer);
            }
            catch (Exception E)
            {
                Console.WriteLine(E.Message);
                return null;
            }

        }

        public int WriteString(string outString)
        {
            byte[] outBuffer = streamEncoding.GetBytes(outString);
            int len = outBuffer.Length;
            // The header holds at most 65535, so longer text is cut to its first 65535 encoded
            // bytes.
            if (len > UInt16.MaxValue)
            {
                len = UInt16.MaxValue;
            }
            try
            {
                // Sends the high byte first: "True" encodes to 8 bytes, so 0x00 and 0x08 go out,
                // then the 8 bytes.
                ioStream.WriteByte((byte)(len / 256));
                ioStream.WriteByte((byte)(len & 255));
                ioStream.Write(outBuffer, 0, len);
                ioStream.Flush();
                // Returns the full encoded length plus the two header bytes, or 0 if any write
                // throws.
                return outBuffer.Length + 2;
            }
            catch (Exception E)
            {
                Console.WriteLine(E.Message);
                return 0;
            }

        }
    }

    /// <summary>
    /// Sends a whole text file as one framed message over the StreamString it is given.
    /// </summary>
    public class ReadFileToStream
    {
        private string fn;           // Filename
        private StreamString ss;     // string to be read

        /// <summary>
        /// read file to stream
        /// </summary>
        /// <param name="str"></param>
        /// <param name="filename"></param>
        public ReadFileToStream(StreamString str, string filename)
        {
            fn = filename;
            ss = str;
        }

        public void Start()
        {
            // Reads the entire file into memory. File errors are not caught here and reach the
            // caller, while write errors are handled inside WriteString.
            string contents = File.ReadAllText(fn);
            ss.WriteString(contents);
        }
    }
}
