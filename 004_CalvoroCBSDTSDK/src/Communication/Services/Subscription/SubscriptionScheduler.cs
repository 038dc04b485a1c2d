/*
 * Runs a worker thread that walks a priority-ordered linked list of Request<U> over and over,
 * issuing each due request through the SubscriptionService<U, D> taken from the service locator.
 * Results come back through _dataReadyCallback, which raises RequestDataReady with the values
 * converted to D and then releases the worker. Because the worker blocks on _requestAwait after
 * each dispatch, only one request is awaited at a time. _pauseAwait holds the worker while the
 * scheduler is paused. Single requests are removed after one successful run, EachTime requests run
 * on every pass, and EveryFifth and EveryTwenties requests run on a Generation count, when first
 * seen and when forced. OnInitialized must run before start, since it supplies the controller and
 * the registers list.
 */
using Calvoro.CB.SDT.SDK.Communication.Core;
using Calvoro.CB.SDT.SDK.Logging;
using Calvoro.CB.SDT.SDK.Communication.Types;
using Calvoro.CB.SDT.SDK.Communication.Xml;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Calvoro.CB.SDT.SDK.Communication.Services.Subscription
{
    /// <summary>
    /// Snapshot of the scheduler: its request list and the controller's own context.
    /// </summary>
    internal class SubscriptionSchedulerContext<U, D> : IServiceContext
        where U : struct, IConvertible
        where D : struct, IConvertible
    {
        public Type ServiceType => typeof(SubscriptionScheduler<U, D>);

        public Request<U>[] _requestsListSnapshot { get; set; }
        public IServiceContext _controllerContext { get; set; }
    }

    /// <summary>
    /// Scheduler for periodical requests to Device by Priority
    /// </summary>
    public class SubscriptionScheduler<U, D>
        : Service
            where U : struct, IConvertible
            where D : struct, IConvertible
    {
        private SubscriptionService<U, D> _subscriptionController;
        private XmlRegistersList _xmlRegistersList;
        /// <summary>
        /// Ordered highest priority first; requests of equal priority stay in the order they were
        /// added.
        /// </summary>
        private LinkedList<Request<U>> _requestsList;
        /// <summary>
        /// Auto-reset, so each Set releases one wait; it is set by the data callback and by stop,
        /// pause, dispose, RemoveAllRequests and ForceLastRequest.
        /// </summary>
        private AutoResetEvent _requestAwait;
        /// <summary>
        /// Signaled means running; it starts signaled and is reset only while paused.
        /// </summary>
        private ManualResetEvent _pauseAwait;
        private Thread _requestQueueThread;
        /// <summary>
        /// Written by the worker in _performRequest and read straight after, in the Single case.
        /// </summary>
        private bool _requestSkipped;

        public event EventHandler<RequestDataReadyArgs<U, D>> RequestDataReady;

        private readonly object _requestsListLocker = new object();

        public SubscriptionScheduler()
            : base()
        {
            if (!typeof(U).IsEnum)
                throw new ArgumentException("U must be an enum");
            if (!typeof(D).IsEnum)
                throw new ArgumentException("D must be an enum");

            _requestsList = new LinkedList<Request<U>>();
            _requestAwait = new AutoResetEvent(false);
            _pauseAwait = new ManualResetEvent(true);
        }

        public event Action<SubscriptionScheduler<U, D>, EventArgs> Initialized;

        protected override void OnInitialized(IServiceLocator serviceLocator, IDataProvider dataProvider, XmlRegistersList xmlRegistersList)
        {
            // The controller comes from the locator rather than being created here, so every later
            // controller call depends on this step.
            _subscriptionController = serviceLocator.GetService<SubscriptionService<U, D>>();
            _xmlRegistersList = xmlRegistersList;

            Initialized?.Invoke(this, EventArgs.Empty);
        }

        protected override IServiceContext OnGetContext()
        {
            lock (_requestsListLocker)
            {
                // The array copies only references, so the Request objects, with their Generation
                // and Forced values, are shared with the live list.
                return new SubscriptionSchedulerContext<U, D>()
                {
                    _requestsListSnapshot = _requestsList.ToArray(),
                    _controllerContext = _subscriptionController.GetContext(),
                };
            }
        }

        protected override void OnSetContext(IServiceContext context)
        {
            lock (_requestsListLocker)
            {
                var typedContext = (SubscriptionSchedulerContext<U, D>)context;

                // Builds a new list. A node the worker already holds still belongs to the old
                // list, so the worker reaches the new list once it walks past the old one's end.
                _requestsList = new LinkedList<Request<U>>(typedContext._requestsListSnapshot);
                _subscriptionController.SetContext(typedContext._controllerContext);
            }
        }

        protected override void OnSetNullContext()
        {
            lock (_requestsListLocker)
            {
                _requestsList.Clear();
                _subscriptionController.SetContext(null);
            }
        }

        protected override void OnStarted()
        {
            if (!_subscriptionController.IsStarted)
            {
                _subscriptionController.Start();
            }

            #region Start RequestThread
            // A new thread is made on each start; its loop exits once IsStarted is false.
            _requestQueueThread = new Thread(_requestThreadLoop);
            _requestQueueThread.Start();
            #endregion
        }

        protected override void OnStopped()
        {
            _subscriptionController.Stop();
            // Both events are set so that a worker blocked in either wait can return and re-check
            // IsStarted.
            _requestAwait.Set();       // Break current thread wait if exist
            _pauseAwait.Set();         // Break current thread pause loop if exist

            // Wait till processEngineStateLoop will be stopped
            if (_requestQueueThread.IsAlive)
            {
                // Waits at most one second; the reference is dropped even if the thread is still
                // running.
                _requestQueueThread.Join(1000);
            }
            _requestQueueThread = null;
        }

        protected override void OnPaused()
        {
            _subscriptionController.Pause();
            // The gate is reset before the worker is woken, so its next _performRequest blocks on
            // the gate for up to 35 s and then skips.
            _pauseAwait.Reset();
            _requestAwait.Set();      // Break current Request Queue Thread wait if exist
        }

        protected override void OnResumed()
        {
            // The gate opens before the controller resumes, so the worker can dispatch again.
            _pauseAwait.Set();
            _subscriptionController.Resume();
        }

        public override void Dispose()
        {
            base.Dispose();

            // Releases both waits so the worker can leave before the handles are closed below.
            _requestAwait.Set();
            _pauseAwait.Set();
            // Wait till processEngineStateLoop will be stopped
            if (_requestQueueThread != null && _requestQueueThread.IsAlive)
                _requestQueueThread.Join(1000);
            _requestQueueThread = null;

            if (_requestAwait != null)
                _requestAwait.Close();
            if (_pauseAwait != null)
                _pauseAwait.Close();
        }

        /// <summary>
        /// Clears this list and the controller's queue, then wakes the worker. A removed node's
        /// Next is null, so the worker then restarts from First.
        /// </summary>
        public void RemoveAllRequests()
        {
            lock (_requestsListLocker)
            {
                _requestsList.Clear();
            }
            if (_subscriptionController != null)
                _subscriptionController.RemoveAllRequests();

            _requestAwait.Set();
        }
        /// <summary>
        /// Removes every request of the type; unlike RemoveAllRequests, it does not wake the
        /// worker.
        /// </summary>
        public void RemoveRequest(U type)
        {
            lock (_requestsListLocker)
            {
                var list = _requestsList.Where(i => i.UpdateType.Equals(type)).ToArray();

                foreach (var i in list)
                    _requestsList.Remove(i);
            }
        }
        /// <summary>
        /// Keeps the list sorted by comparing the enum's underlying values. Example: with
        /// priorities 3, 2, 2, 1, adding a 2 walks past 3, 2 and 2, and lands before the 1.
        /// </summary>
        public void AddRequest(Request<U> request)
        {
            if (request == null)
                throw new ArgumentNullException("request");

            lock (_requestsListLocker)
            {
                var node = _requestsList.First;
                // An empty list, or a priority above the head, puts the request first.
                if (node == null || request.Priority > node.Value.Priority)
                {
                    _requestsList.AddFirst(request);
                }
                else if (request.Priority <= _requestsList.Last.Value.Priority)
                {
                    // At or below the tail's priority, the request goes last, after any equal
                    // ones.
                    _requestsList.AddLast(request);
                }
                else
                {
                    // This loop always finds a node here, because the request's priority is above
                    // the tail's.
                    while (node != null)
                    {
                        if (request.Priority > node.Value.Priority)
                        {
                            _requestsList.AddBefore(node, request);
                            break;
                        }
                        node = node.Next;
                    }
                }
            }
        }
        /// <summary>
        /// Each request is added under its own lock, so another thread may see only part of the
        /// batch.
        /// </summary>
        public void AddRequest(IEnumerable<Request<U>> requests)
        {
            foreach (var i in requests)
            {
                AddRequest(i);
            }
        }
        public bool ContainsRequest(U type)
        {
            lock (_requestsListLocker)
            {
                return _requestsList.Any(i => i.UpdateType.Equals(type));
            }
        }
        public Request<U>[] GetRequestData(U type)
        {
            lock (_requestsListLocker)
            {
                return _requestsList.Where(i => i.UpdateType.Equals(type)).ToArray();
            }
        }

        /// <summary>
        /// Force a request to be made in the next or current cycle, by type that was provide.
        /// </summary>
        public void ForceRequest(U type)
        {
            // Forced only matters to EveryFifth and EveryTwenties requests, and it is cleared
            // after the forced run.
            lock (_requestsListLocker)
            {
                var requests = _requestsList.Where(i => i.UpdateType.Equals(type)).ToArray();

                foreach (var i in requests)
                    i.Forced = true;
            }
        }

        /// <summary>
        /// Worker body: it takes the node to run, applies its priority rule, and moves on to the
        /// next node, starting again from First after the last.
        /// </summary>
        private void _requestThreadLoop()
        {
            LinkedListNode<Request<U>> currentRequest = null;
            while (IsStarted)
            {
                if (currentRequest == null)
                {
                    currentRequest = _requestsList.First;
                }

                if (currentRequest == null)
                {
                    SDTLogger.Debug("SubscriptionScheduler: current is null. Wait 500 milliseconds.");
                    // Polls every 500 ms while the list is empty.
                    Thread.Sleep(TimeSpan.FromMilliseconds(500));
                    continue;
                }

                SDTLogger.Debug($"SubscriptionSchaduler: {currentRequest.Value.UpdateType}");
                
                //проверка приоритета запроса
                switch (currentRequest.Value.Priority)
                {
                    // Один раз заходим сюда(1), делаем запрос, Delete(1)
                    case RequestPriority.Single:
                        SDTLogger.Debug($"Priority:Single UpdateType:{currentRequest.Value.UpdateType}");
                        _performRequest(currentRequest.Value);
                        // When the 35 s pause wait timed out, the same node is tried again on the
                        // next pass.
                        if (_requestSkipped)
                            continue;

                        var typ = currentRequest.Value.UpdateType;
                        // Moves ahead before the removal, because a removed node's Next is null.
                        // The continue skips the shared advance below.
                        currentRequest = currentRequest.Next;
                        RemoveRequest(typ);

                        continue;
                    case RequestPriority.EachTime:
                        {
                            SDTLogger.Debug($"Priority:EachTime UpdateType:{currentRequest.Value.UpdateType}");
                                // Сюда заходим каждый раз 0
                            _performRequest(currentRequest.Value);
                            // EachTime requests do not use Generation, so it is simply kept at 0.
                            currentRequest.Value.Generation = 0; // 0
                            break;
                        }
                    case RequestPriority.EveryFifth:
                        {
                            // Trace for a new request: on pass 1, Generation 0 and uninitialized
                            // make a request and Generation becomes 1; passes 2 to 4 only count;
                            // on pass 5, Generation 4 makes a request. Requests then fall on
                            // passes 1, 5, 9, 13, and so on.
                            if ((currentRequest.Value.Generation >= 4))
                            {
                                // Если заходим с 4, делаем запрос 
                                SDTLogger.Debug($"Priority:EveryFifth UpdateType:{currentRequest.Value.UpdateType} Generation");
                                _performRequest(currentRequest.Value);
                                currentRequest.Value.Generation = 0;
                            }
                            else if (!currentRequest.Value.IsInitializid || currentRequest.Value.Forced)
                            {// Первый запрос 0, forced, 0
                                SDTLogger.Debug($"Priority:EveryFifth UpdateType:{currentRequest.Value.UpdateType} {(currentRequest.Value.Forced ? "Forced" : "Initialization")}");
                                _performRequest(currentRequest.Value);
                                currentRequest.Value.MarkAsInitialized();
                                currentRequest.Value.Forced = false;
                            }
                            currentRequest.Value.Generation++;  // +1

                            break;
                        }
                    case RequestPriority.EveryTwenties:
                        {
                            //if iteration step is big, just request
                            if ((currentRequest.Value.Generation >= 19))
                            {
                                SDTLogger.Debug($"Priority:EveryTwenties UpdateType:{currentRequest.Value.UpdateType} Generation");
                                _performRequest(currentRequest.Value);
                                currentRequest.Value.Generation = 0;    //0
                            }
                            else if (!currentRequest.Value.IsInitializid || currentRequest.Value.Forced)
                            {
                                SDTLogger.Debug($"Priority:EveryTwenties UpdateType:{currentRequest.Value.UpdateType} {(currentRequest.Value.Forced ? "Forced" : "Initialization")}");
                                _performRequest(currentRequest.Value);
                                currentRequest.Value.MarkAsInitialized();
                                currentRequest.Value.Forced = false;
                            }
                            currentRequest.Value.Generation++;

                            break;
                        }
                    default:
                        {
                            // This exception is not caught anywhere in the loop.
                            throw new Exception("Unsupported registers request priority");
                        }
                }

                lock (_requestsListLocker)
                {
                    //change value for next iteration step
                    currentRequest = currentRequest.Next; // инкремент


                    SDTLogger.Debug($"SubscriptionScheduler: currentRequest next: {currentRequest?.Value.UpdateType}");
                }

            }
            SDTLogger.Debug("SubscriptionScheduler stopped. Exit from loop.");
        }


        /// <summary>
        /// Dispatches one request and blocks until it finishes. The request is skipped if the pause
        /// gate stays closed for 35 s. Otherwise it is sent by protocol, and the wait on
        /// _requestAwait has no timeout.
        /// </summary>
        private void _performRequest(Request<U> request)
        {
            try
            {
                _requestSkipped = false;
                if (!_pauseAwait.WaitOne(TimeSpan.FromSeconds(35)))
                {
                    _requestSkipped = true;
                    return;
                }

                switch (_getProtocol(request.RegisterOrFrameNames, request.UpdateType))
                {
                    case RegisterProtocol.ExtendedOpenbus:
                        {
                            // Registers are requested in Continuous mode with the request's
                            // priority; frames are requested with neither.
                            _subscriptionController.RequestRegistersAsync(request.UpdateType, request.RegisterOrFrameNames, request.Priority, SDTSubscriptionMode.Continuous, _dataReadyCallback);
                            break;
                        }
                    case RegisterProtocol.Openbus:
                        {
                            _subscriptionController.RequestFramesAsync(request.UpdateType, request.RegisterOrFrameNames, _dataReadyCallback);
                            break;
                        }
                }

            }
            catch (Exception eexx)
            {
                SDTLogger.Debug("SubscriptionScheduler.PerformRequest Exception:", eexx);
                // A request that fails every time does not spin the worker.
                _requestAwait.WaitOne(TimeSpan.FromMilliseconds(500));
                return;
            }

            // Released by _dataReadyCallback, or by stop, pause, dispose, RemoveAllRequests or
            // ForceLastRequest.
            _requestAwait.WaitOne();
        }

        public void ForceLastRequest()
        {
            // The count is read before the lock is taken.
            SDTLogger.Debug($"PJ2SubscriptionSchaduler ForceLastRequest RequestsList.Count = {_requestsList.Count}");
            lock (_requestsListLocker)
            {
                // Clears the controller's pending work and wakes the worker, makes sure the
                // scheduler is started and running, and only then asks the controller to repeat
                // its last request.
                CancelRequest();
                _requestAwait.Set();
                if (!IsStarted)
                    Start();

                Resume();

                _subscriptionController.ForceLastRequest();
            }
        }
        public void CancelRequest()
        {
            //cancel continios openCycle
            _subscriptionController.BreakReadData();

            //Remove request
            _subscriptionController.RemoveAllRequests();

        }

        /// <summary>
        /// Every name must map to the same protocol; an empty list, or one that mixes protocols,
        /// throws.
        /// </summary>
        private RegisterProtocol _getProtocol(string[] registerOrFrameNames, U updateType)
        {
            if (registerOrFrameNames == null || registerOrFrameNames.Length == 0)
                throw new Exception($"SubscriptionScheduler Request {updateType}: Empty Registers list");

            var protocol = _xmlRegistersList.RegistersList[registerOrFrameNames[0]];
            for (int i = 1; i < registerOrFrameNames.Length; i++)
                if (protocol != _xmlRegistersList.RegistersList[registerOrFrameNames[i]])
                    throw new Exception($"SubscriptionScheduler Request {updateType}: Registers list has to contain items of one type (Openbus™ or Extended Openbus™)");

            return protocol;
        }

        private void _dataReadyCallback(U type, Dictionary<string, object> values)
        {
            try
            {
                // Errors raised by the conversion or by a handler are logged and swallowed.
                if (RequestDataReady != null)
                    RequestDataReady(this, DataConverter.Convert<U, D>(type, values));
            }
            catch (Exception ex)
            {
                SDTLogger.Debug("SubscriptionScheduler.DataReadyCallback Exception:", ex);
            }
            // Set in every case, so the worker always moves on after data arrives.
            _requestAwait.Set();
        }
    }
}
