/*
 * Describes one handset in XML: its name, type name, location type and list of LEDs. XmlSerializer
 * cannot handle some of its values as attributes directly: a flag with lenient parsing, a Point
 * and a Size. Each of these is kept in an ignored property. A string shadow property formats it
 * when writing and parses it when reading, using "x,y" or "width,height" for the pair values.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Xml.Serialization;

namespace Calvoro.CB.SDT.SDK.Controls
{
    public class Handset
    {
        [XmlAttribute("name")]
        public string Name { get; set; }

        [XmlAttribute("typeName")]
        public string TypeName { get; set; }

        [XmlAttribute("locationType")]
        public LocationType LocationType { get; set; }

        [XmlIgnore]
        public bool LedsVisible { get; set; }

        [XmlAttribute("ledsVisible")]
        public string LedsVisibleString
        {
            get
            {
                // Writes "True" or "False", which the setter below reads back.
                return LedsVisible.ToString();
            }
            set
            {
                // Any text other than a case-insensitive "true" leaves the flag false, including
                // null, "yes" and "1".
                LedsVisible = false;
                if (string.Equals(value, "true", StringComparison.OrdinalIgnoreCase))
                {
                    LedsVisible = true;
                }
            }
        }


        [XmlIgnore]
        public Point StartPoint { get; set; }

        [XmlIgnore]
        public Size LedDistance { get; set; }

        [XmlAttribute("startPoint")]
        public string StartPointString
        {
            get
            {
                return $"{StartPoint.X},{StartPoint.Y}";
            }
            set
            {
                var values = value.Split(',');
                // Text that does not split into exactly two parts, such as "5" or "1,2,3", keeps
                // the previous point. A part that is not a number makes int.Parse throw.
                if (values.Length == 2)
                {
                    StartPoint = new Point(int.Parse(values[0]), int.Parse(values[1]));
                }
            }
        }

        [XmlAttribute("ledDistance")]
        public string LedDistanceString
        {
            get
            {
                return $"{LedDistance.Width},{LedDistance.Height}";
            }
            set
            {
                var values = value.Split(',');
                // Same rule as the start point: "12,8" gives a Size 12 wide and 8 high, and any
                // other part count is ignored.
                if (values.Length == 2)
                {
                    LedDistance = new Size(int.Parse(values[0]), int.Parse(values[1]));
                }
            }
        }

        [XmlArray("leds")]
        [XmlArrayItem("led", typeof(Led))]
        public List<Led> Leds { get; set; }
    }
}
