/*
 * Drives a report tab: it polls a controller for per-channel work, data, extended data, error,
 * service and software-number registers and pushes each result to the view on the UI thread.
 * OnInitialized wires the view events, builds the poll list, starts the scheduler and then leaves
 * it paused; OnActivated, or a frame reading that arrives while the tab is active, resumes it.
 * Saving a report pauses polling. When a battery is connected, it also sets an alive bit in the
 * data frame, reads the battery registers once and appends them to the report list before running
 * the view's callback and resuming polling. Saving a service code runs on a background worker that
 * retries the write command until it succeeds or the user cancels.
 */
using RenviNix.Helpers;
using Calvoro.CB.SDT.SDK;
using Calvoro.CB.SDT.SDK.Communication.Core;
using Calvoro.CB.SDT.SDK.Communication.Services.BA21.Data;
using Calvoro.CB.SDT.SDK.Communication.Services.CO.Commands;
using Calvoro.CB.SDT.SDK.Communication.Services.FrameMonitoring;
using Calvoro.CB.SDT.SDK.Communication.Services.Subscription;
using Calvoro.CB.SDT.SDK.Communication.Types;
using Calvoro.CB.SDT.SDK.Controls;
using Calvoro.CB.SDT.SDK.Logging;
using Calvoro.CB.SDT.SDK.MVP;
using Calvoro.CB.SDT.Utils;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;

namespace RenviNix.Tabs.Report
{
    public class ReportPresenter : Presenter<ReportView>
    {
        /// <summary>
        /// Matched with Contains against command names, so the first command whose name includes
        /// this text is used, even if the name is longer.
        /// </summary>
        private const string ServiceCodeCommand = "ServiceCode1";
        /// <summary>
        /// Single bit in the saved frame value that CheckAndSetFrameBitAlive sets while a battery
        /// read runs and leaves clear again afterwards.
        /// </summary>
        private const uint bitAliveMask = 0x1000;
        /// <summary>
        /// Name of the frame that CheckAndSetFrameBitAlive writes through a freshly obtained
        /// COWriteService.
        /// </summary>
        private const string DataFrameName = "Global.Frame.DATA";

        /// <summary>
        /// Polling scheduler for all channel registers; pausing and resuming it is how this
        /// presenter stops and restarts live updates.
        /// </summary>
        private PJ2SubscriptionScheduler<MELVALINUpdateType, MELVALINDataValueType> _controller;
        private DialogService _dialogService;
        private COWriteService _writer;
        /// <summary>
        /// Performs the one-shot battery register read during a report save; results come back
        /// through batteryReader_DataReady.
        /// </summary>
        private BA21RegisterReader<MELVALINUpdateType, MELVALINDataValueType> _batteryReader;
        /// <summary>
        /// Runs SaveService off the UI thread. IsBusy is checked before each run, so only one save
        /// can be in flight.
        /// </summary>
        private BackgroundWorker _saveDataWorker;

        private ServiceLocator _serviceLocator;
        /// <summary>
        /// Report list and completion callback handed over by the view, kept between
        /// View_SaveReport and the battery read finishing in batteryReader_DataReady.
        /// </summary>
        private List<ReportData> _reportData;

        private Action _action;
        /// <summary>
        /// Passed to View.UpdateWork. It is true when channel activation can't be taken from
        /// SDTGlobal (old framework interface or no activated channels), and false once
        /// OnChannelsDetected has told the view which channels are active.
        /// </summary>
        private bool _activateChannelsByWork;
        /// <summary>
        /// Kept in a field so Dispose can detach the same delegate instance that InitSaveDataWorker
        /// attached.
        /// </summary>
        private DoWorkEventHandler doWorkEventHandler;

        /// <summary>
        /// Last frame value read by the frame monitor. It is the base that CheckAndSetFrameBitAlive
        /// writes back, with or without the alive bit.
        /// </summary>
        private uint savedFrameData;
        private FastFrameMonitor<MELVALINUpdateType, MELVALINDataValueType> _frameService;

        public ReportPresenter()
        {
            // Turns off the base presenter's automatic service start; OnInitialized starts the
            // scheduler and the frame monitor itself, in the order it needs.
            StartServicesAutomatically = false;
        }

