/*
 * Shows live actuator readings for up to twelve channels by subscribing to per-channel register
 * polls through a subscription scheduler and turning each data-ready event into values for the
 * view. Initialization sets the actuator count from the external channel flags. It then either
 * polls the work registers of channels 1–4 and switches a channel's other requests on or off by
 * its work value, or waits for channel detection and subscribes every active channel in full.
 * Status updates fill a per-channel direction array. While any channel moves In or Out, the data,
 * work, extended and error requests of channels 1–8 are taken out of the scheduler and kept aside,
 * then added back once all channels stop; _locker guards that storage, the movement flag and the
 * connected flags. A confirmed actuator replacement runs ResetData on a BackgroundWorker, which
 * pauses polling, sends a command through the writer, forces a work poll and resumes.
 */
using RenviNix.Helpers;
using Calvoro.CB.SDT.SDK;
using Calvoro.CB.SDT.SDK.Communication.Core;
using Calvoro.CB.SDT.SDK.Communication.Services.CO.Commands;
using Calvoro.CB.SDT.SDK.Communication.Services.Subscription;
using Calvoro.CB.SDT.SDK.Communication.Types;
using Calvoro.CB.SDT.SDK.Controls;
using Calvoro.CB.SDT.SDK.Logging;
using Calvoro.CB.SDT.SDK.MVP;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;

namespace RenviNix.Tabs.Actuators
{
    public class ActuatorsPresenter : Presenter<ActuatorsView>
    {
        /// <summary>
        /// Format strings for enum member names; GetUpdateTypeForActuator fills in the 1-based
        /// channel number and parses the result, so every channel used must have a matching
        /// MELVALINUpdateType member.
        /// </summary>
        private const string WorkRegisterString = "Ch{0}Work";
        private const string DataRegisterString = "Ch{0}Data";
        private const string ExtendDataRegisterString = "Ch{0}ExtendData";
        private const string StatusRegisterString = "Ch{0}Status";
        private const string ErrorRegisterString = "Ch{0}Errors";
        /// <summary>
        /// Passed as the selected ID in ResetData only for actuators 5 and above; the first four
        /// send 0.
        /// </summary>
        private const uint ClearActuatorDataID = 65282;
        /// <summary>
        /// Indexed by cmdInd in ResetData: index 0 for actuators 1–4, index 1 for the rest. Each
        /// entry is matched with Contains against command names, not by equality.
        /// </summary>
        private readonly string[] ReplaceCommandNames = new string[] { "ReplaceActuator", "UDS_rctl start" };

        private PJ2SubscriptionScheduler<MELVALINUpdateType, MELVALINDataValueType> _controller;
        private COWriteService _writer;
        private BackgroundWorker _saveDataWorker;
        private DialogService _dialogService;
        /// <summary>
        /// Starts at 4 and is raised to 6, 8, 10 or 12 in OnInitialized; it sets the length of
        /// _chStatus.
        /// </summary>
        private int _actuatorCount = 4;
        private bool _actuatorMovementStarted;
        /// <summary>
        /// Indexed by actuator number minus one; 12 slots cover the largest count. Set in
        /// AddRequestsForActuator and cleared in RemoveRequestsForActuator under _locker, so a
        /// channel's requests are added or removed only once per state change.
        /// </summary>
        private bool[] _actuatorIsConnected = new bool[12];
        /// <summary>
        /// One direction per actuator, written by status updates and scanned by StartOrStopMovement
        /// to decide whether polling is reduced.
        /// </summary>
        private DirectionStatus[] _chStatus;
        /// <summary>
        /// Status types are not in this list, so status polling continues during movement and
        /// StartOrStopMovement can still see when all channels stop. Only channels 1–8 appear here.
        /// </summary>
        private readonly MELVALINUpdateType[] _tempRequestsTypes = { MELVALINUpdateType.Ch1Data, MELVALINUpdateType.Ch2Data, MELVALINUpdateType.Ch3Data, MELVALINUpdateType.Ch4Data, MELVALINUpdateType.Ch5Data, MELVALINUpdateType.Ch6Data, MELVALINUpdateType.Ch7Data, MELVALINUpdateType.Ch8Data,
                                                         MELVALINUpdateType.Ch1Work, MELVALINUpdateType.Ch2Work, MELVALINUpdateType.Ch3Work, MELVALINUpdateType.Ch4Work, MELVALINUpdateType.Ch5Work, MELVALINUpdateType.Ch6Work, MELVALINUpdateType.Ch7Work, MELVALINUpdateType.Ch8Work,
                                                         MELVALINUpdateType.Ch1ExtendData, MELVALINUpdateType.Ch2ExtendData,MELVALINUpdateType.Ch3ExtendData, MELVALINUpdateType.Ch4ExtendData, MELVALINUpdateType.Ch5ExtendData, MELVALINUpdateType.Ch6ExtendData, MELVALINUpdateType.Ch7ExtendData, MELVALINUpdateType.Ch8ExtendData,
                                                         MELVALINUpdateType.Ch1Errors,MELVALINUpdateType.Ch2Errors, MELVALINUpdateType.Ch3Errors, MELVALINUpdateType.Ch4Errors, MELVALINUpdateType.Ch5Errors, MELVALINUpdateType.Ch6Errors, MELVALINUpdateType.Ch7Errors, MELVALINUpdateType.Ch8Errors};
        /// <summary>
        /// Holds whatever the scheduler returned for each removed type during movement, so the same
        /// requests can be re-added when movement stops.
        /// </summary>
        private readonly List<PJ2Request<MELVALINUpdateType>> _tempRequestsStorage = new List<PJ2Request<MELVALINUpdateType>>();
        private readonly object _locker = new object();
        /// <summary>
        /// True when channels are switched on by polling their work registers rather than by
        /// channel detection; it changes how Work updates are handled.
        /// </summary>
        private bool _activateChannelsByWork;
        /// <summary>
        /// These three handlers are kept in fields so Dispose can detach the same delegate
        /// instances that InitSaveDataWorker attached.
        /// </summary>
        private DoWorkEventHandler doWorkEventHandler;
        private ProgressChangedEventHandler progressChangedEventHandler;
        private RunWorkerCompletedEventHandler runWorkerCompletedEventHandler;

