/*
 * OneShot is 0 and Continuous is 1, so an unassigned field of this type reads as OneShot.
 */
namespace Calvoro.CB.SDT.SDK.Communication.Services.Subscription
{
    public enum SDTSubscriptionMode
    {
        OneShot,
        Continuous
    }
}
