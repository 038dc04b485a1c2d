/*
 * Thirteen states are numbered 0 to 12. NoData is 0 and so is the default; None is 3.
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
        PositionLostEOSOut
    }
}
