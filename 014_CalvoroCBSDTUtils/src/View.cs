/*
 * XmlSerializer classes for a view definition: a View root with attributes, repeated Table
 * elements, and wrapped lists of Enumerations, Fields and SetValueActions. A table has a TopLeft
 * caption, Columns and Rows, and each row holds Cells that carry a Field's attributes minus the
 * caption, CanDisable and button settings. Attribute names in the file are the property names as
 * written, so renaming a property changes what the file must contain. LoadFromXmlDocument builds
 * this tree from a file, and UserHasAccess rates an access string.
 */
using System.Xml.Serialization;

namespace Calvoro.CB.SDT.Utils;

/// <summary>
/// With an empty namespace and no element name, the root is an unqualified &lt;View&gt;. Lists
/// marked XmlArrayItem are read from a wrapper element named after the property, while Table comes
/// from &lt;Table&gt; elements placed directly under the root.
/// </summary>
[System.Serializable]
[XmlType(AnonymousType = true)]
[XmlRoot(Namespace = "", IsNullable = false)]
public class View
{
    /// <summary>
    /// Checks in a fixed order: "ReadOnly" denies even with writeAccess, while "ReadWrite" and
    /// "WriteOnly" grant. Any other string grants only when writeAccess is set or when it equals
    /// userName. All comparisons are case-sensitive.
    /// </summary>
    public bool UserHasAccess(bool writeAccess, string userName, string viewAccess)
    {
        if (string.IsNullOrEmpty(viewAccess))
        {
            // An empty value is replaced by a placeholder that matches none of the keywords, so it
            // falls through to the writeAccess and userName checks.
            viewAccess = "SomeObscureString";
        }

        if (viewAccess == "ReadOnly")
        {
            return false;
        }

        if (viewAccess == "ReadWrite" || viewAccess == "WriteOnly")
        {
            return true;
        }

        if (writeAccess)
        {
            return true;
        }

        // Example: access "operator" with writeAccess false grants for userName "operator" and
        // denies for "service".
        if (userName == viewAccess)
        {
            return true;
        }

        return false;
    }
 
    /// <summary>
    /// Reads the file through XmlHelper together with the View resource from Properties.Resources,
    /// so failure handling is left to XmlHelper.
    /// </summary>
    public static View LoadFromXmlDocument(string filename)
    {
        return XmlHelper.ValidateAndLoadFromXmlDocument<View>(filename, Properties.Resources.View);
    }

    /// <remarks/>
    [XmlElement("Table")]
    public ViewTable[] Table { get; set; }

    /// <remarks/>
    [XmlArrayItem("Enumeration")]
    public ViewEnumeration[] Enumerations { get; set; }

    /// <remarks/>
    [XmlArrayItem("Field", IsNullable = false)]
    public ViewField[] Fields { get; set; }

    /// <remarks/>
    [XmlArrayItem("SetValueAction")]
    public ViewSetValueAction[] SetValueActions { get; set; }

    /// <remarks/>
    [XmlAttribute]
    public string Update { get; set; }

    /// <remarks/>
    [XmlAttribute]
    public string Protocol { get; set; }

    /// <remarks/>
    [XmlAttribute]
    public string DisplayName { get; set; }

    /// <remarks/>
    [XmlAttribute]
    public string Describtion { get; set; }

    /// <remarks/>
    [XmlAttribute]
    public string Version { get; set; }

    /// <remarks/>
    [XmlAttribute]
    public string Access { get; set; }

    /// <remarks/>
    [XmlAttribute]
    public string RefreshButtonCaption { get; set; }

    /// <remarks/>
    [XmlAttribute]
    public bool ViewIsGlobal { get; set; }

    /// <remarks/>
    [XmlAttribute]
    public string ExportFileType { get; set; }

    /// <remarks/>
    [XmlAttribute]
    public string ViewType { get; set; }

    /// <remarks/>
    [XmlAttribute]
    public string ValueWidth { get; set; }
}

/// <remarks/>
[System.Serializable]
[XmlType(AnonymousType = true)]
public class ViewField
{
    /// <remarks/>
    [XmlAttribute]
    public string Caption { get; set; }

    /// <remarks/>
    [XmlAttribute]
    public string CaptionParameter { get; set; }

    /// <remarks/>
    [XmlAttribute]
    public string Data { get; set; }

    /// <remarks/>
    [XmlAttribute]
    public string CompareParameter { get; set; }

    /// <remarks/>
    [XmlAttribute]
    public string Text { get; set; }

