/*
 * Hosts a device's views inside a tab page. The constructor creates one instance of every
 * Configuration subclass in the executing assembly and reads Tabs.xml from beside it. The Load
 * event and the VitalsReceived callback can arrive in either order: each copies host properties
 * into SDTGlobal and calls Initialize, which builds the service locator, MVP manager, info panel
 * and tab panel once both have happened. After that, device validation runs once on a pool thread
 * through a short-lived DirectAccessServiceLocator. It scans external channels and devices, shows
 * progress on the active form, and then fires SDTGlobal.InitialViewFinished. The page also serves
 * as IDataProvider, passing subscriptions, writes and power requests to Context.Instance, and
 * Dispose unhooks its events and releases panels, registries and services.
 */
using System;
using System.Threading;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using System.Drawing;
using System.Collections.Generic;
using System.Linq;
using Calvoro.CB.SDT.SDK.Communication.Xml;
using Calvoro.CB.SDT.SDK.Controls;
using Calvoro.CB.SDT.Business;
using Calvoro.CB.SDT.SDK.MVP;
using Calvoro.CB.SDT.SDK.Logging;
using Calvoro.CB.SDT.GUI.BaseTabPage;

namespace Calvoro.CB.SDT.SDK.Communication.Core
{
    /// <summary>
    /// Base container of sdt tabpage
    /// </summary>
    internal partial class SDTBaseTabPage : BaseTabPage, IDataProvider
    {
        /// <summary>
        /// Read in the constructor and rewritten by SaveTabs, in both cases from
        /// SDTGlobal.ViewDllDirectory; any exception while parsing it is logged and rethrown, so
        /// construction fails.
        /// </summary>
        private const string TABS_XML_FILE_NAME = "Tabs.xml";
        /// <summary>
        /// Compared with SDTGlobal.DeviceId during validation; a device with this id takes a
        /// separate branch that does no external channel or device scan.
        /// </summary>
        private const ulong CO11_DEVICE_ID = 9732;

        /// <summary>
        /// Created only by Initialize, and its being non-null is what stops Initialize from
        /// building the views a second time.
        /// </summary>
        private ServiceLocator _servicesManager;
        private DialogService _dialogService;
        private MVPManager _mvpManager;
        /// <summary>
        /// One instance per Configuration subclass found by reflection, in the order GetTypes
        /// returns them; validation, view allocation, info panel choice and Dispose all walk this
        /// array.
        /// </summary>
        private Configuration[] _configurations;
        /// <summary>
        /// Registries gathered from every configuration in AllocateViews, so that DisposeControls
        /// can clear them all.
        /// </summary>
        private List<IClearable> _typeRegistries;
        private TabsPanel _tabPanel;
        private InfoPanel _infoPanel;

        private Panel _rightPanel;
        private Panel _mainPanel;

        private XmlTabCollection _xmlTabCollection;
        /// <summary>
        /// Views keyed by their full type name, the same key the button bar uses to show or hide a
        /// view's button.
        /// </summary>
        private Dictionary<string, SDTView> _tabControls;
        private XmlRegistersList _xmlRegistersList;
        /// <summary>
        /// Non-null only while a validation is pending or running; the Load and VitalsReceived
        /// checks use it to avoid queuing a second validation, and the finally block in the
        /// validation resets it.
        /// </summary>
        private DirectAccessServiceLocator _directServiceLocator;
        /// <summary>
        /// Set by VitalsReceived; together with a loaded register list it lets Initialize proceed.
        /// </summary>
        private bool _vitalsReady;
        /// <summary>
        /// Set during validation when at least one configuration accepts the device; while true,
        /// later vitals or loads start no new validation.
        /// </summary>
        private bool _isDeviceValid;
        /// <summary>
        /// Set on the first Load only, so repeated Load events return early.
        /// </summary>
        private bool _tabPanelLoaded;

        /// <summary>
        /// Constructor
        /// </summary>
        public SDTBaseTabPage()
        {
            // Creates _rightPanel and _mainPanel, which the info panel and tab panel are later
            // added to.
            InitializeComponent();

            this.Load += new EventHandler(SDTBaseTabPage_Load);
            
            // Must be set before InitializeXmlCollection, because the Tabs.xml path, the picture
            // paths and the PDF path are all built from this directory.
            SDTGlobal.ViewDllDirectory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            _typeRegistries = new List<IClearable>();

            
            // Configurations are created here so both Initialize paths find them ready; the
            // Tabs.xml read that follows can throw out of the constructor.
            InitializeConfigurationArray();
            InitializeXmlCollection();
        }

