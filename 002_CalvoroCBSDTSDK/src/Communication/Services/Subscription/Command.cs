/*
 * Holds one command for the CB: a command number, two 32-bit arguments and a display name.
 */
using System;

namespace Calvoro.CB.SDT.SDK.Communication.Services.Subscription
{
    /// <summary>
    /// Structure representing command to execute by CB
    /// </summary>
    internal struct Command
    {
        public UInt16 Num;
        public UInt32 Arg1;
        public UInt32 Arg2;
        public string Name;
        public Command(UInt16 command, UInt32 arg1, UInt32 arg2, string name)
        {
            Num = command;
            Arg1 = arg1;
            Arg2 = arg2;
            // Every "Write " occurrence is removed from the name, not only a leading one.
            Name = name.Replace("Write ", "");
        }
    }
}