        public override void OnInitialized(ServiceLocator serviceLocator, DialogService dialogService)
        {
            _dialogService = dialogService;
            _controller = serviceLocator.GetService<PJ2SubscriptionScheduler<MELVALINUpdateType, MELVALINDataValueType>>();
            _controller.ResumeAutomatically = true;

            _writer = serviceLocator.GetService<COWriteService>();

            View.ReplaceButtonClicked += View_ReplaceButtonClicked;

            // ResetData becomes the worker's DoWork action, and its bool result is passed to
            // CompleteSaveData.
            InitSaveDataWorker(ResetData);

            // Work polls for channels 1–4; this list is added to the scheduler only on the old
            // framework interface.
            var channelReqList = new List<PJ2Request<MELVALINUpdateType>>()
            {
                new PJ2Request<MELVALINUpdateType>(MELVALINUpdateType.Ch1Work, RequestPriority.EveryFifth),
                new PJ2Request<MELVALINUpdateType>(MELVALINUpdateType.Ch2Work, RequestPriority.EveryFifth),
                new PJ2Request<MELVALINUpdateType>(MELVALINUpdateType.Ch3Work, RequestPriority.EveryFifth),
                new PJ2Request<MELVALINUpdateType>(MELVALINUpdateType.Ch4Work, RequestPriority.EveryFifth),
            };
            // The highest defined pair wins. For example, if only flag 2 or 3 is set the count is
            // 8; if none of flags 0–7 is set it stays 4.
            if (SDTGlobal.ExternalChannelDefined[6] || SDTGlobal.ExternalChannelDefined[7])
                _actuatorCount = 12;
            else if (SDTGlobal.ExternalChannelDefined[4] || SDTGlobal.ExternalChannelDefined[5])
                _actuatorCount = 10;
            else if (SDTGlobal.ExternalChannelDefined[2] || SDTGlobal.ExternalChannelDefined[3])
                _actuatorCount = 8;
            else if (SDTGlobal.ExternalChannelDefined[0] || SDTGlobal.ExternalChannelDefined[1])
                _actuatorCount = 6;


            if (_actuatorCount > 4)
            {
                // Called only when channels beyond the first four exist.
                _controller.InitPj2Params(CommandParamsHelper.Pj2IdList);
            }

            _controller.RequestDataReady += _controller_RequestDataReady;
            // Sized after the count is final, so status updates must give a channel index below
            // _actuatorCount.
            _chStatus = new DirectionStatus[_actuatorCount];

            // The old interface always uses work-based activation; otherwise channel detection
            // decides, now or when the event fires.
            if (SDTGlobal.FrameworkInterface == FrameworkInterfaceType.Old)
            {
                _controller.AddRequest(channelReqList);
                _activateChannelsByWork = true;
            }
            else
            {
                // If detection has already happened it is handled at once; otherwise the handler
                // waits for the event and then detaches itself.
                if (SDTGlobal.ActivatedChannels != ActiveChannels.NotActivated)
                    OnChannelsDetected();
                else
                    SDTGlobal.ChannelsDetected += OnChannelsDetected;
            }
        }