        /// <summary>
        /// On receive initialization vitals
        /// </summary>
        public override void VitalsReceived()
        {
            SDTLogger.Debug("VitalsReceived");
            // Refreshes the values that Load also wrote, since they may differ once vitals arrive;
            // Initialize does nothing yet if Load has not built the register list.
            SDTGlobal.DeviceName = DeviceName;
            SDTGlobal.DeviceDisplayName = DeviceDisplayName;
            SDTGlobal.CommunicationType = CommunicationType;
            SDTGlobal.IsLocalAuthorization = IsLocalAuthorization;
            SDTGlobal.AuthorizationNotSupported = AuthorizationNotSupported;
            _vitalsReady = true;
            Initialize();

            // Validation starts only once the page has loaded and vitals have arrived, and only
            // while the device is not yet marked valid and no validation runs (its locator, made
            // here, is cleared when it ends): vitals read again meanwhile start no second one. It
            // runs on a pool thread because it talks to the device and can block; all UI work
            // inside it goes through BeginInvoke or Invoke.
            if(_tabPanelLoaded && !_isDeviceValid && _directServiceLocator == null)
            {
                SDTLogger.Debug("VitalsReceived: validate device");                
                _directServiceLocator = new DirectAccessServiceLocator(this, _xmlRegistersList);
                ThreadPool.QueueUserWorkItem(o =>
                {
                    ValidateDeviceAndExecuteViewIsVisibleConditions();
                });
            }     
        }

        /// <summary>
        /// Context hands data only to the page shown, so a page the window hides keeps its services
        /// off the link (they would take the one subscription from the page shown) until shown again
        /// </summary>
        protected override void ViewStateChanged(bool active)
        {
            // Runs on every visibility change of the page, not only the first.
            if (active) DataAccessor.Controller.GetInstance().ResumeDeviceAccess();
            else DataAccessor.Controller.GetInstance().SuspendDeviceAccess();
        }

        /// <summary>
        /// Activity of active view should stop
        /// </summary>
        protected override void StopServices()
        {
            // Base services stop first; the null checks cover a call made before Initialize has
            // created the MVP manager.
            base.StopServices();
            if (_mvpManager != null && _mvpManager.ActivePresenter != null)
            {                
                _mvpManager.ActivePresenter.OnDeactivated();
            }
        }

        /// <summary>
        /// On device tabpage load event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SDTBaseTabPage_Load(object sender, EventArgs e)
        {
            // Load can be raised again, for example when the control is re-parented, and this
            // guard keeps SDTGlobal setup, the event subscription and the register list from being
            // repeated.
            if(_tabPanelLoaded) { return; }
            _tabPanelLoaded = true;

            SDTGlobal.IsPrimary = IsPrimary;
            SDTGlobal.DevicePath = DevicePath;
            SDTGlobal.DeviceName = DeviceName;
            SDTGlobal.DeviceDisplayName = DeviceDisplayName;
            if (!string.IsNullOrEmpty(FwVersion))
            {
                // Splits at the first dot: "4.12" gives major 4 and minor 12.
                int index = FwVersion.IndexOf(".");
                SDTGlobal.FwVerMajor = uint.Parse(FwVersion.Substring(0, index));
                SDTGlobal.FwVerMinor = uint.Parse(FwVersion.Substring(index + 1));
            }
            SDTGlobal.PCPVersion = PCPMode.PCP2;
            SDTGlobal.CommunicationType = CommunicationType;

            SDTGlobal.IsLocalAuthorization = IsLocalAuthorization;
            SDTGlobal.AuthorizationNotSupported = AuthorizationNotSupported;
            // DeviceName is used twice, as a folder and as the file name: device "D" with
            // DevicePath "root" gives root/D/D.xml, using the platform separator.
            SDTGlobal.DeviceRegistersXmlPath = Path.Combine(DevicePath, string.Format("{0}{1}{0}.xml", DeviceName, Path.DirectorySeparatorChar));
            SDTGlobal.DeviceNumber = DeviceNumber;
            SDTGlobal.DeviceId = this.DeviceId;
            SDTGlobal.UserEmail = UserEmail;
            SDTGlobal.ExternalChannelDefined = ExternalChannelDefined;
            SDTGlobal.Pj2SwNumbers = Pj2SwNumbers;
            // Removed again in Dispose, since a static event would otherwise keep this page
            // reachable.
            SDTGlobal.PrimarySecondaryChanged += new SDTGlobal.OnPrimarySecondaryChanged(SDTGlobal_PrimarySecondaryChanged);

            // Must exist before Initialize, whose guard checks for it; it also feeds both service
            // locators.
            _xmlRegistersList = new XmlRegistersList(SDTGlobal.DeviceRegistersXmlPath);
            Initialize();
            // Mirrors the check in VitalsReceived, so validation starts after whichever of the two
            // arrives last.
            if (_vitalsReady && !_isDeviceValid && _directServiceLocator == null)
            {
                _directServiceLocator = new DirectAccessServiceLocator(this, _xmlRegistersList);
                ThreadPool.QueueUserWorkItem(o => ValidateDeviceAndExecuteViewIsVisibleConditions());
            }
        }

