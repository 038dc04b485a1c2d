/*
 * Context is one shared object that sends application requests to one of four transport backends
 * and passes their events back to UI subscribers and the active tab page. CommunicationType picks
 * the backend: OpenBus, cable, BLE or remote access. StartCommunication subscribes Context
 * handlers to the chosen backend's static events and starts its handler. The matching Stop method
 * removes those subscriptions, and StopCommunication stops all four backends at once.
 * Connection-state reports update ConnectionInfo and raise ConnectionStateChanged, plus
 * ConfigurationChanged when the link enters or leaves Connected. ApplicationPath must be set
 * first, because the file paths that Configuration, ExtendedOpenbusOptions and Options depend on
 * are derived from it.
 */
using GlobalCommunication;
using LCICommunicationInterface;
using Calvoro.CB.SDT.Business.Base;
using Calvoro.CB.SDT.GUI.BaseTabPage;
using Calvoro.CB.SDT.Utils;
using Calvoro.CBIB.Public;
using Calvoro.CBIB.Public.Data;
using RemoteAcceessCommunication;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;

namespace Calvoro.CB.SDT.Business
{
    /// <summary>
    /// Instances cannot be created from outside, so all state and event subscriptions live on the
    /// single Instance object. Several static members read Instance.CommunicationType to choose
    /// their backend.
    /// </summary>
    public sealed class Context : IAsyncDisposable
    {
        /// <summary>
        /// Created eagerly when the class is first used. The private constructor only logs and
        /// stores the assembly version for the OpenBus handler start.
        /// </summary>
        private static readonly Context _instance = new Context();

        /// <summary>
        /// Holds the last requested auto-detect state. The AutoDetect setter restarts or stops the
        /// scan every time it is assigned, even when this value does not change.
        /// </summary>
        private bool _autoDetect;

        /// <summary>
        /// Lazily loaded cache for the ExtendedOpenbusOptions getter. It stays null while the file
        /// is missing or invalid, so each later read tries to load it again.
        /// </summary>
        private ExtendedOpenbusOptions _extendedOpenbusOptions;
        /// <summary>
        /// Starts as an empty Options object. GetOptions copies its values into properties, while
        /// WorkOffline and ChangeCommunicationType write back into it and set IsDirty.
        /// </summary>
        private Options _options = new Options();


        private Configuration _configuration;

        private bool _workOffLine;

        /// <summary>
        /// Raised only when BaseTabPage_PrimarySecondaryChanged is called, which passes the flag
        /// through unchanged.
        /// </summary>
        public delegate void OnPrimarySecondaryChanged(bool isPrimary);
        public event OnPrimarySecondaryChanged PrimarySecondaryChanged;

        public delegate void VoidNoParameterEventHandler();
        /// <summary>
        /// ConfigurationChanged is raised by the Configuration setter after Initialize, and by
        /// OnConnectionStateChanged when the link enters or leaves Connected.
        /// </summary>
        public event VoidNoParameterEventHandler ConfigurationChanged;
        public event VoidNoParameterEventHandler ConnectionStateChanged;
        public event VoidNoParameterEventHandler OpenbusStateChanged;
        public event VoidNoParameterEventHandler StatusMsgChanged;

        /// <summary>
        /// Static, unlike UserName, so it can be read without going through Instance.
        /// </summary>
        public static string UserEmail { get; set; }
        public string UserName { get; set; }

        public bool WriteAccess { get; set; }

        private string _applicationPath;


        public string ApplicationPath 
        {
            get
            {
                return _applicationPath;
            }

            set
            {
                // Setting the root also derives every dependent path. For "C:\App" this gives
                // "C:\App\Configurations", "C:\App\Devices", "C:\App\Options.xml" and
                // "C:\App\Devices\AutoScan\ExtendedOpenbusOptions.xml". A null value makes
                // Path.Combine throw.
                _applicationPath = value;
                ConfigurationPath = Path.Combine(value, "Configurations");
                DevicePath = Path.Combine(value, "Devices");
                OptionsFilename = Path.Combine(value, "Options.xml");
                // Built from DevicePath, so this line must stay after DevicePath is assigned.
                ExtendedOpenbusOptionsFilename = Path.Combine(DevicePath, Path.Combine("AutoScan", "ExtendedOpenbusOptions.xml"));
            }
        }

        public string ConfigurationPath { get; private set; }

        public string DevicePath { get; private set; }
        public string OptionsFilename { get; private set; }
        public string ExtendedOpenbusOptionsFilename { get; private set; }

        private BaseTabPage _activeTabPage;


        public BaseTabPage ActiveTabPage
        {
            get
            {
                return _activeTabPage;
            }
            set
            {
                // The two request events are moved from the old page to the new one, so only the
                // active page can set parameters or stop subscriptions on the backend. Assigning
                // the same page removes the handlers and adds them again, which avoids double
                // handlers.
                if (_activeTabPage != null)
                {
                    _activeTabPage.SetParameterEvent -= OnSetParameter;
                    _activeTabPage.StopSubscriptionEvent -= OnStopSubscription;
                }
                _activeTabPage = value;

                if (_activeTabPage != null)
                {
                    _activeTabPage.SetParameterEvent += OnSetParameter;
                    _activeTabPage.StopSubscriptionEvent += OnStopSubscription;
                }
            }
        }

        /// <summary>
        /// Clears every subscription on the current backend when the active page asks to stop. Any
        /// other CommunicationType value does nothing.
        /// </summary>
        private void OnStopSubscription(object sender, EventArgs e)
        {
            switch (CommunicationType)
            {
                case CommunicationTypeEnum.OpenBus:
                    CalvoroAsyncDataInterface.RemoveAllSubscribtions();
                    break;
                case CommunicationTypeEnum.Cable:
                    LCIConnectionInterface.RemoveAllSubscribtions();
                    break;
                case CommunicationTypeEnum.BLE:
                    BLEConnectionInterface.RemoveAllSubscribtions();
                    break;
                case CommunicationTypeEnum.RemoteAccess:
                    RemoteAccessInterface.RemoveAllSubscribtions();
                    break;
            }
        }

