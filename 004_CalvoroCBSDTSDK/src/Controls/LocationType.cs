/*
 * Index is 0 and is therefore the default; Pixels is 1.
 */
namespace Calvoro.CB.SDT.SDK.Controls
{
    public enum LocationType
    {
        Index,
        Pixels
    }
}
