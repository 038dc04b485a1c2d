/*
 * Two ways of showing battery charge: Persent or Level.
 */
namespace Calvoro.CB.SDT.SDK.Controls
{
    public enum BatteryType
    {
        Persent,
        Level
    }
}
