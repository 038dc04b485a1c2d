namespace Calvoro.CBIB.Public.Data
{
    /// <summary>
    /// The state of the Openbus behind the IB box as listeners see it. Views of several product
    /// versions name the working bus differently, so OpenbusOK has aliases.
    /// </summary>
    public enum OpenbusConnectionStatus
    {
        Uninitalized,
        NA,
        Offline,
        Supply8VMissing,
        OpenbusInactive,
        OpenbusFramingFail,
        OpenbusFramingOld,
        OpenbusOK,
        AddAccept = OpenbusOK,
        Available = OpenbusOK,
        BUS_ASSIGNED_POWERED = OpenbusOK,
        Connected = OpenbusOK,
        Sleep
    }

    /// <summary>
    /// The answer to a service-data clear or a refused service-data request. The numbers are the
    /// code the box sends in &lt;Ser resp="error" code=".."/&gt; (see README, IB line protocol).
    /// </summary>
    public enum ServiceDataStatusType
    {
        Cleared = 0,
        UnknownFile = 1,
        OutOfRange = 2
    }

    public enum ExtendedOpenbusStatusType
    {
        SetOk,
        Override,
        Error
    }

    public enum ExtendedOpenbusAlarmType
    {
        Alarm,
        AlarmClear
    }

    public enum LoadFileresult
    {
        FileLoadSuccess,
        FileNotFound
    }

    /// <summary>
    /// Whether the link may upgrade the IB box's firmware. This link never upgrades it, so no
    /// option is defined yet; callers only hand the value on.
    /// </summary>
    public enum FirmwareUpgradeOptions
    {
    }

    /// <summary>
    /// What ProgramFile programs. The number is the processor sent in &lt;Prog cmd="start"/&gt;.
    /// </summary>
    public enum TargetTypes
    {
        ControlBox = 1
    }
}

namespace Calvoro.CBIB.Public.Data.Utils
{
}
