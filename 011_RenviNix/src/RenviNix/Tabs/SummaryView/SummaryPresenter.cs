/*
 * Polls actuator status, actuator work, error status and battery state through a subscription
 * scheduler and pushes each reply to the summary view on its UI thread. OnInitialized gets the
 * services and wires the events. The actuator set is then learned in one of two ways: by polling
 * work registers, where a nonzero work value adds that actuator's status request and zero removes
 * it, or from channel detection, which adds status requests for the active channels. On activation
 * over USB, a frame monitor first reads a data frame once to learn its keep-alive bit, and the
 * code sets that bit when it is clear. Dispose writes the saved frame back if the code changed it.
 * Requests are added and removed under a lock, and a per-actuator flag array records which
 * actuators currently have a status request.
 */
using System;
using RenviNix.Helpers;
using Calvoro.CB.SDT.SDK;
using Calvoro.CB.SDT.SDK.Communication.Core;
using Calvoro.CB.SDT.SDK.Communication.Services.CO.Commands;
using Calvoro.CB.SDT.SDK.Communication.Services.FrameMonitoring;
using Calvoro.CB.SDT.SDK.Communication.Services.Subscription;
using Calvoro.CB.SDT.SDK.Communication.Types;
using Calvoro.CB.SDT.SDK.Controls;
using Calvoro.CB.SDT.SDK.Logging;
using Calvoro.CB.SDT.SDK.MVP;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Forms;

namespace RenviNix.Tabs.SummaryView
{
    public class SummaryPresenter : Presenter<SummaryView>
    {
        #region Poll parameters
        /// <summary>
        /// Work requests for channels 1 to 4, used with the old framework interface or when no
        /// channels are activated; their replies decide which actuators get status requests.
        /// </summary>
        private readonly List<PJ2Request<MELVALINUpdateType>> _requestWorkTypesOldVersion = new List<PJ2Request<MELVALINUpdateType>>
        {
            new PJ2Request<MELVALINUpdateType>(MELVALINUpdateType.Ch1Work, RequestPriority.EveryTwenties),
            new PJ2Request<MELVALINUpdateType>(MELVALINUpdateType.Ch2Work, RequestPriority.EveryTwenties),
            new PJ2Request<MELVALINUpdateType>(MELVALINUpdateType.Ch3Work, RequestPriority.EveryTwenties),
            new PJ2Request<MELVALINUpdateType>(MELVALINUpdateType.Ch4Work, RequestPriority.EveryTwenties)
        };

        /// <summary>
        /// Indexed by actuator number minus one; true while that actuator's status request is
        /// registered, so add and remove are not repeated.
        /// </summary>
        private bool[] _actuatorIsConnected = new bool[12];
        /// <summary>
        /// The user's per-actuator monitor choice, on for all twelve by default; it is checked
        /// before status requests are added on activation and on work replies.
        /// </summary>
        private bool[] _actuatorIsMonitored = new bool[12] { true, true, true, true, true, true, true, true, true, true, true, true };

        /// <summary>
        /// Starts at 4 and is raised to 6, 8, 10 or 12 by OnChannelsDetected; it sets the size of
        /// _chStatus.
        /// </summary>
        private byte _actuatorCount = 4;
        /// <summary>
        /// Formatted with a 1-based actuator number and parsed as an enum name, so 3 gives
        /// "Ch3Status".
        /// </summary>
        private const string StatusRegisterString = "Ch{0}Status";
        private const string WorkRegisterString = "Ch{0}Work";

        private readonly List<PJ2Request<MELVALINUpdateType>> _tempRequestsStorage = new List<PJ2Request<MELVALINUpdateType>>();

        /// <summary>
        /// Serializes the check-and-set on _actuatorIsConnected with the scheduler call, because
        /// adds and removes come from activation, view events and scheduler replies.
        /// </summary>
        private readonly object _locker = new object();

