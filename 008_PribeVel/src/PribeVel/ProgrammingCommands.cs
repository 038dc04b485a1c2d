/// This file was generated from an XML file "CalvoroCBCommands.xml"
/// Do not make any modifications to this file - they would be lost in the next generation.

using System;
using System.Xml;

namespace PribeVel
{
    /// \brief This class provides functionality related to reception and transmitting XML commands regarding programming over IB link.
    internal static class ProgrammingCommands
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
        /// Parses a "Prog" reply whose resp is "data". There must be exactly one Prog element
        /// anywhere in the document. Zero or several give NotFound.
        /// </summary>
        public static ParseResult data_TryParse(string input, out uint crc, out uint cnt, out uint length)
        { 
            // Outputs start at zero. On Corrupted, any attribute converted before the failure
            // keeps its value, so read the outputs only on Found.
            crc = 0;
            cnt = 0;
            length = 0;
 
            try 
            {
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(input);
                // The TryParse is used to find commands with attribute "resp" and value "data" form the target XML.
                XmlNodeList nodes = doc.GetElementsByTagName("Prog");
                if (nodes.Count == 1)
                {
                    // A missing resp attribute throws here and is caught, so it reports Corrupted
                    // rather than NotFound.
                    if (nodes[0].Attributes["resp"].Value != "data") return ParseResult.NotFound;
                    // if "crc" found, try convert it to corresponding types.
                    crc = Convert.ToUInt32(nodes[0].Attributes["crc"].Value);
                    // if "cnt" found, try convert it to corresponding types.
                    cnt = Convert.ToUInt32(nodes[0].Attributes["cnt"].Value);
                    // if "length" found, try convert it to corresponding types.
                    length = Convert.ToUInt32(nodes[0].Attributes["length"].Value);
                    // Found is reached only after all three attributes convert. A missing
                    // attribute, non-numeric text, or a number outside 0..4294967295 throws and is
                    // caught.
                    return ParseResult.Found;
                }
                return ParseResult.NotFound;  
            }
            catch (Exception) 
            {
                // Seems to be the expected XML command but corrupted.
                if (input.Contains("Prog")) return ParseResult.Corrupted;
                // The check above is a plain substring test. Any unparseable text containing
                // "Prog", such as a truncated "<Prog", counts as Corrupted, and everything else
                // counts as NotFound.
                return ParseResult.NotFound;     
            }
            
        }

        /// <summary>
        /// Parses a "crcFail" reply. Both act and calc are required, with the same all-or-throw
        /// conversion as data_TryParse.
        /// </summary>
        public static ParseResult crcFail_TryParse(string input, out uint act, out uint calc)
        { 
            act = 0;
            calc = 0;
 
            try 
            {
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(input);
                // The TryParse is used to find commands with attribute "resp" and value "crcFail" form the target XML.
                XmlNodeList nodes = doc.GetElementsByTagName("Prog");
                if (nodes.Count == 1)
                {
                    if (nodes[0].Attributes["resp"].Value != "crcFail") return ParseResult.NotFound;
                    // if "act" found, try convert it to corresponding types.
                    act = Convert.ToUInt32(nodes[0].Attributes["act"].Value);
                    // if "calc" found, try convert it to corresponding types.
                    calc = Convert.ToUInt32(nodes[0].Attributes["calc"].Value);
                    return ParseResult.Found;
                }
                return ParseResult.NotFound;  
            }
            catch (Exception) 
            {
                // Seems to be the expected XML command but corrupted.
                if (input.Contains("Prog")) return ParseResult.Corrupted;
                return ParseResult.NotFound;     
            }
            
        }

