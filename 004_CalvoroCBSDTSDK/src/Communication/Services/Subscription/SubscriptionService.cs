/*
 * Queues register, frame and UDS read requests and serves them one at a time on a worker thread,
 * loading each request's parameter list into the data provider as a subscription. Callers enqueue
 * SubscriptionAccumulator items; ThreadFunc moves one into Current, starts a provider subscription
 * when needed, then waits on _currentAwait for up to the expected read time. The DataReady handler
 * fills Current's accumulator and, once it is full, marks it completed, invokes its callback and
 * signals _currentAwait so the loop moves on. The synchronous Request methods wrap the async ones
 * and block on _syncOperationWaitHandle until that callback fires. Wherever both locks are taken,
 * _currentLocker is acquired before _subscriptionQueueLocker.
 */
using Calvoro.CB.SDT.SDK.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Diagnostics;
using Calvoro.CB.SDT.SDK.Communication.Core;
using Calvoro.CB.SDT.SDK.Communication.Types;
using Calvoro.CB.SDT.SDK.Communication.Xml;
using GlobalCommunication;

namespace Calvoro.CB.SDT.SDK.Communication.Services.Subscription
{
    public class SubscriptionService<U, D> : Service
                                             where U : struct, IConvertible
                                             where D : struct, IConvertible
    {
        public const int EXTENDED_OPENBUS_REG_READ_TIME = 700;
        /// <summary>
        /// Default read wait per request in ThreadFunc, used when no new subscription is started,
        /// and the Join timeout used in Dispose.
        /// </summary>
        public const int READ_TIMEOUT = 1000;
        /// <summary>
        /// Join timeout used in OnStopped when waiting for the worker thread to leave its loop.
        /// </summary>
        public const int READ_TIMEOUT_REMOTE = 5000;
        private readonly object _subscriptionQueueLocker = new object();
        private readonly object _currentLocker = new object();
        /// <summary>
        /// Serializes the synchronous Request methods, so only one caller at a time waits on
        /// _syncOperationWaitHandle.
        /// </summary>
        private readonly object _syncOperationLock = new object();

        private IDataProvider _dataProvider;
        private Queue<SubscriptionAccumulator<U, D>> _subscriptionQueue;
        private Thread _subscriptionThread;

        /// <summary>
        /// The request currently being served; null means the worker will dequeue the next one.
        /// Stop, a null context and BreakReadData all reset it to null.
        /// </summary>
        private SubscriptionAccumulator<U, D> Current;

        /// <summary>
        /// Signaled when Current completes, and also to cut the worker's read wait short on stop,
        /// resume, dispose, break or force.
        /// </summary>
        private AutoResetEvent _currentAwait;
        /// <summary>
        /// Manual-reset and initially set, so the worker runs until OnPaused resets it.
        /// </summary>
        private ManualResetEvent _pauseAwait;
        /// <summary>
        /// Signaled by the callback of a synchronous request, or by Dispose, which releases a
        /// blocked caller with a null result.
        /// </summary>
        private AutoResetEvent _syncOperationWaitHandle;

        private XmlRegistersList _registersList;

        public SubscriptionService()
        {
            SDTLogger.Debug("SubscriptionService created");
            // The generic constraints only require struct and IConvertible, so enum types are
            // checked here at run time.
            if (!typeof (U).IsEnum)
                throw new ArgumentException("U must be an enum");
            if (!typeof (D).IsEnum)
                throw new ArgumentException("D must be an enum");

            _subscriptionQueue = new Queue<SubscriptionAccumulator<U, D>>();
            _currentAwait = new AutoResetEvent(false);
            _pauseAwait = new ManualResetEvent(true);
            _syncOperationWaitHandle = new AutoResetEvent(false);
        }

        /// <summary>
        /// Copies the pending queue into an array. The Current reference is stored as is, so the
        /// snapshot shares that accumulator object with the service.
        /// </summary>
        protected override IServiceContext OnGetContext()
        {
            lock (_currentLocker)
            {
                lock (_subscriptionQueueLocker)
                {
                    return new SubscriptionServiceContext<U, D>
                               {
                                   _subscriptionQueueSnapshot = _subscriptionQueue.ToArray(),
                                   _currentSnapshot = Current,
                               };
                }
            }
        }

        protected override void OnSetContext(IServiceContext context)
        {
            lock (_currentLocker)
            {
                lock (_subscriptionQueueLocker)
                {
                    // The cast throws if the context came from a different service type; the queue
                    // is rebuilt in the snapshot's order.
                    var ssc = (SubscriptionServiceContext<U, D>)context;
                    _subscriptionQueue = new Queue<SubscriptionAccumulator<U, D>>(ssc._subscriptionQueueSnapshot);
                    Current = ssc._currentSnapshot;
                }
            }
        }

        /// <summary>
        /// Drops both pending and in-progress work. The worker then finds nothing to do and stops
        /// the provider subscription on its next pass.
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
        /// Subscribes the handler once here; Dispose removes it.
        /// </summary>
        protected override void OnInitialized(IServiceLocator serviceLocator, IDataProvider dataProvider, XmlRegistersList xmlRegistersList)
        {
            SDTLogger.Debug("SubscriptionService.Initialize()");
            _dataProvider = dataProvider;
            _dataProvider.DataReady += _dataProvider_DataReady;
            _registersList = xmlRegistersList;
        }

        protected override void OnStarted()
        {
            SDTLogger.Debug("Subscription service STARTED");
            // A Thread object cannot be started twice, so a finished worker is discarded and a new
            // one is created.
            if (_subscriptionThread != null && _subscriptionThread.ThreadState == System.Threading.ThreadState.Stopped)
                _subscriptionThread = null;

            if (_subscriptionThread == null)
            {
                _subscriptionThread = new Thread(ThreadFunc);
            }

            // A thread still alive after the Join in OnStopped timed out keeps running its loop
            // and is not started again.
            if (!_subscriptionThread.IsAlive)
                _subscriptionThread.Start();
        }

        /// <summary>
        /// Clears all work, then sets both events so the worker wakes from either its pause wait or
        /// its read wait and can re-check IsStarted.
        /// </summary>
        protected override void OnStopped()
        {
            SDTLogger.Debug("Subscription service STOPPED");

            lock (_currentLocker)
            {
                lock (_subscriptionQueueLocker)
                {
                    Current = null;
                    _subscriptionQueue.Clear();
                }
            }

            // Either handle may already have been closed by Dispose, so ObjectDisposedException is
            // ignored here.
            try
            {
                _pauseAwait.Set();
            }
            catch (ObjectDisposedException) { }
            try
            {
                _currentAwait.Set();
            }
            catch (ObjectDisposedException) { }

            if (_subscriptionThread != null && _subscriptionThread.IsAlive)
            {
                // If the join times out, the reference is kept, so OnStarted sees a live thread
                // and does not start a second one.
                if (_subscriptionThread.Join(READ_TIMEOUT_REMOTE))
                    _subscriptionThread = null;
                else
                    SDTLogger.Debug("SubscriptionService: ReadThread was not stopped");

            }

        }

        protected override void OnPaused()
        {
            SDTLogger.Debug("Subscription service PAUSED");
            _pauseAwait.Reset();
        }

        /// <summary>
        /// Leaves the read wait alone only when the provider is already subscribed to exactly
        /// Current's parameters. Otherwise it wakes the worker so it can restart the subscription.
        /// </summary>
        protected override void OnResumed()
        {
            SDTLogger.Debug("Subscription service RESUMED");

            // SequenceEqual compares the lists element by element and in order, so the same names
            // in a different order count as different.
            if (!(_dataProvider.SubscriptionParameters != null && Current != null && Current.RegistersOrFrames.SequenceEqual(_dataProvider.SubscriptionParameters)))
                _currentAwait.Set();

            _pauseAwait.Set();
        }

        /// <summary>
        /// Order matters here: unhook the data handler, release every wait the worker or a
        /// synchronous caller may be blocked on, join the worker, and only then close the handles.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            SDTLogger.Debug("SubscriptionService.Dispose()");
            _dataProvider.DataReady -= _dataProvider_DataReady;

            try
            {
                _pauseAwait.Set();
            }
            catch (ObjectDisposedException) { }
            try
            {
                _currentAwait.Set();
            }
            catch (ObjectDisposedException) { }
            try
            {
                _syncOperationWaitHandle.Set();
            }
            catch (ObjectDisposedException) { }

            // The reference is dropped even if the join times out.
            if (_subscriptionThread != null && _subscriptionThread.IsAlive)
            {
                _subscriptionThread.Join(READ_TIMEOUT);
                _subscriptionThread = null;
            }

            if (_currentAwait != null) _currentAwait.Close();
            if (_pauseAwait != null) _pauseAwait.Close();
            if (_syncOperationWaitHandle != null) _syncOperationWaitHandle.Close();
        }

