/*
 * Presenter for the analog controls view that feeds it data from a shared PJ2 subscription
 * scheduler. The view sends a tab index, and the presenter changes which request set the scheduler
 * polls. When communication is enabled, initialization fetches the scheduler, builds one request
 * list per tab and subscribes to its results. It starts the scheduler and leaves it paused with
 * the tab 0 set loaded. StopReadData pauses it on a background task, and UpdateReadData waits for
 * that task before swapping requests on another task. Results without errors are forwarded to the
 * view only while the presenter is active.
 */
using RenviNix.Helpers;
using Calvoro.CB.SDT.SDK;
using Calvoro.CB.SDT.SDK.Communication.Core;
using Calvoro.CB.SDT.SDK.Communication.Services.Subscription;
using Calvoro.CB.SDT.SDK.Communication.Types;
using Calvoro.CB.SDT.SDK.Controls;
using Calvoro.CB.SDT.SDK.Logging;
using Calvoro.CB.SDT.SDK.MVP;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace RenviNix.Tabs.Controls
{
    public class ContolsAnalogPresenter : Presenter<ControlsAnalogView>
    {
        /// <summary>
        /// Stays null when the communication type is NoCommunication, which is why every use is
        /// null-checked.
        /// </summary>
        private PJ2SubscriptionScheduler<MELVALINUpdateType, MELVALINDataValueType> _controller;
        /// <summary>
        /// Built once and re-added on every switch to tab 1; _requestHFrame plays the same role for
        /// tab 0.
        /// </summary>
        private List<PJ2Request<MELVALINUpdateType>> _requestIBCodes;
        private List<PJ2Request<MELVALINUpdateType>> _requestHFrame;
        /// <summary>
        /// Tab index last received through UpdateReadData; it starts at 0 to match the initial
        /// HFrames request.
        /// </summary>
        private uint _currentTabMonutorReader;
        /// <summary>
        /// Latest pause task from StopReadData, kept so UpdateReadData can wait for it and a late
        /// pause cannot undo the Resume in ChangeDataRequest.
        /// </summary>
        private Task _stopReadDataTask;

        public override void OnInitialized(ServiceLocator serviceLocator, DialogService dialogService)
        {
            View.UpdateReadData += new EventHandler<uint>(UpdateReadData);
            View.StopReadData += new EventHandler(StopReadData);
            if (SDTGlobal.CommunicationType != GlobalCommunication.CommunicationTypeEnum.NoCommunication)
            {
                _controller = (PJ2SubscriptionScheduler<MELVALINUpdateType, MELVALINDataValueType>)serviceLocator.GetService<PJ2SubscriptionScheduler<MELVALINUpdateType, MELVALINDataValueType>>();
                _requestIBCodes = new List<PJ2Request<MELVALINUpdateType>>() {
                    new PJ2Request<MELVALINUpdateType>(MELVALINUpdateType.IBCodeStatus,RequestPriority.EachTime,false)
                };
                _requestHFrame = new List<PJ2Request<MELVALINUpdateType>>() {
                    new PJ2Request<MELVALINUpdateType>(MELVALINUpdateType.HFrames,RequestPriority.EachTime,false)
                };
                _controller.InitPj2Params(CommandParamsHelper.Pj2IdList);
                this._controller.RequestDataReady += new EventHandler<RequestDataReadyArgs<MELVALINUpdateType, MELVALINDataValueType>>(this._controller_RequestDataReady);
                // Started and paused at once, so it sits idle with its initial requests until
                // OnActivated or ChangeDataRequest resumes it.
                this._controller.Start();
                this._controller.Pause();
                // PowerRequestBLE is added alone, and ChangeDataRequest never removes it, so it
                // stays polled on both tabs.
                this._controller.AddRequest(new PJ2Request<MELVALINUpdateType>(MELVALINUpdateType.PowerRequestBLE, RequestPriority.EachTime, false), false);
                this._controller.AddRequest(this._requestHFrame, false);
            }
            _currentTabMonutorReader = 0;
        }

        private void StopReadData(object sender, EventArgs e)
        {
            // The pause runs on a task so the view's event handler returns without blocking on the
            // scheduler.
            _stopReadDataTask = new Task(() => {
                if (_controller != null)
                    _controller.Pause();
            });
            _stopReadDataTask.Start();
        }

        private void UpdateReadData(object sender, uint e)
        {
            // Any pause task is waited on, whether it is running or still waiting to be scheduled.
            if (_stopReadDataTask != null)
                _stopReadDataTask.Wait();
            _currentTabMonutorReader = e;
            // Example: e = 1 waits for any pause, stores 1, then on a new task removes HFrames and
            // adds the IBCodeStatus list.
            new Task(() => ChangeDataRequest(e)).Start();
        }

        //Change data frame
        private void ChangeDataRequest(uint tabIndex)
        {
            if (_controller == null)
                return;
            _controller.Pause();
            // Any index other than 0 or 1 leaves the requests unchanged, so the scheduler is only
            // paused and resumed.
            if (tabIndex == 0)
            {
                _controller.RemoveRequest(MELVALINUpdateType.IBCodeStatus);
                _controller.AddRequest(_requestHFrame, false);
            }
            else if (tabIndex == 1)
            {
                _controller.RemoveRequest(MELVALINUpdateType.HFrames);
                _controller.AddRequest(_requestIBCodes, false);
            }
            _controller.Resume();
        }

        private void _controller_RequestDataReady(object sender, RequestDataReadyArgs<MELVALINUpdateType, MELVALINDataValueType> e)
        {
            SDTLogger.Debug($"ControlsAnalogPresenter: Controller RequestDataReady for {e.UpdateType.ToString()}");
            // PowerRequestBLE results pass this filter on both tabs, alongside whichever of
            // HFrames or IBCodeStatus is currently requested.
            if ((e.UpdateType == MELVALINUpdateType.HFrames || e.UpdateType == MELVALINUpdateType.IBCodeStatus || e.UpdateType == MELVALINUpdateType.PowerRequestBLE)
                && IsActive)
            {
                // A single error value drops the whole result, so the view keeps its previous
                // values.
                if (e.ErrorValues.Count() == 0)
                    View.UpdateView(e.UintValues);
            }
        }

        public override void OnActivated()
        {
            if (_controller != null)
                _controller.Resume();
        }

        public override void Dispose()
        {
            if (_controller != null)
                _controller.RequestDataReady -= _controller_RequestDataReady;
            base.Dispose();
        }
    }
}