        /// <summary>
        /// Parses a "status" reply. Both processor and response must be present and numeric.
        /// </summary>
        public static ParseResult status_TryParse(string input, out uint processor, out uint response)
        { 
            processor = 0;
            response = 0;
 
            try 
            {
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(input);
                // The TryParse is used to find commands with attribute "resp" and value "status" form the target XML.
                XmlNodeList nodes = doc.GetElementsByTagName("Prog");
                if (nodes.Count == 1)
                {
                    if (nodes[0].Attributes["resp"].Value != "status") return ParseResult.NotFound;
                    // if "processor" found, try convert it to corresponding types.
                    processor = Convert.ToUInt32(nodes[0].Attributes["processor"].Value);
                    // if "response" found, try convert it to corresponding types.
                    response = Convert.ToUInt32(nodes[0].Attributes["response"].Value);
                    return ParseResult.Found;
                }
                return ParseResult.NotFound;  
            }
            catch (Exception) 
            {
                // Seems to be the expected XML command but corrupted.
                if (input.Contains("Prog")) return ParseResult.Corrupted;
                return ParseResult.NotFound;     
            }
            
        }

        /// <summary>
        /// Parses a reply whose resp is "req". Only length is read.
        /// </summary>
        public static ParseResult dataRequest_TryParse(string input, out uint length)
        { 
            length = 0;
 
            try 
            {
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(input);
                // The TryParse is used to find commands with attribute "resp" and value "req" form the target XML.
                XmlNodeList nodes = doc.GetElementsByTagName("Prog");
                if (nodes.Count == 1)
                {
                    if (nodes[0].Attributes["resp"].Value != "req") return ParseResult.NotFound;
                    // if "length" found, try convert it to corresponding types.
                    length = Convert.ToUInt32(nodes[0].Attributes["length"].Value);
                    return ParseResult.Found;
                }
                return ParseResult.NotFound;  
            }
            catch (Exception) 
            {
                // Seems to be the expected XML command but corrupted.
                if (input.Contains("Prog")) return ParseResult.Corrupted;
                return ParseResult.NotFound;     
            }
            
        }

        /// <summary>
        /// Splits a decimal list such as "1,2,3" into {1, 2, 3}. An empty entry, as in "1,,3" or an
        /// empty string, makes uint.Parse throw.
        /// </summary>
        private static uint [] CommaStringToArray(string strComma)
        {
            string[] substrings = strComma.Split(',');

            uint[] data = new uint[substrings.Length];

            for (int i = 0; i < substrings.Length; i++) data[i] = uint.Parse(substrings[i]);

            return data;
        }


        /// <summary>
        /// Outgoing messages carry the verb in "cmd", while the TryParse methods match on "resp"
        /// only, so these strings are not recognised by them. Values are written as plain decimal
        /// numbers.
        /// </summary>
        public static string start(uint processor, uint offset, uint length)
        {
            return string.Format("<{0} cmd=\"{1}\" processor=\"{2}\" offset=\"{3}\" length=\"{4}\" />", "Prog", "start", processor, offset, length);
        }

        public static string test(uint processor, uint offset, uint length)
        {
            return string.Format("<{0} cmd=\"{1}\" processor=\"{2}\" offset=\"{3}\" length=\"{4}\" />", "Prog", "test", processor, offset, length);
        }

        public static string load(uint length)
        {
            return string.Format("<{0} cmd=\"{1}\" length=\"{2}\" />", "Prog", "load", length);
        }

        /// <summary>
        /// Builds a "bin" header whose crc, cnt and length use the same attribute names that
        /// data_TryParse reads back.
        /// </summary>
        public static string binaryData(uint crc, uint cnt, uint length)
        {
            return string.Format("<{0} cmd=\"{1}\" crc=\"{2}\" cnt=\"{3}\" length=\"{4}\" />", "Prog", "bin", crc, cnt, length);
        }

        public static string flashtest(uint length)
        {
            return string.Format("<{0} cmd=\"{1}\" length=\"{2}\" />", "Prog", "flashtest", length);
        }

        public static string read(uint processor, uint offset, uint length)
        {
            return string.Format("<{0} cmd=\"{1}\" processor=\"{2}\" offset=\"{3}\" length=\"{4}\" />", "Prog", "read", processor, offset, length);
        }

    }
}