        /// <summary>
        /// Looks up the register names bound to the type and returns null when there is no binding.
        /// It queues a Single-priority one-shot request, which always gets queued, and then makes
        /// sure the worker is running and unpaused. The callback runs on the thread that raises
        /// DataReady and converts the values. There is no timeout: the wait ends only when that
        /// callback fires, or when Dispose sets the handle, in which case the result is null.
        /// </summary>
        public RequestDataReadyArgs<U, D> RequestRegisters(U type)
        {
            if (Disposing) throw new ObjectDisposedException(ToString());
            SDTLogger.Debug("SubscriptionService.RequestRegisters()");
            RequestDataReadyArgs<U, D> res = null;
            string[] registers = BindingsRegistry<U>.GetInstance().GetBinding(type);

            if (registers == null) return null;

            lock (_syncOperationLock)
            {
                RequestRegistersAsync(type, registers, RequestPriority.Single, SDTSubscriptionMode.OneShot, (U t, Dictionary<string, object> values) =>
                            {
                                res = DataConverter.Convert<U, D>(t, values);
                                _syncOperationWaitHandle.Set();
                            });

                if (!IsStarted)
                    Start();

                if (IsPaused)
                    Resume();

                // The wait happens while _syncOperationLock is held, so other synchronous callers
                // queue up behind this one.
                _syncOperationWaitHandle.WaitOne();
            }

            return res;
        }

