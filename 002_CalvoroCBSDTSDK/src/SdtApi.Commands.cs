/*
 * Builds a static list of command definitions from a Commands.xml file the first time
 * CommandsHelper is used. GetCommandsXmlFileName looks for the file beside the executing assembly,
 * then one and two directories up, and returns null when none of the three holds it. Parse then
 * turns each Command element into a RequestCommand with a hex-parsed code, a name and two argument
 * kinds. A null path yields an empty list instead of an error.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Windows.Forms;
using Calvoro.CB.SDT.SDK.Logging;

namespace Calvoro.CB.SDT.SDK
{
    /// <summary>
    /// Commands sent to Control box
    /// </summary>
    public class RequestCommand
    {
        public ushort Command { get; set; }
        public string Type { get; set; }
        public string Name { get; set; }
        public RequestValueType Arg1 { get; set; }
        public RequestValueType Arg2 { get; set; }

        public RequestCommand(ushort cmd, string type, string name, RequestValueType arg1, RequestValueType arg2)
        {
            Command = cmd;
            Type = type;
            Name = name;
            Arg1 = arg1;
            Arg2 = arg2;
        }
    }

    /// <summary>
    /// Extract commands from Commands.xml file
    /// </summary>
    public static class CommandsHelper
    {
        /// <summary>
        /// Runs once, during type initialization; an exception thrown by Parse (for example, an
        /// unparsable cmd) surfaces to the first caller as a TypeInitializationException.
        /// </summary>
        public static List<RequestCommand> CommandsList = Parse(GetCommandsXmlFileName());

        //Name of the file that contains all known commands
        private const string CommandsXmlFileName = "Commands.xml";

        private static List<RequestCommand> Parse(string fileName)
        {
            if (fileName is null) return new List<RequestCommand>();

            List<RequestCommand> commands = new List<RequestCommand>();

            using (XmlReader reader = XmlReader.Create(fileName))
            {
                while (reader.Read())
                {
                    // Only Command start elements count; end tags are skipped since
                    // GetAttribute returns null there.
                    if (reader.NodeType != XmlNodeType.Element || reader.Name != "Command")
                        continue;

                    ushort cmd;
                    string sCmd = reader.GetAttribute("cmd");
                    // The HexNumber style does not accept a "0x" prefix, so it is removed first:
                    // "0x1A" becomes "1A", which parses to 26.
                    if (sCmd.StartsWith("0x"))
                        sCmd = sCmd.Remove(0, 2);
                    // Values above FFFF or with non-hex characters fail here and stop the whole
                    // load.
                    if (!ushort.TryParse(sCmd, System.Globalization.NumberStyles.HexNumber, null, out cmd))
                    {
                        throw new Exception(string.Format("{0} command could not be parsed", sCmd));
                    }
                    string type = reader.GetAttribute("type");
                    // Every occurrence of "Write " is removed, so "Write Speed" is stored as
                    // "Speed".
                    string name = reader.GetAttribute("name").Replace("Write ", "");
                    string sArg1 = reader.GetAttribute("arg1");
                    string sArg2 = reader.GetAttribute("arg2");

                    RequestCommand com = new RequestCommand(cmd, type, name, GetRequestValueType(sArg1), GetRequestValueType(sArg2));
                    commands.Add(com);
                }
            }

            return commands;
        }

        /// <summary>
        /// Returns the full path of the first directory in the search order that holds the file, or
        /// null.
        /// </summary>
        private static string GetCommandsXmlFileName()
        {
            string commandsXmlFileLocation = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);

            // Three locations are tried in order: the assembly directory, its parent and its
            // grandparent.
            if (!IsFileExist(commandsXmlFileLocation))
            {
                //Try 1 level up from current directory
                commandsXmlFileLocation = System.IO.Directory.GetParent(commandsXmlFileLocation).FullName;
                if (!IsFileExist(commandsXmlFileLocation))
                {
                    //Try 2 levels up from current directory
                    commandsXmlFileLocation = System.IO.Directory.GetParent(commandsXmlFileLocation).FullName;
                    if (!IsFileExist(commandsXmlFileLocation))
                    {
                        return null;
                    }
                }
            }
            
            return System.IO.Path.Combine(commandsXmlFileLocation, CommandsXmlFileName);
        }

        private static bool IsFileExist(string path)
        {
            return System.IO.File.Exists(System.IO.Path.Combine(path, CommandsXmlFileName));
        }

        private static RequestValueType GetRequestValueType(string arg)
        {
            // Matching is case-sensitive; an absent attribute (null) or any unknown text maps to
            // NA, just as "N/A" does.
            switch (arg)
            {
                case "value": return RequestValueType.Value;
                case "mask": return RequestValueType.Mask;
                case "N/A": return RequestValueType.NA;
                default: return RequestValueType.NA;
            }
        }
    }
}
