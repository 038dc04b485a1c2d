/*
 * Carries only a command string. Unlike CustomCommandUdsData, it has no result field.
 */
namespace RemoteAcceessCommunication
{
    internal class WriteCustomCommandUdsData
    {
        public WriteCustomCommandUdsData(string command)
        {
            this.command = command;
        }

        public string command { get; set; }
    }
}
