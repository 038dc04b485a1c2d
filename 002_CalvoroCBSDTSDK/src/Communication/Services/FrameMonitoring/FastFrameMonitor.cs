/*
 * Keeps a provider subscription on a set of frame registers and raises DataReady with converted
 * values when a subscribed frame arrives. AddFramesRequest maps each enum value of U, through
 * BindingsRegistry, to register ids kept in _frameParams, and restarts the subscription when
 * anything was added. _restartSubscription replaces the provider subscription with every key of
 * _frameParams. On OpenBus a timer then checks every 2 s when data last arrived and restarts the
 * subscription if the gap is longer than that. _frameParams and _lastEventTime are shared by
 * callers, the timer thread and the DataReady handler, each under its own lock.
 */
using GlobalCommunication;
using System;
using System.Linq;
using System.Diagnostics;
using System.Collections.Generic;
using Calvoro.CB.SDT.SDK.Communication.Types;
using Calvoro.CB.SDT.SDK.Communication.Core;
using Calvoro.CB.SDT.SDK.Communication.Xml;
using Calvoro.CB.SDT.SDK.Logging;
using System.Threading;

namespace Calvoro.CB.SDT.SDK.Communication.Services.FrameMonitoring
{
    public class FastFrameMonitor<U, D> : Service where U : struct, IConvertible where D : struct, IConvertible
    {
        private IDataProvider? _dataProvider;
        private XmlRegistersList? _xmlRegistersList;

        /// <summary>
        /// Maps a frame register id to the U value that asked for it; one U value can own several
        /// ids.
        /// </summary>
        private Dictionary<string, U> _frameParams;
        private readonly object _frameParamsLocker = new object();

        private System.Timers.Timer _statusChecker;

        /// <summary>
        /// Used both as the timer period and as the longest silence allowed before a resubscribe,
        /// in milliseconds.
        /// </summary>
        private int STATUS_CHECK_INTERVAL = 2000;


        /// <summary>
        /// Time of the last provider batch or subscription restart, read by the timer thread.
        /// </summary>
        DateTime _lastEventTime;
        readonly object _lastEventTimeLocker = new object();

        public FastFrameMonitor()
        {
            // The struct and IConvertible constraints also admit types such as int, so the enum
            // requirement is checked when the monitor is built.
            if (!typeof(U).IsEnum)
            {
                throw new ArgumentException("U must be an enum");
            }

            if (!typeof(D).IsEnum)
            {
                throw new ArgumentException("D must be an enum");
            }

            _frameParams = new Dictionary<string, U>();

            _statusChecker = new System.Timers.Timer();
            // The timer is only given a period on OpenBus. For other types it is never started,
            // since _restartSubscription only starts it on OpenBus.
            if (SDTGlobal.CommunicationType == CommunicationTypeEnum.OpenBus)
            {
                _statusChecker.Interval = STATUS_CHECK_INTERVAL;
                _statusChecker.AutoReset = true;
            }
            else
            {
                _statusChecker.Stop();
            }
            _statusChecker.Elapsed += _checkSubscriptionStatus;
            ResumeAutomatically = true;
        }

        protected override IServiceContext OnGetContext()
        {
            lock (_frameParamsLocker)
            {
                // The snapshot is a new dictionary, so later changes to _frameParams do not alter
                // a saved context.
                return new FastFrameMonitorContext<U, D>
                {
                    _frameParamsSnapshot = _frameParams.ToDictionary(k => k.Key, v => v.Value),
                };
            }
        }

        protected override void OnSetContext(IServiceContext context)
        {
            lock (_frameParamsLocker)
            {
                // Copied again on restore, so the service does not share the dictionary held by
                // the context.
                _frameParams = new Dictionary<string, U>(((FastFrameMonitorContext<U, D>)context)._frameParamsSnapshot);
            }
        }

        protected override void OnSetNullContext()
        {
            lock (_frameParamsLocker)
            {
                _frameParams.Clear();
            }
        }

        public event Action<RequestDataReadyArgs<U, D>>? DataReady;
        protected override void OnInitialized(IServiceLocator serviceLocator, IDataProvider dataProvider, XmlRegistersList xmlRegistersList)
        {
            _dataProvider = dataProvider;
            _xmlRegistersList = xmlRegistersList;
            _dataProvider.DataReady += _dataProvider_DataReady;
        }

        protected override void OnStarted()
        {
            // Starting and resuming both resubscribe with the current frames and restart the
            // timer.
            _restartSubscription(true);
        }

        protected override void OnResumed()
        {
            _restartSubscription(true);
        }

        protected override void OnStopped()
        {
            // Stopping and pausing only stop the timer; the provider subscription is not touched
            // here.
            _statusChecker.Stop();
        }

        protected override void OnPaused()
        {
            _statusChecker.Stop();
        }

        public override void Dispose()
        {
            base.Dispose();

            _dataProvider.DataReady -= this._dataProvider_DataReady;
            _statusChecker.Elapsed -= _checkSubscriptionStatus;
            _statusChecker.Stop();
            _statusChecker.Dispose();
            Stop();
        }

