/*
 * Thirteen direction states numbered implicitly from 0; NoData is the default, and reordering
 * entries changes their numbers.
 */
namespace Calvoro.CB.SDT.SDK.Controls
{
    public enum DirectionStatus
    {
        NoData,
        NoDataIn,
        NoDataOut,
        None,
        In,
        Out,
        InEos,
        OutEos,
        PositionLost,
        PositionLostIn,
        PositionLostOut,
        PositionLostEOSIn,
        PositionLostEOSOut,
    }
}
