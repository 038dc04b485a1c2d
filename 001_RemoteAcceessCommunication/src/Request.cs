namespace RemoteAcceessCommunication
{
    /// <summary>
    /// Every request built here is a UDS read; the name identifies the parameter in the matching
    /// response.
    /// </summary>
    public class Request
    {
        public Request(string param, UdsRemoteParam udsParam)
        {
            this.name = param;
            this.type = "UdsRead";
            this.udsRead = udsParam;
        }

        public string name { get; set; }

        public string type { get; set; }

        public UdsRemoteParam udsRead { get; set; }
    }

    /// <summary>
    /// The setters are private, so the values are fixed once the object is built; each byte field
    /// limits its value to 0 to 255.
    /// </summary>
    public class UdsRemoteParam
    {
        /// <summary>
        /// NetworkInterfaceId
        /// </summary>
        public byte nid { get; private set; }

        /// <summary>
        /// Node address
        /// </summary>
        public byte nad { get; private set; }

        /// <summary>
        /// ServiceId
        /// </summary>
        public byte sid { get; private set; }

        /// <summary>
        /// params ID/ID used for ex sid 0x2C, 0x3D ect
        /// </summary>
        public uint param { get; private set; }

        public UdsRemoteParam(byte pnid, byte pnad, byte psid, uint paramId)
        {
            nid = pnid;
            nad = pnad;
            sid = psid;
            // Held as a uint, so identifiers wider than one byte fit here.
            param = paramId;
        }
    }
}
