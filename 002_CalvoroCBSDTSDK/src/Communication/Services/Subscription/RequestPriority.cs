/*
 * Four request priority levels, EveryTwenties through Single, valued 0 to 3.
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
