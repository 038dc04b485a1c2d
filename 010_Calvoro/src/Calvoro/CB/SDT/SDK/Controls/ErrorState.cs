/*
 * Flag set over uint; values combine, so 5 means HbridgeError plus TempFETs.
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

        PowerRequestError = 8
    }
}
