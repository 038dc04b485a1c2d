/*
 * One selectable control type, read from XML attributes: a name, a picture file name and a user
 * flag.
 */
using System.Xml.Serialization;

namespace Calvoro.CB.SDT.SDK.Controls
{
    public class HandheldControlType
    {
        [XmlAttribute("name")]
        public string Name { get; set; }

        [XmlAttribute("picture")]
        public string PictureFile { get; set; }

        [XmlAttribute("user")]
        public bool UserType { get; set; }

    }


}
