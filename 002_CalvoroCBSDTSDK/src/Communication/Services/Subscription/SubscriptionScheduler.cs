/*
 * Runs a background thread that cycles through a priority-ordered list of requests and, depending
 * on each request's priority and generation count, starts a read on the SubscriptionService taken
 * from the service locator. After starting a read, the thread blocks on _requestAwait until
 * _dataReadyCallback converts the values, raises RequestDataReady and sets the event. Stop, pause,
 * dispose, RemoveAllRequests and ForceLastRequest also set it to release the thread, and
 * _pauseAwait holds reads back while paused. Public methods change or query the list under
 * _requestsListLocker, and saving or restoring context snapshots the list together with the
 * controller's context.
 */
using Calvoro.CB.SDT.SDK.Communication.Core;
using Calvoro.CB.SDT.SDK.Communication.Types;
using Calvoro.CB.SDT.SDK.Communication.Xml;
using Calvoro.CB.SDT.SDK.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Calvoro.CB.SDT.SDK.Communication.Services.Subscription
{
    class SubscriptionSchedulerContext<U, D> : IServiceContext
        where U : struct, IConvertible
        where D : struct, IConvertible
    {
        public Type ServiceType => typeof(SubscriptionScheduler<U,D>);

        /// <summary>
        /// ToArray copies only references, so the snapshot and the live list share the same Request
        /// objects and their Generation and Forced state.
        /// </summary>
        public Request<U>[] _requestsListSnapshot { get; set; }

        public IServiceContext _controllerContext { get; set; }
    }

    public class SubscriptionScheduler<U, D> : Service
        where U : struct, IConvertible
        where D : struct, IConvertible
    {
        private SubscriptionService<U, D> _subscriptionController;
        private XmlRegistersList _xmlRegistersList;

        /// <summary>
        /// Guards _requestsList; the worker takes it when it moves to the next node.
        /// </summary>
        private readonly object _requestsListLocker = new object();
        /// <summary>
        /// AddRequest keeps this ordered from highest to lowest priority value; the worker walks it
        /// front to back and starts again at First after the end.
        /// </summary>
        private LinkedList<Request<U>> _requestsList;

        /// <summary>
        /// Auto-reset: one Set releases one wait, and a Set with no waiter stays signalled, so the
        /// next WaitOne returns at once.
        /// </summary>
        private AutoResetEvent _requestAwait;
        /// <summary>
        /// Starts set; a reset while paused makes each read wait at the gate, and Set lets reads go
        /// ahead.
        /// </summary>
        private ManualResetEvent _pauseAwait;

        private Thread _requestQueueThread;

        public event EventHandler<RequestDataReadyArgs<U, D>> RequestDataReady;

        public SubscriptionScheduler()
        {
            // Both type arguments are checked at run time because the constraints do not restrict
            // them to enums.
            if (typeof(U).IsEnum == false)
            {
                throw new ArgumentException($"{nameof(U)} must be an enum");
            }
            if (typeof(D).IsEnum == false)
            {
                throw new ArgumentException($"{nameof(D)} must be an enum");
            }

            _requestsList = new LinkedList<Request<U>>();
            _requestAwait = new AutoResetEvent(false);
            _pauseAwait = new ManualResetEvent(true);
        }
        
        public event Action<SubscriptionScheduler<U, D>, EventArgs> Initialized;

        protected override void OnInitialized(IServiceLocator serviceLocator, IDataProvider dataProvider, XmlRegistersList xmlRegistersList)
        {
            // Every later call on _subscriptionController depends on this lookup.
            _subscriptionController = serviceLocator.GetService<SubscriptionService<U, D>>();
            _xmlRegistersList = xmlRegistersList;
            
            if (Initialized != null)
            {
                Initialized(this, EventArgs.Empty);
            }
        }

        protected override IServiceContext OnGetContext()
        {
            lock (_requestsListLocker)
            {
                return new SubscriptionSchedulerContext<U, D>
                {
                    _requestsListSnapshot = _requestsList.ToArray(),
                    _controllerContext = _subscriptionController.GetContext()
                };
            }
        }

        protected override void OnSetContext(IServiceContext context)
        {
            lock (_requestsListLocker)
            {
                var subscriptionSchedulerContext = (SubscriptionSchedulerContext<U, D>)context;

                _requestsList = new LinkedList<Request<U>>(subscriptionSchedulerContext._requestsListSnapshot);
                _subscriptionController.SetContext(subscriptionSchedulerContext._controllerContext);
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
            // Starts the controller only if it is not already running; every start of this
            // scheduler creates a new worker thread.
            if (_subscriptionController.IsStarted == false)
            {
                _subscriptionController.Start();
            }

            _requestQueueThread = new Thread(_requestThreadLoop);
            _requestQueueThread.Start();
        }

        protected override void OnStopped()
        {
            _subscriptionController.Stop();
            // Both events are set so the worker wakes from either wait and reaches its IsStarted
            // check. Join waits at most one second, and the field is cleared even if the thread is
            // still alive.
            _requestAwait.Set();
            _pauseAwait.Set();

            if (_requestQueueThread.IsAlive)
            {
                _requestQueueThread.Join(1000);
            }
            _requestQueueThread = null;
        }

        protected override void OnPaused()
        {
            _subscriptionController.Pause();
            // After the reset, the next read waits at the gate for up to 35 seconds; setting
            // _requestAwait releases a worker blocked on the read in progress.
            _pauseAwait.Reset();
            _requestAwait.Set();
        }

        protected override void OnResumed()
        {
            // Opens the gate before the controller resumes.
            _pauseAwait.Set();
            _subscriptionController.Resume();
        }

        public override void Dispose()
        {
            base.Dispose();

            // Same release sequence as stopping, after which both wait handles are closed.
            _requestAwait.Set();
            _pauseAwait.Set();


            if (_requestQueueThread != null && _requestQueueThread.IsAlive)
            {
                _requestQueueThread.Join(1000);
            }
            _requestQueueThread = null;

            if (_requestAwait != null)
            {
                _requestAwait.Close();
            }
            if (_pauseAwait != null)
            {
                _pauseAwait.Close();
            }
        }

        public void RemoveAllRequests()
        {
            lock (_requestsListLocker)
            {
                _requestsList.Clear();
            }
            if (_subscriptionController != null)
            {
                _subscriptionController.RemoveAllRequests();
            }
            // Wakes a worker blocked on a read; if none is waiting, the event stays set and the
            // next read's wait returns at once.
            _requestAwait.Set();
        }

        public void RemoveRequest(U type)
        {
            lock (_requestsListLocker)
            {
                // Removes every request of that type, not just the first; ToArray collects the
                // matches before the list is changed.
                var requestDatas = _requestsList.Where(i => i.UpdateType.Equals(type)).ToArray();
                foreach (var item in requestDatas)
                {
                    _requestsList.Remove(item);
                }
            }
        }

        public void AddRequest(Request<U> request)
        {
            if (request == null)
            {
                throw new ArgumentNullException(nameof(request));
            }

            lock (_requestsListLocker)
            {
                // Places the request after all others of equal or higher priority, so equal
                // priorities keep insertion order. With priorities [3, 2, 2, 1], a new 2 fails
                // both tests and the loop puts it before the 1; a new 1 goes last, a new 4 goes
                // first, and an empty list takes it first. The loop always finds a node, because
                // reaching it means the last node has a lower priority.
                if (_requestsList.First == null || request.Priority > _requestsList.First.Value.Priority)
                {
                    _requestsList.AddFirst(request);
                }
                else if (request.Priority <= _requestsList.Last.Value.Priority)
                {
                    _requestsList.AddLast(request);
                }
                else
                {
                    for (var current = _requestsList.First; current != null; current = current.Next)
                    {
                        if (request.Priority > current.Value.Priority)
                        {
                            _requestsList.AddBefore(current, request);
                            break;
                        }
                    }
                }
            }
        }

        public void AddRequest(IEnumerable<Request<U>> requests)
        {
            // Each request is added with its own lock; a null element throws after the earlier
            // ones are already queued.
            foreach (var requestData in requests)
            {
                AddRequest(requestData);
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

        public void ForceRequest(U type)
        {
            lock (_requestsListLocker)
            {
                var requests = _requestsList.Where(i => i.UpdateType.Equals(type)).ToArray();
                // Forced changes behaviour only for EveryFifth and EveryTwenties requests, which
                // then run on their next visit even when not yet due.
                foreach (var request in requests)
                {
                    request.Forced = true;
                }
            }
        }

        /// <summary>
        /// Request queue thread loop.
        /// </summary>
        private void _requestThreadLoop()
        {
            // The cursor is kept across passes; when it runs off the end or the list is empty, the
            // next pass starts again at First.
            LinkedListNode<Request<U>> currentRequest = null;

            while (IsStarted)
            {
                
                if (currentRequest == null)
                {
                    currentRequest = _requestsList.First;
                }

                if (currentRequest == null)
                {
                    SDTLogger.Debug($"SubscriptionScheduler: current is null. Wait 500 milliseconds.");
                    // With no requests, the loop polls every 500 ms instead of waiting on an
                    // event.
                    Thread.Sleep(TimeSpan.FromMilliseconds(500));
                    continue;
                }

                SDTLogger.Debug($"SubscriptionSchaduler: {currentRequest.Value.UpdateType}");

                switch (currentRequest.Value.Priority)
                {
                    case RequestPriority.Single:
                        SDTLogger.Debug($"Priority:Single UpdateType:{currentRequest.Value.UpdateType}");
                        // A Single request runs once. The cursor moves on before every request of
                        // that type is removed, and continue skips the shared advance below.
                        _performRequest(currentRequest.Value);
                        {
                            var type = currentRequest.Value.UpdateType;
                            currentRequest = currentRequest.Next;
                            RemoveRequest(type);
                        }
                        continue;

                    case RequestPriority.EachTime:
                        SDTLogger.Debug($"Priority:EachTime UpdateType:{currentRequest.Value.UpdateType}");
                        _performRequest(currentRequest.Value);
                        // EachTime requests run on every visit; Generation plays no part for them.
                        currentRequest.Value.Generation = 0;
                        break;

                    case RequestPriority.EveryFifth:
                        // Starting from Generation 0: visit 1 runs as initialization and leaves 1,
                        // visits 2 to 4 only increment, and visit 5 sees 4, runs, resets and
                        // increments to 1. Later runs fall on visits 9, 13 and so on, and forced
                        // runs in between leave the count alone.
                        if (currentRequest.Value.Generation >= 4)
                        {
                            SDTLogger.Debug($"Priority:EveryFifth UpdateType:{currentRequest.Value.UpdateType} Generation");
                            _performRequest(currentRequest.Value);
                            currentRequest.Value.Generation = 0;
                        }
                        else
                        {
                            if (currentRequest.Value.IsInitializid == false || currentRequest.Value.Forced)
                            {
                                SDTLogger.Debug($"Priority:EveryFifth UpdateType:{currentRequest.Value.UpdateType} {(currentRequest.Value.Forced ? "Forced" : "Initialization")}");
                                _performRequest(currentRequest.Value);
                                currentRequest.Value.MarkAsInitialized();
                                currentRequest.Value.Forced = false;
                            }
                        }
                        currentRequest.Value.Generation++;
                        break;

                    case RequestPriority.EveryTwenties:
                        // Same scheme with threshold 19: after the initial run on visit 1, runs
                        // come on visits 20, 39, 58 and so on.
                        if (currentRequest.Value.Generation >= 19) // -> 20
                        {
                            SDTLogger.Debug($"Priority:EveryTwenties UpdateType:{currentRequest.Value.UpdateType} Generation");
                            _performRequest(currentRequest.Value);
                            currentRequest.Value.Generation = 0;
                        }
                        else
                        {
                            if (currentRequest.Value.IsInitializid == false || currentRequest.Value.Forced)
                            {
                                SDTLogger.Debug($"Priority:EveryTwenties UpdateType:{currentRequest.Value.UpdateType} {(currentRequest.Value.Forced ? "Forced" : "Initialization")}");
                                _performRequest(currentRequest.Value);
                                currentRequest.Value.MarkAsInitialized();
                                currentRequest.Value.Forced = false;
                            }
                        }
                        currentRequest.Value.Generation++;
                        break;

                    default:
                        // Nothing in the loop catches this, so an unknown priority ends the worker
                        // thread.
                        throw new Exception("Unsupported registers request priority");
                }

                // If the current node was removed meanwhile, its Next is null, and the walk
                // restarts at First.
                lock (_requestsListLocker)
                {
                    currentRequest = currentRequest.Next;
                    SDTLogger.Debug($"SubscriptionScheduler: currentRequest next: {currentRequest?.Value.UpdateType}");
                }
            }

            SDTLogger.Debug($"SubscriptionScheduler stopped. Exit from loop.");
        }

        private void _performRequest(Request<U> request)
        {
            try
            {
                // If the gate is still closed after 35 seconds, the method returns without
                // reading, but the loop still updates the request's Generation and flags.
                if (_pauseAwait.WaitOne(TimeSpan.FromSeconds(35)) == false)
                {

                    return;
                }

                // The names' protocol chooses between frame reads and register reads; register
                // reads use Continuous mode with the request's priority.
                switch (_getProtocol(request.RegisterOrFrameNames, request.UpdateType))
                {
                    case RegisterProtocol.Openbus:
                        _subscriptionController.RequestFramesAsync(request.UpdateType, request.RegisterOrFrameNames, _dataReadyCallback);
                        break;

                    case RegisterProtocol.ExtendedOpenbus:
                        _subscriptionController.RequestRegistersAsync(request.UpdateType, request.RegisterOrFrameNames, request.Priority, SDTSubscriptionMode.Continuous, _dataReadyCallback);
                        break;
                }
            }
            catch (Exception ex)
            {
                // This also catches the exceptions _getProtocol throws for empty or mixed name
                // lists, so such a request is logged and skipped on each visit.
                SDTLogger.Debug("SubscriptionScheduler.PerformRequest Exception:", ex);
                // A request that fails every time does not spin the worker.
                _requestAwait.WaitOne(TimeSpan.FromMilliseconds(500));
                return;
            }

            // Runs only after the read was started, so the thread waits for its signal.
            _requestAwait.WaitOne();
        }

        /// <summary>
        /// Under the list lock, cancels the controller's reads, wakes the worker, starts and
        /// resumes this scheduler, then has the controller force its last request; the request list
        /// is left as it is.
        /// </summary>
        public void ForceLastRequest()
        {
            SDTLogger.Debug($"PJ2SubscriptionSchaduler ForceLastRequest RequestsList.Count = {_requestsList.Count}");
            lock (_requestsListLocker)
            {
                CancelRequest();
                _requestAwait.Set();
                if (IsStarted == false)
                {
                    Start();
                }
                Resume();
                _subscriptionController.ForceLastRequest();
            }
        }

        /// <summary>
        /// Affects only the controller's current read and its queue; this scheduler's list is
        /// untouched, so periodic requests are issued again on later visits.
        /// </summary>
        public void CancelRequest()
        {
            _subscriptionController.BreakReadData();
            _subscriptionController.RemoveAllRequests();
        }

        private RegisterProtocol _getProtocol(string[] registerOrFrameNames, U updateType)
        {
            if (registerOrFrameNames == null || registerOrFrameNames.Length == 0)
            {
                throw new Exception(string.Format("SubscriptionScheduler Request {0}: Empty Registers list", updateType));
            }

            // The first name fixes the protocol, and any other name mapped to a different one
            // throws; _performRequest logs that exception.
            RegisterProtocol protocol = _xmlRegistersList.RegistersList[registerOrFrameNames[0]];

            for (int i = 1; i < registerOrFrameNames.Length; i++)
            {
                if (protocol != _xmlRegistersList.RegistersList[registerOrFrameNames[i]])
                {
                    throw new Exception($"SubscriptionScheduler Request {updateType}: Registers list has to contain items of one type (Openbus™ or Extended Openbus™)");
                }
            }

            return protocol;
        }

        private void _dataReadyCallback(U type, Dictionary<string, object> values)
        {
            try
            {
                if (RequestDataReady != null)
                {
                    // DataConverter turns the values for this update type into event args typed by
                    // D; an exception from conversion or from a handler is logged and not
                    // rethrown.
                    RequestDataReady(this, DataConverter.Convert<U, D>(type, values));
                }
            }
            catch (Exception ex)
            {
                SDTLogger.Debug("SubscriptionScheduler.DataReadyCallback Exception:", ex);
            }

            // Always reached, so the worker blocked after starting the read resumes even when a
            // handler throws.
            _requestAwait.Set();
        }
    }
}
