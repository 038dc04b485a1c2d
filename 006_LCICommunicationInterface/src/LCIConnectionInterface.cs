/*
 * Manages one serial cable connection to an LCI device through static state. StartHandlerAsync
 * creates the cable service and scans for ports. If exactly one port is found, it is connected
 * automatically; if several are found, only MultipleDevicesFound is reported, and SelectPort
 * connects a port chosen by key. Connect builds a fresh LCIService, pulses the hardware power
 * request and reads the device version to set the status. Every ConnState assignment goes through
 * UpdateStatus, which raises ConnectionStateChanged. Authorization starts a timer that either
 * refreshes authorization or keeps the link alive. Subscriptions and writes go through a shared
 * retriever and writer, and reading is paused around writes.
 */
using GlobalCommunication;
using Calvoro.CB.SDT.Utils;
using System;
using System.Collections.Generic;
using System.Diagnostics.Tracing;
using System.Linq;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Runtime.Intrinsics.Arm;

namespace LCICommunicationInterface
{
    public static partial class LCIConnectionInterface
    {
        /// <summary>
        /// Created by StartAuthorizationRefresh and disposed by StopConnection; it ticks every 7000
        /// ms while the state is CommutationRefreshAuthorization.
        /// </summary>
        private static Timer _refreshAuthTimer;
        /// <summary>
        /// The last status passed through UpdateStatus, compared against the new status to decide
        /// whether an unchanged state raises another event.
        /// </summary>
        private static ConnectionStatus prevConnState;
        /// <summary>
        /// Created lazily by StartSubscribtion or LoadConfiguration, and disposed and set to null
        /// by StopHandler, StopConnection and ClearConfiguration.
        /// </summary>
        private static LCIDataRetriever _dataRetriever;
        /// <summary>
        /// Created only by LoadConfiguration and disposed only by ClearConfiguration, so it
        /// survives StopHandler and reconnects.
        /// </summary>
        private static LCIDataWriter _dataWriter;
        /// <summary>
        /// Created by StartHandlerAsync; Connect passes it to each new LCIService and opens the
        /// port on it, so StartHandlerAsync must run before any connection.
        /// </summary>
        private static LCICabelService _cabelService;
        /// <summary>
        /// Replaced on every Connect; the system-control and power methods below dereference it
        /// directly, so a connection must exist before they are called.
        /// </summary>
        private static LCIService _communicationService;
        /// <summary>
        /// True between StartHandlerAsync and StopHandler; scanning, the version read and both
        /// authorization retry loops only run while it is set.
        /// </summary>
        private static bool _lciConnectionStarted;
        private static bool stopHandler = false;
        /// <summary>
        /// Created by StartKeepConnection and disposed by StopConnection; it ticks every 10000 ms
        /// while waiting for access level 2.
        /// </summary>
        private static Timer _keepConnectionTimer;
        private static bool waitForUnsubscribers = false;

        /// <summary>
        /// The port most recently chosen by ScanPorts, SelectPort or Connect; its Port name is
        /// copied into every status event.
        /// </summary>
        private static PortInfo selectedPort;
        /// <summary>
        /// Backing field for ConnState. ScanPorts and the timer callbacks read or write it
        /// directly, which bypasses UpdateStatus and raises no event.
        /// </summary>
        private static ConnectionStatus _connState;

        public delegate void OnResponse(ResponseType response);
        public static event OnResponse ResponseReady;

        public delegate void OnConnectionStateChanged(ConnectionInfo info);
        /// <summary>
        /// Raised by UpdateStatus on status changes and by DequeSerialConnectionStatus with a
        /// ConnectionInfo prepared elsewhere.
        /// </summary>
        public static event OnConnectionStateChanged ConnectionStateChanged;

