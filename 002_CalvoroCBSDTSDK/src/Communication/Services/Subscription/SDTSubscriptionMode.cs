/*
 * Choice between a one-shot subscription and a continuous one.
 */
namespace Calvoro.CB.SDT.SDK.Communication.Services.Subscription
{
	public enum SDTSubscriptionMode
	{
		OneShot,
		Continuous
	}
}
