/*
 * Describes one control in XML: its name and frame are stored as attributes, and its handsets and
 * types are stored as wrapped element lists.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Calvoro.CB.SDT.SDK.Controls
{
    [Serializable]
    public class HandheldControl
    {
        [XmlAttribute("name")]
        public string Name { get; set; }
        [XmlAttribute("frame")]
        public string Frame { get; set; }

        [XmlArray("handsets")]
        [XmlArrayItem("handset", typeof(Handset))]
        public List<Handset> Handsets { get; set; }

        [XmlArray("types")]
        [XmlArrayItem("type", typeof(HandheldControlType))]
        public List<HandheldControlType> Types { get; set; }

    }
}
