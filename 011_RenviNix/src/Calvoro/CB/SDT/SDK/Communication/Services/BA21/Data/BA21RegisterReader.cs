/*
 * Reads device registers on a background thread in two modes: a one-shot list read once and
 * reported together, and a continuous list read one register at a time in rotation. On each pass,
 * a pending one-shot list takes priority over the continuous list. The thread starts in OnStarted
 * and blocks on the base class's pause handle. RequestImmidiateData queues a one-shot read and
 * blocks on _syncOperationWaitHandle until the thread publishes _resultData. ReadRegister chooses
 * the transport from SDTGlobal.CommunicationType, and in RemoteAccess mode a one-shot list is read
 * as a single batch through ReadDataListLCI. Context methods save and restore the two lists and
 * the pending flag.
 */
using GlobalCommunication;
using GlobalUI;
using Calvoro.CB.SDT.SDK.Communication.Services.CO.Commands;
using Calvoro.CB.SDT.SDK.Logging;
using Calvoro.CB.SDT.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Calvoro.CB.SDT.SDK.Communication.Services.BA21.Data
{
  public class BA21RegisterReader<U, D> : RegisterReader<U, D>
    where U : struct, IConvertible
    where D : struct, IConvertible
  {
    /// <summary>
    /// The current _nud is added to this base value to form the read command; for example, _nud 3
    /// gives 1283.
    /// </summary>
    private const ushort CONTROL_BOX_READ_COMMAND = 1280;

    /// <summary>
    /// This is the NID used in RemoteAccess parameter names when a register has no positive Nid.
    /// </summary>
    private const byte PCP2_NID = 34;

    public event Action<Dictionary<uint, RegisterReadData>> OneShotDataReady;

    public event Action<RegisterReadData> ContinuousDataReady;

    public event Action<RegisterDescription> ProgressDataReading;

    /// <summary>
    /// This is the node last given to an Add request. Both one-shot and continuous reads use it, so
    /// a new one-shot request also changes the node for continuous reads.
    /// </summary>
    private ushort _nud;

    private RegisterDescription[] _continuousReadList = null;

    private readonly object _continuousReadListLocked = new object();

    /// <summary>
    /// The read thread sets this after each one-shot result. Because it is auto-reset, each Set
    /// releases one waiter in RequestImmidiateData.
    /// </summary>
    private AutoResetEvent _syncOperationWaitHandle;

    /// <summary>
    /// Number of callers currently waiting in RequestImmidiateData.
    /// </summary>
    private int _immediateWaiters;

    private RegisterDescription[] _oneShotReadList = null;

    private readonly object _oneShotReadListLocker = new object();
    /// <summary>
    /// This is the next position in the continuous list; it is reset to 0 whenever the list is
    /// replaced.
    /// </summary>
    private int _continuousIndex;
    /// <summary>
    /// The thread replaces this dictionary after each one-shot pass, and RequestImmidiateData
    /// returns it directly.
    /// </summary>
    private Dictionary<uint, RegisterReadData> _resultData = new Dictionary<uint, RegisterReadData>();
    /// <summary>
    /// While this is true, further AddOneShotRequest calls are rejected and RequestImmidiateData
    /// waits for the pending read instead of queuing its own list.
    /// </summary>
    private bool _oneShotReadRequested = false;
    private Thread ReadThread;

    public BA21RegisterReader()
    {
      ResumeAutomatically = true;
      _syncOperationWaitHandle = new AutoResetEvent(false);
    }

    /// <summary>
    /// The one-shot lock is always taken before the continuous lock here and in the two methods
    /// below, so the three methods keep the same nesting order. The snapshot stores the array
    /// references, not copies.
    /// </summary>
    protected override Core.IServiceContext OnGetContext()
    {
      lock (_oneShotReadListLocker)
      {
        lock (_continuousReadListLocked)
        {
          return new BA21RegisterReaderContext<U, D>()
          {
            _continuousReadListSnapshot = _continuousReadList,
            _oneShotReadListSnapshot = _oneShotReadList,
            _oneShotReadRequestedSnapshot = _oneShotReadRequested
          };
        }
      }
    }

    /// <summary>
    /// The cast throws InvalidCastException if a context of any other type is passed.
    /// </summary>
    protected override void OnSetContext(Core.IServiceContext context)
    {
      lock (_oneShotReadListLocker)
      {
        lock (_continuousReadListLocked)
        {
          BA21RegisterReaderContext<U, D> register_context = (BA21RegisterReaderContext<U, D>)context;
          _continuousReadList = register_context._continuousReadListSnapshot;
          _oneShotReadList = register_context._oneShotReadListSnapshot;
          _oneShotReadRequested = register_context._oneShotReadRequestedSnapshot;
        }
      }
    }

    protected override void OnSetNullContext()
    {
      lock (_oneShotReadListLocker)
      {
        lock (_continuousReadListLocked)
        {
          _continuousReadList = null;
          _oneShotReadList = null;
          _oneShotReadRequested = false;
        }
      }
    }

    /// <summary>
    /// A new thread is created on every start; _threadFunc exits once IsStarted turns false.
    /// </summary>
    protected override void OnStarted()
    {
      base.OnStarted();
      ReadThread = new Thread(_threadFunc);
      ReadThread.Start();
    }

    /// <summary>
    /// Clearing the lists leaves the thread nothing to read. Setting both handles wakes a thread
    /// blocked on the pause handle and any caller waiting for a result. ObjectDisposedException is
    /// ignored because Dispose may already have closed a handle. The join waits up to 5 s twice; if
    /// the thread is still alive after that, the reference is kept.
    /// </summary>
    protected override void OnStopped()
    {
      base.OnStopped();
      _continuousReadList = null;
      _oneShotReadList = null;
      lock (_oneShotReadListLocker)
      {
        _oneShotReadList = null;
        _oneShotReadRequested = false;
      }
      lock (_continuousReadListLocked)
      {
        _continuousReadList = null;
      }
      try
      {
        _pauseWaitHandle.Set();
      }
      catch (ObjectDisposedException)
      {

      }
      try
      {

        _syncOperationWaitHandle.Set();
      }
      catch (ObjectDisposedException)
      {

      }
      if (ReadThread != null && ReadThread.IsAlive)
      {
        if (ReadThread.Join(5000))
          ReadThread = null;
        else
        {
          SDTLogger.Debug($"BA21RegisterReader: ReadThread was not stopped; IsStarted = {IsStarted} Wait more...");
          if (ReadThread.Join(5000))
            ReadThread = null;
          else
            SDTLogger.Debug($"BA21RegisterReader: ReadThread was not stopped");
        }
      }
    }

    /// <summary>
    /// If a one-shot list is pending when pausing, subscribers receive null to signal that no data
    /// will follow, so handlers must accept null.
    /// </summary>
    protected override void OnPaused()
    {
      base.OnPaused();
      if (_oneShotReadList != null)
      {
        OneShotDataReady?.Invoke(null);
      }
    }

    protected override void OnResumed()
    {
      base.OnResumed();
    }

    /// <summary>
    /// Stop handles the shutdown. The handles are then set again so that nothing stays blocked
    /// before the sync handle is closed, and a last 1 s join follows.
    /// </summary>
    public override void Dispose()
    {
      Stop();
      Thread.Sleep(500);
      base.Dispose();
      try
      {
        _pauseWaitHandle.Set();
      }
      catch (ObjectDisposedException)
      {

      }
      try
      {
        _syncOperationWaitHandle.Set();
      }
      catch (ObjectDisposedException)
      {

      }
      if (_syncOperationWaitHandle != null)
        _syncOperationWaitHandle.Close();
      if (ReadThread != null && ReadThread.IsAlive)
      {
        ReadThread.Join(1000);
      }
      ReadThread = null;
    }
    /// <summary>
    /// Replacing the list and resetting the index restarts the rotation at the first register.
    /// LCI-style connections resume through ResumeServiceForLCIRequets, while other connections
    /// resume only if paused.
    /// </summary>
    public void AddContinuousRequest(ushort nud, IEnumerable<RegisterDescription> registers)
    {
      lock (_continuousReadListLocked)
      {
        if (SDTGlobal.CommunicationType == CommunicationTypeEnum.C3I || SDTGlobal.CommunicationType == CommunicationTypeEnum.LoadCell || SDTGlobal.CommunicationType == CommunicationTypeEnum.RemoteAccess)
        {
          ResumeServiceForLCIRequets();
        }
        else if (IsPaused)
          Resume();
        System.Diagnostics.Trace.WriteLine($"Add continuous request nad: {nud}");
        _nud = nud;
        _continuousReadList = registers.ToArray();
        _continuousIndex = 0;
      }
    }

    /// <summary>
    /// This returns false and changes nothing while an earlier one-shot read is still pending.
    /// </summary>
    public bool AddOneShotRequest(ushort nud, IEnumerable<RegisterDescription> registers)
    {
      lock (_oneShotReadListLocker)
      {
        if (!_oneShotReadRequested)
        {
          if (SDTGlobal.CommunicationType == CommunicationTypeEnum.C3I || SDTGlobal.CommunicationType == CommunicationTypeEnum.LoadCell || SDTGlobal.CommunicationType == CommunicationTypeEnum.RemoteAccess)
          {
            ResumeServiceForLCIRequets();
          }
          else if (IsPaused)
            Resume();
          System.Diagnostics.Trace.WriteLine($"Add one shot request nud: {nud}");
          _nud = nud;
          _oneShotReadRequested = true;
          _oneShotReadList = registers.ToArray();
          return true;
        }
        else
        {
          return false;
        }
      }
    }

    /// <summary>
    /// The JSON items are converted outside the lock. Unlike the other overload, _nud is not
    /// changed, and every communication type except BA21 takes the LCI resume path.
    /// </summary>
    public bool AddOneShotRequest(ReportRequestItems reportRequestItem)
    {
      List<RegisterDescription> regs = RegisterInfoConverter.ConvertFromJsonRequest(reportRequestItem);

      lock (_oneShotReadListLocker)
      {

        if (!_oneShotReadRequested)
        {
          if (SDTGlobal.CommunicationType != CommunicationTypeEnum.BA21)
          {
            ResumeServiceForLCIRequets();
          }
          else if (IsPaused)
            Resume();
          System.Diagnostics.Trace.WriteLine("Add one shot request");
          _oneShotReadRequested = true;
          _oneShotReadList = regs.ToArray();
          return true;
        }
        else
        {
          return false;
        }
      }
    }

    /// <summary>
    /// If a one-shot read is already pending, this caller's list is not queued; it waits for that
    /// pending read and gets its result. The wait has no timeout. After waking, the reader is
    /// paused, and the returned dictionary is the same instance the thread stores in _resultData.
    /// </summary>
    public Dictionary<uint, RegisterReadData> RequestImmidiateData(IEnumerable<RegisterDescription> registers)
    {
      lock (_oneShotReadListLocker)
      {
        _resultData.Clear();
        if (!IsStarted) Start();

        if (!_oneShotReadRequested)
        {
          if (IsPaused)
            Resume();
          if (SDTGlobal.CommunicationType == CommunicationTypeEnum.C3I || SDTGlobal.CommunicationType == CommunicationTypeEnum.LoadCell || SDTGlobal.CommunicationType == CommunicationTypeEnum.RemoteAccess)
          {
            ResumeServiceForLCIRequets();
          }       
          System.Diagnostics.Trace.WriteLine("Add one shot request");
          // Resetting discards a signal left over from an earlier one-shot that nobody waited for,
          // so the wait below blocks until this request's result is ready.
          _syncOperationWaitHandle.Reset();
          _oneShotReadRequested = true;
          _oneShotReadList = registers.ToArray();
        }
      }

      // With an auto-reset event, each Set wakes only one waiter. Each woken caller that sees
      // others still waiting sets the event again, so the release passes along the waiters one by
      // one.
      Interlocked.Increment(ref _immediateWaiters);
      _syncOperationWaitHandle.WaitOne();
      if (Interlocked.Decrement(ref _immediateWaiters) > 0)
        _syncOperationWaitHandle.Set();
      Pause();
      return _resultData;
    }

    /// <summary>
    /// A timeout on the pause handle just loops again, which rechecks IsStarted at least every 35 s
    /// while paused.
    /// </summary>
    private void _threadFunc()
    {
      _continuousIndex = 0;
      while (IsStarted)
      {
        if (_pauseWaitHandle.WaitOne(TimeSpan.FromSeconds(35)))
        {
          if (!IsStarted) return;
          RegisterDescription[] oneShotReadList = null;
          RegisterDescription[] oneShotSource = null;
          // The list is copied under the lock so the slow reads run without holding it. The
          // original reference is kept so that completion can tell whether the list was replaced
          // meanwhile.
          lock (_oneShotReadListLocker)
          {
            if (_oneShotReadRequested && _oneShotReadList != null)
            {
              oneShotSource = _oneShotReadList;
              oneShotReadList = _oneShotReadList.ToArray();
            }
          }
          
          if (oneShotReadList != null && IsStarted)
          {
            Dictionary<uint, RegisterReadData> allData = new Dictionary<uint, RegisterReadData>();
            SDTLogger.Debug($"buf length={oneShotReadList.Length}");
            // Keys join the decimal digits of Nad and RegNumber when Nad is nonzero; for example,
            // Nad 5 and register 120 give key 5120. When Nad is zero, the key is RegNumber alone.
            if (SDTGlobal.CommunicationType == CommunicationTypeEnum.RemoteAccess && IsStarted)
            {             
              var readValues = RemoteAccessReadRegisters(oneShotReadList);
              foreach (RegisterReadData val in readValues)
              {
                if (val.Nad != 0)
                {
                  string nustr = val.Nad.ToString() + val.RegNumber.ToString();
                  // Different pairs can give the same key; the later one is kept.
                  allData[uint.Parse(nustr)] = val;
                }
                else
                  allData.Add(val.RegNumber, val);
              }
            }
            else
            {
              // The loop ends early when the reader stops or CancelOneShotReading clears the flag,
              // and the partial results are still published.
              for (int i = 0; i < oneShotReadList.Length && IsStarted && _oneShotReadRequested; i++)
              {
                SDTLogger.Debug($"ReadRegister nid={oneShotReadList[i].Nid} nad={oneShotReadList[i].Nad} paramId={oneShotReadList[i].RegNumber}");
                RegisterReadData val = ReadRegister(oneShotReadList[i]);
                if (oneShotReadList[i].NidNadRequest)
                {
                  // NidNad registers get the concatenated key. Other registers are keyed by
                  // RegNumber with Add, so two of them with the same number throw
                  // ArgumentException.
                  allData[uint.Parse((oneShotReadList[i].Nad).ToString() + oneShotReadList[i].RegNumber.ToString())] = val;
                }
                else
                  allData.Add(oneShotReadList[i].RegNumber, val);
                UpdateProgress(i, oneShotReadList.Length);
              }
            }

            // The copy keeps _resultData separate from the dictionary handed to OneShotDataReady.
            _resultData = allData.ToDictionary(entry => entry.Key, entry => entry.Value);
            _syncOperationWaitHandle.Set();
            lock (_oneShotReadListLocker)
            {
              // The pending state is cleared only if the list is still the one that was read. A
              // list installed during the read, for example after a cancel or a context restore,
              // stays queued.
              if (ReferenceEquals(_oneShotReadList, oneShotSource))
              {
                _oneShotReadList = null;
                _oneShotReadRequested = false;
              }
            }
            // The event is suppressed while paused, because OnPaused already reported null for a
            // pending one-shot.
            if (IsStarted && !IsPaused && OneShotDataReady != null)
              OneShotDataReady(allData);
          }
          else if (IsStarted)
          {
            // Only one register is read per pass, so a new one-shot request waits for at most one
            // continuous read. With three registers, the order is 0, 1, 2, 0, and so on.
            RegisterDescription currentRegister = null;
            lock (_continuousReadListLocked)
            {
              if (_continuousReadList == null)
              {
                currentRegister = null;
                _continuousIndex = 0;
              }
              else
              {
                if (_continuousIndex >= _continuousReadList.Length)
                {
                  _continuousIndex = 0;
                  currentRegister = _continuousReadList[_continuousIndex++];
                  System.Diagnostics.Trace.WriteLine($"Continuous read: current register {currentRegister}");
                }
                else
                {
                  currentRegister = _continuousReadList[_continuousIndex++];
                  System.Diagnostics.Trace.WriteLine($"Continuous read: current register {currentRegister}");
                }
              }
            }
            if (currentRegister == null)
            {
              // With no continuous list, the thread idles in 200 ms steps until a list arrives or
              // the reader stops.
              if (IsStarted) Thread.Sleep(200);
            }
            else
            {
              if (IsStarted)
              {
                SDTLogger.Debug($"BA21RegisterReader: ReadRegister {currentRegister.RegNumber}");
                ProgressDataReading?.Invoke(currentRegister);
                RegisterReadData val = ReadRegister(currentRegister);
                SDTLogger.Debug($"BA21RegisterReader: Ready register {val.RegNumber} Value: {val.Value}");
                if (IsStarted && ContinuousDataReady != null)
                  ContinuousDataReady(val);
              }
            }
          }
        }
      }
    }

    /// <summary>
    /// For BA21, a NidNadRequest register is not read and comes back as value 0 with no error. The
    /// new interface uses the extended read for PCP2, or for Auto when Size is 2, passing reg.Size;
    /// otherwise it uses the old read with size 2. The older framework chooses by Size == 2 and
    /// passes 0 either way.
    /// </summary>
    private RegisterReadData ReadRegister(RegisterDescription reg)
    {
      string error = null;
      ulong value = 0;
      ulong[] multyPartValue = null;

      switch (SDTGlobal.CommunicationType)
      {
        case CommunicationTypeEnum.BA21:
          if (!reg.NidNadRequest)
          {
            if (SDTGlobal.FrameworkInterface == FrameworkInterfaceType.New)
            {
              if (SDTGlobal.PCPVersion == PCPMode.PCP2 || ((SDTGlobal.PCPVersion == PCPMode.Auto) && reg.Size == 2))
                value = ReadDataExtendedOpenBus((ushort)(CONTROL_BOX_READ_COMMAND + _nud), reg.RegNumber, reg.Size, out error);
              else
                value = OldInterfaceReadData((ushort)(CONTROL_BOX_READ_COMMAND + _nud), reg.RegNumber, 2, out error);
            }
            else
            {
              if (reg.Size == 2)
                value = ReadDataExtendedOpenBus((ushort)(CONTROL_BOX_READ_COMMAND + _nud), reg.RegNumber, 0, out error);
              else
                value = OldInterfaceReadData((ushort)(CONTROL_BOX_READ_COMMAND + _nud), reg.RegNumber, 0, out error);
            }
          }
          break;

        case CommunicationTypeEnum.C3I:
        case CommunicationTypeEnum.LoadCell:
        case CommunicationTypeEnum.RemoteAccess:
          if (reg.NidNadRequest)
          {
            // The byte casts keep only the low 8 bits, so 300 becomes 44.
            multyPartValue = ReadDataLCI((ushort)(byte)reg.Nid, (ushort)(byte)reg.Nad, reg.RegNumber, out error);
            value = multyPartValue[0];
          }
          else
          {
            // This assigns the node to the caller's RegisterDescription object itself, so the
            // result and later reads of that register carry _nud.
            reg.Nad = _nud;
            multyPartValue = ReadDataLCI(_nud, reg.RegNumber, out error);
            value = multyPartValue[0];
          }
          break;
      }
      // Any error produces a result with the text "N/A". Signed registers reinterpret the bits, so
      // 0xFFFFFFFFFFFFFFFF becomes -1. More than one returned part gives a multi-part result.
      if (!String.IsNullOrEmpty(error))
      {
        return new RegisterReadData(reg.Nad, reg.RegNumber, reg.Description, reg.RequestItem, "N/A", error);
      }
      else
      {
        if (reg.isSigned)
        {
          return new RegisterReadData(reg.Nad, reg.RegNumber, reg.Description, reg.RequestItem, (long)value);
        }
        else if (multyPartValue != null && multyPartValue.Length > 1)
        {
          return new RegisterReadData(reg.Nad, reg.RegNumber, reg.Description, reg.RequestItem, multyPartValue);
        }
        else
        {
          return new RegisterReadData(reg.Nad, reg.RegNumber, reg.Description, reg.RequestItem, value);
        }
      }
    }
    /// <summary>
    /// The input is cut into chunks of 20 characters, the digit count of ulong.MaxValue. A chunk
    /// that does not parse, such as 20 digits above ulong.MaxValue, is dropped without an error.
    /// </summary>
    private ulong[] SplitValueToUlongParts(string input)
    {
      int maxLength = ulong.MaxValue.ToString().Length;
      List<ulong> parts = new List<ulong>();

      for (int i = 0; i < input.Length; i += maxLength)
      {
        string part = input.Substring(i, Math.Min(maxLength, input.Length - i));

        if (ulong.TryParse(part, out ulong parsedValue)) // Convert to ulong and store
          parts.Add(parsedValue);
      }

      return parts.ToArray();
    }
    /// <summary>
    /// This works like the method above but uses 19-character chunks, the digit count of
    /// long.MaxValue, and parses them as long.
    /// </summary>
    private long[] SplitValueToLongParts(string input)
    {
      int maxLength = long.MaxValue.ToString().Length;
      List<long> parts = new List<long>();

      for (int i = 0; i < input.Length; i += maxLength)
      {
        string part = input.Substring(i, Math.Min(maxLength, input.Length - i));

        if (long.TryParse(part, out long parsedValue)) // Convert to long and store
          parts.Add(parsedValue);
      }

      return parts.ToArray();
    }
    /// <summary>
    /// Each register becomes a name such as NID#34.NAD#3.ParamId#120, with PCP2_NID and _nud
    /// filling in non-positive values. Outside RemoteAccess, this returns an empty list.
    /// </summary>
    private List<RegisterReadData> RemoteAccessReadRegisters(RegisterDescription[] regs)
    {
      List<RegisterReadData> ret = new List<RegisterReadData>();
      string error = null;
      List<string> param = new List<string>();

      foreach (RegisterDescription reg1 in regs)
      {
        var nid = reg1.Nid > 0 ? reg1.Nid : PCP2_NID;
        var nad = reg1.Nad > 0 ? reg1.Nad : _nud;
        param.Add($"NID#{nid}.NAD#{nad}.ParamId#{reg1.RegNumber}");
      }

      if (SDTGlobal.CommunicationType == CommunicationTypeEnum.RemoteAccess)
      {
        var resultsDic = ReadDataListLCI(param.ToArray(), out error);
        foreach (var reg in resultsDic)
        {
          // Part and error-code entries are skipped here; they are read alongside their main entry
          // further below.
          if (reg.Key.EndsWith("_part2") || reg.Key.EndsWith("_errorCode"))
          {
            continue;
          }

          var parameters = reg.Key.Split(".");
          uint nid = 0; uint nad = 0; uint paramId = 0;
          foreach (var parameter in parameters)
          {
            if (!parameter.Contains("#"))
            {
              continue;
            }

            var val = parameter.Split("#");
            if (val[0].ToUpper().StartsWith("NID")) nid = uint.Parse(val[1]);
            if (val[0].ToUpper().StartsWith("NAD")) nad = uint.Parse(val[1]);
            if (val[0].ToUpper().StartsWith("PARAMID")) paramId = uint.Parse(val[1]);
          }

          // If no register matches on NID, NAD and number, the first register with the same number
          // is used instead; if none matches, the entry is skipped.
          var regFromSet = regs.FirstOrDefault(x=>x.Nad == nad && x.Nid == nid && x.RegNumber == paramId);
          if (regFromSet == null)
            regFromSet = regs.FirstOrDefault(x => x.RegNumber == paramId);
          if (regFromSet != null)
          {
            // The error text comes from the first _errorCode entry anywhere in the results, not
            // one tied to this register. Codes below 16 map to CommunicationResultEnum, and higher
            // codes are truncated to a byte and mapped to NegativeResponseCodes.
            if (reg.Value == null || reg.Value.ToString() == "N/A")
            {
              //timeout
              var errorCode = resultsDic.FirstOrDefault(x => x.Key.Contains("_errorCode"));
              var errorDescription = "Timeout read value";
              if (!errorCode.Equals(default(KeyValuePair<string, object>)))
              {
                var code = (ulong)errorCode.Value; 
                if ((ulong)errorCode.Value < 16)
                  errorDescription = ((CommunicationResultEnum)code).ToString();
                else errorDescription = ((NegativeResponseCodes)(byte)code).ToString();
              }
              ret.Add(new RegisterReadData(nad, paramId, regFromSet.Description, regFromSet.RequestItem, "N/A", errorDescription));
            }
            else
            {
              if (regFromSet.isSigned)
              {
                // A signed value that does not parse adds no entry for the register.
                if (long.TryParse(reg.Value.ToString(), out long longRes))
                  ret.Add(new RegisterReadData(regFromSet.Nad, regFromSet.RegNumber, regFromSet.Description, regFromSet.RequestItem, longRes));
              }
              else
              {
                // An unsigned value that does not parse is reported as 0.
                ulong.TryParse(reg.Value.ToString(), out ulong result);

                // Extra parts are collected as _part2, _part3 and so on until one is missing. For
                // example, parts 2 and 3 give the array [main, part2, part3].
                var next = resultsDic.FirstOrDefault(x => x.Key.StartsWith(reg.Key + "_") && x.Key.EndsWith("_part2"));
                bool multyValue = false;

                List<ulong> multyValues = new List<ulong>();
                int i = 2;
                while (!next.Equals(default(KeyValuePair<string, object>)))
                {
                  multyValue = true;
                  multyValues.Add((ulong)next.Value); // Gets the Value
                  i++;
                  next = resultsDic.FirstOrDefault(x => x.Key.StartsWith(reg.Key + "_") && x.Key.EndsWith($"_part{i}"));
                }
                if (multyValue)
                {
                  ulong[] res = new ulong[] { result };
                  res = res.Concat(multyValues).ToArray();
                  ret.Add(new RegisterReadData(regFromSet.Nad, regFromSet.RegNumber, regFromSet.Description, regFromSet.RequestItem, res));
                }
                else
                {
                  ret.Add(new RegisterReadData(regFromSet.Nad, regFromSet.RegNumber, regFromSet.Description, regFromSet.RequestItem, result));
                }
              }
            }  
          }
        }
      }
      return ret;
    }

    /// <summary>
    /// Clearing the flag also ends an in-progress one-shot loop on its next check, and the thread
    /// then publishes whatever it has read so far.
    /// </summary>
    public void CancelOneShotReading()
    {
      _oneShotReadRequested = false;
      _oneShotReadList = null;
    }
  }
}
