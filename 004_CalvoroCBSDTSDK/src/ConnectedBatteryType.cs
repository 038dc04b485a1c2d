/*
 * Values run from 0 to 5 in order; None is 0 and therefore the default, distinct from Unknown at
 * 1.
 */
namespace Calvoro.CB.SDT.SDK
{
    public enum ConnectedBatteryType
    {
        None,
        Unknown,
        BA21,
        BA19,
        BAL50,
        BA22
    }
}
