/*
 * Four request priority values with explicit numbers 0 through 3.
 */
using System;

namespace Calvoro.CB.SDT.SDK.Communication.Services.Subscription
{
    public enum RequestPriority
    {
        EveryTwenties = 0,
        EveryFifth = 1,
        EachTime = 2,
        Single = 3
    }
}
