/*
 * Plain status flags for cleaning, service, system error, mains and low battery, plus a MAC
 * address string. Unset flags read false.
 */
namespace RemoteAcceessCommunication
{
    internal class SystemStatusData
    {
        public bool cleanNeeded { get; set; }

        public bool deviceLowBattery { get; set; }

        public string macAddress { get; set; }

        public bool onMains { get; set; }

        public bool serviceNeeded { get; set; }

        public bool systemError { get; set; }

        public bool systemLowBattery { get; set; }
    }
}
