/*
 * Keeps the center-of-mass tab current by adding a request for the position on every scheduler
 * cycle. Each delivered raw value is split into a signed X and Y byte and handed to the view as a
 * point. Updates that arrive while the presenter is inactive are ignored.
 */
using Calvoro.CB.SDT.SDK.Communication.Core;
using Calvoro.CB.SDT.SDK.Communication.Services.Subscription;
using Calvoro.CB.SDT.SDK.Controls;
using Calvoro.CB.SDT.SDK.Logging;
using Calvoro.CB.SDT.SDK.MVP;
using QLCI2SDKView.Tabs.WeightsView;
using System.Collections.Generic;
using System.Drawing;

namespace QLCI2SDKView.Tabs.CenterOfMass
{
    class CenterOfMassPresenter : Presenter<CenterOfMassView>
    {
       SubscriptionScheduler<QLCI2UpdateType, QLCI2DataValueType> _controller;

        List<Request<QLCI2UpdateType>> _centerOfMassRequest = new List<Request<QLCI2UpdateType>>
        {
            new Request <QLCI2UpdateType>(
            QLCI2UpdateType.CenterOfMassPosition,
            RequestPriority.EachTime
            )
        };

        public override void OnInitialized(ServiceLocator serviceLocator, DialogService dialogService)
        {
            _controller = serviceLocator.GetService< SubscriptionScheduler<QLCI2UpdateType, QLCI2DataValueType>>();
            // The request repeats on each cycle, so the point follows the device for as long as
            // the scheduler runs.
            _controller.ResumeAutomatically = true;
            _controller.AddRequest(_centerOfMassRequest);

            _controller.RequestDataReady += _controller_RequestDataReady;
        }

        private void _controller_RequestDataReady(object sender, Calvoro.CB.SDT.SDK.Communication.Types.RequestDataReadyArgs<QLCI2UpdateType, QLCI2DataValueType> e)
        {
            if (!IsActive)
                return;

            switch (e.UpdateType)
            {
               
                case QLCI2UpdateType.CenterOfMassPosition:
                    // The conversion delivers the raw 16 bits, so the high byte gives X and the
                    // low byte gives Y as signed values; 0xFE0A yields X -2 and Y 10.
                    var x = (sbyte)((e.IntValues[QLCI2DataValueType.CenterOfMassPosition] >> 8) & 0xFF);
                    var y = (sbyte)(e.IntValues[QLCI2DataValueType.CenterOfMassPosition] & 0xFF);

                    this.UpdatePoint(new Point(x, y));
                    break;
            }
        }

        public void UpdatePoint(Point point)
        {
            View.UpdatePointLocation(point);
        }
        
    }
}
