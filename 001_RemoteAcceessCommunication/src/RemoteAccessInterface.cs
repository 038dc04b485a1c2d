/*
 * Drives one remote access session through static state shared by all callers: a
 * RemoteAccessService for the link, a RemoteAccessDataRetriever for subscriptions, the id token
 * and the latest access info. Calls are expected in order. StartHandlerAsync creates the service,
 * OneConnectAuthorize stores the token and requests an access code, and ConnectToRemoteDevice
 * opens the link and starts a background receive loop. StartSubscribtion works only after that
 * loop reaches Logged_In. LoadConfiguration may run before or after StartHandlerAsync. Every
 * change of the current state goes through the ConnState setter, whose UpdateStatus call raises
 * ConnectionStateChanged.
 */
namespace RemoteAcceessCommunication
{
    using System;
    using System.Diagnostics;
    using System.Linq;
    using System.Text.Json;
    using System.Threading;
    using System.Threading.Tasks;
    using GlobalCommunication;
    using Calvoro.CB.SDT.Utils;

    /// <summary>
    /// RemoteAccessInterface provides an interface for handling remote connections and data retrieval.
    /// </summary>
    public static class RemoteAccessInterface
    {
        /// <summary>
        /// The current state. It is written only through the ConnState setter, so every change
        /// reaches UpdateStatus.
        /// </summary>
        private static ConnectionStatus _connState;
        /// <summary>
        /// The state seen by the last UpdateStatus call, used to hold back repeated events.
        /// StartHandlerAsync resets it to NotConnected.
        /// </summary>
        private static ConnectionStatus _prevConnState;

        /// <summary>
        /// Created by StartHandlerAsync and disposed and set to null by StopHandlerAsync. The
        /// receive loop stops once it becomes null.
        /// </summary>
        private static RemoteAccessService _remoteService;
        /// <summary>
        /// Created on the first LoadConfiguration call and kept afterwards. While it is null,
        /// StopSubscribtion does nothing and StartSubscribtion returns GeneralError.
        /// </summary>
        private static RemoteAccessDataRetriever _dataRetriever;
        /// <summary>
        /// Set only by a successful GenerateRemoteAccessCode. It is attached to every
        /// ConnectionInfo that UpdateStatus raises.
        /// </summary>
        private static RemoteAccessInfo _remoteAccessInfo;

        /// <summary>
        /// Stored by OneConnectAuthorize. It is used both for the access code request and for
        /// answering ChallengeData.
        /// </summary>
        private static string _idToken;

        /// <summary>
        /// Delegate for connection state change event.
        /// </summary>
        /// <param name="info">Provides the connection state associated with the event.</param>
        public delegate void OnConnectionStateChanged(ConnectionInfo info);

        /// <summary>
        /// Event triggered when conneciton state is changed.
        /// </summary>
        public static event OnConnectionStateChanged ConnectionStateChanged;

        /// <summary>
        /// Gets or sets the connection state. When changed, it also updates the connection status.
        /// </summary>
        internal static ConnectionStatus ConnState
        {
            get
            {
                return _connState;
            }

            private set
            {
                _connState = value;
                // Any assignment, even of the same value, runs UpdateStatus, which then decides
                // whether an event is raised.
                UpdateStatus();
            }
        }

        /// <summary>
        /// Initializes and starts the remote access handler asynchronously.
        /// </summary>
        public static async Task StartHandlerAsync()
        {
            // Resetting the previous state makes the ConnectingToCoCloud assignment below count as
            // a change, so it raises an event even on a restart.
            _prevConnState = ConnectionStatus.NotConnected;

            // 1. Create and Register RemoteAccessService
            if (_remoteService == null)
            {
                _remoteService = new RemoteAccessService();
                // A retriever made by an earlier LoadConfiguration may hold no service, or one
                // disposed by StopHandlerAsync, so it is handed the new one here.
                _dataRetriever?.SetRemoteAccessService(_remoteService);
            }

            ConnState = ConnectionStatus.ConnectingToCoCloud;
        }

