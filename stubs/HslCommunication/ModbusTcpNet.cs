// Stand-in for the HslCommunication library (not served by NuGet), with only the members that
// TMQuickControl uses: a Modbus TCP client whose ConnectServer opens a real TCP connection.
using System;
using System.Net.Sockets;

namespace HslCommunication
{
    public class OperateResult
    {
        public bool IsSuccess { get; set; }
    }
}

namespace HslCommunication.ModBus
{
    public class ModbusTcpNet
    {
        private readonly string ip;
        private readonly int port;
        private TcpClient client;

        public ModbusTcpNet(string ip, int port, byte station)
        {
            this.ip = ip;
            this.port = port;
        }

        /// <summary>Opens the TCP connection to ip:port, closing an earlier one first.</summary>
        public OperateResult ConnectServer()
        {
            if (client != null) client.Close();
            client = new TcpClient();
            try
            {
                client.Connect(ip, port);
                return new OperateResult { IsSuccess = true };
            }
            catch (SocketException)
            {
                return new OperateResult { IsSuccess = false };
            }
        }
    }
}
