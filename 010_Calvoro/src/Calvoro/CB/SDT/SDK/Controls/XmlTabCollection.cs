/*
 * XmlSerializer model of a TabCollection document. It holds a tabs list, where each tab has a
 * className attribute, an images element with btn and activeBtn attributes, and an info element
 * naming troubleshoot, help and info files. An info element carries application-level pictures and
 * the device name. GetTabsInfo and GetTabsBtnImages flatten the list into dictionaries keyed by
 * className; the second matches the btnImages argument that TabsPanel.SetTabs expects. The
 * parameterless constructors let XmlSerializer create each type.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Calvoro.CB.SDT.SDK.Controls
{
    [System.Serializable]
    [XmlRoot("TabCollection")]
    public class XmlTabCollection
    {
        [XmlArray("tabs")]
        [XmlArrayItem("tab", typeof(Tab))]
        public List<Tab> Tabs { get; set; }

        [XmlElement("info")]
        public InfoImages InfoPanelImages { get; set; }

        /// <summary>
        /// Throws if Tabs was never filled, or if two tabs share a className or one lacks it. A tab
        /// without an info element maps to null.
        /// </summary>
        public Dictionary<string, TabInfo> GetTabsInfo()
        {
            Dictionary<string, TabInfo> tabsInfo = new Dictionary<string, TabInfo>();

            foreach (var tab in Tabs)
            {
                tabsInfo.Add(tab.ClassName, tab.Info);
            }

            return tabsInfo;
        }

        /// <summary>
        /// Follows the same key rules as GetTabsInfo. A tab with no images element maps to null,
        /// which SetTabs passes to the bar unchanged.
        /// </summary>
        public Dictionary<string, BtnImages> GetTabsBtnImages()
        {
            Dictionary<string, BtnImages> tabsBtnImages = new Dictionary<string, BtnImages>();

            foreach (var tab in Tabs)
            {
                tabsBtnImages.Add(tab.ClassName, tab.Images);
            }

            return tabsBtnImages;
        }
    }

    [System.Serializable]
    public class InfoImages
    {
        [XmlAttribute("appPicture")]
        public string AppPicture { get; set; }

        [XmlAttribute("logoPicture")]
        public string LogoPicture { get; set; }

        [XmlAttribute("deviceName")]
        public string DeviceName { get; set; }

        [XmlAttribute("devicePicture")]
        public string DevicePicture { get; set; }

        public InfoImages()
        {
        }
    }

    [System.Serializable]
    public class Tab
    {
        [XmlAttribute("className")]
        public string ClassName { get; set; }

        [XmlElement("images")]
        public BtnImages Images { get; set; }

        [XmlElement("info")]
        public TabInfo Info { get; set; }

        public Tab()
        {
        }
    }

    /// <summary>
    /// ImageOff and ImageOn are stored as plain strings from the btn and activeBtn attributes.
    /// </summary>
    [System.Serializable]
    public class BtnImages
    {
        [XmlAttribute("btn")]
        public string ImageOff { get; set; }

        [XmlAttribute("activeBtn")]
        public string ImageOn { get; set; }

        public BtnImages()
        {
        }
    }

    [System.Serializable]
    public class TabInfo
    {
        [XmlAttribute("troubleshootFile")]
        public string TroubleshootFile { get; set; }

        [XmlAttribute("helpFile")]
        public string HelpFileName { get; set; }

        [XmlAttribute("infoFile")]
        public string InfoFileName { get; set; }

        public TabInfo()
        {
        }
    }
}