        /// <summary>
        /// Differs from the overload above only in which RequestRegistersAsync overload it calls;
        /// both end up as a one-shot request.
        /// </summary>
        public RequestDataReadyArgs<U, D> RequestRegisters(U type, SDTSubscriptionMode subscriptionMode)
        {
            if (Disposing) throw new ObjectDisposedException(ToString());
            SDTLogger.Debug("SubscriptionService.RequestRegisters()");
            RequestDataReadyArgs<U, D> res = null;
            string[] registers = BindingsRegistry<U>.GetInstance().GetBinding(type);

            if (registers == null) return null;

            lock (_syncOperationLock)
            {
                RequestRegistersAsync(type, registers, RequestPriority.Single, (U t, Dictionary<string, object> values) =>
                {
                    res = DataConverter.Convert<U, D>(t, values);
                    _syncOperationWaitHandle.Set();
                }, SDTSubscriptionMode.OneShot);

                if (!IsStarted)
                    Start();

                // Like the overload without a mode, this one resumes a paused service,
                // since a paused worker never serves the queue. The mode argument is not used; the
                // request is always one-shot.
                if(IsPaused)
                    Resume();
                
                _syncOperationWaitHandle.WaitOne();
            }

            return res;
        }

        /// <summary>
        /// Queues the frames bound to the type as a continuous request and returns the values from
        /// the first complete accumulation. The subscription stays active in the provider after
        /// this method returns.
        /// </summary>
        public RequestDataReadyArgs<U, D> RequestFrames(U type)
        {
            if (Disposing) throw new ObjectDisposedException(ToString());
            SDTLogger.Debug("SubscriptionService.RequestFrames()");
            RequestDataReadyArgs<U, D> res = null;

            lock (_syncOperationLock)
            {
                // The three-argument RequestFramesAsync defaults to Continuous mode and converts
                // the frame names to IDs before queuing.
                RequestFramesAsync(type, BindingsRegistry<U>.GetInstance().GetBinding(type), (U t, Dictionary<string, object> values) =>
                    {
                        res = DataConverter.Convert<U, D>(t, values);
                        _syncOperationWaitHandle.Set();
                    });

                if (!IsStarted)
                    Start();

                if (IsPaused)
                    Resume();

                _syncOperationWaitHandle.WaitOne();
            }

            return res;
        }

