namespace PribeVel.Connection
{
    public enum SerialConnectionState
    {
        Offline,
        Scanning,
        Connecting,
        Connected,
        Disconnecting,
        NoDriver,
        OldDriver,
        NoDevices,
        MultipleDevices,
        CheckingFirmware,
        UpgradingFirmware,
        UnableToUpgrade,
        ProgrammingSyncronos,
        ProgrammingAsyncronos
    }

    /// <summary>
    /// The Openbus state the IB box reports. The numbers are the box's: it sends them as state in
    /// &lt;systemState/&gt; and &lt;IB resp="status"/&gt; (see README, IB line protocol).
    /// </summary>
    public enum OpenbusConnectionState
    {
        OpenbusOK = 0,
        Offline = 1,
        Supply8VMissing = 2,
        ClockMissing = 3,
        WrongFraming = 4,
        OldFraming = 5,
        Unknown = 6
    }

    /// <summary>
    /// The state of the serial link; port, version and type name the box once it is connected.
    /// </summary>
    public class SerialConnectionData
    {
        public SerialConnectionData(SerialConnectionState state, string portName, string versionStr, string ibType)
        {
            State = state;
            PortName = portName;
            VersionStr = versionStr;
            IBType = ibType;
        }

        public SerialConnectionState State { get; }
        public string PortName { get; }
        public string VersionStr { get; }
        public string IBType { get; }
    }

    /// <summary>
    /// The Openbus state with the supplies in millivolts. measured is false for states the link
    /// makes up itself (no box), whose supplies are 0.
    /// </summary>
    public class OpenbusConnectionData
    {
        public OpenbusConnectionData(OpenbusConnectionState state, uint supply8V, uint supplyVPermanent, bool measured)
        {
            State = state;
            Supply8V = supply8V;
            SupplyVPermanent = supplyVPermanent;
        }

        public OpenbusConnectionState State { get; }
        public uint Supply8V { get; }
        public uint SupplyVPermanent { get; }
    }
}
