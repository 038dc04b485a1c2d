/*
 * Device error bits in a uint; errors combine by OR, and zero means none.
 */
using System;

namespace Calvoro.CB.SDT.SDK.Controls
{
    [Flags]
    public enum ErrorState : uint
    {
        NoError = 0x00000000,
        HbridgeError = 0x00000001,
        TempErrorAmbient = 0x00000002,
        TempFETs = 0x00000004,
        PowerRequestError = 0x00000008
    }
}
