/*
 * Root of the control XML document. It holds every control as "control" elements inside a wrapped
 * "controls" list.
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
