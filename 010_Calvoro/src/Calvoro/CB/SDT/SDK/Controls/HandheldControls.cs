/*
 * Root of the XML document, the ControlCollection element, whose controls list holds control
 * elements read as HandheldControl objects.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Calvoro.CB.SDT.SDK.Controls
{
    [Serializable]
    [XmlRoot("ControlCollection")]
    public class HandheldControls
    {
        [XmlArray("controls")]
        [XmlArrayItem("control", typeof(HandheldControl))]
        public List<HandheldControl> Controls { get; set; }
    }
}