        /// <summary>
        /// Base requests, added only once the view reports it has finished initializing.
        /// </summary>
        private List<PJ2Request<MELVALINUpdateType>> _requestList = new List<PJ2Request<MELVALINUpdateType>>
        {
            new PJ2Request<MELVALINUpdateType>(MELVALINUpdateType.ErrorStatus, RequestPriority.EveryTwenties),
            new PJ2Request<MELVALINUpdateType>(MELVALINUpdateType.BattaryState, RequestPriority.EveryFifth)
        };

        #endregion

        private PJ2SubscriptionScheduler<MELVALINUpdateType, MELVALINDataValueType> _controller;

        /// <summary>
        /// When true, work replies add and remove status requests; when false, work replies are
        /// ignored and detected channels are used instead.
        /// </summary>
        private bool _activateChannelsByWork = false;

        private const string DataFrameName = "Global.Frame.DATA";
        private FastFrameMonitor<MELVALINUpdateType, MELVALINDataValueType> _frameService;

        /// <summary>
        /// Last decoded direction per actuator, sized to _actuatorCount; it stays null until the
        /// interface branch or channel detection runs, and OnActivated adds no status requests
        /// while it is null.
        /// </summary>
        private DirectionStatus[] _chStatus;
        private COWriteService _writer;

        /// <summary>
        /// Bit 12 (value 4096) of the data frame, toggled from the view's PreventPowerDownChanged
        /// event.
        /// </summary>
        private const uint bitAliveMask = 1 << 12;
        /// <summary>
        /// True when a write has left the device frame different from savedFrameData, so Dispose
        /// writes savedFrameData back.
        /// </summary>
        private bool frameDataChanged = false;
        /// <summary>
        /// True while a frame read is pending, so a second activation does not queue another read.
        /// </summary>
        private bool _frameServiceInProcess = false;

        /// <summary>
        /// Frame value as read from the device; while it is zero, activation over USB asks the
        /// frame monitor for it again.
        /// </summary>
        private uint savedFrameData;

        public override void OnInitialized(ServiceLocator serviceLocator, DialogService dialogService)
        {
            _frameService = serviceLocator.GetService<FastFrameMonitor<MELVALINUpdateType, MELVALINDataValueType>>();
            _frameService.DataReady += MonitorFrame_DataReady;
            _frameService.Start();

            _writer = serviceLocator.GetService<COWriteService>();

            _controller = serviceLocator.GetService<PJ2SubscriptionScheduler<MELVALINUpdateType, MELVALINDataValueType>>();
            // The scheduler is paused before the handlers are wired and paused again at the end,
            // so polling only starts when OnActivated resumes it.
            _controller.Pause();
            _controller.ResumeAutomatically = true;
            if (SDTGlobal.ExternalChannelDefined == null)
                Thread.Sleep(500);
            SDTLogger.Debug($"Add request list to PJ2SubscriptionScheduler with {_requestList.Count} item");
            _controller.RequestDataReady += _controller_RequestDataReady;
            View.ActuatorMonitorChanged += View_ActuatorMonitorChanged;
            View.PreventPowerDownChanged += View_SetFrameData;
            View.PrimaryChanged += View_PrimarySecondaryChanged;
            SDTGlobal.InitViewFinished += OnViewInitialized;

            _controller.ResumeAutomatically = true;

            // The old interface assumes four actuators and finds the active ones from their work
            // replies.
            if (SDTGlobal.FrameworkInterface == FrameworkInterfaceType.Old)
            {
                _controller.AddRequest(_requestWorkTypesOldVersion);
                _activateChannelsByWork = true;
                _chStatus = new DirectionStatus[_actuatorCount];
            }
            else
            {
                // Channels already detected are handled at once; otherwise the handler waits for
                // the ChannelsDetected event and then unsubscribes itself.
                if (SDTGlobal.ActivatedChannels != ActiveChannels.NotActivated)
                    OnChannelsDetected();
                else
                    SDTGlobal.ChannelsDetected += OnChannelsDetected;
            }

            _controller.Pause();
        }

