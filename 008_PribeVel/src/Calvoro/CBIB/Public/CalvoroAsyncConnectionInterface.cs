/*
 * Starts the PribeVel ConnectionFactory, turns its serial, openbus and status-message events into
 * the public ConnectionInfo, OpenbusConnectionInfo and string forms, and pushes each onto its own
 * event queue. The internal Deque methods raise the matching public events. StartHandlerAsync must
 * run first, because it creates the queues the handlers push to and attaches those handlers.
 * Serial changes into or out of Connected or Disconnected start or stop DataDecoder status
 * monitoring and the forwarding of decoder responses into the response queue. Shutdown is tied to
 * CalvoroAsyncDataInterface: if a subscription started since the last stop, disposal waits until
 * that class reports everyone unsubscribed.
 */
using GlobalCommunication;
using Calvoro.CBIB.Public.Data;
using PribeVel;
using PribeVel.Connection;
using log4net.Config;
using log4net;

namespace Calvoro.CBIB.Public
{
    public static class CalvoroAsyncConnectionInterface
    {
        /// <summary>
        /// Set when a dispose was requested while subscriptions were active; the
        /// EveryOneIsUnsubscribed handler then disposes and clears it.
        /// </summary>
        private static bool stopHandler = false;
        /// <summary>
        /// Set by each SomeOneIsSubscribed event and cleared by every StopAndDisposeHandler call,
        /// so it means "a subscription started since the last stop request".
        /// </summary>
        private static bool waitForUnsubscribers = false;
        /// <summary>
        /// The four queues are created by StartConnectionFactory; they stay null until the first
        /// start, which is why Dispose and StopQueuesHandlers null-check them.
        /// </summary>
        private static ResponseEventQueue _responseQueue;
        private static SerialConnectionEventQueue _serialConnQueue;
        private static OpenbusStatusEventQueue _openbusStatusQueue;
        private static StatusMsgEventQueue _statusMsgQueue;
        private static readonly ILog Log = LogManager.GetLogger(typeof(CalvoroAsyncConnectionInterface));

        public static event OnResponse ResponseReady;

        public static event OnConnectionStateChanged ConnectionStateChanged;

        public static event OnVitalSignsReveiced VitalSignsReceived;  

        public static event OnOpenbusStateChanged OpenbusStateChanged;

        public static event OnStatusMsgChanged StatusMsgChanged;


        /// <summary>
        /// Creates fresh queues, then detaches the handlers before StartConnection so a restart on
        /// the same factory instance leaves one copy of each, and attaches them again before
        /// AutoConnect so the first state changes are caught.
        /// </summary>
        private static void StartConnectionFactory()
        {
            _responseQueue = new ResponseEventQueue();
            _statusMsgQueue = new StatusMsgEventQueue();
            _openbusStatusQueue = new OpenbusStatusEventQueue();
            _serialConnQueue = new SerialConnectionEventQueue();
            
            


            // ConfigureAndWatch reloads the log4net settings whenever this file under the
            // Resources folder of the base directory changes.
            XmlConfigurator.ConfigureAndWatch(new FileInfo(AppDomain.CurrentDomain.BaseDirectory + System.IO.Path.DirectorySeparatorChar + "Resources//log4netConfig.xml"));

            // Instance is dereferenced here before StartConnection, so it is guarded against null.
            if (ConnectionFactory.Instance != null)
            {
                ConnectionFactory.Instance.SerialConnectionStateChanged -= HandleConnState;
                ConnectionFactory.Instance.OpenbusConnectionStateChanged -= HandleOpenbusConnState;
                ConnectionFactory.Instance.StatusChanged -= HandleStatusMsgChanged;
            }

            // Removing before adding keeps exactly one EveryOneIsUnsubscribed handler across
            // repeated starts.
            CalvoroAsyncDataInterface.EveryOneIsUnsubscribed -= CalvoroAsyncDataInterface_EveryOneIsUnsubscribed;
            ConnectionFactory.StartConnection();
            ConnectionFactory.Instance.SerialConnectionStateChanged += HandleConnState;
            ConnectionFactory.Instance.OpenbusConnectionStateChanged += HandleOpenbusConnState;
            ConnectionFactory.Instance.StatusChanged += HandleStatusMsgChanged;
            ConnectionFactory.Instance.AutoConnect();
            CalvoroAsyncDataInterface.SomeOneIsSubscribed += CalvoroAsyncDataInterface_SomeOneIsSubscribed;
            CalvoroAsyncDataInterface.EveryOneIsUnsubscribed += CalvoroAsyncDataInterface_EveryOneIsUnsubscribed;
            Log.Debug("-----Log session started --------");

        }