        /// <summary>
        /// Sends a parameter write from the active page to the current backend. OpenBus accepts
        /// only a uint value: 5u is forwarded, but a boxed int 5 is skipped. Cable and BLE pass the
        /// object through as is, and remote access has no case here.
        /// </summary>
        private void OnSetParameter(DataType type, string param, object value)
        {
            switch (CommunicationType)
            {
                case CommunicationTypeEnum.OpenBus:
                    if (value is uint uvalue)
                    {
                        CalvoroAsyncDataInterface.SetParameter(type, param, uvalue);
                    }
                    break;
                case CommunicationTypeEnum.Cable:
                    LCIConnectionInterface.SetParameter(type, param, value);
                    break;
                case CommunicationTypeEnum.BLE:
                    BLEConnectionInterface.SetParameter(type, param, value);
                    break;
            }
        }


        /// <summary>
        /// A plain property: assigning it does not stop or start any backend.
        /// ChangeCommunicationType does the full stop, switch and restart, and GetOptions may set
        /// it from Options.
        /// </summary>
        public CommunicationTypeEnum CommunicationType { get; set; }


        public ConnectionInfo ConnectionInfo { get; private set; }

        public RemoteAccessInfo RemoteAccessInfo { get; private set; }

        public OpenbusConnectionInfo OpenbusInfo { get; private set; }

        public string StatusMsg { get; private set; }

        private uint _majorVersion;
        private uint _minorVersion;


        public static Context Instance
        {
            get
            {
                return _instance;
            }
        }

        public static void GetAppVersion(out uint major, out uint minor)
        {
            Version value = Assembly.GetExecutingAssembly().GetName().Version;
            if (value != null)
            {
                major = (uint)value.Major;
                minor = (uint)value.Minor;
            }
            else
            {
                major = 0;
                minor = 0;
            }
        }

        /// <summary>
        /// Stores the version in fields so StartCommunicationWithOpenBus can pass it to the handler
        /// on every start.
        /// </summary>
        private Context()
        {
            Utils.Trace.WriteInfo(GetType().Name, MethodBase.GetCurrentMethod().Name);

            GetAppVersion(out var major, out var minor);

            _majorVersion = major;
            _minorVersion = minor;
        }



        /// <summary>
        /// Stops only the backend for the current CommunicationType, unlike StopCommunication,
        /// which stops all four. For OpenBus the handler is also disposed after its events are
        /// detached. BLE shutdown is awaited here instead of being blocked on.
        /// </summary>
        public async ValueTask DisposeAsync()
        {
            SDTLoggerBase.Debug("Context: Dispose");
            // Close handler before it is freed
            switch (CommunicationType)
            {
                case CommunicationTypeEnum.OpenBus:
                    StopCommunicationWithOpenBus();
                    CalvoroAsyncConnectionInterface.StopAndDisposeHandler();
                    break;
                case CommunicationTypeEnum.Cable:
                    StopCommunicationWithLCICabel();
                    break;

                case CommunicationTypeEnum.BLE:
                    await StopCommunicationWithLCIBLE().ConfigureAwait(false);
                    break;

                case CommunicationTypeEnum.RemoteAccess:
                    StopCommunicationRemoteAccess();
                    break;
            }

            // The configuration is disposed but still referenced by _configuration, so
            // Configuration keeps returning the disposed object.
            if (Configuration != null)
            {
                Configuration.Dispose();
            }
        }

        /// <summary>
        /// DataReady and DataProgress are static, so listeners can attach without Instance. They
        /// are raised by DataInterface_DataReady and DataInterface_DataProgress before the active
        /// page is told.
        /// </summary>
        public static event OnDataReady DataReady;
        public delegate void OnDataReady(Dictionary<string, ulong> dataMap);

        public static event OnDataProgress DataProgress;
        public delegate void OnDataProgress(uint count);


        /// <summary>
        /// Device discovery events, forwarded from BLEConnectionInterface through the
        /// OnCalvoroDevice handlers while a BLE scan is subscribed.
        /// </summary>
        public delegate void OnBLEDeviceEvent(BLEDeviceInfo bLEDeviceInfo);
        public event OnBLEDeviceEvent BLEDeviceFound;
        public event OnBLEDeviceEvent BLEDeviceUpdated;
        public event OnBLEDeviceEvent BLEDeviceRemoved;

        /// <summary>
        /// Handles connection-state reports from every backend. A report equal to the stored
        /// ConnectionInfo is dropped, so repeated states raise no events.
        /// </summary>
        private void OnConnectionStateChanged(ConnectionInfo info)
        {
            if (ConnectionInfo != null && ConnectionInfo.Equals(info))
            {
                return;
            }

            Utils.Trace.WriteVerbose(GetType().Name, MethodBase.GetCurrentMethod().Name, $"Changing ConnectionInfo to '{info.Status}'");

            // With no ConnectionStateChanged subscriber, the method returns here. ConnectionInfo,
            // RemoteAccessInfo and AuthorizationNotsupported then keep their old values.
            if (ConnectionStateChanged == null)
            {
                return;
            }


            // The flag is set on ErrorAuthorizationNotSupported and cleared only on NotConnected.
            // Every other status leaves it unchanged.
            if (info.Status == ConnectionStatus.ErrorAuthorizationNotSupported)
            {
                AuthorizationNotsupported = true;
            }

            if (info.Status == ConnectionStatus.NotConnected)
            {
                AuthorizationNotsupported = false;
            }

            if (info.Status == ConnectionStatus.ConnectedRemoteAccess)
            {
                RemoteAccessInfo = info.RemoteAccessInfo;
            }


            Utils.Trace.WriteInfo(GetType().Name, "ConnectionStateChanged");

            // FoundCables serves as the previous status when no ConnectionInfo exists yet. It is
            // not Connected, so the first report raises ConfigurationChanged only if that report
            // is itself Connected.
            var oldConnectionStatus = ConnectionStatus.FoundCables;
            if (ConnectionInfo != null)
            {
                oldConnectionStatus = ConnectionInfo.Status;
            }

            // ConnectionInfo is replaced before the event fires, so subscribers read the new state
            // from Instance.ConnectionInfo.
            ConnectionInfo = info;
            ConnectionStateChanged.Invoke();


            // Fires on any change into or out of Connected. Connected to Disconnected fires,
            // FoundCables to NotConnected does not. It also fires for a Connected report that
            // differs from a previous Connected one. It needs a configuration and at least one
            // ConfigurationChanged subscriber.
            if (info.Status == ConnectionStatus.Connected || oldConnectionStatus == ConnectionStatus.Connected)
            {
                if (_configuration == null)
                {
                    return;
                }

                if (ConfigurationChanged == null)
                {
                    return;
                }

                Utils.Trace.WriteInfo(GetType().Name, "ConfigurationChanged");
                ConfigurationChanged.Invoke();
            }
        }