        /// <summary>
        /// Triggers an asynchronous event that obtains the access code from the CO cloud and stores the result.
        /// </summary>
        /// <returns>Returns a remote access code. Returns null if none is available.</returns>
        public static async Task<RemoteAccessInfo> GenerateRemoteAccessCode()
        {
            // Defaults to ConnectionFail, so a null or empty token ends in CoCloudDenied without
            // contacting the service.
            CommunicationResultEnum errorEnumToSet = CommunicationResultEnum.ConnectionFail;

            RemoteAccessInfo remoteAccessInfo = null;
            if (_remoteService == null)
            {
                // With no service, StartHandlerAsync has not run, so this returns null and leaves
                // the state untouched.
                return null;
            }

            // 4. Send IdToken
            if (!string.IsNullOrEmpty(_idToken))
            {
                (CommunicationResultEnum enumToSet, RemoteAccessInfo info) = await _remoteService.GetAccessCode(_idToken);
                errorEnumToSet = enumToSet;
                remoteAccessInfo = info;
            }

            // Maps the service result to a connection state. Any result value not listed here
            // becomes WifiConnectionError.
            switch (errorEnumToSet)
            {
                case CommunicationResultEnum.Success:
                    _remoteAccessInfo = remoteAccessInfo;
                    // Repeated successes refresh _remoteAccessInfo but skip the setter, so no
                    // further state assignment is made.
                    if (ConnState != ConnectionStatus.RemoteAccessInfoReceived)
                    {
                        ConnState = ConnectionStatus.RemoteAccessInfoReceived;
                    }

                    break;

                case CommunicationResultEnum.AuthenticationFail:
                    ConnState = ConnectionStatus.CoCloudAuthenticationFail;
                    break;

                case CommunicationResultEnum.ConnectionClosed:
                    // A close already reported by the partner is kept rather than replaced by
                    // CoCloudConnectionError.
                    if (ConnState != ConnectionStatus.ConnectionClosedByPartner)
                    {
                        ConnState = ConnectionStatus.CoCloudConnectionError;
                    }

                    break;

                case CommunicationResultEnum.ConnectionFail:
                    ConnState = ConnectionStatus.CoCloudDenied;
                    break;

                case CommunicationResultEnum.DeviceConnectionError:
                    ConnState = ConnectionStatus.HardwareServiceError;
                    break;

                default:
                    ConnState = ConnectionStatus.WifiConnectionError;
                    break;
            }

            // Returns whatever the service gave, or null when no token was sent. Only on Success
            // is the value also stored.
            return remoteAccessInfo;
        }

        private static void UpdateStatus()
        {
            ConnectionInfo info = new ConnectionInfo();

            // Raises an event when the state differs from the last one. Connected, NotConnected
            // and Authorized are raised even when repeated: NotConnected twice in a row raises two
            // events, while CoCloudDenied twice raises one.
            if (ConnState != _prevConnState || ConnState == ConnectionStatus.Connected || ConnState == ConnectionStatus.NotConnected || ConnState == ConnectionStatus.Authorized)
            {
                info.Port = "RemoteAccess";
                info.Status = ConnState;
                info.Version = string.Empty;
                info.RemoteAccessInfo = _remoteAccessInfo;
                SDTLoggerBase.Debug($"RemoteAccess: Fire ConnectionStateChanged event for {ConnState}");

                if (ConnectionStateChanged != null)
                {
                    // Handlers run synchronously on the thread that changed the state, which can
                    // be the receive loop's thread pool thread.
                    ConnectionStateChanged(info);
                }
            }

            // Updated even when no event fires, so the next comparison is against the latest
            // state.
            _prevConnState = ConnState;
        }

