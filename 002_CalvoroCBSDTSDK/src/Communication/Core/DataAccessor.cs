/*
 * DataAccessor wraps an SDTBaseTabPage and forwards parameter, subscription and write calls to it
 * only while access is allowed: the accessor is activated, the device is marked valid, and device
 * access is not suspended. The nested Controller is a lazily created singleton that holds one
 * accessor per Service-derived type along with the device flags that every accessor reads on each
 * gated call. Accessors can only be made through Controller.CreateDataAccessor because the
 * constructor is private. Disposing an accessor deactivates it, unhooks it from the page's
 * DataReady event and removes its registry entry.
 */
using Calvoro.CB.SDT.SDK.Logging;
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Calvoro.CB.SDT.SDK.Communication.Core
{
    internal class DataAccessor : IDataProvider, IDisposable
    {
        internal sealed class Controller
        {
            /// <summary>
            /// Created on the first GetInstance call and then shared by every DataAccessor.
            /// </summary>
            private static Controller _instance = null;
            private static readonly object _initLocker = new object();

            /// <summary>
            /// Keyed by the Service-derived type, so a later CreateDataAccessor call for the same
            /// type returns the existing accessor and ignores the new tab page.
            /// </summary>
            private Dictionary<Type, DataAccessor> _dataAccessors;
            private readonly object _dataAccessorsLocker = new object();

            private Controller()
            {
                _dataAccessors = new Dictionary<Type, DataAccessor>();
                // Until MarkDeviceAsValid is called, no accessor passes the access check, even one
                // that has been activated.
                DeviceIsValid = false;
                DeviceAccessSuspended = false;
            }

            public static Controller GetInstance()
            {
                // The null check and the creation both happen under the lock, so callers racing on
                // the first call all receive the same instance.
                lock (_initLocker)
                {
                    if (_instance == null)
                    {
                        _instance = new Controller();
                    }
                    return _instance;
                }
            }

            /// <summary>
            /// Shared by every accessor; once set, it stays true until Clear.
            /// </summary>
            internal bool DeviceIsValid { get; private set; }
            internal void MarkDeviceAsValid()
            {
                DeviceIsValid = true;
            }
            /// <summary>
            /// While true, every gated setter, call and DataReady forward on every accessor is
            /// skipped, but IsActivated is left unchanged.
            /// </summary>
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
            /// Returns null for an unregistered type; unlike the other methods, it does not check
            /// that the type derives from Service.
            /// </summary>
            public DataAccessor GetDataAccessor(Type type)
            {
                if (_dataAccessors.ContainsKey(type))
                {
                    return _dataAccessors[type];
                }
                return null;
            }
            /// <summary>
            /// IsSubclassOf is false for Service itself, so only strict subclasses are accepted.
            /// Example: a first call with type A and page P1 creates an accessor on P1; a later
            /// call with A and P2 returns that same P1 accessor.
            /// </summary>
            public DataAccessor CreateDataAccessor(Type type, SDTBaseTabPage dataProvider)
            {
                if (!type.IsSubclassOf(typeof(Service)))
                {
                    throw new Exception("type has to inherit the Service class");
                }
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
            /// Only removes the registry entry and does not deactivate or unhook the accessor;
            /// DataAccessor.Dispose does those steps before calling here. An unregistered type is
            /// ignored.
            /// </summary>
            public void DetachDataAccessor(Type type)
            {
                if (!type.IsSubclassOf(typeof(Service)))
                {
                    throw new Exception("type has to inherit the Service class");
                }
                lock (_dataAccessorsLocker)
                {
                    if (_dataAccessors.ContainsKey(type))
                    {
                        _dataAccessors.Remove(type);
                    }
                }
            }

            /// <summary>
            /// Only clears IsActivated; entries stay registered and can be turned back on with
            /// Activate.
            /// </summary>
            public void DeactivateAllDataAccessors()
            {
                lock (_dataAccessorsLocker)
                {
                    foreach (var dataAccessorEntry in _dataAccessors)
                    {
                        dataAccessorEntry.Value.Deactivate();
                    }
                }
            }

            /// <summary>
            /// Resets both flags to their constructor values and drops every entry without
            /// deactivating or disposing it, so the dropped accessors stay subscribed to their
            /// pages' DataReady events.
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

        private readonly SDTBaseTabPage _dataProvider;
        private readonly Type _type;

        /// <summary>
        /// Subscribes to DataReady immediately, so page events arrive even before Activate, but
        /// OnDataReady drops them until access is allowed.
        /// </summary>
        private DataAccessor(SDTBaseTabPage dataProvider, Type type)
        {
            _dataProvider = dataProvider;
            _dataProvider.DataReady += OnDataReady;
            _type = type;
        }

        public bool IsActivated { get; private set; }
        /// <summary>
        /// Logs only on the false-to-true change; repeated calls do nothing.
        /// </summary>
        public void Activate()
        {
            if (!IsActivated)
            {
                System.Diagnostics.Trace.WriteLine("Activate data accessor: " + ((Control)_dataProvider).Name);
                IsActivated = true;
            }
        }
        public void Deactivate()
        {
            SDTLogger.Debug("Deactivate data accessor: " + ((Control)_dataProvider).Name);
            IsActivated = false;
        }
        public void BreakReadData()
        {
            _dataProvider.BreakReadData();
        }
        public void Dispose()
        {
            // Deactivating first means the page events that follow are dropped by OnDataReady
            // before the handler is removed and the entry is detached.
            Deactivate();
            _dataProvider.DataReady -= OnDataReady;
            Controller.GetInstance().DetachDataAccessor(_type);
        }

        public bool IsAccessAllowed
        {
            get
            {
                return _isAccessAllowed;
            }
        }
        /// <summary>
        /// All three conditions are read fresh on each call, so changes to the controller flags
        /// take effect on the next call without notifying any accessor.
        /// </summary>
        private bool _isAccessAllowed
        {
            get
            {
                return IsActivated &&
                    Controller.GetInstance().DeviceIsValid && !Controller.GetInstance().DeviceAccessSuspended;
            }
        }

        /// <summary>
        /// Getters always read the page, while setters silently drop the value when access is
        /// blocked, so a getter called afterwards still returns the page's old value.
        /// </summary>
        public GlobalCommunication.DataType ParameterDataType
        {
            get
            {
                return _dataProvider.ParameterDataType;
            }
            set
            {
                if (_isAccessAllowed)
                {
                    _dataProvider.ParameterDataType = value;
                }
            }
        }
        public GlobalCommunication.SubscribtionMode? SubscriptionMode
        {
            get
            {
                return _dataProvider.SubscriptionMode;
            }
            set
            {
                if (_isAccessAllowed)
                {
                    _dataProvider.SubscriptionMode = value;
                }
            }
        }
        public string[] SubscriptionParameters
        {
            get
            {
                return _dataProvider.SubscriptionParameters;
            }
            set
            {
                if (_isAccessAllowed)
                {
                    _dataProvider.SubscriptionParameters = value;
                }
            }
        }
        /// <summary>
        /// Does nothing when access is blocked and gives the caller no signal.
        /// </summary>
        public void StartSubscription(object sender, EventArgs e)
        {
            if (_isAccessAllowed)
            {
                _dataProvider.StartSubscription(sender, e);
            }
        }
        public void StopSubscribtion()
        {
            if (_isAccessAllowed)
            {
                _dataProvider.StopSubscribtion();
            }
        }

        public event Action<Dictionary<string, ulong>> DataReady;
        /// <summary>
        /// Values are forwarded only when access is allowed and a subscriber exists; otherwise the
        /// dictionary is discarded, not queued.
        /// </summary>
        private void OnDataReady(Dictionary<string, ulong> values)
        {
            if (_isAccessAllowed)
            {
                if (DataReady != null)
                {
                    DataReady(values);
                }
            }
        }

        public bool SetParameter(string parameter, uint value)
        {
            // Returns false both when access is blocked and when the page returns false, so the
            // caller can't tell these cases apart.
            return (_isAccessAllowed ? _dataProvider.SetParameter(parameter, value) : false);
        }
        public bool SetParameter(string parameter, String value)
        {
            return (_isAccessAllowed ? _dataProvider.SetParameter(parameter, value) : false);
        }
        public bool LCIWriteData(string name, Dictionary<string, uint> data)
        {
            return (_isAccessAllowed ? _dataProvider.LCIWriteData(name, data) : false);
        }
        /// <summary>
        /// Not gated by the access check, so it reaches the page even while the accessor is
        /// deactivated or suspended.
        /// </summary>
        public void SetPowerRequest(bool powerRequest)
        {
            _dataProvider.SetPowerRequest(powerRequest);
        }
    }
}