        /// <summary>
        /// Handles OpenBus link-state reports. Unlike the connection handler, it stores OpenbusInfo
        /// before checking for subscribers. The active tab page is told only when
        /// OpenbusStateChanged has a subscriber.
        /// </summary>
        private void PribeVel_OpenbusStateChanged(OpenbusConnectionInfo info)
        {
            if (OpenbusInfo != null && OpenbusInfo.Equals(info))
            {
                return;
            }

            Utils.Trace.WriteVerbose(GetType().Name, MethodBase.GetCurrentMethod().Name, $"Changing OpenbusInfo to '{info.State}'");
            OpenbusInfo = info;


            if (OpenbusStateChanged == null)
            {
                return;
            }

            Utils.Trace.WriteInfo(GetType().Name, "OpenbusStateChanged");
            OpenbusStateChanged.Invoke();


            if(ActiveTabPage != null)
            {
                ActiveTabPage.OpenbusStateChanged(info.State);
            }
        }

        /// <summary>
        /// Marks the current ConnectionInfo object as Disconnected in place, stops all backends and
        /// announces the change directly. ConnectionInfo and a ConnectionStateChanged subscriber
        /// must both exist, or this throws NullReferenceException. ClearConfiguration then acts on
        /// the current CommunicationType.
        /// </summary>
        public void StopOpenBusCommunication()
        {
            ConnectionInfo.Status = ConnectionStatus.Disconnected;
            StopCommunication();
            ConnectionStateChanged.Invoke();
            ClearConfiguration();
        }

        /// <summary>
        /// StatusMsg is updated only when someone listens to StatusMsgChanged. With no subscriber,
        /// the message is dropped.
        /// </summary>
        private void ConnectionInterface_StatusMsgChanged(string msg)
        {
            if (StatusMsgChanged == null)
            {
                return;
            }
            StatusMsg = msg;
            StatusMsgChanged.Invoke();
        }

        public void BaseTabPage_PrimarySecondaryChanged(bool isPrimary)
        {
            if (PrimarySecondaryChanged != null)
            {
                PrimarySecondaryChanged.Invoke(isPrimary);
            }
        }


        /// <summary>
        /// Starts the backend for the current CommunicationType. Any other value starts nothing.
        /// </summary>
        public void StartCommunication()
        {
            switch (CommunicationType)
            {
                case CommunicationTypeEnum.OpenBus:
                    StartCommunicationWithOpenBus();
                    break;
                case CommunicationTypeEnum.Cable:
                    StartCommunicationWithLCICabel();
                    break;
                case CommunicationTypeEnum.BLE:
                    StartCommunicationWithLCIBLE();
                    break;
                case CommunicationTypeEnum.RemoteAccess:
                    StartCommunicationRemoteAccess();
                    break;
            }
        }

        /// <summary>
        /// For remote access, connection state comes from RemoteAccessInterface, while status
        /// messages, vitals and data come from the shared DataCommunication events. The returned
        /// start task is not awaited.
        /// </summary>
        private void StartCommunicationRemoteAccess()
        {
            RemoteAccessInterface.ConnectionStateChanged += OnConnectionStateChanged;
            DataCommunication.StatusMsgChanged += ConnectionInterface_StatusMsgChanged;
            DataCommunication.VitalSignsReceived += ConnectionInterface_VitalsReceived;
            RemoteAccessInterface.StartHandlerAsync();
            DataCommunication.DataReady += DataInterface_DataReady;
        }

        private void StopCommunicationRemoteAccess()
        {
            RemoteAccessInterface.ConnectionStateChanged -= OnConnectionStateChanged;
            DataCommunication.StatusMsgChanged -= ConnectionInterface_StatusMsgChanged;
            DataCommunication.VitalSignsReceived -= ConnectionInterface_VitalsReceived;
            RemoteAccessInterface.StopHandlerAsync();
            DataCommunication.DataReady -= DataInterface_DataReady;
        }

        /// <summary>
        /// Public because callers can start OpenBus directly, without StartCommunication. The
        /// handler gets the application type, the value 100 and the version read by the
        /// constructor. Data and progress events are attached after the start call.
        /// </summary>
        public void StartCommunicationWithOpenBus()
        {
            CalvoroAsyncConnectionInterface.ConnectionStateChanged += OnConnectionStateChanged;
            CalvoroAsyncConnectionInterface.OpenbusStateChanged += PribeVel_OpenbusStateChanged;
            CalvoroAsyncConnectionInterface.StatusMsgChanged += ConnectionInterface_StatusMsgChanged;
            CalvoroAsyncConnectionInterface.ResponseReady += ConnectionInterface_ResponseReady;
            CalvoroAsyncConnectionInterface.VitalSignsReceived += ConnectionInterface_VitalsReceived;
            CalvoroAsyncConnectionInterface.StartHandlerAsync(CalvoroAsyncConnectionInterface.ApplicationType.Safedesk, 100, _majorVersion, _minorVersion);

            CalvoroAsyncDataInterface.DataReady += DataInterface_DataReady;
            CalvoroAsyncDataInterface.DataLoadProgress += DataInterface_DataProgress;
        }

