/*
 * Three LED states, with Normal at 0 as the default, then Error and Active.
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