        /// <summary>
        /// Only reorders the arguments for the overload that takes the mode last.
        /// </summary>
        public void RequestRegistersAsync(U type, string[] registers, RequestPriority priority, SDTSubscriptionMode subscriptionMode, Action<U, Dictionary<string, object>> dataReady)
        {
            RequestRegistersAsync(type, registers, priority, dataReady, subscriptionMode);
        }

        /// <summary>
        /// Frame requests made without a mode are continuous.
        /// </summary>
        public void RequestFramesAsync(U type, string[] frames, Action<U, Dictionary<string, object>> dataReady)
        {
            RequestFramesAsync(type, frames, dataReady, SDTSubscriptionMode.Continuous);
        }


        /// <summary>
        /// Types are matched by their ToString text. For example, with EveryFifth priority and two
        /// entries of the same type already pending, count is 2, so the third request is dropped
        /// and its callback never fires.
        /// </summary>
        public void RequestRegistersAsync(U type, string[] registers, RequestPriority priority, Action<U, Dictionary<string, object>> dataReady, SDTSubscriptionMode sdtMode)
        {
            SDTLogger.Debug("Request registers " + type);
            lock (_subscriptionQueueLocker)
            {
                int count = _subscriptionQueue.ToArray().Count(i => i.UpdateType.ToString() == type.ToString());
                bool addToQueue = false;

                // Per-type limit on pending duplicates: EachTime up to 10, EveryFifth up to 2,
                // EveryTwenties only one, and Single is always queued. Unknown priorities are
                // dropped silently.
                switch (priority)
                {
                    case RequestPriority.EachTime:
                        {
                            if (count < 10)
                                addToQueue = true;
                        }
                        break;

                    case RequestPriority.EveryFifth:
                        {
                            if (count < 2)
                                addToQueue = true;
                        }
                        break;

                    case RequestPriority.EveryTwenties:
                        {
                            if (count == 0)
                                addToQueue = true;
                        }
                        break;

                    case RequestPriority.Single:
                        addToQueue = true;
                        break;

                    default:
                        break;
                }

                // The third constructor argument is true here for registers and false for frames;
                // a OneShot mode becomes the one-shot flag.
                if (addToQueue)
                    _subscriptionQueue.Enqueue(new SubscriptionAccumulator<U, D>(type, registers, true, sdtMode == SDTSubscriptionMode.OneShot, dataReady));

                SDTLogger.Debug($"Subscription Queue count = {_subscriptionQueue.Count} {type}");
            }

        }

        /// <summary>
        /// Unlike register requests, frame requests have no per-type duplicate limit.
        /// </summary>
        public void RequestFramesAsync(U type, string[] frames, Action<U, Dictionary<string, object>> dataReady, SDTSubscriptionMode sdtMode)
        {
            lock (_subscriptionQueueLocker)
            {
                // Frame names are turned into register or frame IDs through the registers list
                // given at initialization, so this needs OnInitialized to have run.
                _subscriptionQueue.Enqueue(new SubscriptionAccumulator<U, D>(type, RegisterNameConverter.ConvertToRegisterOrFrameIds(frames, _registersList), false,
                    sdtMode == SDTSubscriptionMode.OneShot, dataReady));
            }
        }

        /// <summary>
        /// Builds one parameter name from the numbers. For example, nad 5 and id 12 give
        /// "NAD#5.ParamId#12", read as UDSWith24b data.
        /// </summary>
        public void RequestUDSAsync(U type, UInt32 nad, UInt32 id, Action<U, Dictionary<string, object>> dataReady)
        {
            lock (_subscriptionQueueLocker)
            {
                Trace.WriteLine($"SubscriptionService: add accumulator {type}, nad:{nad}, paramId:{id}");
                // This is the only entry in RegistersOrFrames, so the DataReady handler accepts
                // only a key with exactly this text or the same text with the error postfix.
                SubscriptionAccumulator<U, D> sa = new SubscriptionAccumulator<U, D>(type, new string[] { $"NAD#{nad}.ParamId#{id}" },
                        DataType.UDSWith24b, true, dataReady);
                _subscriptionQueue.Enqueue(sa);
            }
        }

