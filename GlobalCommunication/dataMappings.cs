/*
 * XmlSerializer model of the register map. Number attributes stay strings, and each *AsUint
 * property parses its string through ParseNumber on every read. A malformed number therefore
 * throws only when that property is used, not when the file is loaded.
 */
using System.Globalization;
using System.Xml.Serialization;

namespace GlobalCommunication
{
    /// <summary>
    /// The register map of a device (Devices/&lt;Device&gt;/&lt;Device&gt;.xml):
    /// &lt;dataMappings&gt;&lt;dataMap protocol="" device="" namespace=""&gt;&lt;param name=""&gt;&lt;index register="" size="" is32Bit=""/&gt;
    /// </summary>
    [XmlRoot("dataMappings")]
    public class dataMappings
    {
        [XmlElement("dataMap")]
        public dataMappingsDataMap[] dataMap { get; set; } = new dataMappingsDataMap[0];

        public static dataMappings LoadFromXmlDocument(string file)
        {
            using (var stream = File.OpenRead(file))
            {
                return (dataMappings)new XmlSerializer(typeof(dataMappings)).Deserialize(stream);
            }
        }

        /// <summary>
        /// Reads "0x1A" as hex and anything else as decimal.
        /// </summary>
        internal static uint ParseNumber(string text)
        {
            // Whitespace is trimmed first and the prefix is case-insensitive: " 0X1A " gives 26
            // and "42" gives 42. A null or malformed text throws.
            text = text.Trim();
            return text.StartsWith("0x", StringComparison.OrdinalIgnoreCase)
                ? uint.Parse(text.Substring(2), NumberStyles.HexNumber)
                : uint.Parse(text);
        }
    }

    public class dataMappingsDataMap
    {
        [XmlAttribute]
        public string protocol { get; set; }

        [XmlAttribute]
        public string device { get; set; }

        /// <summary>
        /// Parsed again on every access; XmlIgnore keeps it out of the XML.
        /// </summary>
        [XmlIgnore]
        public uint deviceAsUint => dataMappings.ParseNumber(device);

        [XmlAttribute]
        public string @namespace { get; set; }

        [XmlElement("param")]
        public dataMappingsDataMapParam[] param { get; set; } = new dataMappingsDataMapParam[0];
    }

    public class dataMappingsDataMapParam
    {
        [XmlAttribute]
        public string name { get; set; }

        [XmlElement("index")]
        public dataMappingsDataMapParamIndex index { get; set; }
    }

    public class dataMappingsDataMapParamIndex
    {
        [XmlAttribute]
        public string register { get; set; }

        /// <summary>
        /// Follows XmlSerializer's &lt;name&gt;Specified pattern; it is true exactly when register
        /// is not null, which registerAsUint needs.
        /// </summary>
        [XmlIgnore]
        public bool registerSpecified => register != null;

        [XmlIgnore]
        public uint registerAsUint => dataMappings.ParseNumber(register);

        [XmlAttribute]
        public string size { get; set; }

        [XmlIgnore]
        public bool sizeSpecified => size != null;

        [XmlIgnore]
        public uint sizeAsUint => dataMappings.ParseNumber(size);

        /// <summary>
        /// XmlSerializer reads this as an XML boolean ("true", "false", "1" or "0"); an absent
        /// attribute leaves it false.
        /// </summary>
        [XmlAttribute]
        public bool is32Bit { get; set; }
    }
}
