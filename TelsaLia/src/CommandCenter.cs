using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Text;
using System.Threading.Tasks;

namespace TelsaLia
{
    /// <summary>
    /// Takes text commands of the form "name=parameter" from the console and from the FlowInterface
    /// event. It queues them and runs them against a list of serial ports it owns.
    /// </summary>
    public class CommandCenter
    {
        class CommandData
        {
            public object sender = null;
            public string command = string.Empty;

            public CommandData()
            {

            }
            public CommandData(object _sender, string _command)
            {
                this.sender = _sender;
                this.command = _command;
            }
        }

        Queue<CommandData> Commands = new Queue<CommandData>();

        bool IsStopRunning = false;

        FlowInterface flow = null;
        List<SerialPort> SerialPorts = new List<SerialPort>();
    
        /// <summary>
        /// The port number is handed to FlowInterface. The processing task starts last, once the
        /// event handler is attached.
        /// </summary>
        public CommandCenter(uint port = 99999)
        {
            flow = new FlowInterface(port);
            flow.Start();

            flow.event_ReceiveCommand += this.AddCommand;

            Task.Run(() => ProcessCommandLoop());
        }

        /// <summary>
        /// The flag is set first so the loop stops taking commands. Each port's close error is
        /// swallowed so the remaining ports still get closed and removed.
        /// </summary>
        public void Stop()
        {
            IsStopRunning = true;
            flow.Stop();

            try
            {
                while (SerialPorts != null && SerialPorts.Count > 0)
                {
                    try
                    {
                        SerialPorts[0].Close();
                    }
                    catch
                    {

                    }

                    SerialPorts.RemoveAt(0);
                }

                if(SerialPorts != null)
                {
                    SerialPorts.Clear();
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// Queues a line for the processing loop. The sender decides the log channel: null is the
        /// console, a Socket is the network, anything else is other input.
        /// </summary>
        public void AddCommand(object sender, string line)
        {
            CommandData cmd = new CommandData(sender, line);

            lock (this.Commands) this.Commands.Enqueue(cmd);


            if (sender == null)
            {
                Logger.con(line);
            }
            else if (sender is System.Net.Sockets.Socket)
            {
                Logger.tcp(line);
            }
            else
            {
                Logger.inp(line);
            }
        }

        /// <summary>
        /// Runs commands one at a time, in arrival order, on the background task started by the
        /// constructor.
        /// </summary>
        void ProcessCommandLoop()
        {
            while (IsStopRunning == false)
            {
                System.Threading.SpinWait.SpinUntil(() => { return IsStopRunning || this.Commands.Count > 0; });

                // Stop takes effect even when commands are still queued; those commands are never
                // run.
                if (IsStopRunning) break;

                //do a command.
                try
                {
                    CommandData cmd;
                    // Dequeue happens under the same lock as Enqueue in AddCommand, which can run
                    // on other threads.
                    lock (this.Commands) cmd = this.Commands.Dequeue();
                    
                    ProcessCommand(cmd.sender, cmd.command);
                }
                catch (Exception e)
                {
                    // Catching per command keeps one failing command from ending the loop.
                    Logger.log(e.StackTrace);
                }
            }
        }

        /// <summary>
        /// Splits at the first '='. The name is trimmed and must match exactly, case included. The
        /// parameter keeps its spacing, and is null when there is no '='. "ComOpen= 3" gives name
        /// "ComOpen" and parameter " 3".
        /// </summary>
        public void ProcessCommand(object sender, string line)
        {

            string err = string.Empty;

            if (line == null) return;

            int index = line.IndexOf('=');
            string cmd = null;
            string parameter = null;

            Console.WriteLine(line);

            if (index == -1)
            {
                cmd = line.Trim();
            }
            else
            {
                cmd = line.Substring(0, index).Trim();
                parameter = line.Substring(index + 1);
            }


            if (cmd == "help")
            {
                CmdHelp(sender, cmd, parameter);
            }
            else if (cmd == "InitCommand")
            {
                CmdInitCommand(sender, cmd, parameter);
            }
            else  if (cmd == "ComSet")
            {
                CmdComSet(sender, cmd, parameter); 
            }
            else if (cmd == "ComOpen")
            {
                CmdComOpen(sender, cmd, parameter); 
            }
            else if (cmd == "ComRead")
            {
                CmdComRead(sender, cmd, parameter);
            }
            else if (cmd == "ComWrite")
            {
                CmdComWrite(sender, cmd, parameter);
            }
            else if (cmd == "ComWriteHex")
            {
                CmdComWriteHex(sender, cmd, parameter);
            }
            else if (cmd == "ComClearBuffer")
            {
                CmdComClearBuffer(sender, cmd, parameter); 
            }
            else if (cmd == "ComReadAfter")
            {
                CmdComReadAfter(sender, cmd, parameter);
            }
            else if (cmd == "ComClose")
            {
                CmdComClose(sender, cmd, parameter); 
            }
            else if (cmd == "ComReadPos")
            {
                CmdComReadPos(sender, cmd, parameter);   
            }
            else if (cmd == "ComCheckBuffer")
            {
                CmdComCheckBuffer(sender, cmd, parameter); 
            }
            else
            {
                // Errors go only to the console and log. A network sender gets no reply.
                err = "Unknown command:" + line;
                Console.WriteLine(err);
                Logger.log(err);
            }

        }


        /// <summary>
        /// Only the console (null sender) may see help. The manifest resource name is the project's
        /// default namespace plus the file name. If it is missing, the reader throws and the loop
        /// logs it.
        /// </summary>
        void CmdHelp(object sender, string cmd, string parameter)
        {
            if(sender != null)
            {
                //utilitly command is not allow to execute via network/com port
                return;
            }

            //read help text from help.txt in resource file
            System.Reflection.Assembly asm = System.Reflection.Assembly.GetExecutingAssembly();

            var file_name = "TelsaLia.Help.txt";

            using (var stream = asm.GetManifestResourceStream(file_name))
            {
                using(System.IO.StreamReader reader = new System.IO.StreamReader(stream))
                {
                    var help = reader.ReadToEnd();
                    Console.Write(help);
                }
            }



        }

        /// <summary>
        /// Replies "OK" to the sender's socket, or to the console when there is none.
        /// </summary>
        void CmdInitCommand(object sender, string cmd, string parameter)
        {
            string err = "OK";

            System.Net.Sockets.Socket socket = sender as System.Net.Sockets.Socket;
            if (socket == null)
            {
                Console.WriteLine(err);
            }
            else
            {
                socket.Send(Encoding.UTF8.GetBytes(err));
            }

            Logger.log("InitCommand OK");
        }

        /// <summary>
        /// Expects five whitespace-separated fields: port, baud rate, parity, data bits, stop bits.
        /// "ComSet=3 9600 n 8 1" defines com3. The port is only created here; ComOpen must open it.
        /// </summary>
        void CmdComSet(object sender, string cmd, string parameter)
        {
            string err = string.Empty;

            if (parameter == null)
            {
                err = "Invalid command:" + cmd ;
                Console.WriteLine(err);
                Logger.log(err);
                return;
            }
            parameter = parameter.Trim();
            string[] parameters = parameter.Trim().Split(new char[0], StringSplitOptions.RemoveEmptyEntries);
            if (parameters.Length != 5)
            {
                err = "Invalid parameter:" + parameter;
                Console.WriteLine(err);
                Logger.log(err);
                return;
            }

            for (int i = 0; i < parameters.Length; i++)
            {
                parameters[i] = parameters[i].Trim();
            }

            int port_index = ConvertToSerialPortNumber(parameters[0]);
            if(port_index < 0)
            {
                return;
            }
            // An existing port with this number is closed and forgotten before the remaining
            // fields are checked. A later invalid field therefore leaves no port for this number.
            SerialPort port = GetSerialPort(port_index);
            if (port != null)
            {
                try
                {
                    if(this.SerialPorts != null)
                    {
                        this.SerialPorts.Remove(port);
                    }
                    port.Close();
                    port = null;
                }
                catch
                {

                }
            }

            int baudrate = 9600;
            Parity ParityCheck = Parity.None;
            int dataBits = 8;
            StopBits stopBits = StopBits.One;
            if (int.TryParse(parameters[1], out baudrate) == false)
            {
                err = "Invalid baudrate:" + parameters[1];
                Console.WriteLine(err);
                Logger.log(err);
                return;
            }
            // Parity letters are matched case-sensitively: only n, e, m, o and s are accepted.
            if (string.Compare(parameters[2], "n") == 0)
            {
                ParityCheck = Parity.None;
            }
            else if (string.Compare(parameters[2], "e") == 0)
            {
                ParityCheck = Parity.Even;
            }
            else if (string.Compare(parameters[2], "m") == 0)
            {
                ParityCheck = Parity.Mark;
            }
            else if (string.Compare(parameters[2], "o") == 0)
            {
                ParityCheck = Parity.Odd;
            }
            else if(string.Compare(parameters[2], "s") == 0)
            {
                ParityCheck = Parity.Space;
            }
            else
            {
                err = "Invalid ParityCheck:" + parameters[2];
                Console.WriteLine(err);
                Logger.log(err);
                return;
            }
            if (int.TryParse(parameters[3], out dataBits) == false)
            {
                err = "Invalid DataBits:" + parameters[3];
                Console.WriteLine(err);
                Logger.log(err);
                return;
            }
            // Stop bits are given as "1", "n", "1.5" or "2".
            if (string.Compare(parameters[4], "1") == 0)
            {
                stopBits = StopBits.One;
            }
            else if (string.Compare(parameters[4], "n") == 0)
            {
                stopBits = StopBits.None;
            }
            else if (string.Compare(parameters[4], "1.5") == 0)
            {
                stopBits = StopBits.OnePointFive;
            }
            else if (string.Compare(parameters[4], "2") == 0)
            {
                stopBits = StopBits.Two;
            }
            else
            {
                err = "Invalid StopBits:" + parameters[4];
                Console.WriteLine(err);
                Logger.log(err);
                return;
            }


            // The constructor and property setters can throw for values the serial library
            // rejects. The port is then not added to the list.
            try
            {
                port = new SerialPort("com" + port_index.ToString(), baudrate, ParityCheck, dataBits, stopBits);
                // ComWrite's string writes are encoded with this encoding.
                port.Encoding = Encoding.UTF8;
                port.Handshake = Handshake.None;
                port.DtrEnable = true;
                port.RtsEnable = true;
                if(this.SerialPorts != null)
                {
                    this.SerialPorts.Add(port);
                }
            }
            catch (Exception e)
            {
                err = "Set Serial Port fail:" + e.Message;
                Console.WriteLine(err);
                Logger.log(err);
                try
                {
                    port.Close();
                }
                catch
                {

                }
            }



        }

        /// <summary>
        /// Opening an already open port is a no-op.
        /// </summary>
        void CmdComOpen(object sender, string cmd, string parameter)
        {
            string err = string.Empty;

            if (parameter == null)
            {
                err = "No assigned serial port";
                Console.WriteLine(err);
                Logger.log(err);
                return;
            }

            int port_index = ConvertToSerialPortNumber(parameter);
            if (port_index < 0)
            {
                return;
            }

            SerialPort port = GetSerialPort(port_index);
            if (port == null)
            {
                err = "No Serial Port";
                Console.WriteLine(err);
                Logger.log(err);
                return;
            }

            if (port.IsOpen) return;
            try
            {
                port.Open();
            }
            catch (Exception e)
            {
                err = string.Format("Open {0} fail:{1}", port.PortName, e.Message );
                Console.WriteLine(err);
                Logger.log(err);
                return;
            }
        }

        /// <summary>
        /// Returns whatever is buffered right now without waiting. When nothing is buffered, no
        /// reply is sent at all.
        /// </summary>
        void CmdComRead(object sender, string cmd, string parameter)
        {
            string err = string.Empty;

            if (parameter == null)
            {
                err = "No assigned serial port";
                Console.WriteLine(err);
                Logger.log(err);
                return;
            }

            int port_index = ConvertToSerialPortNumber(parameter);
            if (port_index < 0)
            {
                return;
            }

            SerialPort port = GetSerialPort(port_index);
            System.Net.Sockets.Socket socket = sender as System.Net.Sockets.Socket;

            if (port == null || port.IsOpen == false)
            {
                err = "Serial Port is not ready";
                Console.WriteLine(err);
                Logger.log(err);
                return;
            }

            int sz = port.BytesToRead;
            if (sz == 0) return;

            byte[] data = new byte[sz];
        
            try
            {
                port.Read( data , 0, sz);

                string txt = Encoding.UTF8.GetString(data);
                if (socket == null)
                {
                    Console.WriteLine(txt);
                }
                else
                {
                    // The socket gets the raw bytes; the console and log get their UTF-8 decoding.
                    socket.Send(data);
                }

                Logger.ack(txt);
            }
            catch (Exception e)
            {
                err = "Read serial port exception:" + e.Message;
                Console.WriteLine(err);
                Logger.log(err);
                return;
            }
        }

        void CmdComWrite(object sender, string cmd, string parameter)
        {
            string err = string.Empty;

            if (parameter == null || parameter.Length <= 0)
            {
                err = "No assigned serial port";
                Console.WriteLine(err);
                Logger.log(err);
                return;
            }

            // Expects the port number, then at least one word of text.
            string[] values = parameter.Trim().Split(new char[0], StringSplitOptions.RemoveEmptyEntries);
            if (values.Length < 2)
            {
                err = "Invalid command: " + parameter;
                Console.WriteLine(err);
                Logger.log(err);
                return;
            }

            var port_index = ConvertToSerialPortNumber(values[0]);
            if (port_index < 0)
            {
                return;
            }

            SerialPort port = GetSerialPort(port_index);
            if (port == null || port.IsOpen == false)
            {
                err = "Serial Port is not ready";
                Console.WriteLine(err);
                Logger.log(err);
                return;
            }
            
            string txt_command = null;

            try
            {
                 // The text to send is everything after the port token and one separator
                 // character, so inner spaces survive. Only whitespace can precede the port token,
                 // so IndexOf finds that token itself. For "3 AT+X Y" this gives "AT+X Y".
                 txt_command = parameter.Substring(parameter.IndexOf(values[0]) + values[0].Length + 1);
            }
            catch
            {

            }

            if(txt_command ==null || txt_command.Length == 0)
            {
                return;
            }

            try
            {
                port.Write(txt_command);
            }
            catch (Exception e)
            {
                err = "Write serial port exception:" + e.Message;
                Console.WriteLine(err);
                Logger.log(err);
                return;
            }
        }


        void CmdComWriteHex(object sender, string cmd, string parameter)
        {
            string err = string.Empty;

            if (parameter == null || parameter.Length <= 0)
            {
                err = "No assigned serial port";
                Console.WriteLine(err);
                Logger.log(err);
                return;
            }

            // Expects the port number, then the hex text.
            string[] values = parameter.Trim().Split(new char[0], StringSplitOptions.RemoveEmptyEntries);
            if (values.Length < 2)
            {
                err = "Invalid command: " + parameter;
                Console.WriteLine(err);
                Logger.log(err);
                return;
            }

            var port_index = ConvertToSerialPortNumber(values[0]);
            if (port_index < 0)
            {
                return;
            }

            SerialPort port = GetSerialPort(port_index);
            if (port == null || port.IsOpen == false)
            {
                err = "Serial Port is not ready";
                Console.WriteLine(err);
                Logger.log(err);
                return;
            }

            string txt_command = null;

            try
            {
                // Same slicing as ComWrite: for "3 0A1B" the hex text is "0A1B".
                txt_command = parameter.Substring(parameter.IndexOf(values[0]) + values[0].Length + 1);
            }
            catch
            {

            }

            if (txt_command == null || txt_command.Length == 0)
            {
                return;
            }

            try
            {
                var buffer = HexStringToByteArray(txt_command);
                if (buffer == null || buffer.Length <= 0)
                {
                    return;
                }
                port.Write(buffer,0,buffer.Length);
            }
            catch (Exception e)
            {
                err = "Write serial port exception:" + e.Message;
                Console.WriteLine(err);
                Logger.log(err);
                return;
            }
        }


        /// <summary>
        /// flush all data in buffer.
        /// </summary>
        void CmdComClearBuffer(object sender, string cmd, string parameter)
        {
            string err = string.Empty;

            if (parameter == null)
            {
                err = "No assigned serial port";
                Console.WriteLine(err);
                Logger.log(err);
                return;
            }

            int port_index = ConvertToSerialPortNumber(parameter);
            if (port_index < 0)
            {
                return;
            }

            SerialPort port = GetSerialPort(port_index);
            if (port == null || port.IsOpen == false)
            {
                err = "Serial Port is not ready";
                Console.WriteLine(err);
                Logger.log(err);
                return;
            }

            // Only received data is discarded; pending output is left alone.
            port.DiscardInBuffer();

        }

        /// <summary>
        /// "ComReadAfter=3 &gt;" consumes everything buffered and replies with the text after the
        /// first "&gt;". For buffered "ab&gt;cd" the reply is "cd". If the marker is absent, the
        /// bytes are still consumed and an empty reply is sent.
        /// </summary>
        void CmdComReadAfter(object sender, string cmd, string parameter)
        {
            string err = string.Empty;


            System.Net.Sockets.Socket socket = sender as System.Net.Sockets.Socket;

            //find first eof
            if (parameter == null)
            {
                err = "No assigned serial port";
                Console.WriteLine(err);
                Logger.log(err);
                return;
            }

            string[] values = parameter.Trim().Split(new char[0], StringSplitOptions.RemoveEmptyEntries);
            if (values.Length < 2)
            {
                err = "Invalid command:" + parameter;
                Console.WriteLine(err);
                Logger.log(err);
                return;
            }

            int port_index = ConvertToSerialPortNumber(values[0]);
            if (port_index < 0)
            {
                return;
            }

            SerialPort port = GetSerialPort(port_index);
            if (port == null || port.IsOpen == false)
            {
                err = "Serial Port is not ready";
                Console.WriteLine(err);
                Logger.log(err);
                return;
            }

            // The marker is one whitespace-free token, compared ordinally.
            string eof = values[1];

            int sz = port.BytesToRead;
            if (sz == 0) return;

            byte[] data = new byte[sz];

            try
            {
                port.Read(data, 0, sz);

                string txt = Encoding.UTF8.GetString(data);

                int at = txt.IndexOf(eof, StringComparison.Ordinal);
                if (at >= 0)
                {
                    txt = txt.Substring(at + eof.Length);
                }
                else
                {
                    txt = string.Empty;
                }
                if (socket == null)
                {
                    Console.WriteLine(txt);
                }
                else
                {
                    socket.Send(Encoding.UTF8.GetBytes(txt));
                }

                Logger.ack(txt);


            }
            catch (Exception e)
            {
                err = "Read serial port exception:" + e.Message;
                Console.WriteLine(err);
                Logger.log(err);
                return;
            }
        }

        /// <summary>
        /// Closes the port but keeps it in the list, so ComOpen can reopen it with the same
        /// settings. Unknown ports are ignored silently.
        /// </summary>
        void CmdComClose(object sender, string cmd, string parameter)
        {
            string err = string.Empty;

            if (parameter == null)
            {
                err = "No assigned serial port";
                Console.WriteLine(err);
                Logger.log(err);
                return;
            }

            int port_index = ConvertToSerialPortNumber(parameter);
            if (port_index < 0)
            {
                return;
            }

            SerialPort port = GetSerialPort(port_index);
            if (port == null)
            {
                return;
            }

            if (port.IsOpen)
            {
                port.Close();
            }
        }

        /// <summary>
        /// "ComReadPos=3 10 2 4" reads exactly 10 bytes and replies with the 4 bytes starting at
        /// offset 2. It does nothing unless at least 10 bytes are already buffered.
        /// </summary>
        void CmdComReadPos(object sender, string cmd, string parameter)
        {
            string err = string.Empty;


            System.Net.Sockets.Socket socket = sender as System.Net.Sockets.Socket;

            if (parameter == null)
            {
                err = "No assigned serial port";
                Console.WriteLine(err);
                Logger.log(err);
                return;
            }

            string[] parameters = parameter.Trim().Split(new char[0], StringSplitOptions.RemoveEmptyEntries);
            if (parameters.Length != 4)
            {
                err = "Invalid command:" + parameter;
                Console.WriteLine(err);
                Logger.log(err);
                return;
            }

            int port_index = ConvertToSerialPortNumber(parameters[0]);
            if (port_index < 0)
            {
                return;
            }

            SerialPort port = GetSerialPort(port_index);
            if (port == null || port.IsOpen == false)
            {
                err = "Serial Port is not ready";
                Console.WriteLine(err);
                Logger.log(err);
                return;
            }

            uint sz , offset;
            uint child_size = 0;

            try
            {
                 sz = uint.Parse(parameters[1]);
                 offset = uint.Parse(parameters[2]);
                 child_size = uint.Parse(parameters[3]);
            }
            catch(Exception e)
            {
                Console.WriteLine(e.StackTrace);
                Logger.log(e.StackTrace);
                return;
            }


            byte[] buf = new byte[sz];

            if (port.BytesToRead < sz) return;

            port.Read(buf,0,(int)sz);


            // These checks come after the read, so the bytes are consumed even when the offset
            // range is rejected.
            if (offset >= sz) return;
            if (offset + child_size > sz) return;

            string ret = Encoding.UTF8.GetString(buf, (int)offset, (int)child_size);


            if (socket == null)
            {
                Console.WriteLine(ret);
            }
            else
            {
                socket.Send(Encoding.UTF8.GetBytes(ret));
            }

            Logger.ack(ret);

        }

        /// <summary>
        /// "ComCheckBuffer=3 ge 16" replies "y" if at least 16 bytes are buffered, otherwise "n".
        /// Buffered data is not consumed. The condition word is matched case-insensitively.
        /// </summary>
        void CmdComCheckBuffer(object sender, string cmd, string parameter)
        {
            string err = string.Empty;


            System.Net.Sockets.Socket socket = sender as System.Net.Sockets.Socket;

            if (parameter == null)
            {
                err = "No assigned serial port";
                Console.WriteLine(err);
                Logger.log(err);
                return;
            }

            string[] parameters = parameter.Trim().Split(new char[0], StringSplitOptions.RemoveEmptyEntries);
            if (parameters.Length != 3)
            {
                err = "Invalid command:" + parameter;
                Console.WriteLine(err);
                Logger.log(err);
                return;
            }

            int port_index = ConvertToSerialPortNumber(parameters[0]);
            if (port_index < 0)
            {
                return;
            }

            SerialPort port = GetSerialPort(port_index);
            if (port == null || port.IsOpen == false)
            {
                err = "Serial Port is not ready";
                Console.WriteLine(err);
                Logger.log(err);
                return;
            }

            int sz = -1;
            if (int.TryParse(parameters[2], out sz) == false)
            {
                err = "Invalid parameter-size:" + parameters[2];
                Console.WriteLine(err);
                Logger.log(err);
                return;
            }

            // Sizes must be zero or more; a negative size is rejected here.
            if (sz < 0)
            {
                err = "Invalid parameter-size:" + parameters[2];
                Console.WriteLine(err);
                Logger.log(err);
                return;
            }

            int count  = port.BytesToRead;
            bool pass = true;

            if (string.Compare(parameters[1],"eq",true) == 0)
            {
                pass = count == sz;
            }
            else if (string.Compare(parameters[1], "ge", true) == 0)
            {
                pass = count >= sz;
            }
            else if (string.Compare(parameters[1], "le", true) == 0)
            {
                pass = count <= sz;
            }
            else if (string.Compare(parameters[1], "gt", true) == 0)
            {
                pass = count > sz;
            }
            else if (string.Compare(parameters[1], "lt", true) == 0)
            {
                pass = count < sz;
            }
            else
            {
                err = "Invalid parameter-condition:" + parameters[1];
                Console.WriteLine(err);
                Logger.log(err);
                return;
            }

            var reply = pass ? "y" : "n";

            if (socket == null)
            {
                Console.WriteLine(reply);
            }
            else
            {
                socket.Send(Encoding.UTF8.GetBytes(reply));
            }

            Logger.ack(reply);

        }
    
        /// <summary>
        /// Port names are compared case-insensitively, so "com3" also matches a port named "COM3".
        /// </summary>
        SerialPort GetSerialPort(int port_index)
        {
            var port_name = "com" + port_index.ToString() ;

            if (this.SerialPorts == null) return null;

            foreach (var port in this.SerialPorts)
            {
                if(string.Compare( port.PortName, port_name , true)== 0)
                {
                    return port;
                }
            }


            return null;
        }

        /// <summary>
        /// Accepts 1 to 255 and returns -1 otherwise. Only a non-numeric value is reported; an
        /// out-of-range number fails silently.
        /// </summary>
        int ConvertToSerialPortNumber(string number)
        {
            string err = string.Empty;

            int port_index = -1 ; 
            
            if (int.TryParse(number, out port_index) == false)
            {
                err = "Invalid serial port number:" + number;
                Console.WriteLine(err);
                Logger.log(err);
                return -1;
            }

            if (port_index <= 0 || port_index > 255) return -1;
            return port_index;
        }

        static bool isHex(char c)
        {
            if (c >= '0' && c <= '9') return true;
            if (c >= 'a' && c <= 'f') return true;
            if (c >= 'A' && c <= 'F') return true;

            return false;
        }
        /// <summary>
        /// Returns the value 0 to 15 of one hex digit. Returns 0 for other characters, so callers
        /// check isHex first.
        /// </summary>
        static byte toBCD(char c)
        {
            if (c >= '0' && c <= '9') return (byte)(c - '0');
            if (c >= 'a' && c <= 'f') return (byte)(c - 'a' + 10);

            if (c >= 'A' && c <= 'F') return (byte)(c - 'A' + 10);

            return 0;
        }

        /// <summary>
        /// Parses hex digit pairs, high nibble first: "0A1b" gives {0x0A, 0x1B}. Parsing stops at
        /// the first pair with a non-hex character, so "0A 1B" gives only {0x0A}. A trailing odd
        /// digit is dropped, because it pairs with '\0'. Empty input gives an empty array.
        /// </summary>
        byte[] HexStringToByteArray(string s)
        {
            List<byte> ret = new List<byte>();


            char a, b;
            byte v;
            bool error_occur = false;
            const char eof = '\0';

            for (int i = 0; i < s.Length;)
            {
                a = eof;
                if (i < s.Length)
                {
                    a = s[i];
                }
                i++;
                b = eof;
                if (i < s.Length)
                {
                    b = s[i];
                }
                i++;

                error_occur = false;
                v = 0x00;
                if (isHex(a))
                {
                    v |= (byte)(toBCD(a) << 4);
                }
                else
                {
                    error_occur = true;
                }

                if (isHex(b))
                {
                    v |= (toBCD(b));
                }
                else
                {
                    error_occur = true;
                }

                // Bytes parsed before the bad pair are kept and returned; the rest of the string
                // is ignored.
                if (error_occur) break;

                ret.Add(v);
            }

            return ret.ToArray();

        }



    }
}