        /// <summary>
        /// Same as the NAD overload with the NID added in front. For example, nid 1, nad 5 and id
        /// 12 give "NID#1.NAD#5.ParamId#12", read as UDSWith24bByNID data.
        /// </summary>
        public void RequestUDSAsync(U type, UInt32 nid, UInt32 nad, UInt32 id, Action<U, Dictionary<string, object>> dataReady)
        {
            lock (_subscriptionQueueLocker)
            {
                Trace.WriteLine($"SubscriptionService: add accumulator {type}, nid:{nid} nad:{nad}, paramId:{id}");
                SDTLogger.Debug($"SubscriptionService: add accumulator {type}, nid:{nid} nad:{nad}, paramId:{id}");
                SubscriptionAccumulator<U, D> sa = new SubscriptionAccumulator<U, D>(type, new string[] { $"NID#{nid}.NAD#{nad}.ParamId#{id}" },
                        DataType.UDSWith24bByNID, true, dataReady);
                _subscriptionQueue.Enqueue(sa);
            }
        }

        /// <summary>
        /// Each entry is passed as is and used as the key the handler matches, with the same data
        /// type as the NID overload.
        /// </summary>
        public void RequestUDSListAsync(U type, string[] nidNadParams, Action<U, Dictionary<string, object>> dataReady)
        {
            lock (_subscriptionQueueLocker)
            {
                SDTLogger.Debug($"SubscriptionService: add accumulator {type}");
                SubscriptionAccumulator<U, D> sa = new SubscriptionAccumulator<U, D>(type, nidNadParams,
                        DataType.UDSWith24bByNID, true, dataReady);
                _subscriptionQueue.Enqueue(sa);
            }
        }

        /// <summary>
        /// Only the pending queue is cleared; Current keeps running until it completes or
        /// BreakReadData drops it.
        /// </summary>
        public void RemoveAllRequests()
        {
            lock (_subscriptionQueueLocker)
            {
                _subscriptionQueue.Clear();
            }
        }

        /// <summary>
        /// Runs on the thread that raises the provider's DataReady, under _currentLocker. It merges
        /// each incoming key that belongs to Current into Current's accumulator, which holds either
        /// the raw UInt64 or the string "N/A".
        /// </summary>
        void _dataProvider_DataReady(Dictionary<string, UInt64> obj)
        {
            lock (_currentLocker)
            {
                // Data that arrives while paused or idle is discarded and not kept for later.
                if (Current == null || IsPaused)
                {
                    Trace.WriteLine($"Data ready: {obj.Count}. But Current is null");
                    return;
                }

                Trace.WriteLine($"Data ready: {obj.Count}. Current accumulator count: {Current.Accumulator.Count}");

                const string ERROR_POSTFIX = "_errorCode";

                foreach (var pair in obj)
                {
                    // Replace removes the postfix wherever it appears. For example, "R1_errorCode"
                    // becomes "R1", and that base name must be in Current's list for the key to be
                    // used.
                    string keyWithoutErrorPostfix = pair.Key.Replace(ERROR_POSTFIX, "");

                    if (!Current.RegistersOrFrames.Contains(keyWithoutErrorPostfix))
                        continue;

                    // An error key stores its code under its own key and marks the base value
                    // "N/A". For example, R1=5 and R1_errorCode=3 become R1_errorCode=3 and
                    // R1="N/A", in whichever order the two keys come.
                    if (pair.Key.Contains(ERROR_POSTFIX))
                    {
                        if (Current.Accumulator.ContainsKey(pair.Key))
                            Current.Accumulator[pair.Key] = pair.Value;
                        else
                            Current.Accumulator.Add(pair.Key, pair.Value);

                        if (Current.Accumulator.ContainsKey(keyWithoutErrorPostfix))
                            Current.Accumulator[keyWithoutErrorPostfix] = "N/A";
                        else
                            Current.Accumulator.Add(keyWithoutErrorPostfix, "N/A");
                    }
                    else
                    {
                        // A value whose error key is in the same batch is stored as "N/A" rather
                        // than as the number.
                        if (obj.Keys.Contains(pair.Key + "_errorCode"))
                        {
                            if (Current.Accumulator.ContainsKey(pair.Key))
                                Current.Accumulator[pair.Key] = "N/A";
                            else
                                Current.Accumulator.Add(pair.Key, "N/A");
                        }
                        else
                        {
                            if (Current.Accumulator.ContainsKey(pair.Key))
                                Current.Accumulator[pair.Key] = pair.Value;
                            else
                                Current.Accumulator.Add(pair.Key, pair.Value);

                            // Extra parts are copied only while they run on without a gap. For
                            // example, R1_part2 and R1_part3 are copied, but R1_part5 is not when
                            // R1_part4 is missing. Part keys are not accepted on their own unless
                            // their full name is in the list.
                            int i = 2;
                            string subKey = pair.Key + $"_part{i}";
                            while (obj.Keys.Contains(subKey))
                            {
                                if (Current.Accumulator.ContainsKey(subKey))
                                    Current.Accumulator[subKey] = obj[subKey];
                                else
                                    Current.Accumulator.Add(subKey, obj[subKey]);
                                i++;
                                subKey = pair.Key + $"_part{i}";
                            }
                        }
                    }
                }

                // Whether the accumulator is full is decided by the accumulator itself, after each
                // batch is merged.
                if (Current.IsAccumulatorFull())
                {
                    SDTLogger.Debug($"Current data ready SuccessfullyCompleted {Current.DataType}");
                    Current.SuccessfullyCompleted = true;
                    try
                    {
                        // Exceptions from the callback are logged and swallowed, so the handler
                        // still signals the worker and releases the lock.
                        Current.Callback(Current.UpdateType, Current.Accumulator);
                    }
                    catch(Exception ex)
                    {
                        SDTLogger.Debug("SubscriptionService._dataProvider_DataReady Exception:", ex);
                    }
                    try
                    {
                        // Dispose may already have closed the handle.
                        _currentAwait.Set();
                    }
                    catch (ObjectDisposedException)
                    {
                    }
                }
            }
        }

