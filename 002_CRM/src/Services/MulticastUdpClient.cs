using System;

namespace CRM.Services
{
    /// <summary>
    /// The UDP multicast receiver App names (its field and OnUdpMessageReceived); nothing constructs one.
    /// </summary>
    public class MulticastUdpClient
    {
        public class UdpMessageReceivedEventArgs : EventArgs
        {
            public byte[] Buffer { get; set; }
        }
    }
}
