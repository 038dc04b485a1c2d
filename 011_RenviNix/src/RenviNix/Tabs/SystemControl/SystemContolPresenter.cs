/*
 * Hooks the view's three events in OnInitialized and forwards each to the BusinessContext
 * singleton. _isSending records whether a send was started and not stopped, so Dispose can stop
 * it. Dispose removes the handlers before anything else.
 */
using Calvoro.CB.SDT.SDK;
using Calvoro.CB.SDT.SDK.Communication.Core;
using Calvoro.CB.SDT.SDK.Controls;
using Calvoro.CB.SDT.SDK.Logging;
using Calvoro.CB.SDT.SDK.MVP;
using LCICommunicationInterface;
using BusinessContext = Calvoro.CB.SDT.Business.Context;

namespace RenviNix.Tabs.SystemControl
{
    /// <summary>
    /// Presenter of the System control tab: hands the view's send, update and stop requests to the
    /// host's Context, which sends the I/B codes over the connected link. Sending stops when the
    /// tab is disposed.
    /// </summary>
    public class SystemContolPresenter : Presenter<SystemControlView>
    {
        /// <summary>
        /// Set by a send and cleared by a stop; an update leaves it unchanged.
        /// </summary>
        private bool _isSending;

        public override void OnInitialized(ServiceLocator serviceLocator, DialogService dialogService)
        {
            View.SendSystemControl += View_SendSystemControl;
            View.UpdateSystemControl += View_UpdateSystemControl;
            View.StopSystemControl += View_StopSystemControl;
        }

        private void View_SendSystemControl(object sender, CustomEventArgs<IBControlParameter> e)
        {
            SDTLogger.Debug("SystemContolPresenter: send system control");
            _isSending = true;
            BusinessContext.Instance.SendSystemControl(e.Paremeter);
        }

        /// <summary>
        /// Passes the new parameters on without touching _isSending.
        /// </summary>
        private void View_UpdateSystemControl(object sender, CustomEventArgs<IBControlParameter> e)
        {
            BusinessContext.Instance.UpdateSystemControl(e.Paremeter);
        }

        private void View_StopSystemControl(object sender, EventArgs e)
        {
            SDTLogger.Debug("SystemContolPresenter: stop system control");
            _isSending = false;
            BusinessContext.Instance.StopSendSystemControl();
        }

        public override void Dispose()
        {
            // Handlers are removed first, so no view event reaches the presenter during teardown.
            // The stop call is made only if a send is still marked as running, and base.Dispose
            // runs last.
            View.SendSystemControl -= View_SendSystemControl;
            View.UpdateSystemControl -= View_UpdateSystemControl;
            View.StopSystemControl -= View_StopSystemControl;
            if (_isSending)
            {
                BusinessContext.Instance.StopSendSystemControl();
            }
            base.Dispose();
        }
    }
}