        /// <summary>
        /// Detaches first so the handler runs only once. With no activated channels or the old
        /// interface it switches to work-based activation and adds nothing here. Otherwise each
        /// active channel gets its full request set, including work, plus a view row at its
        /// zero-based index.
        /// </summary>
        private void OnChannelsDetected()
        {
            SDTGlobal.ChannelsDetected -= OnChannelsDetected;
            _activateChannelsByWork = (SDTGlobal.ActivatedChannels == ActiveChannels.None || SDTGlobal.FrameworkInterface == FrameworkInterfaceType.Old);
            if (_activateChannelsByWork) return;
            foreach (var num in ActuatorDataHelper.GetActiveChannels())
            {
                AddRequestsForActuator(num, true);
                    // The foreach variable is fresh on each iteration, so each queued lambda adds
                    // the row for its own channel.
                    View.BeginInvoke(new MethodInvoker(() => View.AddActuator(num - 1)));
                

            }
        }

        public override void OnActivated()
        {
            SDTLogger.Debug("ActuatorsPresenter: OnActivated");
            _controller.ForceLastRequest();
        }

        /// <summary>
        /// Runs only while the tab is active. The flag under _locker makes repeated calls during
        /// one movement no-ops. Each listed type's requests are saved and then removed from the
        /// scheduler, leaving mainly status polling running.
        /// </summary>
        private void ActuatorMovementStarted()
        {
            if (!IsActive) return;
            lock (_locker)
            {
                if (_actuatorMovementStarted) return;
                _actuatorMovementStarted = true;
                SDTLogger.Debug("ActuatorPresenter: Actuator Movement Started");
                foreach (var c in _tempRequestsTypes)
                {
                    // The request data is read before RemoveRequest drops the type, so
                    // ActuatorMovementStopped can add the same entries back.
                    _tempRequestsStorage.AddRange(_controller.GetRequestData(c));
                    _controller.RemoveRequest(c);
                }
            }

        }

        /// <summary>
        /// The mirror of ActuatorMovementStarted: it acts only if a movement was recorded, restores
        /// every saved request in one AddRequest call and empties the storage.
        /// </summary>
        private void ActuatorMovementStopped()
        {
            if (!IsActive) return;
            lock (_locker)
            {
                if (!_actuatorMovementStarted) return;
                _actuatorMovementStarted = false;
                SDTLogger.Debug("ActuatorPresenter: Actuator Movement Stopped");
                _controller.AddRequest(_tempRequestsStorage);
                // Clearing after the add lets the next movement start with empty storage, so
                // requests are not restored twice.
                _tempRequestsStorage.Clear();
            }
        }

        /// <summary>
        /// Pausing and cancelling stop polling while the tab is hidden. The IsActive checks in the
        /// handlers ignore any event that still arrives.
        /// </summary>
        public override void OnDeactivated()
        {
            SDTLogger.Debug("ActuatorsPresenter: OnDeactivated");
            _controller.Pause();
            _controller.CancelRequest();
        }

        /// <summary>
        /// The local result is captured by both the DoWork and the RunWorkerCompleted lambdas.
        /// DoWork sets it on the worker thread, and the completion handler reads it after the work
        /// ends. BackgroundWorker raises ProgressChanged and RunWorkerCompleted on the
        /// synchronization context where the work was started.
        /// </summary>
        protected void InitSaveDataWorker(Func<object, bool> saveAction)
        {
            _saveDataWorker = new BackgroundWorker();
            var result = false;
            doWorkEventHandler = (sender, e) =>
            {
                result = saveAction(e.Argument);
            };
            progressChangedEventHandler = (sender, e) => _dialogService.UpdateProgress(e.ProgressPercentage);
            runWorkerCompletedEventHandler = (sender, e) => _dialogService.CompleteSaveData(result);

            _saveDataWorker.DoWork += doWorkEventHandler;
            // Needed for the ReportProgress call in ResetData; BackgroundWorker throws on
            // ReportProgress without it.
            _saveDataWorker.WorkerReportsProgress = true;
            _saveDataWorker.ProgressChanged += progressChangedEventHandler;
            _saveDataWorker.RunWorkerCompleted += runWorkerCompletedEventHandler;
        }

        /// <summary>
        /// Two confirmations are needed before a reset. The event parameter is the 1-based actuator
        /// number and is passed on to ResetData as the worker argument. RunWorkerAsync throws
        /// InvalidOperationException if a previous reset is still running.
        /// </summary>
        private void View_ReplaceButtonClicked(object sender, CustomEventArgs<int> e)
        {
            if (_dialogService.ShowSaveDialog(SaveDataDialog.DialogType.ReplacedActuator) == DialogResult.OK)
            {
                if (_dialogService.ShowSaveDialog(SaveDataDialog.DialogType.SureResetData) == DialogResult.OK)
                {
                    _saveDataWorker.RunWorkerAsync(e.Paremeter);
                    _dialogService.AddCompleteMessage("Please be aware. Actuator statistics will be updated in the view after next usage of the actuator.");
                    _dialogService.ShowProgressDialog("Resetting", false);
                }
            }
        }

