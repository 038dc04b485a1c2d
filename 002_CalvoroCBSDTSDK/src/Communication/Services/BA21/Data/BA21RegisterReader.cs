/*
 * Reads device registers on a background thread, either as a one-shot batch whose results are
 * returned or raised together, or as a continuous round-robin over a register list that raises one
 * result per read. Callers queue work with AddContinuousRequest, AddOneShotRequest or the blocking
 * RequestImmidiateData. The read thread started in OnStarted waits on the inherited pause handle,
 * gives a pending one-shot batch priority over the continuous list, and reads each register
 * through the transport chosen by SDTGlobal.CommunicationType. Callers share the two lists and the
 * one-shot flag with the thread under separate locks. A one-shot batch signals
 * _syncOperationWaitHandle when it completes, and cancel, stop or dispose also signal it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using GlobalCommunication;
using Calvoro.CB.SDT.SDK.Communication.Core;
using Calvoro.CB.SDT.SDK.Communication.Services.CO.Commands;
using Calvoro.CB.SDT.SDK.Logging;
using Calvoro.CB.SDT.Utils;
using Trace = System.Diagnostics.Trace;

namespace Calvoro.CB.SDT.SDK.Communication.Services.BA21.Data
{
    /// <summary>
    /// Snapshot of the reader's queued lists and one-shot flag, produced by OnGetContext and
    /// applied back by OnSetContext; the array references are stored as they are, not copied.
    /// </summary>
    internal class BA21RegisterReaderContext<U, D> : IServiceContext
        where U : struct, IConvertible
        where D : struct, IConvertible
    {
        /// <summary>
        /// Names the reader type this context belongs to, closed over the same U and D.
        /// </summary>
        public Type ServiceType
        {
            get { return typeof (BA21RegisterReader<U, D>); }
        }

        public RegisterDescription[] _continuousReadListSnapshot;
        public RegisterDescription[] _oneShotReadListSnapshot;
        public bool _oneShotReadRequestedSnapshot;
    }

    public class BA21RegisterReader<U, D> : RegisterReader<U, D>
        where U : struct, IConvertible
        where D : struct, IConvertible
    {
        /// <summary>
        /// Base command value; the device's NUD is added to it to form the control box read
        /// command, e.g. NUD 3 gives 0x0503.
        /// </summary>
        private const ushort CONTROL_BOX_READ_COMMAND = 0x0500;
        /// <summary>
        /// NID used by RemoteAccessReadRegisters when a register's Nid is 0.
        /// </summary>
        private const byte PCP2_NID = 0x22;

        #region Variables
        /// <summary>
        /// Device address taken from the last AddContinuousRequest or NUD-based AddOneShotRequest;
        /// used for registers without their own NID/NAD and written into reg.Nad during reads.
        /// </summary>
        private ushort _nud;

        /// <summary>
        /// Set by the read thread when a one-shot batch finishes, and by cancel, stop and dispose,
        /// to release callers blocked in RequestImmidiateData; being auto-reset, each Set releases
        /// one waiter.
        /// </summary>
        private readonly AutoResetEvent _syncOperationWaitHandle;
        /// <summary>
        /// Number of callers currently waiting in RequestImmidiateData.
        /// </summary>
        private int _immediateWaiters;

        /// <summary>
        /// Guards _continuousReadList and _continuousIndex; where both locks are taken, the
        /// one-shot lock is taken first.
        /// </summary>
        private readonly object _continuousReadListLocked = new object();
        /// <summary>
        /// Guards _oneShotReadList and _oneShotReadRequested, and serializes RequestImmidiateData
        /// callers while they queue a batch.
        /// </summary>
        private readonly object _oneShotReadListLocker = new object();

        /// <summary>
        /// Registers read in turn by the continuous loop; null means there is nothing to read.
        /// </summary>
        private RegisterDescription[] _continuousReadList;
        /// <summary>
        /// Pending one-shot batch; the read thread reads it only while it is non-null and
        /// _oneShotReadRequested is true.
        /// </summary>
        private RegisterDescription[] _oneShotReadList;
        /// <summary>
        /// True from a queued one-shot request until its batch completes or is cancelled; while
        /// true, new one-shot requests are refused.
        /// </summary>
        private bool _oneShotReadRequested;
        /// <summary>
        /// Position of the next continuous register; wraps to 0 once it passes the end of the list.
        /// </summary>
        private int _continuousIndex;

        private Thread ReadThread;

        /// <summary>
        /// Results of the last one-shot batch, returned by RequestImmidiateData; keyed by register
        /// number, or by NAD and register number joined as decimal text for NID/NAD reads.
        /// </summary>
        private Dictionary<uint, RegisterReadData> _resultData = new Dictionary<uint, RegisterReadData>();

        #endregion

        /// <summary>
        /// Raised with a one-shot batch's results, or with null when the reader is paused while a
        /// one-shot list is still set.
        /// </summary>
        public event Action<Dictionary<uint, RegisterReadData>> OneShotDataReady;
        /// <summary>
        /// Raised once for each register read by the continuous loop.
        /// </summary>
        public event Action<RegisterReadData> ContinuousDataReady;
        /// <summary>
        /// Raised with each continuous register just before it is read.
        /// </summary>
        public event Action<RegisterDescription> ProgressDataReading;

        /// <summary>
        /// The completion handle starts unsignalled, so a waiter blocks until a batch completes or
        /// something releases it.
        /// </summary>
        public BA21RegisterReader()
        {
            ResumeAutomatically = true;

            _syncOperationWaitHandle = new AutoResetEvent(false);
        }

        /// <summary>
        /// Takes the one-shot lock, then the continuous lock, so the three values are captured as
        /// one consistent state.
        /// </summary>
        protected override IServiceContext OnGetContext()
        {
            lock (_oneShotReadListLocker)
            {
                lock (_continuousReadListLocked) 
                {
                    return new BA21RegisterReaderContext<U, D>()
                    {
                        _continuousReadListSnapshot = _continuousReadList,
                        _oneShotReadListSnapshot = _oneShotReadList,
                        _oneShotReadRequestedSnapshot = _oneShotReadRequested,
                    };
                }
            }
        }

        /// <summary>
        /// Restores a state saved by OnGetContext; the cast throws InvalidCastException for a
        /// context of another type.
        /// </summary>
        protected override void OnSetContext(IServiceContext context)
        {
            lock (_oneShotReadListLocker)
            {
                lock (_continuousReadListLocked)
                {
                    BA21RegisterReaderContext<U, D> readerContext = (BA21RegisterReaderContext<U, D>) context;

                    _continuousReadList = readerContext._continuousReadListSnapshot;
                    _oneShotReadList = readerContext._oneShotReadListSnapshot;
                    _oneShotReadRequested = readerContext._oneShotReadRequestedSnapshot;
                }
            }
        }

        /// <summary>
        /// Clears both lists and the one-shot flag, leaving the read thread with nothing to read.
        /// </summary>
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
        /// Each start creates a new read thread running _threadFunc, which exits once IsStarted
        /// turns false.
        /// </summary>
        protected override void OnStarted()
        {
            base.OnStarted();

            ReadThread = new Thread(_threadFunc);
            ReadThread.Start();

        }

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

            // Setting both handles lets the read thread leave its pause wait and releases any
            // RequestImmidiateData caller; ObjectDisposedException is ignored for handles already
            // closed.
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

            // Waits up to 5 s, logs, then waits up to another 5 s; ReadThread is cleared only once
            // the thread has ended, so a thread still running stays referenced.
            if (ReadThread != null && ReadThread.IsAlive)
            {
                if (!ReadThread.Join(5000))
                {
                    SDTLogger.Debug($"BA21RegisterReader: ReadThread was not stopped; IsStarted = {IsStarted} Wait more...");

                    if (!ReadThread.Join(5000))
                    {
                        SDTLogger.Debug("BA21RegisterReader: ReadThread was not stopped");
                    }
                    else
                    {
                        ReadThread = null;
                    }
                }
                else
                {
                    ReadThread = null;
                }
            }
        }

        protected override void OnPaused()
        {
            base.OnPaused();

            // If a one-shot list is still set when pausing, OneShotDataReady is raised with null
            // rather than with results.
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
        /// Stops the service, waits 500 ms, disposes the base, then releases and closes the
        /// handles; the read thread gets one more second to end before its reference is dropped.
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
            {
                _syncOperationWaitHandle.Close();
            }

            if (ReadThread != null && ReadThread.IsAlive)
            {
                ReadThread.Join(1000);
            }
            ReadThread = null;
        }

        /// <summary>
        /// Replaces the continuous list with a copy of registers and restarts at its first entry;
        /// for the listed LCI-style transports the service is resumed through
        /// ResumeServiceForLCIRequets, otherwise only when paused.
        /// </summary>
        public void AddContinuousRequest(ushort nud, IEnumerable<RegisterDescription> registers)
        {
            lock (_continuousReadListLocked)
                {

                    if (SDTGlobal.CommunicationType == GlobalCommunication.CommunicationTypeEnum.LCI_Remote ||
                        SDTGlobal.CommunicationType == GlobalCommunication.CommunicationTypeEnum.LCIUSB ||
                        SDTGlobal.CommunicationType == GlobalCommunication.CommunicationTypeEnum.Cable ||
                        SDTGlobal.CommunicationType == GlobalCommunication.CommunicationTypeEnum.BLE ||
                        SDTGlobal.CommunicationType == GlobalCommunication.CommunicationTypeEnum.RemoteAccess)
                    {
                        ResumeServiceForLCIRequets();
                    }
                    else if (IsPaused)
                    {
                        Resume();
                    }
                    Trace.WriteLine(string.Format("Add continuous request nad: {0}", nud));
                    _nud = nud;
                    // ToArray copies the sequence, so later changes to the caller's collection
                    // don't reach the read loop.
                    _continuousReadList = registers.ToArray();
                    _continuousIndex = 0;
                
            }
        }

        /// <summary>
        /// Queues a one-shot batch only if none is pending; while a batch is in progress it returns
        /// false and changes nothing. It also replaces _nud, which the continuous loop uses too.
        /// </summary>
        public bool AddOneShotRequest(ushort nud, IEnumerable<RegisterDescription> registers)
        {
            lock (_oneShotReadListLocker)
            {
                if (!_oneShotReadRequested)
                {
                    if (SDTGlobal.CommunicationType == GlobalCommunication.CommunicationTypeEnum.LCI_Remote ||
                        SDTGlobal.CommunicationType == GlobalCommunication.CommunicationTypeEnum.LCIUSB ||
                        SDTGlobal.CommunicationType == GlobalCommunication.CommunicationTypeEnum.Cable ||
                        SDTGlobal.CommunicationType == GlobalCommunication.CommunicationTypeEnum.BLE ||
                        SDTGlobal.CommunicationType == GlobalCommunication.CommunicationTypeEnum.RemoteAccess)
                    {
                        ResumeServiceForLCIRequets();
                    }
                    else if (IsPaused)
                    {
                        Resume();
                    }
                    Trace.WriteLine(string.Format("Add one shot request nud: {0}", nud));
                    _nud = nud;
                    _oneShotReadRequested = true;
                    _oneShotReadList = registers.ToArray();
                    return true;
                }
                return false;
            } 
        }
        

        /// <summary>
        /// Store requested register in BA21RegisterReader for OneShotRequest.
        /// </summary>
        public bool AddOneShotRequest(ReportRequestItems reportRequestItem)
        {
            // Converted before taking the lock; this overload leaves _nud unchanged and resumes
            // through ResumeServiceForLCIRequets for every transport other than Default.
            var registerDescription = RegisterInfoConverter.ConvertFromJsonRequest(reportRequestItem);

            lock (_oneShotReadListLocker)
            {
                if (!_oneShotReadRequested)
                {
                    if (SDTGlobal.CommunicationType != GlobalCommunication.CommunicationTypeEnum.Default)
                    {
                        ResumeServiceForLCIRequets();
                    }
                    else if (IsPaused)
                    {
                        Resume();
                    }

                    Trace.WriteLine(string.Format("Add one shot request"));
                    _oneShotReadRequested = true;
                    _oneShotReadList = registerDescription.ToArray();
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Queues registers as a one-shot batch unless one is pending, blocks until the batch
        /// completes or a cancel or stop releases it, pauses the service and returns _resultData.
        /// If a batch was already pending, the caller waits for that batch instead of its own
        /// registers.
        /// </summary>
        public Dictionary<uint, RegisterReadData> RequestImmidiateData(IEnumerable<RegisterDescription> registers)
        {


            lock (_oneShotReadListLocker)
            {
                // Replaced first, so a caller released by cancel or stop before any batch
                // completes can get an empty dictionary.
                _resultData = new Dictionary<uint, RegisterReadData>();

                // Starts the service if needed so that a read thread exists to serve the request.
                if (!IsStarted)
                {
                    Start();
                }

                if (!_oneShotReadRequested)
                {
                    // Reset before queuing so that a Set left over from an earlier cancel or
                    // completion doesn't release this caller at once.
                    _syncOperationWaitHandle.Reset();

                    if (IsPaused)
                    {
                        Resume();
                    }

                    if (SDTGlobal.CommunicationType == GlobalCommunication.CommunicationTypeEnum.LCI_Remote ||
                        SDTGlobal.CommunicationType == GlobalCommunication.CommunicationTypeEnum.LCIUSB ||
                        SDTGlobal.CommunicationType == GlobalCommunication.CommunicationTypeEnum.Cable ||
                        SDTGlobal.CommunicationType == GlobalCommunication.CommunicationTypeEnum.BLE ||
                        SDTGlobal.CommunicationType == GlobalCommunication.CommunicationTypeEnum.RemoteAccess)
                    {
                        ResumeServiceForLCIRequets();
                    }

                    Trace.WriteLine(string.Format("Add one shot request"));
                    _oneShotReadRequested = true;
                    _oneShotReadList = registers.ToArray();
                }
            }

            // The counter passes the signal on: an auto-reset Set wakes one waiter, which sets
            // again while others remain. E.g. with two waiters, the first wakes, decrements to 1
            // and sets; the second wakes, decrements to 0 and stops.
            Interlocked.Increment(ref _immediateWaiters);
            _syncOperationWaitHandle.WaitOne();
            if (Interlocked.Decrement(ref _immediateWaiters) > 0)
                _syncOperationWaitHandle.Set();

            // Pauses the service after each immediate request; a later Add or RequestImmidiateData
            // call resumes it.
            Pause();

            // Read without the lock; it is either the dictionary last stored by the read thread or
            // the empty one created on entry.
            return _resultData;
        }

        /// <summary>
        /// Each pass waits for the pause handle, then reads a whole pending one-shot batch or a
        /// single continuous register. On the 35 s timeout nothing is read and the loop only
        /// rechecks IsStarted.
        /// </summary>
        private void _threadFunc()
        {
            _continuousIndex = 0;
            while (IsStarted)
            {
                if (_pauseWaitHandle.WaitOne(TimeSpan.FromSeconds(35)))
                {
                    if (!IsStarted)
                    {
                        break;
                    }


                    RegisterDescription[] oneShotReadList = null;
                    RegisterDescription[] oneShotSource = null;
                    // Copies the list under the lock and keeps the original reference, so the
                    // thread can tell later whether the batch was cancelled or replaced while it
                    // was being read.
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
                        Dictionary<uint, RegisterReadData> outputValues = new Dictionary<uint, RegisterReadData>();


                        SDTLoggerBase.Debug($"buf length={oneShotReadList.Length}");
                        // RemoteAccess reads the whole batch in one list request; the other
                        // transports read register by register.
                        if (SDTGlobal.CommunicationType == GlobalCommunication.CommunicationTypeEnum.RemoteAccess && IsStarted)
                            {
                                List<RegisterReadData> results = RemoteAccessReadRegisters(oneShotReadList);
                                int i = 0;
                                foreach (RegisterReadData registerReadData in results)
                                {
                                // Results with NAD 0 are keyed by register number alone.
                                if (registerReadData.Nad > 0)
                                {
                                    // The key is the decimal NAD followed by the decimal register
                                    // number, e.g. NAD 12 and register 345 give 12345. Different
                                    // pairs can give the same key; the later one is kept. Long
                                    // strings can overflow uint.
                                    var combinationString = registerReadData.Nad.ToString() + registerReadData.RegNumber.ToString();
                                    outputValues[uint.Parse(combinationString)] = registerReadData;
                                }
                                else
                                {
                                    outputValues.Add(registerReadData.RegNumber, registerReadData);
                                }
                                    

                                i++;
                                }
                            }
                            else
                            {
                                // Checks _oneShotReadRequested at each step, so
                                // CancelOneShotReading stops the batch after the current register.
                                for (int i = 0; i < oneShotReadList.Length && IsStarted && _oneShotReadRequested; i++)
                                {
                                    SDTLoggerBase.Debug($"ReadRegister nid={oneShotReadList[i].Nid} nad={oneShotReadList[i].Nad} paramId={oneShotReadList[i].RegNumber}");

                                    RegisterReadData reg = ReadRegister(oneShotReadList[i]);

                                    // NID/NAD reads use the same decimal concatenated key as the
                                    // RemoteAccess path, e.g. NAD 5 and register 20 give 520.
                                    if (oneShotReadList[i].NidNadRequest)
                                    {
                                        var combinationString = oneShotReadList[i].Nad.ToString() + oneShotReadList[i].RegNumber.ToString();
                                    outputValues[uint.Parse(combinationString)] = reg;
                                    }
                                    else
                                    {
                                        outputValues.Add(oneShotReadList[i].RegNumber, reg);
                                    }
                                    // Reports progress after each register with its index and the
                                    // batch length.
                                    UpdateProgress(i, oneShotReadList.Length);

                                }
                            }

                        // The request flags are cleared before the waiter is released, so a new
                        // request the waiter queues at once is read.
                        _resultData = outputValues.ToDictionary(entry => entry.Key, entry => entry.Value);

                        // A batch queued after a cancel during this one is left for the next pass,
                        // and its waiter waits for it.
                        lock (_oneShotReadListLocker)
                        {
                            // If a cancel nulled the list or a new request replaced it, the
                            // reference differs and neither the flags nor the handle are touched.
                            if (ReferenceEquals(_oneShotReadList, oneShotSource))
                            {
                                _oneShotReadList = null;
                                _oneShotReadRequested = false;
                                _syncOperationWaitHandle.Set();
                            }
                        }


                        // Raised after the waiter is released, and only while the service is
                        // started and not paused.
                        if (IsStarted && !IsPaused && OneShotDataReady != null)
                        {
                            OneShotDataReady(outputValues);
                        }


                    }
                    else if (IsStarted)
                    {
                        // Continuous pass: takes the next register under the lock, wrapping to the
                        // first after the last, e.g. with 3 registers the indices go 0, 1, 2, 0.
                        RegisterDescription reg;
                        lock (_continuousReadListLocked)
                        {
                            if (_continuousReadList == null)
                            {
                                reg = null;
                                _continuousIndex = 0;
                            }
                            else if (_continuousIndex >= _continuousReadList.Length)
                            {
                                _continuousIndex = 0;
                                reg = _continuousReadList[_continuousIndex++];
                                Trace.WriteLine($"Continuous read: current register {reg}");
                            }
                            else
                            {
                                reg = _continuousReadList[_continuousIndex++];
                                Trace.WriteLine($"Continuous read: current register {reg}");
                            }
                        }

                        // With no continuous list, sleeps 200 ms before the next pass instead of
                        // retrying at once.
                        if (reg == null)
                        {
                            if (IsStarted) // progress was not stopped in OnStop
                            {
                                Thread.Sleep(200);
                            }
                        }
                        else if (IsStarted)
                        {
                            SDTLogger.Debug($"BA21RegisterReader: ReadRegister {reg.RegNumber}");

                            if (ProgressDataReading != null)
                            {
                                ProgressDataReading(reg);
                            }

                            // The read happens outside the lock, so a new list can be installed
                            // while a register is being read.
                            RegisterReadData readValue = ReadRegister(reg);

                            SDTLogger.Debug($"BA21RegisterReader: Ready register {readValue.RegNumber} Value: {readValue.Value}");

                            if (IsStarted && ContinuousDataReady != null)
                            {
                                ContinuousDataReady(readValue);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reads one register over the current transport and wraps the result in RegisterReadData.
        /// For non-NID/NAD reads it writes _nud into reg.Nad, which changes the caller's
        /// RegisterDescription.
        /// </summary>
        private RegisterReadData ReadRegister(RegisterDescription reg)
        {
            string readError = null;

            ulong readResultSingleValue = 0;
            ulong[] readResultSplitted = null;

            // Transports not listed here, and Default or OpenBus with a NID/NAD request, perform no read. The
            // result is then a zero value with no error.
            switch (SDTGlobal.CommunicationType)
            {
                case CommunicationTypeEnum.OpenBus when !reg.NidNadRequest:
                case CommunicationTypeEnum.Default when !reg.NidNadRequest:
                    {
                        // Stores the device address in the description so the result carries it.
                        reg.Nad = _nud;
                        // Read data via NUD - just Send old controlbox command
                        if (SDTGlobal.FrameworkInterface == FrameworkInterfaceType.New)
                        {
                            // New interface: PCP2, or Auto with a 2-byte register, uses the
                            // extended read with the register size; otherwise the old read is used
                            // with a fixed 2 as its third argument.
                            if (SDTGlobal.PCPVersion == PCPMode.PCP2 || (SDTGlobal.PCPVersion == PCPMode.Auto && reg.Size == 2))
                            {
                                readResultSingleValue = ReadDataExtendedOpenBus(
                                (ushort)(CONTROL_BOX_READ_COMMAND + _nud),
                                reg.RegNumber,
                                reg.Size,
                                out readError);

                            }
                            else
                            {
                                readResultSingleValue = OldInterfaceReadData((ushort)(CONTROL_BOX_READ_COMMAND + _nud),
                                    reg.RegNumber,
                                    2,
                                    out readError);
                            }
                        }
                        else
                        {
                            // Old interface: the choice rests on reg.Size alone, and 0 is passed
                            // as the third argument.
                            if (reg.Size == 2)
                            {
                                readResultSingleValue = ReadDataExtendedOpenBus(
                                    (ushort)(CONTROL_BOX_READ_COMMAND + _nud),
                                    reg.RegNumber,
                                    0,
                                    out readError);
                            }
                            else
                            {
                                readResultSingleValue = OldInterfaceReadData((ushort)(CONTROL_BOX_READ_COMMAND + _nud),
                                    reg.RegNumber,
                                    0,
                                    out readError);
                            }
                        }
                        break;
                    }
                case CommunicationTypeEnum.LCI_Remote:
                case CommunicationTypeEnum.LCIUSB:
                case CommunicationTypeEnum.Cable:
                case CommunicationTypeEnum.BLE:
                case CommunicationTypeEnum.RemoteAccess:
                    {
                        // NID/NAD reads use the register's own NID and NAD cast to byte, keeping
                        // only their low 8 bits; the first element of the reply becomes the single
                        // value.
                        if (reg.NidNadRequest)
                        {
                            readResultSplitted = ReadDataLCI((byte)reg.Nid, (byte)reg.Nad, reg.RegNumber, out readError);
                            readResultSingleValue = readResultSplitted[0];
                        }
                        else
                        {
                            // Read data via NAD - Use LCI
                            reg.Nad = _nud;
                            readResultSplitted = ReadDataLCI(_nud, reg.RegNumber, out readError);
                            readResultSingleValue = readResultSplitted[0];
                        }
                        break;
                    }
                
                
            }
            
            // Checked in order: error first, then signedness, then multiple parts, so a signed
            // register never returns split parts.
            if (!string.IsNullOrEmpty(readError))
            {
                return new RegisterReadData(reg.Nad, reg.RegNumber, reg.Description, reg.RequestItem, "N/A",readError);
            }
            else if (reg.isSigned)
            {
                // The bits are reinterpreted as long in the default unchecked context, e.g.
                // 0xFFFFFFFFFFFFFFFF becomes -1.
                return new RegisterReadData(reg.Nad, reg.RegNumber, reg.Description, reg.RequestItem, (long)readResultSingleValue);
            }
            else if ( readResultSplitted != null && readResultSplitted.Length > 1)
            {
                return new RegisterReadData(reg.Nad, reg.RegNumber, reg.Description, reg.RequestItem, readResultSplitted);
            } else
            {
                return new RegisterReadData(reg.Nad, reg.RegNumber, reg.Description, reg.RequestItem, readResultSingleValue);
            }
                
        }

        /// <summary>
        /// Cuts a decimal string into chunks of 20 characters, the digit count of ulong.MaxValue,
        /// and parses each one; a chunk that fails to parse or overflows is dropped. E.g. a
        /// 25-digit string gives one 20-digit chunk and one 5-digit chunk.
        /// </summary>
        private ulong[] SplitValueToUlongParts(string input)
        {
            int chunkSize = ulong.MaxValue.ToString().Length;
            List<ulong> parts = new List<ulong>();

            for (int i = 0; i < input.Length; i += chunkSize)
            {
                if (ulong.TryParse(input.Substring(i, Math.Min(chunkSize, input.Length - i)), out ulong part))
                {
                    parts.Add(part);
                }
            }

            return parts.ToArray();
        }

        private long[] SplitValueToLongParts(string input)
        {
          
            // Same splitting with long and 19-character chunks; a leading '-' counts toward the
            // first chunk's length.
            int chunkSize = long.MaxValue.ToString().Length;
            List<long> parts = new List<long>();

            for (int i = 0; i < input.Length; i += chunkSize)
            {
                if (long.TryParse(input.Substring(i, Math.Min(chunkSize, input.Length - i)), out long part))
                {
                    parts.Add(part);
                }
            }

            return parts.ToArray();
        }

        /// <summary>
        /// Builds one key per register in the form NID#n.NAD#n.ParamId#n, sends them all in one
        /// ReadDataListLCI call, and turns each returned value entry back into RegisterReadData by
        /// parsing those fields from its key. Entries ending in _part2 or _errorCode are not read
        /// on their own; they supply extra parts and error reasons. For any transport other than
        /// RemoteAccess the list comes back empty.
        /// </summary>
        private List<RegisterReadData> RemoteAccessReadRegisters(RegisterDescription[] regs)
        {
            List<RegisterReadData> outputValues = new List<RegisterReadData>();
            string reply = null;


            List<string> paratemerIdsNidNadRequest = new List<string>();



            foreach (RegisterDescription t in regs)
            {
                // A zero NID or NAD is replaced by PCP2_NID or _nud, e.g. Nid 0, Nad 0 and
                // register 7 with _nud 4 give NID#34.NAD#4.ParamId#7.
                uint nid = t.Nid > 0 ? t.Nid : PCP2_NID;
                uint nad = t.Nad > 0 ? t.Nad : _nud;


                paratemerIdsNidNadRequest.Add($"NID#{nid}.NAD#{nad}.ParamId#{t.RegNumber}");




            }

            

            if (SDTGlobal.CommunicationType == CommunicationTypeEnum.RemoteAccess)
            {
                Dictionary<string, object> results = ReadDataListLCI(paratemerIdsNidNadRequest.ToArray(), out reply);



                foreach (var result in results)
                {


                    if (!result.Key.EndsWith("_part2") && !result.Key.EndsWith("_errorCode"))
                    {
                        // Splits the key on dots and takes the number after '#' from each fragment
                        // starting with NID, NAD or PARAMID, ignoring case; uint.Parse throws on
                        // text that is not a number.
                        string[] paramFragments = result.Key.Split('.');

                        uint nid = 0;
                        uint nad = 0;
                        uint paramId = 0;
                        foreach (string fragment in paramFragments)
                        {
                            if (fragment.Contains("#"))
                            {
                                string[] nidNadIdFragments = fragment.Split('#');
                                if (nidNadIdFragments[0].ToUpper().StartsWith("NID"))
                                {
                                    nid = uint.Parse(nidNadIdFragments[1]);
                                }
                                if (nidNadIdFragments[0].ToUpper().StartsWith("NAD"))
                                {
                                    nad = uint.Parse(nidNadIdFragments[1]);
                                }
                                if (nidNadIdFragments[0].ToUpper().StartsWith("PARAMID"))
                                {
                                    paramId = uint.Parse(nidNadIdFragments[1]);
                                }


                            }
                        }

                        // A register whose zero NID or NAD was replaced by a default won't match
                        // here, so the fallback matches by register number alone and takes the
                        // first hit.
                        var reg = regs.FirstOrDefault(x => x.Nad == nad && x.Nid == nid && x.RegNumber == paramId);
                        if (reg == null)
                        {
                            reg = regs.FirstOrDefault(x => x.RegNumber == paramId);
                        }
                        if (reg != null)
                        {
                            // For an N/A value, the reason comes from the first _errorCode entry
                            // anywhere in the reply. Codes below 0x10 are named as
                            // CommunicationResultEnum and others as NegativeResponseCodes; with no
                            // such entry the reason stays "Timeout read value".
                            if (result.Value != null && result.Value.ToString() == "N/A")
                            {
                                var errorMessageKey = results.FirstOrDefault(x => x.Key.Contains("_errorCode"));


                                string errorReason = "Timeout read value";
                                if (!errorMessageKey.Equals(default(KeyValuePair<string, object>)))
                                {
                                    var value = errorMessageKey.Value as ulong?;
                                    if (errorMessageKey.Value is ulong @ulong && @ulong < 0x10)
                                    {
                                        errorReason = ((CommunicationResultEnum)value).ToString();
                                    }
                                    else
                                    {
                                        errorReason = ((NegativeResponseCodes)value).ToString();

                                    }
                                }
                            // Uses the NAD parsed from the reply key, whereas the success paths
                            // use reg.Nad.
                            outputValues.Add(new RegisterReadData(nad, paramId, reg.Description, reg.RequestItem, "N/A", errorReason));

                        }
                            else if (reg.isSigned)
                            {
                                // A signed value that doesn't parse as long adds no entry.
                                if (long.TryParse(result.Value.ToString(), out var parseValue))
                                {
                                outputValues.Add(new RegisterReadData(reg.Nad, reg.RegNumber, reg.Description, reg.RequestItem, parseValue));

                            }
                            }
                            else
                            {
                                // A failed parse leaves 0 as the value.
                                ulong.TryParse(result.Value.ToString(), out var parseValueSingle);
                            // Extra parts are looked up by this entry's key followed by the
                            // part suffix.
                            var nextParttest = results.FirstOrDefault(x => x.Key == result.Key + "_part2");
                            bool hasNextPart = false;
                            List<ulong> concatValues = new List<ulong>();
                            int index = 3;
                            // Collects _part2, _part3 and so on until a suffix is missing; each
                            // part's value must be a boxed ulong, or the cast throws.
                            while (!nextParttest.Equals(default(KeyValuePair<string, object>)))
                            {
                                hasNextPart = true;
                                concatValues.Add((ulong)nextParttest.Value);
                                nextParttest = results.FirstOrDefault(x => x.Key == $"{result.Key}_part{index}");
                                index++;
                            }

                            // With extra parts, the first value and the parts form one array in
                            // order, e.g. 5 followed by parts 6 and 7 gives [5, 6, 7].
                            if (hasNextPart)
                            {
                                ulong[] values = [parseValueSingle];
                                
                                values = [.. values.Concat(concatValues)];
                                outputValues.Add(new RegisterReadData(reg.Nad, reg.RegNumber, reg.Description,reg.RequestItem, values));
                            }
                            else
                            {
                                outputValues.Add(new RegisterReadData(reg.Nad, reg.RegNumber, reg.Description, reg.RequestItem, parseValueSingle));
                            }
                           


                            }
                    }
                }
            }
            }

            

            return outputValues;
        }

        public void CancelOneShotReading()
        {
            // Sets the fields under the one-shot lock and releases any blocked caller. The read
            // thread checks the flag between registers.
            lock (_oneShotReadListLocker)
            {
                _oneShotReadRequested = false;
                _oneShotReadList = null;
            }

            try
            {
                // One Set wakes one blocked RequestImmidiateData caller, which passes the signal
                // on to any others.
                _syncOperationWaitHandle.Set();
            }
            catch (ObjectDisposedException)
            {
            }
        }
    }
}