        /// <summary>
        /// The handler is stopped before its events are detached.
        /// </summary>
        public void StopCommunicationWithOpenBus()
        {
            CalvoroAsyncConnectionInterface.StopHandler();
            CalvoroAsyncConnectionInterface.ConnectionStateChanged -= OnConnectionStateChanged;
            CalvoroAsyncConnectionInterface.OpenbusStateChanged -= PribeVel_OpenbusStateChanged;
            CalvoroAsyncConnectionInterface.StatusMsgChanged -= ConnectionInterface_StatusMsgChanged;
            CalvoroAsyncConnectionInterface.ResponseReady -= ConnectionInterface_ResponseReady;
            CalvoroAsyncConnectionInterface.VitalSignsReceived -= ConnectionInterface_VitalsReceived;

            CalvoroAsyncDataInterface.DataReady -= DataInterface_DataReady;
            CalvoroAsyncDataInterface.DataLoadProgress -= DataInterface_DataProgress;
        }

        /// <summary>
        /// AllFTDICables is copied to the cable interface before the handler starts, so the start
        /// uses the current option value.
        /// </summary>
        private void StartCommunicationWithLCICabel()
        {
            LCIConnectionInterface.ConnectionStateChanged += OnConnectionStateChanged;
            DataCommunication.StatusMsgChanged += ConnectionInterface_StatusMsgChanged;
            DataCommunication.VitalSignsReceived += ConnectionInterface_VitalsReceived;

            LCIConnectionInterface.AllFTDICables = AllFTDICables;

            LCIConnectionInterface.StartHandlerAsync();
            DataCommunication.DataReady += DataInterface_DataReady;
        }

        private void StopCommunicationWithLCICabel()
        {
            LCIConnectionInterface.StopHandler();
            LCIConnectionInterface.ConnectionStateChanged -= OnConnectionStateChanged;

            DataCommunication.StatusMsgChanged -= ConnectionInterface_StatusMsgChanged;

            DataCommunication.VitalSignsReceived -= ConnectionInterface_VitalsReceived;
            DataCommunication.DataReady -= DataInterface_DataReady;
        }

        /// <summary>
        /// The connection handler is removed before it is added because BLEScanDevices may have
        /// subscribed it already; this keeps a single copy. UnpairDisabled is passed on after
        /// StartHandlerAsync is called.
        /// </summary>
        private void StartCommunicationWithLCIBLE()
        {
            BLEConnectionInterface.ConnectionStateChanged -= OnConnectionStateChanged;
            BLEConnectionInterface.ConnectionStateChanged += OnConnectionStateChanged;

            //Start scan first to find physical BLE device.
            BLEConnectionInterface.CalvoroBLEDeviceFound += OnCalvoroDeviceFound;
            BLEConnectionInterface.CalvoroBLEDeviceUpdated += OnCalvoroDeviceUpdated;
            BLEConnectionInterface.CalvoroBLEDeviceRemoved += OnCalvoroDeviceRemoved;
            DataCommunication.StatusMsgChanged += ConnectionInterface_StatusMsgChanged;


            DataCommunication.VitalSignsReceived += ConnectionInterface_VitalsReceived;

            BLEConnectionInterface.StartHandlerAsync();
            BLEConnectionInterface.UnpairDisabled = UnpairDisabled;
            DataCommunication.DataReady += DataInterface_DataReady;
        }

        private void OnCalvoroDeviceFound(BLEDeviceInfo bLEDeviceInfo)
        {
            BLEDeviceFound?.Invoke(bLEDeviceInfo);
        }

        private void OnCalvoroDeviceUpdated(BLEDeviceInfo bLEDeviceInfo)
        {
            BLEDeviceUpdated?.Invoke(bLEDeviceInfo);
        }

        private void OnCalvoroDeviceRemoved(BLEDeviceInfo bLEDeviceInfo)
        {
            BLEDeviceRemoved?.Invoke(bLEDeviceInfo);
        }

        /// <summary>
        /// Waits for the BLE handler to stop before detaching every BLE and DataCommunication
        /// handler.
        /// </summary>
        private async Task StopCommunicationWithLCIBLE()
        {
            await BLEConnectionInterface.StopHandler().ConfigureAwait(false);

            BLEConnectionInterface.ConnectionStateChanged -= OnConnectionStateChanged;
            BLEConnectionInterface.CalvoroBLEDeviceFound -= OnCalvoroDeviceFound;

            BLEConnectionInterface.CalvoroBLEDeviceUpdated -= OnCalvoroDeviceUpdated;
            BLEConnectionInterface.CalvoroBLEDeviceRemoved -= OnCalvoroDeviceRemoved;


            DataCommunication.StatusMsgChanged -= ConnectionInterface_StatusMsgChanged;
            DataCommunication.VitalSignsReceived -= ConnectionInterface_VitalsReceived;

            DataCommunication.DataReady -= DataInterface_DataReady;
        }



        /// <summary>
        /// Stops all four backends whatever CommunicationType is, so it can run before the type
        /// changes. The BLE stop task is blocked on synchronously. DataCommunication is then told
        /// to show "Idle".
        /// </summary>
        public void StopCommunication()
        {
            SDTLoggerBase.Debug("Stop any communication!");
            StopCommunicationWithOpenBus();
            StopCommunicationWithLCICabel();
            StopCommunicationWithLCIBLE().ConfigureAwait(false).GetAwaiter().GetResult();
            StopCommunicationRemoteAccess();
            DataCommunication.UpdateStatusMsg("Idle");
        }

        /// <summary>
        /// A 300 ms pause separates the stop from the start. Afterwards an existing configuration
        /// is initialized again with DevicePath and the current primary flag.
        /// </summary>
        public void RestartCommunication()
        {
            SDTLoggerBase.Debug("Restart communication");

            StopCommunication();
            Thread.Sleep(300);
            StartCommunication();
            if(_configuration != null)
            {
                _configuration.Initialize(true, DevicePath, BaseTabPage.IsPrimary);
            }
        }