        /// <summary>
        /// Sets the application identity to all zeros; WorkOffline(false) also comes through here,
        /// so leaving offline mode resets values given to the other overload.
        /// </summary>
        public static void StartHandlerAsync()
        {
            StartConnectionFactory();
            ConnectionFactory.Instance.AppId = 0;
            ConnectionFactory.Instance.AppMajor = 0;
            ConnectionFactory.Instance.AppMinor = 0;
            ConnectionFactory.Instance.Compatability = 0;

        }

        /// <summary>
        /// Compatability takes the numeric ApplicationType value, e.g. Programmer becomes 2.
        /// </summary>
        public static void StartHandlerAsync(ApplicationType type, uint appID, uint appMajor, uint appMinor)
        {
            StartConnectionFactory();
            ConnectionFactory.Instance.AppId = appID;
            ConnectionFactory.Instance.AppMajor = appMajor;
            ConnectionFactory.Instance.AppMinor = appMinor;
            ConnectionFactory.Instance.Compatability = (uint)type;

        }


        /// <summary>
        /// Maps each port key reported by the factory to its PortInfo.Id.
        /// </summary>
        public static Dictionary<string, string> GetPortnameList()
        {
            Dictionary<string, string> portList = new Dictionary<string, string>();
            foreach (KeyValuePair<string, PortInfo> port in ConnectionFactory.Instance.GetAvailablePorts())
            {
                portList.Add(port.Key, port.Value.Id);
            }
            return portList;
        }

        public static void SelectPort(string port)
        {
            ConnectionFactory.Instance.SelectPort(port);
        }

        /// <summary>
        /// Going offline detaches all three handlers, raises Offline and Disconnected straight to
        /// listeners on the calling thread without the queues, and then reattaches only the serial
        /// handler, so openbus and status-message changes are not forwarded while offline.
        /// </summary>
        public static void WorkOffline(bool enabled)
        {
            if (enabled)
            {                
                ConnectionFactory.Instance.StartOfflineMode();            
                ConnectionFactory.Instance.SerialConnectionStateChanged -= HandleConnState;
                ConnectionFactory.Instance.OpenbusConnectionStateChanged -= HandleOpenbusConnState;
                ConnectionFactory.Instance.StatusChanged -= HandleStatusMsgChanged;
                if (OpenbusStateChanged != null) OpenbusStateChanged(new OpenbusConnectionInfo {State = OpenbusConnectionStatus.Offline});
                if (ConnectionStateChanged != null) ConnectionStateChanged(new ConnectionInfo {Status = ConnectionStatus.Disconnected});
                ConnectionFactory.Instance.SerialConnectionStateChanged += HandleConnState;
            }
            else
            {
                ConnectionFactory.Instance.StopOfflineMode();
                StartHandlerAsync();                
            }
          
        }

        /// <summary>
        /// Detaches the handlers and stops the connection and queues, but disposes nothing.
        /// </summary>
        public static void StopHandler()
        {
            StopQueuesHandlers();
        }

        /// <summary>
        /// Example: StartSubscribtion raises SomeOneIsSubscribed, so waitForUnsubscribers is true;
        /// this call then only sets stopHandler, and the later RemoveAllSubscribtions disposes.
        /// With no subscription since the last stop it disposes at once.
        /// </summary>
        public static void StopAndDisposeHandler()
        {
            if (waitForUnsubscribers)
            {
                stopHandler = true;
            }
            else
            {
                Dispose();
            }
            waitForUnsubscribers = false;                        
        }  

        /// <summary>
        /// Write-only; the value goes straight to the factory.
        /// </summary>
        public static FirmwareUpgradeOptions AllowFirmwareUpgrade
        {
            set
            {
                ConnectionFactory.Instance.AllowFirmwareUpgrade = value;
            }
        }       