        /// <summary>
        /// Runs on the worker thread. Polling is paused and the writer resumed for the send;
        /// afterwards the writer is paused and polling resumed whether or not the command was found
        /// or succeeded.
        /// </summary>
        private bool ResetData(object param)
        {
            var result = SendCommandResponse.SetFailed;
            int actNum = (int)param;
            _controller.Pause();
            _writer.Resume();
            uint cmdInd = 0;
            uint channels = 0;

            uint selectedID = 0;

            // Example: actNum 3 gives channels = 1 << 2 = 4 as a bit mask, cmdInd 0 and selectedID
            // 0. actNum 7 gives cmdInd 1, channels = 7 as a plain number and selectedID =
            // ClearActuatorDataID.
            if (actNum < 5) // one of the first 4 actuators is called to be reset
            {
                channels |= (uint)(1 << (actNum - 1));
            }
            else
            {
                // changing index
                cmdInd = 1;
                channels = (uint)actNum; 
                selectedID = ClearActuatorDataID;
            }

            // Takes the first command whose name contains the chosen text. If none matches, result
            // stays SetFailed and the method still finishes its cleanup.
            var command = CommandsHelper.CommandsList.FirstOrDefault(x => x.Name.Contains(ReplaceCommandNames[cmdInd]));
            if (command != null)
            {
                result = _writer.SendCommandToDevice(command.Command, channels, selectedID, command.Name);
            }
            // Reported before returning so the progress dialog reaches 100 even when the send
            // failed.
            _saveDataWorker.ReportProgress(100);
            _writer.Pause();
            // Requests a fresh work value for the reset actuator right away; Enum.Parse throws if
            // there is no ChNWork member for actNum.
            _controller.ForceRequest(GetUpdateTypeForActuator((uint)actNum, WorkRegisterString));
            _controller.Resume();
            // Only Done counts as success; any other response returns false to CompleteSaveData.
            return result == SendCommandResponse.Done;
        }