        /// <summary>
        /// On Primary/Secondary view state changed
        /// </summary>
        /// <param name="isPrimary"></param>
        private void SDTGlobal_PrimarySecondaryChanged(bool isPrimary)
        {
            // Passes the new primary/secondary state on to PrimarySecondaryChanged.
            PrimarySecondaryChanged(isPrimary);
        }

        /// <summary>
        /// Initialize when receive vitals and tabpage is loading
        /// </summary>
        private void Initialize()
        {
            // Proceeds only after both Load and vitals, and only once, because _servicesManager
            // stays set afterwards.
            if (_vitalsReady && _xmlRegistersList != null && _servicesManager == null)
            {
                // Assigned before the IsDisposed check, so a disposed page still counts as
                // initialized and is not rebuilt on a later call.
                _servicesManager = new ServiceLocator(this, _xmlRegistersList);
                if (IsDisposed)
                {
                    SDTLogger.Debug("SDTBaseTab page is disposed");
                    return;
                }
                // The validation thread may already have created the dialog service, and it is
                // reused here rather than replaced.
                if (_dialogService == null)
                {
                    _dialogService = new DialogService(this);
                }
                _mvpManager = new MVPManager(_servicesManager, _dialogService);

                // Configurations and the MVP manager are set up before any view is requested; the
                // info panel comes before the tab panel, which keeps a reference to it.
                AllocateViews();
                InitInfoPanel();
                InitTabPanel();
            }
        }