        public override void OnInitialized(ServiceLocator serviceLocator, DialogService dialogService)
        {
            // Both locals are kept because the battery and service-code paths need them long after
            // initialization.
            _serviceLocator = serviceLocator;
            _dialogService = dialogService;

            View.SaveReport += View_SaveReport;
            View.SaveServices += View_SaveServices;

            _controller = serviceLocator.GetService<PJ2SubscriptionScheduler<MELVALINUpdateType, MELVALINDataValueType>>();
            // The scheduler gets its parameter id list before any request is added.
            _controller.InitPj2Params(CommandParamsHelper.Pj2IdList);
            _controller.ResumeAutomatically = true;

            _batteryReader = _serviceLocator.GetService<BA21RegisterReader<MELVALINUpdateType, MELVALINDataValueType>>();
            // Progress and completion of the one-shot battery read drive the progress dialog
            // opened in View_SaveReport.
            _batteryReader.OneShotReadProgress += batteryReader_OnProgress;
            _batteryReader.OneShotDataReady += batteryReader_DataReady;

            _frameService = serviceLocator.GetService<FastFrameMonitor<MELVALINUpdateType, MELVALINDataValueType>>();
            _frameService.DataReady += MonitorFrame_DataReady;

            // Channels 1–4 are always polled. Work and data use EachTime priority, extended data
            // and errors use EveryFifth, service data uses EveryTwenties and the software number
            // uses Single; these four channels pass false as the third argument.
            List<PJ2Request<MELVALINUpdateType>> requests = new List<PJ2Request<MELVALINUpdateType>>
            {
                new PJ2Request<MELVALINUpdateType>(MELVALINUpdateType.Ch1Work, RequestPriority.EachTime, false),
                new PJ2Request<MELVALINUpdateType>(MELVALINUpdateType.Ch2Work, RequestPriority.EachTime, false),
                new PJ2Request<MELVALINUpdateType>(MELVALINUpdateType.Ch3Work, RequestPriority.EachTime, false),
                new PJ2Request<MELVALINUpdateType>(MELVALINUpdateType.Ch4Work, RequestPriority.EachTime, false),
                new PJ2Request<MELVALINUpdateType>(MELVALINUpdateType.Ch1Data, RequestPriority.EachTime, false),
                new PJ2Request<MELVALINUpdateType>(MELVALINUpdateType.Ch2Data, RequestPriority.EachTime, false),
                new PJ2Request<MELVALINUpdateType>(MELVALINUpdateType.Ch3Data, RequestPriority.EachTime, false),
                new PJ2Request<MELVALINUpdateType>(MELVALINUpdateType.Ch4Data, RequestPriority.EachTime, false),
                new PJ2Request<MELVALINUpdateType>(MELVALINUpdateType.Ch1ExtendData, RequestPriority.EveryFifth, false),
                new PJ2Request<MELVALINUpdateType>(MELVALINUpdateType.Ch2ExtendData, RequestPriority.EveryFifth, false),
                new PJ2Request<MELVALINUpdateType>(MELVALINUpdateType.Ch3ExtendData, RequestPriority.EveryFifth, false),
                new PJ2Request<MELVALINUpdateType>(MELVALINUpdateType.Ch4ExtendData, RequestPriority.EveryFifth, false),
                new PJ2Request<MELVALINUpdateType>(MELVALINUpdateType.Ch1Errors, RequestPriority.EveryFifth, false),
                new PJ2Request<MELVALINUpdateType>(MELVALINUpdateType.Ch2Errors, RequestPriority.EveryFifth, false),
                new PJ2Request<MELVALINUpdateType>(MELVALINUpdateType.Ch3Errors, RequestPriority.EveryFifth, false),
                new PJ2Request<MELVALINUpdateType>(MELVALINUpdateType.Ch4Errors, RequestPriority.EveryFifth, false),
                new PJ2Request<MELVALINUpdateType>(MELVALINUpdateType.ServiceData, RequestPriority.EveryTwenties, false),
                new PJ2Request<MELVALINUpdateType>(MELVALINUpdateType.AppSoftwareNumber, RequestPriority.Single, false)
            };

            // External channels 5–12 map to ExternalChannelDefined indexes 0–7. A channel is
            // polled only when its slot is defined and its bit is set in ActivatedChannels. For
            // example, if index 2 is defined but Channel7 is not activated, no Ch7 requests are
            // added. External requests pass true as the third argument.
            if (SDTGlobal.ExternalChannelDefined[0] &&
                (SDTGlobal.ActivatedChannels & ActiveChannels.Channel5) != 0)
            {
                requests.Add(new PJ2Request<MELVALINUpdateType>(MELVALINUpdateType.Ch5Work, RequestPriority.EachTime, true));
                requests.Add(new PJ2Request<MELVALINUpdateType>(MELVALINUpdateType.Ch5Data, RequestPriority.EachTime, true));
                requests.Add(new PJ2Request<MELVALINUpdateType>(MELVALINUpdateType.Ch5ExtendData, RequestPriority.EveryFifth, true));
                requests.Add(new PJ2Request<MELVALINUpdateType>(MELVALINUpdateType.Ch5Errors, RequestPriority.EveryFifth, true));
            }

            if (SDTGlobal.ExternalChannelDefined[1] &&
                (SDTGlobal.ActivatedChannels & ActiveChannels.Channel6) != 0)
            {
                requests.Add(new PJ2Request<MELVALINUpdateType>(MELVALINUpdateType.Ch6Work, RequestPriority.EachTime, true));
                requests.Add(new PJ2Request<MELVALINUpdateType>(MELVALINUpdateType.Ch6Data, RequestPriority.EachTime, true));
                requests.Add(new PJ2Request<MELVALINUpdateType>(MELVALINUpdateType.Ch6ExtendData, RequestPriority.EveryFifth, true));
                requests.Add(new PJ2Request<MELVALINUpdateType>(MELVALINUpdateType.Ch6Errors, RequestPriority.EveryFifth, true));
            }

            if (SDTGlobal.ExternalChannelDefined[2] &&
                (SDTGlobal.ActivatedChannels & ActiveChannels.Channel7) != 0)
            {
                requests.Add(new PJ2Request<MELVALINUpdateType>(MELVALINUpdateType.Ch7Work, RequestPriority.EachTime, true));
                requests.Add(new PJ2Request<MELVALINUpdateType>(MELVALINUpdateType.Ch7Data, RequestPriority.EachTime, true));
                requests.Add(new PJ2Request<MELVALINUpdateType>(MELVALINUpdateType.Ch7ExtendData, RequestPriority.EveryFifth, true));
                requests.Add(new PJ2Request<MELVALINUpdateType>(MELVALINUpdateType.Ch7Errors, RequestPriority.EveryFifth, true));
            }

            if (SDTGlobal.ExternalChannelDefined[3] &&
                (SDTGlobal.ActivatedChannels & ActiveChannels.Channel8) != 0)
            {
                requests.Add(new PJ2Request<MELVALINUpdateType>(MELVALINUpdateType.Ch8Work, RequestPriority.EachTime, true));
                requests.Add(new PJ2Request<MELVALINUpdateType>(MELVALINUpdateType.Ch8Data, RequestPriority.EachTime, true));
                requests.Add(new PJ2Request<MELVALINUpdateType>(MELVALINUpdateType.Ch8ExtendData, RequestPriority.EveryFifth, true));
                requests.Add(new PJ2Request<MELVALINUpdateType>(MELVALINUpdateType.Ch8Errors, RequestPriority.EveryFifth, true));
            }

            if (SDTGlobal.ExternalChannelDefined[4] &&
                (SDTGlobal.ActivatedChannels & ActiveChannels.Channel9) != 0)
            {
                requests.Add(new PJ2Request<MELVALINUpdateType>(MELVALINUpdateType.Ch9Work, RequestPriority.EachTime, true));
                requests.Add(new PJ2Request<MELVALINUpdateType>(MELVALINUpdateType.Ch9Data, RequestPriority.EachTime, true));
                requests.Add(new PJ2Request<MELVALINUpdateType>(MELVALINUpdateType.Ch9ExtendData, RequestPriority.EveryFifth, true));
                requests.Add(new PJ2Request<MELVALINUpdateType>(MELVALINUpdateType.Ch9Errors, RequestPriority.EveryFifth, true));
            }

            if (SDTGlobal.ExternalChannelDefined[5] &&
                (SDTGlobal.ActivatedChannels & ActiveChannels.Channel10) != 0)
            {
                requests.Add(new PJ2Request<MELVALINUpdateType>(MELVALINUpdateType.Ch10Work, RequestPriority.EachTime, true));
                requests.Add(new PJ2Request<MELVALINUpdateType>(MELVALINUpdateType.Ch10Data, RequestPriority.EachTime, true));
                requests.Add(new PJ2Request<MELVALINUpdateType>(MELVALINUpdateType.Ch10ExtendData, RequestPriority.EveryFifth, true));
                requests.Add(new PJ2Request<MELVALINUpdateType>(MELVALINUpdateType.Ch10Errors, RequestPriority.EveryFifth, true));
            }

            if (SDTGlobal.ExternalChannelDefined[6] &&
                (SDTGlobal.ActivatedChannels & ActiveChannels.Channel11) != 0)
            {
                requests.Add(new PJ2Request<MELVALINUpdateType>(MELVALINUpdateType.Ch11Work, RequestPriority.EachTime, true));
                requests.Add(new PJ2Request<MELVALINUpdateType>(MELVALINUpdateType.Ch11Data, RequestPriority.EachTime, true));
                requests.Add(new PJ2Request<MELVALINUpdateType>(MELVALINUpdateType.Ch11ExtendData, RequestPriority.EveryFifth, true));
                requests.Add(new PJ2Request<MELVALINUpdateType>(MELVALINUpdateType.Ch11Errors, RequestPriority.EveryFifth, true));
            }

            if (SDTGlobal.ExternalChannelDefined[7] &&
                (SDTGlobal.ActivatedChannels & ActiveChannels.Channel12) != 0)
            {
                requests.Add(new PJ2Request<MELVALINUpdateType>(MELVALINUpdateType.Ch12Work, RequestPriority.EachTime, true));
                requests.Add(new PJ2Request<MELVALINUpdateType>(MELVALINUpdateType.Ch12Data, RequestPriority.EachTime, true));
                requests.Add(new PJ2Request<MELVALINUpdateType>(MELVALINUpdateType.Ch12ExtendData, RequestPriority.EveryFifth, true));
                requests.Add(new PJ2Request<MELVALINUpdateType>(MELVALINUpdateType.Ch12Errors, RequestPriority.EveryFifth, true));
            }

            // The full list is registered in one call before the data handler is attached and the
            // scheduler started.
            _controller.AddRequest(requests, false);
            // SaveService becomes the worker's DoWork body; View_SaveServices only queues the
            // argument.
            InitSaveDataWorker(SaveService);

            _controller.RequestDataReady += _controller_RequestDataReady;
            _controller.Start();

            // Old framework interface: activation is inferred from work data, so the flag is set
            // directly. If channels are already known, the view is configured now. Otherwise
            // configuration waits for SDTGlobal.ChannelsDetected, which Dispose detaches.
            if (SDTGlobal.FrameworkInterface == FrameworkInterfaceType.Old)
                _activateChannelsByWork = true;
            else if (SDTGlobal.ActivatedChannels != ActiveChannels.NotActivated)
                OnChannelsDetected();
            else
                SDTGlobal.ChannelsDetected += OnChannelsDetected;

            // The scheduler is paused right after starting, so no register data flows until
            // OnActivated or MonitorFrame_DataReady resumes it.
            _controller.Pause();

            // Only the FrameData update is monitored; its value feeds savedFrameData.
            _frameService.AddFramesRequest(new MELVALINUpdateType[]{MELVALINUpdateType.FrameData});
            _frameService.Start();
        }

