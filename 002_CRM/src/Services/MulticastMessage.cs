namespace CRM.Services
{
    /// <summary>
    /// A JSON message on the multicast group: the protocol and action, the sender's session id
    /// (Base64) and its data (Base64 of the AES-encrypted JSON).
    /// </summary>
    public class MulticastMessage
    {
        public string Protocol { get; set; }
        public string Action { get; set; }
        public string SessionId { get; set; }
        public string Data { get; set; }
    }
}