        /// <summary>
        /// Validation device. Visuals conditions
        /// </summary>
        private void ValidateDeviceAndExecuteViewIsVisibleConditions()
        {
            SDTLogger.Debug("ValidateDeviceAndExecuteViewIsVisibleConditions");
            // Callers normally create the locator before queuing this method; the method creates
            // one itself if none exists.
            if (_directServiceLocator == null)
            {
                _directServiceLocator = new DirectAccessServiceLocator(this, _xmlRegistersList);


            }

            if (_dialogService == null)
            {
                _dialogService = new DialogService(this);
            }

            Form activeForm = null;
            try
            {
                // BeginInvoke needs a form, so this polls in 10 ms steps until any form is open;
                // if none opens, the loop does not end.
                activeForm = Form.ActiveForm;
                while (activeForm == null)
                {
                    if (Application.OpenForms.Count > 0)
                    {
                        activeForm = Application.OpenForms[0];
                    }
                    else
                    {
                        Thread.Sleep(10);
                    }
                }
                //Show on main Form
                activeForm.BeginInvoke(new System.Windows.Forms.MethodInvoker(() => _dialogService.ShowProgressDialog("Defining external devices...", false)));

                // Progress 0...100 persent 30 for each [4] operation
                int progressPersent = 0;
                // One matching configuration that is not the CO11 device advances 30, 60, then 90,
                // and the final call sets 100; a second matching configuration would go on to 120,
                // 150 and 180, which UpdateProgress caps at 100.
                int progressStep = 30;

                // Direct access stays enabled only while validation talks to the device, and is
                // turned off again before the progress window closes.
                _directServiceLocator.IsAccessEnabled = true;
                // Reset so that only configurations accepting the device in this run mark it
                // valid.
                _isDeviceValid = false;
                foreach (Configuration configuration in _configurations)
                {
                    // Every configuration in the assembly is tried in turn; one that does not
                    // match leaves the result of an earlier matching configuration in place.
                    if (!configuration.ValidateDevice(_directServiceLocator))
                    {
                        continue;   //If device is not valid the checks if any others will be the correct device
                    }

                    SDTLogger.Debug("ValidateDevice = true");
                    _isDeviceValid = true;

                    if (SDTGlobal.DeviceId == CO11_DEVICE_ID)
                    {
                        if (CommunicationType == GlobalCommunication.CommunicationTypeEnum.ExtendedOpenbus)
                        {
                            SDTLogger.Debug("Connected device is CO11 and communication type is Openbus");
                            // Shown with DefaultDesktopOnly directly from the pool thread, not
                            // through the form; OK switches to Wired and moves on to the next
                            // configuration without reading channels for this one.
                            if(MessageBox.Show("CO11 doesn't support IB30 (Extended Openbus™) communication. Communication will be changed to Wired LCi™.", "Information", MessageBoxButtons.OKCancel, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly) == DialogResult.OK)
                            {
                                Context.Instance.ChangeCommunicationType(GlobalCommunication.CommunicationTypeEnum.Wired);
                            }
                            else
                            {
                                // Cancel closes the progress window and stops communication; this
                                // return skips the InitialViewFinished call at the end, though the
                                // finally block still disposes the locator.
                                activeForm.BeginInvoke(new System.Windows.Forms.MethodInvoker(() => _dialogService?.CloseProgressWindow()));
                                Context.Instance.StopOpenBusCommunication();
                                return;
                            }
                            continue;
                        }

                        // For this device, no external channels are marked, the activated channels
                        // are read directly, and the progress bar makes no intermediate steps and
                        // jumps to 100 at the end.
                        SDTGlobal.ExternalChannelDefined = new bool[8];
                        SDTLogger.Debug("Set ActivatedChannels");
                        SDTGlobal.ActivatedChannels = configuration.GetConfigurationChannels(_directServiceLocator);
                        SDTLogger.Debug("Activated channels defined: " + String.Join("|", SDTGlobal.ActivatedChannels.ToString()));
                    }
                    else
                    {
                        // Starts from the host's own value, which is replaced only when the
                        // configuration asks for a channel scan.
                        SDTGlobal.ExternalChannelDefined = this.ExternalChannelDefined;
                        if (configuration.ExternalChannelsForScan > 0)
                        {
                            (bool[] extChannelDefined, Dictionary<uint, ulong> pj2SwNumbers) = configuration.ScanForExternalChannels(_directServiceLocator, _dialogService);
                            this.ExternalChannelDefined = extChannelDefined;
                            this.Pj2SwNumbers = pj2SwNumbers;
                            SDTGlobal.ExternalChannelDefined = this.ExternalChannelDefined;
                            SDTGlobal.Pj2SwNumbers = this.Pj2SwNumbers;

                        }                        
                        SDTLogger.Debug("External channel defined: " + String.Join("|", SDTGlobal.ExternalChannelDefined.ToArray()));
                        progressPersent += progressStep;
                        UpdateProgress(_dialogService, activeForm, progressPersent);

                        // Device scanning is skipped when nothing is listed to scan or when the
                        // communication type is ExtendedOpenbus; the else branch only logs which
                        // reason applied.
                        if (configuration.DevicesForScan.Count > 0 && SDTGlobal.CommunicationType != GlobalCommunication.CommunicationTypeEnum.ExtendedOpenbus)
                        {
                            //clearing dictionary from previous config
                            SDTGlobal.ConnectedDevices.Clear();
                            foreach (var scannedDevice in configuration.ScanForDevices(_directServiceLocator, _dialogService))
                            {
                                // Each scanned entry's Value is looked up among the DevicesForScan
                                // keys; FirstOrDefault returns the default pair when none matches,
                                // so a scanned value 7 with no key 7 compares equal to default and
                                // is not recorded.
                                var res = configuration.DevicesForScan.FirstOrDefault(x => x.Key == scannedDevice.Value);
                                if (!res.Equals(default(KeyValuePair<ulong, Type>)))
                                {
                                    // A match is recorded under the name of the configured type,
                                    // with the scanned entry's Key as its value.
                                    SDTGlobal.ConnectedDevices.Add(res.Value.Name, scannedDevice.Key);
                                }
                            }
                            SDTLogger.Debug("External devices defined: " +
                                String.Join("|", SDTGlobal.ExternalChannelDefined.ToArray()));
                        }
                        else
                        {
                            string msg = configuration.DevicesForScan.Count == 0 ? "list of devices for scan is empty" : "communication type is ExtendedOpenbus";
                            SDTLogger.Debug("External devices was not scan, because of " + msg);
                        }

                        progressPersent += progressStep;
                        UpdateProgress(_dialogService, activeForm, progressPersent);
                        SDTLogger.Debug("Set ActivatedChannels");
                        // Channels are read after both scans, so they reflect any external
                        // channels found above.
                        SDTGlobal.ActivatedChannels = configuration.GetConfigurationChannels(_directServiceLocator);
                        SDTLogger.Debug("Activated channels defined: " + String.Join("|", SDTGlobal.ActivatedChannels.ToString()));

                        progressPersent += progressStep;
                        UpdateProgress(_dialogService, activeForm, progressPersent);

                    }

                }

                if (_isDeviceValid)
                {
                    // Runs only when at least one configuration accepted the device.
                    InitInfoPanelDevicePicture();
                }

                if (_isDeviceValid)
                {
                    // Device validation is completed
                    SDTLogger.Debug("Mark device as valid and ExecuteViewIsVisibleConditions");
                    // Runs only when at least one configuration accepted the device.
                    DataAccessor.Controller.GetInstance().MarkDeviceAsValid();

                    // Visibility conditions are evaluated through the direct locator while access
                    // is still enabled; views that change visibility raise events handled by
                    // _view_IsVisibleInButtonBarChanged, which marshals the change to the UI
                    // thread.
                    _mvpManager.ExecuteViewIsVisibleConditions(_directServiceLocator);
                    SDTLogger.Debug("Finish ExecuteViewIsVisibleConditions");

                }

                // Access is turned off before the final progress update and the closing of the
                // window.
                _directServiceLocator.IsAccessEnabled = false;

                UpdateProgress(_dialogService, activeForm, 100);
                Thread.Sleep(50);
                activeForm.BeginInvoke(new System.Windows.Forms.MethodInvoker(() => _dialogService?.CloseProgressWindow()));
            }
            catch (Exception ex)
            {
                // Any failure ends validation early; activeForm can still be null if the failure
                // came before a form was found, and then no close is queued.
                SDTLogger.Debug("ValidateDevice Exception:", ex);
                activeForm?.BeginInvoke(new System.Windows.Forms.MethodInvoker(() => _dialogService?.CloseProgressWindow()));
            }
            finally
            {
                SDTLogger.Debug("ValidateDeviceAndExecuteViewIsVisibleConditions: finalize and dispose servicelocator");
                // Disposing and nulling the locator lets a later Load or vitals call start a new
                // validation, provided the device was not marked valid.
                _directServiceLocator?.Dispose();
                _directServiceLocator = null;
            }

            SDTLogger.Debug("Fire event InitialViewFinished");
            // Reached after success and after a caught exception, but not after the Cancel return
            // above.
            SDTGlobal.InitialViewFinished();       //Event is send to view when background work is done, so UI can be updated
        }

