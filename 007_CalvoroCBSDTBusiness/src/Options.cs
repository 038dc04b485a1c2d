/*
 * Holds the serial-port and connection settings as an XmlSerializer object tree: each setting sits
 * in its own small wrapper class whose single Value becomes an XML attribute, and Options groups
 * them under one root element. The constructor fills defaults, LoadFromXmlDocument and
 * SaveToXmlDocument hand the whole tree to XmlHelper, and the static lists hold the values the
 * constructor picks defaults from by index. Setting IsDirty to true raises Edited, which is how
 * listeners learn of a change, and equality compares the wrapped values rather than the wrapper
 * references.
 */
using System;
using Calvoro.CB.SDT.Business.Properties;
using Calvoro.CB.SDT.Utils;
using System.Xml.Serialization;

namespace Calvoro.CB.SDT.Business
{
    [Serializable]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public class Options
    {
        #region Constructor & Serialization

        /// <summary>
        /// XmlSerializer calls this constructor before reading a file, so any setting missing from
        /// the XML keeps the default set here. List defaults are picked by index: BaudrateList[11]
        /// is 9600, DatabitsList[4] is 8, StopbitsList[0] is 1 and ParityList[2] is "None", each
        /// stored as its ToString text. OneConnectEnvironment is not assigned and stays null.
        /// </summary>
        public Options()
        {
            BaudRate = new OptionsBaudRate { Value = BaudrateList[11].ToString() };
            DataBits = new OptionsDataBits { Value = DatabitsList[4].ToString() };
            StopBits = new OptionsStopBits { Value = StopbitsList[0].ToString() };
            Parity = new OptionsParity { Value = ParityList[2].ToString() }; // None
            TimeOut = new OptionsTimeOut { Value = "20000" };
            LoadConfigurationAtStartup = new OptionsLoadConfigurationAtStartup { Value = true };
            Configuration = new OptionsConfiguration { Value = string.Empty };
            CommunicationType = new OptionsCommunicationType {Value = string.Empty};
            IsLocalAuthorization = new OptionsIsLocalAuthorization { Value = false };
            AllFTDICables = new OptionsAllFTDICables {Value = false};
            WorkOffline = new OptionsWorkOffline { Value = false };
            FullPEMFileName = new OptionsFullPEMFileName { Value = string.Empty };
            LocalAuthorizationAccessLevel = new OptionsLocalAuthorizationAccessLevel { Value = string.Empty };
            LocalAuthorizationKeyNumber = new OptionsLocalAuthorizationKeyNumber { Value = string.Empty };
        }

        /// <summary>
        /// Raising an event that has no subscribers would throw NullReferenceException, hence the
        /// null check.
        /// </summary>
        private void OnOptionsEdited()
        {
            if(Edited != null)
            {
                Edited();
            }
        }

        /// <summary>
        /// Returns a new Options built from the file by XmlHelper, which also receives the
        /// Resources.Options resource; what happens on a missing or invalid file is decided there.
        /// </summary>
        public static Options LoadFromXmlDocument(string filename)
        {
            return XmlHelper.ValidateAndLoadFromXmlDocument<Options>(filename, Resources.Options);
        }

        /// <summary>
        /// Saving does not touch IsDirty, and neither IsDirty (XmlIgnore) nor the static lists are
        /// written to the file.
        /// </summary>
        public static void SaveToXmlDocument(Options options, string filename)
        {
            XmlHelper.SaveToXmlDocument(options, filename);
        }

        #endregion

        #region Events

        /// <summary>
        /// Handlers take no arguments, so they learn only that some setting changed, not which one.
        /// </summary>
        public delegate void VoidOptionsEventArgsEventHandler();

        public event VoidOptionsEventArgsEventHandler Edited;

        #endregion

        #region Editing flag
        /// <summary>
        /// Every assignment of true raises Edited, even when the flag was already true; assigning
        /// false raises nothing, so clearing the flag is silent.
        /// </summary>
        [XmlIgnore]
        public bool IsDirty
        {
            get { return _isDirty; }
            set
            {
                _isDirty = value;
                if (IsDirty)
                {
                    OnOptionsEdited();
                }
            }
        }
        #endregion

        #region Equality members
        /// <summary>
        /// Requires the exact runtime type Options, so an instance of a subclass is never equal to
        /// one, then defers to the typed overload.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            return obj.GetType() == typeof(Options) && Equals((Options)obj);
        }

        /// <summary>
        /// Each two-argument Equals here resolves to the static object.Equals, which counts two
        /// null values as equal. Every setting except OneConnectEnvironment is compared.
        /// </summary>
        public bool Equals(Options other)
        {
            if (ReferenceEquals(null, other)) return false;
            if (ReferenceEquals(this, other)) return true;
            return Equals(other.BaudRate.Value, BaudRate.Value) && Equals(other.DataBits.Value, DataBits.Value) && Equals(other.StopBits.Value, StopBits.Value) && Equals(other.Parity.Value, Parity.Value) && Equals(other.TimeOut.Value, TimeOut.Value) && Equals(other.LoadConfigurationAtStartup.Value, LoadConfigurationAtStartup.Value) && Equals(other.Configuration.Value, Configuration.Value) && Equals(other.CommunicationType.Value, CommunicationType.Value) && Equals(other.IsLocalAuthorization.Value, IsLocalAuthorization.Value) && Equals(other.AllFTDICables.Value, AllFTDICables.Value) && Equals(other.FullPEMFileName.Value, FullPEMFileName.Value) && Equals(other.LocalAuthorizationAccessLevel.Value, LocalAuthorizationAccessLevel.Value) && Equals(other.LocalAuthorizationKeyNumber.Value, LocalAuthorizationKeyNumber.Value) && Equals(other.WorkOffline.Value, WorkOffline.Value);
        }