        /// <summary>
        /// One-shot handler: it unsubscribes itself before adding the error and battery requests.
        /// </summary>
        private void OnViewInitialized()
        {
            SDTGlobal.InitViewFinished -= OnViewInitialized;
            SDTLogger.Debug("SummaryPresenter: OnViewInitialized");
            _controller.AddRequest(_requestList);
            _controller.ForceLastRequest();
        }

        public override void OnActivated()
        {
            SDTLogger.Debug("SummaryPresenter: OnActivated");
            // Runs only for detected channels once _chStatus exists; actuators the user switched
            // off are skipped.
            if (!_activateChannelsByWork && _chStatus != null)
            {
                foreach (var num in ActuatorDataHelper.GetActiveChannels())
                {
                    if (_actuatorIsMonitored[num - 1])
                        AddRequestsForActuator(num);
                }
            }
            _controller.ForceLastRequest();
            // Over USB, with no frame read yet and none pending, the scheduler is paused while the
            // frame monitor fetches FrameData; MonitorFrame_DataReady later resumes the scheduler.
            if (SDTGlobal.CommunicationType == GlobalCommunication.CommunicationTypeEnum.USB && savedFrameData == 0 && !_frameServiceInProcess)
            {
                _controller.Pause();
                _frameServiceInProcess = true;
                _frameService.AddFramesRequest(new[] { MELVALINUpdateType.FrameData });
                _frameService.Resume();
            }
            else
            {
                // Otherwise the frame monitor is paused, the scheduler runs, and the power request
                // is held for 300 ms and then released.
                _frameService.Pause();
                _controller.Resume();
                _controller.SetPowerRequest(true);
                Thread.Sleep(300);
                _controller.SetPowerRequest(false);
            }
        }

        public override void OnDeactivated()
        {
            SDTLogger.Debug("SummaryPresenter: OnDeactivated");
            _frameService.Pause();
            // A frame read still pending is dropped with the pause, so the next activation asks again.
            _frameServiceInProcess = false;
            _controller.Pause();
            _controller.CancelRequest();
        }

        #region SDT Events

        private void OnChannelsDetected()
        {
            // The highest defined external channel pair sets the count: if index 3 is true and
            // indexes 4 to 7 are false, the count becomes 8. With none defined it stays 4.
            if (SDTGlobal.ExternalChannelDefined[6] || SDTGlobal.ExternalChannelDefined[7])
                _actuatorCount = 12;
            else if (SDTGlobal.ExternalChannelDefined[4] || SDTGlobal.ExternalChannelDefined[5])
                _actuatorCount = 10;
            else if (SDTGlobal.ExternalChannelDefined[2] || SDTGlobal.ExternalChannelDefined[3])
                _actuatorCount = 8;
            else if (SDTGlobal.ExternalChannelDefined[0] || SDTGlobal.ExternalChannelDefined[1])
                _actuatorCount = 6;

            // More than four actuators needs PJ2 parameters set up with the id list before any
            // such request is polled.
            if (_actuatorCount > 4)
            {
                _controller.InitPj2Params(CommandParamsHelper.Pj2IdList);
            }

            _chStatus = new DirectionStatus[_actuatorCount];

            SDTLogger.Debug("SummaryPresenter: OnChannelsDetected");
            SDTGlobal.ChannelsDetected -= OnChannelsDetected;
            // Work-based discovery is used when no channels are activated or the interface is old.
            _activateChannelsByWork = SDTGlobal.ActivatedChannels == ActiveChannels.None || SDTGlobal.FrameworkInterface == FrameworkInterfaceType.Old;

            if (_activateChannelsByWork)
            {
                _controller.AddRequest(_requestWorkTypesOldVersion);
            }
            else
            {
                List<uint> actuatorNumbers = ActuatorDataHelper.GetActiveChannels();
                SDTLogger.Debug($"SummaryPresenter: active channels count = {actuatorNumbers.Count}");
                // AddRequestsForActuator does nothing while the presenter is inactive; OnActivated
                // adds those requests later. The view is given the zero-based index, marshalled to
                // the UI thread when needed.
                foreach (var num in actuatorNumbers)
                {
                    AddRequestsForActuator(num);
                    if (View.InvokeRequired)
                        View.BeginInvoke((MethodInvoker) (() => View.AddActuator(num - 1)));
                    else
                        View.AddActuator(num - 1);
                }
            }
        }

