/*
 * Gives ten frame kinds fixed codes 0x0 to 0x9, so reordering the members keeps each code
 * unchanged.
 */
namespace Calvoro.CB.SDT.SDK.Controls
{
    public enum Frames
    {
        /// <summary>
        /// Zero, so this is also the default value of an unset Frames.
        /// </summary>
        PowerRequest = 0x0,
        FrameHB = 0x1,
        FrameACP = 0x2,
        FrameService = 0x3,
        FrameExBits = 0x4,
        FrameRes = 0x5,
        FrameScale = 0x6,
        ICodes = 0x7,
        BCodes = 0x8,
        FrameData = 0x9
    }
}
