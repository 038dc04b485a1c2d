namespace LCICommunicationInterface
{
    /// <summary>
    /// A control box as its BLE advertisement describes it. Two infos are equal when all their
    /// values are. The hash uses DeviceId only, the one value that does not change while the box
    /// is in the scan list.
    /// </summary>
    public class BLEDeviceInfo
    {
        public ulong DeviceId { get; internal set; }
        public string Name { get; internal set; }
        public short SignalStrength { get; internal set; }
        public string SWNumber { get; internal set; }
        public string MacAddress { get; internal set; }
        public int OemId { get; internal set; }
        public bool IsConnectable { get; internal set; }
        public SystemStatusFlags SystemStatus { get; internal set; }

        public override bool Equals(object obj)
        {
            return obj is BLEDeviceInfo other && DeviceId == other.DeviceId && Name == other.Name &&
                SignalStrength == other.SignalStrength && SWNumber == other.SWNumber &&
                MacAddress == other.MacAddress && OemId == other.OemId &&
                IsConnectable == other.IsConnectable && SystemStatus == other.SystemStatus;
        }

        public override int GetHashCode()
        {
            return DeviceId.GetHashCode();
        }
    }
}
