/*
 * Presenter for the controls view that draws data from two sources chosen by tab index. A fast
 * frame monitor serves tabs 0 and 1, and a PJ2 subscription scheduler serves tab 2. The monitor is
 * always fetched and started with the tab 0 frames, while the scheduler exists only when
 * communication is enabled. The scheduler starts paused with IBCodeStatus and PowerRequestLCI
 * requests. The same tab-based switch runs on a tab change from the view (on a background task),
 * on activation, and once when SDTGlobal reports that view initialization has finished.
 * StopReadData and OnDeactivated pause both sources, and deactivation also cancels the scheduler's
 * request.
 */
using RenviNix.Helpers;
using Calvoro.CB.SDT.SDK;
using Calvoro.CB.SDT.SDK.Communication.Core;
using Calvoro.CB.SDT.SDK.Communication.Services.FrameMonitoring;
using Calvoro.CB.SDT.SDK.Communication.Services.Subscription;
using Calvoro.CB.SDT.SDK.Communication.Types;
using Calvoro.CB.SDT.SDK.Controls;
using Calvoro.CB.SDT.SDK.Logging;
using Calvoro.CB.SDT.SDK.MVP;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace RenviNix.Tabs.Controls
{
    public class ContolsPresenter : Presenter<ControlsView>
    {
        /// <summary>
        /// Always resolved from the service locator, unlike _controller, and used without a null
        /// check in every handler except Dispose.
        /// </summary>
        private FastFrameMonitor<MELVALINUpdateType, MELVALINDataValueType> _monitor;
        private PJ2SubscriptionScheduler<MELVALINUpdateType, MELVALINDataValueType> _controller;
        /// <summary>
        /// Selected tab: 0 and 1 use the monitor, and 2 or any larger value uses the scheduler in
        /// OnActivated and OnViewInitialized.
        /// </summary>
        private uint _currentTabMonutorReader;
        private Task _stopReadDataTask;

        //Init frame monitor
        public override void OnInitialized(ServiceLocator serviceLocator, DialogService dialogService)
        {
            View.UpdateReadData += new EventHandler<uint>(UpdateReadData);
            View.StopReadData += new EventHandler(StopReadData);
            SDTGlobal.InitViewFinished += new SDTGlobal.OnInitViewFinished(OnViewInitialized);

            if (SDTGlobal.CommunicationType != GlobalCommunication.CommunicationTypeEnum.NoCommunication)
            {
                _controller = (PJ2SubscriptionScheduler<MELVALINUpdateType, MELVALINDataValueType>)serviceLocator.GetService<PJ2SubscriptionScheduler<MELVALINUpdateType, MELVALINDataValueType>>();
                // These two requests stay fixed for the presenter's lifetime; tab changes only
                // pause or resume the scheduler rather than editing its requests.
                List<PJ2Request<MELVALINUpdateType>> list = new List<PJ2Request<MELVALINUpdateType>>() {
                    new PJ2Request<MELVALINUpdateType>(MELVALINUpdateType.IBCodeStatus,RequestPriority.EachTime,false),
                     new PJ2Request<MELVALINUpdateType>(MELVALINUpdateType.PowerRequestLCI, RequestPriority.EachTime, false)
               };
                _controller.InitPj2Params(CommandParamsHelper.Pj2IdList);
                this._controller.RequestDataReady += new EventHandler<RequestDataReadyArgs<MELVALINUpdateType, MELVALINDataValueType>>(this._controller_RequestDataReady);
                this._controller.Start();
                // Left paused after starting, so tab 0 begins with only the monitor delivering
                // data.
                this._controller.Pause();
                this._controller.AddRequest(list, false);
            }

            _monitor = (FastFrameMonitor<MELVALINUpdateType, MELVALINDataValueType>)serviceLocator.GetService<FastFrameMonitor<MELVALINUpdateType, MELVALINDataValueType>>();

            // The tab 0 frame set, matching the initial _currentTabMonutorReader of 0.
            _monitor.AddFramesRequest(new MELVALINUpdateType[] { MELVALINUpdateType.HAFrames, MELVALINUpdateType.PowerRequest });
            _monitor.DataReady += new Action<RequestDataReadyArgs<MELVALINUpdateType, MELVALINDataValueType>>(Monitor_DataReady);
            _monitor.Start();
            _currentTabMonutorReader = 0;
        }

        private void StopReadData(object sender, EventArgs e)
        {
            _stopReadDataTask = new Task(() => {
                _monitor.Pause();
                if (_controller != null)
                    _controller.Pause();
            });
            _stopReadDataTask.Start();
        }

        private void UpdateReadData(object sender, uint e)
        {
            // Waiting here keeps a pending pause from running after the Resume calls made for the
            // new tab.
            if (_stopReadDataTask != null)
                _stopReadDataTask.Wait();
            _currentTabMonutorReader = e;
            // Example: e = 2 waits for any pause, stores 2, then on a task pauses the monitor and
            // resumes the scheduler if it was paused.
            new Task(() => ChangeDataRequest(e)).Start();
        }

        //Change data frame
        private void ChangeDataRequest(uint tabIndex)
        {
            // Tabs 0 and 1 pause the scheduler and rebuild the monitor's frame list; PowerRequest
            // is requested on both.
            if (tabIndex == 0 || tabIndex == 1)
            {
                if (_controller != null)
                    _controller.Pause();
                if (tabIndex == 0)
                {
                    // The frame list is cleared before adding, so frames from the previous tab are
                    // not requested again.
                    _monitor.ClearFrameRequests();
                    _monitor.AddFramesRequest(new MELVALINUpdateType[] { MELVALINUpdateType.HAFrames, MELVALINUpdateType.PowerRequest });
                    _monitor.Resume();
                }
                else
                {
                    _monitor.ClearFrameRequests();
                    _monitor.AddFramesRequest(new MELVALINUpdateType[] { MELVALINUpdateType.OtherFrames, MELVALINUpdateType.PowerRequest });
                    _monitor.Resume();
                }
                if (_monitor.IsPaused)
                    _monitor.Resume();
            }
            else if (tabIndex == 2)
            {
                // Tab 2 switches sources only when the scheduler exists and is paused; otherwise
                // the monitor is left running. Indexes above 2 change nothing here.
                if (_controller != null && _controller.IsPaused)
                {
                    _monitor.Pause();
                    _controller.Resume();
                }

            }
        }

        private void _controller_RequestDataReady(object sender, RequestDataReadyArgs<MELVALINUpdateType, MELVALINDataValueType> e)
        {
            // Scheduler results are forwarded without checking error values, and only while the
            // presenter is active.
            if ((e.UpdateType == MELVALINUpdateType.IBCodeStatus || e.UpdateType == MELVALINUpdateType.PowerRequestLCI)
                && IsActive)
            {
                View.UpdateView(e.UintValues);
            }
        }

        private void Monitor_DataReady(RequestDataReadyArgs<MELVALINUpdateType, MELVALINDataValueType> obj)
        {
            // The double negation reduces to PowerRequest, HAFrames or OtherFrames, which are
            // exactly the monitor frames this presenter requests. Unlike scheduler results, these
            // are forwarded without an IsActive check.
            if (!(obj.UpdateType != MELVALINUpdateType.PowerRequest && obj.UpdateType != MELVALINUpdateType.HAFrames)
                || obj.UpdateType == MELVALINUpdateType.OtherFrames)
                View.UpdateView(obj.UintValues);
        }

        public override void OnActivated()
        {
            // Same selection as ChangeDataRequest, but indexes above 2 also use the scheduler, and
            // the monitor is resumed unconditionally on tabs 0 and 1.
            if (_currentTabMonutorReader == 0 || _currentTabMonutorReader == 1)
            {
                if (_controller != null)
                    _controller.Pause();
                if (_currentTabMonutorReader == 0)
                {
                    _monitor.ClearFrameRequests();
                    _monitor.AddFramesRequest(new MELVALINUpdateType[] { MELVALINUpdateType.HAFrames, MELVALINUpdateType.PowerRequest });
                }
                else
                {
                    _monitor.ClearFrameRequests();
                    _monitor.AddFramesRequest(new MELVALINUpdateType[] { MELVALINUpdateType.OtherFrames, MELVALINUpdateType.PowerRequest });
                }
                _monitor.Resume();
            }
            else
            {
                _monitor.Pause();
                if (_controller != null)
                    _controller.Resume();
            }
        }

        public override void OnDeactivated()
        {
            SDTLogger.Debug($"ControlPresenter: OnDeactivated");
            if (_controller != null)
            {
                _controller.Pause();
                // Beyond pausing, the scheduler's request is cancelled on deactivation;
                // OnActivated only resumes it.
                _controller.CancelRequest();
            }
            _monitor.Pause();
        }

        private void OnViewInitialized()
        {

            // Unsubscribes first, so this handler runs only once per presenter even if the global
            // event is raised again.
            SDTGlobal.InitViewFinished -= OnViewInitialized;

            // Reapplies the stored tab's source selection once view initialization has finished,
            // using the same logic as OnActivated.
            if (_currentTabMonutorReader == 0 || _currentTabMonutorReader == 1)
            {
                if (_controller != null)
                    _controller.Pause();
                if (_currentTabMonutorReader == 0)
                {
                    _monitor.ClearFrameRequests();
                    _monitor.AddFramesRequest(new MELVALINUpdateType[] { MELVALINUpdateType.HAFrames, MELVALINUpdateType.PowerRequest });
                }
                else
                {
                    _monitor.ClearFrameRequests();
                    _monitor.AddFramesRequest(new MELVALINUpdateType[] { MELVALINUpdateType.OtherFrames, MELVALINUpdateType.PowerRequest });
                }
                _monitor.Resume();
            }
            else
            {
                _monitor.Pause();
                if (_controller != null)
                    _controller.Resume();
            }
        }

        public override void Dispose()
        {
            // Detaches both data handlers so the shared monitor and scheduler stop calling into
            // this presenter after disposal.
            if (_monitor != null)
                _monitor.DataReady -= Monitor_DataReady;
            if (_controller != null)
                _controller.RequestDataReady -= _controller_RequestDataReady;
            base.Dispose();
        }
    }
}
