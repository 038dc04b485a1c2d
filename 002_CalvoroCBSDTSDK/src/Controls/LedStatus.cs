/*
 * Six LED display states, with Normal first at value 0.
 */
namespace Calvoro.CB.SDT.SDK.Controls
{
    public enum LedStatus
    {
        Normal,
        Error,
        Active,
        On,
        Off,
        Warning
    }
}
