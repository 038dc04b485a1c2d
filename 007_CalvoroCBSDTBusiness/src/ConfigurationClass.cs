/*
 * Holds the XML-serialized device configuration and keeps it in step with the static parameter
 * tables in BaseTabPage. LoadFromXmlDocument validates and deserializes a file, and Initialize
 * then rebuilds those tables, initializes each device and its views, and adds any required
 * parameter the file lacks. Edit and AddAutoScanResult change the device list, reinitialize and
 * mark the configuration dirty, and SaveToXmlDocument writes it and clears the flag. Each
 * assignment to IsDirty raises Edited or Saved, so subscribers hear about every such change.
 * Dispose passes down from the configuration to its devices and their views.
 */
using System.Xml.Serialization;
using Calvoro.CB.SDT.GUI.BaseTabPage;
using Calvoro.CB.SDT.Utils;

namespace Calvoro.CB.SDT.Business
{
    /// <summary>
    /// Configuration root class
    /// </summary>
    /// <remarks>
    /// Includes:
    /// - list of all appliances
    /// - list of parameters which are not a member of any appliance configuration
    /// </remarks>

    #region Configuration Class

    [Serializable()]
    [XmlType(AnonymousType = true)]
    [XmlRoot(Namespace = "", IsNullable = false)]
    public class Configuration : IDisposable
    {

        #region Private Member Variables

        /// <summary>
        /// The constructor writes this field directly, so no event fires when a configuration is
        /// created or deserialized.
        /// </summary>
        private bool _isDirty;

        #endregion

        #region Configuration Edited Event

        public delegate void VoidConfigurationEventArgsEventHandler(ConfigurationEventArgs configurationEventArgs);
        public event VoidConfigurationEventArgsEventHandler Edited;
        public event VoidConfigurationEventArgsEventHandler Saved;

        /// <summary>
        /// Every assignment raises an event, even when the value does not change: true raises
        /// Edited and false raises Saved. Initialize can set it once per missing required
        /// parameter, so one call may raise Edited several times.
        /// </summary>
        [XmlIgnore]
        public bool IsDirty
        {
            get
            {
                return _isDirty;
            }
            set
            {
                _isDirty = value;
                if (IsDirty)
                    OnConfigurationEdited();
                else
                    OnConfigurationSaved();
            }
        }

        /// <summary>
        /// Both event helpers pass this configuration with null for the other two arguments and do
        /// nothing when no handler is attached.
        /// </summary>
        private void OnConfigurationEdited()
        {
            if (Edited != null)
                Edited(new ConfigurationEventArgs(this, null, null));
        }

        private void OnConfigurationSaved()
        {
            if (Saved != null)
                Saved(new ConfigurationEventArgs(this, null, null));
        }

        #endregion

        #region Constructor

