/*
 * Outcome values a sent command can report, numbered 1 to 4.
 */
using System;

namespace Calvoro.CB.SDT.SDK.Communication.Services.CO.Commands
{
    [Flags]
    public enum SendCommandResponse
    {
        Done = 1,
        Rejected = 2,
        Usupported = 3,
        SetFailed = 4
    }
}
