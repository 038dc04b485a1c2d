/*
 * Watches OpenBus frames, named by values of enum U, through a cyclic subscription on the data
 * provider, and raises DataReady with each batch converted to frame or register names.
 * AddFramesRequest maps each new frame's bound registers to ids in _frameParams and restarts the
 * subscription. _restartSubscription stops the provider's subscription and starts it again with
 * every id collected so far. For the OpenBus communication type a 2-second timer acts as a
 * watchdog: the DataReady handler stamps _lastEventTime, and the timer restarts the subscription
 * when no data has arrived for longer than that. The frame map and the timestamp each have their
 * own lock, and the map is snapshotted or restored through the service context.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Calvoro.CB.SDT.SDK.Logging;
using Calvoro.CB.SDT.SDK.Communication.Core;
using Calvoro.CB.SDT.SDK.Communication.Types;
using Calvoro.CB.SDT.SDK.Communication.Xml;
using System.Threading;
using GlobalCommunication;
using System.Timers;

namespace Calvoro.CB.SDT.SDK.Communication.Services.FrameMonitoring
{
    /// <summary>
    /// Holds a copy of the id-to-frame map so that the monitor's requests can be restored through
    /// OnSetContext.
    /// </summary>
    internal class FastFrameMonitorContext<U, D> : IServiceContext
        where U : struct, IConvertible
        where D : struct, IConvertible
    {
        public Dictionary<string, U> _frameParamsSnapshot = null;

        public Type ServiceType
        {
            get { return typeof(FastFrameMonitor<U, D>); }
        }
    }


    public class FastFrameMonitor<U, D> : Service
        where U : struct, IConvertible
        where D : struct, IConvertible
    {
        private object _frameParamsLocker = new object();
        private IDataProvider _dataProvider;
        private XmlRegistersList _xmlRegistersList;
        /// <summary>
        /// Maps a register id to the frame it belongs to; several ids can map to one frame.
        /// </summary>
        private Dictionary<string, U> _frameParams;
        /// <summary>
        /// Milliseconds between watchdog ticks, and also the length of silence that triggers a
        /// restart.
        /// </summary>
        private int STATUS_CHECK_INTERVAL = 2000;
        private System.Timers.Timer _statusChecker;
        private DateTime _lastEventTime;
        private readonly object _lastEventTimeLocker = new object();

        public event Action<RequestDataReadyArgs<U, D>> DataReady;

        public FastFrameMonitor()
        {
            if (!typeof(U).IsEnum) throw new ArgumentException("U must be an enum");
            if (!typeof(D).IsEnum) throw new ArgumentException("D must be an enum");

            this._frameParams = new Dictionary<string, U>();
            this._statusChecker = new System.Timers.Timer();


            // The timer's interval and auto-reset are set only for OpenBus; for other types it is
            // only stopped here.
            if (SDTGlobal.CommunicationType == CommunicationTypeEnum.OpenBus)
            {
                this._statusChecker.Interval = this.STATUS_CHECK_INTERVAL;
                this._statusChecker.AutoReset = true;
            }
            else
            {
                _statusChecker.Stop();
            }

            this._statusChecker.Elapsed += this._checkSubscriptionStatus;
            this.ResumeAutomatically = true;
        }


        protected override IServiceContext OnGetContext()
        {
            // The copy is made under the lock so that a concurrent AddFramesRequest cannot change
            // the map partway through the copy.
            lock (this._frameParamsLocker)
            {
                return new FastFrameMonitorContext<U, D>
                {
                    _frameParamsSnapshot = this._frameParams.ToDictionary(k => k.Key, v => v.Value)
                };
            }
        }
        protected override void OnSetContext(IServiceContext context)
        {
            lock (this._frameParamsLocker)
            {
                // A new dictionary is built, so the monitor does not share the dictionary held by
                // the context.
                this._frameParams = new Dictionary<string, U>(((FastFrameMonitorContext<U, D>)context)._frameParamsSnapshot);
            }
        }

        protected override void OnSetNullContext()
        {
            lock (this._frameParamsLocker)
            {
                this._frameParams.Clear();
            }
        }

        protected override void OnInitialized(IServiceLocator serviceLocator, IDataProvider dataProvider, XmlRegistersList xmlRegistersList)
        {
            this._dataProvider = dataProvider;
            this._xmlRegistersList = xmlRegistersList;
            this._dataProvider.DataReady += this._dataProvider_DataReady;
        }

        protected override void OnStarted()
        {
            this._restartSubscription(true);
        }
        protected override void OnResumed()
        {
            _restartSubscription(true);
        }

        protected override void OnStopped()
        {
            _statusChecker.Stop();
        }
        protected override void OnPaused()
        {
            _statusChecker.Stop();
        }

        public override void Dispose()
        {
            base.Dispose();

            this._dataProvider.DataReady -= this._dataProvider_DataReady;
            this._statusChecker.Elapsed -= this._checkSubscriptionStatus;
            this._statusChecker.Stop();
            this._statusChecker.Dispose();
            Stop();
        }


        /// <summary>
        /// Frames already in the map are skipped, and every bound register name of a new frame is
        /// resolved to its first id. A non-OpenBus register or an id already present throws, which
        /// is caught and logged: ids added before the throw stay, but this call does not restart
        /// the subscription.
        /// </summary>
        public void AddFramesRequest(IEnumerable<U> frames)
        {
            lock (this._frameParamsLocker)
            {
                try
                {
                    bool isNewFrame = false;
                    foreach (var frame in frames)
                    {
                        if (!this._frameParams.Any(v => v.Value.Equals(frame)))
                        {
                            isNewFrame = true;
                            var bindings = BindingsRegistry<U>.GetInstance().GetBinding(frame);
                            foreach (var binding in bindings)
                            {
                                var id = this._xmlRegistersList.NameToIdDictionaty[binding][0];
                                if (this._xmlRegistersList.RegistersList[binding] != RegisterType.OpenBus) throw new Exception(string.Format("FastFrameMonitor Error: {0} is not Openbus™ frame", id));
                                this._frameParams.Add(id, frame);

                            }
                        }
                    }
                    // Restarts only when at least one frame was added, so repeating a request
                    // leaves the running subscription alone.
                    if (isNewFrame)
                        this._restartSubscription(true);
                }
                catch (Exception ex)
                {
                    SDTLogger.Debug("FastFrameMonitor.AddFrameRequest Exception:", ex);
                }
            }
        }

        /// <summary>
        /// The timer is stopped before the subscription so that the watchdog does not restart the
        /// subscription while the map is being emptied.
        /// </summary>
        public void ClearFrameRequests()
        {
            _statusChecker.Stop();
            this._dataProvider.StopSubscribtion();
            lock (this._frameParamsLocker)
            {
                this._frameParams.Clear();
            }
        }

        /// <summary>
        /// Does nothing while the service is stopped, paused or disposing. The ids are copied under
        /// the lock, and the provider is driven outside it.
        /// </summary>
        private void _restartSubscription(bool restartStatusChecker)
        {
            if (!this.IsStarted || this.IsPaused || this.Disposing)
                return;
            string[] frames = null;
            lock (this._frameParamsLocker)
            {
                frames = this._frameParams.Keys.ToArray();
            }
            SDTLogger.Debug(string.Format("FastFrameMonitor: RestartSubscription [{0}]", string.Join(",", frames)));
            this._dataProvider.StopSubscribtion();
            this._dataProvider.SubscriptionParameters = frames;
            this._dataProvider.ParameterDataType = DataType.OpenBus;
            this._dataProvider.SubscriptionMode = SubscribtionMode.Cyclic;
            this._dataProvider.StartSubscription(this._dataProvider, EventArgs.Empty);
            // The watchdog's own ticks pass false, so a restart from the watchdog does not reset
            // the timer.
            if (restartStatusChecker && SDTGlobal.CommunicationType == CommunicationTypeEnum.OpenBus)
                this._restartStatusChecker();
        }

        /// <summary>
        /// Resetting _lastEventTime gives the new subscription a full interval before the next tick
        /// can count it as silent.
        /// </summary>
        private void _restartStatusChecker()
        {
            _statusChecker.Stop();
            _statusChecker.Start();
            lock (this._lastEventTimeLocker)
            {
                _lastEventTime = DateTime.Now;
            }
        }

        /// <summary>
        /// For example, a tick 2500 ms after the last data, with frames requested, restarts the
        /// subscription. The timestamp is not reset here, so each following tick restarts it again
        /// until data arrives.
        /// </summary>
        private void _checkSubscriptionStatus(object sender, ElapsedEventArgs e)
        {
            TimeSpan diff;
            lock (this._lastEventTimeLocker)
            {
                diff = DateTime.Now - _lastEventTime;
            }
            if (diff > TimeSpan.FromMilliseconds(this.STATUS_CHECK_INTERVAL) && this._frameParams.Count != 0)
            {
                this._restartSubscription(false);
                System.Diagnostics.Trace.WriteLine($"FastFrame monitor restart subscription {diff.TotalMilliseconds}");
            }
        }

        /// <summary>
        /// The timestamp is updated for every batch, even when DataReady has no subscriber, so the
        /// watchdog sees the subscription as alive.
        /// </summary>
        private void _dataProvider_DataReady(Dictionary<string, ulong> values)
        {
            lock (this._lastEventTimeLocker)
            {
                _lastEventTime = DateTime.Now;
            }

            if (this.DataReady != null)
            {
                foreach (var value in values)
                {
                    //Frames
                    lock (this._frameParamsLocker)
                    {
                        // The event fires once for each key in the batch that belongs to a
                        // monitored frame, each time with that key's frame and the whole batch
                        // converted.
                        if (this._frameParams.ContainsKey(value.Key))
                            this.DataReady(DataConverter.Convert<U, D>(this._frameParams[value.Key], RegisterNameConverter.ConvertToRegisterOrFrameNames(values, _xmlRegistersList)));

                    }
                }
            }
        }
    }
}
