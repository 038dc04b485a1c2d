/*
 * Base class for services that drive a data accessor through a start, stop, pause and resume
 * lifecycle. ServiceLocator calls Initialize once per new instance; Initialize keeps the provider
 * only if it is a DataAccessor and then lets the subclass wire itself up. Start, Stop and Pause
 * touch that accessor only while IsActive is set, and Activate and Deactivate switch that flag.
 * Once Dispose runs, the Disposing flag turns most later calls into no-ops.
 */
using System;
using System.Diagnostics;
using Calvoro.CB.SDT.SDK.Communication.Xml;
using Calvoro.CB.SDT.SDK.Logging;

namespace Calvoro.CB.SDT.SDK.Communication.Core
{
    public abstract class Service : IDisposable
    {
        DataAccessor _dataAccessor;

        protected abstract IServiceContext OnGetContext();

        protected abstract void OnSetContext(IServiceContext context);

        protected abstract void OnSetNullContext();

        protected abstract void OnInitialized(IServiceLocator serviceLocator, IDataProvider dataProvider, XmlRegistersList xmlRegistersList);

        public bool IsStarted { get; private set; }

        public bool IsPaused { get; private set; }

        public bool IsInitialized { get; private set; }

        protected bool IsActive { get; private set; }

        /// <summary>
        /// True only when the service is activated and the provider was a DataAccessor; otherwise
        /// Start, Stop and Pause skip the accessor and only flip their flags.
        /// </summary>
        bool _canManipulateDataAccessor => IsActive && _dataAccessor != null;

        protected bool Disposing { get; private set; }

        public bool ResumeAutomatically { get; set; }

        internal IServiceContext GetContext()
        {
            // Returns null once disposing instead of asking the subclass.
            if (Disposing)
                return null;

            return OnGetContext();
        }

        internal void SetContext(IServiceContext context)
        {
            if (Disposing)
                return;

            // A null context goes to OnSetNullContext; ServiceLocator passes null on each repeat
            // request.
            if (context == null)
                OnSetNullContext();
            else
                OnSetContext(context);
        }

        internal void Initialize(IServiceLocator serviceLocator, IDataProvider dataProvider, XmlRegistersList xmlRegistersList)
        {
            // A second call throws; a call after Dispose returns quietly and leaves IsInitialized
            // false.
            if (IsInitialized)
                throw new Exception("Service is already initialized");

            if (Disposing)
                return;

            // Null when the provider is not a DataAccessor, which disables every accessor call
            // below.
            _dataAccessor = dataProvider as DataAccessor;

            OnInitialized(serviceLocator, dataProvider, xmlRegistersList);

            IsInitialized = true;
        }

        public void Start()
        {
            if (!IsStarted && !Disposing)
            {
                if (_canManipulateDataAccessor)
                {
                    _dataAccessor.Activate();
                }
                IsStarted = true;
                Trace.WriteLine("Service started " + GetType().FullName);
                OnStarted();
            }
        }

        public void Stop()
        {
            if (IsStarted && !Disposing)
            {
                // The flag is cleared before OnStopped, so overrides already see the service as
                // stopped.
                IsStarted = false;
                Trace.WriteLine("Service stopped " + GetType().FullName);
                OnStopped();

                // Unlike Pause, Stop also clears SubscriptionParameters, so they are gone on a
                // later Start.
                if (_canManipulateDataAccessor)
                {
                    _dataAccessor.StopSubscribtion();
                    _dataAccessor.SubscriptionParameters = null;
                    _dataAccessor.Deactivate();
                }
            }
        }

        public void Pause()
        {
            if (!IsPaused && !Disposing)
            {
                IsPaused = true;
                SDTLogger.Debug("Service paused " + GetType().FullName);
                OnPaused();

                if (_canManipulateDataAccessor)
                {
                    SDTLogger.Debug("canManipulateDataAccessor - deactivate");
                    _dataAccessor.StopSubscribtion();
                    _dataAccessor.Deactivate();
                }
            }
        }

        public void Resume()
        {

            // Runs before the paused check, so even a non-paused or disposed service is marked
            // active and its accessor activated; no subscription is restarted here.
            Activate();

            if (IsPaused && !Disposing)
            {
                SDTLogger.Debug("Resume service " + GetType().FullName);
                IsPaused = false;
                OnResumed();
            }
        }

        internal void Activate()
        {
            IsActive = true;
            if (_dataAccessor != null)
                _dataAccessor.Activate();
        }

        internal void Deactivate()
        {
            IsActive = false;
            if (_dataAccessor != null)
                _dataAccessor.Deactivate();
        }

        /// <summary>
        /// Called when the service is started.
        /// </summary>
        protected virtual void OnStarted()
        {

        }

        /// <summary>
        /// Called when the service is stopped.
        /// </summary>
        protected virtual void OnStopped()
        {

        }

        /// <summary>
        /// Called when the service is paused.
        /// </summary>
        protected virtual void OnPaused()
        {

        }

        /// <summary>
        /// Called when the service is resumed.
        /// </summary>
        protected virtual void OnResumed()
        {

        }

        public virtual void Dispose()
        {
            // Forces IsActive so Stop can reach the accessor even after Deactivate; Disposing is
            // set afterwards because Stop does nothing once it is true.
            IsActive = true;
            Stop();
            Disposing = true;
            IsStarted = false;
            IsPaused = false;
        }
    }
}
