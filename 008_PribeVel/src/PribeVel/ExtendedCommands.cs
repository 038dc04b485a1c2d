/// This file was generated from an XML file "CalvoroCBCommands.xml"
/// Do not make any modifications to this file - they would be lost in the next generation.

using System;
using System.Xml;

namespace PribeVel
{
    /// \brief This class provides functionality related to reception and transmitting XML commands regarding IB extended operations.
    internal static class ExtendedCommands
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
        /// Parses an "Ext" reply with resp "data" carrying device, reg and value. All Ext replies
        /// share the element name and differ only in resp.
        /// </summary>
        public static ParseResult data_TryParse(string input, out uint device, out uint reg, out uint value)
        { 
            // On Corrupted, device or reg may already hold converted values, so use them only on
            // Found.
            device = 0;
            reg = 0;
            value = 0;
 
            try 
            {
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(input);
                // The TryParse is used to find commands with attribute "resp" and value "data" form the target XML.
                XmlNodeList nodes = doc.GetElementsByTagName("Ext");
                // If the document holds zero or more than one Ext element, the result is NotFound
                // even when one of them would match.
                if (nodes.Count == 1)
                {
                    // A different resp returns NotFound before any conversion, so the same input
                    // can be offered to each Ext parser in turn. Only the one whose resp matches
                    // converts attributes.
                    if (nodes[0].Attributes["resp"].Value != "data") return ParseResult.NotFound;
                    // if "device" found, try convert it to corresponding types.
                    device = Convert.ToUInt32(nodes[0].Attributes["device"].Value);
                    // if "reg" found, try convert it to corresponding types.
                    reg = Convert.ToUInt32(nodes[0].Attributes["reg"].Value);
                    // if "value" found, try convert it to corresponding types.
                    value = Convert.ToUInt32(nodes[0].Attributes["value"].Value);
                    return ParseResult.Found;
                }
                return ParseResult.NotFound;  
            }
            catch (Exception) 
            {
                // Seems to be the expected XML command but corrupted.
                if (input.Contains("Ext")) return ParseResult.Corrupted;
                // "Ext" is matched as a substring, so unparseable text containing words such as
                // "Extra" also yields Corrupted.
                return ParseResult.NotFound;     
            }
            
        }

        /// <summary>
        /// Parses an "override" reply. device, reg and value are all required, as for data.
        /// </summary>
        public static ParseResult override_TryParse(string input, out uint device, out uint reg, out uint value)
        { 
            device = 0;
            reg = 0;
            value = 0;
 
            try 
            {
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(input);
                // The TryParse is used to find commands with attribute "resp" and value "override" form the target XML.
                XmlNodeList nodes = doc.GetElementsByTagName("Ext");
                if (nodes.Count == 1)
                {
                    if (nodes[0].Attributes["resp"].Value != "override") return ParseResult.NotFound;
                    // if "device" found, try convert it to corresponding types.
                    device = Convert.ToUInt32(nodes[0].Attributes["device"].Value);
                    // if "reg" found, try convert it to corresponding types.
                    reg = Convert.ToUInt32(nodes[0].Attributes["reg"].Value);
                    // if "value" found, try convert it to corresponding types.
                    value = Convert.ToUInt32(nodes[0].Attributes["value"].Value);
                    return ParseResult.Found;
                }
                return ParseResult.NotFound;  
            }
            catch (Exception) 
            {
                // Seems to be the expected XML command but corrupted.
                if (input.Contains("Ext")) return ParseResult.Corrupted;
                return ParseResult.NotFound;     
            }
            
        }

        /// <summary>
        /// Parses an "alarm" reply. The payload is device, code and control, not a register.
        /// </summary>
        public static ParseResult alarm_TryParse(string input, out uint device, out uint code, out uint control)
        { 
            device = 0;
            code = 0;
            control = 0;
 
            try 
            {
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(input);
                // The TryParse is used to find commands with attribute "resp" and value "alarm" form the target XML.
                XmlNodeList nodes = doc.GetElementsByTagName("Ext");
                if (nodes.Count == 1)
                {
                    if (nodes[0].Attributes["resp"].Value != "alarm") return ParseResult.NotFound;
                    // if "device" found, try convert it to corresponding types.
                    device = Convert.ToUInt32(nodes[0].Attributes["device"].Value);
                    // if "code" found, try convert it to corresponding types.
                    code = Convert.ToUInt32(nodes[0].Attributes["code"].Value);
                    // if "control" found, try convert it to corresponding types.
                    control = Convert.ToUInt32(nodes[0].Attributes["control"].Value);
                    return ParseResult.Found;
                }
                return ParseResult.NotFound;  
            }
            catch (Exception) 
            {
                // Seems to be the expected XML command but corrupted.
                if (input.Contains("Ext")) return ParseResult.Corrupted;
                return ParseResult.NotFound;     
            }
            
        }

