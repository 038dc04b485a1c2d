namespace LCICommunicationInterface.Properties
{
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "17.12.0.0")]
    internal sealed class Settings : global::System.Configuration.ApplicationSettingsBase
    {

        private static Settings defaultInstance = ((Settings)(Synchronized(new Settings())));

        public static Settings Default
        {
            get
            {
                return defaultInstance;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("115200")]
        public int LCIBaudrate
        {
            get
            {
                return ((int)(this["LCIBaudrate"]));
            }
            set
            {
                this["LCIBaudrate"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute(@"
EAAAAE461JbMU4e6NWcEj/udUmC8kj5aTB0cYrFma5VWSktExVUza3JMSP9YN9OCbHNqmeNoCfQWM4Qgslx8r+9kDpAtRinVL5UY6uDTuDqZ4fCWjdh+03kQlx2CNcnWtXrPoPTsg8d1kmRba8jnaeHZnT/TWFh71+Q0pfO6F7JhYpx/CPBvS+ImdB25kUvmn0QqFP4Slkkztr0FmVttqTMZhL0ctTQriyPkwuo2ST4nB7dB4wCMzNejJZSOA7AYDT4JmQFvz8oT8Tj7LMKdAIaHeuI=")]
        public string DevUserCheckConfiguration
        {
            get
            {
                return ((string)(this["DevUserCheckConfiguration"]));
            }
            set
            {
                this["DevUserCheckConfiguration"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute(@"
EAAAAHZ24iIcM43Qt47g0zzortHJO4tog5YjWgkPvlpsJvrDikGAdj/7BrGU4PGS4pvuhedqpFCp8weFMb1uQRHjpvApph8jGxXCpVXVZG4XibC7kwaZ2zeq2sG1TM1V9IyYD01iTyj2VjD+jSW0g8SBZI5gG27bT43mgIiiqEouwHgwgogimvxT9KIQVG7SBCcDo03vtyXtKhmaFfNXoxKkX7lW93y9QL9NboLORq6INH3zCJWnfDUoKc5SZCp73lIR0vNOgCIdvKWv6sBKgWG9dNF6mdPoRYLx7DNqfBboA0OX")]
        public string TestUserCheckConfiguration
        {
            get
            {
                return ((string)(this["TestUserCheckConfiguration"]));
            }
            set
            {
                this["TestUserCheckConfiguration"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute(@"
EAAAAAZ59h8N4mPwmLzjiaB8Uuy7ns04B9mRkfvnwKvECJp/svh99diTo3SEQ2gpucUOlROvTEixCOLB6Fqd0KXzP9nRhCd98CfeeIniVaDNVoWWLVlrCBs2+hPmby9WAK8lumvUJ5IT8CVhCLzWK1ty7CWQLiqKPeGVBClMPjUkP+lZGYmkAtOPzyz5vYK+Qi+qcg7T8AYr20m35scCnu8p8fiiZvzZNdhffUA0WMvyI3azigp3bSK257KoNjYOrJAKAFeulAlGqEGfP/lv/w9wQ7fp7h4q0kBG/3Pq+ROWpQQd")]
        public string ProdUserCheckConfiguration
        {
            get
            {
                return ((string)(this["ProdUserCheckConfiguration"]));
            }
            set
            {
                this["ProdUserCheckConfiguration"] = value;
            }
        }
    }
}
