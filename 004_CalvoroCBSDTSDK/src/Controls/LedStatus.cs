/*
 * Normal is 0, Error is 1 and Active is 2; Normal is the default.
 */
namespace Calvoro.CB.SDT.SDK.Controls
{
    public enum LedStatus
    {
        Normal,
        Error,
        Active
    }
}
