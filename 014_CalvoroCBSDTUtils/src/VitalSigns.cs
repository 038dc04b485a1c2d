/*
 * XmlSerializer classes for a vital-signs file: a VitalSigns root with a Protocol attribute and
 * VitalSign elements placed directly under it. Each VitalSign has a Caption attribute and a Params
 * wrapper of Param elements, each naming one item by Name. LoadFromXmlDocument builds this tree
 * through XmlHelper with the VitalSigns resource.
 */
using System.Xml.Serialization;
using System.Xml.Schema;

namespace Calvoro.CB.SDT.Utils
{
    [System.Serializable]
    [XmlRoot(Namespace = "", IsNullable = false)]
    [XmlType(AnonymousType = true)]
    public class VitalSigns
    {
        public static VitalSigns LoadFromXmlDocument(string filename)
        {
            return XmlHelper.ValidateAndLoadFromXmlDocument<VitalSigns>(filename, Properties.Resources.VitalSigns);
        }

        /// <remarks/>
        [XmlElement("VitalSign", Form = XmlSchemaForm.Unqualified)]
        public VitalSignsVitalSign[] VitalSign { get; set; }

        /// <remarks/>
        [XmlAttribute]
        public string Protocol { get; set; }

    }

    /// <remarks/>
    [System.Serializable]
    [XmlType(AnonymousType = true)]
    public class VitalSignsVitalSign
    {
        /// <remarks/>
        [XmlArrayItem("Param", IsNullable = false)]
        public VitalSignsVitalSignParamsParam[] Params { get; set; }

        /// <remarks/>
        [XmlAttribute]
        public string Caption { get; set; }
    }

    /// <remarks/>
    [System.Serializable]
    [XmlType(AnonymousType = true)]
    public class VitalSignsVitalSignParamsParam
    {
        /// <remarks/>
        [XmlAttribute]
        public string Name { get; set; }
    }
}
