/*
 * Runs register, frame and UDS read requests one at a time against an IDataProvider, using a queue
 * of SubscriptionAccumulator items and a background thread. Callers queue work through the
 * Request*Async methods. The synchronous Request* methods queue a one-shot request and block on a
 * wait handle until its callback runs. ThreadFunc moves an item from the queue into Current,
 * reconfigures and restarts the provider's subscription when needed, and then waits on
 * _currentAwait. Meanwhile _dataProvider_DataReady fills Current's accumulator from provider
 * batches and, once the accumulator is full, invokes the callback and signals _currentAwait. Where
 * both locks are held, _currentLocker is always taken before _subscriptionQueueLocker.
 */
using GlobalCommunication;
using Calvoro.CB.SDT.SDK.Communication.Core;
using Calvoro.CB.SDT.SDK.Communication.Types;
using Calvoro.CB.SDT.SDK.Communication.Xml;
using Calvoro.CB.SDT.SDK.Logging;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;

namespace Calvoro.CB.SDT.SDK.Communication.Services.Subscription
{
    public class SubscriptionService<U, D> : Service
        where U : struct, IConvertible
        where D : struct, IConvertible
    {
        public const int EXTENDED_OPENBUS_REG_READ_TIME = 700;
        /// <summary>
        /// These are milliseconds. READ_TIMEOUT is ThreadFunc's read wait when no new subscription
        /// is started, and also Dispose's join timeout. READ_TIMEOUT_REMOTE bounds the join in
        /// OnStopped.
        /// </summary>
        public const int READ_TIMEOUT = 1000;
        public const int READ_TIMEOUT_REMOTE = 5000;

        /// <summary>
        /// Throws ArgumentException unless both type parameters are enums, which narrows the struct
        /// and IConvertible constraints at run time.
        /// </summary>
        public SubscriptionService()
        {
            SDTLogger.Debug($"SubscriptionService created");
            if (!typeof(U).IsEnum) throw new ArgumentException("U must be an enum");
            if (!typeof(D).IsEnum) throw new ArgumentException("D must be an enum");

            _subscriptionQueue = new Queue<SubscriptionAccumulator<U, D>>();

            // _pauseAwait starts set, so the thread runs until OnPaused resets it. Both auto-reset
            // events start unsignalled.
            _currentAwait = new AutoResetEvent(false);
            _pauseAwait = new ManualResetEvent(true);
            _syncOperationWaitHandle = new AutoResetEvent(false);
        }

        /// <summary>
        /// Captures a copy of the queued items in dequeue order, plus the current item, so that
        /// OnSetContext can later rebuild the same pending work.
        /// </summary>
        protected override IServiceContext OnGetContext()
        {
            lock (_currentLocker)
            {
                lock (_subscriptionQueueLocker)
                {
                    return new SubscriptionServiceContext<U, D>()
                    {
                        _subscriptionQueueSnapshot = _subscriptionQueue.ToArray(),
                        _currentSnapshot = Current
                    };
                }
            }
        }

        /// <summary>
        /// The cast throws InvalidCastException for any other context type. The queue is rebuilt
        /// from the snapshot in the same order.
        /// </summary>
        protected override void OnSetContext(IServiceContext context)
        {
            lock (_currentLocker)
            {
                lock (_subscriptionQueueLocker)
                {
                    SubscriptionServiceContext<U, D> ctx = (SubscriptionServiceContext<U, D>)context;
                    _subscriptionQueue = new Queue<SubscriptionAccumulator<U, D>>(ctx._subscriptionQueueSnapshot);
                    Current = ctx._currentSnapshot;
                }
            }
        }

        /// <summary>
        /// Drops all pending work and the current item. The provider's subscription is stopped
        /// later, when ThreadFunc next finds nothing current and an empty queue.
        /// </summary>
        protected override void OnSetNullContext()
        {
            lock (_currentLocker)
            {
                lock (_subscriptionQueueLocker)
                {
                    _subscriptionQueue.Clear();
                    Trace.WriteLine("Set Current to null, on set null context");
                    Current = null;
                }
            }
        }

        /// <summary>
        /// Hooks DataReady here, and Dispose unhooks it. The register list is what
        /// RequestFramesAsync uses to turn frame names into ids.
        /// </summary>
        protected override void OnInitialized(IServiceLocator serviceLocator,
            IDataProvider dataProvider,
            XmlRegistersList xmlRegistersList)
        {
            SDTLogger.Debug($"SubscriptionService.Initialize()");
            _dataProvider = dataProvider;
            _dataProvider.DataReady += _dataProvider_DataReady;
            _registersList = xmlRegistersList;
        }

        /// <summary>
        /// A thread that has reached Stopped cannot be started again, so it is replaced with a new
        /// thread on ThreadFunc.
        /// </summary>
        protected override void OnStarted()
        {
            SDTLogger.Debug($"Subscription service STARTED");
            if (_subscriptionThread != null)
                if (_subscriptionThread.ThreadState == System.Threading.ThreadState.Stopped)
                    _subscriptionThread = null;

            if (_subscriptionThread == null)
                _subscriptionThread = new Thread(ThreadFunc);

            _subscriptionThread.Start();
        }

        protected override void OnStopped()
        {
            SDTLogger.Debug($"Subscription service STOPPED");
            // Current and the queue are cleared under their locks, in the same order as ThreadFunc.
            lock (_currentLocker)
            {
                lock (_subscriptionQueueLocker)
                {
                    Current = null;
                    _subscriptionQueue.Clear();
                }
            }

            // Setting both events wakes ThreadFunc from its pause wait or its read wait, so it can
            // recheck IsStarted. ObjectDisposedException is ignored because Dispose may already
            // have closed the events.
            try { _pauseAwait.Set(); } catch (ObjectDisposedException) { }
            try { _currentAwait.Set(); } catch (ObjectDisposedException) { }

            // If the thread does not end within 5000 ms, the reference is kept and only a log line
            // is written.
            if (_subscriptionThread != null && _subscriptionThread.IsAlive)
            {
                if (_subscriptionThread.Join(READ_TIMEOUT_REMOTE))
                    _subscriptionThread = null;
                else
                    SDTLogger.Debug($"SubscriptionService: ReadThread was not stopped");
            }
        }

        protected override void OnPaused()
        {
            SDTLogger.Debug($"Subscription service PAUSED");
            // With the manual event reset, ThreadFunc's pause wait times out every 500 ms instead
            // of going on to the next pass.
            _pauseAwait.Reset();
            // A synchronous request still waiting is let go with null, as the readers let go their one-shot requests:
            // data that comes while paused is dropped, and its page may have been left. Each request resets the handle.
            try { _syncOperationWaitHandle.Set(); } catch (ObjectDisposedException) { }
        }

        /// <summary>
        /// _currentAwait is signalled to cut ThreadFunc's read wait short in three cases: the
        /// provider has no parameters, nothing is current, or the provider is set to a register
        /// list that differs from Current's. In those cases the thread re-evaluates at once after
        /// the pause event is set.
        /// </summary>
        protected override void OnResumed()
        {
            SDTLogger.Debug($"Subscription service RESUMED");
            if (_dataProvider.SubscriptionParameters == null || Current == null ||
                (Current != null && !Current.RegistersOrFrames.SequenceEqual(_dataProvider.SubscriptionParameters)))
                _currentAwait.Set();
            _pauseAwait.Set();
        }

        /// <summary>
        /// Unlike OnStopped, the thread reference is cleared even when the join times out, and the
        /// events are closed only after every waiter has been released.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();

            SDTLogger.Debug($"SubscriptionService.Dispose()");
            _dataProvider.DataReady -= _dataProvider_DataReady;
            try { _pauseAwait.Set(); } catch (ObjectDisposedException) { }
            try { _currentAwait.Set(); } catch (ObjectDisposedException) { }
            // Releasing this handle frees a caller blocked in a synchronous request. Since its
            // callback never ran, that caller returns null.
            try { _syncOperationWaitHandle.Set(); } catch (ObjectDisposedException) { }

            if (_subscriptionThread != null && _subscriptionThread.IsAlive)
            {
                _subscriptionThread.Join(READ_TIMEOUT);
                _subscriptionThread = null;
            }

            if (_currentAwait != null) { _currentAwait.Close(); }
            if (_pauseAwait != null) { _pauseAwait.Close(); }
            if (_syncOperationWaitHandle != null) { _syncOperationWaitHandle.Close(); }
        }

