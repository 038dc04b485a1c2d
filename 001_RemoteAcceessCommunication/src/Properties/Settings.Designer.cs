namespace RemoteAcceessCommunication.Properties
{
    /// <summary>
    /// RelayBaseAddress is the cloud relay's base address (http or https); the session WebSocket
    /// uses the same host with ws or wss. Empty by default, so remote access reaches no relay until
    /// the host's configuration sets it (applicationSettings of the exe's .config), or the host
    /// through Default["RelayBaseAddress"].
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "17.12.0.0")]
    public sealed class Settings : global::System.Configuration.ApplicationSettingsBase
    {

        private static Settings defaultInstance = ((Settings)(Synchronized(new Settings())));

        public static Settings Default
        {
            get
            {
                return defaultInstance;
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string RelayBaseAddress
        {
            get
            {
                return ((string)(this["RelayBaseAddress"]));
            }
        }
    }
}
