/*
 * Runs a background loop that repeatedly walks a priority-ordered list of PJ2 requests, performs
 * each one through the subscription service, and raises RequestDataReady with the converted
 * values. Callers add, remove or force requests under a shared lock, but only the loop thread
 * performs them. The AutoResetEvent _requestAwait carries the "response arrived" signal from the
 * data callbacks back to the loop, and _pauseAwait holds request work while paused. On Openbus,
 * command requests read each parameter by writing a read command through the write service and
 * then fetching the ShortCommandResponse registers; otherwise they go out as UDS frame lists.
 * SendCommand hands a one-off command to the loop thread and blocks until the loop posts its
 * result.
 */
using Calvoro.CB.SDT.SDK.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;

namespace Calvoro.CB.SDT.SDK.Communication.Services.Subscription
{
    /// <summary>
    /// U and D must be enum types; U is the update type of each request and must also contain
    /// ShortCommandResponse, and D is passed to the data converter when results are raised.
    /// </summary>
    public class PJ2SubscriptionScheduler<U, D> : Core.Service
        where U : struct, IConvertible
        where D : struct, IConvertible
    {
        /// <summary>
        /// Performs the actual reads; it is resolved in OnInitialized, so most methods need
        /// initialization to have run first.
        /// </summary>
        private SubscriptionService<U, D> _subscriptionController;
        private Xml.XmlRegistersList _xmlRegistersList;
        /// <summary>
        /// Kept sorted by descending Priority (see AddRequest) and walked by the loop thread;
        /// guarded by _requestsListLocker.
        /// </summary>
        private LinkedList<PJ2Request<U>> _requestsList;
        private object _requestsListLocker = new object();
        /// <summary>
        /// Set by OnSetContext when the list object is replaced; read and cleared by the loop under
        /// the list lock.
        /// </summary>
        private bool _requestsListIsChanged = false;
        /// <summary>
        /// Auto-reset signal that a requested response has arrived; it is also set on stop, pause
        /// and request removal to wake a waiting loop.
        /// </summary>
        private AutoResetEvent _requestAwait;
        /// <summary>
        /// Signalled while running and reset while paused; request work waits on it.
        /// </summary>
        private ManualResetEvent _pauseAwait;
        private Thread _requestQueueThread;
        /// <summary>
        /// Number of tries _sendCommand makes before giving up with SetFailed.
        /// </summary>
        private const int READ_REGISTER_ATTEMPTS = 3;
        /// <summary>
        /// Base of the read command; ReadData adds the unit number to it.
        /// </summary>
        private const ushort CONTROL_BOX_READ_COMMAND = 0x500;
        private Services.CO.Commands.COWriteService _writeService;
        /// <summary>
        /// Field initializers run before the constructor body, so U must define a member named
        /// ShortCommandResponse or Enum.Parse throws during construction.
        /// </summary>
        private readonly U _commandResponseType = (U)Enum.Parse(typeof(U), "ShortCommandResponse");
        private readonly object _commandResponseLocker = new object();
        /// <summary>
        /// Milliseconds ReadDataExtOpenbus waits on _requestAwait between checks of the response
        /// state.
        /// </summary>
        private const int RESPONSE_WAIT_TIMEOUT = 500;
        /// <summary>
        /// Last decoded command response, written by the response callback and read by
        /// ReadDataExtOpenbus, always under _commandResponseLocker.
        /// </summary>
        private ResponseState _commandResponse_status;
        private uint _commandResponse_register;
        private uint _commandResponse_value;
        /// <summary>
        /// Parameter table set by InitPj2Params; it maps names to IDs for command requests and IDs
        /// back to names for UDS replies.
        /// </summary>
        private List<Services.PJ2.Data.PJ2IdsDescription> _pj2Ids;

        /// <summary>
        /// Raised from _dataReadyCallback with the values converted by DataConverter.
        /// </summary>
        public event EventHandler<Types.RequestDataReadyArgs<U, D>> RequestDataReady;
        /// <summary>
        /// Raised by the loop thread before each request is performed.
        /// </summary>
        public event EventHandler<CustomEventArgs<string>> RequestSent;

        /// <summary>
        /// Register names bound to ShortCommandResponse; indices 0, 1 and 2 are read as status,
        /// register number and value.
        /// </summary>
        private readonly string[] _commandResponseRegisters;
        /// <summary>
        /// Set by the bulk AddRequest so the loop restarts from the list head.
        /// </summary>
        private bool _restartRead;
        /// <summary>
        /// Single slot for a command handed from SendCommand to the loop thread; null when none is
        /// pending.
        /// </summary>
        private Command? _forceCommand;
        /// <summary>
        /// Manual-reset event the loop sets once _forceCommandResponse holds the result.
        /// </summary>
        private ManualResetEvent _forceCmdResetEvent;
        private Services.CO.Commands.SendCommandResponse _forceCommandResponse;
        /// <summary>
        /// Serializes SendCommand callers, since there is only one command slot and one reset
        /// event.
        /// </summary>
        private readonly object _sendCommandLocker = new object();

        /// <summary>
        /// Two-bit status taken from bits 14 and 15 of the command response status register; for
        /// example 0x8000 &gt;&gt; 14 gives 2, REQUEST_REJECTED.
        /// </summary>
        private enum ResponseState
        {
            IN_PROGRESS = 0,
            DONE_OR_DATA_READY = 0b1,
            REQUEST_REJECTED = 0b10,
            UNSUPPORTED_COMMAND = 0b11

        };

        public PJ2SubscriptionScheduler()
        {
            if (!typeof(U).IsEnum)
            {
                throw new ArgumentException("U must be an enum");
            }
            else if (!typeof(D).IsEnum)
            {
                throw new ArgumentException("D must be an enum");
            }
            // The pause event starts signalled, so request work runs unpaused until OnPaused
            // resets it.
            _requestsList = new LinkedList<PJ2Request<U>>();
            _requestAwait = new AutoResetEvent(false);
            _pauseAwait = new ManualResetEvent(true);
            _forceCmdResetEvent = new ManualResetEvent(false);
            // The binding is looked up once here and reused for every command response read.
            _commandResponseRegisters = Types.BindingsRegistry<U>.GetInstance().GetBinding(_commandResponseType);
        }
        /// <summary>
        /// Must be called before any command request runs, since name and ID lookups go through
        /// this list; the list is kept by reference.
        /// </summary>
        public void InitPj2Params(List<Services.PJ2.Data.PJ2IdsDescription> ids)
        {
            _pj2Ids = ids;
        }

        public event Action<PJ2SubscriptionScheduler<U, D>, EventArgs> Initialized;

        /// <summary>
        /// Services are resolved here, so start, pause and request methods depend on this having
        /// run; Initialized is raised last.
        /// </summary>
        protected override void OnInitialized(Core.IServiceLocator serviceLocator, Core.IDataProvider dataProvider, Xml.XmlRegistersList xmlRegistersList)
        {
            _xmlRegistersList = xmlRegistersList;
            _subscriptionController = serviceLocator.GetService<SubscriptionService<U, D>>();
            _writeService = serviceLocator.GetService<Services.CO.Commands.COWriteService>();
            if (Initialized != null)
                Initialized(this, EventArgs.Empty);
        }

        /// <summary>
        /// The snapshot is taken under the list lock so a concurrent AddRequest or RemoveRequest
        /// cannot change the list during the copy.
        /// </summary>
        protected override Core.IServiceContext OnGetContext()
        {
            lock (_requestsListLocker)
            {
                return new PJ2SubscriptionSchedulerContext<U, D>
                {
                    _requestsListSnapshot = _requestsList.ToArray(),
                    _controllerContext = _subscriptionController.GetContext()
                };
            }
        }

        protected override void OnSetContext(Core.IServiceContext context)
        {
            lock (_requestsListLocker)
            {
                var locContext = (PJ2SubscriptionSchedulerContext<U, D>)context;
                // The flag tells the loop that a node it holds may belong to the replaced list, so
                // a finishing Single request is not removed by type from the new list; the loop
                // clears it after its next pass.
                _requestsListIsChanged = true;
                _requestsList = new LinkedList<PJ2Request<U>>(
                    locContext._requestsListSnapshot);
                _subscriptionController.SetContext(
                    locContext._controllerContext);
            }
        }

        /// <summary>
        /// Unlike OnSetContext, this clears the list in place and leaves _requestsListIsChanged
        /// alone.
        /// </summary>
        protected override void OnSetNullContext()
        {
            lock (_requestsListLocker)
            {
                _requestsList.Clear();
                _subscriptionController.SetContext(null);
            }
        }

        /// <summary>
        /// Dependent services are started first so they are running when the loop sends its first
        /// request.
        /// </summary>
        protected override void OnStarted()
        {
            if (!_subscriptionController.IsStarted)
                _subscriptionController.Start();
            if (!_writeService.IsStarted)
                _writeService.Start();
            SDTLogger.Debug("PJ2SubscriptionSchaduler started");
            // A fresh thread is created on every start; the loop runs until IsStarted turns false.
            _requestQueueThread = new Thread(_requestThreadLoop);
            _requestQueueThread.Start();
        }

        protected override void OnStopped()
        {
            _subscriptionController.Stop();
            _writeService.Stop();
            // Setting both events wakes the loop from a wait on a response or on pause so it can
            // re-check IsStarted and leave; the join gives it at most one second.
            _requestAwait.Set();
            _pauseAwait.Set();
            _requestAwait.Set();
            if (_requestQueueThread.IsAlive)
                _requestQueueThread.Join(1000);
            _requestQueueThread = null;
            SDTLogger.Debug("PJ2SubscriptionSchaduler stopped");
        }

        protected override void OnPaused()
        {
            _subscriptionController.Pause();
            _writeService.Pause();
            // Resetting the pause event makes _performRequest and ReadDataExtOpenbus block on it,
            // and setting _requestAwait cuts short any wait for a pending response.
            _pauseAwait.Reset();
            _requestAwait.Set();
        }

        protected override void OnResumed()
        {
            var orThreadIsAlive = _requestQueueThread.IsAlive;
            // Setting the pause event releases those waits; the loop itself only sleeps in 500 ms
            // steps while IsPaused is true.
            _pauseAwait.Set();
            _subscriptionController.Resume();
            _writeService.Resume();
        }

        public override void Dispose()
        {
            try
            {
                base.Dispose();
                if (_subscriptionController != null)
                    _subscriptionController.Dispose();
                if (_writeService != null)
                    _writeService.Dispose();
                if (_requestAwait != null)
                {
                    // Set can throw ObjectDisposedException if the handles were already closed,
                    // for example on a second Dispose; that is ignored so the rest of the cleanup
                    // still runs.
                    try
                    {
                        _requestAwait.Set();
                    }
                    catch (ObjectDisposedException)
                    {
                    }
                }
                if (_pauseAwait != null)
                {
                    try
                    {
                        _pauseAwait.Set();
                    }
                    catch (ObjectDisposedException)
                    {
                    }
                }
                // The events are set before this point so the loop can wake and exit before the
                // handles it waits on are closed below.
                if ((_requestQueueThread != null) && _requestQueueThread.IsAlive)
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
                if (_forceCmdResetEvent != null)
                {
                    _forceCmdResetEvent.Close();
                }
            }
            catch (Exception ex)
            {
                // Failures during cleanup are logged, not rethrown.
                SDTLogger.Debug($"Exception while disposing PJ2SubscriptionScheduler: {ex.Message} {ex.StackTrace} InnerException: {ex.InnerException}");
            }
        }

        public void RemoveAllRequests()
        {
            lock (_requestsListLocker)
            {
                _requestsList.Clear();
            }
            // Controller requests are dropped as well, and the loop is woken so it does not sit
            // out the rest of a response wait; errors from Set, such as a closed handle, are
            // swallowed.
            if (_subscriptionController != null)
            {
                _subscriptionController.RemoveAllRequests();
            }
            try
            {
                if (_requestAwait != null)
                {
                    _requestAwait.Set();
                }
            }
            catch
            {
            }
        }

        public void RemoveRequest(U type)
        {
            lock (_requestsListLocker)
            {
                // ToArray collects the matches first, because removing from the linked list while
                // enumerating it would throw; every request of that type is removed, not just the
                // first.
                foreach (var request in _requestsList.Where(i => i.UpdateType.Equals(type)).ToArray())
                {
                    _requestsList.Remove(request);
                }
            }
        }

        public void AddRequest(PJ2Request<U> request, bool addFirst = false)
        {
            if (request == null)
                throw new ArgumentNullException("request");
            lock (_requestsListLocker)
            {
                // An equal request already queued is ignored, so adding the same request twice has
                // no effect.
                if (_requestsList.Contains(request))
                    return;
                // addFirst skips ordering and puts the request at the head, even ahead of higher
                // priorities.
                if (addFirst)
                {
                    _requestsList.AddFirst(request);
                    return;
                }
                // Otherwise the list stays sorted by descending Priority, and a new request goes
                // after every existing one of equal priority. With priorities A > B > C, list [A,
                // B, B, C] and a new B: B is not above A and not at or below C, so the walk stops
                // at C and gives [A, B, B, B, C].
                var it = _requestsList.First;
                if ((it == null) || (request.Priority > it.Value.Priority))
                {
                    _requestsList.AddFirst(request);
                    return;
                }
                // Equal to or lower than the tail appends, which also covers a list where every
                // entry has the same priority.
                if (request.Priority <= _requestsList.Last.Value.Priority)
                {
                    _requestsList.AddLast(request);
                    return;
                }
                // Reaching this walk means the request outranks the tail, so some node always
                // passes the test and the loop returns before running off the end.
                while (it != null)
                {
                    if (request.Priority > it.Value.Priority)
                    {
                        _requestsList.AddBefore(it, request);
                        return;
                    }
                    it = it.Next;
                }
            }
        }

        public void AddRequest(IEnumerable<PJ2Request<U>> requests, bool addFirst = false)
        {
            // Only the subscription service's pending requests are cleared here; the local list
            // keeps its entries, and AddRequest's duplicate check skips ones already present.
            _subscriptionController.RemoveAllRequests();
            SDTLogger.Debug($"Add {requests.Count()} Request to subscriber");
            foreach (var request in requests)
            {
                SDTLogger.Debug($"Add {request.ToString()} Request");
                AddRequest(request, addFirst);
            }
            // Makes the loop start again from the list head on its next pass instead of continuing
            // from its current node.
            _restartRead = true;
        }

        public Services.CO.Commands.SendCommandResponse SendCommand(RequestCommand reqCommand, uint arg1, uint arg2)
        {
            lock (_sendCommandLocker)
            {
                _forceCmdResetEvent.Reset();
                // The loop thread notices the pending command at the top of its next pass, even
                // while paused, sends it, stores the response and sets the event.
                _forceCommand = new Command(reqCommand.Command, arg1, arg2, reqCommand.Name);                    // Call PJ2SubscriptionScheduler._requestThreadLoop thread
                // Waits in 50-second slices for as long as the service runs; if it stops first,
                // the caller gets SetFailed. A failure inside the loop also sets the event with
                // SetFailed.
                while (IsStarted)
                {
                    if (_forceCmdResetEvent.WaitOne(TimeSpan.FromSeconds(50)))
                    {
                        return _forceCommandResponse;
                    }
                }
                return Services.CO.Commands.SendCommandResponse.SetFailed;
            }
        }

        public bool ContainsRequest(U type)
        {
            lock (_requestsListLocker)
            {
                return _requestsList.Any(i => ((i.UpdateType).Equals(type)));
            }
        }

        public PJ2Request<U>[] GetRequestData(U type)
        {
            lock (_requestsListLocker)
            {
                return _requestsList.Where(i => ((i.UpdateType).Equals(type))).ToArray();
            }
        }

        /// <summary>
        /// Make request "EveryFifth" or "EveryTwenties" forced. 
        /// </summary>
        public void ForceRequest(U type)
        {
            // The loop reads a forced entry on its next visit regardless of Generation and clears
            // the flag there; Single and EachTime entries ignore it because they read on every
            // visit.
            lock (_requestsListLocker)
            {
                foreach (var request in _requestsList.Where(i => i.UpdateType.Equals(type)).ToArray())
                {
                    request.Forced = true;
                }
            }
        }

        public void ForceLastRequest()
        {
            SDTLogger.Debug($"PJ2SubscriptionSchaduler ForceLastRequest RequestsList.Count = {_requestsList.Count}");
            lock (_requestsListLocker)
            {
                // Current subscription reads are broken off and dropped, and the loop is woken
                // from any response wait, before the service is started or resumed if needed and
                // the subscription service is told to force its last request.
                CancelRequest();
                _requestAwait.Set();    //Call PJ2SubscriptionScheduler._requestThreadLoop loop

                if (!IsStarted)
                    Start();
                if (IsPaused)
                    Resume();
                _subscriptionController.ForceLastRequest();
            }
        }

        private void _requestThreadLoop()
        {
            // The loop holds a linked-list node, not an index, so it advances with Next; a null
            // node or _restartRead sends it back to the head.
            LinkedListNode<PJ2Request<U>> currentRequest = null;

            while (IsStarted)
            {
                // While paused it sleeps, then still handles a pending SendCommand before skipping
                // the rest of the pass.
                if (IsPaused)
                {
                    SDTLogger.Debug("PJ2SubscriptionSchaduler is paused. Wait 500 milliseconds.");
                    Thread.Sleep(500);
                }
                try
                {
                    if (_forceCommand != null)
                    {
                        // Subscription reads are paused around the write, and the result is stored
                        // before the event is set so SendCommand returns it.
                        _subscriptionController.Pause();
                        _writeService.Resume();                                         // Call COWriteService
                        _forceCommandResponse = _writeService.SendCommandToDevice(_forceCommand.Value.Num, _forceCommand.Value.Arg1, _forceCommand.Value.Arg2, _forceCommand.Value.Name);       // Call by SendCommand - PJ2SubscriptionScheduler thread
                        _forceCommand = null;
                        _forceCmdResetEvent.Set();
                        _subscriptionController.Resume();
                    }

                    if (IsPaused)
                        continue;

                    if (currentRequest == null || _restartRead) // if request from other thread was removed
                    {                                               // We need to start reading forcily
                        currentRequest = _requestsList.First;
                        if (currentRequest != null)
                        {
                            SDTLogger.Debug($"PJ2SubscriptionSchaduler: {currentRequest.Value.UpdateType}");
                        }
                        else
                        {
                            SDTLogger.Debug($"PJ2SubscriptionSchaduler: currentRequest is null requestList.Count = {_requestsList.Count}");
                        }
                        _restartRead = false;
                    }
                    if (currentRequest == null)
                    {                                               // if there is no requests to read in this moment
                        SDTLogger.Debug("PJ2SubscriptionSchaduler: there is no any requests. Wait 500 milliseconds.");
                        Thread.Sleep(TimeSpan.FromMilliseconds(500));
                        continue;
                    }

                    // if it is time to read current request then read it
                    // otherwise move to next request
                    switch (currentRequest.Value.Priority)
                    {
                        // A Single request is performed once, then every request with the same
                        // UpdateType is removed. currentRequest is nulled first so the next pass
                        // restarts from the head instead of advancing from a removed node. The
                        // lock is reentrant, so RemoveRequest can take it again here.
                        case RequestPriority.Single:
                            SDTLogger.Debug($"Priority:Single UpdateType:{currentRequest.Value.UpdateType}");
                            _performRequest(currentRequest.Value);
                            lock (_requestsListLocker)
                            {
                                // If OnSetContext replaced the list meanwhile, nothing is removed
                                // from the new list.
                                if (_requestsListIsChanged)
                                {
                                    currentRequest = null;
                                }
                                else
                                {
                                    var updateType = currentRequest.Value.UpdateType;
                                    currentRequest = null;
                                    RemoveRequest(updateType);
                                }
                            }
                            break;
                        case RequestPriority.EachTime:
                            SDTLogger.Debug($"Priority:EachTime UpdateType:{currentRequest.Value.UpdateType}");
                            _performRequest(currentRequest.Value);
                            currentRequest.Value.Generation = 0;
                            break;
                        case RequestPriority.EveryFifth:
                            // Generation counts visits. After a timed read it is reset to 0 and
                            // then incremented to 1, so the next timed read comes when it climbs
                            // back to 4. A first visit to an uninitialized entry, or a forced one,
                            // reads at once without resetting the counter.
                            if (currentRequest.Value.Generation >= (5 - 1))
                            {
                                SDTLogger.Debug($"Priority:EveryFifth UpdateType:{currentRequest.Value.UpdateType} Generation {currentRequest.Value.Generation}");
                                _performRequest(currentRequest.Value);
                                currentRequest.Value.Generation = 0;
                            }
                            else if (!currentRequest.Value.IsInitializid || currentRequest.Value.Forced)
                            {
                                SDTLogger.Debug($"Priority:EveryFifth UpdateType:{currentRequest.Value.UpdateType} {(currentRequest.Value.Forced ? "Forced" : "Initialization")}");
                                _performRequest(currentRequest.Value);
                                currentRequest.Value.MarkAsInitialized();
                                currentRequest.Value.Forced = false;
                            }
                            currentRequest.Value.Generation++;
                            break;
                        case RequestPriority.EveryTwenties:
                            // Same scheme with a threshold of 19: after a timed read the counter
                            // restarts at 1.
                            if (currentRequest.Value.Generation >= (20 - 1))
                            {
                                SDTLogger.Debug($"Priority:EveryTwenties UpdateType:{currentRequest.Value.UpdateType} Generation {currentRequest.Value.Generation}");
                                _performRequest(currentRequest.Value);
                                currentRequest.Value.Generation = 0;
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
                        default:
                            // An unknown priority throws into the catch below, which logs it;
                            // currentRequest is not advanced, so the same entry is tried again on
                            // the next pass.
                            throw new Exception("Unsupported registers request priority");
                    }
                    // The change flag is cleared after one pass, so only the request in flight
                    // when the list was replaced is treated specially; a null Next at the tail
                    // makes the next pass restart from the head.
                    lock (_requestsListLocker)
                    {
                        if (_requestsListIsChanged == true)
                        {
                            _requestsListIsChanged = false;
                        }
                        if (currentRequest != null)
                        {
                            currentRequest = currentRequest.Next;
                            SDTLogger.Debug($"PJ2SubscriptionScheduler: currentRequest next: {(currentRequest == null ? (U?)null : currentRequest.Value.UpdateType)}");
                        }
                    }
                }
                catch (Exception exc)
                {
                    SDTLogger.Debug($"Exception in requestThreadLoop of PJ2SubscriptionScheduler: {exc.Message} {exc.StackTrace} InnerException: {exc.InnerException}");
                    // A pending forced command is failed here so the SendCommand caller wakes with
                    // SetFailed instead of waiting on the event.
                    if (_forceCommand != null)
                    {
                        _forceCommandResponse = Services.CO.Commands.SendCommandResponse.SetFailed;
                        _forceCommand = null;
                        _forceCmdResetEvent.Set();
                    }
                }
            }
            SDTLogger.Debug("PJ2SubscriptionSchaduler is stopped. Exit from loop.");
        }

        /// <summary>
        /// Retries up to READ_REGISTER_ATTEMPTS times while the write service reports SetFailed,
        /// sleeping 1 s, 2 s and then 3 s after the first, second and third failures, and
        /// restarting the write service if it has stopped; after three failures the result is
        /// SetFailed.
        /// </summary>
        private Services.CO.Commands.SendCommandResponse _sendCommand(ushort command, uint arg1, uint arg2, bool skipWaitForResponse)
        {
            int attemptsCount = 0;
            const int attemptTimeoutMilliseconds = 1000;
            Services.CO.Commands.SendCommandResponse result = Services.CO.Commands.SendCommandResponse.SetFailed;

            while ((result == Services.CO.Commands.SendCommandResponse.SetFailed)
                    && (attemptsCount < READ_REGISTER_ATTEMPTS))
            {
                //PJ2SubscriptionSchaduler thread will send command to device (controller) and read command response
                result = _writeService.SendCommandToDevice(command, arg1, arg2, skipWaitForResponse);
                if (result == Services.CO.Commands.SendCommandResponse.SetFailed)
                {
                    attemptsCount++;
                    Thread.Sleep(attemptsCount * attemptTimeoutMilliseconds);
                    if (!_writeService.IsStarted)
                    {
                        _writeService.Start();
                    }
                }
            }
            return result;
        }

        private Dictionary<string, object> ReadData(U type, byte nud, Services.PJ2.Data.PJ2IdsDescription param)
        {
            var error = string.Empty;
            // For example nud 2 gives command 0x502, which goes to ReadDataExtOpenbus; the LCI
            // branch passes the raw nud instead.
            var nad = (ushort)(CONTROL_BOX_READ_COMMAND + nud);      // NA = 0x50[NUD]
            Dictionary<string, object> result = new Dictionary<string, object>();
            UInt64 value = 0;

            if (SDTGlobal.CommunicationType == GlobalCommunication.CommunicationTypeEnum.Openbus)
            {
                value = ReadDataExtOpenbus(nad, param.ID, param.Size, out error);
                // A read error returns null, which PerfomCommandRequest counts as an error for the
                // whole request.
                if (!string.IsNullOrEmpty(error))
                    return null;
                result.Add(param.Name, value);
            }
            else
            {
                System.Diagnostics.Trace.WriteLine("Read PJ2 Value " + param.Name);
                // The LCI branch does not check error, so a timeout yields ReadDataLCI's empty
                // dictionary, which the caller skips without counting an error.
                result = ReadDataLCI(type, nud, param.ID, out error);
            }
            return result;
        }

        private UInt32 ReadDataExtOpenbus(ushort command, uint id, byte size, out string error)
        {
            string result;
            SDTLogger.Debug($"Start read Id={id}");
            // The state is reset to IN_PROGRESS before the command goes out, so a status left by
            // an earlier read cannot end this one early.
            lock (_commandResponseLocker)
            {
                _commandResponse_status = ResponseState.IN_PROGRESS;
                _commandResponse_register = 0;
                _commandResponse_value = 0;
            }

            // The command is written without waiting for its reply (arg1 is the parameter ID, arg2
            // its size). The reply is then fetched by a one-shot read of the response registers,
            // whose callback fills the state and sets _requestAwait.
            _sendCommand(command, id, size, true);
            _readResponse();
            // After a first wait, the state is checked for at most 7 seconds while the service is
            // running and not paused.
            _requestAwait.WaitOne(RESPONSE_WAIT_TIMEOUT);
            var startTime = DateTime.UtcNow;
            while (IsStarted && !IsPaused && (DateTime.UtcNow - startTime < TimeSpan.FromSeconds(7)))
            {
                // Waiting on the pause event holds the read while paused; if that wait times out
                // after 35 s, the pass repeats without checking the state.
                if (_pauseAwait.WaitOne(TimeSpan.FromSeconds(35)))
                {
                    //Wait while response recieved
                    lock (_commandResponseLocker)
                    {
                        if (_commandResponse_status == ResponseState.DONE_OR_DATA_READY)
                        {
                            // DONE for another register means the reply belongs to a different
                            // read, so the command is sent again. The state is not reset, so this
                            // repeats on each pass until a reply for id arrives or time runs out.
                            if (id == _commandResponse_register)
                                break;
                            else
                            {
                                //received response for a different register, retry get value
                                SDTLogger.Debug($"Read 16 bit register {id} received response for register {_commandResponse_register}.Trying to resend command");
                                _sendCommand(command, id, size, true);
                                _readResponse();
                            }
                        }
                        else if (_commandResponse_status != ResponseState.IN_PROGRESS)
                        {
                            break;
                        }
                    }
                    SDTLogger.Debug($"Read in progress 16 bit registerId={id}");
                    _requestAwait.WaitOne(RESPONSE_WAIT_TIMEOUT);
                    continue;
                }
            }

            lock (_commandResponseLocker)
            {
                // The status name becomes the error text; a state still IN_PROGRESS after the time
                // limit gives the error "IN_PROGRESS".
                if (_commandResponse_status != ResponseState.DONE_OR_DATA_READY)
                {
                    SDTLogger.Debug($"Read error {_commandResponse_status} 16 bit registerId={id}");
                    result = "" + _commandResponse_status;
                    error = result;
                    return 0;
                }
                else if (id == _commandResponse_register)
                {
                    SDTLogger.Debug($"Read done 16 bit registerId={id}, Value={_commandResponse_value}");
                    // A null error signals success to ReadData's IsNullOrEmpty check.
                    error = null;
                    return _commandResponse_value;
                }
                else
                {
                    result = $"16 bit register {id} read Unknown error: expected register number is {id} but got response for register number {_commandResponse_register}";
                    SDTLogger.Debug(result);
                    error = result;
                    return 0;
                }
            }
        }

        private void _readResponse()
        {
            // Subscribes once, at Single priority, to the three ShortCommandResponse registers;
            // the answer arrives in _openbusProvider_CommandResponseReady.
            _subscriptionController.RequestRegistersAsync(
                    _commandResponseType,
                    _commandResponseRegisters,
                    RequestPriority.Single,
                    SDTSubscriptionMode.OneShot,
                    _openbusProvider_CommandResponseReady);
        }

        private void _openbusProvider_CommandResponseReady(U type, Dictionary<string, object> values)
        {
            lock (_commandResponseLocker)
            {
                // Each value must be a boxed ulong, since unboxing to any other type throws
                // InvalidCastException. Status 0x4000 gives (0x4000 >> 14) & 0b11 = 1,
                // DONE_OR_DATA_READY; 0 stays IN_PROGRESS.
                var status = (uint)(ulong)values[_commandResponseRegisters[0]];
                var register = (uint)(ulong)values[_commandResponseRegisters[1]];
                var value = (uint)(ulong)values[_commandResponseRegisters[2]];

                _commandResponse_status = (ResponseState)((status >> 14) & 0b11);
                _commandResponse_register = register;
                _commandResponse_value = value;
            }
            // Set outside the lock to wake ReadDataExtOpenbus, which then reads the state under
            // the lock.
            _requestAwait.Set();
        }

        private void _performRequest(PJ2Request<U> request)
        {
            try
            {
                // RequestSent fires before the pause check, so it is raised even for a request
                // that is then skipped.
                if (RequestSent != null)
                {
                    var args = new CustomEventArgs<string>($"Request sent {request.UpdateType} ");
                    RequestSent(this, args);
                }
                // If still paused after 15 s, the request is dropped for this visit without
                // waiting on _requestAwait.
                if (!_pauseAwait.WaitOne(TimeSpan.FromSeconds(15)))
                    return;
                if (SDTGlobal.CommunicationType == GlobalCommunication.CommunicationTypeEnum.Openbus)
                {
                    if (request.IsCommand)
                    {
                        PerfomCommandRequest(request);
                    }
                    else
                    {
                        // All names of a request must share one protocol; _getProtocol throws
                        // otherwise, and the catch below logs it. A protocol other than these two
                        // sends nothing and only waits out the timeout.
                        var protocol = _getProtocol(request.RegisterOrFrameNames, request.UpdateType);
                        switch (protocol)
                        {
                            case Xml.RegisterProtocol.Openbus:
                                _subscriptionController.RequestFramesAsync(
                                    request.UpdateType,
                                    request.RegisterOrFrameNames,
                                    _dataReadyCallback);
                                break;
                            case Xml.RegisterProtocol.ExtendedOpenbus:
                                _subscriptionController.RequestRegistersAsync(
                                    request.UpdateType,
                                    request.RegisterOrFrameNames,
                                    RequestPriority.EachTime,
                                    SDTSubscriptionMode.Continuous,
                                    _dataReadyCallback);
                                break;
                        }
                    }
                }
                else
                {
                    if (request.IsCommand)
                    {
                        // Each name is "<nud>.<name>": the part before the first dot must parse as
                        // a byte and the rest must be in _pj2Ids, or the entry is skipped. A name
                        // without a dot makes Substring throw, ending the request in the catch
                        // below. For nud 3 and ID 17 the frame is "NID#34.NAD#3.ParamId#17", which
                        // _dataReadyCallback converts back to a name.
                        byte NAD = 34;
                        List<string> frames = new List<string>();
                        foreach (var name in request.RegisterOrFrameNames.TakeWhile(x => IsStarted))
                        {
                            var nudStr = string.Empty;
                            byte nud = 0;
                            var index = name.IndexOf('.');
                            nudStr = name.Substring(0, index);
                            if (byte.TryParse(nudStr, out nud))
                            {
                                var nameWithoutNUD = name.Substring(index + 1);
                                var idsDescrioption = _pj2Ids.FirstOrDefault(i => i.Name == nameWithoutNUD);
                                if (idsDescrioption != null)
                                {
                                    var frame = "NID#" + NAD + ".NAD#" + nud + ".ParamId#" + idsDescrioption.ID;
                                    frames.Add(frame);
                                }
                            }
                        }
                        _subscriptionController.RequestUDSListAsync(
                                    request.UpdateType,
                                    frames.ToArray(),
                                    _dataReadyCallback);
                    }
                    else
                    {
                        _subscriptionController.RequestRegistersAsync(
                                request.UpdateType,
                                request.RegisterOrFrameNames,
                                RequestPriority.EachTime,
                                SDTSubscriptionMode.Continuous,
                                _dataReadyCallback);
                    }
                }
                // The data callbacks and PerfomCommandRequest set _requestAwait when a request
                // completes, so this 10-second wait normally ends early; on timeout the loop just
                // moves on.
                if (!_requestAwait.WaitOne(TimeSpan.FromSeconds(10)))
                    SDTLogger.Debug("SubscriptionScheduler.PerformRequest request was not recieved");
            }
            catch(Exception exc)
            {
                SDTLogger.Debug("SubscriptionScheduler.PerformRequest Exception:", exc);
            }
        }

        private void PerfomCommandRequest(PJ2Request<U> request)
        {
            // Reads each "<nud>.<name>" entry in order, stopping early if the service stops, and
            // merges the results into one dictionary keyed by name without the NUD.
            int errorCounter = 0;
            SubscriptionAccumulator<U, D> accumulator = new SubscriptionAccumulator<U, D>(request.UpdateType, request.RegisterOrFrameNames, false, false, null);
            foreach (var name in request.RegisterOrFrameNames.TakeWhile(x => IsStarted))
            {
                var nudStr = string.Empty;
                byte nud = 0;
                var index = name.IndexOf('.');
                nudStr = name.Substring(0, index);
                if (byte.TryParse(nudStr, out nud))
                {
                    var nameWithoutNUD = name.Substring(index + 1);

                    var idsDescrioption = _pj2Ids.FirstOrDefault(i => i.Name == nameWithoutNUD);
                    if (idsDescrioption != null)
                    {
                        var result = ReadData(request.UpdateType, nud, idsDescrioption);
                        if (result == null)
                            errorCounter++;
                        if (result != null && result.Count > 0)
                        {
                            foreach (var r in result)
                            {
                                // Keys carry no NUD, so a name read from two addresses keeps the
                                // later value.
                                if (r.Key.Contains("_errorCode"))
                                    accumulator.Accumulator[nameWithoutNUD + "_errorCode"] = r.Value;
                                else if (r.Key.Contains("_part")) //Add _part1 _part2 _part3 parameter to nameWithoutNUD
                                {
                                    // The one character after "_part" is the part number, so
                                    // "X_part2" becomes name + "_part2". Add throws on a repeated
                                    // key, and Substring throws on a key ending in "_part"; either
                                    // is only logged.
                                    int position = r.Key.IndexOf("_part") + "_part".Length;
                                    try
                                    {
                                        var partNumber = r.Key.Substring(position, 1);
                                        accumulator.Accumulator.Add(nameWithoutNUD + "_part" + partNumber, r.Value);
                                    }
                                    catch (Exception exc)
                                    {
                                        SDTLogger.Debug("Pj2SubscriptionSchaduler try find num of value part. Exception occured:" + exc.Message);
                                    }
                                }
                                else
                                    accumulator.Accumulator[nameWithoutNUD] = r.Value;
                            }
                        }
                    }
                }
            }

            // One failed read suppresses the whole result, and the event is then set directly so
            // _performRequest does not wait out its 10 seconds; on success _dataReadyCallback sets
            // it.
            if (IsStarted && errorCounter == 0)
                _dataReadyCallback(request.UpdateType, accumulator.Accumulator);
            else
                _requestAwait.Set();

        }

        private Xml.RegisterProtocol _getProtocol(string[] registerOrFrameNames, U updateType)
        {
            // An empty name list throws. The first name's protocol is compared against all the
            // others, and any mismatch throws. Both exceptions are caught and logged in
            // _performRequest.
            if (registerOrFrameNames.Length == 0)
            {
                throw new Exception(string.Format(
                        "SubscriptionScheduler Request {0}: Empty Registers list",
                        updateType));
            }
            var protocol = _xmlRegistersList.RegistersList[registerOrFrameNames[0]];
            for (int i = 1; i < registerOrFrameNames.Length; ++i)
            {
                if (protocol != _xmlRegistersList.RegistersList[registerOrFrameNames[i]])
                {
                    throw new Exception(string.Format(
                        "SubscriptionScheduler Request {0}: Registers list has to contain items of one type (Openbus™ or Extended Openbus™)",
                        updateType));
                }
            }
            return protocol;
        }

        private void _dataReadyCallback(U type, Dictionary<string, object> values)
        {
            var regex = "NID#(\\d+).NAD#(\\d+)\\.ParamId#(\\d+)";

            try
            {
                // Only the first key is tested: if it looks like a UDS frame name, every key is
                // converted back to parameter names. An empty dictionary makes First throw, which
                // is logged.
                if (Regex.Match(values.Keys.First(), regex).Success)
                {
                    values = ConvertToNamedDictionary(values);
                }
                SDTLogger.Debug("PJ2SubscriptionSchaduler: DataReady callback: " + string.Join(", ", values.Select(x => $"{x.Key} = {x.Value}")));
                if (RequestDataReady != null)
                    RequestDataReady(this, Types.DataConverter.Convert<U, D>(type, values));
            }
            catch(Exception exc)
            {
                SDTLogger.Debug("SubscriptionScheduler.DataReadyCallback Exception:", exc);
            }
            finally
            {
                // The finally always wakes the loop's wait, even when conversion or a handler
                // fails.
                _requestAwait.Set();
            }
        }

        private Dictionary<string, object> ConvertToNamedDictionary(Dictionary<string, object> values)
        {
            var regex = "NID#(\\d+).NAD#(\\d+)\\.ParamId#(\\d+)";
            Dictionary<string, object> values1 = new Dictionary<string, object>();
            foreach (var value in values)
            {
                // Error-code entries are dropped, and so are keys that do not match the pattern or
                // whose ParamId is not in _pj2Ids.
                if (!value.Key.EndsWith("_errorCode"))
                {
                    Match m = Regex.Match(value.Key, regex);
                    if (m.Success)
                    {
                        uint nid = uint.Parse(m.Groups[1].Value);
                        uint nad = uint.Parse(m.Groups[2].Value);
                        uint paramId = uint.Parse(m.Groups[3].Value);
                        // The lookup uses only the ParamId group, so one parameter read from two
                        // NADs maps to one name, keeping the first value enumerated. A number too
                        // large for uint makes Parse throw, which the caller logs.
                        var param = _pj2Ids.FirstOrDefault(i => i.ID == paramId);
                        if (param != null)
                        {
                            if (!values1.ContainsKey(param.Name))
                            {
                                values1.Add(param.Name, value.Value);
                            }
                        }
                    }
                }
            }
            return values1;
        }

        protected Dictionary<string, object> ReadDataLCI(U type, ushort nad, uint id, out string error)
        {
            Dictionary<string, object> result = new Dictionary<string, object>();

            bool resultRetrieved = false;
            error = string.Empty;
            TimeSpan waitTime = TimeSpan.FromSeconds(3);


            SDTLogger.Debug($"PJ2SubscriptionSchaduler: Start read by LCI Id={id}");

            // The write service is paused and subscription reads resumed so the UDS request can
            // run.
            _writeService.Pause();
            _subscriptionController.Resume();

            // The callback sets a flag and swaps in its dictionary; the caller polls the flag
            // every 100 ms for up to 3 s, or until the service stops.
            _subscriptionController.RequestUDSAsync(type, nad, id, (a, values) =>
            {               
                SDTLogger.Debug($"PJ2SubscriptionSchaduler: Recieved result for nad={nad} param={id}");
                resultRetrieved = true;
                result = values;
            });

            var startTime = DateTime.UtcNow;
            while (!resultRetrieved && (DateTime.UtcNow - startTime < waitTime) && (IsStarted))
            {
                Thread.Sleep(100);
            }

            // On timeout the error is set and the initial empty dictionary is returned.
            if (!resultRetrieved)
            {
                error = "Timeout error";
            }

            return result;
        }

        public void CancelRequest()
        {
            // Breaks off the read in progress and drops pending subscription requests; the
            // scheduler's own list is left as it is.
            _subscriptionController.BreakReadData();
            _subscriptionController.RemoveAllRequests();
        }

        public void SetPowerRequest(bool powerRequest)
        {
            // Passed straight to the subscription service.
            _subscriptionController.SetPowerRequest(powerRequest);
        }

    }
}
