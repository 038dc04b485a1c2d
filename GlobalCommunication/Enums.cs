namespace GlobalCommunication
{
    /// <summary>
    /// The link to the control box. The parts come from several product versions, so one link may
    /// have several names: USB, OpenBus, Openbus and IB30 are the IB box; LCI, Calvoro and Cable the
    /// LCI cable. Options store the name and read it back with Enum.Parse.
    /// </summary>
    public enum CommunicationTypeEnum
    {
        OpenBus = 0,
        USB = OpenBus,
        Openbus = OpenBus,
        IB30 = OpenBus,
        Cable = 1,
        LCI = Cable,
        Calvoro = Cable,
        BLE = 2,
        RemoteAccess = 3,
        External = 4,
        Default,
        LCi,
        LCi2,
        LCIUSB,
        LCI_Remote,
        LCI_PS,
        LCI_PS_NUD,
        LCI_PS_PB200S_NUD,
        LCICommunication,
        LightControlInterface,
        LightControlInterface_Network,
        LcbLinBus,
        ExtendedOpenbus,
        Network,
        Wired,
        UART,
        COMPort,
        CB,
        Cb,
        C3I,
        BA21,
        LoadCell,
        LocalCommunication,
        RemoteCommunication,
        NoCommunication,
        Malgorm,
        SysAuradInts,
        FDCAN,
        BleRaspberry
    }

    /// <summary>
    /// How a subscription reads. None is the default that callers test against.
    /// </summary>
    public enum SubscribtionMode
    {
        None = 0,
        OneShot,
        Single,
        RealTime,
        Continous,
        Continuous,
        Continuously,
        Cyclic,
        Streamed,
        FrameMonitor,
        NonIvasive,
        Replay,
        Both,
        Always,
        Active,
        Subscribe,
        Value,
        LatestHistoricData
    }

    /// <summary>
    /// The kind of data a parameter name stands for. Views read it by name from XML. A register of
    /// the map is ExtendedOpenbus on the IB link (008) and Register on the others, UInt8 when
    /// auto-detect reads an id register, Integer32Bit when the SDK reads or writes one: one value.
    /// The SDK's OpenBus frames (ULong64Bit) are Openbus.
    /// </summary>
    public enum DataType
    {
        None = 0,
        ExtendedOpenbus,
        Register = ExtendedOpenbus,
        UInt8 = ExtendedOpenbus,
        PCP,
        PCP2 = PCP,
        Openbus,
        OpenBus = Openbus,
        Service,
        NidNadParam,
        Frame,
        Raw,
        LCI,
        UDSFrame,
        NIDUDSFrame,
        UDSWith24b,
        UDSWith24bByNID,
        UINT8,
        Uint32,
        DatatypeUInt,
        DatatypeString,
        PARAMETER,
        Reserved,
        Histogram,
        Integer32Bit = ExtendedOpenbus,
        ULong64Bit = Openbus
    }

    /// <summary>
    /// The result of a subscription or a write. Every name of success is 0.
    /// </summary>
    public enum ParameterResult
    {
        Ok = 0,
        OK = Ok,
        Success = Ok,
        ParameterResultOk = Ok,
        WriteParameterOK = Ok,
        Failed,
        WriteFailed,
        Blocked,
        NotConnected,
        NotWriteAccess,
        NotKnownParameterName,
        GeneralError,
        CustomParametersFailed,
        InvalidCommunication,
        NoCommunicationInterface,
        ERR_AURAD_BUSY,
        ERR_UNDEFINED
    }

    /// <summary>
    /// The state of a link as it reports it through ConnectionInfo.
    /// </summary>
    public enum ConnectionStatus
    {
        NotConnected = 0,
        Disconnected,
        Connected,
        connected = Connected,
        Connecting,
        Busy,
        Stopped,
        Refreshing,
        NotFound,
        PortFound,
        MultipleDevicesFound,
        MultipleDevices,
        NoDevices,
        NoDriver,
        OldDriver,
        FoundCables,
        CheckingFirmware,
        UpgradingFirmware,
        UnableToUpgrade,
        Programming,
        InvalidDevice,
        NoComunnication,
        CommunicationOk,
        CommutationRefreshAuthorization,
        CommunicationNotAunthorized,
        CommunicationInvalidCertificate,
        CommunicationNetworkError,
        AuthorizationFailed,
        WaitingForAccesLevel2,
        OfflineMode,
        NotSupported,
        ErrorAuthorizationNotSupported,
        Authorized,
        ConnectingToCoCloud,
        CoCloudAuthentication,
        CoCloudAuthenticationFail,
        CoCloudConnectionError,
        CoCloudDenied,
        RemoteAccessInfoReceived,
        RLICommunicationRunning,
        Logged_In,
        ConnectedRemoteAccess,
        ConnectionError,
        ConnectionClosedByPartner,
        HardwareServiceError,
        WifiConnectionError
    }

    /// <summary>
    /// The result of one exchange with a device or a server. Values below 16 are reported as
    /// this enum, larger ones as NegativeResponseCodes (see 009 DataLinkedTabPageAdv).
    /// </summary>
    public enum CommunicationResultEnum
    {
        Ok = 0,
        Success = Ok,
        Busy,
        NotAuthorized,
        AccessDenied,
        InvalidCertificate,
        NetworkError,
        Noresponse,
        AuthenticationFail,
        ConnectionClosed,
        ConnectionFail,
        DeviceConnectionError,
        ERR_COMMUNICATING_WITH_DEVICE,
        RESULT_BREAK,
        N_A,
        no_data
    }

    /// <summary>
    /// UDS negative response codes (the byte after 0x7F and the service id).
    /// </summary>
    public enum NegativeResponseCodes
    {
        GeneralReject = 0x10,
        ServiceNotSupported = 0x11,
        SubFunctionNotSupported = 0x12,
        IncorrectMessageLengthOrInvalidFormat = 0x13,
        ResponseTooLong = 0x14,
        BusyRepeatRequest = 0x21,
        ConditionsNotCorrect = 0x22,
        RequestSequenceError = 0x24,
        NoResponseFromSubnetComponent = 0x25,
        RequestOutOfRange = 0x31,
        SecurityAccessDenied = 0x33,
        InvalidKey = 0x35,
        ExceedNumberOfAttempts = 0x36,
        RequiredTimeDelayNotExpired = 0x37,
        UploadDownloadNotAccepted = 0x70,
        TransferDataSuspended = 0x71,
        GeneralProgrammingFailure = 0x72,
        WrongBlockSequenceCounter = 0x73,
        RequestCorrectlyReceivedResponsePending = 0x78,
        SubFunctionNotSupportedInActiveSession = 0x7E,
        ServiceNotSupportedInActiveSession = 0x7F
    }
}
