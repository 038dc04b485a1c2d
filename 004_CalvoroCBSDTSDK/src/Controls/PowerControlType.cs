/*
 * Seven kinds are numbered 0 to 6; Unknown is 0, so an unset field reads as Unknown.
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
        MainsPower,
    }
}