        /// <summary>
        /// Update progress of loading
        /// </summary>
        /// <param name="dialogService"></param>
        /// <param name="activeForm"></param>
        /// <param name="persent"></param>
        private void UpdateProgress(DialogService dialogService, Form activeForm, int persent)
        {
            // The cap is applied inside the delegate on the form's thread: a value of 120 is shown
            // as 100.
            activeForm.BeginInvoke(new System.Windows.Forms.MethodInvoker(() => { if (persent > 100) persent = 100; dialogService.UpdateProgress(persent); }));
        }

        /// <summary>
        /// Load device picture to infopanel
        /// </summary>
        private void InitInfoPanelDevicePicture()
        {
            // Show the device picture only if exist
            if (string.IsNullOrEmpty(_xmlTabCollection.InfoPanelImages.DevicePicture)) { return; }

            // The picture file is relative to the view assembly directory and is loaded before any
            // UI thread involvement.
            Bitmap devicePicture = (Bitmap)Image.FromFile(Path.Combine(SDTGlobal.ViewDllDirectory, _xmlTabCollection.InfoPanelImages.DevicePicture));

            string deviceName = SDTGlobal.DeviceDisplayName;
            // Called from the validation thread; if the handle does not exist yet it waits 300 ms
            // once, and if the handle still does not exist afterwards the picture is not set.
            if(!IsHandleCreated)
            {
                Thread.Sleep(300);
            }
            // Only the device info panel shows a picture, so an Empty info panel type skips this
            // step.
            DeviceInfoPanel devInfoPanel = _infoPanel as DeviceInfoPanel;
            if (devInfoPanel != null && IsHandleCreated)
            {
                // Invoke blocks the validation thread until the UI thread has applied the name and
                // picture.
                Invoke(new Action(() =>
                {
                    devInfoPanel.SetDevice(deviceName, devicePicture);
                }));
            }
        }

        /// <summary>
        /// Initialize XMLTabCollection
        /// </summary>
        private void InitializeXmlCollection()
        {
            try
            {
                // The whole tab description, including help entries and panel pictures, comes from
                // this one file.
                _xmlTabCollection = XmlHelper.Deserialize<XmlTabCollection>(Path.Combine(SDTGlobal.ViewDllDirectory, TABS_XML_FILE_NAME));
            }
            catch (Exception ex)
            {
                SDTLogger.Debug("Parsing Tabs.xml: Exception:", ex);
                throw;
            }
        }

