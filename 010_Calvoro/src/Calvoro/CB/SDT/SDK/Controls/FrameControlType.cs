/*
 * Names eleven frame control kinds, numbered implicitly from 0 (HFrameInput) through 10
 * (HAnalogFrameInput) in declaration order.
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
}