        /// <summary>
        /// Every view change goes through View.BeginInvoke, so the view is updated on its own
        /// thread while this handler returns at once.
        /// </summary>
        private void _controller_RequestDataReady(object sender, RequestDataReadyArgs<MELVALINUpdateType, MELVALINDataValueType> e)
        {
            if (!IsActive) return;
            var requestIdentifier = e.UpdateType;
            // The actuator number from the enum name becomes a zero-based index; the Work case
            // adds one back when it calls the request helpers.
            var chNum = ActuatorDataHelper.GetActuatorNum(requestIdentifier.ToString()) - 1;
            // If any error value is present, the whole update goes to UpdateWithError and its
            // numeric values are ignored.
            if (e.ErrorValues.Count > 0)
            {
                UpdateWithError(e.UpdateType, chNum, e.ErrorValues);
                return;
            }

            switch (e.UpdateType)
            {
                // Channels 1–4 decode direction with GetDirectionStatus and channels 5–12 with
                // GetPJ2DirectionStatus, matching the pj2 flag that AddRequestsForActuator sets
                // for actuators above 4.
                case MELVALINUpdateType.Ch1Status:
                case MELVALINUpdateType.Ch2Status:
                case MELVALINUpdateType.Ch3Status:
                case MELVALINUpdateType.Ch4Status:
                    _chStatus[chNum] = ActuatorDataHelper.GetDirection(ActuatorDataHelper.GetDirectionStatus(e.UintValues[MELVALINDataValueType.DirectionStatus]));
                    View.BeginInvoke(
                        new MethodInvoker(() =>
                        {
                            View.UpdatePosition(chNum, e.DoubleValues[MELVALINDataValueType.DirectionPosition]);
                            View.UpdateDirection(chNum, _chStatus[chNum]);
                        }));
                    
                    // Each status update re-checks all channels, so polling is reduced or restored
                    // as soon as the combined movement state changes.
                    StartOrStopMovement();
                    return;
                case MELVALINUpdateType.Ch5Status:
                case MELVALINUpdateType.Ch6Status:
                case MELVALINUpdateType.Ch7Status:
                case MELVALINUpdateType.Ch8Status:
                case MELVALINUpdateType.Ch9Status:
                case MELVALINUpdateType.Ch10Status:
                case MELVALINUpdateType.Ch11Status:
                case MELVALINUpdateType.Ch12Status:
                    _chStatus[chNum] = ActuatorDataHelper.GetDirection(ActuatorDataHelper.GetPJ2DirectionStatus(e.UintValues[MELVALINDataValueType.DirectionStatus]));
                    View.BeginInvoke(
                        new MethodInvoker(() =>
                        {
                            View.UpdatePosition(chNum, e.DoubleValues[MELVALINDataValueType.DirectionPosition]);
                            View.UpdateDirection(chNum, _chStatus[chNum]);
                        }));
                    
                    StartOrStopMovement();
                    return;
                case MELVALINUpdateType.Ch1Work:
                case MELVALINUpdateType.Ch2Work:
                case MELVALINUpdateType.Ch3Work:
                case MELVALINUpdateType.Ch4Work:
                case MELVALINUpdateType.Ch5Work:
                case MELVALINUpdateType.Ch6Work:
                case MELVALINUpdateType.Ch7Work:
                case MELVALINUpdateType.Ch8Work:
                case MELVALINUpdateType.Ch9Work:
                case MELVALINUpdateType.Ch10Work:
                case MELVALINUpdateType.Ch11Work:
                case MELVALINUpdateType.Ch12Work:
                    var workValues = new Dictionary<MELVALINDataValueType, double>();
                    // Work is WorkIn plus WorkOut added as uint and stored as double; for example
                    // 120 and 80 give 200.
                    workValues.Add(MELVALINDataValueType.Work, (e.UintValues[MELVALINDataValueType.WorkIn] + e.UintValues[MELVALINDataValueType.WorkOut]));

                    // In work-activation mode a positive work value adds the channel's other
                    // requests, leaving out work because it is already polled, and zero removes
                    // them. The work poll itself keeps running, so the channel can come back
                    // later. A negative value cannot occur because both parts are uint.
                    if (_activateChannelsByWork)
                    {
                        if (workValues[MELVALINDataValueType.Work] > 0)
                        {
                            AddRequestsForActuator(chNum + 1, false);
                        }
                        else if (workValues[MELVALINDataValueType.Work] == 0)
                        {
                            RemoveRequestsForActuator(chNum + 1);
                        }

                        View.BeginInvoke(
                            new MethodInvoker(() => View.UpdateActuatorWork(chNum, workValues)));
                    }
                    else
                        View.BeginInvoke(
                            new MethodInvoker(() => View.UpdateActuatorData(chNum, workValues)));
                    return;

                case MELVALINUpdateType.Ch1Data:
                case MELVALINUpdateType.Ch2Data:
                case MELVALINUpdateType.Ch3Data:
                case MELVALINUpdateType.Ch4Data:
                case MELVALINUpdateType.Ch5Data:
                case MELVALINUpdateType.Ch6Data:
                case MELVALINUpdateType.Ch7Data:
                case MELVALINUpdateType.Ch8Data:
                case MELVALINUpdateType.Ch9Data:
                case MELVALINUpdateType.Ch10Data:
                case MELVALINUpdateType.Ch11Data:
                case MELVALINUpdateType.Ch12Data:
                    var dataValues = new Dictionary<MELVALINDataValueType, double>();
                    // Overload combines both directions, while the two activation counts are
                    // passed separately.
                    dataValues.Add(MELVALINDataValueType.Overload, (e.UintValues[MELVALINDataValueType.OverloadIn] + e.UintValues[MELVALINDataValueType.OverloadOut]));
                    dataValues.Add(MELVALINDataValueType.ActivationIn, (e.UintValues[MELVALINDataValueType.ActivationIn]));
                    dataValues.Add(MELVALINDataValueType.ActivationOut, (e.UintValues[MELVALINDataValueType.ActivationOut]));
                    View.BeginInvoke(
                        new MethodInvoker(() => View.UpdateActuatorData(chNum, dataValues)));
                    return;

                case MELVALINUpdateType.Ch1ExtendData:
                case MELVALINUpdateType.Ch2ExtendData:
                case MELVALINUpdateType.Ch3ExtendData:
                case MELVALINUpdateType.Ch4ExtendData:
                case MELVALINUpdateType.Ch5ExtendData:
                case MELVALINUpdateType.Ch6ExtendData:
                case MELVALINUpdateType.Ch7ExtendData:
                case MELVALINUpdateType.Ch8ExtendData:
                case MELVALINUpdateType.Ch9ExtendData:
                case MELVALINUpdateType.Ch10ExtendData:
                case MELVALINUpdateType.Ch11ExtendData:
                case MELVALINUpdateType.Ch12ExtendData:
                    var doubleExtValues = new Dictionary<MELVALINDataValueType, double>();
                    // Starts from every double value in the update; Dictionary.Add below throws if
                    // those values already contain AccDuration or ActuatorReplacementsCount.
                    doubleExtValues = e.DoubleValues.ToDictionary(v => v.Key, v => v.Value);
                    doubleExtValues.Add(MELVALINDataValueType.AccDuration, (e.UintValues[MELVALINDataValueType.AccDurationIn] + e.UintValues[MELVALINDataValueType.AccDurationOut]));
                    doubleExtValues.Add(MELVALINDataValueType.ActuatorReplacementsCount, (e.UintValues[MELVALINDataValueType.ActuatorReplacementsCount]));
                    View.BeginInvoke(
                        new MethodInvoker(() => View.UpdateExtendedActuatorData(chNum, doubleExtValues)));
                    return;

                case MELVALINUpdateType.Ch1Errors:
                case MELVALINUpdateType.Ch2Errors:
                case MELVALINUpdateType.Ch3Errors:
                case MELVALINUpdateType.Ch4Errors:
                case MELVALINUpdateType.Ch5Errors:
                case MELVALINUpdateType.Ch6Errors:
                case MELVALINUpdateType.Ch7Errors:
                case MELVALINUpdateType.Ch8Errors:
                case MELVALINUpdateType.Ch9Errors:
                case MELVALINUpdateType.Ch10Errors:
                case MELVALINUpdateType.Ch11Errors:
                case MELVALINUpdateType.Ch12Errors:
                    var errorValues = new Dictionary<MELVALINDataValueType, double>();
                    // The three error counters are added into one total; for example 2, 0 and 5
                    // give 7.
                    errorValues.Add(MELVALINDataValueType.ActuatorErrorSum, (e.UintValues[MELVALINDataValueType.ActuatorError1Count] + e.UintValues[MELVALINDataValueType.ActuatorError2Count] + e.UintValues[MELVALINDataValueType.ActuatorError3Count]));
                    View.BeginInvoke(
                        new MethodInvoker(() => View.UpdateErrors(chNum, errorValues)));
                    return;
            }
        }

