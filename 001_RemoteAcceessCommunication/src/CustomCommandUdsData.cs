/*
 * A command string plus its result. ReceiveMessages deserializes CustomCommandData messages into
 * it and hands them to the service.
 */
namespace RemoteAcceessCommunication
{
    internal class CustomCommandUdsData
    {
        public CustomCommandUdsData(string command)
        {
            this.command = command;
        }

        public string command { get; set; }

        public string commandResult { get; set; }
    }
}
