/*
 * Holds a single settable flag, isIntegralAssistConnected, given when the object is built.
 */
namespace RemoteAcceessCommunication
{
    internal class AccessoriesStatus
    {
        public AccessoriesStatus(bool isIntegralAssistConnected)
        {
            this.isIntegralAssistConnected = isIntegralAssistConnected;
        }

        public bool isIntegralAssistConnected { get; set; }
    }
}