        /// <summary>
        /// Looks up the register names bound to type. If there is no binding, the method returns
        /// null without queuing anything.
        /// </summary>
        public Calvoro.CB.SDT.SDK.Communication.Types.RequestDataReadyArgs<U, D> RequestRegisters(U type)
        {
            if (Disposing) { throw new ObjectDisposedException(ToString()); }
            SDTLogger.Debug($"SubscriptionService.RequestRegisters()");
            Calvoro.CB.SDT.SDK.Communication.Types.RequestDataReadyArgs<U, D> res = null;
            string[] arr = (string[])BindingsRegistry<U>.GetInstance().GetBinding(type);
            if (arr == null) { return null; }
            // _syncOperationLock lets only one synchronous request wait on the shared wait handle
            // at a time. The caller blocks with no timeout until the callback fires or the service pauses.
            lock (_syncOperationLock)
            {
                // Reset clears a Set left over from a pause or an earlier request, so WaitOne
                // waits for this request's own callback.
                _syncOperationWaitHandle.Reset();
                RequestRegistersAsync(type, arr, RequestPriority.Single, SDTSubscriptionMode.OneShot, (t, values) =>
                {
                    // Runs inside _dataProvider_DataReady while _currentLocker is held. It
                    // converts the raw values through DataConverter before waking the caller.
                    res = DataConverter.Convert<U, D>(t, values);
                    _syncOperationWaitHandle.Set();
                });
                // The request is already queued before the service is started or resumed, so the
                // thread finds it on its next pass.
                if (!IsStarted) { Start(); }
                if (IsPaused) { Resume(); }
                _syncOperationWaitHandle.WaitOne();
            }
            return res;
        }