        private void MonitorFrame_DataReady(RequestDataReadyArgs<MELVALINUpdateType, MELVALINDataValueType> obj)
        {
            // Readings while the tab is inactive are ignored, so they neither change
            // savedFrameData nor resume polling.
            if (IsActive)
            {
                if (obj.UpdateType == MELVALINUpdateType.FrameData)
                {
                    // The frame monitor is paused after storing the value, so savedFrameData holds
                    // the reading from that moment; polling is then resumed for any update type.
                    this.savedFrameData = obj.UintValues[MELVALINDataValueType.FrameData];
                    _frameService.Pause();
                }
                _controller.ResumeAutomatically = true;
                _controller.Resume();
            }
        }

        private void CheckAndSetFrameBitAlive(bool toAliveState)
        {
            // The frame is written only when the saved value does not already have the alive bit.
            // With toAliveState true the bit is added. With false the saved value is written back
            // unchanged, which clears the bit. If the saved value already had the bit, neither
            // call writes anything.
            if ((savedFrameData & bitAliveMask) != bitAliveMask)
            {
                uint valueToWrite = savedFrameData;
                if (toAliveState)
                    valueToWrite |= bitAliveMask;

                // A separate writer is obtained, started, used once, stopped and disposed on every
                // call.
                COWriteService writer = _serviceLocator.GetService<COWriteService>();
                writer.Start();
                writer.SetFrameValue(DataFrameName, valueToWrite);
                writer.Stop();
                writer.Dispose();
            }
        }

