/*
 * Wraps an SDTBaseTabPage data provider so that its writes, subscription calls and DataReady
 * events pass through only while access is allowed. Access is allowed when the accessor is
 * activated, the shared Controller marks the device valid, and device access is not suspended. The
 * nested Controller is a lazily created singleton that keeps one accessor per Service-derived type
 * and holds the device flags every accessor checks. A typical order is
 * Controller.CreateDataAccessor, Activate and MarkDeviceAsValid; until all three have happened,
 * gated calls do nothing or return false.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows.Forms;
using GlobalCommunication;
using Calvoro.CB.SDT.SDK.Logging;

namespace Calvoro.CB.SDT.SDK.Communication.Core
{
  internal class DataAccessor : IDataProvider, IDisposable
  {
    /// <summary>
    /// Only Controller calls this. Subscribing here means every provider event goes through
    /// OnDataReady's gate before reaching this accessor's subscribers.
    /// </summary>
    private DataAccessor(SDTBaseTabPage dataProvider, Type type)
    {
      _dataProvider = dataProvider;
      _dataProvider.DataReady += OnDataReady;
      _type = type;
    }

    public bool IsActivated { get; private set; }

    /// <summary>
    /// Repeated calls are no-ops, so the trace line is written only when the flag goes from false
    /// to true.
    /// </summary>
    public void Activate()
    {
      if(!IsActivated)
      {
        Trace.WriteLine("Activate data accessor: " + _dataProvider.Name);
        IsActivated = true;
      }
    }

    /// <summary>
    /// This runs unconditionally, and afterwards every gated setter, call and forwarded event is
    /// dropped.
    /// </summary>
    public void Deactivate()
    {
      SDTLogger.Debug("Deactivate data accessor: " + _dataProvider.Name);
      IsActivated = false;
    }

    /// <summary>
    /// This call is not gated, so it reaches the provider even while access is not allowed.
    /// </summary>
    public void BreakReadData()
    {
      _dataProvider.BreakReadData();
    }


    /// <summary>
    /// Deactivating first drops events still arriving before the unsubscribe. Removing the type
    /// from the registry lets a later CreateDataAccessor for the same type build a fresh accessor.
    /// </summary>
    public void Dispose()
    {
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
    /// All three conditions must hold; for example, an activated accessor on a valid device returns
    /// false while access is suspended.
    /// </summary>
    private bool _isAccessAllowed
    {
      get
      {
        return IsActivated &&
               Controller.GetInstance().DeviceIsValid &&
               !Controller.GetInstance().DeviceAccessSuspended;
      }
    }

    /// <summary>
    /// Getters always read the provider, while setters are silently ignored when access is not
    /// allowed; the same pattern applies to the next two properties.
    /// </summary>
    public DataType ParameterDataType
    {
      get
      {
        return _dataProvider.ParameterDataType;
      }
      set
      {
        if (_isAccessAllowed)
          _dataProvider.ParameterDataType = value;
      }
    }

    public SubscribtionMode? SubscriptionMode
    {
      get
      {
        return _dataProvider.SubscriptionMode;
      }
      set
      {
        if (_isAccessAllowed)
          _dataProvider.SubscriptionMode = value;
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
          _dataProvider.SubscriptionParameters = value;
      }
    }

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
    /// Provider data is discarded, not queued, while access is not allowed.
    /// </summary>
    private void OnDataReady(Dictionary<string, ulong> values)
    {
      if(_isAccessAllowed && DataReady != null)
        DataReady(values);
    }

    /// <summary>
    /// A false result can mean either that access was blocked or that the provider itself reported
    /// failure; the other write methods below behave the same way.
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
    /// This passes through ungated, like BreakReadData.
    /// </summary>
    public void SetPowerRequest(bool powerRequest)
    {
      _dataProvider.SetPowerRequest(powerRequest);
    }

    internal sealed class Controller
    {
      /// <summary>
      /// Double creation is prevented by taking the lock on every call, not just the first one.
      /// </summary>
      public static Controller GetInstance()
      {
        lock(_initLocker)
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

      private Controller()
      {
        _dataAccessors = new Dictionary<Type, DataAccessor>();
        DeviceIsValid = false;
        DeviceAccessSuspended = false;
      }
      public DataAccessor GetDataAccessor(Type type)
      {
        if (_dataAccessors.ContainsKey(type))
          return _dataAccessors[type];
        return null;
      }

      /// <summary>
      /// A type that does not derive from Service throws. If an accessor already exists for the
      /// type, it is returned and the given dataProvider is ignored.
      /// </summary>
      public DataAccessor CreateDataAccessor(Type type, SDTBaseTabPage dataProvider)
      {
        if (!type.IsSubclassOf(typeof(Service)))
          throw new Exception("type has to inherit the Service class");
        lock(_dataAccessorsLocker)
        {
          if (!_dataAccessors.ContainsKey(type))
          {
            _dataAccessors.Add(type, new DataAccessor(dataProvider, type));
          }
          return _dataAccessors[type];
        }
      }

      /// <summary>
      /// The type check matches the one in CreateDataAccessor; an unregistered type is a no-op.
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
      /// Accessors stay registered, so each one can be activated again.
      /// </summary>
      public void DeactivateAllDataAccessors()
      {
        lock (_dataAccessorsLocker)
        {
          foreach (KeyValuePair<Type, DataAccessor> keyValue in _dataAccessors)
          {
            keyValue.Value.Deactivate();
          }
        }
      }

      /// <summary>
      /// Accessors are dropped without being deactivated or disposed. Any accessor still referenced
      /// elsewhere stays gated off because DeviceIsValid is false until MarkDeviceAsValid runs
      /// again.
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

      private Dictionary<Type, DataAccessor> _dataAccessors;
      private readonly object _dataAccessorsLocker = new object();
      private static Controller _instance = null;
      private static readonly object _initLocker = new object();
    }

    private readonly SDTBaseTabPage _dataProvider;
    private readonly Type _type;

  }
}