        public Calvoro.CB.SDT.SDK.Communication.Types.RequestDataReadyArgs<U, D> RequestRegisters(U type,
            SDTSubscriptionMode subscriptionMode)
        {
            if (Disposing) { throw new ObjectDisposedException(ToString()); }
            SDTLogger.Debug($"SubscriptionService.RequestRegisters()");
            Calvoro.CB.SDT.SDK.Communication.Types.RequestDataReadyArgs<U, D> res = null;
            string[] arr = (string[])BindingsRegistry<U>.GetInstance().GetBinding(type);
            if (arr == null) { return null; }
            lock (_syncOperationLock)
            {
                _syncOperationWaitHandle.Reset();
                RequestRegistersAsync(type, arr, RequestPriority.Single, (t, values) =>
                {
                    res = DataConverter.Convert<U, D>(t, values);
                    _syncOperationWaitHandle.Set();
                }, SDTSubscriptionMode.OneShot);
                if (!IsStarted) { Start(); }
                // A paused service is resumed, as in the other overload; otherwise WaitOne would
                // block until some other code resumes it. The subscriptionMode argument is not
                // passed on: the request is always one-shot.
                if (IsPaused) { Resume(); }
                _syncOperationWaitHandle.WaitOne();
            }
            return res;
        }

        /// <summary>
        /// Unlike RequestRegisters, the binding is passed on without a null check. The request is
        /// also queued as Continuous, because the three-argument RequestFramesAsync always passes
        /// that mode.
        /// </summary>
        public RequestDataReadyArgs<U, D> RequestFrames(U type)
        {
            if (Disposing) { throw new ObjectDisposedException(ToString()); }
            SDTLogger.Debug($"SubscriptionService.RequestFrames()");
            Calvoro.CB.SDT.SDK.Communication.Types.RequestDataReadyArgs<U, D> res = null;
            lock (_syncOperationLock)
            {
                _syncOperationWaitHandle.Reset();
                RequestFramesAsync(type, (string[])BindingsRegistry<U>.GetInstance().GetBinding(type), (t, values) =>
                {
                    res = DataConverter.Convert<U, D>(t, values);
                    _syncOperationWaitHandle.Set();
                });
                if (!IsStarted) { Start(); }
                if (IsPaused) { Resume(); }
                _syncOperationWaitHandle.WaitOne();
            }
            return res;
        }

