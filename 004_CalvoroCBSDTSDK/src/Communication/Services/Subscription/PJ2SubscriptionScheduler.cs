/*
 * Runs one background thread that walks a list of requests kept in descending priority order and
 * issues each through the subscription service or the write service. After issuing, it waits for a
 * data-ready signal before moving to the next node. Single requests run once and are then removed.
 * EachTime requests run on every visit. EveryFifth and EveryTwenties requests count visits in
 * Generation and run when the count is reached, or earlier when not yet initialized or when
 * forced. SendCommand passes a device command to that thread through a one-slot field and a reset
 * event. Register reads on the Openbus path send a read command and then poll three response
 * registers for a status, register number and value. OnInitialized must run before OnStarted,
 * since it fetches the services that every later step uses.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using Calvoro.CB.SDT.SDK.Communication.Core;
using Calvoro.CB.SDT.SDK.Communication.Services.CO.Commands;
using Calvoro.CB.SDT.SDK.Communication.Services.PJ2.Data;
using Calvoro.CB.SDT.SDK.Communication.Types;
using Calvoro.CB.SDT.SDK.Communication.Xml;
using Calvoro.CB.SDT.SDK.Logging;

namespace Calvoro.CB.SDT.SDK.Communication.Services.Subscription
{
    /// <summary>
    /// Both type arguments must be enums; the where clauses cannot express that, so the constructor
    /// checks it at run time.
    /// </summary>
    public class PJ2SubscriptionScheduler<U, D> : Service
        where U : struct, IConvertible
        where D : struct, IConvertible
    {
        /// <summary>
        /// Set in OnInitialized and null until then; every start, stop, pause and request path
        /// calls into it.
        /// </summary>
        private SubscriptionService<U, D> _subscriptionController;
        private XmlRegistersList _xmlRegistersList;

        /// <summary>
        /// Guards _requestsList, including when the list is swapped, which happens in OnSetContext.
        /// </summary>
        private readonly object _requestsListLocker = new object();
        /// <summary>
        /// Ordered by descending Priority through AddRequest unless addFirst is used; the loop
        /// thread holds a node of this list between iterations.
        /// </summary>
        private LinkedList<PJ2Request<U>> _requestsList;
        /// <summary>
        /// Set when OnSetContext replaces the list, so a Single request that has just run drops its
        /// node instead of removing by type from the new list; cleared at the end of the next loop
        /// pass.
        /// </summary>
        private bool _requestsListIsChanged;
        /// <summary>
        /// Auto-reset: a Set releases one waiter. Data-ready callbacks, the command-response
        /// callback, PerfomCommandRequest and the stop, pause and cancel paths set it, so a wait in
        /// the loop ends early.
        /// </summary>
        private readonly AutoResetEvent _requestAwait;
        /// <summary>
        /// Manual-reset and signalled while running; OnPaused resets it, so _performRequest and
        /// register reads block until OnResumed or a stop sets it again.
        /// </summary>
        private readonly ManualResetEvent _pauseAwait;
        private Thread _requestQueueThread;
        /// <summary>
        /// Upper bound on tries in _sendCommand; the back-off grows by one second per failed try.
        /// </summary>
        private const int READ_REGISTER_ATTEMPTS = 3;
        /// <summary>
        /// Base command code; ReadData adds the node address to it.
        /// </summary>
        private const UInt16 CONTROL_BOX_READ_COMMAND = 0x0500;
        private COWriteService _writeService;

        /// <summary>
        /// Used as the per-wait timeout in register reads and as the sleep while paused.
        /// </summary>
        private const int RESPONSE_WAIT_TIMEOUT = 500;

        /// <summary>
        /// The member order matters: the callback casts a two-bit field of the flags word straight
        /// to this enum, so 0 to 3 map to these members in this order.
        /// </summary>
        private enum ResponseState
        {
            IN_PROGRESS,
            DONE_OR_DATA_READY,
            REQUEST_REJECTED,
            UNSUPPORTED_COMMAND
        }

        /// <summary>
        /// A field initializer runs before the constructor body, so a U without a member of this
        /// name makes construction throw here.
        /// </summary>
        private U _commandResponseType = (U)Enum.Parse(typeof(U), "ShortCommandResponse");
        private readonly object _commandResponseLocker = new object();
        /// <summary>
        /// The three response fields are written by _openbusProvider_CommandResponseReady and reset
        /// by ReadDataExtOpenbus, both under _commandResponseLocker.
        /// </summary>
        private ResponseState _commandResponse_status;
        private UInt32 _commandResponse_register;
        private UInt32 _commandResponse_value;
        /// <summary>
        /// Parameter descriptions used to turn "nad.name" strings into IDs and IDs back into names;
        /// InitPj2Params must be called before any command request runs.
        /// </summary>
        private List<PJ2IdsDescription> _pj2Ids;
        /// <summary>
        /// Register names bound to ShortCommandResponse; the callback reads index 0 as flags, 1 as
        /// register number and 2 as value, so the binding needs at least three entries.
        /// </summary>
        private readonly string[] _commandResponseRegisters;
        /// <summary>
        /// Set by the bulk AddRequest so the loop starts again from the head of the list on its
        /// next pass.
        /// </summary>
        private bool _restartRead;

        /// <summary>
        /// One-slot hand-off from SendCommand to the loop thread; a non-null value means a command
        /// is waiting to be sent.
        /// </summary>
        private Command? _forceCommand = null;
        private readonly ManualResetEvent _forceCmdResetEvent;
        /// <summary>
        /// Written by the loop thread just before it sets _forceCmdResetEvent, and read by
        /// SendCommand after that wait returns.
        /// </summary>
        private SendCommandResponse _forceCommandResponse;
        /// <summary>
        /// Serializes SendCommand, so only one command occupies _forceCommand at a time.
        /// </summary>
        private readonly object _sendCommandLocker = new object();

        /// <summary>
        /// Raised from _dataReadyCallback with the values converted by DataConverter.
        /// </summary>
        public event EventHandler<RequestDataReadyArgs<U, D>> RequestDataReady;
        public event EventHandler<CustomEventArgs<string>> RequestSent;

        /// <summary>
        /// Checks that both type arguments are enums, then creates the signals and resolves the
        /// response register names once.
        /// </summary>
        public PJ2SubscriptionScheduler()
        {
            if (!typeof(U).IsEnum)
                throw new ArgumentException("U must be an enum");

            if (!typeof(D).IsEnum)
                throw new ArgumentException("D must be an enum");

            _requestsList = new LinkedList<PJ2Request<U>>();
            _requestAwait = new AutoResetEvent(false);
            _pauseAwait = new ManualResetEvent(true);
            _forceCmdResetEvent = new ManualResetEvent(false);
            // Resolved here because the binding registry is a singleton per enum type, so the
            // ShortCommandResponse binding must be registered before the scheduler is built;
            // otherwise this field is null.
            _commandResponseRegisters =
                BindingsRegistry<U>.GetInstance().GetBinding((U)Enum.Parse(typeof(U), "ShortCommandResponse"));
        }

        /// <summary>
        /// Keeps the caller's list itself, so later changes to that list are seen by the reads.
        /// </summary>
        public void InitPj2Params(List<PJ2IdsDescription> ids)
        {
            _pj2Ids = ids;
        }

        #region Service Members
        public event Action<PJ2SubscriptionScheduler<U, D>, EventArgs> Initialized;
        /// <summary>
        /// Gets its collaborators from the locator and only then raises Initialized, so handlers
        /// see a scheduler that is ready to start.
        /// </summary>
        protected override void OnInitialized(IServiceLocator serviceLocator, IDataProvider dataProvider, XmlRegistersList xmlRegistersList)
        {
            _xmlRegistersList = xmlRegistersList;
            _subscriptionController = serviceLocator.GetService<SubscriptionService<U, D>>();
            _writeService = serviceLocator.GetService<COWriteService>();
            if (Initialized != null) Initialized(this, EventArgs.Empty);
        }
        /// <summary>
        /// Snapshot of the list as an array; the PJ2Request objects are shared, not copied, so
        /// their Generation and Forced state carries over.
        /// </summary>
        protected override IServiceContext OnGetContext()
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

        /// <summary>
        /// Rebuilds the list from the snapshot and passes the inner context on to the subscription
        /// service, all under the list lock so the loop never sees half of the change.
        /// </summary>
        protected override void OnSetContext(IServiceContext context)
        {
            lock (_requestsListLocker)
            {
                PJ2SubscriptionSchedulerContext<U, D> realContext = (PJ2SubscriptionSchedulerContext<U, D>)context;

                _requestsListIsChanged = true;
                _requestsList = new LinkedList<PJ2Request<U>>(realContext._requestsListSnapshot);

                _subscriptionController.SetContext(realContext._controllerContext);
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

        /// <summary>
        /// Starts the subscription and write services first, because the loop thread uses them from
        /// its first pass; the thread exits once IsStarted turns false.
        /// </summary>
        protected override void OnStarted()
        {
            if (!_subscriptionController.IsStarted)
                _subscriptionController.Start();
            if (!_writeService.IsStarted)
                _writeService.Start();

            SDTLogger.Debug($"PJ2SubscriptionSchaduler started");

            _requestQueueThread = new Thread(_requestThreadLoop);
            _requestQueueThread.Start();
        }

        /// <summary>
        /// Stops the dependencies, then sets both wait handles so a thread blocked in a wait wakes
        /// up, sees IsStarted false and leaves; the join gives up after one second.
        /// </summary>
        protected override void OnStopped()
        {
            _subscriptionController.Stop();
            _writeService.Stop();

            _requestAwait.Set();
            _pauseAwait.Set();
            _requestAwait.Set();
            if (_requestQueueThread.IsAlive)
                _requestQueueThread.Join(1000);
            _requestQueueThread = null;

            SDTLogger.Debug($"PJ2SubscriptionSchaduler stopped");
        }

        /// <summary>
        /// Resetting _pauseAwait makes the next request wait, and setting _requestAwait ends a wait
        /// already in progress.
        /// </summary>
        protected override void OnPaused()
        {
            _subscriptionController.Pause();
            _writeService.Pause();
            _pauseAwait.Reset();
            _requestAwait.Set();
        }

        /// <summary>
        /// Setting _pauseAwait releases any waits blocked on the pause before the dependencies
        /// resume.
        /// </summary>
        protected override void OnResumed()
        {
            bool alive = _requestQueueThread.IsAlive;
            _pauseAwait.Set();
            _subscriptionController.Resume();
            _writeService.Resume();
        }

        #endregion

        /// <summary>
        /// Wakes the loop thread and joins it for up to one second before closing the handles; any
        /// exception during disposal is logged and swallowed.
        /// </summary>
        public override void Dispose()
        {
            try
            {
                base.Dispose();

                // Dispose other stuff
                if (_subscriptionController != null)
                    _subscriptionController.Dispose();
                if (_writeService != null)
                    _writeService.Dispose();

                if (_requestAwait != null)
                {
                    try { _requestAwait.Set(); } catch (ObjectDisposedException) { /* Don't care. We are disposing anyway */
                    }
                }
                if (_pauseAwait != null)
                {
                    try { _pauseAwait.Set(); } catch (ObjectDisposedException) { /* Don't care. We are disposing anyway */ }
                }

                if (_requestQueueThread != null && _requestQueueThread.IsAlive)
                    _requestQueueThread.Join(1000);
                _requestQueueThread = null;

                if (_requestAwait != null)
                    _requestAwait.Close();
                if (_pauseAwait != null)
                    _pauseAwait.Close();
                if (_forceCmdResetEvent != null)
                    _forceCmdResetEvent.Close();
            }
            catch (Exception ex)
            {
                SDTLogger.Debug($"Exception while disposing PJ2SubscriptionScheduler: {ex.Message} {ex.StackTrace} InnerException: {ex.InnerException}");
            }
        }

        /// <summary>
        /// Clears both this list and the subscription service's pending requests, then wakes the
        /// loop so it does not sit out a request timeout; errors from the signal are ignored.
        /// </summary>
        public void RemoveAllRequests()
        {
            lock (_requestsListLocker)
            {
                _requestsList.Clear();
            }
            if (_subscriptionController != null) _subscriptionController.RemoveAllRequests();
            try
            {
                if (_requestAwait != null) _requestAwait.Set();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Removes every request of the given type; matches are copied to an array first, because
        /// removing while enumerating the list would throw. The lock is re-entrant, so the loop
        /// thread can call this while already holding it.
        /// </summary>
        public void RemoveRequest(U type)
        {
            lock (_requestsListLocker)
            {
                PJ2Request<U>[] requestToRemove = _requestsList.Where(i => i.UpdateType.Equals(type)).ToArray();
                foreach (PJ2Request<U> request in requestToRemove)
                    _requestsList.Remove(request);
            }
        }

        /// <summary>
        /// Inserts by descending Priority, placing a request after existing ones of equal priority.
        /// Example with levels A &gt; B &gt; C: list [A,B,B,C] plus B fails the head and tail
        /// checks, the walk passes A, B, B and stops at C, giving [A,B,B,B,C]. The same instance is
        /// never added twice.
        /// </summary>
        public void AddRequest(PJ2Request<U> request, bool addFirst = false)
        {
            if (request == null)
                throw new ArgumentNullException("request");

            lock (_requestsListLocker)
            {
                if (_requestsList.Contains(request))
                    return;

                if (addFirst)
                    _requestsList.AddFirst(request);
                else
                {
                    LinkedListNode<PJ2Request<U>> current = _requestsList.First;
                    // An empty list or a request above the current head goes first; a request at
                    // or below the tail is appended without walking the list.
                    if (current == null || request.Priority > current.Value.Priority)
                        _requestsList.AddFirst(request);
                    else if (request.Priority <= _requestsList.Last.Value.Priority)
                        _requestsList.AddLast(request);
                    else
                    {
                        // Reached only when the request is below the head and above the tail, so
                        // the walk always finds a node to insert before.
                        while (current != null)
                        {
                            if (request.Priority > current.Value.Priority)
                            {
                                _requestsList.AddBefore(current, request);
                                break;
                            }
                            current = current.Next;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Drops whatever the subscription service still has pending before adding the new set,
        /// then flags a restart so the loop picks up the reordered list from its head.
        /// </summary>
        public void AddRequest(IEnumerable<PJ2Request<U>> requests, bool addFirst = false)
        {
            _subscriptionController.RemoveAllRequests();
            SDTLogger.Debug($"Add {requests.Count()} Request to subscriber");
            foreach (PJ2Request<U> request in requests)
            {
                SDTLogger.Debug($"Add {request.ToString()} Request");
                AddRequest(request, addFirst);
            }
            _restartRead = true;
        }

        /// <summary>
        /// Resets the event before publishing the command, so a leftover Set from an earlier
        /// command cannot return a stale response.
        /// </summary>
        public SendCommandResponse SendCommand(RequestCommand reqCommand, UInt32 arg1, UInt32 arg2)
        {
            // Only one forced command is held at a time; a second caller waits until the first
            // is answered.
            lock (_sendCommandLocker)
            {
                _forceCmdResetEvent.Reset();
                _forceCommand = new Command(reqCommand.Command, arg1, arg2, reqCommand.Name);
                // Waits in 50-second slices and rechecks IsStarted, so a stopped scheduler makes
                // the caller return SetFailed instead of blocking.
                while (IsStarted)
                {
                    bool resetEventIndex = _forceCmdResetEvent.WaitOne(TimeSpan.FromSeconds(50));
                    if (resetEventIndex)
                    {
                        return _forceCommandResponse;
                    }
                }

                return SendCommandResponse.SetFailed;
            }
        }

        public Boolean ContainsRequest(U type)
        {
            lock (_requestsListLocker)
            {
                return _requestsList.Any(i => i.UpdateType.Equals(type));
            }
        }

        public PJ2Request<U>[] GetRequestData(U type)
        {
            lock (_requestsListLocker)
            {
                var controlBoxCommands = _requestsList.Where(i => i.UpdateType.Equals(type)).ToArray();
                return controlBoxCommands;
            }
        }

        /// <summary>
        /// Only EveryFifth and EveryTwenties read Forced; it makes such a request run on its next
        /// visit even when its Generation count is not yet reached.
        /// </summary>
        public void ForceRequest(U type)
        {
            lock (_requestsListLocker)
            {
                PJ2Request<U>[] requestToUpdate = _requestsList.Where(i => i.UpdateType.Equals(type)).ToArray();
                foreach (PJ2Request<U> request in requestToUpdate)
                    request.Forced = true;
            }
        }

        /// <summary>
        /// Cancels the subscription service's current read and pending requests, wakes the loop,
        /// and starts or resumes the scheduler if needed before asking the controller to repeat its
        /// last request.
        /// </summary>
        public void ForceLastRequest()
        {
            SDTLogger.Debug($"PJ2SubscriptionSchaduler ForceLastRequest RequestsList.Count = {_requestsList.Count}");
            lock (_requestsListLocker)
            {
                CancelRequest();
                _requestAwait.Set();
                if (!IsStarted)
                    Start();
                if (IsPaused)
                    Resume();

                _subscriptionController.ForceLastRequest();
            }
        }

        /// <summary>
        /// Each pass first sends a pending command, then handles one request node and advances; the
        /// node is kept between passes and becomes null when a request is removed or the end is
        /// reached, which makes the next pass restart at the head.
        /// </summary>
        private void _requestThreadLoop()
        {
            LinkedListNode<PJ2Request<U>> currentRequest = null;
            while (IsStarted)
            {
                if (IsPaused)
                {
                    SDTLogger.Debug($"PJ2SubscriptionSchaduler is paused. Wait {RESPONSE_WAIT_TIMEOUT} milliseconds.");
                    Thread.Sleep(RESPONSE_WAIT_TIMEOUT);
                }
                try
                {
                    // Checked before the pause test below, so a command from SendCommand is still
                    // sent while the scheduler is paused; the subscription service is paused
                    // around it, and the slot is cleared before the caller is released.
                    if (_forceCommand.HasValue)
                    {
                        _subscriptionController.Pause();
                        _writeService.Resume();

                        _forceCommandResponse = _writeService.SendCommandToDevice(
                            _forceCommand.Value.Num,
                            _forceCommand.Value.Arg1,
                            _forceCommand.Value.Arg2,
                            _forceCommand.Value.Name);

                        _forceCommand = null;
                        _forceCmdResetEvent.Set();

                        _subscriptionController.Resume();
                    }
                    
                    if (IsPaused)
                        continue;

                    // A null node means the end of the list, a removed Single request, or a new
                    // start; _restartRead forces a restart even when a node is still held.
                    if (currentRequest == null || _restartRead)
                    {
                        currentRequest = _requestsList.First;
                        if (currentRequest != null)
                            SDTLogger.Debug($"PJ2SubscriptionSchaduler: {currentRequest.Value.UpdateType}");
                        else
                            SDTLogger.Debug($"PJ2SubscriptionSchaduler: currentRequest is null requestList.Count = {_requestsList.Count}");
                        _restartRead = false;
                    }
                    // With an empty list the thread polls every 500 ms, since adding a request
                    // does not signal it.
                    if (currentRequest == null)
                    {
                        SDTLogger.Debug($"PJ2SubscriptionSchaduler: there is no any requests. Wait 500 milliseconds.");
                        Thread.Sleep(TimeSpan.FromMilliseconds(500));
                        continue;
                    }

                    switch (currentRequest.Value.Priority)
                    {
                        case RequestPriority.Single:
                            SDTLogger.Debug($"Priority:Single UpdateType:{currentRequest.Value.UpdateType}");
                            _performRequest(currentRequest.Value);
                            // If the list was replaced during the read, the node belongs to the
                            // old list, so it is only dropped; otherwise every request of this
                            // type is removed. In both cases the null node restarts the next pass
                            // at the head.
                            lock (_requestsListLocker)
                            {
                                if (_requestsListIsChanged)
                                    currentRequest = null;
                                else
                                {
                                    var type = currentRequest.Value.UpdateType;
                                    currentRequest = null;
                                    RemoveRequest(type);
                                }
                            }
                            break;

                        case RequestPriority.EachTime:
                            SDTLogger.Debug($"Priority:EachTime UpdateType:{currentRequest.Value.UpdateType}");
                            _performRequest(currentRequest.Value);
                            // Keeps Generation at zero, since an EachTime request never counts
                            // visits.
                            currentRequest.Value.Generation = 0;
                            break;

                        case RequestPriority.EveryFifth:
                            // Trace: after the first run Generation is 1, and visits take it to 2,
                            // 3 and then 4. At 4 the request runs and resets to 0, and the
                            // increment below makes it 1 again, so in steady state it runs on one
                            // visit out of four.
                            if (currentRequest.Value.Generation >= 4)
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
                            // Same scheme as above with a threshold of 19: Generation runs from 1
                            // to 19, so in steady state it runs on one visit out of nineteen.
                            if (currentRequest.Value.Generation >= 19)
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
                            // Caught by the loop's own handler below and logged; the node is not
                            // advanced in that case.
                            throw new Exception("Unsupported registers request priority");
                    }

                    // Clears the changed flag after any pass, then moves on; Next is null at the
                    // tail, so the next pass restarts at the head.
                    lock (_requestsListLocker)
                    {
                        if (_requestsListIsChanged)
                            _requestsListIsChanged = false;

                        if (currentRequest != null)
                        {
                            currentRequest = currentRequest.Next;
                            SDTLogger.Debug($"PJ2SubscriptionScheduler: currentRequest next: {currentRequest?.Value.UpdateType}");
                        }
                    }
                }
                catch (Exception e)
                {
                    // A failure while sending a command must still release SendCommand, so it gets
                    // SetFailed and the slot is cleared.
                    SDTLogger.Debug($"Exception in requestThreadLoop of PJ2SubscriptionScheduler: {e.Message} {e.StackTrace} InnerException: {e.InnerException}");
                    // The loop goes on after logging; a command that failed releases its caller.
                    if (_forceCommand.HasValue)
                    {
                        _forceCommandResponse = SendCommandResponse.SetFailed;
                        _forceCommand = null;
                        _forceCmdResetEvent.Set();
                    }
                }

            }
            SDTLogger.Debug("PJ2SubscriptionSchaduler is stopped. Exit from loop.");
        }

        /// <summary>
        /// Tries up to three times, sleeping 1 s, 2 s and then 3 s after each failure, 6 s in all
        /// when every try fails, and restarts the write service if it stopped.
        /// </summary>
        private SendCommandResponse _sendCommand(UInt16 command, UInt32 arg1, UInt32 arg2, bool skipWaitForResponse)
        {
            int attempts = 0;
            const int MILLIS_TO_WAIT_TO_RESTART = 1000;
            SendCommandResponse resCommand = SendCommandResponse.SetFailed;
            while (resCommand == SendCommandResponse.SetFailed && attempts < READ_REGISTER_ATTEMPTS)
            {
                resCommand = _writeService.SendCommandToDevice(command, arg1, arg2, skipWaitForResponse);
                if (resCommand == SendCommandResponse.SetFailed)
                {
                    attempts++;
                    Thread.Sleep(attempts * MILLIS_TO_WAIT_TO_RESTART);
                    if (!_writeService.IsStarted)
                        _writeService.Start();
                }
            }
            return resCommand;
        }

        /// <summary>
        /// The command is the read code plus the node address, for example nud 0x12 gives 0x0512; a
        /// byte nud tops out at 0x05FF, so the ushort cast cannot wrap. When the communication type
        /// is the enum's default value, the register path is used; otherwise the LCI path is used.
        /// </summary>
        private Dictionary<string, object> ReadData(U type, byte nud, PJ2IdsDescription param)
        {
            string error = string.Empty;
            UInt16 command = (ushort) (CONTROL_BOX_READ_COMMAND + nud);
            Dictionary<string, object> result = new Dictionary<string, object>();
            UInt64 value = 0;
            if (SDTGlobal.CommunicationType == default(GlobalCommunication.CommunicationTypeEnum))
            {
                // The UInt32 result widens to UInt64 and is boxed as ulong, which
                // DataConverter.Convert needs, because it only converts values that are ulong. On
                // error the result stays empty.
                value = ReadDataExtOpenbus(command, param.ID, param.Size, out error);                                
                if (string.IsNullOrEmpty(error))
                    result.Add(param.Name, value);
            }
            else
            {
                System.Diagnostics.Trace.WriteLine("Read PJ2 Value " + param.Name);
                // Returns the dictionary delivered by the controller, or an empty one on timeout.
                result = ReadDataLCI(type, nud, param.ID, out error);
            }

            return result;
        }

        /// <summary>
        /// Sends the read command, asks for a one-shot read of the response registers, then polls
        /// for up to 7 s while started and not paused. Returns the value with error null, or 0 with
        /// error set to the status or a mismatch message.
        /// </summary>
        private UInt32 ReadDataExtOpenbus(UInt16 command, UInt32 id, byte size, out string error)
        {
            SDTLogger.Debug($"Start read Id={id}");
            lock (_commandResponseLocker)
            {
                // Reset before sending, so a response left over from an earlier read cannot be
                // taken for this one.
                _commandResponse_status = ResponseState.IN_PROGRESS;
                _commandResponse_register = 0;
                _commandResponse_value = 0;
            }
            var send_command_response = _sendCommand(command, id, size, true);
            _readResponse();
            // Gives the first response up to 500 ms; the callback sets _requestAwait when it
            // arrives.
            _requestAwait.WaitOne(RESPONSE_WAIT_TIMEOUT);
            DateTime startTime = DateTime.UtcNow;
            while (IsStarted && !IsPaused)
            {
                if (DateTime.UtcNow - startTime >= TimeSpan.FromSeconds(7))
                    break;

                // Blocks while the scheduler is paused; on a timeout the loop tests its conditions
                // again.
                if (!_pauseAwait.WaitOne(TimeSpan.FromSeconds(35)))
                    continue;

                lock (_commandResponseLocker)
                {
                    if (_commandResponse_status != ResponseState.IN_PROGRESS)
                    {
                        if (_commandResponse_status == ResponseState.DONE_OR_DATA_READY)
                        {
                            // A finished response for another register means an earlier reply was
                            // picked up, so the command and the response read are sent again and
                            // polling continues.
                            if (id == _commandResponse_register)
                                break;
                            SDTLogger.Debug($"Read 16 bit register {id} received response for register {_commandResponse_register}.Trying to resend command");
                            send_command_response = _sendCommand(command, id, size, true);
                            _readResponse();
                        }
                        else
                            break;
                    }
                }
                SDTLogger.Debug($"Read in progress 16 bit registerId={id}");
                _requestAwait.WaitOne(RESPONSE_WAIT_TIMEOUT);
            }


            lock (_commandResponseLocker)
            {
                // Any status other than DONE_OR_DATA_READY is reported as the error text,
                // including IN_PROGRESS when the 7 s limit or a pause ended the polling.
                if (_commandResponse_status != ResponseState.DONE_OR_DATA_READY)
                {
                    SDTLogger.Debug($"Read error {_commandResponse_status} 16 bit registerId={id}");
                    error = _commandResponse_status.ToString();
                    return 0;
                }

                if (id == _commandResponse_register)
                {
                    SDTLogger.Debug($"Read done 16 bit registerId={id}, Value={_commandResponse_value}");
                    error = null;
                    return _commandResponse_value;
                }

                var message = string.Format("16 bit register {0} read Unknown error: expected register number is {0} but got response for register number {1}", id, _commandResponse_register);
                SDTLogger.Debug(message);
                error = message;
                return 0;
            }
        }

        /// <summary>
        /// One-shot, Single-priority read of the three response registers; the results come back
        /// through _openbusProvider_CommandResponseReady.
        /// </summary>
        private void _readResponse()
        {
            _subscriptionController.RequestRegistersAsync(
                _commandResponseType, _commandResponseRegisters,
                RequestPriority.Single, SDTSubscriptionMode.OneShot,
                _openbusProvider_CommandResponseReady
            );
        }
        /// <summary>
        /// Unboxes each value as ulong, then truncates it to 32 bits. The status is bits 14 and 15
        /// of the flags word, for example 0x4000 gives 1, DONE_OR_DATA_READY, and 0x8000 gives 2,
        /// REQUEST_REJECTED.
        /// </summary>
        private void _openbusProvider_CommandResponseReady(U type, Dictionary<string, object> values)
        {
            lock (_commandResponseLocker)
            {
                UInt32 flags = (UInt32)(UInt64)values[_commandResponseRegisters[0]];
                UInt32 register = (UInt32)(UInt64)values[_commandResponseRegisters[1]];
                UInt32 value = (UInt32)(UInt64)values[_commandResponseRegisters[2]];

                _commandResponse_status = (ResponseState)((flags >> 14) & 0x03);
                _commandResponse_register = register;
                _commandResponse_value = value;
            }

            // Set outside the lock to wake ReadDataExtOpenbus, which then reads the fields under
            // the same lock.
            _requestAwait.Set();
        }

        /// <summary>
        /// Raises RequestSent, waits up to 15 s for the pause event, issues the request on the path
        /// set by the communication type and IsCommand, then waits up to 10 s for the data-ready
        /// signal. Exceptions are logged, not rethrown, so the loop goes on.
        /// </summary>
        private void _performRequest(PJ2Request<U> request)
        {
            try
            {
                bool hasSemaphore;

                if (RequestSent != null)
                {
                    CustomEventArgs<string> eventArgs = new CustomEventArgs<string>(string.Format("Request sent {0} ", request.UpdateType));
                    RequestSent(this, eventArgs);
                }
                
                hasSemaphore = _pauseAwait.WaitOne(TimeSpan.FromSeconds(15));
               
                // Still paused after 15 s, so the request is skipped for this visit.
                if (!hasSemaphore)
                    return;
                if (SDTGlobal.CommunicationType == default(GlobalCommunication.CommunicationTypeEnum))
                {
                    if (request.IsCommand)
                    {
                        // Synchronous: it reads each parameter and raises the data-ready callback
                        // itself, so _requestAwait is already set when the wait below begins.
                        PerfomCommandRequest(request);
                    }
                    else
                    {
                        // All names of a request must share one protocol; Openbus names go through
                        // a frame request, Extended Openbus names through a continuous register
                        // request.
                        switch (_getProtocol(request.RegisterOrFrameNames, request.UpdateType))
                        {
                            case RegisterProtocol.ExtendedOpenbus:
                                _subscriptionController.RequestRegistersAsync(
                                    request.UpdateType, request.RegisterOrFrameNames,
                                    RequestPriority.EachTime, SDTSubscriptionMode.Continuous,
                                    _dataReadyCallback
                                );
                                break;

                            case RegisterProtocol.Openbus:
                                _subscriptionController.RequestFramesAsync(request.UpdateType, request.RegisterOrFrameNames, _dataReadyCallback);
                                break;
                        }
                    }
                }
                else
                {
                    if (request.IsCommand)
                    {
                        // Names take the form "nad.name": for example "5.Name" gives nad 5 and,
                        // with the ID from _pj2Ids, the string "NID#34.NAD#5.ParamId#<id>", since
                        // 0x22 formats as 34. Names with a non-numeric nad or an unknown parameter
                        // are skipped.
                        byte nid = 0x22;
                        var udsIdentifiersToSend = new List<string>();
                        foreach (string rname in request.RegisterOrFrameNames.TakeWhile(x => IsStarted))
                        {
                            byte nad = 0;
                            // A name without a dot gives -1 here, and Substring then throws; the
                            // exception is caught by this method's handler.
                            int pointLocation = rname.IndexOf('.');
                            if (!byte.TryParse(rname.Substring(0, pointLocation), out nad))
                                continue;
                            string paramName = rname.Substring(pointLocation + 1);
                            var itemToRead = _pj2Ids.FirstOrDefault(i => i.Name == paramName);
                            if (itemToRead == null)
                                continue;
                            udsIdentifiersToSend.Add(string.Format("NID#{0}.NAD#{1}.ParamId#{2}", nid, nad, itemToRead.ID));
                        }

                        // If the returned keys keep this NID/NAD/ParamId form, _dataReadyCallback
                        // maps them back to parameter names.
                        _subscriptionController.RequestUDSListAsync(request.UpdateType,
                            udsIdentifiersToSend.ToArray(),
                            _dataReadyCallback);
                    }
                    else
                        _subscriptionController.RequestRegistersAsync(
                        request.UpdateType, request.RegisterOrFrameNames,
                        RequestPriority.EachTime, SDTSubscriptionMode.Continuous,
                        _dataReadyCallback);
                }
                // Ends early when _dataReadyCallback, or a pause or stop signal, sets the event; a
                // timeout is only logged.
                hasSemaphore = _requestAwait.WaitOne(TimeSpan.FromSeconds(10));

                if (!hasSemaphore)
                {
                    SDTLogger.Debug("SubscriptionScheduler.PerformRequest request was not recieved");
                    return;
                }
            }
            catch (Exception e)
            {
                SDTLogger.Debug("SubscriptionScheduler.PerformRequest Exception:", e);
            }
        }

        /// <summary>
        /// Reads each "nad.name" parameter one after another through ReadData and merges the
        /// results into one accumulator keyed by parameter name, then delivers it through
        /// _dataReadyCallback. TakeWhile stops the reads once the scheduler stops.
        /// </summary>
        private void PerfomCommandRequest(PJ2Request<U> request)
        {
            int attempts = 0;
            SubscriptionAccumulator<U, D> accumulator =
                new SubscriptionAccumulator<U, D>(
                    request.UpdateType,
                    request.RegisterOrFrameNames,
                    false,
                    false,
                    null
                );

            foreach (string rname in request.RegisterOrFrameNames.TakeWhile(x => IsStarted))
            {
                byte nad = 0;
                int pointLocation = rname.IndexOf('.');
                // Names without a numeric nad before the dot are skipped; a name with no dot makes
                // Substring throw, which _performRequest catches.
                if (!byte.TryParse(rname.Substring(0, pointLocation), out nad))
                    continue;
                string paramName = rname.Substring(pointLocation + 1);
                var itemToRead = _pj2Ids.FirstOrDefault(i => i.Name == paramName);
                if (itemToRead == null)
                    continue;
                Dictionary<string, object> values = ReadData(request.UpdateType, nad, itemToRead);
                if (values != null)
                {
                    foreach (var value in values)
                    {
                        // Part suffixes keep only one digit after "_part". Keys carry no NAD, so
                        // a name read from two addresses keeps the later value; a duplicate part
                        // makes Add throw, which the part branch catches.
                        if (value.Key.Contains("_errorCode"))
                            accumulator.Accumulator[paramName + "_errorCode"] = value.Value;
                        else if (value.Key.Contains("_part"))
                        {
                            // Example: a key "Name_part2" gives the index just after "_part",
                            // takes "2" and stores "Name_part2"; a key ending in "_part" makes
                            // Substring throw and is only logged.
                            int partIndex = value.Key.IndexOf("_part") + "_part".Length;
                            try
                            {
                                string partNumber = value.Key.Substring(partIndex, 1);
                                accumulator.Accumulator.Add(paramName + "_part" + partNumber, value.Value);
                            }
                            catch (Exception ex)
                            {
                                SDTLogger.Debug("Pj2SubscriptionSchaduler try find num of value part. Exception occured:" + ex.Message);
                            }
                        }
                        else
                            accumulator.Accumulator[paramName] = value.Value;
                    }
                }
            }
            // When the scheduler has stopped, the data is not delivered, but _requestAwait is
            // still set so the wait in _performRequest ends.
            if (IsStarted && attempts == 0)
                _dataReadyCallback(request.UpdateType, accumulator.Accumulator);
            else
                _requestAwait.Set();
        }

        /// <summary>
        /// Throws on an empty list or on names of mixed protocols, and the dictionary lookup throws
        /// for a name it does not hold; _performRequest catches all of these.
        /// </summary>
        private RegisterProtocol _getProtocol(string[] registerOrFrameNames, U updateType)
        {
            if (registerOrFrameNames.Length == 0)
                throw new Exception(string.Format("SubscriptionScheduler Request {0}: Empty Registers list", updateType));

            RegisterProtocol protocol = _xmlRegistersList.RegistersList[registerOrFrameNames[0]];
            for (int i = 1; i < registerOrFrameNames.Length; i++)
                if (protocol != _xmlRegistersList.RegistersList[registerOrFrameNames[i]])
                    throw new Exception(string.Format("SubscriptionScheduler Request {0}: Registers list has to contain items of one type (Openbus™ or Extended Openbus™)", updateType));

            return protocol;
        }

        /// <summary>
        /// Only the first key is tested, so a dictionary in UDS form is renamed as a whole. An
        /// empty dictionary makes First throw, which is caught, and the finally block releases the
        /// waiting request in every case.
        /// </summary>
        private void _dataReadyCallback(U type, Dictionary<string, object> values)
        {
            string masterRegexp = @"NID#(\d+).NAD#(\d+)\.ParamId#(\d+)";
            try
            {
                if (Regex.Match(values.Keys.First(), masterRegexp).Success)
                    values = ConvertToNamedDictionary(values);
                SDTLogger.Debug($"PJ2SubscriptionSchaduler: DataReady callback: {String.Join(", ", values.Select(x => $"{x.Key} = {x.Value}"))}");
                if (RequestDataReady != null)
                    RequestDataReady(this, DataConverter.Convert<U, D>(type, values));
            }
            catch (Exception e)
            {
                SDTLogger.Debug("SubscriptionScheduler.DataReadyCallback Exception:", e);
            }
            finally
            {
                // Respond that request has been processed.
                _requestAwait.Set();
            }
        }

        /// <summary>
        /// Error-code keys and IDs missing from _pj2Ids are dropped. When the same parameter ID
        /// comes from several NADs, the first one in enumeration order is kept and the rest are
        /// ignored.
        /// </summary>
        private Dictionary<string, object> ConvertToNamedDictionary(Dictionary<string, object> values)
        {
            string masterRegexp = @"NID#(\d+).NAD#(\d+)\.ParamId#(\d+)";
            Dictionary<string, object> result = new Dictionary<string, object>();
            foreach (KeyValuePair<string, object> pair in values)
            {
                if (pair.Key.EndsWith("_errorCode"))
                    continue;
                var match = Regex.Match(pair.Key, masterRegexp);
                if (match.Success)
                {
                    uint nid = uint.Parse(match.Groups[1].Value);
                    uint nad = uint.Parse(match.Groups[2].Value);
                    uint paramId = uint.Parse(match.Groups[3].Value);
                    var item = _pj2Ids.FirstOrDefault(i => i.ID == paramId);
                    if (item != null && !result.ContainsKey(item.Name))
                    {
                        result.Add(item.Name, pair.Value);
                    }
                }
            }
            return result;
        }
        /// <summary>
        /// Pauses the write service so only the subscription service talks to the device, then
        /// polls every 100 ms for up to 3 s, or until the scheduler stops. On a timeout it returns
        /// an empty dictionary with the error "Timeout error".
        /// </summary>
        protected Dictionary<string, object> ReadDataLCI(U type, UInt16 nad, UInt32 id, out string error)
        {
            Dictionary<string, object> result = new Dictionary<string, object>();
            bool resultRetrieved = false;
            error = string.Empty;
            TimeSpan timeout = TimeSpan.FromSeconds(3);

            SDTLogger.Debug($"PJ2SubscriptionSchaduler: Start read by LCI Id={id}");
            _writeService.Pause();
            _subscriptionController.Resume();
            _subscriptionController.RequestUDSAsync(type, nad, id, (a, values) =>
            {
                SDTLogger.Debug($"PJ2SubscriptionSchaduler: Recieved result for nad={nad} param={id}");
                resultRetrieved = true;
                // The callback replaces the result dictionary, so the caller gets the controller's
                // dictionary as delivered.
                result = values;
            });
            DateTime startTime = DateTime.UtcNow;
            while (!resultRetrieved && DateTime.UtcNow - startTime < timeout && IsStarted)
            {
                System.Threading.Thread.Sleep(100);
            }
            if (!resultRetrieved)
            {
                error = "Timeout error";
            }

            return result;
        }

        /// <summary>
        /// Stops the subscription service's current read and then drops its pending requests; this
        /// scheduler's own list is left as it is.
        /// </summary>
        public void CancelRequest()
        {
            _subscriptionController.BreakReadData();
            _subscriptionController.RemoveAllRequests();
        }

        public void SetPowerRequest(bool powerRequest)
        {
            _subscriptionController.SetPowerRequest(powerRequest);
        }
    }
}
