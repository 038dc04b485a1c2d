/*
 * Bit flags for up to twelve channels, one bit each, so a channel set is a bitwise OR;
 * NotActivated is zero.
 */
using System;

namespace Calvoro.CB.SDT.SDK
{
    [Flags]
    public enum ActiveChannels
    {
        NotActivated = 0,
        None = 1,
        Channel1 = 2,
        Channel2 = 4,
        Channel3 = 8,
        Channel4 = 16,
        Channel5 = 32,
        Channel6 = 64,
        Channel7 = 128,
        Channel8 = 256,
        Channel9 = 512,
        Channel10 = 1024,
        Channel11 = 2048,
        Channel12 = 4096
    }
}