        private void View_ActuatorMonitorChanged(object sender, CustomEventArgsWith2Params<byte, bool> e)
        {
            // Paremeter1 is the 1-based actuator number; Paremeter2 is the new monitor state.
            byte actuatorNumber = e.Paremeter1;
            _actuatorIsMonitored[actuatorNumber - 1] = e.Paremeter2;

            var type = (MELVALINUpdateType) Enum.Parse(typeof(MELVALINUpdateType), string.Format(StatusRegisterString, actuatorNumber));
            // Enabling puts the status request at the front of the queue; disabling removes it.
            // The scheduler's own list is checked first, so repeated toggles do nothing.
            if (e.Paremeter2)
            {
                if (!_controller.ContainsRequest(type))
                    AddRequestsForActuator(actuatorNumber, true);
            }
            else
            {
                if (_controller.ContainsRequest(type))
                    RemoveRequestsForActuator(actuatorNumber);
            }
        }

        private void View_SetFrameData(object sender, CustomEventArgs<bool> e)
        {
            CheckAndSetFrameBitAlive(e.Paremeter);
            _controller.Resume();
        }

        private void View_PrimarySecondaryChanged(object sender, CustomEventArgs<bool> e)
        {
            SDTGlobal.PrimarySecondaryChanging(e.Paremeter);
        }

        private void CheckAndSetFrameBitAlive(bool toAliveState)
        {
            SDTLogger.Debug("SummaryPresenter: CheckAndSetFrameBitAlive");
            // When the saved frame has the bit clear, clearing it again still writes the saved
            // value back unchanged, and frameDataChanged is reset so Dispose does not rewrite it.
            // When the bit is already set, the value is written with the bit cleared or restored
            // as requested.
            if ((savedFrameData & bitAliveMask) != bitAliveMask)
            {
                var newValue = savedFrameData;

                if (toAliveState)
                {
                    // For example, a saved 0x0005 written alive becomes 0x1005 and is marked as
                    // changed, so Dispose restores 0x0005.
                    newValue = newValue | bitAliveMask;
                    frameDataChanged = true;
                }
                else
                    frameDataChanged = false;

                _writer.Resume();
                _writer.SetFrameValue(DataFrameName, newValue);
                _writer.Pause();
            }
            else
            {
                // For example, a saved 0x1005 cleared becomes 0x0005 and is marked as changed;
                // restoring it alive writes 0x1005 and clears the mark.
                uint newValue = savedFrameData;
                if (!toAliveState)
                    newValue = newValue & (~bitAliveMask);

                frameDataChanged = !toAliveState;

                _writer.Resume();
                _writer.SetFrameValue(DataFrameName, newValue);
                _writer.Pause();
            }
        }

        /// <summary>
        /// Handles frame data read by the frame monitor
        /// </summary>
        private void MonitorFrame_DataReady(RequestDataReadyArgs<MELVALINUpdateType, MELVALINDataValueType> obj)
        {
            SDTLogger.Debug($"SummaryPresenter: MonitorFrame RequestDataReady for {obj.UpdateType}");

            // Replies that arrive after deactivation are dropped; OnDeactivated has already reset
            // the pending flag.
            if (!IsActive)
                return;

            if (obj.UpdateType == MELVALINUpdateType.FrameData)
            {
                // The checkbox first shows the bit as read; a clear bit is then set on the device
                // and the box is checked.
                savedFrameData = obj.UintValues[MELVALINDataValueType.FrameData];
                _frameService.Pause();
                View.InitKeepAliveCheckBox((savedFrameData & bitAliveMask) == bitAliveMask);
                if ((savedFrameData & bitAliveMask) != bitAliveMask)
                {
                    CheckAndSetFrameBitAlive(true);
                    View.InitKeepAliveCheckBox(true);
                }
            }
            // The scheduler is resumed here because OnActivated paused it for the frame read.
            _frameServiceInProcess = false;
            _controller.Resume();
        }