        /// <summary>
        /// Only reorders arguments to reach the overload that takes dataReady before the mode.
        /// </summary>
        public void RequestRegistersAsync(U type,
            string[] registers,
            RequestPriority priority,
            SDTSubscriptionMode subscriptionMode,
            Action<U, Dictionary<string, object>> dataReady)
        {
            RequestRegistersAsync(type, registers, priority, dataReady, subscriptionMode);
        }

        /// <summary>
        /// Frames requested through this overload are always continuous.
        /// </summary>
        public void RequestFramesAsync(U type,
            string[] frames,
            Action<U, Dictionary<string, object>> dataReady)
        {
            RequestFramesAsync(type, frames, dataReady, SDTSubscriptionMode.Continuous);
        }

        public void RequestRegistersAsync(U type,
            string[] registers,
            RequestPriority priority,
            Action<U, Dictionary<string, object>> dataReady,
            SDTSubscriptionMode sdtMode)
        {
            SDTLogger.Debug($"Request registers {type}");
            lock (_subscriptionQueueLocker)
            {
                // Counts queued requests of the same type by comparing their string forms. The
                // limit depends on priority: EachTime allows up to 10 queued, EveryFifth up to 2,
                // EveryTwenties only 1, and Single is always queued. Any other priority value is
                // never queued.
                int queueCountForSameCommand = _subscriptionQueue.ToArray().Count(i => i.UpdateType.ToString() == type.ToString());
                bool res = false;
                switch (priority)
                {
                    case RequestPriority.EachTime:
                        if (queueCountForSameCommand < 10)
                            res = true;
                        break;
                    case RequestPriority.EveryFifth:
                        if (queueCountForSameCommand < 2)
                            res = true;
                        break;
                    case RequestPriority.EveryTwenties:
                        if (queueCountForSameCommand == 0)
                            res = true;
                        break;
                    case RequestPriority.Single:
                        res = true;
                        break;
                }
                // A request over its limit is dropped without ever calling dataReady. The
                // synchronous methods use Single, so their requests are never dropped here.
                if (res)
                    _subscriptionQueue.Enqueue(new SubscriptionAccumulator<U, D>(type, registers, true, sdtMode == SDTSubscriptionMode.OneShot, dataReady));
                SDTLogger.Debug($"Subscription Queue count = {_subscriptionQueue.Count} {type}");
            }
        }

        /// <summary>
        /// No per-type limit applies here, so each call is queued. The name conversion needs the
        /// register list stored by OnInitialized.
        /// </summary>
        public void RequestFramesAsync(U type,
            string[] frames,
            Action<U, Dictionary<string, object>> dataReady,
            SDTSubscriptionMode sdtMode)
        {
            lock (_subscriptionQueueLocker)
            {
                _subscriptionQueue.Enqueue(new SubscriptionAccumulator<U, D>(type, RegisterNameConverter.ConvertToRegisterOrFrameIds(frames, _registersList),
                    false, sdtMode == SDTSubscriptionMode.OneShot, dataReady));
            }
        }

        /// <summary>
        /// Builds one key from nad and id: for example, nad 5 and id 12 give "NAD#5.ParamId#12".
        /// The key is queued as a PCP request.
        /// </summary>
        public void RequestUDSAsync(U type, uint nad, uint id, Action<U, Dictionary<string, object>> dataReady)
        {
            lock (_subscriptionQueueLocker)
            {
                Trace.WriteLine($"SubscriptionService: add accumulator {type}, nad:{nad}, paramId:{id}");
                SubscriptionAccumulator<U, D> newAccumulator = new SubscriptionAccumulator<U, D>(type,
                    new string[] { $"NAD#{nad}.ParamId#{id}" }, DataType.PCP, true, dataReady);
                _subscriptionQueue.Enqueue(newAccumulator);
            }
        }

        /// <summary>
        /// For example, nid 1, nad 5 and id 12 give "NID#1.NAD#5.ParamId#12", queued with
        /// DataType.NidNadParam.
        /// </summary>
        public void RequestUDSAsync(U type, uint nid, uint nad, uint id, Action<U, Dictionary<string, object>> dataReady)
        {
            lock (_subscriptionQueueLocker)
            {
                Trace.WriteLine($"SubscriptionService: add accumulator {type}, nid:{nid} nad:{nad}, paramId:{id}");
                SDTLogger.Debug($"SubscriptionService: add accumulator {type}, nid:{nid} nad:{nad}, paramId:{id}");
                SubscriptionAccumulator<U, D> newAccumulator = new SubscriptionAccumulator<U, D>(type,
                    new string[] { $"NID#{nid}.NAD#{nad}.ParamId#{id}" }, DataType.NidNadParam, true, dataReady);
                _subscriptionQueue.Enqueue(newAccumulator);
            }
        }