        /// <summary>
        /// The started flag is set before scanning because ScanPorts does nothing while it is
        /// false. A new cable service is created on each call.
        /// </summary>
        public static async Task StartHandlerAsync()
        {
            _lciConnectionStarted = true;
            _cabelService = new LCICabelService();
            await Task.Run(ScanPorts);
        }
        /// <summary>
        /// The connection is only torn down if the handler was started, but the retriever is
        /// disposed either way. The writer and its loaded configuration are kept.
        /// </summary>
        public static void StopHandler()
        {
            SDTLoggerBase.Debug("LCICabelcommunication: Stop Communication");
            if (_lciConnectionStarted)
            {
                StopConnection();
            }
            if (_dataRetriever != null)
            {
                _dataRetriever.Dispose();
                _dataRetriever = null;
            }
            _lciConnectionStarted = false;
        }

        /// <summary>
        /// Each assignment runs UpdateStatus, even when the value is unchanged, so repeated Busy,
        /// Connecting or InvalidDevice values raise an event every time.
        /// </summary>
        internal static ConnectionStatus ConnState
        {
            get => _connState;
            private set
            {
                _connState = value;
                UpdateStatus();
            }
        }

        public static string LCIVersion { get; private set; }
        /// <summary>
        /// Passed to DiscoverPorts on each scan.
        /// </summary>
        public static bool AllFTDICables { get; set; }

        /// <summary>
        /// Forwards a ready-made state to subscribers without changing ConnState or prevConnState.
        /// </summary>
        internal static void DequeSerialConnectionStatus(ConnectionInfo newState)
        {
            if (ConnectionStateChanged != null)
            {
                ConnectionStateChanged(newState);
            }
        }