        /// <summary>
        /// Allocate View. Every configuration must be an initialize and all dictonaries for 
        /// unregistering from event was added to List
        /// </summary>
        private void AllocateViews()
        {
            // Each configuration is initialized with the register list and dialog service before
            // its registries are collected, and the MVP manager receives the configurations only
            // after every one of them is initialized.
            foreach (Configuration masterConfiguration in _configurations)
            {
                masterConfiguration.Initialize(_xmlRegistersList, _dialogService);
                foreach (IClearable registry in masterConfiguration.UpdateTypeDictionary)
                {
                    _typeRegistries.Add(registry);
                }
                foreach (IClearable registry in masterConfiguration.DataValueTypeDictionary)
                {
                    _typeRegistries.Add(registry);
                }
            }
            _mvpManager.Initialize(_configurations, _xmlTabCollection);
        }

        /// <summary>
        /// Initialize configuration array lenght by analyze the module
        /// </summary>
        private void InitializeConfigurationArray()
        {
            // Finds both direct and indirect subclasses; each found type must be concrete and have
            // a public parameterless constructor, or CreateInstance throws and construction fails.
            Type[] types = Assembly.GetExecutingAssembly().GetTypes().Where(i => i.IsSubclassOf(typeof(Configuration))).ToArray();
            _configurations = new Configuration[types.Length];
            for (int i = 0; i < types.Length; i++)
            {
                _configurations[i] = (Configuration)Activator.CreateInstance(types[i]);
            }
        }

        /// <summary>
        /// Initailize tab panel. Adding all view as tabPage in right panel
        /// </summary>
        private void InitTabPanel()
        {
            _tabPanel = new TabsPanel(SDTGlobal.ViewDllDirectory);
            // The tab panel receives the info panel created just before, so InitInfoPanel must run
            // first.
            _tabPanel.InfoPanel = _infoPanel;

            IEnumerable<SDTView> views = _mvpManager.GetViews();
            foreach (SDTView view in views)
            {
                // Subscriptions are removed again in DisposeControls.
                view.IsVisibleInButtonBarChanged += _view_IsVisibleInButtonBarChanged;
            }
            // Full type names become keys, so two views of the same type make ToDictionary throw.
            _tabControls = views.ToDictionary(i => i.GetType().ToString(), i => i);

            _tabPanel.SetTabs(_tabControls, _xmlTabCollection.GetTabsBtnImages());
            _tabPanel.TabChanged += _tabPanel_TabChanged;
            // _mainPanel is null after DisposeControls, and then the tab panel is not attached.
            if (_mainPanel != null)
            {
                _mainPanel.Controls.Add(_tabPanel);
            }
            _tabPanel.Dock = DockStyle.Fill;
        }

        /// <summary>
        /// Hide/show root button of MVP view
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void _view_IsVisibleInButtonBarChanged(object sender, SDTViewVisibilityChangedEventArgs e)
        {
            // Visibility can change on the validation thread, so the button update is marshalled
            // to this control's thread; the sender's full type name matches the _tabControls key.
            this.BeginInvoke(new Action(() =>
            {
                _tabPanel.ButtonBar.ShowHideButton(sender.GetType().ToString(), e.NewValue);
            }));
        }

        /// <summary>
        /// Control next tabPage should be shown
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void _tabPanel_TabChanged(object sender, CustomEventArgs<SDTView> e)
        {
            // The selected view arrives in the Paremeter property and becomes the MVP manager's
            // active view.
            _mvpManager.ActivateView(e.Paremeter);
        }

        /// <summary>
        /// Intialialize info panel type. Based on configuration
        /// </summary>
        private void InitInfoPanel()
        {
            // The last configuration in the array decides the panel type: Device then Empty gives
            // Empty, and no configurations leave Device.
            InfoPanelType infoPanelType = InfoPanelType.Device;

            foreach (Configuration masterConfiguration in _configurations)
            {
                infoPanelType = masterConfiguration.InfoPanelType;
            }

            SDTLogger.Debug(string.Format("InfoPanel type:{0}", infoPanelType));

            switch (infoPanelType)
            {
                case InfoPanelType.Device:
                    InitDeviceInfoPanel();
                    break;

                case InfoPanelType.Empty:
                    InitEmptyInfoPanel();
                    break;

                default:
                    // Any other value throws out of Initialize.
                    throw new Exception(string.Format("Unsupported InfoPanel type:{0}", infoPanelType));

            }
        }

        /// <summary>
        /// Init an empty info panel
        /// </summary>
        private void InitEmptyInfoPanel()
        {
            // The plain panel has no pictures and no PictureChanged handler, so
            // InitInfoPanelDevicePicture and DisposeControls skip it.
            InfoPanel infoPanel = new InfoPanel();
            infoPanel.TroubleshootButtonVisible = false;
            infoPanel.Dock = DockStyle.Fill;
            infoPanel.PdfPath = SDTGlobal.ViewDllDirectory;
            infoPanel.Helps = _xmlTabCollection.GetTabsInfo();
            _infoPanel = infoPanel;

            _rightPanel.Controls.Add(_infoPanel);
        }

