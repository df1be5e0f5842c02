using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace TelsaLia
{
    public delegate void ReceiveCommandHandler(object sender, string line);

    /// <summary>
    /// Takes commands over TCP on 127.0.0.1:port. Each line a client sends is raised as a command
    /// with the client's Socket as sender; the socket stays open for the replies. A port above
    /// 65535 (Program's "no port") opens no listener.
    /// </summary>
    public class FlowInterface
    {
        private readonly uint port;
        private TcpListener listener;
        private readonly List<Socket> clients = new List<Socket>();

        public event ReceiveCommandHandler event_ReceiveCommand;

        public FlowInterface(uint port)
        {
            this.port = port;
        }

        public void Start()
        {
            // IPEndPoint.MaxPort is 65535; port is unsigned, so there is no lower bound to check.
            if (port > IPEndPoint.MaxPort) return;
            // Loopback only, so only processes on this machine can connect.
            listener = new TcpListener(IPAddress.Loopback, (int)port);
            listener.Start();
            new Thread(AcceptLoop) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            if (listener != null) listener.Stop();
            lock (clients)
            {
                // Closing a socket makes its blocked Receive throw, which ends that client's
                // thread.
                foreach (Socket client in clients) client.Close();
                clients.Clear();
            }
        }

        private void AcceptLoop()
        {
            try
            {
                while (true)
                {
                    Socket client = listener.AcceptSocket();
                    lock (clients) clients.Add(client);
                    // Each client gets its own thread, and event_ReceiveCommand is raised on it,
                    // so handlers can run concurrently for different clients.
                    new Thread(() => ReceiveLoop(client)) { IsBackground = true }.Start();
                }
            }
            catch (SocketException)
            {
                // Stop closed the listener.
            }
        }

        private void ReceiveLoop(Socket client)
        {
            byte[] buffer = new byte[4096];
            try
            {
                int n;
                while ((n = client.Receive(buffer)) > 0)
                {
                    foreach (string line in Encoding.UTF8.GetString(buffer, 0, n).Split('\r', '\n'))
                    {
                        // Splitting on both characters turns "\r\n" into an empty piece, which the
                        // length check drops. A line that arrives with no handler attached is
                        // lost.
                        if (line.Length > 0 && event_ReceiveCommand != null) event_ReceiveCommand(client, line);
                    }
                }
            }
            catch (Exception e) when (e is SocketException || e is ObjectDisposedException)
            {
            }
            // Reached when the client closes (Receive returns 0) or when Stop closes the socket.
            lock (clients) clients.Remove(client);
            client.Close();
        }
    }
}
