/*
 * Two battery type values, Persent at 0 and Level at 1.
 */
namespace Calvoro.CB.SDT.SDK.Controls
{
    public enum BatteryType
    {
        Persent,

        Level
    }
}
