using System;
using System.Linq;
using System.Runtime.InteropServices;

namespace TelsaLia
{
    class Program
    {
        const string SHADOW_FILE = @".\shadow.txt";

        const uint INVALID_PORT_NUMBER = 99999;

        static CommandCenter commander = null;
        static bool is_running = true;

        [DllImport("Kernel32")]
        private static extern bool SetConsoleCtrlHandler(EventHandler handler, bool add);

        private delegate bool EventHandler(CtrlType sig);
        static EventHandler _handler;

        enum CtrlType
        {
            CTRL_C_EVENT = 0,
            CTRL_BREAK_EVENT = 1,
            CTRL_CLOSE_EVENT = 2,
            CTRL_LOGOFF_EVENT = 5,
            CTRL_SHUTDOWN_EVENT = 6,
        }

        private static bool Handler(CtrlType sig)
        {
            // Runs on the console's control thread, so it stops the commander and clears
            // is_running while Main may still be polling for keys.
            ProcessLineCommand("exit");
            return true;
        }


        static void Main(string[] args)
        {
            // The delegate is kept in a static field so it stays referenced while the native
            // console holds the callback.
            _handler += new EventHandler(Handler);
            SetConsoleCtrlHandler(_handler, true);

            if (args.Length == 0)
            {
                Logger.log("Program start " + System.Reflection.Assembly.GetEntryAssembly().GetName().Version.ToString());
            }
            else
            {
                string param = string.Join(" ", args);
                Logger.log("Program start with parameters:" + param);
            }

            Logger.IsLogToFile = false;

            uint port = INVALID_PORT_NUMBER;
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "port")
                {
                    // Port stays INVALID_PORT_NUMBER when "port" is the last argument, and a
                    // non-numeric value resets it, so both cases fall back to the shadow file.
                    if ((i < args.Length - 1) && !uint.TryParse(args[i + 1], out port))
                    {
                        port = INVALID_PORT_NUMBER;
                    }
                }
                else if (String.Compare(args[i], "log", true) == 0)
                {
                    Logger.IsLogToFile = true;
                }
            }
            if (port == INVALID_PORT_NUMBER)
            {
                port = GetPortNumberFromShadowFile();
            }

            commander = new CommandCenter(port);

            string line = string.Empty;

            while (is_running)
            {
                // Polls KeyAvailable instead of blocking in ReadKey so the loop can see is_running
                // turn false after a console close or Ctrl+C.
                while (is_running && !Console.KeyAvailable)
                {
                    System.Threading.Thread.Sleep(50);
                }
                if (!is_running) break;
                var key = Console.ReadKey();
                if (key.Key == ConsoleKey.Enter)
                {
                    Console.WriteLine();
                    ProcessLineCommand(line);
                    line = string.Empty;
                }
                else if (key.Key == ConsoleKey.Backspace)
                {
                    if (line.Length > 0) line = line.Substring(0, line.Length - 1);
                }
                else
                {
                    // Other keys are appended raw, so other control characters land in the
                    // command text.
                    line += key.KeyChar;
                }
            }
        }

        private static void ProcessLineCommand(string line)
        {
            string[] parts = line.Split(' ');
            for (int i = 0; i < parts.Length; i++)
            {
                parts[i] = parts[i].Trim();
            }
            // Split always yields at least one element, so parts[0] exists even for an empty line.
            if (String.Compare(parts[0], "exit", true) == 0)
            {
                Logger.con(line);
                if (commander != null)
                {
                    commander.Stop();
                }
                is_running = false;
            }
            else
            {
                // Any line not starting with "exit" is forwarded, including an empty one.
                commander.AddCommand(null, line);
            }
        }

        private static uint GetPortNumberFromShadowFile()
        {
            uint result = INVALID_PORT_NUMBER;
            if (!System.IO.File.Exists(SHADOW_FILE))
            {
                return result;
            }
            using (System.IO.StreamReader sr = new System.IO.StreamReader(SHADOW_FILE))
            {
                string line;
                while ((line = sr.ReadLine()) != null)
                {
                    // Lines with more than one '=' are ignored.
                    string[] parts = line.Split('=');
                    if (parts.Length == 2)
                    {
                        string word = parts[0].Trim();
                        string value = parts[1].Trim();
                        if (String.Compare(word, "Port", true) == 0)
                        {
                            // A later Port line overrides an earlier one; a value that fails to
                            // parse sets result to 0, not INVALID_PORT_NUMBER.
                            uint.TryParse(value, out result);
                        }
                    }
                }
                
            }
            return result;
        }

        static void CurrentDomain_ProcessExit(object sender, EventArgs e)
        {
            Console.WriteLine("exit");
        }

    }
}
