/*
 * Four table header layouts, from no header to a vertical header.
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
