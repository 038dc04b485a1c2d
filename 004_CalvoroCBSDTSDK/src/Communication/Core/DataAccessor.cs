/*
 * Wraps a tab page's data provider so that each IDataProvider call is forwarded only while access
 * is allowed, which means the accessor is activated, the device is marked valid and device access
 * is not suspended. A nested singleton Controller keeps one accessor per Service subtype and holds
 * the device flags that every accessor consults on each call. Callers create an accessor through
 * the controller, mark the device valid and then call Activate before forwarded calls take effect.
 * Dispose deactivates the accessor, unsubscribes it from the provider and removes it from the
 * controller, while Clear resets the flags and forgets every registered accessor.
 */
using System;
using System.Collections.Generic;
using Calvoro.CB.SDT.SDK.Logging;
using GlobalCommunication;

namespace Calvoro.CB.SDT.SDK.Communication.Core
{
    internal class DataAccessor : IDataProvider, IDisposable
    {
        #region BC
        /// <summary>
        /// Process-wide registry whose flags are shared by all accessors, so suspending or
        /// invalidating the device here blocks every accessor at once.
        /// </summary>
        internal sealed class Controller
        {
            private static Controller _instance = null;
            private static readonly object _initLocker = new object();

            private Dictionary<Type, DataAccessor> _dataAccessors;
            private readonly object _dataAccessorsLocker = new object();
            
            private Controller()
            {
                _dataAccessors = new Dictionary<Type, DataAccessor>();
                DeviceIsValid = false;
                DeviceAccessSuspended = false;
            }

            /// <summary>
            /// The lock makes lazy creation happen once even when several threads make the first
            /// call at the same time.
            /// </summary>
            public static Controller GetInstance()
            {
                lock (_initLocker)
                {
                    if (_instance == null)
                        _instance = new Controller();

                    return _instance;
                }
            }

            internal bool DeviceIsValid { get; private set; }
            internal void MarkDeviceAsValid()
            {
                DeviceIsValid = true;
            }
            internal bool DeviceAccessSuspended { get; private set; }
            internal void SuspendDeviceAccess()
            {
                DeviceAccessSuspended = true;
            }
            internal void ResumeDeviceAccess()
            {
                DeviceAccessSuspended = false;
            }

            /// <summary>
            /// Returns null when no accessor is registered for the type, and never creates one.
            /// </summary>
            public DataAccessor GetDataAccessor(Type type)
            {
                if (_dataAccessors.ContainsKey(type))
                    return _dataAccessors[type];
                else 
                    return null;
            }

            /// <summary>
            /// The type must be a strict subclass of Service, because IsSubclassOf returns false
            /// for Service itself. A repeated call for a registered type returns the existing
            /// accessor and ignores the new dataProvider.
            /// </summary>
            public DataAccessor CreateDataAccessor(Type type, SDTBaseTabPage dataProvider)
            {
                if (!type.IsSubclassOf(typeof(Service)))
                    throw new Exception("type has to inherit the Service class");
                lock (_dataAccessorsLocker)
                {
                    if (!_dataAccessors.ContainsKey(type))
                    {
                        _dataAccessors.Add(type, new DataAccessor(dataProvider, type));
                    }

                    return _dataAccessors[type];
                }
            }
            /// <summary>
            /// Removing an unregistered type does nothing. This only drops the registry entry, and
            /// Dispose calls it after unsubscribing.
            /// </summary>
            public void DetachDataAccessor(Type type)
            {
                if (!type.IsSubclassOf(typeof(Service)))
                    throw new Exception("type has to inherit the Service class");
                lock (_dataAccessorsLocker)
                {
                    if (_dataAccessors.ContainsKey(type))
                    {
                        _dataAccessors.Remove(type);
                    }
                }
            }
            /// <summary>
            /// Only clears IsActivated, so accessors stay registered and keep their DataReady
            /// subscription, and Activate can re-enable them.
            /// </summary>
            public void DeactivateAllDataAccessors()
            {
                lock (_dataAccessorsLocker)
                {
                    foreach (KeyValuePair<Type, DataAccessor> keyValuePair in _dataAccessors)
                    {
                        keyValuePair.Value.Deactivate();
                    }
                }
            }

            /// <summary>
            /// Restores both flags to their constructor values and drops the accessors without
            /// deactivating or disposing them.
            /// </summary>
            public void Clear()
            {
                DeviceIsValid = false;
                DeviceAccessSuspended = false;
                lock (_dataAccessorsLocker)
                {
                    _dataAccessors.Clear();
                }
            }
        } 
        #endregion