        /// <summary>
        /// num is the zero-based channel index. The dictionary passed in is the event's ErrorValues
        /// and is changed in place. Each case copies an error text onto the combined key the view
        /// shows, such as Work or Overload, before handing the whole dictionary to the view.
        /// </summary>
        private void UpdateWithError(MELVALINUpdateType updateType, uint num, Dictionary<MELVALINDataValueType, string> errors)
        {
            switch (updateType)
            {
                case MELVALINUpdateType.Ch1Status:
                case MELVALINUpdateType.Ch2Status:
                case MELVALINUpdateType.Ch3Status:
                case MELVALINUpdateType.Ch4Status:
                case MELVALINUpdateType.Ch5Status:
                case MELVALINUpdateType.Ch6Status:
                case MELVALINUpdateType.Ch7Status:
                case MELVALINUpdateType.Ch8Status:
                case MELVALINUpdateType.Ch9Status:
                case MELVALINUpdateType.Ch10Status:
                case MELVALINUpdateType.Ch11Status:
                case MELVALINUpdateType.Ch12Status:
                    // Prefers the position error text and otherwise uses any error. First cannot
                    // fail here because the caller only comes here when ErrorValues is not empty.
                    var positionError = errors.ContainsKey(MELVALINDataValueType.DirectionPosition) ? errors[MELVALINDataValueType.DirectionPosition] : errors.Values.First();
                    View.BeginInvoke(new MethodInvoker(() => View.UpdatePositionWithError(num, positionError)));
                    // Only the view shows NoData; _chStatus keeps its last value, so the movement
                    // state does not change on a failed status read.
                    View.BeginInvoke(new MethodInvoker(() => View.UpdateDirection(num, DirectionStatus.NoData)));
                    break;

                case MELVALINUpdateType.Ch1Work:
                case MELVALINUpdateType.Ch2Work:
                case MELVALINUpdateType.Ch3Work:
                case MELVALINUpdateType.Ch4Work:
                case MELVALINUpdateType.Ch5Work:
                case MELVALINUpdateType.Ch6Work:
                case MELVALINUpdateType.Ch7Work:
                case MELVALINUpdateType.Ch8Work:
                case MELVALINUpdateType.Ch9Work:
                case MELVALINUpdateType.Ch10Work:
                case MELVALINUpdateType.Ch11Work:
                case MELVALINUpdateType.Ch12Work:
                    // The WorkIn text wins; the WorkOut text is used only when no Work entry
                    // exists yet. If both are present, Work shows the WorkIn text.
                    if (errors.Keys.Contains(MELVALINDataValueType.WorkIn))
                        errors.Add(MELVALINDataValueType.Work, errors[MELVALINDataValueType.WorkIn]);

                    if (errors.Keys.Contains(MELVALINDataValueType.WorkOut) && !errors.ContainsKey(MELVALINDataValueType.Work))
                        errors.Add(MELVALINDataValueType.Work, errors[MELVALINDataValueType.WorkOut]);

                    View.BeginInvoke(new MethodInvoker(() => View.UpdateActuatorValueWithErrors(num, errors)));

                    break;

                case MELVALINUpdateType.Ch1Data:
                case MELVALINUpdateType.Ch2Data:
                case MELVALINUpdateType.Ch3Data:
                case MELVALINUpdateType.Ch4Data:
                case MELVALINUpdateType.Ch5Data:
                case MELVALINUpdateType.Ch6Data:
                case MELVALINUpdateType.Ch7Data:
                case MELVALINUpdateType.Ch8Data:
                case MELVALINUpdateType.Ch9Data:
                case MELVALINUpdateType.Ch10Data:
                case MELVALINUpdateType.Ch11Data:
                case MELVALINUpdateType.Ch12Data:

                    // Same rule as for Work: the OverloadIn text first, and the OverloadOut text
                    // only if no Overload entry was set.
                    if (errors.Keys.Contains(MELVALINDataValueType.OverloadIn))
                        errors.Add(MELVALINDataValueType.Overload, errors[MELVALINDataValueType.OverloadIn]);

                    if (errors.Keys.Contains(MELVALINDataValueType.OverloadOut) && !errors.ContainsKey(MELVALINDataValueType.Overload))
                        errors.Add(MELVALINDataValueType.Overload, errors[MELVALINDataValueType.OverloadOut]);

                    View.BeginInvoke(new MethodInvoker(() => View.UpdateActuatorValueWithErrors(num, errors)));

                    break;

                case MELVALINUpdateType.Ch1ExtendData:
                case MELVALINUpdateType.Ch2ExtendData:
                case MELVALINUpdateType.Ch3ExtendData:
                case MELVALINUpdateType.Ch4ExtendData:
                case MELVALINUpdateType.Ch5ExtendData:
                case MELVALINUpdateType.Ch6ExtendData:
                case MELVALINUpdateType.Ch7ExtendData:
                case MELVALINUpdateType.Ch8ExtendData:
                case MELVALINUpdateType.Ch9ExtendData:
                case MELVALINUpdateType.Ch10ExtendData:
                case MELVALINUpdateType.Ch11ExtendData:
                case MELVALINUpdateType.Ch12ExtendData:
                    // The AccDurationIn text takes priority over AccDurationOut for the combined
                    // AccDuration entry.
                    if (errors.Keys.Contains(MELVALINDataValueType.AccDurationIn))
                        errors.Add(MELVALINDataValueType.AccDuration, errors[MELVALINDataValueType.AccDurationIn]);

                    if (errors.Keys.Contains(MELVALINDataValueType.AccDurationOut) && !errors.ContainsKey(MELVALINDataValueType.AccDuration))
                        errors.Add(MELVALINDataValueType.AccDuration, errors[MELVALINDataValueType.AccDurationOut]);

                    View.BeginInvoke(new MethodInvoker(() => View.UpdateActuatorValueWithErrors(num, errors)));

                    break;

                case MELVALINUpdateType.Ch1Errors:
                case MELVALINUpdateType.Ch2Errors:
                case MELVALINUpdateType.Ch3Errors:
                case MELVALINUpdateType.Ch4Errors:
                case MELVALINUpdateType.Ch5Errors:
                case MELVALINUpdateType.Ch6Errors:
                case MELVALINUpdateType.Ch7Errors:
                case MELVALINUpdateType.Ch8Errors:
                case MELVALINUpdateType.Ch9Errors:
                case MELVALINUpdateType.Ch10Errors:
                case MELVALINUpdateType.Ch11Errors:
                case MELVALINUpdateType.Ch12Errors:

                    // The first of counters 1, 2 and 3 that has an error supplies the ErrorSum
                    // text; later ones are skipped by the ContainsKey checks.
                    if (errors.Keys.Contains(MELVALINDataValueType.ActuatorError1Count))
                        errors.Add(MELVALINDataValueType.ActuatorErrorSum, errors[MELVALINDataValueType.ActuatorError1Count]);

                    if (errors.Keys.Contains(MELVALINDataValueType.ActuatorError2Count) && !errors.ContainsKey(MELVALINDataValueType.ActuatorErrorSum))
                        errors.Add(MELVALINDataValueType.ActuatorErrorSum, errors[MELVALINDataValueType.ActuatorError2Count]);

                    if (errors.Keys.Contains(MELVALINDataValueType.ActuatorError3Count) && !errors.ContainsKey(MELVALINDataValueType.ActuatorErrorSum))
                        errors.Add(MELVALINDataValueType.ActuatorErrorSum, errors[MELVALINDataValueType.ActuatorError3Count]);

                    View.BeginInvoke(new MethodInvoker(() => View.UpdateActuatorValueWithErrors(num, errors)));
                    break;

                default:
                    // Any other update type passes the errors to the view unchanged.
                    View.BeginInvoke(new MethodInvoker(() => View.UpdateActuatorValueWithErrors(num, errors)));
                    break;
            }
        }

