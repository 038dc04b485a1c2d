/*
 * Holds one named parameter whose name and value are both read from and written to XML attributes.
 */
using System;
using System.Xml.Serialization;

namespace Calvoro.CB.SDT.Business;

/// <summary>
/// Represents a Parameter
/// </summary>
[Serializable()]
[System.Xml.Serialization.XmlType(AnonymousType = true)]
public class ConfigurationParameter
{

    [XmlAttribute] public string Name { get; set; }
    [XmlAttribute] public string Value { get; set; }
}