        /// <summary>
        /// The worker loop. Each pass waits while paused, picks or keeps Current under both locks,
        /// restarts the provider subscription when needed, then waits for completion or a timeout.
        /// It exits once IsStarted becomes false.
        /// </summary>
        private void ThreadFunc()
        {
            if (IsStarted)
                SDTLogger.Debug("SubscriptionService is started");

            while (IsStarted)
            {
                // The pause wait uses a 500 ms timeout so IsStarted is re-checked even while
                // paused.
                if (!_pauseAwait.WaitOne(TimeSpan.FromMilliseconds(500)))
                {
                    SDTLogger.Debug("SubscriptionService is paused; Wait 500 milliseconds.");
                    continue;
                }

                // OnStopped sets _pauseAwait, so this check stops the loop from starting a new
                // read after a stop.
                if (!IsStarted) break;

                try
                {
                    // forceToRestart marks a Current that was not completed in the last wait,
                    // whether it timed out or was woken early.
                    bool forceToRestart = false;
                    string firstParam = string.Empty;
                    TimeSpan expectedReadTime = TimeSpan.FromMilliseconds(READ_TIMEOUT);

                    lock (_currentLocker)
                    {
                        lock (_subscriptionQueueLocker)
                        {
                            // When idle, the provider subscription is stopped. The thread then
                            // sleeps 20 ms with both locks held, and continue releases them before
                            // the next pass.
                            if (Current == null)
                            {
                                if (_subscriptionQueue.Count == 0)
                                {
                                    // Called on every idle pass, not only on the first one.
                                    _dataProvider.StopSubscribtion();
                                    SDTLogger.Debug($"SubscriptionService: SubscriptionQueue.Count = {_subscriptionQueue.Count}. Wait 20 milliseconds");
                                    Thread.Sleep(20);
                                    continue;
                                }

                                Current = _subscriptionQueue.Dequeue();
                                SDTLogger.Debug($"Dequeue subscription value: {Current.Accumulator.Count}");

                            }
                            else
                            {
                                // A completed Current is replaced by the next queued request. If
                                // the queue is empty, Current becomes null and the next pass takes
                                // the idle branch.
                                if (Current.SuccessfullyCompleted)
                                {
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
                                    // The same request is subscribed again, for example after a
                                    // read timeout or after Resume or ForceLastRequest woke the
                                    // worker early.
                                    forceToRestart = true;
                                    SDTLogger.Debug("!!!---Force to restart---!!!!");
                                }
                            }

                        }

                        // Covers the case where the completed-and-empty branch reset Current.
                        if (Current == null)
                            continue;

                        // A new subscription is needed when the provider has none, when the
                        // request is one-shot (always issued again), or when the parameter lists
                        // differ. A continuous request with an identical list leaves the running
                        // subscription alone.
                        bool isTypeStartSubscribtion =
                            _dataProvider.SubscriptionParameters == null
                            || Current.OneShot
                            || !Current.RegistersOrFrames.SequenceEqual(_dataProvider.SubscriptionParameters);

                        // A pause or stop between the checks above and this point skips the
                        // restart; the worker then waits and decides again on the next pass.
                        if ((forceToRestart || isTypeStartSubscribtion) && !IsPaused && IsStarted && Current != null)
                        {
                            _dataProvider.StopSubscribtion();
                            _dataProvider.SubscriptionParameters = Current.RegistersOrFrames;
                            _dataProvider.ParameterDataType = Current.DataType;
                            _dataProvider.SubscriptionMode = Current.OneShot ? SubscribtionMode.OneShot : SubscribtionMode.Continuous;
                            firstParam = Current.RegistersOrFrames[0];
                            SDTLogger.Debug("---------- Start new subscription: first item = " + Current.RegistersOrFrames[0] + " -------------------");
                            _dataProvider.StartSubscription(_dataProvider, EventArgs.Empty);
                            // The longer per-request wait applies only when a subscription was
                            // just started; otherwise the default READ_TIMEOUT of 1000 ms stays.
                            expectedReadTime = Current.ExpectedReadTime;
                        }
                    }
                    // The wait is made of 500 ms slices, so it rounds up to a multiple of 500. For
                    // example, an expected time of 1200 ms waits at 0, 500 and 1000 and gives up
                    // when timedelay reaches 1500.
                    var sleepTime = TimeSpan.FromMilliseconds(500);
                    uint timedelay = 0;
                    // block this thread until _currentAwait or timeout
                    while (TimeSpan.FromMilliseconds(timedelay) < expectedReadTime)
                    {
                        if (_currentAwait.WaitOne(sleepTime))
                        {
                            SDTLogger.Debug("Event signaled");
                            break;
                        }
                        timedelay += (uint)500;
                        SDTLogger.Debug($"Subscription service: Still waiting... {timedelay} ms first param {firstParam}");
                    }

                    // A timeout only logs provider state; the next pass finds Current not
                    // completed and forces a restart.
                    if (TimeSpan.FromMilliseconds(timedelay) >= expectedReadTime)
                    {
                        SDTLogger.Debug("Timeout reached, event not signaled");
                        if (_dataProvider is DataAccessor)
                        {
                            var acc = _dataProvider as DataAccessor;
                            SDTLogger.Debug($"DataProvider isActivated = {acc.IsActivated} AccessAllowed = {acc.IsAccessAllowed}");
                        }
                        else if(_dataProvider is SDTBaseTabPage )
                        {
                            SDTLogger.Debug($"DataProvider is SDTBaseTabPage useing Context.Instance.StartSubscribtion for first param {firstParam}");
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any exception in one pass is logged and the loop continues while started.
                    SDTLogger.Debug("SubscriptionService.ThreadFunc Exception:", ex);
                }
            }

            SDTLogger.Debug("SubscriptionService is stopped. Exit from loop.");
        }

        /// <summary>
        /// Drops Current but keeps the queue. Waking the worker makes it dequeue the next request
        /// on its next pass.
        /// </summary>
        internal void BreakReadData()
        {
            SDTLogger.Debug("BreakReadData requested");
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
        /// Starts and resumes the service unconditionally. If a request is in progress, it also
        /// wakes the worker, which restarts that request if it is incomplete or moves on if it is
        /// complete.
        /// </summary>
        public void ForceLastRequest()
        {
            if (!IsStarted)
                Start();

            Resume();
            SDTLogger.Debug($"SubscriptionService ForceLastRequest SubscriptionQueue.Count = {_subscriptionQueue.Count}");

            // With no Current there is nothing to wake; the queue is served on the worker's next
            // pass anyway.
            if (Current == null)
                return;
            SDTLogger.Debug("ForceLastRequest");

            _currentAwait.Set();
        }
    }
}
