/*
 * Whether a location is given as an index or in pixels.
 */
using System;

namespace Calvoro.CB.SDT.SDK.Controls
{
    public enum LocationType
    {
        Index,
        Pixels
    }
}
