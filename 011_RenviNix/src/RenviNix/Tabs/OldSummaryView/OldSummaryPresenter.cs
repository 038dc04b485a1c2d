/*
 * Runs a summary tab. It registers polling requests with a subscription scheduler and sends each
 * returned reading to the view on the view's own thread. Initialization subscribes to the
 * scheduler's events and queues error, battery and per-channel work requests. Channels 5 to 8 are
 * added only when external channels are defined. Work readings turn per-actuator data, error and
 * status polling on or off, and status readings fill a per-channel direction array. While any
 * channel moves in or out, the listed requests are taken out of the scheduler and held, then
 * re-added once every channel has stopped, with `_locker` guarding the shared flags and storage.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Calvoro.CB.SDT.SDK;
using Calvoro.CB.SDT.SDK.Communication.Core;
using Calvoro.CB.SDT.SDK.Communication.Services.Subscription;
using Calvoro.CB.SDT.SDK.Communication.Types;
using Calvoro.CB.SDT.SDK.Controls;
using Calvoro.CB.SDT.SDK.Logging;
using Calvoro.CB.SDT.SDK.MVP;
using RenviNix.Helpers;

namespace RenviNix.Tabs.OldSummaryView
{
    /// <summary>
    /// The summary presenter
    /// </summary>
    public class OldSummaryPresenter : Presenter<OldSummaryView>
    {
        #region ConstData

        /// <summary>
        /// Each format string takes the 1-based channel number and must produce an exact
        /// `MELVALINUpdateType` member name, because `GetUpdateTypeForActuator` parses it with
        /// `Enum.Parse`; for example, "Ch{0}Data" with 1 gives "Ch1Data".
        /// </summary>
        private const string DataRegisterString = "Ch{0}Data";
        private const string ErrorRegisterString = "Ch{0}Errors";
        private const string StatusRegisterString = "Ch{0}Status";

        #endregion
        
        #region Private Members
        /// <summary>
        /// These update types are suspended while any actuator moves. Status types are absent, so
        /// status polling continues during movement and `StartOrStopMovement` can still see when
        /// every channel has stopped.
        /// </summary>
        private readonly MELVALINUpdateType[] _tempRequestsTypes ={
                                              MELVALINUpdateType.ErrorStatus,
                                              MELVALINUpdateType.BattaryState,
                                              MELVALINUpdateType.Ch1Data,
                                              MELVALINUpdateType.Ch2Data,
                                              MELVALINUpdateType.Ch3Data,
                                              MELVALINUpdateType.Ch4Data,
                                              MELVALINUpdateType.Ch5Data, 
                                              MELVALINUpdateType.Ch6Data,
                                              MELVALINUpdateType.Ch7Data,
                                              MELVALINUpdateType.Ch8Data,
                                              MELVALINUpdateType.Ch1Work,
                                              MELVALINUpdateType.Ch2Work,
                                              MELVALINUpdateType.Ch3Work,
                                              MELVALINUpdateType.Ch4Work,
                                              MELVALINUpdateType.Ch5Work,
                                              MELVALINUpdateType.Ch6Work,
                                              MELVALINUpdateType.Ch7Work,
                                              MELVALINUpdateType.Ch8Work,
                                              MELVALINUpdateType.Ch1Errors,
                                              MELVALINUpdateType.Ch2Errors,
                                              MELVALINUpdateType.Ch3Errors,
                                              MELVALINUpdateType.Ch4Errors,
                                              MELVALINUpdateType.Ch5Errors, 
                                              MELVALINUpdateType.Ch6Errors,
                                              MELVALINUpdateType.Ch7Errors,
                                              MELVALINUpdateType.Ch8Errors
                                          };
        
        /// <summary>
        /// Per-channel flag, indexed by the zero-based channel number. It is set when a work
        /// reading is positive and cleared when it is zero, so the data, error and status requests
        /// of a channel are added or removed only once per change.
        /// </summary>
        private bool[] _actuatorIsConnected = new bool[8] { false, false, false, false, false, false, false, false };
        private PJ2SubscriptionScheduler<MELVALINUpdateType, MELVALINDataValueType> _controller;
        private bool _actuatorMovementStarted;
        /// <summary>
        /// Starts at 4 and is raised in `OnInitialized` to 6 or 8 when external channels are
        /// defined; it fixes the length of `_chStatus`.
        /// </summary>
        private byte _actuatorCount = 4;
        /// <summary>
        /// Latest decoded direction per channel, allocated at the end of `OnInitialized` with
        /// `_actuatorCount` entries and read as a whole by `StartOrStopMovement`.
        /// </summary>
        private DirectionStatus[] _chStatus;
        /// <summary>
        /// Holds the requests removed when movement starts, so they can be re-added unchanged when
        /// movement stops.
        /// </summary>
        private readonly List<PJ2Request<MELVALINUpdateType>> _tempRequestsStorage = new List<PJ2Request<MELVALINUpdateType>>();
        private readonly object _locker = new object();
        #endregion

        #region Public methods

        /// <summary>
        /// Called when [initialized].
        /// </summary>
        /// <param name="serviceLocator">The service locator.</param>
        /// <param name="dialogService">The dialog service.</param>
        public override void OnInitialized(ServiceLocator serviceLocator, DialogService dialogService)
        {
            #region Register on PJ2SubscriptionScheduler service
            // Every request this presenter adds or removes goes through this one scheduler
            // instance.
            _controller = serviceLocator.GetService<PJ2SubscriptionScheduler<MELVALINUpdateType, MELVALINDataValueType>>();
            _controller.RequestSent += Scheduler_OnRequestSent;
            _controller.ResumeAutomatically = true;
            #endregion

            #region Create PJ2Requests
            // Baseline requests are polled at `EveryFifth` priority with the channel flag false,
            // the same value `AddRequestsForActuator` uses for channels 1 to 4.
            List<PJ2Request<MELVALINUpdateType>> requests = new List<PJ2Request<MELVALINUpdateType>>()
            {
                    //errors,BatteryState
                    new PJ2Request<MELVALINUpdateType>(MELVALINUpdateType.ErrorStatus, RequestPriority.EveryFifth, false),
                    new PJ2Request<MELVALINUpdateType>(MELVALINUpdateType.BattaryState, RequestPriority.EveryFifth, false),
                    //works for countdown in movements
                    new PJ2Request<MELVALINUpdateType>(MELVALINUpdateType.Ch1Work, RequestPriority.EveryFifth, false),
                    new PJ2Request<MELVALINUpdateType>(MELVALINUpdateType.Ch2Work, RequestPriority.EveryFifth, false),
                    new PJ2Request<MELVALINUpdateType>(MELVALINUpdateType.Ch3Work, RequestPriority.EveryFifth, false),
                    new PJ2Request<MELVALINUpdateType>(MELVALINUpdateType.Ch4Work, RequestPriority.EveryFifth, false),
            };

            // If external channel 0 or 1 is defined, the count becomes 6, or 8 when channel 2 or 3
            // is also defined; for example, flags true, false, false, true give 8. With neither 0
            // nor 1 defined, the count stays 4 and the scheduler is not given the Pj2 id list.
            if (SDTGlobal.ExternalChannelDefined[0] || SDTGlobal.ExternalChannelDefined[1])
            {
                _actuatorCount = (byte)((SDTGlobal.ExternalChannelDefined[2] || SDTGlobal.ExternalChannelDefined[3])
                                            ? 8
                                            : 6);
                _controller.InitPj2Params(CommandParamsHelper.Pj2IdList);
                //works for countdown in movements
                requests.Add(new PJ2Request<MELVALINUpdateType>(MELVALINUpdateType.Ch5Work, RequestPriority.EveryTwenties, true));
                requests.Add(new PJ2Request<MELVALINUpdateType>(MELVALINUpdateType.Ch6Work, RequestPriority.EveryTwenties, true));

                if (_actuatorCount == 8)
                {
                    requests.Add(new PJ2Request<MELVALINUpdateType>(MELVALINUpdateType.Ch7Work, RequestPriority.EveryTwenties,
                                                                             true));
                    requests.Add(new PJ2Request<MELVALINUpdateType>(MELVALINUpdateType.Ch8Work, RequestPriority.EveryTwenties,
                                                                             true));
                }
            }
            #endregion

            // At start only error, battery and work are polled; a channel's data, errors and
            // status are added later, once its work reading turns positive.
            _controller.AddRequest(requests, false);

            _controller.RequestDataReady += _controller_RequestDataReady;
            // The array is sized here, after the count has been settled by the external-channel
            // check above.
            _chStatus = new DirectionStatus[_actuatorCount];
        }

        private void Scheduler_OnRequestSent(object sender, CustomEventArgs<string> e)
        {
            // The scheduler raises this event outside the UI flow, so `BeginInvoke` posts the
            // status text to the view's thread without waiting for it.
            View.BeginInvoke(new MethodInvoker(() => View.UpdateStatus(e.Paremeter)));
        }

        #endregion

        #region Private Methods

        private void ActuatorMovementStarted()
        {
            // An inactive presenter leaves the scheduler's requests as they are.
            if (!IsActive) return;

            
            lock (_locker)
            {
                // `StartOrStopMovement` calls this on every status reading, so the flag turns all
                // calls after the first into no-ops until movement stops.
                if (_actuatorMovementStarted) return;
                _actuatorMovementStarted = true;

                SDTLogger.Debug("SummaryPresenter: Actuator Movement Started");

                foreach (var tempRequestsType in _tempRequestsTypes)
                {
                    // The current requests for each type are copied into storage before removal,
                    // so they come back later with their original priority and channel flag.
                    var removedRequest = _controller.GetRequestData(tempRequestsType); 
                    if (removedRequest != null)
                    {
                        _tempRequestsStorage.AddRange(removedRequest);
                        _controller.RemoveRequest(tempRequestsType);
                    }
                }
            }
        }

        private void ActuatorMovementStopped()
        {
            if (!IsActive) return;

            lock (_locker)
            {
                if (!_actuatorMovementStarted) return;
                _actuatorMovementStarted = false;

                SDTLogger.Debug("SummaryPresenter: Actuator Movement Stopped");

                // The stored requests are restored in one call, and the storage is then cleared so
                // the next movement starts with an empty list.
                _controller.AddRequest(_tempRequestsStorage, false);
                _tempRequestsStorage.Clear();
            }
        }

        private void _controller_RequestDataReady(object sender, RequestDataReadyArgs<MELVALINUpdateType, MELVALINDataValueType> e)
        {
            var updateType = e.UpdateType;
            // The channel number parsed from the update type's name is reduced by one to give an
            // array index; for example, `Ch3Work` gives 2. `num` is used only in the per-channel
            // cases.
            var num = ActuatorDataHelper.GetActuatorNum(updateType.ToString()) - 1u;

            switch (e.UpdateType)
            {
                
                case MELVALINUpdateType.Ch1Status:
                case MELVALINUpdateType.Ch2Status:
                case MELVALINUpdateType.Ch3Status:
                case MELVALINUpdateType.Ch4Status:
                    {
                        // Channels 1 to 4 decode direction with `GetDirectionStatus`; channels 5
                        // to 8 below use `GetPJ2DirectionStatus` instead.
                        _chStatus[num] = ActuatorDataHelper.GetDirection(ActuatorDataHelper.GetDirectionStatus(e.UintValues[MELVALINDataValueType.DirectionStatus]));

                        View.BeginInvoke(new MethodInvoker(() =>
                                                           {
                                                               // Position comes straight from the event's double
                                                               // values, and direction comes from the entry decoded
                                                               // above.
                                                               View.UpdatePosition(e.UpdateType, e.DoubleValues[MELVALINDataValueType.DirectionPosition]);
                                                               View.UpdateDirection(e.UpdateType, _chStatus[num]);
                                                           }));
                        // Every status reading re-checks movement across all channels, not just
                        // this one.
                        StartOrStopMovement();
                        break;
                    }
                case MELVALINUpdateType.Ch5Status:
                case MELVALINUpdateType.Ch6Status:
                case MELVALINUpdateType.Ch7Status:
                case MELVALINUpdateType.Ch8Status: 
                    {
                        _chStatus[num] = ActuatorDataHelper.GetDirection(ActuatorDataHelper.GetPJ2DirectionStatus(e.UintValues[MELVALINDataValueType.DirectionStatus]));
#pragma warning disable 168
                        // These channels update the view through BeginInvoke, as channels 1 to
                        // 4 do.
                        View.BeginInvoke(new MethodInvoker(() =>
                                                           {
                                                               View.UpdatePosition(e.UpdateType,
                                                                                         e.DoubleValues[
                                                                                             MELVALINDataValueType.
                                                                                                 DirectionPosition]);
                                                               View.UpdateDirection(e.UpdateType, _chStatus[num]);
                                                           }));
#pragma warning restore 168
                        StartOrStopMovement();
                        break;
                    }
                case MELVALINUpdateType.Ch1Work:
                case MELVALINUpdateType.Ch2Work:
                case MELVALINUpdateType.Ch3Work:
                case MELVALINUpdateType.Ch4Work:
                case MELVALINUpdateType.Ch5Work:
                case MELVALINUpdateType.Ch6Work:
                case MELVALINUpdateType.Ch7Work:
                case MELVALINUpdateType.Ch8Work:
                    {
                        // Total work is the sum of the inward and outward counts; for example, 3
                        // in and 0 out gives 3, which turns on detailed polling for this channel.
                        var workValues = new Dictionary<MELVALINDataValueType, double>
                        {
                            {MELVALINDataValueType.Work, e.UintValues[MELVALINDataValueType.WorkIn] + e.UintValues[MELVALINDataValueType.WorkOut]}
                        };

                        // The total comes from unsigned counts and is never negative, so one of
                        // the two branches always runs: positive adds the channel's requests and
                        // zero removes them.
                        if (workValues[MELVALINDataValueType.Work] > 0)
                        {
                            AddRequestsForActuator(num);
                        }
                        else if (workValues[MELVALINDataValueType.Work] == 0)
                        {
                            RemoveRequestsForActuator(num);
                        }

                        View.BeginInvoke(new MethodInvoker(() => View.UpdateActuatorWork(num, workValues)));
                        break;
                    }
                case MELVALINUpdateType.Ch1Data:
                case MELVALINUpdateType.Ch2Data:
                case MELVALINUpdateType.Ch3Data:
                case MELVALINUpdateType.Ch4Data:
                case MELVALINUpdateType.Ch5Data:
                case MELVALINUpdateType.Ch6Data:
                case MELVALINUpdateType.Ch7Data:
                case MELVALINUpdateType.Ch8Data:
                    {
                        // Overload is reported as the sum of its in and out counts, while the two
                        // activation counts pass through separately.
                        var doubleValues = new Dictionary<MELVALINDataValueType, double>()
                        {
                            {
                                MELVALINDataValueType.Overload, e.UintValues[MELVALINDataValueType.OverloadIn] + e.UintValues[MELVALINDataValueType.OverloadOut]
                            },
                            {
                                MELVALINDataValueType.ActivationIn, e.UintValues[MELVALINDataValueType.ActivationIn]
                            },
                            {
                                MELVALINDataValueType.ActivationOut, e.UintValues[MELVALINDataValueType.ActivationOut]
                            }
                        };

                        View.BeginInvoke(new MethodInvoker(() => View.UpdateActuatorData(num, doubleValues)));
                        break;
                    }
                case MELVALINUpdateType.Ch1Errors:
                case MELVALINUpdateType.Ch2Errors:
                case MELVALINUpdateType.Ch3Errors:
                case MELVALINUpdateType.Ch4Errors:
                case MELVALINUpdateType.Ch5Errors:
                case MELVALINUpdateType.Ch6Errors:
                case MELVALINUpdateType.Ch7Errors:
                case MELVALINUpdateType.Ch8Errors:
                    {

                        // The three per-channel error counters are combined into one sum; for
                        // example, counts 1, 0 and 2 give 3.
                        Dictionary<MELVALINDataValueType, double> errorValues = new Dictionary<MELVALINDataValueType, double>
                        {
                            {
                                MELVALINDataValueType.ActuatorErrorSum, e.UintValues[MELVALINDataValueType.ActuatorError1Count] + e.UintValues[MELVALINDataValueType.ActuatorError2Count] + e.UintValues[MELVALINDataValueType.ActuatorError3Count]
                            }
                        };
                        
                        View.BeginInvoke(new MethodInvoker(() => View.UpdateErrors(num, errorValues)));
                        break;
                    }
                case MELVALINUpdateType.ErrorStatus:

                    // Error status and battery readings pass their whole value dictionary to the
                    // view without conversion.
                    View.BeginInvoke(new MethodInvoker(() => View.UpdateErrorStatus(e.UintValues)));
                    break;
                case MELVALINUpdateType.BattaryState:
                    
                    View.BeginInvoke(new MethodInvoker(() => View.UpdateBattery(e.UintValues)));
                    break;
                    
            }
        }

        private void StartOrStopMovement()
        {
            // The two conditions are exact complements, so each call runs exactly one of the two
            // handlers; their internal flag checks keep repeated calls from doing anything.
            if (_chStatus.Any(i => i == DirectionStatus.In || i == DirectionStatus.Out))
            {
                ActuatorMovementStarted();
            }

            if (_chStatus.All(i => i != DirectionStatus.In && i != DirectionStatus.Out))
            {
                ActuatorMovementStopped();
            }
        }

        private void AddRequestsForActuator(uint num)
        {
            if (!IsActive) return;
            
            lock (_locker)
            {
                var isExtChannel = false;

                // The check and the set happen under the lock, so two work readings arriving close
                // together cannot both add the same requests.
                if(_actuatorIsConnected[num]) return;
                _actuatorIsConnected[num] = true;

                SDTLogger.Debug(string.Format("SummaryPresenter: Add Requests For Actuator {0}", num));

                // The zero-based `num` is turned into the channel's `Data`, `Errors` and `Status`
                // update types; for example, `num` 0 gives `Ch1Data`, `Ch1Errors` and `Ch1Status`.
                var actuatorData = GetUpdateTypeForActuator(num, DataRegisterString);
                var actuatorErrors = GetUpdateTypeForActuator(num, ErrorRegisterString);
                var actuatorStatus = GetUpdateTypeForActuator(num, StatusRegisterString);

                // Zero-based indexes 4 to 7, which are channels 5 to 8, are marked external,
                // matching the baseline work requests for those channels.
                if (num + 1 > 4)
                    isExtChannel = true;

                // Status is polled `EachTime` so that direction and position follow movement
                // closely, while data and errors use `EveryTwenties`.
                _controller.AddRequest(new[]
                {
                    new PJ2Request<MELVALINUpdateType>(actuatorData, RequestPriority.EveryTwenties, isExtChannel),
                    new PJ2Request<MELVALINUpdateType>(actuatorErrors, RequestPriority.EveryTwenties, isExtChannel),
                    new PJ2Request<MELVALINUpdateType>(actuatorStatus, RequestPriority.EachTime, isExtChannel),
                },false);
            }
        }

        private void RemoveRequestsForActuator(uint num)
        {
            if (!IsActive) return;

            lock (_locker)
            {
                // Removal happens only for a channel that was added, so repeated zero-work
                // readings cause no repeated `RemoveRequest` calls.
                if(!_actuatorIsConnected[num]) return;
                _actuatorIsConnected[num] = false;

                SDTLogger.Debug(string.Format("SummaryPresenter: Remove Requests For Actuator {0}", num));

                var actuatorData = GetUpdateTypeForActuator(num, DataRegisterString);
                var actuatorErrors = GetUpdateTypeForActuator(num, ErrorRegisterString);
                var actuatorStatus = GetUpdateTypeForActuator(num, StatusRegisterString);

                // All three update types built above are removed, reversing the set added by
                // `AddRequestsForActuator`.
                _controller.RemoveRequest(actuatorData);
                _controller.RemoveRequest(actuatorErrors);
                _controller.RemoveRequest(actuatorStatus);
            }
        }

        private MELVALINUpdateType GetUpdateTypeForActuator(uint num, string formatRegisterString)
        {
            // Adding one converts the index back to the 1-based channel number; for example, `num`
            // 5 with "Ch{0}Status" gives "Ch6Status".
            var typeString = string.Format(formatRegisterString, num + 1);
            return (MELVALINUpdateType)System.Enum.Parse(typeof(MELVALINUpdateType), typeString);
        }
        #endregion
    }
}
