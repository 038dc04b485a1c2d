/*
 * Units a location can be given in: index, pixels or LED distance.
 */
namespace Calvoro.CB.SDT.SDK.Controls
{
    public enum LocationType
    {
        Index,
        Pixels,
        LedDistance
    }
}
