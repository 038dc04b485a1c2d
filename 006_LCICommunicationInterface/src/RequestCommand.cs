namespace LCICommunicationInterface
{
    /// <summary>
    /// A command from Commands.xml with the register and device that carry it.
    /// </summary>
    public class RequestCommand
    {
        public RequestCommand(string name, string type)
        {
            Name = name;
            Type = type;
        }

        public string Name { get; }
        public string Type { get; }
        public uint Register { get; set; }
        public byte Device { get; set; }
    }
}
