using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using GlobalCommunication;
using Calvoro.CBIB.Public.Data;
using PribeVel.Connection;
using log4net;

namespace PribeVel
{
    /// <summary>
    /// The data side of the IB link: one request handler per protocol (Openbus, ExtendedOpenbus,
    /// Service), their name maps loaded from register maps, and the lines from the box handed to
    /// them. Parameter names are "namespace.name" of the register map, as on the LCI link; a name
    /// not in the map may also be given as its address (frame#N, device#D.register#R,
    /// file#F.offset#O.range#R).
    /// </summary>
    internal class DataDecoder
    {
        /// <summary>
        /// After an error answer the subscribed values are asked for again this much later.
        /// </summary>
        private const int RetryDelay = 1000;
        private const int SimulationInterval = 1000;

        private static readonly ILog Log = LogManager.GetLogger(typeof(DataDecoder));
        private static readonly object InstanceLock = new object();
        private static DataDecoder _instance;

        private readonly OpenbusRequestHandler _openbus = new OpenbusRequestHandler();
        private readonly ExtendedOpenbusRequestHandler _extendedOpenbus = new ExtendedOpenbusRequestHandler();
        private readonly ServiceRequestHandler _service = new ServiceRequestHandler();
        private readonly RequestHandler[] _handlers;
        private System.Threading.Timer _simulation;
        private System.Threading.Timer _retry;
        private volatile bool _paused;

        private DataDecoder()
        {
            _handlers = new RequestHandler[] { _extendedOpenbus, _service, _openbus };
            foreach (RequestHandler handler in _handlers)
            {
                RequestHandler h = handler;
                h.DataEvent += OnData;
                h.ResponseEvent += OnResponse;
                h.ResumeSubscribtionPhysicalEvent += () => h.ResumeSubscribtion();
            }
        }

        /// <summary>
        /// The decoder; a new one after Dispose.
        /// </summary>
        public static DataDecoder Instance
        {
            get
            {
                lock (InstanceLock)
                {
                    return _instance ?? (_instance = new DataDecoder());
                }
            }
        }

        public event HandleDataFromIB NewDataAvailable;
        public event HandleResponseFromIB DataResponse;

        /// <summary>
        /// Adds the register map's Openbus, ExtendedOpenbus and Service maps; other protocols are
        /// not spoken through the IB box. In a map the device is the Extended Openbus device or
        /// the service-data file, the register the register, frame or service-data offset.
        /// </summary>
        public void LoadFile(string file)
        {
            if (!File.Exists(file)) throw new FileNotFoundException("Register map not found", file);
            foreach (dataMappingsDataMap map in dataMappings.LoadFromXmlDocument(file).dataMap)
            {
                foreach (dataMappingsDataMapParam param in map.param.Where(p => p.index != null && p.index.registerSpecified))
                {
                    string name = string.IsNullOrEmpty(map.@namespace) ? param.name : map.@namespace + "." + param.name;
                    uint register = param.index.registerAsUint;
                    if (map.protocol.Contains("Extended"))
                        _extendedOpenbus.DataMap[name] = new ExtendedOpenbusIndex(map.deviceAsUint, register,
                            param.index.is32Bit || (param.index.sizeSpecified && param.index.sizeAsUint == 4));
                    else if (map.protocol.Contains("Service"))
                        _service.DataMap[name] = new ServiceDataIndex(map.deviceAsUint, register);
                    else if (map.protocol.Contains("Openbus"))
                        _openbus.DataMap[name] = new OpenbusIndex(register);
                }
            }
        }

        public void ClearDataMaps()
        {
            _openbus.DataMap.Clear();
            _extendedOpenbus.DataMap.Clear();
            _service.DataMap.Clear();
        }

        /// <summary>
        /// Writes the loaded parameters with their addresses to PribeVelDocumentation.txt in the
        /// application folder.
        /// </summary>
        public void GenerateDocumentation()
        {
            StringBuilder text = new StringBuilder("Parameters of the IB link (name, address)").AppendLine();
            foreach (DataType type in new[] { DataType.Openbus, DataType.ExtendedOpenbus, DataType.Service })
            {
                text.AppendLine().AppendLine(type.ToString());
                foreach (string name in GetAvailableParameters(type).OrderBy(n => n))
                    text.AppendLine("  " + name + "\t" + Handler(type).GetAddressAsString(name));
            }
            string file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PribeVelDocumentation.txt");
            try
            {
                File.WriteAllText(file, text.ToString());
                ConnectionFactory.Instance.UpdateStatus("Documentation written to " + file);
            }
            catch (Exception e)
            {
                ConnectionFactory.Instance.UpdateStatus("Writing the documentation failed: " + e.Message, e);
            }
        }

        public List<string> GetAvailableParameters(DataType type)
        {
            switch (type)
            {
                case DataType.Openbus:
                    return _openbus.DataMap.Keys.ToList();
                case DataType.ExtendedOpenbus:
                    return _extendedOpenbus.DataMap.Keys.ToList();
                case DataType.Service:
                    return _service.DataMap.Keys.ToList();
            }
            return new List<string>();
        }

        public bool SubscribeExtendedOpenbus(bool oneShot, string[] parameters)
        {
            return _extendedOpenbus.Subscribe(Mode(oneShot), parameters);
        }

        public bool SubscribeService(bool oneShot, string[] parameters)
        {
            return _service.Subscribe(Mode(oneShot), parameters);
        }

