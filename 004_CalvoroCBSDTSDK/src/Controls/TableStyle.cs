/*
 * Four table layouts are numbered 0 to 3; NoHead is 0 and so is the default.
 */
namespace Calvoro.CB.SDT.SDK.Controls
{
    public enum TableStyle
    {
        NoHead,
        HorizontalTopHead,
        HorizontalDoubleHead,
        VerticalHead,
    }
}