        /// <summary>
        /// num is 1-based and must be 1–12 to index _actuatorIsConnected. Actuators above 4 are
        /// flagged as PJ2 requests. Status is polled on every cycle, data and work every fifth, and
        /// extended data and errors every twentieth. A second call for a channel that is already
        /// connected does nothing.
        /// </summary>
        private void AddRequestsForActuator(uint num, bool addWorkRequest = true)
        {
            if (!IsActive) return;
            lock (_locker)
            {
                bool pj2Requests = false;
                if (num > 4) pj2Requests = true;

                if (_actuatorIsConnected[num - 1]) return;
                _actuatorIsConnected[num - 1] = true;
                SDTLogger.Debug($"ActuatorPresenter: Add Requests For Actuator {num}");
                var dataUpdateType = GetUpdateTypeForActuator(num, DataRegisterString);
                var extendedDataUpdateType = GetUpdateTypeForActuator(num, ExtendDataRegisterString);
                var errorsUpdateType = GetUpdateTypeForActuator(num, ErrorRegisterString);
                var statusUpdateType = GetUpdateTypeForActuator(num, StatusRegisterString);
                var actuatorReqList = new List<PJ2Request<MELVALINUpdateType>>()
                {
                    new PJ2Request<MELVALINUpdateType>(dataUpdateType, RequestPriority.EveryFifth, pj2Requests),
                    new PJ2Request<MELVALINUpdateType>(extendedDataUpdateType, RequestPriority.EveryTwenties, pj2Requests),
                    new PJ2Request<MELVALINUpdateType>(errorsUpdateType, RequestPriority.EveryTwenties, pj2Requests),
                    new PJ2Request<MELVALINUpdateType>(statusUpdateType, RequestPriority.EachTime, pj2Requests)
                };

                // Work-based activation passes false because that channel's work request is
                // already in the scheduler.
                if (addWorkRequest)
                {
                    var workUpdateType = GetUpdateTypeForActuator(num, WorkRegisterString);
                    actuatorReqList.Add(new PJ2Request<MELVALINUpdateType>(workUpdateType, RequestPriority.EveryFifth, pj2Requests));
                }
                _controller.AddRequest(actuatorReqList);
            }
        }