        /// <summary>
        /// Attached to DataDecoder.DataResponse only while the serial state is Connected or
        /// Disconnected.
        /// </summary>
        private static void ResponseAvailableHandler(ResponseType resp)
        {
            Log.Debug("Response received " + resp);
            _responseQueue.Push(resp);
        }
    
     
        /// <summary>
        /// Status messages are posted only when ResponseReady has a subscriber. The type checks use
        /// exact GetType equality, so derived types do not match, and the service message is posted
        /// only while DataDecoder has a service data subscription.
        /// </summary>
        internal static void DequeResponse(ResponseType resp)
        {
            if (ResponseReady != null)
            {
                ResponseReady(resp);
                if (resp.GetType() == typeof(ServiceDataStatus))
                {
                    if (DataDecoder.Instance.HasServiceDataSubscription())
                        ConnectionFactory.Instance.UpdateStatus(String.Format("Service Cmd Response: {0} retrying to collect data...", ((ServiceDataStatus) resp).Type.ToString()));
                }
                if (resp.GetType() == typeof(ExtendedOpenbusStatus))
                {
                    ConnectionFactory.Instance.UpdateStatus(String.Format("Extended Openbus Cmd Response: {0} retrying to collect data...", ((ExtendedOpenbusStatus)resp).Type.ToString()));
                }
                if (resp.GetType() == typeof(ExtendedOpenbusAlarm))
                {
                    ConnectionFactory.Instance.UpdateStatus(String.Format("Extended Openbus Alarm: {0}", ((ExtendedOpenbusAlarm)resp).Type.ToString()));
                }
            }
        }

        /// <summary>
        /// The last mapped serial state, starting as Disconnected; CalvoroAsyncDataInterface reads
        /// it through ConnState to decide whether a subscription may start.
        /// </summary>
        private static ConnectionStatus _connState = ConnectionStatus.Disconnected;
        internal static ConnectionStatus ConnState { get { return _connState; } private set { _connState = value; } }

        internal static void DequeSerialConnectionStatus(ConnectionInfo newState)
        {
            if (ConnectionStateChanged != null) ConnectionStateChanged(newState);

        }

        public static void VitalsReceived()
        {
            if (VitalSignsReceived != null) VitalSignsReceived();
        }
        

        /// <summary>
        /// Maps the serial state to ConnectionStatus, collapsing Scanning, Connecting and
        /// Disconnecting into Refreshing. Version, port and type are filled only for Connected and
        /// the two programming states. Any other state keeps the previous status.
        /// </summary>
        private static void HandleConnState(SerialConnectionData newState)
        {
            ConnectionInfo newInfo = new ConnectionInfo();
            ConnectionStatus oldStatus = _connState;
            switch (newState.State)
            {
                case SerialConnectionState.Offline:
                    _connState = ConnectionStatus.Disconnected;
                    break;
                case SerialConnectionState.NoDriver:
                    _connState = ConnectionStatus.NoDriver;
                    break;
                case SerialConnectionState.OldDriver:
                    _connState = ConnectionStatus.OldDriver;
                    break;
                case SerialConnectionState.MultipleDevices:
                    _connState = ConnectionStatus.MultipleDevices;
                    break;
                case SerialConnectionState.NoDevices:
                    _connState = ConnectionStatus.NoDevices;
                    break;                
                case SerialConnectionState.Scanning:
                case SerialConnectionState.Connecting:
                case SerialConnectionState.Disconnecting:
                    _connState = ConnectionStatus.Refreshing;
                    break;
                case SerialConnectionState.CheckingFirmware:
                    _connState = ConnectionStatus.CheckingFirmware;
                    break;
                case SerialConnectionState.UpgradingFirmware:
                    _connState = ConnectionStatus.UpgradingFirmware;
                    break;
                case SerialConnectionState.UnableToUpgrade:
                    _connState = ConnectionStatus.UnableToUpgrade;
                    break;
                case SerialConnectionState.Connected:
                    _connState = ConnectionStatus.Connected;                    
                    newInfo.Version = newState.VersionStr;
                    newInfo.Port = newState.PortName;
                    newInfo.Type = newState.IBType;
                    break;
                case SerialConnectionState.ProgrammingSyncronos:
                    _connState = ConnectionStatus.Programming;
                    newInfo.Version = "Unknown";
                    newInfo.Port = newState.PortName;
                    newInfo.Type = newState.IBType;
                    break;
                case SerialConnectionState.ProgrammingAsyncronos:
                    _connState = ConnectionStatus.Programming;
                    newInfo.Version = "Unknown";
                    newInfo.Port = newState.PortName;
                    newInfo.Type = newState.IBType;
                    break;
                default:
                    newInfo.Version = "";
                    newInfo.Port = "";
                    newInfo.Type = "";
                    newInfo.Status = _connState;
                    break;
            }
            // A repeat of the same status is pushed only for Connected or Disconnected; e.g.
            // Scanning then Connecting both map to Refreshing, so the second is not queued.
            if (_connState != oldStatus || _connState == ConnectionStatus.Connected || _connState == ConnectionStatus.Disconnected)
            {
                newInfo.Status = _connState;
                _serialConnQueue.Push(newInfo);
            }

            
            // Side effects run only on a real status change, so repeated Connected reports do not
            // restart monitoring.
            if (_connState != oldStatus)
            {
                // Leaving Connected fakes an openbus Offline report, which unsubscribes all data
                // and queues an Offline openbus status.
                if (oldStatus == ConnectionStatus.Connected) HandleOpenbusConnState(new OpenbusConnectionData(OpenbusConnectionState.Offline, 0,0,false));
                if (_connState == ConnectionStatus.Connected || _connState == ConnectionStatus.Disconnected)
                {
                    // Removing before adding keeps one response handler while status monitoring
                    // restarts.
                    DataDecoder.Instance.DataResponse -= ResponseAvailableHandler;
                    DataDecoder.Instance.StartStatusMonitoring();
                    DataDecoder.Instance.DataResponse += ResponseAvailableHandler;
                }
                else
                {
                    DataDecoder.Instance.StopStatusMonitoring();
                    DataDecoder.Instance.DataResponse -= ResponseAvailableHandler;
                }                               
            }
            
        }

