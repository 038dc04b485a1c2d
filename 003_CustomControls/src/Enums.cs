/*
 * Shared types for the controls: a click handler signature for child controls, a flags set of
 * rectangle corners, button visual states, and numbered data value codes.
 */
using System;

namespace CustomControls
{
    public delegate void ChildControlClickEventHandler(object sender, EventArgs args);

    /// <summary>
    /// Each single corner is one bit, so combinations such as Top (1 | 2 = 3) or All (15) can be
    /// tested with a bitwise AND or HasFlag.
    /// </summary>
    [Flags]
    public enum Corners
    {
        None        = 0,
        TopLeft     = 1,
        TopRight    = 2,
        BottomLeft  = 4,
        BottomRight = 8,
        Top         = TopLeft | TopRight,
        Right       = TopRight | BottomRight,
        Bottom      = BottomLeft | BottomRight,
        Left        = TopLeft | BottomLeft,
        All         = TopLeft | TopRight | BottomLeft | BottomRight,
    }

    /// <summary>
    /// Values start at 1, so default(CustomButtonState) is 0 and matches no named member.
    /// </summary>
    public enum CustomButtonState
    {
        Normal   = 1,
        Hot      = 2,
        Pressed  = 3,
        Disabled = 4,
        Focused  = 5,
    }

    /// <summary>
    /// Explicit numbers keep each member's integer value fixed, so casts between int and
    /// DataValueType stay stable if members are reordered.
    /// </summary>
    public enum DataValueType
    {
        ActuatorErrors = 0,

        DirectionStatus   = 1,
        DirectionPosition = 2,
        Work              = 3,
        OverloadIn        = 4,
        OverloadOut       = 5,
        Overload          = 6,
        ActivationIn      = 7,
        ActivationOut     = 8,
        CutOffLimitIn     = 9,
        CutOffLimitOut    = 10,
        AccDuration       = 11,
        AccDurationIn     = 12,
        AccDurationOut    = 13,

        FrameHB  = 14,
        FrameACP = 15,

        ErrorState               = 16,
        TempAmbientError         = 17,
        TempFetPowerRequestError = 18,
        ScaleFactor              = 19,
        PowerState               = 20,
        ServiceCode              = 21
    }
}