        private void _controller_RequestDataReady(object sender, RequestDataReadyArgs<MELVALINUpdateType, MELVALINDataValueType> e)
        {
            if (!IsActive)
                return;

            SDTLogger.Debug($"SummaryPresenter: Controller RequestDataReady for {e.UpdateType}");
            uint actuatorNumber = 0;

            // Register names containing digits give a zero-based actuator index, so "Ch7Status"
            // gives 6; replies past the _chStatus length are dropped. Names without digits, such
            // as ErrorStatus, keep index 0.
            string registerString =  e.UpdateType.ToString();
            if (registerString.Any(char.IsDigit))
            {
                actuatorNumber = ActuatorDataHelper.GetActuatorNum(registerString) - 1;
                if (actuatorNumber >= _chStatus.Length)
                    return;
            }

            switch (e.UpdateType)
            {
                case MELVALINUpdateType.Ch1Status:
                case MELVALINUpdateType.Ch2Status:
                case MELVALINUpdateType.Ch3Status:
                case MELVALINUpdateType.Ch4Status:
                    // A reply is used only if its request is still registered and it carries
                    // double values. Channels 1 to 4 decode direction with GetDirectionStatus, and
                    // channels 5 to 12 use the PJ2 decoder.
                    if (_controller.ContainsRequest(e.UpdateType) && e.DoubleValues.Any())
                    {
                        _chStatus[actuatorNumber] = ActuatorDataHelper.GetDirection(ActuatorDataHelper.GetDirectionStatus(e.UintValues[MELVALINDataValueType.DirectionStatus]));

                        // The queued delegate reads _chStatus when it runs on the UI thread, not
                        // when the reply arrived.
                        View.BeginInvoke((MethodInvoker)(() =>
                        {
                            View.UpdatePosition(e.UpdateType, e.DoubleValues[MELVALINDataValueType.DirectionPosition]);
                            View.UpdateDirection(e.UpdateType, _chStatus[actuatorNumber]);
                        }));
                    }
                    break;
                case MELVALINUpdateType.Ch5Status:
                case MELVALINUpdateType.Ch6Status:
                case MELVALINUpdateType.Ch7Status:
                case MELVALINUpdateType.Ch8Status:
                case MELVALINUpdateType.Ch9Status:
                case MELVALINUpdateType.Ch10Status:
                case MELVALINUpdateType.Ch11Status:
                case MELVALINUpdateType.Ch12Status:
                    if (_controller.ContainsRequest(e.UpdateType) && e.DoubleValues.Any())
                    {
                        _chStatus[actuatorNumber] = ActuatorDataHelper.GetDirection(ActuatorDataHelper.GetPJ2DirectionStatus(e.UintValues[MELVALINDataValueType.DirectionStatus]));

                        View.BeginInvoke((MethodInvoker)(() =>
                        {
                            View.UpdatePosition(e.UpdateType, e.DoubleValues[MELVALINDataValueType.DirectionPosition]);
                            View.UpdateDirection(e.UpdateType, _chStatus[actuatorNumber]);
                        }));
                    }
                    break;
                case MELVALINUpdateType.ErrorStatus:
                    View.BeginInvoke((MethodInvoker)(() => View.UpdateErrorStatus(e.UintValues)));
                    break;
                case MELVALINUpdateType.BattaryState:
                    View.BeginInvoke((MethodInvoker)(() => View.UpdateBattery(e.UintValues)));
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
                    if (!_activateChannelsByWork)
                        return;

                    Dictionary<MELVALINDataValueType, double> workValues = new Dictionary<MELVALINDataValueType, double>();
                    // Work is WorkIn plus WorkOut: 3 plus 0 gives 3, which adds the status request
                    // for a monitored actuator; 0 removes it. The 1-based number passed is the
                    // index plus one.
                    workValues.Add(MELVALINDataValueType.Work, e.UintValues[MELVALINDataValueType.WorkIn] + e.UintValues[MELVALINDataValueType.WorkOut]);

                    if (workValues[MELVALINDataValueType.Work] > 0 && _actuatorIsMonitored[actuatorNumber])
                    {
                        AddRequestsForActuator(actuatorNumber + 1);
                    }
                    else if (workValues[MELVALINDataValueType.Work] == 0)
                    {
                        RemoveRequestsForActuator(actuatorNumber + 1);
                    }

                    // The view receives the zero-based index.
                    View.BeginInvoke((MethodInvoker)(() => View.UpdateActuatorWork(actuatorNumber, workValues)));
                    break;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// num is 1-based. The call is ignored when the presenter is inactive, when num is outside
        /// 1 to 12, or when the actuator already has a request. Actuators above 4 ask for the
        /// larger frame; addFirst is passed to the scheduler.
        /// </summary>
        private void AddRequestsForActuator(uint num, bool addFirst = false)
        {
            if (!IsActive)
                return;

            lock (_locker)
            {
                bool needLargerFrame = false;

                if (num < 1 || num > 12)
                {
                    SDTLogger.Debug($"AddRequestsForActuator: Try add requests for actuator {num}; Actuator num is out of range.");
                    return;
                }

                if (num > 4)
                    needLargerFrame = true;

                if (_actuatorIsConnected[num - 1])
                {
                    SDTLogger.Debug($"Actuator {num} already added");
                    return;
                }

                SDTLogger.Debug($"Add requests for actuator {num}");
                _actuatorIsConnected[num - 1] = true;

                MELVALINUpdateType updateType = GetUpdateTypeForActuator(num, StatusRegisterString);

                _controller.AddRequest(new[]
                {
                new PJ2Request<MELVALINUpdateType>(updateType, RequestPriority.EachTime, needLargerFrame)
                }, addFirst);
            }
        }

        /// <summary>
        /// Ignored when the presenter is inactive or when the actuator has no registered request;
        /// otherwise the flag is cleared and the status request is removed.
        /// </summary>
        private void RemoveRequestsForActuator(uint num)
        {
            if (!IsActive)
                return;

            lock (_locker)
            {
                if (!_actuatorIsConnected[num - 1])
                    return;

                _actuatorIsConnected[num - 1] = false;

                SDTLogger.Debug(string.Format("PositionPresenter: Remove Requests For Actuator {0}", num));
                MELVALINUpdateType updateType = GetUpdateTypeForActuator(num, StatusRegisterString);
                _controller.RemoveRequest(updateType);
            }
        }

        /// <summary>
        /// For example, 5 with StatusRegisterString gives "Ch5Status". Enum.Parse throws if the
        /// formatted name is not an enum member.
        /// </summary>
        private MELVALINUpdateType GetUpdateTypeForActuator(uint num, string formatRegisterString)
        {
            string str = string.Format(formatRegisterString, num);
            return (MELVALINUpdateType)Enum.Parse(typeof(MELVALINUpdateType), str);
        }

        /// <summary>
        /// The saved frame is written back before the writer stops, which undoes any keep-alive
        /// change. Then each service is unsubscribed, stopped and disposed.
        /// </summary>
        public override void Dispose()
        {
            SDTLogger.Debug("Summary presenter: Dispose");
            if (_writer != null)
            {
                if (frameDataChanged)
                {
                    uint newValue = savedFrameData;
                    _writer.Resume();
                    _writer.SetFrameValue(DataFrameName, newValue);
                }

                _writer.Stop();
                _writer.Dispose();
            }

            if (_frameService != null)
            {
                _frameService.DataReady -= MonitorFrame_DataReady;
                _frameService.Stop();
                _frameService.Dispose();
            }
            if (_controller != null)
            {
                _controller.RequestDataReady -= _controller_RequestDataReady;
                _controller.Stop();
                _controller.Dispose();
            }
            View.ActuatorMonitorChanged -= View_ActuatorMonitorChanged;
            View.PreventPowerDownChanged -= View_SetFrameData;
            SDTGlobal.ChannelsDetected -= OnChannelsDetected;
            SDTGlobal.InitViewFinished -= OnViewInitialized;
            base.Dispose();
        }

        #endregion



    }
}
