/*
 * One LED of a handset. Its 32-bit on-data value is stored in XML as hex text, and its position is
 * stored as "x,y".
 */
using System.Drawing;
using System.Globalization;
using System.Xml.Serialization;

namespace Calvoro.CB.SDT.SDK.Controls
{
    public class Led
    {
        [XmlIgnore]
        public uint OpenbusLedOnData { get; set; }

        [XmlAttribute("openbusLedOnData")]
        public string LedOnDataString
        {
            get
            {
                // Written as lowercase hex with no prefix, so 255 becomes "ff".
                return OpenbusLedOnData.ToString("x");
            }
            set
            {
                // A leading lowercase "0x" is stripped because AllowHexSpecifier accepts hex
                // digits but not the prefix. For example, "0x1A" parses as 26.
                if (value != null && value.StartsWith("0x"))
                {
                    value = value.Substring(2);
                }

                OpenbusLedOnData = uint.Parse(value, NumberStyles.AllowHexSpecifier);
            }
        }

        [XmlIgnore]
        public Point Location { get; set; }

        [XmlAttribute("location")]
        public string LocationString
        {
            get
            {
                return $"{Location.X},{Location.Y}";
            }
            set
            {
                var values = value.Split(',');
                // As in Handset, text that does not split into two parts keeps the previous
                // location.
                if (values.Length == 2)
                {
                    Location = new Point(int.Parse(values[0]), int.Parse(values[1]));
                }
            }
        }

    }
}
