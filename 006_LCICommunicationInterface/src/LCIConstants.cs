using System;

namespace LCICommunicationInterface
{
    public enum States
    {
        STATE_IDLE = 0,
        STATE_START_RECEIVED = 1,
        STATE_LEN_RECEIVED = 2,
        STATE_WAIT_ETX = 3
    };

    enum FILE_TRANSFER_OP : byte
    {
        ADD_FILE = 1,
        DELETE_FILE = 2,
        REPLACE_FILE = 3,
        READ_FILE = 4,
        READ_DIR = 5
    }

    /// <summary>
    /// Single-bit flags combine with OR. SystemStatusReady uses bit 15, so bits 8 to 14 are
    /// unassigned.
    /// </summary>
    [Flags]
    public enum SystemStatusFlags
    {
        None = 0, //Status bits are invalid
        OnMains = 1 << 0,
        SystemLowBattery = 1 << 1,
        SystemError = 1 << 2,
        ServiceNeeded = 1 << 3,
        CleaningNeeded = 1 << 4,
        DeviceLowBattery = 1 << 5,
        CareNeeded = 1 << 6,
        NotSafe = 1 << 7,
        SystemStatusReady = 1 << 15,
        // The names the BLE device list (005) uses. The box charges while it is on mains.
        ONMAINS = OnMains,
        BLE_SYSTEM_ERROR = SystemError,
        SERVICE_MODE = ServiceNeeded,
        CLEAN_MODE = CleaningNeeded,
        MODE_CHARGING = OnMains,
    }

}