        private void OnChannelsDetected()
        {
            // Channels count as unknown when activation reports None or the old interface is in
            // use; the view is then left to activate channels from work data.
            _activateChannelsByWork = SDTGlobal.ActivatedChannels == ActiveChannels.None
                                   || SDTGlobal.FrameworkInterface == FrameworkInterfaceType.Old;
            if (!_activateChannelsByWork)
            {
                var activeChannels = ActuatorDataHelper.GetActiveChannels();
                // The count is set before the per-channel calls are queued to the UI thread.
                View.ChannelsCount = (uint)activeChannels.Count;

                foreach (var channel in activeChannels)
                    View.BeginInvoke(new MethodInvoker(() => View.AddActiveChannel(channel - 1)));
            }
        }

        private void _controller_RequestDataReady(object sender, RequestDataReadyArgs<MELVALINUpdateType, MELVALINDataValueType> e)
        {
            if (IsActive)
            {
                MELVALINUpdateType updateType = e.UpdateType;
                // The actuator number is derived by the helper from the update type's enum name,
                // for example from "Ch3Data".
                uint actuator = ActuatorDataHelper.GetActuatorNum(updateType.ToString());

                switch (e.UpdateType)
                {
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
                        // Work is the sum of WorkIn and WorkOut. uint.MaxValue in either register
                        // means no value, and the result is then uint.MaxValue too. Example:
                        // WorkIn 120 and WorkOut 30 give Work 150, while WorkIn uint.MaxValue
                        // gives uint.MaxValue. The sum is computed in uint before it becomes a
                        // double.
                        var workValues = new Dictionary<MELVALINDataValueType, double>();

                        //Combine work-in and work-out registers to work register
                        if (e.UintValues[MELVALINDataValueType.WorkIn] != uint.MaxValue && e.UintValues[MELVALINDataValueType.WorkOut] != uint.MaxValue)
                            workValues.Add(MELVALINDataValueType.Work, e.UintValues[MELVALINDataValueType.WorkIn] + e.UintValues[MELVALINDataValueType.WorkOut]);
                        else
                            workValues.Add(MELVALINDataValueType.Work, uint.MaxValue);

                        // The lambda reads _activateChannelsByWork when it runs on the UI thread,
                        // not when it is queued.
                        View.BeginInvoke(new MethodInvoker(() => View.UpdateWork(actuator, workValues,_activateChannelsByWork)));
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
                        // Same rule as for work: OverloadIn plus OverloadOut, or uint.MaxValue if
                        // either is uint.MaxValue. The combined key is added to the converted
                        // values from this reading.
                        var data = e.ConvertAllToDouble();
                        //Combine overload-in and overload-out registers to overload register
                        if (e.UintValues[MELVALINDataValueType.OverloadIn] != uint.MaxValue && e.UintValues[MELVALINDataValueType.OverloadOut] != uint.MaxValue)
                            data.Add(MELVALINDataValueType.Overload, e.UintValues[MELVALINDataValueType.OverloadIn] + e.UintValues[MELVALINDataValueType.OverloadOut]);
                        else
                            data.Add(MELVALINDataValueType.Overload, uint.MaxValue);

                        View.BeginInvoke(new MethodInvoker(() => View.UpdateData(actuator, data)));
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
                        // AccDuration is combined from its in and out registers with the same
                        // uint.MaxValue rule, then sent through the same UpdateData path as normal
                        // data.
                        var extData = e.ConvertAllToDouble();                        
                        //Combine accumulate in and accumulate out registers to accumulate duration register
                        if (e.UintValues[MELVALINDataValueType.AccDurationIn] != uint.MaxValue && e.UintValues[MELVALINDataValueType.AccDurationOut] != uint.MaxValue)
                            extData.Add(MELVALINDataValueType.AccDuration, e.UintValues[MELVALINDataValueType.AccDurationIn] + e.UintValues[MELVALINDataValueType.AccDurationOut]);
                        else
                            extData.Add(MELVALINDataValueType.AccDuration, uint.MaxValue);

                        View.BeginInvoke(new MethodInvoker(() => View.UpdateData(actuator, extData)));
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
                        // Error registers go to the view as converted values with no combining.
                        View.BeginInvoke(new MethodInvoker(() => View.UpdateData(actuator, e.ConvertAllToDouble())));
                        break;
                    case MELVALINUpdateType.AppSoftwareNumber:
                        // The whole value set is passed, so the view decides how to form the
                        // software number.
                        View.BeginInvoke(new MethodInvoker(() => View.UpdateAppSoftwareNumber(e.UintValues)));
                        break;
                    case MELVALINUpdateType.ServiceData:
                        // Only the ServiceCode1 register is forwarded. The actuator argument comes
                        // from the helper applied to the name "ServiceData".
                        View.BeginInvoke(new MethodInvoker(() => View.UpdateServiceData(actuator, e.UintValues[MELVALINDataValueType.ServiceCode1])));
                        break;
                    default:
                        break;
                }
            }
        }