        public void AddFramesRequest(IEnumerable<U> frames)
        {
            lock (_frameParamsLocker)
            {
                try
                {
                    bool addedFrames = false;
					// A U value already present in _frameParams is skipped, so asking for it again
					// adds no ids and causes no restart.
					foreach (U type in frames)
					{
						//Check for uniqueness
						if (!_frameParams.Any(v => v.Value.Equals(type)))
						{

							addedFrames = true;
							//Register bindings
							foreach (var name in BindingsRegistry<U>.GetInstance().GetBinding(type))
							{
								// Only the first id of each bound register name is subscribed.
								var readRegisterByName = _xmlRegistersList.NameToIdDictionaty[name][0];

								// Only Openbus registers are accepted. This exception, and a
								// duplicate id in Add below, both end in the catch, which leaves
								// ids added earlier in this call in _frameParams without a
								// restart.
								if (_xmlRegistersList.RegistersList[name] != RegisterProtocol.Openbus)
								{
									throw new Exception($"FastFrameMonitor Error: {readRegisterByName} is not Openbus™ frame");
								}

								_frameParams.Add(readRegisterByName, type);
							}
						}
					}

					// One restart covers all frames added in this call.
					if (addedFrames)
					{
						_restartSubscription(true);
					}
				}
				catch(Exception e)
                {
                    SDTLogger.Debug("FastFrameMonitor.AddFrameRequest Exception:", e);
                }
			}
        }
        public void ClearFrameRequests()
        {
            // The timer is stopped first so it cannot resubscribe while the provider subscription
            // is being ended.
            _statusChecker.Stop();
            _dataProvider.StopSubscribtion();
            lock (_frameParamsLocker)
            {
                _frameParams.Clear();
            }
        }

        private void _restartSubscription(bool restartStatusChecker)
        {
            // Nothing is subscribed while stopped, paused or disposing; OnStarted and OnResumed
            // call this again later.
            if (!IsStarted || IsPaused || Disposing)
            {
                return;
            }

            // Keys are copied under the lock and the provider is called outside it.
            string[] args = null;
            lock (_frameParamsLocker)
            {
                args = _frameParams.Keys.ToArray();
            }

            SDTLogger.Debug($"FastFrameMonitor: RestartSubscription [{string.Join(",", args)}]");

            // The provider holds one subscription, so it is stopped, given the new id list, 64-bit
            // values and frame-monitor mode, and started again.
            _dataProvider.StopSubscribtion();

            _dataProvider.SubscriptionParameters = args;
            _dataProvider.ParameterDataType = DataType.ULong64Bit;
            _dataProvider.SubscriptionMode = SubscribtionMode.FrameMonitor;
            _dataProvider.StartSubscription(_dataProvider, EventArgs.Empty);

            // The timer's own call passes false, so the timer period and _lastEventTime are kept;
            // while data stays away, each later tick restarts the subscription again.
            if (restartStatusChecker && (SDTGlobal.CommunicationType == CommunicationTypeEnum.OpenBus))
            {
                _restartStatusChecker();
            }
        }

        /// <summary>
        /// Restarting the timer and stamping the time together gives a new subscription one full
        /// interval before the first check can count it as silent.
        /// </summary>
        private void _restartStatusChecker()
        {
            _statusChecker.Stop();
            _statusChecker.Start();
            lock (_lastEventTimeLocker)
            {
                _lastEventTime = DateTime.Now;
            }
        }

        private void _checkSubscriptionStatus(object? sender, System.Timers.ElapsedEventArgs e)
        {
            TimeSpan timeSpan;
            lock (_lastEventTimeLocker)
            {
                timeSpan = DateTime.Now - _lastEventTime;
            }
            // For example, with the last batch 2500 ms ago and at least one frame requested, 2500
            // > 2000 and the subscription is restarted; with no frames nothing happens.
            if ((timeSpan > TimeSpan.FromMilliseconds(STATUS_CHECK_INTERVAL)) && _frameParams.Count != 0)
            {

                //it is necessary to reinit subscription
                _restartSubscription(false);
                Trace.WriteLine($"FastFrame monitor restart subscription {timeSpan.TotalMilliseconds}");
            }
        }

        private void _dataProvider_DataReady(Dictionary<string, ulong> values)
        {
            lock (_lastEventTimeLocker)
            {
                // Stamped on every batch, even with no DataReady listener, so the timer treats any
                // batch as a sign of activity.
                _lastEventTime = DateTime.Now;
            }

            if (DataReady != null)
            {
                //Now _frameParams contains only eadr_IFramex. 
                //Need to convert them into list of user enumerators here and send them witch list of values
                //Use that event to notify the caller that frame data is ready

				foreach (KeyValuePair<string, ulong> val in values)
				{
					// For each key in the batch that is a subscribed id, the whole batch is
					// converted and passed with that id's U value. A batch holding two subscribed
					// ids therefore raises DataReady twice, each time with all values, and the
					// handlers run while the lock is held.
					lock (_frameParamsLocker)
					{
						if (_frameParams.ContainsKey(val.Key))
						{
							DataReady(DataConverter.Convert<U, D>(_frameParams[val.Key],
                                     RegisterNameConverter.ConvertToRegisterOrFrameNames(values, _xmlRegistersList)));
						}
                    }
				}
			}
        }
    }
}