        /// <summary>
        /// Init an Device info panel
        /// </summary>
        private void InitDeviceInfoPanel()
        {            
            // Returns without creating a panel if _rightPanel is gone, leaving _infoPanel null for
            // the tab panel.
            if (_rightPanel == null) { return; }

            string appImagePath = GetPictPath(InfoPictureType.Application);
            string logoPath = GetPictPath(InfoPictureType.Logo);

            DeviceInfoPanel infoPanel = new DeviceInfoPanel(appImagePath, logoPath);
            infoPanel.TroubleshootButtonVisible = false;
            infoPanel.Dock = DockStyle.Fill;
            infoPanel.PictureChanged += InfoPanel_PictureChanged;
            infoPanel.PdfPath = SDTGlobal.ViewDllDirectory;
            infoPanel.Helps = _xmlTabCollection.GetTabsInfo();
            _infoPanel = infoPanel;

            _rightPanel.Controls.Add(_infoPanel);
        }

        /// <summary>
        /// Get image file path for the InfoPanel picture is not full path.
        /// </summary>
        /// <param name="type">PictureType enum</param>
        /// <returns>Image file path</returns>
        private string GetPictPath(InfoPictureType type)
        {
            // A type other than Application or Logo keeps the empty string, which is then combined
            // with the directory.
            string imgPath = string.Empty;
            switch (type)
            {
                case InfoPictureType.Application:
                    imgPath = _xmlTabCollection.InfoPanelImages.AppPicture;
                    break;
                case InfoPictureType.Logo:
                    imgPath = _xmlTabCollection.InfoPanelImages.LogoPicture;
                    break;
            }
            // Relative names are resolved against the view assembly directory: "logo.png" becomes
            // that directory plus logo.png, while rooted paths are kept unchanged.
            if (!Path.IsPathRooted(imgPath))
            {
                imgPath = Path.Combine(SDTGlobal.ViewDllDirectory, imgPath);
            }
            return imgPath;
        }

        /// <summary>
        /// Control info panel picture change event. Save it to tabs.xml
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void InfoPanel_PictureChanged(object sender, PictureChangedEventArgs e)
        {
            // The chosen path is stored as given; a rooted path is later used as is by
            // GetPictPath.
            string newFilePath = e.FilePath;
            InfoPictureType type = e.FileType;
            switch (type)  //save the change to file
            {
                case InfoPictureType.Application:
                    _xmlTabCollection.InfoPanelImages.AppPicture = newFilePath;
                    break;

                case InfoPictureType.Logo:
                    _xmlTabCollection.InfoPanelImages.LogoPicture = newFilePath;
                    break;
            }
            // Rewrites the whole Tabs.xml with the in-memory collection, including the changed
            // picture.
            SaveTabs(_xmlTabCollection);
        }

        /// <summary>
        /// Save tabs collection to file
        /// </summary>
        /// <param name="tabsInfo"></param>
        private void SaveTabs(XmlTabCollection tabsInfo)
        {
            XmlHelper.Serialize<XmlTabCollection>(tabsInfo, Path.Combine(SDTGlobal.ViewDllDirectory, TABS_XML_FILE_NAME));
        }

        /// <summary>
        /// On change state of openbus connection
        /// </summary>
        /// <param name="state">connection status</param>
        public override void OpenbusStateChanged(Calvoro.CBIB.Public.Data.OpenbusConnectionStatus state)
        {
            // True only for AddAccept; every other status counts as not OK.
            SDTGlobal.IsOpenbusOk = state == Calvoro.CBIB.Public.Data.OpenbusConnectionStatus.AddAccept;
            base.OpenbusStateChanged(state);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Views and panels are released first, then the data controller is cleared, the
                // event handlers are removed, channels are reset to NotActivated, and each
                // configuration is cleaned.
                DisposeControls();

                DataAccessor.Controller.GetInstance().Clear();
                this.Load -= new EventHandler(SDTBaseTabPage_Load);
                SDTGlobal.PrimarySecondaryChanged -= SDTGlobal_PrimarySecondaryChanged;
                SDTGlobal.ActivatedChannels = ActiveChannels.NotActivated;
                foreach (Configuration configuration in _configurations)
                {
                    configuration.Clean();
                }
            }
            base.Dispose(disposing);
            // A full collection with a finalizer wait runs after each dispose, whether or not
            // disposing is true.
            GC.Collect();
            GC.WaitForPendingFinalizers();
        }