        /// <summary>
        /// Sends the ID token to the cable, BLE or remote-access backend and waits for the result.
        /// OpenBus has no case, so nothing happens for it.
        /// </summary>
        public async Task AuthorizeOneConnect(string idToken)
        {

            switch (Instance.CommunicationType)
            {
                case CommunicationTypeEnum.Cable:
                    await LCIConnectionInterface.OneConnectAuthorize(idToken);

                    break;
                case CommunicationTypeEnum.BLE:
                    await BLEConnectionInterface.OneConnectAuthorize(idToken);

                    break;
                case CommunicationTypeEnum.RemoteAccess:
                    await RemoteAccessInterface.OneConnectAuthorize(idToken);

                    break;
            }
        }

        /// <summary>
        /// Uses the PEM file name, key number and access level that GetOptions copies from Options.
        /// Only cable and BLE support local authorization.
        /// </summary>
        public void AuthorizeLocal()
        {

            switch (Instance.CommunicationType)
            {
                case CommunicationTypeEnum.Cable:
                    LCIConnectionInterface.LocalAuthorize(FullPEMFileName, LocalAuthorizationKeyNumber, LocalAuthorizationAccessLevel);

                    break;
                case CommunicationTypeEnum.BLE:
                    BLEConnectionInterface.LocalAuthorize(FullPEMFileName, LocalAuthorizationKeyNumber, LocalAuthorizationAccessLevel);

                    break;
            }
        }

        /// <summary>
        /// Static and chosen through Instance.CommunicationType. It is called after stopping
        /// communication, so the current backend's loaded configuration is dropped.
        /// </summary>
        public static void ClearConfiguration()
        {
            switch (Instance.CommunicationType)
            {
                case CommunicationTypeEnum.OpenBus:
                    CalvoroAsyncDataInterface.ClearConfiguration();
                    break;
                case CommunicationTypeEnum.Cable:
                    LCIConnectionInterface.ClearConfiguration();
                    break;
                case CommunicationTypeEnum.BLE:
                    BLEConnectionInterface.ClearConfiguration();
                    break;
                case CommunicationTypeEnum.RemoteAccess:
                    RemoteAccessInterface.ClearConfiguration();
                    break;
            }
        }

        /// <summary>
        /// The file path is passed unchanged to the current backend's loader.
        /// </summary>
        public static void LoadConfiguration(string file)
        {
            switch (Instance.CommunicationType)
            {
                case CommunicationTypeEnum.OpenBus:
                    CalvoroAsyncDataInterface.LoadConfiguration(file);
                    break;
                case CommunicationTypeEnum.Cable:
                    LCIConnectionInterface.LoadConfiguration(file);
                    break;
                case CommunicationTypeEnum.BLE:
                    BLEConnectionInterface.LoadConfiguration(file);
                    break;
                case CommunicationTypeEnum.RemoteAccess:
                    RemoteAccessInterface.LoadConfiguration(file);
                    break;
            }
        }


        public bool AutoDetect
        {
            get
            {
                return _autoDetect;
            }
            set
            {
                // Enabling always restarts the scan (stop, wait 100 ms, start with this Context),
                // even if auto-detect is already on. Disabling always stops it.
                if (value)
                {
                    AutoDetectUtils.StopScan();
                    Thread.Sleep(100);
                    AutoDetectUtils.StartScan(this);
                }
                else
                {
                    AutoDetectUtils.StopScan();
                }

                // The field and the trace change only when the value actually differs.
                if (_autoDetect != value)
                {
                    Utils.Trace.WriteVerbose(GetType().Name, MethodBase.GetCurrentMethod().Name, $"Changing AutoDetect to '{value}'");

                    _autoDetect = value;
                }
            }
        }


        public Configuration Configuration
        {
            get
            {
                return _configuration;
            }
            set
            {
                // The old configuration is disposed only when a different object replaces it.
                // Assigning the same instance keeps it alive and only initializes it again.
                if (_configuration != null && _configuration != value)
                {
                    _configuration.Dispose();
                }
                _configuration = value;

                if (_configuration != null)
                {
                    Utils.Trace.WriteVerbose(GetType().Name, MethodBase.GetCurrentMethod().Name, $"Changing Configuration to '{_configuration.Name}'");
                }
                else
                {
                    Utils.Trace.WriteVerbose(GetType().Name, MethodBase.GetCurrentMethod().Name, $"Changing Configuration to 'null'");
                }

                if (_configuration == null)
                {
                    return;
                }

                // Initialize reads DevicePath, so ApplicationPath must be set before a
                // configuration is assigned. Assigning null only logs and returns, without raising
                // ConfigurationChanged. A replaced configuration is disposed with its views first.
                _configuration.Initialize(true, DevicePath, BaseTabPage.IsPrimary);

                // Raised after Initialize, so listeners see a configuration that is ready to use.
                if (ConfigurationChanged != null)
                {
                    Utils.Trace.WriteInfo(GetType().Name, "ConfigurationChanged");
                    ConfigurationChanged.Invoke();
                }
            }
        }

        public bool WorkOffline
        {
            get
            {
                return _workOffLine;
            }
            set
            {
                // Nothing happens unless the value changes. A change is always sent to the OpenBus
                // connection interface, whatever CommunicationType is. It is also stored in
                // Options, which is marked dirty for saving.
                if (_workOffLine != value)
                {
                    Utils.Trace.WriteVerbose(GetType().Name, MethodBase.GetCurrentMethod().Name, $"Changing WorkOffline to '{value}'");

                    _workOffLine = value;

                    if (WorkOffline == true)
                    {
                        CalvoroAsyncConnectionInterface.WorkOffline(true);
                    }
                    else
                    {
                        CalvoroAsyncConnectionInterface.WorkOffline(false);
                    }

                    _options.WorkOffline.Value = _workOffLine;
                    _options.IsDirty = true;

                    // An existing configuration is initialized again so its views reflect the new
                    // online or offline mode.
                    if (_configuration != null)
                    {
                        _configuration.Initialize(true, DevicePath, BaseTabPage.IsPrimary);
                    }
                }
            }
        }