        private static void CalvoroAsyncDataInterface_SomeOneIsSubscribed(object sender, EventArgs e)
        {
            waitForUnsubscribers = true;
        }
        /// <summary>
        /// Stopped is set first so the timer callbacks, which check _connState, return early. Then
        /// the timers, the retriever and the port are released in turn.
        /// </summary>
        private static void StopConnection()
        {
            ConnState = ConnectionStatus.Stopped;
            if (_refreshAuthTimer != null)
            {
                SDTLoggerBase.Debug("LCICabelcommunication: Stop Refresh auth");
                _refreshAuthTimer.Dispose();
                _refreshAuthTimer = null;
            }
            if (_keepConnectionTimer != null)
            {
                SDTLoggerBase.Debug("LCICabelcommunication: Stop Keep Connection");
                _keepConnectionTimer.Dispose();
                _keepConnectionTimer = null;
            }
            if (_dataRetriever != null)
            {
                _dataRetriever.Dispose();
                _dataRetriever = null;
            }
            Disconnect();
        }
        /// <summary>
        /// Resets the status, discovers ports and acts on the count: more than one reports
        /// MultipleDevicesFound, zero reports NotFound and waits a second, and exactly one is
        /// connected. Any exception ends the scan silently.
        /// </summary>
        public static async Task ScanPorts()
        {
            try
            {
                // Written through the field, so no NotFound event fires here; the check below then
                // only depends on the started flag.
                _connState = ConnectionStatus.NotFound;
                if (_connState == ConnectionStatus.NotFound && _lciConnectionStarted)
                {
                    await Task.Run(() =>
                    {
                        DiscoverPorts(AllFTDICables);
                    });
                    // No connection is made with several candidates; a caller picks one through
                    // GetPortnameList and SelectPort.
                    if (_availablePorts.Count > 1)
                    {
                        ConnState = ConnectionStatus.MultipleDevicesFound;
                    }
                    else if (_availablePorts.Count == 0)
                    {
                        ConnState = ConnectionStatus.NotFound;
                        // Blocks the calling thread for one second before the scan returns.
                        Thread.Sleep(1000);
                    }
                    else
                    {
                        // Exactly one entry exists here, so this is the single discovered port.
                        var portInfo = _availablePorts.FirstOrDefault();
                        // A port is only connected when its Port name is non-empty.
                        if (!string.IsNullOrEmpty(portInfo.Value.Port))
                        {
                            ConnState = ConnectionStatus.PortFound;
                            selectedPort = portInfo.Value;
                            // Connect is async void, so this task completes once Connect reaches
                            // its first pending await, possibly before the version has been read.
                            await Task.Run(delegate
                            {
                                Connect(selectedPort);
                            });
                            if (ConnState == ConnectionStatus.Stopped && ConnState == ConnectionStatus.NoComunnication)
                            {
                                Thread.Sleep(1000);
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                // exception => port scan canceled
            }
        }

        /// <summary>
        /// Filled by DiscoverPorts. Its keys are what GetPortnameList returns and what SelectPort
        /// matches against.
        /// </summary>
        static private Dictionary<string, PortInfo> _availablePorts = new Dictionary<string, PortInfo>();
        /// <summary>
        /// Disconnects any current port, builds a new service, opens the port, toggles the power
        /// request and then reads the version to classify the device. Being async void, callers
        /// cannot await the version check.
        /// </summary>
        private static async void Connect(PortInfo port)
        {
            // Releases the previously open port before the shared cable service opens another one.
            Disconnect();
            selectedPort = port;
            if (_communicationService != null)
            {
                _communicationService.Dispose();
            }
            // A new service is built for each connection, and any existing retriever and writer
            // are repointed to it.
            _communicationService = new LCIService(_cabelService, 0, 0, 0, 0);
            if (_dataRetriever != null)
            {
                _dataRetriever.SetCommunicationService(_communicationService);
            }
            if (_dataWriter != null)
            {
                _dataWriter.SetCommunicationService(_communicationService);
            }
            // Every port is opened with the Antarus chipset type.
            _cabelService.ConnectPort(port.Port, ChipsetType.Antarus);
            // WakeUp HW. toggle power request
            SetHWPowerRequest(true);
            // The power request stays high for 200 ms before it is released.
            Thread.Sleep(200);
            SetHWPowerRequest(false);

            // The version is only read when the link is not already CommunicationOk and the
            // handler is still running; the callers set PortFound just before.
            if (ConnState != ConnectionStatus.CommunicationOk && _lciConnectionStarted)
            {
                LCIVersion = await _communicationService.ReadVersion();
                // Invariant culture makes a reply such as "2.1" parse with a dot regardless of the
                // machine's locale.
                double version = double.Parse(LCIVersion, System.Globalization.CultureInfo.InvariantCulture);

                // A negative version is treated as no communication with the device.
                if (version < 0)
                {
                    ConnState = ConnectionStatus.NoComunnication;
                }
                else if (version == 2.0 || version == 2.1 || version >= 2.2)
                {
                    ConnState = ConnectionStatus.CommunicationOk;
                }
                else
                {
                    ConnState = ConnectionStatus.InvalidDevice;
                }
                Thread.Sleep(500);
            }
        }

        /// <summary>
        /// Does nothing before StartHandlerAsync has created the cable service.
        /// </summary>
        public static void Disconnect()
        {
            if (_cabelService != null)
            {
                _cabelService.DisconnectPort();
            }
        }

        /// <summary>
        /// Builds a ConnectionInfo with the selected port, the status and the version. An event is
        /// raised on a status change, and always for Busy, Connecting or InvalidDevice.
        /// prevConnState is updated only after subscribers have run.
        /// </summary>
        private static void UpdateStatus()
        {
            ConnectionInfo info = new ConnectionInfo();
            if (ConnState != prevConnState ||
                ConnState == ConnectionStatus.Busy ||
                ConnState == ConnectionStatus.Connecting ||
                ConnState == ConnectionStatus.InvalidDevice)
            {
                info.Port = selectedPort.Port;
                info.Status = ConnState;
                info.Version = LCIVersion;
                SDTLoggerBase.Debug($"LCICabel: Fire ConnectionStateChanged event for {ConnState}");
                if (ConnectionStateChanged != null)
                {
                    ConnectionStateChanged(info);
                }
            }
            if (ConnState != prevConnState)
            {
                prevConnState = ConnState;
            }
        }
        /// <summary>
        /// Retries up to three times, 100 ms apart, while the device answers Busy. If it is still
        /// Busy after the third try, or the handler was stopped before the first, the default
        /// branch sets AuthorizationFailed.
        /// </summary>
        public static async Task OneConnectAuthorize(string token)
        {
            CommunicationResultEnum resultEnum = CommunicationResultEnum.Busy;
            int attempts = 0;
            while (resultEnum == CommunicationResultEnum.Busy && _lciConnectionStarted && attempts < 3)
            {
                resultEnum = await _communicationService.OneConnectAuthorize(token, LCIVersion);
                Thread.Sleep(100);
                attempts++;
            }

            switch (resultEnum)
            {
                case CommunicationResultEnum.Ok:
                    // Success starts the 7-second authorization refresh timer.
                    ConnState = ConnectionStatus.CommutationRefreshAuthorization;
                    SDTLoggerBase.Debug("LCICabel: Authorized");
                    StartAuthorizationRefresh();
                    break;

                case CommunicationResultEnum.NotAuthorized:
                    ConnState = ConnectionStatus.CommunicationNotAunthorized;
                    break;

                case CommunicationResultEnum.InvalidCertificate:
                    ConnState = ConnectionStatus.CommunicationInvalidCertificate;
                    break;

                case CommunicationResultEnum.NetworkError:
                    // An offline-mode status is kept instead of being replaced by a network error.
                    if (ConnState != ConnectionStatus.OfflineMode)
                    {
                        ConnState = ConnectionStatus.CommunicationNetworkError;
                    }
                    break;

                case CommunicationResultEnum.Noresponse:
                    // No response leaves the link at access level 2 wait, and the 10-second
                    // keep-alive timer is started.
                    ConnState = ConnectionStatus.WaitingForAccesLevel2;
                    StartKeepConnection();
                    break;

                default:
                    ConnState = ConnectionStatus.AuthorizationFailed;
                    break;
            }
        }

        /// <summary>
        /// Unlike OneConnectAuthorize, there is no attempt limit: it retries every 100 ms while
        /// Busy until the handler stops. Noresponse does not start the keep-alive timer, and
        /// results other than those listed end as AuthorizationFailed.
        /// </summary>
        public static async void LocalAuthorize(string pemFilePath, uint keyNum, byte accessLevel)
        {
            CommunicationResultEnum resultEnum = CommunicationResultEnum.Busy;

            while (resultEnum == CommunicationResultEnum.Busy && _lciConnectionStarted)
            {
                resultEnum = await _communicationService.LocalAuthorize(pemFilePath, keyNum, accessLevel, LCIVersion);
                Thread.Sleep(100);
            }

            switch (resultEnum)
            {
                case CommunicationResultEnum.Ok:
                    ConnState = ConnectionStatus.CommutationRefreshAuthorization;
                    StartAuthorizationRefresh();
                    break;

                case CommunicationResultEnum.AccessDenied:
                    ConnState = ConnectionStatus.CommunicationNotAunthorized;
                    break;

                case CommunicationResultEnum.Noresponse:
                    ConnState = ConnectionStatus.WaitingForAccesLevel2;
                    break;

                default:
                    ConnState = ConnectionStatus.AuthorizationFailed;
                    break;
            }
        }

        /// <summary>
        /// Any previous timer is disposed so only one refresh timer runs. The first tick fires at
        /// once (due time 0), then every 7000 ms.
        /// </summary>
        private static void StartAuthorizationRefresh()
        {
            SDTLoggerBase.Debug("LCICabelCommunication: Start Authorization Refresh");
            if (_refreshAuthTimer != null)
            {
                _refreshAuthTimer.Dispose();
            }
            _refreshAuthTimer = new Timer(new TimerCallback(OnTimedRefreshAuthEvent), null, 0, 7000);
        }

        /// <summary>
        /// Any previous timer is disposed; the first tick fires at once, then every 10000 ms.
        /// </summary>
        private static void StartKeepConnection()
        {
            SDTLoggerBase.Debug("LCICabelCommunication: Start Keep Connection");
            if (_keepConnectionTimer != null)
            {
                _keepConnectionTimer.Dispose();
            }
            _keepConnectionTimer = new Timer(new TimerCallback(OnTimedKeepConnectionEvent), null, 0, 10000);
        }

        /// <summary>
        /// Runs on a timer thread. It returns while the state is anything other than
        /// CommutationRefreshAuthorization, so after a failure the timer keeps ticking but does
        /// nothing. A failed refresh reports NoComunnication and stops system control.
        /// </summary>
        private static async void OnTimedRefreshAuthEvent(object state)
        {
            if (_connState != ConnectionStatus.CommutationRefreshAuthorization)
            {
                return;
            }
                SDTLoggerBase.Debug("LCICabelCommunication: Send Refresh Auth Event...");
            if (!await _communicationService.KeepAuthorization())
            {
                ConnState = ConnectionStatus.NoComunnication;
                StopSendSystemControl();
            }
        }

        /// <summary>
        /// Skipped while a retriever read is in progress, so the keep-alive request does not
        /// interleave with a read.
        /// </summary>
        private static async void OnTimedKeepConnectionEvent(object state)
        {
            if (_connState != ConnectionStatus.WaitingForAccesLevel2
                || (_dataRetriever != null && _dataRetriever.ReadInProgress))
            {
                return;
            }
            SDTLoggerBase.Debug("LCICabelCommunication: keep connection Event...");
            await _communicationService.KeepConnection();
        }

        /// <summary>
        /// Returns NotWriteAccess if no connection exists, and NotConnected unless authorized or
        /// waiting for level 2. Otherwise it returns WriteParameterOK, or NotKnownParameterName if
        /// the retriever throws or returns false. A DataType not listed keeps result true, so it
        /// reports WriteParameterOK.
        /// </summary>
        public static ParameterResult StartSubscribtion(SubscribtionMode mode, DataType type, string[] parameters)
        {
            if (_communicationService == null)
            {
                SDTLoggerBase.Debug("StarSubscription: _communicationService is null");
                return ParameterResult.NotWriteAccess;
            }
            SDTLoggerBase.Debug($"StarSubscription {parameters.Count()} mode={mode.ToString()} type={type.ToString()}");
            var retval = ParameterResult.NotConnected;
            if (_dataRetriever == null)
            {
                // A retriever without a configuration file is created so subscriptions can start
                // before LoadConfiguration.
                _dataRetriever = new LCIDataRetriever(null, _communicationService);
            }
            if (ConnState == ConnectionStatus.CommutationRefreshAuthorization || ConnState == ConnectionStatus.WaitingForAccesLevel2)
            {
                if (_dataRetriever != null)
                {
                    retval = ParameterResult.WriteParameterOK;
                    var result = true;
                    try
                    {
                        switch (type)
                        {
                            case DataType.Register:
                                result = _dataRetriever.SubscribeRegister(mode, parameters);
                                break;
                            case DataType.PCP:
                                result = _dataRetriever.SubscribePCP2(mode, parameters);
                                break;
                            case DataType.Service:
                                result = _dataRetriever.SubscribeService(mode, parameters);
                                break;
                            case DataType.Openbus:
                                result = _dataRetriever.SubscribeOpenbus(mode, parameters);
                                break;
                            case DataType.NidNadParam:
                                result = _dataRetriever.SubscribeNidNadParam(mode, parameters);
                                break;
                        }
                    }
                    catch (Exception ex)
                    {
                        retval = ParameterResult.NotKnownParameterName;
                        DataCommunication.UpdateStatusMsg("Invalid parameter name");
                        SDTLoggerBase.Error($"Cannot subscribe one or all parameter list {string.Join(", ", parameters)}", ex);
                    }
                    if (!result)
                    {
                        retval = ParameterResult.NotKnownParameterName;
                        DataCommunication.UpdateStatusMsg("Invalid parameter name");
                        SDTLoggerBase.Error($"Cannot subscribe one or all parameter list {string.Join(", ", parameters)}", new InvalidDataException());
                    }
                }
            }
            return retval;
        }

        public static void StopSubscribtion(string[] parameters)
        {
            _dataRetriever?.Unsubscribe(parameters);
        }

        /// <summary>
        /// The running read is broken off before all subscriptions are dropped.
        /// </summary>
        public static void RemoveAllSubscribtions()
        {
            SDTLoggerBase.Debug("Unsubscribe. Break read data");
            BreakReadData();
            if (_dataRetriever != null)
            {
                _dataRetriever.UnsubscribeAll();
            }
        }

        private static void RemoveAllSubscribtionsInternal()
        {      
        }

        /// <summary>
        /// When no instance exists, a retriever or writer is created for the file. A file not loaded
        /// yet is appended and the current service is rebound; a file loaded already (two devices of
        /// one name, e.g. auto-detect's AutoScan devices) keeps the other maps, and the writer is
        /// rebound (Connect repoints only the retriever; StopHandler clears only the retriever's files).
        /// </summary>
        public static void LoadConfiguration(string file)
        {
            if(_dataRetriever != null && !_dataRetriever.ConfigurationFiles.Contains(file))
            {
                _dataRetriever.AddConfiguration(file);
                _dataRetriever.SetCommunicationService(_communicationService);
            }
            else if (_dataRetriever == null)
            {
                _dataRetriever = new LCIDataRetriever(file, _communicationService);
            }

            if (_dataWriter != null && !_dataWriter.ConfigurationFiles.Contains(file))
            {
                _dataWriter.AddConfiguration(file);
                _dataWriter.SetCommunicationService(_communicationService);
            }
            else if (_dataWriter == null)
            {
                _dataWriter = new LCIDataWriter(file, _communicationService);
            }
            else
            {
                _dataWriter.SetCommunicationService(_communicationService);
            }
        }

        /// <summary>
        /// Only string and uint values are converted; any other value is written as an empty
        /// string. The method is async void, and a failed write is only logged. Each write is
        /// followed by a 200 ms pause.
        /// </summary>
        public static async void SetParameter(DataType type, string param, object value)
        {
            if (_dataWriter != null)
            {
                SDTLoggerBase.Debug($"Write {param} to {value}");
                string parameterValue = string.Empty;
                if (value is string)
                {
                    parameterValue = (string)value;
                }
                else if (value is uint)
                {
                    parameterValue = ((uint)value).ToString();
                }
                (bool retValue, string retMessage) = await _dataWriter.WriteValue(param, parameterValue);
                if (!retValue)
                {
                    SDTLoggerBase.Debug(retMessage);
                }
                Thread.Sleep(200);
            }
        }

        /// <summary>
        /// Writes entries one at a time, 200 ms apart, and returns a map from each failed key to
        /// its message. With no writer, nothing is written and the empty map is returned, so an
        /// empty result does not prove any write happened.
        /// </summary>
        public static async Task<Dictionary<string, string>> SetParameters(DataType parameterDataType, Dictionary<string, object> setParamsList)
        {
            Dictionary<string, string> errorResult = new Dictionary<string, string>();
            string retMessage = string.Empty;
            if (_dataWriter != null)
            {
                foreach (KeyValuePair<string, object> param in setParamsList)
                {
                    SDTLoggerBase.Debug($"Write {param.Key} to {param.Value}");
                    string parameterValue = string.Empty;
                    if (param.Value is string)
                    {
                        parameterValue = (string)param.Value;
                    }
                    else if (param.Value is uint)
                    {
                        parameterValue = ((uint)param.Value).ToString();
                    }
                    (bool retValue, string retResultMessage) = await _dataWriter.WriteValue(param.Key, parameterValue);
                    retMessage = retResultMessage;
                    if (!retValue)
                    {
                        errorResult.Add(param.Key, retMessage);
                    }
                    Thread.Sleep(200);
                }
            }
            return errorResult;
        }

        internal static void ErrorCommunication()
        {
            // Called from elsewhere in the class to report a lost link through the normal status
            // event.
            ConnState = ConnectionStatus.NoComunnication;
        }

        /// <summary>
        /// Reading is paused during the writes and resumed afterwards. The result is true only when
        /// every entry's write succeeds, and an empty dictionary returns false.
        /// </summary>
        public static async Task<bool> WriteData(String name, Dictionary<string, uint> data)
        {
            if (_dataRetriever == null || _dataWriter == null)
            {
                return false;
            }
            // Pausing stops background reads from interleaving with the register writes below.
            _dataRetriever.Pause();
            // Seeded with false for an empty dictionary. For example {A: ok, B: fail} ends false,
            // and {A: ok} ends true.
            var retval = data.Count > 0;
            SDTLoggerBase.Debug($"Write {name} register");
            foreach (var parameter in data)
            {
                SDTLoggerBase.Debug($"Write {parameter.Key} to {parameter.Value}");
                (bool value, string retMessage) = await _dataWriter.WriteValue(parameter.Key, parameter.Value);
                // Any failed write makes the overall result false.
                retval = retval && value;
                Thread.Sleep(100);
            }
            // The write response is collected once after all writes, with 100 ms allowed before
            // reading resumes.
            _dataWriter.GetWriteResponse();
            Thread.Sleep(100);
            _dataRetriever.Resume();
            return retval;
        }

        /// <summary>
        /// Writes a single named value under the same pause-write-resume sequence; the result is
        /// that one write's success.
        /// </summary>
        public static async Task<bool> WriteData(String name, String data)
        {
            if (_dataRetriever == null || _dataWriter == null)
            {
                return false;
            }
            _dataRetriever.Pause();
            var retval = false;
            SDTLoggerBase.Debug($"Write value={data} to {name} register");
            (bool value, string retMessage) = await _dataWriter.WriteValue(name, data);
            retval = value;
            Thread.Sleep(100);

            _dataWriter.GetWriteResponse();
            Thread.Sleep(100);
            _dataRetriever.Resume();
            return retval;
        }

        public static void SendSystemControl(IBControlParameter paremeter)
        {
            _communicationService.SendSystemControl(paremeter);
        }

        public static void StopSendSystemControl()
        {
            _communicationService.StopSendSystemControl();
        }

        public static void UpdateSystemControl(IBControlParameter paremeter)
        {
            _communicationService.UpdateSysControlParams(paremeter);
        }

        /// <summary>
        /// Connect uses this to pulse the power request; it needs the service that Connect created.
        /// </summary>
        public static void SetHWPowerRequest(bool powerRequest)
        {
            _communicationService.SetPowerRequest(powerRequest);
        }

        public static void BreakReadData()
        {
            if (_dataRetriever != null)
            {
                _dataRetriever.Break();
            }
        }

        /// <summary>
        /// Returns a new dictionary mapping each discovered key to its Id, so callers can change it
        /// without touching the discovered list.
        /// </summary>
        public static Dictionary<string, string> GetPortnameList()
        {
            Dictionary<string, string> ret = new Dictionary<string, string>();
            foreach(var portName in _availablePorts)
            {
                ret.Add(portName.Key, portName.Value.Id);
            }
            return ret;
        }

        /// <summary>
        /// Looks up a discovered port by key and connects it like the single-port case of
        /// ScanPorts. Nothing happens if the match has an empty Port name.
        /// </summary>
        public static async Task SelectPort(string port)
        {
            var portInfo = _availablePorts.FirstOrDefault(x => x.Key == port);
            if (!string.IsNullOrEmpty(portInfo.Value.Port))
            {
                ConnState = ConnectionStatus.PortFound;
                selectedPort = portInfo.Value;
                await Task.Run(delegate
                {
                    Connect(selectedPort);
                });
                if (ConnState == ConnectionStatus.Stopped && ConnState == ConnectionStatus.NoComunnication)
                {
                    Thread.Sleep(1000);
                }
            }
        }

        /// <summary>
        /// After this, the next LoadConfiguration or StartSubscribtion creates fresh instances.
        /// </summary>
        public static void ClearConfiguration()
        {
            if (_dataRetriever != null)
            {
                _dataRetriever.Dispose();
                _dataRetriever = null;
            }
            if (_dataWriter != null)
            {
                _dataWriter.Dispose();
                _dataWriter = null;
            }
        }
    }
}