        /// <summary>
        /// Handles OneConnect single-channel authorization for remote access.
        /// </summary>
        /// <param name="idToken">Specifies the idtoken required for authorization.</param>
        public static async Task OneConnectAuthorize(string idToken)
        {
            // The token must be stored before GenerateRemoteAccessCode runs, because that method
            // sends nothing when the token is empty.
            _idToken = idToken;
            ConnState = ConnectionStatus.Authorized;
            System.Diagnostics.Trace.WriteLine("Authorized");
            // Pauses the calling thread for 500 ms between raising Authorized and requesting the
            // access code.
            Thread.Sleep(500);
            await GenerateRemoteAccessCode();
        }

        /// <summary>
        /// Attempts to connect to the remote device using remote access info.
        /// </summary>
        /// <param name="remoteAccessInfo">Specifies the remote access info to connect to.</param>
        public static async Task ConnectToRemoteDevice(RemoteAccessInfo remoteAccessInfo)
        {
            // 5. Recieve auth challenge and send challenge reponse
            if (await _remoteService.EstablishConnection(remoteAccessInfo))
            {
                // The receive loop runs on the thread pool and is not awaited, so this method
                // returns once the loop starts. Only a faulted loop reaches the continuation,
                // which logs the base exception and sets ConnectionError. A loop that ends
                // normally leaves the state as it was.
                Task task = Task.Run(ReceiveMessages).ContinueWith(
                    t =>
                    {
                        SDTLoggerBase.Error(string.Format("RemoteAccess: Receive loop failed Exception: {0}", t.Exception?.GetBaseException().Message), t.Exception?.GetBaseException());
                        ConnState = ConnectionStatus.ConnectionError;
                    },
                    TaskContinuationOptions.OnlyOnFaulted);
            }
            else
            {
                // A failed connection attempt sets ConnectionError and starts no loop.
                ConnState = ConnectionStatus.ConnectionError;
            }
        }

