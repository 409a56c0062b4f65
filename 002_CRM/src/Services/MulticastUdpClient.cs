using System;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace CRM.Services
{
    /// <summary>
    /// Joins a UDP multicast group on a port and reports each datagram that arrives there.
    /// </summary>
    public class MulticastUdpClient : IDisposable
    {
        readonly UdpClient client;

        public event EventHandler<UdpMessageReceivedEventArgs> UdpMessageReceived;

        public MulticastUdpClient(IPAddress group, int port)
        {
            client = new UdpClient();
            client.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            client.Client.Bind(new IPEndPoint(IPAddress.Any, port));
            client.JoinMulticastGroup(group);
            _ = ReceiveAsync();
        }

        async Task ReceiveAsync()
        {
            try
            {
                while (true)
                {
                    var result = await client.ReceiveAsync();
                    UdpMessageReceived?.Invoke(this, new UdpMessageReceivedEventArgs { Buffer = result.Buffer });
                }
            }
            catch (ObjectDisposedException)
            {
            }
            catch (SocketException)
            {
            }
        }

        public void Dispose()
        {
            client.Dispose();
        }

        public class UdpMessageReceivedEventArgs : EventArgs
        {
            public byte[] Buffer { get; set; }
        }
    }
}