        public bool SubscribeOpenbus(bool oneShot, string[] parameters)
        {
            return _openbus.Subscribe(Mode(oneShot), parameters);
        }

        public bool SetExtendedOpenbus(string parameter, uint value)
        {
            return _extendedOpenbus.Set(parameter, value);
        }

        public bool SetExtendedOpenbus(Dictionary<string, uint> indexes)
        {
            return _extendedOpenbus.Set(indexes);
        }

        /// <summary>
        /// Setting service data clears it; the value is not used.
        /// </summary>
        public bool SetService(string parameter, uint value)
        {
            return _service.Set(parameter, value);
        }

        public bool SetService(Dictionary<string, uint> indexes)
        {
            return _service.Set(indexes);
        }

        public bool SetOpenbus(string parameter, uint value)
        {
            return _openbus.Set(parameter, value);
        }

        public bool SetOpenbus(Dictionary<string, uint> indexes)
        {
            return _openbus.Set(indexes);
        }

        public string GetExtendedOpenbusAddressAsString(string parameter)
        {
            return _extendedOpenbus.GetAddressAsString(parameter);
        }

        public string GetServiceAddressAsString(string parameter)
        {
            return _service.GetAddressAsString(parameter);
        }

        public string GetOpenbusAddressAsString(string parameter)
        {
            return _openbus.GetAddressAsString(parameter);
        }

        public bool HasServiceDataSubscription()
        {
            return _service.HasSubscription();
        }

        public void UnsubscribeAll()
        {
            foreach (RequestHandler handler in _handlers) handler.Unsubscribe();
        }

        /// <summary>
        /// Stops the reads while the bus is down; ResumeSubscribtion restarts them.
        /// </summary>
        public void PauseSubscribtion()
        {
            _paused = true;
            foreach (RequestHandler handler in _handlers) handler.PauseSubscribtion();
        }

        /// <summary>
        /// Restarts only what PauseSubscribtion stopped: reads still running are not sent twice.
        /// </summary>
        public void ResumeSubscribtion()
        {
            if (!_paused) return;
            _paused = false;
            foreach (RequestHandler handler in _handlers) handler.ResumeSubscribtion();
        }

        /// <summary>
        /// Asks the box to report its Openbus state: it answers with &lt;IB resp="status"/&gt; and
        /// then sends &lt;systemState/&gt; twice a second.
        /// </summary>
        public void StartStatusMonitoring()
        {
            ConnectionFactory.Instance.WriteSerialPortDataReq(IB30Commands.status(1));
        }

        public void StopStatusMonitoring()
        {
            ConnectionFactory.Instance.WriteSerialPortDataReq(IB30Commands.status(0));
        }

        /// <summary>
        /// Stops the handlers; the next Instance is a new decoder with empty maps.
        /// </summary>
        public void Dispose()
        {
            StopSimulation();
            if (_retry != null) _retry.Dispose();
            _extendedOpenbus.Dispose();
            lock (InstanceLock)
            {
                if (_instance == this) _instance = null;
            }
        }

        /// <summary>
        /// Offline mode: the handlers feed simulated values for what is subscribed, once a second.
        /// </summary>
        internal void StartSimulation()
        {
            StopSimulation();
            _simulation = new System.Threading.Timer(_ =>
            {
                foreach (RequestHandler handler in _handlers) handler.SimulateData();
            }, null, SimulationInterval, SimulationInterval);
        }

        internal void StopSimulation()
        {
            if (_simulation != null) _simulation.Dispose();
            _simulation = null;
        }

        /// <summary>
        /// Gives a line to the handlers, answers first; false when none of them took it.
        /// </summary>
        internal bool HandleLine(string line)
        {
            foreach (RequestHandler handler in _handlers)
            {
                if (handler.HandleResponse(line)) return true;
            }
            foreach (RequestHandler handler in _handlers)
            {
                if (handler.HandleData(line)) return true;
            }
            return false;
        }

        private static RequestHandler.SubscribtionState Mode(bool oneShot)
        {
            return oneShot ? RequestHandler.SubscribtionState.OneShot : RequestHandler.SubscribtionState.Continous;
        }

        private RequestHandler Handler(DataType type)
        {
            return type == DataType.ExtendedOpenbus ? _extendedOpenbus : type == DataType.Service ? (RequestHandler)_service : _openbus;
        }

        private void OnData(Dictionary<string, ulong> data)
        {
            if (NewDataAvailable != null) NewDataAvailable(data);
        }

        /// <summary>
        /// An error answer ends a chain of reads, so the subscribed values are asked for again.
        /// </summary>
        private void OnResponse(ResponseType response)
        {
            if (DataResponse != null) DataResponse(response);
            RequestHandler retry = null;
            if (response is ExtendedOpenbusStatus status && status.Type == ExtendedOpenbusStatusType.Error) retry = _extendedOpenbus;
            if (response is ServiceDataStatus service && service.Type != ServiceDataStatusType.Cleared && _service.HasSubscription()) retry = _service;
            if (retry == null) return;
            Log.Debug("Retrying " + retry.Signature + " after " + response.GetType().Name);
            if (_retry != null) _retry.Dispose();
            _retry = new System.Threading.Timer(_ => retry.ResumeSubscribtion(), null, RetryDelay, System.Threading.Timeout.Infinite);
        }
    }
}
