using System;

namespace Calvoro.CB.SDT.SDK
{
    /// <summary>
    /// User defined request commands
    /// </summary>
    public class RequestCommand
    {
        /// <summary>
        /// Gets or sets the command.
        /// </summary>
        public ushort Command { get; set; }

        /// <summary>
        /// Gets or sets the type.
        /// </summary>
        public string Type { get; set; }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the value 1.
        /// </summary>
        public RequestValueType Arg1 { get; set; }

        /// <summary>
        /// Gets or sets the value 2
        /// </summary>
        public RequestValueType Arg2 { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="RequestCommand"/> class.
        /// </summary>
        /// <param name="cmd">Command byte</param>
        /// <param name="type">Command type</param>
        /// <param name="name">Command name</param>
        /// <param name="arg1">Command 1st argument</param>
        /// <param name="arg2">Command 2nd argument</param>
        public RequestCommand(ushort cmd, string type, string name, RequestValueType arg1, RequestValueType arg2)
        {
            this.Command = cmd;
            this.Type = type;
            this.Name = name;
            this.Arg1 = arg1;
            this.Arg2 = arg2;
        }
    }
}
