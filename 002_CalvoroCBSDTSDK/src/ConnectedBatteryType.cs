namespace Calvoro.CB.SDT.SDK
{
	/// <summary>
	/// Values are explicit: None is 0 and Unknown is 1.
	/// </summary>
	public enum ConnectedBatteryType
	{
		None = 0,
		Unknown = 1,
		BA21 = 2,
		BA19 = 3,
		BAL50 = 4,
		BA22 = 5
	}
}