    /// <remarks/>
    [XmlAttribute]
    public string DefaultParameter { get; set; }

    /// <remarks/>
    [XmlAttribute]
    public string Access { get; set; }

    /// <remarks/>
    [XmlAttribute]
    public string Scale { get; set; }

    /// <remarks/>
    [XmlAttribute]
    public string Type { get; set; }

    /// <remarks/>
    [XmlAttribute]
    public bool CanDisable { get; set; }

    /// <remarks/>
    [XmlAttribute]
    public string Enumeration { get; set; }

    /// <remarks/>
    [XmlAttribute]
    public string WriteButtonCaption { get; set; }
}

/// <remarks/>
[System.Serializable]
[XmlType(AnonymousType = true)]
public class ViewTable
{
    /// <remarks/>
    public ViewTableTopLeft TopLeft { get; set; }

    /// <remarks/>
    [XmlArrayItem("Column", IsNullable = false)]
    public ViewTableColumn[] Columns { get; set; }

    /// <remarks/>
    [XmlArrayItem("Row", IsNullable = false)]
    public ViewTableRow[] Rows { get; set; }

}

/// <remarks/>
[System.Serializable]
[XmlType(AnonymousType = true)]
public class ViewTableTopLeft
{
    /// <remarks/>
    [XmlAttribute]
    public string Caption { get; set; }
}

/// <remarks/>
[System.Serializable]
[XmlType(AnonymousType = true)]
public class ViewTableColumn
{
    /// <remarks/>
    [XmlAttribute]
    public string Caption { get; set; }

    /// <remarks/>
    [XmlAttribute]
    public string CaptionParameter { get; set; }

    /// <remarks/>
    [XmlAttribute]
    public string Access { get; set; }

    /// <remarks/>
    [XmlAttribute]
    public bool CanDisable { get; set; }

    /// <remarks/>
    [XmlAttribute]
    public string WriteButtonCaption { get; set; }
}

/// <remarks/>
[System.Serializable]
[XmlType(AnonymousType = true)]
public class ViewTableRow
{
    /// <remarks/>
    [XmlArrayItem("Cell", IsNullable = false)]
    public ViewTableRowCell[] Cells { get; set; }

    /// <remarks/>
    [XmlAttribute]
    public string Caption { get; set; }

    /// <remarks/>
    [XmlAttribute]
    public string CaptionParameter { get; set; }

    /// <remarks/>
    [XmlAttribute]
    public string Access { get; set; }

    /// <remarks/>
    [XmlAttribute]
    public bool CanDisable { get; set; }

    /// <remarks/>
    [XmlAttribute]
    public string WriteButtonCaption { get; set; }
}

/// <remarks/>
[System.Serializable]
[XmlType(AnonymousType = true)]
public class ViewTableRowCell
{
    /// <remarks/>
    [XmlAttribute]
    public string Data { get; set; }

    /// <remarks/>
    [XmlAttribute]
    public string CompareParameter { get; set; }

    /// <remarks/>
    [XmlAttribute]
    public string Text { get; set; }

    /// <remarks/>
    [XmlAttribute]
    public string DefaultParameter { get; set; }

    /// <remarks/>
    [XmlAttribute]
    public string Access { get; set; }

    /// <remarks/>
    [XmlAttribute]
    public string Scale { get; set; }

    /// <remarks/>
    [XmlAttribute]
    public string Type { get; set; }

    /// <remarks/>
    [XmlAttribute]
    public string Enumeration { get; set; }

}

/// <remarks/>
[System.Serializable]
[XmlType(AnonymousType = true)]
public class ViewEnumeration
{
    /// <remarks/>
    [XmlArrayItem("Item", IsNullable = false)]
    public ViewEnumerationItem[] Items { get; set; }

    /// <remarks/>
    [XmlAttribute]
    public string Name { get; set; }
}

/// <remarks/>
[System.Serializable]
[XmlType(AnonymousType = true)]
public class ViewEnumerationItem
{
    /// <remarks/>
    [XmlAttribute]
    public string Text { get; set; }

    /// <remarks/>
    [XmlAttribute]
    public string Value { get; set; }
}

/// <remarks/>
[System.Serializable]
[XmlType(AnonymousType = true)]
public class ViewSetValueAction
{
    /// <remarks/>
    [XmlAttribute]
    public string Data { get; set; }

    /// <remarks/>
    [XmlAttribute]
    public string Value { get; set; }
}
