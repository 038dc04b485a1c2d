/*
 * Plain settable status values: battery level, major and minor pairs for the Fw, BleFw and Sw
 * versions, mains and battery flags, two voltages, the current fatal error and a raw UserData
 * array. Unset numbers stay 0.
 */
namespace RemoteAcceessCommunication
{
    internal class ControlBoxUdsData
    {
        public uint BatteryLevel { get; set; }

        public uint BleFwVersionMajor { get; set; }

        public uint BleFwVersionMinor { get; set; }

        public string CoLinkStatus { get; set; }

        public uint CurrentFatalError { get; set; }

        public uint FwVersionMajor { get; set; }

        public uint FwVersionMinor { get; set; }

        public bool IsIntelligentBatteryConnected { get; set; }

        public bool IsOnBattery { get; set; }

        public bool IsOnMains { get; set; }

        public uint OpenBusVoltage { get; set; }

        public uint PermanentVoltage { get; set; }

        public uint SwVersionMajor { get; set; }

        public uint SwVersionMinor { get; set; }

        public uint[] UserData { get; set; }
    }
}