        /// <summary>
        /// The raw PribeVel openbus state from the last report, used to tell whether OpenbusOK or
        /// OldFraming is a recovery.
        /// </summary>
        private static OpenbusConnectionState _openbusConnState = OpenbusConnectionState.Offline;
        internal static OpenbusConnectionState OpenbusConnState { get { return _openbusConnState; } private set { _openbusConnState = value; } }

        internal static void DequeOpenbusStatus(OpenbusConnectionInfo newState)
        {
            if (OpenbusStateChanged != null) OpenbusStateChanged(newState);
        }
        

        private static void CalvoroAsyncDataInterface_SomeOneIsSubscribed(object sender, EventArgs e)
        {
            waitForUnsubscribers = true;
        }

        /// <summary>
        /// Stops and detaches first, then disposes the data interface, the decoder and the four
        /// queues.
        /// </summary>
        private static void Dispose()
        {
            StopQueuesHandlers();
            CalvoroAsyncDataInterface.Dispose();
            DataDecoder.Instance.Dispose();
            if (_responseQueue != null) _responseQueue.Dispose();
            if (_statusMsgQueue != null) _statusMsgQueue.Dispose();
            if (_openbusStatusQueue != null) _openbusStatusQueue.Dispose();
            if (_serialConnQueue != null) _serialConnQueue.Dispose();
        }

        /// <summary>
        /// Handlers are detached before the connection stops.
        /// </summary>
        private static void StopQueuesHandlers()
        {
            if (ConnectionFactory.Instance != null)
            {
                ConnectionFactory.Instance.SerialConnectionStateChanged -= HandleConnState;
                ConnectionFactory.Instance.OpenbusConnectionStateChanged -= HandleOpenbusConnState;
                ConnectionFactory.Instance.StatusChanged -= HandleStatusMsgChanged;
            }
            ConnectionFactory.StopConnection();
            if (_responseQueue != null) _responseQueue.Stop();
            if (_statusMsgQueue != null) _statusMsgQueue.Stop();
            if (_openbusStatusQueue != null) _openbusStatusQueue.Stop();
            if (_serialConnQueue != null) _serialConnQueue.Stop();
            
        }

        /// <summary>
        /// Disposes only if a stop was deferred by StopAndDisposeHandler; the flag is cleared
        /// either way.
        /// </summary>
        private static void CalvoroAsyncDataInterface_EveryOneIsUnsubscribed(object sender, EventArgs e)
        {
            if (stopHandler)
            {
                Dispose();
            }
            stopHandler = false;
        }