        /// <summary>
        /// The resp value matched is the short form "alarmClr". The attributes match
        /// alarm_TryParse.
        /// </summary>
        public static ParseResult alarmClear_TryParse(string input, out uint device, out uint code, out uint control)
        { 
            device = 0;
            code = 0;
            control = 0;
 
            try 
            {
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(input);
                // The TryParse is used to find commands with attribute "resp" and value "alarmClr" form the target XML.
                XmlNodeList nodes = doc.GetElementsByTagName("Ext");
                if (nodes.Count == 1)
                {
                    if (nodes[0].Attributes["resp"].Value != "alarmClr") return ParseResult.NotFound;
                    // if "device" found, try convert it to corresponding types.
                    device = Convert.ToUInt32(nodes[0].Attributes["device"].Value);
                    // if "code" found, try convert it to corresponding types.
                    code = Convert.ToUInt32(nodes[0].Attributes["code"].Value);
                    // if "control" found, try convert it to corresponding types.
                    control = Convert.ToUInt32(nodes[0].Attributes["control"].Value);
                    return ParseResult.Found;
                }
                return ParseResult.NotFound;  
            }
            catch (Exception) 
            {
                // Seems to be the expected XML command but corrupted.
                if (input.Contains("Ext")) return ParseResult.Corrupted;
                return ParseResult.NotFound;     
            }
            
        }

        /// <summary>
        /// Parses an "error" reply. Only device and reg are read, and no value attribute is
        /// expected.
        /// </summary>
        public static ParseResult error_TryParse(string input, out uint device, out uint reg)
        { 
            device = 0;
            reg = 0;
 
            try 
            {
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(input);
                // The TryParse is used to find commands with attribute "resp" and value "error" form the target XML.
                XmlNodeList nodes = doc.GetElementsByTagName("Ext");
                if (nodes.Count == 1)
                {
                    if (nodes[0].Attributes["resp"].Value != "error") return ParseResult.NotFound;
                    // if "device" found, try convert it to corresponding types.
                    device = Convert.ToUInt32(nodes[0].Attributes["device"].Value);
                    // if "reg" found, try convert it to corresponding types.
                    reg = Convert.ToUInt32(nodes[0].Attributes["reg"].Value);
                    return ParseResult.Found;
                }
                return ParseResult.NotFound;  
            }
            catch (Exception) 
            {
                // Seems to be the expected XML command but corrupted.
                if (input.Contains("Ext")) return ParseResult.Corrupted;
                return ParseResult.NotFound;     
            }
            
        }

        /// <summary>
        /// Parses a "written" reply carrying the device, register and value.
        /// </summary>
        public static ParseResult written_TryParse(string input, out uint device, out uint reg, out uint value)
        { 
            device = 0;
            reg = 0;
            value = 0;
 
            try 
            {
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(input);
                // The TryParse is used to find commands with attribute "resp" and value "written" form the target XML.
                XmlNodeList nodes = doc.GetElementsByTagName("Ext");
                if (nodes.Count == 1)
                {
                    if (nodes[0].Attributes["resp"].Value != "written") return ParseResult.NotFound;
                    // if "device" found, try convert it to corresponding types.
                    device = Convert.ToUInt32(nodes[0].Attributes["device"].Value);
                    // if "reg" found, try convert it to corresponding types.
                    reg = Convert.ToUInt32(nodes[0].Attributes["reg"].Value);
                    // if "value" found, try convert it to corresponding types.
                    value = Convert.ToUInt32(nodes[0].Attributes["value"].Value);
                    return ParseResult.Found;
                }
                return ParseResult.NotFound;  
            }
            catch (Exception) 
            {
                // Seems to be the expected XML command but corrupted.
                if (input.Contains("Ext")) return ParseResult.Corrupted;
                return ParseResult.NotFound;     
            }
            
        }

        /// <summary>
        /// Splits a decimal list such as "7,8" into {7, 8}. An empty entry throws FormatException.
        /// </summary>
        private static uint [] CommaStringToArray(string strComma)
        {
            string[] substrings = strComma.Split(',');

            uint[] data = new uint[substrings.Length];

            for (int i = 0; i < substrings.Length; i++) data[i] = uint.Parse(substrings[i]);

            return data;
        }


        /// <summary>
        /// Builds a register read request. Both numbers are written in decimal.
        /// </summary>
        public static string get(uint device, uint reg)
        {
            return string.Format("<{0} cmd=\"{1}\" device=\"{2}\" reg=\"{3}\" />", "Ext", "get", device, reg);
        }

        /// <summary>
        /// Builds a register write request with the same attribute names the replies use.
        /// </summary>
        public static string set(uint device, uint reg, uint value)
        {
            return string.Format("<{0} cmd=\"{1}\" device=\"{2}\" reg=\"{3}\" value=\"{4}\" />", "Ext", "set", device, reg, value);
        }

        /// <summary>
        /// stop carries no attributes beyond cmd.
        /// </summary>
        public static string stop()
        {
            return string.Format("<{0} cmd=\"{1}\" />", "Ext", "stop");
        }

    }
}
