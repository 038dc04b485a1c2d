/*
 * Direction states with explicit values 0 to 12: no data, in, out, Eos and position-lost variants.
 */
namespace Calvoro.CB.SDT.SDK.Controls
{
    public enum DirectionStatus
    {
        NoData = 0,
        NoDataIn = 1,
        NoDataOut = 2,
        None = 3,
        In = 4,
        Out = 5,
        InEos = 6,
        OutEos = 7,
        PositionLost = 8,
        PositionLostIn = 9,
        PositionLostOut = 10,
        PositionLostEOSIn = 11,
        PositionLostEOSOut = 12
    }
}