        private void View_SaveReport(object sender, CustomEventArgsWith2Params<List<ReportData>, Action> e)
        {
            // Polling stays paused for the whole save. Each branch below resumes it only after the
            // callback has run; the successful battery path resumes it in batteryReader_DataReady.
            _controller.Pause();
            _reportData = e.Paremeter1;
            _action = e.Paremeter2;
            
            if (SDTGlobal.InteligentBatteryConnected == ConnectedBatteryType.None)
            {
                // With no intelligent battery the report is finished straight away and has no
                // battery data.
                _action();
                _controller.Resume();
            }
            else
            {
                // The alive bit is set before the battery read starts and cleared again on cancel
                // or on completion.
                CheckAndSetFrameBitAlive(true);

                // Queues one read of the battery register set for the Nud address, then starts and
                // resumes the reader so the request is processed.
                _batteryReader.AddOneShotRequest(BatteryRegistersHelper.Nud, BatteryRegistersHelper.GetBatteryRegisters());
                _batteryReader.Start();
                _batteryReader.Resume();

                // Only Cancel is handled here. Any other dialog result leaves completion to
                // batteryReader_DataReady, which runs the callback and resumes polling.
                if (_dialogService.ShowProgressDialog("Loading battery data...", true) == DialogResult.Cancel)
                {
                    _batteryReader.CancelOneShotReading();
                    _batteryReader.Pause();
                    // On cancel the report is still produced, without battery data, after the user
                    // is told and the alive bit is cleared.
                    _dialogService.ShowCustomDialog("Battery data was not added to the report", 250, 130);

                    CheckAndSetFrameBitAlive(false);
                    _action();
                    _controller.Resume();
                }
            }
        }

