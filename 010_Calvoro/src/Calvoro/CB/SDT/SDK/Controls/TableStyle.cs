/*
 * Four table header layouts, with NoHead at 0 as the default.
 */
namespace Calvoro.CB.SDT.SDK.Controls
{
    public enum TableStyle
    {
        NoHead,
        HorizontalTopHead,
        HorizontalDoubleHead,
        VerticalHead
    }
}