        public Configuration()
        {
            _isDirty = false;
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Element names come from XmlArrayItem, giving &lt;Devices&gt;&lt;Device
        /// .../&gt;&lt;/Devices&gt; and, below, &lt;Parameters&gt;&lt;Parameter
        /// .../&gt;&lt;/Parameters&gt;.
        /// </summary>
        [XmlArrayItem("Device", IsNullable = false)]
        public ConfigurationDevice[] Devices { get; set; }

        [XmlArrayItem("Parameter", IsNullable = false)]
        public ConfigurationParameter[] Parameters { get; set; }

        [XmlAttribute]
        public string Name { get; set; }

        /// <summary>
        /// SupportOpenbus is set to true by AddAutoScanResult whenever it appends a device.
        /// </summary>
        [XmlAttribute]
        public Boolean SupportOpenbus { get; set; }

        [XmlAttribute]
        public Boolean SupportLCI { get; set; }

        #endregion

        /// <summary>
        /// Clearing the static tables first means they reflect only this configuration. When two
        /// stored parameters share a name, the first one wins. isPrimary is stored in BaseTabPage,
        /// and Edit and AddAutoScanResult pass it back unchanged.
        /// </summary>
        public void Initialize(bool force, string devicePath, bool isPrimary)
        {
            BaseTabPage.IsPrimary = isPrimary;
            BaseTabPage.Parameters.Clear();
            BaseTabPage.RequiredParameters.Clear();

            if (Parameters != null)
                foreach (ConfigurationParameter parameter in Parameters)
                {
                    if (!BaseTabPage.Parameters.ContainsKey(parameter.Name))
                        BaseTabPage.Parameters.Add(parameter.Name, parameter.Value);
                }
            // With no devices, the method returns before the required-parameter step, so
            // Parameters stays as loaded.
            if (Devices == null)
                return;
            foreach (ConfigurationDevice device in Devices)
            {
                device.Initialize(devicePath);


                foreach (ConfigurationDeviceView view in device.Views)
                {
                    // Each view gets its device's Name and DisplayName, and force is passed on
                    // unchanged: false from a file load, true after an edit.
                    view.Initialize(device.Name, device.DisplayName, null, null, force);
                }
            }

            // Each required parameter missing from the stored ones is appended to Parameters with
            // the value from RequiredParameters. BaseTabPage.Parameters itself is not updated
            // here, and each addition marks the configuration dirty.
            if (BaseTabPage.RequiredParameters.Count != 0)
            {
                foreach (KeyValuePair<string, string> entry in BaseTabPage.RequiredParameters)
                {
                    if (!BaseTabPage.Parameters.ContainsKey(entry.Key))
                    {
                        List<ConfigurationParameter> parameterlist = new List<ConfigurationParameter>();
                        if (Parameters != null)
                            parameterlist = Parameters.ToList();

                        var v = new ConfigurationParameter { Name = entry.Key, Value = entry.Value };

                        parameterlist.Add(v);
                        Parameters = parameterlist.ToArray();



                        IsDirty = true;
                    }
                }

            }
            else
            {
                // When RequiredParameters is empty after device setup, Parameters becomes null
                // even if the file had some.
                Parameters = null;
            }
        }

        public static Configuration LoadFromXmlDocument(string filename, string devicePath)
        {
            Configuration configuration = XmlHelper.ValidateAndLoadFromXmlDocument<Configuration>(filename, Properties.Resources.Configuration);
            if (configuration != null)
                configuration.Initialize(false, devicePath, !(filename.Contains("Secondary") || filename.Contains("2nd")));
            return configuration;
        }

        public static void SaveToXmlDocument(Configuration configuration, string filename)
        {
            XmlHelper.SaveToXmlDocument(configuration, filename);
            // The flag is cleared only after the write returns, which raises Saved. If the write
            // throws, the configuration stays dirty.
            configuration.IsDirty = false;
        }

        public static void Edit(Configuration configuration, ConfigurationDevice[] addedDevices, ConfigurationDevice[] removedDevices, ConfigurationParameter[] parameters, string devicePath)
        {
            // The single | makes all three steps run even when an earlier one reports a change.
            // Reinitializing with force and marking dirty happen only when at least one of them
            // returns true.
            if (Add(configuration, addedDevices) | Remove(configuration, removedDevices) | UpdateParameters(configuration, parameters))
            {                
                configuration.Initialize(true, devicePath, BaseTabPage.IsPrimary);
                configuration.IsDirty = true;
            }
        }
        /// <summary>
        /// Unlike Add, a device named "AutoScan" is always appended, even when one exists already.
        /// An existing device only gains views whose names are new. Devices are sorted by
        /// DisplayName, and each added device reinitializes the configuration with new views, as Edit
        /// does (marking it dirty rebuilds the side menu, which tears down the views shown), and
        /// marks it dirty.
        /// </summary>
        public static void AddAutoScanResult(Configuration configuration, IEnumerable<ConfigurationDevice> addedDevices, string devicePath)
        {
            if (addedDevices == null || addedDevices.Count() == 0)
                return;
            List<ConfigurationDevice> devicesToAdd = new List<ConfigurationDevice>();
            devicesToAdd.AddRange(addedDevices);
            

            foreach (ConfigurationDevice device in devicesToAdd)
            {
               
                ConfigurationDevice? lNewDevice = device;
                ConfigurationDevice? cD = null;
                // Devices are matched by Name. With a null Devices array, every incoming device
                // counts as new.
                if (configuration.Devices != null)
                    cD = configuration.Devices.Where(d => d.Name == lNewDevice.Name).FirstOrDefault();
                if (cD == null || device.Name == "AutoScan")
                {
                    List<ConfigurationDevice> deviceList = new List<ConfigurationDevice>();
                    if ((configuration != null) && (configuration.Devices != null))
                    {
                        deviceList = configuration.Devices.ToList();
                    }
                    deviceList.Add(device);
                    deviceList.Sort((d1, d2) => string.Compare(d1.DisplayName, d2.DisplayName));
                    configuration.Devices = deviceList.ToArray();
                    // Only the append branch sets SupportOpenbus. Merging views into an existing
                    // device leaves it unchanged.
                    configuration.SupportOpenbus = true;
                    
                }
                else
                {

                    List<ConfigurationDeviceView> viewList = new List<ConfigurationDeviceView>();
                    ConfigurationDeviceView? cV = null;
                    if (!(cD.Views == null))
                    {
                        viewList = cD.Views.ToList();
                    }
                    // The incoming device must carry a Views array here. When the stored device
                    // has no views, cV stays null and every incoming view is kept.
                    foreach (var newView in device.Views)
                    {

                        if (!(cD.Views == null))
                            cV = cD.Views.Where(d => d.Name == newView.Name).FirstOrDefault();
                        if (cV == null)
                        {
                            viewList.Add(newView);
                        }
                    }
                    // Views are ordered by Name. string.Compare places null names first.
                    viewList.Sort((v1, v2) => string.Compare(v1.Name, v2.Name));
                    cD.Views = viewList.ToArray();
                }
                configuration.Initialize(true, devicePath, BaseTabPage.IsPrimary);
                configuration.IsDirty = true;
            }
        }
        

        /// <summary>
        /// Matches by Name. New devices are appended and the list is sorted by Name, not
        /// DisplayName. An existing device gets every incoming view appended without any name
        /// check. Any non-empty input returns true, since both branches set the flag.
        /// </summary>
        private static bool Add(Configuration configuration, IEnumerable<ConfigurationDevice> addedDevices)
        {
            if (addedDevices == null || addedDevices.Count() == 0)
                return false;
            bool requireConfigurationUpdate = false;
            List<ConfigurationDevice> devicesToAdd = new List<ConfigurationDevice>();
            devicesToAdd.AddRange(addedDevices);
            foreach (ConfigurationDevice device in devicesToAdd)
            {
                // Add devices
                ConfigurationDevice lNewDevice = device;
                ConfigurationDevice? cD = null;
                if(configuration.Devices != null)
                    cD = configuration.Devices.Where(d => d.Name == lNewDevice.Name).FirstOrDefault();
                if (cD == null)
                {
                    List<ConfigurationDevice> deviceList = new List<ConfigurationDevice>();
                    if (configuration.Devices != null)
                    {
                       deviceList = configuration.Devices.ToList();
                    }
                    deviceList.Add(device);
                    deviceList.Sort((d1, d2) => string.Compare(d1.Name, d2.Name));
                    configuration.Devices = deviceList.ToArray();

                    requireConfigurationUpdate = true;
                }
                // Update devices
                else
                {
                    List<ConfigurationDeviceView> viewList = new List<ConfigurationDeviceView>();
                    if (!(cD.Views == null))
                    {
                        viewList = cD.Views.ToList();
                    }
                    foreach (var newView in device.Views)
                    {
                        viewList.Add(newView);
                    }
                    viewList.Sort((v1, v2) => string.Compare(v1.Name, v2.Name));
                    cD.Views = viewList.ToArray();
                    requireConfigurationUpdate = true;
                }
            }
            return requireConfigurationUpdate;
        }

        /// <summary>
        /// Each removed device, and in the partial case each of its views, must already exist by
        /// Name, because First throws InvalidOperationException otherwise. Any non-empty input
        /// returns true.
        /// </summary>
        private static bool Remove(Configuration configuration, ICollection<ConfigurationDevice> removedDevices)
        {
            if (removedDevices == null || removedDevices.Count == 0)
                return false;
            
            foreach (ConfigurationDevice device in removedDevices)
            {
                // Remove device or parts hereof

                ConfigurationDevice lOldDevice = device;
                ConfigurationDevice cD = configuration.Devices.Where(d => d.Name == lOldDevice.Name).First();


                // The whole device goes when the removal lists as many views as it has; only the
                // counts are compared. For example, with 3 stored views, a removal naming 3 drops
                // the device, and one naming 1 drops only that view.
                if (device.Views.Length == cD.Views.Length)
                {
                    List<ConfigurationDevice> deviceList = configuration.Devices.ToList();
                    deviceList.Remove(cD);
                    configuration.Devices = deviceList.ToArray();
                }
                else
                {
                    List<ConfigurationDeviceView> viewList = cD.Views.ToList();
                    foreach (ConfigurationDeviceView view in device.Views)
                    {
                        ConfigurationDeviceView lOldView = view;
                        viewList.Remove(viewList.Where(v => v.Name == lOldView.Name).First());
                    }
                    cD.Views = viewList.ToArray();
                }
            }
            return true;
        }

        /// <summary>
        /// Every incoming parameter must already exist by Name in a non-null Parameters array.
        /// Values are compared as string contents, and the method returns true only when at least
        /// one value changed, so an empty or unchanged list returns false.
        /// </summary>
        private static bool UpdateParameters(Configuration configuration, IEnumerable<ConfigurationParameter> parameters)
        {
            if (parameters == null)
                return false;
            bool requireConfigurationUpdate = false;
            foreach (ConfigurationParameter parameter in parameters)
            {
                // Update parameters
                ConfigurationParameter localParameter = parameter;
                ConfigurationParameter cP = configuration.Parameters.Where(p => p.Name == localParameter.Name).First();
                if (cP.Value != parameter.Value)
                {
                    cP.Value = parameter.Value;
                    requireConfigurationUpdate = true;
                }
            }
            return requireConfigurationUpdate;
        }

        /// <summary>
        /// Disposes each device, which in turn disposes each of its views.
        /// </summary>
        public void Dispose()
        {
            if (Devices != null)
            {
                foreach (ConfigurationDevice device in Devices)
                {
                    device.Dispose();
                }
            }
        }
    }

