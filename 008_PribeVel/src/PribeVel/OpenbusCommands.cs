/// This file was generated from an XML file "CalvoroCBCommands.xml"
/// Do not make any modifications to this file - they would be lost in the next generation.

using System;
using System.Xml;

namespace PribeVel
{
    /// \brief This class provides functionality related to reception and transmitting XML commands regarding openbus operations over IB link.
    internal static class OpenbusCommands
    {
        /// \brief This enumerator is returned by parse functions to give status of parsing attempts. Function may return not found (wrong command etc), found with success or found but corrupted.
        public enum ParseResult
        {
            /// \brief NotFound 
            NotFound = 0,                   ///< Not found 
            Found = 1,                      ///< Found with success 
            Corrupted = 2,                  ///< Found but corrupted 
        }

        /// <summary>
        /// Parses an "OB" data reply. Without a frame attribute the result is NotFound, not
        /// Corrupted.
        /// </summary>
        public static ParseResult data_TryParse(string input, out uint frame, out uint id, out uint value)
        { 
            frame = 0;
            id = 0;
            value = 0;
 
            try 
            {
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(input);
                // The TryParse is used to find commands with attribute "resp" and value "data" form the target XML.
                XmlNodeList nodes = doc.GetElementsByTagName("OB");
                if (nodes.Count == 1)
                {
                    if (nodes[0].Attributes["resp"].Value != "data") return ParseResult.NotFound;
                    // if "frame" found, try convert it to corresponding types.
                    if (nodes[0].Attributes["frame"]!=null)
                    {
                        // Only id is optional. A missing id yields 0 through the null-conditional
                        // and Convert.ToUInt32(null). A missing value throws and makes the reply
                        // Corrupted.
                        frame = Convert.ToUInt32(nodes[0].Attributes["frame"].Value);
                        // if "id" found, try convert it to corresponding types.
                        id = Convert.ToUInt32(nodes[0].Attributes["id"]?.Value);
                        // if "value" found, try convert it to corresponding types.
                        value = Convert.ToUInt32(nodes[0].Attributes["value"].Value);
                        return ParseResult.Found;
                    }
                }
                return ParseResult.NotFound;  
            }
            catch (Exception) 
            {
                // Seems to be the expected XML command but corrupted.
                if (input.Contains("OB")) return ParseResult.Corrupted;
                return ParseResult.NotFound;     
            }
            
        }

        private static uint [] CommaStringToArray(string strComma)
        {
            string[] substrings = strComma.Split(',');

            uint[] data = new uint[substrings.Length];

            for (int i = 0; i < substrings.Length; i++) data[i] = uint.Parse(substrings[i]);

            return data;
        }


        /// <summary>
        /// The verb sent is the short form "mon".
        /// </summary>
        public static string monitor(uint frame)
        {
            return string.Format("<{0} cmd=\"{1}\" frame=\"{2}\" />", "OB", "mon", frame);
        }

        public static string set(uint frame, uint value)
        {
            return string.Format("<{0} cmd=\"{1}\" frame=\"{2}\" value=\"{3}\" />", "OB", "set", frame, value);
        }

        public static string stop()
        {
            return string.Format("<{0} cmd=\"{1}\" />", "OB", "stop");
        }

    }
}