        /// <summary>
        /// Loaded on first read from ExtendedOpenbusOptionsFilename. Before ApplicationPath is set,
        /// that name is null, File.Exists returns false and the result is null. A file that fails
        /// to load is logged and also gives null, and each later read tries again.
        /// </summary>
        public ExtendedOpenbusOptions ExtendedOpenbusOptions
        {
            get
            {
                if (_extendedOpenbusOptions == null)
                {
                    try
                    {
                        if (File.Exists(ExtendedOpenbusOptionsFilename))
                        {
                            var extendedOpenbusOption = ExtendedOpenbusOptions.LoadFromXmlDocument(ExtendedOpenbusOptionsFilename);
                            _extendedOpenbusOptions = extendedOpenbusOption;
                        }
                    }
                    catch
                    {
                        Utils.Trace.WriteError(GetType().Name, MethodBase.GetCurrentMethod().Name, $"Existing ExtOB file invalid auto detect might not work");
                    }
                }
                return _extendedOpenbusOptions;
            }
        }

        public Options Options
        {
            get
            {
                return _options;
            }
            set
            {
                // An equal Options object is ignored. Replacing Options does not refresh the
                // derived properties; GetOptions must be called for that.
                if (_options != null && _options.Equals(value))
                {
                    return;
                }

                Utils.Trace.WriteVerbose(GetType().Name, MethodBase.GetCurrentMethod().Name, $"Changing Options.");

                _options = value;
            }
        }

        /// <summary>
        /// These authorization and connection settings are filled by GetOptions and read when
        /// authorizing or starting the cable and BLE backends.
        /// </summary>
        public bool IsLocalAuthorization { get; set; }
        public string FullPEMFileName { get; set; }
        public byte LocalAuthorizationAccessLevel { get; set; }
        public uint LocalAuthorizationKeyNumber { get; set; }
        public bool UnpairDisabled { get; set; }
        public bool AllFTDICables { get; set; }
        /// <summary>
        /// Set and cleared only by OnConnectionStateChanged, based on the reported status.
        /// </summary>
        public bool AuthorizationNotsupported { get; set; }

        /// <summary>
        /// Static so backends can report data without holding Instance. The static DataReady event
        /// runs first, then the active tab page gets the same dictionary.
        /// </summary>
        public static void DataInterface_DataReady(Dictionary<string, ulong> data)
        {
            if (DataReady != null)
            {
                DataReady.Invoke(data);
            }

            if (Instance.ActiveTabPage != null)
            {
                Instance.ActiveTabPage.DataReady(data);
            }
        }


        /// <summary>
        /// OpenBus gets the requested mode through its own non-invasive call. Cable, BLE and remote
        /// access fall back to a normal subscription forced to Replay. Other types return
        /// InvalidCommunication. parameters must not be null, because its Length is logged first.
        /// </summary>
        public static ParameterResult StartSubscribtionNonInvasive(SubscribtionMode mode, DataType type, string[] parameters)
        {
            SDTLoggerBase.Debug($"Context StartSubscribtionNonInvasive paramlength={parameters.Length}");

            switch (Instance.CommunicationType)
            {
                case CommunicationTypeEnum.OpenBus:
                    return CalvoroAsyncDataInterface.StartSubscribtionNonInvasive(mode, type, parameters);

                case CommunicationTypeEnum.Cable:
                    return LCIConnectionInterface.StartSubscribtion(SubscribtionMode.Replay, type, parameters);

                case CommunicationTypeEnum.BLE:
                    return BLEConnectionInterface.StartSubscribtion(SubscribtionMode.Replay, type, parameters);

                case CommunicationTypeEnum.RemoteAccess:
                    return RemoteAccessInterface.StartSubscribtion(SubscribtionMode.Replay, type, parameters);
            }

            return ParameterResult.InvalidCommunication;
        }


        /// <summary>
        /// Mirrors StartSubscribtionNonInvasive: OpenBus uses its non-invasive stop, the other
        /// backends their normal stop.
        /// </summary>
        public static void StopSubscribtionNonInvasive(string[] parameters)
        {
            switch (Instance.CommunicationType)
            {
                case CommunicationTypeEnum.OpenBus:
                    CalvoroAsyncDataInterface.StopSubscribtionNonInvasive(parameters);
                    break;
                case CommunicationTypeEnum.Cable:
                    LCIConnectionInterface.StopSubscribtion(parameters);
                    break;

                case CommunicationTypeEnum.BLE:
                    BLEConnectionInterface.StopSubscribtion(parameters);
                    break;

                case CommunicationTypeEnum.RemoteAccess:
                    RemoteAccessInterface.StopSubscribtion(parameters);
                    break;
            }
        }

        /// <summary>
        /// Public static form of the same dispatch that OnStopSubscription runs for the active
        /// page.
        /// </summary>
        public static void RemoveAllSubscribtions()
        {
            switch (Instance.CommunicationType)
            {
                case CommunicationTypeEnum.OpenBus:
                    CalvoroAsyncDataInterface.RemoveAllSubscribtions();
                    break;

                case CommunicationTypeEnum.Cable:
                    LCIConnectionInterface.RemoveAllSubscribtions();
                    break;

                case CommunicationTypeEnum.BLE:
                    BLEConnectionInterface.RemoveAllSubscribtions();
                    break;

                case CommunicationTypeEnum.RemoteAccess:
                    RemoteAccessInterface.RemoveAllSubscribtions();
                    break;
            }
        }


        /// <summary>
        /// Wired only for OpenBus load progress. The count goes to the static DataProgress event
        /// first, then to the active tab page.
        /// </summary>
        private void DataInterface_DataProgress(uint count)
        {
            if (DataProgress != null)
            {
                DataProgress.Invoke(count);
            }

            if (Instance.ActiveTabPage != null)
            {
                Instance.ActiveTabPage.DataProgress(count);
            }
        }


        /// <summary>
        /// Wired only for OpenBus. Responses go only to the active tab page.
        /// </summary>
        private void ConnectionInterface_ResponseReady(ResponseType response)
        {
            if (Instance.ActiveTabPage != null)
            {
                Instance.ActiveTabPage.ResponseReady(response);
            }
        }

