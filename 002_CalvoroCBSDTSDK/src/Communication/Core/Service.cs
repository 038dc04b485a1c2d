/*
 * Base class for services whose lifecycle drives an optional DataAccessor. ServiceLocator calls
 * Initialize once, and if the supplied provider is a DataAccessor, later Start, Stop and Pause
 * activate it, stop its subscription or deactivate it. They do this only while IsActive is true,
 * which Activate, Deactivate and Resume control. Dispose stops the service and then sets
 * Disposing, after which Start, Stop, Pause and context access return early. Subclasses provide
 * context handling and OnInitialized, and may override the four lifecycle hooks.
 */
using Calvoro.CB.SDT.SDK.Communication.Core;
using Calvoro.CB.SDT.SDK.Communication.Xml;
using System;
using System.Diagnostics;

namespace Calvoro.CB.SDT.SDK.Communication.Core
{
    public abstract class Service : IDisposable
    {
        /// <summary>
        /// Stays null when the provider given to Initialize is not a DataAccessor; every accessor
        /// step below is then skipped.
        /// </summary>
        private DataAccessor _dataAccessor;

        protected abstract IServiceContext OnGetContext();
        protected abstract void OnSetContext(IServiceContext context);
        protected abstract void OnSetNullContext();
        protected abstract void OnInitialized(IServiceLocator serviceLocator, IDataProvider dataProvider, XmlRegistersList xmlRegistersList);

        public bool IsStarted { get; private set; }
        public bool IsPaused { get; private set; }
        public bool IsInitialized { get; private set; }

        protected bool IsActive { get; private set; }

        /// <summary>
        /// Start, Stop and Pause touch the accessor only through this, so a deactivated service
        /// changes its state flags without driving the accessor.
        /// </summary>
        private bool _canManipulateDataAccessor
        {
            get { return IsActive && _dataAccessor != null; }
        }

        protected bool Disposing { get; private set; }

        public bool ResumeAutomatically { get; set; }

        internal IServiceContext GetContext()
        {
            if (this.Disposing)
            {
                return null;
            }
            return OnGetContext();
        }

        /// <summary>
        /// A null context goes to OnSetNullContext; ServiceLocator sends null each time a cached
        /// service is requested again.
        /// </summary>
        internal void SetContext(IServiceContext context)
        {
            if (this.Disposing)
            {
                return;
            }
            if (context == null)
            {
                OnSetNullContext();
            }
            else
            {
                OnSetContext(context);
            }
        }

        /// <summary>
        /// The already-initialized check comes before the Disposing check, so a second call throws
        /// even after disposal; a disposed, uninitialized service returns without setting
        /// IsInitialized.
        /// </summary>
        internal void Initialize(IServiceLocator serviceLocator, IDataProvider dataProvider, XmlRegistersList xmlRegistersList)
        {
            if (IsInitialized)
            {
                throw new Exception("Service is already initialized");
            }

            if (this.Disposing)
            {
                return;
            }

            _dataAccessor = dataProvider as DataAccessor;

            OnInitialized(serviceLocator, dataProvider, xmlRegistersList);
            IsInitialized = true;
        }

        public void Start()
        {
            if (IsStarted || this.Disposing)
            {
                return;
            }

            if (_canManipulateDataAccessor)
            {
                _dataAccessor.Activate();
            }

            IsStarted = true;

            Trace.WriteLine("Service started " + this.GetType().FullName);

            OnStarted();
        }

        /// <summary>
        /// OnStopped runs before the accessor is torn down, and Stop also clears
        /// SubscriptionParameters, which Pause keeps.
        /// </summary>
        public void Stop()
        {
            if (!this.IsStarted || this.Disposing)
            {
                return;
            }

            IsStarted = false;

            Trace.WriteLine("Service stopped " + this.GetType().FullName);

            OnStopped();

            if (_canManipulateDataAccessor)
            {
                _dataAccessor.StopSubscribtion();
                _dataAccessor.SubscriptionParameters = null;
                _dataAccessor.Deactivate();
            }
        }

        public void Pause()
        {
            if (IsPaused || this.Disposing)
            {
                return;
            }

            IsPaused = true;

            Logging.SDTLogger.Debug("Service paused " + this.GetType().FullName);

            OnPaused();

            if (_canManipulateDataAccessor)
            {
                Logging.SDTLogger.Debug("canManipulateDataAccessor - deactivate");
                _dataAccessor.StopSubscribtion();
                _dataAccessor.Deactivate();
            }
        }

        /// <summary>
        /// Activate runs before the guard, so calling Resume sets IsActive and activates the
        /// accessor even when not paused or already disposing.
        /// </summary>
        public void Resume()
        {
            this.Activate();

            if (!IsPaused || this.Disposing)
            {
                return;
            }

            Logging.SDTLogger.Debug("Resume service " + this.GetType().FullName);

            IsPaused = false;

            OnResumed();
        }

        internal void Activate()
        {
            IsActive = true;

            if (_dataAccessor != null)
            {
                _dataAccessor.Activate();
            }
        }

        internal void Deactivate()
        {
            IsActive = false;

            if (_dataAccessor != null)
            {
                _dataAccessor.Deactivate();
            }
        }

        protected virtual void OnStarted()
        {
        }

        protected virtual void OnStopped()
        {
        }

        protected virtual void OnPaused()
        {
        }

        protected virtual void OnResumed()
        {
        }

        /// <summary>
        /// IsActive is forced true so that Stop's accessor teardown runs even for a deactivated
        /// service; Disposing is set afterwards because Stop returns at once when it is set.
        /// </summary>
        public virtual void Dispose()
        {
            IsActive = true;

            Stop();

            Disposing = true;
            IsStarted = false;
            IsPaused = false;
        }
    }
}
