/*
 * Members take implicit values in declaration order, so EveryTwenties is 0 and Single is 3.
 */
namespace Calvoro.CB.SDT.SDK.Communication.Services.Subscription
{
    public enum RequestPriority
    {
        EveryTwenties,
        EveryFifth,
        EachTime,
        Single
    }
}