        private void DisposeControls()
        {
            // Dispose all Views
            if (_mvpManager != null)
            {
                // Only the view handlers are removed here; the views themselves are released
                // through _mvpManager.Dispose below.
                IEnumerable<SDTView> views = _mvpManager.GetViews();
                foreach (SDTView view in views)
                {
                    view.IsVisibleInButtonBarChanged -= _view_IsVisibleInButtonBarChanged;
                }
            }

            if (_tabPanel != null)
            {
                _tabPanel.TabChanged -= _tabPanel_TabChanged;
            }

            if (_infoPanel is DeviceInfoPanel deviceInfoPanel)
            {
                deviceInfoPanel.PictureChanged -= InfoPanel_PictureChanged;
            }

            if (_rightPanel != null)
            {
                // Every child control of each panel is disposed before the panel itself, and the
                // fields are nulled so InitTabPanel and InitDeviceInfoPanel can detect that they
                // are gone.
                foreach (Control ctAdd in _rightPanel.Controls)
                {
                    ctAdd.Dispose();
                }
                _rightPanel.Controls.Clear();
                _rightPanel.Dispose();
                _rightPanel = null;
            }

            if (_mainPanel != null)
            {
                foreach (Control ctAdd in _mainPanel.Controls)
                {
                    ctAdd.Dispose();
                }
                _mainPanel.Controls.Clear();
                _mainPanel.Dispose();
                _mainPanel = null;
            }


            //clear all registries of event after configurations was initialized
            foreach (IClearable registry in _typeRegistries)
            {
                registry.Clear();
            }
            _typeRegistries.Clear();

            // The null-conditional calls let this run when Initialize never got as far as creating
            // these services.
            _servicesManager?.Dispose();
            _dialogService?.Dispose();
            _directServiceLocator?.Dispose();
            _mvpManager?.Dispose();

            _servicesManager = null;
            _dialogService = null;
            _mvpManager = null;
        }

        #region IDataProvider Members
        public string[] SubscriptionParameters { get; set; }
        public event Action<Dictionary<string, ulong>> DataReady;
        /// <summary>
        /// Explicit interface implementation that reads and writes the base class SubscriptionMode.
        /// </summary>
        GlobalCommunication.SubscribtionMode? IDataProvider.SubscriptionMode
        {
            get
            {
                return base.SubscriptionMode;
            }
            set
            {
                base.SubscriptionMode = value;
            }
        }
        /// <summary>
        /// Hides the base member with the same name and forwards both get and set to it.
        /// </summary>
        public new GlobalCommunication.DataType ParameterDataType
        {
            get
            {
                return base.ParameterDataType;
            }
            set
            {
                base.ParameterDataType = value;
            }
        }

        public void StartSubscription(object sender, EventArgs e)
        {
            System.Diagnostics.Trace.WriteLine("SDTBaseTabPage StartSubscription");
            base.StartSubscription(sender, e);

            // The base start has already run; without a mode, a data type other than None, and at
            // least one parameter, no subscription request is sent.
            if (SubscriptionMode == null || ParameterDataType == GlobalCommunication.DataType.None || SubscriptionParameters == null || SubscriptionParameters.Length == 0)
            {
                return;
            }
            // The cast is valid because the null mode was rejected above.
            var rxResult = Context.Instance.StartSubscribtion((GlobalCommunication.SubscribtionMode)SubscriptionMode, ParameterDataType, SubscriptionParameters);
            if (rxResult == GlobalCommunication.ParameterResult.Ok)
            {
                return;
            }
            // Any result other than Ok undoes the base start.
            StopSubscribtion();
        }

        public void StopSubscribtion()
        {
            base.StopSubscribtion();
        }

        /// <summary>
        /// Forwards each data map to DataReady subscribers; with none attached, the map is dropped.
        /// </summary>
        protected override void handleDataReady(Dictionary<string, ulong> datamap)
        {
            if (DataReady != null)
            {
                DataReady(datamap);
            }
        }

        public bool LCIWriteData(string name, Dictionary<string, uint> data)
        {
            // Under ExtendedOpenbus this returns false without calling Context; otherwise it
            // returns the result of the write.
            return CommunicationType != GlobalCommunication.CommunicationTypeEnum.ExtendedOpenbus && Context.Instance.LCIWriteData(name, data);
        }

        public void SetPowerRequest(bool powerRequest)
        {
            // Power requests go out only for Wired or Cable communication; other types ignore the
            // call.
            if (CommunicationType == GlobalCommunication.CommunicationTypeEnum.Wired || CommunicationType == GlobalCommunication.CommunicationTypeEnum.Cable)
            {
                Context.Instance.LCISetPowerRequest(powerRequest);
            }
        }

        public void BreakReadData()
        {
            Context.Instance.BreakReadData();
        }
        #endregion
    }
}
