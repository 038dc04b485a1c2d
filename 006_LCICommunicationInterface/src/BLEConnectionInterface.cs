using GlobalCommunication;
using Calvoro.CB.SDT.Utils;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace LCICommunicationInterface
{
    /// <summary>
    /// The LCI link over BLE: a scan list of the control boxes in range, built from their
    /// advertisements, and the same services as the cable (LCIService, LCIDataRetriever,
    /// LCIDataWriter) over the connection to the chosen box.
    /// </summary>
    public static class BLEConnectionInterface
    {
        /// <summary>
        /// A control box advertises manufacturer data under this company id (the Bluetooth SIG's id
        /// for tests, as the real one is not known here): OEM id (u16), system status (u16,
        /// SystemStatusFlags), then the software number (ASCII), little-endian. Advertisements
        /// under any other id are not control boxes.
        /// </summary>
        private const ushort CalvoroCompanyId = 0xFFFF;
        private const int ManufacturerDataMinLength = 4;
        /// <summary>
        /// A box not heard for this long has left the scan list.
        /// </summary>
        private const int DeviceTimeoutMs = 5000;
        private const int RemoveCheckPeriodMs = 1000;

        private static readonly object _scanLock = new object();
        private static readonly Dictionary<ulong, (BLEDeviceInfo info, DateTime heard)> _devices = new Dictionary<ulong, (BLEDeviceInfo info, DateTime heard)>();
        private static IBLERadio _radio;
        private static bool _scanning;
        private static Timer _removeTimer;

        private static Timer _refreshAuthTimer;
        private static Timer _keepConnectionTimer;
        private static ConnectionStatus prevConnState;
        private static ConnectionStatus _connState;
        private static LCIDataRetriever _dataRetriever;
        private static LCIDataWriter _dataWriter;
        private static readonly BLELinkService _linkService = new BLELinkService();
        private static LCIService _communicationService;
        private static bool _bleConnectionStarted;
        private static string _connectedAddress;
        private static string _version;

        public delegate void OnConnectionStateChanged(ConnectionInfo info);
        public static event OnConnectionStateChanged ConnectionStateChanged;

        public delegate void OnCalvoroBLEDevice(BLEDeviceInfo info);
        public static event OnCalvoroBLEDevice CalvoroBLEDeviceFound;
        public static event OnCalvoroBLEDevice CalvoroBLEDeviceUpdated;
        public static event OnCalvoroBLEDevice CalvoroBLEDeviceRemoved;

        /// <summary>
        /// When false, the pairing with a box is dropped as its connection ends.
        /// </summary>
        public static bool UnpairDisabled { get; set; }

        private static ConnectionStatus ConnState
        {
            get => _connState;
            set
            {
                _connState = value;
                UpdateStatus();
            }
        }

        /// <summary>
        /// Starts the link and the scan. Connect does nothing until this has run.
        /// </summary>
        public static Task StartHandlerAsync()
        {
            _bleConnectionStarted = true;
            StartScan();
            return Task.CompletedTask;
        }

        /// <summary>
        /// Stops the scan and ends the connection. Safe to call when nothing was started.
        /// </summary>
        public static async Task StopHandler()
        {
            SDTLoggerBase.Debug("BLEcommunication: Stop Communication");
            StopScan();
            if (_bleConnectionStarted)
            {
                await StopConnection().ConfigureAwait(false);
            }
            if (_dataRetriever != null)
            {
                _dataRetriever.Dispose();
                _dataRetriever = null;
            }
            _bleConnectionStarted = false;
        }

        /// <summary>
        /// Listens for advertisements: each box heard for the first time is reported as found, a
        /// change of what it advertises (its signal strength, mostly) as updated, and a box not
        /// heard for DeviceTimeoutMs as removed.
        /// </summary>
        public static void StartScan()
        {
            lock (_scanLock)
            {
                if (_scanning || !HasRadio())
                {
                    return;
                }
                _scanning = true;
                _radio.AdvertisementReceived += OnAdvertisementReceived;
                _removeTimer = new Timer(OnRemoveTimer, null, RemoveCheckPeriodMs, RemoveCheckPeriodMs);
                _radio.StartScan();
            }
        }

        /// <summary>
        /// Ends the scan and forgets the list, so the next scan reports every box as found again.
        /// </summary>
        public static void StopScan()
        {
            lock (_scanLock)
            {
                if (!_scanning)
                {
                    return;
                }
                _scanning = false;
                _radio.AdvertisementReceived -= OnAdvertisementReceived;
                _radio.StopScan();
                _removeTimer.Dispose();
                _removeTimer = null;
                _devices.Clear();
            }
        }

        /// <summary>
        /// The events are raised under the scan lock, so found, updated and removed reach the
        /// listeners in order. The list keeps one info per box and updates it in place, so a
        /// listener that keeps the info it was given on found sees the new values.
        /// </summary>
        private static void OnAdvertisementReceived(BLEAdvertisement advertisement)
        {
            BLEDeviceInfo heard = ReadAdvertisement(advertisement);
            if (heard == null)
            {
                return;
            }
            lock (_scanLock)
            {
                if (!_scanning)
                {
                    return;
                }
                if (!_devices.TryGetValue(heard.DeviceId, out var known))
                {
                    _devices[heard.DeviceId] = (heard, DateTime.UtcNow);
                    CalvoroBLEDeviceFound?.Invoke(heard);
                    return;
                }
                _devices[heard.DeviceId] = (known.info, DateTime.UtcNow);
                if (!known.info.Equals(heard))
                {
                    known.info.Name = heard.Name;
                    known.info.SignalStrength = heard.SignalStrength;
                    known.info.SWNumber = heard.SWNumber;
                    known.info.OemId = heard.OemId;
                    known.info.IsConnectable = heard.IsConnectable;
                    known.info.SystemStatus = heard.SystemStatus;
                    CalvoroBLEDeviceUpdated?.Invoke(known.info);
                }
            }
        }

        /// <summary>
        /// The device info of a control box's advertisement, or null for any other advertiser.
        /// </summary>
        private static BLEDeviceInfo ReadAdvertisement(BLEAdvertisement advertisement)
        {
            byte[] data = advertisement.ManufacturerData;
            if (advertisement.CompanyId != CalvoroCompanyId || data == null || data.Length < ManufacturerDataMinLength)
            {
                return null;
            }
            return new BLEDeviceInfo
            {
                DeviceId = advertisement.Address,
                Name = advertisement.LocalName,
                SignalStrength = advertisement.Rssi,
                MacAddress = FormatAddress(advertisement.Address),
                OemId = data[0] | data[1] << 8,
                SystemStatus = (SystemStatusFlags)(data[2] | data[3] << 8),
                SWNumber = Encoding.ASCII.GetString(data, ManufacturerDataMinLength, data.Length - ManufacturerDataMinLength),
                IsConnectable = advertisement.IsConnectable
            };
        }

        /// <summary>
        /// The 48-bit device address as "AA:BB:CC:DD:EE:FF".
        /// </summary>
        private static string FormatAddress(ulong address)
        {
            return string.Join(":", Enumerable.Range(0, 6).Select(i => ((byte)(address >> (40 - 8 * i))).ToString("X2")));
        }

        private static void OnRemoveTimer(object state)
        {
            lock (_scanLock)
            {
                DateTime now = DateTime.UtcNow;
                foreach (var device in _devices.Values.Where(d => (now - d.heard).TotalMilliseconds > DeviceTimeoutMs).ToList())
                {
                    _devices.Remove(device.info.DeviceId);
                    CalvoroBLEDeviceRemoved?.Invoke(device.info);
                }
            }
        }

        /// <summary>
        /// Connects the box, then checks its LCI version as the cable does: 2.0, 2.1 and anything
        /// from 2.2 up give CommunicationOk, no answer NoComunnication, any other InvalidDevice. A
        /// box that cannot be reached gives ConnectionError.
        /// </summary>
        public static async Task ConnectDeviceAsync(ulong deviceId)
        {
            if (!_bleConnectionStarted || !HasRadio())
            {
                return;
            }
            await StopConnection().ConfigureAwait(false);
            _connectedAddress = FormatAddress(deviceId);
            _version = null;
            ConnState = ConnectionStatus.Connecting;
            try
            {
                await _linkService.ConnectDeviceAsync(_radio, deviceId).ConfigureAwait(false);
            }
            catch (Exception e) when (e is IOException || e is System.Net.Sockets.SocketException)
            {
                SDTLoggerBase.Error($"BLEcommunication: cannot connect {_connectedAddress}", e);
                ConnState = ConnectionStatus.ConnectionError;
                return;
            }
            // A new service for each connection; the retriever and the writer are repointed to it.
            _communicationService = new LCIService(_linkService, 0, 0, 0, 0);
            if (_dataRetriever != null)
            {
                _dataRetriever.SetCommunicationService(_communicationService);
            }
            if (_dataWriter != null)
            {
                _dataWriter.SetCommunicationService(_communicationService);
            }

            _version = await _communicationService.ReadVersion().ConfigureAwait(false);
            if (!double.TryParse(_version, NumberStyles.Float, CultureInfo.InvariantCulture, out double version))
            {
                ConnState = ConnectionStatus.InvalidDevice;
            }
            else if (version < 0)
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
        }

        /// <summary>
        /// The radio is loaded on first use; without one the link reports NoDriver.
        /// </summary>
        private static bool HasRadio()
        {
            if (_radio == null)
            {
                _radio = BLERadio.Load();
            }
            if (_radio == null)
            {
                ConnState = ConnectionStatus.NoDriver;
            }
            return _radio != null;
        }

        /// <summary>
        /// The state is set to Stopped first, so timer callbacks that fire before disposal see a
        /// state they ignore.
        /// </summary>
        private static async Task StopConnection()
        {
            if (_communicationService == null)
            {
                return;
            }
            ConnState = ConnectionStatus.Stopped;
            if (_refreshAuthTimer != null)
            {
                _refreshAuthTimer.Dispose();
                _refreshAuthTimer = null;
            }
            if (_keepConnectionTimer != null)
            {
                _keepConnectionTimer.Dispose();
                _keepConnectionTimer = null;
            }
            if (_dataRetriever != null)
            {
                _dataRetriever.Dispose();
                _dataRetriever = null;
            }
            _communicationService.Dispose();
            _communicationService = null;
            await _linkService.DisconnectDeviceAsync(!UnpairDisabled).ConfigureAwait(false);
        }

        /// <summary>
        /// Raises ConnectionStateChanged when the state changes. Busy, Connecting and InvalidDevice
        /// fire again even when repeated, as on the cable.
        /// </summary>
        private static void UpdateStatus()
        {
            if (ConnState != prevConnState ||
                ConnState == ConnectionStatus.Busy ||
                ConnState == ConnectionStatus.Connecting ||
                ConnState == ConnectionStatus.InvalidDevice)
            {
                var info = new ConnectionInfo { Port = _connectedAddress, Status = ConnState, Version = _version };
                SDTLoggerBase.Debug($"BLE: Fire ConnectionStateChanged event for {ConnState}");
                ConnectionStateChanged?.Invoke(info);
            }
            prevConnState = ConnState;
        }

        /// <summary>
        /// Retries up to 3 times while the box reports Busy, as on the cable.
        /// </summary>
        public static async Task OneConnectAuthorize(string token)
        {
            if (_communicationService == null)
            {
                return;
            }
            CommunicationResultEnum resultEnum = CommunicationResultEnum.Busy;
            int attempts = 0;
            while (resultEnum == CommunicationResultEnum.Busy && _bleConnectionStarted && attempts < 3)
            {
                resultEnum = await _communicationService.OneConnectAuthorize(token, _version);
                Thread.Sleep(100);
                attempts++;
            }

            switch (resultEnum)
            {
                case CommunicationResultEnum.Ok:
                    ConnState = ConnectionStatus.CommutationRefreshAuthorization;
                    StartAuthorizationRefresh();
                    break;
                case CommunicationResultEnum.NotAuthorized:
                    ConnState = ConnectionStatus.CommunicationNotAunthorized;
                    break;
                case CommunicationResultEnum.InvalidCertificate:
                    ConnState = ConnectionStatus.CommunicationInvalidCertificate;
                    break;
                case CommunicationResultEnum.NetworkError:
                    if (ConnState != ConnectionStatus.OfflineMode)
                    {
                        ConnState = ConnectionStatus.CommunicationNetworkError;
                    }
                    break;
                case CommunicationResultEnum.Noresponse:
                    ConnState = ConnectionStatus.WaitingForAccesLevel2;
                    StartKeepConnection();
                    break;
                default:
                    ConnState = ConnectionStatus.AuthorizationFailed;
                    break;
            }
        }

        /// <summary>
        /// Loops for as long as the box answers Busy and the handler is running, as on the cable.
        /// </summary>
        public static async Task LocalAuthorize(string pemFilePath, uint keyNum, byte accessLevel)
        {
            if (_communicationService == null)
            {
                return;
            }
            CommunicationResultEnum resultEnum = CommunicationResultEnum.Busy;
            while (resultEnum == CommunicationResultEnum.Busy && _bleConnectionStarted)
            {
                resultEnum = await _communicationService.LocalAuthorize(pemFilePath, keyNum, accessLevel, _version);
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
        /// Refreshes the authorization right away and then every 7 s while the state stays
        /// CommutationRefreshAuthorization.
        /// </summary>
        private static void StartAuthorizationRefresh()
        {
            _refreshAuthTimer?.Dispose();
            _refreshAuthTimer = new Timer(OnTimedRefreshAuthEvent, null, 0, 7000);
        }

        /// <summary>
        /// Sends keep-alive right away and then every 10 s while the state stays
        /// WaitingForAccesLevel2.
        /// </summary>
        private static void StartKeepConnection()
        {
            _keepConnectionTimer?.Dispose();
            _keepConnectionTimer = new Timer(OnTimedKeepConnectionEvent, null, 0, 10000);
        }

        private static void ErrorCommunication()
        {
            ConnState = ConnectionStatus.NoComunnication;
        }

        private static async void OnTimedRefreshAuthEvent(object state)
        {
            LCIService service = _communicationService;
            if (_connState != ConnectionStatus.CommutationRefreshAuthorization || service == null)
            {
                return;
            }
            if (!await service.KeepAuthorization())
            {
                ConnState = ConnectionStatus.NoComunnication;
                service.StopSendSystemControl();
            }
        }

        private static async void OnTimedKeepConnectionEvent(object state)
        {
            LCIService service = _communicationService;
            if (_connState != ConnectionStatus.WaitingForAccesLevel2 || service == null
                || (_dataRetriever != null && _dataRetriever.ReadInProgress))
            {
                return;
            }
            await service.KeepConnection();
        }

        /// <summary>
        /// As on the cable: subscribes only in the authorized or level-2 states (otherwise
        /// NotConnected); no connection gives NotWriteAccess, bad names NotKnownParameterName.
        /// </summary>
        public static ParameterResult StartSubscribtion(SubscribtionMode mode, DataType type, string[] parameters)
        {
            if (_communicationService == null)
            {
                SDTLoggerBase.Debug("BLE StarSubscription: _communicationService is null");
                return ParameterResult.NotWriteAccess;
            }
            if (_dataRetriever == null)
            {
                _dataRetriever = new LCIDataRetriever(null, _communicationService) { CommunicationLost = ErrorCommunication };
            }
            if (ConnState != ConnectionStatus.CommutationRefreshAuthorization && ConnState != ConnectionStatus.WaitingForAccesLevel2)
            {
                return ParameterResult.NotConnected;
            }
            var retval = ParameterResult.WriteParameterOK;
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
                result = false;
                SDTLoggerBase.Error($"Cannot subscribe one or all parameter list {string.Join(", ", parameters)}", ex);
            }
            if (!result)
            {
                retval = ParameterResult.NotKnownParameterName;
                DataCommunication.UpdateStatusMsg("Invalid parameter name");
            }
            return retval;
        }

        public static void StopSubscribtion(string[] parameters)
        {
            if (_dataRetriever != null)
            {
                _dataRetriever.Unsubscribe(parameters);
            }
        }

        public static void RemoveAllSubscribtions()
        {
            BreakReadData();
            if (_dataRetriever != null)
            {
                _dataRetriever.UnsubscribeAll();
            }
        }

        public static void BreakReadData()
        {
            if (_dataRetriever != null)
            {
                _dataRetriever.Break();
            }
        }

        /// <summary>
        /// As on the cable: a file not loaded yet is added to the retriever and the writer; a missing
        /// instance is made for the file; a file loaded already (two devices of one name, e.g.
        /// auto-detect's AutoScan devices) keeps the other maps.
        /// </summary>
        public static void LoadConfiguration(string file)
        {
            if (_dataRetriever != null && !_dataRetriever.ConfigurationFiles.Contains(file))
            {
                _dataRetriever.AddConfiguration(file);
                _dataRetriever.SetCommunicationService(_communicationService);
            }
            else if (_dataRetriever == null)
            {
                _dataRetriever = new LCIDataRetriever(file, _communicationService) { CommunicationLost = ErrorCommunication };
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
        }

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

        /// <summary>
        /// Values that are neither string nor uint are written as an empty string, as on the cable.
        /// </summary>
        public static async void SetParameter(DataType type, string param, object value)
        {
            if (_dataWriter == null)
            {
                return;
            }
            (bool retValue, string retMessage) = await _dataWriter.WriteValue(param, ParameterText(value));
            if (!retValue)
            {
                SDTLoggerBase.Debug(retMessage);
            }
            Thread.Sleep(200);
        }

        /// <summary>
        /// Writes each entry in turn; the map returned holds the failed keys with their messages.
        /// </summary>
        public static async Task<Dictionary<string, string>> SetParameters(DataType parameterDataType, Dictionary<string, object> setParamsList)
        {
            var errorResult = new Dictionary<string, string>();
            if (_dataWriter != null)
            {
                foreach (KeyValuePair<string, object> param in setParamsList)
                {
                    (bool retValue, string retMessage) = await _dataWriter.WriteValue(param.Key, ParameterText(param.Value));
                    if (!retValue)
                    {
                        errorResult.Add(param.Key, retMessage);
                    }
                    Thread.Sleep(200);
                }
            }
            return errorResult;
        }

        private static string ParameterText(object value)
        {
            if (value is string text)
            {
                return text;
            }
            return value is uint number ? number.ToString() : string.Empty;
        }

        /// <summary>
        /// Reading is paused during the writes; the result is true only when every entry's write
        /// succeeds, as on the cable.
        /// </summary>
        public static async Task<bool> WriteData(string name, Dictionary<string, uint> data)
        {
            if (_dataRetriever == null || _dataWriter == null)
            {
                return false;
            }
            _dataRetriever.Pause();
            var retval = data.Count > 0;
            SDTLoggerBase.Debug($"BLE: Write {name} register");
            foreach (var parameter in data)
            {
                (bool value, string retMessage) = await _dataWriter.WriteValue(parameter.Key, parameter.Value);
                retval = retval && value;
                Thread.Sleep(100);
            }
            _dataWriter.GetWriteResponse();
            Thread.Sleep(100);
            _dataRetriever.Resume();
            return retval;
        }

        public static void SendSystemControl(IBControlParameter paremeter)
        {
            _communicationService?.SendSystemControl(paremeter);
        }

        public static void StopSendSystemControl()
        {
            _communicationService?.StopSendSystemControl();
        }

        public static void UpdateSystemControl(IBControlParameter paremeter)
        {
            _communicationService?.UpdateSysControlParams(paremeter);
        }
    }
}