        /// <summary>
        /// Removes four request types and leaves the work request, so work-based activation keeps
        /// watching the channel. It does nothing if the channel is not marked connected.
        /// </summary>
        private void RemoveRequestsForActuator(uint num)
        {
            if (!IsActive) return;
            lock (_locker)
            {
                if (!_actuatorIsConnected[num - 1]) return;
                _actuatorIsConnected[num - 1] = false;
                SDTLogger.Debug($"ActuatorPresenter: Remove Requests For Actuator {num}");
                var dataUpdateType = GetUpdateTypeForActuator(num, DataRegisterString);
                var extendedDataUpdateType = GetUpdateTypeForActuator(num, ExtendDataRegisterString);
                var statusUpdateType = GetUpdateTypeForActuator(num, StatusRegisterString);
                var errorsUpdateType = GetUpdateTypeForActuator(num, ErrorRegisterString);
                _controller.RemoveRequest(dataUpdateType);
                _controller.RemoveRequest(extendedDataUpdateType);
                _controller.RemoveRequest(statusUpdateType);
                _controller.RemoveRequest(errorsUpdateType);
            }
        }

        /// <summary>
        /// The two conditions are complements, so each call runs exactly one branch. With an empty
        /// _chStatus, Any is false and All is true, so the result is Stopped.
        /// </summary>
        private void StartOrStopMovement()
        {
            if (_chStatus.Any(i => i == DirectionStatus.In || i == DirectionStatus.Out))
            {
                ActuatorMovementStarted();
            }

            if (_chStatus.All(i => i != DirectionStatus.In && i != DirectionStatus.Out))
            {
                ActuatorMovementStopped();
            }
        }

        private MELVALINUpdateType GetUpdateTypeForActuator(uint num, string formatRegisterString)
        {
            // For example, "Ch{0}Work" with 3 gives "Ch3Work". Enum.Parse throws if that name is
            // not in MELVALINUpdateType.
            var requestString = string.Format(formatRegisterString, num);
            return (MELVALINUpdateType)Enum.Parse(typeof(MELVALINUpdateType), requestString);
        }

        /// <summary>
        /// Detaches the stored delegates and event handlers attached during initialization before
        /// disposing the worker and the base presenter. Worker and controller are checked for null
        /// because initialization may not have set them.
        /// </summary>
        public override void Dispose()
        {
            if(_saveDataWorker != null)
            {
                _saveDataWorker.ProgressChanged -= progressChangedEventHandler;
                _saveDataWorker.DoWork -= doWorkEventHandler;
                _saveDataWorker.RunWorkerCompleted -= runWorkerCompletedEventHandler;
                _saveDataWorker.Dispose();
            }
            if(_controller != null)
                _controller.RequestDataReady -= _controller_RequestDataReady;
            View.ReplaceButtonClicked -= View_ReplaceButtonClicked;
            SDTGlobal.ChannelsDetected -= OnChannelsDetected;
            base.Dispose();
        }
    }
}
