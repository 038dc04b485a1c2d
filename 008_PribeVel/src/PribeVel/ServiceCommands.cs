/// This file was generated from an XML file "CalvoroCBCommands.xml"
/// Do not make any modifications to this file - they would be lost in the next generation.

using System;
using System.Xml;

namespace PribeVel
{
    /// \brief This class provides functionality related to reception and transmitting XML commands regarding servicing over IB link.
    internal static class ServiceCommands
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
        /// Parses a "Ser" reply with resp "cleared". file, offset and range are all required.
        /// </summary>
        public static ParseResult cleared_TryParse(string input, out uint file, out uint offset, out uint range)
        { 
            file = 0;
            offset = 0;
            range = 0;
 
            try 
            {
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(input);
                // The TryParse is used to find commands with attribute "resp" and value "cleared" form the target XML.
                XmlNodeList nodes = doc.GetElementsByTagName("Ser");
                if (nodes.Count == 1)
                {
                    if (nodes[0].Attributes["resp"].Value != "cleared") return ParseResult.NotFound;
                    // if "file" found, try convert it to corresponding types.
                    file = Convert.ToUInt32(nodes[0].Attributes["file"].Value);
                    // if "offset" found, try convert it to corresponding types.
                    offset = Convert.ToUInt32(nodes[0].Attributes["offset"].Value);
                    // if "range" found, try convert it to corresponding types.
                    range = Convert.ToUInt32(nodes[0].Attributes["range"].Value);
                    return ParseResult.Found;
                }
                return ParseResult.NotFound;  
            }
            catch (Exception) 
            {
                // Seems to be the expected XML command but corrupted.
                if (input.Contains("Ser")) return ParseResult.Corrupted;
                return ParseResult.NotFound;     
            }
            
        }

        /// <summary>
        /// Parses a "Ser" error reply. code is required alongside file, offset and range.
        /// </summary>
        public static ParseResult error_TryParse(string input, out uint code, out uint file, out uint offset, out uint range)
        { 
            code = 0;
            file = 0;
            offset = 0;
            range = 0;
 
            try 
            {
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(input);
                // The TryParse is used to find commands with attribute "resp" and value "error" form the target XML.
                XmlNodeList nodes = doc.GetElementsByTagName("Ser");
                if (nodes.Count == 1)
                {
                    if (nodes[0].Attributes["resp"].Value != "error") return ParseResult.NotFound;
                    // if "code" found, try convert it to corresponding types.
                    code = Convert.ToUInt32(nodes[0].Attributes["code"].Value);
                    // if "file" found, try convert it to corresponding types.
                    file = Convert.ToUInt32(nodes[0].Attributes["file"].Value);
                    // if "offset" found, try convert it to corresponding types.
                    offset = Convert.ToUInt32(nodes[0].Attributes["offset"].Value);
                    // if "range" found, try convert it to corresponding types.
                    range = Convert.ToUInt32(nodes[0].Attributes["range"].Value);
                    return ParseResult.Found;
                }
                return ParseResult.NotFound;  
            }
            catch (Exception) 
            {
                // Seems to be the expected XML command but corrupted.
                if (input.Contains("Ser")) return ParseResult.Corrupted;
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
        /// The payload is the element's text as a comma-separated decimal list. For example,
        /// &lt;Ser resp="data" file="1" offset="0" range="3"&gt;5,6,7&lt;/Ser&gt; gives data = {5,
        /// 6, 7}. The number of values is not compared with range.
        /// </summary>
        public static ParseResult data_TryParse(string input, out uint file, out uint offset, out uint range, out uint[] data)
        {
            file = 0;
            offset = 0;
            range = 0;
            // data is set only at the last step. On Corrupted it stays null even when file, offset
            // and range were already converted.
            data = null;
 
            try 
            {
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(input);
                // The TryParse is used to find commands with attribute "resp" and value "data" form the target XML.
                XmlNodeList nodes = doc.GetElementsByTagName("Ser");
                if (nodes.Count == 1)
                {
                    if (nodes[0].Attributes["resp"].Value != "data") return ParseResult.NotFound;
                    // if "file" found, try convert it to corresponding types.
                    file = Convert.ToUInt32(nodes[0].Attributes["file"].Value);
                    // if "offset" found, try convert it to corresponding types.
                    offset = Convert.ToUInt32(nodes[0].Attributes["offset"].Value);
                    // if "range" found, try convert it to corresponding types.
                    range = Convert.ToUInt32(nodes[0].Attributes["range"].Value);
                    // if "data" found, try convert it to corresponding types.
                    data = CommaStringToArray(nodes[0].InnerText);
                    // An element with no text splits into a single empty entry, which makes
                    // uint.Parse throw, so a data reply without values is Corrupted.
                    return ParseResult.Found;
                }
                return ParseResult.NotFound;  
            }
            catch (Exception) 
            {
                // Seems to be the expected XML command but corrupted.
                if (input.Contains("Ser")) return ParseResult.Corrupted;
                // Any unparseable input containing "Ser" counts as Corrupted.
                return ParseResult.NotFound;     
            }
            
        }

        /// <summary>
        /// get and clear share the same attribute layout and differ only in cmd.
        /// </summary>
        public static string get(uint file, uint offset, uint range)
        {
            return string.Format("<{0} cmd=\"{1}\" file=\"{2}\" offset=\"{3}\" range=\"{4}\" />", "Ser", "get", file, offset, range);
        }

        public static string clear(uint file, uint offset, uint range)
        {
            return string.Format("<{0} cmd=\"{1}\" file=\"{2}\" offset=\"{3}\" range=\"{4}\" />", "Ser", "clear", file, offset, range);
        }

        /// <summary>
        /// stop carries no attributes beyond cmd.
        /// </summary>
        public static string stop()
        {
            return string.Format("<{0} cmd=\"{1}\" />", "Ser", "stop");
        }

    }
}
