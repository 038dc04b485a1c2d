/// This file was generated from an XML file "CalvoroCBCommands.xml"
/// Do not make any modifications to this file - they would be lost in the next generation.

using System;
using System.Xml;

namespace PribeVel
{
    /// \brief This class provides functionality related to reception and transmitting XML commands regarding Application level IB link.
    internal static class ApplicationCommands
    {
        /// \brief This enumerator is returned by parse functions to give status of parsing attempts. Function may return command not found, found with success or found but corrupted.
        public enum ParseResult
        {
            /// \brief NotFound 
            NotFound = 0,                   ///< Not found 
            Found = 1,                      ///< Found with success 
            Corrupted = 2,                  ///< Found but corrupted 
        }

        /// <summary>
        /// Parses an "App" error reply. A missing or non-numeric type gives Corrupted.
        /// </summary>
        public static ParseResult error_TryParse(string input, out uint type)
        { 
            type = 0;
 
            try 
            {
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(input);
                // The TryParse is used to find commands with attribute "resp" and value "error" form the target XML.
                XmlNodeList nodes = doc.GetElementsByTagName("App");
                if (nodes.Count == 1)
                {
                    if (nodes[0].Attributes["resp"].Value != "error") return ParseResult.NotFound;
                    // if "type" found, try convert it to corresponding types.
                    type = Convert.ToUInt32(nodes[0].Attributes["type"].Value);
                    return ParseResult.Found;
                }
                return ParseResult.NotFound;  
            }
            catch (Exception) 
            {
                // Seems to be the expected XML command but corrupted.
                if (input.Contains("App")) return ParseResult.Corrupted;
                // "App" is matched as a substring, so unparseable text containing "Application" is
                // also Corrupted.
                return ParseResult.NotFound;     
            }
            
        }

        /// <summary>
        /// Splits a decimal list such as "1,2" into {1, 2}. An empty entry throws.
        /// </summary>
        private static uint [] CommaStringToArray(string strComma)
        {
            string[] substrings = strComma.Split(',');

            uint[] data = new uint[substrings.Length];

            for (int i = 0; i < substrings.Length; i++) data[i] = uint.Parse(substrings[i]);

            return data;
        }

    }
}
