/*
 * Frame identifiers valued in declaration order, PowerRequest at 0 through FrameData at 9.
 */
namespace Calvoro.CB.SDT.SDK.Controls
{
    public enum Frames
    {
        PowerRequest,
        FrameHB,
        FrameACP,
        FrameService,
        FrameExBits,
        FrameRes,
        FrameScale,
        ICodes,
        BCodes,
        FrameData
    };
}