        private void View_SaveServices(object sender, CustomListEventArgs<string> e)
        {
            // A request that arrives while a save is running is dropped, not queued.
            if (!_saveDataWorker.IsBusy)
            {
                // SaveService unboxes this argument with a (uint) cast, so the helper's result
                // must be a boxed uint or the cast throws inside the worker.
                _saveDataWorker.RunWorkerAsync(ServiceNoteHelper.GetServiceNoteCode(e.DataList));
            }
        }

        private void batteryReader_DataReady(Dictionary<uint, RegisterReadData> data)
        {
            if (IsActive)
            {
                // A null result means the read produced no data; the reader is resumed to keep
                // trying, and the dialog and polling stay as they are.
                if (data != null)
                {
                    View.BeginInvoke(new Action(() => _dialogService.UpdateProgress(100)));
                    // The reader is paused and the alive bit cleared before the report is
                    // completed, so the frame is restored even when no cancel happens.
                    _batteryReader.Pause();

                    CheckAndSetFrameBitAlive(false);

                    // The battery rows are appended to the same list the view passed in, so the
                    // view's callback sees them.
                    _reportData.AddRange(BatteryRegistersHelper.GetReportBatteryInfo(data, false));
                    View.BeginInvoke(new Action(() => _dialogService.CompleteSaveData(true)));

                    _action();
                    _controller.Resume();
                }
                else
                {
                    _batteryReader.Resume();
                }
            }
        }

