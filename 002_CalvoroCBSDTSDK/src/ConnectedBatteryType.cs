namespace Calvoro.CB.SDT.SDK
{
	/// <summary>
	/// Values are explicit: None is 0 and Unknown is 1. The type also holds the power source kind
	/// (InteligentBattery, a smart battery whose model is not known yet, is Unknown; ControlsBox,
	/// no smart battery, is None) and each battery slot's state (Connected; NotConnected, also
	/// named NoBattery).
	/// </summary>
	public enum ConnectedBatteryType
	{
		None = 0,
		Unknown = 1,
		BA21 = 2,
		BA19 = 3,
		BAL50 = 4,
		BA22 = 5,
		InteligentBattery = Unknown,
		ControlsBox = None,
		Connected = 6,
		NotConnected = 7,
		NoBattery = NotConnected
	}
}