        /// <summary>
        /// Supply levels are copied as reported, and the status stays Uninitalized for any state
        /// the switch does not list. Offline unsubscribes everything, while missing 8V supply,
        /// missing clock and wrong framing only pause subscriptions. OpenbusOK and OldFraming
        /// resume only when the previous raw state was neither of them; e.g. ClockMissing then
        /// OpenbusOK resumes once, and a following OldFraming does not resume again. Unknown leaves
        /// subscriptions untouched.
        /// </summary>
        private static void HandleOpenbusConnState(OpenbusConnectionData connInfo)
        {
            OpenbusConnectionInfo openbusStatus = new OpenbusConnectionInfo()
            {
                State = OpenbusConnectionStatus.Uninitalized,
                Supply8VLevel = connInfo.Supply8V,
                SupplyVPermanentLevel = connInfo.SupplyVPermanent
            };
            switch (connInfo.State)
            {
                case PribeVel.Connection.OpenbusConnectionState.Offline:
                    openbusStatus.State = OpenbusConnectionStatus.Offline;
                    DataDecoder.Instance.UnsubscribeAll();
                    break;
                case PribeVel.Connection.OpenbusConnectionState.Supply8VMissing:
                    openbusStatus.State = OpenbusConnectionStatus.Supply8VMissing;
                    DataDecoder.Instance.PauseSubscribtion();
                    break;
                case PribeVel.Connection.OpenbusConnectionState.ClockMissing:
                    openbusStatus.State = OpenbusConnectionStatus.OpenbusInactive;
                    DataDecoder.Instance.PauseSubscribtion();
                    break;
                case PribeVel.Connection.OpenbusConnectionState.WrongFraming:
                    openbusStatus.State = OpenbusConnectionStatus.OpenbusFramingFail;
                    DataDecoder.Instance.PauseSubscribtion();
                    break;
                case PribeVel.Connection.OpenbusConnectionState.OpenbusOK:
                    if (OpenbusConnState != PribeVel.Connection.OpenbusConnectionState.OpenbusOK && OpenbusConnState != PribeVel.Connection.OpenbusConnectionState.OldFraming)
                    {
                        DataDecoder.Instance.ResumeSubscribtion();
                    }
                    openbusStatus.State = OpenbusConnectionStatus.OpenbusOK;                    
                    break;
                case PribeVel.Connection.OpenbusConnectionState.OldFraming:
                    if (OpenbusConnState != PribeVel.Connection.OpenbusConnectionState.OpenbusOK && OpenbusConnState != PribeVel.Connection.OpenbusConnectionState.OldFraming)
                    {
                        DataDecoder.Instance.ResumeSubscribtion();
                    }
                    openbusStatus.State = OpenbusConnectionStatus.OpenbusFramingOld;                    
                    break;
                case PribeVel.Connection.OpenbusConnectionState.Unknown:
                    openbusStatus.State = OpenbusConnectionStatus.NA;
                    break;
            }
            // Recorded after the switch so the resume checks above compare against the previous
            // report.
            OpenbusConnState = connInfo.State;
            _openbusStatusQueue.Push(openbusStatus);
        }

        internal static void DequeStatusMsg(string msg)
        {
            if (StatusMsgChanged != null) StatusMsgChanged(msg);
        }

        /// <summary>
        /// Only the message is queued; the exception argument is dropped.
        /// </summary>
        private static void HandleStatusMsgChanged(string msg, Exception e)
        {
            _statusMsgQueue.Push(msg);
        }

        public delegate void OnResponse(ResponseType response);

        public delegate void OnConnectionStateChanged(ConnectionInfo info);

        public delegate void OnVitalSignsReveiced();

        public delegate void OnOpenbusStateChanged(OpenbusConnectionInfo info);

        public delegate void OnStatusMsgChanged(string msg);

        /// <summary>
        /// These numbers are what StartHandlerAsync writes into the factory's Compatability value.
        /// </summary>
        public enum ApplicationType
        {
            IB30 = 1,
            Programmer = 2,
            MultiplePurpose = 3,
            Safedesk = 4
        }
    }
}
