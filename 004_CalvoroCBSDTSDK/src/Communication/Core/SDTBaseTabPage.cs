/*
 * Builds a device tab page. Configuration types are found by reflection in this assembly, and the
 * tab layout comes from Tabs.xml. Presenters, views, the tab strip and the info panel are wired
 * once both the Load event and the vitals callback have run, in either order. After that, a
 * thread-pool job checks the connected device against each configuration in turn through a
 * direct-access service locator, scans external channels and devices, and writes the results into
 * SDTGlobal, which other code reads as shared state. A progress dialog is driven on the UI thread
 * through BeginInvoke. The data-provider members pass subscription, write and power requests on to
 * Context.Instance.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using GlobalCommunication;
using Calvoro.CB.SDT.SDK.Controls;
using Calvoro.CB.SDT.SDK.Logging;
using Calvoro.CB.SDT.SDK.MVP;
using Calvoro.CB.SDT.GUI.BaseTabPage;
using Calvoro.CB.SDT.SDK.Communication.Xml;
using Calvoro.CBIB.Public.Data;
using Calvoro.CB.SDT.Business;

namespace Calvoro.CB.SDT.SDK.Communication.Core
{
	internal class SDTBaseTabPage : BaseTabPage, IDataProvider
	{
		/// <summary>
		/// Tabs.xml is read from, and written back to, the folder that holds this assembly
		/// (SDTGlobal.ViewDllDirectory).
		/// </summary>
		private const string TABS_XML_FILE_NAME = "Tabs.xml";
		/// <summary>
		/// Set by the first Load only; together with _vitalsReady it decides whether Load or
		/// VitalsReceived queues device validation.
		/// </summary>
		private bool _tabPanelLoaded = false;

		private ServiceLocator _servicesManager;
		private DialogService _dialogService;
		private MVPManager _mvpManager;
		private Configuration[] _configurations;
		/// <summary>
		/// Holds each entry of every configuration's update-type and data-value-type dictionaries
		/// so that DisposeControls can clear them together.
		/// </summary>
		private List<IClearable> _typeRegistries;

		private TabsPanel _tabPanel;
		private InfoPanel _infoPanel;
		private Panel _rightPanel;
		private Panel _mainPanel;
		private XmlTabCollection _xmlTabCollection;
		/// <summary>
		/// Views are keyed by the full name of their runtime type; the same key names their button
		/// in _view_IsVisibleInButtonBarChanged.
		/// </summary>
		private Dictionary<string, SDTView> _tabControls;
		private XmlRegistersList _xmlRegistersList;
		/// <summary>
		/// Lives for one validation run only: it is created at the start of the run and disposed
		/// and nulled in that run's finally block.
		/// </summary>
		private DirectAccessServiceLocator _directServiceLocator;

		private bool _vitalsReady;
		/// <summary>
		/// Stays false until some configuration validates the device; while it is false, a later
		/// Load or VitalsReceived queues validation again.
		/// </summary>
		private bool _isDeviceValid;

		public SDTBaseTabPage()
		{
			InitializeComponent();
			Load += SDTBaseTabPage_Load;
			// The assembly folder must be set before InitializeXmlCollection, because the Tabs.xml
			// path is built from it.
			SDTGlobal.ViewDllDirectory = Path.GetDirectoryName(
				Assembly.GetExecutingAssembly().Location);
			_typeRegistries = new List<IClearable>();

			InitializeConfigurationArray();
			InitializeXmlCollection();
		}


		#region IAppReport implementation

		public override void VitalsReceived()
		{
			SDTLogger.Debug("VitalsReceived");
			SDTGlobal.DeviceName = DeviceName;
			SDTGlobal.DeviceDisplayName = DeviceDisplayName;
			SDTGlobal.CommunicationType = CommunicationType;
			SDTGlobal.IsLocalAuthorization = IsLocalAuthorization;
			SDTGlobal.AuthorizationNotSupported = AuthorizationNotSupported;
			_vitalsReady = true;

			// Initialize builds the views only once, while _servicesManager is null, so the first
			// call it gets after vitals arrive does the work.
			Initialize();
			if (_tabPanelLoaded)
			{
				if (!_isDeviceValid)
				{
					SDTLogger.Debug("VitalsReceived: validate device");
					// Validation blocks while it talks to the device, so it runs on a pool thread;
					// it is queued here only when Load has already run, and otherwise Load queues
					// it.
					ThreadPool.QueueUserWorkItem(o => ValidateDeviceAndExecuteViewIsVisibleConditions());
				}
			}
		}

		protected override void StopServices()
		{
			base.StopServices();
			if (_mvpManager != null && _mvpManager.ActivePresenter != null)
				_mvpManager.ActivePresenter.OnDeactivated();
		}
		#endregion

		#region Private methods

		private void SDTBaseTabPage_Load(object sender, EventArgs e)
		{
			// Load may fire more than once; only the first run copies device data into SDTGlobal.
			if (_tabPanelLoaded) return;
			_tabPanelLoaded = true;
			SDTGlobal.IsPrimary = IsPrimary;

			SDTGlobal.DevicePath = DevicePath;
			SDTGlobal.DeviceName = DeviceName;
			SDTGlobal.DeviceDisplayName = DeviceDisplayName;
			if (!string.IsNullOrEmpty(FwVersion))
			{
				// The version "3.12" gives major 3 and minor 12; all the text after the first dot
				// is parsed as the minor part.
				var dotIdx = FwVersion.IndexOf(".");
				SDTGlobal.FwVerMajor = uint.Parse(FwVersion.Substring(0, dotIdx));
				SDTGlobal.FwVerMinor = uint.Parse(FwVersion.Substring(dotIdx + 1));
			}
			SDTGlobal.PCPVersion = PCPMode.PCP2;
			SDTGlobal.CommunicationType = CommunicationType;
			SDTGlobal.IsLocalAuthorization = IsLocalAuthorization;
			SDTGlobal.AuthorizationNotSupported = AuthorizationNotSupported;
			// For DeviceName "Ab" this gives DevicePath/Ab/Ab.xml, the register file read by
			// XmlRegistersList below.
			SDTGlobal.DeviceRegistersXmlPath = Path.Combine(DevicePath,
				String.Format("{0}{1}{0}.xml", DeviceName, Path.DirectorySeparatorChar));

			SDTGlobal.DeviceNumber = DeviceNumber;
			SDTGlobal.DeviceId = DeviceId;
			SDTGlobal.UserEmail = UserEmail;

			SDTGlobal.ExternalChannelDefined = ExternalChannelDefined;
			SDTGlobal.Pj2SwNumbers = Pj2SwNumbers;

			SDTGlobal.PrimarySecondaryChanged += SDTGlobal_PrimarySecondaryChanged;

			_xmlRegistersList = new XmlRegistersList(SDTGlobal.DeviceRegistersXmlPath);
			Initialize();
			if (_vitalsReady && !_isDeviceValid)
				ThreadPool.QueueUserWorkItem(o => ValidateDeviceAndExecuteViewIsVisibleConditions());
		}

		private void SDTGlobal_PrimarySecondaryChanged(bool isPrimary)
		{
			PrimarySecondaryChanged(isPrimary);
		}

		/// <summary>
		/// Needs vitals first. The order matters: AllocateViews initializes the MVP manager,
		/// InitInfoPanel creates _infoPanel, and InitTabPanel then hands that panel to the tab
		/// strip.
		/// </summary>
		private void Initialize()
		{
			if (_vitalsReady)
			{
				if (_servicesManager == null)
				{
					_servicesManager = new ServiceLocator(this, _xmlRegistersList);
					// If the page was disposed in the meantime, nothing more is built; the service
					// locator stays assigned, so later calls skip the whole block.
					if (IsDisposed)
					{
						SDTLogger.Debug("SDTBaseTab page is disposed");
						return;
					}

					if (_dialogService == null)
						_dialogService = new DialogService(this);

					_mvpManager = new MVPManager(_servicesManager, _dialogService);

					AllocateViews();
					InitInfoPanel();
					InitTabPanel();
				}
			}
		}

		/// <summary>
		/// Runs on a pool thread, so all UI work goes through BeginInvoke on a form it finds, or
		/// through Invoke on this control.
		/// </summary>
		private void ValidateDeviceAndExecuteViewIsVisibleConditions()
		{
			SDTLogger.Debug("ValidateDeviceAndExecuteViewIsVisibleConditions");

			if (_directServiceLocator == null)
				_directServiceLocator = new DirectAccessServiceLocator(this, _xmlRegistersList);

			if (_dialogService == null)
				_dialogService = new DialogService(this);

			Form activeForm = null;
			try
			{
				activeForm = Form.ActiveForm;
				//somthing has uncorrect with Form.ActiveForm. It begin some times return null
				while (activeForm == null)
				{
					if (Application.OpenForms.Count > 0)
						activeForm = Application.OpenForms[0];
					else
						Thread.Sleep(10);

				}

				activeForm.BeginInvoke((System.Windows.Forms.MethodInvoker)delegate ()
					{
						_dialogService.ShowProgressDialog("Defining external devices...", false);
					});

				// Each matching configuration adds 30 three times, reaching 90; with two matches
				// the values 120, 150 and 180 are capped to 100 by UpdateProgress, and the final
				// call sets 100 in any case.
				int progressMarker = 0;
				int progressIncrease = 30;

				// Direct access is enabled only for this run and is switched off once the view
				// conditions have run.
				_directServiceLocator.IsAccessEnabled = true;
				_isDeviceValid = false;
				foreach (var c in _configurations)
				{
					if (!c.ValidateDevice(_directServiceLocator))
					{
						// A configuration that does not match leaves the result of an earlier
						// matching configuration in place.
						SDTLogger.Debug("ValidateDevice = false");
					}
					else
					{
						SDTLogger.Debug("ValidateDevice = true");
						_isDeviceValid = true;
						// CO11
						if (SDTGlobal.DeviceId == 9732ul)
						{
							// Over Openbus the user chooses what happens to this device: OK
							// switches communication to LCi, and Cancel closes the progress dialog
							// and stops Openbus.
							if (CommunicationType == CommunicationTypeEnum.Openbus)
							{
								SDTLogger.Debug("Connected device is CO11 and communication type is Openbus");
								if (MessageBox.Show(
										"CO11 doesn't support IB30 (Extended Openbus™) communication. Communication will be changed to Wired LCi™.",
										"Information",
										MessageBoxButtons.OKCancel,
										MessageBoxIcon.Information,
										MessageBoxDefaultButton.Button1,
										MessageBoxOptions.DefaultDesktopOnly) == DialogResult.OK)
								{
									Context.Instance.ChangeCommunicationType(CommunicationTypeEnum.LCi);
								}
								else
								{
									activeForm.BeginInvoke((System.Windows.Forms.MethodInvoker)delegate ()
										{
											_dialogService?.CloseProgressWindow();
										});
									Context.Instance.StopOpenBusCommunication();
									// Returning here skips the remaining configurations and
									// InitialViewFinished, while the finally block still disposes
									// the direct locator.
									return;
								}
							}
							else
							{
								// Over other communication types this device gets eight cleared
								// external-channel flags and no channel or device scan.
								SDTGlobal.ExternalChannelDefined = new bool[8];
								SDTLogger.Debug("Set ActivatedChannels");
								SDTGlobal.ActivatedChannels = c.GetConfigurationChannels(_directServiceLocator);
								SDTLogger.Debug("Activated channels defined: " + String.Join("|", SDTGlobal.ActivatedChannels.ToString()));
							}
						}
						else
						{
							SDTGlobal.ExternalChannelDefined = ExternalChannelDefined;
							if (c.ExternalChannelsForScan > 0)
							{
								// Item1 holds the channel flags and Item2 the numbers kept in
								// Pj2SwNumbers; both the page properties and SDTGlobal receive
								// them.
								var result = c.ScanForExternalChannels(_directServiceLocator, _dialogService);
								ExternalChannelDefined = result.Item1;
								Pj2SwNumbers = result.Item2;
								SDTGlobal.ExternalChannelDefined = ExternalChannelDefined;
								SDTGlobal.Pj2SwNumbers = Pj2SwNumbers;
							}
							SDTLogger.Debug("External channel defined: " + String.Join("|", SDTGlobal.ExternalChannelDefined.ToArray()));
							progressMarker += progressIncrease;
							UpdateProgress(_dialogService, activeForm, progressMarker);

							if (c.DevicesForScan.Count > 0 && SDTGlobal.CommunicationType != CommunicationTypeEnum.Openbus)
							{
								//Clear for NIM, because of ComType not supported it.
								SDTGlobal.ConnectedDevices.Clear();

								var deviceNames = c.ScanForDevices(_directServiceLocator, _dialogService);

								foreach (var res in deviceNames)
								{
									// Each result's Value is looked up among the DevicesForScan
									// keys. A miss yields the default pair and is skipped; a hit
									// stores res.Key in ConnectedDevices under the matching type's
									// name.
									var device = c.DevicesForScan.FirstOrDefault(x => x.Key == res.Value);
									if (!device.Equals(default(KeyValuePair<ulong, Type>)))
									{
										SDTGlobal.ConnectedDevices.Add(device.Value.Name, res.Key);
									}
								}
								SDTLogger.Debug("External devices defined: " + String.Join("|", SDTGlobal.ExternalChannelDefined.ToArray()));
							}
							else
							{
								string reason = c.DevicesForScan.Count == 0? "list of devices for scan is empty": "communication type is ExtendedOpenbus";
								SDTLogger.Debug("External devices was not scan, because of " + reason);
							}
							progressMarker += progressIncrease;
							UpdateProgress(_dialogService, activeForm, progressMarker);

							SDTLogger.Debug("Set ActivatedChannels");
							SDTGlobal.ActivatedChannels = c.GetConfigurationChannels(_directServiceLocator);
							SDTLogger.Debug("Activated channels defined: " + String.Join("|", SDTGlobal.ActivatedChannels.ToString()));
							progressMarker += progressIncrease;
							UpdateProgress(_dialogService, activeForm, progressMarker);
						}
					}
				}

				if (_isDeviceValid)
				{
					InitInfoPanelDevicePicture();
				}


				if (_isDeviceValid)
				{
					SDTLogger.Debug("Mark device as valid and ExecuteViewIsVisibleConditions");
					DataAccessor.Controller.GetInstance().MarkDeviceAsValid();
					// The view visibility conditions are evaluated through the direct locator
					// while its access is still enabled.
					_mvpManager.ExecuteViewIsVisibleConditions(_directServiceLocator);
					SDTLogger.Debug("Finish ExecuteViewIsVisibleConditions");
				}
				_directServiceLocator.IsAccessEnabled = false;

				UpdateProgress(_dialogService, activeForm, 100);
				Thread.Sleep(50);
				activeForm.BeginInvoke((System.Windows.Forms.MethodInvoker)delegate ()
					{
						_dialogService?.CloseProgressWindow();
                    });
            }
            catch (Exception ex)
			{
				// Any failure closes the progress dialog; the null check covers a failure that
				// happens before a form was found.
				SDTLogger.Debug("ValidateDevice Exception:", ex);
				activeForm?.BeginInvoke((System.Windows.Forms.MethodInvoker)delegate ()
					{
						_dialogService?.CloseProgressWindow();
					});
			}

			finally
			{
				SDTLogger.Debug("ValidateDeviceAndExecuteViewIsVisibleConditions: finalize and dispose servicelocator");

				if(_directServiceLocator != null)
					_directServiceLocator.Dispose();
				_directServiceLocator = null;
			}
			SDTLogger.Debug("Fire event InitialViewFinished");
			// Fired after both success and a caught failure, but not on the cancel return above.
			SDTGlobal.InitialViewFinished();
		}

		/// <summary>
		/// Queued on the form's UI thread; a percentage above 100 is cut to 100 before it reaches
		/// the dialog.
		/// </summary>
		private void UpdateProgress(DialogService dialogService, Form activeForm, int persent)
		{
			activeForm.BeginInvoke((System.Windows.Forms.MethodInvoker)delegate ()
				{
					if (persent > 100)
						persent = 100;

					dialogService.UpdateProgress(persent);
				});
		}

		/// <summary>
		/// Loads the configured device picture from the assembly folder and gives it to the device
		/// info panel on the UI thread; if no picture is configured, nothing changes.
		/// </summary>
		private void InitInfoPanelDevicePicture()
		{
			if (string.IsNullOrEmpty(_xmlTabCollection.InfoPanelImages.DevicePicture))
				return;

			var image = (Bitmap)Image.FromFile(Path.Combine(SDTGlobal.ViewDllDirectory,
							_xmlTabCollection.InfoPanelImages.DevicePicture));

			string deviceName = SDTGlobal.DeviceDisplayName;

			// Called from the pool thread, so it waits once for 300 ms if the handle does not
			// exist yet; if the handle is still missing, the picture is not set.
			if (!IsHandleCreated)
			{
				Thread.Sleep(300);
			}


			var devInfoPanel = _infoPanel as DeviceInfoPanel;
			if (devInfoPanel != null && IsHandleCreated)
				Invoke(new Action(() => devInfoPanel.SetDevice(deviceName, image)));
		}



		private void InitializeXmlCollection()
		{
			try
			{
				_xmlTabCollection = XmlHelper.Deserialize<XmlTabCollection>(Path.Combine(SDTGlobal.ViewDllDirectory, TABS_XML_FILE_NAME));
			}
			catch (Exception ex)
			{
				SDTLogger.Debug("Parsing Tabs.xml: Exception:", ex);
				// Rethrown so that construction fails rather than going on without a tab
				// collection.
				throw;
			}

		}

		/// <summary>
		/// Each configuration is initialized with the register list and dialog service before all
		/// of them, with the tab layout, are passed to the MVP manager.
		/// </summary>
		private void AllocateViews()
		{
			foreach (var config in _configurations)
			{
				config.Initialize(_xmlRegistersList, _dialogService);

				//register typedictionaries for smooth disposing
				foreach (var updateTypeEntry in config.UpdateTypeDictionary)
					_typeRegistries.Add(updateTypeEntry);

				foreach (var dataValueTypeEntry in config.DataValueTypeDictionary)
					_typeRegistries.Add(dataValueTypeEntry);
			}
			_mvpManager.Initialize(_configurations, _xmlTabCollection);
		}

		private void InitializeConfigurationArray()
		{
			var assembly = Assembly.GetExecutingAssembly();
			// Every type in this assembly that derives from Configuration is created through its
			// parameterless constructor, in the order GetTypes returns them.
			var types = assembly.GetTypes().Where(i => i.IsSubclassOf(typeof(Configuration))).ToArray();
			_configurations = new Configuration[types.Length];
			for (int i = 0; i < types.Length; i++)
				_configurations[i] = (Configuration)Activator.CreateInstance(types[i]);
		}

		private void InitTabPanel()
		{
			_tabPanel = new TabsPanel(SDTGlobal.ViewDllDirectory);
			_tabPanel.InfoPanel = _infoPanel;
			var views = _mvpManager.GetViews();
			foreach (var view in views)
				view.IsVisibleInButtonBarChanged += _view_IsVisibleInButtonBarChanged;
			// ToDictionary throws on a duplicate key, so each view must be of a distinct type.
			_tabControls = views.ToDictionary(i => i.GetType().ToString(), i => i);
			_tabPanel.SetTabs(_tabControls, _xmlTabCollection.GetTabsBtnImages());
			_tabPanel.TabChanged += _tabPanel_TabChanged;
			if (_mainPanel != null)
				_mainPanel.Controls.Add(_tabPanel);
			_tabPanel.Dock = DockStyle.Fill;
		}

		private void _view_IsVisibleInButtonBarChanged(object sender, SDTViewVisibilityChangedEventArgs e)
		{
			// BeginInvoke queues the change on this control's UI thread; the sender's type name
			// picks the button.
			BeginInvoke(new Action(() => _tabPanel.ButtonBar.ShowHideButton(sender.GetType().ToString(), e.NewValue)));
		}

		private void _tabPanel_TabChanged(object sender, CustomEventArgs<SDTView> e)
		{
			_mvpManager.ActivateView(e.Paremeter);
		}

		/// <summary>
		/// The last configuration in _configurations decides the panel type; with none, the Device
		/// default stays, and any unhandled value throws.
		/// </summary>
		private void InitInfoPanel()
		{
			// init flag means that in configurations not found concrete one
			InfoPanelType infoType = InfoPanelType.Device;
			foreach (var c in _configurations)
				infoType = c.InfoPanelType;

			SDTLogger.Debug(String.Format("InfoPanel type:{0}", infoType));

			switch (infoType)
			{
				case InfoPanelType.Device:
					InitDeviceInfoPanel();
					break;
				case InfoPanelType.Empty:
					InitEmptyInfoPanel();
					break;
				default:
					throw new Exception(String.Format("Unsupported InfoPanel type:{0}",
						infoType));
			}
		}

		private void InitEmptyInfoPanel()
		{
			// The local shadows the field, which is set only after the panel is fully configured.
			var _infoPanel = new InfoPanel();
			_infoPanel.TroubleshootButtonVisible = false;
			_infoPanel.Dock = DockStyle.Fill;
            _infoPanel.PdfPath = SDTGlobal.ViewDllDirectory;
            _infoPanel.Helps = _xmlTabCollection.GetTabsInfo();
            this._infoPanel = _infoPanel;
			_rightPanel.Controls.Add(_infoPanel);
		}

		private void InitDeviceInfoPanel()
		{
			// Without the right panel no info panel is created, and _infoPanel stays null.
			if (_rightPanel == null)
				return;

			// later there is no way obtain current device number and tab collection, so saving here
			var appPicture = GetPictPath(InfoPictureType.Application);
			var logoPicture = GetPictPath(InfoPictureType.Logo);

			var _infoPanel = new DeviceInfoPanel(appPicture, logoPicture);
			_infoPanel.TroubleshootButtonVisible = false;
			_infoPanel.Dock = DockStyle.Fill;
			_infoPanel.PictureChanged += InfoPanel_PictureChanged;
            _infoPanel.PdfPath = SDTGlobal.ViewDllDirectory;
            _infoPanel.Helps = _xmlTabCollection.GetTabsInfo();
            this._infoPanel = _infoPanel;
			_rightPanel.Controls.Add(_infoPanel);
		}

		/// <summary>
		/// Relative paths are resolved against the assembly folder and rooted paths are returned
		/// unchanged; an unmatched type gives an empty path, which combines to the folder itself.
		/// </summary>
		private string GetPictPath(InfoPictureType type)
		{
			string path = String.Empty;
			switch (type)
			{
				case InfoPictureType.Application:
					path = _xmlTabCollection.InfoPanelImages.AppPicture;
					break;
				case InfoPictureType.Logo:
					path = _xmlTabCollection.InfoPanelImages.LogoPicture;
					break;
			}
			if (!Path.IsPathRooted(path))
			{
				path = Path.Combine(SDTGlobal.ViewDllDirectory, path);
			}
			return path;
		}

		/// <summary>
		/// Stores the chosen picture path in the tab layout and writes Tabs.xml back at once, so
		/// the choice persists.
		/// </summary>
		private void InfoPanel_PictureChanged(object sender, PictureChangedEventArgs e)
		{
			var filePath = e.FilePath;
			switch (e.FileType)
			{
				case InfoPictureType.Logo:
					_xmlTabCollection.InfoPanelImages.LogoPicture = filePath;
					break;
				case InfoPictureType.Application:
					_xmlTabCollection.InfoPanelImages.AppPicture = filePath;
					break;
			}
			SaveTabs(_xmlTabCollection);
		}

		private void SaveTabs(XmlTabCollection tabsInfo)
		{
			XmlHelper.Serialize(tabsInfo, Path.Combine(SDTGlobal.ViewDllDirectory, TABS_XML_FILE_NAME));
		}


		public override void OpenbusStateChanged(OpenbusConnectionStatus state)
		{
			SDTGlobal.IsOpenbusOk = (state == OpenbusConnectionStatus.Available);
			base.OpenbusStateChanged(state);
		}
		/// <summary>
		/// Освобождение неуправляемых ресурсов
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			// Handlers are removed, shared data cleared, ActivatedChannels reset and
			// configurations cleaned only on explicit disposal; a full garbage collection follows
			// in both cases.
			if (disposing)
			{
				DisposeControls();
				DataAccessor.Controller.GetInstance().Clear();
				Load -= new EventHandler(SDTBaseTabPage_Load);
				SDTGlobal.PrimarySecondaryChanged -= SDTGlobal_PrimarySecondaryChanged;

				SDTGlobal.ActivatedChannels = ActiveChannels.NotActivated;
				foreach (var config in _configurations)
					config.Clean();
			}
			base.Dispose(disposing);

			GC.Collect();
			GC.WaitForPendingFinalizers();
		}

		/// <summary>
		/// Unsubscribes the view, tab and picture events before disposing both panels and their
		/// child controls, then clears the registered dictionaries and disposes the services.
		/// </summary>
		private void DisposeControls()
		{
			if (_mvpManager != null)
			{
				var views = _mvpManager.GetViews();
				foreach (var view in views)
					view.IsVisibleInButtonBarChanged -= _view_IsVisibleInButtonBarChanged;
			}
			if (_tabPanel != null)
				_tabPanel.TabChanged -= _tabPanel_TabChanged;
			var deviceInfoPanel = _infoPanel as DeviceInfoPanel;
			if (deviceInfoPanel != null)
				deviceInfoPanel.PictureChanged -= InfoPanel_PictureChanged;

			if (_rightPanel != null)
			{
				foreach (var item in _rightPanel.Controls)
				{
					var control = item as Control;
					control?.Dispose();
				}
				_rightPanel.Controls.Clear();
				_rightPanel.Dispose();
				_rightPanel = null;
			}

			if (_mainPanel != null)
			{
				foreach (var item in _mainPanel.Controls)
				{
					var control = item as Control;
					control?.Dispose();
				}
				_mainPanel.Controls.Clear();
				_mainPanel.Dispose();
				_mainPanel = null;
			}

			//clear all dictionaries
			foreach (var reg in _typeRegistries)
				reg.Clear();

			_typeRegistries.Clear();

			if (_servicesManager != null)
				_servicesManager.Dispose();

			if (_dialogService != null)
				_dialogService.Dispose();

			if (_directServiceLocator != null)
				_directServiceLocator.Dispose();

			if (_mvpManager != null)
				_mvpManager.Dispose();

			_servicesManager = null;
			_dialogService = null;
			_mvpManager = null;
		}
		/// <summary>
		/// The right panel is 165 wide and docked right, and the main panel fills the remaining 976
		/// of the 1141-wide page.
		/// </summary>
		private void InitializeComponent()
		{
			this._rightPanel = new System.Windows.Forms.Panel();
			this._mainPanel = new System.Windows.Forms.Panel();
			this.SuspendLayout();
			// 
			// _rightPanel
			// 
			this._rightPanel.Dock = System.Windows.Forms.DockStyle.Right;
			this._rightPanel.Location = new System.Drawing.Point(976, 0);
			this._rightPanel.Name = "_rightPanel";
			this._rightPanel.Size = new System.Drawing.Size(165, 500);
			this._rightPanel.TabIndex = 0;
			// 
			// _mainPanel
			// 
			this._mainPanel.Dock = System.Windows.Forms.DockStyle.Fill;
			this._mainPanel.Location = new System.Drawing.Point(0, 0);
			this._mainPanel.Name = "_mainPanel";
			this._mainPanel.Size = new System.Drawing.Size(976, 500);
			this._mainPanel.TabIndex = 1;
			// 
			// SDTBaseTabPage
			// 
			this.Controls.Add(this._mainPanel);
			this.Controls.Add(this._rightPanel);
			this.Name = "SDTBaseTabPage";
			this.Size = new System.Drawing.Size(1141, 500);
			this.ResumeLayout(false);
		}


		#endregion


		#region Dnd Implementation

		public string[] SubscriptionParameters { get; set; }

		public DataType ParameterDataType
		{
			get { return base.ParameterDataType; }
			set { base.ParameterDataType = value; }
		}

		SubscribtionMode? IDataProvider.SubscriptionMode
		{
			get { return base.SubscriptionMode; }
			set { base.SubscriptionMode = value; }
		}

		/// <summary>
		/// After the base call, the Context subscription starts only when there is a mode, a
		/// non-raw data type and at least one parameter; any result other than Success stops it
		/// again.
		/// </summary>
		public void StartSubscription(object sender, EventArgs e)
		{
			Trace.WriteLine("SDTBaseTabPage StartSubscription");
			base.StartSubscription(sender, e);
            if (SubscriptionMode == null || ParameterDataType == DataType.Raw || SubscriptionParameters == null || SubscriptionParameters.Length == 0)
				return;
            var subscriptionResult = Context.Instance.StartSubscribtion(SubscriptionMode.Value, ParameterDataType, SubscriptionParameters);

            if (subscriptionResult == ParameterResult.Success)
				return;

		    StopSubscribtion();
		}

		public void StopSubscribtion()
		{
			base.StopSubscribtion();
		}

		protected override void handleDataReady(Dictionary<string, ulong> datamap)
		{
			if (DataReady != null)
				DataReady(datamap);
		}

		public bool LCIWriteData(string name, Dictionary<string, uint> data)
		{
			// Over Openbus no write is attempted and false is returned.
			if (CommunicationType != CommunicationTypeEnum.Openbus)
				return Context.Instance.LCIWriteData(name, data);
			return false;
		}

		public void SetPowerRequest(bool powerRequest)
		{
			// The power request is sent only over LCi; other communication types ignore it.
			if (CommunicationType == CommunicationTypeEnum.LCi)
				Context.Instance.LCISetPowerRequest(powerRequest);
		}

		/// <summary>
		/// Force breaking mechanism, which had been using in blocking mode on Communication layer
		/// Use in cases when closing linakview, when removing device from the bus
		/// </summary>
		public void BreakReadData()
		{
			Context.Instance.BreakReadData();
		}

		/// <summary>
		/// Raised from handleDataReady with the received map, and only when there are subscribers.
		/// </summary>
		public event Action<Dictionary<string, ulong>> DataReady;

		#endregion

	}
}