        /// <summary>
        /// Hashes only the first five settings, which is enough because objects equal under Equals
        /// share those values. Each step multiplies by 397 and XORs in the next hash; unchecked
        /// lets the multiply wrap rather than throw, and a null wrapper or value adds 0.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                int result = (BaudRate?.Value?.GetHashCode() ?? 0);
                result = (result*397) ^ (DataBits?.Value?.GetHashCode() ?? 0);
                result = (result*397) ^ (StopBits?.Value?.GetHashCode() ?? 0);
                result = (result*397) ^ (Parity?.Value?.GetHashCode() ?? 0);
                result = (result*397) ^ (TimeOut?.Value?.GetHashCode() ?? 0);
                return result;
            }
        }
        #endregion

        #region Options Properties

        /// <summary>
        /// Each setting serializes as an element with a Value attribute; replacing a wrapper does
        /// not set IsDirty or raise Edited.
        /// </summary>
        public OptionsBaudRate BaudRate { get; set; }
        public OptionsDataBits DataBits { get; set; }
        public OptionsStopBits StopBits { get; set; }
        public OptionsParity Parity { get; set; }
        public OptionsTimeOut TimeOut { get; set; }
        public OptionsLoadConfigurationAtStartup LoadConfigurationAtStartup { get; set; }
        public OptionsConfiguration Configuration { get; set; }
        public OptionsWorkOffline WorkOffline { get; set; }
        public OptionsCommunicationType CommunicationType { get; set; }
        public OptionsIsLocalAuthorization IsLocalAuthorization { get; set; }
        public OptionsAllFTDICables AllFTDICables { get; set; }
        public OptionsOneConnectEnvironment OneConnectEnvironment { get; set; }
        public OptionsFullPEMFileName FullPEMFileName { get; set; }
        public OptionsLocalAuthorizationAccessLevel LocalAuthorizationAccessLevel { get; set; }
        public OptionsLocalAuthorizationKeyNumber LocalAuthorizationKeyNumber{ get; set; }

        #endregion
        #region All values of Options

        /// <summary>
        /// The constructor relies on these positions: inserting or removing an entry before index
        /// 11 would move the default baud rate away from 9600.
        /// </summary>
        public static readonly object[] BaudrateList =
        {
            75,
            110,
            134,
            150,
            300,
            600,
            1200,
            1800,
            2400,
            4800,
            7200,
            9600,
            14400,
            19200,
            38400,
            57600,
            115200,
            128000
        };

        public static readonly object[] DatabitsList =
        {
            4, 5, 6, 7, 8
        };

        public static readonly object[] StopbitsList =
        {
            1, 1.5, 2
        };

        public static readonly object[] ParityList =
        {
            "Even",
            "Odd",
            "None",
            "Mark",
            "Space"
        };
        #endregion
        /// <summary>
        /// Starts false and the constructor never sets IsDirty, so building an Options raises no
        /// Edited.
        /// </summary>
        private bool _isDirty = false;

    }

    /// <summary>
    /// Serializes as, for example, &lt;BaudRate Value="9600" /&gt;; the other wrappers follow the
    /// same shape.
    /// </summary>
    [Serializable]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class OptionsBaudRate
    {
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Value { get; set; }
    }

    [Serializable]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class OptionsDataBits
    {
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Value { get; set; }
    }

    [Serializable]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class OptionsStopBits
    {
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Value { get; set; }
    }

    [Serializable]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class OptionsParity
    {
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Value { get; set; }
    }

    [Serializable]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class OptionsTimeOut
    {
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Value { get; set; }
    }

    /// <summary>
    /// The bool wrappers write Value as the XML text true or false.
    /// </summary>
    [Serializable]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class OptionsLoadConfigurationAtStartup
    {
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool Value { get; set; }
    }

    [Serializable]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class OptionsConfiguration
    {
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Value { get; set; }
    }

    [Serializable]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class OptionsWorkOffline
    {
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool Value { get; set; }
    }

    [Serializable]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class OptionsCommunicationType
    {
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Value { get; set; }
    }

    [Serializable]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class OptionsIsLocalAuthorization
    {
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool Value { get; set; }
    }

    [Serializable]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class OptionsAllFTDICables
    {
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool Value { get; set; }
    }

    [Serializable]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class OptionsOneConnectEnvironment
    {
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Value { get; set; }
    }

    [Serializable]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class OptionsFullPEMFileName
    {
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Value { get; set; }
    }

    [Serializable]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class OptionsLocalAuthorizationAccessLevel
    {
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Value { get; set; }
    }

    [Serializable]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class OptionsLocalAuthorizationKeyNumber
    {
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Value { get; set; }
    }
}
