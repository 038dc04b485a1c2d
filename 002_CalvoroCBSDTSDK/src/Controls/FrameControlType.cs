/*
 * Frame control kinds valued 0 to 10 by declaration order: inputs, LEDs, data and codes.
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
