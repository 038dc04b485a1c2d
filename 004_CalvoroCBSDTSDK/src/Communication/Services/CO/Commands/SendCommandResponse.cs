/*
 * Command send results carry explicit values from 1 to 4, so reordering the members leaves their
 * numbers unchanged.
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