        private readonly SDTBaseTabPage _dataProvider;
        private readonly Type _type;

        /// <summary>
        /// Subscribes to the provider's DataReady here, and the subscription lasts until Dispose.
        /// </summary>
        private DataAccessor(SDTBaseTabPage dataProvider, Type type)
        {
            _dataProvider = dataProvider;
            _dataProvider.DataReady += OnDataReady;
            _type = type;
        }

        public bool IsActivated { get; private set; }

        /// <summary>
        /// Calling it again on an active accessor does nothing and logs nothing.
        /// </summary>
        public void Activate()
        {
            if (!IsActivated)
            {
                System.Diagnostics.Trace.WriteLine("Activate data accessor: " + _dataProvider.Name);
                IsActivated = true;
            }
        }
        /// <summary>
        /// Logs on every call, even when the accessor is already inactive.
        /// </summary>
        public void Deactivate()
        {
            SDTLogger.Debug("Deactivate data accessor: " + _dataProvider.Name);
            IsActivated = false;
        }

        public void BreakReadData()
        {
            _dataProvider.BreakReadData();
        }

        /// <summary>
        /// Deactivating first means that an event raised during teardown is already blocked before
        /// the handler is removed.
        /// </summary>
        public void Dispose()
        {
            Deactivate();
            _dataProvider.DataReady -= OnDataReady;
            Controller.GetInstance().DetachDataAccessor(this._type);
        }

        public bool IsAccessAllowed => _isAccessAllowed;
        /// <summary>
        /// Recomputed on every use from the singleton's flags, so a flag change applies
        /// immediately. For example, an activated accessor on a valid device whose access is
        /// suspended gives false.
        /// </summary>
        private bool _isAccessAllowed => IsActivated && Controller.GetInstance().DeviceIsValid && !Controller.GetInstance().DeviceAccessSuspended;

        #region IDataProvider

        public DataType ParameterDataType
        {
            get => _dataProvider.ParameterDataType;
            // Setters silently drop values while access is blocked, but getters always read
            // through to the provider.
            set { if (_isAccessAllowed) _dataProvider.ParameterDataType = value; }
        }
        public SubscribtionMode? SubscriptionMode
        {
            get => _dataProvider.SubscriptionMode;
            set { if (_isAccessAllowed) _dataProvider.SubscriptionMode = value; }
        }
        public string[] SubscriptionParameters
        {
            get => _dataProvider.SubscriptionParameters;
            set { if (_isAccessAllowed) _dataProvider.SubscriptionParameters = value; }
        }

        /// <summary>
        /// Blocked calls are ignored rather than queued.
        /// </summary>
        public void StartSubscription(object sender, EventArgs e)
        {
            if (_isAccessAllowed)
                _dataProvider.StartSubscription(sender, e);
        }
        public void StopSubscribtion()
        {
            if (_isAccessAllowed)
                _dataProvider.StopSubscribtion();
        }

        public event Action<Dictionary<string, ulong>> DataReady;
        /// <summary>
        /// Values that arrive while access is blocked are discarded, not buffered, and nothing is
        /// raised when there are no subscribers.
        /// </summary>
        private void OnDataReady(Dictionary<string, ulong> values)
        {
            if (_isAccessAllowed && DataReady != null)
                DataReady(values);
        }

        /// <summary>
        /// Returns false both when access is blocked and when the provider reports failure, so
        /// callers cannot tell the two apart.
        /// </summary>
        public bool SetParameter(string parameter, uint value)
        {
            if (_isAccessAllowed)
                return _dataProvider.SetParameter(parameter, value);
            return false;
        }

        public bool SetParameter(string parameter, string value)
        {
            if (_isAccessAllowed)
                return _dataProvider.SetParameter(parameter, value);
            return false;
        }

        public bool LCIWriteData(string name, Dictionary<string, uint> data)
        {
            if (_isAccessAllowed)
                return _dataProvider.LCIWriteData(name, data);
            return false;
        }

        /// <summary>
        /// Not gated by access checks, so it is forwarded even when the accessor is inactive or the
        /// device is suspended.
        /// </summary>
        public void SetPowerRequest(bool powerRequest)
        {
            _dataProvider.SetPowerRequest(powerRequest);
        }
        #endregion
    }
}