        /// <summary>
        /// Queues the given keys unchanged as a single NidNadParam accumulator.
        /// </summary>
        public void RequestUDSListAsync(U type, string[] nidNadParams, Action<U, Dictionary<string, object>> dataReady)
        {
            lock (_subscriptionQueueLocker)
            {
                SDTLogger.Debug($"SubscriptionService: add accumulator {type}");
                SubscriptionAccumulator<U, D> newAccumulator = new SubscriptionAccumulator<U, D>(type,
                    nidNadParams, DataType.NidNadParam, true, dataReady);
                _subscriptionQueue.Enqueue(newAccumulator);
            }
        }

        /// <summary>
        /// Clears only pending items. Current keeps running until it completes or is replaced.
        /// </summary>
        public void RemoveAllRequests()
        {
            lock (_subscriptionQueueLocker)
            {
                _subscriptionQueue.Clear();
            }
        }

        /// <summary>
        /// Merges one provider batch into Current's accumulator. Keys are matched after removing
        /// "_errorCode", and only names listed in Current.RegistersOrFrames are kept.
        /// </summary>
        private void _dataProvider_DataReady(Dictionary<string, ulong> obj)
        {
            lock (_currentLocker)
            {
                // Data that arrives with nothing current, or while paused, is discarded and not
                // kept for later.
                if (Current == null || IsPaused)
                {
                    Trace.WriteLine($"Data ready: {obj.Count}. But Current is null");
                    return;
                }
                Trace.WriteLine($"Data ready: {obj.Count}. Current accumulator count: {Current.Accumulator.Count}");
                string errorSuffix = "_errorCode";
                foreach (KeyValuePair<string, ulong> pair in obj)
                {
                    string name = pair.Key.Replace(errorSuffix, "");
                    if (!Current.RegistersOrFrames.Contains(name))
                        continue;

                    // An error key stores its code under the error key and "N/A" under the plain
                    // name. A value whose error key is in the same batch also becomes "N/A", so
                    // the error wins in either iteration order.
                    if (pair.Key.Contains(errorSuffix))
                    {
                        Current.Accumulator[pair.Key] = pair.Value;
                        Current.Accumulator[name] = "N/A";
                    }
                    else if (obj.ContainsKey(pair.Key + "_errorCode"))
                    {
                        Current.Accumulator[pair.Key] = "N/A";
                    }
                    else
                    {
                        // Continuation values named key_part2, key_part3 and so on are copied
                        // until the first missing number. For example, with R1, R1_part2 and
                        // R1_part3 present but no R1_part4, three entries are stored.
                        Current.Accumulator[pair.Key] = pair.Value;
                        int part = 2;
                        string partKey = pair.Key + $"_part{part}";
                        while (obj.ContainsKey(partKey))
                        {
                            Current.Accumulator[partKey] = obj[partKey];
                            part++;
                            partKey = pair.Key + $"_part{part}";
                        }
                    }
                }

                // On completion, SuccessfullyCompleted is set, which is the flag ThreadFunc reads
                // to move on to the next item. The callback is then invoked under _currentLocker,
                // with its exceptions logged and swallowed, and the read wait is woken.
                if (Current.IsAccumulatorFull())
                {
                    SDTLogger.Debug($"Current data ready SuccessfullyCompleted {Current.DataType}");
                    Current.SuccessfullyCompleted = true;
                    try
                    {
                        Current.Callback.Invoke(Current.UpdateType, Current.Accumulator);
                    }
                    catch (Exception ex)
                    {
                        SDTLogger.Debug($"SubscriptionService._dataProvider_DataReady Exception:", ex);
                    }
                    try { _currentAwait.Set(); } catch (ObjectDisposedException) { }
                }
            }
        }

