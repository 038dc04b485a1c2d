/*
 * The values are stored in a uint, and each error has its own power-of-two bit. HbridgeError
 * combined with TempFETs is 5, and NoError (0) means no bit is set.
 */
using System;

namespace Calvoro.CB.SDT.SDK.Controls
{
    [Flags]
    public enum ErrorState : uint
    {
        NoError = 0,
        HbridgeError = 1,
        TempErrorAmbient = 2,
        TempFETs = 4,
        PowerRequestError = 8,
    }
}
