/*
 * Loads request command definitions from a Commands.xml file and exposes them as a public static
 * list built once, on first use of the type. The file is looked for next to the executing assembly
 * and up to two folders above it. Each Command element becomes a RequestCommand, and its two
 * argument attributes are mapped to RequestValueType. When no file is found the list is empty,
 * while a cmd value that is not hexadecimal throws while the type is being initialized.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Xml;

namespace Calvoro.CB.SDT.SDK
{
    public static class CommandsHelper
    {
        private const string CommandsXmlFileName = "Commands.xml";

        /// <summary>
        /// Filled by the static initializer on first access to the type; an exception thrown by
        /// Parse surfaces there as a TypeInitializationException.
        /// </summary>
        public static List<RequestCommand> CommandsList = Parse(GetCommandsXmlFileName());

        /// <summary>
        /// A null name returns an empty list, so a missing file gives no commands instead of an
        /// error.
        /// </summary>
        private static List<RequestCommand> Parse(string fileName)
        {
            if (fileName == null)
                return new List<RequestCommand>();

            var commandList = new List<RequestCommand>();
            using (var reader = XmlReader.Create(fileName))
            {
                while (reader.Read())
                {
                    // Only element nodes named "Command" are taken; end tags are skipped, so the
                    // element may be self-closing or written as start and end tags.
                    if (reader.NodeType != XmlNodeType.Element || reader.Name != "Command")
                        continue;

                    ushort cmd;
                    var tmpCmd = reader.GetAttribute("cmd");
                    // The cmd attribute is hexadecimal with an optional prefix: "0x1A" becomes
                    // "1A" and parses to 26.
                    if (tmpCmd.StartsWith("0x"))
                        tmpCmd = tmpCmd.Remove(0, 2);
                    if (!ushort.TryParse(tmpCmd, NumberStyles.HexNumber, null, out cmd))
                    {
                        throw new Exception($"{tmpCmd} command could not be parsed");
                    }
                    var commandTypeString = reader.GetAttribute("type");
                    // Removes "Write " wherever it appears in the name, so "Write Mode" is stored
                    // as "Mode".
                    var name = reader.GetAttribute("name").Replace("Write ", "");
                    var tmpArg1 = reader.GetAttribute("arg1");
                    var tmpArg2 = reader.GetAttribute("arg2");

                    var command = new RequestCommand(cmd, commandTypeString, name, GetRequestValueType(tmpArg1), GetRequestValueType(tmpArg2));

                    commandList.Add(command);
                }
            }

            return commandList;
        }


        /// <summary>
        /// Checks the assembly's folder, then its parent, then its grandparent, and returns the
        /// full file path in the first one that holds the file, or null when none does.
        /// </summary>
        private static string GetCommandsXmlFileName()
        {
            var rootFolder = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            if (!IsFileExist(rootFolder))
            {
                rootFolder = Directory.GetParent(rootFolder).FullName;
                if (!IsFileExist(rootFolder))
                {
                    rootFolder = Directory.GetParent(rootFolder).FullName;
                    if (!IsFileExist(rootFolder))
                        return null;
                }
            }
            return Path.Combine(rootFolder, CommandsXmlFileName);

        }

        private static bool IsFileExist(string path)
        {
            var searchFile = Path.Combine(path, CommandsXmlFileName);
            return File.Exists(searchFile);
        }

        /// <summary>
        /// "value" and "mask" map to their members; "N/A", any other text and a missing attribute
        /// (null) all give NA.
        /// </summary>
        private static RequestValueType GetRequestValueType(string arg)
        {
            switch (arg)
            {
                case "value":
                    return RequestValueType.Value;
                case "mask":
                    return RequestValueType.Mask;
                case "N/A":
                    return RequestValueType.NA;
                default:
                    return RequestValueType.NA;
            }
        }
    }
}
