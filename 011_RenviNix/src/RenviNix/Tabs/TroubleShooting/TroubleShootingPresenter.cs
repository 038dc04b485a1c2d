/*
 * Drives a troubleshooting tab that shows live per-channel actuator counters, error states and
 * control-box statistics, and can export a full register dump. On initialization it registers
 * polling requests for channels 1 to 4, plus any of channels 5 to 12 that are both defined and
 * activated. Each result passes through Scheduler_RequestDataReady into the view, and most view
 * updates are queued with BeginInvoke. Activation forces the last request again, deactivation
 * pauses and cancels polling, and the IsActive check drops results that arrive late. The save
 * button pauses polling and runs the read-all-registers service behind a wait window; its callback
 * resumes polling, writes a CSV log, zips it with a password and mails it, deleting both files
 * only when sending succeeds.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using RenviNix.Helpers;
using ICSharpCode.SharpZipLib.Zip;
using Calvoro.CB.SDT.SDK;
using Calvoro.CB.SDT.SDK.Communication.Core;
using Calvoro.CB.SDT.SDK.Communication.Services.Subscription;
using Calvoro.CB.SDT.SDK.Communication.Types;
using Calvoro.CB.SDT.SDK.Controls;
using Calvoro.CB.SDT.SDK.Logging;
using Calvoro.CB.SDT.SDK.MVP;
using static Calvoro.CB.SDT.SDK.SDTGlobal;

namespace RenviNix.Tabs.TroubleShooting
{
    /// <summary>
    /// Presenter for the troubleshooting tab; it attaches to the scheduler's results and to the
    /// view's save button, and detaches both again in Dispose.
    /// </summary>
    public class TroubleShootingPresenter : Presenter<TroubleShootingView>
    {
        /// <summary>
        /// Name of the CSV register dump, written into ViewDllDirectory and deleted after a
        /// successful mail send.
        /// </summary>
        private const string logFileName = "registers.log";
        /// <summary>
        /// The archive name is read in two places: SaveAllRegistersToFile creates the file, and
        /// _allRegistersDataReady tests whether it still exists to decide whether the send
        /// succeeded, so both must use this one constant.
        /// </summary>
        private const string zipFileName = "Troubleshooting_log.zip";
        /// <summary>
        /// Applied to the zip stream before the entry is written, so the archived log is encrypted
        /// and needs this password to open.
        /// </summary>
        private const string zipPassword = "<zip-password>";

        /// <summary>
        /// Polling scheduler taken from the service locator in OnInitialized; it is cancelled and
        /// paused while a register dump runs, and resumed when the dump finishes or is cancelled.
        /// </summary>
        private PJ2SubscriptionScheduler<MELVALINUpdateType, MELVALINDataValueType> _scheduler;
        /// <summary>
        /// Reads every register in one pass; it is resumed only for a save, and paused again in the
        /// callback or on cancel.
        /// </summary>
        private ReadAllRegistersService _readAllService;
        /// <summary>
        /// Shows and closes the wait window and the result message for the save flow.
        /// </summary>
        private DialogService _dialogService;

        private const string Title = "";

        /// <summary>
        /// The base handler runs first; then the scheduler repeats its last request so the tab gets
        /// fresh values.
        /// </summary>
        public override void OnActivated()
        {
            base.OnActivated();
            SDTLogger.Debug("SummaryPresenter: OnActivated");

            _scheduler.ForceLastRequest();
        }

        /// <summary>
        /// While the tab is hidden, the scheduler is paused and its current request cancelled; any
        /// result still delivered is discarded by the IsActive check in Scheduler_RequestDataReady.
        /// </summary>
        public override void OnDeactivated()
        {
            SDTLogger.Debug("ActuatorsPresenter: OnDeactivated");

            _scheduler.Pause();
            _scheduler.CancelRequest();
        }

        /// <summary>
        /// Runs once per presenter: stores the services, builds and registers the polling list,
        /// subscribes to results and to the save button, and fills the channel rows now or once
        /// channel detection completes.
        /// </summary>
        public override void OnInitialized(ServiceLocator serviceLocator, DialogService dialogService)
        {
            _readAllService = serviceLocator.GetService<ReadAllRegistersService>();
            _scheduler = serviceLocator.GetService<PJ2SubscriptionScheduler<MELVALINUpdateType, MELVALINDataValueType>>();
            _scheduler.ResumeAutomatically = true;
            _dialogService = dialogService;

            // Add requests
            List<PJ2Request<MELVALINUpdateType>> requestsToAdd = new List<PJ2Request<MELVALINUpdateType>>()
            {
                new PJ2Request<MELVALINUpdateType> (MELVALINUpdateType.Ch1Data,         RequestPriority.EachTime, false),
                new PJ2Request<MELVALINUpdateType> (MELVALINUpdateType.Ch2Data,         RequestPriority.EachTime, false),
                new PJ2Request<MELVALINUpdateType> (MELVALINUpdateType.Ch3Data,         RequestPriority.EachTime, false),
                new PJ2Request<MELVALINUpdateType> (MELVALINUpdateType.Ch4Data,         RequestPriority.EachTime, false),

                new PJ2Request<MELVALINUpdateType> (MELVALINUpdateType.Ch1Work,         RequestPriority.EachTime, false),
                new PJ2Request<MELVALINUpdateType> (MELVALINUpdateType.Ch2Work,         RequestPriority.EachTime, false),
                new PJ2Request<MELVALINUpdateType> (MELVALINUpdateType.Ch3Work,         RequestPriority.EachTime, false),
                new PJ2Request<MELVALINUpdateType> (MELVALINUpdateType.Ch4Work,         RequestPriority.EachTime, false),

                new PJ2Request<MELVALINUpdateType> (MELVALINUpdateType.Ch1ExtendData,   RequestPriority.EachTime, false),
                new PJ2Request<MELVALINUpdateType> (MELVALINUpdateType.Ch2ExtendData,   RequestPriority.EachTime, false),
                new PJ2Request<MELVALINUpdateType> (MELVALINUpdateType.Ch3ExtendData,   RequestPriority.EachTime, false),
                new PJ2Request<MELVALINUpdateType> (MELVALINUpdateType.Ch4ExtendData,   RequestPriority.EachTime, false),

                new PJ2Request<MELVALINUpdateType> (MELVALINUpdateType.Ch1Errors,       RequestPriority.EachTime, false),
                new PJ2Request<MELVALINUpdateType> (MELVALINUpdateType.Ch2Errors,       RequestPriority.EachTime, false),
                new PJ2Request<MELVALINUpdateType> (MELVALINUpdateType.Ch3Errors,       RequestPriority.EachTime, false),
                new PJ2Request<MELVALINUpdateType> (MELVALINUpdateType.Ch4Errors,       RequestPriority.EachTime, false),
                new PJ2Request<MELVALINUpdateType> (MELVALINUpdateType.CBErrorsCount,   RequestPriority.EachTime, false),
                new PJ2Request<MELVALINUpdateType> (MELVALINUpdateType.ErrorStatus,     RequestPriority.EachTime, false),

                new PJ2Request<MELVALINUpdateType> (MELVALINUpdateType.CBStatus,        RequestPriority.EachTime, false),
                new PJ2Request<MELVALINUpdateType> (MELVALINUpdateType.Ch1Status,       RequestPriority.EachTime, false),
                new PJ2Request<MELVALINUpdateType> (MELVALINUpdateType.Ch2Status,       RequestPriority.EachTime, false),
                new PJ2Request<MELVALINUpdateType> (MELVALINUpdateType.Ch3Status,       RequestPriority.EachTime, false),
                new PJ2Request<MELVALINUpdateType> (MELVALINUpdateType.Ch4Status,       RequestPriority.EachTime, false),

                new PJ2Request<MELVALINUpdateType> (MELVALINUpdateType.Ch1PosLostCount, RequestPriority.EachTime, false),
                new PJ2Request<MELVALINUpdateType> (MELVALINUpdateType.Ch2PosLostCount, RequestPriority.EachTime, false),
                new PJ2Request<MELVALINUpdateType> (MELVALINUpdateType.Ch3PosLostCount, RequestPriority.EachTime, false),
                new PJ2Request<MELVALINUpdateType> (MELVALINUpdateType.Ch4PosLostCount, RequestPriority.EachTime, false),
            };

            // Channels 1 to 4 above are always polled, every type on each cycle, with the third
            // argument false. Each external channel adds six requests only when its
            // ExternalChannelDefined entry is true and its bit is set in ActivatedChannels. The
            // array index is the channel number minus 5, so index 0 is channel 5. Work and Data
            // are polled each time, the other four types every fifth cycle, and the third argument
            // is true.
            if (ExternalChannelDefined[0] && (ActivatedChannels & ActiveChannels.Channel5) != ActiveChannels.None)
            {
                requestsToAdd.Add(new PJ2Request<MELVALINUpdateType>(MELVALINUpdateType.Ch5Work, RequestPriority.EachTime, true));
                requestsToAdd.Add(new PJ2Request<MELVALINUpdateType>(MELVALINUpdateType.Ch5Data, RequestPriority.EachTime, true));
                requestsToAdd.Add(new PJ2Request<MELVALINUpdateType>(MELVALINUpdateType.Ch5ExtendData, RequestPriority.EveryFifth, true));
                requestsToAdd.Add(new PJ2Request<MELVALINUpdateType>(MELVALINUpdateType.Ch5Errors, RequestPriority.EveryFifth, true));
                requestsToAdd.Add(new PJ2Request<MELVALINUpdateType>(MELVALINUpdateType.Ch5Status, RequestPriority.EveryFifth, true));
                requestsToAdd.Add(new PJ2Request<MELVALINUpdateType>(MELVALINUpdateType.Ch5PosLostCount, RequestPriority.EveryFifth, true));
            }

            // Same pattern shifted by one: channel 6 uses index 1 and the Channel6 flag.
            if (ExternalChannelDefined[1] && (ActivatedChannels & ActiveChannels.Channel6) != ActiveChannels.None)
            {
                requestsToAdd.Add(new PJ2Request<MELVALINUpdateType>(MELVALINUpdateType.Ch6Work, RequestPriority.EachTime, true));
                requestsToAdd.Add(new PJ2Request<MELVALINUpdateType>(MELVALINUpdateType.Ch6Data, RequestPriority.EachTime, true));
                requestsToAdd.Add(new PJ2Request<MELVALINUpdateType>(MELVALINUpdateType.Ch6ExtendData, RequestPriority.EveryFifth, true));
                requestsToAdd.Add(new PJ2Request<MELVALINUpdateType>(MELVALINUpdateType.Ch6Errors, RequestPriority.EveryFifth, true));
                requestsToAdd.Add(new PJ2Request<MELVALINUpdateType>(MELVALINUpdateType.Ch6Status, RequestPriority.EveryFifth, true));
                requestsToAdd.Add(new PJ2Request<MELVALINUpdateType>(MELVALINUpdateType.Ch6PosLostCount, RequestPriority.EveryFifth, true));
            }

            if (ExternalChannelDefined[2] && (ActivatedChannels & ActiveChannels.Channel7) != ActiveChannels.None)
            {
                requestsToAdd.Add(new PJ2Request<MELVALINUpdateType>(MELVALINUpdateType.Ch7Work, RequestPriority.EachTime, true));
                requestsToAdd.Add(new PJ2Request<MELVALINUpdateType>(MELVALINUpdateType.Ch7Data, RequestPriority.EachTime, true));
                requestsToAdd.Add(new PJ2Request<MELVALINUpdateType>(MELVALINUpdateType.Ch7ExtendData, RequestPriority.EveryFifth, true));
                requestsToAdd.Add(new PJ2Request<MELVALINUpdateType>(MELVALINUpdateType.Ch7Errors, RequestPriority.EveryFifth, true));
                requestsToAdd.Add(new PJ2Request<MELVALINUpdateType>(MELVALINUpdateType.Ch7Status, RequestPriority.EveryFifth, true));
                requestsToAdd.Add(new PJ2Request<MELVALINUpdateType>(MELVALINUpdateType.Ch7PosLostCount, RequestPriority.EveryFifth, true));
            }

            if (ExternalChannelDefined[3] && (ActivatedChannels & ActiveChannels.Channel8) != ActiveChannels.None)
            {
                requestsToAdd.Add(new PJ2Request<MELVALINUpdateType>(MELVALINUpdateType.Ch8Work, RequestPriority.EachTime, true));
                requestsToAdd.Add(new PJ2Request<MELVALINUpdateType>(MELVALINUpdateType.Ch8Data, RequestPriority.EachTime, true));
                requestsToAdd.Add(new PJ2Request<MELVALINUpdateType>(MELVALINUpdateType.Ch8ExtendData, RequestPriority.EveryFifth, true));
                requestsToAdd.Add(new PJ2Request<MELVALINUpdateType>(MELVALINUpdateType.Ch8Errors, RequestPriority.EveryFifth, true));
                requestsToAdd.Add(new PJ2Request<MELVALINUpdateType>(MELVALINUpdateType.Ch8Status, RequestPriority.EveryFifth, true));
                requestsToAdd.Add(new PJ2Request<MELVALINUpdateType>(MELVALINUpdateType.Ch8PosLostCount, RequestPriority.EveryFifth, true));
            }

            if (ExternalChannelDefined[4] && (ActivatedChannels & ActiveChannels.Channel9) != ActiveChannels.None)
            {
                requestsToAdd.Add(new PJ2Request<MELVALINUpdateType>(MELVALINUpdateType.Ch9Work, RequestPriority.EachTime, true));
                requestsToAdd.Add(new PJ2Request<MELVALINUpdateType>(MELVALINUpdateType.Ch9Data, RequestPriority.EachTime, true));
                requestsToAdd.Add(new PJ2Request<MELVALINUpdateType>(MELVALINUpdateType.Ch9ExtendData, RequestPriority.EveryFifth, true));
                requestsToAdd.Add(new PJ2Request<MELVALINUpdateType>(MELVALINUpdateType.Ch9Errors, RequestPriority.EveryFifth, true));
                requestsToAdd.Add(new PJ2Request<MELVALINUpdateType>(MELVALINUpdateType.Ch9Status, RequestPriority.EveryFifth, true));
                requestsToAdd.Add(new PJ2Request<MELVALINUpdateType>(MELVALINUpdateType.Ch9PosLostCount, RequestPriority.EveryFifth, true));
            }

            if (ExternalChannelDefined[5] && (ActivatedChannels & ActiveChannels.Channel10) != ActiveChannels.None)
            {
                requestsToAdd.Add(new PJ2Request<MELVALINUpdateType>(MELVALINUpdateType.Ch10Work, RequestPriority.EachTime, true));
                requestsToAdd.Add(new PJ2Request<MELVALINUpdateType>(MELVALINUpdateType.Ch10Data, RequestPriority.EachTime, true));
                requestsToAdd.Add(new PJ2Request<MELVALINUpdateType>(MELVALINUpdateType.Ch10ExtendData, RequestPriority.EveryFifth, true));
                requestsToAdd.Add(new PJ2Request<MELVALINUpdateType>(MELVALINUpdateType.Ch10Errors, RequestPriority.EveryFifth, true));
                requestsToAdd.Add(new PJ2Request<MELVALINUpdateType>(MELVALINUpdateType.Ch10Status, RequestPriority.EveryFifth, true));
                requestsToAdd.Add(new PJ2Request<MELVALINUpdateType>(MELVALINUpdateType.Ch10PosLostCount, RequestPriority.EveryFifth, true));
            }

            if (ExternalChannelDefined[6] && (ActivatedChannels & ActiveChannels.Channel11) != ActiveChannels.None)
            {
                requestsToAdd.Add(new PJ2Request<MELVALINUpdateType>(MELVALINUpdateType.Ch11Work, RequestPriority.EachTime, true));
                requestsToAdd.Add(new PJ2Request<MELVALINUpdateType>(MELVALINUpdateType.Ch11Data, RequestPriority.EachTime, true));
                requestsToAdd.Add(new PJ2Request<MELVALINUpdateType>(MELVALINUpdateType.Ch11ExtendData, RequestPriority.EveryFifth, true));
                requestsToAdd.Add(new PJ2Request<MELVALINUpdateType>(MELVALINUpdateType.Ch11Errors, RequestPriority.EveryFifth, true));
                requestsToAdd.Add(new PJ2Request<MELVALINUpdateType>(MELVALINUpdateType.Ch11Status, RequestPriority.EveryFifth, true));
                requestsToAdd.Add(new PJ2Request<MELVALINUpdateType>(MELVALINUpdateType.Ch11PosLostCount, RequestPriority.EveryFifth, true));
            }

            // Channel 12 reads index 7, the highest index used, so ExternalChannelDefined must
            // hold at least eight entries.
            if (ExternalChannelDefined[7] && (ActivatedChannels & ActiveChannels.Channel12) != ActiveChannels.None)
            {
                requestsToAdd.Add(new PJ2Request<MELVALINUpdateType>(MELVALINUpdateType.Ch12Work, RequestPriority.EachTime, true));
                requestsToAdd.Add(new PJ2Request<MELVALINUpdateType>(MELVALINUpdateType.Ch12Data, RequestPriority.EachTime, true));
                requestsToAdd.Add(new PJ2Request<MELVALINUpdateType>(MELVALINUpdateType.Ch12ExtendData, RequestPriority.EveryFifth, true));
                requestsToAdd.Add(new PJ2Request<MELVALINUpdateType>(MELVALINUpdateType.Ch12Errors, RequestPriority.EveryFifth, true));
                requestsToAdd.Add(new PJ2Request<MELVALINUpdateType>(MELVALINUpdateType.Ch12Status, RequestPriority.EveryFifth, true));
                requestsToAdd.Add(new PJ2Request<MELVALINUpdateType>(MELVALINUpdateType.Ch12PosLostCount, RequestPriority.EveryFifth, true));
            }

            // The full list goes to the scheduler in one call. It holds 27 fixed requests, and up
            // to 75 when all eight external channels qualify.
            _scheduler.AddRequest(requestsToAdd, false);

            // Every request in the list reports through this handler; it is detached again in
            // Dispose.
            _scheduler.RequestDataReady += Scheduler_RequestDataReady;

            // The view is initialized before the save handler is attached and before
            // OnChannelsDetected adds any rows.
            View.Initialize();

            View.SaveButtonClick += View_SaveButtonClick;

            // NotActivated means detection has not finished, so row setup waits for the global
            // ChannelsDetected event. Any other value, including None, calls OnChannelsDetected
            // directly, and that method then rejects None.
            if (ActivatedChannels != ActiveChannels.NotActivated)
                OnChannelsDetected();
            else 
                ChannelsDetected += OnChannelsDetected;
        }

        /// <summary>
        /// Builds one table row per active channel. When no channel is active or the framework
        /// interface is the old type, it returns early and no rows are added.
        /// </summary>
        private void OnChannelsDetected()
        {
            bool isIncorrectInterface = ActivatedChannels == ActiveChannels.None || FrameworkInterface == FrameworkInterfaceType.Old;

            if (isIncorrectInterface)
                return;

            var channels = ActuatorDataHelper.GetActiveChannels();

            // The count is set synchronously, before any row addition is queued, so it is already
            // in place when the first AddActiveChannel call runs.
            View.ChannelsCount = (uint)channels.Count;

            foreach (uint num in channels)
            {
                // Channel numbers are one-based and rows zero-based: channel 1 becomes row 0 and
                // channel 12 becomes row 11. The foreach variable is a fresh capture on each pass,
                // so every queued lambda keeps its own number.
                View.BeginInvoke((MethodInvoker)(() => View.AddActiveChannel(num - 1)));
            }
        }

        /// <summary>
        /// Dispatches each polled result. A result with errors goes to UpdateWithError; otherwise
        /// the update type chooses the view method. Work, Data and ExtendData results also get an
        /// extra combined in-plus-out total.
        /// </summary>
        private void Scheduler_RequestDataReady(object sender, RequestDataReadyArgs<MELVALINUpdateType, MELVALINDataValueType> e)
        {
            // Results delivered while the tab is inactive are dropped without touching the view.
            if (!IsActive)
                return;

            var updateType = e.UpdateType;
            // The actuator number is derived from the enum member's name as text, for example
            // "Ch3Work".
            uint num = ActuatorDataHelper.GetActuatorNum(updateType.ToString());

            // A single error value diverts the whole result, so none of its normal values are
            // shown for that cycle.
            if (e.ErrorValues.Count > 0)
            {
                UpdateWithError(e.UpdateType, num, e.ErrorValues);
                return;
            }

            switch (e.UpdateType)
            {
                case MELVALINUpdateType.CBErrorsCount:
                    // Control-box error counters update the statistics panel rather than an
                    // actuator row, so num is not used here.
                    View.Statistics_UpdateCounters(e.ConvertAllToDouble());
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
                    var work = e.ConvertAllToDouble();
                    // Adds a combined Work column as the sum of the two raw counters, placed
                    // beside the converted in and out values: WorkIn 120 and WorkOut 80 give Work
                    // 200. Both keys must be present in UintValues, or the indexer throws
                    // KeyNotFoundException.
                    work.Add(MELVALINDataValueType.Work, e.UintValues[MELVALINDataValueType.WorkIn] + e.UintValues[MELVALINDataValueType.WorkOut]);
                    // The lambda captures this case's own local dictionary and num, so a later
                    // result does not change what the queued update shows.
                    View.BeginInvoke((MethodInvoker)(() => View.ActuatorTable_UpdateData(num, work)));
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
                    var overload = e.ConvertAllToDouble();
                    // Same pattern for overload counts: OverloadIn 3 plus OverloadOut 4 gives an
                    // Overload value of 7.
                    overload.Add(MELVALINDataValueType.Overload, e.UintValues[MELVALINDataValueType.OverloadIn] + e.UintValues[MELVALINDataValueType.OverloadOut]);
                    View.BeginInvoke((MethodInvoker)(() => View.ActuatorTable_UpdateData(num, overload)));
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
                    var accDuration = e.ConvertAllToDouble();
                    // Same pattern for accumulated duration: AccDurationIn plus AccDurationOut is
                    // stored as AccDuration.
                    accDuration.Add(MELVALINDataValueType.AccDuration, e.UintValues[MELVALINDataValueType.AccDurationIn] + e.UintValues[MELVALINDataValueType.AccDurationOut]);
                    View.BeginInvoke((MethodInvoker)(() => View.ActuatorTable_UpdateData(num, accDuration)));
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
                    // The conversion runs inside the lambda, so it happens when the queued call
                    // executes on the view's thread.
                    View.BeginInvoke((MethodInvoker)(() => View.ActuatorTable_UpdateErrors(num, e.ConvertAllToDouble())));
                    break;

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
                    // Of the channel status, only the DirectionStatus value is passed to the
                    // table.
                    View.BeginInvoke((MethodInvoker)(() => 
                        View.ActuatorTable_UpdateErrorStatus(num, e.UintValues[MELVALINDataValueType.DirectionStatus])));
                    break;

                case MELVALINUpdateType.ErrorStatus:
                    // ErrorState is one code mapped onto three exclusive flags: 1 marks an
                    // actuator error, 2 a control-box error and 3 a controls error. Any other
                    // value, such as 0, clears all three.
                    uint error = e.UintValues[MELVALINDataValueType.ErrorState];
                    var actuatorError = error == 1;
                    var contErr = error == 3;
                    var cbErr = error == 2;

                    View.Statistics_UpdateState(MELVALINDataValueType.ActuatorErrorSum, actuatorError);
                    View.Statistics_UpdateState(MELVALINDataValueType.ControlsErrorCount, contErr);
                    View.Statistics_UpdateState(MELVALINDataValueType.CotrolBoxErrorCount, cbErr);
                    break;

                case MELVALINUpdateType.Ch1PosLostCount:
                case MELVALINUpdateType.Ch2PosLostCount:
                case MELVALINUpdateType.Ch3PosLostCount:
                case MELVALINUpdateType.Ch4PosLostCount:
                case MELVALINUpdateType.Ch5PosLostCount:
                case MELVALINUpdateType.Ch6PosLostCount:
                case MELVALINUpdateType.Ch7PosLostCount:
                case MELVALINUpdateType.Ch8PosLostCount:
                case MELVALINUpdateType.Ch9PosLostCount:
                case MELVALINUpdateType.Ch10PosLostCount:
                case MELVALINUpdateType.Ch11PosLostCount:
                case MELVALINUpdateType.Ch12PosLostCount:
                    View.BeginInvoke((MethodInvoker)(() => View.ActuatorTable_UpdatePositionLost(num, e.ConvertAllToDouble())));
                    break;

                case MELVALINUpdateType.CBStatus:
                    uint CBStatus = e.UintValues[MELVALINDataValueType.CBStatus];
                    // Only bit 6 of the control-box status is read, using mask 0x40: a status of
                    // 65 (0x41) sets the DcgCount state, and 63 (0x3F) clears it.
                    bool isDcg = (CBStatus & (1 << 6)) != 0;
                    View.Statistics_UpdateState(MELVALINDataValueType.DcgCount, isDcg);
                    break;

                default:
                    // Types without their own case are written to the actuator row with their
                    // converted values unchanged.
                    View.ActuatorTable_UpdateData(num, e.ConvertAllToDouble());
                    break;
            }
        }

        /// <summary>
        /// Makes sure a combined column also shows an error when either of its raw counters failed,
        /// then sends the error map to the row. The dictionary is edited in place, so the caller's
        /// ErrorValues gain the extra key.
        /// </summary>
        private void UpdateWithError(MELVALINUpdateType updateType, uint num, Dictionary<MELVALINDataValueType, string> errors)
        {
            switch (updateType)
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
                    // WorkIn's message takes precedence; Work uses WorkOut's message only when
                    // WorkIn had none. The incoming map must not already contain Work, because
                    // Dictionary.Add throws on a duplicate key.
                    if (errors.Keys.Contains(MELVALINDataValueType.WorkIn))
                        errors.Add(MELVALINDataValueType.Work, errors[MELVALINDataValueType.WorkIn]);

                    if (errors.Keys.Contains(MELVALINDataValueType.WorkOut) && !errors.ContainsKey(MELVALINDataValueType.Work))
                        errors.Add(MELVALINDataValueType.Work, errors[MELVALINDataValueType.WorkOut]);

                    View.BeginInvoke((MethodInvoker)(() => View.ActuatorTable_UpdateWithErrors(num, errors)));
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
                    // Same precedence for overload: the OverloadIn message first, OverloadOut only
                    // as a fallback.
                    if (errors.Keys.Contains(MELVALINDataValueType.OverloadIn))
                        errors.Add(MELVALINDataValueType.Overload, errors[MELVALINDataValueType.OverloadIn]);

                    if (errors.Keys.Contains(MELVALINDataValueType.OverloadOut) && !errors.ContainsKey(MELVALINDataValueType.Overload))
                        errors.Add(MELVALINDataValueType.Overload, errors[MELVALINDataValueType.OverloadOut]);

                    View.BeginInvoke((MethodInvoker)(() => View.ActuatorTable_UpdateWithErrors(num, errors)));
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
                    // Same precedence for accumulated duration: the AccDurationIn message first,
                    // AccDurationOut only as a fallback.
                    if (errors.Keys.Contains(MELVALINDataValueType.AccDurationIn))
                        errors.Add(MELVALINDataValueType.AccDuration, errors[MELVALINDataValueType.AccDurationIn]);

                    if (errors.Keys.Contains(MELVALINDataValueType.AccDurationOut) && !errors.ContainsKey(MELVALINDataValueType.AccDuration))
                        errors.Add(MELVALINDataValueType.AccDuration, errors[MELVALINDataValueType.AccDurationOut]);

                    View.BeginInvoke((MethodInvoker)(() => View.ActuatorTable_UpdateWithErrors(num, errors)));
                    break;

                default:
                    // Other types pass their errors to the row unchanged.
                    View.BeginInvoke((MethodInvoker)(() => View.ActuatorTable_UpdateWithErrors(num, errors)));
                    break;
            }
        }

        /// <summary>
        /// Starts a register dump. The flag marks the dump as requested, polling is cancelled and
        /// paused, the read-all service receives the callback and is resumed, and then the wait
        /// window opens.
        /// </summary>
        private void View_SaveButtonClick(object sender, EventArgs e)
        {
            _startReadData = true;

            _scheduler.CancelRequest();
            _scheduler.Pause();

            _readAllService.RequestAllRegistersAsync(_allRegistersDataReady);
            _readAllService.Resume();

            Cursor.Current = Cursors.WaitCursor;

            // Only a Cancel result is handled here: the dump is cancelled and paused, polling
            // resumes, and the window and cursor are reset. On normal completion the callback
            // closes the window instead.
            if (_dialogService.ShowWaitWindow("Download is in progress. Please wait...", 300, 120) == DialogResult.Cancel)
            {
                _readAllService.CancelRequest();
                _readAllService.Pause();

                _scheduler.Resume();

                _dialogService.CloseWaitWindow();
                Cursor.Current = Cursors.Default;
            }
        }

        /// <summary>
        /// Callback of the read-all service. It first pauses the service, resumes polling, closes
        /// the wait window and restores the cursor; it saves only when a requested save is still
        /// pending.
        /// </summary>
        private void _allRegistersDataReady(Dictionary<string, object> values)
        {
            _readAllService.Pause();
            _scheduler.Resume();

            _dialogService.CloseWaitWindow();
            Cursor.Current = Cursors.Default;

            if (!_startReadData)
                return;

            // The flag is cleared before saving, so a repeated callback for the same request
            // returns without saving a second time.
            _startReadData = false;

            SaveAllRegisters(values);
            // The archive is deleted only when the mail is sent; a failed send has already been
            // reported by the mail helper.
            if (!File.Exists(Path.Combine(ViewDllDirectory, zipFileName)))
                _dialogService.ShowCustomDialog("The report has been sent to email.", 300, 120);
        }

        /// <summary>
        /// Turns the register map into report rows, keeping only ulong and string values; other
        /// types and nulls are skipped. For example, a map holding a ulong, a string and an int
        /// yields two rows. Rows follow the dictionary's enumeration order.
        /// </summary>
        public void SaveAllRegisters(Dictionary<string, object> registersData)
        {
            List<ReportData> dataList = new List<ReportData>();

            foreach (KeyValuePair<string, object> r in registersData)
            {
                if (r.Value is ulong)
                    dataList.Add(new ReportData(r.Key, ((ulong)r.Value).ToString()));
                else if (r.Value is string)
                    dataList.Add(new ReportData(r.Key, ((string)r.Value).ToString()));
            }

            //Save file
            SaveAllRegistersToFile(dataList);
        }

        /// <summary>
        /// Set by the save button and cleared by the callback; the getter is public and the setter
        /// private.
        /// </summary>
        public bool _startReadData
        {
            get;
            private set;
        }

        private void SaveAllRegistersToFile(List<ReportData> dataList)
        {
            // Both files are placed in ViewDllDirectory, so that folder must be writable.
            string logFilePath = Path.Combine(ViewDllDirectory, logFileName);
            string zipFilePath = Path.Combine(ViewDllDirectory, zipFileName);

            // The CSV is written completely before it is reopened for zipping.
            FileHelper.CreateCSVReportFile(logFilePath, "", dataList);

            // File.Create overwrites any archive left from an earlier failed send. The nested
            // usings dispose the zip stream before the file stream, which completes the archive
            // before it is mailed.
            using (FileStream fsOut = File.Create(zipFilePath))
            using (ZipOutputStream zipStream = new ZipOutputStream(fsOut))
            {
                // Level 9 is the highest compression level the zip stream accepts.
                zipStream.SetLevel(9);
                // The password is set before the first entry is added, so that entry is written
                // encrypted.
                zipStream.Password = zipPassword;

                byte[] buffer = new byte[4096];

                // The entry uses the bare file name, so the log sits at the archive root and
                // carries the log file's last write time.
                ZipEntry entry = new ZipEntry(Path.GetFileName(logFilePath));
                entry.DateTime = File.GetLastWriteTime(logFilePath);
                zipStream.PutNextEntry(entry);

                using (FileStream fs = File.OpenRead(logFilePath))
                {
                    int sourceBytes;
                    // Copies in 4096-byte chunks until Read returns 0. A 10000-byte log reads
                    // 4096, 4096, 1808 and then 0 bytes, and the final zero-length Write does
                    // nothing.
                    do
                    {
                        sourceBytes = fs.Read(buffer, 0, buffer.Length);
                        zipStream.Write(buffer, 0, sourceBytes);
                    } while (sourceBytes > 0);
                }

                zipStream.CloseEntry();
            }

            // The files are deleted only when the helper reports a successful send; otherwise both
            // stay, and the callback then skips the success message.
            if (EmailHelper.SendEmailReport(zipFilePath, "OneConnect™ for Microsoft Windows Trouble shooting log"))
            {
                File.Delete(logFilePath);
                File.Delete(zipFilePath);
            }
        }

        /// <summary>
        /// Detaches the scheduler and save-button handlers before the base cleanup; the null check
        /// covers disposal before OnInitialized has run.
        /// </summary>
        public override void Dispose()
        {
            if (_scheduler != null)
                _scheduler.RequestDataReady -= Scheduler_RequestDataReady;

            View.SaveButtonClick -= View_SaveButtonClick;

            base.Dispose();
        }
    }
}