        /// <summary>
        /// Loops while IsStarted. Each pass waits up to 500 ms for the pause event, then chooses or
        /// keeps Current under both locks, restarts the subscription when required, and finally
        /// waits for completion outside the locks.
        /// </summary>
        private void ThreadFunc()
        {
            if (IsStarted)
            {
                SDTLogger.Debug($"SubscriptionService is started");
            }
            bool idle = false;
            while (IsStarted)
            {
                // The idle wait holds neither lock, so a request is queued meanwhile.
                if (idle) { idle = false; Thread.Sleep(20); }
                if (_pauseAwait.WaitOne(TimeSpan.FromMilliseconds(500)))
                {
                    if (!IsStarted) { break; }
                    try
                    {
                        // first we need to know, that we have to restart subscription
                        bool forceRestart = false;
                        string firstParam = string.Empty;
                        TimeSpan expectedReadTime = TimeSpan.FromMilliseconds(READ_TIMEOUT);
                        lock (_currentLocker)
                        {
                            lock (_subscriptionQueueLocker)
                            {
                                // With nothing current, an empty queue stops the provider's
                                // subscription and idles for 20 ms. Otherwise the next queued item
                                // becomes Current.
                                if (Current == null)
                                {
                                    if (_subscriptionQueue.Count == 0)
                                    {
                                        _dataProvider.StopSubscribtion();

                                        SDTLogger.Debug($"SubscriptionService: SubscriptionQueue.Count = {_subscriptionQueue.Count}. Wait 20 milliseconds");
                                        idle = true;
                                        continue;
                                    }
                                    Current = _subscriptionQueue.Dequeue();

                                    SDTLogger.Debug($"Dequeue subscription value: {Current.Accumulator.Count}");
                                }
                                else if (Current.SuccessfullyCompleted)
                                {
                                    // A completed item with an empty queue is cleared, and the
                                    // pass skips its read wait. The next pass then finds nothing
                                    // current and stops the subscription.
                                    if (_subscriptionQueue.Count == 0)
                                    {
                                        Trace.WriteLine("Set Current to null, because _subscriptionQueue.Count = 0");
                                        Current = null;
                                        continue;
                                    }
                                    Trace.WriteLine("!!!---New Current - dequeue item from queue---!!!!");
                                    Current = _subscriptionQueue.Dequeue();
                                    firstParam = Current.RegistersOrFrames[0];

                                    SDTLogger.Debug($"Dequeue subscription value: {Current.Accumulator.Count}");
                                }
                                else
                                {
                                    // An item that is still incomplete after a read wait is
                                    // subscribed again with the same parameters.
                                    forceRestart = true;

                                    SDTLogger.Debug("!!!---Force to restart---!!!!");
                                }
                            }

                            if (Current == null)
                            {
                                continue;
                            }

                            // A restart is needed if the provider has no parameters, the item is
                            // one-shot, or the provider's list differs element by element from
                            // Current's. A continuous item that is already streaming is left
                            // running.
                            bool incorrectSubscribtionParameters =
                                    _dataProvider.SubscriptionParameters == null ||
                                    Current.OneShot ||
                                    !Current.RegistersOrFrames.SequenceEqual(_dataProvider.SubscriptionParameters);

                            // The restart order is stop, then set parameters, data type and mode,
                            // then start. expectedReadTime comes from the item only when a new
                            // subscription starts; otherwise READ_TIMEOUT (1000 ms) is used.
                            if ((forceRestart || incorrectSubscribtionParameters)
                                && !IsPaused && IsStarted && Current != null)
                            {
                                _dataProvider.StopSubscribtion();
                                _dataProvider.SubscriptionParameters = Current.RegistersOrFrames;
                                _dataProvider.ParameterDataType = Current.DataType;
                                _dataProvider.SubscriptionMode = Current.OneShot ? SubscribtionMode.OneShot : SubscribtionMode.Streamed;
                                firstParam = Current.RegistersOrFrames[0];
                                SDTLogger.Debug($"---------- Start new subscription: first item = {Current.RegistersOrFrames[0]} -------------------");
                                _dataProvider.StartSubscription(_dataProvider, EventArgs.Empty);
                                expectedReadTime = Current.ExpectedReadTime;
                            }
                        }
                        // This wait holds no lock, so DataReady can take _currentLocker and
                        // signal. It polls in 500 ms steps: for example, an expected 1200 ms
                        // allows three waits (starting at 0, 500 and 1000), totalling 1500 ms.
                        TimeSpan delayTime = TimeSpan.FromMilliseconds(500);
                        uint totalWait = 0;
                        while (TimeSpan.FromMilliseconds(totalWait) < expectedReadTime)
                        {
                            if (_currentAwait.WaitOne(delayTime))
                            {
                                SDTLogger.Debug($"Event signaled");
                                break;
                            }
                            else
                            {
                                totalWait += (uint)delayTime.TotalMilliseconds;
                                SDTLogger.Debug($"Subscription service: Still waiting... {totalWait} ms first param {firstParam}");
                            }
                        }
                        // A timeout only logs the provider's state. Current stays in place, so the
                        // next pass finds it incomplete and forces a restart.
                        if (TimeSpan.FromMilliseconds(totalWait) >= expectedReadTime)
                        {
                            SDTLogger.Debug($"Timeout reached, event not signaled");
                            if (_dataProvider is DataAccessor da)
                            {
                                SDTLogger.Debug($"DataProvider isActivated = {da.IsActivated} AccessAllowed = {da.IsAccessAllowed}");
                            }
                            else if (_dataProvider is SDTBaseTabPage)
                            {
                                SDTLogger.Debug($"DataProvider is SDTBaseTabPage useing Context.Instance.StartSubscribtion for first param {firstParam}");
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // An exception in a pass is logged and the loop continues. The lock
                        // statements have already released both locks by then.
                        SDTLogger.Debug($"SubscriptionService.ThreadFunc Exception:", ex);
                        continue;
                    }
                }
                else
                {
                    // When the pause wait times out, the loop only rechecks IsStarted.
                    SDTLogger.Debug($"SubscriptionService is paused; Wait 500 milliseconds.");
                }
            }
            SDTLogger.Debug($"SubscriptionService is stopped. Exit from loop.");
        }

        /// <summary>
        /// Breaks the provider's read and drops Current without completing it, so later data no
        /// longer reaches its callback. It then wakes the read wait so the next pass dequeues
        /// afresh.
        /// </summary>
        internal void BreakReadData()
        {
            SDTLogger.Debug($"BreakReadData requested");
            lock (_currentLocker)
            {
                _dataProvider.BreakReadData();
                Current = null;
                _currentAwait.Set();
            }
        }

        internal void SetPowerRequest(bool powerRequest)
        {
            _dataProvider.SetPowerRequest(powerRequest);
        }

        /// <summary>
        /// Starts and resumes the service. If something is current, it then wakes the read wait so
        /// that ThreadFunc re-evaluates that item at once.
        /// </summary>
        public void ForceLastRequest()
        {
            if (!IsStarted)
            {
                Start();
            }
            Resume();
            SDTLogger.Debug($"SubscriptionService ForceLastRequest SubscriptionQueue.Count = {_subscriptionQueue.Count}");
            if (Current == null)
                return;
            SDTLogger.Debug($"ForceLastRequest");
            _currentAwait.Set();
        }

        private IDataProvider _dataProvider;

        /// <summary>
        /// Holds pending requests, guarded by _subscriptionQueueLocker.
        /// </summary>
        private Queue<SubscriptionAccumulator<U, D>> _subscriptionQueue;
        private Thread _subscriptionThread;
        /// <summary>
        /// The item being read. Every write to it is made under _currentLocker.
        /// </summary>
        private SubscriptionAccumulator<U, D> Current;

        private readonly object _subscriptionQueueLocker = new object();
        private readonly object _currentLocker = new object();
        /// <summary>
        /// _currentAwait ends a read wait early. _pauseAwait is set while the service runs and
        /// reset while it is paused.
        /// </summary>
        private AutoResetEvent _currentAwait;
        private ManualResetEvent _pauseAwait;

        /// <summary>
        /// Wakes a blocked synchronous request. _syncOperationLock lets only one such request wait
        /// at a time.
        /// </summary>
        private AutoResetEvent _syncOperationWaitHandle;
        private readonly object _syncOperationLock = new object();

        private XmlRegistersList _registersList;
    }
}
