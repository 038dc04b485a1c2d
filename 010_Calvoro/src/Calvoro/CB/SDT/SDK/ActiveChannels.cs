using System;

namespace Calvoro.CB.SDT.SDK
{
    /// <summary>
    /// NotActivated is 0, so HasFlag(NotActivated) is true for every value. None is its own bit,
    /// 0x1.
    /// </summary>
    [Flags]
    public enum ActiveChannels
    {
        /// <summary>
        /// Channel not acivated
        /// </summary>
        NotActivated = 0,
        /// <summary>
        /// No channel is active
        /// </summary>
        None = 0x1,
        /// <summary>
        /// Channel 1 is active
        /// </summary>
        Channel1 = 0x2,
        /// <summary>
        /// Channel 2 is active
        /// </summary>
        Channel2 = 0x4,
        /// <summary>
        /// Channel 3 is active
        /// </summary>
        Channel3 = 0x8,
        /// <summary>
        /// Channel 4 is active
        /// </summary>
        Channel4 = 0x10,
        /// <summary>
        /// Channel 5 is active
        /// </summary>
        Channel5 = 0x20,
        /// <summary>
        /// Channel 6 is active
        /// </summary>
        Channel6 = 0x40,
        /// <summary>
        /// Channel 7 is active
        /// </summary>
        Channel7 = 0x80,
        /// <summary>
        /// Channel 8 is active
        /// </summary>
        Channel8 = 0x100,
        /// <summary>
        /// Channel 9 is active
        /// </summary>
        Channel9 = 0x200,
        /// <summary>
        /// Channel 10 is active
        /// </summary>
        Channel10 = 0x400,
        /// <summary>
        /// Channel 11 is active
        /// </summary>
        Channel11 = 0x800,
        /// <summary>
        /// Channel 12 is active
        /// </summary>
        Channel12 = 0x1000
    }
}
