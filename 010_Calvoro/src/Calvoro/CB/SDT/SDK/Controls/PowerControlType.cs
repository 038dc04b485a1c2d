namespace Calvoro.CB.SDT.SDK.Controls
{
    /// <summary>
    /// The control types of PowerControl
    /// </summary>
    public enum PowerControlType
    {
        /// <summary>
        /// Unknown is 0, so an unassigned field reads Unknown.
        /// </summary>
        Unknown,
        BatteryScale,
        BatteryPersent,
        BatteryLevel,
        BatteryText, 
        BatteryAndMainsPower,
        MainsPower
    }
}