        /// <summary>
        /// Asynchronously listens for and handles messages received from the remote service.
        /// Handles event and data messages, triggering corresponding actions based on the content.
        /// Terminates when the remote service connection is closed.
        /// </summary>
        private static async Task ReceiveMessages()
        {
            // Checked before each receive: the loop ends at the next check once StopHandlerAsync
            // has nulled the service or the link is no longer connected.
            while (RemoteAccessInterface._remoteService != null && RemoteAccessInterface._remoteService.IsConnected)
            {
                JsonDocument message = await _remoteService.ReceiveMessage();
                // A null message is skipped and the loop receives again.
                if (message != null)
                {
                    // GetProperty throws when a key is missing, which faults the loop and, through
                    // the continuation in ConnectToRemoteDevice, sets ConnectionError.
                    string messageName = message.RootElement.GetProperty("messageName").GetString();
                    string messageType = message.RootElement.GetProperty("messageType").GetString();

                    // Only the Event and Data types are handled. Other types and unknown names are
                    // ignored.
                    if (messageType == "Event")
                    {
                        switch (messageName)
                        {
                            case "CheckConnectionEvent":
                                // Marks the link as running, then answers the partner's check with
                                // ConnectionEstablishedEvent.
                                RemoteAccessInterface.ConnState = ConnectionStatus.RLICommunicationRunning;
                                await RemoteAccessInterface._remoteService.SendEventMessage(new RemoteAccessMessage("ConnectionEstablishedEvent", "Event", null));
                                break;
                            case "AuthCompletedEvent":
                                // Logged_In is the only state in which StartSubscribtion proceeds.
                                RemoteAccessInterface.ConnState = ConnectionStatus.Logged_In;
                                break;
                            case "AuthErrorEvent":
                            case "BleErrorEvent":
                                RemoteAccessInterface.ConnState = ConnectionStatus.ConnectionError;
                                break;
                            case "ConnectionClosedEvent":
                                // Keeps an earlier CoCloudConnectionError instead of replacing it
                                // with ConnectionClosedByPartner.
                                if (RemoteAccessInterface.ConnState != ConnectionStatus.CoCloudConnectionError)
                                {
                                    RemoteAccessInterface.ConnState = ConnectionStatus.ConnectionClosedByPartner;
                                }

                                break;
                            default:
                                break;
                        }
                    }
                    else if (messageType == "Data")
                    {
                        JsonElement value = message.RootElement.GetProperty("data");
                        string messageData;
                        switch (messageName)
                        {
                            case "ChallengeData":
                                RemoteAccessInterface.ConnState = ConnectionStatus.CoCloudAuthentication;
                                ChallengeData challengeData = JsonSerializer.Deserialize<ChallengeData>(value);
                                // The token, sw and challenge go to GetAuthorizationResponse. A
                                // null or empty answer sends nothing back and leaves the state at
                                // CoCloudAuthentication.
                                messageData = await RemoteAccessInterface._remoteService.GetAuthorizationResponse(RemoteAccessInterface._idToken, challengeData.sw, challengeData.challenge);
                                if (!string.IsNullOrEmpty(messageData))
                                {
                                    // deviceTypeId is read from the message root, not from data,
                                    // as a 16-bit value. A number above 65535 or a non-numeric
                                    // value throws and ends the loop.
                                    uint deviceType = message.RootElement.GetProperty("deviceTypeId").GetUInt16();
                                    // The device type and sw are recorded on the service before
                                    // the response is sent.
                                    RemoteAccessInterface._remoteService?.SetCurrentDeviceInfo(deviceType, challengeData.sw);

                                    bool isAsymmetric = challengeData.isAsymmetric;
                                    // Turns the standard Base64 characters '+' and '/' into their
                                    // URL-safe forms '-' and '_' and leaves '=' padding as is. For
                                    // example, "ab+/cd==" becomes "ab-_cd==".
                                    AuthResponseData authResponseData = new AuthResponseData(messageData.Replace('/', '_').Replace('+', '-'), isAsymmetric);
                                    RemoteAccessDataMessage dataMessage = new RemoteAccessDataMessage("AuthResponseData", "Data", null, deviceType, challengeData.sw, authResponseData);
                                    await RemoteAccessInterface._remoteService?.SendDataMessage(dataMessage);
                                }

                                break;
                            case "CustomCommandData":
                                var udsCommandData = JsonSerializer.Deserialize<CustomCommandUdsData>(value);
                                // A JSON null data value deserializes to null and is skipped.
                                if (udsCommandData != null)
                                {
                                    RemoteAccessInterface._remoteService?.CustomCommandResponseRecieved(udsCommandData);
                                }

                                break;
                            case "CommandsListResponseData":

                                var batchDataResponse = JsonSerializer.Deserialize<BatchDataResponse>(value);
                                if (batchDataResponse != null)
                                {
                                    SDTLoggerBase.Debug("Recieved data message: CommandsListResponseData");

                                    RemoteAccessInterface._remoteService?.DataListResponseRecieved(batchDataResponse);
                                }

                                break;
                            default:
                                break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Loads and initializes the remote access data retriever with a configuration file.
        /// </summary>
        /// <param name="file">The configuration file to be loaded.</param>
        public static void LoadConfiguration(string file)
        {
            // The first call creates the retriever with the current service, which may be null,
            // and subscribes to its read errors. Later calls only reload its configuration, so the
            // handler is never attached twice.
            if (_dataRetriever == null)
            {
                _dataRetriever = new RemoteAccessDataRetriever(file, _remoteService);
                _dataRetriever.ReadErrorEvent += OnReadError_Event;
            }
            else
            {
                _dataRetriever.CleanConfiguration();
                _dataRetriever.AddConfiguration(file);
            }
        }

        private static void OnReadError_Event(object sender, EventArgs e)
        {
            // Only set communicatonstate to ConnectionError if it's not already set as closed by remote
            if (ConnState != ConnectionStatus.ConnectionClosedByPartner)
            {
                ConnState = ConnectionStatus.CoCloudConnectionError;
            }
        }

        /// <summary>
        /// Starts a data subscription.
        /// </summary>
        /// <param name="mode">Subscription mode.</param>
        /// <param name="type">Subscription type.</param>
        /// <param name="parameters">Parameters to subscribe to.</param>
        /// <returns>Returns a parameter result based on if the subscription is successful.</returns>
        public static ParameterResult StartSubscribtion(SubscribtionMode mode, DataType type, string[] parameters)
        {
            // A subscription needs completed authentication. Any other state returns NotConnected
            // before anything else is checked.
            if (ConnState != ConnectionStatus.Logged_In)
            {
                return ParameterResult.NotConnected;
            }

            int retry = 0;
            // Polls up to 5 times at 300 ms each, about 1.5 s at most, and blocks the calling
            // thread while it waits.
            while (_remoteService == null && retry < 5)
            {
                retry++;
                Thread.Sleep(300);
            }

            // GeneralError is what comes back when no retriever has been loaded.
            ParameterResult parameterResult = ParameterResult.GeneralError;

            if (_dataRetriever != null)
            {
                // Starts as Success, so a DataType not listed in the switch returns Success
                // without subscribing.
                parameterResult = ParameterResult.Success;
                bool success = true;
                try
                {
                    switch (type)
                    {
                        case DataType.Register:
                            success = _dataRetriever.SubscribeRegister(mode, parameters);
                            break;
                        case DataType.PCP2:
                            success = _dataRetriever.SubscribePCP2(mode, parameters);
                            break;
                        case DataType.OpenBus:
                            success = _dataRetriever.SubscribeOpenbus(mode, parameters);
                            break;
                        case DataType.NidNadParam:
                            success = _dataRetriever.SubscribeNidNadParam(mode, parameters);
                            break;
                        default:
                            break;
                    }

                    // A false return gives CustomParametersFailed. An exception from the retriever
                    // gives the same result and is logged, not rethrown.
                    if (!success)
                    {
                        parameterResult = ParameterResult.CustomParametersFailed;
                    }

                    return parameterResult;
                }
                catch (Exception ex)
                {
                    parameterResult = ParameterResult.CustomParametersFailed;
                    SDTLoggerBase.Error(string.Format("Failed to start subscribtion Exception: {0} Stacktrace: {1}", ex.Message, ex.StackTrace), ex);
                }
            }

            return parameterResult;
        }

        /// <summary>
        /// Stops the datat subscription.
        /// </summary>
        /// <param name="parameters">Specifies what subscriptions to stop.</param>
        public static void StopSubscribtion(string[] parameters)
        {
            // Does nothing before LoadConfiguration.
            if (_dataRetriever != null)
            {
                _dataRetriever.Unsubscribe(parameters);
            }
        }

        public static void RemoveAllSubscribtions()
        {
            SDTLoggerBase.Debug("RemoteAccess: RemoveAllSubscribtions");
            if (_dataRetriever != null)
            {
                _dataRetriever.UnsubscribeAll();
            }
            // BreakReadData is started without being awaited, so the break may still be running
            // when this method returns.
            BreakReadData();
        }

        public static async Task BreakReadData()
        {
            SDTLoggerBase.Debug("RemoteAccess: Break read data");
            // With no retriever loaded, the returned task completes at once.
            if (_dataRetriever != null)
            {
                await _dataRetriever.Break();
            }
        }

        public static async Task StopHandlerAsync()
        {
            // Only disposes and forgets the service and leaves ConnState unchanged. The receive
            // loop sees null at its next check, and the retriever keeps its old reference until
            // StartHandlerAsync hands it a new one.
            if (_remoteService != null){
                _remoteService.Dispose();
                _remoteService = null;
            }
        }

        public static void ClearConfiguration()
        {
            // Does nothing before LoadConfiguration.
            if (_dataRetriever != null)
            {
                _dataRetriever.ClearDataMap();
            }
        }
    }
}
