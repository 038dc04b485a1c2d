using System.Collections.Generic;
using LCICommunicationInterface;

namespace Calvoro.CB.SDT.GUI
{
    /// <summary>
    /// Orders BLE devices by signal strength, strongest (highest RSSI) first.
    /// </summary>
    public class SignalStrengthComparer : IComparer<BLEDeviceInfo>
    {
        public int Compare(BLEDeviceInfo x, BLEDeviceInfo y)
        {
            return y.SignalStrength.CompareTo(x.SignalStrength);
        }
    }
}
