// Stand-in for the robot controller (a host these machines lack): listens on 127.0.0.1:3849 for
// the commands TMQuickControl sends ([type][4 hex count],[4 hex command],[8 hex length],
// [4 hex checksum] then the payload), prints each one, and keeps a pose: 1537 sets it to the
// target, 1538 adds the offsets (payload ["acc","x","y","z","rx","ry","rz"]). 2054 is answered with
// [x,y,z,rx,ry,rz] and 2064 with [stick,freebot], each a 32-byte header then the text. The
// stick/FreeBot state is typed on the console as two numbers, "stick freebot" (stick: 16 minus,
// 8 plus, 4 stop; freebot odd = held); six numbers typed set the pose. Other lines are ignored.
using System;
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace RobotController
{
    class Program
    {
        static readonly object stateLock = new object();
        static readonly double[] pose = new double[6];
        static int stick, freebot;

        static void Main()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 3849);
            listener.Start();
            Console.WriteLine("listening on 127.0.0.1:3849");
            new Thread(() =>
            {
                while (true)
                {
                    Socket client = listener.AcceptSocket();
                    new Thread(() => Serve(client)) { IsBackground = true }.Start();
                }
            }) { IsBackground = true }.Start();

            string line;
            while ((line = Console.ReadLine()) != null)
            {
                string[] f = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (f.Length != 2 && f.Length != 6) continue;
                double[] values = new double[6];
                int[] state = new int[2];
                bool numbers = true;
                for (int i = 0; i < f.Length; i++)
                {
                    numbers &= f.Length == 6
                        ? double.TryParse(f[i], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out values[i])
                        : int.TryParse(f[i], out state[i]);
                }
                if (!numbers) continue;
                lock (stateLock)
                {
                    if (f.Length == 6)
                    {
                        values.CopyTo(pose, 0);
                    }
                    else
                    {
                        stick = state[0];
                        freebot = state[1];
                    }
                }
                Console.WriteLine("state [" + string.Join(",", f) + "]");
            }
            // Without a console to type on, it goes on serving with the state it has.
            Thread.Sleep(Timeout.Infinite);
        }

        static void Serve(Socket client)
        {
            byte[] buffer = new byte[0];
            byte[] chunk = new byte[4096];
            int n;
            try
            {
                while ((n = client.Receive(chunk)) > 0)
                {
                    byte[] joined = new byte[buffer.Length + n];
                    buffer.CopyTo(joined, 0);
                    Array.Copy(chunk, 0, joined, buffer.Length, n);
                    buffer = joined;
                    while (buffer.Length >= 24)
                    {
                        int length = Convert.ToInt32(Encoding.ASCII.GetString(buffer, 11, 8), 16);
                        if (buffer.Length < 24 + length) break;
                        int command = Convert.ToInt32(Encoding.ASCII.GetString(buffer, 6, 4), 16);
                        string payload = Encoding.UTF8.GetString(buffer, 24, length);
                        byte[] rest = new byte[buffer.Length - 24 - length];
                        Array.Copy(buffer, 24 + length, rest, 0, rest.Length);
                        buffer = rest;
                        Console.WriteLine(command + " " + payload);
                        string answer = Handle(command, payload);
                        if (answer != null)
                        {
                            byte[] reply = new byte[32 + Encoding.UTF8.GetByteCount(answer)];
                            Encoding.UTF8.GetBytes(answer, 0, answer.Length, reply, 32);
                            client.Send(reply);
                        }
                    }
                }
            }
            catch (SocketException)
            {
            }
            client.Close();
        }

        static string Handle(int command, string payload)
        {
            lock (stateLock)
            {
                if (command == 1537 || command == 1538)
                {
                    string[] f = payload.Trim('[', ']').Split(',');
                    for (int i = 0; i < 6; i++)
                    {
                        double v = double.Parse(f[i + 1].Trim('"'), CultureInfo.InvariantCulture);
                        pose[i] = command == 1537 ? v : pose[i] + v;
                    }
                }
                else if (command == 2054)
                {
                    string[] p = Array.ConvertAll(pose, v => v.ToString(CultureInfo.InvariantCulture));
                    return "[" + string.Join(",", p) + "]";
                }
                else if (command == 2064)
                {
                    return "[" + stick + "," + freebot + "]";
                }
                return null;
            }
        }
    }
}
