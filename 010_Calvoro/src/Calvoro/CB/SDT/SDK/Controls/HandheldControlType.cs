/*
 * XML form of one handheld type, with its name, a picture file name and a user flag, all stored as
 * attributes.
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