        private void ConnectionInterface_VitalsReceived()
        {
            if (Instance.ActiveTabPage != null)
            {
                Instance.ActiveTabPage.VitalsReceived();
            }
        }

        /// <summary>
        /// Acknowledges received vitals to the current backend. OpenBus uses its connection
        /// interface, and cable, BLE and remote access all go through DataCommunication.
        /// </summary>
        public static void VitalsReceived()
        {
            switch (Instance.CommunicationType)
            {
                case CommunicationTypeEnum.OpenBus:
                    CalvoroAsyncConnectionInterface.VitalsReceived();
                    break;

                case CommunicationTypeEnum.Cable:
                case CommunicationTypeEnum.BLE:
                    DataCommunication.VitalsReceived();
                    break;

                case CommunicationTypeEnum.RemoteAccess:
                    DataCommunication.VitalsReceived();
                    break;
            }
        }


        /// <summary>
        /// Used when vitals are missing. It stops every backend, marks the existing ConnectionInfo
        /// NotSupported, raises ConnectionStateChanged and clears the configuration. Like
        /// StopOpenBusCommunication, it needs ConnectionInfo and a subscriber.
        /// </summary>
        public static void VitalsNotReceived()
        {
            Instance.StopCommunication();
            Instance.ConnectionInfo.Status = ConnectionStatus.NotSupported;
            Instance.ConnectionStateChanged.Invoke();
            ClearConfiguration();
        }

        /// <summary>
        /// OpenBus always gets the requested mode. The other backends use it only for Histogram
        /// data and use Replay for anything else. For example, a cable Histogram subscription keeps
        /// the caller's mode, while any other data type on cable becomes Replay.
        /// </summary>
        public ParameterResult StartSubscribtion(SubscribtionMode mode, DataType type, string[] parameters)
        {
            SDTLoggerBase.Debug($"Context StartSubscribtion paramlength={parameters.Length}");

            switch (Instance.CommunicationType)
            {
                case CommunicationTypeEnum.OpenBus:
                    return CalvoroAsyncDataInterface.StartSubscribtion(mode, type, parameters);

                case CommunicationTypeEnum.Cable:
                    if (type == DataType.Histogram)
                    {
                        return LCIConnectionInterface.StartSubscribtion(mode, type, parameters);
                    }
                    return LCIConnectionInterface.StartSubscribtion(SubscribtionMode.Replay, type, parameters);

                case CommunicationTypeEnum.BLE:
                    if (type == DataType.Histogram)
                    {
                        return BLEConnectionInterface.StartSubscribtion(mode, type, parameters);
                    }
                    return BLEConnectionInterface.StartSubscribtion(SubscribtionMode.Replay, type, parameters);

                case CommunicationTypeEnum.RemoteAccess:
                    if (type == DataType.Histogram)
                    {
                        return RemoteAccessInterface.StartSubscribtion(mode, type, parameters);
                    }
                    return RemoteAccessInterface.StartSubscribtion(SubscribtionMode.Replay, type, parameters);
            }

            return ParameterResult.InvalidCommunication;
        }


        /// <summary>
        /// Stops an ongoing read on cable, BLE or remote access. OpenBus has no case.
        /// </summary>
        public void BreakReadData()
        {
            SDTLoggerBase.Debug($"Context Break read data");
            switch (Instance.CommunicationType)
            {
                case CommunicationTypeEnum.Cable:
                    LCIConnectionInterface.BreakReadData();
                    break;

                case CommunicationTypeEnum.BLE:
                    BLEConnectionInterface.BreakReadData();
                    break;

                case CommunicationTypeEnum.RemoteAccess:
                    RemoteAccessInterface.BreakReadData();
                    break;

            }
        }


        /// <summary>
        /// Blocks on the backend's write task. A failed task surfaces as AggregateException.
        /// OpenBus and remote access return false without writing.
        /// </summary>
        public bool LCIWriteData(string name, Dictionary<string, uint> data)
        {
            switch (Instance.CommunicationType)
            {
                case CommunicationTypeEnum.Cable:
                    return LCIConnectionInterface.WriteData(name, data).Result;

                case CommunicationTypeEnum.BLE:
                    return BLEConnectionInterface.WriteData(name, data).Result;
            }
            
            return false;
        }


        /// <summary>
        /// Only the cable backend accepts a hardware power request. Every other type does nothing.
        /// </summary>
        public void LCISetPowerRequest(bool powerRequest)
        {
            switch (Instance.CommunicationType)
            {
                case CommunicationTypeEnum.Cable:
                    LCIConnectionInterface.SetHWPowerRequest(powerRequest);
                    break;
            }
        }

        /// <summary>
        /// Copies stored option strings into typed properties. Empty strings give an empty PEM name
        /// and 0 for the access level and key number. An access level of "3" gives 3, while "256"
        /// throws OverflowException. An empty CommunicationType keeps the current one. No backend
        /// is restarted here.
        /// </summary>
        public void GetOptions()
        {
            IsLocalAuthorization = Options.IsLocalAuthorization.Value;
            AllFTDICables = Options.AllFTDICables.Value;

            if (!string.IsNullOrEmpty(Options.FullPEMFileName.Value))
            {
                FullPEMFileName = Options.FullPEMFileName.Value;
            }
            else
            {
                FullPEMFileName = string.Empty;
            }

            if (!string.IsNullOrEmpty(Options.LocalAuthorizationAccessLevel.Value))
            {
                LocalAuthorizationAccessLevel = Byte.Parse(Options.LocalAuthorizationAccessLevel.Value);
            }
            else
            {
                LocalAuthorizationAccessLevel = 0;
            }

            if (!string.IsNullOrEmpty(Options.LocalAuthorizationKeyNumber.Value))
            {
                LocalAuthorizationKeyNumber = UInt32.Parse(Options.LocalAuthorizationKeyNumber.Value);
            }
            else
            {
                LocalAuthorizationKeyNumber = 0;
            }

            if (!string.IsNullOrEmpty(Options.CommunicationType.Value))
            {
                CommunicationType = (CommunicationTypeEnum)Enum.Parse(typeof(CommunicationTypeEnum), Options.CommunicationType.Value);
            }

        }

