/*
 * Shows the weight at the production and destination sites, which are computed from readings that
 * a chain of scheduler requests supplies in order. It first asks once for the interface version;
 * below 5 it asks once for the old static set, and otherwise once for the newer gravity pair. Once
 * static data arrives, it adds the matching repeating current-weight request. The static values
 * are stored in fields that the current-weight branch needs, and this chaining is what guarantees
 * they are set before any current weight is processed. Results are divided by 1000 and shown with
 * three decimals.
 */
using Calvoro.CB.SDT.SDK.Communication.Core;
using Calvoro.CB.SDT.SDK.Communication.Services.Subscription;
using Calvoro.CB.SDT.SDK.Controls;
using Calvoro.CB.SDT.SDK.Logging;
using Calvoro.CB.SDT.SDK.MVP;
using System.Collections.Generic;


namespace QLCI2SDKView.Tabs.WeightsView
{
    public class WeightsPresenter : Presenter<WeightsView>
    {
        readonly object _locker = new object();

        SubscriptionScheduler<QLCI2UpdateType, QLCI2DataValueType> _controller;

        List<Request<QLCI2UpdateType>> _versionRequest = new List<Request<QLCI2UpdateType>>
        {
            new Request <QLCI2UpdateType>(QLCI2UpdateType.InterfaceVersion, RequestPriority.Single)
        };

        List<Request<QLCI2UpdateType>> _oldStaticRequest = new List<Request<QLCI2UpdateType>>
        {
            new Request <QLCI2UpdateType>(QLCI2UpdateType.OldStaticWeightData, RequestPriority.Single)
        };

        List<Request<QLCI2UpdateType>> _staticRequest = new List<Request<QLCI2UpdateType>>
        {
            new Request <QLCI2UpdateType>(QLCI2UpdateType.StaticWeightData, RequestPriority.Single)
        };

        List<Request<QLCI2UpdateType>> _oldRequestList = new List<Request<QLCI2UpdateType>>
        {
            new Request <QLCI2UpdateType>(QLCI2UpdateType.OldCurrentWeightData, RequestPriority.EachTime)
        };

        List<Request<QLCI2UpdateType>> _requestList = new List<Request<QLCI2UpdateType>>
        {
            new Request <QLCI2UpdateType>(QLCI2UpdateType.CurrentWeightData, RequestPriority.EachTime)
        };
        public override void OnInitialized(ServiceLocator serviceLocator, DialogService
        dialogService)
        {
            _controller = serviceLocator.GetService< 
            SubscriptionScheduler<QLCI2UpdateType, QLCI2DataValueType>>();
            _controller.ResumeAutomatically = true;
            // Only the version request is added here; every later request is added from the data
            // handler as each step completes.
            _controller.AddRequest(_versionRequest);
            _controller.RequestDataReady += _controller_RequestDataReady;
        }

        private void _controller_RequestDataReady(object sender, Calvoro.CB.SDT.SDK.Communication.Types.RequestDataReadyArgs<QLCI2UpdateType, QLCI2DataValueType> e)
        {
            if (!IsActive)
                return;

            switch (e.UpdateType)
            {
                case QLCI2UpdateType.InterfaceVersion:
                    var version = e.IntValues[QLCI2DataValueType.ScaleInterfaceVersion];
                    SDTLogger.Debug($"Scale interface version:{version}");
                    // Versions 0 to 4 use the older offset-based data set, and 5 or higher uses
                    // the gravity pair.
                    if (version < 5)
                        _controller.AddRequest(_oldStaticRequest);
                    else
                        _controller.AddRequest(_staticRequest);
                    break;

                case QLCI2UpdateType.OldStaticWeightData:
                    _oldDestWeght = e.IntValues[QLCI2DataValueType.OldDestinationWeight];
                    _localWeight = e.IntValues[QLCI2DataValueType.LocalWeight];
                    _offsetGrams = e.IntValues[QLCI2DataValueType.OffsetGrams];
                    SDTLogger.Debug($"Static data. Destination weight: {_oldDestWeght}, Local weight: {_localWeight}, Offset grams: {_offsetGrams}");
                    _controller.AddRequest(_oldRequestList);
                    break;

                case QLCI2UpdateType.StaticWeightData:
                    _gravityDestination = e.IntValues[QLCI2DataValueType.GravityDestination];
                    _gravityLocal = e.IntValues[QLCI2DataValueType.GravityLocal];
                    SDTLogger.Debug($"Static data. Gravity destination: {_gravityDestination}, Gravity local: {_gravityLocal}");
                    _controller.AddRequest(_requestList);

                    break;

                case QLCI2UpdateType.OldCurrentWeightData:
                    // This sums the stored offset with the auto and zeroing readings; the total is
                    // taken off both weights below.
                    var szczypce = (int)(_offsetGrams + e.IntValues[QLCI2DataValueType.AutoGrams] + e.IntValues[QLCI2DataValueType.ZeroingGrams]);
                    SDTLogger.Debug($"Auto grams: {e.IntValues[QLCI2DataValueType.AutoGrams]}, Zeroing grams: {e.IntValues[QLCI2DataValueType.ZeroingGrams]}");
                    // Because the static fields are doubles, both formulas use floating-point
                    // division. With a current value of 10000, local 1002, old destination 1000
                    // and a summed correction of 100, the destination is 10000 × 1002 / 1000 − 100
                    // = 9920, giving 9.920. The local value is 10000 − 100 × 1000 / 1002 ≈ 9900.2,
                    // giving 9.900.
                    var _destinationWeight = (double)((long)e.IntValues[QLCI2DataValueType.CurrentWeightGrams] * _localWeight / _oldDestWeght - szczypce);
                    var _localWeightGrams = e.IntValues[QLCI2DataValueType.CurrentWeightGrams] - (long)szczypce * _oldDestWeght / _localWeight;

                    View.UpdateDestinationWeight(_destinationWeight / 1000);
                    View.UpdateProductionWeight(_localWeightGrams / 1000);
                    break;

                case QLCI2UpdateType.CurrentWeightData:
                    var destinationWeightGrams = e.IntValues[QLCI2DataValueType.DestinationWeight];
                    // The local weight is the destination weight scaled by the ratio of the two
                    // stored gravity values. For example, 5000 × 9810 / 9800 ≈ 5005.1, which
                    // displays as 5.005.
                    var localWeightGrams = destinationWeightGrams * _gravityLocal / _gravityDestination;
                    SDTLogger.Debug($"Local weight: {localWeightGrams}");
                    View.UpdateDestinationWeight(destinationWeightGrams / 1000d);
                    View.UpdateProductionWeight(localWeightGrams / 1000);
                    break;
            }
        }

        double weightGrams;
        /// <summary>
        /// These fields hold static readings from the one-shot requests and keep their values
        /// across every later current-weight update.
        /// </summary>
        double _localWeight;
        double _oldDestWeght;
        double _gravityLocal;
        double _gravityDestination;
        double _offsetGrams;
    }
}
