namespace RemoteAcceessCommunication
{
    /// <summary>
    /// One message of the remote access session, sent as JSON text. Property names are camelCase
    /// to match the JSON field names: {"messageName":…,"messageType":"Event"|"Data","payload":…}.
    /// </summary>
    public class RemoteAccessMessage
    {
        public RemoteAccessMessage(string messageName, string messageType, object payload)
        {
            this.messageName = messageName;
            this.messageType = messageType;
            this.payload = payload;
        }

        public string messageName { get; set; }

        public string messageType { get; set; }

        public object payload { get; set; }
    }
}