        /// <summary>
        /// The three DataCommunication handlers are removed and then added back, so each is
        /// subscribed once even if StartCommunicationWithLCIBLE already added them. deviceId is
        /// passed to the BLE connect call unchanged.
        /// </summary>
        public async Task ConnectBLEDevice(ulong deviceId = 0)
        {
            if (Instance.CommunicationType == CommunicationTypeEnum.BLE)
            {
                DataCommunication.StatusMsgChanged -= ConnectionInterface_StatusMsgChanged;
                DataCommunication.VitalSignsReceived -= ConnectionInterface_VitalsReceived;
                DataCommunication.DataReady -= DataInterface_DataReady;

                DataCommunication.StatusMsgChanged += ConnectionInterface_StatusMsgChanged;
                DataCommunication.VitalSignsReceived += ConnectionInterface_VitalsReceived;
                DataCommunication.DataReady += DataInterface_DataReady;

                await BLEConnectionInterface.ConnectDeviceAsync(deviceId);
            }
        }


        /// <summary>
        /// Device handlers are detached before the scan stops, so no found, updated or removed
        /// events reach listeners afterwards.
        /// </summary>
        public void BLEStopScan()
        {
            if (Instance.CommunicationType == CommunicationTypeEnum.BLE)
            {
                BLEConnectionInterface.CalvoroBLEDeviceFound -= OnCalvoroDeviceFound;
                BLEConnectionInterface.CalvoroBLEDeviceUpdated -= OnCalvoroDeviceUpdated;
                BLEConnectionInterface.CalvoroBLEDeviceRemoved -= OnCalvoroDeviceRemoved;
                BLEConnectionInterface.StopScan();
            }
        }

        /// <summary>
        /// Subscribes the BLE handlers whatever the type, but scans only in BLE mode. The
        /// connection handler is removed before it is added; the device handlers are added directly
        /// and removed again by BLEStopScan.
        /// </summary>
        public void BLEScanDevices()
        {
            BLEConnectionInterface.ConnectionStateChanged -= OnConnectionStateChanged;
            BLEConnectionInterface.ConnectionStateChanged += OnConnectionStateChanged;
            BLEConnectionInterface.CalvoroBLEDeviceFound += OnCalvoroDeviceFound;
            BLEConnectionInterface.CalvoroBLEDeviceUpdated += OnCalvoroDeviceUpdated;
            BLEConnectionInterface.CalvoroBLEDeviceRemoved += OnCalvoroDeviceRemoved;

            if (Instance.CommunicationType == CommunicationTypeEnum.BLE)
            {
                BLEConnectionInterface.StartScan();
            }
        }

        /// <summary>
        /// System-control commands go only to the cable or BLE backend. OpenBus and remote access
        /// ignore them.
        /// </summary>
        public void SendSystemControl(IBControlParameter paremeter)
        {
            switch (Instance.CommunicationType)
            {
                case CommunicationTypeEnum.Cable:
                    LCIConnectionInterface.SendSystemControl(paremeter);
                    break;

                case CommunicationTypeEnum.BLE:
                    BLEConnectionInterface.SendSystemControl(paremeter);
                    break;

            }
        }

        public void UpdateSystemControl(IBControlParameter paremeter)
        {
            switch (Instance.CommunicationType)
            {
                case CommunicationTypeEnum.Cable:
                    LCIConnectionInterface.UpdateSystemControl(paremeter);
                    break;

                case CommunicationTypeEnum.BLE:
                    BLEConnectionInterface.UpdateSystemControl(paremeter);
                    break;
            }
        }

        public void StopSendSystemControl()
        {
            switch (Instance.CommunicationType)
            {
                case CommunicationTypeEnum.Cable:
                    LCIConnectionInterface.StopSendSystemControl();
                    break;

                case CommunicationTypeEnum.BLE:
                    BLEConnectionInterface.StopSendSystemControl();
                    break;
            }
        }


        /// <summary>
        /// OpenBus and cable list their ports. Other types get an empty dictionary, never null.
        /// </summary>
        public Dictionary<string, string> GetPortnameList()
        {
            switch (Instance.CommunicationType)
            {
                case CommunicationTypeEnum.OpenBus:
                    return CalvoroAsyncConnectionInterface.GetPortnameList();

                case CommunicationTypeEnum.Cable:
                    return LCIConnectionInterface.GetPortnameList();
            }
            return new Dictionary<string, string>();
        }

        public void SelectPort(string selectedPort)
        {
            switch (Instance.CommunicationType)
            {
                case CommunicationTypeEnum.OpenBus:
                    CalvoroAsyncConnectionInterface.SelectPort(selectedPort);
                    break;

                case CommunicationTypeEnum.Cable:
                    LCIConnectionInterface.SelectPort(selectedPort);
                    break;
            }
        }

        /// <summary>
        /// The result is kept in RemoteAccessInfo, which ConnectToRemoteDevice later uses.
        /// </summary>
        public async Task<RemoteAccessInfo> GenerateRemoteAccessCode()
        {
            RemoteAccessInfo = await RemoteAccessInterface.GenerateRemoteAccessCode();
            return RemoteAccessInfo;
        }

        /// <summary>
        /// Returns void, so callers cannot await it. It connects with the current RemoteAccessInfo,
        /// which was set by GenerateRemoteAccessCode or by a ConnectedRemoteAccess state change.
        /// </summary>
        public async void ConnectToRemoteDevice()
        {
            await RemoteAccessInterface.ConnectToRemoteDevice(RemoteAccessInfo);
        }

        /// <summary>
        /// Everything is stopped while the old type is still set, then the new type is stored,
        /// saved in Options as its name and marked dirty, and started.
        /// </summary>
        public void ChangeCommunicationType(CommunicationTypeEnum commType)
        {
            StopCommunication();
            CommunicationType = commType;
            Options.CommunicationType.Value = CommunicationType.ToString();
            Options.IsDirty = true;
            StartCommunication();
        }
    }
}
