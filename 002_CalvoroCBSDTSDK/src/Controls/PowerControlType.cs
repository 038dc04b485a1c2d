/*
 * Power display control kinds; Unknown comes first, so it is the default value, zero.
 */
namespace Calvoro.CB.SDT.SDK.Controls
{
    public enum PowerControlType
    {
        Unknown,
        BatteryScale,
        BatteryPersent,
        BatteryLevel,
        BatteryText,
        BatteryAndMainsPower,
        MainsPower
    }
}
