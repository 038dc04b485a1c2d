/*
 * XML form of one LED: a 32-bit on-pattern and a location, each stored as a string attribute that
 * a proxy property turns into the typed value and back.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Xml.Serialization;

namespace Calvoro.CB.SDT.SDK.Controls
{
    public class Led
    {
        [XmlIgnore]
        public UInt32 OpenbusLedOnData { get; set; }

        [XmlAttribute("openbusLedOnData")]
        public string LedOnDataString
        {
            get
            {
                // Writes lowercase hex with no prefix, so 31 becomes 1f.
                return this.OpenbusLedOnData.ToString("x");
            }

            set
            {
                // Only a lowercase 0x prefix is removed before parsing, because AllowHexSpecifier
                // takes bare hex digits only; "0x1F" and "1F" both give 31.
                if (value != null && value.StartsWith("0x"))
                {
                    value = value.Substring(2);
                }

                this.OpenbusLedOnData = uint.Parse(value, NumberStyles.AllowHexSpecifier);
            }
        }

        [XmlIgnore]
        public Point Location { get; set; }

        [XmlAttribute("location")]
        public string LocationString
        {
            get
            {
                return string.Format("{0},{1}", this.Location.X, this.Location.Y);
            }

            set
            {
                string[] tmp = value.Split(',');
                if (tmp.Length == 2)
                {
                    this.Location = new Point(int.Parse(tmp[0]), int.Parse(tmp[1]));
                }
            }
        }
    }
}