    /// <summary>
    /// Configuration sub class (Device)
    /// </summary>
    /// <remarks>
    /// Class that includes all information needed by a single appliance
    /// </remarks>
    #endregion

    #region Configuration Device Class

    [Serializable()]
    [XmlType(AnonymousType = true)]
    public class ConfigurationDevice : IDisposable
    {
        #region Private Properties

        /// <summary>
        /// Private, so XmlSerializer neither reads nor writes it. It starts false on every
        /// deserialized device.
        /// </summary>
        private bool Initialized { get; set; }

        /// <summary>
        /// Xml serialization - Vital signs (VitalSigns.xml)
        /// </summary>
        [XmlIgnore]
        public VitalSigns VitalSigns { get; private set; }

        #endregion

        #region Public Initialize Method

        /// <summary>
        /// Runs its work once. After success, later calls return at once, even with a different
        /// devicePath. For example, devicePath "D" and Name "Pump" read D/Pump/VitalSigns.xml.
        /// </summary>
        public void Initialize(string devicePath)
        {
            if (Initialized)
                return;
            // An empty Name leaves the device uninitialized, so a later call tries again.
            if (string.IsNullOrEmpty(Name))
            {
                Initialized = false;
                return;
            }
            string path = System.IO.Path.Combine(devicePath, System.IO.Path.Combine(Name, "VitalSigns.xml"));
            try
            {
                // A missing file still counts as initialized, leaving VitalSigns null.
                if (System.IO.File.Exists(path))
                    VitalSigns = VitalSigns.LoadFromXmlDocument(path);
                Initialized = true;
            }
            catch (Exception)
            {
                // A load error leaves Initialized false, so the next Initialize call retries the
                // file.
                Initialized = false;
            }
        }

        #endregion

        #region IDisposable Member

        /// <summary>
        /// Disposes each view when Views is set; a null array is skipped.
        /// </summary>
        public void Dispose()
        {
            if (Views != null)
            {
                foreach (ConfigurationDeviceView view in Views)
                {
                    view.Dispose();
                }
            }
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Xml serialization - Device views (View.xml)
        /// </summary>
        /// <remarks>
        /// All devices (powerpacks, userinterfaces etc.) can validate as many views as is needed. 
        /// </remarks>
        [XmlArrayItem("View", IsNullable = false)]
        public ConfigurationDeviceView[] Views { get; set; }

        /// <summary>
        /// Xml serialization - Name
        /// </summary>
        /// <remarks>
        /// Name is the device folder name
        /// </remarks>
        [XmlAttribute()]
        public string Name { get; set; }

        /// <summary>
        /// Xml serialization - Displayname
        /// </summary>
        /// <remarks>
        /// Displayname is the value shown in the context list
        /// </remarks>
        [XmlIgnore()]
        public string DisplayName { get; set; }

        #endregion
    }

    #endregion
}