        private void batteryReader_OnProgress(int process)
        {
            // Progress values come from the reader's thread and are marshalled to the UI thread
            // before updating the dialog.
            View.BeginInvoke(new Action(() => _dialogService.UpdateProgress(process)));
        }

        protected void InitSaveDataWorker(Action<object> saveAction)
        {
            _saveDataWorker = new BackgroundWorker();
            // DoWork forwards the RunWorkerAsync argument to the given action, which here is
            // SaveService.
            doWorkEventHandler = (sender, e) => saveAction.Invoke(e.Argument);
            _saveDataWorker.DoWork += doWorkEventHandler;
        }

        private void SaveService(object value)
        {
            // With no matching command the method returns before sending anything and without
            // forcing a ServiceData refresh.
            var serviceCodeCommand = CommandsHelper.CommandsList.FirstOrDefault(x => x.Name.Contains(ServiceCodeCommand));

            if (serviceCodeCommand == null)
                return;

            SendCommandResponse response = SendCommandResponse.SetFailed;

            // First attempt; the loop below retries only after a failed response.
            response = _controller.SendCommand(serviceCodeCommand, (uint)value, uint.MaxValue);

            bool cancelSaveService = false;

            // View.Invoke blocks until the message box closes, so cancelSaveService is set before
            // the loop checks it. Retry sends the command again; Cancel ends the loop with the
            // last failed response.
            while (response != SendCommandResponse.Done && !cancelSaveService)
            {
                cancelSaveService = false;

                string msg = string.Format("Service code hasn't been saved. Command response is '{0}'.", response);

                View.Invoke(new System.Action(() =>
                {
                    if (MessageBox.Show(View, msg, "Error", MessageBoxButtons.RetryCancel) == DialogResult.Cancel)
                        cancelSaveService = true;
                }));

                if (!cancelSaveService)
                    response = _controller.SendCommand(serviceCodeCommand, (uint)value, uint.MaxValue);
            }

            // Success is confirmed only for a Done response; a cancelled save ends with no further
            // message.
            if (response == SendCommandResponse.Done)
            {
                View.Invoke(new System.Action(() => MessageBox.Show(View, "Service code has been saved successfully to the control box.")));
            }

            // ServiceData is forced after success or cancel so the view shows the code the
            // controller actually holds.
            _controller.ForceRequest(MELVALINUpdateType.ServiceData);
        }

        public override void OnActivated()
        {
            _controller.Resume();
            SDTLogger.Debug("ReportPresenter: OnActivated");
            // Re-issues the last request, so the view gets fresh values right after activation.
            _controller.ForceLastRequest();
        }

        public override void OnDeactivated()
        {
            _controller.Pause();
            // Pausing alone is not enough here; the pending request is also cancelled, so no stale
            // result arrives after the tab is left.
            _controller.CancelRequest();
        }

        public override void Dispose()
        {
            View.SaveReport -= View_SaveReport;
            View.SaveServices -= View_SaveServices;

            // These handlers were attached in OnInitialized. The null checks cover a presenter
            // disposed before initialization ran.
            if (_batteryReader != null)
            {
                _batteryReader.OneShotReadProgress -= batteryReader_OnProgress;
                _batteryReader.OneShotDataReady -= batteryReader_DataReady;
            }

            if (_controller != null)
                _controller.RequestDataReady -= _controller_RequestDataReady;

            if (_saveDataWorker != null)
                _saveDataWorker.DoWork -= doWorkEventHandler;

            // Removing the channel-detection handler is harmless if it was never added, and it
            // stops a later detection from touching a disposed view.
            SDTGlobal.ChannelsDetected -= OnChannelsDetected;

            base.Dispose();
        }
    }
}
