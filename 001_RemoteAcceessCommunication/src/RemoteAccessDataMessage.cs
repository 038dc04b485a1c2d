/*
 * Adds a device type id, an sw string and any data object to the base message. ReceiveMessages
 * sends AuthResponseData inside one.
 */
namespace RemoteAcceessCommunication
{
    public class RemoteAccessDataMessage : RemoteAccessMessage
    {
        public RemoteAccessDataMessage(string name, string type, object payload, uint deviceTypeId, string sw, object data)
            : base(name, type, payload)
        {
            this.deviceTypeId = deviceTypeId;
            this.sw = sw;
            this.data = data;
        }

        public uint deviceTypeId { get; set; }

        public string sw { get; set; }

        public object data { get; set; }
    }
}
