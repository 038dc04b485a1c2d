using System;
using Calvoro.CB.SDT.Business.Properties;
using Calvoro.CB.SDT.Utils;
using System.ComponentModel;
using System.Xml.Serialization;

namespace Calvoro.CB.SDT.Business
{
    [Serializable]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public class ExtendedOpenbusOptions {
    
        private ExtendedOpenbusOptionsScanParam[] itemsField;

        public static ExtendedOpenbusOptions LoadFromXmlDocument(string filename)
        {
            return XmlHelper.ValidateAndLoadFromXmlDocument<ExtendedOpenbusOptions>(filename,
                Resources.ExtendedOpenbusOptions);
        }

        public static void SaveToXmlDocument(ExtendedOpenbusOptions options, string filename)
        {
            XmlHelper.SaveToXmlDocument(options, filename);
        }

        [System.Xml.Serialization.XmlElementAttribute("ScanParam", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public ExtendedOpenbusOptionsScanParam[] Items {
            get {
                return this.itemsField;
            }
            set {
                this.itemsField = value;
            }
        }
    }
    
    [Serializable]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class ExtendedOpenbusOptionsScanParam {
        
        private string minDeviceField;
        
        private string maxDeviceField;
        
        private string idRegisterField;
        
        private string deviceField;
        
        private string idRegisterValueField;

        private string deviceNameField;

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string MinDevice {
            get {
                return this.minDeviceField;
            }
            set {
                this.minDeviceField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string MaxDevice {
            get {
                return this.maxDeviceField;
            }
            set {
                this.maxDeviceField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string IdRegister {
            get {
                return this.idRegisterField;
            }
            set {
                this.idRegisterField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Device {
            get {
                return this.deviceField;
            }
            set {
                this.deviceField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string IdRegisterValue {
            get {
                return this.idRegisterValueField;
            }
            set {
                this.idRegisterValueField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string DeviceName
        {
            get
            {
                return this.deviceNameField;
            }
            set
            {
                this.deviceNameField = value;
            }
        }
    }
}
