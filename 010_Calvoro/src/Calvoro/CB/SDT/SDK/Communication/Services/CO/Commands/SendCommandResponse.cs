using System;

namespace Calvoro.CB.SDT.SDK.Communication.Services.CO.Commands
{
    /// <summary>
    /// Defines how the response of the data command.
    /// </summary>
    [Flags]
    public enum SendCommandResponse
    {
        /// <summary>
        /// The data command is done.
        /// </summary>
        Done = 1,

        /// <summary>
        /// The data command is rejected.
        /// </summary>
        Rejected = 2,

        /// <summary>
        /// Under Flags, 3 equals Done | Rejected, so HasFlag(Done) and HasFlag(Rejected) are both
        /// true for it.
        /// </summary>
        Usupported = 3,

        /// <summary>
        /// The data command process is failed.
        /// </summary>
        SetFailed = 4
    }
}
