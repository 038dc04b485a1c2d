using System;

namespace Calvoro.CB.SDT.SDK.MVP
{
    public class PresenterContextContainer : IDisposable
    {
        /// <summary>
        /// Null until the presenter is first deactivated.
        /// </summary>
        internal PresenterContext Context { get; set; }
        public bool IsActive { get; internal set; }

        /// <summary>
        /// Defaults to true. A subclass sets it to false so that unstarted services are not started
        /// when it activates.
        /// </summary>
        public bool StartServicesAutomatically { get; protected set; }

        bool _initalized = false;
        public bool IsInitialized { get { return _initalized; } }

        /// <summary>
        /// Constructor
        /// </summary>
        protected PresenterContextContainer()
        {
            StartServicesAutomatically = true;
        }

        /// <summary>
        /// Called by MVPManager only after OnInitialized has succeeded.
        /// </summary>
        internal void MarkAsInitialized()
        {
            _initalized = true;
        }

        /// <summary>
        /// Is called when the presenter is activated
        /// </summary>
        public virtual void OnActivated()
        {
        }

        /// <summary>
        /// Is called when the presenter is deactivated
        /// </summary>
        public virtual void OnDeactivated()
        {
        }

        /// <summary>
        /// Dispose Context Container
        /// </summary>
        public virtual void Dispose()
        {
        }
    }
}
