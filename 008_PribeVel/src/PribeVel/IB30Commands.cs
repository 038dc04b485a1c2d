/// This file was generated from an XML file "CalvoroCBCommands.xml"
/// Do not make any modifications to this file - they would be lost in the next generation.

using System;
using System.Xml;

namespace PribeVel
{
    /// \brief This class provides functionality related to reception and transmitting XML commands regarding operations over IB link.
    internal static class IB30Commands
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
        /// Parses an "IB" version reply. All eight attributes are required, including the spelling
        /// "compability". Any missing one makes the result Corrupted.
        /// </summary>
        public static ParseResult version_TryParse(string input, out uint major, out uint minor, out uint id, out uint compability, out uint fwminor, out uint fwmajor, out uint protmajor, out uint protminor)
        { 
            // Outputs start at zero, but on Corrupted the values converted before the failing
            // attribute remain set.
            major = 0;
            minor = 0;
            id = 0;
            compability = 0;
            fwminor = 0;
            fwmajor = 0;
            protmajor = 0;
            protminor = 0;
 
            try 
            {
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(input);
                // The TryParse is used to find commands with attribute "resp" and value "version" form the target XML.
                XmlNodeList nodes = doc.GetElementsByTagName("IB");
                // Exactly one IB element must be present. Two IB elements, nested or not, give
                // NotFound.
                if (nodes.Count == 1)
                {
                    if (nodes[0].Attributes["resp"].Value != "version") return ParseResult.NotFound;
                    // if "major" found, try convert it to corresponding types.
                    major = Convert.ToUInt32(nodes[0].Attributes["major"].Value);
                    // if "minor" found, try convert it to corresponding types.
                    minor = Convert.ToUInt32(nodes[0].Attributes["minor"].Value);
                    // if "id" found, try convert it to corresponding types.
                    id = Convert.ToUInt32(nodes[0].Attributes["id"].Value);
                    // if "compability" found, try convert it to corresponding types.
                    compability = Convert.ToUInt32(nodes[0].Attributes["compability"].Value);
                    // if "fwminor" found, try convert it to corresponding types.
                    fwminor = Convert.ToUInt32(nodes[0].Attributes["fwminor"].Value);
                    // if "fwmajor" found, try convert it to corresponding types.
                    fwmajor = Convert.ToUInt32(nodes[0].Attributes["fwmajor"].Value);
                    // if "protmajor" found, try convert it to corresponding types.
                    protmajor = Convert.ToUInt32(nodes[0].Attributes["protmajor"].Value);
                    // if "protminor" found, try convert it to corresponding types.
                    protminor = Convert.ToUInt32(nodes[0].Attributes["protminor"].Value);
                    return ParseResult.Found;
                }
                return ParseResult.NotFound;  
            }
            catch (Exception) 
            {
                // Seems to be the expected XML command but corrupted.
                if (input.Contains("IB")) return ParseResult.Corrupted;
                // "IB" is a short substring, so any unparseable input containing those two letters
                // is classed as Corrupted.
                return ParseResult.NotFound;     
            }
            
        }

        public static ParseResult status_TryParse(string input, out uint state, out uint supp40V, out uint supp8V)
        { 
            state = 0;
            supp40V = 0;
            supp8V = 0;
 
            try 
            {
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(input);
                // The TryParse is used to find commands with attribute "resp" and value "status" form the target XML.
                XmlNodeList nodes = doc.GetElementsByTagName("IB");
                if (nodes.Count == 1)
                {
                    if (nodes[0].Attributes["resp"].Value != "status") return ParseResult.NotFound;
                    // if "state" found, try convert it to corresponding types.
                    state = Convert.ToUInt32(nodes[0].Attributes["state"].Value);
                    // if "supp40V" found, try convert it to corresponding types.
                    supp40V = Convert.ToUInt32(nodes[0].Attributes["supp40V"].Value);
                    // supp8V may arrive under either name. "supp8V" is used when both exist, and
                    // "s8V" is the fallback.
                    string supp8VConverter = string.Empty;

                    if (nodes[0].Attributes["supp8V"] != null)
                    {
                        supp8VConverter = nodes[0].Attributes["supp8V"].Value;
                    }
                    else if (nodes[0].Attributes["s8V"] != null)
                    {
                        supp8VConverter = nodes[0].Attributes["s8V"].Value;
                    }

                    // If neither name is present, the empty string makes Convert.ToUInt32 throw,
                    // so the reply becomes Corrupted rather than supp8V = 0.
                    supp8V = Convert.ToUInt32(supp8VConverter);
                    return ParseResult.Found;
                }
                return ParseResult.NotFound;  
            }
            catch (Exception) 
            {
                // Seems to be the expected XML command but corrupted.
                if (input.Contains("IB")) return ParseResult.Corrupted;
                return ParseResult.NotFound;     
            }
            
        }

        /// <summary>
        /// An acknowledgement carries no payload. Only resp="ack" on a single IB element is
        /// checked.
        /// </summary>
        public static ParseResult ack_TryParse(string input)
        { 
 
            try 
            {
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(input);
                // The TryParse is used to find commands with attribute "resp" and value "ack" form the target XML.
                XmlNodeList nodes = doc.GetElementsByTagName("IB");
                if (nodes.Count == 1)
                {
                    if (nodes[0].Attributes["resp"].Value != "ack") return ParseResult.NotFound;
                    return ParseResult.Found;
                }
                return ParseResult.NotFound;  
            }
            catch (Exception) 
            {
                // Seems to be the expected XML command but corrupted.
                if (input.Contains("IB")) return ParseResult.Corrupted;
                return ParseResult.NotFound;     
            }
            
        }

        /// <summary>
        /// Parses a negative acknowledgement. The type attribute is required.
        /// </summary>
        public static ParseResult nack_TryParse(string input, out uint type)
        { 
            type = 0;
 
            try 
            {
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(input);
                // The TryParse is used to find commands with attribute "resp" and value "nack" form the target XML.
                XmlNodeList nodes = doc.GetElementsByTagName("IB");
                if (nodes.Count == 1)
                {
                    if (nodes[0].Attributes["resp"].Value != "nack") return ParseResult.NotFound;
                    // if "type" found, try convert it to corresponding types.
                    type = Convert.ToUInt32(nodes[0].Attributes["type"].Value);
                    return ParseResult.Found;
                }
                return ParseResult.NotFound;  
            }
            catch (Exception) 
            {
                // Seems to be the expected XML command but corrupted.
                if (input.Contains("IB")) return ParseResult.Corrupted;
                return ParseResult.NotFound;     
            }
            
        }

        /// <summary>
        /// Splits a decimal list such as "4,5" into {4, 5}. An empty entry or empty string throws.
        /// </summary>
        private static uint [] CommaStringToArray(string strComma)
        {
            string[] substrings = strComma.Split(',');

            uint[] data = new uint[substrings.Length];

            for (int i = 0; i < substrings.Length; i++) data[i] = uint.Parse(substrings[i]);

            return data;
        }


        /// <summary>
        /// Requests the reply that version_TryParse reads.
        /// </summary>
        public static string version()
        {
            return string.Format("<{0} cmd=\"{1}\" />", "IB", "version");
        }

        /// <summary>
        /// enabled is written as a decimal number. The matching reply is read by status_TryParse.
        /// </summary>
        public static string status(uint enabled)
        {
            return string.Format("<{0} cmd=\"{1}\" enabled=\"{2}\" />", "IB", "status", enabled);
        }

    }
}
