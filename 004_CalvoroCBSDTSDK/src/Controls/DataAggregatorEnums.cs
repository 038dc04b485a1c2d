/*
 * FrameControlType numbers 11 kinds from 0 to 10 and Frames numbers 10 identifiers from 0 to 9.
 * Casting one to the other by number does not match names: Data is 3, while FrameData is 9.
 */
namespace Calvoro.CB.SDT.SDK.Controls
{
    public enum FrameControlType
    {
        HFrameInput,
        AFrameLeds,
        AFrameInput,
        Data,
        Service,
        ExBits,
        Res,
        Scale,
        ICode,
        BCode,
        HAnalogFrameInput
    }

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
    }
}
