/*
 * XML form of one handset: a name, a type name, a location type and a list of led elements. The
 * point, the size and the visibility flag are kept as typed properties marked XmlIgnore, and
 * XmlSerializer reads and writes them through string proxy attributes. Each proxy getter writes a
 * form that its setter can read back.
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

        /// <summary>
        /// The text "true" in any letter case sets LedsVisible, and any other text leaves it
        /// false.
        /// </summary>
        [XmlAttribute("ledsVisible")]
        public string LedsVisibleString
        {
            get
            {
                // Writes True or False, which the setter reads back because it ignores case.
                return this.LedsVisible.ToString();
            }

            set
            {
                // Reset first, so any other text, null included, leaves false.
                this.LedsVisible = false;
                if (string.Equals(value, "true", StringComparison.OrdinalIgnoreCase))
                {
                    this.LedsVisible = true;
                }
            }
        }

        [XmlIgnore]
        public Point StartPoint { get; set; }

        [XmlIgnore]
        public Size LedDistance { get; set; }

        /// <summary>
        /// The text is x,y, so "10,20" gives Point(10, 20). Text that does not split into exactly
        /// two parts is ignored and the old value stays; parts that are not integers make int.Parse
        /// throw FormatException.
        /// </summary>
        [XmlAttribute("startPoint")]
        public string StartPointString
        {
            get
            {
                return string.Format("{0},{1}", this.StartPoint.X, this.StartPoint.Y);
            }

            set
            {
                string[] tmp = value.Split(',');
                if (tmp.Length == 2)
                {
                    this.StartPoint = new Point(int.Parse(tmp[0]), int.Parse(tmp[1]));
                }
            }
        }

        /// <summary>
        /// Same x,y form and rules as StartPointString, read as width and height, so "15,0" gives
        /// Size(15, 0).
        /// </summary>
        [XmlAttribute("ledDistance")]
        public string LedDistanceString
        {
            get
            {
                return string.Format("{0},{1}", this.LedDistance.Width, this.LedDistance.Height);
            }

            set
            {
                string[] tmp = value.Split(',');
                if (tmp.Length == 2)
                {
                    this.LedDistance = new Size(int.Parse(tmp[0]), int.Parse(tmp[1]));
                }
            }
        }

        [XmlArray("leds")]
        [XmlArrayItem("led", typeof(Led))]
        public List<Led> Leds { get; set; }
    }
}
